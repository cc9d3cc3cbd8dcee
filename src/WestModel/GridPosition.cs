/*
 * A two-component float vector used as a grid coordinate. Newtonsoft serializes x and y but skips
 * Magnitude. Equality compares the components exactly, and the arithmetic supports distances,
 * angles and path interpolation. Each operator returns a new instance and leaves its operands
 * unchanged.
 */
using System;
using Newtonsoft.Json;

namespace WestModel {
	public class GridPosition {
	
		public float x;
		public float y;
		
		public GridPosition() {
		
		}
		
		public GridPosition(float x, float y) {
			this.x = x;
			this.y = y;
		}
		
		public GridPosition(GridPosition other) {
			this.x = other.x;
			this.y = other.y;
		}
		
		public override string ToString ()
		{
			return "[x " + x + ", y " + y+ "]";
		}

		[JsonIgnore]
		public float Magnitude {
			get {
				return (float)System.Math.Sqrt(x * x + y * y);
			}
		}
		
		public override bool Equals (object obj)
		{
			if(obj is GridPosition) {
				GridPosition other = obj as GridPosition;
				// Exact float comparison, so positions that differ only by rounding are unequal.
				return this.x == other.x && this.y == other.y;
			}
			return false;
		}
		public override int GetHashCode ()
	    {
	        return base.GetHashCode ();
	    }
		
		public static float Distance(GridPosition a, GridPosition b) {
			// Length of the difference vector, e.g. (0,0) to (3,4) gives 5.
			return (b - a).Magnitude;
		}
		
		public static float Dot(GridPosition a, GridPosition b) {
			return a.x*b.x + a.y*b.y;
		}
		
		public static float Angle(GridPosition a, GridPosition b) {
			// Cosine from the dot product over both lengths. Acos returns radians from 0 to pi,
			// e.g. (1,0) and (0,1) give pi/2.
			float cosAngle = Dot(a, b) / (a.Magnitude * b.Magnitude);
			return (float)Math.Acos(cosAngle);
		}
		
		public static GridPosition operator +(GridPosition o1, GridPosition o2) {
			return new GridPosition(o1.x+o2.x, o1.y+o2.y);
		}
		
		public static GridPosition operator -(GridPosition o1, GridPosition o2) {
			return new GridPosition(o1.x-o2.x, o1.y-o2.y);
		}

		public static GridPosition operator *(GridPosition o, float scalar) {
			return new GridPosition(o.x*scalar, o.y*scalar);
		}

		public static GridPosition operator /(GridPosition o, float scalar) {
			return new GridPosition(o.x/scalar, o.y/scalar);
		}
	}
}
