/*
 * Drives the player in the night street scene: on load it restores scene state and the player's x
 * from PlayerPrefs, then each frame it walks the player horizontally toward Destination. It snaps
 * y onto the street's slopes and fakes depth through z and scale. When the player stops, it fires
 * the pending interactable's dialogue or loads another scene. Mouse input feeds this loop: left
 * click advances dialogue or picks a new walk target, and right click raycasts to choose an
 * interactable to walk to. The entranced counter runs a one-time intro walk toward StartDial, and
 * free control is locked until the intro ends.
 */
using UnityEngine;

public class NightStreet : MonoBehaviour {

    public float speed = 4f;                // walking speed
    public string Emotion = "Normal";       // Player emotion according to the animator
    /// <summary>
    /// Only x is pursued by movePlayer; y and z are overwritten each frame by the slope and
    /// layering code.
    /// </summary>
    private Vector3 Destination;            // Where the player is walking to
    private Vector3 curPos;                 // Player's current position
    private Vector3 lastPos;                // Player's last position
    /// <summary>
    /// Derived from whether the position changed since last frame, not from the distance to
    /// Destination.
    /// </summary>
    private bool walking;                   // Is the player walking?
    private Animator anim;                  // Player's animator
    [HideInInspector]
    public NightStreetInteractable interactable;
    /// <summary>
    /// Set once the pending interaction has fired, so checkIfWalking does not restart it on every
    /// idle frame.
    /// </summary>
    public bool interacted;                 // have we interacted with the current interactable?
    /// <summary>
    /// 1 when facing right (x scale mirrored in layerMode), 0 otherwise.
    /// </summary>
    private int direction;
    private NightStreetManager dMan;
    private DrawerScript drawer;
    private int cutsceneID;
    private Inventory inv;
    /// <summary>
    /// Its NightStreetInteractable is borrowed to voice monologues of items clicked inside the
    /// drawer.
    /// </summary>
    public GameObject temp;
    public GameObject doorObj;
    public Dialogue d1;
    public AudioClip m;
    public AudioClip cm;
    public GameObject goToApartment;
    
    public GameObject StartDial;
    private int entranced; // 0 = nothing, 1 = stopped, 2 = cutscene should end
    /// <summary>
    /// Runs before any Update, so entranced is settled before the intro check in Update reads it.
    /// </summary>
    private void Awake()
    {
        // Once TalkedToCop reaches 3, the apartment exit object is removed from the scene.
        if (PlayerPrefs.GetInt("TalkedToCop") == 3)
        {
            Destroy(goToApartment);
        }
        // After the door has been entered once, the walk target for the door moves to x 3.68, the
        // same x restored below when returning here.
        if (PlayerPrefs.GetString("HaveEnteredDoor") == "true")
        {
            doorObj.GetComponent<NightStreetInteractable>().targetPosition = new Vector3(3.68f, 0f, 0f);
        }

        if (PlayerPrefs.GetString("Criminal") == "true") {
            doorObj.GetComponent<NightStreetInteractable>().d = d1;
        }
        //Restores the players position after a scene-switch

        if (PlayerPrefs.GetFloat("clamX") != 0)
        {
            // PlayerPrefs.GetFloat returns 0 for a missing key, so the outer check skips restoring
            // when no x was stored. Only these three exact float values reposition the player and
            // skip the intro (entranced = 2); any other stored value leaves entranced at 0.
            if (PlayerPrefs.GetFloat("clamX") == -5.55f)
            {
                transform.position = new Vector3(PlayerPrefs.GetFloat("clamX"), transform.position.y, transform.position.z);
                entranced = 2;
            }
            if (PlayerPrefs.GetFloat("clamX") == 19.3f)
            {
                transform.position = new Vector3(PlayerPrefs.GetFloat("clamX"), transform.position.y, transform.position.z);
                entranced = 2;
            }
            if (PlayerPrefs.GetFloat("clamX") == 3.68f)
            {
                transform.position = new Vector3(PlayerPrefs.GetFloat("clamX"), -3.9f, transform.position.z);
                entranced = 2;
            }
        }

        // Makes the player stand still on load instead of walking toward the zero vector.
        Destination = transform.position;
        anim = GetComponent<Animator>();
        dMan = FindObjectOfType<NightStreetManager>();
        drawer = FindObjectOfType<DrawerScript>();
        inv = FindObjectOfType<Inventory>();
    }

    /// <summary>
    /// Unknown Emotion strings leave the three emotion bools as they were on the previous frame.
    /// </summary>
    private void Update() {
        if (Emotion == "Normal") {
            anim.SetBool("ClamAngry", false);
            anim.SetBool("ClamSad", false);
            anim.SetBool("ClamSchocked", false);
        } else if (Emotion == "Angry") {
            anim.SetBool("ClamAngry", true);
            anim.SetBool("ClamSad", false);
            anim.SetBool("ClamSchocked", false);
        } else if (Emotion == "Sad") {
            anim.SetBool("ClamAngry", false);
            anim.SetBool("ClamSad", true);
            anim.SetBool("ClamSchocked", false);
        } else if (Emotion == "Schocked") {
            anim.SetBool("ClamAngry", false);
            anim.SetBool("ClamSad", false);
            anim.SetBool("ClamSchocked", true);
        }

        anim.SetBool("Walking", walking);
        anim.SetBool("Talking", dMan.talking);
        // movePlayer runs before checkIfWalking, so walking reflects this frame's movement.
        movePlayer();
        checkIfWalking();
        layerMode();
        walkUpAndDown();
        setDestination();

        //Cutscene shit
        if (entranced == 0)
        {
            // Runs only while entranced is 0, then sets it to 1, so the intro walk toward
            // StartDial starts exactly once. It ends when a dialogue line switches entranced to 2
            // in setDestination.
            interactable = StartDial.GetComponent<NightStreetInteractable>();
            interactable.target1 = this.gameObject;
            interactable.target2 = this.gameObject;
            interactable.dialogueChoices = false;
            interactable.done = false;

            Destination = interactable.targetPosition;
            lookAtDestination();
            resetEmotion();
            entranced = 1;
        }
    }

    //Makes player walk up-hill realistically
    private void walkUpAndDown() {
        // Three separate slope bands map x to y. Example for the first band: x = 0 gives -5.86 +
        // 5.86/3 ≈ -3.907, and +1 puts y at about -2.907.
        if (transform.position.x > -5.86f) {
            if (transform.position.x < 3) {
                float newYPOS = -5.86f + (transform.position.x - 5.86f) / 3f * -1;
                transform.position = new Vector3(transform.position.x, newYPOS + 1, transform.position.z);
            }
        }
        if (transform.position.x > 8.85f)
        {
            if (transform.position.x < 10f)
            {
                // Rises 0.5 in y per world unit; x = 9.85 gives -3.5781 + 0.5 = -3.0781.
                float newYPOS2 = -3.5781f + (transform.position.x - 8.85f) / 10f * 5f;
                transform.position = new Vector3(transform.position.x, newYPOS2, transform.position.z);
            }
        }
        if (transform.position.x > 13.2f)
        {
            if (transform.position.x < 16f)
            {
                // Falls 0.125 in y per unit; x = 14.8 gives -3.02973 - 0.2 = -3.22973.
                float newYPOSTWO = -3.02973f - (transform.position.x - 13.2f) / 16f * 2f;
                transform.position = new Vector3(transform.position.x, newYPOSTWO, transform.position.z);
            }
        }
    }

    //Fake z-layering using position and scale of the player
    private void layerMode() {
        // z is tied to y, so a player lower on screen gets a smaller z.
        transform.position = new Vector3(transform.position.x, transform.position.y, transform.position.y + 5);
        // Scale is rebuilt from z every frame, so the mirror flip below never accumulates.
        // Example: y = -3.9 gives z = 1.1 and scale 1.7 - 1.1/8 = 1.5625.
        transform.localScale = new Vector3(-transform.position.z / 8f + 1.7f, -transform.position.z / 8f + 1.7f, transform.localScale.z);

        if (direction == 1) {
            transform.localScale = new Vector3(-transform.localScale.x, transform.localScale.y, transform.localScale.z);
        } else {
            transform.localScale = new Vector3(transform.localScale.x, transform.localScale.y, transform.localScale.z);
        }
    }

    //Checks if the player is walking and, once arrived, handles the pending interaction
    private void checkIfWalking() {
        // Exact Vector3 equality with last frame's position means "stopped".
        curPos = transform.position;
        if (curPos == lastPos) {
            walking = false;
            if (interactable != null && !interacted) {
                // The interaction fires only when Destination.x exactly matches the x of the child
                // TextPoint.
                if (Destination.x == GetComponentInChildren<TextPoint>().transform.position.x) {
                    direction = interactable.direction;
                    // Scene exits are chosen by GameObject name; each one stores the x to restore
                    // in the target scene before loading it.
                    if (interactable.name == "Go to Cafe") {
                        PlayerPrefs.SetFloat("clamX", -8.2f);
                        FindObjectOfType<LevelManager>().LoadScene("Night Cafe");
                    }
                    else if (interactable.name == "Door") {
                        // Before the door has been entered, it opens a dialogue instead; the scene
                        // switch then comes from the "Very good. Come on in." line.
                        if (PlayerPrefs.GetString("HaveEnteredDoor") == "true") {
                            PlayerPrefs.SetFloat("clamX", 2f);
                            FindObjectOfType<LevelManager>().LoadScene("Knot Shop");
                        } else {
                            interactable.StartDialogue(0);
                            interacted = true;
                        }
                    }
                    else if (interactable.name == "Go to Apartment") {
                        PlayerPrefs.SetFloat("clamX", 7.55f);
                        FindObjectOfType<LevelManager>().LoadScene("Night Apartment");
                    }
                    else if (!interactable.dialogueChoices) {
                        interactable.Interact(interactable.monologue);
                        interacted = true;
                    }
                    else {
                        interactable.StartDialogue(0);
                        interacted = true;
                    }
                }
            }
        }
        else {
            walking = true;
        }

        lastPos = curPos;
    }

    //Movement of the player
    private void movePlayer() {
        // Frame-rate independent: at speed 4 and 60 fps each step is about 0.067 units.
        float step = speed * Time.deltaTime;

        // Only x is moved; the target keeps the current y and z so the slope code stays in charge
        // of height.
        if (Destination.x != transform.position.x) {
            transform.position = Vector3.MoveTowards(transform.position, new Vector3(Destination.x, transform.position.y, transform.position.z), step);
        }
    }

    //cancels the dialog-element
    private void cancelInteraction() {
        // Clearing interactable also re-enables right-click selection, which requires it to be
        // null.
        if (interactable != null) {
            interactable.cancelDia();
            interactable = null;
        }
    }

    //handles walking-destinations
    private void setDestination() {
        // Objects tagged "Button" act as on-screen dialogue choices; while any exist, left clicks
        // neither advance dialogue nor move the player.
        if (Input.GetMouseButtonDown(0)) {
            Vector3 mousePos = Input.mousePosition;
            // Gives ScreenToWorldPoint a depth in front of the camera.
            mousePos.z = 10;

            // Left click advances dialogue only while standing still in an active dialogue.
            if (!walking && dMan.dialogueActive && GameObject.FindGameObjectsWithTag("Button").Length == 0) {
                // Compares the displayed text before skipping, so it sees the line the player just
                // clicked past.
                if (dMan.dText.text == "Very good. Come on in.")
                {
                    FindObjectOfType<LevelManager>().LoadScene("Knot Shop");
                    PlayerPrefs.SetString("HaveEnteredDoor", "true");
                }

                // After skipping, the interaction is cancelled if the sentence finished or the
                // dialogue closed, unless choice buttons appeared.
                dMan.skipSentence();

                if (dMan.IsSentenceDone() && GameObject.FindGameObjectsWithTag("Button").Length == 0) {
                    cancelInteraction();
                }
                if (!dMan.dialogueActive && GameObject.FindGameObjectsWithTag("Button").Length == 0) {
                    cancelInteraction();
                }


                // This line ends the intro cutscene and unlocks free movement and right-click
                // selection.
                if (dMan.dText.text == "Shouldn't be too hard. Right?")
                {
                    entranced = 2;
                }

            }
            //Record the destination we want the player to walk to
            else if(GameObject.FindGameObjectsWithTag("Button").Length == 0 && !drawer._IdleDown)
            {
                // Only walk when the click is below the drawer area
                if (Camera.main.ScreenToWorldPoint (mousePos).y < drawer.transform.position.y - 2.9 && entranced == 2 && cutsceneID != 3)
                {
                    // The click's world x becomes the target. The vertical check keeps clicks in
                    // the drawer area from moving the player.
                    Destination = new Vector3(Camera.main.ScreenToWorldPoint(mousePos).x, transform.position.y, transform.position.z);
                    lookAtDestination();
                    resetEmotion();
                    anim.SetBool("Sitting", false);
                    cancelInteraction();
                }
            }
        }

        // Right click only selects when nothing is pending and the intro is over.
        if (Input.GetMouseButtonDown(1) && interactable == null && entranced == 2) {
            // A zero direction makes the raycast a point test at the cursor.
            RaycastHit2D hitInfo = Physics2D.Raycast(Camera.main.ScreenToWorldPoint(Input.mousePosition), Vector2.zero);

            if (hitInfo.collider != null && GameObject.FindGameObjectsWithTag("Button").Length == 0) {
                cancelInteraction();
                // Stops any walk in progress before the new target is decided.
                Destination = transform.position;

                // Drawer items play their monologue at once without walking, then the drawer is
                // toggled; the early return skips the tag checks below.
                if (hitInfo.collider.gameObject.tag == "ITEM IN DRAWER" && interactable == null) {
                    interactable = temp.GetComponent<NightStreetInteractable>();
                    interacted = false;

                    interactable.target1 = gameObject;
                    interactable.target2 = gameObject;
                    interactable.dialogueChoices = false;
                    interactable.done = false;
                    interactable.Interact(hitInfo.collider.GetComponent<Interactable>().monologue);
                    interacted = true;
                    drawer.CloseOrOpen();
                    interactable.destroyPopup();
                    return;
                }

                // ITEM and EXAMINE are handled identically: walk to the target position, then play
                // a monologue on arrival.
                if (hitInfo.collider.gameObject.tag == "ITEM" && interactable == null) {
                    interactable = hitInfo.collider.GetComponent<NightStreetInteractable>();
                    interacted = false;

                    interactable.target1 = gameObject;
                    interactable.target2 = gameObject;
                    interactable.dialogueChoices = false;
                    interactable.done = false;

                    Destination = interactable.targetPosition;
                    lookAtDestination();
                    resetEmotion();
                }
                if (hitInfo.collider.gameObject.tag == "EXAMINE" && interactable == null) {
                    interactable = hitInfo.collider.GetComponent<NightStreetInteractable>();
                    interacted = false;

                    interactable.target1 = gameObject;
                    interactable.target2 = gameObject;
                    interactable.dialogueChoices = false;
                    interactable.done = false;

                    Destination = interactable.targetPosition;
                    lookAtDestination();
                    resetEmotion();
                }
                if (hitInfo.collider.gameObject.tag == "NPC" && interactable == null) {
                    interactable = hitInfo.collider.GetComponent<NightStreetInteractable>();
                    interacted = false;

                    // For NPCs the first target is the NPC itself, and dialogueChoices makes
                    // arrival start a dialogue.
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

    //resets the player's emotion
    private void resetEmotion() {
        Emotion = "Normal";
    }

    //makes the character look at the destination
    private void lookAtDestination() {
        // Equal x counts as facing left (direction 0).
        if (Destination.x > transform.position.x) {
            direction = 1;
        } else {
            direction = 0;
        }
    }
}
