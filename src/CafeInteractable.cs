/*
 * Drives a clickable scene object: hovering shows a name label that follows the mouse, and
 * dialogue steps through numbered nodes looked up by DialogueID. StartDialogue passes a node's
 * contents to CafeManager.SetDialogues through Interact. continueDialogue then either follows a
 * single Link option at once or fills pooled scroll buttons with the node's options and with
 * inventory-gated options. Clicking a button records options whose action is "remove" as (option
 * index, node id) pairs, and later passes draw those at alpha 0.7 instead of 0.9. When every shown
 * button is at 0.7, a "rac" node action jumps on. Objects tagged ITEM can also add themselves to
 * the inventory.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

[RequireComponent(typeof(RectTransform))]
public class CafeInteractable : MonoBehaviour
{
    public string[] monologue;
    public Dialogue d;
    public Vector3 targetPosition;
    CafeManager dMan;
    public int direction;
    public float pitch;
    public bool isPlayer, animated;
    [HideInInspector]
    public GameObject target1;
    [HideInInspector]
    public GameObject target2;
    [HideInInspector]
    public bool dialogueChoices;
    [HideInInspector]
    public bool done;
    [HideInInspector]
    public Animator anim;
    /// <summary>
    /// Id of the node currently shown. Lookups convert it to a string and links are read back with
    /// int.Parse, so node ids have to be numeric.
    /// </summary>
    [HideInInspector]
    public int DialogueID;
    CafeClam player;
    public GameObject buttonGameObject, popupText, thisItemPrefab, scrollObject, scrollPanel;
    public Color textColor = new Color(0, 0, 0, 255);
    Inventory inventory;
    /// <summary>
    /// Flat list of pairs written by onButtonClicked: an option index followed by the node id it
    /// was chosen on. For example, choosing option 2 on node 5 appends 2, then 5.
    /// </summary>
    List<int> blacklist = new List<int>();
    /// <summary>
    /// Hover label instance. It is parented to the Canvas rather than this object, so it has to be
    /// destroyed explicitly.
    /// </summary>
    GameObject p;

    // Start is called before the first frame update
    void Start()
    {
        // The panel stays hidden until createButton fills a choice.
        if (scrollPanel != null)
        {
            scrollPanel.GetComponent<Image>().enabled = false;
        }

        if (animated)
        {
            anim = GetComponent<Animator>();
        }

        player = FindObjectOfType<CafeClam>();
        dMan = FindObjectOfType<CafeManager>();
        inventory = FindObjectOfType<Inventory>();
    }

    private void OnMouseEnter()
    {
        // Labels are suppressed while any active object is tagged Button, that is while choice
        // buttons are on screen; FindGameObjectsWithTag only returns active objects.
        if (popupText != null && GameObject.FindGameObjectsWithTag("Button").Length == 0)
        {
            Vector3 mouse = Input.mousePosition;
            // Depth 10 gives ScreenToWorldPoint a distance in front of the camera, so the cursor
            // maps to a world point on that plane.
            mouse.z = 10;

            p = Instantiate(popupText, RectTransformUtility.WorldToScreenPoint(Camera.main, Camera.main.ScreenToWorldPoint(mouse)), Quaternion.identity);
            p.transform.SetParent(FindObjectOfType<Canvas>().transform);
            p.GetComponent<Text>().text = "" + gameObject.name;
        }
    }

    private void OnMouseOver()
    {
        if (popupText != null && GameObject.FindGameObjectsWithTag("Button").Length == 0 && p != null)
        {
            Vector3 mouse = Input.mousePosition;
            mouse.z = 10;

            // Clamps the label's world x to the range -6.4 to 19 and lifts it 0.1 above the
            // cursor. For example, a cursor at world x 22 puts the label at x 19.
            if (Camera.main.ScreenToWorldPoint(mouse).x > 19)
            {
                p.transform.position = RectTransformUtility.WorldToScreenPoint(Camera.main, new Vector3(19f, Camera.main.ScreenToWorldPoint(mouse).y + 0.1f, Camera.main.ScreenToWorldPoint(mouse).z));
            }
            else if(Camera.main.ScreenToWorldPoint(mouse).x < -6.4)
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

    /// <summary>
    /// Clears the removed-option record so a new conversation draws every choice at alpha 0.9, then
    /// shows the node's contents; NPCPitch is set after Interact.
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
        if (d != null)
        {
            // An inventory option gets a button only when an item in Inventory.Items has the same
            // name as its itemName. It uses slot ii directly and passes options.Length + ii as the
            // index, so onButtonClicked's range check fails and these choices never enter the
            // blacklist. For example, with 3 options, inventory option 0 reports index 3.
            if (d.GetNode(DialogueID.ToString()).inventoryOptions.Count > 0)
            {
                for (int ii = 0; ii < d.GetNode(DialogueID.ToString()).inventoryOptions.Count; ii++)
                {
                    for (int i = 0; i < inventory.Items.Count; i++)
                    {
                        if (inventory.Items[i].name == d.GetNode(DialogueID.ToString()).inventoryOptions[ii].itemName)
                        {
                            createButton(d.GetNode(DialogueID.ToString()).inventoryOptions[ii].link, d.GetNode(DialogueID.ToString()).inventoryOptions[ii].inGameName, d.GetNode(DialogueID.ToString()).options.Length + ii, ii, 0.9f);
                        }
                    }
                }
            }

            // With several options, each goes into the first inactive pooled button. An option
            // already chosen with action remove on this node is drawn at 0.7 instead of 0.9.
            if (d.GetNode(DialogueID.ToString()).options.Length > 1)
            {
                for (int i = 0; i < d.GetNode(DialogueID.ToString()).options.Length; i++)
                {
                    if (checkBlacklist(i))
                    {
                        for (int ii = 0; ii < scrollObject.GetComponent<ScrollObjectScript>().Buttons.Count; ii++)
                        {
                            if (scrollObject.GetComponent<ScrollObjectScript>().Buttons[ii].activeSelf == false)
                            {
                                createButton(d.GetNode(DialogueID.ToString()).options[i].link, d.GetNode(DialogueID.ToString()).options[i].text[0], i, ii, 0.9f);
                                break;
                            }
                        }
                    }
                    else
                    {
                        for (int ii = 0; ii < scrollObject.GetComponent<ScrollObjectScript>().Buttons.Count; ii++)
                        {
                            if (scrollObject.GetComponent<ScrollObjectScript>().Buttons[ii].activeSelf == false)
                            {
                                createButton(d.GetNode(DialogueID.ToString()).options[i].link, d.GetNode(DialogueID.ToString()).options[i].text[0], i, ii, 0.7f);
                                break;
                            }
                        }
                    }
                }
            }
            else if(d.GetNode(DialogueID.ToString()).options.Length == 1)
            {
                // A single option whose first text is Link is not shown as a button but followed
                // at once.
                if(d.GetNode(DialogueID.ToString()).options[0].text[0] == "Link")
                {
                    // Interact runs before DialogueID changes because both lines read the link
                    // from the current node; swapping them would look the link up on the target
                    // node instead. A target with no contents is skipped by moving DialogueID and
                    // re-entering continueDialogue through skipDialogue.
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
                    // A single option with any other text is shown as one button at alpha 0.9.
                    for (int ii = 0; ii < d.GetNode(DialogueID.ToString()).options.Length; ii ++)
                    {
                        for (int i = 0; i < scrollObject.GetComponent<ScrollObjectScript>().Buttons.Count; i++)
                        {
                            if (scrollObject.GetComponent<ScrollObjectScript>().Buttons[i].activeSelf == false)
                            {
                                createButton(d.GetNode(DialogueID.ToString()).options[ii].link, d.GetNode(DialogueID.ToString()).options[ii].text[0], ii, i, 0.9f);
                                break;
                            }
                        }
                    }
                }
            }

            // A node without options marks the dialogue as done.
            if (d.GetNode(DialogueID.ToString()).options.Length == 0)
            {
                done = true;
            }
            // When the loop reaches the last active button and every one was at alpha 0.7, all
            // shown choices have already been used. A first node action of rac then hides the
            // panel and jumps to its linked node, reading the link before DialogueID moves. With
            // no active buttons the loop body never runs.
            GameObject[] buts = GameObject.FindGameObjectsWithTag("Button");
            int transparentButtons = 0;
            for (int i = 0; i < buts.Length; i ++)
            {
                if (buts[i].GetComponent<Image>().color.a == 0.7f)
                {
                    transparentButtons++;
                }

                if (i+1 == buts.Length && buts.Length == transparentButtons) {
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
    /// Returns false when (i, DialogueID) appears as an adjacent pair in blacklist, with each pair
    /// tested from both of its positions. An empty list returns true at once.
    /// </summary>
    bool checkBlacklist(int i)
    {
        if (blacklist.Count == 0)
        {
            return true;
        }
        else
        {
            for (int ii = 0; ii < blacklist.Count; ii++)
            {
                if (ii%2 != 0)
                {
                    if (blacklist[ii] == DialogueID && blacklist[ii - 1] == i)
                    {
                        return false;
                    }
                }
                else
                {
                    if (blacklist[ii] == i && blacklist[ii + 1] == DialogueID)
                    {
                        return false;
                    }
                }
            }
        }
        return true;
    }

    /// <summary>
    /// buttonID picks a slot in the pooled Buttons list, i is the option index handed to the click
    /// handler, and a is the alpha that marks removed options.
    /// </summary>
    void createButton(string id, string t, int i, int buttonID, float a)
    {
        if (buttonGameObject != null)
        {
            scrollPanel.GetComponent<Image>().enabled = true;
            scrollPanel.GetComponent<ScrollRect>().normalizedPosition = new Vector2(0, 1);
            GameObject thisButton = scrollObject.GetComponent<ScrollObjectScript>().Buttons[buttonID];
            thisButton.GetComponent<Image>().color = new Color(0, 0, 0, a);
            thisButton.SetActive(true);
            thisButton.GetComponentInChildren<Text>().text = "" + t;
            // Listeners are cleared first because pooled buttons are reused and would otherwise
            // also fire a handler from an earlier node.
            thisButton.GetComponent<Button>().onClick.RemoveAllListeners();
            UnityEngine.Events.UnityAction action = () => { onButtonClicked(id, i); };
            thisButton.GetComponent<Button>().onClick.AddListener(action);
            int activeButtonCount = 0;
            for (int ii = 0; ii < scrollObject.GetComponent<ScrollObjectScript>().Buttons.Count; ii ++)
            {
                if(scrollObject.GetComponent<ScrollObjectScript>().Buttons[ii].activeSelf == true)
                {
                    activeButtonCount++;
                }
            }

            // Content height is the active count times twice one tagged button's height. For
            // example, three active buttons 30 high give 180.
            scrollObject.GetComponent<RectTransform>().sizeDelta = new Vector2(scrollObject.GetComponent<RectTransform>().rect.width, activeButtonCount * (GameObject.FindGameObjectsWithTag("Button")[activeButtonCount - 1].GetComponent<RectTransform>().rect.height * 2));
        }
    }

    /// <summary>
    /// The range check keeps inventory choices, whose index is past options.Length, out of the
    /// blacklist. The pair is recorded before DialogueID is replaced, then the target node is
    /// shown; id must parse as an integer or int.Parse throws.
    /// </summary>
    void onButtonClicked(string id, int i)
    {
        if (d.GetNode(DialogueID.ToString()).options.Length > i)
        {
            if (d.GetNode(DialogueID.ToString()).options[i].action == "remove")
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

    /// <summary>
    /// Buttons are deactivated, not destroyed, so createButton can reuse them by index and
    /// continueDialogue can find free slots by activeSelf.
    /// </summary>
    public void removeButtons()
    {
        if (scrollObject != null)
        {
            List<GameObject> _Buttons = scrollObject.GetComponent<ScrollObjectScript>().Buttons; //Take scroll buttons

            for (int i = 0; i < _Buttons.Count; i++) //Go through them and remove
            {
                _Buttons[i].SetActive(false);
            }
        }
    }

    public virtual void Interact(string[] dialogue)
    {
        dMan.SetDialogues(dialogue, target1, target2, this);
        removeButtons();
    }

    /// <summary>
    /// Only objects tagged ITEM are collected, and a prefab already in Inventory.Items is not added
    /// twice. The hover label is destroyed separately because it lives under the Canvas, not under
    /// this object.
    /// </summary>
    public void addItem()
    {
        if (gameObject.tag == "ITEM")
        {
            foreach (GameObject Item in FindObjectOfType<Inventory>().Items)
            {
                if (Item == thisItemPrefab)
                {
                    return;
                }
            }
            FindObjectOfType<Inventory>().Items.Add(thisItemPrefab);
            FindObjectOfType<DrawerScript>().AddItem(thisItemPrefab, true);
            FindObjectOfType<Alert>().Text.text = "" + thisItemPrefab.name + " added to inventory.";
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

    /// <summary>
    /// When SayLine targets this object, copies its talking state and maps Emotion to the Angry,
    /// Sad and Thinking flags with at most one set. Normal clears all three, and any other text
    /// leaves them unchanged.
    /// </summary>
    void sayLineUpdate()
    {
        if(FindObjectOfType<SayLine>().target1 == this.gameObject)
        {
            SayLine s = FindObjectOfType<SayLine>();

            anim.SetBool("Talking", s.NPCTalking);

            if (s.Emotion == "Normal")
            {
                anim.SetBool("Angry", false);
                anim.SetBool("Sad", false);
                anim.SetBool("Thinking", false);

            }
            else if (s.Emotion == "Angry")
            {
                anim.SetBool("Angry", true);
                anim.SetBool("Sad", false);
                anim.SetBool("Thinking", false);
            }
            else if (s.Emotion == "Sad")
            {
                anim.SetBool("Angry", false);
                anim.SetBool("Sad", true);
                anim.SetBool("Thinking", false);
            }
            else if (s.Emotion == "Thinking")
            {
                anim.SetBool("Angry", false);
                anim.SetBool("Sad", false);
                anim.SetBool("Thinking", true);
            }
        }
    }


    // Update is called once per frame
    void Update()
    {

        // anim is fetched in Start only when animated is set, so the same flag guards its use
        // here.
        if (animated)
        {
            anim.SetBool("Talking", dMan.NPCTalking);
        }
    }

}
