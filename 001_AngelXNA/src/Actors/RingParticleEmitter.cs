using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using AngelXNA.Util;

namespace AngelXNA.Actors
{
    /// <summary>
    /// A particle emitter whose particles start on a ring of NumEmitPoints points around its
    /// position instead of inside a box: the unit ring, stretched by EmitBoxRegion.
    /// </summary>
    public class RingParticleEmitter : ParticleActor
    {
        /// <summary>
        /// Unit-circle points shared by all ring emitters, rebuilt whenever an emitter asks for
        /// a different point count.
        /// </summary>
        protected static List<Vector2> s_ringVerts;
        private int m_numEmitPoints = 32;

        public int NumEmitPoints
        {
            get { return m_numEmitPoints; }
            set { m_numEmitPoints = Math.Max(1, value); }
        }

        /// <summary>
        /// Makes s_ringVerts hold NumEmitPoints evenly spaced points of the unit circle,
        /// starting at +X and going counter-clockwise.
        /// </summary>
        public void MaybeSetupRingCache()
        {
            if (s_ringVerts != null && s_ringVerts.Count == m_numEmitPoints)
                return;

            if (s_ringVerts == null)
                s_ringVerts = new List<Vector2>(m_numEmitPoints);
            s_ringVerts.Clear();
            for (int i = 0; i < m_numEmitPoints; ++i)
            {
                float angle = MathHelper.TwoPi * i / m_numEmitPoints;
                s_ringVerts.Add(new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle)));
            }
        }

        protected override Vector2 GetEmitPosition()
        {
            MaybeSetupRingCache();
            Vector2 vert = s_ringVerts[MathUtil.RandomInt(0, s_ringVerts.Count)];
            return Position + vert * EmitBoxRegion;
        }
    }
}
