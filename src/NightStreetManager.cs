/*
 * Drives a talk box over a night street scene. SetDialogues loads the lines and shows the first
 * one. Each Update then walks the current line one character at a time to set the talking flags,
 * play a blip at each word start and switch emotions. skipSentence moves to the next line, or
 * closes the box and hands back to the interactable. In the lines, '+' makes the player the
 * speaker and '=' the other speaker, while '*', ']' and '[' with a digit from 1 to 7 are stripped
 * from the shown text, which appears whole at once. SetDialogues must run before skipSentence or
 * IsSentenceDone, since both rely on textDialogue and interactable.
 */
using UnityEngine;
using UnityEngine.UI;

public class NightStreetManager : MonoBehaviour
{

    /// <summary>
    /// Seconds between steps of the character walk in typeWriter.
    /// </summary>
    public float textSpeed = 0.05f;
    /// <summary>
    /// Half range of the random pitch offset added to each blip, so 0.03 gives the player a pitch
    /// from 0.97 to 1.03.
    /// </summary>
    public float funkiness = 0.03f;
    public GameObject dBox;
    public Text dText;
    public string Emotion = "Normal";
    public AudioClip talkNoise;
    public bool dialogueActive = false;
    /// <summary>
    /// Lines of the current talk with their markers still in, indexed by currentSentence and
    /// letterCounter.
    /// </summary>
    string[] textDialogue;

    /// <summary>
    /// Time.time after which the next character may be processed.
    /// </summary>
    float typeDelay;
    int letterCounter = 0;
    AudioSource source;
    int currentSentence = 0;

    public bool talking = false;
    public bool NPCTalking = false;
    /// <summary>
    /// Current speaker, true for the player, set by the last '+' or '=' in a line and kept as it
    /// was when a line has neither.
    /// </summary>
    bool player = false;


    NightStreetInteractable interactable;

    /// <summary>
    /// target1 holds the other speaker's object and target2 the player's.
    /// </summary>
    GameObject target1;
    GameObject target2;

  [HideInInspector] public float NPCPitch = 0;
  [HideInInspector] public bool angry = false;
    /// <summary>
    /// Looked up again every frame in Update, and it receives the emotion changes from tags in
    /// player lines.
    /// </summary>
    NightStreet clamMan;


    private void Awake()
    {
        source = GetComponent<AudioSource>();
    }
    // Update is called once per frame

    void Update()
    {


       clamMan = FindObjectOfType<NightStreet>();

        if (dialogueActive)
        {
            typeWriter();
        }
    }

    void typeWriter()
    {
        // The walk ends when the counter reaches the raw length, markers included, and then the
        // speaker's flag drops.
        if (letterCounter == textDialogue[currentSentence].Length)
        {
            if (player == true) { 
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
                // Letters keep the speaker's flag on, while spaces, periods, question marks and
                // markers turn it off, so the flag goes on and off between words.
                if (textDialogue[currentSentence][letterCounter] != '.' && textDialogue[currentSentence][letterCounter] != ' '
                    && textDialogue[currentSentence][letterCounter] != '?' && textDialogue[currentSentence][letterCounter] != '*'
                    && textDialogue[currentSentence][letterCounter] != '=' && textDialogue[currentSentence][letterCounter] != '+')
                {
                        if (player == true)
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
                    if (player == true) { 
                        talking = false;
                    }else
                    {
                        NPCTalking = false;
                    }
                }


                // A blip plays on the first character of each word, meaning after a space or right
                // after a speaker marker unless that character is a period. For "+Hi you" it plays
                // at 'H' (index 1) and at 'y' (index 4).
                if (letterCounter > 0)
                {
                    if (textDialogue[currentSentence][letterCounter - 1] == ' '
                        || ((textDialogue[currentSentence][letterCounter - 1] == '=' || textDialogue[currentSentence][letterCounter - 1] == '+')
                        && textDialogue[currentSentence][letterCounter] != '.'))
                    {
                        if (player == true) { 
                            // The random value from 1 to 2 is passed as PlayOneShot's volume
                            // scale, and the source pitch carries the speaker's base pitch plus
                            // the random offset.
                            float vol = Random.Range(1f, 2f);
                            source.pitch = 1 + Random.Range(-funkiness, funkiness);
                            source.PlayOneShot(talkNoise, vol);

                        }else
                        {
                            float vol = Random.Range(1f, 2f);
                            source.pitch = NPCPitch + Random.Range(-funkiness, funkiness);
                            source.PlayOneShot(talkNoise, vol);

                        }
                    }


                }

                // Tags are read at the '[' together with the digit after it. In player lines they
                // set the NightStreet object's Emotion, and in other lines this object's
                // Emotion: '[1' is angry, '[2' is sad, '[3' is shocked or thinking, and ']' goes
                // back to Normal.
                if (player == true) { 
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
                    if (textDialogue[currentSentence][letterCounter] == '[' && textDialogue[currentSentence][letterCounter+1] == '1')
                    {
                        Emotion = "Angry";
                    }

                    if (textDialogue[currentSentence][letterCounter]== '[' && textDialogue[currentSentence][letterCounter + 1] == '2')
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
                    typeDelay = Time.time + textSpeed*2f;
                }
                else
                {
                    typeDelay = Time.time + textSpeed;
                }

                // Each step moves one raw character, so markers also take one step each.
                letterCounter++;

            }
        }

    }

    /// <summary>
    /// Returns true when another line was shown and false when the last line was passed and the
    /// talk closed.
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
            // After the last line the box is hidden and control goes back to the interactable,
            // first through continueDialogue and then addItem.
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
    /// Stores the lines, both speakers and the interactable, builds the shown text of the first
    /// line and places it over the speaker. The other speaker's colour comes from the interactable,
    /// while the player's is always white.
    /// </summary>
    public void SetDialogues(string[] dialogue, GameObject NPCTransform, GameObject PlayerTransform, NightStreetInteractable inter)
    {
        interactable = inter;
        textDialogue = dialogue;
        target1 = NPCTransform;
        target2 = PlayerTransform;
        dText.text = string.Empty;
        // Strips markers from the first line, so "+[1Hey]" shows "Hey" and makes the player the
        // speaker.
        for (int i = 0; i < dialogue[0].Length; i++)
        {
            if (dialogue[0][i] != '*' && dialogue[0][i] != '+' && dialogue[0][i] != '=' && dialogue[0][i] != '[' && dialogue[0][i] != ']')
            {
                if (i > 0 && dialogue[0][i - 1] == '[' && (dialogue[0][i] == '1' || dialogue[0][i] == '2' || dialogue[0][i] == '3' || dialogue[0][i] == '4'
                    || dialogue[0][i] == '5' || dialogue[0][i] == '6' || dialogue[0][i] == '7'))
                {
                    continue;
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

        currentSentence = 0;
        letterCounter = 0;
        // The flag is left false here, and typeWriter sets it from the first processed letter.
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
        dBox.SetActive(true);
    }

    private void positionText(GameObject target)
    {
        // Moves the text to the screen point of the target's TextPoint child and keeps its own z,
        // which needs Camera.main and a TextPoint under the target.
        dText.transform.position = new Vector3(Camera.main.WorldToScreenPoint(target.GetComponentInChildren<TextPoint>().transform.position).x,
            Camera.main.WorldToScreenPoint(target.GetComponentInChildren<TextPoint>().transform.position).y, dText.transform.position.z);
    }

    /// <summary>
    /// Cleans a later line the same way as SetDialogues but leaves currentSentence alone, so
    /// callers advance it first, as skipSentence does.
    /// </summary>
    public void SetNextSentence(string dialogue)
    {
        dText.text = string.Empty;
        for (int i = 0; i < dialogue.Length; i++)
        {
            if (dialogue[i] != '*' && dialogue[i] != '+' && dialogue[i] != '=' && dialogue[i] != '[' && dialogue[i] != ']')
            {
                if (i > 0 && dialogue[i - 1] == '[' && (dialogue[i] == '1' || dialogue[i] == '2' || dialogue[i] == '3' || dialogue[i] == '4'
                    || dialogue[i] == '5' || dialogue[i] == '6' || dialogue[i] == '7'))
                {
                    continue;
                }
                dText.text += dialogue[i];
            }


            // Checked on every character, and the markers never reach the text because the test
            // above already dropped them.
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

    /// <summary>
    /// Closes the box without advancing or calling continueDialogue, and only asks the interactable
    /// to remove its buttons when a talk was set.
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

    public bool IsSentenceDone()
    {
        if (textDialogue != null && textDialogue.Length > currentSentence && letterCounter == textDialogue[currentSentence].Length)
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



}
