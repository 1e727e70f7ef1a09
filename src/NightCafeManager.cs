/*
 * Drives a dialogue box from an array of sentences whose raw text carries markers: '+' or '='
 * marks a player or NPC line, '[' plus a digit and a closing ']' bracket an emotion, and '*' stays
 * hidden. SetDialogues must be called first. It stores the sentences, the two speaker objects and
 * the interactable, and shows the first sentence stripped of markers, placed over its speaker and
 * coloured. While dialogueActive is set, Update runs typeWriter each frame, which walks the raw
 * sentence one character at a time to drive the talking flags, voice blips and emotions.
 * IsSentenceDone and skipSentence let a caller advance, and the last skip hides the box and calls
 * back into the interactable.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class NightCafeManager : MonoBehaviour
{
    /// <summary>
    /// Seconds between two raw characters in typeWriter; since each frame handles at most one
    /// character, the frame time is also a lower bound.
    /// </summary>
    public float textSpeed = 0.05f;
    public GameObject dBox;
    public Text dText;
    public AudioClip talkNoise;

    /// <summary>
    /// Half-width of the random pitch jitter; with 0.03 a player blip plays at a pitch between 0.97
    /// and 1.03.
    /// </summary>
    public float funkiness = 0.03f;

    public bool dialogueActive;
    string[] textDialogue;

    /// <summary>
    /// Absolute Time.time before which typeWriter handles no further character.
    /// </summary>
    float typeDelay;
    /// <summary>
    /// Index into the raw sentence, markers included, not into the stripped text in dText; a
    /// sentence counts as finished when this equals the raw length.
    /// </summary>
    int letterCounter;

    AudioSource source;

    int currentSentence = 0;

    public bool talking = false;
    public bool NPCTalking = false;
    /// <summary>
    /// True for a player line, false for an NPC line; set by the last '+' or '=' in the sentence,
    /// and left unchanged by a sentence that has neither.
    /// </summary>
    bool player;

    public string Emotion = "Normal";

    NightCafeInteractable interactable;

    /// <summary>
    /// target1 is the NPC object and target2 the player object; both need a TextPoint in their
    /// children for positionText.
    /// </summary>
    GameObject target1;
    GameObject target2;

    [HideInInspector]
    public float NPCPitch;

    [HideInInspector]
    public bool angry;

    NightCafeClam clamMan;

    private void Awake()
    {
        source = GetComponent<AudioSource>();
    }

    // Update is called once per frame
    void Update()
    {
        // Looked up again each frame, so player-line emotion markers go to whichever NightCafeClam
        // exists at that time.
        clamMan = FindObjectOfType<NightCafeClam>();
        if (dialogueActive == true)
        {
            typeWriter();
        }

    }

    void typeWriter()
    {
        // At the end of the raw sentence only the current speaker's flag is cleared; the counter
        // stays put, so nothing more happens until the next sentence resets it.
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
            // Punctuation, spaces and marker characters clear the speaker's flag and any other
            // character sets it, so the flag toggles as the walk crosses words.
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

            if (letterCounter > 0)
            {
                // A blip plays on the first character of each word: after a space, or after a '+'
                // or '=' marker unless that character is a '.'. For "+Hi there" blips sound at 'H'
                // and at 't'.
                if ((textDialogue[currentSentence][letterCounter - 1] == ' ' || ((textDialogue[currentSentence][letterCounter - 1] == '=' || textDialogue[currentSentence][letterCounter - 1] == '+') &&
                    textDialogue[currentSentence][letterCounter] != '.')))
                {
                    if (player)
                    {
                        float vol = Random.Range(1f, 2f);
                        source.pitch = 1 + Random.Range(-funkiness, funkiness);
                        source.PlayOneShot(talkNoise, vol);
                    }
                    else
                    {
                        float vol = Random.Range(1f, 2f);
                        // NPC blips centre on NPCPitch instead of 1; both speakers use a random
                        // volume scale between 1 and 2.
                        source.pitch = NPCPitch + Random.Range(-funkiness, funkiness);
                        source.PlayOneShot(talkNoise, vol);
                    }
                }
            }

            //CHANGE EMOTION
            if (player)
            {
                // On a player line the markers change clamMan's expression: '[1' Angry, '[2' Sad,
                // '[3' Schocked, and ']' returns to Normal; other digits change nothing here.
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
                // On an NPC line the same markers set this object's own Emotion, with '[3' meaning
                // Thinking instead.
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
            
            //SET SPEED FOR SPACE
            if (textDialogue[currentSentence][letterCounter] == ' ')
            {
                typeDelay = Time.time + textSpeed*2;
            }
            else
            {
                typeDelay = Time.time + textSpeed;
            }

            // Each call handles exactly one raw character, so "+Hi there" needs nine calls spaced
            // at least textSpeed apart.
            letterCounter++;

        }

    }

    public bool skipSentence()//return true if there is more sentences, return false if there is not
    {
        // Moves on only while a later sentence exists; it does not check that the current one has
        // finished.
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
            //DIALOGUE IS OVER
            dBox.SetActive(false);
            // After the final sentence the box is hidden and typing stops before the interactable
            // is told to continue and then to add its item.
            dialogueActive = false;
            talking = false;
            NPCTalking = false;

            interactable.continueDialogue();

            interactable.addItem();

            return false;
        }
    }

    //first method to call when starting the interaction
    public void SetDialogues(string[] dialogue, GameObject NPCTransform, GameObject PlayerTransform, NightCafeInteractable inter)// this method is to set a new group of sentences
    {
        // dialogue must hold at least one sentence; only the first is shown here, and later ones
        // come through skipSentence.
        interactable = inter;
        textDialogue = dialogue; //the group of sentences by the new this interactable parameter
        target1 = NPCTransform;
        target2 = PlayerTransform;

        dText.text = string.Empty; //reset the group of sentences on the text
        // Builds the visible text by dropping '*', '+', '=', '[', ']' and any digit 1 to 7 right
        // after '['. For "+Hi [1there]" the box shows "Hi there" and player becomes true.
        for (int i = 0; i < dialogue[0].Length; i++)
        {
            if (dialogue[0][i] != '*' && dialogue[0][i] != '+' && dialogue[0][i] != '=' && dialogue[0][i] != '[' && dialogue[0][i] != ']')
            {
                if (i > 0 && dialogue[0][i - 1] == '[' && (dialogue[0][i] == '1' || dialogue[0][i] == '2' || dialogue[0][i] == '3' || dialogue[0][i] == '4' || dialogue[0][i] == '5' || dialogue[0][i] == '6' || dialogue[0][i] == '7'))
                {

                }
                else
                {
                    dText.text = dText.text + dialogue[0][i];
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
        letterCounter = 0; //counter of letters
        // Player lines sit over target2 in white, NPC lines over target1 in the interactable's
        // textColor.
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
        dialogueActive = true;//this activate the dialogue on game
        dBox.SetActive(true);
    }

    void positionText(GameObject target)
    {
        // Maps the target's TextPoint from world to screen space with the main camera and moves
        // the text there, keeping its own z.
        dText.transform.position = new Vector3(Camera.main.WorldToScreenPoint(target.GetComponentInChildren<TextPoint>().transform.position).x,
            Camera.main.WorldToScreenPoint(target.GetComponentInChildren<TextPoint>().transform.position).y, dText.transform.position.z);
    }

    public void SetNextSentence(string dialogue)
    {
        dText.text = string.Empty; //reset the group of sentences on the text
        // Same stripping and speaker rules as SetDialogues; the separate '+' and '=' checks behave
        // the same, since those characters never reach the append branch.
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

        dialogueActive = true;//this activate the dialogue on game
        dBox.SetActive(true);
        // Unlike SetDialogues, a player sentence here starts with talking already true.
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
    /// Closes the box like the end of skipSentence, but instead of continueDialogue and addItem it
    /// only asks the interactable to remove its buttons; the null check covers a cancel before any
    /// SetDialogues.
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
    /// Returns true only when the last sentence has been walked to its end, and false for a
    /// finished earlier sentence. A true result also sets letterCounter back to 0, so a second call
    /// right after returns false.
    /// </summary>
    public bool IsSentenceDone()//return true if the current sentence is completed, return false if not
    {
        if (textDialogue != null && textDialogue.Length > currentSentence && letterCounter == textDialogue[currentSentence].Length)
        {
            if (textDialogue.Length - 1 > currentSentence)
            {
                return false;
            }
            else
            {
                letterCounter = 0; //counter of letters
                return true;
            }
        }

        return false;
    }
}
