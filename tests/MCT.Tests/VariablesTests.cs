/*
 * Checks Variables' result store and norm tables. A condition's average uses only the trials that
 * are stored. Maxima take each field's largest value across the condition averages. A Result's
 * JSON reads the same in any culture. Norms are looked up by age range and section.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace MCT.Tests
{
    public class VariablesTests : IDisposable
    {
        /// <summary>
        /// Builds a Result with only the fields that the averages and maxima here compare.
        /// </summary>
        static Result Make(float reactionLeft, float reactionRight, float symmetry, float top, float bottom) => new Result
        {
            FootResults = (new OneFootResult { ReactionTime = reactionLeft }, new OneFootResult { ReactionTime = reactionRight }),
            WeightSymmetry = symmetry,
            VelocityTop = top,
            VelocityBottom = bottom,
        };

        public void Dispose() => Host.Reset();

        [Fact]
        public void ConditionAveragesTheTrialsPresentAndMaximaTakeEachFieldsLargest()
        {
            var variables = new GameObject().AddComponent<Variables>();
            // With no results stored, there are no maxima.
            Assert.Null(variables.GetMaxima());

            var first = Make(.1f, .3f, .2f, 10, 1);
            var third = Make(.3f, .5f, .4f, 20, 3);
            first.FootResults.Left.EndPhaseTime = .5f;
            third.FootResults.Left.EndPhaseTime = .7f;
            variables.SetResult(0, 0, first);
            // Condition 0 has trials 0 and 2 with trial 1 empty; condition 4 has trial 1 alone.
            variables.SetResult(0, 2, third);
            variables.SetResult(4, 1, Make(.4f, .1f, .1f, 5, 6));

            var average = variables.GetConditionAveragedResult(0);
            // The average is taken over the two trials present: (0.1 + 0.3) / 2 = 0.2, not a
            // division by three.
            Assert.Equal(.2f, average.FootResults.Left.ReactionTime, 5);
            Assert.Equal(.4f, average.FootResults.Right.ReactionTime, 5);
            Assert.Equal(.3f, average.WeightSymmetry, 5);
            Assert.Equal(15f, average.VelocityTop, 5);
            Assert.Equal(2f, average.VelocityBottom, 5);
            // End phase times are averaged too: (0.5 + 0.7) / 2 = 0.6.
            Assert.Equal(.6f, average.FootResults.Left.EndPhaseTime, 5);
            // A condition without any trials averages to null.
            Assert.Null(variables.GetConditionAveragedResult(1));

            var maxima = variables.GetMaxima();
            Assert.Equal(.4f, maxima.FootResults.Left.ReactionTime, 5);
            Assert.Equal(.4f, maxima.FootResults.Right.ReactionTime, 5);
            // The maxima compare condition averages, not raw trials: symmetry is condition 0's
            // average 0.3, not the third trial's 0.4, and VelocityTop is 15, not 20.
            Assert.Equal(.3f, maxima.WeightSymmetry, 5);
            Assert.Equal(15f, maxima.VelocityTop, 5);
            Assert.Equal(6f, maxima.VelocityBottom, 5);
        }

        [Fact]
        public void ResultJsonReadsTheSameWhateverTheDecimalSeparator()
        {
            var result = Make(.25f, .5f, -.125f, 0, 0);
            result.FootResults.Right.EndPhaseTime = 1.5f;
            var culture = CultureInfo.CurrentCulture;
            // French formatting uses a comma as the decimal separator; the JSON must still hold
            // numbers that parse back exactly.
            CultureInfo.CurrentCulture = new CultureInfo("fr-FR");
            try
            {
                var json = JObject.Parse(result.ToJson());
                Assert.Equal(.25f, (float)json["left"]["reaction_time"]);
                Assert.Equal(1.5f, (float)json["right"]["end_phase_time"]);
                Assert.Equal(-.125f, (float)json["weight_symmetry"]);
            }
            finally { CultureInfo.CurrentCulture = culture; }
        }

        [Fact]
        public void NormsAreLookedUpByAgeRangeAndSection()
        {
            Assert.Equal(.2f, Variables.GetNorm(AgeRange.From20To59, ResultSection.ReactionTime_Left, 0));
            Assert.Equal(.15f, Variables.GetNorm(AgeRange.From60To69, ResultSection.ReactionTime_Right, 5));
            Assert.Equal(13f, Variables.GetNorm(AgeRange.From60To69, ResultSection.MeanVelocity_Top, 4));
            Assert.Equal(2f, Variables.GetNorm(AgeRange.From70To79, ResultSection.MeanVelocity_Bottom, 2));
            Assert.Equal(.255f, Variables.GetWeightSymmetryNormRange(AgeRange.From70To79, 3));
            // Weight symmetry has no GetNorms entry; its norms come from
            // GetWeightSymmetryNormRange.
            Assert.Throws<KeyNotFoundException>(() => Variables.GetNorms(AgeRange.From20To59, ResultSection.WeightSymmetry_Right));
        }
    }
}
