/*
 * Holds session settings and per-condition, per-trial results, plus static norm tables by age
 * range. Results starts as a grid of ConditionNumber conditions by TrialNumber trials filled with
 * null. SetResult fills slots, and averaging skips nulls so unplayed trials don't count. GetMaxima
 * averages each condition and takes the per-field maximum across them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LorreNix;

namespace MCT
{
	public class Variables : Singleton<Variables> {
		public bool Autovalidation = false;

		public AgeRange AgeRange;
		public float PatientHeight = 170f;

		/// <summary>
		/// Written each frame by the statokinesigram manager while the patient stands on the
		/// platform and an indicator is assigned.
		/// </summary>
		public float Symmetry = 0;

		public const float MaxSymmetryDifference = 0.1f;
		public const float MaxTheoryReachable = 8f;

		public const int ConditionNumber = 6;
		public const int TrialNumber = 3;

		private Dictionary<int, Dictionary<int, Result>> Results = new Dictionary<int, Dictionary<int, Result>>();
		/// <summary>
		/// Each array holds one value per condition, indexed 0 to 5. An age range missing from the
		/// table makes lookups throw KeyNotFoundException.
		/// </summary>
		private static Dictionary<AgeRange, Dictionary<ResultSection, float[]>> _norms = new Dictionary<AgeRange, Dictionary<ResultSection, float[]>>() {
			{ AgeRange.From20To59, new Dictionary<ResultSection, float[]>() {
				{ ResultSection.ReactionTime_Left, new float[] { 0.2f, 0.15f, 0.14f, 0.2f, 0.16f, 0.16f } },
				{ ResultSection.MeanVelocity_Top, new float[] { 6f, 13f, 16f, 8f, 15f, 16f } },
				{ ResultSection.MeanVelocity_Bottom, new float[] { 0f, 1f, 1f, 0f, 2f, 4f }},
				{ ResultSection.WeightSymmetry_Left, new float[] { 0.175f, 0.175f, 0.185f, 0.195f, 0.2f, 0.19f }},
			}},
			{ AgeRange.From60To69, new Dictionary<ResultSection, float[]>() {
				{ ResultSection.ReactionTime_Left, new float[] { 0.2f, 0.15f, 0.15f, 0.2f, 0.16f, 0.15f } },
				{ ResultSection.MeanVelocity_Top, new float[] { 12f, 14f, 14f, 9f, 13f, 16f } },
				{ ResultSection.MeanVelocity_Bottom, new float[] { 0f, 1f, 3f, 0f, 3f, 3f }},
				{ ResultSection.WeightSymmetry_Left, new float[] { 0.155f, 0.16f, 0.17f, 0.19f, 0.195f, 0.19f }},
			}},
			{ AgeRange.From70To79, new Dictionary<ResultSection, float[]>() {
				{ ResultSection.ReactionTime_Left, new float[] { 0.2f, 0.16f, 0.16f, 0.2f, 0.16f, 0.15f } },
				{ ResultSection.MeanVelocity_Top, new float[] { 9f, 16f, 18f, 11f, 16f, 17f } },
				{ ResultSection.MeanVelocity_Bottom, new float[] { 0f, 0f, 2f, 0f, 3f, 4f }},
				{ ResultSection.WeightSymmetry_Left, new float[] { 0.21f, 0.205f, 0.205f, 0.255f, 0.205f, 0.235f } }
			}}
		};

		public static float[] GetWeightSymmetryNormRanges(AgeRange ageRange) => _norms[ageRange][ResultSection.WeightSymmetry_Left];
		/// <summary>
		/// Weight symmetry norms are read here directly, since GetNorms rejects that section.
		/// </summary>
		public static float GetWeightSymmetryNormRange(AgeRange ageRange, int conditionIndex) => GetWeightSymmetryNormRanges(ageRange)[conditionIndex];

		public static float[] GetNorms(AgeRange ageRange, ResultSection resultSection) {
			switch(resultSection) {
				case ResultSection.ReactionTime_Left:
					return _norms[ageRange][ResultSection.ReactionTime_Left];

				case ResultSection.ReactionTime_Right:
					// Both reaction-time sections read the ReactionTime_Left array, so left and
					// right share one norm per condition.
					return _norms[ageRange][ResultSection.ReactionTime_Left];

				case ResultSection.MeanVelocity_Top:
					return _norms[ageRange][ResultSection.MeanVelocity_Top];

				case ResultSection.MeanVelocity_Bottom:
					return _norms[ageRange][ResultSection.MeanVelocity_Bottom];

				default:
					// WeightSymmetry_Left and any other section land here.
					throw new KeyNotFoundException("Key is not handled, please use Variables.GetWeightSymmetryNormRanges instead.");
			}
		}

		public static float GetNorm(AgeRange ageRange, ResultSection resultSection, int conditionIndex) =>
			GetNorms(ageRange, resultSection)[conditionIndex];

		private Variables() {
			Results = new Dictionary<int, Dictionary<int, Result>>();

			// Every slot exists up front, so GetResult on a valid index returns null for an
			// unplayed trial instead of throwing.
			for (int i = 0; i < ConditionNumber; i++) {
				var dict = new Dictionary<int, Result>();

				for (int j = 0; j < TrialNumber; j++)
					dict.Add(j, null);

				Results.Add(i, dict);
			}
		}

		public void SetResult(int conditionIndex, int trialIndex, Result result) {
			// The outer lookup throws for an unknown condition, while an unknown trial index adds
			// a new slot that later averages include.
			Results[conditionIndex][trialIndex] = result;
		}

		public Result GetResult(int conditionIndex, int trialIndex) {
			return Results[conditionIndex][trialIndex];
		}

		public Result GetMaxima() {
			// The query is deferred, so Count and each Max recompute every condition's average.
			var conditionsArr = Results.Select(conditionToTrials => ComputeConditionAveragedResult(conditionToTrials.Value.Values)).Where(res => res != null);

			if (conditionsArr.Count() == 0)
				return null;

			// Only the reaction times of the foot results are filled; their other fields stay 0.
			return new Result {
				FootResults = (new OneFootResult { ReactionTime = conditionsArr.Select(res => res.FootResults.Left.ReactionTime).Max() }, new OneFootResult { ReactionTime = conditionsArr.Select(res => res.FootResults.Right.ReactionTime).Max() }),
				WeightSymmetry = conditionsArr.Select(res => res.WeightSymmetry).Max(),
				VelocityTop = conditionsArr.Select(res => res.VelocityTop).Max(),
				VelocityBottom = conditionsArr.Select(res => res.VelocityBottom).Max(),
			};
		}

		/// <summary>
		/// Indexing throws KeyNotFoundException for a condition outside the grid.
		/// </summary>
		public Result GetConditionAveragedResult(int conditionIndex) => 
			ComputeConditionAveragedResult(Results[conditionIndex].Values.Where(potentialResult => potentialResult != null));

		public static Result ComputeConditionAveragedResult(IEnumerable<Result> results) {
			var availableResults = results.Where(res => res != null);

			if (availableResults.Count() == 0)
				return null;

			// Sums from Result.Zero and divides by the count; e.g. weight symmetries 0.2 and 0.4
			// give 0.6 / 2 = 0.3.
			return availableResults.Aggregate(Result.Zero, (sum, newOne) => sum + newOne, res => res / availableResults.Count());
		}
	}
}
