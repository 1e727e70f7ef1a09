/*
 * Steps through an array of dialogue lines one raw character at a time, driving talk flags, talk
 * sounds and mood changes while the box already shows the whole cleaned line. SetDialogues must
 * run first: it stores the lines, both targets and the RBackInteractable, strips markers from the
 * first line into dText and picks the speaker. Update then calls typeWriter every frame while
 * dialogueActive is set. skipSentence advances or closes the dialogue, and IsSentenceDone tells
 * callers when the last line has been fully stepped. cancelDialogue closes the box at any point.
 */
using UnityEngine;
using UnityEngine.UI;

public class RBackRoomManager : MonoBehaviour {

    public GameObject dBox;
    public Text dText;

    public AudioClip talkNoise;

    public bool dialogueActive;

    /// <summary>
    /// Raw lines with markers: '+' makes the player speak, '=' the NPC, '*' is hidden, and '[' plus
    /// a digit opens a mood that ']' closes.
    /// </summary>
    string[] textDialogue;
    /// <summary>
    /// Time.time after which typeWriter may step to the next character.
    /// </summary>
    float typeDelay;
    public float textSpeed = 0.05f;
    public float funkiness = 0.03f;


    /// <summary>
    /// Index into the raw current line, not the displayed text, so markers take steps too.
    /// </summary>
    int letterCounter;

    AudioSource source;

    int currentSentence = 0;

    public bool talking = false;

    public bool NPCTalking = false;

    public string Emotion = "Normal";
    /// <summary>
    /// Speaker of the current line, set by the last '+' or '=' found when the line is loaded.
    /// </summary>
    bool player = false;

    private RBackInteractable interactable;

    private GameObject target1;
    private GameObject target2;

    /// <summary>
    /// Base pitch for NPC talk sounds; player sounds use 1 instead.
    /// </summary>
    [HideInInspector]
    public float NPCPitch;
    [HideInInspector]
    public bool angry;

    RBackRoomClam clamMan;

    void Awake()
    {
        source = GetComponent<AudioSource>();
    }

    void Update()
    {
        // Looked up every frame because the player-side mood markers in typeWriter write to this
        // RBackRoomClam.
        clamMan = FindObjectOfType<RBackRoomClam>();
        if (dialogueActive)
        {
            typeWriter();
        }
    }

    void typeWriter()
    {
        // At the end of the raw line only the current speaker's talk flag is cleared; the counter
        // stays here until a new line or IsSentenceDone resets it.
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

            // Periods, spaces, question marks and markers count as pauses, so the speaker's flag
            // is off for them and on for other characters.
            if (textDialogue[currentSentence][letterCounter] != '.' && textDialogue[currentSentence][letterCounter] != ' ' && textDialogue[currentSentence][letterCounter] != '?' && textDialogue[currentSentence][letterCounter] != '*' && textDialogue[currentSentence][letterCounter] != '=' && textDialogue[currentSentence][letterCounter] != '+')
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
            // A sound starts each word: after a space, or right after a speaker marker unless a
            // '.' follows. For "=Hi there" it plays on 'H' (after '=') and on 't' (after the
            // space), so twice.
            if (letterCounter > 0 && (textDialogue[currentSentence][letterCounter - 1] == ' ' || ((textDialogue[currentSentence][letterCounter - 1] == '=' || textDialogue[currentSentence][letterCounter - 1] == '+') && textDialogue[currentSentence][letterCounter] != '.')))
            {
                if (player)
                {
                    // Volume is random between 1 and 2, and pitch is 1 plus or minus funkiness, so
                    // 0.97 to 1.03 with the default 0.03.
                    float volume = UnityEngine.Random.Range(1f, 2f);
                    source.pitch = 1 + Random.Range(-funkiness, funkiness);
                    source.PlayOneShot(talkNoise, volume);
                }
                else
                {
                    // NPC sounds vary around NPCPitch by the same funkiness.
                    float volume = UnityEngine.Random.Range(1f, 2f);
                    source.pitch = NPCPitch + Random.Range(-funkiness, funkiness);
                    source.PlayOneShot(talkNoise, volume);
                }


            }
            //parse 
            if (player)
            {
                // Player lines set moods on the RBackRoomClam and NPC lines on this object's
                // Emotion: "[1" Angry, "[2" Sad, "[3" Schocked here but Thinking for the NPC, and
                // ']' back to Normal. In "=Hi [1there]" the NPC turns Angry at '[' and Normal at
                // ']'.
                if (textDialogue[currentSentence][letterCounter] == '[' && textDialogue[currentSentence][letterCounter + 1] == '1')
                {
                    //angry
                    clamMan.Emotion = "Angry";
                }
                if (textDialogue[currentSentence][letterCounter] == '[' && textDialogue[currentSentence][letterCounter + 1] == '2')
                {
                    //Sad
                    clamMan.Emotion = "Sad";
                }

                if (textDialogue[currentSentence][letterCounter] == '[' && textDialogue[currentSentence][letterCounter + 1] == '3')
                {
                    //Schocked
                    clamMan.Emotion = "Schocked";
                }


                if (textDialogue[currentSentence][letterCounter] == ']')
                {
                    //Normal
                    clamMan.Emotion = "Normal";
                }
            }
            else
            {
                if (textDialogue[currentSentence][letterCounter] == '[' && textDialogue[currentSentence][letterCounter + 1] == '1')
                {
                    //angry
                    Emotion = "Angry";
                }
                if (textDialogue[currentSentence][letterCounter] == '[' && textDialogue[currentSentence][letterCounter + 1] == '2')
                {
                    //Sad
                    Emotion = "Sad";
                }

                if (textDialogue[currentSentence][letterCounter] == '[' && textDialogue[currentSentence][letterCounter + 1] == '3')
                {
                    //Thinking
                    Emotion = "Thinking";
                }


                if (textDialogue[currentSentence][letterCounter] == ']')
                {
                    //Normal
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
    /// Returns true after moving to the next line. On the last line it closes the box, tells the
    /// interactable to continue and to add its item, and returns false.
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

    public void SetDialogues(string[] dialogue, GameObject NPCTransform, GameObject PlayerTransform, RBackInteractable inter)
    {
        interactable = inter;
        textDialogue = dialogue;
        target1 = NPCTransform;
        target2 = PlayerTransform;
        dText.text = string.Empty;


        // Builds the shown text: '*', '+', '=', '[' and ']' are dropped, and so is a digit 1 to 7
        // directly after '[', so "+[2Oh no]" shows "Oh no" with the player speaking.
        for (int i = 0; i < dialogue[0].Length; i++)
        {
            if(dialogue[0][i] != '*' && dialogue[0][i] != '+' && dialogue[0][i] != '=' && dialogue[0][i] != '[' && dialogue[0][i] != ']')
            {
                if (i > 0 && dialogue[0][i-1] == '[' && (dialogue[0][i] == '1' || dialogue[0][i] == '2' || dialogue[0][i] == '3' || dialogue[0][i] == '4' || dialogue[0][i] == '5' || dialogue[0][i] == '6' || dialogue[0][i] == '7'))
                {continue;}
                else
                {
                dText.text += dialogue[0][i];
                }
            }
            else if(dialogue[0][i] == '+')
            {
                // Player
                player = true;
            }
            else if(dialogue[0][i] == '=')
            {
                // NPC
                player = false;
            }
        }

        // Both counters restart so typeWriter begins at the first character of the first line.
        currentSentence = 0;
        letterCounter = 0;

        // Player lines sit over PlayerTransform in white, NPC lines over NPCTransform in the
        // interactable's textColor.
        if(player)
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
    /// Projects the target's TextPoint child to screen space through the main camera and keeps the
    /// text's own z.
    /// </summary>
    private void positionText(GameObject target)
    {
        dText.transform.position = new Vector3(Camera.main.WorldToScreenPoint(target.GetComponentInChildren<TextPoint>().transform.position).x, Camera.main.WorldToScreenPoint(target.GetComponentInChildren<TextPoint>().transform.position).y, dText.transform.position.z);
    }

    /// <summary>
    /// Strips markers and picks the speaker like SetDialogues for one line, but leaves
    /// currentSentence alone and sets talking to true for a player line.
    /// </summary>
    public void SetNextSentence(string dialogue)
    {
        dText.text = string.Empty;
        for (int i = 0; i < dialogue.Length; i++)
        {
            if(dialogue[i] != '*' && dialogue[i] != '+' && dialogue[i] != '=' && dialogue[i] != '[' && dialogue[i] != ']')
            {
                if(i > 0 && dialogue[i-1] == '[' && (dialogue[i] == '1' || dialogue[i] == '2' || dialogue[i] == '3' || dialogue[i] == '4' || dialogue[i] == '5' || dialogue[i] == '6' || dialogue[i] == '7'))
                {continue;}
                dText.text += dialogue[i];
            }
            if(dialogue[i] == '+')
            {
                // Player
                player = true;
            }
            else if(dialogue[i] == '=')
            {
                // NPC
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
    /// Unlike the end of skipSentence, this does not continue the interactable or add its item, and
    /// it checks interactable for null first.
    /// </summary>
    public void cancelDialogue()
    {
        dBox.SetActive(false);
        dialogueActive = false;
        talking = false;
        NPCTalking = false;
        if(interactable!= null)
        {
            interactable.removeButtons();
        }
    }

    /// <summary>
    /// True only when the last line has been stepped to its end; earlier or running lines, and a
    /// call before any dialogue is set, give false.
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
                        // After this reset the next call returns false until typeWriter reaches
                        // the end again.
                        letterCounter = 0;
                        return true;
                    }
                }
            }
        }
        return false;
    }
}
