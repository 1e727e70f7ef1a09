/*
 * Serializable item entry with two names, an action and a link.
 */
using UnityEngine;
using UnityEngine.Events;

[System.Serializable]
public struct InventoryOption
{
    public string itemName;
    public string inGameName;
    public string action;
    public string link;
}
