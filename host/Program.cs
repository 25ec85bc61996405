// The start: a console program doing the engine's part. It builds the scenes in code, runs the
// frame loop, takes typed commands (a finger, keys, buttons, pause) and prints the screen in words.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

static class Program {
	static readonly CultureInfo inv = CultureInfo.InvariantCulture;
	/// <summary>
	/// One simulated finger: Frames feeds finger and phase to Input while fingerDown is set.
	/// trayPick marks a touch started by Pick, so Release also sends the tray OnPointerUp.
	/// </summary>
	static bool fingerDown, trayPick;
	static Vector2 finger;
	static TouchPhase phase;

	static int Main(string[] args) {
		string data = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".block-puzzle");
		int width = 1280, height = 720;
		float dpi = 240f;
		TextReader input = Console.In;
		// Each option consumes the next argument through ++i; for example, "--screen 1920x1080"
		// splits on 'x' into 1920 and 1080. Any argument that is not an option is opened as the
		// command script in place of standard input.
		for (int i = 0; i < args.Length; i++) {
			if (args[i] == "--data") data = args[++i];
			else if (args[i] == "--screen") {
				string[] wh = args[++i].Split('x');
				width = int.Parse(wh[0]); height = int.Parse(wh[1]);
			} else if (args[i] == "--dpi") dpi = float.Parse(args[++i], inv);
			else if (args[i] == "--fail") Fail(("fail " + args[++i]).Split(' '));
			else input = new StreamReader(args[i]);
		}
		// The data folder is created before the engine reads persistentDataPath. Scene 0 is loaded
		// and one frame is run before the first command is read.
		Directory.CreateDirectory(data);
		Application.persistentDataPath = data;
		Screen.width = width; Screen.height = height; Screen.dpi = dpi;
		Resources.root = Path.Combine(AppContext.BaseDirectory, "Assets", "Resources");
		Scenes.Register();
		Engine.LoadNow(0, false);
		Frames(Engine.frameTime);

		string line;
		// Stops on end of input or once the game asks to quit. Blank lines and lines starting with
		// # are skipped, and every other line is echoed with "> ".
		while (!Engine.quitRequested && (line = input.ReadLine()) != null) {
			line = line.Trim();
			if (line.Length == 0 || line.StartsWith("#")) continue;
			Console.WriteLine("> " + line);
			try {
				Run(line.Split(' ', StringSplitOptions.RemoveEmptyEntries));
			} catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException) {
				Console.WriteLine("Usage: see README (" + e.Message + ")");
			}
			Console.WriteLine();
		}
		Engine.Shutdown();
		if (Engine.quitRequested) Console.WriteLine("The game quit.");
		return 0;
	}

	static float F(string s) { return float.Parse(s, inv); }

	static void Run(string[] c) {
		// Commands ending in break also run one more second of frames at the end, so tap is touch,
		// 0.1 s, release, then 1 s. Commands that return skip that second.
		switch (c[0]) {
		case "wait": Frames(F(c[1])); return;
		case "show": Show.Print(); return;
		case "tap": Touch(F(c[1]), F(c[2])); Frames(0.1f); Release(); break;
		case "hold": Touch(F(c[1]), F(c[2])); Frames(F(c[3])); Release(); break;
		case "drag": Touch(F(c[1]), F(c[2])); Move(F(c[3]), F(c[4]), c.Length > 5 ? F(c[5]) : 0.3f); Release(); break;
		case "touch": Touch(F(c[1]), F(c[2])); Frames(0.1f); return;
		case "move": Move(F(c[1]), F(c[2]), c.Length > 3 ? F(c[3]) : 0.2f); return;
		case "release": Release(); break;
		case "pick": Pick(F(c[1]), F(c[2])); Frames(0.5f); return;
		case "press": Press(c[1]); break;
		case "click": Click(c[1]); break;
		// Escape is put into keysDown before a single frame is run.
		case "key": Input.keysDown.Add(KeyCode.Escape); Frames(Engine.frameTime); break;
		case "pause": Engine.Pause(true); break;
		case "resume": Engine.Pause(false); break;
		case "fail": Fail(c); return;
		default: Console.WriteLine("Unknown command: " + c[0]); return;
		}
		Frames(1f);
	}

	/// <summary>Runs frames for the given simulated time, feeding the finger to Input.</summary>
	internal static void Frames(float seconds) {
		// At least one frame is always run. If Engine.frameTime were 0.02, "wait 1" would run 50
		// frames and "wait 0" would still run 1.
		int n = Math.Max(1, (int)Math.Round(seconds / Engine.frameTime));
		for (int i = 0; i < n && !Engine.quitRequested; i++) {
			Input.touches.Clear();
			if (fingerDown) Input.touches.Add(new UnityEngine.Touch { fingerId = 0, position = finger, phase = phase });
			Engine.Step();
			// Ended clears the finger after the frame that reported it. Began and Moved turn into
			// Stationary, so each of those phases is seen by exactly one frame.
			if (phase == TouchPhase.Ended) fingerDown = false;
			else if (phase == TouchPhase.Began || phase == TouchPhase.Moved) phase = TouchPhase.Stationary;
		}
	}

	static void Touch(float x, float y) {
		finger = new Vector2(x, y);
		fingerDown = true;
		phase = TouchPhase.Began;
		Frames(Engine.frameTime);
	}

	/// <summary>
	/// The finger moves in a straight line over n frames, each reporting Moved. For example, from
	/// (0,0) to (90,0) with n = 3, it passes 30, 60, then 90.
	/// </summary>
	static void Move(float x, float y, float seconds) {
		Vector2 from = finger;
		int n = Math.Max(1, (int)Math.Round(seconds / Engine.frameTime));
		for (int i = 1; i <= n; i++) {
			finger = from + (new Vector2(x, y) - from) * ((float)i / n);
			phase = TouchPhase.Moved;
			Frames(Engine.frameTime);
		}
	}

	static void Release() {
		// A release with no finger down runs no frames.
		if (!fingerDown) return;
		phase = TouchPhase.Ended;
		Frames(Engine.frameTime);
		if (trayPick) {
			trayPick = false;
			// The pointer-up goes to the first BlockPicker that FindObjectsOfType returns, after
			// the Ended frame.
			BlockPicker picker = UnityEngine.Object.FindObjectsOfType<BlockPicker>().FirstOrDefault();
			if (picker != null) picker.OnPointerUp();
		}
	}

	/// <summary>A finger that started on the block tray is dragged out to (x, y): the tray's drag handler runs there.</summary>
	static void Pick(float x, float y) {
		BlockPicker picker = UnityEngine.Object.FindObjectsOfType<BlockPicker>().FirstOrDefault();
		if (picker == null) { Console.WriteLine("There is no block tray."); return; }
		// No frames are run here; the pick command then runs 0.5 s. Only the first of those frames
		// reports Moved, and the later ones report Stationary.
		finger = new Vector2(x, y);
		fingerDown = trayPick = true;
		phase = TouchPhase.Moved;
		picker.OnPointerDrag(new PointerEventData(EventSystem.current) { position = finger });
	}

	/// <summary>Failure paths of the stand-ins: sign-in fails (or "signin off"), the next ad load fails with a message, Java is unreachable.</summary>
	static void Fail(string[] c) {
		// "fail signin" makes sign-in fail and "fail signin off" ends that. Each "fail ad" queues
		// one failure whose message is the rest of the words joined by spaces. Nothing here clears
		// the java flag once it is set.
		if (c[1] == "signin") GooglePlayGames.PlayGamesPlatform.signInFails = c.Length < 3 || c[2] != "off";
		else if (c[1] == "ad") GoogleMobileAds.Android.AndroidBannerClient.failures.Enqueue(string.Join(" ", c.Skip(2)));
		else if (c[1] == "java") AndroidJavaObject.unavailable = true;
	}

	static GameObject Find(string name) {
		// The name also matches instantiated copies, which carry a "(Clone)" suffix. Of several
		// active matches, the last one in Engine.live is used.
		GameObject go = Engine.live.LastOrDefault(g => g.activeInHierarchy && (g.name == name || g.name == name + "(Clone)"));
		if (go == null) Console.WriteLine("Nothing named " + name + " is on the screen.");
		return go;
	}

	static void Press(string name) {
		GameObject go = Find(name);
		if (go == null) return;
		if (!Show.Interactable(go)) { Console.WriteLine(name + " is not interactable."); return; }
		Button b = go.GetComponent<Button>();
		Toggle t = go.GetComponent<Toggle>();
		// A button fires its onClick listeners; a toggle is flipped instead.
		if (b != null) b.onClick.Invoke();
		else if (t != null) t.isOn = !t.isOn;
		else Console.WriteLine(name + " is not a button or toggle.");
	}

	static void Click(string name) {
		GameObject go = Find(name);
		if (go == null) return;
		// Click handlers receive the centre of the element's screen rect, or of the whole screen
		// for an object without a RectTransform. Every IPointerClickHandler on the object is
		// called directly, with no hit test.
		Rect r = go.transform is RectTransform rt ? rt.screenRect : new Rect(0, 0, Screen.width, Screen.height);
		var data = new PointerEventData(EventSystem.current) { position = r.center };
		IPointerClickHandler[] handlers = go.GetComponents<IPointerClickHandler>();
		if (handlers.Length == 0) Console.WriteLine(name + " takes no clicks.");
		foreach (IPointerClickHandler h in handlers) h.OnPointerClick(data);
	}
}
