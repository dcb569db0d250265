/*
 * Renders this camera into its own offscreen texture of miWidth by miHeight, created in Awake; the
 * camera stays off until ActivateFor moves its grandparent to a point.
 */
using UnityEngine;

public class ZoomCam : MonoBehaviour {
    public int miWidth;
    public int miHeight;

    public RenderTexture MyRenderTexture {
        get; set;
    }

    void Awake() {
        MyRenderTexture = new RenderTexture(miWidth, miHeight, 64);

        camera.enabled = false;
        camera.targetTexture = MyRenderTexture;
    }

    public void ActivateFor(Vector3 vPoint) {
        transform.parent.parent.position = vPoint;
        camera.enabled = true;
    }

    public void Deactivate() {
        camera.enabled = false;
    }
}
