/*
 * A pair of FixedPoint coordinates whose magnitude and distance are computed entirely in
 * FixedPoint arithmetic through FixedPoint.Sqrt.
 */
namespace WestModel
{
	public struct FixedVec2
	{
		public FixedPoint X;
		public FixedPoint Y;

		public FixedVec2(FixedPoint x, FixedPoint y)
		{
			X = x;
			Y = y;
		}

		public FixedPoint Magnitude
		{
			get { return FixedPoint.Sqrt(X * X + Y * Y); }
		}

		public static FixedPoint Distance(FixedVec2 a, FixedVec2 b)
		{
			return (a - b).Magnitude;
		}

		public static FixedVec2 operator -(FixedVec2 a, FixedVec2 b) { return new FixedVec2(a.X - b.X, a.Y - b.Y); }
		/// <summary>
		/// Each component is scaled with FixedPoint multiplication and its truncation.
		/// </summary>
		public static FixedVec2 operator *(FixedVec2 a, FixedPoint s) { return new FixedVec2(a.X * s, a.Y * s); }
	}
}
