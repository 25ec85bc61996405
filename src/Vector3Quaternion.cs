using UnityEngine;

//BlockArray model used for caching functions
public class Vector3Quaternion {
	public Vector3 position;
	public Quaternion rotation;
	
	public Vector3Quaternion (Vector3 position, Quaternion rotation) {
		this.position = position;
		this.rotation = rotation;
	}
}
