/*
 * Runs the main menu: on start it fades in from a black image, switches to menu music and hides
 * the continue button when no scene is saved. New game, either directly or after confirming
 * through popupBox when a save exists, resets progress keys in PlayerPrefs and leads to "Outside
 * Building"; continue leads to the saved scene. Both paths fade to black, fade music out and set
 * clicked, and Update loads the scene once the 1 s timer passes. Before any click, Update hides
 * the black image after the 2 s fade-in.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuController : MonoBehaviour {

	public GameObject black;
	public GameObject contBtn;
	public GameObject popupBox;

	public bool clicked;

	private float timer;

	public AudioClip m;

	private bool loadScene;

	// Use this for initialization
	void Start () {
		string prevScene = PlayerPrefs.GetString ("PrevScene");
		if (prevScene != "saveInfo") {
			FindObjectOfType<MusicManager> ().GetComponent<AudioSource> ().clip = m;
			FindObjectOfType<MusicManager> ().GetComponent<AudioSource> ().Play ();
		}


		// An empty SavedScene means no save, which is also what resetShit writes.
		if (PlayerPrefs.GetString ("SavedScene") == string.Empty) {
			contBtn.SetActive (false);
		}





		// The 2 s fade matches the 2 s timer after which Update disables the image.
		black.GetComponent<Image> ().CrossFadeAlpha (0, 2, false);
		timer = Time.time + 2f;
		black.GetComponent<Image> ().enabled = true;

		// A volume of 0 left by an earlier fade-out is faded back in.
		if (FindObjectOfType<MusicManager> ().GetComponent<AudioSource> ().volume == 0) {
			FindObjectOfType<MusicManager> ().changeState ("fadeIn", 0f);
		}
	}
		
	
	// Update is called once per frame
	void Update () {
		if (clicked) {
			if (timer < Time.time) {
				// LoadScene is called every frame after the timer passes, until the scene changes.
				if (loadScene) {
					FindObjectOfType<LevelManager> ().LoadScene (PlayerPrefs.GetString ("SavedScene"));
				} else {
					FindObjectOfType<LevelManager> ().LoadScene ("Outside Building");
				}
			}
		} else {
			if (timer < Time.time) {
				black.GetComponent<Image> ().enabled = false;
			}
		}
	}

	/// <summary>
	/// Writes default values for the progress keys and empties SavedScene, so the continue button
	/// is hidden next time the menu starts.
	/// </summary>
	public void resetShit () {
		PlayerPrefs.SetFloat ("clamX", 0);
		PlayerPrefs.SetString ("Criminal", "false");
		PlayerPrefs.SetString ("HaveEnteredDoor", "false");
		PlayerPrefs.SetInt ("KnotShopBoy", 0);
		PlayerPrefs.SetInt ("TalkedToCop", 0);
		PlayerPrefs.SetInt ("TalkedToBilly", 0);
		PlayerPrefs.SetString ("TalkedToBartender", string.Empty);
		PlayerPrefs.SetFloat ("PizzaBoy", 0f);
		PlayerPrefs.SetString ("SavedItems", string.Empty);
        PlayerPrefs.SetString("SavedScene", string.Empty);
        PlayerPrefs.SetInt("lighterGet", 0);
        PlayerPrefs.SetInt("drinkPlaced", 0);
        PlayerPrefs.SetInt("InteractedWithBobby", 0);
        if (FindObjectOfType<Inventory> () != null) {
			FindObjectOfType<Inventory> ().Items.Clear ();

		}
	}

	/// <summary>
	/// With a save present, the popup asks first and YES or NO handles the answer.
	/// </summary>
	public void changeScreens () {
		if (PlayerPrefs.GetString ("SavedScene") == string.Empty) {
			newGame ();
		} else {
			popupBox.SetActive (true);
		}

	}

	private void newGame () {
		black.GetComponent<Image> ().CrossFadeAlpha (1, 1, false);
		timer = Time.time + 1f;
		black.GetComponent<Image> ().enabled = true;
		FindObjectOfType<MusicManager> ().changeState ("fadeOut", PlayerPrefs.GetFloat("volume"));

		clicked = true;

		resetShit ();

		loadScene = false;
	}

	public void YES () {
		newGame ();

		popupBox.SetActive (false);
	}

	public void NO () {
		popupBox.SetActive (false);
	}

	public void loadLastScreen () {
		black.GetComponent<Image> ().CrossFadeAlpha (1, 1, false);
		timer = Time.time + 1f;
		black.GetComponent<Image> ().enabled = true;
		// Disabling jellyCounter stops its Update from restarting a song while the music fades
		// out.
		FindObjectOfType<jellyCounter> ().enabled = false;
		FindObjectOfType<MusicManager> ().changeState ("fadeOut", PlayerPrefs.GetFloat("volume"));

		clicked = true;
		loadScene = true;
	}
}
