/*
 * Runs the player clam's side of the café conversation. Each frame it turns Emotion into the
 * Animator's three expression bools, copies the manager's talking flag into Talking and checks for
 * a click. On its first Update it makes Pete the NPC target and itself the player target of Pete's
 * CafeInteractable, then starts that dialogue at 0, so Pete must be set and must carry that
 * component. A left click while the dialogue is active and no object is tagged Button skips a
 * sentence, and it cancels the interaction once the manager reports the sentence done.
 */
using UnityEngine;

public class CafeClam : MonoBehaviour
{
    private Animator anim;
    [HideInInspector]
    public CafeInteractable interactable;
    private CafeManager dMan;
    private bool startDialogue;
    public GameObject Pete;
    public string Emotion = "Normal";

    void Awake()
    {
        anim = GetComponent<Animator>();
        dMan = FindObjectOfType<CafeManager>();
    }

    // Update is called once per frame
    void Update()
    {
        if (Emotion == "Normal")
        {
            anim.SetBool("ClamAngry", false);
            anim.SetBool("ClamSad", false);
            anim.SetBool("ClamSchocked", false);
        }
        else if (Emotion == "Angry")
        {
            anim.SetBool("ClamAngry", true);
            anim.SetBool("ClamSad", false);
            anim.SetBool("ClamSchocked", false);
        }
        else if (Emotion == "Sad")
        {
            anim.SetBool("ClamAngry", false);
            anim.SetBool("ClamSad", true);
            anim.SetBool("ClamSchocked", false);
        }
        else if (Emotion == "Schocked")
        {
            anim.SetBool("ClamAngry", false);
            anim.SetBool("ClamSad", false);
            anim.SetBool("ClamSchocked", true);
        }

        anim.SetBool("Talking", dMan.talking);
        setDestination();

        // startDialogue makes this wiring run only once for each component instance.
        if (!startDialogue)
        {
            interactable = Pete.GetComponent<CafeInteractable>();
            interactable.target1 = Pete;
            interactable.target2 = this.gameObject;
            interactable.dialogueChoices = true;
            interactable.done = false;
            interactable.StartDialogue(0);
            startDialogue = true;
        }
    }

    private void cancelInteraction()
    {
        if (interactable != null)
        {
            interactable.cancelDia();
            interactable = null;
        }
    }

    void setDestination()
    {
        //Click to skip
        if (Input.GetMouseButtonDown(0))
        {
            if (dMan.dialogueActive && GameObject.FindGameObjectsWithTag("Button").Length == 0)
            {
                dMan.skipSentence();

                if(dMan.IsSentenceDone() && GameObject.FindGameObjectsWithTag("Button").Length == 0)
                    cancelInteraction();

            }
        }

    }
}
