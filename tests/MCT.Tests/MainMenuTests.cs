/*
 * Loads scene 0 and runs two 20 ms frames so the menu scripts have built their UI before each
 * test. Objects are reached with GameObject.Find, which returns only active objects, so a null
 * result means a panel or button is hidden or gone. Clicks call the Button's onClick and then run
 * two frames for their effects to show.
 */
using System;
using I2.Loc;
using LorreNix.Menu;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

// The player's main menu scene through its own scripts.
public class MainMenuTests : IDisposable
{
    public MainMenuTests()
    {
        Scenes.Register();
        Host.LoadScene(0);
        Frames(2);
    }

    public void Dispose() => Host.Reset();

    static void Frames(int count)
    {
        for (int i = 0; i < count; i++) Host.Frame(.02f);
    }

    static GameObject Find(string name) => GameObject.Find(name);

    static string Text(string name) => Find(name).GetComponent<Text>().text;

    static Color Colour(UI_Button button) => button.GetComponent<Image>().color;

    static void Click(string name)
    {
        Find(name).GetComponent<Button>().onClick.Invoke();
        Frames(2);
    }

    [Fact]
    public void NamesLogoAndUdiFollowTheLanguage()
    {
        var info = Object.FindObjectOfType<SoftwareInformations>();
        var logo = Find("Logo").GetComponent<Image>();
        // English is the starting language: name and logo come from the _EN fields of
        // SoftwareInformations and the device identifier label reads "UDI".
        Assert.Equal(info.softwareName_EN, Text("SoftwareName"));
        Assert.Same(info.softwareLogo_EN, logo.sprite);
        Assert.Equal("Version 1.0.0", Text("SoftwareVersion"));
        Assert.Equal("UDI : MCT-0001 - v1.0.0", Text("ProductUID"));

        // One frame after the switch is enough for the French name, logo and "IUD" label.
        LocalizationManager.CurrentLanguage = "French";
        Frames(1);
        Assert.Equal(info.softwareName_FR, Text("SoftwareName"));
        Assert.Same(info.softwareLogo_FR, logo.sprite);
        Assert.Equal("IUD : MCT-0001 - v1.0.0", Text("ProductUID"));
    }

    [Fact]
    public void MenusAndShortcutsAreAddedAndRemoved()
    {
        var menu = Object.FindObjectOfType<MainMenu>();
        menu.AddNewMenu("Reports");
        menu.AddNewShortcuts("Keys");
        // AddNewMenu creates Button_ and Panel_ objects named after the menu, the button's first
        // child holding the label; only the shortcuts panel gets a UI_Raccourcis.
        Assert.Equal("Reports", Find("Button_Reports").transform.GetChild(0).GetComponent<Text>().text);
        Assert.Null(Find("Panel_Reports").GetComponent<UI_Raccourcis>());
        Assert.NotNull(Find("Panel_Keys").GetComponent<UI_Raccourcis>());

        menu.RemoveMenu("Reports");
        Assert.Null(Find("Button_Reports"));
        Assert.Null(Find("Panel_Reports"));
        Assert.NotNull(Find("Button_Keys"));
        // GetMenus lists only menus added through these calls, not the scene's own Tests and
        // Shortcuts buttons.
        Assert.Equal(new[] { "Keys" }, menu.GetMenus());
    }

    [Fact]
    public void LeftPanelShowsTheClickedButtonsPanelInHoverAndActiveColours()
    {
        var tests = Find("Button_Tests").GetComponent<UI_Button>();
        var shortcuts = Find("Button_Shortcuts").GetComponent<UI_Button>();
        // Tests is the panel open at start, its button in colorActive and the other button in its
        // plain color.
        Assert.NotNull(Find("Panel_Tests"));
        Assert.Null(Find("Panel_Shortcuts"));
        Assert.Equal(tests.colorActive, Colour(tests));
        Assert.Equal(shortcuts.color, Colour(shortcuts));

        // Pointer enter shows colorHover from the next frame.
        shortcuts.OnPointerEnter(new PointerEventData());
        Frames(1);
        Assert.Equal(shortcuts.colorHover, Colour(shortcuts));

        Click("Button_Shortcuts");
        Assert.Null(Find("Panel_Tests"));
        Assert.NotNull(Find("Panel_Shortcuts"));
        Assert.Equal(shortcuts.colorActive, Colour(shortcuts));
        Assert.Equal(tests.color, Colour(tests));
    }

    [Fact]
    public void ShortcutsPreviousAndNextStayInRange()
    {
        Click("Button_Shortcuts");
        var shortcuts = Object.FindObjectOfType<UI_Raccourcis>();
        // Previous on page 1 keeps that page, and the Previous button is hidden there.
        shortcuts.Previous();
        Frames(1);
        Assert.NotNull(Find("Page_1"));
        Assert.Null(Find("Previous"));

        Click("Next");
        Click("Next");
        // Two Next clicks reach page 3, the last one; a further Next keeps it there and the Next
        // button is hidden.
        shortcuts.Next();
        Frames(1);
        Assert.NotNull(Find("Page_3"));
        Assert.Null(Find("Page_2"));
        Assert.Null(Find("Next"));

        Click("Previous");
        Assert.NotNull(Find("Page_2"));
        Assert.NotNull(Find("Next"));
    }

    [Fact]
    public void StartButtonLoadsTheMctScene()
    {
        // Loading takes a single frame: scene 1 is then active with its StartTestButton.
        Find("StartButton").GetComponent<Button>().onClick.Invoke();
        Host.Frame(.02f);
        Assert.Equal(1, Host.ActiveScene);
        Assert.NotNull(Find("StartTestButton"));
    }
}
