using UnityEngine;
using System.Collections.Generic;
//Class for cachedData dictionary
//Saves progress of a player on a specified set

public class SetProgressModel {
	public int lastTrackedLevel;
	public List<int> skipped;
	public bool everSkipped;
}
