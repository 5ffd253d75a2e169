// Stands in for Farseer Physics' FarseerPhysics.Dynamics (World, Body, Fixture, BodyType, Category,
// CollisionFilter, ContactManager and the callback delegates). A plain stand-in, not a physics engine:
// bodies integrate forces, impulses and damping; overlapping fixtures become contacts reported to
// the OnCollision/OnSeparation handlers and the PreSolve event; an enabled solid contact only pushes
// the overlapping bodies apart. Written from the callers; not Farseer's code.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using FarseerPhysics.Collision;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics.Contacts;
using FarseerPhysics.Dynamics.Joints;

namespace FarseerPhysics.Dynamics
{
    public delegate bool OnCollisionEventHandler(Fixture fixtureA, Fixture fixtureB, Contact contact);
    public delegate void OnSeparationEventHandler(Fixture fixtureA, Fixture fixtureB);
    public delegate float RayCastCallback(Fixture fixture, Vector2 point, Vector2 normal, float fraction);
    public delegate void PreSolveDelegate(Contact contact, ref Manifold oldManifold);

    /// <summary>
    /// Farseer also has a Kinematic body type. Here a body is only static or dynamic, and every
    /// check for movement tests for Dynamic.
    /// </summary>
    public enum BodyType
    {
        Static,
        Dynamic,
    }

    /// <summary>
    /// Collision category bits; a fixture's categories are tested against another's CollidesWith.
    /// </summary>
    [Flags]
    public enum Category
    {
        None = 0,
        Cat1 = 1,
        Cat4 = 1 << 3,
        Cat8 = 1 << 7,
        All = int.MaxValue,
    }

    public class CollisionFilter
    {
        public Category CollisionCategories = Category.Cat1;
        public Category CollidesWith = Category.All;

        public bool IsInCollisionCategory(Category category)
        {
            return (CollisionCategories & category) != Category.None;
        }
    }

    public class ContactManager
    {
        public event PreSolveDelegate PreSolve;

        internal void OnPreSolve(Contact contact, ref Manifold oldManifold)
        {
            if (PreSolve != null)
            {
                PreSolve(contact, ref oldManifold);
            }
        }
    }

    public class Fixture
    {
        private Body m_body;
        private Shape m_shape;
        private CollisionFilter m_filter = new CollisionFilter();
        private Vertices m_worldVertices;
        private Transform m_cachedTransform;

        public object UserData;
        public bool IsSensor;
        /// <summary>
        /// Friction and Restitution are stored but never read here, because contacts only push
        /// bodies apart. Farseer's contact solver mixes both fixtures' values into the collision
        /// response.
        /// </summary>
        public float Friction = 0.2f;
        public float Restitution;
        public OnCollisionEventHandler OnCollision;
        public OnSeparationEventHandler OnSeparation;

        internal Fixture(Body body, Shape shape, object userData)
        {
            m_body = body;
            m_shape = shape.Clone();
            UserData = userData;
        }

        public Body Body
        {
            get { return m_body; }
        }

        public Shape Shape
        {
            get { return m_shape; }
        }

        public CollisionFilter CollisionFilter
        {
            get { return m_filter; }
        }

        /// <summary>
        /// The shape's corners in world space, recomputed only when the body has moved or turned.
        /// </summary>
        internal Vertices GetWorldVertices()
        {
            Transform xf;
            m_body.GetTransform(out xf);
            if (m_worldVertices == null || xf.Position != m_cachedTransform.Position || xf.Angle != m_cachedTransform.Angle)
            {
                m_worldVertices = m_shape.GetWorldVertices(ref xf);
                m_cachedTransform = xf;
            }
            return m_worldVertices;
        }

        /// <summary>
        /// True when the world point lies inside this fixture's shape.
        /// </summary>
        public bool TestPoint(ref Vector2 point)
        {
            return Geometry.PointInPolygon(GetWorldVertices(), point);
        }

        public void GetAABB(ref AABB aabb, int childIndex)
        {
            Vertices v = GetWorldVertices();
            if (v.Count == 0)
            {
                aabb = new AABB(m_body.Position, m_body.Position);
                return;
            }
            Vector2 min = v[0];
            Vector2 max = v[0];
            for (int i = 1; i < v.Count; ++i)
            {
                min = Vector2.Min(min, v[i]);
                max = Vector2.Max(max, v[i]);
            }
            aabb = new AABB(min, max);
        }

        internal bool ShouldCollide(Fixture other)
        {
            return (m_filter.CollisionCategories & other.m_filter.CollidesWith) != Category.None
                && (other.m_filter.CollisionCategories & m_filter.CollidesWith) != Category.None;
        }
    }

    public class Body
    {
        private const float SLEEP_SPEED = 0.01f;
        private const float SLEEP_TIME = 0.5f;

        private World m_world;
        private List<Fixture> m_fixtures = new List<Fixture>();
        private BodyType m_bodyType = BodyType.Static;
        private Vector2 m_position;
        private float m_angle;
        private Vector2 m_linearVelocity;
        private Vector2 m_force;
        private bool m_bAwake;
        private float m_sleepTimer;

        internal ContactEdge m_contactList;

        public object UserData;
        /// <summary>
        /// Enabled is a plain field here. A disabled body's contacts end only at the next Step,
        /// when CanTouch fails, and separation is reported then. Farseer's setter removes the
        /// body's contacts at once.
        /// </summary>
        public bool Enabled = true;
        public bool IgnoreGravity;
        public bool FixedRotation;
        public bool SleepingAllowed = true;
        public float LinearDamping;

        internal Body(World world, Vector2 position, object userData)
        {
            m_world = world;
            m_position = position;
            UserData = userData;
        }

        internal World World
        {
            get { return m_world; }
        }

        public Vector2 Position
        {
            get { return m_position; }
            set { m_position = value; }
        }

        public Vector2 LinearVelocity
        {
            get { return m_linearVelocity; }
            set
            {
                if (m_bodyType == BodyType.Static)
                {
                    return;
                }
                m_linearVelocity = value;
                if (value != Vector2.Zero)
                {
                    Awake = true;
                }
            }
        }

        /// <summary>
        /// A static body never moves; switching to dynamic wakes the body, switching to static
        /// drops its motion.
        /// </summary>
        public BodyType BodyType
        {
            get { return m_bodyType; }
            set
            {
                m_bodyType = value;
                if (value == BodyType.Static)
                {
                    ResetDynamics();
                    m_bAwake = false;
                }
                else
                {
                    Awake = true;
                }
            }
        }

        public bool IsStatic
        {
            get { return m_bodyType == BodyType.Static; }
        }

        public bool Awake
        {
            get { return m_bAwake; }
            set
            {
                m_bAwake = value && m_bodyType != BodyType.Static;
                m_sleepTimer = 0;
                if (!m_bAwake)
                {
                    ResetDynamics();
                }
            }
        }

        public List<Fixture> FixtureList
        {
            get { return m_fixtures; }
        }

        /// <summary>
        /// First edge of the list of contacts this body takes part in; follow Next for the rest.
        /// </summary>
        public ContactEdge ContactList
        {
            get { return m_contactList; }
        }

        /// <summary>
        /// Sum of density times area of the fixtures; a body with no mass counts as mass 1.
        /// </summary>
        internal float Mass
        {
            get
            {
                float mass = 0;
                for (int i = 0; i < m_fixtures.Count; ++i)
                {
                    mass += m_fixtures[i].Shape.Density * m_fixtures[i].Shape.GetArea();
                }
                return mass > 0 ? mass : 1.0f;
            }
        }

        public Fixture CreateFixture(Shape shape)
        {
            return CreateFixture(shape, null);
        }

        public Fixture CreateFixture(Shape shape, object userData)
        {
            Fixture f = new Fixture(this, shape, userData);
            m_fixtures.Add(f);
            return f;
        }

        public void DestroyFixture(Fixture fixture)
        {
            if (m_world != null)
            {
                m_world.DestroyContacts(fixture);
            }
            m_fixtures.Remove(fixture);
        }

        public void GetTransform(out Transform xf)
        {
            xf = new Transform(m_position, m_angle);
        }

        public void SetTransformIgnoreContacts(ref Vector2 position, float angle)
        {
            m_position = position;
            m_angle = angle;
        }

        public void ApplyForce(Vector2 force)
        {
            if (m_bodyType != BodyType.Dynamic)
            {
                return;
            }
            m_force += force;
            Awake = true;
        }

        /// <summary>
        /// Changes the velocity at once by impulse divided by the body's mass. The point is where
        /// the impulse acts; bodies here do not spin, so only its linear part is used.
        /// </summary>
        public void ApplyLinearImpulse(Vector2 impulse, Vector2 point)
        {
            if (m_bodyType != BodyType.Dynamic)
            {
                return;
            }
            m_linearVelocity += impulse / Mass;
            Awake = true;
        }

        public void ResetDynamics()
        {
            m_linearVelocity = Vector2.Zero;
            m_force = Vector2.Zero;
        }

        internal void Integrate(float dt, Vector2 gravity)
        {
            if (m_bodyType != BodyType.Dynamic || !Enabled || !m_bAwake)
            {
                m_force = Vector2.Zero;
                return;
            }
            Vector2 accel = m_force / Mass;
            if (!IgnoreGravity)
            {
                accel += gravity;
            }
            m_linearVelocity += accel * dt;
            m_linearVelocity *= 1.0f / (1.0f + dt * LinearDamping);
            m_position += m_linearVelocity * dt;
            m_force = Vector2.Zero;

            if (SleepingAllowed && m_linearVelocity.LengthSquared() < SLEEP_SPEED * SLEEP_SPEED)
            {
                m_sleepTimer += dt;
                if (m_sleepTimer > SLEEP_TIME)
                {
                    Awake = false;
                }
            }
            else
            {
                m_sleepTimer = 0;
            }
        }

        internal void RemoveVelocityAlong(Vector2 dir)
        {
            float v = Vector2.Dot(m_linearVelocity, dir);
            if (v > 0)
            {
                m_linearVelocity -= dir * v;
            }
        }

        internal void Detach()
        {
            m_world = null;
        }
    }

    public class World
    {
        private List<Body> m_bodies = new List<Body>();
        private List<Body> m_bodiesToRemove = new List<Body>();
        private List<Joint> m_joints = new List<Joint>();
        private Dictionary<(Fixture, Fixture), Contact> m_contacts = new Dictionary<(Fixture, Fixture), Contact>();
        private ContactManager m_contactManager = new ContactManager();

        public Vector2 Gravity;

        public World(Vector2 gravity)
        {
            Gravity = gravity;
        }

        public ContactManager ContactManager
        {
            get { return m_contactManager; }
        }

        internal List<Body> Bodies
        {
            get { return m_bodies; }
        }

        internal List<Joint> Joints
        {
            get { return m_joints; }
        }

        internal ICollection<Contact> Contacts
        {
            get { return m_contacts.Values; }
        }

        internal Body CreateBody(Vector2 position, object userData)
        {
            Body b = new Body(this, position, userData);
            m_bodies.Add(b);
            return b;
        }

        /// <summary>
        /// The body leaves the world at the next ProcessChanges or Step, ending its contacts.
        /// </summary>
        public void RemoveBody(Body body)
        {
            if (body != null && !m_bodiesToRemove.Contains(body))
            {
                m_bodiesToRemove.Add(body);
            }
        }

        public void AddJoint(Joint joint)
        {
            if (!m_joints.Contains(joint))
            {
                m_joints.Add(joint);
            }
        }

        public void RemoveJoint(Joint joint)
        {
            m_joints.Remove(joint);
        }

        public void ProcessChanges()
        {
            for (int i = 0; i < m_bodiesToRemove.Count; ++i)
            {
                Body b = m_bodiesToRemove[i];
                for (int f = 0; f < b.FixtureList.Count; ++f)
                {
                    DestroyContacts(b.FixtureList[f]);
                }
                for (int j = m_joints.Count - 1; j >= 0; --j)
                {
                    if (m_joints[j].BodyA == b || m_joints[j].BodyB == b)
                    {
                        m_joints.RemoveAt(j);
                    }
                }
                m_bodies.Remove(b);
                b.Detach();
            }
            m_bodiesToRemove.Clear();
        }

        /// <summary>
        /// Moves the bodies by dt seconds, applies the joints, then updates the contacts.
        /// </summary>
        public void Step(float dt)
        {
            // Farseer updates contacts before it solves velocities and positions. Here bodies and
            // joints move first and contacts are evaluated afterwards, so collision handlers see
            // the positions reached in this step.
            ProcessChanges();
            Body[] bodies = m_bodies.ToArray();
            for (int i = 0; i < bodies.Length; ++i)
            {
                bodies[i].Integrate(dt, Gravity);
            }
            Joint[] joints = m_joints.ToArray();
            for (int i = 0; i < joints.Length; ++i)
            {
                if (joints[i].BodyA.Enabled && joints[i].BodyB.Enabled)
                {
                    joints[i].Solve(dt);
                }
            }
            UpdateContacts(bodies);
            ProcessChanges();
        }

        private static bool CanTouch(Body a, Body b)
        {
            return a != b && a.Enabled && b.Enabled && a.World != null && b.World != null
                && (a.BodyType == BodyType.Dynamic || b.BodyType == BodyType.Dynamic);
        }

        private void UpdateContacts(Body[] bodies)
        {
            // Contacts whose bodies can no longer touch or whose boxes parted end first.
            List<Contact> existing = new List<Contact>(m_contacts.Values);
            for (int i = 0; i < existing.Count; ++i)
            {
                Contact c = existing[i];
                if (!CanTouch(c.FixtureA.Body, c.FixtureB.Body) || !c.FixtureA.ShouldCollide(c.FixtureB) || !BoxesOverlap(c.FixtureA, c.FixtureB))
                {
                    DestroyContact(c);
                }
            }

            // New pairs whose boxes overlap.
            for (int i = 0; i < bodies.Length; ++i)
            {
                for (int j = i + 1; j < bodies.Length; ++j)
                {
                    if (!CanTouch(bodies[i], bodies[j]))
                    {
                        continue;
                    }
                    List<Fixture> fa = bodies[i].FixtureList;
                    List<Fixture> fb = bodies[j].FixtureList;
                    for (int a = 0; a < fa.Count; ++a)
                    {
                        for (int b = 0; b < fb.Count; ++b)
                        {
                            if (m_contacts.ContainsKey((fa[a], fb[b])) || m_contacts.ContainsKey((fb[b], fa[a])))
                            {
                                continue;
                            }
                            if (fa[a].ShouldCollide(fb[b]) && BoxesOverlap(fa[a], fb[b]))
                            {
                                CreateContact(fa[a], fb[b]);
                            }
                        }
                    }
                }
            }

            existing = new List<Contact>(m_contacts.Values);
            for (int i = 0; i < existing.Count; ++i)
            {
                Contact c = existing[i];
                if (c.FixtureA.Body == null || !m_contacts.ContainsKey((c.FixtureA, c.FixtureB)))
                {
                    continue;
                }
                bool bWasTouching = c.IsTouching();
                Manifold oldManifold = c.Manifold;
                c.Evaluate();
                c.Enabled = true;
                bool bSensor = c.FixtureA.IsSensor || c.FixtureB.IsSensor;

                if (c.IsTouching() && !bWasTouching)
                {
                    if (c.FixtureA.OnCollision != null && !c.FixtureA.OnCollision(c.FixtureA, c.FixtureB, c))
                    {
                        c.Enabled = false;
                    }
                    if (c.FixtureB.OnCollision != null && !c.FixtureB.OnCollision(c.FixtureB, c.FixtureA, c))
                    {
                        c.Enabled = false;
                    }
                }
                else if (!c.IsTouching() && bWasTouching)
                {
                    ReportSeparation(c);
                }

                if (c.IsTouching() && !bSensor)
                {
                    m_contactManager.OnPreSolve(c, ref oldManifold);
                    if (c.Enabled)
                    {
                        Separate(c);
                    }
                }
            }
        }

        /// <summary>
        /// Pushes the dynamic side of an enabled solid contact out of the other, half each when
        /// both are dynamic, and drops the velocity that drives them together.
        /// </summary>
        private static void Separate(Contact c)
        {
            Body a = c.FixtureA.Body;
            Body b = c.FixtureB.Body;
            bool bMoveA = a.BodyType == BodyType.Dynamic;
            bool bMoveB = b.BodyType == BodyType.Dynamic;
            float share = (bMoveA && bMoveB) ? 0.5f : 1.0f;
            Vector2 n = c.WorldNormal;
            if (bMoveA)
            {
                a.Position -= n * c.Depth * share;
                a.RemoveVelocityAlong(n);
            }
            if (bMoveB)
            {
                b.Position += n * c.Depth * share;
                b.RemoveVelocityAlong(-n);
            }
        }

        private static bool BoxesOverlap(Fixture a, Fixture b)
        {
            AABB ba = new AABB();
            AABB bb = new AABB();
            a.GetAABB(ref ba, 0);
            b.GetAABB(ref bb, 0);
            return AABB.TestOverlap(ref ba, ref bb);
        }

        private void CreateContact(Fixture a, Fixture b)
        {
            Contact c = new Contact(a, b);
            m_contacts[(a, b)] = c;
            c.NodeA = new ContactEdge(c, b.Body);
            c.NodeB = new ContactEdge(c, a.Body);
            Link(a.Body, c.NodeA);
            Link(b.Body, c.NodeB);
        }

        private static void Link(Body body, ContactEdge edge)
        {
            edge.Next = body.m_contactList;
            if (body.m_contactList != null)
            {
                body.m_contactList.Prev = edge;
            }
            body.m_contactList = edge;
        }

        private static void Unlink(Body body, ContactEdge edge)
        {
            if (edge.Prev != null)
            {
                edge.Prev.Next = edge.Next;
            }
            if (edge.Next != null)
            {
                edge.Next.Prev = edge.Prev;
            }
            if (body.m_contactList == edge)
            {
                body.m_contactList = edge.Next;
            }
            edge.Prev = null;
            edge.Next = null;
        }

        private static void ReportSeparation(Contact c)
        {
            if (c.FixtureA.OnSeparation != null)
            {
                c.FixtureA.OnSeparation(c.FixtureA, c.FixtureB);
            }
            if (c.FixtureB.OnSeparation != null)
            {
                c.FixtureB.OnSeparation(c.FixtureB, c.FixtureA);
            }
        }

        private void DestroyContact(Contact c)
        {
            if (!m_contacts.Remove((c.FixtureA, c.FixtureB)))
            {
                return;
            }
            Unlink(c.FixtureA.Body, c.NodeA);
            Unlink(c.FixtureB.Body, c.NodeB);
            if (c.IsTouching())
            {
                ReportSeparation(c);
            }
        }

        internal void DestroyContacts(Fixture fixture)
        {
            List<Contact> existing = new List<Contact>(m_contacts.Values);
            for (int i = 0; i < existing.Count; ++i)
            {
                if (existing[i].FixtureA == fixture || existing[i].FixtureB == fixture)
                {
                    DestroyContact(existing[i]);
                }
            }
        }

        private IEnumerable<Fixture> QueryableFixtures()
        {
            Body[] bodies = m_bodies.ToArray();
            for (int i = 0; i < bodies.Length; ++i)
            {
                if (!bodies[i].Enabled || bodies[i].World == null)
                {
                    continue;
                }
                Fixture[] fixtures = bodies[i].FixtureList.ToArray();
                for (int f = 0; f < fixtures.Length; ++f)
                {
                    yield return fixtures[f];
                }
            }
        }

        /// <summary>
        /// Calls callback for each fixture whose box overlaps aabb until it returns false.
        /// </summary>
        public void QueryAABB(Func<Fixture, bool> callback, ref AABB aabb)
        {
            // The boxes here are the shapes' exact bounds. Farseer tests enlarged broad-phase
            // boxes, so it can report fixtures lying slightly outside aabb that this stub skips.
            foreach (Fixture f in QueryableFixtures())
            {
                AABB box = new AABB();
                f.GetAABB(ref box, 0);
                if (AABB.TestOverlap(ref box, ref aabb) && !callback(f))
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Calls callback for each fixture the segment from point1 to point2 enters, with the
        /// entry point, the surface normal there and the fraction of the segment. The callback's
        /// answer steers the cast: below 0 ignores the fixture, 0 ends the cast, otherwise the
        /// segment is clipped to that fraction.
        /// </summary>
        public void RayCast(RayCastCallback callback, Vector2 point1, Vector2 point2)
        {
            float maxFraction = 1.0f;
            foreach (Fixture f in QueryableFixtures())
            {
                float fraction;
                Vector2 normal;
                if (!Geometry.RayCast(f.GetWorldVertices(), point1, point2, maxFraction, out fraction, out normal))
                {
                    continue;
                }
                Vector2 point = point1 + (point2 - point1) * fraction;
                float answer = callback(f, point, normal, fraction);
                // Farseer sets the limit to any positive answer, but here a positive answer can
                // only shorten the segment. For example, an answer of 0.4 clips maxFraction from 1
                // to 0.4, and a later answer of 1 leaves it at 0.4.
                if (answer == 0)
                {
                    return;
                }
                if (answer > 0 && answer < maxFraction)
                {
                    maxFraction = answer;
                }
            }
        }

        /// <summary>
        /// Adds to result every fixture that contains point.
        /// </summary>
        public void TestPointAll(Vector2 point, List<Fixture> result)
        {
            foreach (Fixture f in QueryableFixtures())
            {
                if (f.TestPoint(ref point))
                {
                    result.Add(f);
                }
            }
        }
    }
}
