/*
 * Plays out a conversation stored as raw sentences that carry marker characters: '+' makes the
 * player the speaker, '=' the NPC, '[' plus a digit sets an emotion, ']' resets it, and '*' is
 * stripped. SetDialogues and SetNextSentence strip the markers, put the whole cleaned sentence
 * into dText and place it at the speaker's TextPoint. Update then calls typeWriter each frame,
 * which steps letterCounter through the raw sentence to drive talking flags, word blips and
 * emotions. skipSentence moves through the array and finally hides the box and notifies the
 * TheatreInteractable, while cancelDialogue closes it without that notice.
 */
using UnityEngine;
using UnityEngine.UI;

public class TheatreManager : MonoBehaviour {

    //objects
    public GameObject dBox;
    public Text dText;
    public AudioClip talkNoise;

    //text related variables
    public float textSpeed = 0.05f;
    /// <summary>
    /// While true, Update runs typeWriter every frame; set by SetDialogues and SetNextSentence,
    /// cleared when the conversation ends or is cancelled.
    /// </summary>
    public bool dialogueActive;
    /// <summary>
    /// Base pitch for NPC blips; each blip adds a random offset within plus or minus funkiness, so
    /// 1.5 with 0.03 gives 1.47 to 1.53.
    /// </summary>
    [HideInInspector] public float NPCPitch;
    [HideInInspector] public bool angry;
    public float funkiness = 0.03f;
    /// <summary>
    /// NPC emotion, set only from markers in NPC sentences; player sentences write clamMan.Emotion
    /// instead.
    /// </summary>
    public string Emotion = "Normal";
    /// <summary>
    /// Raw sentences with markers kept; typeWriter indexes these, not the cleaned text in dText.
    /// </summary>
    string[] textDialogue;
    float typeDelay;
    /// <summary>
    /// Index into the raw current sentence, markers included; equals its length once the sentence
    /// is walked.
    /// </summary>
    int letterCounter;
    AudioSource source;
    int currentSentence;
    public bool talking;
    public bool NPCTalking;
    /// <summary>
    /// Set by the last '+' or '=' in a sentence; a sentence with neither keeps the previous
    /// speaker.
    /// </summary>
    bool player;
    TheatreInteractable interactable;
    GameObject target1;
    GameObject target2;
    TheatreClam clamMan;

    /// <summary>
    /// typeWriter plays its blips through this AudioSource, so one must sit on the same GameObject.
    /// </summary>
    private void Awake()
    {
        //finds textSource component
        source = GetComponent<AudioSource>();
        
    }

    /// <summary>
    /// Looks up the TheatreClam every frame, so player emotions go to the instance present now.
    /// </summary>
    private void Update()
    {
        //Sets variables
        clamMan = FindObjectOfType<TheatreClam>();
        
        //activates Typewriter
        if(dialogueActive == true){

            typeWriter();
        }
    }

    /// <summary>
    /// Handles at most one raw character per call once typeDelay has passed: sets the speaker's
    /// talking flag, blips at word starts, applies emotion markers, then advances letterCounter. It
    /// only reads the raw string; dText already holds the full cleaned sentence.
    /// </summary>
    private void typeWriter (){

        //Deactivates dialogue after done typeing
        if(letterCounter == textDialogue[currentSentence].Length){
            
            if(player){
                
                talking = false;
            } else {
                
                NPCTalking = false;
            }
        }

        else if(typeDelay < Time.time){

            //types one more letter if the time is right
            if(textDialogue[currentSentence][letterCounter] != '.' && textDialogue[currentSentence][letterCounter] != ' ' && textDialogue[currentSentence][letterCounter] != '?' && textDialogue[currentSentence][letterCounter] != '*' && textDialogue[currentSentence][letterCounter] != '=' && textDialogue[currentSentence][letterCounter] != '+') {
                //changes to talk animation and sets character speaking as true
                if (player){
                    
                    talking = true;
                } else {
                    
                    NPCTalking = true;
                }
            }else {
                
                if(player){
                   
                    talking = false;
                }else {
                    
                    NPCTalking = false;
                }
            }
            //make Talk noise every word
            if (letterCounter > 0){
                // && binds tighter than ||, so a blip plays after any space, or after '=' or '+'
                // unless the current character is '.'; '+Hi there' blips at 'H' and at 't'.
                if(textDialogue[currentSentence][letterCounter - 1] == ' ' || (textDialogue[currentSentence][letterCounter - 1] == '=' || textDialogue[currentSentence][letterCounter - 1] == '+') && textDialogue[currentSentence][letterCounter] != '.') {
                    //pick a random noise pitch and player a sound accordingly
                    if(player){

                        float vol = Random.Range(1f, 2f);
                        source.pitch = 1f + Random.Range(-funkiness, funkiness);
                        source.PlayOneShot(talkNoise, vol); 
                    }else {
                        
                        float vol = Random.Range(1f, 2f);
                        source.pitch = NPCPitch + Random.Range(-funkiness, funkiness);
                        source.PlayOneShot(talkNoise, vol);
                    }
                }
            }

            //chang animations according to ending symbols
            if(player){
                
                // The digit after '[' picks the emotion; only 1 to 3 are handled, though the
                // stripping loops hide digits 1 to 7.
                if(textDialogue[currentSentence][letterCounter] == '[' && textDialogue[currentSentence][letterCounter + 1] == '1'){

                    clamMan.Emotion = "Angry";
                }
                if(textDialogue[currentSentence][letterCounter] == '[' && textDialogue[currentSentence][letterCounter + 1] == '2'){

                    clamMan.Emotion = "Sad";
                }
                if(textDialogue[currentSentence][letterCounter] == '[' && textDialogue[currentSentence][letterCounter + 1] == '3'){

                    clamMan.Emotion = "Schocked";
                }
                if(textDialogue[currentSentence][letterCounter] == ']'){

                    clamMan.Emotion = "Normal";
                }
            
            }


            else {  
                // Digit 3 maps to Thinking here but to Schocked for the player.
                if(textDialogue[currentSentence][letterCounter] == '[' && textDialogue[currentSentence][letterCounter + 1] == '1'){

                    Emotion = "Angry";
                }
                if(textDialogue[currentSentence][letterCounter] == '[' && textDialogue[currentSentence][letterCounter + 1] == '2'){

                    Emotion = "Sad";
                }
                if(textDialogue[currentSentence][letterCounter] == '[' && textDialogue[currentSentence][letterCounter + 1] == '3'){

                    Emotion = "Thinking";
                }
                if(textDialogue[currentSentence][letterCounter] == ']'){

                    Emotion = "Normal";
                }
            }

            //longer delay after every word
            if(textDialogue[currentSentence][letterCounter] == ' '){
                typeDelay = Time.time + (textSpeed * 2);
            }
            else { typeDelay = Time.time + textSpeed; }
            // Markers are stepped over like letters, so each also costs one tick of textSpeed.
            letterCounter++;
        }
    }

    //skips to next sentence and deactivates dialogue after last sentence
    public bool skipSentence() {

        // Returns true when another sentence was loaded, false when the conversation closed; with
        // three sentences, calls at index 0 and 1 return true and the call at 2 returns false.
        if (textDialogue.Length - 1 > currentSentence){

            talking = false;
            NPCTalking = false;
            currentSentence++;
            SetNextSentence(textDialogue[currentSentence]);

            return true;
        }

        //deactivates dialogue
        dBox.SetActive(false);
        dialogueActive = false;
        talking = false;
        NPCTalking = false;
        // Only this ending path, not cancelDialogue, tells the interactable to continue and add
        // its item.
        interactable.continueDialogue();
        interactable.addItem();

        return false;
    }

    //set all variables for the dialogue i am currently talking , to the first sentence
    public void SetDialogues(string[] dialogue, GameObject NPCTransform, GameObject PlayerTransform, TheatreInteractable inter)
    {

        // Expects at least one sentence, since dialogue[0] is read directly.
        interactable = inter;
        textDialogue = dialogue;

        //sets target to activate the text 
        target1 = NPCTransform;
        target2 = PlayerTransform;

        //delete text so it can be retyped
        dText.text = string.Empty;

        //checks first sentence for speaking character
        for (int i = 0; i < dialogue[0].Length; i++) {
            // For '=[1Hello]' this loop sets player false, drops '[' and the '1' after it, and
            // shows 'Hello'.
            if(dialogue[0][i] != '*' && dialogue[0][i] != '+' && dialogue[0][i] != '=' && dialogue[0][i] != '[' && dialogue[0][i] != ']'){
                // A digit 1 to 7 right after '[' is an emotion code and is dropped; other digits
                // stay visible.
                if(i > 0 && dialogue [0] [i - 1] == '[' && (dialogue[0][i] == '1' || dialogue[0][i] == '2' || dialogue[0][i] == '3' || dialogue[0][i] == '4' || dialogue[0][i] == '5' || dialogue[0][i] == '6' || dialogue[0][i] == '7')){

                } else { dText.text += dialogue[0][i]; }
            } else if (dialogue[0][i] == '+'){

                player = true;
            } else if (dialogue[0][i] == '='){

                player = false;
            }
        }

        //set first sentence of dialogue
        currentSentence = 0;

        //reset ctrspeed decider
        letterCounter = 0;

        //chooses dialoguebox and textColor
        if (player){

            // Player text is white; NPC text takes the interactable's textColor.
            positionText(target2);
            talking = false;
            dText.color = Color.white;
        }else { 

            positionText(target1);
            talking = false;
            dText.color = interactable.textColor;
        }

        //sets dialogue active for ollon to activate typewriter and then activates dialogue
        dialogueActive = true;
        dBox.SetActive(true);
    }

    /// <summary>
    /// Projects the target's child TextPoint to screen coordinates with the main camera and moves
    /// dText there, keeping its z.
    /// </summary>
    void positionText(GameObject target) {
        dText.transform.position = new Vector3(Camera.main.WorldToScreenPoint(target.GetComponentInChildren<TextPoint>().transform.position).x, Camera.main.WorldToScreenPoint(target.GetComponentInChildren<TextPoint>().transform.position).y, dText.transform.position.z);
    }

    //does the same thing as setdialogue but only with the next Sentence and not the whole set of sentences 
    public void SetNextSentence(string dialogue)
    {
        //delete text so it can be retyped
        dText.text = string.Empty;

        // Same stripping as SetDialogues; currentSentence is not changed here, so the caller
        // advances it first, as skipSentence does.
        for (int i = 0; i < dialogue.Length; i++) {
            if(dialogue[i] != '*' && dialogue[i] != '+' && dialogue[i] != '=' && dialogue[i] != '[' && dialogue[i] != ']'){
                if(i > 0 && dialogue [i - 1] == '[' && (dialogue[i] == '1' || dialogue[i] == '2' || dialogue[i] == '3' || dialogue[i] == '4' || dialogue[i] == '5' || dialogue[i] == '6' || dialogue[i] == '7')){

                } else { dText.text += dialogue[i]; }
            } if (dialogue[i] == '+'){

                player = true;
            } else if (dialogue[i] == '='){

                player = false;
            }
        }
        //reset ctrspeed decider
        letterCounter = 0;

        //activtes typewriter
        dialogueActive = true;
        dBox.SetActive(true);

        //chooses dialoguebox and textColor
        if (player){

            positionText(target2);
            // Unlike SetDialogues, the player's talking flag starts true here.
            talking = true;
            dText.color = Color.white;
        }else { 

            positionText(target1);
            talking = false;
            dText.color = interactable.textColor;
        }
    }

    /// <summary>
    /// interactable stays null until SetDialogues runs, hence the check.
    /// </summary>
    public void cancelDialogue (){
        dBox.SetActive(false);
        dialogueActive = false;
        talking = false;
        NPCTalking = false;

        if (interactable != null){

            interactable.removeButtons();
        }
    }

    /// <summary>
    /// True only when the last sentence is fully walked; earlier finished sentences return false.
    /// On true it resets letterCounter, so an immediate second call returns false.
    /// </summary>
    public bool IsSentenceDone(){

        if (textDialogue != null && textDialogue.Length > currentSentence && letterCounter ==  textDialogue[currentSentence].Length){

            if (textDialogue.Length - 1 > currentSentence){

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
