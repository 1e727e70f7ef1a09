/*
 * Lets a scene object show a name label on hover and drive a branching dialogue graph held in `d`.
 * StartDialogue clears removed choices and shows node "0" through Interact, which passes the text
 * to the DialogueManager. continueDialogue then reads the current node in DialogueID and does one
 * of three things: fills pooled buttons from ScrollObjectScript with choices, follows a single
 * "Link" option on its own, or, when no buttons are showing, follows an "rac" node action. A click
 * runs onButtonClicked, which records "remove" choices in blacklist, moves DialogueID to the
 * target node and hides the buttons.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RectTransform))]
public class Interactable : MonoBehaviour
{

    public string[] monologue;//Text for NPC or Object
    public Dialogue d;
    public Vector3 targetPosition;
    /// <summary>
    /// Found in Start; Interact, cancelDia and Update all rely on it being set by then.
    /// </summary>
    DialogueManager dMan;
    public int direction;
    public bool isPlayer;//Is the NPC a note/book or player
    [HideInInspector]
    public GameObject target1;//Object a book/note will switch with
    [HideInInspector]
    public GameObject target2;//2 Objects

    public bool animated;//Is the NPC animated
    [HideInInspector]
    public bool dialogueChoices;

    Animator anim;

    [HideInInspector]
    public int DialogueID;
    public GameObject buttonGameObject;

    public Color textColor = new Color(0f, 0f, 0f, 255);
    public GameObject popupText;
    /// <summary>
    /// The label instance for this object, or null; it is created on mouse enter, moved while
    /// hovering, and destroyed on exit, by destroyPopup or by addItem.
    /// </summary>
    GameObject p;
    public GameObject thisItemPrefab;
    public GameObject scrollObject;
    public GameObject scrollPanel;
    Inventory inventory;

    /// <summary>
    /// A flat list of pairs, each stored as option index then node id, so even positions hold
    /// indexes and odd positions hold node ids.
    /// </summary>
    List<int> blacklist = new List<int>();

    // Start is called before the first frame update
    void Start()
    {
        // The choice panel's background stays hidden until createButton shows a choice.
        if(scrollPanel != null)
        {
            scrollPanel.GetComponent<Image>().enabled = false;
        }
        if (animated)
        {
            // The Animator is only fetched when animated is set, and Update reads it only under
            // the same flag.
            anim = GetComponent<Animator>();
        }

        dMan = FindObjectOfType<DialogueManager>();
        inventory = FindObjectOfType<Inventory>();

    }

    private void OnMouseEnter()
    {
        // While any active object tagged "Button" exists, no hover label is made, so labels don't
        // appear over shown choices.
        if (popupText != null && GameObject.FindGameObjectsWithTag("Button").Length==0)
        {
            Vector3 mousePosition = Input.mousePosition;
            // A depth of 10 gives ScreenToWorldPoint a point in front of the camera; it is then
            // turned back into a screen point for the canvas-parented label.
            mousePosition.z = 10f;
            p = Instantiate(popupText, RectTransformUtility.WorldToScreenPoint(Camera.main, Camera.main.ScreenToWorldPoint(mousePosition)), Quaternion.identity);
            // Parenting to the first Canvas found makes the label render as UI.
            p.transform.SetParent(FindObjectOfType<Canvas>().transform);
            p.GetComponent<Text>().text = "" + gameObject.name;
        }

    }

    private void OnMouseOver()
    {
        // p may be null here when choice buttons were showing at mouse enter and no label was
        // made.
        if (popupText != null && GameObject.FindGameObjectsWithTag("Button").Length == 0 && p!=null)
        {
            Vector3 mousePosition = Input.mousePosition;
            mousePosition.z = 10f;
            // Keeps the label 0.1 world units above the cursor as it moves.
            p.transform.position = RectTransformUtility.WorldToScreenPoint(Camera.main, new Vector3(
                Camera.main.ScreenToWorldPoint(mousePosition).x, 
                Camera.main.ScreenToWorldPoint(mousePosition).y+0.1f,
                Camera.main.ScreenToWorldPoint(mousePosition).z)); 
        }
    }

    public void destroyPopup()
    {
        if(p != null)
        {
            Destroy(p);
        }
    }

    private void OnMouseExit()
    {
        if (popupText != null)
        {
            Destroy(p);
        }
    }

    public void StartDialogue()
    {
        if(d != null)
        {
            // A fresh start clears every earlier "remove" record, so all choices come back at full
            // strength.
            blacklist = new List<int>();
            DialogueID = 0;
            // Node "0" is the entry node of every dialogue.
            Interact(d.GetNode(DialogueID.ToString()).contents);
        }
    }

    public void continueDialogue()
    {
        if(d != null)
        {
            // Each inventory option whose itemName matches a held item gets a button in slot j,
            // labelled with inGameName. Its option index is options.Length + j, for example 2 for
            // the first inventory option of a two-option node, so onButtonClicked's bounds check
            // fails and these buttons are never blacklisted.
            if (d.GetNode(DialogueID.ToString()).inventoryOptions.Count>0)
            {
                for(int j =0; j< d.GetNode(DialogueID.ToString()).inventoryOptions.Count; j++)
                {
                    for(int i = 0; i < inventory.Items.Count; i++)
                    {
                        if(inventory.Items[i].name == d.GetNode(DialogueID.ToString()).inventoryOptions[j].itemName)
                        {
                            createButton(d.GetNode(DialogueID.ToString()).inventoryOptions[j].link, d.GetNode(DialogueID.ToString()).inventoryOptions[j].inGameName, d.GetNode(DialogueID.ToString()).options.Length+j, j , 0.9f);
                        }
                    }
                }
            }

            // With two or more options, each one takes the first inactive pooled button. Options
            // already chosen and removed get alpha 0.7 instead of 0.9, but they stay clickable.
            if (d.GetNode(DialogueID.ToString()).options.Length > 1)
            {
                for (int i = 0; i < d.GetNode(DialogueID.ToString()).options.Length; i++)
                {
                    if (checkBlacklist(i))
                    {
                        for(int j = 0; j < scrollObject.GetComponent<ScrollObjectScript>().Buttons.Count; j++)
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
                // A lone option labelled "Link" is an automatic jump. If the target node has text
                // it is shown; if not, the target node is handled at once through skipDialogue,
                // which can chain across several empty nodes.
                if (d.GetNode(DialogueID.ToString()).options[0].text[0] == "Link")
                {
                    if (d.GetNode(d.GetNode(DialogueID.ToString()).options[0].link).contents.Length > 0)
                    {
                        Interact(d.GetNode(d.GetNode(DialogueID.ToString()).options[0].link).contents);
                        // DialogueID is assigned last because the link is still read from the
                        // current node.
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
                    // A lone option with any other label becomes a single button.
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

            // A node with no options ends the conversation; if a CubicleScript exists and is in a
            // call, its phone is reset.
            if(d.GetNode(DialogueID.ToString()).options.Length==0 && FindObjectOfType<CubicleScript>())
            {
                CubicleScript c = FindObjectOfType<CubicleScript>();
                if (c.inCall)
                {
                    c.resetPhone();
                }
            }

            // Only when no buttons were made does an "rac" first action move straight to its
            // linked node and show that node's text.
            if(GameObject.FindGameObjectsWithTag("Button").Length==0)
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
    /// Returns false when the pair (i, DialogueID) is recorded. For blacklist [2, 5] with
    /// DialogueID 5, checkBlacklist(2) matches at j = 0 and returns false; the odd branch finds the
    /// same pair starting from the node id.
    /// </summary>
    bool checkBlacklist(int i)
    {
        if(blacklist.Count == 0)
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
    /// id is the target node, t the label, i the option index passed to the click handler, buttonID
    /// the pool slot, and a the background alpha.
    /// </summary>
    private void createButton(string id, string t, int i, int buttonID, float a)
    {
        if (buttonGameObject != null)
        {
            scrollPanel.GetComponent<Image>().enabled = true;
            // A normalizedPosition of (0, 1) scrolls the list to the top.
            scrollPanel.GetComponent<ScrollRect>().normalizedPosition = new Vector2(0, 1);

            GameObject b = scrollObject.GetComponent<ScrollObjectScript>().Buttons[buttonID];
            b.GetComponent<Image>().color = new Color(0, 0, 0, a);
            b.SetActive(true);
            b.GetComponentInChildren<Text>().text = "" + t;
            // Clearing the listeners first stops a reused pooled button from also running the
            // handler of an earlier choice.
            b.GetComponent<Button>().onClick.RemoveAllListeners();
            // The lambda captures this button's id and i for onButtonClicked.
            UnityEngine.Events.UnityAction action = () => {
                onButtonClicked(id, i);
                return;
            };
            b.GetComponent<Button>().onClick.AddListener(action);


            // Content height is the active button count times twice the height of a tagged button;
            // 3 active buttons 30 units tall give 180.
            int buttonCounter = 0;
            for (int j = 0;j < scrollObject.GetComponent<ScrollObjectScript>().Buttons.Count; j++)
            {
                if (scrollObject.GetComponent<ScrollObjectScript>().Buttons[j].activeSelf)
                {
                    buttonCounter++;
                }

            }
            scrollObject.GetComponent<RectTransform>().sizeDelta = new Vector2(scrollObject.GetComponent<RectTransform>().rect.width, buttonCounter * (GameObject.FindGameObjectsWithTag("Button")[buttonCounter-1].GetComponent<RectTransform>().rect.height*2) );


        }
    }

    void onButtonClicked(string id, int i)
    {
        // Only real option indexes can be blacklisted. The pair is recorded before DialogueID
        // moves, so it names the node the choice was made on.
        if (d.GetNode(DialogueID.ToString()).options.Length > i)
        {
            if (d.GetNode(DialogueID.ToString()).options[i].action == "remove")
            {
                blacklist.Add(i);
                blacklist.Add(DialogueID);
            }
        }
        // Interact shows the target text and also hides the buttons; DialogueID then moves to the
        // chosen node.
        Interact(d.GetNode(id).contents);
        DialogueID = int.Parse(id);
        removeButtons();
        scrollPanel.GetComponent<Image>().enabled = false;
    }

    public void removeButtons()
    {
        if (scrollObject != null)
        {
            List<GameObject> buttons = scrollObject.GetComponent<ScrollObjectScript>().Buttons;
            for(int i = 0; i < buttons.Count; i++)
            {
                buttons[i].SetActive(false);
            }
        }
    }

    /// <summary>
    /// Virtual so subclasses can change how text is delivered; the text, both swap targets and this
    /// object go to the DialogueManager, and then any choice buttons are hidden.
    /// </summary>
    public virtual void Interact(string[] dialogue)
    {
        dMan.SetDialogues(dialogue, target1, target2, this);
        removeButtons();
    }



    /// <summary>
    /// Only objects tagged "ITEM" are picked up: the prefab joins the inventory list and the
    /// drawer, the label is removed, and the scene object is destroyed.
    /// </summary>
    public void addItem()
    {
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
        if (animated)
        {
            anim.SetBool("Talking", dMan.NPCTalking);//Switches NPC animation bool
        }

    }
}
