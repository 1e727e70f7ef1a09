using UnityEngine;

public class CameraScript : MonoBehaviour {
    private PlayerScript player;
    private Vector3 cameraPosition;
	// Use this for initialization
	void Start () {
		player = FindObjectOfType<PlayerScript>();
	}
	
	// Update is called once per frame
	void Update () {
        cameraPosition = new Vector3(0,0,-10);
        cameraPosition.x = player.transform.position.x;
        transform.position = cameraPosition;
	}
}
