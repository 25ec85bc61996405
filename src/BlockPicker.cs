/*
 * Runs the block picker. It is a three-slot carousel over availableBlocks, with the current block
 * in the middle slot and its wrapped neighbours on either side. It also spawns the current block
 * onto the board when it is dragged out. Start fills the list: in editor modes it holds every
 * model, and otherwise it keeps what GameFramework.Awake added, minus blocks restored from the
 * single-player cache. Start then shuffles the list and draws the slots. SpawnBlock builds a board
 * block with its "flat" child and marker children, and can hand it to BlockLogic as the held
 * hitBlock. spawnLock lets one drag spawn at most one block, until OnPointerUp clears it.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using JsonFx.Json;

public class BlockPicker : MonoBehaviour {

    /// <summary>
    /// Indexed by block name as a number: RefreshAB parses each name in availableBlocks with
    /// int.Parse and uses the result as the index here.
    /// </summary>
    public Sprite[] blockModelsSprites;

    /// <summary>
    /// The three carousel slots: 0 is left, 1 is the middle (current) block, 2 is right.
    /// </summary>
    public Image[] img;

    public Camera mainCamera;

    public Transform blockPrefab;

    public Transform blockLogicTrans;

    public BlockLogic blockLogic;

    /// <summary>
    /// Names of the blocks still offered. In single-player and online-player modes a block is
    /// removed from this list when it is dragged out.
    /// </summary>
    public List<string> availableBlocks;

    /// <summary>
    /// Can fall outside the list's range after OnClick or a removal; RefreshAB wraps it back
    /// through CorrectIndexAB before using it.
    /// </summary>
    public int aB_currentIndex;

    private CanvasGroup blockPickerCG;

    public Animator canvasAnim;
    /// <summary>
    /// Screen-space corner computed in Awake from the picker's size; OnPointerDrag compares pointer
    /// positions against it.
    /// </summary>
    public Vector2 hotZone;

    private bool spawnLock;
    /// <summary>
    /// The indexes into availableBlocks shown by slots 0, 1 and 2.
    /// </summary>
    private int[] aB_Indexes;

    public static int hideUIHash;
    private static Color blockColorFade;
    private static Color blockColorFadeFull;

    #region Custom Functions
    void Awake() {
        // The rect size is multiplied by the canvas scale factor to get pixels, so hotZone can be
        // compared directly with pointer screen positions.
        Vector2 rectSize = GetComponent<RectTransform>().rect.size * GetComponentInParent<Canvas>().scaleFactor;
        hotZone = new Vector2(MetadataDB.screenWidth - rectSize.x, rectSize.y);
        blockPickerCG = GetComponent<CanvasGroup>();
        aB_Indexes = new int[3];
        // These statics are shared by every instance; the zero check sets them only on the first
        // Awake.
        if (hideUIHash == 0) {
            hideUIHash = Animator.StringToHash("HideUI");
            blockColorFade = new Color(1, 1, 1, 0.588235f);
            blockColorFadeFull = new Color(1, 1, 1, 0f);
        }
    }

    void Start() {

        if (GameFramework.currentMode == GameFramework.ModeType.DevEditor || GameFramework.currentMode == GameFramework.ModeType.OnlineEditor) {
            // Editor modes offer every block model, in model order until the shuffle below.
            availableBlocks = new List<string>(MetadataDB.blockModels.Count);
            for (int k = 0; k < MetadataDB.blockModels.Count; k++) {
                availableBlocks.Add(MetadataDB.blockModels[k].name);
            }
        }
        else if (GameFramework.currentMode == GameFramework.ModeType.SinglePlayer && System.IO.File.Exists(blockLogic.fullPathToBlockCacheFile)) {
            // Uses Object Data Model. Loads the entire file in memory. 

            BlockCacheWrapper blockCache;
            try {
                string ctext = System.IO.File.ReadAllText(blockLogic.fullPathToBlockCacheFile, System.Text.Encoding.UTF8);
                // The cache file holds base64 text of gzip-compressed JSON, so Dump.CompressIn
                // decodes it before parsing.
                blockCache = MetadataDB.jsonReader.Read<BlockCacheWrapper>(Dump.CompressIn(ctext));
            }
            // Catching all exceptions because there is no reliable way to check for content in the right structure and corrupted data. This is not an enterprise grade database...
            catch (System.Exception ex) {
                Debug.LogError("BlockCacheWrapper error. Removing corrupted cache file. Details: " + ex.Message);
                blockLogic.CleanCurrentBlockCache();
                blockCache = null;
            }

            if (blockCache != null) {
                for (int k = 0; k < blockCache.blockArray.Length; k++) {
                    TransformJSON transJson = blockCache.blockArray[k];
                    // Saved positions are board-local, so they go through
                    // blockLogicTrans.TransformPoint. Only the block at hitBlockIndex becomes the
                    // held block.
                    SpawnBlock(transJson.name, blockLogicTrans.TransformPoint(transJson.getPosition()), transJson.getRotation(), (blockCache.hitBlockIndex.HasValue && blockCache.hitBlockIndex.Value == k));
                    // Removing restored blocks keeps them from being offered again; Remove drops
                    // only the first entry with that name.
                    availableBlocks.Remove(transJson.name);
                }
                if (blockCache.hitBlockIndex.HasValue) {
                    // The held block is pushed by -hitBlockLocZ in z, the same offset a freshly
                    // dragged block gets.
                    Vector3 holderTrans = blockLogic.hitBlock.position;
                    holderTrans.z -= MetadataDB.hitBlockLocZ;
                    blockLogic.hitBlock.position = holderTrans;

                    blockLogic.HelperGUIShow(true);
                    canvasAnim.SetBool(hideUIHash, true);
                }
            }

        }

        // The shuffle runs before the first RefreshAB, so the slots are drawn from the final
        // order.
        availableBlocks.Shuffle();
        RefreshAB();
    }

    /// <summary>
    /// Wraps an index into the list's range: below zero gives the last index, past the end gives 0,
    /// and an empty list gives 0 either way. Example with 5 blocks: -1 gives 4, 5 gives 0, and 3
    /// stays 3.
    /// </summary>
    private int CorrectIndexAB(int index) {
        if (index < 0) {
            if (availableBlocks.Count > 0) {
                index = availableBlocks.Count - 1;
            }
            else {
                index = 0;
            }
        }
        else if (index > availableBlocks.Count - 1) {
            index = 0;
        }
        return index;
    }

    /// <summary>
    /// Hides the side slots that would repeat a block when fewer than three remain. With 2 blocks
    /// the right slot is hidden, and with 1 only the middle slot shows. Example with 2 blocks and
    /// current index 1: left is 0 and right wraps to 0, a duplicate of the left slot.
    /// </summary>
    private bool IsABAllowed(int i) {
        if (availableBlocks.Count >= 3) {
            return true;
        }
        if (availableBlocks.Count == 2) {
            if (i == 2) {
                return false;
            }
            else {
                return true;
            }
        }
        if (i == 1) {
            return true;
        }
        return false;
    }

    public void RefreshAB() {
        if (availableBlocks.Count > 0) {
            // blocksRaycasts serves as the shown flag; only the empty-list branch below turns it
            // off.
            if (!blockPickerCG.blocksRaycasts) {
                blockPickerCG.alpha = 1f;
                blockPickerCG.blocksRaycasts = true;
            }
            // The middle index is wrapped first, so the neighbours are computed from the corrected
            // value. Example with 4 blocks and index 4: middle becomes 0, left 3, right 1.
            aB_Indexes[1] = aB_currentIndex = CorrectIndexAB(aB_currentIndex);
            aB_Indexes[0] = CorrectIndexAB(aB_currentIndex - 1);
            aB_Indexes[2] = CorrectIndexAB(aB_currentIndex + 1);
            for (int i = 0; i < 3; i++) {
                if (IsABAllowed(i)) {
                    bool spriteEmpty = img[i].sprite == null;
                    // A null sprite means the slot was hidden and fully faded, so its tint is
                    // restored: faded for the side slots, white for the middle.
                    if (spriteEmpty) {
                        if (i != 1) {
                            img[i].color = blockColorFade;
                        }
                        else {
                            img[i].color = Color.white;
                        }
                    }
                    // The sprite is replaced only when its name differs from the block name the
                    // slot should show.
                    if (spriteEmpty || img[i].sprite.name != availableBlocks[aB_Indexes[i]]) {
                        img[i].sprite = blockModelsSprites[int.Parse(availableBlocks[aB_Indexes[i]])];
                    }
                }
                else {
                    img[i].sprite = null;
                    img[i].color = blockColorFadeFull;
                }
            }
        }
        else {
            for (int i = 0; i < 3; i++) {
                img[i].sprite = null;
                img[i].color = blockColorFadeFull;
            }
            // With no blocks left, the group becomes invisible and stops taking raycasts, so
            // clicks and drags no longer reach it.
            blockPickerCG.alpha = 0f;
            blockPickerCG.blocksRaycasts = false;
        }
    }

    /// <summary>
    /// Builds a board block from a model name: a mesh object parented to the board, plus a "flat"
    /// child that carries the flat mesh, a collider and one marker child per vertex pair. The flat
    /// child's BlockDataHolder keeps the vertex list. In that list, each marker number equals the
    /// child index that DumpLevel reads back with GetChild.
    /// </summary>
    public void SpawnBlock(string modelName, Vector3 pos, Quaternion rot, bool autoSetAsHitBlock = false) {
        Transform blockTrans = Instantiate(blockPrefab, pos, rot) as Transform;
        blockTrans.parent = blockLogicTrans;
        blockTrans.name = modelName;
        blockTrans.tag = blockLogicTrans.tag;
        // Layer 0 marks board blocks; DumpLevel skips every board child on any other layer.
        blockTrans.gameObject.layer = 0;
        blockTrans.GetComponent<MeshFilter>().mesh = MetadataDB.blockModels.Find(i => i.name == modelName);
        Mesh flatMesh = MetadataDB.blockModelsAll.Find(i => i.name == modelName + "_flat");
        var flatMeshObj = new GameObject("flat");
        var flatTrans = flatMeshObj.transform;
        flatTrans.localScale = MetadataDB.flatVectScale;
        // This is the first child added to the block, and DumpLevel reads it as GetChild(0).
        flatTrans.parent = blockTrans;
        flatTrans.localPosition = Vector3.zero;
        flatTrans.localRotation = Quaternion.identity;
        flatMeshObj.AddComponent<MeshFilter>().mesh = flatMesh;
        flatMeshObj.gameObject.AddComponent<MeshCollider>();
        flatMeshObj.layer = 10;
        flatMeshObj.tag = blockLogicTrans.tag;
        blockTrans.localScale = Vector3.one;

        // Keyed by each vertex colour's red channel. The sorted keys set the vertex order, and a
        // repeated red value keeps only its first vertex. Vertices with red 200 or above are left
        // out.
        SortedDictionary<byte, Vector3> dict = new SortedDictionary<byte, Vector3>();
        Vector3[] verts = flatMesh.vertices;
        Color32[] vertexColor32 = flatMesh.colors32;
        for (int k = 0; k < verts.Length; k++) {
            if (vertexColor32[k].r < 200 && !dict.ContainsKey(vertexColor32[k].r)) {
                dict.Add(vertexColor32[k].r, verts[k]);
            }
        }

        List<Vector3> normalizedVertexList = new List<Vector3>(dict.Values);
        List<VertexModel> modelList = new List<VertexModel>(normalizedVertexList.Count);
        int ref_point_keeper = 0;
        // Pairs consecutive vertices. Each odd position k gets a marker child at vertex k that
        // faces vertex k-1, and its VertexModel stores the marker's number; even positions store
        // no reference. Example with four kept vertices: k=1 makes marker "0" facing vertex 0, and
        // k=3 makes marker "1" facing vertex 2.
        for (int k = 0; k < normalizedVertexList.Count; k++) {
            if ((k + 1) % 2 == 0) {
                Transform target = new GameObject(ref_point_keeper.ToString()).transform;
                target.parent = flatTrans;
                target.localPosition = normalizedVertexList[k];
                target.LookAt(flatTrans.TransformPoint(normalizedVertexList[k - 1]));
                modelList.Add(new VertexModel(normalizedVertexList[k], ref_point_keeper));
                ref_point_keeper++;
            }
            else {
                modelList.Add(new VertexModel(normalizedVertexList[k], null));
            }
        }

        BlockDataHolder holder = flatMeshObj.AddComponent<BlockDataHolder>();
        holder.data = modelList;

        // When the block becomes the held block, its holder and flat-mesh bounds go to BlockLogic
        // along with it.
        if (autoSetAsHitBlock) {
            blockLogic.hitBlock = blockTrans;
            blockLogic.hitBlockDataHolder = holder;
            blockLogic.hBlockSMeshBounds = flatMesh.bounds;
        }
    }

    #endregion

    #region Button Functions

    /// <summary>
    /// Slot 0 steps left and any other id steps right; RefreshAB wraps the index.
    /// </summary>
    public void OnClick(int imgId) {
        if (InputSupervisor_v2.globalLock) {
            return;
        }
        if (imgId == 0) {
            aB_currentIndex--;
        }
        else {
            aB_currentIndex++;
        }
        RefreshAB();
    }

    public void OnPointerDrag(BaseEventData baseEventData) {
        if (!spawnLock && !InputSupervisor_v2.globalLock) {
            PointerEventData evtData = baseEventData as PointerEventData;
            // A spawn happens only after the pointer leaves the picker's rectangle, that is, moves
            // left of hotZone.x or above hotZone.y.
            if (evtData.position.x < hotZone.x || evtData.position.y > hotZone.y) {
                // Only one block can be held at a time.
                if (availableBlocks.Count > 0 && blockLogic.hitBlock == null) {
                    spawnLock = true;
                    canvasAnim.SetBool(hideUIHash, true);
                    // The name is read before RemoveAt. After the removal, the same index points
                    // to the next block, and RefreshAB wraps it if it was the last. Editor modes
                    // keep the block in the list.
                    string modelName = availableBlocks[aB_currentIndex];
                    if (GameFramework.currentMode == GameFramework.ModeType.SinglePlayer || GameFramework.currentMode == GameFramework.ModeType.OnlinePlayer) {
                        availableBlocks.RemoveAt(aB_currentIndex);
                        RefreshAB();
                    }

                    // The spawn depth uses the same hitBlockLocZ offset in front of the board as a
                    // restored held block.
                    SpawnBlock(modelName, mainCamera.ScreenToWorldPoint(new Vector3(evtData.position.x, evtData.position.y, blockLogicTrans.position.z - MetadataDB.hitBlockLocZ)), Quaternion.identity, true);

                    blockLogic.timer = Time.time - 0.2f;
                    blockLogic.movePermission = true;
                    blockLogic.allowInput = true;
                }
            }
        }
    }

    public void OnPointerUp() {
        // Unlocks spawning for the next drag.
        spawnLock = false;
    }
    #endregion
}
