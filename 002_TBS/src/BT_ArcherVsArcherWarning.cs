/*
 * Speech tip, with a second text added, that warns when the selected archer is targeting an enemy
 * archer that can counter and has at least 6 health. It shows only if the player has other living
 * units. Update hides the bubble, without ending the tip, while the target is not an archer.
 * HasPerformed ends the tip once nothing is selected or attack targeting stops.
 */
using TBS.ScriptCommands;
using TBS.Properties;
using Microsoft.Xna.Framework;
using AngelXNA.Actors;

namespace TBS
{
	public class BT_ArcherVsArcherWarning : BubbleTip
	{
		public BT_ArcherVsArcherWarning()
		{
			m_text = AllResources.BEACH_2_X_ARCHER_ATTACKMELEE;
			m_category = SpeechBubbleActor.Category.SPEECH;

			InitActionRequired();

			m_bUseBaseRendering = true;

			AddText( AllResources.BEACH_2_X_TIP_OTHERTYPES );
		}

		public override bool HasRequirements()
		{
			Unit selectedUnit = ScreenPlayLevel.GetPlayerSelectedUnit();

			if ( selectedUnit == null
				|| selectedUnit.GetTargetModeAction() != UnitAction.Types.ATTACK)
			{
				return false;
			}

			if( !( selectedUnit.GetArchetype() is UnitArchetype_Archer )  )
			{
				return false;
			}

			Unit target = selectedUnit.GetTarget();
			if( target == null
				|| !( target.GetArchetype() is UnitArchetype_Archer )
				|| !target.CounterEnabled
				|| target.Health < 6)
			{
				return false;
			}

			// Only worth showing when the player has other units to attack with
			UnitOwner playerTO = ScriptCommands.Util.GetPlayerByMapPos( 1 );
			// The count includes the selected archer itself, so an archer fighting alone gives 1
			// and no tip.
			if( playerTO != null
				&& playerTO.AliveUnits.Count > 1 )
			{
				// Selected archer is an archer, and the target is an archer
				m_targetActor = selectedUnit;
				return true;
			}

			return false;
		}

		public override void Update( GameTime aTime )
		{
			base.Update( aTime );

			Unit selectedUnit = ScreenPlayLevel.GetPlayerSelectedUnit();
			if( selectedUnit != null )
			{
				Unit target = selectedUnit.GetTarget();
				bool hasValidTarget = target != null && target.GetArchetype() is UnitArchetype_Archer;
				// With nothing selected, visibility is left as it was, and HasPerformed then
				// reports the tip done.
				m_speechBubble.Visible = hasValidTarget;
			}
		}

		public override bool HasPerformed()
		{
			Unit selectedUnit = ScreenPlayLevel.GetPlayerSelectedUnit();

			if ( selectedUnit == null
				|| selectedUnit.GetTargetModeAction() != UnitAction.Types.ATTACK )
			{
				return true;
			}
			return false;
		}
	}
}
