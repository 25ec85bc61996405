/*
 * Bridges the game to Google Play Games for sign-in, achievements and one cloud save slot. After
 * each successful sign-in, AfterAuthOps resets the sync state, flushes achievements held in
 * PlayerPrefs, and may load the cloud save. LoadState opens the slot with manual conflict
 * resolution; OnStateLoadedCallback then reads it, merges it with the local cache through
 * SaveMerger, and writes back through SaveState, while ConflictCallback merges both sides of a
 * conflict. The fields initLoad, conflictErr and lastSavedTimestamp are shared between these
 * callbacks and hold the order in which they may run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using UnityEngine;
using UnityEngine.SocialPlatforms;

public class GPGSOperations
{
    public const string achQueueName = "achievements_queue";
    public const string autologinName = "autologin";
    public const string savedGamesFilename = "master_data";

    // Achievements
    public const string ACH_HUMBLE_BEGINNINGS = "YOUR_ACHIEVEMENT_ID_HUMBLE_BEGINNINGS";
    public const string ACH_EVERYTHING_IS_POSSIBLE = "YOUR_ACHIEVEMENT_ID_EVERYTHING_IS_POSSIBLE";
    public const string ACH_IN_A_SINGLE_BREATH = "YOUR_ACHIEVEMENT_ID_IN_A_SINGLE_BREATH";
    public const string ACH_CONNOISSEUR_OF_NATURE = "YOUR_ACHIEVEMENT_ID_CONNOISSEUR_OF_NATURE";
    public const string ACH_SPACE_EXPLORER = "YOUR_ACHIEVEMENT_ID_SPACE_EXPLORER";
    public const string ACH_MASTER_OF_ABSTRACTION = "YOUR_ACHIEVEMENT_ID_MASTER_OF_ABSTRACTION";

    /// <summary>
    /// Achievement id to progress, kept in memory and mirrored as JSON in PlayerPrefs until the
    /// report succeeds.
    /// </summary>
    private Dictionary<string, double> achievementsQueue;
    /// <summary>
    /// True from sign-in until the first load has finished and settled; SaveState refuses normal
    /// saves while it is set.
    /// </summary>
    private bool initLoad;
    /// <summary>
    /// Set by ConflictCallback so the next successful open writes the merged cache instead of
    /// reading data again.
    /// </summary>
    private bool conflictErr;
    /// <summary>
    /// Timestamp of the last cloud state known to match the local one; a cloud save with a later
    /// stamp is merged before being overwritten.
    /// </summary>
    private DateTime lastSavedTimestamp;
    private ISavedGameClient savedGameClient;

    public delegate void Callback(bool success);
    public event Callback Finished;

    // Misc members
    private float lastAuthBtnHit;

    // Auth funcs

    public void SignIn()
    {
        // When already signed in, nothing is attempted and listeners receive false.
        if (!Social.localUser.authenticated)
        {
            // The call time is kept so a failure that arrives within 0.6 seconds, for example
            // after 0.3 seconds, triggers a retry through PlayGamesPlatform, while one after 2
            // seconds does not.
            lastAuthBtnHit = Time.realtimeSinceStartup;

            // Use UnityEngine.Social Social Platform API
            Social.localUser.Authenticate(success =>
            {
                if (success)
                {
                    PlayerPrefs.SetInt(autologinName, 1);
                    PlayerPrefs.Save();
                    AfterAuthOps();
                }
                else if ((Time.realtimeSinceStartup - lastAuthBtnHit) < .6f)
                {
                    // Retry through the Play Games platform
                    ((PlayGamesPlatform)Social.Active).Authenticate(success2 =>
                    {
                        if (success2)
                        {
                            PlayerPrefs.SetInt(autologinName, 1);
                            PlayerPrefs.Save();
                            AfterAuthOps();
                        }
                    }, true);
                }

                // Listeners get the outcome of the first attempt; the retry's result is used only
                // for the autologin flag and AfterAuthOps.
                if (Finished != null)
                {
                    Finished(success);
                }
            });
        }
        else
        {
            if (Finished != null)
            {
                Finished(false);
            }
        }
    }

    public void Autologin()
    {
        // Tries only when not yet signed in and an earlier sign-in stored the autologin flag;
        // every path ends with MetadataDB.autologinDone set to true.
        if (!Social.localUser.authenticated && (PlayerPrefs.GetInt(autologinName, 0) == 1))
        {
            // Authenticate through the Play Games platform
            ((PlayGamesPlatform)Social.Active).Authenticate(success =>
            {
                if (!success)
                {
                    // Something was wrong with our saved credentials
                    PlayerPrefs.DeleteKey(autologinName);
                    PlayerPrefs.Save();
                }
                else
                {
                    AfterAuthOps();
                }

                // Signal Metadata that autologin is done already
                MetadataDB.autologinDone = true;
            }, true);            
        }
        else
        {
            // Same as above: autologin is not enabled
            MetadataDB.autologinDone = true;
        }
    }

    public void AfterAuthOps()
    {
        // Resets the sync state on every sign-in, so the next LoadState is treated as an initial
        // load.
        savedGameClient = GooglePlayGames.PlayGamesPlatform.Instance.SavedGame;

        initLoad = true;
        conflictErr = false;

        // A zero timestamp means any cloud save counts as newer than the last known one.
        lastSavedTimestamp = new DateTime(0);

        // Queued achievements are sent first, then the cloud save is loaded if
        // MetadataDB.useCloudSave is set.
        FlushAchievementQueue();
        
        if (MetadataDB.useCloudSave)
        {
            LoadState();
        }
    }

    public void SignOut()
    {
        ((PlayGamesPlatform)Social.Active).SignOut();

        // Once the client is null, LoadState and SaveState only log an error until the next
        // sign-in.
        savedGameClient = null;

        PlayerPrefs.DeleteKey(autologinName);
        PlayerPrefs.Save();
    }

    // Cloud-related opreations

    public void LoadOrCreateAchievementQueue()
    {
        // Loaded at most once per instance; a missing, empty or unreadable stored string leaves an
        // empty queue.
        if (achievementsQueue == null)
        {
            var serializedData = PlayerPrefs.GetString(achQueueName);

            try
            {
                // The queue is read from PlayerPrefs only while the field is still null.
                if (!string.IsNullOrEmpty(serializedData))
                {
                    achievementsQueue = MetadataDB.jsonReader.Read<Dictionary<string, double>>(serializedData);
                }
                else
                {
                    achievementsQueue = new Dictionary<string, double>();
                }
            }
            catch (Exception e)
            {
                // We do not care about protecting this data
                Debug.LogError("Error while reading Achievements Queue. Replacing with empty queue. Details: " + e.Message);
                achievementsQueue = new Dictionary<string, double>();
            }
        }
    }

    public void FlushAchievementQueue()
    {        
        // If somehow achievement(s) are stuck in queue...
        if (Social.localUser.authenticated)
        {
            LoadOrCreateAchievementQueue();

            if (achievementsQueue.Count > 0)
            {
                // Callbacks remove entries from achievementsQueue, so the loop walks a copy of it
                // instead.
                var queue = new Dictionary<string, double>(achievementsQueue);

                // Counts the callbacks still pending; the one that brings it to zero persists the
                // queue. With three entries of which two succeed, the third callback stores the
                // one that is left.
                long queueCounter = queue.LongCount();

                foreach (var achievement in queue)
                {
                    Social.ReportProgress(achievement.Key, achievement.Value, success =>
                    {
                        // At least mark this achievement as unlocked
                        if (success)
                        {
                            // Failed reports stay queued and are retried on the next flush.
                            achievementsQueue.Remove(achievement.Key);
                        }

                        // Do the flushing operation whenever we're done
                        if (Interlocked.Decrement(ref queueCounter) == 0)
                        {
                            if (achievementsQueue.Count > 0)
                            {
                                // What is left is saved as JSON; an empty queue removes the key
                                // instead.
                                PlayerPrefs.SetString(achQueueName, MetadataDB.jsonWriter.Write(achievementsQueue));
                            }
                            else
                            {
                                // If there is no achievements left -> key is meaningless
                                PlayerPrefs.DeleteKey(achQueueName);
                            }

                            PlayerPrefs.Save();
                        }
                    });
                }
            }
        }
    }

    public void ActivateAchievementOrSendToQueue(string achId, double progress)
    {
        LoadOrCreateAchievementQueue();

        // A second request for an id already in the queue keeps the progress first stored.
        if (!achievementsQueue.ContainsKey(achId))
        {
            achievementsQueue.Add(achId, progress);

            PlayerPrefs.SetString(achQueueName, MetadataDB.jsonWriter.Write(achievementsQueue));
            PlayerPrefs.Save();
        }

        // When not signed in, the flush does nothing and the entry waits in PlayerPrefs for a
        // later sign-in.
        FlushAchievementQueue();
    }

    private SaveJSON RawSaveMerger(byte[] rawSaveState2, byte[] rawSaveState1 = null, bool useLocalInsteadOfState1 = true)
    {
        SaveJSON parsedSaveMetadata1 = null;
        SaveJSON parsedSaveMetadata2 = null;

        try
        {
            // State1 is parsed only when the caller supplies it in place of the local cache;
            // unreadable JSON on either side is logged and treated as null, so the merge falls
            // back to the other side.
            if (!useLocalInsteadOfState1 && (rawSaveState1 != null))
            {
                parsedSaveMetadata1 = MetadataDB.jsonReader.Read<SaveJSON>(System.Text.Encoding.UTF8.GetString(rawSaveState1));
            }
        }
        catch (Exception e)
        {
            var msg = "JSON structure of saveState1 is corrupted. useLocal is: " + useLocalInsteadOfState1 + ".";
            Debug.LogError(msg + " Details: " + e.Message);
        }

        try
        {
            if (rawSaveState2 != null)
            {
                parsedSaveMetadata2 = MetadataDB.jsonReader.Read<SaveJSON>(System.Text.Encoding.UTF8.GetString(rawSaveState2));
            }
        }
        catch (Exception e)
        {
            var msg = "JSON structure of saveState2 is corrupted.";
            Debug.LogError(msg + " Details: " + e.Message);
            // Only a corrupt state2 is also sent to analytics.
            AnalyticsPlugin.LogException("GPGSOperations.SaveMerger", msg, false);
        }
        
        return SaveMerger(parsedSaveMetadata2, parsedSaveMetadata1, useLocalInsteadOfState1);
    }

    private SaveJSON SaveMerger(SaveJSON saveState2, SaveJSON saveState1 = null, bool useLocalInsteadOfState1 = true)
    {
        // By default the first side is the local cache MetadataDB.cachedSaveFile, and anything
        // passed as saveState1 is ignored.
        if (useLocalInsteadOfState1)
        {
            saveState1 = MetadataDB.cachedSaveFile;
        }

        // If one side is missing, the other is returned unchanged; if both passed sides are
        // missing, the local cache is returned.
        if ((saveState1 != null) && (saveState2 == null))
        {
            return saveState1;
        }
        else if ((saveState1 == null) && (saveState2 != null))
        {
            return saveState2;
        }
        else if ((saveState1 == null) && (saveState2 == null) && !useLocalInsteadOfState1)
        {
            return MetadataDB.cachedSaveFile;
        }

        // Every set in state2 is merged into state1, and sets found only in state2 are added as
        // they stand.
        foreach (var setProgressEntry in saveState2.setProgress)
        {
            if (saveState1.setProgress.ContainsKey(setProgressEntry.Key))
            {
                // Merger
                var tmpProgress1 = saveState1.setProgress[setProgressEntry.Key];
                var tmpProgress2 = setProgressEntry.Value;

                // Skip lists are merged only when at least one side has one; a missing list
                // becomes empty so both can be read.
                if ((tmpProgress1.skipped != null) || (tmpProgress2.skipped != null))
                {
                    if (tmpProgress1.skipped == null)
                    {
                        tmpProgress1.skipped = new List<int>();
                    }
                    else if (tmpProgress2.skipped == null)
                    {
                        tmpProgress2.skipped = new List<int>();
                    }

                    var skipped = new List<int>();
                    
                    // The side with the higher lastTrackedLevel leads; on a tie the state2 entry
                    // leads.
                    var betterSkipProgress = tmpProgress1.lastTrackedLevel > tmpProgress2.lastTrackedLevel ? tmpProgress1 : tmpProgress2;
                    var worseSkipProgress = tmpProgress1.lastTrackedLevel > tmpProgress2.lastTrackedLevel ? tmpProgress2 : tmpProgress1;

                    foreach (var skip in betterSkipProgress.skipped)
                    {
                        // A skip from the leading side is kept if it lies beyond the other side's
                        // progress or was skipped there too. With leading skips [3, 8] and the
                        // other side at level 5 with skips [3], both are kept; a leading skip of 2
                        // against a side at level 5 with no skips is dropped.
                        if ((skip > worseSkipProgress.lastTrackedLevel) || worseSkipProgress.skipped.Contains(skip))
                        {
                            skipped.Add(skip);
                        }
                    }
                    
                    // An empty merged list is stored as null.
                    tmpProgress1.skipped = skipped.Count > 0 ? skipped : null;
                }

                // Progress takes the higher level of the two, and everSkipped holds if either side
                // ever skipped.
                tmpProgress1.lastTrackedLevel = Mathf.Max(tmpProgress1.lastTrackedLevel, tmpProgress2.lastTrackedLevel);
                tmpProgress1.everSkipped = tmpProgress1.everSkipped || tmpProgress2.everSkipped;
                
                // Writes the entry back, which is needed if the progress type is a struct.
                saveState1.setProgress[setProgressEntry.Key] = tmpProgress1;
            }
            else
            {
                saveState1.setProgress.Add(setProgressEntry.Key, setProgressEntry.Value);
            }
        }

        foreach (var tutHiddenEntry in saveState2.tutorialHidden)
        {
            if (saveState1.tutorialHidden.ContainsKey(tutHiddenEntry.Key))
            {
                // A tutorial hidden on either side stays hidden.
                saveState1.tutorialHidden[tutHiddenEntry.Key] = tutHiddenEntry.Value || saveState1.tutorialHidden[tutHiddenEntry.Key];
            }
            else
            {
                saveState1.tutorialHidden.Add(tutHiddenEntry.Key, tutHiddenEntry.Value);
            }
        }

        return saveState1;
    }

    public void LoadState(bool prepareCommit = false)
    {
        if ((savedGameClient != null))
        {
            // When neither flag holds, nothing is opened and nothing is logged.
            if (initLoad || prepareCommit)
            {
                // Conflicts go to ConflictCallback; the opened slot then reaches
                // OnStateLoadedCallback.
                savedGameClient.OpenWithManualConflictResolution(savedGamesFilename, DataSource.ReadCacheOrNetwork, true, ConflictCallback, OnStateLoadedCallback);
            }
        }
        else
        {
            Debug.LogError("LoadState call failed: SavedGamesClient is null.");
        }
    }

    public void SaveState(bool force = false, ISavedGameMetadata metadata = null)
    {
        if ((savedGameClient != null))
        {
            // While initLoad holds, only forced saves get through, so the local cache cannot
            // overwrite cloud data that has not been read yet.
            if (!initLoad || force)
            {
                if (metadata != null)
                {
                    savedGameClient.CommitUpdate(metadata, new SavedGameMetadataUpdate.Builder().Build(), MetadataDB.GetCachedSaveFile(), OnStateSavedCallback);
                }
                else
                {
                    // Without metadata the slot is opened first; OnStateLoadedCallback then merges
                    // any newer cloud data and calls back here with the metadata.
                    LoadState(true);
                }
            }
        }
        else
        {
            Debug.LogError("SaveState call failed: SavedGamesClient is null.");
        }
    }

    private void OnStateLoadedCallback(SavedGameRequestStatus status, ISavedGameMetadata metadata)
    {
        if (status == SavedGameRequestStatus.Success)
        {
            // In case of conflict, the resolver will overwrite the in-cloud save
            if (conflictErr)
            {
                // After a conflict the merged cache is already in MetadataDB, so it is committed
                // right away.
                SaveState(true, metadata);
            }
            else
            {
                if (initLoad)
                {
                    // On the first load after sign-in the cloud bytes are compared with the local
                    // file before anything is written.
                    savedGameClient.ReadBinaryData(metadata, (binaryRequestStatus, binaryData) =>
                    {
                        if (binaryRequestStatus == SavedGameRequestStatus.Success)
                        {
                            // Force save to avoid overriding data with remote storage
                            if ((binaryData != null) && (binaryData.Length > 0))
                            {
                                // Both sides are compared as byte sequences; any difference
                                // triggers a merge and a forced commit, and only an exact match
                                // ends the initial load without writing.
                                var localData = MetadataDB.GetCachedSaveFile(false);
                                var gpData = Dump.CompressInByte(binaryData);

                                if (!localData.SequenceEqual(gpData))
                                {
                                    MetadataDB.cachedSaveFile = RawSaveMerger(gpData);
                                    PostMergeOps();
                                    SaveState(true, metadata);
                                }
                                else
                                {
                                    // With no difference there is nothing to commit, so the
                                    // initial load ends here and the cloud timestamp becomes the
                                    // reference.
                                    initLoad = false;
                                    lastSavedTimestamp = metadata.LastModifiedTimestamp;
                                }
                            }
                            else
                            {
                                // An empty slot is filled with the local data; a forced save is
                                // needed because initLoad is still set.
                                SaveState(true, metadata);
                            }
                        }
                        else
                        {
                            Debug.LogWarning("Cannot read SavedGames binary data at LoadState! Details: " + binaryRequestStatus);
                        }
                    });
                }
                else
                {
                    // Cloud data no newer than the last known save can be overwritten without
                    // reading it.
                    if (metadata.LastModifiedTimestamp <= lastSavedTimestamp)
                    {
                        // Not forced: initLoad is false on this branch, so the commit goes
                        // through.
                        SaveState(false, metadata);
                    }
                    else
                    {
                        // The cloud changed since the last known save, so it is merged into the
                        // cache before the commit.
                        savedGameClient.ReadBinaryData(metadata, (binaryRequestStatus, binaryData) =>
                        {
                            if (binaryRequestStatus == SavedGameRequestStatus.Success)
                            {
                                MetadataDB.cachedSaveFile = RawSaveMerger(Dump.CompressInByte(binaryData));
                                PostMergeOps();
                                SaveState(false, metadata);
                            }
                            else
                            {
                                Debug.LogWarning("Cannot read SavedGames binary data at LoadState! Details: " + binaryRequestStatus);
                            }
                        });
                    }
                }
            }
        }
        else
        {
            Debug.LogWarning("Cannot load SavedGames metadata at LoadState! Details: " + status);
        }
    }

    private void OnStateSavedCallback(SavedGameRequestStatus status, ISavedGameMetadata metadata)
    {
        if (status == SavedGameRequestStatus.Success)
        {
            if (initLoad)
            {
                // Only a successful commit ends the initial load and the conflict state; a failure
                // leaves both flags as they were.
                initLoad = false;
            }

            if (conflictErr)
            {
                conflictErr = false;
            }

            // Later loads compare against this stamp to decide whether the cloud must be merged
            // first.
            lastSavedTimestamp = metadata.LastModifiedTimestamp;
        }
        else
        {
            Debug.LogError("SaveState failed. Details: " + status);
        }
    }

    private void ConflictCallback(IConflictResolver resolver, ISavedGameMetadata original, byte[] originalData, ISavedGameMetadata unmerged, byte[] unmergedData)
    {
        // Setting the flag makes the open that follows commit the merged result instead of reading
        // again.
        conflictErr = true;

        // guaranteeing most up to date save based on levels progressed
        var resultMergeLtoC = RawSaveMerger(Dump.CompressInByte(unmergedData), Dump.CompressInByte(originalData), false);
        // First the unmerged cloud data is merged with the original, then that result is merged
        // into the local cache, so progress from all three sources survives.
        MetadataDB.cachedSaveFile = SaveMerger(resultMergeLtoC);
        PostMergeOps();

        // The unmerged metadata is chosen; the local cache already holds the combined data.
        resolver.ChooseMetadata(unmerged);
    }

    private void PostMergeOps()
    {
        // Save GPGS-generated data
        MetadataDB.FlushCachedSaveFile(false);

        // Copy GPGS-generated data to runtime if user in Game scene
        if (ScreenFader.loadLevelTarget == ScreenFader.Scene.GameLevelScene)
        {
            var gameFmwrk = GameObject.Find("GameFramework");

            // The merged data is copied to the running game only when GameFramework exists in the
            // scene.
            if (gameFmwrk)
            {
                gameFmwrk.GetComponent<GameFramework>().CalculateEssentials();
            }
        }
    }
}
