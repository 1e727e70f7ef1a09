/*
 * Plays the opening splash. It restarts the MusicManager's source on clip m and keeps appending
 * dots to the Text on Screens[2]; after a delay it fades Screens[1] in and out, then loads the
 * main menu.
 */
using System.Collections.Generic;
using UnityEngine;

public class IntroController : MonoBehaviour {
    public List<GameObject> Screens;
    /// <summary>
    /// Compared directly with Time.time and never offset in Start, so it counts seconds since the
    /// game started, not since this scene loaded.
    /// </summary>
    public float timer = 3f;
    private int id;

    private bool back = true;
    private float dotTimer;
    private int dotsAdded;
    public AudioClip m;
    // Use this for initialization
    void Start () {
        dotTimer = Time.time + .5f;
        FindObjectOfType<MusicManager>().GetComponent<AudioSource>().Stop();

        FindObjectOfType<MusicManager>().GetComponent<AudioSource>().clip = m;
        FindObjectOfType<MusicManager>().GetComponent<AudioSource>().Play();
    }

    /// <summary>
    /// Schedules the next dot: the first six come every 0.5 s, then one every 0.05 s for as long as
    /// the scene runs.
    /// </summary>
    void add()
    {
        dotsAdded++;
        if(dotsAdded < 7)
        {
            dotTimer = Time.time + .5f;
        }
        else
        {
            dotTimer = Time.time + .05f;

        }
    }
    // Update is called once per frame
    void Update () {
        if(Time.time > dotTimer)
        {
            Screens[2].GetComponent<UnityEngine.UI.Text>().text = Screens[2].GetComponent<UnityEngine.UI.Text>().text + ".";
            add();
        }
       if(timer < Time.time)
        {
            if (id == 0)
            {
                id = 1;
            }

            if (id == 1)
            {
                if (Screens[1].GetComponent<SpriteRenderer>().color.a > 1f)
                {
                    id = 2;
                    timer = Time.time + 2f;
                }
                // Fading is scaled by deltaTime: from an alpha of 0 the fade in takes about 1.1 s
                // (1 / 0.9), and the fade out below takes about 0.5 s.
                Screens[1].GetComponent<SpriteRenderer>().color = new Color(255, 255, 255, .9f*Time.deltaTime + Screens[1].GetComponent<SpriteRenderer>().color.a);
            }
            // On the frame id becomes 2 this block also runs once, so the 2 s wait starts after
            // the first step of the fade out.
            if (id == 2)
            {
                Screens[1].GetComponent<SpriteRenderer>().color = new Color(255, 255, 255, Screens[1].GetComponent<SpriteRenderer>().color.a - 2*Time.deltaTime);
                if(Screens[1].GetComponent<SpriteRenderer>().color.a <= 0f)
                {
                    FindObjectOfType<LevelManager>().LoadScene("Main Menu");
                }
            }
       }
	}
}
