using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// The name label, the alert, the corner menu and its volume, the loading icon, the music, the jellyfish,
// the scene jump and the achievements.
public class CoreTests2 : GameTest
{

    // The kept object of the loading icon and the corner menu, as its scene holds it: a canvas with the icon, the
    // menu (its button, its volume slider wired to sliderChange, the "are you sure" popup).
    class Overlay
    {
        public GameObject root;
        public GameObject icon;
        public cornerMenu menu;
        public GameObject button;
        public GameObject ask;
    }

    static Overlay BuildOverlay()
    {
        var o = new Overlay();
        o.root = World.Obj("Loading Icon And Menu", tag: "loadingIconAndMenu");
        o.root.AddComponent<Canvas>();
        o.icon = World.Obj("Loading Icon", parent: o.root);
        GameObject m = World.Obj("Corner Menu", parent: o.root);
        m.AddComponent<Animator>();
        o.menu = m.AddComponent<cornerMenu>();
        o.button = World.Obj("Menu Button", parent: m);
        Slider slider = World.Obj("Volume", parent: m).AddComponent<Slider>();
        slider.gameObject.SetActive(false);
        slider.onValueChanged.AddListener(v => o.menu.sliderChange());
        o.ask = World.Obj("Are You Sure", parent: m);
        o.ask.SetActive(false);
        World.Set(o.menu, ("volSlider", slider), ("children", new[] { o.button }), ("popup", o.ask));
        World.Set(o.root.AddComponent<loadingIcon>(), ("icon", o.icon));
        return o;
    }

    // The music manager, left at half volume so that a cue's volume shows.
    static MusicManager Music()
    {
        MusicManager music = World.Add<MusicManager>("Music", tag: "MusicManager");
        music.GetComponent<AudioSource>().volume = 0.5f;
        return music;
    }

    // A scene's music cue as the scene file sets it: an unset string field is "" there.
    static StartMusic Cue(AudioClip clip) => World.Set(World.Add<StartMusic>("Music Cue"), ("m", clip), ("state", ""));

    // The Office's interactable and the template's name themselves in a popup under the canvas while the mouse is
    // over them.
    [Theory]
    [InlineData(typeof(Interactable))]
    [InlineData(typeof(DefaultInteractable))]
    public void HoveringAnInteractableShowsItsNameUntilTheMouseLeaves(Type type)
    {
        var s = Stage.Build("Room", null, null, type);
        Component lamp = s.Thing("Lamp", 3, "EXAMINE");
        Host.Step();
        Host.MouseAt(lamp.transform.position);
        Host.Step();
        GameObject label = Assert.Single(GameObject.FindGameObjectsWithTag("Popup"));
        Assert.Equal("Lamp", label.GetComponent<Text>().text);
        Assert.Same(s.canvas.transform, label.transform.parent);
        Host.MouseAt(new Vector3(-3, -2, 0));
        Host.Step();
        Assert.Empty(GameObject.FindGameObjectsWithTag("Popup"));
    }

    // While choice buttons are shown no label comes up.
    [Fact]
    public void NoNameLabelWhileChoicesAreShown()
    {
        var s = Stage.Build("Apartment Template", null, null, typeof(DefaultInteractable));
        Component lamp = s.Thing("Lamp", 3, "EXAMINE");
        Host.Step();
        s.content.GetComponent<ScrollObjectScript>().Buttons[0].SetActive(true);
        Host.MouseAt(lamp.transform.position);
        Host.Step(2);
        Assert.Empty(GameObject.FindGameObjectsWithTag("Popup"));
    }

    // The banner's animator is off until an alert plays it.
    [Fact]
    public void AlertPlayShowsTheBanner()
    {
        World.Scene("Room");
        GameObject banner = World.Obj("Alert");
        Animator anim = banner.AddComponent<Animator>();
        Alert alert = banner.AddComponent<Alert>();
        alert.Text = World.Text("Alert Text", parent: banner);
        Host.Step(10);
        Assert.False(anim.enabled);
        Assert.Equal(0, anim.GetCurrentAnimatorStateInfo(0).normalizedTime);
        alert.Text.text = "Key added to inventory.";
        alert.Play();
        Host.Run(0.5f);
        Assert.True(anim.enabled);
        Assert.Equal(0.5f, anim.GetCurrentAnimatorStateInfo(0).normalizedTime, 2);
        Assert.Equal("Key added to inventory.", alert.Text.text);
    }

    // Escape opens and closes the corner menu; its slider sets the volume; Menu asks; NO closes; YES loads the menu,
    // where the corner menu is hidden and Escape does nothing.
    [Fact]
    public void CornerMenuOpensSetsVolumeAndGoesToTheMainMenu()
    {
        Host.AddScene("Main Menu", null);
        World.Scene("Cafe");
        World.Camera();
        World.Add<LevelManager>("Level Manager");
        BoxCollider2D npc = World.Add<BoxCollider2D>("Pete", 2, tag: "NPC");
        BoxCollider2D thing = World.Add<BoxCollider2D>("Menu Card", -2, tag: "EXAMINE");
        Overlay o = BuildOverlay();
        Slider slider = o.menu.volSlider;
        Host.Step();
        Assert.True(o.button.activeSelf);

        Host.PressKey(KeyCode.Escape);
        Assert.True(o.menu.GetComponent<Animator>().GetBool("active"));
        Assert.True(slider.gameObject.activeSelf);
        Assert.False(npc.enabled || thing.enabled);
        slider.value = 0.25f;
        Assert.Equal(0.25f, AudioListener.volume);
        Assert.Equal(0.25f, PlayerPrefs.GetFloat("volume"));
        Host.PressKey(KeyCode.Escape);
        Assert.False(o.menu.GetComponent<Animator>().GetBool("active"));
        Assert.False(slider.gameObject.activeSelf);
        Assert.True(npc.enabled && thing.enabled);

        o.menu.goToMenu();
        Assert.True(o.ask.activeSelf);
        o.menu.NO();
        Assert.False(o.ask.activeSelf);
        Host.Step();
        Assert.Equal("Cafe", World.ActiveScene);
        o.menu.goToMenu();
        o.menu.YES();
        Host.Step(2);
        Assert.Equal("Main Menu", World.ActiveScene);
        Assert.False(o.button.activeSelf);
        Host.PressKey(KeyCode.Escape);
        Assert.False(o.menu.GetComponent<Animator>().GetBool("active"));
    }

    // Quit goes through the level manager to Application.Quit.
    [Fact]
    public void CornerMenuQuitQuits()
    {
        World.Scene("Cafe");
        World.Add<LevelManager>("Level Manager");
        Overlay o = BuildOverlay();
        Host.Step();
        o.menu.quitGame();
        Assert.True(Host.QuitRequested);
    }

    // The main menu's slider sets the volume, the saved volume and the corner menu's slider.
    [Fact]
    public void MenuSliderSetsTheVolumeAndTheCornerMenusSlider()
    {
        World.Scene("Main Menu");
        Overlay o = BuildOverlay();
        GameObject options = World.Obj("Options");
        options.AddComponent<Animator>();
        menuVolume mv = options.AddComponent<menuVolume>();
        Slider slider = World.Obj("Menu Volume", parent: options).AddComponent<Slider>();
        slider.onValueChanged.AddListener(v => mv.SliderValueChange());
        mv.volSlider = slider;
        Host.Step();
        Assert.Equal(1, slider.value);
        slider.value = 0.4f;
        Assert.Equal(0.4f, AudioListener.volume);
        Assert.Equal(0.4f, PlayerPrefs.GetFloat("volume"));
        Assert.Equal(0.4f, o.menu.volSlider.value);
    }

    // A saving load shows the icon for 3 s; the next scene's copy goes; popups left on the kept canvas are cleared.
    [Fact]
    public void LoadingIconShowsForThreeSecondsAndOneCopyStays()
    {
        Host.AddScene("Bar", () =>
        {
            BuildOverlay();
            World.Add<LevelManager>("Level Manager");
        });
        World.Scene("Cafe");
        LevelManager level = World.Add<LevelManager>("Level Manager");
        Overlay o = BuildOverlay();
        Host.Step(2);
        Assert.False(o.icon.activeSelf);
        GameObject label = World.Obj("Pete(Clone)", tag: "Popup", parent: o.root);

        level.LoadScene("Bar");
        Host.Step(2);
        Assert.Equal("Bar", World.ActiveScene);
        Assert.Same(o.root.GetComponent<loadingIcon>(), Assert.Single(UnityEngine.Object.FindObjectsOfType<loadingIcon>()));
        Assert.True(o.icon.activeSelf);
        Assert.True(label == null);
        Host.Run(2.8f);
        Assert.True(o.icon.activeSelf);
        Host.Run(0.3f);
        Assert.False(o.icon.activeSelf);
    }

    // One manager is kept; a cue for the clip already on lets it play on; a new clip starts; the menu's music
    // doesn't loop.
    [Fact]
    public void OneMusicManagerIsKeptAndEachSceneCuesItsClip()
    {
        AudioClip street = World.Clip("street", 60), menu = World.Clip("menu", 60);
        Host.AddScene("Bar", () => { Music(); Cue(street); });
        Host.AddScene("Main Menu", () => { Music(); Cue(menu); });
        World.Scene("Cafe");
        MusicManager music = Music();
        Cue(street);
        Host.Step();
        AudioSource aud = music.GetComponent<AudioSource>();
        Assert.True(aud.isPlaying && aud.clip == street && aud.loop);
        Assert.Equal(1, aud.volume);
        Host.Run(1);

        Host.Load("Bar");
        Host.Step(2);
        Assert.Same(music, Assert.Single(UnityEngine.Object.FindObjectsOfType<MusicManager>()));
        Assert.True(aud.isPlaying && aud.clip == street);
        Assert.True(aud.time > 1);

        SceneManager.LoadScene("Main Menu");
        Host.Step(2);
        Assert.Same(music, Assert.Single(UnityEngine.Object.FindObjectsOfType<MusicManager>()));
        Assert.True(aud.isPlaying && aud.clip == menu && !aud.loop);
        Assert.True(aud.time < 0.1f);
    }

    // With the corner menu about, a new clip comes in at its slider's volume.
    [Fact]
    public void MusicCueTakesTheCornerMenusVolume()
    {
        PlayerPrefs.SetFloat("volume", 0.3f);
        World.Scene("Cafe");
        BuildOverlay();
        MusicManager music = Music();
        Cue(World.Clip("cafe", 60));
        Host.Step();
        Assert.Equal(0.3f, music.GetComponent<AudioSource>().volume);
    }

    // Each fade moves the volume at its rate, stops at its end and lets the volume be.
    [Theory]
    [InlineData("fadeIn", 0f, 0.5f, 3f)]
    [InlineData("fadeInSlow", 0f, 0.05f, 21f)]
    [InlineData("fadeOut", 1f, 0.5f, 3f)]
    [InlineData("fadeOutSlow", 1f, 0.95f, 21f)]
    public void MusicFadesAtItsRate(string state, float from, float afterOneSecond, float toTheEnd)
    {
        World.Scene("Cafe");
        MusicManager music = Music();
        Host.Step();
        music.changeState(state, from);
        Host.Run(1);
        AudioSource aud = music.GetComponent<AudioSource>();
        Assert.Equal(afterOneSecond, aud.volume, 2);
        Host.Run(toTheEnd);
        Assert.Equal(1 - from, aud.volume);
        aud.volume = 0.7f;
        Host.Run(1);
        Assert.Equal(0.7f, aud.volume);
    }

    // A scene's LowPassOn puts the filter on the kept music, and the next scene's takes it off.
    [Fact]
    public void LowPassOnAddsAndRemovesTheFilter()
    {
        Host.AddScene("Bar", () => World.Set(World.Add<LowPassOn>("Low Pass"), ("on", false)));
        World.Scene("Backroom");
        MusicManager music = Music();
        World.Set(World.Add<LowPassOn>("Low Pass"), ("on", true), ("LowPassStrength", 800));
        Host.Step();
        Assert.Equal(800, music.GetComponent<AudioLowPassFilter>().cutoffFrequency);
        Host.Load("Bar");
        Host.Step(2);
        Assert.True(music.GetComponent<AudioLowPassFilter>() == null);
    }

    // AudioPlay switches its source on and plays it.
    [Fact]
    public void AudioPlayPlaysItsSource()
    {
        World.Scene("Theatre");
        GameObject crowd = World.Obj("Crowd");
        AudioSource a = crowd.AddComponent<AudioSource>();
        a.clip = World.Clip("crowd", 10);
        a.enabled = false;
        crowd.AddComponent<AudioPlay>();
        Host.Step();
        Assert.True(a.enabled && a.isPlaying);
    }

    // Ten clicks on the jellyfish unlock medal_11 and play its song; then the menu music comes back.
    [Fact]
    public void TenJellyfishClicksPlayTheSongAndUnlockTheMedal()
    {
        AudioClip menu = World.Clip("menu", 60), song = World.Clip("jelly", 2);
        World.Scene("Main Menu");
        World.Camera();
        World.Add<SteamScript>("Steam");
        AudioSource aud = Music().GetComponent<AudioSource>();
        jellyCounter jelly = World.Set(World.Add<jellyCounter>("Jellyfish", 5, 1), ("song", song), ("originalSong", menu));
        jelly.gameObject.AddComponent<BoxCollider2D>();
        Host.Step();
        Assert.True(aud.isPlaying && aud.clip == menu);
        for (int i = 0; i < 9; i++)
            Host.Click(jelly.transform.position);
        Assert.Empty(SteamScript.Unlocked);
        Host.Click(jelly.transform.position);
        Assert.Equal(new[] { "medal_11" }, SteamScript.Unlocked);
        Assert.True(aud.isPlaying && aud.clip == song);
        Host.Run(2.1f);
        Assert.True(aud.isPlaying && aud.clip == menu);
    }

    // A known scene name loads; an unknown one empties the field and says so.
    [Fact]
    public void SceneJumpLoadsAKnownSceneAndRejectsAnUnknownOne()
    {
        Host.AddScene("Bar", null);
        World.Scene("Main Menu");
        World.Add<LevelManager>("Level Manager");
        InputField field = World.Add<InputField>("Scene Field");
        Text typed = World.Text("Text", parent: field.gameObject);
        Text placeholder = World.Text("Placeholder", "Scene name", field.gameObject);
        LoadInput jump = World.Set(World.Add<LoadInput>("Load Button"), ("input", typed.gameObject), ("placeHolder", placeholder.gameObject));
        Host.Step();
        field.text = typed.text = "Nowhere";
        jump.loadInput();
        Host.Step();
        Assert.Equal("Main Menu", World.ActiveScene);
        Assert.Equal("", field.text);
        Assert.Equal("That Scene Doesn't exist...", placeholder.text);
        field.text = typed.text = "Bar";
        jump.loadInput();
        Host.Step();
        Assert.Equal("Bar", World.ActiveScene);
    }

    // A scene's getMedal reaches Steam; without Steam nothing is asked.
    [Fact]
    public void GetMedalUnlocksItsIdWhereSteamIs()
    {
        Host.AddScene("Lobby", () =>
        {
            World.Add<SteamScript>("Steam");
            World.Set(World.Add<getMedal>("Medal"), ("ID", "medal_03"));
        });
        Host.AddScene("Alone", () => World.Set(World.Add<getMedal>("Medal"), ("ID", "medal_04")));
        Host.Load("Lobby");
        Host.Step();
        Assert.Equal(new[] { "medal_03" }, SteamScript.Unlocked);
        SceneManager.LoadScene("Alone");
        Host.Step(2);
        Assert.Equal("Alone", World.ActiveScene);
        Assert.Equal(new[] { "medal_03" }, SteamScript.Unlocked);
    }
}
