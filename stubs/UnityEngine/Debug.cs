// Stand-in for the Unity engine's Color, Gizmos and Debug drawing, which can't run here: the renderer is
// not rebuilt, so nothing is drawn.
namespace UnityEngine {
	public struct Color {
		public float r;
		public float g;
		public float b;
		public float a;

		public Color(float r, float g, float b, float a = 1) { this.r = r; this.g = g; this.b = b; this.a = a; }

		public static Color cyan { get { return new Color(0, 1, 1); } }
		public static Color magenta { get { return new Color(1, 0, 1); } }
		public static Color red { get { return new Color(1, 0, 0); } }
		public static Color blue { get { return new Color(0, 0, 1); } }
		public static Color yellow { get { return new Color(1, 0.92f, 0.016f); } }
		public static Color green { get { return new Color(0, 1, 0); } }
	}

	public static class Gizmos {
		public static Color color;
		public static void DrawLine(Vector3 from, Vector3 to) {
		}
		public static void DrawIcon(Vector3 center, string name, bool allowScaling = true) {
		}
	}

	public static class Debug {
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) {
		}
	}
}
