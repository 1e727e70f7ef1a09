/*
 * Runs the player character in one apartment scene, mixing point-and-click control with a scripted
 * run of cutscenes. cutsceneID and cutscene hold the stage, and the absolute deadline in timer
 * moves Timer through it: waking up, the door visit, the phone calls, then a fade-out and scene
 * load. A left click picks a walk target on x, and a right click picks an interactable that
 * checkIfWalking fires once the character stops on its target x. ApartmentManager's dialogue state
 * links the two: setDestination matches the line on screen against fixed strings to advance
 * cutsceneID.
 */
using UnityEngine;
using UnityEngine.UI;

public class ApartmentClam : MonoBehaviour
{
    /// <summary>
    /// Walk target. movePlayer only follows its x, since y comes from walkUpAndDown and z from
    /// layerMode.
    /// </summary>
    private Vector3 Destination;
    /// <summary>
    /// Walk speed in world units per second; movePlayer multiplies it by frame time.
    /// </summary>
    public float speed = 4;
    private Vector3 curPos;
    private Vector3 lastPos;
    /// <summary>
    /// True while the position changed since the last checkIfWalking call; it drives the Walking
    /// animator flag and blocks dialogue clicks.
    /// </summary>
    private bool walking = false;
    
    private Animator anim;
    /// <summary>
    /// Pending interaction target. It is set by a right click or a cutscene and cleared by
    /// cancelInteraction.
    /// </summary>
    [HideInInspector]
    public ApartmentInteractable interactable;
    /// <summary>
    /// Marks that the pending interactable has already fired, so arriving does not trigger it again
    /// every frame.
    /// </summary>
    public bool interacted = false;
    
    /// <summary>
    /// 1 flips the sprite by making the x scale negative in layerMode; lookAtDestination sets it to
    /// 1 when the target lies to the right.
    /// </summary>
    private int direction = 0;
    private ApartmentManager dMan;
    private DrawerScript drawer;
    /// <summary>
    /// Scripted stage: 0 waking, 1 to 2 visitor, 3 to 4 visitor leaving, 5 to 6 phone ringing, 7
    /// first call done, 8 second call done, 10 fading out.
    /// </summary>
    public int cutsceneID;
    /// <summary>
    /// While true, Update skips all player control and only runs Timer.
    /// </summary>
    public bool cutscene = true;

    
    /// <summary>
    /// Absolute Time.time at which the next timed cutscene step may run.
    /// </summary>
    private float timer = 0;
    public GameObject layingDownBoi;
    public GameObject sittingUpDialogue;
    public GameObject sittingUpBoi;
    public GameObject Door;
    public GameObject KnockingSound;
    public GameObject Nat;
    public GameObject DoorOpeningSound;
    public GameObject NatLeave;
    public GameObject phoneDialogue1;
    public GameObject phoneDialogue2;
    public GameObject phoneRing;
    public GameObject phone;
    public GameObject phoneScreen;
    public GameObject leaveDoor;
    /// <summary>
    /// Fade overlay whose sprite alpha Timer raises at stage 10.
    /// </summary>
    public GameObject black;
    /// <summary>
    /// Delay before the phone rings, used only when "Okay. Stay positive." is seen in the
    /// free-control left-click path.
    /// </summary>
    public float phoneInterval = 1f;
    public GameObject ClamPoint;

    private Inventory inv;
    /// <summary>
    /// Expected values are "Normal", "Angry", "Sad" and "Schocked"; they must match exactly to
    /// change the animator flags.
    /// </summary>
    public string Emotion = "Normal";
    private void Awake()
    {
        // Silences the music's AudioSource for this scene.
        FindObjectOfType<MusicManager>().GetComponent<AudioSource>().Stop();
        // Starting with Destination at the current position keeps the character from walking
        // before any click.
        Destination = transform.position;
        anim = GetComponent<Animator>();
        dMan = FindObjectOfType<ApartmentManager>();
        drawer = FindObjectOfType<DrawerScript>();
        // The wake-up cutscene (stage 0) starts 3.7 seconds after Awake.
        timer = Time.time + 3.7f;
        // The character sprite stays hidden while the separate lying-down object stands in for it.
        GetComponent<SpriteRenderer>().enabled = false;
        layingDownBoi.SetActive(true);
        sittingUpBoi.SetActive(false);
    }
    
    void Update()
    {
        // Normal control runs only outside cutscenes; during a cutscene just Timer runs.
        if (cutscene == false)
        {
            // Maps Emotion onto three exclusive animator bools; an unrecognised string leaves the
            // previous flags as they were.
            if (Emotion == "Normal")
            {
                anim.SetBool("ClamAngry",false);
                anim.SetBool("ClamSad",false);
                anim.SetBool("ClamSchocked",false);
            }
        else if (Emotion == "Angry"){
            anim.SetBool("ClamAngry",true);
            anim.SetBool("ClamSad",false);
            anim.SetBool("ClamSchocked",false);
        }
            else if (Emotion == "Sad"){
        anim.SetBool("ClamAngry",false);
        anim.SetBool("ClamSad",true);
        anim.SetBool("ClamSchocked",false);

        }
            else if (Emotion == "Schocked"){
        anim.SetBool("ClamAngry",false);
        anim.SetBool("ClamSad",false);
        anim.SetBool("ClamSchocked",true);

        }
        anim.SetBool("Walking", walking);
        anim.SetBool("Talking", dMan.talking);
        // Order matters: movePlayer applies last frame's target, setDestination reads clicks, then
        // checkIfWalking compares positions. layerMode and walkUpAndDown run last to fix depth and
        // height for the new x.
        movePlayer();
        setDestination();
        checkIfWalking();
        layerMode();
        walkUpAndDown();  
        // From stage 3 on, timed steps and the stage-10 fade must also run while the player has
        // control.
        if (cutsceneID >= 3) 
        {
            Timer();
        }
        }
        else
        {
            Timer();
        }
    }

    /// <summary>
    /// Puts the character on a sloped floor for x between 4.75 and 11.6. For example, x = 10.55
    /// gives y = -3.97 - (5.8 / 11.6 * 2) = -4.97, and outside that range y is left as it is.
    /// </summary>
    void walkUpAndDown(){
        if (transform.position.x > 4.75f)
        {
            if (transform.position.x < 11.6f)
            {
                float wantedYValue = -3.9700f - ((transform.position.x-4.75f)/11.6f*2f);
                transform.position = new Vector3(transform.position.x, wantedYValue, transform.position.z);
            }
        }
    }
    /// <summary>
    /// Each block fires once its condition holds and then moves cutsceneID or cutscene on, so it
    /// cannot repeat. Stage 10 ignores timer and fades every frame.
    /// </summary>
    void Timer()
    {
        // Wake-up: swaps the lying object for the real sprite, hands control back, sits the
        // character up and plays the sitting-up monologue with the character as both targets.
        if (timer < Time.time && cutscene && cutsceneID == 0)
        {
            GetComponent<SpriteRenderer>().enabled = true;
            layingDownBoi.SetActive(false);
            cutscene = false;
            anim.SetBool("Sitting", true);
            interactable = sittingUpDialogue.GetComponent<ApartmentInteractable>();
            interactable.target1 = gameObject;
            interactable.target2 = gameObject;
            interactable.dialogueChoices = false;
            interactable.done = false;
            direction = interactable.direction;
            layerMode();
            interactable.Interact(interactable.monologue);
        }
        // Visitor arrives 2 seconds after the door is answered: opens a choice dialogue with Nat
        // as speaker, then holds at stage 2.
        if (timer < Time.time && cutscene && cutsceneID == 1)
        {
            
            interactable = Nat.GetComponent<ApartmentInteractable>();
            interactable.target1 = Nat;
            interactable.target2 = gameObject;
            interactable.dialogueChoices = true;
            interactable.done = false;
            interactable.StartDialogue(0);
            interacted = true;
            cutsceneID = 2;
            cutscene = false;
        }
        // One second after "Bye!" the leaving monologue plays and the stage moves to 4 so it runs
        // only once.
        if (timer < Time.time && cutsceneID == 3 )
        {
            interactable = NatLeave.GetComponent<ApartmentInteractable>();
            interactable.target1 = gameObject;
            interactable.target2 = gameObject;
            interactable.dialogueChoices = false;
            interactable.done = false;
            direction = interactable.direction;
            layerMode();
            interactable.Interact(interactable.monologue);
            cutsceneID = 4;
        }
        // Makes the phone ring and renames its object so a right-click raycast matching "Answer
        // Phone" now picks it. The popup label is updated only if it still shows the old text.
        if (timer < Time.time && cutsceneID == 5)
        {
            phoneRing.GetComponent<AudioSource>().enabled = true;
            phone.name = "Answer Phone";
            if (phone.GetComponent<ApartmentInteractable>().popupText.GetComponent<Text>().text == "Phone")
            {
                phone.GetComponent<ApartmentInteractable>().popupText.GetComponent<Text>().text = "Answer Phone";
            }
            cutsceneID = 6;
        }
        if (cutsceneID == 10)
        {
            if (black.GetComponent<SpriteRenderer>().color.a < 1f)
            {
                // Alpha rises by 0.01 per frame, so a fade from 0 takes about 100 frames before
                // the next scene loads.
                black.GetComponent<SpriteRenderer>().color = new Color(0f,0f,0f,black.GetComponent<SpriteRenderer>().color.a + .01f);
            }
            else
            {
                FindObjectOfType<LevelManager>().LoadScene("Outside Apartment Building");
            }
        }
    }
    /// <summary>
    /// Derives depth and size from height: z = y + 5, scale = 1.8 - z / 12. At y = -5, z = 0 and
    /// scale is 1.8; at y = -3.97, z = 1.03 and scale is about 1.71, so higher characters look
    /// further away.
    /// </summary>
    void layerMode()
    {
        transform.position = new Vector3(transform.position.x,transform.position.y,transform.position.y + 5);
        // The x scale is rebuilt positive from z on every call, so the flip below never builds up
        // over repeated calls.
        transform.localScale = new Vector3((-transform.position.z/12f) + 1.8f, (-transform.position.z/12f) + 1.8f, transform.localScale.z);
        if (direction == 1)
        {
            transform.localScale = new Vector3((-1) * transform.localScale.x,transform.localScale.y,transform.localScale.z);
        } 
        else 
        {
            transform.localScale = new Vector3(transform.localScale.x,transform.localScale.y,transform.localScale.z);
        }
    }
    /// <summary>
    /// Stopping is seen when the position matches the previous call. On stopping, a pending, not
    /// yet fired interactable triggers only if x sits exactly on the target. The branch taken
    /// depends on its object name.
    /// </summary>
    void checkIfWalking()
    {
        curPos = transform.position;
        if(curPos == lastPos)
        {
            walking = false;
            if (interactable != null && !interacted)
            {
                // Exact float equality works because MoveTowards returns the target x exactly once
                // it is within one step.
                if (Destination.x == transform.position.x)
                {
                    direction = interactable.direction;
                    // Reaching the door hides the door and knocking, removes the door prompt,
                    // plays the opening sound and starts stage 1 after 2 seconds with control
                    // locked.
                    if (interactable.name == "Answer Door")
                    {
                        Door.SetActive(false);
                        KnockingSound.SetActive(false);
                        interactable.destroyPopup();
                        interactable.gameObject.SetActive(false);
                        DoorOpeningSound.SetActive(true);
                        cutscene = true;
                        cutsceneID = 1;
                        timer = Time.time + 2f;
                        

                    // Reapplies the emotion flags and runs one more move, click, layer and slope
                    // pass inside this same call before marking the door as handled.
                    if (Emotion == "Normal")
                    {
                        anim.SetBool("ClamAngry",false);
                        anim.SetBool("ClamSad",false);
                        anim.SetBool("ClamSchocked",false);
                    }
                    else if (Emotion == "Angry"){
                        anim.SetBool("ClamAngry",true);
                        anim.SetBool("ClamSad",false);
                        anim.SetBool("ClamSchocked",false);
                    }
                    else if (Emotion == "Sad"){
                    anim.SetBool("ClamAngry",false);
                    anim.SetBool("ClamSad",true);
                    anim.SetBool("ClamSchocked",false);

                }
                    else if (Emotion == "Schocked"){
                    anim.SetBool("ClamAngry",false);
                    anim.SetBool("ClamSad",false);
                    anim.SetBool("ClamSchocked",true);

                }
                    anim.SetBool("Walking", walking);
                    anim.SetBool("Talking", dMan.talking);
                    movePlayer();
                    setDestination();
                    layerMode();
                    walkUpAndDown();
                        
                        interacted = true;
                        
                    } 
                    else if (interactable.name == "PhoneDialogue1" || interactable.name == "PhoneDialogue2")
                    {
                        // Phone dialogues show the phone screen, stop the ringing object and open
                        // the dialogue from its first entry.
                        anim.SetBool("OnPhone",true);
                        phoneScreen.SetActive(true);
                        phoneRing.SetActive(false);
                        interactable.StartDialogue(0);
                        interacted = true;
                    }
                    else if (interactable.name == "Leave")
                    {
                        // Reaching the exit only sets stage 10; Timer then fades out and loads the
                        // next scene.
                        cutsceneID = 10;
                        interacted = true;
                    }
                    else if(!interactable.dialogueChoices)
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
        // Saved after the comparison, so the next call compares against this frame's position.
        lastPos = curPos;
    }
    void movePlayer()
    {
        float step = speed * Time.deltaTime; 
        if (Destination != transform.position)
        {
            // Only x moves toward the target; y and z are kept and are set elsewhere.
            transform.position = Vector3.MoveTowards(transform.position, new Vector3(Destination.x, transform.position.y,transform.position.z), step);
        }
    }
    /// <summary>
    /// Lets the current interactable close its dialogue before the reference is cleared, so clicks
    /// elsewhere do not leave it open.
    /// </summary>
    void cancelInteraction()
    {
        if (interactable != null)
        {
            interactable.cancelDia();
            interactable = null;
        }
    }
    /// <summary>
    /// True only while a phone dialogue is pending; setDestination then treats left clicks as
    /// dialogue input instead of walking.
    /// </summary>
    bool checkIfInteractableIsForbidden()
    {
        if (interactable != null)
        {
            if (interactable.name == "PhoneDialogue1" || interactable.name == "PhoneDialogue2")
            {
                return true;
            }
        }else
        {
            return false;
        }
        return false;
    }
    /// <summary>
    /// Handles mouse input in two modes. In dialogue-locked stages, left clicks only advance
    /// dialogue and match known closing lines to move cutsceneID. Otherwise left clicks set a walk
    /// target, and right clicks pick an interactable under the cursor.
    /// </summary>
    void setDestination()  
    {       
        // && binds tighter than ||, so this reads (1 to 3) or 10 or phone dialogue. For example,
        // cutsceneID 2 is locked, while 7 is free unless a phone dialogue is pending.
        if (cutsceneID > 0 && cutsceneID < 4 || cutsceneID == 10 || checkIfInteractableIsForbidden())
        {
            // Needs no choice buttons on screen (Button tag) and an active dialogue; clicks while
            // walking are ignored.
            if(Input.GetMouseButtonDown(0) && !walking && dMan.dialogueActive && GameObject.FindGameObjectsWithTag("Button").Length == 0)
            {
                // If skipSentence returns false, the shown line is matched against the known
                // closing lines.
                if (dMan.skipSentence() == false)
                {
                    // Visitor's farewell: plays the door sound, shows the door and queues the
                    // leaving monologue for 1 second later.
                    if (dMan.dText.text == "Bye!")
                    {
                        DoorOpeningSound.GetComponent<AudioSource>().Play();
                        Door.SetActive(true);
                        timer = Time.time + 1f;
                        cutsceneID = 3;
                    }
                    // End of the visitor talk: the phone step follows 1 second later.
                    if (dMan.dText.text == "Okay. Stay positive.")
                    {
                        timer = Time.time + 1f;
                        cutsceneID = 5;
                    }

                    if (dMan.dText.text == "Sounds good.")
                    {
                        phoneScreen.SetActive(false);
                        anim.SetBool("OnPhone",false);
                        // After the first call, renaming the phone lets a later right click
                        // matching "Call Pete" start the second call; the exit door becomes
                        // available too.
                        phone.name = "Call Pete";
                        if (phone.GetComponent<ApartmentInteractable>().popupText.GetComponent<Text>().text == "Answer Phone")
                        {
                            phone.GetComponent<ApartmentInteractable>().destroyPopup();
                            phone.GetComponent<ApartmentInteractable>().popupText.GetComponent<Text>().text = "Call Pete";
                        }
                        cutsceneID = 7;
                        leaveDoor.SetActive(true);
                        cancelInteraction();
                    }
                    if (dMan.dText.text == "Bye.")
                    {
                        phoneScreen.SetActive(false);
                        anim.SetBool("OnPhone",false);
                        // After the second call the phone gets an empty name, so no raycast name
                        // branch matches it again.
                        phone.name = "";
                        if (phone.GetComponent<ApartmentInteractable>().popupText.GetComponent<Text>().text == "Call Pete")
                        {
                            phone.GetComponent<ApartmentInteractable>().destroyPopup();
                            phone.GetComponent<ApartmentInteractable>().popupText.GetComponent<Text>().text = "";
                        }
                        cancelInteraction();
                        cutsceneID = 8;
                        print("2nd pete conversation done from the first thing code");
                    }
                }
                // Repeats the same line matching once the sentence is done, then always cancels
                // the interaction to close the dialogue.
                if(dMan.IsSentenceDone() &&  GameObject.FindGameObjectsWithTag("Button").Length == 0)
                {
                    if (dMan.dText.text == "Bye!")
                {
                    Door.SetActive(true);
                    timer = Time.time + 1f;
                    cutsceneID = 3;
                }
                if (dMan.dText.text == "Okay. Stay positive.")
                {
                    timer = Time.time + 1f;
                    cutsceneID = 5;
                }

                if (dMan.dText.text == "Sounds good.")
                {
                    phoneScreen.SetActive(false);
                    anim.SetBool("OnPhone",false);
                    phone.name = "Call Pete";
                    if (phone.GetComponent<ApartmentInteractable>().popupText.GetComponent<Text>().text == "Answer Phone")
                    {
                        phone.GetComponent<ApartmentInteractable>().destroyPopup();
                        phone.GetComponent<ApartmentInteractable>().popupText.GetComponent<Text>().text = "Call Pete";
                    }
                    cutsceneID = 7;
                    leaveDoor.SetActive(true);
                    cancelInteraction();
                }
                if (dMan.dText.text == "Bye.")
                    {
                        phoneScreen.SetActive(false);
                        anim.SetBool("OnPhone",false);
                        phone.name = "";
                        if (phone.GetComponent<ApartmentInteractable>().popupText.GetComponent<Text>().text == "Call Pete")
                        {
                            phone.GetComponent<ApartmentInteractable>().destroyPopup();
                            phone.GetComponent<ApartmentInteractable>().popupText.GetComponent<Text>().text = "";
                        }
                        cutsceneID = 8;
                        print("2nd pete conversation done");
                        cancelInteraction();
                     }
                cancelInteraction();
                }
                }
            }
        else
        {
                    // Free control. The two line checks below also run here, and "Okay. Stay
                    // positive." waits phoneInterval instead of a fixed second.
                    if(Input.GetMouseButtonDown(0))
                    {
                        if (dMan.dText.text == "Bye!")
                        {
                            Door.SetActive(true);
                            timer = Time.time + 1f;
                            cutsceneID = 3;
                        }
                        if (dMan.dText.text == "Okay. Stay positive.")
                        {
                            timer = Time.time + phoneInterval;
                            cutsceneID = 5;
                        }

                        
                        Vector3 pos = Input.mousePosition;
                        // Gives ScreenToWorldPoint a distance of 10 from the camera, so the click
                        // becomes a world point.
                        pos.z = 10;
                        // While a dialogue is open, a left click advances it and closes it once
                        // the sentence is done, so it never sets a walk target.
                        if(!walking && dMan.dialogueActive && GameObject.FindGameObjectsWithTag("Button").Length == 0)
                        {
                            if (dMan.skipSentence() == false)
                            {
                            }
                            if (dMan.IsSentenceDone() &&  GameObject.FindGameObjectsWithTag("Button").Length == 0)
                            {
                                cancelInteraction();
                            }
                        }
                    else if(GameObject.FindGameObjectsWithTag("Button").Length == 0 && !drawer._IdleDown)
                        {
                            // Only clicks more than 2.9 units below the drawer count as floor
                            // clicks.
                            if(Camera.main.ScreenToWorldPoint(pos).y < drawer.transform.position.y-2.9)
                            {
                            // The target x is clamped to the floor range -5.59 to 11; a click at x
                            // = 14 walks to 11.
                            if(Camera.main.ScreenToWorldPoint(pos).x >= 11f)
                            {
                                Destination = new Vector3(11f, transform.position.y,transform.position.z); 
                            } else if(Camera.main.ScreenToWorldPoint(pos).x <= -5.59)
                            {
                                Destination = new Vector3(-5.59f, transform.position.y,transform.position.z); 
                            } else
                            {
                                Destination = new Vector3(Camera.main.ScreenToWorldPoint(pos).x, transform.position.y,transform.position.z); 
                            }
                            lookAtDestination();
                            resetEmotion();
                            anim.SetBool("Sitting", false);
                            // Walking away drops any pending interaction and clears emotion and
                            // sitting.
                            cancelInteraction();
                            }
                        }
                    }

            // Right clicks are read only in free control, never in the locked stages.
            if(Input.GetMouseButtonDown(1))
            {
                // A zero-direction raycast returns the collider lying under the cursor point.
                RaycastHit2D hit = Physics2D.Raycast(Camera.main.ScreenToWorldPoint(Input.mousePosition), Vector2.zero);

                if(hit.collider != null)
                {
                    if (GameObject.FindGameObjectsWithTag("Button").Length == 0)
                    {
                        // cancelInteraction has just cleared interactable, so the null guards
                        // below hold on entry. A branch that sets it blocks the later tag checks.
                        cancelInteraction();
                        if(hit.collider.name == "Answer Door")
                        {
                            interactable = hit.collider.GetComponent<ApartmentInteractable>();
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
                        else if(hit.collider.name == "Leave")
                        {
                            interactable = hit.collider.GetComponent<ApartmentInteractable>();
                            interacted = false;
                            // The exit uses its own object as speaker and walks to x = 11, the
                            // right end of the floor.
                            interactable.target1 = interactable.gameObject;
                            interactable.target2 = gameObject;
                            interactable.dialogueChoices = true;
                            interactable.done = false;
                            resetEmotion();
                            Destination = new Vector3(11f, 0,0);
                            lookAtDestination();
                        }
                        else if(hit.collider.name == "Answer Phone")
                        {
                            // The phone's collider only triggers the walk; the dialogue comes from
                            // the separate phone dialogue object, whose name checkIfWalking
                            // matches on arrival.
                            interactable = phoneDialogue1.GetComponent<ApartmentInteractable>();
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
                        else if(hit.collider.name == "Call Pete")
                        {
                            interactable = phoneDialogue2.GetComponent<ApartmentInteractable>();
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
                        else
                        {
                            // Drawer items speak at once without walking: their monologue goes
                            // straight to the dialogue manager, the drawer toggles and the method
                            // returns.
                            if(hit.collider.gameObject.tag == "ITEM IN DRAWER" && interactable == null)
                            {
                            interacted = false;
                            hit.collider.GetComponent<Interactable>().target1 = gameObject;
                            hit.collider.GetComponent<Interactable>().target2 = gameObject;
                            hit.collider.GetComponent<Interactable>().dialogueChoices = false;
                            dMan.SetDialogues(hit.collider.GetComponent<Interactable>().monologue, gameObject, gameObject, Door.GetComponent<ApartmentInteractable>());
                            // Set right away, so a pending interaction cannot fire this item a
                            // second time on arrival.
                            interacted = true;
                            drawer.CloseOrOpen();
                            return;
                            }
                            if(hit.collider.gameObject.tag=="ITEM" && interactable == null)
                            {
                                interactable = hit.collider.GetComponent<ApartmentInteractable>();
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
                            if(hit.collider.gameObject.tag=="EXAMINE" && interactable == null)
                            {
                                interactable = hit.collider.GetComponent<ApartmentInteractable>();
                                interacted = false;
                                // The window's dialogue speaks from the sitting-up dialogue object
                                // instead of the character.
                                if (hit.collider.name == "Window")
                                {
                                    interactable.target1 = sittingUpDialogue;
                                }
                                else
                                {
                                    interactable.target1 = gameObject;
                                }
                                interactable.target2 = gameObject;
                                interactable.dialogueChoices = false;
                                interactable.done = false;
                                Destination = interactable.targetPosition;
                                lookAtDestination();
                                resetEmotion();
                                anim.SetBool("Sitting", false);        
                            }
                            // NPCs speak as themselves and open a branching dialogue.
                            if(hit.collider.gameObject.tag=="NPC" && interactable == null)
                            {
                                interactable = hit.collider.GetComponent<ApartmentInteractable>();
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
    void resetEmotion()
    {
        Emotion = "Normal";
    }
    /// <summary>
    /// Faces right only when the target is strictly to the right; equal or smaller x faces left
    /// (direction 0).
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
