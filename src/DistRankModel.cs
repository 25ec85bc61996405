/*
 * Records the distance between two integer ids; the constructor sets those three values, while
 * hitListIndex stays 0 until assigned separately.
 */
using UnityEngine;

//Supplementary model for Vertex Model JSON deserialization
public class DistRankModel {

	public int idOwn { get; set; }

	public int idTarget { get; set; }

	public float distance { get; set; }

	public int hitListIndex { get; set; }

	public DistRankModel (int idOwn, int idTarget, float distance) {
		this.idOwn = idOwn;
		this.idTarget = idTarget;
		this.distance = distance;
	}
}
