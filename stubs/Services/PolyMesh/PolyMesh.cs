// Working replacement for the PolyMesh component and its Triangulate helper (global namespace):
// the polygon's edge points (its key points, straight edges) and a polygon's signed area.
using System.Collections.Generic;
using UnityEngine;

public class PolyMesh : MonoBehaviour
{
    // Polygon corners in the object's local space (x, y), in winding order.
    public List<Vector3> keyPoints = new List<Vector3>();

    // The polygon's edge points in local space.
    public List<Vector3> GetEdgePoints()
    {
        return new List<Vector3>(keyPoints);
    }
}

public static class Triangulate
{
    // Signed area on the xy plane (shoelace): positive counter-clockwise, negative clockwise.
    public static float Area(IList<Vector3> points)
    {
        float twice = 0f;
        for (int i = 0, n = points.Count; i < n; i++)
        {
            Vector3 a = points[i];
            Vector3 b = points[(i + 1) % n];
            twice += a.x * b.y - b.x * a.y;
        }
        return twice * 0.5f;
    }
}
