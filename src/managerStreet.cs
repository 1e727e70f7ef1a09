/*
 * Runs a dialogue box from an array of sentences that carry inline markers: '+' and '=' pick the
 * player or the NPC as speaker, '*' is hidden, and '[' with a digit sets an emotion until ']'.
 * SetDialogues loads the array and shows the first sentence, and SetNextSentence shows the later
 * ones. Each frame Update walks the raw sentence one character per textSpeed interval, setting the
 * talking flags, playing voice blips at word starts and switching emotions. skipSentence advances
 * or ends the conversation and hands control back to the interactableStreet that started it, while
 * cancelDialogue closes it without that hand-off. SetDialogues must run first, since it sets the
 * sentences, targets and interactable.
 */
using UnityEngine;
using UnityEngine.UI;

public class managerStreet: MonoBehaviour
{
    public GameObject dBox;
    public Text dText;
    public AudioClip talkNoise;

    /// <summary>
    /// True while a conversation is open; Update only walks text while it is set.
    /// </summary>
    public bool dialogueActive;

    /// <summary>
    /// The sentences of the current conversation, raw with their markers; only the stripped form
    /// ever reaches dText.
    /// </summary>
    private string[] textDialogue;
    /// <summary>
    /// Time.time after which the next character is handled; each step sets it textSpeed seconds
    /// ahead (twice that after a space), so with 0.05 about 20 characters a second are walked.
    /// </summary>
    private float typeDelay;
    /// <summary>
    /// Index into the raw current sentence, not into the displayed text, so marker characters count
    /// as steps too.
    /// </summary>
    private int letterCounter;
    public float textSpeed = 0.05f;
    /// <summary>
    /// Half-width of the random pitch spread around the speaker's base pitch; 0.03 gives the player
    /// pitches from 0.97 to 1.03.
    /// </summary>
    public float funkiness = 0.03f;

    private AudioSource source;
    private int currentSentence;

    /// <summary>
    /// NPC emotion name set by markers; player emotions go to the clamStreet instead.
    /// </summary>
    public string Emotion = "Normal";

    public bool talking; //are we currently using text talking	
    public bool NPCTalking;//is an NPC talking
    /// <summary>
    /// Speaker of the current sentence: true after a '+' marker, false after '='; a sentence with
    /// neither keeps the previous speaker.
    /// </summary>
    private bool player;
    private interactableStreet interactable;
    /// <summary>
    /// target1 is the NPC object and target2 the player; both need a TextPoint child for
    /// positionText.
    /// </summary>
    private GameObject target1;
    private GameObject target2;

    [HideInInspector]
    public float NPCPitch;//get and set the pitch localy depending on who is talking


    [HideInInspector]
    public bool angry;//we are angry 
    private clamStreet clamMan;//for some reason getting the componenet doesnt work, 
                               //maybe the script runs when no player is in the scene yet , so I'll try it with a find instead


    private void Awake()
    {
        // The AudioSource on this object plays every blip, and its pitch is overwritten before
        // each one.
        source = GetComponent<AudioSource>();
    }

    // Update is called once per frame
    void Update()
    {
        // Looked up again every frame so it is found once a clamStreet exists in the scene, before
        // typeWriter sets its Emotion.
        clamMan = FindObjectOfType<clamStreet>();
        if (dialogueActive)
        {
            typeWriter();
        }
    }

    private void typeWriter()
    {
        // Once every raw character has been walked, the speaker stops talking and nothing more
        // happens until letterCounter is reset.
        if (letterCounter == textDialogue[currentSentence].Length)
        {

            if (player)
            {
                talking = false; //if at the end, set talking back to false
            }
            else
            {
                NPCTalking = false;
            }
        }
        else if (typeDelay < Time.time)
        {

            // Pause and marker characters clear the talking flag and any other character sets it,
            // for whichever side is speaking.
            if (!(textDialogue[currentSentence][letterCounter] == '.' ||
                textDialogue[currentSentence][letterCounter] == ' '
               || textDialogue[currentSentence][letterCounter] == '?' || textDialogue[currentSentence][letterCounter] == '*' ||
               textDialogue[currentSentence][letterCounter] == '=' || textDialogue[currentSentence][letterCounter] == '+'))
            {
                if (player)
                {
                    talking = true; //play sound when not spacing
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
                    talking = false; //no sound when spacing
                }
                else
                {
                    NPCTalking = false;
                }
            }

            if (letterCounter > 0)
            {
                // A blip plays on the first letter of a word: after a space, or right after a
                // speaker marker unless a '.' follows. For "+Hi there", blips play at 'H' and 't'.
                if (textDialogue[currentSentence][letterCounter - 1] == ' ' ||
      ((textDialogue[currentSentence][letterCounter - 1] == '=' ||
    textDialogue[currentSentence][letterCounter - 1] == '+') && textDialogue[currentSentence][letterCounter] != '.'))//a bit messy since NPCS cant talk while the player is talking
                {
                    // No blips are played while either of these two exact lines is displayed.
                    if (dText.text != "... I guess I might head over there, if it's a restaurant."  && dText.text != "Could use a bite to eat.")
                    {//for some reason the game crashes when without it an say this, maybe because of the . and the pitch mix of the growtalk
                        if (player)
                        {
                            // Volume is drawn fresh for each blip between 1 and 2; the player uses
                            // base pitch 1, and the NPC uses the NPCPitch read when its sentence
                            // was shown.
                            float cVol = Random.Range(1f, 2f); //chose a random starting cvol
                            source.pitch = 1 + Random.Range(-funkiness, funkiness); //slightly randomize the pitch of the voice sound
                            source.PlayOneShot(talkNoise, cVol);
                        }
                        else
                        {
                            float cVol = Random.Range(1f, 2f); //chose a random starting cvol
                            source.pitch = NPCPitch + Random.Range(-funkiness, funkiness); //slightly randomize the pitch of the voice sound
                            source.PlayOneShot(talkNoise, cVol);
                        }
                    }

                }

            }

            // "[1" sets Angry and "[2" Sad, "[3" sets a third emotion that differs by side, and
            // ']' returns to Normal. Player emotions go to the clamStreet, NPC ones to Emotion.
            if (player)//Change clam Emotion/ also if the text is char 1 2 or 3 play the right emotion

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
            else  //otherwize change npc emotion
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
            // Moves on one raw character.
            letterCounter++;
        }
    }

    //if one dialogue block is done
    public bool skipSentence()
    {

        // With sentences left, clears both talking flags, moves on, shows the next sentence and
        // returns true. On the last sentence it closes the box, hands back to the interactable
        // through continueDialogue and addItem, and returns false.
        if (textDialogue.Length - 1 > currentSentence)
        {
            talking = false; //when sentence skipped, set talking back to false

            NPCTalking = false;

            currentSentence++;

            SetNextSentence(textDialogue[currentSentence]);
            return true;
        }
        else
        {
            dBox.SetActive(false);
            dialogueActive = false;
            talking = false; //when sentence skipped, set talking back to false
            NPCTalking = false;

            interactable.continueDialogue();
            interactable.addItem();

            return false;
        }

    }

    //displays the whole dialogue box in the 0 slot
    public void SetDialogues(string[] dialogue, GameObject NPCTransform, GameObject PlayerTransform, interactableStreet inter)
    {
        // Kept so skipSentence and cancelDialogue can call back into the interactable that started
        // this conversation.
        interactable = inter;

        textDialogue = dialogue;

        target1 = NPCTransform;//for comparing positions
        target2 = PlayerTransform;

        dText.text = string.Empty; //reset text so Dialogues dont just keep appending without ever erasing

        // Builds the displayed first sentence by dropping '*', '+', '=', '[' and ']', plus any
        // digit 1 to 7 right after '['; "+[1Hey]" shows "Hey". The last '+' or '=' seen decides
        // the speaker.
        for (int i = 0; i < dialogue[0].Length; i++)
        { //prevarication message from * 

            if (!(dialogue[0][i] == '*' || dialogue[0][i] == '+' || dialogue[0][i] == '=')
                && !(dialogue[0][i] == '[' || dialogue[0][i] == ']'))
            {

                if ((i > 0 && dialogue[0][i - 1] == '[' && //character positions and transparency are not viewable,
                    (dialogue[0][i] == '1' || dialogue[0][i] == '2' || dialogue[0][i] == '3'
                    || dialogue[0][i] == '4' || dialogue[0][i] == '5' || dialogue[0][i] == '6' || dialogue[0][i] == '7')))
                {

                }
                else
                {
                    dText.text = dText.text + dialogue[0][i];
                } // Add Char into + string 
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

        // Starts walking the first sentence from its first raw character.
        currentSentence = 0;
        letterCounter = 0;

        // The box is placed over the speaker. Player text is white, while NPC text takes its pitch
        // from the NPC's interactableStreet and its colour from the stored interactable.
        if (player)
        {

            positionText(target2);
            talking = false; //when sentence skipped, set talking back to false

            dText.color = Color.white;
        }
        else
        {

            positionText(target1);
            talking = false; //when sentence skipped, set talking back to false

            NPCPitch = target1.GetComponent<interactableStreet>().pitch;

            dText.color = interactable.textColor;
        }

        dialogueActive = true;
        dBox.SetActive(true);

    }
    /// <summary>
    /// Moves dText to the screen position of the target's TextPoint child, keeping dText's own z.
    /// </summary>
    private void positionText(GameObject target)
    {

        // A world x beyond 5.19 is clamped to 5.19 before projecting. A TextPoint at x 7 therefore
        // puts the text where x 5.19 would be, at the TextPoint's own height.
        if (target.GetComponentInChildren<TextPoint>().transform.position.x > 5.19) //if player walked away, displace it
        {
            dText.transform.position = new Vector3(Camera.main.WorldToScreenPoint(new Vector3(5.19f, target.GetComponentInChildren<TextPoint>().transform.position.y, target.GetComponentInChildren<TextPoint>().transform.position.z)).x, Camera.main.WorldToScreenPoint(target.GetComponentInChildren<TextPoint>().transform.position).y, dText.transform.position.z);
        }
        else
        {
            dText.transform.position = new Vector3(Camera.main.WorldToScreenPoint(target.GetComponentInChildren<TextPoint>().transform.position).x, Camera.main.WorldToScreenPoint(target.GetComponentInChildren<TextPoint>().transform.position).y, dText.transform.position.z);

        }

    }
    public void SetNextSentence(string dialogue)
    {
        dText.text = string.Empty; //reset text so Dialogues dont just keep appending without ever erasing

        // Same stripping and speaker rule as in SetDialogues, applied to a later sentence. Here
        // the speaker checks run for every character, which gives the same result because markers
        // are never displayed.
        for (int i = 0; i < dialogue.Length; i++)
        { //prevarication message from * 
            if (!(dialogue[i] == '*' || dialogue[i] == '+' || dialogue[i] == '=')
                && !(dialogue[i] == '[' || dialogue[i] == ']'))
            {
                if ((i > 0 && dialogue[i - 1] == '[' && //character positions and transparency are not viewable,
                    (dialogue[i] == '1' || dialogue[i] == '2' || dialogue[i] == '3'
                    || dialogue[i] == '4' || dialogue[i] == '5' || dialogue[i] == '6' || dialogue[i] == '7')))
                {

                }
                else
                {
                    dText.text = dText.text + dialogue[i];
                } // Add Char into + string 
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



        // Restarts the walk for the new sentence; currentSentence has already been advanced by
        // skipSentence.
        letterCounter = 0;

        dialogueActive = true;
        dBox.SetActive(true);
        if (player)
        {

            positionText(target2);
            // Unlike SetDialogues, the player's talking flag starts set here.
            talking = true;

            dText.color = Color.white;
        }
        else
        {
            positionText(target1);
            talking = false; //when sentence skipped, set talking back to false

            NPCPitch = target1.GetComponent<interactableStreet>().pitch;

            dText.color = interactable.textColor;
        }



    }

    //if one dialogue block is Cancelled
    public void cancelDialogue()
    {
        // Closes the box without advancing. Unlike the end reached through skipSentence, the
        // interactable only gets removeButtons, and only if a conversation was ever started.
        dBox.SetActive(false);
        dialogueActive = false;

        talking = false; //when sentence cancelled, set talking back to false

        NPCTalking = false;

        if (interactable != null)
        {
            interactable.removeButtons();
        }
    }

    //check if the current Dialogue block is done, used for the continue button
    public bool IsSentenceDone()
    {//if there IS a textDialgoue, and the text is longer than the block, and letterCounter= while textdialogue length
        // True only when the last sentence has been fully walked; earlier sentences return false
        // even when finished. With three sentences, true needs currentSentence at 2 and
        // letterCounter at that sentence's length.
        if (textDialogue != null && textDialogue.Length > currentSentence && letterCounter == textDialogue[currentSentence].Length)
        { //if it is at the last dialogue landmark
            if (textDialogue.Length - 1 > currentSentence)
            {
                return false;
            }
            else
            {
                // The counter is reset before returning true, so a second call for the same
                // sentence returns false.
                letterCounter = 0;

                return true;
            }
        }

        return false;
    }
}
