// Stand-in for the Unity engine (not Unity's code): physics components and queries. Plain: values are
// kept, nothing is simulated (forces only add to the velocity), queries find nothing, and collision or
// trigger messages are raised only by the caller.
using System;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }
    public enum ForceMode2D { Force = 0, Impulse = 1 }
    [Flags] public enum RigidbodyConstraints { None = 0, FreezePositionY = 4, FreezeAll = 126 }

    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public float mass { get; set; } = 1f;
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
        public bool freezeRotation { get; set; }
        public RigidbodyConstraints constraints { get; set; }
        public Vector3 centerOfMass { get; set; }
        public float maxAngularVelocity { get; set; } = 7f;
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }

        /// <summary>The velocity change a push gives, as Unity's force modes define it (mass also stands for inertia).</summary>
        internal static Vector3 Change(Vector3 force, ForceMode mode, float mass)
        {
            switch (mode)
            {
                case ForceMode.Force: return force / mass * Time.fixedDeltaTime;
                case ForceMode.Acceleration: return force * Time.fixedDeltaTime;
                case ForceMode.Impulse: return force / mass;
                default: return force;
            }
        }
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) { if (!isKinematic) velocity += Change(force, mode, mass); }
        public void AddRelativeForce(Vector3 force, ForceMode mode = ForceMode.Force) => AddForce(transform.TransformDirection(force), mode);
        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force) { if (!isKinematic) angularVelocity += Change(torque, mode, mass); }
        public void AddTorque(float x, float y, float z, ForceMode mode = ForceMode.Force) => AddTorque(new Vector3(x, y, z), mode);
        public void AddRelativeTorque(Vector3 torque, ForceMode mode = ForceMode.Force) => AddTorque(transform.TransformDirection(torque), mode);
        /// <summary>Asleep while it does not move (nothing else moves it here).</summary>
        public bool IsSleeping() => velocity.sqrMagnitude < 1e-6f && angularVelocity.sqrMagnitude < 1e-6f;
    }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity { get; set; }
        public float mass { get; set; } = 1f;
        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
            => velocity += mode == ForceMode2D.Impulse ? force / mass : force / mass * Time.fixedDeltaTime;
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        /// <summary>The Rigidbody on this object or the nearest parent that has one.</summary>
        public Rigidbody attachedRigidbody
        {
            get
            {
                for (var t = transform; t != null; t = t.parent)
                    if (t.gameObject.GetComponent<Rigidbody>() is Rigidbody rb) return rb;
                return null;
            }
        }
        /// <summary>World-space box around the shape (an empty box at the object for a plain collider).</summary>
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

        // World axis-aligned box around a local box given by its center and size.
        internal Bounds Around(Vector3 center, Vector3 size)
        {
            var b = new Bounds(transform.TransformPoint(center), Vector3.zero);
            for (int i = 0; i < 8; i++)
                b.Encapsulate(transform.TransformPoint(center + Vector3.Scale(size * 0.5f, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1))));
            return b;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        public override Bounds bounds => Around(center, size);
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public override Bounds bounds
        {
            get
            {
                var s = transform.lossyScale;
                float r = radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z));
                return new Bounds(transform.TransformPoint(center), new Vector3(r, r, r) * 2f);
            }
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        /// <summary>The axis the capsule lies along: 0 = X, 1 = Y, 2 = Z.</summary>
        public int direction { get; set; } = 1;
        public override Bounds bounds
        {
            get
            {
                var size = Vector3.one * radius * 2f;
                size[direction] = Mathf.Max(height, radius * 2f);
                return Around(center, size);
            }
        }
    }

    public class WheelCollider : Collider
    {
        public float motorTorque { get; set; }
        public float steerAngle { get; set; }
        public float forceAppPointDistance { get; set; }
    }

    public class Collider2D : Behaviour { }

    /// <summary>Unity's joint base class is not needed here: this joint derives from Component directly.</summary>
    public class ConfigurableJoint : Component
    {
        public Rigidbody connectedBody { get; set; }
    }

    public struct ContactPoint
    {
        /// <summary>Stand-in only (Unity's physics makes contacts): a contact for a test to raise.</summary>
        public ContactPoint(Vector3 point, Collider thisCollider) { this.point = point; this.thisCollider = thisCollider; }
        public Vector3 point { get; }
        public Collider thisCollider { get; }
    }

    /// <summary>What OnCollisionEnter/Stay/Exit receive; the caller makes it and sends the message.</summary>
    public class Collision
    {
        readonly ContactPoint[] contacts;
        /// <summary>Stand-in only (Unity's physics makes collisions): the collision with <paramref name="collider"/>.</summary>
        public Collision(Collider collider, params ContactPoint[] contacts)
        {
            this.collider = collider;
            this.contacts = contacts ?? new ContactPoint[0];
        }
        public Collider collider { get; }
        public GameObject gameObject => collider ? collider.gameObject : null;
        /// <summary>The hit body's transform when it has a Rigidbody, else the collider's.</summary>
        public Transform transform => !collider ? null : collider.attachedRigidbody is Rigidbody rb && rb ? rb.transform : collider.transform;
        public int contactCount => contacts.Length;
        public ContactPoint GetContact(int index) => contacts[index];
        public int GetContacts(ContactPoint[] contacts)
        {
            int n = Math.Min(contacts.Length, this.contacts.Length);
            Array.Copy(this.contacts, contacts, n);
            return n;
        }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public float distance { get; set; }
        /// <summary>Settable here (Unity's physics sets it); no query hits anything in the stand-in.</summary>
        public Collider collider { get; set; }
        public Transform transform => collider ? collider.transform : null;
    }

    /// <summary>Nothing is simulated, so every query finds nothing.</summary>
    public static class Physics
    {
        public const int DefaultRaycastLayers = -5;
        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = default;
            return false;
        }
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = default;
            return false;
        }
        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) => new RaycastHit[0];
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = -1) => new Collider[0];
        public static bool CheckSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers) => false;
    }
}
