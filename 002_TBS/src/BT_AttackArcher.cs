using System;
using TBS.ScriptCommands;
using System.Xml.Serialization;
using TBS.Properties;
using AngelXNA.UI;

namespace TBS
{
	/// <summary>
	/// Points at an allied non-archer when no allied archer can still act and the enemy has an
	/// archer.
	/// </summary>
	public class BT_AttackArcher : BubbleTip
	{
		public BT_AttackArcher()
		{
			m_text = AllResources.BEACH_2_X_ALLY_ATTACKARCHER;
			m_category = SpeechBubbleActor.Category.SPEECH;

			DisplayDuration = 3.0f;
		}

		public override bool HasRequirements()
		{
			UnitOwner player = ScreenPlayLevel.GetPlayer();
			if ( player == null )
			{
				return false;
			}

			// 1 If we have tipped within the past 4 seconds ignore this tip
			//   Intended to prevent "chain tipping" that can sometimes occur
			if ( (DateTime.Now   - AngelXNA.UI.TutorialTipManager.Instance.LastTipSeenTime).Seconds < 4.0f )
			{
				return false;
			}

			// If no allied archers can act
			//    And the enemy has an archer
			//    And there are allied non-archers that can act
			Unit selectedUnit = ScreenPlayLevel.GetPlayerSelectedUnit();
			if( selectedUnit != null )
			{
				if( selectedUnit.GetMode() == Unit.Modes.ACTION
					|| selectedUnit.GetMode() == Unit.Modes.TARGET_SELECT )
				{
					// Don't interrupt the player while choosing an action or a target
					return false;
				}
			}
			// Reset so a target left from an earlier check cannot make the final test pass.
			m_targetActor = null;
			// One pass does both jobs. An archer that can act ends the check at once. Otherwise
			// the last non-general non-archer that can act, in list order, becomes the target.
			for ( int i = 0; i < player.AliveUnits.Count; ++i )
			{
				// 1 If we have ANY allied archer that still has actions
				if( player.AliveUnits[i].GetArchetype() is UnitArchetype_Archer )
				{
					if( player.AliveUnits[i].CanAct() )
					{
						return false;
					}
				}
				else
				{
					// 2 This will provide our target for displaying error (last unit is target)
					if( player.General != player.AliveUnits[i] && player.AliveUnits[i].CanAct() )
					{
						m_targetActor = player.AliveUnits[i];
					}
				}
			}

			bool enemyHasArcher = false;
			// Only the first opponent is searched for archers.
			for ( int j = 0; j < player.Opponents[0].AliveUnits.Count; ++j )
			{
				// If the enemy has ANY archer
				UnitArchetype_Archer candidate = player.Opponents[0].AliveUnits[j].GetArchetype() as UnitArchetype_Archer;
				if( candidate != null )
				{
					enemyHasArcher = true;
					break;
				}
			}

			if( enemyHasArcher && m_targetActor != null )
			{
				return true;
			}
			return false;
		}
	}
}
