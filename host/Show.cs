// The screen in words: what a player would see, read off the live objects.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Enum.GetNames returns names sorted by underlying value. Indexing it with a loaded scene's number
/// gives that scene's name only while the Scene values run 0, 1, 2 and on without gaps.
/// </summary>
static class Show {
	static readonly string[] sceneNames = Enum.GetNames(typeof(ScreenFader.Scene));

	/// <summary>
	/// Keeps only x and y, rounded to whole units in invariant format, so the screen point (412.6,
	/// 87.4, 10) prints as "(413, 87)" and its depth is dropped.
	/// </summary>
	static string P(Vector3 v) { return string.Format(CultureInfo.InvariantCulture, "({0:0}, {1:0})", v.x, v.y); }
	static string Clean(string s) { return (s ?? "").Replace("\n", " / "); }

	internal static void Print() {
		var o = new List<string>();
		var banner = GoogleMobileAds.Android.AndroidBannerClient.current;
		o.Add("scenes: " + string.Join(", ", Engine.loadedScenes.Select(i => sceneNames[i])));
		o.Add("input lock: " + (InputSupervisor_v2.globalLock ? "on" : "off") + "; banner: " + (banner != null && banner.shown ? "shown" : "hidden")
			+ "; quality: " + QualitySettings.GetQualityLevel());
		AudioSource music = MusicManager.masterAudio;
		if (music != null) o.Add(string.Format(CultureInfo.InvariantCulture, "music: {0}; taps played: {1}", music.mute ? "muted" : music.isPlaying
			? string.Format(CultureInfo.InvariantCulture, "playing {0} at {1:0.0} s of {2:0} s, volume {3:0.00}", music.clip.name, music.time, music.clip.length, music.volume) : "silent", music.oneShots));
		// Falls back to the TargetMainCamera tag. With neither tag, cam stays null and Describe
		// leaves out every line that needs a screen position: slots, blocks, the rotation arrow
		// and the pattern.
		GameObject camGo = GameObject.FindGameObjectWithTag("MainCamera") ?? GameObject.FindGameObjectWithTag("TargetMainCamera");
		Camera cam = camGo != null ? camGo.GetComponent<Camera>() : null;
		// Starts from each parentless live object and walks its descendants. activeInHierarchy
		// skips objects that are inactive themselves or sit under an inactive ancestor.
		foreach (GameObject root in Engine.live.Where(g => g.transform.parent == null).ToArray())
			foreach (Transform t in Engine.Descendants(root.transform))
				if (t.gameObject.activeInHierarchy) Describe(t.gameObject, cam, o);
		foreach (string line in o) Console.WriteLine(line);
	}

	/// <summary>
	/// The checks are independent, so one object can add several lines. Objects with
	/// animation-event receivers count as dialogs unless they also hold a MusicManager or
	/// NotificationObject, or are named Intro or MusicOverlay.
	/// </summary>
	static void Describe(GameObject go, Camera cam, List<string> o) {
		string name = go.name.Replace("(Clone)", "");
		if (go.GetComponent<AnimEventsUtils>() != null || go.GetComponent<AnimEvents>() != null) {
			if (go.GetComponent<MusicManager>() == null && go.GetComponent<NotificationObject>() == null && name != "Intro" && name != "MusicOverlay")
				o.Add("dialog " + name);
		}
		if (go.GetComponent<NotificationObject>() != null)
			o.Add("notification " + name + (go.transform.GetChild(0).GetComponent<Image>().color == NotificationCenter.notificationWarning ? " (warning)" : ""));
		Text text = go.GetComponent<Text>();
		if (text != null && text.enabled && text.text != "") o.Add("text " + name + ": " + Clean(text.text));
		GUIText guiText = go.GetComponent<GUIText>();
		if (guiText != null && guiText.text != "") o.Add("text " + name + ": " + Clean(guiText.text));
		Button button = go.GetComponent<Button>();
		// A non-interactable button gets "(disabled)". An interactable one whose normal color
		// alpha is below 1 gets "(looks disabled)" instead.
		if (button != null) o.Add("button " + name + (Interactable(go) ? button.colors.normalColor.a < 1f ? " (looks disabled)" : "" : " (disabled)"));
		Toggle toggle = go.GetComponent<Toggle>();
		if (toggle != null) o.Add("toggle " + name + ": " + (toggle.isOn ? "on" : "off") + (Interactable(go) ? "" : " (disabled)"));
		Image image = go.GetComponent<Image>();
		if (image != null && image.sprite != null) o.Add("image " + name + ": " + image.sprite.name);
		GUITexture arrow = go.GetComponent<GUITexture>();
		if (arrow != null && go.GetComponent<ArrowLogic>() != null) {
			Rect r = arrow.GetScreenRect();
			o.Add(string.Format(CultureInfo.InvariantCulture, "arrow {0} at {1} alpha {2:0.00}", name, P(r.center), arrow.color.a));
		}
		Transform parent = go.transform.parent;
		// A grandparent named SetManager makes the slot count only while the set manager screen is
		// active. Any other grandparent needs the level manager screen.
		bool shownScreen = parent != null && parent.parent != null && (parent.parent.name == "SetManager" ? MenuFramework.activeScreen == MenuFramework.ManagerType.setManager
			: MenuFramework.activeScreen == MenuFramework.ManagerType.levelManager);
		if (cam != null && parent != null && parent.name == "InputDummy" && shownScreen) {
			Vector3 v = cam.WorldToViewportPoint(go.transform.position);
			// Keeps only slots whose position falls inside the camera view, 0..1 on both viewport
			// axes. A slot at (1.2, 0.5) lies off to the right and is skipped.
			if (v.x >= 0f && v.x <= 1f && v.y >= 0f && v.y <= 1f) {
				SpriteRenderer art = go.transform.GetComponentInChildren<SpriteRenderer>();
				bool done = go.transform.GetComponentsInChildren<SpriteRenderer>().Any(s => s.gameObject.name.StartsWith("CompletedMark"));
				o.Add("slot " + name + " \"" + go.transform.GetComponentInChildren<TextMesh>().text + "\" at " + P(cam.WorldToScreenPoint(go.transform.position))
					+ " art " + (art.sprite != null ? art.sprite.name : "none") + (done ? ", completed" : ""));
			}
		}
		if (cam != null && parent != null && parent.GetComponent<BlockLogic>() != null && go.layer == 0) {
			BlockLogic logic = parent.GetComponent<BlockLogic>();
			Vector3 e = go.transform.eulerAngles;
			// A y rotation within one degree of 180 counts as flipped, and its z angle is then
			// mirrored: z 90 prints 270, and z 0 prints 0 through the modulo.
			bool flipped = e.y > 179f && e.y < 181f;
			o.Add(string.Format(CultureInfo.InvariantCulture, "block {0} at {1} angle {2:0} {3}{4}", name, P(cam.WorldToScreenPoint(go.transform.position)),
				flipped ? (360f - e.z) % 360f : e.z, flipped ? "flipped" : "not flipped", logic.hitBlock == go.transform ? ", held" : ""));
		}
		if (name == "LoginPanel")
			o.Add("login panel " + (go.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).nameHash == Animator.StringToHash("Base Layer.Shown") ? "shown" : "hidden"));
		if (name == "RotationArrow" && cam != null) o.Add("rotation arrow at " + P(cam.WorldToScreenPoint(go.transform.position)));
		BlockDataHolder outline = name == "PatternPlaceholder" ? go.GetComponent<BlockDataHolder>() : null;
		// Lists only vertices without a middle point reference, each taken from the placeholder's
		// local space to world space and then to screen pixels.
		if (outline != null && cam != null)
			o.Add("pattern: " + string.Join(" ", outline.data.Where(v => !v.middlePointRef.HasValue).Select(v => P(cam.WorldToScreenPoint(go.transform.TransformPoint(v.localPosition))))));
		BGLevelsController bg = go.GetComponent<BGLevelsController>();
		if (bg != null && go.transform.childCount > 0)
			o.Add(string.Format(CultureInfo.InvariantCulture, "background level: blocks {0}, alpha {1:0.00}",
				string.Join(" ", go.transform.GetComponentsInChildren<MeshFilter>().Select(m => m.mesh != null ? m.mesh.name : "-")), bg.menuBlockMat.color.a));
		BlockPicker picker = go.GetComponent<BlockPicker>();
		if (picker != null) {
			bool shown = go.GetComponent<CanvasGroup>().alpha > 0f;
			o.Add("tray: " + (shown ? string.Join(", ", picker.img.Select(i => i.sprite != null ? i.sprite.name : "-")) + "; " + picker.availableBlocks.Count + " left" : "hidden"));
		}
	}

	/// <summary>
	/// Walks from the object itself up to the root. Any enabled CanvasGroup that is not
	/// interactable, or does not block raycasts, makes the result false. After that walk, an object
	/// without a Selectable counts as interactable; otherwise its own flag decides.
	/// </summary>
	internal static bool Interactable(GameObject go) {
		for (Transform t = go.transform; t != null; t = t.parent) {
			CanvasGroup g = t.gameObject.GetComponent<CanvasGroup>();
			if (g != null && g.enabled && (!g.interactable || !g.blocksRaycasts)) return false;
		}
		Selectable s = go.GetComponent<Selectable>();
		return s == null || s.interactable;
	}
}
