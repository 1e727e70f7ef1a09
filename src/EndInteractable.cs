/*
 * Makes a scene object clickable and talkative: it shows a floating name label on hover and runs a
 * branching conversation from a Dialogue graph through the EndManager. StartDialogue shows a
 * node's lines. continueDialogue then fills pooled scroll-panel buttons with that node's options,
 * or follows a lone "Link" option automatically. A click stores "remove" choices in a blacklist,
 * shows the linked node and hides the buttons. DialogueID carries the current node between these
 * calls. Update mirrors the manager's talking and emotion state onto an Animator while the
 * player's interactable is this object.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

[RequireComponent(typeof(RectTransform))]
public class EndInteractable : MonoBehaviour {
    public string[] monologue;
    public Dialogue d;
    public Vector3 targetPosition;

    /// <summary>
    /// Looked up in Start, so Start must run before any dialogue method or Update uses it.
    /// </summary>
    private EndManager dMan;

    public int direction;

    public float pitch;
    public bool isPlayer;

    [HideInInspector]
    public GameObject target1;
    [HideInInspector]
    public GameObject target2;


    /// <summary>
    /// When true, Start fetches the Animator and Update drives it; when false, anim stays unset and
    /// Update leaves it alone.
    /// </summary>
    public bool animated;
    [HideInInspector]
    public bool dialogueChoices;

    [HideInInspector]
    public Animator anim;

    /// <summary>
    /// Key of the current node: it is turned into a string for d.GetNode, and link strings are
    /// turned back into it with int.Parse, so links must be integer text.
    /// </summary>
    [HideInInspector]
    public int DialogueID;

    /// <summary>
    /// Set once the current node has no options left to show.
    /// </summary>
    [HideInInspector]
    public bool done;

    private EndClam player;

    public GameObject buttonGameObject;
    public GameObject popupText;
    public GameObject thisItemPrefab;

    public GameObject scrollObject;
    public GameObject scrollPanel;


    private Inventory inventory;
    public Color textColor = new Color(0,0,0,255);

    /// <summary>
    /// Flat list of pairs: an option index followed by its node ID. For example, removing option 2
    /// of node 5 appends 2 and then 5.
    /// </summary>
    private List<int> blacklist = new List<int>();

    /// <summary>
    /// The live hover label, or null when none is shown.
    /// </summary>
    GameObject p;
    void Start() {
        if (scrollPanel != null) {
            // The panel background stays hidden until createButton first shows a choice.
            scrollPanel.GetComponent<Image>().enabled = false;
        }
        if (animated) {
            anim = this.GetComponent<Animator>();
        }
        player = FindObjectOfType<EndClam>();
        dMan = FindObjectOfType<EndManager>();
        inventory = FindObjectOfType<Inventory>();
    }

    private void OnMouseEnter() {
        // FindGameObjectsWithTag only returns active objects, so no label appears while choice
        // buttons are on screen.
        if (popupText != null && GameObject.FindGameObjectsWithTag("Button").Length == 0) {
            Vector3 mousePos = Input.mousePosition;
            // A depth of 10 gives ScreenToWorldPoint a point in front of the camera; the result is
            // then projected back to screen space for the UI label.
            mousePos.z = 10;

            Vector2 objectPos = Camera.main.WorldToScreenPoint(Camera.main.ScreenToWorldPoint(mousePos));

            p = Instantiate(popupText, objectPos, Quaternion.identity);
            // Parenting the label to the first Canvas found makes it render as UI.
            p.transform.SetParent(FindObjectOfType<Canvas>().transform);
            p.GetComponent<Text>().text = ""+gameObject.name;
        }
    }

    private void OnMouseOver() {
        if (popupText != null && GameObject.FindGameObjectsWithTag("Button").Length == 0 && p != null) {
            Vector3 mousePos = Input.mousePosition;
            mousePos.z = 10;

            Vector3 mouseWorldPos = Camera.main.ScreenToWorldPoint(mousePos);
            // Raising the world point by 0.1 before projecting it keeps the label just above the
            // cursor.
            Vector2 objectPos = Camera.main.WorldToScreenPoint(new Vector3(mouseWorldPos.x, mouseWorldPos.y + 0.1f, mouseWorldPos.z));

            p.transform.position = objectPos;
        }
    }

    private void OnMouseExit() {
        if (popupText != null) {
            Destroy(p);
        }
    }


    public void destroyPopup() {
        if (p != null) {
            Destroy(p);
        }
    }
    

    /// <summary>
    /// Moves to the given node, hands its lines to the manager, then sets the voice pitch used for
    /// this NPC.
    /// </summary>
    public void StartDialogue(int DialogID) {
        if (d != null) {
            DialogueID = DialogID;
            Interact(d.GetNode(DialogueID.ToString()).contents);
            dMan.NPCPitch = pitch;
        }
    }

    public void continueDialogue() {
        if (d != null) {
            // Each inventory option whose itemName matches a held item's name gets pooled button
            // u, with index options.Length + u. With 3 normal options, inventory option 1 gets
            // index 4, which onButtonClicked's length check skips for blacklisting.
            if (d.GetNode(DialogueID.ToString()).inventoryOptions.Count > 0) {
                
                for (int u = 0; u < d.GetNode(DialogueID.ToString()).inventoryOptions.Count; u++) {
                    for (int y = 0; y < inventory.Items.Count; y++) {
                        if (inventory.Items[y].name == d.GetNode(DialogueID.ToString()).inventoryOptions[u].itemName) {
                            createButton(d.GetNode(DialogueID.ToString()).inventoryOptions[u].link, d.GetNode(DialogueID.ToString()).inventoryOptions[u].inGameName, d.GetNode(DialogueID.ToString()).options.Length + u, u, 0.9f);
                        }
                    }
                }


            }
            // Each option takes the first inactive pooled button. Options not yet removed get
            // alpha 0.9; removed ones are still shown, at alpha 0.7, which the check below counts
            // as pressed.
            if (d.GetNode(DialogueID.ToString()).options.Length > 1) {

                for (int i = 0; i < d.GetNode(DialogueID.ToString()).options.Length; i++) {


                    if(checkBlacklist(i)) {
                        for (int u = 0; u < scrollObject.GetComponent<ScrollObjectScript>().Buttons.Count; u++) {
                            if (!scrollObject.GetComponent<ScrollObjectScript>().Buttons[u].activeSelf) {
                                createButton(d.GetNode(DialogueID.ToString()).options[i].link, d.GetNode(DialogueID.ToString()).options[i].text[0], i, u, 0.9f);
                                break;
                            }
                        }
                        
                    } else {
                        for (int u = 0; u < scrollObject.GetComponent<ScrollObjectScript>().Buttons.Count; u++) {
                            if (!scrollObject.GetComponent<ScrollObjectScript>().Buttons[u].activeSelf) {
                                createButton(d.GetNode(DialogueID.ToString()).options[i].link, d.GetNode(DialogueID.ToString()).options[i].text[0], i, u, 0.7f);
                                break;
                            }
                        }
                    }


                }
            } else if (d.GetNode(DialogueID.ToString()).options.Length == 1) {

                // A lone option whose text is "Link" is followed without showing a button.
                if (d.GetNode(DialogueID.ToString()).options[0].text[0] == "Link") {

                    if (d.GetNode(d.GetNode(DialogueID.ToString()).options[0].link).contents.Length > 0) {
                       
                        // The lines are taken from the link before DialogueID moves, because the
                        // link is read from the current node.
                        Interact(d.GetNode(d.GetNode(DialogueID.ToString()).options[0].link).contents);
                        DialogueID = int.Parse(d.GetNode(DialogueID.ToString()).options[0].link);

                    } else {
                        //Don't show dialogue, show the next node
                        DialogueID = int.Parse(d.GetNode(DialogueID.ToString()).options[0].link);


                        // The linked node has no lines of its own, so continueDialogue runs again
                        // at once to show that node's options.
                        skipDialogue();

                        return;
                    }

                } else {

                    // A single option without "Link" text still needs a button to be chosen.
                    for (int i = 0; i < d.GetNode(DialogueID.ToString()).options.Length; i++) {

                        //This is for only one options step
                        for (int u = 0; u < scrollObject.GetComponent<ScrollObjectScript>().Buttons.Count; u++) {
                            if (!scrollObject.GetComponent<ScrollObjectScript>().Buttons[u].activeSelf) {
                                createButton(d.GetNode(DialogueID.ToString()).options[i].link, d.GetNode(DialogueID.ToString()).options[i].text[0], i, u, 0.9f);
                                break;
                            }
                        }

                    }

                }
            }
            if (d.GetNode(DialogueID.ToString()).options.Length == 0) {
                done = true;
            }

            //Test to see if all buttons have been selected, and if so, execute the RAC link
            GameObject[] totalButtons = GameObject.FindGameObjectsWithTag("Button");
            int pressedButtons = 0;

            for (int i = 0; i < totalButtons.Length; i++) {
                if (totalButtons[i].GetComponent<Image>().color.a == 0.7f) {
                    pressedButtons++;
                }
                if(i + 1 == totalButtons.Length && totalButtons.Length == pressedButtons) {
                    //Last button and all are pressed
                    //Link to RAC if RAC link is present
                    if (d.GetNode(DialogueID.ToString()).nodeActions.Length > 0) {
                        if (d.GetNode(DialogueID.ToString()).nodeActions[0].action == "rac") {
                            scrollPanel.GetComponent<Image>().enabled = false;
                            Interact(d.GetNode(d.GetNode(DialogueID.ToString()).nodeActions[0].link).contents);
                            DialogueID = int.Parse(d.GetNode(DialogueID.ToString()).nodeActions[0].link);
                        }
                    }
                }
            }

        }
    }

    void skipDialogue() {
        //This is for the next node if there is nothing in the last.

        continueDialogue();
    }

    /// <summary>
    /// Returns false when the pair (i, DialogueID) was recorded. Even indices hold option indices
    /// and odd ones hold node IDs, so each pair is tested from either of its entries.
    /// </summary>
    bool checkBlacklist(int i) {
        if (blacklist.Count == 0) {
            return true;
        }
        for (int u = 0; u < blacklist.Count; u++) {
            if (u % 2 != 0) {
                //index + 1 is DialogueID, index is i
                if (blacklist[u] == DialogueID && blacklist[u - 1] == i) {
                    return false;
                }
            } else {
                //index is i, index + 1 is DialogueID
                if (blacklist[u] == i && blacklist[u + 1] == DialogueID) {
                    return false;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Reuses the pooled button at buttonID instead of creating one. The alpha value a marks it as
    /// fresh (0.9) or removed (0.7), and clicking it leads to node id.
    /// </summary>
    void createButton(string id, string t, int i, int buttonID, float a) {
        if (buttonGameObject != null) {
            scrollPanel.GetComponent<Image>().enabled = true;

            // (0, 1) scrolls the list back to the top.
            scrollPanel.GetComponent<ScrollRect>().normalizedPosition = new Vector2(0, 1);


            GameObject newButtonObject = scrollObject.GetComponent<ScrollObjectScript>().Buttons[buttonID];

            newButtonObject.GetComponent<Image>().color = new Color(0, 0, 0, a);


            newButtonObject.SetActive(true);
            newButtonObject.GetComponentInChildren<Text>().text = "" + t;




            // Pooled buttons keep their listeners between nodes, so the old handler must be
            // cleared first or one click would fire several handlers.
            newButtonObject.GetComponent<Button>().onClick.RemoveAllListeners();
            // The lambda keeps this button's own id and i.
            UnityAction action = () => onButtonClicked(id, i);

            newButtonObject.GetComponent<Button>().onClick.AddListener(action);

            int totalButtons = 0;

            for (int u = 0; u < scrollObject.GetComponent<ScrollObjectScript>().Buttons.Count; u++) {
                if(scrollObject.GetComponent<ScrollObjectScript>().Buttons[u].activeSelf) {
                    totalButtons++;
                }
            }
            
            // Content height is the number of active buttons times twice the height of one tagged
            // button. For example, 3 active buttons 30 units tall give a height of 180.
            scrollObject.GetComponent<RectTransform>().sizeDelta = new Vector2(scrollObject.GetComponent<RectTransform>().rect.width, totalButtons * (GameObject.FindGameObjectsWithTag("Button")[totalButtons - 1].GetComponent<RectTransform>().rect.height * 2));

        }
    }

    void onButtonClicked(string id, int i) {
        // Only regular option indices are checked here; inventory options have indices of
        // options.Length or more.
        if (d.GetNode(DialogueID.ToString()).options.Length > i) {
            if (d.GetNode(DialogueID.ToString()).options[i].action == "remove") {
                blacklist.Add(i);
                blacklist.Add(DialogueID);
            }
        }

        // Interact also hides the buttons, and the panel background is hidden afterwards.
        Interact(d.GetNode(id).contents);
        DialogueID = int.Parse(id);
        removeButtons();
        scrollPanel.GetComponent<Image>().enabled = false;
    }

    public void removeButtons() {
        if (scrollObject != null) {
            List<GameObject> buttonsInScroll = scrollObject.GetComponent<ScrollObjectScript>().Buttons;
            for (int i = 0; i < buttonsInScroll.Count; i++) {
                buttonsInScroll[i].SetActive(false);
            }
        }
    }

    /// <summary>
    /// Overridable entry point: it passes the lines, both targets and this object to the manager,
    /// then clears any choice buttons.
    /// </summary>
    public virtual void Interact(string[] dialogue) {
        dMan.SetDialogues(dialogue, target1, target2, this);
        removeButtons();


    }

    /// <summary>
    /// Only objects tagged ITEM are collected: the prefab goes to the inventory and the drawer,
    /// then the label and this object are destroyed.
    /// </summary>
    public void addItem() {
        if (gameObject.tag == "ITEM") {
            FindObjectOfType<Inventory>().Items.Add(thisItemPrefab);
            FindObjectOfType<DrawerScript>().AddItem(thisItemPrefab, true);

            if (p != null) {
                Destroy(p);
            }
            Destroy(gameObject);
        }
    }

    public void cancelDia() {
        dMan.cancelDialogue();
    }

    void Update() {
        // Emotion strings other than the four named ones leave the mood flags as they were.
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
        // When another object is being talked to, the mood and Open flags reset so this object
        // returns to idle.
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
