using System;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.UI;

namespace TBS
{
	public class BT_EatSkullReminder : BubbleTip
	{
		public BT_EatSkullReminder()
		{
			m_text = Properties.AllResources.BEACH_2_X_ALLY_EATSKULLS;
			m_category = ScriptCommands.SpeechBubbleActor.Category.SPEECH;

			DisplayDuration = 3.0f;
		}

		/// <summary>
		/// Shown over the selected unit from round 2 on, when an enemy skull exists, no bubble is
		/// up and the last tip was at least 3 seconds ago.
		/// </summary>
		public override bool HasRequirements()
		{
			// 0 If a bubbletip is already on the screen, do not show this bubble
			if( ScriptCommands.SpeechBubbleActor.AnyBubbleActive )
			{
				return false;
			}

			if ((DateTime.Now - AngelXNA.UI.TutorialTipManager.Instance.LastTipSeenTime).Seconds < 3.0f)
			{
				return false;
			}

			Unit selectedUnit = ScreenPlayLevel.GetPlayerSelectedUnit();
			if( selectedUnit == null )
			{
				return false;
			}

			if( selectedUnit.GetMode() == Unit.Modes.ACTION
				|| selectedUnit.GetMode() == Unit.Modes.TARGET_SELECT )
			{
				// Don't interrupt the player while choosing an action or a target
				return false;
			}

			// Round number comes from the current screen. Any other screen type blocks the tip.
			ScreenPlayLevel playLevel = AngelXNA.Infrastructure.World.Instance.GameManager.GetCurrentScreen() as ScreenPlayLevel;
			if( playLevel == null
				|| playLevel.RoundNum < 2 )
			{
				// Too early in the game to trigger this bubble tip
				return false;
			}

			// If there are visible skulls
			if( Script_Beach2_Remix.FindEnemySkull() != null )
			{
				m_targetActor = selectedUnit;
				return true;
			}
			return false;
		}
	}
}
