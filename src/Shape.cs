/*
 * Builds a 2D mesh from a polygon outline and deforms it on every physics step, moving between a
 * rest shape and a precomputed inflated shape, while placing pooled border and outline objects
 * along its edges. One of the two create overloads must run first. It centers the shape through
 * positionShape and fills vertices2D and indexes, either from a triangulation supplied by the
 * caller or by ear clipping optionally refined with interior grid points and a Delaunay pass, and
 * createMesh then builds the mesh, the per-vertex rest and inflated targets, the two push
 * colliders and contourIndexes. Start fills indexChunk and the per-theme border sizes. FixedUpdate
 * then moves each vertex toward its inflated target while GameController.instance.holding is true,
 * springs it back toward rest otherwise, writes the positions into the mesh and refreshes the
 * borders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using GAF;
using GAF.Assets;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// vertices2D, deflatedVertices, inflatedVertices, attached and speeds are index-aligned, one entry
/// per mesh vertex, and every stored point is relative to (xCenter, yCenter) in the parent's space;
/// the vertex count must not change after createMesh because vertices3D and the mesh keep that
/// length.
/// </summary>
public class Shape : MonoBehaviour
{

    #region Structs
    /// <summary>
    /// Describes one outline edge as seen from a single vertex; createMesh builds one per edge and
    /// weights each edge's normal by its distance and length.
    /// </summary>
    public struct EDGE
    {
        /// <summary>
        /// Distance from the vertex to the nearest point of the edge segment, clamped to the
        /// segment's ends.
        /// </summary>
        public float dist;
        public Vector2 closest;
        public int indexVertex; //this is the vertex before the closest point on the segment
        public float length;
        /// <summary>
        /// Unit left-hand normal of the edge, which points outward when the outline runs clockwise.
        /// </summary>
        public Vector2 normal;
    }

    /// <summary>
    /// Triangle stored by corner positions rather than indexes; create recovers indexes by exact
    /// position equality against vertices2D.
    /// </summary>
    public struct TRIANGLE
    {
        public Vector2 p1;
        public Vector2 p2;
        public Vector2 p3;
    }
    #endregion

    public List<Vector2> contours = new List<Vector2>(); //default contours, polygon is made of this vertices
    public List<Vector2> vertices2D = new List<Vector2>(); //vertices from delaunay, all points needed use the same points
    public List<Vector2> deflatedVertices = new List<Vector2>(); //default contour poins for the walls inflating
    public List<Vector2> inflatedVertices = new List<Vector2>(); //same as deflated but after being influences by the nearest objects 
    /// <summary>
    /// Per-vertex flag read only while not holding: a flagged vertex eases back one third of the
    /// way to its rest position per step and clears the shared spring velocity.
    /// </summary>
    public List<bool> attached = new List<bool>();

    /// <summary>
    /// Triangle list for the mesh: three entries per triangle, each an index into vertices2D.
    /// </summary>
    public List<int> indexes = new List<int>();

    public float size = 50;
    public Material material;
    public PushCollider pushCollider;
    public PushCollider beardPushCollider;

    /// <summary>
    /// z = 0 copy of vertices2D that updateShape writes into the mesh each step.
    /// </summary>
    private Vector3[] vertices3D;
    private Mesh msh;
    /// <summary>
    /// For each outline point, its index in vertices2D, found by value after any reordering;
    /// IndexOf gives -1 for a point with no exact match.
    /// </summary>
    public int[] contourIndexes;
    /// <summary>
    /// Displacement stored for each vertex in the latest step.
    /// </summary>
    public List<Vector2> speeds;

    private List<TRIANGLE> triangles = new List<TRIANGLE>();
	private MeshFilter filter;
    /// <summary>
    /// One velocity shared by all vertices: in the spring-back loop each vertex's step carries
    /// 0.945 of the previous vertex's step, across frames too from the last vertex, unless a pinned
    /// vertex resets it to zero.
    /// </summary>
    private Vector2 globalSpeed = Vector2.zero;
	/// <summary>
	/// Half the larger bounding-box extent, set in createMesh.
	/// </summary>
	private float maxDist;
	/// <summary>
	/// Bounding-box center in the parent's space; every stored point is relative to it.
	/// </summary>
	public float xCenter;
	public float yCenter;
	/// <summary>
	/// Bounding box of the creation points, filled by positionShape.
	/// </summary>
	public float xLowest;
	public float xHighest;
	public float yLowest;
	public float yHighest;
	/// <summary>
	/// Consecutive FixedUpdate steps spent holding, reset to 0 on each step without holding, while
	/// deflateTimer counts the opposite way.
	/// </summary>
	public int inflateTimer;
	public int deflateTimer;
	/// <summary>
	/// Counts every step that gets past the far-chunk check in FixedUpdate.
	/// </summary>
	public int timer;

    /// <summary>
    /// addGridPoints tries GRID_WIDTH by GRID_HEIGHT candidate points and scales GRID_SIZE with the
    /// shape size to get their spacing.
    /// </summary>
    private const int GRID_WIDTH = 30;
    private const int GRID_HEIGHT = 60;
    private const float GRID_SIZE = 3.6f;
	private int[,] grid = new int[GRID_WIDTH, GRID_HEIGHT];
	private GameObject[] borders;
	private GameObject[] outlines;
	/// <summary>
	/// Lower-left corner of the candidate grid, 4 units below and left of the bounding box,
	/// relative to the center.
	/// </summary>
	private Vector2 gridStart;
	public Chunk chunk;
	public int indexChunk; //index in GameController.instance.chunks
	private const bool DEBUG_DISPLAY_VERTICES = false;
	private List<GameObject> debugGridPoints = new List<GameObject>();

	public PolygonCollider2D polygonCollider;

    public bool inflateAroundCenter;

    /// <summary>
    /// Size settings for one kind of border piece: width is the world length covered by one texture
    /// repeat, height is the y scale, textureBottomY is the v coordinate of the lower edge, and
    /// snapHalfWidth rounds the repeat count down to half repeats.
    /// </summary>
    public struct BORDER_DATA {
        public bool snapHalfWidth;
        public float width;
        public float height;
        public float textureBottomY;//texture y value for the bottom of the texture
    }
    /// <summary>
    /// Indexed by border tag in updateBorders: 0 bricks, 1 top, 2 side, 3 bottom.
    /// </summary>
    private BORDER_DATA[] borderData = new BORDER_DATA[4];
    /// <summary>
    /// Set once the inflate sound has played, so the deflate sound only follows an inflate.
    /// </summary>
    private bool hasInflated;

    /// <summary>
    /// IndexOf gives -1 when chunk is not in the list; borderData is filled only for buildingTheme
    /// 0 to 3, and any other value leaves all four entries at their zero defaults.
    /// </summary>
    void Start() {
		indexChunk = GameController.instance.chunks.IndexOf(chunk);
        if (GameController.instance.buildingTheme == 0) { //rue
            borderData[0] = new BORDER_DATA {snapHalfWidth = true, width = 3.2f, height=1.6f, textureBottomY=-0f};
            borderData[1] = new BORDER_DATA {snapHalfWidth = false, width = 6.4f, height=1.6f, textureBottomY=-0f};
            borderData[2] = new BORDER_DATA {snapHalfWidth = false, width = 1f, height=0.8f, textureBottomY=-0f};
            borderData[3] = new BORDER_DATA {snapHalfWidth = false, width = 1f, height=0.8f, textureBottomY=-0f};
        } else if (GameController.instance.buildingTheme == 1) { //embranchement
			borderData[0] = new BORDER_DATA {snapHalfWidth = true, width = 3.2f, height=1.6f, textureBottomY=-0f};
			borderData[1] = new BORDER_DATA {snapHalfWidth = false, width = 6.4f, height=1.6f, textureBottomY=-0f};
            borderData[2] = new BORDER_DATA {snapHalfWidth = false, width = 6.4f, height=0.8f, textureBottomY=-0f};
            borderData[3] = new BORDER_DATA {snapHalfWidth = false, width = 3.2f, height=0.8f, textureBottomY=-0f};
        } else if (GameController.instance.buildingTheme == 2) { //showroom
            borderData[0] = new BORDER_DATA {snapHalfWidth = true, width = 6.4f, height=1.6f, textureBottomY=-0f};
            borderData[1] = new BORDER_DATA {snapHalfWidth = true, width = 6.4f, height=1.6f, textureBottomY=-0f};
            borderData[2] = new BORDER_DATA {snapHalfWidth = false, width = 3.2f, height=0.8f, textureBottomY=-0f};
            borderData[3] = new BORDER_DATA {snapHalfWidth = false, width = 3.2f, height=0.8f, textureBottomY=-0f};
        } else if (GameController.instance.buildingTheme == 3) { //immeuble
			borderData[0] = new BORDER_DATA {snapHalfWidth = true, width = 6.4f, height=1.6f, textureBottomY=-0f};
            borderData[1] = new BORDER_DATA {snapHalfWidth = false, width = 6.4f, height=0.8f, textureBottomY=-0f};
            borderData[2] = new BORDER_DATA {snapHalfWidth = false, width = 6.4f, height=0.8f, textureBottomY=-0f};
            borderData[3] = new BORDER_DATA {snapHalfWidth = false, width = 6.4f, height=0.8f, textureBottomY=-0f};
        }
    }

    /// <summary>
    /// Cancels inflation for some vertices by setting their inflated target equal to their rest
    /// position, which FixedUpdate skips while holding. A vertex is cancelled when its parent-space
    /// y, taken from the rest position, lies within 0.2 of -chunk.template.top or of -4.8 (3 times
    /// 1.6), or when its world position lies within 1 unit of any point of any tile in the chunk.
    /// </summary>
    public void checkTilesProximity() {
        for (int i = 0; i < vertices2D.Count; i++) {
			if (Mathf.Abs((yCenter + deflatedVertices[i].y) - (-chunk.template.top)) < 0.2f ||
				Mathf.Abs((yCenter + deflatedVertices[i].y) - (-(3 * 1.6f))) < 0.2f)
            {
                inflatedVertices[i] = deflatedVertices[i];
                continue;
            }
            // The break only leaves the current tile's points; the remaining tiles are still
            // scanned, which can only assign the same value again.
            for (int j = 0; j < chunk.tiles.Count; j++) {
                Vector3 tilePos = chunk.tiles[j].transform.position;
                foreach (Vector2 pt in chunk.tiles[j].points) {
                    Vector2 vertexToTilePoint = (new Vector2(tilePos.x, tilePos.y) + pt) - (new Vector2(xCenter + this.chunk.transform.position.x, yCenter + this.chunk.transform.position.y) + deflatedVertices[i]);
                    if (vertexToTilePoint.magnitude < 1.0f) {
                        inflatedVertices[i] = deflatedVertices[i];
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Converts a center-relative point to world space by plain addition of the center and the
    /// chunk position, so chunk rotation and scale are not applied.
    /// </summary>
    Vector2 getAbsolutePointPosition(Vector2 p) {
        return (p + new Vector2(xCenter, yCenter)) + new Vector2(chunk.transform.position.x, chunk.transform.position.y);
    }

    /// <summary>
    /// Maps a point from this shape's center-relative space into otherShape's center-relative space
    /// by way of world space.
    /// </summary>
    Vector2 getPointPositionInOtherShape(Vector2 p, Shape otherShape, Chunk otherChunk) {
        return getAbsolutePointPosition(p) - ((new Vector2(otherShape.xCenter, otherShape.yCenter) + new Vector2(otherChunk.transform.position.x, otherChunk.transform.position.y)));
    }

    /// <summary>
    /// Maps a world-space point into otherShape's center-relative space; FixedUpdate passes this
    /// shape itself to bring push collider points into its own vertex space.
    /// </summary>
    Vector2 getPointPositionInShape(Vector2 p, Shape otherShape, Chunk otherChunk) {
        return (p) - ((new Vector2(otherShape.xCenter, otherShape.yCenter) + new Vector2(otherChunk.transform.position.x, otherChunk.transform.position.y)));
    }

    /// <summary>
    /// Gives the outward push for an outline corner: the normalized average of the left normals of
    /// the incoming and outgoing edges, with length max / 6. sinAngle is the sine of the turn with
    /// its sign flipped, so it is positive on right turns, which are the convex corners of a
    /// clockwise outline. Example: coming up along (0,1) and leaving along (1,0) gives sinAngle 1,
    /// max 18 and an offset of length 3 along (-0.71, 0.71); a straight run gives max 10 and length
    /// about 1.67.
    /// </summary>
    Vector2 contourInflate(Vector2 p, Vector2 prev, Vector2 next) {
        Vector2 toNext = (next - p);
        Vector2 fromPrev = p - prev;
        toNext.Normalize();
        fromPrev.Normalize();
        float max = 10;
        float sinAngle = sign(-fromPrev, Vector2.zero, toNext);
        if (sinAngle > 0) {
            max += sinAngle * 8f;
        }

        if (max < 10) {
            max = 10;
        }
        if (max > 20) {
            max = 20;
        }
        Vector2 normalNext = new Vector2(-toNext.y, toNext.x);
        normalNext.Normalize();
        Vector2 normalPrev = new Vector2(-fromPrev.y, fromPrev.x);
        normalPrev.Normalize();
        // When the two edges reverse direction the normals cancel, Normalize leaves the zero
        // vector, and the corner gets no push.
        Vector2 average = (normalNext + normalPrev) / 2f;
        average.Normalize();
        return average / 6f * max;
    }

    /// <summary>
    /// Builds from a triangulation made elsewhere: triangles holds indexes into v, and contoursInd
    /// lists which points of v form the outline, in order. gridStart is not set here, and the
    /// vertex and index lists are used as given.
    /// </summary>
    public void create(List<Vector2> v, List<int> triangles, List<int> contoursInd, Chunk _chunk, bool inflateCenter = false) {
        positionShape(v, _chunk);
        inflateAroundCenter = inflateCenter;
        for (int i = 0; i < v.Count; i++) {
            // Points are stored relative to the bounding-box center computed just above.
            vertices2D.Add(new Vector2(v[i].x - xCenter, v[i].y - yCenter));
        }
        for (int i = 0; i < triangles.Count; i++) {
            indexes.Add(triangles[i]);
        }
        for (int i = 0; i < contoursInd.Count; i++) {
            contours.Add(vertices2D[contoursInd[i]]);
        }
        createMesh(inflateCenter);

        // One pooled border slot and one outline slot per outline edge; updateBorders fills them
        // lazily.
        borders = new GameObject[contours.Count];
        outlines = new GameObject[contours.Count];
    }

    /// <summary>
    /// Builds from an outline alone: v must list the polygon corners in order, and ear clipping
    /// only accepts corners with a non-positive sign, which on a clockwise outline are the convex
    /// ones.
    /// </summary>
    public void create(List<Vector2> v, Chunk _chunk, bool inflateCenter = false, bool useDelaunay = true) {
        Debug.Log("****** " + _chunk.template.fileName + ": TRIANGULATE SHAPE *******");
        positionShape(v, _chunk);
        inflateAroundCenter = inflateCenter;

		gridStart = new Vector2(xLowest - xCenter - 4, yLowest - yCenter - 4);

        for (int i = 0; i < v.Count; i++) {
            contours.Add(v[i] - new Vector2(xCenter, yCenter));
            vertices2D.Add(new Vector2(contours[i].x, contours[i].y));
        }
        // At this point vertices2D holds only the outline, so this fills the triangles field with
        // ear-clipped triangles that addGridPoints then uses as its inside test.
        triangulate(vertices2D, ref triangles);
        List<TRIANGLE> triangles_copy = new List<TRIANGLE>();
        for (int i = 0; i < triangles.Count; i++) {
            triangles_copy.Add(triangles[i]);
        }

        // With useDelaunay the interior gets extra grid points and is triangulated again;
        // otherwise the ear triangles are kept as they are.
        if (useDelaunay) {
            addGridPoints(xLowest, xHighest, yLowest, yHighest);
            Delaunay delaunay = Delaunay.create(this);

            // Sorting reorders vertices2D, which is why outline points are later located by value
            // through contourIndexes rather than by their original position.
            vertices2D = vertices2D.OrderBy(x => x.x).ToList();

            List<Delaunay.TRIANGLE> dtri = delaunay.Triangulate(ref vertices2D, contours);
            for (int i = 0; i < dtri.Count; i++) {
                // A Delaunay triangle is kept only if its centroid lies inside some ear-clipped
                // (clockwise) triangle or on its edge, since a centroid on an edge that two ears
                // share is inside neither. This drops the triangles that lie outside the outline.
                Vector2 centroid = dtri[i].p1 + dtri[i].p2 + dtri[i].p3;
                centroid /= 3;
                bool inTri = false;
                for (int j = 0; j < triangles_copy.Count; j++) {
                    TRIANGLE ear = triangles_copy[j];
                    if (sign(ear.p1, ear.p2, ear.p3) < 0 && sign(centroid, ear.p1, ear.p2) <= 0 && sign(centroid, ear.p2, ear.p3) <= 0 && sign(centroid, ear.p3, ear.p1) <= 0) {
                        inTri = true;
                        break;
                    }
                }
                // Stepping i back re-checks the element that shifted into the removed slot.
                if (!inTri) {
                    dtri.RemoveAt(i);
                    i--;
                }
            }
            triangles.Clear();
            for (int i = 0; i < dtri.Count; i++) {
                TRIANGLE t = new TRIANGLE();
                t.p1 = dtri[i].p1;
                t.p2 = dtri[i].p2;
                t.p3 = dtri[i].p3;
                triangles.Add(t);
            }
        }

        // Turns each triangle's corners into indexes by the first exact match in vertices2D; a
        // corner with no exact match adds no index, and duplicated positions resolve to the
        // earlier vertex.
        for (int i = 0; i < triangles.Count; i++) {
            for (int j = 0; j < vertices2D.Count; j++) {
                if (triangles[i].p1 == vertices2D[j]) {
                    indexes.Add(j);
                    break;
                }
            }
            for (int j = 0; j < vertices2D.Count; j++) {
                if (triangles[i].p2 == vertices2D[j]) {
                    indexes.Add(j);
                    break;
                }
            }
            for (int j = 0; j < vertices2D.Count; j++) {
                if (triangles[i].p3 == vertices2D[j]) {
                    indexes.Add(j);
                    break;
                }
            }
        }
        createMesh(inflateCenter);

        borders = new GameObject[contours.Count];
        outlines = new GameObject[contours.Count];
    }

    /// <summary>
    /// Sets the chunk and material, takes the bounding box of v starting from ±10000 sentinels, and
    /// moves this object to the box center at z = -2 within its parent. With an empty list the
    /// sentinels cancel and the center is (0, 0).
    /// </summary>
    public void positionShape(List<Vector2> v, Chunk _chunk) {
        chunk = _chunk;
		material = GameController.instance.shapeMaterial;
        xLowest = 10000;
        yLowest = 10000;
        xHighest = -10000;
        yHighest = -10000;

        v.ForEach(item => {
            if (item.x < xLowest) {
                xLowest = item.x;
            }
            if (item.y < yLowest) {
                yLowest = item.y;
            }
            if (item.x > xHighest) {
                xHighest = item.x;
            }
            if (item.y > yHighest) {
                yHighest = item.y;
            }
        });
        xCenter = (xLowest + xHighest) / 2;
        yCenter = (yLowest + yHighest) / 2;

        transform.localPosition = new Vector3(xCenter, yCenter, -2);
    }

    /// <summary>
    /// Maps each vertex to UV by its world x and y divided by a per-theme tile size, so shapes
    /// using the same theme share one continuous texture grid. Example: with theme 0 a vertex at
    /// world x 19 gets u = 2, one repeat every 9.5 units. Any other theme leaves every UV at zero.
    /// The world position is read at call time and updateShape does not recompute UVs, so moving
    /// vertices stretch the texture.
    /// </summary>
    public void setMainTextureScale() {
        Vector2[] uvs = new Vector2[this.vertices3D.Length];
        Vector2 pos = new Vector2(this.transform.position.x, this.transform.position.y);
        for (int i = 0; i < this.vertices3D.Length; i++) {
			if (GameController.instance.buildingTheme == 0) { //rue
                uvs[i] = new Vector2((pos.x + this.vertices3D[i].x) / 9.5f, (pos.y + this.vertices3D[i].y) / 9.5f);
            }
			if (GameController.instance.buildingTheme == 1) { //embranchement
				uvs[i] = new Vector2((pos.x + this.vertices3D[i].x)/13f, (pos.y + this.vertices3D[i].y)/13f);
			}
			if (GameController.instance.buildingTheme == 2) { //showroom
				uvs[i] = new Vector2((pos.x + this.vertices3D[i].x)/30f, (pos.y + this.vertices3D[i].y)/30f);
			}
			if (GameController.instance.buildingTheme == 3) { //immeuble
				uvs[i] = new Vector2((pos.x + this.vertices3D[i].x)/16f, (pos.y + this.vertices3D[i].y)/16f);
			}
        }
        this.msh.uv = uvs;
    }

    /// <summary>
    /// Creates the mesh and its renderer, then derives each vertex's inflated target from the rest
    /// outline. Outline corners get the contourInflate push, and points off the outline either move
    /// away from the center (inflateAroundCenter) or along a weighted blend of edge normals.
    /// Finally it creates the two push colliders and fills contourIndexes. vertices2D, indexes,
    /// contours and material must already be set, as create does.
    /// </summary>
    private void createMesh(bool inflateCenter) {
        Vector2[] vertices = vertices2D.ToArray();
        vertices3D = new Vector3[vertices.Length];
        for (int i = 0; i < vertices.Length; i++) {
            vertices3D[i] = new Vector3(vertices[i].x, vertices[i].y, 0);
		}
        this.msh = new Mesh();
        msh.vertices = vertices3D;
        msh.triangles = this.indexes.ToArray();

        msh.RecalculateNormals();
        msh.RecalculateBounds();
        this.setMainTextureScale();

        gameObject.AddComponent(typeof(MeshRenderer));

        filter = gameObject.AddComponent(typeof(MeshFilter)) as MeshFilter;
        filter.mesh = msh;

        MeshRenderer renderer = GetComponent<MeshRenderer>();
        renderer.material = material;
        material.SetTexture("_MainTex", GameController.instance.wallTextures[GameController.instance.theme]);
        renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        renderer.receiveShadows = false;
        renderer.useLightProbes = false;
        renderer.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
   
        // Rest and inflated lists start as copies of the current positions, so any vertex that
        // gets no push below keeps its inflated target equal to its rest position.
        for (int i = 0; i < vertices2D.Count; i++) {
            deflatedVertices.Add(vertices2D[i]);
            inflatedVertices.Add(vertices2D[i]);
            attached.Add(false);
        }

        for (int i = 0; i < vertices2D.Count; i++) {
            int contourPoint = this.getContourPointFromVertex(vertices2D[i]);
            if (contourPoint >= 0) {
                Vector2 p = contours[contourPoint];
                Vector2 next = contours[(contourPoint + 1) % contours.Count];
                int indexPrev = contourPoint - 1;
                if (indexPrev < 0) {
                    indexPrev = contours.Count - 1;
                }
                Vector2 prev = contours[indexPrev];
                inflatedVertices[i] += contourInflate(p, prev, next);
            }

            Vector2 dir = Vector2.zero;
            int indexVertex = 0;
            // dist is 0 for points on the outline, so the two pushes below only apply to interior
            // points, and outline corners keep only the contourInflate offset.
            float dist = this.minimumDistanceToAnEdge(vertices2D[i], ref dir, ref indexVertex);

            Vector2 dir_max = Vector2.zero;
            float dist_max = this.maximumDistanceToAnEdge(vertices2D[i], ref dir_max);
            // Radial mode: the push shrinks with distance from the center. Example: maxDist 10 and
            // a point at (5, 0) give power 1.1 - 5/25 = 0.9 and an offset of (0.9, 0) + (1.8, 0) =
            // (2.7, 0). The continue skips the edge-normal mode.
            if (this.inflateAroundCenter) {
                if (dist > 0) {
                    maxDist = xHighest - xCenter > yHighest - yCenter ? xHighest - xCenter : yHighest - yCenter;
                    Vector2 point = vertices2D[i];
                    float mag = point.magnitude;
                    float power = 1.1f - mag / (maxDist * 2.5f);

                    Vector2 dirCenter = point;
                    dirCenter.Normalize();
                    inflatedVertices[i] = inflatedVertices[i] + (dirCenter * power + point * power / 2.5f);
                }
                continue;
            }

            float averageDistance = 0;
            float averageSize = 0;

            // Each edge's normal is weighted by how close the vertex is compared with its average
            // distance to all edges, and by how long the edge is compared with the average edge
            // length, so near, long walls dominate. Example: an edge at distance 1 of average
            // length, with an average distance of 4, contributes 0.75 of its unit normal; edges at
            // or beyond the average distance contribute nothing.
            List<EDGE> edges = new List<EDGE>();
            for (int j = 0; j < contours.Count; j++) {
                int indexNext = (j + 1) % contours.Count;
                Vector2 e1 = contours[j];
                Vector2 e2 = contours[indexNext];
                Vector2 closest = Shape.closestPointToLine(vertices2D[i], e1, e2, false);
                EDGE edge;
                edge.dist = Shape.distPointToLine(vertices2D[i], e1, e2, false);
                edge.indexVertex = j; //this is the vertex before the closest point on the segment
                edge.closest = closest;
                edge.length = (e2 - e1).magnitude;
                edge.normal = Normal(e1, e2);
                edges.Add(edge);

                averageSize += (e2 - e1).magnitude;
                averageDistance += Shape.distPointToLine(vertices2D[i], e1, e2, false);
            }
            averageSize /= contours.Count;
            averageDistance /= contours.Count;

            edges = edges.OrderBy(x => x.dist).ToList<EDGE>();

            float sumDistance = 0;
            sumDistance = edges[0].dist + edges[1].dist;
            
            Vector2 direction = Vector2.zero;
            for (int j = 0; j < edges.Count; j++) {
                Vector2 normal = edges[j].normal;
                float dist_edge = edges[j].dist;
                if (dist_edge > averageDistance) {
                    dist_edge = averageDistance;
                }
                float distFactor = 1 - (dist_edge / averageDistance);
                float size_edge = edges[j].length;
                if (size_edge > averageSize) {
                    size_edge = averageSize;
                }
                float sizeFactor = (size_edge / averageSize);
                normal *= distFactor * sizeFactor;
                direction += normal;
            }

            if (dist > 0) {
                maxDist = xHighest - xCenter > yHighest - yCenter ? xHighest - xCenter : yHighest - yCenter;
                // The displacement uses only the direction, capped at a length of 2.5.
                Vector2 dirFinal = direction;
                if (dirFinal.magnitude > 2.5f) {
                    dirFinal.Normalize();
                    dirFinal *= 2.5f;
                }
                inflatedVertices[i] += dirFinal;
            }
        }
        // Starts every stored step at zero, one entry per vertex.
        speeds = new List<Vector2>(new Vector2[vertices2D.Count]);

        // Two push colliders are parented at the shape center, one initialised as CHARACTER and
        // one as BEARD; FixedUpdate reads the soft vertices and contour points of the CHARACTER
        // one.
        GameObject pushCol = GameObject.Instantiate(GameController.instance.pushCollider_pref) as GameObject;
        pushCollider = pushCol.GetComponent<PushCollider>();
        pushCollider.transform.parent = this.transform;
        pushCollider.transform.localPosition = new Vector3(0, 0, -2);
        pushCollider.init(this, PushCollider.SOURCE.CHARACTER);
        
        GameObject pushColBeard = GameObject.Instantiate(GameController.instance.pushCollider_pref) as GameObject;
        beardPushCollider = pushColBeard.GetComponent<PushCollider>();
        beardPushCollider.transform.parent = this.transform;
        beardPushCollider.transform.localPosition = new Vector3(0, 0, -2);
        beardPushCollider.init(this, PushCollider.SOURCE.BEARD);

        
        // Built after any sorting; FixedUpdate and updateBorders use it to find the moving vertex
        // behind each outline point.
        this.contourIndexes = new int[contours.Count];
        for (int i = 0; i < contours.Count; i++) {
            contourIndexes[i] = vertices2D.IndexOf(contours[i]);
        }
    }

	/// <summary>
	/// Wraps an angle in radians into [-π, π] by whole turns. Example: 4 becomes 4 - 2π ≈ -2.28.
	/// </summary>
	public static float minimumAngle(float a) {
		while (a < -Mathf.PI) {
			a += Mathf.PI * 2;
		}
		while (a > Mathf.PI) {
			a -= Mathf.PI * 2;
		}
		return a;
	}

	/// <summary>
	/// Tests the segment from p to p + dir * maxDist against the outline edges in order and returns
	/// the first hit in that order, which need not be the nearest. With no hit it returns dir *
	/// maxDist.
	/// </summary>
	private Vector2 rayCast(Vector2 p, Vector2 dir, float maxDist = 300) {
		Vector2 end = p + dir * maxDist;
		Vector2 pc = Vector2.zero;
		Vector2 pcn = Vector2.zero;
		for (int i = 0; i < contours.Count; i++) {
			pc = contours[i];
			pcn = contours[(i + 1) % contours.Count];
			Vector2 inter = intersectionSegments(p.x, p.y, end.x, end.y, pc.x, pc.y, pcn.x, pcn.y);
			if (inter != new Vector2(-10000, -10000)) {
				return inter;
			}
		}
		return dir * maxDist;
	}

	/// <summary>
	/// Intersects the infinite lines through the two segments with the determinant formula, then
	/// rejects points outside the segments; parallel lines and misses both return the sentinel
	/// (-10000, -10000), which callers compare against.
	/// </summary>
	public Vector2 intersectionSegments(float x1, float y1, float x2, float y2, float x3, float y3, float x4, float y4) {
		float d = (x1 - x2) * (y3 - y4) - (y1 - y2) * (x3 - x4);
		if (d == 0) {
			return new Vector2(-10000, -10000); //on renvoie un point en dehors de l'ecran
		}
		float x = ((x3 - x4) * (x1 * y2 - y1 * x2) - (x1 - x2) * (x3 * y4 - y3 * x4)) / d;
		float y = ((y3 - y4) * (x1 * y2 - y1 * x2) - (y1 - y2) * (x3 * y4 - y3 * x4)) / d;
		// A vertical second segment passes every x test, so its y range is checked here.
		if (x3 == x4) { //pc et pcn sont sur la meme altitude (segment d'un contour)
			if (y < Mathf.Min(y1, y2) || y > Mathf.Max(y1, y2)) { //si l'intersection est plus basse ou plus haute que les deux points
				return new Vector2(-10000, -10000);
			}
			//dernier test:
			if (y < Mathf.Min(y3, y4) || y > Mathf.Max(y3, y4)) { //si l'intersection est plus basse ou plus haute que les deux points
				return new Vector2(-10000, -10000);
			}
		}

		Vector2 inter = new Vector2(x, y);
		if (x < Mathf.Min(x1, x2) || x > Mathf.Max(x1, x2)) { //si l'intersection est plus avant ou plus après que les deux points
			return new Vector2(-10000, -10000);
		}
		//dernier test:
		if (x < Mathf.Min(x3, x4) || x > Mathf.Max(x3, x4)) { //si l'intersection est plus avant ou plus après que les deux points
			return new Vector2(-10000, -10000);
		}

		return inter;
	}

    /// <summary>
    /// Chunks two or more past the current one only refresh borders. Otherwise, while holding, each
    /// inflatable vertex moves toward its inflated target, and without holding vertices spring back
    /// to rest with momentum. The mesh and borders are then updated from vertices2D.
    /// </summary>
    void FixedUpdate() {
        if (this.indexChunk >= GameController.instance.currentChunk + 2) {
			updateBorders();
			return;
		}
        timer++;
        
        // inflateTimer is raised at the end of each holding step, so it reads 1 at the start of
        // the second consecutive holding step; the sound plays once per hold, and timer > 2 keeps
        // it quiet during the first two counted steps.
        if (this.inflateTimer == 1 && timer > 2) {
            SoundManager.instance.playSound("inflate", 0.72f, false);
            hasInflated = true;
        }
        // Likewise plays on the second step after a release, but only once an inflate sound has
        // played.
        if (this.deflateTimer == 1 && hasInflated) {
            SoundManager.instance.playSound("deflate", 0.2f, false);
        }
		
        if (GameController.instance.holding) {

            for (int i = 0; i < vertices2D.Count; i++) {
                // Vertices whose target equals their rest position are not inflatable and stay put
                // while holding.
                if (inflatedVertices[i] == deflatedVertices[i]) {
                    continue;
                }

                Vector2 point = inflatedVertices[i];
                // A blend of 3 moves a vertex a third of the remaining way each step: 3 units away
                // becomes 2, then about 1.33.
                float blendSpeed = 3f;
                // In the current chunk, the push collider's two soft vertices jump straight (blend
                // 1) to the collider points, converted into this shape's vertex space.
                if (this.chunk == GameController.instance.chunks[GameController.instance.currentChunk]) {
                    if (i == pushCollider.softVertex1) {
                        point = getPointPositionInShape(new Vector2(pushCollider.point1.transform.position.x, pushCollider.point1.transform.position.y), this, this.chunk);
                        blendSpeed = 1;
                    }
                    if (i == pushCollider.softVertex2) {
                        point = getPointPositionInShape(new Vector2(pushCollider.point2.transform.position.x, pushCollider.point2.transform.position.y), this, this.chunk);
                        blendSpeed = 1;
                    }
                }

                globalSpeed = (point - vertices2D[i]) / blendSpeed;
                speeds[i] = globalSpeed;
                vertices2D[i] += globalSpeed;
            }
            inflateTimer++;
            deflateTimer = 0;
        } else {
            for (int i = 0; i < vertices2D.Count; i++) {
                Vector2 point = vertices2D[i];
                // Damped spring toward rest: the pull is 1/10.5 of the offset and 0.945 of the
                // shared velocity carries over. Example: a vertex 2.1 units out with zero velocity
                // moves 0.2 this step.
                globalSpeed = (deflatedVertices[i] - vertices2D[i]) / 10.5f + globalSpeed * 0.945f;
                speeds[i] = globalSpeed;
                int indexPt1 = -1;
                int indexPt2 = -1;
                // Both collider contour points must be non-negative for them to pin vertices;
                // otherwise the -1 values match no vertex.
                if (this.pushCollider.contourPt1 >= 0 && this.pushCollider.contourPt2 >= 0) {
                    indexPt1 = this.contourIndexes[this.pushCollider.contourPt1];
                    indexPt2 = this.contourIndexes[this.pushCollider.contourPt2];
                }
                // Pinned vertices (attached, at the collider's contour points, or not inflatable)
                // ease back a third of their offset with no momentum, and reset the shared
                // velocity so it does not pass to the next vertex; speeds[i] keeps the spring
                // value computed above.
                if (this.attached[i] || (i == indexPt1 || i == indexPt2) || (inflatedVertices[i] == deflatedVertices[i])) { //if point close to push Collider
                    point = point + (deflatedVertices[i] - vertices2D[i]) / 3;
                    globalSpeed = Vector2.zero;
                } else {
                    point = point + globalSpeed;
                }
                this.vertices2D[i] = point;
            }
            deflateTimer++;
            inflateTimer = 0;
        }
        this.updateShape();
        this.updateBorders();
    }

    /// <summary>
    /// Assumes one debug object per vertex at the same index, with no more objects than vertices.
    /// </summary>
    private void updateDebugGridPoints() {
        for (int i = 0; i < debugGridPoints.Count; i++) {
			debugGridPoints [i].transform.localPosition = new Vector3 (vertices2D [i].x, vertices2D [i].y, -2);
        }
    }

    /// <summary>
    /// Exact position match; returns the first matching outline index or -1.
    /// </summary>
    private int getContourPointFromVertex(Vector2 pt) {
        for (int i = 0; i < contours.Count; i++) {
            if (pt == contours[i]) {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Searches the rest positions, which do not move, so it still finds the vertex after
    /// vertices2D has been deformed. Returns 0 when nothing matches, the same as a match at index
    /// 0.
    /// </summary>
    public int getVertexFromContour(int n) {
        for (int i = 0; i < this.deflatedVertices.Count; i++) {
            if (this.deflatedVertices[i] == this.contours[n]) {
                return i;
            }
        }
        return 0;
    }

	/// <summary>
	/// Ear clipping over a copy of points: it walks the corners, clips the first acceptable ear,
	/// removes its middle corner and retries the same slot, which now holds the following corner. A
	/// corner is accepted only when sign ≤ 0 (clockwise or straight), its triangle crosses no
	/// outline edge and it contains no other remaining point. It stops with two or fewer points
	/// left or after 1000 tries; the cap counts rejected corners too, so an outline with no
	/// acceptable ear runs until the cap.
	/// </summary>
	public void triangulate(List<Vector2> points, ref List<TRIANGLE> tri, List<Vector2> constraints = null) {
        tri.Clear();

        //create a list of points with contours for the hull
        List<Vector2> contours_copy = new List<Vector2>();
        points.ForEach(item => { contours_copy.Add(new Vector2(item.x, item.y)); });

        int current = 0;
        int current_point = -1;
        int prev = 0;
        int next = 0;
        int nb_iteration = 0;
        bool beginning = false;

        while (true) {
            if (contours_copy.Count == 0) {
                break;
            }

            if (!beginning) {
                current_point = (current_point + 1) % contours_copy.Count;
            } else {
                // After a clip the slot index may be past the end, so it is clamped to the last
                // point.
                if (current_point > contours_copy.Count - 1) {
                    current_point = contours_copy.Count - 1;
                }
            }
            beginning = false;
            current = current_point;
            next = (current + 1) % contours_copy.Count;
            prev = current - 1;
            if (prev < 0) {
                prev = contours_copy.Count - 1;
            }
            if (next == prev) {
                break;
            }

            nb_iteration++;
			if (nb_iteration == 1000) {
				Debug.Log ("force break loop");
				break;
			}
            //start by drawing the contour, skip the the edge outside
            if (sign(contours_copy[prev], contours_copy[current], contours_copy[next]) > 0) {
                continue;
            }
            if (triangleCrossesContours(contours_copy[prev], contours_copy[current], contours_copy[next], constraints)) {
                continue;
            }
            bool ptInTriangle = false;
            for (int j = 0; j < contours_copy.Count; j++) {
                if (j == current || j == next || j == prev) {
                    continue;
                }
                if (pointInTriangle(contours_copy[j], contours_copy[prev], contours_copy[current], contours_copy[next])) {
                    ptInTriangle = true;
                    break;
                }
            }
            if (ptInTriangle) {
                continue;
            }
            //if the triangle is valid
            //	(first contour)
            //	make the triangle
            //	remove one of the contour points
            //	start over again
            TRIANGLE t;
            t.p1 = contours_copy[prev];
            t.p2 = contours_copy[current];
            t.p3 = contours_copy[next];

            tri.Add(t);

            contours_copy.RemoveAt(current);
            beginning = true;
        }
    }

    /// <summary>
    /// Returns true when a triangle edge crosses any contour edge. The constraint argument is not
    /// used.
    /// </summary>
    private bool triangleCrossesContours(Vector2 p1, Vector2 p2, Vector2 p3, List<Vector2> constraint) {
        //check for intersection against all contours
        for (int i = 0; i < this.contours.Count; i++) {
            // Tests against this.contours, not against the points being clipped, so create must
            // fill contours before triangulating.
            Vector2 ic = this.contours[i];
            Vector2 inext = this.contours[(i + 1) % contours.Count];
            if (segmentsIntersection(p1, p2, ic, inext)) {
                return true;
            }
            if (segmentsIntersection(p2, p3, ic, inext)) {
                return true;
            }
            if (segmentsIntersection(p3, p1, ic, inext)) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Reports only proper crossings: if either end of the second segment is collinear with the
    /// first, including a shared endpoint, it returns false, so ear edges that meet the outline at
    /// its own corners do not count as crossings.
    /// </summary>
    private bool segmentsIntersection(Vector2 p1, Vector2 p2, Vector2 p3, Vector2 p4) {
        //wikipedia algorithm like described here https://fr.wikipedia.org/wiki/Intersection_de_deux_segments

        /*
        If sign( det( p1, p2, p3 ) ) = sign( det( p1, p2, p4 ) ) or sign( det( p3, p4, p1 ) ) = sign( det( p3, p4, p2 ) ), then the line segments do not intersect.
        (Sometimes this is referred to as the "shoestring algorithm". The edges p1 p2 & p3 p4 and the "cross strings" p1 p4 & p2 p3 form the bottom and top of the shoelaces, and the shoelaces intersect if and only if the strings cross.)
        Otherwise they do intersect, unless they are collinear.
        (However, they do intersect if we consider them as infinite, i.e. as lines not segments.)		
         */
        if (sign(p1, p2, p3) == 0 || sign(p1, p2, p4) == 0) {
            return false;
        }
        bool sign1 = sign(p1, p2, p3) > 0;
        bool sign2 = sign(p1, p2, p4) > 0;
        bool sign3 = sign(p3, p4, p1) > 0;
        bool sign4 = sign(p3, p4, p2) > 0;
        if (sign1 != sign2 && sign3 != sign4) {
            return true;
        }
        return false;
    }
			
    /// <summary>
    /// Grid spacing r is GRID_SIZE scaled by the mean of the box width and height over 20, with a
    /// minimum of 3.5. Example: a 40 by 20 box gives size 30 and r = 5.4. The GRID_WIDTH by
    /// GRID_HEIGHT points start at gridStart, so a larger shape gets none beyond that span; a point
    /// is added when it lies strictly inside an ear triangle and more than r/3 from the outline.
    /// </summary>
    private void addGridPoints(float xLow, float xHigh, float yLow, float yHigh) {
		float size = ((xHigh - xLow) + (yHigh - yLow)) / 2;
		float r = GRID_SIZE * (size / 20f);
		if (r < 3.5f) {
			r = 3.5f;
		}
        for (int i = 0; i < GRID_WIDTH; i++) {
            for (int j = 0; j < GRID_HEIGHT; j++) {
                Vector2 p = gridStart + new Vector2(i * r, j * r);

                for (int k = 0; k < triangles.Count; k++) {
                    if (pointInTriangle(p, triangles[k].p1, triangles[k].p2, triangles[k].p3)) {
                        Vector2 dir = Vector2.zero;
                        int indexVertex = 0;
                        float dist = this.minimumDistanceToAnEdge(p, ref dir, ref indexVertex);

                        if (dist > r / 3) {
                            vertices2D.Add(p);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Twice the signed area of triangle p1 p2 p3: negative when the corners run clockwise, zero
    /// when collinear. Example: (0,0), (0,1), (1,0) gives -1.
    /// </summary>
    private float sign(Vector2 p1, Vector2 p2, Vector2 p3) {
        return (p1.x - p3.x) * (p2.y - p3.y) - (p2.x - p3.x) * (p1.y - p3.y);
    }

    /// <summary>
    /// True when pt lies strictly on the same side of all three edges, for either winding; points
    /// on an edge or corner count as outside.
    /// </summary>
    private bool pointInTriangle(Vector2 pt, Vector2 v1, Vector2 v2, Vector2 v3) {
        bool d = sign(pt, v1, v2) < 0;
        bool e = sign(pt, v2, v3) < 0;
        bool f = sign(pt, v3, v1) < 0;

        return d == e && e == f;
    }

	/// <summary>
	/// Unit left-hand normal of outline edge index to index + 1, wrapping at the end.
	/// </summary>
	private Vector2 Normal(int index) {
		Vector2 p1 = contours[index];
		Vector2 p2 = contours[(index + 1) % contours.Count];
		Vector2 t = p2 - p1;
		t.Normalize();
		Vector2 n = new Vector2(-t.y, t.x);

		return n;
	}

	private Vector2 Normal(Vector2 p1, Vector2 p2) {
		Vector2 t = p2 - p1;
		t.Normalize();
		Vector2 n = new Vector2(-t.y, t.x);

		return n;
	}

    /// <summary>
    /// Overload that discards the closest point.
    /// </summary>
    public float minimumDistanceToAnEdge(Vector2 pt, ref Vector2 dir, ref int indexVertex) {
        Vector2 closest = Vector2.zero;
        return minimumDistanceToAnEdge(pt, ref dir, ref indexVertex, ref closest);
    }

    /// <summary>
    /// Returns the distance from pt to the nearest outline segment, that segment's start index in
    /// indexVertex and a unit direction toward it in dir, which is zero when pt is on the outline.
    /// Equal distances, such as both edges meeting at the nearest corner, go to the edge whose
    /// infinite line is farther from pt. With no outline points it returns 10000 and indexVertex
    /// -1.
    /// </summary>
    public float minimumDistanceToAnEdge(Vector2 pt, ref Vector2 dir, ref int indexVertex, ref Vector2 closest) {
        float min = 10000;
        indexVertex = -1;
        for (int i = 0; i < contours.Count; i++) {
            Vector2 e1 = contours[i];
            Vector2 e2 = contours[(i + 1) % contours.Count];

            Vector2 closestPoint = Shape.closestPointToLine(pt, e1, e2);

            float dist = (closestPoint - pt).magnitude;

            if (dist < min) {
                min = dist;
                closest = closestPoint;
                indexVertex = i; //this is the vertex before the closest point on the segment
            } else if (dist == min) {
                if (Shape.distPointToLine(pt, contours[indexVertex], contours[(indexVertex + 1) % contours.Count], true) < Shape.distPointToLine(pt, contours[i], contours[(i + 1) % contours.Count], true)) {
                    min = dist;
                    closest = closestPoint;
                    indexVertex = i;
                }
            }
        }
        dir = closest - pt;
        dir.Normalize();

        return min;
    }

    /// <summary>
    /// Largest, over all edges, of the distance from pt to that edge's nearest point; dir points
    /// toward it.
    /// </summary>
    private float maximumDistanceToAnEdge(Vector2 pt, ref Vector2 dir) {
        float max = 0;
        Vector2 closest = Vector2.zero;
        for (int i = 0; i < contours.Count; i++) {
            Vector2 e1 = contours[i];
            Vector2 e2 = contours[(i + 1) % contours.Count];

            Vector2 closestPoint = Shape.closestPointToLine(pt, e1, e2, false);

            float dist = (closestPoint - pt).magnitude;

            if (dist > max) {
                max = dist;
                closest = closestPoint;
            }
        }
        dir = closest - pt;
        dir.Normalize();

        return max;
    }

    /// <summary>
    /// Projects pt onto the line through end1 and end2 as the parameter u (0 at end1, 1 at end2),
    /// clamped to the segment unless allowOutside is set. Example: pt (2, 3) and the segment (0,
    /// 0)-(1, 0) give u = 2, clamped to 1, so (1, 0). The two ends must differ, since u divides by
    /// the squared length.
    /// </summary>
    public static Vector2 closestPointToLine(Vector2 pt, Vector2 end1, Vector2 end2, bool allowOutside = false) {
        Vector2 v = end2 - end1;
        float u = Shape.dotProd(pt - end1, end2 - end1) / v.sqrMagnitude;

        if (!allowOutside) {
            if (u < 0) {
                u = 0;
            }
            if (u > 1) {
                u = 1;
            }
        }
        Vector2 closest = Shape.lerp(end1, end2, u);

        return closest;
    }

    public static float distPointToLine(Vector2 pt, Vector2 end1, Vector2 end2, bool allowOutside = false) {
        Vector2 closest = Shape.closestPointToLine(pt, end1, end2, allowOutside);
        return (closest - pt).magnitude;
    }

    /// <summary>
    /// Dot product of x and y only; Vector2 arguments convert with z = 0.
    /// </summary>
    public static float dotProd(Vector3 v1, Vector3 v2) {
        return v1.x * v2.x + v1.y * v2.y;
    }

    /// <summary>
    /// Unclamped linear interpolation; along outside 0..1 extrapolates.
    /// </summary>
    public static Vector3 lerp(Vector3 v1, Vector3 v2, float along) {
        return v1 + (v2 - v1) * along;
    }

    /// <summary>
    /// Copies current positions into the mesh; normals, bounds and UVs stay as created.
    /// </summary>
    private void updateShape() {
        if (this.indexChunk >= GameController.instance.currentChunk + 2) {
            return;
        }
        for (int i = 0; i < vertices3D.Length; i++) {
            vertices3D[i] = new Vector3(vertices2D[i].x, vertices2D[i].y, 0);
		}
        msh.vertices = vertices3D;
    }

    /// <summary>
    /// Builds the collider polygon from the current positions of the outline corners, found through
    /// their rest positions; polygonCollider must be assigned first.
    /// </summary>
    void updateCollider() {
        Vector2[] points = new Vector2[contours.Count];
        for (int i = 0; i < contours.Count; i++) {
            points[i] = vertices2D[this.getVertexFromContour(i)];
        }
        polygonCollider.points = points;
    }

    /// <summary>
    /// Keeps one border piece and one outline strip on each outline edge near the character, taking
    /// pooled objects from Particles and returning them when an edge leaves the window. Chunks
    /// three or more past the current one are skipped.
    /// </summary>
    private void updateBorders() {
		if (GameController.instance.SAVE_MODE) {
			return;
		}
		if (indexChunk >= GameController.instance.currentChunk + 3) {		//borders and outlines are loaded only near from the char
			return;
		}


        Character character = GameController.instance.character;
        Vector3 pos = new Vector3(xCenter, yCenter) + chunk.transform.position;

	    for (int i = 0; i < contours.Count; i++) {
			// The window runs vertically from 50 below to 25 above the character, and horizontally
			// over world x from -18 to 18 whatever the character's x.
			if (pos.y + contours[i].y - character.transform.position.y < -50 || pos.y + contours[i].y - character.transform.position.y > 25 ||
				pos.x + contours[i].x < -18 || pos.x + contours[i].x > 18) {
				if (borders[i] != null) {
					Particles.instance.hideParticle(borders[i]);
					borders[i] = null;
				}
				if (outlines[i] != null) {
					Particles.instance.hideParticle(outlines[i]);
					outlines[i] = null;
				}
				continue;
			}
			bool isNew = false;
			// The piece kind comes from the rest edge direction. Example: an edge toward (1, 0.5)
			// has sin 0.45 and cos 0.89, so it gets pool entry 1; nearly rightward edges get 0,
			// edges with cos below -0.15 get 3, and the rest get 2. A null from the pool skips
			// this edge until the next step.
			if (borders[i] == null) {
				Vector2 dif = new Vector2(contours[(i + 1) % contours.Count].x - contours[i].x, contours[(i + 1) % contours.Count].y - contours[i].y);
				dif.Normalize();
				float angle_edges = Mathf.Atan2(dif.y, dif.x);

                if (Mathf.Cos(angle_edges) < -0.15f) { //intérieur droit
                    borders[i] = Particles.instance.showParticle(Particles.instance.borders, 3);
                    if (borders[i] == null) {
                        continue;
                    }
                } else if (Mathf.Abs(Mathf.Sin(angle_edges)) < 0.3f && Mathf.Cos(angle_edges) > 0) { //bot
                    borders[i] = Particles.instance.showParticle(Particles.instance.borders, 0); //bot
                    if (borders[i] == null) {
                        continue;
                    }
                } else if (Mathf.Abs(Mathf.Sin(angle_edges)) < 0.6f && Mathf.Cos(angle_edges) > 0) { //côté
                    borders[i] = Particles.instance.showParticle(Particles.instance.borders, 1); //top-down side
                    if (borders[i] == null) {
                        continue;
                    }
                } else {
                    borders[i] = Particles.instance.showParticle(Particles.instance.borders, 2); //top
                    if (borders[i] == null) {
                        continue;
                    }
                }
				isNew = true;
			}
			
			// Placement follows the deformed edge: the midpoint of the current vertex positions in
			// world space at z -2.5, rotated along the edge and stretched to its length. Example:
			// an edge from (0, 0) to (3, 4) gives midpoint (1.5, 2), about 53.13 degrees and x
			// scale 5.
			int j = (i + 1) % contours.Count;
			Vector2 dif2 = vertices2D[contourIndexes[j]] - vertices2D[contourIndexes[i]];
			Vector3 position = pos + new Vector3(vertices2D[contourIndexes[i]].x + dif2.x / 2, vertices2D[contourIndexes[i]].y + dif2.y / 2, -2.5f);
			borders [i].transform.position = position;

			float angle = Mathf.Atan2(dif2.y, dif2.x);
			float angleDegrees = angle * 180 / Mathf.PI;

			borders[i].transform.localRotation = Quaternion.Euler(new Vector3(0, 0, angleDegrees));

			Vector2 edgeDirection = dif2;
			edgeDirection.Normalize();

			float dist = dif2.magnitude;

			Vector3 scale = borders[i].transform.localScale;
			scale.x = dist;
			borders[i].transform.localScale = scale;

			// Texture tiling is set only when the piece is obtained, from the length at that
			// moment; later stretching changes the scale but not the UVs.
			if (isNew) {
                
				bool snapHalfWidth = false;
				float width = 6.4f;
				float height = 1;
				float textureBottomY = 0;
				
                // The settings come from the object's tag, not from the pool entry that was
                // requested; an untagged piece uses entry 0.
                int index_border = 0;
                if (borders[i].CompareTag("border_bricks")) {
                    index_border = 0;
                } else if (borders[i].CompareTag("border_top")) {
                    index_border = 1;
                } else if (borders[i].CompareTag("border_side")) {
                    index_border = 2;
                } else if (borders[i].CompareTag("border_bottom")) {
                    index_border = 3;
                }

                snapHalfWidth = borderData[index_border].snapHalfWidth;
                width = borderData[index_border].width;
                height = borderData[index_border].height;
                textureBottomY = borderData[index_border].textureBottomY;

				// MeshFilter.mesh gives this object its own mesh copy, so the UV change does not
				// reach other pieces.
				Mesh mesh = borders[i].GetComponentInChildren<MeshFilter>().mesh;
				Vector2[] uvs = mesh.uv;
				float x = 0;
				// Snapped repeats are length over width rounded down to a half, at least 0.5.
				// Example: length 5 and width 3.2 give 1.5625, rounded down to 1.5; unsnapped with
				// width 6.4 the same length gives 0.78125.
				if (snapHalfWidth) {
					x = (int) (borders[i].transform.localScale.x / width * 2) / 2f;
                    if (x < 0.5) {
                        x = 0.5f;
                    }
                } else {
					x = borders[i].transform.localScale.x / width;
				}

				// Corners 0 and 2 take the bottom v and 1 and 3 the top, while 1 and 2 take the
				// repeat count as u.
				uvs[0] = new Vector2(0,textureBottomY);
				uvs[3] = new Vector2(0,1f);
				uvs[1] = new Vector2(x,1f);
				uvs[2] = new Vector2(x,textureBottomY);
				mesh.uv = uvs;
				scale = borders[i].transform.localScale;
				scale.y = height;
				borders[i].transform.localScale = scale;
			}

            // A missing outline is requested again on every step until the pool supplies one.
            if (outlines[i] == null) {
                outlines[i] = Particles.instance.showParticle(Particles.instance.outlines, 0);
            }

			if (outlines[i] != null) {
				// The strip sits 0.2 off the edge along its left normal, which is outward on a
				// clockwise outline, 0.5 lower in z than the border piece and 0.2 thick.
				Vector3 outlinePos = new Vector3(-edgeDirection.y, edgeDirection.x, 0);
				outlines[i].transform.position = position + outlinePos * 0.2f + new Vector3(0,0,-0.5f);
				outlines[i].transform.localRotation = Quaternion.Euler(new Vector3(0, 0, angleDegrees));
				Vector3 outlineScale = outlines[i].transform.localScale;
				outlineScale.x = dist;
				outlineScale.y = 0.2f;
				outlines[i].transform.localScale = outlineScale;
            }
        }
    }

    /// <summary>
    /// Returns this shape's border and outline objects to the pool, but only while the chunk's
    /// object is active in the hierarchy; the array entries themselves are left as they are.
    /// </summary>
    public void switchOff() {
        if (!this.chunk.gameObject.activeInHierarchy) {
            return;
        }
        if (borders != null) {
            for (int i = 0; i < borders.Length; i++) {
                if (borders[i] != null) {
                    Particles.instance.hideParticle(borders[i]);
                }
                if (outlines[i] != null) {
                    Particles.instance.hideParticle(outlines[i]);
                }
            }
        }
    }
}
