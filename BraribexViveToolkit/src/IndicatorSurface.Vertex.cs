using UnityEngine;

namespace Braribex.ViveToolkit
{
	public partial class IndicatorSurface
	{
		/// <summary>
		/// The same sheet as FlexibleSurface's, from this surface's settings.
		/// </summary>
		private void GetVertex(float u, float v, out Vector3 pos, out Vector3 normal, out Vector2 uv)
		{
			FlexibleSurface.GetVertex(sweepAngle, curveX, curveY, reverseNormal, u, v, out pos, out normal, out uv);
		}
	}
}
