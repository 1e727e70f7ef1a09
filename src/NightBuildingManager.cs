/*
 * Drives a dialogue box for the scene. SetDialogues loads an array of raw sentences, strips the
 * speaker and mood markers to fill the Text in full, and places the box over the speaker. Update
 * then calls typeWriter each frame, which walks the raw sentence one character per textSpeed
 * seconds, toggles the talking flags, plays a pitched talk sound at word starts and reacts to '[n'
 * and ']' mood markers. skipSentence moves on through SetNextSentence or, after the last sentence,
 * closes the box and hands back to the interactable. cancelDialogue closes the box without that
 * hand-off.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class NightBuildingManager : MonoBehaviour {
    public GameObject dBox;
    public Text dText;
    public AudioClip talkNoise;

    /// <summary>
    /// Gates typeWriter in Update. SetDialogues and SetNextSentence set it, and skipSentence's
    /// final branch and cancelDialogue clear it.
    /// </summary>
    public bool dialogueActive = false;

    /// <summary>
    /// Raw sentences with markers: '+' makes the player speak, '=' the NPC, '*' is hidden, and '['
    /// plus a digit opens a mood span that ']' closes.
    /// </summary>
    String[] textDialogue;
    float typeDelay;
    public float textSpeed = 0.05f;
    /// <summary>
    /// Half-width of the random pitch offset, so 0.03 gives player pitches from 0.97 to 1.03.
    /// </summary>
    public float funkiness = 0.03f;
    /// <summary>
    /// Index into the raw sentence, markers included, not into the displayed text.
    /// </summary>
    int letterCounter;
    AudioSource source;
    int currentSentence;

    /// <summary>
    /// True while the player's current raw character is a spoken letter; NPCTalking does the same
    /// for the NPC.
    /// </summary>
    public bool talking = false;
    public bool NPCTalking = false;
    /// <summary>
    /// Set by the last '+' or '=' in a sentence, and kept from the previous sentence when it has
    /// neither.
    /// </summary>
    bool player = false;
    public String Emotion = "Normal";

    NightBuildingInteractable interactable;

    public GameObject TextPoint1;
    public Color c1;
    public GameObject TextPoint2;
    public Color c2;
    /// <summary>
    /// target1 starts as the NPC object, but NPC mood markers replace it with TextPoint1 or
    /// TextPoint2, and later NPC sentences are placed over whichever it holds.
    /// </summary>
    GameObject target1;
    GameObject target2;

    [HideInInspector]
    public float NPCPitch;
    [HideInInspector]
    public bool angry = false;

    /// <summary>
    /// Looked up every frame in Update; player mood markers write its Emotion, so they need one in
    /// the scene.
    /// </summary>
    NightBuildingClam clamMan;

    // Use this for initialization
    void Awake () {
        source = GetComponent<AudioSource>();
	}

    // Update is called once per frame
    void Update () {
        clamMan = FindObjectOfType<NightBuildingClam>();

        if (dialogueActive) {

            typeWriter();

        }
    }

    void typeWriter() {
        // At the end the speaker stops talking, but letterCounter stays put until IsSentenceDone
        // or a new sentence resets it.
        if (letterCounter == (textDialogue[currentSentence].Length)) {
            if (player) {
                talking = false;
            }
            else {
                NPCTalking = false;
            }
        }
        else if (typeDelay < Time.time) {

            // Punctuation, spaces and marker characters count as pauses, so they drop the
            // speaker's talking flag.
            if (textDialogue[currentSentence][letterCounter] != '.' && textDialogue[currentSentence][letterCounter] != ' ' &&
                textDialogue[currentSentence][letterCounter] != '?' && textDialogue[currentSentence][letterCounter] != '*' &&
                textDialogue[currentSentence][letterCounter] != '=' && textDialogue[currentSentence][letterCounter] != '+') {
                if (player) {
                    talking = true;
                }
                else {
                    NPCTalking = true;
                }
            }
            else {
                if (player)
                {
                    talking = false;
                }
                else
                {
                    NPCTalking = false;
                }
            }

            if (letterCounter > 0) {
                // && binds tighter than ||, so the sound plays on any character after a space, or
                // after '=' or '+' unless it is '.'. For "+Hi there" it plays at 'H' and 't'.
                if (textDialogue[currentSentence][letterCounter-1] == ' ' ||
                   (textDialogue[currentSentence][letterCounter-1] == '=' ||
                    textDialogue[currentSentence][letterCounter-1] == '+') &&
                    textDialogue[currentSentence][letterCounter] != '.') {
                    if (player) {
                        float vol = UnityEngine.Random.Range(1.0f, 2.0f);
                        source.pitch = 1.0f + UnityEngine.Random.Range(-funkiness, funkiness);
                        source.PlayOneShot(talkNoise, vol);
                    }
                    else {
                        float vol = UnityEngine.Random.Range(1.0f, 2.0f);
                        source.pitch = NPCPitch + UnityEngine.Random.Range(-funkiness, funkiness);
                        source.PlayOneShot(talkNoise, vol);
                    }
                }
            }

            if (player) {
                // This reads one character ahead, so a '[' must not end a sentence. For the
                // player, the marker only changes the NightBuildingClam's mood.
                if (textDialogue[currentSentence][letterCounter] == '[' && textDialogue[currentSentence][letterCounter + 1] == '1') {
                    clamMan.Emotion = "Angry";
                }

                if (textDialogue[currentSentence][letterCounter] == '[' && textDialogue[currentSentence][letterCounter + 1] == '2') {
                    clamMan.Emotion = "Sad";
                }
                if (textDialogue[currentSentence][letterCounter] == '[' && textDialogue[currentSentence][letterCounter + 1] == '3') {
                    clamMan.Emotion = "Schocked";
                }

                if (textDialogue[currentSentence][letterCounter] == ']') {
                    clamMan.Emotion = "Normal";
                }
            }
            else {
                if (textDialogue[currentSentence][letterCounter] == '[' && textDialogue[currentSentence][letterCounter + 1] == '1')
                {
                    Emotion = "Angry";
                }

                // For the NPC, mood 2 moves the text to TextPoint2 with colour c2 and mood 3 to
                // TextPoint1 with c1.
                if (textDialogue[currentSentence][letterCounter] == '[' && textDialogue[currentSentence][letterCounter + 1] == '2')
                {
                    target1 = TextPoint2;
                    positionText(target1);
                    dText.color = c2;
                    Emotion = "Sad";
                }
                if (textDialogue[currentSentence][letterCounter] == '[' && textDialogue[currentSentence][letterCounter + 1] == '3')
                {
                    Emotion = "Thinking";
                    target1 = TextPoint1;
                    positionText(target1);
                    dText.color = c1;
                }

                // The closing ']' swaps to the other point based on the current mood; after mood 1
                // it only resets Emotion.
                if (textDialogue[currentSentence][letterCounter] == ']'){
                    if (Emotion == "Sad"){
                        target1 = TextPoint1;
                        positionText(target1);
                        dText.color = c1;
                    }
                    if (Emotion == "Thinking"){
                        target1 = TextPoint2;
                        positionText(target1);
                        dText.color = c2;
                    }
                    Emotion = "Normal";

                }
            }
            
            if (textDialogue[currentSentence][letterCounter] == ' ') {
                typeDelay = Time.time + (textSpeed * 2);
            }
            else {
                typeDelay = Time.time + textSpeed;
            }
            // Handles one raw character per step and at most one per frame, so at textSpeed 0.05 a
            // 20-character raw sentence takes about a second.
            letterCounter++;
        }



    }

    /// <summary>
    /// Returns true after moving to another sentence. Past the last one, it hides the box, calls
    /// continueDialogue and addItem, and returns false.
    /// </summary>
    public bool skipSentence() {
        if (textDialogue.Length - 1 > currentSentence) {
            talking = false;
            NPCTalking = false;
            currentSentence++;
            SetNextSentence(textDialogue[currentSentence]);
            return true;
        }
        else {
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
    /// Must run before skipSentence, SetNextSentence or IsSentenceDone, since they read
    /// textDialogue and interactable; dialogue needs at least one sentence.
    /// </summary>
    public void SetDialogues(String[] dialogue, GameObject NPCTransform, GameObject PlayerTransform, NightBuildingInteractable inter) {
        interactable = inter;
        textDialogue = dialogue;
        target1 = NPCTransform;
        target2 = PlayerTransform;

        dText.text = string.Empty;

        // Builds the visible text, so "+Hello [1there]" shows "Hello there" with the player as
        // speaker; digits 1 to 7 are dropped only right after '['.
        for (int i = 0; i < dialogue[0].Length; i++) {
            if (dialogue[0][i] != '*' && dialogue[0][i] != '+' && dialogue[0][i] != '=' && dialogue[0][i] != '[' && dialogue[0][i] != ']') {
                if (i > 0 && dialogue[0][i - 1] == '[') {
                    if (dialogue[0][i] == '1' || dialogue[0][i] == '2' || dialogue[0][i] == '3' ||
                        dialogue[0][i] == '4' || dialogue[0][i] == '5' || dialogue[0][i] == '6' ||
                        dialogue[0][i] == '7') {
                        continue;
                    }
                }
                dText.text += dialogue[0][i];
            }
            else if (dialogue[0][i] == '+') {
                player = true;
            }
            else if (dialogue[0][i] == '=') {
                player = false;
            }
        }
        currentSentence = 0;
        letterCounter = 0;
        // Player text is white and placed over the player object; NPC text uses the interactable's
        // textColor over the NPC object.
        if (player) {
            positionText(target2);
            talking = false;
            dText.GetComponent<Text>().color = Color.white;
        }
        else {
            positionText(target1);
            talking = false;
            dText.GetComponent<Text>().color = interactable.textColor;
        }

        dialogueActive = true;
        dBox.SetActive(true);
    }


    /// <summary>
    /// Clamps the world x of the target's TextPoint to 5.19 before converting to screen space. A
    /// point at x 7, y 2 uses the screen x of (5.19, 2) and the screen y of (7, 2). It needs a
    /// TextPoint in the target's children and a main camera.
    /// </summary>
    void positionText(GameObject target) {
        if (target.GetComponentInChildren<TextPoint>().transform.position.x > 5.19)
        {
            dText.transform.position = new Vector3(Camera.main.WorldToScreenPoint(new Vector3(5.19f, target.GetComponentInChildren<TextPoint>().transform.position.y,
                                                   target.GetComponentInChildren<TextPoint>().transform.position.z)).x,
                                                   Camera.main.WorldToScreenPoint(target.GetComponentInChildren<TextPoint>().transform.position).y,
                                                   dText.transform.position.z);
        }
        else {
            dText.transform.position =
                new Vector3(Camera.main.WorldToScreenPoint(target.GetComponentInChildren<TextPoint>().transform.position).x,
                            Camera.main.WorldToScreenPoint(target.GetComponentInChildren<TextPoint>().transform.position).y,
                            dText.transform.position.z);
        }
    }

    /// <summary>
    /// Does the same stripping as SetDialogues for a later sentence; currentSentence is unchanged
    /// here, so skipSentence increments it first.
    /// </summary>
    public void SetNextSentence(String dialogue) {
        dText.text = string.Empty;

        for (int i = 0; i < dialogue.Length; i++)
        {
            if (dialogue[i] != '*' && dialogue[i] != '+' && dialogue[i] != '=' && dialogue[i] != '[' && dialogue[i] != ']') {
                if (i > 0 && dialogue[i - 1] == '[') {
                    if (dialogue[i] == '1' || dialogue[i] == '2' || dialogue[i] == '3' ||
                        dialogue[i] == '4' || dialogue[i] == '5' || dialogue[i] == '6' ||
                        dialogue[i] == '7') {
                        continue;
                    }
                }
                dText.text += dialogue[i];
            }
            if (dialogue[i] == '+') {
                player = true;
            }
            else if (dialogue[i] == '='){
                
                player = false;
            }
        }
        letterCounter = 0;
        dialogueActive = true;
        dBox.SetActive(true);

        if (player) {
            positionText(target2);
            talking = true;
            dText.GetComponent<Text>().color = Color.white;
        }
        else {
            positionText(target1);
            talking = false;
            dText.GetComponent<Text>().color = interactable.textColor;
        }
    }

    /// <summary>
    /// Unlike the end of skipSentence, it skips continueDialogue and addItem and keeps textDialogue
    /// and the counters.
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
    /// Finished earlier sentences give false, so only the fully walked last sentence reports true;
    /// callers advance the others with skipSentence.
    /// </summary>
    public bool IsSentenceDone() {
        if (textDialogue != null) {
            if (textDialogue.Length > currentSentence) {
                if (letterCounter == (textDialogue[currentSentence].Length)) {
                    if (textDialogue.Length - 1 > currentSentence) {
                        return false;
                    }
                    else {
                        // Resetting makes the next call false again unless the sentence is empty,
                        // and typeWriter re-walks it if the box is still active.
                        letterCounter = 0;
                        return true;
                    }
                }
                return false;
            }
        }
        return false;
    }


}
