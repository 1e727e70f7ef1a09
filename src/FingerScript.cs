/*
 * Every frame, hides this object's sprite while the Animator on guy has Thinking set, and shows it
 * otherwise.
 */
using UnityEngine;

public class FingerScript : MonoBehaviour
{
    public GameObject guy;

    // Update is called once per frame
    void Update()
    {
        if (guy.GetComponent<Animator>().GetBool("Thinking") == true)
        {
            GetComponent<SpriteRenderer>().enabled = false;
        }
        else
        {
            GetComponent<SpriteRenderer>().enabled = true;
        }
    }
}
