/*
 * Looks up the named unit once on Enter and finishes when that unit is dead or was not found; Exit
 * drops the reference.
 */
using AngelXNA.Actors;
namespace TBS
{
	public class WaitForDeath : Command
	{
		private string m_unitName;
		private Unit m_unit;
		public WaitForDeath(string unit)
		{
			this.m_unitName = unit;
		}
		public override void Enter()
		{
			this.m_unit = (Actor.GetNamed(this.m_unitName) as Unit);
		}
		public override bool IsComplete()
		{
			return this.m_unit == null || this.m_unit.IsDead();
		}
		public override void Exit(bool bIsLevelExiting)
		{
			this.m_unit = null;
		}
	}
}
