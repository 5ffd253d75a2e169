/*
 * Moves a Unit across the navigation map with steering. Each move request cancels any pending
 * search and resets stuck tracking. It then builds an A* heuristic for the kind of destination and
 * sends it with the single reused Path to the Pathfinder. Update copies the unit's collision point
 * into the boid and runs the base steering step. In GOTO mode it also hands a finished path to the
 * follow-path behavior, keeps the unit within its remaining move radius and flags it as stuck when
 * it barely moves. Any change in position is written back through MoveUnit.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AngelXNA;
using AngelXNA.AI;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;

namespace TBS
{
    public class TBSSteeringBoid : SteeringBoid
    {
        // Stuck detection tolerances
        private const float AI_MOVELEFT_TOLERANCE = 1.0f;
        /// <summary>
        /// Extra distance past MoveLeft allowed before a followed path is cut off: AI 1.0, player
        /// 0.5, async scripts 5.
        /// </summary>
        private const float PLAYER_MOVELEFT_TOLERANCE = 0.5f;
        private const float ASYNC_MOVELEFT_TOLERANCE = 5f;
        /// <summary>
        /// How many waypoints may lie outside the move radius before PathWithinRadius rejects a
        /// path; async scripts get six instead of three.
        /// </summary>
        private const int MOVELEFT_OUTSIDE_WAYPOINTS_ALLOWED = 3;
        private const int MOVELEFT_OUTSIDE_WAYPOINTS_ALLOWED_ASYNC = 6;
        /// <summary>
        /// Seconds a unit may stay within the stuck tolerance before IsStuck becomes true.
        /// </summary>
        private const float AI_STUCK_TIME = 1.5f;
        private const float PLAYER_STUCK_TIME = 1.0f;
        /// <summary>
        /// Squared value, so a unit must leave a 3-unit circle around m_stuckPos to count as
        /// moving.
        /// </summary>
        private const float STUCK_TOLERANCE_SQR = 9f;

        public enum Mode
        {
            /// <summary>
            /// NONE is idle; in GOTO, Update follows the path and runs stuck detection.
            /// </summary>
            NONE,
            GOTO,
        }

        /// <summary>
        /// Starts true because the public constructor registers the boid with SteeringBoidManager,
        /// which keeps the Enabled setter's change check consistent.
        /// </summary>
        protected bool m_bEnabled = true;
        protected SteeringBehavior_FollowPath m_steerFollowPath = new SteeringBehavior_FollowPath();
        protected SteeringBehavior_Avoid m_steerAvoid = new SteeringBehavior_Avoid();
        protected int m_curNavGridNodeID = -1;
        
        protected Mode m_mode = Mode.NONE;
        /// <summary>
        /// Last requested destination; the move methods ignore a repeated request for the same
        /// spot.
        /// </summary>
        protected Vector2 m_targetPos;
        /// <summary>
        /// One TBSPath per boid, reused by every request; its Status drives FollowPath, HasPath and
        /// the early returns.
        /// </summary>
        protected Path m_path;
        protected INavigationSearchSpace m_map; // should be set

        // Stuck detection
        private bool m_bStuck = false;
        private Vector2 m_stuckPos; // pos the boid is at when when starts detecting for stuck state
        private float m_stuckTimer = 0f; // accumulates the amount of time the stuck AABB has remained fixed

        // Running idle animation intensity: 0 (fully idle), (+/-)2 (fully running as represented by x = +running/-negativeRunning, y = idle)
        private Vector2 m_animDir;

        /// <summary>
        /// Private so that every boid has an owning Unit and a path.
        /// </summary>
        private TBSSteeringBoid()
        {
        }

        public TBSSteeringBoid(Unit u)
        {
            this.Owner = u;

            m_steerAvoid.MinAvoidDist = 6f;

            // These are starting values only; UpdateMoveSpeed overwrites the arrival distances and
            // slowdown on every move request.
            m_steerFollowPath.GoalArrivalDistance = 0.1f;
            m_steerFollowPath.WaypointArrivalDistance = Unit.COLLISION_ELLIPSE_SIZE.X * 0.33f * 1.3f;   // calibrated on 4/28 - robably change for pathing
            m_steerFollowPath.GoalArrivalSlowDown = 0.3f;
            AddBehavior(m_steerFollowPath);

            m_path = new TBSPath(u);

            SteeringBoidManager.Instance.Add(this);
        }

        public void MoveTo(Vector2 pos)
        {
            // already moving or moved already
            if(IsMoving && m_targetPos == pos)
            {
                // A repeat of the current destination is ignored while its path is searching,
                // finished or being followed. Any other status falls through and restarts the
                // move.
                if(m_path.Status == Path.StatusType.SEARCHING || m_path.Status == Path.StatusType.FINISHED || m_path.Status == Path.StatusType.FOLLOW)
                    return;
                // OK to restart move if it clearly failed
            }

            Unit u = (Unit)Owner;

            // A pending search is cancelled before the shared path object is reused for the new
            // request.
            if(m_path.Status == Path.StatusType.SEARCHING)
            {
                Pathfinder.Instance.CancelPath(m_path);
            }
            
            // The stuck timer and anchor reset only when starting from idle, so retargeting during
            // a move keeps the stuck time already counted.
            if(m_mode != Mode.GOTO)
            {
                m_stuckTimer = 0;
                m_stuckPos = base.Owner.Position;
            }
            m_mode = Mode.GOTO;

            // Cleared so that Stop reports only a target assigned after this request.
            PlayerUITarget = null;
            m_steerFollowPath.Enabled = true;
            m_targetPos = pos;
            m_animDir = Vector2.Zero;

            // Refreshes speed and arrival settings, which differ while a script runs.
            UpdateMoveSpeed();

            m_bStuck = false;

            if(m_map != null)
            {
                PathHeuristic h = null;

                // Game scripts use a plain goal heuristic. Normal play also passes the unit's move
                // start and remaining MoveLeft. Both aim at the collision point, which is position
                // plus CollisionOffset.
                if(ScreenPlayLevel.IsRunningGameScript)
                {
                    // Simple A* heuristic
                    h = new PathHeuristic_ToGoal(m_map, Owner.Position + u.CollisionOffset, pos + u.CollisionOffset);
                }
                else
                {
                    h = new PathHeuristic_ToGoalMoveRadius(m_map, Owner.Position + u.CollisionOffset, pos + u.CollisionOffset, u.StartMovePosition, u.MoveLeft);
                }
                
                // Sets one bit per TeamColor for the owner, its teammates and its dynamic allies;
                // for example, colors 0 and 2 give 0b101 = 5. The heuristic uses this as
                // IgnoreReserveFlag, and the UInt16 cast keeps only bits 0 to 15.
                h.IgnoreReserveFlag = (UInt16)(1 << (int)u.GetOwner().TeamColor);
                for(int i = 0; i < u.GetOwner().Teammates.Count; i++)
                {
                    UnitOwner teammate = u.GetOwner().Teammates[i];
                    h.IgnoreReserveFlag |= (UInt16)(1 << (int)teammate.TeamColor);
                }
                // 'hacky thing where allies will move through each other' enabled
                for(int i = 0; i < u.GetOwner().DynamicAllies.Count; i++)
                {
                    UnitOwner teammate = u.GetOwner().DynamicAllies[i];
                    h.IgnoreReserveFlag |= (UInt16)(1 << (int)teammate.TeamColor);
                }

                m_path.SetGoal(pos + u.CollisionOffset);
                Pathfinder.Instance.RequestPath(m_map, h as IAStarHeuristic, m_path);
            }
            else
            {
                // Without a map, the path is built by hand as one waypoint at pos itself, with no
                // collision offset, and marked found.
                m_path.InitSearch();
                m_path.Waypoints.Add(pos);
                m_path.Found();
            }
        }

        public void MoveToAttack(Unit u, bool bUnavailable)
        {            
            // The target's collision point serves both as the destination and as the key for the
            // repeat-request check.
            Vector2 dest = u.Position + u.CollisionOffset;
            if(IsMoving && m_targetPos == dest)
            {
                if(m_path.Status == Path.StatusType.SEARCHING || m_path.Status == Path.StatusType.FINISHED || m_path.Status == Path.StatusType.FOLLOW)
                    return;
                // OK to restart move if it clearly failed
            }

            Unit unit = (Unit)Owner;

            if(m_path.Status == Path.StatusType.SEARCHING)
            {
                Pathfinder.Instance.CancelPath(m_path);
            }

            if(m_mode != Mode.GOTO)
            {
                m_stuckTimer = 0;
                m_stuckPos = base.Owner.Position;
            }
            m_mode = Mode.GOTO;

            PlayerUITarget = null;
            m_steerFollowPath.Enabled = true;
            m_targetPos = dest;
            m_animDir = Vector2.Zero;

            UpdateMoveSpeed();

            m_bStuck = false;

            // Sets the heuristic to be as close as possible to target
            PathHeuristic h = null;
            // Range band for the heuristic. With AttackRangeMin 2, AttackRangeMax 10 and
            // m_solidHitRange 1.5, the band is 2..15. A ranged archetype raises the minimum to 10,
            // giving 10..15, but only if 10 lies strictly between 2 and 15.
            float min = unit.AttackRangeMin;
            float max = unit.AttackRangeMax * unit.GetArchetype().m_solidHitRange;
            float temp = 0f;
            if(unit.GetArchetype().m_bRangedAttack)
            {
                temp = unit.AttackRangeMax;
                if(temp > min && temp < max)
                {
                    min = temp;
                }
            }
            // bUnavailable selects a different heuristic class with the same unit, target and
            // band.
            if(bUnavailable)
            {
                h = new Unit.PathHeuristic_UnavailableAttack(m_map, unit, u, min, max);
            }
            else
            {
                h = new Unit.PathHeuristic_AttackRange(m_map, unit, u, min, max);
            }
            
            h.IgnoreReserveFlag = (UInt16)(1 << (int)unit.GetOwner().TeamColor);
            for(int i = 0; i < unit.GetOwner().Teammates.Count; i++)
            {
                UnitOwner teammate = unit.GetOwner().Teammates[i];
                h.IgnoreReserveFlag |= (UInt16)(1 << (int)teammate.TeamColor);
            }
            // 'hacky thing where allies will move through each other' enabled
            for(int i = 0; i < unit.GetOwner().DynamicAllies.Count; i++)
            {
                UnitOwner teammate = unit.GetOwner().DynamicAllies[i];
                h.IgnoreReserveFlag |= (UInt16)(1 << (int)teammate.TeamColor);
            }

            Pathfinder.Instance.RequestPath(m_map, h as IAStarHeuristic, m_path);
        }

        /// <summary>
        /// No destination is given and m_targetPos is left as it was, so the heuristic alone picks
        /// the end point. Without a map the path fails at once.
        /// </summary>
        public void AvoidLedge()
        {
            Unit u = (Unit)Owner;
            if(m_path.Status == Path.StatusType.SEARCHING)
            {
                Pathfinder.Instance.CancelPath(m_path);
            }

            if(m_mode != Mode.GOTO)
            {
                m_stuckTimer = 0;
                m_stuckPos = base.Owner.Position;
            }
            m_mode = Mode.GOTO;

            PlayerUITarget = null;
            m_steerFollowPath.Enabled = true;
            m_animDir = Vector2.Zero;

            UpdateMoveSpeed();

            m_bStuck = false;


            if(m_map != null)
            {
                PathHeuristic h = new PathHeuristic_AvoidLedge(m_map, u);

                h.IgnoreReserveFlag = (UInt16)(1 << (int)u.GetOwner().TeamColor);
                for(int i = 0; i < u.GetOwner().Teammates.Count; i++)
                {
                    UnitOwner teammate = u.GetOwner().Teammates[i];
                    h.IgnoreReserveFlag |= (UInt16)(1 << (int)teammate.TeamColor);
                }
                // 'hacky thing where allies will move through each other' enabled
                for(int i = 0; i < u.GetOwner().DynamicAllies.Count; i++)
                {
                    UnitOwner teammate = u.GetOwner().DynamicAllies[i];
                    h.IgnoreReserveFlag |= (UInt16)(1 << (int)teammate.TeamColor);
                }

                Pathfinder.Instance.RequestPath(m_map, h as IAStarHeuristic, m_path);
            }
            else
            {
                m_path.Failed();
            }
        }

        /// <summary>
        /// Follows the same flow as AvoidLedge with a bamboo-seeking heuristic. There is no
        /// repeat-request check, so every call restarts the search.
        /// </summary>
        public void SeekBamboo()
        {
            Unit u = (Unit)Owner;
            if(m_path.Status == Path.StatusType.SEARCHING)
            {
                Pathfinder.Instance.CancelPath(m_path);
            }
            if(m_mode != Mode.GOTO)
            {
                m_stuckTimer = 0;
                m_stuckPos = base.Owner.Position;
            }
            m_mode = Mode.GOTO;

            PlayerUITarget = null;
            m_steerFollowPath.Enabled = true;
            m_animDir = Vector2.Zero;

            UpdateMoveSpeed();

            m_bStuck = false;


            if(m_map != null)
            {
                PathHeuristic h = new PathHeuristic_SeekBamboo(m_map, u);

                h.IgnoreReserveFlag = (UInt16)(1 << (int)u.GetOwner().TeamColor);
                for(int i = 0; i < u.GetOwner().Teammates.Count; i++)
                {
                    UnitOwner teammate = u.GetOwner().Teammates[i];
                    h.IgnoreReserveFlag |= (UInt16)(1 << (int)teammate.TeamColor);
                }
                // 'hacky thing where allies will move through each other' enabled
                for(int i = 0; i < u.GetOwner().DynamicAllies.Count; i++)
                {
                    UnitOwner teammate = u.GetOwner().DynamicAllies[i];
                    h.IgnoreReserveFlag |= (UInt16)(1 << (int)teammate.TeamColor);
                }

                Pathfinder.Instance.RequestPath(m_map, h as IAStarHeuristic, m_path);
            }
            else
            {
                m_path.Failed();
            }
        }

        /// <summary>
        /// The owner's maximum GUST range is passed to the heuristic together with the target unit.
        /// </summary>
        public void MoveToGust(Unit u)
        {         
            Vector2 dest = u.Position + u.CollisionOffset;
            if(IsMoving && m_targetPos == dest)
            {
                if(m_path.Status == Path.StatusType.SEARCHING || m_path.Status == Path.StatusType.FINISHED || m_path.Status == Path.StatusType.FOLLOW)
                    return;
                // OK to restart move if it clearly failed
            }

            Unit unit = (Unit)Owner;

            if(m_path.Status == Path.StatusType.SEARCHING)
            {
                Pathfinder.Instance.CancelPath(m_path);
            }

            if(m_mode != Mode.GOTO)
            {
                m_stuckTimer = 0;
                m_stuckPos = base.Owner.Position;
            }
            m_mode = Mode.GOTO;

            PlayerUITarget = null;
            m_steerFollowPath.Enabled = true;
            m_targetPos = dest;
            m_animDir = Vector2.Zero;

            UpdateMoveSpeed();

            m_bStuck = false;

            PathHeuristic h = null;
            float range = unit.GetActionRangeMax(UnitAction.Types.GUST);
            h = new Unit.PathHeuristic_Gust(m_map, unit, u, range);
            h.IgnoreReserveFlag = (UInt16)(1 << (int)unit.GetOwner().TeamColor);
            for(int i = 0; i < unit.GetOwner().Teammates.Count; i++)
            {
                UnitOwner teammate = unit.GetOwner().Teammates[i];
                h.IgnoreReserveFlag |= (UInt16)(1 << (int)teammate.TeamColor);
            }
            // 'hacky thing where allies will move through each other' enabled
            for(int i = 0; i < unit.GetOwner().DynamicAllies.Count; i++)
            {
                UnitOwner teammate = unit.GetOwner().DynamicAllies[i];
                h.IgnoreReserveFlag |= (UInt16)(1 << (int)teammate.TeamColor);
            }

            Pathfinder.Instance.RequestPath(m_map, h as IAStarHeuristic, m_path);
        }

        /// <summary>
        /// The owner's maximum TELEPORT range is passed to a ledge heuristic built around the
        /// target unit.
        /// </summary>
        public void MoveToLedge(Unit u)
        {
            Vector2 dest = u.Position + u.CollisionOffset;
            if(IsMoving && m_targetPos == dest)
            {
                if(m_path.Status == Path.StatusType.SEARCHING || m_path.Status == Path.StatusType.FINISHED || m_path.Status == Path.StatusType.FOLLOW)
                    return;
                // OK to restart move if it clearly failed
            }

            Unit unit = (Unit)Owner;

            if(m_path.Status == Path.StatusType.SEARCHING)
            {
                Pathfinder.Instance.CancelPath(m_path);
            }

            if(m_mode != Mode.GOTO)
            {
                m_stuckTimer = 0;
                m_stuckPos = base.Owner.Position;
            }
            m_mode = Mode.GOTO;

            PlayerUITarget = null;
            m_steerFollowPath.Enabled = true;
            m_targetPos = dest;
            m_animDir = Vector2.Zero;

            UpdateMoveSpeed();

            m_bStuck = false;

            PathHeuristic h = null;
            float range = unit.GetActionRangeMax(UnitAction.Types.TELEPORT);
            h = new PathHeuristic_Ledge(m_map, unit, u, range);
            h.IgnoreReserveFlag = (UInt16)(1 << (int)unit.GetOwner().TeamColor);
            for(int i = 0; i < unit.GetOwner().Teammates.Count; i++)
            {
                UnitOwner teammate = unit.GetOwner().Teammates[i];
                h.IgnoreReserveFlag |= (UInt16)(1 << (int)teammate.TeamColor);
            }
            // 'hacky thing where allies will move through each other' enabled
            for(int i = 0; i < unit.GetOwner().DynamicAllies.Count; i++)
            {
                UnitOwner teammate = unit.GetOwner().DynamicAllies[i];
                h.IgnoreReserveFlag |= (UInt16)(1 << (int)teammate.TeamColor);
            }

            Pathfinder.Instance.RequestPath(m_map, h as IAStarHeuristic, m_path);
        }

        /// <summary>
        /// Same as MoveToLedge apart from the heuristic class.
        /// </summary>
        public void AvoidLedgeNearTarget(Unit u)
        {
            Vector2 dest = u.Position + u.CollisionOffset;
            if(IsMoving && m_targetPos == dest)
            {
                if(m_path.Status == Path.StatusType.SEARCHING || m_path.Status == Path.StatusType.FINISHED || m_path.Status == Path.StatusType.FOLLOW)
                    return;
                // OK to restart move if it clearly failed
            }

            Unit unit = (Unit)Owner;

            if(m_path.Status == Path.StatusType.SEARCHING)
            {
                Pathfinder.Instance.CancelPath(m_path);
            }

            if(m_mode != Mode.GOTO)
            {
                m_stuckTimer = 0;
                m_stuckPos = base.Owner.Position;
            }
            m_mode = Mode.GOTO;

            PlayerUITarget = null;
            m_steerFollowPath.Enabled = true;
            m_targetPos = dest;
            m_animDir = Vector2.Zero;

            UpdateMoveSpeed();

            m_bStuck = false;

            PathHeuristic h = null;
            float range = unit.GetActionRangeMax(UnitAction.Types.TELEPORT);
            h = new PathHeuristic_AvoidLedgeNearTarget(m_map, unit, u, range);
            h.IgnoreReserveFlag = (UInt16)(1 << (int)unit.GetOwner().TeamColor);
            for(int i = 0; i < unit.GetOwner().Teammates.Count; i++)
            {
                UnitOwner teammate = unit.GetOwner().Teammates[i];
                h.IgnoreReserveFlag |= (UInt16)(1 << (int)teammate.TeamColor);
            }
            // 'hacky thing where allies will move through each other' enabled
            for(int i = 0; i < unit.GetOwner().DynamicAllies.Count; i++)
            {
                UnitOwner teammate = unit.GetOwner().DynamicAllies[i];
                h.IgnoreReserveFlag |= (UInt16)(1 << (int)teammate.TeamColor);
            }

            Pathfinder.Instance.RequestPath(m_map, h as IAStarHeuristic, m_path);
        }

        /// <summary>
        /// Ends the move: mode becomes NONE so IsMoving turns false, the follow-path behavior is
        /// detached and the path is stopped.
        /// </summary>
        public void Stop()
        {
            

            if(m_path.Status == Path.StatusType.SEARCHING)
            {
                Pathfinder.Instance.CancelPath(m_path);
            }
            m_animDir = Vector2.Zero;
            m_mode = Mode.NONE;
            m_steerFollowPath.Enabled = false;
            m_steerFollowPath.Path = null;
            m_bStuck = false;
            m_stuckTimer = 0;

            m_path.Stop();

            // A pending UI target is reported to the current play screen, then cleared, so
            // repeated Stop calls report it once.
            if(PlayerUITarget != null)
            {
                ScreenPlayLevel spl = World.Instance.GameManager.GetCurrentScreen() as ScreenPlayLevel;
                if(spl != null)
                {
                    spl.TargetClickPlayerMove((Unit)Owner, PlayerUITarget);
                }

                PlayerUITarget = null;
            }


        }

        /// <summary>
        /// Unlike Stop, this leaves m_mode unchanged, marks the path failed after stopping it and
        /// reports no UI target.
        /// </summary>
        public void Fail()
        {
            if(m_path.Status == Path.StatusType.SEARCHING)
            {
                Pathfinder.Instance.CancelPath(m_path);
            }
            m_animDir = Vector2.Zero;
            m_steerFollowPath.Enabled = false;
            m_steerFollowPath.Path = null;
            m_bStuck = false;
            m_stuckTimer = 0;

            m_path.Stop();
            m_path.Failed();

        }

        /// <summary>
        /// Stop runs first so that any search is cancelled and any UI target reported; then the
        /// path clears its own state.
        /// </summary>
        public void Reset()
        {
            Stop();
            m_path.Reset();
        }

        public override void Update(float dt)
        {
            Unit u = this.Owner as Unit;

            // The avoid list is fetched lazily from the current TerritoryMap page and retried
            // every frame until one is available.
            if (m_steerAvoid.Units == null)
            {
                TerritoryMap currentPage = AngelXNA.Level.Map.Instance.CurrentPage as TerritoryMap;
                if (currentPage != null)
                    m_steerAvoid.Units = currentPage.AllUnits;
            }

            // The boid works at the collision point, so it is synced from the unit before the base
            // steering step.
            Vector2 prevPos = u.Position + u.CollisionOffset;
            SetPosition(prevPos);
            base.Update(dt);

            // Follow path if applicable
            if(Mode.GOTO == m_mode)
            {
                FollowPath(dt);
                UpdateStuckDetection(dt);
                // Stopping on stuck happens only when StopOnStuck is set; otherwise IsStuck is
                // simply left for callers to read.
                if(StopOnStuck && IsStuck)
                {
                    Stop();
                }
            }

            // Update running animation intensity
            m_animDir += GetVelocity() * dt * 0.3f;
            // Velocity accumulates into the animation blend. A velocity of (20, 0) at dt 0.1 adds
            // 0.6 to X per frame, which reaches the clamp of 2 within four frames.
            m_animDir.X = MathHelper.Clamp(m_animDir.X, -2f, 2f);   // keep x between -2..+2
            m_animDir.Y = MathHelper.Clamp(m_animDir.Y, -2f, 2f);   // keep y between -2..+2

            // Path and position circles are drawn only while the STEERING_FORCE overlay channel is
            // enabled; red is the boid and green is the unit.
            if (AngelXNA.Util.Overlay.Instance.IsChannelEnabled(AngelXNA.Util.Overlay.Channel.STEERING_FORCE) == true)
            {
                DebugDisplayEnabled = true;

                // Display path
                m_path.DebugDisplay();

                // Display steering system
                AngelXNA.Util.Overlay.Instance.DrawCircle(default(AngelXNA.Util.Overlay.Channel), GetPosition(), 1.25f, Color.Red);
                AngelXNA.Util.Overlay.Instance.DrawCircle(default(AngelXNA.Util.Overlay.Channel), Owner.Position, 1f, Color.Green);
            }
            else
            {
                DebugDisplayEnabled = false;
            }

            // The unit is moved only if steering moved the boid, and it goes to the new position
            // plus one velocity step.
            if (GetPosition() != prevPos)
            {
                u.MoveUnit(GetPosition() + GetVelocity(), true, false);
            }
        }

        protected void FollowPath(float dt)
        {
            Unit unit = (Unit)Owner;

            // A finished search is handed to the follow-path behavior, and it is assigned again
            // each frame the status stays FINISHED.
            if(m_path.Status == Path.StatusType.FINISHED)
            {
                m_steerFollowPath.Path = m_path;
            }
            else if(m_path.Status == Path.StatusType.FOLLOW)
            {
                // Don't allow path end to be beyond 'movePos + moveLeft'
                // Give a little bit of leeway because move left isn't a straight line, and is always truncated to 0.1s
                if(ScreenPlayLevel.IsRunningScript == false)
                {
                    // Outside scripts, a unit that has strayed beyond MoveLeft plus tolerance from
                    // its move start is stopped, unless PathWithinRadius still accepts the path.
                    float tolerance = AI_MOVELEFT_TOLERANCE;
                    if(unit.GetOwner() is UnitOwner_Player)
                    {
                        tolerance = PLAYER_MOVELEFT_TOLERANCE;
                    }

                    Vector2 diff = unit.StartMovePosition - Owner.Position;
                    if(diff.Length() > unit.MoveLeft + tolerance)
                    {
                        // Only stop if we are also going beyond the outside waypoints allowed
                        if(PathWithinRadius(m_path, unit.StartMovePosition, unit.MoveLeft, MOVELEFT_OUTSIDE_WAYPOINTS_ALLOWED) == false)
                        {
                            Stop();
                            return;
                        }
                    }
                }
                else if(ScreenPlayLevel.IsRunningAsyncScript)
                {
                    // Async scripts allow 5 extra units and six outside waypoints, and they end
                    // with Fail instead of Stop.
                    Vector2 diff = unit.StartMovePosition - Owner.Position;
                    if(diff.Length() > unit.MoveLeft + ASYNC_MOVELEFT_TOLERANCE)
                    {
                        // Allow for more tolerance
                        if(PathWithinRadius(m_path, unit.StartMovePosition, unit.MoveLeft, MOVELEFT_OUTSIDE_WAYPOINTS_ALLOWED_ASYNC) == false)
                        {
                            Fail();
                            return;
                        }
                    }
                }
            }
            else if(m_path.Status == Path.StatusType.CAN_SKIP)
            {
                // A CAN_SKIP path ends the move at once.
                Stop();
            }
        }

        // Returns true if all waypoints in the path are within the spcified radius around the center
        public bool PathWithinRadius(Path p, Vector2 center, float radius)
        {
            // Default tolerance is defined to be larger than what is required
            return PathWithinRadius(p, center, radius, MOVELEFT_OUTSIDE_WAYPOINTS_ALLOWED);
        }

        /// <summary>
        /// A path is rejected once outsideWaypointsAllowed waypoints lie beyond radius + 2, or if
        /// an outside waypoint sits within that many of the end. Radius 10 is tested against 144,
        /// which is 12 squared. With a limit of 3 and five waypoints, one outside at index 1 passes
        /// (1 &lt; 2), but one at index 3 fails. An empty path passes.
        /// </summary>
        protected bool PathWithinRadius(Path p, Vector2 center, float radius, int outsideWaypointsAllowed)
        {
            float radiusSquared = radius + 2f;
            radiusSquared *= radiusSquared;
            int numOutside = 0;
            int indexLastOutside = -1;
            for(int i = 0; i < p.Waypoints.Count; i++)
            {
                float lengthSquared = (p.Waypoints[i] - center).LengthSquared();
                if(lengthSquared > radiusSquared)
                {
                    numOutside++;
                    indexLastOutside = i;
                }
                if(numOutside >= outsideWaypointsAllowed)
                    return false;
            }

            return indexLastOutside < 0 || indexLastOutside < p.Waypoints.Count - outsideWaypointsAllowed;
        }

        private void UpdateStuckDetection(float dt)
        {
            // Time builds up only while following and within 3 units of the anchor. Anything else
            // resets the timer and re-anchors at the current position, so the unit must stay put
            // without a break.
            if(m_path.Status == Path.StatusType.FOLLOW)
            {
                if((Owner.Position - m_stuckPos).LengthSquared() < STUCK_TOLERANCE_SQR)
                {
                    m_stuckTimer += dt;
                    float stuckTime = AI_STUCK_TIME;
                    // Player units get 1.0 second instead of 1.5, except while an async script
                    // runs.
                    if(((Unit) Owner).GetOwner() is UnitOwner_Player)
                    {
                        // Faster stuck time for player
                        if(ScreenPlayLevel.IsRunningAsyncScript == false)
                            stuckTime = PLAYER_STUCK_TIME;
                    }
                    if(m_stuckTimer > stuckTime)
                    {
                        m_bStuck = true;
                        return;
                    }
                    return;
                }
            }
            m_stuckTimer = 0;
            m_bStuck = false;
            m_stuckPos = Owner.Position;
        }

        public bool Enabled
        {
            get { return m_bEnabled; }
            // A change of value registers or unregisters the boid with SteeringBoidManager, and
            // disabling also stops a path being followed. Setting the same value only repeats the
            // assignment.
            set
            {
                if(m_bEnabled != value)
                {
                    if(value)
                    {
                        SteeringBoidManager.Instance.Add(this);
                    }
                    else
                    {
                        if(m_path.Status == Path.StatusType.FOLLOW)
                        {
                            m_path.Stop();
                        }
                        SteeringBoidManager.Instance.Remove(this);
                    }
                }
                m_bEnabled = value;
            }
        }

        public bool StopOnStuck { get; set; }

        public bool IsMoving
        {
            get { return m_mode != Mode.NONE; }
        }

        public Vector2 AnimDir
        {
            get { return m_animDir; }
        }

        public Path Path
        {
            get { return m_path; }
        }

        public INavigationSearchSpace Map { 
            get { return m_map; }
            // The path is given the same map, so the boid and its path search the same space.
            set { m_map = value; m_path.SetMap(value); } 
        }

        public float StuckTimer { get { return m_stuckTimer; } }

        /// <summary>
        /// True for the three statuses that hold a route: FOLLOW, FINISHED or CAN_SKIP.
        /// </summary>
        public bool HasPath
        {
            get
            {
                return m_path.Status == Path.StatusType.FOLLOW
                    || m_path.Status == Path.StatusType.FINISHED
                    || m_path.Status == Path.StatusType.CAN_SKIP;
            }
        }
        
        public bool IsStuck
        {
            get { return m_bStuck; }
        }

        public ITargetable PlayerUITarget { get; set; } // should be trated as a read-only prop
        
        /// <summary>
        /// Both steering behaviors get the speed from GetMoveSpeed. The arrival distances are the
        /// same in and out of scripts; only the goal slowdown differs, 0.9 in scripts and 0.33
        /// otherwise.
        /// </summary>
        public void UpdateMoveSpeed()
        {
            m_steerFollowPath.Speed = m_steerAvoid.Speed = GetMoveSpeed();

            if(ScreenPlayLevel.IsRunningScript)
            {
                m_steerFollowPath.GoalArrivalDistance = Unit.COLLISION_ELLIPSE_SIZE.X * 0.33f;
                m_steerFollowPath.WaypointArrivalDistance = Unit.COLLISION_ELLIPSE_SIZE.X * 0.33f * 1.3f;
                m_steerFollowPath.GoalArrivalSlowDown = 0.9f;
            }
            else
            {
                m_steerFollowPath.GoalArrivalDistance = Unit.COLLISION_ELLIPSE_SIZE.X * 0.33f;
                m_steerFollowPath.WaypointArrivalDistance = Unit.COLLISION_ELLIPSE_SIZE.X * 0.33f * 1.3f;   // calibrated on 4/28 - robably change for pathing
                m_steerFollowPath.GoalArrivalSlowDown = 0.33f;
            }
        }

        private float GetMoveSpeed()
        {
            Unit u = this.Owner as Unit;
            // Fast mode adds a flat 70 to the archetype speed, so 30 becomes 100.
            if(u.ShouldUseFastSpeed())
            {
                return (u.GetArchetype().m_aiMoveSpeed + 70f);
            }
            else
            {
                return u.GetArchetype().m_aiMoveSpeed;
            }
        }
    }
}
