/*
 * Runs the player side of the restaurant scene: Awake shows an opening overlay, Update fades it
 * for five seconds, then disables the music low-pass filter and starts the interact object's
 * dialogue at node 0. Each frame setDestination reads the mouse. A left click advances or closes
 * the RestaurantManager dialogue when no choice buttons exist. A right click binds interactable to
 * whatever was clicked. interactable is the shared state: it is set here, read by
 * RestaurantInteractable.Update to animate only the bound object, and cleared by
 * cancelInteraction. Two specific dialogue lines trigger extra effects, one of them a fade into
 * the "AfterRestaurant" scene.
 */
using UnityEngine;

public class RestaurantClam : MonoBehaviour
{

    public float speed = 4f;
    public string Emotion = "Normal";
    public float fadeSpeed = 1f;

    private Vector3 Destination;
    private Vector3 curPos;
    private Vector3 lastPos;
    private bool walking;
    private Animator anim;
    [HideInInspector]
    public RestaurantInteractable interactable;
    public bool interacted;
    public GameObject interact;
    private int direction;
    public GameObject[] Shots;

    /// <summary>
    /// Negative means the intro has finished; Start sets it to five seconds ahead, and Update sets
    /// it back to -1 once that time passes.
    /// </summary>
    private float timer = -1;
    private RestaurantManager dMan;
    private Inventory inv;
    /// <summary>
    /// Set by a left click on one exact dialogue line; from then on Update raises Shots[6]'s alpha
    /// each frame until it reaches 1.
    /// </summary>
    private bool goToAfterScene;

    // Use this for initialization
    void Awake()
    {
        Shots[0].SetActive(true);
        Destination = transform.position;
        anim = GetComponent<Animator>();
        dMan = FindObjectOfType<RestaurantManager>();
        inv = FindObjectOfType<Inventory>();

    }

    void Start()
    {
        timer = Time.time + 5f;
        if (FindObjectOfType<AudioLowPassFilter>() == null)
        {
            // The filter is added only when none exists in the scene, so re-entering the scene
            // does not stack filters; cutoff 2500 Hz muffles the music until the intro ends.
            FindObjectOfType<MusicManager>().gameObject.AddComponent<AudioLowPassFilter>();
            FindObjectOfType<MusicManager>().gameObject.GetComponent<AudioLowPassFilter>().cutoffFrequency = 2500f;
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (goToAfterScene)
        {
            if (Shots[6].GetComponent<SpriteRenderer>().color.a < 1f)
            {
                // Rebuilding the colour resets RGB to black, and only alpha grows: at fadeSpeed 1,
                // alpha rises by 1 per second of frames.
                Shots[6].GetComponent<SpriteRenderer>().color = new Color(0, 0, 0, Shots[6].GetComponent<SpriteRenderer>().color.a + fadeSpeed * Time.deltaTime);
            }
            else
            {
                FindObjectOfType<LevelManager>().LoadScene("AfterRestaurant");
            }
        }
        setDestination();
        // While the five-second intro runs, Shots[0] loses alpha each frame; at fadeSpeed 1 an
        // opaque overlay is gone after about one second.
        if (timer > 0 && Time.time < timer)
        {
            if (Shots[0].GetComponent<SpriteRenderer>().color.a > 0)
            {
                Shots[0].GetComponent<SpriteRenderer>().color = new Color(0, 0, 0, Shots[0].GetComponent<SpriteRenderer>().color.a - fadeSpeed * Time.deltaTime);
            }

        }
        else if (timer > 0)
        {
            FindObjectOfType<AudioLowPassFilter>().enabled = false;
            startThatShit();
            Shots[0].SetActive(false);
            Shots[1].SetActive(false);
            timer = -1f;
        }
    }

    private void startThatShit()
    {
        interactable = interact.GetComponent<RestaurantInteractable>();
        interacted = false;
        interactable.target1 = interactable.gameObject;
        interactable.target2 = gameObject;
        interactable.dialogueChoices = true;
        interactable.done = false;
        Destination = interactable.targetPosition;
        lookAtDestination();
        resetEmotion();
        interactable.StartDialogue(0);
        interacted = true;
    }

    /// <summary>
    /// Stops the manager's dialogue through the bound interactable and unbinds it, which lets the
    /// next right click bind a new target.
    /// </summary>
    void cancelInteraction()
    {
        if (interactable != null)
        {
            interactable.cancelDia();
            interactable = null;
        }
    }

    /*Sets the destination of the clam depending on what the user clicked*/
    void setDestination()
    {
        // Clicks are ignored while Shots[5]'s animator is in the BobSmash state.
        if (Input.GetMouseButtonDown(0) && !Shots[5].GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("BobSmash"))
        {
            Vector3 mousePos = Input.mousePosition;
            mousePos.z = 10f;
            if (!walking)
            {
                // Only plain dialogue lines advance on a click; while any Button-tagged choice
                // exists, the player must pick a button instead.
                if(dMan.dialogueActive && GameObject.FindGameObjectsWithTag("Button").Length == 0)
                {
                    if (dMan.dText.text == " But know this:")
                    {
                        Shots[4].SetActive(true);
                    }
                    if (dMan.dText.text == " no u")
                    {
                        goToAfterScene = true;
                    }
                    if (!dMan.skipSentence())
                    {

                    }
                    // Button count is checked again because skipSentence may have finished the
                    // line and caused choice buttons to appear.
                    if (dMan.IsSentenceDone() && GameObject.FindGameObjectsWithTag("Button").Length == 0)
                    {
                        cancelInteraction();
                    }
                }
            }
        }

        if (Input.GetMouseButtonDown(1))
        {
            // A zero-length ray acts as a point query, returning the collider under the cursor's
            // world position.
            RaycastHit2D hit = Physics2D.Raycast(Camera.main.ScreenToWorldPoint(Input.mousePosition), Vector2.zero);
            if (hit.collider != null && GameObject.FindGameObjectsWithTag("Button").Length == 0)
            {
                // After this call interactable is always null, so each tag branch below can bind a
                // new target.
                cancelInteraction();
                if (hit.collider.gameObject.tag == "ITEM IN DRAWER" && interactable == null)
                {
                    // Drawer items use the clam's own RestaurantInteractable and speak the
                    // monologue from the hit object's Interactable at once, with both speakers set
                    // to the clam.
                    interactable = GetComponent<RestaurantInteractable>();
                    interacted = false;
                    interactable.target1 = gameObject;
                    interactable.target2 = gameObject;
                    interactable.dialogueChoices = false;
                    interactable.done = false;
                    interactable.Interact(hit.collider.GetComponent<Interactable>().monologue);
                    interacted = true;
                    interactable.destroyPopup();
                }
                else if (hit.collider.gameObject.tag == "ITEM" && interactable == null)
                {
                    interactable = hit.collider.GetComponent<RestaurantInteractable>();
                    interacted = false;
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
                    interactable = hit.collider.GetComponent<RestaurantInteractable>();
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
                    interactable = hit.collider.GetComponent<RestaurantInteractable>();
                    interacted = false;
                    // For an NPC, target1 is the NPC, so the lines are spoken between it and the
                    // clam, and dialogue choices are enabled.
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
    /// Equal x counts as facing left (0); only a destination strictly to the right gives 1.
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
