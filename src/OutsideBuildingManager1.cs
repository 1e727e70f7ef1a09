/*
 * Plays a conversation of several sentences in one dialogue box for an
 * OutsideBuildingInteractable1. SetDialogues stores the sentences and shows the first; while
 * dialogueActive is set, Update drives typeWriter, which walks the raw sentence one character per
 * step for talk sounds, speaker flags and bracket moods. skipSentence either moves to the next
 * sentence through SetNextSentence or, after the last, hides the box and calls continueDialogue
 * then addItem. '+' and '=' marks choose the player or the NPC as speaker, which sets the text's
 * anchor, its colour and the voice pitch.
 */
using UnityEngine;
using UnityEngine.UI;

public class OutsideBuildingManager1 : MonoBehaviour
{
    public GameObject dBox;
    public Text dText;
    public AudioClip talkNoise;
    /// <summary>
    /// True between SetDialogues and the end of the last sentence or cancelDialogue; typeWriter
    /// only runs while it is set.
    /// </summary>
    public bool dialogueActive;
    /// <summary>
    /// Delay in seconds before the next character step; the default 0.05 gives up to 20 steps per
    /// second, capped at one per frame.
    /// </summary>
    public float textSpeed = 0.05f;
    string[] textDialogue;
    private float typeDelay;
    /// <summary>
    /// Position in the raw sentence, marks included; when it equals that sentence's length the
    /// sentence is complete.
    /// </summary>
    private int letterCounter;
    private AudioSource source;
    private int currentSentence;
    public bool talking;
    public bool NPCTalking;

	/// <summary>
	/// Random pitch offset range; around a base pitch of 1 with 0.03, each sound lands between 0.97
	/// and 1.03.
	/// </summary>
	public 	float funkiness = 0.03f;

	[HideInInspector]
	public float NPCPitch;

	/// <summary>
	/// Speaker chosen by the last '+' (player) or '=' (NPC) mark seen; unchanged by a sentence with
	/// neither mark.
	/// </summary>
	private bool player;

	OutsideBuildingInteractable1 interactable;

	/// <summary>
	/// target1 holds the NPC object and target2 the player's; each needs a TextPoint child for
	/// positionText.
	/// </summary>
	GameObject target1;
	GameObject target2;

	[HideInInspector]
	public bool angry;

	OutsideBuildingClam1 clamMan;

	public string Emotion = "Normal";

    void Awake()
    {
        source = GetComponent<AudioSource>();
    }

    // Update is called once per frame
    void Update()
    {
		// Refreshed every frame so that player-line mood marks go to the OutsideBuildingClam1
		// currently in the scene.
		clamMan = FindObjectOfType<OutsideBuildingClam1>();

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
		// At the end of the sentence the current speaker's flag is cleared, and this repeats each
		// frame until the next sentence starts.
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
			// Only one character is stepped per call, and only after typeDelay. Pause characters
			// ('.', ' ', '?', '*', '=', '+') clear the speaker's flag; any other character raises
			// it.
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
				// The sound fires on the first character after a space, or after a '=' or '+' mark
				// unless that character is '.'. The '.' test binds only to the mark case. For "=Oh
				// no", sounds play at 'O' and at 'n'.
				if(textDialogue[currentSentence][letterCounter - 1] == ' ' || (textDialogue[currentSentence][letterCounter - 1] == '=' || textDialogue[currentSentence][letterCounter - 1] == '+') && textDialogue[currentSentence][letterCounter] != '.')
				{
					if(player == true)
					{
					// The volume scale is picked between 1 and 2, and the pitch is centred on 1
					// for the player or on NPCPitch for the NPC.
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

			// A '[' followed by '1' to '3' sets a mood and ']' sets Normal. Player lines change
			// the OutsideBuildingClam1's Emotion, whose third mood is Schocked; NPC lines change
			// this Emotion, whose third is Thinking.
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
        // With 2 sentences, the call at index 0 shows sentence 1 and returns true; the call at
        // index 1 ends the conversation and returns false.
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
			// Ending order: the interactable's next dialogue step first, then its item hand-over;
			// both use the interactable passed to SetDialogues.
			interactable.continueDialogue();
			interactable.addItem();
			return false;
        }
    }

    /// <summary>
    /// Sets the dialogue when the dialogue is first triggered
    /// </summary>
    /// <param name="dialogue"></param>
    public void SetDialogues(string[] dialogue, GameObject NPCTransform, GameObject PlayerTransform, OutsideBuildingInteractable1 inter)
    {
		// The first sentence appears in full, with marks removed, straight away; typeWriter then
		// starts on its raw characters from index 0.
		interactable = inter;
        textDialogue = dialogue;
		target1 = NPCTransform;
		target2 = PlayerTransform;
		dText.text = string.Empty;
		// Drops the marks '*', '+', '=', '[' and ']', plus a digit from 1 to 7 right after '[';
		// '+' and '=' also set the speaker. "+[2Sorry]" shows "Sorry" with the player speaking.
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
		// The player speaks in white at the player's TextPoint, and the NPC in the interactable's
		// textColor at its own TextPoint; talking is raised later by typeWriter.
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
	/// Moves dText to the screen projection of the target's TextPoint child, with no clamping, and
	/// keeps dText's z.
	/// </summary>
	void positionText(GameObject target)
    {
			dText.transform.position = new Vector3(Camera.main.WorldToScreenPoint(target.GetComponentInChildren<TextPoint>().transform.position).x, Camera.main.WorldToScreenPoint(target.GetComponentInChildren<TextPoint>().transform.position).y, dText.transform.position.z); // Calculates Text postition based on global target position
    }

    /// <summary>
    /// Expects currentSentence to have been advanced already by skipSentence; it only replaces the
    /// shown text, the speaker and the anchor and restarts stepping at index 0. A sentence without
    /// '+' or '=' keeps the last speaker.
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
            // A player sentence begins with talking set, before typeWriter has stepped any
            // character.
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
        // Closes early with no continueDialogue or addItem; removeButtons is only called once an
        // interactable has been stored.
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
    /// Returns true only once the final sentence has been fully stepped, and false before
    /// SetDialogues, while sentences remain, or mid-sentence.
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
				// This reset makes a second call return false until typeWriter reaches the end
				// again.
				letterCounter = 0;
				return true;
                }
            }
			return false;
        }
		return false;
    }
}
