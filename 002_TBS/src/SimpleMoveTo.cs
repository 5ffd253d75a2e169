/*
 * Starts a timed move of one named actor to another named actor's current position, and finishes
 * at once. Physics is suspended on a Unit before the move and is not resumed here. If either name
 * resolves to null, nothing happens.
 */
using AngelXNA.Actors;
using AngelXNA.Util;
using Microsoft.Xna.Framework;
using TBS.ScriptCommands;

namespace TBS
{
    public class SimpleMoveTo : InstantCommand
    {
        #region Data
        private string m_actorName;
        private string m_destName;
        private float m_time;
        #endregion

        public SimpleMoveTo(string actorName, string destName, float time)
        {
            m_actorName = actorName;
            m_destName = destName;
            m_time = time;
        }

        public override void Enter()
        {
            Actor actor = Actor.GetNamed(m_actorName);
            Actor dest = Actor.GetNamed(m_destName);

            if (actor != null && dest != null)
            {
                Unit u = actor as Unit;
                if (u != null)
                {
                    u.SuspendPhysics();
                }

                actor.MoveTo(dest.Position, m_time, true);
            }
        }

    }
}
