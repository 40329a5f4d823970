/*
 * Checks SaveManager's image export. SaveImageResults clones the panel into the canvas and
 * finishes on the next frame: it writes a PNG named for the current I2 Localization language under
 * persistentDataPath/Results, removes the clone and invokes the callback. The private static
 * DeleteWhiteEdges is reached through reflection; it crops a texture to the box around its
 * non-white pixels. Each test works in its own temporary data folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using I2.Loc;
using MCT;
using UnityEngine;
using Xunit;

public class SaveManagerTests : IDisposable
{
    readonly string _root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()), _dataPath = Host.DataPath;

    public SaveManagerTests() => Host.DataPath = Directory.CreateDirectory(Path.Combine(_root, "MCT_Data")).FullName;

    public void Dispose()
    {
        Host.Reset();
        Host.DataPath = _dataPath;
        Directory.Delete(_root, true);
    }

    /// <summary>
    /// Reads a four-byte big-endian integer, the way a PNG stores its IHDR width and height at byte
    /// offsets 16 and 20.
    /// </summary>
    static int BigEndian(byte[] bytes, int at) => bytes[at] << 24 | bytes[at + 1] << 16 | bytes[at + 2] << 8 | bytes[at + 3];

    [Fact]
    public void SavesThePictureUnderTheNameOfTheLanguageAndKeepsTheSizeOfAnAllWhiteOne()
    {
        // With French as the current language, the file takes FrenchName, giving Resultats.png.
        LocalizationManager.CurrentLanguage = "French";
        var saveManager = new GameObject("SaveManager").AddComponent<SaveManager>();
        saveManager.ImageRenderInfos.Add(new ImageRenderInfo
        {
            RenderTexture = new RenderTexture(8, 5, 0), WhiteBackground = true, DeleteWhiteEdges = true,
            EnglishName = "Results", FrenchName = "Resultats",
            ObjectToClone = new GameObject("Panel"), Container = new GameObject("Canvas").AddComponent<Canvas>()
        });
        var saved = false;

        saveManager.SaveImageResults(() => saved = true);
        Assert.NotNull(GameObject.Find("Panel(Clone)"));
        // Saving does not finish within the call; nothing is reported until a frame runs.
        Assert.False(saved);
        Host.Frame(.02f);

        Assert.True(saved);
        Assert.Null(GameObject.Find("Panel(Clone)"));
        var folder = Path.Combine(Application.persistentDataPath, "Results");
        Assert.Equal(new[] { "Resultats.png" }, Directory.GetFiles(folder).Select(Path.GetFileName));
        var png = File.ReadAllBytes(Path.Combine(folder, "Resultats.png"));
        // An all-white picture with DeleteWhiteEdges on keeps its full 8 x 5 size instead of being
        // cut down to nothing.
        Assert.Equal(8, BigEndian(png, 16));
        Assert.Equal(5, BigEndian(png, 20));
    }

    [Fact]
    public void CutsTheWhiteEdgesOfAPicture()
    {
        var picture = new Texture2D(6, 5);
        for (int x = 0; x < 6; x++)
            for (int y = 0; y < 5; y++)
                picture.SetPixel(x, y, x == 1 && y == 1 || x == 3 && y == 3 ? Color.black : Color.white);

        var cut = (Texture2D)typeof(SaveManager).GetMethod("DeleteWhiteEdges", BindingFlags.NonPublic | BindingFlags.Static)
            .Invoke(null, new object[] { picture });

        // The non-white box runs from x 1 to 3 and y 1 to 3, so 3 x 3, with the black pixels at
        // opposite corners and a white centre.
        Assert.Equal(3, cut.width);
        Assert.Equal(3, cut.height);
        Assert.Equal(Color.black, cut.GetPixel(0, 0));
        Assert.Equal(Color.white, cut.GetPixel(1, 1));
        Assert.Equal(Color.black, cut.GetPixel(2, 2));
    }
}
