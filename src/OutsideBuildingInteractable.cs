/*
 * Makes a scene object hoverable and runs a branching conversation for it. Hovering spawns a name
 * label that follows the cursor. StartDialogue and continueDialogue walk the nodes of the Dialogue
 * asset d: each node's lines go to the OutsideBuildingManager through Interact, and its options
 * fill the pooled buttons of scrollObject. A button click can record a removal in blacklist, moves
 * DialogueID to the linked node and hides the buttons again. While the player's current
 * interactable is this object, Update copies the manager's talking flag and emotion onto the
 * Animator.
 */
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.SceneManagement;

[RequireComponent(typeof(RectTransform))]
public class OutsideBuildingInteractable : MonoBehaviour {
    public string[] monologue;

    /// <summary>
    /// Conversation graph, looked up by the decimal text of DialogueID, so every link and
    /// node-action target must be integer text for the int.Parse calls below to succeed.
    /// </summary>
    public Dialogue d;
    public Vector3 targetPosition; //Where the player moves to when interacting.
    private OutsideBuildingManager dMan; //Pull the outsidedialoguemanager.
    public int direction; //1 = left, 2 = right.
    public float pitch;
    public bool isPlayer;

    [HideInInspector]public GameObject target1; //The target of the dialogue (player).
    [HideInInspector] public GameObject target2; //The secondary target of the dialogue (usually the item).
    public bool animated;

    [HideInInspector]public bool dialogueChoices;

    [HideInInspector]public Animator anim;
    /// <summary>
    /// Id of the node being shown. Each branch calls Interact before updating it, so during
    /// SetDialogues it still holds the previous node's id.
    /// </summary>
    [HideInInspector]public int DialogueID;
    [HideInInspector]public bool done;

    OutsideBuildingClam player;

    public GameObject buttonGameObject;
    public GameObject popupText;
    public GameObject thisItemPrefab;

    public GameObject scrollObject;
    public GameObject scrollPanel;

    private Inventory inventory;

    public Color textColor = new Color(0, 0, 0, 255);

    /// <summary>
    /// Hover label instance, kept so the exit, popup and pickup paths can destroy it.
    /// </summary>
    GameObject p;

    /// <summary>
    /// Flat list of (option index, node id) pairs, appended two at a time by onButtonClicked; for
    /// example [2, 5] marks option 2 of node 5 as removed.
    /// </summary>
    List<int> blacklist = new List<int>();

    void Start() {
        
        if (scrollPanel != null) {
            // The choice panel stays hidden until createButton shows a choice.
            scrollPanel.GetComponent<Image>().enabled = false;
        }
        if (animated) {
            // The Animator is only fetched when animated is set, and every Animator call in Update
            // checks animated first.
            anim = GetComponent<Animator>();
        }
        player = FindObjectOfType<OutsideBuildingClam>();
        dMan = FindObjectOfType<OutsideBuildingManager>();
        inventory = FindObjectOfType<Inventory>();
    }

    void OnMouseEnter() {
        // Labels only appear while no active object is tagged Button, that is, while no choice
        // list is open.
        if (popupText != null && GameObject.FindGameObjectsWithTag("Button").Length == 0) {
            Vector3 mousePos = Input.mousePosition;
            // A depth of 10 in front of the camera gives ScreenToWorldPoint a world point, which
            // is then turned back into a screen position for the label.
            mousePos.z = 10;
            p = Instantiate(popupText, RectTransformUtility.WorldToScreenPoint(Camera.main, Camera.main.ScreenToWorldPoint(mousePos)), Quaternion.identity);
            p.transform.SetParent(FindObjectOfType<Canvas>().transform);
            p.GetComponent<Text>().text = "" + gameObject.name;
        }
    }

    void OnMouseOver() {
        if (popupText != null && GameObject.FindGameObjectsWithTag("Button").Length == 0 && p != null) {
            Vector3 mousePos = Input.mousePosition;
            mousePos.z = 10;

            // Keeps the label between x -6.4 and 6.4 in world units and 0.1 above the cursor; a
            // cursor at x 8 puts the label at x 6.4.
            if (Camera.main.ScreenToWorldPoint(mousePos).x > 6.4) {
                p.transform.position = RectTransformUtility.WorldToScreenPoint(Camera.main,
                    new Vector3(6.4f, Camera.main.ScreenToWorldPoint(mousePos).y + 0.1f, Camera.main.ScreenToWorldPoint(mousePos).z));
            } else if (Camera.main.ScreenToWorldPoint(mousePos).x < -6.4) {
                p.transform.position = RectTransformUtility.WorldToScreenPoint(Camera.main, 
                    new Vector3(-6.4f, Camera.main.ScreenToWorldPoint(mousePos).y + 0.1f, Camera.main.ScreenToWorldPoint(mousePos).z));
            } else {
                p.transform.position = RectTransformUtility.WorldToScreenPoint(Camera.main, 
                    new Vector3(Camera.main.ScreenToWorldPoint(mousePos).x, Camera.main.ScreenToWorldPoint(mousePos).y + 0.1f, Camera.main.ScreenToWorldPoint(mousePos).z));
            }
        }
    }

    void OnMouseExit() {
        if (popupText != null) {
            Destroy(p);
        }
    }

    public void destroyPopup() {
        if (p != null) {
            Destroy(p);
        }
    }

    //Start a dialogue.
    public void StartDialogue(int DialogID) {
        if (d != null) {
            // A fresh list for each conversation, so removals from an earlier talk do not dim
            // options now.
            blacklist = new List<int>();

            DialogueID = DialogID;

            Interact(d.GetNode(DialogueID.ToString()).contents);

            // The manager gets this object's voice pitch only after the first lines were handed
            // over.
            dMan.NPCPitch = pitch;
        }
    }

    //Continue a dialogue.
    public void continueDialogue() {
        if (d != null) {
            DialogueNode currentNode = d.GetNode(DialogueID.ToString());
            // Shows one button for each held item whose name matches an inventory option. It uses
            // slot j and option index options.Length + j, which lies past the end of options, so
            // onButtonClicked skips its action lookup for these buttons.
            if(currentNode.inventoryOptions.Count > 0) {
                for(int j = 0; j < currentNode.inventoryOptions.Count; j++) {
                    for(int i = 0; i < inventory.Items.Count; i++) {
                        if(inventory.Items[i].name == currentNode.inventoryOptions[j].itemName) {
                            createButton(currentNode.inventoryOptions[j].link, currentNode.inventoryOptions[j].inGameName, currentNode.options.Length + j, j, 0.9f);
                        }
                    }
                }
            }

            if (currentNode.options.Length > 1) {
                for (int i = 0; i < currentNode.options.Length; i++) {
                    // Blacklisted options still get a button, only dimmer: alpha 0.7 instead of
                    // 0.9. Each option takes the first inactive pooled button.
                    if (checkBlacklist(i)) {
                        for (int x = 0; x < scrollObject.GetComponent<ScrollObjectScript>().Buttons.Count; x++) {
                            GameObject button = scrollObject.GetComponent<ScrollObjectScript>().Buttons[x];
                            if (!button.activeSelf) {
                                createButton(currentNode.options[i].link, currentNode.options[i].text[0], i, x, 0.9f);
                                break;
                            }
                        }
                    } else {
                        for(int x = 0; x < scrollObject.GetComponent<ScrollObjectScript>().Buttons.Count; x++) {
                            GameObject button = scrollObject.GetComponent<ScrollObjectScript>().Buttons[x];
                            if(!button.activeSelf) {
                                createButton(currentNode.options[i].link, currentNode.options[i].text[0], i, x, 0.7f);
                                break;
                            }
                        }
                    }
                }
            } else if(currentNode.options.Length == 1) {
                // A lone option whose first text is Link is followed at once, without a button. If
                // the target node has no lines, continueDialogue runs again on that node, so a
                // chain of empty nodes is passed through.
                if (currentNode.options[0].text[0] == "Link") {
                    string link = currentNode.options[0].link;
                    if (d.GetNode(link).contents.Length > 0) {
                        Interact(d.GetNode(link).contents);
                        DialogueID = int.Parse(currentNode.options[0].link);
                        return;
                    } else {
                        DialogueID = int.Parse(currentNode.options[0].link);
                        skipDialogue();
                        return;
                    }
                } else {
                    for (int i = 0; i < currentNode.options.Length; i++) {
                        for (int x = 0; x < scrollObject.GetComponent<ScrollObjectScript>().Buttons.Count; x++) {
                            GameObject button = scrollObject.GetComponent<ScrollObjectScript>().Buttons[x];
                            if (!button.activeSelf) {
                                createButton(currentNode.options[i].link, currentNode.options[i].text[0], i, x, 0.9f);
                                break;
                            }
                        }
                    }
                }
            }
            // A node with no options marks the conversation as done.
            if (currentNode.options.Length == 0) {
                done = true;
            }

            // When no buttons were shown, a first node action of rac jumps straight to its linked
            // node.
            if (GameObject.FindGameObjectsWithTag("Button").Length == 0) {
                if (currentNode.nodeActions.Length > 0) {
                    if (currentNode.nodeActions[0].action == "rac") {
                        Interact(d.GetNode(currentNode.nodeActions[0].link).contents);
                        DialogueID = int.Parse(currentNode.nodeActions[0].link);
                    }
                }
            }
        }
    }

    void skipDialogue() {
        continueDialogue();
    }

    /// <summary>
    /// Returns false when option i of the current node was removed. Even positions hold option
    /// indexes and odd ones hold node ids, so each pair is matched from whichever side the loop is
    /// on: with [2, 5] and DialogueID 5, checkBlacklist(2) fails at x 0.
    /// </summary>
    bool checkBlacklist(int i) {
        if (blacklist.Count == 0) { return true; }
        for (int x = 0; x < blacklist.Count; x++) {
            if (x % 2 != 0) {
                if (blacklist[x] == DialogueID && blacklist[x-1] == i) {
                    return false;
                }
            } else {
                if(blacklist[x] == i && blacklist[x+1] == DialogueID) {
                    return false;
                }
            }
        }
        return true;
    }

    void createButton(string id, string t, int i, int buttonID, float a) {
        if (buttonGameObject != null) {
            scrollPanel.GetComponent<Image>().enabled = true;
            // Scrolls the list back to the top each time a button is added.
            scrollPanel.GetComponent<ScrollRect>().normalizedPosition = new Vector2(0, 1);

            GameObject b = scrollObject.GetComponent<ScrollObjectScript>().Buttons[buttonID];
            b.GetComponent<Image>().color = new Color(0, 0, 0, a);
            b.SetActive(true);
            b.GetComponentInChildren<Text>().text = "" + t;
            // Old listeners are cleared first because pooled buttons are reused across nodes; the
            // lambda captures id and i for this node.
            b.GetComponent<Button>().onClick.RemoveAllListeners();
            b.GetComponent<Button>().onClick.AddListener(() => { this.onButtonClicked(id, i); });
            int size = 0;
            for(int x = 0; x < scrollObject.GetComponent<ScrollObjectScript>().Buttons.Count; x++) {
                if(scrollObject.GetComponent<ScrollObjectScript>().Buttons[x].activeSelf) {
                    size++;
                }
            }
            // Content height is the number of active buttons times twice a tagged button's height:
            // three buttons 30 high give 180.
            scrollObject.GetComponent<RectTransform>().sizeDelta = 
                new Vector2(scrollObject.GetComponent<RectTransform>().rect.width, 
                    size * (GameObject.FindGameObjectsWithTag("Button")[size - 1].GetComponent<RectTransform>().rect.height * 2));
        }
    }

    void onButtonClicked(string id, int i) { //i determines placement of the node this button is pointing to.
        // Only regular options can carry a remove action; inventory buttons pass an index past the
        // end and skip this.
        if (d.GetNode(DialogueID.ToString()).options.Length > i) {
            string action = d.GetNode(DialogueID.ToString()).options[i].action;

            if (action == "remove") {
                blacklist.Add(i);
                blacklist.Add(DialogueID);
            }
        }

        Interact(d.GetNode(id).contents);
        DialogueID = int.Parse(id);
        removeButtons();
        scrollPanel.GetComponent<Image>().enabled = false;
    }

    public void removeButtons() {
        if (scrollObject != null) {
            List<GameObject> buttons = scrollObject.GetComponent<ScrollObjectScript>().Buttons;

            foreach(GameObject button in buttons) {
                button.SetActive(false);
            }
        }
    }

    //Immediately made virtual.
    public virtual void Interact(string[] dialogue) {
        dMan.SetDialogues(dialogue, target1, target2, this);

        removeButtons();
    }

    public void addItem() {
        // Only objects tagged ITEM can be picked up; the prefab goes to the inventory and the
        // drawer before this object is destroyed.
        if (this.gameObject.tag == "ITEM") {
            FindObjectOfType<Inventory>().Items.Add(thisItemPrefab);
            FindObjectOfType<DrawerScript>().AddItem(thisItemPrefab, true);
            if (p != null) {
                Destroy(p);
            }
            Destroy(this.gameObject);
        }
    }

    public void cancelDia() {
        dMan.cancelDialogue();
    }

    void Update() {
        // An emotion string other than the four listed leaves the mood bools as they were.
        if (animated && player.interactable == this) {
            anim.SetBool("Talking", dMan.NPCTalking);
            if (dMan.Emotion == "Normal") {
                anim.SetBool("Angry", false);
                anim.SetBool("Sad", false);
                anim.SetBool("Thinking", false);
            } else if (dMan.Emotion == "Angry") {
                anim.SetBool("Angry", true);
                anim.SetBool("Sad", false);
                anim.SetBool("Thinking", false);
            } else if (dMan.Emotion == "Sad") {
                anim.SetBool("Angry", false);
                anim.SetBool("Sad", true);
                anim.SetBool("Thinking", false);
            } else if (dMan.Emotion == "Thinking") {
                anim.SetBool("Angry", false);
                anim.SetBool("Sad", false);
                anim.SetBool("Thinking", true);
            }
        } else if (animated) {
            anim.SetBool("Talking", false);
        }

        // When another interactable is active, every mood and the Open flag are reset.
        if (animated && player.interactable != this) {
            anim.SetBool("Angry", false);
            anim.SetBool("Sad", false);
            anim.SetBool("Thinking", false);
        } 

        if (animated && player.interactable != this) {
            anim.SetBool("Open", false);
        }
    }
}
