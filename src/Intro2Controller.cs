/*
 * Plays a timed intro by switching which GameObject in Screens is active, driven by an absolute
 * deadline in timer and a phase counter id. Start swaps the MusicManager's clip and fades it in.
 * Each Update checks four blocks in order: a fade in and out of Screens[1], a slideshow of
 * Screens[2] to Screens[5], a flashing cycle of Screens[5] to Screens[7], and a slideshow from
 * Screens[8] that ends by loading the next scene. A block runs only once timer has passed, and
 * Screens needs at least 20 entries to reach the scene load.
 */
using System.Collections.Generic;
using UnityEngine;

public class Intro2Controller : MonoBehaviour {
    public AudioClip music;
    public List<GameObject> Screens;
    private int id;
    private int flashID;
    public float flashInterval = .2f;

	/// <summary>
	/// Delay in seconds before the sequence starts; Start turns it into an absolute Time.time
	/// deadline, and each later phase sets it the same way.
	/// </summary>
	public float timer = 5f;
	// Use this for initialization
	void Start () {

        timer = Time.time + timer;

        FindObjectOfType<MusicManager>().GetComponent<AudioSource>().clip = music;
        FindObjectOfType<MusicManager>().GetComponent<AudioSource>().Play();

        FindObjectOfType<MusicManager>().changeState("fadeIn", 0f);
    }

    // Update is called once per frame
    private void Update()
    {
        // Phases 0 to 2 fade Screens[1] in and back out. Alpha moves by a fixed 0.008 per frame,
        // so speed depends on frame rate: from an alpha of 0 the fade in takes about 126 frames.
        if (timer < Time.time && id < 3)
        {
            if (id == 0)
            {
                id = 1;
            }

            if (id == 1)
            {
                // The check runs before the increment. On the switching frame alpha is raised once
                // more, and the id == 2 block below then lowers it once in the same frame; the 2.3
                // s hold applies only after that.
                if (Screens[1].GetComponent<SpriteRenderer>().color.a > 1f)
                {
                    id = 2;
                    timer = Time.time + 2.3f;
                }
                Screens[1].GetComponent<SpriteRenderer>().color = new Color(255, 255, 255, 0.008f + Screens[1].GetComponent<SpriteRenderer>().color.a);
            }
            if (id == 2)
            {
                Screens[1].GetComponent<SpriteRenderer>().color = new Color(255, 255, 255, Screens[1].GetComponent<SpriteRenderer>().color.a - .008f);
                if (Screens[1].GetComponent<SpriteRenderer>().color.a <= 0f)
                {
                    // Hides everything and waits 2 s before the slideshow.
                    id = 3;
                    timer = Time.time + 2f;
                    deactivateScreens();
                }
            }

        }
        // Phases 3 to 6 show Screens[id - 1], that is Screens[2] to Screens[5], with delays chosen
        // below: 3 s, 3 s, 2.5 s, then 0.5 s.
        if (timer < Time.time && id > 2 && id < 7 && id < Screens.Count)
        {
            deactivateScreens();
            Screens[id - 1].SetActive(true);
            id++;
            // When id reaches 7, Screens[5] is hidden again in the same frame, leaving 0.5 s blank
            // before the flashes.
            if (id == 7) //flash
            {
                deactivateScreens();
            }
            if (id == 6) //Long Pause
            {
                timer = Time.time + 2.5f;
            }
            else if(id == 7) //flash
            {
                timer = Time.time + .5f;
            }
            else
            {
                timer = Time.time + 3f;
            }
        }
        // Flash phase: flashID 0 to 8 selects Screens[5 + flashID % 3], so Screens[5], [6] and [7]
        // cycle three times, each shown for flashInterval.
        if (timer < Time.time && id == 7)
        {
            deactivateScreens();
            if(flashID == 0)
            {
                Screens[id - 2 + flashID].SetActive(true);
                flashID++;
                timer = Time.time + flashInterval;
            }
            else if (flashID == 1)
            {
                Screens[id - 2 + flashID].SetActive(true);
                flashID++;
                timer = Time.time + flashInterval;
            }
            else if (flashID == 2)
            {
                Screens[id - 2 + flashID].SetActive(true);
                flashID++;
                timer = Time.time + flashInterval;
            }
            else if (flashID == 3)
            {
                Screens[id - 2 + flashID - 3].SetActive(true);
                flashID++;
                timer = Time.time + flashInterval;
            }
            else if (flashID == 4)
            {
                Screens[id - 2 + flashID - 3].SetActive(true);
                flashID++;
                timer = Time.time + flashInterval;
            }
            else if (flashID == 5)
            {
                Screens[id - 2 + flashID - 3].SetActive(true);
                flashID++;
                timer = Time.time + flashInterval;
            }
            else if (flashID == 6)
            {
                Screens[id - 2 + flashID - 6].SetActive(true);
                flashID++;
                timer = Time.time + flashInterval;
            }
            else if (flashID == 7)
            {
                Screens[id - 2 + flashID - 6].SetActive(true);
                flashID++;
                timer = Time.time + flashInterval;
            }
            else if (flashID == 8)
            {
                // The last flash holds Screens[7] for 1.2 s and moves on to id 8 without
                // incrementing flashID.
                Screens[id - 2 + flashID - 6].SetActive(true);
                id++;
                timer = Time.time + 1.2f;
            }

        }
        // From id 8, each step shows Screens[id] for 4 s and advances, so Screens[8] to
        // Screens[18] are shown in turn.
        if(timer < Time.time && id > 7 && id < Screens.Count)
        {
            deactivateScreens();
            Screens[id].SetActive(true);
            if (id == 19)
            {
                // Screens[18] is inactive here, so its alpha only counts frames: dropping 0.001
                // per frame from 1, it reaches 0 after about 1000 frames, and then the scene
                // loads.
                Screens[id - 1].GetComponent<SpriteRenderer>().color = new Color(255, 255, 255, Screens[id - 1].GetComponent<SpriteRenderer>().color.a - .001f);
                if (Screens[id - 1].GetComponent<SpriteRenderer>().color.a <= 0f)
                {
                    FindObjectOfType<LevelManager>().LoadScene("Outside Building");
                }

            }
            else
            {
                id++;
                // On reaching 19 the timer is not reset, so this block runs on every following
                // frame, showing Screens[19] while the music fades out slowly.
                if (id == 19)
                {
                    FindObjectOfType<MusicManager>().changeState("fadeOutSlow", .5f);
                }
                else
                {
                    timer = Time.time + 4f;
                }
            }
        }
    }
    /// <summary>
    /// Hides every entry in Screens; phases call it before activating the one to show.
    /// </summary>
    void deactivateScreens()
    {
        for (int i = 0; i < Screens.Count; i++)
        {
            Screens[i].SetActive(false);
        }
    }
}
