/*
 * Lets a clickable scene object or character run its side of a branching conversation stored in a
 * Dialogue asset. StartDialogue enters a node by numeric ID, and Interact passes that node's lines
 * to the scene's BarManager. continueDialogue is then called to do one of three things: fill
 * pooled scroll-panel buttons with the node's choices, auto-follow a lone "Link" option, or jump
 * on a "rac" node action. A button click runs onButtonClicked, which may record the choice in the
 * blacklist and moves DialogueID to the linked node. Hovering shows a name popup, and Update
 * copies the manager's talking and emotion state onto the Animator.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

[RequireComponent(typeof(RectTransform))]
public class BarInteractable : MonoBehaviour
{
    public string[] monologue;

    public Dialogue d;
    public Vector3 targetPosition;
    /// <summary>
    /// Set in Start, so StartDialogue and Interact depend on Start having run.
    /// </summary>
    BarManager dMan;
    public int direction;
    public float pitch; //NPC pitch for a deeper/higher voice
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

    BarClam player;

    public GameObject buttonGameObject;
    public GameObject popupText;
    public Color textColor = new Color(0, 0, 0, 255);
    public GameObject thisItemPrefab;
    public GameObject scrollObject;
    public GameObject scrollPanel;
    private Inventory inventory;

    /// <summary>
    /// Flat list of pairs added by onButtonClicked: an option index at each even position, followed
    /// by the node ID it was picked in.
    /// </summary>
    private List<int> blacklist = new List<int>();

    /// <summary>
    /// The hover name popup currently shown, if any.
    /// </summary>
    GameObject p;
    // Use this for initialization

    void Start()
    {
        if (scrollPanel != null) {
            // The panel background stays hidden until createButton shows a choice.
            scrollPanel.GetComponent<Image>().enabled = false;
        }
        if (animated)
        {
            anim = GetComponent<Animator>();
        }
        player = FindObjectOfType<BarClam>();
        dMan = FindObjectOfType<BarManager>();
        inventory = FindObjectOfType<Inventory>();
    }

    void OnMouseEnter()
    {
        // No popup appears while any "Button"-tagged object exists, so hovering does not cover
        // visible choices.
        if (popupText != null && GameObject.FindGameObjectsWithTag("Button").Length == 0)
        {
            Vector3 mousePosition = Input.mousePosition;
            // A depth of 10 gives ScreenToWorldPoint a point in front of the camera; it is
            // converted back to screen space for the UI position.
            mousePosition.z = 10;
            p = Instantiate(popupText, RectTransformUtility.WorldToScreenPoint(Camera.main, Camera.main.ScreenToWorldPoint(mousePosition)), Quaternion.identity);

            p.transform.SetParent(FindObjectOfType<Canvas>().transform);
            p.GetComponent<Text>().text = "" + this.gameObject.name;
        }
    }

    void OnMouseOver()
    {
        if (popupText != null)
        {
            if (GameObject.FindGameObjectsWithTag("Button").Length == 0)
            {
                if (p != null)
                {
                    Vector3 mousePosition = Input.mousePosition;
                    mousePosition.z = 10;
                    // Keeps the popup on the cursor, raised 0.1 world units above it.
                    p.transform.position = RectTransformUtility.WorldToScreenPoint(Camera.main, new Vector3(Camera.main.ScreenToWorldPoint(mousePosition).x,
                        Camera.main.ScreenToWorldPoint(mousePosition).y + 0.1f, Camera.main.ScreenToWorldPoint(mousePosition).z));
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

    public void destroyPopup()
    {
        if(p != null)
        Destroy(p);
    }

    /// <summary>
    /// Speaks one line through SayLine1 outside the node graph. Both targets become this object,
    /// done and dialogueChoices are cleared, and this object's pitch is set before the call.
    /// </summary>
    public void SayLine(string line){
        target1 = this.gameObject;
        target2 = this.gameObject;
        done = false;
        dialogueChoices = false;
        FindObjectOfType<SayLine1>().NPCPitch = pitch;
        FindObjectOfType<SayLine1>().SayThisLine(line, target1, target2, this);
    }

    public void StartDialogue(int DialogID)
    {
        if (d != null)
        {
            // DialogueID is set before Interact so later continueDialogue calls read this node;
            // the manager's pitch is set afterwards.
            DialogueID = DialogID;
            Interact(d.GetNode(DialogueID.ToString()).contents);
            dMan.NPCPitch = this.pitch;
        }
    }

    public void continueDialogue()
    {
        if (d != null)
        {
            if (d.GetNode(DialogueID.ToString()).inventoryOptions.Count > 0)
            {
                // Inventory options fill slots from 0, one per held item whose name matches. Their
                // option index is options.Length + io; e.g. with 2 options and io 0 it is 2, so
                // the options.Length > i test in onButtonClicked fails and these are never
                // blacklisted.
                for (int io = 0; io < d.GetNode(DialogueID.ToString()).inventoryOptions.Count; io++)
                {
                    for (int f = 0; f < inventory.Items.Count; f++)
                    {
                        if(inventory.Items[f].name == d.GetNode(DialogueID.ToString()).inventoryOptions[io].itemName)
                            createButton(d.GetNode(DialogueID.ToString()).inventoryOptions[io].link, d.GetNode(DialogueID.ToString()).inventoryOptions[io].inGameName, d.GetNode(DialogueID.ToString()).options.Length + io, io, 0.9f);
                    }
                }
            }


            if (d.GetNode(DialogueID.ToString()).options.Length > 1)
            {
                for (int i = 0; i < d.GetNode(DialogueID.ToString()).options.Length; i++)
                {
                    // Blacklisted options still get a button, drawn at alpha 0.7 instead of 0.9.
                    // Each option takes the first inactive pooled slot.
                    if (checkBlacklist(i))
                    {

                        for (int bp = 0; bp < scrollObject.GetComponent<ScrollObjectScript>().Buttons.Count; bp++)
                        {
                            if (!scrollObject.GetComponent<ScrollObjectScript>().Buttons[bp].activeSelf)
                            {
                                createButton(d.GetNode(DialogueID.ToString()).options[i].link, d.GetNode(DialogueID.ToString()).options[i].text[0], i, bp, 0.9f);
                                break;
                            }

                        }
                    }
                    else //if option is blacklisted
                    {
                        for (int bp = 0; bp < scrollObject.GetComponent<ScrollObjectScript>().Buttons.Count; bp++)
                        {
                            if (!scrollObject.GetComponent<ScrollObjectScript>().Buttons[bp].activeSelf)
                            {
                                createButton(d.GetNode(DialogueID.ToString()).options[i].link, d.GetNode(DialogueID.ToString()).options[i].text[0], i, bp, 0.7f);
                                break;
                            }

                        }
                    }
                }
            }
            else if (d.GetNode(DialogueID.ToString()).options.Length == 1)
            {
                // A lone option labelled "Link" is followed without a button. If the target node
                // has lines they are shown; if not, skipDialogue re-runs continueDialogue on the
                // target, which can chain through several empty nodes.
                if (d.GetNode(DialogueID.ToString()).options[0].text[0] == "Link")
                {
                    if (d.GetNode(d.GetNode(DialogueID.ToString()).options[0].link).contents.Length > 0)
                    {
                        Interact(d.GetNode(d.GetNode(DialogueID.ToString()).options[0].link).contents);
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
                    for (int n = 0; n < d.GetNode(DialogueID.ToString()).options.Length; n++)
                    {
                        for (int bp = 0; bp < scrollObject.GetComponent<ScrollObjectScript>().Buttons.Count; bp++)
                        {
                            if (!scrollObject.GetComponent<ScrollObjectScript>().Buttons[bp].activeSelf)
                            {
                                createButton(d.GetNode(DialogueID.ToString()).options[n].link, d.GetNode(DialogueID.ToString()).options[n].text[0], n, bp, 0.9f);
                                break;
                            }
                        }
                    }
                }
            }

            // A node without options marks the talk done, though a "rac" action below can still
            // move on.
            if (d.GetNode(DialogueID.ToString()).options.Length == 0)
            {
                done = true;
            }
            //we don't want to skip to another node if there are buttons to be selected
            if (GameObject.FindGameObjectsWithTag("Button").Length == 0)
            {
                // Only the first node action is read. "rac" shows the linked node's lines and
                // moves DialogueID there.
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

    //blacklist check - checks if the given option is on the blacklist according to the current node
    bool checkBlacklist(int i)
    {

        // An empty list allows every option.
        if (blacklist.Count == 0)
        {
            return true;
        }

        for (int j = 0; j < blacklist.Count; j++)
        {
            // Odd positions hold node IDs and are checked with the entry before them; even
            // positions look one ahead, which stays in range because entries are added in pairs.
            // E.g. [1, 5] with DialogueID 5 rejects option 1 at j = 0.
            if ((j % 2) != 0)
            {
                if (blacklist[j] == DialogueID && blacklist[j - 1] == i)
                {
                    return false;
                }
            }
            else
            {
                if (blacklist[j] == i && blacklist[j + 1] == DialogueID)
                {
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Shows pooled slot buttonID with label t and alpha a, and wires its click to
    /// onButtonClicked(id, i). Old listeners are removed first, so a reused slot fires only the new
    /// choice.
    /// </summary>
    private void createButton(string id, string t, int i, int buttonID, float a)
    {
        if (buttonGameObject != null)
        {
            scrollPanel.GetComponent<Image>().enabled = true;
            scrollPanel.GetComponent<ScrollRect>().normalizedPosition =  new Vector2(0, 1);
            GameObject myButtonGO = scrollObject.GetComponent<ScrollObjectScript>().Buttons[buttonID];
            myButtonGO.GetComponent<Image>().color = new Color(0, 0, 0, a);
            myButtonGO.SetActive(true);
            myButtonGO.GetComponentInChildren<Text>().text = "" + t;
            myButtonGO.GetComponent<Button>().onClick.RemoveAllListeners();
            UnityEngine.Events.UnityAction action = () => { onButtonClicked(id, i); };
            myButtonGO.GetComponent<Button>().onClick.AddListener(action);
            int num = 0;
            for (int bv = 0; bv < scrollObject.GetComponent<ScrollObjectScript>().Buttons.Count; bv++)
            {
                if (scrollObject.GetComponent<ScrollObjectScript>().Buttons[bv].activeSelf)
                {
                    num++;
                }
            }

            // Content height is the active count times twice one button's height; e.g. 3 active
            // buttons 30 high give 180. num is at least 1 because this slot was just activated.
            scrollObject.GetComponent<RectTransform>().sizeDelta = new Vector2(scrollObject.GetComponent<RectTransform>().rect.width, (num * (GameObject.FindGameObjectsWithTag("Button")[num-1].GetComponent<RectTransform>().rect.height * 2)));
        }
    }

    void onButtonClicked(string id, int i)
    {

        // Uses DialogueID before it moves, so the recorded pair is the option index and the node
        // it was picked in. A "remove" option is then dimmed when that node is shown again.
        if (d.GetNode(DialogueID.ToString()).options.Length > i)
        {
            if (d.GetNode(DialogueID.ToString()).options[i].action == "remove")
            {
                blacklist.Add(i);
                blacklist.Add(DialogueID);
            }
        }

        Interact(d.GetNode(id).contents);
        // Interact runs with the old ID still set, then DialogueID moves to the chosen node and
        // the panel is hidden.
        DialogueID = int.Parse(id);
        removeButtons();
        scrollPanel.GetComponent<Image>().enabled = false;
    }

    public void removeButtons()
    {
        if (scrollObject != null)
        {
            var buttons = scrollObject.GetComponent<ScrollObjectScript>().Buttons;
            for (int i = 0; i < buttons.Count; i++)
                buttons[i].SetActive(false);
        }
    }

    /// <summary>
    /// Sends the lines and current targets to the manager, then hides any shown choices.
    /// </summary>
    public virtual void Interact(string[] dialogue)
    {
        dMan.SetDialogues(dialogue, target1, target2, this);
        removeButtons();
    }

    /// <summary>
    /// Pick-up only for objects tagged "ITEM": adds thisItemPrefab to Inventory and the drawer,
    /// removes the popup, then destroys this object.
    /// </summary>
    public void addItem()
    {
        if (this.gameObject.tag == "ITEM")
        {
            FindObjectOfType<Inventory>().Items.Add(thisItemPrefab);
            FindObjectOfType<DrawerScript>().AddItem(thisItemPrefab, true);
            if(p != null)
                Destroy(p);
            Destroy(this.gameObject);
        }
    }

    public void cancelDia()
    {
        dMan.cancelDialogue();
    }



    /// <summary>
    /// Only the player's current interactable follows the manager: Talking copies NPCTalking, and
    /// Emotion sets at most one of Angry, Sad or Thinking; an unknown emotion leaves them
    /// unchanged. Every other object has these flags and Open cleared each frame.
    /// </summary>
    void Update()
    {
        if (animated)
        {
            if (player.interactable == this)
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
            else
            {
                anim.SetBool("Talking", false);
            }

            if (player.interactable != this)
            {
                anim.SetBool("Angry", false);
                anim.SetBool("Sad", false);
                anim.SetBool("Thinking", false);
            }

            if (player.interactable != this)
            {
                anim.SetBool("Open", false);
            }
        }
    }
}
