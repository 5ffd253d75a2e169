/*
 * Implements a screen-space UI actor that stores each position and size twice: once in a fixed
 * base resolution (1280x720 by default) and once in real window pixels derived from it. ClientDock
 * picks an anchor on the parent widget's rectangle, or on the window when there is no parent, and
 * ClientPosition is the offset from that anchor. Setting ScreenPosition recomputes the offset and
 * the pixel copy, then repositions every child from its own anchor and offset, so moves cascade
 * down the tree. Visible, Enabled and world membership also cascade to children. Rendering
 * stretches the sprite texture over the pixel rectangle and applies a curve-driven bounce scale
 * around its centre.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.Infrastructure.Intervals;

namespace AngelXNA.UI
{
    public class UIWidget : Actor
    {
        #region Enums
        /// <summary>
        /// Chooses which window-to-base ratio scales a base-resolution value into pixels: ByXY
        /// scales each axis by its own ratio, ByX applies the width ratio to both axes, ByY applies
        /// the height ratio to both, and None keeps the value unscaled.
        /// </summary>
        public enum BaseResolutionAdjust : byte
        {
            None = 0,
            ByX,
            ByY,
            ByXY
        }

        /// <summary>
        /// Nine anchor points on the parent rectangle, or on the window, that ClientPosition is
        /// measured from; GetClientDockPosition computes them.
        /// </summary>
        public enum ClientDockType : byte
        {
            TopLeft = 0,
            TopCenter,
            TopRight,
            MiddleLeft,
            MiddleCenter,
            MiddleRight,
            BottomLeft,
            BottomCenter,
            BottomRight
        }
        #endregion Enums
        #region Data Members
        /// <summary>
        /// Becomes true only at the end of AddedToWorld; AddChild and RemoveChild read it to decide
        /// whether a child must join or leave the world immediately.
        /// </summary>
        protected bool m_bAddedToWorld = false;
        
        /// <summary>
        /// Position in base-resolution units, returned by ScreenPosition and used by children as
        /// their dock reference.
        /// </summary>
        protected Vector2 m_screenPosBaseRes;
        /// <summary>
        /// Position in real window pixels, used for drawing and for the world-space Position
        /// getter.
        /// </summary>
        protected Vector2 m_screenPosAdjustRes;
        protected Vector2 m_screenSizeBaseRes;
        protected Vector2 m_screenSizeAdjustRes;
        /// <summary>
        /// Offset from the current dock anchor in base units; it is reapplied whenever the parent
        /// moves, the dock changes or the resolution is refreshed.
        /// </summary>
        protected Vector2 m_clientPos;
        bool m_bHasFocus = false;
        #endregion Data Members
        #region Static Members

        /// <summary>
        /// Base resolution all base-unit values refer to. For example, a 1920-pixel-wide window
        /// gives a width ratio of 1920 / 1280 = 1.5.
        /// </summary>
        public static int BaseWindowWidth = 1280;
        public static int BaseWindowHeight = 720;

        #endregion Static Members
        internal UICancelEventArgs CancelEventArgs = new UICancelEventArgs();

        string m_fontName = "Console";
        public virtual string FontName
        {
            get { return m_fontName; }
            set { m_fontName = value; }
        }

        string m_text = "";
        public virtual string Text
        {
            get { return m_text; }
            set { m_text = value; }
        }

        BaseResolutionAdjust m_baseAdjustPos = BaseResolutionAdjust.ByXY;
        public virtual BaseResolutionAdjust BaseResolutionAdjustPosition
        {
            get { return m_baseAdjustPos; }
            // The new mode is not applied to the stored pixel position until ScreenPosition is set
            // again or UpdateResolutionDisplay runs.
            set
            {
                m_baseAdjustPos = value;
            }
        }

        /// <summary>
        /// No initialiser, so size scaling starts as None, the enum's zero value, while position
        /// scaling defaults to ByXY.
        /// </summary>
        BaseResolutionAdjust m_baseAdjustSize;
        public virtual BaseResolutionAdjust BaseResolutionAdjustSize
        {
            get { return m_baseAdjustSize; }
            set
            {
                m_baseAdjustSize = value;
            }
        }

        ClientDockType m_dock = ClientDockType.TopLeft;

        protected List<UIWidget> m_childWidgets = new List<UIWidget>();

        private UIWidget m_parent = null;
        /// <summary>
        /// Setting the value recurses through all descendants; the getter reports only this
        /// widget's own flag.
        /// </summary>
        public override bool Visible
        {
            set
            {
                base.Visible = value;
                for (int i = 0; i < m_childWidgets.Count; ++i)
                {
                    m_childWidgets[i].Visible = value;
                }
            }

            get
            {
                return base.Visible;
            }
        }

        /// <summary>
        /// Same cascade as Visible: every descendant receives the new value, and the getter reads
        /// only this widget.
        /// </summary>
        public override bool Enabled
        {
            set
            {
                base.Enabled = value;

                for (int i = 0; i < m_childWidgets.Count; ++i)
                {
                    m_childWidgets[i].Enabled = value;
                }
            }

            get
            {
                return base.Enabled;
            }
        }

        /// <summary>
        /// World-space position. The setter turns the camera's pixel position into base units by
        /// scaling each axis by base/window, whatever BaseResolutionAdjustPosition is. For example,
        /// pixel X 960 in a 1920-wide window gives base X 640.
        /// </summary>
        public override Vector2 Position
        {
            set
            {
                m_screenPosBaseRes = m_screenPosAdjustRes = World.Instance.Camera.WorldToScreen(value);
                
                if (AngelXNA.Infrastructure.World.Instance.Camera.WindowWidth != BaseWindowWidth)
                {
                    m_screenPosBaseRes.X *= (float)BaseWindowWidth / (float)AngelXNA.Infrastructure.World.Instance.Camera.WindowWidth;
                }

                if (AngelXNA.Infrastructure.World.Instance.Camera.WindowHeight != BaseWindowHeight)
                {
                    m_screenPosBaseRes.Y *= (float)BaseWindowHeight / (float)AngelXNA.Infrastructure.World.Instance.Camera.WindowHeight;
                }

                // Going through ScreenPosition rebuilds the client offset, marks the screen box
                // dirty and moves the children. The raw window pixels are then restored.
                Vector2 adjusted = m_screenPosAdjustRes;
                ScreenPosition = m_screenPosBaseRes;
                m_screenPosAdjustRes = adjusted;

                _dirtyBB = true;
            }

            get
            {
                // Converts the stored pixel position back to world space, so a value written
                // through the setter reads back unchanged.
                return World.Instance.Camera.ScreenToWorld(m_screenPosAdjustRes);
            }
        }

        /// <summary>
        /// World-space size. The setter converts it to pixels, scales each axis by base/window into
        /// base units, and lets ScreenSize derive the pixel size under the current size mode.
        /// </summary>
        public override Vector2 Size
        {
            get
            {
                return World.Instance.Camera.ScreenSizeToWorldSize(m_screenSizeAdjustRes);
            }
            set
            {
                Vector2 newValue = World.Instance.Camera.WorldSizeToScreenSize(value);
                if (World.Instance.Camera.WindowWidth != BaseWindowWidth)
                {
                    newValue.X *= (float)BaseWindowWidth / (float)World.Instance.Camera.WindowWidth;
                }

                if (World.Instance.Camera.WindowHeight != BaseWindowHeight)
                {
                    newValue.Y *= (float)BaseWindowHeight / (float)World.Instance.Camera.WindowHeight;
                }

                ScreenSize = newValue;
            }
        }

        /// <summary>
        /// Only re-bases the client offset; the child lists themselves are kept by AddChild and
        /// RemoveChild, which call this.
        /// </summary>
        public UIWidget Parent
        {
            set
            {
                if (value != null)
                {
                    // Adjust client offset for new parent
                    m_clientPos = ScreenPosition - value.ScreenPosition;
                }
                else
                {
                    // With no parent, the offset is measured from the window origin, so it equals
                    // the widget's own base-unit position.
                    m_clientPos = m_screenPosBaseRes;
                }

                m_parent = value;
            }

            get
            {
                return m_parent;
            }
        }

        public bool IsAddedToWorld
        {
            get { return m_bAddedToWorld; }
        }
        
        public Vector2 ResolutionAdjustedScreenPosition
        {
            get
            {
                return m_screenPosAdjustRes;
            }
        }

        public Vector2 ResolutionAdjustedScreenSize
        {
            get
            {
                return m_screenSizeAdjustRes;
            }
        }

        /// <summary>
        /// Base-unit position. The setter derives the client offset, scales a pixel copy according
        /// to the position mode, marks both bounding boxes dirty, and then moves each child to its
        /// anchor plus offset; this recurses down the tree.
        /// </summary>
        public virtual Vector2 ScreenPosition
        {
            get { return m_screenPosBaseRes; }
            set
            {
                m_clientPos = value - GetClientDockPosition(m_dock);

                m_screenPosAdjustRes = value;
                if (m_baseAdjustPos == BaseResolutionAdjust.ByXY)
                {
                    // ByXY at 1920x1080: (640,360) becomes (640*1.5, 360*1.5) = (960,540).
                    m_screenPosAdjustRes.X *= (float)World.Instance.Camera.WindowWidth / (float)BaseWindowWidth;
                    m_screenPosAdjustRes.Y *= (float)World.Instance.Camera.WindowHeight / (float)BaseWindowHeight;
                }
                else if (m_baseAdjustPos == BaseResolutionAdjust.ByX)
                {
                    m_screenPosAdjustRes.X *= (float)World.Instance.Camera.WindowWidth / (float)BaseWindowWidth;
                    // ByX uses the width ratio on Y as well, which keeps proportions when only the
                    // width differs from the base.
                    m_screenPosAdjustRes.Y *= (float)World.Instance.Camera.WindowWidth / (float)BaseWindowWidth;
                }
                else if (m_baseAdjustPos == BaseResolutionAdjust.ByY)
                {
                    m_screenPosAdjustRes.X *= (float)World.Instance.Camera.WindowHeight / (float)BaseWindowHeight;
                    m_screenPosAdjustRes.Y *= (float)World.Instance.Camera.WindowHeight / (float)BaseWindowHeight;
                }

                // Must be stored before the child loop, because each child's GetClientDockPosition
                // reads this widget's ScreenPosition as its anchor origin.
                m_screenPosBaseRes = value;

                m_bDirtyScreenBB = true;
                _dirtyBB = true;
                        
                for(int i = 0; i < m_childWidgets.Count; ++i)
                {
                    m_childWidgets[i].ScreenPosition = m_childWidgets[i].GetClientDockPosition(m_childWidgets[i].m_dock) + m_childWidgets[i].m_clientPos;
                }
            }
        }

        /// <summary>
        /// Base-unit size. The setter scales a pixel copy by the size mode in the same way as
        /// ScreenSize's position counterpart and invalidates both bounding boxes; the base-unit
        /// value is kept as given.
        /// </summary>
        public virtual Vector2 ScreenSize
        {
            set
            {
                m_screenSizeBaseRes = m_screenSizeAdjustRes = value;
                if (m_baseAdjustSize == BaseResolutionAdjust.ByXY)
                {
                    m_screenSizeAdjustRes.X *= (float)World.Instance.Camera.WindowWidth / (float)BaseWindowWidth;
                    m_screenSizeAdjustRes.Y *= (float)World.Instance.Camera.WindowHeight / (float)BaseWindowHeight;
                }
                else if (m_baseAdjustSize == BaseResolutionAdjust.ByX)
                {
                    m_screenSizeAdjustRes.X *= (float)World.Instance.Camera.WindowWidth / (float)BaseWindowWidth;
                    m_screenSizeAdjustRes.Y *= (float)World.Instance.Camera.WindowWidth / (float)BaseWindowWidth;
                }
                else if (m_baseAdjustSize == BaseResolutionAdjust.ByY)
                {
                    m_screenSizeAdjustRes.X *= (float)World.Instance.Camera.WindowHeight / (float)BaseWindowHeight;
                    m_screenSizeAdjustRes.Y *= (float)World.Instance.Camera.WindowHeight / (float)BaseWindowHeight;
                }

                m_bDirtyScreenBB = true;
                _dirtyBB = true;
            }
            get
            {
                return m_screenSizeBaseRes;
            }
        }

        /// <summary>
        /// Offset from the dock anchor in base units. The setter places the widget at anchor plus
        /// offset and then stores the exact value given.
        /// </summary>
        public virtual Vector2 ClientPosition
        {
            get
            {
                return m_clientPos;
            }
            set
            {
                ScreenPosition = GetClientDockPosition(m_dock) + value;
                m_clientPos = value;
            }
        }

        protected bool m_bDirtyScreenBB;
        protected BoundingBox2D m_cachedScreenBB;
        /// <summary>
        /// Base-unit box from ScreenPosition to ScreenPosition + ScreenSize, rebuilt only when the
        /// ScreenPosition or ScreenSize setters have set the dirty flag.
        /// </summary>
        public override BoundingBox2D ScreenBoundingBox
        {
            get
            {
                if (m_bDirtyScreenBB)
                {
                    m_cachedScreenBB = new BoundingBox2D(ScreenPosition,
                            ScreenPosition + ScreenSize);
                    m_bDirtyScreenBB = false;
                }

                return m_cachedScreenBB;
            }
        }

        public virtual BoundingBox2D ResolutionAdjustedScreenBoundingBox
        {
            get 
            {
                // Built fresh on every call in pixel units. Absolute sizes keep a flipped
                // (negative-size) widget's box extending right and down from its position.
                return new BoundingBox2D(m_screenPosAdjustRes, m_screenPosAdjustRes + new Vector2(Math.Abs(m_screenSizeAdjustRes.X), Math.Abs(m_screenSizeAdjustRes.Y)));
            }
        }

        /// <summary>
        /// Every widget goes on the "UI" layer, and every construction sets that layer's draw order
        /// to 1000 with sorting off.
        /// </summary>
        public UIWidget()
        {
            _layerName = "UI";

            Infrastructure.World.Instance.SetLayerDrawOrder("UI", 1000);
            Infrastructure.World.Instance.SetLayerSort("UI", false);
        }

        #region Child Widget Managementw
        
        /// <summary>
        /// Null is ignored. A child already owned elsewhere is detached first, and setting Parent
        /// re-bases its offset against this widget. The list check prevents duplicates. If this
        /// widget is already in the world, the child joins the same layer now; otherwise
        /// AddedToWorld adds it later.
        /// </summary>
        public void AddChild( UIWidget w )
        {
            if ( w == null ) { return; }

            if ( w.Parent != null )
            {
                w.Parent.RemoveChild(w);
            }

            w.Parent = this;

            if ( !m_childWidgets.Contains(w) )
            {
                m_childWidgets.Add(w);

                if ( m_bAddedToWorld )
                {
                    World.Instance.Add(w, LayerName);
                }
            }
        }

        /// <summary>
        /// The world removal and the reset of Parent happen only when this widget really is the
        /// parent; removal from the list is attempted in every case.
        /// </summary>
        public void RemoveChild( UIWidget w )
        {
            if ( w.Parent == this )
            {
                if ( m_bAddedToWorld )
                {
                    Infrastructure.World.Instance.Remove(w);
                }

                // Clearing the parent turns the child's offset into its own base position measured
                // from the window origin.
                w.Parent = null;
            }

            m_childWidgets.Remove(w);
        }

        #endregion Child Widget Management

        #region Focus Management

        public object UserData { get; set; }

        /// <summary>
        /// The hooks fire only on a real change, so assigning the current value has no effect.
        /// </summary>
        public bool HasFocus
        {
            get { return m_bHasFocus; }

            set
            {
                if (m_bHasFocus != value)
                {
                    m_bHasFocus = value;
                    if (m_bHasFocus)
                    {
                        OnFocusGained();
                    }
                    else
                    {
                        OnFocusLost();
                    }
                }
            }
        }

        protected virtual void OnFocusGained()
        {
        }

        protected virtual void OnFocusLost()
        {
        }

        #endregion Focus Management

        #region Client and ScreenSpace Transforms
        /// <summary>
        /// The client offset is kept, so changing the dock moves the widget to the same offset
        /// measured from the new anchor.
        /// </summary>
        public ClientDockType ClientDock
        {
            get
            {
                return m_dock;
            }

            set
            {
                m_dock = value;
                ScreenPosition = GetClientDockPosition(m_dock) + m_clientPos;
            }
        }

        /// <summary>
        /// Returns the anchor in base units. The reference rectangle is the parent's base-unit
        /// rectangle; without a parent it is the 1280x720 base window, or the real window size when
        /// positions use None. For example, a parent at (100,50) sized (200,100) gives MiddleCenter
        /// (200,100), and no parent with ByXY gives BottomRight (1280,720).
        /// </summary>
        protected Vector2 GetClientDockPosition(ClientDockType dock)
        {
            Vector2 result = Vector2.Zero;
            Vector2 parentPos = Vector2.Zero;
            Vector2 parentSize = new Vector2(BaseWindowWidth, BaseWindowHeight);

            if ( m_parent != null )
            {
                parentPos = m_parent.ScreenPosition;
                parentSize = m_parent.ScreenSize;
            }
            else if(m_baseAdjustPos == BaseResolutionAdjust.None)
            {
                // Unscaled positions are in window pixels, so anchors must use the actual window
                // size to match.
                parentSize = new Vector2(World.Instance.Camera.WindowWidth, World.Instance.Camera.WindowHeight);
            }

            switch ( dock )
            {
                case ClientDockType.TopLeft:
                {
                    result = parentPos;
                }
                break;

                case ClientDockType.TopCenter:
                {
                    result = new Vector2(parentPos.X + parentSize.X * 0.5f, parentPos.Y);
                }
                break;

                case ClientDockType.TopRight:
                {
                    result = new Vector2(parentPos.X + parentSize.X, parentPos.Y);
                }
                break;

                case ClientDockType.MiddleLeft:
                {
                    result = new Vector2(parentPos.X, parentPos.Y + parentSize.Y * 0.5f);
                }
                break;

                case ClientDockType.MiddleCenter:
                {
                    result = new Vector2(parentPos.X + parentSize.X * 0.5f,
                                         parentPos.Y + parentSize.Y * 0.5f);
                }
                break;

                case ClientDockType.MiddleRight:
                {
                    result = new Vector2(parentPos.X + parentSize.X,
                                         parentPos.Y + parentSize.Y * 0.5f);

                }
                break;

                case ClientDockType.BottomLeft:
                {
                    result = new Vector2(parentPos.X, parentPos.Y + parentSize.Y);
                }
                break;

                case ClientDockType.BottomCenter:
                {
                    result = new Vector2(parentPos.X + parentSize.X * 0.5f, 
                                         parentPos.Y + parentSize.Y);
                }
                break;

                case ClientDockType.BottomRight:
                {
                    result = new Vector2(parentPos.X + parentSize.X, 
                                         parentPos.Y + parentSize.Y);

                }
                break;
            }

            return result;
        }
        #endregion Client and ScreenSpace Transforms

        #region Rendering

        /// <summary>
        /// Multiplier applied to the drawn size around the widget's centre; Update resets it to One
        /// whenever bouncing is off.
        /// </summary>
        protected Vector2 m_bounceScale = Vector2.One;
        /// <summary>
        /// Draws only when a sprite texture is set, and does so in screen space using pixel values,
        /// so the texture is stretched to cover the widget's pixel rectangle.
        /// </summary>
        public override void Render(Camera aCamera, GraphicsDevice aDevice)
        {
            Texture2D tex = _spriteTexture;
            if (tex != null)
            {
                Vector2 position = m_screenPosAdjustRes;
                // Shifts the origin so the bounce scales about the centre. For example, width 100
                // at scale 1.2 moves left by 0.2*100*0.5 = 10 and draws 120 wide.
                position.X -= (m_bounceScale.X - 1) * m_screenSizeAdjustRes.X * 0.5f;
                position.Y -= (m_bounceScale.Y - 1) * m_screenSizeAdjustRes.Y * 0.5f;
                
                // A per-axis texture scale factor rather than a size; the absolute value is used
                // because negative sizes are expressed as flips below.
                Vector2 size = new Vector2(Math.Abs(m_screenSizeAdjustRes.X / tex.Width),
                    Math.Abs(m_screenSizeAdjustRes.Y / tex.Height));

                size.X = size.X * m_bounceScale.X;
                size.Y = size.Y * m_bounceScale.Y;

                float rotation = Rotation;
                SpriteEffects spriteEffects = SpriteEffects.None;

                // Set texture flip effects
                if (m_screenSizeAdjustRes.X < 0 && m_screenSizeAdjustRes.Y < 0)
                {
                    spriteEffects = SpriteEffects.FlipHorizontally | SpriteEffects.FlipVertically;
                }
                else if (m_screenSizeAdjustRes.X < 0)
                {
                    spriteEffects = SpriteEffects.FlipHorizontally;
                }
                else if (m_screenSizeAdjustRes.Y < 0)
                {
                    spriteEffects = SpriteEffects.FlipVertically;
                }

                // Opens a screen-space batch only when none is active, so a widget can draw inside
                // a batch that is already running.
                if (!World.Instance.IsRenderBatchActive)
                {
                    World.Instance.RenderStateManager.Begin(ObjectSpace.SCREEN_SPACE);
                }
                // Rotation is stored in degrees; with a zero origin the sprite turns about its
                // top-left corner.
                World.Instance.RenderStateManager.Draw(tex, position, null, Color, MathHelper.ToRadians(rotation), Vector2.Zero,
                    size, spriteEffects, 0);
            }
        }

        /// <summary>
        /// Recomputes pixel position and size from the base-unit values under the current window
        /// size, and re-anchors the widget through its dock and offset.
        /// </summary>
        internal void UpdateResolutionDisplay()
        {
            ScreenPosition = GetClientDockPosition(m_dock) + m_clientPos;
            ScreenSize = m_screenSizeBaseRes;
        }

        #endregion Rendering

        #region Options

        #region Bounce

        protected bool m_bBounce = false;
        /// <summary>
        /// Any change restarts the bounce timer. Turning it on evaluates the curves at time 0 at
        /// once so the scale is right before the next Update; an axis without a curve stays at 1.
        /// </summary>
        public bool Bounce
        {
            set {
                if (m_bBounce != value)
                {
                    m_bBounce = value;
                    m_bounceTime = 0;
                    if (m_bBounce == false)
                    {
                        m_bounceScale = Vector2.One;
                    }
                    else
                    {
                        float xScale = 1f, yScale = 1f;
                        if (m_bounceCurveX != null)
                            xScale = m_bounceCurveX.Evaluate(m_bounceTime);
                        if (m_bounceCurveY != null)
                            yScale = m_bounceCurveY.Evaluate(m_bounceTime);

                        m_bounceScale = new Vector2(xScale, yScale);
                    }
                }
            }

            get { return m_bBounce; }
        }

        protected Curve m_bounceCurveX;
        protected Curve m_bounceCurveY;

        /// <summary>
        /// Time spent in bounce state.
        /// </summary>
        protected float m_bounceTime = 0;

        /// <summary>
        /// Only a different curve reference restarts the timer; assigning the same curve leaves the
        /// bounce in progress.
        /// </summary>
        public Curve BounceCurveX
        {
            set {
                if (m_bounceCurveX != value)
                {
                    m_bounceCurveX = value;
                    m_bounceTime = 0;
                }
            }

            get { return m_bounceCurveX; }
        }

        public Curve BounceCurveY
        {
            set {
                if (m_bounceCurveY != value)
                {
                    m_bounceCurveY = value;
                    m_bounceTime = 0;
                }
            }

            get { return m_bounceCurveY; }
        }

        public float BounceTimer
        {
            get { return m_bounceTime; }
        }

        public Vector2 BounceScale
        {
            get { return m_bounceScale; }
        }

        #endregion Bounce

        /// <summary>
        /// The base version reports Transparent and discards assigned values; subclasses may
        /// override both.
        /// </summary>
        public virtual Color DropShadowColor
        {
            set { }
            get { return Color.Transparent; }
        }

        #endregion Options

        #region Update
        /// <summary>
        /// While bouncing, the timer accumulates elapsed seconds and each curve is evaluated at
        /// that total. Behaviour past the last key follows the XNA Curve's loop settings.
        /// </summary>
        public override void Update(GameTime aTime)
        {
            base.Update(aTime);

            if (m_bBounce)
            {
                m_bounceTime += (float)aTime.ElapsedGameTime.TotalSeconds;

                float xScale = 1f, yScale = 1f;
                if ( m_bounceCurveX != null )
                    xScale = m_bounceCurveX.Evaluate(m_bounceTime);
                if (m_bounceCurveY != null)
                    yScale = m_bounceCurveY.Evaluate(m_bounceTime);

                m_bounceScale = new Vector2(xScale, yScale);
            }
            else
            {
                m_bounceScale = Vector2.One;
            }
        }

        #region Intervals (UI actions that must play out over time)

        /// <summary>
        /// Created lazily by MoveScreenPosTo; its start and end values are base-unit screen
        /// positions.
        /// </summary>
        protected Vector2Interval m_screenPosInterval;

        ///<summary>
        /// Updates ScreenPosition and ClientPosition over time, according to settings passed in via MoveScreenPosTo.
        ///</summary>
        public override void UpdateIntervals(float dt)
        {
            base.UpdateIntervals(dt);
            if (m_screenPosInterval != null && m_screenPosInterval.ShouldStep)
            {
                // Each step goes through ScreenPosition, so children, the client offset and the
                // bounding boxes follow the motion.
                ScreenPosition = m_screenPosInterval.Step(dt);
            }
        }

        ///<summary>
        /// Returns true if the screen position interval is active.
        ///</summary>
        public bool InScreenPosMoveTo()
        {
            return m_screenPosInterval != null && m_screenPosInterval.ShouldStep;
        }


        ///<summary>
        /// Moves to a new position on the screen over a number of seconds
        /// for either a smooth transition or a linear transition.
        ///</summary>
        public void MoveScreenPosTo(Vector2 destination, float duration, bool smooth)
        {
            // Reuses the existing interval and starts from the current ScreenPosition, so a new
            // move issued mid-flight continues from wherever the widget is.
            if ( m_screenPosInterval == null )
                m_screenPosInterval = new Vector2Interval(ScreenPosition, destination, duration, smooth);
            else
                m_screenPosInterval.Start(ScreenPosition, destination, duration, smooth);
        }

        #endregion Intervals

        #endregion Update

        public override void AddedToWorld()
        {
            // Recomputing resolution values here means pixel positions reflect the window size at
            // the moment the widget joins the world.
            base.AddedToWorld();

            // Requires a valid render stateobject, otherwise it will crash
            UpdateResolutionDisplay();

            for(int i = 0; i < m_childWidgets.Count; ++i)
            {
                // Children go on this widget's layer.
                World.Instance.Add(m_childWidgets[i], LayerName);
            }

            // Must set this AFTER Adding the children
            m_bAddedToWorld = true;
        }

        public override void RemovedFromWorld()
        {
            // Cleared before the children are removed, so AddChild calls during removal do not put
            // widgets back into the world.
            m_bAddedToWorld = false;
            
            for(int i = 0; i < m_childWidgets.Count; ++i)
            {
                World.Instance.Remove(m_childWidgets[i]);
            }

            base.RemovedFromWorld();
            // Clearing focus runs OnFocusLost if the widget held focus.
            HasFocus = false;
        }

        #region Device Events

        /// <summary>
        /// A device reset can change the window size. Both setters are re-run so the pixel position
        /// and size are rescaled from the base-unit values.
        /// </summary>
        public override void OnGraphicsDeviceReset()
        {
            ScreenPosition = GetClientDockPosition(m_dock) + m_clientPos;
            ScreenSize = ScreenSize;
        }

        #endregion Device Events

    }
}
