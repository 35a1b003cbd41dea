/*
 * Generates a grid mesh for this object's MeshFilter, shaped by a division count, a sweep angle,
 * two curve amounts and a flag that flips normals. Setters that change a value raise a flag that
 * Apply checks before rebuilding, while Awake and direct UpdateMesh calls rebuild every time. For
 * every normalized grid point GetVertex yields position, normal and uv, and neighbouring points
 * are joined into two triangles per quad. On destroy the filter's mesh is destroyed.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

namespace Braribex.ViveToolkit
{
	[DisallowMultipleComponent]
	[RequireComponent(typeof(MeshFilter))]
	[RequireComponent(typeof(MeshRenderer))]
	public partial class IndicatorSurface : BaseBehaviour
	{
		[SerializeField]
		private IntVector2 _division = new IntVector2(32, 16);
		[SerializeField]
		private Vector2 _sweepAngle = new Vector2(360, 180);
		[SerializeField]
		[Range(0f, 1f)]
		private float _curveX;
		[SerializeField]
		[Range(0f, 1f)]
		private float _curveY;
		[SerializeField]
		private bool _reverseNormal;

		/// <summary>
		/// True at start, so the first Apply after Awake rebuilds once more even with no changes.
		/// </summary>
		private bool paramChanged = true;

		private MeshFilter _meshFilter;
		private MeshRenderer _meshRenderer;

		private Vector3[] vertices;
		private Vector3[] normals;
		private Vector2[] uvs;
		private int[] triangles;

		public IntVector2 division
		{
			get
			{
				return _division;
			}
			set
			{
				_division = value;
				paramChanged = true;
			}
		}

		public Vector2 sweepAngle
		{
			get
			{
				return _sweepAngle;
			}
			set
			{
				if (_sweepAngle != value)
				{
					_sweepAngle = value;
					paramChanged = true;
				}
			}
		}

		public float curveX
		{
			get
			{
				return _curveX;
			}
			set
			{
				if (_curveX != value)
				{
					_curveX = Vector2Ex.Bound(new Vector2(0, 1), value);
					paramChanged = true;
				}
			}
		}

		public float curveY
		{
			get
			{
				return _curveY;
			}
			set
			{
				if (_curveY != value)
				{
					_curveY = Vector2Ex.Bound(new Vector2(0, 1), value);
					paramChanged = true;
				}
			}
		}

		public bool reverseNormal
		{
			get
			{
				return _reverseNormal;
			}
			set
			{
				if (_reverseNormal != value)
				{
					_reverseNormal = value;
					paramChanged = true;
				}
			}
		}

		private MeshFilter meshFilter
		{
			get
			{
				if (_meshFilter == null)
				{
					_meshFilter = GetComponent<MeshFilter>();
				}
				return _meshFilter;
			}
		}

		private MeshRenderer meshRenderer
		{
			get
			{
				if (_meshRenderer == null)
				{
					_meshRenderer = GetComponent<MeshRenderer>();
				}

				return _meshRenderer;
			}
		}

		public Material material
		{
			get
			{
				return meshRenderer.material;
			}
		}

		public void Apply()
		{
			if (paramChanged)
			{
				UpdateMesh();
				paramChanged = false;
			}
		}

		public void UpdateMesh()
		{
			// The filter's own mesh: the first use copies a mesh it shares, with the object this one
			// was instantiated from or as an asset, and later rebuilds reuse that copy.
			Mesh mesh = meshFilter.mesh;
			mesh.name = "Indicator Surface";

			// Points per axis are quads plus one, so the default 32 by 16 gives 561 vertices.
			// triangleCount is an index count, 6 per quad, so 3072.
			int vertexCount = (division.x + 1) * (division.y + 1);
			int triangleCount = division.x * division.y * 6;

			if (vertices == null || vertices.Length != vertexCount)
			{
				vertices = new Vector3[vertexCount];
			}

			if (normals == null || normals.Length != vertexCount)
			{
				normals = new Vector3[vertexCount];
			}

			if (uvs == null || uvs.Length != vertexCount)
			{
				uvs = new Vector2[vertexCount];
			}

			if (triangles == null || triangles.Length != triangleCount)
			{
				triangles = new int[triangleCount];
			}

			for (int y = 0; y <= division.y; y++)
			{
				for (int x = 0; x <= division.x; x++)
				{
					int vertexIndexBase = y * (division.x + 1) + x;

					Vector3 pos;
					Vector3 normal;
					Vector2 uv;
					GetVertex(x / (float)division.x, y / (float)division.y, out pos, out normal, out uv);

					vertices[vertexIndexBase] = pos;
					normals[vertexIndexBase] = normal;
					uvs[vertexIndexBase] = uv;

					if (y < division.y && x < division.x)
					{
						int triangleIndexBase = (y * division.x + x) * 6;

						// t1 and t2 are this point and the next one on its row. t3 and t4 are the
						// same two one row up. For division.x 4 at point (1, 0) they are 1, 2, 6
						// and 7, giving triangles (1, 6, 7) and (1, 7, 2).
						int t1 = vertexIndexBase;
						int t2 = vertexIndexBase + 1;
						int t3 = vertexIndexBase + division.x + 1;
						int t4 = vertexIndexBase + division.x + 2;

						if (!reverseNormal)
						{
							triangles[triangleIndexBase + 0] = t1;
							triangles[triangleIndexBase + 1] = t3;
							triangles[triangleIndexBase + 2] = t4;
							triangles[triangleIndexBase + 3] = t1;
							triangles[triangleIndexBase + 4] = t4;
							triangles[triangleIndexBase + 5] = t2;
						}
						else
						{
							triangles[triangleIndexBase + 0] = t1;
							triangles[triangleIndexBase + 1] = t4;
							triangles[triangleIndexBase + 2] = t3;
							triangles[triangleIndexBase + 3] = t1;
							triangles[triangleIndexBase + 4] = t2;
							triangles[triangleIndexBase + 5] = t4;
						}
					}
				}
			}

			// Clear comes before the new arrays so old indices are not checked against a resized
			// vertex array. Triangles are assigned after vertices because their indices must fall
			// inside it.
			mesh.Clear();
			mesh.vertices = vertices;
			mesh.normals = normals;
			mesh.triangles = triangles;
			mesh.uv = uvs;
		}

		/// <summary>
		/// Maps a turning angle in radians to the end point of a unit-length arc: x = (1 - cos a) /
		/// a and y = sin a / a. For |a| up to 0.01 it returns the small-angle limits (a / 2, 1).
		/// Example: a = pi gives x = 2 / pi, about 0.637, and y = 0.
		/// </summary>
		public static Vector2 Curve(float angle)
		{
			Vector2 xy = Vector2.up;

			if (Mathf.Abs(angle) > 0.01f)
			{
				xy.x = (1f - Mathf.Cos(angle)) / angle;
				xy.y = Mathf.Sin(angle) / angle;
			}
			else
			{
				xy.x = angle / 2f;
			}

			return xy;
		}

		private void Awake()
		{
			UpdateMesh();
		}

		private void OnDestroy()
		{
			if (meshFilter.mesh != null)
			{
				Destroy(meshFilter.sharedMesh);
				meshFilter.sharedMesh = null;
			}
		}
	}
}
