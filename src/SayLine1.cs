/*
 * Plays a single spoken line for a BarInteractable: SayThisLine strips markers into dText, picks
 * the speaker and shows the box, then Update calls typeWriter each frame to step the raw line for
 * talk flags, sounds and moods. When the step reaches the end, stopTalking hides the box and sets
 * done, which callers read through isDone. Update also keeps the text over the speaker every
 * frame: target2 on player lines, target1 otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

public class SayLine1 : MonoBehaviour {

    public GameObject dBox;
    public Text dText;

    public AudioClip talkNoise;

    public bool dialogueActive;

    /// <summary>
    /// Raw line with markers: '+' player, '=' NPC, '*' hidden, '[' plus a digit for a mood and ']'
    /// for Normal.
    /// </summary>
    public string textDialogue;
    float typeDelay;
    public float textSpeed = 0.05f;
    public float funkiness = 0.03f;


    int letterCounter;

    AudioSource source;

    int currentSentence = 0;

    public bool talking = false;

    public bool NPCTalking = false;

    public string Emotion = "Normal";
    bool player = false;

    private BarInteractable interactable;

    public GameObject target1;
    private GameObject target2;

    [HideInInspector]
    public float NPCPitch;
    [HideInInspector]
    public bool angry;

    BarClam clamMan;
    /// <summary>
    /// Starts true so isDone reports no line running before the first SayThisLine; cleared there
    /// and set again in stopTalking.
    /// </summary>
    bool done = true;

    void Awake()
    {
        source = GetComponent<AudioSource>();
    }

    void Update()
    {
        // Fetched each frame because player-side mood markers write to this BarClam.
        clamMan = FindObjectOfType<BarClam>();
        if (dialogueActive)
        {
            typeWriter();
        }

        // Keeps SayThisLine's placement each frame: the text follows target2 on lines where '+'
        // made the player the speaker, and target1 otherwise.
        if(target1 != null)
        {
            positionText(player ? target2 : target1);
        }
    }

    void typeWriter()
    {
        // Once the counter reaches the length, even at once for an empty line, the speaker's flag
        // clears and stopTalking ends the line.
        if (letterCounter >= textDialogue.Length)
        {
            if (player)
            {
                talking = false;
            }
            else
            {
                NPCTalking = false;
            }
            stopTalking();
        }
        else if (typeDelay < Time.time)
        {

            if (textDialogue[letterCounter] != '.' && textDialogue[letterCounter] != ' ' && textDialogue[letterCounter] != '?' && textDialogue[letterCounter] != '*' && textDialogue[letterCounter] != '=' && textDialogue[letterCounter] != '+')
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
            // A talk sound starts each word: after a space, or after '+' or '=' unless a '.'
            // follows. Volume is 1 to 2; pitch is 1 for the player or NPCPitch for the NPC, plus
            // or minus funkiness.
            if (letterCounter > 0 && (textDialogue[letterCounter - 1] == ' ' || ((textDialogue[letterCounter - 1] == '=' || textDialogue[letterCounter - 1] == '+') && textDialogue[letterCounter] != '.')))
            {
                if (player)
                {
                    float volume = UnityEngine.Random.Range(1f, 2f);
                    source.pitch = 1 + Random.Range(-funkiness, funkiness);
                    source.PlayOneShot(talkNoise, volume);
                }
                else
                {
                    float volume = UnityEngine.Random.Range(1f, 2f);
                    source.pitch = NPCPitch + Random.Range(-funkiness, funkiness);
                    source.PlayOneShot(talkNoise, volume);
                }


            }
            //parse 
            if (player)
            {
                // "[1", "[2" and "[3" set Angry, Sad and Schocked on the BarClam for player lines,
                // or Angry, Sad and Thinking on Emotion for NPC lines; ']' returns to Normal.
                if (textDialogue[letterCounter] == '[' && textDialogue[letterCounter + 1] == '1')
                {
                    //angry
                    clamMan.Emotion = "Angry";
                }
                if (textDialogue[letterCounter] == '[' && textDialogue[letterCounter + 1] == '2')
                {
                    //Sad
                    clamMan.Emotion = "Sad";
                }

                if (textDialogue[letterCounter] == '[' && textDialogue[letterCounter + 1] == '3')
                {
                    //Schocked
                    clamMan.Emotion = "Schocked";
                }


                if (textDialogue[letterCounter] == ']')
                {
                    //Normal
                    clamMan.Emotion = "Normal";
                }
            }
            else
            {
                if (textDialogue[letterCounter] == '[' && textDialogue[letterCounter + 1] == '1')
                {
                    //angry
                    Emotion = "Angry";
                }
                if (textDialogue[letterCounter] == '[' && textDialogue[letterCounter + 1] == '2')
                {
                    //Sad
                    Emotion = "Sad";
                }

                if (textDialogue[letterCounter] == '[' && textDialogue[letterCounter + 1] == '3')
                {
                    //Thinking
                    Emotion = "Thinking";
                }


                if (textDialogue[letterCounter] == ']')
                {
                    //Normal
                    Emotion = "Normal";
                }
            }



            if (textDialogue[letterCounter] == ' ')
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

    public bool isDone()
    {
        return done;
    }

    /// <summary>
    /// Acts only once SayThisLine has set an interactable: sets done, turns off its "Thinking"
    /// animator bool, hides the box, clears both talk flags and resets Emotion. Returns false
    /// either way.
    /// </summary>
    public bool stopTalking()
    {
        if (interactable != null)
        {
            done = true;
            interactable.anim.SetBool("Thinking", false);
            dBox.SetActive(false);
            dialogueActive = false;
            talking = false;
            NPCTalking = false;
            Emotion = "Normal";
            return false;
        }
        else
        {
            return false;
        }
    }
    public void SayThisLine(string dialogue, GameObject NPCTransform, GameObject PlayerTransform, BarInteractable inter)
    {
        // Cleared first so isDone returns false from the start of this line until stopTalking.
        done = false;
        interactable = inter;
        textDialogue = dialogue;
        target1 = NPCTransform;
        target2 = PlayerTransform;
        dText.text = string.Empty;


        // Drops '*', '+', '=', '[' and ']', and a digit 1 to 7 right after '[', so "=[3Hmm]" shows
        // "Hmm" with the NPC speaking.
        for (int i = 0; i < dialogue.Length; i++)
        {
            if(dialogue[i] != '*' && dialogue[i] != '+' && dialogue[i] != '=' && dialogue[i] != '[' && dialogue[i] != ']')
            {
                if (i > 0 && dialogue[i-1] == '[' && (dialogue[i] == '1' || dialogue[i] == '2' || dialogue[i] == '3' || dialogue[i] == '4' || dialogue[i] == '5' || dialogue[i] == '6' || dialogue[i] == '7'))
                {continue;}
                dText.text += dialogue[i];
            }
            else if(dialogue[i] == '+')
            {
                // Player
                player = true;
            }
            else if(dialogue[i] == '=')
            {
                // NPC
                player = false;
            }
        }

        currentSentence = 0;
        letterCounter = 0;

        // Player lines are white over PlayerTransform; NPC lines use the interactable's textColor
        // over NPCTransform.
        if(player)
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
    /// Projects the target's TextPoint child to screen space through the main camera, keeping the
    /// text's z.
    /// </summary>
    private void positionText(GameObject target)
    {
        dText.transform.position = new Vector3(Camera.main.WorldToScreenPoint(target.GetComponentInChildren<TextPoint>().transform.position).x, Camera.main.WorldToScreenPoint(target.GetComponentInChildren<TextPoint>().transform.position).y, dText.transform.position.z);
    }
}
