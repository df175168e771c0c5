using System.Collections.Generic;
using UnityEngine;

public class Chunk : MonoBehaviour
{
    public ChunkTemplate template;
    public List<Tile> tiles = new List<Tile>();
    public List<Shape> shapes = new List<Shape>();

    /// <summary>
    /// Builds what the template holds: the tiles first, since each wall pins its vertices that lie
    /// near one, then a wall for each outline.
    /// </summary>
    public void init() {
        for (int i = 0; i < template.tiles.Count; i++) {
            GameObject tileObject = new GameObject("tile " + i);
            tileObject.transform.parent = this.transform;
            Tile tile = tileObject.AddComponent<Tile>();
            tile.points = template.tiles[i];
            tiles.Add(tile);
        }
        for (int i = 0; i < template.walls.Count; i++) {
            GameObject wall = new GameObject("wall " + i);
            wall.transform.parent = this.transform;
            Shape shape = wall.AddComponent<Shape>();
            shape.create(template.walls[i], this);
            shapes.Add(shape);
        }
        for (int i = 0; i < shapes.Count; i++) {
            shapes[i].checkTilesProximity();
        }
    }
}
