/*
 * Attaches clickable dialogue to a scene object and turns a node-based Dialogue into lines and
 * choice buttons. StartDialogue or Interact hands lines to the CubicleManager, which calls
 * continueDialogue once a node's last sentence is passed. continueDialogue then fills pooled
 * buttons from ScrollObjectScript, follows a single link on its own, or marks the node done. A
 * button click records removable choices in a blacklist, jumps to the linked node and hides the
 * buttons. DialogueID is the shared cursor into the Dialogue and must name the current node
 * whenever the manager calls back.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RectTransform))]
public class CubicleInteractable : MonoBehaviour
{
    public string[] monologue;
    public Dialogue d;
    public Vector3 targetPosition;
    private CubicleManager dMan;
    public int direction;
    public Color textColor = new Color(0, 0, 0, 255);

    public float pitch;
    public bool isPlayer;
    /// <summary>
    /// Targets passed to the manager with each set of lines; the player assigns them before each
    /// interaction.
    /// </summary>
    [HideInInspector]
    public GameObject target1;
    [HideInInspector]
    public GameObject target2;
    public bool animated;
    [HideInInspector]
    public bool dialogueChoices;

    /// <summary>
    /// Flat list of pairs, option index then DialogueID, one pair for each clicked option whose
    /// action is remove; checkBlacklist reads it back.
    /// </summary>
    private List<int> blacklist = new List<int>();
    [HideInInspector]
    public Animator anim;
    /// <summary>
    /// Key of the current node; nodes are looked up by its decimal string.
    /// </summary>
    [HideInInspector]
    public int DialogueID;
    /// <summary>
    /// Set when continueDialogue reaches a node with no options; the player clears it before each
    /// interaction.
    /// </summary>
    [HideInInspector]
    public  bool done;
    private CubicleClam player;
    public GameObject buttonGameObject;
    public GameObject popupText;
    public GameObject thisItemPrefab;
    public GameObject scrollObject;
    public GameObject scrollPanel;
    private Inventory inventory;
    /// <summary>
    /// Hover popup instance, or null.
    /// </summary>
    private GameObject p;
    void Start()
    {
        // The choice panel background stays hidden until createButton shows it. anim is fetched
        // only when animated, and Update reads it only under that flag.
        if (scrollPanel != null)
            scrollPanel.GetComponent<Image>().enabled = false;
        if (animated)
            anim = GetComponent<Animator>();
        player = FindObjectOfType<CubicleClam>();
        dMan = FindObjectOfType<CubicleManager>();
        inventory = FindObjectOfType<Inventory>();


    }

    private void OnMouseEnter()
    {

        // Creates a name popup at the cursor unless choice buttons are showing. The cursor goes to
        // world space at depth 10 and back to a screen point, and the popup is parented to the
        // first Canvas found so it draws as UI.
        if (popupText != null && GameObject.FindGameObjectsWithTag("Button").Length == 0)
        {
            Vector3 mouse = Input.mousePosition;
            mouse.z = 10;
            p = Instantiate(popupText, RectTransformUtility.WorldToScreenPoint(Camera.main, Camera.main.ScreenToWorldPoint(mouse)), Quaternion.identity);
            p.transform.SetParent(FindObjectOfType<Canvas>().transform);
            p.GetComponent<Text>().text = "" + gameObject.name;

        }
    }
    private void OnMouseOver()
    {
        // Keeps an existing popup 0.1 world units above the cursor while hovering.
        if (popupText != null && GameObject.FindGameObjectsWithTag("Button").Length == 0)
        {
            if (p != null)
            {
                Vector3 mouse = Input.mousePosition;
                mouse.z = 10;
                p.transform.position = RectTransformUtility.WorldToScreenPoint(Camera.main, new Vector3(Camera.main.ScreenToWorldPoint(mouse).x, Camera.main.ScreenToWorldPoint(mouse).y + .1f, Camera.main.ScreenToWorldPoint(mouse).z));
            }

        }
    }
    void OnMouseExit()
    {
        if (popupText != null)
            Destroy(p);

    }
    public void destroyPopup()
    {
        if (p != null)
            Destroy(p);
    }

    /// <summary>
    /// Without a Dialogue asset this does nothing. Example: StartDialogue(100) stores 100, reads
    /// node "100", sends its contents to the manager and gives the manager this object's pitch.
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
    /// The manager calls this after a node's last sentence. It builds or follows the node named by
    /// DialogueID in this order: inventory options, regular options, then a node action if no
    /// button ended up active.
    /// </summary>
    public void continueDialogue()
    {
        if (d != null)
        {
            // An inventory option gets a button once per inventory item whose name matches. It
            // goes in slot j with option index options.Length + j, past the regular options, so
            // onButtonClicked never blacklists it.
            if (d.GetNode(DialogueID.ToString()).inventoryOptions.Count > 0)
            {
                for (int j = 0; j < d.GetNode(DialogueID.ToString()).inventoryOptions.Count; j++)
                {
                    for (int i = 0; i < inventory.Items.Count; i++)
                    {
                        if (inventory.Items[i].name == d.GetNode(DialogueID.ToString()).inventoryOptions[j].itemName)
                        {

                            createButton(d.GetNode(DialogueID.ToString()).inventoryOptions[j].link, d.GetNode(DialogueID.ToString()).inventoryOptions[j].inGameName, d.GetNode(DialogueID.ToString()).options.Length + j, j, .9f);
                        }
                    }
                }
            }
            // With several options, each takes the first inactive pooled button. Options already
            // picked with a remove action stay listed, but at alpha 0.7 instead of 0.9. Example:
            // with slots 0 and 1 taken by inventory options, option 0 lands in slot 2.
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
                                createButton(d.GetNode(DialogueID.ToString()).options[i].link, d.GetNode(DialogueID.ToString()).options[i].text[0], i, j, .9f);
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
                                createButton(d.GetNode(DialogueID.ToString()).options[i].link, d.GetNode(DialogueID.ToString()).options[i].text[0], i, j, .7f);
                                break;
                            }
                        }
                    }
                }
            }
            else if (d.GetNode(DialogueID.ToString()).options.Length == 1)
            {
                // A single option whose first text is Link is followed without a button. Either
                // the linked node's lines are played, or, when it has none, DialogueID moves there
                // and continueDialogue runs again on that node.
                if (d.GetNode(DialogueID.ToString()).options[0].text[0] == "Link")
                {
                    if (d.GetNode(d.GetNode(DialogueID.ToString()).options[0].link).contents.Length > 0)
                    {

                        Interact(d.GetNode(d.GetNode(DialogueID.ToString()).options[0].link).contents);
                        // DialogueID changes only after Interact, so the manager's next callback
                        // reads the node just played.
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
                    // A single option with any other text becomes one ordinary button.
                    for (int i = 0; i < d.GetNode(DialogueID.ToString()).options.Length; i++)
                    {
                        for (int j = 0; j < scrollObject.GetComponent<ScrollObjectScript>().Buttons.Count; j++)
                        {
                            if (!scrollObject.GetComponent<ScrollObjectScript>().Buttons[j].activeSelf)
                            {
                                createButton(d.GetNode(DialogueID.ToString()).options[i].link, d.GetNode(DialogueID.ToString()).options[i].text[0], i, j, .9f);
                                break;
                            }
                        }
                    }
                }
            }
            // A node with no options sets done.
            if (d.GetNode(DialogueID.ToString()).options.Length == 0)
            {
                done = true;
            }
            // When no button is active, a first node action of rac jumps straight to its linked
            // node's lines and moves DialogueID there; print writes those lines and the id to the
            // console.
            if (GameObject.FindGameObjectsWithTag("Button").Length == 0)
            {
                if (d.GetNode(DialogueID.ToString()).nodeActions.Length > 0)
                {
                    if (d.GetNode(DialogueID.ToString()).nodeActions[0].action == "rac")
                    {
                        print(d.GetNode(d.GetNode(DialogueID.ToString()).nodeActions[0].link).contents + "   " + int.Parse(d.GetNode(DialogueID.ToString()).nodeActions[0].link));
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
    /// Returns false when the pair (i, DialogueID) was recorded. Pairs are stored at an even then
    /// an odd index, so both branches test the same pair from either side. Example: blacklist [2,
    /// 7] returns false for option 2 while DialogueID is 7, and true for any other option or node;
    /// an empty list returns true.
    /// </summary>
    bool checkBlacklist(int i)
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
    /// Fills pooled button buttonID with label t and alpha a, and wires its click to node id as
    /// option i. Nothing happens unless buttonGameObject is set. The scroll view jumps to its top,
    /// and the content height becomes the active button count times twice one button's height;
    /// three buttons 30 high give 180.
    /// </summary>
    void createButton(string id, string t, int i, int buttonID, float a)
    {
        if (buttonGameObject != null)
        {

            scrollPanel.GetComponent<Image>().enabled = true;
            scrollPanel.GetComponent<ScrollRect>().normalizedPosition = new Vector2(0, 1f);
            GameObject b = scrollObject.GetComponent<ScrollObjectScript>().Buttons[buttonID];
            b.GetComponent<Image>().color = new Color(0, 0, 0, a);
            b.SetActive(true);
            b.GetComponentInChildren<Text>().text = "" + t;
            // Slots are reused, so old listeners are cleared first; otherwise one click would also
            // fire earlier choices.
            b.GetComponent<Button>().onClick.RemoveAllListeners();
            // The lambda captures this call's id and i.
            UnityEngine.Events.UnityAction action = () => onButtonClicked(id, i);
            b.GetComponent<Button>().onClick.AddListener(action);
            int numOfButtons = 0;
            for (int z = 0; z < scrollObject.GetComponent<ScrollObjectScript>().Buttons.Count; z++)
            {
                if (scrollObject.GetComponent<ScrollObjectScript>().Buttons[z].activeSelf)
                {
                    numOfButtons++;
                }

            }
            scrollObject.GetComponent<RectTransform>().sizeDelta = new Vector2(scrollObject.GetComponent<RectTransform>().rect.width, numOfButtons * (GameObject.FindGameObjectsWithTag("Button")[numOfButtons - 1].GetComponent<RectTransform>().rect.height * 2));//place on screen
        }

    }
    void onButtonClicked(string id, int i)
    {
        // The blacklist entry is added before DialogueID changes, so it records the node the
        // choice was made in. An index at or past options.Length, as inventory options use, skips
        // it.
        if (d.GetNode(DialogueID.ToString()).options.Length > i)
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
    public void removeButtons()
    {
        // Hides every pooled slot; hidden slots drop out of the active Button-tag counts used
        // elsewhere.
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
    /// Sends the lines, both targets and this object to the manager, which calls this object back
    /// when the node ends; leftover buttons are hidden.
    /// </summary>
    public virtual void Interact(string[] dialogue)
    {

        dMan.SetDialogues(dialogue, target1, target2, this);
        removeButtons();
    }

    public void addItem()
    {
        // The manager calls this after every finished node. Only an object tagged ITEM reacts: its
        // prefab goes into the Inventory and the drawer, then the popup and this object are
        // destroyed.
        if (gameObject.tag == "ITEM")
        {
            FindObjectOfType<Inventory>().Items.Add(thisItemPrefab);
            FindObjectOfType<DrawerScript>().AddItem(thisItemPrefab,true);
            if (p != null)
                Destroy(p);
            Destroy(gameObject);
        }
    }
    public void cancelDia()
    {
        dMan.cancelDialogue();
    }
    void Update()
    {
        // Animates only while this object is the player's current interactable. Talking follows
        // the manager's NPCTalking, and the emotion flags are set one-hot from the manager's
        // Emotion; an unknown Emotion leaves them unchanged. For any other object, Talking, the
        // emotion flags and Open are cleared every frame.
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
        else if (animated) anim.SetBool("Talking", false);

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
