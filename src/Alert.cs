/*
 * Keeps the attached Animator switched off from Awake until Play turns it on and starts playback.
 */
using UnityEngine;
using UnityEngine.UI;

public class Alert : MonoBehaviour
{
    public Text Text;
    private Animator anim;
    private void Awake()
    {
        anim = GetComponent<Animator>();
        anim.enabled = false;
    }
    public void Play () {
        anim.enabled = true;
        anim.Play(0);
    }
}
