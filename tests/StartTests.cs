/*
 * Checks that a scene built from a chunk file yields walls whose triangles cover their outlines.
 * The helpers set the mouse button, advance the engine, measure how far a wall vertex has moved,
 * and compute polygon area. Tests share static input and engine state, so they run one at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class StartTests
{
    // The scene the example builds, started by one engine step; the character stands away from
    // the walls of the shipped chunk file unless told where.
    public static GameController start(string file = "chunk.xml", Vector2? at = null, int theme = 0, bool held = false) {
        GameController controller = Program.buildScene(new string[] { file }, theme, at ?? new Vector2(30, 0));
        // Set before the first step so that step already sees the button.
        Input.mouseButtons[0] = held;
        Engine.step();
        return controller;
    }

    public static void steps(bool held, int count) {
        // The button state holds for every step; a count of zero runs none.
        Input.mouseButtons[0] = held;
        for (int i = 0; i < count; i++) {
            Engine.step();
        }
    }

    // The live distance of a wall's vertex from its rest position.
    public static float fromRest(Shape shape, int vertex) {
        return (shape.vertices2D[vertex] - shape.deflatedVertices[vertex]).magnitude;
    }

    /// <summary>
    /// Shoelace sum, made unsigned so winding order doesn't matter; the square
    /// (0,0),(1,0),(1,1),(0,1) sums to 2, giving 1.
    /// </summary>
    public static float area(IList<Vector2> outline) {
        float sum = 0;
        for (int i = 0; i < outline.Count; i++) {
            Vector2 a = outline[i];
            Vector2 b = outline[(i + 1) % outline.Count];
            sum += a.x * b.y - b.x * a.y;
        }
        return Math.Abs(sum / 2);
    }

    [Fact]
    public void ChunkFileBuildsWallsWhoseTrianglesCoverTheirOutlines() {
        Chunk chunk = start().chunks.Single();
        Assert.Single(chunk.tiles);
        Assert.Equal(new Vector2(-8.5f, -22), chunk.tiles[0].points[0]);
        Assert.Equal(3, chunk.shapes.Count);
        for (int w = 0; w < chunk.shapes.Count; w++) {
            Shape shape = chunk.shapes[w];
            float covered = 0;
            // Indexes come in threes, one triangle each; any gap or overlap changes the sum.
            for (int i = 0; i < shape.indexes.Count; i += 3) {
                covered += area(new Vector2[] { shape.vertices2D[shape.indexes[i]], shape.vertices2D[shape.indexes[i + 1]], shape.vertices2D[shape.indexes[i + 2]] });
            }
            // Shape w is matched to template wall w, to two decimal places.
            Assert.Equal(area(chunk.template.walls[w]), covered, 2);
        }
    }
}
