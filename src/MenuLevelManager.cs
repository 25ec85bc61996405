/*
 * Builds and drives the paged grid of level buttons for the set in GameFramework.lastSet. Awake
 * measures the screen through a temporary camera placed like the menu camera, deriving page width,
 * columns, rows and the grid origin. OnEnable creates one button per level under inputDummy,
 * offsetting each page by one page width, and scrolls to the remembered page; OnDisable saves that
 * page and destroys the buttons. Touches are handled in two steps: OnTouchBegan records the start
 * time, position and tapped level, and Update turns the ended touch into a page swipe, a level
 * start or a long-press menu.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MenuLevelManager : MenuManagers
{
    /// <summary>
    /// Update acts on touches only while this is true; this class itself only ever clears it.
    /// </summary>
    public bool allowInput;
    public RectTransform devMenu;
    public Sprite lockedTexture;
    public Camera mainCamera;

    private Transform cachedTransform;
    public LP_Arrow lp_Arrow;
    public MenuFramework menuFramework;

    public Transform fakeCameraPrefab;
    public Transform imageButtonPrefab;
    public Transform slideArea;

    public GUIText pageCounter;

    float cameraZ;
    /// <summary>
    /// World width of one full viewport at the grid's depth, used as the horizontal step between
    /// pages; _100y is the matching height.
    /// </summary>
    public override float _100 { get; set; }
    float _100y;
    /// <summary>
    /// Page to reopen. OnEnable fills it from the first unfinished level only while it is null, and
    /// OnDisable overwrites it with the page being left.
    /// </summary>
    public static int? lastCurrentPage;

    /// <summary>
    /// Time and viewport x of the last touch start that hit a collider, compared at touch end.
    /// </summary>
    float lastTime;
    float lastPosition;

    #region MenuManagers Elements
    public override Transform inputDummy { get; set; }

    #region Items Structure
    #region X Axis
    int itemsPerPageX;

    #endregion

    #region Y Axis
    int itemsPerPageY;

    #endregion

    float buttonSpaceX;
    float buttonSpaceY;

    #endregion

    #region Swipe Settings
    public override int pages { get; set; }
    public override int currentPage { get; set; }
    public override Vector3 originTransform { get; set; }
    public override bool isMoving { get; set; }
    public override float destX { get; set; }
    #endregion
    #endregion

    #region Frequently Used Hashes
    private static int idTapHash;
    #endregion

    void Awake()
    {
        cachedTransform = transform;

        imageButtonPrefab.localScale = new Vector3(.35f, .35f, 1f);

        if(idTapHash == 0)
        {
            idTapHash = Animator.StringToHash("ID_Tap");
        }

        #region Item Structure Calculations
        Bounds levelButtonBounds = MetadataDB.menuLevelBounds;

        // Spacing between button centres: the button bounds plus a gap of 0.15 across and 0.38
        // down.
        buttonSpaceX = levelButtonBounds.size.x + 0.15f;
        buttonSpaceY = levelButtonBounds.size.y + 0.38f;
        #endregion

        #region Calculations & Transforms Creation.
        // Every button is parented here, so moving this one transform scrolls all pages together.
        inputDummy = cachedTransform.FindChild("InputDummy");

        // Mirrors the menu camera's 3-unit offset from a screen root, so cameraZ comes out as 3.
        Vector3 fakeCameraPos = cachedTransform.position;
        fakeCameraPos.z -= 3;

        Transform fakeCameraClone = Instantiate(fakeCameraPrefab, fakeCameraPos, Quaternion.identity) as Transform;
        cameraZ = Math.Abs(fakeCameraClone.position.z - cachedTransform.position.z);
        Camera fakeCamera = fakeCameraClone.GetComponent<Camera>();

        Vector3 worldHome = fakeCamera.ViewportToWorldPoint(new Vector3(0f, 0f, cameraZ));
        // The world width of 10% of the viewport times 10 gives the full viewport width at that
        // depth.
        _100 = Math.Abs(fakeCamera.ViewportToWorldPoint(new Vector3(0.1f, 0f, cameraZ)).x - worldHome.x) * 10;
        _100y = Math.Abs(fakeCamera.ViewportToWorldPoint(new Vector3(0f, 0.1f, cameraZ)).y - worldHome.y) * 10;

        float viewportPosition_X_GTButtonSpaceX = fakeCamera.WorldToViewportPoint(
            new Vector3(worldHome.x + buttonSpaceX, 0f, cachedTransform.position.z)).x;
        float viewportPosition_Y_GTButtonSpaceY = fakeCamera.WorldToViewportPoint(
            new Vector3(0f, worldHome.y + buttonSpaceY, cachedTransform.position.z)).y;

        // Same measure without the trailing gap (0.15 across, 0.19 down, half the 0.38), used for
        // the last button in a row or column.
        float viewportPosition_X_GTButtonSpaceX_WithDetractions = fakeCamera.WorldToViewportPoint(
            new Vector3(worldHome.x + buttonSpaceX - 0.15f, 0f, cachedTransform.position.z)).x;
        float viewportPosition_Y_GTButtonSpaceY_WithDetractions = fakeCamera.WorldToViewportPoint(
            new Vector3(0f, worldHome.y + buttonSpaceY - 0.19f, cachedTransform.position.z)).y;

        float halfLevelButtonScalex_05 = levelButtonBounds.size.x * .5f;
        float halfLevelButtonScaley_05 = levelButtonBounds.size.y * .5f;

        // Counts the spacings that fit in 80% of the screen. For a spacing of 0.25 viewport this
        // gives floor(3.2) = 3 columns.
        itemsPerPageX = Mathf.FloorToInt(0.8f / viewportPosition_X_GTButtonSpaceX);
        itemsPerPageY = Mathf.FloorToInt(0.8f / viewportPosition_Y_GTButtonSpaceY);

        // Grid extent is the full spacings between items plus the last item without its gap; half
        // the rest is the margin. For 3 columns at 0.25 with 0.22 for the last, 1 - (0.5 + 0.22) =
        // 0.28, so the margin is 0.14.
        float viewportCentralization_X = (1f - (viewportPosition_X_GTButtonSpaceX * (itemsPerPageX - 1)
                + viewportPosition_X_GTButtonSpaceX_WithDetractions)) * 0.5f;
        float viewportCentralization_Y = (1f - (viewportPosition_Y_GTButtonSpaceY * (itemsPerPageY - 1)
                + viewportPosition_Y_GTButtonSpaceY_WithDetractions)) * 0.5f;

        #region Calculate originTransform
        float worldCentralization_X = fakeCamera.ViewportToWorldPoint(
            new Vector3(viewportCentralization_X, 0, cameraZ)).x;
        float worldCentralization_Y = fakeCamera.ViewportToWorldPoint(
            new Vector3(0f, 1f - viewportCentralization_Y, cameraZ)).y;

        // Origin is the centre of the top-left button: the margin's world point shifted by half a
        // button inward on each axis.
        originTransform = new Vector3(worldCentralization_X
            + halfLevelButtonScalex_05,
            worldCentralization_Y - halfLevelButtonScaley_05,
            worldHome.z);
        #endregion

        Destroy(fakeCameraClone.gameObject);
        #endregion

        #region Setting Up Final Elements
        inputDummy.position = originTransform;

        // A full-screen collider just behind the buttons, so swipes that start on empty space
        // still hit something.
        slideArea.position = fakeCamera.ViewportToWorldPoint(new Vector3(0.5f, 0.5f, cameraZ + 0.1f));
        slideArea.GetComponent<BoxCollider>().size = new Vector3(_100, _100y, 0.1f);

        // GUIText positions are in viewport units, so this places the counter at bottom centre.
        pageCounter.GetComponent<Transform>().position = new Vector3(0.5f, 0.08f, 0f);

        // Font scales with width, 28 at 889 pixels; at 1280 pixels it is round(40.3) = 40.
        pageCounter.fontSize = Mathf.RoundToInt(MetadataDB.screenWidth * 28f / 889f);


        #endregion
    }
    void OnEnable()
    {
        allowInput = false;

        pages = 0;
        isMoving = false;

        if (GameFramework.lastSet != null)
        {
            SetProgressModel setProgressModel;
            // Progress is keyed by the set index as a string. A missing entry acts as
            // lastTrackedLevel -1, which leaves only level 0 open.
            if (!MetadataDB.cachedSaveFile.setProgress.TryGetValue(GameFramework.lastSet.Value.ToString(), out setProgressModel))
            {
                setProgressModel = new SetProgressModel();
                setProgressModel.lastTrackedLevel = -1;
            }
            int lastIdentifiedLevel = setProgressModel.lastTrackedLevel;
            // Levels up to and including this index are open, and those before it count as
            // completed. A tracked level of 4 opens levels 0 to 5 and marks 0 to 4.
            lastIdentifiedLevel++;
            int itemsInAPage = itemsPerPageX * itemsPerPageY;

            imageButtonPrefab.localScale = new Vector3(.35f, .35f, 1f);
            inputDummy.position = originTransform;

            Vector3 newPosition = originTransform;
            SetsModel set = MetadataDB.Sets[GameFramework.lastSet.Value];
            // Thumbnails come from Resources under LevelData/<set>/img and are matched by the name
            // img_<index>.
            List<Sprite> thumbnailsBuffer = new List<Sprite>(Resources.LoadAll<Sprite>("LevelData/" + GameFramework.lastSet.Value + "/img"));

            #region Instantiating & Placing the required prefabs
            // Layout rule: a multiple of the page size starts a new page at the origin shifted by
            // pages times _100; another multiple of the column count starts a new row; anything
            // else steps right. In a 3x2 grid, i=3 opens row two and i=6 opens page 1.
            for (int i = 0; i < set.levelCount; i++)
            {
                if (i == 0) // First Iteration.
                {
                    
                }
                else if (
                    i % itemsPerPageX == 0)
                {
                    if (i % itemsInAPage == 0)
                    {
                        pages++;

                        newPosition.x = originTransform.x + _100 * pages;
                        newPosition.y = originTransform.y;
                    }
                    else
                    {
                        newPosition.x = originTransform.x + _100 * pages;
                        newPosition.y -= buttonSpaceY;
                    }
                }
                else
                {
                    newPosition.x += buttonSpaceX;
                }


                Transform clonedLevelButton = Instantiate(imageButtonPrefab, newPosition, Quaternion.identity) as Transform;
                clonedLevelButton.parent = inputDummy;
                clonedLevelButton.tag = cachedTransform.tag;

                SpriteRenderer levelButtonRenderer = clonedLevelButton.GetComponentInChildren<SpriteRenderer>();
                TextMesh levelButtonText = clonedLevelButton.GetComponentInChildren<TextMesh>();
                // Open levels take a thumbnail only while the index is below the thumbnail count.
                // Past that, they show the error text and the locked name so taps ignore them.
                if (i <= lastIdentifiedLevel)
                {
                    if (i < thumbnailsBuffer.Count)
                    {
                        levelButtonRenderer.sprite = thumbnailsBuffer.Find(img => img.name == "img_" + i);

                        // Levels listed as skipped, and the current level itself, get no completed
                        // mark.
                        if (setProgressModel.skipped == null || !setProgressModel.skipped.Contains(i))
                        {
                            if(i != lastIdentifiedLevel)
                            {
                                Transform completedMarkClone = Instantiate(menuFramework.completedMark) as Transform;
                                completedMarkClone.SetParent(levelButtonRenderer.GetComponent<Transform>(), false);
                                completedMarkClone.SetAsLastSibling();
                            }
                        }

                        // pages equals the page index of button i at this point, so the first
                        // visit opens on the current level's page.
                        if (i == lastIdentifiedLevel && lastCurrentPage == null)
                        {
                            lastCurrentPage = pages;
                        }

                        levelButtonText.text = string.Format("{0} {1}", MetadataDB.LANG.LEVEL, (i + 1));
                        // OnTouchBegan parses this name back into the level index.
                        clonedLevelButton.name = i.ToString();
                    }
                    else
                    {
                        levelButtonRenderer.sprite = menuFramework.defaultThumbnail;
                        levelButtonText.text = MetadataDB.LANG.ERROR;
                        clonedLevelButton.name = MenuFramework.lockedName;
                    }
                }
                else
                {
                    levelButtonRenderer.sprite = lockedTexture;
                    levelButtonText.text = MetadataDB.LANG.LEVEL + " " + (i + 1);
                    clonedLevelButton.name = MenuFramework.lockedName;
                }
            }
            #endregion

            currentPage = lastCurrentPage ?? 0;
            Vector3 restorePosition = originTransform;
            // Shifts the grid left by whole pages so the remembered page sits under the camera.
            restorePosition.x -= _100 * currentPage;
            inputDummy.position = restorePosition;

            PageChangeNotify();

            StartCoroutine(PageCounterFade(1));
        }
        else
        {
            Debug.LogError("No lastSet value!");
        }
    }

    /// <summary>
    /// Fades the counter out and returns to the set list with animation, disabling this grid's root
    /// afterwards.
    /// </summary>
    public override void BackArrowAction()
    {
        StartCoroutine(PageCounterFade(0f));
        StartCoroutine(menuFramework.SetActiveScreen(
            MenuFramework.ManagerType.setManager, false,false));
    }
    void OnDisable()
    {
        // Saved before the buttons are destroyed so the next OnEnable reopens this page.
        lastCurrentPage = currentPage;

        try
        {
            foreach(Transform child in inputDummy)
            {
                Destroy(child.gameObject);
            }
        }
        catch
        {
            // On an exception the unload is skipped.
            Debug.LogWarning(
                "Not all elements in MenuLevelManager were destroyed. (This warning is harmless if quiting the game; otherwise error)"
                );
            return;
        }

        // Lets the thumbnail sprites that OnEnable loaded be released once nothing references
        // them.
        Resources.UnloadUnusedAssets();
    }

    public void OnTouchBegan(Touch touch)
    {
        Ray ray = mainCamera.ScreenPointToRay(touch.position);
        RaycastHit hit;
        // Casts 10 units against layer mask 1, the Default layer. A miss drops the touch by
        // clearing allowInput.
        if (Physics.Raycast(ray, out hit, 10f, 1))
        {
            lastTime = Time.time;
            lastPosition = mainCamera.ScreenToViewportPoint(new Vector3(touch.position.x, 0, 0)).x;

            // Only a button directly under InputDummy whose name is not the locked name selects a
            // level; the slide area or a locked button clears the selection.
            if (hit.transform.parent.name == "InputDummy" && hit.collider.name != MenuFramework.lockedName)
            {
                GameFramework.lastLevel = Convert.ToInt32(hit.collider.name);
            }
            else
            {
                GameFramework.lastLevel = null;
            }
        }
        else
        {
            allowInput = false;
        }
    }

    public IEnumerator PageCounterFade(float fadeDir)
    {
        float fadeTime = MetadataDB.screenTransitionTime;
        float timer = fadeTime;

        while (timer > 0.0f)
        {
            timer -= Time.smoothDeltaTime;

            Color color = pageCounter.color;
            // alpha is |fadeDir - timer/fadeTime|: it rises 0 to 1 for fadeDir 1 and falls 1 to 0
            // for fadeDir 0.
            color.a = Mathf.Clamp01(Mathf.Abs(fadeDir - (timer / fadeTime)));
            pageCounter.color = color;

            yield return new WaitForEndOfFrame();
        }
    }
    public override void PageChangeNotify()
    {
        // pages holds the last page index, hence the +1. With 14 levels at 6 per page, pages is 2
        // and the counter starts at 1/3.
        pageCounter.text = (currentPage + 1).ToString() + "/" + (pages + 1).ToString();
    }
    #region Input
    void Update()
    {
        // Only the first touch is read, and only when it ends or is cancelled.
        if (Input.touchCount > 0 && allowInput)
        {
            Touch touch = Input.GetTouch(0);
            if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
            {
                float currentPosition = mainCamera.ScreenToViewportPoint(new Vector3(touch.position.x, 0, 0)).x;
                float delta = (lastPosition - currentPosition);
                // A swipe is more than 15% of the screen width within 1.5 s. delta is positive
                // when the finger moved left, which calls Move(right).
                if (Math.Abs(delta) > .15f && Time.time - lastTime < 1.5f)
                {
                    if (delta > 0f)
                    {
                        lp_Arrow.Move(LP_Arrow.DirectionType.right);
                    }
                    else if (delta < 0f)
                    {
                        lp_Arrow.Move(LP_Arrow.DirectionType.left);
                    }

                    // Clears the selection so a swipe that began on a button does not also open
                    // it.
                    GameFramework.lastLevel = null;
                }
                else if (GameFramework.lastSet != null && GameFramework.lastLevel != null && Time.time - lastTime < 0.7f)
                {
                    // Children were added in level order, so the child index equals the level
                    // index. A tap under 0.7 s plays the button animation and starts the level in
                    // single-player mode.
                    inputDummy.GetChild(GameFramework.lastLevel.Value).GetComponent<Animator>().SetTrigger(idTapHash);
                    MusicManager.PlayTap();
                    GameFramework.currentMode = GameFramework.ModeType.SinglePlayer;
                    GameFramework.levelLocation = GameFramework.LevelLocation.Default;
                    ScreenFader.instance.EndSceneTrigger(ScreenFader.Scene.GameLevelScene);
                }
                else if (GameFramework.lastSet != null && GameFramework.lastLevel != null)
                {
                    // A long press on an unlocked level opens the developer menu under the input
                    // lock, as the persistent GUI opens its dialogs; it belongs to this scene.
                    InputSupervisor_v2.globalLock = true;
                    Instantiate(devMenu);
                    MusicManager.PlayTap();
                }
                else
                {
                    GameFramework.lastLevel = null;
                }

                // Each ended touch is consumed, so a new one must be accepted before Update acts
                // again.
                allowInput = false;
            }
        }
    }
    #endregion
}
