/*
 * Checks the walls of the first chunk that start() builds. Shape.create is expected to copy a
 * given triangulation into its mesh, with positions taken relative to the outline's centre. A held
 * wall reaches its inflated vertices, and on release it springs back past rest before settling,
 * playing one sound per wall for each change. Vertices on the chunk lines or near a tile stay at
 * rest, and the PushCollider pins the edge it touches. Each test advances with steps(), passing
 * true for held steps.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using static StartTests;

// The shipped chunk's walls: 0 is a rectangle with its top on y = -4.8 and a tile beside its corner
// (-8, -20); 1 is a C whose left edge runs from (-5, -58) to (-5, -8); 2 has a corner on y = -top.
public class WallTests
{
    /// <summary>
    /// Parents a fresh Shape under the chunk without adding it to chunk.shapes, so the chunk's own
    /// walls stay as they are.
    /// </summary>
    private static Shape newWall(Chunk chunk) {
        Shape shape = new GameObject("wall").AddComponent<Shape>();
        shape.transform.parent = chunk.transform;
        return shape;
    }

    [Fact]
    public void CreateFromATriangulationBuildsThatMesh() {
        Chunk chunk = start().chunks[0];
        Shape shape = newWall(chunk);
        // A fan of four triangles around vertex 4, the inner point (2, -8); only indexes 0 to 3
        // form the outline.
        List<int> triangles = new List<int> { 0, 1, 4, 1, 2, 4, 2, 3, 4, 3, 0, 4 };
        shape.create(new List<Vector2> { new Vector2(0, -10), new Vector2(0, -6), new Vector2(4, -6), new Vector2(4, -10), new Vector2(2, -8) }, triangles, new List<int> { 0, 1, 2, 3 }, chunk);

        Mesh mesh = shape.GetComponent<MeshFilter>().mesh;
        Assert.Equal(triangles, mesh.triangles);
        // (0, -10) minus the centre (2, -8) gives (-2, -2); contour 2, (4, -6), gives (2, 2).
        Assert.Equal(new Vector2(-2, -2), (Vector2)mesh.vertices[0]);
        Assert.Equal(Vector2.zero, (Vector2)mesh.vertices[4]);
        Assert.Equal(new Vector2(2, 2), shape.contours[2]);
        Assert.Equal(new int[] { 0, 1, 2, 3 }, shape.contourIndexes);
    }

    [Fact]
    public void HeldWallInflatesAndReleasedSpringsBackOvershootingWithItsSounds() {
        TextWriter console = Console.Out;
        // The stub AudioSource.Play writes "sound", the clip name and the volume to Console, so
        // capturing Console collects every sound played.
        StringWriter played = new StringWriter();
        Console.SetOut(played);
        Shape wall = start(held: true).chunks[0].shapes[1];
        steps(true, 30);
        for (int i = 0; i < wall.vertices2D.Count; i++) {
            Assert.True((wall.vertices2D[i] - wall.inflatedVertices[i]).magnitude < 0.01f);
        }
        bool overshoot = false;
        for (int s = 0; s < 100; s++) {
            steps(false, 1);
            for (int i = 0; i < wall.vertices2D.Count; i++) {
                Vector2 gone = wall.vertices2D[i] - wall.deflatedVertices[i];
                Vector2 pushed = wall.inflatedVertices[i] - wall.deflatedVertices[i];
                // A negative dot product means the vertex has passed its rest point, to the side
                // away from its inflated position.
                overshoot |= gone.x * pushed.x + gone.y * pushed.y < 0;
            }
        }
        Assert.True(overshoot);
        Assert.All(Enumerable.Range(0, wall.vertices2D.Count), i => Assert.True(fromRest(wall, i) < 0.1f));
        // Held from the wall's first step, no sound, and no deflate before an inflate.
        Assert.DoesNotContain("sound", played.ToString());

        steps(true, 10);
        steps(false, 10);
        steps(true, 10);
        // Restores Console before reading the captured text, so later output is not swallowed.
        Console.SetOut(console);
        string[] lines = played.ToString().Split('\n').Where(line => line.StartsWith("sound")).ToArray();
        // Each of the chunk's three walls plays once a hold, and once a release after it.
        Assert.Equal(Enumerable.Repeat("sound inflate 0.72", 3).Concat(Enumerable.Repeat("sound deflate 0.2", 3)).Concat(Enumerable.Repeat("sound inflate 0.72", 3)), lines);
    }

    [Fact]
    public void WallMadeWithInflateCenterSwellsAroundItsCentre() {
        Chunk chunk = start().chunks[0];
        Shape shape = newWall(chunk);
        // A 14 by 14 square centred on (17, -33), made with the third argument set to true.
        shape.create(new List<Vector2> { new Vector2(10, -40), new Vector2(10, -26), new Vector2(24, -26), new Vector2(24, -40) }, chunk, true);
        steps(true, 30);
        int inner = 0;
        for (int i = 0; i < shape.vertices2D.Count; i++) {
            Vector2 rest = shape.deflatedVertices[i];
            Vector2 moved = shape.vertices2D[i] - rest;
            // Positions are relative to the centre, so growing magnitudes mean every vertex moved
            // outward.
            Assert.True(shape.vertices2D[i].magnitude > rest.magnitude);
            if (!shape.contours.Contains(rest)) {
                // Inside the outline the push points straight away from the centre.
                Assert.Equal(0, moved.x * rest.y - moved.y * rest.x, 3);
                inner++;
            }
        }
        Assert.True(inner > 0);
    }

    [Fact]
    public void VerticesNearATileOrOnTheChunkLinesStayAtRestWhileHeld() {
        Chunk chunk = start().chunks[0];
        steps(true, 20);
        Shape rectangle = chunk.shapes[0];
        Shape bottom = chunk.shapes[2];
        // (-18, -4.8) and (-8, -4.8) lie on y = -4.8, (-8, -20) beside the tile.
        Assert.Equal(0, fromRest(rectangle, rectangle.contourIndexes[1]));
        Assert.Equal(0, fromRest(rectangle, rectangle.contourIndexes[2]));
        Assert.Equal(0, fromRest(rectangle, rectangle.contourIndexes[3]));
        // Corner 0 is the only corner neither on y = -4.8 nor near the tile, so it alone inflates.
        Assert.True(fromRest(rectangle, rectangle.contourIndexes[0]) > 1);
        // (-10, -100) lies on y = -top.
        Assert.Equal(0, fromRest(bottom, bottom.contourIndexes[0]));
        Assert.True(fromRest(bottom, bottom.contourIndexes[1]) > 1);
    }

    [Fact]
    public void TouchedEdgeStaysPutWhileHeldAndEasesBackOnRelease() {
        // The C's left edge lies on x = -5, so a character at x = -7 is 2 away from it, within
        // REACH (3), and touches edge 0-1.
        GameController controller = start(at: new Vector2(-7, -30));
        Shape wall = controller.chunks[0].shapes[1];
        PushCollider pushCollider = wall.pushCollider;
        int vertex = wall.contourIndexes[0];
        steps(true, 20);
        Assert.Equal(new int[] { 0, 1, vertex, wall.contourIndexes[1] }, new int[] { pushCollider.contourPt1, pushCollider.contourPt2, pushCollider.softVertex1, pushCollider.softVertex2 });
        Assert.Equal(0, wall.beardPushCollider.contourPt1);
        Assert.Equal(0, fromRest(wall, vertex));
        Assert.Equal(0, fromRest(wall, wall.contourIndexes[1]));
        Assert.True(fromRest(wall, wall.contourIndexes[2]) > 1);

        // Out of reach nothing is held, and the edge inflates.
        controller.character.transform.position = new Vector3(-12, -30, 0);
        // At x = -12 the edge is 7 away, beyond REACH, so every index is reset to -1.
        steps(true, 20);
        Assert.Equal(new int[] { -1, -1, -1, -1 }, new int[] { pushCollider.contourPt1, pushCollider.contourPt2, pushCollider.softVertex1, pushCollider.softVertex2 });
        Assert.True(fromRest(wall, vertex) > 1);

        // Touched again, it stays inflated while held, then eases back a third of the way a step.
        controller.character.transform.position = new Vector3(-7, -30, 0);
        steps(true, 1);
        float inflated = fromRest(wall, vertex);
        steps(true, 5);
        Assert.Equal(inflated, fromRest(wall, vertex), 4);
        steps(false, 1);
        // After one released step, two thirds of the inflation remain.
        Assert.Equal(inflated * 2 / 3, fromRest(wall, vertex), 4);
    }
}
