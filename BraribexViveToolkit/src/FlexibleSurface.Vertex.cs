using UnityEngine;

namespace Braribex.ViveToolkit
{
	public partial class FlexibleSurface
	{
		/// <summary>
		/// The vertex at (u, v), both 0..1 from the left and the bottom, of a sheet that faces a
		/// viewer at the origin looking along +z. Its size is sweepAngle in degrees, taken as arc
		/// lengths at radius 1. The sheet is first bent up and down (curveY), then that profile is
		/// bent round a vertical axis (curveX): 0 leaves the plane z = 1, 1 gives the unit circle
		/// about the viewer, so (1, 1) lies on the unit sphere. The normal points at the viewer
		/// unless reverseNormal is set; uv is (u, v).
		/// </summary>
		internal static void GetVertex(Vector2 sweepAngle, float curveX, float curveY, bool reverseNormal,
			float u, float v, out Vector3 pos, out Vector3 normal, out Vector2 uv)
		{
			// Arc lengths from the centre of the sheet, and the angles they turn through on arcs
			// of radius 1 / curve.
			float sx = (u - 0.5f) * sweepAngle.x * Mathf.Deg2Rad;
			float sy = (v - 0.5f) * sweepAngle.y * Mathf.Deg2Rad;
			float ax = sx * curveX;
			float ay = sy * curveY;
			Vector2 cx = Curve(ax);
			Vector2 cy = Curve(ay);

			// Vertical profile: height y at depth zy, tangent to z = 1 at the centre row.
			float y = sy * cy.y;
			float zy = 1f - sy * cy.x;

			// The profile turns about a vertical axis at z = 1 - 1 / curveX; a point at depth zy
			// lies (zy - 1) further out than the centre row, whose arc Curve gives.
			pos = new Vector3(
				sx * cx.y + (zy - 1f) * Mathf.Sin(ax),
				y,
				1f - sx * cx.x + (zy - 1f) * Mathf.Cos(ax));

			normal = new Vector3(Mathf.Cos(ay) * Mathf.Sin(ax), Mathf.Sin(ay), Mathf.Cos(ay) * Mathf.Cos(ax));
			normal = reverseNormal ? normal : -normal;
			uv = new Vector2(u, v);
		}

		private void GetVertex(float u, float v, out Vector3 pos, out Vector3 normal, out Vector2 uv)
		{
			GetVertex(sweepAngle, curveX, curveY, reverseNormal, u, v, out pos, out normal, out uv);
		}
	}
}
