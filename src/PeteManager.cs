/*
 * Runs a conversation made of marked-up sentences: SetDialogues stores them and shows the first,
 * skipSentence moves on through SetNextSentence or ends the conversation, and cancelDialogue
 * closes it early. Each shown sentence has its markers stripped and is placed over the speaker's
 * TextPoint. typeWriter, run from Update, then walks the raw sentence one character per textSpeed
 * seconds to set the talking flags, play a word sound and change emotions. The shared player flag,
 * set by '+' and '=' markers, decides which speaker each step applies to, and it carries over to a
 * sentence that has no marker. SetDialogues must run before skipSentence is called or
 * dialogueActive is set, since both read textDialogue and interactable.
 */
using UnityEngine;
using UnityEngine.UI;


public class PeteManager : MonoBehaviour
{
    public GameObject dBox;

    public Text dText;

    public AudioClip talkNoise;

    public bool dialogueActive;

    /// <summary>
    /// Seconds between steps of typeWriter through the raw sentence.
    /// </summary>
    public float textSpeed = 0.05f;

    /// <summary>
    /// Largest pitch offset either way, so with 0.03 the player's pitch falls between 0.97 and
    /// 1.03.
    /// </summary>
    public float funkiness = 0.03f;

    string[] textDialogue;

    /// <summary>
    /// Time.time value that the next typeWriter step waits for.
    /// </summary>
    float typeDelay;

    /// <summary>
    /// Index into the raw sentence, markers included, not into the stripped text in dText.
    /// </summary>
    int letterCounter;

    AudioSource source;

    public string Emotion = "Normal";

    [HideInInspector]
    public float NPCPitch;

    [HideInInspector]
    public bool angry;

    int currentSentence = 0;

    public bool talking;

    public bool NPCTalking;

    /// <summary>
    /// True while the current sentence is spoken by the player, whose box sits over target2; false
    /// for the character over target1.
    /// </summary>
    bool player = false;

    PeteInteractable interactable;

    PeteClam clamMan;

    GameObject target1;

    GameObject target2;

    private void Awake()
    {
        source = GetComponent<AudioSource>();
    }

    // Update is called once per frame
    void Update()
    {
        // Looked up every frame, so typeWriter sets emotions on whichever PeteClam exists at that
        // moment.
        clamMan = FindObjectOfType<PeteClam>();
        if (dialogueActive)
        {
            typeWriter();
        }
    }

    void typeWriter()
    {
        // Once the whole raw sentence has been walked, only the current speaker's talking flag is
        // cleared, and it stays cleared until the next sentence.
        if(letterCounter == textDialogue[currentSentence].Length)
        {
            if (player)
                talking = false;
            else
                NPCTalking = false;
        }
        else if (typeDelay < Time.time)
        {
            // Punctuation, spaces and markers count as pauses in speech, so the flag flickers off
            // between words.
            if (textDialogue[currentSentence][letterCounter] != '.' && textDialogue[currentSentence][letterCounter] != ' ' && textDialogue[currentSentence][letterCounter] != '?' && textDialogue[currentSentence][letterCounter] != '*' && textDialogue[currentSentence][letterCounter] != '=' && textDialogue[currentSentence][letterCounter] != '+')
            {
                if (player)
                    talking = true;
                else
                    NPCTalking = true;
            }
            else
            {
                if (player)
                    talking = false;
                else
                    NPCTalking = false;
            }

            if(letterCounter > 0)
            {
                // A sound plays on the first character of each word, meaning after a space or
                // right after a speaker marker, unless that character is a full stop.
                if (textDialogue[currentSentence][letterCounter - 1] == ' ' || ((textDialogue[currentSentence][letterCounter - 1] == '=' || textDialogue[currentSentence][letterCounter - 1] == '+') && textDialogue[currentSentence][letterCounter] != '.'))
                {
                    if (player)
                    {
                        // Volume is randomised between 1 and 2 for every word sound.
                        float v = UnityEngine.Random.Range(1f, 2f);
                        source.pitch = 1f + UnityEngine.Random.Range(-funkiness, funkiness);
                        source.PlayOneShot(talkNoise, v);
                    }
                    else
                    {
                        float v = UnityEngine.Random.Range(1f, 2f);
                        // With NPCPitch 1.2 and funkiness 0.03 the character's pitch falls between
                        // 1.17 and 1.23.
                        source.pitch = NPCPitch + UnityEngine.Random.Range(-funkiness, funkiness);
                        source.PlayOneShot(talkNoise, v);
                    }
                }
            }

            if (player)
            {
                // The digit after '[' picks the emotion; digits 4 to 7 are stripped from the shown
                // text but change nothing here.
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
                    // ']' ends an emotion span and puts the face back to Normal.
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
                typeDelay = Time.time + textSpeed * 2;
            else
                typeDelay = Time.time + textSpeed;

            letterCounter += 1;
        }
    }

    public bool skipSentence()
    {
        // True when at least one more sentence follows the current one.
        if (textDialogue.Length - 1 > currentSentence)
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
            // After the last sentence the interactable is told to go on and to add its item.
            interactable.continueDialogue();
            interactable.addItem();
            return false;
        }
    }

    public void SetDialogues(string[] dialogue, GameObject NPCTransform, GameObject PlayerTransform, PeteInteractable inter)
    {
        interactable = inter;
        textDialogue = dialogue;
        target1 = NPCTransform;
        target2 = PlayerTransform;
        dText.text = string.Empty;
        // Builds the shown text by dropping '*', '+', '=', '[', ']' and a digit 1 to 7 right after
        // '['; for example "=[2Oh no]" shows "Oh no", spoken by the character.
        for (int i = 0; i < dialogue[0].Length; i++)
        {
            if (dialogue[0][i] == '*' || dialogue[0][i] == '+' || dialogue[0][i] == '=' || dialogue[0][i] == '[' || dialogue[0][i] == ']')
            {
                if (dialogue[0][i] == '+')
                    player = true;
                else if (dialogue[0][i] == '=')
                    player = false;

            }
            else if (i > 0 && dialogue[0][i - 1] == '[' && (dialogue[0][i] == '1' || dialogue[0][i] == '2' || dialogue[0][i] == '3' || dialogue[0][i] == '4' || dialogue[0][i] == '5' || dialogue[0][i] == '6' || dialogue[0][i] == '7'))
            {
                //do nothing
            }
            else
                dText.text += dialogue[0][i];
        }
        // letterCounter restarts so typeWriter walks the new first sentence from its start.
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
            // The character's lines take the interactable's colour, while the player's lines are
            // always white.
            dText.color = interactable.textColor;
        }
        dialogueActive = true;
        dBox.SetActive(true);
    }

    void positionText(GameObject target)
    {
        // The box is placed once per sentence at the screen position of the target's TextPoint
        // child, keeping its own depth.
        dText.transform.position = new Vector3(Camera.main.WorldToScreenPoint(target.GetComponentInChildren<TextPoint>().transform.position).x, Camera.main.WorldToScreenPoint(target.GetComponentInChildren<TextPoint>().transform.position).y, dText.transform.position.z);
    }

    public void SetNextSentence(string dialogue)
    {
        dText.text = string.Empty;
        for (int i = 0; i < dialogue.Length; i++)
        {
            // Uses the same stripping as SetDialogues, so the last '+' or '=' in the sentence
            // decides the speaker.
            if (dialogue[i] == '*' || dialogue[i] == '+' || dialogue[i] == '=' || dialogue[i] == '[' || dialogue[i] == ']')
            {
                if (dialogue[i] == '+')
                    player = true;
                else if (dialogue[i] == '=')
                    player = false;

            }
            else if (i > 0 && dialogue[i - 1] == '[' && (dialogue[i] == '1' || dialogue[i] == '2' || dialogue[i] == '3' || dialogue[i] == '4' || dialogue[i] == '5' || dialogue[i] == '6' || dialogue[i] == '7'))
            {
                //do nothing
            }
            else
                dText.text += dialogue[i];                     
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
    
    public void cancelDialogue()
    {
        dBox.SetActive(false);
        dialogueActive = false;
        talking = false;
        NPCTalking = false;

        // interactable is only set by SetDialogues, so it can be null if the conversation was
        // cancelled before one started.
        if (interactable != null)
            interactable.removeButtons();
    }

    public bool IsSentenceDone()
    {
        // Only the final sentence can report done, and only after typeWriter has walked every
        // character of it.
        if (textDialogue != null && textDialogue.Length > currentSentence && letterCounter == textDialogue[currentSentence].Length)
        {
            if (textDialogue.Length - 1 > currentSentence)
                return false;
            else
            {
                // Resetting the counter makes this return true once per pass; while dialogueActive
                // stays set, typeWriter walks the final sentence again from its start.
                letterCounter = 0;
                return true;
            }
        }
        else
            return false;
    }
}
