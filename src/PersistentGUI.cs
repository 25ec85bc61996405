/*
 * Holds the persistent exit and options buttons. Each press sets the global input lock and adds a
 * prefab as the last child, so it draws on top.
 */
using UnityEngine;

public class PersistentGUI : MonoBehaviour {

	RectTransform rectTrans;
	public RectTransform exitGUI;
	public RectTransform optionsMenu;
	public static int fadeOutHash;

	void Awake ()
	{
		rectTrans = GetComponent<RectTransform> ();
		fadeOutHash = Animator.StringToHash ("FadeOut");
	}

	public void OnExitHit (bool displayConfirmation = false)
	{
		if (InputSupervisor_v2.globalLock)
			return;

		InputSupervisor_v2.globalLock = true;
		MusicManager.PlayTap ();

		// In the menu scene, or when a confirmation is asked for, an exit dialog appears; from a
		// game level the scene fades straight back to the menu.
		if (displayConfirmation || ScreenFader.loadLevelTarget == ScreenFader.Scene.MenuScene) {
			RectTransform rtt = Instantiate (exitGUI) as RectTransform;
			rtt.SetParent (rectTrans, false);
			rtt.SetAsLastSibling ();
		} else if (ScreenFader.loadLevelTarget == ScreenFader.Scene.GameLevelScene) {
			ScreenFader.NotifyBlockLogic ();
			ScreenFader.instance.EndSceneTrigger (ScreenFader.Scene.MenuScene);
		}
	}

	void Update ()
	{
		// Escape acts only when no dialog has been added, that is, while there is a single child.
		if (Input.GetKeyDown(KeyCode.Escape) && rectTrans.childCount == 1) {
			OnExitHit(true);
		}
	}

	public void OnOptionsHit ()
	{
		if (InputSupervisor_v2.globalLock)
			return;

		InputSupervisor_v2.globalLock = true;
		RectTransform rtt = Instantiate (optionsMenu) as RectTransform;
		rtt.SetParent (rectTrans, false);
		rtt.SetAsLastSibling ();
		MusicManager.PlayTap ();
	}

}
