/*
 * Makes a UI object clickable for hover labels and branching dialogue. StartDialogue picks a node
 * of d and passes its lines to the room manager through Interact. continueDialogue then turns that
 * node's options, and any item options the inventory can satisfy, into buttons taken from a fixed
 * pool in the scroll object. A click goes to onButtonClicked, which makes the linked node current
 * and shows it. DialogueID is the shared state these methods read, so continueDialogue relies on
 * StartDialogue or a click having set it. Each frame, Update copies the manager's talking and
 * emotion state into the Animator while the player's interactable is this object.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

    [RequireComponent(typeof(RectTransform))]
    public class RBackInteractable : MonoBehaviour
    {
        public string[] monologue;
        /// <summary>
        /// Once the manager's on-screen text equals this line, Update sets interactedWith.
        /// </summary>
        public string lastLine;
        
        public Color textColor = new Color(0,0,0,255);

        /// <summary>
        /// Dialogue graph; nodes are looked up by the string form of DialogueID.
        /// </summary>
        public Dialogue d;
        public Vector3 targetPosition;
        private RBackRoomManager dMan;

        public int direction;

        /// <summary>
        /// Copied to the manager's NPCPitch after StartDialogue sends the first lines.
        /// </summary>
        public float pitch;
        public bool isPlayer;

        /// <summary>
        /// Passed to the manager unchanged with every Interact call.
        /// </summary>
        [HideInInspector] public GameObject target1;
        [HideInInspector] public GameObject target2;

        public bool animated;
        [HideInInspector] public bool dialogueChoices;
        
        [HideInInspector] public Animator anim;
        /// <summary>
        /// Key of the current node; each jump parses it back from a link string with int.Parse, so
        /// links must be integer text.
        /// </summary>
        [HideInInspector] public int DialogueID;
        /// <summary>
        /// Set when a visited node has no options; it is not cleared anywhere here.
        /// </summary>
        [HideInInspector] public bool done;

        private RBackRoomClam player;

        /// <summary>
        /// Only tested for null; while unset, createButton draws nothing.
        /// </summary>
        public GameObject buttonGameObject;
        public GameObject popupText;
        public GameObject thisItemPrefab;

        /// <summary>
        /// Its ScrollObjectScript.Buttons list is the pool of reusable choice buttons; an inactive
        /// button counts as a free slot.
        /// </summary>
        public GameObject scrollObject;
        public GameObject scrollPanel;

        private Inventory inventory;

        public bool interactedWith;

        /// <summary>
        /// The live hover label, or null when none has been made.
        /// </summary>
        private GameObject p;
        
        /// <summary>
        /// Flat list of pairs (option index, node ID) added by onButtonClicked and read two entries
        /// at a time by checkBlacklist.
        /// </summary>
        private List<int> blacklist = new List<int>();

        void Start()
        {
            // The panel background stays hidden until createButton shows it.
            if (scrollPanel != null)
                scrollPanel.GetComponent<Image>().enabled = false;

            // anim is fetched only when animated, and Update reads it only under the same flag.
            if (animated) anim = GetComponent<Animator>();
            
            player = FindObjectOfType<RBackRoomClam>();
            dMan = FindObjectOfType<RBackRoomManager>();

            inventory = FindObjectOfType<Inventory>();
        }

        void OnMouseEnter()
        {
            // The label is shown only while no object tagged Button exists, so it never covers
            // open choices.
            if (popupText != null && GameObject.FindGameObjectsWithTag("Button").Length == 0)
            {
                Vector3 mousePos = Input.mousePosition;
                // A depth of 10 gives ScreenToWorldPoint a point in front of the camera; that
                // point is then mapped back to screen space for the canvas.
                mousePos.z = 10;
                p = Instantiate(popupText,RectTransformUtility.WorldToScreenPoint(Camera.main,Camera.main.ScreenToWorldPoint(mousePos)), Quaternion.identity);
                p.transform.SetParent(FindObjectOfType<Canvas>().transform);
                p.GetComponent<Text>().text = "" + this.gameObject.name;
            }
        }
        
        private void OnMouseOver()
        {
            if (popupText != null && GameObject.FindGameObjectsWithTag("Button").Length == 0)
            {
                if (p != null)
                {
                    Vector3 mousePos = Input.mousePosition;
                    mousePos.z = 10;

                    // Tracks the cursor, raised 0.1 world units so the label sits above it.
                    p.transform.position =  RectTransformUtility.WorldToScreenPoint(Camera.main,
                        new Vector3(Camera.main.ScreenToWorldPoint(mousePos).x,
                            Camera.main.ScreenToWorldPoint(mousePos).y + 0.1f,
                            Camera.main.ScreenToWorldPoint(mousePos).z));
                }
            }
        }

        void OnMouseExit()
        {
            if (popupText != null)
                Destroy(p);
        }

        /// <summary>
        /// Clears the label from outside the mouse events.
        /// </summary>
        public void destroyPopup()
        {
            if (p != null)
            {
                Destroy(p);
            }
        }

        /// <summary>
        /// Sets the current node first, because Interact and every later step read DialogueID.
        /// </summary>
        public void StartDialogue(int DialogID)
        {
            if (d != null)
            {
                DialogueID = DialogID;
                Interact(d.GetNode(DialogueID.ToString()).contents);
                dMan.NPCPitch = pitch;
            }
        }

        /// <summary>
        /// Fills the choice pool for the current node, or moves on by itself through a lone "Link"
        /// option or a "rac" action.
        /// </summary>
        public void continueDialogue()
        {
            if (d != null)
            {
//Gets if node has any dependant item options.
                if (d.GetNode(DialogueID.ToString()).inventoryOptions.Count > 0)
                {
//Checks them against inventory and creates buttons per option if item exists
                    for (int i = 0; i < d.GetNode(DialogueID.ToString()).inventoryOptions.Count; i++)
                    {
                        for (int j = 0; j < inventory.Items.Count; j++)
                        {
                            // Items match by GameObject name. The index passed is options.Length +
                            // i, e.g. 3 for the first item option on a node with three options, so
                            // onButtonClicked takes its else branch and item options are never
                            // blacklisted. Pool slot i is used directly.
                            if (inventory.Items[j].name == d.GetNode(DialogueID.ToString()).inventoryOptions[i].itemName)
                                createButton(d.GetNode(DialogueID.ToString()).inventoryOptions[i].link, 
                                    d.GetNode(DialogueID.ToString()).inventoryOptions[i].inGameName,
                                    d.GetNode(DialogueID.ToString()).options.Length + i,i,0.9f);
                        }
                    }
                }

//Creates buttons to add to scroll object
                if (d.GetNode(DialogueID.ToString()).options.Length > 1)
                {
                    for (int i = 0; i < d.GetNode(DialogueID.ToString()).options.Length; i++)
                    {
                        // An option already picked with a "remove" action is still drawn, but at
                        // alpha 0.7 rather than 0.9.
                        if (checkBlacklist(i))
                        {
                            for (int j = 0; j < scrollObject.GetComponent<ScrollObjectScript>().Buttons.Count; j++)
                            {
                                if (!scrollObject.GetComponent<ScrollObjectScript>().Buttons[j].activeSelf)
                                {
                                    createButton(d.GetNode(DialogueID.ToString()).options[i].link,
                                        d.GetNode(DialogueID.ToString()).options[i].text[0],
                                        i, j, 0.9f);
                                    // One slot per option; if every slot is active, the option
                                    // gets no button.
                                    break;
                                }
                            }
                        }
                        else
                        {
                            for (int j = 0; j < scrollObject.GetComponent<ScrollObjectScript>().Buttons.Count; j++)
                            {
                                if (!scrollObject.GetComponent<ScrollObjectScript>().Buttons[j].activeSelf)
                                {
                                    createButton(d.GetNode(DialogueID.ToString()).options[i].link,
                                        d.GetNode(DialogueID.ToString()).options[i].text[0],
                                        i,j,0.7f);
                                    break;
                                }
                            }
                        }
                    }
                }
                else if (d.GetNode(DialogueID.ToString()).options.Length == 1)
                {
//If that button is "Link", do not create button, just click it
                    if (d.GetNode(DialogueID.ToString()).options[0].text[0] == "Link")
                    {
                        // If the linked node has lines, show them and make it current; if it has
                        // none, make it current and process its options through skipDialogue.
                        if (d.GetNode(d.GetNode(DialogueID.ToString()).options[0].link).contents.Length > 0)
                        {
                            Interact(d.GetNode(d.GetNode(DialogueID.ToString()).options[0].link).contents);
                            // DialogueID changes only after Interact, because this line still
                            // reads the link from the old node.
                            DialogueID = int.Parse(d.GetNode(DialogueID.ToString()).options[0].link);
                            return;
                        }
                        else
                        {
                            DialogueID = int.Parse(d.GetNode(DialogueID.ToString()).options[0].link);
                            skipDialogue();
                            return;
                        }
                    }
                    else
                    {
                        // A lone option with any other text gets a normal 0.9-alpha button.
                        for (int i = 0; i < d.GetNode(DialogueID.ToString()).options.Length; i++)
                        {
                            for (int j = 0; j < scrollObject.GetComponent<ScrollObjectScript>().Buttons.Count; j++)
                            {
                                if (!scrollObject.GetComponent<ScrollObjectScript>().Buttons[j].activeSelf)
                                {
                                    createButton(d.GetNode(DialogueID.ToString()).options[i].link,
                                        d.GetNode(DialogueID.ToString()).options[i].text[0], i,j,0.9f);
                                    break;
                                }
                            }
                        }
                    }
                }

                if (d.GetNode(DialogueID.ToString()).options.Length == 0)
                {
                    done = true;
                }

//Continues on "rac" action to continue convo

                if (GameObject.FindGameObjectsWithTag("Button").Length == 0)
                {
                    // With no buttons showing, a first node action of "rac" jumps to its link and
                    // shows that node's lines.
                    if (d.GetNode(DialogueID.ToString()).nodeActions.Length > 0)
                    {
                        if (d.GetNode(DialogueID.ToString()).nodeActions[0].action == "rac")
                        {
                            Interact(d.GetNode(d.GetNode(DialogueID.ToString()).nodeActions[0].link).contents);
                            DialogueID = int.Parse(d.GetNode(DialogueID.ToString()).nodeActions[0].link);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Re-enters continueDialogue for the node just made current, so a chain of empty Link
        /// nodes recurses once per node.
        /// </summary>
        private void skipDialogue()
        {
            continueDialogue();
        }

        /// <summary>
        /// Returns false only when the pair (i, DialogueID) is stored. Indexes sit at even
        /// positions and nodes at odd ones, e.g. [2, 5] blocks option 2 of node 5. The odd branch
        /// tests the same aligned pair from its second half.
        /// </summary>
        private bool checkBlacklist(int i)
        {
            if (blacklist.Count == 0)
            {
                return true;
            }

            for (int j = 0; j < blacklist.Count; j++)
            {
                if (j % 2 != 0)
                {
                    if (blacklist[j] == DialogueID && blacklist[j - 1] == i)
                        return false;
                }
                else
                {
                    if (blacklist[j] == i && blacklist[j + 1] == DialogueID)
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Activates pool slot buttonID with label t and background alpha a, routes its click to
        /// onButtonClicked(id, i), then resizes the scroll content.
        /// </summary>
        private void createButton(string id, string t, int i, int buttonID, float a)
        {
            
            if (buttonGameObject != null)
            {
                scrollPanel.GetComponent<Image>().enabled = true;
                // Scrolls back to the top so the newest set of choices starts in view.
                scrollPanel.GetComponent<ScrollRect>().normalizedPosition = new Vector2(0,1);
                
                GameObject b = scrollObject.GetComponent<ScrollObjectScript>().Buttons[buttonID];
                
                b.GetComponent<Image>().color = new Color(0,0,0,a);
                
                b.SetActive(true);
                b.GetComponentInChildren<Text>().text = "" + t;
                // Slots are reused, so old listeners must be cleared, or one click would also run
                // choices made earlier.
                b.GetComponent<Button>().onClick.RemoveAllListeners();

                UnityEngine.Events.UnityAction action =
                    () => { onButtonClicked(id, i); };
                b.GetComponent<Button>().onClick.AddListener(action);
                
                //Make scroll thing bigger based on how many buttons there are
                int numOfButtons = 0;
                for (int k = 0; k < scrollObject.GetComponent<ScrollObjectScript>().Buttons.Count; k++)
                {
                    if (scrollObject.GetComponent<ScrollObjectScript>().Buttons[k].activeSelf)
                        numOfButtons++;
                }
                
                // Height is the count of active buttons times twice the height of a tagged Button,
                // e.g. 3 buttons 40 high give 240.
                scrollObject.GetComponent<RectTransform>().sizeDelta = new Vector2(
                    scrollObject.GetComponent<RectTransform>().rect.width
                    , numOfButtons * (GameObject.FindGameObjectsWithTag("Button")[numOfButtons-1].GetComponent<RectTransform>().rect.height*2));
            }
        }

        /// <summary>
        /// Both branches show the linked node, make it current and hide the pool; only real node
        /// options, whose index is below the option count, can be blacklisted.
        /// </summary>
        private void onButtonClicked(string id, int i)
        {
            if (d.GetNode(DialogueID.ToString()).options.Length > i)
            {
                if (d.GetNode(DialogueID.ToString()).options[i].action == "remove")
                {
                    // Stored before DialogueID changes, so the pair names the node this option
                    // belongs to; checkBlacklist then dims it next time.
                    blacklist.Add(i);
                    blacklist.Add(DialogueID);
                }
//continues on button clicked to create new message/buttons
                Interact(d.GetNode(id).contents);
                DialogueID = int.Parse(id);
//removes buttons clicked
                removeButtons();
            }
            else
            {
                Interact(d.GetNode(id).contents);
                DialogueID = int.Parse(id);
                removeButtons();
                
            }
            scrollPanel.GetComponent<Image>().enabled = false;
        }

        /// <summary>
        /// Deactivating every slot frees it, because continueDialogue and createButton treat
        /// inactive buttons as available.
        /// </summary>
        public void removeButtons()
        {
            if (scrollObject != null)
            {
                List<GameObject> Buttons = scrollObject.GetComponent<ScrollObjectScript>().Buttons;
                for (int i = 0; i < Buttons.Count; i++)
                {
                    Buttons[i].SetActive(false);
                }
            }
        }

        /// <summary>
        /// Hands the lines to the manager along with the targets and this object, then clears any
        /// open choices.
        /// </summary>
        public virtual void Interact(string[] dialogue)
        {
            dMan.SetDialogues(dialogue, target1, target2, this);
            removeButtons();
        }
        
        public void addItem()
        {
            // Only objects tagged ITEM can be picked up: the prefab goes into the inventory list
            // and the drawer, then the label and this object are destroyed.
            if (this.gameObject.tag == "ITEM")
            {
                FindObjectOfType<Inventory>().Items.Add(thisItemPrefab);
                FindObjectOfType<DrawerScript>().AddItem(thisItemPrefab,true);
                
                if (p != null)
                {
                    Destroy(p);
                }
                Destroy(this.gameObject);
            }
        }

        public void cancelDia()
        {
            dMan.cancelDialogue();
        }

        private void Update()
        {
            // A latch: it is set once the last line has been shown and is never reset here.
            if (dMan.dText.text == lastLine)
            {
                interactedWith = true;
            }

            
            // Emotion flags follow the manager only while this object is the player's
            // interactable; an Emotion value outside the four handled leaves the flags as they
            // were.
            if (animated && player.interactable == this)
            {
                anim.SetBool("Talking", dMan.NPCTalking);

                if (dMan.Emotion == "Normal")
                {
                    anim.SetBool("Angry", false);
                    anim.SetBool("Sad", false);
                    anim.SetBool("Thinking", false);
                }
                else if (dMan.Emotion == "Angry")
                {
                    anim.SetBool("Angry", true);
                    anim.SetBool("Sad", false);
                    anim.SetBool("Thinking", false);
                }
                else if (dMan.Emotion == "Sad")
                {
                    anim.SetBool("Angry", false);
                    anim.SetBool("Sad", true);
                    anim.SetBool("Thinking", false);
                }
                else if (dMan.Emotion == "Thinking")
                {
                    anim.SetBool("Angry", false);
                    anim.SetBool("Sad", false);
                    anim.SetBool("Thinking", true);
                }
            }
            else if(animated)
            {
                anim.SetBool("Talking",false);
            }
            
            // When another interactable is current, the emotion flags and Open are cleared, so the
            // animator goes back to a neutral state.
            if (animated && player.interactable != this)
            {
                anim.SetBool("Angry", false);
                anim.SetBool("Sad", false);
                anim.SetBool("Thinking", false);
            }
            
            if (animated && player.interactable != this)
            {
                anim.SetBool("Open", false);
            }

            
        }
    }
