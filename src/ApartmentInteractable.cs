/*
 * Drives a clickable scene object that shows a name label on hover and runs branching dialogue
 * from a Dialogue asset, one node at a time. StartDialogue clears the blacklist and passes the
 * first node's lines to ApartmentManager through Interact. continueDialogue then reads the current
 * node and does one of three things: fills pooled ScrollObjectScript buttons with options and
 * inventory-gated options, follows a lone "Link" option automatically, or ends the conversation. A
 * button click records "remove" options in the blacklist and moves DialogueID to the linked node.
 * Update copies the manager's talking and emotion state onto the Animator while the player is
 * interacting with this object.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RectTransform))]
public class ApartmentInteractable : MonoBehaviour
{
    public string[] monologue;
    public Dialogue d;
    public Vector3 targetPosition;
    ApartmentManager dMan;
    public int direction;
    public float pitch;
    public bool isPlayer;
    [HideInInspector] public GameObject target1, target2;

    public bool animated;
    [HideInInspector] public bool dialogueChoices;
    [HideInInspector] public Animator anim;

    [HideInInspector] public int DialogueID;

    [HideInInspector] public bool done;

    ApartmentClam player;

    public GameObject buttonGameObject, popupText, thisItemPrefab;
    public Color textColor = new Color(0, 0, 0, 255);
    public GameObject scrollObject, scrollPanel;
    private Inventory inventory;

    /// <summary>
    /// Flat list of pairs: each even index holds an option index and the next odd index holds the
    /// DialogueID it was chosen in. For example, [2, 11] marks option 2 of node 11.
    /// </summary>
    List<int> blacklist = new List<int>();

    /// <summary>
    /// The current hover label. It is created on mouse enter and destroyed on mouse exit, by
    /// destroyPopup, or by addItem.
    /// </summary>
    private GameObject p;

    void Start()
    {
        // The option panel stays hidden until createButton shows at least one choice.
        if (scrollPanel != null)
        {
            scrollPanel.GetComponent<Image>().enabled = false;
        }
        // anim is only fetched for animated objects, and Update only touches it under the same
        // flag.
        if (animated)
            anim = GetComponent<Animator>();
        player = FindObjectOfType<ApartmentClam>();
        dMan = FindObjectOfType<ApartmentManager>();
        inventory = FindObjectOfType<Inventory>();
    }

    void OnMouseEnter()
    {
        if (popupText != null)
        {
            // FindGameObjectsWithTag returns only active objects, so no label appears while
            // dialogue option buttons are on screen.
            if (GameObject.FindGameObjectsWithTag("Button").Length == 0)
            {
                Vector3 mousePos = Input.mousePosition;
                // A depth of 10 gives ScreenToWorldPoint a point in front of the camera, which is
                // then projected back to screen space for the canvas.
                mousePos.z = 10f;

                p = Instantiate(popupText, RectTransformUtility.WorldToScreenPoint(Camera.main, Camera.main.ScreenToWorldPoint(mousePos)), Quaternion.identity);
                p.transform.SetParent(FindObjectOfType<Canvas>().transform);
                p.GetComponent<Text>().text = string.Empty + gameObject.name;
            }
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
                    Vector3 mousePos = Input.mousePosition;
                    mousePos.z = 10f;
                    // Keeps the label following the cursor, raised 0.1 world units above it.
                    p.transform.position = RectTransformUtility.WorldToScreenPoint(Camera.main,
                        new Vector3(Camera.main.ScreenToWorldPoint(mousePos).x, Camera.main.ScreenToWorldPoint(mousePos).y + .1f, Camera.main.ScreenToWorldPoint(mousePos).z));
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
        if (p != null)
            Destroy(p);
    }
    public void StartDialogue(int DialogID)
    {
        if (d != null)
        {
            // A fresh blacklist makes options chosen in an earlier conversation show at full
            // opacity again.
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
            var node = d.GetNode(DialogueID.ToString());
            // Inventory options use their own index oi as the button slot and pass options.Length
            // + oi as the click index, so onButtonClicked's bounds check never treats them as
            // "remove" options. An item held twice rewrites the same slot.
            if (node.inventoryOptions.Count > 0)
            {
                for (int oi = 0; oi < node.inventoryOptions.Count; oi++)
                {
                    for (int ii = 0; ii < inventory.Items.Count; ii++)
                    {
                        if (inventory.Items[ii].name == node.inventoryOptions[oi].itemName)
                        {
                            createButton(node.inventoryOptions[oi].link, node.inventoryOptions[oi].inGameName, (node.options.Length + oi), oi, .9f);
                        }
                    }
                }
            }
            // Each option takes the first inactive pooled button, so buttons follow option order
            // after any inventory buttons.
            if (node.options.Length > 1)
            {
                for (int i = 0; i < node.options.Length; i++)
                {

                    // Blacklisted options are still offered, but drawn at alpha 0.7 instead of
                    // 0.9.
                    if (checkBlacklist(i))
                    {
                        for (int j = 0; j < scrollObject.GetComponent<ScrollObjectScript>().Buttons.Count; j++)
                        {
                            if (!scrollObject.GetComponent<ScrollObjectScript>().Buttons[j].activeSelf)
                            {
                                // For the object named "Nat", option 0 in nodes 11 to 19 links to
                                // a random node. Integer Random.Range excludes its maximum, so the
                                // result is 12 to 18.
                                if (gameObject.name == "Nat" && i == 0)
                                {
                                    switch (DialogueID.ToString())
                                    {
                                        case "11":
                                        case "12":
                                        case "13":
                                        case "14":
                                        case "15":
                                        case "16":
                                        case "17":
                                        case "18":
                                        case "19":
                                            createButton(Random.Range(12, 19).ToString(), node.options[i].text[0], i, j, 0.9f);
                                            break;
                                        default:
                                            createButton(node.options[i].link, node.options[i].text[0], i, j, 0.9f);
                                            break;
                                    }
                                }
                                else
                                    createButton(node.options[i].link, node.options[i].text[0], i, j, .9f);
                                // Stops after the first free slot so each option fills exactly one
                                // button.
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
                                createButton(node.options[i].link, node.options[i].text[0], i, j, .7f);
                                break;
                            }
                        }
                    }
                }
            }
            else if (node.options.Length == 1)
            {
                // A single option whose text is "Link" is followed without showing a button. If
                // the target node has lines, they are shown; if it is empty, DialogueID moves to
                // it and continueDialogue runs again at once to handle that node's options.
                if (node.options[0].text[0] == "Link")
                {
                    if (d.GetNode(node.options[0].link).contents.Length > 0)
                    {
                        Interact(d.GetNode(node.options[0].link).contents);
                        // The link is read from the old node before DialogueID is overwritten.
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
                    for(int i = 0; i < node.options.Length; i++)
                        for (int j = 0; j < scrollObject.GetComponent<ScrollObjectScript>().Buttons.Count; j++)
                        {
                            if (!scrollObject.GetComponent<ScrollObjectScript>().Buttons[j].activeSelf)
                            {
                                createButton(node.options[i].link, node.options[i].text[0], i, j, .9f);
                                break;
                            }
                        }
            }
            // A node with no options ends the conversation. Any phone call in progress is reset
            // and done is set.
            if (d.GetNode(DialogueID.ToString()).options.Length == 0)
            {
                if (FindObjectOfType<CubicleScript>())
                {
                    CubicleScript c = FindObjectOfType<CubicleScript>();
                    if (c.inCall)
                        c.resetPhone();
                }
                done = true;
            }
            // When no buttons were created, a first node action of "rac" jumps straight to its
            // linked node and shows its lines.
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
    /// Returns false when the pair (i, DialogueID) has been recorded. With blacklist [1, 11], i = 1
    /// in node 11 matches at j = 0 (even branch) and again at j = 1 (odd branch). The j + 1 read is
    /// in range because entries are always added in pairs.
    /// </summary>
    bool checkBlacklist(int i)
    {
        if (blacklist.Count == 0)
            return true;
        else
        {
            for (int j = 0; j < blacklist.Count; j++)
            {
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
    }
    /// <summary>
    /// id is the target node, t is the label, i is the option index passed back on click, buttonID
    /// is the pooled slot and a is the background alpha.
    /// </summary>
    void createButton(string id, string t, int i, int buttonID, float a)
    {
        if (buttonGameObject != null)
        {
            scrollPanel.GetComponent<Image>().enabled = true;
            // Scrolls the list back to the top whenever a choice is added.
            scrollPanel.GetComponent<ScrollRect>().normalizedPosition = new Vector2(0, 1);
            GameObject b = scrollObject.GetComponent<ScrollObjectScript>().Buttons[buttonID];
            b.GetComponent<Image>().color = new Color(0, 0, 0, a);
            b.SetActive(true);
            b.GetComponentInChildren<Text>().text = string.Empty + t;
            // Pooled buttons are reused, so old listeners must be cleared or a single click would
            // fire every earlier handler.
            b.GetComponent<Button>().onClick.RemoveAllListeners();
            b.GetComponent<Button>().onClick.AddListener(delegate { onButtonClicked(id, i); });
            int buttonCount = 0;
            for (int j = 0; j < scrollObject.GetComponent<ScrollObjectScript>().Buttons.Count; j++)
            {
                if (scrollObject.GetComponent<ScrollObjectScript>().Buttons[j].activeSelf)
                    buttonCount++;
            }
            // Content height is the active button count times twice one tagged button's height.
            // For example, 3 buttons of height 30 give 180. The index buttonCount - 1 assumes at
            // least as many tagged buttons are active as were counted.
            scrollObject.GetComponent<RectTransform>().sizeDelta = new Vector2(scrollObject.GetComponent<RectTransform>().rect.width, buttonCount * (GameObject.FindGameObjectsWithTag("Button")[buttonCount - 1].GetComponent<RectTransform>().rect.height * 2));
        }
    }
    void onButtonClicked(string id, int i)
    {
        // Only real node options can carry the "remove" action; inventory options pass an index
        // beyond the array.
        if (d.GetNode(DialogueID.ToString()).options.Length > i)
        {
            if (d.GetNode(DialogueID.ToString()).options[i].action == "remove")
            {
                blacklist.Add(i);
                blacklist.Add(DialogueID);
            }
        }
        Interact(d.GetNode(id).contents);
        // Node ids are numeric strings, so the clicked link becomes the new current node.
        DialogueID = int.Parse(id);
        removeButtons();
        scrollPanel.GetComponent<Image>().enabled = false;
    }
    public void removeButtons()
    {
        if (scrollObject != null)
        {
            List<GameObject> scrollList = scrollObject.GetComponent<ScrollObjectScript>().Buttons;
            for (int i = 0; i < scrollList.Count; i++)
            {
                scrollList[i].SetActive(false);
            }
        }
    }
    /// <summary>
    /// Hands the lines, both targets and this object to ApartmentManager, then hides every option
    /// button.
    /// </summary>
    public virtual void Interact(string[] dialogue)
    {
        dMan.SetDialogues(dialogue, target1, target2, this);
        removeButtons();
    }
    public void addItem()
    {
        // Only objects tagged "ITEM" can be picked up. The prefab goes into both the inventory
        // list and the drawer, then the label and this object are destroyed.
        if (gameObject.tag == "ITEM")
        {
            FindObjectOfType<Inventory>().Items.Add(thisItemPrefab);
            FindObjectOfType<DrawerScript>().AddItem(thisItemPrefab, true);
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
        // While the player is interacting with this object, Talking mirrors NPCTalking and the
        // emotion string turns on at most one of Angry, Sad or Thinking. "Normal" clears all
        // three, and any other string leaves them unchanged.
        if (animated && player.interactable == this)
        {
            anim.SetBool("Talking", dMan.NPCTalking);
            switch (dMan.Emotion)
            {
                case "Normal":
                    anim.SetBool("Angry", false);
                    anim.SetBool("Sad", false);
                    anim.SetBool("Thinking", false);
                    break;
                case "Angry":
                    anim.SetBool("Angry", true);
                    anim.SetBool("Sad", false);
                    anim.SetBool("Thinking", false);
                    break;
                case "Sad":
                    anim.SetBool("Angry", false);
                    anim.SetBool("Sad", true);
                    anim.SetBool("Thinking", false);
                    break;
                case "Thinking":
                    anim.SetBool("Angry", false);
                    anim.SetBool("Sad", false);
                    anim.SetBool("Thinking", true);
                    break;
            }
        }
        else if (animated)
        {
            anim.SetBool("Talking", false);
        }
        // When the player is interacting with something else, every emotion flag and Open are
        // cleared, so the next conversation starts neutral.
        if (animated && player.interactable != this)
        {
            anim.SetBool("Angry", false);
            anim.SetBool("Sad", false);
            anim.SetBool("Thinking", false);
        }
        if (animated && player.interactable != this)
            anim.SetBool("Open", false);
    }
}
