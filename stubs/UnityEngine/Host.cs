// Plain stand-in for the Unity engine (no rendering): Host (scene registry, player loop, level loading, host input),
// Time, Application, RuntimePlatform, Input, KeyCode, Screen, Debug, Cursor, CursorMode and Gizmos.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class Host
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();          // scene objects, creation order
        internal static readonly List<Component> components = new List<Component>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Collider> colliders = new List<Collider>();
        internal static readonly List<Camera> cameras = new List<Camera>();
        static readonly List<GameObject> s_Prefabs = new List<GameObject>();
        static readonly List<Object> s_PendingDestroy = new List<Object>();
        static readonly List<MonoBehaviour> s_PendingAwake = new List<MonoBehaviour>();
        static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        static readonly List<KeyValuePair<string, Action>> s_Levels = new List<KeyValuePair<string, Action>>();
        static readonly Dictionary<long, KeyValuePair<Collider, Collider>> s_Overlaps = new Dictionary<long, KeyValuePair<Collider, Collider>>();
        static readonly List<Action> s_QueuedInput = new List<Action>();
        static int s_PrefabDepth;
        static bool s_Building, s_ListsDirty;
        static string s_PendingLevel;

        public static bool QuitRequested { get; internal set; }
        public static event Action<string> LevelLoaded;
        public static string LoadedLevelName { get; private set; } = "";
        public static string CursorName { get; internal set; }
        public static List<string> Warnings { get; } = new List<string>();
        public static List<string> Errors { get; } = new List<string>();
        public static IReadOnlyList<DrawnControl> Screen { get { return GUIHost.Screen; } }
        public static bool Click(string what) { return GUIHost.RequestClick(what); }

        internal static bool InPrefabScope { get { return s_PrefabDepth > 0; } }

        // ---- levels -------------------------------------------------------------------------------------------
        public static void RegisterLevel(string name, Action build)
        {
            int i = s_Levels.FindIndex(l => l.Key == name);
            if (i >= 0) s_Levels[i] = new KeyValuePair<string, Action>(name, build);
            else s_Levels.Add(new KeyValuePair<string, Action>(name, build));
        }

        public static void LoadLevel(string name) { DoLoadLevel(name); }

        // A layer of the project's settings (user layers 8 to 31), as in Unity's tag and layer manager.
        public static void DefineLayer(int layer, string name) { LayerMask.sLayerNames[layer] = name; }

        internal static void RequestLoad(string name) { s_PendingLevel = name; }

        static void DoLoadLevel(string name)
        {
            int index = s_Levels.FindIndex(l => l.Key == name);
            if (index < 0)
            {
                Debug.LogError("Level '" + name + "' couldn't be loaded because it has not been registered with Host.RegisterLevel");
                return;
            }
            PerformDestroys();
            foreach (GameObject go in objects.ToArray())
                if (!go.destroyed && go.transform.parentInternal == null && !go.keepOnLoad) DestroyGameObject(go);
            Compact();
            LoadedLevelName = name;
            s_Building = true;
            try { s_Levels[index].Value(); }
            catch (Exception e) { LogException(e, "level builder '" + name + "'"); }
            finally { s_Building = false; }
            List<MonoBehaviour> awake = new List<MonoBehaviour>(s_PendingAwake);
            s_PendingAwake.Clear();
            awake.Sort((a, b) => a.id.CompareTo(b.id));
            foreach (MonoBehaviour mb in awake)
                if (!mb.destroyed && mb.gameObject.activeInHierarchy) RunAwake(mb);
            PerformDestroys();
            foreach (MonoBehaviour mb in behaviours.ToArray())
                if (!mb.destroyed && mb.awoken && mb.gameObject.activeInHierarchy) Send(mb, "OnLevelWasLoaded", index);
            Action<string> loaded = LevelLoaded;
            if (loaded != null) loaded(name);
        }

        // ---- prefabs ------------------------------------------------------------------------------------------
        public static IDisposable Prefabs()
        {
            s_PrefabDepth++;
            return new PrefabScope();
        }

        sealed class PrefabScope : IDisposable
        {
            bool m_Disposed;
            public void Dispose()
            {
                if (m_Disposed) return;
                m_Disposed = true;
                s_PrefabDepth--;
            }
        }

        // ---- registry -----------------------------------------------------------------------------------------
        internal static void RegisterObject(GameObject go)
        {
            if (go.isPrefab) s_Prefabs.Add(go); else objects.Add(go);
        }

        internal static void RegisterComponent(Component c)
        {
            if (c.m_GameObject.isPrefab) return;
            components.Add(c);
            if (c is MonoBehaviour mb) behaviours.Add(mb);
            else if (c is Collider col) colliders.Add(col);
            else if (c is Camera cam) cameras.Add(cam);
        }

        internal static Object FindObjectOfType(Type type)
        {
            if (type == null) return null;
            if (typeof(GameObject).IsAssignableFrom(type))
            {
                foreach (GameObject go in objects)
                    if (!go.destroyed && go.activeInHierarchy) return go;
                return null;
            }
            foreach (Component c in components)
                if (!c.destroyed && type.IsInstanceOfType(c) && c.m_GameObject.activeInHierarchy) return c;
            return null;
        }

        // ---- messages -----------------------------------------------------------------------------------------
        internal static void RequestAwake(MonoBehaviour mb)
        {
            if (mb.awoken) return;
            if (s_Building) s_PendingAwake.Add(mb); else RunAwake(mb);
        }

        static void RunAwake(MonoBehaviour mb)
        {
            if (mb.awoken || mb.destroyed) return;
            mb.awoken = true;
            Invoke(mb, mb.messages.Awake, "Awake", null);
        }

        // An object became active in the hierarchy: its behaviours (and its children's) not awoken yet get Awake.
        internal static void OnBecameActive(GameObject go)
        {
            if (go.isPrefab) return;
            List<MonoBehaviour> list = new List<MonoBehaviour>();
            CollectNotAwoken(go, list);
            list.Sort((a, b) => a.id.CompareTo(b.id));
            foreach (MonoBehaviour mb in list) RequestAwake(mb);
        }

        static void CollectNotAwoken(GameObject go, List<MonoBehaviour> list)
        {
            if (!go.activeSelf || go.destroyed) return;
            foreach (Component c in go.components)
                if (c is MonoBehaviour mb && !mb.awoken && !mb.destroyed) list.Add(mb);
            foreach (Transform child in go.transform.children) CollectNotAwoken(child.gameObject, list);
        }

        internal static void Send(MonoBehaviour mb, string message, object arg)
        {
            MethodInfo m = mb.messages.Find(message);
            if (m != null) Invoke(mb, m, message, arg);
        }

        internal static void Invoke(MonoBehaviour mb, MethodInfo method, string message, object arg)
        {
            if (method == null) return;
            try
            {
                method.Invoke(mb, method.GetParameters().Length == 0 ? null : new[] { arg });
            }
            catch (TargetInvocationException e)
            {
                LogException(e.InnerException ?? e, mb.GetType().Name + "." + message + " on '" + mb.name + "'");
            }
            catch (Exception e)
            {
                LogException(e, mb.GetType().Name + "." + message + " on '" + mb.name + "'");
            }
        }

        internal static void LogException(Exception e, string where)
        {
            Debug.LogError(e.GetType().Name + ": " + e.Message + " (in " + where + ")\n" + e.StackTrace);
        }

        static bool Alive(MonoBehaviour mb)
        {
            return !mb.destroyed && mb.m_Enabled && mb.m_GameObject.activeInHierarchy;
        }

        // ---- coroutines ---------------------------------------------------------------------------------------
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) return null;
            Coroutine co = new Coroutine { owner = owner, routine = routine };
            Step(co);
            if (!co.done) s_Coroutines.Add(co);
            return co;
        }

        static void Step(Coroutine co)
        {
            try
            {
                if (!co.routine.MoveNext()) { co.done = true; return; }
            }
            catch (Exception e)
            {
                co.done = true;
                LogException(e, "coroutine of " + co.owner.GetType().Name + " on '" + co.owner.name + "'");
                return;
            }
            co.resumeFrame = Time.frameCount + 1;
        }

        static void RunCoroutines()
        {
            int count = s_Coroutines.Count;
            for (int i = 0; i < count; i++)
            {
                Coroutine co = s_Coroutines[i];
                if (co.done) continue;
                if (co.owner.destroyed || !co.owner.m_GameObject.activeInHierarchy) { co.done = true; continue; }
                if (co.resumeFrame > Time.frameCount) continue;
                // Only an unfinished Coroutine that was yielded holds the routine back. Any other
                // yielded value is ignored and the routine resumes on the next frame. So a wait
                // that Unity times in seconds, or one that waits for the end of the frame, lasts
                // just one frame here.
                Coroutine waitFor = co.routine.Current as Coroutine;
                if (waitFor != null && !waitFor.done) continue;
                Step(co);
            }
            s_Coroutines.RemoveAll(c => c.done);
        }

        // ---- destruction --------------------------------------------------------------------------------------
        internal static void QueueDestroy(Object obj)
        {
            if ((object)obj == null || obj.destroyed) return;
            s_PendingDestroy.Add(obj);
        }

        internal static void DestroyNow(Object obj)
        {
            if ((object)obj == null || obj.destroyed) return;
            if (obj is GameObject go) DestroyGameObject(go);
            else if (obj is Transform) Debug.LogError("Destroying the Transform component is not permitted; destroy the GameObject instead.");
            else if (obj is Component c)
            {
                c.m_GameObject.components.RemoveAll(x => ReferenceEquals(x, c));   // not Equals: fake null
                c.destroyed = true;
                s_ListsDirty = true;
            }
            else obj.destroyed = true;
        }

        static void DestroyGameObject(GameObject go)
        {
            if (go.destroyed) return;
            Transform parent = go.transform.parentInternal;
            if (parent != null) { parent.children.RemoveAll(t => ReferenceEquals(t, go.transform)); go.transform.parentInternal = null; }
            MarkDestroyed(go);
            Transform.Changed();
            s_ListsDirty = true;
        }

        static void MarkDestroyed(GameObject go)
        {
            foreach (Transform child in go.transform.children) MarkDestroyed(child.gameObject);
            foreach (Component c in go.components) c.destroyed = true;
            go.destroyed = true;
        }

        static void PerformDestroys()
        {
            while (s_PendingDestroy.Count > 0)
            {
                Object[] list = s_PendingDestroy.ToArray();
                s_PendingDestroy.Clear();
                foreach (Object obj in list) DestroyNow(obj);
            }
            Compact();
        }

        static void Compact()
        {
            if (!s_ListsDirty) return;
            s_ListsDirty = false;
            objects.RemoveAll(o => o.destroyed);
            components.RemoveAll(o => o.destroyed);
            behaviours.RemoveAll(o => o.destroyed);
            colliders.RemoveAll(o => o.destroyed);
            cameras.RemoveAll(o => o.destroyed);
            s_PendingAwake.RemoveAll(o => o.destroyed);
        }

        // ---- player loop --------------------------------------------------------------------------------------
        public static void Frames(int n)
        {
            for (int i = 0; i < n && !QuitRequested; i++) Frame();
        }

        public static void Frame()
        {
            // (1) queued host input
            foreach (Action a in s_QueuedInput.ToArray()) a();
            s_QueuedInput.Clear();
            // (2) triggers
            CheckTriggers();
            // (3) Start, creation order (behaviours created meanwhile are started too)
            for (int i = 0; i < behaviours.Count; i++)
            {
                MonoBehaviour mb = behaviours[i];
                if (mb.started || !mb.awoken || !Alive(mb)) continue;
                mb.started = true;
                Invoke(mb, mb.messages.Start, "Start", null);
            }
            // (4) Update
            int count = behaviours.Count;
            for (int i = 0; i < count; i++)
            {
                MonoBehaviour mb = behaviours[i];
                if (mb.started && Alive(mb)) Invoke(mb, mb.messages.Update, "Update", null);
            }
            // (5) coroutines
            RunCoroutines();
            // (6) LateUpdate
            count = behaviours.Count;
            for (int i = 0; i < count; i++)
            {
                MonoBehaviour mb = behaviours[i];
                if (mb.started && Alive(mb)) Invoke(mb, mb.messages.LateUpdate, "LateUpdate", null);
            }
            // (7) GUI
            List<MonoBehaviour> gui = new List<MonoBehaviour>();
            foreach (MonoBehaviour mb in behaviours)
                if (mb.started && Alive(mb) && mb.messages.OnGUI != null) gui.Add(mb);
            try { GUIHost.RunFrame(gui); }
            catch (Exception e) { LogException(e, "GUI frame"); }
            // (8) destroys, then a pending level load
            PerformDestroys();
            if (s_PendingLevel != null)
            {
                string level = s_PendingLevel;
                s_PendingLevel = null;
                DoLoadLevel(level);
            }
            // (9) time, per-frame input
            Time.time += Time.deltaTime;
            Time.frameCount++;
            Input.EndFrame();
        }

        static long PairKey(Collider a, Collider b)
        {
            int x = Math.Min(a.id, b.id), y = Math.Max(a.id, b.id);
            return ((long)x << 32) | (uint)y;
        }

        /// <summary>
        /// Unity's physics engine works differently. Here overlap is tested only on axis-aligned
        /// world bounds, and any overlapping pair of colliders on different objects counts, with no
        /// Rigidbody needed. Only OnTriggerEnter and OnTriggerExit are sent, never OnTriggerStay.
        /// </summary>
        static void CheckTriggers()
        {
            List<Collider> live = new List<Collider>();
            List<Collider> triggers = new List<Collider>();
            foreach (Collider c in colliders)
                if (c.Usable)
                {
                    live.Add(c);
                    if (c.isTrigger) triggers.Add(c);
                }
            if (triggers.Count == 0 && s_Overlaps.Count == 0) return;
            Dictionary<Collider, KeyValuePair<Vector3, Vector3>> bounds = new Dictionary<Collider, KeyValuePair<Vector3, Vector3>>();
            foreach (Collider c in live)
            {
                Vector3 min, max;
                if (c.TryGetWorldBounds(out min, out max)) bounds[c] = new KeyValuePair<Vector3, Vector3>(min, max);
            }
            HashSet<long> now = new HashSet<long>();
            List<KeyValuePair<Collider, Collider>> entered = new List<KeyValuePair<Collider, Collider>>();
            foreach (Collider t in triggers)
            {
                KeyValuePair<Vector3, Vector3> tb;
                if (!bounds.TryGetValue(t, out tb)) continue;
                foreach (Collider c in live)
                {
                    KeyValuePair<Vector3, Vector3> cb;
                    if (c == t || c.m_GameObject == t.m_GameObject || !bounds.TryGetValue(c, out cb)) continue;
                    if (tb.Key.x > cb.Value.x || tb.Value.x < cb.Key.x || tb.Key.y > cb.Value.y || tb.Value.y < cb.Key.y
                        || tb.Key.z > cb.Value.z || tb.Value.z < cb.Key.z) continue;
                    long key = PairKey(t, c);
                    if (!now.Add(key)) continue;
                    if (!s_Overlaps.ContainsKey(key))
                    {
                        s_Overlaps[key] = new KeyValuePair<Collider, Collider>(t, c);
                        entered.Add(new KeyValuePair<Collider, Collider>(t, c));
                    }
                }
            }
            List<KeyValuePair<Collider, Collider>> exited = new List<KeyValuePair<Collider, Collider>>();
            foreach (long key in new List<long>(s_Overlaps.Keys))
                if (!now.Contains(key))
                {
                    KeyValuePair<Collider, Collider> pair = s_Overlaps[key];
                    s_Overlaps.Remove(key);
                    if (pair.Key.Usable && pair.Value.Usable) exited.Add(pair);
                }
            foreach (var p in entered) SendTrigger(p, "OnTriggerEnter");
            foreach (var p in exited) SendTrigger(p, "OnTriggerExit");
        }

        static void SendTrigger(KeyValuePair<Collider, Collider> pair, string message)
        {
            SendToAwoken(pair.Key.m_GameObject, message, pair.Value);
            SendToAwoken(pair.Value.m_GameObject, message, pair.Key);
        }

        static void SendToAwoken(GameObject go, string message, object arg)
        {
            foreach (Component c in go.components.ToArray())
                if (c is MonoBehaviour mb && mb.awoken && !mb.destroyed) Send(mb, message, arg);
        }

        // ---- host input ---------------------------------------------------------------------------------------
        // Applied at once: visible to Camera maths now and to the next frame.
        public static void SetMousePosition(Vector3 screenPixels) { Input.SetMousePositionInternal(screenPixels); }
        public static void MouseButton(int button, bool down) { s_QueuedInput.Add(() => Input.SetButton(button, down)); }
        public static void Key(KeyCode key, bool down) { s_QueuedInput.Add(() => Input.SetKey(key, down)); }
        public static void Wheel(float delta) { s_QueuedInput.Add(() => Input.AddWheel(delta)); }

        // ---- reset --------------------------------------------------------------------------------------------
        public static void Reset()
        {
            foreach (GameObject go in objects.ToArray()) if (!go.destroyed) MarkDestroyed(go);
            foreach (GameObject go in s_Prefabs) if (!go.destroyed) MarkDestroyed(go);
            foreach (Component c in components) c.destroyed = true;
            objects.Clear(); components.Clear(); behaviours.Clear(); colliders.Clear(); cameras.Clear(); s_Prefabs.Clear();
            s_PendingDestroy.Clear(); s_PendingAwake.Clear(); s_Coroutines.Clear(); s_Levels.Clear(); s_Overlaps.Clear();
            s_QueuedInput.Clear();
            s_PrefabDepth = 0;
            s_Building = false;
            s_ListsDirty = false;
            s_PendingLevel = null;
            QuitRequested = false;
            LevelLoaded = null;
            LoadedLevelName = "";
            CursorName = null;
            Warnings.Clear();
            Errors.Clear();
            Time.time = 0;
            Time.frameCount = 0;
            Input.ResetAll();
            UnityEngine.Screen.width = 1280;
            UnityEngine.Screen.height = 800;
            Transform.Changed();
            GUIHost.Reset();
        }
    }

    public static class Time
    {
        /// <summary>
        /// This is a fixed 1/30 second, so time grows by exactly 1/30 per Host.Frame. In Unity it
        /// is the measured length of the last frame.
        /// </summary>
        public static float deltaTime { get { return 1f / 30f; } }
        public static float time { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsWebPlayer = 5, WindowsEditor = 7, LinuxPlayer = 13
    }

    public static class Application
    {
        public static void LoadLevel(string name) { Host.RequestLoad(name); }   // at the end of the frame
        /// <summary>
        /// This only sets the flag that stops Host.Frames. Nothing is shut down, unlike a Unity
        /// player, which quits.
        /// </summary>
        public static void Quit() { Host.QuitRequested = true; }
        /// <summary>
        /// Both values are fixed here whatever machine runs the code. Unity reports whether it runs
        /// in the editor and the real platform.
        /// </summary>
        public static bool isEditor { get { return false; } }
        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
    }

    public static class Screen
    {
        /// <summary>
        /// Defaults to 1280 by 800, and Host.Reset sets the same values. Unity reports the actual
        /// size of the window.
        /// </summary>
        public static int width { get; internal set; } = 1280;
        public static int height { get; internal set; } = 800;
    }

    public enum KeyCode
    {
        /// <summary>
        /// Holds only these five members, while Unity's KeyCode covers every key, mouse and
        /// joystick button.
        /// </summary>
        F1 = 282, RightShift = 303, LeftShift = 304, Mouse0 = 323, Mouse2 = 325
    }

    // Mouse position in pixels, origin bottom-left. Host input is applied at the start of a frame;
    // Down/Up and the wheel last for that frame only.
    public static class Input
    {
        static Vector3 s_Mouse;
        static readonly bool[] s_Held = new bool[3], s_Down = new bool[3], s_Up = new bool[3];
        static readonly HashSet<KeyCode> s_Keys = new HashSet<KeyCode>(), s_KeysDown = new HashSet<KeyCode>(), s_KeysUp = new HashSet<KeyCode>();
        static float s_Wheel;

        public static Vector3 mousePosition { get { return s_Mouse; } }
        public static bool GetMouseButton(int button) { return button >= 0 && button < 3 && s_Held[button]; }
        public static bool GetMouseButtonDown(int button) { return button >= 0 && button < 3 && s_Down[button]; }
        public static bool GetMouseButtonUp(int button) { return button >= 0 && button < 3 && s_Up[button]; }

        static int MouseOf(KeyCode key) { return key >= KeyCode.Mouse0 && key <= KeyCode.Mouse2 ? key - KeyCode.Mouse0 : -1; }
        public static bool GetKey(KeyCode key) { return s_Keys.Contains(key) || GetMouseButton(MouseOf(key)); }
        public static bool GetKeyDown(KeyCode key) { return s_KeysDown.Contains(key) || GetMouseButtonDown(MouseOf(key)); }
        public static bool anyKey { get { return s_Keys.Count > 0 || s_Held[0] || s_Held[1] || s_Held[2]; } }
        /// <summary>
        /// Every other axis name reads 0 here, including axes that Unity sets up by default. Unity
        /// throws an ArgumentException for a name that is not set up in its input settings.
        /// </summary>
        public static float GetAxis(string axisName) { return axisName == "Mouse ScrollWheel" ? s_Wheel : 0f; }

        internal static void SetMousePositionInternal(Vector3 position) { s_Mouse = position; }

        internal static void SetButton(int button, bool down)
        {
            if (button < 0 || button >= 3) return;
            if (down) { if (!s_Held[button]) s_Down[button] = true; }
            else if (s_Held[button]) s_Up[button] = true;
            s_Held[button] = down;
        }

        internal static void SetKey(KeyCode key, bool down)
        {
            if (down) { if (s_Keys.Add(key)) s_KeysDown.Add(key); }
            else if (s_Keys.Remove(key)) s_KeysUp.Add(key);
        }

        internal static void AddWheel(float delta) { s_Wheel += delta; }

        internal static void EndFrame()
        {
            for (int i = 0; i < 3; i++) s_Down[i] = s_Up[i] = false;
            s_KeysDown.Clear();
            s_KeysUp.Clear();
            s_Wheel = 0;
        }

        internal static void ResetAll()
        {
            EndFrame();
            for (int i = 0; i < 3; i++) s_Held[i] = false;
            s_Keys.Clear();
            s_Mouse = Vector3.zero;
        }
    }

    public static class Debug
    {
        /// <summary>
        /// Messages go to standard error instead of Unity's console. Warnings and errors are also
        /// kept in Host.Warnings and Host.Errors.
        /// </summary>
        public static void Log(object message) { Console.Error.WriteLine("[log] " + (message ?? "Null")); }
        public static void LogWarning(object message)
        {
            Console.Error.WriteLine("[warning] " + (message ?? "Null"));
            Host.Warnings.Add(message == null ? "Null" : message.ToString());
        }
        public static void LogError(object message)
        {
            Console.Error.WriteLine("[error] " + (message ?? "Null"));
            Host.Errors.Add(message == null ? "Null" : message.ToString());
        }

        /// <summary>
        /// Draws nothing. Unity shows this line in the Scene view for the given duration.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
    }

    public enum CursorMode { Auto = 0 }

    public static class Cursor
    {
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
        {
            // The hotspot and cursorMode are ignored and the cursor does not change. Only the
            // texture's name is kept in Host.CursorName.
            Host.CursorName = texture != null ? texture.name : null;
        }
    }

    public static class Gizmos
    {
        /// <summary>
        /// The color is only stored, and the draw calls below do nothing. Unity draws these shapes
        /// in the Scene view when gizmos are shown.
        /// </summary>
        public static Color color { get; set; }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
    }
}
