/*
 * One timestamped sample of both feet's centres of pressure and the weight symmetry. It can be
 * split into separate left and right Record<Vector2> entries carrying the same Time.
 */
using UnityEngine;
using LorreNix.PlatformPackage;

namespace MCT
{
    public struct PatientMoveRecord
    {
        public SideValues<Vector2> COP;
        public float WeightSymmetry;
        public float Time;

        public Record<Vector2> ToCOPLeftRecord()
        {
            return new Record<Vector2>
            {
                Time = Time,
                Value = COP.Left
            };
        }

        public Record<Vector2> ToCOPRightRecord()
        {
            return new Record<Vector2>
            {
                Time = Time,
                Value = COP.Right
            };
        }
    }
}
