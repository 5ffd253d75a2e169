/*
 * Single selection beam that highlights either a shrine or a unit, never both. Init creates it and
 * adds it to the "Units" layer once, hidden and disabled, and RemoveFromWorld clears its Layer so
 * that a later Init adds it again. SetShrine and SetUnit show the beam at the target, or, when
 * given null, hide it and clear both targets. A shrine's position is fixed when it is set, while a
 * unit is followed on each Update through its shadow actor.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using AngelXNA.Infrastructure;
using AngelXNA.Actors;
using AngelXNA.Util;
using Console = System.Console;

namespace TBS
{
    public class SelectedFX : SpriteActor
    {
        private static SelectedFX s_instance;
        public static SelectedFX Instance { get { return s_instance; } }

        public static void Init()
        {
            if (s_instance == null)
                s_instance = new SelectedFX();

            if (s_instance != null && s_instance.Layer == null)
            {
                World.Instance.Add(s_instance, "Units");

                s_instance.Visible = false;
                s_instance.Enabled = false;

                // Starts animation 0 while the beam is still hidden, so the animation is already
                // under way when the beam is first shown.
                s_instance.PlayAnim(0, true);
            }
        }

        public static void RemoveFromWorld()
        {
            if (s_instance != null)
            {
                World.Instance.Remove(s_instance);
                s_instance.Layer = null;
            }
        }

        private Shrine m_shrine = null;
        private Unit m_unit = null;

        public SelectedFX()
            : base()
        {
            ContentSlot = 0;
            LoadASEFile("Anims/EFX/Activated_Beam.ase", true);
        }

        public override float SortOrder
        {
            get
            {
                // Sorts 0.05 past the current target's sort order so it layers with that target;
                // with no target it returns 0.
                if (m_shrine != null)
                {
                    return m_shrine.SortOrder + 0.05f;
                }
                else if (m_unit != null)
                {
                    return m_unit.SortOrder + 0.05f;
                }
                return 0;
            }
        }

        public void SetShrine(Shrine s)
        {
            if (s == null)
            {
                Visible = false;
                Enabled = false;
                m_shrine = null;
                m_unit = null;
                return;
            }
            Visible = true;
            Enabled = true;
            Position = s.SelectHighlightPosition;
            m_shrine = s;
            m_unit = null;
        }

        public void SetUnit(Unit u)
        {
            if (u == null)
            {
                Visible = false;
                Enabled = false;
                m_shrine = null;
                m_unit = null;
                return;
            }
            Visible = true;
            Enabled = true;
            Position = u.ShadowActor.Position;
            m_shrine = null;
            m_unit = u;
        }

        public override void Update(GameTime aTime)
        {
            // At the MIN_GLEAM requirement, both Update and Render return early, so the beam is
            // not drawn and stops following its unit.
            if (PerformanceManager.Instance.Requires(RenderReqs.MIN_GLEAM))
                return;

            base.Update(aTime);

            if (m_unit != null)
            {
                Position = m_unit.ShadowActor.Position;
            }
        }

        public override void Render(AngelXNA.Infrastructure.Camera aCamera, GraphicsDevice aDevice)
        {
            if (PerformanceManager.Instance.Requires(RenderReqs.MIN_GLEAM))
                return;

            base.Render(aCamera, aDevice);
        }
    }
}
