/*
 * Serializable pair of an action string and a link string.
 */
using UnityEngine;
using UnityEngine.Events;

[System.Serializable]
public struct NodeAction
{
    public string action;
    public string link;
}
