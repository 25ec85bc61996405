/*
 * Controls the shared paging arrows for the set and level menus. Update binds manager to the menu
 * matching MenuFramework.activeScreen and eases that menu's inputDummy toward destX; Move changes
 * currentPage within 0 to pages and sets the new destX; OnTouchBegan routes GUI hits on Left,
 * Right and BackArrow. ArrowLogic reads manager and alphaDest from here to fade the arrows.
 */
using UnityEngine;

public class LP_Arrow : MonoBehaviour {

	public GUILayer guiLayer;
	public Animator backArrow;
	public Animator lAnim, rAnim;
	public MenuManagers setManager, levelManager, manager;
	public MenuFramework menuFramework;
	/// <summary>
	/// When set, ArrowLogic lerps each arrow's alpha toward this value instead of its automatic
	/// fading.
	/// </summary>
	public float? alphaDest;
	private Transform cachedTransform;
	public enum DirectionType {left, right};
	private MenuFramework.ManagerType lastActiveScreen;
	private static int guiTapHash;
	
	// Use this for initialization
	void Start () {
		cachedTransform = this.transform;
		
		if(guiTapHash == 0)
			guiTapHash = Animator.StringToHash("GUI_Tap");
	}
	
	void OnEnable() {
		//As LP_Arrow is "global" script, we don't want it obscured by any dialogue
		//and since only enabled GameObjects get listed on GUILayer - this is my solution
		if(backArrow != null)
			backArrow.gameObject.SetActive(true);
	}
	
	void OnDisable() {
		if(backArrow != null)
			backArrow.gameObject.SetActive(false);
	}
	
	void Update () {
	
		if(manager == null || lastActiveScreen != MenuFramework.activeScreen) {
			Vector3 newPos = cachedTransform.position;
			if(MenuFramework.activeScreen == MenuFramework.ManagerType.setManager) {
				manager = setManager;
				newPos.y = 0.35f;
			} else if (MenuFramework.activeScreen == MenuFramework.ManagerType.levelManager) {
				manager = levelManager;
				newPos.y = 0.5f;
			}
			lastActiveScreen = MenuFramework.activeScreen;
			cachedTransform.position = newPos;
		} else if(manager.isMoving) {
			
			Vector3 currentInputPos = manager.inputDummy.position;
			
			// Lerp only approaches destX, so within 0.01 the position snaps to it and isMoving is
			// cleared.
			if (Mathf.Abs(currentInputPos.x-manager.destX) < 0.01f) {
				currentInputPos.x = manager.destX;
				manager.isMoving = false;
			} else {
				currentInputPos.x = Mathf.Lerp (currentInputPos.x, manager.destX, 3.0f * Time.smoothDeltaTime);
			}
			
			manager.inputDummy.position = currentInputPos;
		}
	}
	
	public void OnTouchBegan (Touch touch) {
		
		GUIElement hitLpArrow = guiLayer.HitTest( touch.position );
		if(hitLpArrow != null) {
			if(hitLpArrow.name == "Left") {
				Move (DirectionType.left);
			} else if (hitLpArrow.name == "Right") {
				Move (DirectionType.right);
			} else if (hitLpArrow.name == "BackArrow") {
				backArrow.SetTrigger(guiTapHash);
				manager.BackArrowAction();
			}
			MusicManager.PlayTap();
		}
	}
	
	public void Move(DirectionType direction) {
		if(direction == DirectionType.left && manager.currentPage-1 >=0) {
			lAnim.SetTrigger(guiTapHash);
			manager.currentPage--;
		} else if (direction == DirectionType.right && manager.currentPage+1 <= manager.pages) {
			rAnim.SetTrigger(guiTapHash);
			manager.currentPage++;
		}
		
		// Each page sits _100 further left: with originTransform.x 0, _100 of 10 and page 2, destX
		// is -20. The notify and move run even when the page did not change.
		manager.PageChangeNotify();
		manager.destX = manager.originTransform.x - manager._100*manager.currentPage;
		manager.isMoving = true;
	}
	
}
