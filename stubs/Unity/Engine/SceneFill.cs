// Stand-in for a loaded scene: serialized fields still null get what the scene would have held (a new engine object, the one script of a type, "", an empty list, a new [Serializable] object).
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class SceneFill
    {
        static readonly Assembly engine = typeof(Object).Assembly;

        public static void Run()
        {
            var queue = new Queue<KeyValuePair<GameObject, int>>();
            var scene = new List<GameObject>(EngineLoop.AllObjects);
            foreach (GameObject g in scene) queue.Enqueue(new KeyValuePair<GameObject, int>(g, 0));
            foreach (GameObject p in EngineLoop.prefabs)
            {
                if (p.destroyed) continue;
                var tree = new List<GameObject>();
                EngineLoop.AddTree(p, tree);
                foreach (GameObject g in tree) queue.Enqueue(new KeyValuePair<GameObject, int>(g, 0));
            }
            while (queue.Count > 0)
            {
                var item = queue.Dequeue();
                foreach (Component c in item.Key.components.ToArray())
                    if (!(c is Transform)) Fill(c, item.Value, queue);
            }
        }

        static void Fill(Component owner, int depth, Queue<KeyValuePair<GameObject, int>> queue)
        {
            foreach (FieldInfo f in SerializedFields.Of(owner.GetType()))
            {
                if (!ReferenceEquals(f.GetValue(owner), null)) continue;
                Type ft = f.FieldType;
                object value = null;
                if (ft.IsArray) value = Array.CreateInstance(ft.GetElementType(), 0);
                else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) value = Activator.CreateInstance(ft);
                else if (ft.Assembly == engine && (ft == typeof(GameObject) || typeof(Component).IsAssignableFrom(ft)))
                {
                    if (ft.IsAbstract) ft = engine.GetTypes().FirstOrDefault(t => ft.IsAssignableFrom(t) && !t.IsAbstract);
                    if (depth > 1 || ft == null) continue;
                    // An engine object field left unassigned in a Unity scene stays null at run
                    // time; here it gets a new child object named after the field, placed under
                    // the owner.
                    var child = new GameObject(f.Name);
                    child.tr.SetParent(owner.transform, false);
                    if (ft == typeof(GameObject)) value = child;
                    else if (typeof(Transform).IsAssignableFrom(ft)) value = child.tr;
                    else value = child.AddComponent(ft);
                    if (depth < 1) queue.Enqueue(new KeyValuePair<GameObject, int>(child, depth + 1));
                }
                else if (ft.Assembly == engine)
                {
                    if (ft.IsClass && !ft.IsAbstract && !typeof(Delegate).IsAssignableFrom(ft) && ft.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                        value = Activator.CreateInstance(ft, true);
                }
                else if (typeof(MonoBehaviour).IsAssignableFrom(ft)) value = Only(ft, owner.gameObject);
                else value = Saved(ft, 0);
                if (ReferenceEquals(value, owner)) value = null;    // never the owner itself (a card's parentCard)
                if (value != null) f.SetValue(owner, value);
            }
        }

        // What Unity's serializer leaves in a project field it saved as null: "" for a string, and for a
        // [Serializable] class a new instance whose own saved fields are filled the same way (to Unity's depth limit).
        static object Saved(Type t, int depth)
        {
            if (t == typeof(string)) return "";
            if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(t);
            if (!t.IsClass || typeof(Object).IsAssignableFrom(t) || depth >= 10 || t.Assembly == engine) return null;
            object o = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
            for (Type b = t; b != null && b != typeof(object); b = b.BaseType)
                foreach (FieldInfo f in b.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (SerializedFields.IsSerialized(f) && ReferenceEquals(f.GetValue(o), null))
                    {
                        object v = Saved(f.FieldType, depth + 1);
                        if (v != null) f.SetValue(o, v);
                    }
            return o;
        }

        // The one component of this script type in the owner's world (the scene, or the owner's prefab), else null.
        static Component Only(Type type, GameObject owner)
        {
            Transform top = owner.tr;
            while (top.parentTransform != null) top = top.parentTransform;
            var world = new List<GameObject>();
            if (top.gameObject.isPrefab) EngineLoop.AddTree(top.gameObject, world);
            else world.AddRange(EngineLoop.AllObjects);
            Component found = null;
            foreach (GameObject g in world)
                foreach (Component c in g.components)
                {
                    if (c.destroyed || !type.IsInstanceOfType(c)) continue;
                    if (found != null) return null;
                    found = c;
                }
            return found;
        }
    }
}
