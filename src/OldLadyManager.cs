/*
 * Drives the conversation with the old-lady character. SetDialogues loads the lines and shows the
 * first one; SetNextSentence shows each later line; skipSentence either moves to the next line or
 * ends the talk. Each shown line is cleaned of its marker characters and placed in full beside the
 * current speaker. Each frame, typeWriter then walks the raw line one character at a time to drive
 * the talking flags, babble sounds and emotion changes. The player flag, the current sentence
 * index and the letter counter are shared by all of these methods, so a dialogue must be loaded
 * through SetDialogues before any other call.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic; //list

public class OldLadyManager : MonoBehaviour {
    public GameObject dBox;
    public Text dText;

    public AudioClip talkNoise;

    /// <summary>
    /// While true, Update calls typeWriter every frame; it is set when a line is shown and cleared
    /// when the talk ends or is cancelled.
    /// </summary>
    public bool dialogueActive;

    private string[] textDialogue;

    /// <summary>
    /// Seconds between walked characters, so with 0.05 a raw line of 20 characters, markers
    /// included, takes about one second.
    /// </summary>
    public float textSpeed = 0.05f;
    private float typeDelay = 0f;
    /// <summary>
    /// Largest random shift added to or taken from the base pitch of each babble sound.
    /// </summary>
    public float funkiness = 0.03f;

    private int letterCounter;

    private AudioSource source;

    private int currentSentence;

    /// <summary>
    /// talking is set for the player's lines and NPCTalking for the old lady's, depending on which
    /// speaker the player flag selects.
    /// </summary>
    public bool talking;
    public bool NPCTalking;

    private bool player;

    /// <summary>
    /// Mood of the old lady, set from markers in her lines; markers in the player's lines set
    /// clamMan.Emotion instead.
    /// </summary>
    public string Emotion = "Normal";

    private OldLadyInteractable interactable;

    private GameObject target1;
    private GameObject target2;

    [HideInInspector]
    public float NPCPitch;

    [HideInInspector]
    public bool angry;

    OldLadyMain clamMan;

    void Awake () {
        source = GetComponent<AudioSource>();
    }
	// Update is called once per frame
	void Update () {
        // Looked up every frame, because typeWriter writes the player's emotion to it.
        clamMan = FindObjectOfType<OldLadyMain>();
        if (dialogueActive) {
            typeWriter();
        }
	}

    /// <summary>
    /// Steps through at most one raw character per frame, once typeDelay has passed; letterCounter
    /// indexes the raw string, markers included, not the cleaned text that is shown.
    /// </summary>
    void typeWriter() {
       
        // At the end of the line the speaker's talking flag drops, and IsSentenceDone can then see
        // a finished line.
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
            // Letters make the speaker's talking flag true, while pauses and marker characters
            // make it false.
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
                // A babble plays on the first letter of each word, meaning the letter after a
                // space or after a '+' or '=' speaker marker that is not followed by '.'. For "+Hi
                // there", the sound plays at 'H' and again at 't'.
                if (textDialogue[currentSentence][letterCounter - 1] == ' ' || ((textDialogue[currentSentence][letterCounter - 1] == '=' || textDialogue[currentSentence][letterCounter - 1] == '+') && textDialogue[currentSentence][letterCounter] != '.'))
                {
                    if (player)
                    {
                        // Volume is a random value from 1 to 2, and the pitch is 1 plus or minus
                        // funkiness for the player, or NPCPitch plus or minus funkiness for the
                        // old lady.
                        float noiseVolume = Random.Range(1f, 2f);
                        source.pitch = 1 + Random.Range(-funkiness, funkiness);
                        source.PlayOneShot(talkNoise, noiseVolume);
                    }
                    else
                    {
                        float noiseVolume = Random.Range(1f, 2f);
                        source.pitch = NPCPitch + Random.Range(-funkiness, funkiness);
                        source.PlayOneShot(talkNoise, noiseVolume);
                    }
                }
            }
            if (player)
            {
                // A '[' followed by 1, 2 or 3 switches the mood, and a ']' sets it back to Normal.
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

            if (textDialogue[currentSentence][letterCounter] == ' ') {
                typeDelay = Time.time + (textSpeed * 2);
            }
            else {
                typeDelay = Time.time + textSpeed;
            }
            
            // Advances one raw character.
            letterCounter++;
        }
    }
    /// <summary>
    /// Returns true when there was another line to show. Returns false when the last line was
    /// passed, after it hides the box and hands control back to the interactable through
    /// continueDialogue and addItem.
    /// </summary>
    public bool skipSentence() {
        if (textDialogue.Length-1 > currentSentence)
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
    /// Stores the lines, the two speakers and the interactable for later calls, then shows the
    /// first line, keeping the letter walk at its start.
    /// </summary>
    public void SetDialogues(string[] dialogue, GameObject NPCTransform, GameObject PlayerTransform, OldLadyInteractable inter) {
        interactable = inter;
        textDialogue = dialogue;
        target1 = NPCTransform;
        target2 = PlayerTransform;
        dText.text = string.Empty;
        // Copies only the characters meant to be seen, leaving out '*', '+', '=', '[', ']' and any
        // digit from 1 to 7 that follows a '['. The last '+' or '=' in the line picks the speaker;
        // with neither, the previous speaker stays.
        for (int i = 0; i < dialogue[0].Length; i++)
        {
            if (dialogue[0][i] != '*' && dialogue[0][i] != '+' && dialogue[0][i] != '=' && dialogue[0][i] != '[' && dialogue[0][i] != ']')
            {
                if (!(i > 0 && dialogue[0][i - 1] == '[' && (dialogue[0][i] == '1' || dialogue[0][i] == '2' || dialogue[0][i] == '3' || dialogue[0][i] == '4' || dialogue[0][i] == '5' || dialogue[0][i] == '6' || dialogue[0][i] == '7')))
                {
                    dText.text += dialogue[0][i];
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
        // Player text is white and sits at the player's TextPoint, while the old lady's text takes
        // the interactable's colour and sits at her own TextPoint.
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
    /// Moves the text to the screen position of the target's child TextPoint and keeps the text's
    /// own depth, so the target needs a TextPoint child and there must be a main camera.
    /// </summary>
    void positionText(GameObject target) {
        dText.transform.position = new Vector3(Camera.main.WorldToScreenPoint(target.GetComponentInChildren<TextPoint>().transform.position).x, Camera.main.WorldToScreenPoint(target.GetComponentInChildren<TextPoint>().transform.position).y, dText.transform.position.z);
    }

    /// <summary>
    /// Shows a later line with the same cleaning and speaker choice as the first one, then restarts
    /// the letter walk at zero.
    /// </summary>
    public void SetNextSentence(string dialogue) {
        dText.text = string.Empty;
        for (int i = 0; i < dialogue.Length; i++)
        {
            if (dialogue[i] != '*' && dialogue[i] != '+' && dialogue[i] != '=' && dialogue[i] != '[' && dialogue[i] != ']' && !(i > 0 && dialogue[i - 1] == '[' && (dialogue[i] == '1' || dialogue[i] == '2' || dialogue[i] == '3' || dialogue[i] == '4' || dialogue[i] == '5' || dialogue[i] == '6' || dialogue[i] == '7')))
            {
                dText.text += dialogue[i];
            }
            // As in SetDialogues, a '+' makes the player the speaker and a '=' makes the old lady
            // the speaker.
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

        // Unlike the first line, a player line here starts with talking already true.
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
    /// Closes the talk without calling continueDialogue or addItem and only removes the
    /// interactable's buttons, so it can run safely before any dialogue has been set.
    /// </summary>
    public void cancelDialogue() {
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
    /// True only when the last line has been walked to its end. Lines that are not last always give
    /// false, so callers use skipSentence to move past them.
    /// </summary>
    public bool IsSentenceDone() {
        if (textDialogue != null && textDialogue.Length > currentSentence && letterCounter == textDialogue[currentSentence].Length)
        {
            if (textDialogue.Length - 1 > currentSentence)
            {
                return false;
            }
            else
            {
                // Resetting the counter makes later calls return false until the walk reaches the
                // end again.
                letterCounter = 0;
                return true;
            }
        }
        return false;
    }
	
}
