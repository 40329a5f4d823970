/*
 * Moves the platform forward or back by a distance derived from patient height, over the time
 * given by the current translation info. Enter sets the platform speed and the controller's surge
 * target and stores the time in SharedData.TranslationTime, which PatientStabilization reads to
 * size its window. Process counts down while filling ProgressPart of the bar, then goes to
 * PatientStabilization, or to Interrupting.
 */
using System;
using UnityEngine;
using MCT.UI;
using LorreNix;
using LorreNix.PlatformPackage;

namespace MCT.StateMachine
{
    public class Translation : State
    {
        // Attributes
        private bool _interrupted;
        private float _translationTimeRemaining;
        public const float ProgressPart = .2f;
        private float _initProgress;

        public Translation(SharedData data) : base(data)
        {
        }

        public override void Enter()
        {
            var (surge, time, speed) = ComputeSurgeTimeSpeed(_sharedData);

            _translationTimeRemaining = time;
            // This overwrites the value ComputeSurgeTimeSpeed stored with one that includes the
            // extra frame.
            _sharedData.TranslationTime = time;

            // A failure to set the speed is logged and skipped, so the surge below is still
            // applied.
            try
            {
                Singleton<MotionVR_Manager>.Instance.SetMotionVRPlusSpeed(speed);
            }
            catch (Exception e)
            {
                Debug.LogError($"Skipped exception: {e}");
            }

            Singleton<MotionVR_Controller>.Instance.logicalModifiers.Surge = surge;

            _initProgress = _sharedData.UIConditions[_sharedData.CurrentConditionIndex.Value].ProgressBar.Progress;

            _sharedData.InterruptionButton.onClick.AddListener(OnInterruptionClicked);
        }

        public override void Exit()
        {
            _sharedData.UIConditions[_sharedData.CurrentConditionIndex.Value].ProgressBar
                .TweenTo(_initProgress + ProgressPart, animate: true);

            _sharedData.InterruptionButton.onClick.RemoveListener(OnInterruptionClicked);
        }

        public override StateBehaviour.State Process()
        {
            if (_interrupted)
            {
                return new Interrupting(_sharedData);
            }
            else
            {
                _translationTimeRemaining -= Time.deltaTime;

                if (TranslationIsOver())
                {
                    return new PatientStabilization(_sharedData);
                }
                else
                {
                    // The fraction is measured against the shared TranslationTime: 0.3 s left of
                    // 0.6 s gives 0.5, which adds 0.1 to the bar.
                    float progressInPart = 1f - _translationTimeRemaining / _sharedData.TranslationTime;
                    _sharedData.UIConditions[_sharedData.CurrentConditionIndex.Value].ProgressBar
                        .TweenTo(_initProgress + progressInPart * ProgressPart, animate: true);

                    return this;
                }
            }
        }

        /// <summary>
        /// Returns surge, time and speed, and also writes sharedData.TranslationTime. Speed in cm/s
        /// is the distance over the time plus one frame: 30 cm over 0.616 s is about 48.7 cm/s.
        /// Surge is the distance divided by 10, as the log line multiplies back to cm.
        /// </summary>
        public static (float, float, float) ComputeSurgeTimeSpeed(SharedData sharedData)
        {
            TranslationInfo info = sharedData.GetCurrentTranslationInfo();
            float translationCm = info.GetTranslationCm(Singleton<Variables>.Instance.PatientHeight);
            sharedData.TranslationTime = info.GetTranslationTime();

            float translationTime = sharedData.TranslationTime + Time.deltaTime;
            float translationSpeed = translationCm / translationTime;

            float surge = translationCm / 10f;

            if (!sharedData.ConditionIsForward)
            {
                // For a backward condition, surge is measured from the initial goal: with a 40 cm
                // goal and a 30 cm move, the surge is 4 - 3 = 1.
                var initTranslation = InitTranslation.ComputeInitTranslationGoal(sharedData) / 10f;
                surge = initTranslation - surge;
                Debug.Log($"\ninitSurge: {initTranslation} ({initTranslation * 10}cm)\n" +
                           $"surge: {surge} ({surge * 10}cm)");
            }

            return (surge, translationTime, translationSpeed);
        }

        bool TranslationIsOver()
        {
            return _translationTimeRemaining <= 0;
        }

        void OnInterruptionClicked()
        {
            _interrupted = true;
        }
    }
}
