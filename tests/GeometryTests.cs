/*
 * Checks Shape's static geometry helpers first. It then checks the nearest-edge search and segment
 * intersection on the rectangle, and ear clipping on the C, in the chunk that StartTests.start
 * loads, including the forced stop when the C's outline is reversed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using static StartTests;

public class GeometryTests
{
    [Fact]
    public void PointToLineCallsClampUnlessAllowedOutsideAndAnglesWrapIntoMinusPiToPi() {
        Vector2 end1 = new Vector2(0, 0);
        Vector2 end2 = new Vector2(10, 0);
        Assert.Equal(new Vector2(5, 0), Shape.closestPointToLine(new Vector2(5, 5), end1, end2));
        // (15, 5) projects past end2, so it is clamped to (10, 0), at a distance of sqrt(5² + 5²)
        // = sqrt(50). With the outside flag set it lands on (15, 0), 5 away.
        Assert.Equal(new Vector2(10, 0), Shape.closestPointToLine(new Vector2(15, 5), end1, end2));
        Assert.Equal(new Vector2(15, 0), Shape.closestPointToLine(new Vector2(15, 5), end1, end2, true));
        Assert.Equal(Math.Sqrt(50), Shape.distPointToLine(new Vector2(15, 5), end1, end2), 4);
        Assert.Equal(5, Shape.distPointToLine(new Vector2(15, 5), end1, end2, true));
        // 4 is above π, so 2π is taken off, giving about -2.28; -4 gets 2π added instead.
        Assert.Equal(4 - 2 * Math.PI, Shape.minimumAngle(4), 4);
        Assert.Equal(2 * Math.PI - 4, Shape.minimumAngle(-4), 4);
        Assert.Equal(1, Shape.minimumAngle(1));
    }

    [Fact]
    public void NearestEdgeAndSegmentIntersectionsOnAWall() {
        // Around its centre, the rectangle's corners are (-5, -7.6) (-5, 7.6) (5, 7.6) (5, -7.6).
        Shape rectangle = start().chunks[0].shapes[0];
        Vector2 dir = Vector2.zero;
        int edge = 0;
        // (1, -6) is 1.6 above the bottom side at y = -7.6, and edge 3 runs along that side.
        Assert.Equal(1.6f, rectangle.minimumDistanceToAnEdge(new Vector2(1, -6), ref dir, ref edge), 4);
        Assert.Equal(3, edge);
        Assert.Equal(-1, dir.y, 4);
        // Nearest to the corner (-5, -7.6) on both edges: the one whose line is farther wins.
        rectangle.minimumDistanceToAnEdge(new Vector2(-6, -9.6f), ref dir, ref edge);
        Assert.Equal(3, edge);

        Vector2 miss = new Vector2(-10000, -10000);
        // The diagonals cross at (5, 5). The misses are two parallel segments, a segment that
        // stops at (4, 4) before the crossing, and a segment from (3, 0) to (3, 2) that ends below
        // (3, 3).
        Assert.Equal(new Vector2(5, 5), rectangle.intersectionSegments(0, 0, 10, 10, 0, 10, 10, 0));
        Assert.Equal(miss, rectangle.intersectionSegments(0, 0, 10, 0, 0, 5, 10, 5));
        Assert.Equal(miss, rectangle.intersectionSegments(0, 0, 4, 4, 0, 10, 10, 0));
        Assert.Equal(miss, rectangle.intersectionSegments(0, 0, 10, 10, 3, 0, 3, 2));
    }

    [Fact]
    public void EarClippingCutsAConcaveOutlineAndIsForcedToStopOnOneItCannotClip() {
        Shape c = start().chunks[0].shapes[1];
        List<Shape.TRIANGLE> ears = new List<Shape.TRIANGLE>();
        c.triangulate(c.contours, ref ears);
        Assert.Equal(6, ears.Count);
        Assert.Equal(684, ears.Sum(t => area(new Vector2[] { t.p1, t.p2, t.p3 })), 2);

        // Counter-clockwise: the cuts it finds leave an outline it cannot clip.
        TextWriter console = Console.Out;
        StringWriter log = new StringWriter();
        Console.SetOut(log);
        c.triangulate(Enumerable.Reverse(c.contours).ToList(), ref ears);
        Console.SetOut(console);
        Assert.Contains("force break loop", log.ToString());
        Assert.True(ears.Count < 6);
    }
}
