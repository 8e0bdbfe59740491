// Stand-in for Unity's 2D physics: bodies integrated each physics step, circles and axis-aligned
// boxes that stop moving bodies from passing through each other, and OnCollisionEnter2D when two
// colliders begin to touch. Not Box2D: no friction, no bounce, no spin from contacts.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Physics2D
    {
        public static Vector2 gravity = new Vector2(0f, -9.81f);
        internal static HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();

        internal static void Step(float dt)
        {
            var bodies = Engine.Live<Rigidbody2D>();
            foreach (var body in bodies) body.Integrate(dt);
            foreach (var body in bodies) body.contacts.Clear();

            var colliders = Engine.Live<Collider2D>().Where(c => c.enabled && Body(c)?.simulated != false).ToList();
            var now = new HashSet<(Collider2D, Collider2D)>();
            var begun = new List<(Collider2D a, Collider2D b, Vector2 normal, Vector2 relative)>();
            for (int i = 0; i < colliders.Count; i++)
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    Collider2D a = colliders[i], b = colliders[j];
                    Rigidbody2D ra = Body(a), rb = Body(b);
                    if (ra == null && rb == null) continue;
                    // The normal points from b towards a.
                    if (!Overlap(a, b, out Vector2 n, out float depth)) continue;
                    now.Add((a, b));
                    ra?.contacts.Add(new ContactPoint2D { normal = n });
                    rb?.contacts.Add(new ContactPoint2D { normal = -n });
                    Vector2 relative = Velocity(ra) - Velocity(rb);
                    if (!touching.Contains((a, b))) begun.Add((a, b, n, relative));

                    float ia = ra != null ? 1f / ra.mass : 0f, ib = rb != null ? 1f / rb.mass : 0f;
                    a.transform.position = a.transform.position + (Vector3)(n * (depth * ia / (ia + ib)));
                    b.transform.position = b.transform.position - (Vector3)(n * (depth * ib / (ia + ib)));
                    float closing = Vector2.Dot(relative, n);
                    if (closing >= 0f) continue;
                    float impulse = -closing / (ia + ib);
                    if (ra != null) ra.linearVelocity += n * (impulse * ia);
                    if (rb != null) rb.linearVelocity -= n * (impulse * ib);
                }
            touching = now;
            foreach (var (a, b, n, relative) in begun)
            {
                Notify(a, b, n, relative);
                Notify(b, a, -n, -relative);
            }
        }

        private static Rigidbody2D Body(Collider2D c) => c.GetComponent<Rigidbody2D>();
        private static Vector2 Velocity(Rigidbody2D body) => body != null ? body.linearVelocity : Vector2.zero;

        private static void Notify(Collider2D receiver, Collider2D other, Vector2 normal, Vector2 relative)
        {
            var collision = new Collision2D(other.gameObject, relative, normal);
            // Sent to disabled behaviours too, as Unity does.
            foreach (var c in receiver.gameObject.GetComponents<MonoBehaviour>())
                if (c.awoken) Engine.Send(c, "OnCollisionEnter2D", collision);
        }

        private static bool Overlap(Collider2D a, Collider2D b, out Vector2 n, out float depth)
        {
            if (a is BoxCollider2D && b is CircleCollider2D)
            {
                bool hit = Overlap(b, a, out n, out depth);
                n = -n;
                return hit;
            }
            n = Vector2.zero;
            depth = 0f;
            // A box never touches another box here, so two box colliders pass through each other,
            // unlike in Unity.
            if (!(a is CircleCollider2D circle)) return false;
            Vector2 d = (Vector2)a.transform.position - (Vector2)b.transform.position;
            if (b is CircleCollider2D other)
            {
                n = d.magnitude > 0f ? d.normalized : Vector2.right;
                depth = circle.radius + other.radius - d.magnitude;
            }
            else
            {
                // The box size is used as is, with none of the offset, scale or rotation of its
                // object that Unity's collider applies.
                Vector2 half = ((BoxCollider2D)b).size / 2f;
                var outside = d - new Vector2(Mathf.Clamp(d.x, -half.x, half.x), Mathf.Clamp(d.y, -half.y, half.y));
                if (outside.magnitude > 0f)
                {
                    n = outside.normalized;
                    depth = circle.radius - outside.magnitude;
                }
                else
                {
                    // The centre is inside the box: out through the nearest side.
                    float dx = half.x - Mathf.Abs(d.x), dy = half.y - Mathf.Abs(d.y);
                    n = dx < dy ? new Vector2(d.x < 0f ? -1f : 1f, 0f) : new Vector2(0f, d.y < 0f ? -1f : 1f);
                    depth = circle.radius + (dx < dy ? dx : dy);
                }
            }
            return depth > 1e-4f;
        }
    }

    public class Rigidbody2D : Component
    {
        internal readonly List<ContactPoint2D> contacts = new List<ContactPoint2D>();
        private Vector2 _force;
        private float? _moveRotation;
        public Vector2 linearVelocity;
        public float angularVelocity, linearDamping, angularDamping;
        public float mass = 1f;
        public bool simulated = true;

        public float rotation => transform.angle;
        public void AddForce(Vector2 force) => _force += force;
        public void MoveRotation(float angle) => _moveRotation = angle;

        public int GetContacts(ContactPoint2D[] buffer)
        {
            int count = System.Math.Min(contacts.Count, buffer.Length);
            contacts.CopyTo(0, buffer, 0, count);
            return count;
        }

        internal void Integrate(float dt)
        {
            Vector2 force = _force;
            _force = Vector2.zero;
            float? turn = _moveRotation;
            _moveRotation = null;
            if (!simulated) return;
            if (turn.HasValue) transform.angle = turn.Value;
            // Every simulated body gets full gravity, since there is no gravityScale or body type
            // with which Unity lets a body scale or ignore it.
            linearVelocity = (linearVelocity + (Physics2D.gravity + force / mass) * dt) * (1f / (1f + dt * linearDamping));
            angularVelocity *= 1f / (1f + dt * angularDamping);
            transform.angle += angularVelocity * dt;
            transform.position = transform.position + (Vector3)(linearVelocity * dt);
        }
    }

    public class Collider2D : Behaviour { }
    public class CircleCollider2D : Collider2D { public float radius = 0.5f; }
    public class BoxCollider2D : Collider2D { public Vector2 size = new Vector2(1f, 1f); }

    public struct ContactPoint2D { public Vector2 normal; }

    public class Collision2D
    {
        private readonly ContactPoint2D _contact;
        public GameObject gameObject { get; }
        public Vector2 relativeVelocity { get; }

        internal Collision2D(GameObject other, Vector2 relativeVelocity, Vector2 normal)
        {
            gameObject = other;
            this.relativeVelocity = relativeVelocity;
            _contact = new ContactPoint2D { normal = normal };
        }

        /// <summary>
        /// Every index returns the same single contact.
        /// </summary>
        public ContactPoint2D GetContact(int index) => _contact;
    }
}
