// Stand-in for the Unity engine's AnimationCurve, which can't run here: only the members this project
// calls. Keys are joined by cubic Hermite pieces; outside the keys the end values hold.
using System.Collections.Generic;

namespace UnityEngine {
	public class AnimationCurve {
		List<float> m_times = new List<float>();
		List<float> m_values = new List<float>();
		List<float> m_tangents = new List<float>();

		/// <summary>
		/// Flat at both ends.
		/// </summary>
		public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd) {
			AnimationCurve curve = new AnimationCurve();
			curve.m_times.AddRange(new float[] { timeStart, timeEnd });
			curve.m_values.AddRange(new float[] { valueStart, valueEnd });
			curve.m_tangents.AddRange(new float[] { 0, 0 });
			return curve;
		}

		/// <summary>
		/// Adds a key with smooth tangents: each key's slope is that between its neighbours, or toward
		/// its one neighbour at an end. Returns -1 and adds nothing where a key has that time.
		/// </summary>
		public int AddKey(float time, float value) {
			if (m_times.Contains(time)) {
				return -1;
			}
			int index = 0;
			while (index < m_times.Count && m_times[index] < time) {
				index++;
			}
			m_times.Insert(index, time);
			m_values.Insert(index, value);
			m_tangents.Insert(index, 0);
			// Only the new key and its neighbours have new neighbours.
			for (int i = System.Math.Max(index - 1, 0); i <= System.Math.Min(index + 1, m_times.Count - 1); i++) {
				int a = System.Math.Max(i - 1, 0), b = System.Math.Min(i + 1, m_times.Count - 1);
				m_tangents[i] = a == b ? 0 : (m_values[b] - m_values[a]) / (m_times[b] - m_times[a]);
			}
			return index;
		}

		public float Evaluate(float time) {
			int last = m_times.Count - 1;
			if (last < 0) {
				return 0;
			}
			if (time <= m_times[0]) {
				return m_values[0];
			}
			if (time >= m_times[last]) {
				return m_values[last];
			}
			int i = 0;
			while (m_times[i + 1] < time) {
				i++;
			}
			float dt = m_times[i + 1] - m_times[i];
			float s = (time - m_times[i]) / dt;
			float s2 = s * s, s3 = s2 * s;
			return (2 * s3 - 3 * s2 + 1) * m_values[i] + (s3 - 2 * s2 + s) * dt * m_tangents[i]
				+ (-2 * s3 + 3 * s2) * m_values[i + 1] + (s3 - s2) * dt * m_tangents[i + 1];
		}
	}
}
