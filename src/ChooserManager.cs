/*
 * Drives the start chooser: single-player, an online entry that only posts a notification, credits
 * and a sign-in toggle. Start waits for MetadataDB.autologinDone and may slide in a login prompt
 * that hides itself after five seconds, while FixedUpdate polls the platform user's authenticated
 * flag every 1.5 real seconds and rewrites the login text when it changes. Sign-in locks global
 * input until the GPGSOps Finished event reaches CallbackListener.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class ChooserManager : MonoBehaviour {

	const string hideLoginNotificationName = "HideLoginNotificationCoroutine";
	const string startName = "Start";
	public MenuFramework menuFramework;
	public Text singleplayerText, onlineText, loginText;
	public Button loginButton;
	private RectTransform rectTrans;
	public RectTransform creditsMenu;
	public Animator loginAnimator;
	/// <summary>
	/// Hash of the Animator parameter Show, shared by all instances and computed once.
	/// </summary>
	private static int showHash;
	private float nextActionTime;
	private bool lastAuthState;

	void Awake () {
		rectTrans = GetComponent<RectTransform>();
		singleplayerText.text = MetadataDB.LANG.SINGLEPLAYER;
		onlineText.text = MetadataDB.LANG.ONLINEMODE;

		if(showHash == 0)
			showHash = Animator.StringToHash("Show");

		lastAuthState = UnityEngine.Social.localUser.authenticated;
		UpdateAuthUI();
	}

	IEnumerator Start() {
		nextActionTime = Time.realtimeSinceStartup + 1.5f;

		while(!MetadataDB.autologinDone) {
			yield return new WaitForEndOfFrame();
		}

		if(!MetadataDB.helpHidden && !UnityEngine.Social.localUser.authenticated) {
			// Integer Random.Range(1, 5) yields 1 to 4, so the prompt appears on one start in
			// four, or always when no saved profile key exists.
			if(UnityEngine.Random.Range (1, 5) == 1 || !PlayerPrefs.HasKey(MetadataDB.saveProfileName)) {
				yield return new WaitForSeconds(1f);
				loginAnimator.SetBool(showHash, true);
				HideLoginNotification ();
			}
		}
	}

	IEnumerator HideLoginNotificationCoroutine() {
		yield return new WaitForSeconds(5f);
		loginAnimator.SetBool(showHash, false);
	}

	void HideLoginNotification() {
		// Restarting by name resets the five-second timer instead of stacking hide coroutines.
		StopCoroutine(hideLoginNotificationName);
		StartCoroutine(hideLoginNotificationName);
	}

	void FixedUpdate() {
		if(Time.realtimeSinceStartup > nextActionTime) {
			if(UnityEngine.Social.localUser.authenticated != lastAuthState) {
				lastAuthState = !lastAuthState;
				UpdateAuthUI();
			}
			nextActionTime = Time.realtimeSinceStartup + 1.5f;
		}
	}

	void UpdateAuthUI() {
		if(lastAuthState) {
			loginText.text = string.Format("{0}, <b>{1}</b>.\n{2}.", MetadataDB.LANG.HELLO, UnityEngine.Social.localUser.userName, MetadataDB.LANG.TAP_TO_SIGN_OUT);
		} else {
			loginText.text = MetadataDB.LANG.SIGN_IN_PLEASE;
		}
		// Re-enables the button that a sign-in or sign-out tap disabled.
		loginButton.interactable = true;
	}

	public void CallbackListener(bool success) {

		HideLoginNotification();

		// On success the text is left as is; the polling in FixedUpdate rewrites it once the
		// authenticated flag changes.
		if(!success) {
			UpdateAuthUI();
		} 

		InputSupervisor_v2.globalLock = false;
		// Unsubscribing makes the handler run once per sign-in request.
		MetadataDB.GPGSOps.Finished -= CallbackListener;
	}

	public void OnTouchBegan (int buttonId) {

		if(InputSupervisor_v2.globalLock)
			return;

		MusicManager.PlayTap();
		switch(buttonId) {
		case 0:
			loginAnimator.SetBool(showHash, false);
			StopCoroutine(startName);
			StopCoroutine(hideLoginNotificationName);
			StartCoroutine(menuFramework.SetActiveScreen(MenuFramework.ManagerType.setManager, false, false));
			break;
		case 1:
				NotificationCenter.instance.CreateNew(NotificationCenter.Severity.High, NotificationCenter.Style.Default, NotificationCenter.Length.Long, MetadataDB.LANG.ONLINE_MODE_SOON);
			break;
		case 2:
			MetadataDB.GenericAdController(false, false);
			InputSupervisor_v2.globalLock = true;
			RectTransform newItemT = Instantiate(creditsMenu) as RectTransform;
			newItemT.SetParent(rectTrans, false);
			newItemT.SetAsLastSibling();
			break;
		case 3:
			// A first tap only reveals the prompt; a tap while it is shown signs in or out.
			if(loginAnimator.GetBool(showHash)) {
				loginText.text = MetadataDB.LANG.PLEASE_WAIT;
				loginButton.interactable = false;
				if(!lastAuthState) {
						InputSupervisor_v2.globalLock = true;
						StopCoroutine(hideLoginNotificationName);

						MetadataDB.GPGSOps.Finished += CallbackListener;
						MetadataDB.GPGSOps.SignIn();

				} else {
					MetadataDB.GPGSOps.SignOut();
				}
			} else {
				loginAnimator.SetBool(showHash, true);
				HideLoginNotification();
			}
			break;
		default:
			break;
		}

	}

}
