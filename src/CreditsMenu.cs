/*
 * Fills the credits panel with the build version and localized thanks text, and closes it with its
 * animation on Escape.
 */
using UnityEngine;
using UnityEngine.UI;

public class CreditsMenu : MonoBehaviour {

	public Text buildVersion;
	public Text text_box;
	private AnimEventsUtils animEventsUtils;

	void Awake() {
		animEventsUtils = GetComponent<AnimEventsUtils>();
		buildVersion.text = string.Format("Build Version: <i>{0}</i>\nGoogle Play Distribution", MetadataDB.gameVersion);
		text_box.text = MetadataDB.LANG.THANKS_BOX;
	}

	void Update() {
		if(Input.GetKeyDown(KeyCode.Escape))
			animEventsUtils.DestoryItself(true, true);
	}
}
