/*
 * Moves the object left each frame, up to 13 units per second, and destroys it once its x drops
 * below -30.
 */
using UnityEngine;

public class CarScript : MonoBehaviour
{
    // Update is called once per frame
    void Update()
    {
        transform.position = Vector3.MoveTowards(transform.position, new Vector3(transform.position.x - 1, transform.position.y, transform.position.z), 13 * Time.deltaTime);
        if(transform.position.x < -30)
        {
            Destroy(this.gameObject);
        }
    }
}
