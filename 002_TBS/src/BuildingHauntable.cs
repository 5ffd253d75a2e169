/*
 * Building that can be haunted. Besides its main body it can own a static sensor body in the
 * "Trigger" collision category, placed at GetHauntPosition, which follows the actor whenever
 * Position is set. Subclasses create and remove that body with CreateHauntCollision and
 * DestroyHauntCollision. Render draws an outline and a gleam by targeting state, except while the
 * player scroll is rendering. Selected buildings draw their raw sprite in place of the base
 * render. StartGame registers the building with its owning player, or marks it unowned, and
 * records the nav node nearest its haunt position.
 */
using System;
using FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AngelXNA;
using AngelXNA.Infrastructure;
using FarseerPhysics.Common;
using FarseerPhysics.Collision.Shapes;
using AngelXNA.Util;
using AngelXNA.Actors;
using AngelXNA.PlacementTool;
using Microsoft.Xna.Framework.Input.Touch;
using AngelXNA.Level;
namespace TBS
{
    public class BuildingHauntable : Building
    {
        public bool AIDisableHaunt { get; set; }

        private Body m_hauntBody;
        /// <summary>
        /// Despite its prefix this is an instance field. It is built on the first
        /// CreateHauntCollision call and reused by later calls.
        /// </summary>
        protected Shape s_srcHauntShape;
        public override Vector2 Position
        {
            get
            {
                return base.Position;
            }
            set
            {
                base.Position = value;
                // The haunt body is null before CreateHauntCollision and after
                // DestroyHauntCollision; the check skips moving it then.
                if (m_hauntBody != null)
                {
                    m_hauntBody.Position = GetHauntPosition();
                }
            }
        }

        public BuildingHauntable()
        {
            ContentSlot = 0;
            m_hauntFX = new SpriteActor();
            m_hauntFX.LoadASEFile("Anims/haunting.ase", true);
        }

        public BuildingHauntable(AnimStateMachine animSM)
            : base(animSM)
        {
            ContentSlot = 0;
            m_hauntFX = new SpriteActor();
            m_hauntFX.LoadASEFile("Anims/haunting.ase", true);
        }

        protected void CreateHauntCollision()
        {
            if (s_srcHauntShape == null)
            {
                // A 12-vertex ellipse at 40% of the unit collision ellipse size, with density
                // 0.08.
                Vertices circleVertices = FarseerPhysics.Common.PolygonTools.CreateEllipse(0.4f * Unit.COLLISION_ELLIPSE_SIZE.X, 0.4f * Unit.COLLISION_ELLIPSE_SIZE.Y, 12);
                s_srcHauntShape = new PolygonShape(circleVertices, 0.08f);
            }
            m_hauntBody = FarseerPhysics.Factories.BodyFactory.CreateBody(AngelXNA.Physics.World, null);
            Fixture fixture = m_hauntBody.CreateFixture(s_srcHauntShape);
            m_hauntBody.Position = GetHauntPosition();
            m_hauntBody.IgnoreGravity = true;
            m_hauntBody.UserData = this;
            fixture.UserData = this;
            fixture.Restitution = 0.0f;
            fixture.Friction = .1f;
            // As a sensor in the Trigger category, it reports overlaps but never pushes anything.
            fixture.IsSensor = true;
            fixture.CollisionFilter.CollisionCategories = Map.Instance.CollisionCategory("Trigger");
            m_hauntBody.FixedRotation = true;
            m_hauntBody.BodyType = BodyType.Static;
        }

        protected void DestroyHauntCollision()
        {
            // Does nothing when no body exists. Clearing the field stops later Position changes
            // from touching the removed body.
            if (m_hauntBody != null)
            {
                AngelXNA.Physics.World.RemoveBody(m_hauntBody);
                m_hauntBody = null;
            }
        }

        #region Targeting
        public override bool TargetPick(Vector2 worldPos)
        {
            // Picking tests the cached bounding box, not the physics shapes.
            return m_bb.Contains(worldPos);
        }

        public override void Render(Camera aCamera, GraphicsDevice aDevice)
        {
            // Render the outline and basic color stuff while not in the PlayerScroll
            if (!PlayerScroll.Instance.IsRendering)
            {
                // Render the outline around the unit
                if (m_targetingState == TargetingState.NOTSELECTED || m_targetingState == TargetingState.SELECTED)
                {
                    // The outline is drawn before the sprite, which is drawn next.
                    Unit.RenderOutline(this, (m_targetingState == TargetingState.SELECTED), aCamera, aDevice);
                }
            }

            // Selected buildings draw SpriteObject directly at Position with unit scale and skip
            // the base render.
            if (m_bSelected || m_targetingState == TargetingState.SELECTED)
            {
                if (SpriteObject != null)
                {
                    SpriteObject.Render(aCamera, aDevice, Position, Vector2.One);
                }
            }
            else
            {
                base.Render(aCamera, aDevice);
            }

            // Render the glammer around the unit after the unit and outline, while not in the player scroll.
            if (!PlayerScroll.Instance.IsRendering)
            {
                // The gleam is drawn after the sprite and outline.
                if (m_targetingState == TargetingState.GLEAM)
                {
                    UnitGleamUtil.Instance.RenderGleamFor(this, false, aCamera, aDevice);
                }
            }
        }

        #endregion

        public override bool StartBatchRender(Camera aCamera)
        {
            // Returning false keeps hauntables out of batches, so each one goes through its own
            // Render.
            return false;   // no batching on hauntables
        }

        public override void StartGame()
        {
            base.StartGame();
            // TeamColor.Max means unowned. An owner whose player slot is null is also reset to
            // Max.
            if (m_owningTeam != UnitArchetype.TeamColor.Max && UnitOwner.Players[(int)m_owningTeam] != null)
            {
                AddFlameActor(false);
                UnitOwner.Players[(int)m_owningTeam].AddBuilding(this);
            }
            else
            {
                OwningTeam = UnitArchetype.TeamColor.Max;
            }
            if (ScreenPlayLevel.NavGraph != null)
            {
                // Uses the haunt position, not the actor position, to find the nearest nav node.
                m_navGridID = ScreenPlayLevel.NavGraph.FindNearestNode(GetHauntPosition());
            }
        }
    }
}
