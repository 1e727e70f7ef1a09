// The host's part, as Unity's editor and the scene files would do it: it fills the scene table with the scenes it
// visits, each built from the game's own components (no art), starts at the main menu, presses New Game, lets the
// opening play, and in the Office examines the plant and clicks through its lines. It prints each scene that loads
// and each line that the dialogue box shows.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Main returns 0 when the walk-through finishes and 1 when the Office never becomes the active
/// scene within the wait.
/// </summary>
static class Program
{
    /// <summary>
    /// Kept static because the scene builders create these objects and Main needs them afterwards:
    /// newGame to press and dialogueText to read.
    /// </summary>
    static Button newGame;
    static Text dialogueText;

    static int Main()
    {
        Host.Reset();
        // Each name is paired with the method that builds that scene's objects, and Main later
        // checks for the Office by this same name.
        Host.AddScene("Main Menu", MainMenu);
        Host.AddScene("Outside Building", OutsideBuilding);
        Host.AddScene("Office", Office);
        SceneManager.sceneLoaded += (scene, mode) => Console.WriteLine("Loaded scene: " + scene.name);

        Host.Load("Main Menu");
        Console.WriteLine("Loaded scene: Main Menu");
        Host.Run(1);
        // Invoking onClick runs menu.changeScreens, the listener that MainMenu attached to this
        // button.
        newGame.onClick.Invoke();
        // Runs the game until the Office is the active scene, passing 30 as the limit to
        // Host.RunUntil; if the Office is not reached, Main exits with 1 and prints no dialogue.
        if (!Host.RunUntil(() => SceneManager.GetActiveScene().name == "Office", 30))
            return 1;

        Host.Run(1);
        // (3, 0, 0) lies inside the plant's 1 by 2 collider, because Thing places the plant at x 3
        // and y 0; this click passes 1 as its second argument, which the later clicks leave out.
        Host.Click(new Vector3(3, 0, 0), 1);
        string shown = null;
        // Stops after 10 clicks or as soon as the dialogue box, the text's parent, is hidden, so a
        // dialogue that never closes still ends the loop.
        for (int clicks = 0; clicks < 10 && dialogueText.transform.parent.gameObject.activeSelf; clicks++)
        {
            // Prints only when the text changes, so a sentence that stays on screen across several
            // clicks appears once.
            if (dialogueText.text != shown)
                Console.WriteLine("Dialogue: " + (shown = dialogueText.text));
            Host.Run(1);
            // (0, -3, 0) is away from the plant, the only object in the Office given a collider.
            Host.Click(new Vector3(0, -3, 0));
        }
        return 0;
    }

    /// <summary>
    /// Sets the position to (x, y, 0) before parenting, and SetParent keeps the world position by
    /// default, so the coordinates stay world coordinates under a parent.
    /// </summary>
    static GameObject Make(string name, float x = 0, float y = 0, string tag = null, GameObject parent = null)
    {
        var go = new GameObject(name);
        go.transform.position = new Vector3(x, y, 0);
        if (tag != null)
            go.tag = tag;
        if (parent != null)
            go.transform.SetParent(parent.transform);
        return go;
    }

    /// <summary>
    /// Makes a mono clip at 1000 samples per second, so the sample count is seconds times 1000,
    /// truncated: 60 gives 60000 samples and 0.1 gives 100.
    /// </summary>
    static AudioClip Clip(string name, float seconds) => AudioClip.Create(name, (int)(seconds * 1000), 1, 1000, false);

    /// <summary>
    /// The MainCamera tag makes this the camera that Camera.main returns, and z -10 puts it in
    /// front of the objects that Make places at z 0.
    /// </summary>
    static void Camera() => Make("Main Camera", 0, 0, "MainCamera").AddComponent<Camera>().transform.position = new Vector3(0, 0, -10);

    static void MainMenu()
    {
        Camera();
        Make("Music", tag: "MusicManager").AddComponent<MusicManager>();
        Make("Level Manager").AddComponent<LevelManager>();
        Make("Steam").AddComponent<SteamScript>();
        Make("Jellyfish").AddComponent<jellyCounter>().originalSong = Clip("menu", 60);
        Inventory inventory = Make("Inventory", tag: "Inventory").AddComponent<Inventory>();
        // Both lists start empty rather than null.
        inventory.Items = new List<GameObject>();
        inventory.SaveItemList = new List<GameObject>();
        GameObject canvas = Make("Canvas");
        canvas.AddComponent<Canvas>();
        MenuController menu = Make("Menu").AddComponent<MenuController>();
        menu.black = Make("Black", parent: canvas);
        menu.black.AddComponent<Image>();
        menu.contBtn = Make("Continue", parent: canvas);
        menu.contBtn.AddComponent<Button>().onClick.AddListener(menu.loadLastScreen);
        menu.popupBox = Make("Popup", parent: canvas);
        menu.popupBox.SetActive(false);
        menu.m = Clip("menu", 60);
        // Stored so that Main can press New Game after this scene has been built.
        newGame = Make("New Game", parent: canvas).AddComponent<Button>();
        newGame.onClick.AddListener(menu.changeScreens);
    }

    static void OutsideBuilding()
    {
        Camera();
        Make("Level Manager").AddComponent<LevelManager>();
        OutsideBuildingScript opening = Make("Opening").AddComponent<OutsideBuildingScript>();
        opening.clip = Clip("street", 60);
        opening.Scrns = new List<GameObject>();
        for (int i = 0; i < 3; i++)
            opening.Scrns.Add(Make("Screen " + i));
        opening.Scrns[0].AddComponent<SpriteRenderer>();
        opening.Scrns[1].AddComponent<SpriteRenderer>();
        opening.Scrns[1].SetActive(false);
    }

    static void Office()
    {
        Camera();
        Make("Level Manager").AddComponent<LevelManager>();
        Make("Steam").AddComponent<SteamScript>();
        GameObject canvas = Make("Canvas");
        canvas.AddComponent<Canvas>();
        Make("Drawer", 0, 4).AddComponent<DrawerScript>();

        GameObject box = Make("Dialogue Box", parent: canvas);
        dialogueText = Make("DialogueText", parent: box).AddComponent<Text>();
        // The box starts hidden, so Main's loop ends at once if examining the plant does not open
        // it.
        box.SetActive(false);
        GameObject managerObject = Make("Dialogue Manager");
        managerObject.AddComponent<AudioSource>();
        DialogueManager manager = managerObject.AddComponent<DialogueManager>();
        manager.dBox = box;
        manager.dText = dialogueText;
        manager.talkNoise = Clip("talk", 0.1f);

        GameObject panel = Make("Scroll Panel", parent: canvas);
        panel.AddComponent<Image>();
        panel.AddComponent<ScrollRect>();
        GameObject content = Make("Content", parent: panel);
        content.AddComponent<ScrollObjectScript>().Buttons = new List<GameObject>();

        GameObject clam = Make("Clam", 0, -1);
        clam.AddComponent<Animator>();
        // Gives the clam a TextPoint child one unit above it, the kind of child that dialogue
        // managers such as BoxAlleyManager look up to place text.
        Make("TextPoint", 0, 1, parent: clam).AddComponent<TextPoint>();
        CubicleScript cubicle = clam.AddComponent<CubicleScript>();
        cubicle.Phone = Thing("Phone", -3, content, panel);
        cubicle.PhoneConvers1 = Thing("Call 1", 0, content, panel);
        cubicle.PhoneConvers2 = Thing("Call 2", 0, content, panel);
        cubicle.PhoneConvers3 = Thing("Call 3", 0, content, panel);
        cubicle.endLine = Thing("End Line", 0, content, panel);
        cubicle.pete = Thing("Pete", -6, content, panel);
        cubicle.remember = Make("Remember");
        cubicle.ExitButton = Make("Exit Button");
        cubicle.handPhone = Make("Hand Phone");
        cubicle.tutorial1 = Make("Tutorial");
        cubicle.tutorial1.AddComponent<Animator>();

        GameObject plant = Thing("Plant", 3, content, panel);
        // The EXAMINE tag and the collider make the plant something that a raycast at its position
        // can hit.
        plant.tag = "EXAMINE";
        plant.AddComponent<BoxCollider2D>().size = new Vector2(1, 2);
        // The lines use the markers BoxAlleyManager strips from the text it shows: '+' marks the
        // player as speaker, '[2' opens a span and ']' closes it.
        plant.GetComponent<Interactable>().monologue = new[] { "+A plant. [2It has seen better days.]", "+Like all of us here." };
    }

    // An object of the Office with its Interactable, wired to the choice buttons.
    static GameObject Thing(string name, float x, GameObject content, GameObject panel)
    {
        // Every object made here gets an Animator, a TextPoint two units above it and an
        // Interactable pointed at the scroll content and panel; its monologue starts empty for
        // callers to replace.
        GameObject go = Make(name, x, 0);
        go.AddComponent<Animator>();
        Make("TextPoint", x, 2, parent: go).AddComponent<TextPoint>();
        Interactable interactable = go.AddComponent<Interactable>();
        interactable.scrollObject = content;
        interactable.scrollPanel = panel;
        interactable.monologue = new string[0];
        return go;
    }
}
