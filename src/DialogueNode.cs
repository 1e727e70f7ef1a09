using System.Collections.Generic;

using UnityEngine;

[System.Serializable]
public struct DialogueNode
{
    [SerializeField]
    public string id; //this is the identifier referenced by links - necessary for branching and creating loops in dialogue
    public string[] contents;//this is the actual text for the node
    public DialogueOption[] options;//the options available at the end of this text
    public List<InventoryOption> inventoryOptions;//the options available at the end of this text, that go with an inventory item
    public DialogueNode(string[] contents)
    {
        id = "NONE";
        this.contents = contents;
        options = new DialogueOption[0];
        nodeActions = new NodeAction[0];
        inventoryOptions = new List<InventoryOption>(0);
    }

    public string name
    {
        get
        {
            return id;
        }
    }

    public NodeAction[] nodeActions;
}
