using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;
using System.Collections;

//This class is responsible for black fade in and fade out between whole scenes transitions
//It is also responsible for level warmup (text: Level, Quote, Author)
public class ScreenFader : MonoBehaviour, IPointerClickHandler {
	private Animator anim;

	public enum Scene {
		LoadingScene,
		OpeningScene,
		MenuScene,
		GameLevelScene
	}

	public static Scene loadLevelTarget;

	public const float standardPercentage = 0.93f;

	public static ScreenFader instance;
	public static GameObject screenFaderObj;

	public GameFramework gameFramework;

	public Text levelText, authorText, quotationText, hintText;

	static int startTypeHash, quotationEndHash, normalStartHash, continueHash;
	public static int fadeOutLayerHash;

	void Awake () {
		//set Animator's int parameters' name hashes
		//or change() method parameters would have 2 useless hashings
		if (startTypeHash == 0) {
			startTypeHash = Animator.StringToHash("StartType");
			fadeOutLayerHash = Animator.StringToHash("Base Layer.FadeOut");
			quotationEndHash = Animator.StringToHash("Base Layer.QuotationEnd");
			normalStartHash = Animator.StringToHash("Base Layer.NormalStart");
			continueHash = Animator.StringToHash("Continue");
		}

		screenFaderObj = gameObject;

		anim = GetComponent<Animator> ();
		instance = this;
	}

	IEnumerator Start () {
		// Input stays locked until the fade-in finishes; a level with tutorial warmup keeps it
		// locked after.
		InputSupervisor_v2.globalLock = true;
		int stateToLookFor;
		float percentage;

		//change() func controls which state will be triggered (to play specific animation type)
		//NOTE: GameLevelScene is checked separately
		if (loadLevelTarget == Scene.GameLevelScene && GameFramework.currentMode == GameFramework.ModeType.SinglePlayer) {
			//Load quotation text if possible
			try {
				// Any missing set, level or quote is ignored and the text fields keep their
				// current content.
				QuoteModel quoteModel = MetadataDB.Sets[(int) GameFramework.lastSet].quotations[(int) GameFramework.lastLevel];
				quotationText.text = String.Format ("\"{0}\"", quoteModel.quote);
				authorText.text = "― " + quoteModel.author;
			} catch {}

			// lastLevel is zero-based, so it is shown plus one.
			levelText.text = String.Format("{0} {1}", MetadataDB.LANG.LEVEL, (int) GameFramework.lastLevel + 1);
			hintText.text = MetadataDB.LANG.TAP_ANYWHERE;

			anim.SetInteger (startTypeHash, 1);
			stateToLookFor = quotationEndHash;
			percentage = 0.98f;
		} else {
			stateToLookFor = normalStartHash;
			percentage = standardPercentage;
		}

		while (true) {
			AnimatorStateInfo stateInfo = anim.GetCurrentAnimatorStateInfo(0);
			// Waits until the target state passes a set share of its loop; quote intros wait until
			// 98%.
			if (stateInfo.nameHash == stateToLookFor && Mathf.Repeat (stateInfo.normalizedTime, 1.0f) > percentage)
			{
				break;
			}
			yield return new WaitForEndOfFrame ();
		}

		bool lockHold = false;
		if (loadLevelTarget == Scene.MenuScene) {
			MetadataDB.GenericAdController(true, true);
		} else if (loadLevelTarget == Scene.GameLevelScene) {
			//Warm up controller, spawn tutorial messages
			lockHold = gameFramework.SpawnTutorialMessages ();
			//Controls ad display for specified level
			if (GameFramework.allowAds && !lockHold) {
				MetadataDB.GenericAdController(true, true);
			}
		}

		//Releases input lock
		//If we are in a 'warmup' state, this lock should be released after the end of warmup state
		if (!lockHold) {
			InputSupervisor_v2.globalLock = false;
		}

		// The fader switches itself off after fading in; EndSceneTrigger turns it back on.
		screenFaderObj.SetActive (false);
	}

	void OnDestroy () {
		instance = null;
		screenFaderObj = null;
	}

	public IEnumerator EndScene () {
		//Hide ads
		MetadataDB.GenericAdController (false, false);

		anim.SetInteger (startTypeHash, 2);
		
		while (true) {
			AnimatorStateInfo stateInfo = anim.GetCurrentAnimatorStateInfo(0);
			// Returns once the fade-out nearly completes, before the scene switch.
			if (stateInfo.nameHash == fadeOutLayerHash && Mathf.Repeat (stateInfo.normalizedTime, 1.0f) > standardPercentage) {
				break;
			}
			yield return new WaitForEndOfFrame ();
		}
	}

	public void InstantEndScene (Scene loadLvl) {
		if (loadLvl != Scene.LoadingScene) {
			loadLevelTarget = loadLvl;
			// Every scene change goes through the loading scene; asking for LoadingScene itself
			// quits the game instead.
			Application.LoadLevel ((int) Scene.LoadingScene);
		} else {
			Application.Quit();
		}
	}

	public void EndSceneTrigger (Scene loadLvl) {
		screenFaderObj.SetActive(true);
		StartCoroutine (EndSceneTriggerInternal (loadLvl));
	}
	
	private IEnumerator EndSceneTriggerInternal (Scene loadLvl) {
		// Lock input first so no touches start during the fade-out.
		InputSupervisor_v2.globalLock = true;
		yield return StartCoroutine(EndScene());
		InstantEndScene(loadLvl);
	}

	/// <summary>
	/// Notifies the BlockLogic to cache new level state by calling method inside it
	/// </summary>
	public static void NotifyBlockLogic () {
		if (loadLevelTarget == ScreenFader.Scene.GameLevelScene && GameFramework.currentMode == GameFramework.ModeType.SinglePlayer) {
			GameObject bl = GameObject.Find("BlockLogic");
			if (bl) {
				bl.GetComponent<BlockLogic>().DumpCurrentBlockCache();
			}
		}
	}

	/// <summary>
	/// A tap anywhere moves the quote intro forward.
	/// </summary>
	public void OnPointerClick (PointerEventData pointerEventData) {
		anim.SetTrigger (continueHash);
	}

}
