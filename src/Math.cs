using UnityEngine;

namespace JALVIVIK.ObjectPlanter {
	public static class Math {
		/// <summary>
		/// True when the triangle faces up (+y), that is when its corners run clockwise seen from
		/// above, the engine's front face.
		/// </summary>
		public static bool CheckTriangleFacing(Vector3 a, Vector3 b, Vector3 c) {
			return Vector3.Cross(b - a, c - a).y > 0;
		}
	}
}
