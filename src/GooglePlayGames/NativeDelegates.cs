using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.Multiplayer;
using GooglePlayGames.BasicApi.SavedGame;
using System;

namespace GooglePlayGames
{
    // Signature for the delegate used to report progress on achievements.
    internal delegate void ReportProgress(string id, double progress, Action<bool> callback);
}

namespace GooglePlayGames.BasicApi.SavedGame
{
    /// <summary>
    /// Delegate definition that represents a conflict callback.  When called, this callback provides
    /// all of the necessary information to resolve a conflict on saved game data.  Once the conflict
    /// is resolved, call <c>ChooseMetadata</c> on the provided <c>IConflictResolver</c> to resolve
    /// the conflict.
    /// </summary>
    /// <param name="resolver">An object used to resolve the conflict between the two versions of
    /// data.  This method must be called to dismiss the conflict callback.</param>
    /// <param name="original">Saved game metadata associated with the server version of the data.</param>
    /// <param name="originalData">Saved game data for the original metadata, retrieved from the server.</param>
    /// <param name="unmerged">Saved game metadata associated with the version of data which is
    /// conflicting with the server version.</param>
    /// <param name="unmergedData">Saved game data for the unmerged metadata, retrieved from the server.</param>
    public delegate void ConflictCallback(IConflictResolver resolver, ISavedGameMetadata original,
                                          byte[] originalData, ISavedGameMetadata unmerged,
                                          byte[] unmergedData);
}

namespace GooglePlayGames.BasicApi.SavedGame
{
    /// <summary>
    /// Status code used to indicate whether a saved game operation succeeded, timed out, or
    /// some other error occurred.
    /// </summary>
    public enum SavedGameRequestStatus
    {
        /// <summary>
        /// Success is the only positive value. Every error is negative, so status &gt; 0 means
        /// success.
        /// </summary>
        Success = 1,
        /// <summary>
        /// Errors run from -1 to -4. TimeoutError and InternalError swap numbers compared with
        /// SelectUIStatus, so don't compare the two enums by value.
        /// </summary>
        TimeoutError = -1,
        InternalError = -2,
        AuthenticationError = -3,
        BadInputError = -4
    }
}

namespace GooglePlayGames.BasicApi.SavedGame
{
    /// <summary>
    /// Status code for operations that select data from saved games UI.
    /// </summary>
    public enum SelectUIStatus
    {
        /// <summary>
        /// Both positive values are non-errors, but only SavedGameSelected carries a selection.
        /// UserClosedUI means the user dismissed the screen.
        /// </summary>
        SavedGameSelected = 1,
        UserClosedUI = 2,
        /// <summary>
        /// Here InternalError is -1 and TimeoutError is -2, the reverse of SavedGameRequestStatus.
        /// </summary>
        InternalError = -1,
        TimeoutError = -2,
        AuthenticationError = -3,
        BadInputError = -4
    }
}

namespace GooglePlayGames.BasicApi
{
    /// <summary>
    /// Delegate definition used when an invitation is received.  This delegate represents a method
    /// in the game that is capable of handling an invitation received from the invitation system.
    /// </summary>
    /// <param name="invitation">The invitation.</param>
    /// <param name="shouldAutoAccept">True if the system is requesting that the client auto-accept
    /// the invitation.  This will only be true if the user explicitly accepted the invitation from
    /// the notification popup.</param>
    public delegate void InvitationReceivedDelegate(Multiplayer.Invitation invitation,
        bool shouldAutoAccept);
}

namespace GooglePlayGames.BasicApi.Multiplayer
{
    /// <summary>
    /// A delegate that represents a method that can accept an incoming match.
    /// </summary>
    /// <param name="match">The match.</param>
    /// <param name="shouldAutoLaunch">True if the system has requested that the match be
    /// automatically started.  The game can use this as a signal to automatically accept the
    /// match without waiting for the user to tap on it.  This is typically set when the user has
    /// accepted an invitation from the notification popup.</param>
    public delegate void MatchDelegate(TurnBasedMatch match,
                                       bool shouldAutoLaunch);
}
