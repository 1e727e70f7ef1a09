/*
 * Runs a scripted street scene. The first frame opens Duck's dialogue. Each left click during
 * dialogue compares the exact line shown in dText against known lines to change animations,
 * control the shared MusicManager, or schedule the next dialogue asset through timer and
 * cutsceneID. Update opens that dialogue once the time passes. A black overlay fades out at the
 * start and fades back in at the end, after which "Outside Club" is loaded.
 */
using UnityEngine;

public class clamStreet : MonoBehaviour
{
    private Vector3 Destination;
    private Vector3 curPos;
    private Vector3 lastPos;
    private bool walking;
    private Animator anim;
    [HideInInspector]
    public interactableStreet interactable;
    public bool interacted;
    private int direction;
    private managerStreet dMan;
    private DrawerScript drawer;
    private Inventory inv;
    private bool startDialogue;
    /// <summary>
    /// Is 0 while the opening fade lowers Black's alpha. It is set to 1 once the overlay is clear,
    /// or when the closing fade starts, so the two fades never fight.
    /// </summary>
    int fade;
    public GameObject Black;
    bool fadeOut;
    public GameObject Duck;
    public GameObject DuckHand;
    public GameObject Card;
    public float speed = 4.0f;
    public string Emotion = "Normal";
    public Dialogue d1;
    public Dialogue d2;
    public Dialogue d3;
    /// <summary>
    /// Holds the pending step. Clicks set 1, 3, 6, 8 or 10; Update starts the matching dialogue and
    /// moves to 2, 4, 7, 9 or 11, so each step fires only once.
    /// </summary>
    int cutsceneID;
    /// <summary>
    /// Holds an absolute Time.time value. For example, a click at 10.0 s that adds 2 lets the
    /// pending step run on the first frame after 12.0 s.
    /// </summary>
    public float timer;
    public float fadeSpeed = 0.1f;
    public AudioClip m;

    void Awake()
	{
		Destination = new Vector3(-6.53f,0.9f,0);
		anim = GetComponent<Animator>();
		dMan = FindObjectOfType<managerStreet>();
        drawer = FindObjectOfType<DrawerScript>();
	}

    /// <summary>
    /// A MusicManager must already be in the scene, or FindObjectOfType returns null and this
    /// throws.
    /// </summary>
    void Start()
    {
		FindObjectOfType<MusicManager>().GetComponent<AudioSource>().clip = m;
		FindObjectOfType<MusicManager>().GetComponent<AudioSource>().Play();
    }

    // Update is called once per frame
    void Update()
    {
        // Look flags are cleared every frame, so a click that sets them true holds them for one
        // frame only.
        anim.SetBool("Look", false);
        anim.SetBool("Look2", false);
        anim.SetBool("Talking", dMan.talking);
        setDestination();

		// Uses whatever Dialogue Duck's component already holds, at node 0.
		if (!startDialogue)
		{
			interactable = Duck.GetComponent<interactableStreet>();
			interactable.target1 = Duck;
			interactable.target2 = this.gameObject;
			interactable.dialogueChoices = true;
			interactable.done = false;
			interactable.StartDialogue(0);
			startDialogue = true;
		}
		
		// Each timed block points Duck's interactableStreet at a dialogue asset and a start node;
		// d3 is opened at nodes 0, 1 and 2 in turn.
		if (Time.time > timer && cutsceneID == 1)
		{
			interactable = Duck.GetComponent<interactableStreet>();
			interactable.d = d1;
			interactable.target1 = Duck;
			interactable.target2 = this.gameObject;
			interactable.dialogueChoices = true;
			interactable.done = false;
			interactable.StartDialogue(0);
			cutsceneID = 2;
		}

		if (Time.time > timer && cutsceneID == 3)
		{
			DuckHand.GetComponent<SpriteRenderer>().enabled = true;
			Duck.GetComponent<Animator>().SetBool("Out", true);
			interactable = Duck.GetComponent<interactableStreet>();
			interactable.d = d2;
			interactable.target1 = Duck;
			interactable.target2 = this.gameObject;
			interactable.dialogueChoices = true;
			interactable.done = false;
			interactable.StartDialogue(0);
			cutsceneID = 4;
		}

		if (Time.time > timer && cutsceneID == 6)
		{
			interactable = Duck.GetComponent<interactableStreet>();
			interactable.d = d3;
			interactable.target1 = Duck;
			interactable.target2 = this.gameObject;
			interactable.dialogueChoices = true;
			interactable.done = false;
			interactable.StartDialogue(0);
			cutsceneID = 7;
		}

		if (Time.time > timer && cutsceneID == 8)
		{
			interactable = Duck.GetComponent<interactableStreet>();
			interactable.d = d3;
			interactable.target1 = Duck;
			interactable.target2 = this.gameObject;
			interactable.dialogueChoices = true;
			interactable.done = false;
			interactable.StartDialogue(1);
			cutsceneID = 9;
		}

		if (Time.time > timer && cutsceneID == 10)
		{
			interactable = Duck.GetComponent<interactableStreet>();
			interactable.d = d3;
			interactable.target1 = Duck;
			interactable.target2 = this.gameObject;
			interactable.dialogueChoices = true;
			interactable.done = false;
			interactable.StartDialogue(2);
			cutsceneID = 11;
		}

        // Alpha falls by fadeSpeed per second, so at 0.1 a fully black overlay clears in ten
        // seconds.
        if (fade == 0)
        {
            if (Black.GetComponent<SpriteRenderer>().color.a > 0)
            {
                Black.GetComponent<SpriteRenderer>().color = new Color(0, 0, 0, Black.GetComponent<SpriteRenderer>().color.a - fadeSpeed * Time.deltaTime);
            }
            else
            {
                fade = 1;
            }
        }

        // Raises alpha at the same rate and loads "Outside Club" once the overlay is fully opaque.
        if (fadeOut)
        {
            if (Black.GetComponent<SpriteRenderer>().color.a < 1)
            {
                Black.GetComponent<SpriteRenderer>().color = new Color(0, 0, 0, Black.GetComponent<SpriteRenderer>().color.a + fadeSpeed * Time.deltaTime);
            }
            else
            {
				FindObjectOfType<LevelManager>().LoadScene("Outside Club");
            }
        }
    }

    /// <summary>
    /// Closes the open dialogue and drops the reference, so a second call does nothing.
    /// </summary>
    private void cancelInteraction()
    {
        if (interactable != null)
        {
            interactable.cancelDia();
            interactable = null;
        }
    }

    void setDestination()
    {
        //Click to move
        if (Input.GetMouseButtonDown(0))
        {
            Vector3 tmp = Input.mousePosition;
            tmp.z = 10f;
            
            // Clicks count only while dialogue is open and no choice buttons exist, so clicks on
            // choices are left to the buttons.
            if (walking == false && dMan.dialogueActive && GameObject.FindGameObjectsWithTag("Button").Length == 0)
            {
                // Matches the exact wording of lines, so any change to a line's text in the
                // dialogue data must be made here too.
                if (dMan.dText.text == "The neon signs, hysterical, naked.")
                {
                    Duck.GetComponent<Animator>().SetBool("Out", true);
					// Waits one second and then opens d1 through cutsceneID 1, while the music
					// fades out from half volume.
					timer = Time.time + 1;
					cutsceneID = 1;
					FindObjectOfType<MusicManager>().changeState("fadeOut", 0.5f);
                }

				if (dMan.dText.text == "....")
				{
					FindObjectOfType<MusicManager>().changeState("fadeIn", 0);
				}

				if (dMan.dText.text == "Maybe it's willful ignorance. Maybe you know, deep down, all along, this is what it's")
				{
					FindObjectOfType<MusicManager>().stopMusic();
				}

				if (dMan.dText.text == ".....")
				{
					FindObjectOfType<MusicManager>().GetComponent<AudioSource>().clip = m;
					FindObjectOfType<MusicManager>().GetComponent<AudioSource>().Play();
				}

				if (dMan.dText.text == "But when it did, you just weren't-")
				{
					FindObjectOfType<MusicManager>().changeState("fadeOut", 0.5f);
				}

				if (dMan.dText.text == "Hey, here's an idea. I know a place.")
				{

					Duck.GetComponent<Animator>().SetBool("Out", false);
					timer = Time.time + 1;
					cutsceneID = 3;
				}

				// Shows the card and opens d3 at node 0 two seconds later.
				if (dMan.dText.text == "Chances are, whatever answers you're looking for, you'll find them there.")
				{
					Card.GetComponent<SpriteRenderer>().enabled = true;
					timer = Time.time + 2;
					cutsceneID = 6;
				}

				if (dMan.dText.text == "... Hello?")
				{
					Card.GetComponent<SpriteRenderer>().enabled = false;
					Duck.GetComponent<SpriteRenderer>().enabled = false;
					DuckHand.GetComponent<SpriteRenderer>().enabled = false;
					anim.SetBool("Look", true);
					timer = Time.time + 2;
					cutsceneID = 8;
				}

				if (dMan.dText.text == "... Where'd you go?")
				{
					anim.SetBool("Look2", true);
					timer = Time.time + 2;
					cutsceneID = 10;
				}

				// Starts the closing fade. fade is set to 1 so the opening fade cannot lower the
				// alpha again.
				if (dMan.dText.text == "Could use a bite to eat.")
				{
					fadeOut = true;
					fade = 1;
				}

                // The return value is ignored; only the call matters.
                if (dMan.skipSentence() == false)
                {

                }

                // Ends the interaction once the line is finished and no choice buttons were made
                // for it.
                if(dMan.IsSentenceDone() && GameObject.FindGameObjectsWithTag("Button").Length == 0)
                    cancelInteraction();

            }
        }

    }

    private void resetEmotion()
    {
        Emotion = "Normal";
    }
	
	void lookAtDestination()
	{
		if (Destination.x > transform.position.x)
		{
			direction = 1;
		}
		else
		{
			direction = 0;
		}
	}
}
