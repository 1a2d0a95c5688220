// Stand-in for Unity's 2D physics (Rigidbody2D, colliders, Collision2D, LayerMask, Physics2D): keeps values,
// simulates nothing; Physics2D.Raycast is computed against collider bounds.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode2D { Force = 0, Impulse = 1 }
    public enum RigidbodyType2D { Dynamic = 0, Kinematic = 1, Static = 2 }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public float angularVelocity;
        public float gravityScale = 1f;
        public float mass = 1f;
        public bool simulated = true;
        public RigidbodyType2D bodyType = RigidbodyType2D.Dynamic;

        public bool isKinematic
        {
            get => bodyType == RigidbodyType2D.Kinematic;
            set => bodyType = value ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic;
        }

        public Vector2 position
        {
            get => transform.position;
            set => transform.position = new Vector3(value.x, value.y, transform.position.z);
        }

        /// <summary>
        /// The transform moves at once here, whereas Unity's MovePosition takes effect during the
        /// next physics update.
        /// </summary>
        public void MovePosition(Vector2 p) => position = p;
        public void MoveRotation(float angle) => transform.rotation = Quaternion.Euler(0f, 0f, angle);
        public void MoveRotation(Quaternion rotation) => MoveRotation(rotation.eulerAngles.z);

        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
        {
            // Force mode adds force times fixedDeltaTime over mass to velocity at the call itself,
            // whereas Unity applies the force during the next physics step.
            velocity += mode == ForceMode2D.Impulse ? force / mass : force * Time.fixedDeltaTime / mass;
        }

        /// <summary>
        /// The position is ignored, so no torque results, unlike Unity, where a force applied off
        /// the centre of mass also turns the body.
        /// </summary>
        public void AddForceAtPosition(Vector2 force, Vector2 position, ForceMode2D mode = ForceMode2D.Force) => AddForce(force, mode);
    }

    public class Collider : Component { }

    public class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Vector2 offset;

        public virtual Bounds bounds => Aabb(new[] { offset });

        internal Rigidbody2D Body => GetComponentInParent<Rigidbody2D>();

        protected Bounds Aabb(IList<Vector2> localPoints)
        {
            Vector3 first = transform.TransformPoint(localPoints[0]);
            var b = new Bounds(first, Vector3.zero);
            for (int i = 1; i < localPoints.Count; i++) b.Encapsulate(transform.TransformPoint(localPoints[i]));
            b.center = new Vector3(b.center.x, b.center.y, transform.position.z);
            return b;
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;

        public override Bounds bounds
        {
            get
            {
                Vector2 h = size * 0.5f;
                return Aabb(new[] { offset + new Vector2(-h.x, -h.y), offset + new Vector2(h.x, -h.y), offset + new Vector2(h.x, h.y), offset + new Vector2(-h.x, h.y) });
            }
        }
    }

    public class EdgeCollider2D : Collider2D
    {
        public Vector2[] points = { new Vector2(-0.5f, 0f), new Vector2(0.5f, 0f) };

        public int GetPoints(List<Vector2> list)
        {
            list.Clear();
            list.AddRange(points);
            return points.Length;
        }

        public bool SetPoints(List<Vector2> list)
        {
            if (list.Count < 2) return false;
            points = list.ToArray();
            return true;
        }

        public override Bounds bounds
        {
            get
            {
                var p = new Vector2[points.Length];
                for (int i = 0; i < p.Length; i++) p[i] = points[i] + offset;
                return Aabb(p);
            }
        }
    }

    public struct ContactPoint2D
    {
        public Vector2 point { get; set; }
        public Vector2 normal { get; set; }
        public Collider2D collider { get; set; }
    }

    public class Collision2D
    {
        public Collider2D collider;
        public Vector2 relativeVelocity;
        public bool enabled = true;
        public ContactPoint2D[] contacts = new ContactPoint2D[0];

        public Collision2D() { }
        public Collision2D(Collider2D collider, params ContactPoint2D[] contacts)
        {
            this.collider = collider;
            this.contacts = contacts ?? new ContactPoint2D[0];
        }

        public GameObject gameObject => collider != null ? collider.gameObject : null;
        public Transform transform => collider != null ? collider.transform : null;
        public Rigidbody2D rigidbody => collider != null ? collider.Body : null;
        public ContactPoint2D GetContact(int index) => contacts[index];
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; set; }
        public Vector2 point { get; set; }
        public Vector2 normal { get; set; }
        public float distance { get; set; }
        public Transform transform => collider != null ? collider.transform : null;
        public Rigidbody2D rigidbody => collider != null ? collider.Body : null;
        public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
    }

    public struct LayerMask
    {
        /// <summary>
        /// Layer names come from this fixed table instead of the project's settings as in Unity,
        /// and the slots not set here stay null.
        /// </summary>
        static readonly string[] names = new string[32];

        static LayerMask()
        {
            names[0] = "Default";
            names[1] = "TransparentFX";
            names[2] = "Ignore Raycast";
            names[4] = "Water";
            names[5] = "UI";
            names[9] = "Player";
            names[27] = "DestructibleProp";
        }

        public int value { get; set; }

        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int v) => new LayerMask { value = v };

        public static int NameToLayer(string layerName) => Array.IndexOf(names, layerName);

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string n in layerNames)
            {
                int layer = NameToLayer(n);
                if (layer >= 0) mask |= 1 << layer;
            }
            return mask;
        }
    }

    public static class Physics2D
    {
        static readonly bool[] ignored = new bool[32 * 32];

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            ignored[layer1 * 32 + layer2] = ignore;
            ignored[layer2 * 32 + layer1] = ignore;
        }

        public static bool GetIgnoreLayerCollision(int layer1, int layer2) => ignored[layer1 * 32 + layer2];

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = ~(1 << 2))
        {
            var best = new RaycastHit2D();
            // A zero direction still finds the colliders that contain the origin, at distance 0.
            Vector2 d = direction.normalized;
            float bestT = float.PositiveInfinity;
            foreach (Collider2D c in Object.FindObjectsOfType<Collider2D>())
            {
                if (!c.enabled || !c.gameObject.activeInHierarchy || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                Bounds b = c.bounds;
                if (!Slab(origin.x, d.x, b.min.x, b.max.x, out float tx0, out float tx1)) continue;
                if (!Slab(origin.y, d.y, b.min.y, b.max.y, out float ty0, out float ty1)) continue;
                float enter = Math.Max(tx0, ty0), exit = Math.Min(tx1, ty1);
                if (enter > exit || exit < 0f) continue;
                float t = Math.Max(enter, 0f);
                if (t > distance || t >= bestT) continue;
                bestT = t;
                Vector2 normal = enter <= 0f ? -d : tx0 >= ty0 ? new Vector2(-Math.Sign(d.x), 0f) : new Vector2(0f, -Math.Sign(d.y));
                best = new RaycastHit2D { collider = c, point = origin + d * t, normal = normal, distance = t };
            }
            return best;
        }

        static bool Slab(float o, float d, float min, float max, out float t0, out float t1)
        {
            if (d == 0f)
            {
                t0 = float.NegativeInfinity;
                t1 = float.PositiveInfinity;
                return o >= min && o <= max;
            }
            float a = (min - o) / d, b = (max - o) / d;
            t0 = Math.Min(a, b);
            t1 = Math.Max(a, b);
            return true;
        }
    }
}
