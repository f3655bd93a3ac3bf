/*
 * Checks ConvertMesh, which lays a mesh onto terrain, and the polygon helpers it relies on.
 * ConvertMesh turns a square into finer triangles on the ground, covering the same area and
 * keeping the uv mapping. With no terrain it yields nothing, and it keeps only the part over
 * terrain. Clipper_Intersection and Clipper_Subtract are checked on triangles in the x-z plane.
 * The triangle, point and segment predicates are checked along with their tolerances.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace JALVIVIK.ProRoad.Tests {
	public class DecalTests : Scene {
		/// <summary>
		/// A square from (x0, z0) to (x0 + 6, z0 + 6) at y = 1, as two triangles facing up, with uv
		/// running 0 to 1 across it.
		/// </summary>
		static void Square(float x0, float z0, out List<Vector3> vertices, out List<int> triangles,
			out List<Vector2> uvs) {
			// Seen from above, the triangles 0,1,2 and 0,2,3 wind clockwise.
			vertices = new List<Vector3> { new Vector3(x0, 1, z0), new Vector3(x0, 1, z0 + 6),
				new Vector3(x0 + 6, 1, z0 + 6), new Vector3(x0 + 6, 1, z0) };
			triangles = new List<int> { 0, 1, 2, 0, 2, 3 };
			// The uv is the offset from the corner divided by 6, so (x0 + 6, z0) gives (1, 0). The
			// converted mesh is checked against this same mapping.
			uvs = vertices.ConvertAll(v => new Vector2((v.x - x0) / 6, (v.z - z0) / 6));
		}

		static Transform DecalTransform() {
			return new GameObject("Decal").AddComponent<Decal>().transform;
		}

		[Fact]
		public void ConvertMesh_covers_the_source_on_the_ground_at_every_resolution() {
			FlatTerrain();
			Transform decal = DecalTransform();
			foreach (Decal.MeshResolution resolution in new[] { Decal.MeshResolution.FULL,
				Decal.MeshResolution.ONE_QUARTER, Decal.MeshResolution.ONE_SIXTEENTH }) {
				Square(4.5f, 4.5f, out List<Vector3> vertices, out List<int> triangles, out List<Vector2> uvs);
				Decal.ConvertMesh(decal, ref vertices, ref triangles, ref uvs, resolution);
				// More than six indices means the converter produced more than the source's two
				// triangles.
				Assert.True(triangles.Count > 6);
				// The area 36 is the whole 6 by 6 square. It spans 4.5 to 10.5, inside the 32 by
				// 32 terrain, so nothing is cut away.
				Assert.Equal(36, Area(vertices, triangles), 0.01f);
				for (int i = 0; i < vertices.Count; i++) {
					// The flat terrain's ground is at y = 1, which is the square's own height.
					Assert.Equal(1, vertices[i].y, 0.001f);
					Assert.Equal((vertices[i].x - 4.5f) / 6, uvs[i].x, 0.001f);
					Assert.Equal((vertices[i].z - 4.5f) / 6, uvs[i].y, 0.001f);
				}
			}

			// With every terrain destroyed there is no ground to lay the square on, so all three
			// lists come back empty.
			DestroyTerrains();
			Square(4.5f, 4.5f, out List<Vector3> v, out List<int> t, out List<Vector2> uv);
			Decal.ConvertMesh(decal, ref v, ref t, ref uv);
			Assert.Empty(v);
			Assert.Empty(t);
			Assert.Empty(uv);
		}

		[Fact]
		public void ConvertMesh_keeps_only_the_part_over_the_terrain_and_leaves_an_empty_mesh_alone() {
			FlatTerrain();
			Transform decal = DecalTransform();
			Square(28, 4, out List<Vector3> vertices, out List<int> triangles, out List<Vector2> uvs);
			Decal.ConvertMesh(decal, ref vertices, ref triangles, ref uvs);
			// The square spans x from 28 to 34, but the terrain ends at 32. Only a 4 by 6 strip of
			// area 24 is kept.
			Assert.Equal(24, Area(vertices, triangles), 0.01f);

			// A lone vertex with no triangles comes back unchanged.
			List<Vector3> lone = new List<Vector3> { Vector3.one };
			List<int> none = new List<int>();
			List<Vector2> loneUv = new List<Vector2> { Vector2.one };
			Decal.ConvertMesh(decal, ref lone, ref none, ref loneUv);
			Assert.Single(lone);
			Assert.Single(loneUv);
		}

		static List<Point> Points(params Vector3[] positions) {
			// Each point's uv equals its x-z position, so a point made at a crossing can have its
			// uv compared with its position.
			return new List<Point>(System.Array.ConvertAll(positions, p => new Point(p, new Vector2(p.x, p.z))));
		}

		static float Area(List<Point> polygon) {
			float area = 0;
			// This fans out from the first point, summing the signed y of the cross products. The
			// absolute value gives the area of a convex polygon in either winding.
			for (int i = 1; i + 1 < polygon.Count; i++) {
				area += Vector3.Cross(polygon[i].pos - polygon[0].pos, polygon[i + 1].pos - polygon[0].pos).y / 2;
			}
			return Mathf.Abs(area);
		}

		[Fact]
		public void Clipping_intersects_overlapping_triangles_and_finds_nothing_between_disjoint_ones() {
			Vector3 a = new Vector3(0, 0, 0), b = new Vector3(0, 0, 4), c = new Vector3(4, 0, 0);
			Vector3 p = new Vector3(1, 0, 1), q = new Vector3(5, 0, 1), r = new Vector3(1, 0, 5);
			List<Point> subject = Points(a, b, c);
			List<Point> mask = Points(p, q, r);
			// The corner (4,0,0) lies outside the mask. It is kept so its inside flag can be
			// checked after clipping.
			Point outside = subject[2];
			Decal.Clipper_Intersection(ref subject, ref mask);
			// The subject is x+z ≤ 4 with x, z ≥ 0; the mask is x ≥ 1, z ≥ 1, x+z ≤ 6. They
			// overlap in the triangle (1,1),(3,1),(1,3), whose legs are 2 and area is 2.
			Assert.Equal(2, Area(subject), 0.001f);
			Assert.False(outside.inside);
			// Points made at edge crossings must get an interpolated uv, here equal to their x.
			Assert.All(subject, s => Assert.Equal(s.pos.x, s.uv.x, 0.001f));

			Vector3 away = new Vector3(10, 0, 0);
			subject = Points(a, b, c);
			mask = Points(p + away, q + away, r + away);
			Decal.Clipper_Intersection(ref subject, ref mask);
			Assert.Empty(subject);

			Assert.True(Decal.TriangleTriangleIntersection(a, b, c, p, q, r));
			Assert.False(Decal.TriangleTriangleIntersection(a, b, c, p + away, q + away, r + away));
			Assert.True(Decal.IsPointInTriangle(new Vector3(1, 0, 1), a, b, c));
			Assert.False(Decal.IsPointInTriangle(new Vector3(3, 0, 3), a, b, c));
			// The segment from a to (4,0,4) crosses b–c at (2,0,2). The segment a–b stays at x =
			// 0, while (1,0,2)–(3,0,3) stays at x ≥ 1.
			Assert.True(Decal.LineSegmentIntersection(a, new Vector3(4, 0, 4), b, c));
			Assert.False(Decal.LineSegmentIntersection(a, b, new Vector3(1, 0, 2), new Vector3(3, 0, 3)));
			// b–c is the line x + z = 4. (2,0,2) lies on it and (1,0,1) does not.
			Assert.True(Decal.PointOnLine(b, c, new Vector3(2, 0, 2)));
			Assert.False(Decal.PointOnLine(b, c, new Vector3(1, 0, 1)));
		}

		[Fact]
		public void Subtract_cuts_a_hole_and_leaves_a_disjoint_polygon_alone() {
			List<Point> big = Points(new Vector3(0, 0, 0), new Vector3(0, 0, 10), new Vector3(10, 0, 0));
			List<Point> hole = Points(new Vector3(1, 0, 1), new Vector3(1, 0, 3), new Vector3(3, 0, 1));
			Assert.True(Decal.Clipper_Subtract(ref big, ref hole));
			float area = 0;
			// The result is read as a list of triangles, three points at a time.
			for (int i = 0; i < big.Count; i += 3) {
				area += Area(big.GetRange(i, 3));
			}
			// The big triangle has legs 10 and area 50, and the hole has area 2, which leaves 48.
			Assert.Equal(48, area, 0.01f);

			List<Point> apart = Points(new Vector3(0, 0, 0), new Vector3(0, 0, 1), new Vector3(1, 0, 0));
			// The triangle x + z ≤ 1 never reaches x, z ≥ 1. Subtracting reports false and leaves
			// its three points alone.
			Assert.False(Decal.Clipper_Subtract(ref apart, ref hole));
			Assert.Equal(3, apart.Count);
		}

		[Fact]
		public void Segment_tests_keep_their_tolerance_and_ignore_parallel_segments() {
			Vector3 a = Vector3.zero, b = new Vector3(10, 0, 0);
			// An offset of 0.00005 from the line passes and 0.0002 fails. Past the end, 0.0005
			// passes and 0.01 fails.
			Assert.True(Decal.PointOnLine(a, b, new Vector3(5, 0, 0.00005f)));
			Assert.False(Decal.PointOnLine(a, b, new Vector3(5, 0, 0.0002f)));
			Assert.True(Decal.PointOnLine(a, b, new Vector3(10.0005f, 0, 0)));
			Assert.False(Decal.PointOnLine(a, b, new Vector3(10.01f, 0, 0)));
			Vector3 up = new Vector3(0, 0, 10);
			// The same bounds hold for a segment running toward −z.
			Assert.True(Decal.PointOnLine(up, a, new Vector3(0, 0, 5)));
			Assert.False(Decal.PointOnLine(up, a, new Vector3(0, 0, 10.01f)));

			// Parallel segments, and collinear ones that overlap, do not count as crossing.
			// Segments that share the endpoint b do.
			Assert.False(Decal.LineSegmentIntersection(a, b, up, up + b));
			Assert.False(Decal.LineSegmentIntersection(a, b, new Vector3(5, 0, 0), new Vector3(15, 0, 0)));
			Assert.True(Decal.LineSegmentIntersection(a, b, b, new Vector3(10, 0, 5)));
		}
	}
}
