/*
 * Tests for the club's bar scene and for the gang cutscenes that chain through three bar scenes.
 * Bar builds the InsideClub stage with its patrons, bartender, drinks, shout box and music, wires
 * them into the BarClam and steps once. The tests then right-click NPCs, skip lines and check the
 * inventory, the PlayerPrefs keys, the music and which objects are active. The bar fields are
 * refilled by each Bar call and shared by the steps of one test. GangScene builds each chain scene
 * with the same seven dialogues, and Chain registers the scenes the chain loads so that those
 * loads can succeed.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The club's bar: the bar (BarClam + SayLine1), the gang cutscenes (BarClam1).
public class ClubPlacesTests2 : GameTest
{
    /// <summary>
    /// Wraps the lines into a tree with one node named "0"; the leading "=" or "+" is not part of
    /// what s.Line reports, as the tests' comparisons show.
    /// </summary>
    static Dialogue Talk(params string[] lines) => World.Tree(World.Node("0", lines));

    /// <summary>
    /// Reads the AudioSource beside the first MusicManager found, so a MusicManager must exist in
    /// the scene when this is read.
    /// </summary>
    static AudioSource Music => Object.FindObjectOfType<MusicManager>().GetComponent<AudioSource>();

    /// <summary>
    /// Places a Thing at x, sets its "animated" field to true and casts it to T; the cast holds
    /// only if the thing's component is a T.
    /// </summary>
    static T Npc<T>(Stage s, string name, float x, Dialogue tree, string tag = "NPC", string[] monologue = null) where T : Component =>
        (T)World.Set(s.Thing(name, x, tag, tree, monologue), ("animated", true));

    // ---------- Bar ----------

    const string TasteLine = "If you want a taste, you'll have to get it from someone else. ";
    /// <summary>
    /// Shown right after the black cut, when the card is hidden and the club music is back.
    /// </summary>
    const string HurryLine = "Alright, well hurry back! I'm getting to some really interesting bits.";

    /// <summary>
    /// The clam of the current Bar stage, whose fields are wired in Bar.
    /// </summary>
    BarClam clam;
    /// <summary>
    /// id1 and id2 are the two shouting patrons, with no tree and no tag, and patron is the one who
    /// ends up with the drink.
    /// </summary>
    BarInteractable patron, bartender, id1, id2;
    Dialogue patronD1, patronD2;
    /// <summary>
    /// counterDrink is the drink shown on the counter, destroyed once the drink is taken; several
    /// is the "Several hours later" card.
    /// </summary>
    GameObject drink, counterDrink, chatter, several, shoutBox;
    Text shoutText;
    /// <summary>
    /// m is the patron's music and cm is the club's; both clips are 60 seconds long.
    /// </summary>
    AudioClip m, cm;

    /// <summary>
    /// x is where the stage puts the clam; the default matches the clamX of an arrival from the
    /// entrance. The held items are added before the first step, so the clam's start-up sees them.
    /// </summary>
    Stage Bar(float x = -9.26f, params GameObject[] held)
    {
        var s = Stage.Build("InsideClub", typeof(BarClam), typeof(BarManager), typeof(BarInteractable), x, -4.44f);
        s.inv.Items.AddRange(held);
        // The shout box hangs under the canvas and stays hidden until a shout shows it.
        shoutBox = World.Obj("Shout Box", parent: s.canvas.gameObject);
        shoutText = World.Text("Shout Text", parent: shoutBox);
        shoutBox.SetActive(false);
        GameObject shouts = World.Obj("Shouts");
        shouts.AddComponent<AudioSource>();
        // SayLine1 gets the box, its text and a short talk clip through its dBox, dText and
        // talkNoise fields.
        World.Set(shouts.AddComponent<SayLine1>(), ("dBox", shoutBox), ("dText", shoutText), ("talkNoise", World.Clip("talk", 0.1f)));
        // Placed at x 2 and 4; the shout test checks each shout's text against the TextPoint child
        // of one of these two.
        id1 = Npc<BarInteractable>(s, "Blue Patron", 2, null, null);
        id2 = Npc<BarInteractable>(s, "Green Patron", 4, null, null);
        // Tagged "Listen" and given a collider, so a right-click on it starts the shouts.
        chatter = World.Obj("Chatter", 3, 0, "Listen");
        chatter.AddComponent<BoxCollider2D>();
        patron = Npc<BarInteractable>(s, "Orange Patron", -3, Talk("=Go away, I'm busy."));
        bartender = Npc<BarInteractable>(s, "Bartender", 5, Talk("=What'll it be?", "+Something strong.", "=" + TasteLine));
        // Once the drink is taken, right-clicking the patron says this monologue and the player
        // does not move.
        var nonono = (BarInteractable)s.Thing("Nonono", 0, null, monologue: new[] { "+He wants me to hurry back with the drink." });
        // Keeps a drink a test made before calling Bar, so the theory can hold that same object
        // and compare by identity.
        drink = drink ?? World.Item("Drink", "+A strong drink.");
        counterDrink = World.Obj("Drink on counter", 6);
        several = World.Obj("Several hours later");
        several.SetActive(false);
        // The "...screencutstoblack..." line is where the music stops and the card shows.
        patronD1 = Talk("+Hi there.", "=Oh, cool!", "=My uncle owns a big farm out west...", "=...screencutstoblack...", "=" + HurryLine);
        patronD2 = Talk("=Thanks for the drink!");
        m = World.Clip("patron", 60);
        cm = World.Clip("club", 60);
        // Each pair names a BarClam field and the value it gets.
        clam = World.Set((BarClam)s.clam, ("id1", id1.gameObject), ("id2", id2.gameObject), ("patron", patron.gameObject), ("nonono", nonono.gameObject),
            ("drink", drink), ("inGameDrink", counterDrink), ("patronD1", patronD1), ("patronD2", patronD2), ("several", several), ("m", m), ("cm", cm));
        // One step lets the clam's start-up run before the test acts.
        Host.Step();
        return s;
    }

    /// <summary>
    /// Fails the test if the line does not come up within 10 of the host's run units.
    /// </summary>
    void TalkTo(Stage s, Component npc, string line)
    {
        s.RightClick(npc.gameObject);
        Assert.True(Host.RunUntil(() => s.Line == line, 10));
    }

    [Fact]
    public void BarFromTheEntranceTheBartenderSendsYouToThePatronWhoGivesTheDrinkThenOnToTheTheatre()
    {
        // Registered with no setup, so the exit at the end can load it.
        Host.AddScene("Theatre", null);
        PlayerPrefs.SetFloat("clamX", -9.26f);
        var s = Bar();
        // From clamX -9.26 the clam walks in to x -7.25 within a second and ends with a negative x
        // scale.
        Host.Run(1);
        Assert.Equal(-7.25f, s.player.transform.position.x);
        Assert.True(s.player.transform.localScale.x < 0);

        // Three lines; the skip after TasteLine sets TalkedToBartender to "true" and gives the
        // patron patronD1.
        TalkTo(s, bartender, "What'll it be?");
        s.Skip();
        s.Skip();
        Assert.Equal(TasteLine, s.Line);
        s.Skip();
        Assert.Equal("true", PlayerPrefs.GetString("TalkedToBartender"));
        Assert.Same(patronD1, patron.d);

        // Two skips reach the uncle line, where the patron's clip m plays.
        TalkTo(s, patron, "Hi there.");
        s.Skip();
        s.Skip();
        Assert.Same(m, Music.clip);
        Assert.True(Music.isPlaying);
        // The black-cut line stops the music and shows the card; the next skip hides the card,
        // restarts cm and shows HurryLine.
        s.Skip();
        Assert.False(Music.isPlaying);
        Assert.True(several.activeSelf);
        s.Skip();
        Assert.False(several.activeSelf);
        Assert.Same(cm, Music.clip);
        Assert.True(Music.isPlaying);
        Assert.Equal(HurryLine, s.Line);
        // The last skip gives the drink: it is the only item, it is in the drawer, the alert names
        // it and the counter drink is destroyed.
        s.Skip();
        Assert.Equal(new[] { drink }, s.inv.Items);
        Assert.Equal("Drink", Assert.Single(GameObject.FindGameObjectsWithTag("ITEM IN DRAWER")).name);
        Assert.Equal("Drink added to inventory.", s.alert.Text.text);
        Assert.True(counterDrink == null);

        // The patron now only wants the drink brought back: the clam says so where he stands.
        float x = s.player.transform.position.x;
        TalkTo(s, patron, "He wants me to hurry back with the drink.");
        Assert.Equal(x, s.player.transform.position.x);
        s.Skip();

        // The exit sits at x 9; the load stores clamX -7.56, which the next test reads as an
        // arrival from the theatre.
        var theatre = s.Thing("Go to Theatre", 9, "EXAMINE", monologue: new[] { "+To the theatre." });
        s.RightClick(theatre.gameObject);
        Assert.True(Host.RunUntil(() => World.ActiveScene == "Theatre", 10));
        Assert.Equal(-7.56f, PlayerPrefs.GetFloat("clamX"));
    }

    [Fact]
    public void BarFromTheTheatreTheClamEntersOnTheRightAndGoToEntranceLeadsBack()
    {
        Host.AddScene("ClubEntrance", null);
        // With clamX -7.56 the start x given to Bar is overridden: the clam starts near x 9.75 and
        // walks left to 7.25 with a positive x scale.
        PlayerPrefs.SetFloat("clamX", -7.56f);
        var s = Bar(0);
        Assert.InRange(s.player.transform.position.x, 9.7f, 9.8f);
        Assert.Equal(-4.44f, s.player.transform.position.y);
        Host.Run(1);
        Assert.Equal(7.25f, s.player.transform.position.x);
        Assert.True(s.player.transform.localScale.x > 0);

        var entrance = s.Thing("Go to Entrance", -12, "EXAMINE", monologue: new[] { "+Back to the entrance." });
        s.RightClick(entrance.gameObject);
        Assert.True(Host.RunUntil(() => World.ActiveScene == "ClubEntrance", 10));
        // Leaving for the entrance also stores -7.56.
        Assert.Equal(-7.56f, PlayerPrefs.GetFloat("clamX"));
    }

    // What the bar looks like on arrival: the patron's talk and the drink on the counter follow the story so far.
    [Theory]
    [InlineData("true", false, 0, 1, true)]
    [InlineData("true", true, 0, 2, false)]
    [InlineData("true", false, 1, 2, false)]
    public void BarOnArrivalThePatronsTalkAndTheCounterDrinkFollowTheStory(string talkedToBartender, bool holdsDrink, int drinkPlaced, int patronTalk, bool drinkOnCounter)
    {
        // Rows: bartender done and no drink held gives patronD1 with the counter drink left;
        // holding the drink gives patronD2 with the counter drink gone; drinkPlaced 1 gives
        // patronD2 and leaves only the Sandbag held.
        PlayerPrefs.SetString("TalkedToBartender", talkedToBartender);
        PlayerPrefs.SetInt("drinkPlaced", drinkPlaced);
        // A new drink made before Bar, so Bar keeps this object and it can be placed first among
        // the held items.
        drink = World.Item("Drink", "+A strong drink.");
        var held = new List<GameObject> { World.Item("The Sledgehammer Moustache"), World.Item("Lighter Fluid"), World.Item("Sandbag") };
        if (holdsDrink)
            held.Insert(0, drink);
        var s = Bar(-9.26f, held.ToArray());
        // The patron's own tree from Bar, index 0 of the candidates checked below.
        Dialogue own = patron.d;
        // Two more steps for the clam's arrival logic to run.
        Host.Step(2);

        Assert.Same(new[] { own, patronD1, patronD2 }[patronTalk], patron.d);
        Assert.Equal(drinkOnCounter, counterDrink != null);
        // With drinkPlaced 1 only "Sandbag" is expected; otherwise the held items stay as they
        // were.
        string[] expected = drinkPlaced == 1 ? new[] { "Sandbag" } : held.Select(i => i.name).ToArray();
        Assert.Equal(expected, s.inv.Items.Select(i => i.name));
        // Compared sorted, since the drawer's order is not checked.
        Assert.Equal(expected.OrderBy(n => n), GameObject.FindGameObjectsWithTag("ITEM IN DRAWER").Select(i => i.name).OrderBy(n => n));
    }

    [Fact]
    public void BarTheBartendersDrinkIsGivenOnce()
    {
        var s = Bar();
        // Replaces the bartender's tree, so a talk ends straight on the giving line.
        bartender.d = Talk("=That's alright. Enjoy the drink, amigo.");
        TalkTo(s, bartender, "That's alright. Enjoy the drink, amigo.");
        s.Skip();
        Assert.Equal(new[] { drink }, s.inv.Items);
        Assert.Equal("Drink added to inventory.", s.alert.Text.text);
        Assert.Same(patronD2, patron.d);

        // Cleared so that a second alert would show up in the check below.
        s.alert.Text.text = "";
        TalkTo(s, bartender, "That's alright. Enjoy the drink, amigo.");
        s.Skip();
        Host.Step();
        // The second talk gives no second drink, adds no drawer copy and leaves the alert empty.
        Assert.Equal(new[] { drink }, s.inv.Items);
        Assert.Single(GameObject.FindGameObjectsWithTag("ITEM IN DRAWER"));
        Assert.Equal("", s.alert.Text.text);
    }

    [Fact]
    public void BarListeningToThePatronsGivesFourShoutsInTurnThenQuiet()
    {
        var s = Bar();
        // One second runs first, so the clam is in place before the click.
        Host.Run(1);
        s.RightClick(chatter);
        var heard = new List<(string line, float x)>();
        // Watches 25 seconds of game time one step at a time.
        for (float end = Time.time + 25; Time.time < end; Host.Step())
        {
            // A line is recorded only when it differs from the last one recorded, so a line held
            // over many frames counts once.
            if (shoutBox.activeSelf && (heard.Count == 0 || heard[heard.Count - 1].line != shoutText.text))
                heard.Add((shoutText.text, shoutText.transform.position.x));
        }
        Assert.False(shoutBox.activeSelf);

        // Shouts 1 and 3 come from shoutLines2 and shouts 2 and 4 from shoutLines, each with its
        // "=" stripped.
        string[] first = ((string[])World.Get(clam, "shoutLines2")).Select(l => l.TrimStart('=')).ToArray();
        string[] second = ((string[])World.Get(clam, "shoutLines")).Select(l => l.TrimStart('=')).ToArray();
        Assert.Equal(4, heard.Count);
        for (int i = 0; i < 4; i++)
        {
            Assert.Contains(heard[i].line, i % 2 == 0 ? first : second);
            // Even shouts belong to id1 and odd ones to id2; the text's x must equal the screen x
            // of that speaker's TextPoint.
            GameObject speaker = (i % 2 == 0 ? id1 : id2).gameObject;
            Assert.Equal(Camera.main.WorldToScreenPoint(speaker.GetComponentInChildren<TextPoint>().transform.position).x, heard[i].x);
        }
    }

    // ---------- Gang cutscenes ----------

    BarInteractable1 gang;
    /// <summary>
    /// Index 0 is the gang's own tree; indexes 1 to 6 become the clam's d1 to d6.
    /// </summary>
    readonly Dialogue[] gangTalks =
    {
        Talk("=Well, look who it is.", "+..."),
        Talk("=Eh, fine. Let's go."),
        Talk("+Is this a coincidence? It can't be..."),
        Talk("=Anyway, I can't stand these people. Come on, let's get to work."),
        Talk("+How did that guy at the waterfront know..."),
        Talk("+...they must have gone inside."),
        Talk("+...But how?"),
    };

    // The chain's scenes hold the clam on the left and the gang; the clam walks up to the gang by itself.
    Stage GangScene(string name)
    {
        // The clam starts at x -10 on the left, at y -4.44.
        var s = Stage.Build(name, typeof(BarClam1), typeof(BarManager1), typeof(BarInteractable1), -10, -4.44f);
        gang = Npc<BarInteractable1>(s, "Gang", 0, gangTalks[0]);
        // Target position set to x -3.
        gang.targetPosition = new Vector3(-3, 0, 0);
        World.Set(s.clam, ("gang", gang.gameObject), ("d1", gangTalks[1]), ("d2", gangTalks[2]), ("d3", gangTalks[3]),
            ("d4", gangTalks[4]), ("d5", gangTalks[5]), ("d6", gangTalks[6]));
        return s;
    }

    /// <summary>
    /// Waits up to the given seconds, 15 by default, then skips; a failure message names the
    /// awaited line.
    /// </summary>
    static void Says(Stage s, string line, float seconds = 15)
    {
        Assert.True(Host.RunUntil(() => s.Line == line, seconds), "waiting for: " + line);
        s.Skip();
    }

    // The scenes the chain loads.
    static void Chain()
    {
        // Registered with no setup, so every load in the chain can happen.
        foreach (string name in new[] { "InsideClub 2", "InsideClub 3", "Backroom", "Main Menu" })
            Host.AddScene(name, null);
    }

    // "InsideClub 1": the gang's greeting, their "let's go", they walk off, the clam wonders and follows to the right.
    void FirstScene()
    {
        var s = GangScene("InsideClub 1");
        Says(s, "Well, look who it is.");
        Says(s, "...");
        Says(s, "Eh, fine. Let's go.");
        // The gang starts walking within 1 unit of "let's go", and by the clam's next line has
        // passed x 12.5.
        Assert.True(Host.RunUntil(() => gang.anim.GetBool("Walking"), 1));
        Says(s, "Is this a coincidence? It can't be...");
        Assert.True(gang.transform.position.x > 12.5f);
        Assert.True(Host.RunUntil(() => World.ActiveScene == "InsideClub 2", 10));
    }

    [Fact]
    public void GangCutscenesChainThroughTheThreeBarScenesToTheBackroom()
    {
        Chain();
        // Set before the chain; it must still read "InsideClub" after the first scene, since the
        // chain does not save.
        PlayerPrefs.SetString("SavedScene", "InsideClub");
        FirstScene();
        Assert.Equal("InsideClub", PlayerPrefs.GetString("SavedScene"));

        var s = GangScene("InsideClub 2");
        Says(s, "Anyway, I can't stand these people. Come on, let's get to work.");
        // In the second scene the clam is at x -8 after the first line; in the third it is at x
        // -2.
        Assert.Equal(-8, s.player.transform.position.x);
        Says(s, "How did that guy at the waterfront know...");
        Assert.True(gang.transform.position.x > 12.5f);
        Assert.True(Host.RunUntil(() => World.ActiveScene == "InsideClub 3", 10));

        s = GangScene("InsideClub 3");
        Says(s, "...they must have gone inside.");
        Assert.Equal(-2, s.player.transform.position.x);
        // The last line must come within 3 units; one step later the Backroom is the active scene.
        Says(s, "...But how?", 3);
        Host.Step();
        Assert.Equal("Backroom", World.ActiveScene);
        // The final load saves clamX -2, the Backroom as the saved scene and "InsideClub 3" as the
        // previous one.
        Assert.Equal(-2, PlayerPrefs.GetFloat("clamX"));
        Assert.Equal("Backroom", PlayerPrefs.GetString("SavedScene"));
        Assert.Equal("InsideClub 3", PlayerPrefs.GetString("PrevScene"));
    }

    [Fact]
    public void GangCutscenesPlayAgainAfterLeavingMidway()
    {
        Chain();
        var s = GangScene("InsideClub 1");
        Says(s, "Well, look who it is.");
        Says(s, "...");
        Says(s, "Eh, fine. Let's go.");
        // Off to the menu while the gang walks away; the chain isn't saved, so it is played again from its start.
        s.level.LoadScene("Main Menu");
        Host.Step();

        FirstScene();
    }
}
