/*
 * Main runs the road scripts in one pass, and each stage feeds the next. It builds the terrain's
 * heights, then moves two markers and adds a third, then reads the midline and the base mesh. The
 * base mesh's vertices, quads and positions are used twice: turned into triangles for the decal,
 * and fed quad by quad into the quad tree. Elevation is computed once and then sampled under each
 * elevation method.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace JALVIVIK.ProRoad.Example {
	/// <summary>
	/// Plays the engine's part through the stand-in in stubs/UnityEngine: makes a sloped terrain, a
	/// road, a decal and a bump area, and prints what the scripts compute for them.
	/// </summary>
	class Program {
		static void Main() {
			// 64 by 64 at the origin, rising 1 unit every 32 along x.
			Terrain terrain = new GameObject("Terrain").AddComponent<Terrain>();
			// The resolution is set before SetHeights because setting it clears the heights. With
			// 65 samples over 64 units each cell is 1 unit wide, and size.y of 20 is the height
			// that a sample of 1 stands for.
			terrain.terrainData = new TerrainData { heightmapResolution = 65, size = new Vector3(64, 20, 64) };
			float[,] heights = new float[65, 65];
			for (int z = 0; z < 65; z++) {
				for (int x = 0; x < 65; x++) {
					// The index order is [z, x], as SetHeights reads it. At x = 32 the sample is
					// 0.05, which times 20 gives height 1; at x = 64 it is 0.1, giving 2.
					heights[z, x] = x / 64f * 0.1f;
				}
			}
			terrain.terrainData.SetHeights(0, 0, heights);
			Console.WriteLine("terrain: 64 x 64, ground y = x / 32");

			ProRoad road = new GameObject("Road").AddComponent<ProRoad>();
			Transform first = road.GetMarker(0).transform, last = road.GetMarker(1).transform;
			first.position = new Vector3(8, 0, 8);
			first.rotation = Quaternion.identity;
			last.position = new Vector3(56, 0, 56);
			// Euler(0, 270, 0) turns +x into +z, so this marker's printed heading,
			// transform.right, is +z, while the first marker's is +x.
			last.rotation = Quaternion.Euler(0, 270, 0);
			road.AddMarker(new Vector3(40, 0, 16), 1);
			road.UpdateMarkers();
			for (int i = 0; i < road.markers.childCount; i++) {
				Console.WriteLine("marker {0}: {1} heading {2}", i, road.GetMarker(i).transform.position,
					road.GetMarker(i).transform.right);
			}

			List<Vector3> midline = new List<Vector3>();
			road.GetMidline(ref midline);
			Console.WriteLine("length {0:F2}, midline {1} points from {2} to {3}", road.length, midline.Count,
				midline[0], midline[midline.Count - 1]);

			List<Vector3> vertices = new List<Vector3>();
			List<int> quads = new List<int>();
			List<float> positions = new List<float>();
			road.CreateBaseMeshQuad(ref vertices, ref quads, ref positions, road.width);
			// Four indices make one quad, so the quad count is a quarter of the list's length.
			Console.WriteLine("base mesh: {0} vertices, {1} quads", vertices.Count, quads.Count / 4);

			Marker end = road.GetMarker(2);
			end.mode = Marker.Mode.Absolute;
			end.height = 6;
			List<ControlPoint> points = new List<ControlPoint>();
			road.GetControlPoints(ref points);
			road.CreateElevation(ref points);
			foreach (ControlPoint p in points) {
				Console.WriteLine("control point at {0,6:F2}: height {1:F2}", p.distance, p.position.y + p.heightOffset);
			}
			foreach (ProRoad.ElevationMethod method in Enum.GetValues(typeof(ProRoad.ElevationMethod))) {
				road.elevationMethod = method;
				Console.Write("{0,-6} heights:", method);
				for (int i = 0; i <= 4; i++) {
					// i from 0 to 4 gives five distances: the start, each quarter and the end, so
					// a length of 80 gives 0, 20, 40, 60 and 80.
					Console.Write(" {0:F2}", road.GetRoadHeight(ref points, ref points, road.length * i / 4, false));
				}
				Console.WriteLine();
			}

			road.segments.AddSegment();
			road.segments.segments[1].surfaceMode = Segment.SurfaceMode.TRANSITION;
			road.segments.SetSegmentType(3, 1);
			Console.WriteLine("segments: {0}, {1} meshes", road.segments.GetString(), road.segments.GetMeshCount());
			foreach (SegmentFlatness f in road.GetFlatnessMap()) {
				Console.WriteLine("flatness {0,-10} {1,6:F2} to {2,6:F2}: {3:F2} to {4:F2}", f.mode, f.start, f.end,
					f.startFlatness, f.endFlatness);
			}

			// Each quad a, b, d, c becomes triangles a, b, d and a, d, c; uv runs across and along.
			List<Vector3> decalVertices = new List<Vector3>(vertices);
			List<Vector2> uvs = new List<Vector2>();
			for (int i = 0; i < vertices.Count; i++) {
				// Vertices come in pairs, one pair per entry of positions. u alternates 0 and 1
				// within a pair, and v is the pair's position over the width: a width of 6 and a
				// position of 12 give v = 2.
				uvs.Add(new Vector2(i % 2, positions[i / 2] / road.width));
			}
			List<int> triangles = new List<int>();
			for (int i = 0; i < quads.Count; i += 4) {
				triangles.AddRange(new int[] { quads[i], quads[i + 1], quads[i + 2], quads[i], quads[i + 2], quads[i + 3] });
			}
			Decal decal = new GameObject("Decal").AddComponent<Decal>();
			// Because decalVertices is a copy, ConvertMesh can take it by ref while vertices stays
			// unchanged for the quad tree below.
			Decal.ConvertMesh(decal.transform, ref decalVertices, ref triangles, ref uvs, Decal.MeshResolution.ONE_QUARTER);
			float area = 0;
			for (int i = 0; i < triangles.Count; i += 3) {
				Vector3 a = decalVertices[triangles[i]], b = decalVertices[triangles[i + 1]], c = decalVertices[triangles[i + 2]];
				// The cross product's y is twice the triangle's area seen from above, and Abs
				// drops the winding. For (0,0,0), (2,0,0), (0,0,3) it is -6, which adds 3.
				area += Mathf.Abs(Vector3.Cross(b - a, c - a).y) / 2;
			}
			Console.WriteLine("decal: {0} triangles covering {1:F2} (road {2:F2} long, {3} wide)", triangles.Count / 3,
				area, road.length, road.width);

			QuadTreeNode tree = new QuadTreeNode();
			for (int i = 0; i < quads.Count; i += 4) {
				tree.AddQuad(vertices[quads[i]], vertices[quads[i + 1]], vertices[quads[i + 2]], vertices[quads[i + 3]],
					i / 4, true);
			}
			tree.InitNode();
			// offRoad lies at the terrain corner away from all three marker positions.
			Vector3 onRoad = midline[midline.Count / 2], offRoad = new Vector3(8, 0, 56);
			Console.WriteLine("quad tree: Check {0} is {1}, Check {2} is {3}", onRoad, tree.Check(onRoad), offRoad,
				tree.Check(offRoad));

			ProRoadBumpArea bump = new GameObject("Bump").AddComponent<ProRoadBumpArea>();
			for (int i = 0; i < bump.markers.childCount; i++) {
				Console.WriteLine("bump marker {0}: {1}", i, bump.markers.GetChild(i).position);
			}
		}
	}
}
