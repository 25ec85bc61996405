using System;
using UnityEngine;

//JSON-friendly Unity Transform model, used in BlockJSON
public class TransformJSON {
	public string name;
	public float x, y, xRot, yRot, zRot, wRot;
	
	//Creates empty model
	public TransformJSON () {
	}
	
	//Creates a model and calculates the  relative distance using given parametrs
	public TransformJSON(Transform trans, Transform relativeTo, string name) {
		this.name = name;
		//Conversion to relative vector
		Vector3 posTrans = relativeTo.InverseTransformPoint(trans.position);
		x = posTrans.x;
		y = posTrans.y;
		xRot = trans.rotation.x;
		yRot = trans.rotation.y;
		zRot = trans.rotation.z;
		wRot = trans.rotation.w;
	}
	
	//Converts a model to Unity Transform, and sets its parent
	public Transform getMiddlePointTransform(Transform parent) {
		Transform middlePointTransform = new GameObject(this.name).GetComponent<Transform>();
		// Position is applied as local to the parent, but rotation is set in world space, matching
		// how it was captured.
		middlePointTransform.parent = parent;
		middlePointTransform.localPosition = new Vector3(x, y, 0.0f);
		middlePointTransform.rotation = new Quaternion(xRot, yRot, zRot, wRot);
		return middlePointTransform;
	}
	
	//Get a relative Unity-compatible Vector3 position
	public Vector3 getPosition() {
		return new Vector3(x, y, 0.0f);
	}
	
	//Get a absolute Unity-compatible Quaterion rotation
	public Quaternion getRotation() {
		return new Quaternion(xRot, yRot, zRot, wRot);	
	}
	
	//Some debug fotmating
	public override string ToString() {
		return String.Format("Name: {0}, x: {1}, y: {2}, xRot: {3}, yRot: {4}, zRot: {5}, wRot: {6}", name, x, y, xRot, yRot, zRot, wRot);
	}
}
