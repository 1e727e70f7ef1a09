/*
 * Drives the template room through the Stage test helper to check the dialogue box, the dialogue
 * tree, walking and looking. Each test first calls Room, which builds the room and fills the
 * shared fields s, man and clamAnim, then steps the Host once before acting. Lines enter through
 * SetDialogues or a right click. The tests advance them with s.Skip, read the shown line from
 * s.Line, and check the choice buttons through Labels and their Image alpha.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// In the template room (DefaultClam + DefaultManager + DefaultInteractable): the dialogue box, the dialogue
// tree, walking and looking.
public class CoreTestsDialogue : GameTest
{
    /// <summary>
    /// Shared by each test and set only by Room, so a test reads them only after calling it.
    /// </summary>
    Stage s;
    DefaultManager man;
    Animator clamAnim;

    void Room()
    {
        s = Stage.Build("Template Room", typeof(DefaultClam), typeof(DefaultManager), typeof(DefaultInteractable));
        man = (DefaultManager)s.man;
        clamAnim = s.player.GetComponent<Animator>();
    }

    /// <summary>
    /// Adds an NPC-tagged thing at x with the given dialogue tree; the cast relies on Room having
    /// built the room with DefaultInteractable.
    /// </summary>
    DefaultInteractable Npc(string name, float x, Dialogue tree) => (DefaultInteractable)s.Thing(name, x, "NPC", tree);

    /// <summary>
    /// Labels of the buttons World.Shown yields from the choice panel, in that order, so assertions
    /// check option order too.
    /// </summary>
    string[] Labels() => World.Shown(s.content).Select(World.Label).ToArray();

    /// <summary>
    /// Screen position of the speaker's child TextPoint with z dropped; tests compare it with the
    /// text's position to check that the box sits over whoever speaks.
    /// </summary>
    static Vector2 ScreenAt(GameObject speaker)
    {
        Vector3 p = Camera.main.WorldToScreenPoint(speaker.GetComponentInChildren<TextPoint>().transform.position);
        return new Vector2(p.x, p.y);
    }

    static Vector2 Flat(Transform t) => new Vector2(t.position.x, t.position.y);

    [Fact]
    public void ALineShowsStrippedAtItsSpeakerInItsColourWhileTheTypewriterTalksAndSetsMoods()
    {
        Room();
        DefaultInteractable crab = Npc("Crab", 4, World.Tree(World.Node("0", new[] { "=Hi." }, World.Option("Ask", "1"), World.Option("Bye", "2"))));
        crab.textColor = new Color(1, 0, 0, 1);
        AudioSource voice = man.GetComponent<AudioSource>();
        Host.Step();
        // Lines starting with '=' are expected at the NPC and lines starting with '+' at the
        // player; bracketed marks and '*' are stripped, so '=Hey [1you]*! [5Ok.' shows as 'Hey
        // you! Ok.'.
        man.SetDialogues(new[] { "=Hey [1you]*! [5Ok.", "+[3What]?" }, crab.gameObject, s.player, crab);
        Assert.Equal("Hey you! Ok.", s.Line);
        Assert.Equal(ScreenAt(crab.gameObject), Flat(s.text.transform));
        Assert.Equal(new Color(1, 0, 0, 1), s.text.color);
        // While the first line types, the mood is expected to reach Angry and then return to
        // Normal, each within a second.
        Assert.True(Host.RunUntil(() => man.NPCTalking, 1));
        Assert.True(Host.RunUntil(() => man.Emotion == "Angry", 1));
        Assert.True(Host.RunUntil(() => man.Emotion == "Normal", 1));
        Host.Run(1);
        Assert.False(man.NPCTalking);
        Assert.Equal(3, Host.OneShots(voice));
        // The second line is the player's, so it sits at the player in white rather than in the
        // crab's red.
        s.Skip();
        Assert.Equal("What?", s.Line);
        Assert.Equal(ScreenAt(s.player), Flat(s.text.transform));
        Assert.Equal(Color.white, s.text.color);
        Assert.True(Host.RunUntil(() => clamAnim.GetBool("ClamSchocked"), 1));
        Assert.True(clamAnim.GetBool("Talking"));
        // After the last queued line the box empties and the crab's root node options appear, Ask
        // then Bye.
        s.Skip();
        Assert.Null(s.Line);
        Assert.False(clamAnim.GetBool("Talking"));
        Assert.Equal(new[] { "Ask", "Bye" }, Labels());
    }

    [Fact]
    public void ATreeOffersItsOptionsFollowsLinksGreysRemovedOnesInTheirNodeAndOffersHeldItems()
    {
        Room();
        // Ask carries 'remove', so once chosen it is greyed in node 0; node 2's rac action later
        // jumps to node 5.
        DialogueNode hi = World.Node("0", new[] { "=Hi." }, World.Option("Ask", "1", "remove"), World.Option("Bye", "2"));
        hi.inventoryOptions.Add(new InventoryOption { itemName = "Key", inGameName = "Show the key", link = "3" });
        DialogueNode bye = World.Node("2", new[] { "=Bye." });
        bye.nodeActions = new[] { new NodeAction { action = "rac", link = "5" } };
        DefaultInteractable crab = Npc("Crab", 3, World.Tree(hi, World.Node("1", new[] { "=About that." }, World.Option("Link", "0")), bye,
            World.Node("3", new[] { "=Nice key." }, World.Option("Ask", "1"), World.Option("Bye", "2")), World.Node("5", new[] { "=See you." })));
        Host.Step();
        s.RightClick(crab.gameObject);
        Assert.True(Host.RunUntil(() => s.Line == "Hi.", 3));
        s.Skip();
        Assert.Equal(new[] { "Ask", "Bye" }, Labels());
        Assert.All(World.Shown(s.content), b => Assert.Equal(0.9f, b.GetComponent<Image>().color.a));
        // Fresh options show at alpha 0.9, and a skip does nothing while they are up.
        s.Skip(); // ignored while the choices show
        Assert.Equal(new[] { "Ask", "Bye" }, Labels());
        // Choosing hides the buttons and shows node 1's line at once.
        World.Choose(s.content, "Ask");
        Assert.Equal("About that.", s.Line);
        Assert.Empty(World.Shown(s.content));
        // The key is added while node 1 is still talking, so node 0's item option appears when the
        // tree returns there.
        s.inv.Items.Add(World.Item("Key"));
        // Node 1's only option is Link, so ending its line jumps straight back to node 0 with no
        // buttons.
        s.Skip();
        Assert.Equal("Hi.", s.Line);
        s.Skip();
        // Held-item options come before the node's own, and the chosen Ask now shows at 0.7 alpha.
        Assert.Equal(new[] { "Show the key", "Ask", "Bye" }, Labels());
        Assert.Equal(new[] { 0.9f, 0.7f, 0.9f }, World.Shown(s.content).Select(b => b.GetComponent<Image>().color.a));
        World.Choose(s.content, "Show the key");
        Assert.Equal("Nice key.", s.Line);
        s.Skip();
        // Node 3 has its own Ask, which shows at the full 0.9, so greying holds only in the node
        // where the option was chosen.
        Assert.Equal(new[] { 0.9f, 0.9f }, World.Shown(s.content).Select(b => b.GetComponent<Image>().color.a));
        World.Choose(s.content, "Bye");
        Assert.Equal("Bye.", s.Line);
        // Node 2 has no options; its rac action sends the tree to node 5 once 'Bye.' ends.
        s.Skip();
        Assert.Equal("See you.", s.Line);
        // Node 5 has neither options nor actions, so skipping ends the conversation with no
        // buttons.
        s.Skip();
        Assert.Null(s.Line);
        Assert.Empty(World.Shown(s.content));
    }

    // A node's one choice takes a free button, not the slot of the held item's choice before it.
    [Fact]
    public void ANodesOneChoiceShowsBesideAHeldItemsChoiceAndEachLeadsToItsOwnNode()
    {
        Room();
        DialogueNode hi = World.Node("0", new[] { "=Hi." }, World.Option("Ask about the dog", "1"));
        hi.inventoryOptions.Add(new InventoryOption { itemName = "Case File", inGameName = "Show the case file", link = "2" });
        DefaultInteractable crab = Npc("Crab", 3, World.Tree(hi, World.Node("1", new[] { "=A good dog." }, World.Option("Link", "0")),
            World.Node("2", new[] { "=A thick file." })));
        Host.Step();
        s.inv.Items.Add(World.Item("Case File"));
        s.RightClick(crab.gameObject);
        Assert.True(Host.RunUntil(() => s.Line == "Hi.", 3));
        s.Skip();
        // The item option is listed first and the node's single option second, each on its own
        // button.
        Assert.Equal(new[] { "Show the case file", "Ask about the dog" }, Labels());
        World.Choose(s.content, "Ask about the dog");
        Assert.Equal("A good dog.", s.Line);
        // The first skip ends node 1, and its Link returns to node 0; the second ends 'Hi.' and
        // brings the buttons back.
        s.Skip();
        s.Skip();
        Assert.Equal(new[] { "Show the case file", "Ask about the dog" }, Labels());
        World.Choose(s.content, "Show the case file");
        Assert.Equal("A thick file.", s.Line);
    }

    // A lone Link shows its node's line, and that node's rac runs only when its line ends.
    [Fact]
    public void ALinkedNodesLineShowsBeforeItsAutomaticJump()
    {
        Room();
        DialogueNode linked = World.Node("1", new[] { "=About that." });
        linked.nodeActions = new[] { new NodeAction { action = "rac", link = "2" } };
        DefaultInteractable crab = Npc("Crab", 3, World.Tree(World.Node("0", new[] { "=Hi." }, World.Option("Link", "1")), linked,
            World.Node("2", new[] { "=See you." })));
        Host.Step();
        s.RightClick(crab.gameObject);
        Assert.True(Host.RunUntil(() => s.Line == "Hi.", 3));
        // Node 0's only option is Link, so the skip goes to node 1's line rather than showing
        // buttons.
        s.Skip();
        Assert.Equal("About that.", s.Line);
        // The rac jump to node 2 happens only here, after 'About that.' has been skipped.
        s.Skip();
        Assert.Equal("See you.", s.Line);
    }

    [Fact]
    public void ALeftClickBelowTheDrawerWalksAlongXWithinTheBounds()
    {
        Room();
        Host.Step();
        // Skip with a coordinate clicks at that point; the player walks toward x 3 and stays at
        // the floor height of -2.
        s.Skip(3);
        Assert.True(clamAnim.GetBool("Walking"));
        Host.Run(1);
        Assert.Equal(3f, s.player.transform.position.x, 3);
        Assert.Equal(-2f, s.player.transform.position.y);
        Assert.False(clamAnim.GetBool("Walking"));
        // x -8 lies past the left bound, so the walk stops at -5.59.
        s.Skip(-8);
        Host.Run(3);
        Assert.Equal(-5.59f, s.player.transform.position.x, 3);
        // A click at y 2 is expected to leave the player where it stands.
        s.Skip(3, 2);
        Host.Run(1);
        Assert.Equal(-5.59f, s.player.transform.position.x, 3);
    }

    [Fact]
    public void ARightClickOnAThingWalksThereAndSaysItsMonologueLineByLine()
    {
        Room();
        // An EXAMINE thing speaks its monologue through the player, so both lines are '+' lines.
        var painting = (DefaultInteractable)s.Thing("Painting", 4, "EXAMINE", monologue: new[] { "+[2Sad art.]", "+Very sad." });
        Host.Step();
        s.RightClick(painting.gameObject);
        Assert.True(clamAnim.GetBool("Walking"));
        Assert.Null(s.Line);
        Assert.True(Host.RunUntil(() => s.Line == "Sad art.", 3));
        Assert.Equal(4f, s.player.transform.position.x);
        Assert.Equal(ScreenAt(s.player), Flat(s.text.transform));
        // The player's own animator takes the mood and Talking, since the player is the speaker.
        Assert.True(Host.RunUntil(() => clamAnim.GetBool("ClamSad") && clamAnim.GetBool("Talking"), 1));
        s.Skip();
        Assert.Equal("Very sad.", s.Line);
        s.Skip();
        Assert.Null(s.Line);
        Assert.Equal(4f, s.player.transform.position.x);
    }

    [Fact]
    public void ARightClickOnAnNpcWalksThereAndStartsItsTreeWhileItsAnimatorFollows()
    {
        Room();
        DefaultInteractable crab = Npc("Crab", 3, World.Tree(World.Node("0", new[] { "=[1Go away!]" })));
        crab.animated = true;
        Animator crabAnim = crab.GetComponent<Animator>();
        Host.Step();
        s.RightClick(crab.gameObject);
        Assert.True(Host.RunUntil(() => s.Line == "Go away!", 3));
        Assert.Equal(ScreenAt(crab.gameObject), Flat(s.text.transform));
        // With animated set, the crab's animator takes the mood and Talking while the clam's
        // Talking stays off.
        Assert.True(Host.RunUntil(() => crabAnim.GetBool("Angry") && crabAnim.GetBool("Talking"), 1));
        Assert.False(clamAnim.GetBool("Talking"));
        s.Skip();
        Assert.Null(s.Line);
        // One more frame is needed before the crab's Talking flag clears after the line ends.
        Host.Step();
        Assert.False(crabAnim.GetBool("Talking"));
    }
}
