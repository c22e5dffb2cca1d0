// Stand-in for the engine's physics (UnityEngine): box colliders, the character controller,
// rigidbodies and the queries the scripts make. Plain: every collider is the axis-aligned box
// around its turned and scaled shape. Not the engine itself.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Only Impulse is defined here, and the Rigidbody below ignores the mode it is given; Unity's
    /// ForceMode also has Force, Acceleration and VelocityChange.
    /// </summary>
    public enum ForceMode { Impulse }

    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public struct LayerMask
    {
        public int value;
        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
    }

    public struct Ray
    {
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
    }

    /// <summary>
    /// Only the collider is reported; Unity's RaycastHit also gives the hit point, normal and
    /// distance.
    /// </summary>
    public struct RaycastHit
    {
        public Collider collider;
    }

    /// <summary>An axis-aligned box in world space.</summary>
    internal struct Box
    {
        public Vector3 min, max;

        public bool Intersects(Box o) =>
            min.x <= o.max.x && max.x >= o.min.x && min.y <= o.max.y && max.y >= o.min.y && min.z <= o.max.z && max.z >= o.min.z;

        public bool Contains(Vector3 p) =>
            p.x > min.x && p.x < max.x && p.y > min.y && p.y < max.y && p.z > min.z && p.z < max.z;

        public float SqrDistance(Vector3 p)
        {
            float dx = MathF.Max(MathF.Max(min.x - p.x, 0f), p.x - max.x);
            float dy = MathF.Max(MathF.Max(min.y - p.y, 0f), p.y - max.y);
            float dz = MathF.Max(MathF.Max(min.z - p.z, 0f), p.z - max.z);
            return dx * dx + dy * dy + dz * dz;
        }

        public static float Axis(Vector3 v, int axis) => axis == 0 ? v.x : axis == 1 ? v.y : v.z;
    }

    public class Collider : Component
    {
        [SerializeField] bool m_Enabled = true;
        public bool isTrigger;

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }

        internal virtual Vector3 LocalCenter => Vector3.zero;
        internal virtual Vector3 LocalSize => Vector3.one;

        internal bool Live => !destroyed && m_Enabled && gameObject.activeInHierarchy;

        internal Box WorldBounds()
        {
            Quaternion r = transform.rotation;
            Vector3 scale = transform.lossyScale;
            Vector3 c = transform.position + r * Vector3.Scale(scale, LocalCenter);
            Vector3 h = Vector3.Scale(scale, LocalSize) * 0.5f;
            Vector3 ax = r * Vector3.right, ay = r * Vector3.up, az = r * Vector3.forward;
            var e = new Vector3(
                MathF.Abs(ax.x * h.x) + MathF.Abs(ay.x * h.y) + MathF.Abs(az.x * h.z),
                MathF.Abs(ax.y * h.x) + MathF.Abs(ay.y * h.y) + MathF.Abs(az.y * h.z),
                MathF.Abs(ax.z * h.x) + MathF.Abs(ay.z * h.y) + MathF.Abs(az.z * h.z));
            return new Box { min = c - e, max = c + e };
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
        internal override Vector3 LocalCenter => center;
        internal override Vector3 LocalSize => size;
    }

    /// <summary>Taken as a box radius * 2 wide and height tall around center.</summary>
    public class CharacterController : Collider
    {
        public Vector3 center;
        public float height = 2f;
        public float radius = 0.5f;
        internal override Vector3 LocalCenter => center;
        internal override Vector3 LocalSize => new Vector3(radius * 2f, height, radius * 2f);

        /// <summary>Moves axis by axis and stops at other objects' solid colliders.</summary>
        public void Move(Vector3 motion)
        {
            // Nothing comes back from this Move and no step offset or slope limit applies, unlike
            // Unity's Move, which returns CollisionFlags.
            var others = new List<Box>();
            foreach (var c in Engine.colliders)
                if (c.Live && !c.isTrigger && !IsOwn(c.transform)) others.Add(c.WorldBounds());
            const float skin = 1e-4f;
            for (int axis = 0; axis < 3; axis++)
            {
                float d = Box.Axis(motion, axis);
                if (d == 0f) continue;
                Box self = WorldBounds();
                foreach (var o in others)
                {
                    bool across = true;
                    for (int a = 0; a < 3; a++)
                        if (a != axis && (Box.Axis(self.min, a) >= Box.Axis(o.max, a) - skin || Box.Axis(self.max, a) <= Box.Axis(o.min, a) + skin))
                            across = false;
                    if (!across) continue;
                    if (d > 0f && Box.Axis(self.max, axis) <= Box.Axis(o.min, axis) + skin)
                        d = MathF.Min(d, MathF.Max(0f, Box.Axis(o.min, axis) - Box.Axis(self.max, axis)));
                    else if (d < 0f && Box.Axis(self.min, axis) >= Box.Axis(o.max, axis) - skin)
                        d = MathF.Max(d, MathF.Min(0f, Box.Axis(o.max, axis) - Box.Axis(self.min, axis)));
                }
                transform.position += axis == 0 ? new Vector3(d, 0, 0) : axis == 1 ? new Vector3(0, d, 0) : new Vector3(0, 0, d);
            }
        }

        bool IsOwn(Transform t)
        {
            for (; t is not null; t = t.parent) if (t == transform) return true;
            return false;
        }
    }

    /// <summary>A non-kinematic body moves by its velocity each frame; nothing stops it.</summary>
    public class Rigidbody : Component
    {
        public bool isKinematic;
        public bool useGravity = true;
        public Vector3 velocity;
        public Vector3 angularVelocity;

        // Only impulses are applied, to a unit mass.
        public void AddForce(Vector3 force, ForceMode mode) => velocity += force;
        /// <summary>
        /// The torque goes straight into angular velocity; Unity scales an impulse torque by the
        /// body's inverse inertia tensor.
        /// </summary>
        public void AddTorque(Vector3 torque, ForceMode mode) => angularVelocity += torque;

        /// <summary>
        /// Angular velocity is never changed by a step, whereas Unity damps spin by the body's
        /// angular drag, 0.05 by default.
        /// </summary>
        internal void Step(float dt)
        {
            if (isKinematic || !gameObject.activeInHierarchy) return;
            if (useGravity) velocity += Physics.gravity * dt;
            transform.position += velocity * dt;
            Vector3 turn = angularVelocity * (dt * Mathf.Rad2Deg);
            transform.rotation = Quaternion.Euler(turn.x, turn.y, turn.z) * transform.rotation;
        }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);
        public static Vector3 gravity = new Vector3(0, -9.81f, 0);

        static IEnumerable<Collider> Live(int layerMask, bool triggers)
        {
            foreach (var c in Engine.colliders)
                if (c.Live && (layerMask & (1 << c.gameObject.layer)) != 0 && (triggers || !c.isTrigger)) yield return c;
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius)
        {
            var found = new List<Collider>();
            foreach (var c in Live(~0, true))
                if (c.WorldBounds().SqrDistance(position) <= radius * radius) found.Add(c);
            return found.ToArray();
        }

        public static bool CheckSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            foreach (var c in Live(layerMask, queryTriggerInteraction != QueryTriggerInteraction.Ignore))
                if (c.WorldBounds().SqrDistance(position) <= radius * radius) return true;
            return false;
        }

        /// <summary>The nearest hit within maxDistance; a collider the ray starts inside is skipped.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = default;
            float best = maxDistance;
            foreach (var c in Live(layerMask, true))
            {
                Box box = c.WorldBounds();
                if (box.Contains(ray.origin)) continue;
                float near = 0f, far = best;
                bool miss = false;
                for (int a = 0; a < 3 && !miss; a++)
                {
                    float o = Box.Axis(ray.origin, a), d = Box.Axis(ray.direction, a);
                    float lo = Box.Axis(box.min, a), hi = Box.Axis(box.max, a);
                    if (MathF.Abs(d) < 1e-8f)
                    {
                        miss = o < lo || o > hi;
                        continue;
                    }
                    float t1 = (lo - o) / d, t2 = (hi - o) / d;
                    near = MathF.Max(near, MathF.Min(t1, t2));
                    far = MathF.Min(far, MathF.Max(t1, t2));
                    miss = near > far;
                }
                if (miss || near > best) continue;
                best = near;
                hitInfo = new RaycastHit { collider = c };
            }
            return hitInfo.collider != null;
        }
    }
}
