/*
 * Dims a set of actors by multiplying each color by a fixed RGBA factor over 0.3 seconds, and
 * keeps every original color so it can be restored with the same transition or instantly. m_actors
 * and m_colors are parallel lists, and every add or remove touches both at the same index.
 * RestoreAll only starts the fades, and Update must then run each frame to drop the restored
 * entries once the first one's transition has ended. PreSaveRevertColorMod and
 * PostSaveApplyColorMod undo and reapply the factor on the actors' current colors.
 */
using System;
using System.Collections.Generic;
using AngelXNA;
using AngelXNA.Actors;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TBS
{
    public class ActorColorManager
    {
        /// <summary>
        /// Entry that sat at index 0 when RestoreAll ran; the end of its transition stands for the
        /// end of all of them, since they all started together with the same duration, and null
        /// means no restore is pending.
        /// </summary>
        private Actor m_actorWaitingForColorRestoreFinish;
        /// <summary>
        /// Number of leading entries Update removes, counted when RestoreAll ran, so actors added
        /// afterwards sit behind this range and keep their entries.
        /// </summary>
        private int m_restoringCount;

        private List<Color> m_colors = new List<Color>();
        private List<Actor> m_actors = new List<Actor>();

        private Vector4 m_colorModulation = new Vector4();

        public ActorColorManager(float r, float g, float b, float a)
        {
            m_colorModulation = new Vector4(r, g, b, a);
        }

        public ActorColorManager(Color c)
        {
            // Byte channels become the 0 to 1 range, e.g. R = 255 gives 1.0 and R = 51 gives 0.2.
            m_colorModulation = new Vector4(c.R / 255f, c.G / 255f, c.B / 255f, c.A / 255f);
        }

        public virtual void RestoreAll()
        {
            if (m_actors.Count == 0)
                return;

            // Entries stay in the lists while fading, so Contains still reports them until Update
            // drops them.
            m_actorWaitingForColorRestoreFinish = m_actors[0];
            m_restoringCount = m_actors.Count;

            for (int i = 0; i < m_actors.Count; ++i)
                m_actors[i].ChangeColorTo(m_colors[i], 0.3f, true);
        }

        // Restore the actors, with no transition.
        public virtual void RestoreAllInstant()
        {
            if (m_actors.Count == 0)
                return;

            for (int i = 0; i < m_actors.Count; ++i)
                m_actors[i].Color = m_colors[i];

            m_colors.Clear();
            m_actors.Clear();
            m_actorWaitingForColorRestoreFinish = null;
        }

        public int Count => m_actors.Count;

        public bool Contains(Actor a) { return m_actors.Contains(a); }

        // Instantly restore an actor that is in the list to its original color, returns if successful
        public bool Remove(Actor a)
        {
            int index = m_actors.IndexOf(a);
            if (index >= 0)
            {
                // Instantly restore its color.
                m_actors[index].Color = m_colors[index];

                // Remove it from the lists.
                m_actors.RemoveAt(index);
                m_colors.RemoveAt(index);
                // Only a removed entry inside the pending range shrinks the count; e.g. with 3
                // restoring, removing index 1 leaves 2 for Update to drop, while removing index 4
                // leaves 3.
                if (m_actorWaitingForColorRestoreFinish != null && index < m_restoringCount)
                    --m_restoringCount;

                return true;
            }
            else
                return false;
        }

        public virtual void Add(Actor a)
        {
            // Skip flame effects.
            if (a is FlameActor || a is OrdersHUD.OrderFlameFX)
                return;

            // An actor already in a color transition is skipped, as its in-between color would
            // otherwise be stored as the original.
            if (!m_actors.Contains(a) && !a.InChangeColorTo())
            {
                m_actors.Add(a);
                m_colors.Add(a.Color);
                
                // With a factor of (0.5, 0.5, 0.5, 1), white (1, 1, 1, 1) fades to (0.5, 0.5, 0.5,
                // 1), mid grey at full alpha.
                a.ChangeColorTo(new Color(a.Color.ToVector4() * m_colorModulation), 0.3f, true);
            }
        }

        public void Update()
        {
            if (m_actorWaitingForColorRestoreFinish != null && !m_actorWaitingForColorRestoreFinish.InChangeColorTo())
            {
                m_actors.RemoveRange(0, m_restoringCount);
                m_colors.RemoveRange(0, m_restoringCount);

                m_actorWaitingForColorRestoreFinish = null;
            }
        }

        public void PreSaveRevertColorMod()
        {
            for (int i = 0; i < m_actors.Count; ++i)
                m_actors[i].Color = m_colors[i];
        }

        public void PostSaveApplyColorMod()
        {
            for (int i = 0; i < m_actors.Count; ++i)
                m_actors[i].Color = new Color(m_actors[i].Color.ToVector4() * m_colorModulation);
        }
    }
}
