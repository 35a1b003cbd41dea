using UnityEngine;

namespace Braribex.ViveToolkit
{
	public static class Vector2Ex
	{
		/// <summary>
		/// The value clamped into range.x..range.y.
		/// </summary>
		public static float Bound(Vector2 range, float value)
		{
			return Mathf.Clamp(value, range.x, range.y);
		}

		/// <summary>
		/// The direction of v in degrees, atan2(y, x): right 0, up 90, down -90, left ±180.
		/// </summary>
		public static float Angle(Vector2 v)
		{
			return Mathf.Atan2(v.y, v.x) * Mathf.Rad2Deg;
		}
	}
}
