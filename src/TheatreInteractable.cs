/*
 * Makes a scene object hoverable and talkative for the theatre clam. It shows a name popup that
 * tracks the mouse, forwards lines to the TheatreManager, and walks a Dialogue graph whose node
 * keys are the integer DialogueID as text. continueDialogue reads the current node and either
 * fills pooled option buttons on the scroll object, follows a lone "Link" option or a "rac" node
 * action by itself, or marks the conversation done. A button click records "remove" choices in a
 * blacklist, shows the linked node and hides every button. Update copies the manager's talking
 * state and emotion onto this animator while the clam is engaged with it.
 */
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;


//this can't be on an object without having a recttransform:
//pretty much every object with Interactable will be UI, but it's
//a confusing error when you forget to change an object to UI
[RequireComponent(typeof(RectTransform))]
public class TheatreInteractable : MonoBehaviour
{
    public string[] monologue;

    /// <summary>
    /// TheatreClam swaps this at runtime for the crowd object.
    /// </summary>
    public Dialogue d;

    /// <summary>
    /// Point the clam walks to; only its x matters for movement.
    /// </summary>
    public UnityEngine.Vector3 targetPosition;

    private TheatreManager dMan;


    /// <summary>
    /// Copied onto the clam on arrival: 1 faces right, 0 left.
    /// </summary>
    public int direction;

    /// <summary>
    /// Handed to the manager's NPCPitch when dialogue starts.
    /// </summary>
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
    /// Current node key: turned into a string for GetNode and parsed back from link strings, so
    /// links must hold integer text.
    /// </summary>
    [HideInInspector]
    public int DialogueID;

    /// <summary>
    /// Flat pairs appended as option index then node ID; checkBlacklist reads them two at a time.
    /// </summary>
    private List<int> blacklist = new List<int>();

    /// <summary>
    /// Set by TheatreClam.checkColor for the crowd; not read in this class.
    /// </summary>
    public Color textColor = new Color(0, 0, 0, 255);

    [HideInInspector]
    public bool done;

    private TheatreClam player;

    //scroll button objects
    public GameObject buttonGameObject;

    public GameObject popupText;

    public GameObject thisItemPrefab;

    public GameObject scrollObject;

    public GameObject scrollPanel;

    private Inventory inventory;

    /// <summary>
    /// The live popup, null when none; removed on mouse exit, by destroyPopup, or on pickup.
    /// </summary>
    private GameObject p;

    //initialize things
    private void Start()
    {
        if(scrollPanel != null)
        {
            // The panel background stays hidden until createButton first runs.
            scrollPanel.GetComponent<UnityEngine.UI.Image>().enabled = false;
        }

        if (animated == true)
        {
            anim = GetComponent<Animator>();
        }
        // Update dereferences player, so a TheatreClam must exist in the scene.
        player = FindObjectOfType<TheatreClam>();
        dMan = FindObjectOfType<TheatreManager>();
        inventory = FindObjectOfType<Inventory>();
    }

    //make popup
    void OnMouseEnter()
    {
        // A popup appears only while no option buttons are shown, parented to the first Canvas
        // found and labelled with this object's name.
        if(popupText != null && GameObject.FindGameObjectsWithTag("Button").Length == 0)
        {
            Vector3 mousePos = Input.mousePosition;
            mousePos.z = 10f;
            p = Instantiate(popupText, RectTransformUtility.WorldToScreenPoint(Camera.main, Camera.main.ScreenToWorldPoint(mousePos)), Quaternion.identity);
            p.transform.SetParent(FindObjectOfType<Canvas>().transform);
            p.GetComponent<Text>().text = "" + gameObject.name;
        }
    }

    //popup follow mouse
    void OnMouseOver()
    {
        if(popupText != null && GameObject.FindGameObjectsWithTag("Button").Length == 0 && p != null)
        {
            Vector3 mousePos = Input.mousePosition;
            mousePos.z = 10f;
            // Keeps the popup 0.1 world units above the cursor.
            p.transform.position = RectTransformUtility.WorldToScreenPoint(Camera.main, new Vector3(Camera.main.ScreenToWorldPoint(mousePos).x, 
                Camera.main.ScreenToWorldPoint(mousePos).y + 0.1f, Camera.main.ScreenToWorldPoint(mousePos).z));
        }
    }

    //destroy popup
    void OnMouseExit()
    {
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

    //dialogue methods
    public void StartDialogue(int DialogID)
    {
        if(d != null)
        {
            // Stored before Interact so a later continueDialogue reads this node.
            DialogueID = DialogID;
            Interact(d.GetNode(DialogueID.ToString()).contents);
            dMan.NPCPitch = pitch;
        }
    }

    //finds next options/responses
    public void continueDialogue()
    {
        if (d != null)
        {

            //create inventory buttons

            if (d.GetNode(DialogueID.ToString()).inventoryOptions.Count > 0)
            {
                // Each inventory option whose itemName matches a held item uses slot i and option
                // index options.Length + i, past the real options so it can never be blacklisted.
                // With 2 options, inventory option 0 gets index 2 and slot 0, and the options then
                // take the next free slots.
                for (int i = 0; i < d.GetNode(DialogueID.ToString()).inventoryOptions.Count; i++)
                {
                    for (int x = 0; x < inventory.Items.Count; x++)
                    {
                        if (inventory.Items[x].name == d.GetNode(DialogueID.ToString()).inventoryOptions[i].itemName)
                        {
                            createButton(d.GetNode(DialogueID.ToString()).inventoryOptions[i].link, d.GetNode(DialogueID.ToString()).inventoryOptions[i].inGameName, 
                                d.GetNode(DialogueID.ToString()).options.Length + i, i, .9f);
                        }
                    }
                }
            }
            // With several options, each takes the first inactive pooled slot; blacklisted ones
            // still appear, at alpha 0.7 instead of 0.9. With every slot active the option is not
            // shown.
            if (d.GetNode(DialogueID.ToString()).options.Length > 1)
            {
                for (int i = 0; i < d.GetNode(DialogueID.ToString()).options.Length; i++)
                {
                    if (checkBlacklist(i))
                    {
                        for (int x = 0; x < scrollObject.GetComponent<ScrollObjectScript>().Buttons.Count; x++)
                        {
                            if (scrollObject.GetComponent<ScrollObjectScript>().Buttons[x].activeSelf == false)
                            {
                                createButton(d.GetNode(DialogueID.ToString()).options[i].link, d.GetNode(DialogueID.ToString()).options[i].text[0], i, x, .9f);
                                break;
                            }
                        }
                    }
                    else
                    {
                        for (int x = 0; x < scrollObject.GetComponent<ScrollObjectScript>().Buttons.Count; x++)
                        {
                            if (scrollObject.GetComponent<ScrollObjectScript>().Buttons[x].activeSelf == false)
                            {
                                createButton(d.GetNode(DialogueID.ToString()).options[i].link, d.GetNode(DialogueID.ToString()).options[i].text[0], i, x, .7f);
                                break;
                            }
                        }
                    }
                }
            }
            else if (d.GetNode(DialogueID.ToString()).options.Length == 1)
            {
                // A lone option titled "Link" is followed without a button; if the target node is
                // empty, continueDialogue reruns on it through skipDialogue, so chains of empty
                // nodes are passed through.
                if (d.GetNode(DialogueID.ToString()).options[0].text[0] == "Link")
                {
                    if (d.GetNode(d.GetNode(DialogueID.ToString()).options[0].link).contents.Length > 0)
                    {
                        Interact(d.GetNode(d.GetNode(DialogueID.ToString()).options[0].link).contents);
                        // The link is read from the old node before DialogueID is reassigned.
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
                    for (int i = 0; i < d.GetNode(DialogueID.ToString()).options.Length; i++)
                    {
                        for (int x = 0; x < scrollObject.GetComponent<ScrollObjectScript>().Buttons.Count; x++)
                        {
                            if (scrollObject.GetComponent<ScrollObjectScript>().Buttons[x].activeSelf == false)
                            {
                                createButton(d.GetNode(DialogueID.ToString()).options[i].link, d.GetNode(DialogueID.ToString()).options[i].text[0], i, x, .9f);
                                break;
                            }
                        }
                    }
                }

            }

            // Reads whichever node is current after the jumps above.
            if (d.GetNode(DialogueID.ToString()).options.Length == 0)
            {
                done = true;
            }

            // With no buttons showing, a first node action of "rac" jumps straight to its linked
            // node.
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

    private void skipDialogue()
    {
        continueDialogue();
    }

    private bool checkBlacklist(int i)
    {
        // Returns true when option i at the current node is allowed. Both branches test the same
        // stored pair from either side: with [1, 4], option 1 is blocked at node 4 but allowed at
        // node 5.
        if(blacklist.Count == 0)
        {
            return true;
        }
        for (int x = 0; x < blacklist.Count; x++)
        {
            if (x % 2 != 0)
            {
                if (blacklist[x] == DialogueID && blacklist[x - 1] == i)
                {
                    return false;
                }
            }
            else
            {
                if (blacklist[x] == i && blacklist[x + 1] == DialogueID)
                {
                    return false;
                }
            }
        }
        return true;
    }

    //makes the buttons with options/responses
    private void createButton(string id, string t, int i, int buttonID, float a)
    {
        if (buttonGameObject != null)
        {
            // The button comes from the scroll object's pool at buttonID, not from
            // buttonGameObject.
            scrollPanel.GetComponent<UnityEngine.UI.Image>().enabled = true;
            scrollPanel.GetComponent<ScrollRect>().normalizedPosition = new Vector2(0, 1);

            GameObject b = scrollObject.GetComponent<ScrollObjectScript>().Buttons[buttonID];
            // Alpha a marks the state: 0.9 normal, 0.7 blacklisted.
            b.GetComponent<Image>().color = new Color(0, 0, 0, a);
            b.SetActive(true);
            b.GetComponentInChildren<Text>().text = "" + t;

            // Pooled buttons are reused, so old listeners are removed or one click would also fire
            // earlier choices.
            b.GetComponent<Button>().onClick.RemoveAllListeners();
            UnityEngine.Events.UnityAction act = () => { onButtonClicked(id, i); };
            b.GetComponent<Button>().onClick.AddListener(act);

            // Content height is twice a tagged button's height per active button: 3 buttons of
            // height 30 give 180.
            int numOfButtons = 0;
            for (int x = 0; x < scrollObject.GetComponent<ScrollObjectScript>().Buttons.Count; x++)
            {
                if (scrollObject.GetComponent<ScrollObjectScript>().Buttons[x].activeSelf)
                {
                    numOfButtons++;
                }
            }

            scrollObject.GetComponent<RectTransform>().sizeDelta = new Vector2(scrollObject.GetComponent<RectTransform>().rect.width, 
                numOfButtons * (GameObject.FindGameObjectsWithTag("Button")[numOfButtons - 1].GetComponent<RectTransform>().rect.height * 2));
        }
    }

    //when you click buttons
    private void onButtonClicked(string id, int i)
    {
        // Only real options, index below options.Length, can carry "remove"; inventory options
        // fall outside.
        if(d.GetNode(DialogueID.ToString()).options.Length > i)
        {
            if(d.GetNode(DialogueID.ToString()).options[i].action == "remove")
            {
                // Index first, then node ID, the order checkBlacklist expects.
                blacklist.Add(i);
                blacklist.Add(DialogueID);
            }
        }
        // Shows the linked node, then makes it current.
        Interact(d.GetNode(id).contents);
        DialogueID = int.Parse(id);
        removeButtons();
        scrollPanel.GetComponent<UnityEngine.UI.Image>().enabled = false;
    }

    //clean up scroll view
    public void removeButtons()
    {
        if (scrollObject != null)
        {
            List<GameObject> buttons = scrollObject.GetComponent<ScrollObjectScript>().Buttons;
            for (int i = 0; i < buttons.Count; i++)
            {
                // Deactivated buttons count as free slots for the activeSelf searches.
                buttons[i].SetActive(false);
            }
        }
    }

    //send the dialogue to manager
    public virtual void Interact(string[] dialogue)
    {
        dMan.SetDialogues(dialogue, target1, target2, this);
        // Buttons are cleared on every new batch so stale options never remain.
        removeButtons();
    }

    public void addItem()
    {
        // Only "ITEM" objects are picked up: added to inventory and drawer, popup removed, object
        // destroyed.
        if(gameObject.tag == "ITEM")
        {
            FindObjectOfType<Inventory>().Items.Add(thisItemPrefab);
            FindObjectOfType<DrawerScript>().AddItem(thisItemPrefab, true);
            if (p != null)
            {
                Destroy(p);
            }
            Destroy(gameObject);
        }
    }

    public void cancelDia()
    {
        dMan.cancelDialogue();
    }


    //for changing the animation
    void Update()
    {
        // Animation runs only with animated set, mirroring the manager while the clam's current
        // interactable is this one.
        if (animated == true && player.interactable == this)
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
        else if (animated == true)
        {
            anim.SetBool("Talking", false);
        }

        // For every other case the emotion flags and "Open" are cleared.
        if (animated == true && player.interactable != this)
        {
            anim.SetBool("Angry", false);
            anim.SetBool("Sad", false);
            anim.SetBool("Thinking", false);
        }

        if(animated == true && player.interactable != this)
        {
            anim.SetBool("Open", false);
        }
    }
}
