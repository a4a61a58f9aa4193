// Stand-in for Unity's physics: rigid bodies integrated each fixed step, box and sphere colliders,
// sphere bodies pushed out of what they overlap, collision and trigger messages, and SphereCast.
// Written here from the game's calls; it is not Unity's code.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Only Force and Acceleration exist in this stub; Unity's ForceMode also has Impulse and
    /// VelocityChange.
    /// </summary>
    public enum ForceMode
    {
        Force,
        Acceleration
    }

    /// <summary>
    /// A body that the physics step moves, unless it is kinematic.
    /// </summary>
    public sealed class Rigidbody : Component
    {
        /// <summary>
        /// Unity's default cap on spin, in radians per second.
        /// </summary>
        private const float MaxAngularVelocity = 7f;

        public Vector3 linearVelocity;
        public Vector3 angularVelocity;
        public float mass = 1f;
        public float linearDamping;
        public float angularDamping = 0.05f;
        public bool useGravity = true;
        public bool isKinematic;

        private Vector3 acceleration;
        private Vector3 angularAcceleration;

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            acceleration += mode == ForceMode.Force ? force / mass : force;
        }

        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
            angularAcceleration += mode == ForceMode.Force ? torque / mass : torque;
        }

        /// <summary>
        /// Pushes the body away from the explosion, weaker with distance and not at all beyond the radius.
        /// </summary>
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius)
        {
            Vector3 away = transform.position - explosionPosition;
            float distance = away.magnitude;
            // With a radius of 0, this stub pushes nothing that is away from the centre. Unity
            // applies the full force at any distance when the radius is 0.
            if (distance > explosionRadius) return;

            Vector3 direction = distance > 1e-5f ? away / distance : Vector3.up;
            AddForce(direction * explosionForce * (1f - distance / explosionRadius));
        }

        internal void Integrate(float dt)
        {
            if (!isKinematic)
            {
                linearVelocity += (acceleration + (useGravity ? Physics.gravity : Vector3.zero)) * dt;
                linearVelocity *= Mathf.Clamp01(1f - linearDamping * dt);
                angularVelocity += angularAcceleration * dt;
                angularVelocity *= Mathf.Clamp01(1f - angularDamping * dt);
                if (angularVelocity.magnitude > MaxAngularVelocity)
                {
                    angularVelocity = angularVelocity.normalized * MaxAngularVelocity;
                }

                transform.position += linearVelocity * dt;
                float spin = angularVelocity.magnitude;
                if (spin > 1e-5f)
                {
                    transform.rotation = Quaternion.AngleAxis(spin * dt * Mathf.Rad2Deg, angularVelocity) * transform.rotation;
                }
            }
            acceleration = Vector3.zero;
            angularAcceleration = Vector3.zero;
        }
    }

    /// <summary>
    /// A shape that its transform places in the world.
    /// </summary>
    public abstract class Collider : Component
    {
        public bool isTrigger;
        public Vector3 center;

        internal Vector3 WorldCenter => transform.TransformPoint(center);

        internal abstract float BoundingRadius { get; }

        /// <summary>
        /// Whether a sphere overlaps this shape: the nearest point on it, the normal pointing out towards the
        /// sphere, and how deep the sphere is in.
        /// </summary>
        internal abstract bool Touches(Vector3 sphereCenter, float radius, out Vector3 point, out Vector3 normal, out float depth);

        internal bool Live => !destroyed && gameObject.activeInHierarchy;

        internal bool Near(Vector3 point, float reach)
        {
            float range = BoundingRadius + reach;
            return (point - WorldCenter).sqrMagnitude <= range * range;
        }
    }

    public sealed class SphereCollider : Collider
    {
        public float radius = 0.5f;

        internal float WorldRadius
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return radius * Mathf.Max(System.Math.Abs(s.x), Mathf.Max(System.Math.Abs(s.y), System.Math.Abs(s.z)));
            }
        }

        internal override float BoundingRadius => WorldRadius;

        internal override bool Touches(Vector3 sphereCenter, float sphereRadius, out Vector3 point, out Vector3 normal, out float depth)
        {
            Vector3 own = WorldCenter;
            float ownRadius = WorldRadius;
            Vector3 offset = sphereCenter - own;
            float distance = offset.magnitude;
            normal = distance > 1e-5f ? offset / distance : Vector3.up;
            point = own + normal * ownRadius;
            depth = ownRadius + sphereRadius - distance;
            return depth > 0f;
        }
    }

    public sealed class BoxCollider : Collider
    {
        public Vector3 size = Vector3.one;

        private Vector3 HalfExtents
        {
            get
            {
                Vector3 s = Vector3.Scale(size, transform.lossyScale) * 0.5f;
                return new Vector3(System.Math.Abs(s.x), System.Math.Abs(s.y), System.Math.Abs(s.z));
            }
        }

        internal override float BoundingRadius => HalfExtents.magnitude;

        internal override bool Touches(Vector3 sphereCenter, float radius, out Vector3 point, out Vector3 normal, out float depth)
        {
            Quaternion rotation = transform.rotation;
            Vector3 half = HalfExtents;
            Vector3 boxCenter = WorldCenter;
            Vector3 local = Quaternion.Inverse(rotation) * (sphereCenter - boxCenter);
            var closest = new Vector3(Mathf.Clamp(local.x, -half.x, half.x), Mathf.Clamp(local.y, -half.y, half.y), Mathf.Clamp(local.z, -half.z, half.z));
            Vector3 outside = local - closest;
            Vector3 localNormal;

            if (outside.sqrMagnitude > 1e-10f)
            {
                float distance = outside.magnitude;
                localNormal = outside / distance;
                depth = radius - distance;
            }
            else
            {
                // The centre is inside: leave through the nearest face.
                float dx = half.x - System.Math.Abs(local.x), dy = half.y - System.Math.Abs(local.y), dz = half.z - System.Math.Abs(local.z);
                if (dy <= dx && dy <= dz)
                {
                    localNormal = new Vector3(0f, local.y < 0f ? -1f : 1f, 0f);
                    closest.y = localNormal.y * half.y;
                    depth = radius + dy;
                }
                else if (dx <= dz)
                {
                    localNormal = new Vector3(local.x < 0f ? -1f : 1f, 0f, 0f);
                    closest.x = localNormal.x * half.x;
                    depth = radius + dx;
                }
                else
                {
                    localNormal = new Vector3(0f, 0f, local.z < 0f ? -1f : 1f);
                    closest.z = localNormal.z * half.z;
                    depth = radius + dz;
                }
            }

            normal = rotation * localNormal;
            point = boxCenter + rotation * closest;
            return depth > 0f;
        }
    }

    public struct ContactPoint
    {
        public Vector3 point;
        public Vector3 normal;
    }

    /// <summary>
    /// What OnCollisionEnter is told: the other object and where they met.
    /// </summary>
    public sealed class Collision
    {
        private readonly ContactPoint contact;

        internal Collision(Collider other, ContactPoint contact, Vector3 relativeVelocity)
        {
            collider = other;
            this.contact = contact;
            this.relativeVelocity = relativeVelocity;
        }

        public Collider collider { get; }
        public GameObject gameObject => collider.gameObject;
        public Vector3 relativeVelocity { get; }
        /// <summary>
        /// This stub always reports one contact, and GetContact ignores its index. Unity can report
        /// several contact points for one collision.
        /// </summary>
        public int contactCount => 1;

        public ContactPoint GetContact(int index) => contact;
    }

    public struct RaycastHit
    {
        public Collider collider;
        public Vector3 point;
        public Vector3 normal;
        public float distance;
    }

    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);

        /// <summary>
        /// Shapes closer than this count as touching, so that a body resting on another stays in one contact.
        /// </summary>
        private const float ContactOffset = 0.05f;

        internal static HashSet<(Collider, Collider)> contacts = new HashSet<(Collider, Collider)>();

        /// <summary>
        /// Sweeps a sphere along a direction and reports the nearest collider on the mask's layers that it meets.
        /// </summary>
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            Vector3 dir = direction.normalized;
            float step = Mathf.Max(0.01f, radius * 0.25f);
            Vector3 middle = origin + dir * (maxDistance * 0.5f);
            bool found = false;

            foreach (Collider collider in Engine.colliders)
            {
                if (!collider.Live || (layerMask & (1 << collider.gameObject.layer)) == 0 || !collider.Near(middle, radius + maxDistance * 0.5f)) continue;

                // The path is sampled every step, so the hit distance is a multiple of step rather
                // than Unity's exact distance. A collider that already overlaps the start is hit
                // at distance 0, whereas Unity's SphereCast does not detect colliders that the
                // sphere starts inside.
                for (float distance = 0f; distance <= maxDistance && (!found || distance < hitInfo.distance); distance += step)
                {
                    if (collider.Touches(origin + dir * distance, radius, out Vector3 point, out Vector3 normal, out _))
                    {
                        hitInfo = new RaycastHit { collider = collider, point = point, normal = normal, distance = distance };
                        found = true;
                        break;
                    }
                }
            }
            return found;
        }

        /// <summary>
        /// One physics step: moves the bodies, then pushes each moving sphere out of what it overlaps and sends
        /// the messages of contacts that begin.
        /// </summary>
        internal static void Step(float dt)
        {
            Rigidbody[] moving = Engine.bodies.Where(b => !b.destroyed && b.gameObject.activeInHierarchy).ToArray();
            foreach (Rigidbody body in moving)
            {
                body.Integrate(dt);
            }

            var touching = new HashSet<(Collider, Collider)>();
            foreach (Rigidbody body in moving.Where(b => !b.isKinematic))
            {
                // Only non-kinematic bodies with a SphereCollider are checked here, so two box
                // colliders never collide with each other, unlike in Unity.
                SphereCollider sphere = body.GetComponent<SphereCollider>();
                if (sphere == null) continue;

                // The sphere's place and size are read again only after a push or a message may have changed them.
                Vector3 center = sphere.WorldCenter;
                float radius = sphere.WorldRadius + ContactOffset;
                foreach (Collider other in Engine.colliders.ToArray())
                {
                    if (!sphere.Live || body.isKinematic) break;
                    if (!other.Live || other.gameObject == sphere.gameObject || !other.Near(center, radius)
                        || !other.Touches(center, radius, out Vector3 point, out Vector3 normal, out float depth)) continue;

                    // Only enter messages are sent. This stub has no OnTriggerStay, OnTriggerExit,
                    // OnCollisionStay or OnCollisionExit, all of which Unity sends.
                    bool begins = !contacts.Contains((sphere, other)) && !touching.Contains((other, sphere));
                    touching.Add((sphere, other));
                    if (sphere.isTrigger || other.isTrigger)
                    {
                        if (begins)
                        {
                            Send(other.gameObject, "OnTriggerEnter", sphere);
                            Send(sphere.gameObject, "OnTriggerEnter", other);
                            center = sphere.WorldCenter;
                            radius = sphere.WorldRadius + ContactOffset;
                        }
                        continue;
                    }

                    Rigidbody otherBody = other.GetComponent<Rigidbody>();
                    Vector3 relative = body.linearVelocity - (otherBody != null ? otherBody.linearVelocity : Vector3.zero);
                    float into = Vector3.Dot(body.linearVelocity, normal);
                    if (depth > ContactOffset)
                    {
                        body.transform.position += normal * (depth - ContactOffset);
                    }
                    // Only the part of the velocity going into the surface is removed. No friction
                    // or bounce is applied, unlike with Unity's physics materials.
                    if (into < 0f)
                    {
                        body.linearVelocity -= normal * into;
                    }

                    if (begins)
                    {
                        Send(sphere.gameObject, "OnCollisionEnter", new Collision(other, new ContactPoint { point = point, normal = normal }, relative));
                        Send(other.gameObject, "OnCollisionEnter", new Collision(sphere, new ContactPoint { point = point, normal = -normal }, -relative));
                    }
                    center = sphere.WorldCenter;
                    radius = sphere.WorldRadius + ContactOffset;
                }
            }
            contacts = touching;
        }

        private static void Send(GameObject target, string message, object argument)
        {
            if (target.destroyed || !target.activeInHierarchy) return;

            foreach (MonoBehaviour behaviour in target.components.OfType<MonoBehaviour>().ToArray())
            {
                Engine.Call(behaviour, message, argument);
            }
        }
    }
}
