/*
 * Plays the three places from the alley to the club on the stubbed engine, the way a player would.
 * Each place helper builds a Stage from a clam, a manager and an interactable type, then adds the
 * talking things. It wires the clam's fields by name through World.Set and steps the host once.
 * The tests then right-click, walk with s.Skip(x), skip lines with s.Skip() and pick options, and
 * check the shown line, animator flags, music and saved prefs. A test that expects a scene load
 * first registers that scene with Host.AddScene, since the stub's LoadScene only logs for an
 * unknown name.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The places from the alley to the club: Box Alley, Outside the club, Club entrance.
public class ClubPlacesTests : GameTest
{
    /// <summary>
    /// One node keyed "0" holds the given lines. A leading + marks the player's line and = the
    /// other speaker's, and s.Line reads them without the mark, so "=Sigh." is asserted as "Sigh.".
    /// </summary>
    static Dialogue Talk(params string[] lines) => World.Tree(World.Node("0", lines));

    /// <summary>
    /// The MusicManager's AudioSource that the places switch clips on; it is looked up on each read
    /// rather than kept.
    /// </summary>
    static AudioSource Music => Object.FindObjectOfType<MusicManager>().GetComponent<AudioSource>();

    // An NPC of the place whose animator follows the talk.
    static T Npc<T>(Stage s, string name, float x, Dialogue tree, string tag = "NPC", string[] monologue = null) where T : Component =>
        (T)World.Set(s.Thing(name, x, tag, tree, monologue), ("animated", true));

    /// <summary>
    /// Screen x of the speaker's TextPoint child; the tests expect the text box to sit at exactly
    /// this x while that speaker talks.
    /// </summary>
    static float ScreenX(GameObject speaker) => Camera.main.WorldToScreenPoint(speaker.GetComponentInChildren<TextPoint>().transform.position).x;

    /// <summary>
    /// A bare object whose SpriteRenderer starts shown or hidden; the tests read that enabled flag
    /// to see what a cutscene turned on or off.
    /// </summary>
    static GameObject Sprite(string name, bool shown)
    {
        GameObject go = World.Obj(name);
        go.AddComponent<SpriteRenderer>().enabled = shown;
        return go;
    }

    // ---------- Box Alley ----------

    BoxAlleyClam alley;
    /// <summary>
    /// Filled by BoxAlley so the tests can click Lindsey and read back what the cutscenes changed.
    /// </summary>
    BoxAlleyInteractable lindsey, gangsters;
    GameObject black, hand;
    Dialogue lindsey2;
    AudioClip alleyMusic, gangMusic;

    /// <summary>
    /// The gangsters start hidden, and Gangster Start, placed at x 4, holds the gangsters' opening
    /// talk. Over holds the clam's closing monologue. World.Set gives the clam its fields by name,
    /// and the final Host.Step lets the place's scripts run a frame before the test acts.
    /// </summary>
    Stage BoxAlley(Dialogue lindseyTalk, Dialogue gangStart = null, Dialogue gangTalk = null)
    {
        var s = Stage.Build("Box Alley", typeof(BoxAlleyClam), typeof(BoxAlleyManager), typeof(BoxAlleyInteractable), 8);
        lindsey = Npc<BoxAlleyInteractable>(s, "Lindsey", 11, lindseyTalk);
        lindsey.textColor = new Color(1, 0.4f, 0.6f, 1);
        gangsters = Npc<BoxAlleyInteractable>(s, "Gangsters", -2, gangTalk);
        gangsters.gameObject.AddComponent<SpriteRenderer>().enabled = false;
        gangsters.targetPosition = new Vector3(1, -2, 0);
        var vinnie = (BoxAlleyInteractable)s.Thing("Vinnie", -1, null);
        vinnie.pitch = 0.6f;
        var start = (BoxAlleyInteractable)s.Thing("Gangster Start", 4, null, gangStart);
        start.textColor = new Color(0.2f, 0.8f, 0.2f, 1);
        var over = (BoxAlleyInteractable)s.Thing("Over", 0, null, monologue: new[] { "+…Chowderboy?" });
        black = Sprite("Black", false);
        hand = Sprite("Vinnie's Hand", false);
        lindsey2 = Talk("=Oh, it's you again.");
        alleyMusic = World.Clip("alley", 60);
        gangMusic = World.Clip("gangsters", 60);
        alley = World.Set((BoxAlleyClam)s.clam, ("Lindsey", lindsey.gameObject), ("black", black), ("m", alleyMusic), ("gm", gangMusic),
            ("gangsters", gangsters.gameObject), ("overDialogue", over.gameObject), ("gangsterStartDialogue", start.gameObject),
            ("Vinnie", vinnie.gameObject), ("VinniesHand", hand), ("lindsey2", lindsey2));
        Host.Step();
        return s;
    }

    [Fact]
    public void BoxAlleyLindseyThenTheGangstersLeadToTheSecondAct()
    {
        Host.AddScene("Act 2 Opening Screen", null);
        var s = BoxAlley(Talk("=Hi there, detective!", "=Sigh."),
            Talk("=Well, well. This is a bit of a surprise, isn't it?"),
            Talk("=Maybe even planned?", "=See you around, chowderboy."));

        // The box types Lindsey's line over her, in her colour, while her mouth moves.
        s.RightClick(lindsey.gameObject);
        Assert.True(Host.RunUntil(() => s.Line == "Hi there, detective!", 5));
        Assert.Equal(lindsey.textColor, s.text.color);
        Assert.Equal(ScreenX(lindsey.gameObject), s.text.transform.position.x);
        // Five frames into the typing her mouth moves; after Host.Run(2) the line is done and
        // Talking is off again.
        Host.Step(5);
        Assert.True(lindsey.anim.GetBool("Talking"));
        Host.Run(2);
        Assert.False(lindsey.anim.GetBool("Talking"));
        s.Skip();
        Assert.Equal("Sigh.", s.Line);
        // Skipping her last line ends the talk and plays cutscene 1: the gangsters and Vinnie's
        // hand appear, and her next talk becomes lindsey2.
        s.Skip();
        Assert.Null(s.Line);
        Assert.True(gangsters.GetComponent<SpriteRenderer>().enabled);
        Assert.True(hand.GetComponent<SpriteRenderer>().enabled);
        Assert.Same(lindsey2, lindsey.d);
        Assert.Equal(1, alley.cutsceneID);

        // Walking back down the alley brings the gangsters' talk, with their music.
        s.Skip(3);
        Assert.True(Host.RunUntil(() => s.Line == "Well, well. This is a bit of a surprise, isn't it?", 5));
        // Gangster Start at x 4 holds this talk and the walk target 3 lies past it, yet the line
        // is placed over Vinnie at x -1.
        Assert.Equal(ScreenX(alley.Vinnie), s.text.transform.position.x);
        Assert.Same(gangMusic, Music.clip);
        Assert.True(Music.isPlaying);
        s.Skip();
        Assert.True(Host.RunUntil(() => s.Line == "Maybe even planned?", 5));
        s.Skip();
        // The music stops as soon as "Maybe even planned?" is skipped, one line before the talk
        // ends.
        Assert.False(Music.isPlaying);
        Assert.Equal("See you around, chowderboy.", s.Line);
        s.Skip();

        // They walk off; the clam can't walk meanwhile, then says his last line.
        float x = s.player.transform.position.x;
        // Asks to walk to x -5 while the gangsters leave; after Host.Run(1) the clam has not
        // moved, and the hand is hidden again.
        s.Skip(-5);
        Host.Run(1);
        Assert.Equal(x, s.player.transform.position.x);
        Assert.True(gangsters.anim.GetBool("Walking"));
        Assert.False(hand.GetComponent<SpriteRenderer>().enabled);
        // Nothing is clicked here: the closing monologue starts by itself.
        Assert.True(Host.RunUntil(() => s.Line == "…Chowderboy?", 30));
        s.Skip();
        // The stub loads scenes at the end of a frame, so one Step is needed after the last skip
        // before the scene name changes.
        Host.Step();
        Assert.Equal("Act 2 Opening Screen", World.ActiveScene);
        Assert.Equal("Act 2 Opening Screen", PlayerPrefs.GetString("SavedScene"));
    }

    [Fact]
    public void BoxAlleyLindseysLinesMoveHerDownAndUpThenTheScreenGoesBlackAndSilent()
    {
        var s = BoxAlley(Talk("=HAVE A WONDERFUL DAY!", "+Take care, Lindsey. I hope you get better soon.", "=You too!", "+You'll be alright.",
            "=EVERYTHING IS FINE! LET'S DROP THIS!", "=They should!", "=..."));
        // The music is started by hand so the test can see the closing line stop it.
        Music.clip = alleyMusic;
        Music.Play();
        s.RightClick(lindsey.gameObject);
        Assert.True(Host.RunUntil(() => s.Line == "HAVE A WONDERFUL DAY!", 5));
        // Five skips walk the second to sixth lines. Down must read true on "Take care", false on
        // "You too!", and so on, ending true on "They should!".
        foreach (bool down in new[] { true, false, true, false, true })
        {
            s.Skip();
            Assert.Equal(down, lindsey.anim.GetBool("Down"));
        }
        Assert.True(Music.isPlaying);
        Assert.Equal("They should!", s.Line);
        // The music plays through "They should!"; skipping that line silences it and shows the
        // black sprite.
        s.Skip();
        Assert.False(Music.isPlaying);
        Assert.True(black.GetComponent<SpriteRenderer>().enabled);
    }

    // ---------- Outside the club ----------

    clubInteractable bouncer, goInside;
    AudioClip streetMusic, bouncerMusic;
    GameObject[] cars;

    /// <summary>
    /// Uses typographic apostrophes, and s.Line is compared to it exactly.
    /// </summary>
    const string ListLine = "Anyway, can’t let you in unless you’re on the list.";

    // The bouncer's talks: the first, the one after the list (1000), the one after the name (999) with the bribes.
    static Dialogue BouncerTalk()
    {
        // Each inventory option links to its own answer node, 50 or 51. Only options whose item is
        // held are offered, as the container test shows with a lone choice.
        DialogueNode bribe = World.Node("999", new[] { "=Got anything for me?" });
        bribe.inventoryOptions.Add(new InventoryOption { itemName = "Sandbag", inGameName = "Give the sandbag", link = "50" });
        bribe.inventoryOptions.Add(new InventoryOption { itemName = "Tiny Rock Cloth Container", inGameName = "Give the container", link = "51" });
        // Node 69 is what he says once a bribe has been taken; the container test ends on it.
        return World.Tree(World.Node("0", new[] { "+Evening.", "=Yeah.", "+The secret of the bouncer. The blank expression of his face.", "=" + ListLine }),
            World.Node("1000", new[] { "+I'm on the list.", "=So tell me, what IS your name?" }),
            bribe,
            World.Node("50", new[] { "=... Alright, hurry on in." }),
            World.Node("51", new[] { "=..... Alright, hurry on in." }),
            World.Node("69", new[] { "=Go on in." }));
    }

    // The older copies of clubClam (no scene uses them) are built into the same place; clubInteractable and clubManager
    // still look up a clubClam, kept switched off on the player.
    System.Type clubClamType = typeof(clubClam);

    /// <summary>
    /// clubClamType is clubClam again in every test, since xUnit makes a fresh instance per test.
    /// Only the Theory and the recover test change it before calling.
    /// </summary>
    Stage OutsideClub(params string[] held)
    {
        var s = Stage.Build("Outside Club", clubClamType, typeof(clubManager), typeof(clubInteractable), -6);
        if (clubClamType != typeof(clubClam))
            s.player.AddComponent<clubClam>().enabled = false;
        // Each held item gets an examine line of its own name; for example, "Sandbag" gives
        // "+Sandbag.".
        foreach (string item in held)
            s.inv.Items.Add(World.Item(item, "+" + item + "."));
        var start = (clubInteractable)s.Thing("Start", -3, null, monologue: new[] { "+It should be just up ahead..." });
        bouncer = Npc<clubInteractable>(s, "Bouncer", 12, BouncerTalk());
        var walkPast = (clubInteractable)s.Thing("Walk Past", 15, null, monologue: new[] { "=Hey! Where do you think you're going?", "+Just looking." });
        goInside = (clubInteractable)s.Thing("Go Inside", 18, "EXAMINE", monologue: new[] { "+Here goes." });
        // Go Inside stays inactive until a bribe is given; the sandbag test asserts it active
        // after.
        goInside.gameObject.SetActive(false);
        // The three cars are registered with the host as assets; the tests find the spawned ones
        // by name plus "(Clone)".
        cars = new[] { "Red Car", "Blue Car", "Taxi" }.Select(n => Host.Asset(Sprite(n, true))).ToArray();
        streetMusic = World.Clip("street", 60);
        bouncerMusic = World.Clip("bouncer", 60);
        World.Set(s.clam, ("m", streetMusic), ("dm", bouncerMusic), ("startDialogue", start.gameObject), ("walkPast", walkPast.gameObject),
            ("car1", cars[0]), ("car2", cars[1]), ("car3", cars[2]), ("Bouncer", bouncer.gameObject),
            ("TextPoint", bouncer.GetComponentInChildren<TextPoint>().gameObject), ("WalkInside", goInside.gameObject));
        Host.Step();
        return s;
    }

    // Right-clicks the bouncer and waits for his first line.
    void AskBouncer(Stage s, string line)
    {
        s.RightClick(bouncer.gameObject);
        Assert.True(Host.RunUntil(() => s.Line == line, 10));
    }

    [Fact]
    public void OutsideClubTheSandbagBribesTheBouncerAndGoInsideLeadsToTheEntrance()
    {
        Host.AddScene("ClubEntrance", null);
        var s = OutsideClub("Sandbag");
        Assert.Same(streetMusic, Music.clip);
        Assert.True(Music.isPlaying);
        Assert.True(Host.RunUntil(() => s.Line == "It should be just up ahead...", 5));
        s.Skip();

        AskBouncer(s, "Evening.");
        // Skips to "Yeah." and then to "The secret of the bouncer…". The bouncer's clip plays
        // during that line only, and the street music is back on the list line.
        s.Skip();
        s.Skip();
        Assert.Same(bouncerMusic, Music.clip);
        Assert.True(Music.isPlaying);
        s.Skip();
        Assert.Same(streetMusic, Music.clip);
        Assert.Equal(ListLine, s.Line);
        s.Skip();
        // Each new right-click moves his talk on: node 1000 after the first talk, then 999 with
        // the bribes after the name.
        AskBouncer(s, "I'm on the list.");
        s.Skip();
        Assert.Equal("So tell me, what IS your name?", s.Line);
        s.Skip();
        AskBouncer(s, "Got anything for me?");
        s.Skip();
        // Choosing the sandbag follows link 50.
        World.Choose(s.content, "Give the sandbag");
        Assert.Equal("... Alright, hurry on in.", s.Line);
        // Ending the bribe line spends the item, empties the drawer, names the bouncer in the
        // alert, enables its animator and activates Go Inside.
        s.Skip();
        Assert.Empty(s.inv.Items);
        Assert.Empty(GameObject.FindGameObjectsWithTag("ITEM IN DRAWER"));
        Assert.Equal("You bribe Ted with a Sandbag.", s.alert.Text.text);
        Assert.True(s.alert.GetComponent<Animator>().enabled);
        Assert.True(goInside.gameObject.activeSelf);

        // Cars pass, from the right edge.
        Assert.True(Host.RunUntil(() => Object.FindObjectsOfType<SpriteRenderer>().Any(r => cars.Any(c => r.name == c.name + "(Clone)") && r.transform.position.x == 17), 15));

        s.RightClick(goInside.gameObject);
        Assert.True(Host.RunUntil(() => World.ActiveScene == "ClubEntrance", 10));
    }

    [Fact]
    public void OutsideClubWalkingPastTheBouncerIsStoppedUntilTheContainerBribe()
    {
        var s = OutsideClub("Tiny Rock Cloth Container");
        Assert.True(Host.RunUntil(() => s.Line == "It should be just up ahead...", 5));
        s.Skip();

        // Walking to x 20 runs into Walk Past at 15, so the bouncer stops the clam short of 16.7.
        s.Skip(20);
        Assert.True(Host.RunUntil(() => s.Line == "Hey! Where do you think you're going?", 10));
        Assert.True(s.player.transform.position.x < 16.7f);
        // His line stands over his text point, moved to 14.25 where the camera still shows it.
        Assert.Equal(Camera.main.WorldToScreenPoint(new Vector3(14.25f, 0, 0)).x, s.text.transform.position.x);
        s.Skip();
        // After Walk Past, his first talk starts by itself, and four skips carry it past the list
        // line.
        Assert.True(Host.RunUntil(() => s.Line == "Evening.", 5));
        for (int i = 0; i < 4; i++)
            s.Skip();

        AskBouncer(s, "I'm on the list.");
        s.Skip();
        s.Skip();
        AskBouncer(s, "Got anything for me?");
        s.Skip();
        // Only the container is held, so only its option is shown and not the sandbag's.
        Assert.Equal(new[] { "Give the container" }, World.Shown(s.content).Select(World.Label));
        World.Choose(s.content, "Give the container");
        Assert.Equal("..... Alright, hurry on in.", s.Line);
        s.Skip();
        Assert.Empty(s.inv.Items);
        Assert.Equal("You bribe Ted with a Tiny Rock Cloth Container.", s.alert.Text.text);

        // Now the walk right goes through: the clam ends at exactly 16.8 with no line, and the
        // bouncer's next talk is node 69.
        s.Skip(20);
        Host.Run(3);
        Assert.Equal(16.8f, s.player.transform.position.x);
        Assert.Null(s.Line);
        AskBouncer(s, "Go on in.");
    }

    [Theory]
    [InlineData(typeof(clubClam1))]
    [InlineData(typeof(clubClamRecover))]
    public void OutsideClubOlderCopiesWalkAndTalkOnceTheOpeningLineIsPast(System.Type clam)
    {
        // Builds the place with an older clam copy. The walk to x 4 and the bouncer's talk are
        // expected to work once the opening line is skipped.
        clubClamType = clam;
        var s = OutsideClub();
        Assert.True(Host.RunUntil(() => s.Line == "It should be just up ahead...", 5));
        s.Skip();
        s.Skip(4);
        Assert.True(Host.RunUntil(() => s.player.transform.position.x == 4, 5));
        AskBouncer(s, "Evening.");
    }

    [Fact]
    public void OutsideClubRecoverCopySendsEveryKindOfCar()
    {
        clubClamType = typeof(clubClamRecover);
        OutsideClub();
        // The recover copy sends cars over time; each of the three must appear as a clone within
        // the limit of 200, with the car's name as the failure message.
        foreach (GameObject car in cars)
            Assert.True(Host.RunUntil(() => Object.FindObjectsOfType<SpriteRenderer>().Any(r => r.name == car.name + "(Clone)"), 200), car.name);
    }

    // A talk that the player opens: the bouncer's later line sounds at his own pitch.
    [Fact]
    public void OutsideClubTheBouncersLineAfterThePlayersOpeningSoundsAtHisPitch()
    {
        var s = OutsideClub();
        Assert.True(Host.RunUntil(() => s.Line == "It should be just up ahead...", 5));
        s.Skip();
        bouncer.pitch = 0.6f;
        var man = (clubManager)s.man;
        // Starts a talk by hand with the bouncer as speaker. skipSentence moves from the player's
        // "Evening." to his line. After Host.Run(1) the manager's source must play near his 0.6
        // pitch, checked within 0.57 to 0.63.
        man.SetDialogues(new[] { "+Evening.", "=Name, please." }, bouncer.gameObject, s.player, bouncer);
        man.skipSentence();
        Host.Run(1);
        Assert.InRange(man.GetComponent<AudioSource>().pitch, 0.57f, 0.63f);
    }

    // ---------- Club entrance ----------

    static Stage ClubEntrance(params string[] held)
    {
        // Unlike the other two places, each test adds its own things and must Host.Step after
        // adding them.
        var s = Stage.Build("ClubEntrance", typeof(ClubEntranceClam), typeof(ClubEntranceManager), typeof(ClubEntranceInteractable));
        foreach (string item in held)
            s.inv.Items.Add(World.Item(item, "+My " + item + "."));
        return s;
    }

    [Fact]
    public void ClubEntranceWalkLookAndTalkThenGoToBarSetsClamXAndLoadsTheBar()
    {
        Host.AddScene("InsideClub", null);
        var s = ClubEntrance();
        var poster = s.Thing("Poster", 3, "EXAMINE", monologue: new[] { "+A poster of the band." });
        var doorman = Npc<ClubEntranceInteractable>(s, "Doorman", -4, World.Tree(
            World.Node("0", new[] { "=Welcome to the club." }, World.Option("Who plays tonight?", "1"), World.Option("Bye.", "2")),
            World.Node("1", new[] { "=The Lobsters." }),
            World.Node("2", new[] { "=See ya." })));
        var bar = s.Thing("Go to bar", 7, "EXAMINE", monologue: new[] { "+To the bar." });
        Host.Step();

        // Walks to x -2: Walking is on a few frames in and off once the clam has arrived at
        // exactly -2.
        s.Skip(-2);
        Host.Step(3);
        Assert.True(s.player.GetComponent<Animator>().GetBool("Walking"));
        Host.Run(1);
        Assert.Equal(-2, s.player.transform.position.x);
        Assert.False(s.player.GetComponent<Animator>().GetBool("Walking"));

        s.RightClick(poster.gameObject);
        Assert.True(Host.RunUntil(() => s.Line == "A poster of the band.", 5));
        // An examined thing's line keeps the default white, unlike an NPC's colour.
        Assert.Equal(Color.white, s.text.color);
        s.Skip();
        Assert.Null(s.Line);

        s.RightClick(doorman.gameObject);
        Assert.True(Host.RunUntil(() => s.Line == "Welcome to the club.", 5));
        Host.Step(5);
        Assert.True(doorman.anim.GetBool("Talking"));
        s.Skip();
        // The options appear in tree order once the greeting is skipped, and choosing one plays
        // its node.
        Assert.Equal(new[] { "Who plays tonight?", "Bye." }, World.Shown(s.content).Select(World.Label));
        World.Choose(s.content, "Who plays tonight?");
        Assert.Equal("The Lobsters.", s.Line);
        s.Skip();
        Assert.Null(s.Line);

        s.RightClick(bar.gameObject);
        Assert.True(Host.RunUntil(() => World.ActiveScene == "InsideClub", 5));
        // Going to the bar saves a clamX of -9.26 along with the saved and previous scene names.
        Assert.Equal(-9.26f, PlayerPrefs.GetFloat("clamX"));
        Assert.Equal("InsideClub", PlayerPrefs.GetString("SavedScene"));
        Assert.Equal("ClubEntrance", PlayerPrefs.GetString("PrevScene"));
    }

    [Fact]
    public void ClubEntranceTreeGreysARemovedOptionAndOffersAHeldItem()
    {
        var s = ClubEntrance("Card");
        // The third argument "remove" marks "Ask about the band" to be greyed once used. The Knife
        // option is never shown, since only the card is held.
        DialogueNode start = World.Node("0", new[] { "=What do you want?" }, World.Option("Ask about the band", "1", "remove"), World.Option("Leave", "2"));
        start.inventoryOptions.Add(new InventoryOption { itemName = "Card", inGameName = "Show the card", link = "3" });
        start.inventoryOptions.Add(new InventoryOption { itemName = "Knife", inGameName = "Show the knife", link = "3" });
        var doorman = s.Thing("Doorman", 3, "NPC", World.Tree(start,
            World.Node("1", new[] { "=They're great." }, World.Option("Link", "0")),
            World.Node("2", new[] { "=Bye." }),
            World.Node("3", new[] { "=Oh, a card. Go on in." })));
        Host.Step();

        s.RightClick(doorman.gameObject);
        Assert.True(Host.RunUntil(() => s.Line == "What do you want?", 5));
        s.Skip();
        // Held-item options come before the tree's own options.
        Assert.Equal(new[] { "Show the card", "Ask about the band", "Leave" }, World.Shown(s.content).Select(World.Label));
        World.Choose(s.content, "Ask about the band");
        Assert.Equal("They're great.", s.Line);
        // Node 1's only option is labelled Link and leads to 0, so skipping its line goes straight
        // back to the question with no choice shown.
        s.Skip();
        Assert.Equal("What do you want?", s.Line);
        s.Skip();
        GameObject[] shown = World.Shown(s.content);
        // After use, the removed option is still listed but its button is at alpha 0.7, against
        // 0.9 for an untouched one.
        Assert.Equal(0.7f, shown.First(b => World.Label(b) == "Ask about the band").GetComponent<Image>().color.a);
        Assert.Equal(0.9f, shown.First(b => World.Label(b) == "Leave").GetComponent<Image>().color.a);
        World.Choose(s.content, "Show the card");
        Assert.Equal("Oh, a card. Go on in.", s.Line);
    }
}
