/*
 * Makes a scene object talk. It shows a hover label with the object's name, walks a node graph
 * from a Dialogue asset, and builds choice buttons from a pool of buttons. StartDialogue picks a
 * node and sends its text to KnotManager through Interact. continueDialogue then lays out that
 * node's choices, follows single "Link" options, adds options that depend on items the player
 * holds, or sets done when the node has no options. A clicked button sends the player to its
 * target node and records "remove" choices, which are drawn dimmer on later visits. Update sets
 * Animator flags from KnotManager while the player is talking to this object.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Unity adds a RectTransform when this component is added and will not let it be removed while
/// this component is there.
/// </summary>
[RequireComponent(typeof(RectTransform))]

public class KnotInteractable : MonoBehaviour
{
    //List of dialogue for objects that don't need scripting

    public string[] monologue;

    //Ink Dialogue
    public Dialogue d;

    public Vector3 targetPosition;
    /// <summary>
    /// Found in Start with FindObjectOfType; Interact hands it every piece of text this object
    /// shows.
    /// </summary>
    KnotManager dMan;

    //what direction the player should face when talking to him
    public int direction;

    /// <summary>
    /// Copied into dMan.NPCPitch each time StartDialogue runs.
    /// </summary>
    public float pitch;

    //whether or not this *is* the PLAYER
    public bool isPlayer;

    /// <summary>
    /// Passed unchanged to KnotManager.SetDialogues with each node's text.
    /// </summary>
    [HideInInspector]
    public GameObject target1;

    [HideInInspector]
    public GameObject target2;

    /// <summary>
    /// Gates the Animator lookup in Start and every Animator call in Update; if true, the object
    /// needs an Animator or anim stays null.
    /// </summary>
    public bool animated;

    [HideInInspector]
    public bool dialogueChoices;

    [HideInInspector]
    public Animator anim;

    /// <summary>
    /// The current node key. It is turned into text for GetNode and read back with int.Parse from
    /// link strings, so node links must be integer strings.
    /// </summary>
    [HideInInspector]
    public int DialogueID; //set when dialogue[i] is called in KnotManager

    /// <summary>
    /// Set true by continueDialogue when the current node has no options.
    /// </summary>
    [HideInInspector]
    public bool done;

    /// <summary>
    /// Update compares its interactable field with this object to decide whether to animate.
    /// </summary>
    KnotClam player;

    //BUTTON CONTENTS
    public GameObject buttonGameObject;
    public Color textColor = new Color(0, 0, 0, 255);
    public GameObject popupText;
    public GameObject thisItemPrefab;
    public GameObject scrollObject;
    public GameObject scrollPanel;

    /// <summary>
    /// A flat list of pairs: an option index at an even position, followed by the node id it was
    /// chosen on. Choosing option 2 on node 5 with action "remove" appends 2 and then 5.
    /// </summary>
    List<int> blacklist = new List<int>();

    Inventory inventory;

    void Start()
    {
        // The choice panel's background stays hidden until createButton shows a choice.
        if (scrollPanel != null)
            scrollPanel.GetComponent<Image>().enabled = false;

        if (animated)
        {
            anim = transform.GetComponent<Animator>();
        }

        player = FindObjectOfType<KnotClam>();
        dMan = FindObjectOfType<KnotManager>();
        inventory = FindObjectOfType<Inventory>();
    }


    //Functions for dialogues with multiple speakers
    //for when they're interrupted
    public void clearBlacklist()
    {
        // Clears every recorded pair, so all options go back to the brighter 0.9 alpha.
        blacklist = new List<int>();
    }

    //Hover Over Function
    GameObject p;

    void OnMouseEnter()
    {
        if (popupText != null)
        {
            // The label is only created when no object tagged Button exists, so hovering gives no
            // label while choices are on screen.
            if (GameObject.FindGameObjectsWithTag("Button").Length == 0)
            {

                Vector3 mousePos = Input.mousePosition;
                // A depth of 10 lets ScreenToWorldPoint return a point 10 units in front of the
                // camera; WorldToScreenPoint then turns it back into a screen point for the UI
                // label.
                mousePos.z = 10;
                p =
                Instantiate(popupText, RectTransformUtility.
                WorldToScreenPoint(Camera.main, Camera.main.
                ScreenToWorldPoint(mousePos)), Quaternion.identity);


                // Parenting to the first Canvas found makes the label draw as UI.
                p.transform.SetParent(FindObjectOfType<Canvas>().transform);

                //Prints the name of the game object the interactable belongs to
                p.GetComponent<Text>().text = "" + this.gameObject.name;
            }
        }
    }
    /// <summary>
    /// Moves the label with the cursor each frame, 0.1 world units above it.
    /// </summary>
    void OnMouseOver()
    {
        if (popupText != null)
        {
            if (GameObject.FindGameObjectsWithTag("Button").Length == 0)
            {
                if (p != null)
                {
                    Vector3 mousePos = Input.mousePosition;
                    mousePos.z = 10;
                    p.transform.position = RectTransformUtility.WorldToScreenPoint(
                        Camera.main,
                        new Vector3(
                            Camera.main.
ScreenToWorldPoint(mousePos).x,
                            Camera.main.
ScreenToWorldPoint(mousePos).y + 0.1f,
                            Camera.main.ScreenToWorldPoint(mousePos).z));
                }
            }
        }
    }
    void OnMouseExit()
    {
        if (popupText != null)
        {
            Destroy(p);
        }
    }

    /// <summary>
    /// Lets other code remove the label, for example when dialogue starts under the cursor.
    /// </summary>
    public void destroyPopup()
    {
        if (p != null)
        {
            Destroy(p);
        }
    }

    //begins the dialogue for Ink Dialogue
    public void StartDialogue(int DialogID)
    {
        // Does nothing without a Dialogue asset; otherwise it moves to the given node, shows its
        // text and sets the speaking pitch.
        if (d != null)
        {
            DialogueID = DialogID;
            Interact(d.GetNode(DialogueID.ToString()).contents);
            dMan.NPCPitch = pitch;
        }
    }

    public void continueDialogue()
    {
        if (d != null)
        {
             // For each inventory option whose itemName matches the name of a held item, a button
             // goes into pool slot j with choice index options.Length + j. For example, on a node
             // with 3 options where inventoryOptions[1] matches, slot 1 gets index 4. The regular
             // choices below only take inactive slots, so they skip these.
             if (d.GetNode(DialogueID.ToString()).inventoryOptions.Count > 0)
            {
                for (
                    int j = 0;
                    j < d.GetNode(DialogueID.ToString()).inventoryOptions.Count;
                    j++
                )
                {
                    for (
                        int k = 0;
                        k < inventory.Items.Count;
                        k++
                    )
                    {
                        if (inventory.Items[k].name ==
                            d.GetNode(
                                DialogueID.ToString()).inventoryOptions[j].itemName
                        )
                        {
                            createButton(
                                d.GetNode(
                                    DialogueID.ToString()
                                ).inventoryOptions[j].link,
                                d.GetNode(
                                    DialogueID.ToString()
                                ).inventoryOptions[j].inGameName,
                                (d.GetNode(
                                    DialogueID.ToString()
                                ).options.Length +
                                    j),
                                j,
                                0.9f
                            );
                        }
                    }
                }
            }

            //If the node has more than 1 node linked to it
            if (d.GetNode(DialogueID.ToString()).options.Length > 1)
            {

                //Creates the buttons for each of the options
                for (
                    int i = 0;
                    i < d.GetNode(DialogueID.ToString()).options.Length;
                    i++
                )
                {

                    // Options without a blacklist entry for this node get alpha 0.9; blacklisted
                    // ones still appear, but at 0.7.
                    if (checkBlacklist(i))
                    {
                        //Find a button that isn't active
                        for (int j = 0;
                            j < scrollObject.GetComponent<ScrollObjectScript>().Buttons.Count; j++)
                        {

                            // Takes the first inactive pool slot. If every slot is active, the
                            // option gets no button.
                            if (scrollObject.GetComponent<ScrollObjectScript>().Buttons[j].activeSelf == false)
                            {
                                createButton(d.GetNode(DialogueID.ToString()).options[i].link, d.GetNode(DialogueID.ToString()).options[i].text[0], i, j, 0.9f);
                                break;
                            }
                        }
                    }
                    else
                    {
                        for (int j = 0;
                            j < scrollObject.GetComponent<ScrollObjectScript>().Buttons.Count; j++)
                        {

                            if (scrollObject.GetComponent<ScrollObjectScript>().Buttons[j].activeSelf == false)
                            {
                                createButton(d.GetNode(DialogueID.ToString()).options[i].link, d.GetNode(DialogueID.ToString()).options[i].text[0], i, j, 0.7f);
                                break;
                            }
                        }
                    }
                }
            }
            //In the case it has only one branch
            else if (d.GetNode(DialogueID.ToString()).options.Length == 1)
            {
                //check if it's a link
                if (d.GetNode(DialogueID.ToString()).options[0].text[0] == "Link")
                {
                    // A lone "Link" option is followed without a button. If the target node has
                    // text, it is shown and DialogueID moves to the target. If not, DialogueID
                    // moves and continueDialogue runs again to lay out the target's choices.
                    if (d.GetNode(d.GetNode(DialogueID.ToString()).options[0].link).contents.Length > 0)
                    {
                        Interact(d.GetNode(d.GetNode(DialogueID.ToString()).options[0].link).contents);
                        // The link is read from the old node before DialogueID is reassigned, so
                        // this order matters.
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
                else if (d.GetNode(DialogueID.ToString()).options.Length == 1)
                {
                    for (int i = 0; i < d.GetNode(DialogueID.ToString()).options.Length; i++)
                    {
                        for (int j = 0; j < scrollObject.GetComponent<ScrollObjectScript>().Buttons.Count; j++)
                        {
                            if (scrollObject.GetComponent<ScrollObjectScript>().Buttons[j].activeSelf == false)
                            {
                                createButton(d.GetNode(DialogueID.ToString()).options[i].link, d.GetNode(DialogueID.ToString()).options[i].text[0], i, j, 0.9f);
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
            //If there's no buttons, check to see if there's dialogue actions tied to it
            if (GameObject.FindGameObjectsWithTag("Button").Length == 0)
            {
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


    void skipDialogue()
    {
        continueDialogue();
    }

    /// <summary>
    /// Returns false when the list holds the pair (i, DialogueID). Even positions check the next
    /// entry, and odd positions check the one before, so each pair is tested from both sides. With
    /// [2,5], i=2 on node 5 gives false. onButtonClicked always adds two entries, which keeps the
    /// j+1 index in range.
    /// </summary>
    bool checkBlacklist(int i)
    { //checks to see if a node needs to be removed
        if (blacklist.Count == 0)
        {
            return true;
        }
        else
        {
            for (int j = 0; j < blacklist.Count; j++)
            {
                if (j % 2 != 0)
                {
                    if (blacklist[j] == DialogueID)
                    {
                        if (blacklist[j - 1] == i)
                        {
                            return false;
                        }
                    }
                }
                else
                {
                    if (blacklist[j] == i)
                    {
                        if (blacklist[j + 1] == DialogueID)
                        {
                            return false;
                        }
                    }
                }
            }
            return true;
        }
    }

    /// <summary>
    /// id is the target node key, t is the label, i is the option index passed on click, buttonID
    /// is the pool slot, and a is the alpha of the black background.
    /// </summary>
    void createButton(string id, string t, int i, int buttonID, float a)
    {
        if (buttonGameObject != null)
        {
            scrollPanel.GetComponent<Image>().enabled = true;
            // (0,1) scrolls the panel back to the top.
            scrollPanel.GetComponent<ScrollRect>().normalizedPosition = new Vector2(0, 1);
            GameObject button = scrollObject.GetComponent<ScrollObjectScript>().Buttons[buttonID];
            button.GetComponent<Image>().color = new Color(0, 0, 0, a);
            button.SetActive(true);
            button.GetComponentInChildren<Text>().text = "" + t;

            // Pool buttons are reused, so old listeners are cleared; otherwise one click would
            // also fire earlier choices.
            button.GetComponent<Button>().onClick.RemoveAllListeners();
            UnityEngine.Events.UnityAction action =
                                               () =>
                                               {
                                                   onButtonClicked(id, i);
                                               };
            button.GetComponent<Button>().onClick.AddListener(action);

            // The content height is the number of active buttons times twice the height of the
            // Button-tagged object at index count-1. For example, 3 active buttons 30 units high
            // give 3 × 60 = 180. The index relies on the active pool buttons carrying the Button
            // tag.
            int count = 0;
            //finds the count of active buttons
            for (int j = 0; j < scrollObject.GetComponent<ScrollObjectScript>().Buttons.Count; j++)
            {
                if (scrollObject.GetComponent<ScrollObjectScript>().Buttons[j].activeSelf == true)
                {
                    count += 1;
                }
            }
            scrollObject.GetComponent<RectTransform>().sizeDelta = new Vector2(
                scrollObject.GetComponent<RectTransform>().rect.width,
                count * (
                    GameObject.FindGameObjectsWithTag("Button")[count - 1].
                    GetComponent<RectTransform>().rect.height * 2
                )
            );
        }
    }

    void onButtonClicked(string id, int i)
    {
        // Inventory choices have i >= options.Length, so they are never blacklisted. The pair is
        // recorded against the old DialogueID before it moves to id.
        if (d.GetNode(DialogueID.ToString()).options.Length > i)
            if (d.GetNode(DialogueID.ToString()).options[i].action == "remove")
            {
                blacklist.Add(i);
                blacklist.Add(DialogueID);
            }

        Interact(d.GetNode(id).contents);
        DialogueID = int.Parse(id);
        removeButtons();
        scrollPanel.GetComponent<Image>().enabled = false;
    }

    public void removeButtons()
    {
        // Deactivating every slot frees the whole pool for the next layout.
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
    /// Virtual so subclasses can change what an interaction does. By default it sends the text,
    /// both targets and this object to KnotManager, then clears any choice buttons.
    /// </summary>
    public virtual void Interact(string[] dialogue)
    {
        dMan.SetDialogues(dialogue, target1, target2, this);
        removeButtons();                // remove the buttons before continuing

    }

    public void addItem()
    {
        // Only objects tagged ITEM are picked up. The prefab goes into the inventory and the
        // drawer, the hover label is removed, and this object is destroyed.
        if (gameObject.tag == "ITEM")
        {
            FindObjectOfType<Inventory>().Items.Add(thisItemPrefab);
            //Adds it to the drawer
            FindObjectOfType<DrawerScript>().AddItem(thisItemPrefab, true);
            if (p != null)
            {
                Destroy(p);
            }
            Destroy(this.gameObject);
        }
    }

    public void cancelDia()
    {
        // Hands cancelling to KnotManager; nothing on this object is reset here.
        dMan.cancelDialogue();
    }

    void Update()
    {
        // Only the object the player is talking to follows KnotManager. Each of the four known
        // Emotion values sets exactly one matching flag, or none for "Normal"; any other value
        // leaves the flags as they were.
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
        else if (animated)
        {
            anim.SetBool("Talking", false);
        }

        // When this object is not the player's current interactable, its emotion and Open flags
        // are cleared, so it falls back to idle.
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
