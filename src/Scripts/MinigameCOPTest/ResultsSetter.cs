/*
 * Pushes results and age-range norms into the result table, bar charts and weight-symmetry
 * widgets, indexed by condition. SetNorms runs at Start using the age range from Variables, and
 * SetResult and ResetResult then update one condition at a time. Each norm or result update
 * rescales the chart groups so measured and norm bars share a maximum.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MCT.UI;
using UnityEngine;
using LorreNix;

namespace MCT
{
    public class ResultsSetter : Singleton<ResultsSetter>
    {
        [SerializeField] ResultTabular _resultTabular;

        [SerializeField] DualBarChart _reactionTimeLeft, _reactionTimeRight;
        [SerializeField] BarChart _reactionTimeLeftNorm, _reactionTimeRightNorm;

        [SerializeField] DualBarChart _velocityTop, _velocityBottom;
        [SerializeField] BarChart _velocityTopNorm, _velocityBottomNorm;

        [SerializeField] List<WeightSymmetryResultWidget> _weightSymmetries = new List<WeightSymmetryResultWidget>();
        
		public void Start() {
			SetNorms();
		}

		public void SetNorms() {
			var ageRange = Singleton<Variables>.Instance.AgeRange;

			// _weightSymmetries must hold at least Variables.ConditionNumber widgets, or indexing
			// throws.
			for (int i = 0; i < Variables.ConditionNumber; i++) {
				_reactionTimeLeftNorm.SetValueAt(i, Variables.GetNorm(ageRange, ResultSection.ReactionTime_Left, i));
				_reactionTimeRightNorm.SetValueAt(i, Variables.GetNorm(ageRange, ResultSection.ReactionTime_Right, i));
				_velocityTopNorm.SetValueAt(i, Variables.GetNorm(ageRange, ResultSection.MeanVelocity_Top, i));
				_velocityBottomNorm.SetValueAt(i, Variables.GetNorm(ageRange, ResultSection.MeanVelocity_Bottom, i));
				_weightSymmetries[i].Norm = Variables.GetWeightSymmetryNormRange(ageRange, i);
			}

			RefreshAllMaximumOverrideVals();
		}

		public void ResetResult(int conditionIndex) {
			_resultTabular.ResetRow(conditionIndex);
			
			// Only the measured charts are cleared; norm bars keep their values.
			_reactionTimeLeft.SetValueAt(conditionIndex, -1);
			_reactionTimeRight.SetValueAt(conditionIndex, -1);
			
			_velocityTop.SetValueAt(conditionIndex, -1);
			_velocityBottom.SetValueAt(conditionIndex, -1);

			_weightSymmetries[conditionIndex].Symmetry = 0;
		}

		void RefreshAllMaximumOverrideVals() {
			RefreshMaximumOverrideVal(new BarChart[] { _reactionTimeLeftNorm, _reactionTimeLeft });
			RefreshMaximumOverrideVal(new BarChart[] { _reactionTimeRightNorm, _reactionTimeRight });
			// All four velocity charts share one scale, so top and bottom velocities compare
			// directly.
			RefreshMaximumOverrideVal(new BarChart[] { _velocityTopNorm, _velocityTop, _velocityBottomNorm, _velocityBottom });
		}

		void RefreshMaximumOverrideVal(IEnumerable<BarChart> barCharts) {
			// The largest maxValue in the group becomes every chart's maximumOverrideVal; e.g.
			// maxima 16 and 22 set both to 22.
			var maximum = barCharts.Select(barChart => barChart.maxValue).Max();
			barCharts.ForEach(barChart => barChart.maximumOverrideVal = maximum);
		}

		public void SetResult(int conditionIndex, Result result) {
			_resultTabular.SetRow(conditionIndex, result);

			_reactionTimeLeft.SetValueAt(conditionIndex, result.FootResults.Left.ReactionTime);
			_reactionTimeRight.SetValueAt(conditionIndex, result.FootResults.Right.ReactionTime);

			_velocityTop.SetValueAt(conditionIndex, result.VelocityTop);
			_velocityBottom.SetValueAt(conditionIndex, result.VelocityBottom);

			_weightSymmetries[conditionIndex].Symmetry = result.WeightSymmetry;

			// Runs after the values are set, so each chart's maxValue is read with the new value
			// in place.
			RefreshAllMaximumOverrideVals();
		}
	}
}
