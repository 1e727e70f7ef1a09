/*
 * Drives a point-and-click character in the night cafe scene. Each frame it turns the Emotion
 * string and the walking and talking state into Animator bools, slides the character along x
 * toward Destination, derives y from x, and then derives z and scale from y. When the character
 * stops at an interactable's target, it starts that interaction. Left clicks either advance the
 * NightCafeManager dialogue, with scene loads and PlayerPrefs writes keyed on exact lines of text,
 * or pick a new floor destination. Right clicks raycast for tagged objects and wire their
 * NightCafeInteractable to this character. Awake restores position and a pending Billy
 * conversation from the saved "clamX" and "PrevScene" values.
 */
using UnityEngine;

public class NightCafeClam : MonoBehaviour {
    /// <summary>
    /// Horizontal speed in world units per second, fed to MoveTowards by movePlayer.
    /// </summary>
    public float speed = 4.0f;
    /// <summary>
    /// Only the x of Destination drives movement, because movePlayer keeps the current y and z.
    /// </summary>
    Vector3 Destination;
    /// <summary>
    /// 1 means facing right, set when Destination.x is greater than the current x; layerMode
    /// mirrors the sprite for 1.
    /// </summary>
    int direction = 1;
    Vector3 curPos;
    Vector3 lastPos;
    bool walking = false;
    /// <summary>
    /// Update matches this exactly against "Normal", "Angry", "Sad" and "Schocked"; any other value
    /// leaves the emotion bools as they were.
    /// </summary>
    public string Emotion = "Normal";
    Animator anim;
    /// <summary>
    /// The object being approached or talked to. Null means the character is free: the item check
    /// in Update and right-click targeting only wire a new interactable while it is null.
    /// </summary>
    [HideInInspector]public NightCafeInteractable interactable;
    /// <summary>
    /// Set once the interaction has started, so checkIfWalking does not restart it on every frame
    /// the character stands still.
    /// </summary>
    public bool interacted;
    NightCafeManager dMan;
    DrawerScript drawer;
    Inventory inv;
    float timer = 0.0f;
    public AudioClip m;
    public AudioClip cm;
    public GameObject Billy;
    public GameObject hookItem;
    public Dialogue d1;
    public GameObject tellTheStory;
    public GameObject temp;
    Alert alert;
    /// <summary>
    /// While true, Update skips setDestination, so clicks are ignored. Awake sets it for the Billy
    /// resume, and checkIfWalking clears it once the interaction starts.
    /// </summary>
    bool locked = false;

    /// <summary>
    /// The first three entries are checked against the inventory and the fourth supplies the
    /// interactable to walk to, so the array needs at least four entries.
    /// </summary>
    public GameObject[] requiredItems;

    // Use this for initialization
    void Awake () {
        // The branch depends on whether hookItem is already held. doYouHaveItem finds the
        // Inventory itself, because inv is only assigned at the end of Awake.
        if (!doYouHaveItem(hookItem))
        {
            // TalkedToBilly is reset to 0 here, before it is read below.
            PlayerPrefs.SetInt("TalkedToBilly", 0);
            // A saved clamX of 0 counts as no saved position, and the character walks toward x
            // -6.53 from where the scene placed it.
            if (PlayerPrefs.GetFloat("clamX") != 0)
            {
                if (PlayerPrefs.GetInt("TalkedToBilly") == 2)
                {
                    Billy.GetComponent<NightCafeInteractable>().d = d1;
                }
                // The saved value is compared with exact float equality. Only these three values
                // move the character; any other nonzero value keeps the scene position and targets
                // x -6.53.
                if (PlayerPrefs.GetFloat("clamX") == 3.6f)
                {
                    Destination = new Vector3(3.6f, 0.9f, 0);
                    transform.position = new Vector3(PlayerPrefs.GetFloat("clamX"), transform.position.y, transform.position.z);
                }
                else if (PlayerPrefs.GetFloat("clamX") == -8.2f)
				{
                    Destination = new Vector3(-6.53f, 0.9f, 0);
                    transform.position = new Vector3(PlayerPrefs.GetFloat("clamX"), transform.position.y, transform.position.z);
                }
				else if (PlayerPrefs.GetFloat("clamX") == -2.7f)
                {
                    // Billy resume: input is locked, Billy's interactable is pointed at both
                    // participants with choices enabled, and Destination becomes Billy's
                    // targetPosition, replacing the value just set. checkIfWalking then opens the
                    // dialogue on arrival.
                    locked = true;
                    Destination = new Vector3(-2.7f, -3.85f, 0);
                    transform.position = new Vector3(PlayerPrefs.GetFloat("clamX"), transform.position.y, transform.position.z);
                    interactable = Billy.GetComponent<NightCafeInteractable>();

                    interacted = false;
                    // target1 is the NPC and target2 this character; Interact passes both to the
                    // manager's SetDialogues.
                    interactable.target1 = interactable.gameObject;
                    interactable.target2 = gameObject;
                    interactable.dialogueChoices = true;
                    interactable.done = false;

                    Destination = interactable.targetPosition;
                    resetEmotion();
                    Billy.GetComponent<NightCafeInteractable>().d = d1;
				}
                else
                {
                    Destination = new Vector3(-6.53f, 0.9f, 0);
                }
            }
            else
            {
                Destination = new Vector3(-6.53f, 0.9f, 0);
            }
        }
        else
        {
            // With the hook already held, the Billy resume also requires PrevScene to be
            // "MiddleOfTheGame". If no branch here matches, Destination keeps its default zero
            // vector and the character walks toward x 0.
            if (PlayerPrefs.GetFloat("clamX") == 3.6f)
            {
                Destination = new Vector3(3.6f, 0.9f, 0);
                transform.position = new Vector3(PlayerPrefs.GetFloat("clamX"), transform.position.y, transform.position.z);
            }
            else if (PlayerPrefs.GetFloat("clamX") == -8.2f)
            {
                Destination = new Vector3(-6.53f, 0.9f, 0);
                transform.position = new Vector3(PlayerPrefs.GetFloat("clamX"), transform.position.y, transform.position.z);
            }
            else if (PlayerPrefs.GetFloat("clamX") == -2.7f && PlayerPrefs.GetString("PrevScene") == "MiddleOfTheGame")
            {
                locked = true;
                Destination = new Vector3(-2.7f, -3.85f, 0);
                transform.position = new Vector3(PlayerPrefs.GetFloat("clamX"), transform.position.y, transform.position.z);
                interactable = Billy.GetComponent<NightCafeInteractable>();

                interacted = false;
                interactable.target1 = interactable.gameObject;
                interactable.target2 = gameObject;
                interactable.dialogueChoices = true;
                interactable.done = false;

                Destination = interactable.targetPosition;
                resetEmotion();
                Billy.GetComponent<NightCafeInteractable>().d = d1;
            }
        }

		// These lookups run after the position branches. Update needs anim and dMan to be
		// non-null.
		anim = GetComponent<Animator>();
        dMan = FindObjectOfType<NightCafeManager>();
        drawer = FindObjectOfType<DrawerScript>();
        alert = FindObjectOfType<Alert>();
        inv = FindObjectOfType<Inventory>();
	}
	
	// Update is called once per frame
	void Update () {
        // The Animator parameter is spelled "ClamSchocked", so the controller's parameter name
        // must match it.
        if (Emotion == "Normal"){
            anim.SetBool("ClamAngry", false);
            anim.SetBool("ClamSad", false);
            anim.SetBool("ClamSchocked", false);
        }else if(Emotion == "Angry"){
            anim.SetBool("ClamAngry", true);
            anim.SetBool("ClamSad", false);
            anim.SetBool("ClamSchocked", false);
        }else if (Emotion == "Sad"){
            anim.SetBool("ClamAngry", false);
            anim.SetBool("ClamSad", true);
            anim.SetBool("ClamSchocked", false);
        }else if (Emotion == "Schocked"){
            anim.SetBool("ClamAngry", false);
            anim.SetBool("ClamSad", false);
            anim.SetBool("ClamSchocked", true);
        }
        anim.SetBool("Walking", walking);
        anim.SetBool("Talking", dMan.talking);

        // Order per frame: move, possibly take a new click, compare position with last frame, then
        // recompute z and scale and finally y from x.
        movePlayer();

        if (!locked)
        {
            setDestination();
        }

        checkIfWalking();

        layerMode();

        walkUpAndDown();

        // Runs on every frame that all three items are held and nothing is engaged. It wires the
        // fourth object as a monologue and sends the character to its targetPosition, so the
        // monologue plays on arrival.
        if(doYouHaveItem(requiredItems[0]) && doYouHaveItem(requiredItems[1]) && doYouHaveItem(requiredItems[2]) && interactable == null)
        {
            interactable = requiredItems[3].GetComponent<NightCafeInteractable>();

            interacted = false;
            interactable.target1 = gameObject;
            interactable.target2 = gameObject;
            interactable.dialogueChoices = false;
            interactable.done = false;

            // A pitch of 1 is used for this monologue instead of an NPC's own pitch.
            dMan.NPCPitch = 1;
            Destination = interactable.targetPosition;
            lookAtDestination();

            // The achievement call is made only when a SteamScript exists in the scene.
            if (FindObjectOfType<SteamScript>() != null)
                FindObjectOfType<SteamScript>().UnlockSteamAchievement("medal_05");
        }
    }

    /// <summary>
    /// Linear scan comparing GameObject references in Inventory.Items. An empty list returns false.
    /// </summary>
    bool doYouHaveItem(GameObject item)
    {
        for(int i = 0; i < FindObjectOfType<Inventory>().Items.Count; i++)
        {
            if (FindObjectOfType<Inventory>().Items[i] == item)
                return true;
        }
        return false;
    }

    void walkUpAndDown()
    {
        // Linear map from x to y: x -9 gives -5.11, x 0 gives -3.31, and each 9 units of x raises
        // y by 1.8.
        float newY = -5.11f + ((transform.position.x + 9.0f)/9.0f * 1.8f);
        transform.position = new Vector3(transform.position.x, newY, transform.position.z);
    }

    void layerMode()
    {
        // z is y plus 5, and scale shrinks as z grows. For example, y -5.11 gives z -0.11 and
        // scale about 1.71, while y -3.31 gives z 1.69 and scale about 1.49.
        transform.position = new Vector3(transform.position.x, transform.position.y, transform.position.y + 5.0f);
        transform.localScale = new Vector3((-transform.position.z / 8.0f) + 1.7f, (-transform.position.z / 8.0f) + 1.7f, transform.localScale.z);
        // Scale is rebuilt from z every frame before this flip, so the mirroring never accumulates
        // across frames.
        if(direction == 1)
            transform.localScale = new Vector3(-transform.localScale.x, transform.localScale.y, transform.localScale.z);
        else
            transform.localScale = new Vector3(transform.localScale.x, transform.localScale.y, transform.localScale.z);
    }

    /// <summary>
    /// walking is true on any frame whose position differs from the previous frame's, including the
    /// y and z changes made by layerMode and walkUpAndDown.
    /// </summary>
    void checkIfWalking()
    {
        curPos = transform.position;
        if (curPos == lastPos)
        {
            walking = false;
            if(interactable != null)
            {
                if(!interacted)
                {
                    // Arrival test: the TextPoint child's x must equal Destination.x exactly, so a
                    // targetPosition only triggers if the character can come to rest with that
                    // child at that x.
                    if(Destination.x == GetComponentInChildren<TextPoint>().transform.position.x)
                    {
                        direction = interactable.direction;
                        // Exits are recognised by object name. Each one saves the clamX to use in
                        // the next scene and then loads that scene.
                        if (interactable.name == "Go to Main Street")
                        {
                            PlayerPrefs.SetFloat("clamX", 19.3f);
                            FindObjectOfType<LevelManager>().LoadScene("Night Street");
                        }
                        else if (interactable.name == "Go to Box Alley")
                        {
                            PlayerPrefs.SetFloat("clamX", -5.0f);
                            FindObjectOfType<LevelManager>().LoadScene("Night Alley");
                        }
                        else if (interactable.dialogueChoices == false)
                        {
                            interactable.Interact(interactable.monologue);
                            interacted = true;
                        }else if(interactable.name == "Billy" && PlayerPrefs.GetString("PrevScene") == "MiddleOfTheGame" && !doYouHaveItem(hookItem)){
                            interactable.StartDialogue(1000);
                            interacted = true;
                        }
                        else
                        {
                            interactable.StartDialogue(0);
                            interacted = true;
                        }
                        // Input is unlocked after any interaction starts, including the locked
                        // Billy resume.
                        locked = false;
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
        // For example, speed 4 at 60 fps gives a step of about 0.067 per frame, and MoveTowards
        // never overshoots the target x.
        float step = speed * Time.deltaTime;
        if(Destination.x != transform.position.x)
        {
            transform.position = Vector3.MoveTowards(transform.position, new Vector3(Destination.x, transform.position.y, transform.position.z), step);
        }
    }

    /// <summary>
    /// Cancels the dialogue through the interactable and clears the reference, which frees the
    /// character for the next target.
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
    /// Does nothing if the item is already held. Otherwise it adds the item to the inventory and
    /// drawer and shows an alert.
    /// </summary>
    void GetItem(GameObject item)
    {
        for(int i = 0; i < FindObjectOfType<Inventory>().Items.Count; i++)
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

    void setDestination()
    {
        if (Input.GetMouseButtonDown(0))
        {
            Vector3 target = Input.mousePosition;
            // ScreenToWorldPoint needs a depth, and 10 is used for it.
            target.z = 10;

            // A click advances dialogue only while the character is standing still, a dialogue is
            // active and no choice buttons tagged "Button" are on screen.
            if (!walking && dMan.dialogueActive && GameObject.FindGameObjectsWithTag("Button").Length == 0)
            {

                // These triggers compare the full displayed text exactly. Editing a line in the
                // dialogue data stops its trigger from firing.
                if (dMan.dText.text == "Time for a break-in.")
                {
                    FindObjectOfType<LevelManager>().LoadScene("BreakInCutscene1");
                }
                if(dMan.dText.text == "Well, here’s what I know...")
                {
                    tellTheStory.SetActive(true);
                }
                if(dMan.dText.text == "(SCREEN CUTS TO BLACK FOR A COUPLE SECONDS WITH THE TEXT CLAM MAN THEN PROCEEDED TO TELL BILLY THE STORY SO FAR)")
                {
                    tellTheStory.SetActive(false);
                }
                // TalkedToBilly becomes 1 before the scene change; the later "Sure thing" line
                // sets it to 2 and grants the hook.
                if(dMan.dText.text == "Lastly, I need a hook."){
                    PlayerPrefs.SetInt("TalkedToBilly", 1);
                    FindObjectOfType<LevelManager>().LoadScene("MiddleOfTheGame");
                }
                if (dMan.dText.text == "Sure thing, my dude."){
                    PlayerPrefs.SetInt("TalkedToBilly", 2);
                    GetItem(hookItem);
                }
                if (dMan.skipSentence())
                {

                }

                // After the manager has been advanced, a finished sentence or an inactive dialogue
                // with no buttons ends the interaction.
                if (dMan.IsSentenceDone() && GameObject.FindGameObjectsWithTag("Button").Length == 0)
                {
                    cancelInteraction();
                }

                if (!dMan.dialogueActive && GameObject.FindGameObjectsWithTag("Button").Length == 0)
                {
                    cancelInteraction();
                }
            }
            else
            {
                // Walking clicks are accepted only with no buttons showing, the drawer not
                // _IdleDown, and a world y more than 2.9 below the drawer. For example, with the
                // drawer at y 4, only clicks below y 1.1 count.
                if(GameObject.FindGameObjectsWithTag("Button").Length == 0 && !drawer._IdleDown)
                {
                    if(Camera.main.ScreenToWorldPoint(target).y < drawer.transform.position.y - 2.9){
                        // The current y and z are kept here; walkUpAndDown derives y from the new
                        // x anyway.
                        Destination = new Vector3(Camera.main.ScreenToWorldPoint(target).x, transform.position.y, transform.position.z);
                        lookAtDestination();
                        resetEmotion();
                        anim.SetBool("Sitting", false);
                        cancelInteraction();
                    }
                }
            }
            
        }
        // Right clicks pick a target only while the character is free.
        if (Input.GetMouseButtonDown(1) && interactable == null)
        {
            Vector2 mousePos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            // A raycast with a zero direction returns a collider overlapping the clicked point.
            RaycastHit2D hit = Physics2D.Raycast(mousePos, Vector2.zero);
            if (hit.collider != null)
            {
                if(GameObject.FindGameObjectsWithTag("Button").Length == 0)
                {
                    cancelInteraction();
                    // Setting Destination to the current position stops any walk before the new
                    // target is chosen.
                    Destination = transform.position;
                    // Drawer items play at once without walking. temp's interactable voices the
                    // monologue of the clicked object, which must carry an Interactable component,
                    // and then the drawer is toggled and any hover popup removed.
                    if (hit.collider.gameObject.tag == "ITEM IN DRAWER" && interactable == null)
                    {
                        interactable = temp.GetComponent<NightCafeInteractable>();

                        interacted = false;
                        interactable.target1 = gameObject;
                        interactable.target2 = gameObject;
                        interactable.dialogueChoices = false;
                        interactable.done = false;

                        interactable.Interact(hit.collider.GetComponent<Interactable>().monologue);
                        interacted = true;

                        drawer.CloseOrOpen();
                        interactable.destroyPopup();
                    }
                    else if (hit.collider.gameObject.tag == "ITEM" && interactable == null)
                    {
                        // ITEM and EXAMINE targets get the same setup: a monologue with this
                        // character as both targets, played on arrival at targetPosition.
                        interactable = hit.collider.GetComponent<NightCafeInteractable>();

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
                        interactable = hit.collider.GetComponent<NightCafeInteractable>();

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
                        // NPCs differ in that target1 is the NPC itself and dialogueChoices is on,
                        // so arrival starts a node dialogue.
                        interactable = hit.collider.GetComponent<NightCafeInteractable>();

                        interacted = false;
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

    void resetEmotion(){
        Emotion = "Normal";
    }

    /// <summary>
    /// Equal x counts as facing left (0).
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
