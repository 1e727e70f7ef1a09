using UnityEngine;

public class CameraScript3 : MonoBehaviour
{
    bossesHallway player;
    public float min;
    public float max;
    // Start is called before the first frame update
    void Start()
    {
        player = FindObjectOfType<bossesHallway>();
    }

    // Update is called once per frame
    void Update()
    {
        if(player.transform.position.x > min)
        {
            if (player.transform.position.x < max)
            {
                transform.position = new Vector3(player.transform.position.x, transform.position.y, transform.position.z);
            }
        }
    }
}
