using UnityEngine;

namespace JALVIVIK.ObjectPlanter {
	public static class TerrainTools {
		/// <summary>
		/// The point with y set to the ground of the active terrain under its x and z. Where no
		/// terrain lies under it, the point comes back unchanged.
		/// </summary>
		public static Vector3 GetGroundPosition(Vector3 position) {
			foreach (Terrain terrain in Terrain.activeTerrains) {
				Vector3 origin = terrain.transform.position;
				Vector3 size = terrain.terrainData.size;
				if (position.x >= origin.x && position.x <= origin.x + size.x
					&& position.z >= origin.z && position.z <= origin.z + size.z) {
					position.y = origin.y + terrain.SampleHeight(position);
					return position;
				}
			}
			return position;
		}
	}
}
