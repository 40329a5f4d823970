/*
 * Records a baseline before the platform moves. Enter clears old statokinesigram records, starts
 * recording, binds the condition's line renderer links and sets the drawers recording. Process
 * counts down Duration and hands over to Translation, or to Interrupting if the interruption
 * button was clicked.
 */
using UnityEngine;
using MCT.UI;
using LorreNix;

namespace MCT.StateMachine
{
    public class Pretesting : State
    {
        // Attributes
        private bool _interrupted;
        private float _timeRemaining;
        public const float ProgressPart = .15f;
        // Time [seconds]
        public const float Duration = .5f;

        public Pretesting(SharedData data) : base(data)
        {
        }

        public override void Enter()
        {
            // Clearing before starting keeps records from an earlier or interrupted trial out of
            // this one.
            Singleton<StatokinesigramManager>.Instance.ClearRecords();
            Singleton<StatokinesigramManager>.Instance.StartRecording();

            // The added frame offsets the decrement in the first Process, so about the full
            // Duration elapses.
            _timeRemaining = Duration + Time.deltaTime;

            _sharedData.InterruptionButton.onClick.AddListener(OnInterruptionClicked);

            Condition condition = _sharedData.UIConditions[_sharedData.CurrentConditionIndex.Value];

            condition.UILineRendererDrawerLinkLeft.BindToLineRenderer();
            condition.UILineRendererDrawerLinkRight.BindToLineRenderer();

            _sharedData.LineRendererDrawers.ForEach(lrd =>
            {
                lrd.Recording = true;
            });
        }

        public override void Exit()
        {
            Condition condition = _sharedData.UIConditions[_sharedData.CurrentConditionIndex.Value];
            // This also runs when leaving for Interrupting. The bar jumps by 0.2 + 0.15 = 0.35
            // without animation, so from 0.2 it goes to 0.55.
            condition.ProgressBar.TweenTo(condition.ProgressBar.Progress + PatientPositionning.ProgressPart + ProgressPart, animate: false);

            _sharedData.InterruptionButton.onClick.RemoveListener(OnInterruptionClicked);
        }

        public override StateBehaviour.State Process()
        {
            // The interruption check comes before the timer, so a pending click wins even when
            // time has run out.
            if (_interrupted)
            {
                return new Interrupting(_sharedData);
            }

            _timeRemaining -= Time.deltaTime;

            if (_timeRemaining < 0f)
            {
                return new Translation(_sharedData);
            }
            else
            {
                return this;
            }
        }

        private void OnInterruptionClicked()
        {
            _interrupted = true;
        }
    }
}
