using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using MCT.StateMachine;
using LorreNix;
using LorreNix.PlatformPackage;

namespace MCT
{
    // Results of one foot's records (Time [seconds] from the start of Pretesting, Value the plate's COP in ±1)
    public static class Computer
    {
        // Attributes
        // [COP ±1] the COP's y must leave its pretest mean by more than this to be a reaction:
        // about 1 cm on the plate (±1 = ±21 cm), above quiet-stance sway
        public const float ReactionThreshold = .05f;

        public static float? ComputeReactionTime(IEnumerable<Record<Vector2>> records, bool reversed)
        {
            float mean = ComputePretestMeanY(records);
            float direction = reversed ? -1f : 1f;

            return records
                .Where(record => record.Time > Pretesting.Duration && (record.Value.y - mean) * direction > ReactionThreshold)
                .Select(record => (float?)record.Time)
                .FirstOrDefault();
        }

        public static float ComputeEndPhaseTime(IEnumerable<Record<Vector2>> records, float startTime, bool logAxis)
        {
            float mean = ComputePretestMeanY(records);
            var phase = records.Where(record => record.Time >= startTime).ToList();

            if (logAxis)
                Debug.Log(string.Join("\n", phase.Select(record => $"{record.Time}\t{record.Value.y}")));

            return phase.OrderByDescending(record => Mathf.Abs(record.Value.y - mean)).First().Time;
        }

        // [°/s] mean absolute angular velocity of the lean angle from startTime to endTime (top) and after (bottom)
        public static (float top, float bottom) ComputeVelocitiesTopBottom(IEnumerable<Record<Vector2>> records, float startTime, float endTime)
        {
            float patientHeight = Singleton<Variables>.Instance.PatientHeight;
            var angles = records.Select(record => (time: record.Time, angle: PlatformInputHandler.GetLeanAngleY(
                PlatformInputHandler.GetDisplacementFromCOP(record.Value).y, patientHeight))).ToList();

            return (ComputeMeanAbsoluteVelocity(angles, startTime, endTime), ComputeMeanAbsoluteVelocity(angles, endTime, float.MaxValue));
        }

        static float ComputePretestMeanY(IEnumerable<Record<Vector2>> records) =>
            records.Where(record => record.Time <= Pretesting.Duration).Average(record => record.Value.y);

        static float ComputeMeanAbsoluteVelocity(List<(float time, float angle)> angles, float startTime, float endTime)
        {
            var window = angles.Where(sample => sample.time >= startTime && sample.time <= endTime).ToList();

            if (window.Count < 2)
                return 0;

            float path = 0;
            for (int i = 1; i < window.Count; i++)
                path += Mathf.Abs(window[i].angle - window[i - 1].angle);

            return path / (window[window.Count - 1].time - window[0].time);
        }
    }
}
