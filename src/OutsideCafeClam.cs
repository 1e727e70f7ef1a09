/*
 * Drives the player character outside the cafe. Each frame it maps an emotion string and the
 * dialogue state onto animator flags, moves the character along x toward a destination, and
 * derives height, depth and scale from that position. Mouse clicks either advance the dialogue
 * held by the OutsideCafeManager or choose a new destination or interactable. Stopping at that
 * target fires a monologue, a dialogue or a scene load. Click movement stays locked until a
 * particular dialogue line sets initializedDone, and a squat begun by another line blocks input
 * until a timed monologue plays.
 */
using UnityEngine;

public class OutsideCafeClam : MonoBehaviour
{
    /// <summary>
    /// Horizontal speed in world units per second; movePlayer scales it by Time.deltaTime, so at 4
    /// the character covers 4 units each second at any frame rate.
    /// </summary>
    public float speed = 4f;
    /// <summary>
    /// Only x is used for movement; y and z are overwritten every frame by walkUpAndDown and
    /// layerMode, so the 0.9 y set in Awake has no effect.
    /// </summary>
    private Vector3 Destination;
    private Vector3 curPos;
    /// <summary>
    /// Position captured in the previous checkIfWalking call; comparing against it is the only way
    /// walking is detected, with no velocity kept.
    /// </summary>
    private Vector3 lastPos;
    private bool walking;
    private Animator anim;

    [HideInInspector]
    public OutsideCafeInteractable interactable;
    /// <summary>
    /// Set once the claimed interactable has fired, so checkIfWalking does not replay it on every
    /// stationary frame.
    /// </summary>
    public bool interacted;
    /// <summary>
    /// 1 faces right (layerMode makes the x scale negative), 0 faces left.
    /// </summary>
    private int direction = 1;
    private OutsideCafeManager dMan;
    /// <summary>
    /// Read every frame by Update; only Normal, Angry, Sad and Schocked change the animator, and
    /// any other value leaves the previous flags in place.
    /// </summary>
    public string Emotion = "Normal";
    private DrawerScript drawer;
    private Inventory inv;
    /// <summary>
    /// True from the squat dialogue line until the timer passes; while true, clicks cannot move the
    /// character or start right-click interactions.
    /// </summary>
    private bool squatting;

    private bool initialized;
    /// <summary>
    /// Stays false until the line checked in setDestination is reached, blocking click movement and
    /// right-click interaction until then.
    /// </summary>
    private bool initializedDone;
    public GameObject firstDialogue;
    public GameObject jellyDialogue;
    private float timer;

    public AudioClip m;
    public AudioClip cm;

    void Awake()
    {
        // Get destination for OutsideCafeClam
        Destination = new Vector3(-6.53f, 0.9f, 0);
        anim = GetComponent<Animator>();
        // Looked up once; Update reads dMan every frame, so without an OutsideCafeManager in the
        // scene Update throws a NullReferenceException.
        dMan = FindObjectOfType<OutsideCafeManager>();
        drawer = FindObjectOfType<DrawerScript>();
    }

    // Update is called once per frame
    void Update()
    {
        // Each branch sets all three emotion flags, so at most one is true; the string comparison
        // is exact and case sensitive.
        if(Emotion == "Normal")
        {
            anim.SetBool("ClamAngry", false);
            anim.SetBool("ClamSad", false);
            anim.SetBool("ClamSchocked", false);
        }

        if (Emotion == "Angry")
        {
            anim.SetBool("ClamAngry", true);
            anim.SetBool("ClamSad", false);
            anim.SetBool("ClamSchocked", false);
        }

        if (Emotion == "Sad")
        {
            anim.SetBool("ClamAngry", false);
            anim.SetBool("ClamSad", true);
            anim.SetBool("ClamSchocked", false);
        }

        if (Emotion == "Schocked")
        {
            anim.SetBool("ClamAngry", false);
            anim.SetBool("ClamSad", false);
            anim.SetBool("ClamSchocked", true);
        }

        anim.SetBool("Walking", walking);
        anim.SetBool("Talking", dMan.talking);
        // Movement and click handling run before checkIfWalking, so a step taken this frame counts
        // as walking; layerMode and walkUpAndDown then fix z and y afterwards.
        movePlayer();
        setDestination();
        checkIfWalking();
        layerMode();
        walkUpAndDown();

        // Runs on the first Update rather than in Awake. It claims firstDialogue's interactable
        // and sets the destination to its targetPosition, so the character walks there without a
        // click and checkIfWalking plays the monologue on arrival.
        if (!initialized)
        {
            interactable = firstDialogue.GetComponent<OutsideCafeInteractable>();
            interacted = false;
            interactable.target1 = gameObject;
            interactable.target2 = gameObject;
            interactable.dialogueChoices = false;
            interactable.done = false;

            Destination = interactable.targetPosition;
            lookAtDestination();
            resetEmotion();

            initialized = true;
        }

        // Ends the squat once Time.time passes the deadline, 15.11 seconds after it began. The
        // jellyDialogue object becomes target1, the manager's NPCPitch is taken from that
        // interactable, and the monologue plays at once.
        if(timer < Time.time && squatting)
        {
            FindObjectOfType<MusicManager>().GetComponent<AudioSource>().clip = m;
            FindObjectOfType<MusicManager>().GetComponent<AudioSource>().Play();
            squatting = false;
            anim.SetBool("Squat", false);
            interactable = jellyDialogue.GetComponent<OutsideCafeInteractable>();
            interacted = false;
            interactable.target1 = jellyDialogue;
            interactable.target2 = gameObject;
            interactable.dialogueChoices = false;
            interactable.done = false;

            dMan.NPCPitch = interactable.pitch;

            interactable.Interact(interactable.monologue);
            interacted = true;
        }
    }

    void walkUpAndDown()
    {
        // Height follows x along a straight line: x = -9 gives y = -5.11, and each unit to the
        // right adds 0.2. At the starting destination x = -6.53, y = -5.11 + (2.47 / 9) * 1.8 ≈
        // -4.62.
        float newY = -5.11f + ((transform.position.x + 9.0f) / 9.0f) * 1.8f;
        transform.position = new Vector3(transform.position.x, newY, transform.position.z);
    }

    void layerMode()
    {
        // Depth follows height (z = y + 5) and scale shrinks as z grows (1.7 - z / 8). With y ≈
        // -4.62, z ≈ 0.38 and scale ≈ 1.65, so the character draws smaller higher on screen.
        transform.position = new Vector3(transform.position.x, transform.position.y, transform.position.y + 5);
        transform.localScale = new Vector3(-transform.position.z / 8 + 1.7f, -transform.position.z / 8 + 1.7f, transform.localScale.z);

        // The x scale is rebuilt from z just above, so negating it for direction 1 never compounds
        // across frames.
        if (direction == 1)
        {
            transform.localScale = new Vector3(-transform.localScale.x, transform.localScale.y, transform.localScale.z);
        }
        else
        {
            transform.localScale = new Vector3(transform.localScale.x, transform.localScale.y, transform.localScale.z);
        }
    }

    void checkIfWalking()
    {
        curPos = transform.position;

        // Exact equality works because MoveTowards lands exactly on the target and the derived y
        // and z settle one frame after x stops changing.
        if (curPos == lastPos)
        {
            walking = false;

            if (interactable != null && !interacted)
            {
                // Arrival is judged by the child TextPoint's x rather than this object's, with an
                // exact comparison, so the interactable fires only if that x equals Destination.x.
                if (Destination.x == transform.GetComponentInChildren<TextPoint>().transform.position.x)
                {
                    direction = interactable.direction;

                    // An interactable named Go inside loads the Cafe scene instead of speaking.
                    if (interactable.name == "Go inside")
                    {
                        FindObjectOfType<LevelManager>().LoadScene("Cafe");
                    }
                    else if (!interactable.dialogueChoices)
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
        float step = speed * Time.deltaTime; // calculate distance to move

        if (Destination.x != transform.position.x)
            transform.position = Vector3.MoveTowards(transform.position, new Vector3(Destination.x, transform.position.y, transform.position.z), step);
    }

    void cancelInteraction()
    {
        if (interactable != null)
        {
            // The interactable's dialogue is cancelled before the reference is dropped, which
            // frees the slot for a new right-click.
            interactable.cancelDia();
            interactable = null;
        }
    }

    void setDestination()
    {
        if(Input.GetMouseButtonDown(0))
        {
            Vector3 mousePosition = Input.mousePosition;
            // ScreenToWorldPoint needs a depth; z = 10 puts the point 10 units in front of the
            // camera.
            mousePosition.z = 10;

            // A click while standing still, with dialogue active and no Button-tagged objects
            // present, advances the dialogue instead of moving the character.
            if (!walking && dMan.dialogueActive && GameObject.FindGameObjectsWithTag("Button").Length == 0)
            {
                // Dialogue lines are matched on their exact displayed text, so editing any of
                // these strings in the dialogue data disables the trigger.
                if(dMan.dText.text == "You boys seem to be having a good time.")
                {
                    FindObjectOfType<MusicManager>().stopMusic();
                }

                if (!dMan.skipSentence())
                {
                    if(dMan.dText.text == "Pete's probably waiting for me inside.")
                    {
                        initializedDone = true;
                    }

                    if (dMan.dText.text == "You know, that does look fun.")
                    {
                        // Starts a 15.11 second squat with its own clip; Update ends it and
                        // restores clip m.
                        squatting = true;
                        anim.SetBool("Squat", true);
                        timer = Time.time + 15.11f;

                        FindObjectOfType<MusicManager>().GetComponent<AudioSource>().clip = cm;
                        FindObjectOfType<MusicManager>().GetComponent<AudioSource>().Play();
                    }
                }

                if(dMan.IsSentenceDone() && GameObject.FindGameObjectsWithTag("Button").Length == 0)
                {
                    cancelInteraction();
                }
            }
            else
            {
                if(GameObject.FindGameObjectsWithTag("Button").Length == 0 && !drawer._IdleDown)
                {
                    // A walk is accepted only for clicks more than 2.9 units below the drawer, and
                    // only with the drawer not in _IdleDown, setup done and no squat running.
                    if((Camera.main.ScreenToWorldPoint(mousePosition).y) < drawer.transform.position.y - 2.9 && initializedDone && !squatting)
                    {
                        Destination = new Vector3(Camera.main.ScreenToWorldPoint(mousePosition).x, transform.position.y, transform.position.z);
                        lookAtDestination();
                        resetEmotion();
                        anim.SetBool("Sitting", false);
                        cancelInteraction();
                    }
                }
            }
        }

        if(initializedDone && !squatting)
        {
            if (Input.GetMouseButtonDown(1))
            {
                // A raycast with a zero direction acts as a point test under the cursor.
                RaycastHit2D hit = Physics2D.Raycast(Camera.main.ScreenToWorldPoint(Input.mousePosition), Vector2.zero);
                if (hit.collider != null)
                {
                    if (GameObject.FindGameObjectsWithTag("Button").Length == 0)
                    {
                        // Any hit first cancels the current interaction and stops movement, which
                        // leaves interactable null for the tag branches below.
                        cancelInteraction();
                        Destination = transform.position;

                        // Drawer items use this object's own interactable with the hit object's
                        // Interactable monologue, play at once without walking, and then close the
                        // drawer.
                        if (hit.collider.gameObject.tag == "ITEM IN DRAWER" && interactable == null)
                        {
                            interactable = GetComponent<OutsideCafeInteractable>();
                            interacted = false;
                            interactable.target1 = gameObject;
                            interactable.target2 = gameObject;
                            interactable.dialogueChoices = false;
                            interactable.done = false;
                            interactable.Interact(hit.collider.GetComponent<Interactable>().monologue);
                            interacted = true;
                            drawer.CloseOrOpen();
                            interactable.destroyPopup();
                        }

                        else if (hit.collider.gameObject.tag == "ITEM" && interactable == null)
                        {
                            // Items and examinable objects only prepare a monologue, which plays
                            // when checkIfWalking sees arrival at targetPosition.
                            interactable = hit.collider.GetComponent<OutsideCafeInteractable>();
                            interacted = false;
                            interactable.target1 = gameObject;
                            interactable.target2 = gameObject;
                            interactable.dialogueChoices = false;
                            interactable.done = false;

                            Destination = interactable.targetPosition;
                            lookAtDestination();
                            resetEmotion();
                        }

                        else if (hit.collider.gameObject.tag == "EXAMINE" && interactable == null)
                        {
                            interactable = hit.collider.GetComponent<OutsideCafeInteractable>();
                            interacted = false;
                            interactable.target1 = gameObject;
                            interactable.target2 = gameObject;
                            interactable.dialogueChoices = false;
                            interactable.done = false;

                            Destination = interactable.targetPosition;
                            lookAtDestination();
                            resetEmotion();
                        }

                        else if (hit.collider.gameObject.tag == "NPC" && interactable == null)
                        {
                            // An NPC becomes target1 itself and uses dialogueChoices, so on
                            // arrival StartDialogue(0) runs instead of a monologue.
                            interactable = hit.collider.GetComponent<OutsideCafeInteractable>();
                            interacted = false;
                            interactable.target1 = interactable.gameObject;
                            interactable.target2 = gameObject;
                            interactable.dialogueChoices = true;
                            interactable.done = false;

                            Destination = interactable.targetPosition;
                            lookAtDestination();
                            resetEmotion();
                        }
                    }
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
        // A destination at exactly the current x counts as facing left.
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
