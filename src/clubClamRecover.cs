/*
 * Drives a walking character in a side-scrolling scene: it moves it horizontally toward a clicked
 * point, opens dialogue through clubInteractable objects and the shared clubManager, and spawns
 * passing cars on a timer. Update runs a fixed per-frame order: set animator flags, move, read
 * input, detect arrival, set depth and scale, spawn cars. Setting `interactable`, `interacted =
 * false` and `Destination` is what queues an interaction, and checkIfWalking fires it once the
 * character has stopped. Free movement and right-click interaction stay locked until `startDial`
 * is set by clicking through one specific opening line.
 */
using UnityEngine;

public class clubClamRecover : MonoBehaviour {



    /// <summary>
    /// World units per second that movePlayer covers along x. At 4 and a 0.02 s frame, that is 0.08
    /// units per frame.
    /// </summary>
    public float speed = 4f;
    private Vector3 Destination;
    /// <summary>
    /// Position at the end of this frame and the previous one. checkIfWalking compares them to
    /// decide whether the character is still moving.
    /// </summary>
    private Vector3 curPos;

    private Vector3 lastPos;
    private bool walking;

    private Animator anim;

    [HideInInspector]
    public int direction = 1;
    [HideInInspector]
    public clubInteractable interactable;
    /// <summary>
    /// Stays false until the queued interactable has been fired on arrival. This stops
    /// checkIfWalking from firing it again on later stationary frames.
    /// </summary>
    public bool interacted;

    private clubManager dMan;
    private DrawerScript drawer;
    private Inventory inv;
    public AudioClip m;
    public AudioClip dm;
    public int cutsceneID;


    public GameObject startDialogue;
    public GameObject walkPast;
    /// <summary>
    /// False until the player clicks past the opening line in setDestination. Until then,
    /// left-click walking and right-click interactions are ignored.
    /// </summary>
    bool startDial;

    public GameObject car1;
    public GameObject car2;
    public GameObject car3;
    public GameObject Bouncer;
    public GameObject TextPoint;
    public GameObject WalkInside;

    /// <summary>
    /// When this equals 3 (set in goAhead), Update stops forcing the walk-past dialogue.
    /// </summary>
    private int newDialogueID;

    /// <summary>
    /// Matched against "Normal", "Angry", "Sad" and "Shocked" in Update. Any other string leaves
    /// the animator flags as they were.
    /// </summary>
    public string Emotion = "Normal";

    /// <summary>
    /// Time.time value after which the next car may spawn. The first car therefore cannot appear
    /// before 10 seconds of game time.
    /// </summary>
    private float carTimer = 10;

    // Use this for initialization
    void Awake () {
        Destination = this.transform.position;
        anim = GetComponent<Animator>();
        dMan = FindObjectOfType<clubManager>();
        drawer = FindObjectOfType<DrawerScript>();

        inv = FindObjectOfType<Inventory>();

        for (int i = 0; i < inv.Items.Count; i++) {
            drawer.AddItem(inv.Items[i], true);

        }

    }

    /// <summary>
    /// Switches the scene music to `m`. Because `startDial` is false at this point, it also queues
    /// the opening dialogue so that it fires once the character reaches that interactable's target
    /// position.
    /// </summary>
    void Start() {
        FindObjectOfType<MusicManager>().GetComponent<AudioSource>().clip = m;

        FindObjectOfType<MusicManager>().GetComponent<AudioSource>().Play();

        if (!startDial)
        {
            interactable = startDialogue.GetComponent<clubInteractable>();
            interacted = false;
            interactable.target1 = this.gameObject;
            interactable.target2 = this.gameObject;
            interactable.dialogueChoices = false;
            interactable.done = false;
            Destination = interactable.targetPosition;
            lookAtDestination();
            resetEmotion();
        }
    }

    // Update is called once per frame
    void Update () {

        // Sets exactly one emotion flag (or none, for "Normal") so that animator states do not
        // overlap.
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
        else if (Emotion == "Shocked")
        {
            anim.SetBool("ClamAngry", false);
            anim.SetBool("ClamSad", false);
            anim.SetBool("ClamSchocked", true);
        }

        anim.SetBool("Walking", walking);
        anim.SetBool("Talking", dMan.talking);

        // Movement runs before input and arrival checks. A click therefore takes effect on the
        // next frame's move, and checkIfWalking sees this frame's motion.
        movePlayer();
        setDestination();
        checkIfWalking();
        layerMode();
        Cars();

        
        // Past x = 16.7, the walk-past exchange with the Bouncer is queued again on every frame
        // until goAhead sets newDialogueID to 3. The text anchor is moved to x = 14.25, and the
        // NPC voice pitch is lowered.
        if (this.transform.position.x > 16.7 && newDialogueID != 3)
        {
            dMan.NPCPitch = .7f;
            TextPoint.transform.position = new Vector3(14.25f, TextPoint.transform.position.y, TextPoint.transform.position.z);
            interactable = walkPast.GetComponent<clubInteractable>();
            interacted = false;
            interactable.target1 = Bouncer;
            interactable.target2 = this.gameObject;
            interactable.dialogueChoices = false;
            interactable.done = false;
            Destination = interactable.targetPosition;
            lookAtDestination();
            resetEmotion();
        }
    }

    /// <summary>
    /// Spawns one random car at (17, -0.36) whenever the timer has elapsed. The int overload
    /// Random.Range(0, 10) yields 0–9, so car1 gets 0–3 (40%), car2 gets 4–6 (30%) and car3 gets
    /// 7–9 (30%).
    /// </summary>
    private void Cars()
    {
        if (carTimer < Time.time)
        {
            float carNum = Random.Range(0, 10);

            if (carNum < 4)
            {
                 GameObject c = Instantiate(car1, new Vector3(17, -.36f, 0), Quaternion.identity);
            }
            else if (carNum < 7)
            {
                GameObject c = Instantiate(car2, new Vector3(17, -.36f, 0), Quaternion.identity);
            }
            else if (carNum > 6)
            {
                GameObject c = Instantiate(car3, new Vector3(17, -.36f, 0), Quaternion.identity);
            }

            // Random.Range(10, 20) is the int overload, so the next car comes 10 to 19 whole
            // seconds later.
            carTimer = Time.time + Random.Range(10, 20);
        }
    }

    /// <summary>
    /// Derives depth from height: z = y + 5, so a lower character is drawn nearer. Scale is then
    /// -z/8 + 1.7, so at y = -1, z = 4 and the scale is 1.2. The x scale is recomputed from
    /// position each frame, so the mirror flip for direction 1 never accumulates.
    /// </summary>
    private void layerMode()
    {
        transform.position = new Vector3(transform.position.x, transform.position.y, transform.position.y + 5);
        transform.localScale = new Vector3(-transform.position.z / 8 + 1.7f, -transform.position.z / 8 + 1.7f, transform.localScale.z);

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
    /// Counts the character as stopped when its position has not changed since last frame. If an
    /// interaction is pending and the destination is the x of a child TextPoint component, it faces
    /// the interactable's direction. It then plays a monologue, or starts the branching dialogue at
    /// node 0 if choices are enabled.
    /// </summary>
    private void checkIfWalking()
    {
        curPos = transform.position;
        if (curPos == lastPos)
        {
            walking = false;

            if (interactable != null && !interacted)
            {
                if (Destination.x == GetComponentInChildren<TextPoint>().transform.position.x)
                {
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

    /// <summary>
    /// Moves along x only. MoveTowards caps each frame at `step`, so it lands exactly on
    /// Destination.x without overshooting.
    /// </summary>
    private void movePlayer() {
        float step = speed * Time.deltaTime;

        if(Destination.x != transform.position.x) {
            transform.position = Vector3.MoveTowards(transform.position, new Vector3(Destination.x, transform.position.y, transform.position.z), step);
        }
    }

    /// <summary>
    /// Ends the current dialogue through the interactable and clears it. This is why the later
    /// `interactable == null` checks in setDestination can take a new target.
    /// </summary>
    private void cancelInteraction() {
        if(interactable != null) {
            interactable.cancelDia();
            interactable = null;
        }
    }

    

    /// <summary>
    /// Stops the repeated walk-past trigger in Update and enables the WalkInside object.
    /// </summary>
    void goAhead()
    {
        newDialogueID = 3;

        WalkInside.SetActive(true);
    }
        
    /// <summary>
    /// Left click while standing in an active dialogue with no choice buttons showing advances the
    /// text, and ends the interaction once the sentence is done. Otherwise, a click below the
    /// drawer (more than 2.9 units under it) sets a walk target, once `startDial` allows it.
    /// </summary>
    private void setDestination() {
        if(Input.GetMouseButtonDown(0)) {
            Vector3 mousePos = Input.mousePosition;
            mousePos.z = 10f;
            if(!walking && dMan.dialogueActive && GameObject.FindGameObjectsWithTag("Button").Length == 0) {
                // Reaching this exact opening line unlocks free movement and right-click
                // interaction.
                if(dMan.dText.text == "It should be just up ahead...") {
                    startDial = true;
                }
                if(!dMan.skipSentence()) {
                }

                if(dMan.IsSentenceDone() && GameObject.FindGameObjectsWithTag("Button").Length == 0) {
                    cancelInteraction();
                }
            }
            else if (GameObject.FindGameObjectsWithTag("Button").Length == 0 && !drawer._IdleDown)
            {
                if (Camera.main.ScreenToWorldPoint(mousePos).y < drawer.transform.position.y - 2.9 && startDial)
                {
                    // Clamps the target x to [-6.1, 16.8]. For example, a click at world x 20
                    // walks to 16.8, and one at -9 walks to -6.1.
                    if (Camera.main.ScreenToWorldPoint(mousePos).x >= 16.8f)
                    {
                        Destination = new Vector3(16.8f, transform.position.y, transform.position.z);
                    }
                    else if (Camera.main.ScreenToWorldPoint(mousePos).x <= -6.1)
                    {
                        Destination = new Vector3(-6.1f, transform.position.y, transform.position.z);
                    }
                    else
                    {
                        Destination = new Vector3(Camera.main.ScreenToWorldPoint(mousePos).x, transform.position.y, transform.position.z);
                    }
                    lookAtDestination();
                    resetEmotion();
                    anim.SetBool("Sitting", false);
                    cancelInteraction();
                }
            }
        }

        if(Input.GetMouseButtonDown(1) && startDial) {
            // A zero-direction raycast only hits the collider under the cursor. Its tag decides
            // the interaction kind.
            RaycastHit2D hit = Physics2D.Raycast(Camera.main.ScreenToWorldPoint(Input.mousePosition), Vector2.zero);
            if(hit.collider != null && GameObject.FindGameObjectsWithTag("Button").Length == 0) {
                cancelInteraction();
                Destination = this.transform.position;
                // Inspecting an item in the drawer uses this object's own clubInteractable, with
                // no walking. It speaks the monologue taken from the clicked item's Interactable,
                // then toggles the drawer and removes that item's hover label.
                if(hit.collider.gameObject.tag == "ITEM IN DRAWER" && interactable == null) {
                    interactable = this.GetComponent<clubInteractable>();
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
                else if(hit.collider.gameObject.tag == "ITEM" && interactable == null) {
                    interactable = hit.collider.GetComponent<clubInteractable>();
                    interacted = false;
                    interactable.target1 = this.gameObject;
                    interactable.target2 = this.gameObject;
                    interactable.dialogueChoices = false;
                    interactable.done = false;
                    Destination = interactable.targetPosition;
                    lookAtDestination();
                    resetEmotion();
                }

                if (hit.collider.gameObject.tag == "EXAMINE" && interactable == null)
                {
                    interactable = hit.collider.GetComponent<clubInteractable>();
                    interacted = false;
                    interactable.target1 = this.gameObject;
                    interactable.target2 = this.gameObject;
                    interactable.dialogueChoices = false;
                    interactable.done = false;
                    Destination = interactable.targetPosition;
                    lookAtDestination();
                    resetEmotion();
                }
                // NPCs speak as target1 and enable choices, so on arrival checkIfWalking calls
                // StartDialogue(0) rather than Interact.
                if(hit.collider.gameObject.tag == "NPC" && interactable == null) {
                    interactable = hit.collider.GetComponent<clubInteractable>();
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

    /// <summary>
    /// Faces right only when the destination is strictly to the right. Equal x faces left.
    /// </summary>
    private void lookAtDestination()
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
