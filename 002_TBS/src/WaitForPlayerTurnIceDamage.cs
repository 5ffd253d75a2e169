/*
 * Counts AvalancheDamage messages whose sender is a player-owned unit that is neither a CrowMonk
 * nor a Shogun, so avalanche tips ignore those units and enemies.
 */
using AngelXNA;
using AngelXNA.UI;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Messaging = AngelXNA.Messaging;
using TBS.ScriptCommands;
using TBS.Properties;

namespace TBS
{
	public class WaitForPlayerTurnIceDamage : WaitForMsg
	{
		public WaitForPlayerTurnIceDamage() : base(Messages.AvalancheDamage) { }

		public override void ReceiveMessage(Messaging.Message message)
		{
			if (message.Name == m_msgName)
			{
				// A sender that is not a Unit becomes null here and is not counted.
				Unit unit = message.Sender as Unit;
				if (unit != null && unit.GetOwner() is UnitOwner_Player 
					&& !(unit.GetArchetype() is UnitArchetype_CrowMonk)
					&& !(unit.GetArchetype() is UnitArchetype_Shogun))
				{
					m_count++;
				}
			}
		}
	}
}
