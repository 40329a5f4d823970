// Stands in for the Unity player's scenes: scene 0 (main menu) and scene 1 (MCT), built in code and wired
// as Unity's deserialization would (private [SerializeField] fields set by reflection).
using System.Reflection;
using LorreNix.FPSCounter;
using LorreNix.Menu;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static partial class Scenes
{
    static bool _registered;

    public static void Register()
    {
        if (_registered) return;
        _registered = true;
        Host.AddScene("MainMenu", BuildMenu);
        Host.AddScene("MCT", BuildMct);
    }

    public static void BuildMenu()
    {
        var menuObject = Go("MainMenu");
        var info = menuObject.AddComponent<SoftwareInformations>();
        info.softwareName_EN = "Motor Control Test";
        info.softwareName_FR = "Test de contrôle moteur";
        info.softwareVersion = "1.0.0";
        info.productID = "MCT-0001";
        info.softwareLogo_EN = new Sprite();
        info.softwareLogo_FR = new Sprite();
        var menu = menuObject.AddComponent<MainMenu>();
        menu.softwareInformations = info;

        var header = Go("Header", menuObject);
        menu.sprite_logo = Go("Logo", header).AddComponent<Image>();
        menu.text_softwareName = Label("SoftwareName", header, "");
        menu.text_softwareVersion = Label("SoftwareVersion", header, "");
        menu.text_productUID = Label("ProductUID", header, "");

        var left = Go("UI_LeftPanel", menuObject);
        left.AddComponent<UI_LeftPanel>();
        var panels = Go("Panels", menuObject);
        menu.content_button = left.transform;
        menu.content_panel = panels.transform;

        MenuButton("Button_Tests", left, "Tests");
        var tests = Go("Panel_Tests", panels);
        Button("StartButton", tests, "Start the MCT", () => menu.StartButton(1));

        MenuButton("Button_Shortcuts", left, "Shortcuts");
        Shortcuts("Panel_Shortcuts", panels);

        Button("QuitButton", menuObject, "Quit", menu.QuitButton);

        var templates = Go("Templates", menuObject);
        menu.template_button = MenuButton("Template_Button", templates, "");
        menu.template_panel = Go("Template_Panel", templates);
        menu.template_panelShotcuts = Shortcuts("Template_PanelShortcuts", templates);
        // The components added above got Awake and OnEnable as they were added, since the tree was
        // active, and this call now sends OnDisable; in Unity, objects stored inactive in a scene
        // get none of these calls until they are activated.
        templates.SetActive(false);

        var fps = Go("FPSCounterPanel").AddComponent<FPSCounterPanel>();
        fps.TextValue = Label("FPSText", fps.gameObject, "");
    }

    static GameObject Shortcuts(string name, GameObject parent)
    {
        var panel = Go(name, parent);
        var raccourcis = panel.AddComponent<UI_Raccourcis>();
        raccourcis.content = Go("Pages", panel);
        for (int i = 1; i <= 3; i++) Label("Page_" + i, raccourcis.content, "Shortcut page " + i);
        raccourcis.leftArrow = Button("Previous", panel, "<", raccourcis.Previous).gameObject;
        raccourcis.rightArrow = Button("Next", panel, ">", raccourcis.Next).gameObject;
        return panel;
    }

    static GameObject Go(string name, GameObject parent = null)
    {
        var go = new GameObject(name);
        if (parent) go.transform.SetParent(parent.transform);
        return go;
    }

    static Text Label(string name, GameObject parent, string text)
    {
        var label = Go(name, parent).AddComponent<Text>();
        label.text = text;
        return label;
    }

    static Button Button(string name, GameObject parent, string text, UnityAction onClick)
    {
        var button = Go(name, parent).AddComponent<Button>();
        button.gameObject.AddComponent<Image>();
        Label("Label", button.gameObject, text);
        if (onClick != null) button.onClick.AddListener(onClick);
        return button;
    }

    static GameObject MenuButton(string name, GameObject parent, string text)
    {
        var button = Button(name, parent, text, null);
        var ui = button.gameObject.AddComponent<UI_Button>();
        button.onClick.AddListener(ui.SetClick);
        ui.color = new Color(.8f, .8f, .8f);
        ui.colorHover = new Color(.6f, .8f, 1f);
        ui.colorActive = new Color(.2f, .4f, 1f);
        return button.gameObject;
    }

    // Sets a private serialized field as the scene file would.
    static void Set(object target, string field, object value)
    {
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
    }
}
