/*
 * Boot loader that settles first-launch settings, scales the loading label, loads the target scene
 * additively and removes itself once that scene's camera appears.
 */
using UnityEngine;

public class LoadingScreenController : MonoBehaviour
{
    private const string firstRun = "first_run";

    public Camera loadingCamera;
    public GUIText loadingText;

    /// <summary>
    /// Screen width sets the label size, scaling 60 at 890 pixels: 1080 pixels gives 64800 / 890 =
    /// 72.8, rounded to 73.
    /// </summary>
    void Awake()
    {
        // An unset target means a cold start; a first run clears all PlayerPrefs and picks quality
        // level 1 above 500 MB of memory, otherwise level 0.
        if (ScreenFader.loadLevelTarget == default(ScreenFader.Scene))
        {
            if (PlayerPrefs.GetInt(firstRun, 1) == 1)
            {
                PlayerPrefs.DeleteAll();
                PlayerPrefs.SetInt(firstRun, 0);
                PlayerPrefs.Save();

                if (SystemInfo.systemMemorySize > 500)
                {
                    QualitySettings.SetQualityLevel(1, true);
                }
                else
                {
                    QualitySettings.SetQualityLevel(0, true);
                }
            }

            ScreenFader.loadLevelTarget = ScreenFader.Scene.OpeningScene;
        }

        // Math stuff going on here!
        loadingText.fontSize = Mathf.RoundToInt(((float)Screen.width * 60) / 890);
    }

    void Start()
    {
        loadingText.text = MetadataDB.LANG.LOADING;

        // The enum value is used directly as the build index.
        Application.LoadLevelAdditive((int)ScreenFader.loadLevelTarget);
    }

    void Update()
    {
        // Polls every frame until the loaded scene's camera tagged TargetMainCamera appears.
        GameObject temp = GameObject.FindGameObjectWithTag("TargetMainCamera");
        if (temp != null)
        {
            // The camera takes this loader's tag before the loader is destroyed.
            temp.tag = this.gameObject.GetComponent<Transform>().tag;
            Destroy(this.gameObject);
        }
    }
}
