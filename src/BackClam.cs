/*
 * Drives the player character in the backroom scene. Left clicks in the floor band set a walk
 * target along x. Right clicks pick an item, an examinable object or a character to walk to, and
 * arriving starts its monologue or dialogue. Each frame, Update passes emotion and state to the
 * Animator, then runs movement, input, arrival detection and depth scaling in that order. While
 * dialogue is on screen, a left click compares the shown text against fixed lines to fire story
 * events. An integer cutscene stage blocks free movement from stage 1 through 11, and PlayerPrefs
 * carry the spawn point, the taken lighter and the placed drink across scene loads.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;




public class BackClam : MonoBehaviour
{
    public float speed = 4;
    /// <summary>
    /// 1 while facing larger x, 0 otherwise; layerMode mirrors the sprite's x scale from it.
    /// </summary>
    private int direction = 1;
    /// <summary>
    /// Only its x is followed: movePlayer keeps the current y and z, and arrival is judged on x
    /// alone.
    /// </summary>
    private Vector3 Destination;
    private Vector3 curPos;
    /// <summary>
    /// Position from the previous frame; checkIfWalking treats an unchanged position as standing
    /// still.
    /// </summary>
    private Vector3 lastPos;
    private bool walking;
    public string Emotion = "Normal";
    private Animator anim;
    /// <summary>
    /// The current walk or conversation target, where null means none; a right click can pick a new
    /// target only while this is null.
    /// </summary>
    [HideInInspector] public BackInteractable interactable;
    /// <summary>
    /// Set once the target's monologue or dialogue has begun, so arriving triggers it only once.
    /// </summary>
    public bool interacted;
    private BackManager dMan;
    private DrawerScript drawer;

    private Inventory inv;
    /// <summary>
    /// Needs at least four entries: the first three unlock the tutorial and the fourth marks it
    /// done.
    /// </summary>
    public GameObject[] reqItems;
    public GameObject tut;

    public GameObject goBack;

    [Header("Door Stuff")]
    public BackInteractable door;
    public Dialogue door2;
    public Dialogue door3;
    public Dialogue door4;
    public Dialogue door5;
    public Dialogue door6;

    [Header("Lighter")]
    public GameObject lighterItem;
    public GameObject lighterObject;
    public GameObject drink;

    [Header("Doors & Gangsters")]
    public GameObject doorSprite1;
    public GameObject doorSprite2;
    public GameObject gangsters;

    /// <summary>
    /// Guards the tutorial unlock so the exit is destroyed and the tutorial shown only once.
    /// </summary>
    private bool tutOn;

    private void Awake()
    {
        // The character stands still at spawn until Start or a click sets a target.
        Destination = transform.position;
        anim = GetComponent<Animator>();
        dMan = FindObjectOfType<BackManager>();
        drawer = FindObjectOfType<DrawerScript>();
    }
    private void Start()
    {
        // A saved placed drink shows the drink again and removes the three named items from the
        // inventory on reload.
        if (PlayerPrefs.GetInt("drinkPlaced") == 1)
        {
            drink.SetActive(true);
            FindObjectOfType<Inventory>().destroyItem("Drink");
            FindObjectOfType<Inventory>().destroyItem("The Sledgehammer Moustache");
            FindObjectOfType<Inventory>().destroyItem("Lighter Fluid");
        }

        // Set when the lighter is taken, so the pickup stays gone after a reload.
        if (PlayerPrefs.GetInt("lighterGet") == 1)
        {
            Destroy(lighterObject);
        }

        // Checked here too, so a reload with the items already held sets things up before the
        // first Update.
        if (doYouHaveItem(reqItems[0]) && doYouHaveItem(reqItems[1]) && doYouHaveItem(reqItems[2]) && tutOn == false)
        {
            Destroy(goBack);
            tut.SetActive(true);
            tutOn = true;
        }

        gangsters.GetComponent<Animator>().SetBool("Walking", true);
        // GetFloat returns 0 for an unset key, so only a saved -2 spawns at the standing spot; any
        // other value keeps the scene position and walks in to x = -3.
        if (PlayerPrefs.GetFloat("clamX") == -2)
        {
            transform.position = new Vector2(-2, -4.155781f);
            Destination = new Vector3(-2, -4.155781f, 0);
        }
        else
        {
            Destination = new Vector3(-3, -5.27f, 0f);
            lookAtDestination();
        }
    }

    float timer = 0;
    bool knocking;
    bool DoorActive;

    void Timer()
    {
        if (DoorActive == true && timer < Time.time && interactable.gameObject.name == "Herman" && interacted == true)
        {
            knocking = false;
            interactable.StartDialogue(0);
            DoorActive = false;
        }
    }

    /// <summary>
    /// Cutscene stage. 0 is free play; 1 waits for cutsceneTimer; 2 holds until the "Get out, get
    /// out, get out!" line sets 10; 10 walks the gangsters off; 11 walks to the door again; 12 is
    /// free play, with the door loading the next scene.
    /// </summary>
    int cutsceneID;
    /// <summary>
    /// Time.time after which stage 1 acts; it is set 2 seconds after the drink's first child
    /// becomes active.
    /// </summary>
    float cutsceneTimer;

    // Update is called once per frame
    void Update()
    {
        // Holding all of the first three required items removes the exit and shows the tutorial;
        // holding the fourth then sets the tutorial's done flag once.
        if (doYouHaveItem(reqItems[0]) && doYouHaveItem(reqItems[1]) && doYouHaveItem(reqItems[2]) && tutOn == false)
        {
            Destroy(goBack);
            tut.SetActive(true);
            tutOn = true;
        }

        if (doYouHaveItem(reqItems[3]) && tut.GetComponent<Animator>().GetBool("done") == false)
        {
            tut.GetComponent<Animator>().SetBool("done", true);
        }

        // "Normal" clears all three emotion bools; each other emotion sets its own and clears the
        // other two, so at most one is true.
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
        // Movement runs before input and arrival so checkIfWalking sees this frame's motion;
        // layerMode runs last and sets z and scale from the final y.
        movePlayer();
        setDestination();
        checkIfWalking();
        layerMode();

        if (cutsceneID > 0)
        {
            // Runs once, because the increment moves on to stage 2: the player walks to the door
            // at x = -0.7, and the door5 dialogue starts on arrival.
            if (cutsceneID == 1 && cutsceneTimer < Time.time)
            {
                door.GetComponent<BackInteractable>().d = door5;
                door.GetComponent<BackInteractable>().targetPosition = new Vector3(-.7f, 0f, 0f);
                door.GetComponent<BackInteractable>().direction = 1;
                interactable = door.GetComponent<BackInteractable>();
                interacted = false;
                interactable.target1 = interactable.gameObject;
                interactable.target2 = gameObject;
                interactable.dialogueChoices = true;
                interactable.done = false;
                Destination = interactable.targetPosition;

                lookAtDestination();
                resetEmotion();
                anim.SetBool("Sitting", false);

                cutsceneID++;
            }
            // Moves the gangsters toward x = 20 at 4 units per second; stage 11 begins once they
            // pass x = 12, checked after this block, so it takes effect the next frame.
            if (cutsceneID == 10)
            {
                gangsters.gameObject.transform.position = Vector2.MoveTowards(gangsters.gameObject.transform.position, new Vector2(20f, -2.13f), 4 * Time.deltaTime);
            }
            if (cutsceneID == 11)
            {
                // Reuses the target position from stage 1 and swaps in the door6 dialogue; the
                // increment reaches stage 12, which restores free movement.
                door.GetComponent<BackInteractable>().d = door6;
                interactable = door.GetComponent<BackInteractable>();
                interacted = false;
                interactable.target1 = interactable.gameObject;
                interactable.target2 = gameObject;
                interactable.dialogueChoices = true;
                interactable.done = false;
                Destination = interactable.targetPosition;

                lookAtDestination();
                resetEmotion();
                anim.SetBool("Sitting", false);

                cutsceneID++;
            }
        }
        if (gangsters.transform.position.x > 12 && cutsceneID == 10)
        {
            cutsceneID = 11;
        }
     
        // Only fires from stage 0, so the drink cutscene starts at most once per scene load.
        if (drink.transform.GetChild(0).gameObject.activeSelf == true && cutsceneID == 0)
        {
            cutsceneID = 1;
            cutsceneTimer = Time.time + 2f;
        }

    }

    public void removeExitInteractable()
    {
        Destroy(goBack);
    }

    /// <summary>
    /// Linear search by reference over the inventory's item list; returns false for an empty list.
    /// </summary>
    bool doYouHaveItem(GameObject item)
    {
        for (int i = 0; i < FindObjectOfType<Inventory>().Items.Count; i++)
        {
            if (FindObjectOfType<Inventory>().Items[i] == item)
            {
                return true;
            }
        }
        return false;
    }

    private void layerMode()
    {
        // z follows y, so lower characters get a smaller z, and scale shrinks as z grows. For
        // example, y = -5.27 gives z = -0.27 and scale 1.8225, while y = -4.155781 gives z ≈ 0.844
        // and scale ≈ 1.73.
        transform.position = new Vector3(transform.position.x, transform.position.y, transform.position.y + 5);
        transform.localScale = new Vector3((-transform.position.z / 12) + 1.80f, (-transform.position.z / 12) + 1.80f, transform.localScale.z);
        // Facing right (direction 1) negates the x scale; otherwise the positive value from above
        // is kept.
        if (direction == 1)
        {
            transform.localScale = new Vector3(-transform.localScale.x, transform.localScale.y, transform.localScale.z);
        }
        else
        {
            transform.localScale = new Vector3(transform.localScale.x, transform.localScale.y, transform.localScale.z);
        }
    }



    private void checkIfWalking()
    {
        curPos = transform.position;
        // Exact equality holds because MoveTowards lands exactly on its target and then returns it
        // unchanged, so a stopped character keeps an identical position.
        if (curPos == lastPos) //Not Walking
        {
            walking = false;
            if (interactable != null && interacted == false)
            {
                // Arrival is judged on x only, matching movePlayer, which never changes y.
                if (Destination.x == transform.position.x)
                {
                    direction = interactable.direction;
                    // Saves the spawn x for the theatre scene before loading it; the interaction
                    // below still runs in this frame.
                    if (interactable.gameObject.name == "Go to Theatre")
                    {
                        PlayerPrefs.SetFloat("clamX", 7.56f);
                        FindObjectOfType<LevelManager>().LoadScene("Theatre");
                    }
                    if (interactable.dialogueChoices == false)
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
        else //walking
        {
            walking = true;
        }

        lastPos = curPos;
    }



    void movePlayer()
    {
        // For example, speed 4 at 60 frames per second moves about 0.067 units per frame.
        float step = speed * Time.deltaTime;
        if (Destination != transform.position)
        {
            // The target is Destination.x at the current y and z. Destination's y and z may
            // differ, so the check above can stay true after arrival, but MoveTowards then returns
            // the same position.
            transform.position = Vector3.MoveTowards(transform.position, new Vector3(Destination.x, transform.position.y, transform.position.z), step);
        }
    }

    /// <summary>
    /// Ends the target's dialogue and clears it, so a right click can pick a new target.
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
        // No input is taken while the knocking animation plays on base layer 0.
        if (!anim.GetCurrentAnimatorStateInfo(0).IsName("KnockingAnimation") == true)
        {
            if (Input.GetMouseButtonDown(0))
            {
                Vector3 mousePos = Input.mousePosition;
                // Distance from the camera that ScreenToWorldPoint uses for the clicked point.
                mousePos.z = 10;

                // A click while standing in an active dialogue, with no Button-tagged objects
                // present, advances the dialogue instead of moving.
                if (!walking && dMan.dialogueActive && GameObject.FindGameObjectsWithTag("Button").Length == 0)
                {
                    // Events are keyed on the exact text shown when the click lands, so changing a
                    // line in the dialogue data means changing it here too.
                    if (dMan.dText.text == "Maybe I can trick them into leaving." || dMan.dText.text == "let's try again..." || dMan.dText.text == "Hmmm")
                    {
                        anim.Play("KnockingAnimation");
                    }

                    // These swap the door's dialogue so the next talk with it continues the
                    // sequence.
                    if (dMan.dText.text == "Keep working.")
                    {
                        door.d = door2;

                    }
                    if (dMan.dText.text == "Get outta here!")
                    {
                        door.d = door3;

                    }
                    if (dMan.dText.text == "No, I can. I really can.")
                    {
                        door.d = door4;

                    }
                    if (dMan.dText.text == "I should take it. Could come in handy.")
                    {
                        // If the lighter is already held, the method returns at once, which also
                        // skips the sentence and cancel handling below for this click.
                        for (int i = 0; i < FindObjectOfType<Inventory>().Items.Count; i++)
                        {
                            if (FindObjectOfType<Inventory>().Items[i] == lighterItem)
                            {
                                return;
                            }
                        }
                        FindObjectOfType<Inventory>().Items.Add(lighterItem);
                        FindObjectOfType<DrawerScript>().AddItem(lighterItem, true);
                        FindObjectOfType<Alert>().Text.text = "" + lighterItem.name + " added to inventory.";
                        FindObjectOfType<Alert>().Play();
                        lighterObject.GetComponent<BackInteractable>().destroyPopup();
                        Destroy(lighterObject);
                        // Start reads this so a reload does not show the lighter again.
                        PlayerPrefs.SetInt("lighterGet", 1);
                    }
                    if (dMan.dText.text == "Get out, get out, get out!")
                    {
                        // Swaps the door sprites and starts stage 10, the gangster exit, from
                        // whatever stage is current.
                        doorSprite1.SetActive(false);
                        doorSprite2.SetActive(true);
                        cutsceneID = 10;
                        // Rewrites the drink's first examine line for later looks.
                        drink.GetComponent<BackInteractable>().monologue[0] = "+Worked like a charm. Smells like something else. I think.";
                    }

                    if (dMan.skipSentence() == false)
                    {

                    }

                    // Ends the interaction once the last sentence is fully shown, or once the
                    // dialogue has closed, as long as no Button-tagged objects are present.
                    if (dMan.IsSentenceDone() == true && GameObject.FindGameObjectsWithTag("Button").Length == 0)
                    {
                        cancelInteraction();
                    }

                    if (dMan.dialogueActive == false && GameObject.FindGameObjectsWithTag("Button").Length == 0)
                    {
                        cancelInteraction();
                    }
                }

                else if (GameObject.FindGameObjectsWithTag("Button").Length == 0 && drawer._IdleDown == false)
                {
                    // This branch also runs while walking, so a new click retargets mid-walk; only
                    // clicks more than 2.9 units below the drawer count as floor clicks.
                    if (Camera.main.ScreenToWorldPoint(mousePos).y < drawer.transform.position.y - 2.9)
                    {
                        // Free movement is allowed only outside the scripted stages.
                        if (cutsceneID == 0 || cutsceneID == 12)
                        {
                            // Clamps x to [-3.5, 5]: a click at x = 7 targets 5, one at -10
                            // targets -3.5, and one at 1.2 targets 1.2.
                            if (Camera.main.ScreenToWorldPoint(mousePos).x >= 5)
                            {
                                Destination = new Vector3(5, transform.position.y, transform.position.z);
                            }
                            else if (Camera.main.ScreenToWorldPoint(mousePos).x <= -3.5)
                            {
                                Destination = new Vector3(-3.5f, transform.position.y, transform.position.z);
                            }
                            else
                            {
                                Destination = new Vector3(Camera.main.ScreenToWorldPoint(mousePos).x, transform.position.y, transform.position.z);
                            }

                            lookAtDestination();
                            resetEmotion();
                            anim.SetBool("Sitting", false);
                            // Clicking to walk abandons any pending target.
                            cancelInteraction();
                        }
                    }

                }
            }


            if (Input.GetMouseButtonDown(1))
            {
                if (cutsceneID == 0 || cutsceneID == 12)
                {
                    if (interactable == null)
                    {
                        // A zero direction makes this a point test of the collider under the
                        // cursor.
                        RaycastHit2D hit = Physics2D.Raycast(Camera.main.ScreenToWorldPoint(Input.mousePosition), Vector2.zero);
                        if (hit.collider != null && GameObject.FindGameObjectsWithTag("Button").Length == 0)
                        {
                            cancelInteraction();
                            // Drawer items are examined in place: the door's interactable is
                            // borrowed to speak the clicked item's monologue, with the player as
                            // both targets; then the drawer toggles and the method returns.
                            if (hit.collider.gameObject.tag == "ITEM IN DRAWER" && interactable == null)
                            {
                                interactable = door.GetComponent<BackInteractable>();
                                interacted = false;
                                interactable.target1 = gameObject;
                                interactable.target2 = gameObject;
                                interactable.dialogueChoices = false;
                                interactable.done = false;
                                interactable.Interact(hit.collider.GetComponent<Interactable>().monologue);
                                interacted = true;
                                drawer.CloseOrOpen();
                                interactable.destroyPopup();

                                return;
                            }
                            // For items and examinable objects, the player walks to the object's
                            // target position, and the arrival check then runs its monologue with
                            // the player speaking.
                            if (hit.collider.gameObject.tag == "ITEM" && interactable == null)
                            {
                                interactable = hit.collider.GetComponent<BackInteractable>();
                                interacted = false;
                                interactable.target1 = gameObject;
                                interactable.target2 = gameObject;
                                interactable.dialogueChoices = false;
                                interactable.done = false;
                                Destination = interactable.targetPosition;

                                lookAtDestination();
                                resetEmotion();
                                anim.SetBool("Sitting", false);
                            }

                            if (hit.collider.gameObject.tag == "EXAMINE" && interactable == null)
                            {
                                interactable = hit.collider.GetComponent<BackInteractable>();
                                interacted = false;
                                interactable.target1 = gameObject;
                                interactable.target2 = gameObject;
                                interactable.dialogueChoices = false;
                                interactable.done = false;
                                Destination = interactable.targetPosition;

                                lookAtDestination();
                                resetEmotion();
                                anim.SetBool("Sitting", false);
                            }

                            // Characters use dialogue mode with themselves as the first target;
                            // the door instead loads the next scene once stage 12 is reached.
                            if (hit.collider.gameObject.tag == "NPC")
                            {
                                if (hit.collider.gameObject.name == "Door" && cutsceneID == 12)
                                {
                                    FindObjectOfType<LevelManager>().LoadScene("RealBackroom");
                                }
                                else if (interactable == null)
                                {
                                    interactable = hit.collider.GetComponent<BackInteractable>();
                                    interacted = false;
                                    interactable.target1 = interactable.gameObject;
                                    interactable.target2 = gameObject;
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
        // Equal x counts as not facing right, so a target at the current x sets direction 0.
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
