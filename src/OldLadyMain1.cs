/*
 * Runs the same scene flow as OldLadyMain, with the repeated set-up gathered in beginDialogue.
 * Awake also fills the drawer with every inventory item. Start plays the monologue of an
 * interactable already assigned, or firstDialogue's if none is.
 */
using UnityEngine;

public class OldLadyMain1 : MonoBehaviour
{

    private Vector3 Destination;
    private Vector3 curPos;
    private Vector3 lastPos;
    private bool walking;
    private Animator anim;
    [HideInInspector]
    public OldLadyInteractable interactable;
    public bool interacted;
    private int direction;


    private OldLadyManager dMan;
    private DrawerScript drawer;
    public float speed = 4f;

    public GameObject firstDialogue, secondDialogue, thirdDialogue, middleOfTheGame1, middleOfTheGame2, Arm1, FINDTHEFISH, BLACK;
    private Inventory inv;
    public string Emotion = "Normal";
    public bool initialized = false;

    private float timer1 = -1, timer2 = -1, timer3 = -1;

    void Awake()
    {
        FindObjectOfType<MusicManager>().GetComponent<AudioSource>().Stop();
        Destination = transform.position;
        anim = GetComponent<Animator>();
        dMan = FindObjectOfType<OldLadyManager>();

        drawer = FindObjectOfType<DrawerScript>();

        inv = FindObjectOfType<Inventory>();

        // Each held item is added to the drawer with true, the same call addItem makes when
        // picking up.
        for (int i = 0; i < inv.Items.Count; i++)
        {
            drawer.AddItem(inv.Items[i], true);
        }
    }

    void Start()
    {
        if (!initialized)
        {
            // An interactable assigned before Start only supplies the opening lines; beginDialogue
            // still makes firstDialogue's interactable the speaker.
            beginDialogue(interactable == null ? firstDialogue.GetComponent<OldLadyInteractable>().monologue : interactable.monologue);

            initialized = true;
        }

    }

    void Update()
    {
        setDestination();
        // Same timer chain as OldLadyMain: -1 idle, a positive value is the fire time, and a
        // negative value after firing.
        if (timer1 > 0 && timer1 < Time.time)
        {
            middleOfTheGame1.SetActive(false);
            middleOfTheGame2.SetActive(true);
            BLACK.SetActive(false);
            timer1 = -2;
            timer2 = Time.time + 1;
        }

        if (timer2 > 0 && timer2 < Time.time)
        {
            cancelInteraction();
            beginDialogue(secondDialogue.GetComponent<OldLadyInteractable>().monologue);
            timer2 = -3;
        }

        if (timer3 > 0 && timer3 < Time.time)
        {
            cancelInteraction();
            beginDialogue(thirdDialogue.GetComponent<OldLadyInteractable>().monologue);
            timer3 = -3;
        }

    }

    /// <summary>
    /// Speaker, targets, flags, emotion and pitch are all set before Interact hands over the lines;
    /// interacted turns true only afterwards.
    /// </summary>
    private void beginDialogue(string[] lines)
    {
        interactable = firstDialogue.GetComponent<OldLadyInteractable>();
        interacted = false;
        interactable.target1 = firstDialogue;
        interactable.target2 = firstDialogue;
        interactable.dialogueChoices = false;
        interactable.done = false;
        resetEmotion();
        dMan.NPCPitch = interactable.pitch;
        interactable.Interact(lines);
        interacted = true;
    }

    /// <summary>
    /// Ends the manager's dialogue and drops the reference before a new monologue replaces it.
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
    /// The third monologue starts 2 seconds after the fish is clicked.
    /// </summary>
    public void fishClick()
    {
        FINDTHEFISH.SetActive(false);
        timer3 = Time.time + 2;
    }


    private void setDestination()
    {
        if (Input.GetMouseButtonDown(0) && initialized)
        {
            Vector3 position = Input.mousePosition;
            position.z = 10.0f;

            // The timer1 == -1 test lets this trigger work only once.
            if (dMan.dText.text == "Welcome to the middle of the game." && timer1 == -1)
            {
                middleOfTheGame1.SetActive(true);
                timer1 = Time.time + 3;
            }

            if (dMan.dText.text == "So, here we are: Find the fish!")
            {
                FINDTHEFISH.SetActive(true);
                // Clearing the text stops the same line from reopening the search on a later
                // click.
                dMan.dText.text = "";
            }

            if (dMan.dText.text == "Back to our regularly scheduled programming.")
            {
                PlayerPrefs.SetFloat("clamX", -2.7f);
                FindObjectOfType<LevelManager>().LoadScene("Night Cafe");
            }

            // After the trigger checks, each click asks the manager to skip the current sentence.
            dMan.skipSentence();
            dMan.IsSentenceDone();
        }
    }

    private void resetEmotion()
    {
        Emotion = "Normal";
    }

}
