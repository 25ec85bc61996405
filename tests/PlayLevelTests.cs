/*
 * Plays levels end to end by sending text commands (tap, pick, move, release, wait, show) to the
 * game host, then checking the scene state that show prints. Reach and Play walk from the menu
 * into a level. Px turns board units into pixel coordinates on a 1280x720 screen, and Place and
 * Solve use those coordinates to drop blocks where the level file puts them. Most tests follow the
 * same chain: Play, then Place or Solve, then assertions on the show text. Several tests reuse a
 * Game's data folder to check saves and the level cache, and one theory sets GameFramework and
 * MetadataDB statics directly.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using JsonFx.Json;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>A level played through the host, from the menu; blocks placed where the level file says.</summary>
public class PlayLevelTests {
	/// <summary>
	/// Px uses this as its default depth so that pick and tap land on a block at the height it is
	/// held; AssertOnBoard and the touches on placed blocks pass 5 instead.
	/// </summary>
	const float held = 5f - 0.1250517f; // depth of a held block; placed blocks and the pattern lie at 5

	/// <summary>From the start into a level of a set, its intro shown (not yet tapped).</summary>
	internal static Game Reach(Game g, int set = 0, int level = 0) {
		// Slots are found by their label in the show text, and each wait gives the screen
		// transition time to finish before the next show is read.
		g.Do("tap " + Game.At(MenuScreensTests.Sets(g), "slot " + set));
		g.Do("wait 2");
		g.Do("tap " + Game.At(g.Do("show"), "slot " + level));
		g.Do("wait 3");
		return g;
	}

	/// <summary>Past the intro, and past the tutorial if it opens.</summary>
	internal static Game Play(Game g, int set = 0, int level = 0) {
		// The intro keeps the input lock on until ScreenFader is clicked; only then does the
		// level, or its tutorial, take input.
		Reach(g, set, level).Do("click ScreenFader");
		g.Do("wait 2");
		if (g.Do("show").Contains("dialog Tutorial")) {
			// Four clicks step through every tutorial page; after them the intro test sees the
			// input lock off.
			for (int i = 0; i < 4; i++) g.Do("click Tutorial");
			g.Do("wait 1");
		}
		return g;
	}

	/// <summary>Screen pixels "X Y" of the board point (x, y) at the given depth (fov 60, 1280x720).</summary>
	internal static string Px(float x, float y, float depth = held) {
		// h is half the visible height at that depth for a 60 degree vertical field of view, and
		// the half width is h times 16/9. Example at depth 5: h = 2.887 and the half width is
		// 5.132, so Px(-0.5, 0, 5) = 640 - 0.5/5.132*640 = 577.6 and 360, printed as "578 360".
		// Larger board y gives larger pixel y.
		float h = depth * MathF.Tan(MathF.PI / 6f);
		return P(640f + x / (h * 16f / 9f) * 640f, 360f + y / h * 360f);
	}

	/// <summary>
	/// Rounds to whole pixels with the invariant culture, so the output is always "X Y" with a
	/// dot-free integer form that Xy and the host can read back.
	/// </summary>
	static string P(float x, float y) { return string.Format(CultureInfo.InvariantCulture, "{0:0} {1:0}", x, y); }

	/// <summary>Where to put the finger to turn the held block by the angle: the arrow's place turned round the block.</summary>
	static string Turn(string shown, string block, float degrees) {
		// Both positions come from the same show text, so the arrow is turned about the block's
		// centre as it was at that moment.
		float[] b = Xy(Game.At(shown, block)), a = Xy(Game.At(shown, "rotation arrow"));
		float r = degrees * MathF.PI / 180f, dx = a[0] - b[0], dy = a[1] - b[1];
		// Standard 2D rotation of the arrow's offset. Example: an arrow 100 pixels right of the
		// block, turned 90 degrees, ends 100 pixels above it (dx 100, dy 0 becomes 0, 100).
		return P(b[0] + dx * MathF.Cos(r) - dy * MathF.Sin(r), b[1] + dx * MathF.Sin(r) + dy * MathF.Cos(r));
	}

	/// <summary>
	/// Reads the whole-degree angle from the block's show line. If the block is missing, the group
	/// is empty and int.Parse throws a FormatException.
	/// </summary>
	static int Angle(string shown, string block) { return int.Parse(Regex.Match(shown, block + " at [^\n]* angle (\\d+)").Groups[1].Value); }

	/// <summary>
	/// Parses an "X Y" pair, as returned by Game.At or Px, into a two-element array.
	/// </summary>
	static float[] Xy(string s) { return s.Split(' ').Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray(); }

	/// <summary>Asserts the block (by its show line prefix) lies within 2 pixels of the board point on the board.</summary>
	static void AssertOnBoard(string shown, string block, float x, float y) {
		// The expected point uses depth 5, where placed blocks lie, and each axis may differ by up
		// to 2 pixels to allow for rounding and snapping.
		float[] got = Xy(Game.At(shown, block)), want = Xy(Px(x, y, 5f));
		Assert.True(Math.Abs(got[0] - want[0]) <= 2 && Math.Abs(got[1] - want[1]) <= 2, block + " is not at " + Px(x, y, 5f) + ":\n" + shown);
	}

	/// <summary>
	/// Takes the text after "tray: " up to ';' or the line end. Index 1 is the current block,
	/// neighbours are at 0 and 2, and "-" marks an empty slot. When the tray is hidden the result
	/// is just "hidden".
	/// </summary>
	internal static string[] Tray(string shown) { return Regex.Match(shown, "tray: ([^;\n]*)").Groups[1].Value.Split(", "); }

	/// <summary>The named block out of the tray to the board point, let go (held, with its arrow), then placed with a quick tap.</summary>
	internal static string Place(Game g, string name, float x, float y, bool flip = false) {
		// The block must be the current one, in the middle slot, before pick spawns it from the
		// tray.
		Current(g, name);
		// Picking at held depth puts the block under the board point; release leaves it held with
		// its rotation arrow.
		g.Do("pick " + Px(x, y));
		g.Do("release");
		if (flip) {
			// Tapping the arrow flips the held block, and the wait lets that animation end before
			// the placing tap.
			g.Do("tap " + Game.At(g.Do("show"), "rotation arrow"));
			g.Do("wait 1");
		}
		// A quick tap on the held block places it, snapping it onto the pattern or a neighbour
		// when close enough. The returned show reflects the result.
		g.Do("tap " + Px(x, y));
		return g.Do("show");
	}

	static void Current(Game g, string name) {
		// Presses Next at most five times until the middle slot shows the name. If the name never
		// appears, it stops without error and Place then spawns whatever is current.
		for (int i = 0; i < 5 && Tray(g.Do("show"))[1] != name; i++) g.Do("press Next");
	}

	internal static List<TransformJSON> Blocks(int set, int level) {
		// Reads the level file copied to the test output folder, decodes it with Dump.CompressIn,
		// and returns its block list with names, positions and rotations.
		string text = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Assets", "Resources", "LevelData", set.ToString(), level + ".txt"));
		return new JsonReader().Read<BlockJSON>(Dump.CompressIn(text)).blocks;
	}

	internal static string Solve(Game g, int set, int level) {
		string shown = null;
		// A yaw above 179 degrees marks a block stored mirrored, so it is placed flipped. Returns
		// the show text after the last placement, or null for a level with no blocks.
		foreach (TransformJSON b in Blocks(set, level)) shown = Place(g, b.name, b.x, b.y, b.getRotation().eulerAngles.y > 179f);
		return shown;
	}

	/// <summary>
	/// The level cache file for set 0, level 0: the exit test expects it after leaving, while the
	/// solve test and a dropped corrupt cache expect it gone.
	/// </summary>
	static string Cache(Game g) { return Path.Combine(g.data, "level_cache_v1", "0.0.json"); }

	// ---- one test a job ----

	[Fact]
	public void IntroShowsLevelQuotationAndAuthorAndAClickContinuesIntoTheTutorial() {
		using Game g = Reach(new Game());
		// At the intro the scene is loaded but input is locked until ScreenFader is clicked.
		string intro = g.Do("show");
		Assert.Contains("scenes: LoadingScene, GameLevelScene", intro);
		Assert.Contains("input lock: on", intro);
		Assert.Contains("text LevelText: Level 1", intro);
		Assert.Contains("text QuotationText: \"Every big picture starts with one small piece.\"", intro);
		Assert.Contains("text AuthorText: ― Anonymous", intro);
		Assert.Contains("text HintText: Tap anywhere to continue", intro);
		g.Do("click ScreenFader");
		g.Do("wait 2");
		string tutorial = g.Do("show");
		Assert.DoesNotContain("QuotationText", tutorial);
		Assert.Contains("dialog Tutorial", tutorial);
		Assert.Contains("input lock: on", tutorial);
		for (int i = 0; i < 4; i++) g.Do("click Tutorial");
		g.Do("wait 1");
		Assert.Contains("input lock: off", g.Do("show"));
	}

	[Fact]
	public void LevelLoadBuildsThePatternFillsTheTrayAndAllowsTheBannerAboveIt() {
		using Game g = Play(new Game());
		string shown = g.Do("show");
		// Splitting on ") (" yields one piece per pattern point, so 7 pieces means 7 points.
		string[] corners = Regex.Match(shown, "pattern: ([^\n]*)").Groups[1].Value.Split(") (");
		Assert.Equal(7, corners.Length);
		// These four points are the square from board (-1, -0.5) to (0, 0.5) at depth 5. For
		// example, x: 640 - 1/5.132*640 = 515; y: 360 - 0.5/2.887*360 = 298.
		Assert.Contains("pattern: (515, 298) (640, 298) (640, 422) (515, 422)", shown);
		// Empty slots ("-") are ignored, and sorting makes the check independent of which block is
		// current.
		Assert.Equal(new[] { "0", "1" }, Tray(shown).Where(s => s != "-").OrderBy(s => s));
		Assert.Contains("2 left", shown);
		Assert.Contains("banner: shown", shown);
	}

	[Fact]
	public void AWidePatternOnANarrowScreenMovesTheCameraBack() {
		using Game g = new Game(Game.WithSave("{\"2\":{\"lastTrackedLevel\":1}}"), "en_US.UTF-8", "--screen", "720x1280").ToMenu();
		g.Do("press Singleplayer");
		g.Do("wait 2");
		for (int i = 0; i < 2; i++) {
			// Two Right arrows scroll the set chooser to the page holding set 2.
			g.Do("tap " + Game.At(g.Do("show"), "arrow Right"));
			g.Do("wait 2");
		}
		g.Do("tap " + Game.At(g.Do("show"), "slot 2"));
		g.Do("wait 2");
		g.Do("tap " + Game.At(g.Do("show"), "slot 2"));
		g.Do("wait 3");
		string shown = g.Do("show");
		Assert.Contains("text LevelText: Level 3", shown);
		// The pattern is 4 units wide: at depth 5 it would span 887 pixels of 720; moved back it fits.
		float[] xs = Regex.Matches(Regex.Match(shown, "pattern: ([^\n]*)").Value, @"\((-?\d+), ").Select(m => float.Parse(m.Groups[1].Value)).ToArray();
		// Every x must lie on the 720 pixel wide screen while the span stays over 600 pixels, so
		// the pattern was fitted rather than just shrunk.
		Assert.True(xs.Min() >= 0 && xs.Max() <= 720 && xs.Max() - xs.Min() > 600, shown);
	}

	[Theory]
	[InlineData("not a level", "Error: JSON convertion failed. Going back to main menu.")]
	[InlineData("{\"blocks\":[{\"name\":\"0\",\"x\":-7,\"wRot\":1},{\"name\":\"0\",\"x\":7,\"wRot\":1}],\"data\":[{\"x\":-7.5,\"y\":-0.5},{\"x\":7.5,\"y\":0.5}],"
		+ "\"middlePoints\":[],\"version\":1}", "Error: Level is too big for your screen! Returning to Main Menu.")]
	public void ACorruptOrTooBigLevelGoesBackToTheMenu(string level, string error) {
		using Game g = new Game(DevLevel(level));
		// The error text is printed by the Play dev press itself. The wait then covers the return
		// to the menu scene.
		Assert.Contains(error, PlayDev(g));
		g.Do("wait 4");
		Assert.Contains("scenes: LoadingScene, MenuScene", g.Do("show"));
	}

	[Fact]
	public void APatternOverflowingBothAxesIsZoomedOutByTheAxisThatOverflowsMoreInProportion() {
		// Wider by more units (6 of about 4.9) but taller by a larger share (3.6 of about 2.8).
		using Game g = new Game(DevLevel("{\"blocks\":[{\"name\":\"0\",\"wRot\":1}],\"data\":[{\"x\":-6,\"y\":-3.6},{\"x\":6,\"y\":3.6}],"
			+ "\"middlePoints\":[],\"version\":1}"));
		PlayDev(g);
		g.Do("wait 4");
		string shown = g.Do("show");
		// With two data points the regex yields four numbers, x1 y1 x2 y2; indexes 2 and 3 are the
		// upper-right corner.
		float[] corners = Regex.Matches(Regex.Match(shown, "pattern: ([^\n]*)").Value, @"-?\d+").Select(m => float.Parse(m.Value)).ToArray();
		Assert.True(corners.Length == 4 && corners.All(c => c >= 0) && corners[2] <= 1280 && corners[3] <= 720, shown);
	}

	/// <summary>A data folder whose level 1 of set 0 has the given developer copy, encoded unless it is not JSON.</summary>
	static string DevLevel(string level) {
		// WithSave gives a fresh data folder; the developer copy goes under DEV/0/0.json in it.
		string data = Game.WithSave("{}"), dev = Path.Combine(data, "DEV", "0", "0.json");
		Directory.CreateDirectory(Path.GetDirectoryName(dev));
		// JSON input is encoded with Dump.CompressOut like a real level file. Any other text is
		// written raw so that decoding fails.
		File.WriteAllText(dev, level.StartsWith("{") ? Dump.CompressOut(level) : level);
		return data;
	}

	/// <summary>From the start, the developer menu's Play dev on level 1 of set 0: it plays the level file in the data folder.</summary>
	static string PlayDev(Game g) {
		g.Do("tap " + Game.At(MenuScreensTests.Sets(g), "slot 0"));
		g.Do("wait 2");
		// Holding level slot 0 for one second opens the developer menu that holds PlayDev.
		g.Do("hold " + Game.At(g.Do("show"), "slot 0") + " 1");
		return g.Do("press PlayDev");
	}

	[Fact]
	public void TrayShowsPreviousCurrentAndNextWrappingAndSpawnsOneBlockAtATime() {
		using Game g = Play(new Game(Game.WithSave("{\"0\":{\"lastTrackedLevel\":1}}")), 0, 2);
		string[] tray = Tray(g.Do("show"));
		Assert.Equal(3, tray.Length);
		Assert.Equal(new[] { "0", "1", "1" }, tray.OrderBy(s => s));
		g.Do("press Next");
		// Next turns the tray left: the old next becomes current and the old previous wraps to the
		// end.
		Assert.Equal(new[] { tray[1], tray[2], tray[0] }, Tray(g.Do("show")));
		g.Do("press Prev");
		g.Do("press Prev");
		// Two Prev presses from there give a net turn of one step right from the start.
		Assert.Equal(new[] { tray[2], tray[0], tray[1] }, Tray(g.Do("show")));
		g.Do("pick 300 500");
		string one = g.Do("show");
		Assert.Contains("block " + tray[0] + " at (300, 500) angle 0 not flipped, held", one);
		// While a block is out of the tray, its next slot shows "-"; a second pick spawns nothing,
		// and the count stays at 2.
		Assert.Equal("-", Tray(one)[2]);
		g.Do("release");
		g.Do("pick 300 200");
		string still = g.Do("show");
		Assert.Single(Regex.Matches(still, "(?m)^block "));
		Assert.Contains("2 left", still);
		g.Do("release");
		// The quick tap places the held block first, so the next Place can spawn another.
		g.Do("tap 300 500");
		Place(g, Tray(g.Do("show"))[1], -3f, -1.5f);
		Assert.Equal(new[] { "-", "-" }, Tray(g.Do("show")).Where((s, i) => i != 1));
		// Once the last block is placed, the tray is hidden instead of listing slots.
		Assert.Contains("tray: hidden", Place(g, Tray(g.Do("show"))[1], 2.5f, 1f));
	}

	[Fact]
	public void HeldBlockFollowsTheFingerTurnsFlipsAndStaysOnScreen() {
		using Game g = Play(new Game());
		string block = "block 0";
		Current(g, "0");
		g.Do("pick " + Px(-2f, -1f));
		// The last number is the move's duration; the block trails the finger, so the check allows
		// 60 pixels per axis.
		g.Do("move 300 500 1");
		g.Do("release");
		string shown = g.Do("show");
		float[] moved = Xy(Game.At(shown, block));
		Assert.True(Math.Abs(moved[0] - 300) < 60 && Math.Abs(moved[1] - 500) < 60, shown);
		g.Do("press Rot45Button");
		g.Do("touch " + Game.At(shown, "rotation arrow"));
		// With Rot45Button pressed once, a 98 degree drag lands on exactly 90. After the second
		// press, a 20 degree drag gives a free angle between 91 and 110.
		g.Do("move " + Turn(shown, block, 98f) + " 0.5");
		g.Do("release");
		Assert.Equal(90, Angle(shown = g.Do("show"), block));
		g.Do("press Rot45Button");
		g.Do("touch " + Game.At(shown, "rotation arrow"));
		g.Do("move " + Turn(shown, block, 20f) + " 0.5");
		g.Do("release");
		Assert.InRange(Angle(shown = g.Do("show"), block), 91, 110);
		g.Do("tap " + Game.At(shown, "rotation arrow"));
		g.Do("wait 1");
		// Removing "not flipped" first makes the pattern match only the flipped state.
		Assert.Matches(block + " at [^\n]* flipped, held", g.Do("show").Replace("not flipped", ""));
		g.Do("touch " + Game.At(shown, block));
		g.Do("move 5 715 1");
		g.Do("release");
		string corner = g.Do("show");
		float[] clamped = Xy(Game.At(corner, block)), arrow = Xy(Game.At(corner, "rotation arrow"));
		// Dragged toward the lower-left corner, the block is clamped inside the screen and its
		// arrow stays fully on screen too.
		Assert.True(clamped[0] > 40 && clamped[1] < 680, corner);
		Assert.True(arrow[0] > 0 && arrow[0] < 1280 && arrow[1] > 0 && arrow[1] < 720, corner);
		g.Do("touch " + Game.At(corner, block));
		g.Do("move 640 715 1");
		g.Do("release");
		string top = g.Do("show"); // below the banner: at most 588; the screen's top edge alone stops it at 625 or more
		Assert.True(Xy(Game.At(top, block))[1] < 605, top);
	}

	[Fact]
	public void QuickTapSnapsOntoThePatternReleaseOverTheTrayGivesBackAndAFarBlockIsTakenAfterAHold() {
		using Game g = Play(new Game());
		// Placed 0.12 right and 0.1 above its slot, block 0 snaps to the pattern point (-0.5, 0).
		AssertOnBoard(Place(g, "0", -0.5f + 0.12f, 0.1f), "block 0", -0.5f, 0f);
		g.Do("pick 1000 500");
		// Releasing a spawned block over the tray area in the lower right returns it. The tray
		// then shows block 1 as current with 1 left.
		g.Do("move 1150 80 0.5");
		g.Do("release");
		string back = g.Do("show");
		Assert.DoesNotContain("block 1", back);
		Assert.Contains("tray: -, 1, -; 1 left", back);
		g.Do("pick " + Px(2.5f, 1.5f));
		g.Do("release");
		// 578 360 is board point (-0.5, 0), where block 0 was placed.
		g.Do("touch 578 360"); // a finger held on the far block, trembling a little (a still one sends no moves)
		g.Do("move 579 361 1");
		g.Do("release");
		string taken = g.Do("show");
		Assert.Matches("block 0 at [^\n]*, held", taken);
		// Block 1 is no longer held: its line ends right after the flip state.
		Assert.Matches("block 1 at [^\n]*not flipped\n", taken);
	}

	[Fact]
	public void SolvingSavesProgressClearsTheCacheAndOpensTheNextLevel() {
		using Game g = Play(new Game());
		// Solving locks input at once; the wait covers the move into the next level's intro.
		Assert.Contains("input lock: on", Solve(g, 0, 0));
		g.Do("wait 3");
		Assert.Contains("text LevelText: Level 2", g.Do("show"));
		// Progress stores the index of the last solved level, 0 for the first level.
		Assert.Contains("\"0\":{\"lastTrackedLevel\":0", Game.Save(g.data));
		Assert.False(File.Exists(Cache(g)));
		// prefs.txt stores values URI-escaped, so it is unescaped before the achievement id is
		// searched.
		Assert.Contains("ACHIEVEMENT_ID_2", Uri.UnescapeDataString(File.ReadAllText(Path.Combine(g.data, "prefs.txt"))));
	}

	[Fact]
	public void SolvingTheLastLevelOfASetOpensTheLevelGridWithItsMarks() {
		using Game g = Play(new Game(Game.WithSave("{\"2\":{\"lastTrackedLevel\":1}}")), 2, 2);
		Solve(g, 2, 2);
		g.Do("wait 6");
		string grid = g.Do("show");
		Assert.Contains("scenes: LoadingScene, MenuScene", grid);
		// The level grid marks the solved level, and after BackArrow the set chooser marks the
		// whole set.
		Assert.Matches("slot 2 \"Level 3\" at [^\n]*completed", grid);
		g.Do("tap " + Game.At(grid, "arrow BackArrow"));
		g.Do("wait 2");
		Assert.Matches("slot 2 \"Mirrors\" at [^\n]*completed", g.Do("show"));
	}

	[Fact]
	public void SkippingANewLevelMarksItSkippedAndMovesOn() {
		using Game g = Play(new Game());
		g.Do("press SkipButton");
		g.Do("wait 3");
		Assert.Contains("text LevelText: Level 2", g.Do("show"));
		// A skip records the level in skipped and sets everSkipped, and lastTrackedLevel moves to
		// it as if it were solved.
		Assert.Contains("\"0\":{\"lastTrackedLevel\":0,\"skipped\":[0],\"everSkipped\":true}", Game.Save(g.data));
	}

	[Fact]
	public void AfterThreeSkipsANewLevelCannotBeSkippedButAnOldOneCan() {
		// Three skips already used, with level index 2 the furthest reached.
		const string three = "{\"0\":{\"lastTrackedLevel\":2,\"skipped\":[0,1,2],\"everSkipped\":true}}";
		using (Game g = Play(new Game(Game.WithSave(three)), 0, 3)) {
			// Level index 3 is beyond lastTrackedLevel, so it is new and its skip button looks
			// disabled.
			Assert.Contains("button SkipButton (looks disabled)", g.Do("show"));
			g.Do("press SkipButton");
			string shown = g.Do("show");
			Assert.Contains("You have used all your skips.", shown);
			Assert.Contains("scenes: LoadingScene, GameLevelScene", shown);
			g.Do("wait 3");
			// The refused skip keeps the level scene, and no next-level intro appears after
			// waiting.
			Assert.DoesNotContain("LevelText", g.Do("show"));
		}
		// Level index 1 is not beyond lastTrackedLevel, so it may still be skipped. Progress and
		// the skipped list stay as they were.
		using (Game g = Play(new Game(Game.WithSave(three)), 0, 1)) {
			Assert.Contains("button SkipButton\n", g.Do("show"));
			g.Do("press SkipButton");
			g.Do("wait 3");
			Assert.Contains("text LevelText: Level 3", g.Do("show"));
			Assert.Contains("\"lastTrackedLevel\":2,\"skipped\":[0,1,2]", Game.Save(g.data));
		}
	}

	[Fact]
	public void SolvingASkippedLevelRemovesItFromSkipped() {
		using Game g = Play(new Game(Game.WithSave("{\"0\":{\"lastTrackedLevel\":1,\"skipped\":[0],\"everSkipped\":true}}")));
		Solve(g, 0, 0);
		g.Do("wait 3");
		// Removing the only skipped entry leaves skipped null, not an empty list, while
		// everSkipped stays true.
		Assert.Contains("\"0\":{\"lastTrackedLevel\":1,\"skipped\":null,\"everSkipped\":true}", Game.Save(g.data));
	}

	[Fact]
	public void LeavingByTheExitButtonKeepsTheBoardForTheNextVisit() {
		using Game g = Play(new Game());
		Place(g, "0", -0.5f, 0f);
		g.Do("press ExitButton");
		g.Do("press Yes");
		g.Do("wait 3");
		// Leaving by ExitButton and Yes writes the level cache. Reopening the same level restores
		// the placed block and the tray count from it.
		Assert.True(File.Exists(Cache(g)));
		g.Do("tap " + Game.At(g.Do("show"), "slot 0"));
		g.Do("wait 3");
		g.Do("click ScreenFader");
		g.Do("wait 2");
		string again = g.Do("show");
		AssertOnBoard(again, "block 0", -0.5f, 0f);
		Assert.Contains("tray: -, 1, -; 1 left", again);
	}

	[Fact]
	public void PausingKeepsTheHeldBlockLiftedWithItsArrowAndACorruptCacheIsDropped() {
		string data;
		using (Game g = Play(new Game())) {
			data = g.data;
			// The block is left held, not placed, before pause saves the cache.
			g.Do("pick " + Px(2f, 1f));
			g.Do("release");
			g.Do("pause");
		}
		using (Game g = Play(new Game(data))) {
			string back = g.Do("show");
			// After a restart the held block and its arrow come back, with the same block count
			// left.
			Assert.Matches("block \\d at \\(\\d+, \\d+\\) angle 0 not flipped, held", back);
			Assert.Contains("rotation arrow at", back);
			Assert.Contains("1 left", back);
		}
		// An unreadable cache logs a BlockCacheWrapper error. The level then starts empty, and the
		// file is deleted.
		File.WriteAllText(Path.Combine(data, "level_cache_v1", "0.0.json"), "not a cache");
		using (Game g = Play(new Game(data))) {
			Assert.Contains("BlockCacheWrapper error", g.all.ToString());
			Assert.DoesNotContain("block ", g.Do("show"));
			Assert.False(File.Exists(Cache(g)));
		}
	}

	[Fact]
	public void TutorialOpensOnANewFirstLevelAndIsHiddenForGoodOnceItIsFinished() {
		using Game g = Reach(new Game());
		g.Do("click ScreenFader");
		g.Do("wait 2");
		Assert.Contains("text TutorialTitle: Drag a block out of the tray", g.Do("show"));
		for (int i = 0; i < 4; i++) g.Do("click Tutorial");
		Solve(g, 0, 0);
		g.Do("wait 3");
		// Finishing the tutorial's level saves tutorialHidden for set 0, so it stays hidden on
		// later visits.
		Assert.Contains("\"tutorialHidden\":{\"0\":true}", Game.Save(g.data));
		g.Do("click ScreenFader");
		g.Do("wait 2");
		g.Do("press ExitButton");
		g.Do("press Yes");
		g.Do("wait 3");
		// Back to the set chooser, then set 1, then its first level, whose intro is passed without
		// a tutorial.
		g.Do("tap " + Game.At(g.Do("show"), "arrow BackArrow"));
		g.Do("wait 2");
		g.Do("tap " + Game.At(g.Do("show"), "slot 1"));
		g.Do("wait 2");
		g.Do("tap " + Game.At(g.Do("show"), "slot 0"));
		g.Do("wait 3");
		g.Do("click ScreenFader");
		g.Do("wait 2");
		string next = g.Do("show");
		Assert.Contains("tray: ", next);
		Assert.DoesNotContain("dialog Tutorial", next);
		Assert.Contains("input lock: off", next);
	}

	// ---- the rules the jobs rest on ----

	[Fact]
	public void SnapAngleRuleBlockToPatternBlockToBlockAndOneSideFlipped() {
		using Game g = Play(new Game());
		// To the pattern: edges facing the same way; a small turn is put right.
		Current(g, "0");
		g.Do("pick " + Px(-0.45f, 0.05f));
		g.Do("release");
		string shown = g.Do("show");
		g.Do("touch " + Game.At(shown, "rotation arrow"));
		// A drag of -20 degrees leaves the block between 340 and 357 degrees. Placing it beside
		// the pattern edge then turns it back to 0.
		g.Do("move " + Turn(shown, "block 0", -20f) + " 0.5");
		g.Do("release");
		Assert.InRange(Angle(g.Do("show"), "block 0"), 340, 357);
		g.Do("tap " + Px(-0.45f, 0.05f));
		string placed = g.Do("show");
		AssertOnBoard(placed, "block 0", -0.5f, 0f);
		// 578 360 is Px(-0.5, 0, 5); see Px.
		Assert.Contains("block 0 at (578, 360) angle 0 not flipped", placed);
		// To a block: edges facing opposite ways; the square off the pattern, the triangle on its right.
		g.Do("touch " + Px(-0.5f, 0f, 5f));
		// The placed block is dragged over the tray to return it, so the next test can start off
		// the pattern.
		g.Do("move 1150 80 0.5");
		g.Do("release");
		Place(g, "0", -3f, 1.5f);
		// Block 0 is placed off the pattern at (-3, 1.5). The triangle, dropped near its right
		// side, snaps to the offset (0.8333, -0.1667) from the square's centre.
		AssertOnBoard(Place(g, "1", -3f + 0.5f + 0.333f + 0.1f, 1.5f - 0.167f - 0.08f), "block 1", -3f + 0.8333f, 1.5f - 0.1667f);
		// One side flipped: edges facing the same way; the flipped triangle on the square's left.
		g.Do("touch " + Px(-3f + 0.8333f, 1.5f - 0.1667f, 5f));
		g.Do("move 1150 80 0.5");
		g.Do("release");
		// The flipped triangle, dropped near the square's left side, snaps to the mirrored offset
		// (-0.8333, -0.1667).
		string flipped = Place(g, "1", -3f - 0.833f - 0.08f, 1.5f - 0.167f + 0.1f, true);
		AssertOnBoard(flipped, "block 1", -3f - 0.8333f, 1.5f - 0.1667f);
		Assert.Contains(" flipped", flipped.Replace("not flipped", ""));
	}

	[Fact]
	public void WinCheckWaitsWhileOneBlockIsOffThePattern() {
		using Game g = Play(new Game());
		Place(g, "0", -0.5f, 0f);
		Place(g, "1", 2.5f, 1.5f);
		g.Do("wait 3");
		string off = g.Do("show");
		// With both blocks placed but block 1 off the pattern, the level is not won: input stays
		// unlocked, and no Level 2 intro appears.
		Assert.Contains("tray: hidden", off);
		Assert.Contains("input lock: off", off);
		Assert.DoesNotContain("Level 2", off);
		g.Do("touch " + Px(2.5f, 1.5f, 5f));
		g.Do("move 1150 80 0.5");
		g.Do("release");
		// Moved onto the pattern at (0.3333, -0.1667), the last block completes the level.
		Place(g, "1", 0.3333f, -0.1667f);
		g.Do("wait 3");
		Assert.Contains("text LevelText: Level 2", g.Do("show"));
	}

	[Theory]
	[InlineData(null, -1, 0, true)]
	[InlineData("0,1", 1, 2, true)]
	[InlineData("0,1,2", 2, 3, false)]
	[InlineData("0,1,2", 2, 2, true)]
	public void CalculateEssentialsAllowsASkipBelowThreeSkippedOrOnAnOldLevel(string skipped, int tracked, int level, bool canSkip) {
		var go = new GameObject("GameFramework");
		// The GameObject is kept inactive, so adding components does not run their Awake.
		go.SetActive(false);
		GameFramework gf = go.AddComponent<GameFramework>();
		gf.skipButton = go.AddComponent<Button>();
		var progress = new SetProgressModel { lastTrackedLevel = tracked, skipped = skipped?.Split(',').Select(int.Parse).ToList() };
		// MetadataDB.cachedSaveFile and GameFramework.lastSet and lastLevel are static, so these
		// assignments persist beyond this test case.
		MetadataDB.cachedSaveFile = new SaveJSON { setProgress = new Dictionary<string, SetProgressModel> { { "0", progress } } };
		GameFramework.lastSet = 0;
		GameFramework.lastLevel = level;
		gf.CalculateEssentials();
		// A white normal color is how the button looks enabled; the other outcome is the disabled
		// look.
		Assert.Equal(canSkip, gf.skipButton.colors.normalColor.Equals(Color.white));
	}

	[Fact]
	public void OverlapCheckRefusesAnOverlapButLetsBlocksShareAnEdgeAtNinetyThreePercent() {
		using Game g = Play(new Game());
		Place(g, "0", -3f, 1.5f);
		// Dropping block 1 onto block 0 is refused: the block stays held with its arrow, and a tap
		// shows the overlap message.
		string refused = Place(g, "1", -3f, 1.5f);
		Assert.Contains("held", refused);
		Assert.Contains("rotation arrow", refused);
		g.Do("tap " + Px(-3f, 1.5f));
		Assert.Contains("Blocks cannot overlap. Find a free spot.", g.Do("show"));
		g.Do("touch " + Px(-3f, 1.5f));
		// Dragged so that the triangle shares the square's edge, the tap places it: a shared edge
		// does not count as overlap.
		g.Do("move " + Px(-3f + 0.8333f, 1.5f - 0.1667f) + " 1");
		g.Do("release");
		g.Do("tap " + Game.At(g.Do("show"), "block 1"));
		string shared = g.Do("show");
		AssertOnBoard(shared, "block 1", -3f + 0.8333f, 1.5f - 0.1667f);
		Assert.DoesNotContain("held", shared);
	}
}
