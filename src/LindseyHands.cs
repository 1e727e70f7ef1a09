/*
 * Pulses the Animator's "Wave" bool, which Wave sets and the next Update clears.
 */
using UnityEngine;

public class LindseyHands : MonoBehaviour
{
    private Animator anim;
    // Start is called before the first frame update
    void Start()
    {
        // Wave and Update need an Animator on this GameObject, otherwise anim stays null and they
        // throw.
        anim = GetComponent<Animator>();
    }

    public void Wave()
    {
        anim.SetBool("Wave", true);
    }

    // Update is called once per frame
    void Update()
    {
        if (anim.GetBool("Wave") == true)
        {
            anim.SetBool("Wave", false);
        }
    }
}
