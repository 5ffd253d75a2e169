/*
 * Base for goals aimed at one targetable thing with one action. Each unit keeps AITargets records
 * holding a path distance and a blocked flag per target. GetTargetPathDist, IsTargetPathBlocked
 * and IsAvailable read these records, while OnPathFailed, OnPathFound and MarkTargetUnavailable
 * write them and then may ask the AI to reassign objectives. Range is the action's maximum range
 * plus remaining move when the unit may move. IsValid also rejects targets outside the camera
 * extents, targets with three or more path failures, and actions the AI lacks rice for.
 */
using System;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.Level;
using Microsoft.Xna.Framework;

namespace TBS
{
    public class AIObjective_Target : AIObjective
    {
        /// <summary>
        /// Slack added to the available range before a recorded path counts as too long.
        /// </summary>
        private const float AVAILABLE_RANGE_PATH_TOLERANCE = 2.5f;

        public virtual Vector2 TargetPosition
        {
            get { return Vector2.Zero; }
        }

        public virtual ITargetable Target
        {
            get { return null; }
        }

		public virtual UnitAction.Types Action
		{
			get { return UnitAction.Types.NONE; }
		}

		public AIObjective_Target(UnitOwner_AI ai)
			: base(ai)
		{
		}
        
        public bool IsTargetPathBlocked(Unit instigator)
        {
            // Only the first record for the target is read; with no record the path is not
            // blocked.
            for (int i = 0; i < instigator.AITargets.Count; ++i)
            {
                if (Target == instigator.AITargets[i].m_target)
                {
                    return instigator.AITargets[i].m_bBlocked;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns false with the recorded distance when the record is blocked or longer than range
        /// plus 2.5. Otherwise it returns true with the straight-line distance from the unit's move
        /// start to the target, not the path length. Example: range 6 rejects a recorded 9 but
        /// accepts 8.4.
        /// </summary>
        public bool GetTargetPathDist(Unit instigator, out float pathDist)
        {
            pathDist = 0.0f;

            if (instigator == null)
            {
                return false;
            }

            float availableRange = GetAvailableRange(instigator);

            for (int i = 0; i < instigator.AITargets.Count; ++i)
            {
                if (Target == instigator.AITargets[i].m_target)
                {
                    if (instigator.AITargets[i].m_bBlocked ||
                        instigator.AITargets[i].m_pathDist > availableRange + AVAILABLE_RANGE_PATH_TOLERANCE)
                    {
                        pathDist = instigator.AITargets[i].m_pathDist;
                        return false;
                    }

                    // This return is the opposite because we know for certain that it succeeded
                    pathDist = (instigator.StartMovePosition - Target.GetPos()).Length();
                    return true;
                }
            }

            // This will be the case the first time's unit is assigned to this objective
            pathDist = (instigator.StartMovePosition - Target.GetPos()).Length();
            return true;
        }

        protected override void OnPathFailed(Unit u)
        {
            bool bFound = false;

            for (int i = 0; i < u.AITargets.Count; ++i )
            {
                if (Target == u.AITargets[i].m_target)
                {
                    // A failed path replaces any existing record with a fresh one built from the
                    // target alone, or adds one if none exists.
                    u.AITargets[i] = new Unit.AITargetData(Target);
                    bFound = true;
                    break;
                }
            }

            if (!bFound)
            {
                u.AITargets.Add(new Unit.AITargetData(Target));
            }

			Unit unit = Target as Unit;
			if (unit != null)
			{
				// Fail counts live on the target itself, so three failures from any units
				// invalidate it in IsValid.
				unit.AITargetPathFailCount++;
			}
			else
			{
				Building building = Target as Building;
				if (building != null)
				{
					building.AITargetPathFailCount++;
				}
			}

            CheckReassignOnFailure(u);
        }

        private void CheckReassignOnFailure(Unit u)
        {
            // Reassignment is requested only when u is an available unit or the objective list
            // holds opportunity goals for it.
            if (AvailableUnits.Contains(u) ||
                m_ai.AIObjectives.HasOpportunityObjectives(u))
            {
                m_ai.ReassignObjectives();
            }
        }

        protected override bool OnPathFound(Unit u)
        {
            // Null units and units not in AvailableUnits return true without a path check.
            if (u == null)
            {
                return true;
            }

            if (!AvailableUnits.Contains(u))
            {
                return true;
            }

            float availableRange = 0.0f;

            if (u.AIAllowMovement)
            {
                // Only the remaining move is compared here, not the action range.
                availableRange += u.MoveLeft;
            }

            // Get where we are actually going to stop
            Vector2 cancelPosition = u.CancelMovePosition;

            // Get the path length and compare it to our available move distance
            bool withinRange = u.Boid.PathWithinRadius(u.Boid.Path, cancelPosition, availableRange);

            // Already within our available range
            if (withinRange)
            {
                return true;
            }

            // Our path is out of bounds, let's check if it is valid at least
            float pathLength = u.Boid.Path.Length();

            // Move remaining and threshold are less than our known path, so we know it's invalid
            float withinRangeThreshold = GetAvailableRange(u) + AVAILABLE_RANGE_PATH_TOLERANCE + 0.0001f;
            // A short path is raised to just over range plus tolerance, so the stored value makes
            // the next GetTargetPathDist fail. Example: range 6 stores at least 8.5001.
            if (pathLength < withinRangeThreshold)
            {
                pathLength = withinRangeThreshold;
            }

            UpdateTargetPathDist(u, Target, pathLength);

            // Requeue this for reassignment
            m_ai.ReassignObjectives();

            return false;
        }

        public override bool UpdateUnitMoveTo(Unit u, float dt)
        {
            float targetDist = (u.Position - TargetPosition).Length();
            // A straight-line distance within the action's maximum range starts the action and
            // returns false. A failed path returns true through OnPathFailed, and a finished path
            // still out of range marks the target unavailable and returns true. Otherwise a path
            // is requested again.
            if (u.GetActionRangeMax(Action) >= targetDist)
            {
                MarkAsExecuted();
				ActionStart(u, Action, Target);
                return false;
            }
			else if (u.IsPathFailed())
			{
				OnPathFailed(u);
				return true;
			}
			else if (u.IsPathFinished())
			{
				MarkTargetUnavailable(u, Target);
				return true;
			}

			RequestPath(u);
			return false;
        }

		protected void MarkTargetUnavailable(Unit u, ITargetable target)
		{
			// Stores a distance just past range plus tolerance, so the next GetTargetPathDist for
			// this target fails.
			UpdateTargetPathDist(u, target, GetAvailableRange(u) + AVAILABLE_RANGE_PATH_TOLERANCE + 0.001f);
			CheckReassignOnFailure(u);

			Unit unit = target as Unit;
			if (unit != null)
			{
				unit.AITargetPathFailCount++;
			}
			else
			{
				Building building = target as Building;
				if (building != null)
				{
					building.AITargetPathFailCount++;
				}
			}
		}

        protected void UpdateTargetPathDist(Unit u, ITargetable target, float dist)
        {
            bool bFound = false;

            for (int i = 0; i < u.AITargets.Count; ++i)
            {
                if (Target == u.AITargets[i].m_target)
                {
                    // UpdateTargetData returns the updated record, which is written back into the
                    // list in place.
                    u.AITargets[i] = Unit.AITargetData.UpdateTargetData(u.AITargets[i], dist);
                    bFound = true;
                    break;
                }
            }

            if (!bFound)
            {
                Unit.AITargetData targetData = new Unit.AITargetData(Target);
                targetData = Unit.AITargetData.UpdateTargetData(targetData, dist);
                u.AITargets.Add(targetData);
            }
        }

        public override bool IsValid()
        {
            // With no camera extents the on-screen check is skipped.
            BoundingBox2D? extents = World.Instance.Camera.GetExtents();
            if (extents.HasValue)
            {
                if (!extents.Value.Contains(Target.GetPos()))
                {
                    return false;
                }
            }

            Unit unit = Target as Unit;
            // Three or more recorded path failures on a unit or building invalidate the goal.
            if (unit != null && unit.AITargetPathFailCount >= 3)
            {
                return false;
            }

            Building building = Target as Building;
            if (building != null && building.AITargetPathFailCount >= 3)
            {
                return false;
            }

            if (!HasRice())
            {
                return false;
            }

            return base.IsValid();
        }

        public override bool UsesRice()
        {
            // The same eight actions carry a cost in HasRice.
            switch (Action)
            {
                case UnitAction.Types.TYPHOON:
                case UnitAction.Types.SPELL_LIGHTNING:
                case UnitAction.Types.BLESS_DEFENSE:
                    case UnitAction.Types.LIGHTNING_SHIELD:
				case UnitAction.Types.MISSCHANCE:
                case UnitAction.Types.RESURRECT:
                case UnitAction.Types.TAUNT:
                case UnitAction.Types.STONE_FORM:
                    return true;
            }

            return false;
        }

        public bool HasRice()
        {
            int cost = 0;
            switch (Action)
            {
                case UnitAction.Types.MISSCHANCE:
                    cost = 50;
                    break;
                case UnitAction.Types.TYPHOON:
                    cost = 100;
                    break;
                case UnitAction.Types.LIGHTNING_SHIELD:
                    cost = 25;
                    break;
                case UnitAction.Types.SPELL_LIGHTNING:
                    cost = 100;
                    break;
                case UnitAction.Types.BLESS_DEFENSE:
                    cost = 75;
                    break;
                case UnitAction.Types.RESURRECT:
                    cost = 100;
                    break;
                case UnitAction.Types.STONE_FORM:
                    cost = 100;
                    break;
                case UnitAction.Types.TAUNT:
                    cost = 50;
                    break;
            }

            // Actions without a listed cost, including NONE and ATTACK, cost 0.
            return m_ai.Rice >= cost;
        }

        public override bool IsAvailable(Unit u)
        {
            float pathDist = 0.0f;

            if (!GetTargetPathDist(u, out pathDist))
            {
                return false;
            }

            // Being available needs a clean recorded path and a straight-line distance strictly
            // below range, without the 2.5 tolerance.
            return (pathDist < GetAvailableRange(u));
        }

        public override bool IsOpportunity(Unit u)
        {
            if (u == null || Action == UnitAction.Types.NONE)
            {
                return false;
            }

            float range = u.GetActionRangeMax(Action);
            range *= range;

            // Compares squared distances; no minimum range is checked here, unlike the enemy
            // override.
            if ((u.Position - TargetPosition).LengthSquared() < range)
            {
                return true;
            }

            return false;
        }

        protected float GetAvailableRange(Unit u)
        {
            // Example: a maximum action range of 2 plus 5 move left gives 7. NONE adds no range,
            // and a unit not allowed to move adds no move.
            float range = 0.0f;
            if (Action != UnitAction.Types.NONE)
            {
                range += u.GetActionRangeMax(Action);
            }

            if (u.AIAllowMovement)
            {
                range += u.MoveLeft;
            }

            return range;
        }

		public override float EvalUnavailableUnitScore(Unit u)
		{
			float availableScore = EvalAvailableUnitScore(u);

			float pathDist = 0.0f;
			// A blocked or too-long record leaves its recorded path length here. The score is the
			// available score times distance, doubled when the check passed; for example, 3 × 4 ×
			// 2 = 24.
			bool bPathSuccess = GetTargetPathDist(u, out pathDist);
			if (pathDist <= 0.0f)
			{
				// Possible that unit was never assigned, calculate the distance manually
				pathDist = (u.StartMovePosition - Target.GetPos()).Length();
			}

			if (pathDist > 0.0f)
			{
				return availableScore * pathDist * (bPathSuccess ? 2.0f : 1.0f);
			}

			return 0.0f;
		}

        protected override void RequestPath(Unit u)
		{
            u.AIMoveTo(TargetPosition);
        }

		public override bool IsValidUnit(Unit u)
		{
			if (!base.IsValidUnit(u))
			{
				return false;
			}

			// A recorded blocked path rules u out unless it can already act on the target from
			// where it stands.
			if (!IsOpportunity(u) && IsTargetPathBlocked(u))
			{
				return false;
			}

			if (Action != UnitAction.Types.NONE)
			{
				if ((Target != null) && (!Target.IsPossibleTarget(Action, u)))
				{
					return false;
				}

				return u.HasAction(Action);
			}

			return true;
		}

		public override bool IsValidUnavailable(Unit u)
		{
			// Same as IsValidUnit but without the blocked-path test.
			if (!base.IsValidUnit(u))
			{
				return false;
			}

			if (Action != UnitAction.Types.NONE)
			{
				if ((Target != null) && (!Target.IsPossibleTarget(Action, u)))
				{
					return false;
				}

				return u.HasAction(Action);
			}

			return true;
		}
    }
}
