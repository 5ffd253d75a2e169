/*
 * Runs child commands one after another. Only the command at m_curCommand is entered and updated;
 * when it reports complete it is exited and the next one is entered. m_curCommand runs from 0 up
 * to m_commands.Count, and reaching Count is what marks the queue complete. Exit and Skip pass the
 * commands not yet reached through Skip, so they can apply their end state without running.
 * RestoreToIndex resumes a saved position by restoring every earlier command and entering the
 * saved one.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TBS
{
    /// <summary>
    /// Performs a queue of commands sequentially
    /// </summary>
    public class CmdQ : Command
    {
        /// <summary>
        /// Index of the running command. It equals m_commands.Count once the queue has finished and
        /// is 0 before Enter, so an empty queue counts as complete from the start.
        /// </summary>
        protected int m_curCommand;
        protected List<Command> m_commands = new List<Command>();
        private bool m_bEntered = false; // Guards against someone calling Exit on an unentered Command

        public int CommandIndex
        {
            get { return m_curCommand; }
        }

        /// <summary>
        /// Construct with a list of Command elements and add to the queue Commands
        /// </summary>
        /// <param name="commands"></param>
        public CmdQ(params Command[] commands)
            : base()
        {
            foreach (Command command in commands)
                Add(command);

            // Takes the child commands back out of the default script queue, as CmdAll does.
            MapScript.s_internalDefaultScript.internalRemove(commands.Length);
        }

        public CmdQ(bool noAdd)
            : base(noAdd)
        {
        }

        /// <summary>
        /// Add a single Command to the queue
        /// </summary>
        /// <param name="c"></param>
        public virtual void Add(Command c)
        {
            m_commands.Add(c);
        }

        public override void Enter()
        {
            m_bEntered = true;

            m_curCommand = 0;

            if (m_commands.Count > 0)
                m_commands[m_curCommand].Enter();
        }

        /// <summary>
        /// Exit the Command
        /// </summary>
        public override void Exit(bool bIsLevelExiting)
        {
            m_bEntered = false;

            if (m_curCommand >= 0 && m_curCommand < m_commands.Count)
                m_commands[m_curCommand].Exit(bIsLevelExiting);
            // When the level itself is exiting, the remaining commands are left untouched instead
            // of being skipped.
            if (!bIsLevelExiting)
            {
                for (int i = m_curCommand + 1; i < m_commands.Count; i++)
                    m_commands[i].Skip();
            }
        }

        public override void Update(float dt)
        {
            // Loops so that commands which finish at once chain within one frame. If A completes,
            // A is exited, B is entered and B is updated in this same call.
            while (m_curCommand < m_commands.Count)
            {
                m_commands[m_curCommand].Update(dt);
                if (!m_commands[m_curCommand].IsComplete())
                    return;
                
                m_commands[m_curCommand].Exit(false);
                m_curCommand++;

                if (m_curCommand < m_commands.Count)
                {
                    m_commands[m_curCommand].Enter();
                }
            }
        }

        public override bool IsComplete()
        {
            return m_curCommand == m_commands.Count;
        }

        public override void Reset()
        {
            m_bEntered = false;

            m_curCommand = 0;

            for (int i = 0; i < m_commands.Count; i++)
            {
                m_commands[i].Reset();
            }
        }

        /// <summary>
        /// Restores every command without moving m_curCommand; RestoreToIndex is the variant that
        /// also sets the position.
        /// </summary>
        public override void Restore()
        {
            for (int i = 0; i < m_commands.Count; i++)
            {
                m_commands[i].Restore();
            }
        }

        public virtual void RestoreToIndex(int savedCommandIndex)
        {
            // Example: savedCommandIndex 3 restores commands 0 to 2 and enters command 3. An index
            // at or past Count restores them all and leaves m_curCommand unchanged.
            for( int i = 0; i < m_commands.Count && i < savedCommandIndex; ++i)
                m_commands[i].Restore();
            if( savedCommandIndex < m_commands.Count )
            {
                m_curCommand = savedCommandIndex;
                m_commands[m_curCommand].Enter();
            }
        }
        public override void Skip()
        {
            int startIndex = 0;
            // Only an entered queue has a live current command to exit; otherwise skipping starts
            // from index 0.
            if (m_bEntered)
            {
                if (m_curCommand >= 0 && m_curCommand < m_commands.Count)
                {
                    m_commands[m_curCommand].Exit(false);
                    startIndex = ++m_curCommand;
                }
            }

            for (int i = startIndex; i < m_commands.Count; i++)
            {
                m_commands[i].Skip();
            }
        }

        /// <summary>
        /// Only the current command is asked; a finished queue returns false.
        /// </summary>
        public override bool IsUnitMoveToActive()
        {
            if (m_curCommand >= 0 && m_curCommand < m_commands.Count)
                return m_commands[m_curCommand].IsUnitMoveToActive();
            return false;
        }
    }
}
