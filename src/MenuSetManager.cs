using UnityEngine;
using System;

public class MenuSetManager : MenuManagers {

	public bool allowInput;

	public Sprite setPlaceholder;
	public Sprite[] setsArt;

	public LP_Arrow lp_Arrow;

	public Transform fakeCameraPrefab;
	public Transform imageButtonPrefab;

	public Transform slideArea;
	public MenuFramework menuFramework;

	public Camera mainCamera;

	private Transform cachedTransform;

	float cameraZ;

	public int itemsPerPage;

	float lastTime;

	float lastPosition;

	static int sdTapHash;

	public override Transform inputDummy { get; set; }

	public override float _100 { get; set; }

	public override int pages { get; set; }

	public override int currentPage { get; set; }

	public override Vector3 originTransform { get; set; }

	public override bool isMoving { get; set; }

	public override float destX { get; set; }

	void Awake () {
		cachedTransform = transform;
		// Scaling the prefab asset itself, so every clone made below inherits the 0.4 scale.
		imageButtonPrefab.localScale = new Vector3(0.4f, 0.4f, 1.0f);
		inputDummy = cachedTransform.GetChild(0);

		// Animator hashes are static and computed once; zero marks "not yet hashed".
		if (sdTapHash == 0) {
			sdTapHash = Animator.StringToHash("SD_Tap");
		}

		//Calculating camera and needed values to successfully position menu slots and blocks
		Vector3 fakeCamPos = cachedTransform.position;
		// The throwaway camera sits 3 units in front of the menu so viewport maths match the menu
		// plane; it is destroyed once the layout is measured.
		fakeCamPos.z -= 3.0f;
		Transform fakeCamera = Instantiate(fakeCameraPrefab, fakeCamPos, Quaternion.identity) as Transform;

		cameraZ = Math.Abs(fakeCamera.position.z - cachedTransform.position.z);

		Bounds prefabBounds = MetadataDB.menuSetBounds;

		// One slot step is the set thumbnail width plus a 0.4 world-unit gap.
		float sumX = prefabBounds.size.x + 0.4f;
		Camera normalCamera = fakeCamera.GetComponent<Camera>();
		//fX - first X
		float fX = normalCamera.ViewportToWorldPoint(new Vector3(0.0f, 0.0f, cameraZ)).x;
		//_100 - full width of the view in world units
		_100 = Math.Abs(normalCamera.ViewportToWorldPoint(new Vector3(0.1f, 0.0f, cameraZ)).x - fX) * 10.0f;

		//Converting widths to viewport
		float firstX = normalCamera.WorldToViewportPoint(new Vector3(fX + sumX, 0.0f, cachedTransform.position.z)).x;
		//Last X (not last item in view, but the place where second block should be visible)
		float lastX = normalCamera.WorldToViewportPoint(new Vector3(fX + sumX - 0.4f, 0.0f, cachedTransform.position.z)).x;
		float halfBlockWidth = prefabBounds.size.x * 0.5f;
		
		//calculating how many items can fit to one menu page
		itemsPerPage = Mathf.FloorToInt(0.8f / firstX);

		// Margin that centres a page: the full steps of all but the last item plus the last item
		// without its trailing gap, with the remaining width split evenly left and right. E.g.
		// firstX 0.25, lastX 0.2, 3 items gives (1 - 0.7) * 0.5 = 0.15.
		float leftOver = (1.0f - (firstX * (itemsPerPage - 1) + lastX)) * 0.5f;

		float originX = normalCamera.ViewportToWorldPoint(new Vector3(leftOver, 0.0f, cameraZ)).x;

		Vector3 newOrigin = normalCamera.ViewportToWorldPoint(new Vector3(0.0f, 0.35f, cameraZ));
		Vector3 pos = new Vector3(originX + halfBlockWidth, newOrigin.y, newOrigin.z);

		inputDummy.position = pos;
		originTransform = pos; //saving transform object for easier reuse

		//Input area for swipe
		Vector3 sAtrans = normalCamera.ViewportToWorldPoint(new Vector3(0.5f, 0.35f, cameraZ + 0.1f));
		// The swipe collider is pushed slightly behind the slots (z + 0.1) and lowered so taps on
		// slots are raycast first.
		sAtrans.y -= 0.3f;
		
		slideArea.position = sAtrans;
		slideArea.GetComponent<BoxCollider>().size = new Vector3(_100, 2.0f, 0.05f);

		Destroy (fakeCamera.gameObject);

		//render menu set collection now
		int totalIterations = 0;

		if (MetadataDB.Sets.Length > 0 && itemsPerPage > 0) {
			// Rounding up fills the last page with placeholders; for example 7 sets at 3 per page
			// give 3 pages and 9 slots.
			totalIterations = Mathf.CeilToInt((float) MetadataDB.Sets.Length / (float) itemsPerPage);
		}
		int len = itemsPerPage * totalIterations;

		for (int i = 0; i < len; i++) {
			// The first slot stays at the origin; each new page starts one full view width (_100)
			// further right.
			if (i == 0) {
			} else if (i % itemsPerPage == 0) {
				pages++;
				pos.x = originTransform.x + (_100 * pages);
			} else {
				pos.x += sumX;
			}
			Transform clone = Instantiate(imageButtonPrefab, pos, Quaternion.identity) as Transform;
			clone.parent = inputDummy;
			clone.tag = cachedTransform.tag;

			SpriteRenderer setSprite = clone.GetComponentInChildren<SpriteRenderer>();
			TextMesh txtMesh = clone.GetComponentInChildren<TextMesh>();

			// Slots with art are real sets, so setsArt must not hold more entries than Sets or
			// Sets[i] below goes out of range.
			if (i < setsArt.Length) {
				setSprite.sprite = setsArt[i];
				//If set is completed, mark it using completedMark

				SetProgressModel setProgress;
				// A set counts as completed only when progress exists, nothing is still skipped
				// and the last tracked level is the final one (levelCount - 1).
				if (MetadataDB.cachedSaveFile.setProgress.TryGetValue(i.ToString(), out setProgress) && setProgress.skipped == null && setProgress.lastTrackedLevel + 1 == MetadataDB.Sets[i].levelCount) {
					Transform cloneCompletedMark = Instantiate(menuFramework.completedMark) as Transform;
					cloneCompletedMark.SetParent(setSprite.GetComponent<Transform>(), false);
					cloneCompletedMark.SetAsLastSibling();
				}

				txtMesh.text = MetadataDB.LANG.SETS_NAMES[i];
				// The numeric name is read back by OnTouchBegan and Update to identify the tapped
				// set.
				clone.name = i.ToString();

			} else if (i >= MetadataDB.Sets.Length) {
				setSprite.sprite = setPlaceholder;
				txtMesh.text = MetadataDB.LANG.SOON;
				// Placeholder slots are named "Locked" so touch handling ignores them.
				clone.name = MenuFramework.lockedName;
			} else {
				setSprite.sprite = menuFramework.defaultThumbnail;
				txtMesh.text = MetadataDB.LANG.ERROR;
				clone.name = MenuFramework.lockedName;
			}
		}
	}

	public override void PageChangeNotify () {
	}

	public override void BackArrowAction () {
		StartCoroutine (this.menuFramework.SetActiveScreen (MenuFramework.ManagerType.chooserMenu, false, false));
	}

	void OnDisable () {
		// Snaps an interrupted slide to the current page position so the menu is not left between
		// pages when re-enabled.
		if (isMoving) {
			Vector3 temp = inputDummy.position;
			temp.x = originTransform.x - (_100 * currentPage);
			inputDummy.position = temp;
			isMoving = false;
		}
	}

	/// <summary>
	/// Records where and when a touch starts; the swipe-or-tap decision is made in Update when the
	/// touch ends.
	/// </summary>
	public void OnTouchBegan (Touch touch) {
		Ray ray = mainCamera.ScreenPointToRay (touch.position);
		RaycastHit hitInfo;
		//Check if touch started on any collider (border excluded)
		if (Physics.Raycast (ray, out hitInfo, 10.0f, 1)) {
			lastTime = Time.time;
			//Saving the X position of touch in viewport coordinates
			lastPosition = mainCamera.ScreenToViewportPoint(new Vector3(touch.position.x, 0.0f, 0.0f)).x;
			// 9001 stands for "no set" when lastSet is null, so the first tap always counts as a
			// new set.
			if (hitInfo.transform.parent.name == "InputDummy" && hitInfo.collider.name != MenuFramework.lockedName) {
				int setNum = Convert.ToInt32(hitInfo.collider.name);
				//If new Set was touched, reset stored page to zero
				if (setNum != (GameFramework.lastSet ?? 9001)){
					MenuLevelManager.lastCurrentPage = null;
				}
				GameFramework.lastSet = setNum;
			} else {
				GameFramework.lastSet = null;
			}
		} else {
			// Touches that hit no collider disable input until it is allowed again elsewhere.
			allowInput = false;
		}
	}

	void Update () {
		if (Input.touchCount > 0 && allowInput) {
			Touch touch = Input.GetTouch(0);
			Ray ray = mainCamera.ScreenPointToRay (touch.position);
			if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled) {
				//Calculate the lenght the user moved his finger / mouse from begin
				float tPos = mainCamera.ScreenToViewportPoint (new Vector3 (touch.position.x, 0.0f, 0.0f)).x;
				float lenght = Math.Abs (lastPosition - tPos);
				bool finished = false;
				// A swipe needs more than 15% of the screen width within 1.5 s; swiping left moves
				// to the page on the right.
				if (lenght > 0.15f && (Time.time - lastTime) < 1.5f) {
					if (tPos < lastPosition) {
						lp_Arrow.Move (LP_Arrow.DirectionType.right);
					} else if (tPos > lastPosition) {
						lp_Arrow.Move (LP_Arrow.DirectionType.left);
					}
					GameFramework.lastSet = null;
				} else {
					// A tap opens a set only if it ends within 0.7 s on the same slot it began on.
					if (GameFramework.lastSet != null && (Time.time - lastTime) < 0.7f) {
						RaycastHit hitInfo;
						//Always cast another ray in this case, as we cannot access any raycast result from previous step
						if (Physics.Raycast (ray, out hitInfo, 10.0f, 1)) {
							if (hitInfo.collider.name == ((int)GameFramework.lastSet).ToString ()) {
								// Child index equals set number because slots are created in order
								// under inputDummy.
								inputDummy.GetChild ((int)GameFramework.lastSet).GetComponent<Animator> ().SetTrigger (sdTapHash);
								MusicManager.PlayTap ();

								StartCoroutine (menuFramework.SetActiveScreen (MenuFramework.ManagerType.levelManager, false, false));
								finished = true;
							}
						}
					}
					if (!finished) {
						GameFramework.lastSet = null;
					}
				}
				//Prevent double touches on the screen while camera is moving
				allowInput = false;
			}
		}
	}
}
