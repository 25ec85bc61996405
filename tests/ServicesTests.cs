/*
 * Drives the game host through sign-in, cloud save sync, queued achievements, banner ads and
 * analytics, and checks the results in logs, the show text and files in the data folder. Cloud
 * writes a cloud copy the way the host's fake sign-in service reads it: compressed bytes, plus a
 * .time file holding its timestamp in ticks. Save builds the save JSON used in those copies, and
 * Local reads the local save back. Sync tests set up a local save and a cloud copy, sign in
 * through Options, and then compare the merged result in both places.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using JsonFx.Json;
using Xunit;

public class ServicesTests {
	static string Save (string setProgress, string tutorials = "{}") {
		// Builds a full save document from raw JSON fragments for setProgress and tutorialHidden.
		return "{\"setProgress\":" + setProgress + ",\"tutorialHidden\":" + tutorials + ",\"version\":1}";
	}

	/// <summary>The cloud copy of the save; unmerged is a commit made on an older version, waiting as a conflict.</summary>
	static void Cloud (string data, string save, string name = "master_data", long ticks = 1000) {
		// The cloud store sits under gpg/tester/saves in the data folder, one .bin file per save
		// name.
		string dir = Path.Combine (data, "gpg", "tester", "saves");
		Directory.CreateDirectory (dir);
		// The bytes are compressed with Dump.CompressOutByte; tests decode them again with
		// Dump.CompressInByte.
		File.WriteAllBytes (Path.Combine (dir, name + ".bin"), Dump.CompressOutByte (Encoding.UTF8.GetBytes (save)));
		File.WriteAllText (Path.Combine (dir, name + ".bin.time"), ticks.ToString ());
	}

	static SaveJSON Local (string data) {
		return new JsonReader ().Read<SaveJSON> (Game.Save (data));
	}

	static string SignInFromOptions (Game game) {
		game.ToMenu ().Do ("press OptionsButton");
		// Returns the output of the press and of the two-second wait together, so messages logged
		// during sign-in can be searched.
		return game.Do ("press SignIn") + game.Do ("wait 2");
	}

	[Fact]
	public void SignInAndOutFromTheChooserAndOptionsAndAutologinNextTime () {
		string data;
		using (var game = new Game ().ToMenu ()) {
			data = game.data;
			game.Do ("wait 1");
			// The sign-in goes through two states: "Please wait..." first, then the greeting once
			// a second has passed.
			game.Do ("press Login");
			Assert.Contains ("text LoginText: Please wait...", game.Do ("show"));
			game.Do ("wait 1");
			string hello = game.Do ("show");
			Assert.Contains ("text LoginText: Hello, <b>tester</b>. / Tap here to sign out.", hello);
			Assert.Contains ("input lock: off", hello);
			game.Do ("press OptionsButton");
			string options = game.Do ("show");
			Assert.Contains ("text SignInText: Sign out", options);
			Assert.DoesNotContain ("Achievements (disabled)", options);
		}
		// The same data folder starts signed in through autologin. Pressing SignIn in Options
		// signs out and disables Achievements.
		using (var game = new Game (data).ToMenu ()) {
			Assert.Contains ("Hello, <b>tester</b>", game.Do ("wait 1") + game.Do ("show"));
			game.Do ("press OptionsButton");
			game.Do ("press SignIn");
			game.Do ("wait 2");
			string options = game.Do ("show");
			Assert.Contains ("text SignInText: Sign in", options);
			Assert.Contains ("button Achievements (disabled)", options);
			Assert.Contains ("text LoginText: Tap here to sign in", options);
		}
		// Signing out removes the autologin entry from prefs.txt.
		Assert.DoesNotContain ("autologin", File.ReadAllText (Path.Combine (data, "prefs.txt")));
	}

	[Fact]
	public void AFailedSignInIsRetriedThenRestoresTheTextsAndAFailedAutologinIsForgotten () {
		string data;
		using (var game = new Game ()) {
			data = game.data;
			game.Do ("fail signin");
			string tried = SignInFromOptions (game);
			// "fail signin" makes sign-in fail; two failure messages mean one retry, after which
			// the button text is restored and enabled.
			Assert.Equal (2, Regex.Matches (tried, "sign-in failed").Count);
			string options = game.Do ("show");
			Assert.Contains ("text SignInText: Sign in", options);
			Assert.DoesNotContain ("SignIn (disabled)", options);
		}
		// prefs.txt holds tab-separated key and value lines; this marks autologin for the next
		// start.
		File.AppendAllText (Path.Combine (data, "prefs.txt"), "autologin\t1\n");
		using (var game = new Game (data)) {
			game.Do ("fail signin");
			game.ToMenu ().Do ("wait 1");
			Assert.Contains ("sign-in failed", game.all.ToString ());
		}
		// The failed autologin removed the entry.
		Assert.DoesNotContain ("autologin", File.ReadAllText (Path.Combine (data, "prefs.txt")));
	}

	[Fact]
	public void AQueuedAchievementKeepsItsFirstProgressAndIsReportedOnceSignedIn () {
		string data = Game.WithSave ("{}");
		// The queue value is URI-escaped JSON, mapping achievement ids to percent progress.
		File.AppendAllText (Path.Combine (data, "prefs.txt"), "achievements_queue\t" + Uri.EscapeDataString ("{\"ACHIEVEMENT_ID_4\":50,\"ACHIEVEMENT_ID_2\":50}") + "\n");
		using (var game = PlayLevelTests.Play (new Game (data))) {
			PlayLevelTests.Solve (game, 0, 0);
			game.Do ("wait 3");
			string queue = Uri.UnescapeDataString (File.ReadAllText (Path.Combine (data, "prefs.txt")));
			Assert.Contains ("\"ACHIEVEMENT_ID_2\":50", queue);
			// Solving level 1 leaves the queued 50 for ACHIEVEMENT_ID_2 instead of replacing it
			// with 100.
			Assert.DoesNotContain ("\"ACHIEVEMENT_ID_2\":100", queue);
			game.Do ("click ScreenFader");
			game.Do ("wait 2");
			game.Do ("press OptionsButton");
			Assert.Contains ("button Achievements (disabled)", game.Do ("show"));
			game.Do ("press SignIn");
			game.Do ("wait 2");
			// After sign-in the queue has been reported, so both achievements list at 50% and the
			// queue entry is gone from prefs.txt.
			string listed = game.Do ("press Achievements");
			Assert.Contains ("Achievement ACHIEVEMENT_ID_2: 50%", listed);
			Assert.Contains ("Achievement ACHIEVEMENT_ID_4: 50%", listed);
		}
		Assert.DoesNotContain ("achievements_queue", File.ReadAllText (Path.Combine (data, "prefs.txt")));
	}

	[Fact]
	public void FirstSyncMergesTheCloudSaveIntoTheLevelGridAndCommitsIt () {
		string data = Game.WithSave ("{\"0\":{\"lastTrackedLevel\":1}}");
		// Local progress reaches index 1, the cloud's reaches 4 with level index 3 skipped.
		Cloud (data, Save ("{\"0\":{\"lastTrackedLevel\":4,\"skipped\":[3],\"everSkipped\":true}}"));
		using (var game = new Game (data)) {
			SignInFromOptions (game);
			game.Do ("key escape");
			game.Do ("press Singleplayer");
			game.Do ("wait 1");
			game.Do ("tap " + Game.At (game.Do ("show"), "slot 0"));
			string levels = game.Do ("show");
			Assert.Matches ("slot 2 \"Level 3\" at [^\n]*, completed", levels);
			// After the merge, level index 2 is marked completed, while slots 3 and 5 end their
			// lines right after the art, with no completed mark.
			Assert.Matches ("slot 3 \"Level 4\" at [^\n]*art img_3\n", levels);
			Assert.Matches ("slot 5 \"Level 6\" at [^\n]*art img_5\n", levels);
		}
		Assert.Equal (4, Local (data).setProgress["0"].lastTrackedLevel);
		string cloud = Path.Combine (data, "gpg", "tester", "saves", "master_data.bin");
		Assert.Equal (4, new JsonReader ().Read<SaveJSON> (Encoding.UTF8.GetString (Dump.CompressInByte (File.ReadAllBytes (cloud)))).setProgress["0"].lastTrackedLevel);
		// The merged save is written back to the cloud with a timestamp later than the 1000 ticks
		// it had.
		Assert.True (long.Parse (File.ReadAllText (cloud + ".time")) > 1000);
	}

	[Fact]
	public void ALaterSaveCommitsAtOnceUnlessTheCloudCopyIsNewerThenMergesFirst () {
		string data = Game.WithSave ("{}");
		using (var game = PlayLevelTests.Play (new Game (data))) {
			// Signed in inside the level, each later save goes straight to the cloud copy.
			SignInFromOptionsInLevel (game);
			string cloud = Path.Combine (data, "gpg", "tester", "saves", "master_data.bin");
			game.Do ("press SkipButton");
			game.Do ("wait 3");
			Assert.Contains ("\"skipped\":[0]", Encoding.UTF8.GetString (Dump.CompressInByte (File.ReadAllBytes (cloud))));
			// The cloud copy is given a timestamp one tick past the last commit, so it counts as
			// newer.
			Cloud (data, Save ("{\"1\":{\"lastTrackedLevel\":2}}"), "master_data", long.Parse (File.ReadAllText (cloud + ".time")) + 1);
			game.Do ("click ScreenFader");
			game.Do ("wait 2");
			game.Do ("press SkipButton");
			game.Do ("wait 3");
			SaveJSON merged = new JsonReader ().Read<SaveJSON> (Encoding.UTF8.GetString (Dump.CompressInByte (File.ReadAllBytes (cloud))));
			Assert.Equal (2, merged.setProgress["1"].lastTrackedLevel);
			// The second skip merged the newer cloud set 1 first. Set 0 now lists both skips, and
			// the local save gained set 1 too.
			Assert.Equal (new[] { 0, 1 }, merged.setProgress["0"].skipped);
			Assert.Equal (2, Local (data).setProgress["1"].lastTrackedLevel);
		}
	}

	static void SignInFromOptionsInLevel (Game game) {
		game.Do ("press OptionsButton");
		game.Do ("press SignIn");
		game.Do ("wait 2");
		// Escape closes Options and returns to the level.
		game.Do ("key escape");
	}

	[Fact]
	public void AConflictMergesBothCloudVersionsWithTheLocalSave () {
		string data = Game.WithSave ("{\"2\":{\"lastTrackedLevel\":1}}");
		Cloud (data, Save ("{\"0\":{\"lastTrackedLevel\":2}}"));
		// A second version under master_data.unmerged with a later timestamp stands for the
		// pending conflict.
		Cloud (data, Save ("{\"1\":{\"lastTrackedLevel\":0}}"), "master_data.unmerged", 2000);
		using (var game = new Game (data))
			Assert.Contains ("conflict resolved", SignInFromOptions (game));
		SaveJSON merged = Local (data);
		// Each set comes from the one version that has it: set 0 from the cloud, set 1 from the
		// unmerged copy, set 2 from the local save.
		Assert.Equal (2, merged.setProgress["0"].lastTrackedLevel);
		Assert.Equal (0, merged.setProgress["1"].lastTrackedLevel);
		Assert.Equal (1, merged.setProgress["2"].lastTrackedLevel);
	}

	[Fact]
	public void SaveMergerRules () {
		string data = Game.WithSave ("{\"0\":{\"lastTrackedLevel\":10,\"skipped\":[4,12],\"everSkipped\":false},\"1\":{\"lastTrackedLevel\":1,\"skipped\":[1]}}");
		Cloud (data, Save ("{\"0\":{\"lastTrackedLevel\":8,\"skipped\":[4,6],\"everSkipped\":true},\"1\":{\"lastTrackedLevel\":5}}", "{\"0\":true}"));
		using (var game = new Game (data))
			SignInFromOptions (game);
		SaveJSON merged = Local (data);
		// lastTrackedLevel takes the larger value (10 over 8, 5 over 1). skipped follows the side
		// with that larger value ([4,12] locally, null from the cloud). everSkipped is true if
		// either side has it, and tutorialHidden comes in from the cloud.
		Assert.Equal (10, merged.setProgress["0"].lastTrackedLevel);
		Assert.Equal (new[] { 4, 12 }, merged.setProgress["0"].skipped);
		Assert.True (merged.setProgress["0"].everSkipped);
		Assert.Equal (5, merged.setProgress["1"].lastTrackedLevel);
		Assert.Null (merged.setProgress["1"].skipped);
		Assert.True (merged.tutorialHidden["0"]);

		data = Game.WithSave ("{\"0\":{\"lastTrackedLevel\":3}}");
		string dir = Path.Combine (data, "gpg", "tester", "saves");
		Directory.CreateDirectory (dir);
		// Cloud bytes that decode to non-JSON log a corruption error, and the local save is kept
		// unchanged.
		File.WriteAllBytes (Path.Combine (dir, "master_data.bin"), Dump.CompressOutByte (Encoding.UTF8.GetBytes ("corrupt")));
		File.WriteAllText (Path.Combine (dir, "master_data.bin.time"), "1000");
		using (var game = new Game (data))
			Assert.Contains ("JSON structure of saveState2 is corrupted", SignInFromOptions (game));
		Assert.Equal (3, Local (data).setProgress["0"].lastTrackedLevel);
	}

	[Fact]
	public void BannerRetriesAnInternalErrorThreeTimesAndASuccessResetsTheCount () {
		// Each --fail argument makes one banner load fail with the given message, in order.
		using (var game = new Game (null, "en_US.UTF-8", "--fail", "ad Internal error", "--fail", "ad Internal error", "--fail", "ad Internal error", "--fail", "ad Internal error")) {
			string start = game.End ();
			// Four internal errors in a row give three retries and then stop, so four failures are
			// logged.
			Assert.Equal (3, Regex.Matches (start, "Retrying").Count);
			Assert.Equal (4, Regex.Matches (start, "failed to load: Internal error").Count);
		}
		using (var game = new Game (null, "en_US.UTF-8", "--fail", "ad Internal error", "--fail", "ad No fill")) {
			string start = game.End ();
			// A no-fill failure after an internal error is not retried, so only one retry appears.
			Assert.Single (Regex.Matches (start, "Retrying"));
			Assert.Contains ("failed to load: No fill", start);
		}
		using (var game = new Game ()) {
			Assert.Contains ("banner: hidden", game.Do ("show"));
			// The banner is hidden at start, shown on the main menu, and hidden again on Credits.
			Assert.Contains ("banner: shown", game.ToMenu ().Do ("show"));
			game.Do ("press Credits");
			Assert.Contains ("banner: hidden", game.Do ("show"));
		}
	}

	[Fact]
	public void AnalyticsStartsASessionAndSendsScreensUnlessItCannotStart () {
		using (var game = new Game ()) {
			string menu = game.ToMenu ().Do ("show");
			Assert.Contains ("CallStatic StartSession(UA-00000000-0)", game.all.ToString ());
			// Reaching the menu sends exactly one screen; pause also sends one.
			Assert.Single (Regex.Matches (game.all.ToString (), "SendScreen"));
			Assert.Contains ("SendScreen", game.Do ("pause"));
			Assert.DoesNotContain ("SendScreen", game.Do ("wait 100"));
			// No screen is sent during the next 100, but one is sent by the time 1400 more have
			// passed.
			Assert.Contains ("SendScreen", game.Do ("wait 1400"));
			game.Do ("press ExitButton");
			Assert.Contains ("SendScreen", game.Do ("press Yes") + game.End ());
		}
		using (var game = new Game ()) {
			// "fail java" makes the analytics start fail; after that, no screen is ever sent.
			game.Do ("fail java");
			game.ToMenu ().Do ("pause");
			string all = game.all.ToString () + game.End ();
			Assert.Contains ("Cannot initialize GA object", all);
			Assert.DoesNotContain ("SendScreen", all);
		}
	}
}
