// Stand-in for the Unity engine: objects, components, the scene lifecycle, frames and coroutines.
// Written from the callers in src/, host/ and tests/ and Unity's documented behaviour; no engine runs here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        static int nextId = 1;
        internal readonly int instanceId = nextId++;
        internal bool destroyed;
        string objectName = "";

        public virtual string name { get { return objectName; } set { objectName = value; } }
        public override string ToString() { return name + " (" + GetType().Name + ")"; }

        static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }
        public static implicit operator bool(Object o) { return !IsNull(o); }
        public static bool operator ==(Object a, Object b)
        {
            if (IsNull(a) || IsNull(b)) return IsNull(a) && IsNull(b);
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object other) { return other is Object o ? this == o : other == null && IsNull(this); }
        public override int GetHashCode() { return instanceId; }

        public static T Instantiate<T>(T original) where T : Object { return (T)Engine.Clone(original, null, null, null); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Engine.Clone(original, null, null, parent); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Engine.Clone(original, position, rotation, null); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object { return (T)Engine.Clone(original, position, rotation, parent); }

        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t) { if (obj) Engine.ScheduleDestroy(obj, Time.time + t); }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var found = new List<T>();
            foreach (var go in Engine.Objects)
            {
                if (!go.activeInHierarchy) continue;
                if (go is T g) found.Add(g);
                foreach (var c in go.components) if (c is T t) found.Add(t);
            }
            return found.ToArray();
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal Transform tr;
        internal bool isPrefab;
        bool active = true;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            tr = new Transform();
            tr.go = this;
            components.Add(tr);
            Engine.Register(this);
        }

        public Transform transform { get { return tr; } }
        public GameObject gameObject { get { return this; } }
        /// <summary>
        /// Any string is accepted here, unlike Unity, which throws when the tag is not defined in
        /// the tag manager.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }
        public bool activeSelf { get { return active; } }
        public bool activeInHierarchy { get { return active && !destroyed && (tr.parent == null || tr.parent.go.activeInHierarchy); } }
        internal void ForceActive(bool value) { active = value; }

        public void SetActive(bool value)
        {
            if (active == value) return;
            bool was = activeInHierarchy;
            active = value;
            if (was != activeInHierarchy) Engine.ActiveChanged(this, !was);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type)
        {
            var c = Engine.Attach(this, type);
            if (activeInHierarchy) Engine.Wake(c);
            return c;
        }

        public T GetComponent<T>() { foreach (var c in components) if (c is T t) return t; return default(T); }
        public Component GetComponent(Type type) { foreach (var c in components) if (type.IsInstanceOfType(c)) return c; return null; }
        public T[] GetComponents<T>() { var l = new List<T>(); foreach (var c in components) if (c is T t) l.Add(t); return l.ToArray(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var l = new List<T>();
            Collect(this, includeInactive, l);
            return l.ToArray();
        }
        static void Collect<T>(GameObject g, bool includeInactive, List<T> l)
        {
            if (!includeInactive && !g.activeInHierarchy) return;
            foreach (var c in g.components) if (c is T t) l.Add(t);
            foreach (var child in g.tr.children.ToArray()) Collect(child.go, includeInactive, l);
        }
        public T GetComponentInParent<T>()
        {
            for (var t = tr; t != null; t = t.parent) { var c = t.go.GetComponent<T>(); if (c != null) return c; }
            return default(T);
        }

        public void SendMessage(string methodName) { SendMessage(methodName, null); }
        /// <summary>
        /// A method that no component has is skipped silently, unlike Unity, whose SendMessage by
        /// default logs an error when nothing receives it.
        /// </summary>
        public void SendMessage(string methodName, object value)
        {
            foreach (var c in components.ToArray()) if (c is MonoBehaviour mb) Engine.Call(mb, methodName, value);
        }

        public static GameObject Find(string name)
        {
            string[] path = name.TrimStart('/').Split('/');
            foreach (var go in Engine.Objects)
            {
                if (!go.activeInHierarchy || go.name != path[0]) continue;
                if (path.Length == 1) return go;
                if (go.tr.parent != null) continue;
                var t = go.tr.Find(string.Join("/", path, 1, path.Length - 1));
                if (t != null && t.go.activeInHierarchy) return t.go;
            }
            return null;
        }
    }

    public class Component : Object
    {
        internal GameObject go;
        internal bool awoken, started;

        public GameObject gameObject { get { return go; } }
        public Transform transform { get { return go.tr; } }
        public override string name { get { return go.name; } set { go.name = value; } }
        public string tag { get { return go.tag; } set { go.tag = value; } }

        public T GetComponent<T>() { return go.GetComponent<T>(); }
        public Component GetComponent(Type type) { return go.GetComponent(type); }
        public T[] GetComponents<T>() { return go.GetComponents<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return go.GetComponentsInChildren<T>(includeInactive); }
        public T GetComponentInParent<T>() { return go.GetComponentInParent<T>(); }
        public void SendMessage(string methodName, object value = null) { go.SendMessage(methodName, value); }

        /// <summary>Called on a copy made by Instantiate once its fields are copied.</summary>
        internal virtual void OnCloned() { }
    }

    public class Behaviour : Component
    {
        bool isEnabled = true;
        public bool enabled
        {
            get { return isEnabled; }
            set
            {
                if (isEnabled == value) return;
                isEnabled = value;
                if (this is MonoBehaviour mb && go.activeInHierarchy && awoken) Engine.Call(mb, value ? "OnEnable" : "OnDisable", null);
            }
        }
        public bool isActiveAndEnabled { get { return isEnabled && go.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>
        /// The coroutine starts even on an inactive object, unlike Unity, which refuses with an
        /// error in that case. As in Unity, its first step runs at once.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine) { return Engine.StartCoroutine(this, routine); }
        public static void print(object message) { Debug.Log(message); }
    }

    public class YieldInstruction { }
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal bool done;
        internal float resumeTime;
        internal int resumeFrame;
        internal Coroutine waitFor;
    }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    /// <summary>
    /// The stand-in's own driver (not in Unity): scene registry, object registry, the frame loop.
    /// </summary>
    public static class Engine
    {
        static readonly List<GameObject> all = new List<GameObject>();
        static readonly List<string> sceneNames = new List<string>();
        static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<KeyValuePair<Object, float>> pendingDestroys = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
        static string pendingScene;
        static bool building;

        /// <summary>Exceptions thrown by game code during messages, logged as Unity does.</summary>
        public static readonly List<Exception> Errors = new List<Exception>();
        public static string ActiveSceneName { get; private set; } = "";
        public static int ActiveSceneIndex { get { return sceneNames.IndexOf(ActiveSceneName); } }
        public static int FrameCount { get; private set; }

        public static IEnumerable<GameObject> Objects
        {
            get { foreach (var go in all.ToArray()) if (!go.destroyed && !go.isPrefab) yield return go; }
        }

        public static void RegisterScene(string name, Action build)
        {
            if (!builders.ContainsKey(name)) sceneNames.Add(name);
            builders[name] = build;
        }

        internal static string SceneName(int index) { return index >= 0 && index < sceneNames.Count ? sceneNames[index] : null; }

        public static void Reset()
        {
            foreach (var go in all.ToArray()) if (go.tr.parent == null) DestroyNow(go);
            all.Clear();
            coroutines.Clear();
            pendingDestroys.Clear();
            sceneNames.Clear();
            builders.Clear();
            Errors.Clear();
            pendingScene = null;
            ActiveSceneName = "";
            FrameCount = 0;
            Time.Reset();
            Input.Reset();
        }

        internal static void RequestScene(string name)
        {
            if (name == null || !builders.ContainsKey(name))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return;
            }
            pendingScene = name;
        }

        public static void LoadScene(string name)
        {
            RequestScene(name);
            if (pendingScene != null) ApplySceneLoad();
        }

        static void ApplySceneLoad()
        {
            string name = pendingScene;
            pendingScene = null;
            foreach (var go in all.ToArray()) if (!go.destroyed && go.tr.parent == null) DestroyNow(go);
            all.RemoveAll(g => g.destroyed);
            coroutines.Clear();
            pendingDestroys.Clear();
            ActiveSceneName = name;
            building = true;
            try { builders[name](); }
            finally { building = false; }
            foreach (var go in all.ToArray())
                if (!go.isPrefab && go.activeInHierarchy)
                    foreach (var c in go.components.ToArray()) Wake(c);
        }

        public static void MakePrefab(GameObject root)
        {
            root.isPrefab = true;
            foreach (Transform child in root.transform) MakePrefab(child.gameObject);
        }

        public static void Frame(float dt = 1f / 60f)
        {
            Time.Advance(dt);
            FrameCount++;
            foreach (var mb in Behaviours()) if (!mb.started && Live(mb)) { mb.started = true; Call(mb, "Start", null); }
            // FixedUpdate runs exactly once per frame with that frame's dt, unlike Unity, which
            // runs it zero or more times per frame on its fixed timestep.
            foreach (var mb in Behaviours()) if (mb.started && Live(mb)) Call(mb, "FixedUpdate", null);
            foreach (var go in Objects)
            {
                var rb = go.GetComponent<Rigidbody>();
                // This loop only moves a body by its velocity. Unity's physics step also applies
                // gravity, forces, collisions and wheel colliders, and none of those happen here.
                if (rb != null && !rb.isKinematic && go.activeInHierarchy) go.transform.position += rb.velocity * dt;
            }
            foreach (var mb in Behaviours()) if (mb.started && Live(mb)) Call(mb, "Update", null);
            RunCoroutines();
            foreach (var mb in Behaviours()) if (mb.started && Live(mb)) Call(mb, "LateUpdate", null);
            foreach (var p in pendingDestroys.ToArray())
            {
                if (p.Value > Time.time + 1e-4f) continue;
                pendingDestroys.Remove(p);
                if (p.Key) DestroyNow(p.Key);
            }
            all.RemoveAll(g => g.destroyed);
            Input.EndFrame();
            if (pendingScene != null) ApplySceneLoad();
        }

        static List<MonoBehaviour> Behaviours()
        {
            var list = new List<MonoBehaviour>();
            foreach (var go in Objects)
                if (go.activeInHierarchy)
                    foreach (var c in go.components) if (c is MonoBehaviour mb && mb.enabled && mb.awoken) list.Add(mb);
            return list;
        }

        static bool Live(MonoBehaviour mb) { return !mb.destroyed && mb.enabled && mb.go.activeInHierarchy; }

        internal static void Register(GameObject go) { all.Add(go); }

        internal static Component Attach(GameObject go, Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.go = go;
            go.components.Add(c);
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (go.GetComponent(req.m_Type0) == null) { var r = Attach(go, req.m_Type0); if (go.activeInHierarchy) Wake(r); }
            return c;
        }

        /// <summary>Awake (once) and OnEnable for a component whose object is active.</summary>
        internal static void Wake(Component c)
        {
            if (building || c.go.isPrefab || c.destroyed) return;
            if (!(c is MonoBehaviour mb)) { c.awoken = true; return; }
            if (!mb.awoken) { mb.awoken = true; Call(mb, "Awake", null); }
            if (mb.enabled && mb.go.activeInHierarchy && !mb.destroyed) Call(mb, "OnEnable", null);
        }

        internal static void ActiveChanged(GameObject go, bool nowActive)
        {
            if (!go.activeSelf || go.isPrefab) return;
            foreach (var c in go.components.ToArray())
            {
                if (nowActive) Wake(c);
                else if (c is MonoBehaviour mb && mb.awoken && mb.enabled) { StopCoroutines(mb); Call(mb, "OnDisable", null); }
            }
            foreach (var child in go.tr.children.ToArray()) ActiveChanged(child.go, nowActive);
        }

        public static void Call(MonoBehaviour target, string method, object arg)
        {
            var m = FindMethod(target.GetType(), method);
            if (m == null) return;
            try
            {
                var ps = m.GetParameters();
                object result = m.Invoke(target, ps.Length == 0 ? null : new[] { arg });
                if (result is IEnumerator e) target.StartCoroutine(e);
            }
            catch (TargetInvocationException ex)
            {
                Errors.Add(ex.InnerException);
                Debug.LogError(ex.InnerException.GetType().Name + ": " + ex.InnerException.Message + " (" + target.GetType().Name + "." + method + ")\n" + ex.InnerException.StackTrace);
            }
        }

        static MethodInfo FindMethod(Type type, string name)
        {
            string key = type.FullName + "." + name;
            if (methods.TryGetValue(key, out var found)) return found;
            MethodInfo m = null;
            for (var t = type; t != null && t != typeof(MonoBehaviour) && m == null; t = t.BaseType)
                foreach (var candidate in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (candidate.Name == name && candidate.GetParameters().Length <= 1) { m = candidate; break; }
            methods[key] = m;
            return m;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { owner = owner, routine = routine };
            Step(co);
            if (!co.done) coroutines.Add(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (var co in coroutines) if (co.owner == (object)owner) co.done = true;
        }

        static void Step(Coroutine co)
        {
            try
            {
                if (!co.routine.MoveNext()) { co.done = true; return; }
            }
            catch (Exception ex)
            {
                co.done = true;
                Errors.Add(ex);
                Debug.LogError(ex.GetType().Name + ": " + ex.Message + " (coroutine of " + co.owner.GetType().Name + ")\n" + ex.StackTrace);
                return;
            }
            co.resumeTime = 0f;
            co.waitFor = null;
            co.resumeFrame = FrameCount + 1;
            object y = co.routine.Current;
            if (y is WaitForSeconds w) co.resumeTime = Time.time + w.seconds;
            else if (y is Coroutine inner) co.waitFor = inner;
            else if (y is IEnumerator nested) co.waitFor = StartCoroutine(co.owner, nested);
        }

        static void RunCoroutines()
        {
            foreach (var co in coroutines.ToArray())
            {
                if (co.done) continue;
                if (co.owner.destroyed || !co.owner.go.activeInHierarchy) { co.done = true; continue; }
                if (FrameCount < co.resumeFrame || Time.time + 1e-4f < co.resumeTime) continue;
                if (co.waitFor != null && !co.waitFor.done) continue;
                Step(co);
            }
            coroutines.RemoveAll(c => c.done);
        }

        internal static void ScheduleDestroy(Object obj, float when) { pendingDestroys.Add(new KeyValuePair<Object, float>(obj, when)); }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                foreach (var child in go.tr.children.ToArray()) DestroyNow(child.go);
                foreach (var c in go.components.ToArray()) if (!(c is Transform)) DestroyNow(c);
                go.destroyed = true;
                go.tr.destroyed = true;
                if (go.tr.parent != null) go.tr.parent.children.Remove(go.tr);
            }
            else if (obj is Transform t) DestroyNow(t.go);
            else if (obj is Component c)
            {
                if (c is MonoBehaviour mb && mb.awoken)
                {
                    if (mb.enabled && mb.go.activeInHierarchy) Call(mb, "OnDisable", null);
                    StopCoroutines(mb);
                    Call(mb, "OnDestroy", null);
                }
                c.destroyed = true;
                c.go.components.Remove(c);
            }
            else obj.destroyed = true;
        }

        internal static Object Clone(Object original, Vector3? position, Quaternion? rotation, Transform parent)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            var srcRoot = original is GameObject g ? g : ((Component)original).go;
            var map = new Dictionary<object, object>();
            var copy = CloneTree(srcRoot, map);
            foreach (var pair in new List<KeyValuePair<object, object>>(map))
                if (pair.Key is Component src && !(src is Transform)) CopyFields(src, pair.Value, map);
            foreach (var pair in map) if (pair.Value is Component c) c.OnCloned();
            copy.name = srcRoot.name + "(Clone)";
            if (parent != null) copy.tr.SetParent(parent, false);
            if (position.HasValue) copy.tr.position = position.Value;
            if (rotation.HasValue) copy.tr.rotation = rotation.Value;
            if (copy.activeInHierarchy) ActiveChanged(copy, true);
            return (Object)map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<object, object> map)
        {
            var copy = new GameObject(src.name);
            copy.tag = src.tag;
            copy.layer = src.layer;
            copy.ForceActive(src.activeSelf);
            map[src] = copy;
            map[src.tr] = copy.tr;
            copy.tr.localPosition = src.tr.localPosition;
            copy.tr.localRotation = src.tr.localRotation;
            copy.tr.localScale = src.tr.localScale;
            foreach (var c in src.components)
            {
                if (c is Transform) continue;
                var cc = (Component)Activator.CreateInstance(c.GetType(), true);
                cc.go = copy;
                copy.components.Add(cc);
                map[c] = cc;
            }
            foreach (var child in src.tr.children)
            {
                var cc = CloneTree(child.go, map);
                cc.tr.parent_ = copy.tr;
                copy.tr.children.Add(cc.tr);
            }
            return copy;
        }

        static readonly Assembly engineAssembly = typeof(Object).Assembly;

        static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            for (var t = src.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                bool stub = t.Assembly == engineAssembly;
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Public fields (except [NonSerialized] ones) and [SerializeField] fields are
                    // copied, readonly ones included. Unity never serializes readonly fields, so
                    // its copies keep their initializer values. Every field of the stub's own
                    // types is copied.
                    if (!stub && !(f.IsPublic && !f.IsNotSerialized) && f.GetCustomAttribute(typeof(SerializeField)) == null) continue;
                    f.SetValue(dst, CloneValue(f.GetValue(src), map));
                }
            }
        }

        static object CloneValue(object v, Dictionary<object, object> map)
        {
            // The copy shares the source's delegate, unlike Unity, which does not serialize
            // delegates, so its copy does not receive the source's delegate.
            if (v == null || v is string || v.GetType().IsValueType || v is Delegate) return v;
            if (v is Object o) return map.TryGetValue(o, out var mapped) ? mapped : o;
            // A UnityEvent comes out empty here, unlike Unity, whose copy keeps the persistent
            // listeners set in the Inspector. Listeners added with AddListener are dropped in
            // both.
            if (v is Events.UnityEventBase) return Activator.CreateInstance(v.GetType(), true);
            if (v is Array a)
            {
                var copy = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) copy.SetValue(CloneValue(a.GetValue(i), map), i);
                return copy;
            }
            if (v is IList list && v.GetType().IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(v.GetType());
                foreach (var item in list) copy.Add(CloneValue(item, map));
                return copy;
            }
            // For a nested serializable object, only its public fields are copied, and
            // [NonSerialized] ones are copied too. Unity skips [NonSerialized] fields and also
            // copies private [SerializeField] ones.
            if (v.GetType().IsSerializable && v.GetType().Assembly != engineAssembly)
            {
                var copy = Activator.CreateInstance(v.GetType(), true);
                foreach (var f in v.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
                    f.SetValue(copy, CloneValue(f.GetValue(v), map));
                return copy;
            }
            return v;
        }
    }
}
