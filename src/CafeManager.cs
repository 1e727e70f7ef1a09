/*
 * Drives a café conversation. SetDialogues stores an array of raw lines with the NPC, player and
 * interactable, and skipSentence and SetNextSentence step through that array. Markers in each raw
 * line set the speaker ('+' for the player, '=' for the NPC), '*' is hidden, and '[' with a digit
 * 1-7 opens a mood that lasts until ']'. The shown text is the raw line with its markers removed.
 * It is written to dText all at once and placed above the speaker's TextPoint. While
 * dialogueActive is set, Update walks the raw line one character at a time to toggle the talking
 * flags, play a pitched blip at each word start and set moods, and the end of the last line hides
 * the box and hands control back to the interactable.
 */
using UnityEngine;
using UnityEngine.UI;

public class CafeManager : MonoBehaviour {
    
    /// <summary>
    /// Enabled while a conversation is showing; disabled when it ends or is cancelled.
    /// </summary>
    public GameObject dBox;
    public Text dText;
    /// <summary>
    /// Seconds between characters walked by typeWriter.
    /// </summary>
    public float textSpeed = .05f;// controls typewriter speed
    public float funkiness = .03f; // how much range the pitch has while talkin
    public AudioClip talkNoise;
    public bool dialogueActive;
    private string[] textDialogue;//array of strings to put your dialogue lines in
    private float typeDelay;//current delay between letters
    private int letterCounter;//current letter we are on
    private AudioSource source;
    private int currentSentence;//what sentence the lead is on
    public bool talking;// telltale/animator for if the player is talkin or not
    public bool NPCTalking;//telltale/animator for if the npc is talkin or not
    /// <summary>
    /// Set by '+' (player) and '=' (NPC) while the shown text is built, and read by every later
    /// step to choose flags, pitch, colour and position.
    /// </summary>
    private bool player;//maintains the players voice pitch
    private CafeInteractable interactable;//reference for the current interctable
    private GameObject target1;//target of dialogue, the NPC
    private GameObject target2;//the player the npc is talking to

    /// <summary>
    /// Speaker for four fixed lines; its TextPoint, textColor and a 0.8 pitch are used for them.
    /// </summary>
    public GameObject dex; // The goddamn mole 

    /// <summary>
    /// The NPC's mood, set from markers by typeWriter; the player's mood is written to the
    /// CafeClam's Emotion instead.
    /// </summary>
    public string Emotion = "Normal";


    /// <summary>
    /// Base pitch for NPC blips, taken from the NPC's CafeInteractable, or 0.8 for dex lines.
    /// </summary>
    [HideInInspector]public float NPCPitch;//current NPCs pitch
    [HideInInspector] public bool angry; //for animation

    private CafeClam clamMan;


    // Use this for initialization
    void Awake () {
        
        // All blips play through the AudioSource on this same object.
        source = GetComponent<AudioSource>();
    }
	
	// Update is called once per frame
	void Update () {
        

        // Looked up before typeWriter runs, since player mood markers are written to this object's
        // Emotion.
        clamMan = FindObjectOfType<CafeClam>();
        
        if (dialogueActive == true)
        {
            typeWriter();
        }
        
    }

    void typeWriter()
    {
        //if we've reached the end of the dialogue, disable all sounds and animations
        if (letterCounter == textDialogue[currentSentence].Length)
        {
            // At the end letterCounter stays at Length until skipSentence or SetNextSentence
            // resets it, and only the current speaker's flag is cleared.
            if(player == true)
            {
                talking = false;
            }
            else
            {
                NPCTalking = false;
            }
            return;
        }
        
        // typeDelay holds the Time.time after which the next character may be handled, so at most
        // one character is walked per frame.
        if(typeDelay< Time.time)
        {
            
            // Spaces, '.', '?' and the '*', '=' and '+' markers close the speaker's mouth; any
            // other character, including '[' and ']', opens it.
            if (
                textDialogue[currentSentence][letterCounter] != '.' && 
                textDialogue[currentSentence][letterCounter] != ' ' &&
                textDialogue[currentSentence][letterCounter] != '?' &&
                textDialogue[currentSentence][letterCounter] != '*' &&
                textDialogue[currentSentence][letterCounter] != '=' &&
                textDialogue[currentSentence][letterCounter] != '+')
            {
                if (player == true) { talking = true; }
                else { NPCTalking = true; }
            }
            else
            {
                if (player == true) { talking = false; }
                else { NPCTalking = false; }
            }
                        
            // Index 0 has no previous character, so a line's first blip comes from the character
            // after its leading '+' or '='.
            if (letterCounter > 0)
            {
                // A blip plays at each word start: after a space, or right after a speaker marker
                // unless a '.' follows it. For "+Hi you" the blips fall on 'H' (after '+') and 'y'
                // (after the space).
                if (textDialogue[currentSentence][letterCounter - 1] == ' ' ||
                   ((textDialogue[currentSentence][letterCounter - 1] == '=' ||
                     textDialogue[currentSentence][letterCounter - 1] == '+') &&
                    textDialogue[currentSentence][letterCounter] != '.'))
                {
                    
                    // These four exact shown lines belong to dex and use NPCPitch, which
                    // SetNextSentence sets to 0.8 for them, whatever player holds.
                    if (dText.text == "You guys good? Need anything else?" ||
                        dText.text == "You guys want some fruit pie?" ||
                        dText.text == "I think it's the fruit pie." ||
                        dText.text == "I'm glad you guys didn't have any, it's definitely gone bad.")
                    {
                        // Volume scale for PlayOneShot is between 1 and 2, and the pitch wobbles
                        // by up to funkiness around the base.
                        float rand = UnityEngine.Random.Range(1f, 2f);

                        source.pitch = NPCPitch + UnityEngine.Random.Range(-funkiness, funkiness);
                        source.PlayOneShot(talkNoise, rand);
                    }
                    else if (player == true)
                    {
                        float rand = UnityEngine.Random.Range(1f, 2f);

                        // The player's base pitch is 1, so with funkiness .03 each blip lands
                        // between 0.97 and 1.03.
                        source.pitch = 1 + UnityEngine.Random.Range(-funkiness, funkiness);
                        source.PlayOneShot(talkNoise, rand);
                    }
                    else
                    {
                        float rand = Random.Range(1f, 2f);

                        source.pitch = NPCPitch + Random.Range(-funkiness, funkiness);
                        source.PlayOneShot(talkNoise, rand);
                    }
                }
            }

            // Change Text Expression
            if(player == true)
            {
                // A '[' followed by a digit sets the player's mood on clamMan. '3' gives
                // "Schocked" here but "Thinking" for the NPC, and digits 4-7 are hidden from the
                // text but set no mood.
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
                // ']' closes a mood and returns to "Normal".
                if (textDialogue[currentSentence][letterCounter] == ']')
                {
                    clamMan.Emotion = "Normal";
                }
            }

            else
            {
                // The NPC's mood uses the same digit codes but goes to this object's own Emotion
                // field.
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

            // Does stuff
            if (textDialogue[currentSentence][letterCounter] == ' ') { typeDelay = Time.time + (textSpeed * 2f); }
            else { typeDelay = Time.time + (textSpeed * 1); }

            //adds one to our letter counter
            letterCounter += 1;
        }
    }

    //this connects the dialogue back to the interactive box,
    //allows for soft text skip before a big one
    public bool skipSentence()
    {
        if (textDialogue.Length - 1 > currentSentence)
        {
            // Both flags are cleared so that neither speaker keeps talking into the new line.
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
            talking = false; NPCTalking = false;
            // At the end of the conversation the interactable continues and then gets addItem, and
            // false tells the caller no line is left.
            interactable.continueDialogue();
            interactable.addItem();
            return false;
        }
    }
    
    //main command probably called in nearly all of your functions
    public void SetDialogues(string[] dialogue, GameObject NPCTransform, GameObject PlayerTransform, CafeInteractable inter)
    {
        interactable = inter;//sets the current interactible
        textDialogue = dialogue;//sets the array
        target1 = NPCTransform;
        target2 = PlayerTransform;

        // Only the first line is built here, filtered as in SetNextSentence, and the last '+' or
        // '=' in it picks the speaker. For "=[2Oh no]" the box shows "Oh no" and player becomes
        // false.
        dText.text = string.Empty;
        for (int i = 0; i < dialogue[0].Length; i++)
        {
           
            if (dialogue[0][i] != '*' &&
                dialogue[0][i] != '+' &&
                dialogue[0][i] != '=' &&
                dialogue[0][i] != '[' &&
                dialogue[0][i] != ']')
            {
                // A digit 1-7 right after '[' belongs to the mood marker and is not shown.
                if (i > 0 && dialogue[0][i - 1] == '[' &&
                (dialogue[0][i] == '1'||
                dialogue[0][i] == '2' ||
                dialogue[0][i] == '3' ||
                dialogue[0][i] == '4' ||
                dialogue[0][i] == '5' ||
                dialogue[0][i] == '6' ||
                dialogue[0][i] == '7')) { }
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
        currentSentence = 0;//resets the sentence

        letterCounter = 0;//resets the letter

        //***** this sets up the text position above the interactive object, left and right for now*******
 


        //******* this, or the else statement will be the first call to make before dialogue, depending on the script you're making********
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
            // The pitch comes from the CafeInteractable on the NPC object, while the colour comes
            // from the interactable passed in.
            NPCPitch = target1.GetComponent<CafeInteractable>().pitch;
            dText.color = interactable.textColor;
        }
        //turn on canvas, set dialogue to true, start the type writer
        dialogueActive = true;
        dBox.SetActive(true);
    }

    private void positionText(GameObject target)
    {

        // The TextPoint's x is clamped to 5.19 in world space before it is projected, so a point
        // at x 7 is placed as if it were at 5.19, with its own y and z. The z of dText stays
        // unchanged.
        if (target.GetComponentInChildren<TextPoint>().transform.position.x > 5.19)
        {
            dText.transform.position = new Vector3(Camera.main.WorldToScreenPoint(new Vector3(5.19f, target.GetComponentInChildren<TextPoint>().transform.position.y, target.GetComponentInChildren<TextPoint>().transform.position.z)).x,
            Camera.main.WorldToScreenPoint(target.GetComponentInChildren<TextPoint>().transform.position).y, dText.transform.position.z);
        }
        else
        {
            dText.transform.position = new Vector3(Camera.main.WorldToScreenPoint(target.GetComponentInChildren<TextPoint>().transform.position).x,
           Camera.main.WorldToScreenPoint(target.GetComponentInChildren<TextPoint>().transform.position).y, dText.transform.position.z);
        }
    }

    /// <summary>
    /// Rebuilds the shown text for a later line and picks speaker, position, colour and pitch.
    /// currentSentence is not changed here, so skipSentence increments it first.
    /// </summary>
    public void SetNextSentence(string dialogue)//main command probably called in nearly all of your functions
    {
       
        dText.text = string.Empty;
        
        for (int i = 0; i < dialogue.Length; i++)
        {
           
            if (dialogue[i] != '*' &&
                dialogue[i] != '+' &&
                dialogue[i] != '=' &&
                dialogue[i] != '[' &&
                dialogue[i] != ']')
            {
                if(i > 0 && dialogue[i-1] == '[' && 
                (dialogue[i] == '1'||
                dialogue[i] == '2' ||
                dialogue[i] == '3' ||
                dialogue[i] == '4' ||
                dialogue[i] == '5' ||
                dialogue[i] == '6' ||
                dialogue[i] == '7') ){}
                else
                {
                    dText.text += dialogue[i];
                }
            }
            // Kept apart from the filter above because '+' and '=' are never shown but still
            // switch the speaker. If neither appears, the previous line's speaker carries over.
            if(dialogue[i] == '+')
            {
                player = true;
            }
            else if(dialogue[i] == '=')
            {
                player = false;
            }
            
        }

        letterCounter = 0;//resets the letter

        //reset the box, start the type writer
        dialogueActive = true;
        dBox.SetActive(true);


        // ***** sets up the pitches and text positions the same as before, moleman should be moved up, especially in the center spot ******
        if (dText.text == "You guys good? Need anything else?" ||
            dText.text == "You guys want some fruit pie?" ||
            dText.text == "I think it's the fruit pie." ||
            dText.text == "I'm glad you guys didn't have any, it's definitely gone bad.")
        {
            // The test uses the filtered text, so these lines match only when their markers strip
            // down to exactly this wording.
            talking = false;
            positionText(dex);
            dText.color = dex.GetComponent<CafeInteractable>().textColor;


            NPCPitch = 0.8f;
        }
        else if (player == true)
        {

            positionText(target2);
            // Unlike in SetDialogues, the player's flag starts true here; typeWriter updates it
            // from the first character on.
            talking = true;
            dText.color = Color.white;

        }
        else
        {
            positionText(target1);
            talking = false;
            NPCPitch = target1.GetComponent<CafeInteractable>().pitch;
            dText.color = interactable.textColor;

              
        }

    }
    // if player cancels the dialogue box, stops everything
    public void cancelDialogue()
    {
        // textDialogue, currentSentence and letterCounter are kept; only the box, the flags and
        // the interactable's buttons are reset.
        dBox.SetActive(false);

        dialogueActive = false;
        talking = false;
        NPCTalking = false;
        // interactable is only set by SetDialogues, so it is null before any conversation has
        // started.
        if (interactable != null) { interactable.removeButtons(); }
    }
    //checks if we're on our last sentence, also resets the counter after its run
    public bool IsSentenceDone()
    {
        // Returns true only once the last line has been fully walked. An earlier finished line, or
        // no array at all, gives false.
        if(textDialogue != null)
        {
            if (textDialogue.Length > currentSentence)
            {
                if (letterCounter == textDialogue[currentSentence].Length)
                {
                    if (textDialogue.Length - 1 > currentSentence)
                    {
                        return false;
                    }
                    // Resetting the counter means a second call right after sees the line as
                    // unfinished and returns false.
                    letterCounter = 0;
                    return true;
                }
            }
        }
        
        return false;
    }
}
