/*
 * Keeps one music player alive across scene loads, loops its clip outside a fixed set of cutscene,
 * menu and credits scenes, and runs per-frame volume fades chosen through changeState.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

[RequireComponent(typeof(AudioSource))]
public class MusicManager : MonoBehaviour 
{
	public AudioSource aud;
	string state = "normal";
	// Use this for initialization
	void Start () 
	{
		// The search includes this object, so more than one match means another player already
		// exists and this one destroys itself.
		GameObject[] musicObj = GameObject.FindGameObjectsWithTag("MusicManager");
		if (musicObj.Length > 1)
		{
			Destroy(this.gameObject);
		}
		
		aud = GetComponent<AudioSource>();
		DontDestroyOnLoad(this.gameObject);
	}
	
	// Update is called once per frame
	void Update () 
	{
		string currentScene = SceneManager.GetActiveScene().name;
		if (currentScene != "Cutscene1" && currentScene != "Cutscene2" && currentScene != "Cutscene3" && currentScene != "FullCutscene" && currentScene != "Main Menu" && currentScene != "Credits")
		{
			aud.loop = true;
		}
		else
		{
			aud.loop = false;
		}

		// Fades change volume at a rate per second, so at 0.5 a fade from 0.5 reaches 0 in one
		// second. AudioSource clamps volume to 0..1, and the state returns to normal on the frame
		// after a limit is reached.
		if (state == "fadeOut")
		{
			if (aud.volume == 0)
			{
				state = "normal";
			}

			aud.volume = aud.volume - 0.5f * Time.deltaTime;
		}

		if (state == "fadeOutSlow")
		{
			if (aud.volume == 0)
			{
				state = "normal";
			}

			aud.volume = aud.volume - 0.05f * Time.deltaTime;
		}
		
		if (state == "fadeIn")
		{
			if (aud.volume >= 1)
			{
				state = "normal";
			}

			aud.volume = aud.volume + 0.5f * Time.deltaTime;
		}

		if (state == "fadeInSlow")
		{
			if (aud.volume >= 1)
			{
				state = "normal";
			}

			aud.volume = aud.volume + 0.05f * Time.deltaTime;
		}
	}

	/// <summary>
	/// Sets the start volume of the chosen fade. aud is fetched here because this may run before
	/// Start.
	/// </summary>
	public void changeState(string stateName, float vol)
	{
		state = stateName;
		if (aud == null)
		{
			aud = GetComponent<AudioSource>();
		}

		aud.volume = vol;
	}

	public void stopMusic()
	{
		state = "normal";
		aud.Stop();
	}
}
