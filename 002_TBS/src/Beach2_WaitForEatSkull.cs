/*
 * Implements a script step that waits until the player at map position 0 has a living unit holding
 * at least one skull. When a saved game is continued at the start of a round, Enter prepares an
 * AwakenGeneral command with the STORY_EAT_SKULL purpose for that player. Update holds it back
 * until the round reaches ROUND_PLAY, then starts it once and keeps updating it. IsComplete first
 * waits for that command, then scans the units for skulls. Exit and Reset drop the pending
 * command.
 */
using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.Level;
using Microsoft.Xna.Framework;
using TBS.ScriptCommands;

namespace TBS
{
    class Beach2_WaitForEatSkull : Command
    {
        /// <summary>
        /// True only while the awaken command is prepared but not yet started; Update clears it
        /// when it calls Enter on the command.
        /// </summary>
        bool m_bRestoreGeneral = false;
        AwakenGeneral m_restoreGeneralCmd = null;

        public Beach2_WaitForEatSkull()
            : base()
        {
        }

        public override void Enter()
        {
            // Make sure that on a continue we count the story's skull requirement for beach 2.
            if (ScreenPlayLevel.IsStartingRound &&
                ScreenPlayLevel.IsSaveGame)
            {
                m_bRestoreGeneral = true;
                m_restoreGeneralCmd = new AwakenGeneral(0, Unit.AwakenPurpose.STORY_EAT_SKULL);
            }
            else
            {
                m_bRestoreGeneral = false;
                m_restoreGeneralCmd = null;
            }
        }

        public override void Update(float dt)
        {
            base.Update(dt);
            // Starting the awaken is delayed until ROUND_PLAY, so a continue that resumes during
            // an earlier round mode still gets its skull requirement once play begins.
            if (m_bRestoreGeneral &&
                m_restoreGeneralCmd != null &&
                ScreenPlayLevel.RoundMode() == ScreenPlayLevel.Mode.ROUND_PLAY)
            {
                m_bRestoreGeneral = false;
                m_restoreGeneralCmd.Enter();
            }

            // This runs on the same frame the command is entered, so it gets its first Update
            // straight away.
            if (!m_bRestoreGeneral && m_restoreGeneralCmd != null)
            {
                m_restoreGeneralCmd.Update(dt);
            }
        }

        public override void Exit(bool bIsLevelExiting)
        {
            Reset();
        }

        public override void Reset()
        {
            m_bRestoreGeneral = false;
            m_restoreGeneralCmd = null;
        }

        public override bool IsComplete()
        {
            // The skull scan is not reached until the restored awaken has finished.
            if (m_restoreGeneralCmd != null &&
                !m_restoreGeneralCmd.IsComplete())
            {
                return false;
            }

            // Example: living skull counts 0, 0, 2 give true on the third unit. A player with no
            // living units gives false. If no player is at position 0, the step completes at once.
            UnitOwner p = Util.GetPlayerByMapPos(0);
            if (p != null)
            {
                for (int i = 0; i < p.AliveUnits.Count; ++i)
                {
                    if (p.AliveUnits[i].NumSkulls > 0)
                    {
                        return true;
                    }
                }
                return false;
            }
            return true;
        }

        public override void Restore()
        {
        }
    }
}
