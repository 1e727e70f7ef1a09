/*
 * Serializable dialogue choice: text lines plus link and action strings.
 */
using UnityEngine;
using UnityEngine.Events;

[System.Serializable]
public struct DialogueOption
{
    public string[] text;
    public string link;
    public string action;
}
