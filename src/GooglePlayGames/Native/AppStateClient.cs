using GooglePlayGames.BasicApi;
using GooglePlayGames.OurUtils;
using GooglePlayGames.Native.PInvoke;

namespace GooglePlayGames.Native {
    /// <summary>
    /// Slot-indexed state storage. Both calls report through the listener rather than returning
    /// data.
    /// </summary>
    internal interface AppStateClient {
        // This method corresponds to the Java interface AppStateClient.loadState.
        void LoadState(int slot, OnStateLoadedListener listener);

        // This method corresponds to the Java interface AppStateClient.updateState.
        void UpdateState(int slot, byte[] data, OnStateLoadedListener listener);
    }
}
