using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

using AngelXNA.Infrastructure;

namespace TBS
{
    /// <summary>
    /// The mouse cursor of the game: its shape tells what a click would do (move, attack, use,
    /// cast, scroll the map). On this desktop host the system cursor takes the shapes.
    /// </summary>
    public class TBSMouseCursor
    {
        public enum CursorType
        {
            Normal,
            Move,
            Attack,
            Use,
            Spell,
            MultipleActions,
            MapScrollAvailable,
            MapScrollActive,
        }

        /// <summary>
        /// Seconds without moving after which the cursor stops hinting.
        /// </summary>
        public const float TIMEOUT = 3.0f;

        private static TBSMouseCursor s_instance;

        public static TBSMouseCursor Instance
        {
            get
            {
                if (s_instance == null)
                    s_instance = new TBSMouseCursor();
                return s_instance;
            }
        }

        private CursorType m_cursor = CursorType.Normal;
        private bool m_bVisible = true;
        private Point m_lastMousePos;
        private DateTime m_lastMoveTime = DateTime.UtcNow;

        public CursorType Cursor
        {
            get { return m_cursor; }
            set
            {
                if (m_cursor == value)
                    return;
                m_cursor = value;
                ApplyCursor();
            }
        }

        public bool Visible
        {
            get { return m_bVisible; }
            set
            {
                m_bVisible = value;
                if (World.Instance.Game != null)
                    World.Instance.Game.IsMouseVisible = value;
            }
        }

        /// <summary>
        /// True when the player has a unit selected.
        /// </summary>
        public bool HasSelection
        {
            get { return ScreenPlayLevel.GetPlayerSelectedUnit() != null; }
        }

        /// <summary>
        /// True once the mouse has not moved for TIMEOUT seconds.
        /// </summary>
        public bool IsTimedOut
        {
            get
            {
                Point pos = Mouse.GetState().Position;
                DateTime now = DateTime.UtcNow;
                if (pos != m_lastMousePos)
                {
                    m_lastMousePos = pos;
                    m_lastMoveTime = now;
                }
                return (now - m_lastMoveTime).TotalSeconds > TIMEOUT;
            }
        }

        /// <summary>
        /// True when the mouse is over one of the battle's on-screen buttons, so a click there
        /// is not a click on the map.
        /// </summary>
        public bool IsMouseOverUIButtons()
        {
            MouseState state = Mouse.GetState();
            Vector2 pos = new Vector2(state.X, state.Y);
            MobileButton[] buttons = new MobileButton[]
            {
                MobileButton_Order.Instance, MobileButton_Attack.Instance, MobileButton_Acquire.Instance,
                MobileButton_Cancel.Instance, MobileButton_Cycle.Instance, MobileButton_EndTurn.Instance,
                MobileButton_PauseMenu.Instance, MobileButton_PlayerInfoMenu.Instance,
                MobileButton_AIFastForward.Instance, MobileButton_StoryForward.Instance,
                MobileButton_SelectionInfoBubble.Instance, MobileButton_AsyncChat.Instance,
                MobileButton_OnlineChat.Instance,
            };
            foreach (MobileButton b in buttons)
            {
                if (b.Visible && b.GetTouchBoundingBox().Contains(pos))
                    return true;
            }
            return false;
        }

        public static Microsoft.Xna.Framework.Input.MouseCursor GetSystemCursor(CursorType type)
        {
            switch (type)
            {
                case CursorType.Move: return Microsoft.Xna.Framework.Input.MouseCursor.Hand;
                case CursorType.Attack:
                case CursorType.Spell: return Microsoft.Xna.Framework.Input.MouseCursor.Crosshair;
                case CursorType.Use:
                case CursorType.MultipleActions: return Microsoft.Xna.Framework.Input.MouseCursor.Hand;
                case CursorType.MapScrollAvailable: return Microsoft.Xna.Framework.Input.MouseCursor.SizeAll;
                case CursorType.MapScrollActive: return Microsoft.Xna.Framework.Input.MouseCursor.SizeAll;
                default: return Microsoft.Xna.Framework.Input.MouseCursor.Arrow;
            }
        }

        private void ApplyCursor()
        {
            try
            {
                Mouse.SetCursor(GetSystemCursor(m_cursor));
            }
            catch (InvalidOperationException)
            {
                // No window to set it on (no game running).
            }
        }
    }
}
