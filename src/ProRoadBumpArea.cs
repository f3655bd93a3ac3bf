/*
 * Runs in edit mode as well. On wake it makes sure a child named Markers exists and holds at least
 * three children. Missing markers are placed on a circle around the object. A gizmo icon draws at
 * its position.
 */
using UnityEngine;

namespace JALVIVIK.ProRoad
{
	[ExecuteInEditMode, SelectionBase]
	public class ProRoadBumpArea : MonoBehaviour
	{
		public static string version = "1.2.195";
		private Transform m_markers;
		public float transition = 1f;
		public float amplitudeMin = 0.0f;
		public float amplitudeMax = 0.15f;
		public float frequency = 2f;

		public Transform markers { get { return m_markers; } }

		void Awake() {
			m_markers = transform.Find("Markers");
			if (markers == null) {
				GameObject markersObject = new GameObject("Markers");
				m_markers = markersObject.transform;
				markers.SetParent(gameObject.transform, false);
				markers.localPosition = Vector3.zero;
			}
			
			// Creates only as many markers as are needed to reach three. With none present, i = 3,
			// 2, 1 places them at 360, 240 and 120 degrees about Y, 10 units from the center.
			for (int i=3-markers.transform.childCount; i>0; i--) {
				GameObject a = new GameObject();
				a.transform.SetParent(markers.transform, false);
				a.transform.localPosition = Quaternion.Euler(0, 120 * i, 0) * (Vector3.left * 10);
			}
		}

		void OnDrawGizmos() {		
			Gizmos.DrawIcon(transform.position, "JALVIVIK/proroad.png");
		}
	}
}
