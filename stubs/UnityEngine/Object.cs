// Plain stand-in for the Unity engine (no rendering): Object (fake null, Destroy, Instantiate, FindObjectOfType),
// GameObject, Component, Behaviour, MonoBehaviour, Coroutine, Transform and the script attributes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        static int s_NextId;
        internal int id = ++s_NextId;   // creation order
        internal bool destroyed;
        string m_Name = "";

        public string name { get { return GetName(); } set { SetName(value); } }
        internal virtual string GetName() { return m_Name; }
        internal virtual void SetName(string value) { m_Name = value ?? ""; }

        public override string ToString() { return name + " (" + GetType().FullName + ")"; }
        public override int GetHashCode() { return id; }
        public override bool Equals(object other)
        {
            if (other == null) return IsNull(this);
            Object o = other as Object;
            return (object)o != null && this == o;
        }

        static bool IsNull(Object o) { return (object)o == null || o.destroyed; }

        // Unity's fake null: a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = IsNull(a), bNull = IsNull(b);
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return !IsNull(o); }

        public static Object Instantiate(Object original) { return Cloner.Instantiate(original, null, null); }

        // Destroyed at the end of the frame (GameObject: with its children and components; Component: removed).
        public static void Destroy(Object obj) { Host.QueueDestroy(obj); }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target is Component c ? c.gameObject : null);
            if (go != null) go.keepOnLoad = true;
        }

        public static Object FindObjectOfType(Type type) { return Host.FindObjectOfType(type); }

        // Copy of a non-hierarchy object (material, mesh, texture...) for Instantiate.
        internal Object CloneAsset()
        {
            Object copy = (Object)MemberwiseClone();
            copy.id = ++s_NextId;
            copy.destroyed = false;
            copy.m_Name = m_Name + "(Clone)";
            return copy;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool isPrefab, keepOnLoad;
        bool m_ActiveSelf = true;
        int m_Layer;
        string m_Tag = "Untagged";
        readonly Transform m_Transform;

        public GameObject(string name)
        {
            this.name = name;
            isPrefab = Host.InPrefabScope;
            m_Transform = new Transform();
            m_Transform.m_GameObject = this;
            components.Add(m_Transform);
            Host.RegisterObject(this);
            Host.RegisterComponent(m_Transform);
        }

        public Transform transform { get { return m_Transform; } }
        /// <summary>
        /// Any int is stored as the layer here, unlike Unity, which reports an error for a layer
        /// outside 0 to 31.
        /// </summary>
        public int layer { get { return m_Layer; } set { m_Layer = value; } }
        /// <summary>
        /// Any string is stored as the tag here, and null becomes "Untagged", unlike Unity, which
        /// throws for a tag that is not defined in the project.
        /// </summary>
        public string tag { get { return m_Tag; } set { m_Tag = value ?? "Untagged"; } }

        public bool activeSelf { get { return m_ActiveSelf; } }
        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = m_Transform; t != null; t = t.parentInternal)
                    if (!t.m_GameObject.m_ActiveSelf) return false;
                return true;
            }
        }
        internal void SetActiveNoMessage(bool value) { m_ActiveSelf = value; }

        public void SetActive(bool value)
        {
            // Switching an object off only clears the flag here, unlike Unity, which also sends
            // OnDisable to the object's enabled scripts.
            if (m_ActiveSelf == value) return;
            m_ActiveSelf = value;
            if (value && activeInHierarchy) Host.OnBecameActive(this);
        }

        /// <summary>
        /// The name is compared as a whole here, unlike Unity, which reads a name containing '/' as
        /// a path through the hierarchy.
        /// </summary>
        public static GameObject Find(string name)
        {
            foreach (GameObject go in Host.objects)
                if (!go.destroyed && go.name == name && go.activeInHierarchy) return go;
            return null;
        }

        public T GetComponent<T>() where T : Component { return (T)GetComponent(typeof(T)); }
        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
                if (!c.destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T GetComponentInChildren<T>() where T : Component { return (T)GetComponentInChildren(typeof(T)); }
        public Component GetComponentInChildren(Type type)
        {
            if (!activeInHierarchy) return null;
            Component c = GetComponent(type);
            if (c != null) return c;
            foreach (Transform child in m_Transform.children)
            {
                c = child.m_GameObject.GetComponentInChildren(type);
                if (c != null) return c;
            }
            return null;
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type)
        {
            if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract || type == typeof(Transform)
                || type.ContainsGenericParameters)
            {
                Debug.LogError("AddComponent: cannot add a component of type " + type + " to '" + name + "'");
                return null;
            }
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (req.m_Type0 != null && GetComponent(req.m_Type0) == null) AddComponent(req.m_Type0);
            Component c = (Component)Activator.CreateInstance(type, true);
            c.m_GameObject = this;
            components.Add(c);
            if (c is MonoBehaviour script) Cloner.ApplySerializerDefaults(script);
            c.OnAddedInternal();
            Host.RegisterComponent(c);
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null && !isPrefab && activeInHierarchy) Host.RequestAwake(mb);
            return c;
        }

        // Calls the method on every MonoBehaviour of this object and its active children (no error without receiver).
        public void BroadcastMessage(string methodName) { BroadcastMessage(methodName, null); }
        public void BroadcastMessage(string methodName, object parameter)
        {
            if (!activeInHierarchy) return;
            foreach (Component c in components.ToArray())
                if (c is MonoBehaviour mb && !mb.destroyed) Host.Send(mb, methodName, parameter);
            foreach (Transform child in m_Transform.children.ToArray())
                if (!child.destroyed) child.m_GameObject.BroadcastMessage(methodName, parameter);
        }

        public Renderer renderer { get { return GetComponent<Renderer>(); } }
        public Collider collider { get { return GetComponent<Collider>(); } }
        public Camera camera { get { return GetComponent<Camera>(); } }
    }

    public class Component : Object
    {
        internal GameObject m_GameObject;

        public GameObject gameObject { get { return m_GameObject; } }
        public Transform transform { get { return m_GameObject != null ? m_GameObject.transform : null; } }
        public string tag { get { return m_GameObject.tag; } set { m_GameObject.tag = value; } }

        internal override string GetName() { return m_GameObject != null ? m_GameObject.name : base.GetName(); }
        internal override void SetName(string value)
        {
            if (m_GameObject != null) m_GameObject.name = value; else base.SetName(value);
        }

        public T GetComponent<T>() where T : Component { return m_GameObject.GetComponent<T>(); }
        public T GetComponentInChildren<T>() where T : Component { return m_GameObject.GetComponentInChildren<T>(); }

        public Renderer renderer { get { return m_GameObject.renderer; } }
        public Collider collider { get { return m_GameObject.collider; } }
        public Camera camera { get { return m_GameObject.camera; } }

        internal virtual void OnAddedInternal() { }
    }

    public class Behaviour : Component
    {
        internal bool m_Enabled = true;
        /// <summary>
        /// The setter only stores the flag here, unlike Unity, which calls OnEnable or OnDisable
        /// when the value changes on an active object.
        /// </summary>
        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;
        MessageTable m_Messages;
        internal MessageTable messages { get { return m_Messages ?? (m_Messages = MessageTable.For(GetType())); } }

        // Runs until the first yield now; `yield return <anything>` resumes next frame after Update.
        public Coroutine StartCoroutine(IEnumerator routine) { return Host.StartCoroutine(this, routine); }

        internal void InvokeOnGUI() { Host.Invoke(this, messages.OnGUI, "OnGUI", null); }
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal int resumeFrame;
        internal bool done;
        internal Coroutine() { }
    }

    // Script message lookup: the most derived type declaring a method of that name (public or private).
    internal sealed class MessageTable
    {
        static readonly Dictionary<Type, MessageTable> s_Tables = new Dictionary<Type, MessageTable>();
        readonly Type m_Type;
        readonly Dictionary<string, MethodInfo> m_Methods = new Dictionary<string, MethodInfo>();
        public readonly MethodInfo Awake, Start, Update, LateUpdate, OnGUI;

        MessageTable(Type type)
        {
            m_Type = type;
            Awake = Find("Awake");
            Start = Find("Start");
            Update = Find("Update");
            LateUpdate = Find("LateUpdate");
            OnGUI = Find("OnGUI");
        }

        public static MessageTable For(Type type)
        {
            MessageTable table;
            if (!s_Tables.TryGetValue(type, out table)) s_Tables[type] = table = new MessageTable(type);
            return table;
        }

        public MethodInfo Find(string name)
        {
            MethodInfo found;
            if (m_Methods.TryGetValue(name, out found)) return found;
            const BindingFlags flags = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            for (Type t = m_Type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(flags))
                    if (m.Name == name && !m.ContainsGenericParameters && m.GetParameters().Length <= 1
                        && (found == null || m.GetParameters().Length < found.GetParameters().Length))
                        found = m;
            m_Methods[name] = found;
            return found;
        }
    }

    // World transform as 3 axis columns (rotation * scale) and a translation.
    internal struct Affine
    {
        public Vector3 X, Y, Z, T;

        public static Affine TRS(Vector3 t, Quaternion r, Vector3 s)
        {
            return new Affine { X = r * new Vector3(s.x, 0, 0), Y = r * new Vector3(0, s.y, 0), Z = r * new Vector3(0, 0, s.z), T = t };
        }
        public Vector3 MultiplyPoint(Vector3 p)
        {
            return new Vector3(X.x * p.x + Y.x * p.y + Z.x * p.z + T.x, X.y * p.x + Y.y * p.y + Z.y * p.z + T.y,
                               X.z * p.x + Y.z * p.y + Z.z * p.z + T.z);
        }
        public Vector3 MultiplyVector(Vector3 v)
        {
            return new Vector3(X.x * v.x + Y.x * v.y + Z.x * v.z, X.y * v.x + Y.y * v.y + Z.y * v.z, X.z * v.x + Y.z * v.y + Z.z * v.z);
        }
        public static Affine operator *(Affine a, Affine b)
        {
            return new Affine { X = a.MultiplyVector(b.X), Y = a.MultiplyVector(b.Y), Z = a.MultiplyVector(b.Z), T = a.MultiplyPoint(b.T) };
        }
        public Affine Inverse()
        {
            Vector3 r0 = Vector3.Cross(Y, Z), r1 = Vector3.Cross(Z, X), r2 = Vector3.Cross(X, Y);
            float det = Vector3.Dot(X, r0);
            float inv = det == 0 ? 0 : 1f / det;
            r0 = r0 * inv; r1 = r1 * inv; r2 = r2 * inv;   // rows of the inverse 3x3
            Affine m = new Affine
            {
                X = new Vector3(r0.x, r1.x, r2.x),
                Y = new Vector3(r0.y, r1.y, r2.y),
                Z = new Vector3(r0.z, r1.z, r2.z)
            };
            Vector3 t = m.MultiplyVector(T);
            m.T = new Vector3(-t.x, -t.y, -t.z);
            return m;
        }
        public bool SameAs(Affine o)
        {
            return X.x == o.X.x && X.y == o.X.y && X.z == o.X.z && Y.x == o.Y.x && Y.y == o.Y.y && Y.z == o.Y.z
                && Z.x == o.Z.x && Z.y == o.Z.y && Z.z == o.Z.z && T.x == o.T.x && T.y == o.T.y && T.z == o.T.z;
        }
    }

    public class Transform : Component, IEnumerable
    {
        static int s_Stamp;   // bumped on any transform change; invalidates the cached world matrices
        Vector3 m_LocalPosition = Vector3.zero;
        Quaternion m_LocalRotation = Quaternion.identity;
        Vector3 m_LocalScale = Vector3.one;
        internal Transform parentInternal;
        internal readonly List<Transform> children = new List<Transform>();
        int m_WorldStamp = -1;
        Affine m_World;

        internal Transform() { }

        internal static void Changed() { s_Stamp++; }
        internal static int Stamp { get { return s_Stamp; } }

        internal Affine LocalToWorld
        {
            get
            {
                if (m_WorldStamp != s_Stamp)
                {
                    Affine local = Affine.TRS(m_LocalPosition, m_LocalRotation, m_LocalScale);
                    m_World = parentInternal == null ? local : parentInternal.LocalToWorld * local;
                    m_WorldStamp = s_Stamp;
                }
                return m_World;
            }
        }

        public Vector3 localPosition { get { return m_LocalPosition; } set { m_LocalPosition = value; Changed(); } }
        public Quaternion localRotation { get { return m_LocalRotation; } set { m_LocalRotation = value; Changed(); } }
        public Vector3 localScale { get { return m_LocalScale; } set { m_LocalScale = value; Changed(); } }
        public Vector3 localEulerAngles
        {
            get { return m_LocalRotation.eulerAngles; }
            set { localRotation = Quaternion.Euler(value); }
        }

        public Vector3 position
        {
            get { return parentInternal == null ? m_LocalPosition : parentInternal.LocalToWorld.MultiplyPoint(m_LocalPosition); }
            set { localPosition = parentInternal == null ? value : parentInternal.LocalToWorld.Inverse().MultiplyPoint(value); }
        }
        public Quaternion rotation
        {
            get { return parentInternal == null ? m_LocalRotation : parentInternal.rotation * m_LocalRotation; }
            set { localRotation = parentInternal == null ? value : Quaternion.Inverse(parentInternal.rotation) * value; }
        }
        public Vector3 lossyScale
        {
            get { return parentInternal == null ? m_LocalScale : Vector3.Scale(parentInternal.lossyScale, m_LocalScale); }
        }

        public Vector3 right { get { return rotation * Vector3.right; } }
        public Vector3 up { get { return rotation * Vector3.up; } }
        public Vector3 forward { get { return rotation * Vector3.forward; } }

        public Transform parent { get { return parentInternal; } set { SetParent(value, true); } }
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (parent == parentInternal) return;
            for (Transform p = parent; p != null; p = p.parentInternal)
                if (p == this)
                {
                    Debug.LogError("Cannot parent '" + name + "' under its own child '" + parent.name + "'");
                    return;
                }
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            if (parentInternal != null) parentInternal.children.RemoveAll(t => ReferenceEquals(t, this));
            parentInternal = parent;
            if (parent != null) parent.children.Add(this);
            if (worldPositionStays)
            {
                Vector3 parentScale = parent == null ? Vector3.one : parent.lossyScale;
                m_LocalScale = new Vector3(Div(scale.x, parentScale.x), Div(scale.y, parentScale.y), Div(scale.z, parentScale.z));
                Changed();
                position = pos;
                rotation = rot;
            }
            Changed();
            if (m_GameObject.activeInHierarchy) Host.OnBecameActive(m_GameObject);
        }
        static float Div(float a, float b) { return b == 0 ? a : a / b; }

        // Used by Instantiate: set the local TRS directly.
        internal void SetLocal(Vector3 p, Quaternion r, Vector3 s)
        {
            m_LocalPosition = p; m_LocalRotation = r; m_LocalScale = s;
            Changed();
        }
        internal void AttachChildNoAdjust(Transform child)
        {
            child.parentInternal = this;
            children.Add(child);
            Changed();
        }

        public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }

        public void LookAt(Vector3 worldPosition) { LookAt(worldPosition, Vector3.up); }
        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            Vector3 dir = worldPosition - position;
            if (dir.sqrMagnitude < 1e-12f) return;
            rotation = Quaternion.LookRotation(dir, worldUp);
        }

        public Vector3 TransformPoint(Vector3 position) { return LocalToWorld.MultiplyPoint(position); }
        public Vector3 InverseTransformPoint(Vector3 position) { return LocalToWorld.Inverse().MultiplyPoint(position); }
    }

    // Instantiate's deep copy and the serializer rule.
    internal static class Cloner
    {
        const BindingFlags Fields = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        static readonly Dictionary<Type, List<FieldInfo>> s_CopyFields = new Dictionary<Type, List<FieldInfo>>();
        static readonly Dictionary<Type, List<FieldInfo>> s_SerializedFields = new Dictionary<Type, List<FieldInfo>>();

        internal static Object Instantiate(Object original, Vector3? position, Quaternion? rotation)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null) return original.CloneAsset();

            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<KeyValuePair<Component, Component>>();
            GameObject root = CloneTree(source, null, map, pairs);
            root.name = source.name + "(Clone)";
            Transform st = source.transform;
            root.transform.SetLocal(position ?? st.position, rotation ?? st.rotation, st.localScale);

            foreach (var pair in pairs)
            {
                CopyFields(pair.Key, pair.Value, map);
                if (pair.Value is MonoBehaviour mb) ApplySerializerDefaults(mb);
                Host.RegisterComponent(pair.Value);
            }
            foreach (var pair in pairs)
            {
                MonoBehaviour mb = pair.Value as MonoBehaviour;
                if (mb != null && !mb.destroyed && !root.isPrefab && mb.gameObject.activeInHierarchy) Host.RequestAwake(mb);
            }
            return map[original] as Object;
        }

        static GameObject CloneTree(GameObject src, Transform parent, Dictionary<object, object> map,
                                    List<KeyValuePair<Component, Component>> pairs)
        {
            GameObject go = new GameObject(src.name);
            go.layer = src.layer;
            go.tag = src.tag;
            go.SetActiveNoMessage(src.activeSelf);
            map[src] = go;
            map[src.transform] = go.transform;
            Transform st = src.transform;
            go.transform.SetLocal(st.localPosition, st.localRotation, st.localScale);
            if (parent != null) parent.AttachChildNoAdjust(go.transform);
            foreach (Component c in src.components)
            {
                if (c is Transform || c.destroyed) continue;
                Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.m_GameObject = go;
                go.components.Add(copy);
                map[c] = copy;
                pairs.Add(new KeyValuePair<Component, Component>(c, copy));
            }
            foreach (Transform child in st.children)
                if (!child.destroyed) CloneTree(child.gameObject, go.transform, map, pairs);
            return go;
        }

        static List<FieldInfo> CopyableFields(Type type)
        {
            List<FieldInfo> list;
            if (s_CopyFields.TryGetValue(type, out list)) return list;
            list = new List<FieldInfo>();
            Assembly engine = typeof(Object).Assembly;
            for (Type t = type; t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object);
                 t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(Fields))
                    if (!(f.IsDefined(typeof(NonSerializedAttribute), false) && t.Assembly == engine)) list.Add(f);
            s_CopyFields[type] = list;
            return list;
        }

        static void CopyFields(Component src, Component dst, Dictionary<object, object> map)
        {
            if (src is Behaviour sb) ((Behaviour)dst).m_Enabled = sb.m_Enabled;
            foreach (FieldInfo f in CopyableFields(src.GetType()))
                f.SetValue(dst, CopyValue(f.GetValue(src), map));
        }

        static object CopyValue(object value, Dictionary<object, object> map)
        {
            if (value == null) return null;
            if (value is Object)
            {
                object mapped;
                return map.TryGetValue(value, out mapped) ? mapped : value;
            }
            if (value is AnimationCurve curve) return new AnimationCurve(curve.keys);
            if (value is Array array)
            {
                Array copy = (Array)array.Clone();
                if (array.Rank == 1 && !array.GetType().GetElementType().IsValueType)
                    for (int i = 0; i < copy.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), map), i);
                return copy;
            }
            Type type = value.GetType();
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList source = (IList)value;
                IList copy = (IList)Activator.CreateInstance(type, source.Count);
                foreach (object item in source) copy.Add(CopyValue(item, map));
                return copy;
            }
            return value;
        }

        // Public and [SerializeField] fields of array, List<>, string and AnimationCurve type that are null become empty.
        internal static void ApplySerializerDefaults(MonoBehaviour mb)
        {
            Type type = mb.GetType();
            List<FieldInfo> list;
            if (!s_SerializedFields.TryGetValue(type, out list))
            {
                list = new List<FieldInfo>();
                for (Type t = type; t != typeof(MonoBehaviour) && t != null; t = t.BaseType)
                    foreach (FieldInfo f in t.GetFields(Fields))
                    {
                        if (!(f.IsPublic || f.IsDefined(typeof(SerializeField), false)) || f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsInitOnly) continue;
                        Type ft = f.FieldType;
                        if ((ft.IsArray && ft.GetArrayRank() == 1) || ft == typeof(string) || ft == typeof(AnimationCurve)
                            || (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)))
                            list.Add(f);
                    }
                s_SerializedFields[type] = list;
            }
            foreach (FieldInfo f in list)
            {
                if (f.GetValue(mb) != null) continue;
                Type ft = f.FieldType;
                if (ft.IsArray) f.SetValue(mb, Array.CreateInstance(ft.GetElementType(), 0));
                else if (ft == typeof(string)) f.SetValue(mb, "");
                else if (ft == typeof(AnimationCurve)) f.SetValue(mb, new AnimationCurve());
                else f.SetValue(mb, Activator.CreateInstance(ft));
            }
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        internal Type m_Type0;
        /// <summary>
        /// This stub takes only one required type, unlike Unity's attribute, which also has
        /// constructors for two and three types.
        /// </summary>
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute
    {
        /// <summary>
        /// Both bounds are dropped here, unlike Unity, which keeps them in the attribute's min and
        /// max fields.
        /// </summary>
        public RangeAttribute(float min, float max) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddComponentMenu : Attribute
    {
        /// <summary>
        /// The menu name is dropped here, unlike Unity, which keeps it in the attribute's
        /// componentMenu property.
        /// </summary>
        public AddComponentMenu(string menuName) { }
    }
}
