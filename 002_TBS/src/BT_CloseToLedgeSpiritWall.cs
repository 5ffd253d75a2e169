using AngelXNA.Actors;

namespace TBS
{
	/// <summary>
	/// Same check as the ledge tip, but for a single trigger area and only for units inside a wall.
	/// </summary>
	public class BT_CloseToLedgeSpiritWall : BubbleTip
	{
		private string m_ledgeTriggerName;

		public BT_CloseToLedgeSpiritWall( string triggerName )
		{
			m_ledgeTriggerName = triggerName;
			m_text = Properties.AllResources.BEACH_2_X_ARCHER_WALLWATER;
			m_category = ScriptCommands.SpeechBubbleActor.Category.SPEECH;

			DisplayDuration = 3.5f;
		}

		public override bool HasRequirements()
		{
			// 0 Are we in a mode where we should be displaying this message
			//   Really: don't cut someone off while they are selecting a unit or attacking this unit. 
			if ( ScreenPlayLevel.GetActionsUsed() < 4 )
			{
				// It's too early in the scenario for this tip 
				return false;
			}

			Unit selectedUnit = ScreenPlayLevel.GetPlayerSelectedUnit();
			if ( selectedUnit != null )
			{
				if ( selectedUnit.GetMode() == Unit.Modes.TARGET_SELECT
					|| selectedUnit.GetMode() == Unit.Modes.ACTION )
				{
					// Don't interrupt the player while choosing an action or a target
					return false;
				}
			}

			// 1 If unit is in trigger associated with ledge
			//   And the unit has > 3 tiles left
			UnitTriggerArea trigger = AngelXNA.Actors.Actor.GetNamed( m_ledgeTriggerName ) as UnitTriggerArea;
			if ( trigger != null )
			{
				for ( int i = 0; i < trigger.ContainedActors.Count; ++i )
				{
					Unit unit = trigger.ContainedActors[i] as Unit;
					// Matches a unit that can no longer act, has more than 3 movement left and
					// stands in a wall. The first match in the area wins.
					if ( unit != null
						&& !unit.CanAct()
						&& unit.MoveLeft > 3
						&& unit.IsInWall )
					{
						m_targetActor = unit;
						return true;
					}
				}
			}
			return false;
		}
	}
}
