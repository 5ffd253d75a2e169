/*
 * Makes a rectangular static sensor that other physics bodies can overlap without being pushed.
 * CreatePhysics sizes and rotates the rectangle to match the actor and tags it with the
 * "AITargetBlock" collision category. The block draws only in the editor, and its Update does
 * nothing.
 */
using AngelXNA;
using AngelXNA.Actors;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AngelXNA.Infrastructure;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework.Input.Touch;
using FarseerPhysics.Dynamics.Contacts;
using Microsoft.Xna.Framework.Audio;
using FarseerPhysics.Factories;
using AngelXNA.Level;
using AngelXNA.PlacementTool;
using World = AngelXNA.Infrastructure.World;

namespace TBS
{
    [APTCategoryAttribute("Script")]
    [APTExportAttribute]
    [APTSizeConstrainProportionAttribute(false)]
    
    public class AITargetBlock : BuildingDecorative
    {
        public AITargetBlock()
        {
            
        }

        public override void CreatePhysics()
        {
            // CreateRectangle takes half-width and half-height, so Size is halved. Rotation is
            // stored in degrees and converted to radians here.
            FarseerPhysics.Common.Vertices rectangleVertices = FarseerPhysics.Common.PolygonTools.CreateRectangle(this.Size.X * 0.5f, this.Size.Y * 0.5f, Vector2.Zero, MathHelper.ToRadians(this.Rotation));
            FarseerPhysics.Collision.Shapes.PolygonShape polyShape = new FarseerPhysics.Collision.Shapes.PolygonShape(rectangleVertices, 0.5f);

            m_physBody = FarseerPhysics.Factories.BodyFactory.CreateBody(AngelXNA.Physics.World, null);
            Fixture fixture = m_physBody.CreateFixture(polyShape);
            m_physBody.Position = Position;
            m_physBody.IgnoreGravity = true;
            m_physBody.LinearDamping = 5;
            m_physBody.UserData = this;

            // As a sensor the fixture still reports contacts, but it produces no collision
            // response.
            fixture.IsSensor = true;
            fixture.UserData = this;
            fixture.CollisionFilter.CollisionCategories = Map.Instance.CollisionCategory("AITargetBlock");
            m_physBody.FixedRotation = true;
            m_physBody.BodyType = BodyType.Static;
        }

        /// <summary>
        /// Left empty, so the block skips the base update work entirely.
        /// </summary>
        public override void Update(GameTime aTime)
        {
        }

        public override void Render(Camera aCamera, GraphicsDevice aDevice)
        {
            // only display when using the placement tool.
            if (World.Instance.IsEditor)
            {
                base.Render(aCamera, aDevice);
            }
        }
    }
}
