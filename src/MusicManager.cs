/*
 * Plays shuffled background music and the shared tap sound through one AudioSource on this object,
 * and keeps the mute state and its button sprite in PlayerPrefs. FixedUpdate notices when a track
 * has stopped or is close to its end and starts FadeInOut, which fades out, picks another clip and
 * fades in; the working flag keeps a second fade from starting while one runs.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using System;
using Random = UnityEngine.Random;

public class MusicManager : MonoBehaviour
{
    public const string audioMuteKey = "audio.mute";

    public AudioClip[] allMusic;
    public AudioClip internalTapClick;

    public RectTransform persistentGUICanvas;
    public RectTransform musicOverlay;

    public Sprite stateMute;
    public Sprite stateUnmute;

    /// <summary>
    /// Image of the mute button, swapped between the two state sprites.
    /// </summary>
    private Image cachedImg;

    private int? currentMusicIndex = null;
    /// <summary>
    /// Set for the whole run of FadeInOut, so FixedUpdate starts no second fade at the same time.
    /// </summary>
    private bool working = false;

    /// <summary>
    /// Static, so PlayTap can be called from any script without a reference to this object.
    /// </summary>
    public static AudioSource masterAudio;
    public static AudioClip tapClick;

    private float musicFadeTime;

    void Awake()
    {
        musicFadeTime = 5f;

        masterAudio = GetComponent<AudioSource>();
        cachedImg = GetComponent<Image>();
        tapClick = internalTapClick;
        internalTapClick = null; // prevent adding clip entry in each scene

        masterAudio.clip = tapClick;

        bool muteState = Convert.ToBoolean(PlayerPrefs.GetInt(audioMuteKey, 0));
        masterAudio.mute = muteState;

        // The sprite shows the state a tap switches to: muted shows stateUnmute.
        if (muteState)
        {
            // if we mute, we go for the state listed below
            cachedImg.sprite = stateUnmute;
        }
        else
        {
            // if we ON, we go for the state above
            cachedImg.sprite = stateMute;
        }        
    }

    public static void PlayTap()
    {
        masterAudio.PlayOneShot(tapClick);
	}

	public void OnMuteHit()
	{
		// Ignored while the global input lock is held.
		if (InputSupervisor_v2.globalLock)
		{
			return;
		}

		bool currState;

		masterAudio.mute = currState = !masterAudio.mute;
		PlayerPrefs.SetInt(audioMuteKey, Convert.ToInt32(currState));
		PlayerPrefs.Save();

		// toggle sprite
		if (currState)
		{
			cachedImg.sprite = stateUnmute;
		}
		else
		{
			cachedImg.sprite = stateMute;
		}

		// if we UNMUTE -> play tap sound
		if (!currState)
		{
			// The tap sound plays only after unmuting.
			PlayTap();
		}
	}

	void FixedUpdate()
    {
        // Fires when playback stopped while unmuted, or when fewer than five seconds are left: a
        // 180 second clip at 175 seconds gives 175 + 5 >= 180.
        if ((!masterAudio.isPlaying && !masterAudio.mute) || (masterAudio.time + musicFadeTime) >= masterAudio.clip.length)
        {
            // Unmuted starts a new track; muted only fades and stops the current one.
            if (!working && Application.isPlaying)
            {
                // if it shouldn't play -> silenting
                if (!masterAudio.mute)
                    StartCoroutine(FadeInOut(true));
                // else if its stopped but it should be playing -> music should load smoothly
                else if (masterAudio.mute)
                    StartCoroutine(FadeInOut(false));
            }
        }
    }

    void ShowOverlay()
    {
        RectTransform overlay = Instantiate(musicOverlay) as RectTransform;

        overlay.SetParent(persistentGUICanvas, false);
        // Last sibling, so the overlay draws above the rest of the canvas.
        overlay.SetAsLastSibling();

        var textTag = overlay.GetComponentInChildren<Text>();

        if (textTag)
        {
            textTag.text = masterAudio.clip.name;
        }
    }

    IEnumerator VolumeFade(float direction)
    {
        float timer = musicFadeTime;

        while (timer > 0f)
        {
            timer -= Time.smoothDeltaTime;
            // Timer runs from five seconds down to zero. Direction 0 moves the volume from 1 to 0
            // and direction 1 from 0 to 1; halfway, at 2.5 seconds, both give SmoothStep of 0.5,
            // which is 0.5.
            masterAudio.volume = Mathf.SmoothStep(0f, 1f, Mathf.Abs(direction - (timer / musicFadeTime)));
            yield return new WaitForEndOfFrame();
        }
    }

    IEnumerator FadeInOut(bool fadeInToNewMusic)
    {
        working = true;

        // Fades out only when nearly full volume is playing; otherwise the source stops at once.
        if (masterAudio.volume > .9f && masterAudio.isPlaying)
        {
            yield return StartCoroutine(VolumeFade(0f));
        }

        if (masterAudio.isPlaying)
        { 
            masterAudio.Stop();
        }

        if (fadeInToNewMusic)
        {
            var randomIndex = Random.Range(0, allMusic.Length);

            if (currentMusicIndex.HasValue)
            {
                // With more than one clip, the last track is never chosen twice in a row.
                while (randomIndex == currentMusicIndex.Value && allMusic.Length > 1)
                {
                    randomIndex = Random.Range(0, allMusic.Length);
                }
            }

            currentMusicIndex = randomIndex;

            masterAudio.volume = 0f;
            masterAudio.clip = allMusic[currentMusicIndex.Value];

            // Waits two seconds of silence, then until the clip reports it is ready, before
            // playing.
            yield return new WaitForSeconds(2f);

            while (!masterAudio.clip.isReadyToPlay)
            {
                yield return new WaitForEndOfFrame();
            }

            masterAudio.Play();

            yield return StartCoroutine(VolumeFade(1f));

            // The fade can stop just short of full volume, so the volume is set to 1 here.
            masterAudio.volume = 1f;

            if (!MetadataDB.helpHidden && !masterAudio.mute)
            {
                ShowOverlay();
            }
        }

        working = false;
    }
}
