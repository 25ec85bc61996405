using System;
using System.Collections.Generic;
using UnityEngine;

//Modifyed Vertex model for List<> mutability
public class VertexModel {
	public Vector3 localPosition;
	public int? middlePointRef = null;
	
	public VertexModel () {
	}
	
	public VertexModel (Vector3 localPosition, int? middlePointRef) {
		this.localPosition = localPosition;
		this.middlePointRef = middlePointRef;
	}
}

//JSON friendly form of a Vertex model
//This model is ONLY for serialization and deserialization operations
public class VertexModelJSON {
	public float x, y;
	public int? middlePointRef;

	//Creates empty VertexModelJSON
	public VertexModelJSON () {
	}
	
	//Convert a Unity Vertex model to custom JSON model
	public VertexModelJSON (VertexModel vertModel) {
		x = vertModel.localPosition.x;
		y = vertModel.localPosition.y;
		if (vertModel.middlePointRef != null) {
			middlePointRef = vertModel.middlePointRef;
		} else {
			middlePointRef = null;
		}
	}
	
	//Convert it back to Unity VertexModel
	public VertexModel getVertexModel () {
		VertexModel temp = new VertexModel();
		temp.localPosition = new Vector3(x, y, 0.0f);
		if (middlePointRef != null) {
			temp.middlePointRef = middlePointRef;
		} else {
			temp.middlePointRef = null;
		}
		return temp;
	}
	
	//Get a Unity Vector3
	public Vector3 getVertexVector () {
		return new Vector3(x, y, 0.0f);
	}
	
	//Some debug fotmating
	public override string ToString() {
		// 9000 is printed when there is no middle-point reference.
		return String.Format("x: {0}, y: {1}, middlePointRef: {2}", x, y, middlePointRef ?? 9000);
	}

}
