using System;
using UnityEngine;
using LorreNix;
using LorreNix.PlatformPackage;

namespace MCT.StateMachine
{
    public class InitTranslation : State
    {
        // Attributes
        private const float _speed = 2f; // [cm/s] gentle, as the SDK's own start move
        private const float _sendDelay = .2f; // [seconds] the SDK's thread sends the surge ten times a second
        private float _timeRemaining;

        public InitTranslation(SharedData sharedData) : base(sharedData)
        {
        }

        public override void Enter()
        {
            // The SDK gives no end of move: wait for the time the move takes
            _timeRemaining = MoveTo(ComputeInitTranslationGoal(_sharedData)) + _sendDelay;
        }

        public override void Exit()
        {
        }

        public override StateBehaviour.State Process()
        {
            _timeRemaining -= Time.deltaTime;

            if (_timeRemaining <= 0)
            {
                return new PatientPositionning(_sharedData);
            }
            else
            {
                return this;
            }
        }

        // [cm] backward, the platform starts at the translation so that Translation ends at 0
        public static float ComputeInitTranslationGoal(SharedData sharedData)
        {
            if (sharedData.ConditionIsForward)
                return 0;

            return sharedData.GetCurrentTranslationInfo().GetTranslationCm(Singleton<Variables>.Instance.PatientHeight);
        }

        // Sends the platform to goalCm at a gentle speed, returns the move's duration [seconds]
        public static float MoveTo(float goalCm)
        {
            float distanceCm = Mathf.Abs(goalCm - MotionVR_Manager.GetCurrentModifiers().Surge * 10f);

            try
            {
                Singleton<MotionVR_Manager>.Instance.SetMotionVRPlusSpeed(_speed);
            }
            catch (Exception e)
            {
                Debug.LogError($"Skipped exception: {e}");
            }

            Singleton<MotionVR_Controller>.Instance.logicalModifiers.Surge = goalCm / 10f;

            return distanceCm / _speed;
        }
    }
}
