/*
 * Plays dialogue as timed voice blips rather than by revealing letters: SetDialogues or
 * SetNextSentence strips the marker characters, puts the whole sentence into dText at once and
 * picks the speaker, and then Update calls typeWriter every frame to walk the raw sentence one
 * character per textSpeed. As it walks, typeWriter plays a blip at each word start, sets the
 * talking flags and applies mood markers. skipSentence moves to the next entry of textDialogue;
 * after the last one it hides the box and hands control back to the interactable. The shared state
 * is currentSentence, letterCounter and player, so SetDialogues must run before typeWriter,
 * skipSentence or SetNextSentence can index textDialogue.
 */
using UnityEngine;
using UnityEngine.UI;

public class puzzleManager : MonoBehaviour
{
    public GameObject dBox;
    public Text dText;

    public AudioClip talkNoise;
    public bool dialogueActive;
    string[] textDialogue;

    /// <summary>
    /// The Time.time at which the next character may be processed; typeWriter handles at most one
    /// character per frame, and only once this time has passed.
    /// </summary>
    float typeDelay;
    int letterCounter;

    /// <summary>
    /// Seconds between characters; at 0.05 a 20-character sentence takes about one second to walk.
    /// </summary>
    public float textSpeed = 0.05f;
    /// <summary>
    /// Half-width of the random pitch spread, so a player blip plays at a pitch between 0.97 and
    /// 1.03 by default.
    /// </summary>
    public float funkiness = 0.03f;

    AudioSource source;

    void Awake()
    {
        source = GetComponent<AudioSource>();
    }
    int currentSentence;
    public bool talking;
    public bool NPCTalking;
    public string Emotion = "Normal";
    bool player;
    puzzleInteractable interactable;
    GameObject target1;
    GameObject target2;

    /// <summary>
    /// Base pitch for non-player blips, with the funkiness spread added around it.
    /// </summary>
    [HideInInspector]
    public float NPCPitch;
    [HideInInspector]
    public bool angry;

    puzzleClam clamMan;

    private void Update()
    {
        // Looked up before typeWriter runs, so clamMan is current whenever a player line sets its
        // mood.
        clamMan = FindObjectOfType<puzzleClam>();
        if (dialogueActive)
        {
            typeWriter();
        }

    }
    /// <summary>
    /// Walks the raw sentence, markers included, while dText already holds the stripped text;
    /// letterCounter indexes the raw string and is compared against its length.
    /// </summary>
    void typeWriter()
    {
        // At the end of the sentence only the flag of the current speaker is cleared, and nothing
        // advances until skipSentence is called.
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
        else
        {
            if (typeDelay < Time.time)
            {
                // Spaces, punctuation and marker characters count as pauses, so the mouth flag is
                // off on them and on for other characters.
                if (textDialogue[currentSentence][letterCounter] != '.' && textDialogue[currentSentence][letterCounter] != ' ' && textDialogue[currentSentence][letterCounter] != '?' && textDialogue[currentSentence][letterCounter] != '*'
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
                    // A blip plays on the first character of each word, meaning after a space, or
                    // right after a speaker marker unless that character is a '.'. For "=Hi there"
                    // blips play at 'H' and at 't'.
                    if (textDialogue[currentSentence][letterCounter - 1] == ' ' || ((textDialogue[currentSentence][letterCounter - 1] == '=' || textDialogue[currentSentence][letterCounter - 1] == '+') && textDialogue[currentSentence][letterCounter] != '.'))
                    {
                        if (player)
                        {
                            // Volume is random between 1 and 2 for each blip, so repeated blips do
                            // not sound the same.
                            float vol = Random.Range(1f, 2f);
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
                // '[' followed by 1, 2 or 3 sets a mood that lasts until ']'. Player lines set the
                // mood of the puzzleClam object and other lines set this object's Emotion, and the
                // third mood differs between the two.
                if (player)
                {
                    if (textDialogue[currentSentence][letterCounter] == '[' && textDialogue[currentSentence][letterCounter + 1] == '1')
                        clamMan.Emotion = "Angry";
                    if (textDialogue[currentSentence][letterCounter] == '[' && textDialogue[currentSentence][letterCounter + 1] == '2')
                        clamMan.Emotion = "Sad";
                    if (textDialogue[currentSentence][letterCounter] == '[' && textDialogue[currentSentence][letterCounter + 1] == '3')
                        clamMan.Emotion = "Schocked";
                    if (textDialogue[currentSentence][letterCounter] == ']')
                        clamMan.Emotion = "Normal";
                }
                else
                {
                    if (textDialogue[currentSentence][letterCounter] == '[' && textDialogue[currentSentence][letterCounter + 1] == '1')
                        Emotion = "Angry";
                    if (textDialogue[currentSentence][letterCounter] == '[' && textDialogue[currentSentence][letterCounter + 1] == '2')
                        Emotion = "Sad";
                    if (textDialogue[currentSentence][letterCounter] == '[' && textDialogue[currentSentence][letterCounter + 1] == '3')
                        Emotion = "Thinking";
                    if (textDialogue[currentSentence][letterCounter] == ']')
                        Emotion = "Normal";
                }

                if(textDialogue[currentSentence][letterCounter] == ' ')
                {
                    typeDelay = Time.time + textSpeed * 2;
                }else
                {
                    typeDelay = Time.time + textSpeed;
                }
                letterCounter++;
            }
        }
    }
    /// <summary>
    /// Returns true if there was another sentence to show. On the last sentence it closes the box,
    /// calls continueDialogue before addItem, and returns false.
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
    /// Starts a conversation from sentence 0. NPCTransform and PlayerTransform must each have a
    /// TextPoint child, because positionText places the text there.
    /// </summary>
    public void SetDialogues(string[] dialogue, GameObject NPCTransform, GameObject PlayerTransform, puzzleInteractable inter)
    {
        interactable = inter;
        textDialogue = dialogue;
        target1 = NPCTransform;
        target2 = PlayerTransform;
        dText.text = string.Empty;
        // Builds the visible text by dropping '*', '+', '=', '[' and ']' and the digit 1–7 that
        // follows a '['. The speaker comes from the last '+' (player) or '=' (other) in the line,
        // so "=Hi [1no]" shows "Hi no" spoken by the other character.
        for(int index = 0; index < dialogue[0].Length; index++)
        {
            if (dialogue[0][index] != '*' && dialogue[0][index] != '+' && dialogue[0][index] != '=' && dialogue[0][index] != '[' && dialogue[0][index] != ']')
            {
                if (index > 0 && dialogue[0][index-1] == '[' && (dialogue[0][index] == '1' || dialogue[0][index] == '2' || dialogue[0][index] == '3' || dialogue[0][index] == '4' || dialogue[0][index] == '5' || dialogue[0][index] == '6' || dialogue[0][index] == '7'))
                {
                    
                }
                else
                    dText.text = dText.text + dialogue[0][index];
            }
            else
            {
                if (dialogue[0][index] == '+')
                {
                    player = true;
                    
                }
                else if (dialogue[0][index] == '=')
                {
                    player = false;
                }
            }
        }
        currentSentence = 0;
        letterCounter = 0;
        // Player lines are white and sit over the player; other lines use the interactable's
        // textColor and sit over the NPC.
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
    /// Converts the TextPoint's world position to screen coordinates and keeps dText's own z.
    /// </summary>
    void positionText(GameObject target)
    {
        dText.transform.position = new Vector3(Camera.main.WorldToScreenPoint(target.GetComponentInChildren<TextPoint>().transform.position).x, Camera.main.WorldToScreenPoint(target.GetComponentInChildren<TextPoint>().transform.position).y, dText.transform.position.z);

    }
    /// <summary>
    /// Uses the same stripping and speaker rules as SetDialogues, but sets talking to true for a
    /// player line.
    /// </summary>
    public void SetNextSentence(string dialogue)
    {
        dText.text = string.Empty;
        for(int index = 0; index < dialogue.Length; index++)
        {
            if (dialogue[index] != '*' && dialogue[index] != '+' && dialogue[index] != '=' && dialogue[index] != '[' && dialogue[index] != ']')
            {
                if (index > 0 && dialogue[index - 1] == '[' && (dialogue[index] == '1' || dialogue[index] == '2' || dialogue[index] == '3' || dialogue[index] == '4' || dialogue[index] == '5' || dialogue[index] == '6' || dialogue[index] == '7'))
                {
                    continue;
                }
                else
                    dText.text = dText.text + dialogue[index];
            }
            if (dialogue[index] == '+')
            {
                player = true;
            }
            else if (dialogue[index] == '=')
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
    /// Closes the box without calling continueDialogue or addItem; removeButtons is called only if
    /// a conversation has set an interactable.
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
    /// Returns true only when the last sentence has been fully walked, and resets letterCounter to
    /// 0 when it does. A finished sentence that is not the last, a missing dialogue and an
    /// out-of-range sentence index all return false.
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
                else
                {
                    
                    return false;
                }
            }
            else
            {
                return false;
            }
        }
        else
        {
            return false;
        }
    }
}
