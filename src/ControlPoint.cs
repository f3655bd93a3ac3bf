using UnityEngine;

namespace JALVIVIK.ProRoad {
	/// <summary>
	/// A point of the road's height profile at a distance along the road. CreateElevation writes the
	/// span from this point to the next as a Bezier curve: p1, handles c1 and c2, p2, each as
	/// (distance, height).
	/// </summary>
	public class ControlPoint {
		public Vector3 position;
		public bool isMarkerPoint;
		public float distance;
		public float leftTilt;
		public float rightTilt;
		public float heightOffset;
		public Vector2 p1;
		public Vector2 c1;
		public Vector2 c2;
		public Vector2 p2;

		public ControlPoint(Vector3 position, bool isMarkerPoint, float distance, float leftTilt, float rightTilt,
			float heightOffset = 0) {
			this.position = position;
			this.isMarkerPoint = isMarkerPoint;
			this.distance = distance;
			this.leftTilt = leftTilt;
			this.rightTilt = rightTilt;
			this.heightOffset = heightOffset;
		}
	}
}
