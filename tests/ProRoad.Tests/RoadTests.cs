/*
 * Checks ProRoad: what Awake builds, inserting and finding markers, the start, end and straight
 * flags, closing, the biarc chain and its length, the midline, ground heights and the quad base
 * mesh. UpdateBiarchChain rebuilds the chain, returning true after a marker change and false when
 * nothing changed since the last call.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace JALVIVIK.ProRoad.Tests {
	public class RoadTests : Scene {
		[Fact]
		public void Awake_makes_markers_meshes_and_a_segment_once() {
			ProRoad road = Road();
			Assert.NotNull(road.transform.Find("Meshes"));
			Assert.Same(road.transform.Find("Markers"), road.markers);
			Assert.Equal(2, road.markers.childCount);
			// The default markers stand 20 apart on the x axis.
			Assert.True(road.markers.GetChild(0).position == new Vector3(-20, 0, 0));
			Assert.True(road.markers.GetChild(1).position == Vector3.zero);
			Assert.NotNull(road.markers.GetChild(0).GetComponent<Marker>());
			Assert.NotNull(road.markers.GetChild(1).GetComponent<Marker>());
			Assert.Single(road.segments.segments);

			// Calling Awake again must add no second Meshes or Markers child, no markers and no
			// segment.
			road.Awake();
			Assert.Equal(2, road.transform.childCount);
			Assert.Equal(2, road.markers.childCount);
			Assert.Single(road.segments.segments);
		}

		[Fact]
		public void AddMarker_inserts_and_turns_toward_the_next_and_ends_wrap_only_when_closed() {
			ProRoad road = Road();
			road.selectedMarker = 0;
			Vector3 position = new Vector3(-10, 0, 5);
			road.AddMarker(position, 1);
			Transform added = road.markers.GetChild(1);
			Assert.True(added.position == position);
			Vector3 toNext = (road.markers.GetChild(2).position - position).normalized;
			// The inserted marker's right axis points toward the next marker, and selectedMarker
			// goes to -1.
			Assert.True((added.right - toNext).magnitude < 1e-4f);
			Assert.Equal(-1, road.selectedMarker);

			// On an open road the last marker has no next and the first has no previous. Closing
			// wraps both.
			Assert.Null(road.GetNextMarker(2));
			Assert.Null(road.GetPrevMarker(0));
			road.closed = true;
			Assert.Same(road.GetMarker(0), road.GetNextMarker(2));
			Assert.Same(road.GetMarker(2), road.GetPrevMarker(0));

			Marker marker = road.GetMarker(1);
			// Setting start clears end, and the marker then reports straight.
			marker.end = true;
			marker.start = true;
			Assert.False(marker.end);
			Assert.True(marker.straight);
		}

		[Fact]
		public void Only_a_marker_with_a_next_that_is_not_straight_converts() {
			ProRoad road = Road();
			// With no marker selected the answer is false. Marking marker 1 as an end stops the
			// conversion, and marker 1, the last of an open road, has no next.
			Assert.False(road.CanConvertToStraight());
			road.selectedMarker = 0;
			Assert.True(road.CanConvertToStraight());
			road.GetMarker(1).end = true;
			Assert.False(road.CanConvertToStraight());
			road.selectedMarker = 1;
			Assert.False(road.CanConvertToStraight());
		}

		[Fact]
		public void Closing_clears_the_start_end_pair_and_adds_the_closing_arcs_once() {
			ProRoad road = QuarterCircle();
			road.UpdateBiarchChain();
			road.GetMarker(1).start = true;
			road.GetMarker(0).end = true;
			road.closed = true;
			// Closing clears start on the last marker and end on the first.
			Assert.False(road.GetMarker(1).start);
			Assert.False(road.GetMarker(0).end);
			// Closing adds the arcs back to marker 0, so the chain holds 2 entries. Setting closed
			// again changes nothing.
			Assert.True(road.UpdateBiarchChain());
			Assert.Equal(2, road.biarcChain.Count);
			road.closed = true;
			Assert.False(road.UpdateBiarchChain());
		}

		[Fact]
		public void Quarter_circle_gives_its_length_and_a_midline_on_the_circle() {
			ProRoad road = QuarterCircle();
			Assert.True(road.UpdateBiarchChain());
			// The arc runs from the origin heading +x to (10,0,10) heading +z around the centre
			// (0,0,10), with radius 10. Its length is 10·π/2 = 5π ≈ 15.71.
			Assert.Equal(5 * Mathf.PI, road.length, 0.01f);
			List<Vector3> midline = new List<Vector3>();
			road.GetMidline(ref midline);
			Assert.NotEmpty(midline);
			foreach (Vector3 p in midline) {
				Assert.Equal(10, FlatDistance(p, new Vector3(0, 0, 10)), 0.01f);
			}
			Vector3 last = midline[midline.Count - 1];
			Assert.Equal(10, last.x, 0.01f);
			Assert.Equal(10, last.z, 0.01f);

			// The second call sees no change and returns false. Moving a marker makes it rebuild.
			Assert.False(road.UpdateBiarchChain());
			road.GetMarker(1).transform.position = new Vector3(10, 0, 20);
			Assert.True(road.UpdateBiarchChain());

			ProRoad straight = Road();
			straight.UpdateBiarchChain();
			Assert.Equal(20, straight.length, 0.01f);
		}

		[Fact]
		public void Preview_line_of_the_gizmo_pass_is_kept_until_the_chain_changes() {
			ProRoad road = QuarterCircle();
			// The gizmo pass builds the line first. CreateMidline then adds nothing until a marker
			// moves and the chain changes.
			road.gameObject.SendMessage("OnDrawGizmosSelected");
			List<Vector3> line = new List<Vector3>();
			road.CreateMidline(ref line);
			Assert.Empty(line);
			road.GetMarker(1).transform.position = new Vector3(10, 0, 20);
			road.CreateMidline(ref line);
			Assert.NotEmpty(line);
		}

		[Fact]
		public void Markers_midline_and_mesh_take_the_ground_height_and_keep_theirs_without_terrain() {
			ProRoad road = QuarterCircle();
			road.GetMarker(1).transform.position = new Vector3(10, 3, 10);
			road.UpdateMarkers();
			// Without terrain the marker keeps its own y of 3.
			Assert.Equal(3, road.GetMarker(1).transform.position.y);

			FlatTerrain();
			road.UpdateMarkers();
			// On flat terrain, markers, midline and mesh vertices all take the ground height of 1.
			Assert.Equal(1, road.GetMarker(0).transform.position.y, 0.001f);
			Assert.Equal(1, road.GetMarker(1).transform.position.y, 0.001f);
			List<Vector3> midline = new List<Vector3>();
			road.GetMidline(ref midline);
			Assert.All(midline, p => Assert.Equal(1, p.y, 0.001f));
			BaseMesh(road, 4, out List<Vector3> vertices, out List<int> quads, out List<float> positions);
			Assert.All(vertices, v => Assert.Equal(1, v.y, 0.001f));
		}

		[Fact]
		public void Base_mesh_has_pairs_across_the_road_joined_by_quads_along_it() {
			ProRoad road = QuarterCircle();
			BaseMesh(road, 4, out List<Vector3> vertices, out List<int> quads, out List<float> positions);
			Vector3 centre = new Vector3(0, 0, 10);
			for (int i = 0; i < vertices.Count; i += 2) {
				// The width is 4 around radius 10, so even vertices lie on the outer edge at 12
				// and odd ones on the inner edge at 8.
				Assert.Equal(12, FlatDistance(vertices[i], centre), 0.01f);
				Assert.Equal(8, FlatDistance(vertices[i + 1], centre), 0.01f);
			}
			Assert.Equal(vertices.Count / 2, positions.Count);
			Assert.Equal(4 * (positions.Count - 1), quads.Count);
			for (int i = 0; i < quads.Count; i += 4) {
				// Quad k starts at pair k's first vertex, index 2k = i / 2. It joins pair k to
				// pair k + 1 as (0, 1, 3, 2) from that vertex.
				int pair = i / 2;
				Assert.Equal(new[] { pair, pair + 1, pair + 3, pair + 2 }, quads.GetRange(i, 4));
			}
			Assert.Equal(0, positions[0]);
			for (int i = 1; i < positions.Count; i++) {
				Assert.True(positions[i] >= positions[i - 1]);
			}
			// positions holds one distance per pair, running from 0 to the road length without
			// going down.
			Assert.Equal(road.length, positions[positions.Count - 1], 0.01f);

			road.closed = true;
			BaseMesh(road, 4, out vertices, out quads, out positions);
			// On a closed road the last pair repeats the first pair.
			Assert.Equal(vertices[0], vertices[vertices.Count - 2]);
			Assert.Equal(vertices[1], vertices[vertices.Count - 1]);
			Assert.Equal(road.length, positions[positions.Count - 1], 0.01f);
		}

		[Fact]
		public void Base_mesh_pairs_keep_their_side_where_a_straight_piece_meets_a_right_turn() {
			ProRoad road = Road();
			Place(road, 0, Vector3.zero, 0);
			// Marker 1 at yaw 90 heads −z. The chain becomes a straight piece with m_radius 0,
			// then an arc of radius 5 with m_left set.
			Place(road, 1, new Vector3(15, 0, -5), 90);
			road.UpdateBiarchChain();
			BaseMesh(road, 4, out List<Vector3> vertices, out List<int> quads, out List<float> positions);
			Assert.Equal(0, road.biarcChain[0][0].m_radius);
			Assert.Equal(5, road.biarcChain[0][1].m_radius, 0.01f);
			Assert.True(road.biarcChain[0][1].m_left);
			for (int i = 0; i + 3 < vertices.Count; i += 2) {
				Vector3 across = vertices[i + 1] - vertices[i];
				Vector3 along = vertices[i + 2] + vertices[i + 3] - vertices[i] - vertices[i + 1];
				// A positive cross of along and across keeps the inner-to-outer direction on one
				// side of travel. A pair that flipped at the join would give a negative value.
				Assert.True(along.x * across.z - along.z * across.x > 0, "pair " + i / 2 + " swapped sides");
			}
		}
	}
}
