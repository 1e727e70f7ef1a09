/*
 * Shows dialogue lines in one text box and plays voice blips as if each line were being typed.
 * SetDialogues stores a node's lines and shows the first; while dialogueActive, Update calls
 * typeWriter each frame. typeWriter steps a counter through the raw sentence to time sounds and
 * the talking animation, though dText already holds the full filtered sentence. skipSentence shows
 * the next line or, after the last, closes the box and calls the owning CubicleInteractable back.
 * Inline markup, a '[' followed by a code character, changes the visible shot or the speaker's
 * colour, pitch and animator through checkChar.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class CubicleManager : MonoBehaviour
{
    public GameObject dBox;
    public Text dText;
    /// <summary>
    /// Seconds between typed characters; after a space the wait is doubled.
    /// </summary>
    public float textSpeed = 0.05f;
    public AudioClip talkNoise;
    /// <summary>
    /// Largest random offset added to or taken from the blip pitch.
    /// </summary>
    public float funkiness = 0.03f;
    public bool dialogueActive;
    /// <summary>
    /// Raw lines of the current node, markup included; currentSentence picks a line and
    /// letterCounter a character in it.
    /// </summary>
    private string[] textDialogue;
    private float typeDelay;
    private int letterCounter;
    private AudioSource source;
    private int currentSentence;
    public bool talking;
    public bool NPCTalking;
    public float currentPitch = 1;
    private bool player;
    public string Emotion = "Normal";
    /// <summary>
    /// Receiver of the end-of-node callback, set by SetDialogues.
    /// </summary>
    CubicleInteractable interactable;
    public GameObject target1;
    /// <summary>
    /// colors, pitches and animators are parallel arrays: index 0 for the + code, 1 for =, 2 for 3.
    /// </summary>
    public Color[] colors;
    [HideInInspector]
    public float NPCPitch;
    /// <summary>
    /// Shots 0 and 1 are swapped by the x and y codes, one visible at a time.
    /// </summary>
    public GameObject[] Shots;
    public float[] pitches;
    public Animator[] animators;
    [HideInInspector]
    public bool angry;
    private CubicleClam clamMan;
    private Animator currentAnimator;

    // Use this for initialization
    void Awake()
    {
        source = GetComponent<AudioSource>();

    }

    // Update is called once per frame
    void Update()
    {
        clamMan = FindObjectOfType<CubicleClam>();
        if (dialogueActive)
        {
            typeWriter();
        }
    }
    void typeWriter()
    {
        // One character of the raw sentence advances whenever typeDelay has passed, at most one
        // per frame. Once the counter reaches the end, this only keeps the animator out of
        // Talking.
        if (letterCounter == textDialogue[currentSentence].Length)
        {
            if (currentAnimator != null)
                currentAnimator.SetBool("Talking", false);
        }
        else
        {
            if (typeDelay < Time.time)
            {
                // The speaker mouths on ordinary characters and pauses on spaces, periods,
                // question marks and the markup characters * = +.
                if (textDialogue[currentSentence][letterCounter] != '.' && textDialogue[currentSentence][letterCounter] != ' '
                     && textDialogue[currentSentence][letterCounter] != '?' && textDialogue[currentSentence][letterCounter] != '*' && textDialogue[currentSentence][letterCounter] != '=' && textDialogue[currentSentence][letterCounter] != '+')
                {
                    if (currentAnimator != null)
                        currentAnimator.SetBool("Talking", true);
                }
                else
                {
                    if (currentAnimator != null)
                        currentAnimator.SetBool("Talking", false);
                }
                if (letterCounter > 0)
                {
                    // A blip plays on the first character after a space, and right after a + or =
                    // unless a period follows. Lines that begin with a space therefore blip on
                    // their first word too, and a [+] tag blips on its closing bracket. Volume is
                    // random between 1 and 2.
                    if (textDialogue[currentSentence][letterCounter - 1] == ' ' ||
                        ((textDialogue[currentSentence][letterCounter - 1] == '=' || textDialogue[currentSentence][letterCounter - 1] == '+') && textDialogue[currentSentence][letterCounter] != '.'))
                    {
                        float vol = Random.Range(1f, 2f);
                        source.pitch = currentPitch + Random.Range(-funkiness, funkiness);
                        source.PlayOneShot(talkNoise, vol);
                    }
                }
                if (player)//talking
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
                else if (!player)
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
                // Example with the default 0.05: a space holds the next character for 0.1 seconds,
                // any other character for 0.05.
                if (textDialogue[currentSentence][letterCounter] == ' ')
                {
                    typeDelay = Time.time + textSpeed * 2;
                }
                else typeDelay = Time.time + textSpeed;

                letterCounter++;
            }
        }

    }
    /// <summary>
    /// Returns true when another line of the node was shown and false when the node ended. At the
    /// end the box closes before continueDialogue, so if the callback starts new lines through
    /// SetDialogues they reopen it; addItem then runs on the same interactable. SetDialogues must
    /// have run first, since this reads textDialogue and interactable.
    /// </summary>
    public bool skipSentence()
    {
        if (textDialogue.Length - 1 > currentSentence)
        {
            if (currentAnimator != null)
                currentAnimator.SetBool("Talking", false);
            currentSentence++;
            SetNextSentence(textDialogue[currentSentence]);
            return true;
        }
        else
        {
            dBox.SetActive(false);
            dialogueActive = false;
            if (currentAnimator != null)
                currentAnimator.SetBool("Talking", false);
            interactable.continueDialogue();
            interactable.addItem();
            return false;
        }
    }

    public void checkChar(char code)
    {
        // x and y swap the visible shot; +, = and 3 select speaker 0, 1 or 2 by setting text
        // colour, blip pitch and the animator typeWriter drives. Other codes the filters accept
        // are stripped from the text but have no effect here.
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
            case '+':
                dText.color = colors[0];
                currentPitch = pitches[0];
                currentAnimator = animators[0];
                break;
            case '=':
                dText.color = colors[1];
                currentPitch = pitches[1];
                currentAnimator = animators[1];
                break;
            case '3':
                dText.color = colors[2];
                currentPitch = pitches[2];
                currentAnimator = animators[2];
                break;

        }
    }



    /// <summary>
    /// Starts a new node: stores its lines and callback receiver, writes the first line's filtered
    /// text into dText and resets both counters. The lines must contain at least one entry.
    /// </summary>
    public void SetDialogues(string[] dialogue, GameObject NPCTransform, GameObject PlayerTransform, CubicleInteractable inter)
    {
        interactable = inter;
        textDialogue = dialogue;
        if (currentAnimator != null)
            currentAnimator.SetBool("Talking", false);
        dText.text = "";
        // Every *, [ and ] is dropped. A character right after [ is also dropped when it is a
        // known code, and is applied through checkChar. Example: "[+] Hi" selects speaker 0 and
        // displays " Hi"; "[z" displays z, since z is not a code.
        for (int i = 0; i < dialogue[0].Length; i++)
        {
            if (dialogue[0][i] != '*' && dialogue[0][i] != '[' && dialogue[0][i] != ']')
            {
                if (i > 0 && dialogue[0][i - 1] == '[')
                {
                    if (dialogue[0][i] == '1' || dialogue[0][i] == '2' || dialogue[0][i] == '3' || dialogue[0][i] == '4' || dialogue[0][i] == '5'
                        || dialogue[0][i] == '6' || dialogue[0][i] == '7' || dialogue[0][i] == 'e' || dialogue[0][i] == 'r' || dialogue[0][i] == 't'
                        || dialogue[0][i] == 'x' || dialogue[0][i] == 'y' || dialogue[0][i] == 's' || dialogue[0][i] == 'a' || dialogue[0][i] == 'b'||
                        dialogue[0][i] == '-' || dialogue[0][i] == '+' || dialogue[0][i] == '=')
                    {
                        checkChar(dialogue[0][i]);
                        continue;
                    }
                }
                dText.text = dText.text + dialogue[0][i];
            }

        }
        currentSentence = 0;
        letterCounter = 0;
        dialogueActive = true;
        dBox.SetActive(true);

    }
    void positionText(GameObject target)
    {
        // Moves the text to the screen position of the TextPoint found under target, keeping the
        // text's depth.
        dText.transform.position = new Vector3(Camera.main.WorldToScreenPoint(target.GetComponentInChildren<TextPoint>().transform.position).x, Camera.main.WorldToScreenPoint(target.GetComponentInChildren<TextPoint>().transform.position).y, dText.transform.position.z);
    }
    /// <summary>
    /// Applies the same filtering as SetDialogues to a following line; currentSentence is left
    /// alone because the caller has already advanced it.
    /// </summary>
    public void SetNextSentence(string dialogue)
    {
        dText.text = "";
        if (currentAnimator != null)
            currentAnimator.SetBool("Talking", false);
        for (int i = 0; i < dialogue.Length; i++)
        {
            if (dialogue[i] != '*' && dialogue[i] != '[' && dialogue[i] != ']')
            {
                if (i > 0 && dialogue[i - 1] == '[')
                {
                    if (dialogue[i] == '1' || dialogue[i] == '2' || dialogue[i] == '3' || dialogue[i] == '4' ||dialogue[i] == 'b' || dialogue[i] == '5'
                        || dialogue[i] == '6' || dialogue[i] == '7' || dialogue[i] == 'e' || dialogue[i] == 'r' || dialogue[i] == 't' || dialogue[i] == 'x'
                        || dialogue[i] == 'y' || dialogue[i] == 's' || dialogue[i] == 'a' || dialogue[i] == '-' || dialogue[i] == '+' || dialogue[i] == '=')
                    {
                        checkChar(dialogue[i]);
                        continue;
                    }
                }
                dText.text = dText.text + dialogue[i];
            }
        }
        letterCounter = 0;
        dialogueActive = true;
        dBox.SetActive(true);

    }
    /// <summary>
    /// Closes the box and hides the receiver's buttons without calling it back, so no further node
    /// or item pickup follows; the stored lines and receiver are kept.
    /// </summary>
    public void cancelDialogue()
    {
        dBox.SetActive(false);
        dialogueActive = false;
        if (currentAnimator != null)
            currentAnimator.SetBool("Talking", false);
        if (interactable != null)
            interactable.removeButtons();
    }

    /// <summary>
    /// True only when the node's last line is fully typed; false while typing, on earlier lines, or
    /// before any dialogue. A true result resets letterCounter to 0, so an immediate second call on
    /// a non-empty line returns false. Example: with two lines, currentSentence 1 and letterCounter
    /// equal to that line's length gives true; currentSentence 0 gives false.
    /// </summary>
    public bool IsSentenceDone()
    {
        if (textDialogue != null)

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
            }
        return false;
    }

}
