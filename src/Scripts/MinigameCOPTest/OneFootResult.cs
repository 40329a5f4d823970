/*
 * Holds the timing and angular-velocity measures for one foot and supports field-by-field addition
 * and scaling. Trial results can therefore be summed and divided into averages, then written out
 * as JSON.
 */
using System;
using Newtonsoft.Json;

namespace MCT
{
    public struct OneFootResult
    {
        public float ReactionTime, EndPhaseTime;
        public float VelocityTop, VelocityBottom;

        public static OneFootResult Zero
        {
            // Same as default(OneFootResult); used as the starting value when summing.
            get => new OneFootResult
            {
                ReactionTime = 0,
                EndPhaseTime = 0,
                VelocityTop = 0,
                VelocityBottom = 0,
            };
        }

        public override string ToString()
            => $"Result => ReactionTime: {ReactionTime}s, VelocityTop: {VelocityTop}°/s, VelocityBottom: {VelocityBottom}°/s";

        public static OneFootResult operator +(OneFootResult a, OneFootResult b) => new OneFootResult
        {
            ReactionTime = a.ReactionTime + b.ReactionTime,
            EndPhaseTime = a.EndPhaseTime + b.EndPhaseTime,
            VelocityTop = a.VelocityTop + b.VelocityTop,
            VelocityBottom = a.VelocityBottom + b.VelocityBottom,
        };

        public static OneFootResult operator *(OneFootResult a, float multiplier) => new OneFootResult
        {
            ReactionTime = a.ReactionTime * multiplier,
            EndPhaseTime = a.EndPhaseTime * multiplier,
            VelocityTop = a.VelocityTop * multiplier,
            VelocityBottom = a.VelocityBottom * multiplier,
        };

        /// <summary>
        /// Multiplies by the reciprocal, so a divider of 0 turns nonzero fields into infinity and
        /// zero fields into NaN.
        /// </summary>
        public static OneFootResult operator /(OneFootResult a, float divider) => a * (1 / divider);

        /// <summary>
        /// Invariant formatting keeps '.' as the decimal separator whatever the machine culture,
        /// while ToString uses the current culture.
        /// </summary>
        public string ToJson() => FormattableString.Invariant($"{{ \"reaction_time\": {ReactionTime}, \"end_phase_time\": {EndPhaseTime}, \"velocity_top\": {VelocityTop}, \"velocity_bottom\": {VelocityBottom} }}");
    }
}
