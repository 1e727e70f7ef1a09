/*
 * Runs one café conversation from an array of sentences carrying inline markers. SetDialogues
 * displays the first sentence and starts pacing. Update then calls typeWriter every frame, which
 * walks the raw characters of the current sentence one per tick to switch mouth flags, sound word
 * starts and apply bracket emotions. An outside caller uses skipSentence to move on; past the
 * final sentence it hides the box and hands control to OutsideCafeInteractable1 through
 * continueDialogue and addItem. '+' marks a player line and '=' an NPC line, which decides anchor,
 * colour, pitch and which emotion field changes.
 */
using UnityEngine;
using UnityEngine.UI;

public class OutsideCafeManager1 : MonoBehaviour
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
    /// Holds who speaks the current sentence and is set by its last '+' or '='. Nothing clears it
    /// when a new dialogue loads, so an unmarked sentence inherits the last speaker.
    /// </summary>
    bool player;
    /// <summary>
    /// Random pitch offset range: at the default 0.03 a player sound plays at 0.97 to 1.03, and an
    /// NPC sound plays at NPCPitch plus or minus 0.03.
    /// </summary>
    public float funkiness = 0.03f;
    OutsideCafeInteractable1 interactable;
    GameObject target1;
    GameObject target2;
    [HideInInspector]
    public float NPCPitch;
    [HideInInspector]
    public bool angry;

    public string Emotion = "Normal";
    OutsideCafeClam1 clamMan;

    void Awake()
    {
        source = GetComponent<AudioSource>();

    }

    private void Update()
    {
        // Searched again each frame, so clamMan tracks the OutsideCafeClam1 currently present, or
        // is null when there is none.
        clamMan = FindObjectOfType<OutsideCafeClam1>();
        if (dialogueActive)
        {
            typeWriter();
        }
    }

    void typeWriter()
    {
        // The displayed text was written whole when the sentence loaded and is not touched here;
        // this only times mouth flags, sounds and emotions per raw character. Once all are
        // consumed, the current speaker's flag goes false and stays so until another sentence
        // loads.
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
            // '.', '?', space and the speaker markers shut the mouth on this tick; everything
            // else, brackets and digits too, opens it.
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
            // The sound fires at the first letter after a space, or after '+' or '=' unless that
            // letter is '.'. For "=So, yes", 'S' after '=' and 'y' after the space each sound
            // once; the very first character cannot.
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
            // In player lines the markers drive clamMan's Emotion, and in NPC lines this object's
            // Emotion. For "[3what]", '[' with '3' gives "Schocked" or "Thinking", and the closing
            // ']' sets "Normal" again.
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
    /// True means the following sentence is now loaded. False means the conversation ended: the box
    /// is hidden and pacing stopped, then continueDialogue and addItem run in that order. Clearing
    /// both flags first keeps a mouth from staying open across sentences.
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
    /// inter must not be null because NPC lines take its textColor; each target must carry a
    /// TextPoint child.
    /// </summary>
    public void SetDialogues(string[] dialogue, GameObject NPCTransform, GameObject PlayerTransform, OutsideCafeInteractable1 inter)
    {
        interactable = inter;
        textDialogue = dialogue;
        target1 = NPCTransform;
        target2 = PlayerTransform;
        dText.text = string.Empty;
        // Hides markup from the first sentence: '*', '+', '=', brackets and a digit 1 to 7 right
        // after '[' are skipped, so "+[2Oh no]" shows "Oh no" as a player line. Digits 4 to 7 are
        // hidden yet map to no emotion in typeWriter.
        for (int i = 0; i < dialogue[0].Length; i++)
        {
            if (dialogue[0][i] != '*' && dialogue[0][i] != '+' && dialogue[0][i] != '=')
            {
                if (dialogue[0][i] != '[' && dialogue[0][i] != ']')
                {
                    if (i > 0 && dialogue[0][i - 1] == '[' && (dialogue[0][i] == '1' || dialogue[0][i] == '2' || dialogue[0][i] == '3' || dialogue[0][i] == '4' || dialogue[0][i] == '5' || dialogue[0][i] == '6' || dialogue[0][i] == '7'))
                    {

                    }
                    else
                    {
                        dText.text += dialogue[0][i];
                    }
                }
            }
            else if (dialogue[0][i] == '+')
            {
                player = true;
            }
            else if (dialogue[0][i] == '=')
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
    /// Places the text at the screen projection of the target's TextPoint, keeping its own z. It is
    /// called once per sentence, so later movement of the speaker is not followed.
    /// </summary>
    void positionText(GameObject target)
    {
        dText.transform.position = new Vector3(Camera.main.WorldToScreenPoint(target.GetComponentInChildren<TextPoint>().transform.position).x,
                                    Camera.main.WorldToScreenPoint(target.GetComponentInChildren<TextPoint>().transform.position).y, dText.transform.position.z);
    }

    /// <summary>
    /// The caller must have advanced currentSentence before this; it strips markup the same way and
    /// resets letterCounter to 0. For player lines talking begins true, and typeWriter settles it
    /// on its first tick.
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
    /// Closes without continueDialogue or addItem, so no item is given, and leaves textDialogue and
    /// currentSentence unchanged. removeButtons is skipped if no dialogue was ever loaded.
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
    /// Gives true only when the final sentence has been fully paced; a finished earlier sentence or
    /// a null array gives false. Returning true resets letterCounter to 0, so with dialogueActive
    /// still true typeWriter starts the last sentence over.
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
