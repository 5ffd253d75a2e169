/*
 * Finishes when player 0 has beaten all opponents; Exit then kills the remaining enemies.
 */
namespace TBS
{
	public class WaitForOpponentsDefeat : Command
	{
		public override bool IsComplete()
		{
			return UnitOwner.Players[0].AreAllOpponentsDefeated();
		}
		public override void Exit(bool bIsLevelExiting)
		{
			ScreenPlayLevel.KillEnemies();
		}
	}
}
