/*
 * Moves the player character through an outdoor scene and starts interactions. Each frame, Update
 * copies the Emotion string and the walking and talking state into the animator, steps toward
 * Destination along x, and reads mouse clicks. It then detects arrival by comparing this frame's
 * position with the last one and finally re-derives y, depth and scale from x. A left click either
 * advances the active dialogue or sets a walk target. A right click on a tagged collider stores an
 * OutsideCafeInteractable1 in interactable, and that interaction starts on arrival. A timed squat
 * swaps the music clip and ends by starting the jellyDialogue monologue.
 */
using UnityEngine;

public class OutsideCafeClam1 : MonoBehaviour
{
	//the player's movement speed
	public float speed = 4f;
	/// <summary>
	/// Only Destination.x drives movement. Awake sets it to the spawn position so the player stands
	/// still at the start.
	/// </summary>
	private Vector3 Destination;
	private Vector3 curPos;
	/// <summary>
	/// Holds the position at the end of the previous checkIfWalking call, so walking is derived
	/// from actual movement rather than from Destination.
	/// </summary>
	private Vector3 lastPos;
	private bool walking;
	/// <summary>
	/// 1 means facing toward larger x (see lookAtDestination), 0 the other way; layerMode mirrors
	/// the sprite when this is 1.
	/// </summary>
	private int direction = 1;
	private Animator anim;
	[HideInInspector]
	public OutsideCafeInteractable1 interactable;
	/// <summary>
	/// Set true once the pending interactable's dialogue has started, so checkIfWalking does not
	/// restart it on every idle frame.
	/// </summary>
	public bool interacted;
	private OutsideCafeManager1 dMan;
	private DrawerScript drawer;
	private Inventory inv;
	public AudioClip m;
	public AudioClip cm;
	private bool squatting;
	public GameObject jellyDialogue;
	/// <summary>
	/// Holds the Time.time value at which the squat ends; it is only read while squatting is true.
	/// </summary>
	private float timer;

	/// <summary>
	/// Compared against exact strings in Update; any other value leaves the expression flags as
	/// they were.
	/// </summary>
	public string Emotion = "Normal";

	private void Awake()
    {
		Destination = transform.position;
		anim = GetComponent<Animator>();
		dMan = FindObjectOfType<OutsideCafeManager1>();
		drawer = FindObjectOfType<DrawerScript>();
	}

	private void Start()
	{
		FindObjectOfType<MusicManager>().GetComponent<AudioSource>().clip = m;
		FindObjectOfType<MusicManager>().GetComponent<AudioSource>().Play();
	}

	private void Update()
	{
		//FacialExpressions
		if (Emotion == "Normal")//Normal/Neutral
		{
			anim.SetBool("ClamAngry", false);
			anim.SetBool("ClamSad", false);
			anim.SetBool("ClamSchocked", false);
		}
		else if (Emotion == "Angry")//Angry
		{
			anim.SetBool("ClamAngry", true);
			anim.SetBool("ClamSad", false);
			anim.SetBool("ClamSchocked", false);
		}
		else if (Emotion == "Sad")
		{
			anim.SetBool("ClamAngry", false);
			anim.SetBool("ClamSad", true);
			anim.SetBool("ClamSchocked", false);
		}
		else if (Emotion == "Schocked")
		{
			anim.SetBool("ClamAngry", false);
			anim.SetBool("ClamSad", false);
			anim.SetBool("ClamSchocked", true);
		}

		anim.SetBool("Walking", walking);
		anim.SetBool("Talking", dMan.talking);

		// Movement runs before the click handling and the arrival check, and the y/z/scale
		// adjustments run last, so the next frame's comparison also sees those adjustments.
		movePlayer();

		setDestination();

		checkIfWalking();

		layerMode();

		walkUpAndDown();

		// When the squat time runs out, the normal clip is restored and the jellyDialogue object's
		// monologue starts, with that object as first target, the player as second and its pitch
		// used for the NPC voice.
		if(timer < Time.time && squatting)
        {
			FindObjectOfType<MusicManager>().GetComponent<AudioSource>().clip = m;
			FindObjectOfType<MusicManager>().GetComponent<AudioSource>().Play();
			squatting = false;
			anim.SetBool("Squat", false);

			interactable = jellyDialogue.GetComponent<OutsideCafeInteractable1>();
			interacted = false;
			interactable.target1 = jellyDialogue;
			interactable.target2 = this.gameObject;
			interactable.dialogueChoices = false;
			interactable.done = false;
			dMan.NPCPitch = interactable.pitch;
			interactable.Interact(interactable.monologue);
			interacted = true;
		}
	}

	void walkUpAndDown()
	{
		// Places y on a straight slope from x: x = -9 gives -5.11, x = 0 gives -3.31, and each 9
		// units of x add 1.8 to y.
		float newY = -5.11f + ((transform.position.x + 9f) / 9f * 1.8f);
		transform.position = new Vector3(transform.position.x, newY, transform.position.z);
	}

	private void layerMode()
	{
		// z = y + 5, then scale = 1.7 - z/8. For y = -3.31, z = 1.69 and the scale is about 1.49;
		// for y = -5.11, z = -0.11 and the scale is about 1.71. Because this runs before
		// walkUpAndDown, z comes from the previous frame's y.
		transform.position = new Vector3(transform.position.x, transform.position.y, transform.position.y + 5f);
		transform.localScale = new Vector3((-transform.position.z / 8f) + 1.35f +0.35f, (-transform.position.z / 8f) + 1.35f + 0.35f, transform.localScale.z);
		if (direction == 1)
		{
			transform.localScale = new Vector3(-transform.localScale.x, transform.localScale.y, transform.localScale.z);
		}
		else
		{
			transform.localScale = new Vector3(transform.localScale.x, transform.localScale.y, transform.localScale.z);
		}
	}

	private void checkIfWalking()
	{
		curPos = transform.position;
		// Unity's Vector3 == treats vectors within a tiny distance as equal.
		if (curPos == lastPos)
		{
			walking = false;
			if (interactable != null)
			{
				if (!interacted)
				{
					// The pending interaction starts only when Destination.x exactly equals the x
					// of the child TextPoint's position.
					if (Destination.x == GetComponentInChildren<TextPoint>().transform.position.x)
					{
						direction = interactable.direction;
						// An interactable named "Alley" loads the "Box Alley" scene instead of
						// running any dialogue.
						if (interactable.gameObject.name == "Alley")
						{
							FindObjectOfType<LevelManager>().LoadScene("Box Alley");
						}
						else if (!interactable.dialogueChoices)
						{
							interactable.Interact(interactable.monologue);
							interacted = true;
						}
						else
						{
							interactable.StartDialogue(0);
							interacted = true;
						}
					}
				}
			}
		}
		else
		{
			walking = true;
		}
		lastPos = curPos;
	}

	private void movePlayer()
	{
		// MoveTowards never overshoots, so x lands exactly on Destination.x.
		float step = speed * Time.deltaTime;
		if (Destination.x != transform.position.x)
		{
			transform.position = Vector3.MoveTowards(transform.position, new Vector3(Destination.x, transform.position.y, transform.position.z), step);
		}
	}

	/// <summary>
	/// Clearing interactable matters because the right-click branches only accept a new target
	/// while it is null.
	/// </summary>
	private void cancelInteraction()
	{
		if (interactable != null)
		{
			interactable.cancelDia();
			interactable = null;
		}
	}

	private void setDestination()
	{
		if (Input.GetMouseButtonDown(0))
		{
			Vector3 mousePoint = Input.mousePosition;
			mousePoint.z = 10.0f; //The distance between the camera and object
			// A left click while standing still during dialogue with no choice buttons on screen
			// advances the dialogue; otherwise it may set a walk target.
			if (!walking && dMan.dialogueActive && GameObject.FindGameObjectsWithTag("Button").Length == 0)
			{
				// This check runs before skipSentence, so the text compared is the sentence shown
				// when the click happened.
				if (dMan.dText.text == "You boys seem to be having a good time.")
				{
					FindObjectOfType<MusicManager>().stopMusic();
				}
				if (!dMan.skipSentence())
				{
					// The squat lasts 15.11 seconds with clip cm playing; walk clicks and all
					// right clicks are ignored until it ends.
					if (dMan.dText.text == "You know, that does look fun.")
					{
						squatting = true;
						anim.SetBool("Squat", true);
						timer = Time.time + 15.11f;
						FindObjectOfType<MusicManager>().GetComponent<AudioSource>().clip = cm;
						FindObjectOfType<MusicManager>().GetComponent<AudioSource>().Play();
					}
				}

				if (dMan.IsSentenceDone() && GameObject.FindGameObjectsWithTag("Button").Length == 0)
				{
					cancelInteraction();
				}
			}
			else if (GameObject.FindGameObjectsWithTag("Button").Length == 0 && !drawer._IdleDown)
			{
				// A walk click counts only when its world y is more than 2.9 below the drawer's y.
				if (Camera.main.ScreenToWorldPoint(mousePoint).y < drawer.transform.position.y - 2.9 && !squatting)
				{
					Destination = new Vector3((Camera.main.ScreenToWorldPoint(mousePoint)).x, transform.position.y, transform.position.z);
					lookAtDestination();
					resetEmotion();
					anim.SetBool("Sitting", false);

					cancelInteraction();
				}
			}
		}
		if (!squatting)
        {
			if (Input.GetMouseButtonDown(1))
			{
				RaycastHit2D hit = Physics2D.Raycast(Camera.main.ScreenToWorldPoint(Input.mousePosition), Vector2.zero);

				if (hit.collider != null && GameObject.FindGameObjectsWithTag("Button").Length == 0)
				{
					cancelInteraction();
					// Stops any walk in progress by targeting the current position.
					Destination = transform.position;

					// A drawer item plays its own monologue at once through the player's own
					// interactable, with no walking, then toggles the drawer and removes the name
					// popup. Every later branch requires interactable to be null, so one click
					// triggers at most one branch.
					if (hit.collider.gameObject.tag == "ITEM IN DRAWER" && interactable == null)
					{
						interactable = this.GetComponent<OutsideCafeInteractable1>();
						interacted = false;
						interactable.target1 = this.gameObject;
						interactable.target2 = this.gameObject;
						interactable.dialogueChoices = false;
						interactable.done = false;
						interactable.Interact(hit.collider.GetComponent<Interactable>().monologue);
						interacted = true;
						drawer.CloseOrOpen();
						interactable.destroyPopup();
					}
					// ITEM and EXAMINE are set up the same way: the player is both targets, there
					// are no choices, and the dialogue starts in checkIfWalking after walking to
					// targetPosition.
					if (hit.collider.gameObject.tag == "ITEM" && interactable == null)
					{
						interactable = hit.collider.GetComponent<OutsideCafeInteractable1>();
						interacted = false;
						interactable.target1 = this.gameObject;
						interactable.target2 = this.gameObject;
						interactable.dialogueChoices = false;
						interactable.done = false;
						Destination = interactable.targetPosition;
						lookAtDestination();
						resetEmotion();

					}
					if (hit.collider.gameObject.tag == "EXAMINE" && interactable == null)
					{
						interactable = hit.collider.GetComponent<OutsideCafeInteractable1>();
						interacted = false;
						interactable.target1 = this.gameObject;
						interactable.target2 = this.gameObject;
						interactable.dialogueChoices = false;
						interactable.done = false;
						Destination = interactable.targetPosition;
						lookAtDestination();
						resetEmotion();
					}
					// For an NPC, the NPC is target1 and dialogueChoices is true, so arrival calls
					// StartDialogue(0) instead of playing the monologue.
					if (hit.collider.gameObject.tag == "NPC" && interactable == null)
					{
						interactable = hit.collider.GetComponent<OutsideCafeInteractable1>();
						interacted = false;
						interactable.target1 = interactable.gameObject;
						interactable.target2 = this.gameObject;
						interactable.dialogueChoices = true;
						interactable.done = false;
						Destination = interactable.targetPosition;
						lookAtDestination();
						resetEmotion();
					}
				}
			}
		}
	}

	private void resetEmotion()
    {
		Emotion = "Normal";
	}

	private void lookAtDestination()
	{
		if (Destination.x > transform.position.x)
		{
			direction = 1;
		}
		else
		{
			direction = 0;
		}
	}

}
