// Stand-in for Unity's audio: AudioClip (a name and a length, always ready) and AudioSource, which
// keeps the play position of its clip; nothing is heard.
namespace UnityEngine {

public class AudioClip : Object {
	public float length { get; private set; }
	public bool isReadyToPlay => true;
	internal static AudioClip Create(string name, float length) => new AudioClip { name = name, length = length };
}

public class AudioSource : Behaviour, IEngineTick {
	public AudioClip clip;
	public bool mute;
	public float volume = 1f;
	public bool isPlaying { get; private set; }
	public float time;
	internal int oneShots; // how many one-shot sounds were played, for the host

	public void Play() { time = 0f; isPlaying = clip != null; }
	public void Stop() { time = 0f; isPlaying = false; }
	public void PlayOneShot(AudioClip clip) { oneShots++; }

	void IEngineTick.EngineTick(float deltaTime) {
		if (!isPlaying) return;
		time += deltaTime;
		if (clip == null || time >= clip.length) Stop();
	}
}
}
