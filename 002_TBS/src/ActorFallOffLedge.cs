/*
 * Moves a named actor along a scripted fall instead of letting physics drive it. Enter resolves
 * the actor and suspends physics on a living Unit. Update adds a fixed horizontal speed and a
 * gravity-driven vertical speed to its position each frame, and IsComplete ends the fall once the
 * gravity term has built up far enough. Exit gives a living unit back to physics and hides a dead
 * one.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AngelXNA.Actors;

namespace TBS
{
    internal class ActorFallOffLedge : Command
    {
        private string m_hopperName;
        private float m_XVel;

        private Actor m_hopper;
        
        // gravity stuff later
        float m_gravityYVel;
        /// <summary>
        /// This is added into m_gravityYVel each frame. Update adds +20 to the vertical speed, so
        /// the actor rises briefly before it drops.
        /// </summary>
        const float GRAVITY = -80.0f;

        public ActorFallOffLedge(string hopperName, float xvel)
        {
            m_hopperName = hopperName;
            m_XVel = xvel;
        }

        public override void Enter()
        {
            if (!string.IsNullOrEmpty(m_hopperName))
            {
                m_hopper = Actor.GetNamed(m_hopperName);
            }


            if (m_hopper != null)
            {
                Unit hopper = m_hopper as Unit;
                if (hopper != null && !hopper.IsDead())
                {
                    hopper.SuspendPhysics();
                }
            }
        }

        public override bool IsComplete()
        {
            // The gravity term falls by 80 per second, so passing -160 takes just over two seconds
            // of summed dt. An actor that could not be resolved finishes at once.
            return (m_hopper == null || m_gravityYVel < -160.0f);
        }

        public override void Update(float dt)
        {
            if (m_hopper != null)
            {
                // fall physics
                m_gravityYVel += GRAVITY * dt;
                Vector2 vel = new Vector2(m_XVel, 20.0f + m_gravityYVel);
                m_hopper.Position += vel * dt;

                Unit u = m_hopper as Unit;
                // A dead unit's Skull is moved to follow the falling body.
                if (u != null && u.IsDead())
                {
                    Skull skull = Skull.Find(u);
                    if (skull != null)
                    {
                        skull.Position = m_hopper.Position;
                    }
                }
            }
        }

        public override void Exit(bool bIsLevelExiting)
        {
            Unit hopper = m_hopper as Unit;
            if (hopper != null)
            {
                if (!hopper.IsDead())
                {
                    hopper.ResumePhysics();
                }
                else
                {
                    // if unit wasn't destroyed
                    hopper.Visible = false;
                }
            }
            Reset();
        }

        /// <summary>
        /// Clearing m_gravityYVel here lets the command run again from a fresh fall.
        /// </summary>
        public override void Reset()
        {
            m_hopper = null;
            m_gravityYVel = 0.0f;
        }
    }
}
