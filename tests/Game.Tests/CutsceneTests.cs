/*
 * Runs each cutscene controller in a bare scene built with World, advances simulated time with
 * Host.Run, Host.Step and Host.RunUntil, and checks fades, active screens, music and the next
 * loaded scene against time windows. Controllers get their fields through World.Set by field name.
 * Target scenes are registered first with Host.AddScene, so a load can be observed through
 * World.ActiveScene. The bark tests build a room with Stage and call the speaking methods by
 * reflection through Call, while the showdown test drives the mixer's public methods directly.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The cutscenes, their text cards and timers, the barks and the showdown mixer.
public class CutsceneTests : GameTest
{

    // The cutscene scenes hold the kept music and the level manager.
    static AudioSource Music()
    {
        // Adds the Level Manager and a MusicManager tagged MusicManager; tests check the
        // controllers' songs on the returned AudioSource.
        World.Add<LevelManager>("Level Manager");
        return World.Add<MusicManager>("Music", tag: "MusicManager").GetComponent<AudioSource>();
    }

    static SpriteRenderer Sprite(string name, Color color)
    {
        SpriteRenderer s = World.Add<SpriteRenderer>(name);
        s.color = color;
        return s;
    }

    static void LeftClick()
    {
        // Press and release fall on separate frames, so the controller sees the button go down and
        // then come up.
        Host.Press(0);
        Host.Step();
        Host.Release(0);
        Host.Step();
    }

    [Fact]
    public void LogoCountsDotsFadesTheLogoInAndOutThenLoadsTheMainMenu()
    {
        Host.AddScene("Main Menu", null);
        World.Scene("logo");
        AudioSource music = Music();
        SpriteRenderer logo = Sprite("Logo", new Color(1, 1, 1, 0));
        Text dots = World.Text("Dots");
        AudioClip song = World.Clip("logo song", 30);
        World.Set(World.Add<IntroController>("Intro"), ("Screens", new List<GameObject> { World.Obj("Black"), logo.gameObject, dots.gameObject }), ("m", song));
        // At 2.9 s the song plays on the music source, the logo is still transparent, and five or
        // six dots are shown.
        Host.Run(2.9f);
        Assert.True(music.isPlaying && music.clip == song);
        Assert.Equal(0, logo.color.a);
        Assert.Matches("^\\.{5,6}$", dots.text);
        // The logo then fades in within 1.3 s, holds near full for about 1.9 s, and fades out as
        // the Main Menu loads within 0.8 s.
        Assert.True(Host.RunUntil(() => logo.color.a > 0.95f, 1.3f));
        Host.Run(1.9f);
        Assert.InRange(logo.color.a, 0.95f, 1);
        Assert.True(Host.RunUntil(() => World.ActiveScene == "Main Menu", 0.8f));
        Assert.True(logo.color.a <= 0);
    }

    [Fact]
    public void StorySlideshowShowsTheScreensInTurnThenLoadsTheOpening()
    {
        Host.AddScene("Outside Building", null);
        World.Scene("Intro2");
        AudioSource music = Music();
        // Twenty screens: 0 and 1 start active with screen 1 transparent, and 2 to 19 start
        // hidden.
        List<GameObject> screens = Enumerable.Range(0, 20).Select(i => Sprite("Screen" + i, Color.white).gameObject).ToList();
        screens.Skip(2).ToList().ForEach(s => s.SetActive(false));
        screens[1].GetComponent<SpriteRenderer>().color = new Color(1, 1, 1, 0);
        AudioClip song = World.Clip("story", 200);
        SpriteRenderer last = screens[18].GetComponent<SpriteRenderer>();
        World.Set(World.Add<Intro2Controller>("Intro"), ("Screens", screens), ("music", song));
        var shown = new List<string>();
        // Records the set of active screen indices each time it changes, until the opening scene
        // loads or 120 s pass.
        Assert.True(Host.RunUntil(() =>
        {
            if (World.ActiveScene == "Outside Building")
                return true;
            string now = string.Join(" ", Enumerable.Range(0, 20).Where(i => screens[i].activeSelf));
            if (shown.Count == 0 || shown[shown.Count - 1] != now)
                shown.Add(now);
            return false;
        }, 120));
        // Expected order: 0 and 1 together, a blank, 2 to 4, a blank, 5 to 7 three times over,
        // then 8 to 19 one at a time.
        var expected = new List<string> { "0 1", "", "2", "3", "4", "", "5", "6", "7", "5", "6", "7", "5", "6", "7" };
        expected.AddRange(Enumerable.Range(8, 12).Select(i => i.ToString()));
        Assert.Equal(expected, shown);
        Assert.True(music.isPlaying && music.clip == song);
        Assert.True(last.color.a <= 0);
    }

    [Fact]
    public void OpeningShowsTheTitleFadesAndZoomsThenLoadsTheOffice()
    {
        Host.AddScene("Office", null);
        World.Scene("Outside Building");
        AudioSource music = Music();
        SpriteRenderer black = Sprite("Black", new Color(0, 0, 0, 1));
        SpriteRenderer title = Sprite("Title", Color.white);
        title.gameObject.SetActive(false);
        GameObject street = World.Obj("Street");
        AudioClip song = World.Clip("opening", 60);
        World.Set(World.Add<OutsideBuildingScript>("Opening"), ("Scrns", new List<GameObject> { black.gameObject, title.gameObject, street }), ("clip", song));
        // The title shows by 2.1 s; the black cover then fades out within 5.1 s, with the title
        // gone too, before the scene changes.
        Host.Run(2.1f);
        Assert.True(title.gameObject.activeSelf);
        Assert.True(music.isPlaying && music.clip == song);
        Assert.True(Host.RunUntil(() => black.color.a <= 0, 5.1f));
        Assert.True(title.color.a <= 0);
        Assert.Equal("Outside Building", World.ActiveScene);
        // The street's zoom is read as the Office loads and should be about 1.07 times its scale.
        Assert.True(Host.RunUntil(() => World.ActiveScene == "Office", 5.1f));
        Assert.InRange(street.transform.localScale.x, 1.065f, 1.075f);
    }

    [Fact]
    public void TextCardsFadeInOnAClickToTheNextAndLeaveAfterTheLast()
    {
        Host.AddScene("Apartment", null);
        World.Scene("Story Text");
        Music();
        SpriteRenderer black = Sprite("Black", new Color(0, 0, 0, 1));
        Text text = World.Text("Card");
        text.color = new Color(1, 1, 1, 0);
        GameObject mouse = World.Obj("Mouse Icon");
        mouse.SetActive(false);
        World.Set(World.Add<TextController>("Cards"), ("text", new[] { "One day...", "...it rained." }), ("textObject", text), ("black", black.gameObject), ("mouse", mouse), ("nextScene", "Apartment"));
        // The first card fades in within 6.1 s as the black cover clears; the mouse icon appears
        // about 5 s later as the cue to click.
        Assert.True(Host.RunUntil(() => text.color.a >= 1, 6.1f));
        Assert.Equal("One day...", text.text);
        Assert.True(black.color.a <= 0);
        Host.Run(5.1f);
        Assert.True(mouse.activeSelf);
        // A click hides the icon, and the next card's text replaces the first within 2.1 s.
        LeftClick();
        Assert.False(mouse.activeSelf);
        Assert.True(Host.RunUntil(() => text.text == "...it rained.", 2.1f));
        // A click while the last card is still fading in does not end the scene; the card still
        // reaches full alpha with the same text.
        LeftClick();
        Assert.True(Host.RunUntil(() => text.color.a >= 1, 2.1f));
        Assert.Equal("...it rained.", text.text);
        // The extra frame makes the closing click land after the fade has finished.
        Host.Step();
        LeftClick();
        // Apartment loads between 3.9 and 4.2 s after the closing click.
        Host.Run(3.9f);
        Assert.Equal("Story Text", World.ActiveScene);
        Assert.True(Host.RunUntil(() => World.ActiveScene == "Apartment", 0.3f));
    }

    [Fact]
    public void TextCardOfTheEscapePlaysTheSecondBackgroundAnimation()
    {
        // The test name ties this card to the second background animation; the text is passed
        // exactly as written.
        const string escape = "But there was no TIME. CLAM MAN realized he couldn’t stick around any longer.";
        Host.AddScene("Act 2", null);
        World.Scene("Story Text 2");
        Music();
        SpriteRenderer black = Sprite("Black", new Color(0, 0, 0, 1));
        Text text = World.Text("Card");
        text.color = new Color(1, 1, 1, 0);
        GameObject mouse = World.Obj("Mouse Icon");
        Animator background = World.Add<Animator>("Background");
        World.Set(World.Add<TextController1>("Cards"), ("text", new[] { escape }), ("textObject", text), ("black", black.gameObject), ("mouse", mouse),
            ("animateThis", background.gameObject), ("nextScene", "Act 2"));
        Assert.True(Host.RunUntil(() => text.color.a >= 1, 12.5f));
        Assert.Equal(escape, text.text);
        Host.Step();
        LeftClick();
        // A click on this card is expected to switch the background to BackgroundAnimation2 at
        // once; Act 2 then loads within 2.1 s.
        Assert.True(background.GetCurrentAnimatorStateInfo(0).IsName("BackgroundAnimation2"));
        Assert.True(Host.RunUntil(() => World.ActiveScene == "Act 2", 2.1f));
    }

    [Fact]
    public void MoveAlongPlaysItsSongThenFadesToBlackAndMovesOn()
    {
        Host.AddScene("Night Cafe", null);
        World.Scene("Cutscene3");
        AudioSource music = Music();
        SpriteRenderer black = Sprite("Black", new Color(0, 0, 0, 0));
        AudioClip song = World.Clip("night", 60);
        // With a 3 s timer, song and fadeOut, the song plays at about half volume and black stays
        // clear for the first 3 s, then fades in before the next scene loads.
        World.Set(World.Add<MoveAlongScript>("Move Along"), ("nextScene", "Night Cafe"), ("timer", 3f), ("song", true), ("m", song), ("fadeOut", true), ("black", black.gameObject));
        Host.Run(1);
        Assert.True(music.isPlaying && music.clip == song);
        Assert.InRange(music.volume, 0.45f, 0.55f);
        Host.Run(2);
        Assert.Equal(0, black.color.a);
        Assert.True(Host.RunUntil(() => World.ActiveScene == "Night Cafe", 5.1f));
        Assert.True(black.color.a >= 1);
        // Loading after more than 7.9 s means the fade adds several seconds after the 3 s timer.
        Assert.True(Time.time > 7.9f);
    }

    [Fact]
    public void MoveAlongCanSilenceTheMusicAndCutStraightOn()
    {
        Host.AddScene("Main Street", null);
        World.Scene("Cutscene1");
        AudioSource music = Music();
        music.clip = World.Clip("street", 60);
        music.Play();
        // turnOffMusic stops the playing music on the first frame; with no fadeOut the scene cuts
        // when the 2 s timer ends, between 1.9 and 2.1 s.
        World.Set(World.Add<MoveAlongScript>("Move Along"), ("nextScene", "Main Street"), ("timer", 2f), ("turnOffMusic", true));
        Host.Step();
        Assert.False(music.isPlaying);
        Host.Run(1.9f);
        Assert.Equal("Cutscene1", World.ActiveScene);
        Assert.True(Host.RunUntil(() => World.ActiveScene == "Main Street", 0.2f));
    }

    // The animation's state lasts as long as the song it keeps pace with.
    static (AudioSource, Animator) AnimatedIntro(string next, float songSeconds)
    {
        World.Add<LevelManager>("Level Manager");
        World.Add<SteamScript>("Steam");
        Animator anim = World.Add<Animator>("Animation");
        // The animation state is made 97 s long whatever the song's length.
        Host.StateLength(anim, "Full Animation", 97);
        anim.Play("Full Animation");
        GameObject go = World.Obj("Intro Music");
        AudioSource aud = go.AddComponent<AudioSource>();
        aud.clip = World.Clip("intro", songSeconds);
        aud.Play();
        // whenMusicStops gets the scene to load and the animator's object, and is expected to move
        // on when the song ends.
        World.Set(go.AddComponent<whenMusicStops>(), ("nextScene", next), ("anim", anim.gameObject));
        return (aud, anim);
    }

    [Fact]
    public void AnimatedIntroMovesOnWhenItsSongEndsAndGivesMedal02IntoAct1()
    {
        Host.AddScene("Act 1", null);
        World.Scene("FullCutscene");
        // With a 2 s song nothing has happened at 1.9 s, and by 2.1 s Act 1 loads and medal_02 is
        // unlocked.
        AnimatedIntro("Act 1", 2);
        Host.Run(1.9f);
        Assert.Equal("FullCutscene", World.ActiveScene);
        Assert.Empty(SteamScript.Unlocked);
        Assert.True(Host.RunUntil(() => World.ActiveScene == "Act 1", 0.2f));
        Assert.Equal(new[] { "medal_02" }, SteamScript.Unlocked);
    }

    [Fact]
    public void AnimatedIntroRestartsSongAndAnimationTogetherWhenTheyDrift()
    {
        Host.AddScene("Act 2", null);
        World.Scene("FullCutscene");
        (AudioSource aud, Animator anim) = AnimatedIntro("Act 2", 20);
        Host.Run(1);
        // Jumping the animation to 5% puts it at 0.05 × 97 = 4.85 s while the song is near 1 s;
        // the next frame restarts both at zero.
        anim.Play("Full Animation", 0, 0.05f);
        Host.Step();
        Assert.InRange(aud.time, 0, 0.02f);
        Assert.InRange(anim.GetCurrentAnimatorStateInfo(0).normalizedTime, 0, 0.001f);
        Host.Run(1);
        // After the restart the song plays on normally and is about 1 s in a second later.
        Assert.InRange(aud.time, 0.9f, 1.1f);
        Assert.True(Host.RunUntil(() => World.ActiveScene == "Act 2", 20));
        // Moving into Act 2 unlocks no medal; only the Act 1 case gives medal_02.
        Assert.Empty(SteamScript.Unlocked);
    }

    [Fact]
    public void SubtitlesShowTheCurrentLineAndMoveOn()
    {
        World.Scene("FullCutscene");
        Text text = World.Text("Subtitle");
        // The first subtitle shows on the first frame; nextSub moves to the next one, which is
        // visible after a frame.
        subtitles subs = World.Set(World.Add<subtitles>("Subtitles"), ("textObject", text), ("subs", new[] { "It was a dark night.", "Too dark." }));
        Host.Step();
        Assert.Equal("It was a dark night.", text.text);
        subs.nextSub();
        Host.Step();
        Assert.Equal("Too dark.", text.text);
    }

    // A shouting NPC's interactable hands its line to the scene's SayLine or SayLine1; the player's clam calls stopTalking.
    [Theory]
    [InlineData(typeof(SayLine), typeof(OutsideBuildingClam1), typeof(OutsideBuildingManager1), typeof(OutsideBuildingInteractable1))]
    [InlineData(typeof(SayLine1), typeof(BarClam), typeof(BarManager), typeof(BarInteractable))]
    public void ABarkShowsOneLineOverTheShoutingNpcAndStopTalkingHidesIt(System.Type sayType, System.Type clamType, System.Type manType, System.Type interType)
    {
        var s = Stage.Build("Barks", clamType, manType, interType);
        GameObject say = World.Obj("Say Line");
        say.AddComponent<AudioSource>();
        GameObject box = World.Obj("Bark Box", parent: s.canvas.gameObject);
        Text text = World.Text("Bark Text", parent: box);
        box.SetActive(false);
        // The say-line object gets the hidden bark box, its text and a talk sound; the clam's
        // fields below point at the two vendors.
        Component sayLine = World.Set(say.AddComponent(sayType), ("dBox", box), ("dText", text), ("talkNoise", World.Clip("talk", 0.1f)));
        Component vendor = s.Thing("Vendor", 4, "NPC", y: 0);
        Component other = s.Thing("Other Vendor", -4, "NPC", y: 0);
        Color red = new Color(1, 0, 0, 1);
        World.Set(vendor, ("animated", true), ("textColor", red));
        World.Set(other, ("animated", true));
        World.Set(s.clam, ("redGuy", other.gameObject), ("greenGuy", vendor.gameObject), ("id1", vendor.gameObject), ("id2", other.gameObject), ("patron", other.gameObject));
        Host.Step();
        // '[3=' makes an NPC line whose marks and trailing asterisks are stripped; it shows in the
        // vendor's red over its TextPoint, with Emotion at Thinking while it types.
        Call(vendor, "SayLine", "[3=SAND! GET SAND!*****");
        Host.Step();
        Assert.True(box.activeSelf);
        Assert.Equal("SAND! GET SAND!", text.text);
        Assert.Equal(red, text.color);
        Vector3 over = s.cam.WorldToScreenPoint(vendor.GetComponentInChildren<TextPoint>().transform.position);
        Assert.Equal((over.x, over.y), (text.transform.position.x, text.transform.position.y));
        Assert.True(Host.RunUntil(() => (bool)World.Get(sayLine, "NPCTalking"), 0.5f));
        Assert.Equal("Thinking", World.Get(sayLine, "Emotion"));
        // The box closes by itself within 1.5 s, and the vendor's Thinking flag is cleared.
        Assert.True(Host.RunUntil(() => !box.activeSelf, 1.5f));
        Assert.False((bool)World.Get(sayLine, "NPCTalking"));
        Assert.False(vendor.GetComponent<Animator>().GetBool("Thinking"));
        Call(other, "SayLine", "=SAND!");
        Host.Step();
        Assert.True(box.activeSelf);
        // stopTalking hides the box at once and resets Emotion to Normal.
        Call(sayLine, "stopTalking");
        Assert.False(box.activeSelf);
        Assert.Equal("Normal", World.Get(sayLine, "Emotion"));
        // A player's line stays over the player, though the NPC is the target too.
        Call(sayLine, "SayThisLine", "+Not today.", other.gameObject, s.player, other);
        // Two frames pass before the text position is read.
        Host.Step(2);
        Vector3 clam = s.cam.WorldToScreenPoint(s.player.GetComponentInChildren<TextPoint>().transform.position);
        Assert.Equal((clam.x, clam.y), (text.transform.position.x, text.transform.position.y));
        Assert.Equal(Color.white, text.color);
    }

    /// <summary>
    /// Finds a public method by name and invokes it; an overloaded name makes GetMethod throw
    /// AmbiguousMatchException, and a missing one returns null, which fails the call.
    /// </summary>
    static object Call(object target, string method, params object[] args) => target.GetType().GetMethod(method).Invoke(target, args);

    [Fact]
    public void ShowdownMixerFadesEachSourceTowardItsSettingAndPauseAllSilencesThem()
    {
        World.Scene("End");
        GameObject go = World.Obj("Showdown");
        AudioSource[] sources = Enumerable.Range(0, 3).Select(_ => go.AddComponent<AudioSource>()).ToArray();
        // The setting string has one digit for each of the three sources in order, so '100' puts
        // the first at full volume and the others at silence on the first frame.
        showdownScript mixer = World.Set(go.AddComponent<showdownScript>(), ("setting", "100"));
        Host.Step();
        Assert.Equal(new[] { 1f, 0f, 0f }, sources.Select(a => a.volume));
        // changeSetting fades toward the new digits at about 0.1 per second, so after 1 s the
        // volumes are 0.9, 0.1, 0.1, and by 11 s they reach 0, 1, 1.
        mixer.changeSetting("011");
        Host.Run(1);
        Assert.InRange(sources[0].volume, 0.89f, 0.91f);
        Assert.InRange(sources[1].volume, 0.09f, 0.11f);
        Assert.InRange(sources[2].volume, 0.09f, 0.11f);
        Host.Run(10);
        Assert.Equal(new[] { 0f, 1f, 1f }, sources.Select(a => a.volume));
        // With true the new setting applies at once, without the fade.
        mixer.changeSetting("110", true);
        Assert.Equal(new[] { 1f, 1f, 0f }, sources.Select(a => a.volume));
        // pauseAll sets every source's volume to zero immediately.
        mixer.pauseAll();
        Assert.Equal(new[] { 0f, 0f, 0f }, sources.Select(a => a.volume));
    }
}
