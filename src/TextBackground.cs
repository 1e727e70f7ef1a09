/*
 * Each frame, sizes a background panel to the preferred size of the sibling DialogueText's current
 * text and moves the panel onto that text's position.
 */
using UnityEngine;
using UnityEngine.UI;

public class TextBackground : MonoBehaviour {

    Text textObj;
    RectTransform rect;
    public int xRef = 2000;
    public int yRef = 182;
    public float xClamp = 1.01f;

    // Use this for initialization
    void Start () {
        textObj = gameObject.transform.parent.Find("DialogueText").GetComponent<Text>();
        rect = GetComponent<RectTransform>();

    }
	
	// Update is called once per frame
	void Update () {
        TextGenerator textGen = new TextGenerator();
        TextGenerationSettings generationSettings = textObj.GetGenerationSettings(textObj.rectTransform.rect.size);
        float width = textGen.GetPreferredWidth(textObj.text, generationSettings);
        float height = textGen.GetPreferredHeight(textObj.text, generationSettings);
        rect.position = textObj.rectTransform.position;
        // Scale is preferred size over the reference size. For example, a width of 1000 over xRef
        // 2000 gives an x scale of 0.5, and any width above 2020 caps at xClamp 1.01, while height
        // is unclamped.
        rect.localScale = new Vector3(1 * Mathf.Clamp((width/xRef),0,xClamp), 1 * (height / yRef), 1);
    }
}
