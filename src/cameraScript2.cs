using UnityEngine;

public class cameraScript2 : MonoBehaviour {

    private outsideCubiclesScript player;

    // Use this for initialization
    void Start()
    {
        player = FindObjectOfType<outsideCubiclesScript>();
    }

    // Update is called once per frame
    void Update()
    {
        if (player.transform.position.x > 0f && player.transform.position.x < 11.95f)
        {
            this.transform.position = new Vector3(player.transform.position.x, this.transform.position.y, this.transform.position.z);
        }
    }
}
