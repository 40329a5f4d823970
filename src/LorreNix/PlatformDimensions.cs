using UnityEngine;

namespace LorreNix.PlatformPackage
{
	// Kinvent K-Force Plates (Kinvent's K-Force Plates datasheet): a plate is 30 cm across and 50 cm front-back,
	// a load cell 4 cm in from each corner; on the platform the two plates lie side by side.
	public static class PlatformDimensions
	{
		public static readonly Vector2 singleSensorsCenters = new Vector2(22f, 42f);
		public static readonly Vector2 sensorArea = new Vector2(52f, 42f);

		public static readonly Vector2 coord_frontLeft = new Vector2(-1f, 1f);
		public static readonly Vector2 coord_frontRight = new Vector2(1f, 1f);
		public static readonly Vector2 coord_backLeft = new Vector2(-1f, -1f);
		public static readonly Vector2 coord_backRight = new Vector2(1f, -1f);
	}
}
