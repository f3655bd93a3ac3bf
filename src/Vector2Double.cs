/*
 * Each operator builds a new value from the two doubles. == and Equals compare both fields
 * exactly, with no tolerance, so values that differ only by rounding are unequal. GetHashCode
 * combines the same two fields.
 */
namespace JALVIVIK.ProRoad {
	/// <summary>
	/// A point in the x-z plane kept in doubles, for the quad tree and FastBoundsDouble.
	/// </summary>
	public struct Vector2Double {
		public double x;
		public double y;

		public Vector2Double(double x, double y) {
			this.x = x;
			this.y = y;
		}

		public static Vector2Double zero { get { return new Vector2Double(0, 0); } }

		public static Vector2Double operator +(Vector2Double a, Vector2Double b) { return new Vector2Double(a.x + b.x, a.y + b.y); }
		public static Vector2Double operator -(Vector2Double a, Vector2Double b) { return new Vector2Double(a.x - b.x, a.y - b.y); }
		/// <summary>
		/// Dividing by zero gives infinities rather than throwing, and (0, 0) / 0 gives NaN fields.
		/// A NaN field makes a value unequal even to itself under == and Equals.
		/// </summary>
		public static Vector2Double operator /(Vector2Double a, double d) { return new Vector2Double(a.x / d, a.y / d); }
		public static bool operator ==(Vector2Double a, Vector2Double b) { return a.x == b.x && a.y == b.y; }
		public static bool operator !=(Vector2Double a, Vector2Double b) { return !(a == b); }
		public override bool Equals(object other) { return other is Vector2Double && this == (Vector2Double)other; }
		public override int GetHashCode() { return System.HashCode.Combine(x, y); }
	}
}
