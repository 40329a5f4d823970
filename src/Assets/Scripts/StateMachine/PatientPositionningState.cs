/*
 * Waits until the patient's weight symmetry stays within Variables.MaxSymmetryDifference for three
 * unbroken seconds, showing the hold on the circular indicator, then moves to RandomDelay. Leaving
 * the state advances the condition's progress bar by ProgressPart without animation and hides the
 * symmetry popup.
 */
using UnityEngine;
using LorreNix;

namespace MCT.StateMachine
{
    public class PatientPositionning : State
    {
        // Attributes
        private const float _holdPositionDuration = 3; // [seconds]
        private float _holdPositionDurationRemaining = _holdPositionDuration;
        public const float ProgressPart = 0.2f;

        public PatientPositionning(SharedData sharedData) : base(sharedData)
        {
        }

        public override void Enter()
        {
            _sharedData.WeightSymmetryPopup.Show();
        }

        public override void Exit()
        {
            var condition = _sharedData.UIConditions[_sharedData.CurrentConditionIndex.Value];
            condition.ProgressBar.TweenTo(condition.ProgressBar.Progress + ProgressPart, animate: false);

            _sharedData.WeightSymmetryPopup.Hide();
        }

        public override StateBehaviour.State Process()
        {
            if (!PatientIsInPosition())
            {
                // Any frame out of position restarts the full three-second hold and empties the
                // indicator.
                _holdPositionDurationRemaining = _holdPositionDuration;
                _sharedData.CircularProgressIndicator.Progress = 0;

                return this;
            }

            _holdPositionDurationRemaining -= Time.deltaTime;

            if (_holdPositionDurationRemaining <= 0f)
            {
                _sharedData.CircularProgressIndicator.Progress = 1;
                _sharedData.CircularProgressIndicator.CompleteThenFade();

                return new RandomDelay(_sharedData);
            }
            else
            {
                // The fill tracks the hold: with 1.5 s of 3 s remaining, progress is 1 - 1.5/3 =
                // 0.5.
                _sharedData.CircularProgressIndicator.Progress =
                    1f - _holdPositionDurationRemaining / _holdPositionDuration;

                return this;
            }
        }

        /// <summary>
        /// Uses the absolute value, so a deviation to either side of zero is treated the same way.
        /// </summary>
        public static bool PatientIsInPosition()
        {
            var weightSymmetry = Singleton<Variables>.Instance.Symmetry;
            return Mathf.Abs(weightSymmetry) <= Variables.MaxSymmetryDifference;
        }
    }
}
