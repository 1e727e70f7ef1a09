/*
 * Shows a digit wheel from 0 to 9 that the up and down buttons step by 1.77 units of y while
 * Update eases the wheel toward the target. Wrapping keeps the motion direction: up from 9 jumps
 * to -8.59 and targets -6.82, down from 0 jumps to 10.88 and targets 9.11, each 1.77 apart.
 */
using UnityEngine;

public class Wheel : MonoBehaviour {

	private Vector3 destination;

	public GameObject wheel;
	public AudioSource a;

	/// <summary>
	/// Digit shown, kept in 0 to 9 by the wrap checks.
	/// </summary>
	public int currentNumber;

	// Use this for initialization
	void Start () {
		destination = wheel.transform.position;
	}

	public void ButtonUp () {
		a.Play ();
		if (currentNumber == 9) {
			wheel.transform.position = new Vector3 (destination.x, -8.59f, destination.z);
			destination = new Vector3 (destination.x, -6.82f, destination.z);
			currentNumber = 0;
		} else {
			destination = new Vector3 (destination.x, destination.y + 1.77f, destination.z);
			currentNumber++;
		}
	}

	public void ButtonDown () {
		a.Play ();
		if (currentNumber == 0) {
			wheel.transform.position = new Vector3 (destination.x, 10.879997f, destination.z);
			destination = new Vector3 (destination.x, 9.109998f, destination.z);
			currentNumber = 9;
		} else {
			destination = new Vector3 (destination.x, destination.y - 1.77f, destination.z);
			currentNumber--;
		}
	}
	
	// Update is called once per frame
	void Update () {
		// The step grows with distance: 1.77 away at a deltaTime of 0.016 gives 0.177 + 0.032 ≈
		// 0.21 of the gap per frame; Lerp clamps values above 1, so a gap of 10 or more snaps at
		// once.
		wheel.transform.position = Vector3.Lerp (wheel.transform.position, destination, Vector3.Distance(wheel.transform.position, destination)/10f+2f*Time.deltaTime);
	}
}
