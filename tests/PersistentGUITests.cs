/*
 * Checks the overlays over the menu scene: the exit dialog, options, the tutorial panel, music and
 * mute, notifications, warnings while help is hidden, and the credits link. Several tests end one
 * run and start a second Game on the same data folder, so that prefs.txt shows which settings last
 * across runs. The input lock and banner state in show output tell whether a dialog holds the
 * screen.
 */
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

public class PersistentGUITests {
	[Fact]
	public void ExitDialogOpensOnceClosesWithEscapeAndYesQuits () {
		using (var game = new Game ().ToMenu ()) {
			game.Do ("press ExitButton");
			// While the exit dialog is open, this press does not open the options menu.
			game.Do ("press OptionsButton");
			string open = game.Do ("show");
			Assert.Contains ("text ExitText: Do you want to leave the game?", open);
			Assert.Contains ("text YesText: Yes", open);
			Assert.Contains ("input lock: on; banner: hidden", open);
			Assert.DoesNotContain ("dialog OptionsMenu", open);
			game.Do ("key escape");
			string closed = game.Do ("show");
			Assert.DoesNotContain ("dialog ExitGUI", closed);
			Assert.Contains ("input lock: off; banner: shown", closed);
			// With no dialog open, escape opens the exit dialog instead of closing one.
			game.Do ("key escape");
			Assert.Contains ("dialog ExitGUI", game.Do ("show"));
			// End closes input and reads until the process stops, so the quit message is caught
			// even if it is printed after the press's output.
			Assert.Contains ("The game quit.", game.Do ("press Yes") + game.End ());
		}
	}

	[Fact]
	public void OptionsShowStateStoreHelpAndCloudSaveAndOpenTheTutorial () {
		string data;
		using (var game = new Game ().ToMenu ()) {
			data = game.data;
			game.Do ("press OptionsButton");
			string options = game.Do ("show");
			Assert.Contains ("input lock: on", options);
			Assert.Contains ("text HighSettingsLabel: High quality", options);
			Assert.Contains ("toggle HighQuality: on", options);
			Assert.Contains ("toggle Shadows: off", options);
			Assert.Contains ("button Achievements (disabled)", options);
			game.Do ("press Help");
			// Both presses switch their toggles off; the prefs check below reads the stored
			// values.
			game.Do ("press CloudSave");
			game.Do ("press ShowTutorial");
			string tutorial = game.Do ("show");
			Assert.Contains ("dialog Tutorial", tutorial);
			Assert.DoesNotContain ("dialog OptionsMenu", tutorial);
		}
		// Read after the using block, when Dispose has ended the process.
		string prefs = File.ReadAllText (Path.Combine (data, "prefs.txt"));
		Assert.Contains ("help_hidden\t1", prefs);
		Assert.Contains ("cloudsave\t0", prefs);
		using (var game = new Game (data).ToMenu ()) {
			game.Do ("press OptionsButton");
			string options = game.Do ("show");
			Assert.Contains ("toggle Help: off", options);
			Assert.Contains ("toggle CloudSave: off", options);
			game.Do ("key escape");
			Assert.DoesNotContain ("dialog OptionsMenu", game.Do ("show"));
		}
	}

	[Fact]
	public void QualityTogglesGiveLevelsKeptAcrossRuns () {
		string data;
		using (var game = new Game ().ToMenu ()) {
			data = game.data;
			game.Do ("press OptionsButton");
			// Turning high quality off gives level 0 and disables Shadows. Turning it on gives 1,
			// and adding Shadows gives 2.
			game.Do ("press HighQuality");
			string low = game.Do ("show");
			Assert.Contains ("quality: 0", low);
			Assert.Contains ("toggle Shadows: off (disabled)", low);
			game.Do ("press HighQuality");
			Assert.Contains ("quality: 1", game.Do ("show"));
			game.Do ("press Shadows");
			Assert.Contains ("quality: 2", game.Do ("show"));
			// Turning high quality off again drops Shadows as well, so level 2 needs both presses
			// again.
			game.Do ("press HighQuality");
			string cleared = game.Do ("show");
			Assert.Contains ("quality: 0", cleared);
			Assert.Contains ("toggle Shadows: off (disabled)", cleared);
			game.Do ("press HighQuality");
			// This leaves level 2, which the second run must still show.
			game.Do ("press Shadows");
		}
		using (var game = new Game (data).ToMenu ()) {
			game.Do ("press OptionsButton");
			string options = game.Do ("show");
			Assert.Contains ("quality: 2", options);
			Assert.Contains ("toggle Shadows: on", options);
		}
	}

	[Fact]
	public void TutorialPanelShowsItsPartsOnTapsAndCleansUp () {
		using (var game = new Game ().ToMenu ()) {
			game.Do ("press OptionsButton");
			game.Do ("press ShowTutorial");
			string first = game.Do ("show");
			Assert.Contains ("text TutorialTitle: Drag a block out of the tray", first);
			Assert.Contains ("text TutorialText: Tap the block to put it down", first);
			Assert.Contains ("image TutorialImage: tutorial_drag", first);
			// Each click moves to the next part. The fourth click closes the panel and releases
			// the lock.
			game.Do ("click Tutorial");
			string second = game.Do ("show");
			Assert.Contains ("text TutorialText: Hold and drag the arrow", second);
			Assert.Contains ("image TutorialImage: tutorial_place", second);
			game.Do ("click Tutorial");
			game.Do ("click Tutorial");
			Assert.Contains ("image TutorialImage: tutorial_flip", game.Do ("show"));
			game.Do ("click Tutorial");
			string done = game.Do ("show");
			Assert.DoesNotContain ("dialog Tutorial", done);
			Assert.Contains ("input lock: off; banner: shown", done);

			game.Do ("press OptionsButton");
			game.Do ("press ShowTutorial");
			// Escape also closes the panel partway through.
			game.Do ("key escape");
			Assert.DoesNotContain ("dialog Tutorial", game.Do ("show"));
		}
	}

	[Fact]
	public void MuteIsKeptShowsTheNextActionAndMusicNamesItsTrack () {
		string data;
		using (var game = new Game ().ToMenu ()) {
			data = game.data;
			// Extra wait so that the music has started and its track name can be read.
			game.Do ("wait 6");
			string playing = game.Do ("show");
			string track = Regex.Match (playing, "music: playing ([A-Za-z ]+) at").Groups[1].Value;
			Assert.Contains ("text TrackName: " + track, playing);
			Assert.Contains ("image MuteButton: mute", playing);
			// Waits past the track's length; the negative lookahead then requires a different
			// track.
			game.Do ("wait 125");
			Assert.Matches ("music: playing (?!" + track + " )[A-Za-z ]+ at", game.Do ("show"));
			game.Do ("press MuteButton");
			string muted = game.Do ("show");
			// Muting also stops counting taps, so the count stays 0.
			Assert.Contains ("music: muted; taps played: 0", muted);
			Assert.Contains ("image MuteButton: unmute", muted);
		}
		using (var game = new Game (data).ToMenu ()) {
			// Mute is restored from the first run's prefs.
			Assert.Contains ("music: muted", game.Do ("show"));
			game.Do ("press MuteButton");
			game.Do ("wait 3");
			string unmuted = game.Do ("show");
			// After unmuting, the count shows one tap played.
			Assert.Matches ("music: playing [A-Za-z ]+ at [0-9.]+ s of [0-9]+ s, volume 0[.][0-9]+; taps played: 1", unmuted);
			Assert.Contains ("image MuteButton: mute", unmuted);
		}
	}

	[Fact]
	public void NotificationsTakeFreePlaceholdersAndGoOnATap () {
		using (var game = new Game ().ToMenu ()) {
			game.Do ("press OnlineMode");
			game.Do ("press OnlineMode");
			game.Do ("press OnlineMode");
			// Three presses leave only two notifications, one for each free placeholder.
			Assert.Equal (2, Regex.Matches (game.Do ("show"), "notification NotificationOverlay").Count);
			game.Do ("click NotificationOverlay");
			// A click does not remove a notification at once; it is gone after a short wait.
			Assert.Equal (2, Regex.Matches (game.Do ("show"), "notification NotificationOverlay").Count);
			game.Do ("wait 1.5");
			Assert.Single (Regex.Matches (game.Do ("show"), "notification NotificationOverlay"));
			game.Do ("wait 5");
			// The remaining notification leaves on its own.
			Assert.DoesNotContain ("notification", game.Do ("show"));
		}
	}

	[Fact]
	public void WarningsAreMarkedAndNormalOnesAreDroppedWhileHelpIsHidden () {
		// Levels 0 to 2 of set 0 are all skipped, and the level played is index 3, so pressing
		// Skip there raises a warning.
		const string three = "{\"0\":{\"lastTrackedLevel\":2,\"skipped\":[0,1,2],\"everSkipped\":true}}";
		using (var game = PlayLevelTests.Play (new Game (Game.WithSave (three)), 0, 3)) {
			game.Do ("press SkipButton");
			string warned = game.Do ("show");
			Assert.Contains ("notification NotificationOverlay (warning)", warned);
			Assert.Contains ("text IconText: !", warned);
		}
		string data = Game.WithSave (three);
		// Hides help through prefs before the second run starts.
		File.AppendAllText (Path.Combine (data, "prefs.txt"), "help_hidden\t1\n");
		using (var game = PlayLevelTests.Play (new Game (data), 0, 3)) {
			game.Do ("press SkipButton");
			// While help is hidden, this skip shows no notification at all.
			Assert.DoesNotContain ("notification", game.Do ("show"));
			game.Do ("press OptionsButton");
			// Turns help back on, so the next skip shows the warning.
			game.Do ("press Help");
			game.Do ("key escape");
			game.Do ("press SkipButton");
			Assert.Contains ("notification NotificationOverlay (warning)", game.Do ("show"));
		}
	}

	[Fact]
	public void CreditsLinkOpensTheAddress () {
		using (var game = new Game ().ToMenu ()) {
			game.Do ("press Credits");
			// Pressing Link prints the line the host writes when it opens an address in the
			// browser.
			Assert.Contains ("[browser] open https://", game.Do ("press Link"));
		}
	}
}
