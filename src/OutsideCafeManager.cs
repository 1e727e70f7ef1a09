/*
 * Plays one café conversation from an array of marked-up sentences. SetDialogues loads the array
 * and shows the first sentence. Each frame, Update runs typeWriter, which steps through the raw
 * characters of the current sentence to toggle the talking flags, play a sound at each word start
 * and set emotions from bracket markers. An outside caller uses skipSentence to move on through
 * SetNextSentence; after the last sentence it closes the box and has the interactable continue and
 * add its item. A '+' makes a sentence the player's and '=' the NPC's, which picks the text
 * anchor, colour, pitch and emotion target.
 */
using UnityEngine;
using UnityEngine.UI;

public class OutsideCafeManager : MonoBehaviour
{
    public GameObject dBox;
    public Text dText;
    public AudioClip talkNoise;
    public bool dialogueActive;
    public float textSpeed = 0.05f;
    string[] textDialogue;
    float typeDelay;
    int letterCounter;
    AudioSource source;
    int currentSentence;
    public bool talking;
    public bool NPCTalking;
    /// <summary>
    /// True while the current sentence is the player's, following the last '+' or '=' in it; it is
    /// never reset between dialogues, so a sentence with neither marker keeps the previous speaker.
    /// </summary>
    bool player;
    /// <summary>
    /// Half-width of the random pitch spread: with 0.03 the player's word sounds fall between 0.97
    /// and 1.03, and the NPC's fall around NPCPitch.
    /// </summary>
    public float funkiness = 0.03f;
    OutsideCafeInteractable interactable;
    GameObject target1;
    GameObject target2;
    [HideInInspector]
    public float NPCPitch;
    [HideInInspector]
    public bool angry;
    
    public string Emotion = "Normal";

    OutsideCafeClam clamMan;
    void Awake()
    {
        source = GetComponent<AudioSource>();
        
    }

    private void Update()
    {
        // Looked up every frame, so clamMan is whichever OutsideCafeClam exists now, or null if
        // none does.
        clamMan = FindObjectOfType<OutsideCafeClam>();
        if (dialogueActive)
        {
            typeWriter();
        }
    }

    void typeWriter()
    {
        // dText is never changed here, because the stripped sentence is already shown in full;
        // this routine only paces the talking flags, word sounds and emotions. After the last raw
        // character the speaker's flag drops and nothing more happens until the sentence changes.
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
            // Punctuation, spaces and speaker markers close the mouth for this tick; any other
            // character, brackets and digits included, opens it.
            if (textDialogue[currentSentence][letterCounter] != '.' && textDialogue[currentSentence][letterCounter] != ' ' &&
                textDialogue[currentSentence][letterCounter] != '?' && textDialogue[currentSentence][letterCounter] != '*' &&
                textDialogue[currentSentence][letterCounter] != '=' && textDialogue[currentSentence][letterCounter] != '+')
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
            // A sound plays when the previous raw character is a space, or a speaker marker not
            // followed by '.'. In "+Hi there", 'H' after '+' and 't' after the space each trigger
            // one sound; index 0 never does.
            if (letterCounter > 0)
            {
                if (textDialogue[currentSentence][letterCounter - 1] == ' ' || ((textDialogue[currentSentence][letterCounter - 1] == '=' ||
                textDialogue[currentSentence][letterCounter - 1] == '+') && textDialogue[currentSentence][letterCounter] != '.'))
                {
                    if (player)
                    {
                        float vol = UnityEngine.Random.Range(1f, 2f);
                        source.pitch = 1 + UnityEngine.Random.Range(-funkiness, funkiness);
                        source.PlayOneShot(talkNoise, vol);
                    }
                    else
                    {
                        float vol = UnityEngine.Random.Range(1f, 2f);
                        source.pitch = NPCPitch + UnityEngine.Random.Range(-funkiness, funkiness);
                        source.PlayOneShot(talkNoise, vol);
                    }
                }
            }
            // Player lines set clamMan's Emotion and NPC lines set this manager's own. '['
            // followed by 1, 2 or 3 picks the emotion and ']' restores "Normal", so in "[2sorry]"
            // the sad face lasts while "sorry" is paced.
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
                typeDelay = Time.time + textSpeed * 2;
            }
            else
            {
                typeDelay = Time.time + textSpeed;
            }
            letterCounter++;
        }
    }

    /// <summary>
    /// Returns true after loading the next sentence and false once the last one is passed. In that
    /// case the box hides and pacing stops before continueDialogue and addItem run. Both flags are
    /// cleared first so neither speaker keeps talking across sentences.
    /// </summary>
    public bool skipSentence()
    {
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
            interactable.continueDialogue();
            interactable.addItem();
            return false;
        }
    }

    /// <summary>
    /// inter must be set, since NPC lines read its textColor, and both target objects need a
    /// TextPoint child for positionText.
    /// </summary>
    public void SetDialogues(string[] dialogue, GameObject NPCTransform, GameObject PlayerTransform, OutsideCafeInteractable inter)
    {
        interactable = inter;
        textDialogue = dialogue;
        target1 = NPCTransform;
        target2 = PlayerTransform;
        dText.text = string.Empty;
        // Strips markup for display: '*', '+', '=', '[', ']' and a digit 1 to 7 right after '['
        // are dropped, so "=[1Go away]" shows "Go away" with the NPC speaking. Digits 4 to 7
        // vanish, but typeWriter gives them no emotion.
        for (int i = 0; i < dialogue[0].Length; i++)
        {
            if (dialogue[0][i] != '*' && dialogue[0][i] != '+' && dialogue[0][i] != '=')
            {
                if (dialogue[0][i] != '[' && dialogue[0][i] != ']')
                {
                    if (i > 0 && dialogue[0][i-1] == '[' && (dialogue[0][i] == '1' || dialogue[0][i] == '2' || dialogue[0][i] == '3' || dialogue[0][i] == '4' || dialogue[0][i] == '5' || dialogue[0][i] == '6' || dialogue[0][i] == '7'))
                    {
                        
                    }
                    else
                    {
                        dText.text += dialogue[0][i];
                    }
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
    /// Converts the TextPoint's world position to screen space and keeps the text's own z. It runs
    /// once per sentence, so the text does not follow a speaker who moves.
    /// </summary>
    void positionText(GameObject target)
    {
        dText.transform.position = new Vector3(Camera.main.WorldToScreenPoint(target.GetComponentInChildren<TextPoint>().transform.position).x,
                                    Camera.main.WorldToScreenPoint(target.GetComponentInChildren<TextPoint>().transform.position).y,dText.transform.position.z);
    }

    /// <summary>
    /// currentSentence must already point at this sentence; the same stripping as for the first one
    /// applies and pacing restarts at letterCounter 0. Player lines start with talking already
    /// true, which typeWriter adjusts on its first tick.
    /// </summary>
    public void SetNextSentence(string dialogue)
    {
        dText.text = string.Empty;
        for (int i = 0; i < dialogue.Length; i++)
        {
            if (dialogue[i] != '*' && dialogue[i] != '+' && dialogue[i] != '=')
            {
                if (dialogue[i] != '[' && dialogue[i] != ']')
                {
                    if (i > 0 && dialogue[i - 1] == '[' && (dialogue[i] == '1' || dialogue[i] == '2' || dialogue[i] == '3' || dialogue[i] == '4' || dialogue[i] == '5' || dialogue[i] == '6' || dialogue[i] == '7'))
                    {

                    }
                    else
                    {
                        dText.text += dialogue[i];
                    }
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
    /// Ends without continueDialogue or addItem, so no item is granted; textDialogue and
    /// currentSentence stay as they were. removeButtons runs only if a dialogue was loaded before.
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
    /// True only once the final sentence is fully paced; earlier finished sentences and a missing
    /// array give false. On true letterCounter goes back to 0, so while dialogueActive is still
    /// true typeWriter paces the last sentence again from its start.
    /// </summary>
    public bool IsSentenceDone()
    {
        if (textDialogue != null)
        {
            if (textDialogue.Length > currentSentence)
            {
                if (letterCounter == textDialogue[currentSentence].Length)
                {
                    if (textDialogue.Length - 1 > currentSentence)
                    {
                        return false;
                    }
                    else
                    {
                        letterCounter = 0;
                        return true;
                    }
                }
            }
        }
        return false;
    }
}
