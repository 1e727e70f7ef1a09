/*
 * Drives a clam character in a back-room scene. On start it removes four inventory items and walks
 * toward an initial interactable. Each frame it sets animator flags from Emotion and dialogue
 * state, moves the clam sideways toward Destination, and handles mouse clicks. When the clam stops
 * at its target x, it plays the current interactable's monologue or dialogue. Left clicks advance
 * dialogue or pick a clamped walk target, and right clicks raycast to choose an item, examine
 * object, NPC or drawer item. The ready flag, which a specific dialogue line sets, gates free
 * walking and right clicks, and endDialDone runs the end sequence after every EXAMINE object has
 * been used.
 */
using UnityEngine;

public class RBackRoomClam : MonoBehaviour {

    public float speed = 4.0f;

    /// <summary>
    /// Only the x of this target is followed by movePlayer, and checkIfWalking fires the
    /// interaction when the clam's x exactly equals it.
    /// </summary>
    private Vector3 Destination;
    private Vector3 curPos;
    /// <summary>
    /// Position from the previous frame, so equality with curPos means the clam has stopped.
    /// </summary>
    private Vector3 lastPos;
    private bool walking;
    private Animator anim;

    public string Emotion = "Normal";

    [HideInInspector]
    public RBackInteractable interactable;

    /// <summary>
    /// Set true once the pending interactable has been triggered, so a stopped clam does not
    /// trigger it again every frame.
    /// </summary>
    public bool interacted;

    /// <summary>
    /// 1 means facing right, which mirrors the sprite in layerMode; 0 means facing left.
    /// </summary>
    private int direction;

    private RBackRoomManager dMan;

    private DrawerScript drawer;

    public GameObject initial;

    private bool done;

    private Inventory inv;

    private GameObject[] examineObjects;

    /// <summary>
    /// Stays false until the dialogue reaches a specific line, and blocks free walking and
    /// right-click selection until then.
    /// </summary>
    private bool ready = false;

    public GameObject endDialogue;
    /// <summary>
    /// 0 while some EXAMINE object is unused, 1 once all have been used, 2 after the end dialogue
    /// has been set up.
    /// </summary>
    private int endDialDone;

    public GameObject black;

    private void Awake()
    {
        FindObjectOfType<MusicManager>().GetComponent<AudioSource>().Stop();
        // Starting at the current position keeps movePlayer idle until Start assigns a real
        // target.
        Destination = transform.position;
        anim = GetComponent<Animator>();
        dMan = FindObjectOfType<RBackRoomManager>();
        drawer = FindObjectOfType<DrawerScript>();
    }

    // Use this for initialization
    void Start () {
        FindObjectOfType<Inventory>().destroyItem("Matches");
        FindObjectOfType<Inventory>().destroyItem("Drink");
        FindObjectOfType<Inventory>().destroyItem("The Sledgehammer Moustache");
        FindObjectOfType<Inventory>().destroyItem("Lighter Fluid");
        // The initial object must carry an RBackInteractable; target1 is the object itself, the
        // same setup as an NPC.
        interactable = initial.GetComponent<RBackInteractable>();
        interacted = false;
        interactable.target1 = interactable.gameObject;
        interactable.target2 = this.gameObject;
        interactable.dialogueChoices = false;
        interactable.done = false;
        Destination = interactable.targetPosition;
        lookAtDestination();
        resetEmotion();
        anim.SetBool("Sitting", false);
        // Collected once, so EXAMINE objects created later are not counted toward the end
        // sequence.
        examineObjects = GameObject.FindGameObjectsWithTag("EXAMINE");
        
    }
	
	// Update is called once per frame
	void Update () {
        // endDialDone becomes 1 only when the loop reaches the last index with every object used,
        // because the first unused one breaks out. For example, with three objects and the second
        // unused, the loop stops at i = 1. With no EXAMINE objects the loop never runs and the
        // value stays 0.
        if (endDialDone == 0)
        {
            for (int i = 0; i < examineObjects.Length; i++)
            {
                if (examineObjects[i].GetComponent<RBackInteractable>().interactedWith && i == examineObjects.Length-1)
                {
                    endDialDone = 1;
                }
                else if (!examineObjects[i].GetComponent<RBackInteractable>().interactedWith)
                {
                    break;
                }
            }
        }

        // Each known Emotion turns on at most one of the three animator bools; any other value
        // leaves the flags unchanged.
        if (Emotion == "Normal")
        {
            anim.SetBool("ClamAngry", false);
            anim.SetBool("ClamSad", false);
            anim.SetBool("ClamSchocked", false);
        }
        else if (Emotion == "Angry")
        {
            anim.SetBool("ClamAngry", true);
            anim.SetBool("ClamSad", false);
            anim.SetBool("ClamSchocked", false);
        }
        else if (Emotion == "Sad")
        {
            anim.SetBool("ClamAngry", false);
            anim.SetBool("ClamSad", true);
            anim.SetBool("ClamSchocked", false);
        }
        else if (Emotion == "Schocked")
        {
            anim.SetBool("ClamAngry", false);
            anim.SetBool("ClamSad", false);
            anim.SetBool("ClamSchocked", true);
        }

        anim.SetBool("Walking", walking);
        anim.SetBool("Talking", dMan.talking);

        movePlayer();
        setDestination();
        checkIfWalking();
        layerMode();
    }
    
        
   
    void layerMode()
    {

        // Depth follows height: z = y + 5, so lower objects get a smaller z.
        transform.position = new Vector3(transform.position.x, transform.position.y, transform.position.y + 5);

        // Scale shrinks as z grows: for y = -3, z = 2 and the scale is 2.2 - 2/12 ≈ 2.03.
        transform.localScale = new Vector3((-transform.position.z / 12) + 2.2f, (-transform.position.z / 12) + 2.2f, transform.localScale.z);

        // Facing right mirrors the sprite by negating x scale.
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

        // The interaction starts only when the clam has stopped, an interactable is pending and
        // not yet triggered, and x exactly matches Destination.x. MoveTowards lands exactly on its
        // target, so this holds on arrival.
        if (curPos == lastPos)
        {
            walking = false;

            if (interactable != null && !interacted)
            {
                if (Destination.x == transform.position.x)
                {
                    // On arrival the clam turns the way the interactable asks.
                    direction = interactable.direction;

                    if (!interactable.dialogueChoices)
                    {
                        // Without choices, the interactable's monologue plays; the NPC path sets
                        // dialogueChoices and takes the else branch instead.
                        interactable.Interact(interactable.monologue);

                        interacted = true;
                    }
                    else
                    {
                        print(interactable.name);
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

    //move player function
    void movePlayer()
    {
        // Distance per frame: with speed 4 and a 0.02 s frame, the clam moves 0.08 units.
        float step = speed * Time.deltaTime;

        if (Destination != transform.position)
        {
            // Only x moves; y and z are kept, so the target's y and z never pull the clam.
            transform.position = Vector3.MoveTowards(transform.position, new Vector3(Destination.x, transform.position.y, transform.position.z), step);
        }
    }

    /// <summary>
    /// Cancels the interactable's dialogue and clears it, which lets a right click choose a new
    /// target again.
    /// </summary>
    void cancelInteraction()
    {
        if (interactable != null)
        {
            interactable.cancelDia();
            interactable = null;
        }

    }
    
    //this function sets the destination of the player when the mouse is clicked
    void setDestination()
    {
        //if the left button is clicked
        if (Input.GetMouseButtonDown(0))
        {
            Vector3 tempPos = Input.mousePosition;
            // Gives ScreenToWorldPoint a depth in front of the camera.
            tempPos.z = 10f;

            //if there is no dialogue up, move player to that position
            //also, if dialogue is showing and it has been completed, make dialogue dissappear
            if (!walking && dMan.dialogueActive && GameObject.FindGameObjectsWithTag("Button").Length==0)
            {
                // Exact text matches: one line unlocks ready, and the other shows the black
                // overlay and loads the Rooftop scene.
                if (dMan.dText.text == "And I worked at a mayonnaise factory!")
                {
                    ready = true;
                }
                if (dMan.dText.text == "THE SNACKY BAY PRIME MAYONNAISE COMPANY RECORDS OFFICE.")
                {
                    black.SetActive(true);
                    FindObjectOfType<LevelManager>().LoadScene("Rooftop");
                }
                //if dialogue is done, call cancel function
                if (dMan.skipSentence())
                {
                   
                   
                }
                // The interaction is cleared when the sentence has finished or the dialogue has
                // closed.
                if (dMan.IsSentenceDone() && GameObject.FindGameObjectsWithTag("Button").Length == 0)
                {
                    cancelInteraction();
                }
                if (!dMan.dialogueActive && GameObject.FindGameObjectsWithTag("Button").Length == 0)
                {
                    cancelInteraction();
                }

                // First dialogue click after every EXAMINE object has been used: the clam walks to
                // endDialogue, and the state moves to 2, which blocks further walking and right
                // clicks.
                if (endDialDone == 1)
                {
                    cancelInteraction();
                    Destination = transform.position;

                    interactable = endDialogue.GetComponent<RBackInteractable>();
                    interacted = false;
                    interactable.target1 = interactable.gameObject;
                    interactable.target2 = this.gameObject;
                    interactable.dialogueChoices = false;
                    interactable.done = false;
                    Destination = interactable.targetPosition;
                    lookAtDestination();
                    resetEmotion();
                    anim.SetBool("Sitting", false);
                    endDialDone = 2;
                }

            }
            //if there is no dialogue up and the drawer is NOT going down, set new destination
            else if (GameObject.FindGameObjectsWithTag("Button").Length == 0 && !drawer._IdleDown)
            {
                // Only clicks below the drawer's y minus 2.9 count. Target x is clamped to the
                // range -5.59 to 11, so a click at x = 14 gives 11.
                if(Camera.main.ScreenToWorldPoint(tempPos).y < drawer.transform.position.y - 2.9 && endDialDone != 2 && ready)
                {
                    if (Camera.main.ScreenToWorldPoint(tempPos).x >= 11)
                    {
                        Destination = new Vector3(11, transform.position.y, transform.position.z);
                    }
                    else if (Camera.main.ScreenToWorldPoint(tempPos).x <= -5.59)
                    {
                        Destination = new Vector3(-5.59f, transform.position.y, transform.position.z);
                    }
                    else
                    {
                        Destination = new Vector3(Camera.main.ScreenToWorldPoint(tempPos).x, transform.position.y, transform.position.z);
                    }
                    lookAtDestination();
                    resetEmotion();
                    anim.SetBool("Sitting", false);
                    // Clearing the interactable means plain walking never ends in an interaction.
                    cancelInteraction();
                }
            }
        }

        //if the right button is clicked
        if (Input.GetMouseButtonDown(1) && ready && endDialDone !=2 && interactable == null)
        {

            //use ray cast to check if an interactable object is being clicked on
            RaycastHit2D hit;

            // A raycast with zero direction finds the collider under the clicked point.
            hit = Physics2D.Raycast(Camera.main.ScreenToWorldPoint(Input.mousePosition), Vector2.zero);


            if (hit.collider != null && GameObject.FindGameObjectsWithTag("Button").Length == 0)
            {
                cancelInteraction();

                // Drawer item: uses the clam's own RBackInteractable to speak the hit's
                // Interactable monologue at once, without walking. It then toggles the drawer and
                // returns. Both components must be present.
                if (hit.collider.gameObject.tag == "ITEM IN DRAWER" && interactable == null)
                {
                    interactable = this.GetComponent<RBackInteractable>();
                    interacted = false;
                    interactable.target1 = this.gameObject;
                    interactable.target2 = this.gameObject;
                    interactable.dialogueChoices = false;
                    interactable.done = false;
                    interactable.Interact(hit.collider.GetComponent<Interactable>().monologue);

                    interacted = true;
                    drawer.CloseOrOpen();
                    interactable.destroyPopup();
                    return;
                }

                // ITEM and EXAMINE are set up the same way: both targets are the clam, and on
                // arrival checkIfWalking plays the monologue.
                if (hit.collider.gameObject.tag == "ITEM" && interactable == null)
                {
                    interactable = hit.collider.GetComponent<RBackInteractable>();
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

                if (hit.collider.gameObject.tag == "EXAMINE" && interactable == null)
                {
                    interactable = hit.collider.GetComponent<RBackInteractable>();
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

                // NPC: target1 is the NPC, and dialogueChoices makes arrival call
                // StartDialogue(0).
                if (hit.collider.gameObject.tag == "NPC" && interactable == null)
                {
                    interactable = hit.collider.GetComponent<RBackInteractable>();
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

    void lookAtDestination()
    {
        // Call this after setting Destination and before moving; an equal x gives direction 0.
        if(Destination.x> transform.position.x)
        {
            direction = 1;
        }
        else
        {
            direction = 0;
        }
    }
}
