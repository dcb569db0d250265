using UnityEngine;
using System.Collections.Generic;

// A mesh built face by face, then put on a game object as a UnityEngine.Mesh.
public class CustomMesh
{
	private List<Vertex> mlVertices = new List<Vertex>();
	private List<int> mlTriangles = new List<int>();
	private Mesh mMesh; // the Mesh made by the last AttachMeshTo

	public Vertex AddVertex(Vector3 vPos)
	{
		// A vertex's index is its place in mlVertices and triangles store only that index, so
		// vertices must never be removed or reordered.
		Vertex vertex = new Vertex(vPos, mlVertices.Count);
		mlVertices.Add(vertex);
		return vertex;
	}

	// A new vertex at the place of the given one (vertices are not shared between faces of different uv)
	public Vertex AddVertex(Vertex vertex)
	{
		return AddVertex(vertex.mvPos);
	}

	public void AddTriangle(Vertex a, Vertex b, Vertex c, bool bFlip = false)
	{
		mlTriangles.Add(a.miIndex);
		// bFlip swaps b and c, reversing the winding so the face's front turns to the other side.
		mlTriangles.Add(bFlip ? c.miIndex : b.miIndex);
		mlTriangles.Add(bFlip ? b.miIndex : c.miIndex);
	}

	public void AddQuadrangle(Vertex a, Vertex b, Vertex c, Vertex d, bool bFlip = false)
	{
		// The quad is split along the diagonal a–c, so a, b, c, d must go in order around it.
		AddTriangle(a, b, c, bFlip);
		AddTriangle(a, c, d, bFlip);
	}

	// Puts the mesh on the object's MeshFilter (refilling the Mesh already there, so that colliders using it follow),
	// the material on its MeshRenderer, and makes its MeshCollider (added if missing) use the mesh.
	public void AttachMeshTo(GameObject meshObject, Material material)
	{
		MeshFilter filter = meshObject.GetComponent<MeshFilter>();
		if (filter == null)
			filter = meshObject.AddComponent<MeshFilter>();

		mMesh = filter.sharedMesh;
		if (mMesh == null)
		{
			mMesh = new Mesh();
			filter.sharedMesh = mMesh;
		}
		else
		{
			// Clearing first drops the old triangles, which could index past the new vertex arrays
			// if there are fewer vertices.
			mMesh.Clear();
		}

		int iCount = mlVertices.Count;
		Vector3[] aPositions = new Vector3[iCount];
		Vector2[] aUV = new Vector2[iCount];
		Color[] aColors = new Color[iCount];
		for (int i = 0; i < iCount; i++)
		{
			aPositions[i] = mlVertices[i].mvPos;
			aUV[i] = mlVertices[i].mvUV;
			aColors[i] = mlVertices[i].mColor;
		}
		// Vertices go in before triangles, because Unity checks triangle indices against the
		// current vertex count.
		mMesh.vertices = aPositions;
		mMesh.triangles = mlTriangles.ToArray();
		mMesh.uv = aUV;
		mMesh.colors = aColors;
		// Normals are averaged over the faces sharing a vertex, so an edge is only hard where
		// AddVertex(Vertex) made separate vertices.
		mMesh.RecalculateNormals();
		mMesh.RecalculateBounds();

		MeshRenderer meshRenderer = meshObject.GetComponent<MeshRenderer>();
		if (meshRenderer == null)
			meshRenderer = meshObject.AddComponent<MeshRenderer>();
		// With a null material the renderer keeps whatever material it already has.
		if (material != null)
			meshRenderer.material = material;

		// This comes after the mesh is filled, so the collider rebuilds from the new geometry.
		AddMeshCollider(meshObject);
	}

	// Makes the object's MeshCollider use the mesh made by AttachMeshTo
	public void AddMeshCollider(GameObject meshObject)
	{
		// If AttachMeshTo has not run yet, mMesh is null and the collider is left with no mesh.
		MeshCollider meshCollider = meshObject.GetComponent<MeshCollider>();
		if (meshCollider == null)
			meshCollider = meshObject.AddComponent<MeshCollider>();
		meshCollider.sharedMesh = null; // Unity only rereads a mesh assigned anew
		meshCollider.sharedMesh = mMesh;
	}
}
