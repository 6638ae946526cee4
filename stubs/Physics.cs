// Stand-in for Unity's physics (UnityEngine): Physics queries over the active, enabled colliders,
// RaycastHit, BoxCollider (turned with its transform), Rigidbody, ForceMode and LayerMask.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask) =>
            Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask);

        // The nearest hit.
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = default;
            foreach (var hit in Cast(ray, maxDistance, layerMask))
                if (hitInfo.collider == null || hit.distance < hitInfo.distance)
                    hitInfo = hit;
            return hitInfo.collider != null;
        }

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask = DefaultRaycastLayers) =>
            Cast(new Ray(origin, direction), maxDistance, layerMask).ToArray();

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask) =>
            Colliders(layerMask).FindAll(c => c.Overlaps(position, radius)).ToArray();

        private static List<RaycastHit> Cast(Ray ray, float maxDistance, int layerMask)
        {
            var hits = new List<RaycastHit>();
            foreach (var collider in Colliders(layerMask))
                if (collider.Intersect(ray, out float distance, out Vector3 normal) && distance <= maxDistance)
                    hits.Add(new RaycastHit { point = ray.origin + ray.direction * distance, normal = normal, distance = distance, collider = collider });
            return hits;
        }

        private static List<Collider> Colliders(int layerMask) =>
            new List<Collider>(Object.FindObjectsOfType<Collider>()).FindAll(c => c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0);
    }

    public struct RaycastHit
    {
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
        public float distance { get; internal set; }
        public Collider collider { get; internal set; }
        public Transform transform => collider == null ? null : collider.transform;
    }

    public abstract class Collider : Component
    {
        public bool enabled { get; set; } = true;

        // A ray that starts inside the collider does not hit it, as in Unity.
        internal abstract bool Intersect(Ray ray, out float distance, out Vector3 normal);

        internal abstract bool Overlaps(Vector3 position, float radius);
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        // In the box's own space, where a distance along the ray stays the distance in the world.
        internal override bool Intersect(Ray ray, out float distance, out Vector3 normal)
        {
            Vector3 o = transform.InverseTransformPoint(ray.origin) - center;
            Vector3 d = transform.InverseTransformPoint(ray.origin + ray.direction) - center - o;
            Vector3 e = size / 2;
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            Slab(o.x, d.x, e.x, ref near, ref far);
            Slab(o.y, d.y, e.y, ref near, ref far);
            Slab(o.z, d.z, e.z, ref near, ref far);
            distance = near;
            normal = Vector3.zero;
            if (near > far || near < 0 || float.IsInfinity(near))
                return false;
            Vector3 p = o + d * near;
            float x = Math.Abs(p.x / e.x), y = Math.Abs(p.y / e.y), z = Math.Abs(p.z / e.z);
            Vector3 face = x >= y && x >= z ? new Vector3(Math.Sign(p.x), 0, 0) : y >= z ? new Vector3(0, Math.Sign(p.y), 0) : new Vector3(0, 0, Math.Sign(p.z));
            normal = transform.TransformDirection(face);
            return true;
        }

        private static void Slab(float o, float d, float e, ref float near, ref float far)
        {
            if (d == 0)
            {
                if (Math.Abs(o) > e)
                    near = float.PositiveInfinity;
                return;
            }
            float t1 = (-e - o) / d, t2 = (e - o) / d;
            near = Math.Max(near, Math.Min(t1, t2));
            far = Math.Min(far, Math.Max(t1, t2));
        }

        internal override bool Overlaps(Vector3 position, float radius)
        {
            Vector3 p = transform.InverseTransformPoint(position) - center;
            Vector3 e = size / 2;
            Vector3 closest = new Vector3(Math.Clamp(p.x, -e.x, e.x), Math.Clamp(p.y, -e.y, e.y), Math.Clamp(p.z, -e.z, e.z));
            return Vector3.Distance(transform.TransformPoint(closest + center), position) <= radius;
        }
    }

    // A body that moves by its velocity each physics step while it is not kinematic. No gravity, no collisions.
    public class Rigidbody : Component
    {
        private Vector3 velocity;

        public bool isKinematic { get; set; }

        /// <summary>
        /// This stub adds the force straight to the velocity whatever the mode, with no mass or
        /// time step. In Unity that holds only for VelocityChange, while Force, Impulse and
        /// Acceleration are scaled by mass or the physics step.
        /// </summary>
        public void AddForce(Vector3 force, ForceMode mode) => velocity += force;

        private void FixedUpdate()
        {
            if (!isKinematic)
                transform.position += velocity * Time.fixedDeltaTime;
        }
    }

    /// <summary>
    /// Only VelocityChange is defined in this stub. Unity's ForceMode also has Force, Impulse and
    /// Acceleration.
    /// </summary>
    public enum ForceMode
    {
        VelocityChange = 2
    }

    public struct LayerMask
    {
        public int value { get; set; }

        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int intVal) => new LayerMask { value = intVal };
    }
}
