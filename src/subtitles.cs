using UnityEngine;
using UnityEngine.UI;

public class subtitles : MonoBehaviour
{
    public GameObject anim;
    public Text textObject;
    public int currentSub;
    public string[] subs;
    // Start is called before the first frame update
    void Start()
    {
        
    }
    public void nextSub(){
        currentSub+=1;
    }
    // Update is called once per frame
    void Update()
    {
        textObject.text = string.Empty+subs[currentSub];
    }
}
