/*
 * Runs a clickable dialogue partner on the boss screen: it shows a name popup on hover, sends
 * Dialogue node contents to BossManager, and turns the current node's options into pooled answer
 * buttons. StartDialogue opens a conversation. BossManager types the lines, and after the last one
 * is skipped it calls continueDialogue and then addItem here. Clicking an answer runs
 * onButtonClicked, which sends the linked node's lines back through Interact and moves DialogueID
 * to that node. DialogueID is the shared cursor for every node lookup, so each branch reads a
 * node's links before it overwrites the ID.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
[RequireComponent(typeof(RectTransform))]
public class BossInteractable : MonoBehaviour {
    // Hidden values
    [HideInInspector]
    public GameObject target1;
    [HideInInspector]
    public GameObject target2;
    [HideInInspector]
    public bool dialogueChoices;
    [HideInInspector]
    public Animator anim;
    [HideInInspector]
    public int DialogueID;
    [HideInInspector]
    
    public bool done;

    /// <summary>
    /// Start fetches the Animator only when this is set, and Update touches anim only when it is
    /// set.
    /// </summary>
    public bool animated;
    public string[] monologue;
    public Dialogue d;
    public Vector3 targetPosition;
    BossManager dMan;

    BossScreen player;

    public int direction;
    public float pitch;


    public GameObject buttonGameObject;
    public GameObject popupText;

    public Color NPCTextColor;
    public bool isPlayer;
    public GameObject thisItemPrefab;

    public GameObject scrollObject;
    public GameObject scrollPanel;
    private Inventory inventory;

    /// <summary>
    /// Holds flattened pairs of option index and node ID for "remove" options that were already
    /// clicked. StartDialogue clears it, so the dimming lasts one conversation. Example: picking
    /// option 2 on node 15 appends 2, then 15.
    /// </summary>
    private List<int> blacklist = new List<int>();

    GameObject p;

    void Start ()
    {

        if (scrollPanel != null)
        {
            scrollPanel.GetComponent<Image>().enabled = false;
        }
        
        
        if(animated)
        {
            anim = GetComponent<Animator>();
        }
        
        player = FindObjectOfType<BossScreen>();
        dMan = FindObjectOfType<BossManager>();
        inventory = FindObjectOfType<Inventory>();
    }

    void OnMouseEnter()
    {
        if(popupText != null)
        {
            // No popup is made while any object tagged Button exists.
            if (GameObject.FindGameObjectsWithTag("Button").Length == 0)
            {
                Vector3 mousePos = Input.mousePosition;
                mousePos.z = 10; // select distance in front of camera

                // The mouse position is turned into a world point 10 units ahead and back into
                // screen space, which gives roughly the cursor position. The popup is parented to
                // the first Canvas found.
                p = Instantiate(popupText, RectTransformUtility.WorldToScreenPoint(Camera.main, Camera.main.ScreenToWorldPoint(mousePos)), Quaternion.identity);
                p.transform.SetParent(FindObjectOfType<Canvas>().transform);
                p.GetComponent<Text>().text = "" + gameObject.name;
            }
        }

        
    }

    void OnMouseOver()
    {
        if(popupText != null)
        {
            if (GameObject.FindGameObjectsWithTag("Button").Length == 0)
            {
                if (p != null)
                {
                    Vector3 mousePos = Input.mousePosition;
                    mousePos.z = 10; // select distance in front of camera

                    // Each frame the popup follows the cursor, lifted 0.1 world units above its
                    // world point at depth 10.
                    p.transform.position = RectTransformUtility.WorldToScreenPoint(Camera.main, new Vector3(Camera.main.ScreenToWorldPoint(mousePos).x, Camera.main.ScreenToWorldPoint(mousePos).y + 0.1f, Camera.main.ScreenToWorldPoint(mousePos).z));
                }
            }

        }
       
    }

    void OnMouseExit()
    {
        if(popupText != null)
        {
            Destroy(p);
        }

    }


    /// <summary>
    /// Clears the blacklist and shows node DialogID through Interact. It also hands this partner's
    /// pitch to BossManager. Nothing happens when no Dialogue is assigned.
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

        if(d != null)
        {
            // Inventory answers appear only for items the player holds. Each one gets index
            // options.Length + i, which lies past the regular options, so onButtonClicked never
            // blacklists it. It also takes button slot i directly instead of the first free slot.
            // Example: with 2 options, inventory option 0 gets index 2 in slot 0.
            if (d.GetNode(DialogueID.ToString()).inventoryOptions.Count > 0)
            {
                for(int i = 0; i < d.GetNode(DialogueID.ToString()).inventoryOptions.Count; i++)
                {
                    for(int o = 0; o < inventory.Items.Count; o++)
                    {
                        if(inventory.Items[o].name == d.GetNode(DialogueID.ToString()).inventoryOptions[i].itemName)
                        {
                            createButton(d.GetNode(DialogueID.ToString()).inventoryOptions[i].link, d.GetNode(DialogueID.ToString()).inventoryOptions[i].inGameName, d.GetNode(DialogueID.ToString()).options.Length + i,i, 0.9f);
                        }
                    }
                }
            }

            if (d.GetNode(DialogueID.ToString()).options.Length > 1)
            {
                for (int i = 0; i < d.GetNode(DialogueID.ToString()).options.Length; i++)
                {
                    
                    // Options not yet picked get alpha 0.9, and blacklisted ones the dimmer 0.7.
                    // Both take the first inactive pooled button, and the break keeps one option
                    // from filling several slots.
                    if(checkBlacklist(i))
                    {
                        for (int o = 0; o < scrollObject.GetComponent<ScrollObjectScript>().Buttons.Count; o++)
                        {
                            if (!scrollObject.GetComponent<ScrollObjectScript>().Buttons[o].activeSelf)
                            {
                                createButton(d.GetNode(DialogueID.ToString()).options[i].link, d.GetNode(DialogueID.ToString()).options[i].text[0], i, o, 0.9f);
                                break;
                            }

                        }
                    }
                    else
                    {
                        for(int o =0; o < scrollObject.GetComponent<ScrollObjectScript>().Buttons.Count; o++)
                        {
                            if (!scrollObject.GetComponent<ScrollObjectScript>().Buttons[o].activeSelf)
                            {
                                createButton(d.GetNode(DialogueID.ToString()).options[i].link, d.GetNode(DialogueID.ToString()).options[i].text[0], i,o,0.7f);
                                break;
                            }

                        }
                    }
                    
 
                }
            }
            else if (d.GetNode(DialogueID.ToString()).options.Length == 1)
            {
                // A lone "Link" option is followed without a button. The target's lines are shown,
                // or, if it has none, DialogueID moves there and continueDialogue runs again for
                // that node. Interact reads the link through the old DialogueID, so the ID changes
                // only afterwards. The return skips the checks below.
                if (d.GetNode(DialogueID.ToString()).options[0].text[0] == "Link")
                {
                    if(d.GetNode(d.GetNode(DialogueID.ToString()).options[0].link).contents.Length > 0)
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
                    for (int i = 0; i < d.GetNode(DialogueID.ToString()).options.Length; i++)
                    {
                        for (int o = 0; o < scrollObject.GetComponent<ScrollObjectScript>().Buttons.Count; o++)
                        {
                            if (!scrollObject.GetComponent<ScrollObjectScript>().Buttons[o].activeSelf)
                            {
                                createButton(d.GetNode(DialogueID.ToString()).options[i].link, d.GetNode(DialogueID.ToString()).options[i].text[0], i,o, 0.9f);
                                break;
                            }
                        }
                        
                    }
                }
               
            }

            // A node with no options ends the conversation. A running CubicleScript call is reset
            // first.
            if (d.GetNode(DialogueID.ToString()).options.Length == 0)
            {
                if(FindObjectOfType<CubicleScript>())
                {
                    CubicleScript phone = FindObjectOfType<CubicleScript>();
                    if (phone.inCall)
                    {
                        phone.resetPhone();
                    }
                        
                }
                
                done = true;
            }

            // With no buttons shown, a first node action "rac" shows its linked node's lines and
            // moves DialogueID there.
            if(GameObject.FindGameObjectsWithTag("Button").Length == 0)
            {
                if(d.GetNode(DialogueID.ToString()).nodeActions.Length > 0)
                {
                    if(d.GetNode(DialogueID.ToString()).nodeActions[0].action == "rac")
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
    /// Entries sit in pairs, with the option index at even positions and the node ID right after
    /// it. Both branches therefore test the same pair from either side. Example: with [2, 15] and
    /// DialogueID 15, i = 2 gives false and i = 1 gives true.
    /// </summary>
    bool checkBlacklist(int i)
    {
        //kolla blacklist för att se om svaret matchar en valmöjlighet som har blivit visad förut. Om den har det så ska metoden retunra false.
        if(blacklist.Count == 0)
        {
            return true;
        }
        for(int o = 0; o < blacklist.Count; o++)
        {
            if(o % 2 != 0)
            {
                if(blacklist[o] == DialogueID && blacklist[o-1] == i)
                {
                    return false;
                }
            }
            else
            {
                if (blacklist[o] == i && blacklist[o+1] == DialogueID)
                {
                    return false;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Fills pooled button buttonID with label t and alpha a, and shows the panel scrolled to the
    /// top. The click is bound to onButtonClicked(id, i), where id is the target node and i the
    /// option index. RemoveAllListeners stops an earlier binding of the reused button from firing
    /// as well.
    /// </summary>
    void createButton(string id, string t, int i, int buttonID, float a)
    {
        if(buttonGameObject != null)
        {
            scrollPanel.GetComponent<Image>().enabled = true;
            scrollPanel.GetComponent<ScrollRect>().normalizedPosition = new Vector2(0, 1);

            GameObject newButton = scrollObject.GetComponent<ScrollObjectScript>().Buttons[buttonID];
            newButton.transform.GetComponent<Image>().color = new Color(0.0f, 0.0f, 0.0f, a);
            newButton.SetActive(true);

            //Change text
            newButton.transform.GetComponentInChildren<Text>().text = "" + t;

            //Remove all events currently in the click event
            newButton.GetComponent<Button>().onClick.RemoveAllListeners();
            //Add new event
            UnityEngine.Events.UnityAction action = () => { onButtonClicked(id, i); };
            newButton.GetComponent<Button>().onClick.AddListener(action);

            // The content height is twice the active count times one button height. Example: 3
            // active buttons of height 30 give 180. The height is read from the Button-tagged
            // object at index amountActive - 1.
            int amountActive = 0;

            for(int o = 0; o < scrollObject.GetComponent<ScrollObjectScript>().Buttons.Count; o++)
            {
                if(scrollObject.GetComponent<ScrollObjectScript>().Buttons[o].activeSelf)
                {
                    amountActive++;
                }
            }

            scrollObject.GetComponent<RectTransform>().sizeDelta = new Vector2(scrollObject.GetComponent<RectTransform>().rect.width, amountActive * GameObject.FindGameObjectsWithTag("Button")[amountActive - 1].GetComponent<RectTransform>().rect.height * 2);
        }
    }

    /// <summary>
    /// A "remove" pick is recorded before DialogueID changes, so the pair names the node where the
    /// choice was made. id must parse as an int.
    /// </summary>
    void onButtonClicked(string id,int i)
    {
        if (d.GetNode(DialogueID.ToString()).options.Length > i)
        {
            if(d.GetNode(DialogueID.ToString()).options[i].action == "remove")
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
        if(scrollObject != null)
        {
            List<GameObject> buttons = scrollObject.GetComponent<ScrollObjectScript>().Buttons;

            for (int o = 0; o < buttons.Count; o++)
            {
                buttons[o].SetActive(false);
            }
        }
        
    }

    /// <summary>
    /// BossManager later calls back into continueDialogue and addItem when these lines run out.
    /// </summary>
    public virtual void Interact(string[] dialogue)
    {
        //send information to the dialogue manager
        dMan.SetDialogues(dialogue, target1, target2,this);
        removeButtons();
    }

    /// <summary>
    /// Only objects tagged ITEM act. The prefab goes to Inventory and DrawerScript, then the popup
    /// and this object are destroyed.
    /// </summary>
    public void addItem()
    {
        if (this.gameObject.tag == "ITEM")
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

    void Update()
    {
        // While this object is the BossScreen's interactable, the animator mirrors BossManager's
        // flags. Otherwise Talking and Open are forced off.
        if (animated && player.interactable == this)
        {
            anim.SetBool("Talking", dMan.NPCTalking);
            anim.SetBool("Angry", dMan.angry);
        }
        else if (animated)
        {
            anim.SetBool("Talking", false);
        }

        if(animated && player.interactable != this)
        {
            anim.SetBool("Open", false);
        }
    }
}
