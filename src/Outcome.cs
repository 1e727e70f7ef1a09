/*
 * Serializable result holding a new item object and an action string.
 */
using UnityEngine;
using UnityEngine.Events;

[System.Serializable]
public struct Outcome
{
    public GameObject newItem;
    public string action;
}
