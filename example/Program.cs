/*
 * Runs the game without the engine from the command line: Main reads an optional theme, a start
 * position and the chunk files, and buildScene wires up the objects a Unity scene would hold,
 * including the prefabs that the particle pools copy. The first Engine.step must come before
 * controller.chunks is read, because buildScene does not call GameController.Start, which loads
 * the files into chunks. Main then prints each wall's size and its count of pinned vertices. After
 * that, run holds the pointer for 30 steps and releases it for 60, and after each run it reports
 * how far vertices stand from rest and how many border and outline copies are active.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

/// <summary>
/// Plays the engine's part: builds the scene a Unity scene would hold, then runs fixed steps with
/// the pointer held, then released, and reports on each wall.
/// Usage: Example [--theme N] [--at X Y] chunk.xml...
/// </summary>
public class Program
{
    public static GameController buildScene(string[] chunkFiles, int buildingTheme, Vector2 at) {
        Engine.clear();
        GameController controller = new GameObject("GameController").AddComponent<GameController>();
        controller.chunkFiles = chunkFiles;
        controller.buildingTheme = buildingTheme;
        controller.shapeMaterial = new Material();
        // There are four textures, one for each buildingTheme from 0 to 3, because theme gets the
        // same number and indexes wallTextures.
        controller.wallTextures = new Texture[] { new Texture(), new Texture(), new Texture(), new Texture() };
        controller.theme = buildingTheme;

        // Prefabs are kept under an inactive parent, so the engine leaves them alone.
        GameObject prefabs = new GameObject("prefabs");
        prefabs.SetActive(false);
        controller.pushCollider_pref = new GameObject("pushCollider");
        controller.pushCollider_pref.transform.parent = prefabs.transform;
        controller.pushCollider_pref.AddComponent<PushCollider>();

        Particles particles = new GameObject("Particles").AddComponent<Particles>();
        // Kept in the order bricks, side, top, bottom, with each tag naming the kind, because
        // Particles.borders is read by kind index.
        particles.borders = new GameObject[] {
            quad(prefabs, "border_bricks"), quad(prefabs, "border_side"), quad(prefabs, "border_top"), quad(prefabs, "border_bottom")
        };
        // The outline prefab has a null tag, so quad names it "outline".
        particles.outlines = new GameObject[] { quad(prefabs, null) };

        SoundManager sound = new GameObject("SoundManager").AddComponent<SoundManager>();
        sound.gameObject.AddComponent<AudioSource>();
        // playSound looks a clip up by name, so these two names are the only ones callers can
        // pass.
        sound.clips = new AudioClip[] { new AudioClip { name = "inflate" }, new AudioClip { name = "deflate" } };

        controller.character = new GameObject("Character").AddComponent<Character>();
        controller.character.transform.position = at;
        controller.character.beard = new GameObject("beard");
        controller.character.beard.transform.parent = controller.character.transform;
        // The beard sits 0.4 to the right of and 0.6 below the character, and moves with it as its
        // child.
        controller.character.beard.transform.localPosition = new Vector3(0.4f, -0.6f, 0);
        return controller;
    }

    // A sprite's prefab: a quad mesh with four UVs.
    private static GameObject quad(GameObject prefabs, string tag) {
        GameObject prefab = new GameObject(tag ?? "outline");
        prefab.tag = tag;
        prefab.transform.parent = prefabs.transform;
        Mesh mesh = new Mesh();
        // Corners run clockwise from bottom-left, the two triangles share the 0-2 diagonal, and
        // each UV is its corner plus 0.5.
        mesh.vertices = new Vector3[] { new Vector3(-0.5f, -0.5f), new Vector3(-0.5f, 0.5f), new Vector3(0.5f, 0.5f), new Vector3(0.5f, -0.5f) };
        mesh.triangles = new int[] { 0, 1, 2, 0, 2, 3 };
        mesh.uv = new Vector2[] { new Vector2(0, 0), new Vector2(0, 1), new Vector2(1, 1), new Vector2(1, 0) };
        prefab.AddComponent<MeshFilter>().mesh = mesh;
        return prefab;
    }

    public static void Main(string[] args) {
        int theme = 0;
        Vector2 at = new Vector2(-6, -12);
        List<string> files = new List<string>();
        for (int i = 0; i < args.Length; i++) {
            if (args[i] == "--theme") {
                // Each flag takes the following argument or arguments as its value. A flag at the
                // end of the list throws IndexOutOfRangeException, and a value that is not a
                // number throws FormatException.
                theme = int.Parse(args[++i]);
            } else if (args[i] == "--at") {
                // Invariant culture, so "1.5" parses the same whatever the machine's locale.
                at = new Vector2(float.Parse(args[++i], CultureInfo.InvariantCulture), float.Parse(args[++i], CultureInfo.InvariantCulture));
            } else {
                files.Add(args[i]);
            }
        }
        if (files.Count == 0) {
            Console.WriteLine("usage: Example [--theme N] [--at X Y] chunk.xml...");
            return;
        }

        GameController controller = buildScene(files.ToArray(), theme, at);
        Engine.step();
        // Walls are numbered across all chunks, in chunk order and then in shape order.
        List<Shape> walls = controller.chunks.SelectMany(chunk => chunk.shapes).ToList();
        for (int i = 0; i < walls.Count; i++) {
            // A vertex counts as pinned when its inflated and deflated positions are exactly
            // equal.
            int pinned = Enumerable.Range(0, walls[i].vertices2D.Count).Count(j => walls[i].inflatedVertices[j] == walls[i].deflatedVertices[j]);
            // Each triangle takes three indexes.
            Console.WriteLine("wall " + i + ": " + walls[i].vertices2D.Count + " vertices, " + walls[i].indexes.Count / 3 + " triangles, " + pinned + " pinned");
        }
        run(controller, walls, true, 30);
        // The release run starts from wherever the held run left the walls.
        run(controller, walls, false, 60);
    }

    private static void run(GameController controller, List<Shape> walls, bool held, int steps) {
        // GameController.FixedUpdate copies this button into holding on each step.
        Input.mouseButtons[0] = held;
        for (int i = 0; i < steps; i++) {
            Engine.step();
        }
        Console.WriteLine("after " + steps + (held ? " held" : " released") + " steps:");
        for (int i = 0; i < walls.Count; i++) {
            // This is the largest distance of any vertex from its deflated position, measured in
            // the wall's own space.
            float max = Enumerable.Range(0, walls[i].vertices2D.Count).Max(j => (walls[i].vertices2D[j] - walls[i].deflatedVertices[j]).magnitude);
            Console.WriteLine("wall " + i + ": vertices up to " + max.ToString("0.00", CultureInfo.InvariantCulture) + " from rest");
        }
        Particles particles = Particles.instance;
        // Counts active copies across all four border pools; the next line counts only the single
        // outline prefab's pool.
        int borders = particles.borders.Sum(prefab => particles.pools[prefab].Count(copy => copy.activeSelf));
        int outlines = particles.pools[particles.outlines[0]].Count(copy => copy.activeSelf);
        Console.WriteLine(borders + " borders and " + outlines + " outlines shown");
    }
}
