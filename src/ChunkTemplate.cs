using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

/// <summary>
/// A chunk file, read with XmlSerializer: the chunk's height (its content lies between y = 0 and
/// y = -top), the wall outlines (clockwise) and the tile outlines, all in chunk space.
/// </summary>
public class ChunkTemplate
{
    public float top;
    [XmlArrayItem("outline")]
    public List<List<Vector2>> walls = new List<List<Vector2>>();
    [XmlArrayItem("outline")]
    public List<List<Vector2>> tiles = new List<List<Vector2>>();
    [XmlIgnore]
    public string fileName; //the file it came from
}
