/*
 * Right-clicking an NPC-tagged collider makes the camera shrink its orthographic size toward
 * minSize and slide horizontally toward the midpoint between that NPC and clam. The zoom only
 * starts after clam has stood still, and a left click or clam moving afterwards ends it, after
 * which the size eases back to 5.
 */
using UnityEngine;

public class ZoomIn : MonoBehaviour {

	public float speed = 0.05f;
	public float minSize = 4.5f;
	public bool zoom;
	private Vector3 npcPos = new Vector3 (0, 0, 0);
	public bool moving;
	public GameObject clam;
	private Vector3 curPos;
	private Vector3 lastPos;
	private int countdown;
	private Vector3 midPoint;
	private Camera cam;

	// Use this for initialization
	void Start () {
		cam = GetComponent<Camera>();
	}
	
	// Update is called once per frame
	void Update () {
		// Halfway point between the clicked NPC and clam, with z fixed at -10.
		midPoint = new Vector3 (((npcPos.x - clam.transform.position.x) / 2) + clam.transform.position.x, ((npcPos.y - clam.transform.position.y) / 2) + clam.transform.position.y, -10);

		if (zoom && !moving) {
			// Each frame closes a tenth of the remaining gap; from 5 toward 4.5 the size goes
			// 4.95, then 4.905, and so on.
			if (cam.orthographicSize > minSize)
				cam.orthographicSize -= (cam.orthographicSize - minSize) / 10;
			else 
				cam.orthographicSize = minSize;
			cam.transform.position = Vector3.MoveTowards (cam.transform.position, new Vector3 (midPoint.x, cam.transform.position.y, midPoint.z), speed);
		} else 
		if (cam.orthographicSize < 5) {
			// When the step back toward 5 would be smaller than 0.01, the size snaps to 5.
			if ((5 - cam.orthographicSize) / 10 < 0.01)
				cam.orthographicSize = 5;
			else
				cam.orthographicSize += (5 - cam.orthographicSize) / 10;
		}

		// After a click, clam's position is sampled only once the 3-frame countdown runs out; a
		// still clam clears moving so the zoom can begin, and a clam that moves once moving is
		// clear ends the zoom.
		if (countdown <= 0) {
			curPos = clam.transform.position;
			if (curPos != lastPos) {
				if(!moving)
					zoom = false;
			} else 
				moving = false;
			lastPos = curPos;
		} else 
			countdown--;



		if (Input.GetMouseButtonDown (1)) {
			RaycastHit2D h = Physics2D.Raycast(Camera.main.ScreenToWorldPoint(Input.mousePosition),Vector2.zero);
			if (h.collider != null && h.collider.gameObject.tag == "NPC") {
				zoom = true;
				moving = true;
				countdown = 3;
				npcPos = h.collider.gameObject.transform.position;
			}
		}

		if (Input.GetMouseButtonDown (0) && moving) {
			zoom = false;
			moving = false;
			countdown = 0;
		}
	}
}
