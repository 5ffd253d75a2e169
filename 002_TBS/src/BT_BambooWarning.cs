/*
 * Wraps a four-step command queue in a tip that fires when any living unit of the map-position-1
 * player stands on bamboo terrain. HasRequirements records the first such unit, the queued second
 * bubble finds it through GetBambooActor, and Stop clears it.
 */
using TBS.ScriptCommands;
using AngelXNA.Actors;

namespace TBS
{
	public class BT_BambooWarning : TT_CommandWrapper
	{
		private Unit	m_bambooActor;

		public BT_BambooWarning()
		: base(null) // Will fill this in below
		{
			CmdQ cmds = new CmdQ( true );

			cmds.Add( new SpeechBubble( new ScriptCommands.Util.FindActor( ScriptCommands.Util.FindAnyUnitButGeneral ), Properties.AllResources.BEACH_2_3_ARCHER_BAMBOO, SpeechBubble.BubbleType.SCRIPTBLOCKING_IGNOREINPUT ) );
			// The method itself is passed rather than the unit, so the anchor is looked up when
			// the command runs, after HasRequirements has set m_bambooActor.
			cmds.Add( new SpeechBubble( new ScriptCommands.Util.FindActor( GetBambooActor ), Properties.AllResources.BEACH_2_X_BAMBOO_COVER, SpeechBubble.BubbleType.ENVIRO_HINT ) );
			cmds.Add( new TBS.ScriptCommands.Timer( 2.0f ) );
			cmds.Add(new SpeechBubble(new ScriptCommands.Util.FindActor(ScriptCommands.Util.FindPlayerInfantry), Properties.AllResources.BEACH_2_3_INFANTRY_KNOCK, SpeechBubble.BubbleType.SCRIPTBLOCKING_IGNOREINPUT));

			m_command = cmds;

			MapScript.s_internalDefaultScript.internalRemoveLast( 4 );
		}

		private Actor GetBambooActor()
		{
			return m_bambooActor;
		}

		public override bool HasRequirements()
		{
			// A player unit standing in bamboo
			UnitOwner player = ScriptCommands.Util.GetPlayerByMapPos( 1 );
			if ( player != null )
			{
				for ( int i = 0; i < player.AliveUnits.Count; ++i )
				{
					if ( player.AliveUnits[i].GetTerrainType() == Terrain.Types.BAMBOO )
					{
						m_bambooActor = player.AliveUnits[i];
						return true;
					}
				}
			}
			return false;
		}

		public override void Stop()
		{
			base.Stop();
			m_bambooActor = null;
		}
	}
}
