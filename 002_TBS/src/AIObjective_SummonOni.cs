/*
 * Summons an oni with one unit, m_monk, but only as a last resort: EvalRank gives 100 while the
 * AI's strategy is LastDitch and 0 otherwise. The objective never moves the unit. The path-request
 * stage jumps straight to Selecting, and the move-to stage marks the objective executed and starts
 * SUMMON_ONI without a target.
 */
using Microsoft.Xna.Framework;

namespace TBS
{
	public class AIObjective_SummonOni : AIObjective
	{
        protected Unit m_monk;

		public override bool RequireNormalDifficulty
		{ 
			get 
			{
				return true;
			}
		}

        public override int DesiredUnitCount
        {
            get
            {
                return 1;
            }
        }

		public override bool ReassignOnComplete
		{
			get
			{
				return true;
			}
		}

		public override AIObjectiveList.ObjectiveType ObjectiveType
		{
			get
			{
				return AIObjectiveList.ObjectiveType.Offense;
			}
		}

        public override string DebugName
        {
            get
            {
                return "Oni";
            }
        }

        public override Unit AssociatedUnit
        {
            get
            {
                return m_monk;
            }
        }

        public AIObjective_SummonOni(UnitOwner_AI ai, Unit u)
            : base(ai)
        {
            m_monk = u;
		}

		public override void EvalRank()
		{
			if (m_monk == null || !IsValidUnit(m_monk))
			{
				m_rank = 0;
				return;
			}

            m_rank = 0;

            if (m_ai.AIObjectives.Strategy == AIObjectiveList.StrategyPriority.LastDitch)
            {
                m_rank = 100;
            }
		}

		public override float EvalAvailableUnitScore(Unit u)
		{
			// Every candidate unit scores the same 0, since the summon has no target position to
			// measure from.
			return 0.0f;
		}

        public override bool UpdateUnitPathRequest(Unit u, float dt)
		{
            // No path is requested, so the unit acts from where it stands.
            GoToStage(u, UnitStage.Selecting);
            return false;
		}
	
		public override bool UpdateUnitMoveTo(Unit u, float dt)
		{
            MarkAsExecuted();
            ActionStart(u, UnitAction.Types.SUMMON_ONI, null);
            return false;
		}

		public override bool IsValid()
		{
			if (m_monk == null)
				return false;

			return base.IsValid();
		}
	}
}
