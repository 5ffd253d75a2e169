/*
 * Like the any-turn wrapper, but the tip can fire only while the current player has map placement
 * 1, in ROUND_PLAY or ROUND_ENTER, and unpaused.
 */
using AngelXNA.Infrastructure;
namespace TBS
{
	public class TT_CommandWrapperEnemyTurn : TT_CommandWrapper
	{
		public TT_CommandWrapperEnemyTurn(Command c, bool removeLast) : base(c, removeLast)
		{
		}
		public override bool Triggerable
		{
			get
			{
				ScreenPlayLevel screenPlayLevel = World.Instance.GameManager.GetCurrentScreen() as ScreenPlayLevel;
				return screenPlayLevel != null && !screenPlayLevel.IsPaused() && (screenPlayLevel.GetMode() == ScreenPlayLevel.Mode.ROUND_PLAY || screenPlayLevel.GetMode() == ScreenPlayLevel.Mode.ROUND_ENTER) && screenPlayLevel.GetCurrentPlayer().MapPlacement == 1;
			}
		}
	}
}
