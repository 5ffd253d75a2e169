/*
 * Draws screen-space speech bubbles that follow a world actor, each built from a tail widget that
 * parents a bubble widget that parents a text label. Self-removing bubbles with a speaker join a
 * per-speaker queue in a static dictionary, and the bubble at the head of each queue is the one
 * made visible. Update counts down a duration from CalcDuration and, once a queued bubble
 * completes, removes it and shows the next. Each frame UpdatePositions projects the speaker's
 * anchor to the screen, keeps the bubble inside the window and mirrors the tail at edges. Static
 * state shared by all bubbles includes the any-active flag, the active list and one button prompt
 * with its own label bubble.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Input;
using AngelXNA.Infrastructure;
using AngelXNA.UI;
using AngelXNA.Util;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using AngelXNA.Infrastructure.Console;
using TBS.Properties;
using Curve = Microsoft.Xna.Framework.Curve;
using CurveKey = Microsoft.Xna.Framework.CurveKey;

namespace TBS.ScriptCommands
{
    public class SpeechBubbleActor : Actor
    {
		/// <summary>
		/// Base tail size in screen pixels. UpdateSize resets the tail to this positive size, and
		/// UpdatePositions then negates components to mirror it.
		/// </summary>
		public static Vector2 BUBBLETAIL_SCREENSIZE = new Vector2(32, 32);
		
		public enum TailDir
		{
			DOWN,
			UP,
			LEFT,
			RIGHT
		}

		/// <summary>
		/// Chosen once for the label in the constructor and again every frame in UpdatePositions;
		/// the Asian flag is tested first, so it wins if both are set.
		/// </summary>
		public static bool IsAsianLanguage = false;
		public static bool IsRussianLanguage = false;

		protected UIWidget	m_bubble;
		protected UIWidget	m_tail;
		protected UILabel	m_textLabel;

		/// <summary>
		/// One button prompt shared by every bubble, created by the first bubble constructed. The
		/// label is a nested hint bubble that targets the prompt, and the last field records which
		/// bubble claimed the prompt while a script runs.
		/// </summary>
		internal static UIWidget s_buttonImg;
		private static SpeechBubbleActor s_buttonImgLabel;
		private static SpeechBubbleActor s_activeBubbleForButton;
		
		/// <summary>
		/// Fade-in time for the button prompt: its color is scaled by elapsed time divided by this
		/// value.
		/// </summary>
		const float m_bubbleShrinkTime = 0.5f;
		
        public enum Category
        {
            SPEECH,
            ENVIRO_HINT
        }

		private string				m_text;
        private SpeechBubble.BubbleType mBubbleType;
		private Actor				m_actor;
		private SpritePart			m_talkSpritePart;
		private BuildingDecorative	m_buildingDeco;
		/// <summary>
		/// Sentinel scheme: a value of 0 or more is a live countdown, -1 means untimed or waiting,
		/// and below -1 together with m_bComplete means finished. Update removes a self-removing
		/// bubble only in that last state.
		/// </summary>
		protected float				m_remainingTime = 0;
		protected float				m_totalTime = 0;
		/// <summary>
		/// Seconds since AddedToWorld; Render uses it to hold back the text during the pop-in.
		/// </summary>
		protected float				m_displayedTime = 0;
		private bool				m_bRemoveSelfOnCompletion = false;
		private bool				m_bFlipTailX;
		/// <summary>
		/// True while the bubble sits below its anchor with the tail pointing up. It carries over
		/// between frames so edge flips persist and the offset easing can detect a side change.
		/// </summary>
		private bool				m_bCurrentlyYFlipped;
		protected bool				m_bComplete = false;
		
		/// <summary>
		/// World-space offset from the speaker's position to the tail anchor. The four edge values
		/// below are the talk part's or bounding box's extents relative to that same position.
		/// </summary>
		private Vector2				m_offset;	
		private float				m_offsetTopWS;
		private float				m_offsetBottomWS;
     	private	float				m_offsetLeftWS;
		private	float				m_offsetRightWS;
		/// <summary>
		/// Set by the Offset setter; when true, AddedToWorld and UpdatePositions skip computing the
		/// anchor automatically and use m_offset as given.
		/// </summary>
		protected bool				m_bUserOffset;
		protected TailDir			m_preferredDir;

		/// <summary>
		/// Shared pop-in curve, built once: scale 0 at 0s, 1.15 at 0.25s, settling to 1.0 at 0.35s.
		/// Render compares against it to tell whether a custom curve was assigned.
		/// </summary>
		private static Curve				s_appearSizeCurve;
		
		/// <summary>
		/// Only bubbles that are self-removing and have a speaker are enqueued here, in
		/// AddedToWorld; the head of each queue is the one shown.
		/// </summary>
		static private Dictionary< Actor, Queue<SpeechBubbleActor> > s_queuedSpeechBubbles = new Dictionary< Actor, Queue<SpeechBubbleActor> >(10);
		/// <summary>
		/// Holds non-hint bubbles in the order they were added; NextBubbleToRemove returns the most
		/// recent one.
		/// </summary>
		static private List<SpeechBubbleActor> s_activeBubbles = new List<SpeechBubbleActor>(8);
		static private bool							s_bubbleActive = false;
		/// <summary>
		/// Tail height plus bubble height captured in AddedToWorld, used to lift a tail-down bubble
		/// fully above its anchor.
		/// </summary>
		private Vector2 m_clampableSize;
		
		/// <summary>
		/// When true, AddedToWorld leaves the bubble hidden and disabled, and the caller must call
		/// EnableBubbleBits itself.
		/// </summary>
		public bool ExternalVisibilityManagement = false;

		public bool HideTail;
		public bool HideOutline;
		public bool DisableClamping;

		static public bool AnyBubbleActive
		{
			get	{ return s_bubbleActive; }
		}
		
		/// <summary>
		/// Last-added non-hint bubble, or null when none are active.
		/// </summary>
		static public SpeechBubbleActor	NextBubbleToRemove
		{
			get
			{
				if ( s_activeBubbles.Count > 0 ) return s_activeBubbles[s_activeBubbles.Count - 1];
				return null;
			}
		}

		public BoundingBox2D BubbleBoundingBox
		{
			get		{ return m_bubble.ResolutionAdjustedScreenBoundingBox; }
		}

		public float Duration 
		{ 
			get { return m_totalTime; }
			set { m_totalTime = value; m_remainingTime = value; m_bComplete = false; }
		}

		public float RemainingTime { get { return m_remainingTime; } }

		/// <summary>
		/// True once at least 0.35s has elapsed, which is when the pop-in curve settles. It also
		/// works for untimed bubbles: total -1 and remaining -1 minus t give a difference of t.
		/// </summary>
		public bool IsSkippable { get { return ((m_totalTime - m_remainingTime) >= 0.35f); } }
		
		public bool IsComplete
		{
			get { return m_bComplete; }
			// Writing either value also resets the countdown sentinel: -2 for self-removing
			// bubbles and -1 otherwise. With the flag true, Update treats the bubble as finished
			// once the value is below -1.
			set
			{
				m_bComplete = value;
				if(m_bRemoveSelfOnCompletion)
					m_remainingTime = -2; 
				else
					m_remainingTime = -1;
			}
		}
		
		public string Text 
		{
			get { return m_text; }
			// Only stores the text; AddedToWorld is where m_text is copied into the label.
			set
			{
				if(m_text != value)
				{
					m_text = value;
				}
			}
		}

		protected bool m_bFlipTailXOverride = false;
		
		public bool FlipTailX
		{
			get { return m_bFlipTailX; }
			// Marks an override so the edge handling in UpdatePositions no longer changes the
			// tail's horizontal flip. AddedToWorld still assigns it from the talk part's facing.
			set { m_bFlipTailX = value; m_bFlipTailXOverride = true; }
		}
		
		public UILabel TextLabel { get { return m_textLabel; } }	
		
		public Vector2 Offset
		{
			get { return m_offset; }
			set { m_offset = value; m_bUserOffset = true; }
		}

		public Actor TargetActor
		{
			get	{ return m_actor; }
			set
			{
				m_actor = value;
			}
		}

		public Curve SizeCurve
		{
			// Pushes the curve to this bubble's widgets and also to the shared button prompt, so
			// the prompt's bounce changes for every bubble. A curve other than the default also
			// lifts Render's delay on drawing the text.
			set
			{
				m_sizeCurve = value;
				if (s_buttonImg != null)
				{
					s_buttonImg.BounceCurveX = m_sizeCurve;
					s_buttonImg.BounceCurveY = m_sizeCurve;
				}
				if (m_tail != null)
				{
					m_tail.BounceCurveX = m_sizeCurve;
					m_tail.BounceCurveY = m_sizeCurve;
				}
				if (m_bubble != null)
				{
					m_bubble.BounceCurveX = m_sizeCurve;
					m_bubble.BounceCurveY = m_sizeCurve;
				}
				if (m_textLabel != null)
				{
					m_textLabel.BounceCurveX = m_sizeCurve;
					m_textLabel.BounceCurveY = m_sizeCurve;
				}
			}
		}

		protected Curve m_sizeCurve;

		public TailDir TailDirection 
		{
			get	{ return m_preferredDir; }
			set	{ m_preferredDir = value; }
		}
		
        /// <summary>
        /// The shorter constructors fill in defaults: script-blocking type, timed, and
        /// preferInverted mapped to a tail pointing UP.
        /// </summary>
        public SpeechBubbleActor(Actor speaker, string text, bool removeSelf)
            : this(speaker, text, removeSelf, SpeechBubble.BubbleType.SCRIPTBLOCKING, true)
        {
        }

        public SpeechBubbleActor(Actor speaker, string text, bool bRemoveSelf, SpeechBubble.BubbleType bubType, bool bSetDuration)
            : this(speaker, text, bRemoveSelf, bubType, bSetDuration, false)
        {
        }

        public SpeechBubbleActor(Actor speaker, string text, bool bRemoveSelf, SpeechBubble.BubbleType bubType, bool bSetDuration, bool preferInverted)
            : this(speaker, text, bRemoveSelf, bubType, bSetDuration, preferInverted ? TailDir.UP : TailDir.DOWN)
		{
		}
		
        public SpeechBubbleActor(Actor speaker, string text, bool bRemoveSelf, SpeechBubble.BubbleType bubType, bool bSetDuration, TailDir preferredDir)
        {
			m_actor = speaker;
			m_text = text;
			m_bRemoveSelfOnCompletion = bRemoveSelf;
			mBubbleType = bubType;
			m_preferredDir = preferredDir;
			// A bubble that starts with its tail up is recorded as already flipped, so
			// EnableBubbleBits and the offset easing keep it on that side.
			m_bCurrentlyYFlipped = (preferredDir == TailDir.UP);
			
			m_bComplete = false;

			// Timed when (no game script is running or bSetDuration) and (self-removing,
			// auto-advance enabled, or not script-blocking). Example: a script-blocking,
			// non-self-removing bubble during a game script with bSetDuration false and NoAdvance
			// stays untimed at -1.
			bool bUseDuration = (!ScreenPlayLevel.IsRunningGameScript || bSetDuration) && (bRemoveSelf || (TBSOptionsCampaign.Instance.AdvanceText != TBSOptionsCampaign.AutoAdvanceText.NoAdvance) || bubType != SpeechBubble.BubbleType.SCRIPTBLOCKING);
			// Empty or null text gives the untimed -1 state, and m_totalTime is left at 0.
			if (m_text == null || m_text.Length <= 0)
			{
				m_remainingTime = -1;
			}
			else if (bUseDuration)
			{
				this.Duration = CalcDuration(m_text.Length, false);
			}
			else
			{
				m_remainingTime = -1;
				m_totalTime = -1;
			}

			// Built lazily and shared; every later bubble reuses this same instance.
			if (s_appearSizeCurve == null)
			{
				s_appearSizeCurve = new Curve();
				s_appearSizeCurve.Keys.Add(new CurveKey(0.0f, 0.0f));
				s_appearSizeCurve.Keys.Add(new CurveKey(0.25f, 1.15f));
				s_appearSizeCurve.Keys.Add(new CurveKey(0.35f, 1.0f));
			}

			m_sizeCurve = s_appearSizeCurve;

			if (m_bubble == null)
			{
				// Setup the bubble
				m_bubble = new UIWidget();
				m_bubble.ContentSlot = 0;
				m_bubble.SetSprite("FX\\SpeechBubble");
				// Hint bubbles are black with white text and speech bubbles are light gray with
				// black text. Render temporarily swaps these colors for its outline pass.
				m_bubble.Color = mBubbleType == SpeechBubble.BubbleType.ENVIRO_HINT ? Color.Black : Color.LightGray;
				m_bubble.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.ByXY;
				m_bubble.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.ByXY;
			}

			if (m_tail == null)
			{
				// Setup the tail
				m_tail = new UIWidget();
				m_tail.ContentSlot = 0;
                if (mBubbleType == SpeechBubble.BubbleType.ENVIRO_HINT)
                {
                    m_tail.SetSprite("FX\\BubbleTipTail");
                    m_tail.Color = Color.Black;
                }
                else
                {
                    m_tail.SetSprite("FX\\SpeechBubbleTail");
                    m_tail.Color = Color.LightGray;
                }
				m_tail.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.ByXY;
				m_tail.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.ByXY;
			}

			if (m_textLabel == null)
			{
				// Setup the label
				m_textLabel = new UILabel();
				m_textLabel.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.ByXY;
				m_textLabel.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.ByXY;
				m_textLabel.HorizontalAlignment = TextActor.Alignment.Center;
				m_textLabel.VerticalAlignment = UILabel.VerticalAlignmentType.Center;
				m_textLabel.FontName = "SpeechBubble";
				m_textLabel.Color = mBubbleType == SpeechBubble.BubbleType.ENVIRO_HINT ? Color.White : Color.Black;

				if(IsAsianLanguage)
				{
					m_textLabel.LineSpacing = 0;
				}
				else if(IsRussianLanguage)
				{
					m_textLabel.LineSpacing = -5;
				}
				else
				{
					m_textLabel.LineSpacing = -10;
				}

				// Padding enlarges the label's size, and UpdateSize copies that size into the
				// bubble, so this is the margin around the text.
				m_textLabel.ScreenSizePadding = new Vector2(40, 10);
			}

            // s_buttonImg is assigned before the nested label bubble is constructed. That nested
            // constructor therefore sees a non-null prompt and does not recurse again.
            if (s_buttonImg == null)
            {
                s_buttonImg = new UIWidget();
                s_buttonImg.ContentSlot = 0;
                s_buttonImg.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.ByXY;
                s_buttonImg.SetSprite(Screen.GetButtonImageName(InputManager.GamePadButton.A));
                s_buttonImg.ScreenSize = new Vector2((float)MobileButton.BTN_SIZE, (float)MobileButton.BTN_SIZE);
                s_buttonImg.BounceCurveX = m_sizeCurve;
                s_buttonImg.BounceCurveY = m_sizeCurve;
                s_buttonImg.Bounce = true;
                // The label bubble is a non-self-removing hint bubble whose speaker is the prompt
                // widget, drawn without tail, outline or clamping.
                s_buttonImgLabel = new SpeechBubbleActor(s_buttonImg, null, false, SpeechBubble.BubbleType.ENVIRO_HINT, true, TailDir.UP);
                s_buttonImgLabel.HideTail = true;
                s_buttonImgLabel.HideOutline = true;
                s_buttonImgLabel.TextLabel.LineSpacing = -10;
                s_buttonImgLabel.TextLabel.ScreenSizePadding = new Vector2(12, 0);
                s_buttonImgLabel.DisableClamping = true;
                s_buttonImgLabel.TextLabel.FontName = "CustardTiny";
                // The label content is filled directly here because copying m_text into the label
                // otherwise happens only in AddedToWorld.
                s_buttonImgLabel.Text = AllResources.DLG_BUY_NEXT;
                s_buttonImgLabel.TextLabel.AddText(AllResources.DLG_BUY_NEXT);
            }

			m_tail.BounceCurveX = m_sizeCurve;
			m_tail.BounceCurveY = m_sizeCurve;
			m_tail.Bounce = true;
			m_bubble.BounceCurveX = m_sizeCurve;
			m_bubble.BounceCurveY = m_sizeCurve;
			m_bubble.Bounce = true;
			
			m_bubble.ClientDock = UIWidget.ClientDockType.TopCenter;
			m_textLabel.ClientDock = UIWidget.ClientDockType.MiddleCenter;
			m_tail.ClientDock = UIWidget.ClientDockType.BottomCenter;

			// The tail is the root of the hierarchy: placing the tail's ScreenPosition moves the
			// bubble and text, and the bubble's ClientPosition is relative to the tail.
			m_tail.AddChild(m_bubble);
			m_bubble.AddChild(m_textLabel);
			m_bubble.ClientPosition = Vector2.Zero;
			if(IsAsianLanguage)
			{
				m_textLabel.ClientPosition = new Vector2(0, 2);
			}
			else
			{
				m_textLabel.ClientPosition = Vector2.Zero;
			}
		}

		/// <summary>
		/// Reading time is characters divided by a speed, clamped between 1.3s and a per-speed
		/// maximum. Examples: Medium with 100 characters gives 100/14 = 7.1, clamped to 6s; Fast
		/// with 50 gives 2.4s; 10 characters at any speed give 1.3s.
		/// </summary>
		public static float CalcDuration(int numCharacters, bool bAllowInfinite)
		{
			TBSOptionsCampaign.AutoAdvanceText autoAdvanceText = TBSOptionsCampaign.Instance.AdvanceText;
			// Unless infinite durations are allowed, NoAdvance is treated as Medium, so the -1
			// result below only occurs with bAllowInfinite true.
			if(bAllowInfinite == false && autoAdvanceText == TBSOptionsCampaign.AutoAdvanceText.NoAdvance)
				autoAdvanceText = TBSOptionsCampaign.AutoAdvanceText.Medium;
			
			if(autoAdvanceText == TBSOptionsCampaign.AutoAdvanceText.NoAdvance)
			{
				return -1;
			}
			
			float slowestReadTime = 6f;
			float fasteestReadSpeed = 14.0f;
			if(autoAdvanceText == TBSOptionsCampaign.AutoAdvanceText.Slow)
			{
				fasteestReadSpeed = 7;
				slowestReadTime = 9f;
			}
			else if(autoAdvanceText == TBSOptionsCampaign.AutoAdvanceText.Medium)
			{
				fasteestReadSpeed = 14;
				slowestReadTime = 6f;
			}
			else if(autoAdvanceText == TBSOptionsCampaign.AutoAdvanceText.Fast)
			{
				fasteestReadSpeed = 21;
				slowestReadTime = 4.5f;
			}

			return MathHelper.Clamp((float)((double)numCharacters / fasteestReadSpeed), 1.3f, slowestReadTime);
		}
		
		/// <summary>
		/// Starts hidden and disabled, queues self-removing bubbles by speaker, lays out the text
		/// and computes the anchor offsets. It then shows the bubble unless another bubble for the
		/// same speaker is ahead of it in the queue.
		/// </summary>
		public override void AddedToWorld()
        {
			Visible = false;
			Enabled = false;
			m_displayedTime = 0;

            Queue<SpeechBubbleActor> bubbleQueue = null;
			if(m_actor != null && m_bRemoveSelfOnCompletion)
			{
				if(!s_queuedSpeechBubbles.TryGetValue(m_actor, out bubbleQueue))
				{
					bubbleQueue = new Queue<SpeechBubbleActor>(3);
					s_queuedSpeechBubbles.Add(m_actor, bubbleQueue);
				}

				bubbleQueue.Enqueue(this);
			}
			
			{
				// Sizes must be recomputed after the label gets its text so that m_clampableSize
				// matches the new text.
				TextUtil.SetupTextLabel(m_textLabel, m_text, 34);
				UpdateSize();
				m_clampableSize = m_tail.ScreenSize + m_bubble.ScreenSize;
			}

			m_textLabel.BounceCurveX = m_sizeCurve;
			m_textLabel.BounceCurveY = m_sizeCurve;
			m_textLabel.Bounce = true;

			// The anchor comes from the speaker's talk sprite part: the skull part for units and
			// decoratives, or the building's talk part. Otherwise it comes from the actor's
			// bounding box.
			if(m_bUserOffset == false && m_actor != null)
			{
				Unit unit = m_actor as Unit;
				if(unit != null)
				{
					m_talkSpritePart = unit.SpriteObject.FindPart(unit.GetArchetype().GetSkullPartName(unit));
					m_buildingDeco = null;
				}
				else
				{
					UnitDecorative deco = m_actor as UnitDecorative;
					if(deco != null)
					{						
						m_talkSpritePart = deco.SpriteObject.FindPart(deco.GetArchetype().GetSkullPartName(null));
						m_buildingDeco = null;
					}
					else
					{
						BuildingDecorative buildingDeco = m_actor as BuildingDecorative;
						if(buildingDeco != null)
						{
							m_talkSpritePart = buildingDeco.GetTalkSpritePart();
							m_buildingDeco = buildingDeco;
						}
					}
				}
				
				// Edges are the part's position plus or minus half its scale. Example: a part at
				// y=1 with scale 0.5 gives top 1.25 and bottom 0.75. NaN values become 0.
				if(m_talkSpritePart != null && mBubbleType != SpeechBubble.BubbleType.ENVIRO_HINT)
				{
					m_offsetTopWS = m_talkSpritePart.Position.Y + 0.5f * m_talkSpritePart.Scale.Y;
					m_offsetBottomWS = m_talkSpritePart.Position.Y - 0.5f * m_talkSpritePart.Scale.Y;
					m_offsetLeftWS = m_talkSpritePart.Position.X - 0.5f * m_talkSpritePart.Scale.X;
					m_offsetRightWS = m_talkSpritePart.Position.X + 0.5f * m_talkSpritePart.Scale.X;
					
					if(float.IsNaN(m_offsetTopWS)) m_offsetTopWS = 0;
					if(float.IsNaN(m_offsetBottomWS)) m_offsetBottomWS = 0;
					if(float.IsNaN(m_offsetLeftWS)) m_offsetLeftWS = 0;
					if(float.IsNaN(m_offsetRightWS)) m_offsetRightWS = 0;

					// A positive sprite width selects a left-pointing tail, which then shifts the
					// anchor one world unit left; otherwise it shifts one unit right.
					m_bFlipTailX = (m_talkSpritePart.Sprite.Actor.Size.X > 0);
					
					GetPreferredWSOffset( m_preferredDir, out m_offset );
					
					m_offset += new Vector2(m_talkSpritePart.Position.X, 0);
					m_offset.X += m_bFlipTailX ? -1.0f : 1.0f;
				}
				else
				{
					// Fallback extents measured from the actor's position, so a box from y=-1 to
					// y=2 around an actor at y=0 gives top 2 and bottom -1.
					m_offsetTopWS = m_actor.BoundingBox.Max.Y - m_actor.Position.Y;
					m_offsetBottomWS = m_actor.BoundingBox.Min.Y - m_actor.Position.Y;
					m_offsetLeftWS = m_actor.BoundingBox.Min.X - m_actor.Position.X;
					m_offsetRightWS = m_actor.BoundingBox.Max.X - m_actor.Position.X;
				}
			}

			UpdateSize();
			
			if(ExternalVisibilityManagement == false)
			{
				// Shown at once unless it is queued behind another bubble: a queue count of 1
				// means this bubble is the head.
				if(m_bRemoveSelfOnCompletion == false || bubbleQueue == null || bubbleQueue.Count == 1)
				{
					EnableBubbleBits(false);
				}
			}

			s_bubbleActive = true;

            if (mBubbleType != SpeechBubble.BubbleType.ENVIRO_HINT)
            {
                s_activeBubbles.Add(this);
            }

			// Claims the shared button prompt for this speech bubble while a game script runs and
			// the prompt is not in the world itself.
			if (mBubbleType != SpeechBubble.BubbleType.ENVIRO_HINT 
				&& s_buttonImg != null 
				&& ScreenPlayLevel.IsRunningGameScript 
				&& !s_buttonImg.IsAddedToWorld)
			{
				s_activeBubbleForButton = this;
			}
        }

		/// <summary>
		/// A device reset can change window size, so the screen placement is recomputed.
		/// </summary>
		public override void OnGraphicsDeviceReset()
		{
			UpdatePositions();
		}

		/// <summary>
		/// Resetting the tail to its positive base size here is why UpdatePositions reapplies the
		/// mirror signs on every call.
		/// </summary>
		public virtual void UpdateSize()
        {
        	m_textLabel.CalcDisplay();
        	m_bubble.ScreenSize = m_textLabel.ScreenSize;
        	m_tail.ScreenSize = BUBBLETAIL_SCREENSIZE;
        }
		
		/// <summary>
		/// Makes the bubble live and places it. Passing true skips replaying the pop-in for a
		/// bubble that was already visible. For speech bubbles, the preferred direction is then
		/// synced to the vertical side chosen by edge clamping, so later frames keep that side.
		/// </summary>
		public void EnableBubbleBits(bool bCheckWasVisible)
		{			
			bool bWasVisible = Visible;
			
			Enabled = true;
			Visible = true;
			if(bCheckWasVisible == false || bWasVisible == false)
				Rebounce();
			UpdatePositions();


			if (mBubbleType != SpeechBubble.BubbleType.ENVIRO_HINT)
			{
				if (m_preferredDir == TailDir.DOWN && m_bCurrentlyYFlipped)
				{
					m_preferredDir = TailDir.UP;
				}
				else
					if (m_preferredDir == TailDir.UP && m_bCurrentlyYFlipped == false)
					{
						m_preferredDir = TailDir.DOWN;
					}
			}
		}
		
		/// <summary>
		/// Each widget's Bounce is cleared and set again, the sequence used here to replay the
		/// appear curve.
		/// </summary>
		public void Rebounce()
		{
			m_tail.Bounce = false;
			m_tail.Bounce = true;
			m_textLabel.Bounce = false;
			m_textLabel.Bounce = true;
			m_bubble.Bounce = false;
			m_bubble.Bounce = true;
		}

		/// <summary>
		/// A tail pointing down means the bubble sits above, so it anchors at the top edge. Up
		/// anchors at the bottom edge, and left and right anchor at the opposite horizontal edge.
		/// </summary>
		private void GetPreferredWSOffset(TailDir dir, out Vector2 offset)
		{
			switch(dir)
			{
				case TailDir.DOWN:
					offset = new Vector2(0, m_offsetTopWS);
					break;
				case TailDir.UP:
					offset = new Vector2(0, m_offsetBottomWS);
					break;
				case TailDir.LEFT:
					offset = new Vector2(m_offsetRightWS, 0);
					break;
				case TailDir.RIGHT:
					offset = new Vector2(m_offsetLeftWS, 0);
					break;
				default:
					offset = Vector2.Zero;
					break;
			}
		}
		
		/// <summary>
		/// Projects the world anchor to the screen and derives the bubble rectangle, which is kept
		/// within a 5-pixel window margin with tail flips chosen at the edges. It then places the
		/// tail root and the bubble relative to it, and finally updates the button prompt and the
		/// line spacing.
		/// </summary>
		public void UpdatePositions()
		{
			UpdateSize();
			
			// Without a target actor, the bubble's own Position is the anchor base.
			Vector2 position = m_actor != null ? m_actor.Position : Position;
			Vector2 wsOffset = Vector2.Zero;
			
			if(m_bUserOffset == false)
			{
				GetPreferredWSOffset( m_preferredDir, out wsOffset );

				if(m_talkSpritePart != null && mBubbleType != SpeechBubble.BubbleType.ENVIRO_HINT)
				{
					wsOffset.X += m_bFlipTailX ? -1.0f : 1.0f;
				}
			}
			else
			{
				wsOffset = m_offset;
			}
			
			Vector2 screenPosition = World.Instance.Camera.WorldToScreen(new Vector2(position.X + wsOffset.X, position.Y + wsOffset.Y));

			// By default the bubble is centered horizontally over the anchor and starts at the
			// anchor's height.
			float screenX = screenPosition.X - 0.5f * m_bubble.ResolutionAdjustedScreenSize.X;
			float screenY = screenPosition.Y;
			
			if(m_preferredDir == TailDir.DOWN)
			{
				screenY = screenPosition.Y - m_clampableSize.Y;
			}
			else if(m_preferredDir == TailDir.RIGHT)
			{
				screenY = screenPosition.Y;
				screenX = screenPosition.X + m_bubble.ResolutionAdjustedScreenSize.X;
			}
			else if(m_preferredDir == TailDir.LEFT)
			{
				screenY = screenPosition.Y;
				screenX = screenPosition.X;
			}
			
			float windowMargin = 5;
			float screenMinX = windowMargin;
			float screenMaxX = World.Instance.Camera.WindowWidth - (windowMargin);
			float screenMinY = windowMargin;
			float screenMaxY = World.Instance.Camera.WindowHeight - (windowMargin);
			
			// Side-facing bubbles reserve their own width on the side they extend toward.
			if(m_preferredDir == TailDir.RIGHT)
			{
				screenMinX += m_bubble.ScreenSize.X;
			}
			else if(m_preferredDir == TailDir.LEFT)
			{
				screenMaxX -= m_bubble.ScreenSize.X;
			}
			
			bool bFlipTailX = m_bFlipTailX;
			bool bYFlipped = (m_preferredDir == SpeechBubbleActor.TailDir.UP);
			
			// X Bouncing
			if(screenX < screenMinX)
			{
				screenX = screenMinX;
				if(m_bFlipTailXOverride == false)
					bFlipTailX = false;
			}
			else if(screenX > (screenMaxX - m_bubble.ResolutionAdjustedScreenSize.X))
			{
				screenX = screenMaxX - m_bubble.ResolutionAdjustedScreenSize.X;
				if(m_bFlipTailXOverride == false)
					bFlipTailX = true;
			}

			bool bCurrentlyYFlipped = m_bCurrentlyYFlipped;
			
			// Without clamping, the stored offset is used as-is and vertical edge checks are
			// skipped.
			if(DisableClamping)
			{
				screenPosition = World.Instance.Camera.WorldToScreen(new Vector2(position.X + m_offset.X, position.Y + m_offset.Y));
				if(m_preferredDir == TailDir.UP)
					screenY = screenPosition.Y;
				else if(m_preferredDir == TailDir.DOWN)
					screenY = screenPosition.Y - m_bubble.ScreenSize.Y - m_tail.ScreenSize.Y;
			}
			else if(screenY > (screenMaxY - m_bubble.ResolutionAdjustedScreenSize.Y - System.Math.Abs(m_tail.ResolutionAdjustedScreenSize.Y)))
			{
				bYFlipped = false;
				m_bCurrentlyYFlipped = false;
				
				if(m_preferredDir == TailDir.UP && m_bUserOffset == false)
				{
					wsOffset.Y = m_offsetTopWS;
				}
				if(m_bUserOffset == false)
				{
					m_offset = wsOffset;
				}
				screenPosition = World.Instance.Camera.WorldToScreen(new Vector2(position.X + m_offset.X, position.Y + m_offset.Y));
				if(m_preferredDir == SpeechBubbleActor.TailDir.UP || m_preferredDir == SpeechBubbleActor.TailDir.DOWN)
					screenY = System.Math.Min(screenPosition.Y, screenMaxY) - m_bubble.ScreenSize.Y - m_tail.ScreenSize.Y;
				else
					screenY = System.Math.Min(screenPosition.Y, screenMaxY);
			}
			else if(screenY < screenMinY)
			{
				bYFlipped = true;
				m_bCurrentlyYFlipped = true;
				
				if(m_preferredDir == TailDir.DOWN && m_bUserOffset == false)
				{
					wsOffset.Y = m_offsetBottomWS;
				}
				if(m_bUserOffset == false)
				{
					m_offset = wsOffset;
				}
				screenPosition = World.Instance.Camera.WorldToScreen(new Vector2(position.X + m_offset.X, position.Y + m_offset.Y));
					screenY = System.Math.Max(screenPosition.Y, screenMinY);
			}
			else if (m_bUserOffset == false)
			{
				// Ideal anchor: the talk part's position, shifted one unit by tail side, plus half
				// the part's height up for DOWN or down for UP.
				if(m_talkSpritePart != null && mBubbleType != SpeechBubble.BubbleType.ENVIRO_HINT)
				{
					Vector2 idealOffset = m_talkSpritePart.Position + new Vector2(wsOffset.X, (m_preferredDir == TailDir.DOWN) ? 0.5f * m_talkSpritePart.Scale.Y : -0.5f * m_talkSpritePart.Scale.Y);

					// this is hacky, but it's for smooth flipping, but not on our first update
					if((m_preferredDir == TailDir.UP && bCurrentlyYFlipped == false) ||
					   (m_preferredDir == TailDir.DOWN && bCurrentlyYFlipped != false))
					{
						m_offset = idealOffset;
						m_bCurrentlyYFlipped = m_preferredDir == TailDir.UP;
					}
					else
					{
						m_offset += MathUtil.Clamp(World.Instance.GetDT() / 0.5f, 0, 1) * (idealOffset - m_offset);
					}
				}
				else
				{
					// Without a talk part, the edge offset is used directly with no easing.
					GetPreferredWSOffset(m_preferredDir, out m_offset);
				}

				screenPosition = World.Instance.Camera.WorldToScreen(new Vector2(position.X + m_offset.X, position.Y + m_offset.Y));

				if(m_preferredDir == TailDir.UP)
					screenY = screenPosition.Y;
				else if(m_preferredDir == TailDir.DOWN)
					screenY = screenPosition.Y - m_bubble.ScreenSize.Y - m_tail.ScreenSize.Y;
			}
			
			// Negative tail sizes mirror the sprite. Hint tails mirror only vertically, while
			// speech tails also mirror horizontally when the tail points left.
			if(mBubbleType == SpeechBubble.BubbleType.ENVIRO_HINT)
			{
				m_tail.ScreenSize = new Vector2(System.Math.Abs(m_tail.ScreenSize.X), (bYFlipped ? -1 : 1) * (System.Math.Abs(m_tail.ScreenSize.Y)));
			}
			else
			{
				m_tail.ScreenSize = new Vector2((bFlipTailX ? -1 : 1) * (System.Math.Abs(m_tail.ScreenSize.X)), (bYFlipped ? -1 : 1) * (System.Math.Abs(m_tail.ScreenSize.Y)));
			}

			// Horizontal shift so the tail tip lands on the anchor: a full width for a mirrored
			// speech tail, half a width for vertical hint tails, and a full width to either side
			// for side hints.
			float tailOffsetX = 0;
			float tailOffsetY = 0;
			float tailWidthAbs = System.Math.Abs(m_tail.ScreenSize.X);
			
			if(mBubbleType != SpeechBubble.BubbleType.ENVIRO_HINT)
			{
				if(bFlipTailX)
					tailOffsetX = tailWidthAbs;
			}
			else if(m_preferredDir == TailDir.UP || m_preferredDir == TailDir.DOWN)
			{
				tailOffsetX = tailWidthAbs * 0.5f;
			}
			else if(m_preferredDir == TailDir.RIGHT)
			{
				tailOffsetX = tailWidthAbs;
			}
			else if(m_preferredDir == TailDir.LEFT)
			{
				tailOffsetX = -tailWidthAbs;
			}

			if(m_preferredDir == TailDir.UP || m_preferredDir == TailDir.DOWN)
			{
				tailOffsetY = bYFlipped ? 0 : m_bubble.ResolutionAdjustedScreenSize.Y;
			}
			else if(m_preferredDir == TailDir.LEFT)
			{
				tailOffsetY = -0.5f * m_tail.ScreenSize.Y;
			}			
			else if(m_preferredDir == TailDir.RIGHT)
			{
				tailOffsetY = 0.5f * m_tail.ScreenSize.Y;
			}
			
			// The tail stays at least 30 pixels inside the window margins so it never detaches
			// past the bubble's corners.
			float tailPositionX = MathHelper.Clamp(screenPosition.X - tailOffsetX, screenMinX + 30, screenMaxX - tailOffsetX - 30);
			float tailPositionY = screenY + tailOffsetY;

			m_tail.ScreenPosition = new Vector2(tailPositionX, tailPositionY);

			// Bubble offsets are multiplied by BounceScale, so during the pop-in the bubble grows
			// out of the tail. A flipped bubble hangs below the tail by the tail height plus 10
			// pixels.
			if(bYFlipped)
			{
				m_bubble.ClientDock = UIWidget.ClientDockType.TopLeft;
				m_bubble.ClientPosition = new Vector2(screenX - tailPositionX, -m_bubble.BounceScale.Y * (m_tail.ScreenSize.Y + 10));
			}
			else
			{
				m_bubble.ClientDock = UIWidget.ClientDockType.BottomLeft;
				m_bubble.ClientPosition = new Vector2( screenX - tailPositionX,
														  -0.5f * m_bubble.ScreenSize.Y + m_bubble.BounceScale.Y * -0.5f*m_bubble.ScreenSize.Y + m_bubble.BounceScale.Y *(-m_tail.ScreenSize.Y + 10));
			}
			
			// Side directions rotate the tail a quarter turn and dock the bubble beside it,
			// replacing the vertical placement just computed.
			if(m_preferredDir == TailDir.RIGHT)
			{
				m_tail.Rotation = -90;
				m_bubble.ClientDock = UIWidget.ClientDockType.MiddleLeft;
				m_bubble.ClientPosition = new Vector2(-m_bubble.BounceScale.X * m_bubble.ScreenSize.X + 10, -m_bubble.BounceScale.Y * 0.5f*m_bubble.ScreenSize.Y - m_tail.ScreenSize.Y);
			}
			else if(m_preferredDir == TailDir.LEFT)
			{
				m_tail.Rotation = 90;
				m_bubble.ClientDock = UIWidget.ClientDockType.MiddleRight;
				m_bubble.ClientPosition = new Vector2(-m_tail.ScreenSize.X - 10, -m_bubble.BounceScale.Y * 0.5f * m_bubble.ScreenSize.Y);
			}

            // The prompt sits in the bottom-right corner. Its color is zero until skippable, then
            // scales by elapsed/0.5: at 0.35s that is 70% white, and past 0.5s the factor exceeds
            // one.
            if (s_buttonImg != null)
            {
                s_buttonImg.ClientPosition = new Vector2(screenMaxX - s_buttonImg.ScreenSize.X, screenMaxY - s_buttonImg.ScreenSize.Y);
                s_buttonImg.ClientDock = UIWidget.ClientDockType.TopLeft;
                s_buttonImg.Color = IsSkippable ? Color.Multiply(Color.White, (m_totalTime - m_remainingTime) / m_bubbleShrinkTime) : Color.Transparent;                
            }

			// Line spacing is pulled tighter while the label is scaled down. Example: BounceScale
			// 0.8 adds (0.2 × -50) = -10 to the base; at full scale only the base remains.
			if(IsAsianLanguage)
			{
				m_textLabel.LineSpacing = (int)((1.0 - m_textLabel.BounceScale.Y) * -50.0);
			}
			else if(IsRussianLanguage)
			{
				m_textLabel.LineSpacing = -5 + (int)((1.0 - m_textLabel.BounceScale.Y) * -50.0);
			}
			else
			{
				m_textLabel.LineSpacing = -10 + (int)((1.0 - m_textLabel.BounceScale.Y) * -50.0);
			}
		}

		/// <summary>
		/// Drives the countdown state machine, keeps positioning live bubbles, and on completion of
		/// a queued bubble hands display to the next in its speaker's queue.
		/// </summary>
		public override void Update(GameTime aTime)
        {
			float aDT = (float)aTime.ElapsedGameTime.TotalSeconds;

			m_displayedTime += aDT;
			if(m_remainingTime >= 0)
			{
				m_remainingTime -= aDT;
				UpdatePositions();
				// Expiry moves the bubble straight to the finished state, skipping -1.
				if(m_remainingTime <= 0)
				{
					m_remainingTime = -2;
					m_bComplete = true;
				}
			}
			else
			{
				// Untimed or not-yet-complete bubbles keep being positioned, while their value
				// keeps drifting below -1.
				if(m_remainingTime >= -1 || m_bComplete == false)
				{
					m_remainingTime -= aDT;
					UpdatePositions();
				}
				else if(m_bRemoveSelfOnCompletion == true)
				{
					if(m_actor != null)
					{
						// Dequeues the head of the speaker's queue and removes this bubble from
						// the world.
						Queue<SpeechBubbleActor> bubbleQueue = s_queuedSpeechBubbles[m_actor];
						if(bubbleQueue.Count > 0)
						{
							bubbleQueue.Dequeue();
							World.Instance.Remove(this);
						}

						Enabled = false;
						
						// The next queued bubble pops in. When the queue empties, a speaking unit
						// stops talking and the global flag is recomputed from the remaining
						// queues.
						if(bubbleQueue.Count > 0)
						{
							SpeechBubbleActor nextBubble = bubbleQueue.Peek();
							nextBubble.EnableBubbleBits(false);
							s_bubbleActive = true;
						}
						else
						{
                            if (mBubbleType != SpeechBubble.BubbleType.ENVIRO_HINT)
                            {
                                Unit unn = m_actor as Unit;
                                if (unn != null)
                                {
                                    unn.StopTalk();
                                }
                            }
                            s_bubbleActive = CheckAnyBubbleActive();
						}
					}
					else
						World.Instance.Remove(this);
				}
			}
			
			m_tail.Update(aTime);
        	m_bubble.Update(aTime);
			m_textLabel.Update(aTime);

            // The prompt and its label run only for speech bubbles during a game script with a
            // gamepad. The label's offset sits half a button right and half a button plus 3 pixels
            // above the prompt, converted to world size.
            if (mBubbleType != SpeechBubble.BubbleType.ENVIRO_HINT && s_buttonImg != null && ScreenPlayLevel.IsRunningGameScript && InputManager.Instance.IsGamePadConnected())
            {
                s_buttonImg.Update(aTime);
                s_buttonImgLabel.Update(aTime);
                s_buttonImgLabel.Offset = World.Instance.Camera.ScreenSizeToWorldSize(s_buttonImg.ResolutionAdjustedScreenSize.X * 0.5f,
                    -(s_buttonImg.ResolutionAdjustedScreenSize.Y * 0.5f + 3));
            }

			base.Update(aTime);
        }
		
		/// <summary>
		/// Draws an enlarged, differently colored copy of the bubble (and of a hint tail) as an
		/// outline, then the normal widgets, then the text once the pop-in allows it.
		/// </summary>
		public override void Render(Camera aCamera, GraphicsDevice aDevice)
		{
			Color originalBubbleColor = m_bubble.Color;
			Vector2 originalBubblePosition = m_bubble.ScreenPosition;
			Vector2 originalTailPosition = m_tail.ScreenPosition;

			World.Instance.IsRenderBatchActive = true;
			World.Instance.RenderStateManager.Begin(ObjectSpace.SCREEN_SPACE);

            if (mBubbleType != SpeechBubble.BubbleType.ENVIRO_HINT && s_buttonImg != null && ScreenPlayLevel.IsRunningGameScript && InputManager.Instance.IsGamePadConnected())
            {
                s_buttonImg.Render(aCamera, aDevice);
                s_buttonImgLabel.Render(aCamera, aDevice);
            }

			// The outline is black around speech bubbles and white around hints, the opposite of
			// their fill colors.
			Color dColor = mBubbleType == SpeechBubble.BubbleType.ENVIRO_HINT ? Color.White : Color.Black;
			m_bubble.Color = dColor;
			m_tail.Color = dColor;
			
			float borderSize = 2;

			if(HideOutline == false)
			{

				// The outline copy is 4 pixels wider and 6 pixels taller, shifted 2 pixels up and
				// left, and the original size and position are restored afterwards.
				Vector2 originalBubbleSize = m_bubble.ScreenSize;
				m_bubble.ScreenSize = new Vector2(m_bubble.ScreenSize.X + borderSize*2, m_bubble.ScreenSize.Y + borderSize * 3);
				m_bubble.ScreenPosition = new Vector2(originalBubblePosition.X - borderSize, originalBubblePosition.Y - borderSize);
				m_bubble.Render(aCamera, aDevice);
				m_bubble.ScreenSize = originalBubbleSize;
				m_bubble.ScreenPosition = originalBubblePosition;
			}

			if(HideTail == false && mBubbleType == SpeechBubble.BubbleType.ENVIRO_HINT)
			{
				Vector2 originalTailSize = m_tail.ScreenSize;

				// Both growth values start at 12 pixels. tailSizeModY is applied to the width and
				// tailSizeModX to the height, and each is negated for a mirrored tail so the
				// outline grows in magnitude instead of shrinking.
				float tailSizeModX = borderSize * 2 * 3;
				float tailSizeModY = borderSize * 2 * 3;

				float tailOffsetX = -0.5f * tailSizeModY;
				float tailOffsetY = borderSize;
				
				if(originalTailSize.X < 0) tailSizeModY *= -1;
				if(originalTailSize.Y < 0)
				{
					tailSizeModX *= -1;
					tailOffsetY = -2.5f * borderSize;
				}

				if(m_preferredDir == TailDir.DOWN)
				{
					tailOffsetY = -4 * borderSize;
				}
				else if(m_preferredDir == TailDir.LEFT)
				{
					tailOffsetY = -0.5f * tailSizeModY;
					tailOffsetX = 0.5f * tailSizeModY;
				}
				else if(m_preferredDir == TailDir.RIGHT)
				{
					tailOffsetY = 0.5f * tailSizeModY;
					tailOffsetX = -0.5f * tailSizeModY;
				}
				
				m_tail.ScreenSize = new Vector2(m_tail.ScreenSize.X + tailSizeModY, m_tail.ScreenSize.Y + tailSizeModX);
				m_tail.ScreenPosition = new Vector2(originalTailPosition.X + tailOffsetX, originalTailPosition.Y + tailOffsetY);

				m_tail.Render(aCamera, aDevice);
				m_tail.ScreenSize = originalTailSize;
				m_tail.ScreenPosition = originalTailPosition;
			}
			// Both widgets are restored to the bubble's saved color, so the tail takes the
			// bubble's fill color for its normal pass.
			m_bubble.Color = originalBubbleColor;
			m_tail.Color = originalBubbleColor;
			
			if(HideTail == false)
				m_tail.Render(aCamera, aDevice);
			m_bubble.Render(aCamera, aDevice);			
			
			// The text appears after 0.28s of pop-in, or after 0.1s when the label has no
			// override-colored parts, or at once with a custom size curve.
			if(m_displayedTime > 0.28f || s_appearSizeCurve != m_sizeCurve || (m_displayedTime > 0.1f && !m_textLabel.HasOverrideColorParts()))
			{
				m_textLabel.Render(aCamera, aDevice);
			}

			World.Instance.IsRenderBatchActive = false;
		}

		/// <summary>
		/// Only queued self-removing bubbles count; bubbles that are not in a queue never make this
		/// return true.
		/// </summary>
		public bool CheckAnyBubbleActive()
		{
			for(int i = 0; i < s_queuedSpeechBubbles.Count; i++)
			{
				Queue<SpeechBubbleActor> q = s_queuedSpeechBubbles.ElementAt(i).Value;
				if(q.Count > 0)
					return true;
			}

			return false;
		}

		public override void RemovedFromWorld()
		{			
			// Drops this bubble from the active list and releases the button prompt claim if this
			// bubble held it, then leaves the countdown in the waiting state.
			s_activeBubbles.Remove(this);
            if (mBubbleType != SpeechBubble.BubbleType.ENVIRO_HINT && s_buttonImg != null && s_buttonImg.IsAddedToWorld && s_activeBubbleForButton == this)
            {
                s_activeBubbleForButton = null;
            }
            m_remainingTime = -1;

			// Self-removing bubbles of a speaker update the flag in Update after leaving their
			// queue; every other bubble updates it here.
			if(m_bRemoveSelfOnCompletion == false || m_actor == null)
			{
				s_bubbleActive = CheckAnyBubbleActive();
			}
		}
		
		/// <summary>
		/// Drains every queue, removing each bubble from the world and clearing its speaker. It
		/// then empties both static collections and releases the button prompt's bubble.
		/// </summary>
		public static void EndGame()
		{
			foreach(KeyValuePair<Actor, Queue<SpeechBubbleActor>> pair in s_queuedSpeechBubbles)
			{	
				while(pair.Value.Count > 0)
				{
					SpeechBubbleActor toRemove = pair.Value.Dequeue();
					World.Instance.Remove(toRemove);
					toRemove.m_actor = null;
				}

				pair.Value.Clear();
			}

			s_queuedSpeechBubbles.Clear();
			s_activeBubbles.Clear();

            if (s_activeBubbleForButton != null)
            {
                s_activeBubbleForButton.TargetActor = null;
                s_activeBubbleForButton = null;
            }
		}
		
        /// <summary>
        /// Console command that spawns four sample speech bubbles on named actors.
        /// </summary>
        [ConsoleMethod]
        public static void Test()
		{
			TestBubble("SummerGod1",	"I like the fire!", Category.SPEECH);
			TestBubble("SpringGoddess1","Where's my fox at?", Category.SPEECH);
			TestBubble("WinterGoddess1","You like it cold?", Category.SPEECH);
			TestBubble("FallGod1",		"Yo bo go no, it's all true.", Category.SPEECH);
		}
		
		public static SpeechBubbleActor TestBubble(string actorName,string text,Category cat)
		{
			return TestBubble(actorName, text, cat, TailDir.DOWN);
		}

		/// <summary>
		/// SPEECH maps to script-blocking and anything else to a hint. The bubble is self-removing
		/// and created untimed, and Duration 1000 then makes it timed for 1000 seconds.
		/// </summary>
		public static SpeechBubbleActor TestBubble(string actorName,string text,Category cat, TailDir preferredDir)
		{
			SpeechBubble.BubbleType btype = SpeechBubble.BubbleType.ENVIRO_HINT;
			if(cat == Category.SPEECH) btype = SpeechBubble.BubbleType.SCRIPTBLOCKING;
			SpeechBubbleActor bubble = new SpeechBubbleActor(Actor.GetNamed(actorName), text, true, btype, false, preferredDir);
			bubble.Duration = 1000;
			World.Instance.Add(bubble, "UI");
			return bubble;
		}
		
        /// <summary>
        /// Console command that removes every queued bubble from the world and empties each queue,
        /// keeping the speaker keys in the dictionary.
        /// </summary>
        [ConsoleMethod]
        public static void RemoveAll()
        {
           foreach(KeyValuePair<Actor, Queue<SpeechBubbleActor>> pair in s_queuedSpeechBubbles)
		   {	
				foreach(SpeechBubbleActor bubble in pair.Value)
				{
					World.Instance.Remove(bubble);
				}
				
				pair.Value.Clear();
		   }
        }

        /// <summary>
        /// Console command that takes each queued bubble out of the world and adds it back, so the
        /// world's removal and addition handling runs again.
        /// </summary>
        [ConsoleMethod]
        public static void TestRebounce()
        {
        	foreach(KeyValuePair<Actor, Queue<SpeechBubbleActor>> pair in s_queuedSpeechBubbles)
		   	{	
				foreach(SpeechBubbleActor bubble in pair.Value)
				{
					World.Instance.Remove(bubble);
					World.Instance.Add(bubble);
				}
		   	}
        }
    };
}
