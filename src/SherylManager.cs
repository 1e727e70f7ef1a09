/*
 * Shows a character's lines one sentence at a time in a single text box. SetDialogues receives a
 * line array from SherylInteractable, strips markup from the first sentence, then places and
 * colours the box by speaker. Update runs typeWriter each frame while dialogueActive, stepping
 * through the raw sentence on a timer to set talking flags, the angry flag and word sounds.
 * skipSentence moves on through SetNextSentence, or closes the box and hands control back to the
 * interactable's continueDialogue and addItem. In the markup '+' marks the player speaking, '='
 * the other character, '[' and ']' toggle angry, and '*' is hidden.
 */
using UnityEngine;
using UnityEngine.UI;

public class SherylManager : MonoBehaviour {
    // The dialogue comp with all the text etc
    public GameObject dBox;

    // The dialogue text
    public Text dText;

    // The talk noise
    public AudioClip talkNoise;

    // The amount of time between each character appearing on the screen
    public float textSpeed = 0.05f;

    // Identifies how funky the text's pitch gets
    public float funkiness = 0.03f;

    // Is the dialogue active?
    public bool dialogueActive;

    // The dialogue
    string[] textDialogue;

    // Time
    float typeDelay;

    // Counter
    int letterCounter;

    AudioSource source;

    // The sentence we are currently on
    int currentSentence;

    /// <summary>
    /// True while a player sentence is on a spoken character; NPCTalking is the same for the other
    /// speaker and feeds SherylInteractable animators.
    /// </summary>
    public bool talking;

    public bool NPCTalking;

    /// <summary>
    /// Speaker of the current sentence, true for the player; set by the last '+' or '=' in a
    /// sentence and carried into later sentences that have neither.
    /// </summary>
    bool player;

    /// <summary>
    /// Receives continueDialogue, addItem and removeButtons, so SetDialogues must run before
    /// skipSentence or cancelDialogue.
    /// </summary>
    SherylInteractable interactable;

    GameObject target1, target2;

    /// <summary>
    /// Base pitch of the other character's sound, set by SherylInteractable.
    /// </summary>
    [HideInInspector]
    public float NPCPitch;

    [HideInInspector]
    public bool angry;

    /// <summary>
    /// Its cutsceneID selects text width and colour, and its interactable's name can mute the
    /// sounds.
    /// </summary>
    SherylScreen clamMan;

    public Color bossColor, mobbossColor, sherylColor;

    private void Awake()
    {
        source = GetComponent<AudioSource>();
        clamMan = FindObjectOfType<SherylScreen>();

    }

    private void Update()
    {
        // Cutscene 2 widens the text to 250 units; any cutscene above 7 narrows it to 2, keeping
        // the height.
        if (clamMan.cutsceneID == 2)
        {
            dText.GetComponent<RectTransform>().sizeDelta = new Vector2((250), dText.GetComponent<RectTransform>().sizeDelta.y);
        }
        if (clamMan.cutsceneID > 7)
        {
            dText.GetComponent<RectTransform>().sizeDelta = new Vector2(2, dText.GetComponent<RectTransform>().sizeDelta.y);
        }
        if (dialogueActive)
        {
            typeWriter();
        }
    }

    /// <summary>
    /// Never changes dText, which already holds the whole stripped sentence; it walks the raw
    /// sentence, markup included, one character per delay, and letterCounter reaching the raw
    /// length marks the sentence as typed.
    /// </summary>
    void typeWriter()
    {
        // If we are not done with the sentence
        if (letterCounter != textDialogue[currentSentence].Length)
        {
                // And the typedelay is up
                if (typeDelay < Time.time)
                {
                    // Punctuation, spaces and markup lower the current speaker's talking flag; any
                    // other character raises it.
                    if (textDialogue[currentSentence][letterCounter] != '.' && textDialogue[currentSentence][letterCounter] != ' ' &&
                        textDialogue[currentSentence][letterCounter] != '?' && textDialogue[currentSentence][letterCounter] != '*'
                        && textDialogue[currentSentence][letterCounter] != '=' && textDialogue[currentSentence][letterCounter] != '+')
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
                        // :(
                        if (player)
                        {
                            talking = false;
                        }
                        else
                        {
                            NPCTalking = false;
                        }
                    }
                    // Just... just music it up...
                    if (letterCounter > 0)
                    {
                        // A sound plays at the first character after a space, or after a speaker
                        // marker unless that character is '.'; && binds tighter than ||, so the
                        // '.' test applies only to the marker case.
                        if (textDialogue[currentSentence][letterCounter - 1] == ' ' ||
                            (textDialogue[currentSentence][letterCounter - 1] == '=' || textDialogue[currentSentence][letterCounter - 1] == '+') && textDialogue[currentSentence][letterCounter] != '.')
                        {
                            // Interactables named SittingDialogue2 and SittingDialogue4 stay
                            // silent.
                            if (clamMan.interactable.name != "SittingDialogue2" && clamMan.interactable.name != "SittingDialogue4")
                            {
                                if (player)
                                {
                                    float vol = Random.Range(1f, 2f);

                                    // Player sounds vary around pitch 1 and others around
                                    // NPCPitch, each by up to funkiness, at a random volume from 1
                                    // to 2.
                                    source.pitch = 1 + Random.Range(-funkiness, funkiness);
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
                    }
                    if (textDialogue[currentSentence][letterCounter] == '[')
                    {
                        angry = true;
                    }
                    if (textDialogue[currentSentence][letterCounter] == ']')
                    {
                        angry = false;
                    }
                    // Spaces wait twice as long: with textSpeed 0.05 a letter takes 0.05 s and a
                    // space 0.1 s.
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
    }

    /// <summary>
    /// Returns true after moving to the next sentence and false when the last was current; then the
    /// box closes and continueDialogue runs before addItem, so the next node's lines or buttons can
    /// reopen it.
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
    /// Starts a line array at sentence 0, showing only dialogue[0]; an empty array throws
    /// IndexOutOfRangeException there.
    /// </summary>
    public void SetDialogues(string[] dialogue, GameObject NPCTransform, GameObject PlayerTransform, SherylInteractable inter)
    {
        interactable = inter;
        // Set the dialogues
        textDialogue = dialogue;

        target1 = NPCTransform;

        target2 = PlayerTransform;

        dText.text = "";

        
        for (int i = 0; i < dialogue[0].Length; i++)
        {
            
                if (dialogue[0][i] != '*' && dialogue[0][i] != '+' && dialogue[0][i] != '=' && dialogue[0][i] != '[' && dialogue[0][i] != ']')
                {
                    dText.text += dialogue[0][i];
                }
                else
                {
                    if (dialogue[0][i] == '+')
                    {
                        player = true;
                    }

                    else if (dialogue[0][i] == '=')
                    {
                        player = false;
                    }
                }
        }

        currentSentence = 0;

        letterCounter = 0;


        // target2 anchors the player and target1 the other character; cutscenes 8, 9 and 10
        // override colours, otherwise the player is white and others use the interactable's
        // textColor.
        if (player)
        {
            positionText(target2);
            // talking is cleared here for both speakers, while SetNextSentence sets it for the
            // player.
            talking = false;
            if (clamMan.cutsceneID == 8)
            {
                dText.color = mobbossColor;
            }
            else if (clamMan.cutsceneID == 10)
            {
                dText.color = bossColor;
            }
            else if(clamMan.cutsceneID == 9)
            {
                dText.color = bossColor;
            }
            else
            {
                dText.color = Color.white;
            }
        }
        else
        {
            positionText(target1);
            talking = false;
            if (clamMan.cutsceneID == 8)
            {
                dText.color = bossColor;
            }
            else if (clamMan.cutsceneID == 10)
            {
                dText.color = sherylColor;
            }
            else
            {
                dText.color = interactable.textColor;
            }
        }
        dialogueActive = true;
        dBox.SetActive(true);
    }

    /// <summary>
    /// Moves the text to the screen position of the target's TextPoint child, keeping its own z;
    /// the target must have such a child.
    /// </summary>
    void positionText(GameObject target)
    {
        dText.transform.position = new Vector3(Camera.main.WorldToScreenPoint(target.GetComponentInChildren<TextPoint>().transform.position).x, Camera.main.WorldToScreenPoint(target.GetComponentInChildren<TextPoint>().transform.position).y, dText.transform.position.z);
    }

    /// <summary>
    /// Shows a later sentence with the same stripping and speaker rules as SetDialogues, resetting
    /// only letterCounter; the caller advances currentSentence first.
    /// </summary>
    public void SetNextSentence(string dialogue)
    {
        dText.text = "";
        for (int i = 0; i < dialogue.Length; i++)
        {

            if (dialogue[i] != '*' && dialogue[i] != '+' && dialogue[i] != '=' && dialogue[i] != '[' && dialogue[i] != ']')
            {
                dText.text += dialogue[i];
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
            if (clamMan.cutsceneID == 8)
            {
                dText.color = mobbossColor;
            }
            else if (clamMan.cutsceneID == 10)
            {
                dText.color = bossColor;
            }
            else if (clamMan.cutsceneID == 9)
            {
                dText.color = bossColor;
            }
            else
            {
                dText.color = Color.white;
            }
        }
        else
        {
            positionText(target1);
            talking = false;
            if (clamMan.cutsceneID == 8)
            {
                dText.color = bossColor;
            }
            else if (clamMan.cutsceneID == 10)
            {
                dText.color = sherylColor;
            }
            else
            {
                dText.color = interactable.textColor;
            }
        }
    }



    /// <summary>
    /// Closes the box without calling continueDialogue, so no follow-up node runs, and hides the
    /// interactable's choice buttons.
    /// </summary>
    public void cancelDialogue()
    {
        dBox.SetActive(false);
        dialogueActive = false;
        talking = false;
        NPCTalking = false;
        interactable.removeButtons();
    }

    /// <summary>
    /// True only when the last sentence is fully typed; a finished sentence with more after it
    /// gives false. Returning true resets letterCounter to 0, so an immediate second call gives
    /// false for a non-empty sentence.
    /// </summary>
    public bool IsSentenceDone()
    {
        if (textDialogue != null)
        {
            if ((textDialogue.Length > currentSentence) && letterCounter == textDialogue[currentSentence].Length)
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
        return false;
    }
}
