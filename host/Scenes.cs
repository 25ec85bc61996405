// The scenes and prefabs that the engine would load from its scene files, built in code with every
// field the scripts read. Art is blank: named sprites with a size, silent clips with a length.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

static partial class Scenes {
	/// <summary>
	/// The only layer the menu's background camera draws and the main camera leaves out.
	/// </summary>
	internal const int backgroundLayer = 31;

	internal static void Register() {
		// Main loads index 0 first, so the loading scene is always the entry point.
		Engine.sceneBuilders[0] = LoadingScene;
		Engine.sceneBuilders[1] = OpeningScene;
		Engine.sceneBuilders[2] = MenuScene;
		Engine.sceneBuilders[3] = GameLevelScene;
	}

	// ---- building blocks ----
	static GameObject Go(string name, Transform parent = null, string tag = null, int layer = 0) {
		GameObject go = new GameObject(name);
		// SetParent with false keeps the local values as they are. The layer is always set, so it
		// falls back to 0 when none is given.
		if (parent != null) go.transform.SetParent(parent, false);
		if (tag != null) go.tag = tag;
		go.layer = layer;
		return go;
	}

	/// <summary>A uGUI element covering the given part of the screen (0..1 of width and height).</summary>
	static GameObject Ui(string name, Transform parent, float x0 = 0f, float y0 = 0f, float x1 = 0f, float y1 = 0f) {
		// The cast below needs this object's transform to be a RectTransform. The rect is in
		// screen pixels from the current Screen size, whatever the parent. For example, at
		// 1280x720, (0.7, 0, 1, 0.25) gives x 896, y 0, width 384 and height 180; the defaults
		// give a zero-size rect at the origin.
		GameObject go = new GameObject(name, true);
		if (parent != null) go.transform.SetParent(parent, false);
		((RectTransform)go.transform).screenRect = new Rect(x0 * Screen.width, y0 * Screen.height, (x1 - x0) * Screen.width, (y1 - y0) * Screen.height);
		return go;
	}

	static Text Label(string name, Transform parent, string text = "") {
		// Labels get a zero-size rect at the origin because Ui is called without fractions.
		Text t = Ui(name, parent).AddComponent<Text>();
		t.text = text;
		return t;
	}

	static Button Btn(string name, Transform parent, UnityEngine.Events.UnityAction onClick, float x0, float y0, float x1, float y1, string label = null) {
		GameObject go = Ui(name, parent, x0, y0, x1, y1);
		go.AddComponent<Image>();
		Button b = go.AddComponent<Button>();
		b.onClick.AddListener(onClick);
		// The label, when given, is a child of the button with empty text.
		if (label != null) Label(label, go.transform);
		return b;
	}

	static Toggle Tgl(string name, Transform parent, float y, string label) {
		// Every toggle spans x 0.3–0.7 and is 0.08 tall, starting at the given y.
		GameObject go = Ui(name, parent, 0.3f, y, 0.7f, y + 0.08f);
		go.AddComponent<Image>();
		Label(label, go.transform);
		return go.AddComponent<Toggle>();
	}

	static Sprite Art(string name, float width = 256, float height = 256) { return new Sprite(name, width, height); }

	static T Prefab<T>(Func<T> build) {
		// The previous flag is restored in finally, so nested calls, such as TutorialPrefab built
		// inside PersistentGUIPrefab, keep it set until the outermost call returns. An exception
		// in build does not leave it set either.
		bool was = Engine.creatingPrefabs;
		Engine.creatingPrefabs = true;
		try { return build(); } finally { Engine.creatingPrefabs = was; }
	}

	static Animator Anim(GameObject go, RuntimeAnimatorController controller) {
		Animator a = go.AddComponent<Animator>();
		a.runtimeAnimatorController = controller;
		return a;
	}

	static TextAsset DataText(string file) {
		// The asset is named after the file without its extension, so "Languages/English.json"
		// gives "English". A missing file makes File.ReadAllText throw.
		string path = Path.Combine(AppContext.BaseDirectory, "Assets", "Data", file);
		return new TextAsset(Path.GetFileNameWithoutExtension(path), File.ReadAllText(path));
	}

	// ---- animator controllers (scene data) ----
	static readonly RuntimeAnimatorController faderCtrl = new RuntimeAnimatorController("Entry")
		.State("Entry", 0.05f).State("NormalStart", 1f).State("Quotation", 2f, true).State("QuotationEnd", 1f).State("FadeOut", 0.8f)
		.Trans("*", "FadeOut", "StartType=2").Trans("Entry", "Quotation", "StartType=1").Trans("Entry", "NormalStart", "StartType!=1", 1f)
		.Trans("Quotation", "QuotationEnd", "Continue");
	/// <summary>
	/// Open lasts 0.3 and moves to Shown at exit time 1. The FadeOut trigger moves any state to
	/// FadeOut.
	/// </summary>
	static readonly RuntimeAnimatorController dialogCtrl = new RuntimeAnimatorController("Open")
		.State("Open", 0.3f).State("Shown", 1f, true).State("FadeOut", 0.4f)
		.Trans("*", "FadeOut", "FadeOut").Trans("Open", "Shown", null, 1f);
	/// <summary>
	/// This one controller instance is shared by every menu slot and page arrow. Any of the three
	/// triggers plays Tap, which returns to Idle at exit time 1.
	/// </summary>
	static readonly RuntimeAnimatorController tapCtrl = new RuntimeAnimatorController("Idle")
		.State("Idle", 1f, true).State("Tap", 0.2f)
		.Trans("*", "Tap", "SD_Tap").Trans("*", "Tap", "ID_Tap").Trans("*", "Tap", "GUI_Tap").Trans("Tap", "Idle", null, 1f);
	/// <summary>
	/// Appear leads to Long when Start is 1 and to Short otherwise. Short (2) and Long (4) run out
	/// into Disappear, Finish=true forces Disappear from any state, and Disappear calls Dispose at
	/// time 1.
	/// </summary>
	static readonly RuntimeAnimatorController notificationCtrl = new RuntimeAnimatorController("Appear")
		.State("Appear", 0.3f).State("Short", 2f).State("Long", 4f).State("Disappear", 0.3f).Event("Disappear", 1f, "Dispose")
		.Trans("Appear", "Long", "Start=1", 1f).Trans("Appear", "Short", "Start!=1", 1f)
		.Trans("*", "Disappear", "Finish=true").Trans("Short", "Disappear", null, 1f).Trans("Long", "Disappear", null, 1f);

	// ---- scene 0 ----
	static void LoadingScene() {
		GameObject loader = Go("Loader", null, "MainCamera");
		Go("LoadingCamera", loader.transform).AddComponent<Camera>();
		GameObject text = Go("LoadingText", loader.transform);
		text.transform.position = new Vector3(0.5f, 0.5f, 0f);
		LoadingScreenController lsc = loader.AddComponent<LoadingScreenController>();
		// LoadingCamera is the loader's first child, so GetChild(0) finds its camera.
		lsc.loadingCamera = loader.transform.GetChild(0).camera;
		lsc.loadingText = text.AddComponent<GUIText>();
		Go("MetadataDB").AddComponent<MetadataDB>().loaderPrefab = InitLoaderPrefab();
	}

	static GameObject InitLoaderPrefab() {
		return Prefab(() => {
			InitLoader init = Go("InitLoader").AddComponent<InitLoader>();
			// GetFiles lists only the top folder, so the Languages files are left out here and
			// listed on their own below. The ordinal sort keeps the asset order the same whatever
			// order the file system returns.
			init.internalTextAssets = Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Assets", "Data"), "*.json")
				.OrderBy(f => f, StringComparer.Ordinal).Select(f => DataText(Path.GetFileName(f))).ToArray();
			init.languageTextAssets = new[] { DataText("Languages/English.json"), DataText("Languages/Polish.json") };
			RectTransform overlay = (RectTransform)Ui("NotificationOverlay", null, 0.3f, 0.85f, 0.7f, 0.95f).transform;
			overlay.gameObject.AddComponent<Image>();
			Anim(overlay.gameObject, notificationCtrl);
			overlay.gameObject.AddComponent<NotificationObject>();
			GameObject icon = Ui("Icon", overlay);
			icon.AddComponent<Image>();
			Label("IconText", icon.transform, NotificationCenter.questionMark);
			Label("Message", overlay);
			init.overlayPrefab = overlay;
			return init.gameObject;
		});
	}

	// ---- scene 1 ----
	static void OpeningScene() {
		Go("MainCamera", null, "TargetMainCamera").AddComponent<Camera>();
		Fader(null);
		GameObject intro = Go("Intro");
		intro.AddComponent<AnimEventsUtils>();
		// Intro lasts 3 and, at time 1, calls FadeToScene on AnimEventsUtils with the menu scene.
		Anim(intro, new RuntimeAnimatorController("Intro").State("Intro", 3f)
			.Event("Intro", 1f, "FadeToScene", ScreenFader.Scene.MenuScene));
	}

	static ScreenFader Fader(GameFramework gameFramework) {
		GameObject go = Ui("ScreenFader", null, 0f, 0f, 1f, 1f);
		go.AddComponent<Image>();
		// faderCtrl waits in Entry for 0.05. StartType 1 leads to the looping Quotation, which
		// waits for Continue before QuotationEnd. Any other value goes to NormalStart at exit time
		// 1, and StartType 2 jumps to FadeOut from any state.
		Anim(go, faderCtrl);
		ScreenFader fader = go.AddComponent<ScreenFader>();
		fader.gameFramework = gameFramework;
		fader.levelText = Label("LevelText", go.transform);
		fader.quotationText = Label("QuotationText", go.transform);
		fader.authorText = Label("AuthorText", go.transform);
		fader.hintText = Label("HintText", go.transform);
		return fader;
	}

	static void Supervisor(GUILayer guiLayer, Camera camera, BlockLogic blockLogic, GameFramework gameFramework,
			MenuSetManager sets, MenuLevelManager levels, LP_Arrow arrows) {
		// Each scene passes null for the references it lacks. A new EventSystem object is created
		// with every scene build.
		InputSupervisor_v2 input = Go("InputSupervisor").AddComponent<InputSupervisor_v2>();
		input.guiLayer = guiLayer; input.mainCamera = camera; input.blockLogic = blockLogic; input.gameFramework = gameFramework;
		input.setManager = sets; input.levelManager = levels; input.lp_Arrow = arrows;
		Go("EventSystem").AddComponent<EventSystem>();
	}
}
