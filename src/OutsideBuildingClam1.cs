/*
 * Drives the player clam outside the building. Each frame it turns mouse clicks into a walk target
 * along x or into an interaction, moves and scales the clam to fit a sloped street, and starts an
 * interaction once it stops at the chosen spot. It also has two vendor NPCs shout lines in turn
 * and sends cars past at random times. A cutscene number, changed by how the player finishes
 * certain dialogue lines and by timers, decides which of these run: it moves from 0 up to 8, and
 * then to 10 when chooseLeft or chooseRight is called. The walk target, the current interactable
 * and several flags are shared by all the private methods that Update calls in a fixed order.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
public class OutsideBuildingClam1 : MonoBehaviour
{
    /// <summary>
    /// Units per second fed to MoveTowards in movePlayer, scaled by Time.deltaTime.
    /// </summary>
    public float speed = 4.0f;
    /// <summary>
    /// Only "Normal", "Angry", "Sad" and "Schocked" are mapped in Update; any other value leaves
    /// the animator's emotion bools as they were.
    /// </summary>
    public string Emotion = "Normal";
    /// <summary>
    /// Only the x of this is used for movement; y comes from walkUpAndDown and z from layerMode.
    /// </summary>
    private Vector3 Destination;
    private Vector3 curPos;
    private Vector3 lastPos;
    /// <summary>
    /// Set by checkIfWalking from whether the position changed since the previous frame. It feeds
    /// the Walking animator bool and gates left-click dialogue advancing.
    /// </summary>
    private bool walking;
    private Animator anim;
    /// <summary>
    /// The interaction in progress or being walked to; null means none, which lets the vendors
    /// shout and turns their talking animation off.
    /// </summary>
    [HideInInspector]
    public OutsideBuildingInteractable1 interactable;
    /// <summary>
    /// Set once the interaction has been started on arrival, so checkIfWalking doesn't start it
    /// again on every idle frame.
    /// </summary>
    public bool interacted;
    /// <summary>
    /// 1 when the target is to the right (from lookAtDestination), otherwise 0; layerMode mirrors
    /// the x scale when it is 1.
    /// </summary>
    private int direction = 1;
    private OutsideBuildingManager1 dMan;
    private DrawerScript drawer;
    /// <summary>
    /// Cutscene step: 0 to 2 count finished vendor closing lines, 3 is the walk to the first
    /// scripted talk, 4 to 6 are timed turns, 7 is the second scripted talk, 8 is waiting on the
    /// choice buttons, and 10 is after a choice.
    /// </summary>
    private int cutsceneID = 0;
    private Inventory inv;

    public GameObject redGuy;
    public GameObject greenGuy;
    
    public GameObject car1;
    public GameObject car2;
    public GameObject car3;

    public Dialogue RedBuyRed;
    public Dialogue RedBuyGreen;
    public Dialogue GreenBuyRed;
    public Dialogue GreenBuyGreen;

    public GameObject smallDialogue;
    public GameObject smallDialogue2;

    public GameObject redBuy1;
    public GameObject redBuy2;
    public GameObject greenBuy1;
    public GameObject greenBuy2;

    public GameObject button1;
    public GameObject button2;

    public GameObject tinyRockCloth;
    public GameObject sandbag;
    public GameObject greenGuyTextPoint;

    public GameObject temp;
    /// <summary>
    /// Blocks left-click walking, left-click dialogue advancing and right-click interactions. It is
    /// cleared when checkIfWalking starts an interaction on arrival.
    /// </summary>
    private bool cantWalk;

    public AudioClip m;
    public AudioClip cm;

    /// <summary>
    /// Next Time.time at which Shouts fires; timer1 does the same for Cars.
    /// </summary>
    private float timer;
    private float timer1;

    /// <summary>
    /// The dealer line appears twice, so it is picked with a 2 in 9 chance against 1 in 9 for each
    /// other line.
    /// </summary>
    private string[] shoutLines = { "=SANDBAGS! GET YOUR SANDBAGS!",
        "=ONLY THE FINEST QUALITY GRAIN!",
        "=DON'T PASS UP ON THIS BARGAIN!",
        "=BAGS! BAGS WITH SAND!",
        "=SANDBAAAAGS!",
        "=COME GET YOUR SANDBAGS!",
        "=SUPPORT YOUR LOCAL SANDBAG DEALER!",
        "=SUPPORT YOUR LOCAL SANDBAG DEALER!",
        "=EVERY DEAL, YOU SAVE A FORTUNE! SAVE MONEY FOR A BANQUET!"
    };

    private string[] shoutLines2 = { "=TINY ROCK CLOTH CONTAINERS!",
        "=NOT coarse, NOT rough, NOT irritating! GOES ANYWHERE!",
        "=TINY ROCK CLOTH CONTAINERS FOR ALL YOUR NEEDS!",
        "=SUPERIOR TINY ROCK CLOTH CONTAINERS!",
        "=STURDY, SOLID PRODUCTS!",
        "=GUARANTEED TO STOP ANY UNWANTED VISITORS!",
        "=DON'T LISTEN TO THE OTHER GUY!",
        "=THE ORIGINAL TINY ROCK CLOTH CONTAINERS!"
    };

    /// <summary>
    /// Flipped before each shout, so the first shout goes to the green vendor and the two then
    /// alternate.
    /// </summary>
    private bool shout;

    /// <summary>
    /// Next Time.time at which Timer may advance the cutscene from 4, 5 or 6.
    /// </summary>
    private float t;

    void Awake()
    {
        // The clam starts by walking to x -6.53; the y and z given here are overwritten by
        // walkUpAndDown and layerMode.
        Destination = new Vector3(-6.53f, 0.9f, 0);
        anim = GetComponent<Animator>();
        dMan = FindObjectOfType<OutsideBuildingManager1>();
        drawer = FindObjectOfType<DrawerScript>();
        // First shout comes 5 seconds after Awake and the first car after 10.
        timer = Time.time + 5;
        timer1 = Time.time + 10;
    }

    // Update is called once per frame
    void Update()
    {
        //Animations
        if (Emotion == "Normal")
        {
            // The bools are set as a group so that exactly one emotion, or none for Normal, is on
            // in the animator.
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

        //Animation - Walking
        anim.SetBool("Walking", walking);
        //Animation - Talking
        anim.SetBool("Talking", dMan.talking);

        //Walk the player to the wherever mouse was clicked
        movePlayer();

        //Manage NPCS?
        if (cutsceneID != 3 & cutsceneID != 4 & cutsceneID != 5 & cutsceneID != 6 & cutsceneID != 7) { Shouts(); }


        // Shouts are muted during steps 3 to 7, and clicks are ignored during the timed turns 4 to
        // 6 and while waiting on buttons at 8. At step 7 left clicks still advance dialogue, but
        // the right-click check inside setDestination is shut off.
        if (cutsceneID != 4 & cutsceneID != 5 & cutsceneID != 6 & cutsceneID != 8)
        {
            //Wait for mouse click
            setDestination();
        }

        //Check and see if I'm walking yet
        checkIfWalking();

        //Manage layers
        layerMode();
        // These two run after checkIfWalking, so lastPos misses their y and z changes and a slope
        // adjustment can still read as movement for one more frame.
        walkUpAndDown();
        Cars();

        // Step 2 is reached after two closing vendor lines; it sets up the first scripted talk,
        // walks to x 11.5 and moves to step 3 so that this block runs only once.
        if (cutsceneID == 2)
        {
            interactable = smallDialogue.GetComponent<OutsideBuildingInteractable1>();
            interacted = false;
            interactable.target1 = gameObject;
            interactable.target2 = gameObject;
            interactable.dialogueChoices = false;
            interactable.done = false;
            dMan.NPCPitch = 1;
            // checkIfWalking starts smallDialogue's monologue once the clam stops here, because
            // interacted was reset just above.
            Destination = new Vector3(11.5f, transform.position.y, transform.position.z);
            lookAtDestination();
            cutsceneID = 3;
        }

        // Steps 4 and up tick Timer; from step 7 on it finds no matching branch and does nothing.
        if(cutsceneID >= 4)
        {
            Timer();
        }
        // Done every frame, so any talking animation left on the vendors is switched off as soon
        // as no interaction is held.
        if(interactable == null)
        {
            redGuy.GetComponent<Animator>().SetBool("Talking", false);
            greenGuy.GetComponent<Animator>().SetBool("Talking", false);

        }
    }

    /// <summary>
    /// Each step waits for t to pass and then sets t one second ahead, so the later checks in the
    /// same call fail and each step takes its own second: at 4 face left, at 5 face right, at 6
    /// start the second scripted talk.
    /// </summary>
    private void Timer()
    {
        
        if (t < Time.time && cutsceneID == 4)
        {
            direction = 0;
            cutsceneID = 5;
            t = Time.time + 1f;
        }
        if (t < Time.time && cutsceneID == 5)
        {
            direction = 1;
            cutsceneID = 6;
            t = Time.time + 1f;
        }
        if (t < Time.time && cutsceneID == 6)
        {
            // Unlike the walk-up interactions, this one is started right here with no movement,
            // then marked as interacted so checkIfWalking leaves it alone.
            interactable = smallDialogue2.GetComponent<OutsideBuildingInteractable1>();
            interacted = false;
            interactable.target1 = gameObject;
            interactable.target2 = gameObject;
            interactable.dialogueChoices = false;
            interactable.done = false;
            dMan.NPCPitch = 1;
            FindObjectOfType<SayLine>().stopTalking();
            interactable.Interact(interactable.monologue);
            interacted = true;
            cutsceneID = 7;
        }
    }

    /// <summary>
    /// Commits to the red vendor's purchase: hides both buttons and walks to redBuy1's target,
    /// where checkIfWalking starts its monologue. Step 10 takes the cutscene out of the 3 to 8
    /// gates, and cantWalk keeps clicks from interrupting the walk.
    /// </summary>
    public void chooseLeft()
    {
        button1.SetActive(false);
        button2.SetActive(false);
        interactable = redBuy1.GetComponent<OutsideBuildingInteractable1>();
        interacted = false;
        interactable.target1 = redGuy;
        interactable.target2 = gameObject;
        interactable.dialogueChoices = false;
        interactable.done = false;
        Destination = interactable.targetPosition;
        lookAtDestination();
        resetEmotion();
        cutsceneID = 10;
        cantWalk = true;
        // Both vendors get the red-purchase dialogue variants for any later talks.
        redGuy.GetComponent<OutsideBuildingInteractable1>().d = RedBuyRed;
        greenGuy.GetComponent<OutsideBuildingInteractable1>().d = RedBuyGreen;

    }

    /// <summary>
    /// Mirror of chooseLeft for the green vendor, using greenBuy1 and the green-purchase variants.
    /// </summary>
    public void chooseRight()
    {
        button1.SetActive(false);
        button2.SetActive(false);
        interactable = greenBuy1.GetComponent<OutsideBuildingInteractable1>();
        interacted = false;
        interactable.target1 = greenGuy;
        interactable.target2 = gameObject;
        interactable.dialogueChoices = false;
        interactable.done = false;
        Destination = interactable.targetPosition;
        lookAtDestination();
        resetEmotion();
        cutsceneID = 10;
        cantWalk = true;
        redGuy.GetComponent<OutsideBuildingInteractable1>().d = GreenBuyRed;
        greenGuy.GetComponent<OutsideBuildingInteractable1>().d = GreenBuyGreen;

    }

    //Showing Vehicles
    private void Cars()
    {
        // The int overload of Random.Range gives 0 to 9, so 0 to 3 spawns car1 (40 percent), 4 to
        // 6 car2 (30 percent) and 7 to 9 car3 (30 percent). Every car appears at x 17.
        if (timer1 < Time.time)
        {
            float random = UnityEngine.Random.Range(0, 10);
            GameObject car;
            if (random < 4)
            {
                car = Instantiate(car1, new Vector3(17, -0.36f, 0), Quaternion.identity);
            }
            else if (random < 7)
            {
                car = Instantiate(car2, new Vector3(17, -0.36f, 0), Quaternion.identity);
            }
            else if (random > 6)
            {
                car = Instantiate(car3, new Vector3(17, -0.36f, 0), Quaternion.identity);

            }
            // Next car after 10 to 19 whole seconds, since the int overload excludes the upper
            // bound.
            timer1 = Time.time + UnityEngine.Random.Range(10, 20);
        }
    }

    //Show shout lines for NPCs
    private void Shouts()
    {
        // The timer is reset whether or not a line was said, so shouts skipped during an
        // interaction are not queued up.
        if (timer < Time.time)
        {
            if (interactable == null)
            {
                // Each line is wrapped with the same prefix and trailing characters before being
                // handed to the vendor's SayLine.
                shout = !shout;
                if (shout)
                {
                    greenGuy.GetComponent<OutsideBuildingInteractable1>().SayLine("[3" + shoutLines2[UnityEngine.Random.Range(0, shoutLines2.Length)] + "****************************");
                }
                else
                {
                    redGuy.GetComponent<OutsideBuildingInteractable1>().SayLine("[3" + shoutLines[UnityEngine.Random.Range(0, shoutLines.Length)] + "****************************");
                }
            }
            // 4 to 6 whole seconds until the next shout.
            timer = Time.time + UnityEngine.Random.Range(4, 7);
        }
    }

    //Y Axis for Walking
    private void walkUpAndDown()
    {
        // Makes y a function of x over three x ranges to follow the street; outside them y is left
        // as it was. For -5.86 < x < 3, y = -5.86 - (x - 5.86) / 3 + 1: x 0 gives y of about -2.91
        // and x 3 about -3.91.
        if (transform.position.x > -5.86f)
        {
            if (transform.position.x < 3f)
            {
                float add = -5.86f+(transform.position.x-5.86f)/3f*-1;
                transform.position = new Vector3(transform.position.x, add+1, transform.position.z);
            }
        }
        if (transform.position.x > 8.85f)
        {
            if (transform.position.x < 10f)
            {
                // For 8.85 < x < 10 the slope is 0.5, so y rises from -3.578 to about -3.003 at x
                // 10.
                float add = -3.5781f + (transform.position.x - 8.85f) / 10 * 5;
                transform.position = new Vector3(transform.position.x, add, transform.position.z);
            }
        }
        if (transform.position.x > 13.2f)
        {
            if (transform.position.x < 16)
            {
                // For 13.2 < x < 16, y falls by (x - 13.2) / 8, reaching about -3.38 at x 16.
                float add = -3.02973f - (transform.position.x - 13.2f) / 16f * 2;
                transform.position = new Vector3(transform.position.x, add, transform.position.z);
            }
        }
    }
  

    //Layer Mode
    private void layerMode()
    {
        // z tracks y (z = y + 5) and the scale shrinks as y rises, so the clam looks smaller
        // further up the screen. At y -3, z is 2 and the scale is 2 * -0.125 + 1.7 = 1.45.
        transform.position = new Vector3(transform.position.x, transform.position.y, transform.position.y + 5);
        // Rebuilt from z every frame as a positive value, so the mirroring below never builds up
        // across frames.
        transform.localScale = new Vector3(transform.position.z * -.125f + 1.7f, transform.position.z * -.125f + 1.7f, transform.localScale.z);
        if (direction == 1)
        {
            // direction 1 mirrors the sprite by negating x scale; direction 0 keeps it as
            // computed.
            transform.localScale = new Vector3(transform.localScale.x * -1, transform.localScale.y, transform.localScale.z);
        }
        else
        {
            transform.localScale = new Vector3(transform.localScale.x, transform.localScale.y, transform.localScale.z);
        }
    }

    //Check to see if the player is walking yet
    private void checkIfWalking()
    {
        //Walking animation code
        curPos = transform.position;
        // Unity's Vector3 == compares approximately. An unchanged position means the clam has
        // stopped, which is the only point where a pending interaction can start.
        if (curPos == lastPos)
        {
            walking = false;
            // The non-short-circuit & is harmless here because nothing below runs when
            // interactable is null.
            if (interactable != null & interacted == false)
            {
                // Arrival is an exact float match between the walk target and the child
                // TextPoint's x, so the interaction starts only when the clam stops on that exact
                // x.
                if (Destination.x == GetComponentInChildren<TextPoint>().transform.position.x)
                {
                    //set direction
                    direction = interactable.direction;


                    // The cafe exit is picked by the interactable's object name and loads a scene
                    // instead of opening dialogue.
                    if (interactable.name == "Go to Cafe")
                    {
                        FindObjectOfType<LevelManager>().LoadScene("Outside Cafe");
                    }
                    else
                    {
                        // dialogueChoices is set true only for NPC-tagged right clicks; those open
                        // a choice tree at 0, and all the others play their monologue.
                        if (interactable.dialogueChoices == false)
                        {
                            //turn on dialogue
                            FindObjectOfType<SayLine>().stopTalking();

                            interactable.Interact(interactable.monologue);
                            interacted = true;
                            cantWalk = false;
                        }
                        else
                        {
                            //turn on dialogue choices
                            interactable.StartDialogue(0);
                            interacted = true;
                            FindObjectOfType<SayLine>().stopTalking();
                            cantWalk = false;
                        }
                    }

                }
            }
        }
        else
        {
            walking = true;
        }
        // Saved every frame so the next call compares against this frame's position after
        // movement.
        lastPos = curPos;
    }

    //Moving towards a destination
    private void movePlayer()
    {
        //apply speed
        float step = speed * Time.deltaTime;

        //Towards The X only
        if (Destination.x != transform.position.x)
        {
            // Only x moves toward the target, by at most speed * deltaTime a frame. MoveTowards
            // lands exactly on Destination.x, which the arrival check in checkIfWalking relies on.
            transform.position = Vector3.MoveTowards(transform.position, new Vector3(Destination.x, transform.position.y, transform.position.z), step);
        }
    }

    //Calling for an interaction to be canceled if not in progress
    private void cancelInteraction()
    {
        // Tells the held interactable to cancel its dialogue, then drops it; with nothing held,
        // the call does nothing.
        if (interactable != null)
        {
            interactable.cancelDia();
            interactable = null;
        }
    }

    //Wait for left click of mouse and then set the mouse position as a destination
    //Also check for right click of mouse on an interactable
    private void setDestination()
    {
        //Left click for destination
        if (Input.GetMouseButtonDown(0))
        {
            //Make sure to lock the Z
            Vector3 MousePos = Input.mousePosition;
            // Depth from the camera handed to ScreenToWorldPoint to get a world point for the
            // click.
            MousePos.z = 10f;

            //Check for dialogue
            if (walking == false && dMan.dialogueActive == true && GameObject.FindGameObjectsWithTag("Button").Length == 0 && cantWalk == false)
            {
                // These checks see dText before skipSentence is called, so the music switches when
                // the click is made on that exact displayed line.
                if(dMan.dText.text == "Well, you'll be glad to learn that all our sandbags are hand-crafted.")
                {
                    FindObjectOfType<MusicManager>().GetComponent<AudioSource>().clip = cm;
                    FindObjectOfType<MusicManager>().GetComponent<AudioSource>().Play();
                }
                if(dMan.dText.text == "The sandbags are then brought to me by seahorse, and I handle them and sell them with the care they deserve.")
                {
                    FindObjectOfType<MusicManager>().GetComponent<AudioSource>().Stop();
                    FindObjectOfType<MusicManager>().GetComponent<AudioSource>().clip = m;
                    FindObjectOfType<MusicManager>().GetComponent<AudioSource>().Play();
                }
                //Check for skip
                if (dMan.skipSentence() == false)
                {
                    // The two closing lines each add one step while below 3, so reaching 2 takes
                    // two finished vendor talks, and Update then turns 2 into the scripted walk.
                    if (dMan.dText.text == "Come back when you're itching for quality!")
                    {
                        if (cutsceneID < 3)
                        {
                            cutsceneID++;
                        }
                    }
                    if (dMan.dText.text == "Stop by any time!")
                    {
                        if (cutsceneID < 3)
                        {
                            cutsceneID++;
                        }
                    }

                    // Starts the timed turns; Timer's first step fires one second later.
                    if (dMan.dText.text == "I mean, they ARE versatile, and all.")
                    {
                        cutsceneID = 4;
                        t = Time.time + 1f;
                    }
                    // Shows the two choice buttons and moves to step 8, which stops setDestination
                    // until chooseLeft or chooseRight is called.
                    if (dMan.dText.text == "I got this strange feeling that this is an incredibly important decision that will greatly impact my life, somehow.")
                    {
                        button1.SetActive(true);
                        button2.SetActive(true);
                        cutsceneID = 8;
                    }
                    if (dMan.dText.text == "Here's your tiny rock container. Enjoy.")
                    {
                        // If the item is already held, the method returns here. This skips adding
                        // it again and also skips the end-of-dialogue cancel checks below for this
                        // click.
                        for (int i = 0; i < FindObjectOfType<Inventory>().Items.Count; i++)
                        {
                            if (FindObjectOfType<Inventory>().Items[i] == tinyRockCloth)
                            {
                                return;
                            }
                        }

                        // After the item goes into the Inventory list and the drawer and the alert
                        // plays, the closing conversation from greenBuy2 is started at once, with
                        // no walk.
                        FindObjectOfType<Inventory>().Items.Add(tinyRockCloth);
                        FindObjectOfType<DrawerScript>().AddItem(tinyRockCloth, true);
                        //Alert
                        FindObjectOfType<Alert>().Text.text = "" + tinyRockCloth.name + " added to inventory.";
                        FindObjectOfType<Alert>().Play();
                        //CLosing conversation
                        interactable = greenBuy2.GetComponent<OutsideBuildingInteractable1>();
                        interacted = false;
                        interactable.target1 = redGuy;
                        interactable.target2 = gameObject;
                        interactable.dialogueChoices = false;
                        interactable.done = false;
                        FindObjectOfType<SayLine>().stopTalking();
                        interactable.Interact(interactable.monologue);
                        interacted = true;
                    }
                    if (dMan.dText.text == "You won't regret this. This sandbag will CHANGE YOUR LIFE.")
                    {
                        for (int i = 0; i < FindObjectOfType<Inventory>().Items.Count; i++)
                        {
                            if (FindObjectOfType<Inventory>().Items[i] == sandbag)
                            {
                                return;
                            }
                        }

                        // Same as the rock-cloth branch: add the sandbag once, show the alert, and
                        // start redBuy2's closing conversation.
                        FindObjectOfType<Inventory>().Items.Add(sandbag);
                        FindObjectOfType<DrawerScript>().AddItem(sandbag, true);
                        //Alert
                        FindObjectOfType<Alert>().Text.text = "" + sandbag.name + " added to inventory.";
                        FindObjectOfType<Alert>().Play();
                        //Closing conversation
                        interactable = redBuy2.GetComponent<OutsideBuildingInteractable1>();
                        interacted = false;
                        interactable.target1 = greenGuy;
                        interactable.target2 = gameObject;
                        interactable.dialogueChoices = false;
                        interactable.done = false;
                        FindObjectOfType<SayLine>().stopTalking();
                        interactable.Interact(interactable.monologue);
                        interacted = true;
                    }
                }
                //Check for end of dialogue
                if (dMan.IsSentenceDone() && GameObject.FindGameObjectsWithTag("Button").Length == 0)
                {
                    // Both checks need no Button-tagged object on screen, so open choices are
                    // never cancelled by a click.
                    cancelInteraction();
                }
                //Check for cancel
                if (dMan.dialogueActive == false && GameObject.FindGameObjectsWithTag("Button").Length == 0)
                {
                    cancelInteraction();
                }
            }
            //Check for a nonempty gameobject - (ie. not on the floor) Walk towards the direction that was clicked
            else if (GameObject.FindGameObjectsWithTag("Button").Length == 0 && drawer._IdleDown == false)
            {
                // Only clicks more than 2.9 units below the drawer's y set a walk target, and
                // never while cantWalk is set or during step 3. Only the clicked x is used.
                if (Camera.main.ScreenToWorldPoint(MousePos).y < drawer.transform.position.y - 2.9 & cantWalk == false & cutsceneID != 3)
                {
                    Destination = new Vector3(Camera.main.ScreenToWorldPoint(MousePos).x, transform.position.y, transform.position.z);

                    //Look at the proper direction
                    lookAtDestination();
                    resetEmotion();
                    anim.SetBool("Sitting", false);
                    cancelInteraction();

                }
            }
        }
        //Right Click for examine, talk, etc.
        if (cutsceneID != 7 && Input.GetMouseButtonDown(1) & interactable == null && cantWalk == false)
        {
            // A zero-direction 2D raycast acts as a point test at the clicked world position.
            RaycastHit2D hit = Physics2D.Raycast(Camera.main.ScreenToWorldPoint(Input.mousePosition), Vector2.zero);
            if (hit.collider != null && GameObject.FindGameObjectsWithTag("Button").Length == 0)
            {
                cancelInteraction();
                // Stops any walk in progress; a branch below may replace the target with the
                // interactable's own.
                Destination = transform.position;
                // The red booth and the cafe exit are matched by collider name before the tag
                // checks.
                if (hit.collider.name == "Red Vendor Booth")
                {
                    if (interactable == null)
                    {
                        //setInteractable
                        interactable = hit.collider.GetComponent<OutsideBuildingInteractable1>();
                        interacted = false;
                        interactable.target1 = greenGuy;
                        interactable.target2 = gameObject;
                        interactable.dialogueChoices = false;
                        interactable.done = false;

                        //set Destination
                        Destination = interactable.targetPosition;

                        //Look at the proper direction
                        lookAtDestination();
                        resetEmotion();
                    }
                }
                else if (hit.collider.name == "Go to Cafe")
                {
                    if (interactable == null)
                    {
                        //setInteractable
                        interactable = hit.collider.GetComponent<OutsideBuildingInteractable1>();
                        interacted = false;
                        interactable.target1 = greenGuy;
                        interactable.target2 = gameObject;
                        interactable.dialogueChoices = false;
                        interactable.done = false;

                        //set Destination
                        Destination = interactable.targetPosition;

                        //Look at the proper direction
                        lookAtDestination();
                        resetEmotion();
                    }
                }
                else
                {
                    //Is an item hidden in the drawer?
                    if (hit.collider.gameObject.tag == "ITEM IN DRAWER" && interactable == null)
                    {
                        // A drawer item is described at once using the shared temp interactable
                        // and the hit object's Interactable monologue, and the drawer is toggled.
                        // The return skips the remaining tag checks.
                        interactable = temp.GetComponent<OutsideBuildingInteractable1>();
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
                    else
                    {
                        // Each tag check also needs interactable to still be null, so once one
                        // branch has taken the click, the later checks do nothing.
                        if (hit.collider.gameObject.tag == "ITEM" && interactable == null)
                        {
                            //setInteractable
                            interactable = hit.collider.GetComponent<OutsideBuildingInteractable1>();
                            interacted = false;
                            interactable.target1 = gameObject;
                            interactable.target2 = gameObject;
                            interactable.dialogueChoices = false;
                            interactable.done = false;

                            //set Destination
                            Destination = interactable.targetPosition;

                            //Look at the proper direction
                            lookAtDestination();
                            resetEmotion();
                        }
                    }

                    //Look at this thing?
                    if (hit.collider.gameObject.tag == "EXAMINE" && interactable == null)
                    {
                        //setInteractable
                        interactable = hit.collider.GetComponent<OutsideBuildingInteractable1>();
                        interacted = false;
                        interactable.target1 = gameObject;
                        interactable.target2 = gameObject;
                        interactable.dialogueChoices = false;
                        interactable.done = false;

                        //set Destination
                        Destination = interactable.targetPosition;

                        //Look at the proper direction
                        lookAtDestination();
                        resetEmotion();
                    }


                    //Talk to this NPC?
                    if (hit.collider.gameObject.tag == "NPC" && interactable == null)
                    {
                        //setInteractable
                        interactable = hit.collider.GetComponent<OutsideBuildingInteractable1>();
                        // For NPCs the speaker is the NPC itself and dialogueChoices is true, so
                        // arriving opens the choice tree instead of a monologue.
                        interacted = false;
                        interactable.target1 = interactable.gameObject;
                        interactable.target2 = gameObject;
                        interactable.dialogueChoices = true;
                        interactable.done = false;

                        //set Destination
                        Destination = interactable.targetPosition;

                        //Look at the proper direction
                        lookAtDestination();
                        resetEmotion();
                    }
                }
            }
        }
    }

    //Reset Player Emotion
    private void resetEmotion()
    {
        // Clears the emotion on every new walk or interaction so Update drops the emotion
        // animations.
        Emotion = "Normal";
    }

    //Function for setting transform.localScale based on destination
    private void lookAtDestination()
    {
        // Faces right only when the target is strictly to the right; a target at the current x
        // counts as left. At x 2, a target of 5 gives 1 and a target of 2 gives 0.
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
