// Stand-in for the Unity engine's Transform, which can't run here: only the members this project
// calls. A hierarchy of local positions, rotations and scales; hasChanged is set by every change.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
	public class Transform : Component, IEnumerable {
		Transform m_parent;
		List<Transform> m_children = new List<Transform>();
		Vector3 m_localPosition = Vector3.zero;
		Quaternion m_localRotation = Quaternion.identity;
		Vector3 m_localScale = Vector3.one;

		public bool hasChanged = true;

		public int childCount { get { return m_children.Count; } }
		public Transform GetChild(int index) { return m_children[index]; }
		public IEnumerator GetEnumerator() { return m_children.ToArray().GetEnumerator(); }

		public Vector3 localPosition { get { return m_localPosition; } set { m_localPosition = value; hasChanged = true; } }
		public Vector3 localScale { get { return m_localScale; } set { m_localScale = value; hasChanged = true; } }

		public Vector3 position {
			get { return m_parent == null ? m_localPosition : m_parent.TransformPoint(m_localPosition); }
			set { localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value); }
		}

		public Quaternion rotation {
			get { return m_parent == null ? m_localRotation : m_parent.rotation * m_localRotation; }
			set {
				m_localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value;
				hasChanged = true;
			}
		}

		public Vector3 right { get { return rotation * Vector3.right; } }

		public Vector3 TransformPoint(Vector3 p) {
			Vector3 local = m_localPosition + m_localRotation * Vector3.Scale(m_localScale, p);
			return m_parent == null ? local : m_parent.TransformPoint(local);
		}

		public Vector3 InverseTransformPoint(Vector3 p) {
			Vector3 local = m_parent == null ? p : m_parent.InverseTransformPoint(p);
			local = Quaternion.Inverse(m_localRotation) * (local - m_localPosition);
			return new Vector3(local.x / m_localScale.x, local.y / m_localScale.y, local.z / m_localScale.z);
		}

		/// <summary>
		/// With worldPositionStays the world position and rotation are kept, otherwise the local ones.
		/// </summary>
		public void SetParent(Transform parent, bool worldPositionStays) {
			Vector3 p = position;
			Quaternion r = rotation;
			if (m_parent != null) {
				m_parent.m_children.Remove(this);
			}
			m_parent = parent;
			if (parent != null) {
				parent.m_children.Add(this);
			}
			// Only position and rotation are restored here; Unity also adjusts localScale to keep
			// the world scale.
			if (worldPositionStays) {
				position = p;
				rotation = r;
			}
			hasChanged = true;
		}

		public void SetSiblingIndex(int index) {
			m_parent.m_children.Remove(this);
			// m_parent must be set: a root transform throws here, whereas Unity reorders the
			// scene's root objects.
			m_parent.m_children.Insert(System.Math.Min(index, m_parent.m_children.Count), this);
			hasChanged = true;
		}

		/// <summary>
		/// A direct child by name, or null.
		/// </summary>
		public Transform Find(string name) {
			// A name containing '/' is matched whole here, unlike Unity, which reads it as a path
			// through children.
			return m_children.Find(c => c.gameObject.name == name);
		}

		public void LookAt(Transform target) {
			rotation = Quaternion.LookRotation(target.position - position, Vector3.up);
		}
	}
}
