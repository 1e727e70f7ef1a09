using UnityEngine;

public class FishScript : MonoBehaviour {

	void OnMouseDown () {
		FindObjectOfType<OldLadyMain> ().fishClick ();
	}
}
