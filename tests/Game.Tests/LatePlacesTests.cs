/*
 * Plays four late scenes through their scene scripts: the three-wheel lock, the night street, the
 * knot shop and the night apartment. Each scene has a builder that registers the places it can
 * lead to as empty scenes, builds the stage and wires the scene script's fields. The tests then
 * click, talk and skip lines, checking scene loads, saved PlayerPrefs, inventory contents and
 * Steam unlocks. Saved values link the places. The apartment writes the TalkedToCop, KnotShopBoy
 * and Criminal values that the street and shop tests start from, and the shop writes the clamX the
 * street returns to. The constructor's item objects are shared by the shop and apartment builders.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// The lock, the night street, the knot shop and the night apartment.
public class LatePlacesTests : GameTest
{

    /// <summary>
    /// Checks the name of the current state on the animator's base layer. The handle tests use it
    /// to tell success from failure right after the click.
    /// </summary>
    static bool InState(Component c, string state) => c.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName(state);

    // ---- Lock puzzle ----

    Handle LockPuzzle(out Wheel[] wheels)
    {
        // Night Alley is registered as an empty scene so that both the success path and GoBack
        // have a scene to load.
        Host.AddScene("Night Alley", null);
        World.Scene("LockPuzzle");
        World.Camera();
        World.Add<LevelManager>("Level Manager");
        World.Add<SteamScript>("Steam");
        wheels = new Wheel[3];
        for (int i = 0; i < 3; i++)
        {
            // Wheels sit at x -3, -1 and 1. Each wheel's number strip starts at y -6.82 and is
            // what moves, 1.77 per digit in the tests below.
            GameObject w = World.Obj("Wheel" + i, i * 2 - 3, 0);
            AudioSource click = w.AddComponent<AudioSource>();
            wheels[i] = World.Set(w.AddComponent<Wheel>(), ("wheel", World.Obj("Numbers" + i, i * 2 - 3, -6.82f)), ("a", click));
        }
        GameObject h = World.Obj("Handle", 4, 0);
        h.AddComponent<BoxCollider2D>();
        h.AddComponent<Animator>();
        // The handle gets the wheels in order, so wheel 0 holds the first digit of the code.
        Handle handle = World.Set(h.AddComponent<Handle>(), ("s", h.AddComponent<AudioSource>()), ("Wheels", wheels.ToList()));
        Host.Step();
        return handle;
    }

    /// <summary>
    /// Presses up or down the given number of times with no frame in between, so every turn
    /// registers before any travel.
    /// </summary>
    static void Turn(Wheel wheel, int times, bool up = true)
    {
        for (int i = 0; i < times; i++)
        {
            if (up)
                wheel.ButtonUp();
            else
                wheel.ButtonDown();
        }
    }

    [Fact]
    public void LockOpensOn213AndGoesBackToTheAlleyWithTheMedal()
    {
        Handle handle = LockPuzzle(out Wheel[] w);
        Turn(w[0], 2);
        Turn(w[1], 1);
        Turn(w[2], 3);
        Host.Run(1);
        // Two turns up move the strip from -6.82 to -6.82 + 2 × 1.77 = -3.28, checked to one
        // decimal after a second of travel.
        Assert.Equal(-6.82f + 2 * 1.77f, w[0].wheel.transform.position.y, 1);
        Host.Click(handle.transform.position);
        // Clicking the handle with 2-1-3 set enters HandleSuccess. The scene only changes once
        // HandleSuccessDone is played and a step runs.
        Assert.True(InState(handle, "HandleSuccess"));
        Assert.Equal("LockPuzzle", World.ActiveScene);
        handle.GetComponent<Animator>().Play("HandleSuccessDone");
        Host.Step();
        Assert.Equal("Night Alley", World.ActiveScene);
        // Success saves clamX 12.4 for the alley and unlocks medal_16.
        Assert.Equal(12.4f, PlayerPrefs.GetFloat("clamX"));
        Assert.Contains("medal_16", SteamScript.Unlocked);
    }

    [Fact]
    public void WheelsWrapBetweenNineAndZeroAndTheCodeStillCounts()
    {
        Handle handle = LockPuzzle(out Wheel[] w);
        w[0].ButtonDown();
        // Down from 0 wraps to 9, and the strip travels to -6.82 + 9 × 1.77 = 9.11.
        Assert.Equal(9, w[0].currentNumber);
        Host.Run(2);
        Assert.Equal(9.11f, w[0].wheel.transform.position.y, 1);
        w[0].ButtonUp();
        Assert.Equal(0, w[0].currentNumber);
        Host.Run(2);
        // Up from 9 wraps back to 0, and the strip returns to its start at -6.82.
        Assert.Equal(-6.82f, w[0].wheel.transform.position.y, 1);
        // Eight downs from 0 run 9, 8, …, 2, so the code reaches 2-1-3 by wrapping and still
        // opens.
        Turn(w[0], 8, false);
        Turn(w[1], 1);
        Turn(w[2], 3);
        Host.Click(handle.transform.position);
        Assert.True(InState(handle, "HandleSuccess"));
    }

    [Fact]
    public void AWrongCodeFailsAndGoBackLeavesWithoutTheMedal()
    {
        Handle handle = LockPuzzle(out Wheel[] w);
        Turn(w[0], 2);
        Turn(w[1], 3);
        Turn(w[2], 1);
        Host.Click(handle.transform.position);
        // 2-3-1 has the right digits on the wrong wheels, so the handle fails and the scene stays
        // put for a second.
        Assert.True(InState(handle, "HandleFail"));
        Host.Run(1);
        Assert.Equal("LockPuzzle", World.ActiveScene);
        handle.GoBack();
        Host.Step();
        Assert.Equal("Night Alley", World.ActiveScene);
        // GoBack saves clamX 12.41 rather than the success value 12.4 and unlocks no medal.
        Assert.Equal(12.41f, PlayerPrefs.GetFloat("clamX"));
        Assert.Empty(SteamScript.Unlocked);
    }

    // ---- Night street ----

    Stage NightStreetScene(out NightStreetInteractable door, Dialogue doorTree, Dialogue passwordTree = null, float playerX = -4)
    {
        // Each place the street can lead to is registered as an empty scene so that loading it
        // succeeds.
        foreach (string scene in new[] { "Knot Shop", "Night Cafe", "Night Apartment" })
            Host.AddScene(scene, null);
        Stage s = Stage.Build("Night Street", typeof(NightStreet), typeof(NightStreetManager), typeof(NightStreetInteractable), playerX, -3);
        // The player's own interactable and the door are both marked animated; the no-animator
        // test clears the door's flag afterwards.
        World.Set(s.player.GetComponent<NightStreetInteractable>(), ("animated", true));
        var entrance = s.Thing("Entrance", -2, "Untagged", monologue: new[] { "+[1Ugh, what a street.", "+Shouldn't be too hard. Right?" });
        door = (NightStreetInteractable)s.Thing("Door", 1, "NPC", doorTree);
        door.animated = true;
        var apartment = s.Thing("Go to Apartment", 6, "EXAMINE");
        // The password tree goes in d1 and is null for tests that never reach it. temp points at
        // the player's own interactable.
        World.Set(s.clam, ("StartDial", entrance.gameObject), ("doorObj", door.gameObject), ("d1", passwordTree),
            ("goToApartment", apartment.gameObject), ("temp", s.player));
        return s;
    }

    [Fact]
    public void NightStreetEntranceTalkThenThePasswordOpensTheKnotShop()
    {
        // Criminal set to true is the state the apartment's tool test writes, and it is what lets
        // the door open with the password tree.
        PlayerPrefs.SetString("Criminal", "true");
        Dialogue plain = World.Tree(World.Node("0", new[] { "=Go away." }));
        Dialogue password = World.Tree(
            World.Node("0", new[] { "=Password?" }, World.Option("Disagree, and then cheese.", "1"), World.Option("Uh, please?", "2")),
            World.Node("1", new[] { "=Very good. Come on in." }),
            World.Node("2", new[] { "=Scram." }));
        Stage s = NightStreetScene(out NightStreetInteractable door, plain, password);
        // The entrance monologue starts by itself at scene start.
        Assert.True(Host.RunUntil(() => s.Line == "Ugh, what a street.", 3));
        Host.Run(1.5f);
        // 1.5 s into the monologue's first line, the player's animator has ClamAngry set.
        Assert.True(s.player.GetComponent<Animator>().GetBool("ClamAngry"));
        s.Skip();
        Assert.Equal("Shouldn't be too hard. Right?", s.Line);
        s.Skip();
        Assert.Null(s.Line);

        s.RightClick(door.gameObject);
        Assert.True(Host.RunUntil(() => s.Line == "Password?", 3));
        s.Skip();
        // Choosing the code line leads to node 1. Skipping its line loads the Knot Shop and saves
        // HaveEnteredDoor.
        World.Choose(s.content, "Disagree, and then cheese.");
        Assert.Equal("Very good. Come on in.", s.Line);
        s.Skip();
        Assert.Equal("Knot Shop", World.ActiveScene);
        Assert.Equal("true", PlayerPrefs.GetString("HaveEnteredDoor"));
    }

    [Fact]
    public void NightStreetTalksToAnNpcThatHasNoAnimator()
    {
        PlayerPrefs.SetFloat("clamX", -5.55f);
        Stage s = NightStreetScene(out NightStreetInteractable door, World.Tree(World.Node("0", new[] { "=Go away." })), playerX: 0);
        // With animated cleared, the talk must open, hold its line for a second and close without
        // an animator on the door.
        door.animated = false;
        Host.Run(0.5f);
        s.RightClick(door.gameObject);
        Assert.True(Host.RunUntil(() => s.Line == "Go away.", 3));
        Host.Run(1);
        s.Skip();
        Assert.Null(s.Line);
    }

    [Theory]
    [InlineData("Go to Cafe", -8.2f, "Night Cafe")]
    [InlineData("Go to Apartment", 7.55f, "Night Apartment")]
    public void NightStreetExitsLoadTheirPlaces(string exit, float clamX, string scene)
    {
        PlayerPrefs.SetFloat("clamX", -5.55f);
        Stage s = NightStreetScene(out _, null, playerX: 0);
        // The builder adds no cafe exit, so one is added here for the first row.
        s.Thing("Go to Cafe", -7, "EXAMINE");
        Host.Run(0.5f);
        // With clamX already saved, no entrance talk appears after half a second.
        Assert.Null(s.Line);
        s.RightClick(Object.FindObjectsOfType<NightStreetInteractable>().First(i => i.name == exit).gameObject);
        Assert.True(Host.RunUntil(() => World.ActiveScene == scene, 5));
        // Each exit saves the x Clam stands at when he returns: -8.2 from the cafe and 7.55 from
        // the apartment.
        Assert.Equal(clamX, PlayerPrefs.GetFloat("clamX"));
    }

    [Fact]
    public void BackFromTheKnotShopTheDoorLetsYouStraightInAndTheApartmentIsGoneAfterTheRope()
    {
        // These are the values the shop and the apartment write. 3.68 is where the shop's exit
        // puts Clam, and 3 follows the rope scene.
        PlayerPrefs.SetFloat("clamX", 3.68f);
        PlayerPrefs.SetString("HaveEnteredDoor", "true");
        PlayerPrefs.SetInt("TalkedToCop", 3);
        Stage s = NightStreetScene(out NightStreetInteractable door, World.Tree(World.Node("0", new[] { "=Password?" })));
        Host.Run(1);
        Assert.Null(s.Line);
        // The player starts at the saved x 3.68 and at y -3.9, not at the builder's (-4, -3).
        Assert.Equal(new Vector3(3.68f, -3.9f, 0), new Vector3(s.player.transform.position.x, s.player.transform.position.y, 0));
        // With TalkedToCop at 3 the apartment exit is not among the active interactables.
        Assert.DoesNotContain(Object.FindObjectsOfType<NightStreetInteractable>(), i => i.name == "Go to Apartment");
        s.RightClick(door.gameObject);
        Assert.True(Host.RunUntil(() => World.ActiveScene == "Knot Shop", 3));
        // With HaveEnteredDoor set, right-clicking the door loads the shop with no talk and saves
        // clamX 2.
        Assert.Equal(2f, PlayerPrefs.GetFloat("clamX"));
    }

    // ---- Knot shop ----

    Stage KnotShop(Dialogue keeperTree, out KnotInteractable keeper, Dialogue d1 = null, Dialogue d2 = null, Dialogue d3 = null, params GameObject[] held)
    {
        Host.AddScene("Night Street", null);
        // The player stands at x -7, just right of the street exit at -8.
        Stage s = Stage.Build("Knot Shop", typeof(KnotClam), typeof(KnotManager), typeof(KnotInteractable), -7);
        // Held items go straight into the inventory list before the first step.
        s.inv.Items.AddRange(held);
        keeper = (KnotInteractable)s.Thing("Shopkeeper", -3, "NPC", keeperTree);
        keeper.animated = true;
        s.Thing("Go to Main Street", -8, "EXAMINE");
        // The three hands are animator objects so the tests can read their BookUp, knifeUp and
        // spoonUp flags. d1 to d3 are the keeper's later trees.
        World.Set(s.clam, ("temp", s.player.GetComponent<KnotInteractable>()), ("shopKeep", keeper.gameObject),
            ("d1", d1), ("d2", d2), ("d3", d3), ("knotBook", catalogue), ("tool", tool),
            ("handBook", World.Add<Animator>("Hand with book").gameObject), ("knifeHand", World.Add<Animator>("Hand with knife").gameObject),
            ("spoonHand", World.Add<Animator>("Hand with spoon").gameObject));
        Host.Step();
        return s;
    }

    /// <summary>
    /// Created anew for every test, since xUnit builds a fresh class instance for each one. The
    /// knot-shop and apartment builders hand these to the scene scripts.
    /// </summary>
    readonly GameObject catalogue, tool, book, rope;

    public LatePlacesTests()
    {
        catalogue = World.Item("Knot Catalogue", "+A catalogue of knots.");
        tool = World.Item("Universal Knot Opening Tool", "+It opens knots.");
        book = World.Item("Book", "+A book about knots.");
        rope = World.Item("Skip Rope", "+A rope.");
    }

    /// <summary>
    /// Reads a bool from the animator on the first object with the given name.
    /// </summary>
    static bool Up(string holder, string flag) => Object.FindObjectsOfType<Animator>().First(a => a.name == holder).GetBool(flag);

    /// <summary>
    /// Right-clicks the NPC and waits up to five seconds for the expected first line.
    /// </summary>
    void TalkTo(Stage s, Component npc, string firstLine)
    {
        s.RightClick(npc.gameObject);
        Assert.True(Host.RunUntil(() => s.Line == firstLine, 5));
    }

    [Fact]
    public void KnotShopSellsTheCatalogueAndTheKeeperMovesOn()
    {
        // The keeper's tree is swapped before the talk ends, which then reads the new tree at the same node id: the trees
        // are numbered alike.
        Dialogue thankful = World.Tree(World.Node("0", new[] { "=Back again?" }), World.Node("1", new[] { "=Anything else?" }));
        Dialogue first = World.Tree(
            World.Node("0", new[] { "=Welcome. We sell knots." }, World.Option("Got a catalogue?", "1"), World.Option("Bye.", "2")),
            World.Node("1", new[] { "=Sure.", "Tell you what, though.", "=That’d be helpful, I guess.", "+Thanks!", "=And that sounded thankful, I guess." }),
            World.Node("2", new[] { "=Bye." }));
        Stage s = KnotShop(first, out KnotInteractable keeper, thankful);
        TalkTo(s, keeper, "Welcome. We sell knots.");
        s.Skip();
        World.Choose(s.content, "Got a catalogue?");
        s.Skip();
        Assert.Equal("Tell you what, though.", s.Line);
        // The book hand is up during "Tell you what, though." and goes down on the next skip.
        Assert.True(Up("Hand with book", "BookUp"));
        s.Skip();
        Assert.False(Up("Hand with book", "BookUp"));
        // That skip also puts the catalogue into the inventory list and the drawer.
        Assert.Equal(new[] { catalogue }, s.inv.Items);
        Assert.Equal("Knot Catalogue", Assert.Single(GameObject.FindGameObjectsWithTag("ITEM IN DRAWER")).name);
        Assert.Equal("Knot Catalogue added to inventory.", s.alert.Text.text);
        Host.Run(1.1f);
        // The first alert is replaced by the cash message after about a second.
        Assert.Equal("An unreasonable amount of cash removed from inventory.", s.alert.Text.text);
        s.Skip();
        s.Skip();
        Assert.Equal("And that sounded thankful, I guess.", s.Line);
        s.Skip();
        // After the last line, KnotShopBoy is 1 and the keeper holds the thankful tree for later
        // talks.
        Assert.Equal(1, PlayerPrefs.GetInt("KnotShopBoy"));
        Assert.Same(thankful, keeper.d);
    }

    [Fact]
    public void KnotShopTradesTheCatalogueForTheToolThenLeadsBackToTheStreet()
    {
        // KnotShopBoy 2 is the value the apartment's book scene writes. With it, the keeper holds
        // the trade tree before any talk starts.
        PlayerPrefs.SetInt("KnotShopBoy", 2);
        Dialogue done = World.Tree(World.Node("0", new[] { "=Good luck." }));
        Dialogue trade = World.Tree(World.Node("0", new[] { "Let me see that catalogue.", "Hmmm.", "=This is a knife.",
            "+I'd like the tool, please.", "=Alright, just give me the tool.", "=Uh-huh." }));
        Stage s = KnotShop(null, out KnotInteractable keeper, d2: trade, d3: done, held: catalogue);
        Assert.Same(trade, keeper.d);
        TalkTo(s, keeper, "Let me see that catalogue.");
        Host.Run(2);
        s.Skip();
        // The knife hand rises on the knife line and the spoon hand on the next. Both are down
        // again two lines later.
        Assert.True(Up("Hand with knife", "knifeUp"));
        s.Skip();
        Assert.True(Up("Hand with spoon", "spoonUp"));
        s.Skip();
        s.Skip();
        Assert.False(Up("Hand with knife", "knifeUp") || Up("Hand with spoon", "spoonUp"));
        // One more step is needed before the tool replaces the catalogue in the inventory and the
        // drawer.
        Host.Step();
        Assert.Equal(new[] { tool }, s.inv.Items);
        Assert.Equal("Universal Knot Opening Tool", Assert.Single(GameObject.FindGameObjectsWithTag("ITEM IN DRAWER")).name);
        s.Skip();
        s.Skip();
        // The trade leaves KnotShopBoy at 3 and swaps in the closing tree.
        Assert.Equal(3, PlayerPrefs.GetInt("KnotShopBoy"));
        Assert.Same(done, keeper.d);

        s.RightClick(Object.FindObjectsOfType<KnotInteractable>().First(i => i.name == "Go to Main Street").gameObject);
        Assert.True(Host.RunUntil(() => World.ActiveScene == "Night Street", 5));
        // Leaving the shop saves clamX 3.68, the value the back-from-the-shop street test starts
        // from.
        Assert.Equal(3.68f, PlayerPrefs.GetFloat("clamX"));
    }

    // ---- Night apartment ----

    NightBuildingClam building;
    /// <summary>
    /// Set by NightApartment so the tests can reach the scene script, the cop and the screens it
    /// builds.
    /// </summary>
    NightBuildingInteractable cop;
    GameObject interactables, knotSprite, knifeScreen, afterKnifeScreen, ropeOnGround;

    Stage NightApartment(Dialogue copTree, Dialogue d1 = null, Dialogue d2 = null, Dialogue afterKnife = null, string[] knifeTalk = null, params GameObject[] held)
    {
        Host.AddScene("Night Street", null);
        Stage s = Stage.Build("Night Apartment", typeof(NightBuildingClam), typeof(NightBuildingManager), typeof(NightBuildingInteractable), -2, -4);
        // A SteamScript is present so medal unlocks can be read from SteamScript.Unlocked.
        World.Add<SteamScript>("Steam");
        s.inv.Items.AddRange(held);
        // The inventory gets an audio source with a clip so the code-found sound can be checked as
        // playing.
        World.Set(s.inv.gameObject.AddComponent<AudioSource>(), ("clip", World.Clip("code found")));
        building = (NightBuildingClam)s.clam;
        GameObject criminal = World.Add<Animator>("Criminal").gameObject;
        // The cop stays out of the hidden interactables: the knife talk is placed over him.
        cop = Policeman(s, "Policeman", 2, copTree, criminal);
        // The knot and the first street exit sit under Interactables, which the book and knife
        // screens switch off as one.
        interactables = World.Obj("Interactables");
        var knot = s.Thing("Knot", -5, "EXAMINE", monologue: new[] { "+What a knot." });
        knot.transform.SetParent(interactables.transform);
        s.Thing("Go to Main Street", -7, "EXAMINE").transform.SetParent(interactables.transform);
        knotSprite = World.Obj("Knot on the cop");
        knifeScreen = World.Obj("Knife Screen");
        // The talks of the two screens start the frame a screen is shown: their objects stay active (started) outside it.
        var knifeDial = s.Thing("Knife Talk", 0, "Untagged", monologue: knifeTalk ?? new[] { "=Hm?" });
        afterKnifeScreen = World.Obj("After Knife Screen");
        var cop2 = Policeman(s, "Freed Cop", 3, null, criminal);
        s.Thing("Go to Main Street", -7, "EXAMINE").transform.SetParent(afterKnifeScreen.transform);
        ropeOnGround = World.Obj("Rope on ground");
        GameObject bookScreen = World.Obj("Book Screen"), arrow = World.Obj("Back Arrow");
        // All four screens start inactive. The tests expect the book and knife steps to switch
        // them on.
        foreach (GameObject hidden in new[] { knifeScreen, afterKnifeScreen, bookScreen, arrow })
            hidden.SetActive(false);
        // The knot object fills both knot and knotInter, and the tool item is given as knifeItem.
        World.Set(building, ("cop", cop.gameObject), ("knot", knot.gameObject), ("knotInter", knot.gameObject), ("actualKnot", knotSprite),
            ("allInteractables", interactables), ("book", bookScreen), ("backArrow", arrow), ("bookItem", book), ("knifeItem", tool),
            ("ropeItem", rope), ("ropeOnGround", ropeOnGround), ("d1", d1), ("d2", d2), ("knifeScreen", knifeScreen),
            ("knifeScreenDial", knifeDial.gameObject), ("afterKnifeScreen", afterKnifeScreen), ("afterKnifeD1", afterKnife),
            ("cop2", cop2.gameObject), ("copArm", World.Add<Animator>("Cop Arm").gameObject),
            ("criminalArm", World.Add<Animator>("Criminal Arm").gameObject), ("copCar", World.Add<Animator>("Cop Car").gameObject),
            ("fullCop", World.Obj("Full Cop")), ("fullCriminal", World.Obj("Full Criminal")),
            ("temp", s.player.GetComponent<NightBuildingInteractable>()),
            ("requiredItems", new[] { World.Item("Floor Plans"), World.Item("Crowbar"), World.Item("Flashlight"), cop.gameObject }));
        Host.Step();
        return s;
    }

    static NightBuildingInteractable Policeman(Stage s, string name, float x, Dialogue tree, GameObject criminal)
    {
        // Marks the NPC animated, points its cop field at itself and its criminal field at the
        // shared Criminal animator.
        var c = (NightBuildingInteractable)s.Thing(name, x, "NPC", tree);
        World.Set(c, ("animated", true), ("cop", c.gameObject), ("criminal", criminal));
        return c;
    }

    /// <summary>
    /// Checks the base-layer state of the first animator with the given name.
    /// </summary>
    static bool Playing(string name, string state) => Object.FindObjectsOfType<Animator>().First(a => a.name == name).GetCurrentAnimatorStateInfo(0).IsName(state);

    [Fact]
    public void NightApartmentTheCopTheBookOnTheKnotAndNoLuckGivesMedal13()
    {
        Dialogue first = World.Tree(World.Node("0", new[] { "=Help! I'm tied up!", "+Hang tight, I'll see if I can figure something out." }));
        Dialogue afterBook = World.Tree(World.Node("0", new[] { "=Well?", "+This book is useless.", "=....................." }));
        Dialogue later = World.Tree(World.Node("0", new[] { "=No luck?" }));
        // Registers dropping the Book on the Knot as the combination named BookKnot.
        World.Combos(("Book", "Knot", null, "BookKnot"));
        Stage s = NightApartment(first, afterBook, later);
        TalkTo(s, cop, "Help! I'm tied up!");
        s.Skip();
        s.Skip();
        // The first cop talk saves TalkedToCop 1.
        Assert.Equal(1, PlayerPrefs.GetInt("TalkedToCop"));
        s.RightClick(building.knot);
        // The expected reply differs from the knot's own "What a knot." monologue.
        Assert.True(Host.RunUntil(() => s.Line == "I wouldn't even know how to start!", 5));
        s.Skip();
        s.Skip();

        s.inv.Items.Add(book);
        s.drawer.AddItem(book, true);
        s.drawer.CloseOrOpen();
        // The book is put in both the inventory and the drawer, and the drawer opened, so that its
        // item can be dragged onto the knot.
        World.Drag(GameObject.FindGameObjectsWithTag("ITEM IN DRAWER")[0], building.knot.transform.position);
        Assert.True(Host.RunUntil(() => building.book.activeSelf, 5));
        Assert.True(building.backArrow.activeSelf);
        // The book screen and back arrow show while the interactables and drawer are switched off.
        Assert.False(interactables.activeSelf || s.drawer.gameObject.activeSelf);

        // The back arrow restores the interactables and drawer and starts d1 at once.
        building.backArrowDown();
        Assert.Equal("Well?", s.Line);
        Assert.True(interactables.activeSelf && s.drawer.gameObject.activeSelf);
        s.Skip();
        s.Skip();
        s.Skip();
        Host.Step();
        // After d1 ends and a step runs, TalkedToCop and KnotShopBoy are both 2. The cop holds the
        // later tree and the knot sprite is destroyed.
        Assert.Equal(2, PlayerPrefs.GetInt("TalkedToCop"));
        Assert.Equal(2, PlayerPrefs.GetInt("KnotShopBoy"));
        Assert.Same(later, cop.d);
        Assert.True(knotSprite == null);

        TalkTo(s, cop, "No luck?");
        s.Skip();
        // Talking to the cop after this unlocks medal_13.
        Assert.Contains("medal_13", SteamScript.Unlocked);
    }

    [Fact]
    public void NightApartmentTheToolCutsTheKnotTheCodeIsFoundAndTheRopeLetsYouLeave()
    {
        // TalkedToCop 2 with the tool held is the state after the book scene and the trade.
        PlayerPrefs.SetInt("TalkedToCop", 2);
        Dialogue freed = World.Tree(World.Node("0", new[] { "=...", "=I'm free! I'm finally free!", "=Joink.", "=Aw.",
            "=Burglary, I'm one step closer!", "=The point is, cheese is the key.", "=Oh boy, a skip rope!" }));
        Stage s = NightApartment(null, afterKnife: freed, knifeTalk: new[] { "=Careful with that.", "=Yeah, they wouldn't scam you twice." }, held: tool);
        s.RightClick(building.knot);
        Assert.True(Host.RunUntil(() => s.Line == "Careful with that.", 5));
        // Right-clicking the knot opens the knife screen and its talk, with the interactables and
        // drawer switched off.
        Assert.True(knifeScreen.activeSelf);
        Assert.False(interactables.activeSelf || s.drawer.gameObject.activeSelf);
        s.Skip();
        s.Skip();
        // Two skips later the after-knife screen is up with the freed cop's tree, and the drawer
        // is back.
        Assert.Equal("I'm free! I'm finally free!", s.Line);
        Assert.True(afterKnifeScreen.activeSelf && s.drawer.gameObject.activeSelf);
        Assert.False(knifeScreen.activeSelf || interactables.activeSelf);
        s.Skip();
        Assert.True(Playing("Cop Arm", "PoliceArmUp"));
        s.Skip();
        Assert.True(Playing("Criminal Arm", "CriminalSad"));
        s.Skip();
        Assert.True(Playing("Cop Car", "copCar1"));
        // copCar1 is ended by playing copCar2 directly. One step later the full cop and criminal
        // are hidden.
        Object.FindObjectsOfType<Animator>().First(a => a.name == "Cop Car").Play("copCar2");
        Host.Step();
        Assert.False(building.fullCop.activeSelf || building.fullCriminal.activeSelf);
        s.Skip();
        Assert.True(Playing("Cop Car", "copCar10"));
        s.Skip();
        // This line saves Criminal, shows the password in the alert and plays the inventory's
        // sound.
        Assert.Equal("true", PlayerPrefs.GetString("Criminal"));
        Assert.Equal("Code discovered: 'Disagree, and then cheese.'", s.alert.Text.text);
        Assert.True(s.inv.GetComponent<AudioSource>().isPlaying);
        s.Skip();
        Assert.True(Playing("Cop Car", "copCar12"));
        // The rope then replaces the tool, and the rope on the ground is destroyed.
        Assert.Equal(new[] { rope }, s.inv.Items);
        Assert.True(ropeOnGround == null);

        // The exit under Interactables is inactive now, so the search finds only the one under the
        // after-knife screen.
        s.RightClick(Object.FindObjectsOfType<NightBuildingInteractable>().First(i => i.name == "Go to Main Street").gameObject);
        Assert.True(Host.RunUntil(() => World.ActiveScene == "Night Street", 5));
        // Leaving saves TalkedToCop 3 and clamX -5.55.
        Assert.Equal(3, PlayerPrefs.GetInt("TalkedToCop"));
        Assert.Equal(-5.55f, PlayerPrefs.GetFloat("clamX"));
    }
}
