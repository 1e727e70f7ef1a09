/*
 * Keeps the main camera's x on the target each frame, leaving its y and z unchanged.
 */
using UnityEngine;

public class FollowCamera: MonoBehaviour {
    public GameObject target;
    private Vector3 offset;
    public Vector3 camPos;
    public Vector3 thisPos;
    public float damping = 1;
    float rot = 5;

    void Start () {
        offset = target.transform.position - transform.position;
    }

    void Update () {
        camPos = Camera.main.transform.position;
        thisPos = target.transform.position;
        // Mathf.Lerp clamps t to 0..1, so the default damping of 1 puts the camera exactly on the
        // target's x.
        Camera.main.transform.position = new Vector3(Mathf.Lerp(camPos.x, thisPos.x, damping), camPos.y, camPos.z);
    }
}
