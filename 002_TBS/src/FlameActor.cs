/*
 * Draws a team-coloured haunted flame from one shared animation cache, choosing the animation by
 * team and by whether a single-shader render mode is required. The nested FlameProxy is a single
 * renderable in the "Flames" layer that holds every registered flame. It cycles through them one
 * at a time and draws the current one again on top, brighter and scaled up, in a pulse lasting one
 * period. Flames are added and removed through its static methods, and the list is locked while it
 * changes.
 */
#region Using
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.PlacementTool;
using AngelXNA.UI;
using AngelXNA.Util;
using Color = Microsoft.Xna.Framework.Color;
using PointLocal = System.Drawing.Point;
using RectangleLocal = System.Drawing.Rectangle;
using BoxLocal = AngelXNA.Infrastructure.BoundingBox2D;
#endregion

namespace TBS
{
    public class FlameActor : Actor
    {
        /// <summary>
        /// Only flames whose Color is exactly white are chosen for a pulse or drawn by it, so a
        /// flame tinted any other way is passed over.
        /// </summary>
        public class FlameProxy : Renderable
        {
            #region Instance Members
            /// <summary>
            /// Registered flames, in registration order; Next walks them round-robin.
            /// </summary>
            List<FlameActor> m_flames = new List<FlameActor>(8);
            /// <summary>
            /// Counts down from period while a pulse plays. It goes negative while the proxy waits
            /// for the next pulse.
            /// </summary>
            float m_timer = -1.0f;
            int m_curFlameIdx;
            FlameActor m_curFlame;
            #endregion

            #region Static Members
            static FlameProxy s_instance;
            static float period = 1.5f;
            /// <summary>
            /// Half the pulse length (0.75 s); the pulse brightens up to this point and fades after
            /// it.
            /// </summary>
            static float halfPeriod = 0.5f * period;
            /// <summary>
            /// With no more than this many flames, the proxy waits until the timer reaches -3 s
            /// before starting the next pulse; with more flames the next pulse follows at once.
            /// </summary>
            static float minTime = 3.0f;
            #endregion

            #region StaticInterface
            public static void Add(FlameActor fa)
            {
                // The proxy is created on the first Add and put into the world's "Flames" layer;
                // later calls reuse it.
                if (s_instance == null)
                {
                    s_instance = new FlameProxy();
                    World.Instance.Add(s_instance, "Flames");
                }
                lock (s_instance.m_flames)
                {
                    s_instance.m_flames.Add(fa);
                }
            }
            public static void Remove(FlameActor fa)
            {
                lock (s_instance.m_flames)
                {
                    s_instance.m_flames.Remove(fa);
                }
                // If the removed flame was pulsing, the index resets to -1 so the search starts
                // from the first entry, and a new pulse begins at once if any flames remain.
                if (s_instance.m_curFlame == fa)
                {
                    s_instance.m_curFlame = null;
                    s_instance.m_curFlameIdx = -1;
                    s_instance.m_timer = -1.0f;
                    s_instance.Next();
                }
            }
            #endregion

            #region InstanceMethods
            private void Next()
            {
                // With an empty list the timer is not reset, so Update calls Next again every
                // frame once the timer reaches -3 s.
                if (m_flames.Count > 0)
                {
                    m_timer = period;
                    lock (m_flames)
                    {
                        // Tries each flame at most once, starting just after the current index. If
                        // none is white, m_curFlame ends up null.
                        for (int i = 0; i < m_flames.Count; i++)
                        {
                            m_curFlameIdx = (m_curFlameIdx + 1) % m_flames.Count;
                            FlameActor cand = m_flames[m_curFlameIdx];
                            if ((cand != null) && (cand.Color == Color.White))
                            {
                                m_curFlame = cand;
                                break;
                            }
                            m_curFlame = null;
                        }
                    }                
                }
            }
            public override void Update(GameTime aTime)
            {
                m_timer -= (float)aTime.ElapsedGameTime.TotalSeconds;
                // With 2 flames a pulse ends at 0 s and the next starts at -3 s; with 4 flames the
                // next pulse starts as soon as the timer reaches 0.
                if ((m_timer <= 0) && (((minTime < m_flames.Count) || (m_timer <= -minTime))))
                {
                    Next();
                }
            }
            public override void Render(AngelXNA.Infrastructure.Camera aCamera, GraphicsDevice aDevice)
            {
                if ((m_curFlame != null) && (m_curFlame.Color == Color.White))
                {
                    Color oldColor = m_curFlame.Color;
                    Vector2 oldSize = m_curFlame.Size;
                    // The factor rises from 0 to 1 over the first half of the pulse and falls back
                    // to 0 over the second. At m_timer = 1.2 it is (1.5 - 1.2) / 0.75 = 0.4,
                    // giving a colour scaled by 0.4 and a size 1.4 times normal.
                    float factor = m_timer >= halfPeriod ? (period - m_timer) / halfPeriod : m_timer / halfPeriod;
                    m_curFlame.Color = Color.Multiply(oldColor, factor);
                    m_curFlame.Size = Vector2.Lerp(oldSize, 1.5f * oldSize, factor);
                    m_curFlame.Render(aCamera, aDevice);
                    // Colour and size are restored right after the extra draw, so the flame's own
                    // render keeps its normal look and still passes the white check.
                    m_curFlame.Color = oldColor;
                    m_curFlame.Size = oldSize;
                }
            }
            #endregion
        }

        #region StaticMembers
        /// <summary>
        /// One cache for all flames, created by the first constructor and added to the world.
        /// </summary>
        static SpriteAnimInstanceCache s_animCache = null;
        #endregion

        #region InstanceMembers
        UnitArchetype.TeamColor m_teamColor;
        int m_animIdx = -1;
        bool m_bUsingSimpleShader;
        #endregion

        #region InstanceMethods

        /// <summary>
        /// Initializes a new instance of the <see cref="FlameActor"/> class.
        /// </summary>
        public FlameActor(UnitArchetype.TeamColor team)
        {
            if (s_animCache == null)
            {
                s_animCache = new SpriteAnimInstanceCache("Anims/Buildings/haunted_flame.ase");
                s_animCache.ContentSlot = 0;
                World.Instance.Add(s_animCache);
            }
            m_teamColor = team;
            UpdateAnimIndex(true);
        }
        private void UpdateAnimIndex(bool forceCheckShader)
        {
            // Instance 0 is used only to look up animation indices by name.
            Sprite anim = s_animCache.GetInstance(0);
            if (anim == null)
                return;
            bool prevUsingSimpleShader = m_bUsingSimpleShader;
            // The animation is picked again only when forced or when the single-shader requirement
            // has changed since the last call.
            m_bUsingSimpleShader = PerformanceManager.Instance.Requires(RenderReqs.SINGLE_SHADER);
            if (forceCheckShader || m_bUsingSimpleShader != prevUsingSimpleShader)
            {
                if (m_bUsingSimpleShader && m_teamColor == UnitArchetype.TeamColor.Yellow)
                {
                    // Yellow with the simple shader uses its own no-shader animation. Every other
                    // case builds the name from the team enum's name, for example
                    // "fireball_activated_Red_glow" for Red.
                    m_animIdx = anim.GetAnimIndex("fireball_activated_YELLOW_glow_noshader");
                }
                else
                    m_animIdx = anim.GetAnimIndex("fireball_activated_" + m_teamColor + "_glow");
                // A name that is not found falls back to animation 0.
                if (m_animIdx < 0)
                    m_animIdx = 0;
                if (m_animIdx >= 0)
                {
                    s_animCache.PrepareUser(this, false, m_animIdx);
                    s_animCache.GetInstance(m_animIdx).AnimTimeScale = 1.0f;
                }
            }
        }
        public override float SortOrder
        {
            get
            {
                return base.SortOrder - 1.3f;
            }
        }

        /// <summary>
        /// Update this instance.
        /// </summary>
        /// <param name="aTime">A time.</param>
        public override void Update(GameTime aTime)
        {
            // Only advances intervals; the base Update is not called.
            UpdateIntervals((float)aTime.ElapsedGameTime.TotalSeconds);
        }
        public override void Render(AngelXNA.Infrastructure.Camera aCamera, GraphicsDevice aDevice)
        {
            // The cached sprite is shared between all flames using this index, so its colour is
            // set from this actor before every draw.
            Sprite flame = s_animCache.GetInstance(m_animIdx);
            flame.Color = this.Color;
            flame.Render(aCamera, aDevice, this.Position, this.Size);
        }
        #endregion
    }
}
