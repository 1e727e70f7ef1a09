/*
 * Crossfades three AudioSources on the same object according to setting, a string whose first
 * three characters each turn one source on ('1') or off (any other character). Update moves each
 * volume toward 1 or 0 at volumeFadeSpeed per second, while instantCheck snaps volumes at once.
 * changeSetting, pauseAll and restartAndPlay update the string.
 */
using UnityEngine;

public class showdownScript : MonoBehaviour
{
    public AudioSource[] audSources;
    public string setting="000";
    public float volumeFadeSpeed = 0.1f;
    // Start is called before the first frame update
    void Start()
    {
        // Replaces any inspector-assigned array with the sources on this object; at least three
        // are needed.
        audSources = GetComponents<AudioSource>();
        instantCheck();
    }
    /// <summary>
    /// Indexes characters 0 to 2 directly, so setting must have at least three characters here.
    /// </summary>
    private void instantCheck(){
        if(setting[0]=='1'){
            audSources[0].volume = 1;
        }else{
            audSources[0].volume = 0;
        }
        if(setting[1]=='1'){
            audSources[1].volume = 1;
        }else{
            audSources[1].volume = 0;
        }
        if(setting[2]=='1'){
            audSources[2].volume = 1;
        }else{
            audSources[2].volume = 0;
        }
    }
    public void changeSetting(string set, bool instant = false){
        setting = set;
        if(instant){
            instantCheck();
        }
    }
    /// <summary>
    /// Silences by volume only; the sources are not paused.
    /// </summary>
    public void pauseAll(){
        setting = "000";
        instantCheck();
    }
    public void restartAndPlay(string set, bool instant = false){
        setting = set;
        for(int i=0;i<audSources.Length;i++){
            // Rewinds every source to the start, not just the ones being turned on.
            audSources[i].time = 0;
        }
        if(instant){
            instantCheck();
        }
    }
    // Update is called once per frame
    void Update()
    {
        if(setting.Length<3){
            Debug.Log("ShowdownScript: Setting string is too short (minimum: 3)");
        }else{
            // At the default 0.1 per second, a full fade from 0 to 1 takes ten seconds.
            if(setting[0]=='1'){
                if(audSources[0].volume<1){
                    audSources[0].volume+=volumeFadeSpeed*Time.deltaTime;
                }
            }else{
                if(audSources[0].volume>0){
                    audSources[0].volume-=volumeFadeSpeed*Time.deltaTime;
                }
            }
            if(setting[1]=='1'){
                if(audSources[1].volume<1){
                    audSources[1].volume+=volumeFadeSpeed*Time.deltaTime;
                }
            }else{
                if(audSources[1].volume>0){
                    audSources[1].volume-=volumeFadeSpeed*Time.deltaTime;
                }
            }
            if(setting[2]=='1'){
                if(audSources[2].volume<1){
                    audSources[2].volume+=volumeFadeSpeed*Time.deltaTime;
                }
            }else{
                if(audSources[2].volume>0){
                    audSources[2].volume-=volumeFadeSpeed*Time.deltaTime;
                }
            }
        }
    }
}
