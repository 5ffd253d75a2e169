/*
 * Base actor for weather effects. It has empty virtual hooks for game, round and turn start and
 * end, no network packet by default, and an ambient override of -1.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AngelXNA.Infrastructure;
using AngelXNA.PlacementTool;
using AngelXNA.Actors;

namespace TBS
{
    public class Weather : Actor
    {
        /// <summary>
        /// Per-particle state made available to weather subclasses.
        /// </summary>
        protected class Particle
        {
            public bool m_bActive;
            public Vector2 m_pos;
            public Vector2 m_vel;
            public Vector2 m_scale;
            public float m_timeScale;
            public float m_delay;
        }

        public virtual void StartGame() { }
        public virtual void StartRound() { }
        public virtual void StartTurn() { }

        public virtual void EndTurn() { }
        public virtual void EndRound() { }
        public virtual void EndGame() { }

        public virtual TBSNetPacket CreateNetPacket() { return null; }

        public virtual float AmbientOverride()
        {
            return -1;
        }
    }

}
