using UnityEngine;

public static class GeometryToolbox
{
    // Whether segments [a1 b1] and [a2 b2] cross each other in the XZ plane (touching does not count).
    public static bool SegmentsIntersectXZ(Vector3 a1, Vector3 b1, Vector3 a2, Vector3 b2)
    {
        return CrossXZ(a1, b1, a2) * CrossXZ(a1, b1, b2) < 0 && CrossXZ(a2, b2, a1) * CrossXZ(a2, b2, b1) < 0;
    }

    // Which side of the line (a b) the point p lies on (sign), in the XZ plane
    private static float CrossXZ(Vector3 a, Vector3 b, Vector3 p)
    {
        return (b.x - a.x) * (p.z - a.z) - (b.z - a.z) * (p.x - a.x);
    }
}
