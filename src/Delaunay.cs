using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Delaunay
{
    public struct TRIANGLE
    {
        public Vector2 p1;
        public Vector2 p2;
        public Vector2 p3;
    }

    private List<Vector2> points;
    private List<int[]> triangles = new List<int[]>(); //indexes into points, counter-clockwise

    public static Delaunay create(Shape shape) {
        return new Delaunay();
    }

    /// <summary>
    /// Bowyer-Watson: each point in turn replaces the triangles whose circumcircle holds it, inside
    /// a large triangle whose corners are dropped at the end. Then each edge of the contours is
    /// forced in, so every triangle lies wholly inside or outside the outline. Duplicate points are
    /// removed from the list, so the corners of the result are the very points it holds, and no
    /// point is added. The triangles are clockwise, as Shape's ear clipping makes them.
    /// </summary>
    public List<TRIANGLE> Triangulate(ref List<Vector2> points, List<Vector2> contours) {
        points = points.Distinct().ToList();
        this.points = new List<Vector2>(points);
        int n = points.Count;
        float xLow = points.Min(p => p.x);
        float yLow = points.Min(p => p.y);
        float size = Mathf.Max(points.Max(p => p.x) - xLow, points.Max(p => p.y) - yLow) + 1;
        this.points.Add(new Vector2(xLow - size * 10, yLow - size));
        this.points.Add(new Vector2(xLow + size * 10, yLow - size));
        this.points.Add(new Vector2(xLow, yLow + size * 10));
        triangles.Add(new int[] { n, n + 1, n + 2 });

        for (int i = 0; i < n; i++) {
            insert(i);
        }
        for (int i = 0; i < contours.Count; i++) {
            force(points.IndexOf(contours[i]), points.IndexOf(contours[(i + 1) % contours.Count]));
        }

        List<TRIANGLE> result = new List<TRIANGLE>();
        foreach (int[] t in triangles) {
            if (t[0] < n && t[1] < n && t[2] < n) {
                result.Add(new TRIANGLE { p1 = points[t[0]], p2 = points[t[2]], p3 = points[t[1]] });
            }
        }
        return result;
    }

    private void insert(int p) {
        List<int[]> cavity = triangles.Where(t => inCircle(t, points[p])).ToList();
        List<int[]> edges = new List<int[]>();
        foreach (int[] t in cavity) {
            for (int k = 0; k < 3; k++) {
                int a = t[k];
                int b = t[(k + 1) % 3];
                if (!cavity.Any(other => findEdge(other, b, a))) {
                    edges.Add(new int[] { a, b });
                }
            }
        }
        triangles.RemoveAll(t => cavity.Contains(t));
        foreach (int[] e in edges) {
            triangles.Add(new int[] { e[0], e[1], p });
        }
    }

    /// <summary>
    /// Makes a-b an edge by flipping, one at a time, the edges that cross it. An edge whose two
    /// triangles do not form a convex quadrilateral waits until the flips around it make them one.
    /// </summary>
    private void force(int a, int b) {
        Queue<int[]> crossing = new Queue<int[]>();
        foreach (int[] t in triangles) {
            for (int k = 0; k < 3; k++) {
                if (t[k] < t[(k + 1) % 3] && crosses(t[k], t[(k + 1) % 3], a, b)) {
                    crossing.Enqueue(new int[] { t[k], t[(k + 1) % 3] });
                }
            }
        }
        while (crossing.Count > 0) {
            int[] e = crossing.Dequeue();
            int[] t1 = triangles.First(t => findEdge(t, e[0], e[1]));
            int[] t2 = triangles.First(t => findEdge(t, e[1], e[0]));
            int w1 = t1.First(v => v != e[0] && v != e[1]);
            int w2 = t2.First(v => v != e[0] && v != e[1]);
            if (!crosses(w1, w2, e[0], e[1])) {
                crossing.Enqueue(e);
                continue;
            }
            triangles.Remove(t1);
            triangles.Remove(t2);
            triangles.Add(new int[] { e[0], w2, w1 });
            triangles.Add(new int[] { w2, e[1], w1 });
            if (crosses(w1, w2, a, b)) {
                crossing.Enqueue(new int[] { w1, w2 });
            }
        }
    }

    /// <summary>
    /// True when the segments p-q and a-b cross at a point inside both.
    /// </summary>
    private bool crosses(int p, int q, int a, int b) {
        return side(a, b, p) * side(a, b, q) < 0 && side(p, q, a) * side(p, q, b) < 0;
    }

    private double side(int a, int b, int c) {
        return ((double)points[b].x - points[a].x) * ((double)points[c].y - points[a].y) - ((double)points[b].y - points[a].y) * ((double)points[c].x - points[a].x);
    }

    private static bool findEdge(int[] t, int a, int b) {
        return (t[0] == a && t[1] == b) || (t[1] == a && t[2] == b) || (t[2] == a && t[0] == b);
    }

    /// <summary>
    /// True when d lies strictly inside the circumcircle of the counter-clockwise triangle t.
    /// </summary>
    private bool inCircle(int[] t, Vector2 d) {
        double adx = points[t[0]].x - d.x, ady = points[t[0]].y - d.y;
        double bdx = points[t[1]].x - d.x, bdy = points[t[1]].y - d.y;
        double cdx = points[t[2]].x - d.x, cdy = points[t[2]].y - d.y;
        return (adx * adx + ady * ady) * (bdx * cdy - cdx * bdy)
            - (bdx * bdx + bdy * bdy) * (adx * cdy - cdx * ady)
            + (cdx * cdx + cdy * cdy) * (adx * bdy - bdx * ady) > 0;
    }
}
