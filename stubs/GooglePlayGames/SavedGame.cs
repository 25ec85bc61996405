// Stand-in for the Play Games saved-game client and service: each player's saved games are files
// under the data folder with their modification time; a commit on a stale version becomes a
// conflict that the next open of that file hands to the game's conflict callback.
using System;
using System.Globalization;
using System.IO;
using GooglePlayGames.BasicApi.SavedGame;
using GooglePlayGames.OurUtils;
using UnityEngine;

namespace GooglePlayGames.BasicApi.SavedGame {
	public interface ISavedGameClient {
		void OpenWithManualConflictResolution(string filename, DataSource source, bool prefetchDataOnConflict,
			ConflictCallback conflictCallback, Action<SavedGameRequestStatus, ISavedGameMetadata> completedCallback);
		void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback);
		void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData,
			Action<SavedGameRequestStatus, ISavedGameMetadata> callback);
	}

	// No description, cover image or play time is ever changed, so the update carries nothing.
	public struct SavedGameMetadataUpdate {
		public class Builder {
			public SavedGameMetadataUpdate Build() { return new SavedGameMetadataUpdate(); }
		}
	}
}

namespace GooglePlayGames.OurUtils {
	// Files of the signed-in player under persistentDataPath/gpg/<player>/.
	static class PlayerFiles {
		internal static readonly JsonFx.Json.JsonReader reader = new JsonFx.Json.JsonReader();
		internal static readonly JsonFx.Json.JsonWriter writer = new JsonFx.Json.JsonWriter(new JsonFx.Serialization.DataWriterSettings());

		internal static string PathOf(string player, string name) {
			return Path.Combine(Application.persistentDataPath, "gpg", player, name);
		}

		internal static string ReadText(string player, string name) {
			string path = PathOf(player, name);
			return File.Exists(path) ? File.ReadAllText(path) : null;
		}

		internal static void WriteText(string player, string name, string text) {
			string path = PathOf(player, name);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, text);
		}

		// A saved version: its bytes in <name> and its modification time (ticks) in <name>.time.
		internal static bool ReadVersion(string player, string name, out byte[] data, out DateTime time) {
			string path = PathOf(player, name), ticks = ReadText(player, name + ".time");
			data = File.Exists(path) ? File.ReadAllBytes(path) : new byte[0];
			time = ticks == null ? new DateTime(0) : new DateTime(long.Parse(ticks, CultureInfo.InvariantCulture));
			return ticks != null;
		}

		internal static void WriteVersion(string player, string name, byte[] data, DateTime time) {
			string path = PathOf(player, name);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllBytes(path, data ?? new byte[0]);
			File.WriteAllText(path + ".time", time.Ticks.ToString(CultureInfo.InvariantCulture));
		}

		internal static void DeleteVersion(string player, string name) {
			string path = PathOf(player, name);
			File.Delete(path);
			File.Delete(path + ".time");
		}
	}
}

namespace GooglePlayGames.Native.PInvoke {
	class SavedGameMetadata : ISavedGameMetadata {
		public bool IsOpen { get; set; }
		public string Filename { get; set; }
		public string Description { get { return ""; } }
		public string CoverImageURL { get { return null; } }
		public TimeSpan TotalTimePlayed { get { return TimeSpan.Zero; } }
		public DateTime LastModifiedTimestamp { get; set; }
	}

	class SavedGameStore : ISavedGameClient {
		readonly PlayGamesPlatform platform;

		internal SavedGameStore(PlayGamesPlatform platform) { this.platform = platform; }

		static string Stored(string filename) { return "saves/" + filename + ".bin"; }
		static string Unmerged(string filename) { return "saves/" + filename + ".unmerged.bin"; }

		static SavedGameMetadata Meta(string filename, DateTime time) {
			return new SavedGameMetadata { IsOpen = true, Filename = filename, LastModifiedTimestamp = time };
		}

		// A time strictly newer than the stored version's.
		static DateTime NextTime(DateTime stored) {
			DateTime now = DateTime.UtcNow;
			return now > stored ? now : stored.AddTicks(1);
		}

		/// <summary>
		/// Ignores the data source and reads local files. A conflict arises only when an earlier
		/// commit on a stale version left an unmerged copy, whereas the real service detects
		/// conflicts between saves from different devices.
		/// </summary>
		public void OpenWithManualConflictResolution(string filename, DataSource source, bool prefetchDataOnConflict,
				ConflictCallback conflictCallback, Action<SavedGameRequestStatus, ISavedGameMetadata> completedCallback) {
			string player = platform.player;
			if (player == null) {
				completedCallback(SavedGameRequestStatus.AuthenticationError, null);
				return;
			}
			byte[] data, otherData;
			DateTime time, otherTime;
			PlayerFiles.ReadVersion(player, Stored(filename), out data, out time);
			if (!PlayerFiles.ReadVersion(player, Unmerged(filename), out otherData, out otherTime)) {
				completedCallback(SavedGameRequestStatus.Success, Meta(filename, time));
				return;
			}
			var original = Meta(filename, time);
			var unmerged = Meta(filename, otherTime);
			var resolver = new ConflictResolver(chosen => {
				bool useUnmerged = chosen == (ISavedGameMetadata) unmerged || chosen.LastModifiedTimestamp == otherTime;
				DateTime newTime = NextTime(time);
				PlayerFiles.WriteVersion(player, Stored(filename), useUnmerged ? otherData : data, newTime);
				PlayerFiles.DeleteVersion(player, Unmerged(filename));
				Debug.Log("Play Games: saved game " + filename + " conflict resolved");
				completedCallback(SavedGameRequestStatus.Success, Meta(filename, newTime));
			});
			conflictCallback(resolver, original, prefetchDataOnConflict ? data : null, unmerged, prefetchDataOnConflict ? otherData : null);
		}

		/// <summary>
		/// Does not check whether the metadata is open and reads whatever is stored under its
		/// filename, an empty array if nothing is. The real client rejects metadata that is not
		/// open.
		/// </summary>
		public void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback) {
			if (platform.player == null) {
				completedCallback(SavedGameRequestStatus.AuthenticationError, null);
				return;
			}
			byte[] data;
			DateTime time;
			PlayerFiles.ReadVersion(platform.player, Stored(metadata.Filename), out data, out time);
			completedCallback(SavedGameRequestStatus.Success, data);
		}

		/// <summary>
		/// The metadata update is ignored and open state is not checked. The real client applies
		/// description, cover image and play time changes and refuses metadata that is not open.
		/// </summary>
		public void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData,
				Action<SavedGameRequestStatus, ISavedGameMetadata> callback) {
			string player = platform.player;
			if (player == null) {
				callback(SavedGameRequestStatus.AuthenticationError, null);
				return;
			}
			byte[] data;
			DateTime time;
			PlayerFiles.ReadVersion(player, Stored(metadata.Filename), out data, out time);
			DateTime newTime = NextTime(time);
			if (metadata.LastModifiedTimestamp < time) {
				// Made on a version older than the stored one: kept aside until the next open.
				PlayerFiles.WriteVersion(player, Unmerged(metadata.Filename), updatedBinaryData, newTime);
				Debug.Log("Play Games: saved game " + metadata.Filename + " is in conflict");
			} else {
				PlayerFiles.WriteVersion(player, Stored(metadata.Filename), updatedBinaryData, newTime);
			}
			callback(SavedGameRequestStatus.Success, Meta(metadata.Filename, newTime));
		}
	}

	class ConflictResolver : IConflictResolver {
		Action<ISavedGameMetadata> choose;

		internal ConflictResolver(Action<ISavedGameMetadata> choose) { this.choose = choose; }

		public void ChooseMetadata(ISavedGameMetadata chosenMetadata) {
			var c = choose;
			choose = null;
			if (c != null) c(chosenMetadata);
		}
	}
}
