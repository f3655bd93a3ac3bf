/*
 * Holds decal mesh settings for an object that Unity requires to also carry a SurfaceMapArea,
 * MeshFilter and MeshRenderer.
 */
using UnityEngine;
using JALVIVIK.SurfaceMap;
namespace JALVIVIK.ProRoad {
	[RequireComponent(typeof(SurfaceMapArea))]
	[RequireComponent(typeof(MeshFilter))]	
	[RequireComponent(typeof(MeshRenderer))]
	public class DecalFromSurfaceMapArea : MonoBehaviour {
		public Decal.MeshResolution meshResolution;
		public float uv_tiling = 1;
	}
}
