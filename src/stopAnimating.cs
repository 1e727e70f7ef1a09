/*
 * Each frame copies TheatreClam's StopDancing flag into this object's Animator, using the clam
 * found once in Start.
 */
using UnityEngine;

public class stopAnimating : MonoBehaviour {

    private TheatreClam clammy;
    private Animator anim;
    void Start () {
        anim = GetComponent<Animator>();
        clammy = FindObjectOfType<TheatreClam>();
	}
	
	// Update is called once per frame
	void Update () {
        anim.SetBool("StopDancing", clammy.StopDancing);
	}
}
