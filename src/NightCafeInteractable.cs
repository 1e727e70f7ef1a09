/*
 * Attaches to a clickable object or NPC and connects it to NightCafeManager. Hovering shows a name
 * popup under the Canvas, and Interact hands lines, the two target objects and this component to
 * the manager. With a Dialogue asset, StartDialogue and continueDialogue walk nodes whose IDs are
 * integer strings. continueDialogue fills inactive buttons from the scroll object's pool with the
 * node's options and with inventory options for items the player holds, follows a lone "Link"
 * option automatically, and runs a "rac" node action when no buttons appear. Clicking a button
 * jumps to its linked node and may blacklist that option. Update drives the talking and emotion
 * animator bools only while NightCafeClam's interactable is this object.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RectTransform))]

public class NightCafeInteractable : MonoBehaviour{
    public string[] monologue;
    public Dialogue d;
    /// <summary>
    /// World point the character walks to. Arrival is judged on its x alone.
    /// </summary>
    public Vector3 targetPosition;
    NightCafeManager dMan;
    /// <summary>
    /// Copied into the character's facing when it arrives.
    /// </summary>
    public int direction;
    /// <summary>
    /// Written to the manager's NPCPitch when a node dialogue starts.
    /// </summary>
    public float pitch;
    public bool isPlayer;
    [HideInInspector] public GameObject target1;
    [HideInInspector] public GameObject target2;
    public bool animated;
    [HideInInspector] public bool dialogueChoices;
    [HideInInspector] public Animator anim;
    /// <summary>
    /// Current node. It is turned into a string for GetNode and parsed back from links, so every
    /// link must be an integer string.
    /// </summary>
    [HideInInspector] public int DialogueID;
    /// <summary>
    /// Set when the current node has no options.
    /// </summary>
    [HideInInspector] public bool done = false;
    NightCafeClam player;
    public GameObject buttonGameObject;
    public GameObject popupText;
    public GameObject thisItemPrefab;
    public GameObject scrollObject;
    public GameObject scrollPanel;
    public Color textColor = new Color(0.0f, 0.0f, 0.0f, 255.0f);
    /// <summary>
    /// Flat list of pairs: an option index at an even position followed by the node ID it belongs
    /// to.
    /// </summary>
    List<int> blacklist = new List<int>();
    Inventory inventory;
    /// <summary>
    /// The current hover popup instance, or null.
    /// </summary>
    GameObject p;
    // Use this for initialization
    void Start () {
        // The option panel stays hidden until createButton shows it.
        if(scrollPanel != null)
        {
            scrollPanel.GetComponent<Image>().enabled = false;
        }
        // anim is fetched only when animated, and Update touches anim only under the same flag.
        if (animated)
        {
            anim = GetComponent<Animator>();
        }
        player = FindObjectOfType<NightCafeClam>();
        dMan = FindObjectOfType<NightCafeManager>();
        inventory = FindObjectOfType<Inventory>();
    }
    void OnMouseEnter()
    {
        if (popupText != null && GameObject.FindGameObjectsWithTag("Button").Length == 0)
        {
            Vector3 mousePos = Input.mousePosition;
            mousePos.z = 10;
            // The mouse point goes to world space at depth 10 and back to screen space to position
            // the popup, which is then parented to the first Canvas found.
            p = Instantiate(popupText, RectTransformUtility.WorldToScreenPoint(Camera.main, Camera.main.ScreenToWorldPoint(mousePos)), Quaternion.identity);
            p.transform.SetParent(FindObjectOfType<Canvas>().transform);
            p.GetComponent<Text>().text = "" + this.gameObject.name;
        }
    }
    void OnMouseOver()
    {
        if (popupText != null && GameObject.FindGameObjectsWithTag("Button").Length == 0 && p != null)
        {
            Vector3 mousePos = Input.mousePosition;
            mousePos.z = 10;
            // The popup's world x is clamped to between -6.4 and 19 and raised 0.1 above the
            // cursor.
            if (Camera.main.ScreenToWorldPoint(mousePos).x > 19.0f)
            {
                p.transform.position = RectTransformUtility.WorldToScreenPoint(Camera.main, new Vector3(19.0f, Camera.main.ScreenToWorldPoint(mousePos).y + 0.1f, Camera.main.ScreenToWorldPoint(mousePos).z));
            }
            else if (Camera.main.ScreenToWorldPoint(mousePos).x < -6.4)
            {
                p.transform.position = RectTransformUtility.WorldToScreenPoint(Camera.main, new Vector3(-6.4f, Camera.main.ScreenToWorldPoint(mousePos).y + 0.1f, Camera.main.ScreenToWorldPoint(mousePos).z));
            }
            else
            {
                p.transform.position = RectTransformUtility.WorldToScreenPoint(Camera.main, new Vector3(Camera.main.ScreenToWorldPoint(mousePos).x, Camera.main.ScreenToWorldPoint(mousePos).y + 0.1f, Camera.main.ScreenToWorldPoint(mousePos).z));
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
    public void destroyPopup()
    {
        if (p != null)
        {
            Destroy(p);
        }
    }
    /// <summary>
    /// Does nothing without a Dialogue. Otherwise it clears the blacklist, shows the chosen node's
    /// contents and sets the NPC pitch.
    /// </summary>
    public void StartDialogue(int DialogID)
    {
        if (d != null)
        {
            blacklist = new List<int>();
            DialogueID = DialogID;
            Interact(d.GetNode(DialogueID.ToString()).contents);
            dMan.NPCPitch = pitch;
        }
    }

    public void continueDialogue()
    {
        if (d != null)
        {
            // Each held item whose name matches an inventory option gets pool slot j directly,
            // with index options.Length + j. onButtonClicked's options.Length check therefore
            // never blacklists inventory choices.
            if (d.GetNode(DialogueID.ToString()).inventoryOptions.Count > 0)
            {
                for (int j = 0; j < d.GetNode(DialogueID.ToString()).inventoryOptions.Count; j++)
                {
                    for (int i = 0; i < inventory.Items.Count; i++)
                    {
                        if (inventory.Items[i].name == d.GetNode(DialogueID.ToString()).inventoryOptions[j].itemName)
                        {
                            createButton(d.GetNode(DialogueID.ToString()).inventoryOptions[j].link, d.GetNode(DialogueID.ToString()).inventoryOptions[j].inGameName, d.GetNode(DialogueID.ToString()).options.Length + j, j, 0.9f);
                        }
                    }
                }
            }
            // With several options, each goes into the first inactive pool button. Blacklisted
            // options are still shown, at alpha 0.7 instead of 0.9.
            if (d.GetNode(DialogueID.ToString()).options.Length > 1)
            {
                for (int i = 0; i < d.GetNode(DialogueID.ToString()).options.Length; i++)
                {
                    if (checkBlacklist(i))
                    {
                        for (int j = 0; j < scrollObject.GetComponent<ScrollObjectScript>().Buttons.Count; j++)
                        {
                            if (!scrollObject.GetComponent<ScrollObjectScript>().Buttons[j].activeSelf)
                            {
                                createButton(d.GetNode(DialogueID.ToString()).options[i].link, d.GetNode(DialogueID.ToString()).options[i].text[0], i, j, 0.9f);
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
                                createButton(d.GetNode(DialogueID.ToString()).options[i].link, d.GetNode(DialogueID.ToString()).options[i].text[0], i, j, 0.7f);
                                break;
                            }
                        }
                    }
                }
            }
            else if (d.GetNode(DialogueID.ToString()).options.Length == 1)
            {
                // A lone option labelled "Link" is followed without a button. If the linked node
                // has contents they are shown; otherwise the ID moves there and that node's
                // options are processed at once.
                if (d.GetNode(DialogueID.ToString()).options[0].text[0] == "Link")
                {
                    if (d.GetNode(d.GetNode(DialogueID.ToString()).options[0].link).contents.Length > 0)
                    {
                        Interact(d.GetNode(d.GetNode(DialogueID.ToString()).options[0].link).contents);
                        // The link is read before DialogueID is overwritten, so these two steps
                        // must stay in this order.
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
                    // A lone option not labelled "Link" gets one ordinary button.
                    for (int i = 0; i < d.GetNode(DialogueID.ToString()).options.Length; i++)
                    {
                        for (int j = 0; j < scrollObject.GetComponent<ScrollObjectScript>().Buttons.Count; j++)
                        {
                            if (!scrollObject.GetComponent<ScrollObjectScript>().Buttons[j].activeSelf)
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
            // A "rac" action is checked only when the steps above left no buttons on screen. Only
            // the first node action is examined.
            if (GameObject.FindGameObjectsWithTag("Button").Length == 0)
            {
                if (d.GetNode(DialogueID.ToString()).nodeActions.Length > 0)
                {
                    if (d.GetNode(DialogueID.ToString()).nodeActions[0].action == "rac")
                    {
                        Interact(d.GetNode(d.GetNode(DialogueID.ToString()).nodeActions[0].link).contents);
                        // As with Link, the jump target is read from the old node before
                        // DialogueID changes.
                        DialogueID = int.Parse(d.GetNode(DialogueID.ToString()).nodeActions[0].link);
                    }
                }
            }
        }
    }
    /// <summary>
    /// Recurses into continueDialogue, once for each chained Link node that has no contents.
    /// </summary>
    void skipDialogue()
    {
        continueDialogue();
    }
    /// <summary>
    /// Returns false when the pair (option i, current node) has been recorded. An odd position
    /// checks the entry before it and an even position the entry after, so both test the same pair.
    /// For example, with a blacklist of 2 then 5, option 2 at node 5 gives false.
    /// </summary>
    bool checkBlacklist(int i)
    {
        if(blacklist.Count == 0)
        {
            return true;
        }
        for(int m = 0; m < blacklist.Count; m++)
        {
            if(m % 2 != 0)
            {
                if (blacklist[m] == DialogueID && blacklist[m - 1] == i)
                {
                    return false;
                }
            }
            else
            {
                if (blacklist[m] == i && blacklist[m + 1] == DialogueID)
                {
                    return false;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Shows the panel scrolled to the top, tints the pooled button black at alpha a, sets its
    /// label and binds the click. It then sizes the scroll content to the active count times twice
    /// a button's height; for example, 3 active buttons of height 30 give 180.
    /// </summary>
    void createButton(string id, string t, int i, int buttonID, float a)
    {
        if (buttonGameObject != null)
        {
            scrollPanel.GetComponent<Image>().enabled = true;
            scrollPanel.GetComponent<ScrollRect>().normalizedPosition = new Vector2(0.0f, 1.0f);
            GameObject button = scrollObject.GetComponent<ScrollObjectScript>().Buttons[buttonID];
            button.GetComponent<Image>().color = new Color(0.0f, 0.0f, 0.0f, a);
            button.SetActive(true);
            button.GetComponentInChildren<Text>().text = "" + t;
            button.GetComponent<Button>().onClick.RemoveAllListeners();
            // The closure captures this call's id and i. Old listeners are removed first so a
            // reused button fires only its new choice.
            UnityEngine.Events.UnityAction action = () =>
            {
                onButtonClicked(id, i);
            };
            button.GetComponent<Button>().onClick.AddListener(action);
            int count = 0;
            for (int j = 0; j < scrollObject.GetComponent<ScrollObjectScript>().Buttons.Count; j++)
            {
                if (scrollObject.GetComponent<ScrollObjectScript>().Buttons[j].activeSelf)
                {
                    count++;
                }
            }
            scrollObject.GetComponent<RectTransform>().sizeDelta = new Vector2(scrollObject.GetComponent<RectTransform>().rect.width, count * (GameObject.FindGameObjectsWithTag("Button")[count - 1].GetComponent<RectTransform>().rect.height * 2));
        }
    }
    void onButtonClicked(string id, int i)
    {
        // The bounds check limits "remove" blacklisting to real options; inventory choices use
        // indices past the end.
        if (d.GetNode(DialogueID.ToString()).options.Length > i)
        {
            if (d.GetNode(DialogueID.ToString()).options[i].action == "remove")
            {
                blacklist.Add(i);
                blacklist.Add(DialogueID);
            }
        }
        // The linked node's lines are shown before DialogueID moves to it. The buttons and panel
        // are then hidden.
        Interact(d.GetNode(id).contents);
        DialogueID = int.Parse(id);

        removeButtons();
        scrollPanel.GetComponent<Image>().enabled = false;
    }
    /// <summary>
    /// Deactivates every pooled button, so each one counts as a free slot for the next
    /// createButton.
    /// </summary>
    public void removeButtons()
    {
        if(scrollObject != null)
        {
            List<GameObject> buttons = scrollObject.GetComponent<ScrollObjectScript>().Buttons;
            for (int j = 0; j < buttons.Count; j++)
            {
                buttons[j].SetActive(false);
            }
        }
    }
    /// <summary>
    /// Passes the lines, both targets and this component to the manager, then hides any option
    /// buttons.
    /// </summary>
    public virtual void Interact(string[] dialogue) {
        dMan.SetDialogues(dialogue, target1, target2, this);
        removeButtons();
    }
    /// <summary>
    /// Only objects tagged "ITEM" are collected: the prefab is added to the inventory and drawer,
    /// the popup is removed and this object is destroyed.
    /// </summary>
    public void addItem()
    {
        if(this.gameObject.tag == "ITEM")
        {
            FindObjectOfType<Inventory>().Items.Add(thisItemPrefab);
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
        dMan.cancelDialogue();
    }
    /// <summary>
    /// Only the character's current interactable mirrors the manager's NPCTalking and Emotion. Any
    /// other Emotion value leaves the bools unchanged, and every other animated interactable has
    /// its talking, emotion and "Open" bools cleared.
    /// </summary>
    void Update()
    {
        if(animated && player.interactable == this)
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
