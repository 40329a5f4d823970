/*
 * Checks the reaction, end-phase and velocity figures that Computer derives from a sampled
 * vertical COP trace, using one synthetic step response whose sign can be flipped. Expected
 * velocities go through the same PlatformInputHandler conversions at height 170, so Variables must
 * carry that height before Computer is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LorreNix.PlatformPackage;
using UnityEngine;
using Xunit;

namespace MCT.Tests
{
    public class ComputerTests : IDisposable
    {
        // 2 s at 50 Hz; y: 0.1 until 0.7 s, down to -0.3 at 1 s, back up to -0.2 at 1.2 s, then still
        static List<Record<Vector2>> StepResponse(float sign) => Enumerable.Range(0, 101).Select(i =>
        {
            float t = i / 50f;
            // At t 0.74 the falling ramp gives 0.1 - 0.04 * 0.4 / 0.3 ≈ 0.047, the first sample
            // under the 0.05 threshold; at t 0.72 it is still about 0.073.
            float y = t < .7f ? .1f : t <= 1f ? .1f - (t - .7f) * .4f / .3f : t <= 1.2f ? -.3f + (t - 1f) * .5f : -.2f;
            return new Record<Vector2> { Time = t, Value = new Vector2(0, sign * y) };
        }).ToList();

        static float Angle(float y) =>
            PlatformInputHandler.GetLeanAngleY(PlatformInputHandler.GetDisplacementFromCOP(new Vector2(0, y)).y, 170);

        public void Dispose() => Host.Reset();

        [Fact]
        public void StepResponseGivesReactionEndAndVelocities()
        {
            new GameObject().AddComponent<Variables>().PatientHeight = 170;
            var records = StepResponse(1);

            // First sample more than the threshold (0.05) below the pretest mean 0.1
            float? reaction = Computer.ComputeReactionTime(records, reversed: true);
            Assert.Equal(.74f, reaction.Value, 3);
            float end = Computer.ComputeEndPhaseTime(records, reaction.Value, logAxis: false);
            Assert.Equal(1f, end, 3);

            var (top, bottom) = Computer.ComputeVelocitiesTopBottom(records, reaction.Value, end);
            float yAtReaction = .1f - .04f * .4f / .3f;
            // Top velocity runs from the reaction at 0.74 s to the trough at 1 s, hence 0.26 s;
            // the bottom one divides the rebound by the 1 s from the end at 1 s to the last sample
            // at 2 s.
            Assert.Equal(Math.Abs(Angle(-.3f) - Angle(yAtReaction)) / .26f, top, 2);
            Assert.Equal(Math.Abs(Angle(-.2f) - Angle(-.3f)) / 1f, bottom, 2);
            Assert.True(top > bottom && bottom > 0);
        }

        [Fact]
        public void ReactionTimeIsNullWithoutResponseAndMirrorsWhenReversed()
        {
            // A downward step read unreversed, or a flat trace, never crosses the threshold, so no
            // reaction time comes back.
            Assert.Null(Computer.ComputeReactionTime(StepResponse(1), reversed: false));
            Assert.Null(Computer.ComputeReactionTime(StepResponse(0), reversed: true));
            Assert.Equal(.74f, Computer.ComputeReactionTime(StepResponse(-1), reversed: false).Value, 3);
        }
    }
}
