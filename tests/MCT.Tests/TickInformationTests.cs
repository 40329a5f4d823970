/*
 * Checks TickInformation, one reading of a plate's four sensors. The ref constructor parses a
 * frame of hex byte strings and times it from the tick difference to the previous tick and date,
 * which it updates for the next frame. GetWeight sums sensors by PlatformWeightFlag. The
 * arithmetic operators combine sensor values while keeping the left operand's time and ticks.
 */
using System;
using System.Collections.Generic;
using LorreNix.PlatformPackage;
using Xunit;

namespace MCT.Tests
{
    public class TickInformationTests
    {
        // FF FF FE, tick, then rear-left, rear-right, front-right, front-left (kg x 10000)
        static List<string> Frame(int tick) => new List<string>(string.Format(
            "FF FF FE {0:X2} {1:X2} 01 86 A0 00 C3 50 03 0D 40 00 27 10", tick >> 8, tick & 0xFF).Split(' '));

        [Fact]
        public void FrameIsParsedAndTimedFromTheTickDifferenceAcrossRollOver()
        {
            int previousTick = 18000;
            var previousDate = new DateTime(2024, 1, 1);
            var before = DateTime.Now;

            // Both ref arguments are updated, so the next frame is timed from this one.
            var tick = new TickInformation(Frame(490), ref previousTick, ref previousDate);

            Assert.Equal(490, tick.ticks);
            Assert.Equal(10f, tick.rearLeft);
            Assert.Equal(5f, tick.rearRight);
            Assert.Equal(20f, tick.frontRight);
            Assert.Equal(1f, tick.frontLeft);
            // (18761 + 490 - 18000) % 18761 = 1251 ticks: one 75 Hz frame, 13.3 ms (AddMilliseconds rounds on .NET Framework)
            Assert.InRange((tick.realTime - new DateTime(2024, 1, 1)).TotalMilliseconds, 13, 1251 * TickInformation.TickToMillisecond);
            Assert.Equal(490, previousTick);
            Assert.True(previousDate >= before);

            // The first frame of a series is its own baseline: timed now, not ahead by its tick count
            previousTick = -1;
            var first = new TickInformation(Frame(18000), ref previousTick, ref previousDate);
            Assert.Equal(18000, previousTick);
            Assert.InRange((first.realTime - DateTime.Now).TotalMilliseconds, -1000, 1);
        }

        [Fact]
        public void FlagsSumTheirSensorsAndOperatorsKeepTheLeftOperandsTime()
        {
            var date = new DateTime(2024, 1, 1);
            // After the date and ticks come frontLeft 1, frontRight 2, rearLeft 4 and rearRight 8,
            // as the sums below show: Left is 1 + 4 and Right is 2 + 8.
            var t = new TickInformation(date, 7, 1, 2, 4, 8);

            Assert.Equal(5f, t.GetWeight(PlatformWeightFlag.Left));
            Assert.Equal(3f, t.GetWeight(PlatformWeightFlag.Front));
            Assert.Equal(10f, t.GetWeight(PlatformWeightFlag.Right));
            Assert.Equal(15f, t.GetWeight(PlatformWeightFlag.Total));

            // For rearRight: (8 - 1) * 2 / 4 + 0.5 * 8 = 3.5 + 4 = 7.5.
            var r = (t - new TickInformation(DateTime.Now, 1, 1, 1, 1, 1)) * 2f / 4f + 0.5f * t;
            Assert.Equal(date, r.realTime);
            Assert.Equal(7, r.ticks);
            Assert.Equal(new[] { .5f, 1.5f, 3.5f, 7.5f }, new[] { r.frontLeft, r.frontRight, r.rearLeft, r.rearRight });
        }
    }
}
