/*
 * A command that counts as complete once there is no player or all the player's opponents are
 * defeated.
 */
namespace TBS
{
	public class WaitForEnemiesDead : Command
	{
		public override bool IsComplete ()
		{
			var player = ScreenPlayLevel.GetPlayer();

			return (player == null) || player.AreAllOpponentsDefeated();
		}
	}
}
