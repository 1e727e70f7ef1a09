/*
 * Moves the hallway player character and starts its interactions. A left click below the drawer
 * sets a horizontal destination. A right click on a tagged collider picks a
 * bossesHallwayInteractable and walks toward its targetPosition. Each frame the position is
 * compared with the previous one to tell walking from standing. Once standing at the target x with
 * an interactable pending, it either loads a scene, plays a monologue or starts branching
 * dialogue, and the interacted flag blocks repeats. The first Update plays the entrance monologue
 * with Boss and this object as speakers.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class bossesHallway : MonoBehaviour
{
    /// <summary>
    /// Only the x of this target is used by movePlayer, so y and z stay wherever layerMode put
    /// them.
    /// </summary>
    Vector3 Destination;
    /// <summary>
    /// curPos and lastPos are sampled once per frame in checkIfWalking, and exact equality between
    /// them means no movement happened this frame.
    /// </summary>
    Vector3 curPos;
    Vector3 lastPos;
    bool walking;
    Animator anim;

    public float speed = 4;

    [HideInInspector]
    public bossesHallwayInteractable interactable;
    public bool interacted;

    /// <summary>
    /// 1 mirrors the sprite's x scale in layerMode, and any other value leaves it unmirrored.
    /// </summary>
    int direction = 1;
    bossesHallwayManager dMan;
    DrawerScript drawer;

    public GameObject Boss;
    public GameObject EntranceDialogue;

    public int cutsceneID;

    /// <summary>
    /// Set once the entrance dialogue has been started, so it plays only on the first Update.
    /// </summary>
    bool entranced = false;

    void Awake()
    {
        // Starting at the current position keeps the character still until the first click.
        Destination = transform.position;

        anim = GetComponent<Animator>();

        // Update and setDestination use dMan and drawer without null checks, so both objects must
        // exist in the scene.
        dMan = FindObjectOfType<bossesHallwayManager>();
        drawer = FindObjectOfType<DrawerScript>();
    }

    // Update is called once per frame
    void Update()
    {
        anim.SetBool("Walking", walking);
        anim.SetBool("Talking", dMan.talking);

        // movePlayer runs before checkIfWalking, so a frame that moved is reported as walking in
        // that same frame.
        movePlayer();
        setDestination();
        checkIfWalking();

        layerMode();

        if(!entranced)
        {
            interactable = EntranceDialogue.GetComponent<bossesHallwayInteractable>();

            interactable.target1 = Boss;
            interactable.target2 = gameObject;

            interactable.dialogueChoices = false;
            interactable.done = false;

            direction = interactable.direction;

            // Called again after direction is taken from the entrance interactable so the new
            // facing is applied before the monologue starts.
            layerMode();

            interactable.Interact(interactable.monologue);

            entranced = true;
        }
    }

   void layerMode()
   {
        // Depth follows vertical position, with z = y + 5. The scale then shrinks as z grows: y =
        // -3 gives z = 2 and scale about 1.93, while y = 1 gives z = 6 and scale 1.6, so lower
        // characters appear larger.
        transform.position = new Vector3(transform.position.x, transform.position.y, transform.position.y+ 5);
        transform.localScale = new Vector3(-transform.position.z / 12 + 2.1f, -transform.position.z / 12 + 2.1f, transform.localScale.z);
        
        
        if (direction == 1) { 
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

        // Stopped means the position is exactly unchanged since the previous frame.
        if(curPos == lastPos)
        {
            walking = false;
            
            if (interactable != null && !interacted)
            {
                // Vector3.MoveTowards lands exactly on its target when within one step, so exact x
                // equality holds once the walk has finished.
                if (Destination.x == transform.position.x)
                {
                    direction = interactable.direction;

                    // This interactable loads the office scene through LevelManager instead of
                    // speaking, and interacted is left unset.
                    if(interactable.name == "Go to Bosses Office")
                    {
                        FindObjectOfType<LevelManager>().LoadScene("Bosses Office");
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

        lastPos = curPos;
    }

    void movePlayer()
    {
        

        // Frame-rate independent step: at speed 4 and 60 fps it is about 0.067 units per frame.
        float step = speed * Time.deltaTime;

        if (Destination != transform.position) 
        {
            transform.position = Vector3.MoveTowards(transform.position, new Vector3(Destination.x, transform.position.y, transform.position.z), step);
        }
    }

    void cancelInteraction()
    {
        // Ends the active dialogue through the interactable and clears it, which lets right-clicks
        // pick a new target again.
        if (interactable!=null)
        {
            interactable.cancelDia();
            interactable = null;
        }
    }

    void setDestination(){

        if (Input.GetMouseButtonDown(0))
        {
            Vector3 rayOrigin = Input.mousePosition;
            // A z of 10 gives ScreenToWorldPoint a depth in front of the camera.
            rayOrigin.z = 10;

            // While standing in an interaction with no choice buttons on screen, a left click
            // advances the dialogue instead of moving.
            if(walking == false && interactable!= null && GameObject.FindGameObjectsWithTag("Button").Length<1)
            {
                if(dMan.dText.text == "He's a wrecking machine.")
                {
                    PlayerPrefs.SetInt("InteractedWithBobby", 10);
                }

                if (!dMan.skipSentence())
                {
                }

                // The interaction is cancelled once the current sentence has finished or the
                // manager reports no active dialogue.
                if (dMan.IsSentenceDone() && GameObject.FindGameObjectsWithTag("Button").Length < 1)
                {
                    cancelInteraction();
                }

                if (!dMan.dialogueActive && GameObject.FindGameObjectsWithTag("Button").Length < 1)
                {
                    cancelInteraction();
                }
            }
            else if (GameObject.FindGameObjectsWithTag("Button").Length < 1)
            {
                // Only clicks more than 2.9 units below the drawer's y set a destination.
                if (Camera.main.ScreenToWorldPoint(rayOrigin).y < drawer.transform.position.y - 2.9)
                {
                    Destination = new Vector3(Camera.main.ScreenToWorldPoint(rayOrigin).x, transform.position.y, transform.position.z);

                    lookAtDestination();

                    cancelInteraction();
                }
            }
        }

        if(Input.GetMouseButtonDown(1) && interactable == null)
        {
            // A zero-direction ray only reports a collider lying under the cursor point.
            RaycastHit2D hit = Physics2D.Raycast(Camera.main.ScreenToWorldPoint(Input.mousePosition), Vector2.zero);

            if (hit.collider != null && GameObject.FindGameObjectsWithTag("Button").Length < 1)
            {
                cancelInteraction();

                // Drawer items are spoken through the entrance interactable straight away, with no
                // walk, and the drawer is then toggled.
                if (hit.collider.gameObject.tag == "ITEM IN DRAWER" && interactable == null)
                {
                    interactable = EntranceDialogue.GetComponent<bossesHallwayInteractable>();
                    interacted = false;

                    interactable.target1 = Boss;
                    interactable.target2 = gameObject;

                    interactable.dialogueChoices = false;
                    interactable.done = false;

                    interactable.Interact(hit.collider.GetComponent<Interactable>().monologue);
                    interacted = true;

                    drawer.CloseOrOpen();
                }
                else if (hit.collider.gameObject.tag == "ITEM" && interactable == null)
                {
                    // ITEM and EXAMINE targets are prepared the same way, and their monologue
                    // starts on arrival via checkIfWalking.
                    interactable = hit.collider.GetComponent<bossesHallwayInteractable>();
                    interacted = false;

                    interactable.target1 = Boss;
                    interactable.target2 = gameObject;

                    interactable.dialogueChoices = false;
                    interactable.done = false;

                    Destination = interactable.targetPosition;

                    lookAtDestination();
                }
                else if (hit.collider.gameObject.tag == "EXAMINE" && interactable == null)
                {
                    interactable = hit.collider.GetComponent<bossesHallwayInteractable>();
                    interacted = false;

                    interactable.target1 = Boss;
                    interactable.target2 = gameObject;

                    interactable.dialogueChoices = false;
                    interactable.done = false;

                    Destination = interactable.targetPosition;

                    lookAtDestination();
                }
                else if (hit.collider.gameObject.tag == "NPC" && interactable == null)
                {
                    interactable = hit.collider.GetComponent<bossesHallwayInteractable>();
                    interacted = false;

                    // The NPC itself is the first speaker, and dialogueChoices makes arrival call
                    // StartDialogue(0).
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

    void lookAtDestination()
    {
        // A destination at exactly the same x gives direction 0.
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
