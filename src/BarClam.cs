/*
 * Controls the player character in the bar scene. Each frame it sets animator flags from an
 * emotion string and slides the character along x toward a destination. When the character stops
 * on a chosen target, it starts that target's monologue or dialogue. A left click either advances
 * the open dialogue, firing scene events keyed on the exact sentence on screen, or sets a walk
 * destination. A right click raycasts at the cursor and picks a target by collider tag.
 * PlayerPrefs keys restore the patron's dialogue and the drink when the scene loads again.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class BarClam : MonoBehaviour {
    /// <summary>
    /// Only Destination.x drives movement; movePlayer keeps the current y and z, so a destination's
    /// y and z never move the character.
    /// </summary>
    Vector3 Destination;
    /// <summary>
    /// curPos and lastPos are compared once per frame in checkIfWalking; equal values mean the
    /// character did not move since the previous frame.
    /// </summary>
    Vector3 curPos;
    Vector3 lastPos;
    public float speed = 4f;

    /// <summary>
    /// 1 means facing toward larger x and makes layerMode negate scale x; 0 covers every other
    /// case, including an equal x.
    /// </summary>
    private int direction = 1;
    private bool walking;
    private Animator anim;

    [HideInInspector]
    public BarInteractable interactable;
    /// <summary>
    /// Set once Interact or StartDialogue has run for the current target, so checkIfWalking fires
    /// it only once per selection.
    /// </summary>
    public bool interacted;

    private BarManager dMan;
    private DrawerScript drawer;
    private Inventory inv;

    public GameObject id1;
    public GameObject id2;
    public GameObject patron;
    public GameObject nonono;
    /// <summary>
    /// Becomes true after the "hurry back" sentence is advanced; from then on, right-clicking the
    /// Orange Patron uses the nonono interactable instead of the patron's dialogue.
    /// </summary>
    bool nono = false;

    /// <summary>
    /// drink is matched by reference against Inventory.Items; inGameDrink is the copy in the scene
    /// that is destroyed once the drink counts as held or placed.
    /// </summary>
    public GameObject drink;
    public GameObject inGameDrink;

    public Dialogue patronD1;
    public Dialogue patronD2;

    public GameObject several;

    public AudioClip m;
    public AudioClip cm;

    /// <summary>
    /// Update reads this every frame; "Normal", "Angry", "Sad" and "Schocked" set the animator
    /// bools, and any other value leaves the bools as they were last set.
    /// </summary>
    public string Emotion = "Normal";
    /// <summary>
    /// During a shouting exchange id2 speaks from shoutLines and id1 from shoutLines2; each pick is
    /// random per line.
    /// </summary>
    private string[] shoutLines = new string[] {"=OMG AND THEN WHAT",
                                        "=NO WAY, SO?",
                                        "=YOU'RE BLOWING MY MIND SO HARD RIGHT NOW",
                                        "=I CANT BELIEVE IT!",
                                        "=SHE DID WHAT?",
                                        "=NO FREAKING WHAAAAT",
                                        "=ARE YOU BEING SERIOUS?",
                                        "=THAT'S SOOO FUNNY",
                                        "=OMG LOL THEN WHAT HAPPENED?",
                                        "GO ON!!"};

    private string[] shoutLines2 = new string[] {"=SHE WAS ALL 'IT'S TOO EXPENSIVE'",
                                        "=HE BOUGHT A GOAT!!",
                                        "=HE SAID IT WAS FOR A BUSINESS TRIP!",
                                        "=SHE DIDN'T KNOW ABOUT THE LAND MINE!",
                                        "=AND THE SQUIRRELS JUST WENT CRAZY",
                                        "=I JUST HAD TO THROW IT OUT!",
                                        "=THE BANANAS WE'RE STILL INSIDE!",
                                        "=SHE WAS RUNNING AROUND THE YARD!",
                                        "SHE PUNCHED A HOLE IN THE WALL!",
                                        "HE ATE THE WHOLE THING!"};
    private float timer;

    /// <summary>
    /// Step index of the shouting exchange, 0 to 3; it returns to 0 after the fourth line.
    /// </summary>
    private int shouts;
    private bool shouting;

    /// <summary>
    /// Destination starts at the current position, so movePlayer does nothing until Start or a
    /// click changes it.
    /// </summary>
    private void Awake() {
        Destination = transform.position;
        anim = GetComponent<Animator>();
        dMan = FindObjectOfType<BarManager>();
        drawer = FindObjectOfType<DrawerScript>();
    }

    // Use this for initialization
    private void Start() {

        // The checks run in order, so patronD2 from a placed or held drink overrides patronD1 when
        // both apply.
        if (PlayerPrefs.GetString("TalkedToBartender") == "true") {
            patron.GetComponent<BarInteractable>().d = patronD1;
        }
        // With a placed drink, the three named items are removed from the inventory on load.
        if (PlayerPrefs.GetInt("drinkPlaced") == 1) {
            FindObjectOfType<Inventory>().destroyItem("Drink");
            FindObjectOfType<Inventory>().destroyItem("The Sledgehammer Moustache");
            FindObjectOfType<Inventory>().destroyItem("Lighter Fluid");
            patron.GetComponent<BarInteractable>().d = patronD2;
        }

        bool fed = false;
        // Destroy and the dialogue swap run once for each match; a held drink removes the scene
        // copy so it can't be picked up twice.
        for (int i = 0; i < FindObjectOfType<Inventory>().Items.Count; i++) {
            if (FindObjectOfType<Inventory>().Items[i] == drink) {
                Destroy(inGameDrink);
                patron.GetComponent<BarInteractable>().d = patronD2;
                fed = true;
            }
        }
        // Covers a placed drink that is not in the inventory: the scene copy still goes and the
        // patron still uses patronD2.
        if (fed == false && PlayerPrefs.GetInt("drinkPlaced") == 1) {
            Destroy(inGameDrink);
            patron.GetComponent<BarInteractable>().d = patronD2;
        }

        // Exact float comparison. PlayerPrefs.GetFloat returns 0 for a missing key, which takes
        // the else branch: the character appears at x 9.8 and walks left to 7.25, so direction
        // becomes 0.
        if (PlayerPrefs.GetFloat("clamX") == -9.26f) {
            Destination = new Vector3(-7.25f, -4.44f, 0);
            lookAtDestination();
        } else {
            transform.position = new Vector3(9.8f, -4.44f, 0);
            Destination = new Vector3(7.25f, -4.44f, 0);
            lookAtDestination();
        }
    }

    // Update is called once per frame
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
        // Talking mirrors BarManager's talking flag, so the mouth animation follows dialogue
        // playback.
        anim.SetBool("Talking", dMan.talking);

        // Order matters: move first, then handle clicks, then compare with last frame's position
        // to detect arrival, then rebuild depth and scale from the new y, then step the shouting
        // exchange.
        movePlayer();
        setDestination();
        checkIfWalking();
        layerMode();
        Shouts();
    }

    /// <summary>
    /// Plays a four-line exchange, alternating id1 and id2, one line per step. It advances only
    /// when SayLine1 reports done and no target is selected. Example: a right click on a Listen
    /// collider sets shouting; at step 0 id1 says a random shoutLines2 line; once that line
    /// finishes id2 says a shoutLines line; after step 3 shouting clears. Random.Range with ints
    /// excludes the upper bound, so indices are 0 to 9.
    /// </summary>
    private void Shouts() {
        if (shouting == true) {
            if (FindObjectOfType<SayLine1>().isDone() == true) {
                if (interactable == null) {
                    if (shouts == 0) {
                        id1.GetComponent<BarInteractable>().SayLine("[3" + shoutLines2[Random.Range(0, shoutLines2.Length)] + "****************************");
                        shouts += 1;
                    } else if (shouts == 1) {
                        shouts += 1;
                        id2.GetComponent<BarInteractable>().SayLine("[3" + shoutLines[Random.Range(0, shoutLines.Length)] + "****************************");
                    } else if (shouts == 2) {
                        shouts += 1;
                        id1.GetComponent<BarInteractable>().SayLine("[3" + shoutLines2[Random.Range(0, shoutLines.Length)] + "****************************");
                    } else if (shouts == 3) {
                        id2.GetComponent<BarInteractable>().SayLine("[3" + shoutLines[Random.Range(0, shoutLines.Length)] + "****************************");
                        shouting = false;
                        shouts = 0;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Depth is z = y + 5 and scale is 1.8 - z/12. Example: y -4.44 gives z 0.56 and a scale of
    /// about 1.753, so lower characters draw nearer and larger. Scale is rebuilt from z every
    /// frame, so the sign flip from the previous frame never builds up.
    /// </summary>
    private void layerMode() {
        transform.position = new Vector3(transform.position.x, transform.position.y, transform.position.y + 5f);
        transform.localScale = new Vector3(-transform.position.z / 12f + 1.8f, -transform.position.z / 12f + 1.8f, transform.localScale.z);
        if (direction == 1) {
            transform.localScale = new Vector3(-transform.localScale.x, transform.localScale.y, transform.localScale.z);
        } else {
            transform.localScale = new Vector3(transform.localScale.x, transform.localScale.y, transform.localScale.z);
        }
    }

    /// <summary>
    /// Arrival needs the character to be still and exactly at Destination.x; MoveTowards lands
    /// exactly on the target, so this equality does hold.
    /// </summary>
    private void checkIfWalking() {
        curPos = transform.position;
        if (curPos == lastPos) {
            walking = false;
            // The two exit targets load a scene. The generic block below also runs in the same
            // frame, because these checks are not chained with else.
            if (interactable != null && interactable.name == "Go to Entrance" && !interacted) {
                if (Destination.x == transform.position.x) {
                    FindObjectOfType<LevelManager>().LoadScene("ClubEntrance");
                }
            }
            if (interactable != null && interactable.name == "Go to Theatre" && !interacted) {
                if (Destination.x == transform.position.x) {
                    // The Theatre scene reads this stored x.
                    PlayerPrefs.SetFloat("clamX", -7.56f);
                    FindObjectOfType<LevelManager>().LoadScene("Theatre");
                }
            }
            if (interactable != null && !interacted) {
                if (Destination.x == transform.position.x) {
                    // On arrival the character turns to face the way the target specifies.
                    direction = interactable.direction;
                    if (!interactable.dialogueChoices) {
                        interactable.Interact(interactable.monologue);
                        interacted = true;
                    } else {
                        interactable.StartDialogue(0);
                        interacted = true;
                    }
                }
            }
        } else {
            walking = true;
        }
        lastPos = curPos;
    }

    /// <summary>
    /// Moves only along x at speed units per second. MoveTowards never overshoots, which lets the
    /// exact x checks in checkIfWalking succeed.
    /// </summary>
    private void movePlayer() {
        float step = speed * Time.deltaTime;
        if (Destination != transform.position) {
            transform.position = Vector3.MoveTowards(transform.position, new Vector3(Destination.x, transform.position.y, transform.position.z), step);
        }
    }

    /// <summary>
    /// Calls cancelDia on the current target and clears it; does nothing when no target is
    /// selected.
    /// </summary>
    private void cancelInteraction() {
        if (interactable != null) {
            interactable.cancelDia();
            interactable = null;
        }
    }

    /// <summary>
    /// Adds the drink only if that exact object is not already in Items, then updates the drawer
    /// and shows an alert. The early return also skips destroying the scene copy.
    /// </summary>
    private void GetDrink() {
        for (int i = 0; i < FindObjectOfType<Inventory>().Items.Count; i++) {
            if (FindObjectOfType<Inventory>().Items[i] == drink) {
                return;
            }
        }
        FindObjectOfType<Inventory>().Items.Add(drink);
        FindObjectOfType<DrawerScript>().AddItem(drink, true);
        FindObjectOfType<Alert>().Text.text = drink.name + " added to inventory.";
        FindObjectOfType<Alert>().Play();
        Destroy(inGameDrink);
    }

    /// <summary>
    /// Left click while standing with a dialogue open and no object tagged Button advances the
    /// dialogue. The text checks run before skipSentence, so they match the sentence shown when the
    /// click happened.
    /// </summary>
    private void setDestination() {
        if (Input.GetMouseButtonDown(0)) {
            Vector3 screenMousePos = Input.mousePosition;
            // ScreenToWorldPoint needs a depth in front of the camera; 10 is used for that.
            screenMousePos.z = 10;
            if (!walking && dMan.dialogueActive && GameObject.FindGameObjectsWithTag("Button").Length == 0) {
                // These are exact string matches; editing a sentence in the dialogue data silently
                // disables its event here.
                if (dMan.dText.text == "If you want a taste, you'll have to get it from someone else. ") {
                    patron.GetComponent<BarInteractable>().d = patronD1;
                    PlayerPrefs.SetString("TalkedToBartender", "true");
                }
                if (dMan.dText.text == "That's alright. Enjoy the drink, amigo.") {
                    patron.GetComponent<BarInteractable>().d = patronD2;
                    GetDrink();
                }
                if (dMan.dText.text == "Oh, cool!") {
                    FindObjectOfType<MusicManager>().GetComponent<AudioSource>().clip = m;
                    FindObjectOfType<MusicManager>().GetComponent<AudioSource>().Play();
                }
                if (dMan.dText.text == "My uncle owns a big farm out west...") {
                    FindObjectOfType<MusicManager>().GetComponent<AudioSource>().Stop();
                    several.SetActive(true);
                }
                if (dMan.dText.text == "...screencutstoblack...") {
                    several.SetActive(false);
                    FindObjectOfType<MusicManager>().GetComponent<AudioSource>().clip = cm;
                    FindObjectOfType<MusicManager>().GetComponent<AudioSource>().Play();
                }
                if (dMan.dText.text == "Alright, well hurry back! I'm getting to some really interesting bits.") {
                    nono = true;
                    GetDrink();
                }
                // After advancing, the target is dropped if the sentence has finished or the
                // dialogue has closed, provided no Button object exists.
                dMan.skipSentence();

                if (dMan.IsSentenceDone() && GameObject.FindGameObjectsWithTag("Button").Length == 0) {
                    cancelInteraction();
                }
                if (!dMan.dialogueActive && GameObject.FindGameObjectsWithTag("Button").Length == 0) {
                    cancelInteraction();
                }
            } else if (GameObject.FindGameObjectsWithTag("Button").Length == 0 && !drawer._IdleDown) {
                if (Camera.main.ScreenToWorldPoint(screenMousePos).y < drawer.transform.position.y - 2.9) {
                    Destination = new Vector3(Camera.main.ScreenToWorldPoint(screenMousePos).x, transform.position.y, transform.position.z);
                    lookAtDestination();
                    resetEmotion();
                    anim.SetBool("Sitting", false);
                    cancelInteraction();
                }
            }
        }
        // Right click is ignored while a target is held. A raycast with a zero direction returns
        // the collider under the cursor.
        if (Input.GetMouseButtonDown(1) && interactable == null) {
            RaycastHit2D hit = Physics2D.Raycast(Camera.main.ScreenToWorldPoint(Input.mousePosition), Vector2.zero);
            FindObjectOfType<SayLine1>().stopTalking();
            if (hit.collider != null && GameObject.FindGameObjectsWithTag("Button").Length == 0) {
                cancelInteraction();
                // cancelInteraction just ran, so the interactable == null tests below all pass; a
                // Listen collider only starts the shouting exchange.
                if (hit.collider.gameObject.tag == "Listen" && interactable == null) {
                    shouting = true;
                }
                // A drawer item is examined in place. The nonono target speaks the clicked item's
                // monologue at once, and interacted is set so that checkIfWalking does not repeat
                // it.
                if (hit.collider.gameObject.tag == "ITEM IN DRAWER" && interactable == null) {
                    interactable = nonono.GetComponent<BarInteractable>();
                    interacted = false;
                    interactable.target1 = gameObject;
                    interactable.target2 = gameObject;
                    interactable.dialogueChoices = false;
                    interactable.done = false;
                    interactable.Interact(hit.collider.GetComponent<Interactable>().monologue);
                    interacted = true;
                    drawer.CloseOrOpen();
                    interactable.destroyPopup();
                } else if (hit.collider.gameObject.tag == "ITEM" && interactable == null) {
                    interactable = hit.collider.GetComponent<BarInteractable>();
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
                if (hit.collider.gameObject.tag == "EXAMINE" && interactable == null) {
                    interactable = hit.collider.GetComponent<BarInteractable>();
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
                // For the Orange Patron after nono, Destination is the current position. The next
                // still frame counts as arrival and plays nonono's monologue. Other NPCs open a
                // choice dialogue, with the NPC itself as target1.
                if (hit.collider.gameObject.tag == "NPC" && interactable == null) {
                    if (hit.collider.gameObject.name == "Orange Patron" && nono) {
                        interactable = nonono.GetComponent<BarInteractable>();
                        interacted = false;
                        interactable.target1 = gameObject;
                        interactable.target2 = gameObject;
                        interactable.dialogueChoices = false;
                        interactable.done = false;
                        dMan.NPCPitch = 1.0f;
                        Destination = new Vector3(transform.position.x, transform.position.y, transform.position.z);
                        lookAtDestination();
                    } else {
                        interactable = hit.collider.GetComponent<BarInteractable>();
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
                }
            }
        }
    }

    private void resetEmotion() {
        Emotion = "Normal";
    }

    /// <summary>
    /// Equal x counts as facing 0.
    /// </summary>
    private void lookAtDestination() {
        if (Destination.x > transform.position.x) {
            direction = 1;
        } else {
            direction = 0;
        }
    }
}
