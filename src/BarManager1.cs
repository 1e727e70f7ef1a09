/*
 * Steps a marked-up conversation held as a string array. SetDialogues shows the first sentence
 * with its markers removed, Update calls typeWriter each frame to walk a counter through the raw
 * text on a timer, and skipSentence, cancelDialogue and IsSentenceDone let the BarInteractable1
 * advance, close or poll it. The walk raises talking flags, plays a blip per word and sets
 * emotions. For the other character, an emotion marker also moves the text to one of three
 * TextPoint objects and recolours it. Player emotions go to the BarClam1 in the scene, which is
 * looked up every frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class BarManager1 : MonoBehaviour
{
    public GameObject dBox;
    public Text dText;

    /// <summary>
    /// Seconds between character steps.
    /// </summary>
    public float textSpeed = 0.05f;
    /// <summary>
    /// Half-width of the random pitch spread around each speaker's base pitch.
    /// </summary>
    public float funkiness = 0.03f;

    public AudioClip talkNoise;
    /// <summary>
    /// Set by SetDialogues and SetNextSentence and cleared on close; Update only steps the
    /// typewriter while it is true.
    /// </summary>
    public bool dialogueActive;

    private string[] textDialogue;
    private float typeDelay;
    /// <summary>
    /// Position in the raw sentence, markers included; equal to the sentence length once the walk
    /// is done.
    /// </summary>
    private int letterCounter;

    private AudioSource source;

    private int currentSentence;

    public bool talking;
    public bool NPCTalking;

    /// <summary>
    /// Set from the last '+' (player) or '=' (other character) in the loaded sentence; left
    /// unchanged if the sentence has neither.
    /// </summary>
    private bool player;

    public string Emotion = "Normal";

    private BarInteractable1 interactable;

    /// <summary>
    /// target1 starts as the anchor passed to SetDialogues, but typeWriter can replace it with
    /// TextPoint1, 2 or 3, and later sentences are then placed over the replacement until
    /// SetDialogues runs again.
    /// </summary>
    private GameObject target1;
    private GameObject target2;

    [HideInInspector]
    public float NPCPitch;

    [HideInInspector]
    public bool angry;

    private BarClam1 clamMan;

    /// <summary>
    /// Used by the other character's markers: ']' moves the text to TextPoint1 with c1, '[1' to
    /// TextPoint2 with c2, and '[2' to TextPoint3 with c3. Each object needs a TextPoint on itself
    /// or a child for positionText.
    /// </summary>
    public GameObject TextPoint1;
    public Color c1;
    public GameObject TextPoint2;
    public Color c2; //Angry
    public GameObject TextPoint3;
    public Color c3; //Sad

    // Use this for initialization
    void Awake ()
    {
        source = GetComponent<AudioSource>();
	}
	
	// Update is called once per frame
	void Update ()
    {
        // Refreshed each frame so player emotion markers reach the BarClam1 currently in the
        // scene.
        clamMan = FindObjectOfType<BarClam1>();

        if (dialogueActive)
        {
            typeWriter();
        }
	}

    void typeWriter()
    {
        // Once the counter reaches the end, only the speaker's flag drops and nothing else changes
        // until a new sentence loads.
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
            // Letters raise the speaker's flag; '.', ' ', '?' and the '*', '=' and '+' markers
            // lower it.
            if (textDialogue[currentSentence][letterCounter] != '.' &&
                 textDialogue[currentSentence][letterCounter] != ' ' &&
                 textDialogue[currentSentence][letterCounter] != '?' &&
                 textDialogue[currentSentence][letterCounter] != '*' &&
                 textDialogue[currentSentence][letterCounter] != '=' &&
                 textDialogue[currentSentence][letterCounter] != '+')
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
                // One blip per word: on the character after a space, or after a speaker marker
                // unless it is a period. Example: "=Yes sir" blips on 'Y' and 's'.
                if (textDialogue[currentSentence][letterCounter - 1] == ' ' || ((textDialogue[currentSentence][letterCounter - 1] == '=' || textDialogue[currentSentence][letterCounter - 1] == '+') && textDialogue[currentSentence][letterCounter] != '.'))
                {
                    if (player)
                    {
                        // The value named vol is PlayOneShot's volume scale (1 to 2); the tone
                        // comes from source.pitch, which is 1 ± funkiness for the player.
                        float vol = Random.Range(1f, 2f);
                        source.pitch = 1 + Random.Range(-funkiness, funkiness); ;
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

            // '[' followed by 1, 2 or 3 selects Angry, Sad or Schocked for BarClam1; ']' returns
            // it to Normal.
            if (player)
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
            else
            {
                // For the other character, Angry and Sad also move and recolour the text straight
                // away, in the middle of the sentence.
                if (textDialogue[currentSentence][letterCounter] == '[' && textDialogue[currentSentence][letterCounter + 1] == '1')
                {
                    target1 = TextPoint2;
                    positionText(target1);
                    dText.color = c2;
                    Emotion = "Angry";
                }

                if (textDialogue[currentSentence][letterCounter] == '[' && textDialogue[currentSentence][letterCounter + 1] == '2')
                {
                    Emotion = "Sad";
                    target1 = TextPoint3;
                    positionText(target1);
                    dText.color = c3;
                }

                // '[3' changes only Emotion, so the text keeps its current place and colour.
                if (textDialogue[currentSentence][letterCounter] == '[' && textDialogue[currentSentence][letterCounter + 1] == '3')
                {
                    Emotion = "Thinking";
                }

                // ']' returns the text to TextPoint1 and c1 along with the Normal emotion.
                if (textDialogue[currentSentence][letterCounter] == ']')
                {
                    Emotion = "Normal";
                    target1 = TextPoint1;
                    positionText(target1);
                    dText.color = c1;
                }
            }




            if (textDialogue[currentSentence][letterCounter] == ' ')
            {
                typeDelay = (Time.time + textSpeed * 2);

            }
            else
            {
                typeDelay = (Time.time + textSpeed);
            }

            letterCounter += 1;

        }
    }

    /// <summary>
    /// Advances and returns true while sentences remain; on the last one it closes the box, calls
    /// continueDialogue and then addItem on the interactable, and returns false.
    /// </summary>
    public bool skipSentence()
    {
        // Example: with two sentences, the call at index 0 advances, and the call at index 1 ends
        // the dialogue.
        if ((textDialogue.Length - 1) > currentSentence)
        {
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
            talking = false;
            NPCTalking = false;
            interactable.continueDialogue();
            interactable.addItem();
            return false;
        }
    }

    /// <summary>
    /// Starts a conversation with at least one sentence, keeping the interactable for callbacks and
    /// resetting target1 to the given anchor.
    /// </summary>
    public void SetDialogues(string[] dialogue, GameObject NPCTransform, GameObject PlayerTransform, BarInteractable1 inter)
    {
        interactable = inter;
        textDialogue = dialogue;

        target1 = NPCTransform;
        target2 = PlayerTransform;

        dText.text = string.Empty;
        for (int i = 0; i < dialogue[0].Length; i++)
        {
            // Marker characters are hidden; '+' and '=' also choose the speaker, and the last one
            // in the sentence wins.
            if (dialogue[0][i] != '*' && dialogue[0][i] != '+' && dialogue[0][i] != '=' && dialogue[0][i] != '[' && dialogue[0][i] != ']')
            {
                // Drops an emotion digit from 1 to 7 that directly follows '['. Example: "=Oh
                // [2no]" shows "Oh no".
                if (i > 0 && dialogue[0][i - 1] == '[' && (dialogue[0][i] == '1' || dialogue[0][i] == '2' || dialogue[0][i] == '3' || dialogue[0][i] == '4' || dialogue[0][i] == '5' || dialogue[0][i] == '6' || dialogue[0][i] == '7'))
                {

                }
                else
                {
                    dText.text = dText.text + dialogue[0][i];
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

        // An opening line from the other character uses the interactable's textColor rather than
        // c1; c1 is applied only after a ']'.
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
    /// Converts the world position of the target's TextPoint to screen space and keeps the text's
    /// depth; it needs a main camera.
    /// </summary>
    void positionText(GameObject target)
    {
        dText.transform.position = new Vector3(Camera.main.WorldToScreenPoint(target.GetComponentInChildren<TextPoint>().transform.position).x,
                                                Camera.main.WorldToScreenPoint(target.GetComponentInChildren<TextPoint>().transform.position).y, dText.transform.position.z);
    }

    /// <summary>
    /// Loads a later sentence with the same cleaning and speaker rules; currentSentence must
    /// already point at it.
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

        letterCounter = 0;

        dialogueActive = true;
        dBox.SetActive(true);

        // A player sentence here starts with talking raised; an other-character sentence is placed
        // over target1, which may be a TextPoint chosen by an earlier marker.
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
    /// Ends the dialogue early and, if an interactable is set, asks it to remove its buttons.
    /// </summary>
    public void cancelDialogue()
    {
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
    /// Reports true only for the last sentence once fully walked; a finished earlier sentence gives
    /// false.
    /// </summary>
    public bool IsSentenceDone()
    {
        if (textDialogue != null && textDialogue.Length > currentSentence && letterCounter == textDialogue[currentSentence].Length)
        {
            if ((textDialogue.Length - 1) > currentSentence)
            {
                return false;
            }
            // The reset restarts the walk of the last sentence while the dialogue stays active, so
            // the next call is false until that walk finishes.
            letterCounter = 0;
            return true;
        }
        else
        {
            return false;
        }
    }
}
