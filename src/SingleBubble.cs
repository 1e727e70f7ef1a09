using UnityEngine;

public class SingleBubble : MonoBehaviour
{
    private Vector3 _newPosition;
    private float startTime;
    // Start is called before the first frame update
    void Start()
    {
        startTime = Time.time+Random.Range(-50,50);
    }

    // Update is called once per frame
    void Update()
    {
        _newPosition = transform.position;
        _newPosition.x += Mathf.Sin(Time.time+startTime) * Time.deltaTime*0.5f;
        transform.position = _newPosition;
    }
}
