/*
 * Switches the menu scene between three screen roots (set list, level grid, chooser menu) by
 * moving the camera or by running a fade plus animator sequence. Awake makes one persistent GUI
 * object exist, measures background borders from the camera and caches animator hashes. Start then
 * shows the first screen instantly. SetActiveScreen is the path for every change: it enables the
 * target root, animates or jumps, and records the static activeScreen. Afterwards it can disable
 * the previous root. Animated changes hold InputSupervisor_v2.globalLock and hide the back arrow
 * until they finish.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MenuFramework : MonoBehaviour
{
    public enum ManagerType
    {
        setManager, levelManager, chooserMenu
    }

    /// <summary>
    /// Name given to level buttons that must not open a level; MenuLevelManager compares tapped
    /// collider names against it.
    /// </summary>
    public const string lockedName = "Locked";
    public Transform completedMark;
    public Sprite defaultThumbnail;
    /// <summary>
    /// 80% of the world x and y of the viewport's top-right corner, taken 6 units in front of the
    /// camera.
    /// </summary>
    public static Vector2 bgLevelsBorders;


    public GameObject persistentGUIPrefab;
    public Camera mainCamera;

    [Header("Managers prefabs")]
    public GameObject setManager;
    public GameObject levelManager;
    [Space(20)]
    public GameObject lp_Arrow;
    public LP_Arrow lp_ArrowM;
    [Space(20)]
    public GameObject chooserMenu;
    public Animator chooserAnim;
    public Transform setManagerContent;
    public MenuSetManager menuSetManager;

    /// <summary>
    /// Static, so it keeps its value across scene reloads; before any assignment it is setManager,
    /// the enum's first member. SetActiveScreen reads it as the screen being left.
    /// </summary>
    public static ManagerType activeScreen;

    public Transform mainCameraTrans;
    public GUITexture backgroundImg;
    public BGLevelsController bgLevelsController;


    /// <summary>
    /// Static and filled once; zeroHash stays 0 only until the first Awake runs.
    /// </summary>
    private static int zeroHash, oneHash, slideDownHash;

    void Awake ()
    {
        // Creates the GUI only when no object tagged PersistentGUI exists, so reloading the menu
        // does not stack copies that survive loads.
        if (GameObject.FindGameObjectsWithTag("PersistentGUI").Length == 0)
        {
            GameObject persistentGUI = Instantiate(persistentGUIPrefab) as GameObject;
            DontDestroyOnLoad(persistentGUI);
        }

        Vector3 viewportPoint = mainCameraTrans.camera.ViewportToWorldPoint(new Vector3(1, 1, 6));
        bgLevelsBorders = new Vector2(viewportPoint.x * 0.8f, viewportPoint.y * 0.8f);

        mainCamera.transparencySortMode = TransparencySortMode.Orthographic;

        // Later Awakes skip re-hashing because zeroHash is already non-zero.
        if (zeroHash == 0)
        {
            zeroHash = Animator.StringToHash("0");
            oneHash = Animator.StringToHash("1");
            slideDownHash = Animator.StringToHash("Base Layer.SlideDown");
        }
    }

    IEnumerator Start()
    {
        // With a set chosen earlier, the level grid opens directly with its back arrow; otherwise
        // the chooser menu opens. Both calls are dry and ignore the previous screen, so nothing
        // animates and nothing is disabled.
        if (GameFramework.lastSet != null)
        {
            lp_Arrow.SetActive(true);
            StartCoroutine(SetActiveScreen(ManagerType.levelManager, true, true));
        }
        else
        {
            StartCoroutine(SetActiveScreen(ManagerType.chooserMenu, true, true));
        }

        // Background is centred on the origin, twice as wide as it is tall. For a screen height of
        // 720 this gives x -720, y -360, width 1440, height 720.
        backgroundImg.pixelInset = new Rect(
            -MetadataDB.screenHeight,
            -MetadataDB.screenHeight / 2,
            MetadataDB.screenHeight * 2,
            MetadataDB.screenHeight
            );

        // Autologin runs only while the flag is unset, one second after the menu appears.
        if(!MetadataDB.autologinDone)
        {
            yield return new WaitForSeconds(1);
            MetadataDB.GPGSOps.Autologin();
        }
    }

    IEnumerator ScreenTransition(Vector3 cameraDest)
    {
        Vector3 cameraStartPos = mainCameraTrans.position;
        float timer = MetadataDB.screenTransitionTime;
        while (timer > 0.0f)
        {
            timer -= Time.smoothDeltaTime;
            // Progress is 1 - timer/total, eased by SmoothStep. With a total of 0.5 s and 0.25 s
            // left, t is 0.5 and the camera sits halfway.
            mainCameraTrans.position = Vector3.Lerp(cameraStartPos, cameraDest, Mathf.SmoothStep(0, 1, 1 - (timer / MetadataDB.screenTransitionTime)));
            yield return new WaitForEndOfFrame();
        }
        // Snaps to the destination even if the loop body never ran because the transition time is
        // zero or negative.
        mainCameraTrans.position = cameraDest;
    }
    /// <summary>
    /// direction 1 fades the set page in (chooser to set list); direction 0 fades it out (set list
    /// to chooser).
    /// </summary>
    public IEnumerator ChooserMenuTransition(float direction)
    {
        #region Findings
        List<Renderer> setManagerRenderer = new List<Renderer>();
        List<TextMesh> setManagerTextMesh = new List<TextMesh>();

        // Only the children on the current page are faded. With 6 items per page on page 2,
        // children 12 to 17 are used, clipped to childCount. Children lacking a renderer or a
        // TextMesh are skipped entirely.
        int startIndex = menuSetManager.itemsPerPage * menuSetManager.currentPage;
        for (int i = startIndex; i < startIndex + menuSetManager.itemsPerPage && i < setManagerContent.childCount; i++)
        {
            Transform contex = setManagerContent.GetChild(i);
            Renderer[] rend = contex.GetComponentsInChildren<Renderer>();
            TextMesh fontColor = contex.GetComponentInChildren<TextMesh>();
            if (rend.Length > 0 && fontColor != null)
            {
                setManagerRenderer.AddRange(rend);
                setManagerTextMesh.Add(fontColor);
            }
        }
        #endregion

        if (direction == 1)
        {
            // For direction 1 this is |1 - 1| = 0, so the items start invisible while the chooser
            // plays its slide.
            float alpha = Mathf.Clamp01(Mathf.Abs(direction - 1));
            for (int i = 0; i < setManagerRenderer.Count; i++)
            {
                Color col = setManagerRenderer[i].material.color;
                col.a = alpha;
                setManagerRenderer[i].material.color = col;
            }
            for (int i = 0; i < setManagerTextMesh.Count; i++)
            {
                Color col = setManagerTextMesh[i].color;
                col.a = alpha;
                setManagerTextMesh[i].color = col;
            }

            chooserAnim.SetTrigger(oneHash);

            while (true)
            {
                AnimatorStateInfo stateInfo = chooserAnim.GetCurrentAnimatorStateInfo(0);

                // Repeat keeps the test working if normalizedTime loops past 1; the fade starts
                // once SlideDown is 75% through.
                if (stateInfo.nameHash == slideDownHash && Mathf.Repeat(stateInfo.normalizedTime, 1f) > 0.75f)
                {
                    break;
                }

                yield return new WaitForEndOfFrame();
            }
        }

        bool execDone = false;
        float timer = MetadataDB.screenTransitionTime;
        while (timer > 0.0f)
        {
            timer -= Time.smoothDeltaTime;

            // alpha is |direction - timer/total|: it rises 0 to 1 for direction 1 and falls 1 to 0
            // for direction 0. It ends exactly at direction.
            float alpha = (timer > 0.0f) ? 
                Mathf.Clamp01(Mathf.Abs(direction - (timer / MetadataDB.screenTransitionTime))) : direction;

            // On fade-out, the chooser is enabled and triggered once, when alpha drops below 0.25,
            // i.e. after 75% of the fade; execDone keeps it to one call.
            if (direction == 0 && execDone == false && alpha < 0.25f)
            {
                chooserMenu.SetActive(true);
                chooserAnim.SetTrigger(zeroHash);
                execDone = true;
            }

            for (int i = 0; i < setManagerRenderer.Count; i++)
            {
                Color col = setManagerRenderer[i].material.color;
                col.a = alpha;
                setManagerRenderer[i].material.color = col;
            }
            for (int i = 0; i < setManagerTextMesh.Count; i++)
            {
                Color col = setManagerTextMesh[i].color;
                col.a = alpha;
                setManagerTextMesh[i].color = col;
            }

            yield return new WaitForEndOfFrame();
        }
    }

    /// <summary>
    /// ignorePrevScreen leaves the old root active; dry jumps the camera with no animation and no
    /// input lock.
    /// </summary>
    public IEnumerator SetActiveScreen(ManagerType reqScreenManagerType, bool ignorePrevScreen, bool dry)
    {
        GameObject prevScreenManager = ManagerTypeToGameObject(activeScreen);
        GameObject reqScreenManager = ManagerTypeToGameObject(reqScreenManagerType);

        // -1 means a camera slide, 0 means set list to chooser, 1 means chooser to set list.
        int chooserTransition = -1;
        // The chooser may only be reached from the set list or left for it. Any other pair with
        // the chooser logs and stops with no state changed.
        if (reqScreenManagerType != ManagerType.chooserMenu && activeScreen != ManagerType.chooserMenu)
        {
            reqScreenManager.SetActive(true);
        }
        else if (reqScreenManagerType == ManagerType.chooserMenu && activeScreen == ManagerType.setManager)
        {
            // The animated path enables the chooser later, during the fade, rather than here.
            chooserMenu.SetActive(dry);
            chooserTransition = 0;
        }
        else if (reqScreenManagerType == ManagerType.setManager && activeScreen == ManagerType.chooserMenu)
        {
            setManager.SetActive(true);
            lp_Arrow.SetActive(true);
            chooserTransition = 1;
        }
        else
        {
            Debug.LogError("Only allowed transitions for ChooserManager are TO or FROM SetManager!");
            yield break;
        }

        // The chooser keeps the camera at the world origin; other roots put it 3 units in front of
        // the root.
        Vector3 cameraDest = Vector3.zero;
        if (reqScreenManagerType != ManagerType.chooserMenu)
        {
            cameraDest = reqScreenManager.GetComponent<Transform>().position;
            cameraDest.z -= 3;
        }

        bgLevelsController.BGLevelsWrapper();

        if(dry)
        {
            mainCameraTrans.position = cameraDest;
            activeScreen = reqScreenManagerType;
        }
        else
        {
            InputSupervisor_v2.globalLock = true;
            // Hides the back arrow while animating; null afterwards hands its alpha back.
            lp_ArrowM.alphaDest = 0;
            if(chooserTransition == -1)
            {
                yield return StartCoroutine(ScreenTransition(cameraDest));
            }
            else
            {
                yield return StartCoroutine(ChooserMenuTransition(chooserTransition));
            }
            activeScreen = reqScreenManagerType;
            lp_ArrowM.alphaDest = null;
            InputSupervisor_v2.globalLock = false;
        }


        if (!ignorePrevScreen)
        {
            if (chooserTransition == -1)
            {
                prevScreenManager.SetActive(false);
            }
            else if (chooserTransition == 0)
            {
                setManager.SetActive(false);
                lp_Arrow.SetActive(false);
            }
            else if (chooserTransition == 1)
            {
                chooserMenu.SetActive(false);
            }
        }
    }
    /// <summary>
    /// Maps a screen kind to its root object; an unmatched value yields null.
    /// </summary>
    GameObject ManagerTypeToGameObject(ManagerType manager)
    {
        if (manager == ManagerType.levelManager)
        {
            return levelManager;
        }
        else if (manager == ManagerType.setManager)
        {
            return setManager;
        }
        else if (manager == ManagerType.chooserMenu)
        {
            return chooserMenu;
        }
        return null;
    }
}
