/*
 * Makes this object follow the player's x position within minLimit and maxLimit, keeping its own y
 * and z.
 */
using UnityEngine;

public class CameraScript1 : MonoBehaviour {


    public GameObject player;
    public float maxLimit;
    public float minLimit;
    void Update()
    {
        // At or beyond a limit the camera pins to that limit; with limits 0 and 10, a player at x
        // 12 puts the camera at x 10.
        if (player.transform.position.x > minLimit && player.transform.position.x < maxLimit)
        {
            this.transform.position = new Vector3(player.transform.position.x, this.transform.position.y, this.transform.position.z);
        }
        else
        {
            if (player.transform.position.x <= minLimit)
            {
                this.transform.position = new Vector3(minLimit, this.transform.position.y, this.transform.position.z);
            }
            else if (player.transform.position.x >= maxLimit)
            {
                this.transform.position = new Vector3(maxLimit, this.transform.position.y, this.transform.position.z);
            }
        }
    }
}
