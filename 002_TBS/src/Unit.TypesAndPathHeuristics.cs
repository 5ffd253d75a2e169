/*
 * Gives units their movement and contact rules and the search heuristics their AI uses to plan
 * moves. EnableMovement and DisableMovement switch the physics body between dynamic and static.
 * The static PhysicsPreSolve callback decides, contact by contact, whether units pass through one
 * another, slip into haunted buildings or start falling. The nested PathHeuristic classes plug
 * into an A* search over the navigation grid: each constructor resolves start and goal nodes and
 * precomputes its radii once, IsGoal accepts end nodes, GetEstimate ranks nodes, and GetCost
 * prices edges, returning -1 to forbid one. AITargetData holds per-target path results that the
 * target-search heuristic fills in.
 */
using System;
using System.Diagnostics;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.ComponentModel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Util;
using AngelXNA.AI;
using AngelXNA.Messaging;
using AngelXNA.Infrastructure;
using AngelXNA.Net;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Contacts;
using FarseerPhysics.Collision;
using AngelXNA.PlacementTool;
using World = AngelXNA.Infrastructure.World;

namespace TBS
{
    public partial class Unit : SpriteActor, INetGameObject, ISelectable, IMessageListener, ITargetable, IEffectOwner, IOrderExecutor, IUsePhysics
    {
        //----------------------------------------------------------------
        public static readonly Vector2 DEFAULT_SIZE = new Vector2(11, 11);
        public static readonly Vector2 DEFAULT_COLLISION_OFFSET = new Vector2(0, -1);
        public static readonly float PLAYER_MOVE_THRESHOLD = 1.0f;
        public static readonly float PLAYER_PUSH_UNIT_DELAY = 0.125f;
        public static readonly float PLAYER_PUSH_BLDG_DELAY = 0.125f;
        public static readonly Vector2 COLLISION_ELLIPSE_SIZE = new Vector2(4.5f, 3.75f);
        /// <summary>
        /// Reservation footprint scaled from the spirit wall ellipse: 1.45 times its dimensions
        /// here and 0.86 times for the async replay variant below.
        /// </summary>
        public static readonly Vector2 NAVGRAPH_RESERVE_SIZE = new Vector2(SpiritWallManager.EllipseDimensions.X * 1.45f, SpiritWallManager.EllipseDimensions.Y * 1.45f);
        public static readonly Vector2 NAVGRAPH_RESERVE_SIZE_ASYNCREPLAY = new Vector2(SpiritWallManager.EllipseDimensions.X * 0.86f, SpiritWallManager.EllipseDimensions.Y * 0.86f);
        public static readonly int MAX_SKULLS                            = 3;
        public static readonly int DEMON_SKULLS                          = 3;
        /// <summary>
        /// Equal to the collision ellipse; UnitShadow reports this size during script-only rounds.
        /// </summary>
        public static readonly Vector2 SHADOW_SIZE = COLLISION_ELLIPSE_SIZE;
        public static readonly float COLLISION_RADIUS_WORLD = 1.5f;

        //----------------------------------------------------------------
        public enum Modes
        {
            /// <summary>
            /// PhysicsPreSolve switches a unit to FALLING, and while the unit stays in that mode it
            /// disables every later contact that does not go through the building rules.
            /// </summary>
            MOVING, MOVING_INTO_BLDG, AVOIDING_UNIT, TARGET_SELECT, FALLING, ACTION
        }

        //----------------------------------------------------------------
        public enum AwakenPurpose
        {
            NOT_AVAILABLE, STORY_EAT_SKULL, NORMAL, AI_SCRIPT
        }

        //----------------------------------------------------------------
        // Physics
        private static List<Fixture> s_unitInsideFixtureList = new List<Fixture>(16);
        /// <summary>
        /// PhysicsPreSolve compares a building fixture's categories with
        /// s_triggerCollisionCategoryCat; all three categories start as Category.None here.
        /// </summary>
        private static Category s_triggerCollisionCategoryCat = Category.None;
        private static Category s_movementBlockingCollisionCat = Category.None;
        private static Category s_characterCollisionCat = Category.None;

        //------------------------------------------------------------
        // Debug
        private static bool s_testMode = false;
        private static bool s_bUnlockSpells = false;

        //------------------------------------------------------------
        private static System.Collections.Generic.List<ITargetable> s_hittableTargets = new System.Collections.Generic.List<ITargetable> ();
        private static System.Collections.Generic.List<ITargetable> s_missableTargets = new System.Collections.Generic.List<ITargetable> ();
        private static ITargetable[] s_actionPrevTargets = new ITargetable[29];
        private static System.Collections.Generic.List<ITargetable> s_stackedSelectTargets = new System.Collections.Generic.List<ITargetable>(10);

        // Used to save the color for the unit when it is not being rendered due to film time
        private static ActorColorManager s_worldActorColorMgr = new ActorColorManager(0.5f, 0.5f, 0.5f, 1.0f);
        private static ActorColorManager s_filmActorColorMgr = new ActorColorManager(0.81f, 0.84f, 0.73f, 1.0f);
        
        // Brightness levels for modulating the visual color of a unit
        public enum ColorMode
        {
            BRIGHT, BRIGHTSEETHRU, MID, MIDSEETHRU, DARK, DARKSEETHRU
        }

        /// <summary>
        /// Six entries, one per ColorMode value in declaration order; the SEETHRU positions (1, 3
        /// and 5) are the ones whose alpha is below 1.
        /// </summary>
        private static Vector4[] s_colorMods = new Vector4[] {
            new Vector4(1.0f, 1.0f, 1.0f, 1.0f),
            new Vector4(0.8f, 0.8f, 0.8f, 0.6f),
            new Vector4(0.6f, 0.6f, 0.6f, 1.0f),
            new Vector4(0.9f, 0.9f, 0.9f, 0.7f),
            new Vector4(0.25f, 0.25f, 0.25f, 1.0f),
            new Vector4(0.1f, 0.1f, 0.1f, 0.5f)
        };
        private static Color s_brightnessLow = new Color(64, 64, 64, 255);
        private static Color s_brightnessMid = new Color(160, 160, 160, 255);
        private static Color s_brightnessFull = Color.White;

        //------------------------------------------------------------
        public void EnableMovement()
        {
            // Reactivate our physics body
            if (m_physBody != null)
            {
                // The empty catch swallows any exception from the physics body, so the separation
                // flag and animation reset below still run.
                try
                {
                    m_physBody.BodyType = BodyType.Dynamic;
                    // Shifting by 1000 on both axes and back leaves the body where it started, up
                    // to float rounding, after its type has become Dynamic.
                    m_physBody.Position = m_physBody.Position - Vector2.One * 1000.0f;
                    m_physBody.Position = m_physBody.Position + Vector2.One * 1000.0f;
                }
                catch { }
            }

            // Cancels any switch to static that DisableMovement deferred.
            m_bWaitForUnitSeparation = false;

            m_animSM.GoToDefaultState();
        }

        //------------------------------------------------------------
        public void DisableMovement(bool bImmediate)
        {
            // Dead units keep their current animation state.
            if (!IsDead())
            {
                m_animSM.GoToDefaultState();
            }

            if (m_physBody != null)
            {
                try
                {
                    // When the call is not immediate and another unit is touching, the body keeps
                    // its type and only m_bWaitForUnitSeparation is raised; an immediate call goes
                    // static at once.
                    if (!bImmediate && IsInContactWithUnit())
                    {
                        m_bWaitForUnitSeparation = true;
                    }
                    else
                    {
                        m_physBody.BodyType = BodyType.Static;
                    }
                }
                catch { }
            }

            // The move sound stops whether or not a physics body exists.
            World.Instance.SoundManager.Stop(m_archetype.m_moveSoundCue, this, SoundManager.AudioStopOptions.Immediate);

            m_bWasMoving = false;
        }

        //------------------------------------------------------------
        private bool OnAvoidSensorCollision(Fixture fixtureA, Fixture fixtureB, Contact manifold)
        {
            // Starts avoidance for the unit on fixtureA when it meets another unit. It returns
            // false without starting avoidance on null fixtures, non-unit user data, a self
            // contact, a frozen unit, or a remote unit already moving from network data.
            if (fixtureA == null || fixtureB == null)
                return false;

            Unit unitA = fixtureA.UserData as Unit;
            Unit unitB = fixtureB.UserData as Unit;

            if (unitA == null || unitB == null || unitA == unitB || unitA.IsFrozen)
            {
                return false;
            }

            if (unitA.IsRemote && unitA.m_bNetMoving)
            {
                return false;
            }

            unitA.AvoidUnitStart(unitB);

            return true;
        }

        //------------------------------------------------------------
        private void OnAvoidSensorSeparation(Fixture fixtureA, Fixture fixtureB)
        {
            // Clears unitA's avoid-contact flag only when the separating fixture belongs to a unit
            // and is not a sensor; separations from sensors or non-unit fixtures leave the flag
            // set.
            if (fixtureA == null || fixtureB == null)
                return;

            Unit unitA = fixtureA.UserData as Unit;
            if (unitA == null)
                return;

            Unit unitB = fixtureB.UserData as Unit;
            if (unitB != null && !fixtureB.IsSensor)
            {
                unitA.m_bAvoidContact = false;
            }
        }

        //------------------------------------------------------------
        public static Color UIRed = Color.Red;
        public static Color UIBlue = new Color(49, 100, 255);
        public static Color UIGreen = Color.Green;
        public static Color UIYellow = Color.Yellow;
        public static Color UICyan = Color.Cyan;

        /// <summary>
        /// Index i holds i * 10 percent, so index 7 gives "70%"; valid indices are 0 through 10.
        /// </summary>
        public static string[] s_percentages = new string[11] {
            "0%", "10%", "20%", "30%", "40%", "50%", "60%", "70%", "80%", "90%", "100%"
        };

        //------------------------------------------------------------
        public static void PhysicsPreSolve(Contact contact, ref Manifold oldManifold)
        {
            // Runs for each contact before the solver. Sensors are ignored. Unit-unit contacts are
            // decided first and then return. A contact between a unit and anything else goes
            // through either the building rules or the falling rules.
            if (contact == null || contact.FixtureA == null || contact.FixtureB == null || contact.FixtureA.IsSensor || contact.FixtureB.IsSensor)
                return;

            Unit unitA = contact.FixtureA.UserData as Unit;
            Unit unitB = contact.FixtureB.UserData as Unit;

            // Two units colliding
            if (unitA != null && unitB != null)
            {
                if (unitA != unitB)
                {
                    bool isAMoving = unitA.WantsToMove();
                    bool isBMoving = unitB.WantsToMove();
                    // Two units count as the same side only when both have owners sharing one
                    // SpiritWallMgr; a unit without an owner never does.
                    bool isAandBInSameSpiritMgr = (unitA.m_owner != null && unitB.m_owner != null && unitA.m_owner.SpiritWallMgr == unitB.m_owner.SpiritWallMgr);
                    // isAInWall is true when the two share a spirit wall manager or when A is not
                    // in a wall; only an enemy unit standing in a wall makes it false, and
                    // isBInWall works the same way for B.
                    bool isAInWall = (isAandBInSameSpiritMgr || !unitA.IsInWall);
                    bool isBInWall = (isAandBInSameSpiritMgr || !unitB.IsInWall);

                    // If both units are moving or if one is moving and the other unit is in a wall then do NOT collide those units into each other
                    if ((isAMoving && isBMoving) || (isBMoving && isAInWall) || (isAMoving && isBInWall))
                    {
                        // Example: A is moving and B is idle outside any wall, so isBInWall is
                        // true and the contact is dropped; if B is an enemy inside a wall,
                        // isBInWall is false and A is blocked by B.
                        contact.Enabled = false;
                    }
                    // Don't allow friendly units to run into each other
                    else if (isAandBInSameSpiritMgr && (contact.FixtureA.CollisionFilter.IsInCollisionCategory(Category.Cat8) || contact.FixtureB.CollisionFilter.IsInCollisionCategory(Category.Cat8)))
                    {
                        // Same-side contacts where either fixture is in Category.Cat8 are dropped
                        // even when neither unit moves.
                        contact.Enabled = false;
                    }
                }
                else
                {
                    // A unit touching its own second fixture never collides with itself.
                    contact.Enabled = false;
                }

                // Returning here keeps unit-unit contacts out of the building and falling rules
                // below.
                return;
            }

            // One unit and something else
            Unit unit = null;
            Fixture otherFixture = null;
            // Whichever fixture holds the unit, otherFixture is the opposite one; contacts with no
            // unit on either side are left untouched.
            if (unitA != null)
            {
                unit = unitA;
                otherFixture = contact.FixtureB;
            }
            else if (unitB != null)
            {
                unit = unitB;
                otherFixture = contact.FixtureA;
            }
            if (unit == null)
                return;

            BuildingHauntable buildingHaunt = null;
            if (otherFixture != null)
            {
                buildingHaunt = otherFixture.UserData as BuildingHauntable;
            }

            // Buildings are handled here only while the unit's action isn't HAUNT; a haunting unit
            // goes to the else branch along with every non-building contact.
            if (unit != null && buildingHaunt != null && unit.m_actionType != UnitAction.Types.HAUNT)
            {
                // A unit carrying an impulse passes through any building.
                if (unit.m_bHasImpulse)
                {
                    contact.Enabled = false;
                }
                else if (otherFixture.CollisionFilter.CollisionCategories != s_triggerCollisionCategoryCat && buildingHaunt != unit.m_touchingBldg)
                {
                    // Non-trigger fixtures of buildings other than m_touchingBldg keep their
                    // default contact.
                    return;
                }
                else
                {
                    // Check for collisions with bldgs
                    Vector2 bCenter = buildingHaunt.GetHauntPosition();
                    // Range is measured from where the move started, not from the current
                    // position, with 3 units of slack: m_moveLeft 10 gives a limit of 13, so a
                    // building 12 away is in range and one 14 away is outside.
                    Vector2 uCenter = (unit.m_startMovePos + unit.CollisionOffset);
                    Vector2 diff = uCenter - bCenter;

                    float dist = unit.m_moveLeft + 3;
                    bool bOutsideRange = (diff.LengthSquared() > (dist * dist));

                    // The building is free, or this unit already occupies it.
                    if (!buildingHaunt.IsOccupied || buildingHaunt.Occupier == unit)
                    {
                        if (unit.WantsToMove() && !bOutsideRange)
                        {
                            contact.Enabled = false;
                        }
                        else if (unit.IsExecutingOrder && unit.m_insideBldg == buildingHaunt)
                        {
                            // A unit executing an order while inside this building is not pushed
                            // back out of it.
                            contact.Enabled = false;
                        }
                        else
                        {
                            // Otherwise the contact stays enabled and the flag records whether the
                            // building was within reach of this move.
                            unit.m_bMoveIntoBldgCollision = !bOutsideRange;
                        }
                    }
                    else
                    {
                        // A moving unit passes through an occupied building unless the occupier's spirit wall blocks it
                        if (unit.WantsToMove() &&
                            !bOutsideRange &&
                            buildingHaunt.Occupier != null && buildingHaunt.Occupier.m_owner != null && unit.m_owner != null &&
                            (buildingHaunt.Occupier.m_owner.SpiritWallMgr == unit.m_owner.SpiritWallMgr || !buildingHaunt.Occupier.IsInWall))
                        {
                            // Every owner along the chain must be non-null; if any is null, the
                            // occupied building keeps blocking.
                            contact.Enabled = false;
                        }
                    }
                }
            }
            else
            {
                // Only a touching, stationary unit that is not player controlled and not friendly
                // to the player can start falling. It must hit a Cat4 fixture with no user data,
                // and CheckFallingPhysics must agree; the contact is then dropped so the unit goes
                // through.
                if (contact.IsTouching() && unit != null && unit.m_mode != Modes.FALLING && !unit.WantsToMove() && !unit.IsPlayerControlled && otherFixture.UserData == null && 
                    otherFixture.CollisionFilter.CollisionCategories == Category.Cat4 && CheckFallingPhysics(unit.Body, contact) && !ScreenPlayLevel.GetPlayer().IsFriendly(unit.m_owner))
                {
                    unit.ChangeMode(Modes.FALLING);
                    contact.Enabled = false;
                }
                else if (unit.m_mode == Modes.FALLING)
                {
                    // Once falling, the unit passes through every contact that reaches this
                    // branch.
                    contact.Enabled = false;
                }
            }
        }

        //------------------------------------------------------------
        private static bool CheckFallingPhysics(FarseerPhysics.Dynamics.Body body, Contact contact)
        {
            // Decides from the unit's velocity and the contact's local normal: slow units never
            // fall, and units below speed 20 moving within 10 degrees of the normal don't either.
            Vector2 unitVelocity = body.LinearVelocity;
            float speed = unitVelocity.Length();
            // Speeds up to 3 never fall; this also keeps the division below away from zero.
            if (speed <= 3)
            {
                return false;
            }

            unitVelocity /= speed;
            float dot = Vector2.Dot(unitVelocity, contact.Manifold.LocalNormal);
            // A slow hit right on the nose doesn't fall
            // 0.9848 == cos(10.0 degrees)
            if (dot > 0.9848f && speed < 20)
            {
                // Examples: speed 10 at 5 degrees to the normal does not fall; speed 10 at 30
                // degrees (dot 0.866) falls; speed 25 falls at any angle.
                return false;
            }

            return true;
        }

        //------------------------------------------------------------
        public bool ShouldUseFastSpeed()
        {
            // False when the unit has no owner.
            return (GetOwner() != null && GetOwner().ShouldUseFastSpeed());
        }

        //------------------------------------------------------------
        // AI Data

        public struct AITargetData
        {
            /// <summary>
            /// Per-target result of an AI path search: the target, its nearest quad tree node, the
            /// path distance found so far, and a blocked flag that starts true and is cleared once
            /// a distance is recorded.
            /// </summary>
            public ITargetable m_target;
            public int m_nodeID;
            public float m_pathDist;
            public bool m_bBlocked;

            /// <summary>
            /// Copy constructor used only by UpdateTargetData.
            /// </summary>
            private AITargetData(AITargetData d)
            {
                m_target = d.m_target;
                m_nodeID = d.m_nodeID;
                m_pathDist = d.m_pathDist;
                m_bBlocked = d.m_bBlocked;
            }

            public AITargetData(ITargetable t)
            {
                m_target = t;
                m_pathDist = 0.0f;
                // The node is resolved once at construction, so a target that moves later keeps
                // its old node.
                m_nodeID = ScreenPlayLevel.NavQuadTree.FindNearestNode(t.GetPos());
                m_bBlocked = true;
            }

            /// <summary>
            /// Returns a modified copy instead of changing data, so callers must store the result
            /// back, as PathHeuristic_TargetSearch.IsGoal does with AITargets.
            /// </summary>
            public static AITargetData UpdateTargetData(AITargetData data, float pathDist)
            {
                AITargetData newData = new AITargetData(data);
                newData.m_pathDist = pathDist;
                newData.m_bBlocked = false;

                return newData;
            }
        }

        //------------------------------------------------------------
        // Shadow unit. Not polygon shaped.
        public class UnitShadow : Actor
        {
            public override Vector2 Size
            {
                get
                {
                    // In script-only rounds the shadow ignores any size set on it and reports
                    // SHADOW_SIZE; the setter still stores the value for other modes.
                    if (ScreenPlayLevel.RoundMode() == ScreenPlayLevel.Mode.ROUND_SCRIPT_ONLY)
                    {
                        return Unit.SHADOW_SIZE;
                    }
                    else
                    {
                        return base.Size;
                    }
                }
                set
                {
                    base.Size = value;
                }
            }
        }
        //------------------------------------------------------------
        // NOTE: Heuristic doesn't assume that the Unit goes to the target first then
        // explodes, it checks that the explosion radius and the movement radius can
        // intersect at any point
        // Grid space that computes the path to a unit for attack purposes
        public class PathHeuristic_AttackRange : PathHeuristic, IAStarHeuristic
        {
            /// <summary>
            /// The constructor fills these once and the A* callbacks below only read them, so the
            /// heuristic reflects the unit's and target's state at construction time.
            /// </summary>
            public Unit m_unit;
            public Unit m_target;
            public int m_goalNodeID;
            public ushort m_goalReserveGroup;
            public Vector2 m_goalPos;
            public Vector2 m_moveOrigin;
            public float m_minRadius;
            public float m_minRadiusSqr;
            public float m_maxRadiusSqr;
            public float m_maxNonMissRadius;
            public float m_moveLeftSqr;
            public float m_moveLeftMaxSqr;
            public bool m_bCounterAttack;
            public float m_counterRadiusSqr;
            public bool m_bLookForLedge;
            public Vector2 m_knockbackDir;

            /// <summary>
            /// cos 45 degrees, about 0.707; a node passes the ledge test only when the direction
            /// from it to the target lies within 45 degrees of the knockback direction.
            /// </summary>
            private static readonly float KNOCKBACK_MIN_DOT = (float)System.Math.Cos(MathHelper.ToRadians(45.0f));
            
            public PathHeuristic_AttackRange(INavigationSearchSpace space, Unit u, Unit target, float minRange, float maxRange)
            {
                // Start and goal positions include each unit's collision offset, and both snap to
                // the nearest unreserved node.
                m_moveOrigin = u.m_startMovePos;
                m_space = space;
                m_startPos = u.Position + u.CollisionOffset;
                m_startNodeID = m_space.FindNearestUnreservedNode(m_startPos, 0, 0);

                m_unit = u;
                m_target = target;
                m_goalPos = target.Position + target.CollisionOffset;
                m_goalNodeID = m_space.FindNearestUnreservedNode(m_goalPos, 0, 0);

                // Shrink the max by 1 since the line tests will add 1 to the radius to force good
                // solid coverage.
                maxRange = System.Math.Max(0.0f, maxRange - 1.0f);
                // Example: minRange 2 and maxRange 8 become 3 and 7, giving squared radii 9 and
                // 49; a maxRange below 1 clamps to 0, and a minRange of 0 stays 0 so the inner
                // ring vanishes.
                if (minRange > 0.0f)
                {
                    // Grow the min by 1 for the same reason as above.
                    minRange += 1.0f;
                }

                m_minRadius = minRange;
                m_minRadiusSqr = minRange * minRange;
                m_maxRadiusSqr = maxRange * maxRange;
                m_maxNonMissRadius = maxRange * u.m_archetype.m_solidHitRange;
                // With m_moveLeft 10 the strict limit is 100 and the slack limit below is 225;
                // IsGoal and the hard cutoff in GetCost use the slack limit, while penalties and
                // reserve tests use the strict one.
                m_moveLeftSqr = u.m_moveLeft * u.m_moveLeft;
                m_moveLeftMaxSqr = (u.m_moveLeft + 5.0f) * (u.m_moveLeft + 5.0f); // Account for actors bumping gridlocked

                // Counter attack applies when a ranged unit targets a melee target that isn't
                // haunting a building; IsGoal then rejects nodes inside the target's reach.
                // Example: m_attackRangeMax 4 gives a squared counter radius of 25.
                m_bCounterAttack = m_unit.GetArchetype().m_bRangedAttack && !m_target.GetArchetype().m_bRangedAttack &&
                    m_target.HauntingBuilding == null;
                if (m_bCounterAttack)
                {
                    m_counterRadiusSqr = m_target.GetArchetype().m_attackRangeMax + 1.0f;
                    m_counterRadiusSqr *= m_counterRadiusSqr;
                }

                m_bLookForLedge = m_unit.CanAIKnockback(target);
                if (m_bLookForLedge)
                {
                    // The knockback direction is sampled once, at the target's position.
                    m_knockbackDir = InfluenceMapManager.Instance.GetTerrainDamageDirection(m_goalPos);
                }

                // A target holding a nav grid reservation lets the path enter that group's nodes;
                // 0 means there is no goal group.
                m_goalReserveGroup = target.m_bRsrvdNavGrid ? target.m_rsrvdNavGridGroup : (ushort)0;
            }

            public bool IsGoal(int nodeID, float travelDist)
            {
                // Checks run in order: attack ring, counter reach, movement slack, line of sight,
                // spirit wall, then ledge direction. Any failure rejects the node.
                Vector2 currPos = m_space.GetNodePosition(nodeID);
                Vector2 diff = m_goalPos - currPos;
                float distToGoalSqr = diff.LengthSquared();

                // Check radius test
                if (distToGoalSqr > m_maxRadiusSqr || distToGoalSqr < m_minRadiusSqr)
                {
                    return false;
                }

                float distToStartSqr;

                // If the target is me and he's a counter attacker then don't count this node
                // as a valid place to attack.
                if (m_bCounterAttack && distToGoalSqr <= m_counterRadiusSqr)
                {
                    return false;
                }

                // Check the unit's movement range test
                distToStartSqr = (currPos - m_moveOrigin).LengthSquared();
                // Uses the slack radius, so goal nodes may sit a little past the unit's true move
                // range.
                if (distToStartSqr > m_moveLeftMaxSqr)
                {
                    return false;
                }

                // Check the LOS from this node to the target's node
                if (!((NavigationGrid)m_space).CanSee(nodeID, m_goalNodeID, 0xFFFF))
                {
                    return false;
                }

                // Check the spirit wall
                if (m_target.GetOwner() != null && m_target.GetOwner().SpiritWallMgr.TestCollision(currPos, m_unit, m_target))
                {
                    return false;
                }

                // Check for ledges
                if (m_bLookForLedge)
                {
                    // At zero distance diff stays the zero vector, whose dot is 0 and fails the
                    // test.
                    if (distToGoalSqr > 0.0f)
                    {
                        diff /= (float)System.Math.Sqrt(distToGoalSqr);
                    }

                    // Example: a dot of 0.5 (60 degrees off) rejects the node, while 0.8 passes.
                    if (Vector2.Dot(diff, m_knockbackDir) < KNOCKBACK_MIN_DOT)
                    {
                        return false;
                    }
                }

                return true;
            }

            public float GetEstimate(int nodeID)
            {
                // Starts from the straight-line distance to the target and scales it by each
                // penalty that applies; the 1.0001 factor is applied last.
                Vector2 currPos = m_space.GetNodePosition(nodeID);
                Vector2 diff = m_goalPos - currPos;
                float distToGoal = diff.Length();
                float distToGoalSqr = distToGoal * distToGoal;
                float distToStartSqr = (currPos - m_moveOrigin).LengthSquared();
                float est = distToGoal;

                // Not good to be inside the min range
                if (distToGoalSqr < m_minRadiusSqr)
                {
                    // Inside the min ring the estimate grows as the node gets closer: m_minRadius
                    // 3 at distance 1 gives (3 - 1) * 2 = 4.
                    est = m_minRadius - distToGoal;
                    est *= 2.0f;
                }
                else if (distToGoal >= m_maxNonMissRadius)
                {
                    // We will hit outside the target so it may not be fun to attack...
                    est *= 1.5f;
                }

                // Too far away from move range
                if (distToStartSqr > m_moveLeftSqr)
                {
                    // Outside the strict move range, nodes still within attack reach are doubled
                    // and nodes beyond it are quadrupled.
                    if (distToGoalSqr < m_maxRadiusSqr)
                    {
                        est *= 2.0f;
                    }
                    else
                    {
                        est *= 4.0f;
                    }
                }

                // Avoid ledges!
                if (m_bLookForLedge)
                {
                    if (distToGoal > 0.0f)
                    {
                        diff /= distToGoal;
                    }

                    float dot = Vector2.Dot(diff, m_knockbackDir); // Will be [-1, 1]
                    // The factor runs from 3 when the direction to the target matches the
                    // knockback direction (dot 1), through 4.5 at dot 0, to 6 when it opposes it
                    // (dot -1).
                    est *= (2.0f - (dot+1.0f)*0.5f) * 3.0f;
                }
                
                return est*1.0001f;
            }

            public float GetCost(int nodeID1, int nodeID2)
            {
                // Prices the step into nodeID2. It returns -1 to forbid the step; otherwise the
                // edge length is doubled for each penalty that applies, then multiplied by the
                // ledge and reserve factors.
                ushort reserveGroup = 0;
                float reserveCostMult = 1.0f;

                // Disallow going outside the movement range.
                Vector2 currPos = m_space.GetNodePosition(nodeID2);
                Vector2 diff = currPos - m_moveOrigin;
                float distToStartSqr = diff.LengthSquared();
                // This hard cutoff uses the slack radius, so nodes slightly past the move range
                // stay usable but are penalized below.
                if (distToStartSqr > m_moveLeftMaxSqr)
                {
                    return -1.0f;
                }
                
                // Reserve test
                if (distToStartSqr <= m_moveLeftSqr &&
                    m_space.IsNodeReserved(nodeID2, IgnoreReserveFlag, out reserveGroup))
                {
                    // Reservations matter only inside the strict move range. A node reserved by
                    // another group is forbidden unless that group is the target's own; a node in
                    // this unit's own start group is allowed at triple cost.
                    if (!m_bStartReserved || m_startReserveGroup != reserveGroup)
                    {
                        if (m_goalReserveGroup == 0 || m_goalReserveGroup != reserveGroup)
                        {
                            // The 2nd node is reserved by someone else or is not our goal
                            // reserved node, then return that as invalid.
                            return -1.0f;
                        }
                    }
                    else
                    {
                        // If we're reserved the 2nd node on our path then make this
                        // less desirable than other nodes
                        if (m_bStartReserved && m_startReserveGroup == reserveGroup)
                        {
                            reserveCostMult = 3.0f;
                        }
                    }                    
                }

                // Modify cost based on how far from the goal it is.
                Vector2 nodePos1 = m_space.GetNodePosition(nodeID1);
                float nodeDist = (nodePos1 - currPos).Length();
                Vector2 goalDiff = m_goalPos - currPos;
                float distToGoalSqr = goalDiff.LengthSquared();

                // Too close (get further)? 
                if (distToGoalSqr < m_minRadiusSqr)
                {
                    nodeDist *= 2.0f;
                }

                // blocked width? (shift towards center)
                if(((NavigationGrid)m_space).IsNodeBlockedWidth(nodeID2, 1))
                {
                    nodeDist *= 2.0f;
                }

                // Beyond move range, make it less desirable...
                if (distToStartSqr > m_moveLeftSqr)
                {
                    nodeDist *= 2.0f;
                }

                // Avoid ledges!
                if (m_bLookForLedge)
                {
                    if (distToGoalSqr > 0.0f)
                    {
                        goalDiff /= (float)System.Math.Sqrt(distToGoalSqr);
                    }

                    float dot = Vector2.Dot(goalDiff, m_knockbackDir); // Will be [-1, 1]
                    // Same 3-to-6 ledge factor as GetEstimate, computed at nodeID2.
                    nodeDist *= (2.0f - (dot+1.0f)*0.5f) * 3.0f;
                }

                // Example: a step of length 1 into a node that is inside the min ring and blocked
                // in width costs 4, and 12 if it also enters the unit's own reserved group.
                return nodeDist * reserveCostMult;
            }
        }

        //------------------------------------------------------------
        // Grid space that computes a path to attack an unavailable unit
        public class PathHeuristic_UnavailableAttack : PathHeuristic, IAStarHeuristic
        {
            /// <summary>
            /// Unlike PathHeuristic_AttackRange, the only goal is the target's own node; the ring,
            /// sight and wall tests can only veto it, and costs come from the grid itself plus
            /// reserve and terrain-damage penalties.
            /// </summary>
            public int m_goalNodeID;
            public ushort m_goalReserveGroup;
            public Vector2 m_goalPos;
            public Vector2 m_moveOrigin;
            public Unit m_unit;
            public Unit m_target;
            public float m_minRadiusSqr;
            public float m_maxRadiusSqr;
            public float m_moveLeftSqr;
            public bool m_bAvoidLedges;

            public PathHeuristic_UnavailableAttack(INavigationSearchSpace space, Unit u, Unit target, float minRange, float maxRange)
            {
                // Re-reserves an idle target standing in a wall before the goal node and its
                // reserve group are looked up below, so those lookups see the fresh reservation.
                if (!target.IsDead() && target.IsInWall && !target.m_boid.IsMoving)
                {
                    target.UnreserveNavGraph();
                    target.ReserveNavGraph(true);
                }

                m_moveOrigin = u.m_startMovePos;
                    
                // The nav grid the unit is attempting to search on
                m_space = space;

                m_startPos = u.Position + u.CollisionOffset;
                m_startNodeID = m_space.FindNearestUnreservedNode(m_startPos, 0, 0);

                m_unit = u;
                m_target = target;
                m_goalPos = target.Position + target.CollisionOffset;
                m_goalNodeID = m_space.FindNearestUnreservedNode(m_goalPos, 0, 0);

                // More an attack range spec for this Heuristic
                m_minRadiusSqr = minRange * minRange; // Some units target themselves and Melee Spell units
                // Unlike PathHeuristic_AttackRange, the ranges get no plus-or-minus 1 adjustment
                // and are squared as given.
                m_maxRadiusSqr = maxRange * maxRange;

                m_moveLeftSqr = u.m_moveLeft * u.m_moveLeft;

                // m_bAvoidLedges stays false unless the owner is a UnitOwner_AI with
                // DisableAvoidLedges off.
                UnitOwner_AI ownerAI = m_unit.m_owner as UnitOwner_AI;
                if (ownerAI != null)
                {
                    m_bAvoidLedges = !ownerAI.DisableAvoidLedges;
                }

                m_goalReserveGroup = 0;
                // The boolean result is ignored; only the reserve group written to
                // m_goalReserveGroup is kept.
                m_space.IsNodeReserved(m_goalNodeID, 0, out m_goalReserveGroup);
            }

            public bool IsGoal(int nodeID, float travelDist)
            {
                // Only nodeID == m_goalNodeID can succeed. When that node lies within the strict
                // move range and inside the attack ring, it also needs line of sight and no spirit
                // wall in the way; outside either bound it is accepted without those checks.
                Vector2 currPos = m_space.GetNodePosition(nodeID);
                Vector2 diff = currPos - m_moveOrigin;
                float distToStartSqr = diff.LengthSquared();
                float distToGoalSqr = 0.0f;
                if (distToStartSqr <= m_moveLeftSqr)
                {
                    diff = currPos - m_goalPos;
                    distToGoalSqr = diff.LengthSquared();

                    // Check within the attack range
                    if (distToGoalSqr <= m_maxRadiusSqr && distToGoalSqr >= m_minRadiusSqr)
                    {
                        // Check the LOS from this node to the target's node
                        if (!((NavigationGrid)m_space).CanSee(nodeID, m_goalNodeID, 0xFFFF))
                        {
                            return false;
                        }

                        // Check the spirit wall
                        Vector2 normal;
                        if (m_target.GetOwner() != null && m_target.GetOwner().SpiritWallMgr.TestCollision(currPos, m_unit, m_target, out normal))
                        {
                            return false;
                        }
                    }
                }
                
                return (nodeID == m_goalNodeID);
            }

            public float GetEstimate(int nodeID)
            {
                Vector2 diff = m_space.GetNodePosition(nodeID);
                diff -= this.m_goalPos;
                // Straight-line distance, scaled up to 4 times on damaging terrain.
                float est =  diff.Length() * 1.0001f;

                
                if (m_bAvoidLedges)
                {
                    int dmgAmt = InfluenceMapManager.Instance.GetTerrainDamageValue(nodeID);
                    // Values of 5 or less add nothing; above that the factor is 2 * (clamp(dmg, 0,
                    // 50) / 50 + 1), so 6 gives 2.24, 25 gives 3, and 50 or more gives 4.
                    if (dmgAmt > 5)
                    {
                        float normalizedAmt = (float)MathUtil.Clamp(dmgAmt, 0, 50) / 50.0f + 1.0f;
                        est *=  2.0f * normalizedAmt;
                    }
                }

                return est;
            }

            public float GetCost(int nodeID1, int nodeID2)
            {
                // nodePos1 is the position of nodeID2, the node being entered.
                Vector2 nodePos1 = m_space.GetNodePosition(nodeID2);
                float reserveCostMult = 1.0f;

                float distToStartSqr = (nodePos1 - m_moveOrigin).LengthSquared();
                // Reserve rules match PathHeuristic_AttackRange, but there is no hard move-range
                // cutoff: nodes past m_moveLeft are allowed and skip the reserve test.
                if (distToStartSqr <= m_moveLeftSqr)
                {
                    ushort reserveGroup = 0;
                    if (m_space.IsNodeReserved(nodeID2, base.IgnoreReserveFlag, out reserveGroup))
                    {
                        if (!m_bStartReserved || m_startReserveGroup != reserveGroup)
                        {
                            if (m_goalReserveGroup == 0 || m_goalReserveGroup != reserveGroup)
                            {
                                // The 2nd node is reserved by someone else or is not our goal
                                // reserved node, then return that as invalid.
                                return -1.0f;
                            }
                        }
                        else
                        {
                            // If we're reserved the 2nd node on our path then make this
                            // less desirable than other nodes
                            if (m_bStartReserved && m_startReserveGroup == reserveGroup)
                            {
                                reserveCostMult = 3.0f;
                            }
                        }
                    }
                }

                // The base price is the search space's own edge cost, not the straight-line
                // distance.
                float cost = m_space.GetCost(nodeID1, nodeID2) * reserveCostMult;

                if (m_bAvoidLedges)
                {
                    // Same terrain-damage factor as GetEstimate, taken at the entered node.
                    int dmgAmt = InfluenceMapManager.Instance.GetTerrainDamageValue(nodeID2);
                    if (dmgAmt > 5)
                    {
                        float normalizedAmt = (float)MathUtil.Clamp(dmgAmt, 0, 50) / 50.0f + 1.0f;
                        cost *= 2.0f * normalizedAmt;
                    }
                }

                return cost;
            }
        }

        //------------------------------------------------------------
        // Grid space that computes a path to attack a gust of wind usable unit
        public class PathHeuristic_Gust : PathHeuristic, IAStarHeuristic
        {
            /// <summary>
            /// Looks for a node within m_maxRadius of the target from which the direction to the
            /// target lies within 45 degrees of the terrain-damage direction sampled at the target;
            /// the estimate and cost both reward nodes aligned with that direction.
            /// </summary>
            public Unit m_unit;
            public Unit m_target;
            public int m_goalNodeID;
            public ushort m_goalReserveGroup;
            public Vector2 m_goalPos;
            public Vector2 m_moveOrigin;
            public float m_maxRadius;
            public float m_moveLeftSqr;
            public Vector2 m_gustDir;

            private static readonly float MIN_DOT = (float)System.Math.Cos(MathHelper.ToRadians(45.0f));

            public PathHeuristic_Gust(INavigationSearchSpace space, Unit u, Unit target, float maxRange)
            {
                // As in PathHeuristic_UnavailableAttack, an idle target in a wall is re-reserved
                // before the goal node and its group are looked up.
                if (!target.IsDead() && target.IsInWall && !target.m_boid.IsMoving)
                {
                    target.UnreserveNavGraph();
                    target.ReserveNavGraph(true);
                }

                m_moveOrigin = u.m_startMovePos;

                // The nav grid the unit is attempting to search on
                m_space = space;
                m_startPos = u.Position + u.CollisionOffset;
                m_startNodeID = m_space.FindNearestUnreservedNode(m_startPos, 0, 0);

                m_unit = u;
                m_target = target;
                m_goalPos = target.Position + target.CollisionOffset;
                m_goalNodeID = m_space.FindNearestUnreservedNode(m_goalPos, 0, 0);

                // Kept unsquared because IsGoal compares it with a real length; this heuristic has
                // no minimum range.
                m_maxRadius = maxRange;

                m_moveLeftSqr = u.m_moveLeft * u.m_moveLeft;
                m_gustDir = InfluenceMapManager.Instance.GetTerrainDamageDirection(m_goalPos);

                m_goalReserveGroup = 0;
                m_space.IsNodeReserved(m_goalNodeID, 0, out m_goalReserveGroup);
            }

            public bool IsGoal(int nodeID, float travelDist)
            {
                Vector2 currPos = m_space.GetNodePosition(nodeID);
                Vector2 diff = m_goalPos - currPos;
                float distToGoal = diff.Length();
                if (distToGoal > m_maxRadius)
                {
                    return false;
                }

                if (distToGoal > 0.0f)
                {
                    diff /= distToGoal;
                }

                // Example: a node 30 degrees off m_gustDir (dot 0.866) qualifies and one 60
                // degrees off (dot 0.5) does not; a node at the target itself has dot 0 and fails.
                if (Vector2.Dot(diff, m_gustDir) < MIN_DOT)
                {
                    return false;
                }

                float distToStartSqr = (currPos - m_moveOrigin).LengthSquared();
                if (distToStartSqr > m_moveLeftSqr)
                {
                    // Movement doesn't matter if you're moving
                    return true;
                }

                // Check the LOS from this node to the target's node
                if (!((NavigationGrid)m_space).CanSee(nodeID, m_goalNodeID, 0xFFFF))
                {
                    return false;
                }
                
                Vector2 wallNormal;
                if (m_target.GetOwner() != null && m_target.GetOwner().SpiritWallMgr.TestCollision(currPos, m_unit, m_target, out wallNormal))
                {
                    return false;
                }

                return true;
            }

            public float GetEstimate(int nodeID)
            {
                // The estimate ignores distance and works out to 2 + dot: 3 when the direction to
                // the target matches m_gustDir, 2 at right angles, and 1 when opposed.
                Vector2 currPos = m_space.GetNodePosition(nodeID);
                Vector2 diff = m_goalPos - currPos;
                float distToGoal = diff.Length();
                if (distToGoal > 0.0f)
                {
                    diff /= distToGoal;
                }

                float dot = Vector2.Dot(diff, m_gustDir); // Will be [-1, 1]

                // Invert and map the dot
                dot = 2.0f - (dot + 1.0f);

                return (3.0f - dot);
            }

            public float GetCost(int nodeID1, int nodeID2)
            {
                // Reserve rules match the other heuristics. The grid's edge cost is then scaled by
                // 2 - (dot + 1) / 2, from 1 when aligned to 2 when opposed. For example, cost 1 at
                // dot 0 gives 1.5, or 4.5 inside the unit's own reserved group.
                ushort reserveGroup = 0;
                Vector2 currPos = m_space.GetNodePosition(nodeID2);
                float reserveCostMult = 1.0f;

                float distToStartSqr = (currPos - m_moveOrigin).LengthSquared();
                if (distToStartSqr <= m_moveLeftSqr &&
                    m_space.IsNodeReserved(nodeID2, IgnoreReserveFlag, out reserveGroup))
                {
                    if (!m_bStartReserved || m_startReserveGroup != reserveGroup)
                    {
                        if (m_goalReserveGroup == 0 || m_goalReserveGroup != reserveGroup)
                        {
                            // The 2nd node is reserved by someone else or is not our goal
                            // reserved node, then return that as invalid.
                            return -1.0f;
                        }
                    }
                    else
                    {
                        // If we've reserved the 2nd node on our path then make this
                        // less desirable than other nodes
                        if (m_bStartReserved && m_startReserveGroup == reserveGroup)
                        {
                            reserveCostMult = 3.0f;
                        }
                    }
                }

                Vector2 diff = m_goalPos - currPos;
                float distToGoal = diff.Length();
                if (distToGoal > 0.0f)
                {
                    diff /= distToGoal;
                }

                float dot = Vector2.Dot(diff, m_gustDir); // Will be [-1, 1]

                float dist = m_space.GetCost(nodeID1, nodeID2);
                return dist * (2.0f - (dot + 1.0f) * 0.5f) * reserveCostMult;
            }
        }

        //------------------------------------------------------------
        // NOTE: Used ONLY for Target Select AI when
        // NOTE: we're searching for ALL the reachable targets.
        // Grid space that computes the path to a unit for attack purposes
        public class PathHeuristic_TargetSearch : PathHeuristic, IAStarHeuristic
        {
            /// <summary>
            /// Explores outward from the unit on the level's quad tree to record path distances for
            /// the entries in the unit's AITargets, never stopping at a goal.
            /// </summary>
            public Unit m_unit;
            
            public bool UseFirstPath()
            {
                return true;
            }

            public PathHeuristic_TargetSearch(Unit u):
                base( ScreenPlayLevel.NavQuadTree, u.Position)
            {
                // The start uses Position without the collision offset.
                m_unit = u;
            }

            public bool IsGoal(int nodeID, float travelDist)
            {
                // Each visited node is checked against every target; a rewritten entry also has
                // m_bBlocked cleared. Because AITargetData is a struct, the updated copy is
                // written back into AITargets.
                for (int i = 0; i < m_unit.AITargets.Count; ++i)
                {
                    // Update target set if it has a larger path dist or unitialized value
                    if ((nodeID == m_unit.AITargets[i].m_nodeID && m_unit.AITargets[i].m_pathDist <= 0.0f)
                        || travelDist < m_unit.AITargets[i].m_pathDist)
                    {
                        m_unit.AITargets[i] = Unit.AITargetData.UpdateTargetData(m_unit.AITargets[i], travelDist);
                    }
                }

                // Go until the cost to the nearest neighbor nodes is too great...
                return false;
            }

            public float GetEstimate(int nodeID)
            {
                // A constant estimate gives no direction, so expansion order follows accumulated
                // cost alone.
                return 1.0f;
            }

            public float GetCost(int nodeID1, int nodeID2)
            {
                // Reservation is tested with flag 0 here, not IgnoreReserveFlag; steps between
                // unreserved nodes and into reserved ones are allowed.
                if (m_space.IsNodeReserved(nodeID1, 0) && !m_space.IsNodeReserved(nodeID2, 0))
                {
                    // Do not leave a node you left
                    return -1.0f;
                }

                return m_space.GetCost(nodeID1, nodeID2);
            }
        }
    }
}
