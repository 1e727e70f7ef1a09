/*
 * Moves and animates the player clam at the club entrance and starts its interactions. Update runs
 * movePlayer, setDestination, checkIfWalking and layerMode in that order. A left click sets a
 * horizontal target or skips dialogue, and a right click picks an interactable and a walk target.
 * Movement slides along x only. Once the clam stands still on the target x, the pending
 * interactable is used once. layerMode then derives depth and scale from height, and the Animator
 * gets expression, walking and talking bools, the last copied from ClubEntranceManager.
 */
using UnityEngine;

public class ClubEntranceClam : MonoBehaviour
{
    Vector3 Destination;
    Vector3 curPos, lastPos;
    private bool walking;
    public float speed = 4;
    [HideInInspector]
    public int direction = 1;
    Animator anim;
    [HideInInspector]
    public ClubEntranceInteractable interactable;
    /// <summary>
    /// interacted stops checkIfWalking from starting the same interactable again while the clam
    /// stays still.
    /// </summary>
    public bool interacted;
    private ClubEntranceManager dMan;
    private DrawerScript drawer;

    public string Emotion = "Normal";

    void Awake()
    {
        // Destination starts at the spawn position, so the clam stays put until a click.
        Destination = this.transform.position;
        anim = GetComponent<Animator>();
        dMan = FindObjectOfType<ClubEntranceManager>();
        drawer = FindObjectOfType<DrawerScript>();
    }

    // Update is called once per frame
    void Update()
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
        else if (Emotion == "Shocked")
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
    }

    /// <summary>
    /// Define the area in the screen that is the main walking ground
    /// </summary>
    private void layerMode()
    {
        // z is y plus 5 and the scale is 1.7 minus z/8, so y -3 gives z 2 and scale 1.45, and y -1
        // gives z 4 and scale 1.2; the clam grows as it walks lower.
        this.transform.position = new Vector3(this.transform.position.x, this.transform.position.y, this.transform.position.y + 5);
        this.transform.localScale = new Vector3(((-this.transform.position.z) / 8) + 1.7f, ((-this.transform.position.z) / 8) + 1.7f, this.transform.localScale.z);
        // direction 1 means the target was to the right, and then the x scale is made negative to
        // mirror the sprite; the scale is recomputed from z every frame, so the flip never stacks.
        if (direction == 1)
        {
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
        // lastPos holds the previous frame's position after its movement, so equal positions mean
        // movePlayer moved nothing this frame.
        curPos = transform.position;
        if (curPos == lastPos)
        {
            walking = false;
            if (interactable != null && !interacted)
            {
                // Exact comparison works because Vector3.MoveTowards returns the target itself
                // once it is within one step.
                if (Destination.x == transform.position.x)
                {
                    direction = interactable.direction;

                    // An interactable with this name leads to the InsideClub scene instead of a
                    // monologue or dialogue, and clamX is stored in PlayerPrefs before the load.
                    if (interactable.gameObject.name == "Go to bar")
                    {
                        PlayerPrefs.SetFloat("clamX", -9.26f);
                        FindObjectOfType<LevelManager>().LoadScene("InsideClub");
                    }
                    else if (!interactable.dialogueChoices)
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
    /// Moves the player depending on direction
    /// </summary>
    private void movePlayer()
    {
        // At speed 4 and 60 frames per second a step is about 0.067 units; only x changes, while y
        // and z stay.
        float step = speed * Time.deltaTime;
        //if you are traveling to the left or right
        if (Destination.x != this.transform.position.x)
        {
            transform.position = Vector3.MoveTowards(this.transform.position, new Vector3(Destination.x, this.transform.position.y, this.transform.position.z), step);
        }
    }

    private void cancelInteraction()
    {
        if (interactable != null)
        {
            interactable.cancelDia();
            interactable = null;
        }
    }

    /// <summary>
    /// Left click on dialogue to skip sentence. Left click on object to set it as destination
    /// </summary>
    private void setDestination()
    {
        if (Input.GetMouseButtonDown(0))
        {
            Vector3 mouse = Input.mousePosition;
            // Gives ScreenToWorldPoint a depth of 10 units from the camera.
            mouse.z = 10;
            // Clicks made while walking never skip dialogue and fall to the movement branch
            // instead; while any object is tagged Button, neither branch runs.
            if (!walking && dMan.dialogueActive && GameObject.FindGameObjectsWithTag("Button").Length == 0)
            {
                dMan.skipSentence();

                // The interaction ends either when the manager reports the sentence done or when
                // skipSentence has already closed the dialogue.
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
                // Only clicks more than 2.9 units below the drawer count as ground, and the target
                // keeps the clam's own y, so walking is purely horizontal.
                if (Camera.main.ScreenToWorldPoint(mouse).y < drawer.transform.position.y - 2.9)
                {
                    Destination = new Vector3(Camera.main.ScreenToWorldPoint(mouse).x, this.transform.position.y, this.transform.position.z);

                    lookAtDestination();
                    resetEmotion();
                    this.anim.SetBool("Sitting", false);
                    // A new walk target drops any pending interactable, so walking away abandons
                    // it.
                    cancelInteraction();
                }
            }

        }

        // Right clicks pick something only when no interactable is pending.
        if (Input.GetMouseButtonDown(1) && interactable == null)
        {
            // A raycast with zero direction from the clicked world point hits the collider that
            // contains that point.
            RaycastHit2D hit = Physics2D.Raycast(Camera.main.ScreenToWorldPoint(Input.mousePosition), Vector2.zero);
            if (hit.collider != null && GameObject.FindGameObjectsWithTag("Button").Length == 0)
            {
                cancelInteraction();
                // Stopping at the current position first means that a hit with an unmatched tag
                // leaves the clam standing still.
                Destination = this.transform.position;
                if (hit.collider.gameObject.tag == "ITEM IN DRAWER" && interactable == null)
                {
                    // Drawer items use this clam's own ClubEntranceInteractable to say the clicked
                    // object's Interactable monologue at once, without walking, and then close the
                    // drawer.
                    interactable = this.GetComponent<ClubEntranceInteractable>();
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
                    interactable = hit.collider.GetComponent<ClubEntranceInteractable>();
                    interacted = false;
                    interactable.target1 = this.gameObject;
                    interactable.target2 = this.gameObject;
                    interactable.dialogueChoices = false;
                    interactable.done = false;
                    // movePlayer uses only the x of targetPosition; on arrival checkIfWalking
                    // plays the monologue because dialogueChoices is false.
                    Destination = interactable.targetPosition;
                    lookAtDestination();
                    resetEmotion();
                }
                else if (hit.collider.gameObject.tag == "EXAMINE" && interactable == null)
                {
                    interactable = hit.collider.GetComponent<ClubEntranceInteractable>();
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
                    interactable = hit.collider.GetComponent<ClubEntranceInteractable>();
                    interacted = false;
                    //switches targeting1 with own game objects
                    interactable.target1 = interactable.gameObject;
                    interactable.target2 = this.gameObject;
                    // The NPC becomes target1 and dialogueChoices is true, so arrival calls
                    // StartDialogue(0) instead of Interact.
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
        // A target exactly at the current x counts as facing left, with direction 0.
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
