/*
 * Builds a 2D quadtree over quads in the XZ plane so a position can be matched to the quad that
 * contains it, and defines the Point and Triangle records used alongside it. Quads are first added
 * to a root with AddQuad, which can grow its bounds. InitNode then splits nodes recursively,
 * copying each quad into every child it overlaps. After a split only leaves keep vertex lists.
 * Check and GetQuad descend through the child whose bounds contain the position and test the point
 * against the quads there.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace JALVIVIK.ProRoad
{
	public class Point
	{
		/// <summary>
		/// SetProps compares these values, so their order is the rank: Road outranks RoadSide, then
		/// Shoulder, Indentation and Outside.
		/// </summary>
		public enum Type { Outside, Indentation, Shoulder, RoadSide, Road }
		public ProRoad road;
		public float roadPosition;
		public float lerpValue;
		public float roadLerpValue;
		public bool leftSide;
		public Vector3 pos;
		public Vector2 uv;
		public int index;
		public int refCount;
		public Type type;
		public int terrainX;
		public int terrainY;
		public Terrain terrain;
		public int terrainId;
		public float flatness;
		public float frequency;
		public float amplitude;


		public Point(Vector3 p) { SetDefaultValues(); pos = p; }
		public Point(Vector3 p, Vector2 _uv) { SetDefaultValues(); pos = p; uv = _uv; }
		public Point(Vector3 p, Vector2 _uv, Type _type) { SetDefaultValues(); pos = p; uv = _uv; type = _type; }

		public bool inside { get { return type != Type.Outside; } }

		/// <summary>
		/// Every constructor calls this first, so a new point starts Outside, with uv (0.5, 0.5),
		/// index -1 and flatness 1.
		/// </summary>
		private void SetDefaultValues() {
			uv = Vector2.one/2;
			index = -1;
			leftSide = false;
			type = Type.Outside;
			flatness = 1f;
		}

		/// <summary>
		/// Example: a RoadSide point held by a road of order 1 ignores a Road claim from order 3
		/// but passes to a Road claim from order 0.
		/// </summary>
		public void SetProps(ProRoad newRoad, Type newType, bool newLeftSide, float newRoadPosition, float newLerpValue, float newRoadLerpValue) {
			// A point keeps the road whose claim ranks highest. A higher Type wins, except over a
			// RoadSide that already has a road, which gives way only to a road of lower order. At
			// equal Type, any road wins a point that has none, else a higher road order or a larger
			// lerpValue wins.
			if ((newType > type && (type != Type.RoadSide || road == null || road.order > newRoad.order)) || (newType == type && (road == null || road.order < newRoad.order)) || (newType == type && lerpValue < newLerpValue)) {
				road = newRoad;
				leftSide = newLeftSide;
				type = newType;
				roadPosition = newRoadPosition;
				lerpValue = newLerpValue;
				roadLerpValue = newRoadLerpValue;
			}
		}

		public void SetFlatnessValues(float newFlatness, float newFrequency, float newAmplitude) {
			flatness = newFlatness;
			frequency = newFrequency;
			amplitude = newAmplitude;
		}

		public override string ToString() {
			return string.Format("pos: {0:F3},{1:F3},{2:F3}, roadPosition: {3}, type:{4}, lerpValue: {5}, roadLerpValue: {6}", pos.x, pos.y, pos.z, roadPosition, type.ToString(), lerpValue, roadLerpValue);
		}

	}

	public class Triangle
	{
		public int a;
		public int b;
		public int c;
		public bool overlap;
		public Triangle(int a, int b, int c) { SetProps(a,b,c); }
		public Triangle(int a, int b, int c, bool overlap) { SetProps(a,b,c,overlap); }
		private void SetProps(int a, int b, int c, bool overlap=false) {
			this.a = a;
			this.b = b;
			this.c = c;
			this.overlap = overlap;
		}
	}

	public class QuadTreeNode
	{
		/// <summary>
		/// A child splits again only while the splitting node's depth is below maxDepth and the
		/// child holds more than maxQuads quads.
		/// </summary>
		private const int maxDepth = 8;
		private const int maxQuads = 24;
		public int id;
		/// <summary>
		/// Shared by every node. The parameterless constructor resets it, so a new root takes id 1
		/// and its descendants take the following ids.
		/// </summary>
		public static int idCounter = 0;
		/// <summary>
		/// Four corners per quad in insertion order. The indices list holds one caller-supplied
		/// index per quad. This list becomes null once the node keeps any children.
		/// </summary>
		private List<Vector2Double> vertices = new List<Vector2Double>();
		private List<int> indices = new List<int>();
		private int currentDepth;
		public QuadTreeNode NW;
		public QuadTreeNode NE;
		public QuadTreeNode SW;
		public QuadTreeNode SE;
		public int NWid;
		public int NEid;
		public int SWid;
		public int SEid;
		public FastBoundsDouble bounds;
		
		public QuadTreeNode() {
			currentDepth = 0;
			idCounter = 1;
			id = idCounter++;
		}
		public QuadTreeNode(int depth, FastBoundsDouble bounds) {
			currentDepth = depth;
			this.bounds = bounds;
			this.id = idCounter++;
		}

		/// <summary>
		/// A null vertex list, as on a split node, counts as zero quads, which makes Check and
		/// GetQuad descend instead of testing locally.
		/// </summary>
		public int quads { get { return vertices == null ? 0 : vertices.Count / 4; } }

		/// <summary>
		/// Testing only the first containing child, in NW, NE, SW, SE order, is enough because
		/// InitNode copies each quad into every child it overlaps.
		/// </summary>
		public bool Check(Vector3 position) {
			Vector2Double p = new Vector2Double(position.x, position.z);
			position.y = 0;

			if (quads != 0) {
				for (int i=0; i<vertices.Count; i+=4) {
					if (IsPointInQuad(p, vertices[i], vertices[i+1], vertices[i+2], vertices[i+3]))
						return true;
				}
				return false;
			}

			if (NW != null && NW.bounds.Contains(p))
				return NW.Check(position);
			if (NE != null && NE.bounds.Contains(p))
				return NE.Check(position);
			if (SW != null && SW.bounds.Contains(p))
				return SW.Check(position);
			if (SE != null && SE.bounds.Contains(p))
				return SE.Check(position);
			return false;
		}

		/// <summary>
		/// Writes the corners back with y = 0, and only when a quad is found.
		/// </summary>
		public bool GetQuad(Vector3 position, ref Vector3 a, ref Vector3 b, ref Vector3 c, ref Vector3 d, ref int index) {
			Vector2Double p = new Vector2Double(position.x, position.z);
			Vector2Double ad = Vector2Double.zero;
			Vector2Double bd = Vector2Double.zero;
			Vector2Double cd = Vector2Double.zero;
			Vector2Double dd = Vector2Double.zero;
			bool ret = GetQuad(p, ref ad, ref bd, ref cd, ref dd, ref index);
			if (ret) {
				a.x = (float)ad.x;
				a.y = 0;
				a.z = (float)ad.y;
				b.x = (float)bd.x;
				b.y = 0;
				b.z = (float)bd.y;
				c.x = (float)cd.x;
				c.y = 0;
				c.z = (float)cd.y;
				d.x = (float)dd.x;
				d.y = 0;
				d.z = (float)dd.y;
			}
			return ret;
		}
		/// <summary>
		/// Corners and index are assigned before each test, so on a false result from a leaf they
		/// hold the last quad tried.
		/// </summary>
		public bool GetQuad(Vector2Double position, ref Vector2Double a, ref Vector2Double b, ref Vector2Double c, ref Vector2Double d, ref int index) {
			if (quads != 0) {
				for (int i=0; i<vertices.Count; i+=4) {
					a = vertices[i];
					b = vertices[i+1];
					c = vertices[i+2];
					d = vertices[i+3];
					index = indices[i/4];
					if (IsPointInQuad(position, a, b, c, d))
						return true;
				}
				return false;
			}

			if (NW != null && NW.bounds.Contains(position))
				return NW.GetQuad(position, ref a, ref b, ref c, ref d, ref index);
			if (NE != null && NE.bounds.Contains(position))
				return NE.GetQuad(position, ref a, ref b, ref c, ref d, ref index);
			if (SW != null && SW.bounds.Contains(position))
				return SW.GetQuad(position, ref a, ref b, ref c, ref d, ref index);
			if (SE != null && SE.bounds.Contains(position))
				return SE.GetQuad(position, ref a, ref b, ref c, ref d, ref index);
			return false;
		}

		/// <summary>
		/// Call this after all quads are added. Each child is a quarter of this box: bounds (0,0)
		/// to (8,8) give child extents (2,2), with NW centered at (2,2). NW takes min x and min y,
		/// NE max x and min y, SW min x and max y, and SE both maxima.
		/// </summary>
		public void InitNode() {

			Vector2Double max = bounds.max;
			Vector2Double min = bounds.min;
			Vector2Double center = bounds.center;
			Vector2Double extents = bounds.extents/2;

			FastBoundsDouble boundsNW = new FastBoundsDouble((min+center)/2, extents);
			FastBoundsDouble boundsNE = new FastBoundsDouble(new Vector2Double((max.x + center.x)/2, (min.y + center.y)/2), extents);
			FastBoundsDouble boundsSW = new FastBoundsDouble(new Vector2Double((min.x + center.x)/2, (max.y + center.y)/2), extents);
			FastBoundsDouble boundsSE = new FastBoundsDouble((max+center)/2, extents);

			NW = new QuadTreeNode(currentDepth + 1, boundsNW);
			NE = new QuadTreeNode(currentDepth + 1, boundsNE);
			SW = new QuadTreeNode(currentDepth + 1, boundsSW);
			SE = new QuadTreeNode(currentDepth + 1, boundsSE);

			for (int i=0; i<vertices.Count; i += 4) {
				Vector2Double a = vertices[i];
				Vector2Double b = vertices[i+1];
				Vector2Double c = vertices[i+2];
				Vector2Double d = vertices[i+3];
				int index = indices[i/4];

				// Each quad is tested as triangles (a,b,c) and (a,c,d). A quad crossing a border
				// is copied into several children.
				if (SW.Intersection(a, b, c) || SW.Intersection(a, c, d)) 
					SW.AddQuad(a, b, c, d, index);
				if (SE.Intersection(a, b, c) || SE.Intersection(a, c, d)) 
					SE.AddQuad(a, b, c, d, index);
				if (NW.Intersection(a, b, c) || NW.Intersection(a, c, d)) 
					NW.AddQuad(a, b, c, d, index);
				if (NE.Intersection(a, b, c) || NE.Intersection(a, c, d)) 
					NE.AddQuad(a, b, c, d, index);
			}
			// If more than one child received every quad, the split separated nothing. Emptying
			// the children makes the checks below discard all four, so this node stays a leaf with
			// its vertices.
			int quadCheck = 0;
			if (NW.quads == quads)
				quadCheck++;
			if (NE.quads == quads)
				quadCheck++;
			if (SW.quads == quads)
				quadCheck++;
			if (SE.quads == quads)
				quadCheck++;
			if (quadCheck > 1) {
				NW.DropVertices();
				SW.DropVertices();
				NE.DropVertices();
				SE.DropVertices();
			}

			if (NW.quads == 0) {
				NW = null;
			} else if (currentDepth < maxDepth && NW.quads > maxQuads) {
				NW.InitNode();
			}

			if (NE.quads == 0) {
				NE = null;
			} else if (currentDepth < maxDepth && NE.quads > maxQuads) {
				NE.InitNode();
			}

			if (SW.quads == 0) {
				SW = null;
			} else if (currentDepth < maxDepth && SW.quads > maxQuads) {
				SW.InitNode();
			}

			if (SE.quads == 0) {
				SE = null;
			} else if (currentDepth < maxDepth && SE.quads > maxQuads) {
				SE.InitNode();
			}
			
			// Only a node that kept a child drops its vertices and becomes internal.
			if (SW != null || SE != null || NW != null || NE != null) {
				vertices = null;
			}
		}

		public void AddQuad(Vector3 a, Vector3 b, Vector3 c, Vector3 d, int index, bool updateBounds = false) {
			Vector2Double a2 = new Vector2Double(a.x, a.z);
			Vector2Double b2 = new Vector2Double(b.x, b.z);
			Vector2Double c2 = new Vector2Double(c.x, c.z);
			Vector2Double d2 = new Vector2Double(d.x, d.z);
			AddQuad(a2, b2, c2, d2, index, updateBounds);
		}
		/// <summary>
		/// While the box has zero extent, the first corner goes to the center setter, which only
		/// seeds a box that was never set.
		/// </summary>
		public void AddQuad(Vector2Double a, Vector2Double b, Vector2Double c, Vector2Double d, int index, bool updateBounds = false) {
			if (updateBounds) {
				if (bounds.extents == Vector2Double.zero) {
					bounds.center = a;
				} else {
					bounds.Encapsulate(a);
				}
				bounds.Encapsulate(b);
				bounds.Encapsulate(c);
				bounds.Encapsulate(d);
			}
			vertices.Add(a);
			vertices.Add(b);
			vertices.Add(c);
			vertices.Add(d);
			indices.Add(index);
		}

		/// <summary>
		/// After this, quads reads zero.
		/// </summary>
		public void DropVertices() {
			vertices.Clear();
		}

		/// <summary>
		/// Only nodes that still have vertices draw, so after a split only leaves appear.
		/// </summary>
		public void Visualise(bool withChildren = false) {
			if (vertices != null) {
				Color color = Color.cyan;
				Vector2Double max = bounds.max;
				Vector2Double min = bounds.min;

				Vector3 a = Vector3.zero;
				Vector3 b = Vector3.zero;
				Vector3 c = Vector3.zero;
				Vector3 d = Vector3.zero;
				a.x = (float)max.x;
				a.y = 0;
				a.z = (float)max.y;
				b.x = (float)max.x;
				b.y = 0;
				b.z = (float)min.y;
				c.x = (float)min.x;
				c.y = 0;
				c.z = (float)min.y;
				d.x = (float)min.x;
				d.y = 0;
				d.z = (float)max.y;
				Debug.DrawLine(a, b, color, 78);
				Debug.DrawLine(b, c, color, 78);
				Debug.DrawLine(c, d, color, 78);
				Debug.DrawLine(d, a, color, 78);
				for (int i=0; i<vertices.Count; i+=4) {
					color = Color.magenta;
					if (currentDepth == maxDepth)
						color = Color.red;
					else if (currentDepth == maxDepth - 1)
						color = Color.blue;
					else if (currentDepth == maxDepth - 2)
						color = Color.yellow;
					else if (currentDepth == maxDepth - 3)
						color = Color.green;
					Vector2Double a2 = vertices[i];
					a.x = (float)a2.x;
					a.y = 0;
					a.z = (float)a2.y;
					Vector2Double b2 = vertices[i+1];
					b.x = (float)b2.x;
					b.y = 0;
					b.z = (float)b2.y;
					Vector2Double c2 = vertices[i+2];
					c.x = (float)c2.x;
					c.y = 0;
					c.z = (float)c2.y;
					Vector2Double d2 = vertices[i+3];
					d.x = (float)d2.x;
					d.y = 0;
					d.z = (float)d2.y;
					Debug.DrawLine(a, b, color, 78);
					Debug.DrawLine(b, c, color, 78);
					Debug.DrawLine(c, d, color, 78);
					Debug.DrawLine(d, a, color, 78);
				}
			}

			if (withChildren) {
				if (NW != null)
					NW.Visualise(true);
				if (NE != null)
					NE.Visualise(true);
				if (SW != null)
					SW.Visualise(true);
				if (SE != null)
					SE.Visualise(true);
			}
		}

		public override string ToString() {
			return string.Format("depth: {1}, quads: {0}", quads, currentDepth);
		}

		/// <summary>
		/// Splits the box along its min-to-max diagonal and reports whether either half overlaps
		/// the triangle.
		/// </summary>
		private bool Intersection(Vector2Double a, Vector2Double b, Vector2Double c) {
			Vector2Double max = bounds.max;
			Vector2Double min = bounds.min;
			if (TriangleTriangleIntersection(a, b, c, min, new Vector2Double(max.x, min.y), max))
				return true;
			if (TriangleTriangleIntersection(a, b, c, min, max, new Vector2Double(min.x, max.y)))
				return true;
			return false;
		}

		private bool IsPointInQuad(Vector2Double point, Vector2Double a, Vector2Double b, Vector2Double c, Vector2Double d) {
			if (IsPointInTriangle(point, a, b, c))
				return true;
			if (IsPointInTriangle(point, a, c, d))
				return true;
			return false;
		}

		/// <summary>
		/// Inside when the signs do not include both a negative and a positive. A zero counts as
		/// neither, so points on an edge count as inside.
		/// </summary>
		private bool IsPointInTriangle(Vector2Double point, Vector2Double p0, Vector2Double p1, Vector2Double p2) {

			double s1 = Sign(point, p0, p1);
			double s2 = Sign(point, p1, p2);
			double s3 = Sign(point, p2, p0);
			bool has_neg = (s1 < 0) || (s2 < 0) || (s3 < 0);
			bool has_pos = (s1 > 0) || (s2 > 0) || (s3 > 0);
			return !(has_neg && has_pos);
		}

		/// <summary>
		/// Cross product of p1-p3 and p2-p3, whose sign tells which side of the line through p2 and
		/// p3 p1 lies on.
		/// </summary>
		private double Sign(Vector2Double p1, Vector2Double p2, Vector2Double p3) {
    		return (p1.x - p3.x) * (p2.y - p3.y) - (p2.x - p3.x) * (p1.y - p3.y);
		}

		/// <summary>
		/// If no edges cross, the triangles are either disjoint or one contains the other, so one
		/// vertex of each settles containment.
		/// </summary>
		private bool TriangleTriangleIntersection(Vector2Double a, Vector2Double b, Vector2Double c, Vector2Double p, Vector2Double q, Vector2Double r) {
			// Test each edge of triangle 1 against the edges of triangle 2.
			if (LineSegmentIntersection(a, b, p, q))
				return true;
			if (LineSegmentIntersection(a, b, q, r))
				return true;
			if (LineSegmentIntersection(a, b, r, p))
				return true;
			if (LineSegmentIntersection(b, c, p, q))
				return true;
			if (LineSegmentIntersection(b, c, q, r))
				return true;
			if (LineSegmentIntersection(b, c, r, p))
				return true;
			if (LineSegmentIntersection(c, a, p, q))
				return true;
			if (LineSegmentIntersection(c, a, q, r))
				return true;
			if (LineSegmentIntersection(c, a, r, p))
				return true;

			// Test if one triangle is contained in another
			if (IsPointInTriangle(a, p, q, r))
				return true;
			if (IsPointInTriangle(p, a, b, c))
				return true;

			// There is no overlap.
			return false;
		}
		/// <summary>
		/// u and v are the parameters t and s of p1 + t(p2-p1) = p3 + s(p4-p3), each scaled by det.
		/// The checks keep both in [0, 1] without dividing, and flip when det is negative. Touching
		/// endpoints count as crossing. Parallel or collinear segments give det 0 and return false.
		/// </summary>
		private bool LineSegmentIntersection(Vector2Double p1, Vector2Double p2, Vector2Double p3, Vector2Double p4) {
			Vector2Double dp = p2 - p1;
			Vector2Double dq = p3 - p4;
			double det = dp.y*dq.x - dp.x*dq.y;
			if (det == 0)
				return false;
			Vector2Double pq = p1 - p3;
			double u = dq.y*pq.x - dq.x*pq.y;
			double v = dp.x*pq.y - dp.y*pq.x;
			if (det > 0) {
				if (u < 0 || u > det)
					return false;
			} else { 
				if (u > 0 || u < det)
					return false;
			}
			if (det > 0) {
				if (v < 0 || v > det)
					return false;
			} else { 
				if (v > 0 || v < det)
					return false;
			}
			
			return true;
		}

		
	}
}
