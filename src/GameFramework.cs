/*
 * Sets up the level scene and records how it ends. Awake validates lastSet and lastLevel and
 * measures the visible area into borders. In editor modes it loads the editor board. In player
 * modes it builds the target pattern, its shadows and its vertex data, fills
 * BlockPicker.availableBlocks with the pattern's blocks, and zooms the camera out if the pattern
 * does not fit. Because Unity calls Awake before Start, the picker's Start sees the filled list.
 * CalculateEssentials loads skip state from saved progress, Start checks whether a top banner area
 * is free of colliders, and FinishLevel updates progress, achievements and the block cache before
 * loading the next level or the menu.
 */
using UnityEngine;
using UnityEngine.UI;
using JsonFx.Json;
using System.Collections.Generic;
using System;

public class GameFramework : MonoBehaviour {

    /// <summary>
    /// Editor modes spawn blocks from the dev file and offer a dump button; player modes load a
    /// pattern and use up blocks.
    /// </summary>
    public enum ModeType : int { SinglePlayer = 0, DevEditor = 1, OnlineEditor = 2, OnlinePlayer = 3 }
    public enum LevelLocation : int { Default = 0, Dev = 1 }
    public static ModeType currentMode;
    /// <summary>
    /// The set and level being played. Awake returns to the menu if either is null, and FinishLevel
    /// advances lastLevel before the next scene loads.
    /// </summary>
    public static int? lastSet;
    public static int? lastLevel;
    public static LevelLocation levelLocation;
    public Camera mainCamera;

    // Only used with DevEditor
    public RectTransform dumpButton;

    /// <summary>
    /// True when lastLevel is above the set's lastTrackedLevel, meaning the level has not yet been
    /// completed or skipped.
    /// </summary>
    private bool isNewTrackedLevel;
    private bool isLevelMarkedAsSkipped;
    /// <summary>
    /// Only CalculateEssentials sets this, and it only sets it to true.
    /// </summary>
    private bool canSkipLevel;
    private SetProgressModel setModel;
    /// <summary>
    /// -1 means no tutorial was spawned in this level; FinishLevel marks a spawned one as hidden.
    /// </summary>
    private int spawnedTutorialId;

    public RectTransform canvas;
    public RectTransform levelTools;
    public Button skipButton;
    public RectTransform[] tutorials;
    public BlockLogic blockLogic;
    public Transform blockLogicTrans;

    //---------- NEW AD STUFF -------------------------
    public static bool allowAds;
    /// <summary>
    /// The banner area found free in Start; it is set only when allowAds stays true.
    /// </summary>
    public Bounds adBounds;
    public Vector3 adBounds_W, adBounds_E, adBounds_S;
    //---------- !NEW AD STUFF -------------------------

    private Transform cachedTransform;

    public bool allowInput;
    void CalcBorders() {
        // Takes the viewport's top-right corner (1,1) at a depth of this object's z minus a
        // constant. That point's x and y become borders, the limits that pattern extents and the
        // background scale are based on.
        Vector3 rightBottom = mainCamera.ViewportToWorldPoint(new Vector3(1f, 1f, cachedTransform.position.z - 0.18757756f)); //sSpawner position z. Strange bugs. I'm not sure why I can not get position like this anymore: sSpawner.position.y - sSpawner.GetComponent<BoxCollider2D>().size.y/2;
        borders = new Vector2(rightBottom.x, rightBottom.y);
    }

    // Loader - Begin
    private BlockJSON LevelLoader() {
        // Returns the decompressed and parsed level, or null with an error logged when the text is
        // missing, cannot be decoded or cannot be parsed. Callers go back to the menu on null.
        string jsonString = string.Empty;
        string levelPath = "LevelData/{0}/{1}";
        TextAsset levelData = Resources.Load<TextAsset>(string.Format(levelPath, lastSet.Value.ToString(), lastLevel.Value.ToString()));
        if (levelData != null) {
            jsonString = levelData.text;
        }
        // Dev levels are the developer menu's copies, in the same encoding, under the data folder.
        string devPath = Application.persistentDataPath + "/DEV/" + lastSet.Value + "/" + lastLevel.Value + ".json";
        // For Dev levels the dev file replaces any resource text, and a missing dev file gives
        // empty text even when the resource exists.
        if (levelLocation == LevelLocation.Dev) {
            jsonString = System.IO.File.Exists(devPath) ? System.IO.File.ReadAllText(devPath) : string.Empty;
        }

        if (string.IsNullOrEmpty(jsonString)) {
            Debug.LogError("JSON content is null or empty. Going back to main menu.");
            return null;
        }
        else {
            try {
                // Level text is base64 of gzip data and is decoded before parsing.
                jsonString = Dump.CompressIn(jsonString);
            }
            catch (Exception ex) {
                Debug.LogError("JSON convertion failed. Going back to main menu. Details: " + ex.Message);
                return null;
            }
        }

        BlockJSON levelFile = new BlockJSON();
        try {
            levelFile = MetadataDB.jsonReader.Read<BlockJSON>(jsonString);
        }
        catch (Exception ex) {
            Debug.LogError("JSON structure is corrupted. Going back to main menu. Details: " + ex.Message);
            return null;
        }

        return levelFile;
    }
    // Loader - End



    void Awake() {

        cachedTransform = transform; // Caching your Transforms
        allowInput = false;
        allowAds = true;

        // Not cool but we need it for a shadow effect on swipe out direction slider...
        mainCamera.transparencySortMode = TransparencySortMode.Orthographic;

        // Both must be set before this scene loads; otherwise the scene ends here.
        if (!lastSet.HasValue || !lastLevel.HasValue) {
            Debug.LogError("Variable \"lastSet/lastLevel\" is empty. Going back to main menu.");
            ScreenFader.instance.InstantEndScene(ScreenFader.Scene.MenuScene);
            return;
        }
        CalcBorders();


        if (currentMode == ModeType.DevEditor || currentMode == ModeType.OnlineEditor) {
            allowAds = false;
            // Editor modes build blocks freely, so the target pattern is removed.
            Destroy(patternPlaceholder.gameObject);


            if (System.IO.File.Exists(Application.persistentDataPath + "/DEV/" + lastSet.Value.ToString() + "/" + lastLevel.Value.ToString() + ".json")) {
                // Blocks come back free rather than held. LevelLoader reads the dev file only when
                // levelLocation is Dev, and otherwise reads the bundled level.
                BlockJSON bJson = LevelLoader();
                if (bJson != null) {
                    for (int k = 0; k < bJson.blocks.Count; k++) {
                        TransformJSON transJson = bJson.blocks[k];
                        blockPickerScr.SpawnBlock(transJson.name, blockLogicTrans.TransformPoint(transJson.getPosition()), transJson.getRotation());
                    }
                }
            }
            // The editor gets a dump button in place of the skip button.
            Destroy(skipButton.gameObject);
            RectTransform btn = Instantiate(dumpButton) as RectTransform;
            btn.SetParent(levelTools, false);
        }
        else if (currentMode == ModeType.SinglePlayer || currentMode == ModeType.OnlinePlayer) {
            BlockJSON bJson = LevelLoader();
            if (bJson == null) {
                ScreenFader.instance.InstantEndScene(ScreenFader.Scene.MenuScene);
                return;
            }
            else {
                for (int k = 0; k < bJson.middlePoints.Count; k++) {
                    bJson.middlePoints[k].getMiddlePointTransform(patternPlaceholder);
                }
                Transform pB = new GameObject("PatternBlocks").GetComponent<Transform>();
                pB.parent = patternPlaceholder;
                pB.localPosition = Vector3.zero;
                Transform pS = new GameObject("PatternShadows").GetComponent<Transform>();
                pS.parent = patternPlaceholder;
                pS.localPosition = Vector3.zero;
                // Each pattern block is drawn with its flat mesh and copied once as a shadow, and
                // its name is added to the picker's list. The picker therefore offers one block
                // per pattern block, repeats included.
                for (int k = 0; k < bJson.blocks.Count; k++) {
                    TransformJSON transJson = bJson.blocks[k];
                    Transform pBlock = Instantiate(patternBlock) as Transform;
                    pBlock.parent = pB;
                    pBlock.localPosition = transJson.getPosition();
                    pBlock.rotation = transJson.getRotation();
                    pBlock.GetComponent<MeshFilter>().mesh = MetadataDB.blockModelsAll.Find(b => b.name == transJson.name + "_flat");
                    pBlock.gameObject.isStatic = true;
                    // Shadow
                    Transform shadow = Instantiate(pBlock) as Transform;
                    shadow.parent = pS;
                    shadow.localPosition = transJson.getPosition();
                    // Adding collider to block. Do not move this cod, because shadows need to be 100% without colliders!
                    pBlock.gameObject.AddComponent<MeshCollider>();
                    blockPickerScr.availableBlocks.Add(transJson.name);
                }
                Vector3 shadowYTrans = pS.localPosition;
                // The shadow container is offset by 0.0005 in z so shadows do not share the
                // blocks' plane.
                shadowYTrans.z += 0.0005f;
                pS.localPosition = shadowYTrans;


                // patternHolder Holder BEGIN
                blockLogic.allPatternModelsCount = bJson.blocks.Count;

                List<VertexModel> vList = new List<VertexModel>(bJson.data.Count);
                for (int k = 0; k < bJson.data.Count; k++) {
                    vList.Add(bJson.data[k].getVertexModel());
                }
                // The pattern's vertex data is stored on patternPlaceholder's BlockDataHolder.
                patternPlaceholder.gameObject.AddComponent<BlockDataHolder>().data = vList;
                // World-space bounds of the pattern. They start at the first vertex and grow over
                // every vertex without a middle point reference, so vList must not be empty.
                Bounds patternBounds = new Bounds(patternPlaceholder.TransformPoint(vList[0].localPosition), Vector3.zero);
                for (int k = 1; k < vList.Count; k++) {
                    if (!vList[k].middlePointRef.HasValue) {
                        patternBounds.Encapsulate(patternPlaceholder.TransformPoint(vList[k].localPosition));
                    }
                }

                // The needed size is measured from the origin to the farther edge on each axis.
                // Example: center.x -1 and extents.x 2 give neededX 3; with borders.x 2.5,
                // overflowX is 0.5.
                float neededX = Mathf.Abs(patternBounds.center.x) + patternBounds.extents.x;
                float neededY = Mathf.Abs(patternBounds.center.y) + patternBounds.extents.y;
                float overflowX = neededX - borders.x;
                float overflowY = neededY - borders.y;

                if (overflowX > 0f || overflowY > 0f) {
                    Vector3 camPosTrans = cachedTransform.position;
                    // Zooms out along the axis that overflows more in proportion to its border. z is
                    // scaled in proportion: a 10% overflow moves the camera 10% further back.
                    if (neededX / borders.x > neededY / borders.y) {
                        // Example: neededX 3, borders.x 2.5 and z -10 give a new z of 3 * -10 /
                        // 2.5 = -12.
                        camPosTrans.z = neededX * camPosTrans.z / borders.x;
                    }
                    else {
                        camPosTrans.z = neededY * camPosTrans.z / borders.y;
                    }
                    // A z above 7 rejects the level and ends the scene.
                    if (camPosTrans.z > 7f) {
                        Debug.LogError("Level is too big for your screen! Returning to Main Menu.");
                        ScreenFader.instance.InstantEndScene(ScreenFader.Scene.MenuScene);
                        return;
                    }
                    else {
                        cachedTransform.position = camPosTrans;
                        // Borders are recalculated at the new camera position for the collider,
                        // background and banner steps that follow.
                        CalcBorders();
                    }
                }
                // patternHolder Holder END
            }
        }

        // BEGIN BoxCollider for slide
        Vector3 topRight = mainCamera.ViewportToWorldPoint(new Vector3(1f, 1f, cachedTransform.position.z + 1));
        BoxCollider blockColl = GetComponent<BoxCollider>();
        // The collider spans twice the top-right corner's x and y, taken one unit beyond this
        // object's z, and has zero depth.
        blockColl.size = new Vector3(topRight.x * 2, topRight.y * 2, 0);
        // END BoxCollider for slide

        backgroundObj.localScale = new Vector3(borders.x * 0.38f / 1.739223f, 1f, borders.y * 0.38f / 1.739223f);

        // This runs last, after the early returns above, so skip state is computed only for a
        // scene that stays loaded.
        CalculateEssentials();
    }

    /// <summary>
    /// You might need to call it whenever you save something
    /// </summary>
    public void CalculateEssentials() {
        // A set with no saved progress starts at lastTrackedLevel -1, so level 0 counts as new.
        if (!MetadataDB.cachedSaveFile.setProgress.TryGetValue(lastSet.Value.ToString(), out setModel)) {
            setModel = new SetProgressModel();
            setModel.lastTrackedLevel = -1;
        }
        isNewTrackedLevel = lastLevel.Value > setModel.lastTrackedLevel;
        if (setModel.skipped != null) {
            isLevelMarkedAsSkipped = setModel.skipped.Contains(lastLevel.Value);
            // Skipping is allowed with fewer than three outstanding skips, or on a level already
            // passed. Example: with skipped {2,5,7} and lastTrackedLevel 8, level 9 cannot be
            // skipped but level 5 can.
            if (setModel.skipped.Count < 3 || !isNewTrackedLevel) {
                canSkipLevel = true;
            }
        }
        else {
            canSkipLevel = true;
        }
        // The button stays interactable. Swapping the normal and disabled colours only makes it
        // look disabled, and FinishLevel shows the warning when it is pressed.
        if (!canSkipLevel) {
            ColorBlock skipColor = skipButton.colors;
            Color tempColor = skipColor.normalColor;
            skipColor.normalColor = skipColor.disabledColor;
            skipColor.disabledColor = tempColor;
            skipButton.colors = skipColor;
        }
    }

    void Start() {

        if (currentMode == ModeType.SinglePlayer || currentMode == ModeType.OnlinePlayer) {
            Vector2 bannerSize;
            // A 320 by 50 banner scaled by DPI/160; at 320 DPI it measures 640 by 100 pixels.
            if (MetadataDB.screenDPI > 0f) {
                bannerSize = new Vector2(320f * MetadataDB.screenDPI / 160f, 50f * MetadataDB.screenDPI / 160f);
            }
            else {
                Debug.LogWarning("DPI is not a positive number! Using failsafe values!");
                bannerSize = new Vector2(320f, 50f);
            }

            // Right side point of the banner with 50 height (320f - width)
            Vector3 rightSidePoint = mainCamera.ViewportToScreenPoint(new Vector3(0.5f, 1f, cachedTransform.position.z));
            // rightSidePoint starts at the top centre of the screen, with this object's z as its
            // depth; rSPWorld_Full is that point in world space.
            Vector3 rSPWorld_Full = mainCamera.ScreenToWorldPoint(rightSidePoint);
            // Half a banner down is the banner's centre line.
            rightSidePoint.y -= (bannerSize.y / 2);
            Vector3 rSPWorld = mainCamera.ScreenToWorldPoint(rightSidePoint);
            // trueHeight is the world distance covered by half the banner height.
            float trueHeight = rSPWorld_Full.y - mainCamera.ScreenToWorldPoint(rightSidePoint).y;
            // rSPWorld has the TRUE height, and the FULL width of the banner

            // Left side point
            Vector3 leftSidePoint = rightSidePoint;
            leftSidePoint.y -= bannerSize.y / 2;
            Vector3 sPWorldBottom = mainCamera.ScreenToWorldPoint(leftSidePoint);
            // Moves left by half the width minus half the height, to the centre of the capsule's
            // left end, whose radius trueHeight reaches the banner's left edge. Example at 160
            // DPI: 160 - 25 = 135 pixels left of centre.
            rightSidePoint.x -= (bannerSize.x / 2 - bannerSize.y / 2);
            Vector3 lSPWorld = mainCamera.ScreenToWorldPoint(rightSidePoint);
            float trueWidth = Mathf.Abs(rSPWorld.x - lSPWorld.x);

            // Moves right by the width minus the height, to the mirrored point on the right side.
            rightSidePoint.x += bannerSize.x - bannerSize.y;
            Vector3 rSPWorldEnd = mainCamera.ScreenToWorldPoint(rightSidePoint);

            // Ads are allowed only when no collider in layer mask 2048 overlaps the capsule that
            // covers the banner.
            allowAds = !Physics.CheckCapsule(lSPWorld, rSPWorldEnd, trueHeight, 2048);

            if (allowAds) {
                // A box centred on the banner centre: its width spans between the capsule end
                // centres and its height is the full banner height.
                adBounds = new Bounds(rSPWorld, new Vector3(trueWidth * 2, trueHeight * 2, 1f));
                adBounds_E = rSPWorldEnd;
                adBounds_W = lSPWorld;
                adBounds_S = sPWorldBottom;
            }
        }

    }

    /// <summary>
    /// Shows tutorial 0 only on a first play of level 0, when help is not hidden globally and that
    /// tutorial was never dismissed. A missing entry reads as not dismissed. Returns whether the
    /// tutorial was shown.
    /// </summary>
    public bool SpawnTutorialMessages() {
        bool showTutorial = false;
        spawnedTutorialId = -1;
        if (!MetadataDB.helpHidden && isNewTrackedLevel && lastLevel.Value == 0) {
            bool isMessageHidden;
            MetadataDB.cachedSaveFile.tutorialHidden.TryGetValue((0).ToString(), out isMessageHidden);
            if (!isMessageHidden) {
                showTutorial = true;
                spawnedTutorialId = 0;
                // Spawn
                RectTransform spawnedHelper = Instantiate(tutorials[0]) as RectTransform;
                spawnedHelper.SetParent(canvas, false);
                spawnedHelper.SetAsLastSibling();
            }
        }
        return showTutorial;
    }

    /// <summary>
    /// skip is true for the skip button and false for a completed level.
    /// </summary>
    public void FinishLevel(bool skip) {
        if (skip) {
            // A skip under the global input lock is ignored; a refused skip only shows a warning
            // and changes nothing.
            if (!InputSupervisor_v2.globalLock) {
                // GUI BUTTON SOUND
                MusicManager.PlayTap();
                // SIMPLE GUI BUTTON SOUND

                if (!canSkipLevel) {
                    NotificationCenter.instance.CreateNew(NotificationCenter.Severity.Normal, NotificationCenter.Style.Warning, NotificationCenter.Length.Long, MetadataDB.LANG.SKIPS_USED);
                    return;
                }
            }
            else {
                return;
            }
        }

        bool saveNow = false;

        if (spawnedTutorialId > -1) {
            // A tutorial that has been shown once is marked as dismissed.
            MetadataDB.cachedSaveFile.tutorialHidden[spawnedTutorialId.ToString()] = true;
            saveNow = true;
        }

        if (!skip) {
            // Completing a skipped level removes it from skipped. An empty list is stored as null,
            // which the set-complete check below reads as no outstanding skips.
            if (isLevelMarkedAsSkipped) {
                setModel.skipped.Remove(lastLevel.Value);
                if (setModel.skipped.Count == 0) {
                    setModel.skipped = null;
                }
                MetadataDB.cachedSaveFile.setProgress[lastSet.Value.ToString()] = setModel;
                saveNow = true;
            }
            else if (isNewTrackedLevel) {
                setModel.lastTrackedLevel = lastLevel.Value;
                MetadataDB.cachedSaveFile.setProgress[lastSet.Value.ToString()] = setModel;
                saveNow = true;

                if (lastSet.Value == 1 && lastLevel.Value == 33) {
                    MetadataDB.GPGSOps.ActivateAchievementOrSendToQueue("ACHIEVEMENT_ID_1", 100);
                }

                // New achievements
                if (lastLevel.Value == 0) {
                    MetadataDB.GPGSOps.ActivateAchievementOrSendToQueue("ACHIEVEMENT_ID_2", 100);
                }

                // The last level of the set was completed without any skip ever being recorded for
                // this set.
                if (!setModel.everSkipped && lastLevel.Value + 1 == MetadataDB.Sets[lastSet.Value].levelCount) {
                    MetadataDB.GPGSOps.ActivateAchievementOrSendToQueue("ACHIEVEMENT_ID_3", 100);
                }
            }

            if (isLevelMarkedAsSkipped || isNewTrackedLevel) {
                // The full-set achievement needs no outstanding skips and the set's last level as
                // the tracked level. Example: levelCount 40, lastTrackedLevel 39 and skipped null.
                // Only sets 0 to 2 have a key.
                if (setModel.skipped == null && setModel.lastTrackedLevel + 1 == MetadataDB.Sets[lastSet.Value].levelCount) {
                    string achievKey = string.Empty;
                    switch (lastSet.Value) {
                        case 0:
                            achievKey = "ACHIEVEMENT_ID_4";
                            break;
                        case 1:
                            achievKey = "ACHIEVEMENT_ID_5";
                            break;
                        case 2:
                            achievKey = "ACHIEVEMENT_ID_6";
                            break;
                    }
                    if (!string.IsNullOrEmpty(achievKey)) {
                        MetadataDB.GPGSOps.ActivateAchievementOrSendToQueue(achievKey, 100);
                    }
                }
            }
        }
        else {
            // Only a new level is recorded as skipped; skipping a level already passed saves no
            // progress.
            if (isNewTrackedLevel) {
                if (setModel.skipped == null) {
                    setModel.skipped = new List<int>();
                }
                setModel.skipped.Add(lastLevel.Value);
                setModel.lastTrackedLevel = lastLevel.Value;
                setModel.everSkipped = true;
                MetadataDB.cachedSaveFile.setProgress[lastSet.Value.ToString()] = setModel;
                saveNow = true;
            }
        }

        if (skip) {
            // A skip keeps the board through DumpCurrentBlockCache, and a completion clears it;
            // BlockPicker.Start restores blocks from the cache file in single-player mode.
            blockLogic.DumpCurrentBlockCache();
        }
        else {
            blockLogic.CleanCurrentBlockCache();
        }

        if (saveNow) {
            // The save is written only when something above changed.
            MetadataDB.FlushCachedSaveFile(MetadataDB.useCloudSave);
        }

        SetsModel curSet = MetadataDB.Sets[lastSet.Value];
        if (lastLevel.Value + 1 < curSet.levelCount) {
            // lastLevel advances before the scene change so the next Awake loads the next level;
            // after the set's last level, the menu loads instead.
            lastLevel = lastLevel.Value + 1;
            ScreenFader.instance.EndSceneTrigger(ScreenFader.Scene.GameLevelScene);
        }
        else {
            ScreenFader.instance.EndSceneTrigger(ScreenFader.Scene.MenuScene);
        }
    }

    public BlockPicker blockPickerScr;
    public Transform patternPlaceholder;
    public Transform patternBlock;
    public Transform backgroundObj;
    /// <summary>
    /// Set by CalcBorders; being static, it keeps its value across scenes until it is recalculated.
    /// </summary>
    public static Vector2 borders;
}
