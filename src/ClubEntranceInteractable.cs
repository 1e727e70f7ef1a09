/*
 * Runs one clickable scene object: a name popup follows the cursor over it, and it walks a
 * branching Dialogue graph whose current node is DialogueID. StartDialogue hands a node's contents
 * to the ClubEntranceManager found in Start, and continueDialogue turns the node's options and
 * held-item options into buttons taken from ScrollObjectScript.Buttons, or follows a lone "Link"
 * option by itself. A clicked button runs onButtonClicked, which shows the linked node, moves
 * DialogueID and hides the buttons. Options marked "remove" are stored in blacklist and drawn
 * dimmer later, and once all buttons are dim a "rac" node action jumps onward. Update mirrors the
 * manager's talking flag and Emotion onto the Animator while this is the player's current
 * interactable.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RectTransform))]
public class ClubEntranceInteractable : MonoBehaviour
{
    public string[] monologue;
    public Dialogue d;
    public Vector3 targetPosition;

    /// <summary>
    /// Found in Start; Interact, StartDialogue, cancelDia and Update all use it, so none of them
    /// may run before Start.
    /// </summary>
    ClubEntranceManager dMan;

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

    /// <summary>
    /// Nodes are looked up by DialogueID.ToString() and link strings are turned back with
    /// int.Parse, so node ids must be integer strings.
    /// </summary>
    [HideInInspector]
    public int DialogueID; //current node
    /// <summary>
    /// Set by continueDialogue when the current node has no options; nothing here sets it back to
    /// false.
    /// </summary>
    [HideInInspector]
    public bool done;

    private ClubEntranceClam player;

    /// <summary>
    /// Flattened pairs: each "remove" click appends the option index, then the node id, so [2, 5]
    /// means option 2 of node 5 was taken.
    /// </summary>
    private List<int> blacklist = new List<int>(); //holds data of blacklisted links, doesnt show link again if theres a match
    
    /// <summary>
    /// Only tested for null in createButton; the buttons shown are the slots in
    /// ScrollObjectScript.Buttons.
    /// </summary>
    public GameObject buttonGameObject; //the previously instantiated button 
    public GameObject popupText; //the popup when a player mouses over an interactable
    public Color textColor = new Color(0,0,0,255);
    public GameObject thisItemPrefab; //this prefab is need to be saved in the invetory
    public GameObject scrollObject; //Button holder
    public GameObject scrollPanel; //the panel with the scroll view which the buttons reside
    

    private Inventory inventory;
    private GameObject p;
    /// <summary>
    /// Caches the Animator only for animated objects, which is the only case where Update touches
    /// anim.
    /// </summary>
    void Start()
    {

        if (scrollPanel != null) {
            scrollPanel.GetComponent<Image>().enabled = false;
        }
        if(animated){
            anim = GetComponent<Animator>();
        }
        
        player = FindObjectOfType<ClubEntranceClam>();
        dMan = FindObjectOfType<ClubEntranceManager>();
        inventory = FindObjectOfType<Inventory>();
    }

    void OnMouseEnter()
    {

        // FindGameObjectsWithTag returns active objects only, so the popup appears only while no
        // choice button is shown.
        if (popupText != null && GameObject.FindGameObjectsWithTag("Button").Length == 0)
        {
            Vector3 mousePos = Input.mousePosition;
            mousePos.z = 10f;
            // Turning the cursor into a world point at depth 10 and back gives the cursor's own
            // screen point, where the popup is created.
            p = Instantiate(popupText, RectTransformUtility.WorldToScreenPoint(Camera.main, Camera.main.ScreenToWorldPoint(mousePos)), Quaternion.identity); //Text appears where player mouses over
            p.transform.SetParent(FindObjectOfType<Canvas>().transform);
            p.GetComponent<Text>().text = "" + gameObject.name;
        }

    }

    void OnMouseOver()
    {
        if (popupText != null && GameObject.FindGameObjectsWithTag("Button").Length == 0)
        {
            if(p != null)
            {
                Vector3 mousePos = Input.mousePosition;
                mousePos.z = 10f;
                // Keeps the popup between world x -6.4 and 19 and 0.1 units above the cursor; a
                // cursor at world x 22 puts it at x 19.
                if (Camera.main.ScreenToWorldPoint(mousePos).x > 19)
                {
                    p.transform.position = RectTransformUtility.WorldToScreenPoint(Camera.main, new Vector3(19, Camera.main.ScreenToWorldPoint(mousePos).y + 0.1f, Camera.main.ScreenToWorldPoint(mousePos).z));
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

    }
    // Text disappears after player mouses away
    void OnMouseExit()
    {
        if (popupText != null)
        {
            Destroy(p);
        }
    }

    public void destroyPopup() //use in order to destroy popup if an interactable is clicked while the cursor is over it
    {
        if(p != null)
        {
            Destroy(p);
        }
    }

    public void StartDialogue(int DialogID) //Starts Dialogue
    {
        if(d!=null){

            // A new conversation starts with an empty blacklist, so "remove" choices show at full
            // strength again.
            blacklist = new List<int>();
            DialogueID = DialogID;
            Interact(d.GetNode(DialogueID.ToString()).contents);
            dMan.NPCPitch = this.pitch;
        }
    }
    /// <summary>
    /// Reads the node at DialogueID and either fills the button slots from its options or moves on
    /// by itself.
    /// </summary>
    public void continueDialogue()
    {
        if(d!=null){

            //inventory options exist
            if(d.GetNode(DialogueID.ToString()).inventoryOptions.Count > 0)
            {
                // Held-item options use slot i and the index options.Length + i, past the ordinary
                // options, so onButtonClicked never records them as "remove"; they are placed
                // before ordinary options claim the free slots.
                for (int i = 0; i < d.GetNode(DialogueID.ToString()).inventoryOptions.Count; i++)
                {
                    for (int j = 0; j < inventory.Items.Count; j++)
                    {
                        //Check if player has item needed for option
                        if(inventory.Items[j].name == d.GetNode(DialogueID.ToString()).inventoryOptions[i].itemName)
                        {
                            // Two held items with the same name fill the same slot twice, so only
                            // one button shows.
                            createButton(d.GetNode(DialogueID.ToString()).inventoryOptions[i].link, d.GetNode(DialogueID.ToString()).inventoryOptions[i].inGameName, d.GetNode(DialogueID.ToString()).options.Length + i, i, 0.9f);
                        }
                    }
                }
            }

            // Each option takes the first inactive slot; options not blacklisted get alpha 0.9 and
            // blacklisted ones 0.7, which the check at the end counts.
            if(d.GetNode(DialogueID.ToString()).options.Length>1){
                for (int i = 0; i < d.GetNode(DialogueID.ToString()).options.Length; i++)
                {
                    if (checkBlacklist(i))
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
                    else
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
            //if only 1 link exist, it creates a button
            else if(d.GetNode(DialogueID.ToString()).options.Length == 1){
                // A lone option whose first text is "Link" is followed without a button: a target
                // with text is shown, while an empty target is passed through at once.
                if(d.GetNode(DialogueID.ToString()).options[0].text[0] == "Link")
                {
                    if (d.GetNode(d.GetNode(DialogueID.ToString()).options[0].link).contents.Length > 0)
                    {
                        Interact(d.GetNode(d.GetNode(DialogueID.ToString()).options[0].link).contents);
                        // Set only after the target's contents are fetched, since that lookup goes
                        // through the old node; the checks below then read the new node.
                        DialogueID = int.Parse(d.GetNode(DialogueID.ToString()).options[0].link);
                    }
                    else
                    {
                        DialogueID = int.Parse(d.GetNode(DialogueID.ToString()).options[0].link);
                        // Re-enters continueDialogue for the new node, once per empty Link node in
                        // a chain, and the return leaves the rest to that call.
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
            if (d.GetNode(DialogueID.ToString()).options.Length == 0)
            {
                done = true;
            }
            if (GameObject.FindGameObjectsWithTag("Button").Length > 0)
            {
                GameObject[] b = GameObject.FindGameObjectsWithTag("Button");
                int checkForRAC = 0; //Check to see if theres no links left to click
                for (int i = 0; i < b.Length; i++)
                {
                    // When every tagged button has alpha 0.7, the node's first action, if "rac",
                    // hides the panel and jumps to its link; one held-item button at 0.9 stops the
                    // jump.
                    if (b[i].GetComponent<Image>().color.a == 0.7f)
                    {
                        checkForRAC++;
                    }
                    if (i + 1 == b.Length && b.Length == checkForRAC) //if no links are left automatically go to link specified by action
                    {
                        if (d.GetNode(DialogueID.ToString()).nodeActions.Length > 0)
                        {
                            if (d.GetNode(DialogueID.ToString()).nodeActions[0].action == "rac")
                            {
                                scrollPanel.GetComponent<Image>().enabled = false;
                                Interact(d.GetNode(d.GetNode(DialogueID.ToString()).nodeActions[0].link).contents);
                                DialogueID = int.Parse(d.GetNode(DialogueID.ToString()).nodeActions[0].link);
                            }

                        }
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
    /// Returns false only when the pair (i, DialogueID) is in blacklist. Even j reads a pair
    /// forward and odd j backward, so each pair is tested twice, and because entries are always
    /// added in twos j + 1 stays in range.
    /// </summary>
    bool checkBlacklist(int i)
    {
        if (blacklist.Count == 0) { return true; } //No links to blacklist

        for (int j=0; j < blacklist.Count; j++ )
        {
            //blacklist contains number odd number entries because of double entries for id'ng links
            if (j % 2 != 0)
            {
                if(blacklist[j] == DialogueID && blacklist[j - 1] == i)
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
    /// Fills slot buttonID: shows the panel, scrolls it to the top, tints the button black with
    /// alpha a and labels it t.
    /// </summary>
    void createButton (string id, string t, int i, int buttonID, float a)
    {
        if (buttonGameObject != null)
        {

            scrollPanel.GetComponent<Image>().enabled = true;

            scrollPanel.GetComponent<ScrollRect>().normalizedPosition = new Vector2(0, 1);

            
            GameObject button = scrollObject.GetComponent<ScrollObjectScript>().Buttons[buttonID];
            button.GetComponent<Image>().color = new Color(0, 0, 0, a);

            button.SetActive(true);
            button.GetComponentInChildren<Text>().text = "" + t;
            // Clears the slot's earlier listener so a reused button answers only this option; the
            // closure keeps this call's id and i.
            button.GetComponent<Button>().onClick.RemoveAllListeners();
            UnityEngine.Events.UnityAction action = delegate { onButtonClicked(id, i); };

            button.GetComponent<Button>().onClick.AddListener(action);

            int numOfButtons = 0;
            for (int j = 0; j < scrollObject.GetComponent<ScrollObjectScript>().Buttons.Count; j++)
            {
                if (scrollObject.GetComponent<ScrollObjectScript>().Buttons[j].activeSelf == true)
                {
                    numOfButtons++;
                }
            }

            // Height is active slots times twice one button's height, so three buttons 40 tall
            // give 240; it is read from an active object tagged "Button", so the slots must carry
            // that tag.
            scrollObject.GetComponent<RectTransform>().sizeDelta = new Vector2(scrollObject.GetComponent<RectTransform>().rect.width, numOfButtons * (GameObject.FindGameObjectsWithTag("Button")[numOfButtons - 1].GetComponent<RectTransform>().rect.height * 2));
        }
    }
    /// <summary>
    /// The "remove" pair is recorded before DialogueID moves to id, so it names the node the choice
    /// was made on.
    /// </summary>
    void onButtonClicked(string id, int i)
    {
        
        //Remember "remove" actions
        if (d.GetNode(DialogueID.ToString()).options.Length > i)
        {
            if (d.GetNode(DialogueID.ToString()).options[i].action == "remove")
            {
                blacklist.Add(i);
                blacklist.Add(DialogueID);
            }
        }
        
        Interact(d.GetNode(id).contents);

        // int.Parse throws on a non-numeric link, after Interact has already shown the new text.
        DialogueID= int.Parse(id);

        removeButtons();

        scrollPanel.GetComponent<Image>().enabled = false;
    }

    /// <summary>
    /// Slots are hidden, not destroyed, so createButton can reuse them.
    /// </summary>
    public void removeButtons()
    {
        if (scrollObject != null)
        {
            List<GameObject> buttons = scrollObject.GetComponent<ScrollObjectScript>().Buttons;
            for (int i = 0; i < buttons.Count; i++)
            {

                buttons[i].SetActive(false);
            }
            
        }
    }
    //for the person who uses this as a base class, they will need to set characters that talk, etc.
    public virtual void Interact(string[] dialogue){
        
        dMan.SetDialogues(dialogue, target1,target2, this);
        //getting rid of the button that was created on the node if applicable
        removeButtons();
    }

    /// <summary>
    /// Only objects tagged "ITEM" are taken; the drawer skips a name it already shows, but the
    /// inventory list does not.
    /// </summary>
    public void addItem()
    {
        if(gameObject.tag == "ITEM")
        {
            FindObjectOfType<Inventory>().Items.Add(this.thisItemPrefab);
            FindObjectOfType<DrawerScript>().AddItem(this.thisItemPrefab, true);
            if (p != null)
            {
                Destroy(p);
            }
            Destroy(this.gameObject);
        }


    }
    public void cancelDia(){
        dMan.cancelDialogue();

    }

    /// <summary>
    /// With no current interactable nothing changes and the animator keeps its last state. For this
    /// object Emotion sets at most one mood flag, and an unknown Emotion leaves them as they are;
    /// for others, Talking, the moods and Open are cleared.
    /// </summary>
    void Update()
    {
        if (player.interactable != null)
        {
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
