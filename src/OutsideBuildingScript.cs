/*
 * Plays a timed intro: it starts clip with a fade-in, shows Scrns[1] after 2 s, then after 3 more
 * seconds fades Scrns[0] and Scrns[1] while slowly enlarging Scrns[2]. Once Scrns[0] is
 * transparent it keeps enlarging Scrns[2] for 5 s and then loads "Office". id holds the stage (0,
 * 1, 2), and Scrns needs at least three entries.
 */
using UnityEngine;
using System.Collections.Generic;

public class OutsideBuildingScript : MonoBehaviour {

	private float timer;
	private int id;

	public AudioClip clip;

	public List<GameObject> Scrns;

	// Use this for initialization
	void Start () {
		FindObjectOfType<MusicManager> ().GetComponent<AudioSource> ().clip = clip;
		FindObjectOfType<MusicManager> ().GetComponent<AudioSource> ().Play ();
		FindObjectOfType<MusicManager> ().changeState("fadeIn", 0f);
		timer = Time.time + 2f;
	}
	
	// Update is called once per frame
	void Update () {
		if (timer < Time.time) {
			if (id == 0) {
				Scrns [1].SetActive (true);
				id = 1;
				timer = Time.time + 3f;
			} else if (id == 1) {
				// Alpha drops by 0.5 per second, so starting from 1 the fade takes about 2 s.
				Scrns [0].GetComponent<SpriteRenderer> ().color = new Color(0f,0f,0f, Scrns [0].GetComponent<SpriteRenderer> ().color.a - 0.5f*Time.deltaTime);
					Scrns [1].GetComponent<SpriteRenderer> ().color = new Color(255f, 255f, 255f, Scrns [1].GetComponent<SpriteRenderer> ().color.a - 0.5f*Time.deltaTime);
				Scrns [2].transform.localScale = new Vector3(Scrns[2].transform.localScale.x+0.01f*Time.deltaTime, Scrns[2].transform.localScale.y+0.01f*Time.deltaTime);
				if (Scrns [0].GetComponent<SpriteRenderer> ().color.a <= 0) {
					id = 2;
					timer = Time.time + 5f;
				}
			} else if (id == 2) {
				FindObjectOfType<LevelManager> ().LoadScene("Office");
			}
		} else if (id == 2) {
			Scrns [2].transform.localScale = new Vector3(Scrns[2].transform.localScale.x+0.01f*Time.deltaTime, Scrns[2].transform.localScale.y+0.01f*Time.deltaTime);
		}
	}
}
