using UnityEngine;

namespace JALVIVIK.ObjectPlanter {
	/// <summary>
	/// Joins two points with given tangents by two circular arcs that meet with a shared tangent, in
	/// the x-z plane: y is left out, and results lie at y = 0.
	/// </summary>
	public class BiarcInterpolation {
		public struct Arc {
			/// <summary>
			/// The circle's centre; unused when m_radius is 0, which marks a straight piece.
			/// </summary>
			public Vector3 m_center;
			public float m_radius;
			public float m_arcLen;
			public bool m_left;
			/// <summary>
			/// Where the piece starts and ends, and the angle it turns through: positive from +x
			/// toward +z.
			/// </summary>
			public Vector3 m_start;
			public Vector3 m_end;
			public float m_angle;

			/// <summary>
			/// The point at fraction f of the piece's length.
			/// </summary>
			public Vector3 GetPoint(float f) {
				if (m_radius == 0) {
					return m_start + (m_end - m_start) * f;
				}
				Vector3 d = m_start - m_center;
				float cos = Mathf.Cos(m_angle * f), sin = Mathf.Sin(m_angle * f);
				return m_center + new Vector3(d.x * cos - d.z * sin, 0, d.x * sin + d.z * cos);
			}
		}

		/// <summary>
		/// The first arc leaves p1 along t1, the second reaches p2 along t2. Both pieces are as far
		/// from p1 and p2 to their tangent lines' control points, which puts the joint where the
		/// control polygon's middle edge is cut in two.
		/// </summary>
		public static void ComputeArcs(out Arc arc1, out Arc arc2, Vector3 p1, Vector3 t1, Vector3 p2, Vector3 t2) {
			p1.y = p2.y = t1.y = t2.y = 0;
			t1 = t1.normalized;
			t2 = t2.normalized;
			Vector3 v = p2 - p1;
			Vector3 t = t1 + t2;
			float vDotT = Vector3.Dot(v, t);
			float denominator = 2 * (1 - Vector3.Dot(t1, t2));
			// d solves |v - d * t| = 2d, so the control polygon's middle edge is as long as the
			// other two together.
			float d;
			if (denominator < 1e-6f) {
				d = Vector3.Dot(v, v) / (4 * Vector3.Dot(v, t2));
			} else {
				d = (-vDotT + Mathf.Sqrt(vDotT * vDotT + denominator * Vector3.Dot(v, v))) / denominator;
			}
			Vector3 q1 = p1 + t1 * d, q2 = p2 - t2 * d;
			Vector3 joint = (q1 + q2) / 2;
			arc1 = ComputeArc(p1, t1, joint);
			arc2 = ComputeArc(joint, (q2 - q1).normalized, p2);
		}

		/// <summary>
		/// The arc that leaves start along tangent and ends at end.
		/// </summary>
		static Arc ComputeArc(Vector3 start, Vector3 tangent, Vector3 end) {
			Arc arc = new Arc();
			arc.m_start = start;
			arc.m_end = end;
			Vector3 w = end - start;
			// normal points to the left of the tangent, from +x toward +z.
			Vector3 normal = new Vector3(-tangent.z, 0, tangent.x);
			float nDotW = Vector3.Dot(normal, w);
			if (Mathf.Abs(nDotW) <= 1e-5f * w.magnitude) {
				arc.m_arcLen = w.magnitude;
				return arc;
			}
			// The centre lies on the normal, as far from start as from end.
			float s = Vector3.Dot(w, w) / (2 * nDotW);
			arc.m_center = start + normal * s;
			arc.m_radius = Mathf.Abs(s);
			Vector3 a = start - arc.m_center, b = end - arc.m_center;
			float angle = Mathf.Atan2(a.x * b.z - a.z * b.x, Vector3.Dot(a, b));
			// The arc turns the way the tangent points, the long way round where needed.
			if (s > 0 && angle < 0) {
				angle += 2 * Mathf.PI;
			} else if (s < 0 && angle > 0) {
				angle -= 2 * Mathf.PI;
			}
			arc.m_angle = angle;
			arc.m_arcLen = arc.m_radius * Mathf.Abs(angle);
			return arc;
		}

		/// <summary>
		/// The point at u of the two pieces' length together: 0 gives the first arc's start, 1 the
		/// second's end.
		/// </summary>
		public static Vector3 Interpolate(Arc arc1, Arc arc2, float u) {
			float s = u * (arc1.m_arcLen + arc2.m_arcLen);
			if (s <= arc1.m_arcLen) {
				return arc1.GetPoint(arc1.m_arcLen > 0 ? s / arc1.m_arcLen : 0);
			}
			return arc2.GetPoint((s - arc1.m_arcLen) / arc2.m_arcLen);
		}
	}
}
