/*
 * Checks Segments, which splits a road into tiles and gives each tile a segment type from a list
 * of controls. GetString writes one letter per tile, 'A' for type 0. A run of tiles of one type
 * becomes one mesh. Also checks how closing and a width change move tiles and controls.
 * GetFlatnessMap gives one entry per run, and transitions take their values from their neighbours.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace JALVIVIK.ProRoad.Tests {
	public class SegmentTests : Scene {
		[Fact]
		public void Tiles_take_types_from_controls_and_runs_make_meshes() {
			ProRoad road = Straight120();
			Segments segments = road.segments;
			// 120 of length at width 12 gives 10 tiles, all type 0.
			Assert.Equal("AAAAAAAAAA", segments.GetString());
			segments.AddSegment();
			// A control at tile 3 sets type 1 from there to the next control or the end.
			segments.SetSegmentType(3, 1);
			Assert.Equal("AAABBBBBBB", segments.GetString());
			Assert.Equal(1, segments.GetSegmentType(3));
			Assert.Equal(2, segments.GetMeshCount());
			// The runs are 3 and 7 tiles long, and run 1 has type 1.
			Assert.Equal(3, segments.GetLength(0));
			Assert.Equal(7, segments.GetLength(1));
			Assert.Equal(1, segments.GetType(1));

			// Setting type -1 removes the control.
			segments.SetSegmentType(3, -1);
			Assert.Empty(segments.controls);
			Assert.Equal("AAAAAAAAAA", segments.GetString());

			road.closed = true;
			Assert.Equal(2, segments.GetMeshCount());
			Assert.Equal(5, segments.GetLength(0));
			Assert.Equal(5, segments.GetLength(1));

			Material material = new Material();
			road.SetBaseMaterial(material);
			Assert.Same(material, segments.segments[0].material);
		}

		[Fact]
		public void A_closed_road_starts_from_the_last_control_unless_one_stands_at_zero() {
			ProRoad road = Straight120();
			Segments segments = road.segments;
			segments.AddSegment();
			road.closed = true;
			segments.SetSegmentType(5, 1);
			// On a closed road the start takes the last control's type, so a lone control at 5
			// makes every tile B. A control at 0 then gives A up to tile 4.
			Assert.Equal("BBBBBBBBBB", segments.GetString());
			segments.SetSegmentType(0, 0);
			Assert.Equal("AAAAABBBBB", segments.GetString());

			// Tile 0 is the next of the last tile, so a chain A->B->C->D gives C after A, B.
			segments.segments = new List<Segment> { new Segment(0, 1), new Segment(1, 2),
				new Segment(2, 3), new Segment(3, 3) };
			segments.controls.Clear();
			// Tile 8 becomes A and each next tile follows its segment's successor. D's successor
			// is itself, so tiles 1 to 7 stay D.
			segments.SetSegmentType(8, 0);
			Assert.Equal("CDDDDDDDAB", segments.GetString());
		}

		[Fact]
		public void Controls_snap_to_the_new_tiles_and_a_duplicate_is_dropped() {
			ProRoad road = Straight120();
			Segments segments = road.segments;
			segments.AddSegment();
			segments.AddSegment();
			segments.SetSegmentType(3, 1);
			segments.SetSegmentType(4, 2);
			// Width 24 halves the tiles to 5. The controls at 0.3 and 0.4 of the length both land
			// on 0.4, and only one stays, the type 1 control.
			road.width = 24;
			Assert.Equal(5, segments.GetTileCount());
			Assert.Single(segments.controls);
			Assert.Equal(0.4f, segments.controls[0].position);
			Assert.Equal("AABBB", segments.GetString());
		}

		[Fact]
		public void Without_a_length_there_are_no_tiles() {
			Segments segments = Road().segments;
			// A road with no length has no tiles, so the string is empty and the type lookup gives
			// -1.
			Assert.Equal("", segments.GetString());
			Assert.Equal(0, segments.GetMeshCount());
			Assert.Equal(-1, segments.GetSegmentType(0));
		}

		/// <summary>
		/// Segment 1 is a transition, segment 2 a single surface of flatness 0.2 and shoulder 0.3.
		/// </summary>
		static ProRoad FlatnessRoad() {
			ProRoad road = Straight120();
			road.segments.AddSegment();
			road.segments.AddSegment();
			road.segments.segments[1].surfaceMode = Segment.SurfaceMode.TRANSITION;
			road.segments.segments[2].flatness = 0.2f;
			road.segments.segments[2].shoulderFlatness = 0.3f;
			return road;
		}

		[Fact]
		public void Flatness_map_has_an_entry_a_mesh_and_transitions_take_their_neighbours_values() {
			ProRoad road = FlatnessRoad();
			road.segments.SetSegmentType(3, 1);
			road.segments.SetSegmentType(5, 2);
			SegmentFlatness[] map = road.GetFlatnessMap();
			Assert.Equal(3, map.Length);
			// Tiles are 12 long, so controls at tiles 3 and 5 start runs at 36 and 60.
			Assert.Equal(new[] { 0f, 36, 60 }, System.Array.ConvertAll(map, e => e.start));
			Assert.Equal(new[] { 36f, 60, 120 }, System.Array.ConvertAll(map, e => e.end));
			Assert.Equal(Segment.SurfaceMode.TRANSITION, map[1].mode);
			// The transition takes its start values from segment 0 (1 here) and its end values
			// from segment 2.
			Assert.Equal(1, map[1].startFlatness);
			Assert.Equal(1, map[1].startShoulderFlatness);
			Assert.Equal(0.2f, map[1].endFlatness);
			Assert.Equal(0.3f, map[1].endShoulderFlatness);
		}

		[Fact]
		public void On_a_closed_road_transitions_take_their_values_across_the_seam() {
			ProRoad road = FlatnessRoad();
			road.closed = true;
			road.segments.SetSegmentType(0, 1);
			road.segments.SetSegmentType(2, 2);
			road.segments.SetSegmentType(8, 0);
			// The run at tiles 0–1 is a transition. Its start comes across the seam from A at
			// tiles 8–9, and its end comes from C.
			Assert.Equal("BBCCCCCCAA", road.segments.GetString());
			SegmentFlatness[] map = road.GetFlatnessMap();
			Assert.Equal(1, map[0].startFlatness);
			Assert.Equal(0.2f, map[0].endFlatness);

			road.segments.SetSegmentType(0, 0);
			road.segments.SetSegmentType(8, 1);
			// Now the transition run is at tiles 8–9. It starts from C at 0.2 and ends with A's 1,
			// read across the seam from tiles 0–1.
			Assert.Equal("AACCCCCCBB", road.segments.GetString());
			map = road.GetFlatnessMap();
			Assert.Equal(0.2f, map[2].startFlatness);
			Assert.Equal(1, map[2].endFlatness);
		}
	}
}
