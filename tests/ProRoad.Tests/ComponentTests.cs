/*
 * Checks that adding a component to a bare game object builds the child transforms and companion
 * components it depends on. No other scene set-up is needed.
 */
using JALVIVIK.SurfaceMap;
using UnityEngine;
using Xunit;

namespace JALVIVIK.ProRoad.Tests {
	public class ComponentTests : Scene {
		[Fact]
		public void Bump_area_sets_out_three_markers_around_its_centre() {
			ProRoadBumpArea bump = new GameObject("Bump").AddComponent<ProRoadBumpArea>();
			Assert.Same(bump.transform.Find("Markers"), bump.markers);
			Assert.Equal(3, bump.markers.childCount);
			for (int i = 0; i < 3; i++) {
				Vector3 p = bump.markers.GetChild(i).position;
				Vector3 q = bump.markers.GetChild((i + 1) % 3).position;
				// The markers lie on a circle of radius 10 around the origin. An equilateral
				// triangle inscribed in radius r has side r√3, so neighbouring markers are 10√3 ≈
				// 17.32 apart.
				Assert.Equal(10, p.magnitude, 0.001f);
				Assert.Equal(10 * Mathf.Sqrt(3), (p - q).magnitude, 0.001f);
			}
		}

		/// <summary>
		/// This plugin does nothing; adding any plugin should bring a road with its markers.
		/// </summary>
		class Plugin : ProRoadPlugin {
			public override void Generate(ProRoad road) {
			}
			public override void Clear(ProRoad road) {
			}
		}

		[Fact]
		public void Components_without_behaviour_come_with_what_they_require() {
			GameObject decal = new GameObject("Decal");
			decal.AddComponent<DecalFromSurfaceMapArea>();
			Assert.NotNull(decal.GetComponent<SurfaceMapArea>());
			Assert.NotNull(decal.GetComponent<MeshFilter>());
			Assert.NotNull(decal.GetComponent<MeshRenderer>());

			GameObject road = new GameObject("Road");
			road.AddComponent<Plugin>();
			Assert.NotNull(road.GetComponent<ProRoad>().markers);
		}
	}
}
