/*
 * Drives the game's street scenes end to end and checks what the player sees and hears. Each test
 * first builds a Stage with the scene's clam, manager and interactable types, then wires scene
 * objects into their fields by name through World.Set. After that it advances the host, simulates
 * clicks and asserts lines, speaker positions, text colours, music, inventory, saved prefs and
 * scene loads. The shared field s holds the stage, and the Until, Next, Lines and Over helpers all
 * read it, so a builder must run before any of them.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

// The street places: the vendors, outside the building at evening, outside the cafe before and after,
// the cafe, Main Street and the template room.
public class StreetPlacesTests : GameTest
{
    /// <summary>
    /// Current stage, reassigned by every builder (Vendors, Evening, CafeBack, Cafe or a direct
    /// Stage.Build), so tests never share one.
    /// </summary>
    Stage s;

    /// <summary>
    /// Fails the test unless the condition becomes true within the given seconds of host time;
    /// RunUntil reports success as a bool, and the default allows 20 seconds.
    /// </summary>
    static void Until(Func<bool> condition, float seconds = 20) => Assert.True(Host.RunUntil(condition, seconds));

    // Waits for the line, then clicks it away a moment later.
    void Next(string shown)
    {
        // Matches the whole displayed line exactly, so a typo in the expected text shows up as a
        // timeout rather than a wrong assertion.
        Until(() => s.Line == shown);
        Host.Step(10);
        // After the skip the next assertion sees whatever the game shows next, which is why tests
        // often assert the following line right after a Next without waiting.
        s.Skip();
    }

    // An object of the place that only carries lines the clam hands to the manager.
    Component Lines(string name, float x, params string[] monologue)
    {
        // Creates the stage's current interactable type, so Vendors must set s.interactableType
        // before calling this, and wires it to the stage.
        Component c = s.Wire(World.Obj(name).AddComponent(s.interactableType));
        // Only the monologue and the targetPosition (x, 0, 0) are set; the clam uses these objects
        // as carriers, and the player walks to that x before the lines show, as the 11.5 check in
        // TalkToBothVendors confirms.
        return World.Set(c, ("monologue", monologue), ("targetPosition", new Vector3(x, 0, 0)));
    }

    /// <summary>
    /// Screen position of the speaker's TextPoint child; tests compare its x with the dialogue
    /// text's x to tell over whose head a line is drawn.
    /// </summary>
    Vector3 Over(GameObject speaker) => s.cam.WorldToScreenPoint(speaker.GetComponentInChildren<TextPoint>().transform.position);

    // ---- Vendors outside the apartment ----

    OutsideBuildingClam1 vendors;
    /// <summary>
    /// Set by Vendor and read by every vendor test after Vendors has run.
    /// </summary>
    OutsideBuildingInteractable1 red, green;
    SayLine shout;
    GameObject sandbag, container, button1, button2, toCafe;
    /// <summary>
    /// The four trees the two choices swap onto the vendors: a left choice puts the RedBuy pair on
    /// red and green, a right choice the GreenBuy pair.
    /// </summary>
    Dialogue redBuyRed, redBuyGreen, greenBuyRed, greenBuyGreen;

    void Vendors(Dialogue redTree, Dialogue greenTree)
    {
        // The interactable type is passed as null here and set just below, because the vendors and
        // carriers need OutsideBuildingInteractable1 while Build is given only the clam and
        // manager types.
        s = Stage.Build("Outside Apartment Building", typeof(OutsideBuildingClam1), typeof(OutsideBuildingManager1), null, -6.53f, 0);
        // Must come before the Vendor and Lines calls, since s.Thing and Lines create this type
        // and Vendor casts the result to it.
        s.interactableType = typeof(OutsideBuildingInteractable1);
        red = Vendor("Red Vendor", -2, redTree);
        green = Vendor("Green Vendor", 4, greenTree);
        GameObject shoutBox = World.Obj("Shout Box", parent: s.canvas.gameObject);
        GameObject shouts = World.Obj("Shouts");
        shouts.AddComponent<AudioSource>();
        // The shout speaker needs its own box, text and talk noise, separate from the stage's
        // dialogue text, so the shout test can watch it on its own.
        shout = World.Set(shouts.AddComponent<SayLine>(), ("dBox", shoutBox), ("dText", World.Text("Shout Text", parent: shoutBox)), ("talkNoise", World.Clip("talk", 0.1f)));
        // Hidden at start; the shout test relies on it staying hidden until the first shout.
        shoutBox.SetActive(false);
        sandbag = World.Item("Sandbag", "+Heavy.");
        container = World.Item("Tiny Rock Cloth Container", "+Tiny.");
        // Order matters for saving: the sandbag is index 0 in SaveItemList, so owning only the
        // sandbag saves "SavedItems" as "0 ".
        s.inv.SaveItemList.AddRange(new[] { sandbag, container });
        button1 = World.Obj("Sandbag Button");
        button2 = World.Obj("Container Button");
        // Both buttons start hidden, and TalkToBothVendors checks that the last thought shows
        // them.
        button1.SetActive(false);
        button2.SetActive(false);
        redBuyRed = World.Tree(World.Node("0", new[] { "=Enjoy it." }));
        redBuyGreen = World.Tree(World.Node("0", new[] { "=Traitor." }));
        greenBuyRed = World.Tree(World.Node("0", new[] { "=Traitor." }));
        greenBuyGreen = World.Tree(World.Node("0", new[] { "=Enjoy it." }));
        // The way to the cafe at x 8; clicking it must load "Outside Cafe", which is registered at
        // the end of this builder.
        toCafe = s.Thing("Go to Cafe", 8, "EXAMINE").gameObject;
        // Carrier x values set where the player walks: 11.5 for the two thoughts, -3 for red's
        // sale lines and 3 for green's. "m" is the street clip and "cm" the crafts clip heard
        // while red talks.
        vendors = World.Set((OutsideBuildingClam1)s.clam, ("redGuy", red.gameObject), ("greenGuy", green.gameObject),
            ("car1", Car("Car 1")), ("car2", Car("Car 2")), ("car3", Car("Car 3")),
            ("smallDialogue", Lines("Small Dialogue", 11.5f, "+Sandbags and containers.", "+I mean, they ARE versatile, and all.").gameObject),
            ("smallDialogue2", Lines("Small Dialogue 2", 11.5f, "+Hm.", "+I got this strange feeling that this is an incredibly important decision that will greatly impact my life, somehow.").gameObject),
            ("redBuy1", Lines("Red Buy 1", -3, "=You won't regret this. This sandbag will CHANGE YOUR LIFE.").gameObject),
            ("redBuy2", Lines("Red Buy 2", -3, "=Sucker!").gameObject),
            ("greenBuy1", Lines("Green Buy 1", 3, "=Here's your tiny rock container. Enjoy.").gameObject),
            ("greenBuy2", Lines("Green Buy 2", 3, "=Sucker!").gameObject),
            ("temp", Lines("Temp", 0).gameObject), ("button1", button1), ("button2", button2),
            ("tinyRockCloth", container), ("sandbag", sandbag), ("m", World.Clip("street", 60)), ("cm", World.Clip("crafts", 60)),
            ("RedBuyRed", redBuyRed), ("RedBuyGreen", redBuyGreen), ("GreenBuyRed", greenBuyRed), ("GreenBuyGreen", greenBuyGreen));
        // Registering the scene lets the toCafe click actually load it.
        Host.AddScene("Outside Cafe", null);
    }

    /// <summary>
    /// Cars are registered as assets, so the clam can spawn copies; the shout test finds one at x
    /// 17.
    /// </summary>
    static GameObject Car(string name) => Host.Asset(World.Add<SpriteRenderer>(name).gameObject);

    OutsideBuildingInteractable1 Vendor(string name, float x, Dialogue tree)
    {
        // A tagged NPC with the given tree, animated so its Animator bools such as "Thinking" can
        // be checked.
        var v = (OutsideBuildingInteractable1)s.Thing(name, x, "NPC", tree);
        v.animated = true;
        // The player stops one unit left of the vendor, for example at -3 for red standing at -2.
        v.targetPosition = new Vector3(x - 1, 0, 0);
        return v;
    }

    /// <summary>
    /// Three lines, so the music switch can be checked between the first and the second.
    /// </summary>
    static Dialogue RedTalk() => World.Tree(World.Node("0", new[] {
        "=Well, you'll be glad to learn that all our sandbags are hand-crafted.",
        "=The sandbags are then brought to me by seahorse, and I handle them and sell them with the care they deserve.",
        "=Come back when you're itching for quality!" }));

    static Dialogue GreenTalk() => World.Tree(World.Node("0", new[] { "=Stop by any time!" }));

    // Talks to both vendors: the walk to the street side, the two thoughts and the choice of the two buttons follow.
    void TalkToBothVendors()
    {
        // One step first so the scene is running before the first click arrives.
        Host.Step();
        s.RightClick(red.gameObject);
        Next("Well, you'll be glad to learn that all our sandbags are hand-crafted.");
        AudioSource music = s.music.GetComponent<AudioSource>();
        // While red's first line shows, the crafts clip plays.
        Assert.Equal("crafts", music.clip.name);
        Assert.True(music.isPlaying);
        Next("The sandbags are then brought to me by seahorse, and I handle them and sell them with the care they deserve.");
        // After red's first line the music is back on the street clip.
        Assert.Equal("street", music.clip.name);
        Next("Come back when you're itching for quality!");
        s.RightClick(green.gameObject);
        Next("Stop by any time!");
        // Once both vendors have been talked to, the thoughts start without a click.
        Next("Sandbags and containers.");
        // The player has walked to the carrier's targetPosition of 11.5 before the first thought
        // shows.
        Assert.Equal(11.5f, s.player.transform.position.x);
        Next("I mean, they ARE versatile, and all.");
        Next("Hm.");
        Next("I got this strange feeling that this is an incredibly important decision that will greatly impact my life, somehow.");
        // The choice is offered only after the fourth thought has been skipped.
        Assert.True(button1.activeSelf && button2.activeSelf);
    }

    [Fact]
    public void VendorsSellTheSandbagAndTheWayLeadsToTheCafe()
    {
        Vendors(RedTalk(), GreenTalk());
        TalkToBothVendors();
        // The left choice picks the sandbag from red.
        vendors.chooseLeft();
        // Both buttons hide as soon as a choice is made.
        Assert.False(button1.activeSelf || button2.activeSelf);
        Assert.Same(redBuyRed, red.d);
        Assert.Same(redBuyGreen, green.d);
        // Red's sale line comes from redBuy1; skipping it gives the sandbag.
        Next("You won't regret this. This sandbag will CHANGE YOUR LIFE.");
        Assert.Equal(new[] { sandbag }, s.inv.Items);
        // The item also shows in the drawer as the single object tagged "ITEM IN DRAWER".
        Assert.Equal("Sandbag", Assert.Single(GameObject.FindGameObjectsWithTag("ITEM IN DRAWER")).name);
        Assert.Equal("Sandbag added to inventory.", s.alert.Text.text);
        // Green's jeer follows at once with no wait, and it is drawn over green's head, not red's.
        Assert.Equal("Sucker!", s.Line);
        Assert.Equal(Over(green.gameObject).x, s.text.transform.position.x);
        Next("Sucker!");
        s.RightClick(toCafe);
        Until(() => World.ActiveScene == "Outside Cafe");
        // The saved item list holds the indices of owned items in SaveItemList; with only the
        // sandbag at index 0 this gives "0 ".
        Assert.Equal("0 ", PlayerPrefs.GetString("SavedItems"));
    }

    [Fact]
    public void ChoosingTheContainerGivesItAndTheOtherVendorHasTheLastWord()
    {
        Vendors(RedTalk(), GreenTalk());
        TalkToBothVendors();
        // The right choice picks the container from green, so green sells and red jeers.
        vendors.chooseRight();
        Assert.Same(greenBuyRed, red.d);
        Assert.Same(greenBuyGreen, green.d);
        // Waits rather than asserting at once, since green's sale line comes after the player's
        // walk to x 3.
        Until(() => s.Line == "Here's your tiny rock container. Enjoy.");
        Assert.Equal(Over(green.gameObject).x, s.text.transform.position.x);
        Next("Here's your tiny rock container. Enjoy.");
        Assert.Equal(new[] { container }, s.inv.Items);
        Assert.Equal("Tiny Rock Cloth Container added to inventory.", s.alert.Text.text);
        Assert.Equal("Sucker!", s.Line);
        // Red gets the last word, drawn over red.
        Assert.Equal(Over(red.gameObject).x, s.text.transform.position.x);
    }

    // The vendors shout by turns over their own heads while the player talks to nobody; a talk cuts the shout off and
    // keeps them quiet; cars pass from the right.
    [Fact]
    public void VendorsShoutOnlyWhileNobodyIsTalkedTo()
    {
        Vendors(RedTalk(), GreenTalk());
        // The first shout is due at about 5 seconds: hidden at 4.9 and shown by 5.1.
        Host.Run(4.9f);
        Assert.False(shout.dBox.activeSelf);
        Host.Run(0.2f);
        Assert.True(shout.dBox.activeSelf);
        // Green shouts first, over its own head.
        Assert.Same(green.gameObject, shout.target1);
        Assert.Equal(Over(green.gameObject).x, shout.dText.transform.position.x);
        // The shout text must contain no "*".
        Assert.DoesNotContain("*", shout.dText.text);
        Host.Step(3);
        // The shouting vendor's "Thinking" bool is on shortly after its shout starts.
        Assert.True(green.anim.GetBool("Thinking"));
        // Within 12 seconds the turn passes to red, and green's "Thinking" bool goes off.
        Until(() => shout.target1 == red.gameObject, 12);
        Assert.True(shout.dBox.activeSelf);
        Assert.False(green.anim.GetBool("Thinking"));
        // Talking to a vendor hides the shout box, and it stays hidden for the next 8 seconds.
        s.RightClick(green.gameObject);
        Until(() => s.Line == "Stop by any time!");
        Assert.False(shout.dBox.activeSelf);
        Host.Run(8);
        Assert.False(shout.dBox.activeSelf);
        // Some car instance sits at x 17, the right side where cars come in.
        Assert.Contains(GameObject.FindObjectsOfType<SpriteRenderer>(), r => r.name.StartsWith("Car ") && r.transform.position.x == 17);
    }

    // ---- Outside the building at evening ----

    OutsideBuildingClam Evening()
    {
        // The black sprite starts opaque but inactive; the clam shows it on entry and fades it.
        s = Stage.Build("Outside Building Evening", typeof(OutsideBuildingClam), typeof(OutsideBuildingManager), typeof(OutsideBuildingInteractable), -4, 0);
        SpriteRenderer black = World.Add<SpriteRenderer>("Black");
        black.color = new Color(0, 0, 0, 1);
        black.gameObject.SetActive(false);
        // Registered so the Main Street exit can load.
        Host.AddScene("Main Street", null);
        return World.Set((OutsideBuildingClam)s.clam, ("black", black.gameObject), ("m", World.Clip("evening", 60)));
    }

    [Fact]
    public void EveningWalksInThenLooksAroundAndGoesToMainStreet()
    {
        OutsideBuildingClam clam = Evening();
        // The lamp at x -3 gives the player's walk target used below.
        GameObject lamp = s.Thing("Lamp", -3, "EXAMINE", monologue: new[] { "+The lamp is out." }).gameObject;
        GameObject toStreet = s.Thing("Go to Main Street", 5, "EXAMINE").gameObject;
        Host.Step();
        SpriteRenderer black = clam.black.GetComponent<SpriteRenderer>();
        // After the first step the black cover is active and the evening clip is playing.
        Assert.True(black.gameObject.activeSelf);
        Assert.Equal("evening", s.music.GetComponent<AudioSource>().clip.name);
        // A click during the walk-in is ignored: no line shows, the player is still at y 0 and the
        // fade has begun.
        s.RightClick(lamp);
        Host.Run(0.5f);
        Assert.Null(s.Line);
        Assert.Equal(0, s.player.transform.position.y);
        Assert.True(black.color.a < 1);
        // The walk-in takes the player below y -4.1 within 3 seconds.
        Until(() => s.player.transform.position.y < -4.1f, 3);
        // A floor click at x -1.5, which the player then reaches.
        s.Skip(-1.5f);
        Until(() => s.player.transform.position.x == -1.5f, 3);
        s.RightClick(lamp);
        Until(() => s.Line == "The lamp is out.");
        // The lamp click first walks the player to the lamp's x of -3.
        Assert.Equal(-3, s.player.transform.position.x);
        Next("The lamp is out.");
        Assert.Null(s.Line);
        s.RightClick(toStreet);
        Until(() => World.ActiveScene == "Main Street");
        // Leaving saves the scene just loaded, not the one left.
        Assert.Equal("Main Street", PlayerPrefs.GetString("SavedScene"));
    }

    // A drawer item right-clicked here says its monologue over the player; the drawer comes down and floor clicks
    // don't walk while it is down.
    [Fact]
    public void EveningDrawerItemSaysItsMonologue()
    {
        Evening();
        // Added straight to Items so it appears in the drawer once the walk-in is over.
        GameObject key = World.Item("Key", "+My key.");
        s.inv.Items.Add(key);
        Host.Step();
        Until(() => s.player.transform.position.y < -4.1f, 3);
        Host.Step(2);
        // Exactly one drawer object exists for the single owned item.
        GameObject inDrawer = Assert.Single(GameObject.FindGameObjectsWithTag("ITEM IN DRAWER"));
        s.RightClick(inDrawer);
        // The monologue appears at once, over the player rather than over the item.
        Assert.Equal("My key.", s.Line);
        Assert.Equal(Over(s.player).x, s.text.transform.position.x);
        Assert.True(s.drawer._IdleDown);
        Next("My key.");
        Assert.Null(s.Line);
        // After the monologue ends, a floor click to x 2 still moves nothing for a full second,
        // since the drawer is down.
        float x = s.player.transform.position.x;
        s.Skip(2);
        Host.Run(1);
        Assert.Equal(x, s.player.transform.position.x);
    }

    // ---- Outside the cafe, before ----

    // The walk to the first monologue can't be turned aside, nor the monologue left before its end.
    [Fact]
    public void CafeFrontFirstMonologueThenGoInside()
    {
        // The player starts on the left, below the carrier at -7 that holds the first monologue.
        s = Stage.Build("Outside Cafe", typeof(OutsideCafeClam), typeof(OutsideCafeManager), typeof(OutsideCafeInteractable), -9, 0);
        Component first = Lines("First Dialogue", -7, "+Here we are.", "+Pete's probably waiting for me inside.");
        GameObject inside = s.Thing("Go inside", 4, "EXAMINE").gameObject;
        // The jellyfish is wired with no tag, only as a clam field.
        World.Set(s.clam, ("firstDialogue", first.gameObject), ("jellyDialogue", s.Thing("Jellyfish", 0, null).gameObject));
        Host.AddScene("Cafe", null);
        Host.Step(5);
        // A floor click and then a click on the door both fail to turn the walk aside; the player
        // still stops at -7 for the monologue.
        s.Skip(3);
        s.RightClick(inside);
        Until(() => s.Line == "Here we are.", 3);
        Assert.Equal(-7, s.player.transform.position.x);
        // Clicking the door during the monologue leaves the line as it is.
        s.RightClick(inside);
        Assert.Equal("Here we are.", s.Line);
        Next("Here we are.");
        Next("Pete's probably waiting for me inside.");
        s.RightClick(inside);
        Until(() => World.ActiveScene == "Cafe");
        // Going inside records this scene as "PrevScene".
        Assert.Equal("Outside Cafe", PlayerPrefs.GetString("PrevScene"));
    }

    // ---- Outside the cafe, after ----

    OutsideCafeInteractable1 jelly;

    Stage CafeBack()
    {
        s = Stage.Build("Outside Cafe After", typeof(OutsideCafeClam1), typeof(OutsideCafeManager1), typeof(OutsideCafeInteractable1), -5, 0);
        // The jellyfish speaks with a raised pitch and magenta text, both checked when it speaks
        // after the song.
        jelly = (OutsideCafeInteractable1)s.Thing("Jellyfish", 2, null, monologue: new[] { "=Not bad, mister!" });
        jelly.pitch = 1.4f;
        jelly.textColor = new Color(1, 0, 1, 1);
        // "m" is the cafe clip and "cm" the jelly song.
        World.Set(s.clam, ("jellyDialogue", jelly.gameObject), ("m", World.Clip("cafe", 60)), ("cm", World.Clip("jelly", 15)));
        // Registered so the alley can load.
        Host.AddScene("Box Alley", null);
        return s;
    }

    [Fact]
    public void CafeBackAlleyLeadsToBoxAlley()
    {
        CafeBack();
        GameObject alley = s.Thing("Alley", 6, "EXAMINE").gameObject;
        Host.Step();
        AudioSource music = s.music.GetComponent<AudioSource>();
        Assert.Equal("cafe", music.clip.name);
        // The cafe music plays from the first step.
        Assert.True(music.isPlaying);
        s.RightClick(alley);
        Until(() => World.ActiveScene == "Box Alley");
        // The alley saves its target scene as "SavedScene".
        Assert.Equal("Box Alley", PlayerPrefs.GetString("SavedScene"));
    }

    // Joining the jellyfish: the player squats to their song, can't walk or leave, and after it they speak.
    [Fact]
    public void CafeBackJellyfishSongHoldsThePlayerUntilItEnds()
    {
        CafeBack();
        GameObject kids = s.Thing("Jellyfish Kids", -2, "EXAMINE", monologue: new[] { "+You boys seem to be having a good time.", "+You know, that does look fun." }).gameObject;
        GameObject alley = s.Thing("Alley", 6, "EXAMINE").gameObject;
        Host.Step();
        AudioSource music = s.music.GetComponent<AudioSource>();
        Animator anim = s.player.GetComponent<Animator>();
        s.RightClick(kids);
        Next("You boys seem to be having a good time.");
        // The cafe music stops during the first of the player's lines.
        Assert.False(music.isPlaying);
        Next("You know, that does look fun.");
        // After the second line the player squats and the jelly song plays.
        Assert.True(anim.GetBool("Squat"));
        Assert.Equal("jelly", music.clip.name);
        Assert.True(music.isPlaying);
        // A floor click and an alley click during the song are both ignored: after 13 seconds the
        // player is still at -2 with no line.
        s.Skip(4);
        s.RightClick(alley);
        Host.Run(13);
        Assert.Equal(-2, s.player.transform.position.x);
        Assert.Null(s.Line);
        // The jellyfish line comes within 3 more seconds and ends the squat, and the cafe music
        // returns.
        Until(() => s.Line == "Not bad, mister!", 3);
        Assert.False(anim.GetBool("Squat"));
        Assert.Equal("cafe", music.clip.name);
        Assert.Equal(Over(jelly.gameObject).x, s.text.transform.position.x);
        // The jellyfish's own colour is used for its line.
        Assert.Equal(jelly.textColor, s.text.color);
        Next("Not bad, mister!");
        s.RightClick(alley);
        Until(() => World.ActiveScene == "Box Alley");
    }

    // ---- Cafe ----

    CafeInteractable pete, dex;

    void Cafe(Dialogue tree)
    {
        // Only the player's start value is given; Pete is the talking NPC and Dex a wired manager
        // field with no tag.
        s = Stage.Build("Cafe", typeof(CafeClam), typeof(CafeManager), typeof(CafeInteractable), -1);
        pete = (CafeInteractable)s.Thing("Pete", 2, "NPC", tree);
        pete.animated = true;
        pete.textColor = new Color(0, 1, 0, 1);
        dex = (CafeInteractable)s.Thing("Dex", -4, null);
        dex.textColor = new Color(1, 0.5f, 0, 1);
        World.Set(s.man, ("dex", dex.gameObject));
        // The clam receives Pete under the capitalised field name.
        World.Set(s.clam, ("Pete", pete.gameObject));
    }

    [Fact]
    public void CafeTalkWithPeteStartsByItselfAndTheWaiterSpeaksOverHimself()
    {
        // In node 0 the "+[1" prefix is not shown: the player says "You're late." with the angry
        // emotion, and the third "=" line is drawn over Dex.
        Cafe(World.Tree(
            World.Node("0", new[] { "=Hey, you made it.", "+[1You're late.", "=You guys good? Need anything else?" },
                World.Option("Pie, please.", "1"), World.Option("We're fine.", "2")),
            World.Node("1", new[] { "=Coming up." }),
            World.Node("2", new[] { "=Suit yourselves." })));
        // One step is enough for the talk to start, with no click.
        Host.Step();
        Assert.Equal("Hey, you made it.", s.Line);
        Assert.Equal(Over(pete.gameObject).x, s.text.transform.position.x);
        // Pete's lines use his green, and his "Talking" bool is on within half a second.
        Assert.Equal(pete.textColor, s.text.color);
        Until(() => pete.anim.GetBool("Talking"), 0.5f);
        Next("Hey, you made it.");
        Assert.Equal("You're late.", s.Line);
        Assert.Equal(Over(s.player).x, s.text.transform.position.x);
        // The player's line is white and drawn over the player.
        Assert.Equal(Color.white, s.text.color);
        Until(() => s.player.GetComponent<Animator>().GetBool("ClamAngry"), 0.5f);
        // The clam's Emotion string reads "Angry" while that line shows.
        Assert.Equal("Angry", ((CafeClam)s.clam).Emotion);
        Next("You're late.");
        Assert.Equal("You guys good? Need anything else?", s.Line);
        Assert.Equal(Over(dex.gameObject).x, s.text.transform.position.x);
        // Dex's line is drawn in Dex's orange over Dex.
        Assert.Equal(dex.textColor, s.text.color);
        Next("You guys good? Need anything else?");
        Assert.Equal(new[] { "Pie, please.", "We're fine." }, World.Shown(s.content).Select(World.Label));
        // "We're fine." leads to node 2.
        World.Choose(s.content, "We're fine.");
        Next("Suit yourselves.");
        Assert.Null(s.Line);
        // When the talk ends, Pete is marked done and no options are shown.
        Assert.True(pete.done);
        Assert.Empty(World.Shown(s.content));
    }

    // The cafe's tree moves on by its node action only once every option of the node has been used up (greyed).
    [Fact]
    public void CafeNodeActionMovesOnWhenEveryOptionIsUsed()
    {
        DialogueNode ask = World.Node("0", new[] { "=What'll it be?" }, World.Option("Coffee.", "1", "remove"), World.Option("Tea.", "2", "remove"));
        // The node action's link is node 3, which the tree reaches after both options have been
        // used.
        ask.nodeActions = new[] { new NodeAction { action = "rac", link = "3" } };
        Cafe(World.Tree(ask,
            World.Node("1", new[] { "=Coffee it is." }, World.Option("Link", "0")),
            World.Node("2", new[] { "=Tea it is." }, World.Option("Link", "0")),
            World.Node("3", new[] { "=That's all we have." })));
        Host.Step();
        Next("What'll it be?");
        World.Choose(s.content, "Coffee.");
        Next("Coffee it is.");
        Next("What'll it be?");
        // Used options are greyed: the used "Coffee." shows alpha 0.7 and the unused "Tea." 0.9.
        Assert.Equal(new[] { 0.7f, 0.9f }, World.Shown(s.content).Select(b => b.GetComponent<UnityEngine.UI.Image>().color.a));
        World.Choose(s.content, "Tea.");
        Next("Tea it is.");
        Next("What'll it be?");
        // Back at node 0 with both options used, its line is followed straight away by node 3's
        // line, and no options are shown.
        Assert.Equal("That's all we have.", s.Line);
        Assert.Empty(World.Shown(s.content));
    }

    // ---- Main Street ----

    [Fact]
    public void MainStreetTheDuckTalksGivesTheCardAndVanishesThenOnToTheClub()
    {
        // The duck talks with no click; d1, d2 and d3 are trees the clam runs one after another.
        s = Stage.Build("Main Street", typeof(clamStreet), typeof(managerStreet), typeof(interactableStreet), -2);
        GameObject duck = s.Thing("Duck", 3, "NPC", World.Tree(World.Node("0", new[] { "=Rain again.", "=The neon signs, hysterical, naked." }))).gameObject;
        SpriteRenderer duckSprite = duck.AddComponent<SpriteRenderer>();
        SpriteRenderer hand = World.Add<SpriteRenderer>("Duck Hand");
        SpriteRenderer card = World.Add<SpriteRenderer>("Card");
        SpriteRenderer black = World.Add<SpriteRenderer>("Black");
        hand.enabled = card.enabled = false;
        black.color = new Color(0, 0, 0, 1);
        // d1 is the duck's long talk, d2 the card line and d3 the player alone after the duck is
        // gone, one line per node.
        World.Set(s.clam, ("Black", black.gameObject), ("Duck", duck), ("DuckHand", hand.gameObject), ("Card", card.gameObject), ("m", World.Clip("street", 60)),
            ("d1", World.Tree(World.Node("0", new[] { "=....", "=Maybe it's willful ignorance. Maybe you know, deep down, all along, this is what it's",
                "=.....", "=But when it did, you just weren't-", "=Hey, here's an idea. I know a place." }))),
            ("d2", World.Tree(World.Node("0", new[] { "=Chances are, whatever answers you're looking for, you'll find them there." }))),
            ("d3", World.Tree(World.Node("0", new[] { "+... Hello?" }), World.Node("1", new[] { "+... Where'd you go?" }), World.Node("2", new[] { "+Could use a bite to eat." }))));
        Host.AddScene("Outside Club", null);
        Animator duckAnim = duck.GetComponent<Animator>();
        AudioSource music = s.music.GetComponent<AudioSource>();
        Host.Step();
        Assert.Equal("street", music.clip.name);
        // The duck's first line shows after a single step, over the duck.
        Assert.Equal("Rain again.", s.Line);
        Assert.Equal(Over(duck).x, s.text.transform.position.x);
        // The black cover fades fully within 11 seconds while that line is still up.
        Until(() => black.color.a <= 0, 11);
        Next("Rain again.");
        Next("The neon signs, hysterical, naked.");
        // The duck's "Out" bool is on after its opening talk.
        Assert.True(duckAnim.GetBool("Out"));
        Host.Step(10);
        // The street music fades: below 0.5 soon after, below 0.1 but still playing on "....".
        Assert.True(music.volume < 0.5f);
        Next("....");
        Assert.True(music.volume < 0.1f && music.isPlaying);
        Next("Maybe it's willful ignorance. Maybe you know, deep down, all along, this is what it's");
        // The music stops during the cut-off line and resumes on ".....".
        Assert.False(music.isPlaying);
        Next(".....");
        Assert.True(music.isPlaying);
        Next("But when it did, you just weren't-");
        Next("Hey, here's an idea. I know a place.");
        // "Out" is off after d1 ends and on again with the hand shown once d2 starts.
        Assert.False(duckAnim.GetBool("Out"));
        Until(() => s.Line != null, 2);
        Assert.True(hand.enabled && duckAnim.GetBool("Out"));
        Next("Chances are, whatever answers you're looking for, you'll find them there.");
        Assert.True(card.enabled);
        Next("... Hello?");
        // After the card line, the card, the duck sprite and the hand are all hidden.
        Assert.False(card.enabled || duckSprite.enabled || hand.enabled);
        Next("... Where'd you go?");
        Next("Could use a bite to eat.");
        Host.Run(5);
        // After the last line the cover fades back: over 0.4 alpha after 5 seconds while still on
        // Main Street, then the club loads.
        Assert.True(black.color.a > 0.4f && World.ActiveScene == "Main Street");
        Until(() => World.ActiveScene == "Outside Club", 6);
    }

    // Leaving while the street still fades in from black: the fade-out wins and the club loads.
    [Fact]
    public void MainStreetLeavesEvenBeforeItHasFadedIn()
    {
        s = Stage.Build("Main Street", typeof(clamStreet), typeof(managerStreet), typeof(interactableStreet), -2);
        GameObject duck = s.Thing("Duck", 3, "NPC", World.Tree(World.Node("0", new[] { "+Could use a bite to eat." }))).gameObject;
        SpriteRenderer black = World.Add<SpriteRenderer>("Black");
        black.color = new Color(0, 0, 0, 1);
        // Only the cover and the duck are wired; the duck's one line is its whole talk.
        World.Set(s.clam, ("Black", black.gameObject), ("Duck", duck));
        Host.AddScene("Outside Club", null);
        Host.Step();
        Host.Run(2);
        // This skip ends the only line while the cover is still fading in, and the club must still
        // load.
        s.Skip();
        Until(() => World.ActiveScene == "Outside Club", 12);
    }

    // ---- Template room ----

    [Fact]
    public void TemplateRoomWalkLookTalkAndPickUp()
    {
        // The default types give a plain room with no extra fields.
        s = Stage.Build("Template", typeof(DefaultClam), typeof(DefaultManager), typeof(DefaultInteractable));
        GameObject lamp = s.Thing("Lamp", 3, "EXAMINE", monologue: new[] { "+A lamp." }).gameObject;
        GameObject bob = s.Thing("Bob", -3, "NPC", World.Tree(World.Node("0", new[] { "=Hi." }, World.Option("Bye.", "1"), World.Option("Weather?", "2")),
            World.Node("1", new[] { "=Bye." }), World.Node("2", new[] { "=Wet." }))).gameObject;
        var key = (DefaultInteractable)s.Thing("Key", 5, "ITEM", monologue: new[] { "+A key!" });
        // The prefab that picking up the key puts in the inventory.
        key.thisItemPrefab = World.Item("Key", "+My key.");
        Host.Step();
        s.Skip(20);
        // A floor click at x 20 stops the player at 11, within 1e-4.
        Until(() => Math.Abs(s.player.transform.position.x - 11) < 1e-4f, 4);
        s.RightClick(lamp);
        Next("A lamp.");
        Assert.Equal(3, s.player.transform.position.x);
        s.RightClick(bob);
        Next("Hi.");
        Assert.Equal(-3, s.player.transform.position.x);
        // Choosing "Weather?" shows node 2's line at once, over Bob.
        World.Choose(s.content, "Weather?");
        Assert.Equal("Wet.", s.Line);
        Assert.Equal(Over(bob).x, s.text.transform.position.x);
        Next("Wet.");
        s.RightClick(key.gameObject);
        Next("A key!");
        // Two steps after the key's monologue, the inventory holds the prefab and the scene key is
        // destroyed, which Unity's == reports as null.
        Host.Step(2);
        Assert.Equal(new[] { key.thisItemPrefab }, s.inv.Items);
        Assert.True(key == null);
    }
}
