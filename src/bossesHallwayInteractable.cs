/*
 * Holds the dialogue data for one clickable hallway object and plays it through
 * bossesHallwayManager. Interact hands lines and the two speaker objects to the manager and clears
 * any choice buttons. StartDialogue enters node 0 of the Dialogue graph. continueDialogue then
 * builds buttons from the current node's options and inventory-gated options, follows a lone
 * "Link" option or a "rac" node action automatically, or marks done when the node has no options.
 * A button click records "remove" options in a blacklist, speaks the linked node and destroys all
 * buttons. Hovering shows a name popup, and addItem puts the object's item into the inventory
 * once.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Events;

[RequireComponent(typeof(RectTransform))]
public class bossesHallwayInteractable : MonoBehaviour
{
    /// <summary>
    /// Lines passed to Interact for objects without branching dialogue.
    /// </summary>
    public string[] monologue;

    public Dialogue d;

    /// <summary>
    /// Copied into the player's Destination, of which only x is used.
    /// </summary>
    public Vector3 targetPosition;

    bossesHallwayManager dMan;

    /// <summary>
    /// Facing given to the player on arrival, where 1 mirrors the sprite.
    /// </summary>
    public int direction;
    public float pitch;
    public bool isPlayer;

    [HideInInspector]
    public bool dialogueChoices;

    [HideInInspector]
    public GameObject target1;

    [HideInInspector]
    public GameObject target2;

    public bool animated;

    [HideInInspector]
    public Animator anim;

    /// <summary>
    /// Current node id, looked up in the Dialogue by its string form, for example 3 becomes "3".
    /// </summary>
    [HideInInspector]
    public int DialogueID;

    /// <summary>
    /// Flat list of pairs appended as option index then node id, so even positions hold options and
    /// odd positions hold node ids.
    /// </summary>
    List<int> blacklist = new List<int>();

    [HideInInspector]
    public bool done;

    bossesHallway player;

    public GameObject buttonGameObject;

    public GameObject popupText;

    /// <summary>
    /// Counts the buttons made since the last continueDialogue reset and stacks them 60 units
    /// apart.
    /// </summary>
    int buttonID;

    /// <summary>
    /// Popup instance created on hover and destroyed on exit or when the object is removed.
    /// </summary>
    GameObject p;

    public GameObject thisItemPrefab;

    Inventory inventory;

    public GameObject scrollObject;
    public GameObject scrollPanel;

    /// <summary>
    /// Whether addItem removes this object from the scene after picking it up.
    /// </summary>
    public bool destroy;

    void Start()
    {
        // The choice panel stays hidden until createButton shows it.
        if(scrollPanel!=null)
        {
            scrollPanel.GetComponent<Image>().enabled = false;
        }

        if(animated)
        {
            // anim is only fetched when animated is set, and Update only touches it under the same
            // flag.
            anim = GetComponent<Animator>();
        }

        player = FindObjectOfType<bossesHallway>();
        dMan = FindObjectOfType<bossesHallwayManager>();
        inventory = FindObjectOfType<Inventory>(); 
    }

    void OnMouseEnter()
    {
        if (popupText != null && GameObject.FindGameObjectsWithTag("Button").Length < 1)
        {
            Vector3 rayOrigin = Input.mousePosition;
            rayOrigin.z = 10;

            // The cursor is taken to world space at depth 10 and back to screen space for the
            // popup's position.
            p = Instantiate(popupText, RectTransformUtility.WorldToScreenPoint(Camera.main, Camera.main.ScreenToWorldPoint(rayOrigin)), Quaternion.identity);

            p.transform.SetParent(FindObjectOfType<Canvas>().transform);

            p.GetComponent<Text>().text = "" + transform.gameObject.name;
        }
    }

    void OnMouseOver()
    {
        if (popupText != null && GameObject.FindGameObjectsWithTag("Button").Length < 1 && p != null)
        {
            Vector3 rayOrigin = Input.mousePosition;
            rayOrigin.z = 10;

            // Keeps the popup's x between -6.4 and 30 world units and 0.1 units above the cursor;
            // a cursor at world x 35 puts the popup at x 30.
            if(Camera.main.ScreenToWorldPoint(rayOrigin).x > 30)
            {
                p.transform.position = RectTransformUtility.WorldToScreenPoint(Camera.main, new Vector3(30, Camera.main.ScreenToWorldPoint(rayOrigin).y + 0.1f, Camera.main.ScreenToWorldPoint(rayOrigin).z));
            }
            else if (Camera.main.ScreenToWorldPoint(rayOrigin).x < -6.4)
            {
                p.transform.position = RectTransformUtility.WorldToScreenPoint(Camera.main, new Vector3(-6.4f, Camera.main.ScreenToWorldPoint(rayOrigin).y + 0.1f, Camera.main.ScreenToWorldPoint(rayOrigin).z));
            }
            else
            {
                p.transform.position = RectTransformUtility.WorldToScreenPoint(Camera.main, new Vector3(Camera.main.ScreenToWorldPoint(rayOrigin).x, Camera.main.ScreenToWorldPoint(rayOrigin).y + 0.1f, Camera.main.ScreenToWorldPoint(rayOrigin).z));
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

    public void StartDialogue(int DialogID)
    {
        if (d != null)
        {
            // Each new conversation starts with an empty blacklist, so options removed earlier
            // become available again.
            blacklist = new List<int>();

            DialogueID = DialogID;

            Interact(d.GetNode(DialogueID + "").contents);

            dMan.NPCPitch = pitch;
        }
    }

    public void continueDialogue()
    {
        // Restarts the button layout at the top for this node.
        buttonID = 0;

        if (d != null)
        {
            // One button per inventory entry whose name matches an inventory option. These buttons
            // get index options.Length + i, so with 2 regular options the first inventory button
            // is index 2, which onButtonClicked never blacklists.
            if (d.GetNode(DialogueID + "").inventoryOptions.Count > 0)
            {
                for (int i = 0; i < d.GetNode(DialogueID + "").inventoryOptions.Count; i++)
                {
                    for (int j = 0; j < inventory.Items.Count; j++)
                    {
                        if (inventory.Items[j].name == d.GetNode(DialogueID + "").inventoryOptions[i].itemName)
                        {
                            createButton(d.GetNode(DialogueID + "").inventoryOptions[i].link, d.GetNode(DialogueID + "").inventoryOptions[i].inGameName, d.GetNode(DialogueID + "").options.Length + i);
                        }
                    }
                }
            }

            // With several options, every option not blacklisted for this node gets a button.
            if (d.GetNode(DialogueID + "").options.Length > 1)
            {
                for (int i = 0; i < d.GetNode(DialogueID + "").options.Length; i++)
                {
                    if (checkBlacklist(i))
                    {
                        createButton(d.GetNode(DialogueID + "").options[i].link, d.GetNode(DialogueID + "").options[i].text[0], i);
                    }
                }
            }
            else if (d.GetNode(DialogueID + "").options.Length == 1)
            {
                // A lone "Link" option is followed without a button. If the linked node has text
                // it is spoken; otherwise the id moves on and continueDialogue runs again for the
                // linked node.
                if (d.GetNode(DialogueID + "").options[0].text[0] == "Link")
                {
                    if (d.GetNode(d.GetNode(DialogueID + "").options[0].link).contents.Length > 0)
                    {
                        Interact(d.GetNode(d.GetNode(DialogueID + "").options[0].link).contents);

                        // The link is read before DialogueID changes, so it still comes from the
                        // node that was just finished; it must parse as an int.
                        DialogueID = int.Parse(d.GetNode(DialogueID + "").options[0].link);
                        return;
                    }
                    else
                    {
                        DialogueID = int.Parse(d.GetNode(DialogueID + "").options[0].link);

                        skipDialogue();
                        return;
                    }
                }
                else
                {
                    // A lone option that is not "Link" still gets a button, without a blacklist
                    // check.
                    for (int i = 0; i < d.GetNode(DialogueID + "").options.Length; i++)
                    {
                        createButton(d.GetNode(DialogueID + "").options[i].link, d.GetNode(DialogueID + "").options[i].text[0], i);
                    }
                }
            }



            // A node without options ends the conversation, resets the phone when a CubicleScript
            // is in a call, and sets done.
            if (d.GetNode(DialogueID + "").options.Length == 0)
            {
                if (FindObjectOfType<CubicleScript>())
                {
                    CubicleScript cub = FindObjectOfType<CubicleScript>();

                    if (cub.inCall == true)
                    {
                        cub.resetPhone();
                    }
                }

                done = true;
            }


            // The "rac" action only runs when no choice buttons exist. It speaks the linked node
            // and makes it current.
            if (GameObject.FindGameObjectsWithTag("Button").Length < 1)
            {
                if (d.GetNode(DialogueID + "").nodeActions.Length > 0)
                {
                    if (d.GetNode(DialogueID + "").nodeActions[0].action == "rac")
                    {
                        Interact(d.GetNode(d.GetNode(DialogueID + "").nodeActions[0].link).contents);

                        DialogueID = int.Parse(d.GetNode(DialogueID + "").nodeActions[0].link);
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
    /// Returns false when the pair (i, DialogueID) has been recorded. For blacklist [1, 4], option
    /// 1 is hidden at node 4: at j = 0 it checks blacklist[0] against i and blacklist[1] against
    /// DialogueID, and odd j checks the same pair from the other side. An empty list allows every
    /// option.
    /// </summary>
    bool checkBlacklist(int i)
    {
        if (blacklist.Count == 0)
        {
            return true;
        }
        else
        {
            for (int j = 0; j < blacklist.Count; j++)
            {
                if (j % 2 != 0)
                {
                    if (blacklist[j] == DialogueID && blacklist[j-1] == i)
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
        }

        return true;
    }

    void createButton(string id, string t, int i)
    {
        if (buttonGameObject != null)
        {
            scrollPanel.GetComponent<Image>().enabled = true;

            // Content height is 85 units per regular option of the current node, so 3 options give
            // 255.
            scrollObject.GetComponent<RectTransform>().sizeDelta = new Vector2(scrollObject.GetComponent<RectTransform>().rect.width, d.GetNode(DialogueID + "").options.Length*85);

            // Scrolls the list back to its top.
            scrollPanel.GetComponent<ScrollRect>().normalizedPosition = new Vector2(0,1);

            // Buttons are spawned at y 160, 100, 40 and so on as buttonID grows.
            GameObject scrollButton = Instantiate(buttonGameObject, new Vector3(10, 160 - (buttonID * 60)), Quaternion.identity);

            scrollButton.transform.SetParent(scrollObject.GetComponent<RectTransform>().transform);

            //STEP 2: Set Text:
            scrollButton.GetComponentInChildren<Text>().text = "" + t;

            //STEP 3: Set UnityEvent:
            UnityAction action =
                     () =>
                     {
                         // The lambda captures this call's id and i, so each button keeps its own
                         // link and index.
                         onButtonClicked(id, i);
                     };
            scrollButton.GetComponent<Button>().onClick.AddListener(action);
            
            buttonID++;
        }
    }

    void onButtonClicked(string id, int i)
    {
        // Only regular options can be blacklisted. Index is pushed before node id to keep the pair
        // order that checkBlacklist reads.
        if (d.GetNode(DialogueID + "").options.Length > i)
        {
            if (d.GetNode(DialogueID + "").options[i].action == "remove")
            {
                blacklist.Add(i);
                blacklist.Add(DialogueID);
            }
        }

        // Speaks the target node and then makes it current, so id must parse as an int.
        Interact(d.GetNode(id).contents);
        DialogueID = int.Parse(id);

        GameObject[] buttons = GameObject.FindGameObjectsWithTag("Button");

        for (int j = 0; j < buttons.Length; j++)
        {
            Destroy(buttons[j]);
        }

        scrollPanel.GetComponent<Image>().enabled = false;
    }

    /// <summary>
    /// target1 and target2 must be set before this is called, which the player script does when it
    /// picks this object.
    /// </summary>
    public virtual void Interact(string[] dialogue)
    {
        dMan.SetDialogues(dialogue, target1, target2, this);

        dMan.NPCPitch = pitch;

        GameObject[] buttons = GameObject.FindGameObjectsWithTag("Button");

        for (int j = 0; j < buttons.Length; j++)
        {

            Destroy(buttons[j]);

        }
    }

    public void addItem()
    {
        // Only ITEM-tagged objects are collected, and a prefab already in Items is never added
        // twice.
        if (gameObject.tag == "ITEM")
        {
            for (int i = 0; i < FindObjectOfType<Inventory>().Items.Count; i++)
            {
                if (FindObjectOfType<Inventory>().Items[i] == thisItemPrefab)
                {
                    return;
                }
            }

            FindObjectOfType<Inventory>().Items.Add(thisItemPrefab);

            FindObjectOfType<DrawerScript>().AddItem(thisItemPrefab, true);

            FindObjectOfType<Alert>().Text.text = "" + thisItemPrefab.name + " added to inventory.";

            FindObjectOfType<Alert>().Play();

            if(destroy)
            {
                // The popup is parented to the Canvas rather than this object, so it is destroyed
                // separately.
                if (p != null)
                {
                    Destroy(p);
                }
                Destroy(gameObject);
            }
        }
    }

    public void cancelDia()
    {
        dMan.cancelDialogue();
    }

    void Update()
    {
        // Talking and angry animation follow the manager, except while cutsceneID is 2, 3, 6 or 8.
        if (animated && player.cutsceneID != 2 && player.cutsceneID != 3 && player.cutsceneID != 6 && player.cutsceneID != 8)
        {
            anim.SetBool("Talking", dMan.NPCTalking);

            anim.SetBool("Angry", dMan.angry);
        }


        // Open is reset whenever the player's current interactable is some other object.
        if (animated && player.interactable != this)
        {
            anim.SetBool("Open", false);
        }
    }
}
