using UnityEngine;

public class getMedal : MonoBehaviour
{
    public string ID;
    // Start is called before the first frame update
    void Start()
    {
        if(FindObjectOfType<SteamScript>()!=null){
            FindObjectOfType<SteamScript>().UnlockSteamAchievement(ID);
        }
    }
}
