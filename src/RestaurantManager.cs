/*
 * Shows a dialogue box whose sentences are stripped of inline tags and shown whole, while a
 * per-frame counter walks the raw sentence to drive the speaker's Talking animation and a pitched
 * talk sound. SetDialogues opens a dialogue with its first sentence. skipSentence then moves on
 * through SetNextSentence, or closes the box and notifies the RestaurantInteractable. While a
 * sentence is built, each tag code after '[' goes to checkChar, which switches text colour, voice
 * pitch, camera shots, boss objects and eye states. It also sets the current animator, which
 * typeWriter then relies on.
 */
using UnityEngine;
using UnityEngine.UI;
public class RestaurantManager : MonoBehaviour
{
    public GameObject dBox;

    public Text dText;
    public AudioClip talkNoise;
    /// <summary>
    /// Seconds between counter steps in typeWriter. Since there is at most one step per frame,
    /// values below the frame time give one character per frame.
    /// </summary>
    public float textSpeed = .05f;
    /// <summary>
    /// Half-width of the random pitch jitter. With currentPitch 1 and 0.03, each talk sound plays
    /// at a pitch between 0.97 and 1.03.
    /// </summary>
    public float funkiness = .03f;
    /// <summary>
    /// Base pitch of the talk sound, replaced from pitches by the speaker tags in checkChar.
    /// </summary>
    public float currentPitch = 1f;
    public bool dialogueActive;
    string[] textDialogue;
    /// <summary>
    /// Time.time value after which typeWriter may advance to the next character.
    /// </summary>
    float typeDelay;
    /// <summary>
    /// Index into the raw sentence, tags included, so it can run past the number of visible
    /// characters.
    /// </summary>
    int letterCounter;
    AudioSource source;
    int currentSentence;
    public bool talking;
    public bool NPCTalking;
    private bool player;
    public string Emotion = "Normal";
    RestaurantInteractable interactable;
    public GameObject target1;
    public Color[] colors;
    [HideInInspector]
    public float NPCPitch;
    public GameObject[] bosses;
    public GameObject[] Shots;
    public float[] pitches;
    public Animator[] animators;
    [HideInInspector]
    public bool angry;
    private RestaurantClam clamMan;
    /// <summary>
    /// Animator of the speaker picked by the latest speaker tag. It stays null until one of the
    /// tags 1 to 7 has been read, and until then no mouth moves.
    /// </summary>
    private Animator currentAnimator;
    void Awake()
    {
        // The talk sound plays through an AudioSource on this same GameObject.
        source = GetComponent<AudioSource>();
    }


    // Update is called once per frame
    void Update()
    {
        clamMan = FindObjectOfType<RestaurantClam>();
        // Advances at most one character per frame, and only while a dialogue is open.
        if (dialogueActive)
        {
            typeWriter();



        }
    }

    /// <summary>
    /// Leaves dText unchanged, because the whole sentence is already shown by SetDialogues or
    /// SetNextSentence. This walk only times the mouth animation and the talk sound.
    /// </summary>
    void typeWriter()
    {

        // At the end of the sentence the counter stops here, and the mouth is held closed until a
        // new sentence or dialogue resets letterCounter.
        if (letterCounter == textDialogue[currentSentence].Length)
        {
            if (currentAnimator != null)
            {
                currentAnimator.SetBool("Talking", false);
            }

        }
        else if (typeDelay < Time.time)
        {
            // Pauses and tag markers close the mouth. Every other character, including '[' and tag
            // codes, opens it.
            if (currentAnimator != null)
            {
                if (textDialogue[currentSentence][letterCounter] != '.' && textDialogue[currentSentence][letterCounter] != ' ' && textDialogue[currentSentence][letterCounter] != '?' && textDialogue[currentSentence][letterCounter] != '*' && textDialogue[currentSentence][letterCounter] != '=' && textDialogue[currentSentence][letterCounter] != '+')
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
                // Because && binds tighter than ||, a sound plays after any space, and after '='
                // or '+' unless the current character is '.'. For "hi there" the sound plays once,
                // on 't'. The first character never plays one.
                if (textDialogue[currentSentence][letterCounter - 1] == ' ' || (textDialogue[currentSentence][letterCounter - 1] == '=' || textDialogue[currentSentence][letterCounter - 1] == '+') && textDialogue[currentSentence][letterCounter] != '.')
                {


                    // Random volume scale between 1 and 2 for this one shot.
                    var vol = Random.Range(1f, 2f);
                    source.pitch = currentPitch + Random.Range(-funkiness, funkiness);
                    source.PlayOneShot(talkNoise, vol);
                }
            }

            if (player)
            {
                if (textDialogue[currentSentence][letterCounter] == '[' && textDialogue[currentSentence][letterCounter + 1] == '1')
                {
                }
                if (textDialogue[currentSentence][letterCounter] == '[' && textDialogue[currentSentence][letterCounter + 1] == '2')
                {
                }
                if (textDialogue[currentSentence][letterCounter] == '[' && textDialogue[currentSentence][letterCounter + 1] == '3')
                {
                }
                if (textDialogue[currentSentence][letterCounter] == ']')
                {
                }
            }
            else
            {
                if (textDialogue[currentSentence][letterCounter] == '[' && textDialogue[currentSentence][letterCounter + 1] == '1')
                {
                }
                if (textDialogue[currentSentence][letterCounter] == '[' && textDialogue[currentSentence][letterCounter + 1] == '2')
                {
                }
                if (textDialogue[currentSentence][letterCounter] == '[' && textDialogue[currentSentence][letterCounter + 1] == '3')
                {
                }
                if (textDialogue[currentSentence][letterCounter] == ']')
                {
                }
            }

            if (textDialogue[currentSentence][letterCounter] == ' ')
            {
                typeDelay = Time.time + textSpeed * 2;
            }
            else
            {
                typeDelay = Time.time + textSpeed;
            }
            // Tag characters are counted as steps too, so a tag such as "[2]" adds three steps to
            // the sentence's timing even though it is not shown.
            letterCounter++;

        }
    }
    /// <summary>
    /// Returns true when a following sentence was loaded and false when the dialogue ended. Ending
    /// hides the box and calls continueDialogue and then addItem on the stored interactable.
    /// </summary>
    public bool skipSentence()
    {

        // With 3 sentences and currentSentence 1, 2 > 1 so sentence 2 loads. At currentSentence 2
        // the dialogue closes instead.
        if (textDialogue.Length - 1 > currentSentence)
        {
            if (currentAnimator != null)
            {
                currentAnimator.SetBool("Talking", false);
            }
            currentSentence++;
            // SetNextSentence rebuilds the text and reruns its tags, so the speaker may change
            // here.
            SetNextSentence(textDialogue[currentSentence]);
            return true;
        }
        else
        {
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
    /// Applies one tag code; a code with no case, such as '8', changes nothing. Tags are applied
    /// when the sentence is built, so a tag midway through a sentence takes effect before any of it
    /// is typed.
    /// </summary>
    public void checkChar(char code)
    {
        switch (code)
        {
            //Shot Switch
            case 'x':
                // 'x' and 'y' each show one of the two shot objects and hide the other.
                Shots[0].SetActive(true);
                Shots[1].SetActive(false);
                break;
            case 'y':
                Shots[1].SetActive(true);
                Shots[0].SetActive(false);
                break;
            //Boss Switching
            case '1':
                // '1' and '7' use the same colour, pitch and animator. They differ only in the
                // Angry flag and in which of bosses[4] and bosses[5] is shown.
                dText.color = colors[0];
                currentPitch = pitches[0];
                currentAnimator = animators[0];
                currentAnimator.SetBool("Angry", false);

                bosses[4].SetActive(true);
                bosses[5].SetActive(false);

                break;
            case '2':
                // '2', '5', '6' and 's' each show one of bosses[0] to bosses[3] and hide the other
                // three. The first three also share colour and pitch, but pick animators[2], [1]
                // and [3].
                dText.color = colors[1];
                currentPitch = pitches[1];
                currentAnimator = animators[2];
                bosses[0].SetActive(true);
                bosses[1].SetActive(false);
                bosses[2].SetActive(false);
                bosses[3].SetActive(false);



                break;
            case '3':
                dText.color = colors[2];
                currentPitch = pitches[2];
                // '3' swaps bosses[6] out for the object of animators[4]; 'b' swaps them back.
                currentAnimator = animators[4];
                bosses[6].SetActive(false);
                animators[4].gameObject.SetActive(true);
                break;
            case '4':
                dText.color = colors[3];
                currentPitch = pitches[3];
                currentAnimator = animators[5];
                // '4' only enables the object of animators[5] and hides nothing.
                animators[5].gameObject.SetActive(true);
                break;
            case '5':
                dText.color = colors[1];
                currentPitch = pitches[1];
                currentAnimator = animators[1];
                bosses[0].SetActive(false);
                bosses[1].SetActive(true);
                bosses[2].SetActive(false);
                bosses[3].SetActive(false);

                break;
            case '6':
                dText.color = colors[1];
                currentPitch = pitches[1];
                currentAnimator = animators[3];
                bosses[0].SetActive(false);
                bosses[1].SetActive(false);
                bosses[2].SetActive(true);
                bosses[3].SetActive(false);

                break;
            case '7':
                dText.color = colors[0];
                currentPitch = pitches[0];
                currentAnimator = animators[0];
                currentAnimator.SetBool("Angry", true);

                bosses[4].SetActive(false);
                bosses[5].SetActive(true);

                break;
            case 'e':
                // 'e', 'r' and 't' set Eyes to 1, 2 and 3 on animators[6], whoever the current
                // speaker is.
                animators[6].SetInteger("Eyes", 1);
                break;
            case 'r':
                animators[6].SetInteger("Eyes", 2);
                break;
            case 't':
                animators[6].SetInteger("Eyes", 3);
                break;
            case 's':
                bosses[3].SetActive(true);
                bosses[0].SetActive(false);
                bosses[1].SetActive(false);
                bosses[2].SetActive(false);
                break;
            case 'a':
                animators[4].Play("BobSmash");
                break;
            case 'b':
                bosses[6].SetActive(true);
                animators[4].gameObject.SetActive(false);
                break;
        }
    }
    /// <summary>
    /// Stores the sentences and the interactable, builds the first sentence with the same filtering
    /// as SetNextSentence, and opens the box. NPCTransform and PlayerTransform are not read here.
    /// </summary>
    public void SetDialogues(string[] dialogue, GameObject NPCTransform, GameObject PlayerTransform, RestaurantInteractable inter)
    {
        interactable = inter;
        textDialogue = dialogue;

        if (currentAnimator != null)
        {
            // Closes the previous speaker's mouth before the tags below may switch to another
            // animator.
            currentAnimator.SetBool("Talking", false);
        }
        dText.text = string.Empty;
        for (int i = 0; i < dialogue[0].Length; i++)
        {


            // '*', '+', '=', '[' and ']' are never shown, though typeWriter still reacts to them.
            // A tag code right after '[' goes to checkChar and is dropped, and any other character
            // is shown. For example, "[2]Hi[e]!" runs checkChar('2') and checkChar('e') and shows
            // "Hi!".
            if (dialogue[0][i] != '*' && dialogue[0][i] != '+' && dialogue[0][i] != '=' && dialogue[0][i] != '[' && dialogue[0][i] != ']')
            {
                if (i > 0 && dialogue[0][i - 1] == '[')
                {
                    if (dialogue[0][i] == '1' || dialogue[0][i] == '2' || dialogue[0][i] == '3' || dialogue[0][i] == '4' || dialogue[0][i] == '5' || dialogue[0][i] == '6' || dialogue[0][i] == '7' || dialogue[0][i] == 'e' || dialogue[0][i] == 'r' || dialogue[0][i] == 't' || dialogue[0][i] == 'x' || dialogue[0][i] == 'y' || dialogue[0][i] == 's' || dialogue[0][i] == 'a' || dialogue[0][i] == 'b')
                    {
                        checkChar(dialogue[0][i]);
                        continue;
                    }
                }
                dText.text += dialogue[0][i];
            }


        }


        currentSentence = 0;
        letterCounter = 0;
        dialogueActive = true;
        dBox.SetActive(true);
    }

    void positionText(GameObject target)
    {
        // Puts the text at the screen position of the TextPoint found under the target and keeps
        // the text's own z.
        dText.transform.position = new Vector3(Camera.main.WorldToScreenPoint(target.GetComponentInChildren<TextPoint>().transform.position).x, Camera.main.WorldToScreenPoint(target.GetComponentInChildren<TextPoint>().transform.position).y, dText.transform.position.z);
    }

    /// <summary>
    /// Builds the given sentence and resets letterCounter. It leaves currentSentence alone, so the
    /// caller must already have set it.
    /// </summary>
    public void SetNextSentence(string dialogue)
    {
        dText.text = string.Empty;
        if (currentAnimator != null)
        {
            currentAnimator.SetBool("Talking", false);
        }


        for (int i = 0; i < dialogue.Length; i++)
        {


            if (dialogue[i] != '*' && dialogue[i] != '+' && dialogue[i] != '=' && dialogue[i] != '[' && dialogue[i] != ']')
            {
                if (i > 0 && dialogue[i - 1] == '[')
                {
                    if (dialogue[i] == '1' || dialogue[i] == '2' || dialogue[i] == '3' || dialogue[i] == '4' || dialogue[i] == 'b' || dialogue[i] == '5' || dialogue[i] == '6' || dialogue[i] == '7' || dialogue[i] == 'e' || dialogue[i] == 'r' || dialogue[i] == 't' || dialogue[i] == 'x' || dialogue[i] == 'y' || dialogue[i] == 's' || dialogue[i] == 'a')
                    {
                        checkChar(dialogue[i]);
                        continue;
                    }
                }
                dText.text += dialogue[i];
            }





        }

        letterCounter = 0;
        dialogueActive = true;
        dBox.SetActive(true);
    }
    /// <summary>
    /// Closes the box without advancing, closes the speaker's mouth if one was picked, and removes
    /// the interactable's buttons when one is stored.
    /// </summary>
    public void cancelDialogue()
    {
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
    /// True only when the last sentence has been walked to its end. Earlier sentences, a missing
    /// dialogue or an out-of-range index give false.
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
                        // Resets the counter before returning true, so for a non-empty last
                        // sentence an immediate second call returns false.
                        letterCounter = 0;
                        return true;


                    }
                }
                else
                {
                    return false;
                }
            }
            else { return false; }
        }
        else
        {
            return false;
        }

    }
}
