/*
 * Stores a number as a 64-bit integer scaled by 65536, so addition, subtraction, comparison and
 * equality act on the raw integer alone, while multiplication and division shift by 16 bits to
 * keep the scale. Sqrt works bit by bit on integers, and Sin folds the angle with the stored PI
 * constants before a fixed-length series, which Cos reuses by adding a quarter turn.
 */
using System;

namespace WestModel
{
	/// <summary>
	/// Deterministic fixed-point number with 16 fraction bits, so every client computes the same
	/// positions. Value is the raw integer.
	/// </summary>
	public struct FixedPoint : IComparable<FixedPoint>, IEquatable<FixedPoint>
	{
		public const int FractionBits = 16;
		const long One = 1L << FractionBits;

		public long Value;

		public static readonly FixedPoint PI = FromRaw(205887L);
		static readonly FixedPoint HalfPI = FromRaw(102944L);
		static readonly FixedPoint TwoPI = FromRaw(411775L);

		/// <summary>
		/// Scales by One and truncates toward zero: 1.5 becomes 98304 and 0.00001 becomes 0.
		/// </summary>
		public FixedPoint(double value)
		{
			Value = (long)(value * One);
		}

		public static FixedPoint FromRaw(long raw)
		{
			FixedPoint f;
			f.Value = raw;
			return f;
		}

		/// <summary>
		/// The whole number is shifted left 16 bits, so 3 becomes 196608.
		/// </summary>
		public static implicit operator FixedPoint(int value) { return FromRaw((long)value << FractionBits); }
		public static implicit operator FixedPoint(long value) { return FromRaw(value << FractionBits); }
		public static implicit operator FixedPoint(float value) { return new FixedPoint(value); }
		public static explicit operator FixedPoint(double value) { return new FixedPoint(value); }

		public static explicit operator float(FixedPoint f) { return (float)((double)f.Value / One); }
		public static explicit operator double(FixedPoint f) { return (double)f.Value / One; }
		/// <summary>
		/// Arithmetic right shift rounds toward negative infinity: 1.5 gives 1 but -1.5 (raw
		/// -98304) gives -2.
		/// </summary>
		public static explicit operator int(FixedPoint f) { return (int)(f.Value >> FractionBits); }
		public static explicit operator long(FixedPoint f) { return f.Value >> FractionBits; }

		public static FixedPoint operator +(FixedPoint a, FixedPoint b) { return FromRaw(a.Value + b.Value); }
		public static FixedPoint operator -(FixedPoint a, FixedPoint b) { return FromRaw(a.Value - b.Value); }
		public static FixedPoint operator -(FixedPoint a) { return FromRaw(-a.Value); }
		/// <summary>
		/// The raw product carries 32 fraction bits and the shift drops 16: 1.5 * 2 is 98304 *
		/// 131072 = 12884901888, shifted to 196608, which is 3.
		/// </summary>
		public static FixedPoint operator *(FixedPoint a, FixedPoint b) { return FromRaw((a.Value * b.Value) >> FractionBits); }
		/// <summary>
		/// Pre-shifting the dividend keeps 16 fraction bits in a quotient that truncates toward
		/// zero: 1 / 3 gives 21845; a zero divisor throws DivideByZeroException.
		/// </summary>
		public static FixedPoint operator /(FixedPoint a, FixedPoint b) { return FromRaw((a.Value << FractionBits) / b.Value); }

		public static bool operator <(FixedPoint a, FixedPoint b) { return a.Value < b.Value; }
		public static bool operator >(FixedPoint a, FixedPoint b) { return a.Value > b.Value; }
		public static bool operator <=(FixedPoint a, FixedPoint b) { return a.Value <= b.Value; }
		public static bool operator >=(FixedPoint a, FixedPoint b) { return a.Value >= b.Value; }
		public static bool operator ==(FixedPoint a, FixedPoint b) { return a.Value == b.Value; }
		public static bool operator !=(FixedPoint a, FixedPoint b) { return a.Value != b.Value; }

		/// <summary>
		/// Integer square root of the raw value; negative input gives 0.
		/// </summary>
		public static FixedPoint Sqrt(FixedPoint f)
		{
			if (f.Value <= 0)
				return FromRaw(0);
			// The extra 16-bit shift makes the integer root come out already scaled: 4.0 is raw
			// 262144, n is 2^34 and the root 131072 is 2.0.
			ulong n = (ulong)f.Value << FractionBits;
			ulong result = 0;
			ulong bit = 1UL << 62;
			while (bit > n)
				bit >>= 2;
			while (bit != 0)
			{
				if (n >= result + bit)
				{
					n -= result + bit;
					result = (result >> 1) + bit;
				}
				else
				{
					result >>= 1;
				}
				bit >>= 2;
			}
			return FromRaw((long)result);
		}

		/// <summary>
		/// Taylor series after folding the angle into [-PI/2, PI/2].
		/// </summary>
		public static FixedPoint Sin(FixedPoint angle)
		{
			// The C# remainder keeps the dividend's sign, so raw lands strictly between -2PI and
			// 2PI before being moved into [-PI, PI].
			long raw = angle.Value % TwoPI.Value;
			if (raw > PI.Value)
				raw -= TwoPI.Value;
			else if (raw < -PI.Value)
				raw += TwoPI.Value;
			if (raw > HalfPI.Value)
				raw = PI.Value - raw;
			else if (raw < -HalfPI.Value)
				raw = -PI.Value - raw;

			FixedPoint x = FromRaw(raw);
			FixedPoint x2 = x * x;
			FixedPoint term = x;
			FixedPoint sum = x;
			for (int i = 1; i <= 6; i++)
			{
				// Each term is the previous one times -x²/((2i)(2i+1)): i = 1 gives -x³/6, i = 2
				// gives x⁵/120.
				term = -term * x2 / (FixedPoint)((2 * i) * (2 * i + 1));
				sum += term;
			}
			return sum;
		}

		public static FixedPoint Cos(FixedPoint angle)
		{
			return Sin(angle + HalfPI);
		}

		public int CompareTo(FixedPoint other) { return Value.CompareTo(other.Value); }
		public bool Equals(FixedPoint other) { return Value == other.Value; }
		public override bool Equals(object obj) { return obj is FixedPoint && Equals((FixedPoint)obj); }
		public override int GetHashCode() { return Value.GetHashCode(); }
		/// <summary>
		/// Goes through double, so the text follows the current culture's number format.
		/// </summary>
		public override string ToString() { return ((double)this).ToString(); }
	}
}
