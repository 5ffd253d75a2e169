/*
 * An animation state that only stores the given delay as its inherited duration; LightningBolt
 * queues it as a wait before its attack state.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.Util;

using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;
using FarseerPhysics.Collision;
using SpeechBubble = TBS.ScriptCommands.SpeechBubble;

namespace TBS
{
	public class AnimState_Delay : AnimState
	{
		public AnimState_Delay( float delay )
		{
			m_duration = delay;
		}
	}
}
