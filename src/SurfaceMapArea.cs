using UnityEngine;

namespace JALVIVIK.SurfaceMap {
	/// <summary>
	/// The area that DecalFromSurfaceMapArea requires beside it. Nothing here calls a member of it.
	/// </summary>
	public class SurfaceMapArea : MonoBehaviour {
	}
}
