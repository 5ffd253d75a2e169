using AngelXNA.Actors;

namespace TBS
{
	public class BT_TooCloseToLedge : BubbleTip
	{
		private string[] m_ledgeTriggerNames;

		/// <summary>
		/// Each name is a trigger area along a ledge. Names that do not resolve to a
		/// UnitTriggerArea are skipped.
		/// </summary>
		public BT_TooCloseToLedge( params string[] triggerNames )
		{
			m_ledgeTriggerNames = triggerNames;
			m_text = Properties.AllResources.BEACH_2_X_ARCHER_LEDGE;
			m_category = ScriptCommands.SpeechBubbleActor.Category.SPEECH;

			DisplayDuration = 5.0f;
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
			for ( int i = 0; i < m_ledgeTriggerNames.Length; ++i )
			{
				UnitTriggerArea trigger = AngelXNA.Actors.Actor.GetNamed( m_ledgeTriggerNames[i] ) as UnitTriggerArea;
				if ( trigger != null )
				{
					// The first match wins, searching areas in the order given. A match cannot act
					// yet still has more than 3 movement left, and stands outside a wall.
					for ( int j = 0; j < trigger.ContainedActors.Count; ++j )
					{
						Unit unit = trigger.ContainedActors[j] as Unit;
						if ( unit != null 
							&& !unit.CanAct()
							&& unit.MoveLeft > 3 
							&& !unit.IsInWall )
						{
							m_targetActor = unit;
							return true;
						}
					}
				}
			}

			return false;
		}
	}
}
