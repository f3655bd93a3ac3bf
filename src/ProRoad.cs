/*
 * Keeps a road defined by the child transforms of a "Markers" object and fits a chain of biarcs
 * through them, two arcs for each marker and the one after it, and also from the last marker back
 * to the first when the road is closed. UpdateBiarchChain is the shared cache. It rebuilds
 * biarcChain and the road length when the chain is empty or any of the root, Markers or marker
 * transforms has its hasChanged flag set, and it clears those flags. CreateMidline and
 * GetControlPoints call it before reading the chain. The chain feeds a ground-following midline,
 * elevation control points with Bezier handles from CreateElevation, and height lookups that add
 * eased tilt. CreateBaseMeshQuad re-fits the arcs on its own to build a level quad strip, and
 * GetFlatnessMap turns the segment layout into flatness ranges along the road.
 */
using JALVIVIK.ObjectPlanter;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using Arc = JALVIVIK.ObjectPlanter.BiarcInterpolation.Arc;

namespace JALVIVIK.ProRoad {
    /// <summary>
    /// Awake also runs in the editor, so the Markers and Meshes children and the first two markers
    /// are created as soon as the component is added.
    /// </summary>
    [ExecuteInEditMode]
    [SelectionBase]
    public class ProRoad : MonoBehaviour {
        public static string version = "1.2.195";

        /// <summary>
        /// Chooses which height routine GetRoadHeight calls: one curve through all control points,
        /// a horizontal-tangent biarc per span, or an ease-in-out per span.
        /// </summary>
        public enum ElevationMethod {
            CURVE,
            BIARC,
            EASEIN
        }
        public Decal.MeshResolution meshResolution;
        /// <summary>
        /// Total road length in world units along the arcs. UpdateBiarchChain and
        /// CreateBaseMeshQuad write it through the length property, and CreateMidline and
        /// GetFlatnessMap read it.
        /// </summary>
        [FormerlySerializedAs("length")]
        [SerializeField] float m_length = 0;
        /// <summary>
        /// Road width. GetFlatnessMap divides the length by this value to size its segment units,
        /// so it should stay above zero.
        /// </summary>
        [FormerlySerializedAs("width")]
        [SerializeField] float m_width = 12;
        [SerializeField] bool m_dontModifyTerrain = false;
        [SerializeField] float m_indentation = 4.0f;
        [FormerlySerializedAs("m_side")]
        [SerializeField] float m_shoulder = 1.0f;
        [SerializeField] float m_meshYOffset = 0;
        [SerializeField] float m_treeClearence = 15;
        [SerializeField] float m_detailClearence = 15;
        [SerializeField] bool m_closed = false;
        [SerializeField] float m_frequency = 5;
        [SerializeField] float m_amplitude = 0.5f;
        [SerializeField] ElevationMethod m_elevationMethod;
        /// <summary>
        /// Not serialized, so Awake finds or recreates both child transforms each time the
        /// component wakes.
        /// </summary>
        Transform m_meshes;
        Transform m_markers;

        /// <summary>
        /// Tolerance that lets the float-stepped loops in CreateBaseMeshQuad still take a sample at
        /// u = ratio and u = 1 when rounding leaves u a little past them.
        /// </summary>
        private const float epsilon = 0.00001f;

        /// <summary>
        /// Index of the selected marker child, or -1 for none. GetMarker, GetNextMarker and
        /// GetPrevMarker fall back to it when called with -1, and AddMarker resets it to -1.
        /// </summary>
        public int selectedMarker = -1;
        public int order = 1;

        /// <summary>
        /// The setter copies the value into segments as well, so the stored width and
        /// segments.width stay equal.
        /// </summary>
        public float width {
            get {
                return m_width;
            }
            set {
                m_width = value;
                segments.width = value;
            }
        }
        public float treeClearence {
            get {
                return m_treeClearence;
            }
            set {
                m_treeClearence = value;
            }
        }
        public float detailClearence {
            get {
                return m_detailClearence;
            }
            set {
                m_detailClearence = value;
            }
        }
        public float indentation {
            get {
                return m_indentation;
            }
            set {
                m_indentation = value;
            }
        }
        public float shoulder {
            get {
                return m_shoulder;
            }
            set {
                m_shoulder = value;
            }
        }
        public bool dontModifyTerrain {
            get {
                return m_dontModifyTerrain;
            }
        }
        public float frequency {
            get {
                return m_frequency;
            }
        }
        public float amplitude {
            get {
                return m_amplitude;
            }
        }
        /// <summary>
        /// Like width, the setter pushes the value into segments, which is how a rebuilt chain
        /// length reaches the segment layout.
        /// </summary>
        public float length {
            get {
                return m_length;
            }
            set {
                m_length = value;
                segments.length = value;
            }
        }
        public ElevationMethod elevationMethod {
            get {
                return m_elevationMethod;
            }
            set {
                m_elevationMethod = value;
            }
        }
        /// <summary>
        /// Toggling changes the pair count by one: an open road with n markers has n-1 pairs, a
        /// closed one has n. If the last marker carries the start flag, that flag and the first
        /// marker's end flag are cleared. Setting hasChanged makes the next UpdateBiarchChain
        /// rebuild with the new pair count.
        /// </summary>
        public bool closed {
            get {
                return m_closed;
            }
            set {
                if (m_closed != value) {
                    m_closed = value;
                    segments.closed = m_closed;
                    Marker lastMarker = GetMarker(markers.childCount - 1);
                    if (lastMarker.start) {
                        lastMarker.start = false;
                        Marker firstMarker = GetMarker(0);
                        firstMarker.end = false;
                    }
                    transform.hasChanged = true;
                }
            }
        }
        public float meshYOffset {
            get {
                return m_meshYOffset;
            }
        }
        public Transform markers {
            get {
                return m_markers;
            }
            set {
                m_markers = value;
            }
        }
        public Segments segments = new Segments();
        /// <summary>
        /// One two-element Arc array per pair, in marker order. The pairs join marker i to marker
        /// i+1, plus last to first when closed.
        /// </summary>
        public List<Arc[]> biarcChain = new List<Arc[]>();
        public Transform meshes {
            get {
                return m_meshes;
            }
        }
        /// <summary>
        /// Order matters here: the Markers transform must exist before AddMarker runs, because
        /// AddMarker parents to it and queries its children.
        /// </summary>
        public void Awake() {
            m_markers = transform.Find("Markers");
            if (m_markers == null) {
                GameObject g = new GameObject("Markers");
                m_markers = g.transform;
                m_markers.SetParent(transform, false);
                m_markers.localPosition = Vector3.zero;
                m_markers.localScale = Vector3.one;
                m_markers.rotation = Quaternion.identity;
            }
            // Adds markers until there are at least two. With no children, i runs 2 then 1, so a
            // marker is placed 20 units along -X at index 0 and another at the root position at
            // index 1. With one child, only the second call runs.
            for (int i = 2 - markers.transform.childCount; i > 0; i--) {
                AddMarker(transform.position + Vector3.left * 20 * (i - 1), 2 - i);
            }
            m_meshes = transform.Find("Meshes");
            if (m_meshes == null) {
                GameObject g = new GameObject("Meshes");
                m_meshes = g.transform;
                m_meshes.SetParent(transform, false);
                m_meshes.localPosition = Vector3.zero;
                m_meshes.localScale = Vector3.one;
                m_meshes.rotation = Quaternion.identity;
            }
            // Gives every marker child a Marker component, so later code that reads marker data
            // finds one.
            foreach (Transform child in markers) {
                if (child.gameObject.GetComponent<Marker>() == null &&
                    child != m_meshes && child != markers) {
                    child.gameObject.AddComponent<Marker>();
                }
            }
            segments.Awake();
        }
        /// <summary>
        /// Marks the root as changed, so an inspector edit makes the next UpdateBiarchChain rebuild
        /// the chain.
        /// </summary>
        void OnValidate() {
            transform.hasChanged = true;
        }
        private List<Vector3> previewLine = new List<Vector3>();
        /// <summary>
        /// CreateMidline is called without force, so previewLine is only refilled when the chain
        /// was rebuilt. Otherwise the previous line is drawn again, lifted 0.1 units above the
        /// sampled ground.
        /// </summary>
        private void OnDrawGizmosSelected() {
            CreateMidline(ref previewLine);
            if(previewLine.Count > 0) {
                Gizmos.color = Color.blue;
                Vector3 offset = Vector3.up * 0.1f;
                Vector3 prev = previewLine[0] + offset;
                for(int i = 1; i < previewLine.Count; i++) {
                    Vector3 current = previewLine[i] + offset;
                    Gizmos.DrawLine(prev, current);
                    prev = current;
                }
            }
        }
        /// <summary>
        /// Creates the base quad mesh along the markers.
        /// This will densify the padding based on the distance between the markers.
        /// And cache the position value.
        /// </summary>
        /// <param name="vertices">Vertices.</param>
        /// <param name="quads">Quads.</param>
        public void CreateBaseMeshQuad(ref List<Vector3> vertices, ref List<int> quads,
            ref List<float> positions, float meshWidth) {
            // Every sample appends two vertices (the two edges of the cross-section) and one
            // distance, so vertices.Count stays twice positions.Count. The closing step below
            // keeps that ratio too.
            vertices.Clear();
            quads.Clear();
            positions.Clear();
            float startLength = 0;
            // Walks the marker pairs the same way UpdateBiarchChain does, with j wrapping to 0 on
            // a closed road, but fits the arcs again here instead of reading biarcChain.
            for (int i = 0; i < markers.childCount - (closed ? 0 : 1); i++) {
                int j = i + 1;
                if (j == markers.childCount)
                    j = 0;
                Transform a = markers.GetChild(i);
                // Arcs are fitted on the flat XZ plane. A marker's travel direction is its local X
                // axis rotated by its yaw only, so pitch and roll are ignored.
                Vector3 p1 = new Vector3(a.position.x, 0, a.position.z);
                Vector3 p1Dir = Quaternion.Euler(0, a.rotation.eulerAngles.y, 0) * Vector3.right;
                Transform b = markers.GetChild(j);
                Vector3 p2 = new Vector3(b.position.x, 0, b.position.z);
                Vector3 p2Dir = Quaternion.Euler(0, b.rotation.eulerAngles.y, 0) * Vector3.right;
                Arc arc1, arc2;
                BiarcInterpolation.ComputeArcs(out arc1, out arc2, p1, p1Dir, p2, p2Dir);
                // Share of the pair's length taken by the first arc. With arcs of 10 and 30 units,
                // ratio is 0.25, and the loops below treat u from 0 to 0.25 as arc1 and from 0.25
                // to 1 as arc2.
                float ratio = arc1.m_arcLen / (arc1.m_arcLen + arc2.m_arcLen);

                // A quarter turn about Y turns a straight piece's chord direction into its
                // sideways direction.
                Quaternion rotation = Quaternion.AngleAxis(90, Vector3.up);
                // The sign of the 2D cross product of the marker's X axis (30 units long) and the
                // vector to arc1's centre tells which side the centre lies on. widthHalf is
                // flipped when it is negative, so the first vertex of each pair stays on the same
                // edge of the road whichever way the arc bends.
                Vector3 up = p1, fwd = up + a.right * 30;
                up.y = fwd.y = 0;
                float widthHalf = meshWidth / 2.0f;
                if ((fwd.x - up.x) * (arc1.m_center.z - up.z) - (fwd.z - up.z)
                    * (arc1.m_center.x - up.x) < 0 && arc1.m_radius != 0) {
                    widthHalf = -widthHalf;
                }
                // Steps by ratio / arc1 length, which gives about one sample per unit of arc
                // length. For a 10 unit arc1 with ratio 0.25 the step is 0.025, so there are 11
                // samples.
                for (float u = 0; u <= ratio + epsilon; u += ratio / arc1.m_arcLen) {
                    Vector3 p = BiarcInterpolation.Interpolate(arc1, arc2, u);
                    // A zero radius is treated as a straight piece, offset sideways from the chord
                    // p1 to p2. Otherwise both edge points lie on the radius through p, at the
                    // centre distance plus or minus widthHalf.
                    if (arc1.m_radius == 0) {
                        Vector3 offset = rotation * (p2 - p1).normalized * widthHalf;
                        vertices.Add(p + offset);
                        vertices.Add(p - offset);
                    } else {
                        Vector3 dir = p - arc1.m_center;
                        vertices.Add(arc1.m_center + dir.normalized * (dir.magnitude + widthHalf));
                        vertices.Add(arc1.m_center + dir.normalized * (dir.magnitude - widthHalf));
                    }
                    // The distance along the road is taken as u times the pair's total arc length,
                    // added to the length of the pairs already done.
                    positions.Add(startLength + u
                        * (arc1.m_arcLen + arc2.m_arcLen));
                }
                // The side test for arc2 starts from p2 and looks backwards along the marker's -X
                // axis. Because the direction is reversed, the flip condition is > 0 instead of <
                // 0.
                up = p2; fwd = up - b.right * 30;
                up.y = fwd.y = 0;
                widthHalf = meshWidth / 2.0f;
                if ((fwd.x - up.x) * (arc2.m_center.z - up.z) - (fwd.z - up.z)
                    * (arc2.m_center.x - up.x) > 0 && arc2.m_radius != 0) {
                    widthHalf = -widthHalf;
                }
                // A whole number of steps, so the last pair lands on the marker.
                for (float u = ratio; u <= 1 + epsilon; u += (1 - ratio) / Mathf.Ceil(arc2.m_arcLen)) {
                    Vector3 p = BiarcInterpolation.Interpolate(arc1, arc2, u);
                    if (arc2.m_radius == 0) {
                        Vector3 offset = rotation * (p2 - p1).normalized * widthHalf;
                        vertices.Add(p + offset);
                        vertices.Add(p - offset);
                    } else {
                        Vector3 dir = p - arc2.m_center;
                        vertices.Add(arc2.m_center + dir.normalized * (dir.magnitude + widthHalf));
                        vertices.Add(arc2.m_center + dir.normalized * (dir.magnitude - widthHalf));
                    }
                    positions.Add(startLength + u
                        * (arc1.m_arcLen + arc2.m_arcLen));
                }
                startLength += arc1.m_arcLen + arc2.m_arcLen;
            }
            // Repeats the first edge pair and the total length, so the last quad joins back to the
            // start. This must happen before the conversion loop below, which then converts the
            // copies as well.
            if (closed && vertices.Count > 1) {
                vertices.Add(vertices[0]);
                vertices.Add(vertices[1]);
                positions.Add(startLength);
            }
            length = startLength;
            if (vertices.Count == 0) {
                return;
            }
            // Each edge pair gets the ground height at its midpoint, so every cross-section is
            // level. X and Z are made relative to the Markers position (translation only, no
            // rotation or scale).
            for (int i = 0; i < vertices.Count; i += 2) {
                Vector3 v = (vertices[i] + vertices[i + 1]) / 2;
                v = TerrainTools.GetGroundPosition(v);
                vertices[i] = new Vector3(vertices[i].x - markers.position.x, v.y,
                    vertices[i].z - markers.position.z);
                vertices[i + 1] = new Vector3(vertices[i + 1].x - markers.position.x, v.y,
                    vertices[i + 1].z - markers.position.z);
            }
            // Joins consecutive edge pairs into quads. Pairs (0,1) and (2,3) give the quad
            // 0,1,3,2, which goes round the rectangle. n pairs make n-1 quads.
            for (int i = 0; i < vertices.Count - 2; i += 2) {
                quads.Add(i);
                quads.Add(i + 1);
                quads.Add(i + 3);
                quads.Add(i + 2);
            }
        }
        /// <summary>
        /// Appends to controlPoints without clearing it, so the caller owns the list and must empty
        /// it between builds. Nothing is added when there are fewer than two markers or no pairs.
        /// </summary>
        public void GetControlPoints(ref List<ControlPoint> controlPoints) {
            UpdateBiarchChain();
            if (markers.childCount < 2 || biarcChain.Count < 1) {
                return;
            }
            float startLength = 0;
            int index = 0;
            foreach (Arc[] a in biarcChain) {
                Marker m1 = GetMarker(index);
                index++;
                if (index >= markers.childCount) {
                    index = 0;
                }
                Marker m2 = GetMarker(index);
                float arcLength = a[0].m_arcLen + a[1].m_arcLen;
                // Each pair gets elevationResolution + 1 evenly spaced points taken from the first
                // marker's setting. With resolution 3 the step is 0.25 and points fall at 0, 0.25,
                // 0.5 and 0.75. The end point is covered by the next pair or the closing point.
                float inc = 1f / (m1.elevationResolution + 1);
                int iterations = Mathf.RoundToInt(1 / inc);
                float d = 0;
                AnimationCurve offsetCurve; Vector3 from, to;
                // When both ends are Relative, the ground height is kept and the eased offset goes
                // into heightOffset. Otherwise the eased height replaces y and the offset stays 0.
                if (m1.mode == Marker.Mode.Relative && m2.mode == Marker.Mode.Relative) {
                    offsetCurve = AnimationCurve.EaseInOut(0, m1.heightOffset, 1, m2.heightOffset);
                } else {
                    // In this branch an Absolute end uses the marker's height, and any other end
                    // uses ground height plus that marker's heightOffset.
                    from = TerrainTools.GetGroundPosition(BiarcInterpolation.Interpolate(a[0], a[1], 0));
                    if (m1.mode == Marker.Mode.Absolute) {
                        from.y = m1.height;
                    } else {
                        from.y += m1.heightOffset;
                    }
                    to = TerrainTools.GetGroundPosition(BiarcInterpolation.Interpolate(a[0], a[1], 1));
                    if (m2.mode == Marker.Mode.Absolute) {
                        to.y = m2.height;
                    } else {
                        to.y += m2.heightOffset;
                    }
                    offsetCurve = AnimationCurve.EaseInOut(0, from.y, 1, to.y);
                }
                for (int i = 0; i < iterations; i++, d += inc) {
                    Vector3 p = TerrainTools.GetGroundPosition(BiarcInterpolation.Interpolate(a[0], a[1], d));
                    float ho = 0;
                    if (m1.mode == Marker.Mode.Relative && m2.mode == Marker.Mode.Relative) {
                        ho = offsetCurve.Evaluate(d);
                    } else {
                        p.y = offsetCurve.Evaluate(d);
                    }
                    // Only the first point of each pair is flagged true, and every point in the
                    // pair takes its tilts from the pair's first marker. Its distance is the road
                    // length so far plus d times the pair's length.
                    controlPoints.Add(new ControlPoint(p, (i == 0), startLength + d * arcLength,
                        m1.leftTilt, m1.rightTilt, ho));
                }
                startLength += arcLength;
            }
            // A closed road repeats the first control point at the full length, so the profile
            // ends where it started. CreateElevation relies on that duplicate.
            if (closed) {
                controlPoints.Add(new ControlPoint(controlPoints[0].position, true,
                    startLength, controlPoints[0].leftTilt, controlPoints[0].rightTilt,
                    controlPoints[0].heightOffset));
            } else {
                // Any mode other than Relative takes the marker's height as absolute.
                Marker m = GetMarker(markers.childCount - 1);
                // The Relative end point uses the marker's own transform position instead of a
                // ground sample.
                if(m.mode == Marker.Mode.Relative) {
                    controlPoints.Add(new ControlPoint(m.transform.position, true,
                    startLength, m.leftTilt, m.rightTilt, m.heightOffset));
                } else {
                    Vector3 p = TerrainTools.GetGroundPosition(m.transform.position);
                    p.y = m.height;
                    controlPoints.Add(new ControlPoint(p, true,
                    startLength, m.leftTilt, m.rightTilt));
                }
            }
        }
        /// <summary>
        /// Always rebuilds the output list, even when the chain itself was not rebuilt.
        /// </summary>
        public void GetMidline(ref List<Vector3> vertices, float resolution = -1) {
            CreateMidline(ref vertices, resolution, true);
        }
        /// <summary>
        /// Without force, the list is left untouched unless the chain was rebuilt. Because
        /// UpdateBiarchChain clears the change flags, each change is reported to only one caller.
        /// </summary>
        public void CreateMidline(ref List<Vector3> vertices, float resolution = -1, bool force = false) {
            bool updated = UpdateBiarchChain();
            if(markers.childCount < 2 || (!force && !updated)) {
                return;
            }
            vertices.Clear();
            Vector3 p1 = new Vector3(), p0 = new Vector3();
            // Sample spacing in world units: one five-hundredth of the road length, but never
            // below 0.3. A 1000 unit road samples every 2 units, a 100 unit road every 0.3.
            // Passing -1 keeps this default.
            float rez = Mathf.Max(length / 500, 0.3f);
            if (resolution != -1) {
                rez = resolution;
            }
            // u is carried from pair to pair. Subtracting 1 after each pair keeps the overshoot,
            // so a pair ending at u = 1.04 starts the next one at 0.04.
            float u = 0;
            foreach(Arc[] a in biarcChain) {
                float inc = rez / (a[0].m_arcLen + a[1].m_arcLen);
                while (u < 1) {
                    p1 = TerrainTools.GetGroundPosition(BiarcInterpolation.Interpolate(a[0], a[1], u));
                    u += inc;
                    // p0 starts as the zero vector, meaning there is no earlier sample yet, so the
                    // very first sample is not added.
                    if (p0 != new Vector3()) {
                        vertices.Add(p1);
                    }
                    p0 = p1;
                }
                p0 = p1;
                u--;
                // Each pair's exact end point is appended, so the line passes through every marker
                // position on the ground.
                vertices.Add(TerrainTools.GetGroundPosition(BiarcInterpolation.Interpolate(a[0], a[1], 1)));
            }
        }
        /// <summary>
        /// Snaps every marker onto the ground. Moving them sets their hasChanged flags, so the next
        /// UpdateBiarchChain rebuilds.
        /// </summary>
        public void UpdateMarkers() {
            for(int i = 0; i < markers.childCount; i++) {
                Marker m = GetMarker(i);
                m.transform.position = TerrainTools.GetGroundPosition(m.transform.position);
            }
        }
        /// <summary>
        /// Computes a pair of arcs between each marker and the next one.
        /// When the road is closed the last marker is also joined back to the first one.
        /// Returns true when the chain was rebuilt.
        /// </summary>
        public bool UpdateBiarchChain() {
            // The root flag is read and cleared before the null check, so it is used up even when
            // there is no Markers transform.
            bool changed = transform.hasChanged;
            transform.hasChanged = false;
            if(!markers) {
                return false;
            }
            changed |= markers.hasChanged;
            markers.hasChanged = false;
            foreach (Transform m in markers) {
                changed |= m.hasChanged;
                m.hasChanged = false;
            }
            // Keeps the cached chain unless something moved or the chain is empty.
            if (biarcChain.Count > 0 && !changed) {
                return false;
            }
            biarcChain.Clear();
            double mlength = 0;
            for (int i = 0; i < markers.childCount - (closed ? 0 : 1); i++) {
                int j = i + 1;
                if (j == markers.childCount)
                    j = 0;
                Transform a = markers.GetChild(i);
                Vector3 p1 = new Vector3(a.position.x, 0, a.position.z);
                Vector3 p1Dir = Quaternion.Euler(0, a.rotation.eulerAngles.y, 0) * Vector3.right;
                Transform b = markers.GetChild(j);
                Vector3 p2 = new Vector3(b.position.x, 0, b.position.z);
                Vector3 p2Dir = Quaternion.Euler(0, b.rotation.eulerAngles.y, 0) * Vector3.right;
                Arc arc1, arc2;
                BiarcInterpolation.ComputeArcs(out arc1, out arc2, p1, p1Dir, p2, p2Dir);
                mlength += arc1.m_arcLen + arc2.m_arcLen;

                // m_left uses the same cross-product side test as the width flip in
                // CreateBaseMeshQuad: a less-than-zero test for arc1 from the start marker, and a
                // greater-than-zero test for arc2 looking back from the end marker.
                Vector3 dir = p1 + a.right;
                arc1.m_left = ((dir.x - p1.x) * (arc1.m_center.z - p1.z)
                    - (dir.z - p1.z) * (arc1.m_center.x - p1.x) < 0 && arc1.m_radius != 0);
                dir = p2 - b.right;
                arc2.m_left = ((dir.x - p2.x) * (arc2.m_center.z - p2.z)
                    - (dir.z - p2.z) * (arc2.m_center.x - p2.x) > 0 && arc2.m_radius != 0);
                biarcChain.Add(new Arc[] { arc1, arc2 });
            }
            // Stores the summed arc length and syncs segments.width, so the segment layout matches
            // the rebuilt chain.
            length = (float)mlength;
            segments.width = width;
            return true;
        }
        /// <summary>
        /// True only when the selected marker has a next marker, which wraps on a closed road, and
        /// that marker's straight flag is off.
        /// </summary>
        public bool CanConvertToStraight() {
            Marker next = GetNextMarker();
            if (next != null) {
                if (!next.straight) {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Returns null when Markers is missing or the index is out of range. Otherwise it adds a
        /// Marker component to the child if it has none.
        /// </summary>
        public Marker GetMarker(int index = -1) {
            Marker m = null;
            if (index == -1) {
                index = selectedMarker;
            }
            if (markers != null && index >= 0 && index < markers.childCount) {
                GameObject g = markers.GetChild(index).gameObject;
                m = g.GetComponent<Marker>();
                if (m == null) {
                    m = g.AddComponent<Marker>();
                }
            }
            return m;
        }
        /// <summary>
        /// Unlike GetMarker, this neither checks that Markers exists nor adds a missing component.
        /// It wraps to the first marker only when the road is closed.
        /// </summary>
        public Marker GetNextMarker(int index = -1) {
            if (index == -1) {
                index = selectedMarker;
            }
            if (index == -1) {
                return null;
            }
            index++;
            if (index == markers.childCount) {
                if (closed) {
                    index = 0;
                } else {
                    return null;
                }
            }
            GameObject g = markers.GetChild(index).gameObject;
            return g.GetComponent<Marker>();
        }
        /// <summary>
        /// Mirrors GetNextMarker: stepping below index 0 wraps to the last marker on a closed road
        /// and returns null on an open one.
        /// </summary>
        public Marker GetPrevMarker(int index = -1) {
            if (index == -1) {
                index = selectedMarker;
            }
            if (index == -1) {
                return null;
            }
            index--;
            if (index < 0) {
                if (closed) {
                    index = markers.childCount - 1;
                } else {
                    return null;
                }
            }
            GameObject g = markers.GetChild(index).gameObject;
            return g.GetComponent<Marker>();
        }
        /// <summary>
        /// In these height routines the markers parameter is a list of ControlPoints and hides the
        /// Transform property of the same name. The routine picked returns the base height plus
        /// tilt. An unmatched method returns 0.
        /// </summary>
        public float GetRoadHeight(ref List<ControlPoint> controlPoints, 
            ref List<ControlPoint> markers, float position, bool isLeft) {
            switch (elevationMethod) {
                case ProRoad.ElevationMethod.CURVE:
                    return GetRoadHeightCurve(ref controlPoints, ref markers, position, isLeft);
                case ProRoad.ElevationMethod.BIARC:
                    return GetRoadHeightBiarc(ref controlPoints, ref markers, position, isLeft);
                case ProRoad.ElevationMethod.EASEIN:
                    return GetRoadHeightEaseIn(ref controlPoints, ref markers, position, isLeft);
            }
            return 0;
        }
        /// <summary>
        /// Every span that contains position is evaluated and the last match wins. A position on a
        /// shared distance matches two spans, but both ease curves give that shared height there.
        /// Outside all spans the base height stays 0.
        /// </summary>
        float GetRoadHeightEaseIn(ref List<ControlPoint> controlPoints,
            ref List<ControlPoint> markers, float position, bool isLeft) {
            float elevation = 0;
            for (int i = 0; i < controlPoints.Count - 1; i++) {
                if (controlPoints[i].distance <= position && controlPoints[i + 1].distance >= position) {
                    AnimationCurve ac = AnimationCurve.EaseInOut(controlPoints[i].distance,
                        controlPoints[i].position.y + controlPoints[i].heightOffset,
                        controlPoints[i + 1].distance,
                        controlPoints[i + 1].position.y + controlPoints[i + 1].heightOffset);
                    elevation = ac.Evaluate(position);
                }
            }
            // Tilt eases between the two bracketing marker points by the fraction dp. With markers
            // at distances 0 and 100 and position 25, dp is 0.25, and the left or right tilt is
            // added to the height.
            for (int i = 0; i < markers.Count - 1; i++) {
                if (markers[i].distance <= position && markers[i + 1].distance >= position) {
                    float dp = (position - markers[i].distance)
                        / (markers[i + 1].distance - markers[i].distance);
                    if (isLeft) {
                        AnimationCurve ac = AnimationCurve.EaseInOut(0,
                            markers[i].leftTilt, 1, markers[i + 1].leftTilt);
                        elevation += ac.Evaluate(dp);
                    } else {
                        AnimationCurve ac = AnimationCurve.EaseInOut(0,
                            markers[i].rightTilt, 1, markers[i + 1].rightTilt);
                        elevation += ac.Evaluate(dp);
                    }
                    break;
                }
            }
            return elevation;
        }

        /// <summary>
        /// Each span is fitted as a biarc in the (distance, height) plane, with both tangents along
        /// +distance, so each span leaves and arrives level. The z of the interpolated point is the
        /// height.
        /// </summary>
        float GetRoadHeightBiarc(ref List<ControlPoint> controlPoints,
            ref List<ControlPoint> markers, float position, bool isLeft) {
            float elevation = 0;
            for (int i = 0; i < controlPoints.Count - 1; i++) {
                if (controlPoints[i].distance <= position && controlPoints[i + 1].distance >= position) {
                    Arc arc1, arc2;
                    BiarcInterpolation.ComputeArcs(out arc1, out arc2, new Vector3(
                        controlPoints[i].distance, 0,
                        controlPoints[i].position.y + controlPoints[i].heightOffset), Vector3.right,
                        new Vector3(controlPoints[i + 1].distance, 0,
                        controlPoints[i + 1].position.y + controlPoints[i + 1].heightOffset), Vector3.right);
                    float dp = (position - controlPoints[i].distance)
                        / (controlPoints[i + 1].distance - controlPoints[i].distance);
                    elevation = BiarcInterpolation.Interpolate(arc1, arc2, dp).z;
                }
            }
            for (int i = 0; i < markers.Count - 1; i++) {
                if (markers[i].distance <= position && markers[i + 1].distance >= position) {
                    float dp = (position - markers[i].distance)
                        / (markers[i + 1].distance - markers[i].distance);
                    if (isLeft) {
                        AnimationCurve ac = AnimationCurve.EaseInOut(0,
                            markers[i].leftTilt, 1, markers[i + 1].leftTilt);
                        elevation += ac.Evaluate(dp);
                    } else {
                        AnimationCurve ac = AnimationCurve.EaseInOut(0,
                            markers[i].rightTilt, 1, markers[i + 1].rightTilt);
                        elevation += ac.Evaluate(dp);
                    }
                    break;
                }
            }
            return elevation;
        }

        /// <summary>
        /// Builds one curve with a key at every control point's distance and height plus offset on
        /// each call, then adds the eased tilt the same way as the other two methods.
        /// </summary>
        float GetRoadHeightCurve(ref List<ControlPoint> controlPoints,
            ref List<ControlPoint> markers, float position, bool isLeft) {
            AnimationCurve ac = new AnimationCurve();
            foreach(ControlPoint pm in controlPoints) {
                ac.AddKey(pm.distance, pm.position.y + pm.heightOffset);
            }
            float elevation = ac.Evaluate(position);
            for (int i = 0; i < markers.Count - 1; i++) {
                if (markers[i].distance <= position && markers[i + 1].distance >= position) {
                    float dp = (position - markers[i].distance)
                        / (markers[i + 1].distance - markers[i].distance);
                    if (isLeft) {
                        AnimationCurve acx = AnimationCurve.EaseInOut(0,
                            markers[i].leftTilt, 1, markers[i + 1].leftTilt);
                        elevation += acx.Evaluate(dp);
                    } else {
                        AnimationCurve acx = AnimationCurve.EaseInOut(0,
                            markers[i].rightTilt, 1, markers[i + 1].rightTilt);
                        elevation += acx.Evaluate(dp);
                    }
                    break;
                }
            }
            return elevation;
        }
        /// <summary>
        /// The sibling index sets the new marker's place along the road, and worldPositionStays
        /// keeps the given position.
        /// </summary>
        public void AddMarker(Vector3 position, int index) {
            GameObject gameObject = new GameObject("Marker");
            gameObject.AddComponent<Marker>();
            gameObject.transform.position = position;
            gameObject.transform.SetParent(markers, true);
            gameObject.transform.SetSiblingIndex(index);
            Marker next = GetNextMarker(index);
            if (next) {
                // LookAt points +Z at the next marker. Adding 270 degrees of yaw turns the
                // marker's X axis, which the arc code uses as the travel direction, to face that
                // marker. Only yaw is kept.
                gameObject.transform.LookAt(next.transform);
                gameObject.transform.rotation = Quaternion.Euler(0,
                    gameObject.transform.rotation.eulerAngles.y + 270, 0);
            } else if(index > 0) {
                Marker prev = GetPrevMarker(index);
                if(prev) {
                    gameObject.transform.rotation = prev.transform.rotation;
                }
            }
            selectedMarker = -1;
        }
        /// <summary>
        /// Fills Bezier handles for the height profile, treating each control point as (distance,
        /// height plus offset). Every span from point i to i+1 uses the neighbours i-1 and i+2.
        /// </summary>
        public void CreateElevation(ref List<ControlPoint> controlPoints) {
            if (controlPoints.Count < 2) {
                return;
            }
            int[,] indices = new int[controlPoints.Count - 1, 4];
            // With two points, both neighbours repeat the span's own end points.
            if (controlPoints.Count == 2) {
                indices[0, 0] = 0; indices[0, 1] = 0;
                indices[0, 2] = 1; indices[0, 3] = 1;
            } else {
                // An open road repeats the end point for the missing neighbour. A closed road
                // wraps, skipping the duplicate end point: with 4 points plus the duplicate, span
                // 0 uses 3,0,1,2 and span 3 uses 2,3,4,1.
                for (int i = 0; i < controlPoints.Count - 1; i++) {
                    if (i == 0) {
                        indices[i, 0] = !closed ? 0 : controlPoints.Count - 2;
                        indices[i, 1] = 0; indices[i, 2] = 1; indices[i, 3] = 2;
                    } else if (i == controlPoints.Count - 2) {
                        indices[i, 0] = controlPoints.Count - 3;
                        indices[i, 1] = controlPoints.Count - 2;
                        indices[i, 2] = controlPoints.Count - 1;
                        indices[i, 3] = !closed ? controlPoints.Count - 1 : 1;
                    } else {
                        indices[i, 0] = i - 1; indices[i, 1] = i;
                        indices[i, 2] = i + 1; indices[i, 3] = i + 2;
                    }
                }
            }
            // indices.Length / 4 is the number of spans, one fewer than the number of points.
            for (int i = 0; i < indices.Length / 4; i++) {
                Vector2 r0, r1;
                Vector2 p0 = new Vector2(controlPoints[indices[i, 0]].distance,
                    controlPoints[indices[i, 0]].position.y + controlPoints[indices[i, 0]].heightOffset);
                Vector2 p1 = new Vector2(controlPoints[indices[i, 1]].distance,
                    controlPoints[indices[i, 1]].position.y + controlPoints[indices[i, 1]].heightOffset);
                Vector2 p2 = new Vector2(controlPoints[indices[i, 2]].distance,
                    controlPoints[indices[i, 2]].position.y + controlPoints[indices[i, 2]].heightOffset);
                Vector2 p3 = new Vector2(controlPoints[indices[i, 3]].distance,
                    controlPoints[indices[i, 3]].position.y + controlPoints[indices[i, 3]].heightOffset);
                // Across the seam of a closed road the neighbour lies a full length away.
                if (indices[i, 0] > indices[i, 1]) p0.x -= controlPoints[controlPoints.Count - 1].distance;
                if (indices[i, 3] < indices[i, 2]) p3.x += controlPoints[controlPoints.Count - 1].distance;
                calcControlPoints(p0, p1, p2, p3, out r0, out r1);
                // Point i holds the cubic for the span after it: its ends and the two handles. The
                // last point gets none.
                controlPoints[i].p1 = p1; controlPoints[i].c1 = r0;
                controlPoints[i].c2 = r1; controlPoints[i].p2 = p2;
            }
        }
        /// <summary>
        /// Places each handle along the chord between the neighbours, scaled by squared chord
        /// lengths. With equal spacing, r01 is 0.5 and c1 = p1 + (p2 - p0) / 4. When p0 equals p1
        /// (an open end), r01 is 1 and c1 lands halfway from p1 to p2.
        /// </summary>
        private void calcControlPoints(Vector2 p0, Vector2 p1, Vector2 p2, Vector2 p3,
            out Vector2 c1, out Vector2 c2) {
            float d01 = (p1.x - p0.x) * (p1.x - p0.x) + (p1.y - p0.y) * (p1.y - p0.y);
            float d12 = (p2.x - p1.x) * (p2.x - p1.x) + (p2.y - p1.y) * (p2.y - p1.y);
            float d23 = (p3.x - p2.x) * (p3.x - p2.x) + (p3.y - p2.y) * (p3.y - p2.y);
            float r01 = d12 / (d01 + d12);
            float r12 = d12 / (d12 + d23);
            c1.x = (p2.x - p0.x) / 2f * r01 + p1.x;
            c1.y = (p2.y - p0.y) / 2f * r01 + p1.y;
            c2.x = p2.x - (p3.x - p1.x) / 2f * r12;
            c2.y = p2.y - (p3.y - p1.y) / 2f * r12;
        }
        /// <summary>
        /// Segment 0 is treated as the base segment. Nothing changes when the list is empty.
        /// </summary>
        public void SetBaseMaterial(Material material) {
            if(segments.segments.Count > 0) {
                segments.segments[0].material = material;
            }
        }
        /// <summary>
        /// Cuts the length into round(length / width) equal units, at least one. Length 100 and
        /// width 12 give 8 units of 12.5, and mesh i covers GetLength(i) of them. Entries are
        /// copied out, changed and stored back into the list.
        /// </summary>
        public SegmentFlatness[] GetFlatnessMap() {
            float start = 0;
            int segmentCount = Mathf.Max(1, Mathf.RoundToInt(m_length / m_width));
            float segmentDistance = m_length / segmentCount;
            float distance = 0;
            int meshCount = segments.GetMeshCount();
            List<SegmentFlatness> map = new List<SegmentFlatness>();
            for (int i = 0; i < meshCount; i++) {
                int l = segments.GetLength(i);
                distance += segmentDistance * l;
                SegmentFlatness flatnessData = new SegmentFlatness();
                flatnessData.start = start;
                flatnessData.end = distance;
                Segment s = segments.segments[segments.GetType(i)];
                flatnessData.mode = s.surfaceMode;
                // A SINGLE mesh has the same flatness at both ends and also sets the end of a
                // TRANSITION just before it.
                if (flatnessData.mode == Segment.SurfaceMode.SINGLE) {
                    flatnessData.startFlatness = s.flatness;
                    flatnessData.endFlatness = s.flatness;
                    flatnessData.startShoulderFlatness = s.shoulderFlatness;
                    flatnessData.endShoulderFlatness = s.shoulderFlatness;
                    if(map.Count > 0) {
                        SegmentFlatness prevFlatnessData = map[map.Count - 1];
                        if(prevFlatnessData.mode == Segment.SurfaceMode.TRANSITION) {
                            prevFlatnessData.endFlatness = flatnessData.startFlatness;
                            prevFlatnessData.endShoulderFlatness = flatnessData.startShoulderFlatness;
                            map[map.Count - 1] = prevFlatnessData;
                        }
                    }
                } else {
                    // A TRANSITION starts from the previous entry's end values. Its own end is
                    // filled in when a SINGLE follows.
                    if(map.Count > 0) {
                        SegmentFlatness prevFlatnessData = map[map.Count - 1];
                        flatnessData.startFlatness = prevFlatnessData.endFlatness;
                        flatnessData.startShoulderFlatness = prevFlatnessData.endShoulderFlatness;
                    }
                }
                map.Add(flatnessData);
                start = distance;
            }
            // On a closed road a TRANSITION at either end takes its missing values across the seam
            // from the other end of the map.
            if(closed && map.Count > 0) {
                int first = 0, last = map.Count - 1;
                SegmentFlatness firstFlatness = map[first];
                if(firstFlatness.mode == Segment.SurfaceMode.TRANSITION) {
                    firstFlatness.startFlatness = map[last].endFlatness;
                    firstFlatness.startShoulderFlatness = map[last].endShoulderFlatness;
                    map[first] = firstFlatness;
                }
                SegmentFlatness lastFlatness = map[last];
                if (lastFlatness.mode == Segment.SurfaceMode.TRANSITION) {
                    lastFlatness.endFlatness = map[first].startFlatness;
                    lastFlatness.endShoulderFlatness = map[first].startShoulderFlatness;
                    map[last] = lastFlatness;
                }
            }
            return map.ToArray();
        }
    }
}
