/*
 * Holds the platform after the translation and advances the progress bar, then closes the trial.
 * Exit stops the statokinesigram recording. Unless the operator interrupted, Exit also turns the
 * records into a per-foot Result, stores it in Variables and sends the condition's average to
 * ResultsSetter, and it clears the records last. Process routes to Interrupting, to End after the
 * last condition and trial, or otherwise to Validation or ConditionChoice depending on
 * Autovalidation.
 */
using System;
using System.Linq;
using UnityEngine;
using MCT.UI;
using LorreNix;
using LorreNix.PlatformPackage;

namespace MCT.StateMachine
{
    public class PatientStabilization : State
    {
        // Attributes
        private bool _interrupted;
        private float _timeRemaining;
        private float _timeTotal;
        public const float ProgressPart = .15f;
        private float _initProgress;

        public PatientStabilization(SharedData data) : base(data)
        {
        }

        public override void Enter()
        {
            // Translation and stabilization share a two-second window: a TranslationTime of 0.6 s
            // leaves 1.4 s plus one frame. At 2 s or more the total drops to about one frame or
            // below, and the state ends on its first Process.
            _timeTotal = 2f - _sharedData.TranslationTime + Time.deltaTime;
            _timeRemaining = _timeTotal;

            // The entry progress is the fixed base that Process and Exit add to, so repeated
            // tweens do not compound.
            _initProgress = _sharedData.UIConditions[_sharedData.CurrentConditionIndex.Value].ProgressBar.Progress;

            _sharedData.InterruptionButton.onClick.AddListener(OnInterruptionClicked);
        }

        public override void Exit()
        {
            Condition condition = _sharedData.UIConditions[_sharedData.CurrentConditionIndex.Value];
            condition.ProgressBar.TweenTo(_initProgress + ProgressPart, animate: true);

            // Only a completed trial is marked Done.
            if (!_interrupted)
                condition.StatusChangers[_sharedData.CurrentTrialIndex.Value].Status = StatusChanger.StatusTypes.Done;

            condition.COPLeft.gameObject.SetActive(false);
            condition.COPRight.gameObject.SetActive(false);

            // Recording stops before ComputeResults, so the record set it reads cannot grow.
            Singleton<StatokinesigramManager>.Instance.StopRecording();

            // An interrupted trial's recording is incomplete: it gives no result
            if (!_interrupted)
            {
                Result result = ComputeResults(_sharedData.ConditionIsForward);
                Debug.Log(result);
                // SetResult runs before GetConditionAveragedResult, so the average already
                // includes this trial.
                Singleton<Variables>.Instance.SetResult(_sharedData.CurrentConditionIndex.Value,
                    _sharedData.CurrentTrialIndex.Value, result);

                Singleton<ResultsSetter>.Instance.SetResult(
                    _sharedData.CurrentConditionIndex.Value,
                    Singleton<Variables>.Instance.GetConditionAveragedResult(_sharedData.CurrentConditionIndex.Value)
                );
            }

            // Clearing must come after ComputeResults, because its Select sequences are lazy and
            // read the live record list.
            Singleton<StatokinesigramManager>.Instance.ClearRecords();

            _sharedData.InterruptionButton.onClick.RemoveListener(OnInterruptionClicked);
            _sharedData.InterruptionButton.gameObject.SetActive(false);

            condition.UILineRendererDrawerLinkLeft.UnbindToLineRenderer();
            condition.UILineRendererDrawerLinkRight.UnbindToLineRenderer();

            _sharedData.LineRendererDrawers.ForEach(lrd =>
            {
                lrd.Recording = false;
            });
        }

        /// <summary>
        /// Projects the same statokinesigram records to left and right centre-of-pressure points
        /// and derives one result per foot. Velocities are estimated only once both foot results
        /// are set. With no records at all, the LINQ Average of weight symmetry throws
        /// InvalidOperationException.
        /// </summary>
        static Result ComputeResults(bool reversed)
        {
            var recordsLeft = Singleton<StatokinesigramManager>.Instance.StatokinesigramRecords.Select(patientMoveRecord => patientMoveRecord.ToCOPLeftRecord());
            var recordsRight = Singleton<StatokinesigramManager>.Instance.StatokinesigramRecords.Select(patientMoveRecord => patientMoveRecord.ToCOPRightRecord());

            Result result = new Result()
            {
                FootResults = new SideValues<OneFootResult>()
                {
                    Left = ComputeResultFromRecords(recordsLeft, reversed),
                    Right = ComputeResultFromRecords(recordsRight, reversed),
                }
            };

            result.WeightSymmetry = Singleton<StatokinesigramManager>.Instance.StatokinesigramRecords.Select(patientMoveRecord => patientMoveRecord.WeightSymmetry).Average();

            result.EstimateVelocitiesFromFootResults();

            return result;
        }

        /// <summary>
        /// Finds the movement start and the end of the movement phase, then measures top and bottom
        /// velocities between them. Both times are then shifted back by Pretesting.Duration, the
        /// length of the phase in whose Enter the recording starts.
        /// </summary>
        static OneFootResult ComputeResultFromRecords(System.Collections.Generic.IEnumerable<Record<Vector2>> records, bool reversed)
        {
            // Compute move data
            var preRT = Computer.ComputeReactionTime(records, reversed);
            // When no reaction is detected, the movement is taken to start at time zero.
            var startTime = preRT ?? 0f;
            var endTime = Computer.ComputeEndPhaseTime(records, startTime, logAxis: false);

            // Velocity
            var velocity = Computer.ComputeVelocitiesTopBottom(records, startTime, endTime);

            // Adjust times
            float reactionTime = Mathf.Max(0, startTime - Pretesting.Duration);
            // reactionTime above is clamped at zero: a start of 0.8 s gives 0.3 s, and a start of
            // 0.3 s gives 0. This value is not clamped and goes negative if the phase ends within
            // Pretesting.Duration.
            float endPhaseTime = endTime - Pretesting.Duration;

            return new OneFootResult()
            {
                ReactionTime = reactionTime,
                EndPhaseTime = endPhaseTime,
                VelocityTop = velocity.top,
                VelocityBottom = velocity.bottom
            };
        }

        public override StateBehaviour.State Process()
        {
            _timeRemaining -= Time.deltaTime;

            if (_interrupted)
            {
                return new Interrupting(_sharedData);
            }
            else if (StabilizationTimeIsOver())
            {
                if (WasLastConditionAndTrial())
                {
                    return new End(_sharedData);
                }
                else
                {
                    if (!Singleton<Variables>.Instance.Autovalidation)
                        return new Validation(_sharedData);
                    else
                        return new ConditionChoice(_sharedData);
                }
            }
            else
            {
                // Example: with _timeTotal at 1.4 s and 0.7 s left, the fraction is 0.5 and the
                // bar tweens to _initProgress + 0.075.
                var progressInPart = 1f - _timeRemaining / _timeTotal;
                _sharedData.UIConditions[_sharedData.CurrentConditionIndex.Value].ProgressBar
                    .TweenTo(_initProgress + progressInPart * ProgressPart, animate: true);

                return this;
            }
        }

        bool WasLastConditionAndTrial()
        {
            // The indices are nullable ints, and a null index makes the lifted comparison false,
            // so a null never routes to End.
            return
                _sharedData.CurrentConditionIndex == Variables.ConditionNumber - 1
                && _sharedData.CurrentTrialIndex == Variables.TrialNumber - 1;
        }

        bool StabilizationTimeIsOver()
        {
            return _timeRemaining <= 0;
        }

        void OnInterruptionClicked()
        {
            _interrupted = true;
        }
    }
}
