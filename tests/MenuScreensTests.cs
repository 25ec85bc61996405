/*
 * Checks the menu scene's set list and level grid through show output. It covers which sets and
 * levels are marked completed or locked, paging by drags and arrows, the remembered grid page and
 * the level drawn in the background. Sets leads from the start to the set list and is also used by
 * DevMenuTests.
 */
using System.Text.RegularExpressions;
using Xunit;

public class MenuScreensTests {
	/// <summary>
	/// Set 0 reached index 3 with index 1 skipped, and set 2 reached index 2. In the grid test,
	/// slots 0 and 3 show completed, slot 1 does not, slot 4 is open and level 6 is locked.
	/// </summary>
	const string grid = "{\"0\":{\"lastTrackedLevel\":3,\"skipped\":[1],\"everSkipped\":true},\"2\":{\"lastTrackedLevel\":2}}";

	internal static string Sets (Game game) {
		// ToMenu waits out the start, and the extra wait lets the set list appear.
		game.ToMenu ().Do ("press Singleplayer");
		game.Do ("wait 1");
		return game.Do ("show");
	}

	[Fact]
	public void SetListMarksSolvedSetsPagesWithSwipesAndOpensASetOnATap () {
		// The 900x720 screen fits only sets 0 and 1 on the first page. The drag from x 700 to x
		// 200 then shows set 2 and the locked slot.
		using (var game = new Game (Game.WithSave (grid), "en_US.UTF-8", "--screen", "900x720")) {
			string sets = Sets (game);
			Assert.Contains ("slot 0 \"Basics\"", sets);
			Assert.Matches ("slot 1 \"Angles\" at [^\n]*art set_1\n", sets);
			Assert.DoesNotContain ("Mirrors", sets);
			game.Do ("drag 700 300 200 300");
			string second = game.Do ("show");
			Assert.Matches ("slot 2 \"Mirrors\" at [^\n]*art set_2, completed", second);
			Assert.Contains ("slot Locked \"Soon\"", second);
			game.Do ("hold " + Game.At (second, "slot 2") + " 1");
			// A hold on a set does not open its grid. Only the following tap does, and that grid
			// has a single page.
			Assert.DoesNotContain ("PageCounter", game.Do ("show"));
			game.Do ("tap " + Game.At (second, "slot 2"));
			Assert.Contains ("text PageCounter: 1/1", game.Do ("show"));
		}
	}

	[Fact]
	public void LevelGridUnlocksUpToTheNextLevelAndMarksSolvedOnes () {
		using (var game = new Game (Game.WithSave (grid))) {
			game.Do ("tap " + Game.At (Sets (game), "slot 0"));
			string levels = game.Do ("show");
			Assert.Matches ("slot 0 \"Level 1\" at [^\n]*art img_0, completed", levels);
			Assert.Matches ("slot 1 \"Level 2\" at [^\n]*art img_1\n", levels);
			Assert.Matches ("slot 3 \"Level 4\" at [^\n]*art img_3, completed", levels);
			Assert.Matches ("slot 4 \"Level 5\" at [^\n]*art img_4\n", levels);
			Assert.Matches ("slot Locked \"Level 6\" at [^\n]*art locked\n", levels);
			Assert.Contains ("text PageCounter: 1/2", levels);
			// A tap on a locked level leaves the menu scene loaded.
			game.Do ("tap " + Game.At (levels, "slot Locked \"Level 6\""));
			Assert.Contains ("scenes: LoadingScene, MenuScene", game.Do ("show"));
			game.Do ("tap " + Game.At (levels, "slot 4"));
			game.Do ("wait 2");
			Assert.Contains ("scenes: LoadingScene, GameLevelScene", game.Do ("show"));
		}
	}

	[Fact]
	public void LevelGridOpensOnTheNextLevelsPageAndRemembersThePage () {
		// lastTrackedLevel 8 makes the grid open on page 2, where level 9 is.
		using (var game = new Game (Game.WithSave ("{\"0\":{\"lastTrackedLevel\":8}}"))) {
			game.Do ("tap " + Game.At (Sets (game), "slot 0"));
			string levels = game.Do ("show");
			Assert.Contains ("text PageCounter: 2/2", levels);
			Assert.Matches ("slot 8 \"Level 9\" at [^\n]*, completed", levels);
			// A left-to-right drag goes back one page.
			game.Do ("drag 300 400 900 400");
			Assert.Contains ("text PageCounter: 1/2", game.Do ("show"));
			// Reuses the place from the earlier show, since the arrow stays where it was.
			game.Do ("tap " + Game.At (levels, "arrow BackArrow"));
			game.Do ("wait 1");
			game.Do ("tap " + Game.At (game.Do ("show"), "slot 0"));
			// On reopening, the grid stays on page 1, the page left last, and does not jump back
			// to level 9's page.
			Assert.Contains ("text PageCounter: 1/2", game.Do ("show"));
		}
	}

	[Fact]
	public void PageArrowsFadeAtTheEndsAndMoveOnePage () {
		// Without a save, only level 1 is open, and the grid still has two pages.
		using (var game = new Game ()) {
			game.Do ("tap " + Game.At (Sets (game), "slot 0"));
			game.Do ("wait 1");
			string first = game.Do ("show");
			Assert.Contains ("arrow Left at (61, 360) alpha 0.00", first);
			Assert.Matches ("arrow Right at [^\n]* alpha 0[.]3", first);
			game.Do ("tap " + Game.At (first, "arrow Right"));
			string second = game.Do ("show");
			Assert.Contains ("text PageCounter: 2/2", second);
			Assert.Contains ("slot Locked \"Level 10\"", second);
			// A second tap on Right at the last page leaves the counter at 2/2.
			game.Do ("tap " + Game.At (first, "arrow Right"));
			Assert.Contains ("text PageCounter: 2/2", game.Do ("show"));
			game.Do ("tap " + Game.At (first, "arrow Left"));
			game.Do ("wait 1");
			string back = game.Do ("show");
			Assert.Contains ("text PageCounter: 1/2", back);
			Assert.Contains ("arrow Left at (61, 360) alpha 0.00", back);
		}
	}

	[Fact]
	public void BackgroundShowsAReachedLevelElseADefaultOne () {
		// With level 1 reached, the background shows its blocks 0 and 1. Without a save, it shows
		// one of the three block lists matched below.
		using (var game = new Game (Game.WithSave ("{\"0\":{\"lastTrackedLevel\":0}}"))) {
			Sets (game);
			game.Do ("wait 8");
			Assert.Contains ("background level: blocks 0 1, alpha 1.00", game.Do ("show"));
		}
		using (var game = new Game ()) {
			Sets (game);
			game.Do ("wait 8");
			Assert.Matches ("background level: blocks (0 0 2 1|2 2 1 1|4 4 2 1), alpha 1.00", game.Do ("show"));
		}
	}
}
