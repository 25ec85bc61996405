/*
 * Holds a nullable block index together with a TransformJSON array, storing both exactly as the
 * constructor receives them.
 */
using UnityEngine;

//Supplementary model for BlockCacheWrapper caching operations
public class BlockCacheWrapper {
	public int? hitBlockIndex;
	public TransformJSON[] blockArray;
	
	public BlockCacheWrapper (int? hitBlockIndex, TransformJSON[] blockArray) {
		this.hitBlockIndex = hitBlockIndex;
		this.blockArray = blockArray;
	}
}
