/*
 * Enables the attached AudioSource and starts playback once, when the scene starts.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class AudioPlay : MonoBehaviour
{
    void Start()
    {
        AudioSource a = GetComponent<AudioSource>();
        a.enabled = true;
        a.Play();
    }
}
