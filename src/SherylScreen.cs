/*
 * Controls the player character in a scene built around a scripted seated cutscene. Outside the
 * cutscene it acts as a point-and-click walker: left clicks advance the dialogue held by
 * SherylManager or set a horizontal destination, and right clicks claim an item, examinable or NPC
 * interactable that fires on arrival. A particular dialogue line turns on cutscene mode, walks the
 * character to x = 0.4 and seats it. From there cutsceneID steps forward, partly through Timer on
 * elapsed time and partly through left clicks that recognise exact lines. At step 12,
 * right-clicking the renamed boss door loads the next scene.
 */
using UnityEngine;

public class SherylScreen : MonoBehaviour
{
    public float speed = 4f;
    private Vector3 Destination;
    private Vector3 curPos;
    private Vector3 lastPos;
    private bool walking;
    private Animator anim;

    [HideInInspector]
    public SherylInteractable interactable;
    public bool interacted;
    /// <summary>
    /// Defaults to 0 (facing left); 1 faces right through a negative x scale in layerMode.
    /// </summary>
    private int direction;
    /// <summary>
    /// Value written to TextBackground.xClamp the next time Update services changeClamp.
    /// </summary>
    private float change = 1.43f;

    private SherylManager dMan;
    public GameObject Sheryl;

    public GameObject SittingDialogue1;
    public GameObject SittingDialogue2;
    public GameObject SittingDialogue3;
    public GameObject SittingDialogue4;
    public GameObject BosMan;
    public GameObject BosMan2;
    public GameObject MobBoss;
    public GameObject Shade;
    public GameObject BossDoor;
    private DrawerScript drawer;
    /// <summary>
    /// Once true, setDestination switches to cutscene click handling, and ordinary walking and
    /// right-click interaction stop.
    /// </summary>
    public bool cutscene;
    /// <summary>
    /// Step counter. Timer advances steps 0, 1, 3, 5, 7 and 9 when their time is up. Steps 2, 4, 8
    /// and 10 wait for a specific line in setDestination, and 6 leaves only through the line that
    /// sets 7. Update turns 11 into 12, and 12 allows entering the boss door.
    /// </summary>
    public int cutsceneID;
    /// <summary>
    /// Guards the sit-down in checkIfWalking so it happens once each time cutscene mode is entered.
    /// </summary>
    private bool cutsceneInteracted;
    /// <summary>
    /// Absolute Time.time deadline for the current Timer step; setting it to 0 makes the next step
    /// fire on the next Timer call.
    /// </summary>
    private float timer;
    public AudioClip m;
    public AudioClip m2;
    /// <summary>
    /// Becomes true after sitting; pins y to -3.25, halts movePlayer and lets Timer run its steps.
    /// </summary>
    private bool cutsceneStarted;
    /// <summary>
    /// Pending request to push change into TextBackground; kept set until a TextBackground exists.
    /// </summary>
    private bool changeClamp;

    void Awake()
    {
        // Get destination for SherylScreen
        Destination = new Vector3(6.86f, transform.position.y);
        anim = GetComponent<Animator>();
        dMan = FindObjectOfType<SherylManager>();
        drawer = FindObjectOfType<DrawerScript>();
    }

    // Update is called once per frame
    void Update()
    {
        // During steps 8 to 10 the walking and talking flags are not updated, so the animator
        // keeps whatever values it last had.
        if (cutsceneID != 8 && cutsceneID != 9 && cutsceneID != 10)
        {
            anim.SetBool("Walking", walking);
            anim.SetBool("Talking", dMan.talking);
        }

        // Renames the boss door and its popup text, then jumps to step 12, the same result as the
        // dialogue path at step 10; nothing in this class assigns 11.
        if(cutsceneID == 11)
        {
            BossDoor.name = "Enter";
            if(BossDoor.GetComponent<SherylInteractable>().popupText.GetComponent<UnityEngine.UI.Text>().text == "Boss Door")
            {
                BossDoor.GetComponent<SherylInteractable>().popupText.GetComponent<UnityEngine.UI.Text>().text = "Enter";
            }
            
            cutsceneID = 12;
        }

        // Fixed order each frame: move, read input, detect arrival, set depth and scale, then run
        // the timed cutscene steps.
        movePlayer();
        setDestination();
        checkIfWalking();
        layerMode();
        Timer();

        // The clamp change is retried every frame and cleared only once a TextBackground is found
        // and updated.
        if (changeClamp)
        {
            if (FindObjectOfType<TextBackground>() != null)
            {
                FindObjectOfType<TextBackground>().xClamp = change;
                changeClamp = false;
            }
        }

        // Pins the seated height after layerMode, which leaves y alone, so the seated pose stays
        // at -3.25.
        if (cutsceneStarted)
        {
            transform.position = new Vector3(transform.position.x, -3.25f, transform.position.z);
        }
    }

    void layerMode()
    {
        // Depth is fixed at -2, so the scale never varies: 2 / 12 + 1.8 ≈ 1.97 on both axes.
        transform.position = new Vector3(transform.position.x, transform.position.y, -2f);
        transform.localScale = new Vector3(-transform.position.z / 12 + 1.8f, -transform.position.z / 12 + 1.8f, transform.localScale.z);

        if (direction == 1)
        {
            transform.localScale = new Vector3(-transform.localScale.x, transform.localScale.y, transform.localScale.z);
        }
        else
        {
            transform.localScale = new Vector3(transform.localScale.x, transform.localScale.y, transform.localScale.z);
        }
    }

    void Timer()
    {
        // Nothing here runs until the character has sat down, because cutsceneStarted is set only
        // in checkIfWalking.
        if (cutscene && cutsceneStarted)
        {
            if (cutsceneID == 0)
            {
                // Step 0 fires 3 seconds after sitting. The Sheryl object speaks SittingDialogue1,
                // and a new 2 second deadline is set.
                if (timer < Time.time)
                {
                    interactable = SittingDialogue1.GetComponent<SherylInteractable>();
                    interactable.target1 = Sheryl;
                    interactable.target2 = gameObject;
                    interactable.Interact(interactable.monologue);
                    cutsceneInteracted = false;
                    timer = Time.time + 2f;
                    cutsceneID = 1;
                }
            }

            // Step 1 works in two phases after the deadline from step 0. For 2 seconds the Shade
            // sprite is shown and its alpha rises by 0.3 per second, about 0.6 in all. After those
            // 2 seconds SittingDialogue2 plays.
            if (cutsceneID == 1)
            {
                if (timer + 2f < Time.time)
                {
                    interactable = SittingDialogue2.GetComponent<SherylInteractable>();
                    interactable.target1 = interactable.gameObject;
                    interactable.target2 = gameObject;
                    interactable.dialogueChoices = true;
                    interactable.done = false;
                    interactable.Interact(interactable.monologue);
                    cutsceneID = 2;
                }
                else if(timer < Time.time)
                {
                    Shade.SetActive(true);
                    // The colour is rebuilt as black each frame, keeping only the accumulated
                    // alpha.
                    Shade.GetComponent<SpriteRenderer>().color = new Color(0, 0, 0, (0.3f * Time.deltaTime) + Shade.GetComponent<SpriteRenderer>().color.a);
                }
            }

            // Step 3 is reached from a dialogue line that sets timer to 0, so it fires at once and
            // hides the shade again.
            if (cutsceneID == 3)
            {
                if (timer < Time.time)
                {
                    Shade.SetActive(false);
                    interactable = SittingDialogue3.GetComponent<SherylInteractable>();
                    interactable.target1 = Sheryl;
                    interactable.target2 = gameObject;
                    interactable.dialogueChoices = true;
                    interactable.done = false;
                    interactable.Interact(interactable.monologue);
                    cutsceneID = 4;
                }
            }

            // Step 5 shows the shade again and plays SittingDialogue4; step 6 has no timed action
            // of its own.
            if (cutsceneID == 5)
            {
                if (timer < Time.time)
                {
                    Shade.SetActive(true);
                    interactable = SittingDialogue4.GetComponent<SherylInteractable>();
                    interactable.target1 = interactable.gameObject;
                    interactable.target2 = gameObject;
                    interactable.dialogueChoices = true;
                    interactable.done = false;
                    interactable.Interact(interactable.monologue);
                    timer = Time.time + 2f;
                    cutsceneID = 6;
                }
            }

            if (cutsceneID == 7)
            {
                if (timer < Time.time)
                {
                    // Step 7 fires 4 seconds after the line that set it. BosMan speaks with
                    // MobBoss as the second target.
                    interactable = BosMan.GetComponent<SherylInteractable>();
                    interacted = false;
                    interactable.target1 = interactable.gameObject;
                    interactable.target2 = MobBoss;
                    interactable.dialogueChoices = true;
                    interactable.done = false;
                    interactable.Interact(interactable.monologue);
                    cutsceneID = 8;
                }
            }

            if (cutsceneID == 9)
            {
                if (timer < Time.time)
                {
                    // Step 9 reuses BosMan's interactable but plays BosMan2's monologue, with the
                    // Sheryl object as the first target.
                    interactable = BosMan.GetComponent<SherylInteractable>();
                    interacted = false;
                    interactable.target1 = Sheryl;
                    interactable.target2 = interactable.gameObject;
                    interactable.dialogueChoices = true;
                    interactable.done = false;
                    interactable.Interact(BosMan2.GetComponent<SherylInteractable>().monologue);
                    cutsceneID = 10;
                }
            }
        }
    }

    void checkIfWalking()
    {
        curPos = transform.position;

        if (curPos == lastPos)
        {
            walking = false;

            if (cutscene)
            {
                // Cutscene arrival allows 0.6 units either side of the destination instead of
                // exact equality.
                if (Destination.x <= transform.position.x + 0.6f)
                {
                    if (Destination.x >= transform.position.x - 0.6f)
                    {
                        if (!cutsceneInteracted)
                        {
                            // Sitting faces left, pins y and makes the current position the
                            // destination so nothing moves. The 3 second deadline then starts step
                            // 0 in Timer.
                            direction = 0;
                            anim.SetBool("Sitting", true);
                            transform.position = new Vector3(transform.position.x, -3.25f, transform.position.z);
                            Destination = transform.position;
                            lookAtDestination();
                            // Marking the stop as handled keeps the block below from firing a held
                            // interactable on the same stop.
                            interacted = true;

                            cutsceneStarted = true;

                            timer = Time.time + 3f;

                            cutsceneInteracted = true;
                        }
                    }
                }
            }

            if (interactable != null && !interacted)
            {
                // Ordinary arrival needs the exact x, which MoveTowards reaches exactly.
                if (Destination.x == transform.position.x)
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

    void movePlayer()
    {
        float step = speed * Time.deltaTime; // calculate distance to move

        // Movement stays frozen while seated, even if Destination changes.
        if (Destination.x != transform.position.x && !cutsceneStarted)
            transform.position = Vector3.MoveTowards(transform.position, new Vector3(Destination.x, transform.position.y, transform.position.z), step);
    }

    void cancelInteraction()
    {
        if (interactable != null)
        {
            interactable.cancelDia();
            interactable = null;
        }
    }

    void startCutscene()
    {
        // Acts only at step 0 and only when the displayed line is the seat line. It queues xClamp
        // 1.43, turns on cutscene mode and sends the character to x = 0.4 to sit.
        if (cutsceneID == 0)
        {
            if (dMan.dText.text == "Oh, alright, I guess I'll just have a seat.")
            {
                changeClamp = true;
                change = 1.43f;

                cutscene = true;
                Destination = new Vector3(0.4f, transform.position.y, transform.position.z);
                lookAtDestination();
                cutsceneInteracted = false;
            }
        }
    }

    void setDestination()
    {
        if (!cutscene)
        {
            if (Input.GetMouseButtonDown(0))
            {
                Vector3 mousePosition = Input.mousePosition;
                mousePosition.z = 10;

                // A click while standing, with an interactable held and no Button-tagged objects
                // present, is a dialogue click; anything else is a walk command.
                if (!walking && interactable != null && GameObject.FindGameObjectsWithTag("Button").Length == 0)
                {
                    if (!dMan.skipSentence() && interactable != null)
                    {
                        // When a choice dialogue reports done and the character is still at its
                        // destination, the click checks for the cutscene and releases the
                        // interaction.
                        if (interactable.dialogueChoices && interactable.done)
                        {
                            if (Destination.x == transform.position.x)
                            {
                                startCutscene();
                                cancelInteraction();
                            }
                        }
                    }

                    // A finished sentence also runs the cutscene check and then releases the
                    // interaction.
                    if (dMan.IsSentenceDone() && GameObject.FindGameObjectsWithTag("Button").Length == 0)
                    {
                        startCutscene();
                        cancelInteraction();
                    }

                    if(!dMan.dialogueActive && GameObject.FindGameObjectsWithTag("Button").Length == 0)
                    {
                        cancelInteraction();
                    }

                    // Repeats the cutscene switch from startCutscene without the clamp change or
                    // the step 0 requirement, so the seat line is still caught after the
                    // interaction has been released.
                    if(dMan.dText.text == "Oh, alright, I guess I'll just have a seat.")
                    {
                        cutscene = true;
                        Destination = new Vector3(0.4f, transform.position.y, transform.position.z);
                        lookAtDestination();
                        cutsceneInteracted = false;
                    }
                }
                else
                {
                    if (GameObject.FindGameObjectsWithTag("Button").Length == 0 && !drawer._IdleDown)
                    {
                        // Walk clicks must land more than 2.9 units below the drawer, and the
                        // drawer must not be in _IdleDown.
                        if ((Camera.main.ScreenToWorldPoint(mousePosition).y) < drawer.transform.position.y - 2.9)
                        {
                            Destination = new Vector3(Camera.main.ScreenToWorldPoint(mousePosition).x, transform.position.y, transform.position.z);
                            lookAtDestination();
                            cancelInteraction();
                        }
                    }
                }
            }

            // Right clicks are ignored while an interactable is held, so a held dialogue must
            // first be released by left clicks.
            if (Input.GetMouseButtonDown(1) && interactable == null)
            {
                RaycastHit2D hit = Physics2D.Raycast(Camera.main.ScreenToWorldPoint(Input.mousePosition), Vector2.zero);
                if (hit.collider != null)
                {
                    if (GameObject.FindGameObjectsWithTag("Button").Length == 0 && !cutscene)
                    {
                        cancelInteraction();
                        interacted = false;

                        if (hit.collider.gameObject.tag == "ITEM" && interactable == null)
                        {
                            // Items and examinable objects name the Sheryl object as target1 and
                            // play a monologue on arrival; each tag check also requires
                            // interactable to still be null.
                            interactable = hit.collider.GetComponent<SherylInteractable>();
                            interacted = false;
                            interactable.target1 = Sheryl;
                            interactable.target2 = gameObject;
                            interactable.dialogueChoices = false;
                            interactable.done = false;

                            Destination = interactable.targetPosition;
                            lookAtDestination();
                        }

                        if (hit.collider.gameObject.tag == "EXAMINE" && interactable == null)
                        {
                            interactable = hit.collider.GetComponent<SherylInteractable>();
                            interacted = false;
                            interactable.target1 = Sheryl;
                            interactable.target2 = gameObject;
                            interactable.dialogueChoices = false;
                            interactable.done = false;

                            Destination = interactable.targetPosition;
                            lookAtDestination();
                        }

                        if (hit.collider.gameObject.tag == "NPC" && interactable == null)
                        {
                            // An NPC becomes target1 itself with dialogueChoices on, so arrival
                            // starts its choice dialogue at index 0.
                            interactable = hit.collider.GetComponent<SherylInteractable>();
                            interacted = false;
                            interactable.target1 = interactable.gameObject;
                            interactable.target2 = gameObject;
                            interactable.dialogueChoices = true;
                            interactable.done = false;

                            Destination = interactable.targetPosition;
                            lookAtDestination();
                        }
                    }
                }
            }
        }
        else
        {
            if (Input.GetMouseButtonDown(0))
            {
                // In cutscene mode, each left click for which skipSentence returns false first
                // releases any held interaction and then compares the displayed line against the
                // step triggers.
                if (!dMan.skipSentence())
                {
                    cancelInteraction();

                    if (dMan.dText.text == "Oh. Oh my.")
                    {
                        FindObjectOfType<MusicManager>().GetComponent<AudioSource>().clip = m;
                        FindObjectOfType<MusicManager>().GetComponent<AudioSource>().Play();
                        // Clearing the text after a trigger stops the same line from matching
                        // again on the next click.
                        dMan.dText.text = string.Empty;
                    }

                    if(dMan.dText.text == "Anyway, get on with it.")
                    {
                        // Queues xClamp 1.01, swaps the music to m2, hides the shade and arms step
                        // 7 four seconds ahead; this check ignores cutsceneID.
                        changeClamp = true;
                        change = 1.01f;

                        FindObjectOfType<MusicManager>().GetComponent<AudioSource>().Stop();
                        FindObjectOfType<MusicManager>().GetComponent<AudioSource>().clip = m2;
                        FindObjectOfType<MusicManager>().GetComponent<AudioSource>().Play();
                        Shade.SetActive(false);
                        timer = Time.time + 4f;
                        cutsceneID = 7;
                        dMan.dText.text = string.Empty;
                    }

                    if(cutsceneID == 2)
                    {
                        if(dMan.dText.text == "It was the single most comfortable stool he had ever sat on, and life would never become the same again.")
                        {
                            // A timer of 0 lets the next step fire on the Timer call at the end of
                            // this handler, within the same click.
                            timer = 0f;
                            cutsceneID = 3;
                        }
                    }

                    if(cutsceneID == 4)
                    {
                        if (dMan.dText.text == "It is!")
                        {
                            timer = 0f;
                            cutsceneID = 5;
                        }
                    }

                    if (cutsceneID == 8)
                    {
                        if (dMan.dText.text == "smoochie smooch")
                        {
                            timer = 0f;
                            cutsceneID = 9;
                        }
                    }

                    if (cutsceneID == 10)
                    {
                        if (dMan.dText.text == "You heard the boss!")
                        {
                            // Renaming the door to Enter lets the right-click check below accept
                            // it; the popup text changes only if it still reads Boss Door.
                            BossDoor.name = "Enter";
                            if (BossDoor.GetComponent<SherylInteractable>().popupText.GetComponent<UnityEngine.UI.Text>().text == "Boss Door")
                            {
                                BossDoor.GetComponent<SherylInteractable>().popupText.GetComponent<UnityEngine.UI.Text>().text = "Enter";
                            }

                            cutsceneID = 12;
                        }
                    }

                    // This second call, besides the one in Update, lets a step armed with timer =
                    // 0 start its dialogue in the same frame as the click.
                    Timer();
                }
            }

            if (Input.GetMouseButtonDown(1))
            {
                RaycastHit2D hit = Physics2D.Raycast(Camera.main.ScreenToWorldPoint(Input.mousePosition), Vector2.zero);
                if (hit.collider != null)
                {
                    // Entry through the boss door works only at step 12 and matches the object by
                    // name, either Enter or Boss Door.
                    if (GameObject.FindGameObjectsWithTag("Button").Length == 0 && cutsceneID == 12)
                    {
                        cancelInteraction();
                        interacted = false;

                        if(hit.collider.gameObject.name == "Enter" || hit.collider.gameObject.name == "Boss Door")
                        {
                            FindObjectOfType<LevelManager>().LoadScene("Bosses Hallway");
                        }
                    }
                }
            }
        }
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
