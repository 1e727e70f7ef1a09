/*
 * Fits one camera's viewport to a 16:9 area with bars, on start and after every level load, and
 * keeps itself across scene changes so it runs again.
 */
using UnityEngine;

public class CameraAspect : MonoBehaviour
{

    // Use this for initialization
    void Start()
    {
        setCamera();
        DontDestroyOnLoad(this.gameObject);
    }
    void OnLevelWasLoaded()
    {
        setCamera();
    }
    void setCamera()
    {
        Camera camera = Camera.main;
        // Prefers the last camera found with depth -1, falling back to Camera.main.
        Camera[] cameras = FindObjectsOfType<Camera>();
        for (int i= 0; i<cameras.Length; i++)
        {
            if (cameras[i].depth == -1)
            {
                camera = cameras[i];
            }
        }
        Canvas[] cs = FindObjectsOfType<Canvas>();
        const float targetaspect = 16f / 9f;
        float windowaspect = (float)Screen.width / (float)Screen.height;
        // A 1920x1200 window gives 1.6 / 1.778 ≈ 0.9, so the viewport height becomes 0.9 starting
        // 0.05 up, with bars top and bottom; wider windows take the else branch.
        float scaleheight = windowaspect / targetaspect;
        print(scaleheight);
        if (scaleheight < 1.0f)
        {
            Rect rect = camera.rect;
            rect.width = 1.0f;
            rect.height = scaleheight;
            rect.x = 0;
            rect.y = (1.0f - scaleheight) / 2.0f;
            camera.rect = rect;
        }
        else // add pillarbox
        {

            float scalewidth = 1.0f / scaleheight;
            Rect rect = camera.rect;
            rect.width = scalewidth;
            rect.height = 1.0f;
            rect.x = (1.0f - scalewidth) / 2.0f;
            rect.y = 0;
            camera.rect = rect;
        }

    }
}
