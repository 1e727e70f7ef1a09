/*
 * Runs one conversation at a time: SetDialogues loads an array of lines and shows the first,
 * skipSentence moves to the next line or ends the talk, and cancelDialogue breaks it off. Each
 * line is written to the text box whole, with its markers stripped. Meanwhile typeWriter walks the
 * raw line one character per step to raise the talking flags, play a blip at each word start and
 * set moods from bracket markers. A '+' marker gives the line to the player and '=' gives it to
 * the other speaker. That choice picks the box position, the text colour, the blip pitch and whose
 * mood changes.
 */
using UnityEngine;
using UnityEngine.UI;

public class DefaultManager : MonoBehaviour
{
    public GameObject dBox;
    public Text dText;
    public AudioClip talkNoise;
    /// <summary>
    /// Gates typeWriter in Update; SetDialogues and SetNextSentence set it, and it is cleared when
    /// the talk ends or is cancelled.
    /// </summary>
    public bool dialogueActive;
    public float textSpeed = .05f;
    /// <summary>
    /// Blip pitch is jittered by up to plus or minus this amount, so .03 gives the player a pitch
    /// between 0.97 and 1.03.
    /// </summary>
    public float funkiness = .03f;
    public string Emotion = "Normal";

    /// <summary>
    /// Raw lines with markers; letterCounter indexes these rather than the displayed text, so each
    /// marker character also takes a step.
    /// </summary>
    private string[] textDialogue;
    private float typeDelay;
    private int letterCounter;
    private AudioSource source;
    private int currentSentence;
    public bool talking;
    public bool NPCTalking;
    /// <summary>
    /// Who speaks the current line; it persists across lines and even conversations until a '+' or
    /// '=' marker changes it.
    /// </summary>
    private bool player = false;
    DefaultInteractable interactable;
    /// <summary>
    /// target1 is the speaking character and target2 the player, as assigned in SetDialogues.
    /// </summary>
    GameObject target1;
    GameObject target2;
    [HideInInspector]
    public float NPCPitch;
    [HideInInspector]
    public bool angry;

    DefaultClam clamMan;

    void Awake() {
        source = GetComponent<AudioSource>();
    }
    
    // Update is called once per frame
    void Update()
    {
        // Looked up every frame so mood markers on player lines always have a target to write to.
        clamMan = FindObjectOfType<DefaultClam>();
        if (dialogueActive) {
            typeWriter();
        }
    }

    void typeWriter() {
        // At the end of the raw line the current speaker's flag drops, and nothing more happens
        // until a new line resets letterCounter.
        if (letterCounter == textDialogue[currentSentence].Length) {
            if(player) {
                talking = false;
            }
            else {
                NPCTalking = false;
            }

        }
        else {
            if (typeDelay < Time.time) {
                // Periods, spaces, question marks and speaker markers count as silent, so the
                // speaker's flag is false while they are stepped and true on any other character.
                if (textDialogue[currentSentence][letterCounter] != '.' && textDialogue[currentSentence][letterCounter] != ' ' && textDialogue[currentSentence][letterCounter] !='?' && textDialogue[currentSentence][letterCounter] != '*' && textDialogue[currentSentence][letterCounter] != '=' && textDialogue[currentSentence][letterCounter] != '+') {
                    if (player) {
                        talking = true;
                    }
                    else {
                        NPCTalking = true;
                    }
                }
                else {
                    if (player) {
                        talking = false;
                    }
                    else {
                        NPCTalking = false;
                    }
                }
                if(letterCounter > 0) {
                    // A blip plays at each word start, meaning after a space or right after a
                    // speaker marker unless a period follows. In "+Hi there" that gives two blips,
                    // at 'H' and 't'; an unmarked first word at index 0 gets none.
                    if(textDialogue[currentSentence][letterCounter - 1] == ' ' || ((textDialogue[currentSentence][letterCounter - 1] == '=' || textDialogue[currentSentence][letterCounter - 1] == '+') && textDialogue[currentSentence][letterCounter] != '.')) {
                        if (player) {
                            // Volume scale between 1 and 2 is picked per blip; pitch centres on 1
                            // for the player and NPCPitch for the other speaker.
                            float rng = Random.Range(1f, 2f);
                            source.pitch = 1 + Random.Range(-funkiness, funkiness);
                            source.PlayOneShot(talkNoise, rng);
                        }
                        else {
                            float rng = Random.Range(1f, 2f);
                            source.pitch = NPCPitch + Random.Range(-funkiness, funkiness);
                            source.PlayOneShot(talkNoise, rng);
                        }
                        
                    }
                }

                if (player) {
                    // On player lines "[1", "[2" and "[3" set the DefaultClam's mood to Angry, Sad
                    // and Schocked, while on the other speaker's lines the same markers set this
                    // manager's Emotion, with 3 meaning Thinking.
                    if (textDialogue[currentSentence][letterCounter] == '[' && textDialogue[currentSentence][letterCounter + 1] == '1') {
                        clamMan.Emotion = "Angry";
                    }
                    if (textDialogue[currentSentence][letterCounter] == '[' && textDialogue[currentSentence][letterCounter + 1] == '2') {
                        clamMan.Emotion = "Sad";
                    }
                    if (textDialogue[currentSentence][letterCounter] == '[' && textDialogue[currentSentence][letterCounter + 1] == '3') {
                        clamMan.Emotion = "Schocked";
                    }
                    // A closing bracket returns the mood to Normal.
                    if (textDialogue[currentSentence][letterCounter] == ']') {
                        clamMan.Emotion = "Normal";
                    }
                }
                else {
                    if (textDialogue[currentSentence][letterCounter] == '[' && textDialogue[currentSentence][letterCounter + 1] == '1') {
                        Emotion = "Angry";
                    }
                    if (textDialogue[currentSentence][letterCounter] == '[' && textDialogue[currentSentence][letterCounter + 1] == '2') {
                        Emotion = "Sad";
                    }
                    if (textDialogue[currentSentence][letterCounter] == '[' && textDialogue[currentSentence][letterCounter + 1] == '3') {
                        Emotion = "Thinking";
                    }
                    if (textDialogue[currentSentence][letterCounter] == ']') {
                        Emotion = "Normal";
                    }
                }
                if (textDialogue[currentSentence][letterCounter] == ' ') {
                    typeDelay = Time.time + textSpeed * 2;
                }
                else {
                    typeDelay = Time.time + textSpeed;
                }
                // One raw character per step, each waiting textSpeed (a space twice that), so a 20-character
                // line at .05 takes about one second, frame timing permitting.
                letterCounter++;

            }
        }
    }

    public bool skipSentence() {
        // More lines remain, so clear both flags and load the next one.
        if (textDialogue.Length - 1 > currentSentence) {
            talking = false;
            NPCTalking = false;
            currentSentence += 1;
            SetNextSentence(textDialogue[currentSentence]);
            return true;
        }
        else {
            // The last line has ended: hide the box, then call continueDialogue before addItem on
            // the interactable given to SetDialogues.
            dBox.SetActive(false);
            dialogueActive = false;
            talking = false;
            NPCTalking = false;
            //add the text to active item list 
            interactable.continueDialogue();
            interactable.addItem();
            
            return false;
        }
    }

    /// <summary>
    /// dialogue needs at least one line, and inter must be set because NPC colour and the end of
    /// the talk both use it.
    /// </summary>
    public void SetDialogues(string[] dialogue, GameObject NPCTransform, GameObject PlayerTransform, DefaultInteractable inter) {
        interactable = inter;
        textDialogue = dialogue;
        target1 = NPCTransform;
        target2 = PlayerTransform;
        dText.text = string.Empty;
        for (int i = 0; i < dialogue[0].Length; i++) {
            // Markers are stripped from the display; for example "+Hi [1there]" shows "Hi there"
            // and makes the line the player's, and with several speaker markers the last one wins.
            if (dialogue[0][i] == '*' || dialogue[0][i] == '+' || dialogue[0][i] == '=' || dialogue[0][i] == '[' || dialogue[0][i] == ']') {
                if (dialogue[0][i] == '+') {
                    player = true;
                }
                else if (dialogue[0][i] == '=') {
                    player = false;
                }
            }
            else {
                // A digit 1 to 7 right after '[' is also hidden, though typeWriter acts only on 1
                // to 3.
                if (i > 0 && dialogue[0][i - 1] == '[' && (dialogue[0][i] == '1' || dialogue[0][i] == '2' || dialogue[0][i] == '3' || dialogue[0][i] == '4' || dialogue[0][i] == '5' || dialogue[0][i] == '6' || dialogue[0][i] == '7')) {
                    
                }
                else {
                    dText.text += dialogue[0][i];
                }
            }
        }
        currentSentence = 0;
        letterCounter = 0;
        if (player) {
            positionText(target2);
            // The first line starts with talking false; typeWriter raises the flag on its first
            // voiced character.
            talking = false;
            dText.color = Color.white;
        }
        else {
            positionText(target1);
            talking = false;
            dText.color = interactable.textColor;
        }
        
        dialogueActive = true;
        dBox.SetActive(true);

    }

    void positionText(GameObject target) {
        // The target needs a TextPoint among its children and the scene needs a main camera; the
        // box takes that point's screen x and y and keeps its own z.
        Vector3 textPosition = Camera.main.WorldToScreenPoint(target.GetComponentInChildren<TextPoint>().transform.position);
        dText.transform.position = new Vector3(textPosition.x, textPosition.y, dText.transform.position.z);
    }

    /// <summary>
    /// Called by skipSentence; it strips markers the same way but leaves currentSentence as the
    /// caller set it.
    /// </summary>
    public void SetNextSentence(string dialogue) {
        dText.text = string.Empty;
        for (int i = 0; i < dialogue.Length; i++) {
            if (dialogue[i] == '*' || dialogue[i] == '+' || dialogue[i] == '=' || dialogue[i] == '[' || dialogue[i] == ']') {
                if (dialogue[i] == '+') {
                    player = true;
                }
                else if (dialogue[i] == '=') {
                    player = false;
                }
            }
            else {
                if (i > 0 && dialogue[i - 1] == '[' && (dialogue[i] == '1' || dialogue[i] == '2' || dialogue[i] == '3' || dialogue[i] == '4' || dialogue[i] == '5' || dialogue[i] == '6' || dialogue[i] == '7')) {

                }
                else {
                    dText.text += dialogue[i];
                }
            }
        }
        letterCounter = 0;
        dialogueActive = true;
        dBox.SetActive(true);
        if (player) {
            positionText(target2);
            // Unlike the first line, a later player line starts with talking already true.
            talking = true;
            dText.color = Color.white;
        }
        else {
            positionText(target1);
            talking = false;
            dText.color = interactable.textColor;
        }
    }

    /// <summary>
    /// Unlike a normal end, this skips continueDialogue and addItem and leaves currentSentence
    /// alone; SetDialogues resets it for the next talk.
    /// </summary>
    public void cancelDialogue() {
        dBox.SetActive(false);
        dialogueActive = false;
        talking = false;
        NPCTalking = false;
        if (interactable != null) {
            interactable.removeButtons();
        }
    }

    public bool IsSentenceDone () {
        // True only once the final line has been fully stepped, for example index 2 of three
        // lines; earlier finished lines give false. letterCounter is reset to 0 here, so a
        // repeated call returns false unless that line is empty.
        if(textDialogue != null && textDialogue.Length > currentSentence && letterCounter == textDialogue[currentSentence].Length) {
            if (textDialogue.Length - 1 > currentSentence) {
                return false;
            }
            else {
                letterCounter = 0;
                return true;
            }
        }
        else {
            return false;
        }
    }
}
