// Stand-in for Unity (UnityEngine.GameObject): a named object with a transform, components and an active flag.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal Transform tr;
        internal bool isPrefab;
        internal bool active = true;

        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, false) { }

        public GameObject(string name, params Type[] components) : this(name, false)
        {
            foreach (Type t in components) AddComponent(t);
        }

        internal GameObject(string name, bool prefab)
        {
            this.name = name;
            isPrefab = prefab;
            // Every object made here gets a RectTransform, while Unity gives a new GameObject a
            // plain Transform.
            tr = new RectTransform();
            tr.gameObject = this;
            this.components.Add(tr);
            if (!prefab) EngineLoop.roots.Add(this);
        }

        public Transform transform { get { return tr; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return active; } }

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = tr; t != null; t = t.parentTransform)
                {
                    GameObject g = t.gameObject;
                    if (!g.active || g.destroyed) return false;
                    if (t.parentTransform == null && g.isPrefab) return false;
                }
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (active == value) return;
            bool was = activeInHierarchy;
            active = value;
            EngineLoop.ActiveChanged(this, was);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type.IsInstanceOfType(tr)) return tr;
                throw new InvalidOperationException("A GameObject has only one Transform");
            }
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            if (c is MonoBehaviour mb) EngineLoop.Added(mb);
            return c;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
                if (!c.destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T[] GetComponents<T>() { var l = new List<T>(); Collect(this, typeof(T), l, true); return l.ToArray(); }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            var l = new List<T>();
            First(this, typeof(T), l, includeInactive, true);
            return l.Count > 0 ? l[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var l = new List<T>();
            Walk(this, typeof(T), l, includeInactive, false);
            return l.ToArray();
        }

        public T GetComponentInParent<T>() { return GetComponentInParent<T>(false); }
        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (Transform t = tr; t != null; t = t.parentTransform)
            {
                GameObject g = t.gameObject;
                if (!includeInactive && !g.activeInHierarchy) continue;
                Component c = g.GetComponent(typeof(T));
                if (c != null) return (T)(object)c;
            }
            return default(T);
        }

        static bool Collect<T>(GameObject g, Type type, List<T> into, bool all)
        {
            foreach (Component c in g.components)
            {
                if (c.destroyed || !type.IsInstanceOfType(c)) continue;
                into.Add((T)(object)c);
                if (!all) return true;
            }
            return false;
        }

        // As the code relies on (ActionScript.Init and LobbyScript.RewardClaim ask a hidden object for its child's text): the
        // object asked is searched whatever its active state, then its children that are active themselves.
        static bool First<T>(GameObject g, Type type, List<T> into, bool includeInactive, bool asked)
        {
            if (!includeInactive && !asked && !g.activeSelf) return false;
            if (Collect(g, type, into, false)) return true;
            foreach (Transform child in g.tr.children.ToArray())
                if (First(child.gameObject, type, into, includeInactive, false)) return true;
            return false;
        }

        static bool Walk<T>(GameObject g, Type type, List<T> into, bool includeInactive, bool first)
        {
            if (!includeInactive && !g.activeInHierarchy) return false;
            if (Collect(g, type, into, !first) && first) return true;
            foreach (Transform child in g.tr.children.ToArray())
                if (Walk(child.gameObject, type, into, includeInactive, first) && first) return true;
            return false;
        }

        public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            foreach (Component c in components.ToArray())
            {
                if (!(c is MonoBehaviour) || c.destroyed) continue;
                for (Type t = c.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    MethodInfo found = null;
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (m.Name != methodName) continue;
                        int n = m.GetParameters().Length;
                        if (n == 0 || (n == 1 && (value == null || m.GetParameters()[0].ParameterType.IsInstanceOfType(value)))) { found = m; break; }
                    }
                    if (found == null) continue;
                    received = true;
                    try { found.Invoke(c, found.GetParameters().Length == 0 ? null : new[] { value }); }
                    catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
                    break;
                }
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            // A tag that is not defined gives null in this stub, unlike Unity, which throws.
            foreach (GameObject g in EngineLoop.AllObjects)
                if (g.tag == tag && g.activeInHierarchy) return g;
            return null;
        }
    }
}
