/*
 * Moves a unit, detects its collisions and keeps its physics body and terrain state in step with
 * its position. Player input goes through UpdatePlayerMove. That call first offers the move to
 * TestMoveIntoBldg for building entry, then passes it to MoveUnit. MoveUnit either pushes the
 * Farseer body with a contact-aware impulse (PhysicsMoveUnit) or tests terrain and unit ellipses
 * itself and slides along walls. On every path the physics body is placed at Position +
 * CollisionOffset, and terrain changes run through ChangeTerrainType so the old terrain's Exit and
 * the new one's Enter hooks fire. In net games, local units send move packets from UpdateNet.
 * Remote units step toward the received position in UpdateRemoteMovement and, in async games, take
 * the recorded end health on arrival.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.Level;
using AngelXNA.Net;
using AngelXNA.Util;
using Microsoft.Xna.Framework.Content;
using Polenter.Serialization;
using System.ComponentModel;
using System.Collections.ObjectModel;
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Contacts;
using System.Xml.Serialization;
using AngelXNA.Messaging;
using World = AngelXNA.Infrastructure.World;

namespace TBS
{
    public partial class Unit : SpriteActor, INetGameObject, ISelectable, IMessageListener, ITargetable, IEffectOwner, IOrderExecutor, IUsePhysics
    {
        #region Color Modes


        /// <summary>
        /// Only sets the requested mode; no tint changes until a later ApplyColorModeChanges call
        /// sees it differ from the last applied mode.
        /// </summary>
        public void ResetColorMode()
        {
            m_colorMode = ColorMode.BRIGHT;
        }

       
        /// <summary>
        /// Although called on one unit, this walks every unit on the current TerritoryMap page and
        /// retints each one whose requested mode differs from the last one applied. Each such
        /// unit's consumed skulls get the same tint.
        /// </summary>
        public void ApplyColorModeChanges(bool forceUpdate)
        {
            ReadOnlyCollection<Unit> units = ((TerritoryMap)Map.Instance.CurrentPage).AllUnits;
            for (int index = 0; index < units.Count; index++)
            {
                Unit unit = units[index];
                if (unit.m_colorMode != unit.m_lastColorMode)
                {
                    // Without forceUpdate, a unit still in a color transition is left alone.
                    // m_lastColorMode stays stale, so a later call picks the change up again.
                    if (forceUpdate || !unit.InChangeColorTo())
                    {
                        // Recorded before the transition starts so the next call sees nothing
                        // pending for this unit.
                        unit.m_lastColorMode = unit.m_colorMode;
                        // s_colorMods is indexed by the enum's integer value, so its order must
                        // match ColorMode.
                        Vector4 colorMod = s_colorMods[(int)unit.m_colorMode];
                        unit.ChangeColorTo(new Color(colorMod), COLOR_CHANGE_TIME, true);
                        for (int skullIndex = 0; skullIndex < unit.ConsumedSkulls.Count; skullIndex++)
                        {
                            ((Actor)unit.ConsumedSkulls[skullIndex]).ChangeColorTo(new Color(colorMod),
                                                                                         COLOR_CHANGE_TIME, true);
                        }
                    }
                }
            }
        }


        #endregion

        #region Net messages

        // Check for collisions with the level and other units
        public bool CheckCollision(Vector2 newPos, bool bIgnoreCharacterCollision, out bool bNoSlide)
        {
            // bNoSlide is set false here and no branch changes it, so MoveUnit's slide attempt
            // runs for every reported hit.
            bNoSlide = false;

            // With no page or no archetype, nothing blocks the move.
            if (Map.Instance.CurrentPage == null || m_archetype == null)
            {
                return false;
            }

            Color terrainColor;
            // Terrain and unit overlap are both tested at the collision point, not at the sprite
            // position.
            Vector2 checkPos = newPos + CollisionOffset;
            Terrain.Types terType = ((TerritoryMap)Map.Instance.CurrentPage).TestTerrain(checkPos, out terrainColor);

            // Terrain blocking is decided before, and wins over, any unit check.
            if (!m_archetype.CanMoveThroughTerrain(terType))
            {
                return true;
            }
            else if (!bIgnoreCharacterCollision)
            {
                ReadOnlyCollection<Unit> units = ((TerritoryMap)Map.Instance.CurrentPage).AllUnits;
                for (int index = 0; index < units.Count; index++)
                {
                    Unit unit = units[index];
                    if (unit != null && unit != this && !unit.IsDead())
                    {
                        // Two units overlap when their collision points are closer than
                        // COLLISION_ELLIPSE_SIZE scaled component-wise by the unit direction
                        // between them. For example, with a size of (1, 0.5) and another unit 0.8
                        // away, the extent is 1 horizontally (1 > 0.64, hit) but 0.5 vertically
                        // (0.25 < 0.64, no hit).
                        Vector2 diff = unit.Position + unit.CollisionOffset - checkPos;
                        float side = diff.LengthSquared();

                        Vector2 normal = diff;
                        normal.Normalize();
                        Vector2 ellipseExtent = normal * COLLISION_ELLIPSE_SIZE;

                        if (ellipseExtent.LengthSquared() > side)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Only local units in a net game send movement. A packet goes out whenever the position is
        /// marked dirty or the unit was still moving at the last send.
        /// </summary>
        private void UpdateNet()
        {
            if (!World.Instance.IsNetGame)
            {
                return;
            }

            if (IsRemote)
            {
                return;
            }

            if (m_bNetPosDirty || m_bNetActive)
            {
                // While avoiding a unit nothing is sent and the dirty flag is kept, so the
                // position goes out once the unit leaves AVOIDING_UNIT.
                if (m_mode != Modes.AVOIDING_UNIT)
                {
                    World.Instance.NetGameManager.SendMachines(NetPkt_UnitMove.Create(this, m_bWasMoving));
                    
                    m_bNetPosDirty = false;
                    
                    // Keeps sending every update while moving, then sends one more packet with
                    // m_bWasMoving false after stopping, which clears m_bNetActive.
                    m_bNetActive = m_bWasMoving;
                }
            }
        }

        /// <summary>
        /// Steps a remote unit toward m_netMovePos. It returns true only when the unit moved this
        /// frame and m_bNetActive is set.
        /// </summary>
        internal bool UpdateRemoteMovement(float dt)
        {
            // Don't move out of action mode while blocking movement
            if (!m_bNetMoving || m_bBlockRemoteMove)
            {
                return false;
            }

            // Incoming remote movement overrides local avoidance.
            if (m_mode == Modes.AVOIDING_UNIT)
            {
                AvoidUnitStop();
                ChangeMode(Modes.MOVING);
            }

            Vector2 moveDir = m_netMovePos - Position;
            float moveDist = moveDir.Length();
            // The normal step is 15% of player move speed per second. Knockback in ACTION mode
            // uses the knockback speed, but at least 5. For example, with speed 10 and dt 0.5 the
            // step is 0.75; if only 0.5 remains, the step is clamped to 0.5 so the unit lands
            // exactly, and the next call takes the arrival branch.
            float netMoveSpeed = m_archetype.m_playerMoveSpeed * .15f;

            if (m_mode == Modes.ACTION && m_netKnockbackSpeed > 0f)
            {
                netMoveSpeed = Math.Max(m_netKnockbackSpeed, 5f);
            }

            netMoveSpeed *= dt;

            bool bReturn = false;

            if (moveDist > 0f)
            {
                if (moveDist < netMoveSpeed)
                {
                    netMoveSpeed = moveDist;
                }

                // Normalizing after the clamp keeps the step length as clamped.
                moveDir /= moveDist;

                Position += moveDir * netMoveSpeed;
                RefreshTerrainType();

                if (m_physBody != null)
                {
                    // The physics body sits at the collision point, not at the sprite position.
                    m_physBody.Position = Position + CollisionOffset;
                }

                // A skull found for this unit is carried along with it.
                Skull skull = Skull.Find(this);
                if (skull != null)
                {
                    skull.Position = Position;
                }

                bReturn = m_bNetActive;
            }
            else
            {
                // Arrival branch. In async games the recorded end-of-action health is applied
                // here, after the visible movement has finished.
                if (ScreenPlayLevel.IsAsyncGame)
                {
                    // Health may be 254, so make this in byte
                    byte netHealth = AsyncTurnLog.Instance.GetRecordedActionEndHealth(this);
                    Vector2 netPos = AsyncTurnLog.Instance.GetRecordedActionEndPos(this);

                    // A recorded value of 254 makes the unit fall instead of taking damage. It
                    // falls away from the selected player unit if there is one, otherwise along
                    // its last move direction.
                    if (netHealth == 254)
                    {
                        Vector2 fallVec = m_lastMoveDir;
                        
                        Unit player = ScreenPlayLevel.GetPlayerSelectedUnit();
                        
                        if (player != null)
                        {
                            fallVec = Position - player.Position;    
                        }

                        if (m_physBody != null)
                        {
                            // A static Farseer body ignores velocity, so it is switched to dynamic
                            // before the fall velocity is set.
                            if (m_physBody.BodyType == BodyType.Static)
                            {
                                m_physBody.BodyType = BodyType.Dynamic;
                            }

                            m_physBody.LinearVelocity = fallVec;
                        }

                        ChangeMode(Modes.FALLING);
                    }
                    else if (netHealth != 255 && netHealth >= 0 && netHealth < Health)
                    {
                        // Runs only when the recorded health is lower than current health, and
                        // skips 255. The damage is the difference; for example, health 5 with a
                        // recorded 2 deals 3. The death state is captured first so a kill is
                        // credited only when this call takes the unit from alive to dead.
                        bool bIsDead = IsDead();

                        // applies the rest of the health as a final blow
                        Damage(Health - netHealth, m_lastAttackedByUnit);

                        if (!bIsDead && IsDead() && m_lastAttackedByUnit != null && m_lastAttackedByUnit.GetOwner() != null && m_lastAttackedByUnit.GetOwner().StatManager != null)
                        {
                            m_lastAttackedByUnit.GetOwner().StatManager.Add("Kills");

                            // A Shogun archetype victim also counts as a general kill for the
                            // attacker's owner.
                            if (GetArchetype() as UnitArchetype_Shogun != null)
                                m_lastAttackedByUnit.GetOwner().StatManager.Add("GeneralKills");
                        }
                    }
                }

                // Clearing m_bNetMoving makes later calls return false at the top until a new net
                // move arrives.
                m_bNetMoving = false;
                m_netKnockbackSpeed = 0f;
                bReturn = false;
            }

            return bReturn;
        }

        #endregion

        #region Physics Collision

        /// <summary>
        /// Finds the unit from the body's current contact list, not from a ray cast. The first
        /// contact whose other body carries a Unit wins, and the point is the manifold's local
        /// point moved into world space by this body's transform.
        /// </summary>
        private Unit PhysicsFindUnitIntersection(Vector2 start, Vector2 end, out Vector2 intersect)
        {
            ContactEdge contacts = m_physBody.ContactList;

            while (contacts != null)
            {
                Unit other = contacts.Other.UserData as Unit;
                if (other != null)
                {
                    FarseerPhysics.Common.Transform xf;
                    m_physBody.GetTransform(out xf);
                    intersect = FarseerPhysics.Common.MathUtils.Multiply(ref xf, contacts.Contact.Manifold.LocalPoint);
                    return other;
                }

                contacts = contacts.Next;
            }
            intersect = Vector2.Zero;
            return null;
        }

        private Unit FindUnitIntersection(Vector2 start, Vector2 end, out Vector2 intersect)
        {
            // When a physics world exists, intersections come from Farseer contacts; the ellipse
            // search below runs only without one.
            if (AngelXNA.Physics.World != null)
            {
                return PhysicsFindUnitIntersection(start, end, out intersect);
            }

            ReadOnlyCollection<Unit> units = ((TerritoryMap)Map.Instance.CurrentPage).AllUnits;
            for (int index = 0; index < units.Count; index++)
            {
                Unit unit = units[index];
                if (unit != null && unit != this && !unit.IsDead())
                {
                    // A unit inside a wall can be hit only by units of the same owner.
                    if (unit.m_owner == m_owner || !unit.IsInWall)
                    {
                        Vector2 diff = unit.Position + unit.CollisionOffset - start;
                        float diffLenSq = diff.LengthSquared();

                        // Units whose collision point is more than 6 from start (squared 36) are
                        // skipped before the costlier ellipse test.
                        float maxDist = 6f;
                        if (diffLenSq > maxDist * maxDist)
                        {
                            continue;
                        }

                        BoundingEllipse ellipse = new BoundingEllipse(unit.Position, COLLISION_ELLIPSE_SIZE.X, COLLISION_ELLIPSE_SIZE.Y);

                        Vector2 posIntersect1 = Vector2.Zero;
                        Vector2 posIntersect2 = Vector2.Zero;
                        if (ellipse.LineIntersect(start, end, out posIntersect1, out posIntersect2))
                        {
                            Vector2 diff2 = posIntersect2 - start;
                            // Of the two crossings, the one farther from start is returned. For
                            // example, crossings at 1 and 3 units along the line give the point 3
                            // units away.
                            if (diff2.LengthSquared() > (posIntersect1 - start).LengthSquared())
                            {
                                intersect = posIntersect2;
                            }
                            else
                            {
                                intersect = posIntersect1;
                            }
                            return unit;
                        }

                    }
                }
            }

            intersect = Vector2.Zero;
            return null;
        }

        /// <summary>
        /// Before disabling the body, each contact with another unit's sensor fixture is passed to
        /// OnAvoidSensorSeparation, so avoidance sees the separation before the contacts go away
        /// with the body.
        /// </summary>
        public void SuspendPhysics()
        {
            if (m_physBody == null)
            {
                return;
            }

            ContactEdge contact = m_physBody.ContactList;
            while (contact != null)
            {
                // Takes fixture A unless it carries no Unit or carries this unit; then it takes
                // fixture B.
                Fixture unitFixture = contact.Contact.FixtureA;
                Unit unitA = contact.Contact.FixtureA.UserData as Unit;
                if (unitA == null || unitA == this)
                {
                    unitA = contact.Contact.FixtureB.UserData as Unit;
                    unitFixture = contact.Contact.FixtureB;
                }

                if (unitA != null)
                {
                    if (unitFixture.IsSensor)
                    {
                        // Uses the first fixture of the other unit's avoid sensor body and of this
                        // body, so both must have at least one fixture.
                        OnAvoidSensorSeparation(unitA.m_avoidSensorBody.FixtureList[0], m_physBody.FixtureList[0]);
                    }
                }

                contact = contact.Next;
            }

            m_physBody.Enabled = false;
        }

        public void UnsyncPhysics()
        {
            // Only clears the flag, which other code reads; the body is not moved here.
            m_bSyncPhysics = false;
        }

        public void SyncPhysics()
        {
            m_bSyncPhysics = true;
            if (m_physBody != null)
            {
                // Snaps the body to the current collision point immediately when syncing resumes.
                m_physBody.Position = Position + CollisionOffset;
            }
        }

        public void ResumePhysics()
        {
            // Dead units stay disabled. The body is placed at the collision point before enabling
            // so it does not come back at a stale position.
            if (m_physBody != null && !IsDead())
            {
                m_physBody.Position = Position + CollisionOffset;
                m_physBody.Enabled = true;
            }
        }

        /// <summary>
        /// True when any contact with another unit's solid fixture is currently touching. Sensor
        /// fixtures on the other unit are ignored.
        /// </summary>
        private bool IsInContactWithUnit()
        {
            if (m_physBody == null)
            {
                return false;
            }

            ContactEdge contact = m_physBody.ContactList;
            while (contact != null)
            {
                Fixture unitFixture = contact.Contact.FixtureA;
                Unit unitA = contact.Contact.FixtureA.UserData as Unit;
                if (unitA == null || unitA == this)
                {
                    unitA = contact.Contact.FixtureB.UserData as Unit;
                    unitFixture = contact.Contact.FixtureB;
                }

                if (unitA != null && unitA != this && !unitFixture.IsSensor)
                {
                    if (contact.Contact.IsTouching())
                    {
                        return true;
                    }
                }

                contact = contact.Next;
            }

            return false;
        }

        /// <summary>
        /// Applies only to local units that have no owner or a player owner, during round play and
        /// outside buildings. Unlike IsInContactWithUnit, it returns true only when a world
        /// manifold point lies inside both fixtures, meaning the shapes overlap rather than merely
        /// touch.
        /// </summary>
        public bool IsInContactWithUnitAndOverlapsAny()
        {
            if (m_physBody == null || IsRemote)
            {
                return false;
            }

            UnitOwner owner = GetOwner();

            if (owner != null && !(owner is UnitOwner_Player))
            {
                return false;
            }

            if (ScreenPlayLevel.RoundMode() != ScreenPlayLevel.Mode.ROUND_PLAY)
            {
                return false;
            }

            if (m_insideBldg != null)
            {
                return false;
            }

            ContactEdge contact = m_physBody.ContactList;
            while (contact != null)
            {
                Fixture unitFixture = contact.Contact.FixtureA;
                Unit unitA = contact.Contact.FixtureA.UserData as Unit;

                if (unitA == null || unitA == this)
                {
                    unitA = contact.Contact.FixtureB.UserData as Unit;
                    unitFixture = contact.Contact.FixtureB;
                }

                if (unitA != null && unitA != this && !unitFixture.IsSensor)
                {
                    if (contact.Contact.IsTouching())
                    {
                        Vector2 normal; FixedArray2<Vector2> pts;
                        contact.Contact.GetWorldManifold(out normal, out pts);
                        Vector2 fudgePoint = 0.04f * Vector2.One;

                        Vector2 pt1 = pts[0];
                        // Each of the two manifold points is tested against both fixtures; either
                        // one passing is enough.
                        if (contact.Contact.FixtureA.TestPoint(ref pt1) && contact.Contact.FixtureB.TestPoint(ref pt1))
                        {
                            return true;
                        }

                        Vector2 pt2 = pts[1];
                        if (contact.Contact.FixtureA.TestPoint(ref pt2) && contact.Contact.FixtureB.TestPoint(ref pt2))
                        {
                            return true;
                        }
                    }
                }
                contact = contact.Next;
            }

            return false;
        }

        /// <summary>
        /// Debug overlay that draws a small yellow box (±0.04 on each axis) at both world manifold
        /// points of every touching contact with another unit's solid fixture.
        /// </summary>
        public void DrawUnitUnitContactPoints()
        {
            if (m_physBody == null)
            {
                return;
            }

            ContactEdge contact = m_physBody.ContactList;
            while (contact != null)
            {
                Fixture unitFixture = contact.Contact.FixtureA;
                Unit unitA = contact.Contact.FixtureA.UserData as Unit;
                if (unitA == null || unitA == this)
                {
                    unitA = contact.Contact.FixtureB.UserData as Unit;
                    unitFixture = contact.Contact.FixtureB;
                }

                if (unitA != null && unitA != this && !unitFixture.IsSensor)
                {
                    if (contact.Contact.IsTouching())
                    {
                        Vector2 normal; FixedArray2<Vector2> pts;
                        contact.Contact.GetWorldManifold(out normal, out pts);
                        Vector2 fudgePoint = 0.04f * Vector2.One;

                        Overlay.Instance.DrawBox2D(pts[0] - fudgePoint, pts[0] + fudgePoint, Color.Yellow);
                        Overlay.Instance.DrawBox2D(pts[1] - fudgePoint, pts[1] + fudgePoint, Color.Yellow);
                    }
                }
                contact = contact.Next;
            }
        }


        /// <summary>
        /// Moves the body with an impulse equal to the whole displacement newPos - Position, after
        /// zeroing velocity, so the impulse alone sets the motion. Blocking contacts turn that
        /// displacement into a slide along the contact.
        /// </summary>
        public bool PhysicsMoveUnit(Vector2 newPos, bool bTestMoveLeft, bool bIgnoreCharacterCollision)
        {
            Vector2 moveDir = newPos - Position;
            Vector2 moveDirNorm = Vector2.Normalize(moveDir);

            m_physBody.LinearVelocity = Vector2.Zero;

            bool bMove = true;

            if (m_moveRadiusJoint != null)
            {
                // make sure we don't exceed the max length
                float maxDistance = 0.9f * m_moveRadiusJoint.MaxLength;
                if ((m_startMovePos - Position).LengthSquared() > maxDistance * maxDistance)
                {
                    bMove = false;
                }
            }

            Vector2 totalMove = Vector2.Zero;
            float moveLength = 0f;
            int renormalize = 0;

            ContactEdge contactEdge = m_physBody.ContactList;
            while (bMove && contactEdge != null)
            {
                // Sensors, the start-position body and contacts not yet touching never block.
                if (contactEdge.Contact.FixtureA.IsSensor || contactEdge.Contact.FixtureB.IsSensor ||
                   contactEdge.Contact.FixtureA.Body == m_startPosBody || contactEdge.Contact.FixtureB.Body == m_startPosBody ||
                   !(contactEdge.Contact.IsTouching()))
                {
                    contactEdge = contactEdge.Next;
                    continue;
                }

                Unit unitA = contactEdge.Contact.FixtureA.UserData as Unit;
                Unit unitB = contactEdge.Contact.FixtureB.UserData as Unit;

                if (unitA != null && unitB != null)
                {
                    // Unit contacts never block when both owners share a SpiritWallMgr or the
                    // other unit is not in a wall. Only in-wall units of another spirit wall group
                    // stop this unit.
                    bool bAllowGhost = unitB.m_owner != null && unitA.m_owner != null && unitB.m_owner.SpiritWallMgr == unitA.m_owner.SpiritWallMgr;

                    if ((unitA == this && (bAllowGhost || !unitB.IsInWall)) ||
                        (unitB == this && (bAllowGhost || !unitA.IsInWall)))
                    {
                        contactEdge = contactEdge.Next;
                        continue;
                    }
                }

                Vector2 normal; FixedArray2<Vector2> points;
                contactEdge.Contact.GetWorldManifold(out normal, out points);

                Vector2 diff = Position + CollisionOffset - points[0];
                // The normal is flipped as needed so it points from the contact toward this unit.
                if (Vector2.Dot(diff, normal) < 0f)
                {
                    normal = -normal;
                }

                // Only contacts the move pushes into are handled. The move is projected onto the
                // contact tangent. For example, a normal (-1,0) and a move (1,1) give perp (0,1)
                // and len 1, so the slide is (0,1) and the part going into the wall is removed.
                if (Vector2.Dot(normal, moveDirNorm) < 0f)
                {
                    Vector2 perp = new Vector2(normal.Y, -normal.X);
                    float len = Vector2.Dot(perp, moveDir);
                    // The first blocking contact is always taken, even with a negative length.
                    // After that, the tangent with the largest signed length replaces it.
                    if (renormalize == 0 || len > moveLength)
                    {
                        moveLength = len;
                        perp *= len;
                        totalMove = perp;
                        ++renormalize;
                    }
                }

                contactEdge = contactEdge.Next;
            }

            if (renormalize > 0)
            {
                moveDir = totalMove;
            }

            m_physBody.ApplyLinearImpulse(moveDir, m_physBody.Position);

            // m_bIsPhysMoving is not updated here, so the caller gets its value from before this
            // impulse acts.
            return m_bIsPhysMoving;
        }
        #endregion

        #region Fall From Heights

        [ExcludeFromSerializationAttribute(), Browsable(false), XmlIgnore()]
        public bool FellToDeath
        {
            get { return m_bFellToDeath; }
        }

        #endregion

        #region Knockback

        /// <summary>
        /// Set by AddImpulse and ApplyForce on local units, and cleared by ResetDynamics.
        /// </summary>
        [Browsable(false), XmlIgnore(), ExcludeFromSerializationAttribute()]
        public bool HasImpulse
        {
            get { return m_bHasImpulse; }
        }

        /// <summary>
        /// During async turn playback the impulse is not simulated. The unit is instead sent as a
        /// net move to its recorded end position, carrying the impulse length. Remote units ignore
        /// impulses; local ones scale them by the current terrain's impulse multiplier.
        /// </summary>
        public void AddImpulse(Vector2 impulse)
        {
            if (m_physBody == null)
            {
                return;
            }

            if (ScreenPlayLevel.IsAsyncGame && AsyncTurnLog.Instance.HasTurnPlayback)
            {
                Vector2 netPos = AsyncTurnLog.Instance.GetRecordedActionEndPos(this);
                HandleNetMove(netPos, Vector2.Zero, false, impulse.Length());
                return;
            }
            else if (!IsRemote)
            {
                impulse *= Terrain.GetImpulseMultiplier(m_terType);
                m_physBody.ApplyLinearImpulse(impulse, m_physBody.Position);
                m_bHasImpulse = true;
            }
        }

        /// <summary>
        /// Follows the same rules as AddImpulse, but passes -1 to HandleNetMove during playback and
        /// scales by the terrain force multiplier.
        /// </summary>
        public void ApplyForce(Vector2 force)
        {
            if (m_physBody == null)
            {
                return;
            }

            if (ScreenPlayLevel.IsAsyncGame && AsyncTurnLog.Instance.HasTurnPlayback)
            {
                Vector2 netPos = AsyncTurnLog.Instance.GetRecordedActionEndPos(this);
                HandleNetMove(netPos, Vector2.Zero, false, -1f);
                return;
            }
            else if (!IsRemote)
            {
                force *= Terrain.GetForceMultiplier(m_terType);
                m_physBody.ApplyForce(force);
                m_bHasImpulse = true;
            }
        }

        public void ResetDynamics()
        {
            // The thorn damage flag is cleared only when an impulse or force had been applied
            // since the last reset.
            if (m_bHasImpulse)
            {
                m_hasThornDamageApplied = false;

                m_bHasImpulse = false;
            }

            if (m_physBody != null)
            {
                // Velocity is zeroed as well as calling the body's own ResetDynamics.
                m_physBody.LinearVelocity = Vector2.Zero;
                m_physBody.ResetDynamics();
            }
        }

        /// <summary>
        /// Knockback is refused when the target is in a wall, haunting a building, bound or in
        /// stone form, when its archetype fully resists knockback, or when this unit's archetype
        /// has no attack impulse.
        /// </summary>
        public bool CanKnockback(Unit target)
        {
            if (target == null)
            {
                return false;
            }

            // Motionless targets cannot be knocked back
            if (target.IsInWall
                || target.m_hauntingBldg != null
                || m_archetype.m_attackImpulseMax <= 0f
                || UnitFX.HasFX(UnitFX.FXType.Bind, target)
                || UnitFX.HasFX(UnitFX.FXType.StoneForm, target)
                || target.m_archetype.m_attackImpulseReduce <= 0f)
            {
                return false;
            }

            // A Shogun at 2 health or less cannot knock back a target that has Lightning Shield.
            if (m_archetype is UnitArchetype_Shogun && Health <= 2 && UnitFX.HasFX(UnitFX.FXType.LightningShield, target))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The AI uses knockback only on Normal difficulty, and only when the influence map scores
        /// the target's collision position at 2 or more for terrain damage.
        /// </summary>
        public bool CanAIKnockback(Unit target)
        {
            if (target == null)
            {
                return false;
            }

            TBSOptionsCampaign.DifficultyType difficulty = TBSOptionsCampaign.Instance.Difficulty;

            return difficulty == TBSOptionsCampaign.DifficultyType.Normal && CanKnockback(target) && InfluenceMapManager.Instance.GetTerrainDamageValue(target.CollisionPosition) >= 2;
        }

        #endregion

        #region Movement

        /// <summary>
        /// When the physics body is enabled, the move is handed to PhysicsMoveUnit. Otherwise the
        /// target is tested for collision and slid along walls. When not blocked, it is limited to
        /// m_moveLeft around m_startMovePos if bTestMoveLeft is set. Returns true when the move was
        /// not blocked.
        /// </summary>
        public bool MoveUnit(Vector2 newPos, bool bTestMoveLeft, bool bIgnoreCharacterCollision)
        {
            if (m_physBody != null && m_physBody.Enabled)
            {
                return PhysicsMoveUnit(newPos, bTestMoveLeft, bIgnoreCharacterCollision);
            }

            Color terrainColor;
            // Terrain is sampled at the target here and re-sampled if a slide changes the target.
            Terrain.Types terType = ((TerritoryMap)Map.Instance.CurrentPage).TestTerrain(newPos + CollisionOffset, out terrainColor);
            bool bNoSlide = false;
            bool hit = CheckCollision(newPos, bIgnoreCharacterCollision, out bNoSlide);

            //Attempt Slide
            if (hit && !bNoSlide)
            {
                Vector2 dir = newPos - Position, collisionNormal;
                float mag = dir.Length();

                //Check for vertex collisions before moving the vector
                if (mag > 0 && Map.Instance.CurrentPage.GetCollisionNormal(m_archetype, newPos + CollisionOffset,
                    COLLISION_RADIUS_WORLD, out collisionNormal))
                {
                    Vector2 movementDir = dir / mag;
                    // The tangent is flipped to point the same way as the move, so the slide keeps
                    // the move's general direction.
                    Vector2 perp = new Vector2(-collisionNormal.Y, collisionNormal.X);

                    if (Vector2.Dot(perp, movementDir) < 0f)
                        perp = -perp;

                    //make the movement vector parallel to the wall
                    newPos = Position + ((Vector2.Dot(dir, perp) * perp) + collisionNormal * SELECT_SIZE_TIME);

                    //Check intersection with line segment - dont go through walls
                    Vector2 collision;
                    if (Map.Instance.CurrentPage.GetLineCollision(m_archetype, Position + CollisionOffset,
                        newPos + CollisionOffset, out collision))
                    {
                        // If the slide would cross a wall segment, it is shortened to end just
                        // before the crossing point, unless the crossing is already within that
                        // margin.
                        float lineMinLength = (collision - (Position + CollisionOffset)).Length();

                        if (lineMinLength > Constants.ONEHUNDREDTH)
                            newPos = Position +
                                     ((lineMinLength - Constants.ONEHUNDREDTH) * perp +
                                      collisionNormal * SELECT_SIZE_TIME);
                    }

                    //check new position for collisions
                    if (CheckCollision(newPos, bIgnoreCharacterCollision, out bNoSlide))
                    {
                        hit = true;
                    }
                    else
                    {
                        // The terrain is re-sampled at the slid position so the terrain change
                        // below uses the final spot.
                        terType = ((TerritoryMap)Map.Instance.CurrentPage).TestTerrain(newPos + CollisionOffset, out terrainColor);
                        hit = false;
                    }
                }
                else
                {
                    // Zero-length moves and hits with no wall normal cannot slide.
                    hit = true;
                }
            }

            if (!hit)
            {
                ChangeTerrainType(terType);

                Vector2 moveDir = newPos - Position;
                float moveDist = moveDir.Length();
                if (moveDist > 0f)
                {
                    // Zero-length moves leave the last move direction as it was; it is reused as a
                    // fall direction elsewhere in this file.
                    m_lastMoveDir = moveDir;
                }

                if (bTestMoveLeft)
                {
                    Vector2 diff = newPos - m_startMovePos;
                    float diffDist = diff.Length();
                    // A target beyond the remaining radius is clamped to where the step leaves the
                    // circle around m_startMovePos. If no crossing is found, Position stays
                    // unchanged but the call still reports success.
                    if (diffDist > m_moveLeft)
                    {
                        Vector2 out0;
                        if (MathUtil.IntersectLineSegCircle(Position, moveDir, m_startMovePos, m_moveLeft, out out0))
                        {
                            Position = out0;
                        }
                    }
                    else
                    {
                        Position = newPos;
                    }
                }
                else
                {
                    Position = newPos;
                }
            }

            if (m_physBody != null)
            {
                // The body is re-placed even when the move was blocked, so it matches Position on
                // every non-physics path.
                m_physBody.Position = Position + CollisionOffset;
            }

            return !hit;
        }

        /// <summary>
        /// Inside a building, the building's own terrain type applies. With no page, terrain is
        /// NORMAL.
        /// </summary>
        private Terrain.Types TestTerrain()
        {
            if (m_insideBldg != null)
            {
                return m_insideBldg.GetTerrainType();
            }

            if (Map.Instance.CurrentPage == null)
            {
                return Terrain.Types.NORMAL;
            }

            Color terrainColor;
            Terrain.Types terType = ((TerritoryMap)Map.Instance.CurrentPage).TestTerrain(Position + CollisionOffset, out terrainColor);
            // A remote net unit not inside a building keeps its current terrain when the sample
            // reads building, so for remote units building terrain comes only from m_insideBldg.
            if (World.Instance.IsNetGame && IsRemote && Terrain.IsBuilding(terType))
            {
                if (m_insideBldg == null)
                {
                    return m_terType;
                }
            }

            return terType;
        }

        public void RefreshTerrainType()
        {
            RefreshTerrainType(false);
        }

        public void RefreshTerrainType(bool bForcePosUpdate)
        {
            // The body is moved 1000 units away and back. The net position is unchanged, but both
            // assignments go through the body's position setter.
            if (bForcePosUpdate && m_physBody != null)
            {
                m_physBody.Position = m_physBody.Position - Vector2.One * 1000f;
                m_physBody.Position = m_physBody.Position + Vector2.One * 1000f;
            }

            ChangeTerrainType(TestTerrain());
        }

        protected void ChangeTerrainType(Terrain.Types newType)
        {
            // Terrain is frozen while the unit is selected in ACTION mode, so no Enter or Exit
            // hooks fire then.
            if (m_mode == Modes.ACTION && m_bSelected)
            {
                return;
            }

            if (m_terType != newType)
            {
                // The old terrain's Exit runs before the new one's Enter. AllTypes is indexed by
                // enum value, so its order must match Terrain.Types.
                Terrain.AllTypes[(int)m_terType].Exit(this);
                m_terType = newType;
                Terrain.AllTypes[(int)m_terType].Enter(this);
            }
        }

        #endregion

        #region Miss Percent Bubble

        /// <summary>
        /// Shows this unit's hit chance as 100 minus the miss percent, either against the given
        /// targeter or for itself when targeter is null. Nothing is shown when the miss percent is
        /// 0.
        /// </summary>
        public void UpdateMissBubble(Unit targeter)
        {
            int missPct = targeter != null ? targeter.GetMissPercent(this) : GetMissPercentSelf();
            if (missPct == 0)
            {
                return;
            }

            // Integer division picks the label in tens. For example, a 30% miss gives 70/10 = 7,
            // and a 25% miss gives 75/10 = 7 as well.
            m_missPctBubble.Text = s_percentages[(100 - missPct) / 10];

            if (m_mode == Modes.TARGET_SELECT ||
                (targeter != null && targeter.m_mode == Modes.TARGET_SELECT))
            {
                // During target selection the bubble stays until removed (-1); otherwise it lasts
                // 1.5 seconds.
                m_missPctBubble.Duration = -1f;
            }
            else
            {
                m_missPctBubble.Duration = 1.5f;
            }

            if (m_missPctBubble.Layer == null)
            {
                // The first show adds the bubble to the PlayerScroll layer. Later shows only
                // rewrite its label text.
                World.Instance.Add(m_missPctBubble, "PlayerScroll");
            }
            else
            {
                m_missPctBubble.TextLabel.Clear();
                m_missPctBubble.TextLabel.AddText(m_missPctBubble.Text);
            }
        }

        public void RemoveMissBubble()
        {
            if (m_missPctBubble.Layer != null && !m_missPctBubble.IsComplete)
            {
                // Instead of removing the bubble directly, a tiny duration lets it complete on its
                // own update.
                m_missPctBubble.Duration = 0.01f;
            }
        }

        #endregion
        #region Player control

        /// <summary>
        /// Handles stick movement for an executing order. Returns true when the input was used,
        /// including when the only response is the out-of-moves error.
        /// </summary>
        protected bool UpdatePlayerMove(float dt)
        {
            if (!IsExecutingOrder || ScreenPlayLevel.IgnoreLeftStickDirection())
            {
                // Without an executing order or with the stick ignored, the building push timer
                // resets so a later push starts from zero.
                m_moveThruBldgPushTime = 0f;
                return false;
            }

            bool bMoved = false;

            // Building entry handling, including the push delay, takes over the frame and blocks
            // normal movement.
            if (TestMoveIntoBldg(dt, true))
            {
                return false;
            }

            Vector2 moveDir = this.GetMoveStickDirection();

            // Stick input with a squared length of 1e-3 or less counts as no input.
            if (moveDir.LengthSquared() > 1e-3f)
            {
                if (m_moveLeft < 1e-3f)
                {
                    ErrorMsgNoMove(true);
                    bMoved = true;
                }
                else
                {
                    if (m_boid.IsMoving)
                    {
                        // Stick control stops any boid path movement first.
                        m_boid.Stop();
                    }

                    if (m_physBody != null && m_physBody.Enabled)
                    {
                        // The physics path passes a displacement of speed without dt, because
                        // PhysicsMoveUnit turns the displacement into an impulse. It counts as
                        // moved no matter the result.
                        Vector2 physMoveDir = Position + moveDir * m_archetype.m_playerMoveSpeed;
                        MoveUnit(physMoveDir, true, true);
                        bMoved = true;
                    }
                    else
                    {
                        // The non-physics path takes a dt-scaled step and collides with other
                        // units.
                        Vector2 newPos = Position + moveDir * (m_archetype.m_playerMoveSpeed * dt);
                        bMoved = MoveUnit(newPos, true, false);
                    }
                }
            }

            return bMoved;
        }

        /// <summary>
        /// Returns true when building handling takes over this frame, either entering a building or
        /// waiting out the push delay. Units of a remote net player are never handled here.
        /// </summary>
        public bool TestMoveIntoBldg(float dt, bool bIgnoreWhileMoving)
        {
            if (World.Instance.IsNetGame && m_owner.NetGamer != null && !m_owner.NetGamer.IsLocal)
            {
                return false;
            }

            // Test if we need to move out of a building
            ContactEdge edge = null;
            bool bContacting = false;

            // A unit inside a building, unless haunting, leaves it when its body no longer
            // contacts that building or when it wants to move while bIgnoreWhileMoving is set.
            if (m_insideBldg != null)
            {
                if (m_actionType != UnitAction.Types.HAUNT)
                {
                    edge = m_physBody.ContactList;

                    while (edge != null && !bContacting)
                    {
                        BuildingHauntable currBldg = edge.Other.UserData as BuildingHauntable;
                        bContacting = currBldg == m_insideBldg;
                        edge = edge.Next;
                    }

                    if (!bContacting)
                    {
                        m_touchingBldg = null;
                    }

                    if (!bContacting || (bIgnoreWhileMoving && WantsToMove()))
                    {
                        InsideBuilding = null;
                        return false;
                    }
                }
            }
            else if (m_touchingBldg != null)
            {
                // Forgets m_touchingBldg once the body no longer contacts it.
                edge = m_physBody.ContactList;

                while (edge != null && !bContacting)
                {
                    BuildingHauntable currBldg = edge.Other.UserData as BuildingHauntable;
                    if (currBldg != null)
                    {
                        bContacting = currBldg == m_touchingBldg;
                    }

                    edge = edge.Next;
                }

                if (!bContacting)
                {
                    m_touchingBldg = null;
                }
            }

            if (bIgnoreWhileMoving && WantsToMove())
            {
                return false;
            }

            BuildingHauntable bldg = null;

            // Looks for the first touching contact with a building; that building is kept only if
            // the conditions below accept it.
            if (m_physBody != null)
            {
                edge = m_physBody.ContactList;
            }

            while (edge != null && bldg == null)
            {
                if (edge.Other != null && edge.Contact.IsTouching())
                {
                    BuildingHauntable currBldg = edge.Other.UserData as BuildingHauntable;
                    if (currBldg != null)
                    {
                        Fixture fixture = edge.Contact.FixtureA;
                        // Picks the fixture that belongs to the building's body rather than this
                        // unit's.
                        if (fixture.Body != edge.Other)
                        {
                            fixture = edge.Contact.FixtureB;
                        }

                        // Only the building's sensor fixture counts, and only when its haunt
                        // position is within m_moveLeft of the start point. For example, with a
                        // start at (0,0) and a haunt position at (3,4), the distance is 5, so a
                        // unit with 4 moves left cannot enter.
                        if (!fixture.IsSensor)
                        {
                            currBldg = null;
                        }
                        else if ((m_startMovePos + CollisionOffset - currBldg.GetHauntPosition()).Length() > m_moveLeft)
                        {
                            currBldg = null;
                        }
                    }

                    bldg = currBldg;
                }
                edge = edge.Next;
            }

            if (bldg != null)
            {
                // A building occupied by another unit is skipped.
                if (!bldg.IsOccupied || bldg.Occupier == this)
                {
                    // Player input must push into the building for longer than
                    // PLAYER_PUSH_BLDG_DELAY. Until then the timer accumulates and true is still
                    // returned, which holds the unit in place.
                    if (!bIgnoreWhileMoving || m_moveThruBldgPushTime > PLAYER_PUSH_BLDG_DELAY)
                    {
                        m_moveThruBldgPushTime = 0f;

                        InsideBuilding = bldg;
                        ChangeMode(Modes.MOVING_INTO_BLDG);
                    }
                    else
                    {
                        m_moveThruBldgPushTime += dt;
                    }

                    return true;
                }
            }

            m_moveThruBldgPushTime = 0f;
            return false;
        }

        /// <summary>
        /// Each frame, slides the unit toward the building's haunt position and decides when to
        /// return to MOVING mode.
        /// </summary>
        protected void UpdateMoveIntoBldg(float dt)
        {
            if (m_insideBldg == null)
            {
                // no valid building to move into, exit
                ChangeMode(Modes.MOVING);
            }
            else
            {
                bool bReachedTarget = false;
                Vector2 moveDir = m_insideBldg.GetHauntPosition() - (Position + CollisionOffset);
                float moveDist = moveDir.Length();

                if (moveDist > 0f)
                {
                    moveDir /= moveDist;
                }
                else
                {
                    bReachedTarget = true;
                }

                // The slide runs at 15% of player speed and is clamped so it never passes the
                // haunt position.
                float moveAmount = m_archetype.m_playerMoveSpeed * .15f * dt;

                // Clamp the move if it would put us past our intended destination
                if (moveAmount > moveDist)
                {
                    moveAmount = moveDist;
                    bReachedTarget = true;
                }

                Position += moveDir * moveAmount;

                if (m_physBody != null)
                {
                    m_physBody.Position = Position + CollisionOffset;
                    // The avoid sensor body follows the physics body, so avoidance matches the new
                    // spot.
                    m_avoidSensorBody.Position = m_physBody.Position;
                }

                // AI units, remote units in async games and player units following a boid path
                // while executing an order finish as soon as the boid is moving.
                bool bBoidMoving = ((m_owner is UnitOwner_AI) || (ScreenPlayLevel.IsAsyncGame && m_owner.IsRemote))
                    || ((m_owner is UnitOwner_Player) && !m_owner.IsRemote && IsExecutingOrder && m_boid.IsMoving);

                if (bBoidMoving)
                {
                    if (m_boid.IsMoving && IsExecutingOrder)
                    {
                        bReachedTarget = true;
                    }
                }
                else if (IsPlayerControlled && m_owner is UnitOwner_Player)
                {
                    // Stick-driven player units stay until they have reached the haunt position
                    // and the stick has been held past PLAYER_PUSH_BLDG_DELAY. Releasing the
                    // stick, or not yet being there, resets the timer.
                    if (bReachedTarget)
                    {
                        if (GetMoveStickDirection().LengthSquared() > 1e-6f)
                        {
                            m_moveThruBldgPushTime += dt;
                        }
                        else
                        {
                            m_moveThruBldgPushTime = 0f;
                        }
                    }
                    else
                    {
                        m_moveThruBldgPushTime = 0f;
                    }

                    bReachedTarget = m_moveThruBldgPushTime > PLAYER_PUSH_BLDG_DELAY;
                }

                if (bReachedTarget)
                {
                    m_bMoveIntoBldgCollision = false;
                    ChangeMode(Modes.MOVING);
                }
            }

            // The terrain is refreshed on every call, including the call that leaves for MOVING
            // mode.
            ChangeTerrainType(TestTerrain());
        }

        #endregion
    }
}
