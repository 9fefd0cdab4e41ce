// Stand-in for Unity's physics, detection only: colliders' world shapes (sphere, box, capsule, mesh triangles),
// Physics.Raycast/RaycastAll/OverlapSphere/OverlapBox, trigger and collision Enter/Stay/Exit from overlaps each
// fixed step, Rigidbody integrating its velocity and forces. Nothing pushes anything apart. Joints hold their bodies
// together: each fixed step a joint's follower is carried to where the joint holds it (see Joint), with no limits,
// springs or breaking.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }
    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8, FreezeRotationX = 16, FreezeRotationY = 32,
        FreezeRotationZ = 64, FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126
    }
    public enum CollisionDetectionMode { Discrete, Continuous, ContinuousDynamic, ContinuousSpeculative }
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public struct RaycastHit
    {
        public Vector3 point, normal;
        public float distance;
        public Collider collider;
        /// <summary>
        /// Returns the collider's own Transform even when a Rigidbody is attached higher up;
        /// Unity's RaycastHit.transform gives the rigidbody's Transform in that case. This struct
        /// also lacks Unity's triangleIndex, barycentricCoordinate and texture coordinates.
        /// </summary>
        public Transform transform { get { return collider == null ? null : collider.transform; } }
        public Rigidbody rigidbody { get { return collider == null ? null : collider.attachedRigidbody; } }
    }

    public struct ContactPoint
    {
        public Vector3 point, normal;
    }

    // What one side of a touching pair is told about the other.
    public class Collision
    {
        public Collider collider;
        public Vector3 relativeVelocity;
        public ContactPoint[] contacts;
        public GameObject gameObject { get { return collider.gameObject; } }
        public Rigidbody rigidbody { get { return collider.attachedRigidbody; } }
        public Transform transform { get { return rigidbody != null ? rigidbody.transform : collider.transform; } }
    }

    public class Rigidbody : Component
    {
        Vector3 v, w;
        public Vector3 velocity { get { return v; } set { v = value; sleeping = false; } }
        public Vector3 angularVelocity { get { return w; } set { w = value; sleeping = false; } }
        public float mass = 1, drag, angularDrag = 0.05f, maxAngularVelocity = 7;
        /// <summary>
        /// detectCollisions is stored but never read. A body with it turned off still appears in
        /// queries and still raises trigger and collision messages, unlike Unity, where turning it
        /// off stops the body's collisions.
        /// </summary>
        public bool useGravity = true, isKinematic, detectCollisions = true;
        public RigidbodyConstraints constraints;
        public CollisionDetectionMode collisionDetectionMode;
        internal Vector3 accel, angAccel;
        internal bool sleeping, moveTo, placed;
        internal Vector3 target, before;
        // held still for the joints this step: kinematic, or placed by MovePosition
        internal bool Still { get { return isKinematic || placed; } }

        public Vector3 position { get { return transform.position; } set { transform.position = value; } }
        public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }
        public void MovePosition(Vector3 p) { moveTo = true; target = p; }
        /// <summary>
        /// Only this method puts a body to sleep here; nothing else sets sleeping. Unity also puts
        /// a resting body to sleep on its own once it falls below the sleep threshold.
        /// </summary>
        public void Sleep() { v = w = Vector3.zero; sleeping = true; }

        public void AddForce(Vector3 f) { AddForce(f, ForceMode.Force); }
        public void AddForce(float x, float y, float z) { AddForce(new Vector3(x, y, z), ForceMode.Force); }
        public void AddForce(Vector3 f, ForceMode mode)
        {
            if (isKinematic) return;
            sleeping = false;
            switch (mode)
            {
                case ForceMode.Force: accel += f / mass; break;
                case ForceMode.Acceleration: accel += f; break;
                case ForceMode.Impulse: velocity += f / mass; break;
                default: velocity += f; break;
            }
        }
        // Torque about the centre; the body is taken as a unit sphere of its mass for its inertia.
        public void AddTorque(Vector3 t) { AddTorque(t, ForceMode.Force); }
        public void AddTorque(Vector3 t, ForceMode mode)
        {
            if (isKinematic) return;
            sleeping = false;
            switch (mode)
            {
                case ForceMode.Force: angAccel += t / mass; break;
                case ForceMode.Acceleration: angAccel += t; break;
                case ForceMode.Impulse: angularVelocity += t / mass; break;
                default: angularVelocity += t; break;
            }
        }
        // Linear falloff to zero at radius; upwardsModifier lowers the apparent centre, as Unity's.
        public void AddExplosionForce(float force, Vector3 center, float radius) { AddExplosionForce(force, center, radius, 0, ForceMode.Force); }
        public void AddExplosionForce(float force, Vector3 center, float radius, float upwardsModifier, ForceMode mode = ForceMode.Force)
        {
            Vector3 d = position - (center - Vector3.up * upwardsModifier);
            float dist = d.magnitude;
            if (radius > 0 && dist > radius) return;
            float f = radius > 0 ? force * (1 - dist / radius) : force;
            AddForce((dist > 1e-5f ? d / dist : Vector3.up) * f, mode);
        }

        internal void Step(float dt)
        {
            before = transform.position;
            placed = moveTo;
            if (isKinematic || sleeping)
            {
                if (moveTo) transform.position = target;
            }
            else
            {
                Vector3 a = accel + (useGravity ? Physics.gravity : Vector3.zero);
                velocity = (velocity + a * dt) * (1f / (1f + drag * dt));
                angularVelocity = (angularVelocity + angAccel * dt) * (1f / (1f + angularDrag * dt));
                velocity = Freeze(velocity, 0);
                angularVelocity = Vector3.ClampMagnitude(Freeze(angularVelocity, 3), maxAngularVelocity);
                if (moveTo) transform.position = target; else transform.position += velocity * dt;
                if (angularVelocity.sqrMagnitude > 1e-12f)
                    transform.rotation = Quaternion.AngleAxis(angularVelocity.magnitude * dt * Mathf.Rad2Deg, angularVelocity) * transform.rotation;
            }
            accel = angAccel = Vector3.zero;
            moveTo = false;
        }
        Vector3 Freeze(Vector3 v, int shift)
        {
            int c = (int)constraints >> shift;
            if ((c & 2) != 0) v.x = 0;
            if ((c & 4) != 0) v.y = 0;
            if ((c & 8) != 0) v.z = 0;
            return v;
        }
    }

    public class Collider : Component
    {
        bool on = true;
        public bool isTrigger;
        public bool enabled { get { return on; } set { on = value; } }
        public Rigidbody attachedRigidbody
        {
            get { for (Transform t = transform; t != null; t = t.parent) { Rigidbody r = t.GetComponent<Rigidbody>(); if (r != null) return r; } return null; }
        }
        public Bounds bounds { get { return Shape().Aabb(); } }
        internal bool Live { get { return on && !destroyed && go.Alive; } }
        internal virtual Solid Shape() { return new Solid.Ball(transform.position, 0); }
        // Nearest hit of a ray (direction unit length) within max, entering from outside.
        internal virtual bool Ray(Vector3 o, Vector3 d, float max, out float t, out Vector3 n) { return Shape().Ray(o, d, max, out t, out n); }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        internal override Solid Shape()
        {
            Vector3 s = transform.lossyScale;
            return new Solid.Ball(transform.TransformPoint(center), radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z))));
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center, size = Vector3.one;
        internal override Solid Shape() { return new Solid.Box(transform.localToWorldMatrix * Matrix4x4.Translate(center), size * 0.5f); }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f, height = 2;
        public int direction = 1;
        internal override Solid Shape()
        {
            Vector3 s = transform.lossyScale, axis = Vector3.zero;
            axis[direction] = 1;
            float r = 0;
            for (int i = 0; i < 3; i++) if (i != direction) r = Math.Max(r, Math.Abs(s[i]));
            r *= radius;
            float half = Math.Max(0, height / 2 - radius);
            return new Solid.Capsule(transform.TransformPoint(center + axis * half), transform.TransformPoint(center - axis * half), r);
        }
    }

    // A mesh collider is its triangles (a surface, not a solid), hit from their front side as Unity's.
    public class MeshCollider : Collider
    {
        public bool convex;
        Mesh mesh;
        // what was read from the mesh, kept until it changes (not copied by Instantiate)
        [NonSerialized] Mesh cachedFor;
        [NonSerialized] int version;
        [NonSerialized] Vector3[] verts;
        [NonSerialized] int[] tris;
        [NonSerialized] Bounds[] triBox;
        [NonSerialized] Bounds localBox;
        [NonSerialized] bool[] flat;
        public Mesh sharedMesh { get { return mesh; } set { mesh = value; } }

        internal override void OnAdded() { MeshFilter f = GetComponent<MeshFilter>(); if (f != null) mesh = f.sharedMesh; }

        bool Load()
        {
            if (mesh == null) return false;
            if (cachedFor == mesh && version == mesh.version && verts != null) return tris.Length > 0;
            Vector3[] v = mesh.vertices;
            int[] t = mesh.triangles;
            cachedFor = mesh; version = mesh.version; verts = v; tris = t;
            triBox = new Bounds[t.Length / 3];
            flat = new bool[triBox.Length];
            localBox = new Bounds(v.Length > 0 ? v[0] : Vector3.zero, Vector3.zero);
            foreach (Vector3 p in v) localBox.Encapsulate(p);
            for (int i = 0; i < triBox.Length; i++)
            {
                Bounds b = new Bounds(v[t[i * 3]], Vector3.zero);
                b.Encapsulate(v[t[i * 3 + 1]]);
                b.Encapsulate(v[t[i * 3 + 2]]);
                triBox[i] = b;
                flat[i] = Vector3.Cross(v[t[i * 3 + 1]] - v[t[i * 3]], v[t[i * 3 + 2]] - v[t[i * 3]]).sqrMagnitude < 1e-14f;
            }
            return tris.Length > 0;
        }

        /// <summary>
        /// Overlaps and contacts against a convex mesh collider use the mesh's local bounding box
        /// carried into world space, not the convex hull Unity builds. Points inside the box but
        /// outside the mesh therefore still count as touching.
        /// </summary>
        internal override Solid Shape()
        {
            if (!Load()) return new Solid.Ball(transform.position, 0);
            return new Solid.Box(transform.localToWorldMatrix * Matrix4x4.Translate(localBox.center), localBox.extents);
        }

        // The triangles (in world space) whose boxes meet the given world box.
        internal List<Solid> Near(Bounds world)
        {
            List<Solid> r = new List<Solid>();
            if (!Load()) return r;
            Matrix4x4 toLocal = transform.worldToLocalMatrix, toWorld = transform.localToWorldMatrix;
            Bounds lb = Solid.Transform(world, toLocal);
            for (int i = 0; i < triBox.Length; i++)
                if (triBox[i].Intersects(lb) && !flat[i])
                    r.Add(new Solid.Triangle(toWorld.MultiplyPoint3x4(verts[tris[i * 3]]), toWorld.MultiplyPoint3x4(verts[tris[i * 3 + 1]]),
                        toWorld.MultiplyPoint3x4(verts[tris[i * 3 + 2]])));
            return r;
        }

        internal override bool Ray(Vector3 o, Vector3 d, float max, out float t, out Vector3 n)
        {
            t = float.MaxValue; n = Vector3.zero;
            if (!Load()) return false;
            Matrix4x4 toLocal = transform.worldToLocalMatrix, toWorld = transform.localToWorldMatrix;
            Vector3 lo = toLocal.MultiplyPoint3x4(o), ld = toLocal.MultiplyVector(d);
            bool hit = false;
            for (int i = 0; i < tris.Length; i += 3)
            {
                Vector3 a = verts[tris[i]], b = verts[tris[i + 1]], c = verts[tris[i + 2]];
                Vector3 e1 = b - a, e2 = c - a, p = Vector3.Cross(ld, e2);
                float det = Vector3.Dot(e1, p);
                if (det < 1e-12f) continue; // parallel or seen from the back
                Vector3 s = lo - a;
                float u = Vector3.Dot(s, p) / det;
                if (u < 0 || u > 1) continue;
                Vector3 q = Vector3.Cross(s, e1);
                float v = Vector3.Dot(ld, q) / det, tt = Vector3.Dot(e2, q) / det;
                if (v < 0 || u + v > 1 || tt < 0 || tt > max || tt >= t) continue;
                t = tt; hit = true;
                n = toWorld.MultiplyVector(Vector3.Cross(e1, e2));
            }
            n = n.normalized;
            // keep the normal facing the ray under a mirroring scale
            if (Vector3.Dot(n, d) > 0) n = -n;
            return hit;
        }
    }

    [Serializable]
    public struct SoftJointLimit { public float limit, bounciness; }
    [Serializable]
    public struct SoftJointLimitSpring { public float spring, damper; }
    // A joint holds its body to its connected body, or to the world point connectedAnchor where it has none: the two
    // anchors meet (with autoConfigureConnectedAnchor, connectedAnchor is taken from where they stand at the first
    // step) and the body keeps the rotation it then had relative to the connected body. One side follows the other:
    // a still body (kinematic, or placed by MovePosition) stays put; else the side fewer joints away from a still body
    // or the world leads, and between equals the connected body. A destroyed joint holds nothing.
    public class Joint : Component
    {
        public Rigidbody connectedBody;
        public Vector3 anchor, connectedAnchor, axis = Vector3.right;
        public bool enablePreprocessing = true, autoConfigureConnectedAnchor = true;
        [NonSerialized] bool set;
        [NonSerialized] Quaternion relative; // the body's rotation in the connected body's

        internal Rigidbody body { get { return GetComponent<Rigidbody>(); } }

        internal void Begin()
        {
            if (set) return;
            set = true;
            Transform a = transform, b = connectedBody == null ? null : connectedBody.transform;
            Vector3 at = a.TransformPoint(anchor);
            if (autoConfigureConnectedAnchor) connectedAnchor = b == null ? at : b.InverseTransformPoint(at);
            relative = Quaternion.Inverse(b == null ? Quaternion.identity : b.rotation) * a.rotation;
        }

        // The rotation the follower (the body, or else the connected body) takes, and the world point its anchor meets
        internal void Target(bool bodyFollows, out Quaternion rotation, out Vector3 point)
        {
            Transform a = transform, b = connectedBody == null ? null : connectedBody.transform;
            if (bodyFollows)
            {
                rotation = (b == null ? Quaternion.identity : b.rotation) * relative;
                point = b == null ? connectedAnchor : b.TransformPoint(connectedAnchor);
            }
            else
            {
                rotation = a.rotation * Quaternion.Inverse(relative);
                point = a.TransformPoint(anchor);
            }
        }
    }
    /// <summary>
    /// The twist and swing limits and springs are stored but never read. This joint holds its body
    /// at its starting rotation relative to the connected body, whereas Unity's CharacterJoint lets
    /// it twist and swing within those limits.
    /// </summary>
    public class CharacterJoint : Joint
    {
        public Vector3 swingAxis = Vector3.up;
        public SoftJointLimitSpring twistLimitSpring, swingLimitSpring;
        public SoftJointLimit lowTwistLimit, highTwistLimit, swing1Limit, swing2Limit;
    }
    /// <summary>
    /// Unlike Unity's hinge, which lets the body turn about axis, this joint holds the relative
    /// rotation fixed like every Joint here; axis is never read.
    /// </summary>
    public class HingeJoint : Joint
    {
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2), AllLayers = ~0, IgnoreRaycastLayer = 1 << 2;
        public static Vector3 gravity = new Vector3(0, -9.81f, 0);
        public static bool queriesHitTriggers = true;
        static Dictionary<long, Contact> touching = new Dictionary<long, Contact>();

        class Contact { public Collider a, b; public bool trigger; }

        internal static void Reset() { touching.Clear(); gravity = new Vector3(0, -9.81f, 0); queriesHitTriggers = true; }

        static List<Collider> Colliders()
        {
            List<Collider> r = new List<Collider>();
            foreach (GameObject g in Engine.SceneObjects())
                if (g.activeInHierarchy)
                    foreach (Component c in g.components) if (c is Collider && ((Collider)c).Live) r.Add((Collider)c);
            return r;
        }
        static bool Hits(Collider c, int mask, QueryTriggerInteraction q)
        {
            if ((mask & (1 << c.gameObject.layer)) == 0) return false;
            return !c.isTrigger || (q == QueryTriggerInteraction.Collide || q == QueryTriggerInteraction.UseGlobal && queriesHitTriggers);
        }

        // ---- queries ----
        public static bool Raycast(Vector3 origin, Vector3 direction) { RaycastHit h; return Raycast(origin, direction, out h, Mathf.Infinity, DefaultRaycastLayers); }
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance) { RaycastHit h; return Raycast(origin, direction, out h, maxDistance, DefaultRaycastLayers); }
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask) { RaycastHit h; return Raycast(origin, direction, out h, maxDistance, layerMask); }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit) { return Raycast(origin, direction, out hit, Mathf.Infinity, DefaultRaycastLayers); }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance) { return Raycast(origin, direction, out hit, maxDistance, DefaultRaycastLayers); }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance, int layerMask, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            hit = new RaycastHit();
            RaycastHit[] all = Cast(origin, direction, maxDistance, layerMask, q, true);
            if (all.Length == 0) return false;
            hit = all[0];
            return true;
        }
        /// <summary>
        /// Hits come back sorted nearest first, one per collider. Unity's RaycastAll guarantees no
        /// order, so code that depends on this order works here but not necessarily in Unity.
        /// </summary>
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            return Cast(origin, direction, maxDistance, layerMask, q, false);
        }

        static RaycastHit[] Cast(Vector3 o, Vector3 d, float max, int mask, QueryTriggerInteraction q, bool nearestOnly)
        {
            List<RaycastHit> r = new List<RaycastHit>();
            d = d.normalized;
            if (d.sqrMagnitude < 0.5f) return r.ToArray();
            foreach (Collider c in Colliders())
            {
                if (!Hits(c, mask, q)) continue;
                float t; Vector3 n;
                if (!c.Ray(o, d, max, out t, out n)) continue;
                RaycastHit h = new RaycastHit { collider = c, distance = t, point = o + d * t, normal = n };
                r.Add(h);
            }
            r.Sort((x, y) => x.distance.CompareTo(y.distance));
            if (nearestOnly && r.Count > 1) r.RemoveRange(1, r.Count - 1);
            return r.ToArray();
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            return Overlap(new Solid.Ball(position, radius), layerMask, q);
        }
        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents) { return OverlapBox(center, halfExtents, Quaternion.identity, AllLayers); }
        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask = AllLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            return Overlap(new Solid.Box(Matrix4x4.TRS(center, orientation, Vector3.one), halfExtents), layerMask, q);
        }
        static Collider[] Overlap(Solid s, int mask, QueryTriggerInteraction q)
        {
            List<Collider> r = new List<Collider>();
            Bounds b = s.Aabb();
            foreach (Collider c in Colliders())
            {
                if (!Hits(c, mask, q) || !c.bounds.Intersects(b)) continue;
                Vector3 p, n;
                if (Touch(s, c, out p, out n)) r.Add(c);
            }
            return r.ToArray();
        }

        // Whether a solid meets a collider; p is a point where they meet, n points from the collider toward s.
        static bool Touch(Solid s, Collider c, out Vector3 p, out Vector3 n)
        {
            MeshCollider m = c as MeshCollider;
            if (m == null || m.convex) return Solid.Touch(s, c.Shape(), out p, out n);
            foreach (Solid tri in m.Near(s.Aabb()))
                if (Solid.Touch(s, tri, out p, out n)) return true;
            p = n = Vector3.zero;
            return false;
        }

        // ---- the fixed step: move bodies, then report what touches ----
        internal static void Step(float dt)
        {
            List<Joint> joints = new List<Joint>();
            foreach (GameObject g in Engine.SceneObjects())
                if (g.activeInHierarchy)
                    foreach (Component c in g.components.ToArray())
                    {
                        if (c is Rigidbody && !c.destroyed) ((Rigidbody)c).Step(dt);
                        if (c is Joint && !c.destroyed && ((Joint)c).body != null) joints.Add((Joint)c);
                    }
            Hold(joints.FindAll(j => (object)j.connectedBody == null || j.connectedBody != null && j.connectedBody.gameObject.activeInHierarchy), dt);

            List<Collider> all = Colliders();
            int n = all.Count;
            Bounds[] box = new Bounds[n];
            Rigidbody[] body = new Rigidbody[n];
            int[] order = new int[n];
            for (int i = 0; i < n; i++) { box[i] = all[i].bounds; body[i] = all[i].attachedRigidbody; order[i] = i; }
            Array.Sort(order, (x, y) => box[x].min.x.CompareTo(box[y].min.x));
            Dictionary<long, Contact> now = new Dictionary<long, Contact>();
            for (int oi = 0; oi < n; oi++)
            {
                int i = order[oi];
                for (int oj = oi + 1; oj < n; oj++)
                {
                    int j = order[oj];
                    if (box[j].min.x > box[i].max.x) break;
                    if (!box[i].Intersects(box[j])) continue;
                    Collider a = all[i], b = all[j];
                    Rigidbody ra = body[i], rb = body[j];
                    if (ra == null && rb == null || ra == rb) continue;
                    bool trigger = a.isTrigger || b.isTrigger;
                    if (!trigger && (ra == null || ra.isKinematic) && (rb == null || rb.isKinematic)) continue;
                    if (a.id > b.id) { Collider t = a; a = b; b = t; }
                    Vector3 p, nrm;
                    if (!Pair(a, b, out p, out nrm)) continue;
                    long key = ((long)a.id << 32) | (uint)b.id;
                    Contact ct;
                    bool stay = touching.TryGetValue(key, out ct) && ct.trigger == trigger;
                    now[key] = new Contact { a = a, b = b, trigger = trigger };
                    Report(a, b, trigger, stay ? "Stay" : "Enter", p, nrm);
                }
            }
            foreach (KeyValuePair<long, Contact> kv in touching)
                if (!now.ContainsKey(kv.Key) && kv.Value.a.Live && kv.Value.b.Live)
                    Report(kv.Value.a, kv.Value.b, kv.Value.trigger, "Exit", Vector3.zero, Vector3.zero);
            touching = now;
        }

        // Carries each joint's follower to where its joints hold it, leaders first: levels count the joints from a still
        // body (0) or the world (1), else from a body that no joint of its own holds (0)
        static void Hold(List<Joint> joints, float dt)
        {
            Dictionary<Rigidbody, List<Joint>> links = new Dictionary<Rigidbody, List<Joint>>();
            Dictionary<Rigidbody, int> level = new Dictionary<Rigidbody, int>();
            Queue<Rigidbody> next = new Queue<Rigidbody>();
            foreach (Joint j in joints)
            {
                j.Begin();
                foreach (Rigidbody r in new[] { j.body, j.connectedBody })
                {
                    if (r == null) continue;
                    if (!links.ContainsKey(r)) links[r] = new List<Joint>();
                    links[r].Add(j);
                }
            }
            Func<Rigidbody, int, bool> seed = (r, l) => { if (level.ContainsKey(r)) return false; level[r] = l; next.Enqueue(r); return true; };
            Action spread = () =>
            {
                while (next.Count > 0)
                {
                    Rigidbody r = next.Dequeue();
                    foreach (Joint j in links[r])
                        seed(j.body == r ? j.connectedBody ?? r : j.body, level[r] + 1);
                }
            };
            foreach (Rigidbody r in links.Keys) if (r.Still) seed(r, 0);
            foreach (Joint j in joints) if (j.connectedBody == null) seed(j.body, 1);
            spread();
            foreach (Rigidbody r in links.Keys) if (!links[r].Exists(j => j.body == r)) seed(r, 0);
            spread();
            foreach (Rigidbody r in links.Keys) if (seed(r, 0)) spread();

            Dictionary<Rigidbody, List<KeyValuePair<Joint, bool>>> led = new Dictionary<Rigidbody, List<KeyValuePair<Joint, bool>>>();
            foreach (Joint j in joints)
            {
                Rigidbody a = j.body, b = j.connectedBody;
                if (a.Still && (b == null || b.Still)) continue;
                bool bodyFollows = !a.Still && (b == null || b.Still || level[a] >= level[b]);
                Rigidbody f = bodyFollows ? a : b;
                if (!led.ContainsKey(f)) led[f] = new List<KeyValuePair<Joint, bool>>();
                led[f].Add(new KeyValuePair<Joint, bool>(j, bodyFollows));
            }
            List<Rigidbody> followers = new List<Rigidbody>(led.Keys);
            followers.Sort((x, y) => level[x].CompareTo(level[y]));
            foreach (Rigidbody f in followers)
            {
                Quaternion mean = Quaternion.identity;
                Vector3[] points = new Vector3[led[f].Count];
                for (int i = 0; i < points.Length; i++)
                {
                    Quaternion r;
                    led[f][i].Key.Target(led[f][i].Value, out r, out points[i]);
                    mean = i == 0 ? r : Quaternion.Slerp(mean, r, 1f / (i + 1));
                }
                f.transform.rotation = mean;
                Vector3 at = Vector3.zero;
                for (int i = 0; i < points.Length; i++)
                {
                    Joint j = led[f][i].Key;
                    at += points[i] - (f.transform.TransformPoint(led[f][i].Value ? j.anchor : j.connectedAnchor) - f.transform.position);
                }
                f.transform.position = at / points.Length;
                f.velocity = (f.transform.position - f.before) / dt;
            }
        }

        static bool Pair(Collider a, Collider b, out Vector3 p, out Vector3 n)
        {
            bool ma = a is MeshCollider && !((MeshCollider)a).convex, mb = b is MeshCollider && !((MeshCollider)b).convex;
            p = n = Vector3.zero;
            if (ma && mb) return false;
            if (ma) { bool r = Touch(b.Shape(), a, out p, out n); n = -n; return r; }
            return Touch(a.Shape(), b, out p, out n);
        }

        // n points from b toward a.
        static void Report(Collider a, Collider b, bool trigger, string phase, Vector3 p, Vector3 n)
        {
            if (trigger)
            {
                Send(a, "OnTrigger" + phase, b);
                Send(b, "OnTrigger" + phase, a);
                return;
            }
            Send(a, "OnCollision" + phase, Make(a, b, p, n));
            Send(b, "OnCollision" + phase, Make(b, a, p, -n));
        }
        static Collision Make(Collider self, Collider other, Vector3 p, Vector3 n)
        {
            Rigidbody rs = self.attachedRigidbody, ro = other.attachedRigidbody;
            Vector3 vs = rs == null ? Vector3.zero : rs.velocity, vo = ro == null ? Vector3.zero : ro.velocity;
            ContactPoint cp = new ContactPoint { point = p, normal = n };
            // Each Collision carries exactly one contact point and has no impulse or GetContact,
            // whereas Unity's Collision can report several contacts and an impulse.
            return new Collision { collider = other, relativeVelocity = vo - vs, contacts = new[] { cp } };
        }
        // To the collider's object and, if another, to its rigidbody's object; disabled scripts get it too.
        static void Send(Collider c, string message, object arg)
        {
            Deliver(c.gameObject, message, arg);
            Rigidbody r = c.attachedRigidbody;
            if (r != null && r.gameObject != c.gameObject) Deliver(r.gameObject, message, arg);
        }
        static void Deliver(GameObject g, string message, object arg)
        {
            if (g == null || !g.activeInHierarchy) return;
            foreach (Component m in g.components.ToArray())
                if (m is MonoBehaviour && !m.destroyed && ((MonoBehaviour)m).awakened) Engine.Send(m, message, arg);
        }
    }

    // Convex world shapes: closest point (a point inside is its own closest), a box around, ray entry.
    internal abstract class Solid
    {
        public abstract Vector3 Center { get; }
        public abstract Vector3 Closest(Vector3 p);
        public abstract Bounds Aabb();
        public abstract bool Ray(Vector3 o, Vector3 d, float max, out float t, out Vector3 n);

        internal static Bounds Transform(Bounds b, Matrix4x4 m)
        {
            Vector3 c = m.MultiplyPoint3x4(b.center), e = b.extents;
            Vector3 r = new Vector3(
                Math.Abs(m.m00) * e.x + Math.Abs(m.m01) * e.y + Math.Abs(m.m02) * e.z,
                Math.Abs(m.m10) * e.x + Math.Abs(m.m11) * e.y + Math.Abs(m.m12) * e.z,
                Math.Abs(m.m20) * e.x + Math.Abs(m.m21) * e.y + Math.Abs(m.m22) * e.z);
            return new Bounds(c, r * 2);
        }

        // Alternating projections between two convex sets: they meet when the projections meet.
        internal static bool Touch(Solid a, Solid b, out Vector3 p, out Vector3 n)
        {
            Vector3 pa = a.Center, pb = b.Closest(pa);
            for (int i = 0; i < 24; i++)
            {
                Vector3 na = a.Closest(pb), nb = b.Closest(na);
                bool still = (na - pa).sqrMagnitude < 1e-10f && (nb - pb).sqrMagnitude < 1e-10f;
                pa = na; pb = nb;
                if (still || (pa - pb).sqrMagnitude < 1e-8f) break;
            }
            p = pb;
            Vector3 c = a.Center, out1 = c - b.Closest(c);
            n = out1.sqrMagnitude > 1e-8f ? out1.normalized : b.Normal(c, pb);
            if (n.sqrMagnitude < 0.5f) n = Vector3.up;
            return (pa - pb).magnitude <= 0.01f;
        }
        internal virtual Vector3 Normal(Vector3 toward, Vector3 at)
        {
            Vector3 d = toward - Center;
            return d.sqrMagnitude > 1e-10f ? d.normalized : Vector3.up;
        }

        internal sealed class Ball : Solid
        {
            readonly Vector3 c; readonly float r;
            public Ball(Vector3 c, float r) { this.c = c; this.r = r; }
            public override Vector3 Center { get { return c; } }
            public override Vector3 Closest(Vector3 p) { Vector3 d = p - c; float m = d.magnitude; return m <= r ? p : c + d * (r / m); }
            public override Bounds Aabb() { return new Bounds(c, Vector3.one * (2 * r)); }
            public override bool Ray(Vector3 o, Vector3 d, float max, out float t, out Vector3 n) { return Sphere(c, r, o, d, max, out t, out n); }
        }

        internal static bool Sphere(Vector3 c, float r, Vector3 o, Vector3 d, float max, out float t, out Vector3 n)
        {
            Vector3 m = o - c;
            float b = Vector3.Dot(m, d), cc = Vector3.Dot(m, m) - r * r;
            t = 0; n = Vector3.zero;
            if (cc <= 0) return false; // starts inside: not hit, as Unity's
            float disc = b * b - cc;
            if (b > 0 || disc < 0) return false;
            t = -b - (float)Math.Sqrt(disc);
            if (t > max) return false;
            n = (o + d * t - c).normalized;
            return true;
        }

        // A box given by its local-to-world matrix and half size (scaled or rotated by the matrix).
        internal sealed class Box : Solid
        {
            readonly Matrix4x4 m, inv; readonly Vector3 h;
            public Box(Matrix4x4 m, Vector3 half) { this.m = m; inv = m.inverse; h = new Vector3(Math.Abs(half.x), Math.Abs(half.y), Math.Abs(half.z)); }
            public override Vector3 Center { get { return m.MultiplyPoint3x4(Vector3.zero); } }
            public override Vector3 Closest(Vector3 p)
            {
                Vector3 l = inv.MultiplyPoint3x4(p);
                return m.MultiplyPoint3x4(new Vector3(Mathf.Clamp(l.x, -h.x, h.x), Mathf.Clamp(l.y, -h.y, h.y), Mathf.Clamp(l.z, -h.z, h.z)));
            }
            public override Bounds Aabb() { return Transform(new Bounds(Vector3.zero, h * 2), m); }
            public override bool Ray(Vector3 o, Vector3 d, float max, out float t, out Vector3 n)
            {
                Vector3 lo = inv.MultiplyPoint3x4(o), ld = inv.MultiplyVector(d);
                float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
                int axis = -1; float sign = 0;
                t = 0; n = Vector3.zero;
                for (int i = 0; i < 3; i++)
                {
                    if (Math.Abs(ld[i]) < 1e-12f) { if (lo[i] < -h[i] || lo[i] > h[i]) return false; continue; }
                    float t1 = (-h[i] - lo[i]) / ld[i], t2 = (h[i] - lo[i]) / ld[i];
                    float s = -1;
                    if (t1 > t2) { float x = t1; t1 = t2; t2 = x; s = 1; }
                    if (t1 > tmin) { tmin = t1; axis = i; sign = s; }
                    if (t2 < tmax) tmax = t2;
                    if (tmin > tmax) return false;
                }
                if (axis < 0 || tmin < 0 || tmin > max) return false;
                t = tmin;
                Vector3 ln = Vector3.zero;
                ln[axis] = sign;
                n = inv.transpose.MultiplyVector(ln).normalized;
                return true;
            }
            internal override Vector3 Normal(Vector3 toward, Vector3 at)
            {
                Vector3 l = inv.MultiplyPoint3x4(toward);
                int a = 0;
                for (int i = 1; i < 3; i++) if (Math.Abs(l[i]) / Math.Max(h[i], 1e-6f) > Math.Abs(l[a]) / Math.Max(h[a], 1e-6f)) a = i;
                Vector3 ln = Vector3.zero;
                ln[a] = l[a] >= 0 ? 1 : -1;
                return inv.transpose.MultiplyVector(ln).normalized;
            }
        }

        internal sealed class Capsule : Solid
        {
            readonly Vector3 a, b; readonly float r;
            public Capsule(Vector3 a, Vector3 b, float r) { this.a = a; this.b = b; this.r = r; }
            public override Vector3 Center { get { return (a + b) * 0.5f; } }
            Vector3 OnAxis(Vector3 p)
            {
                Vector3 ab = b - a;
                float l = ab.sqrMagnitude;
                return l < 1e-12f ? a : a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / l);
            }
            public override Vector3 Closest(Vector3 p) { Vector3 q = OnAxis(p), d = p - q; float m = d.magnitude; return m <= r ? p : q + d * (r / m); }
            public override Bounds Aabb() { Bounds x = new Bounds(a, Vector3.one * 2 * r); x.Encapsulate(new Bounds(b, Vector3.one * 2 * r)); return x; }
            public override bool Ray(Vector3 o, Vector3 d, float max, out float t, out Vector3 n)
            {
                // march to the surface: the distance to the capsule is a safe step
                t = 0; n = Vector3.zero;
                if ((OnAxis(o) - o).magnitude <= r) return false;
                for (int i = 0; i < 64 && t <= max; i++)
                {
                    Vector3 p = o + d * t;
                    float dist = (p - OnAxis(p)).magnitude - r;
                    if (dist < 1e-4f) { n = (p - OnAxis(p)).normalized; return true; }
                    t += dist;
                }
                return false;
            }
            internal override Vector3 Normal(Vector3 toward, Vector3 at) { Vector3 d = toward - OnAxis(toward); return d.sqrMagnitude > 1e-10f ? d.normalized : Vector3.up; }
        }

        internal sealed class Triangle : Solid
        {
            readonly Vector3 a, b, c;
            public Triangle(Vector3 a, Vector3 b, Vector3 c) { this.a = a; this.b = b; this.c = c; }
            public override Vector3 Center { get { return (a + b + c) / 3f; } }
            public override Bounds Aabb() { Bounds x = new Bounds(a, Vector3.zero); x.Encapsulate(b); x.Encapsulate(c); return x; }
            public override bool Ray(Vector3 o, Vector3 d, float max, out float t, out Vector3 n) { t = 0; n = Vector3.zero; return false; }
            internal override Vector3 Normal(Vector3 toward, Vector3 at) { return Vector3.Cross(b - a, c - a).normalized; }
            // Ericson, Real-Time Collision Detection 5.1.5
            public override Vector3 Closest(Vector3 p)
            {
                Vector3 ab = b - a, ac = c - a, ap = p - a;
                float d1 = Vector3.Dot(ab, ap), d2 = Vector3.Dot(ac, ap);
                if (d1 <= 0 && d2 <= 0) return a;
                Vector3 bp = p - b;
                float d3 = Vector3.Dot(ab, bp), d4 = Vector3.Dot(ac, bp);
                if (d3 >= 0 && d4 <= d3) return b;
                float vc = d1 * d4 - d3 * d2;
                if (vc <= 0 && d1 >= 0 && d3 <= 0) return a + ab * (d1 / (d1 - d3));
                Vector3 cp = p - c;
                float d5 = Vector3.Dot(ab, cp), d6 = Vector3.Dot(ac, cp);
                if (d6 >= 0 && d5 <= d6) return c;
                float vb = d5 * d2 - d1 * d6;
                if (vb <= 0 && d2 >= 0 && d6 <= 0) return a + ac * (d2 / (d2 - d6));
                float va = d3 * d6 - d5 * d4;
                if (va <= 0 && d4 - d3 >= 0 && d5 - d6 >= 0) return b + (c - b) * ((d4 - d3) / ((d4 - d3) + (d5 - d6)));
                float den = 1f / (va + vb + vc);
                return a + ab * (vb * den) + ac * (vc * den);
            }
        }
    }
}
