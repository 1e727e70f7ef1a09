/*
 * Types dialogue lines for the boss screen. SetDialogues and SetNextSentence strip marker
 * characters and put the whole line into dText at once. typeWriter then walks the raw line one
 * character per tick to pace talk sounds and the talking and angry flags that BossInteractable
 * reads. '+' makes the player speak, '=' the NPC, '[' and ']' toggle angry, and 'ä' and 'ö' toggle
 * ClamSchocked on the BossScreen animator. The speaker flag carries over between lines until a
 * marker changes it, and after the last line skipSentence returns control to the stored
 * BossInteractable.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class BossManager : MonoBehaviour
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
    /// <summary>
    /// Indexes the raw line, markers included. It paces effects and does not reveal characters.
    /// </summary>
    private int letterCounter;
    private AudioSource source;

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

    BossInteractable interactable;
    GameObject target1;
    GameObject target2;

    BossScreen clamMan;


    // Start is called before the first frame update
    void Awake()
    {
        clamMan = FindObjectOfType<BossScreen>();
        source = GetComponent<AudioSource>();
    }

    // Update is called once per frame
    void Update()
    {
        //om vi kör dialogue så typewriter effect ska köras
        if (dialogueActive)
        {
            typeWriter();
        }

    }

    /// <summary>
    /// Once typeDelay has passed, one character is consumed. Punctuation, spaces and markers clear
    /// the speaker's talking flag. A character after a space, '=' or '+' sets it again, and that
    /// later check wins when both apply. It also plays talkNoise at volume 1 to 2, with pitch 1 ±
    /// funkiness for the player or 0.8 ± funkiness for the NPC.
    /// </summary>
    void typeWriter()
    {
        //om vi har skrivit klart hela meningen
        if (letterCounter >= textDialogue[currentSentence].Length)
        {
            if (player)
            {
                talking = false;
            }
            else
            {
                NPCTalking = false;
            }
            
        }

        //vänta tills tiden typeDelay uppfyller
        else if (typeDelay < Time.time)
        {

            //om brevet vi är på inte är lika med följande sak (t.ex. mellanrum)
            if (textDialogue[currentSentence][letterCounter] != '.' && textDialogue[currentSentence][letterCounter] != ' ' && textDialogue[currentSentence][letterCounter] != '?' && textDialogue[currentSentence][letterCounter] != '*' && textDialogue[currentSentence][letterCounter] != '=' && textDialogue[currentSentence][letterCounter] != '+')
            {
                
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
                if (textDialogue[currentSentence][letterCounter - 1] == ' ' || textDialogue[currentSentence][letterCounter - 1] == '=' || textDialogue[currentSentence][letterCounter - 1] == '+')
                {
                    if (player)
                    {
                        talking = true;
                        float vol = UnityEngine.Random.Range(1.0f, 2.0f);
                        source.pitch = 1 + UnityEngine.Random.Range(-funkiness, funkiness);
                        source.PlayOneShot(talkNoise, vol);
                    }
                    else
                    {
                        NPCTalking = true;
                        float vol = UnityEngine.Random.Range(1.0f, 2.0f);
                        source.pitch = 0.8f + UnityEngine.Random.Range(-funkiness, funkiness);
                        source.PlayOneShot(talkNoise, vol);
                    }
                }
            }

            if (textDialogue[currentSentence][letterCounter] == '[')
            {
                angry = true;
            }

            if (textDialogue[currentSentence][letterCounter] == ']')
            {
                angry = false;
            }

            // Spaces wait twice as long: 0.1 s instead of 0.05 s with the default textSpeed.
            if (textDialogue[currentSentence][letterCounter] == ' ')
            {
                //increasea time
                typeDelay = Time.time + textSpeed * 2;
            }
            else
            {
                //increasea time
                typeDelay = Time.time + textSpeed;
            }
            //putta ut nästa bokstav
            letterCounter++;
        }

    }

    /// <summary>
    /// Returns true after moving to the next line. On the last line it closes the box before
    /// calling continueDialogue, because continueDialogue may start a new node through
    /// SetDialogues, which reopens the box.
    /// </summary>
    public bool skipSentence()
    {
        if (textDialogue.Length - 1 > currentSentence)
        {

            talking = false;
            NPCTalking = false;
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

    public void SetDialogues(string[] dialogue, GameObject NPCTransform, GameObject PlayerTransform,BossInteractable inter)
    {
        interactable = inter;
        textDialogue = dialogue;

        target1 = NPCTransform;
        target2 = PlayerTransform;

        dText.text = string.Empty;

        // Markers are handled left to right, and the last speaker marker wins. Example: "=Hi
        // +there" shows "Hi there", spoken by the player.
        for (int i = 0; i < dialogue[0].Length; i++)
        {
            if (dialogue[0][i] != '*' && dialogue[0][i] != '+' && dialogue[0][i] != '=' && dialogue[0][i] != '[' && dialogue[0][i] != ']' && dialogue[0][i] != 'ä' && dialogue[0][i] != 'ö')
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
                else if (dialogue[0][i] == 'ä')
                {
                    clamMan.GetComponent<Animator>().SetBool("ClamSchocked", true);
                }
                else if (dialogue[0][i] == 'ö')
                {
                    clamMan.GetComponent<Animator>().SetBool("ClamSchocked", false);
                }
            }
        }
    

    currentSentence = 0;
        letterCounter = 0;
        // The player speaks from target2 in white. The NPC speaks from target1 in that object's
        // NPCTextColor, which needs a BossInteractable on target1.
        if (player)
        {
            positionText(target2);
            talking = false;
            dText.color = Color.white;
        }
        else
        {
            positionText(target1);
            talking = false;
            dText.color = target1.GetComponent<BossInteractable>().NPCTextColor;
        }
        dialogueActive = true;

        dBox.SetActive(true);
      

    }

    void positionText(GameObject target)
    {
        // Puts the text at the screen position of the target's TextPoint child and keeps dText's
        // own depth.
        dText.transform.position = new Vector3(Camera.main.WorldToScreenPoint(target.GetComponentInChildren<TextPoint>().transform.position).x,Camera.main.WorldToScreenPoint(target.GetComponentInChildren<TextPoint>().transform.position).y, dText.transform.position.z);
    }
    /// <summary>
    /// Uses the same stripping as SetDialogues. skipSentence has already advanced currentSentence,
    /// and a player line starts with talking set.
    /// </summary>
    public void SetNextSentence(string dialogue)
    {
        dText.text = string.Empty;

        for (int i = 0; i < dialogue.Length; i++)
        {
            if (dialogue[i] != '*' && dialogue[i] != '+' && dialogue[i] != '=' && dialogue[i] != '[' && dialogue[i] != ']' && dialogue[i] != 'ä' && dialogue[i] != 'ö')
            {
                dText.text += dialogue[i];
            }
            else
            {
                if (dialogue[i] == '+')
                {
                    player = true;
                }
                else if (dialogue[i] == '=')
                {
                    player = false;
                }
                else if (dialogue[i] == 'ä')
                {
                    clamMan.GetComponent<Animator>().SetBool("ClamSchocked", true);
                }
                else if (dialogue[i] == 'ö')
                {
                    clamMan.GetComponent<Animator>().SetBool("ClamSchocked", false);
                }
            }
        }

        letterCounter = 0;
        dialogueActive = true;

        dBox.SetActive(true);
       
        if (player)
        {
            positionText(target2);
            talking = true;
            dText.color = Color.white;
        }
        else
        {
            positionText(target1);
            talking = false;
            dText.color = target1.GetComponent<BossInteractable>().NPCTextColor;
        }

    }

    /// <summary>
    /// Needs a prior SetDialogues call so that interactable is set. The interactable's buttons are
    /// deactivated, not destroyed.
    /// </summary>
    public void cancelDialogue()
    {
        dBox.SetActive(false);
        dialogueActive = false;
        talking = false;
        NPCTalking = false;
        interactable.removeButtons();

    }

    /// <summary>
    /// Returns true only when the last line is fully consumed. Example: with 3 lines fully typed,
    /// currentSentence 2 gives true and currentSentence 1 gives false.
    /// </summary>
    public bool IsSentenceDone()
    {
        //om det verkligen är dialogue delen
        if (textDialogue != null && textDialogue.Length > currentSentence)
        {
            if (letterCounter == textDialogue[currentSentence].Length)
            {

                if (textDialogue.Length - 1 > currentSentence)
                {
                    return false;
                }
                //nollställ counter först när dialogen är stängd,
                //så meningen inte skrivs ut igen
                if (!dialogueActive)
                {
                    letterCounter = 0;
                }

                return true;
            }
        }


        return false;
    }
}
