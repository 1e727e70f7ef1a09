/*
 * Runs a scripted walk-and-talk sequence across the club scenes. The player character keeps
 * walking to the gang object and opening its choice dialogue. cutsceneID records the step. When no
 * target is held, Update re-targets the gang on talk steps and walks the gang off screen on the
 * move steps. At steps 5 and 10 it loads the next scene once the character passes x 11.5. Left
 * clicks advance the dialogue; exact sentence matches swap the gang's dialogue and target position
 * and change cutsceneID. Start chooses the gang's opening dialogue from the active scene name.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class BarClam1 : MonoBehaviour
{
    /// <summary>
    /// Only Destination.x drives movement; y and z come from the current transform.
    /// </summary>
    Vector3 Destination;
    Vector3 curPos;
    Vector3 lastPos;
    public float speed = 4f;

    private int direction = 1;
    private bool walking;
    public string Emotion = "Normal";
    private Animator anim;

    [HideInInspector]
    public BarInteractable1 interactable;
    /// <summary>
    /// Set once the gang's dialogue has been started, so arrival triggers it only once.
    /// </summary>
    public bool interacted;

    private BarManager1 dMan;
    private DrawerScript drawer;
    private Inventory inv;

    public GameObject joo;
    public GameObject gang;

    [Header("Dialogues")]
    public Dialogue d1;
    public Dialogue d2;
    public Dialogue d3;
    public Dialogue d4;
    public Dialogue d5;
    public Dialogue d6;

    /// <summary>
    /// Sequence step. In the first scene it runs 0, 1, 2, 3, 4, 5; in InsideClub 2 it jumps from 0
    /// to 7, 8, 9, 10; in InsideClub 3 from 0 to 20, 21. Steps without a block below do nothing.
    /// </summary>
    int cutsceneID = 0;

    /// <summary>
    /// True while the gang walks away at step 2; left clicks are ignored until step 3 clears it.
    /// </summary>
    bool gangwalking = false;



    private void Awake()
    {
        Destination = transform.position;
        anim = GetComponent<Animator>();
        dMan = FindObjectOfType<BarManager1>();
        drawer = FindObjectOfType<DrawerScript>();
    }

    // Use this for initialization
    void Start()
    {
        // Each later scene resumes with its own gang dialogue and target x; the first scene keeps
        // the dialogue and position set on the gang object.
        if (SceneManager.GetActiveScene().name == "InsideClub 2")
        {
            gang.GetComponent<BarInteractable1>().d = d3;
            gang.GetComponent<BarInteractable1>().targetPosition = new Vector3(-8, 0, 0);
        }
        if (SceneManager.GetActiveScene().name == "InsideClub 3")
        {
            gang.GetComponent<BarInteractable1>().d = d5;
            gang.GetComponent<BarInteractable1>().targetPosition = new Vector3(-2, 0, 0);
        }
        // The character walks to the gang as soon as the scene loads and opens the dialogue on
        // arrival.
        interactable = gang.GetComponent<BarInteractable1>();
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
        else if (Emotion == "Schocked")
        {
            anim.SetBool("ClamAngry", false);
            anim.SetBool("ClamSad", false);
            anim.SetBool("ClamSchocked", true);
        }

        // Talking mirrors BarManager1's talking flag.
        anim.SetBool("Walking", walking);
        anim.SetBool("Talking", dMan.talking);

        movePlayer();
        setDestination();
        checkIfWalking();
        layerMode();

        // A sentence event calls cancelInteraction, which leaves interactable null. The next frame
        // then sets up the step named by the new cutsceneID. At steps 0, 1, 3 and 8 the ID does
        // not change, so the gang is re-targeted each time the conversation is dropped.
        if (interactable == null)
        {
            if (cutsceneID == 0)
            {
                interactable = gang.GetComponent<BarInteractable1>();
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

            if (cutsceneID == 1)
            {
                interactable = gang.GetComponent<BarInteractable1>();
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

            // The gang walks toward (20, -4.43) at 2 units per second. Once its x passes 12.5 the
            // step becomes 3, and the character is sent back to the gang's new target at x -5.
            if (cutsceneID == 2)
            {
                gang.GetComponent<Animator>().SetBool("Talking", false);
                gang.GetComponent<Animator>().SetBool("Sad", false);
                gang.GetComponent<Animator>().SetBool("Walking", true);
                gang.gameObject.transform.position = Vector2.MoveTowards(gang.gameObject.transform.position, new Vector2(20, -4.43f), 2 * Time.deltaTime);
                if (gang.gameObject.transform.position.x > 12.5f)
                {
                    cutsceneID++;
                }
            }

            if (cutsceneID == 3)
            {
                gangwalking = false;
                interactable = gang.GetComponent<BarInteractable1>();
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

            // Targets x 16 and sets step 5 at once, so this block runs only once and no later
            // frame re-targets while the character walks right.
            if (cutsceneID == 4)
            {
                interactable = gang.GetComponent<BarInteractable1>();
                interacted = false;
                interactable.target1 = interactable.gameObject;
                interactable.target2 = gameObject;
                interactable.dialogueChoices = true;
                interactable.done = false;
                Destination = interactable.targetPosition;
                lookAtDestination();
                resetEmotion();
                anim.SetBool("Sitting", false);
                cutsceneID = 5;
            }

            if (cutsceneID == 7)
            {
                gang.GetComponent<Animator>().SetBool("Talking", false);
                gang.GetComponent<Animator>().SetBool("Sad", false);
                gang.GetComponent<Animator>().SetBool("Walking", true);
                // Same exit walk as step 2 but lower and slower, 1.5 units per second, and it
                // leads to step 8.
                gang.gameObject.transform.position = Vector2.MoveTowards(gang.gameObject.transform.position, new Vector2(20, -3.07f), 1.5f * Time.deltaTime);
                if (gang.gameObject.transform.position.x > 12.5f)
                {
                    cutsceneID = 8;
                }
            }

            if (cutsceneID == 8)
            {
                interactable = gang.GetComponent<BarInteractable1>();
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

            if (cutsceneID == 9)
            {
                interactable = gang.GetComponent<BarInteractable1>();
                interacted = false;
                interactable.target1 = interactable.gameObject;
                interactable.target2 = gameObject;
                interactable.dialogueChoices = true;
                interactable.done = false;
                Destination = interactable.targetPosition;
                lookAtDestination();
                resetEmotion();
                anim.SetBool("Sitting", false);
                // Same as step 4, leading to step 10, which loads InsideClub 3.
                cutsceneID = 10;
            }
            if (cutsceneID == 20)
            {
                interactable = gang.GetComponent<BarInteractable1>();
                interacted = false;
                interactable.target1 = interactable.gameObject;
                interactable.target2 = gameObject;
                interactable.dialogueChoices = true;
                interactable.done = false;
                Destination = interactable.targetPosition;
                lookAtDestination();
                resetEmotion();
                anim.SetBool("Sitting", false);
                // Last re-target. Step 21 has no block, so the sequence then waits for the "...But
                // how?" sentence.
                cutsceneID = 21;
            }
        }

        // These checks sit outside the null test, so they run every frame. With a target at x 16,
        // the character passes 11.5 on its way and the next scene loads.
        if (cutsceneID == 5)
        {
            if (transform.position.x > 11.5)
            {
                FindObjectOfType<LevelManager>().LoadScene("InsideClub 2");
            }
        }
        if (cutsceneID == 10)
        {
            if (transform.position.x > 11.5)
            {
                FindObjectOfType<LevelManager>().LoadScene("InsideClub 3");
            }
        }
    }
    /// <summary>
    /// Depth is z = y + 5 and scale is 1.8 - z/12. Example: y 0 gives z 5 and scale about 1.383. A
    /// direction of 1 negates scale x.
    /// </summary>
    void layerMode()
    {
        transform.position = new Vector3(transform.position.x, transform.position.y, transform.position.y + 5);
        transform.localScale = new Vector3(-transform.position.z / 12 + 1.8f, -transform.position.z / 12 + 1.8f, transform.localScale.z);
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
    /// Arrival means no movement since the last frame and an x exactly equal to Destination.x. It
    /// then faces the target's direction and starts its monologue or dialogue once.
    /// </summary>
    void checkIfWalking()
    {
        curPos = transform.position;
        if (curPos == lastPos)
        {
            walking = false;
            if (interactable != null && !interacted)
            {
                if (Destination.x == transform.position.x)
                {
                    direction = interactable.direction;
                    if (!interactable.dialogueChoices)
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
    /// Moves only along x at speed units per second; MoveTowards stops exactly on the target x.
    /// </summary>
    void movePlayer()
    {
        float step = speed * Time.deltaTime;
        if (Destination != transform.position)
        {
            transform.position = Vector3.MoveTowards(transform.position, new Vector3(Destination.x, transform.position.y, transform.position.z), step);
        }
    }

    /// <summary>
    /// Calls cancelDia and clears the target; does nothing when none is held.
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
    /// Only left clicks are handled here, and only to advance dialogue; the character is never sent
    /// walking by a click. The text checks run before skipSentence, so they match the sentence
    /// shown when the click happened.
    /// </summary>
    void setDestination()
    {
        if (Input.GetMouseButtonDown(0) && gangwalking == false)
        {
            if (!walking && dMan.dialogueActive && GameObject.FindGameObjectsWithTag("Button").Length == 0)
            {
                // Example: in the first scene at step 0, this sentence sets d1 with target x -8
                // and step 1. The next frame re-targets the gang and starts d1.
                if (dMan.dText.text == "...")
                {
                    cancelInteraction();
                    gang.GetComponent<BarInteractable1>().targetPosition = new Vector3(-8, 0, 0);
                    gang.GetComponent<BarInteractable1>().d = d1;
                    cutsceneID++;
                }
                if (dMan.dText.text == "Eh, fine. Let's go.")
                {
                    cancelInteraction();
                    gangwalking = true;
                    gang.GetComponent<BarInteractable1>().targetPosition = new Vector3(-5, 0, 0);
                    gang.GetComponent<BarInteractable1>().d = d2;
                    cutsceneID++;
                }
                if (dMan.dText.text == "Is this a coincidence? It can't be...")
                {
                    cancelInteraction();
                    gang.GetComponent<BarInteractable1>().targetPosition = new Vector3(16, 0, 0);
                    gang.GetComponent<BarInteractable1>().d = d3;
                    cutsceneID++;
                }
                if (dMan.dText.text == "Anyway, I can't stand these people. Come on, let's get to work.")
                {
                    cancelInteraction();
                    gang.GetComponent<BarInteractable1>().targetPosition = new Vector3(-5, 0, 0);
                    gang.GetComponent<BarInteractable1>().d = d4;
                    cutsceneID = 7;
                }
                if (dMan.dText.text == "How did that guy at the waterfront know...")
                {
                    cancelInteraction();
                    gang.GetComponent<BarInteractable1>().targetPosition = new Vector3(16, 0, 0);
                    gang.GetComponent<BarInteractable1>().d = d5;
                    cutsceneID = 9;
                }
                if (dMan.dText.text == "...they must have gone inside.")
                {
                    cancelInteraction();
                    gang.GetComponent<BarInteractable1>().targetPosition = new Vector3(-2, 0, 0);
                    gang.GetComponent<BarInteractable1>().d = d6;
                    cutsceneID = 20;
                }
                // Stores the x read by the Backroom scene and loads it; the interaction is not
                // cancelled first.
                if (dMan.dText.text == "...But how?")
                {
                    PlayerPrefs.SetFloat("clamX", -2);
                    FindObjectOfType<LevelManager>().LoadScene("Backroom");
                }

                dMan.skipSentence();

                // After advancing, the target is dropped only when the sentence has finished and
                // no object tagged Button exists.
                if (dMan.IsSentenceDone() && GameObject.FindGameObjectsWithTag("Button").Length == 0)
                {
                    cancelInteraction();
                }
            }
        }
    }

    void resetEmotion()
    {
        Emotion = "Normal";
    }

    /// <summary>
    /// Equal x counts as facing 0.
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
