using System;
using System.Collections.Generic;
using UnityEngine;

//Array of TransformJSONs and VertexModelJSONs (point 2D) model helper for JSON serialization/deserialization 
public class BlockJSON {
	public List<TransformJSON> blocks;
	public List<VertexModelJSON> data;
	public List<TransformJSON> middlePoints;
	public int version;
}
