/*
 * Speaks a single line. SayThisLine stores the line, shows it with its marks stripped and sets
 * dialogueActive, so Update calls typeWriter to step the raw line one character per textSpeed,
 * playing talk sounds and setting speaker flags and bracket moods. After the last character,
 * typeWriter calls stopTalking, which hides the box, clears the flags, resets Emotion and sets the
 * interactable animator's Thinking bool to false. Update also re-anchors the text every frame to
 * the speaker's target (target2 on player lines, target1 otherwise), so it follows that object.
 */
using UnityEngine;
using UnityEngine.UI;

public class SayLine : MonoBehaviour
{
    public GameObject dBox;
    public Text dText;
    public AudioClip talkNoise;
    public bool dialogueActive;
    public float textSpeed = 0.05f;
    /// <summary>
    /// Raw line with its marks, stepped character by character by typeWriter.
    /// </summary>
    public string textDialogue;
    private float typeDelay;
    private int letterCounter;
    private AudioSource source;
    private int currentSentence;
    public bool talking;
    public bool NPCTalking;

	public 	float funkiness = 0.03f;

	[HideInInspector]
	public float NPCPitch;

	private bool player;

	/// <summary>
	/// Set only by SayThisLine; stopTalking does nothing while it is null.
	/// </summary>
	OutsideBuildingInteractable1 interactable;

	public GameObject target1;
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
		clamMan = FindObjectOfType<OutsideBuildingClam1>();

        if (dialogueActive)
        {
            typeWriter();
        }
		// Whenever target1 is set, this keeps the text at the anchor SayThisLine chose: the
		// player's TextPoint on player lines, the NPC's otherwise.
		if(target1 != null)
        {
            positionText(player ? target2 : target1);
        }
    }


    /// <summary>
    /// Used to outpur text into the dialogue box letter by letter
    /// </summary>
    void typeWriter()
    {
		// Once every character has been stepped, stopTalking runs. With an interactable stored it
		// clears dialogueActive, so this happens on one frame only.
		if (letterCounter >= textDialogue.Length)
        {
			if(player == true)
            {
				talking = false;
            }
			else
            {
				NPCTalking = false;
            }

			stopTalking();
        }
        else if (typeDelay < Time.time)
        {
			// Pause characters ('.', ' ', '?', '*', '=', '+') clear the speaker's flag; all
			// others, including marks such as '[', raise it.
			if(textDialogue[letterCounter] != '.' && textDialogue[letterCounter] != ' ' && textDialogue[letterCounter] != '?' && textDialogue[letterCounter] != '*' && textDialogue[letterCounter] != '=' && textDialogue[letterCounter] != '+')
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
				// Sounds on the character after a space, or after '=' or '+' unless that character
				// is '.'. "=Hey you" sounds at 'H' and at 'y'.
				if(textDialogue[letterCounter - 1] == ' ' || (textDialogue[letterCounter - 1] == '=' || textDialogue[letterCounter - 1] == '+') && textDialogue[letterCounter] != '.')
				{
					if(player == true)
					{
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

			// '[' with '1' to '3' sets a mood and ']' restores Normal: the OutsideBuildingClam1's
			// mood on player lines, this Emotion on NPC lines.
			if(player == true)
            {
				if(textDialogue[letterCounter] == '[' && textDialogue[letterCounter + 1] == '1')
					{
						/*Choose Sprite 1*/
						clamMan.Emotion = "Angry";
					}
					if(textDialogue[letterCounter] == '[' && textDialogue[letterCounter + 1] == '2')
					{
						/*Choose Sprite 2*/
						clamMan.Emotion = "Sad";
					}
					if(textDialogue[letterCounter] == '[' && textDialogue[letterCounter + 1] == '3')
					{
						/*Choose Sprite 3*/
						clamMan.Emotion = "Schocked";
					}
					if(textDialogue[letterCounter] == ']')
					{
						/*Choose normal Sprite*/
						clamMan.Emotion = "Normal";
					}
			}
			else
			{
				if(textDialogue[letterCounter] == '[' && textDialogue[letterCounter + 1] == '1')
					{
						/*Choose Sprite 1*/
						Emotion = "Angry";
					}
					if(textDialogue[letterCounter] == '[' && textDialogue[letterCounter + 1] == '2')
					{
						/*Choose Sprite 2*/
						Emotion = "Sad";
					}
					if(textDialogue[letterCounter] == '[' && textDialogue[letterCounter + 1] == '3')
					{
						/*Choose Sprite 3*/
						Emotion = "Thinking";
					}
					if(textDialogue[letterCounter] == ']')
					{
						/*Choose normal Sprite*/
						Emotion = "Normal";
					}
			}

			if (textDialogue[letterCounter] == ' ')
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
    /// Ends the line and hides the dialogue box
    /// </summary>
    public bool stopTalking()
    {
        // Always returns false. Without an interactable the box stays shown and dialogueActive
        // stays true.
        if (interactable != null)
        {
			interactable.anim.SetBool("Thinking", false);
			dBox.SetActive(false);
			dialogueActive = false;
			talking = false;
			NPCTalking = false;
			Emotion = "Normal";
			return false;
        }
        else
        {
			return false;
        }
    }

    /// <summary>
    /// Sets the dialogue when the dialogue is first triggered
    /// </summary>
    /// <param name="dialogue"></param>
    public void SayThisLine(string dialogue, GameObject NPCTransform, GameObject PlayerTransform, OutsideBuildingInteractable1 inter)
    {
		// Shows the whole line at once with its marks stripped and restarts stepping at index 0.
		interactable = inter;
        textDialogue = dialogue;
		target1 = NPCTransform;
		target2 = PlayerTransform;
		dText.text = string.Empty;
		// Removes '*', '+', '=', '[' and ']', plus a digit from 1 to 7 right after '['; the last
		// '+' or '=' in the line decides the speaker.
		for(int t = 0; t < dialogue.Length; t++)
        {
			if(dialogue[t] != '*' && dialogue[t] != '+' && dialogue[t] != '=' && dialogue[t] != '[' && dialogue[t] != ']')
            {
				if(t > 0 && dialogue[t - 1] == '[')
                {
					if(dialogue[t] == '1' || dialogue[t] == '2' || dialogue[t] == '3' || dialogue[t] == '4')
                    {

                    }
					else if(dialogue[t] == '5' || dialogue[t] == '6' || dialogue[t] == '7')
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
			if(dialogue[t] == '+')
            {
				player = true;
            }
			else if(dialogue[t] == '=')
            {
				player = false;
            }
        }
		
        currentSentence = 0;
        letterCounter = 0;
		// The player's line is white at the player's TextPoint; the NPC's line uses the
		// interactable's textColor at the NPC's TextPoint.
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
	/// Puts dText at the screen projection of the target's TextPoint child, keeping dText's own z.
	/// </summary>
	void positionText(GameObject target)
    {
			dText.transform.position = new Vector3(Camera.main.WorldToScreenPoint(target.GetComponentInChildren<TextPoint>().transform.position).x, Camera.main.WorldToScreenPoint(target.GetComponentInChildren<TextPoint>().transform.position).y, dText.transform.position.z); // Calculates Text postition based on global target position
    }
}
