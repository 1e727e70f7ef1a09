/*
 * Paces dialogue sentences, voices them with talk sounds, and drives speaker flags and
 * expressions. SetDialogues loads a sentence array from a BoxAlleyInteractable, strips the
 * marker characters into dText and shows the box. Update then calls typeWriter every frame, which
 * steps letterCounter through the raw sentence at textSpeed intervals. skipSentence moves through
 * the array with SetNextSentence and, after the last sentence, closes the box and calls back into
 * the interactable; cancelDialogue closes it early. The player flag, currentSentence and
 * letterCounter are shared by all of these, so SetDialogues has to run before skipSentence or
 * SetNextSentence.
 */
using UnityEngine;
using UnityEngine.UI;

public class BoxAlleyManager : MonoBehaviour
{
    //Public Vars\\
    public float textSpeed = 0.05f;
    public GameObject dBox;
    public Text dText;
    public AudioClip talkNoise; //Every character will have an audio to play when talking.
    public bool dialogueActive;
    /// <summary>
    /// Half-width of the random pitch offset added to each talk sound; with 0.03 the player's pitch
    /// lands between 0.97 and 1.03.
    /// </summary>
    public float funkiness = 0.03f;
    /// <summary>
    /// The NPC's expression, set by '[' markers in NPC sentences; player expressions go to
    /// BoxAlleyClam instead.
    /// </summary>
    public string Emotion = "Normal";

    private string[] textDialogue; //This is where the dialogue is actually sent to the DialogueManager.
    /// <summary>
    /// Time.time value after which typeWriter may take its next step.
    /// </summary>
    private float typeDelay;
    /// <summary>
    /// Index into the raw sentence, markers included, not into the cleaned text shown in dText.
    /// </summary>
    private int letterCounter;
    private AudioSource source;
    private int currentSentence;

    public bool talking;
    public bool NPCTalking;

    /// <summary>
    /// True when the sentence's last speaker marker was '+', false when it was '='; a sentence with
    /// neither keeps the previous value.
    /// </summary>
    private bool player;
    private BoxAlleyInteractable interactable; //The interactable that is ging the dialogue is sent here to save space in the inspector window.
    //Targets are for determining where the dialogue should be and what the buttons should text.
    private GameObject target1;
    /// <summary>
    /// target1 holds the NPC object and target2 the player; each needs a TextPoint child for
    /// positionText, and target1 also needs a BoxAlleyInteractable for its pitch.
    /// </summary>
    private GameObject target2;

    [HideInInspector]
    public float NPCPitch; //This is so the sound will differ for the NPC

    [HideInInspector]
    public bool angry;

    private BoxAlleyClam clamMan;

    void Awake()
    {
        source = GetComponent<AudioSource>();
    }

    void Update()
    {
        // Looked up every frame, so clamMan is whichever BoxAlleyClam is in the scene now; it
        // is used only for the player's expression.
        clamMan = FindObjectOfType<BoxAlleyClam>();

        //The typewriter method is silenced if the d-box is not active.
        if (dialogueActive)
        {
            typeWriter();
        }
    }

    //This method controls how fast each letter is printed to the text box and how talking animations should occur
    private void typeWriter()
    {
        //Talking animations will not play if the current sentence is finished.
        if (letterCounter == textDialogue[currentSentence].Length)
        {
            // Reached when letterCounter equals the raw sentence length; the counter stays here
            // until a new sentence resets it, which is the state IsSentenceDone checks for.
            if (player)
            {
                talking = false;
            }
            else
            {
                NPCTalking = false;
            }
        }

        //Until the end of the sentence, a letter will be printed at a certain speed.
        else if (typeDelay < Time.time)
        {
            // typeWriter never writes dText, which already holds the whole cleaned sentence; it
            // only paces letterCounter and drives flags, sounds and expressions. The speaker's
            // talking flag is true on ordinary characters and false on '.', ' ', '?', '*', '=' and
            // '+', so the mouth pauses at gaps and punctuation.
            if (textDialogue[currentSentence][letterCounter] != '.' && textDialogue[currentSentence][letterCounter] != ' ' &&
                textDialogue[currentSentence][letterCounter] != '?' && textDialogue[currentSentence][letterCounter] != '*' && textDialogue[currentSentence][letterCounter] != '=' && textDialogue[currentSentence][letterCounter] != '+')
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

            else if (player)
            {
                talking = false;
            }

            else
            {
                NPCTalking = false;
            }

            if (letterCounter > 0)
            {
                // Because && binds tighter than ||, a sound plays when the previous character is a
                // space, or when it is '=' or '+' and the current one is not '.'. For "+Hi there"
                // sounds play at 'H' and at the 't' of "there", one per word; the first character
                // never sounds.
                if (textDialogue[currentSentence][letterCounter - 1] == ' ' || (textDialogue[currentSentence][letterCounter - 1] == '=' || textDialogue[currentSentence][letterCounter - 1] == '+') && (textDialogue[currentSentence][letterCounter] != '.'))
                {
                    if (player)
                    {
                        // Volume scale is random between 1 and 2, and pitch is 1 plus or minus
                        // funkiness, so each word sounds slightly different.
                        float randomTalkVolume = Random.Range(1f, 2f);
                        source.pitch = 1 + Random.Range(-funkiness, funkiness);
                        source.PlayOneShot(talkNoise, randomTalkVolume);
                    }
                    else
                    {
                        float randomTalkVolume = Random.Range(1f, 2f);
                        // NPC sounds center on NPCPitch, which SetDialogues and SetNextSentence
                        // read from the NPC's BoxAlleyInteractable.
                        source.pitch = NPCPitch + Random.Range(-funkiness, funkiness);
                        source.PlayOneShot(talkNoise, randomTalkVolume);
                    }
                }
            }

            //The following checks for the special character "[" and changes the current animation of the player to the one specified.
            if (player)
            {
                // A '[' followed by '1', '2' or '3' sets an expression when pacing reaches it, and
                // ']' restores Normal, so "[1No!]" shows Angry only while that span is being
                // paced.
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
                    clamMan.Emotion = "Shocked";
                }

                if (textDialogue[currentSentence][letterCounter] == ']')
                {
                    clamMan.Emotion = "Normal";
                }
            }

            //The following checks for the special character "[" and changes the current animation of the NPC to the one specified.
            else
            {
                // The same markers on an NPC sentence set this manager's own Emotion, where '3'
                // means Thinking rather than Shocked.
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
                typeDelay = Time.time + textSpeed * 2f;
            }

            else
            {
                typeDelay = Time.time + textSpeed;
            }

            // Markers also cost one step each, so they take textSpeed time even though dText hides
            // them.
            letterCounter += 1;
        }
    }

    //The following are public methods that the BoxAlleyInteractable will call to give the dialogues to the manager.

    //This skips a sentence if there is still text left in the current set of dialogues.
    public bool skipSentence()
    {
        // More sentences remain while currentSentence is below the last index; with three
        // sentences, calls advance 0 to 1 and 1 to 2, and a call at 2 ends the dialogue.
        if (textDialogue.Length - 1 > currentSentence)
        {
            talking = false;
            NPCTalking = false;
            currentSentence += 1;
            SetNextSentence(textDialogue[currentSentence]);
            return true;
        }
        // Ending hides the box, stops both talking flags and hands control back through
        // continueDialogue and addItem on the interactable that started it.
        dBox.SetActive(false);
        dialogueActive = false;
        talking = false;
        NPCTalking = false;
        interactable.continueDialogue();
        interactable.addItem();
        return false;
    }

    //This method sets the dialogues and prepares the letters to print properly
    public void SetDialogues(string[] dialogue, GameObject NPCTransform, GameObject PlayerTransform, BoxAlleyInteractable inter)
    {
        interactable = inter; //This is used about as much as the d-box is because I didn't want to look up how to work with interfaces.
        // The array is kept and indexed later by skipSentence and typeWriter; it needs at least
        // one sentence, because dialogue[0] is read right away.
        textDialogue = dialogue;
        target1 = NPCTransform;
        target2 = PlayerTransform;

        dText.text = string.Empty;
        // Cleaning drops '*', '+', '=', '[', ']' and a digit from 1 to 7 right after '[', while
        // '+' and '=' set player; "=[2Oh.]" shows "Oh." in the NPC's color.
        for (int i = 0; i < dialogue[0].Length; i++)
        {
            if (dialogue[0][i] != '*' && dialogue[0][i] != '+' && dialogue[0][i] != '=' && dialogue[0][i] != '[' && dialogue[0][i] != ']')
            {
                if(i > 0 && dialogue[0][i-1] == '[' && (dialogue[0][i] == '1' || dialogue[0][i] == '2' || dialogue[0][i] == '3' || dialogue[0][i] == '4' || dialogue[0][i] == '5' || dialogue[0][i] == '6' || dialogue[0][i] == '7')){

                }
                else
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

        // Both indices reset so that typeWriter starts at the first character of the first
        // sentence.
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
            // Pitch comes from the component on the NPC object, while the color comes from inter,
            // which can be a different BoxAlleyInteractable.
            NPCPitch = target1.GetComponent<BoxAlleyInteractable>().pitch;
            dText.color = interactable.textColor;
        }

        dialogueActive = true;
        dBox.SetActive(true);
    }

    //These following two methods are some inside use methods that are not to be touched.
    private void positionText(GameObject target)
    {
        // Projects the TextPoint child's world position to screen coordinates through the main
        // camera and keeps dText's own z; the text is placed once per sentence and does not follow
        // the speaker afterwards.
        dText.transform.position = new Vector3(Camera.main.WorldToScreenPoint(target.GetComponentInChildren<TextPoint>().transform.position).x, Camera.main.WorldToScreenPoint(target.GetComponentInChildren<TextPoint>().transform.position).y, dText.transform.position.z);
    }

    /// <summary>
    /// Cleans and shows one sentence the same way SetDialogues does, but keeps currentSentence and
    /// the targets unchanged.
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
                    dText.text += dialogue[i];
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
        // Only letterCounter resets; the caller advances currentSentence.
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
            NPCPitch = target1.GetComponent<BoxAlleyInteractable>().pitch;
            dText.color = interactable.textColor;
        }
    }

    //This method cancels any dialogue that is playing.
    public void cancelDialogue()
    {
        dBox.SetActive(false);
        dialogueActive = false;
        talking = false;
        NPCTalking = false;
        // interactable is null until the first SetDialogues call, so cancelling before any
        // conversation only hides the box.
        if (interactable != null)
        {
            interactable.removeButtons();
        }
    }

    //This method checks to see if the current sentence is done. This is done to display the buttons only when the interactable is dont talking.
    public bool IsSentenceDone()
    {
        if (textDialogue != null)
        {
            // Only the last sentence counts as done once it is fully paced; earlier finished
            // sentences return false.
            if (textDialogue.Length > currentSentence && letterCounter == textDialogue[currentSentence].Length)
            {
                if (textDialogue.Length - 1 > currentSentence)
                {
                    return false;
                }
                // After this reset, an immediate second call returns false, and while
                // dialogueActive stays true typeWriter starts stepping the sentence again from its
                // first character.
                letterCounter = 0;
                return true;
            }
        }
        return false;
    }

}
