/*
 * Moves the player character through a club street scene and drives its dialogue. Each frame,
 * Update copies the Emotion string and the walking and talking state into the Animator. It then
 * moves toward Destination, reads clicks, checks for arrival, rescales by depth and spawns cars.
 * Left clicks either advance the active dialogue or set a clamped walk target; while advancing,
 * particular dialogue lines switch music, pick the next dialogue branch or remove bribe items.
 * Right clicks pick an interactable by tag. An interaction is armed by storing a clubInteractable,
 * clearing interacted and done and walking to its targetPosition; checkIfWalking fires it once the
 * character stands still there.
 */
using UnityEngine;

public class clubClam : MonoBehaviour
{
    /// <summary>
    /// Walk target. movePlayer and the arrival check use only its x, so movement is purely
    /// horizontal.
    /// </summary>
    Vector3 Destination;
    /// <summary>
    /// Positions from this frame and the previous one, compared in checkIfWalking to tell whether
    /// the character has stopped.
    /// </summary>
    Vector3 curPos, lastPos;
    private bool walking;
    public float speed = 4;
    [HideInInspector]
    public int direction = 1;
    Animator anim;
    [HideInInspector]
    public clubInteractable interactable;
    /// <summary>
    /// Set once an armed interaction has fired, so checkIfWalking does not start it again on the
    /// next still frame.
    /// </summary>
    public bool interacted;
    private clubManager dMan;
    private DrawerScript drawer;
    private Inventory inv;

    public AudioClip m, dm;
    public int cutsceneID;
    public GameObject startDialogue, walkPast;
    /// <summary>
    /// Stays false until the player clicks while the line "It should be just up ahead..." is shown.
    /// Until then, left-click walking and right-click selection are ignored.
    /// </summary>
    private bool startDial;
    public string Emotion = "Normal";
    public GameObject car1, car2, car3;
    /// <summary>
    /// Time.time at which the next car spawns. Starting at 10 means no car appears during the first
    /// ten seconds.
    /// </summary>
    private float carTimer = 10;
    public GameObject Bouncer, TextPoint;
    public GameObject WalkInside;

    void Awake()
    {
        Destination = this.transform.position;
        anim = GetComponent<Animator>();
        dMan = FindObjectOfType<clubManager>();
        drawer = FindObjectOfType<DrawerScript>();
    }

    /// <summary>
    /// Picks the start ID that checkIfWalking uses for choice dialogues (cases 0 to 3). The value
    /// 3, set by goAhead, also turns off the walk-past block in Update.
    /// </summary>
    private int newDialogueID;

    private void Start()
    {
        FindObjectOfType<MusicManager>().GetComponent<AudioSource>().clip = m;
        FindObjectOfType<MusicManager>().GetComponent<AudioSource>().Play();

        // startDial is always false here, so the opening dialogue is armed: the character walks to
        // startDialogue's target position and plays its monologue on arrival.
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
    void Update()
    {
        // Only these four strings update the three emotion flags. Any other Emotion value leaves
        // them as they were on the previous frame.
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

        // Order matters. Movement runs before checkIfWalking, so a frame without movement is seen
        // as a stop. layerMode runs after movement, so depth and scale follow the new position.
        movePlayer();
        setDestination();
        checkIfWalking();
        layerMode();
        Cars();

        // With no interaction armed, the Bouncer's Animator Talking flag is cleared, including
        // after cancelInteraction.
        if (interactable == null)
        {
            Bouncer.GetComponent<Animator>().SetBool("Talking", false);
        }

        // Passing x 16.7 before newDialogueID reaches 3 arms the walk-past dialogue with the
        // Bouncer as target1. Left clicks are clamped to 16.8, so a click at the far right edge is
        // enough to reach this. Before arming, NPC pitch drops to 0.7 and TextPoint moves to x
        // 14.25.
        if (this.transform.position.x > 16.7 && newDialogueID != 3)
        {
            dMan.NPCPitch = 0.7f;
            this.TextPoint.transform.position = new Vector3(14.25f, this.TextPoint.transform.position.y, this.TextPoint.transform.position.z);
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


    private void Cars()
    {
        if (carTimer < Time.time)
        {
            // The int overload of Random.Range excludes its upper bound, so random is a whole
            // number from 0 to 9. Values 0–3 spawn car1 (40%), 4–6 spawn car2 (30%) and 7–9 spawn
            // car3 (30%).
            float random = UnityEngine.Random.Range(0, 10);

            GameObject car;
            if (random < 4)
            {
                car = Instantiate(car1, new Vector3(17, -.36f, 0), Quaternion.identity);
            }
            else if (random < 7)
            {
                car = Instantiate(car2, new Vector3(17, -.36f, 0), Quaternion.identity);
            }
            else if (random > 6)
            {
                car = Instantiate(car3, new Vector3(17, -.36f, 0), Quaternion.identity);
            }

            // Next spawn is 10 to 19 whole seconds from now, again because the int upper bound is
            // excluded.
            carTimer = Time.time + UnityEngine.Random.Range(10, 20);
        }
    }

    /// <summary>
    /// Define the area in the screen that is the main walking ground
    /// </summary>
    private void layerMode()
    {
        // Depth follows height (z = y + 5), and scale shrinks as z grows. At y = -5, z is 0 and
        // scale 1.7; at y = -3, z is 2 and scale 1.7 - 2/8 = 1.45.
        this.transform.position = new Vector3(this.transform.position.x, this.transform.position.y, this.transform.position.y + 5);
        this.transform.localScale = new Vector3(((-this.transform.position.z) / 8) + 1.7f, ((-this.transform.position.z) / 8) + 1.7f, this.transform.localScale.z);
        if (direction == 1)
        {
            // Facing right negates the x scale to mirror the sprite. The else branch keeps the
            // freshly computed positive scale.
            this.transform.localScale = new Vector3(-this.transform.localScale.x, this.transform.localScale.y, this.transform.localScale.z);
        }
        else
        {
            this.transform.localScale = new Vector3(this.transform.localScale.x, this.transform.localScale.y, this.transform.localScale.z);
        }
    }

    /// <summary>
    /// Evaluate if the player is walking. If they are then it turns walking bool to true
    /// </summary>
    private void checkIfWalking()
    {
        // The character counts as stopped when its position is identical to last frame's.
        curPos = transform.position;
        if (curPos == lastPos)
        {
            walking = false;
            if (interactable != null && !interacted)
            {
                // An armed interaction fires only when Destination.x exactly equals the x of the
                // TextPoint child, and only once, because interacted is then set.
                if (Destination.x == GetComponentInChildren<TextPoint>().transform.position.x)
                {
                    // On arrival the character takes the facing stored on the interactable.
                    direction = interactable.direction;

                    // An interactable whose GameObject is named "Go Inside" loads the ClubEntrance
                    // scene through LevelManager. The monologue or dialogue below still runs in
                    // the same call.
                    if (interactable.gameObject.name == "Go Inside")
                    {
                        FindObjectOfType<LevelManager>().LoadScene("ClubEntrance");
                    }

                    if (!interactable.dialogueChoices)
                    {
                        interactable.Interact(interactable.monologue);
                        interacted = true;
                    }
                    else //check the switch below
                    {
                        // Choice dialogues start at an ID chosen by newDialogueID. A value outside
                        // 0–3 starts nothing and leaves interacted false, so the check repeats on
                        // later still frames.
                        switch (newDialogueID)
                        {
                            case 0:
                                interactable.StartDialogue(0);
                                interacted = true;
                                break;
                            case 1:
                                interactable.StartDialogue(1000);
                                interacted = true;
                                break;
                            case 2:
                                interactable.StartDialogue(999);
                                interacted = true;
                                break;
                            case 3:
                                interactable.StartDialogue(69);
                                interacted = true;
                                break;
                        }



                    }
                }
            }
        }
        else
        {
            walking = true;
        }
        // Stored last, so the next frame compares against this frame's final position.
        lastPos = curPos;
    }

    /// <summary>
    /// Moves the player depending on direction
    /// </summary>
    private void movePlayer()
    {
        // MoveTowards never overshoots. With speed 4 at 60 fps a frame moves about 0.067 units,
        // and the final step lands exactly on Destination.x, which ends the exact inequality
        // below.
        float step = speed * Time.deltaTime;
        //if you are traveling to the left or right
        if (Destination.x != this.transform.position.x)
        {
            transform.position = Vector3.MoveTowards(this.transform.position, new Vector3(Destination.x, this.transform.position.y, this.transform.position.z), step);
        }
    }

    /// <summary>
    /// Cancels the running dialogue and clears interactable, which re-enables right-click selection
    /// and lets Update clear the Bouncer's talking flag. Does nothing when no interaction is armed.
    /// </summary>
    private void cancelInteraction()
    {
        if (interactable != null)
        {
            interactable.cancelDia();
            interactable = null;
        }
    }

    /// <summary>
    /// Marks the player as admitted: newDialogueID 3 stops the walk-past block in Update, and
    /// WalkInside is shown.
    /// </summary>
    private void goAhead()
    {
        newDialogueID = 3;
        WalkInside.SetActive(true);
    }

    /// <summary>
    /// Left click on dialogue to skip sentence. Left click on object to set it as destination
    /// </summary>
    private void setDestination()
    {
        if (Input.GetMouseButtonDown(0))
        {
            Vector3 mouse = Input.mousePosition;
            // z = 10 is the distance from the camera used when the click is converted with
            // ScreenToWorldPoint.
            mouse.z = 10;
            // A click advances dialogue only while a dialogue is showing, the character is
            // standing and no Button-tagged objects exist. The text checks below run before
            // skipSentence, so they react to the line visible when clicked.
            if (!walking && dMan.dialogueActive && GameObject.FindGameObjectsWithTag("Button").Length == 0)
            {
                if (dMan.dText.text == "It should be just up ahead...")
                {
                    startDial = true;
                }
                // "Yeah." switches the music to dm; the bouncer line below stops it and restarts
                // m.
                if (dMan.dText.text == "Yeah.")
                {
                    FindObjectOfType<MusicManager>().GetComponent<AudioSource>().clip = dm;
                    FindObjectOfType<MusicManager>().GetComponent<AudioSource>().Play();
                }
                if (dMan.dText.text == "The secret of the bouncer. The blank expression of his face.")
                {
                    FindObjectOfType<MusicManager>().GetComponent<AudioSource>().Stop();
                    FindObjectOfType<MusicManager>().GetComponent<AudioSource>().clip = m;
                    FindObjectOfType<MusicManager>().GetComponent<AudioSource>().Play();
                }
                // These two lines pick start IDs 1 and 2 for the next choice dialogue
                // checkIfWalking begins.
                if (dMan.dText.text == "Anyway, can’t let you in unless you’re on the list.")
                {
                    newDialogueID = 1;
                }
                if (dMan.dText.text == "So tell me, what IS your name?")
                {
                    newDialogueID = 2;
                }
                if (dMan.dText.text == "Fine. Alright sir, head on in.")
                {
                    goAhead();
                }
                // The two bribe lines differ only in their number of dots. Each removes its own
                // item from Inventory, shows an Alert and admits the player through goAhead.
                if (dMan.dText.text == "... Alright, hurry on in.")
                {
                    print("myello");
                    FindObjectOfType<Inventory>().destroyItem("Sandbag");
                    FindObjectOfType<Alert>().Text.text = "You bribe Ted with a Sandbag.";
                    FindObjectOfType<Alert>().Play();
                    goAhead();
                }
                if (dMan.dText.text == "..... Alright, hurry on in.")
                {
                    print("yello");
                    FindObjectOfType<Inventory>().destroyItem("Tiny Rock Cloth Container");
                    FindObjectOfType<Alert>().Text.text = "You bribe Ted with a Tiny Rock Cloth Container.";
                    FindObjectOfType<Alert>().Play();
                    goAhead();
                }
                // Replaces the current interaction with a choice dialogue on the Bouncer. The
                // player walks to its target position, and the dialogue opens with the branch
                // newDialogueID selects.
                if (dMan.dText.text == "Hey! Where do you think you're going?")
                {
                    cancelInteraction();
                    Destination = this.transform.position;
                    interactable = Bouncer.GetComponent<clubInteractable>();
                    interacted = false;
                    interactable.target1 = Bouncer;
                    interactable.target2 = this.gameObject;
                    interactable.dialogueChoices = true;
                    interactable.done = false;
                    Destination = interactable.targetPosition;
                    lookAtDestination();
                    resetEmotion();
                }
                // skipSentence is called for its effect; its return value is not used.
                if (dMan.skipSentence())
                {
                }
                // Once the sentence is finished and no Button objects are shown, the interaction
                // is cancelled and interactable becomes null.
                if (dMan.IsSentenceDone() && GameObject.FindGameObjectsWithTag("Button").Length == 0)
                {
                    cancelInteraction();
                }
                if (!dMan.dialogueActive && GameObject.FindGameObjectsWithTag("Button").Length == 0)
                {
                    cancelInteraction();
                }
            }
            else if (GameObject.FindGameObjectsWithTag("Button").Length == 0 && !drawer._IdleDown)
            {
                // Outside dialogue, a click walks only when it lands below the drawer's y minus
                // 2.9, the drawer is not _IdleDown and startDial is set. Target x is clamped to
                // the range -6.1 to 16.8; a click at world x 20 walks to 16.8.
                if (Camera.main.ScreenToWorldPoint(mouse).y < drawer.transform.position.y - 2.9 && startDial)
                {
                    if (Camera.main.ScreenToWorldPoint(mouse).x >= 16.8f)
                    {
                        Destination = new Vector3(16.8f, this.transform.position.y, this.transform.position.z);
                    }
                    else if (Camera.main.ScreenToWorldPoint(mouse).x <= -6.1)
                    {
                        Destination = new Vector3(-6.1f, this.transform.position.y, this.transform.position.z);
                    }
                    else
                    {
                        Destination = new Vector3(Camera.main.ScreenToWorldPoint(mouse).x, this.transform.position.y, this.transform.position.z);
                    }


                    lookAtDestination();
                    resetEmotion();
                    // Walking ends any sitting pose and drops any armed interaction.
                    this.anim.SetBool("Sitting", false);
                    cancelInteraction();
                }
            }

        }



        // Right click selects what lies under the cursor, and only when nothing is armed. A
        // raycast with zero direction returns the collider at that point.
        if (Input.GetMouseButtonDown(1) && startDial && interactable == null)
        {
            RaycastHit2D hit = Physics2D.Raycast(Camera.main.ScreenToWorldPoint(Input.mousePosition), Vector2.zero);
            if (hit.collider != null && GameObject.FindGameObjectsWithTag("Button").Length == 0)
            {
                cancelInteraction();
                // Resetting Destination to the current position stops any walk in progress before
                // the new target is set.
                Destination = this.transform.position;
                if (hit.collider.gameObject.tag == "ITEM IN DRAWER" && interactable == null)
                {
                    // Drawer items are described at once, without walking. The player's own
                    // clubInteractable speaks the item's Interactable monologue, then the drawer
                    // toggles and the popup is removed.
                    interactable = this.GetComponent<clubInteractable>();
                    interacted = false;
                    interactable.target1 = this.gameObject;
                    interactable.target2 = this.gameObject;
                    interactable.dialogueChoices = false;
                    interactable.done = false;
                    /*
                     * the line of code belows makes an object interactable i.e. to make an item interactable the 
                     * 5 PREVIOUS lines of code must always accompany it
                     */
                    interactable.Interact(hit.collider.GetComponent<Interactable>().monologue);
                    interacted = true;
                    drawer.CloseOrOpen();
                    interactable.destroyPopup();
                }
                else if (hit.collider.gameObject.tag == "ITEM" && interactable == null)
                {
                    // ITEM and EXAMINE objects are walked to and play their monologue on arrival,
                    // with the player as both targets.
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
                else if (hit.collider.gameObject.tag == "EXAMINE" && interactable == null)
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
                else if (hit.collider.gameObject.tag == "NPC" && interactable == null)
                {
                    // NPCs run a choice dialogue with the NPC as target1 and the player as
                    // target2. The start ID comes from newDialogueID when arrival is detected.
                    interactable = hit.collider.GetComponent<clubInteractable>();
                    interacted = false;
                    //switches targeting1 with own game objects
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

    /// <summary>
    /// Sets the emotion back to normal after doing a dialogue
    /// </summary>
    private void resetEmotion()
    {
        Emotion = "Normal";
    }

    /// <summary>
    /// Depending on destination the character is looking left or right
    /// </summary>
    private void lookAtDestination()
    {
        // Equal x counts as facing left (0).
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
