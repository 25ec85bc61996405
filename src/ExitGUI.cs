using UnityEngine;
using UnityEngine.UI;

public class ExitGUI : MonoBehaviour {


	private AnimEventsUtils animEventsUtils;

	//GUI
	public Text exitGUIText;
	public Text yesText;
	public Text noText;
	public CanvasGroup canvasGroup;

	/// <summary>
	/// The scene to go to if accepted
	/// </summary>
	private ScreenFader.Scene target;

	// Use this for initialization
	void Awake ()
	{
		// If neither scene matches, target keeps its default value and the prompt text is left
		// unchanged.
		if (ScreenFader.loadLevelTarget == ScreenFader.Scene.GameLevelScene) {
			target = ScreenFader.Scene.MenuScene;
			exitGUIText.text = MetadataDB.LANG.DO_YOU_GO_BACK_MENU;
		}
		else if (ScreenFader.loadLevelTarget == ScreenFader.Scene.MenuScene) {
			target = ScreenFader.Scene.LoadingScene;
			exitGUIText.text = MetadataDB.LANG.DO_YOU_EXIT_GAME;
		}

		yesText.text = MetadataDB.LANG.YES;
		noText.text = MetadataDB.LANG.NO;

		animEventsUtils = GetComponent<AnimEventsUtils> ();
		MetadataDB.GenericAdController (false, false);
	}

	/// <summary>
	/// Handles the answer to the exit dialog.
	/// </summary>
	/// <param name="status">If set to <c>true</c> the exit was accepted.</param>
	public void OnExitReturn(bool status)
	{
		// Blocks further clicks at once so Yes cannot trigger the scene transition twice while the
		// dialog animates away.
		canvasGroup.interactable = false;

		if (status) {
			ScreenFader.NotifyBlockLogic ();
			ScreenFader.instance.EndSceneTrigger (target);
		}
	

		// Passing !status means the second flag is set only on No or the back key, so a dismissal
		// without a scene change can be handled differently from an accepted exit.
		animEventsUtils.DestoryItself (true, !status);
	}
	
	// Update is called once per frame
	void Update ()
	{
		// The Android back key arrives as Escape and counts as No.
		if(Input.GetKeyDown(KeyCode.Escape))
		{
			OnExitReturn(false);
		}

	}
}
