using System.Collections.Generic;
using UnityEngine;

// Draws the map's path line through the given points with the LineRenderer on the same object.
[RequireComponent(typeof(LineRenderer))]
public class CurveLineRenderer : MonoBehaviour
{
    private readonly List<Vector3> theVertices = new List<Vector3>();

    public void ClearVertices()
    {
        theVertices.Clear();
        Apply();
    }

    public void SetVertices(List<Vector3> vertices)
    {
        theVertices.Clear();
        theVertices.AddRange(vertices);
        Apply();
    }

    private void Apply()
    {
        LineRenderer line = GetComponent<LineRenderer>();
        line.positionCount = theVertices.Count;
        line.SetPositions(theVertices.ToArray());
    }
}
