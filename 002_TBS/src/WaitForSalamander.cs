/*
 * Finishes as soon as FindPlayerSalamander returns a unit.
 */
namespace TBS
{
	public class WaitForSalamander : Command
	{
		public override bool IsComplete()
		{
			return TBS.ScriptCommands.Util.FindPlayerSalamander() != null;
		}
	}
}
