/*
 * Controls the player clam in the night building scene. Each frame, Update turns the Emotion
 * string into animator flags, moves the clam along x toward Destination and handles mouse clicks,
 * then fits its height, depth and scale to the ground. Left clicks either advance the active
 * dialogue, firing scripted events keyed on the exact line on screen, or set a new walk target.
 * Right clicks raycast for tagged objects and store the hit as interactable. When the clam stops
 * at that target, checkIfWalking starts a monologue or dialogue, or branches to scene loads and
 * the book or knife screens, with progress kept across scenes in PlayerPrefs keys such as
 * TalkedToCop.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class NightBuildingClam : MonoBehaviour
{
    //Walking
    Vector3 Destination;
    public float speed = 4f;
    /// <summary>
    /// curPos and lastPos are compared once per frame; an unchanged position means the clam has
    /// stopped.
    /// </summary>
    Vector3 curPos;
    Vector3 lastPos;
    bool walking;
    /// <summary>
    /// 1 faces right, which layerMode shows by making the x scale negative; 0 faces the other way.
    /// </summary>
    int direction = 1;
    /// <summary>
    /// Update only matches "Normal", "Angry", "Sad" and "Schocked"; any other string leaves the
    /// emotion flags as they were.
    /// </summary>
    public string Emotion = "Normal";

    Animator anim;

    [HideInInspector]
    public NightBuildingInteractable interactable;
    /// <summary>
    /// Set true once the interaction has started, so checkIfWalking does not start it again on
    /// every still frame.
    /// </summary>
    public bool interacted;
    NightBuildingManager dMan;
    DrawerScript drawer;
    Inventory inv;

    public AudioClip m;

    public GameObject cop;
    public GameObject knot;
    public GameObject actualKnot;
    public GameObject allInteractables;
    public GameObject book;
    public GameObject bookItem;
    public GameObject knifeItem;
    public GameObject backArrow;
    public Dialogue d1;
    public Dialogue d2;
    public GameObject knifeScreen;
    public GameObject knifeScreenDial;
    public GameObject afterKnifeScreen;
    public Dialogue afterKnifeD1;
    public GameObject afterKnifeScreenDial;
    public GameObject cop2;
    public GameObject copArm;
    public GameObject criminalArm;
    public GameObject copCar;
    public GameObject fullCop;
    public GameObject fullCriminal;
    public GameObject knotInter;
    public GameObject ropeOnGround;
    public GameObject ropeItem;
    Alert alert;


    public NightBuildingInteractable temp;
    /// <summary>
    /// Update reads indexes 0 to 3: the first three must all be in the inventory, and the fourth
    /// carries the interactable for the closing scene.
    /// </summary>
    public GameObject[] requiredItems;
    bool beginning = true;
    float timer = 1f;

    void Awake(){
        // TalkedToCop is 1 after the "Hang tight" line and 2 after the "....." line; either way
        // the knot gets the same monologue that setDestination gives it at 0 to 1.
        if (PlayerPrefs.GetInt("TalkedToCop") == 1 || PlayerPrefs.GetInt("TalkedToCop") == 2){
            knot.GetComponent<NightBuildingInteractable>().monologue = new string[]{"+I wouldn't even know how to start!", "+I need some help before I can untie that thing."};
        }

        // Starting Destination at the current position keeps movePlayer still when the scene
        // loads.
        Destination = transform.position;
        anim = GetComponent<Animator>();
        dMan = FindObjectOfType<NightBuildingManager>();
        drawer = FindObjectOfType<DrawerScript>();
        alert = FindObjectOfType<Alert>();
        inv = FindObjectOfType<Inventory>();
        timer = Time.time + 1;

    }

    /// <summary>
    /// Closes the book view opened by bookOnKnot and starts the cop's d1 dialogue with choices at
    /// once, without walking there; interacted is set last so checkIfWalking does not start it a
    /// second time.
    /// </summary>
    public void backArrowDown()
    {
        book.SetActive(false);
        backArrow.SetActive(false);
        allInteractables.SetActive(true);
        drawer.gameObject.SetActive(true);
        GameObject[] allPopUps = GameObject.FindGameObjectsWithTag("Popup");
        for (int i = 0; i < allPopUps.Length; i++)
        {
            Destroy(allPopUps[i]);
        }
        cancelInteraction();
        // cancelInteraction has just cleared interactable, so the cop is assigned fresh here.
        interactable = cop.GetComponent<NightBuildingInteractable>();
        interacted = false;
        interactable.target1 = interactable.gameObject;
        interactable.target2 = this.gameObject;
        interactable.dialogueChoices = true;
        interactable.done = false;
        interactable.d = d1;
        resetEmotion();
        interactable.StartDialogue(0);
        interacted = true;
    }

    void Update()
    {

        //Animations

        //Emotions
		if (Emotion == "Normal"){
			anim.SetBool("ClamAngry", false);
			anim.SetBool("ClamSad", false);
			anim.SetBool("ClamSchocked", false);
		} else if(Emotion == "Angry"){
			anim.SetBool("ClamAngry", true);
			anim.SetBool("ClamSad", false);
			anim.SetBool("ClamSchocked", false);
		} else if(Emotion == "Sad"){
			anim.SetBool("ClamAngry", false);
			anim.SetBool("ClamSad", true);
			anim.SetBool("ClamSchocked", false);
		} else if(Emotion == "Schocked"){
			anim.SetBool("ClamAngry", false);
			anim.SetBool("ClamSad", false);
			anim.SetBool("ClamSchocked", true);
        }
        
        anim.SetBool("Walking", walking);

        // The talking animation follows the dialogue manager's talking flag directly.
        anim.SetBool("Talking", dMan.talking);



        // Order matters: movement, then click handling (which may change Destination), then the
        // still check against last frame; layerMode takes z from y before walkUpAndDown adjusts y
        // in the same frame.
        movePlayer();
        setDestination();
        checkIfWalking();
        layerMode();

        walkUpAndDown();

        //if the player has all the required items, end this scene
        if (doYouHaveItem(requiredItems[0]) && doYouHaveItem(requiredItems[1]) && doYouHaveItem(requiredItems[2]) && !interactable){
            interactable = requiredItems[3].GetComponent<NightBuildingInteractable>();
            interacted = false;
            interactable.target1 = cop;
            interactable.target2 = this.gameObject;
            interactable.dialogueChoices = false;
            interactable.done = false;
            dMan.NPCPitch = 1;
            // The clam walks to the closing interactable's target position, and the conversation
            // starts on arrival through checkIfWalking.
            Destination = interactable.targetPosition;
            lookAtDestination();
            
            if (FindObjectOfType<SteamScript>() != null)
		    {
			    FindObjectOfType<SteamScript>().UnlockSteamAchievement("medal_05");
		    }

        }




        // Polled every frame: once the cop car animator is in state copCar2, the full cop and
        // criminal are hidden.
        if (copCar.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("copCar2")){
            fullCop.SetActive(false);
            fullCriminal.SetActive(false);
        }
        

    }


    /// <summary>
    /// Two linear slopes in y. For x between -1 and 0.3, y = -4.2 + (x+1)*0.2/0.3, so x = -0.7
    /// gives -4.0. For x between 2.4 and 10, y = -3.375 + (x-2.4)*0.2, so x = 7.4 gives about
    /// -2.375. In the gap, y keeps its last value.
    /// </summary>
    void walkUpAndDown(){
        if(transform.position.x > -1)
        {
            if (transform.position.x < .3)
            {
                // Subtracting a negative product makes y rise as x grows.
                var walkDown = -4.2f - (transform.position.x - -1) / .3f * -.2f;
                transform.position = new Vector3(transform.position.x, walkDown, transform.position.z);
            }
        }
        if(transform.position.x > 2.4)
        {
            if (transform.position.x < 10)
            {
                var walkUp = -3.375084f - (transform.position.x - 2.4f) / 10 * -2f;
                transform.position = new Vector3(transform.position.x, walkUp, transform.position.z);
            }
        }
        

    }


    /// <summary>
    /// Lower on screen gives a smaller z and a larger scale. For example, y = -4 gives z = 1 and a
    /// scale of 1.7 - 1/15, about 1.633.
    /// </summary>
    void layerMode()
    {
        transform.position = new Vector3(transform.position.x, transform.position.y, transform.position.y + 5);

        // The scale is rebuilt from z every frame, so the mirroring below never builds up across
        // frames.
        transform.localScale = new Vector3((-transform.position.z / 15) + 1.7f, (-transform.position.z / 15) + 1.7f, transform.localScale.z);

        if (direction == 1)
        {
            transform.localScale = new Vector3(transform.localScale.x * -1, transform.localScale.y, transform.localScale.z);
        }
        else
        {
            transform.localScale = new Vector3(transform.localScale.x, transform.localScale.y, transform.localScale.z);
        }
	}

    /// <summary>
    /// Targets the knot and walks to it; on arrival checkIfWalking picks the knot branch that fits
    /// the current items and TalkedToCop.
    /// </summary>
    public void gotoKnot()
    {
        interactable = knotInter.GetComponent<NightBuildingInteractable>();
        interacted = false;
        interactable.target1 = this.gameObject;
        interactable.target2 = this.gameObject;
        interactable.dialogueChoices = false;
        interactable.done = false;
        Destination = interactable.targetPosition;
        lookAtDestination();
        resetEmotion();
    }


     /// <summary>
     /// Swaps the scene for the book view and removes every Popup-tagged object; backArrowDown
     /// reverses this.
     /// </summary>
     public void bookOnKnot()
    {
        book.SetActive(true);
        backArrow.SetActive(true);
        allInteractables.SetActive(false);
        drawer.gameObject.SetActive(false);
        GameObject[] allPopUps = GameObject.FindGameObjectsWithTag("Popup");
        for (int i = 0; i < allPopUps.Length; i++)
        {
            Destroy(allPopUps[i]);
        }
        cancelInteraction();

    }

    /// <summary>
    /// Opens the knife screen and plays its monologue straight away, with the cop as target1 and
    /// NPC pitch 1.
    /// </summary>
    public void knifeOnKnot()
    {
        knifeScreen.SetActive(true);
        allInteractables.SetActive(false);
        drawer.gameObject.SetActive(false);
        GameObject[] allPopUps = GameObject.FindGameObjectsWithTag("Popup");
        for (int i = 0; i < allPopUps.Length; i++)
        {
            Destroy(allPopUps[i]);
        }
        cancelInteraction();
        interactable = knifeScreenDial.GetComponent<NightBuildingInteractable>();
        interacted = false;
        interactable.target1 = cop;
        interactable.target2 = this.gameObject;
        interactable.dialogueChoices = false;
        interactable.done = false;
        dMan.NPCPitch = 1;
        interactable.Interact(interactable.monologue);
        interacted = true;

    }



    /// <summary>
    /// Still means the position is exactly equal to last frame's; the interaction only starts then,
    /// and only once because of interacted.
    /// </summary>
    void checkIfWalking(){
        curPos = transform.position;
        if (curPos == lastPos){
            walking = false;
            if (interactable != null && !interacted){
				// The exact x comparison with the child TextPoint decides whether the clam counts
				// as arrived at the interactable.
				if (Destination.x == GetComponentInChildren<TextPoint>().transform.position.x) {
					direction = interactable.direction;
                    // Before loading Night Street, both branches store x -5.55 for the next scene;
                    // holding the rope also records TalkedToCop 3.
                    if (interactable.name == "Go to Main Street" && !doYouHaveItem(ropeItem)){
                        PlayerPrefs.SetFloat("clamX", -5.55f);
                        FindObjectOfType<LevelManager>().LoadScene("Night Street");
                    }else if (interactable.name == "Go to Main Street" && doYouHaveItem(ropeItem)){
                        PlayerPrefs.SetFloat("clamX", -5.55f);
                        PlayerPrefs.SetInt("TalkedToCop", 3);
                        FindObjectOfType<LevelManager>().LoadScene("Night Street");
                    } else if (interactable.name == "Knot" && doYouHaveItem(bookItem) && PlayerPrefs.GetInt("TalkedToCop") != 2){
                        bookOnKnot();
                    } else if (interactable.name == "Knot" && doYouHaveItem(knifeItem) && PlayerPrefs.GetInt("TalkedToCop") == 2){
                        knifeOnKnot();
                    }else if (!interactable.dialogueChoices){
						interactable.Interact (interactable.monologue);
						interacted = true;
					}else {
						interactable.StartDialogue(0);
						interacted = true;
					}
				}
			}
		} else {
			walking = true;
		}
		// Saved after the comparison, ready for the next frame.
		lastPos = curPos;


	}

	/// <summary>
	/// At speed 4 and 60 frames per second the step is about 0.067 units. MoveTowards stops exactly
	/// on Destination.x without overshooting.
	/// </summary>
	void movePlayer(){
		float step = speed * Time.deltaTime;
		if (Destination.x != transform.position.x)
			transform.position = Vector3.MoveTowards(transform.position, new Vector3(Destination.x, transform.position.y, transform.position.z), step);
	}

	/// <summary>
	/// Ends the current interaction's dialogue before clearing it; does nothing when interactable
	/// is null.
	/// </summary>
	void cancelInteraction(){
		if (interactable != null) {
			interactable.cancelDia ();
			interactable = null;
		}
	}

    /// <summary>
    /// Linear search of Inventory.Items by object reference.
    /// </summary>
    bool doYouHaveItem(GameObject item){
        for (int i = 0; i < FindObjectOfType<Inventory>().Items.Count; i++){
            if (FindObjectOfType<Inventory>().Items[i] == item){
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Adds each item only once; a duplicate returns early with no drawer entry and no alert.
    /// </summary>
    void GetItem(GameObject item){
        for (int i = 0; i < FindObjectOfType<Inventory>().Items.Count; i++){
            if (FindObjectOfType<Inventory>().Items[i] == item){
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
		if (Input.GetMouseButtonDown (0)) {
			Vector3 location = Input.mousePosition;
			location.z = 10;

			// This branch advances dialogue only when the clam is still, a dialogue is active and
			// no Button-tagged objects (choice buttons) exist. The text checks below match the
			// line on screen at the moment of the click.
			if (!walking && dMan.dialogueActive && GameObject.FindGameObjectsWithTag ("Button").Length == 0) {
                if (dMan.dText.text == "Time for a break-in."){
                    FindObjectOfType<LevelManager>().LoadScene("BreakInCutscene1");
                }
                // Moves TalkedToCop from 0 to 1 and gives the knot its "need help" monologue.
                if (dMan.dText.text == "Hang tight, I'll see if I can figure something out." && PlayerPrefs.GetInt("TalkedToCop") == 0){
                    PlayerPrefs.SetInt("TalkedToCop", 1);
                    knot.GetComponent<NightBuildingInteractable>().monologue = new string[]{"+I wouldn't even know how to start!", "+I need some help before I can untie that thing."};

                }
                // Leaves the knife screen for the after-knife screen and starts cop2's
                // afterKnifeD1 dialogue at once.
                if (dMan.dText.text == "Yeah, they wouldn't scam you twice.")
                {
                    knifeScreen.SetActive(false);
                    allInteractables.SetActive(false);
                    drawer.gameObject.SetActive(true);
                    afterKnifeScreen.SetActive(true);
                    cancelInteraction();
                    interactable = cop2.GetComponent<NightBuildingInteractable>();
                    interacted = false;
                    interactable.target1 = interactable.gameObject;
                    interactable.target2 = this.gameObject;
                    interactable.dialogueChoices = true;
                    interactable.done = false;
                    interactable.d = afterKnifeD1;
                    resetEmotion();
                    interactable.StartDialogue(0);
                    interacted = true;
                }
                if (dMan.dText.text == "I'm free! I'm finally free!")
                {
                    copArm.GetComponent<Animator>().Play("PoliceArmUp");
                }
                if (dMan.dText.text == "Joink.")
                {
                    criminalArm.GetComponent<Animator>().Play("CriminalSad");
                }
                if (dMan.dText.text == "Aw.")
                {
                   copCar.GetComponent<Animator>().Play("copCar1");
                }
                if (dMan.dText.text == "Burglary, I'm one step closer!")
                {
                   copCar.GetComponent<Animator>().Play("copCar10");
                }
                if (dMan.dText.text == "The point is, cheese is the key.")
                {
                    // Records the Criminal flag and announces the code with the inventory's sound
                    // and the alert.
                    PlayerPrefs.SetString("Criminal", "true");
                    FindObjectOfType<Inventory>().GetComponent<AudioSource>().Play();
                    alert.Text.text = "Code discovered: 'Disagree, and then cheese.'";
                    alert.Play(); 
                }
                if (dMan.dText.text == "Oh boy, a skip rope!")
                {
                    copCar.GetComponent<Animator>().Play("copCar12");
                    // Swaps the knot tool for the rope: the tool leaves the inventory, the ground
                    // rope is destroyed and the rope item is added.
                    inv.destroyItem("Universal Knot Opening Tool");
                    Destroy(ropeOnGround);
                    GetItem(ropeItem);
                }
                if (dMan.dText.text == "No luck?" && FindObjectOfType<SteamScript>() != null){
                    FindObjectOfType<SteamScript>().UnlockSteamAchievement("medal_13");
                }
                
                
                // Called for its effect on the dialogue; the empty body ignores the return value.
                if (dMan.skipSentence()) {

				}
				// Once the sentence has finished and no choice buttons are showing, the
				// interaction is closed.
				if (dMan.IsSentenceDone() && GameObject.FindGameObjectsWithTag ("Button").Length == 0) {
					cancelInteraction ();

				}
				if(!dMan.dialogueActive && GameObject.FindGameObjectsWithTag("Button").Length == 0)
				{
					cancelInteraction();
				}

			} else if (GameObject.FindGameObjectsWithTag ("Button").Length == 0 && !drawer._IdleDown) {
				// Only clicks more than 2.9 world units below the drawer count, and only on the
				// main or after-knife screen.
				if (Camera.main.ScreenToWorldPoint (location).y < drawer.transform.position.y - 2.9){
                    if (allInteractables.activeSelf || afterKnifeScreen.activeSelf){
                        Destination = new Vector3 (Camera.main.ScreenToWorldPoint (location).x, transform.position.y, transform.position.z);
                        lookAtDestination ();
                        resetEmotion();
                        anim.SetBool ("Sitting", false);
                        cancelInteraction ();

                    }
				}

			}
            // Outside the dialogue branch, so any left click while this line shows runs it: the
            // cop switches to d2, the knot is destroyed, and TalkedToCop and KnotShopBoy become 2.
            if (dMan.dText.text == ".....................")
            {
                cop.GetComponent<NightBuildingInteractable>().d = d2;
                cancelInteraction();
                cop.GetComponent<Animator>().SetBool("Talking", false);
                Destroy(actualKnot);
                PlayerPrefs.SetInt("TalkedToCop", 2);
                PlayerPrefs.SetInt("KnotShopBoy", 2);
            }
        }

		//Interactibles
		if (Input.GetMouseButtonDown (1) && interactable == null) {
			// A zero-length ray at the cursor's world point returns the collider under the mouse.
			RaycastHit2D hit = Physics2D.Raycast (Camera.main.ScreenToWorldPoint (Input.mousePosition), Vector2.zero);
			if (hit.collider != null && GameObject.FindGameObjectsWithTag ("Button").Length == 0) {

				cancelInteraction ();
				// Stops any walk in progress before the new target is chosen.
				Destination = transform.position;

                // Items in the drawer are spoken through the shared temp interactable, using the
                // monologue on the hit object's Interactable component, and the drawer is toggled.
                if (hit.collider.gameObject.tag == "ITEM IN DRAWER" && interactable == null) {
                    interactable = temp;
					interacted = false;
					interactable.target1 = this.gameObject;
					interactable.target2 = this.gameObject;
					interactable.dialogueChoices = false;
					interactable.done = false;
					interactable.Interact (hit.collider.GetComponent<Interactable> ().monologue);
					interacted = true;
					drawer.CloseOrOpen ();
					interactable.destroyPopup ();
				} else if (hit.collider.gameObject.tag == "ITEM"  && interactable == null) {
                    interactable = hit.collider.GetComponent<NightBuildingInteractable>();
					interacted = false;
					interactable.target1 = this.gameObject;
					interactable.target2 = this.gameObject;
					interactable.dialogueChoices = false;
					interactable.done = false;
                    Destination = interactable.targetPosition;
					lookAtDestination ();
                    resetEmotion();

				}

				// The Rope examine uses the cop as target1 with pitch 1; other EXAMINE objects
				// talk to the clam itself.
				if (hit.collider.gameObject.tag == "EXAMINE") {
                    if (hit.collider.gameObject.name == "Rope"){
                        if (interactable == null)
                        {
                            interactable = cop.GetComponent<NightBuildingInteractable>();

                            interactable = hit.collider.GetComponent<NightBuildingInteractable>();
                            interacted = false;
                            interactable.target1 = cop;
                            interactable.target2 = this.gameObject;
                            interactable.dialogueChoices = false;
                            interactable.done = false;
                            dMan.NPCPitch = 1;
                            Destination = interactable.targetPosition;
                            lookAtDestination();
                        }
                    }
                    else if (interactable == null)
                    {
                        interactable = hit.collider.GetComponent<NightBuildingInteractable>();
                        interacted = false;
                        interactable.target1 = this.gameObject;
                        interactable.target2 = this.gameObject;
                        interactable.dialogueChoices = false;
                        interactable.done = false;
                        Destination = interactable.targetPosition;
                        lookAtDestination();
                        resetEmotion();

                    }
				}
				// NPCs start a dialogue with choices and speak as target1.
				if (hit.collider.gameObject.tag == "NPC" && interactable == null) {
				
					interactable = hit.collider.GetComponent<NightBuildingInteractable>();
					interacted = false;
					interactable.target1 = interactable.gameObject;
					interactable.target2 = this.gameObject;
					interactable.dialogueChoices = true;
					interactable.done = false;
					Destination = interactable.targetPosition;
					lookAtDestination ();
                    resetEmotion();

				}

			}
		}

		
	}

	void resetEmotion(){
		Emotion = "Normal";
	}

	/// <summary>
	/// When the destination x equals the current x, direction becomes 0.
	/// </summary>
	void lookAtDestination(){
		if (Destination.x > transform.position.x)
			direction = 1;
		else
			direction = 0;
	}

}
