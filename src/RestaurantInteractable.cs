/*
 * Attaches dialogue, hover popups and inventory pickup to a scene object that RestaurantClam binds
 * one at a time by setting target1, target2, dialogueChoices and done. Interact passes lines to
 * RestaurantManager.SetDialogues and clears any choice buttons. For objects with a Dialogue tree
 * d, StartDialogue enters a node by numeric ID. continueDialogue turns that node's options and
 * matching inventory options into pooled buttons under scrollObject. Clicking a button plays the
 * linked node and moves DialogueID. Options whose action is "remove" are recorded in blacklist and
 * redrawn dimmer, and a "rac" node action fires when all shown buttons are dim. Update mirrors the
 * manager's talking and emotion state onto the Animator only while this is the player's bound
 * interactable.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RectTransform))]
public class RestaurantInteractable : MonoBehaviour
{

    public string[] monologue;
    public Dialogue d;
    public Vector3 targetPosition;
    private RestaurantManager dMan;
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
    [HideInInspector]
    public int DialogueID;
    [HideInInspector]
    public bool done;
    RestaurantClam player;
    public GameObject buttonGameObject;
    public GameObject popupText;
    public GameObject thisItemPrefab;
    public GameObject scrollObject;
    public GameObject scrollPanel;
    Inventory inventory;
    /// <summary>
    /// The live hover popup instance, or null; destroyed on mouse exit, on pickup and by
    /// destroyPopup.
    /// </summary>
    GameObject p;


    public Color textColor = new Color(0f, 0f, 0f, 255f);

    /// <summary>
    /// Flat list of (option index, DialogueID) pairs: the index sits at even positions and the node
    /// ID at the following odd one.
    /// </summary>
    private List<int> blacklist = new List<int>();

    // Use this for initialization
    void Start()
    {
        if (scrollPanel != null)
        {
            scrollPanel.GetComponent<Image>().enabled = false;
        }
        if (animated)
        {
            anim = GetComponent<Animator>();
        }
        player = FindObjectOfType<RestaurantClam>();
        dMan = FindObjectOfType<RestaurantManager>();
        inventory = FindObjectOfType<Inventory>();
    }

    private void OnMouseEnter()
    {
        // No popup appears while choice buttons are shown, so it cannot cover them.
        if (popupText != null && GameObject.FindGameObjectsWithTag("Button").Length == 0)
        {
            Vector3 mousePos = Input.mousePosition;
            mousePos.z = 10f;
            // The cursor is mapped to world space at depth 10 and back to screen space, then the
            // popup is parented to the first Canvas found and labelled with the object's name.
            p = Instantiate(popupText, RectTransformUtility.WorldToScreenPoint(Camera.main, Camera.main.ScreenToWorldPoint(mousePos)), Quaternion.identity);
            p.transform.SetParent(FindObjectOfType<Canvas>().transform);
            p.GetComponent<Text>().text = "" + name;
        }
    }

    private void OnMouseOver()
    {
        if (popupText != null && GameObject.FindGameObjectsWithTag("Button").Length == 0 && p != null)
        {
            Vector3 mousePos = Input.mousePosition;
            mousePos.z = 10f;
            // Keeps the popup following the cursor, offset 0.1 world units upward.
            p.transform.position = RectTransformUtility.WorldToScreenPoint(Camera.main, new Vector3(Camera.main.ScreenToWorldPoint(mousePos).x, Camera.main.ScreenToWorldPoint(mousePos).y + 0.1f, Camera.main.ScreenToWorldPoint(mousePos).z));
        }
    }

    private void OnMouseExit()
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
            DialogueID = DialogID;
            // Sets DialogueID before Interact, so continueDialogue later reads the node that was
            // just shown.
            Interact(d.GetNode(DialogueID.ToString()).contents);
            dMan.NPCPitch = pitch;

        }
    }
    //After the dialogue is done, continue the dialogue to change the choices and the text.
    public void continueDialogue()
    {
        if (d != null)
        {
            // Each inventory option gets a button for every held item whose name matches. Its
            // click index is options.Length + i, which is past the regular options, so
            // onButtonClicked never blacklists it. It takes button slot i directly.
            if (d.GetNode(DialogueID.ToString()).inventoryOptions.Count > 0)
            {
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
            if (d.GetNode(DialogueID.ToString()).options.Length > 1)
            {
                for (int i = 0; i < d.GetNode(DialogueID.ToString()).options.Length; i++)
                {
                    // checkBlacklist returns true for options not removed yet; these get alpha
                    // 0.9, and removed ones are still shown at 0.7. Each option takes the first
                    // inactive pooled slot.
                    if (checkBlacklist(i))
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
                // A single option labelled "Link" is followed without showing a button. If the
                // linked node has no lines, skipDialogue recurses into continueDialogue on that
                // node, so chains of empty links are walked in one call.
                if (d.GetNode(DialogueID.ToString()).options[0].text[0] == "Link")
                {
                    if (d.GetNode(d.GetNode(DialogueID.ToString()).options[0].link).contents.Length > 0)
                    {
                        Interact(d.GetNode(d.GetNode(DialogueID.ToString()).options[0].link).contents);
                        DialogueID = int.Parse(d.GetNode(DialogueID.ToString()).options[0].link);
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
            // A node with no options ends the conversation; done tells callers that no further
            // choice follows.
            if (d.GetNode(DialogueID.ToString()).options.Length == 0)
            {
                done = true;
            }
            GameObject[] btns = GameObject.FindGameObjectsWithTag("Button");
            int btnCount = 0;
            // Counts the dim (0.7) buttons. On the last one, if every button is dim, the node's
            // first action "rac" plays its linked node automatically. With no buttons the loop
            // body never runs, so "rac" does not fire.
            for (int i = 0; i < btns.Length; i++)
            {
                if (btns[i].GetComponent<Image>().color.a == 0.7f)
                {
                    btnCount++;
                }
                if (i + 1 == btns.Length && btns.Length == btnCount)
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

    void skipDialogue()
    {
        continueDialogue();
    }

    /// <summary>
    /// Example: after "remove" option 2 is clicked in node 5, blacklist is [2, 5], so
    /// checkBlacklist(2) returns false while DialogueID is 5. Both branches test the same pair from
    /// either end.
    /// </summary>
    private bool checkBlacklist(int i)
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

    //Draws a button and assigns the dialogID clicking it.
    private void createButton(string id, string t, int i, int buttonID, float a)
    {
        if (buttonGameObject != null)
        {
            // Shows the panel and scrolls it to the top, because normalizedPosition (0, 1) is the
            // upper edge of a ScrollRect.
            scrollPanel.GetComponent<Image>().enabled = true;
            scrollPanel.GetComponent<ScrollRect>().normalizedPosition = new Vector2(0, 1);
            GameObject btnObj = scrollObject.GetComponent<ScrollObjectScript>().Buttons[buttonID];
            btnObj.GetComponent<Image>().color = new Color(0f, 0f, 0f, a);
            btnObj.SetActive(true);
            btnObj.GetComponentInChildren<Text>().text = "" + t;
            // Pooled slots are reused, so old listeners are removed first; otherwise one click
            // would run handlers from earlier nodes.
            btnObj.GetComponent<Button>().onClick.RemoveAllListeners();
            btnObj.GetComponent<Button>().onClick.AddListener(delegate { onButtonClicked(id, i); });

            int numOfButtons = 0;
            for(int j = 0; j<scrollObject.GetComponent<ScrollObjectScript>().Buttons.Count; j++)
            {
                if (scrollObject.GetComponent<ScrollObjectScript>().Buttons[j].activeSelf)
                {
                    numOfButtons++;
                }
            }
            // The content height is the number of active slots times twice one button's height,
            // with the width kept. For example, 3 active buttons 30 units high give 180.
            scrollObject.GetComponent<RectTransform>().sizeDelta = new Vector2(scrollObject.GetComponent<RectTransform>().rect.width, numOfButtons * (GameObject.FindGameObjectsWithTag("Button")[numOfButtons-1].GetComponent<RectTransform>().rect.height * 2));
        }
    }
    void onButtonClicked(string id, int i)
    {
        // Only regular options can be blacklisted; inventory buttons pass an index at or past
        // options.Length.
        if (d.GetNode(DialogueID.ToString()).options.Length > i)
        {
            if (d.GetNode(DialogueID.ToString()).options[i].action == "remove")
            {
                blacklist.Add(i);
                blacklist.Add(DialogueID);
            }
        }
        Interact(d.GetNode(id).contents);
        // int.Parse throws a FormatException if the link ID is not numeric.
        DialogueID = int.Parse(id);
        removeButtons();
        scrollPanel.GetComponent<Image>().enabled = false;
    }

    /// <summary>
    /// Deactivates every pooled slot; Interact calls it so new lines never appear alongside stale
    /// choices.
    /// </summary>
    public void removeButtons()
    {
        if (scrollObject != null)
        {
            List<GameObject> children = scrollObject.GetComponent<ScrollObjectScript>().Buttons;
            for (int i = 0; i < children.Count; i++)
            {
                children[i].SetActive(false);
            }
        }
    }

    //called when interacting
    public virtual void Interact(string[] dialogue)
    {
        dMan.SetDialogues(dialogue, target1, target2, this);   //Sets destionation, what to say and who to say it to.
        removeButtons();
    }


    //Adds the items into inventory.
    public void addItem()
    {
        // Only ITEM-tagged objects are picked up: the prefab goes to both the Inventory list and
        // the drawer, then the popup and this object are destroyed.
        if (gameObject.tag == "ITEM")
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

    private void Update()
    {
        // While bound, Talking follows the manager, and each known emotion sets at most one of
        // Angry, Sad and Thinking. An unknown emotion string leaves the bools unchanged.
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
        // When this object is not the bound interactable, all emotion flags and Open are cleared,
        // so an NPC left mid-conversation returns to its idle animation.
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
