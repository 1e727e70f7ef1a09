/*
 * Keeps a single object tagged loadingIconAndMenu alive across scene loads, destroys every
 * Popup-tagged object whenever a scene loads, and shows the icon only until Time.time passes
 * timer.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class loadingIcon : MonoBehaviour
{
    public float timer;
    public GameObject icon;

    void Awake()
    {
        GameObject[] objs = GameObject.FindGameObjectsWithTag("loadingIconAndMenu");
        // The count includes this object when it carries the tag, so an extra copy destroys itself
        // before subscribing to scene loads.
        if (objs.Length > 1)
        {
            Destroy(this.gameObject);
            return;
        }

        DontDestroyOnLoad(this);
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        GameObject[] objs = GameObject.FindGameObjectsWithTag("Popup");
        for (int i = 0; i < objs.Length; i++)
        {
            Destroy(objs[i]);
        }
    }

    private void Update()
    {
        if (Time.time > timer)
        {
            icon.SetActive(false);
        }
        else
        {
            icon.SetActive(true);
        }
    }
}
