/*
 * Speech-bubble tip, tail pointing up, that is eligible only while the play-level screen is in
 * round play and aims at the player's archer.
 */
namespace TBS
{
	public class BT_ArcherAttackFirst : BubbleTip
	{
		public BT_ArcherAttackFirst()
		{
			m_text = Properties.AllResources.TT_ARCHERATTACKFIRST;
			m_preferredDir = ScriptCommands.SpeechBubbleActor.TailDir.UP;
		}

		public override bool HasRequirements()
		{
			ScreenPlayLevel play = AngelXNA.Infrastructure.World.Instance.GameManager.GetCurrentScreen() as ScreenPlayLevel;
			if( play != null 
				&& play.GetMode() == ScreenPlayLevel.Mode.ROUND_PLAY)
			{
				// Sets the bubble target as a side effect, and the tip qualifies only when an
				// archer is found.
				m_targetActor = ScriptCommands.Util.FindPlayerArcher();
				if( m_targetActor != null )
				{
					return true;
				}
			}
			return false;
		}
	}
}
