/*
 * Plain value record pairing a surface mode with a start-to-end range and flatness at each end,
 * plus separate shoulder flatness values.
 */
using UnityEngine;
namespace JALVIVIK.ProRoad {
	public struct SegmentFlatness {
		public Segment.SurfaceMode mode;
		public float start;
		public float end;
		public float startFlatness;
		public float endFlatness;
		public float startShoulderFlatness;
		public float endShoulderFlatness;
	}
}
