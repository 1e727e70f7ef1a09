/*
 * Counts clicks on this object, and at 10 it unlocks an achievement via SteamScript, plays song on
 * the MusicManager's source and resets the counter. When that source stops while enabled,
 * originalSong is played again and playing is cleared. Clicks during song still count but trigger
 * nothing until playing is false again.
 */
using UnityEngine;

public class jellyCounter : MonoBehaviour {

	private int counter;

	private bool playing;

	private AudioSource aud;

	public AudioClip song;
	public AudioClip originalSong;

	// Use this for initialization
	void Start () {
		aud = FindObjectOfType<MusicManager> ().GetComponent<AudioSource> ();
	}
	
	// Update is called once per frame
	void Update () {
		if (counter >= 10 && !playing) {
			FindObjectOfType<SteamScript> ().UnlockSteamAchievement ("medal_11");
			aud.clip = song;
			aud.Play ();
			playing = true;
			counter = 0;
		}
		if (!aud.isPlaying && aud.enabled) {
			aud.clip = originalSong;
			aud.Play ();
			playing = false;
		}
	}

	void OnMouseDown () {
		counter++;
	}
}
