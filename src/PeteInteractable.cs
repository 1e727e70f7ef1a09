/*
 * Sits on anything the player can talk to or examine. It holds a dialogue graph d, a monologue and
 * a walk target, and sends lines to the PeteManager through Interact. StartDialogue enters a node
 * by id. continueDialogue then either follows a lone "Link" option automatically, or fills a fixed
 * pool of buttons under scrollObject with the node's options and any inventory options the player
 * qualifies for. Clicking a button records "remove" options in a blacklist, shows the linked node
 * and hides the buttons. The component also shows a name popup while hovered, and its Update
 * copies the manager's talking and emotion state to the animator only while the player's
 * interactable is this object.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RectTransform))]
public class PeteInteractable : MonoBehaviour {

    public string[] monologue;

    public Dialogue d;

    /// <summary>
    /// PeteClam copies this into its destination when the object is chosen.
    /// </summary>
    public Vector3 targetPosition;
    private PeteManager dMan;
    /// <summary>
    /// Facing the player adopts on arriving here.
    /// </summary>
    public int direction;
    /// <summary>
    /// Passed to the manager's NPCPitch each time StartDialogue runs.
    /// </summary>
    public float pitch;

    /// <summary>
    /// target1 and target2 are set by PeteClam and passed unchanged to SetDialogues.
    /// </summary>
    [HideInInspector]
    public GameObject target1;

    [HideInInspector]
    public GameObject target2;

    public bool isPlayer;

    public bool animated;

    /// <summary>
    /// PeteClam reads this on arrival: false speaks the monologue, true starts node 0.
    /// </summary>
    [HideInInspector]
    public bool dialogueChoices;

    /// <summary>
    /// Flat list of (option index, node id) pairs, appended two entries at a time by
    /// onButtonClicked. For example, choosing "remove" option 2 at node 5 appends 2 and then 5.
    /// </summary>
    private List<int> blacklist = new List<int>();

    [HideInInspector]
    public Animator anim;

    /// <summary>
    /// Current node number; graph lookups use its string form as the key.
    /// </summary>
    [HideInInspector]
    public int DialogueID;

    /// <summary>
    /// Set once a node with no options has been shown.
    /// </summary>
    [HideInInspector]
    public bool done;

    private PeteClam player;

    public GameObject buttonGameObject;

    public GameObject popupText;
	public GameObject thisItemPrefab;

	public GameObject scrollObject;
	public GameObject scrollPanel;
	public Color textColor = new Color(0f, 0f, 0f, 255f);

	private Inventory inventory;

	// Use this for initialization
	void Start () {
		// The choice panel stays hidden until createButton shows it.
		if(scrollPanel != null)
		{
			scrollPanel.GetComponent<Image>().enabled = false;
		}

		// anim is fetched only when animated, and Update touches anim only under the same flag.
		if (animated) {
			anim = GetComponent<Animator> ();
		}

        player = FindObjectOfType<PeteClam>();
        dMan = FindObjectOfType<PeteManager>();

        inventory = FindObjectOfType<Inventory> ();
    }

    /// <summary>
    /// The hover popup instance, shared by the mouse handlers, destroyPopup and addItem.
    /// </summary>
    GameObject p;
    void OnMouseEnter()
    {
        if(popupText != null)
        {
            // No popup appears while choice buttons exist; FindGameObjectsWithTag finds only
            // active objects.
            if(GameObject.FindGameObjectsWithTag("Button").Length <= 0)
            {
                Vector3 v3 = Input.mousePosition;
                v3.z = 10.0f;

                // Converts the cursor to world space and back to screen space to place the popup,
                // which is parented to a canvas and labelled with the object's name.
                p = Instantiate(popupText, RectTransformUtility.WorldToScreenPoint(Camera.main, Camera.main.ScreenToWorldPoint(v3)), Quaternion.identity);

                p.transform.SetParent(FindObjectOfType<Canvas>().transform);

                p.GetComponent<Text>().text = "" + name;
            }
        }
    }

    void OnMouseOver()
    {
        if (popupText != null)
        {
            if (GameObject.FindGameObjectsWithTag("Button").Length <= 0)
            {
                if (p != null)
                {
                    Vector3 v3 = Input.mousePosition;
                    v3.z = 10.0f;

                    // Keeps the popup following the cursor, 0.1 world units above it.
                    p.transform.position = RectTransformUtility.WorldToScreenPoint(Camera.main, new Vector3(Camera.main.ScreenToWorldPoint(v3).x, Camera.main.ScreenToWorldPoint(v3).y + 0.1f, Camera.main.ScreenToWorldPoint(v3).z));
                }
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
    /// Does nothing when no graph is assigned.
    /// </summary>
    public void StartDialogue(int DialogID)
    {
        if (d != null)
        {
            DialogueID = DialogID;
            Interact(d.GetNode(DialogueID.ToString()).contents);
            dMan.NPCPitch = pitch;
        }
    }

    public void continueDialogue()
    {

        if (d != null)
        {

            // For each inventory option whose item name matches an inventory item, a button goes
            // into pool slot i. It receives the index options.Length + i, which is past the
            // regular options, so onButtonClicked never blacklists it.
            if (d.GetNode(DialogueID.ToString()).inventoryOptions.Count > 0)
            {
                for (int i = 0; i < d.GetNode(DialogueID.ToString()).inventoryOptions.Count; i++)
                {
                    for(int j = 0; j < inventory.Items.Count; j++)
                    {
                        if(inventory.Items[j].name == d.GetNode(DialogueID.ToString()).inventoryOptions[i].itemName)
                        {
                            createButton(d.GetNode(DialogueID.ToString()).inventoryOptions[i].link, d.GetNode(DialogueID.ToString()).inventoryOptions[i].inGameName, d.GetNode(DialogueID.ToString()).options.Length + i, i, 0.9f);
                        }
                    }          
                }
            }

            // With several options, each one takes the first inactive pool button. Previously
            // chosen "remove" options get alpha 0.7 rather than 0.9. An option gets no button if
            // the pool is full.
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
            else if(d.GetNode(DialogueID.ToString()).options.Length == 1)
            {
				// A lone option labelled "Link" advances without a click. If the linked node has
				// lines, they are shown. If it has none, the node is entered and continueDialogue
				// recurses to lay out that node's options.
				if (d.GetNode(DialogueID.ToString()).options[0].text[0] == "Link")
                {
					if (d.GetNode(d.GetNode(DialogueID.ToString()).options[0].link).contents.Length > 0)
					{
						Interact(d.GetNode(d.GetNode(DialogueID.ToString()).options[0].link).contents);
                        // The link is read from the current node before DialogueID is replaced, so
                        // this must come after the Interact call.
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
					// A lone option with any other label still gets a single button.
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

            // Counts active buttons whose alpha is exactly 0.7, the value createButton sets for
            // used options. If every button is greyed and the node's first action is "rac", the
            // panel is hidden and the linked node plays. With no buttons, nothing happens.
            GameObject[] g = GameObject.FindGameObjectsWithTag("Button");

            int count = 0;
            for (int i = 0; i < g.Length; i++)
            {
                if (g[i].GetComponent<Image>().color.a == 0.7f)
                {
                    count++;
                }

                if (i + 1 == g.Length)
                {
                    if (count == g.Length)
                    {
                        if (d.GetNode(DialogueID.ToString()).nodeActions.Length > 0)
                        {
                            if (d.GetNode(DialogueID.ToString()).nodeActions[0].action == "rac") {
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

	/// <summary>
	/// Re-runs continueDialogue after an empty "Link" node has been entered.
	/// </summary>
	private void skipDialogue()
	{
			continueDialogue ();
	}

    /// <summary>
    /// Returns false only if option i at the current node is recorded. Odd positions hold node ids
    /// (the option precedes them), even positions hold options (the node follows them). Because
    /// entries come in pairs, j ± 1 stays in range. For example, with [2, 5], option 2 at node 5
    /// returns false.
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
    /// Shows the panel and scrolls it to the top, tints and labels the pool button, and replaces
    /// its listeners so one click runs exactly one handler. It then resizes the content to the
    /// active count times twice the height of a tagged button. For example, 3 active buttons of
    /// height 30 give a height of 180.
    /// </summary>
    void createButton(string id, string t, int i, int buttonID, float a)
    {
        if (buttonGameObject != null)
        {
            scrollPanel.GetComponent<Image>().enabled = true;
            scrollPanel.GetComponent<ScrollRect>().normalizedPosition = new Vector2(0, 1);
            GameObject button;
            button = scrollObject.GetComponent<ScrollObjectScript>().Buttons[buttonID];
            button.GetComponent<Image>().color = new Color(0, 0, 0, a);    
            button.SetActive(true);

            button.GetComponentInChildren<Text>().text = "" + t;
            button.GetComponent<Button>().onClick.RemoveAllListeners();
            button.GetComponent<Button>().onClick.AddListener(() => onButtonClicked(id, i));

            int count = 0;
            for(int j = 0; j < scrollObject.GetComponent<ScrollObjectScript>().Buttons.Count; j++ )
            {
                if (scrollObject.GetComponent<ScrollObjectScript>().Buttons[j].activeSelf)
                {
                    count++;
                }
            }

            scrollObject.GetComponent<RectTransform>().sizeDelta = new Vector2(scrollObject.GetComponent<RectTransform>().rect.width, count * (GameObject.FindGameObjectsWithTag("Button")[count - 1].GetComponent<RectTransform>().rect.height * 2));
        }
    }

    void onButtonClicked(string id, int i)
    {

		// The bounds check keeps inventory buttons, whose index is past the options, out of the
		// blacklist.
		if (d.GetNode(DialogueID.ToString()).options.Length > i)
		{
			if (d.GetNode(DialogueID.ToString()).options[i].action == "remove")
			{
				blacklist.Add(i);
				blacklist.Add(DialogueID);
			}
		}

        Interact(d.GetNode(id).contents);
        // The id must parse as an integer, or int.Parse throws.
        DialogueID = int.Parse(id);
        removeButtons();

        scrollPanel.GetComponent<Image>().enabled = false;
    }

	/// <summary>
	/// Deactivates every pool button; continueDialogue fills the next layout from inactive ones.
	/// </summary>
	public void removeButtons()
	{
		if (scrollObject != null) {
			List<GameObject> g = scrollObject.GetComponent<ScrollObjectScript> ().Buttons;
			for (int i = 0; i < g.Count; i++) {
				g [i].SetActive (false);
			}
		}
	}

    /// <summary>
    /// Every new line goes through here, and the buttons are then hidden, so showing any node
    /// clears the old choices.
    /// </summary>
    public virtual void Interact(string[] dialogue)
    {
        dMan.SetDialogues(dialogue, target1, target2, this);

		removeButtons ();
    }

	/// <summary>
	/// Only objects tagged ITEM are collected: the prefab goes into the inventory and drawer, any
	/// popup is removed, and the object is destroyed.
	/// </summary>
	public void addItem()
	{
		if(this.gameObject.tag == "ITEM")
		{
			FindObjectOfType<Inventory> ().Items.Add (thisItemPrefab);
            FindObjectOfType<DrawerScript>().AddItem(thisItemPrefab, true);
            if (p != null)
            {
				Destroy (p);
			}
			Destroy (this.gameObject);
		}
	}

    public void cancelDia()
    {
        dMan.cancelDialogue();
    }

	// Update is called once per frame
	void Update () {

        // While this object is the player's interactable, Talking follows NPCTalking and the
        // manager's Emotion enables at most one of Angry, Sad or Thinking. An unrecognised emotion
        // leaves the flags as they were.
        if (animated)
        {
            if (player.interactable == this)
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
            else
            {
                anim.SetBool("Talking", false);
            }
        }

        if (animated)
        {

            // When this object is not the player's interactable, its emotion and Open flags are
            // cleared.
            if (player.interactable != this)
            {
                anim.SetBool("Angry", false);
                anim.SetBool("Sad", false);
                anim.SetBool("Thinking", false);
            }
        }

        if (animated)
        {
            if (player.interactable != this)
            {

                anim.SetBool("Open", false);
            }
        }
    }
}
