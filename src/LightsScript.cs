using UnityEngine;

public class LightsScript : MonoBehaviour
{



    float interval;
    float blinkInterval;

    // Update is called once per frame
    void Update()
    {
        
    }
}
