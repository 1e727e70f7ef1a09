using UnityEngine;

public class AcidBubbles : MonoBehaviour
{
    public GameObject acidBubble;
    public GameObject[] positions;
    private float timer;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        if (timer < Time.time)
        {
            Vector2 position = positions[Random.Range(0, 12)].transform.position;
            GameObject newBubble = Instantiate(acidBubble, transform.position, new Quaternion());
            newBubble.transform.SetParent(transform);
            newBubble.transform.position = position;
            timer = Random.Range(0.5f, 1f) + Time.time;
        }
    }
}
