/*
 * Holds the button slots that ClubEntranceInteractable fills, shows and hides.
 */
using System.Collections.Generic;
using UnityEngine;

public class ScrollObjectScript : MonoBehaviour
{
    public List<GameObject> Buttons;
}
