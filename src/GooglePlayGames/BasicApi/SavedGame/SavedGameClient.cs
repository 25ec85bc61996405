using System;
using GooglePlayGames.BasicApi.SavedGame;
using GooglePlayGames.OurUtils;
using GooglePlayGames.Native.PInvoke;

namespace GooglePlayGames.BasicApi.SavedGame {
    /// <summary>
    /// An encapsulation of saved game data (the data associated with a particular saved game).
    /// </summary>
    public interface ISavedGameMetadata {
        /// <summary>
        /// Read-only. To change description or play time, a new metadata object is passed to
        /// ChooseMetadata, as the resolver contract below describes.
        /// </summary>
        bool IsOpen { get; }
        string Filename { get; }
        string Description { get; }
        string CoverImageURL { get; }
        /// <summary>
        /// UseLongestPlaytime compares this value, and on a tie LastModifiedTimestamp decides.
        /// </summary>
        TimeSpan TotalTimePlayed { get; }
        DateTime LastModifiedTimestamp { get; }
    }

    /// <summary>
    /// Interface for a conflict resolver.  The
    /// <see cref="GooglePlayGames.BasicApi.SavedGame.ConflictCallback"/> delegate will be invoked
    /// in the event that a conflict arises when calling
    /// <see cref="GooglePlayGames.BasicApi.SavedGame.ISavedGameClient.CommitUpdate"/>.  Call
    /// <see cref="ChooseMetadata"/> with the metadata that should be used as the final
    /// version of the data.
    /// </summary>
    public interface IConflictResolver {
        /// <summary>
        /// Choose from the available metadata so that it becomes the resulting version on the
        /// server.  The method should be called with one of the original <see cref="ISavedGameMetadata"/>
        /// originally specified in the <see cref="ConflictCallback"/> or with a new
        /// <see cref="ISavedGameMetadata"/> object that has new byte[] content and metadata changes,
        /// such as Description, CoverImage, TotalTimePlayed, and play time.
        /// </summary>
        /// <param name="chosenMetadata">Server version after conflict resolution.</param>
        void ChooseMetadata(ISavedGameMetadata chosenMetadata);
    }

    /// <summary>
    /// Specifies the source of saved game data when opening a saved game.
    /// </summary>
    public enum DataSource
    {
        // Read from a local cache if available, otherwise go to the network.
        ReadCacheOrNetwork = 0,

        // Do not go to the cache, always read from network.
        ReadNetworkOnly = 1
    }

    /// <summary>
    /// Conflict resolution strategy to be used by
    /// <see cref="GooglePlayGames.BasicApi.SavedGame.ISavedGameClient.OpenWithAutomaticConflictResolution">
    /// OpenWithAutomaticConflictResolution</see>. The conflicts are automatically resolved without
    /// developer interaction, and defined based on the strategy requested by the developer.
    /// </summary>
    /// <remarks>
    /// If your strategy is to use the content of one of the two snapshots (for example, if the
    /// content of the original is always to be preferred over the content of the unmerged), we
    /// recommend using the <see cref="GooglePlayGames.BasicApi.SavedGame.ISavedGameClient.Open">
    /// Open</see> method instead and handling the conflict directly in
    /// <see cref="GooglePlayGames.BasicApi.SavedGame.ConflictCallback">ConflictCallback</see>.
    /// </remarks>
    public enum ConflictResolutionStrategy
    {
        // Choose the snapshot with the longest playtime.  If playtime is the same, then latest
        // modified timestamp wins.
        UseLongestPlaytime = 0,

        // Always choose the original snapshot.
        UseOriginal = 1,

        // Always choose the snapshot with unmerged changes.
        UseUnmerged = 2
    }
}
