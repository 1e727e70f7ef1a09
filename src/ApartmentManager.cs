/*
 * Runs a dialogue box for a conversation: the interactable passes in the sentences and the two
 * speakers, and each frame walks the current sentence one character at a time to drive talking
 * flags, voice blips and moods. Marker characters in each sentence pick the speaker ('+' player,
 * '=' character) and set moods ('[' with a digit, then ']'), and they are removed from the
 * displayed text. skipSentence moves to the next sentence or closes the box and calls back into
 * the interactable, and IsSentenceDone reports when the last sentence has been fully walked.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class ApartmentManager : MonoBehaviour
{
    /// <summary>
    /// Seconds between processed characters, measured against Time.time.
    /// </summary>
    public float textSpeed = 0.05f;
    /// <summary>
    /// Half-width of the random pitch spread added to each blip, so 0.03 gives pitches in base ±
    /// 0.03.
    /// </summary>
    public float funkiness = 0.03f;
    public GameObject dBox;
    public Text dText;
    public AudioClip talkNoise;
    public bool dialogueActive = false;
    public string Emotion = "Normal";
    private string[] textDialogue;
    /// <summary>
    /// Time.time after which typeWriter may process the next character.
    /// </summary>
    private float typeDelay = 0.0f;
    /// <summary>
    /// Index into the raw sentence, markers included, not into the displayed text.
    /// </summary>
    private int letterCounter = 0;
    private AudioSource source;
    private int currentSentence;
    public bool talking = false;
    public bool NPCTalking = false;
    /// <summary>
    /// True while the player is the speaker, set by the last '+' or '=' found in a sentence and
    /// kept across sentences that have neither.
    /// </summary>
    private bool player = false;
    private ApartmentInteractable interactable;
    private GameObject target1;
    private GameObject target2;
    [HideInInspector]
    public float NPCPitch;
    [HideInInspector]
    public bool angry = false;
    private ApartmentClam clamMan;
    
    private void Awake()
    {
        source = GetComponent<AudioSource>();
    }

    
    

    private void Update()
    {
        // Looked up again every frame, so the ApartmentClam mood targets below follow whichever
        // one is currently in the scene.
        clamMan = FindObjectOfType<ApartmentClam>();

        if (dialogueActive)
        {
            typeWriter();
        }
        

    }

    




    void typeWriter()
    {
        // Once the whole raw sentence has been walked, the current speaker's flag is cleared and
        // the counter stays put, so every later frame lands here until the sentence changes.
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

            // Periods, spaces, question marks and the marker characters '*', '=', '+' count as
            // silence, while every other character, including '[' and ']', counts as speech.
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

            
            else if (player == true)
            {

                talking = false;
            }

            else
            {
                NPCTalking = false;
                

            }



            if (letterCounter > 0)
            {
                // A blip plays only on the first character of a word, meaning after a space or
                // right after a speaker marker unless that character is a period. For "+Hi there",
                // blips sound at 'H' (index 1) and 't' (index 4).
                if (textDialogue[currentSentence][letterCounter - 1] == ' ' || ((textDialogue[currentSentence][letterCounter - 1] == '=' || textDialogue[currentSentence][letterCounter - 1] == '+') && textDialogue[currentSentence][letterCounter] != '.'))
                {
                    if (player)
                    {
                        // The volume scale is random between 1 and 2 and the pitch is 1 ±
                        // funkiness, so the player's voice varies around normal pitch.
                        float vol = Random.Range(1f, 2);
                        source.pitch = (1f + Random.Range(-funkiness, funkiness));
                        source.PlayOneShot(talkNoise, vol);
                    }
                    else
                    {
                        float vol = Random.Range(1f, 2);
                        // The character's blips centre on NPCPitch instead of 1.
                        source.pitch = (NPCPitch + Random.Range(-funkiness, funkiness));
                        source.PlayOneShot(talkNoise, vol);
                    }
                }
            }

            if (player)
            {
                // While the player speaks, the mood markers change the ApartmentClam's Emotion,
                // and "[3" maps to a different mood than it does for the character below.
                if (textDialogue[currentSentence][letterCounter] == '[' && textDialogue[currentSentence][letterCounter+1] == '1')
                {
                    clamMan.Emotion = "Angry";
                }
                if (textDialogue[currentSentence][letterCounter] == '[' && textDialogue[currentSentence][letterCounter+1] == '2')
                {
                    clamMan.Emotion = "Sad";
                }
                if (textDialogue[currentSentence][letterCounter] == '[' && textDialogue[currentSentence][letterCounter+1] == '3')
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
                // While the character speaks, the same markers change this object's own Emotion
                // field, and ']' returns it to "Normal".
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

                letterCounter++;


        }


    }






    /// <summary>
    /// Returns true after moving to the next sentence, and false after closing the box and handing
    /// control back to the interactable, which happens when the current sentence is the last one.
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
            // continueDialogue runs before addItem, and both run only on this closing path.
            interactable.continueDialogue();
            
            interactable.addItem();

            return false;
        }


    }

    public void SetDialogues(string[] dialogue, GameObject NPCTransform, GameObject PlayerTransform, ApartmentInteractable inter)
    {
        interactable = inter;
        textDialogue = dialogue;
        target1 = NPCTransform;
        target2 = PlayerTransform;
        dText.text = string.Empty;



        // The displayed text drops '*', '+', '=', '[', ']' and any digit 1–7 right after '[', so
        // "+[1Hey]" shows as "Hey". Along the way, '+' and '=' set the speaker.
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

        // The text is placed over target2 for the player or target1 for the character. Player text
        // is always white, while character text takes the interactable's textColor.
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



        // Enabling dialogueActive makes Update start walking sentence 0 from the first frame after
        // this call.
        dialogueActive = true;
        dBox.SetActive(true);



    }

    private void positionText(GameObject target)
    {

        // The TextPoint child's world position is projected to screen pixels. Keeping the existing
        // z means only the on-screen x and y of the text change.
        float textX = Camera.main.WorldToScreenPoint(target.GetComponentInChildren<TextPoint>().transform.position).x;
        float textY = Camera.main.WorldToScreenPoint(target.GetComponentInChildren<TextPoint>().transform.position).y;
        

        dText.transform.position = new Vector3(textX, textY, dText.transform.position.z);
    }


    /// <summary>
    /// Uses the same filtering as SetDialogues, but checks the speaker markers on every character.
    /// Unlike the first sentence, a player sentence here starts with talking set to true.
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


        // Resetting the counter makes typeWriter walk the new sentence from its start.
        letterCounter = 0;

        dialogueActive = true;
        dBox.SetActive(true);

        if (player == true)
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

    public void cancelDialogue()
    {
        dBox.SetActive(false);
        dialogueActive = false;
        talking = false;
        NPCTalking = false;

        // The null check lets this run before SetDialogues has ever supplied an interactable.
        if (interactable != null)
        {
            interactable.removeButtons();
        }
    }

    /// <summary>
    /// Returns true only when the final sentence has been fully walked.
    /// </summary>
    public bool IsSentenceDone()
    {
        if (textDialogue != null && textDialogue.Length > currentSentence && letterCounter == textDialogue[currentSentence].Length)
        {
            if (textDialogue.Length - 1 > currentSentence)
            {
                return false; // there are still lines to read
            }
            else
            {
                // Resetting the counter means a second call returns false, and typeWriter walks
                // the last sentence again while the dialogue is still active.
                letterCounter = 0;
                return true; // we are at the end of the dialogue
            }
        }
        else
        {
            return false; // dialogue hasn't finished typing yet or it's not initialized
        }
    }



    
}
