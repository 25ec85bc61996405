/*
 * Drives a Game harness with text commands ("show", "wait", "press", "tap", "key") and checks its
 * printed state and the files in its data directory to test start-up and the first menus. The
 * first test runs two games on one data directory so that the second run can see what the first
 * one wrote. The other tests cover a Polish locale with a corrupt save, the opening's timing and
 * input lock, and the chooser's navigation. Each game is disposed by its using block before files
 * are read or the test ends.
 */
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

public class StartTests {
	[Fact]
	public void FirstStartClearsPrefsOnceAndSetsQualityKeptForLaterRuns () {
		string data;
		using (var game = new Game ()) {
			data = game.data;
			string first = game.Do ("show");
			Assert.Contains ("text LoadingText: Loading", first);
			Assert.Contains ("quality: 1", first);
			Assert.Contains ("scenes: LoadingScene, OpeningScene", first);
			game.Do ("wait 0.1");
			Assert.DoesNotContain ("LoadingText", game.Do ("show"));
		}
		// Once the first game is disposed, prefs must record first_run as 0, so the next run does
		// not clear prefs again.
		Assert.Contains ("first_run\t0", File.ReadAllText (Path.Combine (data, "prefs.txt")));
		// Setting quality to 2 and adding a mute pref before the second run checks that both
		// survive it rather than being reset.
		File.WriteAllText (Path.Combine (data, "quality.txt"), "2");
		File.AppendAllText (Path.Combine (data, "prefs.txt"), "audio.mute\t1\n");
		using (var game = new Game (data))
			Assert.Contains ("quality: 2", game.ToMenu ().Do ("show"));
		Assert.Contains ("audio.mute\t1", File.ReadAllText (Path.Combine (data, "prefs.txt")));
	}

	[Fact]
	public void StartUpReadsPolishAndReplacesACorruptSaveOnce () {
		var data = Directory.CreateTempSubdirectory ("game").FullName;
		File.WriteAllText (Path.Combine (data, "prefs.txt"), "first_run\t0\nprofile_0\tnot%20a%20save\n");
		using (var game = new Game (data, "pl_PL.UTF-8")) {
			string menu = game.ToMenu ().Do ("show");
			Assert.Contains ("text SingleplayerText: Gra jednoosobowa", menu);
			Assert.Contains ("banner: shown", menu);
			// Assert.Single requires the corrupt-save error to appear exactly once in the
			// accumulated log, not once per read.
			Assert.Single (Regex.Matches (game.all.ToString (), "JSON structure of a save file is corrupted"));
			game.Do ("press Singleplayer");
			game.Do ("wait 1");
			Assert.Contains ("slot 2 \"Odbicia\"", game.Do ("show"));
		}
	}

	[Fact]
	public void OpeningFadesInThenItsIntroGoesThroughLoadingToTheMenu () {
		using (var game = new Game ()) {
			string opening = game.Do ("wait 1");
			Assert.Contains ("input lock: off", game.Do ("show"));
			// The wait is cumulative: at 3.5 s the intro holds the input lock, and a further 2.5 s
			// (6 s in all) reaches the menu with the lock released.
			game.Do ("wait 2.5");
			Assert.Contains ("input lock: on", game.Do ("show"));
			string menu = game.Do ("wait 2.5") + game.Do ("show");
			Assert.Contains ("scenes: LoadingScene, MenuScene", menu);
			Assert.Contains ("input lock: off", menu);
		}
	}

	[Fact]
	public void ChooserSlidesToSetsAndBackShowsSoonNoticeAndCredits () {
		using (var game = new Game ().ToMenu ()) {
			string chooser = game.Do ("show");
			Assert.Contains ("text SingleplayerText: Single player", chooser);
			Assert.Contains ("text LoginText: Tap here to sign in", chooser);
			game.Do ("wait 1");
			Assert.Contains ("login panel shown", game.Do ("show"));

			game.Do ("press OnlineMode");
			Assert.Contains ("text Message: Online mode is coming soon!", game.Do ("show"));

			game.Do ("press Singleplayer");
			game.Do ("wait 1");
			string sets = game.Do ("show");
			Assert.Contains ("slot 0 \"Basics\"", sets);
			Assert.DoesNotContain ("button Singleplayer", sets);
			// Game.At pulls the back arrow's tap target out of the shown text, so this goes
			// through tap rather than a named press.
			game.Do ("tap " + Game.At (sets, "arrow BackArrow"));
			Assert.Contains ("button Singleplayer", game.Do ("show"));

			game.Do ("press Credits");
			string credits = game.Do ("show");
			Assert.Contains ("dialog CreditsMenu", credits);
			Assert.Contains ("Build Version: <i>0.5 (arm)</i>", credits);
			Assert.Contains ("input lock: on", credits);
			// Escape must close the credits dialog and release the input lock it took.
			game.Do ("key escape");
			string closed = game.Do ("show");
			Assert.DoesNotContain ("dialog CreditsMenu", closed);
			Assert.Contains ("input lock: off", closed);
		}
	}
}
