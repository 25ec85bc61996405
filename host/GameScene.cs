// The game level scene, built in code as the engine would load it.
using UnityEngine;

static partial class Scenes {
	static void GameLevelScene() {
	}
}
