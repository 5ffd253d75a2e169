/*
 * Lets a wrapped tip command fire on any side's turn, as long as the play screen is up, is not
 * paused and is in ROUND_PLAY or ROUND_ENTER.
 */
using AngelXNA.Infrastructure;
namespace TBS
{
	public class TT_CommandWrapperAnyTurn : TT_CommandWrapper
	{
		/// <summary>
		/// Passes true for removeLast.
		/// </summary>
		public TT_CommandWrapperAnyTurn(Command c) : this(c, true)
		{
		}
		public TT_CommandWrapperAnyTurn(Command c, bool removeLast) : base(c, removeLast)
		{
		}
		public override bool Triggerable
		{
			get
			{
				ScreenPlayLevel screenPlayLevel = World.Instance.GameManager.GetCurrentScreen() as ScreenPlayLevel;
				return screenPlayLevel != null && !screenPlayLevel.IsPaused() && (screenPlayLevel.GetMode() == ScreenPlayLevel.Mode.ROUND_PLAY || screenPlayLevel.GetMode() == ScreenPlayLevel.Mode.ROUND_ENTER);
			}
		}
	}
}
