/*
 * Drives the player's clam in the theatre scene. Each frame it maps its emotion string onto
 * animator flags and walks along x toward a destination. Left clicks either advance the
 * TheatreManager's dialogue or choose a new walk target. Right clicks pick a TheatreInteractable
 * to walk to, and once the clam stands still at that target's x the interactable speaks, starts
 * its dialogue graph or loads a scene. Start restores state from PlayerPrefs, picks the crowd's
 * dialogue and places the crowd's text point, while layerMode ties depth and scale to height every
 * frame.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class TheatreClam : MonoBehaviour
{
    public float speed = 4f;

    /// <summary>
    /// Only x is used by movePlayer, so the clam never changes height while walking toward it.
    /// </summary>
    private Vector3 Destination;

    /// <summary>
    /// curPos and lastPos compare consecutive frames in checkIfWalking; lastPos is written at the
    /// end of each check, so equal values mean no movement since the previous frame.
    /// </summary>
    private Vector3 curPos;
    private Vector3 lastPos;

    /// <summary>
    /// Only "Normal", "Angry", "Sad" and "Schocked" change animator flags in Update; any other
    /// value leaves the previous flags untouched.
    /// </summary>
    public string Emotion = "Normal";

    private bool walking;

    private Animator anim;

    [HideInInspector]
    public TheatreInteractable interactable;

    /// <summary>
    /// Guards the arrival check so a monologue or dialogue starts once per approach instead of
    /// every still frame.
    /// </summary>
    public bool interacted;

    /// <summary>
    /// 1 when the destination lies to the right, otherwise 0; layerMode mirrors the sprite when it
    /// is 1.
    /// </summary>
    private int direction;

    private TheatreManager dMan;

    public bool StopDancing;

    public GameObject crowd;

    public GameObject Lighter;

    /// <summary>
    /// checkColor matches the text point against these same entries, so index 0, 1 or 2 gives
    /// colour c1, c2 or c3.
    /// </summary>
    Vector3[] positions = { new Vector3(-4.15f, -0.35f), new Vector3(-3.21f, -1.85f), new Vector3(-4.15f, 1.31f) };

    /// <summary>
    /// d1 goes to the crowd after the bartender talk; d2 replaces it once Lighter is held.
    /// </summary>
    public Dialogue d1;
    public Dialogue d2;

    /// <summary>
    /// Supplies the TheatreInteractable that voices monologues of items clicked inside the drawer.
    /// </summary>
    public GameObject interObj;

    private string talkedToOctie = string.Empty;

    private DrawerScript drawer;


    public Color c1;
    public Color c2;
    public Color c3;

    private Inventory inv;
    // Use this for initialization
    void Awake()
    {
        Destination = transform.position;
        anim = GetComponent<Animator>();

        dMan = FindObjectOfType<TheatreManager>();
        drawer = FindObjectOfType<DrawerScript>();
    }

    private void Start()
    {
        if(PlayerPrefs.GetInt("drinkPlaced") == 1)
        {
            FindObjectOfType<Inventory>().destroyItem("Drink");
            FindObjectOfType<Inventory>().destroyItem("The Sledgehammer Moustache");
            FindObjectOfType<Inventory>().destroyItem("Lighter Fluid");
        }


        talkedToOctie = PlayerPrefs.GetString("TalkedToBartender");
        if (talkedToOctie == "true")
        {
            crowd.GetComponent<TheatreInteractable>().d = d1;

            // Any inventory entry equal to Lighter overrides the d1 just assigned with d2.
            for (int i = 0; i < FindObjectOfType<Inventory>().Items.Count; i++)
            {
                if (FindObjectOfType<Inventory>().Items[i] == Lighter)
                {
                    crowd.GetComponent<TheatreInteractable>().d = d2;
                }
            }
        }

        // Integer Range excludes the upper bound, so rnd is 0, 1 or 2, always a valid index into
        // positions.
        int rnd = UnityEngine.Random.Range(0, 3);
        crowd.GetComponentInChildren<TextPoint>().transform.position = positions[rnd];
        checkColor();

        // Exact float comparison: any saved clamX other than -7.56, including the 0 GetFloat
        // returns for a missing key, starts the clam at x 9.45 and walks it in to x 5; otherwise
        // it walks to x -7.
        if(PlayerPrefs.GetFloat("clamX") != -7.56f)
        {
            transform.position =  new Vector2(9.45f, -3.89f);
            Destination = new Vector3(5f, -3.89f, 0f);
        }
        else
        {
            Destination = new Vector3(-7f, -4.44f, 0f);
        }

        lookAtDestination();
    }

    private void checkColor()
    {
        // The three checks are independent, so a position matching no entry leaves the previous
        // colour.
        if(crowd.GetComponentInChildren<TextPoint>().transform.position == positions[0])
        {
            crowd.GetComponent<TheatreInteractable>().textColor = c1;
        }
        if (crowd.GetComponentInChildren<TextPoint>().transform.position == positions[1])
        {
            crowd.GetComponent<TheatreInteractable>().textColor = c2;
        }
        if (crowd.GetComponentInChildren<TextPoint>().transform.position == positions[2])
        {
            crowd.GetComponent<TheatreInteractable>().textColor = c3;
        }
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
       
       

        anim.SetBool("Walking", walking);


        anim.SetBool("Talking", dMan.talking);
        // Movement runs before click handling, so a new target takes effect next frame;
        // checkIfWalking then compares this frame's position with last frame's.
        movePlayer();

        setDestination();

        checkIfWalking();

        layerMode();

        // Every left click also re-rolls the crowd text position and colour, whatever
        // setDestination did with it.
        if(Input.GetMouseButtonDown(0))
        {
            int rnd = UnityEngine.Random.Range(0, 3);
            crowd.GetComponentInChildren<TextPoint>().transform.position = positions[rnd];
            checkColor();
        }
    }

    private void layerMode()
    {
        // Depth follows height as z = y + 5: y = -4 gives z 1, y = 1 gives z 6.
        transform.position = new Vector3(transform.position.x, transform.position.y, transform.position.y + 5);

        // Scale is -z/12 + 1.8: z 1 gives about 1.72, z 6 gives 1.3, so the clam grows lower on
        // screen. The magnitude is rebuilt from position each frame, so the flip below never
        // accumulates.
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

    private void checkIfWalking()
    {
        curPos = transform.position;

        // One still frame counts as stopped; arrival also needs x exactly equal to Destination.x,
        // which MoveTowards reaches within one step.
        if(curPos == lastPos)
        {
            walking = false;
            // On arrival at "Go to bar" the club scene is loaded; the general block below still
            // runs for the same interactable that frame.
            if (interactable != null && interactable.name == "Go to bar" && interacted == false)
            {
                if (Destination.x == transform.position.x)
                {
                    FindObjectOfType<LevelManager>().LoadScene("InsideClub");
                }
            }
            if (interactable != null && interacted == false)
            {
                if (Destination.x == transform.position.x)
                {
                    
                    direction = interactable.direction;

                    if (interactable.name == "Go Backstage")
                    {
                        FindObjectOfType<LevelManager>().LoadScene("Backroom");
                    }

                    // Items and examine points speak their monologue, NPCs start at dialogue node
                    // 0; either path sets interacted so it runs once.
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
            walking = true;
        }

        lastPos = curPos;
    }

    private void movePlayer()
    {
        // Distance per frame: at speed 4 and 60 frames per second, about 0.067 units.
        float step = speed * Time.deltaTime;

        if (Destination != transform.position)
        {
            // Keeping current y and z moves only x, and MoveTowards never overshoots the target.
            transform.position = Vector3.MoveTowards(transform.position, new Vector3(Destination.x, transform.position.y, transform.position.z), step);
        }
    }

    private void cancelInteraction()
    {
        // Closes the manager's dialogue through the interactable before dropping the reference.
        if (interactable != null)
        {
            interactable.cancelDia();
            interactable = null;
        }
    }

    private void GetMatches()
    {
        // Returns early when Lighter is already held, so it is granted at most once.
        for (int i = 0; i < FindObjectOfType<Inventory>().Items.Count; i++)
        {
            if (FindObjectOfType<Inventory>().Items[i] == Lighter)
            {
                return;
            }
        }
        // Adds to the list and drawer, announces it via the alert, and switches the crowd to d2.
        FindObjectOfType<Inventory>().Items.Add(Lighter);
        FindObjectOfType<DrawerScript>().AddItem(Lighter, true);
        FindObjectOfType<Alert>().Text.text = "" + Lighter.name + " added to inventory.";
        FindObjectOfType<Alert>().Play();
        crowd.GetComponent<TheatreInteractable>().d = d2;
    }

    private void setDestination()
    {

        if (Input.GetMouseButtonDown(0))
        {
            Vector3 mousePos = Input.mousePosition;
            // z of 10 is the camera distance ScreenToWorldPoint uses.
            mousePos.z = 10f;

            // Clicks advance dialogue only while standing still, with dialogue active and no
            // option buttons (tag "Button") shown; with buttons up the click belongs to them.
            if (walking == false && dMan.dialogueActive == true && GameObject.FindGameObjectsWithTag("Button").Length == 0)
            {

                // These read the line still on screen, before skipSentence advances it: one line
                // stops the music and sets StopDancing, "Sorry." restarts it, and the third grants
                // Lighter.
                if (dMan.dText.text == "And the place is packed! Like sardines in a can!")
                {
                    StopDancing = true;
                    FindObjectOfType<MusicManager>().GetComponent<AudioSource>().Stop();
                }

                if (dMan.dText.text == "Sorry.")
                {
                    StopDancing = false;
                    FindObjectOfType<MusicManager>().GetComponent<AudioSource>().Play();
                }

                if(dMan.dText.text == "Ah, fine! Maybe this will make you lighten up!")
                {
                    GetMatches();
                }

                dMan.skipSentence();

                // If the sentence has finished and no option buttons appeared, the interaction
                // ends.
                if (dMan.IsSentenceDone() && GameObject.FindGameObjectsWithTag("Button").Length == 0)
                    {
                        cancelInteraction();
                    }

            }
                else if(GameObject.FindGameObjectsWithTag("Button").Length == 0 && !drawer._IdleDown)
                {
                    // Only clicks more than 2.9 world units below the drawer walk; with the drawer
                    // at y 1, world y under -1.9 qualifies.
                    if (Camera.main.ScreenToWorldPoint(mousePos).y < drawer.transform.position.y - 2.9)
                    {

                    Destination = new Vector3(Camera.main.ScreenToWorldPoint(mousePos).x, transform.position.y, transform.position.z);
                        lookAtDestination();  
        
                        resetEmotion();
                        anim.SetBool("Sitting", false);
                        cancelInteraction();

                    }
                }
        }

        if(Input.GetMouseButtonDown(1))
        {
            // A zero-direction raycast returns the collider under the cursor point.
            RaycastHit2D hit = Physics2D.Raycast(Camera.main.ScreenToWorldPoint(Input.mousePosition), Vector2.zero);

            if(hit.collider != null && GameObject.FindGameObjectsWithTag("Button").Length == 0)
            {
                // Clearing first makes the interactable == null checks pass for the hit, and the
                // distinct tags let at most one branch run.
                cancelInteraction();
                if (hit.collider.gameObject.tag == "ITEM IN DRAWER" && interactable == null)
                {
                    // Drawer items speak at once without walking: interObj voices the clicked
                    // item's monologue, the drawer toggles, the popup goes, and return skips the
                    // other tags.
                    interactable = interObj.GetComponent<TheatreInteractable>();
                    interacted = false;
                    interactable.target1 = gameObject;
                    interactable.target2 = gameObject;
                    interactable.dialogueChoices = false;
                    interactable.done = false;
                    interactable.Interact(hit.collider.GetComponent<Interactable>().monologue);
                    interacted = true;
                    drawer.CloseOrOpen();
                    interactable.destroyPopup();
                    return;
               }

                if(hit.collider.gameObject.tag == "ITEM" && interactable == null)
                {
                    // Items walk to the target, and arrival speaks the monologue because
                    // dialogueChoices is false.
                    interactable = hit.collider.GetComponent<TheatreInteractable>();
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

                if (hit.collider.gameObject.tag == "EXAMINE" && interactable == null)
                {
                    interactable = hit.collider.GetComponent<TheatreInteractable>();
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

                if (hit.collider.gameObject.tag == "NPC" && interactable == null)
                {
                    interactable = hit.collider.GetComponent<TheatreInteractable>();
                    interacted = false;
                    // NPCs speak as target1 with the clam as target2; dialogueChoices true makes
                    // arrival start node 0.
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

    private void resetEmotion()
    {
        Emotion = "Normal";
    }

    private void lookAtDestination()
    {
        // A destination at exactly the current x counts as left, 0.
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
