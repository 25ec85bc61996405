/*
 * A click sets the animator's finish flag; Dispose destroys the whole game object.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class NotificationObject : MonoBehaviour, IPointerClickHandler {

	public void OnPointerClick (PointerEventData pointerData)
	{
		GetComponent<Animator>().SetBool(NotificationCenter.finishHash, true);
	}

	void Dispose()
	{
		Destroy(gameObject);
	}
}
