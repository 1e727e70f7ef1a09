/*
 * Drives a bar conversation from an array of marked-up sentences. SetDialogues loads the array and
 * shows the whole first sentence with its markers removed; after that, each Update runs
 * typeWriter, which steps a counter through the raw sentence on a timer. As the counter passes
 * markers, they set the speaker ('+' for the player, '=' for the other character), set emotions
 * ('[' plus a digit, and ']'), and trigger a blip at each word start. skipSentence advances or
 * closes the dialogue and calls back the BarInteractable passed to SetDialogues, cancelDialogue
 * closes early, and IsSentenceDone reports when the last sentence has been stepped through.
 */
using UnityEngine;
using UnityEngine.UI;

public class BarManager : MonoBehaviour
{
    public GameObject dBox;
    public Text dText;

    /// <summary>
    /// Seconds between character steps in typeWriter.
    /// </summary>
    public float textSpeed = 0.05f;
    /// <summary>
    /// Half-width of the random pitch spread; with 0.03 the player's pitch lands between 0.97 and
    /// 1.03.
    /// </summary>
    public float funkiness = 0.03f;

    public AudioClip talkNoise;
    /// <summary>
    /// While true, Update runs typeWriter every frame; SetDialogues and SetNextSentence set it, and
    /// skipSentence and cancelDialogue clear it.
    /// </summary>
    public bool dialogueActive;

    private string[] textDialogue;
    /// <summary>
    /// Time.time after which the next character may be processed.
    /// </summary>
    private float typeDelay;
    /// <summary>
    /// Index into the raw sentence, markers included, so it can run past the visible text length;
    /// it equals the sentence length once stepping ends.
    /// </summary>
    private int letterCounter;

    private AudioSource source;

    private int currentSentence;

    /// <summary>
    /// Raised while the player's current character is a letter and lowered on pauses; NPCTalking
    /// does the same for the other character.
    /// </summary>
    public bool talking;
    public bool NPCTalking;

    /// <summary>
    /// Speaker of the current sentence, taken from the last '+' (player) or '=' (other character)
    /// seen when the sentence was loaded; a sentence with neither keeps the previous speaker.
    /// </summary>
    private bool player;

    public string Emotion = "Normal";

    private BarInteractable interactable;

    /// <summary>
    /// target1 is the other character's anchor and target2 the player's; positionText reads the
    /// TextPoint under each.
    /// </summary>
    private GameObject target1;
    private GameObject target2;

    /// <summary>
    /// Base pitch for the other character's blips, set from outside this class.
    /// </summary>
    [HideInInspector]
    public float NPCPitch;

    [HideInInspector]
    public bool angry;

    private BarClam clamMan;


	// Use this for initialization
	void Awake ()
    {
        source = GetComponent<AudioSource>();
	}
	
	// Update is called once per frame
	void Update ()
    {
        // Looked up every frame so the player's emotion markers reach whichever BarClam is in the
        // scene.
        clamMan = FindObjectOfType<BarClam>();

        if (dialogueActive)
        {
            typeWriter();
        }
	}

    void typeWriter()
    {
        // At the end of the sentence only the speaker's flag is lowered; the counter stays put, so
        // later frames do nothing until the sentence changes.
        if (letterCounter == textDialogue[currentSentence].Length)
        {
            if (player)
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
            // Letters count as speech; periods, spaces, question marks and the '*', '=' and '+'
            // markers count as pauses.
            if (textDialogue[currentSentence][letterCounter] != '.' &&
                 textDialogue[currentSentence][letterCounter] != ' ' &&
                 textDialogue[currentSentence][letterCounter] != '?' &&
                 textDialogue[currentSentence][letterCounter] != '*' &&
                 textDialogue[currentSentence][letterCounter] != '='&&
                 textDialogue[currentSentence][letterCounter] != '+')
            {
                if (player)
                {
                    talking = true;
                }
                else
                {
                    NPCTalking = true;
                }

            }
            else
            {
                if (player)
                {
                    talking = false;
                }
                else
                {
                    NPCTalking = false;
                }
            }

            if (letterCounter > 0)
            {
                // A blip plays on the first character after a space, and right after a speaker
                // marker unless that character is a period, so each word gets one sound. Example:
                // in "+Hi there" the blips fall on 'H' and 't'.
                if (textDialogue[currentSentence][letterCounter - 1] == ' ' || ((textDialogue[currentSentence][letterCounter - 1] == '=' || textDialogue[currentSentence][letterCounter - 1] == '+') && textDialogue[currentSentence][letterCounter] != '.'))
                {
                    if (player)
                    {
                        // vol goes to PlayOneShot as the volume scale (1 to 2), while
                        // source.pitch carries the small random tonal spread.
                        float vol = Random.Range(1f, 2f);
                        source.pitch = 1 + Random.Range(-funkiness, funkiness); ;
                        source.PlayOneShot(talkNoise, vol);
                    }
                    else
                    {
                        float vol = Random.Range(1f, 2f);
                        // Same spread as the player's, but centred on NPCPitch.
                        source.pitch = NPCPitch + Random.Range(-funkiness, funkiness);
                        source.PlayOneShot(talkNoise, vol);
                    }

                }
            }

            // The player's markers set the BarClam's emotion and the other character's set this
            // component's Emotion: '[' then 1, 2 or 3 picks an emotion, and ']' returns to Normal.
            if (player)
            {
                if (textDialogue[currentSentence][letterCounter] == '[' && textDialogue[currentSentence][letterCounter + 1] == '1')
                {
                    clamMan.Emotion = "Angry";
                }

                if (textDialogue[currentSentence][letterCounter] == '[' && textDialogue[currentSentence][letterCounter + 1] == '2')
                {
                    clamMan.Emotion = "Sad";
                }

                if (textDialogue[currentSentence][letterCounter] == '[' && textDialogue[currentSentence][letterCounter + 1] == '3')
                {
                    clamMan.Emotion = "Schocked";
                }

                if (textDialogue[currentSentence][letterCounter] == ']')
                {
                    clamMan.Emotion = "Normal";
                }
            }
            else
            {
                if (textDialogue[currentSentence][letterCounter] == '[' && textDialogue[currentSentence][letterCounter + 1] == '1')
                {
                    Emotion = "Angry";
                }

                if (textDialogue[currentSentence][letterCounter] == '[' && textDialogue[currentSentence][letterCounter + 1] == '2')
                {
                    Emotion = "Sad";
                }

                if (textDialogue[currentSentence][letterCounter] == '[' && textDialogue[currentSentence][letterCounter + 1] == '3')
                {
                    Emotion = "Thinking";
                }

                if (textDialogue[currentSentence][letterCounter] == ']')
                {
                    Emotion = "Normal";
                }
            }

            
            

            if (textDialogue[currentSentence][letterCounter] == ' ')
            {
                typeDelay = (Time.time + textSpeed * 2);
                
            }
            else
            {
                typeDelay = (Time.time + textSpeed);
            }

            letterCounter += 1;
            
        }
    }

    /// <summary>
    /// Moves on to the next sentence and returns true; on the last sentence it instead closes the
    /// box, calls the interactable's continueDialogue and then addItem, and returns false. It does
    /// not wait for the current sentence to finish stepping.
    /// </summary>
    public bool skipSentence()
    {
        // Example: with three sentences, calls at index 0 and 1 advance, and the call at index 2
        // ends the dialogue.
        if ((textDialogue.Length - 1) > currentSentence)
        {
            talking = false;
            NPCTalking = false;
            currentSentence += 1;
            SetNextSentence(textDialogue[currentSentence]);
            return true;
        }
        else
        {
            dBox.SetActive(false);
            dialogueActive = false;
            talking = false;
            NPCTalking = false;
            interactable.continueDialogue();
            interactable.addItem();
            return false;
        }
    }

    /// <summary>
    /// Starts a conversation: keeps the sentences, the interactable to call back and both anchors,
    /// shows the cleaned first sentence, and places and colours it by speaker. dialogue must hold
    /// at least one sentence.
    /// </summary>
    public void SetDialogues(string[] dialogue, GameObject NPCTransform, GameObject PlayerTransform, BarInteractable inter)
    {
        interactable = inter;
        textDialogue = dialogue;

        target1 = NPCTransform;
        target2 = PlayerTransform;

        dText.text = string.Empty;
        for (int i = 0; i < dialogue[0].Length; i++)
        {
            // '*', '+', '=', '[' and ']' are never shown; '+' and '=' also set the speaker, and
            // the last one in the sentence wins.
            if(dialogue[0][i] != '*' && dialogue[0][i] != '+' && dialogue[0][i] != '=' && dialogue[0][i] != '[' && dialogue[0][i] != ']')
            {
                // A digit 1 to 7 directly after '[' is an emotion code and is dropped. Example:
                // "+Hi [1there]" shows "Hi there", spoken by the player.
                if(i > 0 && dialogue[0][i-1] == '[' && (dialogue[0][i] == '1' || dialogue[0][i] == '2' || dialogue[0][i] == '3' || dialogue[0][i] == '4' || dialogue[0][i] == '5' || dialogue[0][i] == '6' || dialogue[0][i] == '7'))
                {
                    
                }
                else
                {
                    dText.text = dText.text + dialogue[0][i];
                }
            }
            else if(dialogue[0][i] == '+')
            {
                player = true;
            }
            else if(dialogue[0][i] == '=')
            {
                player = false;
            }
        }

        currentSentence = 0;
        letterCounter = 0;

        // Player text is white over the player's anchor; the other character's text uses the
        // interactable's textColor over its own anchor.
        if (player)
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
    /// Moves the text to the screen position of the TextPoint on the target or its children,
    /// keeping the text's own depth; this needs a main camera and such a TextPoint.
    /// </summary>
    void positionText(GameObject target)
    {
        dText.transform.position = new Vector3(Camera.main.WorldToScreenPoint(target.GetComponentInChildren<TextPoint>().transform.position).x,
                                                Camera.main.WorldToScreenPoint(target.GetComponentInChildren<TextPoint>().transform.position).y, dText.transform.position.z);
    }

    /// <summary>
    /// Shows a later sentence, cleaned of markers the same way as in SetDialogues, and resets the
    /// counter; the caller is responsible for currentSentence.
    /// </summary>
    public void SetNextSentence(string dialogue)
    {
        dText.text = string.Empty;
        for (int i = 0; i < dialogue.Length; i++)
        {
            if (dialogue[i] != '*' && dialogue[i] != '+' && dialogue[i] != '=' && dialogue[i] != '[' && dialogue[i] != ']')
            {
                if (i > 0 && dialogue[i - 1] == '[' && (dialogue[i] == '1' || dialogue[i] == '2' || dialogue[i] == '3' || dialogue[i] == '4' || dialogue[i] == '5' || dialogue[i] == '6' || dialogue[i] == '7'))
                {

                }
                else
                {
                    dText.text = dText.text + dialogue[i];
                }
            }
            if (dialogue[i] == '+')
            {
                player = true;
            }
            else if (dialogue[i] == '=')
            {
                player = false;
            }
        }

        letterCounter = 0;

        dialogueActive = true;
        dBox.SetActive(true);

        if (player)
        {
            positionText(target2);
            // Unlike SetDialogues, a player sentence here starts with talking already raised.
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
    /// Closes the box without advancing and, if an interactable was set, asks it to remove its
    /// buttons.
    /// </summary>
    public void cancelDialogue()
    {
        dBox.SetActive(false);
        dialogueActive = false;
        talking = false;
        NPCTalking = false;

        if (interactable != null)
        {
            interactable.removeButtons();
        }
    }

    /// <summary>
    /// True only when the last sentence has been stepped to its end; a finished earlier sentence
    /// returns false.
    /// </summary>
    public bool IsSentenceDone()
    {
        if (textDialogue != null && textDialogue.Length > currentSentence && letterCounter == textDialogue[currentSentence].Length)
        {
            if ((textDialogue.Length - 1) > currentSentence)
            {
                return false;
            }
            // Once the box has closed, resetting the counter makes a repeat call return false;
            // while the dialogue stays active the counter is left, so typeWriter does not walk
            // the last sentence again.
            if (!dialogueActive)
            {
                letterCounter = 0;
            }
            return true;
        }
        else
        {
            return false;
        }
    }
}
