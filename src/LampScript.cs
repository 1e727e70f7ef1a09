using UnityEngine;

public class LampScript : MonoBehaviour
{
    public Camera cam;
    // Update is called once per frame
    void Update()
    {
        transform.position = new Vector3(-(cam.transform.position.x * 0.8f) + 6, transform.position.y, transform.position.z);
    }
}
