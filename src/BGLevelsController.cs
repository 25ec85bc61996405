/*
 * Shows a randomly chosen level as a block layout behind the active menu screen and keeps cycling
 * it. BGLevelsWrapper restarts the BGLevels coroutine, which fades the shared menuBlockMat out,
 * destroys the previous blocks, waits, picks a level the player has reached or a default
 * background level, builds its blocks as children, scales them to MenuFramework.bgLevelsBorders,
 * fades them in and schedules the wrapper again with Invoke.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class BGLevelsController : MonoBehaviour {

	public Material menuBlockMat;
	public Transform bgLevelsPrefab;
	public Transform setManager;
	public Transform levelManager;
	private Transform cachedTransform;
	public Shader mobileDiffuse;
	public Shader transparentShader;
	/// <summary>
	/// Last shown level as {source, set, level}: source 0 means the third slot indexes
	/// MetadataDB.defaultBGSet, source 1 means a level loaded from LevelData/set/level.
	/// </summary>
	int[] currentBGLevels;

	void Awake() {
		currentBGLevels = new int []{0, 0, 9001};
		cachedTransform = this.transform;
	}

	public void BGLevelsWrapper() {
		// Cancelling the pending Invoke and the running coroutine first keeps a single cycle alive
		// when this is called while one is scheduled or running.
		CancelInvoke("BGLevelsWrapper");
		StopCoroutine("BGLevels");
		StartCoroutine("BGLevels");
	}

	IEnumerator BGLevels () {

		//wait before next update
		if(cachedTransform.childCount > 0) {
			menuBlockMat.shader = transparentShader;
			float timer = 0.80f;
			while(timer > 0) {
				timer -= Time.smoothDeltaTime;
				Color col = menuBlockMat.color;
				col.a = Mathf.Clamp01(timer/0.8f);
				menuBlockMat.color = col;
				yield return new WaitForEndOfFrame();
			}

			//destroy all previous
			foreach (Transform child  in cachedTransform) {
				UnityEngine.Object.Destroy(child.gameObject);
			}
		}
		yield return new WaitForSeconds(Random.Range(3f, 7f));

   		// Updating position               
		if(MenuFramework.activeScreen == MenuFramework.ManagerType.setManager) {
			cachedTransform.position = setManager.position;
		} else if (MenuFramework.activeScreen == MenuFramework.ManagerType.levelManager) {
			cachedTransform.position = levelManager.position;
		} else {
			// With any other screen active the cycle ends here and is not rescheduled until
			// BGLevelsWrapper is called again.
			yield break;
		}

		cachedTransform.localScale = Vector3.one;

		bool skipDefaultSet = false;
		Dictionary<int, int> availableLevels = new Dictionary<int, int>();
		SetProgressModel setModel;

		for (int i = 0; i < MetadataDB.Sets.Length; i++) {
			if(!MetadataDB.cachedSaveFile.setProgress.TryGetValue(i.ToString(), out setModel)) {
				setModel = new SetProgressModel ();
				setModel.lastTrackedLevel = -1;
			}
			// Only sets with a tracked level become candidates, keyed by set index with
			// lastTrackedLevel as the upper bound for the random level.
			if(setModel.lastTrackedLevel > -1) {
				availableLevels.Add(i, setModel.lastTrackedLevel);
			}
		}

		if(availableLevels.Count > 0) {
			for (int i = 0; i < 3; i++) {//one more chance
				int randomPick;
				randomPick = Random.Range(0, availableLevels.Count);
				int randomPickSetKey = availableLevels.Keys.ElementAt(randomPick);
				int levelsRange;
				if(availableLevels.TryGetValue(randomPickSetKey, out levelsRange)) {
					// Integer Random.Range excludes its maximum, so a lastTrackedLevel of 4 yields
					// a level from 0 to 4.
					randomPick = Random.Range(0, levelsRange + 1);
				} else {
					Debug.LogError("Error while generating BG Played Levels index.");
					yield break;
				}

				if(!MetadataDB.cachedSaveFile.setProgress.TryGetValue(randomPickSetKey.ToString(), out setModel)) {
					setModel = new SetProgressModel ();
				}
				if(setModel.skipped != null) {
					if(setModel.skipped.Contains(randomPick)) {
						break;
						}
				}

				int[] candidateLevel = {1, randomPickSetKey, randomPick};
				// A triple equal to the one already shown makes the loop pick again, up to three
				// picks in all.
				if(candidateLevel[0] != currentBGLevels[0] 
				   || candidateLevel[1] != currentBGLevels[1] 
				   || candidateLevel[2] != currentBGLevels[2]) {
					currentBGLevels = candidateLevel;
					skipDefaultSet = true;
					break;
				}
			}
		}

		if(!skipDefaultSet) {
			int [] candidateLevel = {0, 0, 9001};
			for (int i = 0; i < 3; i++) {
				candidateLevel[2] = Random.Range(0, MetadataDB.defaultBGSet.Length);
				if(candidateLevel[0] != currentBGLevels[0] 
				   || candidateLevel[2] != currentBGLevels[2]) {
					currentBGLevels = candidateLevel;
					break;
				}
			}
		}
			
		BlockJSON blockJson = new BlockJSON();	
		try {

			TextAsset jsonRef;
			if(currentBGLevels[0] == 0) {
				jsonRef = MetadataDB.defaultBGSet[currentBGLevels[2]];
			} else {
				jsonRef = Resources.Load<TextAsset> ("LevelData/" + currentBGLevels[1] + "/" + currentBGLevels[2]);
			}
			
			string jsonContent =  Dump.CompressIn(jsonRef.text);
			blockJson = MetadataDB.jsonReader.Read<BlockJSON>(jsonContent);
												
		}
		catch (System.Exception errStr) {
			Debug.LogError("Can't read the JSON data at loading BGLevels. Details: " + errStr.Message);
			yield break;
		}
		for (int i = 0; i < blockJson.blocks.Count; i++) {	
			var transJson = blockJson.blocks[i];
			Transform pattBlock = (Instantiate(bgLevelsPrefab) as Transform);
			pattBlock.parent = cachedTransform;
			pattBlock.localPosition = transJson.getPosition();
			pattBlock.rotation = transJson.getRotation();
			pattBlock.GetComponent<MeshFilter>().mesh = MetadataDB.blockModels.Find(delegate(Mesh b) {
				return b.name == transJson.name;
			});
		}
		// Bounds are seeded with the first data vertex and grown by every later one without a
		// middlePointRef, all in world space.
		Bounds globalBounds = new Bounds (cachedTransform.TransformPoint(blockJson.data[0].getVertexVector()), Vector3.zero);
		for (int i = 1; i < blockJson.data.Count; i++) {
			if(blockJson.data[i].middlePointRef == null) {
				globalBounds.Encapsulate(cachedTransform.TransformPoint(blockJson.data[i].getVertexVector()));
			}
		}
		//scale and position so it fills all horizontal space
		Vector3 globalCenter = cachedTransform.InverseTransformPoint(globalBounds.center);


		// Taking the smaller ratio keeps both axes inside the borders: borders (4, 2) with extents
		// (2, 0.5) give min(2, 4) = 2.
		float scaleFactor =  Mathf.Min(MenuFramework.bgLevelsBorders.x/globalBounds.extents.x, MenuFramework.bgLevelsBorders.y/globalBounds.extents.y);
		// Shifting by the scaled local centre puts the middle of the layout on the manager
		// position; z is pushed back 6 plus half the scaled depth.
		Vector3 currentPosition = cachedTransform.position - globalCenter*scaleFactor;
		currentPosition.z = 6 + globalBounds.size.z*(scaleFactor/2f);
		cachedTransform.position = currentPosition;
		cachedTransform.localScale = Vector3.one*scaleFactor;

		// The transparent shader is used only while alpha animates; mobileDiffuse is restored once
		// the fade-in ends.
		menuBlockMat.shader = transparentShader;
		float fadeInTimer = 0.80f;
		while(fadeInTimer > 0) {
			fadeInTimer -= Time.smoothDeltaTime;
			Color col = menuBlockMat.color;
			col.a = Mathf.Clamp01(1f - fadeInTimer/0.8f);
			menuBlockMat.color = col;
			yield return new WaitForEndOfFrame();
		}

		menuBlockMat.shader = mobileDiffuse;

		//wait for round 2 after sufficient amount of time
		Invoke ("BGLevelsWrapper", Random.Range(10f, 15f));

	}
}
