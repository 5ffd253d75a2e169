namespace TBS
{
	public class BT_ArcherNotBehindSpiritWall : BubbleTip
	{
		public BT_ArcherNotBehindSpiritWall()
		{
			m_text =  Properties.AllResources.BEACH_2_X_TIP_ARCHERCOUNTER;
			DisplayDuration = 5f;
		}

		public override bool HasRequirements()
		{
			// Player (archer) has selected an action
			// Warning player that archer can only hit archers if archers are behind spirit wall
			
			Unit selectedUnit = ScreenPlayLevel.GetPlayerSelectedUnit();

			// Make sure we're targetting
			if( selectedUnit != null
				&& selectedUnit.GetTargetModeAction() == UnitAction.Types.ATTACK 
				&& selectedUnit.GetArchetype() is UnitArchetype_Archer  )
			{
				// Unlike the archer-vs-archer warning, there is no health or unit-count limit
				// here. The bubble goes on the target, not on the selected archer.
				Unit target = selectedUnit.GetTarget();
				if( target != null 
					&& target.GetArchetype() is UnitArchetype_Archer 
					&& target.CounterEnabled
				)
				{
					m_targetActor = target;
					return true;
				}
			}

			return false;
		}
	}
}
