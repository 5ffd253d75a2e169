// Stands in for Farseer Physics' FarseerPhysics.Dynamics.Contacts (Contact, ContactEdge): a pair of
// fixtures whose boxes overlap, whether their shapes touch, and the touching normal and points.
// Written from the callers; not Farseer's code.
using Microsoft.Xna.Framework;
using FarseerPhysics.Collision;
using FarseerPhysics.Common;

namespace FarseerPhysics.Dynamics.Contacts
{
    public class Contact
    {
        private Fixture m_fixtureA;
        private Fixture m_fixtureB;
        private bool m_bTouching;
        private Manifold m_manifold;
        private Vector2 m_worldNormal;
        private float m_depth;
        private FixedArray2<Vector2> m_worldPoints;

        internal ContactEdge NodeA;
        internal ContactEdge NodeB;

        /// <summary>
        /// Cleared by a handler to keep the fixtures from pushing each other this step.
        /// </summary>
        public bool Enabled = true;

        internal Contact(Fixture a, Fixture b)
        {
            m_fixtureA = a;
            m_fixtureB = b;
        }

        public Fixture FixtureA
        {
            get { return m_fixtureA; }
        }

        public Fixture FixtureB
        {
            get { return m_fixtureB; }
        }

        public Manifold Manifold
        {
            get { return m_manifold; }
        }

        internal Vector2 WorldNormal
        {
            get { return m_worldNormal; }
        }

        internal float Depth
        {
            get { return m_depth; }
        }

        public bool IsTouching()
        {
            return m_bTouching;
        }

        /// <summary>
        /// Normal from fixture A toward fixture B; points[0] is B's deepest corner inside A,
        /// points[1] is A's deepest corner inside B.
        /// </summary>
        public void GetWorldManifold(out Vector2 normal, out FixedArray2<Vector2> points)
        {
            normal = m_worldNormal;
            points = m_worldPoints;
        }

        internal void Evaluate()
        {
            Vertices a = m_fixtureA.GetWorldVertices();
            Vertices b = m_fixtureB.GetWorldVertices();
            Vector2 normal;
            float depth;
            m_bTouching = Geometry.PolygonOverlap(a, b, out normal, out depth);
            if (!m_bTouching)
            {
                m_manifold.PointCount = 0;
                m_depth = 0;
                return;
            }
            m_worldNormal = normal;
            m_depth = depth;
            m_worldPoints[0] = Geometry.Support(b, -normal);
            m_worldPoints[1] = Geometry.Support(a, normal);

            Transform xf;
            m_fixtureA.Body.GetTransform(out xf);
            m_manifold.LocalNormal = MathUtils.RotateT(ref xf, normal);
            m_manifold.LocalPoint = MathUtils.MultiplyT(ref xf, m_worldPoints[0]);
            m_manifold.PointCount = 2;
        }
    }

    /// <summary>
    /// One entry of a body's contact list: the contact and the body on its other side.
    /// </summary>
    public class ContactEdge
    {
        public Contact Contact;
        public Body Other;
        public ContactEdge Prev;
        public ContactEdge Next;

        internal ContactEdge(Contact contact, Body other)
        {
            Contact = contact;
            Other = other;
        }
    }
}
