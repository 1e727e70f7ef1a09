/*
 * Keeps an intro animation in step with the attached AudioSource and loads nextScene through
 * LevelManager once the audio stops; going to "Act 1" also unlocks an achievement when a
 * SteamScript exists.
 */
using UnityEngine;

public class whenMusicStops : MonoBehaviour {

	public AudioClip music;
	private MusicManager[] m;
	private AudioSource aud;
	public string nextScene;

	public GameObject anim;
	private bool nomore;

	// Use this for initialization
	void Start () {
		aud = GetComponent<AudioSource> ();
	}
	
	// Update is called once per frame
	void Update () {
		if (!aud.isPlaying && aud.enabled) {
			FindObjectOfType<LevelManager> ().LoadScene (nextScene);
			if (nextScene == "Act 1") {
				if (FindObjectOfType<SteamScript> () != null)
					FindObjectOfType<SteamScript> ().UnlockSteamAchievement ("medal_02");
			}
		}

		if (!nomore) {
			// Compares the audio position over 97 with the Animator's normalized time, scaled to
			// integers; if they drift beyond a few steps, audio and animation both restart from
			// zero.
			if ((int)((aud.time / 97f) * 10000) - (int)(anim.GetComponent<Animator> ().GetCurrentAnimatorStateInfo (0).normalizedTime * 10000) < -4 ||
			    (int)((aud.time / 97f) * 100) - (int)(anim.GetComponent<Animator> ().GetCurrentAnimatorStateInfo (0).normalizedTime * 100) > 4) {
				aud.time = 0;
				anim.GetComponent<Animator> ().Play ("Full Animation", 0, 0);
			}
		}

		// Once that audio ratio passes one tenth, the drift check is switched off for good.
		if((int)((aud.time / 97f) * 10000) > 1000)
			nomore = true;
	}
}
