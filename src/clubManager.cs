/*
 * Runs a conversation as an array of marked-up sentences: SetDialogues starts it, skipSentence
 * advances it, and cancelDialogue or the end of the array closes it. Each sentence is put into
 * dText at once with its markers stripped, while Update walks the raw sentence one character per
 * textSpeed seconds. That walk raises the talking flags, plays a blip at each word start and sets
 * expressions from bracket markers. A '+' in a sentence makes the player the speaker and '=' makes
 * the character speak, which chooses the box position, text colour, blip pitch and whose Emotion
 * changes. SetDialogues must run before skipSentence, because it supplies the sentences, targets
 * and interactable.
 */
using UnityEngine;
using UnityEngine.UI;

public class clubManager : MonoBehaviour {

    //Делаем счетчик и переменный для диалог бокса
    public GameObject dBox;
    public Text dText;
    
    /// <summary>
    /// The conversation's sentences, still holding their markers; letterCounter and currentSentence
    /// index into this raw text, not into the stripped text shown in dText.
    /// </summary>
    private string[] textDialogue;
    /// <summary>
    /// Seconds between characters in typeWriter; at 0.05 a 40-character sentence takes about two
    /// seconds to walk.
    /// </summary>
    public float textSpeed =0.05f;
    /// <summary>
    /// Time.time value after which typeWriter handles the next character; Update frames before then
    /// do nothing.
    /// </summary>
    float typeDelay;
    /// <summary>
    /// Half-width of the random pitch offset: with 0.03 a player blip plays at a pitch between 0.97
    /// and 1.03.
    /// </summary>
    public float funkiness = 0.03f;
    int letterCounter;
    AudioSource source;
    int currentSentence;
    /// <summary>
    /// The character's own expression, set from markers only while the character speaks; the
    /// player's expression goes to clubClam.Emotion instead.
    /// </summary>
    public string Emotion = "Normal";

    public AudioClip talkNoise;
    public bool dialogueActive;
    void Awake() {

        source = GetComponent<AudioSource>();
    }
    // Update is called once per frame
    void Update() {
        // Looked up again every frame, so typeWriter writes player expressions to whichever
        // clubClam is present at that moment.
        clamMan = FindObjectOfType<clubClam>();
        //Сообщаем диалогу начинаться только когда наше логическое значение «true» и заставляем счетчик работать
        if (dialogueActive) {
            typeWriter();
        }
    }
    public bool talking;
    public bool NPCTalking;
    /// <summary>
    /// True while the player speaks; set by the last '+' or '=' in the current sentence, and left
    /// unchanged if the sentence has neither.
    /// </summary>
    bool player;
    clubInteractable interactable;
    void typeWriter() {

        // The end is judged against the raw length, markers included; once reached, the flag stays
        // false and letterCounter stays put until the next sentence resets it.
        if (letterCounter == textDialogue[currentSentence].Length) {

            if (player) {
                talking = false;
            } else {
                NPCTalking = false;
            }

        } else if (typeDelay < Time.time) {
            // The speaker counts as talking on letters and stops on spaces, full stops, question
            // marks and markers.
            if (textDialogue[currentSentence][letterCounter] != '.' && textDialogue[currentSentence][letterCounter] != ' ' && textDialogue[currentSentence][letterCounter] != '?' && textDialogue[currentSentence][letterCounter] != '*' && textDialogue[currentSentence][letterCounter] != '=' && textDialogue[currentSentence][letterCounter] != '+') {
                if (player) {
                    talking = true;
                } else {

                    NPCTalking = true;
                }
            } else  {
                if (player) {
                    talking = false;
                } else {
                    NPCTalking = false;
                }
            }
            //Здесь мы ставим проигрыватель, и в зависимости от типа буквы, может изменить тональность и громкость.
            if (letterCounter > 0) {

                // A blip plays once per word: on the first character after a space, or right after
                // a speaker marker unless that character is a full stop. Volume is random between
                // 1 and 2, and pitch centres on 1 for the player or on NPCPitch for the character.
                if (textDialogue[currentSentence][letterCounter - 1] == ' ' || ((textDialogue[currentSentence][letterCounter - 1] == '=' || textDialogue[currentSentence][letterCounter - 1] == '+') && textDialogue[currentSentence][letterCounter] != '.')) {
                    if (player) {
                        float volume = UnityEngine.Random.Range(1f, 2f);
                        source.pitch = (1f) + (UnityEngine.Random.Range(-funkiness, funkiness));
                        source.PlayOneShot(talkNoise, volume);
                    } else {

                        float volume = UnityEngine.Random.Range(1f, 2f);
                        source.pitch = NPCPitch + (UnityEngine.Random.Range(-funkiness, funkiness));
                        source.PlayOneShot(talkNoise, volume);
                    }
                }
            }
            if (player) {
                // A marker is '[' followed by a digit, read one character ahead: '[1' gives Angry,
                // '[2' Sad, '[3' Shocked, and ']' restores Normal. For example, "+[2sorry]" keeps
                // the player sad while "sorry" is walked.
                if (textDialogue[currentSentence][letterCounter] == '[' && textDialogue[currentSentence][letterCounter + 1] == '1') {
                    clamMan.Emotion = "Angry";

                }
                if (textDialogue[currentSentence][letterCounter] == '[' && textDialogue[currentSentence][letterCounter + 1] == '2') {
                    clamMan.Emotion = "Sad";

                }
                if (textDialogue[currentSentence][letterCounter] == '[' && textDialogue[currentSentence][letterCounter + 1] == '3') {
                    clamMan.Emotion = "Shocked";

                }
                if (textDialogue[currentSentence][letterCounter] == ']') {
                    clamMan.Emotion = "Normal";

                }
                
            } else {
                // Same markers for the character, except that '[3' gives Thinking.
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

            //В конце концов, держим задержку между словами до соответствующего времени
            if (textDialogue[currentSentence][letterCounter] == ' ') {
                typeDelay = Time.time + (textSpeed * 2);
            } else {
                typeDelay = Time.time + textSpeed;
            }
            letterCounter += 1;
        }
    }

    /// <summary>
    /// Returns true while sentences remain. After the last one it closes the box and calls
    /// continueDialogue and then addItem on the interactable, so SetDialogues must already have
    /// run.
    /// </summary>
    public bool skipSentence() {
        if (textDialogue.Length - 1 > currentSentence) {
            talking = false;
            NPCTalking = false;
            currentSentence += 1;
            SetNextSentence(textDialogue[currentSentence]);

            return true;
        } else {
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
    /// target1 is the character's object and target2 the player's; each needs a TextPoint child for
    /// positionText.
    /// </summary>
    GameObject target1;
    GameObject target2;
    
    /// <summary>
    /// Stripping example: "=Hi [1there]" displays "Hi there" with the character speaking. Digits 1
    /// to 7 after '[' are dropped from the display, while only 1 to 3 change an expression.
    /// </summary>
    public void SetDialogues(string[] dialogue, GameObject NPCTransform, GameObject PlayerTransform,clubInteractable inter) {
        interactable = inter;
        textDialogue = dialogue;
        target1 = NPCTransform;
        target2 = PlayerTransform;
        

        dText.text = string.Empty;
        for (int n = 0; n < dialogue[0].Length; n++) {
            if (dialogue[0][n] != '*' && dialogue[0][n] != '+' && dialogue[0][n] != '=' && dialogue[0][n] != '[' && dialogue[0][n] != ']'){
                if (n > 0 && dialogue[0][n-1] == '[' && (dialogue[0][n] == '1' || dialogue[0][n] == '2' || dialogue[0][n] == '3' || dialogue[0][n] == '4' || dialogue[0][n] == '5' || dialogue[0][n] == '6' || dialogue[0][n] == '7')) {

                } else {
                    dText.text = dText.text + dialogue[0][n];
                }
            } else if (dialogue[0][n] == '+'){
                player = true;
                
            } else if (dialogue[0][n] == '=') {
                player = false;
               
            }
            
        }
        currentSentence = 0;
        letterCounter = 0;
        if (player) {
            positionText(target2);
            talking = false;
            dText.color = Color.white;

        } else {
            positionText(target1);
            talking = false;
            // The character's pitch is read from target1's clubInteractable, here and on each of
            // the character's later sentences.
            NPCPitch = target1.GetComponent<clubInteractable>().pitch;
            dText.color = interactable.textColor;
        }

            dialogueActive = true;
        dBox.SetActive(true);
    }

    void positionText(GameObject target) {
        // Projects the speaker's TextPoint into screen space with Camera.main and keeps the text's
        // own z. This runs once per sentence, so the box does not follow a speaker who moves.
        dText.transform.position = new Vector3(Camera.main.WorldToScreenPoint(target.GetComponentInChildren<TextPoint>().transform.position).x, Camera.main.WorldToScreenPoint(target.GetComponentInChildren<TextPoint>().transform.position).y, dText.transform.position.z);
        
}

    /// <summary>
    /// Applies the same stripping and speaker detection as SetDialogues to one later sentence;
    /// typeWriter then restarts from that sentence's first raw character.
    /// </summary>
    public void SetNextSentence(string dialogue) {

        dText.text = string.Empty;
        for (int n = 0; n < dialogue.Length; n++) {
            if (dialogue[n] != '*' && dialogue[n] != '+' && dialogue[n] != '=' && dialogue[n] != '[' && dialogue[n] != ']') {
                if (n > 0 && dialogue[n - 1] == '[' && (dialogue[n] == '1' || dialogue[n] == '2' || dialogue[n] == '3' || dialogue[n] == '4' || dialogue[n] == '5' || dialogue[n] == '6' || dialogue[n] == '7')) {

                } else {
                    dText.text = dText.text + dialogue[n];
                }
            }
            if (dialogue[n] == '+') {
                player = true;
            } else if (dialogue[n] == '=') {
                player = false;
            }
        }
        letterCounter = 0;
        dialogueActive = true;
        dBox.SetActive(true);
        if (player) {
            positionText(target2);
            talking = true;
            dText.color = Color.white;

        } else {
            positionText(target1);
            talking = false;
            NPCPitch = target1.GetComponent<clubInteractable>().pitch;
            dText.color = interactable.textColor;
        }


    }

    public void cancelDialogue() {
        dBox.SetActive(false);
        dialogueActive = false;
        talking = false;
        NPCTalking = false;    
        // interactable is null until SetDialogues has run, so cancelling before any conversation
        // only hides the box.
        if (interactable != null) {
            interactable.removeButtons();
        }
        
    }

    public bool IsSentenceDone() {

        // True only when the last sentence has been fully walked. Earlier sentences that have
        // finished give false, so the caller moves on with skipSentence.
        if (textDialogue != null && textDialogue.Length > currentSentence && letterCounter == textDialogue[currentSentence].Length) {
            if (textDialogue.Length - 1 > currentSentence) {
                return false;
            } else {
                letterCounter = 0;
                return true;
            }
        } else {
            return false;
        
        }
    }

    [HideInInspector]
    public float NPCPitch;
    [HideInInspector]
    public bool angry;
    clubClam clamMan;
}
