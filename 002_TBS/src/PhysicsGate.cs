/*
 * Barrier actor backed by a static Farseer box body and not drawn outside the editor. Outside the
 * editor it registers itself with Physics. CreatePhysics builds a body that matches its size,
 * rotation and position and starts disabled, Enable switches the body on or off, and
 * DestroyPhysics removes it from the physics world.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using FarseerPhysics.Dynamics;
using FarseerPhysics.Collision.Shapes;
using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.PlacementTool;
using World = AngelXNA.Infrastructure.World;

namespace TBS
{
    [APTExport]
    [APTCategory("Script")]
    public class PhysicsGate : Actor, IUsePhysics
    {
        public PhysicsGate()
            : base()
        {
            Size = new Vector2(5f, 5f);
            Color = new Color(128, 128, 0, 0);

            if (!World.Instance.IsEditor)
            {
                Physics.RegisterPhysicsObject(this);
            }
        }

        protected Body m_physBody = null;

        public void CreatePhysics()
        {
            // Rotation is negated and converted from degrees to radians for the box vertices.
            FarseerPhysics.Common.Vertices boxVerts =
                FarseerPhysics.Common.PolygonTools.CreateRectangle(0.5f * Size.X, 0.5f * Size.Y,
                Vector2.Zero, MathHelper.ToRadians(-Rotation));
            
            PolygonShape boxPolygon = new PolygonShape(boxVerts, .5f);

            m_physBody = FarseerPhysics.Factories.BodyFactory.CreateBody(Physics.World, null);
            Fixture fixture = m_physBody.CreateFixture(boxPolygon);
            m_physBody.Position = this.Position;
            m_physBody.IgnoreGravity = true;
            m_physBody.LinearDamping = 5.0f;
            // UserData on both the body and the fixture points back to this gate, so collision
            // code can map contacts to the actor.
            m_physBody.UserData = this;
            fixture.UserData = this;

            fixture.Friction = 0.2f;
            fixture.Restitution = 0.025f;
            m_physBody.FixedRotation = true;

            // Static and disabled, so the body takes part in no collisions until Enable(true) is
            // called.
            m_physBody.BodyType = BodyType.Static;
            m_physBody.Enabled = false;
        }

        public void DestroyPhysics()
        {
            if (m_physBody != null)
            {
                Physics.World.RemoveBody(m_physBody);
            }
            m_physBody = null;
        }

        /// <summary>
        /// Requires CreatePhysics to have run first; without a body m_physBody is null and this
        /// throws.
        /// </summary>
        public void Enable(bool enable)
        {
            m_physBody.Enabled = enable;
        }

        public override void Render(Camera aCamera, GraphicsDevice aDevice)
        {
            if ( World.Instance.IsEditor )
            {
                base.Render(aCamera, aDevice);
            }
        }
    }
}
