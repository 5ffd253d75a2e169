/*
 * Implements a tutorial tip that plays two speech bubbles in order, first the player's archer and
 * then the player's infantry. It fires as soon as any living unit of the player at map position 1
 * stands on bamboo terrain. Building the tip also edits the shared default map script.
 */
using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.UI;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace TBS
{
    using TBS.ScriptCommands;

    public class TT_BambooWarning : TT_CommandWrapper
    {
        public TT_BambooWarning()
            : base(null)
        {
            // The queue runs its bubbles one after another, and the wrapper plays this queue
            // instead of the null passed to the base.
            CmdQ cmd = new CmdQ();
            cmd.Add(new SpeechBubble(Util.FindPlayerArcher, TBS.Properties.AllResources.BEACH_2_3_ARCHER_BAMBOO));
            cmd.Add(new SpeechBubble(Util.FindPlayerInfantry, TBS.Properties.AllResources.BEACH_2_3_INFANTRY_KNOCK));

            m_command = cmd;

            // In case the script's DropUnit() hasn't been called, remove that 
            // Command from the script so that it doesn't screw up with the tip firing any Commands.
            MapScript.s_internalDefaultScript.internalRemoveLast(3);
        }

        public override bool HasRequirements()
        {
            UnitOwner p = Util.GetPlayerByMapPos(1);
            if (p != null)
            {
                // The first living unit on bamboo is enough, and no player or no units means
                // false.
                for(int i = 0; i < p.AliveUnits.Count; ++i)
                {
                    if (p.AliveUnits[i].GetTerrainType() == Terrain.Types.BAMBOO)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
