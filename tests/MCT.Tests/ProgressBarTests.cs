/*
 * Checks the two ways ProgressBar moves its Fill image. With animate set, Progress jumps to the
 * target while fillAmount moves over TransitionDuration.Short of simulated frames. Without it, the
 * fill is set at once and any tween still running is cancelled.
 */
using System;
using MCT.UI;
using MCT.UI.Constants;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ProgressBarTests : IDisposable
{
    readonly ProgressBar _bar = new GameObject("ProgressBar").AddComponent<ProgressBar>();

    public ProgressBarTests()
    {
        _bar.Fill = new GameObject("Fill").AddComponent<Image>();
        // The fill starts at 0, so the animated test can see that it has not moved before any
        // frame runs.
        _bar.Fill.fillAmount = 0;
    }

    public void Dispose() => Host.Reset();

    [Fact]
    public void AnimatedReachesTheValueOverTime()
    {
        _bar.TweenTo(.6f, animate: true);
        Assert.Equal(.6f, _bar.Progress);
        Assert.Equal(0f, _bar.Fill.fillAmount);

        Host.Frame(TransitionDuration.Short / 2);
        // Halfway through the duration the fill lies strictly between its start and its target.
        Assert.InRange(_bar.Fill.fillAmount, .01f, .59f);

        Host.Frame(TransitionDuration.Short / 2);
        Assert.Equal(.6f, _bar.Fill.fillAmount, 3);
    }

    [Fact]
    public void NotAnimatedIsAtOnceAndStopsARunningTween()
    {
        _bar.TweenTo(1, animate: true);
        _bar.TweenTo(.3f, animate: false);
        Assert.Equal(.3f, _bar.Fill.fillAmount);

        // A whole second later the fill is still 0.3, which shows the earlier tween towards 1 was
        // stopped.
        Host.Frame(1);
        Assert.Equal(.3f, _bar.Fill.fillAmount);
    }
}
