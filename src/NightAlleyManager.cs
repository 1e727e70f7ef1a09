/*
 * Runs one dialogue exchange between the player and another character. SetDialogues stores the
 * sentence array and shows the first sentence. Update then calls typeWriter each frame, which
 * walks the raw sentence one character per delay, toggles the talking flags, plays word blips and
 * sets facial emotion from markers. skipSentence moves through the array via SetNextSentence and,
 * after the last sentence, closes the box and hands control back to the interactable. Markers are
 * '+' for player speech, '=' for the other character, '[' plus a digit for an emotion and ']' to
 * end it.
 */
using UnityEngine;
using UnityEngine.UI;

public class NightAlleyManager : MonoBehaviour
{
    public GameObject dBox;
    public Text dText;
    public float textSpeed = 0.05f; //time in seconds!
    public AudioClip talkNoise;
    //Very Funky! This number represents the percentage of pitch difference of each instance!
    public float funkiness = 0.03f;
    public bool dialogueActive;
    string[] textDialogue;
    /// <summary>
    /// Absolute Time.time threshold; typeWriter only steps once Time.time has passed it.
    /// </summary>
    float typeDelay;
    /// <summary>
    /// Indexes the raw sentence, markers included, not the displayed text; the sentence counts as
    /// finished when it equals the raw length.
    /// </summary>
    int letterCounter;
    AudioSource source;
    int currentSentence; //variable to access the current dialogue index in the array of string
    public bool talking; //is player talking
    public bool NPCTalking; //is npc talking
    
    //this section has to do with the emotions of anim things
    bool player;
    /// <summary>
    /// Receives continueDialogue, addItem and removeButtons calls, and supplies the other speaker's
    /// text colour.
    /// </summary>
    NightAlleyInteractable interactable;
    /// <summary>
    /// target1 is the other character and target2 the player, as stored by SetDialogues;
    /// positionText places the text over one of them.
    /// </summary>
    GameObject target1;
    GameObject target2;
    
    /// <summary>
    /// Base pitch for the other character's blips, read from target1 by SetDialogues and
    /// SetNextSentence on each of that character's sentences.
    /// </summary>
    [HideInInspector] public float NPCPitch;
    public string Emotion = "Normal";
    [HideInInspector] public bool angry;
    /// <summary>
    /// First NightAlleyClam found in the scene; emotion markers in player sentences are written to
    /// its Emotion.
    /// </summary>
    NightAlleyClam clamMan;
    
    void Awake()
    {
        // Blips and pitch changes go through this AudioSource, so one must sit on the same
        // GameObject.
        source = GetComponent<AudioSource>();
    }

    void Start()
    {
        clamMan = FindObjectOfType<NightAlleyClam>();
    }

    // Update is called once per frame
    void Update()
    {
        // dialogueActive is set by SetDialogues and SetNextSentence and cleared at the end of
        // skipSentence or by cancelDialogue.
        if(dialogueActive == true)
        {
            typeWriter();
        }
    }
    void typeWriter()
    {
         
        //check if the sentence is done
        if(letterCounter == textDialogue[currentSentence].Length)
        {
            // At the raw length the counter stops and the speaker's flag is cleared every frame,
            // so the sentence waits here until skipSentence or IsSentenceDone acts.
            if(player == true)
            {
                //stop player animation here
                talking = false;
            }
            if(player == false)
            {
                NPCTalking = false;
            }
        }

        else if(typeDelay < Time.time)
        {
            // Markers, spaces, full stops and question marks count as silent and close the mouth;
            // any other character opens it for whoever is speaking.
            if(textDialogue[currentSentence][letterCounter] != '.' && textDialogue[currentSentence][letterCounter] != ' ' && textDialogue[currentSentence][letterCounter] != '?' && textDialogue[currentSentence][letterCounter] != '*' && textDialogue[currentSentence][letterCounter] != '=' && textDialogue[currentSentence][letterCounter] != '+')
            {
                //play player animation here
                if(player == true)
                {
                    talking = true;
                }
                if(player == false)
                {
                    NPCTalking = true;
                }
            }
            else if(player == true)
            {
                talking = false;
            }
            else
            {
                NPCTalking = false;
            }
            // The blip test looks one character back, so index 0 never blips. Because && binds
            // tighter than ||, a preceding space always plays, while a preceding '+' or '=' plays
            // only if the current character is not '.'; in "+Hi there" blips fire on 'H' and 't'.
            if(letterCounter > 0)
            {
                //plays audio when a new word is spoken
                if(textDialogue[currentSentence][letterCounter -1] == ' ' || (textDialogue[currentSentence][letterCounter -1] == '=' || textDialogue[currentSentence][letterCounter -1] == '+') && textDialogue[currentSentence][letterCounter] != '.')
                {
                    //pitch change for player
                    if(player == true)
                    {
                        // random scales PlayOneShot volume between 1 and 2; the pitch set on
                        // source stays until the next blip changes it.
                        float random = UnityEngine.Random.Range(1f,2f);
                        source.pitch = 1 + UnityEngine.Random.Range(-funkiness, funkiness);
                        source.PlayOneShot(talkNoise,random);
                    }
                    //pitch change for NPC
                    if(player == false)
                    {
                        float random = UnityEngine.Random.Range(1f,2f);
                        // The other character's blips centre on NPCPitch instead of 1.
                        source.pitch = NPCPitch + UnityEngine.Random.Range(-funkiness, funkiness);
                        source.PlayOneShot(talkNoise,random);
                    }
                }
            }
            //this is for emotions for player
            if(player == true)
            {
                // A mood starts where '[' is met, chosen by the next character: 1, 2 and 3 map to
                // moods, while other digits leave the mood unchanged; a ']' returns it to Normal.
                if(textDialogue[currentSentence][letterCounter] == '[' && textDialogue[currentSentence][letterCounter + 1] == '1')
                {
                    clamMan.Emotion = "Angry";
                }
                if(textDialogue[currentSentence][letterCounter] == '[' && textDialogue[currentSentence][letterCounter + 1] == '2')
                {
                    clamMan.Emotion = "Sad";
                }
                if(textDialogue[currentSentence][letterCounter] == '[' && textDialogue[currentSentence][letterCounter + 1] == '3')
                {
                    clamMan.Emotion = "Shocked";
                }
                if(textDialogue[currentSentence][letterCounter] == ']')
                {
                    clamMan.Emotion = "Normal";
                }
            }
            //this is for emotions for NPC
            else
            {
                // Here the mood goes to this manager's own Emotion, and '3' means Thinking rather
                // than Shocked.
                if(textDialogue[currentSentence][letterCounter] == '[' && textDialogue[currentSentence][letterCounter + 1] == '1')
                {
                    Emotion = "Angry";
                }
                if(textDialogue[currentSentence][letterCounter] == '[' && textDialogue[currentSentence][letterCounter + 1] == '2')
                {
                    Emotion = "Sad";
                }
                if(textDialogue[currentSentence][letterCounter] == '[' && textDialogue[currentSentence][letterCounter + 1] == '3')
                {
                    Emotion = "Thinking";
                }
                if(textDialogue[currentSentence][letterCounter] == ']')
                {
                    Emotion = "Normal";
                }
            }
            //speed change!!
            if(textDialogue[currentSentence][letterCounter] == ' ')
            {
                // A space waits twice as long: with textSpeed 0.05 the pause after a space is 0.1
                // seconds, and after any other character 0.05.
                typeDelay = Time.time + textSpeed * 2;
            }
            else
            {
                typeDelay = Time.time + textSpeed;
            }
            //type next thing
            letterCounter +=1;
        }
    }

    public bool skipSentence()
    {
        // With another sentence left, it advances, shows it and returns true; on the last sentence
        // it closes the box, clears the flags, lets the interactable continue and add its item,
        // and returns false.
        if(textDialogue.Length -1 > currentSentence)
        {
            talking = false;
            NPCTalking = false;
            currentSentence +=1;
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
    /// Stores the whole exchange and shows its first sentence; it must run before typeWriter,
    /// skipSentence or IsSentenceDone, which read the stored array, targets and interactable.
    /// </summary>
    public void SetDialogues(string[] dialogue, GameObject NPCTransform, GameObject PlayerTransform, NightAlleyInteractable inter)
    {
        interactable = inter;
        textDialogue = dialogue;
        target1 = NPCTransform;
        target2 = PlayerTransform;
        dText.text = string.Empty;
        //place sentence with player or NPC target
        for(int i = 0; i < dialogue[0].Length; i++)
        {
            // The shown text keeps every character except markers, and a digit straight after '['
            // is dropped too. Only '+' and '=' set the speaker, and the last one in the sentence
            // wins; with neither, player keeps its earlier value.
            if(dialogue[0][i] != '*' && dialogue[0][i] != '+' && dialogue[0][i] != '=' && dialogue[0][i] != '[' && dialogue[0][i] != ']')
            {
                //if emotion is present
                if(i > 0 && dialogue[0][i-1] == '[' && (dialogue[0][i] == '1' || dialogue[0][i] == '2' || dialogue[0][i] == '3' || dialogue[0][i] == '4' || dialogue[0][i] == '5' || dialogue[0][i] == '6' || dialogue[0][i] == '7'))
                {
                    //do nothing
                }
                else
                {
                    dText.text += dialogue[0][i];
                }
            }
            else if(dialogue[0][i] == '+')
            {
                player = true;
            }
            else if(dialogue[0][i] == '=')
            {
                player = false;
            }
        }

        // Both counters restart so typeWriter walks the first sentence from its first raw
        // character.
        currentSentence = 0;
        letterCounter = 0; //letter placehold type

        if(player == true)
        {
            //player talking
            positionText(target2);
            talking = false;
            dText.color = UnityEngine.Color.white;
        }
        else
        {   
            //npc talking
            positionText(target1); //npc talking
            talking = false;
            // The other character's base pitch comes from the NightAlleyInteractable on target1.
            NPCPitch = target1.GetComponent<NightAlleyInteractable>().pitch;
            // The player's text is always white, while the other speaker's colour comes from the
            // interactable.
            dText.color = interactable.textColor;
        }

        dialogueActive = true;
        dBox.SetActive(true);
    }

    void positionText(GameObject target)
    {
        // Projects the target's TextPoint child from world to screen space with the main camera
        // and moves the text there, keeping the text's own z.
        dText.transform.position = new Vector3
        (
            Camera.main.WorldToScreenPoint(target.GetComponentInChildren<TextPoint>().transform.position).x,
            Camera.main.WorldToScreenPoint(target.GetComponentInChildren<TextPoint>().transform.position).y,
            dText.transform.position.z
        );
    }

    /// <summary>
    /// The stripped sentence is written to dText whole, the speaker markers are read again, and
    /// letterCounter restarts so typeWriter walks the new raw string.
    /// </summary>
    public void SetNextSentence(string dialogue)
    {
        dText.text = string.Empty;
        for(int i = 0; i < dialogue.Length; i++)
        {
            if(dialogue[i] != '*' && dialogue[i] != '+' && dialogue[i] != '=' && dialogue[i] != '[' && dialogue[i] != ']')
            {
                //if emotion is present
                if(i > 0 && dialogue[i-1] == '[' && (dialogue[i] == '1' || dialogue[i] == '2' || dialogue[i] == '3' || dialogue[i] == '4' || dialogue[i] == '5' || dialogue[i] == '6' || dialogue[i] == '7'))
                {
                    //do nothing
                }
                else
                {
                    dText.text += dialogue[i];
                }
            }
            if(dialogue[i] == '+')
            {
                player = true;
            }
            else if(dialogue[i] == '=')
            {
                player = false;
            }
        }

        letterCounter = 0; //letter placehold count!

        dialogueActive = true;
        dBox.SetActive(true);
        if(player == true)
        {
            //player talking
            positionText(target2);
            talking = true;
            dText.color = UnityEngine.Color.white;
        }
        else
        {   
            //npc talking
            positionText(target1);
            talking = false;
            NPCPitch = target1.GetComponent<NightAlleyInteractable>().pitch;
            dText.color = interactable.textColor;
        }
    }

    /// <summary>
    /// Unlike the end of skipSentence, this closes the box without calling continueDialogue or
    /// addItem; the null check covers a cancel before SetDialogues has stored an interactable.
    /// </summary>
    public void cancelDialogue()
    {
        dBox.SetActive(false);
        dialogueActive = false;
        talking = false;
        NPCTalking = false;
        //remove button only for the dialogue options
        if(interactable != null)
        {
            interactable.removeButtons();
        }
    }

    /// <summary>
    /// Returns true only when the last sentence has been fully walked; a finished earlier sentence
    /// returns false so the caller can skip forward.
    /// </summary>
    public bool IsSentenceDone()
    {
        if(textDialogue != null)
        {
            if(textDialogue.Length > currentSentence && letterCounter == textDialogue[currentSentence].Length)
            {
                if(textDialogue.Length -1 > currentSentence)
                {
                    
                    return false;
                }
                else
                {
                    //reset letter counter
                    letterCounter = 0;
                    // After the counter reset, an immediate second call returns false for a
                    // non-empty sentence.
                    return true;
                }
            }
        }
        return false;
        
    }
}
