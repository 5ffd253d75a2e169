using Microsoft.Xna.Framework;
using AngelXNA.Anim;
using AngelXNA.Infrastructure;

namespace AngelXNA.UI
{
    /// <summary>
    /// A screen that the GameManager stacks over the current screen: it is started when added,
    /// updated and drawn while on top, and stopped and popped once IsDone returns true. Input
    /// comes through the delegates and listeners a dialog registers in Start, and only from the
    /// controller in PlayerIndex unless UseAnyController is set.
    /// </summary>
    public class Dialog : Screen
    {
        /// <summary>
        /// Separator between folders of a content name.
        /// </summary>
        protected static readonly string PathSeparator = "\\";

        public static int BaseWindowWidth
        {
            get { return UIWidget.BaseWindowWidth; }
        }

        public static int BaseWindowHeight
        {
            get { return UIWidget.BaseWindowHeight; }
        }

        protected bool m_bDone;
        /// <summary>
        /// Seconds left before directional input is taken again.
        /// </summary>
        protected float m_inputDelay;
        /// <summary>
        /// Panel drawn behind the dialog, made by SetBackground and fitted by UpdateBackground.
        /// </summary>
        protected UIWidget m_background;
        /// <summary>
        /// Space the background leaves around what it frames, in pixels.
        /// </summary>
        protected Vector2 m_backgroundBorder;

        private Color m_colorNormal = new Color(164, 164, 164, 255);
        private Color m_colorHighlight = Color.White;
        private Color m_colorDisabled = new Color(64, 64, 64);
        private Color m_colorDrpShdwNormal = Color.Transparent;
        private Color m_colorDrpShdwHighlight = Color.Transparent;
        private string m_fontName = "Console";

        public Color TextColor_Highlight
        {
            get { return m_colorHighlight; }
            set { m_colorHighlight = value; }
        }

        public Color TextColor_Normal
        {
            get { return m_colorNormal; }
            set { m_colorNormal = value; }
        }

        public Color TextColor_Disabled
        {
            get { return m_colorDisabled; }
            set { m_colorDisabled = value; }
        }

        public Color DropShadow_Highlight
        {
            get { return m_colorDrpShdwHighlight; }
            set { m_colorDrpShdwHighlight = value; }
        }

        public Color DropShadow_Normal
        {
            get { return m_colorDrpShdwNormal; }
            set { m_colorDrpShdwNormal = value; }
        }

        /// <summary>
        /// Optional bounce curves for highlighted text.
        /// </summary>
        public Curve HighlightText_BounceCurveX { get; set; }
        public Curve HighlightText_BounceCurveY { get; set; }

        public virtual string FontName
        {
            get { return m_fontName; }
            set { m_fontName = value; }
        }

        /// <summary>
        /// Controller whose input the dialog takes.
        /// </summary>
        public PlayerIndex PlayerIndex { get; set; }

        /// <summary>
        /// Takes input from every controller instead of only PlayerIndex.
        /// </summary>
        public bool UseAnyController { get; set; }

        /// <summary>
        /// When true, the dialogs below stay drawn while this one is up.
        /// </summary>
        public virtual bool DisplayExistingDialogs
        {
            get { return false; }
        }

        public Dialog()
        {
            PlayerIndex = PlayerIndex.One;
        }

        public virtual bool IsDone()
        {
            return m_bDone;
        }

        /// <summary>
        /// Marks the dialog done, so the GameManager closes it at its next update.
        /// </summary>
        public virtual void Clear()
        {
            m_bDone = true;
        }

        public override void Start()
        {
            base.Start();

            m_bDone = false;
            m_inputDelay = Screen.INITIAL_INPUT_DELAY;

            // Added before anything the subclass adds, so it is drawn behind it.
            if (m_background != null)
            {
                World.Instance.Add(m_background, "UI");
            }
        }

        public override void Stop()
        {
            if (m_background != null)
            {
                World.Instance.Remove(m_background);
            }

            base.Stop();
        }

        public override bool IsActive()
        {
            return World.Instance.GameManager != null && World.Instance.GameManager.GetCurrentDialog() == this;
        }

        /// <summary>
        /// Uses the texture as the dialog's panel; border is the space it leaves around the
        /// content when UpdateBackground fits it.
        /// </summary>
        protected void SetBackground(string textureName, int borderX, int borderY)
        {
            if (m_background != null && m_background.IsAddedToWorld)
            {
                World.Instance.Remove(m_background);
            }

            m_background = new UIWidget();
            m_background.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.None;
            m_background.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.None;
            m_background.SetSprite(textureName);
            m_backgroundBorder = new Vector2(borderX, borderY);
        }

        /// <summary>
        /// Fits the background around the box, which is in window pixels, plus the border.
        /// </summary>
        protected virtual void UpdateBackground(BoundingBox2D box)
        {
            if (m_background == null)
            {
                return;
            }

            m_background.ScreenPosition = box.Min - m_backgroundBorder;
            m_background.ScreenSize = (box.Max - box.Min) + m_backgroundBorder * 2.0f;
        }
    }
}
