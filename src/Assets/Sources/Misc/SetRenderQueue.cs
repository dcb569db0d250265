using UnityEngine;

/// <summary>
/// Sets the render queues for each material on this renderer
/// </summary>
[AddComponentMenu("Rendering/SetRenderQueue")]
public class SetRenderQueue : MonoBehaviour
{
    [SerializeField]
    protected int[] m_queues = new int[] { 3000 };

    protected void Awake()
    {
        var mats = renderer.materials;
        for(var i=0; i < mats.Length && i<m_queues.Length; i++) {
            mats[i].renderQueue = m_queues[i];
        }
    }
}
