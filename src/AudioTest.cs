/*
 * Downloads an audio clip from URL when the scene starts and, once it is ready, assigns it to
 * audioSource and plays it whenever the source is idle.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AudioTest : MonoBehaviour
{
	public string URL;
	public AudioSource audioSource;
	AudioClip audioClip;

	void Start () 
	{
		StartCoroutine (LoadAudio (URL));
	}

	void Update()
	{
		// Polls every frame, and PlayAudio skips a source that is already playing, so the clip
		// restarts each time playback ends.
		if (audioClip != null && audioClip.isReadyToPlay) {
			Debug.Log ("audioClip != null && audioClip.isReadyToPlay " + Time.timeSinceLevelLoad);
			PlayAudio ();
		}
	}

	public void PlayAudio()
	{
		if (!audioSource.isPlaying && audioClip.isReadyToPlay) {
			Debug.Log ("!audioSource.isPlaying && audioClip.isReadyToPlay " + Time.timeSinceLevelLoad);
			audioSource.clip = audioClip;
			audioSource.Play ();
		}
	}

	IEnumerator LoadAudio(string audioURL)
	{
		WWW loader = new WWW(audioURL);

		// The download finishes before error and audioClip are read.
		yield return loader;

		if(!string.IsNullOrEmpty(loader.error) || loader.audioClip == null) 
		{
			Debug.Log("ERROR: "+loader.error);
		}
		else
		{
			// GetAudioClip(false, true) asks for a non-3D streaming clip, so isReadyToPlay can
			// stay false for several frames.
			audioClip = loader.GetAudioClip(false, true);
		}
	}
}
