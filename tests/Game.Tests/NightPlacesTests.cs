/*
 * Plays six night scenes through the test host. Each builder stores the PlayerPrefs it needs, adds
 * the scenes an exit can load, builds that scene's Stage into the shared field s, and wires items,
 * things and dialogue trees into the clam by field name. The builders do not step the host, so
 * each test adds any inventory first and steps afterwards, which puts those items in place when
 * the scene starts. Tests then click, drag, right-click and wait for lines with Until and Past,
 * checking inventory and drawer, alerts, saved PlayerPrefs, animator flags, object states and the
 * active scene.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// The places of the club's back rooms and of the night: Backroom, Theatre, Real backroom, Night cafe,
// Middle of the game, Night alley.
public class NightPlacesTests : GameTest
{
    /// <summary>
    /// Stage shared by the helpers below; each builder replaces it.
    /// </summary>
    Stage s;

    /// <summary>
    /// Waits up to ten seconds for the exact line and, on failure, reports both the awaited line
    /// and the one shown.
    /// </summary>
    void Until(string line) => Assert.True(Host.RunUntil(() => s.Line == line, 10), "waited for \"" + line + "\", saw \"" + s.Line + "\"");

    // Waits for the line, then clicks past it.
    void Past(string line)
    {
        Until(line);
        s.Skip();
    }

    // ---------- Backroom ----------

    BackClam back;
    BackInteractable door;
    GameObject tut, goBack, table, drink, gangsters, doorShut, doorOpen, lighterThing, lighter;
    /// <summary>
    /// Drink, moustache, lighter fluid and the spiked drink made by combining the first two; the
    /// tests hold only the first three.
    /// </summary>
    GameObject[] req;

    /// <summary>
    /// Stores clamX -2, adds Theatre and RealBackroom, and builds the room with a Door NPC at x
    /// -0.7, the table, the floor lighter and gangsters at x 8. It also adds a hidden
    /// drink-on-table with a hidden Fire child, and the shut and open door sprites.
    /// </summary>
    void Backroom()
    {
        PlayerPrefs.SetFloat("clamX", -2);
        Host.AddScene("Theatre", null);
        Host.AddScene("RealBackroom", null);
        s = Stage.Build("Backroom", typeof(BackClam), typeof(BackManager), typeof(BackInteractable), -2, -4.155781f);
        req = new[] { World.Item("Drink", "+A drink."), World.Item("The Sledgehammer Moustache", "+A moustache."), World.Item("Lighter Fluid", "+Fluid."), World.Item("Spiked Drink", "+A spiked drink.") };
        lighter = World.Item("Lighter", "+My lighter.");
        // Drink on moustache gives the spiked drink, the spiked drink on the table gives the Beer
        // action, and the lighter on the drink gives Light On Fire.
        World.Combos(("Drink", "The Sledgehammer Moustache", req[3], null), ("Spiked Drink", "Table", null, "Beer"), ("Lighter", "Drink on table", null, "Light On Fire"));
        tut = World.Obj("Tutorial");
        tut.AddComponent<Animator>();
        tut.SetActive(false);
        goBack = s.Thing("Go to Theatre", 4.5f, "EXAMINE", monologue: new[] { "+Back to the show." }).gameObject;
        door = (BackInteractable)s.Thing("Door", -0.7f, "NPC", World.Tree(World.Node("0", new[] { "=Who's there?" })), y: 0);
        table = s.Thing("Table", 1, "EXAMINE", monologue: new[] { "+Their table." }).gameObject;
        lighterThing = s.Thing("Lighter on floor", 3, "EXAMINE", monologue: new[] { "+A lighter.", "+I should take it. Could come in handy." }).gameObject;
        // The drink on the table is built hidden but with its own collider, animator and
        // interactable, so it can take the lighter once shown.
        drink = World.Obj("Drink on table", 1, -1, "EXAMINE");
        World.Obj("Fire", 1, -1, parent: drink).SetActive(false);
        drink.AddComponent<BoxCollider2D>();
        drink.AddComponent<Animator>();
        World.Set(s.Wire(drink.AddComponent<BackInteractable>()), ("monologue", new[] { "+My drink is waiting." }), ("targetPosition", new Vector3(1, -1, 0)));
        drink.SetActive(false);
        gangsters = World.Obj("Gangsters", 8, -2.13f);
        gangsters.AddComponent<Animator>();
        doorShut = World.Obj("Door Shut");
        doorOpen = World.Obj("Door Open");
        doorOpen.SetActive(false);
        back = World.Set((BackClam)s.clam, ("reqItems", req), ("tut", tut), ("goBack", goBack), ("door", door), ("lighterItem", lighter),
            ("lighterObject", lighterThing), ("drink", drink), ("doorSprite1", doorShut), ("doorSprite2", doorOpen), ("gangsters", gangsters),
            ("door5", World.Tree(World.Node("0", new[] { "=What's that smell?", "+Get out, get out, get out!" }))),
            ("door6", World.Tree(World.Node("0", new[] { "+Coast is clear." }))));
    }

    /// <summary>
    /// With the three items held, the tutorial shows, the goBack exit is destroyed and the
    /// gangsters walk. Combining sets the tutorial's done flag, and placing the spiked drink shows
    /// the drink, stores drinkPlaced 1 and sets done2. Lighting it sets Burning, shows the fire and
    /// hides the tutorial. The door talks then open the door, change the drink's monologue and send
    /// the gangsters past x 12, and the door loads RealBackroom and saves it.
    /// </summary>
    [Fact]
    public void BackroomTutorialBeerAndFireSendTheGangstersOffAndOpenTheDoor()
    {
        Backroom();
        s.inv.Items.AddRange(req.Take(3));
        Host.Step(2);
        Assert.True(tut.activeSelf);
        // Unity's == reports a destroyed object as equal to null, so this checks that the exit was
        // destroyed.
        Assert.True(goBack == null);
        Assert.True(gangsters.GetComponent<Animator>().GetBool("Walking"));

        World.Drag(World.InDrawer("Drink"), World.InDrawer("The Sledgehammer Moustache").transform.position);
        Assert.Equal("Spiked Drink added to inventory.", s.alert.Text.text);
        Assert.True(tut.GetComponent<Animator>().GetBool("done"));

        World.Drag(World.InDrawer("Spiked Drink"), table.transform.position);
        Assert.True(drink.activeSelf);
        Assert.Equal(1, PlayerPrefs.GetInt("drinkPlaced"));
        Assert.True(tut.GetComponent<Animator>().GetBool("done2"));
        // Placing the spiked drink uses it up.
        Assert.DoesNotContain(req[3], s.inv.Items);

        // The lighter, taken from the floor before.
        s.inv.Items.Add(lighter);
        // The lighter goes into both the item list and the drawer, and a step follows before it is
        // dragged.
        s.drawer.AddItem(lighter, true);
        Host.Step();
        World.Drag(World.InDrawer("Lighter"), drink.transform.position);
        Assert.True(drink.GetComponent<Animator>().GetBool("Burning"));
        Assert.True(drink.transform.GetChild(0).gameObject.activeSelf);
        Assert.False(tut.activeSelf);

        // Two seconds on the clam walks to the door by itself and the gangsters are tricked.
        Past("What's that smell?");
        // By the first door line the clam stands at the door's x, -0.7.
        Assert.Equal(-0.7f, s.player.transform.position.x);
        Past("Get out, get out, get out!");
        Assert.False(doorShut.activeSelf);
        Assert.True(doorOpen.activeSelf);
        Assert.Equal("+Worked like a charm. Smells like something else. I think.", drink.GetComponent<BackInteractable>().monologue[0]);
        Past("Coast is clear.");
        Assert.True(gangsters.transform.position.x > 12);
        Host.Step();

        s.RightClick(door.gameObject);
        Host.Step();
        Assert.Equal("RealBackroom", World.ActiveScene);
        Assert.Equal("RealBackroom", PlayerPrefs.GetString("SavedScene"));
    }

    /// <summary>
    /// While KnockingAnimation plays, a click leaves the line as it is. Once the animator is moved
    /// to ClamIdle, the click ends the talk, and the door's dialogue is then door3.
    /// </summary>
    [Fact]
    public void BackroomKnockingHoldsTheClicksAndTheDoorTalkMovesOn()
    {
        Backroom();
        // Both trees are set before the first step, so the talk and the swap use the test's own
        // dialogues.
        door.d = World.Tree(World.Node("0", new[] { "+Maybe I can trick them into leaving.", "=Get outta here!" }));
        Dialogue door3 = World.Tree(World.Node("0", new[] { "=Still here." }));
        back.door3 = door3;
        Host.Step();
        s.RightClick(door.gameObject);
        Past("Maybe I can trick them into leaving.");
        Animator anim = s.player.GetComponent<Animator>();
        Assert.True(anim.GetCurrentAnimatorStateInfo(0).IsName("KnockingAnimation"));
        Assert.Equal("Get outta here!", s.Line);

        // While the knock plays no click is taken; the controller's way back to idle lets them through.
        s.Skip();
        Assert.Equal("Get outta here!", s.Line);
        anim.Play("ClamIdle");
        s.Skip();
        Assert.Null(s.Line);
        Assert.Same(door3, door.d);
    }

    /// <summary>
    /// Right-clicking the lighter runs its two lines, then gives the item and its alert, stores
    /// lighterGet 1 and destroys the floor object. The goBack exit then loads Theatre and stores
    /// clamX 7.56.
    /// </summary>
    [Fact]
    public void BackroomLighterIsTakenOnceAndTheGoBackExitLoadsTheTheatre()
    {
        Backroom();
        Host.Step();
        s.RightClick(lighterThing);
        Past("A lighter.");
        Past("I should take it. Could come in handy.");
        Assert.Equal(new[] { lighter }, s.inv.Items);
        Assert.NotNull(World.InDrawer("Lighter"));
        Assert.Equal("Lighter added to inventory.", s.alert.Text.text);
        Assert.Equal(1, PlayerPrefs.GetInt("lighterGet"));
        Assert.True(lighterThing == null);
        Assert.Null(s.Line);

        s.RightClick(goBack);
        Assert.True(Host.RunUntil(() => World.ActiveScene == "Theatre", 5));
        Assert.Equal(7.56f, PlayerPrefs.GetFloat("clamX"));
    }

    /// <summary>
    /// With drinkPlaced and lighterGet stored before the build, the drink shows at once and the
    /// lighter is the only inventory item and drawer entry. The floor lighter is gone, the tutorial
    /// stays hidden, and goBack remains.
    /// </summary>
    [Fact]
    public void BackroomReloadKeepsThePlacedDrinkAndTheTakenLighter()
    {
        PlayerPrefs.SetInt("drinkPlaced", 1);
        PlayerPrefs.SetInt("lighterGet", 1);
        Backroom();
        s.inv.Items.AddRange(req.Take(3));
        s.inv.Items.Add(lighter);
        Host.Step(2);
        Assert.True(drink.activeSelf);
        Assert.Equal(new[] { lighter }, s.inv.Items);
        // Drawer entries are found by their tag, so this lists every item the drawer shows.
        Assert.Equal(new[] { "Lighter" }, GameObject.FindGameObjectsWithTag("ITEM IN DRAWER").Select(g => g.name));
        Assert.True(lighterThing == null);
        Assert.False(tut.activeSelf);
        Assert.True(goBack != null);
    }

    // ---------- Theatre ----------

    TheatreInteractable crowd;
    GameObject matches;
    GameObject[] exits;
    Dialogue crowdTalk, crowdAgain;
    AudioSource music;

    /// <summary>
    /// Stores clamX and TalkedToBartender, adds InsideClub and Backroom, and starts a 60 s music
    /// clip. It builds the crowd NPC at x -3 with a hush line, two exits and a Thoughts
    /// interactable, and gives the clam the two crowd trees and three colours.
    /// </summary>
    void Theatre(float clamX)
    {
        PlayerPrefs.SetFloat("clamX", clamX);
        PlayerPrefs.SetString("TalkedToBartender", "true");
        Host.AddScene("InsideClub", null);
        Host.AddScene("Backroom", null);
        s = Stage.Build("Theatre", typeof(TheatreClam), typeof(TheatreManager), typeof(TheatreInteractable), -6, -4.44f);
        music = s.music.GetComponent<AudioSource>();
        music.clip = World.Clip("show", 60);
        music.Play();
        matches = World.Item("Matches", "+Matches.");
        crowdTalk = World.Tree(World.Node("0", new[] { "=And the place is packed! Like sardines in a can!", "+Could you spare a light?", "=Ah, fine! Maybe this will make you lighten up!", "+Sorry." }));
        crowdAgain = World.Tree(World.Node("0", new[] { "=Enjoy the show." }));
        crowd = (TheatreInteractable)s.Thing("Crowd", -3, "NPC", World.Tree(World.Node("0", new[] { "=Shh!" })));
        exits = new[] { s.Thing("Go to bar", -7.5f, "EXAMINE", monologue: new[] { "+Back to the bar." }).gameObject,
            s.Thing("Go Backstage", 7, "EXAMINE", monologue: new[] { "+Backstage." }).gameObject };
        GameObject interObj = World.Obj("Thoughts");
        s.Wire(interObj.AddComponent<TheatreInteractable>());
        World.Set(s.clam, ("crowd", crowd.gameObject), ("Lighter", matches), ("d1", crowdTalk), ("d2", crowdAgain), ("interObj", interObj),
            ("c1", new Color(1, 0, 0, 1)), ("c2", new Color(0, 1, 0, 1)), ("c3", new Color(0, 0, 1, 1)));
    }

    /// <summary>
    /// After one step the crowd holds crowdTalk. The first line stops the dancing and the music,
    /// the third hands over the matches and switches the crowd to crowdAgain, and the last line
    /// brings dancing and music back.
    /// </summary>
    [Fact]
    public void TheatreCrowdStopsTheMusicAndHandsOverTheMatches()
    {
        Theatre(-7.56f);
        Host.Step();
        Assert.Same(crowdTalk, crowd.d);
        s.RightClick(crowd.gameObject);
        Past("And the place is packed! Like sardines in a can!");
        Assert.True(((TheatreClam)s.clam).StopDancing);
        Assert.False(music.isPlaying);
        Past("Could you spare a light?");
        Past("Ah, fine! Maybe this will make you lighten up!");
        Assert.Equal(new[] { matches }, s.inv.Items);
        Assert.NotNull(World.InDrawer("Matches"));
        Assert.Equal("Matches added to inventory.", s.alert.Text.text);
        Assert.Same(crowdAgain, crowd.d);
        Past("Sorry.");
        Assert.False(((TheatreClam)s.clam).StopDancing);
        Assert.True(music.isPlaying);
        Assert.Null(s.Line);
    }

    [Theory]
    [InlineData("Go to bar", "InsideClub")]
    [InlineData("Go Backstage", "Backroom")]
    public void TheatreExitsLoadTheirScenes(string exit, string scene)
    {
        Theatre(-7.56f);
        Host.Step();
        s.RightClick(exits.First(e => e.name == exit));
        Assert.True(Host.RunUntil(() => World.ActiveScene == scene, 10), World.ActiveScene);
    }

    /// <summary>
    /// ClamX 7.56 puts the clam past x 9, and it walks to x 5 within two seconds. With drinkPlaced
    /// 1 the crowd already holds crowdAgain, and the held drink is dropped, leaving only the
    /// matches.
    /// </summary>
    [Fact]
    public void TheatreFromTheBackroomWithTheMatchesEntersRightAndKeepsTheLaterTalk()
    {
        PlayerPrefs.SetInt("drinkPlaced", 1);
        Theatre(7.56f);
        GameObject drinkItem = World.Item("Drink", "+A drink.");
        s.inv.Items.AddRange(new[] { drinkItem, matches });
        Host.Step();
        Assert.True(s.player.transform.position.x > 9);
        Assert.Same(crowdAgain, crowd.d);
        Assert.Equal(new[] { matches }, s.inv.Items);
        Host.Run(2);
        Assert.Equal(5f, s.player.transform.position.x);

        // A drawer item is spoken for by the scene's own thought object.
        s.RightClick(World.InDrawer("Matches"));
        Assert.Equal("Matches.", s.Line);
        // The thought is said in white, not in one of the clam's three colours.
        Assert.Equal(Color.white, s.text.color);
    }

    // ---------- Real backroom ----------

    GameObject cabinet, desk, sign, black;

    /// <summary>
    /// Adds Rooftop and builds the room with the janitor's opening talk, a filing cabinet and a
    /// desk each given a lastLine, a sign at x 1 whose talk ends the scene, and a hidden black
    /// card.
    /// </summary>
    void RealBackroom()
    {
        Host.AddScene("Rooftop", null);
        s = Stage.Build("RealBackroom", typeof(RBackRoomClam), typeof(RBackRoomManager), typeof(RBackInteractable), -5, -2);
        GameObject initial = s.Thing("Janitor", 0, null, monologue: new[] { "=Who goes there?", "+Just a clam.", "+And I worked at a mayonnaise factory!" }).gameObject;
        // lastLine is the text of the thing's last monologue line without its '+' marker.
        cabinet = World.Set(s.Thing("Filing Cabinet", 3, "EXAMINE", monologue: new[] { "+Files.", "+Lots of files." }), ("lastLine", "Lots of files.")).gameObject;
        desk = World.Set(s.Thing("Desk", -3, "EXAMINE", monologue: new[] { "+A desk." }), ("lastLine", "A desk.")).gameObject;
        sign = s.Thing("Sign", 1, null, monologue: new[] { "+Wait, this is...", "=THE SNACKY BAY PRIME MAYONNAISE COMPANY RECORDS OFFICE." }).gameObject;
        black = World.Obj("Black");
        black.SetActive(false);
        World.Set(s.clam, ("initial", initial), ("endDialogue", sign), ("black", black));
    }

    void OpeningTalk()
    {
        Past("Who goes there?");
        Past("Just a clam.");
        Past("And I worked at a mayonnaise factory!");
        Assert.Null(s.Line);
    }

    /// <summary>
    /// Matches held on entry are cleared by the first step. Once both the cabinet and the desk are
    /// seen, the desk's last line walks the clam to the sign at x 1. The sign's talk then shows the
    /// black card and loads and saves Rooftop.
    /// </summary>
    [Fact]
    public void RealBackroomExaminingEverythingLeadsToTheEndTalkAndTheRooftop()
    {
        RealBackroom();
        s.inv.Items.Add(World.Item("Matches", "+Matches."));
        Host.Step();
        Assert.Empty(s.inv.Items);
        OpeningTalk();

        s.RightClick(cabinet);
        Past("Files.");
        Past("Lots of files.");
        Assert.Null(s.Line);
        s.RightClick(desk);
        Past("A desk.");

        // The last look leads on by itself to the end talk at the sign.
        Past("Wait, this is...");
        Assert.Equal(1f, s.player.transform.position.x);
        Until("THE SNACKY BAY PRIME MAYONNAISE COMPANY RECORDS OFFICE.");
        s.Skip();
        Assert.True(black.activeSelf);
        Assert.Equal("Rooftop", World.ActiveScene);
        Assert.Equal("Rooftop", PlayerPrefs.GetString("SavedScene"));
    }

    /// <summary>
    /// During the opening talk a right-click on the drawer item changes nothing, and _IdleDown
    /// stays false. After it, the item speaks in white and _IdleDown is true.
    /// </summary>
    [Fact]
    public void RealBackroomDrawerItemSpeaksOnlyOnceTheOpeningTalkIsOver()
    {
        RealBackroom();
        s.inv.Items.Add(World.Item("Business Card", "+My card. Clam, private eye."));
        Host.Step();
        Until("Who goes there?");
        s.RightClick(World.InDrawer("Business Card"));
        Assert.Equal("Who goes there?", s.Line);
        Assert.False(s.drawer._IdleDown);
        s.Skip();
        Past("Just a clam.");
        Past("And I worked at a mayonnaise factory!");

        s.RightClick(World.InDrawer("Business Card"));
        Assert.Equal("My card. Clam, private eye.", s.Line);
        Assert.Equal(Color.white, s.text.color);
        Assert.True(s.drawer._IdleDown);
        s.Skip();
        Assert.Null(s.Line);
    }

    // ---------- Night cafe ----------

    NightCafeInteractable billy;
    GameObject hook, storyCard, breakIn;
    GameObject[] cafeExits;
    GameObject[] loot;

    /// <summary>
    /// Stores clamX and adds the four scenes the cafe can lead to. It builds Billy at x 0 with his
    /// story talk, a hidden story card, a Back Window break-in at x 5, two exits and a Thoughts
    /// interactable. The clam also gets the return talk at node 1000 and the required items: floor
    /// plans, hook, rope and the break-in thing last.
    /// </summary>
    void NightCafe(float clamX)
    {
        PlayerPrefs.SetFloat("clamX", clamX);
        foreach (string scene in new[] { "MiddleOfTheGame", "Night Street", "Night Alley", "BreakInCutscene1" })
            Host.AddScene(scene, null);
        s = Stage.Build("Night Cafe", typeof(NightCafeClam), typeof(NightCafeManager), typeof(NightCafeInteractable), clamX, -2);
        World.Add<SteamScript>("Steam");
        hook = World.Item("Hook", "+A hook.");
        loot = new[] { World.Item("Floor Plans", "+Plans."), hook, World.Item("Rope", "+Rope.") };
        billy = (NightCafeInteractable)s.Thing("Billy", 0, "NPC", World.Tree(World.Node("0", new[] { "=Hey, Clam.", "=Well, here’s what I know...",
            "=(SCREEN CUTS TO BLACK FOR A COUPLE SECONDS WITH THE TEXT CLAM MAN THEN PROCEEDED TO TELL BILLY THE STORY SO FAR)", "+Lastly, I need a hook." })));
        storyCard = World.Obj("Story So Far");
        storyCard.SetActive(false);
        breakIn = s.Thing("Back Window", 5, null, monologue: new[] { "+Time for a break-in." }).gameObject;
        cafeExits = new[] { s.Thing("Go to Main Street", 8, "EXAMINE", monologue: new[] { "+Out." }).gameObject,
            s.Thing("Go to Box Alley", -8, "EXAMINE", monologue: new[] { "+Out back." }).gameObject };
        GameObject temp = World.Obj("Thoughts");
        s.Wire(temp.AddComponent<NightCafeInteractable>());
        World.Set(s.clam, ("Billy", billy.gameObject), ("hookItem", hook), ("tellTheStory", storyCard), ("temp", temp),
            ("d1", World.Tree(World.Node("1000", new[] { "=Find it?", "+I did.", "=Sure thing, my dude." }))),
            ("requiredItems", loot.Append(breakIn).ToArray()));
    }

    /// <summary>
    /// Entering at -8.2, the clam walks to -6.53. Billy's talk shows the story card on its second
    /// line and hides it on its third. Its last line stores TalkedToBilly 1 and loads
    /// MiddleOfTheGame.
    /// </summary>
    [Fact]
    public void NightCafeBillyHearsTheStoryAndSendsTheClamForAHook()
    {
        NightCafe(-8.2f);
        Host.Step();
        // Exact float compare: passes only if the walk ends on exactly -6.53.
        Assert.True(Host.RunUntil(() => s.player.transform.position.x == -6.53f, 2));
        s.RightClick(billy.gameObject);
        Past("Hey, Clam.");
        Past("Well, here’s what I know...");
        Assert.True(storyCard.activeSelf);
        Past("(SCREEN CUTS TO BLACK FOR A COUPLE SECONDS WITH THE TEXT CLAM MAN THEN PROCEEDED TO TELL BILLY THE STORY SO FAR)");
        Assert.False(storyCard.activeSelf);
        Past("Lastly, I need a hook.");
        Assert.Equal(1, PlayerPrefs.GetInt("TalkedToBilly"));
        Assert.Equal("MiddleOfTheGame", World.ActiveScene);
    }

    /// <summary>
    /// With PrevScene MiddleOfTheGame and clamX -2.7, the clam walks to Billy at x 0. The node 1000
    /// talk then gives the hook and stores TalkedToBilly 2.
    /// </summary>
    [Fact]
    public void NightCafeBackFromTheMiddleOfTheGameBillyGivesTheHook()
    {
        PlayerPrefs.SetString("PrevScene", "MiddleOfTheGame");
        NightCafe(-2.7f);
        Host.Step();

        // The clam walks to Billy by itself; floor clicks don't turn it away.
        s.Skip(-6);
        Until("Find it?");
        Assert.Equal(0f, s.player.transform.position.x);
        Past("Find it?");
        Past("I did.");
        Past("Sure thing, my dude.");
        Assert.Equal(new[] { hook }, s.inv.Items);
        Assert.NotNull(World.InDrawer("Hook"));
        Assert.Equal("Hook added to inventory.", s.alert.Text.text);
        Assert.Equal(2, PlayerPrefs.GetInt("TalkedToBilly"));
        Assert.Null(s.Line);
    }

    /// <summary>
    /// Main Street saves clamX 19.3 before Night Street loads, and Box Alley saves -5 before Night
    /// Alley loads.
    /// </summary>
    [Theory]
    [InlineData("Go to Main Street", 19.3f, "Night Street")]
    [InlineData("Go to Box Alley", -5f, "Night Alley")]
    public void NightCafeExitsSaveTheSpawnAndLoadTheirScenes(string exit, float clamX, string scene)
    {
        NightCafe(-8.2f);
        Host.Step();
        s.RightClick(cafeExits.First(e => e.name == exit));
        Assert.True(Host.RunUntil(() => World.ActiveScene == scene, 10), World.ActiveScene);
        Assert.Equal(clamX, PlayerPrefs.GetFloat("clamX"));
    }

    /// <summary>
    /// Holding all three items unlocks medal_05 on the first step. The clam walks to the window at
    /// x 5 for the break-in line, and its click loads BreakInCutscene1.
    /// </summary>
    [Fact]
    public void NightCafeWithTheThreeItemsTheClamGoesToBreakIn()
    {
        NightCafe(-8.2f);
        s.inv.Items.AddRange(loot);
        Host.Step();
        Assert.Contains("medal_05", SteamScript.Unlocked);
        Until("Time for a break-in.");
        Assert.Equal(5f, s.player.transform.position.x);
        s.Skip();
        Assert.Equal("BreakInCutscene1", World.ActiveScene);
    }

    // ---------- Middle of the game ----------

    GameObject lady, secondLady, middle1, middle2, arm, findTheFish, fish, blackCard;

    // The old lady's scene: she is built before the clam, whose Start has her speak at once.
    T OldLady<T>(string[] first, string[] second, string[] third) where T : MonoBehaviour
    {
        Host.AddScene("Night Cafe", null);
        // No clam type is passed to the build; the clam script T is added below on its own Clam
        // object.
        s = Stage.Build("MiddleOfTheGame", null, typeof(OldLadyManager), typeof(OldLadyInteractable));
        lady = s.Thing("Old Lady", 2, null, monologue: first).gameObject;
        secondLady = s.Thing("Second Lady", 4, null, monologue: second).gameObject;
        GameObject last = s.Thing("Third Lady", 6, null, monologue: third).gameObject;
        middle1 = World.Obj("Middle Of The Game 1");
        middle1.SetActive(false);
        middle2 = World.Obj("Middle Of The Game 2");
        middle2.SetActive(false);
        blackCard = World.Obj("Black");
        arm = World.Obj("Arm");
        arm.AddComponent<Animator>();
        findTheFish = World.Obj("Find The Fish");
        fish = World.Obj("Fish", -4, 1, parent: findTheFish);
        fish.AddComponent<BoxCollider2D>();
        fish.AddComponent<FishScript>();
        findTheFish.SetActive(false);
        GameObject clam = World.Obj("Clam", -5, -2);
        clam.AddComponent<Animator>();
        // T picks which old-lady clam script runs; every variant gets the same fields.
        return World.Set(clam.AddComponent<T>(), ("firstDialogue", lady), ("secondDialogue", secondLady), ("thirdDialogue", last),
            ("middleOfTheGame1", middle1), ("middleOfTheGame2", middle2), ("Arm1", arm), ("FINDTHEFISH", findTheFish), ("BLACK", blackCard));
    }

    /// <summary>
    /// Shared lines: the opening, the find-the-fish prompt and the lines after the fish is found.
    /// </summary>
    static readonly string[] Opening = { "Hello there, dear.", "Welcome to the middle of the game." };
    static readonly string[] FindIt = { "So, here we are: Find the fish!" };
    static readonly string[] Found = { "You found it!", "Back to our regularly scheduled programming." };

    // Her lines start with a letter: no marker picks the speaker, and they type without throwing.
    [Fact]
    public void MiddleOfTheGameOldLadySendsTheClamToFindTheFishAndBackToTheCafe()
    {
        // After the opening, the first card shows and 3.1 s later gives way to the second. The
        // prompt shows the fish panel, and a click on the fish hides it. The found lines store
        // clamX -2.7 and PrevScene and load Night Cafe.
        OldLady<OldLadyMain>(Opening, FindIt, Found);
        Host.Step();
        Past("Hello there, dear.");
        Past("Welcome to the middle of the game.");
        Assert.True(middle1.activeSelf);
        Assert.Null(s.Line);
        Host.Run(3.1f);
        Assert.False(middle1.activeSelf);
        Assert.True(middle2.activeSelf);
        Assert.False(blackCard.activeSelf);
        Past("So, here we are: Find the fish!");
        Assert.True(findTheFish.activeSelf);
        Assert.Null(s.Line);

        Host.Click(fish.transform.position);
        Assert.False(findTheFish.activeSelf);
        Past("You found it!");
        Past("Back to our regularly scheduled programming.");
        Assert.Equal(-2.7f, PlayerPrefs.GetFloat("clamX"));
        Assert.Equal("Night Cafe", World.ActiveScene);
        Assert.Equal("MiddleOfTheGame", PlayerPrefs.GetString("PrevScene"));
    }

    /// <summary>
    /// OldLadyMain1 also puts the held hook in the drawer on the first step, then follows the same
    /// path to the cafe.
    /// </summary>
    [Fact]
    public void MiddleOfTheGameVariantFillsTheDrawerAndItsFishClickLeadsBackToTheCafe()
    {
        OldLady<OldLadyMain1>(Opening, FindIt, Found);
        s.inv.Items.Add(World.Item("Hook", "+A hook."));
        Host.Step();
        Assert.NotNull(World.InDrawer("Hook"));
        Past("Hello there, dear.");
        Past("Welcome to the middle of the game.");
        Host.Run(3.1f);
        Past("So, here we are: Find the fish!");
        Assert.True(findTheFish.activeSelf);
        Host.Click(fish.transform.position);
        Assert.False(findTheFish.activeSelf);
        Past("You found it!");
        Past("Back to our regularly scheduled programming.");
        Assert.Equal(-2.7f, PlayerPrefs.GetFloat("clamX"));
        Assert.Equal("Night Cafe", World.ActiveScene);
    }

    /// <summary>
    /// The arm flails after the first lady's first line and again after the second lady's second.
    /// The second lady shows after the first lady's talk, the first lady returns after "SO SICK!!",
    /// and the third talk follows.
    /// </summary>
    [Fact]
    public void MiddleOfTheGameFirstVariantHandsOverToTheSecondLadyAndBack()
    {
        OldLady<OldLadyScript>(new[] { "Welcome to my humble little boudoir.", "Here, have a look for yourself." },
            new[] { "Isn't it grand?", "But don’t take it from me.", "SO SICK!!" }, new[] { "Told you so." });
        Host.Step();
        Past("Welcome to my humble little boudoir.");
        Assert.True(arm.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("ArmFlailing"));
        // Playing Idle takes the arm out of the flail before the talk goes on.
        arm.GetComponent<Animator>().Play("Idle");
        Past("Here, have a look for yourself.");
        Assert.False(lady.activeSelf);
        Assert.True(secondLady.activeSelf);
        Past("Isn't it grand?");
        Past("But don’t take it from me.");
        Assert.True(arm.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("ArmFlailing"));
        Past("SO SICK!!");
        Assert.True(lady.activeSelf);
        Assert.False(secondLady.activeSelf);
        Until("Told you so.");
    }

    // ---------- Night alley ----------

    GameObject plans, alleyDesk, fireEscape, toCafe;
    GameObject[] alleyLoot;

    /// <summary>
    /// Stores clamX and adds LockPuzzle, BreakInCutscene1 and Night Cafe. It builds a desk at x 10,
    /// a plans-talk interactable targeting (12.4, -4), a fire escape at x 5 and a cafe exit, with
    /// hook, rope, plans and the fire escape as required items.
    /// </summary>
    void NightAlley(float clamX)
    {
        PlayerPrefs.SetFloat("clamX", clamX);
        foreach (string scene in new[] { "LockPuzzle", "BreakInCutscene1", "Night Cafe" })
            Host.AddScene(scene, null);
        s = Stage.Build("Night Alley", typeof(NightAlleyClam), typeof(NightAlleyManager), typeof(NightAlleyInteractable), 0, -4);
        World.Add<SteamScript>("Steam");
        plans = World.Item("Floor Plans", "+Plans.");
        alleyLoot = new[] { World.Item("Hook", "+A hook."), World.Item("Rope", "+Rope."), plans };
        alleyDesk = s.Thing("Desk", 10, "EXAMINE", monologue: new[] { "Just some old papers.", "+Not exactly sure what I was looking for, but whatever it was, I think I found it!" }).gameObject;
        GameObject planTalk = World.Obj("Plans Talk");
        World.Set(s.Wire(planTalk.AddComponent<NightAlleyInteractable>()), ("monologue", new[] { "+The floor plans to the entire SNACKY BAY PRIME MAYONNAISE Office Building(tm)!" }),
            ("targetPosition", new Vector3(12.4f, -4, 0)));
        fireEscape = s.Thing("Fire Escape", 5, null, monologue: new[] { "+Time for a break-in." }).gameObject;
        toCafe = s.Thing("Go to Cafe", -6, "EXAMINE", monologue: new[] { "+Back to the cafe." }).gameObject;
        World.Set(s.clam, ("floorPlanItem", plans), ("floorPlanDial", planTalk), ("desk", alleyDesk), ("requiredItems", alleyLoot.Append(fireEscape).ToArray()));
    }

    /// <summary>
    /// From clamX -5 the clam stays at -5, and the desk's two lines load LockPuzzle and save it.
    /// </summary>
    [Fact]
    public void NightAlleyTheDeskLeadsToTheLockPuzzle()
    {
        NightAlley(-5);
        Host.Step();
        Assert.Equal(-5f, s.player.transform.position.x);
        s.RightClick(alleyDesk);
        Past("Just some old papers.");
        Past("Not exactly sure what I was looking for, but whatever it was, I think I found it!");
        Assert.Equal("LockPuzzle", World.ActiveScene);
        Assert.Equal("LockPuzzle", PlayerPrefs.GetString("SavedScene"));
    }

    /// <summary>
    /// Entering at 12.4 with hook and rope, the plans talk plays, adds the plans and destroys the
    /// desk. The three items then unlock medal_05 and walk the clam to the fire escape.
    /// </summary>
    [Fact]
    public void NightAlleyBackFromThePuzzleTheFloorPlansMakeThreeItemsAndTheBreakInFollows()
    {
        NightAlley(12.4f);
        s.inv.Items.AddRange(alleyLoot.Take(2));
        Host.Step();
        Past("The floor plans to the entire SNACKY BAY PRIME MAYONNAISE Office Building(tm)!");
        Assert.Contains(plans, s.inv.Items);
        Assert.NotNull(World.InDrawer("Floor Plans"));
        Assert.Equal("Floor Plans added to inventory.", s.alert.Text.text);
        Assert.True(alleyDesk == null);

        Until("Time for a break-in.");
        Assert.Contains("medal_05", SteamScript.Unlocked);
        Assert.Equal(5f, s.player.transform.position.x);
        s.Skip();
        Assert.Equal("BreakInCutscene1", World.ActiveScene);
    }

    /// <summary>
    /// Entering at 12.41 with the plans already held, the desk is gone, the clam stays put and no
    /// talk starts. The cafe exit saves clamX 3.6.
    /// </summary>
    [Fact]
    public void NightAlleyGoBackFromThePuzzleHoldsNoTalkAndTheCafeExitSavesTheSpawn()
    {
        NightAlley(12.41f);
        s.inv.Items.Add(plans);
        Host.Step(3);
        Assert.True(alleyDesk == null);
        Assert.Equal(12.41f, s.player.transform.position.x);
        Assert.Null(s.Line);

        s.RightClick(toCafe);
        Assert.True(Host.RunUntil(() => World.ActiveScene == "Night Cafe", 10), World.ActiveScene);
        Assert.Equal(3.6f, PlayerPrefs.GetFloat("clamX"));
    }

    // A talk that the player opens: the bum's later line sounds at his own pitch, and a line with no marker follows.
    [Fact]
    public void NightAlleyTheOtherSpeakersLineAfterThePlayersOpeningSoundsAtItsPitch()
    {
        // SetDialogues is called directly with the bum as speaker, and skipSentence moves on to
        // the '=' line. A second in, the manager's pitch is expected within 0.03 of the bum's 0.6,
        // and the next skip shows the marker-less line as written.
        NightAlley(-5);
        var bum = (NightAlleyInteractable)s.Thing("Bum", -2, "NPC");
        bum.pitch = 0.6f;
        Host.Step();
        var man = (NightAlleyManager)s.man;
        man.SetDialogues(new[] { "+Evening.", "=Get lost.", "Go on, scram." }, bum.gameObject, s.player, bum);
        man.skipSentence();
        Host.Run(1);
        Assert.InRange(man.GetComponent<AudioSource>().pitch, 0.57f, 0.63f);
        man.skipSentence();
        Assert.Equal("Go on, scram.", s.Line);
    }

    /// <summary>
    /// The inventory option for the held hook is listed first, before the two node options.
    /// Choosing it goes straight to node 3 and clears the buttons.
    /// </summary>
    [Fact]
    public void NightAlleyAnInventoryChoiceBesideTheOptionsLeadsToItsNode()
    {
        NightAlley(-5);
        s.inv.Items.Add(alleyLoot[0]);
        DialogueNode ask = World.Node("0", new[] { "=What do you want?" }, World.Option("Who are you?", "1"), World.Option("Nothing.", "2"));
        ask.inventoryOptions.Add(new InventoryOption { itemName = "Hook", inGameName = "Show the hook", link = "3" });
        Component bum = s.Thing("Bum", -2, "NPC", World.Tree(ask, World.Node("1", new[] { "=Nobody." }), World.Node("2", new[] { "=Fine." }), World.Node("3", new[] { "=Nice hook!" })));
        Host.Step();
        s.RightClick(bum.gameObject);
        Past("What do you want?");
        Assert.Equal(new[] { "Show the hook", "Who are you?", "Nothing." }, World.Shown(s.content).Select(World.Label));
        World.Choose(s.content, "Show the hook");
        Assert.Equal("Nice hook!", s.Line);
        Assert.Empty(World.Shown(s.content));
    }
}
