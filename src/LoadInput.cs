/*
 * Loads the scene named by the text in input when that scene can be loaded; otherwise clears and
 * refocuses the parent InputField and shows an error in the placeholder.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoadInput : MonoBehaviour {

	public GameObject input;

	public GameObject placeHolder;

	string InputText = string.Empty;


	public void loadInput () {
		if (Application.CanStreamedLevelBeLoaded (input.GetComponent<Text> ().text)) {
			InputText = input.GetComponent<Text> ().text;
			FindObjectOfType<LevelManager> ().LoadScene (InputText);
		} else {
			input.GetComponentInParent<InputField> ().Select ();
			input.GetComponentInParent<InputField> ().text = string.Empty;
			placeHolder.GetComponent<Text> ().text = "That Scene Doesn't exist...";
		}
	}
}
