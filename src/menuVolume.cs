/*
 * Loads the saved "volume" preference (default 1) into the slider at start. Each slider change
 * sets the global AudioListener volume, saves it and copies it into the cornerMenu slider.
 * mClicked and mOut toggle the animator's Out flag.
 */
using UnityEngine;
using UnityEngine.UI;

public class menuVolume : MonoBehaviour
{
    public Slider volSlider;
    private Animator anim;
    void Start()
    {
        anim = GetComponent<Animator>();
        volSlider.value = PlayerPrefs.GetFloat("volume",1);
    }
    public void SliderValueChange(){
        AudioListener.volume = volSlider.value;
        PlayerPrefs.SetFloat("volume",volSlider.value);
        FindObjectOfType<cornerMenu>().volSlider.value = volSlider.value;
    }
    public void mClicked(){
        anim.SetBool("Out",true);
    }
    public void mOut(){
        anim.SetBool("Out", false);
    }
}
