using UnityEngine;
using JALVIVIK.SurfaceMap;
namespace JALVIVIK.ProRoad {
	/// <summary>
	/// Unity adds a ProRoad when a plugin is added, and refuses to remove it while plugins remain.
	/// </summary>
	[RequireComponent(typeof(ProRoad))]
	public abstract class ProRoadPlugin : MonoBehaviour {
		/// <summary>
		/// Generates the plugin's output based on the specified road.
		/// </summary>
		/// <param name='road'>
		/// The ProRoad component which will generate its road, then pass that road here for generating plugin output.
		/// </param>
		public abstract void Generate(ProRoad road);
		
		/// <summary>
		/// Clears the plugin's output based on the specified road.
		/// </summary>
		public abstract void Clear(ProRoad road);
	}
}
