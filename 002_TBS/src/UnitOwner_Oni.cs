/*
 * Runs an Oni army on the AI owner with the LastDitch strategy, giving it only Oni enemy
 * objectives against the units of every other player, built at game start and topped up each turn.
 * It overrides unit addition, unit removal and skull creation with empty handlers, so no ability,
 * skull or removal handling from the base runs, and its spirit walls are off.
 */
namespace TBS
{
    using AngelXNA.Infrastructure;
    

    public class UnitOwner_Oni : UnitOwner_AI
    {
        private int m_lastHitTeam = -1;

        public int LastHitTeam
        {
            get { return m_lastHitTeam; }
            set { m_lastHitTeam = value; }
        }
        public Unit LastHitUnit { get; set; }

        /// <summary>
        /// Map placement is NumArmies in an async game and -1 otherwise.
        /// </summary>
        public UnitOwner_Oni(UnitArchetype.TeamColor army)
            : base(ScreenPlayLevel.IsAsyncGame ? ScreenPlayLevel.NumArmies : -1, army)
        {
            // Enable LastDitch its units
            AIObjectives.Strategy = AIObjectiveList.StrategyPriority.LastDitch;

            // Don't allow teleport walls for Oni
            m_spiritWallMgr.WallsEnabled = false;
        }

        protected override void OnUnitAdded(Unit u)
        {
        }

        protected override void OnUnitRemoved(Unit u)
        {
        }

        public override void OnSkullCreate(Skull s)
        {
        }
        /// <summary>
        /// Unlike the base, scans Players directly, skipping null entries and itself, and creates
        /// only AIObjectiveOni_Enemy objectives.
        /// </summary>
        protected override void InitObjectives()
        {
            for (int i = 0; i < Players.Length; ++i)
            {
                var opponent = Players[i];
                if (opponent != null && opponent != this)
                {
                    for (int j = 0; j < opponent.AliveUnits.Count; ++j)
                    {
                        var unit = opponent.AliveUnits[j];
                        m_objectives.Add(new AIObjectiveOni_Enemy(this, unit));
                    }
                }
            }
        }

        /// <summary>
        /// Same flow as the base EvalObjectives, but existing targets are matched against
        /// AIObjectiveOni_Enemy and missing enemies get that objective type.
        /// </summary>
        protected override void EvalObjectives()
        {
            if (AIPreStartTurnIsRemote())
            {
                return;
            }

            int ordersAvail = ScreenPlayLevel.GetOrdersRemaining();
            if (ordersAvail <= 0)
            {
                return;
            }

            for (int opponentIndex = 0; opponentIndex < m_opponents.Count; ++opponentIndex)
            {
                var opponent = m_opponents[opponentIndex];
                for (int enemyIndex = 0; enemyIndex < opponent.AliveUnits.Count; ++enemyIndex)
                {
                    var enemy = opponent.AliveUnits[enemyIndex];

                    bool bFound = false;
                    for (int objectiveIndex = 0; objectiveIndex < m_objectives.All.Count; ++objectiveIndex)
                    {
                        var objFollow = m_objectives.All[objectiveIndex] as AIObjectiveOni_Enemy;
                        if (objFollow != null && objFollow.Enemy == enemy)
                        {
                            bFound = true;
                            break;
                        }
                    }

                    if (!bFound)
                    {
                        m_objectives.Add(new AIObjectiveOni_Enemy(this, enemy));
                    }
                }
            }
            m_objectives.Eval();
        }
    }
}
