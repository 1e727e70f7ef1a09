/*
 * Hallway version of the typewriter dialogue manager. It strips '+', '=', '*', '[' and ']' from
 * each line, shows the line whole, and steps through the raw text to drive talk sounds and talking
 * flags for a bossesHallwayInteractable. It re-anchors the text to the current speaker every
 * frame, and it colours NPC lines with one shared NPCTextColor. The bossesHallway cutsceneID
 * changes layout: 10 gives player lines the NPC colour, 2 sets the text width to 250, and anything
 * above 7 sets it to 2. A finished last line hands control back through continueDialogue and
 * addItem.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class bossesHallwayManager : MonoBehaviour
{

    //Du väljer vilken UI text box som ska visa texten
    // du väljer vilken text som ska visa text
    public GameObject dBox;
    public Text dText;
    public AudioClip talkNoise;

    public bool dialogueActive;

    //inbyggt
    private string[] textDialogue;
    //in built
    private float typeDelay = 0;
    private int letterCounter;
    private AudioSource source;

    [Header("Jag väljer färgen här för det är samma för alla.")]
    public Color NPCTextColor;

    //Vilken sentence vi är på.
    private int currentSentence;

    public bool talking;
    public bool NPCTalking;

    [HideInInspector]
    public float NPCPitch;

    bool player = false;

    public float textSpeed = 0.05f;

    public float funkiness = 0.03f;

    [HideInInspector]
    public bool angry = false;

    bossesHallwayInteractable interactable;
    GameObject target1;
    GameObject target2;

    bossesHallway clamMan;


    // Start is called before the first frame update
    void Awake()
    {
        source = GetComponent<AudioSource>();
        clamMan = FindObjectOfType<bossesHallway>();
    }

    // Update is called once per frame
    void Update()
    {
        // Repositioning every frame keeps the text on the speaker while the speaker or camera
        // moves.
        if (dialogueActive)
        {
            if (player)
            {
                positionText(target2);
                if (clamMan.cutsceneID != 10)
                {
                    dText.color = Color.white;
                }
                else
                {
                    dText.color = NPCTextColor;
                }
            }
            else
            {
                positionText(target1);
            }
                
            
            
        }

        // These width overrides run every frame, whether or not a dialogue is active.
        if(clamMan.cutsceneID == 2)
        {
            dText.GetComponent<RectTransform>().sizeDelta = new Vector2(250, dText.GetComponent<RectTransform>().sizeDelta.y);
        }

        if(clamMan.cutsceneID > 7)
        {
            dText.GetComponent<RectTransform>().sizeDelta = new Vector2(2, dText.GetComponent<RectTransform>().sizeDelta.y);
        }

        //om vi kör dialogue så typewriter effect ska köras
        if (dialogueActive)
        {
            typeWriter();
        }

    }

    /// <summary>
    /// A finished line leaves the talking flags as they are, and every character, spaces included,
    /// waits the same textSpeed.
    /// </summary>
    void typeWriter()
    {
        //om vi har skrivit klart hela meningen
        if (letterCounter == textDialogue[currentSentence].Length)
        {

        }

        //vänta tills tiden typeDelay uppfyller
        else if (typeDelay < Time.time)
        {

            //om brevet vi är på inte är lika med följande sak (t.ex. mellanrum)
            if (textDialogue[currentSentence][letterCounter] != '.' && textDialogue[currentSentence][letterCounter] != ' ' && textDialogue[currentSentence][letterCounter] != '?' && textDialogue[currentSentence][letterCounter] != '*' && textDialogue[currentSentence][letterCounter] != '=' && textDialogue[currentSentence][letterCounter] != '+')
            {
                
                // Ordinary characters keep the speaker's talking flag on through a word.
                // Punctuation, spaces and markers turn it off.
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
                if(player)
                {
                    talking = false;
                }
                else
                {
                    NPCTalking = false;
                }
                
            }


            //om bokstaven innan den vi ska spela upp (skrivet nedan) är en mellanslag så spelar vi upp ett ljud.
            if (letterCounter > 0)
            {
                // By operator precedence, the '.' test binds only to the '=' and '+' cases. After
                // a space a sound always plays; after a speaker marker it plays only if the
                // current character is not '.'. NPC pitch starts from NPCPitch: 1.2 with funkiness
                // 0.03 gives 1.17 to 1.23.
                if (textDialogue[currentSentence][letterCounter - 1] == ' ' || (textDialogue[currentSentence][letterCounter - 1] == '=' || textDialogue[currentSentence][letterCounter - 1] == '+') && textDialogue[currentSentence][letterCounter] != '.')
                {
                    if (player)
                    {
                        float vol = UnityEngine.Random.Range(1.0f, 2.0f);
                        source.pitch = 1 + UnityEngine.Random.Range(-funkiness, funkiness);
                        source.PlayOneShot(talkNoise, vol);
                    }
                    else
                    {
                        float vol = UnityEngine.Random.Range(1.0f, 2.0f);
                        source.pitch = NPCPitch + UnityEngine.Random.Range(-funkiness, funkiness);
                        source.PlayOneShot(talkNoise, vol);
                    }
                }
            }

            if(textDialogue[currentSentence][letterCounter] == '[')
            {
                angry = true;
            }

            if (textDialogue[currentSentence][letterCounter] == ']')
            {
                angry = false;
            }

            //putta ut nästa bokstav
            letterCounter++;

            //increasea time
            typeDelay = Time.time + textSpeed;
        }

    }

    /// <summary>
    /// Advancing keeps the talking flags of the previous line until SetNextSentence sets them.
    /// </summary>
    public bool skipSentence()
    {
        if (textDialogue.Length - 1 > currentSentence)
        {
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

    public void SetDialogues(string[] dialogue, GameObject NPCTransform, GameObject PlayerTransform,bossesHallwayInteractable inter)
    {
        interactable = inter;
        textDialogue = dialogue;

        target1 = NPCTransform;
        target2 = PlayerTransform;

        dText.text = string.Empty;


        // 'ä' and 'ö' are not markers here and stay in the text.
        for (int i = 0; i < dialogue[0].Length; i++)
        {
            if (dialogue[0][i] != '*' && dialogue[0][i] != '+' && dialogue[0][i] != '=' && dialogue[0][i] != '[' && dialogue[0][i] != ']')
            {
                dText.text += dialogue[0][i];
            }
            else
            {
                if (dialogue[0][i] == '+')
                {
                    player = true;
                }
                else if (dialogue[0][i] == '=')
                {
                    player = false;
                }
            }
        }

        currentSentence = 0;
        letterCounter = 0;
        // Player text is white except in cutscene 10. NPC text always uses the shared
        // NPCTextColor.
        if (player)
        {
            positionText(target2);
            talking = false;
            if (clamMan.cutsceneID != 10)
            {
                dText.color = Color.white;
            }
            else
            {
                dText.color = NPCTextColor;
            }

        }
        else
        {
            positionText(target1);
            talking = false;
            dText.color = NPCTextColor;
        }
        dialogueActive = true;



        dBox.SetActive(true);
      
    }

    void positionText(GameObject target)
    {
        dText.transform.position = new Vector3(Camera.main.WorldToScreenPoint(target.GetComponentInChildren<TextPoint>().transform.position).x,Camera.main.WorldToScreenPoint(target.GetComponentInChildren<TextPoint>().transform.position).y, dText.transform.position.z);
    }
    public void SetNextSentence(string dialogue)
    {
        dText.text = string.Empty;

        for (int i = 0; i < dialogue.Length; i++)
        {
            if (dialogue[i] != '*' && dialogue[i] != '+' && dialogue[i] != '=' && dialogue[i] != '[' && dialogue[i] != ']')
            {
                dText.text += dialogue[i];
            }
            // These checks sit outside the else, but only '+' and '=' match them, and both are
            // already kept out of the text.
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

        if (player)
        {
            positionText(target2);
            talking = true;
            if (clamMan.cutsceneID != 10)
            {
                dText.color = Color.white;
            }
            else
            {
                dText.color = NPCTextColor;
            }
        }
        else
        {
            positionText(target1);
            talking = false;
            dText.color = NPCTextColor;
        }

    }

    /// <summary>
    /// Destroys every Button-tagged object instead of deactivating them, and does not call back
    /// into the interactable.
    /// </summary>
    public void cancelDialogue()
    {
        dBox.SetActive(false);
        dialogueActive = false;
        talking = false;
        NPCTalking = false;
        GameObject[] destroyButtons = GameObject.FindGameObjectsWithTag("Button");
        for (int i = 0; i < destroyButtons.Length; i++)
        {
            Destroy(destroyButtons[i]);
        }
    }

    /// <summary>
    /// Returns true when the last line is fully consumed and resets letterCounter at the same time.
    /// A second call straight after returns false unless that line is empty.
    /// </summary>
    public bool IsSentenceDone()
    {
        //kolla om det är dialogue kvar
        if (textDialogue != null && textDialogue.Length > currentSentence)
        {
            if (letterCounter == textDialogue[currentSentence].Length)
            {
                if (textDialogue.Length - 1 > currentSentence)
                {
                    return false;
                }

                letterCounter = 0;

                return true;
            }
        }
        return false;
    }
}
