using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using Microsoft.Xna.Framework;

namespace TBS
{
    /// <summary>
    /// The marker over the selected unit or building. It follows the selection's highlight
    /// position; while the selected unit carries out an order it shrinks away and the selection is
    /// locked to that unit (IsLocked), so only a forced SetSelection moves it. The proxy draws the
    /// marker again above the player scroll.
    /// </summary>
    public class SelectedActor : Actor
    {
        const float MOVE_TIME = 0.15f;
        const float SIZE_TIME = 0.2f;
        static readonly Vector2 MARKER_SIZE = new Vector2(2.0f, 2.0f);

        private static SelectedActor s_instance;
        private static ActorProxy s_proxy;

        public static SelectedActor Instance
        {
            get
            {
                if (s_instance == null)
                    s_instance = new SelectedActor();
                return s_instance;
            }
        }

        public static ActorProxy Proxy
        {
            get
            {
                if (s_proxy == null)
                {
                    s_proxy = new ActorProxy();
                    s_proxy.SourceActor = Instance;
                }
                return s_proxy;
            }
        }

        private ISelectable m_selection;
        private bool m_bLocked;

        public SelectedActor()
        {
            Size = MARKER_SIZE;
            Visible = false;
        }

        public ISelectable CurrentSelection
        {
            get { return m_selection; }
        }

        public bool IsLocked
        {
            get { return m_bLocked; }
        }

        public ISelectable GetSelection()
        {
            return m_selection;
        }

        public void SetSelection(ISelectable selection)
        {
            SetSelection(selection, false, false);
        }

        public void SetSelection(ISelectable selection, bool bInstant)
        {
            SetSelection(selection, bInstant, false);
        }

        /// <summary>
        /// Points the marker at a selection (null hides it) and hands a selection to the play
        /// screen. bInstant jumps there instead of gliding; bForce replaces a locked selection.
        /// </summary>
        public void SetSelection(ISelectable selection, bool bInstant, bool bForce)
        {
            if (m_bLocked && !bForce && selection != m_selection)
                return;

            if (bForce)
                m_bLocked = false;

            m_selection = selection;
            if (m_selection == null)
            {
                Visible = false;
                return;
            }

            // The play screen holds the selection itself: it selects the unit and moves the camera.
            ScreenPlayLevel level = World.Instance.GameManager.GetCurrentScreen() as ScreenPlayLevel;
            if (level != null)
            {
                level.SelectObject(m_selection);
            }

            Visible = !m_bLocked;
            Vector2 target = m_selection.SelectHighlightPosition;
            if (bInstant)
            {
                ClearMoveTo();
                Position = target;
            }
            else
            {
                MoveTo(target, MOVE_TIME, true);
            }
        }

        /// <summary>
        /// The selected unit starts its order: the marker shrinks away and stays on that unit.
        /// </summary>
        public void DisappearShrink()
        {
            m_bLocked = true;
            ChangeSizeTo(Vector2.Zero, SIZE_TIME, true);
        }

        /// <summary>
        /// The order ended: the marker grows back and can move again.
        /// </summary>
        public void AppearGrow()
        {
            m_bLocked = false;
            Visible = m_selection != null;
            ChangeSizeTo(MARKER_SIZE, SIZE_TIME, true);
        }

        public void StartGame()
        {
            m_selection = null;
            m_bLocked = false;
            Size = MARKER_SIZE;
            Visible = false;
        }

        public void EndGame()
        {
            StartGame();
        }

        public override void Update(GameTime aTime)
        {
            base.Update(aTime);
            if (m_selection != null && !InMoveTo())
            {
                Position = m_selection.SelectHighlightPosition;
            }
        }
    }
}
