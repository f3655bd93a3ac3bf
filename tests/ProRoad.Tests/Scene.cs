using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// The terrains live in the engine stand-in's static list, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace JALVIVIK.ProRoad.Tests {
	/// <summary>
	/// Builds the test scenes as the engine would, and removes every terrain after each test.
	/// </summary>
	public class Scene : IDisposable {
		public static ProRoad Road() {
			return new GameObject("Road").AddComponent<ProRoad>();
		}

		public static void Place(ProRoad road, int index, Vector3 position, float yaw) {
			Transform marker = road.GetMarker(index).transform;
			marker.position = position;
			marker.rotation = Quaternion.Euler(0, yaw, 0);
		}

		/// <summary>
		/// Marker 0 at the origin heading +x, marker 1 at (10, 0, 10) heading +z.
		/// </summary>
		public static ProRoad QuarterCircle() {
			ProRoad road = Road();
			Place(road, 0, Vector3.zero, 0);
			Place(road, 1, new Vector3(10, 0, 10), 270);
			return road;
		}

		/// <summary>
		/// Markers 120 apart on a straight line, so with the width of 12 there are 10 tiles.
		/// </summary>
		public static ProRoad Straight120() {
			ProRoad road = Road();
			Place(road, 0, new Vector3(-120, 0, 0), 0);
			road.UpdateBiarchChain();
			return road;
		}

		/// <summary>
		/// 32 by 32 at the origin, the ground at y = 1.
		/// </summary>
		public static Terrain FlatTerrain() {
			Terrain terrain = new GameObject("Terrain").AddComponent<Terrain>();
			terrain.terrainData = new TerrainData { heightmapResolution = 33, size = new Vector3(32, 10, 32) };
			float[,] heights = new float[33, 33];
			for (int z = 0; z < 33; z++) {
				for (int x = 0; x < 33; x++) {
					heights[z, x] = 0.1f;
				}
			}
			terrain.terrainData.SetHeights(0, 0, heights);
			return terrain;
		}

		public static void BaseMesh(ProRoad road, float width, out List<Vector3> vertices, out List<int> quads,
			out List<float> positions) {
			vertices = new List<Vector3>();
			quads = new List<int>();
			positions = new List<float>();
			road.CreateBaseMeshQuad(ref vertices, ref quads, ref positions, width);
		}

		public static float FlatDistance(Vector3 a, Vector3 b) {
			return new Vector3(a.x - b.x, 0, a.z - b.z).magnitude;
		}

		/// <summary>
		/// The x-z area of a list of index triples.
		/// </summary>
		public static float Area(List<Vector3> vertices, List<int> triangles) {
			float area = 0;
			for (int i = 0; i < triangles.Count; i += 3) {
				Vector3 a = vertices[triangles[i]], b = vertices[triangles[i + 1]], c = vertices[triangles[i + 2]];
				area += Mathf.Abs(Vector3.Cross(b - a, c - a).y) / 2;
			}
			return area;
		}

		public void Dispose() {
			DestroyTerrains();
		}

		public static void DestroyTerrains() {
			foreach (Terrain terrain in Terrain.activeTerrains) {
				UnityEngine.Object.DestroyImmediate(terrain.gameObject);
			}
		}
	}
}
