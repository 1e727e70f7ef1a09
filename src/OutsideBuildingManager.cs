/*
 * Runs a multi-sentence conversation in one dialogue box. SetDialogues stores the sentences and
 * shows the first, then Update calls typeWriter each frame to step through the raw sentence one
 * character at a time, playing talk sounds, raising the talking flags and setting moods from
 * bracket marks. The caller advances with skipSentence, which shows the next sentence through
 * SetNextSentence; after the last sentence it closes the box and calls the interactable's
 * continueDialogue and addItem. The marks '+' and '=' pick the player or the NPC as speaker, which
 * decides where positionText puts the text, its colour and the voice pitch.
 */
using UnityEngine;
using UnityEngine.UI;

public class OutsideBuildingManager : MonoBehaviour
{
    public GameObject dBox;
    public Text dText;
    public AudioClip talkNoise;
    /// <summary>
    /// Set by SetDialogues or SetNextSentence and cleared by skipSentence after the last sentence
    /// or by cancelDialogue; Update only steps typeWriter while it is true.
    /// </summary>
    public bool dialogueActive;
    /// <summary>
    /// Seconds between character steps; 0.05 allows at most 20 steps per second, and never more
    /// than one per frame.
    /// </summary>
    public float textSpeed = 0.05f;
    /// <summary>
    /// Raw sentences with their marks still in them, indexed by currentSentence.
    /// </summary>
    string[] textDialogue;
    private float typeDelay;
    /// <summary>
    /// Index into the raw current sentence, marks included, not into the shown text; it equals the
    /// sentence length once the whole sentence has been stepped.
    /// </summary>
    private int letterCounter;
    private AudioSource source;
    private int currentSentence;
    /// <summary>
    /// Player speaking flag; NPCTalking below is the NPC's, and typeWriter only ever changes the
    /// flag of the current speaker.
    /// </summary>
    public bool talking;
    public bool NPCTalking;

	/// <summary>
	/// Half-width of the random pitch spread; 0.03 around a base of 1 gives pitches between 0.97
	/// and 1.03.
	/// </summary>
	public 	float funkiness = 0.03f;

	[HideInInspector]
	public float NPCPitch;

	/// <summary>
	/// Current speaker: true after a '+' mark, false after '='; it carries over to a sentence that
	/// has neither mark.
	/// </summary>
	private bool player;

	OutsideBuildingInteractable interactable;

	/// <summary>
	/// target1 is the NPC and target2 the player; positionText needs a TextPoint in each one's
	/// children.
	/// </summary>
	GameObject target1;
	GameObject target2;

	[HideInInspector]
	public bool angry;

	OutsideBuildingClam clamMan;

	/// <summary>
	/// NPC mood, changed by mood marks during NPC lines.
	/// </summary>
	public string Emotion = "Normal";

    void Awake()
    {
        source = GetComponent<AudioSource>();
    }

    // Update is called once per frame
    void Update()
    {
		// Looked up again every frame before typeWriter runs, so mood marks on player lines reach
		// whichever OutsideBuildingClam is in the scene now.
		clamMan = FindObjectOfType<OutsideBuildingClam>();

        if (dialogueActive)
        {
            typeWriter();
        }
    }


    /// <summary>
    /// Used to outpur text into the dialogue box letter by letter
    /// </summary>
    void typeWriter()
    {
		// When the sentence has been fully stepped, the current speaker's flag is cleared on every
		// frame until another sentence is set.
		if (letterCounter == textDialogue[currentSentence].Length)
        {
			if(player == true)
            {
				talking = false;
            }
			else
            {
				NPCTalking = false;
            }
        }
        else if (typeDelay < Time.time)
        {
			// This step only runs once typeDelay has passed. '.', ' ', '?', '*', '=' and '+' clear
			// the speaker's flag, while every other character, including '[', ']' and digits,
			// raises it.
			if(textDialogue[currentSentence][letterCounter] != '.' && textDialogue[currentSentence][letterCounter] != ' ' && textDialogue[currentSentence][letterCounter] != '?' && textDialogue[currentSentence][letterCounter] != '*' && textDialogue[currentSentence][letterCounter] != '=' && textDialogue[currentSentence][letterCounter] != '+')
            {
				if(player == true)
                {
					talking = true;
                }
				else
                {
					NPCTalking = true;
                }
            }
			else if (player == true)
            {
				talking = false;
            }
			else
            {
				NPCTalking = false;
            }

			if(letterCounter > 0)
			{
				// A sound plays on the character after a space, or on the character after a '=' or
				// '+' mark unless it is '.'. Because && binds tighter than ||, the '.' test
				// applies only to the mark case. Example: "+Hi there" sounds at 'H' (after '+')
				// and at 't' (after the space).
				if(textDialogue[currentSentence][letterCounter - 1] == ' ' || (textDialogue[currentSentence][letterCounter - 1] == '=' || textDialogue[currentSentence][letterCounter - 1] == '+') && textDialogue[currentSentence][letterCounter] != '.')
				{
					if(player == true)
					{
					// The volume scale is random between 1 and 2; the player's voice centres on
					// pitch 1 and the NPC's on NPCPitch.
					float vol = Random.Range(1f, 2f);
					source.pitch = 1f + Random.Range(-funkiness, funkiness);
					source.PlayOneShot(talkNoise, vol);
					}
					else
					{
					float vol = Random.Range(1f, 2f);
					source.pitch = NPCPitch + Random.Range(-funkiness, funkiness);
					source.PlayOneShot(talkNoise, vol);
					}
				}
			}

			// '[' followed by '1', '2' or '3' sets a mood, and ']' returns it to Normal. On player
			// lines the OutsideBuildingClam's Emotion changes, with Schocked as the third mood; on
			// NPC lines this component's Emotion changes, with Thinking as the third.
			if(player == true)
            {
				if(textDialogue[currentSentence][letterCounter] == '[' && textDialogue[currentSentence][letterCounter + 1] == '1')
					{
						/*Choose Sprite 1*/
						clamMan.Emotion = "Angry";
					}
					if(textDialogue[currentSentence][letterCounter] == '[' && textDialogue[currentSentence][letterCounter + 1] == '2')
					{
						/*Choose Sprite 2*/
						clamMan.Emotion = "Sad";
					}
					if(textDialogue[currentSentence][letterCounter] == '[' && textDialogue[currentSentence][letterCounter + 1] == '3')
					{
						/*Choose Sprite 3*/
						clamMan.Emotion = "Schocked";
					}
					if(textDialogue[currentSentence][letterCounter] == ']')
					{
						/*Choose normal Sprite*/
						clamMan.Emotion = "Normal";
					}
			}
			else
			{
				if(textDialogue[currentSentence][letterCounter] == '[' && textDialogue[currentSentence][letterCounter + 1] == '1')
					{
						/*Choose Sprite 1*/
						Emotion = "Angry";
					}
					if(textDialogue[currentSentence][letterCounter] == '[' && textDialogue[currentSentence][letterCounter + 1] == '2')
					{
						/*Choose Sprite 2*/
						Emotion = "Sad";
					}
					if(textDialogue[currentSentence][letterCounter] == '[' && textDialogue[currentSentence][letterCounter + 1] == '3')
					{
						/*Choose Sprite 3*/
						Emotion = "Thinking";
					}
					if(textDialogue[currentSentence][letterCounter] == ']')
					{
						/*Choose normal Sprite*/
						Emotion = "Normal";
					}
			}

			if (textDialogue[currentSentence][letterCounter] == ' ')
			{
				typeDelay = Time.time + (textSpeed * 2);
			}
			else
			{
				typeDelay = Time.time + (textSpeed);
			}
			letterCounter++;
		}
	}

    /// <summary>
    /// Skip a sentence
    /// </summary>
    public bool skipSentence()
    {
        // More sentences remain while the index is below Length - 1. With 3 sentences, calls at
        // index 0 and 1 advance and return true; the call at index 2 closes the box and returns
        // false.
        if (textDialogue.Length - 1 > currentSentence)
        {
			talking = false;
			NPCTalking = false;
            currentSentence++;
            SetNextSentence(textDialogue[currentSentence]);
			return true;
        }
        else
        {
			dBox.SetActive(false);
			dialogueActive = false;
			talking = false;
			NPCTalking = false;
			// The ending runs the stored interactable's next dialogue step before its item
			// hand-over; it needs SetDialogues to have stored that interactable.
			interactable.continueDialogue();
			interactable.addItem();
			return false;
        }
    }

    /// <summary>
    /// Sets the dialogue when the dialogue is first triggered
    /// </summary>
    /// <param name="dialogue"></param>
    public void SetDialogues(string[] dialogue, GameObject NPCTransform, GameObject PlayerTransform, OutsideBuildingInteractable inter)
    {
		// The whole first sentence is shown at once with its marks stripped; typeWriter then steps
		// the raw sentence from index 0.
		interactable = inter;
        textDialogue = dialogue;
		target1 = NPCTransform;
		target2 = PlayerTransform;
		dText.text = string.Empty;
		// Strips '*', '+', '=', '[' and ']', and also drops a digit from 1 to 7 that follows '[';
		// any other character after '[' is kept. Example: "=[1Go away]" shows "Go away" and leaves
		// player false.
		for(int t = 0; t < dialogue[0].Length; t++)
        {
			if(dialogue[0][t] != '*' && dialogue[0][t] != '+' && dialogue[0][t] != '=' && dialogue[0][t] != '[' && dialogue[0][t] != ']')
            {
				if(t > 0 && dialogue[0][t - 1] == '[')
                {
					if(dialogue[0][t] == '1' || dialogue[0][t] == '2' || dialogue[0][t] == '3' || dialogue[0][t] == '4')
                    {

                    }
					else if(dialogue[0][t] == '5' || dialogue[0][t] == '6' || dialogue[0][t] == '7')
						{

						}
					else
						{
							dText.text += dialogue[0][t];
						}
				}
				else
                {
                    dText.text += dialogue[0][t];
                }
			}
			else if(dialogue[0][t] == '+')
            {
				player = true;
            }
			else if(dialogue[0][t] == '=')
            {
				player = false;
            }
        }
		
        currentSentence = 0;
        letterCounter = 0;
		// Player lines sit at the player's TextPoint in white, and NPC lines at the NPC's
		// TextPoint in the interactable's textColor. talking starts false here and is raised by
		// typeWriter.
		if(player == true)
		{
            positionText(target2);
            talking = false;
            dText.color = Color.white;
		}
		else
        {
            positionText(target1);
			talking = false;
            dText.color = interactable.textColor;
        }
        dialogueActive = true;
        dBox.SetActive(true);
    }

	/// <summary>
	/// Places dText at the screen projection of the target's TextPoint child and keeps dText's own
	/// z.
	/// </summary>
	void positionText(GameObject target)
    {
        // A world x beyond 5.19 is clamped to 5.19 before projecting for the screen x, while the
        // screen y comes from the unclamped point. A TextPoint at x 7 is placed as if at x 5.19.
        if (target.GetComponentInChildren<TextPoint>().transform.position.x > 5.19)
        {
			dText.transform.position = new Vector3(Camera.main.WorldToScreenPoint(new Vector3(5.19f, target.GetComponentInChildren<TextPoint>().transform.position.y, target.GetComponentInChildren<TextPoint>().transform.position.z)).x, Camera.main.WorldToScreenPoint(target.GetComponentInChildren<TextPoint>().transform.position).y, dText.transform.position.z); // Calculates Text postition based on global target position
        }
        else
        {
			dText.transform.position = new Vector3(Camera.main.WorldToScreenPoint(target.GetComponentInChildren<TextPoint>().transform.position).x, Camera.main.WorldToScreenPoint(target.GetComponentInChildren<TextPoint>().transform.position).y, dText.transform.position.z); // Calculates Text postition based on global target position
        }
    }

    /// <summary>
    /// Shows the given sentence stripped of marks, as SetDialogues does, and restarts typeWriter at
    /// index 0. It does not change currentSentence, which skipSentence advances first. If the
    /// sentence has no '+' or '=', the previous speaker stays.
    /// </summary>
    public void SetNextSentence(string dialogue)
    {
        dText.text = string.Empty;
        for (int t = 0; t < dialogue.Length; t++)
        {
            if (dialogue[t] != '*' && dialogue[t] != '+' && dialogue[t] != '=' && dialogue[t] != '[' && dialogue[t] != ']')
            {
                if (t > 0 && dialogue[t - 1] == '[')
                {
                    if (dialogue[t] == '1' || dialogue[t] == '2' || dialogue[t] == '3' || dialogue[t] == '4')
                    {

                    }
                    else if (dialogue[t] == '5' || dialogue[t] == '6' || dialogue[t] == '7')
                    {

                    }
                    else
                    {
                        dText.text += dialogue[t];
                    }
                }
                else
                {
                    dText.text += dialogue[t];
                }
            }
            if (dialogue[t] == '+')
            {
                player = true;
            }
            else if (dialogue[t] == '=')
            {
                player = false;
            }
        }

        letterCounter = 0;
        dialogueActive = true;
        dBox.SetActive(true);
        if (player == true)
        {
            positionText(target2);
            // A player sentence starts with talking already true here, whereas SetDialogues starts
            // it false.
            talking = true;
            dText.color = Color.white;
        }
        else
        {
            positionText(target1);
            talking = false;
            dText.color = interactable.textColor;
        }
    }

    /// <summary>
    /// Used to cancel dialogue at any time
    /// </summary>
    public void cancelDialogue()
    {
        // Closes the box without continueDialogue or addItem; removeButtons only runs once
        // SetDialogues has stored an interactable.
        dBox.SetActive(false);
        dialogueActive = false;
		talking = false;
		NPCTalking = false;
		if(interactable != null)
        {
			interactable.removeButtons();
        }
    }

    /// <summary>
    /// True only when the last sentence has been fully stepped. A finished earlier sentence gives
    /// false, and so does a null textDialogue before SetDialogues.
    /// </summary>
    public bool IsSentenceDone()
    {
        if(textDialogue != null)
        {
            if(textDialogue.Length > currentSentence && letterCounter == textDialogue[currentSentence].Length)
            {
				if (textDialogue.Length - 1 > currentSentence)
				{
					return false;
				}
				else
                {
				// Resetting the counter means a repeated call returns false until typeWriter
				// reaches the end again.
				letterCounter = 0;
				return true;
                }
            }
			return false;
        }
		return false;
    }
}
