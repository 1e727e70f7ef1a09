/*
 * On click, calls fishClick on OldLadyMain if the scene has one, otherwise on OldLadyMain1.
 */
using UnityEngine;

public class FishScript : MonoBehaviour {

	void OnMouseDown () {
		if (FindObjectOfType<OldLadyMain> () != null)
			FindObjectOfType<OldLadyMain> ().fishClick ();
		else
			FindObjectOfType<OldLadyMain1> ().fishClick ();
	}
}
