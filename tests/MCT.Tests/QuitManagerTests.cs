/*
 * Exercises QuitManager alongside a SaveManager that holds one image. Escape saves the results PNG
 * under persistentDataPath and then loads a menu scene. A gp.lock file in the data folder's parent
 * turns Escape into a quit. A call to Application.Quit is held back until the save is done. Each
 * test points Host.DataPath into a fresh temporary folder and restores it afterwards. The menu
 * scene is registered only by the first constructor, and its index is kept in statics for every
 * later test.
 */
using System;
using System.IO;
using MCT;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class QuitManagerTests : IDisposable
{
    /// <summary>
    /// A value of -1 means the menu scene is not registered yet; being static, it outlives each
    /// test instance.
    /// </summary>
    static int _menuIndex = -1;
    /// <summary>
    /// Set when the menu scene loads, from whether the PNG already exists; true proves the save
    /// came before the scene change.
    /// </summary>
    static bool _savedBeforeMenu;
    readonly string _root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()), _dataPath = Host.DataPath;
    bool _beforeQuit;

    static string Png => Path.Combine(Application.persistentDataPath, "Results", "Results.png");

    public QuitManagerTests()
    {
        // Host.DataPath is _root/MCT_Data, so _root is its parent folder, where the gp.lock test
        // writes its file.
        Host.DataPath = Path.Combine(_root, "MCT_Data");
        Directory.CreateDirectory(Host.DataPath);
        if (_menuIndex < 0)
        {
            Scenes.Register(); // the player's scenes keep their indices 0 and 1
            Host.AddScene("QuitManagerTests menu", () => _savedBeforeMenu = File.Exists(Png));
            SceneManager.LoadScene("QuitManagerTests menu");
            // A zero-length frame carries out the load so the menu's scene index can be read;
            // Reset then clears it again.
            Host.Frame(0);
            _menuIndex = Host.ActiveScene;
            Host.Reset();
        }
        // Cleared for every test because the static flag keeps the previous test's value.
        _savedBeforeMenu = false;
    }

    public void Dispose()
    {
        Host.Reset();
        Host.DataPath = _dataPath;
        Directory.Delete(_root, true);
    }

    void Build()
    {
        var saveManager = new GameObject("SaveManager").AddComponent<SaveManager>();
        saveManager.ImageRenderInfos.Add(new ImageRenderInfo
        {
            RenderTexture = new RenderTexture(4, 4, 0), EnglishName = "Results",
            ObjectToClone = new GameObject("Panel"), Container = new GameObject("Canvas").AddComponent<Canvas>()
        });
        var quitManager = new GameObject("QuitManager").AddComponent<QuitManager>();
        quitManager.menuSceneIndex = _menuIndex;
        quitManager.BeforeApplicationQuit.AddListener(() => _beforeQuit = true);
        // A first frame lets the components start before any key is pressed.
        Host.Frame(.02f);
    }

    [Fact]
    public void EscapeSavesTheImagesThenLoadsTheMenu()
    {
        Build();
        Input.PressKey(KeyCode.Escape);
        Host.Frame(.02f);

        Assert.Equal(_menuIndex, Host.ActiveScene);
        Assert.True(_savedBeforeMenu);
        Assert.False(Host.HasQuit);
    }

    [Fact]
    public void WithGPLockEscapeQuitsOnceTheImagesAreSaved()
    {
        File.WriteAllText(Path.Combine(_root, "gp.lock"), "");
        Build();
        Input.PressKey(KeyCode.Escape);
        Host.Frame(.02f);
        // After two frames the image exists and BeforeApplicationQuit has fired, yet the quit
        // itself only happens on the following frame.
        Host.Frame(.02f);

        Assert.True(File.Exists(Png));
        Assert.True(_beforeQuit);
        Assert.False(Host.HasQuit);
        Host.Frame(.02f);
        Assert.True(Host.HasQuit);
        // Quitting must not also load the menu scene.
        Assert.NotEqual(_menuIndex, Host.ActiveScene);
    }

    [Fact]
    public void AQuitRequestIsHeldBackUntilTheImagesAreSaved()
    {
        Build();
        Application.Quit();
        // The first frame writes the image; the quit only goes through on the next one.
        Host.Frame(.02f);

        Assert.False(Host.HasQuit);
        Assert.True(File.Exists(Png));
        Host.Frame(.02f);
        Assert.True(Host.HasQuit);
        // This quit path does not raise BeforeApplicationQuit.
        Assert.False(_beforeQuit);
    }
}
