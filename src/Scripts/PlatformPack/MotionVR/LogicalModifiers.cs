/*
 * Holds four platform motion axes: pitch, roll and heave in [-1, 1], and surge in [0, 1]. Each
 * axis is clamped both when set and when read. One constructor derives the axes from a transform's
 * tilt and its offset from a base transform. The others take explicit values or copy another
 * instance, and Lerp blends two instances axis by axis.
 */
using UnityEngine;

namespace LorreNix.PlatformPackage
{
	[System.Serializable]
	public class LogicalModifiers
	{
		#region Fields

		[SerializeField]
		[Range(-1.0f, 1.0f)]
		private float pitch;

		[SerializeField]
		[Range(-1.0f, 1.0f)]
		private float roll;

		[SerializeField]
		[Range(-1.0f, 1.0f)]
		private float heave;

		[SerializeField]
		[Range(0.0f, 1.0f)]
		private float surge;

		#endregion // Fields

		#region Methods

		#region Getter

		public float Pitch
		{
			// Clamping on read as well covers a backing field written without the setter, for
			// example by serialization.
			get { return Mathf.Clamp(pitch, -1.0f, 1.0f); }
			set { pitch = Mathf.Clamp(value, -1.0f, 1.0f); }
		}

		public float Roll
		{
			get { return Mathf.Clamp(roll, -1.0f, 1.0f);}
			set { roll = Mathf.Clamp(value, -1.0f, 1.0f); }
		}

		public float Heave
		{
			get { return Mathf.Clamp(heave, -1.0f, 1.0f); }
			set { heave = Mathf.Clamp(value, -1.0f, 1.0f); }
		}

		public float Surge
		{
			get { return Mathf.Clamp01(surge); }
			set { surge = Mathf.Clamp01(value); }
		}

		#endregion // Getter
		
		#region Constructors

		public LogicalModifiers(Transform localObject, Transform baseTransform)
		{
			// Forward and right flattened onto the horizontal plane give the level reference that
			// tilt is measured against.
			Vector3 projectedForward = new Vector3(localObject.forward.x, 0.0f, localObject.forward.z).normalized;
			Vector3 projectedRight = new Vector3(localObject.right.x, 0.0f, localObject.right.z).normalized;
			
			// SignedAngle returns degrees, so 12° of tilt maps to a full ±1. For example, a 6°
			// angle gives a magnitude of 0.5, and 20° clamps to 1. Only pitch has its sign
			// inverted.
			Pitch = -SignedAngle(localObject.forward, projectedForward, localObject.right) / 12.0f;
			Roll = SignedAngle(localObject.right, projectedRight, localObject.forward) / 12.0f;
			
			// Scaled by 0.075 units per full step, so a height 0.0375 above the base gives 0.5.
			// Surge uses 0.1 on z, and its [0, 1] clamp turns any offset behind the base into 0.
			Heave = (localObject.position.y - baseTransform.position.y) / 0.075f;
			Surge = (localObject.position.z - baseTransform.position.z) / 0.1f;
		}

		public LogicalModifiers(float pitch, float roll, float heave)
		{
			this.Pitch = pitch;
			this.Roll = roll;
			this.Heave = heave;
			this.Surge = 0.0f;
		}

		public LogicalModifiers(float pitch, float roll, float heave, float surge)
		{
			this.Pitch = pitch;
			this.Roll = roll;
			this.Heave = heave;
			this.Surge = surge;
		}

		public LogicalModifiers(LogicalModifiers other)
		{
			Pitch = other.Pitch;
			Roll = other.Roll;
			Heave = other.Heave;
			Surge = other.Surge;
		}

		#endregion // Constructors

		#region Private method

		/// <summary>
		/// Projects both vectors onto the plane normal to axis and takes the unsigned angle between
		/// them. The angle becomes negative when their cross product points away from axis, and
		/// parallel or zero projections yield 0.
		/// </summary>
		float SignedAngle(Vector3 from, Vector3 to, Vector3 axis)
		{
			Vector3 projFrom = ProjectPointOnPlane(Vector3.zero, axis, from);
			Vector3 projTo = ProjectPointOnPlane(Vector3.zero, axis, to);
 
			Vector3 cross = Vector3.Cross(projFrom, projTo);
			if (cross == Vector3.zero)
				return 0;
 
			float angle = Vector3.Angle(projFrom, projTo);
			if (Vector3.Angle(cross, axis) > 90.0f)
				return -angle;
			else
				return angle;
		}

		/// <summary>
		/// Recherche du point le plus proche d'un point sur une surface plane
		/// </summary>
		/// <param name="plane_origin">Position de depart du plan</param>
		/// <param name="plane_normal">Surface du plan</param>
		/// <param name="point">Point a projeter sur le plan</param>
		/// <returns></returns>
		public static Vector3 ProjectPointOnPlane(Vector3 plane_origin, Vector3 plane_normal, Vector3 point)
		{
			plane_normal.Normalize();
			// Gives the signed distance to the plane along the normal, and adding normal·distance
			// lands on the plane. With origin zero, normal (0, 1, 0) and point (1, 2, 3), the
			// distance is −2, giving (1, 0, 3).
			var distance = -Vector3.Dot(plane_normal.normalized, point - plane_origin);
			return point + plane_normal * distance;
		}

		#endregion // Private method

		#region Public method

		/// <summary>
		/// Perform linear inpterpolation from 'a' to 'b' by 't'
		/// </summary>
		/// <param name="a">Start</param>
		/// <param name="b">End</param>
		/// <param name="t">By</param>
		public static LogicalModifiers Lerp(LogicalModifiers a, LogicalModifiers b, float t)
		{
			// Each axis is interpolated separately, and the result passes through the clamping
			// setters.
			return new LogicalModifiers(
				Mathf.Lerp(a.Pitch, b.Pitch, t),
				Mathf.Lerp(a.Roll, b.Roll, t),
				Mathf.Lerp(a.Heave, b.Heave, t),
				Mathf.Lerp(a.Surge, b.Surge, t));
		}

		#endregion // Public method
	
		#region Overrides

		public override string ToString()
		{
			// Prints the backing fields, which can differ from the clamped property values.
			return "MotionVR_LogicalModifiers { Pitch : " + pitch + ", Roll : " + roll + ", Heave : " + heave + ", Surge : " + surge + " }";
		}

		#endregion // Overrides

		#endregion // Methods
	}
}
