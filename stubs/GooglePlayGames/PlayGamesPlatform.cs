// Stand-in for the Play Games plug-in's platform and its service: signs in a local player,
// records achievements per player under the data folder and hands out the saved-game client.
using System;
using System.Collections.Generic;
using System.Globalization;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using GooglePlayGames.Native.PInvoke;
using GooglePlayGames.OurUtils;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames {
	public class PlayGamesPlatform : ISocialPlatform {
		// Set by the host or a test: every sign-in fails while it is true.
		internal static bool signInFails;

		static PlayGamesPlatform instance;
		readonly PlayGamesClientConfiguration config;
		readonly PlayGamesLocalUser user;
		readonly SavedGameStore savedGames;
		internal string player;

		PlayGamesPlatform(PlayGamesClientConfiguration config) {
			this.config = config;
			user = new PlayGamesLocalUser(this);
			savedGames = new SavedGameStore(this);
		}

		public static PlayGamesPlatform Instance {
			get { return instance ?? (instance = new PlayGamesPlatform(new PlayGamesClientConfiguration())); }
		}

		public static void InitializeInstance(PlayGamesClientConfiguration configuration) {
			instance = new PlayGamesPlatform(configuration);
		}

		public static PlayGamesPlatform Activate() {
			Social.Active = Instance;
			return Instance;
		}

		public ILocalUser localUser { get { return user; } }

		public ISavedGameClient SavedGame { get { return config.savedGames ? savedGames : null; } }

		/// <summary>
		/// The silent flag is ignored, and sign-in finishes at once under the USER environment name
		/// or "Player". The real platform signs in a Google account asynchronously.
		/// </summary>
		public void Authenticate(Action<bool> callback, bool silent) {
			if (player == null && !signInFails) {
				player = Environment.GetEnvironmentVariable("USER");
				if (string.IsNullOrEmpty(player)) player = "Player";
				Debug.Log("Play Games: signed in as " + player);
			} else if (player == null) {
				Debug.Log("Play Games: sign-in failed");
			}
			if (callback != null) callback(player != null);
		}

		public void SignOut() {
			if (player != null) Debug.Log("Play Games: " + player + " signed out");
			player = null;
		}

		/// <summary>
		/// Keeps the highest progress reported per achievement in a local file, where the real
		/// platform sends it to the Play Games service.
		/// </summary>
		public void ReportProgress(string achievementID, double progress, Action<bool> callback) {
			if (player != null) {
				var all = Achievements();
				double old;
				if (!all.TryGetValue(achievementID, out old) || progress > old) {
					all[achievementID] = progress;
					PlayerFiles.WriteText(player, "achievements.json", PlayerFiles.writer.Write(all));
				}
			}
			if (callback != null) callback(player != null);
		}

		/// <summary>
		/// Only logs the stored achievements, where the real platform opens its achievements
		/// screen.
		/// </summary>
		public void ShowAchievementsUI() {
			if (player == null) return;
			var all = Achievements();
			if (all.Count == 0) Debug.Log("Achievements of " + player + ": none yet");
			foreach (var a in all) {
				Debug.Log("Achievement " + a.Key + ": " + a.Value.ToString(CultureInfo.InvariantCulture) + "%");
			}
		}

		Dictionary<string, double> Achievements() {
			string text = PlayerFiles.ReadText(player, "achievements.json");
			return text == null ? new Dictionary<string, double>() : PlayerFiles.reader.Read<Dictionary<string, double>>(text);
		}
	}

	class PlayGamesLocalUser : ILocalUser {
		readonly PlayGamesPlatform platform;

		internal PlayGamesLocalUser(PlayGamesPlatform platform) { this.platform = platform; }

		public bool authenticated { get { return platform.player != null; } }
		public string userName { get { return platform.player ?? ""; } }
		public void Authenticate(Action<bool> callback) { platform.Authenticate(callback, false); }
	}
}

namespace GooglePlayGames.BasicApi {
	public class PlayGamesClientConfiguration {
		internal bool savedGames;

		public class Builder {
			bool savedGames;

			public Builder EnableSavedGames() {
				savedGames = true;
				return this;
			}

			public PlayGamesClientConfiguration Build() {
				return new PlayGamesClientConfiguration { savedGames = savedGames };
			}
		}
	}

	// Named by src's AppStateClient; nothing here calls through it.
	public interface OnStateLoadedListener {
	}
}

namespace GooglePlayGames.BasicApi.Multiplayer {
	// Named by src's multiplayer delegates; there is no multiplayer here.
	public class Invitation {
	}

	public class TurnBasedMatch {
	}
}
