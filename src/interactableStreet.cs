/*
 * Makes a scene object hoverable and runs a branching Dialogue through managerStreet. Hovering
 * shows the object's name as a label that follows the cursor. StartDialogue shows a node's lines,
 * and continueDialogue then fills pooled buttons from ScrollObjectScript with the node's options
 * and inventory-gated options, or follows single "Link" options and "rac" actions without buttons.
 * A button click records "remove" options in blacklist, moves DialogueID to the linked node and
 * shows it. addItem moves objects tagged ITEM into Inventory.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections.Generic;

[RequireComponent(typeof(RectTransform))]
public class interactableStreet : MonoBehaviour {

    [HideInInspector]
    public GameObject target1;
    [HideInInspector]
    public GameObject target2;
    public string[] monologue;
    public Dialogue d;
    public Vector3 targetPosition;
    private managerStreet dMan;
    public int direction;

    //music
    public float pitch;

    public bool animated;
    [HideInInspector]
    public bool dialogueChoices;
    [HideInInspector]
    public Animator anim;
    [HideInInspector]
    public int DialogueID;
    [HideInInspector]
    public bool done;
    public bool isPlayer;
    clamStreet player;
    public GameObject buttonGameObject;
    public GameObject popupText;
    public Color textColor = new Color(0, 0, 0, 255);
    public GameObject thisItemPrefab;
    public GameObject scrollObject;
    public GameObject scrollPanel;
    Inventory inventory;
    GameObject p;

    /// <summary>
    /// A flat list of pairs: each even entry is an option index and the next entry is the node it
    /// was chosen at. Entries are always added two at a time, which checkBlacklist's j + 1 lookup
    /// relies on.
    /// </summary>
    List<int> blacklist = new List<int>();

    void Start ()
    {
        if (scrollPanel != null)
            scrollPanel.GetComponent<Image>().enabled = false;
        if(animated)
            anim = GetComponent<Animator>();

        player = FindObjectOfType<clamStreet>();
        dMan = FindObjectOfType<managerStreet>();
        inventory = FindObjectOfType<Inventory>();
    }

    void OnMouseEnter()
    {
        if (popupText != null && GameObject.FindGameObjectsWithTag("Button").Length == 0)
        {
            Vector3 tmp = Input.mousePosition;
            // A z of 10 sets how far from the camera the screen point is placed when converted to
            // world space.
            tmp.z = 10f;
            // No label is made while any object tagged Button is active.
            p = Instantiate(popupText, RectTransformUtility.WorldToScreenPoint(Camera.main, Camera.main.ScreenToWorldPoint(tmp)), Quaternion.identity);
            p.transform.SetParent(FindObjectOfType<Canvas>().transform);
            p.GetComponent<Text>().text = "" + gameObject.name;
        }
    }

    void OnMouseOver()
    {
        if (popupText != null && GameObject.FindGameObjectsWithTag("Button").Length == 0 && p != null)
        {
            Vector3 tmp = Input.mousePosition;
            tmp.z = 10f;
            // Clamps the label's world x to the range -6.4 to 19 and raises it 0.1 units above the
            // cursor; a cursor at world x 21 puts the label at x 19.
            if (Camera.main.ScreenToWorldPoint(tmp).x > 19)
            {
                p.transform.position = RectTransformUtility.WorldToScreenPoint(Camera.main, new Vector3(19, Camera.main.ScreenToWorldPoint(tmp).y + 0.1f, Camera.main.ScreenToWorldPoint(tmp).z));
            }
            else if (Camera.main.ScreenToWorldPoint(tmp).x < -6.4)
            {
                p.transform.position = RectTransformUtility.WorldToScreenPoint(Camera.main, new Vector3(-6.4f, Camera.main.ScreenToWorldPoint(tmp).y + 0.1f, Camera.main.ScreenToWorldPoint(tmp).z));
            }
            else
            {
                p.transform.position = RectTransformUtility.WorldToScreenPoint(Camera.main, new Vector3(Camera.main.ScreenToWorldPoint(tmp).x, Camera.main.ScreenToWorldPoint(tmp).y + 0.1f, Camera.main.ScreenToWorldPoint(tmp).z));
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

    /// <summary>
    /// Clears the blacklist, so options removed in an earlier run are offered again. It then shows
    /// the node's lines and passes this object's pitch to managerStreet.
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
            // Inventory options get a button only when an item in Inventory.Items has the same
            // name. They use pooled slot index and pass options.Length + index as i, so
            // onButtonClicked's bounds check never blacklists them.
            if(d.GetNode(DialogueID.ToString()).inventoryOptions.Count > 0)
            {
                int index = 0;
                while (index < d.GetNode(DialogueID.ToString()).inventoryOptions.Count)
                {
                    for (int j = 0; j < inventory.Items.Count; j++)
                    {
                        if (inventory.Items[j].name == d.GetNode(DialogueID.ToString()).inventoryOptions[index].itemName)
                        {
                            createButton(d.GetNode(DialogueID.ToString()).inventoryOptions[index].link, d.GetNode(DialogueID.ToString()).inventoryOptions[index].inGameName, d.GetNode(DialogueID.ToString()).options.Length + index, index, 0.9f);
                        }
                    }

                    index++;
                }
            }
            
			// With two or more options, each one fills the first inactive pooled button. Options
			// already removed at this node stay listed, drawn at alpha 0.7 instead of 0.9.
			if (d.GetNode(DialogueID.ToString()).options.Length > 1)
			{
                int i = 0;
                while (i < d.GetNode(DialogueID.ToString()).options.Length)
                {
                    if (checkBlacklist(i) == true)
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

                    i++;
                }
			}
			else if(d.GetNode(DialogueID.ToString()).options.Length == 1)
			{
				// A lone option whose first text is "Link" is followed without a button. A target
				// with lines is shown at once; a target without lines becomes current and
				// continueDialogue runs again on it, so chains of empty nodes recurse.
				if(d.GetNode(DialogueID.ToString()).options[0].text[0] == "Link")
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
                    int i = 0;
                    while (i < d.GetNode(DialogueID.ToString()).options.Length)
                    {
                        for (int j = 0; j < scrollObject.GetComponent<ScrollObjectScript>().Buttons.Count; j++)
                        {
                            if (!scrollObject.GetComponent<ScrollObjectScript>().Buttons[j].activeSelf)
                            {
                                createButton(d.GetNode(DialogueID.ToString()).options[i].link, d.GetNode(DialogueID.ToString()).options[i].text[0], i, j, 0.9f);
                                break;
                            }
                        }
                        i++;
                    }
                }
			}

			// A node with no options sets done; clamStreet sets it back to false before each
			// StartDialogue.
			if(d.GetNode(DialogueID.ToString()).options.Length == 0)
			{
				done = true;
			}

            // FindGameObjectsWithTag finds only active objects, so deactivated pooled buttons
            // don't count. When none are active, a first node action of "rac" jumps to its linked
            // node and shows it.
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

    /// <summary>
    /// Returns false when the pair (i, DialogueID) has been recorded. For example, with [2, 5],
    /// option 2 at node 5 gives false and option 2 at node 6 gives true.
    /// </summary>
    private bool checkBlacklist(int i)
    {
        if (blacklist.Count == 0)
            return true;

        for (int j = 0; j < blacklist.Count; j++)
        {
            if (j % 2 != 0)
            {
                if (blacklist[j] == DialogueID && blacklist[j - 1] == i)
                {
                    return false;
                }
            }

            if (j % 2 == 0)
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
    /// Turns on pooled button buttonID, sets label t and background alpha a, and binds a click to
    /// onButtonClicked with id and i captured.
    /// </summary>
    private void createButton(string id, string t, int i, int buttonID, float a)
    {
        if (buttonGameObject != null)
        {
            scrollPanel.GetComponent<Image>().enabled = true;
            // Scrolls the list back to the top, which is a normalized y of 1.
            scrollPanel.GetComponent<ScrollRect>().normalizedPosition = new Vector2(0.0f, 1);
            GameObject button = scrollObject.GetComponent<ScrollObjectScript>().Buttons[buttonID];
            button.GetComponent<Image>().color = new Color(0, 0, 0, a);
            button.SetActive(true);
            button.GetComponentInChildren<Text>().text = "" + t;
            // Buttons are reused across nodes, so without this a click would also fire every
            // earlier option bound to the same button.
            button.GetComponent<Button>().onClick.RemoveAllListeners();
            UnityAction action = delegate
            {
                onButtonClicked(id, i);
            };
            button.GetComponent<Button>().onClick.AddListener(action);

            int numOfButtons = 0;
            for (int j = 0; j < scrollObject.GetComponent<ScrollObjectScript>().Buttons.Count; j++)
            {
                if (scrollObject.GetComponent<ScrollObjectScript>().Buttons[j].activeSelf)
                    numOfButtons++;
            }

            // Sets the content height to the number of active buttons times twice one button's
            // height; three buttons 30 high give 180.
            scrollObject.GetComponent<RectTransform>().sizeDelta = new Vector2(scrollObject.GetComponent<RectTransform>().rect.width, numOfButtons * (GameObject.FindGameObjectsWithTag("Button")[numOfButtons - 1].GetComponent<RectTransform>().rect.height * 2));
        }
    }

    private void onButtonClicked(string id, int i)
    {
        // Only real option indexes can be blacklisted, and only when the option's action is
        // "remove".
        if(d.GetNode(DialogueID.ToString()).options.Length > i)
        {
            if (d.GetNode(DialogueID.ToString()).options[i].action == "remove")
            {
                blacklist.Add(i);
                blacklist.Add(DialogueID);
            }
        }
        // Shows the linked node, makes it current, then hides the buttons and the panel.
        Interact(d.GetNode(id).contents);
        DialogueID = int.Parse(id);
        removeButtons();

        scrollPanel.GetComponent<Image>().enabled = false;
    }

    public void removeButtons()
    {
        if (scrollObject != null)
        {
            // Deactivates the pooled buttons instead of destroying them, so createButton can reuse
            // them.
            List<GameObject> allButtons = scrollObject.GetComponent<ScrollObjectScript>().Buttons;
            for (int i = 0; i < allButtons.Count; i++)
            {
                allButtons[i].SetActive(false);
            }
        }
    }

    /// <summary>
    /// Hands the lines and both speakers to managerStreet and clears any choice buttons. Being
    /// virtual, it can be overridden by a subclass.
    /// </summary>
    public virtual void Interact(string[] dialogue)
    {
        dMan.SetDialogues(dialogue, target1, target2, this);
        removeButtons();
    }

    /// <summary>
    /// Nothing happens unless the object is tagged ITEM and thisItemPrefab is not already in
    /// Inventory.Items. Otherwise the prefab is added to the inventory and the drawer, an alert
    /// names it, and the label and this object are destroyed.
    /// </summary>
    public void addItem()
    {
        if (this.gameObject.tag == "ITEM")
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
    /// When this object is SayLine's target1, the animator's Talking flag follows SayLine. Its
    /// Emotion switches on at most one of Angry, Sad or Thinking, and an unknown emotion leaves all
    /// three unchanged.
    /// </summary>
    void sayLineUpdate()
    {
        if (FindObjectOfType<SayLine>().target1 == this.gameObject)
        {
            SayLine temp = FindObjectOfType<SayLine>();
            anim.SetBool("Talking", temp.NPCTalking);
            if (temp.Emotion == "Normal")
            {
                anim.SetBool("Angry", false);
                anim.SetBool("Sad", false);
                anim.SetBool("Thinking", false);
            }
            else if (temp.Emotion == "Angry")
            {
                anim.SetBool("Angry", true);
                anim.SetBool("Sad", false);
                anim.SetBool("Thinking", false);
            }
            else if (temp.Emotion == "Sad")
            {
                anim.SetBool("Angry", false);
                anim.SetBool("Sad", true);
                anim.SetBool("Thinking", false);
            }
            else if (temp.Emotion == "Thinking")
            {
                anim.SetBool("Angry", false);
                anim.SetBool("Sad", false);
                anim.SetBool("Thinking", true);
            }
        }
    }

    void Update ()
    {
        // anim is fetched in Start only when animated is set, so the same flag guards it here.
        if(animated)
            anim.SetBool("Talking", dMan.NPCTalking);
    }
}
