using Microsoft.Xna.Framework;

using AngelXNA.Infrastructure;
using AngelXNA.Input;
using AngelXNA.UI;
using TBS.Properties;

namespace TBS
{
    /// <summary>
    /// The game pad hints of the battle screen: what A, B, X and Y do right now, one row each,
    /// stacked in the bottom corner on the side of the player scroll (Location; None hides them).
    /// A row shows while its hint is Active and has text, a game pad is connected and the current
    /// player is not playing from another machine.
    /// </summary>
    public class ButtonHints
    {
        /// <summary>
        /// One button's hint.
        /// </summary>
        public class ButtonHint
        {
            public bool Active { get; set; }
            public string Text { get; set; }

            internal InputManager.GamePadButton m_button;
            internal UILabel m_label;
            internal string m_shownText;

            internal ButtonHint(InputManager.GamePadButton button)
            {
                m_button = button;
                Text = "";
            }
        }

        private const string FONT_NAME = "ShowcardGothicUIMed";
        private const float SCREEN_MARGIN = 20.0f;
        private const float LINE_HEIGHT = 36.0f;

        private static ButtonHints s_instance;
        public static ButtonHints Instance
        {
            get
            {
                if (s_instance == null)
                    s_instance = new ButtonHints();
                return s_instance;
            }
        }

        public ButtonHint A { get; private set; }
        public ButtonHint B { get; private set; }
        public ButtonHint X { get; private set; }
        public ButtonHint Y { get; private set; }

        private ButtonHint[] m_hints;
        private UnitOwner m_unitOwner;
        private PlayerScroll.LocationType m_location = PlayerScroll.LocationType.None;
        private HintUpdater m_updater;
        private bool m_bHidden;

        public PlayerScroll.LocationType Location
        {
            get { return m_location; }
            set
            {
                m_location = value;
                m_bHidden = false;
                Refresh();
            }
        }

        private ButtonHints()
        {
            A = new ButtonHint(InputManager.GamePadButton.A);
            B = new ButtonHint(InputManager.GamePadButton.B);
            X = new ButtonHint(InputManager.GamePadButton.X);
            Y = new ButtonHint(InputManager.GamePadButton.Y);
            m_hints = new ButtonHint[] { Y, X, B, A };
            m_updater = new HintUpdater(this);
        }

        /// <summary>
        /// Clears every hint.
        /// </summary>
        public void SetDefaultHints()
        {
            SetDefaultHints(true);
        }

        /// <summary>
        /// Clears every hint; with bShow false the hints also stay hidden until the game next
        /// places them (Location) or gives them a player (SetUnitOwner).
        /// </summary>
        public void SetDefaultHints(bool bShow)
        {
            for (int i = 0; i < m_hints.Length; ++i)
            {
                m_hints[i].Active = false;
                m_hints[i].Text = "";
            }
            m_bHidden = !bShow;
            Refresh();
        }

        /// <summary>
        /// Only A shows, as OK.
        /// </summary>
        public void SetOkHint()
        {
            SetDefaultHints();
            A.Active = true;
            A.Text = AllResources.DLG_OK;
            Refresh();
        }

        /// <summary>
        /// The hints follow this player; they are hidden while a remote player has the turn.
        /// </summary>
        public void SetUnitOwner(UnitOwner owner)
        {
            m_unitOwner = owner;
            m_bHidden = false;
            Refresh();
        }

        /// <summary>
        /// Plays the bounce of every shown hint again, to draw the eye after a change.
        /// </summary>
        public void ForceButtonReBounce()
        {
            for (int i = 0; i < m_hints.Length; ++i)
            {
                UILabel label = m_hints[i].m_label;
                if (label != null && label.IsAddedToWorld)
                {
                    label.Bounce = false;
                    label.Bounce = true;
                }
            }
        }

        private bool ShouldShow(ButtonHint hint)
        {
            return !m_bHidden && m_location != PlayerScroll.LocationType.None &&
                   hint.Active && !string.IsNullOrEmpty(hint.Text) &&
                   InputManager.Instance.IsGamePadConnected() &&
                   (m_unitOwner == null || !m_unitOwner.IsRemote);
        }

        /// <summary>
        /// Brings the shown rows in line with the hints; run every frame so hint changes show.
        /// </summary>
        private void Refresh()
        {
            for (int i = 0; i < m_hints.Length; ++i)
            {
                ButtonHint hint = m_hints[i];
                if (!ShouldShow(hint))
                {
                    if (hint.m_label != null && hint.m_label.IsAddedToWorld)
                        World.Instance.Remove(hint.m_label);
                    continue;
                }

                if (hint.m_label == null)
                {
                    hint.m_label = new UILabel();
                    hint.m_label.FontName = FONT_NAME;
                    hint.m_label.Color = TBSGameManager.DlgText_Normal;
                    hint.m_label.DropShadowColor = TBSGameManager.DlgDrpShdw_Normal;
                    hint.m_label.BounceCurveX = TBSGameManager.UITextBounceCurveX;
                    hint.m_label.BounceCurveY = TBSGameManager.UITextBounceCurveY;
                }

                if (hint.m_shownText != hint.Text)
                {
                    hint.m_shownText = hint.Text;
                    hint.m_label.Clear();
                    hint.m_label.AddImage(AngelXNA.UI.Screen.GetButtonImageName(hint.m_button));
                    hint.m_label.AddText(" " + hint.Text);
                    hint.m_label.CalcDisplay();
                }

                // Rows stack upwards from the bottom corner, Y on top and A at the bottom.
                bool bRight = m_location == PlayerScroll.LocationType.Right;
                hint.m_label.HorizontalAlignment = bRight ? AngelXNA.Actors.TextActor.Alignment.Right : AngelXNA.Actors.TextActor.Alignment.Left;
                hint.m_label.ClientDock = bRight ? UIWidget.ClientDockType.BottomRight : UIWidget.ClientDockType.BottomLeft;
                hint.m_label.ClientPosition = new Vector2(bRight ? -SCREEN_MARGIN : SCREEN_MARGIN,
                    -SCREEN_MARGIN - LINE_HEIGHT * (CountShownAfter(i) + 1));

                if (!hint.m_label.IsAddedToWorld)
                    World.Instance.Add(hint.m_label, "UI");
            }

            // While the hints have a place they are kept up to date every frame.
            bool bPlaced = m_location != PlayerScroll.LocationType.None;
            if (bPlaced && !m_updater.IsAddedToWorld)
                World.Instance.Add(m_updater, "UI");
            else if (!bPlaced && m_updater.IsAddedToWorld)
                World.Instance.Remove(m_updater);
        }

        private int CountShownAfter(int index)
        {
            int count = 0;
            for (int i = index + 1; i < m_hints.Length; ++i)
            {
                if (ShouldShow(m_hints[i]))
                    count++;
            }
            return count;
        }

        /// <summary>
        /// Keeps the rows up to date while the hints have a place.
        /// </summary>
        private class HintUpdater : Renderable
        {
            private ButtonHints m_owner;

            public HintUpdater(ButtonHints owner)
            {
                m_owner = owner;
            }

            public override void Update(GameTime aTime)
            {
                m_owner.Refresh();
            }
        }
    }
}
