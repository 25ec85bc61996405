/*
 * Wraps Application.OpenURL in an instance method that UI events can call.
 */
using UnityEngine;

public class OpenURLUtil : MonoBehaviour {

	public void OpenURL(string url)
	{
		Application.OpenURL(url);
	}
}
