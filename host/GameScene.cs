// The game level scene, built in code as the engine would load it.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

static partial class Scenes {
	/// <summary>
	/// Registered as scene 3 by Scenes.Register. It builds the camera, the board with its block
	/// logic, and the canvas holding the block tray and level tools. It then fills in the cross
	/// references between them, and Supervisor adds the input supervisor and the event system last.
	/// </summary>
	static void GameLevelScene() {
		// The fader wakes first: GameFramework.Awake may send the player back through it.
		ScreenFader fader = Fader(null);
		GameObject camGo = Go("MainCamera", null, "TargetMainCamera");
		// This one camera is handed to the picker, GameFramework, BlockLogic and the input
		// supervisor below, and its GUI layer goes to Supervisor.
		Camera cam = camGo.AddComponent<Camera>();
		GUILayer guiLayer = camGo.AddComponent<GUILayer>();

		// The board: GameFramework at depth 5 with the slide box one unit behind the blocks.
		GameObject gfGo = Go("GameFramework", null, "MapGround");
		gfGo.transform.position = new Vector3(0f, 0f, 5f);
		gfGo.AddComponent<BoxCollider>().center = new Vector3(0f, 0f, 1f);
		GameFramework gf = gfGo.AddComponent<GameFramework>();
		// Fader(null) built the fader without a GameFramework, so its reference is set here once
		// the framework component exists.
		fader.gameFramework = gf;
		GameObject logicGo = Go("BlockLogic", gfGo.transform, "BlockLogic");
		// Starts in a looping Idle state. The EndAnimation trigger moves any state to
		// EndAnimation, and at time 1 of that state the SendFinishLevel event fires.
		Anim(logicGo, new RuntimeAnimatorController("Idle").State("Idle", 1f, true).State("EndAnimation", 1f)
			.Event("EndAnimation", 1f, "SendFinishLevel").Trans("*", "EndAnimation", "EndAnimation"));
		BlockLogic logic = logicGo.AddComponent<BlockLogic>();
		// Layer 11 is the same layer the PatternBlock prefab gets below.
		GameObject pattern = Go("PatternPlaceholder", logicGo.transform, null, 11);
		GameObject arrow = Go("RotationArrow", logicGo.transform, "BlockLogic", 8);
		// The arrow starts inactive and its sprite fully transparent (alpha 0). BlockLogic
		// receives both its transform and its renderer below, as helperGUI and
		// helperGUIArrowRenderer.
		arrow.SetActive(false);
		SpriteRenderer arrowArt = arrow.AddComponent<SpriteRenderer>();
		arrowArt.sprite = Art("rotation_arrow", 64, 64);
		arrowArt.color = new Color(1f, 1f, 1f, 0f);
		arrow.AddComponent<BoxCollider>().size = new Vector3(0.64f, 0.64f, 0.2f);
		GameObject background = Go("Background", gfGo.transform);
		// The parent sits at z 5 and is unscaled, so this places the background at world z 7, two
		// units behind the board's own origin.
		background.transform.localPosition = new Vector3(0f, 0f, 2f);
		background.transform.localRotation = Quaternion.Euler(-90f, 0f, 0f);
		background.AddComponent<MeshRenderer>();

		// The canvas: block tray bottom right, level tools bottom left.
		GameObject canvasGo = Ui("GameCanvas", null, 0f, 0f, 1f, 1f);
		canvasGo.AddComponent<Canvas>();
		// The Shown and Hidden states both loop and switch on the HideUI bool. The picker receives
		// this animator as canvasAnim.
		Animator canvasAnim = Anim(canvasGo, new RuntimeAnimatorController("Shown").State("Shown", 1f, true).State("Hidden", 1f, true)
			.Trans("Shown", "Hidden", "HideUI=true").Trans("Hidden", "Shown", "HideUI=false"));
		// The tray takes the right 30% of the width and the bottom 25% of the height. At 1280x720
		// that is x 896 to 1280 and y 0 to 180 pixels.
		GameObject trayGo = Ui("BlockPicker", canvasGo.transform, 0.7f, 0f, 1f, 0.25f);
		trayGo.AddComponent<CanvasGroup>();
		BlockPicker picker = trayGo.AddComponent<BlockPicker>();
		picker.img = new Image[3];
		string[] slots = { "Prev", "Current", "Next" };
		for (int i = 0; i < 3; i++) {
			// Each lambda needs its own copy of the index; capturing i would make all three call
			// OnClick(3), the loop's final value.
			int id = i;
			// The slots span screen x 0.70–0.79, 0.80–0.89 and 0.90–0.99. These are screen
			// fractions, not fractions of the tray, because Ui measures every rect against the
			// whole screen.
			picker.img[i] = Btn(slots[i], trayGo.transform, () => picker.OnClick(id), 0.7f + 0.1f * i, 0.02f, 0.79f + 0.1f * i, 0.22f).GetComponent<Image>();
		}
		// One sprite per block model, named "0", "1" and so on. The count is read from MetadataDB
		// when the scene is built, so it matches the models loaded by then.
		picker.blockModelsSprites = Enumerable.Range(0, MetadataDB.blockModels.Count).Select(i => Art(i.ToString(), 128, 128)).ToArray();
		picker.availableBlocks = new List<string>();
		picker.mainCamera = cam; picker.blockLogic = logic; picker.blockLogicTrans = logicGo.transform;
		picker.canvasAnim = canvasAnim;
		picker.blockPrefab = Prefab(() => {
			GameObject g = Go("Block");
			g.AddComponent<MeshFilter>();
			g.AddComponent<MeshRenderer>();
			return g.transform;
		});
		// Ui rects are whole-screen fractions, so the tool buttons line up in one row. Skip covers
		// 0.01–0.09, rotate 0.10–0.18 and the dump button prefab 0.19–0.27.
		GameObject tools = Ui("LevelTools", canvasGo.transform, 0f, 0f, 0.3f, 0.14f);
		Button skip = Btn("SkipButton", tools.transform, () => gf.FinishLevel(true), 0.01f, 0.02f, 0.09f, 0.12f);
		Button rot45 = Btn("Rot45Button", tools.transform, () => logic.FlipRot45Value(), 0.1f, 0.02f, 0.18f, 0.12f);
		// The colour block is read, changed and written back, so the rotate button starts with
		// black normal and highlighted colours.
		ColorBlock off = rot45.colors;
		off.normalColor = off.highlightedColor = Color.black;
		rot45.colors = off;

		gf.mainCamera = cam; gf.canvas = (RectTransform)canvasGo.transform; gf.levelTools = (RectTransform)tools.transform;
		// TutorialPrefab caches its panel, so this array holds the same tutorial object that the
		// options menu gets as tutorial1.
		gf.skipButton = skip; gf.tutorials = new[] { TutorialPrefab() };
		gf.dumpButton = Prefab(() => {
			GameObject g = Ui("DumpButton", null, 0.19f, 0.02f, 0.27f, 0.12f);
			g.AddComponent<Image>();
			// The click listener calls DumpLevel on a Dump component added to the button's own
			// object.
			g.AddComponent<Button>().onClick.AddListener(g.AddComponent<Dump>().DumpLevel);
			return (RectTransform)g.transform;
		});
		gf.blockLogic = logic; gf.blockLogicTrans = logicGo.transform; gf.blockPickerScr = picker;
		gf.patternPlaceholder = pattern.transform;
		gf.patternBlock = Prefab(() => {
			GameObject g = Go("PatternBlock", null, null, 11);
			g.AddComponent<MeshFilter>();
			g.AddComponent<MeshRenderer>();
			return g.transform;
		});
		gf.backgroundObj = background.transform;
		logic.blockPickerScr = picker; logic.helperGUI = arrow.transform; logic.helperGUIArrowRenderer = arrowArt;
		logic.gameFramework = gf; logic.mainCamera = cam; logic.rot45button = rot45;
		// The menu-only references (set manager, level manager, arrows) are null in this scene.
		Supervisor(guiLayer, cam, logic, gf, null, null, null);
	}
}
