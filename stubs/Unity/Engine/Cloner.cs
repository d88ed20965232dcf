// Stand-in for Unity (Object.Instantiate): copies an object tree with its components' serialized fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.Events;

namespace UnityEngine
{
    internal static class Cloner
    {
        static readonly Assembly engine = typeof(Object).Assembly;

        public static Object Clone(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation = null)
        {
            if (Object.IsDead(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject root = original as GameObject ?? (original as Component)?.gameObject;
            if (root == null)
            {
                Object copy = original.ShallowCopy();
                copy.name = original.name + "(Clone)";
                return copy;
            }

            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var sources = new List<GameObject>();
            EngineLoop.AddTree(root, sources);
            var pairs = new List<KeyValuePair<Component, Component>>();
            foreach (GameObject src in sources)
            {
                var dst = new GameObject(src.name, true) { tag = src.tag, layer = src.layer, hideFlags = src.hideFlags };
                dst.active = src.active;
                map[src] = dst;
                map[src.tr] = dst.tr;
                pairs.Add(new KeyValuePair<Component, Component>(src.tr, dst.tr));
                if (src != root)
                {
                    dst.tr.parentTransform = (Transform)map[src.tr.parentTransform];
                    dst.tr.parentTransform.children.Add(dst.tr);
                }
                foreach (Component c in src.components)
                {
                    if (c is Transform || c.destroyed) continue;
                    var n = (Component)Activator.CreateInstance(c.GetType(), true);
                    n.gameObject = dst;
                    dst.components.Add(n);
                    map[c] = n;
                    pairs.Add(new KeyValuePair<Component, Component>(c, n));
                }
            }
            foreach (var p in pairs) CopyFields(p.Key, p.Value, map);

            var top = (GameObject)map[root];
            top.name = root.name + "(Clone)";
            foreach (GameObject src in sources) ((GameObject)map[src]).isPrefab = false;
            if (parent != null)
            {
                top.tr.parentTransform = parent;
                parent.children.Add(top.tr);
            }
            else EngineLoop.roots.Add(top);
            if (position.HasValue) { top.tr.position = position.Value; top.tr.rotation = rotation.Value; }
            else if (worldSpace) { top.tr.position = root.tr.position; top.tr.rotation = root.tr.rotation; }

            foreach (var p in pairs)
                if (p.Value is MonoBehaviour mb) EngineLoop.Registered(mb);
            EngineLoop.ActiveChanged(top, false);
            return (Object)map[original];
        }

        static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            for (Type t = src.GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                if (t == typeof(Object) || t == typeof(Component) || t == typeof(MonoBehaviour)) continue;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (t == typeof(Transform) && (f.Name == "parentTransform" || f.Name == "children")) continue;
                    if (t.Assembly != engine && !SerializedFields.IsSerialized(f)) continue;
                    f.SetValue(dst, CopyValue(f.GetValue(src), map));
                }
            }
        }

        static object CopyValue(object v, Dictionary<object, object> map)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out object m) ? m : o;
            Type t = v.GetType();
            if (t.IsValueType || v is string || v is Type) return v;
            // An object reached twice through serialized fields is copied once, and both fields
            // share that copy; Unity serializes such plain classes inline, so each field gets its
            // own copy.
            if (map.TryGetValue(v, out object done)) return done;
            if (v is Delegate) return null;
            if (v is UnityEventBase ev)
            {
                var copy = (UnityEventBase)Activator.CreateInstance(t, true);
                map[v] = copy;
                // Listeners on objects stand for the event's wiring and follow the copy; others (closures) are runtime-only.
                foreach (Delegate d in ev.listeners)
                    if (d.Target is Object target)
                    {
                        object to = map.TryGetValue(target, out object mt) ? mt : target;
                        copy.listeners.Add(Delegate.CreateDelegate(d.GetType(), to, d.Method));
                    }
                return copy;
            }
            if (v is Array a)
            {
                var arr = Array.CreateInstance(t.GetElementType(), a.Length);
                map[v] = arr;
                for (int i = 0; i < a.Length; i++) arr.SetValue(CopyValue(a.GetValue(i), map), i);
                return arr;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(t);
                map[v] = list;
                foreach (object e in (IList)v) list.Add(CopyValue(e, map));
                return list;
            }
            if (t.IsDefined(typeof(SerializableAttribute), false) && !(v is IEnumerable))
            {
                object copy = RuntimeHelpers.GetUninitializedObject(t);
                map[v] = copy;
                CopyFields(v, copy, map);
                return copy;
            }
            // Any other reference, such as a Dictionary or an object of a class without
            // [Serializable], is shared with the original rather than copied; Unity does not
            // serialize these, so its clone keeps whatever the new component got when it was
            // created.
            return v;
        }
    }
}
