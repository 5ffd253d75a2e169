using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.Input;

namespace AngelXNA.UI
{
    /// <summary>
    /// Full-screen loading screen. StartLoad shows it; once it has been drawn, the DoLoad work
    /// runs, then OnLoadCompleted is raised. When someone listens to OnLoadConfirmed the screen
    /// then waits with ContinueText until the player presses a button, key, the mouse or the
    /// screen, raises OnLoadConfirmed and goes away; otherwise it goes away at once. Each event's
    /// handlers are dropped once raised, so every load adds its own.
    /// </summary>
    public class LoadingDisplay : Renderable
    {
        public delegate void DoLoadEventHandler(object sender, EventArgs e);
        public delegate void LoadCompletedEventHandler(object sender, EventArgs e);

        public const string LAYER_NAME = "LoadingDisplay";
        /// <summary>
        /// Above the UI (1000) and the tutorial tips (1001 to 1003).
        /// </summary>
        private const int LAYER_DRAW_ORDER = 2000;
        private const string FONT_NAME = "Console";

        private enum State
        {
            Idle,
            /// <summary>
            /// Shown, waiting for its first frame to be drawn before the work runs.
            /// </summary>
            Starting,
            Loading,
            WaitingForConfirm
        }

        private static LoadingDisplay s_instance;
        public static LoadingDisplay Instance
        {
            get
            {
                if (s_instance == null)
                    s_instance = new LoadingDisplay();
                return s_instance;
            }
        }

        public event DoLoadEventHandler DoLoad;
        public event LoadCompletedEventHandler OnLoadCompleted;
        public event LoadCompletedEventHandler OnLoadConfirmed;

        private State m_state = State.Idle;
        private bool m_bDrawn;
        private string m_message;
        private Random m_random = new Random();

        /// <summary>
        /// Texture drawn over the whole window while loading; null for none.
        /// </summary>
        public string BackgroundImageName { get; set; }

        /// <summary>
        /// When set, the window is cleared to black under the loading screen.
        /// </summary>
        public bool ClearDisplay { get; set; }

        public string LoadingText { get; set; }

        /// <summary>
        /// Shown while waiting for the player to confirm.
        /// </summary>
        public string ContinueText { get; set; }

        /// <summary>
        /// Groups of tips; one tip of one group, picked at random, is shown while loading.
        /// </summary>
        public string[][] LoadingMessages { get; set; }

        /// <summary>
        /// True while the work has not finished.
        /// </summary>
        public bool IsLoading
        {
            get { return m_state == State.Starting || m_state == State.Loading; }
        }

        /// <summary>
        /// True from StartLoad until the screen goes away.
        /// </summary>
        public bool IsActive
        {
            get { return m_state != State.Idle; }
        }

        private LoadingDisplay()
        {
            LoadingText = "";
            ContinueText = "";
            m_pointerListener = new PointerListener(this);
            PrepareLayer();
        }

        /// <summary>
        /// Puts the loading layer above everything else, drawn in the order things are added.
        /// </summary>
        private static void PrepareLayer()
        {
            World.Instance.SetLayerDrawOrder(LAYER_NAME, LAYER_DRAW_ORDER);
            World.Instance.SetLayerSort(LAYER_NAME, false);
        }

        public void StartLoad()
        {
            m_message = PickMessage();
            m_bDrawn = false;
            m_state = State.Starting;

            if (!IsAddedToWorld)
            {
                PrepareLayer();
                World.Instance.Add(this, LAYER_NAME);
            }
        }

        /// <summary>
        /// Drops the pending load and its handlers and takes the screen away.
        /// </summary>
        public void AbortLoad()
        {
            DoLoad = null;
            OnLoadCompleted = null;
            OnLoadConfirmed = null;
            Finish();
        }

        private string PickMessage()
        {
            if (LoadingMessages == null || LoadingMessages.Length == 0)
                return null;

            string[] group = LoadingMessages[m_random.Next(LoadingMessages.Length)];
            if (group == null || group.Length == 0)
                return null;

            return group[m_random.Next(group.Length)];
        }

        private void Finish()
        {
            if (m_state == State.WaitingForConfirm)
            {
                UnregisterConfirm();
            }

            m_state = State.Idle;
            if (IsAddedToWorld)
            {
                World.Instance.Remove(this);
            }
        }

        public override void Update(GameTime aTime)
        {
            if (m_state != State.Starting || !m_bDrawn)
                return;

            m_state = State.Loading;

            DoLoadEventHandler doLoad = DoLoad;
            DoLoad = null;
            if (doLoad != null)
                doLoad(this, EventArgs.Empty);

            // The work may have aborted the load.
            if (m_state != State.Loading)
                return;

            LoadCompletedEventHandler completed = OnLoadCompleted;
            OnLoadCompleted = null;
            if (completed != null)
                completed(this, EventArgs.Empty);

            if (m_state != State.Loading)
                return;

            if (OnLoadConfirmed != null)
            {
                m_state = State.WaitingForConfirm;
                RegisterConfirm();
            }
            else
            {
                Finish();
            }
        }

        #region Confirm

        private void RegisterConfirm()
        {
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.A, OnConfirmButton, this, true);
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.Start, OnConfirmButton, this, true);
            InputManager.Instance.AssignOnKeyDownDelegate(Keys.Enter, OnConfirmKey, this, true);
            InputManager.Instance.AssignOnKeyDownDelegate(Keys.Space, OnConfirmKey, this, true);
            InputManager.Instance.AssignOnKeyDownDelegate(Keys.Escape, OnConfirmKey, this, true);
            InputManager.Instance.RegisterMouseListener(m_pointerListener);
            InputManager.Instance.RegisterTouchListener(m_pointerListener);
        }

        private void UnregisterConfirm()
        {
            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.A, OnConfirmButton, this);
            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.Start, OnConfirmButton, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(Keys.Enter, OnConfirmKey, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(Keys.Space, OnConfirmKey, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(Keys.Escape, OnConfirmKey, this);
            InputManager.Instance.UnregisterMouseListener(m_pointerListener);
            InputManager.Instance.UnregisterTouchListener(m_pointerListener);
        }

        private void Confirm()
        {
            if (m_state != State.WaitingForConfirm)
                return;

            LoadCompletedEventHandler confirmed = OnLoadConfirmed;
            OnLoadConfirmed = null;
            Finish();
            if (confirmed != null)
                confirmed(this, EventArgs.Empty);
        }

        private void OnConfirmButton(object o, InputManager.GamePadButton button, int controllerIndex)
        {
            Confirm();
        }

        private void OnConfirmKey(object o, Keys key)
        {
            Confirm();
        }

        private PointerListener m_pointerListener;

        /// <summary>
        /// Takes every click and touch while the screen waits, and confirms on release.
        /// </summary>
        private class PointerListener : IMouseListener, ITouchListener
        {
            private LoadingDisplay m_owner;

            public PointerListener(LoadingDisplay owner)
            {
                m_owner = owner;
            }

            public bool MouseDownEvent(Vector2 screenCoordinates, InputManager.MouseButton button) { return true; }
            public bool MouseUpEvent(Vector2 screenCoordinates, InputManager.MouseButton button) { m_owner.Confirm(); return true; }
            public bool MouseMotionEvent(Vector2 screenCoordinates) { return true; }
            public bool MouseWheelEvent(int scrollValue, int delta) { return true; }
            public bool MouseDoubleClickEvent(Vector2 screenCoordinates, InputManager.MouseButton button) { return true; }
            public bool TouchDownEvent(int id, Vector2 screenCoordinates) { return true; }
            public bool TouchUpEvent(int id, Vector2 screenCoordinates) { m_owner.Confirm(); return true; }
            public bool TouchMotionEvent(int id, Vector2 screenCoordinates) { return true; }
            public bool TouchGesture(InputManager.TouchGesture gesture, Vector2 pos1, Vector2 pos2, Vector2 delta1, Vector2 delta2) { return true; }
            public void TouchReset() { }
        }

        #endregion Confirm

        public override void Render(Camera aCamera, GraphicsDevice aDevice)
        {
            m_bDrawn = true;
            if (m_state == State.Idle || aCamera == null)
                return;

            if (!World.Instance.IsRenderBatchActive)
            {
                World.Instance.RenderStateManager.Begin(ObjectSpace.SCREEN_SPACE);
            }

            Rectangle window = new Rectangle(0, 0, aCamera.WindowWidth, aCamera.WindowHeight);

            if (ClearDisplay)
            {
                World.Instance.RenderStateManager.Draw(Actor.GetDefaultTexture(), window, Color.Black);
            }

            if (!string.IsNullOrEmpty(BackgroundImageName))
            {
                Texture2D background = World.Instance.LoadContent<Texture2D>(BackgroundImageName);
                if (background != null)
                    World.Instance.RenderStateManager.Draw(background, window, Color.White);
            }

            SpriteFont font = FontCache.Instance[FONT_NAME];
            if (font == null)
                return;

            string status = m_state == State.WaitingForConfirm ? ContinueText : LoadingText;
            if (!string.IsNullOrEmpty(status))
            {
                Vector2 size = font.MeasureString(status);
                Vector2 pos = new Vector2(window.Width - size.X - 40, window.Height - size.Y - 40);
                World.Instance.RenderStateManager.DrawString(font, status, pos, Color.White);
            }

            if (!string.IsNullOrEmpty(m_message))
            {
                Vector2 size = font.MeasureString(m_message);
                Vector2 pos = new Vector2((window.Width - size.X) * 0.5f, window.Height * 0.75f);
                World.Instance.RenderStateManager.DrawString(font, m_message, pos, Color.White);
            }
        }
    }
}
