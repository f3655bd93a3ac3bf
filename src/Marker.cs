/*
 * Holds per-marker road settings in serialized fields. Start and end exclude each other, because
 * setting either one clears the other. Straight is true when either flag is set.
 */
using UnityEngine;
using UnityEngine.Serialization;


namespace JALVIVIK.ProRoad
{
	public class Marker : MonoBehaviour
	{
		public enum Mode {Relative, Absolute};
		[FormerlySerializedAs("_start")] public bool m_start;
		[FormerlySerializedAs("_end")] public bool m_end;
		public Mode mode;

		public float heightOffset = 0f;
		public float height;
		public int elevationResolution;
		public float leftTilt;
		public float rightTilt;

		public bool straight { get { return m_start || m_end; } }

		public bool start { 
			get {return m_start;} 
			set { m_start = value; m_end = false; }
		}

		public bool end { 
			get { return m_end;}
			set { m_end = value; m_start = false; }
		}
	}
}
