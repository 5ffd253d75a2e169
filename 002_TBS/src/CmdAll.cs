/*
 * Runs a group of child commands side by side. Enter enters every child, each Update ticks every
 * child not yet recorded as done, and the group finishes once all of them are done. m_commands and
 * m_commandsComplete are parallel lists that Add grows together, so index i in one always refers
 * to index i in the other. Children flagged DisallowCaching are never recorded as done; their
 * IsComplete is asked live each time instead. Enter starts a shared group-move sound when more
 * than one unit MoveTo runs at once, and Update or Exit stop it. CmdAny reuses all of this but
 * finishes as soon as one child reports complete.
 */
using System.Collections.Generic;

namespace TBS
{
    /// <summary>
    /// Performs all commands until every command has been completed
    /// </summary>
    public class CmdAll : Command
    {
        protected List<Command> m_commands = new List<Command>();
        protected List<bool> m_commandsComplete = new List<bool>();
        private bool m_bEntered = false; // Guards against someone calling Exit on an unentered Command
        /// <summary>
        /// True while the group-move sound started in Enter may still be playing; Update and Exit
        /// clear it when they stop the sound.
        /// </summary>
        private bool m_bUnitsMoving = false;

        /// <summary>
        /// Constructs with a list of Command elements and add to the queue of Commands
        /// </summary>
        /// <param name="commands"></param>
        public CmdAll(params Command[] commands)
            : base()
        {
            foreach (Command command in commands)
                Add(command);

            // Takes back the commands.Length entries that sit just before the last entry of the
            // default script's queue (see MapScript.internalRemove). s_internalDefaultScript must
            // already be set, or this throws.
            MapScript.s_internalDefaultScript.internalRemove(commands.Length);
        }

        /// <summary>
        /// Add a single Command to the queue
        /// </summary>
        /// <param name="c"></param>
        public virtual void Add(Command c)
        {
            // Both lists grow together so their indexes stay aligned.
            m_commands.Add(c);
            m_commandsComplete.Add(false);
        }

        public override void Enter()
        {
            m_bEntered = true;
            m_bUnitsMoving = false;

            // Example: three children, two of them unit MoveTo commands, give unitMovingCmds = 2,
            // so the sound starts. A single moving unit does not start it, and a sound that is
            // already playing is not restarted.
            int unitMovingCmds = 0;
            for (int i = 0; i < m_commands.Count; i++)
            {
                m_commands[i].Enter();
                if (m_commands[i] is ScriptCommands.MoveTo && ((ScriptCommands.MoveTo)m_commands[i]).IsUnit)
                    ++unitMovingCmds;
            }

            m_bUnitsMoving = unitMovingCmds > 1;
            if (m_bUnitsMoving && !AngelXNA.Infrastructure.World.Instance.SoundManager.IsPlaying("UnitGroupMove", null))
                AngelXNA.Infrastructure.World.Instance.SoundManager.PlayInGameSound("UnitGroupMove", null);
        }

        /// <summary>
        /// Exit the Command
        /// </summary>
        public override void Exit(bool bIsLevelExiting)
        {
            m_bEntered = false;

            for (int i = 0; i < m_commands.Count; i++)
            {
                // do not call exit on an already completed command
                if (!m_commandsComplete[i])
                    m_commands[i].Exit(bIsLevelExiting);
            }

            if (m_bUnitsMoving)
            {
                AngelXNA.Infrastructure.World.Instance.SoundManager.Stop("UnitGroupMove", null, AngelXNA.Infrastructure.SoundManager.AudioStopOptions.Immediate);
                m_bUnitsMoving = false;
            }
        }

        public override void Update(float dt)
        {
            bool isAUnitMoving = false;
            for (int i = 0; i < m_commands.Count; i++)
            {
                if (!m_commandsComplete[i])
                {
                    // This is checked before the child's Update, so a child that finishes its move
                    // this frame still counts as moving for that frame.
                    if (m_bUnitsMoving && !isAUnitMoving && m_commands[i].IsUnitMoveToActive())
                        isAUnitMoving = true;

                    m_commands[i].Update(dt);

                    // A DisallowCaching child keeps being updated every frame and is never exited
                    // here; IsComplete reads its completion live.
                    if (!m_commands[i].DisallowCaching && m_commands[i].IsComplete())
                    {
                        m_commandsComplete[i] = true;
                        m_commands[i].Exit(false);
                    }
                }
            }

            // Once no pending child reports an active unit move, the sound stops and the flag
            // drops, so later frames skip this check.
            if (m_bUnitsMoving && !isAUnitMoving)
            {
                AngelXNA.Infrastructure.World.Instance.SoundManager.Stop("UnitGroupMove", null, AngelXNA.Infrastructure.SoundManager.AudioStopOptions.Immediate);
                m_bUnitsMoving = false;
            }
        }

        public override bool IsComplete()
        {
            // With no children the loop does nothing and the group counts as complete.
            bool isComplete = true;
            for (int i = 0; i < m_commandsComplete.Count; i++)
            {
                if (!m_commands[i].DisallowCaching)
                    isComplete = isComplete && m_commandsComplete[i];
                else
                    isComplete = isComplete && m_commands[i].IsComplete();
            }

            return isComplete;
        }

        public override void Reset()
        {
            // Clearing the cached flags lets the group run again from the start.
            m_bEntered = false;

            for (int i = 0; i < m_commands.Count; i++)
            {
                m_commands[i].Reset();
                m_commandsComplete[i] = false;
            }
        }

        public override void Skip()
        {
            // Entered children are exited. Children that were never entered get Skip instead, so
            // they can apply their end state without having run.
            if (m_bEntered)
            {
                for (int i = 0; i < m_commands.Count; i++)
                {
                    m_commands[i].Exit(false);
                    m_commandsComplete[i] = true;
                }
            }
            else
            {
                for (int i = 0; i < m_commands.Count; i++)
                {
                    m_commands[i].Skip();
                    m_commandsComplete[i] = true;
                }
            }
        }

        public override void Restore()
        {
            for (int i = 0; i < m_commands.Count; i++)
            {
                m_commands[i].Restore();
                // Rebuilds the cached flags after a load, using the same caching rule as Update.
                if (m_commands[i].IsComplete() && !m_commands[i].DisallowCaching)
                    m_commandsComplete[i] = true;
            }
        }

        /// <summary>
        /// True if any child, finished or not, reports an active unit move.
        /// </summary>
        public override bool IsUnitMoveToActive()
        {
            for (int i = 0; i < m_commands.Count; ++i)
            {
                if (m_commands[i].IsUnitMoveToActive())
                    return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Performs each command until one command has been completed (they are done concurrently)
    /// </summary>
    public class CmdAny : CmdAll
    {
        public CmdAny(params Command[] commands)
            : base(commands)
        {
        }

        /// <summary>
        /// Uses each child's live IsComplete and ignores the cached flags and DisallowCaching. With
        /// no children it never completes.
        /// </summary>
        public override bool IsComplete()
        {
            for (int i = 0; i < m_commands.Count; i++)
            {
                if (m_commands[i].IsComplete())
                    return true;
            }

            return false;
        }
    }
}
