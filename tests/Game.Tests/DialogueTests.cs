using System.Linq;
using UnityEngine;
using Xunit;

public class DialogueTests : GameTest
{
    [Fact]
    public void PickingUpAnItemPutsItInTheInventoryAndTheDrawerOnce()
    {
        var s = Stage.Build("Apartment Template", typeof(DefaultClam), typeof(DefaultManager), typeof(DefaultInteractable));
        GameObject key = World.Item("Key", "A key.");
        var thing = (DefaultInteractable)s.Thing("Key on floor", 3, "ITEM", monologue: new[] { "+A key!" });
        thing.thisItemPrefab = key;
        Host.Step();
        s.RightClick(thing.gameObject);
        Assert.True(Host.RunUntil(() => s.Line == "A key!", 5));
        s.Skip();
        Host.Step(2);
        Assert.Equal(new[] { key }, s.inv.Items);
        GameObject[] inDrawer = GameObject.FindGameObjectsWithTag("ITEM IN DRAWER");
        Assert.Equal("Key", Assert.Single(inDrawer).name);
        Assert.True(thing == null);
    }
}
