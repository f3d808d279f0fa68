// Stand-in for Unity's core object model: Object (null check, Destroy), GameObject, Component, Behaviour, MonoBehaviour, Transform and the frame loop (Engine).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private static int s_nextId = 1;
        internal string m_Name = "";
        internal bool m_Destroyed;
        private readonly int m_InstanceID;

        public Object() { m_InstanceID = s_nextId++; Engine.Register(this); }

        public string name { get => GetName(); set => SetName(value); }
        internal virtual string GetName() => m_Name;
        internal virtual void SetName(string v) => m_Name = v ?? "";
        internal bool IsAlive => !m_Destroyed;

        private static bool IsNull(Object o) => (object)o == null || o.m_Destroyed;
        public static bool operator ==(Object a, Object b) { bool an = IsNull(a), bn = IsNull(b); if (an || bn) return an && bn; return ReferenceEquals(a, b); }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && m_Destroyed;
        public override int GetHashCode() => m_InstanceID;
        public override string ToString() => $"{name} ({GetType().FullName})";

        public static void Destroy(Object obj) { if (!IsNull(obj)) Engine.QueueDestroy(obj); }
        public static void DestroyImmediate(Object obj) { if (!IsNull(obj)) Engine.DestroyNow(obj); }

        // Only the local placement under the new parent (worldPositionStays false) is used.
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Cloner.Instantiate(original, parent);

        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object => FindObjectsByType<T>(FindObjectsInactive.Exclude, sortMode);
        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode) where T : Object
        {
            var result = new List<T>();
            foreach (var go in Engine.AllGameObjects())
            {
                if (findObjectsInactive == FindObjectsInactive.Exclude && !go.activeInHierarchy) continue;
                if (go is T g) result.Add(g);
                foreach (var c in go.m_Components) if (c is T t && c.IsAlive) result.Add(t);
            }
            return result.ToArray();
        }
    }

    /// <summary>
    /// Unity's FindObjectsSortMode also has InstanceID. This stub has only None, and both overloads
    /// ignore the sort mode they are given.
    /// </summary>
    public enum FindObjectsSortMode { None }
    /// <summary>
    /// Unity's TextAnchor also has MiddleCenter (4) and the three lower anchors. This stub leaves
    /// them out but keeps Unity's numbers for the values it has, which is why MiddleRight is set to
    /// 5.
    /// </summary>
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleRight = 5 }
    public enum FindObjectsInactive { Exclude, Include }

    public sealed class GameObject : Object
    {
        internal Transform m_Transform;
        internal readonly List<Component> m_Components = new List<Component>();
        internal bool m_ActiveSelf = true;

        public GameObject(string name, params Type[] components)
        {
            m_Name = name ?? "";
            AttachTransform(Array.IndexOf(components, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform());
            Engine.AddRoot(m_Transform);
            foreach (var t in components) if (t != typeof(RectTransform)) AddComponent(t);
        }
        internal GameObject(string name, Transform transform) { m_Name = name; AttachTransform(transform); }

        internal void AttachTransform(Transform t) { t.m_GameObject = this; m_Transform = t; m_Components.Insert(0, t); }

        public Transform transform => m_Transform;
        public bool activeSelf => m_ActiveSelf;
        public bool activeInHierarchy => m_ActiveSelf && ((object)m_Transform.m_Parent == null || m_Transform.m_Parent.m_GameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value || m_Destroyed) return;
            bool was = activeInHierarchy;
            m_ActiveSelf = value;
            bool now = activeInHierarchy;
            if (was != now) Engine.HierarchyActiveChanged(this, now);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (type == typeof(Transform)) return m_Transform;
            if (type == typeof(RectTransform)) { if (!(m_Transform is RectTransform)) ReplaceTransform(new RectTransform()); return m_Transform; }
            for (var t = type; t != null && t != typeof(Component); t = t.BaseType)
                foreach (RequireComponent req in t.GetCustomAttributes(typeof(RequireComponent), false))
                    if (GetComponent(req.m_Type) == null) AddComponent(req.m_Type);
            var c = (Component)Activator.CreateInstance(type, true);
            c.m_GameObject = this;
            m_Components.Add(c);
            Engine.ComponentAdded(c);
            if (activeInHierarchy) Engine.ActivateComponent(c);
            return c;
        }

        private void ReplaceTransform(Transform nt)
        {
            var old = m_Transform;
            nt.m_LocalPosition = old.m_LocalPosition; nt.m_LocalRotation = old.m_LocalRotation; nt.m_LocalScale = old.m_LocalScale;
            nt.m_GameObject = this;
            nt.m_Parent = old.m_Parent;
            if ((object)old.m_Parent != null) old.m_Parent.m_Children[old.m_Parent.m_Children.IndexOf(old)] = nt;
            else Engine.ReplaceRoot(old, nt);
            foreach (var ch in old.m_Children) { ch.m_Parent = nt; nt.m_Children.Add(ch); }
            old.m_Children.Clear();
            m_Components[m_Components.IndexOf(old)] = nt;
            m_Transform = nt;
            old.m_Destroyed = true;
        }

        public T GetComponent<T>() { foreach (var c in m_Components) if (c is T t && c.IsAlive) return t; return default; }
        public Component GetComponent(Type type) { foreach (var c in m_Components) if (type.IsInstanceOfType(c) && c.IsAlive) return c; return null; }
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
        public T[] GetComponents<T>() { var l = new List<T>(); foreach (var c in m_Components) if (c is T t && c.IsAlive) l.Add(t); return l.ToArray(); }
        public T GetComponentInParent<T>()
        {
            for (var t = m_Transform; (object)t != null; t = t.m_Parent)
                if (t.m_GameObject.activeInHierarchy) { var c = t.m_GameObject.GetComponent<T>(); if (c != null) return c; }
            return default;
        }
        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return default;
            var c = GetComponent<T>();
            if (c != null) return c;
            foreach (var ch in m_Transform.m_Children.ToArray())
            {
                if (!includeInactive && !ch.m_GameObject.m_ActiveSelf) continue;
                var r = ch.m_GameObject.GetComponentInChildren<T>(includeInactive);
                if (r != null) return r;
            }
            return default;
        }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { var l = new List<T>(); GetComponentsInChildren(includeInactive, l); return l.ToArray(); }
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            if (includeInactive || activeInHierarchy) Collect(m_Transform, includeInactive, results);
        }
        private static void Collect<T>(Transform t, bool includeInactive, List<T> results)
        {
            foreach (var c in t.m_GameObject.m_Components) if (c is T x && c.IsAlive) results.Add(x);
            foreach (var ch in t.m_Children) if (includeInactive || ch.m_GameObject.m_ActiveSelf) Collect(ch, includeInactive, results);
        }
    }

    public class Component : Object
    {
        internal GameObject m_GameObject;
        public GameObject gameObject => m_GameObject;
        public Transform transform => m_GameObject?.m_Transform;
        internal override string GetName() => (object)m_GameObject != null ? m_GameObject.m_Name : m_Name;
        internal override void SetName(string v) { if ((object)m_GameObject != null) m_GameObject.m_Name = v ?? ""; else m_Name = v ?? ""; }
        public T GetComponent<T>() => m_GameObject.GetComponent<T>();
        public Component GetComponent(Type type) => m_GameObject.GetComponent(type);
        public bool TryGetComponent<T>(out T component) => m_GameObject.TryGetComponent(out component);
        public T GetComponentInParent<T>() => m_GameObject.GetComponentInParent<T>();
        public T GetComponentInChildren<T>() => m_GameObject.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => m_GameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => m_GameObject.GetComponentsInChildren<T>(includeInactive);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) => m_GameObject.GetComponentsInChildren(includeInactive, results);

        // Engine-side hooks (not Unity messages): run before the matching message.
        internal virtual void EngineEnable() { }
        internal virtual void EngineDisable() { }
        internal virtual void EngineUpdate() { }
        internal virtual void EngineLateUpdate() { }
    }

    public class Behaviour : Component
    {
        [SerializeField] internal bool m_Enabled = true;
        internal bool m_Awoken, m_EnableCalled, m_Started;
        public bool enabled { get => m_Enabled; set { if (m_Enabled == value) return; m_Enabled = value; Engine.RefreshEnabled(this); } }
        public bool isActiveAndEnabled => m_Enabled && m_GameObject != null && m_GameObject.activeInHierarchy && !m_Destroyed;
    }

    public class MonoBehaviour : Behaviour { }

    public class Transform : Component, IEnumerable
    {
        [SerializeField] internal Vector3 m_LocalPosition;
        [SerializeField] internal Quaternion m_LocalRotation = Quaternion.identity;
        [SerializeField] internal Vector3 m_LocalScale = Vector3.one;
        internal Transform m_Parent;
        internal readonly List<Transform> m_Children = new List<Transform>();

        protected internal Transform() { }

        public Transform parent => m_Parent;
        public int childCount => m_Children.Count;
        /// <summary>
        /// An index out of range throws the list's ArgumentOutOfRangeException here; Unity throws a
        /// UnityException instead.
        /// </summary>
        public Transform GetChild(int index) => m_Children[index];
        public IEnumerator GetEnumerator() { for (int i = 0; i < m_Children.Count; i++) yield return m_Children[i]; }
        public bool IsChildOf(Transform p) { for (var t = this; (object)t != null; t = t.m_Parent) if (t == p) return true; return false; }

        public virtual Vector3 localPosition { get => m_LocalPosition; set => m_LocalPosition = value; }
        public Quaternion localRotation { get => m_LocalRotation; set => m_LocalRotation = value; }
        public Vector3 localScale { get => m_LocalScale; set => m_LocalScale = value; }
        public Vector3 lossyScale { get { if (IsScreenSpaceRoot) return Vector3.one; var s = m_LocalScale; return (object)m_Parent == null ? s : Vector3.Scale(m_Parent.lossyScale, s); } }

        // A root screen-space canvas sits on the screen: its centre at (960, 540), unit scale.
        internal virtual bool IsScreenSpaceRoot => false;
        internal static readonly Vector3 ScreenCentre = new Vector3(Screen.width / 2f, Screen.height / 2f, 0);

        public Vector3 position
        {
            get => TransformPoint(Vector3.zero);
            set => localPosition = (object)m_Parent == null ? value : m_Parent.InverseTransformPoint(value);
        }
        /// <summary>
        /// Rotation is never applied here, nor in InverseTransformPoint, position, lossyScale or
        /// SetParent, although localRotation is stored; Unity rotates points by each ancestor's
        /// rotation. For example, a child at local (1, 0, 0) under a root parent at (10, 0, 0) with
        /// scale 2 lands at (12, 0, 0), whatever either rotation is.
        /// </summary>
        public Vector3 TransformPoint(Vector3 p)
        {
            if (IsScreenSpaceRoot) return ScreenCentre + p;
            var local = localPosition + Vector3.Scale(m_LocalScale, p);
            return (object)m_Parent == null ? local : m_Parent.TransformPoint(local);
        }
        public Vector3 InverseTransformPoint(Vector3 w)
        {
            if (IsScreenSpaceRoot) return w - ScreenCentre;
            var p = (object)m_Parent == null ? w : m_Parent.InverseTransformPoint(w);
            var d = p - localPosition;
            return new Vector3(d.x / m_LocalScale.x, d.y / m_LocalScale.y, m_LocalScale.z == 0 ? 0 : d.z / m_LocalScale.z);
        }

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == null) p = null;
            if (p == this || (p != null && p.IsChildOf(this))) return;
            var go = m_GameObject;
            bool was = go.activeInHierarchy;
            Vector3 world = worldPositionStays ? position : default, scale = worldPositionStays ? lossyScale : default;
            if ((object)m_Parent != null) Engine.RemoveRef(m_Parent.m_Children, this); else Engine.RemoveRoot(this);
            m_Parent = p;
            if (p != null) p.m_Children.Add(this); else Engine.AddRoot(this);
            if (worldPositionStays)
            {
                var ps = p == null ? Vector3.one : p.lossyScale;
                m_LocalScale = new Vector3(ps.x == 0 ? scale.x : scale.x / ps.x, ps.y == 0 ? scale.y : scale.y / ps.y, ps.z == 0 ? scale.z : scale.z / ps.z);
                position = world;
            }
            bool now = go.activeInHierarchy;
            if (was != now) Engine.HierarchyActiveChanged(go, now);
        }
        private List<Transform> Siblings => (object)m_Parent != null ? m_Parent.m_Children : Engine.s_Roots;
        public int GetSiblingIndex() => Siblings.IndexOf(this);
        public void SetSiblingIndex(int index)
        {
            var s = Siblings; Engine.RemoveRef(s, this);
            s.Insert(Mathf.Clamp(index, 0, s.Count), this);
        }
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);
        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public void DetachChildren() { foreach (var c in m_Children.ToArray()) c.SetParent(null, true); }
        public Transform Find(string n)
        {
            var t = this;
            foreach (var part in n.Split('/'))
            {
                if (part.Length == 0) continue;
                Transform next = null;
                foreach (var c in t.m_Children) if (c.m_GameObject.m_Name == part) { next = c; break; }
                if (next == null) return null;
                t = next;
            }
            return t;
        }
    }

    [AttributeUsage(AttributeTargets.Field, Inherited = true)] public sealed class SerializeField : Attribute { }
    /// <summary>
    /// Unity's RequireComponent also accepts two or three types in one attribute. This stub accepts
    /// just one, so each required type needs its own attribute.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        internal Type m_Type;
        public RequireComponent(Type t) { m_Type = t; }
    }

    public static class Debug
    {
        /// <summary>
        /// Both methods write to standard error with an "Error: " or "Exception: " prefix, not to
        /// Unity's console and log. This stub has only these two logging methods.
        /// </summary>
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
        public static void LogException(Exception e) => Console.Error.WriteLine("Exception: " + e);
    }

    public static class Time
    {
        /// <summary>
        /// unscaledTime moves forward by exactly Engine.FrameStep (0.02) on each Engine.Frame call,
        /// not by real time as in Unity, so 50 frames make one second.
        /// </summary>
        public static float unscaledTime { get; internal set; }
        /// <summary>
        /// frameCount counts Engine.Frame calls, and Engine.Reset sets it back to 0; Unity's frame
        /// count only grows.
        /// </summary>
        public static int frameCount { get; internal set; }
    }

    public static class Screen
    {
        /// <summary>
        /// The screen is fixed at 1920 by 1080 as constants. In Unity, width and height are
        /// properties that follow the actual window.
        /// </summary>
        public const int width = 1920, height = 1080;
    }

    internal sealed class RefEq : IEqualityComparer<object>
    {
        public static readonly RefEq Instance = new RefEq();
        public new bool Equals(object a, object b) => ReferenceEquals(a, b);
        public int GetHashCode(object o) => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(o);
    }

    // The stand-in's frame loop and object registry; driven by the start program and tests.
    public static class Engine
    {
        public const float FrameStep = 0.02f;
        internal static readonly List<Transform> s_Roots = new List<Transform>();
        private static readonly HashSet<Object> s_Objects = new HashSet<Object>(RefEq.Instance);
        private static readonly List<Behaviour> s_Behaviours = new List<Behaviour>();
        private static readonly List<Object> s_PendingDestroy = new List<Object>();
        private static readonly Dictionary<(Type, string), MethodInfo> s_Messages = new Dictionary<(Type, string), MethodInfo>();

        public static IReadOnlyList<Transform> RootTransforms => s_Roots;

        internal static void Register(Object o) => s_Objects.Add(o);
        internal static void AddRoot(Transform t) => s_Roots.Add(t);
        internal static void RemoveRoot(Transform t) => RemoveRef(s_Roots, t);
        internal static void ReplaceRoot(Transform old, Transform nt) { int i = s_Roots.IndexOf(old); if (i >= 0) s_Roots[i] = nt; else s_Roots.Add(nt); }
        internal static void ComponentAdded(Component c) { if (c is Behaviour b) s_Behaviours.Add(b); }
        internal static IEnumerable<GameObject> AllGameObjects()
        {
            foreach (var r in s_Roots.ToArray()) foreach (var go in Walk(r)) yield return go;
        }
        private static IEnumerable<GameObject> Walk(Transform t)
        {
            yield return t.m_GameObject;
            foreach (var c in t.m_Children.ToArray()) foreach (var g in Walk(c)) yield return g;
        }

        public static void Frame()
        {
            Time.frameCount++;
            Time.unscaledTime += FrameStep;
            var es = EventSystems.EventSystem.current;
            if (es != null && es.isActiveAndEnabled) Guard(es.Process);
            var snapshot = s_Behaviours.ToArray();
            foreach (var b in snapshot)
            {
                if (!(b is MonoBehaviour) || !b.isActiveAndEnabled || !b.m_Awoken) continue;
                if (!b.m_Started) { b.m_Started = true; Send(b, "Start"); if (!b.isActiveAndEnabled) continue; }
                Guard(b.EngineUpdate);
                Send(b, "Update");
            }
            foreach (var b in snapshot)
            {
                if (!(b is MonoBehaviour) || !b.isActiveAndEnabled || !b.m_Started) continue;
                Guard(b.EngineLateUpdate);
                Send(b, "LateUpdate");
            }
            Guard(UI.LayoutPass.RunAll);
            ProcessDestroys();
            Input.EndFrame();
        }

        public static void Reset()
        {
            s_PendingDestroy.Clear();
            foreach (var r in s_Roots.ToArray()) if (r.IsAlive) DestroyNow(r.m_GameObject);
            foreach (var o in s_Objects) o.m_Destroyed = true;
            s_Objects.Clear(); s_Roots.Clear(); s_Behaviours.Clear(); s_PendingDestroy.Clear();
            // The clock goes on, as in a game that leaves one world for another: plug-in statics may hold times from before.
            Time.frameCount = 0;
            EventSystems.EventSystem.ResetStatics();
            UI.LayoutPass.ResetStatics();
            Input.Clear();
        }

        internal static void RemoveRef<T>(List<T> l, T item) where T : class { int i = l.FindIndex(x => ReferenceEquals(x, item)); if (i >= 0) l.RemoveAt(i); }
        internal static void Guard(Action a) { try { a(); } catch (Exception e) { Debug.LogException(e); } }

        internal static MethodInfo FindMessage(Type type, string name)
        {
            if (s_Messages.TryGetValue((type, name), out var m)) return m;
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour); t = t.BaseType)
            {
                m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null) break;
            }
            s_Messages[(type, name)] = m;
            return m;
        }
        internal static void Send(Component c, string message)
        {
            if (!(c is MonoBehaviour)) return;
            var m = FindMessage(c.GetType(), message);
            if (m == null) return;
            // A message method that returns IEnumerator, such as an IEnumerator Start, is only
            // invoked and its enumerator dropped, so its body never runs; Unity would run it as a
            // coroutine. Only parameterless methods are found, because FindMessage looks up empty
            // parameter lists.
            try { m.Invoke(c, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
        }

        internal static void ActivateComponent(Component c)
        {
            if (!(c is Behaviour b)) return;
            if (!b.m_Awoken && !b.m_Destroyed) { b.m_Awoken = true; Send(b, "Awake"); }
            RefreshEnabled(b);
        }
        internal static void RefreshEnabled(Behaviour b)
        {
            bool should = b.m_Awoken && !b.m_Destroyed && b.m_Enabled && b.m_GameObject.activeInHierarchy;
            if (should == b.m_EnableCalled) return;
            b.m_EnableCalled = should;
            if (should) { Guard(b.EngineEnable); Send(b, "OnEnable"); }
            else { Guard(b.EngineDisable); Send(b, "OnDisable"); }
        }
        internal static void HierarchyActiveChanged(GameObject go, bool active)
        {
            if (active) ActivateTree(go); else DeactivateTree(go);
        }
        private static void ActivateTree(GameObject go)
        {
            if (!go.activeInHierarchy || go.m_Destroyed) return;
            foreach (var c in go.m_Components.ToArray()) if (c.IsAlive && go.activeInHierarchy) ActivateComponent(c);
            foreach (var ch in go.m_Transform.m_Children.ToArray()) if (ch.m_GameObject.m_ActiveSelf) ActivateTree(ch.m_GameObject);
        }
        private static void DeactivateTree(GameObject go)
        {
            foreach (var c in go.m_Components.ToArray()) if (c is Behaviour b) RefreshEnabled(b);
            foreach (var ch in go.m_Transform.m_Children.ToArray()) if (ch.m_GameObject.m_ActiveSelf) DeactivateTree(ch.m_GameObject);
        }

        // Destroy's objects go at the end of the frame (and those their OnDestroy destroys, in further rounds).
        internal static void QueueDestroy(Object o) => s_PendingDestroy.Add(o);
        private static void ProcessDestroys()
        {
            for (int guard = 0; guard < 100 && s_PendingDestroy.Count > 0; guard++)
            {
                var due = s_PendingDestroy.ToArray();
                s_PendingDestroy.Clear();
                foreach (var o in due) if (o.IsAlive) DestroyNow(o);
            }
        }

        internal static void DestroyNow(Object o)
        {
            switch (o)
            {
                case GameObject go: DestroyGameObject(go); break;
                // Destroying a Transform here destroys its whole GameObject. Unity refuses to do
                // this and logs an error that the transform component can't be destroyed.
                case Transform t: DestroyGameObject(t.m_GameObject); break;
                case Component c:
                    if (c is Behaviour b) RefreshDestroyed(b);
                    c.m_Destroyed = true;
                    if ((object)c.m_GameObject != null) RemoveRef(c.m_GameObject.m_Components, c);
                    if (c is Behaviour b3) RemoveRef(s_Behaviours, b3);
                    s_Objects.Remove(c);
                    break;
                default: o.m_Destroyed = true; s_Objects.Remove(o); break;
            }
        }
        private static void RefreshDestroyed(Behaviour b)
        {
            if (b.m_EnableCalled) { b.m_EnableCalled = false; Guard(b.EngineDisable); Send(b, "OnDisable"); }
            if (b.m_Awoken) Send(b, "OnDestroy");
        }
        private static void DestroyGameObject(GameObject go)
        {
            if (go.m_Destroyed) return;
            DisableForDestroy(go);
            if (!go.m_Destroyed) { SendDestroy(go); MarkDestroyed(go); }
            var t = go.m_Transform;
            if ((object)t.m_Parent != null) RemoveRef(t.m_Parent.m_Children, t); else RemoveRef(s_Roots, t);
        }
        private static void DisableForDestroy(GameObject go)
        {
            foreach (var c in go.m_Components.ToArray())
                if (c is Behaviour b && b.m_EnableCalled) { b.m_EnableCalled = false; Guard(b.EngineDisable); Send(b, "OnDisable"); }
            foreach (var ch in go.m_Transform.m_Children.ToArray()) DisableForDestroy(ch.m_GameObject);
        }
        private static void SendDestroy(GameObject go)
        {
            foreach (var c in go.m_Components.ToArray())
                if (c is Behaviour b && b.m_Awoken && !b.m_Destroyed) { b.m_Awoken = false; Send(b, "OnDestroy"); }
            foreach (var ch in go.m_Transform.m_Children.ToArray()) SendDestroy(ch.m_GameObject);
        }
        private static void MarkDestroyed(GameObject go)
        {
            go.m_Destroyed = true;
            foreach (var c in go.m_Components.ToArray())
            {
                c.m_Destroyed = true;
                if (c is Behaviour b) RemoveRef(s_Behaviours, b);
                s_Objects.Remove(c);
            }
            foreach (var ch in go.m_Transform.m_Children.ToArray()) MarkDestroyed(ch.m_GameObject);
            s_Objects.Remove(go);
        }
    }
}
