using UnityEngine;
using System;

/// <summary>
/// Routes the first touch of each frame to the block, menu or arrow handler whose tag it hit;
/// nothing is routed while globalLock is set.
/// </summary>
public class InputSupervisor_v2 : MonoBehaviour {

	//all needed objects that supervisor will control
	public GUILayer guiLayer;
	public BlockLogic blockLogic;
	public GameFramework gameFramework;
	public MenuSetManager setManager;
	public MenuLevelManager levelManager;
	public LP_Arrow lp_Arrow;
	private string hitResult = null;
	//gui event system
	private UnityEngine.EventSystems.EventSystem currentES;
	public Camera mainCamera;
	/// <summary>
	/// Set by dialogs and sign-in to block all touch routing; Awake clears it so a lock left by the
	/// previous scene does not carry over.
	/// </summary>
	public static bool globalLock;

	void Awake() {
		globalLock = false;
	}
	
	// Use this for initialization
	void Start () {
		//get gui event system
		currentES = UnityEngine.EventSystems.EventSystem.current;
	}

	bool HitChecker(Touch touch) {
		GUIElement hitResult_temp = guiLayer.HitTest( touch.position );
		if( hitResult_temp != null ) {
			hitResult = hitResult_temp.tag;
			return true;
		}
		return false;
	}

	bool ColliderChecker(Touch touch) {
		Ray ray = mainCamera.ScreenPointToRay(touch.position);
		RaycastHit hit;
		
		// Layer 11 is masked out, and only colliders within 30 units of the camera count.
		if (Physics.Raycast (ray, out hit, 30, ~(1 << 11))) {
			hitResult = hit.collider.tag;
			return true;
		}
		return false;
	}
	
	void Update () {

		//GC handler
		if(Time.frameCount % 30 == 0) {
			GC.Collect();
		}

		//only center on touchbegan
		if( Input.touchCount > 0 && !globalLock ) {
		
			Touch touch = Input.GetTouch(0);				
			if (touch.phase == TouchPhase.Began) {
				// Touches over uGUI elements belong to the event system and are not routed here.
				if(!currentES.IsPointerOverGameObject(touch.fingerId)) {
					//GUI has precedence and is checked first
					if (HitChecker(touch) || ColliderChecker(touch)) {
						switch (hitResult) {
						//regular game block hit
						case "BlockLogic":
							blockLogic.allowInput = true;
							blockLogic.OnTouchBegan(touch);
							break;
						//for hammering air like a madman
						case "MapGround":
							blockLogic.allowInput = true;
							blockLogic.OnTouchBegan(touch);
							break;
						//main menu
						case "SetManager":
							setManager.allowInput = true;
							setManager.OnTouchBegan(touch);
							break;
						case "LevelManager":
							levelManager.allowInput = true;
							levelManager.OnTouchBegan(touch);
							break;
						case "LP_Arrow":
							lp_Arrow.OnTouchBegan(touch);
							break;
						default:
							Debug.LogWarning("Unknown collider ID:" + hitResult);
							break;
						}
					}

					// Cleared so a tag from this touch is never reused by a later one.
					hitResult = null;
				}
			}
		}
	}
}
