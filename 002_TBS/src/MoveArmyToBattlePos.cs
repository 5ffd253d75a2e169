/*
 * Script command that, on Enter, sends each living unit of the player at a given map position to
 * named destination actors and runs the moves as one CmdAll batch. Skip just runs Enter and then
 * Exit.
 */
namespace TBS
{

    public class MoveArmyToBattlePos : CmdAll
    {
        public MoveArmyToBattlePos(int mapPos, string destActorPrefix)
            : base()
        {
            m_mapPos = mapPos;
            m_destActorPrefix = destActorPrefix;
        }

        public override void Enter()
        {
            UnitOwner player = TBS.ScriptCommands.Util.GetPlayerByMapPos(m_mapPos);
            if (player != null)
            {
                m_commands.Clear();
                m_commandsComplete.Clear();

                // Destinations are the prefix plus a 1-based index that wraps back to 1 when a
                // name isn't found. With markers 1 to 3 and five units, the units go to 1, 2, 3, 1
                // and 2. A unit is skipped when even index 1 has no actor.
                int index = 1;
                for (int i = 0; i < player.AliveUnits.Count; i++)
                {
                    AngelXNA.Actors.Actor destActor = AngelXNA.Actors.Actor.GetNamed(m_destActorPrefix + index.ToString());
                    if (destActor == null)
                    {
                        index = 1;
                        destActor = AngelXNA.Actors.Actor.GetNamed(m_destActorPrefix + index.ToString());
                    }
                    if (destActor != null)
                        Add(new ScriptCommands.MoveTo(((Unit)player.AliveUnits[i]).Name, destActor.Name));

                    index++;
                }
            }

            MapScript.s_internalDefaultScript.internalRemoveLast(m_commands.Count);
            base.Enter();
        }
    
        public override void Exit(bool bIsLevelExiting)
        {
            base.Exit(bIsLevelExiting);
        }

        public override void Skip()
        {
            Enter();
            Exit(false);
        }

        public override void Restore()
        {
        }

        private string m_destActorPrefix;
        private int m_mapPos;
    }
}
