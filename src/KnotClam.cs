/*
 * Drives a point-and-click character. Left clicks set a horizontal walk target or advance the
 * active dialogue, and right clicks pick a drawer item, item, examinable object or NPC to walk to.
 * Each frame, Update syncs animator flags, moves toward Destination, reads input, then checks for
 * arrival, which it takes to be a frame with no movement. On arrival it starts the chosen
 * interactable's monologue or dialogue. Exact dialogue-text matches trigger side effects: hand
 * prop animations, inventory changes and a PlayerPrefs choice that picks the shopkeeper's
 * Dialogue.
 */
using UnityEngine;
using UnityEngine.UI;

public class KnotClam: MonoBehaviour {
    Vector3 Destination;
    Vector3 curPos;
    Vector3 lastPos;
    public float speed = 4.0f;
    private int direction = 1;
    bool walking;
    Animator anim;
    [HideInInspector]
    public KnotInteractable interactable;
    public bool interacted;
    /// <summary>
    /// Update only changes the emotion flags when the value matches one of these four spellings
    /// exactly, "Schocked" included; any other string leaves the flags as they were.
    /// </summary>
    public string Emotion = "Normal"; //Normal | Angry | Sad | Schocked
    KnotManager dMan;
    DrawerScript drawer;
    /// <summary>
    /// Shared KnotInteractable that speaks a drawer item's monologue, since the clicked drawer
    /// collider supplies an Interactable rather than a KnotInteractable.
    /// </summary>
    public KnotInteractable temp;
    public GameObject knotBook; public GameObject handBook;
    public GameObject tool; public GameObject knifeHand; public GameObject spoonHand;
    public GameObject shopKeep; public Dialogue d1; public Dialogue d2; public Dialogue d3;
    bool done;
    Inventory inv;
    GameObject[] g;
    Alert alert;

    private void Awake() {
        // Restores the saved shopkeeper choice: 1, 2 and 3 select d1, d2 and d3. Any other value,
        // including GetInt's default of 0 when the key was never set, keeps the Dialogue already
        // on the shopkeeper.
        if (PlayerPrefs.GetInt("KnotShopBoy") == 1) {
            shopKeep.GetComponent<KnotInteractable>().d = d1;
        } else if (PlayerPrefs.GetInt("KnotShopBoy") == 2) {
            shopKeep.GetComponent<KnotInteractable>().d = d2;
        } else if (PlayerPrefs.GetInt("KnotShopBoy") == 3) {
            shopKeep.GetComponent<KnotInteractable>().d = d3;
        }
        // Walks in on scene start toward x = -5.4, keeping the current y and z.
        Destination = new Vector3(-5.4f, transform.position.y, transform.position.z);
        anim = GetComponent<Animator>();
        // These lookups run once, but Update dereferences dMan, drawer and alert every frame, so
        // the scene must contain each of them.
        dMan = FindObjectOfType<KnotManager>();
        drawer = FindObjectOfType<DrawerScript>();
        alert = FindObjectOfType<Alert>();
        inv = FindObjectOfType<Inventory>();
    }

    void Update() {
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
        // Order matters: movement happens before input and arrival checks, so checkIfWalking
        // compares this frame's position with last frame's.
        movePlayer();
        setDestination();
        checkIfWalking();
        layerMode();
        // Chains a second alert after the catalogue one: when that alert's layer-0 animation
        // passes 98% of its length, the text is swapped and replayed, so this branch stops
        // matching.
        if (alert.Text.text == "Knot Catalogue added to inventory.") {
            if (alert.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).normalizedTime > 0.98f) {
                alert.Text.text = "An unreasonable amount of cash removed from inventory.";
                alert.Play();
            }
        }
    }

    void layerMode() {
        // Depth follows height. For example, y = -1 gives z = 4 and a scale of 2.2 - 4/12 ≈ 1.87,
        // while y = 1 gives z = 6 and a scale of 1.7, so the character grows as it moves down.
        this.transform.position = new Vector3(transform.position.x, transform.position.y, transform.position.y + 5);
        this.transform.localScale = new Vector3(-(transform.position.z / 12) + 2.2f, -(transform.position.z / 12) + 2.2f, transform.localScale.z);
        // The x scale was just rebuilt from z, so negating it for direction 1 flips the sprite
        // once per frame rather than toggling it back and forth.
        if (direction == 1) {
            this.transform.localScale = new Vector3(-transform.localScale.x, transform.localScale.y, transform.localScale.z);
        } else {
            this.transform.localScale = new Vector3(transform.localScale.x, transform.localScale.y, transform.localScale.z);
        }
    }

    void checkIfWalking() {
        curPos = transform.position;

        // An unchanged position counts as arrival, so the interaction fires on the first still
        // frame after reaching the target.
        if (curPos == lastPos) {
            walking = false;

            if (interactable != null) {
                if (!interacted) {
                    // An exact float match is reliable because MoveTowards returns the target
                    // itself once it is within one step.
                    if (Destination.x == transform.position.x) {
                        direction = interactable.direction;
                        // This interactable is a scene exit: instead of talking, it saves x 3.68
                        // under "clamX" and loads "Night Street".
                        if (interactable.name == "Go to Main Street") {
                            PlayerPrefs.SetFloat("clamX", 3.68f);
                            FindObjectOfType<LevelManager>().LoadScene("Night Street");
                        } else {
                            if (!interactable.dialogueChoices) {
                                interactable.Interact(interactable.monologue);
                                // Setting interacted stops the interaction from firing again on
                                // every later still frame.
                                interacted = true;
                            } else {
                                interactable.StartDialogue(0);
                                interacted = true;
                            }
                        }
                    }
                }
            }
        } else {
            walking = true;
        }
        lastPos = curPos;
    }

    void movePlayer() {
        float step = speed * Time.deltaTime;
        // Only x is targeted; the current y and z are passed in, so vertical placement stays under
        // layerMode's control.
        if (Destination != transform.position) {
            transform.position = Vector3.MoveTowards(transform.position, new Vector3(Destination.x, transform.position.y, transform.position.z), step);
        }
    }

    /// <summary>
    /// Clears the selection so a new right-click target can be picked; cancelDia runs before the
    /// reference is dropped.
    /// </summary>
    void cancelInteraction() {
        if (interactable != null) {
            interactable.cancelDia();
            interactable = null;
        }
    }
    /// <summary>
    /// Adds the item once: it checks the inventory by reference and returns silently, with no
    /// alert, if the item is already there. Otherwise it adds the item to the inventory and the
    /// drawer and announces it.
    /// </summary>
    void GetItem(GameObject item) {
        for (int i = 0; i < FindObjectOfType<Inventory>().Items.Count; i++) {
            if (FindObjectOfType<Inventory>().Items[i] == item) {
                return;
            }
        }
        FindObjectOfType<Inventory>().Items.Add(item);
        FindObjectOfType<DrawerScript>().AddItem(item, true);
        alert.Text.text = string.Empty + item.name + " added to inventory.";
        alert.Play();
    }

    void setDestination() {
        if (Input.GetMouseButtonDown(0)) {
            Vector3 mousePos = Input.mousePosition;
            // Gives ScreenToWorldPoint a distance in front of the camera to convert the cursor at.
            mousePos.z = 10;
            // A click advances the dialogue only while the character is standing still, the
            // dialogue is active and no objects tagged "Button" (choice buttons) exist.
            if (!walking && dMan.dialogueActive && GameObject.FindGameObjectsWithTag("Button").Length == 0) {
                // These lines record the shopkeeper outcome: both clear the shopkeeper's
                // blacklist, then save 1 or 3 and switch to d1 or d3 immediately.
                if (dMan.dText.text == "And that sounded thankful, I guess.") {
                    shopKeep.GetComponent<KnotInteractable>().clearBlacklist();
                    PlayerPrefs.SetInt("KnotShopBoy", 1);
                    shopKeep.GetComponent<KnotInteractable>().d = d1;
                } if (dMan.dText.text == "Uh-huh.") {
                    shopKeep.GetComponent<KnotInteractable>().clearBlacklist();
                    PlayerPrefs.SetInt("KnotShopBoy", 3);
                    shopKeep.GetComponent<KnotInteractable>().d = d3;
                }
                if (!dMan.skipSentence()) {
                }
                // The interaction ends once the sentence is finished, or the dialogue has closed,
                // and no choice buttons remain.
                if (dMan.IsSentenceDone() && GameObject.FindGameObjectsWithTag("Button").Length == 0) {
                    cancelInteraction();
                }
                if (!dMan.dialogueActive && GameObject.FindGameObjectsWithTag("Button").Length == 0) {
                    cancelInteraction();
                }
                // The match needs the typographic apostrophe exactly. Together the text checks run
                // a prop sequence: the book rises and then lowers as the catalogue is given, the
                // knife and spoon rise, and the last line lowers both and swaps the catalogue for
                // the tool.
                if (dMan.dText.text == "That’d be helpful, I guess.") {
                    GetItem(knotBook);
                    handBook.GetComponent<Animator>().SetBool("BookUp", false);
                }
                if (dMan.dText.text == "Tell you what, though.") {
                    handBook.GetComponent<Animator>().SetBool("BookUp", true);
                }
                if (dMan.dText.text == "Hmmm.") {
                    knifeHand.GetComponent<Animator>().SetBool("knifeUp", true);
                }
                if (dMan.dText.text == "This is a knife.") {
                    spoonHand.GetComponent<Animator>().SetBool("spoonUp", true);
                }
                if (dMan.dText.text == "Alright, just give me the tool.") {
                    knifeHand.GetComponent<Animator>().SetBool("knifeUp", false);
                    spoonHand.GetComponent<Animator>().SetBool("spoonUp", false);
                    FindObjectOfType<Inventory>().destroyItem("Knot Catalogue");
                    GetItem(tool);
                }
            } else if (GameObject.FindGameObjectsWithTag("Button").Length == 0 && !drawer._IdleDown) {
                if (Camera.main.ScreenToWorldPoint(mousePos).y < drawer.transform.position.y - 2.9) {
                    Destination = new Vector3(Camera.main.ScreenToWorldPoint(mousePos).x, transform.position.y, transform.position.z);
                    lookAtDestination();
                    resetEmotion();
                    anim.SetBool("Sitting", false);
                    cancelInteraction();
                }
            }
        }

        // Right clicks only select something while nothing is already selected.
        if (Input.GetMouseButtonDown(1) && interactable == null) {
            // A zero-direction raycast acts as a point test at the cursor's world position.
            RaycastHit2D hit = Physics2D.Raycast(Camera.main.ScreenToWorldPoint(Input.mousePosition), Vector2.zero);
            if (hit.collider != null && GameObject.FindGameObjectsWithTag("Button").Length == 0) {
                cancelInteraction();
                // A drawer item speaks at once with no walking; the drawer is toggled and its
                // popup destroyed.
                if (hit.collider.gameObject.tag == "ITEM IN DRAWER") {
                    if (interactable == null) {
                        interactable = temp;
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
                } else if (hit.collider.gameObject.tag == "ITEM") {
                    if (interactable == null) {
                        interactable = hit.collider.GetComponent<KnotInteractable>();
                        interacted = false;
                        interactable.target1 = this.gameObject;
                        interactable.target2 = this.gameObject;
                        interactable.dialogueChoices = false;
                        interactable.done = false;
                        Destination = interactable.targetPosition;
                        lookAtDestination();
                        resetEmotion();
                        anim.SetBool("Sitting", false);
                    }
                }
                if (hit.collider.gameObject.tag == "EXAMINE") {
                    if (interactable == null) {
                        interactable = hit.collider.GetComponent<KnotInteractable>();
                        interacted = false;
                        interactable.target1 = this.gameObject;
                        interactable.target2 = this.gameObject;
                        interactable.dialogueChoices = false;
                        interactable.done = false;
                        Destination = interactable.targetPosition;
                        lookAtDestination();
                        resetEmotion();
                        anim.SetBool("Sitting", false);
                    }
                } else if (hit.collider.gameObject.tag == "NPC") {
                    if (interactable == null) {
                        interactable = hit.collider.GetComponent<KnotInteractable>();
                        interacted = false;
                        interactable.target1 = interactable.gameObject;
                        interactable.target2 = this.gameObject;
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

    void resetEmotion() {
        Emotion = "Normal";
    }

    void lookAtDestination() {
        // Direction 1 means the destination lies strictly to the right; an equal x gives 0.
        if (Destination.x > transform.position.x) {
            direction = 1;
        } else {
            direction = 0;
        }

    }



}
