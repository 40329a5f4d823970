/*
 * While recording, samples both feet's centres of pressure and the weight symmetry every frame; on
 * every frame it also drives the symmetry indicator and the COP markers. StartRecording and
 * StopRecording bound a run, but ClearRecords is separate, so earlier samples stay unless it is
 * called first. Markers and indicator drop to zero while total weight is under 3.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using MCT.UI;
using UnityEngine;
using LorreNix;
using LorreNix.PlatformPackage;

namespace MCT
{
    public class StatokinesigramManager : Singleton<StatokinesigramManager>
    {
        [SerializeField] private SymmetryIndicator _symmetryIndicator;
        private float _startTime;
        private bool _recording;

        private List<PatientMoveRecord> _statokinesigramRecords = new List<PatientMoveRecord>();
        /// <summary>
        /// Read-only view over the live list, so later samples show up through it.
        /// </summary>
        public ReadOnlyCollection<PatientMoveRecord> StatokinesigramRecords => _statokinesigramRecords.AsReadOnly();

        public void ClearRecords()
        {
            _statokinesigramRecords.Clear();
        }

        public void StartRecording()
        {
            // Record times are measured from this moment, not from level load.
            _startTime = Time.timeSinceLevelLoad;
            _recording = true;
        }

        public void StopRecording()
        {
            _recording = false;
        }

        void Update()
        {
            if (_recording)
                _statokinesigramRecords.Add(new PatientMoveRecord
                {
                    COP = (StaticVR_Manager.GetClampedRawLeftCoG(), StaticVR_Manager.GetClampedRawRightCoG()),
                    WeightSymmetry = GetWeightSymmetry(),
                    Time = Time.timeSinceLevelLoad - _startTime
                });

            var patientIsOnThePlatform = StaticVR_Manager.GetWeight(WeightFlag.Total) >= 3;
            if (_symmetryIndicator)
            {
                // Once any sample exists, the indicator shows the latest stored symmetry, even
                // after recording stops, until ClearRecords empties the list.
                HandleSymmetryIndicator(
                    _statokinesigramRecords.Count == 0 ?
                    GetWeightSymmetry() :
                    _statokinesigramRecords.Last().WeightSymmetry,
                    patientIsOnThePlatform);
            }
            
            PlaceLeft(patientIsOnThePlatform);
            PlaceRight(patientIsOnThePlatform);
        }

        public static (float l, float r) GetWeightSymmetryPercentage()
        {
            float l = StaticVR_Manager.GetWeight_LeftPlatform(PlatformWeightFlag.Total);
            float r = StaticVR_Manager.GetWeight_RightPlatform(PlatformWeightFlag.Total);
            float st = l + r;
            // No weight yields (0, 0) rather than dividing by zero; e.g. 30 left and 50 right give
            // (0.375, 0.625).
            if (st <= 0) return (0, 0);
            return (l / st, r / st);
        }

        public static float GetWeightSymmetry()
        {
            float l = StaticVR_Manager.GetWeight_LeftPlatform(PlatformWeightFlag.Total);
            float r = StaticVR_Manager.GetWeight_RightPlatform(PlatformWeightFlag.Total);
            float st = l + r;
            if (st <= 0) return 0;
            // Maps the right share onto -1..1: 30 left and 50 right give 0.625, so 0.25. -1 is all
            // left, 1 is all right, and 0 also covers an empty platform.
            return Mathf.Lerp(-1, 1, r / st);
        }

        private void HandleSymmetryIndicator(float symmetry, bool coherent = true)
        {
            if (coherent == false)
            {
                // Off the platform, Variables.Symmetry keeps its last value; only the indicator is
                // zeroed.
                _symmetryIndicator.Value = 0;
                return;
            }

			Singleton<Variables>.Instance.Symmetry = symmetry;
            _symmetryIndicator.Value = symmetry;
        }

        private void PlaceLeft(bool coherent = true)
        {
            // Tagged markers are looked up on every call, so markers added or removed at runtime
            // are picked up.
            var lefts = GameObject.FindGameObjectsWithTag("COPLeft").Select(go => go.GetComponent<PlateCOPPlacement>());

            if (!coherent)
            {
                lefts.ForEach(left => left.Set(Vector2.zero));
                return;
            }

            lefts.ForEach(right => right.Set(StaticVR_Manager.GetClampedRawLeftCoG()));
        }

        private void PlaceRight(bool coherent = true)
        {
            var rights = GameObject.FindGameObjectsWithTag("COPRight").Select(go => go.GetComponent<PlateCOPPlacement>());

            if (!coherent)
            {
                rights.ForEach(right => right.Set(Vector2.zero));
                return;
            }

            rights.ForEach(right => right.Set(StaticVR_Manager.GetClampedRawRightCoG()));
        }
    }
}
