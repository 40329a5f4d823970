/*
 * Checks how LogicalModifiers clamps its four axes, interpolates them one by one, and reads them
 * from a seat transform relative to a base transform.
 */
using System;
using LorreNix.PlatformPackage;
using UnityEngine;
using Xunit;

namespace MCT.Tests
{
    public class LogicalModifiersTests : IDisposable
    {
        static float[] Axes(LogicalModifiers m) => new[] { m.Pitch, m.Roll, m.Heave, m.Surge };

        public void Dispose() => Host.Reset();

        [Fact]
        public void AxesAreClampedAndLerpIsPerAxisWithClampedT()
        {
            // Pitch and roll clamp to -1..1 while surge clamps to 0..1, so a surge of -1 becomes 0
            // and 4 becomes 1.
            Assert.Equal(new[] { 1f, -1f, .5f, 0f }, Axes(new LogicalModifiers(2, -3, .5f, -1)));
            Assert.Equal(new[] { 0f, 0f, 0f, 1f }, Axes(new LogicalModifiers(0, 0, 0, 4)));

            var a = new LogicalModifiers(0, 0, 0, 0);
            var b = new LogicalModifiers(1, -1, .5f, 1);
            Assert.Equal(new[] { .5f, -.5f, .25f, .5f }, Axes(LogicalModifiers.Lerp(a, b, .5f)));
            // A t of 3 is clamped to 1, which gives b itself.
            Assert.Equal(Axes(b), Axes(LogicalModifiers.Lerp(a, b, 3)));
        }

        [Fact]
        public void TransformGivesTiltOver12DegreesAndOffsetsOverTheTravel()
        {
            var baseTransform = new GameObject().transform;
            var seat = new GameObject().transform;
            // 0.0375 m up reads as heave 0.5 and 0.05 m forward as surge 0.5.
            seat.position = new Vector3(0, .0375f, .05f);

            // nose down (Unity: +x rotation) is positive pitch
            seat.rotation = Quaternion.Euler(6, 0, 0);
            var m = new LogicalModifiers(seat, baseTransform);
            Assert.Equal(.5f, m.Pitch, 3);
            Assert.Equal(0f, m.Roll, 3);
            Assert.Equal(.5f, m.Heave, 3);
            Assert.Equal(.5f, m.Surge, 3);

            // A -3 degree turn about z gives roll 0.25, a quarter of the 12 degree range.
            seat.rotation = Quaternion.Euler(0, 0, -3);
            m = new LogicalModifiers(seat, baseTransform);
            Assert.Equal(0f, m.Pitch, 3);
            Assert.Equal(.25f, m.Roll, 3);
        }
    }
}
