/*
 * Spawns bubble copies of prefab at random x along the bottom edge, at a rate that rises with
 * speed, and moves every spawned bubble upward each frame until it passes the top and is
 * destroyed.
 */
using System.Collections.Generic;
using UnityEngine;

public class Bubble : MonoBehaviour
{
    public GameObject prefab;
    private List<GameObject> bubbles = new List<GameObject>();

    public float speed = 10;
    // Start is called before the first frame update
    void Start()
    {
        
    }
    /// <summary>
    /// Starts above any spawn threshold, so the first bubble appears on the first frame.
    /// </summary>
    private float timer = 5;
    // Update is called once per frame
    void Update()
    {
        timer+=Time.deltaTime;
        // Spawn interval in seconds: with speed 10 it is 0.5 - (10/15)*0.45 = 0.2.
        if(timer>0.5f-(speed/15f)*0.45f){
            var randomX = Random.Range(-8.88f, 8.88f);
            var item = Instantiate(prefab, transform.position, new Quaternion());
            item.transform.position = new Vector3(randomX, -5.5f, 0);
            float randomScale = Random.Range(0.2f,0.7f);
            item.transform.localScale = new Vector2(randomScale,randomScale);
            bubbles.Add(item);

            timer = 0;
        }
        if(bubbles.Count>0){
            for(int i=0;i<bubbles.Count;i++){
                bubbles[i].transform.position = new Vector2(bubbles[i].transform.position.x,bubbles[i].transform.position.y+(speed*Time.deltaTime));
                if(bubbles[i].transform.position.y>5.3f){
                    Destroy(bubbles[i]);
                    bubbles.Remove(bubbles[i]);
                    // Step back because Remove shifted the next bubble into index i.
                    i--;
                }
            }
        }
    }
}
