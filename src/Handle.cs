/*
 * Compares three wheels to a fixed code on click and plays a success or fail animation; once
 * success finishes, it saves a position and loads the alley scene.
 */
using UnityEngine;
using System.Collections.Generic;

public class Handle : MonoBehaviour
{
	private Animator anim;
	public AudioSource s;
	public List<Wheel> Wheels;
	/// <summary>
	/// Entry i is checked against Wheels[i], so Wheels needs at least three entries in matching
	/// order.
	/// </summary>
	private int[] correct = {2, 1, 3};

	// Use this for initialization
	void Start ()
	{
		anim = GetComponent<Animator> ();
	}

	// Update is called once per frame
	void Update ()
	{
		// This is checked every frame, so this block runs on each frame the done state is active.
		if (anim.GetCurrentAnimatorStateInfo (0).IsName ("HandleSuccessDone")) {
			PlayerPrefs.SetFloat ("clamX", 12.4f);
			FindObjectOfType<LevelManager> ().LoadScene ("Night Alley");
            if (FindObjectOfType<SteamScript>() != null)
                FindObjectOfType<SteamScript>().UnlockSteamAchievement("medal_16");
		}
	}

	public void GoBack ()
	{
		PlayerPrefs.SetFloat ("clamX", 12.41f);
		FindObjectOfType<LevelManager> ().LoadScene ("Night Alley");
	}

	void OnMouseDown ()
	{
		s.Play ();
		if (Wheels [0].currentNumber == correct [0]
            && Wheels [1].currentNumber == correct [1]
            && Wheels [2].currentNumber == correct [2]) {
			anim.Play ("HandleSuccess");
		} else {
			anim.Play ("HandleFail");
		}
	}
}
