/*
 * Attaches a clickable scene object (item, examinable or NPC) to the dialogue system. It shows a
 * hover label with the object's name, and it walks a node graph from `d` keyed by `DialogueID`.
 * Interact hands lines to the clubManager together with the two speaking objects. continueDialogue
 * turns the current node's options into buttons drawn from a fixed pool in ScrollObjectScript, or
 * follows automatic links and actions. onButtonClicked moves to the chosen node and records
 * options that should then be shown dimmed. StartDialogue must be called first, because it resets
 * that record and sets the starting node.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

[RequireComponent (typeof (RectTransform))]
public class clubInteractable : MonoBehaviour

{

    /// <summary>
    /// Lines spoken when this object is examined without branching dialogue.
    /// </summary>
    public string[] monologue; 

    public Dialogue d;
    /// <summary>
    /// World position the character walks to before the interaction fires. `direction` is the
    /// facing applied on arrival.
    /// </summary>
    public Vector3 targetPosition;
    clubManager dMan;
    public int direction;
    public float pitch;


    public bool isPlayer;

    [HideInInspector]
    public GameObject target1;
    [HideInInspector]
    public GameObject target2;
    public bool animated;
    [HideInInspector]
    public bool dialogueChoices;
    [HideInInspector]
    public Animator anim;

    [HideInInspector]
    public int DialogueID;
    [HideInInspector]
    public bool done;

    clubClam player;

    private Inventory inventory;

    /// <summary>
    /// Flat list of (option index, DialogueID) pairs, appended two at a time. checkBlacklist reads
    /// it in pairs.
    /// </summary>
    private List<int> blacklist = new List<int>();

    public GameObject buttonGameObject;

    public Color textColor = new Color(0, 0, 0, 255);

    public GameObject popupText;
    /// <summary>
    /// The hover label currently shown, if any. It is destroyed on mouse exit, by destroyPopup, or
    /// when the item is picked up.
    /// </summary>
    GameObject p;

    public GameObject thisItemPrefab;

    public GameObject scrollObject;
    public GameObject scrollPanel;

    // Use this for initialization
    void Start() {

        if(scrollPanel != null)
        {
           scrollPanel.GetComponent<Image>().enabled = false;  
        }        

        if(animated) {
            anim = GetComponent<Animator>();
        }

        player = FindObjectOfType<clubClam>();
        dMan = FindObjectOfType<clubManager>();
        inventory = FindObjectOfType<Inventory>();
    }

    /// <summary>
    /// Creates the name label at the cursor, but only while no choice buttons exist, so it cannot
    /// cover a dialogue choice.
    /// </summary>
    private void OnMouseEnter() {
        if(popupText != null)
        {
            if (GameObject.FindGameObjectsWithTag("Button").Length == 0)
            {
                Vector3 mousePos = Input.mousePosition;
                mousePos.z = 10f;

                p = Instantiate(popupText, RectTransformUtility.WorldToScreenPoint(Camera.main, Camera.main.ScreenToWorldPoint(mousePos)), Quaternion.identity);
                p.transform.SetParent(FindObjectOfType<Canvas>().transform);
                p.GetComponent<Text>().text = "" + this.gameObject.name;              
            }
        }
    }

    private void OnMouseOver()
    {
        if (popupText != null)
        {
            if (GameObject.FindGameObjectsWithTag("Button").Length == 0)
            {
                if (p != null)
                {
                    Vector3 mousePos = Input.mousePosition;
                    mousePos.z = 10f;

                    // Keeps the label 0.1 world units above the cursor, with x clamped to [-6.4,
                    // 19] so it stays in view.
                    if (Camera.main.ScreenToWorldPoint(mousePos).x > 19)
                    {
                        p.transform.position = RectTransformUtility.WorldToScreenPoint(Camera.main, new Vector3(19, Camera.main.ScreenToWorldPoint(mousePos).y + .1f, Camera.main.ScreenToWorldPoint(mousePos).z));
                    }
                    else if(Camera.main.ScreenToWorldPoint(mousePos).x < -6.4)
                    {
                        p.transform.position = RectTransformUtility.WorldToScreenPoint(Camera.main, new Vector3(-6.4f, Camera.main.ScreenToWorldPoint(mousePos).y + .1f, Camera.main.ScreenToWorldPoint(mousePos).z));
                    }
                    else
                    {
                        p.transform.position = RectTransformUtility.WorldToScreenPoint(Camera.main, new Vector3(Camera.main.ScreenToWorldPoint(mousePos).x, Camera.main.ScreenToWorldPoint(mousePos).y + .1f, Camera.main.ScreenToWorldPoint(mousePos).z));
                    }
                }
            }
        }
    }

    private void OnMouseExit() {

        if(popupText != null)
        {
            Destroy(p);
        }
    }

    public void destroyPopup()
    {
        if(p != null)
        {
            Destroy(p);  
        }
    }

    // Start Dialogue with this NPC
    public void StartDialogue(int DialogID) {
        if(d != null) {
            blacklist = new List<int>();
            DialogueID = DialogID;
            Interact(d.GetNode(DialogueID.ToString()).contents);
            dMan.NPCPitch = pitch;
        }
    }

    // Continue the dialogue
    // Player and NPC have to call this function
    public void continueDialogue() {
        if(d != null) {

            if(d.GetNode(DialogueID.ToString()).inventoryOptions.Count > 0) {
                for(int i = 0; i < d.GetNode(DialogueID.ToString()).inventoryOptions.Count; i++)
                {
                    for (int j = 0; j < inventory.Items.Count; j++)
                    {
                        if (inventory.Items[j].name == d.GetNode(DialogueID.ToString()).inventoryOptions[i].itemName) {
                            // Inventory buttons report their index offset by options.Length, so
                            // their blacklist entries do not collide with normal option indexes.
                            createButton(d.GetNode(DialogueID.ToString()).inventoryOptions[i].link, d.GetNode(DialogueID.ToString()).inventoryOptions[i].inGameName, d.GetNode(DialogueID.ToString()).options.Length + i, i, true, .9f);
                        }
                    }
                }
            }

            if (d.GetNode(DialogueID.ToString()).options.Length > 1) {

                for(int i = 0; i < d.GetNode(DialogueID.ToString()).options.Length; i++) {
                    // Options not yet used show at alpha 0.9. Blacklisted ones are still offered,
                    // but dimmed to 0.7.
                    if(checkBlacklist(i)) {
                        for (int j = 0; j < scrollObject.GetComponent<ScrollObjectScript>().Buttons.Count; j++)
                        {
                            if(!scrollObject.GetComponent<ScrollObjectScript>().Buttons[j].activeSelf)
                            {
                                createButton(d.GetNode(DialogueID.ToString()).options[i].link, d.GetNode(DialogueID.ToString()).options[i].text[0], i, j, false, .9f);
                                break;
                            }
                        }
                    }
                    else {
                        for (int j = 0; j < scrollObject.GetComponent<ScrollObjectScript>().Buttons.Count; j++)
                        {
                            if (!scrollObject.GetComponent<ScrollObjectScript>().Buttons[j].activeSelf)
                            {
                                createButton(d.GetNode(DialogueID.ToString()).options[i].link, d.GetNode(DialogueID.ToString()).options[i].text[0], i, j, false, .7f);
                                break;
                            }
                        }
                    }
                }
            }
            else if(d.GetNode(DialogueID.ToString()).options.Length == 1) {
                // A single option labelled "Link" is followed without a button. If the target node
                // has no lines, the method recurses through skipDialogue to process that node
                // instead.
                if(d.GetNode(DialogueID.ToString()).options[0].text[0] == "Link") {
                    if(d.GetNode(d.GetNode(DialogueID.ToString()).options[0].link).contents.Length > 0) {
                        Interact(d.GetNode(d.GetNode(DialogueID.ToString()).options[0].link).contents);
                        DialogueID = int.Parse(d.GetNode(DialogueID.ToString()).options[0].link);
                        return;
                    }
                    else {
                        DialogueID = int.Parse(d.GetNode(DialogueID.ToString()).options[0].link);
                        skipDialogue();
                        return;
                    }
                }
                else {
                    for (int i = 0; i < d.GetNode(DialogueID.ToString()).options.Length; i++)
                    {
                        for (int j = 0; j < scrollObject.GetComponent<ScrollObjectScript>().Buttons.Count; j++)
                        {
                            if (!scrollObject.GetComponent<ScrollObjectScript>().Buttons[j].activeSelf)
                            {
                                createButton(d.GetNode(DialogueID.ToString()).options[i].link, d.GetNode(DialogueID.ToString()).options[i].text[0], i, j, false, .9f);
                                break;
                            }
                        }
                    }
                }
            }

            // A node with no options ends the conversation.
            if(d.GetNode(DialogueID.ToString()).options.Length == 0) {
                done = true;
            }

            // Runs only if no buttons were created. A first node action of "rac" jumps straight to
            // the linked node and speaks it.
            if (GameObject.FindGameObjectsWithTag("Button").Length == 0)
            {
                if (d.GetNode(DialogueID.ToString()).nodeActions.Length > 0)
                {
                    //action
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
    /// Returns false when the pair (option i, current DialogueID) has been recorded. For example,
    /// blacklist [2, 5] marks option 2 of node 5. The even and odd branches each test the same pair
    /// from either end. An empty list returns true.
    /// </summary>
    private bool checkBlacklist(int i) {
        if(blacklist.Count == 0) {
            return true;
        }
        for(int j = 0; j < blacklist.Count; j++) {
            if(j % 2 != 0) {
                if(blacklist[j] == DialogueID && blacklist[j-1] == i) {
                    return false;
                }
            }
            else {
                if(blacklist[j] == i && blacklist[j+1] == DialogueID) {
                    return false;
                }
            }
        }
        return true;
    }

    // Create one button for the link in id
    // @param id, the link in this node pointing to the next node
    // @param i, the button number
    private void createButton(string id, string t, int i, int buttonID, bool invOpt, float a) {
        if(buttonGameObject != null) {
            scrollPanel.GetComponent<Image>().enabled = true;
            // Scrolls the panel back to the top each time a button is added.
            scrollPanel.GetComponent<ScrollRect>().normalizedPosition = new Vector2(0f, 1f);
            GameObject bttn = scrollObject.GetComponent<ScrollObjectScript>().Buttons[buttonID];
            bttn.GetComponent<Image>().color = new Color(0, 0, 0, a);
            bttn.SetActive(true);
            bttn.GetComponentInChildren<Text>().text = "" + t;

            bttn.GetComponent<Button>().onClick.RemoveAllListeners();
            UnityEngine.Events.UnityAction action = () =>
            {
                onButtonClicked(id, i, invOpt);
            };
            bttn.GetComponent<Button>().onClick.AddListener(action);

            int count = 0;
            for(int j = 0; j < scrollObject.GetComponent<ScrollObjectScript>().Buttons.Count; j++)
            {
                if (scrollObject.GetComponent<ScrollObjectScript>().Buttons[j].activeSelf)
                {
                    count++;
                }
            }

            // Sizes the scroll content to twice the button height per active button. Three active
            // buttons of height 30 give a height of 180.
            scrollObject.GetComponent<RectTransform>().sizeDelta = new Vector2(scrollObject.GetComponent<RectTransform>().rect.width, count * (GameObject.FindGameObjectsWithTag("Button")[count - 1].GetComponent<RectTransform>().rect.height * 2));
        }
    }

    /// <summary>
    /// Records the choice before moving DialogueID, so that the blacklist pair refers to the node
    /// where the choice was made. Inventory options are always recorded. Normal ones are recorded
    /// only when their action is "remove".
    /// </summary>
    private void onButtonClicked(string id, int i, bool invOpt) {
        if(invOpt)
        {
            blacklist.Add(i);
            blacklist.Add(DialogueID);
            Interact(d.GetNode(id).contents);
            DialogueID = int.Parse(id);
            removeButtons();
            scrollPanel.GetComponent<Image>().enabled = false;
        }
        else
        {
            if(d.GetNode(DialogueID.ToString()).options.Length > 0)
            {
                if (d.GetNode(DialogueID.ToString()).options[i].action == "remove")
                {
                    blacklist.Add(i);
                    blacklist.Add(DialogueID);
                }
            }
            Interact(d.GetNode(id).contents);
            DialogueID = int.Parse(id);
            removeButtons();
            scrollPanel.GetComponent<Image>().enabled = false;
        }
    }

    // Removes all buttons
    public void removeButtons() {
        if(scrollObject != null)
        {
            List<GameObject> buttons = scrollObject.GetComponent<ScrollObjectScript>().Buttons;
            for (int i = 0; i < buttons.Count; i++)
            {
                buttons[i].SetActive(false);
            }
        }
    }

    // Transfer the dialogues to the dialogue manager
    // @param dialogue, the dialogue to send
    public virtual void Interact(string[] dialogue) {
        dMan.SetDialogues(dialogue, target1, target2, this);
        removeButtons();
    }

    /// <summary>
    /// Picking up only works on objects tagged "ITEM". The prefab is added to both the inventory
    /// and the drawer, then this scene object and its label are destroyed.
    /// </summary>
    public void addItem()
    {
        if (gameObject.tag == "ITEM")
        {
            FindObjectOfType<Inventory>().Items.Add(thisItemPrefab);

            //add to drawer to store object
            FindObjectOfType<DrawerScript>().AddItem(thisItemPrefab, true);

            if (p != null)
            {
                Destroy(p);
            }

            Destroy(gameObject);
        }
    }

    public void cancelDia() {
        dMan.cancelDialogue();
    }

    /// <summary>
    /// For animated objects, mirrors the manager's NPC-talking flag while the player has an
    /// interaction in progress.
    /// </summary>
    private void Update() {
        if (player.interactable != null && animated) {
            anim.SetBool("Talking", dMan.NPCTalking);
        }
    }
}
