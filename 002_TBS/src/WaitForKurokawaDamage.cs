/*
 * Adds a gate to the Kurokawa damage wait: the player must have a unit selected that is not in
 * ACTION mode.
 */
namespace TBS
{
	public class WaitForKurokawaDamage : TBS.ScriptCommands.WaitForUnitDamage
	{
		public WaitForKurokawaDamage() : base("Kurokawa")
		{
		}
		public override bool IsComplete()
		{
			Unit playerSelectedUnit = ScreenPlayLevel.GetPlayerSelectedUnit();
			return playerSelectedUnit != null && playerSelectedUnit.GetMode() != Unit.Modes.ACTION && base.IsComplete();
		}
	}
}
