/*
 * Makes a scene object clickable for a dialogue and inventory puzzle: hovering shows its name in a
 * popup, and dialogue runs through nodes of the Dialogue d, looked up by the string form of
 * DialogueID. Node lines go to the puzzleManager through Interact. continueDialogue turns a node's
 * options into buttons taken from the pool in ScrollObjectScript.Buttons, and a click moves
 * DialogueID to the option's link. Options with action "remove" are recorded in blacklist and
 * later drawn dimmer. Update mirrors the manager's talking state and emotion into the Animator
 * while the puzzleClam's interactable is this object.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

[RequireComponent(typeof(RectTransform))]
public class puzzleInteractable : MonoBehaviour
{
    public string[] monologue;
    public Dialogue d;
    [HideInInspector]
    public int DialogueID;
    public Color textColor = new Color(0, 0, 0, 255);
    public Vector3 targetPosition;

    private puzzleManager dMan;
    public int direction;
    public float pitch;
    public bool isPlayer;

    //Target Game Objects (Third Party Elements to Dialogue)
    [HideInInspector]
    public GameObject target1;
    [HideInInspector]
    public GameObject target2;

    //Animator (for NPCs)
    public bool animated;
    [HideInInspector]
    public bool dialogueChoices;
    [HideInInspector]
    public Animator anim;
    [HideInInspector]
    public bool done; //Has the player finished the dialogue with an opportunity to continue?

    private puzzleClam player;

    public GameObject buttonGameObject;
    public GameObject popupText;
    public GameObject thisItemPrefab;
    public GameObject scrollObject;
    public GameObject scrollPanel;

    //for removal of dialogue options
    List<int> blacklist = new List<int>();

    private Inventory inventory;
    /// <summary>
    /// Popup created by OnMouseEnter; null when none has been made or after destroyPopup.
    /// </summary>
    private GameObject p;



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
        player = FindObjectOfType<puzzleClam>();
        dMan = FindObjectOfType<puzzleManager>();
        inventory = FindObjectOfType<Inventory>();
    }

    void OnMouseEnter()
    {
        // Popups appear only while no active object is tagged Button, so names do not show over
        // open choices.
        if (popupText != null && GameObject.FindGameObjectsWithTag("Button").Length == 0)
        {

            Vector3 w = Input.mousePosition;
            // Gives the screen point a depth of 10 for the world conversion; converting back
            // yields the same screen point, placing the popup at the cursor.
            w.z = 10;
            p = Instantiate(popupText, RectTransformUtility.WorldToScreenPoint(Camera.main, Camera.main.ScreenToWorldPoint(w)), Quaternion.identity);
            p.transform.SetParent(FindObjectOfType<Canvas>().transform);
            p.GetComponent<Text>().text = "" + gameObject.name;

        }
    }

    void OnMouseOver()
    {
        if (popupText != null && GameObject.FindGameObjectsWithTag("Button").Length == 0 && p != null)
        {
            Vector3 v = Input.mousePosition;
            v.z = 10;

            // Keeps the popup following the cursor, lifted 0.1 world units above it.
            p.transform.position = RectTransformUtility.WorldToScreenPoint(Camera.main, new Vector3(Camera.main.ScreenToWorldPoint(v).x, Camera.main.ScreenToWorldPoint(v).y + .1f, Camera.main.ScreenToWorldPoint(v).z));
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

    /// <summary>
    /// Shows the lines of node DialogID and passes this object's pitch to the manager; does nothing
    /// when d is null.
    /// </summary>
    public void StartDialogue(int DialogID)
    {
        if (d != null)
        {

            DialogueID = DialogID;

            Interact(d.GetNode("" + DialogueID).contents);

            dMan.NPCPitch = pitch;
        }
    }

    /// <summary>
    /// Offers what follows the current node: item buttons, option buttons, an automatic jump for a
    /// single Link option, or a node action.
    /// </summary>
    public void continueDialogue()
    {
        if (d != null)
        {

            // Item options use pool slot j directly. One button is made per held item whose name
            // matches itemName. The index passed on is options.Length + j, past the regular
            // options, so clicking one never touches the blacklist.
            if (d.GetNode("" + DialogueID).inventoryOptions.Count > 0)
            {
                for (int j = 0; j < d.GetNode("" + DialogueID).inventoryOptions.Count; j++)
                {
                    for (int i = 0; i < inventory.Items.Count; i++)
                    {
                        if (inventory.Items[i].name == d.GetNode("" + DialogueID).inventoryOptions[j].itemName)
                        {
                            createButton(d.GetNode("" + DialogueID).inventoryOptions[j].link, d.GetNode("" + DialogueID).inventoryOptions[j].inGameName, d.GetNode("" + DialogueID).options.Length + j, j, 0.9f);
                        }
                    }
                }

            }

            // With two or more options, each goes into the first inactive pool button. Options not
            // in blacklist get alpha 0.9 and blacklisted ones 0.7, so removed choices stay visible
            // but dimmer.
            if (d.GetNode("" + DialogueID).options.Length > 1)
            {
                for (int i = 0; i < d.GetNode("" + DialogueID).options.Length; i++)
                {

                    if (checkBlacklist(i))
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
                    else
                    {
                        for (int j = 0; j < scrollObject.GetComponent<ScrollObjectScript>().Buttons.Count; j++)
                        {

                            if (!scrollObject.GetComponent<ScrollObjectScript>().Buttons[j].activeSelf)
                            {
                                createButton(d.GetNode("" + DialogueID).options[i].link, d.GetNode("" + DialogueID).options[i].text[0], i, j, 0.7f);
                                break;
                            }
                        }
                    }
                }
            }
            else if (d.GetNode("" + DialogueID).options.Length == 1) //if there's only one answer
            {
                // A lone option whose text is "Link" is followed without a button. If the target
                // node has lines they are shown; otherwise DialogueID moves there and
                // continueDialogue runs again on it, so chains of empty Link nodes are passed
                // through recursively.
                if (d.GetNode("" + DialogueID).options[0].text[0] == "Link")
                {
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
                } else
                {
                    // A single ordinary option still gets a button.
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

            if (d.GetNode("" + DialogueID).options.Length == 0)
            {
                done = true;
            }

            // Only when no Button-tagged object is active, meaning no choices were created above,
            // a first node action of "rac" shows the linked node's lines and moves DialogueID
            // there.
            if (GameObject.FindGameObjectsWithTag("Button").Length == 0)
            {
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

    private void skipDialogue()
    {
        continueDialogue();
    }

    /// <summary>
    /// blacklist holds flat pairs appended as (option index, node id), so even positions are
    /// indexes and odd ones node ids; both branches test the same pair from either side. Example:
    /// clicking option 2 with action "remove" on node 5 stores [2, 5], after which
    /// checkBlacklist(2) on node 5 returns false. An empty list returns true.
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
    /// Fills pool button buttonID with text t on black at alpha a, and replaces its click listeners
    /// so it reports id and i. buttonGameObject only gates the call; scrollPanel and scrollObject
    /// are used whenever it is set.
    /// </summary>
    void createButton(string id, string t, int i, int buttonID, float a)
    {
        if (buttonGameObject != null)
        {
            scrollPanel.GetComponent<Image>().enabled = true;
            // A normalizedPosition of (0, 1) scrolls the list back to its top.
            scrollPanel.GetComponent<ScrollRect>().normalizedPosition = new Vector2(0, 1);
            GameObject button = scrollObject.GetComponent<ScrollObjectScript>().Buttons[buttonID];
            button.GetComponent<Image>().color = new Color(0, 0, 0, a);
            button.SetActive(true);
            button.GetComponentInChildren<Text>().text = "" + t;
            button.GetComponent<Button>().onClick.RemoveAllListeners();

            UnityEngine.Events.UnityAction action;

            action = () => { onButtonClicked(id, i); };

            button.GetComponent<Button>().onClick.AddListener(action);

            // Resizes the scroll content to twice the button height per active button, taking the
            // height from a Button-tagged object: 3 active buttons 40 units high give 240.
            int numOfButtons = 0;
            for (int j = 0; j < scrollObject.GetComponent<ScrollObjectScript>().Buttons.Count; j++)
            {
                if (scrollObject.GetComponent<ScrollObjectScript>().Buttons[j].activeSelf)
                {
                    numOfButtons++;
                }
            }
            scrollObject.GetComponent<RectTransform>().sizeDelta = new Vector2(scrollObject.GetComponent<RectTransform>().rect.width, numOfButtons * (GameObject.FindGameObjectsWithTag("Button")[numOfButtons - 1].GetComponent<RectTransform>().rect.height * 2));
        }

    }

    void onButtonClicked(string id, int i)
    {

        // The blacklist pair is recorded before DialogueID changes, so it names the node the
        // option was on; item buttons, whose i lies past the options, are skipped.
        if (d.GetNode("" + DialogueID).options.Length > i)
        {
            if (d.GetNode("" + DialogueID).options[i].action == "remove")
            {
                blacklist.Add(i);
                blacklist.Add(DialogueID);
            }
        }

        Interact(d.GetNode(id).contents);
        DialogueID = int.Parse(id);
        removeButtons();
        // Interact has already cleared the buttons; this also hides the panel background.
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

    //Player Interaction
    public virtual void Interact(string[] dialogue)
    {
        // Hands the lines, both targets and this object to the puzzleManager, then clears any
        // choice buttons; subclasses may override it.
        dMan.SetDialogues(dialogue, target1, target2, this);
        removeButtons();
    }

    public void addItem()
    {
        // Only objects tagged ITEM can be picked up: the prefab goes into the Inventory list and
        // the DrawerScript, then the popup and this object are destroyed.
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
        // While the player's interactable is this object, Talking follows the manager, and Emotion
        // sets at most one of Angry, Sad and Thinking; Normal clears all three, and any other
        // value leaves them as they were.
        if (animated && player.interactable == this)
        {
            anim.SetBool("Talking", dMan.NPCTalking);

            //Emotions
            if (dMan.Emotion == "Normal")
            {
                anim.SetBool("Angry", false);
                anim.SetBool("Sad", false);
                anim.SetBool("Thinking", false);
            } else if (dMan.Emotion == "Angry")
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
        // For any other interactable, emotions and Open are cleared every frame. anim is used only
        // when animated, since Start fetches it only then.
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
