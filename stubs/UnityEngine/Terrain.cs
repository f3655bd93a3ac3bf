// Stand-in for the Unity engine's Terrain and TerrainData, which can't run here: only the members this
// project calls. A terrain counts as active from its Awake until it is destroyed.
using System.Collections.Generic;

namespace UnityEngine {
	public class Terrain : Behaviour {
		static List<Terrain> s_terrains = new List<Terrain>();

		public TerrainData terrainData;

		public static Terrain activeTerrain { get { return s_terrains.Count > 0 ? s_terrains[0] : null; } }
		public static Terrain[] activeTerrains { get { return s_terrains.ToArray(); } }

		void Awake() {
			s_terrains.Add(this);
		}

		void OnDestroy() {
			s_terrains.Remove(this);
		}

		/// <summary>
		/// The height at the world position's x and z over the terrain's own y, interpolated between
		/// the four surrounding samples; clamped to the terrain's edges.
		/// </summary>
		public float SampleHeight(Vector3 worldPosition) {
			int last = terrainData.heightmapResolution - 1;
			Vector3 scale = terrainData.heightmapScale;
			float gx = Mathf.Clamp((worldPosition.x - transform.position.x) / scale.x, 0, last);
			float gz = Mathf.Clamp((worldPosition.z - transform.position.z) / scale.z, 0, last);
			int x0 = System.Math.Min((int)gx, last - 1), z0 = System.Math.Min((int)gz, last - 1);
			float fx = gx - x0, fz = gz - z0;
			float[,] h = terrainData.m_heights;
			float near = h[z0, x0] + (h[z0, x0 + 1] - h[z0, x0]) * fx;
			float far = h[z0 + 1, x0] + (h[z0 + 1, x0 + 1] - h[z0 + 1, x0]) * fx;
			return (near + (far - near) * fz) * scale.y;
		}
	}

	public class TerrainData : Object {
		internal float[,] m_heights = new float[2, 2];
		int m_resolution = 2;

		public Vector3 size = Vector3.one;

		/// <summary>
		/// Samples along each side; setting it clears the heights.
		/// </summary>
		public int heightmapResolution {
			get { return m_resolution; }
			set { m_resolution = value; m_heights = new float[value, value]; }
		}

		/// <summary>
		/// The world size of one heightmap cell, and the height that a sample of 1 stands for.
		/// </summary>
		public Vector3 heightmapScale {
			get { return new Vector3(size.x / (m_resolution - 1), size.y, size.z / (m_resolution - 1)); }
		}

		/// <summary>
		/// heights[z, x], from 0 to 1 of size.y, written from the sample at xBase, yBase on.
		/// </summary>
		public void SetHeights(int xBase, int yBase, float[,] heights) {
			for (int z = 0; z < heights.GetLength(0); z++) {
				for (int x = 0; x < heights.GetLength(1); x++) {
					m_heights[yBase + z, xBase + x] = heights[z, x];
				}
			}
		}
	}
}
