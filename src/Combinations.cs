/*
 * Stores a list of id-tagged combination entries in an asset made from the editor menu, and finds
 * an entry by a linear search of that list.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public struct CombinationNode
{
    public string id;
    public Combination Combination;

    public CombinationNode(string[] contents)
    {
        id = "NONE";
        Combination = new Combination();
    }

    public string name => id;
}

[CreateAssetMenu]
public class Combinations : ScriptableObject
{
    public string[] start;
    public List<CombinationNode> nodes;
    
    public CombinationNode GetNode(string id)
    {
        foreach (var node in nodes)
        {
            if (node.id == id)
                return node;
        }

        // If no node matches, or the list is empty, the result is a default node whose id is null.
        return new CombinationNode();
    }
}
