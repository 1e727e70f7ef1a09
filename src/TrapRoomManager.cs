/*
 * Drives a trap-room conversation. SetDialogues loads an array of sentences, strips the markup
 * characters and shows the first sentence above the speaker. Update then runs typeWriter every
 * frame while dialogueActive is set, and typeWriter walks letterCounter across the raw sentence to
 * time the talking flags, voice blips and emotion changes. skipSentence moves on through
 * SetNextSentence, or after the last sentence closes the box and hands control back to the
 * TrapRoomInteractable. IsSentenceDone lets callers poll progress and cancelDialogue aborts.
 * SetDialogues must run first, because every other path reads textDialogue, the two targets and
 * interactable.
 */
using UnityEngine;
using UnityEngine.UI;

public class TrapRoomManager : MonoBehaviour {

// ---------- DIALOGUE VARIABLES ----------

	public GameObject dBox;
	public Text dText;

	/// <summary>
	/// Seconds between processed characters; typeWriter schedules the next character this long
	/// after the current one.
	/// </summary>
	public float textSpeed = 0.05f;

	/// <summary>
	/// When true, Update calls typeWriter every frame; SetDialogues and SetNextSentence set it, and
	/// skipSentence (after the last sentence) and cancelDialogue clear it.
	/// </summary>
	public bool dialogueActive;

	/// <summary>
	/// Sentences as written, markup included: '+' marks the player as speaker, '=' an NPC, '[' plus
	/// a digit opens a mood tag, ']' closes it, and '*' is hidden from the display.
	/// </summary>
	private string[] textDialogue;

	/// <summary>
	/// Time.time after which typeWriter may process the next character.
	/// </summary>
	private float typeDelay;
	/// <summary>
	/// Index into the raw current sentence with its markup, so it runs up to the full Length of the
	/// string rather than the length of the shown text.
	/// </summary>
	private int letterCounter;

	private AudioSource source;

	// Sound that plays when text is typed.
	public AudioClip talkNoise;

	// Changes how deep/high the AudoSource is playing.
	public float funkiness = 0.03f;

	private int currentSentence;

	// Bool to check if the player is talking.
	public bool talking;

	// Bool to check if an NPC is talking.
	public bool NPCTalking;

	// Bool to check if it is the player's turn to talk.
	private bool player;

	// Variable helps to start/cancel the NPC's Event/Quest.
	private TrapRoomInteractable interactable;

	// For setting the dialogues above the player/NPC.
	GameObject target1;
	GameObject target2;

	// Changes how the NPC reacts on screen depending on what is happening in the text.
	public string Emotion = "Normal";

	// Changes the pitch of the audioDource based on the NPC.
	[HideInInspector]
	public float NPCPitch;

	[HideInInspector]
	public bool angry;

	// The clam whose emotion changes while the player is talking.
	private TrapRoomClam clamMan;

	// ---------- END OF DIALOGUE VARIABLES ----------

	void Awake() {
		source = GetComponent<AudioSource> ();
	}

	// Update is called once per frame
	void Update () 
	{
		// Looked up again every frame, so the player's mood tags always reach whichever
		// TrapRoomClam is in the scene.
		clamMan = FindObjectOfType<TrapRoomClam> ();
		if (dialogueActive) {
			typeWriter ();		// Starts the typeWriter.
		}
	}

	/// <summary>
	/// Handles at most one character per call, once typeDelay has passed; dText already holds the
	/// whole sentence, so this pass only drives the speaking flags, blips and emotions.
	/// </summary>
	void typeWriter()
	{
		// Checks if the sentence has run completely is done.
		if (letterCounter == textDialogue [currentSentence].Length) {			
			if (player)				// Checks if the player is talking.
				talking = false;	
			else					// Otherwise an NPC is.
				NPCTalking = false;
			return;
		}

		// Periods, spaces, '?', '*', '=' and '+' count as pauses, so the speaker's talking flag is
		// off on them and on for every other character.
		if (typeDelay < Time.time) {
			
			// For checking when the player/NPC is talking.
			if (textDialogue [currentSentence] [letterCounter] != '.' 
				&& textDialogue [currentSentence] [letterCounter] != ' '
				&& textDialogue [currentSentence] [letterCounter] != '?'
				&& textDialogue [currentSentence] [letterCounter] != '*'
				&& textDialogue [currentSentence] [letterCounter] != '=' 
				&& textDialogue [currentSentence] [letterCounter] != '+') {
				if (player)				// Check for player.
					talking = true;
				else					// Check for NPC.
					NPCTalking = true;
			} else {
				if(player)
					talking = false;
				else
					NPCTalking = false;
			}


			// Sets the pitch of the text sound.
			if (letterCounter > 0) {
				// A blip plays on the first character of each word, or right after a '=' or '+'
				// marker unless that character is a period; for "+Hi there" it fires on 'H' and on
				// 't'.
				if ((textDialogue [currentSentence] [letterCounter - 1] == ' ' ||
				    ((textDialogue [currentSentence] [letterCounter - 1] == '='
				     || textDialogue [currentSentence] [letterCounter - 1] == '+')
				    && textDialogue [currentSentence] [letterCounter] != '.'))) {
					if (player) {
						// The volume scale is random between 1 and 2, and the pitch wanders by up
						// to funkiness around 1 for the player or around NPCPitch for an NPC.
						float talkVol = Random.Range (1f, 2f);
						source.pitch = 1.00f + Random.Range(-funkiness, funkiness);
						source.PlayOneShot (talkNoise, talkVol);
					} else {
						float talkVol = Random.Range (1f, 2f);
						source.pitch = NPCPitch + Random.Range(-funkiness, funkiness);
						source.PlayOneShot(talkNoise, talkVol);
					}
				}
			}

			// Mood tags in the player's lines set the clam's Emotion, while in an NPC's lines they
			// set this manager's own Emotion; ']' resets either one to Normal, and the digits 4 to
			// 7 are hidden from the text but set nothing.
			if (player) {
				//Changes the clam emotion.
				if (textDialogue [currentSentence] [letterCounter] == '[' && textDialogue [currentSentence] [letterCounter+1] == '1')
					clamMan.Emotion = "Angry";
				if (textDialogue [currentSentence] [letterCounter] == '[' && textDialogue [currentSentence] [letterCounter+1] == '2')
					clamMan.Emotion = "Sad";
				if (textDialogue [currentSentence] [letterCounter] == '[' && textDialogue [currentSentence] [letterCounter+1] == '3')
					clamMan.Emotion = "Schocked";
				if (textDialogue [currentSentence] [letterCounter] == ']')
					clamMan.Emotion = "Normal";
			} else {
				// Changes the NPC emotion and screen location.
				if (textDialogue [currentSentence] [letterCounter] == '[' && textDialogue [currentSentence] [letterCounter+1] == '1')
					Emotion = "Angry";
				if (textDialogue [currentSentence] [letterCounter] == '[' && textDialogue [currentSentence] [letterCounter+1] == '2')
					Emotion = "Sad";
				if (textDialogue [currentSentence] [letterCounter] == '[' && textDialogue [currentSentence] [letterCounter+1] == '3')
					Emotion = "Thinking";
				if (textDialogue [currentSentence] [letterCounter] == ']')
					Emotion = "Normal";
			}

			// For changing the speed of the letters writing.
			if (textDialogue [currentSentence] [letterCounter] == ' ')			// Longer time for spaces.
				typeDelay = Time.time + (textSpeed *2f);
			else
				typeDelay = Time.time + textSpeed;
			// Advances one raw character, markup included.
			letterCounter++;
		}
	}
		

// ------------------- FUNCTIONS --------------------------

	// Adds the next sentences
	public bool skipSentence()
	{
		// While sentences remain, both talking flags are cleared and the next sentence is shown;
		// returning true tells the caller the conversation goes on.
		if (textDialogue.Length-1 > currentSentence) {
			talking = false;
			NPCTalking = false;
			currentSentence++;
			SetNextSentence (textDialogue[currentSentence]);
			return true;
		}
		else {
			// After the last sentence the box closes and the interactable is told to continue and
			// to add its item; returns false.
			dBox.SetActive(false);
			dialogueActive = false;
			talking = false;
			NPCTalking = false;
			interactable.continueDialogue ();
			interactable.addItem ();
			return false;	
		}
			
	}

	// For setting up the dialogues.
	public void SetDialogues(string[] dialogue, GameObject NPCTransform, GameObject PlayerTransform,
		TrapRoomInteractable inter)
	{
		// Both GameObjects are kept so that later sentences can move the text above whoever
		// speaks.
		interactable = inter;
		textDialogue = dialogue;
		target1 = NPCTransform;
		target2 = PlayerTransform;

		dText.text = string.Empty;				// Setting the text box with the first setnence of the dialogue.
		// Builds the shown text from the first sentence, dropping markup and the digit after each
		// '['; '+' and '=' pick the speaker, and the last one in the line wins. For example,
		// "=[2Oh no]" shows "Oh no" with the NPC speaking, and a line with no marker keeps the
		// previous speaker.
		for (int c = 0; c < dialogue [0].Length; c++) {			
			if (dialogue [0] [c] != '*' && dialogue [0] [c] != '+' && dialogue [0] [c] != '=' && dialogue [0] [c] != '['
				&& dialogue [0] [c] != ']') {
				if (c > 0 && dialogue [0] [c - 1] == '[' && (dialogue [0] [c] == '1' || dialogue [0] [c] == '2' || dialogue [0] [c] == '3'
					|| dialogue [0] [c] == '4' || dialogue [0] [c] == '5' || dialogue [0] [c] == '6' || dialogue [0] [c] == '7')) {
				} else
					dText.text += dialogue [0] [c];
			} else{
				if (dialogue [0] [c] == '+')					// Check for who is talking.
					player = true;
				else if (dialogue [0] [c] == '=')
					player = false;
			}
		}
		currentSentence = 0;					// Resets all the dialogue variables.
		letterCounter = 0;
		// Player lines are white and sit above the player; NPC lines take the interactable's
		// textColor and sit above the NPC.
		if (player) {
			positionText (target2);
			talking = false;
			dText.color = Color.white;
		} else {
			positionText (target1);
			talking = false;
			dText.color = interactable.textColor;
		}
		dialogueActive = true;
		dBox.SetActive (true);
	}

	// Sets the textbox position above the player/NPC in questions heads.
	private void positionText(GameObject target) {
		// Converts the speaker's child TextPoint from world to screen coordinates and moves the
		// text there, keeping the text's own z.
		dText.transform.position = new Vector3 (Camera.main.WorldToScreenPoint(target.GetComponentInChildren<TextPoint>().transform.position).x,
			Camera.main.WorldToScreenPoint(target.GetComponentInChildren<TextPoint>().transform.position).y,
			dText.transform.position.z);
	}

	// Set the next sentence.
	public void SetNextSentence(string dialogue)
	{
		dText.text = string.Empty;
		// Uses the same filtering and speaker detection as the first sentence in SetDialogues.
		for (int c = 0; c < dialogue.Length; c++) {			
			if (dialogue [c] != '*' && dialogue [c] != '+' && dialogue [c] != '=' && dialogue [c] != '[' && dialogue [c] != ']') {
				if (c > 0 && dialogue [c - 1] == '[' && (dialogue [c] == '1' || dialogue [c] == '2' || dialogue [c] == '3'
				    || dialogue [c] == '4' || dialogue [c] == '5' || dialogue [c] == '6' || dialogue [c] == '7')) {
					continue;
				}
				dText.text += dialogue [c];
			}
			if (dialogue [c] == '+')					// Check for who is talking.
				player = true;
			else if (dialogue [c] == '=')
				player = false;
		}
		letterCounter = 0;						// Resets all the dialogue variables.
		dialogueActive = true;
		dBox.SetActive (true);
		// Unlike SetDialogues, this sets talking to true at once for a player line.
		if (player) {
			positionText (target2);
			talking = true;
			dText.color = Color.white;
		} else {
			positionText (target1);
			talking = false;
		dText.color = interactable.textColor;
		}
	}

	// Cancels the dialogue.
	public void cancelDialogue()
	{
		dBox.SetActive (false);						// Destroys the dialogue box.
		dialogueActive = false;
		talking = false;
		NPCTalking = false;

		// interactable is only set by SetDialogues, so the null check lets a cancel that comes
		// before any dialogue still close the box.
		if (interactable != null) {
			interactable.removeButtons (); // Removes the menu buttons.
		}

	}

	// For checking if the dialogue stuff is done.
	public bool IsSentenceDone()
	{
		// Returns true only when the last sentence is fully consumed, and then resets
		// letterCounter to 0; it returns false when no dialogue is loaded or more sentences
		// remain.
		if (textDialogue != null && textDialogue.Length > currentSentence) {
			if (letterCounter == textDialogue [currentSentence].Length) {
				if (textDialogue.Length - 1 > currentSentence) {
					return false;
				} else {
					letterCounter = 0;
					return true;
				}
			}
		}
		return false;
	}
}
