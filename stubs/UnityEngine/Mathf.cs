// Stand-in for the Unity engine's Mathf, which can't run here: only the members this project calls.
namespace UnityEngine {
	public static class Mathf {
		public const float PI = (float)System.Math.PI;
		public const float Deg2Rad = PI / 180f;
		public const float Rad2Deg = 180f / PI;

		/// <summary>
		/// Halves round to the even neighbour.
		/// </summary>
		public static int RoundToInt(float f) { return (int)System.Math.Round(f, System.MidpointRounding.ToEven); }
		public static float Ceil(float f) { return (float)System.Math.Ceiling(f); }
		public static float Max(float a, float b) { return a > b ? a : b; }
		public static int Max(int a, int b) { return a > b ? a : b; }
		public static float Abs(float f) { return System.Math.Abs(f); }
		public static float Sqrt(float f) { return (float)System.Math.Sqrt(f); }
		public static float Sin(float f) { return (float)System.Math.Sin(f); }
		public static float Cos(float f) { return (float)System.Math.Cos(f); }
		public static float Asin(float f) { return (float)System.Math.Asin(f); }
		public static float Atan2(float y, float x) { return (float)System.Math.Atan2(y, x); }
		public static float Clamp(float value, float min, float max) { return value < min ? min : (value > max ? max : value); }

		/// <summary>
		/// The nearest power of two; a value halfway between two goes up.
		/// </summary>
		public static int ClosestPowerOfTwo(int value) {
			int upper = 1;
			while (upper < value) {
				upper <<= 1;
			}
			int lower = upper >> 1;
			return (lower > 0 && value - lower < upper - value) ? lower : upper;
		}
	}
}
