/*
 * Serializable pairing of two item names with the Outcome they produce.
 */
using UnityEngine;
using UnityEngine.Events;

[System.Serializable]
public struct Combination
{
    public string FirstItem;
    public string SecondItem;
    public Outcome Outcome;
}
