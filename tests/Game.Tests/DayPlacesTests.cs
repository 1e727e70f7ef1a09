/*
 * Drives the first day's scenes as xUnit tests, one place at a time. Each place has a builder that
 * makes a Stage from that scene's clam, manager and interactable types, adds things to click, and
 * hands dialogue trees and GameObjects to the scene scripts by field name through World.Set. Each
 * builder first registers the scene its place leads to, so the final load can be seen. The tests
 * then step the host, right-click things, pick options and click past lines with Next. Along the
 * way they assert the shown line, object and animator states, PlayerPrefs, unlocked medals and, at
 * the end, the scene that gets loaded.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The places of the first day: the apartment, the office, the last cubicle, Sheryl's office, the bosses' hallway and
// office, and the evening with Pete.
public class DayPlacesTests : GameTest
{
    /// <summary>
    /// The current stage for every helper below; each builder replaces it, so the helpers act on
    /// whichever place was built last.
    /// </summary>
    Stage s;

    /// <summary>
    /// Thin wrappers over World that keep the dialogue tables short; Node makes a node with lines
    /// but no options, so nodes with options call World.Node directly.
    /// </summary>
    static Dialogue Talk(params DialogueNode[] nodes) => World.Tree(nodes);

    static DialogueNode Node(string id, params string[] lines) => World.Node(id, lines);

    // Reads the line to its end, then clicks on the floor to go on.
    void Next()
    {
        Host.Run(1.5f);
        s.Skip();
    }

    // An object of the place that only carries lines: no box to click, a TextPoint to speak from.
    T Lines<T>(string name, float x, Dialogue tree = null, params string[] monologue) where T : Component
    {
        GameObject go = World.Speaker(name, x, -2, box: false);
        // Wire attaches the component to the stage, then its d, monologue and targetPosition
        // fields are filled by name; the target is the speaker's own x at y -2. Every caller
        // passes either a tree or monologue lines, never both.
        return (T)World.Set(s.Wire(go.AddComponent<T>()), ("d", tree), ("monologue", monologue), ("targetPosition", new Vector3(x, -2, 0)));
    }

    /// <summary>
    /// Returns the object already inactive, so a test can see the scene switch it on; used for the
    /// door-opening sound, the phone screen and the remember object.
    /// </summary>
    static GameObject Off(string name)
    {
        GameObject go = World.Obj(name);
        go.SetActive(false);
        return go;
    }

    // ---------------------------------------------------------------- Apartment

    ApartmentInteractable door, phone, leave;
    GameObject knocking, doorSprite, opening, ring, screen;

    void Apartment()
    {
        // The outside scene is registered first, so the exit tests can see it become the active
        // scene.
        Host.AddScene("Outside Apartment Building", null);
        s = Stage.Build("Apartment", typeof(ApartmentClam), typeof(ApartmentManager), typeof(ApartmentInteractable));
        s.player.AddComponent<SpriteRenderer>();
        door = (ApartmentInteractable)s.Thing("Answer Door", 3, "EXAMINE");
        Component nat = s.Thing("Nat", 4, "NPC", Talk(
            World.Node("0", new[] { "=Hey! It's Nat.", "+Oh. Hi." }, World.Option("How are you?", "2"), World.Option("I have to go.", "1")),
            Node("1", "=See you around.", "+Bye!"),
            World.Node("2", new[] { "=Great!" }, World.Option("Link", "0"))));
        phone = (ApartmentInteractable)s.Thing("Phone", -4, "EXAMINE", monologue: new[] { "+My phone." });
        // Leave sits at x 9, one unit higher than the rest, and starts inactive;
        // MorningThroughTheCall asserts it appears only once the first call is over.
        leave = (ApartmentInteractable)s.Thing("Leave", 9, "EXAMINE", y: -1);
        leave.gameObject.SetActive(false);
        doorSprite = World.Obj("Door");
        knocking = World.Obj("Knocking");
        opening = Off("Door Opening");
        opening.AddComponent<AudioSource>();
        ring = World.Obj("Phone Ring");
        // The ring's AudioSource starts disabled, and the tests take its becoming enabled as the
        // sign that the phone rings.
        ring.AddComponent<AudioSource>().enabled = false;
        screen = Off("Phone Screen");
        GameObject black = World.Obj("Black");
        black.AddComponent<SpriteRenderer>().color = new Color(0, 0, 0, 0);
        // Hands ApartmentClam every prop by field name; the sitting-up line and Nat's parting
        // lines are monologue-only speakers at x 0, and both phone talks speak from the phone's x
        // of -4.
        World.Set(s.clam, ("layingDownBoi", World.Obj("Laying")), ("sittingUpBoi", World.Obj("Sitting")),
            ("sittingUpDialogue", Lines<ApartmentInteractable>("SittingUp", 0, null, "+Ugh. Morning.").gameObject),
            ("Door", doorSprite), ("KnockingSound", knocking), ("Nat", nat.gameObject), ("DoorOpeningSound", opening),
            ("NatLeave", Lines<ApartmentInteractable>("NatLeave", 0, null, "+What a weird guy.", "+Okay. Stay positive.").gameObject),
            ("phoneDialogue1", Lines<ApartmentInteractable>("PhoneDialogue1", -4, Talk(Node("0", "=Hello, it's Pete.", "=Cafe at noon?", "+Sounds good."))).gameObject),
            ("phoneDialogue2", Lines<ApartmentInteractable>("PhoneDialogue2", -4, Talk(Node("0", "=What now?", "+Bye."))).gameObject),
            ("phoneRing", ring), ("phone", phone.gameObject), ("phoneScreen", screen), ("leaveDoor", leave.gameObject),
            ("black", black), ("ClamPoint", World.Obj("ClamPoint")));
    }

    // Wakes up, answers the door, talks to Nat until "Bye!", hears Nat's parting lines, answers the phone.
    void MorningThroughTheCall()
    {
        Host.Step();
        // The wake-up line is checked with Equal after a fixed 3.8 s rather than with RunUntil, so
        // the scene must already show it by then.
        Host.Run(3.8f);
        Assert.Equal("Ugh. Morning.", s.Line);
        Next();
        s.RightClick(door.gameObject);
        // Clicking the door hides the door sprite and the knocking and switches on the opening
        // sound before Nat's first line, as the three asserts below check.
        Assert.True(Host.RunUntil(() => s.Line == "Hey! It's Nat.", 5));
        Assert.False(doorSprite.activeSelf);
        Assert.False(knocking.activeSelf);
        Assert.True(opening.activeSelf);
        // Two clicks pass node 0's two lines and bring up the options; the choice then shows node
        // 1's first line at once, with no Next.
        Next();
        Next();
        World.Choose(s.content, "I have to go.");
        Assert.Equal("See you around.", s.Line);
        // Two more clicks read node 1 to its end. The door sprite is back right after, and Nat's
        // parting lines follow within 2 s.
        Next();
        Next();
        Assert.True(doorSprite.activeSelf);
        Assert.True(Host.RunUntil(() => s.Line == "What a weird guy.", 2));
        Next();
        Assert.Equal("Okay. Stay positive.", s.Line);
        Next();
        // After the parting lines the phone rings within 2 s and is renamed, while the Leave door
        // stays hidden.
        Assert.True(Host.RunUntil(() => ring.GetComponent<AudioSource>().enabled, 2));
        Assert.Equal("Answer Phone", phone.name);
        Assert.False(leave.gameObject.activeSelf);

        // Answering shows the screen, turns the ring object off and sets the player's OnPhone
        // flag.
        s.RightClick(phone.gameObject);
        Assert.True(Host.RunUntil(() => s.Line == "Hello, it's Pete.", 5));
        Assert.True(screen.activeSelf);
        Assert.False(ring.activeSelf);
        Assert.True(s.player.GetComponent<Animator>().GetBool("OnPhone"));
        // Pete's call is one node of three lines, so three clicks end it: s.Line goes null, the
        // screen hides and Leave appears.
        Next();
        Next();
        Next();
        Assert.Null(s.Line);
        Assert.False(screen.activeSelf);
        Assert.True(leave.gameObject.activeSelf);
    }

    [Fact]
    public void ApartmentMorningGoesFromBedToTheDoorToThePhoneAndOut()
    {
        Apartment();
        MorningThroughTheCall();
        // After the first call the phone is named "Call Pete", which offers the callback tested
        // below.
        Assert.Equal("Call Pete", phone.name);
        s.RightClick(leave.gameObject);
        // Leaving must load the outside scene within 10 s and store its name in PlayerPrefs under
        // SavedScene.
        Assert.True(Host.RunUntil(() => World.ActiveScene == "Outside Apartment Building", 10));
        Assert.Equal("Outside Apartment Building", PlayerPrefs.GetString("SavedScene"));
    }

    // Pete can be called back once; after that the phone is only looked at, and the door still leads out.
    [Fact]
    public void ApartmentCallingPeteBackSilencesThePhone()
    {
        Apartment();
        MorningThroughTheCall();
        // The callback's first line shows at once, with no wait. Its node has two lines, so two
        // clicks end it.
        s.RightClick(phone.gameObject);
        Assert.Equal("What now?", s.Line);
        Assert.True(screen.activeSelf);
        Next();
        Next();
        // After the callback the phone's name is empty and OnPhone is cleared. A further click
        // gives the phone's plain monologue instead of a call.
        Assert.Equal("", phone.name);
        Assert.False(screen.activeSelf);
        Assert.False(s.player.GetComponent<Animator>().GetBool("OnPhone"));
        s.RightClick(phone.gameObject);
        Assert.Equal("My phone.", s.Line);
        Next();
        s.RightClick(leave.gameObject);
        Assert.True(Host.RunUntil(() => World.ActiveScene == "Outside Apartment Building", 10));
    }

    // ---------------------------------------------------------------- Office

    CubicleScript cub;
    Component plant, pete, deskPhone, exit;
    GameObject remember, handPhone;

    void Office()
    {
        Host.AddScene("Outside Cubicles", null);
        // No clam type is passed here; the player is built by hand below with CubicleScript on it,
        // and the phone, plant, Pete and exit are plain Interactables.
        s = Stage.Build("Office", null, typeof(DialogueManager), typeof(Interactable));
        // A SteamScript object is added so the medal can be read back through
        // SteamScript.Unlocked.
        World.Add<SteamScript>("Steam");
        GameObject player = World.Speaker("Clam", 0, -2, "Player", false);
        player.AddComponent<Animator>();
        cub = player.AddComponent<CubicleScript>();
        plant = s.Thing("Plant", -5, "EXAMINE", monologue: new[] { "+A plant." });
        deskPhone = s.Thing("Phone", 2, "EXAMINE", monologue: new[] { "+It's a phone." });
        exit = s.Thing("Exit", 6, "EXAMINE");
        // The exit starts hidden; MorningWithPete asserts that it appears once Pete's talk ends.
        exit.gameObject.SetActive(false);
        // Both of Pete's options lead to node 1, so the choice changes nothing later in the day.
        pete = s.Thing("Pete", -3, null, Talk(
            World.Node("0", new[] { "=Morning! The phones will ring today." }, World.Option("I'll answer them.", "1"), World.Option("Make me.", "1")),
            Node("1", "+Or I could just leave.", "=Don't think I wont try!")));
        remember = Off("Remember");
        handPhone = World.Obj("Hand Phone");
        GameObject tutorial = World.Obj("Tutorial");
        tutorial.AddComponent<Animator>();
        // The three calls are speakers at x 0 that carry only trees. Only the third branches, to
        // node 1 or node 2, and each branch is a single line.
        World.Set(cub, ("Phone", deskPhone.gameObject), ("pete", pete.gameObject), ("ExitButton", exit.gameObject), ("remember", remember),
            ("handPhone", handPhone), ("tutorial1", tutorial),
            ("PhoneConvers1", Lines<Interactable>("PhoneConvers1", 0, Talk(Node("0", "=Is this the pet shop?", "+No."))).gameObject),
            ("PhoneConvers2", Lines<Interactable>("PhoneConvers2", 0, Talk(Node("0", "=Hello?", "+Wrong number."))).gameObject),
            ("PhoneConvers3", Lines<Interactable>("PhoneConvers3", 0, Talk(
                World.Node("0", new[] { "=Bring me a pizza slice." }, World.Option("Sure.", "1"), World.Option("No.", "2")),
                Node("1", "+Alright. And I better get it, too."),
                Node("2", "+Not my job."))).gameObject),
            ("endLine", Lines<Interactable>("EndLine", 0, null, "+Time to go home.").gameObject));
    }

    /// <summary>
    /// The desk phone's Animator flag Ringing is the tests' signal that a call is waiting.
    /// </summary>
    bool Ringing => deskPhone.GetComponent<Animator>().GetBool("Ringing");

    // Looks at the plant, which sends for Pete, and hears Pete out.
    void MorningWithPete()
    {
        Host.Step();
        // Looking at the plant is what brings Pete. He may take up to 20 s to reach his first
        // line, and his Animator's inFrame flag is set while he talks.
        s.RightClick(plant.gameObject);
        Assert.Equal("A plant.", s.Line);
        Next();
        Assert.True(Host.RunUntil(() => s.Line == "Morning! The phones will ring today.", 20));
        Assert.True(pete.GetComponent<Animator>().GetBool("inFrame"));
        // One click passes node 0's only line to its options. After the choice, two clicks read
        // node 1's two lines; then Pete leaves the frame and the exit is shown.
        Next();
        World.Choose(s.content, "Make me.");
        Next();
        Next();
        Assert.False(pete.GetComponent<Animator>().GetBool("inFrame"));
        Assert.True(exit.gameObject.activeSelf);
    }

    // Waits for the ring, answers and ends the call, choosing where the call asks.
    void AnswerCall(string choice = null)
    {
        // Waits up to 16 s, which also covers the ten-second gap after a missed ring. Answering
        // sets inCall and shows the hand phone at once.
        Assert.True(Host.RunUntil(() => Ringing, 16));
        s.RightClick(deskPhone.gameObject);
        Assert.True(cub.inCall);
        Assert.True(handPhone.activeSelf);
        // Trace: a two-line call is Next, Next. The pizza call is Next to reach its options, then
        // Choose, then Next past the one-line reply. Either way, inCall is false after the second
        // Next.
        Next();
        if (choice != null)
            World.Choose(s.content, choice);
        Next();
        Assert.False(cub.inCall);
    }

    [Fact]
    public void OfficePeteThenThreeCallsThenExit()
    {
        Office();
        MorningWithPete();
        AnswerCall();
        AnswerCall();
        // No medal after two calls. The third call unlocks medal_14 and, with "Sure.", stores
        // PizzaBoy as float 1 and shows remember.
        Assert.Empty(SteamScript.Unlocked);
        AnswerCall("Sure.");
        Assert.Contains("medal_14", SteamScript.Unlocked);
        Assert.Equal(1f, PlayerPrefs.GetFloat("PizzaBoy"));
        Assert.True(remember.activeSelf);
        // The end-of-day line comes within 12 s of the last call. After it, a click on the exit
        // loads the next scene on the next frame.
        Assert.True(Host.RunUntil(() => s.Line == "Time to go home.", 12));
        Next();
        s.RightClick(exit.gameObject);
        Host.Step();
        Assert.Equal("Outside Cubicles", World.ActiveScene);
    }

    // An unanswered ring stops after five seconds and comes back ten seconds later; the silent phone is only looked
    // at. Turning the third caller down still gives the medal but no PizzaBoy.
    [Fact]
    public void OfficeMissedRingComesBackAndRefusingThePizzaLeavesPizzaBoyUnset()
    {
        Office();
        MorningWithPete();
        // The first ring must start within 11 s of Pete leaving, and 5.1 s later it must have
        // stopped.
        Assert.True(Host.RunUntil(() => Ringing, 11));
        Host.Run(5.1f);
        Assert.False(Ringing);
        // A click on the silent phone gives its monologue and starts no call.
        s.RightClick(deskPhone.gameObject);
        Assert.False(cub.inCall);
        Assert.Equal("It's a phone.", s.Line);
        Next();
        AnswerCall();
        AnswerCall();
        AnswerCall("No.");
        Assert.Contains("medal_14", SteamScript.Unlocked);
        // "No." leaves PizzaBoy at the float default of 0, and remember stays off.
        Assert.Equal(0f, PlayerPrefs.GetFloat("PizzaBoy"));
        Assert.False(remember.activeSelf);
    }

    // ---------------------------------------------------------------- Last cubicle

    GameObject[] shots;

    // The seated call: the caller's greeting branches on PizzaBoy (node 1 with it, node 10 without); then Pete. The
    // click on the greeting starts the branch and skips on at once, so a branch's first line is never seen.
    void LastCubicle()
    {
        Host.AddScene("beforeCredits", null);
        s = Stage.Build("LastCubicle", typeof(CubicleClam), typeof(CubicleManager), typeof(CubicleInteractable));
        // Six shot objects, each with an Animator. Entries 1 and 2 also feed the manager's
        // animators array.
        shots = new GameObject[6];
        for (int i = 0; i < shots.Length; i++)
        {
            shots[i] = World.Obj("Shot" + i);
            shots[i].AddComponent<Animator>();
        }
        // The caller's tree: node 0 greets, node 1 offers options leading to the one-line nodes 2
        // or 3, node 10 is the branch without PizzaBoy, and node 100 is the lunch question.
        var caller = Lines<CubicleInteractable>("Caller", 3, Talk(
            Node("0", "[= Snacky Bay Prime Mayonnaise, you’ve reached senior sales representative."),
            World.Node("1", new[] { "[= It's Pizza Boy.", "[= Where's my slice?" }, World.Option("It's coming.", "2"), World.Option("What slice?", "3")),
            Node("2", "[+ But I BETTER get it, too."),
            Node("3", "[+ ...He hung up."),
            Node("10", "[= Hello? Wrong number?", "[= Hello?", "[+ They hung up. "),
            Node("100", "[3 Lunch? What do you want?", "[+ Fruit pie.")));
        // colors, pitches and animators are three-entry arrays kept in step with each other. The
        // lunch line is expected in the third colour, (0, 1, 0, 1).
        World.Set(s.man, ("colors", new[] { Color.white, new Color(1, 1, 0, 1), new Color(0, 1, 0, 1) }), ("pitches", new[] { 1f, 1.2f, 0.8f }),
            ("animators", new[] { s.player.GetComponent<Animator>(), shots[1].GetComponent<Animator>(), shots[2].GetComponent<Animator>() }),
            ("Shots", shots));
        // The clam gets the caller as its interact object and shares the same shots array as the
        // manager.
        World.Set(s.clam, ("interact", caller.gameObject), ("Shots", shots));
    }

    [Fact]
    public void LastCubicleCallWithoutPizzaBoyThenPeteThenFruitPieEndsTheDay()
    {
        LastCubicle();
        Host.Step();
        // The greeting appears within 2 s without any click. s.Line keeps the space left after the
        // two-character prefix, and shot 3's Active flag is set.
        Assert.True(Host.RunUntil(() => s.Line != null, 2));
        Assert.Equal(" Snacky Bay Prime Mayonnaise, you’ve reached senior sales representative.", s.Line);
        Assert.True(shots[3].GetComponent<Animator>().GetBool("Active"));
        // One click jumps past node 10's first line to " Hello?", and shot 0 is turned off.
        Next();
        Assert.False(shots[0].activeSelf);
        Assert.Equal(" Hello?", s.Line);
        Next();
        Assert.Equal(" They hung up. ", s.Line);
        // Ending the call hides shot 4 and sets shot 3 to Idle. Shot 2 then comes into frame
        // within 4 s, and the lunch line follows within 3 s more.
        Next();
        Assert.False(shots[4].activeSelf);
        Assert.True(shots[3].GetComponent<Animator>().GetBool("Idle"));
        Assert.True(Host.RunUntil(() => shots[2].GetComponent<Animator>().GetBool("inFrame"), 4));
        Assert.True(Host.RunUntil(() => s.Line == " Lunch? What do you want?", 3));
        // The lunch line sets shot 5's Turned flag and is drawn in the third colours entry.
        Assert.True(shots[5].GetComponent<Animator>().GetBool("Turned"));
        Assert.Equal(new Color(0, 1, 0, 1), s.text.color);
        // Two clicks read both lunch lines. Both shots then play their smile states, and the
        // credits scene loads within 4 s.
        Next();
        Next();
        Assert.True(shots[2].GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("DumbSmilePete"));
        Assert.True(shots[5].GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("DumbSmile"));
        Assert.True(Host.RunUntil(() => World.ActiveScene == "beforeCredits", 4));
    }

    // A drawer item right-clicked in the seat is said by the clam's own interactable.
    [Fact]
    public void LastCubicleDrawerItemSaysItsMonologue()
    {
        LastCubicle();
        // The drawer item's line is expected with its leading space, the same as the caller's
        // lines.
        s.drawer.AddItem(World.Item("Photo", "[+ An old photo."), true);
        Host.Step();
        s.RightClick(GameObject.FindGameObjectWithTag("ITEM IN DRAWER"));
        Assert.Equal(" An old photo.", s.Line);
    }

    // The Office's PizzaBoy (a float) picks node 1; each of its endings has its own alert.
    [Theory]
    [InlineData("It's coming.", "Pizza Boy will now spend 100 hours a week waiting for his slice.")]
    [InlineData("What slice?", "Pizza Boy will never forget this.")]
    public void LastCubicleCallWithPizzaBoyEndsWithItsAlert(string answer, string alert)
    {
        // Set before the scene is built, so the value is already in place when the greeting
        // branches.
        PlayerPrefs.SetFloat("PizzaBoy", 1);
        LastCubicle();
        Host.Step();
        Assert.True(Host.RunUntil(() => s.Line != null, 2));
        // The click on the greeting lands on node 1's second line, because its first line is
        // skipped; one more click shows the two options.
        Next();
        Assert.Equal(" Where's my slice?", s.Line);
        Next();
        World.Choose(s.content, answer);
        // Each option leads to a one-line node, and clicking past it ends the call. This sets the
        // alert text and enables the alert's Animator, and the lunch line follows within 6 s.
        Next();
        Assert.Equal(alert, s.alert.Text.text);
        Assert.True(s.alert.GetComponent<Animator>().enabled);
        Assert.True(Host.RunUntil(() => s.Line == " Lunch? What do you want?", 6));
    }

    // ---------------------------------------------------------------- Sheryl's office

    SherylScreen sheryl;
    Component sherylNpc, bossDoor;
    GameObject shade;
    SherylManager sMan;

    void SherylsOffice()
    {
        Host.AddScene("Bosses Hallway", null);
        // playerX and the player's walk are checked in the first test: before any click, the
        // player reaches x 6.86 within 2 s.
        s = Stage.Build("Sheryl's Office", typeof(SherylScreen), typeof(SherylManager), typeof(SherylInteractable), playerX: 4);
        sheryl = (SherylScreen)s.clam;
        sMan = (SherylManager)s.man;
        // These colours are read back from sMan in the chain's last lines, for the mob boss, the
        // boss and Sheryl.
        World.Set(sMan, ("bossColor", new Color(1, 0, 0, 1)), ("mobbossColor", new Color(0, 0, 1, 1)), ("sherylColor", new Color(1, 0, 1, 1)));
        sherylNpc = s.Thing("Sheryl", 2, "NPC", Talk(
            World.Node("0", new[] { "=The boss is busy." }, World.Option("Can I go in?", "1"), World.Option("I'll wait.", "2")),
            Node("1", "=No.", "+Oh, alright, I guess I'll just have a seat."),
            Node("2", "+Oh, alright, I guess I'll just have a seat.")));
        bossDoor = s.Thing("Boss Door", -5, "EXAMINE", monologue: new[] { "+The boss's door." });
        shade = World.Obj("Shade");
        // Shade starts inactive with a transparent black sprite, and the stool chain turns it on
        // and off.
        shade.AddComponent<SpriteRenderer>().color = new Color(0, 0, 0, 0);
        shade.SetActive(false);
        GameObject bosMan = Lines<SherylInteractable>("BosMan", -4, null, "=Hello, darling.", "+smoochie smooch").gameObject;
        // Hands the clam every speaker of the chain, which runs through sitting dialogues 1 to 4
        // and then BosMan and BosMan2. It also gets the MobBoss speaker and two clips named stool
        // and boss.
        World.Set(sheryl, ("Sheryl", sherylNpc.gameObject), ("Shade", shade), ("BossDoor", bossDoor.gameObject), ("BosMan", bosMan),
            ("SittingDialogue1", Lines<SherylInteractable>("SittingDialogue1", 2, null, "=Try the stool.", "+Oh. Oh my.").gameObject),
            ("SittingDialogue2", Lines<SherylInteractable>("SittingDialogue2", 0, null,
                "=It was the single most comfortable stool he had ever sat on, and life would never become the same again.").gameObject),
            ("SittingDialogue3", Lines<SherylInteractable>("SittingDialogue3", 2, null, "=Comfy, right?", "+It is!").gameObject),
            ("SittingDialogue4", Lines<SherylInteractable>("SittingDialogue4", 0, null, "=Anyway, get on with it.").gameObject),
            ("BosMan2", Lines<SherylInteractable>("BosMan2", -4, null, "+Sheryl, send him in.", "=You heard the boss!").gameObject),
            ("MobBoss", World.Speaker("MobBoss", -6, -2, box: false)), ("m", World.Clip("stool", 60)), ("m2", World.Clip("boss", 60)));
    }

    /// <summary>
    /// The stage's music source; the tests read its clip name, isPlaying and volume.
    /// </summary>
    AudioSource Music => s.music.GetComponent<AudioSource>();

    [Fact]
    public void SherylsOfficeTalkSitAndTheStoolChainOpenTheBossDoor()
    {
        SherylsOffice();
        Host.Step();
        Assert.True(Host.RunUntil(() => s.player.transform.position.x == 6.86f, 2));
        s.RightClick(bossDoor.gameObject);
        Assert.True(Host.RunUntil(() => s.Line == "The boss's door.", 5));
        Next();
        s.RightClick(sherylNpc.gameObject);
        Assert.True(Host.RunUntil(() => s.Line == "The boss is busy.", 5));
        Next();
        World.Choose(s.content, "Can I go in?");
        Next();
        Assert.Equal("Oh, alright, I guess I'll just have a seat.", s.Line);
        Assert.True(Host.RunUntil(() => s.player.GetComponent<Animator>().GetBool("Sitting"), 3));
        Assert.Equal(0.4f, s.player.transform.position.x, 2);
        Next();

        // Sitting dialogue 1 has two lines. Once both are read, the stool clip plays, and dialogue
        // 2 follows within 6 s with Shade on.
        Assert.True(Host.RunUntil(() => s.Line == "Try the stool.", 4));
        Next();
        Next();
        Assert.Equal("stool", Music.clip.name);
        Assert.True(Music.isPlaying);
        Assert.True(Host.RunUntil(() => s.Line != null, 6));
        Assert.StartsWith("It was the single most comfortable stool", s.Line);
        Assert.True(shade.activeSelf);
        // Each click moves one line on. Shade is off through dialogue 3's two lines, on for
        // dialogue 4, and off again once the boss clip starts.
        Next();
        Assert.Equal("Comfy, right?", s.Line);
        Assert.False(shade.activeSelf);
        Next();
        Next();
        Assert.Equal("Anyway, get on with it.", s.Line);
        Assert.True(shade.activeSelf);
        Next();
        Assert.Equal("boss", Music.clip.name);
        Assert.False(shade.activeSelf);

        // BosMan's lines come within 5 s. The text colour follows the speaker: the mob boss colour
        // on BosMan's second line, the boss colour on BosMan2's first, and Sheryl's colour on its
        // second.
        Assert.True(Host.RunUntil(() => s.Line == "Hello, darling.", 5));
        Next();
        Assert.Equal("smoochie smooch", s.Line);
        Assert.Equal(sMan.mobbossColor, s.text.color);
        Next();
        Assert.Equal("Sheryl, send him in.", s.Line);
        Assert.Equal(sMan.bossColor, s.text.color);
        Next();
        Assert.Equal(sMan.sherylColor, s.text.color);
        // Once BosMan2 has been read, the boss door is named Enter, and a click on it loads the
        // hallway on the next frame.
        Next();
        Assert.Equal("Enter", bossDoor.name);
        s.RightClick(bossDoor.gameObject);
        Host.Step();
        Assert.Equal("Bosses Hallway", World.ActiveScene);
    }

    // Waiting instead of asking ends Sheryl's talk on the seat line itself: its end sends Clam to the stool.
    [Fact]
    public void SherylsOfficeWaitingAlsoSendsClamToTheStool()
    {
        SherylsOffice();
        Host.Step();
        s.RightClick(sherylNpc.gameObject);
        Assert.True(Host.RunUntil(() => s.Line == "The boss is busy.", 5));
        Next();
        World.Choose(s.content, "I'll wait.");
        Next();
        Assert.Null(s.Line);
        Assert.True(Host.RunUntil(() => s.player.GetComponent<Animator>().GetBool("Sitting"), 3));
        Assert.True(Host.RunUntil(() => s.Line == "Try the stool.", 4));
    }

    // ---------------------------------------------------------------- Bosses Hallway

    Component bobby, toOffice;

    // The hallway's choice buttons are made from a prefab and destroyed after use.
    void BossesHallway()
    {
        Host.AddScene("Bosses Office", null);
        s = Stage.Build("Bosses Hallway", typeof(bossesHallway), typeof(bossesHallwayManager), typeof(bossesHallwayInteractable));
        // The choice template is tagged Button and has a Label text child. After Host.Asset it is
        // not counted by HallwayChoices, which finds exactly two buttons in TalkToBobby.
        GameObject button = World.Obj("Choice", tag: "Button");
        button.AddComponent<Button>();
        World.Text("Label", parent: button);
        Host.Asset(button);
        GameObject boss = World.Speaker("Boss", 8, -2, box: false);
        bobby = s.Thing("Bobby", 4, "NPC", Talk(
            World.Node("0", new[] { "=I'm Bobby." }, World.Option("Who's in there?", "1"), World.Option("Bye.", "2")),
            Node("1", "=My brother.", "=He's a wrecking machine."),
            Node("2", "+Bye.")));
        // Bobby's buttonGameObject field gets the template his option buttons are made from.
        World.Set(bobby, ("buttonGameObject", button));
        toOffice = s.Thing("Go to Bosses Office", 8, "EXAMINE");
        World.Set(s.clam, ("Boss", boss), ("EntranceDialogue", Lines<bossesHallwayInteractable>("Entrance", 0, null, "+So this is where the bosses work.").gameObject));
    }

    /// <summary>
    /// Searches by tag on every read, so it reflects the buttons that exist right now.
    /// </summary>
    static GameObject[] HallwayChoices => GameObject.FindGameObjectsWithTag("Button");

    static void Pick(string label)
    {
        // Finds the button whose label matches and invokes its click directly; if no label
        // matches, Array.Find yields null and the call throws. The stepped frame lets the used
        // buttons go before callers check that none remain.
        System.Array.Find(HallwayChoices, b => World.Label(b) == label).GetComponent<Button>().onClick.Invoke();
        Host.Step();
    }

    void TalkToBobby(string choice)
    {
        s.RightClick(bobby.gameObject);
        Assert.True(Host.RunUntil(() => s.Line == "I'm Bobby.", 5));
        Next();
        // Expects the two labels in exactly this order, as the tag search returns them.
        Assert.Equal(new[] { "Who's in there?", "Bye." }, System.Array.ConvertAll(HallwayChoices, World.Label));
        Pick(choice);
        Assert.Empty(HallwayChoices);
    }

    [Fact]
    public void BossesHallwayEntranceThenBobbyThenTheBossesOffice()
    {
        BossesHallway();
        Host.Step();
        // The entrance line is shown on the first frame, without a click.
        Assert.Equal("So this is where the bosses work.", s.Line);
        Next();
        Assert.Null(s.Line);
        TalkToBobby("Who's in there?");
        // "Who's in there?" shows node 1's first line, and Next reaches the second.
        // InteractedWithBobby stays 0 until the talk ends and then reads 10.
        Next();
        Assert.Equal("He's a wrecking machine.", s.Line);
        Assert.Equal(0, PlayerPrefs.GetInt("InteractedWithBobby"));
        Next();
        Assert.Equal(10, PlayerPrefs.GetInt("InteractedWithBobby"));
        Assert.Null(s.Line);
        s.RightClick(toOffice.gameObject);
        Assert.True(Host.RunUntil(() => World.ActiveScene == "Bosses Office", 5));
    }

    // ---------------------------------------------------------------- Bosses Office

    [Fact]
    public void BossesOfficeTalkStartsByItselfAndWalkingOutFadesToTheCutscene()
    {
        Host.AddScene("FullCutscene", null);
        // Clam starts at x 2, y -4.77 and walks to x -2.63 within 2 s while the boss's first line
        // is up.
        s = Stage.Build("Bosses Office", typeof(BossScreen), typeof(BossManager), typeof(BossInteractable), playerX: 2, playerY: -4.77f);
        var boss = (BossInteractable)s.Thing("Boss", -5, "NPC", Talk(
            World.Node("0", new[] { "=So you're the new guy." }, World.Option("Yes, sir.", "1"), World.Option("Who, me?", "1")),
            Node("1", "=äYou're fired.", "=öJust kidding. Get out.")));
        // The boss's NPCTextColor must be the text colour of his lines.
        boss.NPCTextColor = new Color(1, 0, 0, 1);
        GameObject black = World.Obj("Black");
        black.AddComponent<SpriteRenderer>().color = new Color(0, 0, 0, 0);
        World.Set(s.clam, ("Boss", boss.gameObject), ("black", black));
        Host.Step();
        Assert.Equal("So you're the new guy.", s.Line);
        Assert.Equal(boss.NPCTextColor, s.text.color);
        // A skip on the first frame leaves the line in place; only after the walk does Next move
        // on.
        s.Skip();
        Assert.Equal("So you're the new guy.", s.Line);
        Assert.True(Host.RunUntil(() => s.player.transform.position.x == -2.63f, 2));
        Next();
        // Both options lead to node 1. The choice sets ClamSchocked for node 1's first line, and
        // the next click clears it.
        World.Choose(s.content, "Who, me?");
        Animator clamAnim = s.player.GetComponent<Animator>();
        Assert.True(clamAnim.GetBool("ClamSchocked"));
        Next();
        Assert.False(clamAnim.GetBool("ClamSchocked"));
        Next();
        // After node 1's second line the talk ends. Clam walks off to x -11 or less within 4 s,
        // the music drops below full volume, and the cutscene loads within 5 s more.
        Assert.Null(s.Line);
        Assert.True(Host.RunUntil(() => s.player.transform.position.x <= -11, 4));
        Assert.True(Music.volume < 1);
        Assert.Equal("Bosses Office", World.ActiveScene);
        Assert.True(Host.RunUntil(() => World.ActiveScene == "FullCutscene", 5));
    }

    // ---------------------------------------------------------------- Pete

    GameObject[] parts;
    Component peteNpc;
    GameObject copCar;

    void PetesPlace()
    {
        Host.AddScene("Last Scene", null);
        s = Stage.Build("Pete", typeof(PeteClam), typeof(PeteManager), typeof(PeteInteractable));
        // A SteamScript object is added so medal_12 can be read from SteamScript.Unlocked.
        World.Add<SteamScript>("Steam");
        s.player.AddComponent<SpriteRenderer>();
        // Node 0 ends on two lines the test never clicks past. Node 100 holds the seven lines that
        // the later clicks walk through.
        peteNpc = s.Thing("Pete", 3, "NPC", Talk(
            Node("0", "=You look tired.", "+I won’t be able to sleep until I’ve got it all figured out.", "=...", "=Hm."),
            Node("100", "=Maybe I can help.", "=Here, let me show you something.", "+Where are you going?",
                "=It might be. Found it at the office this morning.", "+I mean, the mob? Conspiracies like this?",
                "=You know me, dude. I say leave it.", "+That’ll get ya killed.")));
        // Four parts: part 2 has an Animator, and part 3 starts hidden and is shown when the talk
        // ends.
        parts = new GameObject[4];
        for (int i = 0; i < parts.Length; i++)
            parts[i] = World.Obj("Part" + i);
        parts[2].AddComponent<Animator>();
        parts[3].SetActive(false);
        copCar = World.Obj("Cop Car");
        copCar.AddComponent<Animator>();
        GameObject black = World.Obj("Black");
        // Unlike the other scenes, this Black starts opaque.
        black.AddComponent<SpriteRenderer>().color = new Color(0, 0, 0, 1);
        // The sting clip is handed to the clam as its field a, and the test checks that it plays
        // after the talk.
        AudioSource sting = World.Obj("Sting").AddComponent<AudioSource>();
        sting.clip = World.Clip("sting", 5);
        World.Set(s.clam, ("Pete", peteNpc.gameObject), ("copCar", copCar), ("parts", parts), ("black", black), ("a", sting));
    }

    /// <summary>
    /// True when the object's Animator is in the named state on layer 0.
    /// </summary>
    static bool Playing(GameObject go, string state) => go.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName(state);

    [Fact]
    public void PeteSeatedTalkPlaysItsAnimationsUnlocksMedal12AndEndsInTheLastScene()
    {
        PetesPlace();
        Host.Step();
        // No line on the first frame; Pete's first line comes within 3 s.
        Assert.Null(s.Line);
        Assert.True(Host.RunUntil(() => s.Line == "You look tired.", 3));
        Next();
        Next();
        // The test stops clicking on "...", and node 100 still arrives within 4 s.
        Assert.Equal("...", s.Line);
        Assert.True(Host.RunUntil(() => s.Line == "Maybe I can help.", 4));
        Next();
        Assert.True(Playing(peteNpc.gameObject, "PeteUp"));
        Next();
        Assert.True(Playing(peteNpc.gameObject, "PeteBack"));
        Next();
        Host.Step();
        Assert.True(parts[2].activeSelf);
        Assert.False(parts[0].activeSelf);
        Assert.False(s.player.GetComponent<SpriteRenderer>().enabled);
        Next();
        Host.Step();
        Assert.True(parts[0].activeSelf);
        Assert.False(parts[2].activeSelf);
        Next();
        Assert.True(Playing(peteNpc.gameObject, "handHover"));
        Assert.True(Playing(copCar, "carDriveAway"));
        // No medal on the seventh line. Its end unlocks only medal_12, shows part 3 and plays the
        // sting.
        Next();
        Assert.Empty(SteamScript.Unlocked);
        Next();
        Assert.Equal(new[] { "medal_12" }, SteamScript.Unlocked);
        Assert.True(parts[3].activeSelf);
        Assert.True(((PeteClam)s.clam).a.isPlaying);
        Assert.Null(s.Line);
        // No line comes back for a second, and the last scene loads within 3 s more.
        Host.Run(1);
        Assert.Null(s.Line);
        Assert.True(Host.RunUntil(() => World.ActiveScene == "Last Scene", 3));
    }

    // A drawer item right-clicked during the talk is said over Clam and pulls the drawer; then Pete starts over.
    [Fact]
    public void PeteDrawerItemIsSaidAndTheTalkStartsOver()
    {
        PetesPlace();
        s.drawer.AddItem(World.Item("Photo", "+An old photo."), true);
        Host.Step();
        Assert.True(Host.RunUntil(() => s.Line == "You look tired.", 3));
        // Clicking the item mid-talk replaces Pete's line with the item's and sets the drawer's
        // _IdleDown.
        s.RightClick(GameObject.FindGameObjectWithTag("ITEM IN DRAWER"));
        Assert.Equal("An old photo.", s.Line);
        Assert.True(s.drawer._IdleDown);
        Next();
        Assert.Equal("You look tired.", s.Line);
    }
}
