/*
 * Turns the four corner weights of each foot platform into per-foot centres of pressure, then
 * scales them into displacements and lean angles. GetCOPsRelativeSpace feeds GetDisplacements_cm,
 * while GetDisplacementFromCOP and the two lean-angle methods work on values the caller passes in.
 * No state is kept, so every call reads the platform weights afresh.
 */
using UnityEngine;
using LorreNix.PlatformPackage;

namespace MCT
{
    public static class PlatformInputHandler
    {
        private const float patientCGEstimation = 0.5527f;

        public static SideValues<Vector2> GetDisplacements_cm()
        {
            Vector2 platformSpace_cm = PlatformDimensions.singleSensorsCenters;
            // Halves each relative coordinate and scales it component-wise by the sensor-centre
            // spacing; a relative (1, 0.5) becomes (centers.x / 2, centers.y / 4).
            return GetCOPsRelativeSpace().Map(rslt => rslt / 2 * platformSpace_cm);
        }

        public static float GetLeanAngleX(float displacementX,float patientHeight)
        {
            // Height times patientCGEstimation is the divisor inside the arcsine. For example,
            // displacement 10 and height 170 give 10 / 93.96 ≈ 0.106 rad ≈ 6.1°. A ratio beyond ±1
            // makes Asin return NaN.
            return Mathf.Asin(displacementX / (patientHeight * patientCGEstimation)) * Mathf.Rad2Deg;
        }

        public static Vector2 GetDisplacementFromCOP(Vector2 cops)
        {
            Vector2 platformSpace_cm = PlatformDimensions.singleSensorsCenters;
            return cops / 2 * platformSpace_cm;
        }

        public static float GetLeanAngleY(float displacementY, float patientHeight)
        {
            // Y is offset by a fixed fraction (0.14) of the sensor-centre height before the same
            // arcsine as the X angle.
            float _displacementY = displacementY + 0.14f * PlatformDimensions.singleSensorsCenters.y;

            return Mathf.Asin(_displacementY/ (patientHeight * patientCGEstimation)) * Mathf.Rad2Deg;

        }

        /// <summary>
        /// Converts cross COPs to displacements relative to the works spot marks (<i>i.e.</i> the center of the sensors),
        /// we call it displacements although it is not displacements in centimeters nor degrees.
        /// </summary>
        /// <returns></returns>
        public static SideValues<Vector2> GetCOPsRelativeSpace()
        {
            var leftFourWeight = new
            {
                fl = StaticVR_Manager.GetWeight_LeftPlatform(PlatformWeightFlag.FrontLeft),
                fr = StaticVR_Manager.GetWeight_LeftPlatform(PlatformWeightFlag.FrontRight),
                rl = StaticVR_Manager.GetWeight_LeftPlatform(PlatformWeightFlag.RearLeft),
                rr = StaticVR_Manager.GetWeight_LeftPlatform(PlatformWeightFlag.RearRight)
            };
            var leftTotal = leftFourWeight.fl + leftFourWeight.fr + leftFourWeight.rl + leftFourWeight.rr;

            var rightFourWeight = new
            {
                fl = StaticVR_Manager.GetWeight_RightPlatform(PlatformWeightFlag.FrontLeft),
                fr = StaticVR_Manager.GetWeight_RightPlatform(PlatformWeightFlag.FrontRight),
                rl = StaticVR_Manager.GetWeight_RightPlatform(PlatformWeightFlag.RearLeft),
                rr = StaticVR_Manager.GetWeight_RightPlatform(PlatformWeightFlag.RearRight)
            };
            var rightTotal = rightFourWeight.fl + rightFourWeight.fr + rightFourWeight.rl + rightFourWeight.rr;

            var left = new Vector2(0, 0);
            // A platform with zero total weight keeps its centre at the origin instead of dividing
            // by zero. Equal weights on all four corners give the mean of the four corner
            // coordinates.
            if (leftTotal != 0)
            {
                left = (leftFourWeight.fl * PlatformDimensions.coord_frontLeft + leftFourWeight.fr * PlatformDimensions.coord_frontRight + leftFourWeight.rl * PlatformDimensions.coord_backLeft + leftFourWeight.rr * PlatformDimensions.coord_backRight) / leftTotal;
            }
            var right = new Vector2(0, 0);
            if (rightTotal != 0)
            {
                right = (rightFourWeight.fl * PlatformDimensions.coord_frontLeft + rightFourWeight.fr * PlatformDimensions.coord_frontRight + rightFourWeight.rl * PlatformDimensions.coord_backLeft + rightFourWeight.rr * PlatformDimensions.coord_backRight) / rightTotal;
            }

            // Only x is rescaled, by the ratio of sensor-centre spacing to sensor area, and the
            // right foot is also shifted by 1 minus that ratio so both feet share one axis; y
            // passes through unchanged.
            var l = new Vector2(left.x * PlatformDimensions.singleSensorsCenters.x / PlatformDimensions.sensorArea.x, left.y);
            var r = new Vector2(1f - PlatformDimensions.singleSensorsCenters.x / PlatformDimensions.sensorArea.x + right.x * PlatformDimensions.singleSensorsCenters.x / PlatformDimensions.sensorArea.x, right.y);

            // The tuple converts to SideValues through its implicit operator.
            return (l, r);
        }

        private static float InverseLerpUnclamped(float a, float b, float r)
        {
            if (b == a)
                return 0;
            return (r - a) / (b - a);
        }
    }
}
