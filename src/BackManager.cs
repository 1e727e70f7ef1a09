/*
 * Shows one conversation line at a time in dBox. SetDialogues loads an array of lines and
 * SetNextSentence shows each later one; both strip marker characters, put the whole cleaned line
 * into dText at once, and place it over the speaker. While dialogueActive is true, Update calls
 * typeWriter each frame, which steps letterCounter through the raw line to pace talk sounds, the
 * talking flags and mood or colour changes. Callers poll IsSentenceDone and call skipSentence to
 * advance. Past the last line the box closes and control passes to the BackInteractable through
 * continueDialogue and addItem, while cancelDialogue closes it and only removes the interactable's
 * buttons.
 */
using UnityEngine.UI;
using UnityEngine;

public class BackManager : MonoBehaviour
{
    public GameObject dBox; //the dialogue box
    public UnityEngine.UI.Text dText; //the text itself
    public AudioClip talkNoise; //noise which plays on typing
    public bool dialogueActive; //check if dialogue is currently active

    /// <summary>
    /// In NPC lines, c1 is restored by ']', c2 is set by "[1" and c3 by "[2"; player lines always
    /// show white.
    /// </summary>
    [Header("Mafia Colors")]
    public Color c1;
    public Color c2;
    public Color c3;

    /// <summary>
    /// Lines keep their markers: '+' makes the player speak, '=' the NPC, '*' is hidden, and '['
    /// followed by a digit 1 to 7 opens a mood span that ']' closes. All of these are left out of
    /// dText but still counted by letterCounter.
    /// </summary>
    private string[] textDialogue; //array which stores the sentences
    /// <summary>
    /// An absolute Time.time value; typeWriter does not step until the clock passes it.
    /// </summary>
    private float typeDelay; //how long to wait until next chatacter
    /// <summary>
    /// Index into the raw line, markers included, so it runs up to the line's full Length, not the
    /// length of the shown text.
    /// </summary>
    private int letterCounter; //used to hold current letter
    AudioSource source; //audiosource
    int currentSentence; //holds the current sentence state
    public bool talking; //are we the player and talking?
    /// <summary>
    /// Base pitch for NPC talk sounds, set from outside; player sounds use 1.0 instead.
    /// </summary>
    [HideInInspector] public float NPCPitch; //needed for noise
    public bool NPCTalking; //is the npc talking
    bool player = false; //are we the player or the enemy
    BackInteractable interactable;
    /// <summary>
    /// SetDialogues fills this with the NPC object, whose TextPoint child places NPC lines; target2
    /// gets the player object.
    /// </summary>
    GameObject target1; //the object in the world to draw to
    GameObject target2; //the second object in the world to draw to
    [HideInInspector] public bool angry; //am i angry
    BackClam clamMan; //the clam

    public float textSpeed = 0.05f; //speed of text
    /// <summary>
    /// Half-width of the random pitch spread: with 0.03 the player's pitch lands between 0.97 and
    /// 1.03.
    /// </summary>
    public float funkiness = 0.03f; //how different the tones can be

    /// <summary>
    /// Set to "Angry", "Sad" or "Normal" by markers in NPC lines; player markers write to the
    /// BackClam's Emotion instead.
    /// </summary>
    public string Emotion = "Normal";

    void Awake()
    {
        source = GetComponent<AudioSource>(); //grab audio source
    }

    void Update()
    {
        // Looked up every frame, so player mood markers always write to whichever BackClam is
        // currently found in the scene.
        clamMan = FindObjectOfType<BackClam>();
        if (dialogueActive)
        {
            typeWriter(); //decide wether to type out another letter
        }
    }

    void typeWriter()
    {//writes the text to the screen

        // The whole line has been paced; only the current speaker's flag is cleared, and nothing
        // else happens until a caller advances.
        if (letterCounter == textDialogue[currentSentence].Length)
        { //if. we're done
            if (player == true)
                talking = false;
            else
                NPCTalking = false;
        }

        else if (typeDelay < Time.time)
        { //if. its time to add a new letter
            // Spoken letters raise the speaker's flag and pauses or marker characters lower it, so
            // "Hi. Yo" holds the flag up for H and i and drops it at the full stop and the space.
            if (textDialogue[currentSentence][letterCounter] != '.'
                 && textDialogue[currentSentence][letterCounter] != ' '
                 && textDialogue[currentSentence][letterCounter] != '?'
                 && textDialogue[currentSentence][letterCounter] != '*'
                 && textDialogue[currentSentence][letterCounter] != '='
                 && textDialogue[currentSentence][letterCounter] != '+')
            { //if. its not a fullstop, whitespace or questionmark

                if (player == true) talking = true; //hardcoded so that the mouth animation stops on player fullstops
                else NPCTalking = true;
            }
            else
            {                               //else. it is a fullstop, whitespace or questionmark
                if (player == true) talking = false;
                else NPCTalking = false;
            }

            //this is where we place the noise
            if(letterCounter > 0)
            { 
            // A sound marks each word start: a character after a space, or the first character
            // after a speaker marker unless it is a full stop. For "=Hi there" sounds play at 'H'
            // (after '=') and at 't' (after the space); index 0 never plays because it has no
            // previous character.
            if (textDialogue[currentSentence][letterCounter - 1] == ' ' || ((textDialogue[currentSentence][letterCounter - 1] == '=' || textDialogue[currentSentence][letterCounter - 1] == '+') && textDialogue[currentSentence][letterCounter] != '.'))
            {//if. theres a whitespace or symbol before & it isn't followed by a full stop

                if (player == true)//if its the player
                {
                    // The volume scale is drawn between 1 and 2 for every word.
                    float randVol = Random.Range(1.0f, 2.0f); //tend it set volume
                    source.pitch = 1.0f + Random.Range(-funkiness, funkiness); //set pitch
                    source.PlayOneShot(talkNoise, randVol); //play sound on shot once
                }

                else
                {//else. its the enemy
                    float randVol = Random.Range(1.0f, 2.0f);
                    // An NPC with NPCPitch 1.5 and funkiness 0.03 sounds at 1.47 to 1.53.
                    source.pitch = NPCPitch + Random.Range(-funkiness, funkiness); //npc specific pitch with randomness
                    source.PlayOneShot(talkNoise, randVol);

                }

            }
            }
            
            //color Schemes
            if (player == true)//if its the player
            {
                // Player moods go to the clam: "[1" Angry, "[2" Sad, "[3" "Schocked". The check
                // fires when letterCounter reaches the '[', one step before the digit.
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

            else //if its the npc
            {
                // NPC moods change this object's Emotion and the text colour together; "[3"
                // changes nothing here.
                if (textDialogue[currentSentence][letterCounter] == '[' && textDialogue[currentSentence][letterCounter + 1] == '1')
                {

                    dText.color = c2;
                    Emotion = "Angry";
                }

                if (textDialogue[currentSentence][letterCounter] == '[' && textDialogue[currentSentence][letterCounter + 1] == '2')
                {
                    Emotion = "Sad";
                    dText.color = c3;
                }

                if (textDialogue[currentSentence][letterCounter] == '[' && textDialogue[currentSentence][letterCounter + 1] == '3')
                {

                }

                // ']' resets mood and colour to c1 whatever span it closes.
                if (textDialogue[currentSentence][letterCounter] == ']')
                {
                    Emotion = "Normal";
                    dText.color = c1;
                }

            }


            if (textDialogue[currentSentence][letterCounter] == ' ')
            {                                                   //ensure that theres a timer between word breaks
                typeDelay = Time.time + textSpeed * 2;
            }
            else
            {                                                //add a character
                typeDelay = Time.time + textSpeed;
            }

            letterCounter++; //newLetter fi yo
        }
    }

    public bool skipSentence()
    {                           //used to add next sentence + return wether there is a next sentence
        // True while a later line exists: with 3 lines, calls made on sentences 0 and 1 advance
        // and return true, and the call on sentence 2 closes the box.
        if (textDialogue.Length - 1 > currentSentence)
        {                  //if. theres another line left
            talking = false;
            NPCTalking = false;
            currentSentence += 1;                   //go to next line
            SetNextSentence(textDialogue[currentSentence]);     //queue new sentence
            return true;
        }
        else
        {                                          //else. theres no more text
            // Flags are cleared before continueDialogue runs, so anything it does sees the
            // dialogue as finished.
            dBox.SetActive(false);                          //deactivate box
            dialogueActive = false;     //signal to the world that we're done
            talking = false;
            NPCTalking = false;
            interactable.continueDialogue();            //find out what npc wants to do

            // addItem runs only here, after the final line is dismissed, never from
            // cancelDialogue.
            interactable.addItem();
            return false;                              //return false
        }

    }

    /// <summary>
    /// dialogue must hold at least one line, since dialogue[0] is read straight away. inter is used
    /// for textColor and at the end of the conversation.
    /// </summary>
    public void SetDialogues(string[] dialogue, GameObject NPCTransform, GameObject PlayerTransform, BackInteractable inter)
    {                                 //called by other scripts, sets textbox to correct values + calls the typer

        interactable = inter;
        textDialogue = dialogue;                                    //set the text to the type
        target1 = NPCTransform;                                    //set npc as drawing target
        target2 = PlayerTransform;                                  //set player as drawing target


        dText.text = string.Empty;                                  //clean txt field


        // The last '+' or '=' in the first line decides the speaker: "=Hello [1there]" shows
        // "Hello there" and sets player false. If the line has neither, player keeps its value
        // from the previous conversation.
        for (int i = 0; i < dialogue[0].Length; i++)
        {                    //work trough first string

            if (dialogue[0][i] != '*' && dialogue[0][i] != '+' && dialogue[0][i] != '=' && dialogue[0][i] != '[' && dialogue[0][i] != ']')
            {         //if. this is not a symbol or color text

                if (i > 0 && dialogue[0][i - 1] == '[' && (dialogue[0][i] == '1' || dialogue[0][i] == '2' || dialogue[0][i] == '3' || dialogue[0][i] == '4' || dialogue[0][i] == '5' || dialogue[0][i] == '6' || dialogue[0][i] == '7'))
                {

                }
                else
                    dText.text += dialogue[0][i];                       //the letter gets added to the string

            }
            else
            {                                      //else. it is a symbol or color text
                if (dialogue[0][i] == '+')                                      //player symbol
                    player = true;                                              //make player the first person to talk

                else if (dialogue[0][i] == '=')                                 //npc symbol
                    player = false;                                             //make enemy the first perosn to talk
            }
        }


        // Resetting here makes typeWriter pace the first line from its start.
        currentSentence = 0;                                        //current sentence set to 0
        letterCounter = 0;                                          //letter counter reset

        // The first line starts with talking false for either speaker, and typeWriter raises the
        // flag on the next spoken letter. NPC text takes the interactable's textColor rather than
        // c1.
        if (player == true)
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

        dBox.SetActive(true);                                       //set dialoguebox active
    }

    /// <summary>
    /// Moves dText to the screen position of the target's TextPoint child, keeping dText's own z.
    /// The text is placed once per line and does not follow the target afterwards, and the target
    /// needs a TextPoint in its children.
    /// </summary>
    void positionText(GameObject target)
    {

        dText.transform.position = new Vector3(Camera.main.WorldToScreenPoint(target.GetComponentInChildren<TextPoint>().transform.position).x,
         Camera.main.WorldToScreenPoint(target.GetComponentInChildren<TextPoint>().transform.position).y,
          dText.transform.position.z);
    }

    /// <summary>
    /// Same stripping as SetDialogues, applied to the given line, but currentSentence is left for
    /// the caller to set.
    /// </summary>
    public void SetNextSentence(string dialogue)
    {               //setting the actual sentence that we see

        dText.text = string.Empty; //reset sentence

        for (int i = 0; i < dialogue.Length; i++)
        {           //start in first line

            // '+' and '=' are skipped here and read below, so a marker never shows but still picks
            // the speaker.
            if (dialogue[i] != '*' && dialogue[i] != '+' && dialogue[i] != '=' && dialogue[i] != '[' && dialogue[i] != ']')
            {        //check for those symbols

                if (i > 0 && dialogue[i - 1] == '[' && (dialogue[i] == '1' || dialogue[i] == '2' || dialogue[i] == '3' || dialogue[i] == '4' || dialogue[i] == '5' || dialogue[i] == '6' || dialogue[i] == '7'))
                {

                }
                else
                    //unless we found a symbol, we add the character to the sentence
                    dText.text += dialogue[i];
            }

            if (dialogue[i] == '+')
            {                                             //if. sentence begins with player symbol
                player = true;                                          //make player first person to talk

            }
            else if (dialogue[i] == '=')
            {                                        //elseif. sentence begins with npc symbol
                player = false;                                         //make NPC first person to talk

            }
        }

        letterCounter = 0;                                          //reset letter counter
        dialogueActive = true;                                      //set dialogue to active
        dBox.SetActive(true);                                       //show new dialogue box

        // Unlike SetDialogues, a player line here starts with talking already true.
        if (player == true)
        {                                             //if. player speaks first

            positionText(target2);
            talking = true;
            dText.color = Color.white;

        }
        else
        {                                                        //else. npc speaks first

            positionText(target1);
            talking = false;
            dText.color = interactable.textColor;


        }
    }

    /// <summary>
    /// Leaves currentSentence, letterCounter and textDialogue as they are; the next SetDialogues
    /// resets them.
    /// </summary>
    public void cancelDialogue()
    {                                 //cancel the dialogue without dragging any additional buttons onto you
        dBox.SetActive(false);                                      //deacitvate box
        dialogueActive = false;                                     //signal to the world that we're done
        talking = false;
        NPCTalking = false;

        // interactable stays null until the first SetDialogues, so cancelling before any
        // conversation only hides the box.
        if (interactable != null)
        {
            interactable.removeButtons();                               //delete buttons from dialogue with mafiadude
        }

    }

    /// <summary>
    /// True only when the last line has been fully paced. A finished earlier line still reports
    /// false, so this does not tell whether the current line alone is done.
    /// </summary>
    public bool IsSentenceDone()
    {                                   //check whether we're done typing
        if (textDialogue != null && textDialogue.Length > currentSentence)
        {                                      //if. there's a "next line" to refer to

            if (letterCounter == textDialogue[currentSentence].Length)
            {                                  //if. we're at the end of the current line

                if (textDialogue.Length - 1 > currentSentence)
                {                                   //if. next line is also existent
                    return false;                                               //signal to the world that there's more to come
                }
                else
                {
                    // Reports the finish once: letterCounter goes back to 0, so later calls return
                    // false until the last line has been paced through again while dialogueActive
                    // stays true.
                    letterCounter = 0;
                    return true;                                            //return true
                }
            }
            else
            {
                return false;
            }

        }
        else
        {
            // Also false when no dialogue has been loaded yet.
            return false;
        }
    }

}
