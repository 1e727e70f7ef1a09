// Stand-in for Steam achievements (not Steam itself): Steam can't be had here. It keeps the ids unlocked in this run
// and logs each once.
using System.Collections.Generic;
using UnityEngine;

public class SteamScript : MonoBehaviour
{
    public static readonly List<string> Unlocked = new List<string>();

    public void UnlockSteamAchievement(string id)
    {
        if (Unlocked.Contains(id))
            return;
        Unlocked.Add(id);
        print("Achievement unlocked: " + id);
    }
}
