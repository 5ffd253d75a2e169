/*
 * Finishes when the owner at map position 0 is missing, or when it has beaten every non-Oni
 * opponent and no unit actions are pending.
 */
using AngelXNA.Infrastructure;
namespace TBS
{
	public class WaitForArmyDefeat : Command
	{
		public override bool IsComplete()
		{
			UnitOwner playerByMapPos = TBS.ScriptCommands.Util.GetPlayerByMapPos(0);
			return playerByMapPos == null || (playerByMapPos.AreAllOpponentsDefeatedExceptOni() && !UnitActionManager.Instance.HasActions());
		}
		public override void Exit(bool bIsLevelExiting)
		{
			// When the script is skipped forward, Exit kills every living unit of the red owner's
			// non-Oni opponents so the board matches a finished battle.
			if (!MapScript.IsSkippingForward)
			{
				return;
			}
			ScreenPlayLevel screenPlayLevel = World.Instance.GameManager.GetCurrentScreen() as ScreenPlayLevel;
			if (screenPlayLevel == null)
			{
				return;
			}
			UnitOwner player = screenPlayLevel.GetPlayer(UnitArchetype.TeamColor.Red);
			if (player != null)
			{
				for (int i = 0; i < player.Opponents.Count; i++)
				{
					if (player.Opponents[i] != null && !(player.Opponents[i] is UnitOwner_Oni))
					{
						for (int j = 0; j < player.Opponents[i].AliveUnits.Count; j++)
						{
							Unit unit = player.Opponents[i].AliveUnits[j];
							if (unit != null)
							{
								unit.Die(false);
							}
						}
					}
				}
			}
		}
		public override void Restore()
		{
		}
	}
}
