/*
 * A clickable scene object that can be picked up into the inventory or can run a branching
 * conversation. Conversation nodes are read from the Dialogue asset by a numeric ID turned into a
 * string. Each node's lines go to the NightStreetManager through Interact, and its choices fill
 * pooled buttons held by the ScrollObjectScript. Clicking a choice can dim that option for the
 * rest of the conversation, then moves DialogueID to the linked node and hides the buttons;
 * continueDialogue then shows the next node's choices or follows a single link. Every frame,
 * Update copies the manager's talking and emotion state onto the Animator, and hovering shows a
 * floating name label.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RectTransform))]
public class NightStreetInteractable : MonoBehaviour
{
    public string[] monologue;

    public Dialogue d;
    public Vector3 targetPosition;
    /// <summary>
    /// Found in Start, so StartDialogue, Interact and Update need a NightStreetManager in the scene
    /// by then.
    /// </summary>
    private NightStreetManager dMan;
    public int direction;
    public float pitch;
    public bool isPlayer;
    public Color textColor = new Color(0, 0, 0, 255);

    /// <summary>
    /// Both targets are passed to the manager with every Interact, and Update checks whether the
    /// player's current interactable names this object as target1.
    /// </summary>
    [HideInInspector]
    public GameObject target1;
    [HideInInspector]
    public GameObject target2;
    public bool animated;

    [HideInInspector]
    public bool dialogueChoices;

    [HideInInspector]
    public Animator anim;

    /// <summary>
    /// Key of the current node, turned into a string for every GetNode lookup and parsed back from
    /// link strings.
    /// </summary>
    [HideInInspector]
    public int DialogueID;

    /// <summary>
    /// Set once the current node has no options left, which marks the end of the conversation.
    /// </summary>
    [HideInInspector]
    public bool done;
    private NightStreet player;
    public GameObject buttonGameObject;
    public GameObject popupText;
    public GameObject thisItemPrefab;

    /// <summary>
    /// Flat list of pairs: an even index holds an option index and the odd index after it holds the
    /// node ID where that option was picked. StartDialogue clears it.
    /// </summary>
    private List<int> blacklist = new List<int>();
    public GameObject scrollObject;
    public GameObject scrollPanel;
    private Inventory inventory;
    /// <summary>
    /// The live hover label, or null when none is shown.
    /// </summary>
    private GameObject p;


    void Start()
    {
        // The panel background stays hidden until createButton shows a choice.
        if (scrollPanel != null)
        {
            scrollPanel.GetComponent<Image>().enabled = false;
        }


        if (animated)
        {
            // anim is only fetched when animated is set, so every use of anim below first checks
            // animated.
            anim = this.GetComponent<Animator>();
        }

        player = FindObjectOfType<NightStreet>();

        dMan = FindObjectOfType<NightStreetManager>();
        inventory = FindObjectOfType<Inventory>();
    }

    void OnMouseEnter()
    {
        // The label appears only while no object tagged "Button" exists, so it never covers a
        // choice on screen.
        if (popupText != null && GameObject.FindGameObjectsWithTag("Button").Length == 0)
        {
            Vector3 screenPos = Input.mousePosition;
            // ScreenToWorldPoint needs a depth, so the cursor is placed 10 units in front of the
            // camera before the round trip back to screen space.
            screenPos.z = 10f;

            p = Instantiate(popupText, RectTransformUtility.WorldToScreenPoint(Camera.main, Camera.main.ScreenToWorldPoint(screenPos)), Quaternion.identity);
            p.transform.SetParent(FindObjectOfType<Canvas>().transform);
            p.GetComponent<Text>().text = string.Empty + this.gameObject.name;
        }
    }

    void OnMouseOver()
    {
        if (popupText != null && GameObject.FindGameObjectsWithTag("Button").Length == 0 && p != null) 
        {
            Vector3 screenPos = Input.mousePosition;
            screenPos.z = 10f;
            // Keeps the label's world x between -6.4 and 19 and raises it by 0.1; for example, a
            // cursor at world x 25 draws the label at x 19.
            if (Camera.main.ScreenToWorldPoint(screenPos).x > 19)
            {
                p.transform.position = RectTransformUtility.WorldToScreenPoint(Camera.main, new Vector3(19, Camera.main.ScreenToWorldPoint(screenPos).y + 0.1f, Camera.main.ScreenToWorldPoint(screenPos).z));
            }
            else if (Camera.main.ScreenToWorldPoint(screenPos).x < -6.4)
            {
                p.transform.position = RectTransformUtility.WorldToScreenPoint(Camera.main, new Vector3(-6.4f, Camera.main.ScreenToWorldPoint(screenPos).y + 0.1f, Camera.main.ScreenToWorldPoint(screenPos).z));
            } else
            {
                p.transform.position = RectTransformUtility.WorldToScreenPoint(Camera.main, new Vector3(Camera.main.ScreenToWorldPoint(screenPos).x, Camera.main.ScreenToWorldPoint(screenPos).y + 0.1f, Camera.main.ScreenToWorldPoint(screenPos).z));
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

    public void StartDialogue(int DialogID)
    {
        if (d != null)
        {
            // A fresh list means options dimmed in an earlier conversation are offered at full
            // strength again.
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

            //check inventory
            if (d.GetNode(DialogueID.ToString()).inventoryOptions.Count > 0)
            {
                // Each inventory option whose itemName matches a held item gets a button at pool
                // slot j and index options.Length + j; with 2 normal options and a match at j = 0,
                // the button takes slot 0 and index 2. That index is past the options array, so
                // onButtonClicked never blacklists it.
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

            //if there are multiple button options on the current node
            if (d.GetNode(DialogueID.ToString()).options.Length > 1)
            {

                // Each option goes into the first inactive pooled button. Options checkBlacklist
                // allows get alpha 0.9; options picked earlier with a "remove" action are still
                // shown but dimmed to 0.7.
                for (int i = 0; i < d.GetNode(DialogueID.ToString()).options.Length; i++)
                {
                    if (checkBlacklist(i) == true)
                    {
                        for (int j = 0; j < scrollObject.GetComponent<ScrollObjectScript>().Buttons.Count; j++)
                        {
                            if (scrollObject.GetComponent<ScrollObjectScript>().Buttons[j].activeSelf == false)
                            {
                                createButton(d.GetNode(DialogueID.ToString()).options[i].link, d.GetNode(DialogueID.ToString()).options[i].text[0], i, j, 0.9f);
                                break;
                            }
                        }
                    } else
                    {
                        for (int j = 0; j < scrollObject.GetComponent<ScrollObjectScript>().Buttons.Count; j++)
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

            //else if there is only one option available
            else if (d.GetNode(DialogueID.ToString()).options.Length == 1)
            {
                //if monologue, continue to next node
                if (d.GetNode(DialogueID.ToString()).options[0].text[0] == "Link")
                {
                    // An option whose first text is "Link" is an automatic hop rather than a
                    // choice. If the target node has lines they are shown and the hop stops there;
                    // otherwise DialogueID moves and the next node is handled at once through
                    // skipDialogue.
                    if (d.GetNode(d.GetNode(DialogueID.ToString()).options[0].link).contents.Length > 0)
                    {
                        Interact(d.GetNode(d.GetNode(DialogueID.ToString()).options[0].link).contents);
                        DialogueID = int.Parse(d.GetNode(DialogueID.ToString()).options[0].link);
                        return;
                    } else
                    {
                        DialogueID = int.Parse(d.GetNode(DialogueID.ToString()).options[0].link);
                        skipDialogue();
                        return;
                    }
                    
                }
                else
                { //else if there's an only option, show it
                    // A lone option that is not a "Link" is still shown as one button, so the
                    // player must click to go on.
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
           

            //if this is a link node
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
    /// Returns false when the pair (i, DialogueID) is in the blacklist. Trace: blacklist [1, 5],
    /// DialogueID 5, i 1; at j = 0 (even), blacklist[0] is 1 and blacklist[1] is 5, so it returns
    /// false.
    /// </summary>
    bool checkBlacklist(int i)
    {
        bool canMake = true;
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
                    canMake = false;
                    return canMake;
                }
            } else
            {
                if (blacklist[j] == i && blacklist[j+1] == DialogueID)
                {
                    canMake = false;
                    return canMake;
                }
            }
        }
        return canMake;
    }


    //create a button
    void createButton(string id, string t, int i, int buttonID, float a)
    {

            if (buttonGameObject != null)
            { 
            

                scrollPanel.GetComponent<Image>().enabled = true;
                // (0, 1) scrolls the list back to the top each time a button is added.
                scrollPanel.GetComponent<ScrollRect>().normalizedPosition = new Vector2(0, 1);
                GameObject newButton = scrollObject.GetComponent<ScrollObjectScript>().Buttons[buttonID];
                newButton.GetComponent<Image>().color = new Color(0, 0, 0, a);
                newButton.SetActive(true);

                newButton.GetComponentInChildren<Text>().text = string.Empty + t; // set text
                //set button click listener
                newButton.GetComponent<Button>().onClick.RemoveAllListeners();
                // The lambda captures this button's id and i, so each button leads to its own
                // node.
                UnityEngine.Events.UnityAction action = () => onButtonClicked(id, i);
                newButton.GetComponent<Button>().onClick.AddListener(action);

                //scale the scroll rect
                int buttonCount = 0;
                for (int i2 = 0; i2 < scrollObject.GetComponent<ScrollObjectScript>().Buttons.Count; i2++)
                {
                    if (scrollObject.GetComponent<ScrollObjectScript>().Buttons[i2].activeSelf == true)
                    {
                        buttonCount = buttonCount + 1;
                    }
                }

                    // Height is active buttons × twice one tagged button's height; 3 active
                    // buttons 40 high give a height of 240.
                    scrollObject.GetComponent<RectTransform>().sizeDelta = new Vector2(scrollObject.GetComponent<RectTransform>().rect.width, (buttonCount ) * (GameObject.FindGameObjectsWithTag("Button")[buttonCount - 1].GetComponent<RectTransform>().rect.height * 2));
                


            }

        
    }


    //when dialogue is clicked
    void onButtonClicked(string id, int i)
    {
        // Only real options can be blacklisted; inventory buttons have indexes past the options
        // array.
        if (d.GetNode(DialogueID.ToString()).options.Length > i)
        {
             if (d.GetNode(DialogueID.ToString()).options[i].action == "remove")
            {
                blacklist.Add(i);
                blacklist.Add(DialogueID);
            }
        }

        // The chosen node's lines are shown before DialogueID moves to it, and the buttons and
        // panel are then hidden until the next continueDialogue.
        Interact(d.GetNode(id).contents);
        DialogueID = int.Parse(id);
        removeButtons();
        scrollPanel.GetComponent<Image>().enabled = false;

    }


    //removes all active buttons
    public void removeButtons()
    {
       
        if (scrollObject != null)
        {
            List<GameObject> GoButtons = scrollObject.GetComponent<ScrollObjectScript>().Buttons;
            for (int i = 0; i < GoButtons.Count; i++)
            {
                // Buttons are deactivated, not destroyed, so createButton can reuse them by slot.
                GoButtons[i].SetActive(false);
            }
        }

    }

    //tell dMan what to print
    public virtual void Interact(string[] dialogue)
    {
        // Virtual so subclasses can change how lines are handed off; the pooled buttons are always
        // cleared after.
        dMan.SetDialogues(dialogue, target1, target2, this);
        removeButtons();
    }

    public void addItem()
    {
        // Only objects tagged "ITEM" can be picked up, and a prefab already in the inventory is
        // ignored.
        if (this.gameObject.tag == "ITEM")
        {
            for (int i = 0; i < FindObjectOfType<Inventory>().Items.Count; i++)
            {
                if (FindObjectOfType<Inventory>().Items[i] == thisItemPrefab)
                {
                    return;
                }
            }

            // Adds the prefab to the inventory list and the drawer, shows an alert, then removes
            // the hover label and this scene object.
            FindObjectOfType<Inventory>().Items.Add(thisItemPrefab);
            FindObjectOfType<DrawerScript>().AddItem(thisItemPrefab, true);
            FindObjectOfType<Alert>().Text.text = string.Empty + thisItemPrefab.name + " added to inventory.";
            FindObjectOfType<Alert>().Play();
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

    void Update()
    {
        // When the player's current interactable names this object as target1, this object is the
        // speaker: its Talking flag follows the manager and its pitch is applied.
        if (player.interactable != null)
        {
            if (player.interactable.target1 == this.gameObject)
            {
                if (animated)
                {
                    anim.SetBool("Talking", dMan.NPCTalking);
                }
                dMan.NPCPitch = pitch;

            }
            else
            {
                // When this object is itself the current interactable, the manager's Emotion
                // string sets at most one of Angry, Sad or Thinking. A string not matched here
                // leaves the previous flags unchanged.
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

                // Objects that are not the current interactable have their emotion flags and the
                // "Open" flag cleared.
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
    }
}
