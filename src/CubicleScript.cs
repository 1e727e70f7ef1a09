/*
 * Runs the player's cubicle scene: a phone that rings on a timer, three phone calls answered in
 * turn by right-clicking it, a scripted visit from pete, examine clicks on other objects, and the
 * animator flags for each state. Each frame, Update runs pete's timed entrance, then clickListener
 * and timerMethod, then maps animationID to the character's animator and calling/inCall to the
 * phone's animator. phoneConversationID is the shared progress counter: -1 until pete's scene
 * ends, 0 to 2 for the three calls, 3 while waiting for the closing line, then 4. While
 * interactable is non-null, right clicks are ignored and left clicks advance or close the
 * dialogue.
 */
using UnityEngine;

[RequireComponent (typeof(RectTransform))]
public class CubicleScript : MonoBehaviour {

	private Animator anim;

	private DialogueManager dMan;
	private LevelManager levelManager;

	private Interactable interactable;

	/// <summary>
	/// 0 leaves the animator alone, 1 faces one way (Turned false), 2 the other (Turned true), 3 is
	/// the phone pose with handPhone shown.
	/// </summary>
	private int animationID;

	/// <summary>
	/// Absolute Time.time at which the phone starts ringing; ringing stops at timer + phoneInterval
	/// - 5.
	/// </summary>
	private float timer;
	/// <summary>
	/// Negative means pete's entrance is not scheduled; the first tutorial click sets it 15 seconds
	/// ahead.
	/// </summary>
	private float peteTimer = -10f;

	private float phoneInterval = 10f;

	private bool calling = false;
	/// <summary>
	/// Stored as a float but only ever set to and compared with whole numbers.
	/// </summary>
	private float phoneConversationID = -1;
	public bool inCall = false;
	public bool talkingToPete = false;

	public GameObject Phone;
	public GameObject PhoneConvers1;
	public GameObject PhoneConvers2;
	public GameObject PhoneConvers3;
	public GameObject remember;
	public GameObject pete;
	public GameObject ExitButton;
	public GameObject endLine;
    public GameObject handPhone;
    public GameObject tutorial1;

    public bool inDialogue = false;

	void Awake () {
		anim = GetComponent<Animator> ();
		dMan = FindObjectOfType<DialogueManager> ();
		levelManager = FindObjectOfType<LevelManager> ();

		// This first deadline is ignored by timerMethod while phoneConversationID is still -1.
		timer = Time.time + phoneInterval;
	}

	void Update () {

		// The > 0 test separates a scheduled time from the -10 reset value. Example: a tutorial
		// click at t=20 gives peteTimer=35, pete enters frame at 35 and the dialogue starts at 36.
		if (peteTimer < Time.time && peteTimer > 0) {
			pete.GetComponent<Animator> ().SetBool ("inFrame", true);
			if (peteTimer + 1 < Time.time) {
				interactable = pete.GetComponent<Interactable> ();
				interactable.target1 = pete;
				interactable.target2 = gameObject;
				interactable.dialogueChoices = true;
				interact ();
				animationID = 2;
				anim.SetBool ("Turned", false);
				anim.SetBool ("Talking", false);
				anim.SetBool ("TalkingOnPhone", false);
				// Resetting to -10 fails the > 0 test, so this block runs once per scheduling.
				peteTimer = -10f;
				talkingToPete = true;
			}
		}

        // Any active dialogue marks the first tutorial step done.
        if (interactable != null) {
            tutorial1.GetComponent<Animator>().SetBool("done", true);
        }

		clickListener ();

		timerMethod ();

		switch (animationID) {
		case 1:
			anim.SetBool ("Idle", true);
			anim.SetBool ("Idle2", false);
			anim.SetBool ("PhoneIdle", false);
			anim.SetBool ("Talking", dMan.talking);
			anim.SetBool ("Turned", false);
            handPhone.SetActive(false);
			break;
		case 2:
			anim.SetBool ("Idle", false);
			anim.SetBool ("Idle2", true);
			anim.SetBool ("PhoneIdle", false);
			anim.SetBool ("Talking", dMan.talking);
			anim.SetBool ("Turned", true);
            handPhone.SetActive(false);
            break;
		case 3:
			anim.SetBool ("Idle", false);
			anim.SetBool ("Idle2", false);
			anim.SetBool ("PhoneIdle", true);
			anim.SetBool ("Talking", dMan.talking);
                handPhone.SetActive(true);
            break;
		default:
			break;
		}
		
		// Ringing takes precedence; otherwise the phone is idle outside a call and active during
		// calls 0 to 2.
		if (calling) {
			Phone.GetComponent<Animator> ().SetBool ("Idle", false);
			Phone.GetComponent<Animator> ().SetBool ("Active", false);
			Phone.GetComponent<Animator> ().SetBool ("Ringing", true);
            
        } else if (!inCall) {
			Phone.GetComponent<Animator> ().SetBool ("Idle", true);
			Phone.GetComponent<Animator> ().SetBool ("Active", false);
			Phone.GetComponent<Animator> ().SetBool ("Ringing", false);
		} else if (inCall) {
			if (phoneConversationID <= 2) {
				Phone.GetComponent<Animator> ().SetBool ("Idle", false);
				Phone.GetComponent<Animator> ().SetBool ("Active", true);
				Phone.GetComponent<Animator> ().SetBool ("Ringing", false);
			}
		}

	}

	/// <summary>
	/// Ring cycle while not in a call and phoneConversationID is 0 to 2. Example: timer=30 rings
	/// from 30 to 35; after 35 timer becomes 45 and ringing stops, giving 5 s of ringing and 10 s
	/// of quiet.
	/// </summary>
	void timerMethod () {
		if (!inCall) {
			if (phoneConversationID <= 2) {
				if (phoneConversationID != -1) {
					if (timer + (phoneInterval - 5) < Time.time) {
						timer = Time.time + phoneInterval;
						calling = false;
					} else if (timer < Time.time) {
						calling = true;
					}
				}
			}
		}

		// After the third call resetPhone sets the counter to 3 and the timer 10 s ahead; moving
		// to 4 makes the endLine monologue play once.
		if (phoneConversationID == 3 && timer < Time.time) {
			interactable = endLine.GetComponent<Interactable> ();
			interactable.target1 = gameObject;
			interactable.target2 = gameObject;
			interactable.dialogueChoices = false;
			interact ();
			phoneConversationID = 4;
		}
	}

	/// <summary>
	/// The caller must assign interactable first; dialogueChoices picks a plain monologue or a
	/// branching dialogue.
	/// </summary>
	void interact () {
		if (!interactable.dialogueChoices) {
			interactable.Interact (interactable.monologue);
		} else {
			interactable.StartDialogue ();
		}
	}

	public void resetPhone () {

		// Compares the displayed line with a literal; this must run before the counter is
		// incremented below, while it still identifies the third call.
		if (phoneConversationID == 2 && dMan.dText.text == "Alright. And I better get it, too.") {
			PlayerPrefs.SetFloat ("PizzaBoy", 1);
			remember.SetActive (true);
		}

		// The guard stops the counter at 3, so later calls have no effect.
		if (phoneConversationID <= 2) {
			inCall = false;
			phoneConversationID++;

			timer = Time.time + phoneInterval;

			animationID = 1;

			anim.SetBool ("TalkingLeft1", false);
			anim.SetBool ("Talking1", false);
			anim.SetBool ("TalkingOnPhone", false);

			// After the last call, timer is reused as the delay before the closing line.
			if (phoneConversationID == 3) {
				timer = Time.time + 10;
			}
		}
	}

	private void cancelInteraction() {
		if (interactable != null) {
			interactable.cancelDia ();
			interactable = null;
		}
	}

	private void clickListener () {
		if (Input.GetMouseButtonDown (0)) {
            // The first left click during a dialogue, if tutorial step done2 is unset, sets it and
            // schedules pete 15 s later.
            if (interactable != null && !tutorial1.GetComponent<Animator>().GetBool("done2")) {
                tutorial1.GetComponent<Animator>().SetBool("done2", true);
                peteTimer = Time.time + 15;
            }
			// When pete's dialogue reaches this line, a click ends his scene and starts the phone
			// cycle at call 0 with the first ring 10 s away.
			if (dMan.dText.text == "Don't think I wont try!") {
				pete.GetComponent<Animator> ().SetBool ("inFrame", false);
				inCall = false;
				ExitButton.SetActive (true);
				timer = Time.time + phoneInterval;
				phoneConversationID = 0;
			}
			// Objects tagged "Button" mean choice buttons are on screen, so clicks neither skip
			// nor cancel then.
			if (interactable != null && GameObject.FindGameObjectsWithTag ("Button").Length == 0) {
				dMan.skipSentence ();
			}
			// Once the dialogue has closed, interactable is cleared so right clicks work again.
			if (!dMan.dialogueActive && GameObject.FindGameObjectsWithTag ("Button").Length == 0) {
				cancelInteraction ();
			}

		}

		if (Input.GetMouseButtonDown (1) && interactable == null) { // == DIALOGUE CLICK == //

			// A zero-direction raycast returns the collider under the cursor's world point.
			RaycastHit2D hit = Physics2D.Raycast (Camera.main.ScreenToWorldPoint (Input.mousePosition), Vector2.zero);
			if (hit.collider != null && hit.collider.gameObject.tag == "EXAMINE") {

                if (interactable != null && !inCall) {
					interactable.cancelDia ();

					interactable = null;
				}

				if (interactable == null && !inCall) {
					// The phone answers only while ringing; the counter picks which conversation
					// starts, and since it doesn't change inside these blocks only one runs.
					if (calling && hit.collider.gameObject.name == "Phone") {

						if (phoneConversationID == 0) {
							interactable = PhoneConvers1.GetComponent<Interactable> ();
							interactable.target1 = gameObject;
							interactable.target2 = gameObject;
							interactable.dialogueChoices = true;
							interact ();
							animationID = 3;
							anim.SetBool ("Turned", false);
							anim.SetBool ("Talking", false);
							calling = false;
							inCall = true;
						}

						if (phoneConversationID == 1) {
							interactable = PhoneConvers2.GetComponent<Interactable> ();
							interactable.target1 = gameObject;
							interactable.target2 = gameObject;
							interactable.dialogueChoices = true;
							interact ();
							animationID = 3;
							anim.SetBool ("Turned", false);
							anim.SetBool ("Talking", false);
							anim.SetBool ("TalkingOnPhone", false);
							calling = false;
							inCall = true;
						}

						if (phoneConversationID == 2) {
							// The achievement is unlocked only if a SteamScript exists in the
							// scene.
							if (FindObjectOfType<SteamScript> () != null) {
								FindObjectOfType<SteamScript> ().UnlockSteamAchievement ("medal_14");
							}
							interactable = PhoneConvers3.GetComponent<Interactable> ();
							interactable.target1 = gameObject;
							interactable.target2 = gameObject;
							interactable.dialogueChoices = true;
							interact ();
							animationID = 3;
							anim.SetBool ("Turned", false);
							anim.SetBool ("Talking", false);
							anim.SetBool ("TalkingOnPhone", false);
							calling = false;
							inCall = true;
						}
					} else if (hit.collider.gameObject.name == "Exit") {
						levelManager.LoadScene ("Outside Cubicles");
					} else {
						interactable = hit.collider.GetComponent<Interactable> ();
						interactable.target1 = gameObject;
						interactable.target2 = gameObject;
						interactable.dialogueChoices = false;
						interact ();

						// A target to the right gives animationID 1 (Turned false), one to the
						// left gives 2 (Turned true).
						if (interactable.transform.position.x > transform.position.x) {
							animationID = 1;
						} else {
							animationID = 2;
						}

						anim.SetBool ("TalkingLeft1", false);
						anim.SetBool ("Talking1", false);
					}
				}
			}
		}
	}

}
