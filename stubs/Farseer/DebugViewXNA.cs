// Stands in for Farseer Physics' FarseerPhysics.DebugViews (DebugViewXNA, DebugViewFlags): draws the
// stand-in world's shapes, boxes, joints and contacts as coloured lines. The text panel and the
// performance graph have no font or timings here and draw nothing. Written from the callers; not
// Farseer's code.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using FarseerPhysics.Collision;
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Contacts;
using FarseerPhysics.Dynamics.Joints;

namespace FarseerPhysics.DebugViews
{
    [Flags]
    public enum DebugViewFlags
    {
        Shape = 1 << 0,
        Joint = 1 << 1,
        AABB = 1 << 2,
        Pair = 1 << 3,
        DebugPanel = 1 << 4,
        ContactPoints = 1 << 5,
        ContactNormals = 1 << 6,
        PolygonPoints = 1 << 7,
        PerformanceGraph = 1 << 8,
    }

    public class DebugViewXNA
    {
        private const float MARK_SIZE = 0.1f;

        private World m_world;
        private GraphicsDevice m_device;
        private BasicEffect m_effect;
        private List<VertexPositionColor> m_lines = new List<VertexPositionColor>();

        public DebugViewFlags Flags;

        public DebugViewXNA(World world)
        {
            m_world = world;
        }

        /// <summary>
        /// The content argument is unused here, while Farseer's DebugViewXNA loads the debug
        /// panel's font through it.
        /// </summary>
        public void LoadContent(GraphicsDevice device, ContentManager content)
        {
            m_device = device;
            m_effect = new BasicEffect(device);
            m_effect.VertexColorEnabled = true;
        }

        public void RenderDebugData(ref Matrix projection, ref Matrix view)
        {
            if (m_effect == null || m_world == null)
            {
                return;
            }
            m_lines.Clear();

            foreach (Body b in m_world.Bodies)
            {
                Color c = !b.Enabled ? Color.Gray : (b.IsStatic ? Color.LightGreen : (b.Awake ? Color.Orange : Color.Khaki));
                foreach (Fixture f in b.FixtureList)
                {
                    Vertices v = f.GetWorldVertices();
                    if ((Flags & DebugViewFlags.Shape) != 0)
                    {
                        // Shapes are drawn as outlines only, while Farseer's DebugViewXNA fills
                        // each solid shape with a translucent copy of its colour under the
                        // outline.
                        for (int i = 0; i < v.Count; ++i)
                        {
                            AddLine(v[i], v[(i + 1) % v.Count], f.IsSensor ? Color.CornflowerBlue : c);
                        }
                    }
                    if ((Flags & DebugViewFlags.PolygonPoints) != 0)
                    {
                        for (int i = 0; i < v.Count; ++i)
                        {
                            AddMark(v[i], Color.Red);
                        }
                    }
                    if ((Flags & DebugViewFlags.AABB) != 0)
                    {
                        AABB box = new AABB();
                        f.GetAABB(ref box, 0);
                        Vector2 lo = box.LowerBound;
                        Vector2 hi = box.UpperBound;
                        AddLine(lo, new Vector2(hi.X, lo.Y), Color.Violet);
                        AddLine(new Vector2(hi.X, lo.Y), hi, Color.Violet);
                        AddLine(hi, new Vector2(lo.X, hi.Y), Color.Violet);
                        AddLine(new Vector2(lo.X, hi.Y), lo, Color.Violet);
                    }
                }
            }

            if ((Flags & DebugViewFlags.Joint) != 0)
            {
                foreach (Joint j in m_world.Joints)
                {
                    // A joint is one line between the two body origins here, while Farseer draws
                    // each joint through its world anchors in a way that depends on the joint
                    // type.
                    AddLine(j.BodyA.Position, j.BodyB.Position, Color.Cyan);
                }
            }

            foreach (Contact c in m_world.Contacts)
            {
                if ((Flags & DebugViewFlags.Pair) != 0)
                {
                    AddLine(c.FixtureA.Body.Position, c.FixtureB.Body.Position, Color.Yellow);
                }
                if (!c.IsTouching())
                {
                    continue;
                }
                Vector2 normal;
                FixedArray2<Vector2> points;
                c.GetWorldManifold(out normal, out points);
                if ((Flags & DebugViewFlags.ContactPoints) != 0)
                {
                    AddMark(points[0], c.Enabled ? Color.Red : Color.Gray);
                }
                if ((Flags & DebugViewFlags.ContactNormals) != 0)
                {
                    AddLine(points[0], points[0] + normal * 0.5f, Color.White);
                }
            }

            if (m_lines.Count == 0)
            {
                return;
            }
            m_effect.Projection = projection;
            m_effect.View = view;
            m_effect.World = Matrix.Identity;
            VertexPositionColor[] data = m_lines.ToArray();
            foreach (EffectPass pass in m_effect.CurrentTechnique.Passes)
            {
                pass.Apply();
                m_device.DrawUserPrimitives(PrimitiveType.LineList, data, 0, data.Length / 2);
            }
        }

        private void AddLine(Vector2 a, Vector2 b, Color c)
        {
            m_lines.Add(new VertexPositionColor(new Vector3(a, 0), c));
            m_lines.Add(new VertexPositionColor(new Vector3(b, 0), c));
        }

        private void AddMark(Vector2 p, Color c)
        {
            AddLine(p - new Vector2(MARK_SIZE, 0), p + new Vector2(MARK_SIZE, 0), c);
            AddLine(p - new Vector2(0, MARK_SIZE), p + new Vector2(0, MARK_SIZE), c);
        }
    }
}
