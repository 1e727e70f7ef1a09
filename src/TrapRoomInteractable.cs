/*
 * Attached to each clickable object, it either speaks a fixed monologue or runs a node graph from
 * its Dialogue with choice buttons. The clam fills in target1, target2, dialogueChoices and done,
 * then calls Interact or StartDialogue, and both hand the lines to the TrapRoomManager.
 * continueDialogue reads the node recorded in DialogueID and does one of three things: follows a
 * lone link, runs a rac node action, or fills pooled buttons from ScrollObjectScript whose clicks
 * lead through onButtonClicked to the next node. It also shows a name popup under the mouse and
 * animates NPCs while they are the clam's interactable.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// This is added to anything the player can interact with
[RequireComponent(typeof(RectTransform))]
public class TrapRoomInteractable : MonoBehaviour
{
	public string[] monologue; // The message the player says when clicking this

	public Dialogue d; // Dialogue with AI
	public Vector3 targetPosition; // Where the player will walk/whose direction they'll look at when this object is clicked
	private TrapRoomManager dMan; // A script for showing dialogue on the screen (the big black box), code shouldn't apply to this script but needed
	public int direction;
	public float pitch;

    public bool isPlayer; // To play sounds, dont worry about this

	[HideInInspector] public GameObject target1; // Set by player on click, don't worry about these
	[HideInInspector] public GameObject target2; // Set by player on click, don't worry about these

	public bool animated; // Set to true if gameObject is NPC
	[HideInInspector] public bool dialogueChoices; // Set by player, if true, it'll start a dialogue instead of just reading a string
	[HideInInspector] public Animator anim; // Gets animator

	/// <summary>
	/// Id of the node currently shown; every node lookup uses its decimal string as the key.
	/// </summary>
	[HideInInspector] public int DialogueID;
	/// <summary>
	/// Set when a node with no options is reached, and cleared by the clam whenever it picks this
	/// object.
	/// </summary>
	[HideInInspector] public bool done;

	private TrapRoomClam player;
	public GameObject buttonGameObject;
    public GameObject popupText; // Where the popup text is coming out

    public GameObject thisItemPrefab; // Item prefab asociated with this gameObject
	public GameObject scrollObject; // The entire scroll view
    public GameObject scrollPanel; // Panel showing scroll view
    
    private Inventory inventory; // Global inventory of the game
    /// <summary>
    /// The name popup created on mouse enter; destroyed on exit, by destroyPopup, or when the
    /// object is looted.
    /// </summary>
    private GameObject p; // Temp variable
    public Color textColor = new Color(0f, 0f, 0f, 255f);

    /// <summary>
    /// Flat list of pairs added by onButtonClicked: an option index at each even position, followed
    /// by its node id at the next odd one.
    /// </summary>
    private List<int> blacklist = new List<int>(); // If a button is blacklisted, it will not appear. This stores options that should be blocked

    void Start()
    {
        // The choice panel stays hidden until createButton shows a button.
        if (scrollPanel != null)
            scrollPanel.GetComponent<Image>().enabled = false;

		// anim is only fetched for animated objects, and Update only touches it under the same
		// flag.
		if (animated)
			anim = GetComponent<Animator>();

		player = FindObjectOfType<TrapRoomClam>();
		dMan = FindObjectOfType<TrapRoomManager>();
		inventory = FindObjectOfType<Inventory>();
	}

	void OnMouseEnter()
	{
        if(popupText != null)
        {
            // No popup while choice buttons are up, so hovering behind the choice list shows
            // nothing.
            if (GameObject.FindGameObjectsWithTag("Button").Length == 0)
            {
                Vector3 mouseRayPoint = Input.mousePosition;
                mouseRayPoint.z = 10f;
                // The popup is placed at the mouse's screen position (converted to world and
                // back), parented to the first Canvas found, and labelled with the GameObject's
                // name.
                p = Instantiate(popupText, RectTransformUtility.WorldToScreenPoint(Camera.main, Camera.main.ScreenToWorldPoint(mouseRayPoint)), Quaternion.identity);
                p.transform.SetParent(FindObjectOfType<Canvas>().transform);
                p.GetComponent<Text>().text = "" + name;
            }
        }
    }

    void OnMouseOver()
    {
        if(popupText != null)
        {
            if (GameObject.FindGameObjectsWithTag("Button").Length == 0 && p != null)
            {
                Vector3 mouseRayPoint = Input.mousePosition;
                mouseRayPoint.z = 10f;
                // Keeps the popup following the cursor, raised by 0.1 world units.
                p.transform.position = RectTransformUtility.WorldToScreenPoint(Camera.main, new Vector3(Camera.main.ScreenToWorldPoint(mouseRayPoint).x, Camera.main.ScreenToWorldPoint(mouseRayPoint).y + 0.1f, Camera.main.ScreenToWorldPoint(mouseRayPoint).z));
            }
        }
    }

	void OnMouseExit()
    {
        if(popupText != null)
            Destroy(p);
    }

    public void destroyPopup()
    {
        if(p != null)
        Destroy(p);
    }

	public void SayLine(string line)
	{
		target1 = this.gameObject; // Will always start dialogue with this object
		target2 = this.gameObject; // Will always start dialogue with this object
		done = false;
		dialogueChoices = false;
        FindObjectOfType<SayLine1>().NPCPitch = pitch;
	}

    public void StartDialogue(int DialogID)
    {
        // Starts a dialogue node based on the parameter
        if (d != null)
        {
            
            // The id is stored before Interact so that continueDialogue, run once the text
            // finishes, reads this node's options; with no d the call does nothing.
            DialogueID = DialogID;

            Interact(d.GetNode(DialogueID.ToString()).contents);
            dMan.NPCPitch = pitch;
        }

    }

	public void continueDialogue()
	{
        // This function evaluates what buttons to show after text finished being set by dialogue manager
        if (d != null)
        {
            // Inventory options come first and take pool slots by their own index. One button is
            // made for each inventory item whose name matches itemName, with the option index
            // offset past the normal options.
            if (d.GetNode(DialogueID.ToString()).inventoryOptions.Count > 0)
            {
                // Shows all inventory options that are available to click on first
                for (int i = 0; i < d.GetNode(DialogueID.ToString()).inventoryOptions.Count; i++)
                {

                    for (int j = 0; j < inventory.Items.Count; j++)
                    {
                        if (inventory.Items[j].name == d.GetNode(DialogueID.ToString()).inventoryOptions[i].itemName)
                        {
                            createButton(d.GetNode(DialogueID.ToString()).inventoryOptions[i].link,
                            d.GetNode(DialogueID.ToString()).inventoryOptions[i].inGameName, d.GetNode(DialogueID.ToString()).options.Length + i, i, 0.9f);
                        }
                    }


                }
            }

            // With two or more options, each takes the first inactive pooled button. An option
            // blacklisted for this node still gets a button, only with alpha 0.7 instead of 0.9.
            if (d.GetNode(DialogueID.ToString()).options.Length > 1)
            {
                // This adds available buttons after all inventory options
                for (int i = 0; i < d.GetNode(DialogueID.ToString()).options.Length; i++)
                {
                    if (checkBlacklist(i))
                    {
                        for (int j = 0; j < scrollObject.GetComponent<ScrollObjectScript>().Buttons.Count; j++)
                        {

                            if (scrollObject.GetComponent<ScrollObjectScript>().Buttons[j].activeSelf == false)
                            {
                                createButton(d.GetNode(DialogueID.ToString()).options[i].link,
                                d.GetNode(DialogueID.ToString()).options[i].text[0], i, j, 0.9f);
                                break;
                            }
                        }
                    }
                    else
                    {
                        for (int j = 0; j < scrollObject.GetComponent<ScrollObjectScript>().Buttons.Count; j++)
                        {

                            if (scrollObject.GetComponent<ScrollObjectScript>().Buttons[j].activeSelf == false)
                            {
                                createButton(d.GetNode(DialogueID.ToString()).options[i].link,
                                d.GetNode(DialogueID.ToString()).options[i].text[0], i, j, 0.7f);
                                break;
                            }
                        }
                    }
                }
            }
            else if (d.GetNode(DialogueID.ToString()).options.Length == 1)
            {
                // A lone option whose text is Link is followed without a button. If the linked
                // node has text it is shown; otherwise DialogueID moves to it and continueDialogue
                // runs again on that node, so chains of empty nodes are passed in one call.
                if (d.GetNode(DialogueID.ToString()).options[0].text[0] == "Link")
                {
                    // If there is only one option, and it is a link, the player will automatically continue from there

                    if (d.GetNode(d.GetNode(DialogueID.ToString()).options[0].link).contents.Length > 0)
                    {
                        // This simply evaluates whether or not the first option will have any text or not (if ever it leads to a link or if the description of a choice)
                        Interact(d.GetNode(d.GetNode(DialogueID.ToString()).options[0].link).contents);
                        // The right side reads the link from the still-current node before
                        // DialogueID is overwritten; a link that is not an integer string makes
                        // int.Parse throw.
                        DialogueID = int.Parse(d.GetNode(DialogueID.ToString()).options[0].link);
                        return;
                    }
                    else
                    {
                        // If no text, display the NEXT node in the series
                        DialogueID = int.Parse(d.GetNode(DialogueID.ToString()).options[0].link);
                        skipDialogue();
                        return;
                    }
                }
                else
                {
                    // If the only option is not a link, it is shown as a button
                    for (int i = 0; i < d.GetNode(DialogueID.ToString()).options.Length; i++)
                    {
                        for (int j = 0; j < scrollObject.GetComponent<ScrollObjectScript>().Buttons.Count; j++)
                        {
                            if (scrollObject.GetComponent<ScrollObjectScript>().Buttons[j].activeSelf == false)
                            {
                                createButton(d.GetNode(DialogueID.ToString()).options[i].link,
                                        d.GetNode(DialogueID.ToString()).options[i].text[0], i, j, 0.9f);
                                break;
                            }
                        }
                    }
                }
            }

            // A node with no options marks the conversation as done.
            if (d.GetNode(DialogueID.ToString()).options.Length == 0)
            {
                done = true;
            }

            // Node actions run only when no button was created; a rac action shows its linked node
            // and makes it current, in the same order as the Link case.
            if (GameObject.FindGameObjectsWithTag("Button").Length == 0)
            {
                if (d.GetNode(DialogueID.ToString()).nodeActions.Length > 0)
                {
                    // If there is an action in the dialogue node, it will perform that action here
                    if (d.GetNode(DialogueID.ToString()).nodeActions[0].action == "rac")
                    {
                        // If there is a random action, it will randomly select from given nodes
                        Interact(d.GetNode(d.GetNode(DialogueID.ToString()).nodeActions[0].link).contents);
                        DialogueID = int.Parse(d.GetNode(DialogueID.ToString()).nodeActions[0].link);
                    }


                }
            }
        }
    }

	void skipDialogue()
	{
		// To only show the next line of the next node, no button. Button is usually hidden in inspector
		continueDialogue();
	}

	/// <summary>
	/// Returns false when the pair (option i, current DialogueID) has been recorded, true
	/// otherwise. Even positions hold option indices and odd ones node ids, so each branch checks j
	/// against its neighbour. After removing option 2 at node 15 the list is [2, 15], and
	/// checkBlacklist(2) at node 15 returns false at j = 0.
	/// </summary>
	bool checkBlacklist(int i)
	{
        // All options are seen before they are listed as "always gone"
        // So if this blacklist procedure does not work, there will be a bug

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
	/// Reuses a pooled button rather than making one: buttonID picks the slot and a sets the black
	/// background's alpha. The lambda captures id and i for this button.
	/// </summary>
	void createButton(string id, string t, int i, int buttonID, float a)
	{
		// This is where buttons are created
        if(buttonGameObject != null)
        {
			scrollPanel.GetComponent<Image>().enabled = true;

			// Scrolls to the top so the list starts at its first option.
			scrollPanel.GetComponent<ScrollRect>().normalizedPosition = new Vector2(0, 1);
			GameObject b = scrollObject.GetComponent<ScrollObjectScript>().Buttons[buttonID];
			b.GetComponent<Image>().color = new Color(0f, 0f, 0f, a);
			b.SetActive(true);
			b.GetComponentInChildren<Text>().text = "" + t;
            // Listeners are cleared first so a reused button never also fires an earlier choice.
            b.GetComponent<Button>().onClick.RemoveAllListeners();

			// This is where the player will perform the option that a button will provide
			// Also where options will be blacklisted, depending if 'remove' was a dialogue action
			UnityEngine.Events.UnityAction action = () => onButtonClicked(id, i);
			b.GetComponent<Button>().onClick.AddListener(action);

			// The content height becomes the active count times twice one button's height; three
			// active buttons 40 high give 240.
			int howManyButtons = 0;
			for (int j = 0; j < scrollObject.GetComponent<ScrollObjectScript>().Buttons.Count; j++)
			{
				if (scrollObject.GetComponent<ScrollObjectScript>().Buttons[j].activeSelf == true)
				{
					howManyButtons++;
				}
			}

			// Resizes scroll view to accomdoate new button
			scrollObject.GetComponent<RectTransform>().sizeDelta = new Vector2(scrollObject.GetComponent<RectTransform>().rect.width,
			howManyButtons * (GameObject.FindGameObjectsWithTag("Button")[howManyButtons - 1].GetComponent<RectTransform>().rect.height * 2));
		}
	}

    /// <summary>
    /// An option whose action is remove is recorded as (i, DialogueID) before DialogueID moves, so
    /// the pair names the node the option was offered on. The chosen node's text is then shown, and
    /// all buttons and the panel are hidden.
    /// </summary>
    void onButtonClicked(string id, int i)
	{
        // Performs action for when clicking a button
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
	/// Deactivates every pooled button, which drops them out of the Button tag count the clam uses
	/// to tell whether a choice is pending.
	/// </summary>
	public void removeButtons()
	{
        // Removes all buttons
        if (scrollObject != null)
        {
            List<GameObject> bs = scrollObject.GetComponent<ScrollObjectScript>().Buttons;
            for (int i = 0; i < bs.Count; i++)
            {
                bs[i].SetActive(false);
            }
        }
	}

	/// <summary>
	/// Every new line of text goes through here, and removeButtons runs after it so earlier choices
	/// never stay up beside new text.
	/// </summary>
	public virtual void Interact(string[] dialogue)
	{
        // This takes a string of text and displays it for a dialogue or monologue
        // target1 will control sprites on the sides
		dMan.SetDialogues(dialogue, target1, target2, this);
		removeButtons();
	}

	/// <summary>
	/// Only objects tagged ITEM can be looted: the prefab is added to the inventory list and to the
	/// drawer, then the popup and the object itself are destroyed.
	/// </summary>
	public void addItem()
	{
        // For looting
		if (this.gameObject.tag == "ITEM")
        {
            FindObjectOfType<Inventory>().Items.Add(thisItemPrefab);
            FindObjectOfType<DrawerScript>().AddItem(thisItemPrefab, true);
            if(p != null)
            Destroy(p);
            Destroy(this.gameObject);
        }
		
	}

	public void cancelDia()
	{
        // For cancelling cutscenes, will break story if overused
		dMan.cancelDialogue();
	}

	/// <summary>
	/// While this animated object is the clam's interactable, the manager's NPCTalking and Emotion
	/// drive its animator; Normal clears Angry, Sad and Thinking, and each other mood sets its own
	/// flag and clears the other two. Otherwise Talking, Angry, Sad, Thinking and Open are forced
	/// off every frame.
	/// </summary>
	void Update()
	{
        // This is animation stuff, don't worry about it too much
        // Every dialouge node can control what the NPC is doing before saying what they are saying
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
		else if(animated)
		{
			anim.SetBool("Talking", false);
		}

        if(animated && player.interactable != this)
        {
            anim.SetBool("Angry", false);
            anim.SetBool("Sad", false);
            anim.SetBool("Thinking", false);
        }

        if(animated && player.interactable != this)
        {
            anim.SetBool("Open", false);
        }
	}
}
