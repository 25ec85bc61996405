/*
 * Holds text assets and an overlay prefab assigned in the inspector; there is no logic.
 */
using UnityEngine;

public class InitLoader : MonoBehaviour {

    public TextAsset[] internalTextAssets;
    public TextAsset[] languageTextAssets;

    public RectTransform overlayPrefab;
}
