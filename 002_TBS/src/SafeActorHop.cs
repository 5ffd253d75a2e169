/*
 * Hops a named actor toward a named target along a parabolic arc. Enter resolves both actors and
 * suspends physics on a living Unit. It then shortens an over-long hop to the maximum distance,
 * moves its end to a safe spot on the TerritoryMap, and derives a constant ground velocity and a
 * starting upward speed. Update applies gravity each frame until IsComplete sees the vertical term
 * reach its mirrored goal, and Exit returns the unit to physics.
 */
using AngelXNA;
using Microsoft.Xna.Framework;
using AngelXNA.Util;
using AngelXNA.Actors;

namespace TBS
{
    public class SafeActorHop : Command
    {
        private string m_hopperName;
        private string m_targetName;

        private Actor m_hopper;
        private Actor m_target;

        private float m_maxHopDist;

        // gravity stuff elow here!!
        Vector2 m_velToTarget;
        float m_gravityYVel;
        float m_goalYVel;
        const float GRAVITY = -80.0f;
        /// <summary>
        /// Ground speed in world units per second; the hop's duration is its distance divided by
        /// this.
        /// </summary>
        const float SPEED = 15.0f;

        public SafeActorHop(string hopperName, string targetName, float maxHopDist)
        {
            m_hopperName = hopperName;
            m_targetName = targetName;
            m_maxHopDist = maxHopDist;
        }

        public override void Enter()
        {
            if (!string.IsNullOrEmpty(m_hopperName))
            {
                m_hopper = Actor.GetNamed(m_hopperName);
            }

            if (!string.IsNullOrEmpty(m_targetName))
            {
                m_target = Actor.GetNamed(m_targetName);
            }

            if (m_target != null && m_hopper != null)
            {
                Unit hopper = m_hopper as Unit;
                if (hopper != null && !hopper.IsDead())
                {
                    hopper.SuspendPhysics();
                }

                Vector2 delta = m_target.Position - m_hopper.Position;
                float len = delta.Length();

                // Clamp to max distance
                Vector2 dest = delta;
                if (len > m_maxHopDist)
                {
                    // Scales delta down to exactly m_maxHopDist along the same direction. For
                    // example, a delta of length 20 with a maximum of 10 gives half of delta. The
                    // clamped point is passed by ref to FindSafePosition, which may move it, and
                    // dest is rebuilt from the result.
                    dest = (m_maxHopDist * delta) / len;

                    Vector2 safeDest = m_hopper.Position + dest;
                    (AngelXNA.Level.Map.Instance.CurrentPage as TerritoryMap).
                            FindSafePosition(ref safeDest, m_hopper as Unit, Unit.COLLISION_RADIUS_WORLD);

                    dest = safeDest - m_hopper.Position;
                }

                // deal with motion (hopping!)
                float dist = dest.Length();
                float impliedTime = dist / SPEED;
                // A zero-length hop skips this block, which avoids dividing by zero.
                if (impliedTime > 0)
                {
                    m_velToTarget = dest / (impliedTime);
                    // The gravity term starts at +40 per second of flight, and GRAVITY removes 80
                    // per second, so it reaches -40 per second of flight just as the hop time runs
                    // out. The vertical offsets then cancel and the actor lands on dest. For
                    // example, a dest of length 30 gives a time of 2, a start of +80 and a goal of
                    // -80.
                    m_gravityYVel = -GRAVITY * (impliedTime * 0.5f);
                    m_goalYVel = -m_gravityYVel;
                }
            }
        }

        public override bool IsComplete()
        {
            // A hopper or target that could not be resolved ends the command immediately.
            return (m_hopper == null ||  m_target == null || m_gravityYVel <= m_goalYVel);
        }



        public override void Update(float dt)        
        {
            base.Update(dt);
    
            if (m_target != null && m_hopper != null)
            {
                // deal with hopping!
                m_gravityYVel += GRAVITY * dt;
                Vector2 vel = new Vector2(m_velToTarget.X, m_velToTarget.Y + m_gravityYVel);
                m_hopper.Position += vel * dt;

                Unit u = m_hopper as Unit;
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
            // Dead units stay where the hop left them; only living ones get physics back.
            if (hopper != null && !hopper.IsDead())
            {
                hopper.ResumePhysics();
            }

            Reset();
        }

        public override void Reset()
        {
            m_hopper = null;
            m_target = null;
        }
    }
}
