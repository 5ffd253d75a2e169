/*
 * Pins a particle effect to a unit's sprite: each update it follows the first listed sprite part
 * that the current animation has a track for and that is not fully transparent, placing itself at
 * the unit's position plus that part's offset. When no part qualifies, or the unit is missing or
 * dead, the effect hides and skips the particle update. Its sort order sits just behind or in
 * front of the unit.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.Level;

namespace TBS
{
    public class UnitParticleFX : ParticleActor
    {
        protected Unit m_unit;
        protected int[] m_partIndices;
        protected int m_curIndex = -1;

        public bool IsBehindUnit { get; set; }

        /// <summary>
        /// Offsets the unit's sort order by a small step, larger meaning behind: a unit at 0.5
        /// gives 0.5009 behind and 0.4991 in front.
        /// </summary>
        public override float SortOrder
        {
            get
            {
                if (m_unit != null)
                {
                    if (IsBehindUnit == true)
                    {
                        return m_unit.SortOrder + 0.0009f;
                    }
                    else
                    {
                        return m_unit.SortOrder - 0.0009f;
                    }
                }
                return base.SortOrder;
            }
        }

        /// <summary>
        /// Looks up one part by name; if the unit, its sprite or the part is missing, m_partIndices
        /// stays null and Update always hides the effect.
        /// </summary>
        public UnitParticleFX(Unit u, string partName)
        {
            m_unit = u;

            if (m_unit != null && m_unit.SpriteObject != null)
            {
                SpritePart part = m_unit.SpriteObject.FindPart(partName);
                if (part != null)
                {
                    m_partIndices = new int[] { m_unit.SpriteObject.GetPartIndex(part) };
                }
            }
        }

        public UnitParticleFX(Unit u, params int[] partIndices)
        {
            m_unit = u;
            m_partIndices = partIndices;
        }

        public override void Update(GameTime aTime)
        {
            // m_curIndex ends as the position in m_partIndices of the followed part, or -1;
            // out-of-range indices are skipped.
            m_curIndex = -1;
            Vector2 offset = Vector2.Zero;

            if (m_unit != null && m_unit.SpriteObject != null && m_partIndices != null && !m_unit.IsDead())
            {
                SpriteAnim curAnim = m_unit.SpriteObject.GetCurrentAnim();
                if (curAnim != null)
                {
                    for (int i = 0; i < m_partIndices.Length; ++i)
                    {
                        if (m_partIndices[i] >= 0 && m_partIndices[i] < m_unit.SpriteObject.Parts.Count)
                        {
                            SpritePart part = m_unit.SpriteObject.Parts[m_partIndices[i]];
                            if (part != null && curAnim.Data.GetTrack(part) != null)
                            {
                                if (part.Color.A > 0)
                                {
                                    m_curIndex = i;
                                    offset = part.Position;
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            if (m_curIndex != -1)
            {
                this.Visible = true;
                this.Position = m_unit.Position + offset;
                // Particles only advance while the effect is visible.
                base.Update(aTime);
            }
            else
            {
                this.Visible = false;
            }
        }
    }
}
