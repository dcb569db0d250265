// Plain stand-in for the Unity engine (no rendering): Mesh, MeshFilter, Renderer, MeshRenderer, Material, Shader,
// Texture, Texture2D, RenderTexture, Projector, Animator, TextAsset and Camera (projection maths only).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        Vector3[] m_Vertices = new Vector3[0];
        int[] m_Triangles = new int[0];
        Vector2[] m_Uv = new Vector2[0];
        Color[] m_Colors = new Color[0];
        internal int version;   // bumped when vertices or triangles change (physics caches)

        // Getters return copies, as Unity does.
        public Vector3[] vertices
        {
            get { return (Vector3[])m_Vertices.Clone(); }
            set { m_Vertices = value == null ? new Vector3[0] : (Vector3[])value.Clone(); version++; }
        }
        public int[] triangles
        {
            get { return (int[])m_Triangles.Clone(); }
            set
            {
                int[] t = value ?? new int[0];
                if (t.Length % 3 != 0) { Debug.LogError("Failed setting triangles. The number of supplied triangle indices must be a multiple of 3."); return; }
                foreach (int i in t)
                    if (i < 0 || i >= m_Vertices.Length)
                    {
                        Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices.");
                        return;
                    }
                m_Triangles = (int[])t.Clone();
                version++;
            }
        }
        public Vector2[] uv { get { return (Vector2[])m_Uv.Clone(); } set { m_Uv = value == null ? new Vector2[0] : (Vector2[])value.Clone(); } }
        public Color[] colors { get { return (Color[])m_Colors.Clone(); } set { m_Colors = value == null ? new Color[0] : (Color[])value.Clone(); } }

        internal Vector3[] VerticesRaw { get { return m_Vertices; } }
        internal int[] TrianglesRaw { get { return m_Triangles; } }

        public void Clear()
        {
            m_Vertices = new Vector3[0]; m_Triangles = new int[0]; m_Uv = new Vector2[0]; m_Colors = new Color[0];
            version++;
        }

        // Bounds and normals serve rendering only, which the stand-in does not do.
        public void RecalculateBounds() { }
        public void RecalculateNormals() { }
    }

    public class MeshFilter : Component
    {
        Mesh m_Mesh;
        public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; } }
    }

    // No per-renderer material instancing: material/materials are the shared ones.
    public class Renderer : Component
    {
        bool m_Enabled = true;
        Material[] m_Materials = new Material[0];

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        public Material material
        {
            get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set { if (m_Materials.Length == 0) m_Materials = new[] { value }; else m_Materials[0] = value; }
        }
        public Material[] materials
        {
            get { return (Material[])m_Materials.Clone(); }
            set { m_Materials = value == null ? new Material[0] : (Material[])value.Clone(); }
        }
    }

    public class MeshRenderer : Renderer { }

    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();
        Shader() { }
        /// <summary>
        /// Every shader reports queue 2000 in this stub, while Unity reads the queue from the
        /// shader itself, so transparent shaders give 3000.
        /// </summary>
        public int renderQueue { get { return 2000; } }
        /// <summary>
        /// Any non-null name yields a shader here, made and cached on first use; Unity returns null
        /// for a name it cannot find.
        /// </summary>
        public static Shader Find(string name)
        {
            Shader s;
            if (name == null) return null;
            if (!s_Shaders.TryGetValue(name, out s) || s == null) s_Shaders[name] = s = new Shader { name = name };
            return s;
        }
    }

    public class Material : Object
    {
        int m_RenderQueue = -1;

        public Material(Shader shader) { this.shader = shader; color = Color.white; }

        public Shader shader { get; set; }
        public Color color { get; set; }
        public int renderQueue
        {
            get { return m_RenderQueue >= 0 ? m_RenderQueue : (shader != null ? shader.renderQueue : 2000); }
            set { m_RenderQueue = value; }
        }
    }

    public class Texture : Object
    {
        internal int m_Width, m_Height;
        public int width { get { return m_Width; } }
        public int height { get { return m_Height; } }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { m_Width = width; m_Height = height; }
    }

    public class RenderTexture : Texture
    {
        /// <summary>
        /// The depth argument is ignored in this stub, whereas Unity keeps it as the depth buffer's
        /// bit count.
        /// </summary>
        public RenderTexture(int width, int height, int depth) { m_Width = width; m_Height = height; }
    }

    public class Projector : Behaviour { }

    public class Animator : Behaviour
    {
        /// <summary>
        /// The trigger is ignored here; Unity sets it on the animator's controller.
        /// </summary>
        public void SetTrigger(string name) { }
    }

    public class TextAsset : Object
    {
        readonly string m_Text;
        public TextAsset(string text) { m_Text = text ?? ""; }   // stand-in constructor
        public string text { get { return m_Text; } }
        public override string ToString() { return m_Text; }
    }

    // Perspective camera over Screen.width x Screen.height, looking along transform.forward with transform.up up.
    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        /// <summary>
        /// Fixed at 0.3 with no setter here; in Unity 0.3 is only the default and it can be set.
        /// </summary>
        public float nearClipPlane { get; } = 0.3f;
        public RenderTexture targetTexture { get; set; }
        public float aspect { get { return (float)Screen.width / Screen.height; } }

        public static Camera main
        {
            get
            {
                foreach (Camera c in Host.cameras)
                    if (!c.destroyed && c.m_Enabled && c.m_GameObject.tag == "MainCamera" && c.m_GameObject.activeInHierarchy) return c;
                return null;
            }
        }

        /// <summary>
        /// Does nothing in this stub; Unity renders the camera's view, into targetTexture when one
        /// is set.
        /// </summary>
        public void Render() { }

        float TanHalfFov { get { return (float)Math.Tan(fieldOfView * Math.PI / 360.0); } }

        public Ray ScreenPointToRay(Vector3 position)
        {
            Transform t = transform;
            float tan = TanHalfFov;
            float x = (position.x / Screen.width * 2f - 1f) * tan * aspect;
            float y = (position.y / Screen.height * 2f - 1f) * tan;
            Vector3 dir = t.right * x + t.up * y + t.forward;
            return new Ray(t.position + dir * nearClipPlane, dir);
        }

        // x, y in pixels (origin bottom-left), z = depth along forward.
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Transform t = transform;
            Vector3 v = position - t.position;
            float z = Vector3.Dot(v, t.forward);
            float tan = TanHalfFov;
            float x = Vector3.Dot(v, t.right) / (z * tan * aspect);
            float y = Vector3.Dot(v, t.up) / (z * tan);
            return new Vector3((x + 1f) * 0.5f * Screen.width, (y + 1f) * 0.5f * Screen.height, z);
        }
    }
}
