/*
 * Runs one clickable scene object's hover label, branching dialogue, item pickup and talking
 * animations. StartDialogue resets the per-conversation state and shows the first node through
 * Interact, which hands the lines to the NightBuildingManager. continueDialogue then reads the
 * node at DialogueID and either jumps straight to another node or fills pooled buttons from
 * ScrollObjectScript with the choices. A click in onButtonClicked records "remove" options in the
 * blacklist and moves DialogueID to the chosen node. Update reads the manager's NPCTalking and
 * Emotion each frame to drive Animator booleans while the player's current interactable is this
 * object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RectTransform))] // Ensures we are always working on a UI object
public class NightBuildingInteractable : MonoBehaviour {

	public string[] monologue;
	public Dialogue d;
	public Vector3 targetPosition;
	private NightBuildingManager dMan;
	public int direction;
	public float pitch;
	public bool isPlayer;
	[HideInInspector] public GameObject target1;
	[HideInInspector] public GameObject target2;
	public bool animated;
	public GameObject cop;
	public GameObject criminal;
	[HideInInspector] public bool dialogueChoices;
	[HideInInspector] public Animator anim;
	/// <summary>
	/// Key of the current node; keys are numeric strings, so every link is parsed back into this
	/// int.
	/// </summary>
	[HideInInspector] public int DialogueID;
	[HideInInspector] public bool done;
	private NightBuildingClam player;

	public GameObject buttonGameObject;
	public GameObject popupText;
	public GameObject thisItemPrefab; //the prefab of this object that we dynamically add to the inventory.

	public Color textColor = new Color(0, 0, 0, 255);

	public GameObject scrollObject;
	public GameObject scrollPanel;

	private Inventory inventory;
	private GameObject p;

	/// <summary>
	/// Flat list of pairs, option index at even positions and node ID at the following odd
	/// position, filled by onButtonClicked and cleared by StartDialogue.
	/// </summary>
	private List<int> blacklist = new List<int>();

	private void Start() {
		if(scrollPanel != null)
			scrollPanel.GetComponent<Image>().enabled = false;
		if(animated)
			anim = GetComponent<Animator>();
		// These scene lookups run once here, so the player, manager and inventory must already
		// exist when this object starts.
		player = FindObjectOfType<NightBuildingClam>();
		dMan = FindObjectOfType<NightBuildingManager>();
		inventory = FindObjectOfType<Inventory>();
	}


	private void OnMouseEnter() {
	 // No label is made while any object tagged "Button" is active, so hovering shows nothing
	 // while choices are on screen.
	 if (popupText != null && GameObject.FindGameObjectsWithTag("Button").Length == 0) {
	   // Instantiate a label; this is the object that will be displayed.
	   // We will set its properties next.
	   Vector3 mousePos = Input.mousePosition;
	   // A depth of 10 gives ScreenToWorldPoint a plane in front of the camera so the mouse has a
	   // usable world position.
	   mousePos.z = 10f;

	   p = Instantiate(popupText, RectTransformUtility.WorldToScreenPoint(Camera.main, Camera.main.ScreenToWorldPoint(mousePos)), Quaternion.identity);
	   // Set the label's parent to the canvas.
	   p.transform.SetParent(FindObjectOfType<Canvas>().transform);

	   // Set the label's text to the name of this object.
	   p.GetComponent<Text>().text = "" + gameObject.name;
	  }
	}

	private void OnMouseOver() {
	 if (popupText != null && GameObject.FindGameObjectsWithTag("Button").Length == 0 && p != null) {
	  Vector3 mousePos = Input.mousePosition;
	  mousePos.z = 10f;
	  // The label's world x is clamped to the range -6.4 to 6.4 and lifted 0.1 above the cursor;
	  // for example, a cursor at world x 8 puts the label at x 6.4.
	  if(Camera.main.ScreenToWorldPoint(mousePos).x > 6.4) {
	   p.transform.position = RectTransformUtility.WorldToScreenPoint(Camera.main, new Vector3(6.4f, Camera.main.ScreenToWorldPoint(mousePos).y + 0.1f, Camera.main.ScreenToWorldPoint(mousePos).z));
	  }
	  else if(Camera.main.ScreenToWorldPoint(mousePos).x < -6.4) {
	   p.transform.position = RectTransformUtility.WorldToScreenPoint(Camera.main, new Vector3(-6.4f, Camera.main.ScreenToWorldPoint(mousePos).y + 0.1f, Camera.main.ScreenToWorldPoint(mousePos).z));
	  }
	  else {
	   p.transform.position = RectTransformUtility.WorldToScreenPoint(Camera.main, new Vector3(Camera.main.ScreenToWorldPoint(mousePos).x, Camera.main.ScreenToWorldPoint(mousePos).y + 0.1f, Camera.main.ScreenToWorldPoint(mousePos).z));
	  }
	 }
	}

	private void OnMouseExit() { //destroy the popup when the mouse stops being over 
		if(popupText != null)
	 		Destroy(p);
	}

	//for dictionary linked sentences to prevent appearance of multiple options.
	public void destroyPopup() { //destroy the current popup
		if(p != null)
			Destroy(p);
	}

	public void StartDialogue(int DialogID) {
		if(d != null)
		{
			// A fresh blacklist per conversation means options removed in a previous conversation
			// reappear.
			blacklist = new List<int>();

			DialogueID = DialogID;

			Interact(d.GetNode(DialogueID.ToString()).contents);

			dMan.NPCPitch = pitch;
		}
	}

	public void continueDialogue() {
		if(d != null)
		{

			// An inventory choice is shown only if an item with a matching name is held; its index
			// is placed after all regular options, so onButtonClicked never blacklists it.
			if (d.GetNode(DialogueID.ToString()).inventoryOptions.Count > 0) {
				int x = 0;
				while (x < d.GetNode(DialogueID.ToString()).inventoryOptions.Count) {
					for (int i = 0; i < inventory.Items.Count; i++) {
						if (inventory.Items[i].name == d.GetNode(DialogueID.ToString()).inventoryOptions[x].itemName) {
							createButton(d.GetNode(DialogueID.ToString()).inventoryOptions[x].link, d.GetNode(DialogueID.ToString()).inventoryOptions[x].inGameName, d.GetNode(DialogueID.ToString()).options.Length + x, x, 0.9f);
						}
					}
					x++;
				}
			}

			if (d.GetNode (DialogueID.ToString ()).options.Length > 1) {
				for (int i = 0; i < d.GetNode(DialogueID.ToString()).options.Length; i++) {
					// checkBlacklist returns true when the option is not blacklisted; those get
					// alpha 0.9, blacklisted ones stay visible but dimmer at 0.7.
					if (checkBlacklist(i)) {
						// Each choice takes the first inactive pooled button, so choices fill
						// slots in order.
						for (int j = 0; j < scrollObject.GetComponent<ScrollObjectScript> ().Buttons.Count; j++) {
							if (!scrollObject.GetComponent<ScrollObjectScript> ().Buttons [j].activeSelf) {
								createButton (d.GetNode (DialogueID.ToString ()).options [i].link, d.GetNode (DialogueID.ToString ()).options [i].text [0], i, j, 0.9f);
								break;
							}
						}

					} else if (!checkBlacklist(i)){
						for (int j = 0; j < scrollObject.GetComponent<ScrollObjectScript> ().Buttons.Count; j++) {
							if (!scrollObject.GetComponent<ScrollObjectScript> ().Buttons [j].activeSelf) {
								createButton (d.GetNode (DialogueID.ToString ()).options [i].link, d.GetNode (DialogueID.ToString ()).options [i].text [0], i, j, 0.7f);
								break;
							}
						}
					}
				}
			} else if (d.GetNode (DialogueID.ToString ()).options.Length == 1) {
				// A single option whose text is "Link" shows no button and jumps straight to its
				// target node.
				if (d.GetNode (DialogueID.ToString ()).options [0].text [0] == "Link") {
					if (d.GetNode (d.GetNode (DialogueID.ToString ()).options [0].link).contents.Length > 0) {
						Interact (d.GetNode (d.GetNode (DialogueID.ToString ()).options [0].link).contents);
						DialogueID = Int32.Parse (d.GetNode (DialogueID.ToString ()).options [0].link);
						return;
					} else {
						// An empty target node shows nothing, so the method runs again on that
						// node until a node with text or choices is reached.
						DialogueID = Int32.Parse (d.GetNode (DialogueID.ToString ()).options [0].link);
						skipDialogue ();
						return;
					}
				} else {
					for (int i = 0; i < d.GetNode (DialogueID.ToString ()).options.Length; i++) {
						for (int j = 0; j < scrollObject.GetComponent<ScrollObjectScript> ().Buttons.Count; j++) {
							if (!scrollObject.GetComponent<ScrollObjectScript> ().Buttons [j].activeSelf) {
								createButton (d.GetNode (DialogueID.ToString ()).options [i].link, d.GetNode (DialogueID.ToString ()).options [i].text [0], i, j, 0.9f);
								break;
							}
						}
					}
				}

			}

			// A node with no options ends the conversation.
			if(d.GetNode (DialogueID.ToString ()).options.Length == 0) {
				done = true;
			}

			// With no choice buttons active, an "rac" action as the first node action moves on to
			// its linked node on its own.
			if(GameObject.FindGameObjectsWithTag("Button").Length == 0)
			{
				if(d.GetNode(DialogueID.ToString()).nodeActions.Length > 0)
				{
					if(d.GetNode(DialogueID.ToString()).nodeActions[0].action == "rac") {
						Interact(d.GetNode(d.GetNode(DialogueID.ToString()).nodeActions[0].link).contents);
						DialogueID = Int32.Parse(d.GetNode(DialogueID.ToString()).nodeActions[0].link);
					}
				}
			}
		}
	}

	private void skipDialogue() {
		continueDialogue();
	}

	/// <summary>
	/// Returns false only when the pair (i, DialogueID) is stored; for example, with blacklist [2,
	/// 5], option 2 of node 5 is blacklisted, while option 2 of node 6 is not.
	/// </summary>
	private bool checkBlacklist(int i) {
		if (blacklist.Count == 0) {
			return true;
		}
		for (int j = 0; j < blacklist.Count; j++) {
			if (j % 2 != 0) {
				if (blacklist [j] == DialogueID && blacklist [j - 1] == i) {
					return false;
				}
			} else {
				if (blacklist [j] == i && blacklist [j + 1] == DialogueID) {
					return false;
				}
			}
		}
		return true;
	}

	private void createButton(string id, string t, int i, int buttonID, float a) {
		if (buttonGameObject != null) {
			scrollPanel.GetComponent<Image>().enabled = true;
			// Resets the scroll view to the top each time a choice is added.
			scrollPanel.GetComponent<ScrollRect>().normalizedPosition = new Vector2(0, 1);
			GameObject b = scrollObject.GetComponent<ScrollObjectScript>().Buttons[buttonID];
			b.GetComponent<Image>().color = new Color(0, 0, 0, a);
			b.SetActive(true);

			b.GetComponentInChildren<Text>().text = "" + t;
			// Listeners are cleared first because the same pooled buttons are reused between
			// nodes; otherwise an old handler would also fire.
			b.GetComponent<Button> ().onClick.RemoveAllListeners ();
			UnityEngine.Events.UnityAction action = () => onButtonClicked (id, i);
			b.GetComponent<Button>().onClick.AddListener(action);
			// The content height is the number of active buttons times twice a button's height, so
			// with 3 active buttons of height 30 it becomes 180.
			int num = 0;
			for(int i1 = 0; i1 < scrollObject.GetComponent<ScrollObjectScript>().Buttons.Count; i1++) {
				if(scrollObject.GetComponent<ScrollObjectScript>().Buttons[i1].activeSelf)
					num++;
			}
			scrollObject.GetComponent<RectTransform>().sizeDelta = new Vector2(scrollObject.GetComponent<RectTransform>().rect.width, num*(GameObject.FindGameObjectsWithTag("Button")[num - 1].GetComponent<RectTransform>().rect.height*2f));
		}
	}

	private void onButtonClicked(string id, int i) {
		// An index of options.Length or more is an inventory choice, so only regular options can
		// be blacklisted.
		if (d.GetNode (DialogueID.ToString ()).options.Length > i) {
			if (d.GetNode (DialogueID.ToString ()).options [i].action == "remove") {
				// The option index is added before the node ID, matching the even and odd layout
				// that checkBlacklist expects.
				blacklist.Add (i);
				blacklist.Add (DialogueID);
			}
		}
		Interact(d.GetNode(id).contents);
		DialogueID = Int32.Parse(id);
		removeButtons ();
		scrollPanel.GetComponent<Image>().enabled = false;
	}

	/// <summary>
	/// Buttons are only deactivated, never destroyed, so the pool keeps its slots for the next
	/// node.
	/// </summary>
	public void removeButtons() {
		if(scrollObject != null) {
			List<GameObject> Buttons = scrollObject.GetComponent<ScrollObjectScript>().Buttons;
			for(int i = 0; i < Buttons.Count; i++) {
				Buttons[i].SetActive(false);
			}
		}
	}

	/// <summary>
	/// Every change of shown text goes through here, so old choices are cleared whenever new lines
	/// are handed to the manager.
	/// </summary>
	public virtual void Interact(string[] dialogue) {
		dMan.SetDialogues(dialogue, target1, target2, this);

		removeButtons();
	}

	public void addItem() {
		// Only objects tagged "ITEM" can be picked up; the prefab goes into both the Inventory
		// list and the drawer, and the scene object is destroyed.
		if(this.gameObject.tag == "ITEM") {
			FindObjectOfType<Inventory>().Items.Add(thisItemPrefab);
			FindObjectOfType<DrawerScript>().AddItem(thisItemPrefab, true);
		 if (p != null) {
	   Destroy(p); //if we have a popup then destroy it
	  }
			Destroy(this.gameObject); //destroy the object
		}
	}

	//for dictionary linkded sentences to prevent appearance of multiple options.
	public void cancelDia() {
		dMan.cancelDialogue();
	}

	private void Update() {
		// The policeman also animates while the player's interactable is the object named "Rope";
		// the null check is needed because that name is read.
		if(this.name == "Policeman")
		{
			if(player.interactable != null)
			{
				if (animated && (player.interactable == this || player.interactable.name == "Rope"))
				{
							anim.SetBool("Talking", dMan.NPCTalking);
							if(dMan.Emotion=="Normal")
							{
								anim.SetBool("Angry", false);
								anim.SetBool("Sad", false);
								anim.SetBool("Thinking", false);
								// Normal points anim back to this object's own Animator, undoing a
								// switch made by Sad or Thinking.
								anim = GetComponent<Animator>();
							}
							else if(dMan.Emotion == "Angry")
							{
								anim.SetBool("Angry", true);
							}
							else if(dMan.Emotion == "Sad")
							{
								anim.SetBool("Sad", true);
								cop.GetComponent<Animator>().SetBool("Talking", false);
								// After Sad, later frames drive the criminal's Animator through
								// anim, with the cop's talking turned off.
								anim = criminal.GetComponent<Animator>();

							}
							else if(dMan.Emotion == "Thinking")
							{
								anim.SetBool("Thinking", true);
								criminal.GetComponent<Animator>().SetBool("Talking", false);
								// After Thinking, later frames drive the cop's Animator through
								// anim, with the criminal's talking turned off.
								anim = cop.GetComponent<Animator>();
							}
				}
				else
				{
					if(animated)
						anim.SetBool("Talking", false);
				}
				// Any other interactable clears Angry and Open on whichever Animator anim
				// currently points to.
				if(animated && player.interactable != this)
				{
					anim.SetBool("Angry", false);
				}
				if(animated && player.interactable != this)
				{
					anim.SetBool("Open", false);
				}
			}
		}
		else
		{
			if (animated && player.interactable == this)
			{
						anim.SetBool("Talking", dMan.NPCTalking);
						if(dMan.Emotion=="Normal")
						{
							anim.SetBool("Angry", false);
							anim.SetBool("Sad", false);
							anim.SetBool("Thinking", false);
							anim = GetComponent<Animator>();
						}
						else if(dMan.Emotion == "Angry")
						{
							anim.SetBool("Angry", true);
						}
						else if(dMan.Emotion == "Sad")
						{
							anim.SetBool("Sad", true);
							cop.GetComponent<Animator>().SetBool("Talking", false);
							anim = criminal.GetComponent<Animator>();

						}
						else if(dMan.Emotion == "Thinking")
						{
							anim.SetBool("Thinking", true);
							criminal.GetComponent<Animator>().SetBool("Talking", false);
							anim = cop.GetComponent<Animator>();
						}
			}
			else
			{
				if(animated)
					anim.SetBool("Talking", false);
			}
			if(animated && player.interactable != this)
			{
				anim.SetBool("Angry", false);
			}
			if(animated && player.interactable != this)
			{
				anim.SetBool("Open", false);
			}
		}
	}
}
