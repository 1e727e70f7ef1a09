/*
 * Plays a scripted conversation in a UI box. SetDialogues takes the sentences and the
 * EndInteractable to report back to. Each sentence is parsed once: its visible text goes into
 * dText, and bracketed one-character tags go to checkChar, which changes the speaker's colour,
 * pitch and animator, toggles poses or swaps camera shots. While dialogueActive is set, Update
 * drives typeWriter, which steps a counter through the raw sentence on a timer, switching the
 * speaker's Talking flag and playing blips. Callers advance with IsSentenceDone and skipSentence;
 * after the last sentence the box closes and the interactable is told to continue and add its
 * item.
 */
using UnityEngine;
using UnityEngine.UI;

public class EndManager : MonoBehaviour
{

    public GameObject dBox;
    public Text dText;
    public AudioClip talkNoise;
    public bool dialogueActive = false;
    /// <summary>
    /// Seconds between counter steps; the wait is doubled after a space.
    /// </summary>
    public float textSpeed = 0.05f;
    /// <summary>
    /// Largest random pitch offset either way, so with currentPitch 1 and 0.03 each blip plays at a
    /// pitch between 0.97 and 1.03.
    /// </summary>
    public float funkiness = 0.03f;

    /// <summary>
    /// Raw sentences with their tags still in. The counter and the lengths are measured against
    /// these, not against the shorter text shown in dText.
    /// </summary>
    private string[] textDialogue;
    /// <summary>
    /// Absolute Time.time before which typeWriter will not step again.
    /// </summary>
    private float typeDelay;
    /// <summary>
    /// Index into the raw current sentence, not into the displayed text.
    /// </summary>
    private int letterCounter;
    private AudioSource source;
    public bool talking;
    public bool NPCTalking;

    private bool player;
    private EndInteractable interactable;
    private EndClam clamMan;
    private int currentSentence;


    [HideInInspector]
    public float NPCPitch;

    [HideInInspector]
    public float currentPitch = 1f;

    public string Emotion = "Normal";

    public GameObject[] Shots;

    public GameObject target1;

    /// <summary>
    /// The colors, pitches and animators arrays are indexed by checkChar, which reaches colors[5],
    /// pitches[4] and animators[17], so they need at least 6, 5 and 18 entries.
    /// </summary>
    public Color[] colors;



    [HideInInspector]
    public bool angry = false;

    public float[] pitches;

    private Animator currentAnimator;
    public Animator[] animators;

    void Awake()
    {
        // Blips play through this AudioSource, which has to sit on the same GameObject.
        source = GetComponent<AudioSource>();
    }

    void Update()
    {
        clamMan = FindObjectOfType<EndClam>();


        if (dialogueActive)
        {

            typeWriter();

        }
    }

    void typeWriter()
    {




        // The end is measured by the raw length, so tag and bracket characters also take a step
        // each. Once the counter reaches the end it stays there, and each frame only keeps Talking
        // off. Until a speaker tag has picked an animator, no mouth moves.
        if (letterCounter == textDialogue[currentSentence].Length)
        {
            if (currentAnimator != null)
            {
                currentAnimator.SetBool("Talking", false);
            }
        }
        else if (typeDelay < Time.time)
        {

            // The mouth moves on ordinary characters and stops on pauses and on '*', '=' and '+'.
            if (currentAnimator != null)
            {
                if (textDialogue[currentSentence][letterCounter] != '.' && textDialogue[currentSentence][letterCounter] != ' ' &&
                    textDialogue[currentSentence][letterCounter] != '?' && textDialogue[currentSentence][letterCounter] != '*' &&
                    textDialogue[currentSentence][letterCounter] != '=' && textDialogue[currentSentence][letterCounter] != '+')
                {
                    currentAnimator.SetBool("Talking", true);
                }
                else
                {
                    currentAnimator.SetBool("Talking", false);
                }
            }


            if (letterCounter > 0)
            {
                // Because && binds tighter than ||, this reads as (not one of the click/push texts
                // and the previous character is a space) or ((the previous character is '=' or
                // '+') and the current one is not '.'). For "Hi there", the step at index 3
                // follows the space and plays a blip. The click/push test looks at the whole
                // displayed text.
                if (dText.text != " * click * " && dText.text != " * click *" && dText.text != " *push *" &&
                    textDialogue[currentSentence][letterCounter - 1] == ' ' || (textDialogue[currentSentence]
                    [letterCounter - 1] == '=' || textDialogue[currentSentence][letterCounter - 1] == '+') && textDialogue
                    [currentSentence][letterCounter] != '.')
                {
                    // Each blip gets a random volume scale between 1 and 2.
                    float vol = Random.Range(1.0f, 2.0f);
                    source.pitch = (currentPitch + Random.Range(-funkiness, funkiness));
                    source.PlayOneShot(talkNoise, vol);
                }
            }

            if (textDialogue[currentSentence][letterCounter] == ' ')
            {

                // A space holds the next step for twice as long, so 0.05 becomes 0.1 seconds.
                typeDelay = Time.time + (textSpeed * 2);

            }
            else
            {

                typeDelay = Time.time + (textSpeed);

            }

            // At most one raw character is consumed per frame, however much time has passed.
            letterCounter += 1;
        }


    }

    /// <summary>
    /// Returns true when it moved to the next sentence and false when it ended the conversation.
    /// The ending branch uses the interactable that SetDialogues stored.
    /// </summary>
    public bool skipSentence()
    {

        if (textDialogue.Length - 1 > currentSentence)
        {
            if (currentAnimator != null)
            {
                currentAnimator.SetBool("Talking", false);
            }
            // The index is advanced before parsing, so SetNextSentence builds the new sentence and
            // resets the counter for it.
            currentSentence += 1;
            SetNextSentence(textDialogue[currentSentence]);
            return true;
        }
        else
        {
            //end dialogue
            dBox.SetActive(false);
            dialogueActive = false;
            if (currentAnimator != null)
            {
                currentAnimator.SetBool("Talking", false);
            }
            interactable.continueDialogue();
            interactable.addItem();
            return false;
        }
    }




    /// <summary>
    /// Runs while a sentence is parsed, not as its letters are stepped. If a sentence holds several
    /// speaker tags, the last one decides the colour, pitch and animator for all of it.
    /// </summary>
    public void checkChar(char code)
    {
        switch (code)
        {
            case 'x':
                Shots[0].SetActive(true);
                Shots[1].SetActive(false);
                break;
            case 'y':
                Shots[1].SetActive(true);
                Shots[0].SetActive(false);
                break;
            // Speaker tags share colours and pitches across animators; for example '1', '4', '5'
            // and '6' all use colors[0] and pitches[0] with different animators.
            case '1':
                dText.color = colors[0];
                currentPitch = pitches[0];
                currentAnimator = animators[0];
                break;
            case '2':
                dText.color = colors[1];
                currentPitch = pitches[1];
                currentAnimator = animators[1];
                break;
            case '3':
                dText.color = colors[2];
                currentPitch = pitches[2];
                currentAnimator = animators[2];
                break;
            case '4':
                dText.color = colors[0];
                currentPitch = pitches[0];
                currentAnimator = animators[3];
                break;
            case '5':
                dText.color = colors[0];
                currentPitch = pitches[0];
                currentAnimator = animators[4];
                break;
            case '6':
                dText.color = colors[0];
                currentPitch = pitches[0];
                currentAnimator = animators[5];
                break;
            case '7':
                dText.color = colors[1];
                currentPitch = pitches[1];
                currentAnimator = animators[6];
                break;
            case '8':
                dText.color = colors[2];
                currentPitch = pitches[2];
                currentAnimator = animators[7];
                break;
            case '9':
                dText.color = colors[3];
                currentPitch = pitches[3];
                currentAnimator = animators[8];
                break;
            case 'a':
                // Toggle tags flip the current value, so the same tag has to appear again to undo
                // the change.
                animators[1].SetBool("Turned", !animators[1].GetBool("Turned"));
                break;
            case 'b':
                animators[2].SetBool("Looking", !animators[2].GetBool("Looking"));
                break;
            case 's':
                // 's', 't' and 'r' set Sad to the absolute values 0, 1 and 2, not a toggle.
                animators[2].SetInteger("Sad", 0);
                break;
            case 't':
                animators[2].SetInteger("Sad", 1);
                break;
            case 'r':
                animators[2].SetInteger("Sad", 2);
                break;
            case 'e':
                animators[3].SetBool("Shocked", !animators[3].GetBool("Shocked"));
                break;
            case 'p':
                dText.color = colors[0];
                currentPitch = pitches[0];
                currentAnimator = animators[9];
                break;
            case 'u':
                dText.color = colors[2];
                currentPitch = pitches[2];
                currentAnimator = animators[10];
                break;
            case '+':
                dText.color = colors[0];
                currentPitch = pitches[0];
                currentAnimator = animators[13];
                break;
            case '-':
                dText.color = colors[2];
                currentPitch = pitches[2];
                currentAnimator = animators[12];
                break;
            case '=':
                dText.color = colors[3];
                currentPitch = pitches[3];
                currentAnimator = animators[11];
                break;
            case 'm':
                dText.color = colors[5];
                currentPitch = pitches[0];
                currentAnimator = animators[14];
                break;
            case 'n':
                dText.color = colors[4];
                currentPitch = pitches[4];
                currentAnimator = animators[15];
                break;
            case 'f':
                animators[16].SetBool("Typing", !animators[16].GetBool("Typing"));
                break;
            case 'c':
                dText.color = colors[2];
                currentPitch = pitches[2];
                currentAnimator = animators[17];
                break;
        }
    }
    /// <summary>
    /// dialogue must hold at least one sentence, because the first one is parsed straight away.
    /// </summary>
    public void SetDialogues(string[] dialogue, GameObject NPCTransform, GameObject PlayerTransform, EndInteractable inter)
    {
        interactable = inter;

        textDialogue = dialogue;

        if (currentAnimator != null)
        {
            currentAnimator.SetBool("Talking", false);
        }


        dText.text = string.Empty;

        // '[' and ']' are never shown. The character right after '[' counts as a tag only if it is
        // in the list below; otherwise it is shown. "[2]Hi" runs checkChar('2') and shows "Hi",
        // while "[z]Hi" shows "zHi". Only one character per bracket is read, so "[2a]" runs '2'
        // and shows "a".
        for (int i = 0; i < dialogue[0].Length; i++)
        {
            if (dialogue[0][i] != '[' && dialogue[0][i] != ']')
            {
                if (i > 0 && dialogue[0][i - 1] == '[')
                {
                    // A checkChar case that is missing from this list never runs from a tag.
                    if (dialogue[0][i] == '1' || dialogue[0][i] == '2' || dialogue[0][i] == '3' || dialogue[0][i] == '4' || dialogue[0][i] == '5' || dialogue[0][i] == '6' || dialogue[0][i] == '7' || dialogue[0][i] == '8' || dialogue[0][i] == '8' || dialogue[0][i] == '9' || dialogue[0][i] == 'e' || dialogue[0][i] == 'r' || dialogue[0][i] == 't' || dialogue[0][i] == 'x' || dialogue[0][i] == 'y' || dialogue[0][i] == 's' || dialogue[0][i] == 'a' || dialogue[0][i] == 'b' || dialogue[0][i] == 'p' || dialogue[0][i] == 'u' || dialogue[0][i] == '+' || dialogue[0][i] == '-' || dialogue[0][i] == '=' || dialogue[0][i] == 'm' || dialogue[0][i] == 'n'|| dialogue[0][i] == 'f' || dialogue[0][i] == 'c')
                    {
                        checkChar(dialogue[0][i]);
                        continue;
                    }
                }
                dText.text += dialogue[0][i];
            }
        }
        // The counters are reset only after parsing, so typeWriter starts this sentence from its
        // first raw character.
        currentSentence = 0;
        letterCounter = 0;
        dialogueActive = true;
        dBox.SetActive(true);
    }

    private void positionText(GameObject target)
    {
        // Projects the target's TextPoint child through the main camera and moves the text there,
        // keeping its own z.
        Vector3 targetPos = Camera.main.WorldToScreenPoint(target.GetComponentInChildren<TextPoint>().transform.position);
        dText.transform.position = new Vector3(targetPos.x, targetPos.y, dText.transform.position.z);
    }


    //when you want to skip

    public void SetNextSentence(string dialogue)
    {
        // Parses the sentence the same way SetDialogues does but leaves currentSentence alone;
        // skipSentence sets it before calling.
        dText.text = string.Empty;
        if (currentAnimator != null)
        {
            currentAnimator.SetBool("Talking", false);
        }

        for (int i = 0; i < dialogue.Length; i++)
        {
            if (dialogue[i] != '[' && dialogue[i] != ']')
            {
                if (i > 0 && dialogue[i - 1] == '[')
                {
                    if (dialogue[i] == '1' || dialogue[i] == '2' || dialogue[i] == '3' || dialogue[i] == '4' || dialogue[i] == 'b' ||
                        dialogue[i] == '5' || dialogue[i] == '6' || dialogue[i] == '7' || dialogue[i] == '8' || dialogue[i] == '9' ||
                        dialogue[i] == 'e' || dialogue[i] == 'r' || dialogue[i] == 't' || dialogue[i] == 'x' || dialogue[i] == 'y' ||
                        dialogue[i] == 's' || dialogue[i] == 'a' || dialogue[i] == 'p' || dialogue[i] == 'u' || dialogue[i] == '+' || dialogue[i] == '-' || dialogue[i] == '=' || dialogue[i] == 'm' || dialogue[i] == 'n'|| dialogue[i] == 'f' || dialogue[i] == 'c')
                    {
                        checkChar(dialogue[i]);

                        continue;
                    }
                }
                dText.text += dialogue[i];
            }
        }


        // Resetting the counter restarts typeWriter on the new sentence.
        letterCounter = 0;
        dialogueActive = true;
        dBox.SetActive(true);
    }




    //when you hit aspace

    public void cancelDialogue()
    {
        // Unlike the ending branch of skipSentence, this leaves textDialogue and currentSentence
        // as they are and does not call continueDialogue or addItem.
        dBox.SetActive(false);
        dialogueActive = false;
        if (currentAnimator != null)
        {
            currentAnimator.SetBool("Talking", false);
        }
        if (interactable != null)
        {
            interactable.removeButtons();
        }
    }



    /// <summary>
    /// Returns true only once the last sentence has been stepped to its end; earlier sentences give
    /// false even when they are fully stepped.
    /// </summary>
    public bool IsSentenceDone()
    {
        if (textDialogue != null)
        {
            if (textDialogue.Length > currentSentence && letterCounter == textDialogue[currentSentence].Length)
            {

                if (textDialogue.Length - 1 > currentSentence)
                {
                    return false;
                }
                // The reset makes later calls return false until the counter walks to the end
                // again.
                letterCounter = 0;

                return true;
            }
        }
        return false;
    }

}
