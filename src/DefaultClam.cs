/*
 * Moves the player character along x toward clicks and sets its Animator flags. Left clicks either
 * advance the DefaultManager's sentence or set a clamped walk target; right clicks raycast under
 * the cursor and pick a DefaultInteractable by tag. Each frame Update animates, moves, reads
 * input, then checkIfWalking starts the stored interaction once the character stops at the target
 * x, and layerMode derives depth and size from height. interacted keeps one arrival from starting
 * the interaction again every frame.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class DefaultClam : MonoBehaviour
{
    /// <summary>
    /// Only x is followed; movePlayer keeps the current y and z.
    /// </summary>
    private Vector3 Destination;
    private Vector3 curPos;
    /// <summary>
    /// Position from the previous frame, compared to detect standing still.
    /// </summary>
    private Vector3 lastPos;
    public float speed = 4f;
    private bool walking;
    private Animator anim;
    [HideInInspector]
    public DefaultInteractable interactable;
    public bool interacted;
    /// <summary>
    /// 1 when the target lies to the right, else 0; layerMode flips the sprite for 1.
    /// </summary>
    private int direction;
    /// <summary>
    /// Mood name mapped onto the Clam* Animator flags in Update; resetEmotion sets it back to
    /// "Normal".
    /// </summary>
    public string Emotion = "Normal";
    DefaultManager dMan;
    DrawerScript drawer;
    Inventory inv;
    private void Awake()
    {

        MusicManager mm = FindObjectOfType<MusicManager>();
        // Awake needs a MusicManager, DrawerScript and Inventory in the scene.
        mm.GetComponent<AudioSource>().Stop();

       

        // Starting at the current position leaves movePlayer idle until a click sets a target.
        Destination = transform.position;
        anim = GetComponent<Animator>();
        dMan = FindObjectOfType<DefaultManager>();
        drawer = FindObjectOfType<DrawerScript>();
        inv = FindObjectOfType<Inventory>();


        // Refills the drawer from every item in the Inventory list.
        for (int i = 0; i < inv.Items.Count; i++)
        {
            drawer.AddItem(inv.Items[i], true);
        }
    }

    private void Update()
    {
        //Play animations
        if (Emotion == "Normal")
        {
            // An Emotion other than these four names leaves the mood flags unchanged.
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

        // Movement runs before checkIfWalking compares positions, so a frame that moved the
        // character counts as walking.
        movePlayer();
        setDestination();
        checkIfWalking();
        layerMode();
    }

    private void layerMode()
    {
        // Depth follows height: z = y + 5, and scale = 1.8 - z / 12. Example: y = -3 gives z = 2
        // and scale about 1.63; lower on screen means larger.
        transform.position = new Vector3(transform.position.x, transform.position.y, transform.position.y + 5);
        transform.localScale = new Vector3(-transform.position.z / 12 + 1.8f, -transform.position.z / 12 + 1.8f, transform.localScale.z);

        if(direction == 1)
        {
            // Facing right is drawn by negating x scale.
            transform.localScale = new Vector3(-transform.localScale.x, transform.localScale.y, transform.localScale.z);
        }
        else
        {
            transform.localScale = new Vector3(transform.localScale.x, transform.localScale.y, transform.localScale.z);

        }
    }

    /// <summary>
    /// Standing still with an unused interactable at the target x starts it: facing comes from the
    /// interactable, then its monologue or dialogue node 0 begins, and interacted blocks a repeat
    /// next frame.
    /// </summary>
    private void checkIfWalking()
    {
        curPos = transform.position;
        if (curPos == lastPos)
        {
            walking = false;
            if (interactable != null)
            {
                if (!interacted)
                {
                    // Exact equality holds because MoveTowards returns the target once the
                    // remaining distance is within one step.
                    if (Destination.x == transform.position.x)
                    {
                        print(interactable.name);

                        direction = interactable.direction;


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
            

        }
        else
        {
            walking = true;
        }

        lastPos = curPos;



    }

    

    private void movePlayer()
    {
        // Example: speed 4 at 60 frames per second moves about 0.067 units per frame; MoveTowards
        // never overshoots.
        float step = speed * Time.deltaTime;

        if (Destination != transform.position)
        {
            transform.position = Vector3.MoveTowards(transform.position, new Vector3(Destination.x, transform.position.y, transform.position.z), step);
        }

    }

    /// <summary>
    /// Ends the manager's dialogue through the interactable and forgets it, so a later arrival
    /// cannot trigger it.
    /// </summary>
    private void cancelInteraction()
    {
        if(interactable != null)
        {
            interactable.cancelDia();
            interactable = null;
        }
    }
    private void setDestination()
    {
        if (Input.GetMouseButtonDown(0))
        {
            

            Vector3 mousePos = Input.mousePosition;
            mousePos.z = 10;
            // While standing in an active dialogue with no choice buttons, a left click skips
            // through the sentence and ends the interaction if the sentence is then complete; it
            // does not move the character.
            if (walking == false && dMan.dialogueActive && GameObject.FindGameObjectsWithTag("Button").Length == 0)
            {

                dMan.skipSentence();

                if (dMan.IsSentenceDone() && GameObject.FindGameObjectsWithTag("Button").Length == 0)
                {
                    cancelInteraction();
                }
                
            }
            else if (GameObject.FindGameObjectsWithTag("Button").Length == 0 && !drawer._IdleDown)
            {
                // Only clicks more than 2.9 units below the drawer count; x is clamped to
                // -5.59..11, so a click at x = 14 walks to 11.
                if (Camera.main.ScreenToWorldPoint(mousePos).y < drawer.transform.position.y - 2.9)//Stops the Clam from going beneath the Drawer
                {
                    //Also places upper and lower bounds
                    if (Camera.main.ScreenToWorldPoint(mousePos).x >= 11)
                    {
                        Destination = new Vector3(11, transform.position.y, transform.position.z);
                    }
                    else if (Camera.main.ScreenToWorldPoint(mousePos).x <= -5.59)
                    {
                        Destination = new Vector3(-5.59f, transform.position.y, transform.position.z);
                    }
                    else
                    {
                        Destination = new Vector3(Camera.main.ScreenToWorldPoint(mousePos).x, transform.position.y, transform.position.z);
                    }
                        

                    lookAtDestination();
                    resetEmotion();
                    anim.SetBool("Sitting", false);
                    // Walking off drops any pending or running interaction.
                    cancelInteraction();
                }
            }




        }
        if (Input.GetMouseButtonDown(1))
        {
            // A zero-direction ray tests only the point under the cursor.
            RaycastHit2D hit = Physics2D.Raycast(Camera.main.ScreenToWorldPoint(Input.mousePosition), Vector2.zero);

            
            if (hit.collider != null && GameObject.FindGameObjectsWithTag("Button").Length == 0)
            {
                // Any current interactable is cleared first, so the tag branches below find it
                // null.
                cancelInteraction();
                if (hit.collider.gameObject.tag == "ITEM IN DRAWER" && interactable == null)
                {

                    // Drawer items are voiced at once with no walk: the player's own
                    // DefaultInteractable speaks the clicked Interactable's monologue, the drawer
                    // toggles and the label goes; interacted keeps arrival checks from repeating
                    // it.
                    interactable = this.GetComponent<DefaultInteractable>();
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
                    // Items and examined objects speak their monologue once the player reaches
                    // targetPosition; both targets are the player.
                    interactable = hit.collider.GetComponent<DefaultInteractable>();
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
                    interactable = hit.collider.GetComponent<DefaultInteractable>();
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
                else if (hit.collider.gameObject.tag == "NPC" && interactable == null)
                {
                    // NPCs pass themselves as target1 and set dialogueChoices, so arrival calls
                    // StartDialogue(0) instead of a monologue.
                    interactable = hit.collider.GetComponent<DefaultInteractable>();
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

    private void resetEmotion()
    {
        Emotion = "Normal";
    }

    private void lookAtDestination()
    {
        // Equal x counts as facing left.
        if(Destination.x > transform.position.x)
        {
            direction = 1;
        }
        else
        {
            direction = 0;
        }
    }
}
