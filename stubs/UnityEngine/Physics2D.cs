// Stand-in for Unity's 2D physics (UnityEngine): box colliders, triggers, raycasts, casts and dynamic bodies.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Vector2 offset;
        internal virtual Rect WorldBox => new Rect(transform.TransformPoint(offset), Vector2.zero);
    }

    /// <summary>An axis-aligned box: rotation is not taken into account.</summary>
    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1, 1);

        internal override Rect WorldBox
        {
            get
            {
                Vector3 s = transform.lossyScale;
                var box = new Rect(0, 0, Math.Abs(size.x * s.x), Math.Abs(size.y * s.y));
                box.center = transform.TransformPoint(offset);
                return box;
            }
        }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider;
        public float distance;
        public Vector2 normal;
        public static implicit operator bool(RaycastHit2D h) => h.collider;
    }

    public enum RigidbodyType2D { Dynamic, Kinematic, Static }

    public class Rigidbody2D : Component
    {
        public RigidbodyType2D bodyType = RigidbodyType2D.Dynamic;
        public bool simulated = true;
        public float gravityScale = 1f;
        public float mass = 1f;
        public Vector2 velocity;
        public float angularVelocity;
        Vector2 force;
        float torque;

        public bool isKinematic
        {
            get => bodyType == RigidbodyType2D.Kinematic;
            set => bodyType = value ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic;
        }

        public void AddForce(Vector2 f) => force += f;
        public void AddTorque(float t) => torque += t;

        /// <summary>Sweeps this body's solid colliders along direction; hits on other solid colliders, nearest first.</summary>
        public int Cast(Vector2 direction, RaycastHit2D[] results, float distance)
        {
            var hits = new List<RaycastHit2D>();
            foreach (var own in GetComponents<Collider2D>().Where(c => c.enabled && !c.isTrigger))
            {
                Rect box = own.WorldBox;
                foreach (var other in Physics2D.Colliders().Where(c => !c.isTrigger && c.gameObject != gameObject && !Physics2D.Ignored(gameObject.layer, c.gameObject.layer)))
                {
                    Rect o = other.WorldBox;
                    if (box.Overlaps(o))
                        continue;
                    var grown = new Rect(o.x - box.width / 2, o.y - box.height / 2, o.width + box.width, o.height + box.height);
                    var hit = Physics2D.Ray(grown, box.center, direction.normalized, distance);
                    if (hit.HasValue)
                        hits.Add(new RaycastHit2D { collider = other, distance = hit.Value.distance, normal = hit.Value.normal });
                }
            }
            hits = hits.OrderBy(h => h.distance).Take(results.Length).ToList();
            hits.CopyTo(results);
            return hits.Count;
        }

        internal void Integrate(float dt)
        {
            // Dynamic bodies here are never stopped by solid colliders and have no drag. In Unity
            // they collide with solid colliders and can be slowed by linear and angular drag.
            if (bodyType == RigidbodyType2D.Dynamic && simulated)
            {
                velocity += (Physics2D.gravity * gravityScale + force / mass) * dt;
                // Torque is divided by mass here, where Unity divides it by the body's rotational
                // inertia.
                angularVelocity += torque / mass * dt;
                transform.position += (Vector3)(velocity * dt);
                transform.Rotate(0, 0, angularVelocity * dt);
            }
            force = Vector2.zero;
            torque = 0;
        }
    }

    public struct LayerMask
    {
        int value;
        static readonly Dictionary<string, int> layers = new Dictionary<string, int> { ["Default"] = 0, ["Ignore Raycast"] = 2, ["UI"] = 5 };

        public static implicit operator int(LayerMask m) => m.value;
        public static implicit operator LayerMask(int v) => new LayerMask { value = v };

        /// <summary>A name not seen before is given the next free user layer.</summary>
        public static int NameToLayer(string name)
        {
            // Unity returns -1 for a name not defined in the project, and GetMask then leaves it
            // out. Here each new name gets a layer, the first being 8 (Math.Max(7, 5) + 1), so
            // GetMask sets a bit for it.
            if (!layers.TryGetValue(name, out int layer))
                layers[name] = layer = Math.Max(7, layers.Values.Max()) + 1;
            return layer;
        }

        public static int GetMask(params string[] names) => names.Aggregate(0, (m, n) => m | 1 << NameToLayer(n));
    }

    public static class Physics2D
    {
        public static Vector2 gravity = new Vector2(0, -9.81f);
        internal static HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();
        internal static readonly HashSet<(int, int)> ignoredLayers = new HashSet<(int, int)>();

        /// <summary>The project's layer collision matrix: bodies on these layers pass through each other.</summary>
        public static void IgnoreLayerCollision(int layer1, int layer2) => ignoredLayers.Add((Math.Min(layer1, layer2), Math.Max(layer1, layer2)));

        internal static bool Ignored(int a, int b) => ignoredLayers.Contains((Math.Min(a, b), Math.Max(a, b)));

        internal static List<Collider2D> Colliders() =>
            Object.FindObjectsOfType<Collider2D>().Where(c => c.enabled).ToList();

        /// <summary>Casts a ray against colliders whose layer is in the mask; the nearest hit, or a miss that reads false.</summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = ~4)
        {
            var best = new RaycastHit2D();
            foreach (var c in Colliders().Where(c => (layerMask & 1 << c.gameObject.layer) != 0))
            {
                var hit = Ray(c.WorldBox, origin, direction.normalized, distance);
                if (hit.HasValue && (!best || hit.Value.distance < best.distance))
                    best = new RaycastHit2D { collider = c, distance = hit.Value.distance, normal = hit.Value.normal };
            }
            return best;
        }

        /// <summary>Slab test of a ray against a box; a ray starting inside hits at distance 0, one along an edge misses.</summary>
        internal static (float distance, Vector2 normal)? Ray(Rect box, Vector2 origin, Vector2 dir, float maxDistance)
        {
            float near = 0, far = maxDistance;
            Vector2 normal = -dir;
            for (int axis = 0; axis < 2; axis++)
            {
                float o = axis == 0 ? origin.x : origin.y, d = axis == 0 ? dir.x : dir.y;
                float min = axis == 0 ? box.x : box.y, max = min + (axis == 0 ? box.width : box.height);
                if (Math.Abs(d) < 1e-7f)
                {
                    if (o <= min || o >= max)
                        return null;
                    continue;
                }
                float t1 = (min - o) / d, t2 = (max - o) / d;
                if (t1 > t2)
                    (t1, t2) = (t2, t1);
                if (t1 > near)
                {
                    near = t1;
                    normal = axis == 0 ? new Vector2(-Math.Sign(d), 0) : new Vector2(0, -Math.Sign(d));
                }
                far = Math.Min(far, t2);
                if (near > far || far <= 0)
                    return null;
            }
            return (near, normal);
        }

        /// <summary>One physics step: dynamic bodies move, then OnTriggerEnter2D goes to both objects of each new overlap,
        /// OnTriggerExit2D to what is left of each overlap that ended (also by a collider disabled or destroyed).</summary>
        internal static void Simulate()
        {
            foreach (var body in Object.FindObjectsOfType<Rigidbody2D>())
                body.Integrate(Time.fixedDeltaTime);
            var colliders = Colliders();
            var now = new HashSet<(Collider2D, Collider2D)>();
            for (int i = 0; i < colliders.Count; i++)
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    Collider2D a = colliders[i], b = colliders[j];
                    // Unity also needs a Rigidbody2D on one of the two objects and skips pairs
                    // whose layers ignore each other. Neither is checked here, so two triggers
                    // without bodies, or on ignored layers, still report.
                    if ((a.isTrigger || b.isTrigger) && a.gameObject != b.gameObject && a.WorldBox.Overlaps(b.WorldBox))
                        now.Add((a, b));
                }
            var entered = now.Where(p => !touching.Contains(p)).ToList();
            var left = touching.Where(p => !now.Contains(p)).ToList();
            touching = now;
            foreach (var (a, b) in left)
            {
                if (a)
                    a.gameObject.SendMessage("OnTriggerExit2D", b);
                if (b)
                    b.gameObject.SendMessage("OnTriggerExit2D", a);
            }
            // No OnTriggerStay2D is sent for pairs that keep overlapping, unlike Unity, which
            // sends it each step.
            foreach (var (a, b) in entered)
            {
                if (a && b)
                    a.gameObject.SendMessage("OnTriggerEnter2D", b);
                if (a && b)
                    b.gameObject.SendMessage("OnTriggerEnter2D", a);
            }
        }
    }
}
