/*
 * Drives the main menu scene frame by frame: F toggles an FPSText object that shows the frame rate
 * in a colour set by its band.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The FPS counter of the player's main menu scene.
public class FPSCounterTests : IDisposable
{
    public void Dispose() => Host.Reset();

    static void Frames(float fps, float seconds)
    {
        // Runs fps × seconds frames of 1/fps each, e.g. 90 frames of about 11 ms for one second at
        // 90.
        for (int i = 0; i < fps * seconds; i++) Host.Frame(1 / fps);
    }

    [Fact]
    public void FShowsAndHidesTheFrameRateInTheColourOfItsBand()
    {
        Scenes.Register();
        Host.LoadScene(0);
        Frames(90, 1);
        Assert.Null(GameObject.Find("FPSText"));

        Input.PressKey(KeyCode.F);
        Frames(90, 1);
        var text = GameObject.Find("FPSText").GetComponent<Text>();
        Assert.Equal("<color=#00FF00>90</color>", text.text);
        Frames(30, 2);
        Assert.Equal("<color=#FF5500>30</color>", text.text);

        Input.PressKey(KeyCode.F);
        Host.Frame(1 / 30f);
        Assert.Null(GameObject.Find("FPSText"));
    }
}
