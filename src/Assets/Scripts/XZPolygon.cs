/*
 * Keeps the polygon's points with their XZ bounding box, computed once when constructed, so
 * Contains can reject far points cheaply before testing every edge.
 */
using UnityEngine;
using System.Collections.Generic;

// A polygon in the XZ plane (y is ignored).
public class XZPolygon
{
    public List<Vector3> mlPoints;
    private float mfMinX = float.PositiveInfinity, mfMaxX = float.NegativeInfinity;
    private float mfMinZ = float.PositiveInfinity, mfMaxZ = float.NegativeInfinity;

    public XZPolygon(List<Vector3> lPoints)
    {
        mlPoints = lPoints;
        foreach (Vector3 vPoint in lPoints)
        {
            mfMinX = Mathf.Min(mfMinX, vPoint.x); mfMaxX = Mathf.Max(mfMaxX, vPoint.x);
            mfMinZ = Mathf.Min(mfMinZ, vPoint.z); mfMaxZ = Mathf.Max(mfMaxZ, vPoint.z);
        }
    }

    // Even-odd rule: count the edges crossed by a ray going towards +x
    public bool Contains(Vector3 vPoint)
    {
        // With no points the bounds stay infinite with min above max, so every point is rejected
        // here.
        if (vPoint.x < mfMinX || vPoint.x > mfMaxX || vPoint.z < mfMinZ || vPoint.z > mfMaxZ)
            return false;

        bool bInside = false;
        for (int i = 0, j = mlPoints.Count - 1; i < mlPoints.Count; j = i++)
        {
            Vector3 a = mlPoints[i];
            Vector3 b = mlPoints[j];
            // Both sides compare strictly, so b.z - a.z cannot be zero below. Edge (0,0)-(2,2) at
            // point (0.5,1) crosses at x=1, and 0.5 < 1 toggles.
            if ((a.z > vPoint.z) != (b.z > vPoint.z)
                && vPoint.x < a.x + (vPoint.z - a.z) * (b.x - a.x) / (b.z - a.z))
            {
                bInside = !bInside;
            }
        }
        return bInside;
    }
}
