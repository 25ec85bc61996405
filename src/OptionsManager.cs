/*
 * Runs the options menu. Awake copies the quality level, help and cloud-save flags and sign-in
 * state into the toggles, and fills in each label's text by the child's name. readOnly stays true
 * until Start, so toggle callbacks fired while Awake sets isOn are ignored. Quality level 0 is
 * low, 1 is high without shadows and 2 is high with shadows. FixedUpdate checks sign-in state
 * every waitingPeriod seconds of real time and refreshes the login text and achievements button
 * when it changes.
 */
using UnityEngine;
using UnityEngine.UI;

public class OptionsManager : MonoBehaviour {

	public const float waitingPeriod = 1.5f;

	bool readOnly;
	int lastQualitySettings;
	public CanvasGroup canvasGroup;
	public Toggle highSettingsToggle;
	public Toggle shadowsToggle;
	public Toggle cloudSaveToggle;
	public Toggle helpEnabled;
	public Image shadowsImg;
	public Image cloudSaveImg;
	public Text loginText;
	public Button achievementsButton;
	public RectTransform tutorial1;

	float nextActionTime = 0f;
	AnimEventsUtils animEventsUtils;
	bool lastAuthState;

	void Awake ()
	{
		readOnly = true;
		animEventsUtils = GetComponent<AnimEventsUtils> ();
		MetadataDB.GenericAdController (false, false);
		lastQualitySettings = QualitySettings.GetQualityLevel ();
		// Any level above 0 counts as high quality, and only then can shadows be chosen. Only
		// level 2 turns the shadows toggle on.
		bool status = lastQualitySettings > 0;
		highSettingsToggle.isOn = status;
		
		shadowsToggle.interactable = status;
		if (status) {
			shadowsImg.color = MetadataDB.defaultColor;
		} else {
			shadowsImg.color = MetadataDB.deactivatedColor;
		}
		shadowsToggle.isOn = lastQualitySettings == 2;

		// The toggle shows the inverse of the stored helpHidden flag.
		helpEnabled.isOn = !MetadataDB.helpHidden;
		cloudSaveToggle.isOn = MetadataDB.useCloudSave;

		lastAuthState = Social.localUser.authenticated;
		UpdateAuthUI ();

		// Inactive children are included, so hidden labels get their text too; names not listed
		// keep their current text.
		Text[] childrenTexts = GetComponent<RectTransform>().GetComponentsInChildren<Text>(true);

		for (int i=0; i<childrenTexts.Length; i++) {
			switch (childrenTexts[i].name) {
				case "OptionsMenuLabel":
					childrenTexts[i].text = MetadataDB.LANG.OPTMENU;
					break;
				case "HighSettingsLabel":
					childrenTexts[i].text = MetadataDB.LANG.HIGH_QUALITY;
					break;
				case "ShadowsLabel":
					childrenTexts[i].text = MetadataDB.LANG.SHADOWS;
					break;
				case "CloseText":
					childrenTexts[i].text = MetadataDB.LANG.CLOSE;
					break;
				case "CloudSaveLabel":
					childrenTexts[i].text = MetadataDB.LANG.CLOUDSAVE;
					break;
				case "AchievementsText":
					childrenTexts[i].text = MetadataDB.LANG.SHOW_ACH;
					break;
				case "ShowTutorialText":
					childrenTexts[i].text = MetadataDB.LANG.SHOW_TUTORIAL;
					break;
				case "HelpLabel":
					childrenTexts[i].text = MetadataDB.LANG.SHOW_HELP_MSGS;
					break;
				default:
					break;
			}
		}
	}

	void Start ()
	{
		readOnly = false;
		// The first sign-in check happens waitingPeriod seconds after Start; realtimeSinceStartup
		// ignores Time.timeScale.
		nextActionTime = Time.realtimeSinceStartup + waitingPeriod;
	}

	void Update ()
	{
		// Escape closes the menu only while the canvas group is interactable, so not while a
		// sign-in is pending or after the tutorial opens.
		if (Input.GetKeyDown(KeyCode.Escape) && canvasGroup.interactable) {
			animEventsUtils.DestoryItself(true, true);
		}
	}

	void FixedUpdate ()
	{
		// to avoid makin a proper android overlay I will just make constant 
		// queries to evaluate the gpgs auth state
		if (Time.realtimeSinceStartup > nextActionTime) {
			bool actualAuthState = Social.localUser.authenticated;

			if (actualAuthState != lastAuthState) {
				// The two states differ, so XOR with true flips lastAuthState to match
				// actualAuthState.
				lastAuthState ^= true;
				UpdateAuthUI ();
			}

			nextActionTime = Time.realtimeSinceStartup + waitingPeriod;
		}
	}

	void UpdateAuthUI ()
	{
		loginText.text = lastAuthState? MetadataDB.LANG.SIGN_OUT : MetadataDB.LANG.SIGN_IN;
		achievementsButton.interactable = lastAuthState;

		// Re-enables the menu that OnOptions_SignIn disabled while it waits.
		canvasGroup.interactable = true;
	}

	public void OnOptions_QualitySettings ()
	{
		if (readOnly) return;

		bool HighQualitySettings = highSettingsToggle.isOn;
		bool ShadowSettings = shadowsToggle.isOn;

		// Acts only when the toggle pair maps to a level other than the current one. For example,
		// high on and shadows off while level 2 is stored selects level 1.
		if ((HighQualitySettings && ShadowSettings && lastQualitySettings != 2) || (HighQualitySettings && !ShadowSettings && lastQualitySettings != 1) || (!HighQualitySettings && lastQualitySettings != 0)) {
			if (HighQualitySettings && ShadowSettings) {
				QualitySettings.SetQualityLevel (2, false);
				lastQualitySettings = 2;
			} else if (HighQualitySettings && !ShadowSettings) {
				QualitySettings.SetQualityLevel (1, false);
				lastQualitySettings = 1;
			} else {
				QualitySettings.SetQualityLevel (0, false);
				lastQualitySettings = 0;
			}
			
			bool status = lastQualitySettings > 0;
			shadowsToggle.interactable = status;
			if (status) {
				shadowsImg.color = MetadataDB.defaultColor;
			} else {
				// Dropping to low clears the shadows toggle, so a later switch back to high starts
				// at level 1.
				shadowsToggle.isOn = false;
				shadowsImg.color = MetadataDB.deactivatedColor;
			}

			MusicManager.PlayTap ();
		}
	}

	public void OnOptions_ShowTutorial ()
	{
		canvasGroup.interactable = false;
		// PersistentGUI ignores exit and options presses while this lock is set.
		InputSupervisor_v2.globalLock = true;
		
		RectTransform rtt = Instantiate (tutorial1) as RectTransform;
		rtt.SetParent (GetComponent<RectTransform> ().parent, false);
		rtt.SetAsLastSibling ();
		
		MusicManager.PlayTap ();
		animEventsUtils.DestroyItselfBeautifully (false);
	}

	public void OnOptions_HelpEnabled ()
	{
		if (readOnly) return;

		MetadataDB.helpHidden = !helpEnabled.isOn;
		// Stored as 1 or 0 under MetadataDB.helpHiddenName.
		PlayerPrefs.SetInt(MetadataDB.helpHiddenName, System.Convert.ToInt32(MetadataDB.helpHidden));
		PlayerPrefs.Save ();
		MusicManager.PlayTap ();
	}

	public void CallbackListener (bool success)
	{
		// On failure the UI is restored here; on success the FixedUpdate check picks up the new
		// state. The handler unsubscribes itself after one call.
		if (!success) {
			UpdateAuthUI ();
		}
		MetadataDB.GPGSOps.Finished -= CallbackListener;
	}

	public void OnOptions_SignIn ()
	{
		MusicManager.PlayTap ();
		loginText.text = MetadataDB.LANG.PLEASE_WAIT;
		canvasGroup.interactable = false;
		
		if (!lastAuthState) {
			MetadataDB.GPGSOps.Finished += CallbackListener;
			MetadataDB.GPGSOps.SignIn ();

		} else {
			// Sign-out has no callback, so the menu stays disabled until the next check sees that
			// the user is no longer authenticated.
			MetadataDB.GPGSOps.SignOut ();
		}

	}

	public void OnOptions_ShowAchievementsUI ()
	{
		MusicManager.PlayTap ();

		if (Social.localUser.authenticated) {
			Social.ShowAchievementsUI ();
		}
	}

	public void OnOptions_CloudSave ()
	{
		if (readOnly) return;

		MetadataDB.useCloudSave = cloudSaveToggle.isOn;
		PlayerPrefs.SetInt("cloudsave", System.Convert.ToInt32(MetadataDB.useCloudSave));
		PlayerPrefs.Save ();
		if (Social.localUser.authenticated) {
			// While signed in, changing this setting runs the after-authentication operations
			// again right away.
			MetadataDB.GPGSOps.AfterAuthOps ();
		}
		MusicManager.PlayTap ();
	}
}
