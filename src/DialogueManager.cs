/*
 * Shows dialogue sentences in a box and paces through them character by character, driving talking
 * flags, blip sounds and a mood. Marker characters in each sentence pick the speaker ('+' player,
 * '=' the other), '[' with a digit starts a mood and ']' ends it, and markers are removed from the
 * shown text. SetDialogues must come first, since it stores the sentences and the interactable;
 * Update then types while dialogueActive is set. skipSentence moves to the next sentence or closes
 * the box and calls back the interactable.
 */
using UnityEngine;
using UnityEngine.UI;

public class DialogueManager : MonoBehaviour
{
    public GameObject dBox;
    public Text dText;
    public AudioClip talkNoise;
    public bool dialogueActive;
    /// <summary>
    /// Seconds per raw character; a space waits twice as long, so .05 gives 0.05 s per letter and
    /// 0.1 s per space.
    /// </summary>
    public float textSpeed = .05f;
    /// <summary>
    /// Pitch spread per blip: with .03 and NPCPitch 1.2 a blip plays between 1.17 and 1.23.
    /// </summary>
    public float funkiness = .03f;
    public string Emotion = "Normal";

    private string[] textDialogue;
    private float typeDelay;
    /// <summary>
    /// Index into the raw sentence, markers included, not into the shown text.
    /// </summary>
    private int letterCounter;
    private AudioSource source;
    private int currentSentence;
    public bool talking;
    public bool NPCTalking;
    /// <summary>
    /// True when the sentence's last '+' or '=' was '+'; a sentence with neither keeps the speaker
    /// of the one before.
    /// </summary>
    private bool player = false;
    Interactable interactable;
    GameObject target1;
    GameObject target2;
    [HideInInspector]
    public float NPCPitch;

    void Awake() {
        source = GetComponent<AudioSource>();
    }
    
    // Update is called once per frame
    void Update()
    {
        if (dialogueActive) {
            typeWriter();
        }
    }

    /// <summary>
    /// Never writes dText: the cleaned sentence is already shown whole, and this steps at most one
    /// raw character per frame, once typeDelay has passed.
    /// </summary>
    void typeWriter() {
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
                // Letters raise the current speaker's flag, while '.', ' ', '?' and the markers
                // lower it; '[', ']' and digits count as letters.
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
                // A character after '=' or '+' also counts as a word start unless it is '.'.
                if(letterCounter > 0) {
                    // A blip plays at each word start
                    if(textDialogue[currentSentence][letterCounter - 1] == ' ' || ((textDialogue[currentSentence][letterCounter - 1] == '=' || textDialogue[currentSentence][letterCounter - 1] == '+') && textDialogue[currentSentence][letterCounter] != '.')) {
                        if (player) {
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

                // Moods of the other speaker; there is no player mood here
                if (!player) {
                    // A '[' must not end a sentence, since the character after it is read.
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
                letterCounter++;

            }
        }
    }

    public bool skipSentence() {
        if (textDialogue.Length - 1 > currentSentence) {
            talking = false;
            NPCTalking = false;
            currentSentence += 1;
            SetNextSentence(textDialogue[currentSentence]);
            return true;
        }
        else {
            // continueDialogue runs before addItem, which may destroy the interactable.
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
    /// Shows the first sentence at the speaker's TextPoint, so "=[2Hi.]" shows "Hi." for the other
    /// speaker. Unlike SetNextSentence, talking starts false even for the player.
    /// </summary>
    public void SetDialogues(string[] dialogue, GameObject NPCTransform, GameObject PlayerTransform, Interactable inter) {
        interactable = inter;
        textDialogue = dialogue;
        target1 = NPCTransform;
        target2 = PlayerTransform;
        dText.text = string.Empty;
        for (int i = 0; i < dialogue[0].Length; i++) {
            // Markers are stripped from the display
            if (dialogue[0][i] == '*' || dialogue[0][i] == '+' || dialogue[0][i] == '=' || dialogue[0][i] == '[' || dialogue[0][i] == ']') {
                if (dialogue[0][i] == '+') {
                    player = true;
                }
                else if (dialogue[0][i] == '=') {
                    player = false;
                }
            }
            else {
                // A digit 1 to 7 right after '[' is a mood code and is not shown.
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

    /// <summary>
    /// target needs a TextPoint child; its world point gives the text's screen x and y, and the
    /// text keeps its z.
    /// </summary>
    void positionText(GameObject target) {
        Vector3 textPosition = Camera.main.WorldToScreenPoint(target.GetComponentInChildren<TextPoint>().transform.position);
        dText.transform.position = new Vector3(textPosition.x, textPosition.y, dText.transform.position.z);
    }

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
    /// Stops without calling continueDialogue, so no choices follow; only the last interactable's
    /// buttons are hidden.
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

    /// <summary>
    /// True only when the last sentence is fully typed; it then resets letterCounter, so a second
    /// call returns false for a non-empty sentence.
    /// </summary>
    public bool IsSentenceDone () {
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
