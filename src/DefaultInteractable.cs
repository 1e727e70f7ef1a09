/*
 * Runs one clickable scene object: a hover label, a branching conversation, an optional pickup,
 * and Animator state. Hovering spawns a name label under the first Canvas, and the label follows
 * the cursor. Dialogue walks the node graph `d`, keyed by the string form of DialogueID, and each
 * node's contents go to DefaultManager through Interact. continueDialogue turns the current node's
 * options into pooled buttons held by ScrollObjectScript. A click runs onButtonClicked, which can
 * record the choice in blacklist, moves DialogueID and clears the buttons. player, dMan and
 * inventory are found in Start and used by every later call.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

[RequireComponent(typeof(RectTransform))]
public class DefaultInteractable : MonoBehaviour
{
    public string[] monologue;
    /// <summary>
    /// Node graph queried with GetNode(string); DialogueID and option links serve as its keys.
    /// </summary>
    public Dialogue d;
    public Vector3 targetPosition;
    private DefaultManager dMan;
    public int direction;
    /// <summary>
    /// Copied to dMan.NPCPitch each time StartDialogue runs.
    /// </summary>
    public float pitch;
    public bool isPlayer;
    [HideInInspector]
    public GameObject target1;
    [HideInInspector]
    public GameObject target2;
    /// <summary>
    /// Gates every Animator call; anim is fetched only when this is set.
    /// </summary>
    public bool animated;
    [HideInInspector]
    public bool dialogueChoices;
    [HideInInspector]
    public Animator anim;
    [HideInInspector]
    public int DialogueID;
    [HideInInspector]
    public bool done;
    private DefaultClam player;
    public GameObject buttonGameObject;
    public GameObject popupText;

    public GameObject thisItemPrefab;
    public GameObject scrollObject;
    public GameObject scrollPanel;

    private Inventory inventory;

    /// <summary>
    /// Flat list of pairs added by onButtonClicked: each even index holds an option index and the
    /// entry after it holds the node id it came from.
    /// </summary>
    List<int> blacklist = new List<int>();

    public Color textColor = new Color(0, 0, 0, 255);

    /// <summary>
    /// The live hover label, or null.
    /// </summary>
    private GameObject p;

    // Start is called before the first frame update
    void Start()
    {
        // The panel image stays hidden until createButton shows it.
        if (scrollPanel != null)
            scrollPanel.GetComponent<Image>().enabled = false;

        if (animated)
            anim = GetComponent<Animator>();
        player = FindObjectOfType<DefaultClam>();
        dMan = FindObjectOfType<DefaultManager>();
        inventory = FindObjectOfType<Inventory>();

    }

    private void OnMouseEnter()
    {
        // Returns while any Button-tagged object is active, so no label opens over visible
        // choices.
        if (popupText == null || GameObject.FindGameObjectsWithTag("Button").Length > 0)
            return;
        //generate popup button
        Vector3 mousePos = Input.mousePosition;
        // Gives ScreenToWorldPoint a depth of 10 in front of the camera; the world point is
        // converted back to a screen point for the Canvas.
        mousePos.z = 10;
        p = Instantiate(popupText, RectTransformUtility.WorldToScreenPoint(Camera.main, Camera.main.ScreenToWorldPoint(mousePos)), Quaternion.identity);
        p.transform.SetParent(FindObjectOfType<Canvas>().transform);
        p.GetComponent<Text>().text = "" + gameObject.name;

    }

    private void OnMouseOver()
    {
        //follow mouse
        if (popupText == null || GameObject.FindGameObjectsWithTag("Button").Length > 0 || p == null)
            return;
        Vector3 mousePos = Input.mousePosition;
        mousePos.z = 10;
        // Same conversion as OnMouseEnter, raised 0.1 world units so the label sits above the
        // cursor.
        p.transform.position = RectTransformUtility.WorldToScreenPoint(Camera.main, new Vector3(Camera.main.ScreenToWorldPoint(mousePos).x, Camera.main.ScreenToWorldPoint(mousePos).y+0.1f, Camera.main.ScreenToWorldPoint(mousePos).z));

    }

    private void OnMouseExit()
    {

        if (popupText != null)
            Destroy(p);
    }

    public void destroyPopup()
    {
        if (p != null)
            Destroy(p);
    }

    //Start the dialougue
    public void StartDialogue(int DialogID)
    {
        if (d != null)
        {
            // Stored before Interact so the next continueDialogue reads this node.
            DialogueID = DialogID;
            Interact(d.GetNode(DialogueID.ToString()).contents);
            dMan.NPCPitch = pitch;
        }
    }

    //Continue the dialogue
    public void continueDialogue()
    {
        if (d != null)
        {

            //Inventory options

            if (d.GetNode(DialogueID.ToString()).inventoryOptions.Count > 0)
            {
                // Every inventory item whose name matches an inventory option gets a button in
                // slot i. The reported index is options.Length + i, e.g. 2 with two normal
                // options, which lets onButtonClicked's range check skip the blacklist.
                for (int i = 0; i < d.GetNode(DialogueID.ToString()).inventoryOptions.Count; i++)
                {
                    for (int j = 0; j < inventory.Items.Count; j++)
                    {
                        if (inventory.Items[j].name == d.GetNode(DialogueID.ToString()).inventoryOptions[i].itemName)
                        {
                            createButton(d.GetNode(DialogueID.ToString()).inventoryOptions[i].link, d.GetNode(DialogueID.ToString()).inventoryOptions[i].inGameName, d.GetNode(DialogueID.ToString()).options.Length + i, i, 0.9f);
                        }
                    }
                }
            }
            
            //Option links
            if (d.GetNode(DialogueID.ToString()).options.Length > 1)
            { 
                // When checkBlacklist returns false the option still gets a button, drawn at alpha
                // 0.7 instead of 0.9.
                for (int i = 0; i < d.GetNode(DialogueID.ToString()).options.Length; i++)
                {
                    //Skip a choice
                    if (checkBlacklist(i))
                    {
                        // Takes the first inactive pooled button, so options follow any inventory
                        // buttons; if every slot is active the option gets no button.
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
                // A single option whose first text is "Link" is followed at once, with no button.
                if (d.GetNode(DialogueID.ToString()).options[0].text[0] == "Link")
                {
                    //Automatic link
                    if (d.GetNode(d.GetNode(DialogueID.ToString()).options[0].link).contents.Length > 0)
                    {
                        // Interact runs on the target's contents before DialogueID moves, so the
                        // next line still reads the link from the current node.
                        Interact(d.GetNode(d.GetNode(DialogueID.ToString()).options[0].link).contents);
                        DialogueID = int.Parse(d.GetNode(DialogueID.ToString()).options[0].link);
                        return;
                    }
                    else
                    {
                        // With an empty target node, the id moves first and skipDialogue then lays
                        // out the target node's options.
                        DialogueID = int.Parse(d.GetNode(DialogueID.ToString()).options[0].link);
                        skipDialogue();
                        return;
                    }
                    
                }
                else
                {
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

            //Done Variable for Skip Logic (set true if no options)
            if (d.GetNode(DialogueID.ToString()).options.Length == 0)
                done = true;


            //Node Actions (auto-continue)

            //Only if no options are available
            if (GameObject.FindGameObjectsWithTag("Button").Length == 0)
            {
               // Runs only when no button is active, because FindGameObjectsWithTag returns only
               // active objects. Only nodeActions[0] with action "rac" jumps to its link.
               if (d.GetNode(DialogueID.ToString()).nodeActions.Length > 0)
               {
                    //If there is a test to run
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
    /// Returns false when i and DialogueID sit together as one pair. For blacklist [2, 5], option 2
    /// at node 5 matches at k = 0, and the same pair matches again at k = 1; any other option or
    /// node returns true.
    /// </summary>
    private bool checkBlacklist(int i)
    {
        if (blacklist.Count == 0)
            return true;


        for (int k = 0; k < blacklist.Count; k++)
        {
            if (k % 2 != 0)
            {
                //skip choice
                if (blacklist[k] == DialogueID && blacklist[k-1] == i)
                    return false;                   //skip
            }
            else
            {
                //blacklisted node
                if (blacklist[k] == i && blacklist[k+1] == DialogueID)
                    return false;                   //skip
            }
        }





        return true;
    }

    /// <summary>
    /// id is the target node, t the label, i the index reported on click, buttonID the pool slot
    /// and a the background alpha.
    /// </summary>
    void createButton(string id, string t, int i, int buttonID, float a)
    {
        if (buttonGameObject != null)
        {
            scrollPanel.GetComponent<Image>().enabled = true;
            // (0, 1) scrolls the list back to its top.
            scrollPanel.GetComponent<ScrollRect>().normalizedPosition = new Vector2(0, 1);
            GameObject button = scrollObject.GetComponent<ScrollObjectScript>().Buttons[buttonID];
            button.GetComponent<Image>().color = new Color(0, 0, 0, a);
            button.SetActive(true);
            button.GetComponentInChildren<Text>().text = "" + t;
            // Pooled buttons are reused, so old listeners must go or one click would also fire
            // earlier choices.
            button.GetComponent<Button>().onClick.RemoveAllListeners();
            // The closure captures this call's id and i.
            UnityAction dialogueChoice = () => { onButtonClicked(id, i); };
            button.GetComponent<Button>().onClick.AddListener(dialogueChoice);
            //EXPAND CANVAS
            int activeCount = 0;
            for (int j = 0; j < scrollObject.GetComponent<ScrollObjectScript>().Buttons.Count; j++)
            {
                if (scrollObject.GetComponent<ScrollObjectScript>().Buttons[j].activeSelf)
                    activeCount++;
            }
            // Height is the active count times twice one tagged button's height; for example, 3
            // active buttons of height 30 give 180.
            scrollObject.GetComponent<RectTransform>().sizeDelta = new Vector2(scrollObject.GetComponent<RectTransform>().rect.width, activeCount * (GameObject.FindGameObjectsWithTag("Button")[activeCount - 1].GetComponent<RectTransform>().rect.height*2));

        }
    }

    private void onButtonClicked(string id, int i)
    {
        // The length check keeps inventory-option indices, which start at options.Length, out of
        // the blacklist.
        if (d.GetNode(DialogueID.ToString()).options.Length > i)
           if (d.GetNode(DialogueID.ToString()).options[i].action == "remove")
           {
                    // Option first, then node, matching checkBlacklist's even/odd layout.
                    blacklist.Add(i);
                    blacklist.Add(DialogueID);
           }

        // Contents are shown before DialogueID moves to the clicked link; then the buttons are
        // cleared and the panel image is hidden.
        Interact(d.GetNode(id).contents);
        DialogueID = int.Parse(id);
        removeButtons();
        scrollPanel.GetComponent<Image>().enabled = false;
    }

    public void removeButtons()
    {
        if (scrollObject != null)
        {
            // Buttons are deactivated, not destroyed, so createButton can reuse the slots.
            List<GameObject> buttons = scrollObject.GetComponent<ScrollObjectScript>().Buttons;
            for (int i = 0; i < buttons.Count; i++)
            {
                buttons[i].SetActive(false);
            }
        }
    }

    /// <summary>
    /// Passes this to the manager alongside the lines, and clears any open choices.
    /// </summary>
    public virtual void Interact(string[] dialogue)
    {
        dMan.SetDialogues(dialogue, target1, target2, this);
        removeButtons();
    }

    public void addItem()
    {
        // Only objects tagged "ITEM" can be picked up; the prefab goes into both the Inventory
        // list and the DrawerScript.
        if (gameObject.tag == "ITEM")
        {
            //Add to inventory
            FindObjectOfType<Inventory>().Items.Add(thisItemPrefab);
            FindObjectOfType<DrawerScript>().AddItem(thisItemPrefab, true);
            //Remove popup if exists
            if (p != null)
                Destroy(p);
            // The label is destroyed first so it is not left on the Canvas once this object is
            // gone.
            Destroy(gameObject);
        }
    }

    public void cancelDia()
    {
        // Cancelling is handled entirely by DefaultManager.
        dMan.cancelDialogue();

    }

    // Update is called once per frame
    void Update()
    {

        //Animations
        if (animated && player.interactable == this)
        {
            
            // While this is the player's current interactable, Talking follows the manager and
            // exactly one Emotion bool is set; an unmatched Emotion leaves the bools as they were.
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
            // Any other interactable stops the talking animation here.
            anim.SetBool("Talking", false);
        }

        //When not in dialogue set to normal
        if (animated && player.interactable != this)
        {
            // Outside its own conversation, all emotion bools and Open are cleared every frame.
            anim.SetBool("Angry", false);
            anim.SetBool("Sad", false);
            anim.SetBool("Thinking", false);
        }
        if (animated && player.interactable != this)
        anim.SetBool("Open", false);

    }
}
