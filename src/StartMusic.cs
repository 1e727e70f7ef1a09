/*
 * On start, each MusicManager not already holding clip m gets its volume set, then switches to m
 * and plays. The volume comes from the cornerMenu slider if one exists, otherwise it is 1 when
 * state is empty, else changeState(state, vol) is used. Managers already on m are left as they
 * are, so their song doesn't restart.
 */
using UnityEngine;

public class StartMusic : MonoBehaviour {

	public AudioClip m;

	MusicManager[] managers;

	public string state;
	public float vol;

	// Use this for initialization
	void Start () {
		managers = FindObjectsOfType<MusicManager> ();

		for (int i = 0; i < managers.Length; i++) {
			if (managers [i].GetComponent<AudioSource> ().clip != m) {
				if (FindObjectOfType<cornerMenu> () != null) {
					managers[i].GetComponent<AudioSource> ().volume = FindObjectOfType<cornerMenu> ().volSlider.value;
				} else {
					if (state == string.Empty) {
						managers[i].GetComponent<AudioSource> ().volume = 1;
					} else {
						managers[i].changeState (state, vol);
                    }
				}

				managers [i].GetComponent<AudioSource> ().clip = m;
				managers [i].GetComponent<AudioSource> ().Play ();
				
			}
		}
	}
}
