/*
 * Shakes the main camera each frame by moving it to a random point within plus or minus magnitude
 * of a rest position on x and y, counts timeLeft down by frame time, and then returns the camera
 * to rest. The rest position is read only when no shake is running, so a replacing call restarts
 * the time and strength but still returns to where the first shake began.
 */
using UnityEngine;

public class CameraShakeTimer : MonoBehaviour
{
    private Transform cam;
    private Vector3 restPosition;
    private float timeLeft;
    private float magnitude;
    private bool shaking;

    // replace: a shake still running gives way to this one
    public void startShake(float seconds, float mag, bool replace)
    {
        if (shaking && !replace)
        {
            return;
        }
        if (!shaking)
        {
            cam = Camera.main.transform;
            restPosition = cam.position;
        }
        timeLeft = seconds;
        magnitude = mag;
        shaking = true;
    }

    void Update()
    {
        if (shaking)
        {
            if (timeLeft > 0)
            {
                cam.position = new Vector3(restPosition.x + Random.Range(-magnitude, magnitude),
                                           restPosition.y + Random.Range(-magnitude, magnitude),
                                           restPosition.z);
                timeLeft -= Time.deltaTime;
            }
            else
            {
                cam.position = restPosition;
                shaking = false;
            }
        }
    }
}
