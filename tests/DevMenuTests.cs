/*
 * Drives a game process through typed commands to check the developer menu that a long press opens
 * on a level slot. It checks which buttons the menu enables, depending on whether a dev file for
 * that level exists under the data folder, and it checks the editor, the dump that writes the
 * board to that file, the two play buttons and deletion after a confirmation. Every test starts
 * from a save where set 0 has lastTrackedLevel 0. Open walks from the start into set 0's grid and
 * holds slot 1. WriteDevCopyOfLevel1 creates the dev file beforehand, so the menu opens in its
 * Edit state.
 */
using System.IO;
using System.Text.RegularExpressions;
using JsonFx.Json;
using Xunit;

/// <summary>The developer menu on a level of the grid, the editor, its dump, and the dev copy.</summary>
public class DevMenuTests {
	/// <summary>
	/// By the unlock rule checked in MenuScreensTests, where lastTrackedLevel n opens slot n + 1,
	/// this save leaves slot 1 (level 2) open for the long press.
	/// </summary>
	const string reached = "{\"0\":{\"lastTrackedLevel\":0}}";

	/// <summary>
	/// The dev file is named by slot index, not level number, so level 2 of set 0 is DEV/0/1.json.
	/// </summary>
	static string DevFile (Game g) { return Path.Combine (g.data, "DEV", "0", "1.json"); }

	/// <summary>From the start to the level grid of set 0, then a long press on level 2 (index 1).</summary>
	static string Open (Game g) {
		g.Do ("tap " + Game.At (MenuScreensTests.Sets (g), "slot 0"));
		// Gives the grid time to appear before its slot places are read from a fresh show.
		g.Do ("wait 2");
		// The hold with its trailing 1 is the long press; a tap would start the level instead.
		g.Do ("hold " + Game.At (g.Do ("show"), "slot 1") + " 1");
		return g.Do ("show");
	}

	static void WriteDevCopyOfLevel1 (Game g) {
		// File.Copy creates no missing folders, so DEV/0 is made first.
		Directory.CreateDirectory (Path.GetDirectoryName (DevFile (g)));
		// The copied text is the built level 1 of set 0, so the dev copy of level 2 holds level
		// 1's blocks. The editor and PlayDev tests rely on this.
		File.Copy (Path.Combine (System.AppContext.BaseDirectory, "Assets", "Resources", "LevelData", "0", "0.txt"), DevFile (g));
	}

	[Fact]
	public void ALongPressOpensTheDevMenuForThatLevel () {
		using (var g = new Game (Game.WithSave (reached))) {
			string menu = Open (g);
			Assert.Contains ("dialog DevMenu", menu);
			Assert.Contains ("input lock: on", menu);
			Assert.Contains ("text EditCreateText: Create", menu);
			Assert.Contains ("button PlayDev (disabled)", menu);
			Assert.Contains ("button Delete (disabled)", menu);
			// The trailing newline checks that no " (disabled)" follows the button name.
			Assert.Contains ("button PlayBuilt\n", menu);
			g.Do ("key escape");
			Assert.DoesNotContain ("dialog DevMenu", g.Do ("show"));
		}
		// A fresh data folder, with the dev file written before the menu is opened.
		using (var g = new Game (Game.WithSave (reached))) {
			WriteDevCopyOfLevel1 (g);
			string menu = Open (g);
			Assert.Contains ("text EditCreateText: Edit", menu);
			Assert.Contains ("button PlayDev\n", menu);
			Assert.Contains ("button Delete\n", menu);
		}
	}

	[Fact]
	public void TheEditorOffersEveryBlockAgainWithoutPatternOrSkipAndPlacesTheDevFilesBlocks () {
		using (var g = new Game (Game.WithSave (reached))) {
			WriteDevCopyOfLevel1 (g);
			Open (g);
			// Covers loading into GameLevelScene.
			g.Do ("press EditCreate");
			g.Do ("wait 4");
			string editor = g.Do ("show");
			Assert.Contains ("scenes: LoadingScene, GameLevelScene", editor);
			Assert.Contains ("5 left", editor);
			Assert.Contains ("button DumpButton", editor);
			Assert.DoesNotContain ("SkipButton", editor);
			Assert.DoesNotContain ("pattern:", editor);
			// The dev file's blocks 0 and 1 are already on the board, listed in that order.
			Assert.Matches ("block 0 at [^\n]*\nblock 1 at ", editor);
			string placed = PlayLevelTests.Place (g, "4", -2.5f, 1.5f);
			Assert.Matches ("block 4 at [^\n]*not flipped\n", placed);
			// The count is still 5 after block 4 is placed, so placing in the editor leaves what
			// the tray offers unchanged.
			Assert.Contains ("5 left", placed);
		}
	}

	[Fact]
	public void DumpWritesTheBoardAsTheDevLevel () {
		using (var g = new Game (Game.WithSave (reached))) {
			// No dev file is written here, so the editor starts empty and the dump creates the
			// file.
			Open (g);
			g.Do ("press EditCreate");
			g.Do ("wait 4");
			// Rebuilds built level 1 of set 0 by placing each of its blocks at its stored x and y.
			foreach (TransformJSON b in PlayLevelTests.Blocks (0, 0)) PlayLevelTests.Place (g, b.name, b.x, b.y);
			g.Do ("press DumpButton");
			// The dump is in the game's encoding, so Dump.CompressIn decodes it before JsonReader
			// parses it.
			BlockJSON level = new JsonReader ().Read<BlockJSON> (Dump.CompressIn (File.ReadAllText (DevFile (g))));
			Assert.Equal (new[] { "0", "1" }, level.blocks.ConvertAll (b => b.name));
			Assert.Equal (14, level.data.Count);
			Assert.Equal (7, level.middlePoints.Count);
			// The last of the 14 vertices points at middle point 6, the last of the 7.
			Assert.Equal (6, level.data[13].middlePointRef);
			g.Do ("press ExitButton");
			g.Do ("wait 3");
			g.Do ("hold " + Game.At (g.Do ("show"), "slot 1") + " 1");
			// Once the file exists, the menu on the same slot offers Edit.
			Assert.Contains ("text EditCreateText: Edit", g.Do ("show"));
		}
	}

	[Fact]
	public void PlayDevPlaysTheDevCopyAndPlayBuiltTheBuiltLevel () {
		using (var g = new Game (Game.WithSave (reached))) {
			WriteDevCopyOfLevel1 (g);
			Open (g);
			g.Do ("press PlayDev");
			g.Do ("wait 3");
			g.Do ("click ScreenFader");
			g.Do ("wait 2");
			// Each [01] accepts block 0 or block 1. These are level 1's blocks, taken from the dev
			// copy.
			Assert.Matches ("tray: [01], [01], -; 2 left", g.Do ("show"));
			// Solving with level 1's solution ends with input locked.
			Assert.Contains ("input lock: on", PlayLevelTests.Solve (g, 0, 0));
		}
		using (var g = new Game (Game.WithSave (reached))) {
			Open (g);
			g.Do ("press PlayBuilt");
			g.Do ("wait 3");
			g.Do ("click ScreenFader");
			g.Do ("wait 2");
			// Without a dev file, PlayBuilt plays the built level 2, whose tray starts with block
			// 4.
			Assert.Matches ("tray: [04], [04], -; 2 left", g.Do ("show"));
		}
	}

	[Fact]
	public void DeleteAsksWithTheLevelNumberAndRemovesTheDevFile () {
		using (var g = new Game (Game.WithSave (reached))) {
			WriteDevCopyOfLevel1 (g);
			Open (g);
			g.Do ("press Delete");
			// The warning shows the level number (slot index 1 plus 1), not the file's index.
			Assert.Contains ("text WarningText: You are about to delete dev level no. 2. / Are you sure?", g.Do ("show"));
			g.Do ("press WarningNo");
			string back = g.Do ("show");
			Assert.DoesNotContain ("WarningText", back);
			Assert.Contains ("button PlayDev\n", back);
			g.Do ("press Delete");
			g.Do ("press WarningYes");
			Assert.False (File.Exists (DevFile (g)));
			string grid = g.Do ("show");
			Assert.DoesNotContain ("dialog DevMenu", grid);
			// After the file is deleted, the menu closes back onto the grid's first page.
			Assert.Contains ("text PageCounter: 1/2", grid);
			g.Do ("hold " + Game.At (grid, "slot 1") + " 1");
			Assert.Contains ("text EditCreateText: Create", g.Do ("show"));
		}
	}
}
