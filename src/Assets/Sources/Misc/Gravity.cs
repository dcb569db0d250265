using UnityEngine;

public static class Gravity
{
    private static readonly int TERRAIN_LAYER_MASK = 1 << LayerMask.NameToLayer("Terrain");
    private const float RAY_START_HEIGHT = 1000f;
    private const float RAY_LENGTH = 2000f;

    // The point moved vertically onto the terrain's surface; unchanged where there is no terrain.
    public static Vector3 GlueToGround(Vector3 vPoint)
    {
        RaycastHit hit;
        if (Physics.Raycast(new Vector3(vPoint.x, RAY_START_HEIGHT, vPoint.z), Vector3.down, out hit, RAY_LENGTH, TERRAIN_LAYER_MASK))
        {
            vPoint.y = hit.point.y;
        }
        return vPoint;
    }
}
