/*
 * Runs the player side of a phone-call scene. Each frame it reads mouse clicks to advance or start
 * dialogue, then runs a small timer-driven cutscene sequence. Dialogue work goes to a
 * CubicleInteractable, which passes lines to the scene's CubicleManager. The manager's displayed
 * text is read back to tell which story branch was reached. The fields timer and cutsceneID are
 * the shared state: setDestination or Update stores a step and a time, and a later Update runs
 * that step once the time has passed, with -1 switching the sequence off.
 */
using UnityEngine;
using UnityEngine.UI;
public class CubicleClam : MonoBehaviour
{
    public float speed = 4;
    public string Emotion = "Normal";
    private Vector3 Destination;
    public float fadeSpeed = 1;
    private Vector3 curPos;
    private Vector3 lastPos;
    private bool walking;
    private Animator anim;
    /// <summary>
    /// The CubicleInteractable now bound to the player, or null when there is none. Right-click
    /// targeting only binds a new one while this is null, and CubicleInteractable.Update compares
    /// itself against it to decide whether to animate.
    /// </summary>
    [HideInInspector]
    public CubicleInteractable interactable;
    public bool interacted;
    /// <summary>
    /// Object whose CubicleInteractable runs the scripted dialogue started by startCertain.
    /// </summary>
    public GameObject interact;
    /// <summary>
    /// Facing set by lookAtDestination: 1 when the destination lies to the right, otherwise 0.
    /// </summary>
    private int direction;
    /// <summary>
    /// Scene objects used by fixed index: 0 is shown on Awake and hidden at the greeting line, 3
    /// holds the phone Animator states, 4 is hidden when a call ends, and 2 and 5 are animated in
    /// the closing steps.
    /// </summary>
    public GameObject[] Shots;
    private CubicleManager dMan;
    private Inventory inv;
    /// <summary>
    /// Next cutscene step for Update: 0 opens the call, 1 chains into 2 and then node 100, and 5
    /// loads the closing scene.
    /// </summary>
    private int cutsceneID;
    private bool started;
    private Alert alert;
    // Use this for initialization
    void Awake()
    {
        Shots[0].SetActive(true);
        // Destination starts at the current position, so nothing is pending. The manager, alert
        // and inventory are the first of their type found in the scene.
        Destination = transform.position;
        anim = this.GetComponent<Animator>();
        dMan = FindObjectOfType<CubicleManager>();
        alert = FindObjectOfType<Alert>();
        inv = FindObjectOfType<Inventory>();
    }
    /// <summary>
    /// Time.time at which the pending cutscene step fires; any value at or below zero means no step
    /// is pending.
    /// </summary>
    private float timer = -1;
    void Start()
    {
        // Schedules step 0, so the conversation opens one second after the scene starts.
        timer = Time.time + 1;
        cutsceneID = 0;
    }

    // Update is called once per frame
    void Update()
    {
        // Input is handled before the timer check. A step scheduled by a click always lies in the
        // future, so it fires on a later frame, not this one.
        setDestination();
        if (timer > 0 && Time.time > timer)
        {
            switch (cutsceneID)
            {
                case 0:
                    startConvo();
                    timer = -1;
                    break;
                // Step 1 fires three seconds after a call-ending line. It brings Shots[2] into
                // frame and schedules step 2 two seconds later.
                case 1:
                    Shots[2].GetComponent<Animator>().SetBool("inFrame", true);
                    timer = Time.time + 2;
                    cutsceneID = 2;
                    break;
                // Step 2 starts node 100 on the scripted target and clears the timer, ending the
                // chain.
                case 2:
                    Shots[5].GetComponent<Animator>().SetBool("Turned", true);
                    startCertain(100);
                    timer = -1;
                    break;
                // Step 5 fires three seconds after the fruit pie line and leaves for the closing
                // scene.
                case 5:
                    FindObjectOfType<LevelManager>().LoadScene("beforeCredits");
                    timer = -1;
                    break;

            }
        }
    }
    /// <summary>
    /// Takes the phone animator out of its ringing state into its active one, then starts dialogue
    /// node 0.
    /// </summary>
    void startConvo()
    {

        Shots[3].GetComponent<Animator>().SetBool("Ringing", false);
        Shots[3].GetComponent<Animator>().SetBool("Active", true);
        startCertain(0);
        started = true;
    }
    /// <summary>
    /// Binds the interact object as the current interactable and starts the given node on it.
    /// Choices are on, the interact object is the first target and the player the second.
    /// StartDialogue shows nothing when that object has no Dialogue asset, but the fields set here
    /// still apply.
    /// </summary>
    void startCertain(int where)
    {
        interactable = interact.GetComponent<CubicleInteractable>();
        interacted = false;
        interactable.target1 = interactable.gameObject;
        interactable.target2 = this.gameObject;
        interactable.dialogueChoices = true;
        interactable.done = false;
        Destination = interactable.targetPosition;
        lookAtDestination();
        resetEmotion();
        interactable.StartDialogue(where);
        interacted = true;
    }
    /// <summary>
    /// Ends the manager's dialogue and drops the binding, which lets the next right click bind a
    /// new target. With nothing bound it does nothing.
    /// </summary>
    void cancelInteraction()
    {
        if (interactable != null)
        {
            interactable.cancelDia();
            interactable = null;
        }
    }
    void setDestination()
    {
        // A left click advances dialogue only while a dialogue is active and no choice buttons are
        // showing. FindGameObjectsWithTag returns only active objects, so hidden pooled buttons do
        // not block it.
        if (Input.GetMouseButtonDown(0))
        {
            Vector3 mouse = Input.mousePosition;
            mouse.z = 10;
            //The Input.mousePosition is the position where you point to your screen
            //If the game noticed that you click on something and the speech isnt started - interactable not started

            if (!walking && dMan.dialogueActive && GameObject.FindGameObjectsWithTag("Button").Length == 0)
            {
                // These comparisons read dText.text, which the manager fills with the whole
                // filtered sentence at once. Typing only paces sound, so a line matches as soon as
                // it appears. The greeting picks node 1 when the saved PizzaBoy value equals 1,
                // else node 10; an absent key reads as 0.
                if (dMan.dText.text == " Snacky Bay Prime Mayonnaise, you’ve reached senior sales representative.")
                {
                    Shots[0].SetActive(false);
                    if (PlayerPrefs.GetFloat("PizzaBoy") == 1)
                    {
                        startCertain(1);
                    }
                    else
                    {
                        startCertain(10);
                    }
                }
                // Any of these call-ending lines idles the phone, hides Shots[4] and schedules
                // cutscene step 1 three seconds out.
                if (dMan.dText.text == " Alright, nevermind." || dMan.dText.text == " He ran off. " || dMan.dText.text == " They hung up. " || dMan.dText.text == " ...He hung up."
                    || dMan.dText.text == " But I BETTER get it, too." || dMan.dText.text == " He’s gone.")
                {
                    Shots[3].GetComponent<Animator>().SetBool("Active", false);
                    Shots[3].GetComponent<Animator>().SetBool("Idle", true);
                    Shots[4].SetActive(false);
                    timer = Time.time + 3;
                    cutsceneID = 1;
                }

                // Three of the ending lines also set a matching message on the Alert before
                // playing it.
                if (dMan.dText.text == " ...He hung up.")
                {
                    alert.Text.text = "Pizza Boy will never forget this.";
                    alert.Play();
                }
                if (dMan.dText.text == " But I BETTER get it, too.")
                {
                    alert.Text.text = "Pizza Boy will now spend 100 hours a week waiting for his slice.";
                    alert.Play();
                }
                if (dMan.dText.text == " He’s gone.")
                {
                    alert.Text.text = "Pizza Boy got you real good.";
                    alert.Play();
                }
                if (dMan.dText.text == " Fruit pie.")
                {
                    Shots[2].GetComponent<Animator>().Play("DumbSmilePete");
                    Shots[5].GetComponent<Animator>().Play("DumbSmile");
                    timer = Time.time + 3;
                    cutsceneID = 5;
                }
                // Advances whatever dialogue is loaded at this point, including one that
                // startCertain has just begun above.
                dMan.skipSentence();

                // IsSentenceDone is true only once the last sentence was fully typed. If
                // skipSentence then left no choice buttons, the interaction is dropped.
                if (dMan.IsSentenceDone() && GameObject.FindGameObjectsWithTag("Button").Length == 0)
                {
                    cancelInteraction();
                }
            }
        }
        if (Input.GetMouseButtonDown(1))
        {
            // A zero-length raycast from the cursor's world point acts as a point hit test for the
            // single collider under the cursor. cancelInteraction runs first, so interactable is
            // null for the tag checks below.
            RaycastHit2D hit = Physics2D.Raycast(Camera.main.ScreenToWorldPoint(Input.mousePosition), Vector2.zero);
            if (hit.collider != null && GameObject.FindGameObjectsWithTag("Button").Length == 0)
            {
                cancelInteraction();
                // A drawer item speaks through the player's own CubicleInteractable, playing the
                // monologue held on the clicked object. It then returns, so no other tag branch
                // runs.
                if (hit.collider.gameObject.tag == "ITEM IN DRAWER" && interactable == null)//detect Interactable
                {
                    interactable = this.GetComponent<CubicleInteractable>();
                    interacted = false;
                    interactable.target1 = this.gameObject;
                    interactable.target2 = this.gameObject;
                    interactable.dialogueChoices = false;
                    interactable.done = false;

                    interactable.Interact(hit.collider.GetComponent<Interactable>().monologue);

                    interacted = true;
                    interactable.destroyPopup();
                    return;
                }
                else if (hit.collider.gameObject.tag == "ITEM" && interactable == null)//detect Interactable
                {
                    interactable = hit.collider.GetComponent<CubicleInteractable>();
                    interacted = false;
                    interactable.target1 = this.gameObject;
                    interactable.target2 = this.gameObject;
                    interactable.dialogueChoices = false;
                    interactable.done = false;

                    Destination = interactable.targetPosition;
                    lookAtDestination();
                    resetEmotion();

                }
                if (hit.collider.gameObject.tag == "EXAMINE" && interactable == null)//detect Interactable
                {
                    interactable = hit.collider.GetComponent<CubicleInteractable>();
                    interacted = false;
                    interactable.target1 = this.gameObject;
                    interactable.target2 = this.gameObject;
                    interactable.dialogueChoices = false;
                    interactable.done = false;
                    Destination = interactable.targetPosition;
                    lookAtDestination();
                    resetEmotion();

                }
                // NPCs are bound with choices on and the NPC itself as first target.
                if (hit.collider.gameObject.tag == "NPC" && interactable == null)//detect Interactable
                {
                    interactable = hit.collider.GetComponent<CubicleInteractable>();
                    interacted = false;
                    interactable.target1 = interactable.gameObject;
                    interactable.target2 = this.gameObject;
                    interactable.dialogueChoices = true;
                    interactable.done = false;
                    Destination = interactable.targetPosition;
                    lookAtDestination();
                    resetEmotion();

                }
            }
        }
    }

    void resetEmotion()
    {
        Emotion = "Normal";
    }

    void lookAtDestination()
    {
        // Example: a destination at x 3 with the player at x 1 gives 1; an equal x counts as left
        // and gives 0.
        if (Destination.x > transform.position.x)
        {
            direction = 1;
        }
        else direction = 0;
    }
}
