/*
 * Tests where Particles shows its border and outline copies for the walls that StartTests.start
 * loads, and how the building theme sets the wall UVs and border sizes. shown finds a copy by its
 * position, so a border counts as shown only while an active copy stands on the middle of its
 * edge's live vertices. Other tests drain a pool by hand, move the character so edges enter and
 * leave the window, switch a wall off, turn on SAVE_MODE, and load five stacked chunks to see
 * which are simulated and which get borders.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using UnityEngine;
using Xunit;
using static StartTests;

public class BorderTests
{
    // The shown copy, in the pools of the given prefabs, that stands on the middle of the wall's
    // live contour edge i, or null.
    private static GameObject shown(GameObject[] prefabs, Shape wall, int i, Vector2 offset) {
        // These are live positions from vertices2D, in the wall's space, and adding the wall's
        // position puts the middle in world space. For example, the rectangle's left edge, from
        // (-5, -7.6) to (-5, 7.6) around its centre, has its middle at the centre plus (-5, 0).
        Vector2 a = wall.vertices2D[wall.contourIndexes[i]];
        Vector2 b = wall.vertices2D[wall.contourIndexes[(i + 1) % wall.contours.Count]];
        Vector2 middle = (Vector2)wall.transform.position + (a + b) / 2 + offset;
        // A copy matches only when it is active and within 0.0001 of that middle. FirstOrDefault
        // returns null when no copy matches, which the tests read as "not shown".
        return prefabs.SelectMany(prefab => Particles.instance.pools[prefab])
            .FirstOrDefault(copy => copy.activeSelf && ((Vector2)copy.transform.position - middle).magnitude < 0.0001f);
    }

    private static GameObject border(Shape wall, int i) {
        return shown(Particles.instance.borders, wall, i, Vector2.zero);
    }

    [Fact]
    public void BordersFollowTheLiveContourWithTheKindOfTheirEdge() {
        Shape rectangle = start().chunks[0].shapes[0];
        steps(true, 10);
        // Clockwise from (-18, -20): up, right, down, left.
        string[] kinds = { "border_top", "border_bricks", "border_top", "border_bottom" };
        for (int i = 0; i < 4; i++) {
            Vector2 edge = rectangle.vertices2D[rectangle.contourIndexes[(i + 1) % 4]] - rectangle.vertices2D[rectangle.contourIndexes[i]];
            GameObject shownBorder = border(rectangle, i);
            Assert.Equal(kinds[i], shownBorder.tag);
            Assert.Equal(edge.magnitude, shownBorder.transform.localScale.x, 4);
            edge.Normalize();
            // The outline is sought 0.2 along the edge's left normal (-y, x). For the top edge,
            // running right along (1, 0), that offset is (0, 0.2), the one the later tests use.
            GameObject outline = shown(Particles.instance.outlines, rectangle, i, new Vector2(-edge.y, edge.x) * 0.2f);
            Assert.Equal(0.2f, outline.transform.localScale.y);
        }
    }

    [Theory]
    [InlineData(0, 9.5f, 3f, 1.6f, 2.375f, 1.6f)]
    [InlineData(1, 13f, 3f, 1.6f, 2.375f, 1.6f)]
    [InlineData(2, 30f, 1.5f, 1.6f, 2f, 1.6f)]
    [InlineData(3, 16f, 1.5f, 1.6f, 2.375f, 0.8f)]
    public void ThemesSetTheWallUvsAndTheBorderSizes(int theme, float uvScale, float bricksRepeat, float bricksHeight, float sideRepeat, float sideHeight) {
        Shape rectangle = start(theme: theme).chunks[0].shapes[0];
        Mesh mesh = rectangle.GetComponent<MeshFilter>().mesh;
        for (int i = 0; i < mesh.vertices.Length; i++) {
            // Each UV is the vertex's world position divided by the theme's scale; with theme 0, a
            // vertex at world x = 9.5 gets u = 1.
            Assert.Equal(((Vector2)rectangle.transform.position + (Vector2)mesh.vertices[i]) / uvScale, mesh.uv[i]);
        }
        // The top edge is 10 long, the side 15.2.
        GameObject bricks = border(rectangle, 1);
        GameObject side = border(rectangle, 0);
        Assert.Equal(bricksRepeat, bricks.GetComponent<MeshFilter>().mesh.uv[1].x, 4);
        Assert.Equal(bricksHeight, bricks.transform.localScale.y);
        Assert.Equal(sideRepeat, side.GetComponent<MeshFilter>().mesh.uv[1].x, 4);
        Assert.Equal(sideHeight, side.transform.localScale.y);
    }

    [Fact]
    public void BordersLeaveOutsideTheWindowAndAUsedUpPoolIsTriedAgain() {
        GameController controller = start();
        Shape rectangle = controller.chunks[0].shapes[0];
        Shape c = controller.chunks[0].shapes[1];
        Particles particles = Particles.instance;
        Assert.NotNull(border(rectangle, 1));
        List<GameObject> taken = new List<GameObject>();
        // Shows copies of the third border prefab until showParticle returns null, so taken ends
        // up holding that prefab's whole pool.
        for (GameObject copy = particles.showParticle(particles.borders, 2); copy != null; copy = particles.showParticle(particles.borders, 2)) {
            taken.Add(copy);
        }
        // (-5, -58), where the C's left edge starts, comes into the window, but its pool is used up.
        controller.character.transform.position = new Vector3(30, -29, 0);
        steps(false, 1);
        Assert.Null(border(c, 0));
        particles.hideParticle(taken[0]);
        // Once one copy is freed, the next step places the C's border, so an edge left bare by an
        // empty pool is tried again on later steps.
        steps(false, 1);
        Assert.NotNull(border(c, 0));
        // (-18, -4.8), where the rectangle's top edge starts, leaves it.
        controller.character.transform.position = new Vector3(30, -60, 0);
        steps(false, 1);
        Assert.Null(border(rectangle, 1));
        Assert.Null(shown(particles.outlines, rectangle, 1, new Vector2(0, 0.2f)));
    }

    [Fact]
    public void SaveModeShowsNoBordersAndSwitchOffGivesThemBack() {
        Shape rectangle = start().chunks[0].shapes[0];
        Assert.NotNull(border(rectangle, 1));
        rectangle.switchOff();
        Assert.Null(border(rectangle, 1));
        Assert.Null(shown(Particles.instance.outlines, rectangle, 1, new Vector2(0, 0.2f)));

        // A fresh scene is built from chunk.xml, with SAVE_MODE set before any step runs.
        GameController controller = Program.buildScene(new string[] { "chunk.xml" }, 0, new Vector2(30, 0));
        controller.SAVE_MODE = true;
        steps(false, 3);
        Assert.DoesNotContain(Particles.instance.pools.Values.SelectMany(pool => pool), copy => copy.activeSelf);
    }

    [Fact]
    public void ChunksTwoAheadAreNotSimulatedAndThreeAheadShowNoBorders() {
        // Five chunks from this one file, each 10 high, lie at y = 0, -10, -20, -30 and -40. At y
        // = -11 the character is in chunk 1, because -11 <= -10 and -11 > -20.
        ChunkTemplate template = new ChunkTemplate { top = 10 };
        template.walls.Add(new List<Vector2> { new Vector2(-5, -8), new Vector2(-5, -2), new Vector2(5, -2), new Vector2(5, -8) });
        string file = Path.GetTempFileName();
        using (StreamWriter writer = new StreamWriter(file)) {
            new XmlSerializer(typeof(ChunkTemplate)).Serialize(writer, template);
        }
        // The character stands in chunk 1.
        GameController controller = Program.buildScene(new string[] { file, file, file, file, file }, 0, new Vector2(30, -11));
        steps(true, 10);
        // The file is deleted only after the steps, because GameController.Start, not buildScene,
        // reads the chunk files.
        File.Delete(file);
        Shape[] walls = controller.chunks.Select(chunk => chunk.shapes[0]).ToArray();
        // Chunk 2, one ahead of the character, has moved more than 1 from rest; chunk 3 has not
        // moved at all but still has borders; chunk 4 has none.
        Assert.True(fromRest(walls[2], walls[2].contourIndexes[0]) > 1);
        Assert.Equal(0, fromRest(walls[3], walls[3].contourIndexes[0]));
        Assert.NotNull(border(walls[3], 1));
        Assert.Null(border(walls[4], 1));
    }
}
