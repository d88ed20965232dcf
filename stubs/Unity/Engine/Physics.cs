// Stand-in for Unity (physics): a ray from the camera hits the enabled box colliders whose screen rectangle holds the point.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }

    public struct Ray
    {
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Transform transform { get { return collider != null ? collider.transform : null; } }
        public float distance { get; internal set; }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
    }

    public struct LayerMask
    {
        static readonly List<string> names = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "" };

        // A layer name not known yet gets the next free number.
        public static int NameToLayer(string layerName)
        {
            // Unity returns -1 for a name that is not a defined layer, where this stub adds it.
            int i = names.IndexOf(layerName);
            if (i >= 0 || string.IsNullOrEmpty(layerName)) return i;
            names.Add(layerName);
            return names.Count - 1;
        }

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string n in layerNames) mask |= 1 << NameToLayer(n);
            return mask;
        }
    }

    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            return Raycast(ray, out hitInfo, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal);
        }

        // The ray runs along z: it hits a box when its (x, y) lies inside the box's x/y extent; the nearest box wins.
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction query)
        {
            // The query argument is ignored; in Unity it decides whether trigger colliders can be
            // hit.
            hitInfo = default(RaycastHit);
            bool hit = false;
            foreach (GameObject g in EngineLoop.AllObjects)
            {
                if (!g.activeInHierarchy || (layerMask & (1 << g.layer)) == 0) continue;
                foreach (BoxCollider b in g.GetComponents<BoxCollider>())
                {
                    if (!b.enabled) continue;
                    Vector3 s = g.transform.localScale;
                    Vector3 c = g.transform.position + b.center;
                    float hx = System.Math.Abs(b.size.x * s.x) / 2, hy = System.Math.Abs(b.size.y * s.y) / 2;
                    if (System.Math.Abs(ray.origin.x - c.x) > hx || System.Math.Abs(ray.origin.y - c.y) > hy) continue;
                    float d = c.z - ray.origin.z;
                    if (d > maxDistance || (hit && d >= hitInfo.distance)) continue;
                    hitInfo = new RaycastHit { collider = b, distance = d };
                    hit = true;
                }
            }
            return hit;
        }
    }
}
