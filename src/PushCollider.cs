using UnityEngine;

/// <summary>
/// Holds back the edge of a wall that the character (or its beard) touches: point1 and point2 stand
/// on the live positions of that edge's two vertices, so while held the wall keeps them where they
/// are, and on release it eases them back.
/// </summary>
public class PushCollider : MonoBehaviour
{
    public enum SOURCE
    {
        CHARACTER,
        BEARD
    }

    public const float REACH = 3; //how far a wall inflates: nearer to an edge, the source touches it

    public Shape shape;
    public SOURCE source;
    public GameObject point1;
    public GameObject point2;
    public int contourPt1 = -1; //corners of the touched contour edge, -1 while nothing touches
    public int contourPt2 = -1;
    public int softVertex1 = -1; //their mesh vertices
    public int softVertex2 = -1;

    public void init(Shape _shape, SOURCE _source) {
        shape = _shape;
        source = _source;
        point1 = new GameObject("point1");
        point1.transform.parent = this.transform;
        point2 = new GameObject("point2");
        point2.transform.parent = this.transform;
    }

    void FixedUpdate() {
        Character character = GameController.instance.character;
        Transform sourceTransform = source == SOURCE.CHARACTER ? character.transform : character.beard.transform;
        Vector2 p = sourceTransform.position - shape.transform.position;

        Vector2 dir = Vector2.zero;
        int indexVertex = 0;
        if (shape.minimumDistanceToAnEdge(p, ref dir, ref indexVertex) < REACH) {
            contourPt1 = indexVertex;
            contourPt2 = (indexVertex + 1) % shape.contours.Count;
            softVertex1 = shape.contourIndexes[contourPt1];
            softVertex2 = shape.contourIndexes[contourPt2];
            point1.transform.position = shape.transform.position + (Vector3)shape.vertices2D[softVertex1];
            point2.transform.position = shape.transform.position + (Vector3)shape.vertices2D[softVertex2];
        } else {
            contourPt1 = -1;
            contourPt2 = -1;
            softVertex1 = -1;
            softVertex2 = -1;
        }
    }
}
