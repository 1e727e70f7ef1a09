/*
 * Shows a dialogue box whose whole sentence text is set at once, while a per-frame walker steps
 * through the raw sentence one character per interval to drive talking flags, blip sounds and
 * emotion names. SetDialogues must run before Update can type, since typeWriter indexes
 * textDialogue. skipSentence either advances through SetNextSentence or, on the last sentence,
 * closes the box and calls back into the stored KnotInteractable. Marker characters in the raw
 * text pick the speaker ('+' player, '=' other) and the emotion ('[' plus a digit, ']' resets),
 * and they are stripped from the shown text.
 */
using UnityEngine;
using UnityEngine.UI;

public class KnotManager : MonoBehaviour
{
    public GameObject dBox;
    public Text dText;
    public AudioClip talkNoise;
    /// <summary>
    /// While true, Update runs typeWriter every frame; SetDialogues and SetNextSentence set it,
    /// while cancelDialogue and the final skipSentence clear it.
    /// </summary>
    public bool dialogueActive = false;
    private string[] textDialogue;

    public float textSpeed = 0.05f;
    /// <summary>
    /// Absolute Time.time value that must pass before the next character is processed.
    /// </summary>
    private float typeDelay;
    /// <summary>
    /// Index into the raw sentence, markers included, so it counts up to the raw length, not the
    /// length of the shown text.
    /// </summary>
    private int letterCounter = 0;
    /// <summary>
    /// Half-width of the random pitch offset; with 0.03 the player's pitch falls between 0.97 and
    /// 1.03.
    /// </summary>
    public float funkiness = 0.03f;

    private AudioSource source;

    private int currentSentence = 0;
    public bool talking = false;
    public bool NPCTalking = false;

    /// <summary>
    /// Chosen by the last '+' or '=' in a sentence and never reset, so a sentence with no marker
    /// keeps the previous speaker.
    /// </summary>
    bool player = false;
    KnotInteractable interactable;
    /// <summary>
    /// target1 is the NPC object and target2 the player object; positionText anchors the text to
    /// one of them.
    /// </summary>
    GameObject target1, target2;
    [HideInInspector] public float NPCPitch;
    [HideInInspector] public bool angry;
    KnotClam clamMan;
    public string Emotion = "Normal";
    void Awake()
    {
        source = GetComponent<AudioSource>();
    }
    // Update is called once per frame
    void Update()
    {
        // Looked up every frame, so clamMan refers to the current KnotClam when typeWriter sets
        // emotions during player lines.
        clamMan = FindObjectOfType<KnotClam>();
        if (dialogueActive)
        {
            typeWriter();
        }
    }
    void typeWriter()
    {
        // Once the whole raw sentence is walked, the speaker flag is cleared and nothing more
        // happens until skipSentence or IsSentenceDone resets letterCounter.
        if (letterCounter == textDialogue[currentSentence].Length)
        {
            if(player)
            {
                talking = false;
            }
            else { 
                NPCTalking = false; 
            }
            return;
        }
        if (typeDelay < Time.time)
        {
           
            // Letters set the current speaker's flag, while punctuation, spaces and markers clear
            // it, so the flag drops between words.
            if(textDialogue[currentSentence][letterCounter] != '.' && textDialogue[currentSentence][letterCounter] != ' ' && textDialogue[currentSentence][letterCounter] != '?' && textDialogue[currentSentence][letterCounter] != '*' && textDialogue[currentSentence][letterCounter] != '=' && textDialogue[currentSentence][letterCounter] != '+')
            {
                if(player)
                {
                    talking = true;
                }
                else
                {
                    NPCTalking = true;
                }
            }
            else if(player)
            {
                talking = false;
                
            }
            else { NPCTalking = false; }
            if(letterCounter > 0)
            {
                // Because && binds tighter than ||, the blip plays after any space, or after '='
                // or '+' unless the current character is '.'. For "+Hi there" it plays at 'H' and
                // at 't'.
                if (textDialogue[currentSentence][letterCounter - 1] == ' ' || (textDialogue[currentSentence][letterCounter - 1] == '=' || textDialogue[currentSentence][letterCounter - 1] == '+') && textDialogue[currentSentence][letterCounter] != '.')
                {
                    if(player)
                    {
                        // Volume scale is random in 1..2; the pitch is set just before each
                        // one-shot.
                        float random = UnityEngine.Random.Range(1.0f, 2.0f);
                        source.pitch = 1.0f + UnityEngine.Random.Range(-funkiness, funkiness);
                        source.PlayOneShot(talkNoise, random);
                    }
                    else
                    {
                        float random = UnityEngine.Random.Range(1.0f, 2.0f);
                        source.pitch = NPCPitch + UnityEngine.Random.Range(-funkiness, funkiness);
                        source.PlayOneShot(talkNoise, random);    
                    }
                }
            }

            if(player)
            {
                // During player lines the marker sets the KnotClam's emotion: "[1" gives Angry,
                // "[2" Sad, "[3" Schocked, and ']' gives Normal.
                if (textDialogue[currentSentence][letterCounter] == '[' && textDialogue[currentSentence][letterCounter +1] == '1')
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
                // During other speakers' lines the same markers set this object's Emotion, but
                // "[3" maps to Thinking here.
                if(textDialogue[currentSentence][letterCounter] == '[' && textDialogue[currentSentence][letterCounter + 1] == '1')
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
                    typeDelay = Time.time + (textSpeed * 2);
                }
                else
                {
                    typeDelay = Time.time + textSpeed;
                }
            
                letterCounter++;
        }
       

    }
    public bool skipSentence()
    {
        // With 3 sentences, indices 0 and 1 advance; at 2, the test 2 > 2 fails and the
        // conversation ends.
        if(textDialogue.Length - 1 > currentSentence)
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
            
            // The conversation end notifies the interactable and then grants its item; the box is
            // already hidden by then.
            interactable.continueDialogue();
            interactable.addItem();
            
            return false;
        }
    }
    /// <summary>
    /// Starts a conversation by storing the interactable and targets, then showing the first
    /// sentence with its markers removed.
    /// </summary>
    public void SetDialogues(string [] dialogue, GameObject NPCTransform, GameObject PlayerTransform, KnotInteractable inter)
    {
        interactable = inter;
        
        textDialogue = dialogue;
        target1 = NPCTransform;
        target2 = PlayerTransform;
        dText.text = string.Empty;
        for (int i = 0; i < dialogue[0].Length; i++)
        {
            // Markers are skipped, and the digit 1–7 right after '[' is dropped too. For example,
            // "+Hi [1there]" shows "Hi there" with player true.
            if(dialogue[0][i] != '*' && dialogue[0][i] != '+' && dialogue[0][i] != '=' && dialogue[0][i] != '[' && dialogue[0][i] != ']')
            {
                if(i > 0 && dialogue[0][i-1] == '[' && (dialogue[0][i] == '1'|| dialogue[0][i] == '2' || dialogue[0][i] == '3' || dialogue[0][i] == '4'||
                    dialogue[0][i] == '5' || dialogue[0][i] == '6' || dialogue[0][i] == '7'))
                {
                    continue;
                }
                dText.text = dText.text + dialogue[0][i];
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
        // Both counters restart so typeWriter walks the new first sentence from its start.
        currentSentence = 0;
        letterCounter = 0;
      

        // For the first sentence talking stays false for either speaker; the NPC text takes the
        // interactable's colour, and the player's text is white.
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

            dText.color = inter.textColor;
        }

        dialogueActive = true;
        dBox.SetActive(true);

    }
    private void positionText(GameObject target)
    {

        // Moves the text to the screen point of the target's TextPoint child, keeping the text's
        // own z.
        dText.transform.position = new Vector3(Camera.main.WorldToScreenPoint(target.GetComponentInChildren<TextPoint>().transform.position).x,
            Camera.main.WorldToScreenPoint(target.GetComponentInChildren<TextPoint>().transform.position).y, dText.transform.position.z);
    }
    /// <summary>
    /// Applies the same stripping as SetDialogues to a later sentence; unlike SetDialogues, it sets
    /// talking to true when the player speaks.
    /// </summary>
    public void SetNextSentence(string dialogue)
    {
        dText.text = string.Empty;
        for (int i = 0; i < dialogue.Length; i++)
        {
            if (dialogue[i] != '*' && dialogue[i] != '+' && dialogue[i] != '=' && dialogue[i] != '[' && dialogue[i] != ']')
            {
                if (i > 0 && dialogue[i - 1] == '[' && (dialogue[i] == '1' || dialogue[i] == '2' || dialogue[i] == '3' || dialogue[i] == '4' ||
                    dialogue[i] == '5' || dialogue[i] == '6' || dialogue[i] == '7'))
                {
                    continue;
                }
                dText.text = dText.text + dialogue[i];
            }
         
            // The speaker check runs on every character, separately from the stripping test above.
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
    /// Hides the box without touching currentSentence or letterCounter; removeButtons is only
    /// called once an interactable has been stored.
    /// </summary>
    public void cancelDialogue()
    {
        dBox.SetActive(false);
        dialogueActive = false; 

        talking = false;
        NPCTalking = false;
        if(interactable != null)
        {
            interactable.removeButtons();
        }
    }
    /// <summary>
    /// Returns true only when the final sentence has been fully walked; earlier finished sentences,
    /// a missing dialogue and an index past the end all give false.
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
                        // Resetting the counter means typeWriter walks the final sentence again
                        // while dialogueActive stays true.
                        letterCounter = 0;
                        
                        return true;
                    }
                    
                    
                }
            }
            return false;
        }
        return false;
    }
}
