/*
 * Spell that drops an ice puddle under an alive enemy and then makes nearby units re-evaluate
 * their terrain. It never reports failure and always reports complete, so the cost is spent in
 * Enter and the refresh happens in Exit.
 */
namespace TBS
{
    public class UnitAction_IcePuddle : UnitAction
    {
        public override UnitAction.Targets TargetType
        {
            get
            {
                return UnitAction.Targets.ENEMIES_ALIVE;
            }
        }

        public UnitAction_IcePuddle()
            : base()
        {
            m_type = UnitAction.Types.ICE_PUDDLE;
            m_name = TBS.Properties.AllResources.ACTION_ICE_PUDDLE;
            m_desc = TBS.Properties.AllResources.DLG_SPELLINFO_ICE_PUDDLE;
            m_actionCost = 1;
        }

        protected override void Enter()
        {
            if (TargetUnit != null)
            {
                // The puddle is centred on the target's collision position rather than its actor
                // position.
                IcePuddle.Create(TargetUnit.CollisionPosition);
            }

            Instigator.ActionCount++;
            Instigator.PlayAnim("Magic", false);
            AngelXNA.Infrastructure.World.Instance.SoundManager.PlayInGameSound("Spell_Tanuki_IcePuddle", Instigator);
        }

        protected override void Exit()
        {
            Instigator.ActionStop(ActionType);

            TerritoryMap map = AngelXNA.Level.Map.Instance.CurrentPage as TerritoryMap;
            try
            {
                if (map != null && TargetUnit != null)
                {
                    for (int i = 0; i < map.AllUnits.Count; i++)
                    {
                        Unit nextUnit = map.AllUnits[i];
                        if (nextUnit != null && !nextUnit.IsDead())
                        {
                            // 225 is 15 squared, so only living units strictly closer than 15 to
                            // the target are refreshed. A unit offset by (9, 12) sits at exactly
                            // 15 and is left out.
                            if ((nextUnit.Position - TargetUnit.Position).LengthSquared() < 225.0f)
                            {
                                nextUnit.RefreshTerrainType(true);
                            }
                        }
                    }
                }
            }
            catch (System.Exception)
            {
            }
        }

        public override bool IsFailed()
        {
            return false;
        }

        public override bool IsComplete()
        {
            return true;
        }

        public override bool IsTargetValid(Unit instigator, ITargetable target)
        {
            return (target != null);
        }
    }
}
