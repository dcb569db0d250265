// Plain stand-in for the Unity engine (no simulation): Collider, BoxCollider, MeshCollider, RaycastHit and Physics
// queries (raycasts against the enabled colliders of active scene objects).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Physics queries run a raycast against each usable collider in Host.colliders on a matching
    /// layer and keep the nearest hit. Boxes are tested by clipping the ray against the box in its
    /// local space. Meshes are tested through a cached grid of world-space triangles, which is
    /// rebuilt when the mesh, its version or the transform changes.
    /// </summary>
    public struct RaycastHit
    {
        internal Vector3 m_Point, m_Normal;
        /// <summary>
        /// Unity exposes this value as the public RaycastHit.distance; this stub keeps it internal,
        /// with no public getter.
        /// </summary>
        internal float m_Distance;
        internal Collider m_Collider;

        public Vector3 point { get { return m_Point; } }
        public Vector3 normal { get { return m_Normal; } }
        public Collider collider { get { return m_Collider; } }
    }

    public class Collider : Component
    {
        bool m_Enabled = true;
        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        public bool isTrigger { get; set; }

        internal bool Usable { get { return !destroyed && m_Enabled && m_GameObject.activeInHierarchy; } }

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = new RaycastHit();
            if (!Usable) return false;
            return Cast(ray.origin, ray.direction.normalized, maxDistance, out hitInfo);
        }

        // dir is normalized; the closest hit within [0, maxDistance] of a sphere of that radius (0: a ray).
        internal bool Cast(Vector3 origin, Vector3 dir, float maxDistance, out RaycastHit hit, float radius = 0)
        {
            hit = new RaycastHit();
            float t;
            Vector3 normal;
            if (!CastLocal(origin, dir, maxDistance, radius, out t, out normal)) return false;
            hit.m_Point = origin + dir * t - normal * radius;
            hit.m_Normal = normal;
            hit.m_Distance = t;
            hit.m_Collider = this;
            return true;
        }

        internal virtual bool CastLocal(Vector3 origin, Vector3 dir, float maxDistance, float radius, out float t, out Vector3 normal)
        {
            t = 0; normal = Vector3.zero;
            return false;
        }

        internal virtual bool TryGetWorldBounds(out Vector3 min, out Vector3 max)
        {
            min = max = Vector3.zero;
            return false;
        }
    }

    // Oriented box (size in local space, centred on the transform). A ray starting inside the box does not hit it;
    // a sphere is cast as a ray against the box grown by its radius.
    public class BoxCollider : Collider
    {
        /// <summary>
        /// This stub has no center property, unlike Unity's BoxCollider, so the box cannot be
        /// offset from the transform.
        /// </summary>
        public Vector3 size { get; set; } = Vector3.one;

        internal override bool CastLocal(Vector3 origin, Vector3 dir, float maxDistance, float radius, out float t, out Vector3 normal)
        {
            t = 0; normal = Vector3.zero;
            Affine m = transform.LocalToWorld, inv = m.Inverse();
            Vector3 o = inv.MultiplyPoint(origin), d = inv.MultiplyVector(dir);   // same t as in world space
            Vector3 s = size;
            float[] hi = { Math.Abs(s.x) * 0.5f + radius / m.X.magnitude, Math.Abs(s.y) * 0.5f + radius / m.Y.magnitude, Math.Abs(s.z) * 0.5f + radius / m.Z.magnitude };
            float[] lo = { -hi[0], -hi[1], -hi[2] };
            float[] oo = { o.x, o.y, o.z }, dd = { d.x, d.y, d.z };
            double tNear = double.NegativeInfinity, tFar = double.PositiveInfinity;
            int axis = -1;
            float sign = 0;
            for (int i = 0; i < 3; i++)
            {
                if (dd[i] == 0)
                {
                    if (oo[i] < lo[i] || oo[i] > hi[i]) return false;
                    continue;
                }
                double t1 = (lo[i] - oo[i]) / (double)dd[i], t2 = (hi[i] - oo[i]) / (double)dd[i];
                float entrySign = -1;
                if (t1 > t2) { double tmp = t1; t1 = t2; t2 = tmp; entrySign = 1; }
                if (t1 > tNear) { tNear = t1; axis = i; sign = entrySign; }
                if (t2 < tFar) tFar = t2;
                if (tNear > tFar) return false;
            }
            if (axis < 0 || tNear < 0 || tNear > maxDistance) return false;   // inside (or no entry face), or too far
            t = (float)tNear;
            Vector3 local = axis == 0 ? new Vector3(sign, 0, 0) : axis == 1 ? new Vector3(0, sign, 0) : new Vector3(0, 0, sign);
            // normals transform with the inverse transpose
            normal = new Vector3(Vector3.Dot(inv.X, local), Vector3.Dot(inv.Y, local), Vector3.Dot(inv.Z, local)).normalized;
            return true;
        }

        internal override bool TryGetWorldBounds(out Vector3 min, out Vector3 max)
        {
            Affine m = transform.LocalToWorld;
            Vector3 h = size * 0.5f;
            min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
            max = new Vector3(float.MinValue, float.MinValue, float.MinValue);
            for (int i = 0; i < 8; i++)
            {
                Vector3 p = m.MultiplyPoint(new Vector3((i & 1) == 0 ? -h.x : h.x, (i & 2) == 0 ? -h.y : h.y, (i & 4) == 0 ? -h.z : h.z));
                min = new Vector3(Math.Min(min.x, p.x), Math.Min(min.y, p.y), Math.Min(min.z, p.z));
                max = new Vector3(Math.Max(max.x, p.x), Math.Max(max.y, p.y), Math.Max(max.z, p.z));
            }
            return true;
        }
    }

    // Triangles of sharedMesh in world space, two-sided. Picks the MeshFilter's mesh when added.
    public class MeshCollider : Collider
    {
        Mesh m_SharedMesh;
        /// <summary>
        /// Unlike this stub, Unity's mesh colliders by default do not report hits on back faces for
        /// raycasts.
        /// </summary>
        [NonSerialized] TriangleGrid m_Grid;

        public Mesh sharedMesh { get { return m_SharedMesh; } set { m_SharedMesh = value; m_Grid = null; } }

        internal override void OnAddedInternal()
        {
            MeshFilter filter = GetComponent<MeshFilter>();
            if (filter != null && m_SharedMesh == null) m_SharedMesh = filter.sharedMesh;
        }

        TriangleGrid Grid
        {
            get
            {
                Mesh mesh = m_SharedMesh;
                if (mesh == null) return null;
                if (m_Grid != null && m_Grid.stamp == Transform.Stamp && m_Grid.mesh == mesh && m_Grid.version == mesh.version)
                    return m_Grid;
                Affine world = transform.LocalToWorld;
                if (m_Grid == null || !ReferenceEquals(m_Grid.mesh, mesh) || m_Grid.version != mesh.version || !m_Grid.matrix.SameAs(world))
                    m_Grid = new TriangleGrid(mesh, world);
                m_Grid.stamp = Transform.Stamp;
                return m_Grid;
            }
        }

        /// <summary>
        /// The radius argument is ignored here, so a sphere cast against a mesh is only a ray along
        /// its centre line. Unity sweeps the full sphere.
        /// </summary>
        internal override bool CastLocal(Vector3 origin, Vector3 dir, float maxDistance, float radius, out float t, out Vector3 normal)
        {
            t = 0; normal = Vector3.zero;
            TriangleGrid grid = Grid;
            return grid != null && grid.Raycast(origin, dir, maxDistance, out t, out normal);
        }

        internal override bool TryGetWorldBounds(out Vector3 min, out Vector3 max)
        {
            TriangleGrid grid = Grid;
            if (grid == null || grid.count == 0) { min = max = Vector3.zero; return false; }
            min = grid.min; max = grid.max;
            return true;
        }
    }

    // World-space triangles bucketed in a uniform XZ grid; rays walk the grid cells in order (2D DDA).
    internal sealed class TriangleGrid
    {
        public readonly Mesh mesh;
        public readonly int version;
        public readonly Affine matrix;
        public int stamp = -1;
        public readonly int count;
        public Vector3 min, max;
        readonly float[] m_Tri;          // per triangle: v0, e1 = v1 - v0, e2 = v2 - v0 (9 floats)
        readonly int m_Nx, m_Nz;
        readonly float m_CellX, m_CellZ;
        readonly int[] m_CellStart, m_CellItems;
        readonly int[] m_Mark;
        int m_Query;

        public TriangleGrid(Mesh mesh, Affine world)
        {
            this.mesh = mesh;
            version = mesh.version;
            matrix = world;
            Vector3[] verts = mesh.VerticesRaw;
            int[] tris = mesh.TrianglesRaw;
            Vector3[] wv = new Vector3[verts.Length];
            for (int i = 0; i < verts.Length; i++) wv[i] = world.MultiplyPoint(verts[i]);

            float[] data = new float[tris.Length * 3];
            int n = 0;
            float minX = float.MaxValue, minY = float.MaxValue, minZ = float.MaxValue;
            float maxX = float.MinValue, maxY = float.MinValue, maxZ = float.MinValue;
            for (int i = 0; i + 2 < tris.Length; i += 3)
            {
                int a = tris[i], b = tris[i + 1], c = tris[i + 2];
                if (a < 0 || b < 0 || c < 0 || a >= wv.Length || b >= wv.Length || c >= wv.Length) continue;
                Vector3 p0 = wv[a], p1 = wv[b], p2 = wv[c];
                data[n++] = p0.x; data[n++] = p0.y; data[n++] = p0.z;
                data[n++] = p1.x - p0.x; data[n++] = p1.y - p0.y; data[n++] = p1.z - p0.z;
                data[n++] = p2.x - p0.x; data[n++] = p2.y - p0.y; data[n++] = p2.z - p0.z;
                minX = Math.Min(minX, Math.Min(p0.x, Math.Min(p1.x, p2.x))); maxX = Math.Max(maxX, Math.Max(p0.x, Math.Max(p1.x, p2.x)));
                minY = Math.Min(minY, Math.Min(p0.y, Math.Min(p1.y, p2.y))); maxY = Math.Max(maxY, Math.Max(p0.y, Math.Max(p1.y, p2.y)));
                minZ = Math.Min(minZ, Math.Min(p0.z, Math.Min(p1.z, p2.z))); maxZ = Math.Max(maxZ, Math.Max(p0.z, Math.Max(p1.z, p2.z)));
            }
            m_Tri = data;
            count = n / 9;
            m_Mark = new int[count];
            if (count == 0) { m_Nx = m_Nz = 1; m_CellStart = new int[2]; m_CellItems = new int[0]; return; }
            min = new Vector3(minX, minY, minZ);
            max = new Vector3(maxX, maxY, maxZ);

            // about one cell per triangle, cells as square as the extent allows
            float ex = maxX - minX, ez = maxZ - minZ;
            int cells = Math.Min(count, 1 << 20);
            if (ex <= 0 && ez <= 0) { m_Nx = m_Nz = 1; }
            else if (ex <= 0) { m_Nx = 1; m_Nz = Math.Min(cells, 4096); }
            else if (ez <= 0) { m_Nz = 1; m_Nx = Math.Min(cells, 4096); }
            else
            {
                double side = Math.Sqrt(ex * (double)ez / cells);
                m_Nx = (int)Math.Max(1, Math.Min(4096, Math.Round(ex / side)));
                m_Nz = (int)Math.Max(1, Math.Min(4096, Math.Round(ez / side)));
            }
            m_CellX = ex > 0 ? ex / m_Nx : 1;
            m_CellZ = ez > 0 ? ez / m_Nz : 1;

            // triangles touching a cell border go into both cells
            double padX = 1e-4 * m_CellX + 1e-6, padZ = 1e-4 * m_CellZ + 1e-6;
            m_CellStart = new int[m_Nx * m_Nz + 1];
            for (int pass = 0; pass < 2; pass++)
            {
                int[] fill = pass == 1 ? new int[m_Nx * m_Nz] : null;
                for (int k = 0; k < count; k++)
                {
                    int o = k * 9;
                    float x0 = m_Tri[o], z0 = m_Tri[o + 2];
                    float tx0 = Math.Min(x0, Math.Min(x0 + m_Tri[o + 3], x0 + m_Tri[o + 6]));
                    float tx1 = Math.Max(x0, Math.Max(x0 + m_Tri[o + 3], x0 + m_Tri[o + 6]));
                    float tz0 = Math.Min(z0, Math.Min(z0 + m_Tri[o + 5], z0 + m_Tri[o + 8]));
                    float tz1 = Math.Max(z0, Math.Max(z0 + m_Tri[o + 5], z0 + m_Tri[o + 8]));
                    int ix0 = CellX(tx0 - padX), ix1 = CellX(tx1 + padX), iz0 = CellZ(tz0 - padZ), iz1 = CellZ(tz1 + padZ);
                    for (int iz = iz0; iz <= iz1; iz++)
                        for (int ix = ix0; ix <= ix1; ix++)
                        {
                            int cell = iz * m_Nx + ix;
                            if (pass == 0) m_CellStart[cell + 1]++;
                            else m_CellItems[m_CellStart[cell] + fill[cell]++] = k;
                        }
                }
                if (pass == 0)
                {
                    for (int c = 0; c < m_Nx * m_Nz; c++) m_CellStart[c + 1] += m_CellStart[c];
                    m_CellItems = new int[m_CellStart[m_Nx * m_Nz]];
                }
            }
        }

        int CellX(double x) { return (int)Math.Max(0, Math.Min(m_Nx - 1, Math.Floor((x - min.x) / m_CellX))); }
        int CellZ(double z) { return (int)Math.Max(0, Math.Min(m_Nz - 1, Math.Floor((z - min.z) / m_CellZ))); }

        public bool Raycast(Vector3 origin, Vector3 dir, float maxDistance, out float hitT, out Vector3 normal)
        {
            hitT = 0; normal = Vector3.zero;
            if (count == 0) return false;
            // clip the ray to the (slightly inflated) bounding box
            double t0 = 0, t1 = maxDistance;
            double[] o = { origin.x, origin.y, origin.z }, d = { dir.x, dir.y, dir.z };
            double[] lo = { min.x, min.y, min.z }, hi = { max.x, max.y, max.z };
            for (int i = 0; i < 3; i++)
            {
                double pad = 1e-4 * Math.Max(1.0, hi[i] - lo[i]);
                double l = lo[i] - pad, h = hi[i] + pad;
                if (d[i] == 0) { if (o[i] < l || o[i] > h) return false; continue; }
                double a = (l - o[i]) / d[i], b = (h - o[i]) / d[i];
                if (a > b) { double tmp = a; a = b; b = tmp; }
                if (a > t0) t0 = a;
                if (b < t1) t1 = b;
                if (t0 > t1) return false;
            }

            m_Query++;
            if (m_Query == int.MaxValue) { Array.Clear(m_Mark, 0, m_Mark.Length); m_Query = 1; }
            double best = double.PositiveInfinity;
            int bestTri = -1;

            double sx = o[0] + d[0] * t0, sz = o[2] + d[2] * t0;
            int ix = CellX(sx), iz = CellZ(sz);
            int stepX = d[0] > 0 ? 1 : d[0] < 0 ? -1 : 0, stepZ = d[2] > 0 ? 1 : d[2] < 0 ? -1 : 0;
            double tMaxX = stepX == 0 ? double.PositiveInfinity : (min.x + (ix + (stepX > 0 ? 1 : 0)) * (double)m_CellX - o[0]) / d[0];
            double tMaxZ = stepZ == 0 ? double.PositiveInfinity : (min.z + (iz + (stepZ > 0 ? 1 : 0)) * (double)m_CellZ - o[2]) / d[2];
            double tDeltaX = stepX == 0 ? double.PositiveInfinity : m_CellX / Math.Abs(d[0]);
            double tDeltaZ = stepZ == 0 ? double.PositiveInfinity : m_CellZ / Math.Abs(d[2]);

            while (true)
            {
                int cell = iz * m_Nx + ix;
                for (int k = m_CellStart[cell], end = m_CellStart[cell + 1]; k < end; k++)
                {
                    int tri = m_CellItems[k];
                    if (m_Mark[tri] == m_Query) continue;
                    m_Mark[tri] = m_Query;
                    double t;
                    if (Intersect(tri, o, d, maxDistance, out t) && t < best) { best = t; bestTri = tri; }
                }
                double cellExit = Math.Min(Math.Min(tMaxX, tMaxZ), t1);
                if (best <= cellExit || cellExit >= t1) break;
                if (tMaxX < tMaxZ)
                {
                    ix += stepX;
                    if (ix < 0 || ix >= m_Nx) break;
                    tMaxX += tDeltaX;
                }
                else
                {
                    iz += stepZ;
                    if (iz < 0 || iz >= m_Nz) break;
                    tMaxZ += tDeltaZ;
                }
            }
            if (bestTri < 0) return false;
            hitT = (float)best;
            int q = bestTri * 9;
            Vector3 n = Vector3.Cross(new Vector3(m_Tri[q + 3], m_Tri[q + 4], m_Tri[q + 5]), new Vector3(m_Tri[q + 6], m_Tri[q + 7], m_Tri[q + 8])).normalized;
            normal = Vector3.Dot(n, dir) > 0 ? -n : n;   // facing the ray's origin
            return true;
        }

        // Möller–Trumbore, two-sided, with a small tolerance so rays through shared edges and vertices do not slip through.
        bool Intersect(int tri, double[] o, double[] d, float maxDistance, out double t)
        {
            const double Eps = 1e-6;
            t = 0;
            int q = tri * 9;
            double e1x = m_Tri[q + 3], e1y = m_Tri[q + 4], e1z = m_Tri[q + 5];
            double e2x = m_Tri[q + 6], e2y = m_Tri[q + 7], e2z = m_Tri[q + 8];
            double px = d[1] * e2z - d[2] * e2y, py = d[2] * e2x - d[0] * e2z, pz = d[0] * e2y - d[1] * e2x;
            double det = e1x * px + e1y * py + e1z * pz;
            if (Math.Abs(det) < 1e-18) return false;
            double inv = 1.0 / det;
            double sx = o[0] - m_Tri[q], sy = o[1] - m_Tri[q + 1], sz = o[2] - m_Tri[q + 2];
            double u = (sx * px + sy * py + sz * pz) * inv;
            if (u < -Eps || u > 1 + Eps) return false;
            double qx = sy * e1z - sz * e1y, qy = sz * e1x - sx * e1z, qz = sx * e1y - sy * e1x;
            double v = (d[0] * qx + d[1] * qy + d[2] * qz) * inv;
            if (v < -Eps || u + v > 1 + Eps) return false;
            t = (e2x * qx + e2y * qy + e2z * qz) * inv;
            return t >= 0 && t <= maxDistance;
        }
    }

    public static class Physics
    {
        const float Infinity = float.PositiveInfinity;
        /// <summary>
        /// Every layer is included by default here. Unity's default mask,
        /// Physics.DefaultRaycastLayers, leaves out the Ignore Raycast layer.
        /// </summary>
        const int AllLayers = -1;

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Infinity, int layerMask = AllLayers)
        {
            return Closest(origin, direction, maxDistance, layerMask, out hitInfo);
        }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Infinity, int layerMask = AllLayers)
        {
            return Closest(ray.origin, ray.direction, maxDistance, layerMask, out hitInfo);
        }

        // One hit per collider (its closest), sorted by distance.
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Infinity, int layerMask = AllLayers)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            Vector3 dir = direction.normalized;
            if (dir.sqrMagnitude == 0) return hits.ToArray();
            foreach (Collider c in Candidates(layerMask))
            {
                RaycastHit hit;
                if (c.Cast(origin, dir, maxDistance, out hit)) hits.Add(hit);
            }
            hits.Sort((a, b) => a.m_Distance.CompareTo(b.m_Distance));
            return hits.ToArray();
        }

        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask = AllLayers)
        {
            Vector3 d = end - start;
            return Closest(start, d, d.magnitude, layerMask, out hitInfo);
        }

        // Against mesh colliders, a raycast along the centre line.
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo,
                                      float maxDistance = Infinity, int layerMask = AllLayers)
        {
            return Closest(origin, direction, maxDistance, layerMask, out hitInfo, radius);
        }

        static IEnumerable<Collider> Candidates(int layerMask)
        {
            List<Collider> list = Host.colliders;
            for (int i = 0; i < list.Count; i++)
            {
                Collider c = list[i];
                // Collider.isTrigger is never checked, so triggers are always hit. Unity does the
                // same only while Physics.queriesHitTriggers is true, and its query overloads can
                // also exclude triggers through a QueryTriggerInteraction argument that this stub
                // lacks.
                if ((layerMask & (1 << c.m_GameObject.layer)) != 0 && c.Usable) yield return c;
            }
        }

        static bool Closest(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, out RaycastHit hitInfo, float radius = 0)
        {
            hitInfo = new RaycastHit();
            Vector3 dir = direction.normalized;
            if (dir.sqrMagnitude == 0) return false;
            bool found = false;
            List<Collider> list = Host.colliders;
            for (int i = 0; i < list.Count; i++)
            {
                Collider c = list[i];
                if ((layerMask & (1 << c.m_GameObject.layer)) == 0 || !c.Usable) continue;
                RaycastHit hit;
                if (c.Cast(origin, dir, found ? hitInfo.m_Distance : maxDistance, out hit, radius) && (!found || hit.m_Distance < hitInfo.m_Distance))
                {
                    hitInfo = hit;
                    found = true;
                }
            }
            return found;
        }
    }
}
