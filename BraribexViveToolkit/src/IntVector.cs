/*
 * Serializable integer vectors with two and three public mutable components; IntVector2 holds the
 * surfaces' grid division counts.
 */
using System;

namespace Braribex.ViveToolkit
{
	[Serializable]
	public struct IntVector2
	{
		public int x;
		public int y;

		public IntVector2(int _x, int _y)
		{
			x = _x;
			y = _y;
		}
	}

	[Serializable]
	public struct IntVector3
	{
		public int x;
		public int y;
		public int z;

		public IntVector3(int _x, int _y, int _z)
		{
			x = _x;
			y = _y;
			z = _z;
		}
	}
}
