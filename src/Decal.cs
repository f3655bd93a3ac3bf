/*
 * Projects a triangle mesh onto the active terrains. ConvertMesh replaces the given vertex,
 * triangle and uv lists with a new mesh built from terrain heightmap sample points and cut to the
 * outline of the input triangles, with uvs carried over from the input. It groups the input
 * triangles into areas with x-z bounding boxes and lays a grid of sample points over their
 * combined bounds. It then triangulates each terrain's grid and keeps, drops or clips each grid
 * triangle against the input triangles, using the 2D helpers further down. The intersection, side
 * and containment tests all work in the x-z plane. Clipper_Subtract, AddTriangle and Area are
 * further polygon tools built on the same helpers.
 */
using UnityEngine;
using System.Collections.Generic;
using JALVIVIK.ObjectPlanter;

namespace JALVIVIK.ProRoad
{
    /// <summary>
    /// The component requires a MeshFilter and a MeshRenderer on the same object. The geometry work
    /// is done by static methods that take and return plain lists; the instance adds only a
    /// resolution setting and a scene icon.
    /// </summary>
    [RequireComponent(typeof(MeshFilter))]
    [RequireComponent(typeof(MeshRenderer))]
    public class Decal : MonoBehaviour
    {
        public static string version = "1.2.195";

        /// <summary>
        /// Sets how densely the heightmap is sampled. FULL, ONE_QUARTER and ONE_SIXTEENTH step 1, 2
        /// and 4 samples along each axis in ConvertMesh, giving all, a quarter or a sixteenth of
        /// the points.
        /// </summary>
        public enum MeshResolution
        {
            FULL, ONE_QUARTER, ONE_SIXTEENTH
        }
        /// <summary>
        /// Instance setting only; ConvertMesh is static and takes its resolution as a parameter.
        /// </summary>
        public MeshResolution meshResolution;

        /// <summary>
        /// Input positions are compared directly with terrain world positions in x-z, and the
        /// output vertices end up in tr's local space. triangles is read as consecutive index
        /// triples into vertices, and uvs must line up with vertices index for index. With no
        /// active terrain no grid points are made, and all three lists end up empty.
        /// </summary>
        public static void ConvertMesh(Transform tr, ref List<Vector3> vertices, ref List<int> triangles, ref List<Vector2> uvs, MeshResolution meshResolution = MeshResolution.FULL)
        {
            // An empty index list returns at once and leaves all three lists untouched, including
            // any vertices and uvs.
            if (triangles.Count == 0)
            {
                return;
            }

            //arrange regions
            int iterations = Mathf.ClosestPowerOfTwo((int)Mathf.Sqrt(triangles.Count));
            // iterations is the square root of the index count rounded to a power of two, and
            // indexCount is the number of indices per area, a whole number of triangles. For 300
            // indices (100 triangles): sqrt gives 17, ClosestPowerOfTwo gives 16, and (100 + 15) /
            // 16 * 3 = 21. That makes 15 areas, fourteen of 7 triangles and a last one of 2. For 3
            // indices the values are 1 and 3.
            int indexCount = ((triangles.Count / 3) + (iterations - 1)) / iterations * 3;

            List<Area> regions = new List<Area>();
            Area region = null;

            // The index list is walked in order, so each area holds consecutive triangles; a new
            // Area is started lazily on the index after one is closed.
            for (int index = 0; index < triangles.Count; index++)
            {
                if (region == null)
                {
                    region = new Area(vertices[triangles[index]]);
                }
                region.Add(triangles[index], vertices[triangles[index]]);

                // An area closes when it is full or at the last index. Because indexCount is a
                // multiple of 3, a triangle is never split across two areas.
                if ((region.indexes.Count == indexCount) || index == triangles.Count - 1)
                {
                    regions.Add(region);
                    region = null;
                }
            }

            // The union of all area boxes in x-z is the extent of the whole input mesh; only grid
            // samples inside it become points.
            FastBounds roadBounds = new FastBounds();
            for (int sourcePolyIndex = 0; sourcePolyIndex < regions.Count; sourcePolyIndex++)
            {
                roadBounds.Encapsulate(regions[sourcePolyIndex].bounds);
            }

            //find grid points within bounds of source polygon
            int pixelStep = 1;

            if (meshResolution == MeshResolution.ONE_QUARTER)
            {
                pixelStep = 2;
            }
            else if (meshResolution == MeshResolution.ONE_SIXTEENTH)
            {
                pixelStep = 4;
            }

            //bounds needs to be at least a terrain unit wider than the polygon
            if (Terrain.activeTerrain != null)
            {
                // The margin comes from Terrain.activeTerrain alone; without it the bounds are not
                // widened. It is one cell of the grid: pixelStep heightmap cells, heightmapScale.x
                // across and heightmapScale.z along each.
                float pixelWidth = Terrain.activeTerrain.terrainData.heightmapScale.x;
                float pixelLength = Terrain.activeTerrain.terrainData.heightmapScale.z;

                // top and bottom are the low and high z edges, as the row test below shows, so
                // these two calls grow the box one grid cell outward on every side.
                roadBounds.Encapsulate(roadBounds.left - pixelWidth * pixelStep, roadBounds.top - pixelLength * pixelStep);
                roadBounds.Encapsulate(roadBounds.right + pixelWidth * pixelStep, roadBounds.bottom + pixelLength * pixelStep);
            }

            // mesh collects the grid points of every terrain, later followed by clip points;
            // mesh_triangles holds indices into mesh.
            List<Point> mesh = new List<Point>();
            List<Triangle> mesh_triangles = new List<Triangle>();

            // Each active terrain adds its own block of grid points, and triangles only connect
            // points within the same block.
            foreach (Terrain terrain in Terrain.activeTerrains)
            {
                // Each terrain uses its own resolution and scale here, while the margin above came
                // only from Terrain.activeTerrain.
                int heightmapResolution = terrain.terrainData.heightmapResolution;
                float pixWidth = terrain.terrainData.heightmapScale.x;
                float pixLength = terrain.terrainData.heightmapScale.z;

                // Sample (xStep, zStep) lies at the terrain's world origin plus step times
                // heightmap scale. Its y is set to 0 below.
                float terrainStartX = terrain.transform.position.x;
                float terrainStartZ = terrain.transform.position.z;

                int columns = 0;
                int rows = 0;

                List<Point> temp = new List<Point>();
                // Rows and columns advance by pixelStep, so with a step of 4 and a resolution of
                // 513 the indices 0, 4, ..., 512 are visited, 129 per axis.
                for (int zStep = 0; zStep < heightmapResolution; zStep += pixelStep)
                {
                    float z = terrainStartZ + (zStep * pixLength);

                    //move on if outside area of interest
                    if (z < roadBounds.top || z > roadBounds.bottom)
                    {
                        continue;
                    }

                    for (int xStep = 0; xStep < heightmapResolution; xStep += pixelStep)
                    {
                        float x = terrainStartX + (xStep * pixWidth);

                        if (roadBounds.Contains(x, z))
                        {
                            Vector3 point = new Vector3(x, 0f, z);
                            Point pt = new Point(point);

                            //mesh settings
                            pt.terrain = terrain;
                            // The heightmap sample indices are kept on the point alongside its
                            // world position.
                            pt.terrainX = xStep;
                            pt.terrainY = zStep;

                            temp.Add(pt);
                        }
                    }

                    // Set once, after the first row that produced points: temp was empty before
                    // that row, so its count is that row's width. Rows outside the z range are
                    // skipped and x positions repeat on every row, so later rows are expected to
                    // add the same count, making temp a grid of that many columns.
                    if (columns == 0 && temp.Count != 0)
                    {
                        columns = temp.Count;
                    }
                }


                // A terrain whose samples all fall outside the bounds leaves columns at 0 and adds
                // nothing.
                if (columns > 0)
                {
                    // With a single row or column (columns or rows of 1) no cells and no
                    // triangles are built, yet the points are still added to mesh.
                    rows = temp.Count / columns;

                    //build mesh
                    for (int x = 0; x < columns - 1; x++)
                    {
                        for (int y = 0; y < rows - 1; y++)
                        {
                            // temp is stored row by row, so cell is the first corner of the quad
                            // at column x, row y. With columns 4, x 1 and y 2: cell is 9, giving
                            // triangles (9, 13, 14) and (9, 10, 14).
                            int cell = y * columns + x;

                            // Indices are offset by mesh.Count because this terrain's points are
                            // appended to mesh only after its triangles are built. Each cell is
                            // cut along the diagonal from cell to cell + columns + 1, where +1 is the
                            // next column and +columns the next row.
                            Triangle triangle = new Triangle(mesh.Count + cell, mesh.Count + cell + columns, mesh.Count + cell + columns + 1);
                            mesh_triangles.Add(triangle);
                            triangle = new Triangle(mesh.Count + cell, mesh.Count + cell + 1, mesh.Count + cell + columns + 1);
                            mesh_triangles.Add(triangle);

                            //two triangles per sample point - this creates a diamond pattern
                            temp[cell].refCount += 2;
                            // refCount ends up as the number of grid triangles that use the point.
                            // The diagonal corners cell and cell+columns+1 are in both triangles,
                            // and the other two corners are in one each.
                            temp[cell + 1].refCount += 1;
                            temp[cell + columns].refCount += 1;
                            temp[cell + columns + 1].refCount += 2;
                        }
                    }

                    mesh.AddRange(temp);
                }
            }

            for (int pntIndex = 0; pntIndex < mesh.Count; pntIndex++)
            {
                // Each grid point's index becomes its position in mesh. The clipping pass relies
                // on this to reuse grid corners by index and to tell them apart from new clip
                // points, which are recognised by an index of -1.
                mesh[pntIndex].index = pntIndex;
            }

            //intersect -------------------------------------
            //impose decal points on source polygon
            {
                // Pass one: for each grid triangle, find a first input triangle that overlaps it
                // in x-z, mark the grid triangle as overlapping, and give that input triangle's uv
                // to each grid corner lying inside it.
                FastBounds triangleBounds = new FastBounds();
                for (int triangleIndex = 0; triangleIndex < mesh_triangles.Count; triangleIndex++)
                {
                    Point pointA = mesh[mesh_triangles[triangleIndex].a];
                    Point pointB = mesh[mesh_triangles[triangleIndex].b];
                    Point pointC = mesh[mesh_triangles[triangleIndex].c];

                    // Bounds of the grid triangle in x-z, reused on every iteration through Reset.
                    triangleBounds.Reset(pointA.pos.x, pointA.pos.z);
                    triangleBounds.Encapsulate(pointB.pos.x, pointB.pos.z);
                    triangleBounds.Encapsulate(pointC.pos.x, pointC.pos.z);

                    // tested stops both loops at the first overlapping input triangle, so only
                    // that triangle supplies uvs for this grid triangle's corners. A corner lying
                    // in a different input triangle can still get its uv through another grid
                    // triangle that shares it.
                    bool tested = false;
                    for (int mapIndex = 0; mapIndex < regions.Count && !tested; mapIndex++)
                    {
                        Area region2 = regions[mapIndex];

                        // A cheap box rejection runs before any triangle of the area is tested.
                        if (region2.bounds.Intersects(triangleBounds))
                        {
                            for (int mapTriangleIndex = 0; mapTriangleIndex < region2.indexes.Count && !tested; mapTriangleIndex += 3)
                            {
                                Vector3 mapPointA = vertices[region2.indexes[mapTriangleIndex]];
                                Vector3 mapPointB = vertices[region2.indexes[mapTriangleIndex + 1]];
                                Vector3 mapPointC = vertices[region2.indexes[mapTriangleIndex + 2]];

                                tested = tested || TriangleTriangleIntersection(pointA.pos, pointB.pos, pointC.pos,
                                                    mapPointA, mapPointB, mapPointC);

                                if (tested)
                                {
                                    // overlap records that the grid triangle meets an input
                                    // triangle even when none of its corners is inside one; pass
                                    // two sends such triangles to clipping.
                                    mesh_triangles[triangleIndex].overlap = true;

                                    // These are local copies, so zeroing y leaves vertices
                                    // unchanged. It keeps Barycentric, which uses full 3D dot
                                    // products, working in the x-z plane.
                                    mapPointA.y = 0f;
                                    mapPointB.y = 0f;
                                    mapPointC.y = 0f;

                                    float wA, wB, wC;

                                    //impose sample points onto source mesh if this source polygon is not entirely inside another
                                    if (pointA.type != Point.Type.Road)
                                    {
                                        // A corner already marked Road keeps the uv it got first.
                                        if (IsPointInTriangle(pointA.pos, mapPointA, mapPointB, mapPointC))
                                        {
                                            pointA.type = Point.Type.Road;
                                            Barycentric(new Vector3(pointA.pos.x, 0f, pointA.pos.z), mapPointA, mapPointB, mapPointC, out wA, out wB, out wC);
                                            // Example: a corner at (0.25, 0, 0.5) in an input
                                            // triangle at (0,0,0), (1,0,0), (0,0,1) gets weights
                                            // 0.25, 0.25 and 0.5. Its uv is a quarter of each of
                                            // the first two uvs plus half of the third.
                                            mesh[mesh_triangles[triangleIndex].a].uv = wA * uvs[region2.indexes[mapTriangleIndex]] + wB * uvs[region2.indexes[mapTriangleIndex + 1]] + wC * uvs[region2.indexes[mapTriangleIndex + 2]];
                                        }
                                    }

                                    if (pointB.type != Point.Type.Road)
                                    {
                                        if (IsPointInTriangle(pointB.pos, mapPointA, mapPointB, mapPointC))
                                        {
                                            pointB.type = Point.Type.Road;
                                            Barycentric(new Vector3(pointB.pos.x, 0f, pointB.pos.z), mapPointA, mapPointB, mapPointC, out wA, out wB, out wC);
                                            mesh[mesh_triangles[triangleIndex].b].uv = wA * uvs[region2.indexes[mapTriangleIndex]] + wB * uvs[region2.indexes[mapTriangleIndex + 1]] + wC * uvs[region2.indexes[mapTriangleIndex + 2]];
                                        }
                                    }

                                    if (pointC.type != Point.Type.Road)
                                    {
                                        if (IsPointInTriangle(pointC.pos, mapPointA, mapPointB, mapPointC))
                                        {
                                            pointC.type = Point.Type.Road;
                                            Barycentric(new Vector3(pointC.pos.x, 0f, pointC.pos.z), mapPointA, mapPointB, mapPointC, out wA, out wB, out wC);
                                            mesh[mesh_triangles[triangleIndex].c].uv = wA * uvs[region2.indexes[mapTriangleIndex]] + wB * uvs[region2.indexes[mapTriangleIndex + 1]] + wC * uvs[region2.indexes[mapTriangleIndex + 2]];
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                {
                    //split mesh
                    List<int> meshIndexes = new List<int>();
                    {
                        // Pass two sorts the grid triangles. meshIndexes gets triangles to emit
                        // whole, intersecting_mesh_indexes gets triangles to clip against the
                        // input, and the rest are dropped.
                        List<int> intersecting_mesh_indexes = new List<int>();
                        int meshTriCount = mesh_triangles.Count;
                        for (int triangleIndex = 0; triangleIndex < meshTriCount; triangleIndex++)
                        {
                            int aIndex = mesh_triangles[triangleIndex].a;
                            int bIndex = mesh_triangles[triangleIndex].b;
                            int cIndex = mesh_triangles[triangleIndex].c;

                            //check if triangle inside or outside?
                            if (!mesh[aIndex].inside && !mesh[bIndex].inside && !mesh[cIndex].inside && !mesh_triangles[triangleIndex].overlap)
                            {
                                //does not need tile
                                mesh[aIndex].refCount--;
                                mesh[bIndex].refCount--;
                                mesh[cIndex].refCount--;
                            }
                            else if (mesh[aIndex].inside && mesh[bIndex].inside && mesh[cIndex].inside)
                            {
                                // A triangle with all three corners inside is kept whole without
                                // clipping, whatever its overlap flag.
                                meshIndexes.Add(aIndex);
                                meshIndexes.Add(bIndex);
                                meshIndexes.Add(cIndex);
                            }
                            else
                            {
                                // Mixed cases, and overlapping triangles with no inside corner,
                                // are clipped below.
                                intersecting_mesh_indexes.Add(aIndex);
                                intersecting_mesh_indexes.Add(bIndex);
                                intersecting_mesh_indexes.Add(cIndex);
                            }
                        }

                        //we need to intersect with some road triangles using CLIPPER
                        {
                            List<Point> subjectPolygon = new List<Point>();
                            List<Point> clipPolygon = new List<Point>();
                            // Maps the identical positions of clip points already added to mesh to
                            // their index. A crossing point produced by two grid triangles against
                            // the same input edge is therefore stored once. The map is shared
                            // across all grid triangles.
                            Dictionary<Vector3, int> area_index_hash = new Dictionary<Vector3, int>();

                            int intersectingCount = intersecting_mesh_indexes.Count;

                            {
                                FastBounds sourceTriangleBounds = new FastBounds();
                                // Each grid triangle is clipped against every input triangle of
                                // every area whose box meets it. A grid triangle covered by
                                // several input triangles yields one piece per input triangle.
                                for (int triangleIndex = 0; triangleIndex < intersectingCount; triangleIndex += 3)
                                {
                                    Point pointA = mesh[intersecting_mesh_indexes[triangleIndex]];
                                    Point pointB = mesh[intersecting_mesh_indexes[triangleIndex + 1]];
                                    Point pointC = mesh[intersecting_mesh_indexes[triangleIndex + 2]];

                                    sourceTriangleBounds.Reset(pointA.pos.x, pointA.pos.z);
                                    sourceTriangleBounds.Encapsulate(pointB.pos.x, pointB.pos.z);
                                    sourceTriangleBounds.Encapsulate(pointC.pos.x, pointC.pos.z);

                                    for (int mapIndex = 0; mapIndex < regions.Count; mapIndex++)
                                    {
                                        Area clipRegion = regions[mapIndex];

                                        if (clipRegion.bounds.Intersects(sourceTriangleBounds))
                                        {
                                            for (int mapTriangleIndex = 0; mapTriangleIndex < clipRegion.indexes.Count; mapTriangleIndex += 3)
                                            {
                                                //build clip polygon
                                                subjectPolygon.Clear();

                                                //reset subject polygon
                                                subjectPolygon.Add(pointA);
                                                // The subject is rebuilt from the three grid corners
                                                // for every input triangle, because
                                                // Clipper_Intersection overwrites it with the
                                                // clipped polygon.
                                                subjectPolygon.Add(pointB);
                                                subjectPolygon.Add(pointC);

                                                //race with vertices in opposite direction for clip as required by clip algorithm
                                                clipPolygon.Clear();

                                                int triIndex = clipRegion.indexes[mapTriangleIndex];
                                                // Clip points carry the input uv, so
                                                // Clipper_Intersection can interpolate uvs for the
                                                // crossing points it creates.
                                                clipPolygon.Add(new Point(vertices[triIndex], uvs[triIndex]));

                                                triIndex = clipRegion.indexes[mapTriangleIndex + 2];
                                                clipPolygon.Add(new Point(vertices[triIndex], uvs[triIndex]));

                                                triIndex = clipRegion.indexes[mapTriangleIndex + 1];
                                                clipPolygon.Add(new Point(vertices[triIndex], uvs[triIndex]));

                                                Clipper_Intersection(ref subjectPolygon, ref clipPolygon);

                                                // Fewer than three points means the grid triangle
                                                // and this input triangle share no area.
                                                if (subjectPolygon.Count > 2)
                                                {
                                                    //add intersection to mesh
                                                    List<int> indexList = new List<int>();

                                                    foreach (Point pnt in subjectPolygon)
                                                    {
                                                        // Grid corners already hold their mesh index; only
                                                        // points created by clipping are added to mesh here.
                                                        if (pnt.index == -1)
                                                        {
                                                            if (area_index_hash.ContainsKey(pnt.pos))
                                                            {
                                                                pnt.index = area_index_hash[pnt.pos];
                                                            }
                                                            else
                                                            {
                                                                pnt.index = mesh.Count;
                                                                mesh.Add(pnt);
                                                                area_index_hash[pnt.pos] = pnt.index;
                                                            }
                                                        }

                                                        indexList.Add(pnt.index);
                                                    }

                                                    // This is a fan triangulation from the first point,
                                                    // which works because clipping a triangle by a
                                                    // triangle leaves a convex polygon. For five points
                                                    // p0..p4 it emits (p0,p1,p2), (p0,p2,p3) and
                                                    // (p0,p3,p4).
                                                    while (indexList.Count > 2)
                                                    {
                                                        meshIndexes.Add(indexList[0]);
                                                        meshIndexes.Add(indexList[1]);
                                                        meshIndexes.Add(indexList[2]);
                                                        indexList.RemoveAt(1);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }

                                //check if mesh indexes are facing the correct way
                                for (int i = 0; i < meshIndexes.Count; i += 3)
                                {
                                    // Any triangle that Math.CheckTriangleFacing rejects has its
                                    // first two corners swapped, which reverses its winding.
                                    if (!Math.CheckTriangleFacing(mesh[meshIndexes[i]].pos, mesh[meshIndexes[i + 1]].pos, mesh[meshIndexes[i + 2]].pos))
                                    {
                                        int tmpi = meshIndexes[i];
                                        meshIndexes[i] = meshIndexes[i + 1];
                                        meshIndexes[i + 1] = tmpi;
                                    }
                                }

                                //reconstruct
                                vertices.Clear();
                                // The input lists are cleared only now, after every read of
                                // vertices and uvs above.
                                triangles.Clear();
                                uvs.Clear();

                                //index cleanup
                                Dictionary<int, int> indexReference = new Dictionary<int, int>();
                                // Each distinct mesh index gets one output vertex, in order of
                                // first use. meshIndexes 5, 9, 12, 5, 12, 20 become vertices from
                                // 5, 9, 12, 20 and triangles 0, 1, 2, 0, 2, 3.
                                for (int meshIndex = 0; meshIndex < meshIndexes.Count; meshIndex++)
                                {
                                    if (indexReference.ContainsKey(meshIndexes[meshIndex]))
                                    {
                                        triangles.Add(indexReference[meshIndexes[meshIndex]]);
                                    }
                                    else
                                    {
                                        indexReference[meshIndexes[meshIndex]] = vertices.Count;
                                        triangles.Add(vertices.Count);
                                        // The stored position is TerrainTools.GetGroundPosition of
                                        // the point. The point's own y is 0 for grid and clip
                                        // points alike.
                                        vertices.Add(TerrainTools.GetGroundPosition(mesh[meshIndexes[meshIndex]].pos));
                                        uvs.Add(mesh[meshIndexes[meshIndex]].uv);
                                    }
                                }

                                //transform to local space
                                for (int gndIndex = 0; gndIndex < vertices.Count; gndIndex++)
                                {
                                    // Conversion from world space to tr's local space comes last,
                                    // after the ground position is taken.
                                    vertices[gndIndex] = tr.InverseTransformPoint(vertices[gndIndex]);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clips sourcePolygon in place to the part inside maskPolygon, Sutherland–Hodgman style:
        /// each mask edge in turn keeps the points on its inside and adds crossing points. Both
        /// lists need at least three points, since the first three of each are read up front.
        /// Crossing points are new Road points whose uv is interpolated over the mask's first three
        /// points, while surviving subject points are the caller's own objects. An empty result
        /// means no overlap.
        /// </summary>
        public static void Clipper_Intersection(ref List<Point> sourcePolygon, ref List<Point> maskPolygon)
        {
            //quick bounds check to see if there is any point in go any further
            if (!TriangleTriangleIntersection(sourcePolygon[0].pos, sourcePolygon[1].pos, sourcePolygon[2].pos,
                maskPolygon[0].pos, maskPolygon[1].pos, maskPolygon[2].pos))
            {
                sourcePolygon.Clear();
                return;
            }

            //which is the so called clip polygon
            Vector3 pp1 = maskPolygon[maskPolygon.Count - 1].pos;

            // pp1 starts at the mask's last point, so the first edge runs from last to first and
            // closes the loop.
            for (int ii = 0; ii < maskPolygon.Count; ii++)
            {
                Vector3 pp2 = maskPolygon[ii].pos;

                // Each mask edge reads the previous edge's output and rebuilds sourcePolygon from
                // it.
                List<Point> inputList = new List<Point>(sourcePolygon);
                sourcePolygon.Clear();

                // Once fewer than two points remain, the list stays empty for all remaining edges.
                if (inputList.Count > 1)
                {
                    Point s = inputList[inputList.Count - 1];

                    for (int jj = 0; jj < inputList.Count; jj++)
                    {
                        Point e = inputList[jj];

                        // Inside is strict, so a subject point exactly on a mask edge counts as
                        // outside and is represented by the computed crossing point instead.
                        if (Inside(pp1, pp2, e.pos))
                        {
                            // Entering the inside: the crossing point of s->e with the edge line
                            // is added before e.
                            if (!Inside(pp1, pp2, s.pos))
                            {
                                Vector3 iPoint = ComputeIntersection(pp1, pp2, s.pos, e.pos);
                                Vector2 uv = GetUV(maskPolygon[0], maskPolygon[1], maskPolygon[2], iPoint);
                                Point iVertex = new Point(iPoint, uv, Point.Type.Road);
                                sourcePolygon.Add(iVertex);
                            }

                            // e is the subject's own Point object, so setting its uv and type here
                            // also changes that point in the shared mesh list. Only on the last edge
                            // has e passed every edge, so only there is it inside the mask.
                            if (!e.inside && ii == maskPolygon.Count - 1)
                            {
                                //assign uv
                                e.uv = GetUV(maskPolygon[0], maskPolygon[1], maskPolygon[2], e.pos);
                                e.type = Point.Type.Road;
                            }

                            sourcePolygon.Add(e);
                        }
                        else if (Inside(pp1, pp2, s.pos))
                        {
                            // Leaving the inside: only the crossing point is kept.
                            Vector3 iPoint = ComputeIntersection(pp1, pp2, s.pos, e.pos);
                            Vector2 uv = GetUV(maskPolygon[0], maskPolygon[1], maskPolygon[2], iPoint);
                            Point iVertex = new Point(iPoint, uv, Point.Type.Road);
                            sourcePolygon.Add(iVertex);
                        }

                        s = e;
                    }

                    pp1 = pp2;
                }
            }
        }

        /// <summary>
        /// Cuts polygonA, a list of triangles in consecutive triples, by polygonB, a closed polygon
        /// whose first three points are also read as a triangle. Only the pieces outside B are
        /// kept. Returns true if any triangle was split or removed, and false at once when A's
        /// first triangle and B do not overlap. New points are fresh Point objects with uvs
        /// interpolated over the triangle they split.
        /// </summary>
        public static bool Clipper_Subtract(ref List<Point> polygonA, ref List<Point> polygonB)
        {
            if (!TriangleTriangleIntersection(polygonA[0].pos, polygonA[1].pos, polygonA[2].pos,
                polygonB[0].pos, polygonB[1].pos, polygonB[2].pos))
            {
                return false;
            }

            bool subtracted = false;
            List<Point> outputList;
            // Step one: every B point lying inside an A triangle splits that triangle into three
            // meeting at the point, so B's corners become vertices of A. Each B point works on the
            // previous point's result.
            foreach (Point bPoint in polygonB)
            {
                List<Point> inList = new List<Point>(polygonA);
                polygonA.Clear();

                for (int ii = 0; ii < inList.Count; ii += 3)
                {
                    if (IsPointInTriangle(bPoint.pos, inList[ii].pos, inList[ii + 1].pos, inList[ii + 2].pos))
                    {
                        Vector2 uv = GetUV(inList[ii], inList[ii + 1], inList[ii + 2], bPoint.pos);
                        Point insertPoint = new Point(bPoint.pos, uv);

                        polygonA.Add(inList[ii]);
                        polygonA.Add(inList[ii + 1]);
                        polygonA.Add(insertPoint);

                        polygonA.Add(inList[ii + 1]);
                        polygonA.Add(inList[ii + 2]);
                        polygonA.Add(insertPoint);

                        polygonA.Add(inList[ii + 2]);
                        polygonA.Add(inList[ii]);
                        polygonA.Add(insertPoint);

                        subtracted = true;
                    }
                    else
                    {
                        polygonA.Add(inList[ii]);
                        polygonA.Add(inList[ii + 1]);
                        polygonA.Add(inList[ii + 2]);
                    }
                }
            }

            //check if facing direction is correct
            for (int ii = 0; ii < polygonA.Count; ii += 3)
            {
                // Any triangle that Math.CheckTriangleFacing rejects has its first two corners
                // swapped, reversing its winding.
                if (!Math.CheckTriangleFacing(polygonA[ii].pos, polygonA[ii + 1].pos, polygonA[ii + 2].pos))
                {
                    Point pnt = polygonA[ii];
                    polygonA[ii] = polygonA[ii + 1];
                    polygonA[ii + 1] = pnt;
                }
            }

            //which is the so called clip
            for (int ii = 0; ii < polygonB.Count; ii++)
            {
                // Step two: each B edge, wrapping from the last point to the first, splits the A
                // triangles whose sides it crosses.
                Point p1, p2;

                //get clip triangle edge
                if (ii == polygonB.Count - 1)
                {
                    p1 = polygonB[ii];
                    p2 = polygonB[0];
                }
                else
                {
                    p1 = polygonB[ii];
                    p2 = polygonB[ii + 1];
                }

                outputList = new List<Point>(polygonA);
                polygonA.Clear();

                for (int jj = 0; jj < outputList.Count; jj += 3)
                {
                    int numPoints = 0;

                    Point iPoint = null, nPoint = null, oPoint = null;

                    Point a = outputList[jj];
                    Point b = outputList[jj + 1];
                    Point c = outputList[jj + 2];

                    // A side counts as crossed only if it shares no endpoint with the edge and
                    // neither of its endpoints lies on the edge. A cut through an existing vertex
                    // therefore creates no point.
                    if (!LineSegmentHasCommonPoints(a.pos, b.pos, p1.pos, p2.pos) && !PointOnLine(p1.pos, p2.pos, a.pos)
                        && !PointOnLine(p1.pos, p2.pos, b.pos) && LineSegmentIntersection(a.pos, b.pos, p1.pos, p2.pos))
                    {
                        Vector3 intersection = ComputeIntersection(a.pos, b.pos, p1.pos, p2.pos);
                        Vector2 uv = GetUV(a, b, c, intersection);
                        iPoint = new Point(intersection, uv);
                        numPoints++;
                    }

                    if (!LineSegmentHasCommonPoints(b.pos, c.pos, p1.pos, p2.pos) && !PointOnLine(p1.pos, p2.pos, b.pos)
                        && !PointOnLine(p1.pos, p2.pos, c.pos) && LineSegmentIntersection(b.pos, c.pos, p1.pos, p2.pos))
                    {
                        numPoints++;
                        Vector3 intersection = ComputeIntersection(b.pos, c.pos, p1.pos, p2.pos);
                        Vector2 uv = GetUV(a, b, c, intersection);
                        nPoint = new Point(intersection, uv);
                    }

                    if (!LineSegmentHasCommonPoints(c.pos, a.pos, p1.pos, p2.pos) && !PointOnLine(p1.pos, p2.pos, c.pos)
                        && !PointOnLine(p1.pos, p2.pos, a.pos) && LineSegmentIntersection(c.pos, a.pos, p1.pos, p2.pos))
                    {
                        numPoints++;
                        Vector3 intersection = ComputeIntersection(c.pos, a.pos, p1.pos, p2.pos);
                        Vector2 uv = GetUV(a, b, c, intersection);
                        oPoint = new Point(intersection, uv);
                    }

                    // One crossing splits the triangle in two, from the crossing point to the
                    // opposite corner. Two crossings cut off the corner between them and split the
                    // rest into two triangles. AddTriangle drops any piece whose corners are
                    // closer than its threshold.
                    if (numPoints == 0)
                    {
                        AddTriangle(ref polygonA, a, b, c);
                    }
                    else if (numPoints == 1)
                    {
                        if (iPoint != null)
                        {
                            AddTriangle(ref polygonA, a, iPoint, c);
                            AddTriangle(ref polygonA, iPoint, b, c);
                        }
                        else if (nPoint != null)
                        {
                            AddTriangle(ref polygonA, a, b, nPoint);
                            AddTriangle(ref polygonA, a, nPoint, c);
                        }
                        else
                        {
                            AddTriangle(ref polygonA, a, b, oPoint);
                            AddTriangle(ref polygonA, oPoint, b, c);
                        }
                    }
                    else
                    {
                        // Example: with iPoint null the edge crosses bc at nPoint and ca at
                        // oPoint. That gives the corner piece (nPoint, c, oPoint), and the rest
                        // becomes (a, b, oPoint) and (b, nPoint, oPoint).
                        if (iPoint == null)
                        {
                            AddTriangle(ref polygonA, a, b, oPoint);
                            AddTriangle(ref polygonA, b, nPoint, oPoint);
                            AddTriangle(ref polygonA, nPoint, c, oPoint);
                        }
                        else if (nPoint == null)
                        {
                            AddTriangle(ref polygonA, a, iPoint, oPoint);
                            AddTriangle(ref polygonA, oPoint, iPoint, b);
                            AddTriangle(ref polygonA, oPoint, b, c);
                        }
                        else
                        {
                            AddTriangle(ref polygonA, a, iPoint, c);
                            AddTriangle(ref polygonA, c, iPoint, nPoint);
                            AddTriangle(ref polygonA, iPoint, b, nPoint);
                        }
                    }

                    if (numPoints > 0)
                    {
                        subtracted = true;
                    }
                }
            }

            //clean up mesh
            outputList = new List<Point>(polygonA);

            polygonA.Clear();

            // Step three: a piece is dropped if its x-z centroid lies inside B's first three
            // points. The piece (0,0), (3,0), (0,3), for instance, is tested at (1,1).
            for (int ii = 0; ii < outputList.Count; ii += 3)
            {
                //create centre point
                Vector3 pos = new Vector3((outputList[ii].pos.x + outputList[ii + 1].pos.x + outputList[ii + 2].pos.x) / 3f, 0f, (outputList[ii].pos.z + outputList[ii + 1].pos.z + outputList[ii + 2].pos.z) / 3f);

                if (!(IsPointInTriangle(pos, polygonB[0].pos, polygonB[1].pos, polygonB[2].pos)))
                {
                    //preserve this triangle
                    polygonA.Add(outputList[ii]);
                    polygonA.Add(outputList[ii + 1]);
                    polygonA.Add(outputList[ii + 2]);
                }
                else
                {
                    subtracted = true;
                }
            }

            return subtracted;
        }

        /// <summary>
        /// The triangle is added only if every pair of corners is more than 0.00001 apart in
        /// squared 3D distance, about 0.00316 units. Corners 0.003 apart (0.000009 squared) are
        /// rejected.
        /// </summary>
        private static void AddTriangle(ref List<Point> polygon, Point a, Point b, Point c)
        {
            float t = 0.00001f;
            if (a.pos != b.pos && b.pos != c.pos && a.pos != c.pos
                && Vector3.SqrMagnitude(a.pos - b.pos) > t && Vector3.SqrMagnitude(b.pos - c.pos) > t && Vector3.SqrMagnitude(a.pos - c.pos) > t)
            {
                polygon.Add(a);
                polygon.Add(b);
                polygon.Add(c);
            }
        }

        /// <summary>
        /// Tests which side of each edge the point lies on in x-z; inside means all three tests
        /// agree, so either winding works. A point exactly on an edge gives false for that edge, so
        /// it counts as inside only when the other two tests are false too, which depends on the
        /// winding.
        /// </summary>
        public static bool IsPointInTriangle(Vector3 point, Vector3 p0, Vector3 p1, Vector3 p2)
        {
            bool b1 = ((point.x - p1.x) * (p0.z - p1.z) - (p0.x - p1.x) * (point.z - p1.z) < 0.0f);
            bool b2 = ((point.x - p2.x) * (p1.z - p2.z) - (p1.x - p2.x) * (point.z - p2.z) < 0.0f);
            bool b3 = ((point.x - p0.x) * (p2.z - p0.z) - (p2.x - p0.x) * (point.z - p0.z) < 0.0f);

            return ((b1 == b2) && (b2 == b3));
        }

        /// <summary>
        /// Overlap test in x-z: true if any of the nine edge pairs cross, or if one triangle holds
        /// a corner of the other. If no edges cross, the triangles are either apart or one lies
        /// inside the other, so testing one corner of each is enough.
        /// </summary>
        public static bool TriangleTriangleIntersection(Vector3 a, Vector3 b, Vector3 c,
                                                        Vector3 p, Vector3 q, Vector3 r)
        {
            if (LineSegmentIntersection(a, b, p, q))
            {
                return true;
            }
            if (LineSegmentIntersection(a, b, q, r))
            {
                return true;
            }
            if (LineSegmentIntersection(a, b, r, p))
            {
                return true;
            }
            if (LineSegmentIntersection(b, c, p, q))
            {
                return true;
            }
            if (LineSegmentIntersection(b, c, q, r))
            {
                return true;
            }
            if (LineSegmentIntersection(b, c, r, p))
            {
                return true;
            }
            if (LineSegmentIntersection(c, a, p, q))
            {
                return true;
            }
            if (LineSegmentIntersection(c, a, q, r))
            {
                return true;
            }
            if (LineSegmentIntersection(c, a, r, p))
            {
                return true;
            }
            if (IsPointInTriangle(a, p, q, r))
            {
                return true;
            }
            if (IsPointInTriangle(p, a, b, c))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Finds whether segments p1-p2 and p3-p4 meet in x-z. Sa / denominator is the position
        /// along p1-p2 and Sb / denominator the position along p3-p4; both must lie in 0..1,
        /// endpoints included, and the sign branches check this without dividing. Parallel and
        /// collinear segments give a denominator of 0 and return false. Example: (0,0)-(2,0) and
        /// (1,-1)-(1,1) give denominator 4, Sa 2 and Sb 2, so both meet at 0.5.
        /// </summary>
        public static bool LineSegmentIntersection(Vector3 p1, Vector3 p2, Vector3 p3, Vector3 p4)
        {
            float A1 = p2.x - p1.x;
            float B1 = p2.z - p1.z;
            float A2 = p3.x - p4.x;
            float B2 = p3.z - p4.z;
            float denominator = (B1 * A2 - A1 * B2);

            if (denominator == 0.0f)
            {
                return false;
            }

            float C1 = p1.x - p3.x;
            float C2 = p1.z - p3.z;
            float Sa = (B2 * C1 - A2 * C2);
            float Sb = (A1 * C2 - B1 * C1);

            if (denominator > 0)
            {
                //Cieęcie na odcinkach
                if (Sa < 0 || Sa > denominator)
                {
                    return false;
                }
            }
            else
            {
                //Cieęcie na odcinkach
                if (Sa > 0 || Sa < denominator)
                {
                    return false;
                }
            }

            if (denominator > 0)
            {
                //Cieęcie na odcinkach
                if (Sb < 0 || Sb > denominator)
                {
                    return false;
                }
            }
            else
            {
                //Cieęcie na odcinkach
                if (Sb > 0 || Sb < denominator)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// The first test is the cross product of b-a and p-a, which grows with segment length, so
        /// t bounds an area rather than a distance. With a at (0,0), b at (10,0) and p at z 0.0002,
        /// the product is 0.002 and p is rejected. The range check then runs along x, or along z
        /// for a segment within t of vertical, with slack t at both ends.
        /// </summary>
        public static bool PointOnLine(Vector3 a, Vector3 b, Vector3 p, float t = 0.001f)
        {
            float test = (b.x - a.x) * (p.z - a.z) - (p.x - a.x) * (b.z - a.z);

            if (test > t || test < -t)
            {
                return false;
            }

            if (a.x - b.x > t || b.x - a.x > t)
            {
                return a.x > b.x ? (p.x + t > b.x && p.x - t < a.x) : (p.x + t > a.x && p.x - t < b.x);
            }
            else
            {
                return a.z > b.z ? (p.z + t > b.z && p.z - t < a.z) : (p.z + t > a.z && p.z - t < b.z);
            }
        }

        /// <summary>
        /// True when the segments share an endpoint under Vector3 ==. LineSegmentIntersection would
        /// count such a touch as a crossing.
        /// </summary>
        static private bool LineSegmentHasCommonPoints(Vector3 p1, Vector3 p2, Vector3 p3, Vector3 p4)
        {
            if (p1 == p3 || p1 == p4 || p2 == p3 || p2 == p4)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the weights of p for corners a, b and c (u, v and w, summing to 1), solved with
        /// 3D dot products, so callers flatten all points to y 0 first. Collinear corners make
        /// denom 0, and the weights become infinite or NaN.
        /// </summary>
        private static void Barycentric(Vector3 p, Vector3 a, Vector3 b, Vector3 c, out float u, out float v, out float w)
        {
            Vector3 v0 = b - a;
            Vector3 v1 = c - a;
            Vector3 v2 = p - a;
            float d00 = Vector3.Dot(v0, v0);
            float d01 = Vector3.Dot(v0, v1);
            float d11 = Vector3.Dot(v1, v1);
            float d20 = Vector3.Dot(v2, v0);
            float d21 = Vector3.Dot(v2, v1);
            float denom = d00 * d11 - d01 * d01;
            v = (d11 * d20 - d01 * d21) / denom;
            w = (d00 * d21 - d01 * d20) / denom;
            u = 1.0f - v - w;
        }

        /// <summary>
        /// True when p lies strictly on the side of the directed line cp1-&gt;cp2 where the x-z
        /// cross product is positive; points on the line count as outside.
        /// </summary>
        private static bool Inside(Vector3 cp1, Vector3 cp2, Vector3 p)
        {
            return (cp2.x - cp1.x) * (p.z - cp1.z) > (cp2.z - cp1.z) * (p.x - cp1.x);
        }

        /// <summary>
        /// Returns the intersection of the infinite lines through cp1-cp2 and s-e in x-z, with y
        /// set to 0. Parallel lines make n3 a division by zero.
        /// </summary>
        private static Vector3 ComputeIntersection(Vector3 cp1, Vector3 cp2, Vector3 s, Vector3 e)
        {
            Vector3 dc = new Vector3(cp1.x - cp2.x, 0f, cp1.z - cp2.z);
            Vector3 dp = new Vector3(s.x - e.x, 0f, s.z - e.z);
            float n1 = cp1.x * cp2.z - cp1.z * cp2.x;
            float n2 = s.x * e.z - s.z * e.x;
            float n3 = 1.0f / (dc.x * dp.z - dc.z * dp.x);

            return new Vector3((n1 * dp.x - n2 * dc.x) * n3, 0f, (n1 * dp.z - n2 * dc.z) * n3);
        }

        /// <summary>
        /// Interpolates the three points' uvs at p using x-z barycentric weights; a p outside the
        /// triangle gives an extrapolated uv.
        /// </summary>
        private static Vector2 GetUV(Point p0, Point p1, Point p2, Vector3 p)
        {
            float wA, wB, wC;
            Vector3 a = new Vector3(p0.pos.x, 0f, p0.pos.z);
            Vector3 b = new Vector3(p1.pos.x, 0f, p1.pos.z);
            Vector3 c = new Vector3(p2.pos.x, 0f, p2.pos.z);
            Barycentric(new Vector3(p.x, 0f, p.z), a, b, c, out wA, out wB, out wC);

            return wA * p0.uv + wB * p1.uv + wC * p2.uv;
        }

        /// <summary>
        /// Draws the scene-view icon at the object's position, with scaling allowed.
        /// </summary>
        void OnDrawGizmos()
        {
            Gizmos.DrawIcon(transform.position, "JALVIVIK/proroad.png", true);
        }
    }

    /// <summary>
    /// Holds index triples together with a running x-z box of their vertices, used for quick
    /// rejection. ConvertMesh reads only indexes and bounds.
    /// </summary>
    public class Area
    {
        public FastBounds bounds;

        /// <summary>
        /// These indices point either into a caller's vertex list (Add with an index) or into this
        /// area's own vertices (Add without one).
        /// </summary>
        public List<int> indexes = new List<int>();
        public List<Vector3> vertices = new List<Vector3>();

        public ProRoad road = null;

        /// <summary>
        /// The box starts as a new FastBounds and grows only through Add.
        /// </summary>
        public Area(Vector3 center)
        {
            bounds = new FastBounds();
        }

        public void Add(int index, Vector3 vertex)
        {
            indexes.Add(index);
            vertices.Add(vertex);

            bounds.Encapsulate(vertex.x, vertex.z);
        }

        /// <summary>
        /// The recorded index is the vertex's position in this area's own list.
        /// </summary>
        public void Add(Vector3 vertex)
        {
            indexes.Add(vertices.Count);
            vertices.Add(vertex);

            bounds.Encapsulate(vertex.x, vertex.z);
        }

        /// <summary>
        /// Outlines the box at y 0 as yellow debug lines that last 8 seconds; bounds.top and
        /// bounds.bottom give the z edges.
        /// </summary>
        public void Draw()
        {
            Debug.DrawLine(new Vector3(bounds.left, 0f, bounds.top), new Vector3(bounds.right, 0f, bounds.top), Color.yellow, 8);
            Debug.DrawLine(new Vector3(bounds.right, 0f, bounds.top), new Vector3(bounds.right, 0f, bounds.bottom), Color.yellow, 8);
            Debug.DrawLine(new Vector3(bounds.right, 0f, bounds.bottom), new Vector3(bounds.left, 0f, bounds.bottom), Color.yellow, 8);
            Debug.DrawLine(new Vector3(bounds.left, 0f, bounds.bottom), new Vector3(bounds.left, 0f, bounds.top), Color.yellow, 8);
        }
    }
}
