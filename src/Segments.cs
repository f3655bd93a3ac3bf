/*
 * Divides a road into tiles one width long and decides which segment type each tile uses. Each
 * Segment names the type that follows it through next, and SegmentControls pin a type at a
 * fractional position. GetString walks this chain, writing one letter per tile, with A for type 0.
 * GetMeshCount, GetType and GetLength group that string into runs of equal letters, one per mesh.
 * Changing length, width or closed recomputes the tile count and snaps controls to tile
 * boundaries. Two bounds structs store boxes with left and top as minima.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace JALVIVIK.ProRoad {

	[System.Serializable]
	public class Segments
	{
		private float m_length;
		private float m_width;
		private bool m_closed;

		/// <summary>
		/// round(length / width); 100 / 10 gives 10. Zero until both are set.
		/// </summary>
		private int tileCount;

		public List<Segment> segments = new List<Segment>();
		public List<SegmentControl> controls = new List<SegmentControl>();

		public float length { get { return m_length; } set { if (m_length != value) { m_length = value; UpdateControls();}}}
		public float width { get { return m_width; } set { if (m_width != value) { m_width = value; UpdateControls();}}}
		public bool closed { get { return m_closed; } set { if (m_closed != value) { m_closed = value; UpdateControls(); }}}

		public Segments() {}
		/// <summary>
		/// Ensures at least one segment: type 0, which follows itself.
		/// </summary>
		public void Awake() {
			if (segments.Count == 0) {
				segments.Add(new Segment(0, 0));
			}
		}
		/// <summary>
		/// Type and next equal the new index, so the segment repeats itself until next is changed.
		/// </summary>
		public void AddSegment() {
			segments.Add(new Segment(segments.Count, segments.Count));
		}

		/// <summary>
		/// Exact float equality works because UpdateControls snaps positions to id / tileCount, the
		/// same division used here. Returns -1 when no control starts at this tile.
		/// </summary>
		public int GetSegmentType(int segment) {
			float position = (float)segment / tileCount;
			for (int i=0; i<controls.Count; i++) {
				if (position == controls[i].position) {
					return controls[i].type;
				}
			}
			return -1;
		}
		/// <summary>
		/// Type -1 removes the control. Any other type updates or adds one, keeping the list
		/// sorted, which GetString relies on for its first and last entries.
		/// </summary>
		public void SetSegmentType(int segment, int type) {
			float position = (float)segment / tileCount;
			for (int i=0; i<controls.Count; i++) {
				if (position == controls[i].position) {
					if (type == -1) {
						controls.RemoveAt(i);
					} else {
						controls[i].type = type;
					}
					return;
				}
			}
			if (type != -1) {
				controls.Add(new SegmentControl(position, type));
				controls.Sort( new SegmentControlComparer() );
			}
		}

		public int GetTileCount() {
			return tileCount;
		}
		/// <summary>
		/// Runs are [type, tile count] pairs: AABAA gives [0,2], [1,1], [0,2], so the count is 3.
		/// </summary>
		public int GetMeshCount() {
			List<int[]> list = new List<int[]>();
			string str = GetString();
			for (int i=0; i<str.Length; i++) {
				int type = Segment.String2Type(str[i].ToString());
				if (list.Count == 0 || list[list.Count - 1][0] != type) {
					list.Add(new int[2]);
					list[list.Count - 1][0] = type;
				}
				list[list.Count - 1][1]++;
			}
			// A closed road with a single run is split in two, so 7 tiles gives runs of 3 and 4.
			if (m_closed && list.Count == 1 && list[0][1] > 1) {
				list.Add(new int[2]);
				int runTileCount = list[0][1];
				list[0][1] /= 2;
				list[1][0] = list[0][0];
				list[1][1] = runTileCount - list[0][1]; 
			}
			return list.Count;
		}
		/// <summary>
		/// index must be below GetMeshCount().
		/// </summary>
		public int GetType(int index) {
			List<int[]> list = new List<int[]>();
			string str = GetString();
			for (int i=0; i<str.Length; i++) {
				int type = Segment.String2Type(str[i].ToString());
				if (list.Count == 0 || list[list.Count - 1][0] != type) {
					list.Add(new int[2]);
					list[list.Count - 1][0] = type;
				}
				list[list.Count - 1][1]++;
			}
			if (m_closed && list.Count == 1 && list[0][1] > 1) {
				list.Add(new int[2]);
				int runTileCount = list[0][1];
				list[0][1] /= 2;
				list[1][0] = list[0][0];
				list[1][1] = runTileCount - list[0][1]; 
			}
			return list[index][0];
		}
		public int GetLength(int index) {
			List<int[]> list = new List<int[]>();
			string str = GetString();
			for (int i=0; i<str.Length; i++) {
				int type = Segment.String2Type(str[i].ToString());
				if (list.Count == 0 || list[list.Count - 1][0] != type) {
					list.Add(new int[2]);
					list[list.Count - 1][0] = type;
				}
				list[list.Count - 1][1]++;
			}
			if (m_closed && list.Count == 1 && list[0][1] > 1) {
				list.Add(new int[2]);
				int runTileCount = list[0][1];
				list[0][1] /= 2;
				list[1][0] = list[0][0];
				list[1][1] = runTileCount - list[0][1]; 
			}
			return list[index][1];
		}
		/// <summary>
		/// The walk starts at type 0. For a closed road it starts instead from the type reached
		/// after the last control, and a control at position 0 overrides both. Each tile then moves
		/// to its next unless a control starts at the following tile.
		/// </summary>
		public string GetString() {
			string str = string.Empty;
			
			if (controls.Count == 0) {
				str = new string('A',tileCount);
			} else {

				int segment = 0;
				if (m_closed) {
					int lastSegmentTileId = Mathf.RoundToInt(controls[controls.Count-1].position * tileCount);
					segment = controls[controls.Count-1].type;
					// With 5 tiles and a last control of type 1 at 0.4 (tile 2), next is followed
					// for tiles 2, 3 and 4.
					for (;lastSegmentTileId < tileCount && lastSegmentTileId > 0; lastSegmentTileId++) {
						segment = segments[segment].next;
					}
				}
				if (controls[0].position == 0) {
					segment = controls[0].type;
				}

				for (int i=0; i<tileCount; i++) {
					str += Segment.Type2String(segment);
					int next = segments[segment].next;
					foreach (SegmentControl control in controls) {
						// Example: 5 tiles, A and B both followed by A, and a type-1 control at
						// 0.4. The id is 1, so after tile 1 the next is B, giving AABAA.
						int id = Mathf.RoundToInt(control.position*tileCount) - 1;
						if (id == i) {
							next = control.type;
						}
					}
					segment = next;
				}
			}
			return str;
		}

		/// <summary>
		/// Returns early on zero length or width, leaving tileCount unchanged. With 10 tiles,
		/// controls at 0.29 and 0.31 both round to tile 3: the first becomes 0.3 and the second is
		/// removed.
		/// </summary>
		private void UpdateControls() {

			if (m_length == 0 || m_width == 0)
				return;

			tileCount = Mathf.RoundToInt(m_length / m_width);

			List<int> positions = new List<int>();

			// A copy is iterated because duplicates are removed from controls inside the loop.
			List<SegmentControl> controlsCopy = new List<SegmentControl>(controls);

			foreach (SegmentControl control in controlsCopy) {
				int id = Mathf.RoundToInt(control.position*tileCount);
				if (positions.IndexOf(id) == -1) {
					control.position = (float)id / tileCount;
					positions.Add(id);
				} else {
					controls.Remove(control);
				}
			}
			
		}
	}
	
	[System.Serializable]
	public class Segment
	{
		public enum SurfaceMode {
			SINGLE,
			TRANSITION
		}
		public float flatness = 1;
		public float shoulderFlatness = 1;
		public Material material;
		public int next;
		public int type;
		public SurfaceMode surfaceMode;

		public SurfaceMap.SurfaceType surfaceTypeTop;
		public SurfaceMap.SurfaceType surfaceTypeBottom;

		public Segment(int type, int next) {
			this.type = type;
			this.next = next;
		}
		public void SetMaterial(Material material) {
			this.material = material;
		}

		/// <summary>
		/// The inverse of Type2String: C gives 67 - 65 = 2.
		/// </summary>
		public static int String2Type(string type) {
			if (type == "Auto")
				return -1;
			byte[] bytes = System.Text.Encoding.UTF8.GetBytes(type);
			return (bytes[0] - 65);
		}
		public static string Type2String(int type) {
			if (type == -1)
				return "Auto";
			return Type2Char(type).ToString();
		}
		public static char Type2Char(int type) {
			return (char)(65 + type);
		}
	}
	
	[System.Serializable]
	public class SegmentControl
	{
		/// <summary>
		/// A fraction of the road. UpdateControls keeps it at a tile id divided by tileCount.
		/// </summary>
		public float position;
		public int type;

		public SegmentControl(float position, int type) {
			this.position = position;
			this.type = type;
		}
	}
	class SegmentControlComparer : IComparer<SegmentControl>
	{
		public int Compare(SegmentControl a, SegmentControl b)
		{
			// Truncation after scaling makes positions closer than 0.0001 compare equal.
			return (int)((a.position - b.position)*10000);
		}
	}
	
	/// <summary>
	/// Until it is initialised, Intersects and Contains return false, and the first Encapsulate
	/// sets the box to that point.
	/// </summary>
	public struct FastBounds
	{
		private bool inited;

		public float left;
		public float top;
		public float right;
		public float bottom;

		public FastBounds(float x, float y) {
			left = x;
			top = y;
			right = x;
			bottom = y;
			inited = true;
		}

		public Vector2 center { get { return new Vector2((left+right)/2, (top+bottom)/2);}}
		
		public bool Intersects(FastBounds other) {
			if (!inited)
				return false;
			// Touching edges count as intersecting.
			return !(other.left > right || other.right < left || other.top > bottom || other.bottom < top);
		}
		
		public bool Contains(float x, float y) {
			if (!inited)
				return false;
			return left <= x && right >= x && top <= y && bottom >= y;
		}
		
		public void Encapsulate(float x, float y) {
			if (!inited) {
				left = x;
				top = y;
				right = x;
				bottom = y;
				inited = true;
			} else {
				if (x < left) {
					left = x;
				}
				if (x > right) {
					right = x;
				}
				if (y < top) {
					top = y;
				}
				if (y > bottom) {
					bottom = y;
				}
			}
		}
		
		public void Encapsulate(FastBounds other) {
			if (!inited) {
				left = other.left;
				top = other.top;
				right = other.right;
				bottom = other.bottom;
				inited = true;
			} else {
				if (other.left < left) {
					left = other.left;
				}
				if (other.right > right) {
					right = other.right;
				}
				if (other.top < top) {
					top = other.top;
				}
				if (other.bottom > bottom) {
					bottom = other.bottom;
				}
			}
		}

		public void Reset(float x, float y) {
			left = x;
			top = y;
			right = x;
			bottom = y;
			inited = true;
		}
	}

	public struct FastBoundsDouble
	{
		private bool inited;

		public double left;
		public double top;
		public double right;
		public double bottom;

		public FastBoundsDouble(double x, double y) {
			left = x;
			top = y;
			right = x;
			bottom = y;
			inited = true;
		}
		/// <summary>
		/// Extents are half-sizes: center (4,4) with extents (2,2) spans (2,2) to (6,6).
		/// </summary>
		public FastBoundsDouble(Vector2Double center, Vector2Double extents) {
			left = center.x - extents.x;
			top = center.y - extents.y;
			right = center.x + extents.x;
			bottom = center.y + extents.y;
			inited = true;
		}

		/// <summary>
		/// On an initialised box the setter does nothing.
		/// </summary>
		public Vector2Double center { get { return new Vector2Double((left+right)/2, (top+bottom)/2);} set {
				if (!inited) {
					left = value.x;
					top = value.y;
					right = value.x;
					bottom = value.y;
					inited = true;
				}
			}
		}
		public Vector2Double min { get { return new Vector2Double(left, top);} }
		public Vector2Double max { get { return new Vector2Double(right, bottom);} }
		public Vector2Double extents { get { return new Vector2Double((right-left)/2, (bottom-top)/2);} }
		
		public bool Intersects(FastBoundsDouble other) {
			if (!inited)
				return false;
			return !(other.left > right || other.right < left || other.top > bottom || other.bottom < top);
		}
		
		public bool Contains(double x, double y) {
			if (!inited)
				return false;
			return left <= x && right >= x && top <= y && bottom >= y;
		}
		public bool Contains(Vector2Double pos) {
			if (!inited)
				return false;
			return left <= pos.x && right >= pos.x && top <= pos.y && bottom >= pos.y;
		}
		
		public void Encapsulate(double x, double y) {
			if (!inited) {
				left = x;
				top = y;
				right = x;
				bottom = y;
				inited = true;
			} else {
				if (x < left) {
					left = x;
				}
				if (x > right) {
					right = x;
				}
				if (y < top) {
					top = y;
				}
				if (y > bottom) {
					bottom = y;
				}
			}
		}
		public void Encapsulate(Vector2Double other) {
			if (!inited) {
				left = other.x;
				top = other.y;
				right = other.x;
				bottom = other.y;
				inited = true;
			} else {
				if (other.x < left) {
					left = other.x;
				}
				if (other.x > right) {
					right = other.x;
				}
				if (other.y < top) {
					top = other.y;
				}
				if (other.y > bottom) {
					bottom = other.y;
				}
			}
		}
		
		public void Encapsulate(FastBoundsDouble other) {
			if (!inited) {
				left = other.left;
				top = other.top;
				right = other.right;
				bottom = other.bottom;
				inited = true;
			} else {
				if (other.left < left) {
					left = other.left;
				}
				if (other.right > right) {
					right = other.right;
				}
				if (other.top < top) {
					top = other.top;
				}
				if (other.bottom > bottom) {
					bottom = other.bottom;
				}
			}
		}

		/// <summary>
		/// Collapses the box to one point and marks it initialised.
		/// </summary>
		public void Reset(double x, double y) {
			left = x;
			top = y;
			right = x;
			bottom = y;
			inited = true;
		}
	}
}
