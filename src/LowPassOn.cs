/*
 * At Start, applies a low-pass filter to every MusicManager object when on is set, or removes any
 * existing filter when it is not.
 */
using UnityEngine;

public class LowPassOn : MonoBehaviour
{
    public bool on;
    MusicManager[] m;
    /// <summary>
    /// Used as the filter's cutoffFrequency, in hertz.
    /// </summary>
    public int LowPassStrength = 5000;

    // Start is called before the first frame update
    void Start()
    {
        m = FindObjectsOfType<MusicManager>();
        if (on)
        {
            for(int i =0; i < m.Length; i++)
            {
                m[i].gameObject.AddComponent<AudioLowPassFilter>();
                m[i].GetComponent<AudioLowPassFilter>().cutoffFrequency = LowPassStrength;
            }
        }
        else
        {
            for (int i = 0; i < m.Length; i++)
            {
                if (m[i].gameObject.GetComponent<AudioLowPassFilter>() != null)
                {
                    Destroy(m[i].gameObject.GetComponent<AudioLowPassFilter>());
                }
            }
        }
    }

}
