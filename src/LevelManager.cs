/*
 * Loads scenes by name and records the scene being left as "PrevScene". For scenes outside the
 * exclusion list, it also saves the inventory, stores the name as "SavedScene" and sets any
 * loadingIcon timer three seconds ahead. RequestQuit closes the application.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class LevelManager : MonoBehaviour
{

    public void LoadScene(string name)
    {
        PlayerPrefs.SetString("PrevScene", SceneManager.GetActiveScene().name);
        if (name != "Main Menu" && name != "Intro" && name != "Intro2" && name != "DemoOutro" && name != "Office" && name != "Outside Building" && name != "Cutscene1" && name != "Cutscene3" &&
            name != "BreakInCutscene2" && name != "BreakInCutscene3" && name != "saveInfo" && name != "Credits" && name != "InsideClub 1" && name != "InsideClub 2" && name != "InsideClub 3" && name != "logo")
        {
            if(FindObjectOfType<Inventory>() != null)
            {
                FindObjectOfType<Inventory>().saveItems();
            }

            PlayerPrefs.SetString("SavedScene", name);
            if(FindObjectOfType<loadingIcon>() != null)
            FindObjectOfType<loadingIcon>().timer = Time.time + 3f;

        }

        SceneManager.LoadScene(name);
    }

    public void RequestQuit()
    {
        Application.Quit();
    }

}
