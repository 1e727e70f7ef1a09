/*
 * Drives the player character in the outside-building scene: on entry it fades a black overlay,
 * starts the scene music and slides the character down to y = -4.2, then takes mouse input. A left
 * click either advances or closes the active dialogue or sets a walk target along x. A right click
 * picks a tagged object to walk to, or opens a drawer item's monologue. Each frame Update syncs
 * animator flags, moves toward Destination, reads input, detects stopping (which triggers the
 * pending interaction), then derives depth, scale and slope height from position. Destination,
 * interactable, interacted and walking are the state these methods share.
 */
using UnityEngine;
using UnityEngine.UI;

public class OutsideBuildingClam : MonoBehaviour
{
    public float speed = 4;
    /// <summary>
    /// Only the x of Destination is used for movement; y and z are always copied from the current
    /// transform when it is set.
    /// </summary>
    Vector3 Destination;

    /// <summary>
    /// Positions from this frame and the previous one; checkIfWalking treats equal values as
    /// standing still.
    /// </summary>
    Vector3 curPos, lastPos;

    /// <summary>
    /// 1 means the last target lay to the right; any other value counts as left in layerMode.
    /// </summary>
    int direction = 1;
    /// <summary>
    /// Matched exactly against four strings each frame; any other value leaves the three emotion
    /// animator flags as they were.
    /// </summary>
    public string Emotion = "Normal";

    bool walking;

    Animator anim;

    [HideInInspector]
    public OutsideBuildingInteractable interactable;

    /// <summary>
    /// Stops checkIfWalking from firing the same interaction again on every idle frame; cleared
    /// whenever a new target is picked with a right click.
    /// </summary>
    public bool interacted;
    private OutsideBuildingManager dMan;
    private DrawerScript drawer;
    private Inventory inv;

    public GameObject black;
    private float timer;

    /// <summary>
    /// While true, the entrance runs: no mouse input is read and the slope correction in
    /// walkUpAndDown is skipped.
    /// </summary>
    private bool beginning = true;

    public AudioClip m;

    // Use this for initialization
    void Awake()
    {
        black.SetActive(true);
        Destination = transform.position;
        anim = GetComponent<Animator>();
        dMan = FindObjectOfType<OutsideBuildingManager>();
        drawer = FindObjectOfType<DrawerScript>();

        // The entrance slide waits one second after Awake while the overlay fades.
        timer = Time.time + 1;
    }

    void Start()
    {
        FindObjectOfType<MusicManager>().GetComponent<AudioSource>().clip = m;
        FindObjectOfType<MusicManager>().GetComponent<AudioSource>().Play();
    }

    // Update is called once per frame
    void Update()
    {
        if (beginning)
        {
            if (black.GetComponent<SpriteRenderer>().color.a > 0)
            {
                // The alpha drops by a fixed 0.01 per frame, so a fade from 1 takes about 100
                // frames regardless of frame time.
                black.GetComponent<SpriteRenderer>().color = new Color(0, 0, 0, black.GetComponent<SpriteRenderer>().color.a - (0.01f));
            }
            if (timer < Time.time)
            {
                // MoveTowards clamps at -4.2, and the entrance ends once y is below -4.1. If the
                // character already starts below -4.1, beginning ends on the first frame after the
                // timer without any movement.
                if (-4.2 < transform.position.y)
                {
                    float step = speed * Time.deltaTime;
                    transform.position = Vector3.MoveTowards(transform.position, new Vector3(transform.position.x, -4.2f, transform.position.z), step);
                }
                if (transform.position.y < -4.1)
                {
                    beginning = false;
                }
            }
           
            if(Emotion == "Normal")
            {
                anim.SetBool("ClamAngry", false);
                anim.SetBool("ClamSad", false);
                anim.SetBool("ClamSchocked", false);

            }
            else if(Emotion == "Angry")
            {
                anim.SetBool("ClamAngry", true);
                anim.SetBool("ClamSad", false);
                anim.SetBool("ClamSchocked", false);
            }
            else if(Emotion == "Sad")
            {
                anim.SetBool("ClamAngry", false);
                anim.SetBool("ClamSad", true);
                anim.SetBool("ClamSchocked", false);
            }
            else if(Emotion == "Schocked")
            {
                anim.SetBool("ClamAngry", false);
                anim.SetBool("ClamSad", false);
                anim.SetBool("ClamSchocked", true);
            }

            anim.SetBool("Walking", walking);
            anim.SetBool("Talking", dMan.talking);

            // Destination still holds the spawn position here, so movePlayer does nothing. The
            // vertical slide still makes checkIfWalking report walking, which drives the Walking
            // animation.
            movePlayer();
            checkIfWalking();
            layerMode();
        }
        else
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
            // Runs after movePlayer, so a target set by a click this frame is first moved toward
            // on the next frame.
            setDestination();
            checkIfWalking();
            layerMode();
            // Runs after layerMode, so z and scale are based on y from before this frame's slope
            // correction.
            walkUpAndDown();
        }
    }

    /// <summary>
    /// Fits y to two sloped stretches of ground by linear interpolation on x. For example, x = -0.7
    /// gives -4.2 + (0.3 / 0.3) * 0.2 = -4.0, and x = 10 gives -3.375084 + (7.6 / 10) * 2 ≈ -1.855.
    /// Between x 0.3 and 2.4, y is left unchanged.
    /// </summary>
    private void walkUpAndDown()
    {
        if (transform.position.x > -1)
        {
            if (transform.position.x < 0.3)
            {
                float yPos = -4.2f - ((transform.position.x - -1) / 0.3f) * (-0.2f);
                transform.position = new Vector3(transform.position.x, yPos, transform.position.z);
            }
        }
        if (transform.position.x > 2.4)
        {
            if (transform.position.x < 10)
            {
                float yPos = -3.375084f - ((transform.position.x - 2.4f) / 10f) * (-2f);
                transform.position = new Vector3(transform.position.x, yPos, transform.position.z);
            }
        }
    }

    private void layerMode()
    {
        // Depth follows height: at y = -4.2, z = 0.8 and scale = -0.8 / 15 + 1.7 ≈ 1.647. Lower on
        // screen means smaller z and a larger sprite.
        transform.position = new Vector3(transform.position.x, transform.position.y, transform.position.y + 5);
        transform.localScale = new Vector3(-transform.position.z / 15f + 1.7f, -transform.position.z / 15f + 1.7f, transform.localScale.z);
        if (direction == 1)
        {
            // Facing is shown by mirroring the x scale; the else branch leaves the scale as
            // computed.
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
        // Unity's Vector3 == compares approximately, so tiny drifts still count as standing.
        if (curPos == lastPos)
        {
            walking = false;
            if (interactable != null && !interacted)
            {
                // The pending interaction fires only when the character is idle and Destination.x
                // matches the x of its child TextPoint exactly. Arrival is therefore judged
                // through that child's position.
                if (Destination.x == GetComponentInChildren<TextPoint>().transform.position.x)
                {
                    direction = interactable.direction;
                    // A target with this exact object name changes scene instead of talking. The
                    // NPC tag sets dialogueChoices, which picks StartDialogue; the other tags use
                    // the monologue.
                    if (interactable.name == "Go to Main Street")
                    {
                        FindObjectOfType<LevelManager>().LoadScene("Main Street");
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

    private void movePlayer()
    {
        float step = speed * Time.deltaTime;

        // Movement is horizontal only. MoveTowards never overshoots, so x lands exactly on
        // Destination.x.
        if (Destination.x != transform.position.x)
        {
            transform.position = Vector3.MoveTowards(transform.position, new Vector3(Destination.x, transform.position.y, transform.position.z), step);
        }
    }

    private void cancelInteraction()
    {
        // Null-safe: it can be called when nothing is selected, and it always leaves interactable
        // cleared.
        if (interactable != null)
        {
            interactable.cancelDia();
            interactable = null;
        }
    }

    private void setDestination()
    {

        if (Input.GetMouseButtonDown(0))
        {
            Vector3 pos = Input.mousePosition;
            // Gives ScreenToWorldPoint a depth of 10 units in front of the camera.
            pos.z = 10f;

            // While the character stands, a dialogue is open and no object tagged Button exists, a
            // click is routed to the dialogue instead of movement. The interaction is cancelled
            // once the sentence has finished or the dialogue has closed.
            if (!walking && dMan.dialogueActive && GameObject.FindGameObjectsWithTag("Button").Length == 0)
            {
                if (!dMan.skipSentence())
                {
                }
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
                // Walking is allowed only for clicks more than 2.9 world units below the drawer's
                // position, and only when the drawer is not _IdleDown.
                if (Camera.main.ScreenToWorldPoint(pos).y < drawer.transform.position.y - 2.9)
                {
                    Destination = new Vector3(Camera.main.ScreenToWorldPoint(pos).x, transform.position.y, transform.position.z);
                    lookAtDestination();
                    resetEmotion();
                    anim.SetBool("Sitting", false);
                    cancelInteraction();
                }
            }
        }


        if (Input.GetMouseButtonDown(1))
        {
            // A new target can be picked only when none is pending; a left-click walk or a
            // finished dialogue clears interactable first.
            if (interactable == null)
            {
                // A zero-direction raycast returns the collider under the cursor point.
                RaycastHit2D hit = Physics2D.Raycast(Camera.main.ScreenToWorldPoint(Input.mousePosition), Vector2.zero);

                if (hit.collider != null)
                {
                    if (GameObject.FindGameObjectsWithTag("Button").Length == 0)
                    {
                        cancelInteraction();

                        //stehen bleiben
                        Destination = transform.position;

                        //Drawer
                        if (hit.collider.gameObject.tag == "ITEM IN DRAWER" && interactable == null)
                        {

                            // Drawer items use the Interactable component and start their
                            // monologue at once, without walking. This character's own
                            // OutsideBuildingInteractable is passed to SetDialogues, and the early
                            // return skips the other tag checks.
                            interacted = false;
                            hit.collider.GetComponent<Interactable>().target1 = gameObject;
                            hit.collider.GetComponent<Interactable>().target2 = gameObject;
                            hit.collider.GetComponent<Interactable>().dialogueChoices = false;
                            dMan.SetDialogues(hit.collider.GetComponent<Interactable>().monologue, gameObject, gameObject, GetComponent<OutsideBuildingInteractable>());
                            interacted = true;

                            drawer.CloseOrOpen();
                            return;
                        }

                        //dort laufen
                        if (hit.collider.gameObject.tag == "ITEM" && interactable == null)
                        {
                            // ITEM and EXAMINE set up the target the same way: both sides of the
                            // conversation are this character, choices are off, and the walk goes
                            // to the object's targetPosition.
                            interactable = hit.collider.GetComponent<OutsideBuildingInteractable>();

                            interacted = false;
                            interactable.target1 = gameObject;
                            interactable.target2 = gameObject;
                            interactable.dialogueChoices = false;
                            interactable.done = false;
                            Destination = interactable.targetPosition;
                            lookAtDestination();
                            resetEmotion();
                        }

                        if (hit.collider.gameObject.tag == "EXAMINE" && interactable == null)
                        {
                            interactable = hit.collider.GetComponent<OutsideBuildingInteractable>();
                            interacted = false;
                            interactable.target1 = gameObject;
                            interactable.target2 = gameObject;
                            interactable.dialogueChoices = false;
                            interactable.done = false;
                            Destination = interactable.targetPosition;
                            lookAtDestination();
                            resetEmotion();
                        }

                        if (hit.collider.gameObject.tag == "NPC" && interactable == null)
                        {
                            interactable = hit.collider.GetComponent<OutsideBuildingInteractable>();
                            interacted = false;
                            // For NPCs the first target is the NPC itself and choices are on, so
                            // arrival opens dialogue index 0.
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
        }
    }

    private void resetEmotion()
    {
        Emotion = "Normal";
    }

    private void lookAtDestination()
    {
        // An equal x counts as facing left (0).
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
