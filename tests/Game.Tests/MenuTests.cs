using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MenuTests : GameTest
{
    MenuController menu;
    GameObject cont;
    GameObject popup;

    void MainMenu()
    {
        Host.AddScene("Outside Building", null);
        World.Scene("Main Menu");
        World.Camera();
        World.Add<MusicManager>("Music", tag: "MusicManager");
        World.Add<LevelManager>("Level Manager");
        World.Add<SteamScript>("Steam");
        World.Add<jellyCounter>("Jellyfish");
        Image black = World.Add<Image>("Black");
        cont = World.Obj("Continue");
        popup = World.Obj("Popup");
        popup.SetActive(false);
        menu = World.Set(World.Add<MenuController>("Menu"), ("black", black.gameObject), ("contBtn", cont), ("popupBox", popup), ("m", World.Clip("menu", 30)));
    }

    [Fact]
    public void NewGameWithoutSaveResetsProgressAndLoadsTheOpening()
    {
        PlayerPrefs.SetString("Criminal", "true");
        PlayerPrefs.SetInt("TalkedToCop", 1);
        MainMenu();
        Host.Step();
        menu.changeScreens();
        Host.Run(0.5f);
        Assert.Equal("Main Menu", SceneManagerName());
        Assert.Equal("false", PlayerPrefs.GetString("Criminal"));
        Assert.Equal(0, PlayerPrefs.GetInt("TalkedToCop"));
        Host.Run(0.6f);
        Assert.Equal("Outside Building", SceneManagerName());
    }

    static string SceneManagerName() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
}
