/*
 * An instant command that sets TriggerEnabled on a named TriggerActor on Enter; if no actor has
 * that name, or it is not a trigger, nothing happens.
 */
using AngelXNA.Actors;
namespace TBS
{
	public class TriggerEnable : TBS.ScriptCommands.InstantCommand
	{
		private string m_triggerName;
		private bool m_enable;
		public TriggerEnable(string triggerName, bool enable)
		{
			this.m_triggerName = triggerName;
			this.m_enable = enable;
		}
		public override void Enter()
		{
			TriggerActor triggerActor = Actor.GetNamed(this.m_triggerName) as TriggerActor;
			if (triggerActor != null)
			{
				triggerActor.TriggerEnabled = this.m_enable;
			}
		}
	}
}
