/*
 * Feeds a CONSTANT_JERK KalmanFilter 150 timestamped samples at 75 Hz and checks its estimate and
 * its prediction ahead of the last sample.
 */
using System;
using LorreNix.PlatformPackage;
using Xunit;

namespace MCT.Tests
{
    public class KalmanFilterTests
    {
        /// <summary>
        /// Ten seconds back, so the two seconds of samples end 8 s before the moment Wait is
        /// checked at.
        /// </summary>
        static readonly DateTime Start = DateTime.Now.AddSeconds(-10);

        // 75 Hz samples for 2 s from Start
        static KalmanFilter Feed(Func<double, float> value)
        {
            var filter = new KalmanFilter(value(0), KalmanFilter.KalmanModel.CONSTANT_JERK, .01f, .00121f, Start);
            for (int i = 1; i <= 150; i++)
                filter.Apply(value(i / 75.0), Start.AddSeconds(i / 75.0));
            return filter;
        }

        [Fact]
        public void SettlesOnANoisyConstant()
        {
            // Samples alternate 20.05 and 19.95 by index, so their mean is 20.
            var filter = Feed(t => (int)Math.Round(t * 75) % 2 == 0 ? 20.05f : 19.95f);
            Assert.Equal(20, filter.PredictWithoutChange(Start.AddSeconds(2)).x, .02);
        }

        [Fact]
        public void FollowsARampAndPredictsAlongIt()
        {
            var filter = Feed(t => 10 * (float)t);
            Assert.Equal(20, filter.PredictWithoutChange(Start.AddSeconds(2)).x, .1);
            Assert.Equal(21, filter.PredictWithoutChange(Start.AddSeconds(2.1)).x, .1);
        }

        [Fact]
        public void WaitKeepsTheValueOverAPause()
        {
            var filter = Feed(t => 10 * (float)t);
            filter.Wait();
            // The ramp carried on to now would read about 100 (10 per second over 10 s); after
            // Wait the estimate stays near the last value, 20.
            Assert.Equal(20, filter.PredictWithoutChange(DateTime.Now).x, .1);
        }
    }
}
