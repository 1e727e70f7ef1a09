/*
 * Plays a sequence of text lines. It first fades a black sprite out, then shows each entry of text
 * in turn: fade in, wait for a left click, fade out, then swap to the next line. After the last
 * line it fades the black back in and loads nextScene through LevelManager. Update is driven by
 * two integers: start picks the phase and fadeState picks the step within the current line. A
 * mouse hint appears once a line has been fully visible for five seconds.
 */
using UnityEngine;
using UnityEngine.UI;

public class TextController : MonoBehaviour
{
    public string[] text;
    public Text textObject;
    /// <summary>
    /// Begins at 0, so the first line would wait for a click while unseen; the check at the end of
    /// the running phase forces a fade-in instead.
    /// </summary>
    private int fadeState; // -1 fading out 0 nothing 1 fading in
    public GameObject black;
    public GameObject mouse;
    private int currentText;

    private float mouseTimer;
    private int start; // 0 starting 1 doing it 2 ending
    public float fadeSpeed = 0.5f;
    public float blackFadeSpeed = 0.25f;
    public string nextScene;

    // Start is called before the first frame update
    void Start()
    {
        // The array needs at least one entry, since index 0 is read here.
        textObject.text = text[0];
    }

    // Update is called once per frame
    void Update()
    {
        if (start == 0)
        {
            if (black.GetComponent<SpriteRenderer>().color.a > 0)
            {
                // Alpha drops by blackFadeSpeed per second; at 0.25, a fully opaque black clears
                // in about four seconds.
                black.GetComponent<SpriteRenderer>().color = new Color(0, 0, 0, black.GetComponent<SpriteRenderer>().color.a - blackFadeSpeed * Time.deltaTime);
            }
            else
            {
                start = 1;
                mouseTimer = Time.time + 6f;
            }
        }
        else if (start == 1)
        {
            switch (fadeState)
            {

                case 1: // fades in until texts alpha is 1
                    if (textObject.color.a < 1)
                    {
                        // At fadeSpeed 0.5, a line goes from transparent to opaque in about two
                        // seconds.
                        textObject.color = new Color(1, 1, 1, textObject.color.a + fadeSpeed * Time.deltaTime);
                    }
                    else
                    {
                        mouseTimer = Time.time + 5f;
                        fadeState = 0;
                    }
                    break;
                case 0: //text is fully visible, waiting for user input
                        //mouse icon
                    if (mouseTimer < Time.time && !mouse.activeSelf)
                    {
                        mouse.SetActive(true);
                    }
                    if (Input.GetMouseButtonDown(0))
                    {
                        mouse.SetActive(false);
                        fadeState = -1;
                        currentText += 1;
                        // On the last line, start moves to 2 while fadeState is -1. The ending
                        // phase then does the fade, so the fade-out case never reads text past its
                        // end.
                        if (currentText >= text.Length)
                        {
                            start = 2;
                            mouse.SetActive(false);
                        }
                    }
                    break;
                case -1: //fades out the current text

                    mouse.SetActive(false);

                    if (textObject.color.a > 0)
                    {
                        textObject.color = new Color(1, 1, 1, textObject.color.a - fadeSpeed * Time.deltaTime);
                    }
                    else
                    {
                        // The next line is swapped in only once the old one is fully transparent,
                        // so the change is not seen.
                        textObject.text = text[currentText];
                        fadeState = 1;
                    }
                    break;
            }
            // This fires only while index 0 is still shown and invisible, which starts the very
            // first fade-in.
            if (textObject.color.a <= 0 && currentText == 0)//Fades text in on the first text
            {
                fadeState = 1;
            }
        }
        else if (black.GetComponent<SpriteRenderer>().color.a < 1)
        {
            // The ending phase darkens the black while fading the text out at the same rate as a
            // line fade.
            black.GetComponent<SpriteRenderer>().color = new Color(0, 0, 0, black.GetComponent<SpriteRenderer>().color.a + blackFadeSpeed * Time.deltaTime);
            textObject.color = new Color(1, 1, 1, textObject.color.a - fadeSpeed * Time.deltaTime);
        }
        else
        {
            // Runs once the black is opaque and needs a LevelManager in the loaded scene.
            FindObjectOfType<LevelManager>().LoadScene(nextScene);
        }
    }
}
