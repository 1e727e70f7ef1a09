/*
 * Drives one clickable character or item through a node-based dialogue. It looks up the current
 * node by its numeric id as a string and sends that node's lines to SherylManager to be shown.
 * When the manager reports the lines are finished, it turns the node's options into buttons from a
 * pre-built pool held by ScrollObjectScript. Clicking a button or following an automatic link sets
 * DialogueID to the linked node and repeats the cycle. Choices with the "remove" action are
 * recorded per node and drawn dimmer afterwards, hovering shows a name popup, and an object tagged
 * ITEM enters the inventory when its lines end.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RectTransform))]
public class SherylInteractable : MonoBehaviour
{

    [SerializeField] public string[] monologue;
    public Dialogue d;
    public Vector3 targetPosition;
    SherylManager dMan;

    public int direction;

    public float pitch;

    public bool isPlayer;

    /// <summary>
    /// target1 and target2 are passed to SherylManager as the other-character and player anchors;
    /// the text is placed at the TextPoint child of whichever one is speaking.
    /// </summary>
    [HideInInspector]
    public GameObject target1;
    [HideInInspector]
    public GameObject target2;

    /// <summary>
    /// Colour the manager gives the text when this character speaks, outside the cutscenes that set
    /// their own colours.
    /// </summary>
    public Color textColor = new Color(0f, 0f, 0f, 255f);

    public bool animated;

    [HideInInspector]
    public bool dialogueChoices;

    [HideInInspector]
    public Animator anim;

    /// <summary>
    /// Current node id; every lookup goes through d.GetNode(DialogueID.ToString()), so it must name
    /// a node that exists in d.
    /// </summary>
    [HideInInspector]
    public int DialogueID;

    /// <summary>
    /// Set once continueDialogue reaches a node with no options.
    /// </summary>
    [HideInInspector]
    public bool done;

    SherylScreen player;

    public GameObject buttonGameObject;
    public GameObject popupText;
    public GameObject thisItemPrefab;

    public GameObject scrollObject;
    public GameObject scrollPanel;

    public bool destroy;

    Inventory inventory;

    int buttonID;


    /// <summary>
    /// Pairs flattened into one list: each even index holds an option index and the following odd
    /// index the node id it was chosen in, so [2, 15] means option 2 of node 15 was taken with the
    /// "remove" action. StartDialogue empties it.
    /// </summary>
    List<int> blacklist = new List<int>();

    /// <summary>
    /// The hover popup instance, or null when none is shown.
    /// </summary>
    GameObject p;

    /// <summary>
    /// The scroll panel's background stays hidden until createButton shows the first choice; any
    /// lookup below that finds nothing in the scene leaves its field null.
    /// </summary>
    private void Start()
    {
        if (scrollPanel != null)
        {
            scrollPanel.GetComponent<Image>().enabled = false;
        }
        if (animated)
        {
            anim = GetComponent<Animator>();
        }

        player = FindObjectOfType<SherylScreen>();
        dMan = FindObjectOfType<SherylManager>();
        inventory = FindObjectOfType<Inventory>();
    }

    private void OnMouseEnter()
    {
        // FindGameObjectsWithTag returns only active objects, so the popup is suppressed while any
        // choice button is on screen.
        if (popupText != null && GameObject.FindGameObjectsWithTag("Button").Length == 0)
        {
            Vector3 mousePos = Input.mousePosition;
            // ScreenToWorldPoint needs a distance from the camera; 10 is the depth used for the
            // round trip back to screen space.
            mousePos.z = 10;

            p = Instantiate(popupText, RectTransformUtility.WorldToScreenPoint(Camera.main, Camera.main.ScreenToWorldPoint(mousePos)), Quaternion.identity);
            p.transform.SetParent(FindObjectOfType<Canvas>().transform);

            p.GetComponent<Text>().text = "" + gameObject.name;
        }
    }

    private void OnMouseOver()
    {
        if (popupText != null && GameObject.FindGameObjectsWithTag("Button").Length == 0 && p != null)
        {
            Vector3 mousePos = Input.mousePosition;
            mousePos.z = 10;
            p.GetComponent<Text>().text = "" + gameObject.name;
            // The popup is lifted 0.1 world units above the cursor before converting back to
            // screen space, so it sits just above the pointer.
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
    /// <summary>
    /// Starts a fresh conversation: clears removed choices, makes DialogID the current node and
    /// shows its contents. Does nothing when no Dialogue is assigned.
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
    /// <summary>
    /// Called by SherylManager after the current node's last line; decides from the node's options
    /// what follows.
    /// </summary>
    public void continueDialogue()
    {
        if (d != null)
        {
            // Each inventory option gets one button per matching item, in slot i and with choice
            // index options.Length + i, so onButtonClicked never blacklists it.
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
            // With several options, each fills the first inactive pool slot; options not removed
            // get alpha 0.9, removed ones are still offered at 0.7.
            if (d.GetNode(DialogueID.ToString()).options.Length > 1)
            {
                for (int i = 0; i < d.GetNode(DialogueID.ToString()).options.Length; i++)
                {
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
                // A single option whose first text is "Link" is followed without a button.
                if (d.GetNode(DialogueID.ToString()).options[0].text[0] == "Link")
                {
                    if (d.GetNode(d.GetNode(DialogueID.ToString()).options[0].link).contents.Length > 0)
                    {

                        // The link is read from the current node, so DialogueID may only change
                        // after this call has used it.
                        Interact(d.GetNode(d.GetNode(DialogueID.ToString()).options[0].link).contents);

                        DialogueID = int.Parse(d.GetNode(DialogueID.ToString()).options[0].link);
                        return;
                    }
                    else
                    {
                        // A linked node without lines is processed again by continueDialogue, so
                        // chains of empty linked nodes are followed until one shows lines, buttons
                        // or ends.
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
            // A node without options ends the conversation and resets an active phone call in
            // CubicleScript.
            if (d.GetNode(DialogueID.ToString()).options.Length == 0)
            {
                if (FindObjectOfType<CubicleScript>())
                {
                    CubicleScript cub = FindObjectOfType<CubicleScript>();
                    if (cub.inCall)
                    {
                        cub.resetPhone();
                    }
                }
                done = true;
            }
            // Runs only when no choice button is active, including after a node with no options; a
            // first node action "rac" jumps straight to its linked node.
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
    /// Returns false when the pair (i, DialogueID) is in blacklist, true otherwise, including when
    /// it is empty. Example: blacklist [2, 15] with DialogueID 15 gives false for i 2 at j 0, true
    /// for i 3.
    /// </summary>
    bool checkBlacklist(int i)
    {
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
    /// Reuses pool slot buttonID instead of instantiating: colours it black at alpha a, labels it t
    /// and replaces its click handler with one calling onButtonClicked(id, i). The parameter hides
    /// the field of the same name.
    /// </summary>
    void createButton(string id, string t, int i, int buttonID, float a)
    {
        if (buttonGameObject != null)
        {
            scrollPanel.GetComponent<Image>().enabled = true;
            // Scrolls the list back to its top-left.
            scrollPanel.GetComponent<ScrollRect>().normalizedPosition = new Vector2(0, 1);
            GameObject spawnButton = scrollObject.GetComponent<ScrollObjectScript>().Buttons[buttonID];
            spawnButton.GetComponent<Image>().color = new Color(0, 0, 0, a);
            spawnButton.SetActive(true);
            spawnButton.GetComponentInChildren<Text>().text = "" + t;
            spawnButton.GetComponent<Button>().onClick.RemoveAllListeners();
            UnityEngine.Events.UnityAction action = () =>
            {
                onButtonClicked(id, i);
            };
            spawnButton.GetComponent<Button>().onClick.AddListener(action);

            int numOfButtons = 0;
            for (int i2 = 0; i2 < scrollObject.GetComponent<ScrollObjectScript>().Buttons.Count; i2++)
            {
                if (scrollObject.GetComponent<ScrollObjectScript>().Buttons[i2].activeSelf)
                {
                    numOfButtons++;
                }
            }
            // Content height becomes active buttons times twice one button's height, width
            // unchanged; three 30-unit buttons give 180.
            scrollObject.GetComponent<RectTransform>().sizeDelta = new Vector2(scrollObject.GetComponent<RectTransform>().rect.width, numOfButtons * (GameObject.FindGameObjectsWithTag("Button")[numOfButtons - 1].GetComponent<RectTransform>().rect.height * 2));
        }
    }

    /// <summary>
    /// Only ordinary options (i below options.Length) can be blacklisted, and the pair is recorded
    /// before DialogueID moves to the target node.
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



    /// <summary>
    /// Hands the lines, both anchors and this object to the manager, which calls back
    /// continueDialogue and addItem when the lines are done. Being virtual, it can be overridden.
    /// </summary>
    public virtual void Interact(string[] dialogue)
    {
        dMan.SetDialogues(dialogue, target1, target2, this);
        dMan.NPCPitch = pitch;
        removeButtons();
    }



    /// <summary>
    /// Called after every finished line array but acts only on objects tagged ITEM; an item already
    /// held is not added twice, otherwise it goes to Inventory and DrawerScript, the alert plays,
    /// and with destroy set the popup and this object are removed.
    /// </summary>
    public void addItem()
    {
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

            FindObjectOfType<Alert>().Play();
            if (destroy)
            {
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

    private void Update()
    {

        // The manager's Talking and Angry flags drive the animator except during cutscenes 2, 3, 6
        // and 8.
        if(animated && (player.cutsceneID != 2 && player.cutsceneID != 3 && player.cutsceneID != 6 && player.cutsceneID != 8))
        {
            anim.SetBool("Talking", dMan.NPCTalking);
            anim.SetBool("Angry", dMan.angry);
        }

        if (animated)
        {
            // Open is cleared whenever the screen's current interactable is another object.
            if (player.interactable != this)
            {
                anim.SetBool("Open", false);
            }
        }
    }
}
