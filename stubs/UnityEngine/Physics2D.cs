// Stand-in for the Unity engine: 2D colliders, bodies, raycasts and trigger contacts. Bodies are not pushed apart.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public abstract class Collider2D : Component
    {
        public bool isTrigger;
        public abstract Bounds bounds { get; }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1, 1);
        public Vector2 offset;

        public override Bounds bounds
        {
            get
            {
                Vector3 s = transform.localScale;
                Vector3 p = transform.position;
                return new Bounds(new Vector3(p.x + offset.x * s.x, p.y + offset.y * s.y), new Vector3(Math.Abs(size.x * s.x), Math.Abs(size.y * s.y)));
            }
        }
    }

    public class Rigidbody2D : Component
    {
        public float mass = 1;

        public Vector2 position { get { return transform.position; } }

        public void MovePosition(Vector2 position) { transform.position = position; }

        public void MoveRotation(float angle) { transform.rotation = angle; }
    }

    public class SpringJoint2D : Component
    {
        public bool enableCollision;
        public Rigidbody2D connectedBody;
    }

    public struct RaycastHit2D
    {
        public Vector2 point;
        public float distance;
        public Collider2D collider;
        public Transform transform { get { return collider.transform; } }
    }

    public static class Physics2D
    {
        private const float Epsilon = 1e-4f;
        private static HashSet<KeyValuePair<Collider2D, Collider2D>> contacts = new HashSet<KeyValuePair<Collider2D, Collider2D>>();

        // Nearest first; a collider that holds the ray's origin, on its edge too, is skipped; triggers are hit too.
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance, int layerMask = -1)
        {
            var hits = new List<RaycastHit2D>();
            Vector2 d = direction.normalized;
            if (d == Vector2.zero) return hits.ToArray();
            foreach (Collider2D c in PlayerLoop.Running<Collider2D>())
            {
                if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
                Vector2 min = c.bounds.min, max = c.bounds.max;
                if (origin.x >= min.x - Epsilon && origin.x <= max.x + Epsilon && origin.y >= min.y - Epsilon && origin.y <= max.y + Epsilon) continue;
                float enter = 0, exit = float.PositiveInfinity;
                if (!Slab(origin.x, d.x, min.x, max.x, ref enter, ref exit) || !Slab(origin.y, d.y, min.y, max.y, ref enter, ref exit)) continue;
                if (enter > exit + Epsilon || enter > distance + Epsilon) continue;
                hits.Add(new RaycastHit2D { point = origin + d * enter, distance = enter, collider = c });
            }
            return hits.OrderBy(h => h.distance).ToArray();
        }

        private static bool Slab(float o, float d, float min, float max, ref float enter, ref float exit)
        {
            if (Math.Abs(d) < 1e-9f) return o >= min - Epsilon && o <= max + Epsilon;
            float t1 = (min - o) / d, t2 = (max - o) / d;
            enter = Math.Max(enter, Math.Min(t1, t2));
            exit = Math.Min(exit, Math.Max(t1, t2));
            return true;
        }

        public static int RaycastNonAlloc(Vector2 origin, Vector2 direction, RaycastHit2D[] results, float distance, int layerMask = -1)
        {
            RaycastHit2D[] hits = RaycastAll(origin, direction, distance, layerMask);
            int count = Math.Min(hits.Length, results.Length);
            Array.Copy(hits, results, count);
            return count;
        }

        // OnTriggerEnter2D goes once to the scripts of a body whose collider starts to overlap a trigger.
        internal static void SendTriggers()
        {
            var now = new HashSet<KeyValuePair<Collider2D, Collider2D>>();
            List<Collider2D> colliders = PlayerLoop.Running<Collider2D>();
            foreach (Collider2D body in colliders.Where(c => c.GetComponent<Rigidbody2D>() != null))
            {
                foreach (Collider2D trigger in colliders.Where(c => c.isTrigger && c.gameObject != body.gameObject))
                {
                    Bounds a = body.bounds, b = trigger.bounds;
                    if (a.min.x >= b.max.x || b.min.x >= a.max.x || a.min.y >= b.max.y || b.min.y >= a.max.y) continue;
                    var contact = new KeyValuePair<Collider2D, Collider2D>(body, trigger);
                    now.Add(contact);
                    if (contacts.Contains(contact)) continue;
                    foreach (MonoBehaviour m in body.gameObject.components.OfType<MonoBehaviour>().ToList())
                    {
                        PlayerLoop.Send(m, "OnTriggerEnter2D", trigger);
                    }
                }
            }
            contacts = now;
        }
    }
}
