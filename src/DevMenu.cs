/*
 * Developer menu for the level in GameFramework.lastSet and lastLevel: it offers editing, playing
 * or deleting the copy under persistentDataPath/DEV and playing the built copy from Resources.
 * Without both values it closes itself at once and releases the global input lock.
 */
using UnityEngine;
using UnityEngine.UI;
using System.IO;

public class DevMenu : MonoBehaviour {

	public CanvasGroup dialogueCG;
	public GameObject warningDialogue;
	public Text editCreate, warningText, yesText, noText;
	public Button devPlay, devDelete, builtPlay;
	private AnimEventsUtils animEventsUtils;

	void Awake() {
		animEventsUtils = GetComponent<AnimEventsUtils>();
		yesText.text = MetadataDB.LANG.YES;
		noText.text = MetadataDB.LANG.NO;

		if(GameFramework.lastSet.HasValue && GameFramework.lastLevel.HasValue) {
			if(File.Exists(Application.persistentDataPath + "/DEV/" + GameFramework.lastSet.Value + "/" + GameFramework.lastLevel.Value + ".json")) {
				// Play and delete are turned on here, and only when the dev JSON file exists.
				devPlay.interactable = devDelete.interactable = true;
				editCreate.text = "Edit";
			} else {
				editCreate.text = "Create";
			}

			TextAsset additionalCheck = Resources.Load<TextAsset> ("LevelData/" + GameFramework.lastSet.Value + "/" + GameFramework.lastLevel.Value);
			builtPlay.interactable = additionalCheck != null;

		} else {
			Debug.LogError("Incomplete data - lastSet or lastLevel is null. DevMenu failed to open.");
			animEventsUtils.DestoryItself(false, true);
			InputSupervisor_v2.globalLock = false;
		}
	}

	void Update() {
		if(Input.GetKeyDown(KeyCode.Escape))
			animEventsUtils.DestoryItself(true, true);
	}
	
	public void OnButtonHit(int optionId) {

		// Option 0 opens the editor, 1 plays the dev copy, 3 plays the built copy and 2 asks to
		// delete; only 3 uses the default location.
		if(optionId != 2 /*delete*/) {
			if(optionId == 0) {
				GameFramework.currentMode = GameFramework.ModeType.DevEditor;
			} else if (optionId == 1 || optionId == 3) {
				GameFramework.currentMode = GameFramework.ModeType.SinglePlayer;
			}
	        if (optionId == 3) {
	            GameFramework.levelLocation = GameFramework.LevelLocation.Default;
            } else {
                GameFramework.levelLocation = GameFramework.LevelLocation.Dev;
            }

                ScreenFader.instance.EndSceneTrigger(ScreenFader.Scene.GameLevelScene);
		} else {
			// lastLevel is shown plus one, so index 0 reads as level no. 1.
			warningText.text = "You are about to delete dev level no. " + (GameFramework.lastLevel.Value + 1)  + ".\nAre you sure?";
			warningDialogue.SetActive(true);
		}

		// Disabling the dialogue group blocks further taps while the scene fades or the warning is
		// shown.
		dialogueCG.interactable = false;
	}
	
	public void OnWarningReturn(bool status) {
		if(status) {
			string path = Application.persistentDataPath + "/DEV/" + GameFramework.lastSet.Value;

			// A missing set folder is ignored; File.Delete does not throw for a missing file on
			// its own.
			try {
				File.Delete(path + "/" + GameFramework.lastLevel.Value + ".json");
				File.Delete(path + "/" + GameFramework.lastLevel.Value + ".png");
			} catch(DirectoryNotFoundException) {}

			animEventsUtils.DestoryItself(true, true);

			GameObject levelManager = GameObject.Find("LevelManager");
			if(levelManager) {
				// Toggling the level manager off and on re-runs its disable and enable callbacks.
				levelManager.SetActive(false);
				levelManager.SetActive(true);
			}
		} else {
			warningDialogue.SetActive(false);
			dialogueCG.interactable = true;
		}
	}
	
}
