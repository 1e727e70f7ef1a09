/*
 * Tests of the main menu, of saving through LevelManager, of the Inventory and its drawer, and of
 * picking up and combining items. MainMenu builds a Main Menu scene with music, a level manager,
 * Steam, the jellyfish, a black fade image and a MenuController wired by field name. Inv makes a
 * tagged Inventory with a save list and held items, and Room builds a template stage. "SavedItems"
 * holds each held item's index in the save list, each followed by a space and written in index
 * order: held Key (index 2) and Rope (index 0) save as "0 2 ".
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The main menu, saving, the inventory, the drawer and combining items.
public class CoreTests : GameTest
{
    /// <summary>
    /// The menu parts from MainMenu, kept so the tests can press buttons and check what shows.
    /// </summary>
    MenuController menu;
    GameObject cont;
    GameObject popup;
    Image black;
    jellyCounter jelly;

    /// <summary>
    /// Names of all objects tagged as drawer items.
    /// </summary>
    static string[] Drawer() => GameObject.FindGameObjectsWithTag("ITEM IN DRAWER").Select(g => g.name).ToArray();

    void MainMenu()
    {
        // Registered so a new game can load the opening scene.
        Host.AddScene("Outside Building", null);
        World.Scene("Main Menu");
        World.Camera();
        World.Add<MusicManager>("Music", tag: "MusicManager");
        World.Add<LevelManager>("Level Manager");
        World.Add<SteamScript>("Steam");
        jelly = World.Add<jellyCounter>("Jellyfish");
        black = World.Add<Image>("Black");
        cont = World.Obj("Continue");
        popup = World.Obj("Popup");
        popup.SetActive(false);
        // The menu's black image, Continue button, popup and a 30-second menu clip, set by field
        // name.
        menu = World.Set(World.Add<MenuController>("Menu"), ("black", black.gameObject), ("contBtn", cont), ("popupBox", popup), ("m", World.Clip("menu", 30)));
    }

    /// <summary>
    /// SaveItemList is the table that the SavedItems indexes point into; held is what the inventory
    /// starts with.
    /// </summary>
    static Inventory Inv(GameObject[] saveList, params GameObject[] held)
    {
        Inventory inv = World.Add<Inventory>("Inventory", tag: "Inventory");
        inv.SaveItemList = saveList.ToList();
        inv.Items = held.ToList();
        return inv;
    }

    static Stage Room() => Stage.Build("Template Room", typeof(DefaultClam), typeof(DefaultManager), typeof(DefaultInteractable));

    [Fact]
    public void NewGameWithoutSaveHidesContinueResetsProgressAndLoadsTheOpening()
    {
        // Progress values are set before the menu, so their reset is seen.
        PlayerPrefs.SetString("Criminal", "true");
        PlayerPrefs.SetInt("TalkedToCop", 1);
        PlayerPrefs.SetFloat("clamX", 3);
        PlayerPrefs.SetFloat("volume", 0.8f);
        MainMenu();
        Host.Step();
        // With no SavedScene the Continue button is hidden.
        Assert.False(cont.activeSelf);
        // Without a save, a new game asks nothing and goes straight on.
        menu.changeScreens();
        Assert.False(popup.activeSelf);
        // After half a unit the scene has not changed, the black image is fully faded in and the
        // music volume is in 0.5 to 0.6.
        Host.Run(0.5f);
        Assert.Equal("Main Menu", World.ActiveScene);
        Assert.Equal(1f, Host.FadedAlpha(black));
        Assert.InRange(Object.FindObjectOfType<MusicManager>().aud.volume, 0.5f, 0.6f);
        // The progress keys are back at "false", 0 and 0.
        Assert.Equal("false", PlayerPrefs.GetString("Criminal"));
        Assert.Equal(0, PlayerPrefs.GetInt("TalkedToCop"));
        Assert.Equal(0f, PlayerPrefs.GetFloat("clamX"));
        // The opening scene loads once 1.1 units have passed in all.
        Host.Run(0.6f);
        Assert.Equal("Outside Building", World.ActiveScene);
    }

    [Fact]
    public void NewGameWithASaveAsksFirstNoKeepsTheSaveYesStartsAnew()
    {
        PlayerPrefs.SetString("SavedScene", "Night Cafe");
        // A save exists, so a new game first asks through the popup.
        PlayerPrefs.SetString("SavedItems", "0 ");
        MainMenu();
        Inventory inv = Inv(new GameObject[0], World.Item("Key"));
        Host.Step();
        menu.changeScreens();
        Assert.True(popup.activeSelf);
        // NO hides the popup, and 2 units later the menu and the save are still there.
        menu.NO();
        Assert.False(popup.activeSelf);
        Host.Run(2);
        Assert.Equal("Main Menu", World.ActiveScene);
        Assert.Equal("Night Cafe", PlayerPrefs.GetString("SavedScene"));
        menu.changeScreens();
        // YES clears the saved scene and items and empties the held items; the opening loads after
        // 1.1 units.
        menu.YES();
        Assert.False(popup.activeSelf);
        Assert.Equal("", PlayerPrefs.GetString("SavedScene"));
        Assert.Equal("", PlayerPrefs.GetString("SavedItems"));
        Assert.Empty(inv.Items);
        Host.Run(1.1f);
        Assert.Equal("Outside Building", World.ActiveScene);
    }

    [Fact]
    public void ContinueShowsWithASaveAndLoadsTheSavedScene()
    {
        PlayerPrefs.SetString("SavedScene", "Night Cafe");
        Host.AddScene("Night Cafe", null);
        MainMenu();
        Host.Step();
        // A saved scene makes the Continue button show.
        Assert.True(cont.activeSelf);
        menu.loadLastScreen();
        // Continuing turns the jellyfish off at once; the saved scene loads after 0.5 to 1.1
        // units, with "Main Menu" as the previous scene.
        Assert.False(jelly.enabled);
        Host.Run(0.5f);
        Assert.Equal("Main Menu", World.ActiveScene);
        Host.Run(0.6f);
        Assert.Equal("Night Cafe", World.ActiveScene);
        Assert.Equal("Main Menu", PlayerPrefs.GetString("PrevScene"));
    }

    [Fact]
    public void LoadingAPlaceSavesItsNameTheHeldItemsAndStartsTheLoadingIcon()
    {
        Host.AddScene("Night Cafe", null);
        World.Scene("Night Street");
        GameObject[] all = { World.Item("Rope"), World.Item("Hook"), World.Item("Key") };
        // Held Key and Rope are found at save indexes 2 and 0, so "0 2 " is saved.
        Inv(all, all[2], all[0]);
        loadingIcon icon = World.Add<loadingIcon>("Loading", tag: "loadingIconAndMenu");
        icon.icon = World.Obj("Icon", parent: icon.gameObject);
        LevelManager level = World.Add<LevelManager>("Level Manager");
        Host.Step();
        level.LoadScene("Night Cafe");
        Assert.Equal("Night Street", PlayerPrefs.GetString("PrevScene"));
        Assert.Equal("Night Cafe", PlayerPrefs.GetString("SavedScene"));
        Assert.Equal("0 2 ", PlayerPrefs.GetString("SavedItems"));
        // The load sets the icon's timer 3 seconds ahead; the scene itself changes only on the
        // next step.
        Assert.Equal(Time.time + 3, icon.timer);
        Assert.Equal("Night Street", World.ActiveScene);
        Host.Step();
        Assert.Equal("Night Cafe", World.ActiveScene);
    }

    // The cutscenes and menus of the no-save list write only PrevScene.
    [Fact]
    public void LoadingASceneOffTheSaveListKeepsTheSave()
    {
        // The Office is left off the save list, so loading it changes only PrevScene.
        Host.AddScene("Office", null);
        World.Scene("Night Street");
        PlayerPrefs.SetString("SavedScene", "Night Street");
        PlayerPrefs.SetString("SavedItems", "1 ");
        GameObject rope = World.Item("Rope");
        Inv(new[] { rope }, rope);
        LevelManager level = World.Add<LevelManager>("Level Manager");
        Host.Step();
        level.LoadScene("Office");
        Host.Step();
        Assert.Equal("Office", World.ActiveScene);
        Assert.Equal("Night Street", PlayerPrefs.GetString("PrevScene"));
        Assert.Equal("Night Street", PlayerPrefs.GetString("SavedScene"));
        // The earlier save is left as it was.
        Assert.Equal("1 ", PlayerPrefs.GetString("SavedItems"));
    }

    [Fact]
    public void TheInventoryRestoresTheSaveIntoTheDrawerAndStaysOneCopyAcrossScenes()
    {
        GameObject[] all = { World.Item("Rope"), World.Item("Hook"), World.Item("Key") };
        PlayerPrefs.SetString("SavedItems", "0 2 ");
        // Runs in both scenes, so Night Cafe makes its own drawer, level manager and Inventory.
        System.Action place = () =>
        {
            World.Add<DrawerScript>("Drawer", 0, 4);
            World.Add<LevelManager>("Level Manager");
            Inv(all);
        };
        Host.AddScene("Night Cafe", place);
        World.Scene("Night Street", place);
        Host.Step();
        Inventory inv = Object.FindObjectOfType<Inventory>();
        // "0 2 " restores Rope and Key into the held items and the drawer.
        Assert.Equal(new[] { all[0], all[2] }, inv.Items);
        Assert.Equal(new[] { "Rope", "Key" }, Drawer());
        // Hook is added after the restore, to see that it survives the load.
        inv.Items.Add(all[1]);
        Object.FindObjectOfType<LevelManager>().LoadScene("Night Cafe");
        Host.Step(2);
        Assert.Equal("Night Cafe", World.ActiveScene);
        // After the load only the first Inventory is left, and it keeps its items in the order
        // they were added.
        Assert.Same(inv, Assert.Single(GameObject.FindGameObjectsWithTag("Inventory")).GetComponent<Inventory>());
        Assert.Equal(new[] { all[0], all[2], all[1] }, inv.Items);
        // The drawer shows all three, Hook among them.
        Assert.Equal(new[] { "Rope", "Hook", "Key" }, Drawer());
    }

    [Fact]
    public void DestroyItemTakesTheItemOutOfTheInventoryAndTheDrawer()
    {
        GameObject[] all = { World.Item("Rope"), World.Item("Hook") };
        PlayerPrefs.SetString("SavedItems", "0 1 ");
        World.Scene("Night Street");
        World.Add<DrawerScript>("Drawer", 0, 4);
        Inventory inv = Inv(all);
        Host.Step();
        // Removes by name; a step later the item is gone from the held items and from the drawer.
        inv.destroyItem("Rope");
        Host.Step();
        Assert.Equal(new[] { all[1] }, inv.Items);
        Assert.Equal(new[] { "Hook" }, Drawer());
    }

    [Fact]
    public void PickingUpAnItemPutsItInTheInventoryAndTheDrawerOnce()
    {
        Stage s = Room();
        GameObject key = World.Item("Key", "A key.");
        var thing = (DefaultInteractable)s.Thing("Key on floor", 3, "ITEM", monologue: new[] { "+A key!" });
        thing.thisItemPrefab = key;
        Host.Step();
        // The player walks to the key's x 3 and says its monologue.
        s.RightClick(thing.gameObject);
        Assert.True(Host.RunUntil(() => s.Line == "A key!", 5));
        Assert.Equal(3f, s.player.transform.position.x);
        s.Skip();
        // After the skip and two steps the key is held once, has one drawer copy and the floor
        // object is destroyed.
        Host.Step(2);
        Assert.Equal(new[] { key }, s.inv.Items);
        Assert.Equal("Key", Assert.Single(Drawer()));
        Assert.True(thing == null);
    }

    [Fact]
    public void TheDrawerPullsDownAndUpIgnoresFloorClicksWhileDownAndSaysAnItemsMonologue()
    {
        Stage s = Room();
        s.inv.Items.Add(World.Item("Key", "+My old key.", "+Still works."));
        Host.Step();
        GameObject key = World.InDrawer("Key");
        // Pulled down, the drawer is idle down and the key sits at y 1.
        s.drawer.CloseOrOpen();
        Assert.True(s.drawer._IdleDown);
        Assert.Equal(1f, key.transform.position.y);
        // Clicks made while the drawer is down leave the player at x 0.
        s.Skip(3);
        Host.Run(1);
        Assert.Equal(0f, s.player.transform.position.x);
        // Right-clicking the key says its first line and sends the drawer up, putting the key back
        // at y 4.
        s.RightClick(key);
        Assert.Equal("My old key.", s.Line);
        Assert.False(s.drawer._IdleDown);
        Assert.Equal(4f, key.transform.position.y);
        s.Skip();
        Assert.Equal("Still works.", s.Line);
        s.Skip();
        Assert.Null(s.Line);
        // With the drawer up the same clicks bring the player to x 3, checked to three decimals.
        s.Skip(3);
        Host.Run(1);
        Assert.Equal(3f, s.player.transform.position.x, 3);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void DroppingAnItemOnItsPartnerMakesTheOutcomeWithAnAlertAndASave(bool reversed)
    {
        Stage s = Room();
        GameObject rope = World.Item("Rope"), hook = World.Item("Hook"), grapple = World.Item("Grappling Hook");
        // Each tuple names two items, the outcome item and a screen name; here Rope and Hook make
        // the grappling hook and open no screen.
        World.Combos(("Rope", "Hook", grapple, null));
        s.inv.SaveItemList.AddRange(new[] { rope, hook, grapple });
        s.inv.Items.AddRange(new[] { rope, hook });
        Host.Step();
        // Both drag orders must give the same result.
        if (reversed)
            World.Drag(World.InDrawer("Hook"), World.InDrawer("Rope").transform.position);
        else
            World.Drag(World.InDrawer("Rope"), World.InDrawer("Hook").transform.position);
        Assert.Equal(new[] { grapple }, s.inv.Items);
        Assert.Equal(new[] { "Grappling Hook" }, Drawer());
        // The outcome sits at (-6, 4), the first drawer place.
        Assert.Equal(new Vector3(-6, 4, 0), World.InDrawer("Grappling Hook").transform.position);
        Assert.Equal("Grappling Hook added to inventory.", s.alert.Text.text);
        Assert.True(s.alert.GetComponent<Animator>().enabled);
        // The grappling hook is index 2 in the save list, so "2 " is saved.
        Assert.Equal("2 ", PlayerPrefs.GetString("SavedItems"));
    }

    [Fact]
    public void AnItemDroppedOnNothingOrOnAnItemWithoutACombinationGoesBack()
    {
        Stage s = Room();
        World.Combos(("Rope", "Hook", World.Item("Grappling Hook"), null));
        s.inv.Items.AddRange(new[] { World.Item("Rope"), World.Item("Key") });
        Host.Step();
        GameObject rope = World.InDrawer("Rope");
        // Dropped on an empty spot, then on an item that has no combination, the rope goes back to
        // (-6, 4) with its collider on again.
        World.Drag(rope, new Vector3(2, 2, 0));
        Assert.Equal(new Vector3(-6, 4, 0), rope.transform.position);
        World.Drag(rope, World.InDrawer("Key").transform.position);
        Assert.Equal(new Vector3(-6, 4, 0), rope.transform.position);
        Assert.True(rope.GetComponent<BoxCollider2D>().enabled);
        Assert.Equal(new[] { "Rope", "Key" }, Drawer());
        Assert.Equal(2, s.inv.Items.Count);
    }

    // In the Night Apartment: the knife on the knot walks the player there and opens its screen (the book's
    // "BookKnot" takes the same way, as the Night Apartment's own test shows).
    [Fact]
    public void InTheNightApartmentTheKnifeOnTheKnotOpensItsScreen()
    {
        // Set before the stage is built, so the clam starts in that story state.
        PlayerPrefs.SetInt("TalkedToCop", 2);
        Stage s = Stage.Build("Night Apartment", typeof(NightBuildingClam), typeof(NightBuildingManager), typeof(NightBuildingInteractable), -3, -4.2f);
        GameObject item = World.Item("Knife");
        // This combination has no outcome item, only the "KnifeKnot" screen.
        World.Combos(("Knife", "Knot", null, "KnifeKnot"));
        s.inv.Items.Add(item);
        var knot = (NightBuildingInteractable)s.Thing("Knot", 2, "EXAMINE", y: 1);
        // The knot's target x 2 is where the player must stand when the screen opens.
        knot.targetPosition = new Vector3(2, 0, 0);
        var dial = (NightBuildingInteractable)s.Thing("Knife Dialogue", 5, "Untagged", monologue: new[] { "=Careful with that." });
        GameObject cop = World.Speaker("Cop", 4, -2);
        GameObject book = World.Obj("Book Screen"), knifeScreen = World.Obj("Knife Screen"), rest = World.Obj("All Interactables");
        book.SetActive(false);
        knifeScreen.SetActive(false);
        GameObject carObj = World.Obj("Cop Car");
        carObj.AddComponent<Animator>();
        // The clam's fields, set by name: the knot, the cop and the cop car, four required items,
        // the knife, the book and knife screens, the back arrow and the interactables' parent.
        World.Set((NightBuildingClam)s.clam, ("knot", knot.gameObject), ("knotInter", knot.gameObject), ("cop", cop), ("copCar", carObj),
            ("requiredItems", new[] { World.Item("A"), World.Item("B"), World.Item("C"), World.Item("D") }),
            ("knifeItem", item),
            ("book", book), ("backArrow", World.Obj("Back Arrow")), ("allInteractables", rest),
            ("knifeScreen", knifeScreen), ("knifeScreenDial", dial.gameObject));
        Host.Step();
        World.Drag(World.InDrawer("Knife"), knot.transform.position);
        // The drag walks the player to x 2, hides the interactables and the drawer, shows the
        // knife screen rather than the book, and starts the screen's line.
        Assert.True(Host.RunUntil(() => !rest.activeSelf, 5));
        Assert.Equal(2f, s.player.transform.position.x);
        Assert.False(s.drawer.gameObject.activeSelf);
        Assert.False(book.activeSelf);
        Assert.True(knifeScreen.activeSelf);
        Assert.Equal("Careful with that.", s.Line);
        // No outcome item is made, so the knife is still held.
        Assert.Equal(new[] { item }, s.inv.Items);
    }
}
