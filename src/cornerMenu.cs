/*
 * Runs the corner pause menu, whose children show only outside the listed menu and cutscene
 * scenes, where Escape toggles it. Opening it shows the volume slider, sets the animator's
 * "active" and turns off the BoxCollider2D on objects tagged "EXAMINE" and "NPC" so clicks don't
 * reach the scene; closing reverses this. Volume is kept in PlayerPrefs under "volume", and going
 * back to the main menu needs confirmation through a popup.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class cornerMenu : MonoBehaviour
{
    Animator anim;
    public Slider volSlider;
    public GameObject[] children;
    GameObject[] examineObjects, npcObjects;
    public GameObject popup;

    private void Start()
    {
        anim = GetComponent<Animator>();
        // With no saved value the slider starts at full volume, 1.
        volSlider.value = PlayerPrefs.GetFloat("volume", 1);
    }

    void Update()
    {
        string sceneName = SceneManager.GetActiveScene().name;
        if (sceneName != "Main Menu" && sceneName != "Intro" && sceneName != "Intro2" && sceneName != "Office" && sceneName != "Outside Building" && sceneName != "Cutscene1" && sceneName != "Cutscene2" &&
            sceneName != "Cutscene3" && sceneName != "BreakInCutscene1" && sceneName != "BreakInCutscene2" && sceneName != "BreakInCutscene3" && sceneName != "saveInfo" && sceneName != "logo")
        {
            
            // This runs every frame, so the children stay active in these scenes.
            disableChildren(true);
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                // The animator's "active" bool is the menu's open state, so Escape opens a closed
                // menu and closes an open one.
                if(!anim.GetBool("active"))
                {
                    mOver();
                }
                else
                {
                    mExit();
                }
            }
        }
        else
        {
            disableChildren(false);
        }
    }

    public void disableChildren(bool setting)
    {
        for (int i = 0; i < children.Length; i++)
        {
            children[i].SetActive(setting);
        }
    }

    public void sliderChange()
    {
        AudioListener.volume = volSlider.value;
        // Only this method writes the volume to PlayerPrefs in this class.
        PlayerPrefs.SetFloat("volume", volSlider.value);
    }

    public void disableCollider(GameObject[] g, bool setting)
    {
        for(int i = 0; i < g.Length; i++)
        {
            if(g[i].GetComponent<BoxCollider2D>() != null)
            {
                g[i].GetComponent<BoxCollider2D>().enabled = setting;
            }
        }
    }

    public void mOver()
    {
        volSlider.gameObject.SetActive(true);
        anim.SetBool("active", true);
        // Tagged objects are looked up again on each open and close, because they differ from
        // scene to scene.
        examineObjects = GameObject.FindGameObjectsWithTag("EXAMINE");
        npcObjects = GameObject.FindGameObjectsWithTag("NPC");
        disableCollider(examineObjects, false);
        disableCollider(npcObjects, false);

    }

    public void mExit()
    {
        volSlider.gameObject.SetActive(false);
        anim.SetBool("active", false);
        examineObjects = GameObject.FindGameObjectsWithTag("EXAMINE");
        npcObjects = GameObject.FindGameObjectsWithTag("NPC");
        disableCollider(examineObjects, true);
        disableCollider(npcObjects, true);
    }

    public void goToMenu()
    {
        if (popup.activeSelf)
        {
            popup.SetActive(false);
        }
        else
        {
            popup.SetActive(true);
        }
    }

    public void YES()
    {
        // The menu is closed first so the animator and scene colliders are back in their normal
        // state before the load.
        mExit();
        popup.SetActive(false);
        FindObjectOfType<LevelManager>().LoadScene("Main Menu");
    }
    public void volumeLow()
    {
        // Sets the slider and listener directly without writing the PlayerPrefs value.
        volSlider.value = 0;
        AudioListener.volume = volSlider.value;
    }
    public void volumeMax()
    {
        volSlider.value = 1;
        AudioListener.volume = volSlider.value;
    }

    public void NO()
    {
        popup.SetActive(false);
    }

    public void quitGame()
    {
        FindObjectOfType<LevelManager>().RequestQuit();
    }
}
