/*
 * Drives four late scenes through the test host: a restaurant talk, a trap-room quiz, the showdown
 * ending and a puzzle board. Each builder adds the scene that can be loaded next, builds a Stage
 * from the scene's clam, manager and interactable types, wires fake objects into their fields by
 * name and steps the host once before returning. The builders keep the objects they make in
 * fields, so every test calls its builder first. Tests then run frames, click past lines with
 * Skip, choose options, drag notes or right-click things, and check the shown line, animator
 * states, active objects, medals and the active scene.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The restaurant, the trap room, the ending and the puzzle board.
public class LatePlacesTests2 : GameTest
{

    /// <summary>
    /// Looks only at base layer 0 of the animator and matches the state by name.
    /// </summary>
    static bool InState(Animator a, string state) => a.GetCurrentAnimatorStateInfo(0).IsName(state);

    /// <summary>
    /// Replaces any node actions with one "rac" action pointing at the given link, and returns the
    /// same node so the call can sit inside a tree; the question test uses it to name node 3 as
    /// where the talk goes once both questions are asked.
    /// </summary>
    static DialogueNode Rac(DialogueNode node, string link)
    {
        node.nodeActions = new[] { new NodeAction { action = "rac", link = link } };
        return node;
    }

    /// <summary>
    /// Single throws unless exactly one object carries the drawer tag, so the tests that use this
    /// hold exactly one item.
    /// </summary>
    static GameObject InDrawer() => GameObject.FindGameObjectsWithTag("ITEM IN DRAWER").Single();

    // ---- Restaurant ----

    GameObject[] shots, bosses;
    Animator[] voices;
    /// <summary>
    /// Four speaker colours: the talk test expects the text to take colors[0] on a [1] line and
    /// colors[1] on a [2] line.
    /// </summary>
    readonly Color[] colors = { new Color(1, 0, 0, 1), new Color(0, 1, 0, 1), new Color(0, 0, 1, 1), new Color(1, 1, 0, 1) };

    /// <summary>
    /// Builds the restaurant with seven voice animators, seven shot sprites and seven boss objects
    /// and hands them to the manager with the colours and pitches; the clam gets a Bosses NPC at x
    /// 3 holding the given talk. Held items go into the inventory before the first step so they can
    /// reach the drawer.
    /// </summary>
    Stage Restaurant(Dialogue talk, params GameObject[] held)
    {
        Host.AddScene("AfterRestaurant", null);
        Stage s = Stage.Build("Restaurant", typeof(RestaurantClam), typeof(RestaurantManager), typeof(RestaurantInteractable));
        s.inv.Items.AddRange(held);
        voices = Enumerable.Range(0, 7).Select(i => World.Add<Animator>("Voice" + i)).ToArray();
        shots = Enumerable.Range(0, 7).Select(i => World.Add<SpriteRenderer>("Shot" + i).gameObject).ToArray();
        // Slot 5 now holds the same object as voice 4, so showing that shot and playing voice 4
        // act on one object.
        shots[5] = voices[4].gameObject;    // Bob, whose smash the clicks wait for
        shots[6].GetComponent<SpriteRenderer>().color = new Color(0, 0, 0, 0);
        bosses = Enumerable.Range(0, 7).Select(i => World.Obj("Boss" + i)).ToArray();
        // Each pair names a manager field and the value put into it, so the strings must match the
        // field names exactly.
        World.Set(s.man, ("colors", colors), ("pitches", new[] { 1f, 1.2f, 0.8f, 1.5f }), ("animators", voices), ("bosses", bosses),
            ("Shots", new[] { World.Obj("Wide"), World.Obj("Close") }));
        World.Set(s.clam, ("interact", s.Thing("Bosses", 3, "NPC", talk).gameObject), ("Shots", shots));
        // One step lets the scene's first frame run before the test acts.
        Host.Step();
        return s;
    }

    /// <summary>
    /// Walks one node of five lines whose bracket tags pick the speaker, with [1] and [2] lines
    /// taking colours 0 and 1. The [7] line makes voice 0 angry and swaps boss 4 for boss 5, and
    /// the [3] line shows shot 4 and plays Bob's smash. The [4] line then swaps Bob for boss 6.
    /// </summary>
    [Fact]
    public void RestaurantTalkFollowsItsSpeakerTagsAndEndsInAfterRestaurant()
    {
        Stage s = Restaurant(World.Tree(World.Node("0", new[] {
            "[1]Well, well, well.", "[7] You dare come here?", "[2] But know this:", "[3][a] Enough!", "[b][4] no u" })));
        // The low-pass filter starts at 2500 Hz and is expected to be off once the first line
        // shows.
        Assert.Equal(2500f, s.music.GetComponent<AudioLowPassFilter>().cutoffFrequency);
        // 4.5 s in, no line is shown yet; the first line must then appear within one more second.
        Host.Run(4.5f);
        Assert.Null(s.Line);
        Assert.True(Host.RunUntil(() => s.Line == "Well, well, well.", 1));
        Assert.False(s.music.GetComponent<AudioLowPassFilter>().enabled);
        Assert.False(shots[0].activeSelf || shots[1].activeSelf);
        Assert.Equal(colors[0], s.text.color);
        // Three frames after the line starts, voice 0 is expected to be talking and boss 4 shown.
        Host.Step(3);
        Assert.True(voices[0].GetBool("Talking"));
        Assert.True(bosses[4].activeSelf && !bosses[5].activeSelf);
        s.Skip();
        Assert.Equal(" You dare come here?", s.Line);
        Assert.True(voices[0].GetBool("Angry") && bosses[5].activeSelf && !bosses[4].activeSelf);
        s.Skip();
        Assert.Equal(colors[1], s.text.color);
        Assert.True(bosses[0].activeSelf);
        s.Skip();
        Assert.True(shots[4].activeSelf);
        Assert.Equal(" Enough!", s.Line);
        Assert.True(voices[4].gameObject.activeSelf && !bosses[6].activeSelf);
        Assert.True(InState(voices[4], "BobSmash"));
        // While Bob's smash state plays, a click leaves the line as it is; playing BobIdle moves
        // the animator out of the smash so the next click is taken.
        s.Skip();
        Assert.Equal(" Enough!", s.Line);
        voices[4].Play("BobIdle");
        s.Skip();
        Assert.Equal(" no u", s.Line);
        Assert.True(bosses[6].activeSelf && !voices[4].gameObject.activeSelf);
        // The last click ends the talk, but the scene still reads Restaurant on that frame;
        // AfterRestaurant follows within two seconds.
        s.Skip();
        Assert.Equal("Restaurant", World.ActiveScene);
        Assert.True(Host.RunUntil(() => World.ActiveScene == "AfterRestaurant", 2));
    }

    /// <summary>
    /// Both options carry "remove", so each is dropped once chosen. After the second choice no
    /// options remain, and node 0's rac action jumps to node 3.
    /// </summary>
    [Fact]
    public void RestaurantMovesOnByItselfOnceEveryQuestionIsAsked()
    {
        Stage s = Restaurant(World.Tree(
            Rac(World.Node("0", new[] { "[1]Questions?" }, World.Option("Who are you?", "1", "remove"), World.Option("Why me?", "2", "remove")), "3"),
            World.Node("1", new[] { "[1]Your boss." }, World.Option("Link", "0")),
            World.Node("2", new[] { "[1]Why not?" }, World.Option("Link", "0")),
            World.Node("3", new[] { "[1]Enough questions." })));
        Assert.True(Host.RunUntil(() => s.Line == "Questions?", 6));
        s.Skip();
        World.Choose(s.content, "Who are you?");
        s.Skip();
        Assert.Equal("Questions?", s.Line);
        s.Skip();
        // After one choice two buttons are still shown, with image alphas 0.7 and 0.9 in that
        // order.
        Assert.Equal(new[] { 0.7f, 0.9f }, World.Shown(s.content).Select(b => b.GetComponent<Image>().color.a));
        World.Choose(s.content, "Why me?");
        s.Skip();
        s.Skip();
        Assert.Equal("Enough questions.", s.Line);
        Assert.Empty(World.Shown(s.content));
    }

    /// <summary>
    /// A right-click on the drawer item during a talk replaces the shown line with the item's
    /// monologue. The leading '+' of "+A key to somewhere." is not part of the shown text.
    /// </summary>
    [Fact]
    public void RestaurantRightClickOnADrawerItemSaysItsMonologue()
    {
        GameObject key = World.Item("Key", "+A key to somewhere.");
        Stage s = Restaurant(World.Tree(World.Node("0", new[] { "[1]Sit down.", "[1]We need to talk." })), key);
        Assert.True(Host.RunUntil(() => s.Line == "Sit down.", 6));
        s.RightClick(InDrawer());
        Assert.Equal("A key to somewhere.", s.Line);
    }

    // ---- Trap room ----

    TrapRoomClam trap;
    Animator youDied;

    /// <summary>
    /// Builds the trap room with an opening monologue at x -8 and the security AI at x 15, set to
    /// walk to (14, -2) and holding the given quiz. It also adds a way out at x 23, a You Died
    /// animator and a black image, and passes the player to the clam as temp.
    /// </summary>
    Stage TrapRoom(Dialogue ai)
    {
        Host.AddScene("Next Level", null);
        Stage s = Stage.Build("Trap Room", typeof(TrapRoomClam), typeof(TrapRoomManager), typeof(TrapRoomInteractable));
        var opening = s.Thing("Opening", -8, "Untagged", monologue: new[] { "+What is this place?" });
        var security = s.Thing("Security AI", 15, "NPC", ai);
        World.Set(security, ("animated", true), ("targetPosition", new Vector3(14, -2, 0)));
        youDied = World.Add<Animator>("You Died");
        trap = World.Set((TrapRoomClam)s.clam, ("startDialoge", opening.gameObject), ("AIGameObject", security.gameObject),
            ("end1", s.Thing("Way Out", 23, "Untagged").gameObject), ("YouDied", youDied.gameObject),
            ("black", World.Add<Image>("Black").gameObject), ("nextLevel", "Next Level"), ("temp", s.player));
        Host.Step();
        return s;
    }

    // The opening talk after the fade, then a walk to the right brings the clam to the AI.
    static void MeetTheAI(Stage s, string firstLine)
    {
        Assert.True(Host.RunUntil(() => s.Line == "What is this place?", 3));
        s.Skip();
        // The argument is an x position, not a count: the click sends the clam toward x 13, near
        // the AI at 15.
        s.Skip(13);
        Assert.True(Host.RunUntil(() => s.Line == firstLine, 6));
    }

    /// <summary>
    /// "A mollusc." links to node 1 and "A detective." to node 2; each test puts its reward or
    /// punishment talk at those ids.
    /// </summary>
    static DialogueNode Question(string id) =>
        World.Node(id, new[] { "=WHAT IS A CLAM?" }, World.Option("A mollusc.", "1"), World.Option("A detective.", "2"));

    /// <summary>
    /// With one right answer, correctAnswers reaches 1, and the next click shows the dagger alert
    /// together with node 3's CALCULATING. The verdict then comes from node 73, the only verdict
    /// node this tree defines.
    /// </summary>
    [Fact]
    public void TrapRoomARightAnswerIsRewardedAndTheVerdictLetsYouThrough()
    {
        Stage s = TrapRoom(World.Tree(Question("0"),
            World.Node("1", new[] { "=CORRECT.", "=PLEASE COLLECT YOUR REWARD AND PROCEED TO THE NEXT QUESTION." }, World.Option("Link", "3")),
            World.Node("2", new[] { "=NO." }),
            World.Node("3", new[] { "=CALCULATING." }),
            World.Node("73", new[] { "=...", "=PLEASE ENTER, AND KEEP NOT PAYING ATTENTION TO YOUR GENERAL SURROUNDINGS." })));
        MeetTheAI(s, "WHAT IS A CLAM?");
        s.Skip();
        World.Choose(s.content, "A mollusc.");
        s.Skip();
        Assert.Equal(1, trap.correctAnswers);
        // The reward alert and the next line arrive on the same click.
        s.Skip();
        Assert.Equal("Bronze Dagger of Strength (1) ADDED TO INVENTORY", s.alert.Text.text);
        Assert.Equal("CALCULATING.", s.Line);
        s.Skip();
        Assert.Equal("PLEASE ENTER, AND KEEP NOT PAYING ATTENTION TO YOUR GENERAL SURROUNDINGS.", s.Line);
        s.Skip();
        // The verdict's last click ends the talk, and Next Level loads within five seconds.
        Assert.Null(s.Line);
        Assert.True(Host.RunUntil(() => World.ActiveScene == "Next Level", 5));
    }

    /// <summary>
    /// Verdict node ids fall as right answers rise: 0 picks 74, 2 picks 73, 3 picks 72 and 4 picks
    /// 71. Each verdict opens with "...", which the single Skip clicks past.
    /// </summary>
    [Theory]
    [InlineData(0, "YOU DISGUST ME.")]
    [InlineData(2, "ADEQUATE.")]
    [InlineData(3, "GOOD.")]
    [InlineData(4, "EXCELLENT.")]
    public void TrapRoomTheVerdictFollowsTheNumberOfRightAnswers(int right, string verdict)
    {
        Stage s = TrapRoom(World.Tree(World.Node("0", new[] { "=CALCULATING." }),
            World.Node("74", new[] { "=...", "=YOU DISGUST ME." }), World.Node("73", new[] { "=...", "=ADEQUATE." }),
            World.Node("72", new[] { "=...", "=GOOD." }), World.Node("71", new[] { "=...", "=EXCELLENT." })));
        // Set before the meeting so the count is in place when CALCULATING is reached.
        trap.correctAnswers = right;
        MeetTheAI(s, "CALCULATING.");
        s.Skip();
        Assert.Equal(verdict, s.Line);
    }

    /// <summary>
    /// A wrong answer leads to the punishment node, whose clicks bring the 12-damage alert and then
    /// the You Died animation. Once that animation is moved to YouDiedDone, the quiz starts over at
    /// node 60.
    /// </summary>
    [Fact]
    public void TrapRoomTheWorstPunishmentKillsAndTheQuizRestartsAtNode60()
    {
        Stage s = TrapRoom(World.Tree(Question("0"),
            World.Node("2", new[] { "=ACCEPT YOUR PUNISHMENT AND PROCEED TO THE NEXT QUESTION.",
                "=ACCEPT YOUR PUNISHMENT AND PROCEED TO THE NEXT QUESTION!!!" }),
            World.Node("60", new[] { "=LET US TRY THAT AGAIN." })));
        MeetTheAI(s, "WHAT IS A CLAM?");
        s.Skip();
        World.Choose(s.content, "A detective.");
        s.Skip();
        Assert.Equal("SECURITY AI attacks BURGLAR CLAM for 12 DAMAGE.", s.alert.Text.text);
        s.Skip();
        Assert.True(InState(youDied, "YouDiedAnimation"));
        // A second later a click clears the line, but nothing new shows until the death animation
        // is done.
        Host.Run(1);
        s.Skip();
        Assert.Null(s.Line);
        youDied.Play("YouDiedDone");
        Host.Step();
        Assert.Equal("LET US TRY THAT AGAIN.", s.Line);
    }

    // ---- Ending ----

    GameObject[] endShots;
    Animator[] anims;
    Animator closeUp;
    GameObject playable;
    EndInteractable remote;
    showdownScript mixer;

    /// <summary>
    /// Builds the showdown with 22 shot sprites, of which only shot 0 is left active; shot 7 gets
    /// an animator and shot 21 a disabled audio source. It also adds 12 scene animators, a music
    /// object whose three audio sources showdownScript mixes, the playable clam at (-3, -3) with
    /// scale 1.7, and a Remote NPC at x 2 holding the optional remote talk.
    /// </summary>
    Stage Ending(Dialogue talk, Dialogue remoteTalk = null, params GameObject[] held)
    {
        Host.AddScene("LastCubicle", null);
        Stage s = Stage.Build("Showdown", typeof(EndClam), typeof(EndManager), typeof(EndInteractable));
        World.Add<SteamScript>("Steam");
        s.inv.Items.AddRange(held);
        s.player.AddComponent<CameraShakeTimer>();
        endShots = Enumerable.Range(0, 22).Select(i => World.Add<SpriteRenderer>("Shot" + i).gameObject).ToArray();
        endShots[7].AddComponent<Animator>();
        endShots[21].AddComponent<AudioSource>().enabled = false;
        // Skip(1) leaves shot 0 as the one shot shown at the start.
        foreach (GameObject shot in endShots.Skip(1))
            shot.SetActive(false);
        anims = Enumerable.Range(0, 12).Select(i => World.Add<Animator>("Anim" + i)).ToArray();
        GameObject music = World.Obj("Showdown Music");
        for (int i = 0; i < 3; i++)
            music.AddComponent<AudioSource>();
        mixer = music.AddComponent<showdownScript>();
        // Six white colours and five pitches of 1 keep colour and pitch out of the ending checks.
        World.Set(s.man, ("colors", Enumerable.Repeat(Color.white, 6).ToArray()), ("pitches", new[] { 1f, 1f, 1f, 1f, 1f }),
            ("animators", Enumerable.Range(0, 18).Select(i => World.Add<Animator>("Voice" + i)).ToArray()),
            ("Shots", new[] { World.Obj("Wide"), World.Obj("Close") }));
        playable = World.Obj("Playable Clam", -3, -3);
        playable.transform.localScale = new Vector3(1.7f, 1.7f, 1);
        playable.AddComponent<Animator>();
        remote = (EndInteractable)s.Thing("Remote", 2, "NPC", remoteTalk, y: -3);
        closeUp = World.Add<Animator>("Clam Close-up");
        World.Set(s.clam, ("interact", s.Thing("Bosses", 3, "NPC", talk).gameObject), ("remoteThing", remote.gameObject), ("Shots", endShots),
            ("clamAnim", closeUp), ("anims", anims), ("playableAnim", playable.GetComponent<Animator>()), ("playableClam", playable),
            ("ambience", World.Clip("ambience", 60)));
        Host.Step();
        return s;
    }

    /// <summary>
    /// Reads the three music source volumes in component order, for checks such as {1, 1, 0}.
    /// </summary>
    float[] Volumes() => mixer.GetComponents<AudioSource>().Select(a => a.volume).ToArray();

    /// <summary>
    /// Steps through the eight scripted lines. Two lines in, the third music layer is silent, and
    /// the ellipsis line unlocks medal_07. The clam then wakes and shot 0 starts to fade. The
    /// bulldozer rises, shakes the camera and sets the mixer to "000", then waves and leaves, and
    /// the camera is back at rest 3.1 s later. The crane finally leads on to node 41.
    /// </summary>
    [Fact]
    public void EndingTalkBringsTheBulldozerAndWaitsForItsWave()
    {
        // Stored before the build, so the value is in place from the scene's first frame.
        PlayerPrefs.SetInt("InteractedWithBobby", 10);
        Stage s = Ending(World.Tree(World.Node("0", new[] { "[1] Are you ready?", "[2] I should be. After all...", "[1]     ...     ",
            "[1] You’re dumb.", "[2] Get rid of it.", "[1] And I mean, that one there looks pretty menacing.",
            "[1] And even if you did, I’ve got plenty more!", "[2] Nothing personnel, kid." }),
            World.Node("41", new[] { "[1] Put me down!" })));
        Assert.Equal(" Are you ready?", s.Line);
        Assert.True(s.music.aud.isPlaying);
        s.Skip();
        s.Skip();
        Assert.Equal(new[] { 1f, 1f, 0f }, Volumes());
        s.Skip();
        Assert.Contains("medal_07", SteamScript.Unlocked);
        s.Skip();
        Assert.True(InState(closeUp, "ClamWakeUp"));
        Host.Step();
        Assert.True(endShots[0].GetComponent<SpriteRenderer>().color.a < 1);
        s.Skip();
        Assert.Equal(" Get rid of it.", s.Line);
        // Playing ClamAwake ends the wake-up state so the next click is taken, as BulldozerIdle
        // does below.
        closeUp.Play("ClamAwake");
        // The camera's rest position, compared once during the shake and again after it ends.
        Vector3 rest = s.cam.transform.position;
        s.Skip();
        Assert.True(InState(anims[0], "BulldozerUp"));
        Assert.True(endShots[21].GetComponent<AudioSource>().enabled);
        Assert.Equal("000", mixer.setting);
        Assert.NotEqual(rest, s.cam.transform.position);
        s.Skip();
        Assert.Equal(" And I mean, that one there looks pretty menacing.", s.Line);
        anims[0].Play("BulldozerIdle");
        s.Skip();
        Assert.True(InState(anims[0], "BulldozerWave"));
        s.Skip();
        Assert.Equal(" And even if you did, I’ve got plenty more!", s.Line);
        anims[0].Play("BulldozerIdle");
        s.Skip();
        Assert.True(InState(anims[0], "BulldozerAway"));
        // 3.1 s lets the shake end and the next line arrive without a click.
        Host.Run(3.1f);
        Assert.Equal(rest, s.cam.transform.position);
        Assert.Equal(" Nothing personnel, kid.", s.Line);
        s.Skip();
        Assert.True(InState(anims[2], "CranePickUp"));
        Assert.True(Host.RunUntil(() => s.Line == " Put me down!", 6));
    }

    // The first talk opens with lines that name no speaker: they type out, move on and end.
    [Fact]
    public void EndingAnUntaggedFirstLineTypesOutAndTheTalkEnds()
    {
        Stage s = Ending(World.Tree(World.Node("0", new[] { " Where am I?", " Anyone?" })));
        Assert.Equal(" Where am I?", s.Line);
        Host.Run(1);
        // During the typing, at least one one-shot clip is expected on the manager's audio source.
        Assert.True(Host.OneShots(s.man.GetComponent<AudioSource>()) > 0);
        s.Skip();
        Assert.Equal(" Anyone?", s.Line);
        s.Skip();
        Assert.Null(s.Line);
    }

    /// <summary>
    /// Once the first talk has ended, a right-click on the drawer item speaks its monologue, shown
    /// as written since it has no '+'.
    /// </summary>
    [Fact]
    public void EndingDrawerItemIsSaidBetweenTheScriptedTalks()
    {
        Stage s = Ending(World.Tree(World.Node("0", new[] { "[1] Are you ready?" })), null, World.Item("Photo", "Good times."));
        s.Skip();
        Assert.Null(s.Line);
        s.RightClick(InDrawer());
        Assert.Equal("Good times.", s.Line);
    }

    /// <summary>
    /// The first talk shows shots 7 and 12 and ends, and a drawer line can then be said and ended.
    /// A click at x 4.9 walks the clam there, and a right-click on the remote hides it and starts
    /// the remote talk with the pickup animation. The next clicks grow the clam to about 2.8 in
    /// scale and back to 1.7, then start the crane animations. Shot 12 gives way to 13 and then 14,
    /// and node 51 is reached with only the first music layer on.
    /// </summary>
    [Fact]
    public void EndingRemotePartWalksPicksUpTheRemoteAndPushesOnToTheNextTalk()
    {
        GameObject photo = World.Item("Photo", "Good times.");
        Stage s = Ending(World.Tree(World.Node("0", new[] { "[1] Have at you!", "[1] As it will you, duck!" }), World.Node("51", new[] { "[2] Whoa." })),
            World.Tree(World.Node("0", new[] { "[1] * click *", "[1] * click * ", "[1] * push *" })), photo);
        s.Skip();
        Assert.True(endShots[7].activeSelf);
        s.Skip();
        Assert.True(endShots[12].activeSelf);
        Assert.Null(s.Line);
        s.RightClick(InDrawer());
        Assert.Equal("Good times.", s.Line);
        s.Skip();
        Assert.Null(s.Line);

        s.Skip(4.9f);
        // Positions are floats, so arrival is checked within 0.001 of 4.9.
        Assert.True(Host.RunUntil(() => System.Math.Abs(playable.transform.position.x - 4.9f) < 0.001f, 3));
        s.RightClick(remote.gameObject);
        Assert.True(Host.RunUntil(() => s.Line == " * click *", 4));
        Assert.False(remote.gameObject.activeSelf);
        Animator clam = playable.GetComponent<Animator>();
        Assert.True(InState(clam, "PickingUpRemote"));
        s.Skip();
        Assert.Equal(" * click *", s.Line);
        clam.Play("HoldingRemote");
        s.Skip();
        // 1.2 s after each click the y scale is expected in its range: about 2.8 after this click
        // and near 1.7 after the next.
        Host.Run(1.2f);
        Assert.InRange(playable.transform.localScale.y, 2.8f, 2.85f);
        s.Skip();
        Host.Run(1.2f);
        Assert.InRange(playable.transform.localScale.y, 1.65f, 1.7f);
        s.Skip();
        Assert.True(InState(anims[6], "BGCraneAnim") && InState(anims[7], "CraneNIdle") && InState(clam, "IdleAnimation"));
        Assert.True(Host.RunUntil(() => endShots[13].activeSelf, 4));
        Assert.False(endShots[12].activeSelf);
        Assert.True(Host.RunUntil(() => s.Line == " Whoa.", 6));
        Assert.True(endShots[14].activeSelf && !endShots[13].activeSelf);
        Assert.Equal(new[] { 1f, 0f, 0f }, Volumes());
    }

    /// <summary>
    /// Node 0's one line unlocks medal_08, shows shot 15 and mutes the music, which is back at 1
    /// when node 52 starts. Each of the next two clicks unlocks medal_09 and medal_10, and the last
    /// click loads LastCubicle.
    /// </summary>
    [Fact]
    public void EndingAwardsMedals08To10AndEndsInTheLastCubicle()
    {
        Stage s = Ending(World.Tree(
            World.Node("0", new[] { "[1] He took a beating, and he flew off pretty far, but I’m sure he’s okay." }),
            World.Node("52", new[] { "[2] I- Um.", "[2] .... ", "[2] So what happens now?" })));
        s.Skip();
        Assert.Contains("medal_08", SteamScript.Unlocked);
        Assert.True(endShots[15].activeSelf);
        Assert.Equal(0f, s.music.aud.volume);
        Assert.True(Host.RunUntil(() => s.Line == " I- Um.", 6));
        Assert.Equal(1f, s.music.aud.volume);
        Assert.True(endShots[14].activeSelf && !endShots[15].activeSelf);
        s.Skip();
        Assert.Contains("medal_09", SteamScript.Unlocked);
        Assert.True(endShots[16].activeSelf);
        s.Skip();
        Assert.Contains("medal_10", SteamScript.Unlocked);
        s.Skip();
        Assert.True(Host.RunUntil(() => World.ActiveScene == "LastCubicle", 2));
    }

    // ---- Puzzle board ----

    static readonly string[] answers = { "Patrov", "Vinnie", "Sheamus", "Loud Mouth", "Anemoneasy", "Beefy Reef", "Mama Bass", "Golden Boy",
        "ICY", "Dicey", "Spicy", "Pricey", "Dinner", "Evening", "Morning", "Lunch" };
    GridPuzzle grid;
    GameObject[] cells;
    PostItNote[] notes;
    GameObject board, door;

    /// <summary>
    /// Builds the board room with thought, talk, win, close and wrong dialogue holders, an
    /// examinable board at x 4 and a door. It adds a 4 by 4 grid of cells, sixteen post-it notes
    /// named after the answers and laid in a row at y -4, six board buttons, and the grid puzzle
    /// over the four cell groups.
    /// </summary>
    Stage PuzzleRoom()
    {
        Host.AddScene("Act 3", null);
        Stage s = Stage.Build("Board", typeof(puzzleClam), typeof(puzzleManager), typeof(puzzleInteractable));
        s.player.AddComponent<SpriteRenderer>();
        var thoughts = s.Thing("Thoughts", -8, "Untagged", monologue: new[] { "+Time to think." });
        var talk = s.Thing("Board Talk", -8, "Untagged", World.Tree(World.Node("0", new[] { "Let's see.",
            "Anyway, I made a list of what I’ve figured out so far...", "Alright, let’s give this a shot!" })));
        var win = s.Thing("Solved", -8, "Untagged", monologue: new[] { "Whoah. I think that’s it. That’s it!",
            "If I hurry down there right now, I’ll catch him red-handed!" });
        // The theory expects 14 right to pick node 0 of this talk and 13 right to pick node 1.
        var close = s.Thing("Close", -8, "Untagged", World.Tree(World.Node("0", new[] { "So close." }), World.Node("1", new[] { "Getting there." })));
        // Nodes 0 to 3 all say the same line, so whichever one a wrong grid picks, the same line
        // shows.
        var wrong = s.Thing("Wrong", -8, "Untagged", World.Tree(Enumerable.Range(0, 4).Select(i => World.Node(i.ToString(), new[] { "That can't be right." })).ToArray()));
        board = s.Thing("Puzzle", 4, "EXAMINE").gameObject;
        door = World.Obj("Door");
        GameObject gridObj = World.Obj("Grid"), pile = World.Obj("Notes");
        // Cell i sits at column i % 4 and row i / 4; cell 5, for example, is at x -3 + 1.5 = -1.5
        // and y 3 - 1 = 2.
        cells = Enumerable.Range(0, 16).Select(i => World.Obj("Cell" + i, -3 + i % 4 * 1.5f, 3 - i / 4, parent: gridObj)).ToArray();
        notes = Enumerable.Range(0, 16).Select(i =>
        {
            GameObject note = World.Obj(answers[i], -7.5f + i, -4, parent: pile);
            note.AddComponent<BoxCollider2D>();
            // Note i gets its kind from i / 4, so notes 0-3 are Who, 4-7 Where, 8-11 What and
            // 12-15 When, matching the grid's four cell groups.
            return World.Set(note.AddComponent<PostItNote>(), ("kind", new[] { "Who", "Where", "What", "When" }[i / 4]));
        }).ToArray();
        GameObject[] buttons = Enumerable.Range(0, 6).Select(i => World.Obj("Board Button" + i, parent: gridObj)).ToArray();
        // Button 3 starts fully clear, with alpha 0.
        buttons[3].AddComponent<SpriteRenderer>().color = new Color(0, 0, 0, 0);
        grid = World.Set(gridObj.AddComponent<GridPuzzle>(), ("Who", cells.Take(4).ToArray()), ("Where", cells.Skip(4).Take(4).ToArray()),
            ("What", cells.Skip(8).Take(4).ToArray()), ("When", cells.Skip(12).ToArray()), ("hints", World.Add<Animator>("Hints")), ("buttons", buttons));
        Image black = World.Add<Image>("Black");
        black.color = new Color(0, 0, 0, 0);
        World.Set(s.clam, ("black", black.gameObject), ("startD", thoughts.gameObject), ("puzzleD1", talk.gameObject), ("puzzleDWin", win.gameObject),
            ("puzzleClose", close.gameObject), ("puzzleDWrong", wrong.gameObject), ("apartment", new[] { board, door }), ("puzzle", new[] { gridObj, pile }));
        Host.Step();
        return s;
    }

    // Clicks the opening line away before it is typed out, opens the board and talks through its lines.
    void OpenBoard(Stage s)
    {
        Host.Step(2);
        s.Skip();
        s.RightClick(board);
        Assert.Equal("Let's see.", s.Line);
        Host.Run(1);
        s.Skip();
        s.Skip();
        // The hints animator is Out during the middle line and back in after the last one.
        Assert.True(grid.hints.GetBool("Out"));
        s.Skip();
        Assert.False(grid.hints.GetBool("Out"));
        Assert.Null(s.Line);
    }

    /// <summary>
    /// Drags note i onto cell i for the first count notes. As notes are in answer order, each
    /// placed note is right, so count is the number of right cells.
    /// </summary>
    void Place(int count)
    {
        for (int i = 0; i < count; i++)
            World.Drag(notes[i].gameObject, cells[i].transform.position);
    }

    [Fact]
    public void PuzzleBoardSolvedSendsTheClamOutToAct3()
    {
        Stage s = PuzzleRoom();
        Assert.Equal("Time to think.", s.Line);
        Assert.False(grid.gameObject.activeSelf);
        OpenBoard(s);
        Assert.True(grid.gameObject.activeSelf && !board.activeSelf && !door.activeSelf);
        Assert.False(s.player.GetComponent<SpriteRenderer>().enabled);
        // With all sixteen placed and one step taken, listOfPositions holds the names in answer
        // order.
        Place(16);
        Host.Step();
        Assert.Equal(answers, grid.listOfPositions);
        grid.submitButton();
        Assert.Equal("Whoah. I think that’s it. That’s it!", s.Line);
        s.Skip();
        Assert.False(grid.gameObject.activeSelf || board.activeSelf);
        Assert.True(door.activeSelf && s.player.GetComponent<SpriteRenderer>().enabled);
        s.Skip();
        Assert.True(Host.RunUntil(() => World.ActiveScene == "Act 3", 8));
        // Half a second after the scene change the music volume is already under 1.
        Host.Run(0.5f);
        Assert.True(s.music.aud.volume < 1);
    }

    /// <summary>
    /// Leaving the last cells empty: 14 right gives node 0 of the close talk, 13 gives node 1, and
    /// 11 gives a line from the wrong talk.
    /// </summary>
    [Theory]
    [InlineData(14, "So close.")]
    [InlineData(13, "Getting there.")]
    [InlineData(11, "That can't be right.")]
    public void PuzzleBoardAnAlmostRightGridIsCloseAndALessRightOneIsWrong(int right, string line)
    {
        Stage s = PuzzleRoom();
        OpenBoard(s);
        Place(right);
        grid.submitButton();
        Assert.Equal(line, s.Line);
    }

    /// <summary>
    /// A drop 0.4 right and 0.3 up of cell 0 snaps the Who note exactly onto it. Dropped near a
    /// Where cell, it stays where it was dropped, and after a step both slot 0 and slot 4 read as
    /// empty strings.
    /// </summary>
    [Fact]
    public void PuzzleBoardANoteSnapsOnlyIntoACellOfItsOwnKind()
    {
        Stage s = PuzzleRoom();
        OpenBoard(s);
        World.Drag(notes[0].gameObject, cells[0].transform.position + new Vector3(0.4f, 0.3f, 0));
        Assert.Equal(cells[0].transform.position, notes[0].transform.position);
        Host.Step();
        Assert.Equal("Patrov", grid.listOfPositions[0]);
        Vector3 whereCell = cells[4].transform.position + new Vector3(0.3f, 0, 0);
        World.Drag(notes[0].gameObject, whereCell);
        Assert.True(Vector3.Distance(whereCell, notes[0].transform.position) < 0.001f);
        Host.Step();
        Assert.Equal("", grid.listOfPositions[0]);
        Assert.Equal("", grid.listOfPositions[4]);
    }
}
