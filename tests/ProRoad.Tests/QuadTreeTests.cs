/*
 * Checks QuadTreeNode, which is filled by AddQuad and then InitNode. It answers whether a point
 * lies on any quad (Check) and which quad holds it (GetQuad, giving the quad's number and
 * corners). A crowded root is checked to split while a lone quad stays in a leaf. The empty
 * behaviour of FastBounds and FastBoundsDouble is checked too. Point.SetProps rules decide which
 * road claims a point by type and order.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace JALVIVIK.ProRoad.Tests {
	public class QuadTreeTests : Scene {
		static QuadTreeNode Tree(List<Vector3> vertices, List<int> quads) {
			QuadTreeNode root = new QuadTreeNode();
			// Quads come as index quadruples. The number i / 4 is what GetQuad reports as index,
			// and InitNode runs only after every quad is added.
			for (int i = 0; i < quads.Count; i += 4) {
				root.AddQuad(vertices[quads[i]], vertices[quads[i + 1]], vertices[quads[i + 2]],
					vertices[quads[i + 3]], i / 4, updateBounds: true);
			}
			root.InitNode();
			return root;
		}

		[Fact]
		public void Quad_tree_of_the_base_mesh_finds_the_road_and_the_quad_under_a_point() {
			ProRoad road = QuarterCircle();
			BaseMesh(road, 4, out List<Vector3> vertices, out List<int> quads, out List<float> positions);
			QuadTreeNode root = Tree(vertices, quads);
			List<Vector3> midline = new List<Vector3>();
			road.GetMidline(ref midline);
			Assert.All(midline, p => Assert.True(root.Check(p)));
			// (0,0,10) is the centre of the quarter circle, 10 from the 4 wide road, so Check
			// rejects it.
			Assert.False(root.Check(new Vector3(0, 0, 10)));

			Vector3 point = midline[midline.Count / 2];
			Vector3 a = Vector3.zero, b = Vector3.zero, c = Vector3.zero, d = Vector3.zero;
			int index = -1;
			Assert.True(root.GetQuad(point, ref a, ref b, ref c, ref d, ref index));
			// The index picks that quad's four vertex indices, so its corners can be checked
			// against the point and against a and c.
			List<Vector3> quad = quads.GetRange(index * 4, 4).ConvertAll(i => vertices[i]);
			Assert.True(Decal.IsPointInTriangle(point, quad[0], quad[1], quad[2])
				|| Decal.IsPointInTriangle(point, quad[0], quad[2], quad[3]));
			Assert.True(a == quad[0] && c == quad[2]);
			root.Visualise(true);

			// Children get a quad by its own triangles (a,b,c) and (a,c,d), so all of it is found.
			List<Vector3> corners = new List<Vector3> { new Vector3(0, 0, 0), new Vector3(0.5f, 0, 0),
				new Vector3(0.5f, 0, 0.5f), new Vector3(0, 0, 0.5f), new Vector3(2.9f, 0, 4.1f),
				new Vector3(3.9f, 0, 3.1f), new Vector3(4.9f, 0, 4.1f), new Vector3(3.9f, 0, 5.1f),
				new Vector3(7.5f, 0, 7.5f), new Vector3(8, 0, 7.5f), new Vector3(8, 0, 8), new Vector3(7.5f, 0, 8) };
			// The second quad is a diamond whose (a,c,d) half lies above z = 4.1 and whose (a,b,c)
			// half lies below. (3.8, 4.2) falls in the first half and (4.2, 3.8) in the second,
			// and both map to quad 1.
			QuadTreeNode three = Tree(corners, new List<int> { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11 });
			Assert.True(three.Check(new Vector3(3.8f, 0, 4.2f)));
			Assert.True(three.GetQuad(new Vector3(4.2f, 0, 3.8f), ref a, ref b, ref c, ref d, ref index));
			Assert.Equal(1, index);
		}

		[Fact]
		public void A_crowded_node_splits_and_one_quad_over_everything_stays_in_a_leaf() {
			List<Vector3> vertices = new List<Vector3>();
			List<int> quads = new List<int>();
			for (int i = 0; i < 30; i++) {
				// This lays 30 unit squares on a 6 by 5 grid with a spacing of 10. Square 22 sits
				// at x = (22 % 6)·10 = 40, z = (22 / 6)·10 = 30.
				float x = (i % 6) * 10, z = (i / 6) * 10;
				vertices.AddRange(new[] { new Vector3(x, 0, z), new Vector3(x, 0, z + 1),
					new Vector3(x + 1, 0, z + 1), new Vector3(x + 1, 0, z) });
				quads.AddRange(new[] { i * 4, i * 4 + 1, i * 4 + 2, i * 4 + 3 });
			}
			QuadTreeNode root = Tree(vertices, quads);
			// With 30 quads the root keeps none itself and has children.
			Assert.Equal(0, root.quads);
			Assert.NotNull(root.NW);
			Vector3 a = Vector3.zero, b = Vector3.zero, c = Vector3.zero, d = Vector3.zero;
			int index = -1;
			Assert.True(root.GetQuad(new Vector3(40.5f, 0, 30.5f), ref a, ref b, ref c, ref d, ref index));
			Assert.Equal(22, index);
			// (45, 35) falls in the gap between squares.
			Assert.False(root.Check(new Vector3(45, 0, 35)));

			List<Vector3> square = new List<Vector3> { Vector3.zero, new Vector3(0, 0, 8),
				new Vector3(8, 0, 8), new Vector3(8, 0, 0) };
			// A single 8 by 8 quad stays in the root, which gets no children.
			QuadTreeNode leaf = Tree(square, new List<int> { 0, 1, 2, 3 });
			Assert.Equal(1, leaf.quads);
			Assert.Null(leaf.NW);
			Assert.True(leaf.Check(new Vector3(4, 0, 4)));
		}

		[Fact]
		public void Bounds_hold_nothing_until_a_point_is_added() {
			FastBounds bounds = new FastBounds();
			// Empty bounds contain nothing, not even the origin, and intersect nothing.
			Assert.False(bounds.Contains(0, 0));
			Assert.False(bounds.Intersects(new FastBounds(0, 0)));
			bounds.Encapsulate(1, 1);
			Assert.True(bounds.Contains(1, 1));
			FastBoundsDouble doubles = new FastBoundsDouble();
			Assert.False(doubles.Contains(0, 0));
			doubles.center = new Vector2Double(2, 2);
			doubles.center = new Vector2Double(5, 5);
			Assert.True(doubles.Contains(2, 2));
			Assert.False(doubles.Contains(5, 5));
		}

		[Fact]
		public void A_higher_type_wins_a_point_and_at_equal_type_the_higher_order() {
			ProRoad low = Road(), high = Road();
			high.order = 2;
			Point point = new Point(Vector3.zero);
			// The Indentation claim from the higher-order road does not displace the Shoulder
			// claim. A Shoulder claim from it does, since equal types fall to order. A Road claim
			// then wins back for the low road despite its lower order.
			point.SetProps(low, Point.Type.Shoulder, true, 1, 0.5f, 0);
			point.SetProps(high, Point.Type.Indentation, false, 2, 0.9f, 0);
			Assert.Same(low, point.road);
			point.SetProps(high, Point.Type.Shoulder, false, 2, 0.1f, 0);
			Assert.Same(high, point.road);
			Assert.Equal(2, point.roadPosition);
			point.SetProps(low, Point.Type.Road, true, 3, 0.1f, 0);
			Assert.Same(low, point.road);
			Assert.Equal(Point.Type.Road, point.type);
			// The first value given to SetFlatnessValues is read back as flatness.
			point.SetFlatnessValues(0.5f, 2, 0.1f);
			Assert.Equal(0.5f, point.flatness);

			// A point built with type Road still takes its first road.
			Point typed = new Point(Vector3.zero, Vector2.zero, Point.Type.Road);
			typed.SetProps(low, Point.Type.Road, true, 1, 0.5f, 0);
			Assert.Same(low, typed.road);
		}

		[Fact]
		public void A_claimed_road_side_gives_way_only_to_a_lower_order() {
			ProRoad middle = Road(), higher = Road(), lower = Road();
			middle.order = 2;
			higher.order = 3;
			Point point = new Point(Vector3.zero);
			// Once middle (order 2) claims the point as RoadSide, a Road claim from order 3 is
			// refused. A claim from a road left at its default order is taken.
			point.SetProps(middle, Point.Type.RoadSide, true, 1, 0.5f, 0);
			point.SetProps(higher, Point.Type.Road, true, 2, 0.5f, 0);
			Assert.Same(middle, point.road);
			point.SetProps(lower, Point.Type.Road, true, 3, 0.5f, 0);
			Assert.Same(lower, point.road);
		}
	}
}
