using System.Collections.Generic;
using UnityEngine;

public class Tile : MonoBehaviour
{
    public List<Vector2> points = new List<Vector2>(); //outline, relative to the tile's position
}
