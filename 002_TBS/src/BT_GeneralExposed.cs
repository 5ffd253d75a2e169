using AngelXNA.Actors;

namespace TBS
{
	public class BT_GeneralExposed : BubbleTip
	{
		public BT_GeneralExposed()
		{
			m_text = Properties.AllResources.BEACH_2_X_ALLY_EXPOSED;
			m_category = ScriptCommands.SpeechBubbleActor.Category.SPEECH;

			DisplayDuration = 3.5f;
		}

		public override bool HasRequirements()
		{
			// The general is exposed when no other allied unit is close to it
			UnitOwner player = ScreenPlayLevel.GetPlayer();
			// Needs at least one unit besides the general. The target ends up as the last
			// non-general in the list.
			if ( player != null && player.AliveUnits.Count > 1 )
			{
				for ( int i = 0; i < player.AliveUnits.Count; ++i )
				{
					// 1 Any non-General close to the general means it isn't exposed
					if( player.AliveUnits[i] != player.General )
					{
						// Squared distances skip the square root. A unit within 12 units (144
						// squared) covers the general.
						if ((player.General.Position - player.AliveUnits[i].Position).LengthSquared() < 12 * 12)
						{
							m_targetActor = null;
							return false;
						}
						m_targetActor = player.AliveUnits[i];
					}
				}
				return true;
			}

			return false;
		}
	}
}
