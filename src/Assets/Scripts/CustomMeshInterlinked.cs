using UnityEngine;
using System.Collections;
using System.Collections.Generic;

// The landscape mesh (taken in world space), from which the part inside a polygon can be punched out.
public class CustomMeshInterlinked
{
    private Vector3[] maWorldVertices;
    private Vector2[] maUV;
    private Color[] maColors;
    private int[] maTriangles;
    private float mfMinX = float.PositiveInfinity, mfMaxX = float.NegativeInfinity;
    private float mfMinZ = float.PositiveInfinity, mfMaxZ = float.NegativeInfinity;

    public CustomMeshInterlinked(MeshFilter landscape)
    {
        Mesh mesh = landscape.sharedMesh;
        Vector3[] aVertices = mesh.vertices;
        maWorldVertices = new Vector3[aVertices.Length];
        for (int i = 0; i < aVertices.Length; i++)
        {
            Vector3 vWorld = landscape.transform.TransformPoint(aVertices[i]);
            maWorldVertices[i] = vWorld;
            mfMinX = Mathf.Min(mfMinX, vWorld.x); mfMaxX = Mathf.Max(mfMaxX, vWorld.x);
            mfMinZ = Mathf.Min(mfMinZ, vWorld.z); mfMaxZ = Mathf.Max(mfMaxZ, vWorld.z);
        }
        maUV = mesh.uv;
        maColors = mesh.colors;
        maTriangles = mesh.triangles;
    }

    // The polygon with its points brought inside the landscape's XZ bounds
    public XZPolygon FitIntoBoundingBox(XZPolygon polygon)
    {
        List<Vector3> lPoints = new List<Vector3>(polygon.mlPoints.Count);
        foreach (Vector3 vPoint in polygon.mlPoints)
        {
            lPoints.Add(new Vector3(Mathf.Clamp(vPoint.x, mfMinX, mfMaxX), vPoint.y, Mathf.Clamp(vPoint.z, mfMinZ, mfMaxZ)));
        }
        return new XZPolygon(lPoints);
    }

    // Puts the part of the source landscape inside (or outside) the polygon on the target object (created when null),
    // one frame later so that the calculating veil shows, then tells the caller through OnPunchOutDone.
    public void PunchOutAndInitialize(Railroad caller, XZPolygon polygon, bool bKeepInside, GameObject target, string strName, string strLayer, CustomMeshInterlinked source, Material material, bool bCollider)
    {
        caller.StartCoroutine(PunchOut(caller, polygon, bKeepInside, target, strName, strLayer, source, material, bCollider));
    }

    private IEnumerator PunchOut(Railroad caller, XZPolygon polygon, bool bKeepInside, GameObject target, string strName, string strLayer, CustomMeshInterlinked source, Material material, bool bCollider)
    {
        yield return null;

        if (target == null)
        {
            target = new GameObject(strName);
            target.transform.parent = caller.transform;
            target.transform.localPosition = Vector3.zero;
            target.transform.localScale = Vector3.one;
            target.layer = LayerMask.NameToLayer(strLayer);
        }

        CustomMesh customMesh = source.ExtractPart(polygon, bKeepInside, target.transform);
        customMesh.AttachMeshTo(target, material);
        if (bCollider)
            customMesh.AddMeshCollider(target);

        caller.OnPunchOutDone(target);
    }

    // The triangles whose centroid is inside (or outside) the polygon, with their vertices in the target's local space
    private CustomMesh ExtractPart(XZPolygon polygon, bool bKeepInside, Transform target)
    {
        CustomMesh customMesh = new CustomMesh();
        Vertex[] aNewVertices = new Vertex[maWorldVertices.Length];
        bool bHasUV = maUV != null && maUV.Length == maWorldVertices.Length;
        bool bHasColors = maColors != null && maColors.Length == maWorldVertices.Length;

        for (int t = 0; t + 2 < maTriangles.Length; t += 3)
        {
            Vector3 vCentroid = (maWorldVertices[maTriangles[t]] + maWorldVertices[maTriangles[t + 1]] + maWorldVertices[maTriangles[t + 2]]) / 3f;
            if (polygon.Contains(vCentroid) != bKeepInside)
                continue;

            for (int k = 0; k < 3; k++)
            {
                int i = maTriangles[t + k];
                if (aNewVertices[i] == null)
                {
                    Vertex vertex = customMesh.AddVertex(target.InverseTransformPoint(maWorldVertices[i]));
                    if (bHasUV) vertex.mvUV = maUV[i];
                    if (bHasColors) vertex.mColor = maColors[i];
                    aNewVertices[i] = vertex;
                }
            }
            customMesh.AddTriangle(aNewVertices[maTriangles[t]], aNewVertices[maTriangles[t + 1]], aNewVertices[maTriangles[t + 2]]);
        }
        return customMesh;
    }
}
