/*
 * Gives a clickable scene object a hover name label and a branching conversation, and drives its
 * Animator from the conversation's state. StartDialogue sends a node's contents to the
 * OutsideCafeManager1 found in Start, and continueDialogue then reads the current node to fill
 * pooled choice buttons, follow a lone "Link" option or mark the talk done. Clicking a button goes
 * through onButtonClicked, which can blacklist that option for the current node, moves to the
 * linked node and hides the buttons. Start must run before any dialogue or Update call, since it
 * fills in dMan, player and inventory.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RectTransform))]
public class OutsideCafeInteractable1 : MonoBehaviour 
{
	
	public string[] monologue; //The dialogues of this character
	public Dialogue d; //The Dialogue tree of this character
	public Vector3 targetPosition; //The target position that the player should walk towards
	private OutsideCafeManager1 dMan; //The dialogue manager. We are finding this on our own, so don't worry about it :)

	public int direction; //The direction the NPC looks at in the dialogue.
	public float pitch; //The voice pitch of the NPC

	public bool isPlayer; //A boolean checking if this is the player. Don't worry about this
	[HideInInspector]
	public GameObject target1; //This is the first camera target, the target while the NPC is talking
	[HideInInspector]
	public GameObject target2; //This is the second camera target, the target while the player is talking
	public bool animated; //Whether the object has an animator driven by the dialogue
	[HideInInspector]
	public bool dialogueChoices; //Boolean, checks if this NPC has choices
	[HideInInspector]
	public Animator anim; //The animator if the object is animated
	[HideInInspector]
	public int DialogueID; //Current dialogue node this NPC is on
	[HideInInspector]
	public bool done; //Is the NPC done talking?

	
	private OutsideCafeClam1 player; //This is the player. Don't worry about it

	public Color textColor = new Color(0, 0, 0, 255); //The textcolor of the dialogue text
	public GameObject buttonGameObject;
	public GameObject popupText;
	public GameObject thisItemPrefab;
	public GameObject scrollObject;
	public GameObject scrollPanel;
	private Inventory inventory;
	private GameObject p;
	/// <summary>
	/// Flat list of pairs: each even position holds an option index and the next odd position holds
	/// the node ID it was removed on, so removing option 2 on node 5 appends 2, then 5.
	/// </summary>
	private List<int> blacklist = new List<int>();


	private void Start() 
	{
		if (scrollPanel != null)
		{
			scrollPanel.GetComponent<Image>().enabled = false;
		}
		if (animated) {
			anim = GetComponent<Animator> ();
		}
		player = FindObjectOfType<OutsideCafeClam1>(); //Finds the player
		dMan = FindObjectOfType<OutsideCafeManager1> (); //Finds the script to go through the dialogues
		inventory = FindObjectOfType<Inventory> ();
	}

	private void OnMouseEnter()
	{
		// No label is spawned while any object tagged "Button" exists, so labels stay off during
		// choices.
		if (popupText != null && GameObject.FindGameObjectsWithTag ("Button").Length == 0)
		{
			Vector3 v = Input.mousePosition;
			// The depth of 10 gives ScreenToWorldPoint a point in front of the camera; it is
			// converted back to screen space for the UI label.
			v.z = 10;
			p = Instantiate(popupText, RectTransformUtility.WorldToScreenPoint (Camera.main, Camera.main.ScreenToWorldPoint(v)), Quaternion.identity);
			p.transform.SetParent(FindObjectOfType<Canvas>().transform);
			p.GetComponent<Text>().text = "" + gameObject.name;
		}
	}

	private void OnMouseOver()
	{
		if (popupText != null && GameObject.FindGameObjectsWithTag ("Button").Length == 0 && p != null)
		{
			Vector3 v = Input.mousePosition;
			v.z = 10;
			// Keeps the label's world x between -6.4 and 19 and 0.1 units above the cursor; a
			// cursor at world x 25 puts the label at x 19.
			if (Camera.main.ScreenToWorldPoint (v).x > 19)
			{
				p.transform.position = RectTransformUtility.WorldToScreenPoint (Camera.main, new Vector3(19, Camera.main.ScreenToWorldPoint(v).y +.1f, Camera.main.ScreenToWorldPoint(v).z));
			}
			else if (Camera.main.ScreenToWorldPoint (v).x < -6.4)
			{
				p.transform.position = RectTransformUtility.WorldToScreenPoint (Camera.main, new Vector3(-6.4f, Camera.main.ScreenToWorldPoint(v).y +.1f, Camera.main.ScreenToWorldPoint(v).z));
			}
			else
			{
				p.transform.position = RectTransformUtility.WorldToScreenPoint (Camera.main, new Vector3(Camera.main.ScreenToWorldPoint(v).x, Camera.main.ScreenToWorldPoint(v).y +.1f, Camera.main.ScreenToWorldPoint(v).z));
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
	/// Starting clears every blacklisted choice; only the node's contents are shown here, and
	/// buttons come later from continueDialogue.
	/// </summary>
	public void StartDialogue(int DialogID) //This starts the dialogue. Has to be called from the player when interacting.
	{
		if (d != null) 
		{
			blacklist = new List<int>();

			DialogueID = DialogID;
			Interact (d.GetNode (DialogueID.ToString ()).contents); //The manager starts the dialogues
			dMan.NPCPitch = pitch; //Sets the pitch

		}
	}

	public void continueDialogue()
	{
		if (d != null) 
		{
			
			// Each inventory option whose itemName matches a held item's name fills pool slot a
			// with click index options.Length + a, so with 3 options the second inventory option
			// gets index 4, which onButtonClicked never blacklists.
			if (d.GetNode (DialogueID.ToString ()).inventoryOptions.Count > 0)
			{
				int a = 0;
				while (a < d.GetNode (DialogueID.ToString ()).inventoryOptions.Count)
				{
					for (int i = 0; i < inventory.Items.Count; i++)
					{
						if (inventory.Items [i].name == d.GetNode (DialogueID.ToString ()).inventoryOptions [a].itemName)
						{
							createButton (d.GetNode (DialogueID.ToString ()).inventoryOptions [a].link, d.GetNode (DialogueID.ToString ()).inventoryOptions [a].inGameName, d.GetNode (DialogueID.ToString ()).options.Length + a, a, .9f);
						}
					}
					a++;
				}
			}

			// With several options every one gets the first inactive pooled button; blacklisted
			// options still appear and stay clickable, only drawn with alpha 0.7 instead of 0.9.
			if (d.GetNode (DialogueID.ToString ()).options.Length > 1) //If there are options
			{
				
				for (int i = 0; i < d.GetNode(DialogueID.ToString()).options.Length; i++)
				{
					if (checkBlacklist (i))
					{
						for (int k = 0; k < scrollObject.GetComponent<ScrollObjectScript> ().Buttons.Count; k++)
						{
							if (!scrollObject.GetComponent<ScrollObjectScript> ().Buttons [k].activeSelf)
							{
								createButton (d.GetNode (DialogueID.ToString ()).options [i].link, d.GetNode (DialogueID.ToString ()).options [i].text [0], i, k, .9f);
								break;
							}
						}
					}
					else
					{
						for (int i1 = 0; i1 < scrollObject.GetComponent<ScrollObjectScript>().Buttons.Count; i1++)
						{
							if (!scrollObject.GetComponent<ScrollObjectScript>().Buttons[i1].activeSelf)
							{
								createButton (d.GetNode (DialogueID.ToString ()).options [i].link, d.GetNode (DialogueID.ToString ()).options [i].text [0], i, i1, .7f);
								break;
							}
						}
					}
				}
			} 
			else if (d.GetNode (DialogueID.ToString ()).options.Length == 1)
			{
				// A lone option whose first text is "Link" shows no button and jumps straight to
				// the linked node; if that node has no contents, skipDialogue runs
				// continueDialogue again on it at once.
				if (d.GetNode (DialogueID.ToString ()).options [0].text [0] == "Link") 
				{
					if (d.GetNode (d.GetNode (DialogueID.ToString ()).options [0].link).contents.Length > 0) 
					{
						Interact (d.GetNode (d.GetNode (DialogueID.ToString ()).options [0].link).contents);
						// DialogueID changes only after Interact, because the link is read from
						// the node that is still current.
						DialogueID = int.Parse (d.GetNode (DialogueID.ToString ()).options [0].link);
						return;
					} 
					else 
					{
						DialogueID = int.Parse (d.GetNode (DialogueID.ToString ()).options [0].link);
						skipDialogue ();
						return;
					}
				} 
				else 
				{
					for (int i = 0; i < d.GetNode(DialogueID.ToString()).options.Length; i++)
					{
						for (int k = 0; k < scrollObject.GetComponent<ScrollObjectScript> ().Buttons.Count; k++)
						{
							if (!scrollObject.GetComponent<ScrollObjectScript> ().Buttons [k].activeSelf)
							{
								createButton (d.GetNode (DialogueID.ToString ()).options [i].link, d.GetNode (DialogueID.ToString ()).options [i].text [0], i, k, .9f);
								break;
							}
						}
					}
				}
			}

			// A node with no options ends the conversation by setting done.
			if (d.GetNode (DialogueID.ToString ()).options.Length == 0) 
			{
				done = true;
			}

			// When no buttons are showing, a first node action of "rac" shows the linked node and
			// moves there.
			if (GameObject.FindGameObjectsWithTag ("Button").Length == 0)
			{
				if (d.GetNode(DialogueID.ToString()).nodeActions.Length > 0)
				{
					if (d.GetNode(DialogueID.ToString()).nodeActions[0].action == "rac")
					{
						Interact (d.GetNode (d.GetNode (DialogueID.ToString ()).nodeActions [0].link).contents);
						DialogueID = int.Parse (d.GetNode (DialogueID.ToString ()).nodeActions [0].link);
					}
				}
			}
		}
	}

	private void skipDialogue()
	{
		continueDialogue ();
	}

	/// <summary>
	/// Returns false when the pair (i, current DialogueID) is in the list; odd and even positions
	/// test the same pair from either side, and an empty list returns true.
	/// </summary>
	private bool checkBlacklist(int i)
	{
		if (blacklist.Count == 0) 
		{
			return true;
		}
		for (int k = 0; k < blacklist.Count; k++) 
		{
			if (k % 2 != 0) 
			{
				if (blacklist [k] == DialogueID && blacklist [k - 1] == i) 
				{
					return false;
				}
			} 
			else 
			{
				if (blacklist [k] == i && blacklist [k + 1] == DialogueID) 
				{
					return false;
				}
			}
		}
		return true;
	}

	/// <summary>
	/// Reuses the pooled button at buttonID; id is the target node, t the label, i the index passed
	/// back on click and a the background alpha.
	/// </summary>
	private void createButton(string id, string t, int i, int buttonID, float a)
	{
		if (buttonGameObject != null) 
		{
			scrollPanel.GetComponent<Image>().enabled = true;
			// Scrolls the choice list back to its top.
			scrollPanel.GetComponent<ScrollRect> ().normalizedPosition = new Vector2 (0, 1);
			GameObject o;
			o = scrollObject.GetComponent<ScrollObjectScript>().Buttons[buttonID];
			o.GetComponent<Image> ().color = new Color (0, 0, 0, a);
			o.SetActive (true);
			o.GetComponentInChildren<Text> ().text = "" + t;
			// Clearing listeners first keeps callbacks from earlier nodes from firing along with
			// the new one.
			o.GetComponent<Button> ().onClick.RemoveAllListeners ();
			// The lambda captures this call's id and i, so each button reports its own target.
			UnityEngine.Events.UnityAction action = () => {
				onButtonClicked (id, i);
			};

			o.GetComponent<Button>().onClick.AddListener(action);
			int numOfButtons = 0;
			for (int i1 = 0; i1 < scrollObject.GetComponent<ScrollObjectScript> ().Buttons.Count; i1++) {
				if (scrollObject.GetComponent<ScrollObjectScript> ().Buttons [i1].activeSelf) 
				{
					numOfButtons++;
				}
			}
			// Content height is active buttons times twice one tagged button's height; 3 active
			// buttons 30 tall give 180, and the lookup needs at least numOfButtons objects tagged
			// "Button".
			scrollObject.GetComponent<RectTransform> ().sizeDelta = new Vector2 (scrollObject.GetComponent<RectTransform> ().rect.width, numOfButtons *
			(GameObject.FindGameObjectsWithTag ("Button") [numOfButtons - 1].GetComponent<RectTransform> ().rect.height * 2));
		}
	}

	private void onButtonClicked(string id, int i)
	{
		// Only regular options, with index below options.Length, can be blacklisted, and only when
		// their action is "remove".
		if (d.GetNode (DialogueID.ToString ()).options.Length > i) 
		{
			if (d.GetNode (DialogueID.ToString ()).options [i].action == "remove") 
			{
				blacklist.Add (i);
				blacklist.Add (DialogueID);
			}
		}
		Interact (d.GetNode (id).contents);
		// Node links must parse as integers; int.Parse throws on anything else.
		DialogueID = int.Parse (id);
		removeButtons ();
		scrollPanel.GetComponent<Image> ().enabled = false;
	}

	public void removeButtons()
	{
		if (scrollObject != null) 
		{
			List<GameObject> buttons = scrollObject.GetComponent<ScrollObjectScript> ().Buttons;
			for (int i = 0; i < buttons.Count; i++) 
			{
				buttons [i].SetActive (false);
			}
		}
	}

	/// <summary>
	/// Hands the lines, both camera targets and this object to the manager, then hides every choice
	/// button.
	/// </summary>
	public virtual void Interact(string[] dialogue) //This passes the stuff needed to create the dialogue to the manager
	{
		dMan.SetDialogues (dialogue, target1, target2, this);
		removeButtons ();
	} 

	/// <summary>
	/// Only objects tagged "ITEM" are taken: the prefab goes into the inventory list and the
	/// drawer, the label is removed and this object is destroyed.
	/// </summary>
	public void addItem()
	{
		
		if (this.gameObject.tag == "ITEM") 
		{
			FindObjectOfType<Inventory> ().Items.Add (thisItemPrefab);
			FindObjectOfType<DrawerScript> ().AddItem (thisItemPrefab, true);
			if (p != null) {
				Destroy (p);
			}
			Destroy (this.gameObject);
		} 

	}

	public void cancelDia()
	{
		dMan.cancelDialogue ();
	}


	/// <summary>
	/// While this object is the player's interactable, "Talking" follows the manager's NPCTalking
	/// and exactly one emotion flag is set to match Emotion, with all cleared for "Normal"; any
	/// other Emotion value leaves the flags unchanged.
	/// </summary>
	private void Update()
	{
		if (animated) 
		{
			if (player.interactable == this) 
			{
				anim.SetBool ("Talking", dMan.NPCTalking);
				if (dMan.Emotion == "Normal") 
				{
					anim.SetBool ("Angry", false);
					anim.SetBool ("Sad", false);
					anim.SetBool ("Thinking", false);
				}
				else if (dMan.Emotion == "Angry") 
				{
					anim.SetBool ("Angry", true);
					anim.SetBool ("Sad", false);
					anim.SetBool ("Thinking", false);
				} else if (dMan.Emotion == "Sad") 
				{
					anim.SetBool ("Angry", false);
					anim.SetBool ("Sad", true);
					anim.SetBool ("Thinking", false);
				} else if (dMan.Emotion == "Thinking") 
				{
					anim.SetBool ("Angry", false);
					anim.SetBool ("Sad", false);
					anim.SetBool ("Thinking", true);
				}

			} 
			else 
			{
				anim.SetBool ("Talking", false);
			}
		}
		if (animated) 
		{
			// Once another object is the interactable, the emotion flags and "Open" are reset so
			// the next conversation starts neutral.
			if (player.interactable != this) 
			{
				anim.SetBool ("Angry", false);
				anim.SetBool ("Sad", false);
				anim.SetBool ("Thinking", false);
			}
		}
		if (animated) 
		{
			if (player.interactable != this) 
			{
				anim.SetBool ("Open", false);
			}
		}
	}
}
