/*
 * Builds an on-screen debug panel of toggle buttons for hiding render layers and renderable types
 * and for switching profile display. DebugToggleButton draws a small square with a label and
 * remembers where it was last drawn, so later hit tests use that position. ButtonContainer keeps a
 * list of buttons with a visible window from m_minIdx to m_maxIdx and turns touch and left-mouse
 * input into toggles or one-row scrolling; Refresh fills the list by running ProcessLayer over
 * every world layer. LayerButtons, TypeButtons and CustomTypesButtons apply toggles to layer
 * visibility or to matching renderables. DebugOverlay owns one of each, draws them beside its own
 * master button, and lets other buttons act only once the master is on. Hit tests are meaningful
 * only after a Render, since they read the last drawn offset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using AngelXNA.Input;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.Infrastructure.Logging;

namespace AngelXNA.Util
{
    /// <summary>
    /// A toggle whose screen position is known only after Render; m_active flips on each tap and
    /// drives both its colors and what its container does.
    /// </summary>
    public class DebugToggleButton
    {
        public bool m_active;
        public string m_name;

        /// <summary>
        /// Set only by Render, not RenderName; it stays zero until the first Render, so earlier hit
        /// tests check near the screen origin.
        /// </summary>
        public Vector2 m_lastOffset;

        /// <summary>
        /// Render scales the texture by this over the texture's half size, so the square always
        /// comes out 16 by 16 pixels.
        /// </summary>
        static private Vector2 m_halfButtonSize = new Vector2(8, 8);
        static private Texture2D s_tex;
        static private Vector2 s_texOrigin;

        static private Vector2 m_textMargin = new Vector2(18.0f, 0);
        public static SpriteFont s_font;

        public DebugToggleButton(string name)
        {
            m_name = name;
            m_active = false;

            // The shared texture and its center are loaded by the first button created; if the
            // default texture is null, later constructors try again.
            if (s_tex == null)
            {
                s_tex = Actor.GetDefaultTexture();
                if (s_tex != null)
                {
                    s_texOrigin = new Vector2(s_tex.Width / 2, s_tex.Height / 2);
                }
            }
        }

        /// <summary>
        /// The square starts at offset minus (4,4); e.g. a 64 by 64 texture has origin (32,32),
        /// gets scale 0.25 and covers 16 pixels. Black fill with yellow text marks an active
        /// button.
        /// </summary>
        public void Render(RenderStateManager rsm, Camera aCamera, Vector2 offset)
        {
            // Stored for Contains and for the container's PanelContains.
            m_lastOffset = offset;

            rsm.Draw(DebugToggleButton.s_tex, offset - 0.5f*DebugToggleButton.m_halfButtonSize,
                null, m_active ? Color.Black : Color.White, 0, Vector2.Zero,
                new Vector2(1, 1) * DebugToggleButton.m_halfButtonSize / DebugToggleButton.s_texOrigin, SpriteEffects.None, 0);

            // The label starts 18 pixels right of offset, just past the square's right edge at
            // offset.X + 12.
            rsm.DrawString(DebugToggleButton.s_font, m_name, DebugToggleButton.m_textMargin + offset, m_active ? Color.Yellow : Color.White,
                0, Vector2.Zero, FontCache.Instance.GetScale("ConsoleSmall"), SpriteEffects.None, 0);
        }

        /// <summary>
        /// Draws only the label and leaves m_lastOffset unchanged, so hit tests still use the last
        /// full Render position.
        /// </summary>
        public void RenderName(RenderStateManager rsm, Camera aCamera, Vector2 offset)
        {
            rsm.DrawString(DebugToggleButton.s_font, m_name, offset, Color.Yellow,
                0, Vector2.Zero, FontCache.Instance.GetScale("ConsoleSmall"), SpriteEffects.None, 0);
        }

        /// <summary>
        /// Y grows downward, so topRight holds the largest Y. With m_lastOffset (100,50), the box
        /// runs from (96,46) to (230,62), so (200,55) hits and (100,70) misses; edges count as
        /// inside.
        /// </summary>
        public bool Contains(Vector2 screenPos)
        {
            Vector2 topRight = m_lastOffset + 1.5f*m_halfButtonSize + DebugToggleButton.m_textMargin;
            topRight.X = topRight.X + 100; // to allow users to tap on text
            if (topRight.X < screenPos.X || topRight.Y < screenPos.Y)
                return false;

            Vector2 bottomLeft = m_lastOffset - 0.5f * DebugToggleButton.m_halfButtonSize;
            if (bottomLeft.X > screenPos.X || bottomLeft.Y > screenPos.Y)
                return false;

            return true;
        }
    }

    /// <summary>
    /// Base for the scrollable button lists. Subclasses add buttons in ProcessLayer and use m_names
    /// to skip duplicates, and only rows in the window are drawn.
    /// </summary>
    public class ButtonContainer : ITouchListener, IMouseListener
    {
        public const float LINE_HEIGHT = 18;
        public const float PANEL_SCREEN_RATIO = 0.4f; // max panel height = 40% off screen
        protected List<DebugToggleButton> m_buttons;
        protected List<string> m_names;

        /// <summary>
        /// The visible window is the half-open index range from m_minIdx to m_maxIdx; m_maxItems
        /// caps its length.
        /// </summary>
        public int m_minIdx;
        public int m_maxIdx;
        public int m_maxItems;

        public Vector2 m_startTouch;
        /// <summary>
        /// Set when a drag moved the window, so the matching release is consumed instead of
        /// toggling a button.
        /// </summary>
        bool m_bDidScroll;

        private bool m_enabled;
        public virtual bool Item0AlwaysVisible
        {
            get { return false; }
        }
        public int Count
        {
            get { return m_buttons.Count; }
        }
        public virtual bool Enabled
        {
            get { return m_enabled; }
            // Switching on from off rescans all layers first so that new layers or types appear;
            // switching off keeps the list and its states.
            set
            {
                if (value && m_enabled != value)
                    Refresh();
                m_enabled = value;
            }
        }

        /// <summary>
        /// Starts with an empty window; nothing renders until ProcessLayer or a subclass sets
        /// m_maxIdx.
        /// </summary>
        public ButtonContainer()
        {
            m_minIdx = m_maxIdx = 0;
            m_buttons = new List<DebugToggleButton>(64);
            m_names = new List<string>(64);
        }

        public virtual void ReRegister()
        {
            InputManager.Instance.UnregisterTouchListener(this);
            InputManager.Instance.UnregisterMouseListener(this);
            InputManager.Instance.RegisterTouchListener(this);
            InputManager.Instance.RegisterMouseListener(this);
        }

        /// <summary>
        /// Logs the names of active buttons, which for the subclasses are the hidden layers or
        /// types.
        /// </summary>
        public virtual void Print()
        {
            foreach (DebugToggleButton b in m_buttons)
            {
                if (b.m_active)
                {
                    Log.Instance.Log(b.m_name);
                }
            }
        }

        public virtual void ProcessLayer(RenderLayer layer){}

        public virtual void Toggled(DebugToggleButton button)
        {
            
        }

        public void Refresh()
        {
            // The window takes 40% of the viewport height in 18-pixel lines; e.g. a 720-pixel
            // viewport gives 0.4 * 720 / 18 = 16 rows.
            m_maxItems = (int)(PANEL_SCREEN_RATIO * World.Instance.GraphicsDevice.Viewport.Height / LINE_HEIGHT);
            // ProcessLayer runs for every layer and adds only missing entries, so existing buttons
            // and their states are kept.
            World.Instance.UpdateAllLayers(ProcessLayer);
        }

        /// <summary>
        /// Each visible row is drawn 18 pixels below the previous one, which also records the
        /// positions used for hit testing.
        /// </summary>
        public void Render(RenderStateManager rsm, Camera aCamera, Vector2 offset)
        {
            for (int i = m_minIdx; i < m_maxIdx; i++)
            {
                m_buttons[i].Render(rsm, aCamera, offset);
                offset.Y += LINE_HEIGHT;
            }
        }

        /// <summary>
        /// Lists only active names; offset is passed by ref so the caller can continue drawing
        /// below the last line.
        /// </summary>
        public void RenderActive(RenderStateManager rsm, Camera aCamera, ref Vector2 offset)
        {
            for (int i = 0; i < m_buttons.Count; i++)
            {
                if (m_buttons[i].m_active)
                {
                    m_buttons[i].RenderName(rsm, aCamera, offset);
                    offset.Y += LINE_HEIGHT;
                }
            }
        }

        #region ITouchListener Members
        /// <summary>
        /// Id of the touch that began inside the panel and may scroll it; -1 when there is none.
        /// </summary>
        private int m_scrollingTouchId = -1;

        /// <summary>
        /// A release that ends a scroll is swallowed. Otherwise the first checked button containing
        /// the point is toggled, and Toggled lets the subclass act on it.
        /// </summary>
        public bool TouchUpEvent(int id, Vector2 screenCoordinates)
        {
            m_scrollingTouchId = -1;
            if (this.Enabled == false)
                return false;

            if (m_bDidScroll)
            {
                m_bDidScroll = false;
                return true;
            }

            for (int i = 0; i < m_buttons.Count; i++)
            {
                // Rows outside the visible window keep stale positions. The overlay draws its own
                // rows, so all of its buttons are tested.
                if (!Item0AlwaysVisible && (i < m_minIdx || i >= m_maxIdx))
                    continue;
                if (m_buttons[i].Contains(screenCoordinates))
                {
                    m_buttons[i].m_active = !m_buttons[i].m_active;
                    Toggled(m_buttons[i]);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The panel spans from the first visible row's offset to the last visible row's offset,
        /// plus 120 pixels in X; e.g. rows at Y 100, 118 and 136 with X 500 give X 500 to 620 and Y
        /// 100 to 136.
        /// </summary>
        public bool PanelContains(Vector2 screenPos)
        {
            // Windows of fewer than two rows are tested button by button instead of as a
            // rectangle.
            if (m_maxIdx < 2)
            {
                // DebugOverlay keeps m_maxIdx at 0, so this is the path that lets its master
                // button claim a press.
                if (Item0AlwaysVisible && m_maxIdx == 0 && m_buttons.Count > 0)
                {
                    if (m_buttons[0].Contains(screenPos))
                        return true;
                }
                for (int i = 0; i < m_buttons.Count && i < m_maxIdx; i++)
                {
                    if (m_buttons[i].Contains(screenPos))
                        return true;
                }
                return false;
            }

            Vector2 topRight = m_buttons[m_maxIdx-1].m_lastOffset;
            topRight.X = topRight.X + 120; // to allow users to tap on text
            if (topRight.X < screenPos.X || topRight.Y < screenPos.Y)
                return false;

            Vector2 bottomLeft = m_buttons[m_minIdx].m_lastOffset;
            if (bottomLeft.X > screenPos.X || bottomLeft.Y > screenPos.Y)
                return false;

            return true;
        }

        public void TouchReset()
        {
            m_scrollingTouchId = -1;
            m_bDidScroll = false;
        }

        /// <summary>
        /// Every press resets scroll state; the touch is claimed and its motion tracked only when
        /// it lands inside the panel.
        /// </summary>
        public bool TouchDownEvent(int id, Vector2 screenCoordinates)
        {
            m_scrollingTouchId = -1;
            m_startTouch = screenCoordinates;
            m_bDidScroll = false;
            if (this.Enabled == false)
                return false;
            if (PanelContains(screenCoordinates))
            {
                m_scrollingTouchId = id;
                return true;
            }
            return false;
        }

        public bool TouchMotionEvent(int id, Vector2 screenCoordinates)
        {
            if (this.Enabled == false)
                return false;

            if (m_scrollingTouchId == id)
            {
                if (PanelContains(screenCoordinates))
                {
                    Vector2 delta = screenCoordinates - m_startTouch;

                    // Dragging down at least 4.5 pixels since the last step shows one earlier row,
                    // and dragging up shows one later row. Each motion event moves at most one row
                    // and keeps the window length. At either end only m_bDidScroll is set, which
                    // still suppresses the toggle on release.
                    if (delta.Y >= LINE_HEIGHT * 0.25f)
                    {
                        int newMin = Math.Max(m_minIdx - 1, 0);
                        if (newMin != m_minIdx)
                        {
                            m_minIdx = newMin;
                            m_maxIdx -= 1;
                        }
                        m_startTouch = screenCoordinates;
                        m_scrollingTouchId = id;
                        m_bDidScroll = true;
                    }
                    else if (delta.Y <= -LINE_HEIGHT * 0.25f)
                    {
                        int newMax = Math.Min(m_maxIdx + 1, m_buttons.Count);
                        if (newMax != m_maxIdx)
                        {
                            m_maxIdx = newMax;
                            m_minIdx += 1;
                        }
                        m_startTouch = screenCoordinates;
                        m_scrollingTouchId = id;
                        m_bDidScroll = true;
                    }
                    return true;
                }
                else
                {
                    // Leaving the panel ends tracking for this touch, so further motion is ignored
                    // until a new press lands inside.
                    m_scrollingTouchId = -1;
                    m_startTouch = screenCoordinates;
                    m_bDidScroll = false;
                }
            }
            return false;
        }

        public bool TouchGesture(InputManager.TouchGesture gesture, Vector2 pos1, Vector2 pos2, Vector2 delta1, Vector2 delta2)
        {
            return false;
        }
        #endregion
        #region IMouseListener Members

        /// <summary>
        /// Mouse input goes through the touch handlers with touch id 0; only the left button can
        /// start a press, but a release of any button is handled.
        /// </summary>
        public bool MouseUpEvent(Vector2 screenCoordinates, InputManager.MouseButton button)
        {
            return TouchUpEvent(0, screenCoordinates);
        }

        public bool MouseDownEvent(Vector2 screenCoordinates, InputManager.MouseButton button)
        {
            if (button == InputManager.MouseButton.Left)
                return TouchDownEvent(0, screenCoordinates);
            else
                return false;
        }

        public bool MouseMotionEvent(Vector2 screenCoordinates)
        {
            return TouchMotionEvent(0, screenCoordinates);
        }

        public bool MouseWheelEvent(int scrollValue, int delta)
        {
            return false;
        }

        public bool MouseDoubleClickEvent(Vector2 screenCoordinates, InputManager.MouseButton button)
        {
            return false;
        }
        #endregion
    }
    /// <summary>
    /// One button per named layer that has renderables; turning a button on hides that layer,
    /// turning it off shows it again.
    /// </summary>
    public class LayerButtons : ButtonContainer
    {
        public override void ProcessLayer(RenderLayer layer)
        {
            if (!m_names.Contains(layer.Name) && layer.Renderables.Count > 0)
            {
                m_buttons.Add(new DebugToggleButton(layer.Name));
                m_names.Add(layer.Name);

                // Each added button resets the window to the top, showing up to m_maxItems rows,
                // which Refresh sets before scanning.
                m_maxIdx = Math.Min(m_maxItems, m_buttons.Count);
                m_minIdx = 0;
            }
        }

        public override void Toggled(DebugToggleButton button)
        {
            // A layer name that is no longer found is ignored.
            RenderLayer layer = World.Instance.GetLayer(button.m_name);
            if (layer != null)
            {
                layer.Visible = !button.m_active;
            }
        }
        public override void Print()
        {
            Log.Instance.Log("Layers hidden:");
            base.Print();
        }
    }

    /// <summary>
    /// Used for the simple case where Types should visually map directly to names
    /// but may be a subset of what is by default Visible, and therefore not shown
    /// in the 'slow' full Type list
    /// </summary>
    public class CustomTypesButtons : TypeButtons
    {
        /// <summary>
        /// A fixed list of four type names with a window showing all of them. Toggling uses the
        /// inherited per-renderable matching, and m_names stays empty.
        /// </summary>
        public CustomTypesButtons() : base()
        {
            m_buttons.Add(new DebugToggleButton("OceanEffectActor"));
            m_buttons.Add(new DebugToggleButton("RiverEffectActor"));
            m_buttons.Add(new DebugToggleButton("UnitFlag"));
            m_buttons.Add(new DebugToggleButton("ParticleActor"));

            m_minIdx = 0;
            m_maxIdx = m_buttons.Count;
        }
        /// <summary>
        /// Adds nothing, so Refresh never extends the fixed list.
        /// </summary>
        public override void ProcessLayer(RenderLayer layer)
        {
            // already set
        }
    }

    /// <summary>
    /// One button per distinct profile type name found among renderables; toggling hides and
    /// disables, or restores, every renderable with that type name in all layers.
    /// </summary>
    public class TypeButtons : ButtonContainer
    {
        /// <summary>
        /// Holds the button being applied only while Toggled walks the layers, because the
        /// per-layer callback receives only the layer.
        /// </summary>
        private DebugToggleButton m_toggledButton;

        public override void ProcessLayer(RenderLayer layer)
        {
            List<Renderable> renderables = layer.Renderables;
            foreach (Renderable aActor in renderables)
            {
                Type profileType = RenderLayer.GetProfileType(aActor);

                if (profileType != null && !m_names.Contains(profileType.Name))
                {
                    m_buttons.Add(new DebugToggleButton(profileType.Name));
                    m_names.Add(profileType.Name);

                    m_maxIdx = Math.Min(m_maxItems, m_buttons.Count);
                    m_minIdx = 0;
                }
            }
        }

        public override void Toggled(DebugToggleButton button)
        {
            m_toggledButton = button;
            World.Instance.UpdateAllLayers(ToggleTypesInLayer);
            m_toggledButton = null;
        }

        public void ToggleTypesInLayer(RenderLayer layer)
        {
            if (m_toggledButton == null)
                return;
            List<Renderable> renderables = layer.Renderables;
            foreach (Renderable aActor in renderables)
            {
                Type profileType = RenderLayer.GetProfileType(aActor);

                // Matching is by short type name, so types with equal names in different
                // namespaces are toggled together.
                if (profileType != null && profileType.Name == m_toggledButton.m_name)
                {
                    // Visible and Enabled both follow the inverse of the button, so an active
                    // button means hidden and disabled.
                    aActor.Visible = !m_toggledButton.m_active;
                    aActor.Enabled = !m_toggledButton.m_active;
                }
            }
        }

        public override void Print()
        {
            Log.Instance.Log("Types hidden:");
            base.Print();
        }
    }
    
    /// <summary>
    /// The top-level panel. Button 0 is the master switch that enables the three child containers,
    /// button 1 mirrors RenderLayer.s_showProfileStats, button 2 prints the hidden lists once, and
    /// button 3 shows the active lists on screen.
    /// </summary>
    public class DebugOverlay : ButtonContainer
    {
        public override bool Item0AlwaysVisible
        {
            get { return true; }
        }
        /// <summary>
        /// Always reports enabled so the master button keeps receiving input; setting still stores
        /// the value in the base.
        /// </summary>
        public override bool Enabled
        {
            get { return true; }
            set { base.Enabled = value;}
        }

        private LayerButtons m_layers;
        private TypeButtons m_types;
        private CustomTypesButtons m_customTypes;
        
        private Vector2 m_pos;
        
        public DebugOverlay()
        {
            m_pos = new Vector2(0.75f * World.Instance.GraphicsDevice.Viewport.Width, 20);
            // Replaces the base list with four fixed buttons. m_maxIdx stays 0, so the base Render
            // draws none of them and this class places them itself.
            m_buttons = new List<DebugToggleButton>();
            m_buttons.Add(new DebugToggleButton("DebugOverlay"));
            m_buttons.Add(new DebugToggleButton("Profile Visualization"));
            m_buttons.Add(new DebugToggleButton("Print disabled items"));
            m_buttons.Add(new DebugToggleButton("Show Disabled List"));

            m_layers = new LayerButtons();
            m_types = new TypeButtons();
            m_customTypes = new CustomTypesButtons();

            m_buttons[0].m_active = false;
            m_buttons[1].m_active = RenderLayer.s_showProfileStats;
        }

        public override void ReRegister()
        {
            base.ReRegister();
            
            m_layers.ReRegister();
            m_types.ReRegister();
            m_customTypes.ReRegister();
        }

        public override void Toggled(DebugToggleButton button)
        {
            if (m_buttons[0] != button && !m_buttons[0].m_active)
            {
                button.m_active = !button.m_active; // return their toggle - the only one that works 'offline' is the m_buttons[0] one
                return;
            }
            int i = m_buttons.IndexOf(button);
            // Button 3 has no case here because Render reads its state directly.
            switch (i)
            {
                case 0:
                {
                    // Turning the children on refreshes their lists from the current layers before
                    // they are shown.
                    m_layers.Enabled = button.m_active;
                    m_types.Enabled = button.m_active;
                    m_customTypes.Enabled = button.m_active;
                    break;
                }
                case 1:
                {
                    RenderLayer.s_showProfileStats = button.m_active;
                    break;

                }
                case 2:
                {
                    m_layers.Print();
                    m_types.Print();
                    m_customTypes.Print();
                    // Resetting makes this button a one-shot action rather than a switch.
                    button.m_active = false;
                    break;
                }
            }
        }

        /// <summary>
        /// Draws nothing in the editor or until the small console font is available. The panel is
        /// anchored each frame at three quarters of the camera window width, 20 pixels down.
        /// </summary>
        public void Render(Camera aCamera)
        {
            if (World.Instance.IsEditor)
                return;
            if(DebugToggleButton.s_font == null)
                DebugToggleButton.s_font = FontCache.Instance["ConsoleSmall"];
            if (DebugToggleButton.s_font == null)
                return;

            m_pos = new Vector2(0.75f*aCamera.WindowWidth, 20);

            Vector2 offset = Vector2.Zero;

            RenderStateManager rsm = World.Instance.RenderStateManager;
            rsm.Begin(ObjectSpace.SCREEN_SPACE);

            m_buttons[0].Render(rsm, aCamera, m_pos);
            
            float scale = FontCache.Instance.GetScale("ConsoleSmall");

            string fps = FrameRateCounter.GetString();
            if (!String.IsNullOrEmpty(fps))
            {
                // The frame-rate text sits 80 pixels left of the master button.
                rsm.DrawString(DebugToggleButton.s_font, fps, m_pos + new Vector2(-80, 0), Color.White,
                0, Vector2.Zero, scale, SpriteEffects.None, 0);
            }
            
            // A second column starting 250 pixels left of the panel; when button 3 is on, the
            // active-list section pushes it down so the custom list follows below.
            Vector2 customOffset = new Vector2(-250, 0);

            if (m_buttons[3].m_active)
            {
                Vector2 customPos = m_pos + customOffset;
                m_layers.RenderActive(rsm, aCamera, ref customPos);
                rsm.DrawString(DebugToggleButton.s_font, "-------------", customPos, Color.Yellow,
                    0, Vector2.Zero, scale, SpriteEffects.None, 0);
                customPos.Y += DebugOverlay.LINE_HEIGHT;
                m_types.RenderActive(rsm, aCamera, ref customPos);
                // One more line is added per type button, active or not, beyond those RenderActive
                // used; e.g. 2 active of 10 types push the custom list down 12 lines.
                customPos.Y += m_types.Count * DebugOverlay.LINE_HEIGHT;
                customOffset = customPos - m_pos;
            }

            // Render collapsable panel
            if (m_buttons[0].m_active)
            {
                rsm.DrawString(DebugToggleButton.s_font, "Custom list:", m_pos + customOffset, Color.White,
                    0, Vector2.Zero, scale, SpriteEffects.None, 0);
                customOffset.Y += DebugOverlay.LINE_HEIGHT;

                m_customTypes.Render(rsm, aCamera, m_pos + customOffset);
                customOffset.Y += m_customTypes.Count * DebugOverlay.LINE_HEIGHT;

                // The main column starts one line below the master button, then shows buttons 1 to
                // 3, the Layers header and visible layer rows, and the Types header and visible
                // type rows.
                offset.Y += DebugOverlay.LINE_HEIGHT;

                for (int i = 1; i < m_buttons.Count; i++)
                {
                    m_buttons[i].Render(rsm, aCamera, m_pos + offset);
                    offset.Y += DebugOverlay.LINE_HEIGHT;
                }

                rsm.DrawString(DebugToggleButton.s_font, "Layers:", m_pos + offset, Color.White,
                    0, Vector2.Zero, scale, SpriteEffects.None, 0);
                offset.Y += DebugOverlay.LINE_HEIGHT;

                m_layers.Render(rsm, aCamera, m_pos + offset);
                // Advances by the visible row count rather than the total, matching what
                // m_layers.Render drew.
                offset.Y += (m_layers.m_maxIdx - m_layers.m_minIdx) * DebugOverlay.LINE_HEIGHT;
                rsm.DrawString(DebugToggleButton.s_font, "Types:", m_pos + offset, Color.White,
                    0, Vector2.Zero, scale, SpriteEffects.None, 0);
                offset.Y += DebugOverlay.LINE_HEIGHT;
                
                m_types.Render(rsm, aCamera, m_pos + offset);
            }
        }
    }
}
