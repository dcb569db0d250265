using UnityEngine;

// A vertex of a CustomMesh (a class: cross sections keep it and colour it after adding it).
public class Vertex
{
	public Vector3 mvPos;
	public Vector2 mvUV;
	public Color mColor = Color.white;
	public int miIndex; // index in its mesh

	public Vertex(Vector3 vPos, int iIndex)
	{
		mvPos = vPos;
		miIndex = iIndex;
	}

	public void SetUV(float u, float v)
	{
		mvUV = new Vector2(u, v);
	}
}
