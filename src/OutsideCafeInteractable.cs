/*
 * Attached to clickable scene objects, it shows a name label on hover, sends lines to
 * OutsideCafeManager and walks a Dialogue node tree. StartDialogue and Interact pass a node's
 * contents to the manager. continueDialogue then fills a pooled set of scroll-list buttons with
 * the current node's options, or follows a single "Link" option automatically. Clicking a button
 * runs onButtonClicked, which shows the target node and makes it current. Options whose action is
 * "remove" are recorded as (option, node) pairs and redrawn fainter on later visits. Update
 * mirrors the manager's talking and emotion state onto this object's animator while the player's
 * interactable is this object.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// Interactable objects require a rect transform
[RequireComponent(typeof(RectTransform))]
public class OutsideCafeInteractable : MonoBehaviour
{
	public Color textColor = new Color(0f, 0f, 0f, 255f);

	//container for the items's dialog
	public string[] monologue;

	//container for dialog tree
	public Dialogue d;

	//where the player will stand if they interact with the item
	public Vector3 targetPosition;

	//reference to the DialogueManager
	private OutsideCafeManager dMan;

	//the direction the player will face when standing at the targetPosition
	public int direction;

	//the pitch at which the dialogue plays
	public float pitch;

	//is this interactable object is the player?
	public bool isPlayer;

	//the first target the dialogue is working with
	[HideInInspector]
	public GameObject target1;

	//the second target the dialogue is working with
	[HideInInspector]
	public GameObject target2;

	//will this handle animations or not
	public bool animated;

	//if sentence has dialogue options
	[HideInInspector]
	public bool dialogueChoices;

	/// <summary>
	/// Fetched in Start only when animated is true; Update touches it only under the same flag.
	/// </summary>
	[HideInInspector]
	public Animator anim;

	/// <summary>
	/// Key of the current node, looked up as DialogueID.ToString(). It is set from links with
	/// int.Parse, so links must be integer strings.
	/// </summary>
	[HideInInspector]
	public int DialogueID;

	/// <summary>
	/// Set by continueDialogue when the current node has no options.
	/// </summary>
	[HideInInspector]
	public bool done;

	private OutsideCafeClam player;

	//button prefab
	public GameObject buttonGameObject;

	public GameObject popupText;

	//this item
	public GameObject thisItemPrefab;

	public GameObject scrollObject;

	public GameObject scrollPanel;

	private Inventory inventory;

	/// <summary>
	/// Flat list of pairs, each an option index followed by a node id, as appended in
	/// onButtonClicked.
	/// </summary>
	private List<int> blacklist = new List<int>();

    /// <summary>
    /// The one tracked hover label. It is created on mouse enter and destroyed on exit, by
    /// destroyPopup or by addItem.
    /// </summary>
    GameObject p;

	private void Start()
	{
		if (scrollPanel != null)
		{
			// Keeps the scroll panel's background hidden until createButton shows it.
			scrollPanel.GetComponent<Image>().enabled = false;
		}
		if (animated)
		{
			anim = GetComponent<Animator>();
		}
		player = FindObjectOfType<OutsideCafeClam>();
		dMan = FindObjectOfType<OutsideCafeManager>();
		inventory = FindObjectOfType<Inventory>();
	}

	private void OnMouseEnter()
	{
		if (popupText != null)
		{
			// No label appears while choice buttons (tag "Button") are on screen.
			if (GameObject.FindGameObjectsWithTag("Button").Length == 0)
			{
				Vector3 mousePoint = Input.mousePosition;
				mousePoint.z = 10.0f; //The distance between the camera and object

				p = Instantiate(popupText, RectTransformUtility.WorldToScreenPoint(Camera.main, Camera.main.ScreenToWorldPoint(mousePoint)), Quaternion.identity);
				p.transform.SetParent(FindObjectOfType<Canvas>().transform);
				p.GetComponent<Text>().text = "" + this.gameObject.name;
			}
		}
	}

	private void OnMouseOver()
	{
		if (popupText != null)
		{
			if (GameObject.FindGameObjectsWithTag("Button").Length == 0)
			{
				if (p != null)
				{
					Vector3 mousePoint = Input.mousePosition;
					mousePoint.z = 10.0f; //The distance between the camera and object

					// Clamps the label's world x to the range -6.4 to 19 and raises it 0.1 above
					// the cursor.
					if (Camera.main.ScreenToWorldPoint(mousePoint).x > 19)
					{
						p.transform.position = RectTransformUtility.WorldToScreenPoint(Camera.main, new Vector3(19f, Camera.main.ScreenToWorldPoint(mousePoint).y + .1f, Camera.main.ScreenToWorldPoint(mousePoint).z));
					}
					else if (Camera.main.ScreenToWorldPoint(mousePoint).x < -6.4)
					{
						p.transform.position = RectTransformUtility.WorldToScreenPoint(Camera.main, new Vector3(-6.4f, Camera.main.ScreenToWorldPoint(mousePoint).y + .1f, Camera.main.ScreenToWorldPoint(mousePoint).z));
					}
					else
					{
						p.transform.position = RectTransformUtility.WorldToScreenPoint(Camera.main, new Vector3(Camera.main.ScreenToWorldPoint(mousePoint).x, Camera.main.ScreenToWorldPoint(mousePoint).y + .1f, Camera.main.ScreenToWorldPoint(mousePoint).z));
					}
				}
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

	public void StartDialogue(int DialogID)
	{
		if (d != null)
		{
			// Resetting the blacklist here brings back options removed during an earlier
			// conversation.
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
			if (d.GetNode(DialogueID.ToString()).inventoryOptions.Count > 0)
			{
				// Each inventory option whose itemName matches an inventory item gets button slot
				// j and index options.Length + j. That index fails the bounds check in
				// onButtonClicked, so these buttons never add to the blacklist.
				for (int j = 0; j < d.GetNode(DialogueID.ToString()).inventoryOptions.Count; j++)
				{
					for (int i = 0; i < inventory.Items.Count; i++)
					{
						if (inventory.Items[i].name == d.GetNode(DialogueID.ToString()).inventoryOptions[j].itemName)
						{
							createButton(d.GetNode(DialogueID.ToString()).inventoryOptions[j].link, d.GetNode(DialogueID.ToString()).inventoryOptions[j].inGameName, d.GetNode(DialogueID.ToString()).options.Length + j, j, .9f);
						}
					}
				}
			}

			// With two or more options, each one takes the first inactive pooled button.
			// Blacklisted options use alpha 0.7 instead of 0.9 but stay clickable: after option 2
			// of node 5 with action "remove", revisiting node 5 draws option 2 fainter.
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
								createButton(d.GetNode(DialogueID.ToString()).options[i].link, d.GetNode(DialogueID.ToString()).options[i].text[0], i, j, .9f);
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
								createButton(d.GetNode(DialogueID.ToString()).options[i].link, d.GetNode(DialogueID.ToString()).options[i].text[0], i, j, .7f);
								break;
							}
						}
					}
				}
			}
			else if (d.GetNode(DialogueID.ToString()).options.Length == 1)
			{
				// A single option labelled "Link" jumps without a button. If the target node has
				// contents they are shown; if it is empty, the node is entered and
				// continueDialogue runs again on it through skipDialogue.
				if (d.GetNode(DialogueID.ToString()).options[0].text[0] == "Link")
				{
					if (d.GetNode(d.GetNode(DialogueID.ToString()).options[0].link).contents.Length > 0)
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
						for (int j = 0; j < scrollObject.GetComponent<ScrollObjectScript>().Buttons.Count; j++)
						{
							if (!scrollObject.GetComponent<ScrollObjectScript>().Buttons[j].activeSelf)
							{
								createButton(d.GetNode(DialogueID.ToString()).options[i].link, d.GetNode(DialogueID.ToString()).options[i].text[0], i, j, .9f);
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
			// With no buttons shown, a first node action of "rac" shows the linked node's contents
			// and makes it current.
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
	/// Returns false when the pair (i, DialogueID) is recorded. Odd slots compare themselves with
	/// the previous slot and even slots with the next one; for [2, 5], slot 0 matches i = 2 at node
	/// 5.
	/// </summary>
	private bool checkBlacklist(int i)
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
	/// id is the target node key, t the label, i the index passed on click, buttonID the pool slot
	/// and a the background alpha. The panel is shown and scrolled to its top.
	/// </summary>
	private void createButton(string id, string t, int i, int buttonID, float a)
	{
		if (buttonGameObject != null)
		{
			scrollPanel.GetComponent<Image>().enabled = true;
			scrollPanel.GetComponent<ScrollRect>().normalizedPosition = new Vector2(0, 1);

			GameObject button = scrollObject.GetComponent<ScrollObjectScript>().Buttons[buttonID];
			button.GetComponent<Image>().color = new Color(0, 0, 0, a);
			button.SetActive(true);

			button.GetComponentInChildren<Text>().text = "" + t;

			//grab the button's script
			Button tempButton = button.GetComponent<Button>();
			// Pooled buttons are reused, so old listeners are removed first, otherwise one click
			// would fire every earlier choice too.
			tempButton.onClick.RemoveAllListeners();

			//and give it an onClick method
			UnityEngine.Events.UnityAction act = () => { onButtonClicked(id, i); };
			tempButton.onClick.AddListener(act);

			// The content height becomes the number of active buttons times twice a tagged
			// button's height; 3 buttons of height 30 give 180.
			int amountOfButtons = 0;
			for (int j = 0; j < scrollObject.GetComponent<ScrollObjectScript>().Buttons.Count; j++)
			{
				if (scrollObject.GetComponent<ScrollObjectScript>().Buttons[j].activeSelf)
				{
					amountOfButtons++;
				}
			}

			scrollObject.GetComponent<RectTransform>().sizeDelta = new Vector2(scrollObject.GetComponent<RectTransform>().rect.width, amountOfButtons * (GameObject.FindGameObjectsWithTag("Button")[amountOfButtons - 1].GetComponent<RectTransform>().rect.height * 2.0f));
		}
	}

	private void onButtonClicked(string id, int i)
	{
		if (d.GetNode(DialogueID.ToString()).options.Length > i)
		{
			// The pair is recorded before DialogueID changes, so it names the node where the
			// choice was made.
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
		// Deactivating the pool marks every slot as free for createButton.
		if (scrollObject != null)
		{
			List<GameObject> list = scrollObject.GetComponent<ScrollObjectScript>().Buttons;
			for (int i = 0; i < list.Count; i++)
			{
				list[i].SetActive(false);
			}
		}
	}

	//this method is called when the item is clicked
	public virtual void Interact(string[] dialogue)
	{
		//create a menu containing the entire dialogue
		dMan.SetDialogues(dialogue, target1, target2, this);
		// Clearing buttons here means any previous choice list disappears whenever a new line set
		// is shown.
		removeButtons();
    }

	/// <summary>
	/// Only objects tagged "ITEM" are picked up: the prefab is added to the inventory and the
	/// drawer, and the label and this object are destroyed.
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
		// Animated objects follow dMan's NPCTalking and Emotion only while they are the player's
		// current interactable; an unrecognised emotion leaves the flags unchanged.
		if (animated)
		{
			if (player.interactable == this)
            {
				anim.SetBool("Talking", dMan.NPCTalking);
				if (dMan.Emotion == "Normal")//Normal/Neutral
				{
					anim.SetBool("Angry", false);
					anim.SetBool("Sad", false);
					anim.SetBool("Thinking", false);
				}
				else if (dMan.Emotion == "Angry")//Angry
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
			// Any other object has its emotion and "Open" flags cleared every frame.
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
