/*
 * Script command that, when entered, shows or hides the orders HUD by setting a static flag on the
 * level class.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Anim;
using AngelXNA.Infrastructure;
using AngelXNA.Messaging;
using AngelXNA.UI;
using AngelXNA.Util;
using TBS.ScriptCommands;

namespace TBS
{
	public class SetOrdersHUDVisible : InstantCommand
	{
		bool m_visible;
		public SetOrdersHUDVisible(bool visible) { m_visible = visible; }
		public override void Enter()
		{
			// The flag is stored inverted, so passing true clears DisableOrdersHUD.
			ScreenPlayLevel.DisableOrdersHUD = !m_visible;
		}
	}
}
