/*
 * Wanders the camera between random points within plus or minus range on x and y at z -12, or
 * holds it at x 0, y 0, z -12 while disabled.
 */
using UnityEngine;

public class CameraShake : MonoBehaviour
{
    private Vector3 Destination = new Vector3(0f, 0f, -10f);
    public float step = 0.5f;
    public float range = 0.5f;
    public bool enable = true;

    void Update()
    {
        if (enable)
        {
            if (transform.position == Destination)
            {
                Destination = new Vector3(Random.Range(-range, range), Random.Range(-range, range), -12f);
            }
            else
            {
                // MoveTowards stops exactly on Destination, so the equality check above fires and
                // the next point is picked.
                transform.position = Vector3.MoveTowards(transform.position,
                                                         Destination,
                                                         step * Time.deltaTime);
            } 
        }
        else
        {
            transform.position = new Vector3(0f, 0f, -12f);
        }
        
    }
}
