/*
 * Drives the player-controlled clam in the night alley scene. Clicks set a horizontal walk target,
 * and each frame the character moves along x; its y, z depth and scale are then derived from that
 * x, so it follows the sloped ground and shrinks further up. Right-clicking a tagged collider
 * locks the clam onto that object's NightAlleyInteractable and walks it to the object's
 * targetPosition, and checkIfWalking starts the monologue or branching dialogue once the clam has
 * stopped there. The locked interactable is the central shared state: many branches test it for
 * null, and cancelInteraction clears it. A few saved clamX values choose the spawn spot, and
 * holding the first three requiredItems queues the interaction on the fourth.
 */
using UnityEngine;

public class NightAlleyClam : MonoBehaviour
{

    /// <summary>
    /// World-space walk target. movePlayer uses only its x, and checkIfWalking compares that x with
    /// the TextPoint child to decide the clam has arrived.
    /// </summary>
    Vector3 Destination;
    public float speed = 4f;
    /// <summary>
    /// Position now and at the previous checkIfWalking call; identical values mean the clam did not
    /// move during the frame, which is how stopping is detected.
    /// </summary>
    Vector3 curPos, lastPos;
    /// <summary>
    /// Set by checkIfWalking. setDestination only advances dialogue while this is false.
    /// </summary>
    bool walking;
    [HideInInspector]
    public int direction = 1;//0 left, 1 right

    Animator anim;

    /// <summary>
    /// Interactable the clam is locked onto, or null when free. Setting it makes checkIfWalking
    /// start an interaction on arrival, and several branches run only while it is null.
    /// </summary>
    [HideInInspector]
    public NightAlleyInteractable interactable;
    /// <summary>
    /// True once the locked interactable has been started, so arrival triggers it just once; each
    /// new lock resets it to false.
    /// </summary>
    public bool interacted;

    NightAlleyManager dMan;
    DrawerScript drawer;
    Inventory inv;

    //NIGHT ALLEY
    bool walkAway, done;
    /// <summary>
    /// Inventory entry granted when the floor plan dialogue line is clicked past; owning it removes
    /// the desk.
    /// </summary>
    public GameObject floorPlanItem;
    /// <summary>
    /// Its NightAlleyInteractable is auto-targeted when the scene is entered with clamX at 12.4.
    /// </summary>
    public GameObject floorPlanDial;

    public GameObject desk;

    Alert alert;

    /// <summary>
    /// Indexed 0 to 3 in Update, so it needs at least four entries. Element 2 ends the clamX 12.4
    /// auto-targeting, and owning elements 0 to 2 queues the interaction on element 3.
    /// </summary>
    public GameObject[] requiredItems;


    /// <summary>
    /// Mood name mirrored into the ClamAngry, ClamSad and ClamSchocked bools each frame. Values
    /// other than Normal, Angry, Sad and Shocked leave those bools as they were.
    /// </summary>
    public string Emotion = "Normal";
    void Awake()
    {
        // Relies on an Inventory already present in the scene when Awake runs, since the search
        // goes through FindObjectOfType.
        if(doYouHaveItem(floorPlanItem))
        {
            Destroy(desk);
        }

        // A stored 0 keeps the position placed in the scene. PlayerPrefs.GetFloat also returns 0
        // when the key was never saved. Only the exact values -5, 12.4 and 12.41 are acted on, and
        // any other nonzero value is ignored.
        if (PlayerPrefs.GetFloat("clamX") != 0)
        {
            if (PlayerPrefs.GetFloat("clamX") == -5)
            {
                transform.position = new Vector3(PlayerPrefs.GetFloat("clamX"), transform.position.y, transform.position.z);
            }
            if (PlayerPrefs.GetFloat("clamX") == 12.4f)
            {
                transform.position = new Vector3(PlayerPrefs.GetFloat("clamX"),transform.position.y, transform.position.z);

                interactable = floorPlanDial.GetComponent<NightAlleyInteractable>();
                interactable.target1 = gameObject;
                interactable.target2 = gameObject;
                interactable.dialogueChoices = false;
                interactable.done = false;
                Destination = interactable.targetPosition;
                lookAtDestination();
                resetEmotion();
            }
            if (PlayerPrefs.GetFloat("clamX") == 12.41f)
            {
                transform.position = new Vector3(PlayerPrefs.GetFloat("clamX"), transform.position.y, transform.position.z);
            }
        }
       

        //asign destination as start position and save current positions of the player to see if stopped
        Destination = transform.position;
        anim = GetComponent<Animator>();
        // These lookups run after the clamX block, so nothing in that block may use dMan, drawer,
        // alert or inv. The calls it makes touch only this object's fields.
        dMan = FindObjectOfType<NightAlleyManager>();
        drawer = FindObjectOfType<DrawerScript>();
        alert = FindObjectOfType<Alert>();
        inv = FindObjectOfType<Inventory>();
    }
    // Update is called once per frame
    void Update()
    {
       

       
        //reset animations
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

        // Walking holds the value checkIfWalking computed on the previous frame, because
        // checkIfWalking runs later in this Update.
        anim.SetBool("Walking", walking);
        anim.SetBool("Talking", dMan.talking);
        // Order matters. movePlayer moves x, setDestination reacts to clicks, and checkIfWalking
        // compares against last frame's position. Only then do layerMode and walkUpAndDown derive
        // z, scale and y from x, so a standing clam gets identical positions on consecutive
        // frames.
        movePlayer();
        setDestination();
        checkIfWalking();
        layerMode();
        walkUpAndDown();


        // While the clamX 12.4 entry is in effect and element 2 is not yet owned, the clam is
        // pulled back onto the floorPlanDial interaction whenever it is free.
        if (PlayerPrefs.GetFloat("clamX") == 12.4f && !doYouHaveItem(requiredItems[2]))
        {
            if(interactable == null)
            {
                interactable = floorPlanDial.GetComponent<NightAlleyInteractable>();
                interactable.target1 = gameObject;
                interactable.target2 = gameObject;
                interactable.dialogueChoices = false;
                interactable.done = false;
                Destination = interactable.targetPosition;
                lookAtDestination();
                resetEmotion();
            }
        }
        // This runs on every frame where all three items are held and nothing is locked. After
        // each cancelled interaction the clam is therefore locked onto requiredItems[3] again, and
        // the achievement call repeats.
        if (doYouHaveItem(requiredItems[0]) && doYouHaveItem(requiredItems[1]) && doYouHaveItem(requiredItems[2]) && !interactable)
        {
            interactable = requiredItems[3].GetComponent<NightAlleyInteractable>();
            interacted = false;
            interactable.target1 = gameObject;
            interactable.target2 = gameObject;
            interactable.dialogueChoices = false;
            interactable.done = false;
            dMan.NPCPitch = 1f;
            Destination = interactable.targetPosition;
            lookAtDestination();

            // The SteamScript component is optional; the unlock only runs when one exists in the
            // scene.
            if(FindObjectOfType<SteamScript>() != null)
            {
                FindObjectOfType<SteamScript>().UnlockSteamAchievement("medal_05");
            }
        }




    }

    /// <summary>
    /// Derives y from x. Strictly between x -6.1 and 1.5, the clam follows a slope that falls 0.5
    /// in y per 1.5 in x; for example, x = -3.1 gives -1.43 - 3/1.5*0.5 = -2.43, and x near 1.5
    /// gives about -3.96. Outside that band, including exactly -6.1 where setDestination clamps, y
    /// is -4 and z is 1, which matches layerMode's y + 5.
    /// </summary>
    void walkUpAndDown()
    {
        if (transform.position.x > -6.1 && transform.position.x < 1.5)
        {
            transform.position = new Vector3(transform.position.x, -1.43f - (transform.position.x + 6.1f) / (1.5f) * 0.5f, transform.position.z);
        }
        else
        {
            transform.position = new Vector3(transform.position.x, -4f, 1f);
        }
    }

    //move order in layer so the player and npc can overlap the pc
    void layerMode()
    {

        // Depth follows height with z = y + 5, and scale = 1.7 - z/8. At y = -4 that gives z = 1
        // and scale 1.575; at y = -1.43 it gives z = 3.57 and scale about 1.25, so the clam is
        // drawn smaller higher up.
        transform.position = new Vector3(transform.position.x, transform.position.y, transform.position.y + 5);
        transform.localScale = new Vector3(-transform.position.z / 8 + 1.7f, -transform.position.z / 8 + 1.7f, transform.localScale.z);

        // Facing is stored in the sign of the x scale. The line above rebuilds the scale from a
        // positive value across the z range walkUpAndDown produces, and it is negated for
        // direction 1.
        if (direction == 1)
            transform.localScale = new Vector3(-transform.localScale.x, transform.localScale.y, transform.localScale.z);
        else
            transform.localScale = new Vector3(transform.localScale.x, transform.localScale.y, transform.localScale.z);
    }
    /// <summary>
    /// Detects stopping by comparing the position with the one recorded last frame. On the first
    /// still frame after reaching a locked, not yet started interactable, it starts that
    /// interactable.
    /// </summary>
    void checkIfWalking()
    {
        curPos = transform.position;
        if (curPos == lastPos)
        {
            walking = false;
            if (interactable != null && !interacted)
            {
            
                // Arrival needs Destination.x to equal the TextPoint child's x exactly.
                // GetComponentInChildren also checks this object itself, and without any TextPoint
                // the access throws.
                if (Destination.x == GetComponentInChildren<TextPoint>().transform.position.x)
                {
                    // Facing on arrival comes from the interactable, not from the walk direction.
                    direction = interactable.direction;

                    // An interactable named exactly Go to Cafe acts as an exit: clamX is saved as
                    // 3.6 and Night Cafe is loaded instead of any dialogue.
                    if(interactable.name == "Go to Cafe")
                    {
                        PlayerPrefs.SetFloat("clamX", 3.6f);
                        FindObjectOfType<LevelManager>().LoadScene("Night Cafe");
                    }
                    else 
                    if (!interactable.dialogueChoices)
                    {
                        // Items and examine points, with dialogueChoices false, play their flat
                        // monologue; NPCs start node 0 of their dialogue graph.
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
            walking = true;

        // Recorded after the check so the next frame compares against this frame's position.
        lastPos = curPos;

    }
    /// <summary>
    /// Moves only x toward Destination, by at most speed * deltaTime per frame. At speed 4 and 60
    /// frames per second that is about 0.067 units, and MoveTowards stops exactly on the target; y
    /// and z are left to layerMode and walkUpAndDown.
    /// </summary>
    void movePlayer()
    {
        float step = speed * Time.deltaTime; // calculate distance to move

        //move on x axis
        if (Destination.x != transform.position.x)
        {
            transform.position = Vector3.MoveTowards(transform.position, new Vector3(Destination.x, transform.position.y, transform.position.z), step);
        }
    }
    /// <summary>
    /// Ends the manager's dialogue through the interactable and drops the lock. This lets the
    /// Update and right-click branches that require a null interactable run again.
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
    /// Linear search of the Inventory list by object reference, not by name; an empty list returns
    /// false.
    /// </summary>
    private bool doYouHaveItem(GameObject item)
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
    /// <summary>
    /// Adds the item to both the inventory list and the drawer and shows the alert. It returns
    /// early without doing either if the same reference is already held, so clicking past the same
    /// line again never duplicates it.
    /// </summary>
    private void GetItem(GameObject item)
    {
        for (int i = 0; i < FindObjectOfType<Inventory>().Items.Count; i++)
        {
            if (FindObjectOfType<Inventory>().Items[i] == item)
            {
                return;
            }
        }
        FindObjectOfType<Inventory>().Items.Add(item);
        FindObjectOfType<DrawerScript>().AddItem(item, true);

        alert.Text.text = "" + item.name + " added to inventory.";
        alert.Play();
    }
    /// <summary>
    /// A left click either advances active dialogue or, when there is none, picks a new walk
    /// target. A right click while the clam is free examines the clicked object.
    /// </summary>
    void setDestination()
    {
        //Go left or Right
        if (Input.GetMouseButtonDown(0))
        {
        
            Vector3 mouse = Input.mousePosition;
            // Gives ScreenToWorldPoint a depth in front of the camera; without it the point would
            // sit on the camera plane.
            mouse.z = 10;
            //dont go anywhere when a button is activated or you are walking and dialogue is going on
            if (!walking && dMan.dialogueActive && GameObject.FindGameObjectsWithTag("Button").Length == 0)
            {

                // Specific dialogue lines act as triggers when clicked past: two of them load
                // scenes, and the floor plan line grants floorPlanItem and removes the desk.
                if (dMan.dText.text == "Time for a break-in.")
                {
                    FindObjectOfType<LevelManager>().LoadScene("BreakInCutscene1");
                }
                if (dMan.dText.text == "Not exactly sure what I was looking for, but whatever it was, I think I found it!")
                {
                    FindObjectOfType<LevelManager>().LoadScene("LockPuzzle");

                }
                if (dMan.dText.text == "The floor plans to the entire SNACKY BAY PRIME MAYONNAISE Office Building(tm)!")
                {
                    GetItem(floorPlanItem);

                    Destroy(desk);
                }
                      
                        
                if (dMan.skipSentence())
                {
                }

                //stop talking when the dialogue text is finished writing out
                if (dMan.IsSentenceDone() && GameObject.FindGameObjectsWithTag("Button").Length == 0)
                {
                    cancelInteraction();

                }

                //dialogue is no longer active
                if (!dMan.dialogueActive && GameObject.FindGameObjectsWithTag("Button").Length == 0)
                {
                    cancelInteraction();
                }


            }

            // stop taking commands when scrolling through a drawer
            else if (GameObject.FindGameObjectsWithTag("Button").Length == 0 && !drawer._IdleDown)
            {           

                //dont move when hitting the drawer area
                if (Camera.main.ScreenToWorldPoint(mouse).y < drawer.transform.position.y - 2.9)
                {
                    //lets player go to an area where the popups can generate on top, but cannot pop up anything
                    if(Camera.main.ScreenToWorldPoint(mouse).x >= 13)
                    {
                        // Only clicks more than 2.9 below the drawer's y move the clam, and the
                        // target x is clamped to -6.1 through 13. For example, a click at world x
                        // 20 sends it to 13, and one at -8 sends it to -6.1.
                        Destination = new Vector3(13, transform.position.y, transform.position.z);
                    }
                    else if (Camera.main.ScreenToWorldPoint(mouse).x <= -6.1)
                    {
                        Destination = new Vector3(-6.1f, transform.position.y, transform.position.z);
                    }
                    else
                    {
                        Destination = new Vector3(Camera.main.ScreenToWorldPoint(mouse).x, transform.position.y, transform.position.z);
                    }

                    lookAtDestination();
                    resetEmotion();
                    anim.SetBool("Sitting", false);

                    //cancel dialogue
                    cancelInteraction();


                }


            }

        

        }

        //Look closer
        if (Input.GetMouseButtonDown(1) && interactable == null)
        {
            //surce: https://docs.unity3d.com/ScriptReference/Physics2D.Raycast.html
            RaycastHit2D hit = Physics2D.Raycast(Camera.main.ScreenToWorldPoint(Input.mousePosition), Vector2.zero);
            // A raycast with a zero direction only tests the point under the cursor. Hits are
            // ignored while dialogue choice buttons are active.
            if (hit.collider != null && GameObject.FindGameObjectsWithTag("Button").Length == 0)
            {
                //cancel dialogue box
                cancelInteraction();

                //player stops where they are
                Destination = transform.position;
               
                // The method is only entered with no lock, and cancelInteraction above keeps it
                // that way, so the interactable == null tests in these branches always pass here.
                if (hit.collider.gameObject.tag == "ITEM IN DRAWER" && interactable == null)
                {
                    //cancel lock on to started interaction
                    interactable = GetComponent<NightAlleyInteractable>();
                    // A drawer item is described through the clam's own NightAlleyInteractable,
                    // which must exist on this object. The clicked object supplies only its
                    // monologue through an Interactable component, and the text plays at once
                    // without walking.
                    interacted = false;
                    interactable.target1 = gameObject;
                    interactable.target2 = gameObject;
                    interactable.dialogueChoices = false;
                    interactable.done = false;

                    //play dialog for what is clicked
                    interactable.Interact(hit.collider.GetComponent<Interactable>().monologue);
                    interacted = true;

                    //opens drawer
                    drawer.CloseOrOpen();

                    interactable.destroyPopup();
                }
                else if (hit.collider.gameObject.tag == "ITEM" && interactable == null)
                {
                    //lock on to clicked interaction
                    interactable = hit.collider.GetComponent<NightAlleyInteractable>();
                    //cancel lock on to started interaction
                    interacted = false;
                    // Items and examine points use the clam as both speakers with a flat
                    // monologue; the clam walks to targetPosition, and checkIfWalking starts the
                    // monologue on arrival.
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
                    //lock on to clicked interaction
                    interactable = hit.collider.GetComponent<NightAlleyInteractable>();
                    //cancel lock on to started interaction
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
                    //lock on to clicked interaction
                    interactable = hit.collider.GetComponent<NightAlleyInteractable>();
                    //cancel lock on to started interaction
                    interacted = false;
                    // For NPCs the NPC is the first speaker and the clam the second, and
                    // dialogueChoices makes arrival start dialogue node 0 instead of the
                    // monologue.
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
    void resetEmotion()
    {
        Emotion = "Normal";
    }
    /// <summary>
    /// Faces right only when the target is strictly to the right; an equal x counts as left.
    /// </summary>
    void lookAtDestination()
    { 
        if (Destination.x > transform.position.x)
        {
            direction = 1;
        }
        else direction = 0;
    }

}
