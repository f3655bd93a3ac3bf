namespace JALVIVIK.SurfaceMap {
	/// <summary>
	/// The surface on a segment's top and bottom. Nothing here calls a member of it.
	/// </summary>
	[System.Serializable]
	public class SurfaceType {
	}
}
