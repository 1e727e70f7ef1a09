using UnityEngine;
using System.Collections.Generic;
[CreateAssetMenu()]
/// <summary>
/// Scriptable object of a single dialogue tree
/// </summary>
public class Dialogue : ScriptableObject
{
    public string[] start; //name of the node to start on
    public List<DialogueNode> nodes;

    public DialogueNode GetNode(string id)
    {
        foreach (DialogueNode n in nodes)
        {
            if (n.id == id)
                return n;
        }
        return new DialogueNode();
    }


}
