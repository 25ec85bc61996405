using System.Collections.Generic;
using UnityEngine;

//JSON model of SavedData.json JSON file
public class SaveJSON {
	public Dictionary<string, SetProgressModel> setProgress;
	public Dictionary<string, bool> tutorialHidden;
	public int version;
}
