/*
 * Tracks how many orders the current player has left this turn and draws one coloured flame per
 * order in a centred row near the top of the screen. Callers report turn changes, issued or
 * cancelled orders and selection changes; each of these calls reassigns flame owners or the
 * selected executor and then recomputes every flame's state and colour. Update places the flames
 * and the mission text in screen space and counts down the text's display time. Render draws the
 * flames and the text itself, and only when a location is set and the user has not hidden the row.
 */
using System.Collections.Generic;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TBS
{
    /// <summary>
    /// The row of order flames at the top of the screen: one flame per order the player may give
    /// this turn (MaxOrders). Issuing an order to a unit or building uses a flame, cancelling gives it
    /// back; the flame of the executor that is selected is highlighted and the one of the executor
    /// carrying out its order burns. A mission text can be shown under the row for a while.
    /// </summary>
    public class OrdersHUD : Actor
    {
        public enum LocationType
        {
            None,
            Top,
        }

        /// <summary>
        /// One order flame.
        /// </summary>
        public class OrderFlameFX : Actor
        {
            public enum State
            {
                Available,
                Selected,
                Used,
                Active,
            }

            /// <summary>
            /// Set by the owning HUD's Refresh, which then calls this flame's Refresh to turn the
            /// state into a colour.
            /// </summary>
            public State FlameState = State.Available;
            /// <summary>
            /// The executor whose order uses this flame, or null while the flame is still free.
            /// </summary>
            public IOrderExecutor Executor;

            public OrderFlameFX()
            {
                Size = new Vector2(FLAME_SIZE);
            }

            public void Refresh()
            {
                switch (FlameState)
                {
                    // Used has no case of its own and falls to the default grey.
                    case State.Available: Color = Color.OrangeRed; break;
                    case State.Selected: Color = Color.Yellow; break;
                    case State.Active: Color = Color.White; break;
                    default: Color = Color.DimGray; break;
                }
            }
        }

        const float FLAME_SIZE = 1.0f;
        const float FLAME_SCREEN_SPACING = 48.0f;
        const float TOP_SCREEN_Y = 40.0f;
        const string FONT_NAME = "ShowcardGothicUIMed";

        private static OrdersHUD s_instance;
        public static OrdersHUD Instance
        {
            get
            {
                // Created on first access and kept for the rest of the run.
                if (s_instance == null)
                    s_instance = new OrdersHUD();
                return s_instance;
            }
        }

        private List<OrderFlameFX> m_flames = new List<OrderFlameFX>();
        private LocationType m_location = LocationType.None;
        private IOrderExecutor m_selected;
        private TextActor m_missionText = new TextActor(FONT_NAME, "", TextActor.Alignment.Center);
        private float m_missionTextTime;

        public LocationType Location
        {
            get { return m_location; }
            set { m_location = value; }
        }

        /// <summary>
        /// Set when the user hid the row; cleared at each turn start.
        /// </summary>
        public bool UserOverride { get; set; }

        public int MaxOrders
        {
            get { return m_flames.Count; }
            // Growing appends free flames at the end. Shrinking drops flames from the end along
            // with any executors on them. For example, 3 flames set to 5 adds 2, and 5 set to 2
            // removes the 3 flames at indices 2 to 4.
            set
            {
                while (m_flames.Count < value)
                    m_flames.Add(new OrderFlameFX());
                if (m_flames.Count > value)
                    m_flames.RemoveRange(value, m_flames.Count - value);
                Refresh();
            }
        }

        /// <summary>
        /// Orders not yet given this turn.
        /// </summary>
        public int OrdersLeft
        {
            get
            {
                // Counts the flames with no executor. For example, 4 flames with one order issued
                // gives 3.
                int n = 0;
                for (int i = 0; i < m_flames.Count; ++i)
                {
                    if (m_flames[i].Executor == null)
                        ++n;
                }
                return n;
            }
        }

        public void StartTurn()
        {
            for (int i = 0; i < m_flames.Count; ++i)
            {
                // Frees every flame for the new turn. Flames are not added or removed here.
                m_flames[i].Executor = null;
            }
            m_selected = null;
            Refresh();
        }

        public void EndTurn()
        {
            m_selected = null;
            Refresh();
        }

        /// <summary>
        /// Gives the executor the first free flame from the left. When none is free, nothing is
        /// recorded but the row is still refreshed. It does not check whether the executor already
        /// holds a flame, so a second call takes a second flame.
        /// </summary>
        public void IssueOrders(IOrderExecutor executor)
        {
            for (int i = 0; i < m_flames.Count; ++i)
            {
                if (m_flames[i].Executor == null)
                {
                    m_flames[i].Executor = executor;
                    break;
                }
            }
            Refresh();
        }

        /// <summary>
        /// Marks a flame used for an executor that had its order before a save or a handover.
        /// </summary>
        public void RestoreOrders(IOrderExecutor executor)
        {
            IssueOrders(executor);
        }

        public void CancelOrders(IOrderExecutor executor)
        {
            // Searches from the right and frees only the last flame held by this executor.
            for (int i = m_flames.Count - 1; i >= 0; --i)
            {
                if (m_flames[i].Executor == executor)
                {
                    m_flames[i].Executor = null;
                    break;
                }
            }
            Refresh();
        }

        public void Select(IOrderExecutor executor)
        {
            m_selected = executor;
            Refresh();
        }

        public void Deselect(IOrderExecutor executor)
        {
            if (m_selected == executor)
                m_selected = null;
            Refresh();
        }

        /// <summary>
        /// Shares the selection slot with Select, so activating one executor replaces any
        /// selection.
        /// </summary>
        public void Activate(IOrderExecutor executor)
        {
            Select(executor);
        }

        /// <summary>
        /// Clears the selection only if this executor is the one selected.
        /// </summary>
        public void Deactivate(IOrderExecutor executor)
        {
            Deselect(executor);
        }

        public void SetMissionText(string text, float duration)
        {
            m_missionText.DisplayString = text;
            // A duration of zero or less never counts down in Update, so the text stays until it
            // is replaced.
            m_missionTextTime = duration;
        }

        private void Refresh()
        {
            bool bSelectedShown = false;
            for (int i = 0; i < m_flames.Count; ++i)
            {
                OrderFlameFX flame = m_flames[i];
                if (flame.Executor != null)
                {
                    // Active needs the executor to be both selected and executing its order.
                    // Otherwise a taken flame shows as used.
                    flame.FlameState = (flame.Executor == m_selected && flame.Executor.IsExecutingOrder) ? OrderFlameFX.State.Active : OrderFlameFX.State.Used;
                }
                else if (!bSelectedShown && m_selected != null && m_selected.IsOrderable && !ExecutorHasFlame(m_selected))
                {
                    // The flame the selected executor would use if given its order.
                    flame.FlameState = OrderFlameFX.State.Selected;
                    // Only the first free flame gets the preview. For example, flames [A, free,
                    // free] with an orderable B selected become Used, Selected, Available.
                    bSelectedShown = true;
                }
                else
                {
                    flame.FlameState = OrderFlameFX.State.Available;
                }
                flame.Refresh();
            }
        }

        /// <summary>
        /// Linear scan that Refresh uses to decide whether the selected executor still needs a
        /// preview flame.
        /// </summary>
        private bool ExecutorHasFlame(IOrderExecutor executor)
        {
            for (int i = 0; i < m_flames.Count; ++i)
            {
                if (m_flames[i].Executor == executor)
                    return true;
            }
            return false;
        }

        public override void Update(GameTime aTime)
        {
            base.Update(aTime);
            // The mission text is timed by elapsed game time, counted in seconds.
            float dt = (float)aTime.ElapsedGameTime.TotalSeconds;
            if (m_missionTextTime > 0.0f)
            {
                m_missionTextTime -= dt;
                if (m_missionTextTime <= 0.0f)
                    m_missionText.DisplayString = "";
            }

            Camera camera = World.Instance.Camera;
            if (camera == null)
                return;
            // Centres the row on the window. For example, 3 flames in a 1280-pixel window start at
            // 640 - 2*48*0.5 = 592, giving flames at 592, 640 and 688.
            float startX = camera.WindowWidth * 0.5f - (m_flames.Count - 1) * FLAME_SCREEN_SPACING * 0.5f;
            for (int i = 0; i < m_flames.Count; ++i)
            {
                m_flames[i].Position = camera.ScreenToWorld(new Vector2(startX + i * FLAME_SCREEN_SPACING, TOP_SCREEN_Y));
            }
            // The mission text sits one flame spacing below the row, at a screen y of 88.
            m_missionText.Position = camera.ScreenToWorld(new Vector2(camera.WindowWidth * 0.5f, TOP_SCREEN_Y + FLAME_SCREEN_SPACING));
        }

        public override void Render(Camera aCamera, GraphicsDevice aDevice)
        {
            // Location None hides the row even when the actor is visible.
            if (!Visible || m_location == LocationType.None || UserOverride)
                return;
            for (int i = 0; i < m_flames.Count; ++i)
            {
                m_flames[i].Render(aCamera, aDevice);
            }
            m_missionText.Render(aCamera, aDevice);
        }
    }
}
