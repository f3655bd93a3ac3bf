/*
 * Checks road heights from GetRoadHeight after GetControlPoints and CreateElevation have built the
 * control points. Each elevation method must rise from ground to an absolute marker height, and
 * left tilt must raise only the left side. Relative markers keep the ground height and ease their
 * offsets. A closed road repeats its first point at the full length. The Bezier handles of each
 * point must stay within its span along the road.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace JALVIVIK.ProRoad.Tests {
	public class ElevationTests : Scene {
		static float Height(ProRoad road, List<ControlPoint> points, float position, bool isLeft = false) {
			// The same list is passed as both reference arguments.
			return road.GetRoadHeight(ref points, ref points, position, isLeft);
		}

		[Fact]
		public void Each_method_rises_from_the_ground_to_an_absolute_marker_with_left_tilt_on_the_left() {
			ProRoad road = QuarterCircle();
			Marker end = road.GetMarker(1);
			end.mode = Marker.Mode.Absolute;
			end.height = 5;
			road.GetMarker(0).leftTilt = 1;
			end.leftTilt = 1;
			List<ControlPoint> points = new List<ControlPoint>();
			road.GetControlPoints(ref points);
			road.CreateElevation(ref points);
			float length = road.length;
			foreach (ProRoad.ElevationMethod method in new[] { ProRoad.ElevationMethod.CURVE,
				ProRoad.ElevationMethod.BIARC, ProRoad.ElevationMethod.EASEIN }) {
				road.elevationMethod = method;
				// Marker 0 keeps the ground at 0 and marker 1 is absolute at 5. Every method gives
				// 0 at the start, 5 at the end and 2.5 halfway.
				Assert.Equal(0, Height(road, points, 0), 0.01f);
				Assert.Equal(5, Height(road, points, length), 0.01f);
				Assert.Equal(2.5f, Height(road, points, length / 2), 0.01f);
				// With a left tilt of 1 at both markers, the left side stands 1 higher halfway:
				// 3.5.
				Assert.Equal(3.5f, Height(road, points, length / 2, true), 0.01f);
			}

			// An elevationResolution of 3 adds three evenly spaced points between the two markers.
			// This splits the length into quarters.
			road.GetMarker(0).elevationResolution = 3;
			points.Clear();
			road.GetControlPoints(ref points);
			Assert.Equal(new[] { 0, length / 4, length / 2, length * 3 / 4, length },
				points.ConvertAll(p => p.distance).ToArray(), new FloatNear());
			Assert.Equal(2.5f, points[2].position.y, 0.01f);
			road.CreateElevation(ref points);
			for (int i = 0; i < points.Count - 1; i++) {
				// p1.x and p2.x hold the distances at the two ends of each span, and c1 must lie
				// between them.
				Assert.Equal(points[i].distance, points[i].p1.x, 0.01f);
				Assert.Equal(points[i + 1].distance, points[i].p2.x, 0.01f);
				Assert.InRange(points[i].c1.x, points[i].p1.x, points[i].p2.x);
			}
		}

		[Fact]
		public void Relative_markers_keep_the_ground_and_ease_the_offset() {
			FlatTerrain();
			ProRoad road = QuarterCircle();
			road.UpdateMarkers();
			road.GetMarker(0).heightOffset = 1;
			road.GetMarker(1).heightOffset = 3;
			List<ControlPoint> points = new List<ControlPoint>();
			road.GetControlPoints(ref points);
			// Relative markers on flat ground give one point per marker, at the ground height of
			// 1, each carrying its heightOffset.
			Assert.Equal(2, points.Count);
			Assert.Equal(1, points[0].position.y, 0.001f);
			Assert.Equal(1, points[0].heightOffset);
			Assert.Equal(3, points[1].heightOffset);
			road.elevationMethod = ProRoad.ElevationMethod.EASEIN;
			// The offsets are 1 and 3, yet the EASEIN height halfway is 3.
			Assert.Equal(3, Height(road, points, road.length / 2), 0.01f);
		}

		[Fact]
		public void A_closed_road_repeats_its_first_point_at_the_full_length() {
			ProRoad road = QuarterCircle();
			road.GetMarker(1).mode = Marker.Mode.Absolute;
			road.GetMarker(1).height = 5;
			road.closed = true;
			List<ControlPoint> points = new List<ControlPoint>();
			road.GetControlPoints(ref points);
			// Closing adds a third point that copies the first point's position at distance
			// road.length.
			Assert.Equal(3, points.Count);
			Assert.Equal(5, points[1].position.y, 0.01f);
			Assert.Equal(road.length, points[2].distance, 0.01f);
			Assert.Equal(points[0].position, points[2].position);
			road.CreateElevation(ref points);
			// At the closing ends, each handle keeps the height of its end point.
			Assert.Equal(points[0].p1.y, points[0].c1.y, 0.01f);
			Assert.Equal(points[1].p2.y, points[1].c2.y, 0.01f);

			road.GetMarker(0).elevationResolution = 3;
			points.Clear();
			road.GetControlPoints(ref points);
			road.CreateElevation(ref points);
			for (int i = 0; i < points.Count - 1; i++) {
				Assert.InRange(points[i].c1.x, points[i].p1.x, points[i].p2.x);
				Assert.InRange(points[i].c2.x, points[i].p1.x, points[i].p2.x);
			}
		}

		class FloatNear : IEqualityComparer<float> {
			public bool Equals(float a, float b) { return Mathf.Abs(a - b) < 0.01f; }
			/// <summary>
			/// Every value has hash 0, so equality rests only on the 0.01 tolerance in Equals.
			/// </summary>
			public int GetHashCode(float f) { return 0; }
		}
	}
}
