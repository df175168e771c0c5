using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class StartTests
{
    // The scene the example builds, started by one engine step.
    public static GameController start(string file = "chunk.xml", Vector2? at = null, int theme = 0) {
        GameController controller = Program.buildScene(new string[] { file }, theme, at ?? new Vector2(40, 40));
        Input.mouseButtons[0] = false;
        Engine.step();
        return controller;
    }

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
            for (int i = 0; i < shape.indexes.Count; i += 3) {
                covered += area(new Vector2[] { shape.vertices2D[shape.indexes[i]], shape.vertices2D[shape.indexes[i + 1]], shape.vertices2D[shape.indexes[i + 2]] });
            }
            Assert.Equal(area(chunk.template.walls[w]), covered, 2);
        }
    }
}
