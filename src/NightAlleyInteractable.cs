/*
 * Makes a scene object clickable for NightAlleyClam, carrying the monologue, dialogue graph, walk
 * target, facing and voice pitch the clam uses when locked onto it. Hovering shows a name popup
 * that follows the cursor. Dialogue runs node by node: StartDialogue shows node 0, and
 * continueDialogue turns the current node's options and matching inventory items into buttons from
 * a fixed pool in ScrollObjectScript. A click records removable choices, moves DialogueID to the
 * linked node and hands its lines to NightAlleyManager. Each frame an animated instance mirrors
 * the manager's talking and mood state while it is the clam's target, and clears those flags while
 * the clam is locked onto something else.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RectTransform))]
public class NightAlleyInteractable : MonoBehaviour
{
    //Main Data for Interactable
    public string[] monologue;
    /// <summary>
    /// Dialogue graph whose nodes are looked up by the string form of an integer id, so every
    /// followed link must parse as an int.
    /// </summary>
    public Dialogue d;
    /// <summary>
    /// World position the clam walks to; only its x is used.
    /// </summary>
    public Vector3 targetPosition;
    NightAlleyManager dMan;
    /// <summary>
    /// Facing (0 left, 1 right) the clam takes on arrival.
    /// </summary>
    public int direction;
    public Color textColor = new Color(0,0,0,255);
    /// <summary>
    /// Copied into the manager's NPCPitch by StartDialogue.
    /// </summary>
    public float pitch;
    public bool isPlayer;

    /// <summary>
    /// Speakers passed to the manager with each Interact; NightAlleyClam fills both in before every
    /// lock.
    /// </summary>
    [HideInInspector]
    public GameObject target1, target2;

    //might not need with upgrades
    public bool animated;
    /// <summary>
    /// Set by the clam: false plays the monologue on arrival, and true starts dialogue node 0.
    /// </summary>
    [HideInInspector]
    public bool dialogueChoices;

    [HideInInspector]
    public Animator anim;
    /// <summary>
    /// Current node id, advanced by button clicks, single Link options and rac node actions.
    /// </summary>
    [HideInInspector]
    public int DialogueID;

    /// <summary>
    /// Set when the current node has no options; the clam clears it on each new lock.
    /// </summary>
    [HideInInspector]
    public bool done;
    NightAlleyClam player;


    /// <summary>
    /// createButton does nothing while this is null; the buttons themselves come from the pool in
    /// scrollObject.
    /// </summary>
    public GameObject buttonGameObject;
    public GameObject popupText;
    public GameObject thisItemPrefab;

    /// <summary>
    /// Removed choices stored as a flat list of pairs, each choice index followed by the node id it
    /// belongs to; StartDialogue empties it.
    /// </summary>
    List<int> blacklist = new List<int>();



    public GameObject scrollObject;
    public GameObject scrollPanel;

    Inventory inventory;

    // Start is called before the first frame update
    void Start()
    {
        //deactivate button bar
        if(scrollPanel != null)
            scrollPanel.GetComponent<Image>().enabled = false;

        if (animated)
            anim = GetComponent<Animator>();

        // Lookups happen in Start, so Update and the dialogue methods assume a NightAlleyClam, a
        // NightAlleyManager and an Inventory exist in the scene.
        player = FindObjectOfType<NightAlleyClam>();
        dMan = FindObjectOfType<NightAlleyManager>();
        inventory = FindObjectOfType<Inventory>();

    }

    /// <summary>
    /// The hover popup currently shown for this object, or null.
    /// </summary>
    GameObject p;

    //These two functions work for mouse events like ones defined above
    private void OnMouseEnter()
    {
        // No popup appears while choice buttons are showing. FindGameObjectsWithTag counts only
        // active objects, so hidden pool buttons do not block it.
        if (popupText != null && GameObject.FindGameObjectsWithTag("Button").Length == 0)
        {
            Vector3 mouse = Input.mousePosition;
            mouse.z = 10; //  =distance of z plane from camera

            //mouse position to canvas position
            p = Instantiate(popupText, RectTransformUtility.WorldToScreenPoint(Camera.main, Camera.main.ScreenToWorldPoint(mouse)), Quaternion.identity);
            // The popup is created at the cursor's screen position and parented to the first
            // Canvas found, keeping that position; its label is the object's name.
            p.transform.SetParent(FindObjectOfType<Canvas>().transform);
            p.GetComponent<Text>().text = "" + gameObject.name;
        }
    }
    /// <summary>
    /// Keeps the popup 0.1 above the cursor, with its world x clamped to -6.4 through 19; for
    /// example, a cursor at world x 22 places it at 19.
    /// </summary>
    private void OnMouseOver()
    {
        if (popupText != null && GameObject.FindGameObjectsWithTag("Button").Length == 0 && p != null)
        { 
            Vector3 mouse = Input.mousePosition;
            mouse.z = 10; //  =distance of z plane from camera

            //mouse position to canvas position
            if (Camera.main.ScreenToWorldPoint(mouse).x > 19f)
            {
                p.transform.position = RectTransformUtility.WorldToScreenPoint(Camera.main,new Vector3(19f, Camera.main.ScreenToWorldPoint(mouse).y + 0.1f, Camera.main.ScreenToWorldPoint(mouse).z));
            } else if (Camera.main.ScreenToWorldPoint(mouse).x < -6.4)
            {
                p.transform.position = RectTransformUtility.WorldToScreenPoint(Camera.main, new Vector3(-6.4f, Camera.main.ScreenToWorldPoint(mouse).y + 0.1f, Camera.main.ScreenToWorldPoint(mouse).z));
            }
            else
            {
                p.transform.position = RectTransformUtility.WorldToScreenPoint(Camera.main, new Vector3(Camera.main.ScreenToWorldPoint(mouse).x, Camera.main.ScreenToWorldPoint(mouse).y + 0.1f, Camera.main.ScreenToWorldPoint(mouse).z));
            }



        }
    }
    private void OnMouseExit()
    {
        if (popupText != null)
            Destroy(p);

    }

    /// <summary>
    /// Lets the clam drop the popup without a mouse exit, as when a drawer item is examined.
    /// </summary>
    public void destroyPopup()
    {
        if (p != null)
            Destroy(p);
    }

    #region DIALOGUE OPTIONS
    /// <summary>
    /// Does nothing without a graph. Otherwise it clears the removed-choice list, so a new
    /// conversation shows every choice undimmed, then shows the node's contents and sets the
    /// manager's NPC pitch.
    /// </summary>
    public void StartDialogue(int DialogID)
    {
        if (d != null)
        {
            blacklist = new List<int>();

            DialogueID = DialogID;
            Interact(d.GetNode(""+DialogueID).contents);
            dMan.NPCPitch = pitch;
        }
    }

    /// <summary>
    /// Advances from the current node. Matching inventory items and options become buttons, a
    /// single Link option is followed automatically, and a node without options sets done. When no
    /// buttons are visible, a rac action jumps to its link.
    /// </summary>
    public void continueDialogue()
    {
        //access the current node for this npc
        if (d != null) {


            //check if there are any inventory options for this dialogue node
            if (d.GetNode("" + DialogueID).inventoryOptions.Count > 0)
            {
                // Inventory choices are matched by item name and use pool slot b directly, with an
                // index past the normal options so onButtonClicked never treats them as removable.
                // For example, with 2 options the first inventory choice gets index 2 in slot 0,
                // and the options then take the next free slots.
                for (int b = 0; b < d.GetNode("" + DialogueID).inventoryOptions.Count; b++)
                {
                    //check if inventory item is in the inventory
                    for (int i = 0; i < inventory.Items.Count; i++)
                    {
                        if (inventory.Items[i].name == d.GetNode("" + DialogueID).inventoryOptions[b].itemName)
                        {
                            createButton(d.GetNode("" + DialogueID).inventoryOptions[b].link, d.GetNode("" + DialogueID).inventoryOptions[b].inGameName, d.GetNode("" + DialogueID).options.Length + b, b, 0.9f);
                        }
                    }
                }
            }



            //check if there dialogue choices
            if (d.GetNode("" + DialogueID).options.Length > 1)
            {
                //create buttons for each dialog choice
                for (int i = 0; i < d.GetNode("" + DialogueID).options.Length; i++)
                {

                    // checkBlacklist returns true for a choice that has not been removed. Removed
                    // choices are still offered and still clickable, only dimmed from alpha 0.9 to
                    // 0.7.
                    if (checkBlacklist(i))
                    {
                        //go through each button on the button canvas
                        for (int j = 0; j < scrollObject.GetComponent<ScrollObjectScript>().Buttons.Count; j++)
                        {
                            //find the first unactive button
                            if (!scrollObject.GetComponent<ScrollObjectScript>().Buttons[j].activeSelf)
                            {
                                createButton(d.GetNode("" + DialogueID).options[i].link, d.GetNode("" + DialogueID).options[i].text[0], i, j, 0.9f);
                                break;
                            }
                        }

                    }
                    else
                    {

                        //go through each button on the button canvas
                        for (int j = 0; j < scrollObject.GetComponent<ScrollObjectScript>().Buttons.Count; j++)
                        {
                            //find the first unactive button
                            if (!scrollObject.GetComponent<ScrollObjectScript>().Buttons[j].activeSelf)
                            {
                                createButton(d.GetNode("" + DialogueID).options[i].link, d.GetNode("" + DialogueID).options[i].text[0], i, j, 0.7f);
                                break;
                            }
                        }
                    }
                }
            }
            else if (d.GetNode("" + DialogueID).options.Length == 1)
            {
                //single path to next dialogue in npc
                if (d.GetNode("" + DialogueID).options[0].text[0] == "Link")
                {
                    //dont skip input if the next dialogue has no text
                    if (d.GetNode(d.GetNode("" + DialogueID).options[0].link).contents.Length > 0)
                    {
                        Interact(d.GetNode(d.GetNode("" + DialogueID).options[0].link).contents);
                        DialogueID = int.Parse(d.GetNode("" + DialogueID).options[0].link);
                        return;
                    }
                    else
                    {
                        DialogueID = int.Parse(d.GetNode("" + DialogueID).options[0].link);
                        skipDialogue();
                        return;
                    }
                }
                else
                {
                    //just display the button
                    for (int i = 0; i < d.GetNode("" + DialogueID).options.Length; i++)
                    {
                        for (int j = 0; j < scrollObject.GetComponent<ScrollObjectScript>().Buttons.Count; j++)
                        {
                            if (!scrollObject.GetComponent<ScrollObjectScript>().Buttons[j].activeSelf)
                            {
                                createButton(d.GetNode("" + DialogueID).options[i].link, d.GetNode("" + DialogueID).options[i].text[0], i, j, 0.9f);
                                break;
                            }
                        }
                    }
                }

            }

            //there are no options for this dialogue
            if (d.GetNode("" + DialogueID).options.Length == 0)
            {
                // A node with no options ends the conversation, though the rac check below can
                // still jump onward when no buttons are visible.
                done = true;
            }

            //Check for automatic node jumping
            if (GameObject.FindGameObjectsWithTag("Button").Length == 0)
            {
                // Only nodeActions[0] is checked, and only the action code rac leads anywhere. The
                // jump shows the linked node and makes it current without continuing it.
                if (d.GetNode("" + DialogueID).nodeActions.Length > 0)
                {
                    if (d.GetNode("" + DialogueID).nodeActions[0].action == "rac")
                    {
                        Interact(d.GetNode(d.GetNode("" + DialogueID).nodeActions[0].link).contents);
                        DialogueID = int.Parse(d.GetNode("" + DialogueID).nodeActions[0].link);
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
    /// Returns false when the pair of choice i and the current DialogueID is in the list. Pairs are
    /// always appended two at a time, so an even position holds a choice index and the next odd one
    /// its node id; each pair is matched from both positions. For example, after removing choice 2
    /// of node 5 the list is [2, 5], so at node 5 checkBlacklist(2) is false and checkBlacklist(1)
    /// is true.
    /// </summary>
    bool checkBlacklist(int i)
    {
        if(blacklist.Count == 0)
        {
            return true;
        }
        for (int j = 0; j < blacklist.Count; j++)
        {
            //buttons located in odd spots that dont get destroyed
            if (j%2 != 0)
            {
                if(blacklist[j] == DialogueID && blacklist[j-1] == i)
                {
                    return false;
                }
            }
            else
            {
                if(blacklist[j] == i && blacklist[j+1] == DialogueID)
                {
                    return false;
                }
            }
            
        }
        return true;
    }

    /// <summary>
    /// Fills pool slot buttonID with label t in black at alpha a and wires its click to
    /// onButtonClicked with the target node id and choice index i; the slot must exist in
    /// ScrollObjectScript.Buttons. The panel is shown and scrolled to the top-left first.
    /// </summary>
    void createButton(string id, string t, int i, int buttonID, float a)
    {
        if (buttonGameObject != null)
        {
            scrollPanel.GetComponent<Image>().enabled = true;
            scrollPanel.GetComponent<ScrollRect>().normalizedPosition = new Vector2(0,1);

            GameObject b = scrollObject.GetComponent<ScrollObjectScript>().Buttons[buttonID];

            //color and activate the button
            b.GetComponent<Image>().color = new Color(0f, 0f, 0f, a);
            b.SetActive(true);

            b.GetComponentInChildren<Text>().text = "" + t;

            //find the button component and add a click listener
            b.GetComponent<Button>().onClick.RemoveAllListeners();

            // Listeners are cleared just above because pool buttons are reused across nodes; this
            // lambda captures this call's id and i.
            UnityEngine.Events.UnityAction localListener = () =>
             {
                 onButtonClicked(id, i);
             };
            b.GetComponent<Button>().onClick.AddListener(localListener);


               

            // The content height becomes the active button count times twice the height of one
            // tagged button; for example, 3 active buttons 40 high give 240. This needs at least
            // that many active objects tagged Button, or the index lookup fails.
            int ctr = 0;
            for(int c = 0; c < scrollObject.GetComponent<ScrollObjectScript>().Buttons.Count; c++)
            {
                if (scrollObject.GetComponent<ScrollObjectScript>().Buttons[c].activeSelf)
                {
                    ctr++;
                }
            }

            scrollObject.GetComponent<RectTransform>().sizeDelta = new Vector2(scrollObject.GetComponent<RectTransform>().rect.width, ctr * (GameObject.FindGameObjectsWithTag("Button")[ctr-1].GetComponent<RectTransform>().rect.height*2) );

        }
    }
    //when a button is clicked, it passes the monologue for its node to the dialogue manager
    void onButtonClicked(string id, int i)
    {

        //handle removable choices
        if (d.GetNode("" + DialogueID).options.Length > i)
        {
            // An index past the options, as used for inventory choices, is never recorded. A
            // remove option is stored as the pair (i, current node) before DialogueID changes.
            if (d.GetNode("" + DialogueID).options[i].action == "remove")
            {
                blacklist.Add(i);
                blacklist.Add(DialogueID);
            }
        }

        // Interact shows the linked node and hides the buttons; DialogueID then moves to that
        // node, and int.Parse throws if id is not a whole number.
        Interact(d.GetNode(id).contents);
        DialogueID = int.Parse(id);


        //destroy buttons
        removeButtons();
        scrollPanel.GetComponent<Image>().enabled = false;
    }


    /// <summary>
    /// Deactivates every pooled button rather than destroying it, so createButton can reuse the
    /// slots. Once hidden, they no longer count for FindGameObjectsWithTag, which re-enables popups
    /// and the clam's clicks.
    /// </summary>
    public void removeButtons()
    {
        if(scrollObject != null)
        {
            List<GameObject> list = scrollObject.GetComponent<ScrollObjectScript>().Buttons;
            for (int b = 0; b < list.Count; b++)
            {
                list[b].SetActive(false);
            }
        }
    }


    #region Item Options
    /// <summary>
    /// Hands the lines, both speakers and this object to the manager, then hides any choice
    /// buttons; being virtual, it can be overridden by subclasses.
    /// </summary>
    public virtual void Interact(string[] dialogue)
    {
        dMan.SetDialogues(dialogue, target1, target2, this);
        removeButtons();
    }

    /// <summary>
    /// Only objects tagged ITEM are picked up: the prefab goes into the inventory list and the
    /// drawer, the popup is removed and this scene object is destroyed. Unlike GetItem in
    /// NightAlleyClam, there is no check for a copy already held.
    /// </summary>
    public void addItem()
    {
        if (gameObject.tag == "ITEM")
        {
            //give item to inventory.
            FindObjectOfType<Inventory>().Items.Add (thisItemPrefab);
            FindObjectOfType<DrawerScript>().AddItem(thisItemPrefab,true);
            if(p != null)
            { Destroy(p); }
 
            Destroy(gameObject);

        }
    }

    #endregion
    /// <summary>
    /// Called by NightAlleyClam.cancelInteraction to end the manager's dialogue.
    /// </summary>
    public void cancelDia()
    {

        dMan.cancelDialogue();

    }
    #endregion
    /// <summary>
    /// Does nothing while the clam is free, so the animator keeps its last state. While this
    /// animated object is the target, Talking and the mood flags follow the manager, and an Emotion
    /// outside the four handled values leaves the mood flags unchanged. While the clam is locked
    /// onto another object, this one's Talking, mood and Open flags are cleared.
    /// </summary>
    void Update()
    {
        if (player.interactable != null)
        {
            //play talking animation with npcs
            if (animated && player.interactable == this)
            {
                anim.SetBool("Talking", dMan.NPCTalking);

                //get emotions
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
            //stop angry when not in use
            if (animated && player.interactable != this)
            {
                anim.SetBool("Angry", false);
                anim.SetBool("Sad", false);
                anim.SetBool("Thinking", false);
            }

            //close drawer
            if (animated && player.interactable != this)
            {
                anim.SetBool("Open", false);
            }
        }
    }

}
