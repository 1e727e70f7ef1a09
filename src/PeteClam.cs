/*
 * Runs the player character in a Pete dialogue scene. Each frame, Update first fades out a black
 * overlay. It then either waits for the ending timer to load the last scene, or runs the scene
 * loop. The loop swaps between the normal sprite and a "looking" set of parts, and copies the
 * dialogue manager's talking flag to whichever animator is active. It reads clicks in
 * setDestination and restarts Pete's dialogue whenever no interactable is held. Left clicks
 * advance dialogue and fire scripted effects keyed to the exact line on screen. Right clicks pick
 * a target by tag and configure its PeteInteractable.
 */
using UnityEngine;
using UnityEngine.UI;

public class PeteClam : MonoBehaviour
{
    /// <summary>
    /// World point the character heads for. Only its x is used: movePlayer keeps y and z, and
    /// checkIfWalking compares x alone.
    /// </summary>
    Vector3 Destination;
    public float speed = 4;

    /// <summary>
    /// curPos and lastPos are compared once per frame, so walking means the position changed since
    /// the previous frame.
    /// </summary>
    Vector3 curPos;
    Vector3 lastPos;

    private bool walking;
    Animator anim;

    [HideInInspector]
    public PeteInteractable interactable;
    public bool interacted;

    /// <summary>
    /// 1 when the destination lies to the right, otherwise 0; layerMode mirrors the x scale when it
    /// is 1.
    /// </summary>
    int direction;

    public string Emotion = "Normal";

    private PeteManager dMan;
    private DrawerScript drawer;
    private Inventory inv;

    public GameObject Pete;
    public GameObject copCar;

    /// <summary>
    /// Chooses what happens when timer expires. Only 1 has an effect, and only in the ending branch
    /// of Update, where it loads the last scene.
    /// </summary>
    int cutsceneID;

    /// <summary>
    /// A Time.time deadline; -1 means no pending deadline, and every check requires it to be above
    /// 0.
    /// </summary>
    float timer = -1;

    /// <summary>
    /// Selects which set of parts is visible; it is switched by specific dialogue lines in
    /// setDestination.
    /// </summary>
    bool looking;

    /// <summary>
    /// Index 0 is shown normally, indices 1 and 2 while looking (2 supplies the animator), and
    /// index 3 is switched on at the ending.
    /// </summary>
    public GameObject[] parts;

    Animator anim1;
    Animator anim2;

    public AudioSource a;

    public GameObject black;

    public float fadeSpeed = 0.5f;

    /// <summary>
    /// Set by the final line. After that, neither dialogue-start method does anything, and Update
    /// only waits for the timer.
    /// </summary>
    bool end;

    // Use this for initialization
    void Awake () {

        // Starting the destination at the current position means nothing moves until a target is
        // chosen.
        Destination = transform.position;
        anim = GetComponent<Animator>();

        dMan = FindObjectOfType<PeteManager>();
        drawer = FindObjectOfType<DrawerScript>();

        // anim1 is the same Animator as anim; anim is reassigned every frame to anim1 or anim2
        // depending on looking.
        anim1 = GetComponent<Animator>();
        // Requires parts to hold at least three entries when the object wakes.
        anim2 = parts[2].GetComponent<Animator>();
    }

    // Update is called once per frame
    void Update () {

        // Fades by fadeSpeed alpha per second; with fadeSpeed 0.5 and a starting alpha of 1, the
        // fade lasts 2 seconds. During the fade no input is read and no dialogue starts.
        if(black.GetComponent<SpriteRenderer>().color.a > 0)
        {
            black.GetComponent<SpriteRenderer>().color = new Color(0, 0, 0, black.GetComponent<SpriteRenderer>().color.a - (fadeSpeed * Time.deltaTime));
        }
        else if (end)
        {
            // At the ending, once the deadline has passed, cutscene 1 loads "Last Scene".
            if(timer > 0 && Time.time > timer)
            {
                switch (cutsceneID)
                {
                    case 1:
                        FindObjectOfType<LevelManager>().LoadScene("Last Scene");
                        break;
                }
            }
                   
        }
        else
        {
            if (!looking)
            {
                GetComponent<SpriteRenderer>().enabled = true;
                parts[0].SetActive(true);
                parts[1].SetActive(false);
                parts[2].SetActive(false);
                anim = anim1;
            }
            else
            {
                GetComponent<SpriteRenderer>().enabled = false;
                parts[0].SetActive(false);
                parts[1].SetActive(true);
                parts[2].SetActive(true);
                anim = anim2;
            }

            // Goes to whichever animator is active, so both the normal and the looking sprites
            // animate speech.
            anim.SetBool("Talking", dMan.talking);

            setDestination();
            checkIfWalking();

            // When interactable is cleared, for example by cancelInteraction after a finished
            // sentence, Pete's dialogue restarts at node 0 in the same frame.
            if(interactable == null)
            {
                startThatShit();
            }

            // Outside the ending, every case is empty, so an expired timer always restarts Pete's
            // dialogue at node 100 and then clears the timer. The "sleep" line sets a 3 second
            // timer that leads here.
            if(timer > 0 && Time.time > timer)
            {
                switch (cutsceneID)
                {
                    case 1:
                        break;
                    case 2:
                        break;
                    case 3:
                        break;
                    case 4:
                        break;
                }
                startCertain(100);
                timer = -1;
            }
        }       
    }

    /// <summary>
    /// Same setup as the node 0 start, but enters the given node. Pete is target1 and the player is
    /// target2. Setting interacted stops checkIfWalking from starting node 0 on top of it.
    /// </summary>
    void startCertain(int part)
    {
        if (!end)
        {
            interactable = Pete.GetComponent<PeteInteractable>();
            interacted = false;
            interactable.target1 = interactable.gameObject;
            interactable.target2 = this.gameObject;
            interactable.dialogueChoices = true;
            interactable.done = false;
            Destination = interactable.targetPosition;
            lookAtDestination();
            resetEmotion();

            interactable.StartDialogue(part);
            interacted = true;
        }
    }

    void startThatShit()
    {
        if (!end)
        {
            interactable = Pete.GetComponent<PeteInteractable>();
            interacted = false;
            interactable.target1 = interactable.gameObject;
            interactable.target2 = this.gameObject;
            interactable.dialogueChoices = true;
            interactable.done = false;
            Destination = interactable.targetPosition;
            lookAtDestination();
            resetEmotion();



            interactable.StartDialogue(0);
            interacted = true;
        }
    }

    /// <summary>
    /// Uses y as depth: z becomes y + 5 and the scale is 1.8 - z/12. For example, y = -1 gives z =
    /// 4 and a scale of about 1.467. The x scale is then mirrored when facing right; the else
    /// branch leaves it unchanged.
    /// </summary>
    void layerMode()
    {
        transform.position = new Vector3(transform.position.x, transform.position.y, transform.position.y + 5);

        transform.localScale = new Vector3(-transform.position.z / 12f + 1.8f, -transform.position.z / 12f + 1.8f, transform.localScale.z);

        if (direction == 1)
        {
            transform.localScale = new Vector3(-transform.localScale.x, transform.localScale.y, transform.localScale.z);
        }
        else
        {
            transform.localScale = new Vector3(transform.localScale.x, transform.localScale.y, transform.localScale.z);
        }
    }

    /// <summary>
    /// The character counts as still when its position is unchanged since the last frame. If it is
    /// still, holds a target not yet used, and sits exactly at the destination x, it adopts the
    /// target's facing. It then speaks the monologue, or starts node 0 when dialogueChoices is set.
    /// </summary>
    void checkIfWalking()
    {
        curPos = transform.position;
        if (curPos == lastPos)
        {
            walking = false;

            if (interactable != null && !interacted)
            {
                if(Destination.x == transform.position.x)
                {
                    print(interactable.name);
                    direction = interactable.direction;
                    if (!interactable.dialogueChoices)
                    {
                        interactable.Interact(interactable.monologue);
                        interacted = true;
                    }
                    else
                    {
                        interactable.StartDialogue(0);
                        interacted = true;
                    }

                }
            }
        }
        else
        {
            walking = true;
        }

        lastPos = curPos;
    }

    void movePlayer()
    {

        // Moves only along x, at speed world units per second; MoveTowards stops exactly on the
        // target x, which the equality test in checkIfWalking depends on.
        float step = speed * Time.deltaTime;

        if (Destination != transform.position)
        {
            transform.position = Vector3.MoveTowards(transform.position, new Vector3(Destination.x, transform.position.y, transform.position.z), step);
        }

    }

    /// <summary>
    /// Dropping the interactable makes the next Update restart Pete's dialogue, unless end is set.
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

        if (Input.GetMouseButtonDown(0))
        {

            Vector3 v3 = Input.mousePosition;
            v3.z = 10.0f;

            // A click advances dialogue only while standing, while dialogue is active, and while
            // no choice buttons exist, so choices cannot be clicked past.
            if (!walking && dMan.dialogueActive && GameObject.FindGameObjectsWithTag("Button").Length == 0)
            {
        
                // These text checks run before skipSentence, so each one reacts to the line on
                // screen at the moment it is clicked away.
                if(dMan.dText.text == "I won’t be able to sleep until I’ve got it all figured out.")
                {
                    timer = Time.time + 3;
                    cutsceneID = 1;
                }

                if (dMan.dText.text == "Maybe I can help.")
                {
                    Pete.GetComponent<Animator>().Play("PeteUp");
                }
                  
                if(dMan.dText.text == "Here, let me show you something.")
                {
                    Pete.GetComponent<Animator>().Play("PeteBack");
                }

                // These two lines switch between the looking parts and the normal sprite.
                if(dMan.dText.text == "Where are you going?")
                {
                    looking = true;
                }

                if (dMan.dText.text == "It might be. Found it at the office this morning.")
                {
                    looking = false;
                }

                if (dMan.dText.text == "I mean, the mob? Conspiracies like this?")
                {
                    Pete.GetComponent<Animator>().Play("handHover");
                }
                
                // Final line: unlocks an achievement when a SteamScript exists, plays the clip,
                // marks the end, shows parts[3], and arms a 3 second timer for cutscene 1.
                if(dMan.dText.text == "That’ll get ya killed.")
                {

                    if (FindObjectOfType<SteamScript>() != null)
                    {
                        FindObjectOfType<SteamScript>().UnlockSteamAchievement("medal_12");
                    }


                    a.Play();
                    end = true;
                    parts[3].SetActive(true);
                    timer = Time.time + 3;
                    cutsceneID = 1;
                }

                // The return value is not used here.
                if (!dMan.skipSentence())
                {
                }

                // Once the sentence has finished and no buttons are up, the interaction is dropped
                // so Update can restart Pete's dialogue.
                if (dMan.IsSentenceDone() && GameObject.FindGameObjectsWithTag("Button").Length == 0)
                {
                    cancelInteraction();
                }

                if (dMan.dText.text == "You know me, dude. I say leave it.")
                {
                    copCar.GetComponent<Animator>().Play("carDriveAway");
                }
            }
        }

        // A raycast with a zero direction picks the collider under the cursor. Any hit first
        // cancels the current interaction, so interactable is null for the tag checks below.
        if (Input.GetMouseButtonDown(1))
        {
            RaycastHit2D hit = Physics2D.Raycast(Camera.main.ScreenToWorldPoint(Input.mousePosition), Vector2.zero);

            if (hit.collider != null && GameObject.FindGameObjectsWithTag("Button").Length == 0)
            {

                cancelInteraction();

                // A drawer item is described at once through the player's own PeteInteractable,
                // using the item's Interactable monologue. No destination is set, the drawer is
                // toggled, and the hover popup is removed.
                if (hit.collider.gameObject.tag == "ITEM IN DRAWER" && interactable == null)
                {
                    interactable = this.GetComponent<PeteInteractable>();
                    interacted = false;
                    interactable.target1 = this.gameObject;
                    interactable.target2 = this.gameObject;
                    interactable.dialogueChoices = false;
                    interactable.done = false;
                    interactable.Interact(hit.collider.GetComponent<Interactable>().monologue);
                    interacted = true;

                    drawer.CloseOrOpen();

                    interactable.destroyPopup();



                }
                else if (hit.collider.gameObject.tag == "ITEM" && interactable == null)
                {

                    
                    // Items and examinables become walk targets; their monologue is spoken by
                    // checkIfWalking on arrival because dialogueChoices is false.
                    interactable = hit.collider.GetComponent<PeteInteractable>();
                    interacted = false;
                    interactable.target1 = this.gameObject;
                    interactable.target2 = this.gameObject;
                    interactable.dialogueChoices = false;
                    interactable.done = false;
                    Destination = interactable.targetPosition;
                    lookAtDestination();
                    resetEmotion();
                    anim.SetBool("Sitting", false);

                }

                else if (hit.collider.gameObject.tag == "EXAMINE" && interactable == null)
                {

                    interactable = hit.collider.GetComponent<PeteInteractable>();
                    interacted = false;
                    interactable.target1 = this.gameObject;
                    interactable.target2 = this.gameObject;
                    interactable.dialogueChoices = false;
                    interactable.done = false;
                    Destination = interactable.targetPosition;
                    lookAtDestination();
                    resetEmotion();
                    anim.SetBool("Sitting", false);

                }
                
                else if (hit.collider.gameObject.tag == "NPC" && interactable == null) {

                    // For NPCs the NPC itself is target1, and dialogueChoices is true, so arrival
                    // starts its node 0 conversation.
                    interactable = hit.collider.GetComponent<PeteInteractable>();
                    interacted = false;
                    interactable.target1 = interactable.gameObject;
                    interactable.target2 = this.gameObject;
                    interactable.dialogueChoices = true;
                    interactable.done = false;
                    Destination = interactable.targetPosition;
                    lookAtDestination();
                    resetEmotion();
                    anim.SetBool("Sitting", false);
                }
                
            }
        }
    }

    void resetEmotion()
    {
        Emotion = "Normal";
    }

    /// <summary>
    /// Ties count as facing left (0).
    /// </summary>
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
