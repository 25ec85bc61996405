/*
 * Handles touch control of puzzle blocks on the board this component sits on. A touch selects a
 * block on layer 10. Dragging moves it inside the play borders and around the ad area, the helper
 * arrow rotates it, and a quick tap flips it or settles it. Settling runs ProcessLogic, which
 * tries to snap the block onto a neighbour or the pattern by matching middle points and vertices,
 * writes the accepted pose into the block's BlockDataHolder, and in player modes checks whether
 * every piece now covers the pattern. Update, OnTouchBegan and ProcessLogic share the selection
 * state (hitBlock, timer, movePermission, rotateMode, standbySelect), so SetAsHitBlock must run
 * before anything that reads hitBlock or its mesh bounds. On pause, the layout of the board's
 * default-layer children is written as compressed JSON, or the cache file is deleted when there
 * are none.
 */
using JsonFx.Json;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class BlockLogic : MonoBehaviour
{
  /// <summary>
  /// Update ignores touches while this is false; code here only ever sets it to false: in Awake,
  /// when a touch begins on something that is not a block, when a touch ends, and when a placement
  /// fails during a switch to another block.
  /// </summary>
  public bool allowInput;
  public BlockPicker blockPickerScr;
  /// <summary>
  /// Arrow shown next to the selected block; it is parented to that block while visible and back to
  /// the board when hidden.
  /// </summary>
  public Transform helperGUI;
  public SpriteRenderer helperGUIArrowRenderer;
  public const float offsetDistance = 0.01f;
  /// <summary>
  /// Radius of the overlap sphere placed on each vertex of the selected block in ProcessLogic to
  /// find neighbouring blocks.
  /// </summary>
  public const float ovrSph_From_Every_Vertex = 0.25f;
  /// <summary>
  /// Radius used to test whether the block's flat model centre sits over the pattern layer.
  /// </summary>
  public const float isPattDetected_Sphere = 0.06f;
  /// <summary>
  /// Compared against squared distances, so middle points up to about 0.71 units apart (0.5
  /// squared) are considered for snapping.
  /// </summary>
  public const float middlePointDist_Area = 0.5f;
  /// <summary>
  /// Radius used by the completion check when testing each placed block's centre and vertices
  /// against the pattern layer.
  /// </summary>
  public const float victoryVertexPatternCheckSphere = 0.02f;
  /// <summary>
  /// Degrees; middle points whose facings differ by at most this much count as parallel in
  /// ProcessLogic.
  /// </summary>
  public const float angleLimit_Inside = 22f;
  /// <summary>
  /// CanWeMoveThere shrinks the flat model to 93% of its scale so blocks that only touch edge to
  /// edge are not treated as overlapping; the next two constants are the sphere and capsule radii
  /// of its casts.
  /// </summary>
  public const float CWMT_FlatScale = 0.93f;
  public const float CWMT_SphScale = 0.06f;
  public const float CWMT_CapsuleScale = 0.005f;
  /// <summary>
  /// Bounds of the arrow sprite, read once in Awake; 1.45 times its y extent is the gap kept
  /// between the arrow and the block.
  /// </summary>
  private Bounds helperGUILocalBounds;
  public GameFramework gameFramework;
  public Camera mainCamera;
  private Transform cachedTransform;
  public int allPatternModelsCount;
  public string fullPathToBlockCacheFile;
  /// <summary>
  /// Set to 158 in Awake, which is 180 minus angleLimit_Inside, so facings within 22 degrees of
  /// opposite count as facing each other.
  /// </summary>
  public float angleLimit_Outside;
  /// <summary>
  /// Set when a touch begins on the rotation arrow; it makes drags rotate the block and makes a
  /// quick tap flip it instead of placing it.
  /// </summary>
  private bool rotateMode;
  private bool helperGUIStatus;
  private bool standbySelectReady;
  /// <summary>
  /// Z angle, in block space, of the arrow's direction; it is subtracted while rotating so the
  /// arrow, not the block's up axis, follows the finger.
  /// </summary>
  private float nonOutwardsDir;
  /// <summary>
  /// Time of the last failed placement that did not warn, or 0 right after a warning was shown; see
  /// the end of ProcessLogic.
  /// </summary>
  private float lastTimeWarning;
  /// <summary>
  /// Another block touched while one is selected; it becomes the selection once ProcessLogic
  /// accepts the current block.
  /// </summary>
  private Transform standbySelect;
  /// <summary>
  /// Time the current touch counts from; null makes both the hold test and the quick tap test fail.
  /// A new selection backdates it by 0.2 s, so the hold threshold is reached 0.2 s earlier.
  /// </summary>
  public float? timer;
  /// <summary>
  /// While true and the touch has been held long enough, drags move the selected block.
  /// </summary>
  public bool movePermission;
  public Transform hitBlock;
  public BlockDataHolder hitBlockDataHolder;
  /// <summary>
  /// Mesh bounds of the selected block in mesh-local space, used to place the arrow.
  /// </summary>
  public Bounds hBlockSMeshBounds;
  /// <summary>
  /// Whether hGUIArrowRepop holds an arrow pose to reuse the next time the arrow is shown.
  /// </summary>
  public bool hGUIArrowRepopStatus;
  private Vector3Quaternion hGUIArrowRepop;
  /// <summary>
  /// When true, rotation drags snap the block to multiples of 45 degrees instead of easing toward
  /// the finger.
  /// </summary>
  public bool rot45only;
  public Button rot45button;
  /// <summary>
  /// Chooses which bounds BoundryCheck tests: the arrow sprite or the selected block's outline.
  /// </summary>
  private enum BoundryType
  {
    HelperGUI,
    HitBlock,
  }

  /// <summary>
  /// Shared by all instances and hashed only once, in the first Awake.
  /// </summary>
  public static int endAnimationHash;

  /// <summary>
  /// Ignored while the global input lock is held; the button shows white when 45 degree snapping is
  /// on and black when it is off.
  /// </summary>
  public void FlipRot45Value()
  {
    if (!InputSupervisor_v2.globalLock)
    {
      rot45only = !rot45only;
      ColorBlock colors = rot45button.colors;
      Color color;
      if (rot45only)
      {
        color = Color.white;
        colors.highlightedColor = color;
        colors.normalColor = color;
      }
      else
      {
        color = Color.black;
        colors.highlightedColor = color;
        colors.normalColor = color;
      }
      rot45button.colors = colors;
      MusicManager.PlayTap();
    }
  }

  private void Awake()
  {
    cachedTransform = transform;
    hitBlock = null;
    allowInput = false;
    rotateMode = false;
    rot45only = false;
    hGUIArrowRepopStatus = false;
    this.timer = null;
    standbySelect = null;
    standbySelectReady = false;
    // The arrow's bounds are taken here, before it is ever moved or parented to a block.
    helperGUILocalBounds = helperGUIArrowRenderer.bounds;
    angleLimit_Outside = 158f;
    if (endAnimationHash == 0)
      endAnimationHash = Animator.StringToHash("EndAnimation");
    // Only single player gets a cache path, built from the cache folder, set and level, e.g.
    // cachePath followed by "2.5.json"; other modes leave the field as it was.
    switch (GameFramework.currentMode)
    {
      case GameFramework.ModeType.SinglePlayer:
        fullPathToBlockCacheFile = string.Format("{0}{1}.{2}.json", MetadataDB.cachePath, GameFramework.lastSet.Value.ToString(), GameFramework.lastLevel.Value.ToString());
        break;
    }
  }

  /// <summary>
  /// Moves the point one unit toward -z and adds one of eight small shifts that step clockwise
  /// round an octagon from the lower left (offset 0 gives (-0.01, -0.005), offset 3 gives (0.005,
  /// 0.01)), turned by rotCorrection; any other offset adds no shift.
  /// </summary>
  public Vector3 ApplyOffset(Vector3 origin, int offset, Quaternion rotCorrection)
  {
    origin += Vector3.back;
    Vector3 shift = Vector3.zero;
    switch (offset)
    {
    case 0:
      shift.y += -0.005f;
      shift.x += -0.01f;
      break;
    case 1:
      shift.y += 0.005f;
      shift.x += -0.01f;
      break;
    case 2:
      shift.y += 0.01f;
      shift.x += -0.005f;
      break;
    case 3:
      shift.y += 0.01f;
      shift.x += 0.005f;
      break;
    case 4:
      shift.y += 0.005f;
      shift.x += 0.01f;
      break;
    case 5:
      shift.y += -0.005f;
      shift.x += 0.01f;
      break;
    case 6:
      shift.y += -0.01f;
      shift.x += 0.005f;
      break;
    case 7:
      shift.y += -0.01f;
      shift.x += -0.005f;
      break;
    }
    return origin + rotCorrection * shift;
  }

  private void OnApplicationPause(bool pauseState)
  {
    // Saves only when the app is being paused, not when it resumes.
    if (!pauseState)
      return;
    DumpCurrentBlockCache();
  }

  /// <summary>
  /// Writes each default-layer child's transform relative to the board, plus the selected block's
  /// index in that list, as compressed JSON to the cache path.
  /// </summary>
  public void DumpCurrentBlockCache()
  {
    List<TransformJSON> transformJsonList = new List<TransformJSON>(cachedTransform.childCount);
    int? hitBlockIndex = null;
    int? hitBlockId = null;
    if (hitBlock != null)
      hitBlockId = hitBlock.GetInstanceID();
    foreach (Transform child in cachedTransform)
    {
      if (child.gameObject.layer == 0)
      {
        transformJsonList.Add(new TransformJSON(child, cachedTransform, child.name));
        // The selected block's id is cleared after its match, so later children are not compared
        // against it.
        if (hitBlockId.HasValue && hitBlockId.Value == child.GetInstanceID())
        {
          hitBlockIndex = transformJsonList.Count - 1;
          hitBlockId = null;
        }
      }
    }
    // With nothing to save, the old cache file is removed instead of writing an empty list.
    if (transformJsonList.Count > 0)
    {
      string contents = Dump.CompressOut(MetadataDB.jsonWriter.Write(new BlockCacheWrapper(hitBlockIndex, transformJsonList.ToArray())));
      // Creating the folder first lets WriteAllText succeed when the cache folder does not exist
      // yet.
      Directory.CreateDirectory(MetadataDB.cachePath);
      File.WriteAllText(fullPathToBlockCacheFile, contents, System.Text.Encoding.UTF8);
    }
    else
      CleanCurrentBlockCache();
  }

  public void CleanCurrentBlockCache()
  {
    // A missing file is not an error for File.Delete; only a missing folder throws, and that
    // exception is ignored.
    try
    {
      File.Delete(fullPathToBlockCacheFile);
    }
    catch (DirectoryNotFoundException)
    {
    }
  }

  /// <summary>
  /// Runs a two-stage flip under the global input lock with the arrow hidden. Stage one eases the
  /// block from its pose to a point 0.5 units along -z, turned 90 degrees about y; stage two eases
  /// it back to its place, turned 180 degrees about y. X rotation is zeroed at both targets.
  /// </summary>
  private IEnumerator FlipBlock()
  {
    InputSupervisor_v2.globalLock = true;
    HelperGUIShow(false);
    Vector3 destPosition = hitBlock.localPosition;
    Quaternion destRotation = hitBlock.localRotation;
    Vector3 startPosition = destPosition;
    startPosition.z -= 0.5f;
    Vector3 rot = hitBlock.localEulerAngles;
    rot = new Vector3(0.0f, rot.y + 90f, rot.z);
    Quaternion startRotation = Quaternion.Euler(rot);
    rot = new Vector3(0.0f, rot.y + 90f, rot.z);
    Quaternion targetFullRot = Quaternion.Euler(rot);
    bool initStage = true;
    float direction = 0.0f;
    float flipTimer = MetadataDB.flipMoveTime;
    while (flipTimer > 0f)
    {
      flipTimer -= Time.smoothDeltaTime;
      float lerpFactor;
      // In stage one direction is 0, so the factor runs from near 1 down to 0 and the block
      // travels from its place to the raised pose; in stage two direction is 1 and the factor runs
      // from 0 to 1 back again. When the timer runs out, the factor snaps to direction.
      if (flipTimer > 0f)
        lerpFactor = Mathf.SmoothStep(0.0f, 1f, Mathf.Abs(direction - flipTimer / MetadataDB.flipMoveTime));
      else
        lerpFactor = direction;
      hitBlock.localPosition = Vector3.Lerp(startPosition, destPosition, lerpFactor);
      hitBlock.localRotation = Quaternion.Lerp(startRotation, destRotation, lerpFactor);
      // After stage one ends, the timer restarts and the destination becomes the 180 degree pose,
      // so the loop carries on into stage two.
      if (flipTimer <= 0f && initStage)
      {
        initStage = false;
        flipTimer = MetadataDB.flipMoveTime;
        direction = 1f;
        destRotation = targetFullRot;
      }
      yield return new WaitForEndOfFrame();
    }
    HelperGUIShow(true);
    InputSupervisor_v2.globalLock = false;
  }

  /// <summary>
  /// Fades the arrow toward alpha 1 when helperGUIStatus is set and toward 0 otherwise, at 4 alpha
  /// per second (about 0.25 s for a full fade). It then sets the exact value and deactivates the
  /// arrow if hidden. HelperGUIShow stops and restarts it by name, so only one fade runs.
  /// </summary>
  private IEnumerator HelperGUIFade()
  {
    float direction = 0.0f;
    if (helperGUIStatus)
      direction = 1f;
    while (Mathf.Abs(this.helperGUIArrowRenderer.color.a - direction) > 0.01f)
    {
      Color col = this.helperGUIArrowRenderer.color;
      col.a = Mathf.MoveTowards(this.helperGUIArrowRenderer.color.a, direction, 4f * Time.smoothDeltaTime);
      this.helperGUIArrowRenderer.color = col;
      yield return new WaitForEndOfFrame();
    }
    Color finalColor = helperGUIArrowRenderer.color;
    finalColor.a = direction;
    helperGUIArrowRenderer.color = finalColor;
    if (helperGUIStatus)
      yield break;
    helperGUI.gameObject.SetActive(false);
  }

  /// <summary>
  /// Showing parents the arrow to the selected block, clamps the block inside the borders and tries
  /// arrow positions in order: centred above the mesh bounds, then the pose kept from last time,
  /// then the side of the block that faces the board centre. Hiding reparents the arrow to the
  /// board and drops the kept pose.
  /// </summary>
  public void HelperGUIShow(bool show)
  {
    if (show)
    {
      helperGUIStatus = true;
      helperGUI.gameObject.SetActive(true);
      helperGUI.parent = hitBlock;
      helperGUI.localScale = Vector3.one;
      helperGUI.localRotation = Quaternion.identity;
      HelperGUI180();
      hitBlock.position = HitBlockPositionClamp(hitBlock.position);
      Vector3 center = hBlockSMeshBounds.center;
      // 1.45 times the arrow's half height; the same gap is used for the edge placement below.
      float arrowOffset = helperGUILocalBounds.extents.y * 1.45f;
      center.y = center.y + (hBlockSMeshBounds.extents.y + arrowOffset);
      helperGUI.localPosition = center;
      // The kept pose is reused only when the default position above the block is out of bounds;
      // if the default fits, the kept pose is discarded.
      if (hGUIArrowRepopStatus)
      {
        if (BoundryCheck(BlockLogic.BoundryType.HelperGUI))
        {
          helperGUI.localPosition = hGUIArrowRepop.position;
          helperGUI.localRotation = hGUIArrowRepop.rotation;
        }
        else
          hGUIArrowRepopStatus = false;
      }
      if (!hGUIArrowRepopStatus)
        nonOutwardsDir = 0.0f;
      // Still out of bounds or over the ad area, so the arrow moves to the edge of the block that
      // faces the board centre.
      if (BoundryCheck(BlockLogic.BoundryType.HelperGUI))
      {
        // Board origin in block space, with z dropped; outwardsDir points from the block's mesh
        // centre toward it.
        Vector3 worldCenter = hitBlock.InverseTransformPoint(cachedTransform.position);
        worldCenter.z = 0.0f;
        Vector3 outwardsDir = (worldCenter - hBlockSMeshBounds.center).normalized;
        Vector3 lookDir = hBlockSMeshBounds.center - worldCenter;
        Vector3 initialLookDir = lookDir;
        // Point in that direction at the length of the bounds' max corner vector; it is then
        // mapped onto the segment between the two bounds corners nearest the board centre.
        Vector3 edgePoint = hBlockSMeshBounds.center + outwardsDir * hBlockSMeshBounds.max.magnitude;
        List<Vector3> corners = new List<Vector3>(4);
        corners.Add(hBlockSMeshBounds.max);
        corners.Add(hBlockSMeshBounds.min);
        corners.Add(new Vector3(hBlockSMeshBounds.max.x, hBlockSMeshBounds.min.y));
        corners.Add(new Vector3(hBlockSMeshBounds.min.x, hBlockSMeshBounds.max.y));
        IOrderedEnumerable<Vector3> nearestCorners = corners.OrderBy(vect => (worldCenter - vect).sqrMagnitude);
        Vector3 cornerA = nearestCorners.ElementAt(0);
        Vector3 cornerB = nearestCorners.ElementAt(1);
        float lerpX = Mathf.InverseLerp(cornerA.x, cornerB.x, edgePoint.x);
        float lerpY = Mathf.InverseLerp(cornerA.y, cornerB.y, edgePoint.y);
        bool snappedToMiddle = false;
        // Each coordinate snaps to a corner (0 or 1), or, when it lies between 0.3 and 0.7, to the
        // edge midpoint: 0.42 becomes 0.5 and 0.8 becomes 1.
        if (lerpX > 0.3f && lerpX < 0.7f)
        {
          lerpX = 0.5f;
          snappedToMiddle = true;
        }
        else
          lerpX = Mathf.Round(lerpX);
        if (lerpY > 0.3f && lerpY < 0.7f)
        {
          lerpY = 0.5f;
          snappedToMiddle = true;
        }
        else
          lerpY = Mathf.Round(lerpY);
        edgePoint.x = Mathf.Lerp(cornerA.x, cornerB.x, lerpX);
        edgePoint.y = Mathf.Lerp(cornerA.y, cornerB.y, lerpY);
        // On a midpoint, the arrow is aimed straight out from the centre to that point instead of
        // along the original direction.
        if (snappedToMiddle)
        {
          outwardsDir = (edgePoint - hBlockSMeshBounds.center).normalized;
          lookDir = hBlockSMeshBounds.center - edgePoint;
        }
        Vector3 arrowPosition = edgePoint + outwardsDir * arrowOffset;
        this.helperGUI.localPosition = arrowPosition;
        Quaternion arrowRotation = Quaternion.LookRotation(lookDir, Vector3.forward);
        // Zeroing x and y keeps only the quaternion's turn about z.
        arrowRotation.x = 0.0f;
        arrowRotation.y = 0.0f;
        this.helperGUI.localRotation = arrowRotation;
        // nonOutwardsDir records the unsnapped direction when the arrow moved to a midpoint, and
        // otherwise the arrow's own z angle.
        if (snappedToMiddle)
        {
          Quaternion inwardRotation = Quaternion.LookRotation(initialLookDir, Vector3.forward);
          inwardRotation.x = 0.0f;
          inwardRotation.y = 0.0f;
          this.nonOutwardsDir = inwardRotation.eulerAngles.z;
        }
        else
          this.nonOutwardsDir = arrowRotation.eulerAngles.z;
        HelperGUI180();
        // The chosen pose is cached so the next show can reuse it.
        this.hGUIArrowRepopStatus = true;
        this.hGUIArrowRepop = new Vector3Quaternion(this.helperGUI.localPosition, this.helperGUI.localRotation);
      }
      this.StopCoroutine("HelperGUIFade");
      this.StartCoroutine("HelperGUIFade");
    }
    else
    {
      // Hiding an arrow that is already inactive does nothing.
      if (show || !this.helperGUI.gameObject.activeSelf)
        return;
      this.helperGUIStatus = false;
      this.hGUIArrowRepopStatus = false;
      // The arrow goes back under the board, so it is no longer carried by, or destroyed with, a
      // block.
      this.helperGUI.parent = this.cachedTransform;
      this.StopCoroutine("HelperGUIFade");
      this.StartCoroutine("HelperGUIFade");
    }
  }

  /// <summary>
  /// Returns true when the bounds overlap the ad area while ads are allowed, or reach past the
  /// borders, which are half sizes around the world origin. For example, borders.x 3, centre.x -2.5
  /// and extents.x 0.6 give 3.1 &gt; 3, so the result is true.
  /// </summary>
  private bool BoundryCheck(BlockLogic.BoundryType boundryType)
  {
    Bounds realHitBlockBounds;
    if (boundryType == BlockLogic.BoundryType.HelperGUI)
    {
      realHitBlockBounds = this.helperGUIArrowRenderer.bounds;
    }
    else
    {
      realHitBlockBounds = this.GetRealHitBlockBounds();
    }
    if (GameFramework.allowAds && realHitBlockBounds.Intersects(this.gameFramework.adBounds))
      return true;
    if ((double) Mathf.Abs(realHitBlockBounds.center.x) + (double) realHitBlockBounds.extents.x <= (double) GameFramework.borders.x)
      return (double) Mathf.Abs(realHitBlockBounds.center.y) + (double) realHitBlockBounds.extents.y > (double) GameFramework.borders.y;
    return true;
  }

  /// <summary>
  /// Turns the arrow 180 degrees about its up axis when the block is flipped, meaning its y angle
  /// lies between 179 and 181.
  /// </summary>
  private void HelperGUI180()
  {
    if (this.hitBlock.eulerAngles.y <= 179f || this.hitBlock.eulerAngles.y >= 181f)
      return;
    this.helperGUI.Rotate(Vector3.up, 180f);
  }

  /// <summary>
  /// Returns whether the flat model, shrunk during the test, hits no other layer 10 collider. It
  /// first casts a sphere at the model's centre, then a capsule along every edge from vertex i to
  /// i+1, wrapping from the last vertex back to vertex 0. Casts start 2 units along -z and sweep
  /// 2.5 units along +z. The model's scale is restored on every return.
  /// </summary>
  private bool CanWeMoveThere(List<VertexModel> vertexData, Transform flatModel)
  {
    flatModel.localScale = MetadataDB.flatVectScale * CWMT_FlatScale;
    List<RaycastHit> sphereHits = Physics.SphereCastAll(flatModel.position + Vector3.back * 2f, CWMT_SphScale, Vector3.forward, 2.5f, 1024).ToList();
    // The model's own collider is excluded.
    sphereHits.RemoveAll(g => g.transform.GetInstanceID() == flatModel.GetInstanceID());
    if (sphereHits.Count > 0)
    {
      flatModel.localScale = MetadataDB.flatVectScale;
      return false;
    }
    for (int index = 0; index < vertexData.Count; ++index)
    {
      int nextIndex = 0;
      if (index + 1 < vertexData.Count)
        nextIndex = index + 1;
      Vector3 capsuleStart = flatModel.TransformPoint(vertexData[index].localPosition) + Vector3.back * 2f;
      Vector3 capsuleEnd = flatModel.TransformPoint(vertexData[nextIndex].localPosition) + Vector3.back * 2f;
      List<RaycastHit> capsuleHits = Physics.CapsuleCastAll(capsuleStart, capsuleEnd, CWMT_CapsuleScale, Vector3.forward, 2.5f, 1024).ToList();
      capsuleHits.RemoveAll(g => g.transform.GetInstanceID() == flatModel.GetInstanceID());
      if (capsuleHits.Count > 0)
      {
        flatModel.localScale = MetadataDB.flatVectScale;
        return false;
      }
    }
    flatModel.localScale = MetadataDB.flatVectScale;
    return true;
  }

  /// <summary>
  /// Takes the collider object that holds BlockDataHolder; the selected block is its parent. The
  /// mesh bounds come from the first MeshFilter found under that parent.
  /// </summary>
  public void SetAsHitBlock(Transform newHitBlock)
  {
    hitBlockDataHolder = newHitBlock.GetComponent<BlockDataHolder>();
    hitBlockDataHolder.blockMoveTimer = null;
    hitBlock = newHitBlock.parent;
    hBlockSMeshBounds = hitBlock.GetComponentInChildren<MeshFilter>().sharedMesh.bounds;
  }

  public void OnTouchBegan(Touch touch)
  {
    // Sphere cast of radius 0.3 against every layer except 11 (mask -2049). With no selection, a
    // layer 10 hit selects that block and hides the picker UI; any other hit blocks input for the
    // rest of the touch.
    Ray ray = mainCamera.ScreenPointToRay(touch.position);
    RaycastHit hitInfo;
    if (!Physics.SphereCast(ray, 0.3f, out hitInfo, 10f, -2049))
      return;
    if (hitBlock == null)
    {
      if (hitInfo.transform.gameObject.layer == 10)
      {
        SetAsHitBlock(hitInfo.transform);
        timer = Time.time - 0.2f;
        movePermission = true;
        blockPickerScr.canvasAnim.SetBool(BlockPicker.hideUIHash, true);
      }
      else
        allowInput = false;
    }
    else
    {
      // With a block selected, a hit on the arrow enters rotate mode and a hit on the ground
      // forbids moving. A hit on the selected block allows dragging, and a different block more
      // than 1 unit away in the plane becomes the standby. Any other hit clears the timer, so
      // neither the hold test nor the tap test passes.
      timer = Time.time;
      if (hitInfo.collider.name == "RotationArrow")
        rotateMode = true;
      else if (hitInfo.collider.tag == "MapGround")
      {
        movePermission = false;
      }
      else
      {
        if (hitInfo.collider.tag == "BlockLogic" && hitInfo.transform.gameObject.layer == 10)
        {
          // A hit within MetadataDB.sqrMagDist of the selected block's pivot counts as touching
          // the selected block.
          if ((hitInfo.transform.position - hitBlock.position).sqrMagnitude <= MetadataDB.sqrMagDist)
          {
            movePermission = true;
            return;
          }
          Vector2 hitPos2D = new Vector2(hitInfo.transform.position.x, hitInfo.transform.position.y);
          Vector2 blockPos2D = new Vector2(hitBlock.position.x, hitBlock.position.y);
          // A block within 1 unit in the plane is not queued, but moving is still refused.
          if ((hitPos2D - blockPos2D).sqrMagnitude > 1f)
          {
            standbySelect = hitInfo.transform;
          }
          movePermission = false;
          return;
        }
        this.timer = null;
      }
    }
  }

  /// <summary>
  /// Axis-aligned world bounds of the block's outline. Vertex 0 always seeds the bounds, and later
  /// vertices are added only if they are not middle points; an empty data list throws.
  /// </summary>
  private Bounds GetRealHitBlockBounds()
  {
    Bounds bounds = new Bounds(this.hitBlock.TransformPoint(this.hitBlockDataHolder.data[0].localPosition), Vector3.zero);
    for (int index = 1; index < this.hitBlockDataHolder.data.Count; ++index)
    {
      if (!this.hitBlockDataHolder.data[index].middlePointRef.HasValue)
        bounds.Encapsulate(this.hitBlock.TransformPoint(this.hitBlockDataHolder.data[index].localPosition));
    }
    return bounds;
  }

  /// <summary>
  /// Clamps a pivot position so the block's outline stays inside the borders. pivotOffset corrects
  /// for a pivot away from the bounds centre on the side being approached: borders.x 3, extents.x
  /// 0.5, pivotOffset.x 0.2 and an x of 4 give a limit of 2.7, which puts the bounds centre at 2.5
  /// and its edge on 3.
  /// </summary>
  private Vector3 HitBlockPositionClamp(Vector3 touchWorld)
  {
    Bounds realHitBlockBounds = this.GetRealHitBlockBounds();
    Vector3 pivotOffset = this.hitBlock.position - realHitBlockBounds.center;
    float limitX = GameFramework.borders.x - realHitBlockBounds.extents.x + pivotOffset.x * Mathf.Sign(touchWorld.x);
    float limitY = GameFramework.borders.y - realHitBlockBounds.extents.y + pivotOffset.y * Mathf.Sign(touchWorld.y);
    touchWorld.x = Mathf.Clamp(touchWorld.x, -limitX, limitX);
    touchWorld.y = Mathf.Clamp(touchWorld.y, -limitY, limitY);
    // If the block's current outline overlaps the ad area, the point is pushed out past whichever
    // of the west, east or south anchors is nearest; ties go to the south branch.
    if (GameFramework.allowAds && realHitBlockBounds.Intersects(this.gameFramework.adBounds))
    {
      double distWest = (this.gameFramework.adBounds_W - touchWorld).sqrMagnitude;
      double distEast = (this.gameFramework.adBounds_E - touchWorld).sqrMagnitude;
      double distSouth = (this.gameFramework.adBounds_S - touchWorld).sqrMagnitude;
      if (distWest < distEast && distWest < distSouth)
      {
        float adLimit = this.gameFramework.adBounds.min.x - realHitBlockBounds.extents.x + pivotOffset.x * Mathf.Sign(touchWorld.x);
        touchWorld.x = Mathf.Clamp(touchWorld.x, -limitX, adLimit);
        touchWorld.y = Mathf.Clamp(touchWorld.y, -limitY, limitY);
      }
      else if (distEast < distWest && distEast < distSouth)
      {
        float adLimit = this.gameFramework.adBounds.max.x + realHitBlockBounds.extents.x + pivotOffset.x * Mathf.Sign(touchWorld.x);
        touchWorld.x = Mathf.Clamp(touchWorld.x, adLimit, limitX);
        touchWorld.y = Mathf.Clamp(touchWorld.y, -limitY, limitY);
      }
      else
      {
        float adLimit = this.gameFramework.adBounds.min.y - realHitBlockBounds.extents.y + pivotOffset.y * Mathf.Sign(touchWorld.y);
        touchWorld.x = Mathf.Clamp(touchWorld.x, -limitX, limitX);
        touchWorld.y = Mathf.Clamp(touchWorld.y, -limitY, adLimit);
      }
    }
    return touchWorld;
  }

  /// <summary>
  /// Reads only the first touch. While that touch begins or moves, a selected block is rotated,
  /// dragged or handed over to the standby block. When it ends, the block is dropped into the tray,
  /// flipped, placed or given its arrow, and the touch state is reset.
  /// </summary>
  private void Update()
  {
    if (Input.touchCount <= 0 || !this.allowInput)
      return;
    Touch touch = Input.GetTouch(0);
    Vector2 position = touch.position;
    if (touch.phase == TouchPhase.Began || touch.phase == TouchPhase.Moved)
    {
      if (this.hitBlock != null)
      {
        // ScreenToWorldPoint takes z as the distance from the camera, so the finger maps onto a
        // plane at that depth.
        Vector3 worldPoint = this.mainCamera.ScreenToWorldPoint(new Vector3(position.x, position.y, cachedTransform.position.z - MetadataDB.hitBlockLocZ));
        // A hold counts once more than MetadataDB.timeTapBorder seconds have passed since timer.
        bool heldLongEnough = this.timer.HasValue && (double) Time.time - (double) this.timer.Value > MetadataDB.timeTapBorder;
        if (this.rotateMode && heldLongEnough)
        {
          Vector3 from = worldPoint - this.hitBlock.position;
          int flipSign = 1;
          // For a flipped block, the arrow offset is applied with the opposite sign.
          if (this.hitBlock.localEulerAngles.y > 179f && this.hitBlock.localEulerAngles.y < 181f)
            flipSign = -1;
          // Builds the rotation that turns the block's up axis toward the finger, less the arrow's
          // angle nonOutwardsDir, and applies it on top of the current rotation.
          Quaternion towardsFinger = Quaternion.FromToRotation(this.hitBlock.up, from);
          Vector3 euler = towardsFinger.eulerAngles;
          euler.z -= this.nonOutwardsDir * flipSign;
          towardsFinger.eulerAngles = euler;
          Quaternion targetRotation = towardsFinger * this.hitBlock.rotation;
          // Free rotation eases at 5 times the frame time, while 45 degree mode jumps: an angle of
          // 100 degrees rounds to 2 × 45 = 90.
          if (!this.rot45only)
            targetRotation = Quaternion.Lerp(this.hitBlock.rotation, targetRotation, Time.smoothDeltaTime * 5f);
          float angleZ = targetRotation.eulerAngles.z;
          if (this.rot45only)
            angleZ = Mathf.Round(angleZ / 45f) * 45f;
          // X is forced to 0 and y is kept, so rotation only ever turns the block about z.
          this.hitBlock.eulerAngles = new Vector3(0.0f, this.hitBlock.eulerAngles.y, angleZ);
        }
        else if (this.movePermission && heldLongEnough)
        {
          if (this.helperGUIStatus)
            this.HelperGUIShow(false);
          Vector3 clampedPosition = this.HitBlockPositionClamp(worldPoint);
          // The block eases toward the clamped point at 7 times the frame time rather than jumping
          // there.
          this.hitBlock.position = Vector3.Lerp(this.hitBlock.position, clampedPosition, Time.smoothDeltaTime * 7f);
        }
        else if (this.standbySelect != null)
        {
          // The standby block is taken over 0.7 s past timer, or sooner once the finger is more
          // than 0.5 units (0.25 squared) from it; ProcessLogic then settles the current block
          // first.
          if (this.timer.HasValue && (double) Time.time - (double) this.timer.Value > 0.700000017881393)
          {
            this.standbySelectReady = true;
            this.ProcessLogic();
            return;
          }
          Vector2 standbyPos2D = new Vector2(this.standbySelect.position.x, this.standbySelect.position.y);
          Vector2 touchPos2D = new Vector2(worldPoint.x, worldPoint.y);
          if ((standbyPos2D - touchPos2D).sqrMagnitude > Mathf.Pow(0.5f, 2f))
          {
            this.standbySelectReady = true;
            this.ProcessLogic();
          }
        }
      }
    }
    else if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
    {
      if (this.hitBlock != null)
      {
        Vector3 localPosition = this.hitBlock.localPosition;
        // Puts the block back at the selection depth in z.
        localPosition.z = -MetadataDB.hitBlockLocZ;
        this.hitBlock.localPosition = localPosition;
        // A quick tap is a release before timeTapBorder has passed.
        bool quickTap = this.timer.HasValue && (double) Time.time - (double) this.timer.Value < MetadataDB.timeTapBorder;
        // Releasing a dragged block in the tray corner returns it to the tray. In player
        // modes its name is put back in the available list before the object is destroyed.
        if (this.movePermission && position.x > this.blockPickerScr.hotZone.x && position.y < this.blockPickerScr.hotZone.y)
        {
          if (GameFramework.currentMode == GameFramework.ModeType.SinglePlayer || GameFramework.currentMode == GameFramework.ModeType.OnlinePlayer)
          {
            this.blockPickerScr.availableBlocks.Add(this.hitBlock.name);
            this.blockPickerScr.RefreshAB();
          }
          if (this.helperGUIStatus)
            this.HelperGUIShow(false);
          Object.Destroy(this.hitBlock.gameObject);
          this.blockPickerScr.canvasAnim.SetBool(BlockPicker.hideUIHash, false);
        }
        else if (rotateMode && quickTap)
        {
          // A quick tap that began on the arrow flips the block, and a quick tap elsewhere tries
          // to place it; a longer release keeps the block selected and shows its arrow.
          StartCoroutine(FlipBlock());
        }
        else if (quickTap)
        {
          ProcessLogic();
        }
        else
        {
          HelperGUIShow(true);
        }
        // Every release clears the touch state and blocks further input.
        timer = null;
        this.rotateMode = false;
        this.standbySelect = null;
        this.standbySelectReady = false;
        this.movePermission = false;
        this.allowInput = false;
      }
    }
  }

  private void SendFinishLevel()
  {
    this.gameFramework.FinishLevel(false);
  }

  /// <summary>
  /// Tries to settle the selected block. The block is moved to z 0 for the physics tests, and the
  /// resulting pose is stored in BlockDataHolder as destPosition and destRotation with
  /// blockMoveTimer started. The transform itself is then restored to where it was.
  /// </summary>
  private void ProcessLogic()
  {
    if (this.helperGUIStatus)
      this.HelperGUIShow(false);
    Vector3 originalLocalPosition = this.hitBlock.localPosition;
    Vector3 flatLocalPosition = originalLocalPosition;
    flatLocalPosition.z = 0.0f;
    this.hitBlock.localPosition = flatLocalPosition;
    Quaternion savedRotation = new Quaternion();
    bool snapped = false;
    Transform flatModel = this.hitBlock.GetChild(0);
    List<VertexModel> ownVertices = this.hitBlockDataHolder.data;
    List<Collider> nearbyColliders = new List<Collider>();
    // InstantMovementNow is sent to every object under the board before the physics queries;
    // objects without a receiver are skipped.
    this.cachedTransform.BroadcastMessage("InstantMovementNow", SendMessageOptions.DontRequireReceiver);
    for (int vertexIndex = 0; vertexIndex < ownVertices.Count; ++vertexIndex)
    {
      Vector3 position = flatModel.TransformPoint(ownVertices[vertexIndex].localPosition);
      // Gathers distinct layer 10 colliders within 0.25 of any of the block's vertices, then drops
      // the block's own flat model.
      Collider[] colliderArray = Physics.OverlapSphere(position, ovrSph_From_Every_Vertex, 1024);
      for (int colliderIndex = 0; colliderIndex < colliderArray.Length; ++colliderIndex)
      {
        if (!nearbyColliders.Contains(colliderArray[colliderIndex]))
          nearbyColliders.Add(colliderArray[colliderIndex]);
      }
    }
    List<Transform> nearbyBlocks = new List<Transform>(nearbyColliders.Count);
    for (int colliderIndex = 0; colliderIndex < nearbyColliders.Count; ++colliderIndex)
    {
      if (nearbyColliders[colliderIndex].transform.GetInstanceID() != flatModel.GetInstanceID())
        nearbyBlocks.Add(nearbyColliders[colliderIndex].transform);
    }
    if (GameFramework.currentMode == GameFramework.ModeType.SinglePlayer || GameFramework.currentMode == GameFramework.ModeType.OnlinePlayer)
    {
      // In player modes, the pattern counts as a neighbour when the block's centre is within 0.06
      // of a layer 11 collider.
      if (Physics.CheckSphere(flatModel.position, isPattDetected_Sphere, 2048))
        nearbyBlocks.Add(this.gameFramework.patternPlaceholder);
    }
    if (nearbyBlocks.Count > 0)
    {
      List<DistRankModel> closestPerBlock = new List<DistRankModel>(nearbyBlocks.Count);
      // For each neighbour, every vertex pair is measured and the closest pair is kept, tagged
      // with the neighbour's index; neighbours are then tried nearest first.
      for (int blockIndex = 0; blockIndex < nearbyBlocks.Count; ++blockIndex)
      {
        List<VertexModel> otherVertices = nearbyBlocks[blockIndex].GetComponent<BlockDataHolder>().data;
        List<DistRankModel> distances = new List<DistRankModel>();
        for (int mainLoopIndex = 0; mainLoopIndex < ownVertices.Count; ++mainLoopIndex)
        {
          for (int subLoopIndex = 0; subLoopIndex < otherVertices.Count; ++subLoopIndex)
          {
            float sqrMagnitude = (nearbyBlocks[blockIndex].TransformPoint(otherVertices[subLoopIndex].localPosition) - flatModel.TransformPoint(ownVertices[mainLoopIndex].localPosition)).sqrMagnitude;
            distances.Add(new DistRankModel(mainLoopIndex, subLoopIndex, sqrMagnitude));
          }
        }
        List<DistRankModel> sortedDistances = distances.OrderBy(go => go.distance).ToList();
        DistRankModel distRankModel = sortedDistances[0];
        distRankModel.hitListIndex = blockIndex;
        closestPerBlock.Add(distRankModel);
      }
      List<DistRankModel> sortedClosest = closestPerBlock.OrderBy(go => go.distance).ToList();
      List<VertexModel> ownMiddlePoints = ownVertices.FindAll(point => point.middlePointRef.HasValue);
      for (int candidateIndex = 0; candidateIndex < sortedClosest.Count; ++candidateIndex)
      {
        Transform targetBlock = nearbyBlocks[sortedClosest[candidateIndex].hitListIndex];
        List<VertexModel> targetVertices = targetBlock.GetComponent<BlockDataHolder>().data;
        List<VertexModel> targetMiddlePoints = targetVertices.FindAll(point => point.middlePointRef.HasValue);
        List<DistRankModel> middleDistances = new List<DistRankModel>();
        // For the current neighbour, pairs of middle points within the area limit are tried
        // nearest first, and their forward directions are compared as angles in the board plane.
        for (int mainLoopIndex = 0; mainLoopIndex < ownMiddlePoints.Count; ++mainLoopIndex)
        {
          for (int subLoopIndex = 0; subLoopIndex < targetMiddlePoints.Count; ++subLoopIndex)
          {
            float sqrMagnitude = (targetBlock.TransformPoint(targetMiddlePoints[subLoopIndex].localPosition) - flatModel.TransformPoint(ownMiddlePoints[mainLoopIndex].localPosition)).sqrMagnitude;
            middleDistances.Add(new DistRankModel(mainLoopIndex, subLoopIndex, sqrMagnitude));
          }
        }
        middleDistances.RemoveAll(middle => middle.distance > middlePointDist_Area);
        List<DistRankModel> sortedMiddleDistances = middleDistances.OrderBy(go => go.distance).ToList();
        for (int middleIndex = 0; middleIndex < sortedMiddleDistances.Count; ++middleIndex)
        {
          Transform ownMiddle = flatModel.GetChild(ownMiddlePoints[sortedMiddleDistances[middleIndex].idOwn].middlePointRef.Value);
          Transform targetMiddle = targetBlock.GetChild(targetMiddlePoints[sortedMiddleDistances[middleIndex].idTarget].middlePointRef.Value);
          Vector3 ownDir = ownMiddle.rotation * Vector3.forward;
          Vector3 targetDir = targetMiddle.rotation * Vector3.forward;
          float ownAngle = Mathf.Atan2(ownDir.y, ownDir.x) * Mathf.Rad2Deg;
          float targetAngle = Mathf.Atan2(targetDir.y, targetDir.x) * Mathf.Rad2Deg;
          float angleDelta = Mathf.DeltaAngle(ownAngle, targetAngle);
          bool canSnap = false;
          bool ownFlipped = false;
          bool targetFlipped = false;
          if (this.hitBlock.localEulerAngles.y > 179f && this.hitBlock.localEulerAngles.y < 181f)
            ownFlipped = true;
          if (targetBlock.eulerAngles.y > 179f && targetBlock.eulerAngles.y < 181f)
            targetFlipped = true;
          // When both blocks share a flip state, opposite facing always snaps, and parallel facing
          // snaps only onto the pattern (layer 11); opposite flip states swap those rules. So an
          // unflipped block facing an unflipped one with a delta of 170 snaps, while a delta of 10
          // snaps only onto the pattern.
          if (ownFlipped == targetFlipped)
          {
            if (Mathf.Abs(angleDelta) >= this.angleLimit_Outside || Mathf.Abs(angleDelta) <= angleLimit_Inside && targetBlock.gameObject.layer == 11)
              canSnap = true;
          }
          else if (Mathf.Abs(angleDelta) >= this.angleLimit_Outside && targetBlock.gameObject.layer == 11 || Mathf.Abs(angleDelta) <= angleLimit_Inside)
            canSnap = true;
          if (canSnap)
          {
            savedRotation = this.hitBlock.localRotation;
            Vector3 savedLocalPosition = this.hitBlock.localPosition;
            // The block turns by the remaining angle about z, or about -z when flipped. A delta of
            // 170 gives a correction of 10 and a -10 turn, leaving the faces exactly opposite; a
            // delta of 15 turns 15 to make them parallel.
            Vector3 axis = !ownFlipped ? Vector3.forward : Vector3.back;
            if (Mathf.Abs(angleDelta) >= this.angleLimit_Outside)
            {
              float correction = 180f - Mathf.Abs(angleDelta);
              float sign = Mathf.Sign(angleDelta);
              this.hitBlock.Rotate(axis, correction * sign * -1f);
            }
            else if (Mathf.Abs(angleDelta) <= angleLimit_Inside)
              this.hitBlock.Rotate(axis, angleDelta);
            // The block is then moved so its closest vertex from the ranking lands exactly on the
            // neighbour's matching vertex.
            Vector3 ownVertexLocal = ownVertices[sortedClosest[candidateIndex].idOwn].localPosition;
            Vector3 targetVertexWorld = nearbyBlocks[sortedClosest[candidateIndex].hitListIndex].TransformPoint(targetVertices[sortedClosest[candidateIndex].idTarget].localPosition);
            this.hitBlock.position = targetVertexWorld - flatModel.rotation * ownVertexLocal;
            // The snap stands only if nothing overlaps and the block stays inside the borders;
            // setting both indices to their counts ends both loops. A failed try restores the
            // pose.
            if (this.CanWeMoveThere(ownVertices, flatModel) && !this.BoundryCheck(BlockLogic.BoundryType.HitBlock))
            {
              snapped = true;
              candidateIndex = sortedClosest.Count;
              middleIndex = sortedMiddleDistances.Count;
              if (GameFramework.currentMode == GameFramework.ModeType.SinglePlayer || GameFramework.currentMode == GameFramework.ModeType.OnlinePlayer)
              {
                // Completion check, run when no blocks remain to pick and the child count less 2
                // equals allPatternModelsCount. Each child not on layer 8 or 11 must have its
                // centre over the pattern, and each of its vertices must sit either on a pattern
                // vertex or over the pattern.
                if (this.blockPickerScr.availableBlocks.Count == 0 && this.cachedTransform.childCount - 2 == this.allPatternModelsCount)
                {
                  bool notOnPattern = false;
                  Transform patternPlaceholder = this.gameFramework.patternPlaceholder;
                  List<VertexModel> patternVertices = patternPlaceholder.GetComponent<BlockDataHolder>().data.ToList();
                  foreach (Transform child in this.cachedTransform)
                  {
                    int layer = child.gameObject.layer;
                    if (layer != 8 && layer != 11)
                    {
                      Transform placedFlat = child.GetChild(0);
                      if (!Physics.CheckSphere(placedFlat.position, victoryVertexPatternCheckSphere, 2048))
                      {
                        notOnPattern = true;
                        break;
                      }
                      List<VertexModel> placedVertices = placedFlat.GetComponent<BlockDataHolder>().data;
                      for (int vertIndex = 0; vertIndex < placedVertices.Count; ++vertIndex)
                      {
                        Vector3 vertPos = placedFlat.TransformPoint(placedVertices[vertIndex].localPosition);
                        // Vertices that lie over the pattern but not on one of its vertices are
                        // added to the working copy, so later blocks can match them.
                        int matchCount = patternVertices.Count(vert => (patternPlaceholder.TransformPoint(vert.localPosition) - vertPos).sqrMagnitude <= MetadataDB.sqrMagDist);
                        if (matchCount == 0)
                        {
                          if (Physics.CheckSphere(vertPos, victoryVertexPatternCheckSphere, 2048))
                          {
                            patternVertices.Add(new VertexModel(patternPlaceholder.InverseTransformPoint(vertPos), null));
                          }
                          else
                          {
                            notOnPattern = true;
                            break;
                          }
                        }
                      }
                      if (notOnPattern)
                        break;
                    }
                  }
                  // When every block fits, input is locked and the end animation is triggered.
                  if (!notOnPattern)
                  {
                    InputSupervisor_v2.globalLock = true;
                    this.GetComponent<Animator>().SetTrigger(BlockLogic.endAnimationHash);
                  }
                }
              }
            }
            else
            {
              this.hitBlock.localRotation = savedRotation;
              this.hitBlock.localPosition = savedLocalPosition;
            }
          }
        }
      }
    }
    bool accepted = false;
    // A snap keeps the snapped pose as the destination, then sets the rotation back to the one
    // saved before the last turn.
    if (snapped)
    {
      this.hitBlockDataHolder.destPosition = this.hitBlock.localPosition;
      this.hitBlockDataHolder.destRotation = this.hitBlock.localRotation;
      this.hitBlock.localRotation = savedRotation;
      accepted = true;
    }
    else if (this.CanWeMoveThere(ownVertices, flatModel))
    {
      Vector3 destLocalPosition = this.hitBlock.localPosition;
      destLocalPosition.z = 0.0f;
      this.hitBlockDataHolder.destPosition = destLocalPosition;
      this.hitBlockDataHolder.destRotation = this.hitBlock.localRotation;
      accepted = true;
    }
    else
    {
      // The overlap warning shows only for a second failure within 5 s of the first. A failure at
      // 10 s arms it; one at 12 s shows it and resets the time to 0, so the next failure only arms
      // it again.
      if ((double) Time.time - (double) this.lastTimeWarning < 5.0)
      {
        NotificationCenter.instance.CreateNew(NotificationCenter.Severity.Normal, NotificationCenter.Style.Warning, NotificationCenter.Length.Short, MetadataDB.LANG.BLOCK_OVERLAP_WARNING);
        this.lastTimeWarning = 0.0f;
      }
      else
        this.lastTimeWarning = Time.time;
      this.HelperGUIShow(true);
    }
    // Restores the position from before the tests, undoing the move to z 0 and any snap.
    this.hitBlock.localPosition = originalLocalPosition;
    if (accepted)
    {
      // The move starts from the current pose, and the block is deselected. If a standby block was
      // waiting, it is selected with a backdated timer and move permission; otherwise the picker
      // UI comes back.
      this.hitBlockDataHolder.blockMoveTimer = MetadataDB.blockMoveTime;
      this.hitBlockDataHolder.oldLocPos = this.hitBlock.localPosition;
      this.hitBlockDataHolder.oldLocRot = this.hitBlock.localRotation;
      this.hitBlock = null;
      if (this.standbySelectReady && this.standbySelect != null)
      {
        this.HelperGUIShow(false);
        this.SetAsHitBlock(this.standbySelect);
        this.standbySelectReady = false;
        this.standbySelect = null;
        this.timer = Time.time - 0.2f;
        this.movePermission = true;
      }
      else
        this.blockPickerScr.canvasAnim.SetBool(BlockPicker.hideUIHash, false);
    }
    else
    {
      // On a failed placement during a hand-over, the standby is dropped, the touch state is
      // cleared and input is blocked, while the current block stays selected.
      if (!this.standbySelectReady || this.standbySelect == null)
        return;
      this.timer = null;
      this.rotateMode = false;
      this.standbySelect = null;
      this.standbySelectReady = false;
      this.movePermission = false;
      this.allowInput = false;
    }
  }
}
