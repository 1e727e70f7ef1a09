/*
 * Runs the old lady scene as a click-driven monologue. Awake stops the music and copies each
 * inventory item into the drawer, and Start plays firstDialogue's monologue once. After that, each
 * left click compares the line currently shown by dMan with fixed lines to swap between
 * firstDialogue and secondDialogue, play the arm animation, or simply advance the sentence. Every
 * swap re-points interactable, resets Emotion, copies the dialogue's pitch into dMan and starts
 * the monologue. fishClick hides FINDTHEFISH and sets timer3 two seconds ahead.
 */
using UnityEngine;

public class OldLadyScript : MonoBehaviour {
	public float speed = 4.0f;

	public string Emotion = "Normal";
	private Vector3 Destination;
	private Vector3 curPos;
	private Vector3 lastPos;
	private bool walking;

	private Animator anim;
	
	[HideInInspector]
	public OldLadyInteractable interactable;
	public bool interacted;

	private int direction;

	private OldLadyManager dMan;
	private DrawerScript drawer;

	public GameObject firstDialogue;
	public GameObject secondDialogue;
	public GameObject thirdDialogue;

	public GameObject middleOfTheGame1;
	public GameObject middleOfTheGame2;
	public GameObject Arm1;

	public GameObject FINDTHEFISH;

	public GameObject BLACK;
	Inventory inv;

	public bool initialized;

	private float timer1 = -1;
	private float timer2 = -1;
	private float timer3 = -1;

	/// <summary>
	/// Requires a MusicManager, an OldLadyManager, a DrawerScript and an Inventory in the scene.
	/// </summary>
	void Awake () {
		FindObjectOfType<MusicManager> ().GetComponent<AudioSource> ().Stop ();
		Destination = transform.position;
		anim = GetComponent<Animator> ();
		dMan = FindObjectOfType<OldLadyManager> ();
		drawer = FindObjectOfType<DrawerScript> ();
		inv = FindObjectOfType<Inventory> ();
		for (int i = 0; i < inv.Items.Count; i++) {
			drawer.AddItem (inv.Items [i], true);
		}
	}

	void Start () {
		// initialized both stops this from running twice and holds back setDestination's click
		// handling until the first monologue has started.
		if (!initialized) {
			print ("hello");
			interactable = firstDialogue.GetComponent<OldLadyInteractable> ();
			interacted = false;
			interactable.target1 = firstDialogue;
			interactable.target2 = firstDialogue;
			interactable.dialogueChoices = false;
			interactable.done = false;
			resetEmotion();
			// The pitch is copied before Interact so the first spoken line already uses it.
			dMan.NPCPitch = interactable.pitch;
			interactable.Interact (interactable.monologue);
			interacted = true;
			initialized = true;
		}
	}
	
	private void Update () {
		setDestination ();
	}

	private void cancelInteraction() {
		if (interactable != null) {
			interactable.cancelDia ();
			interactable = null;
		}
	}

	public void fishClick () {
		FINDTHEFISH.SetActive (false);
		timer3 = Time.time + 2f;
	}

	private void setDestination () {

		if (Input.GetMouseButtonDown (0) && initialized) {
			Vector3 mousePos = Input.mousePosition;
			mousePos.z = 10.0f;

			// Each swap returns straight away, so skipSentence below doesn't skip the first line
			// of the new monologue.
			if (dMan.dText.text == "Here, have a look for yourself.") {
				firstDialogue.SetActive (false);
				secondDialogue.SetActive (true);
				interactable = secondDialogue.GetComponent<OldLadyInteractable> ();
				interacted = false;
				interactable.target1 = secondDialogue;
				interactable.target2 = secondDialogue;
				interactable.dialogueChoices = false;
				interactable.done = false;
				resetEmotion();
				dMan.NPCPitch = interactable.pitch;
				interactable.Interact (interactable.monologue);
				interacted = true;
				return;
			} if (dMan.dText.text == "Welcome to my humble little boudoir.") {
				Arm1.GetComponent<Animator> ().Play ("ArmFlailing");
			} if (dMan.dText.text == "But don’t take it from me.") {
				Arm1.GetComponent<Animator> ().Play ("ArmFlailing");
			} if (dMan.dText.text == "SO SICK!!") {
				secondDialogue.SetActive (false);
				firstDialogue.SetActive (true);
				interactable = firstDialogue.GetComponent<OldLadyInteractable> ();
				interacted = false;
				interactable.target1 = firstDialogue;
				interactable.target2 = firstDialogue;
				interactable.dialogueChoices = false;
				interactable.done = false;
				resetEmotion();
				dMan.NPCPitch = interactable.pitch;
				// Speaks thirdDialogue's lines while interactable and targets remain
				// firstDialogue's.
				interactable.Interact (thirdDialogue.GetComponent<OldLadyInteractable> ().monologue);
				interacted = true;
				return;
			} if (!dMan.skipSentence ()) {
			} if (dMan.IsSentenceDone () && GameObject.FindGameObjectsWithTag ("Button").Length == 0) {

			}

		}
	}


	private void resetEmotion () {
		Emotion = "Normal";
	}
}
