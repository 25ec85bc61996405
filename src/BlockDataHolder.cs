using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Sits on a block's flat model (and on the pattern) with its outline data. While the move timer
/// runs, it eases the parent block from its old local pose to the destination pose.
/// </summary>
public class BlockDataHolder : MonoBehaviour {
	public List<VertexModel> data;
	public Vector3 destPosition;
	public Quaternion destRotation;
	public float? blockMoveTimer;
	public Vector3 oldLocPos;
	public Quaternion oldLocRot;

	void Update () {
		if (!blockMoveTimer.HasValue) return;
		blockMoveTimer -= Time.deltaTime;
		if (blockMoveTimer.Value > 0f) {
			float t = Mathf.SmoothStep (0f, 1f, 1f - blockMoveTimer.Value / MetadataDB.blockMoveTime);
			transform.parent.localPosition = Vector3.Lerp (oldLocPos, destPosition, t);
			transform.parent.localRotation = Quaternion.Lerp (oldLocRot, destRotation, t);
		} else {
			InstantMovementNow ();
		}
	}

	/// <summary>
	/// Puts the block at its destination at once and stops the move.
	/// </summary>
	void InstantMovementNow () {
		if (!blockMoveTimer.HasValue) return;
		blockMoveTimer = null;
		transform.parent.localPosition = destPosition;
		transform.parent.localRotation = destRotation;
	}
}
