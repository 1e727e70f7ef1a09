/*
 * Drives the player clam through the scene as a per-frame state machine. It starts with a fade-in
 * that launches an opening dialogue, then free play where left clicks walk and right clicks pick
 * an object to inspect or talk to. Next comes a quiz with the security AI, whose progress is read
 * from the dialogue manager's current line, a death screen that restarts the quiz, and a walk-out
 * that loads the next level. Clicks set Destination and interactable; each frame movePlayer steps
 * toward Destination and checkIfWalking fires the pending interactable once the clam stands still
 * at its x. The flags startDiag, doneWithAI and youDied choose which branch of Update runs.
 */
using UnityEngine;


//state machine for clam makes clam's movement easier 
public class TrapRoomClam : MonoBehaviour
{

    /// <summary>
    /// Walking speed in world units per second; at 4 and a frame of about 0.0167 s the clam moves
    /// about 0.067 units per frame.
    /// </summary>
    public float speed = 4f;
    /// <summary>
    /// Walk target; only its x is followed, because movePlayer keeps the clam's own y and z.
    /// </summary>
    private Vector3 Destination;
    private Vector3 curPos;
    /// <summary>
    /// Position from the previous frame; checkIfWalking treats an unchanged position as standing
    /// still.
    /// </summary>
    private Vector3 lastPos;
    private bool walking;
    /// <summary>
    /// 1 means facing right, which layerMode shows by flipping the x scale negative; any other
    /// value leaves the sprite unflipped.
    /// </summary>
    private int direction = 1;
    /// <summary>
    /// Compared by exact string in Update; Normal clears the mood flags, each other value sets its
    /// own and clears the rest.
    /// </summary>
    public string Emotion = "Normal";
    private Animator anim;
    [HideInInspector]
    public TrapRoomInteractable interactable;
    /// <summary>
    /// True once the current interactable has been started, so checkIfWalking does not restart it
    /// on every still frame.
    /// </summary>
    public bool interacted;
    private TrapRoomManager dMan;
    private DrawerScript drawer;
    private Inventory inv;
    public GameObject temp;
    public AudioClip m;
    public AudioClip cm;
    private Alert alert;

    /// <summary>
    /// Raised each time a left click passes the CORRECT. line, then read on the CALCULATING. line
    /// to pick the AI's verdict node.
    /// </summary>
    public int correctAnswers;
    /// <summary>
    /// Set when the AI conversation has ended; switches Update to the walk-out branch and blocks
    /// floor clicks and right clicks.
    /// </summary>
    private bool doneWithAI;

    /// <summary>
    /// While true, Update only waits for the death animation to finish before restarting the quiz.
    /// </summary>
    private bool youDied;
    public GameObject AIGameObject;
    public GameObject YouDied;
    public GameObject end1;

    public Dialogue d1;

    public GameObject black;
    public float fadeSpeed = 0.5f;
    public string nextLevel;

    /// <summary>
    /// False during the opening fade; set once the opening dialogue has been launched, so that
    /// launch happens once.
    /// </summary>
    private bool startDiag;
    public GameObject startDialoge;
    

    void Awake()
    {
        Destination = transform.position;
        anim = GetComponent<Animator>();
        dMan = FindObjectOfType<TrapRoomManager>();
        drawer = FindObjectOfType<DrawerScript>();
        alert = FindObjectOfType<Alert>();
    }

    /// <summary>
    /// Runs one of four branches per frame, chosen in order: fade-in while startDiag is false,
    /// walk-out once doneWithAI is set, normal play while youDied is false, otherwise the death
    /// wait. Each acting branch refreshes the animator, moves before reading clicks, and checks for
    /// arrival last so arrival sees this frame's movement.
    /// </summary>
    void Update()
    {
        if (!startDiag)
        {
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
            // Talking mirrors the dialogue manager, so the clam's mouth animates whenever the
            // manager reports talking.
            anim.SetBool("Talking", dMan.talking);

            movePlayer();
            setDestination();
            checkIfWalking();
            
            layerMode();

            // The black overlay's alpha drops by fadeSpeed per second, so at 0.5 a fully opaque
            // overlay clears in two seconds; once it is zero or below, the else branch starts the
            // opening dialogue.
            if (black.GetComponent<UnityEngine.UI.Image>().color.a > 0)
            {
                black.GetComponent<UnityEngine.UI.Image>().color = new Color(0f, 0f, 0f, black.GetComponent<UnityEngine.UI.Image>().color.a - (fadeSpeed * Time.deltaTime));
            }
            else
            {
                // The opening object's monologue is shown on the spot, without walking, with the
                // clam as both speakers; setting startDiag afterward leaves this branch for good.
                interactable = startDialoge.GetComponent<TrapRoomInteractable>();
                interactable.target1 = this.gameObject;
                interactable.target2 = this.gameObject;
                interactable.dialogueChoices = true;
                interactable.done = false;
                direction = interactable.direction;
                layerMode();
                interactable.Interact(interactable.monologue);
                interacted = true;
                startDiag = true;
            }
        }else if (doneWithAI)
        {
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

            // The ending lines in setDestination send the clam toward x 23, so crossing 22.5 on
            // the way loads nextLevel.
            if (this.transform.position.x > 22.5f)
            {
                //load next scene
                FindObjectOfType<LevelManager>().LoadScene(nextLevel);
            }

        }
        else if (!youDied)
        {
            //basics of animation stuff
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

            // Walking past x 12.6 with nothing pending hands the clam to the security AI. It
            // becomes the interactable with choices on, the clam walks to its targetPosition, and
            // checkIfWalking starts node 0 of its dialogue on arrival.
            if (!doneWithAI && interactable == null)
            {
                if (this.transform.position.x > 12.6f)
                {
                    interactable = AIGameObject.GetComponent<TrapRoomInteractable>();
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
        }else
        {
            //restart the AI dialogue once the death animation has finished
            if (YouDied.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("YouDiedDone"))
            {
                // Once the death animator reaches its YouDiedDone state, the AI's dialogue
                // restarts at node 60 on the spot, and clearing youDied returns Update to the
                // normal-play branch.
                interactable = AIGameObject.GetComponent<TrapRoomInteractable>();
                interacted = false;
                interactable.target1 = interactable.gameObject;
                interactable.target2 = this.gameObject;
                interactable.dialogueChoices = true;
                interactable.done = false;
                interactable.StartDialogue(60);
                interacted = true;
                direction = interactable.direction;
                youDied = false;
            }
        }
    }

    /// <summary>
    /// Uses y as depth: z becomes y + 5 and scale becomes 1.5 - z / 12. So y = 1 gives z = 6 and
    /// scale 1.0, while y = -3 gives z = 2 and scale about 1.33, making the clam smaller higher up.
    /// Scale is rebuilt from z on every call, so the flip for direction 1 never stacks across
    /// frames.
    /// </summary>
    void layerMode()
    {
        //swapping order of images to create layer effect, also makes things generally smaller as they move back
        transform.position = new Vector3(transform.position.x, transform.position.y, transform.position.y + 5f);
        transform.localScale = new Vector3(((-transform.position.z / 12) + 1.5f), ((-transform.position.z / 12) + 1.5f), transform.localScale.z);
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
    /// Detects standing still by comparing positions across frames, and is where a pending
    /// interactable fires: only when still, not yet interacted, and exactly at the destination x.
    /// MoveTowards lands exactly on its target once within one step, so the exact x comparison does
    /// succeed on arrival.
    /// </summary>
    void checkIfWalking()
    {
        //makes sure the player looks in the right direction
        curPos = transform.position;
        if (curPos == lastPos)
        {
            walking = false; //NPC is not walking
            if(interactable != null && interacted == false)
            {
                if (Destination.x == transform.position.x)
                {
                    direction = interactable.direction;
                    // Objects with choices off show their monologue; objects with choices on start
                    // node 0 of their Dialogue.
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
        else
        {
            walking = true; //NPC is walking
        }
        // Stored last so the next frame compares against where the clam ended this frame.
        lastPos = curPos;
    }

    /// <summary>
    /// Moves only along x toward Destination, keeping the current y and z, so the clam walks a
    /// horizontal line whatever y the Destination holds.
    /// </summary>
    void movePlayer()
    {
        //move towards the destination
        float step = speed * Time.deltaTime;

        if (Destination != transform.position)
        {
            //walk until you got there
            transform.position = Vector3.MoveTowards(transform.position, new Vector3(Destination.x, transform.position.y, transform.position.z), step);
        }

    }

    /// <summary>
    /// Stops the manager's dialogue through the interactable, then clears it, which frees the clam
    /// for a new right click and for the AI trigger.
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
    /// Handles clicks. A left click while still, with dialogue showing and no choice buttons,
    /// advances the dialogue. Before advancing, it matches the manager's current line against fixed
    /// script lines to count answers, pick verdict nodes, show alerts, kill the clam or end the AI
    /// scene. A left click with no buttons and the drawer not down walks instead, and a right click
    /// picks a target by tag.
    /// </summary>
    void setDestination()
    {
        if (Input.GetMouseButtonDown(0))
        {
            Vector3 mouseRayPoint = Input.mousePosition;
            // A screen z of 10 makes ScreenToWorldPoint return a point 10 units in front of the
            // camera.
            mouseRayPoint.z = 10f;
            // A zero count of Button-tagged objects is used throughout as the sign that no choice
            // buttons are on screen.
            if (!walking && dMan.dialogueActive && GameObject.FindGameObjectsWithTag("Button").Length == 0)
            {
                //for finding correct answers that will change ai emotion

                if (dMan.dText.text == "CORRECT.")
                {
                    correctAnswers++;
                    print("CORRECT ANSWER! In total: " + correctAnswers);
                }
                
                if(dMan.dText.text == "JUST HOPE HE DOESN’T DO ANY CRIME ON HIS WAY OUT.")
                {
                    FindObjectOfType<LevelManager>().LoadScene(nextLevel);
                }

                //this is where ai emotions are change based on correct answers

                if(dMan.dText.text == "CALCULATING.")
                {
                    // Verdict node by score: 0 right goes to 74, 1 or 2 to 73, 3 to 72 and 4 to
                    // 71; any other count starts no node.
                    switch (correctAnswers)
                    {
                        case 0:
                            //very angry node
                            interactable.StartDialogue(74);
                            interacted = true;
                            break;
                        case 1:
                            //angry node
                            interactable.StartDialogue(73);
                            interacted = true;
                            break;
                        case 2:
                            //neutral node
                            interactable.StartDialogue(73);
                            interacted = true;
                            break;
                        case 3:
                            //happy node
                            interactable.StartDialogue(72);
                            interacted = true;
                            break;
                        case 4:
                            //very happy node
                            interactable.StartDialogue(71);
                            interacted = true;
                            break;
                    }
                }

                //This is where rewards/punishments are handled

                if (dMan.dText.text == "PLEASE COLLECT YOUR REWARD AND PROCEED TO THE NEXT QUESTION.")
                {
                    
                    alert.Text.text = "Bronze Dagger of Strength (1) ADDED TO INVENTORY";
                    alert.Play();

                    
                }
                
                if (dMan.dText.text == "ACCEPT YOUR PUNISHMENT AND PROCEED TO THE NEXT QUESTION.")
                {
                    

                    alert.Text.text = "SECURITY AI attacks BURGLAR CLAM for 12 DAMAGE.";
                    alert.Play();

                    
                }

                if (dMan.dText.text == "ACCEPT YOUR PUNISHMENT AND PROCEED TO THE NEXT QUESTION!")
                {
                    

                    alert.Text.text = "Self-Esteem (ALL) REMOVED FROM INVENTORY.";
                    alert.Play();


                }

                if (dMan.dText.text == "PLEASE COLLECT YOUR REWARD AND PROCEED TO THE NEXT QUESTION!")
                {
                   

                    alert.Text.text = "Getting the question right fills you with determination!";
                    alert.Play();

                }

                if (dMan.dText.text == "ACCEPT YOUR PUNISHMENT AND PROCEED TO THE NEXT QUESTION!!")
                {
                    alert.Text.text = "Your left arm is crippled.";
                    alert.Play();
                }

                if (dMan.dText.text == "PLEASE COLLECT YOUR REWARD AND PROCEED TO THE NEXT QUESTION!!")
                {
                    alert.Text.text = "Gained 25 Clam-Coins: Trade them in for Lootboxes!";
                    alert.Play();
                }

                if(dMan.dText.text == "ACCEPT YOUR PUNISHMENT AND PROCEED TO THE NEXT QUESTION!!!")
                {
                    //rip
                    youDied = true;
                    // The harshest punishment line kills the clam: youDied sends Update to its
                    // death branch, which waits for this animation to reach YouDiedDone.
                    YouDied.GetComponent<Animator>().Play("YouDiedAnimation");
                }

                if (dMan.dText.text == "AM BUSY. WITH SECURITY THINGS.")
                {
                    
                    alert.Text.text = "NEW PERK: PROFESSIONAL POTTER";
                    alert.Play();
                }

                

                // Any of these three closing lines ends the AI scene. The end1 object becomes the
                // interactable, the clam walks right toward x 23, and doneWithAI switches Update
                // to the walk-out branch.
                if(dMan.dText.text == "DON’T FORGET YOUR SNACKY BAY PRIME MAYONNAISE OFFICIAL EMPLOYMENT ID BADGE NEXT TIME."
                    || dMan.dText.text == "PLEASE ENTER, AND KEEP NOT PAYING ATTENTION TO YOUR GENERAL SURROUNDINGS."
                    || dMan.dText.text == "Well, that’s just lazy writing.")
                {
                    interactable = end1.GetComponent<TrapRoomInteractable>();
                    interacted = false;
                    interactable.target1 = interactable.gameObject;
                    interactable.target2 = this.gameObject;
                    interactable.dialogueChoices = true;
                    interactable.done = false;
                    Destination = new Vector3(23, Destination.y, Destination.z);
                    lookAtDestination();
                    resetEmotion();
                    anim.SetBool("Sitting", false);
                    doneWithAI = true;
                }
                
                if (dMan.dText.text == ".....")
                {
                    interactable = AIGameObject.GetComponent<TrapRoomInteractable>();
                    interacted = false;
                    interactable.target1 = interactable.gameObject;
                    interactable.target2 = this.gameObject;
                    interactable.dialogueChoices = true;
                    interactable.done = false;
                    // This line gives the AI the dialogue d1 and sends the clam to x 22, again
                    // marking the AI scene as done.
                    interactable.d = d1;
                    Destination = new Vector3(22, Destination.y, Destination.z);
                    lookAtDestination();
                    resetEmotion();
                    anim.SetBool("Sitting", false);
                    doneWithAI = true;
                }
                
                // skipSentence is called for its effect on the manager; its result changes nothing
                // here.
                if (!dMan.skipSentence())
                {
                    
                }

                // After advancing, the interaction is dropped when the sentence is finished or the
                // dialogue has closed and no choice is waiting, freeing the clam for the next
                // right click.
                if (dMan.IsSentenceDone()
                && GameObject.FindGameObjectsWithTag("Button").Length == 0)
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

                //ignores any mouse down stuff in the drawer
                if(Camera.main.ScreenToWorldPoint(mouseRayPoint).y < drawer.transform.position.y - 2.9 && !doneWithAI && startDiag)
                {
                    // Walk to the clicked world x, clamped so it is never left of -6.2. Clicks
                    // above drawer y - 2.9, clicks before the opening dialogue and clicks after
                    // the AI scene never reach this.
                    Destination = new Vector3(Camera.main.ScreenToWorldPoint(mouseRayPoint).x,
                transform.position.y, transform.position.z);
                    if(Destination.x < -6.2)
                    {
                        Destination = new Vector3(-6.2f, Destination.y, Destination.z);
                        
                    }
                    lookAtDestination();
                    resetEmotion();
                    anim.SetBool("Sitting", false);
                    // Walking away cancels any running dialogue or pending target.
                    cancelInteraction();
                }
                
            }
            
        }
        if (Input.GetMouseButtonDown(1) && interactable == null && !doneWithAI)
        {
            // A ray with zero direction only tests the point itself, so this finds the collider
            // under the cursor.
            RaycastHit2D hit = Physics2D.Raycast(Camera.main.ScreenToWorldPoint(Input.mousePosition), Vector2.zero);
            if (hit.collider != null && GameObject.FindGameObjectsWithTag("Button").Length == 0)
            {
                //right click on interactable
                cancelInteraction();
                if (hit.collider.gameObject.tag == "ITEM IN DRAWER" && interactable == null)
                {

                    // A drawer item is spoken about at once, with no walk. temp's interactable
                    // shows the clicked object's monologue, the drawer is toggled, and the name
                    // popup is removed.
                    interactable = temp.GetComponent<TrapRoomInteractable>();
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

                    // Items and examine targets are walked to first; with choices off,
                    // checkIfWalking shows their monologue on arrival.
                    interactable = hit.collider.GetComponent<TrapRoomInteractable>();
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

                    interactable = hit.collider.GetComponent<TrapRoomInteractable>();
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
                    // NPCs speak as target1 with choices on, so arrival starts their dialogue at
                    // node 0.
                    interactable = hit.collider.GetComponent<TrapRoomInteractable>();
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
        //makes ramen look in the sdirection of the destination
        if (Destination.x > transform.position.x)
        {
            direction = 1;
        }
        else
        {
            // An equal x counts as left, so direction becomes 0.
            direction = 0;
        }
    }

}
