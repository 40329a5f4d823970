/*
 * Combines both feet's results with a weight symmetry value for one trial or an average of trials.
 * Its operators build new instances field by field, so sums and divisions leave the operands
 * unchanged. VelocityTop and VelocityBottom stay 0 unless EstimateVelocitiesFromFootResults fills
 * them.
 */
using System;
using Newtonsoft.Json;

namespace MCT
{
    /// <summary>
    /// A class rather than a struct, so null can mark a trial with no result.
    /// </summary>
    public class Result
    {
        public SideValues<OneFootResult> FootResults;
        public float WeightSymmetry;

        public float VelocityTop, VelocityBottom;

        public static Result Zero
        {
            get => new Result
            {
                FootResults = (OneFootResult.Zero, OneFootResult.Zero),
                WeightSymmetry = 0,
            };
        }

        /// <summary>
        /// Computes velocity by sum of left and right results. If this method is not used, they will set at 0. <c>JUST FOR DISPLAY</c>
        /// </summary>
        /// <returns>Itself</returns>
        public Result EstimateVelocitiesFromFootResults()
        {
            VelocityTop = FootResults.Left.VelocityTop + FootResults.Right.VelocityTop;
            VelocityBottom = FootResults.Left.VelocityBottom + FootResults.Right.VelocityBottom;
            // The instance itself is modified; returning it lets the call be chained on a freshly
            // built result.
            return this;
        }

        public override string ToString()
            => $"WeightSymmetry: {WeightSymmetry}, VelocityTop: {VelocityTop:F2}°/s, VelocityBottom: {VelocityBottom:F2}°/s, Left: {FootResults.Left.ToString()}, Right: {FootResults.Right.ToString()}";

        /// <summary>
        /// Left and right foot results are added separately, e.g. left reaction times 0.2 and 0.3
        /// give 0.5.
        /// </summary>
        public static Result operator +(Result a, Result b) => new Result
        {
            FootResults = (new SideValues<OneFootResult>
            {
                Left = a.FootResults.Left + b.FootResults.Left,
                Right = a.FootResults.Right + b.FootResults.Right,
            }),
            WeightSymmetry = a.WeightSymmetry + b.WeightSymmetry,
            VelocityTop = a.VelocityTop + b.VelocityTop,
            VelocityBottom = a.VelocityBottom + b.VelocityBottom,
        };

        public static Result operator *(Result a, float multiplier) => new Result
        {
            FootResults = (new SideValues<OneFootResult>
            {
                Left = a.FootResults.Left * multiplier,
                Right = a.FootResults.Right * multiplier,
            }),
            WeightSymmetry = a.WeightSymmetry * multiplier,
            VelocityTop = a.VelocityTop * multiplier,
            VelocityBottom = a.VelocityBottom * multiplier,
        };

        public static Result operator /(Result a, float divider) => a * (1 / divider);

        /// <summary>
        /// The JSON carries only the foot results and weight symmetry; the summed velocities are
        /// left out.
        /// </summary>
        public string ToJson() => FormattableString.Invariant($"{{ \"left\": {FootResults.Left.ToJson()}, \"right\": {FootResults.Right.ToJson()}, \"weight_symmetry\": {WeightSymmetry} }}");
    }
}
