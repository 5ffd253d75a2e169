/*
 * Ice puddle terrain actor that lasts a fixed number of rounds, plays an appear animation when
 * spawned, and plays a disappear animation before removing itself. Static Create builds a puddle,
 * places it on the current map page and records it with the level screen. AddedToWorld then builds
 * its Farseer body from the sprite's collision shapes and adds it to the shared s_puddles
 * registry. StaticStartRound walks the registry, and each live puddle queues a delayed turn
 * decrement with DelegateSequencer. When the count reaches zero the disappear state plays, and
 * Update removes the puddle once the sprite stops. StaticEndGame removes every registered puddle
 * and empties the registry.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.Infrastructure.Logging;
using AngelXNA.PlacementTool;
using AngelXNA.Util;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Common;
using World = AngelXNA.Infrastructure.World;

namespace TBS
{
    [APTCategoryAttribute("Terrain")]
    [APTExportAttribute()]
    public class IcePuddle : SpriteActor, AngelXNA.IUsePhysics
    {
        /// <summary>
        /// Rounds a new puddle lasts. With 2, the first queued decrement drops it to 1 and the
        /// second to 0, which triggers Disappear.
        /// </summary>
        public readonly static int MAX_TURNS = 2;

        public int TurnsLeft
        {
            get
            {
                return m_turnsLeft;
            }
            // Counts of 2, 1, and zero or below all restart the looping IcePuddle animation.
            // Values above 2 only store the count.
            set
            {
                m_turnsLeft = value;

                if (m_turnsLeft == 2)
                {
                    PlayAnim("IcePuddle", true);
                }
                else if (m_turnsLeft == 1)
                {
                    PlayAnim("IcePuddle", true);
                }
                else if (m_turnsLeft <= 0)
                {
                    PlayAnim("IcePuddle", true);
                }
            }
        }

        /// <summary>
        /// Disappear is triggered only on the exact transition to 0. A count already at or below 0
        /// is handled by StartRound, which calls Disappear directly.
        /// </summary>
        public void DecrementTurnsLeft()
        {
            TurnsLeft--;

            if (m_turnsLeft == 0)
                Disappear();
        }

        public IcePuddle()
            : base(new AnimStateMachine())
        {
            LayerName = "OrderFlames";
            LoadASEFile("Anims\\Buildings\\IcyPatch.ase", true);
            PlayAnim("IcePuddle", true);
            // Assigning through the property rather than the field also runs the setter, which
            // restarts the looping animation.
            TurnsLeft = MAX_TURNS;

            // appear plays without blending and then hands over to idle through NextStateName.
            // disappear names no next state; Update watches for its animation to stop and then
            // removes the puddle.
            AnimState appearState = new AnimState_PlayCustom("IcePuddle_Appear");
            appearState.NextStateName = "idle";
            ((AnimState_PlayCustom)appearState).BlendEnable = false;
            AnimSM.AddState("appear", appearState);

            AnimState idleState = new AnimState_PlayCustom("IcePuddle");
            AnimSM.AddDefaultState("idle", idleState);

            AnimState disappearState = new AnimState_PlayCustom("IcePuddle_Disappear");
            ((AnimState_PlayCustom)disappearState).BlendEnable = false;
            AnimSM.AddState("disappear", disappearState);

            // Registration with the physics system happens only outside the editor, while Remove
            // unregisters unconditionally.
            if (!World.Instance.IsEditor)
                Physics.RegisterPhysicsObject(this);
        }

        /// <summary>
        /// A live puddle queues StartTurnMeltFX in the RiceBurn start-turn category with 0.3 as the
        /// last argument, so the decrement happens when the sequencer runs it, not here. A puddle
        /// at zero or below goes straight to Disappear.
        /// </summary>
        public void StartRound()
        {
            if (m_turnsLeft > 0)
            {
                DelegateSequencer.AddStartTurn(DelegateSequencer.StartTurnDelegateCategory.RiceBurn, this, StartTurnMeltFX, 0.3f);
            }
            else
            {
                Disappear();
            }
        }

        void StartTurnMeltFX(Actor source)
        {
            DecrementTurnsLeft();
        }

        /// <summary>
        /// Only starts the disappear animation and raises m_bDisappearing; actual removal waits for
        /// Update.
        /// </summary>
        private void Disappear()
        {
            m_bDisappearing = true;
            AnimSM.GoToState("disappear");
        }

        public void EndGame()
        {
            Remove();
        }

        /// <summary>
        /// The flag is cleared before Remove, so removal runs once even though Update keeps being
        /// called while the sprite stays stopped.
        /// </summary>
        public override void Update(GameTime aTime)
        {
            base.Update(aTime);

            if (m_bDisappearing && SpriteObject != null && !SpriteObject.IsPlaying)
            {
                m_bDisappearing = false;
                Remove();
            }
        }

        /// <summary>
        /// Skips drawing when the camera culls the bounding box. With a sprite it draws at Position
        /// at unit scale; otherwise it falls back to the base renderer.
        /// </summary>
        public override void Render(Camera aCamera, GraphicsDevice aDevice)
        {
            BoundingBox2D bbox = BoundingBox;
            if (aCamera.ShouldCull(ref bbox))
                return;

            if (SpriteObject == null)
            {
                base.Render(aCamera, aDevice);
                return;
            }

            SpriteObject.Render(aCamera, aDevice, Position, Vector2.One);
        }

        /// <summary>
        /// Builds m_physBody from the collision shapes of the IcePuddle animation. Nothing is built
        /// when there is no sprite or when the chosen collision has no shapes.
        /// </summary>
        public virtual void CreatePhysics()
        {
            List<Vertices> shapes = null;
            List<int> flags = null;
            if (m_sprite != null)
            {
                AngelXNA.Actors.SpriteCollision mainCollision = null;
                AngelXNA.Actors.SpriteAnimData animData;
                animData = m_sprite.FindAnim("IcePuddle");
                if (animData != null)
                    mainCollision = animData.Collision;

                if (m_sprite.Anims.Count > 0)
                {
                    // if the IcePuddle anim was not found or has no shapes then look for any other anim which has 1 or more shapes
                    // assume that all other anims will have 0 or the same amount of shapes
                    if (mainCollision == null || mainCollision.Shapes.Count == 0)
                    {
                        // Fallback: the first animation's collision is taken only when every
                        // animation from index 1 onward has no shapes. If any of them has shapes,
                        // the missing or empty IcePuddle collision stays and no body is built.
                        bool bAllShapeCountAreZero = true;
                        for (int i = 1; i < m_sprite.Anims.Count; i++)
                        {
                            bAllShapeCountAreZero &= m_sprite.Anims[i].Collision == null || m_sprite.Anims[i].Collision.Shapes.Count == 0;
                        }

                        if (bAllShapeCountAreZero == true)
                        {
                            mainCollision = m_sprite.Anims[0].Collision;
                        }
                    }
                }

                if (mainCollision != null)
                {
                    shapes = mainCollision.Shapes;
                    flags = mainCollision.Flags;
                }
            }

            if (shapes != null && shapes.Count > 0)
            {
                // A non-unit Size scales shapes by Size divided by the sprite's original size,
                // e.g. Size 32x16 on a 64x64 sprite gives (0.5, 0.25). Without a sprite, or with a
                // zero original dimension, Size itself is the scale. Rotation is converted from
                // degrees.
                if (Size.X != 1 || Size.Y != 1)
                {
                    Vector2 tempSize = Size;
                    if (SpriteObject != null && SpriteObject.OriginalSize.X != 0 && SpriteObject.OriginalSize.Y != 0)
                    {
                        tempSize.X = tempSize.X / SpriteObject.OriginalSize.X;
                        tempSize.Y = tempSize.Y / SpriteObject.OriginalSize.Y;
                    }

                    List<Vertices> rotatedScaleShapes = PhysicsUtil.RotateAndScaleShapes(shapes, MathHelper.ToRadians(Rotation), tempSize);
                    PhysicsUtil.ConvexPartition(ref rotatedScaleShapes, ref flags);
                    PhysicsUtil.CleanupShapes(ref rotatedScaleShapes);
                    m_physBody = PhysicsUtil.GenerateBody(ref rotatedScaleShapes, flags);
                }
                else
                {
                    // At exactly unit size, the index of any shape for which CheckPolygon returns
                    // true is logged, and body creation continues regardless.
                    for (int i = 0; i < shapes.Count; i++)
                    {
                        if (shapes[i].CheckPolygon() == true)
                        {
                            Log.Instance.Log("ERROR WITH COLLISION SHAPE at index " + i.ToString());
                        }
                    }

                    List<Vertices> rotatedShapes = shapes;
                    // Rotation below 0.0001 in magnitude counts as none, and the shape list is
                    // partitioned unrotated.
                    if (System.Math.Abs(Rotation) >= 0.0001f)
                        rotatedShapes = PhysicsUtil.RotateShapes(shapes, MathHelper.ToRadians(Rotation));

                    PhysicsUtil.ConvexPartition(ref rotatedShapes, ref flags);
                    m_physBody = PhysicsUtil.GenerateBody(ref rotatedShapes, flags);
                }

                // UserData on the body and on each fixture points back to this puddle, so code
                // holding a Farseer body or fixture can reach the actor.
                m_physBody.UserData = this;

                // While a map is loading, SetTransformIgnoreContacts moves the body without
                // updating contacts; otherwise the Position setter is used. The angle is 0 because
                // rotation is already baked into the shapes.
                if (ScreenPlayLevel.IsLoadingMap == true)
                {
                    Vector2 pos = this.Position;
                    m_physBody.SetTransformIgnoreContacts(ref pos, 0.0f);
                }
                else
                    m_physBody.Position = this.Position;

                for (int i = 0; i < m_physBody.FixtureList.Count; i++)
                {
                    m_physBody.FixtureList[i].Friction = 1.0f;
                    m_physBody.FixtureList[i].UserData = this;

                    // Fixtures in the carry-sensor or unit-avoid-sensor categories become sensors,
                    // which report overlaps without a collision response.
                    int categories = (int)m_physBody.FixtureList[i].CollisionFilter.CollisionCategories;
                    if (0 < (categories & (int)B2Collisions.Category14_CarrySensors) || 0 < (categories & (int)B2Collisions.Category15_UnitAvoidSensors))
                        m_physBody.FixtureList[i].IsSensor = true;
                }
            }
        }


        /// <summary>
        /// True when pos lies in any fixture of the body; false when no body exists, e.g. before
        /// AddedToWorld or after DestroyPhysics.
        /// </summary>
        public bool IsPointInside(ref Vector2 pos)
        {
            if (m_physBody == null)
                return false;

            for (int i = 0; i < m_physBody.FixtureList.Count; i++)
            {
                if (m_physBody.FixtureList[i].TestPoint(ref pos))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Removes the body from the physics world and clears the reference. A second call finds
        /// null and only reassigns null.
        /// </summary>
        public virtual void DestroyPhysics()
        {
            if (m_physBody != null)
            {
                AngelXNA.Physics.World.RemoveBody(m_physBody);
            }
            m_physBody = null;
        }

        /// <summary>
        /// Detaches the puddle from the map page and from the physics registry and world. It also
        /// drops the puddle from the level screen's spawned-actor list when the current screen is a
        /// level, and clears the sprite's actor back-reference.
        /// </summary>
        private void Remove()
        {
            AngelXNA.Level.Map.Instance.CurrentPage.Remove(this);
            ScreenPlayLevel spl = World.Instance.GameManager.GetCurrentScreen() as ScreenPlayLevel;
            if (spl != null)
                spl.RemoveSpawnedActor(this);

            Physics.UnregisterPhysicsObject(this);
            DestroyPhysics();

            if (SpriteObject != null)
                SpriteObject.Actor = null;
        }

        /// <summary>
        /// The body is built here, after Create has already set Position, because CreatePhysics
        /// places it at Position. The Contains check prevents double registration.
        /// </summary>
        public override void AddedToWorld()
        {
            base.AddedToWorld();

            CreatePhysics();

            lock (s_puddles)
            {
                if (!s_puddles.Contains(this))
                    s_puddles.Add(this);
            }
        }

        public override void RemovedFromWorld()
        {
            lock (s_puddles)
            {
                s_puddles.Remove(this);
            }
        }

        /// <summary>
        /// Returns the registry list itself, so callers see later additions and removals.
        /// </summary>
        public static List<IcePuddle> Puddles
        {
            get { return s_puddles; }
        }

        /// <summary>
        /// Runs StartRound on every non-null registered puddle while holding the registry lock.
        /// </summary>
        public static void StaticStartRound()
        {
            lock (s_puddles)
            {
                for (int i = 0; i < s_puddles.Count; i++)
                {
                    if (s_puddles[i] != null)
                    {
                        s_puddles[i].StartRound();
                    }
                }
            }
        }

        /// <summary>
        /// Removes every non-null puddle and then clears the registry.
        /// </summary>
        public static void StaticEndGame()
        {
            lock (s_puddles)
            {
                for (int i = 0; i < s_puddles.Count; i++)
                {
                    if (s_puddles[i] != null)
                    {
                        s_puddles[i].EndGame();
                    }
                }
                s_puddles.Clear();
            }
        }

        /// <summary>
        /// Position is set before the page add so the body is built in place. The appear state is
        /// entered last, and from there the state machine moves on to idle.
        /// </summary>
        public static void Create(Vector2 position)
        {
            IcePuddle he = new IcePuddle();
            he.Position = position;
            AngelXNA.Level.Map.Instance.CurrentPage.Add(he);
            ScreenPlayLevel spl = World.Instance.GameManager.GetCurrentScreen() as ScreenPlayLevel;
            if (spl != null)
                spl.SaveSpawnedActor(he);

            he.AnimSM.GoToState("appear");
        }

        /// <summary>
        /// Puddles currently in the world, guarded by locking on the list itself.
        /// </summary>
        private static List<IcePuddle> s_puddles = new List<IcePuddle>();
        private int m_turnsLeft = MAX_TURNS;
        private Body m_physBody;
        /// <summary>
        /// Set by Disappear and cleared by Update just before removal.
        /// </summary>
        private bool m_bDisappearing;

        private static Dictionary<System.Type, List<Vertices>> s_typeToVerticesCache = new Dictionary<System.Type, List<Vertices>>(6);
    }
}
