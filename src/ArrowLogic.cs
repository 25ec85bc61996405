/*
 * Sizes each arrow's GUITexture to the screen once in Awake, then sets its alpha every frame from
 * the paging state held in the shared LP_Arrow: a page arrow fades out when no page lies in its
 * direction, otherwise arrows drift up to a dim resting alpha, and a set alphaDest overrides both.
 */
using UnityEngine;

public class ArrowLogic : MonoBehaviour {

	public LP_Arrow lp_Arrow;
	private bool isBackArrow = false;

	private Transform cachedTransform;
	private GUITexture cachedGuiTexture;

	void Awake () {
		cachedTransform = this.transform;
		cachedGuiTexture = this.guiTexture;
		Rect newInset = cachedGuiTexture.pixelInset;
		//change GUITexture width depending on screen resolution width
		if(cachedTransform.name != "BackArrow") {
			isBackArrow = false;
			// Heights scale from a 500-pixel reference and widths from 889; on a 1000x1778 screen
			// the inset is 171 by 170, with y at -85.5 so the texture is vertically centred on its
			// position.
			newInset.height = MetadataDB.screenHeight * 85.5f/500;
			newInset.width = MetadataDB.screenWidth * 85f/889;
			newInset.y = newInset.height * -0.5f;
			if(cachedTransform.name == "Right") {
				newInset.x = newInset.width * -1f;
			}
		} else {
			isBackArrow = true;
			newInset.x = MetadataDB.screenWidth * 25f/889;
			newInset.y = MetadataDB.screenWidth * 20.5f/889;
			newInset.height = MetadataDB.screenWidth * 59f/889;
			newInset.width = newInset.height;
		}

		cachedGuiTexture.pixelInset = newInset;

	}

	void Update () {

		if(lp_Arrow.manager != null && !lp_Arrow.alphaDest.HasValue) {
			string id = cachedTransform.name;
			// Right fades once currentPage reaches pages, which matches LP_Arrow.Move letting
			// currentPage go up to pages inclusive.
			if((id == "Left" && lp_Arrow.manager.currentPage - 1 < 0) || (id == "Right" && lp_Arrow.manager.currentPage + 1 > lp_Arrow.manager.pages)) {
				if(!isBackArrow) {
					// Lerp only approaches zero, so once alpha falls to 0.005 it is snapped to
					// exactly 0 instead.
					if(cachedGuiTexture.color.a > (0.005f)) {
						Color newAlpha = cachedGuiTexture.color;
						newAlpha.a = Mathf.Lerp(newAlpha.a, 0.0f, 7*Time.smoothDeltaTime);
						cachedGuiTexture.color = newAlpha;
					} else if (cachedGuiTexture.color.a != 0.0f) {
						Color newAlpha = cachedGuiTexture.color;
						newAlpha.a = 0f;
						cachedGuiTexture.color = newAlpha;
					}
					return;
				}
			}

			if(cachedGuiTexture.color.a < (0.325f)) {
				Color newAlpha = cachedGuiTexture.color;
				newAlpha.a = Mathf.Lerp(newAlpha.a, 0.345f, 2.5f*Time.smoothDeltaTime);
				cachedGuiTexture.color = newAlpha;
			}

		} else if (lp_Arrow.alphaDest.HasValue) {
			Color newAlpha = cachedGuiTexture.color;
			newAlpha.a = Mathf.Lerp(newAlpha.a, lp_Arrow.alphaDest.Value, 8*Time.smoothDeltaTime);
			cachedGuiTexture.color = newAlpha;
		}
	}

}
