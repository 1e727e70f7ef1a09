/*
 * Fakes depth each frame: z follows y plus 5, and the scale shrinks as the object moves up, so y =
 * 1 gives z = 6 and scale 1.0. A direction of 1 or more mirrors the object horizontally.
 */
using UnityEngine;

public class LayerScript : MonoBehaviour
{
    public int direction;

    // Update is called once per frame
    void Update()
    {
        transform.position = new Vector3(transform.position.x, transform.position.y, transform.position.y + 5);
        transform.localScale = new Vector3(-transform.position.z/12+1.5f, -transform.position.z / 12 + 1.5f, transform.localScale.z);
        if (direction >= 1)
        {
            transform.localScale = new Vector3(-transform.localScale.x, transform.localScale.y, transform.localScale.z);
        }
        else
        {
            transform.localScale = new Vector3(transform.localScale.x, transform.localScale.y, transform.localScale.z);
        }
    }
}
