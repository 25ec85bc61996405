/*
 * Removes UI objects either at once or after their fade-out animation, optionally calling the ad
 * controller and releasing the global input lock. CloseAction is static and takes the object and
 * Animator as arguments, so the coroutine works on whatever object it is given.
 */
using System.Collections;
using UnityEngine;

public class AnimEventsUtils : MonoBehaviour
{
    public void DestoryItself(bool useAnimation = false, bool careAboutAds = false)
    {
        if (useAnimation)
        {
            MusicManager.PlayTap();
            StartCoroutine(CloseAction(gameObject, GetComponent<Animator>(), careAboutAds));
        }
        else
        {
            // The immediate path leaves InputSupervisor_v2.globalLock as it is; only the animated
            // path in CloseAction clears it.
            if (careAboutAds)
            {
                MetadataDB.GenericAdController(true, false);
            }

            Destroy(gameObject);
        }
    }

    public void DestroyItselfBeautifully(bool careAboutAds)
    {
        DestoryItself(true, careAboutAds);
    }

    public void DestroyItselfImmediately()
    {
        DestoryItself();
    }

    public static IEnumerator CloseAction(GameObject gameObj, Animator anim, bool careAboutAds = false)
    {
        // Fires the fade-out trigger, then polls every frame until layer 0 is in the state whose
        // hash is ScreenFader.fadeOutLayerHash.
        anim.SetTrigger(PersistentGUI.fadeOutHash);

        while (true)
        {
            var stateInfo = anim.GetCurrentAnimatorStateInfo(0);

            if (stateInfo.nameHash == ScreenFader.fadeOutLayerHash)
            {
                // Repeat keeps the fractional part of normalizedTime, so a looping state at 2.9
                // counts as 0.9 and ends the wait once it passes 0.85.
                if (Mathf.Repeat(stateInfo.normalizedTime, 1f) > .85f)
                {
                   break;
                }
            }

            yield return new WaitForEndOfFrame();
        }

        // The ad call and lock release come after Destroy, so input stays locked until the fade
        // has nearly finished.
        Destroy(gameObj);

		if (careAboutAds)
		{
			MetadataDB.GenericAdController(true, false);
		}
		InputSupervisor_v2.globalLock = false;
	}

	public void FadeToScene(ScreenFader.Scene scene)
	{
		ScreenFader.instance.EndSceneTrigger(scene);
	}
}
