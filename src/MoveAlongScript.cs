/*
 * Waits timer seconds after the scene starts, then loads nextScene through the LevelManager,
 * optionally fading the black sprite to opaque first. On start it can also swap in and fade in
 * clip m, or stop the music.
 */
using UnityEngine;

public class MoveAlongScript : MonoBehaviour {
    public string nextScene;
    public float timer;
    public bool song;
    public bool turnOffMusic;
    public AudioClip m;

    public bool fadeOut;

    public GameObject black;
    public float fadeSpeed = 0.2f;
    // Use this for initialization
    void Start () {
        timer = Time.time + timer;
        if (song)
        {
            FindObjectOfType<MusicManager>().GetComponent<AudioSource>().clip = m;
            FindObjectOfType<MusicManager>().GetComponent<AudioSource>().Play();

            FindObjectOfType<MusicManager>().changeState("fadeIn", 0f);
        }
        // Runs after the song branch, so with both flags set the music ends up stopped.
        if (turnOffMusic)
        {
            FindObjectOfType<MusicManager>().GetComponent<AudioSource>().Stop();
        }
	}
	
	// Update is called once per frame
	void Update () {
		if(timer < Time.time)
        {
            if(!string.IsNullOrEmpty(nextScene))
            {
                if(fadeOut == true)
                {
                    // Alpha grows by fadeSpeed per second; at the default 0.2, fading from 0 takes
                    // 5 s, and the load starts once alpha reaches 1.
                    if (black.GetComponent<SpriteRenderer>().color.a<1f)
                    {
                        black.GetComponent<SpriteRenderer>().color = new Color(0, 0, 0, black.GetComponent<SpriteRenderer>().color.a + (fadeSpeed * Time.deltaTime));
                    }
                    else
                    {
                        FindObjectOfType<LevelManager>().LoadScene(nextScene);
                    }
                }
                else
                {
                    FindObjectOfType<LevelManager>().LoadScene(nextScene);
                }
                
            }
            else
            {
                // With no scene name this logs on every frame once the delay has passed.
                Debug.Log("YOU FORGOT TO ADD A SCENE STRING TO THE MOVE ALONG SCRIPT");
            }
        }
	}
}
