using UnityEngine;
using UnityEngine.UI;

public class copyAlpha : MonoBehaviour
{
    public Text txt;
    private Image img;
    // Start is called before the first frame update
    void Start()
    {
        img = GetComponent<Image>();
    }

    // Update is called once per frame
    void Update()
    {
        img.color = new Color(img.color.r,img.color.g,img.color.b,txt.color.a*0.6f);
    }
}
