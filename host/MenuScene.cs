// The menu scene and the persistent GUI with its dialogs, built in code as the engine would load them.
using UnityEngine;
using UnityEngine.UI;

static partial class Scenes {
	/// <summary>
	/// Caches for PersistentGUIPrefab and TutorialPrefab. Once built, each is returned unchanged on
	/// every later call, including calls from other scene builds.
	/// </summary>
	static GameObject persistentGUI, tutorialPrefab;

	/// <summary>
	/// Registered as scene 2. It builds two cameras, the set list, the level grid, the page arrows,
	/// the chooser, the background levels and MenuFramework, then fills in their references.
	/// </summary>
	static void MenuScene() {
		GameObject camGo = Go("MainCamera", null, "TargetMainCamera");
		Camera cam = camGo.AddComponent<Camera>();
		// backgroundLayer is 31, so 1 << 31 sets only the top bit. The main camera's mask is every
		// layer except 31, and the background camera below draws only layer 31, where the
		// Background object sits.
		cam.cullingMask = ~(1 << backgroundLayer);
		GUILayer guiLayer = camGo.AddComponent<GUILayer>();
		GameObject bgCam = Go("BackgroundCamera");
		bgCam.AddComponent<Camera>().cullingMask = 1 << backgroundLayer;
		bgCam.AddComponent<GUILayer>();
		GameObject background = Go("Background", null, null, backgroundLayer);
		// The GUITexture added to this object at the end of the method reads 0.5, 0.5 as the
		// middle of the viewport.
		background.transform.position = new Vector3(0.5f, 0.5f, -1f);

		// The one FakeCamera prefab is given to both the set manager and the level manager.
		Transform fakeCamera = Prefab(() => { GameObject g = Go("FakeCamera"); g.AddComponent<Camera>(); return g.transform; });
		Transform completedMark = Prefab(() => { GameObject g = Go("CompletedMark"); g.AddComponent<SpriteRenderer>().sprite = Art("completed", 64, 64); return g.transform; });
		Sprite defaultThumbnail = Art("default_thumbnail");

		MenuFramework menu = Go("MenuFramework").AddComponent<MenuFramework>();
		ScreenFader fader = Fader(null);

		// Set list: the slot prefab is 2.56 units wide, 1.024 once MenuSetManager scales it by 0.4.
		GameObject setGo = Go("SetManager", null, "SetManager");
		setGo.transform.position = new Vector3(0f, 0f, 3f);
		Go("InputDummy", setGo.transform, "SetManager");
		GameObject setSlide = Go("SlideArea", setGo.transform, "SetManager");
		setSlide.AddComponent<BoxCollider>();
		MenuSetManager sets = setGo.AddComponent<MenuSetManager>();
		sets.setPlaceholder = Art("set_placeholder");
		sets.setsArt = new[] { Art("set_0"), Art("set_1"), Art("set_2") };
		sets.fakeCameraPrefab = fakeCamera;
		sets.imageButtonPrefab = SlotPrefab("SetSlot");
		sets.slideArea = setSlide.transform;
		sets.menuFramework = menu; sets.mainCamera = cam;

		// Level grid, off to the side; the camera glides to it.
		GameObject levelGo = Go("LevelManager", null, "LevelManager");
		// The level grid starts inactive, 20 units below the set list at the same z of 3.
		levelGo.SetActive(false);
		levelGo.transform.position = new Vector3(0f, -20f, 3f);
		Go("InputDummy", levelGo.transform, "LevelManager");
		GameObject levelSlide = Go("SlideArea", levelGo.transform, "LevelManager");
		levelSlide.AddComponent<BoxCollider>();
		GameObject counter = Go("PageCounter", levelGo.transform, "LevelManager");
		MenuLevelManager levels = levelGo.AddComponent<MenuLevelManager>();
		levels.devMenu = DevMenuPrefab();
		levels.lockedTexture = Art("locked");
		levels.mainCamera = cam; levels.menuFramework = menu;
		levels.fakeCameraPrefab = fakeCamera;
		levels.imageButtonPrefab = SlotPrefab("LevelButton");
		levels.slideArea = levelSlide.transform;
		levels.pageCounter = counter.AddComponent<GUIText>();

		// Page arrows: GUI textures placed in viewport units; the back arrow lives apart.
		GameObject arrowsGo = Go("LP_Arrow", null, "LP_Arrow");
		// The arrow parent starts inactive at viewport height 0.5. Left stays at local x 0 and
		// Right is moved to x 1, so they sit at the two edges. BackArrow has no parent and is
		// switched on separately.
		arrowsGo.SetActive(false);
		arrowsGo.transform.position = new Vector3(0f, 0.5f, 0f);
		LP_Arrow arrows = arrowsGo.AddComponent<LP_Arrow>();
		GameObject back = Go("BackArrow", null, "LP_Arrow");
		back.SetActive(false);
		arrows.guiLayer = guiLayer;
		// Every arrow shares tapCtrl and links back to the LP_Arrow component through its
		// ArrowLogic.
		arrows.backArrow = Arrow(back, arrows);
		arrows.lAnim = Arrow(Go("Left", arrowsGo.transform, "LP_Arrow"), arrows);
		GameObject right = Go("Right", arrowsGo.transform, "LP_Arrow");
		right.transform.localPosition = new Vector3(1f, 0f, 0f);
		arrows.rAnim = Arrow(right, arrows);
		arrows.setManager = sets; arrows.levelManager = levels; arrows.menuFramework = menu;
		// LP_Arrow and the two managers reference each other, so these back references are set
		// only after all three exist.
		sets.lp_Arrow = arrows; levels.lp_Arrow = arrows;

		// Chooser: a full screen canvas with its buttons and the login panel.
		GameObject chooserGo = Ui("ChooserMenu", null, 0f, 0f, 1f, 1f);
		chooserGo.SetActive(false);
		chooserGo.AddComponent<Image>();
		// From any state, condition "1" slides down and then settles in Hidden at exit time 1.
		// Condition "0" slides in and then settles in Shown the same way.
		Animator chooserAnim = Anim(chooserGo, new RuntimeAnimatorController("Shown")
			.State("Shown", 1f, true).State("SlideDown", 1f).State("Hidden", 1f, true).State("SlideIn", 1f)
			.Trans("*", "SlideDown", "1").Trans("SlideDown", "Hidden", null, 1f).Trans("*", "SlideIn", "0").Trans("SlideIn", "Shown", null, 1f));
		ChooserManager chooser = chooserGo.AddComponent<ChooserManager>();
		chooser.menuFramework = menu;
		// OnTouchBegan receives 0 for singleplayer, 1 for online, 2 for credits and 3 for login.
		// Each text is a Label made as a child of its button.
		chooser.singleplayerText = Label("SingleplayerText", Btn("Singleplayer", chooserGo.transform, () => chooser.OnTouchBegan(0), 0.35f, 0.55f, 0.65f, 0.65f).transform);
		chooser.onlineText = Label("OnlineText", Btn("OnlineMode", chooserGo.transform, () => chooser.OnTouchBegan(1), 0.35f, 0.4f, 0.65f, 0.5f).transform);
		Btn("Credits", chooserGo.transform, () => chooser.OnTouchBegan(2), 0.02f, 0.02f, 0.12f, 0.1f, "CreditsText");
		GameObject loginPanel = Ui("LoginPanel", chooserGo.transform, 0.7f, 0.02f, 0.98f, 0.15f);
		chooser.loginAnimator = Anim(loginPanel, new RuntimeAnimatorController("Hidden").State("Hidden", 1f, true).State("Shown", 1f, true)
			.Trans("Hidden", "Shown", "Show=true").Trans("Shown", "Hidden", "Show=false"));
		// The login button has the same screen rect as the login panel (x 0.7–0.98, y 0.02–0.15),
		// so it fills the panel. The panel's animator starts Hidden and toggles on the Show bool.
		chooser.loginButton = Btn("Login", loginPanel.transform, () => chooser.OnTouchBegan(3), 0.7f, 0.02f, 0.98f, 0.15f);
		chooser.loginText = Label("LoginText", chooser.loginButton.transform);
		chooser.creditsMenu = CreditsPrefab();

		// Levels drawn behind the menus.
		GameObject bgGo = Go("BGLevels");
		BGLevelsController bg = bgGo.AddComponent<BGLevelsController>();
		bg.mobileDiffuse = Shader.Find("Mobile/Diffuse");
		bg.transparentShader = Shader.Find("Mobile/Transparent");
		bg.menuBlockMat = new Material(bg.mobileDiffuse);
		bg.bgLevelsPrefab = Prefab(() => {
			GameObject g = Go("BGBlock");
			g.AddComponent<MeshFilter>();
			// The BGBlock prefab's renderer is given the same material instance the controller
			// holds as menuBlockMat.
			g.AddComponent<MeshRenderer>().sharedMaterial = bg.menuBlockMat;
			return g.transform;
		});
		bg.setManager = setGo.transform; bg.levelManager = levelGo.transform;

		menu.completedMark = completedMark; menu.defaultThumbnail = defaultThumbnail;
		menu.persistentGUIPrefab = PersistentGUIPrefab();
		menu.mainCamera = cam; menu.mainCameraTrans = camGo.transform;
		menu.setManager = setGo; menu.levelManager = levelGo;
		menu.lp_Arrow = arrowsGo; menu.lp_ArrowM = arrows;
		menu.chooserMenu = chooserGo; menu.chooserAnim = chooserAnim;
		// GetChild(0) of SetManager is InputDummy, the first child created above.
		menu.setManagerContent = setGo.transform.GetChild(0);
		menu.menuSetManager = sets;
		// The GUITexture is added only here, when handed to MenuFramework, so the background
		// carries no image component until this point.
		menu.backgroundImg = background.AddComponent<GUITexture>();
		menu.bgLevelsController = bg;
		// This scene has no block logic or game framework, so those arguments are null.
		Supervisor(guiLayer, cam, null, null, sets, levels, arrows);
	}

	static Animator Arrow(GameObject go, LP_Arrow arrows) {
		// The GUI texture starts fully transparent (alpha 0). The returned animator is what
		// LP_Arrow stores as backArrow, lAnim or rAnim.
		go.AddComponent<GUITexture>().color = new Color(1f, 1f, 1f, 0f);
		go.AddComponent<ArrowLogic>().lp_Arrow = arrows;
		return Anim(go, tapCtrl);
	}

	/// <summary>A menu slot: a 2.56 unit square collider with its art and label, scaled down by the manager.</summary>
	static Transform SlotPrefab(string name) {
		// Half of 2.56 is 1.28, so a label at y -1.6 sits 0.32 units below the square's bottom
		// edge.
		return Prefab(() => {
			GameObject g = Go(name);
			g.AddComponent<BoxCollider>().size = new Vector3(2.56f, 2.56f, 0.2f);
			Anim(g, tapCtrl);
			Go("Art", g.transform).AddComponent<SpriteRenderer>();
			GameObject label = Go("Label", g.transform);
			label.transform.localPosition = new Vector3(0f, -1.6f, 0f);
			label.AddComponent<TextMesh>();
			return g.transform;
		});
	}

	/// <summary>
	/// Every dialog is full screen with an Image, a CanvasGroup, AnimEventsUtils and dialogCtrl.
	/// The GameObject is returned through out so the caller can add its own script. This method
	/// does not call Prefab; ExitPrefab and OptionsPrefab are only called inside
	/// PersistentGUIPrefab's builder, where the prefab flag is already set.
	/// </summary>
	static RectTransform Dialog(string name, out GameObject go) {
		go = Ui(name, null, 0f, 0f, 1f, 1f);
		go.AddComponent<Image>();
		go.AddComponent<CanvasGroup>();
		go.AddComponent<AnimEventsUtils>();
		Anim(go, dialogCtrl);
		return (RectTransform)go.transform;
	}

	static RectTransform CreditsPrefab() {
		return Prefab(() => {
			GameObject go;
			RectTransform rt = Dialog("CreditsMenu", out go);
			CreditsMenu credits = go.AddComponent<CreditsMenu>();
			credits.buildVersion = Label("BuildVersion", rt);
			credits.text_box = Label("ThanksBox", rt);
			// The link button's lambda calls OpenURL on this component, which lives on the dialog
			// itself.
			OpenURLUtil url = go.AddComponent<OpenURLUtil>();
			Btn("Link", rt, () => url.OpenURL("https://example.org/block-puzzle"), 0.3f, 0.1f, 0.7f, 0.2f, "LinkText");
			return rt;
		});
	}

	static RectTransform DevMenuPrefab() {
		return Prefab(() => {
			GameObject go;
			RectTransform rt = Dialog("DevMenu", out go);
			DevMenu dev = go.AddComponent<DevMenu>();
			// The choices have their own group, so the warning beside them stays usable.
			Transform choices = Ui("Choices", rt).transform;
			dev.dialogueCG = choices.gameObject.AddComponent<CanvasGroup>();
			// OnButtonHit receives 0 for edit/create, 1 for play dev, 2 for delete and 3 for play
			// built.
			dev.editCreate = Label("EditCreateText", Btn("EditCreate", choices, () => dev.OnButtonHit(0), 0.3f, 0.7f, 0.7f, 0.8f).transform);
			dev.devPlay = Btn("PlayDev", choices, () => dev.OnButtonHit(1), 0.3f, 0.55f, 0.7f, 0.65f);
			dev.devDelete = Btn("Delete", choices, () => dev.OnButtonHit(2), 0.3f, 0.4f, 0.7f, 0.5f);
			dev.builtPlay = Btn("PlayBuilt", choices, () => dev.OnButtonHit(3), 0.3f, 0.25f, 0.7f, 0.35f);
			// Only edit/create and play built start interactable.
			dev.devPlay.interactable = dev.devDelete.interactable = false;
			Label("PlayDevText", dev.devPlay.transform, "Play dev");
			Label("DeleteText", dev.devDelete.transform, "Delete");
			Label("PlayBuiltText", dev.builtPlay.transform, "Play built");
			// The warning is a sibling of Choices rather than a child, so dev.dialogueCG does not
			// reach it. It starts inactive and covers the whole dialog.
			GameObject warning = Ui("Warning", rt, 0f, 0f, 1f, 1f);
			warning.SetActive(false);
			warning.AddComponent<Image>();
			dev.warningDialogue = warning;
			dev.warningText = Label("WarningText", warning.transform);
			dev.yesText = Label("YesText", Btn("WarningYes", warning.transform, () => dev.OnWarningReturn(true), 0.2f, 0.2f, 0.45f, 0.3f).transform);
			dev.noText = Label("NoText", Btn("WarningNo", warning.transform, () => dev.OnWarningReturn(false), 0.55f, 0.2f, 0.8f, 0.3f).transform);
			return rt;
		});
	}

	/// <summary>The persistent GUI: one child (the HUD) while no dialog is open.</summary>
	static GameObject PersistentGUIPrefab() {
		// Only the first call builds. Later calls, including those from later MenuScene builds,
		// return the same object.
		if (persistentGUI != null) return persistentGUI;
		return persistentGUI = Prefab(() => {
			GameObject root = Ui("PersistentGUI", null);
			root.tag = "PersistentGUI";
			root.AddComponent<Canvas>();
			PersistentGUI gui = root.AddComponent<PersistentGUI>();
			root.AddComponent<AnalyticsPlugin>();
			GameObject hud = Ui("HUD", root.transform);
			// The HUD buttons run right to left along the top: exit at x 0.92–0.99, options at
			// 0.84–0.91 and mute at 0.76–0.83.
			Btn("ExitButton", hud.transform, () => gui.OnExitHit(false), 0.92f, 0.9f, 0.99f, 0.99f);
			Btn("OptionsButton", hud.transform, () => gui.OnOptionsHit(), 0.84f, 0.9f, 0.91f, 0.99f);
			GameObject mute = Ui("MuteButton", hud.transform, 0.76f, 0.9f, 0.83f, 0.99f);
			mute.AddComponent<Image>();
			mute.AddComponent<AudioSource>();
			MusicManager music = mute.AddComponent<MusicManager>();
			// The mute button is assembled by hand instead of through Btn, because its listener
			// belongs to the MusicManager on that same object, which has to exist first.
			mute.AddComponent<Button>().onClick.AddListener(music.OnMuteHit);
			// Three tracks of 95, 120 and 80 seconds, plus a 0.1 second tap click.
			music.allMusic = new[] { AudioClip.Create("Morning Walk", 95f), AudioClip.Create("Quiet Lake", 120f), AudioClip.Create("Paper Boats", 80f) };
			music.internalTapClick = AudioClip.Create("tap", 0.1f);
			music.persistentGUICanvas = (RectTransform)hud.transform;
			music.stateMute = Art("mute"); music.stateUnmute = Art("unmute");
			music.musicOverlay = Prefab(() => {
				GameObject overlay = Ui("MusicOverlay", null, 0.02f, 0.9f, 0.4f, 0.98f);
				overlay.AddComponent<AnimEventsUtils>();
				// The overlay's single Show state lasts 4 and, at time 1, calls
				// DestroyItselfImmediately through AnimEventsUtils.
				Anim(overlay, new RuntimeAnimatorController("Show").State("Show", 4f).Event("Show", 1f, "DestroyItselfImmediately"));
				Label("TrackName", overlay.transform);
				return (RectTransform)overlay.transform;
			});
			NotificationCenter notifications = root.AddComponent<NotificationCenter>();
			// Two placeholder rects under the HUD, with zero size because no fractions are given.
			notifications.placeholders = new[] { (RectTransform)Ui("Placeholder0", hud.transform).transform, (RectTransform)Ui("Placeholder1", hud.transform).transform };
			gui.exitGUI = ExitPrefab();
			gui.optionsMenu = OptionsPrefab();
			return root;
		});
	}

	static RectTransform ExitPrefab() {
		GameObject go;
		RectTransform rt = Dialog("ExitGUI", out go);
		ExitGUI exit = go.AddComponent<ExitGUI>();
		// The canvas group is the one Dialog added.
		exit.canvasGroup = go.GetComponent<CanvasGroup>();
		exit.exitGUIText = Label("ExitText", rt);
		exit.yesText = Label("YesText", Btn("Yes", rt, () => exit.OnExitReturn(true), 0.2f, 0.3f, 0.45f, 0.4f).transform);
		exit.noText = Label("NoText", Btn("No", rt, () => exit.OnExitReturn(false), 0.55f, 0.3f, 0.8f, 0.4f).transform);
		return rt;
	}

	static RectTransform OptionsPrefab() {
		GameObject go;
		RectTransform rt = Dialog("OptionsMenu", out go);
		OptionsManager options = go.AddComponent<OptionsManager>();
		AnimEventsUtils close = go.GetComponent<AnimEventsUtils>();
		options.canvasGroup = go.GetComponent<CanvasGroup>();
		Label("OptionsMenuLabel", rt);
		// The toggles are stacked at y 0.8, 0.7, 0.6 and 0.5. Each is 0.08 tall, so adjacent ones
		// leave a 0.02 gap.
		options.highSettingsToggle = Tgl("HighQuality", rt, 0.8f, "HighSettingsLabel");
		options.shadowsToggle = Tgl("Shadows", rt, 0.7f, "ShadowsLabel");
		options.shadowsImg = options.shadowsToggle.GetComponent<Image>();
		options.cloudSaveToggle = Tgl("CloudSave", rt, 0.6f, "CloudSaveLabel");
		options.cloudSaveImg = options.cloudSaveToggle.GetComponent<Image>();
		options.helpEnabled = Tgl("Help", rt, 0.5f, "HelpLabel");
		// Each listener discards the new value and calls its handler with no argument. Both the
		// quality and shadow toggles call OnOptions_QualitySettings.
		options.highSettingsToggle.onValueChanged.AddListener(on => options.OnOptions_QualitySettings());
		options.shadowsToggle.onValueChanged.AddListener(on => options.OnOptions_QualitySettings());
		options.cloudSaveToggle.onValueChanged.AddListener(on => options.OnOptions_CloudSave());
		options.helpEnabled.onValueChanged.AddListener(on => options.OnOptions_HelpEnabled());
		options.loginText = Label("SignInText", Btn("SignIn", rt, options.OnOptions_SignIn, 0.3f, 0.38f, 0.7f, 0.46f).transform);
		options.achievementsButton = Btn("Achievements", rt, options.OnOptions_ShowAchievementsUI, 0.3f, 0.28f, 0.7f, 0.36f, "AchievementsText");
		Btn("ShowTutorial", rt, options.OnOptions_ShowTutorial, 0.3f, 0.18f, 0.7f, 0.26f, "ShowTutorialText");
		// Close uses the AnimEventsUtils that Dialog added, passing true to
		// DestroyItselfBeautifully.
		Btn("Close", rt, () => close.DestroyItselfBeautifully(true), 0.3f, 0.05f, 0.7f, 0.13f, "CloseText");
		options.tutorial1 = TutorialPrefab();
		return rt;
	}

	/// <summary>The tutorial panel: four parts, each prepared and played by animation events.</summary>
	static RectTransform TutorialPrefab() {
		// Built once. The game scene's gf.tutorials and the options menu's tutorial1 both receive
		// this one panel.
		if (tutorialPrefab == null) tutorialPrefab = Prefab(BuildTutorial);
		return (RectTransform)tutorialPrefab.transform;
	}

	static GameObject BuildTutorial() {
		var ctrl = new RuntimeAnimatorController("Part1");
		// Each of Part1 to Part4 lasts 0.5. It calls PreparePart with its number at time 0 and
		// PlayPart with the same number at time 0.5. For example, Part2 calls PreparePart(2), then
		// PlayPart(2).
		for (int part = 1; part <= 4; part++)
			ctrl.State("Part" + part, 0.5f).Event("Part" + part, 0f, "PreparePart", part).Event("Part" + part, 0.5f, "PlayPart", part);
		ctrl.State("Exit", 0.5f).Event("Exit", 1f, "Cleanup");
		// NextState steps Part1→Part2→Part3→Part4→Exit. ExitState jumps to Exit from any state,
		// and Exit calls Cleanup at time 1.
		for (int part = 1; part < 4; part++) ctrl.Trans("Part" + part, "Part" + (part + 1), "NextState");
		ctrl.Trans("Part4", "Exit", "NextState").Trans("*", "Exit", "ExitState");
		GameObject go = Ui("Tutorial", null, 0f, 0f, 1f, 1f);
		go.AddComponent<Image>();
		Anim(go, ctrl);
		AnimEvents tutorial = go.AddComponent<AnimEvents>();
		GameObject panel = Ui("PanelDown", go.transform);
		tutorial.panelDownAnim = Anim(panel, new RuntimeAnimatorController("Idle").State("Idle", 1f, true));
		// Four sprites, matching the four parts in count.
		tutorial.spriteArray = new[] { Art("tutorial_drag"), Art("tutorial_place"), Art("tutorial_turn"), Art("tutorial_flip") };
		tutorial.uiText = new[] { Label("TutorialTitle", panel.transform), Label("TutorialText", panel.transform) };
		tutorial.img = Ui("TutorialImage", panel.transform).AddComponent<Image>();
		tutorial.hintText = Label("TutorialHint", go.transform);
		return go;
	}
}
