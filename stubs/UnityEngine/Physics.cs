// Stands in for Unity's physics (Physics queries, Collider, Rigidbody, CharacterController, RaycastHit and the 2D
// Collider2D, Rigidbody2D, Collision2D, ContactPoint2D). No simulation runs: a Collider is a sphere at its transform
// (radius 0.5 times the largest scale, as a default sphere collider), and the queries test the live, enabled colliders
// on active objects whose layer is in the mask.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    [Flags] public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }
    public enum RigidbodyType2D { Dynamic = 0, Kinematic = 1, Static = 2 }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        internal Vector3 center => transform.position;
        internal float radius
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return 0.5f * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
            }
        }
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Transform transform => collider != null ? collider.transform : null;
        public float distance { get; set; }
    }

    public static class Physics
    {
        const int DefaultRaycastLayers = -5;
        internal const int AllLayers = -1;

        static IEnumerable<Collider> Candidates(int layerMask)
            => Object.FindObjectsOfType<Collider>().Where(c => c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0);

        public static Collider[] OverlapSphere(Vector3 position, float radius) => OverlapSphere(position, radius, AllLayers);
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask)
            => Candidates(layerMask).Where(c => Vector3.Distance(c.center, position) <= radius + c.radius).ToArray();
        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask)
        {
            Collider[] found = OverlapSphere(position, radius, layerMask);
            int n = Math.Min(found.Length, results.Length);
            Array.Copy(found, results, n);
            return n;
        }
        public static Collider[] OverlapCapsule(Vector3 point0, Vector3 point1, float radius, int layerMask)
            => Candidates(layerMask).Where(c => Vector3.Distance(c.center, ClosestOnSegment(point0, point1, c.center)) <= radius + c.radius).ToArray();
        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask)
            => Candidates(layerMask).Where(c =>
            {
                Vector3 local = Quaternion.Inverse(orientation) * (c.center - center);
                Vector3 clamped = new Vector3(Mathf.Clamp(local.x, -halfExtents.x, halfExtents.x),
                    Mathf.Clamp(local.y, -halfExtents.y, halfExtents.y), Mathf.Clamp(local.z, -halfExtents.z, halfExtents.z));
                return Vector3.Distance(local, clamped) <= c.radius;
            }).ToArray();

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask)
            => Cast(origin, 0f, direction, maxDistance, layerMask).Any();
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance)
            => Raycast(origin, direction, out hitInfo, maxDistance, DefaultRaycastLayers);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = Cast(origin, 0f, direction, maxDistance, layerMask).OrderBy(h => h.distance).FirstOrDefault();
            return hitInfo.collider != null;
        }
        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance, int layerMask)
            => Cast(origin, radius, direction, maxDistance, layerMask).ToArray();

        // Colliders met by a sphere of the radius swept from origin along direction, with the distance of first contact;
        // a ray (radius 0) skips a collider it starts inside, as Unity's does, where a sphere reports it at distance 0.
        static IEnumerable<RaycastHit> Cast(Vector3 origin, float radius, Vector3 direction, float maxDistance, int layerMask)
        {
            Vector3 dir = direction.normalized;
            foreach (Collider c in Candidates(layerMask))
            {
                float r = radius + c.radius;
                Vector3 oc = origin - c.center;
                float b = Vector3.Dot(oc, dir), q = oc.sqrMagnitude - r * r, disc = b * b - q;
                if (disc < 0f) continue;
                float t = -b - (float)Math.Sqrt(disc);
                if (t < 0f) t = 0f;
                if (t > maxDistance || (q > 0f && b > 0f) || (radius == 0f && q <= 0f)) continue;
                yield return new RaycastHit { collider = c, distance = t };
            }
        }
        static Vector3 ClosestOnSegment(Vector3 a, Vector3 b, Vector3 p)
        {
            Vector3 ab = b - a;
            float len = ab.sqrMagnitude;
            return len == 0f ? a : a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / len);
        }

        // No simulation runs, so no collision between the two is left to skip; the queries test every collider.
        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore) { }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
    }

    // Moves its transform by the motion given; it is grounded when a collider lies under it after the move.
    public sealed class CharacterController : Collider
    {
        public bool isGrounded { get; private set; }
        public CollisionFlags Move(Vector3 motion)
        {
            transform.position += motion;
            isGrounded = Physics.SphereCastAll(transform.position, radius, Vector3.down, 1.01f, Physics.AllLayers)
                .Any(h => h.collider != this && !h.collider.isTrigger);
            return isGrounded ? CollisionFlags.Below : CollisionFlags.None;
        }
    }

    public class Collider2D : Component
    {
        public bool enabled { get; set; } = true;
    }

    public sealed class Rigidbody2D : Component
    {
        public RigidbodyType2D bodyType { get; set; }
        public Vector2 velocity { get; set; }
        public float angularVelocity { get; set; }
        public Vector2 position => transform.position;
    }

    public struct ContactPoint2D
    {
        public Vector2 normal { get; internal set; }
    }

    public class Collision2D
    {
        internal ContactPoint2D[] contacts = new ContactPoint2D[0];
        public Collider2D collider { get; internal set; }
        public Rigidbody2D rigidbody { get; internal set; }
        public ContactPoint2D GetContact(int index) => contacts[index];
    }
}
