/*
 * Provides the front-end menu button used by the sign-in widgets: a UI button whose label can
 * carry the icon of its assigned gamepad button, and whose colour, drop shadow and bounce follow
 * the pointer. Hover is tested on mouse motion, touch down and touch motion against the
 * resolution-adjusted bounds, and every input override here returns false. Subclasses build the
 * label by setting Text and act on presses themselves. LetterBox switches the button to a position
 * recomputed each time it is added to the world or the graphics device resets.
 */
using System;
using Microsoft.Xna.Framework;
using AngelXNA.Infrastructure;
using AngelXNA.Actors;
using AngelXNA.UI;
using AngelXNA.Input;
using Microsoft.Xna.Framework.GamerServices;

namespace TBS
{
    /// <summary>
    /// specialized button widget, adding icons representing the gamepad buttons to the label
    /// </summary>
    public class TBSFEMenuButton : AngelXNA.UI.UIButton
    {
        /// <summary>
        /// assigned gamepad button
        /// </summary>
        private InputManager.GamePadButton m_button;

        /// <summary>
        /// always show gamepad button icon, even if no gamepad is connected
        /// </summary>
        private bool m_bAlwaysShowGamepadIcon = false;

        /// <summary>
        /// Set by LetterBox; m_letterBoxBasePos then holds the position in base-resolution units.
        /// </summary>
        private bool m_bLetterBox = false;
        private Vector2 m_letterBoxBasePos;

        public override bool Enabled
        {
            get { return base.Enabled; }
            set
            {
                // Only a real change updates the look. Enabling reruns the hover test at the
                // current mouse position, so a cursor already over the button highlights at once;
                // disabling greys the text and stops the bounce.
                if (base.Enabled != value)
                {
                    base.Enabled = value;

                    if (value)
                    {                        
                        Color = TextColor_Normal;
                        MouseMotionEvent(InputManager.Instance.GetMousePosition());
                    }
                    else
                    {
                        Color = TextColor_Disabled;
                        Bounce = false;
                    }
                }
            }
        }
        
        public override string Text
        {
            // Only the setter is overridden; each assignment clears the label and rebuilds it. The
            // icon depends on the gamepad connection at that moment, so it does not appear or
            // vanish until Text is set again.
            set
            {
                Clear();

                // Centered labels put the icon after the text, all others before it. A forced icon
                // always takes the second branch, so inside this branch the test reduces to
                // whether a gamepad is connected.
                if (HorizontalAlignment == TextActor.Alignment.Center && !m_bAlwaysShowGamepadIcon)
                {
                    AddText(value);

                    if (InputManager.Instance.IsGamePadConnected() || m_bAlwaysShowGamepadIcon)
                    {
                        AddText(" ");
                        AddImage(Screen.GetButtonImageName(m_button));
                    }
                }
                else
                {
                    if (InputManager.Instance.IsGamePadConnected() || m_bAlwaysShowGamepadIcon)
                    {
                        AddImage(Screen.GetButtonImageName(m_button));
                        AddText(" ");
                    }

                    AddText(value);
                }
            }
        }

        /// <summary>
        /// Chains to the other constructor first, so the forced-icon flag is still false while that
        /// one runs.
        /// </summary>
        public TBSFEMenuButton(InputManager.GamePadButton btn, bool bAlwaysShowGamepadIcon)
            : this(btn)
        {
            m_bAlwaysShowGamepadIcon = bAlwaysShowGamepadIcon;
        }

        public TBSFEMenuButton(InputManager.GamePadButton btn)
        {
            m_button = btn;
            HorizontalAlignment = TextActor.Alignment.Center;

            FontName = "ShowcardGothicUIBigger";
            
			// When the PhoneRes flag is set, the default font name is replaced.
			if ( skullsoftheshogun.droid.MainActivity.PhoneRes )
				FontName = "ShowcardGothicUIBig";
			
            Color = Color.White;
            PressOffset = 0;

            TextColor_Highlight = Color.White;
            // Normal text is light grey and disabled text a darker grey, while white is kept for
            // the highlight.
            TextColor_Normal = new Color(196, 196, 196, 255);
            TextColor_Disabled = new Color(116, 116, 116, 255);

            BounceCurveX = TBSGameManager.UITextBounceCurveX;
            BounceCurveY = TBSGameManager.UITextBounceCurveY;
        }

        public override bool TouchDownEvent(int id, Vector2 screenCoordinates)
        {
            // A touch down is treated as hover, so the button highlights under the finger.
            MouseMotionEvent(screenCoordinates);
            return false;
        }

        public override bool TouchUpEvent(int id, Vector2 screenCoordinates)
        {
            // Lifting a touch drops the highlight; a disabled button keeps its disabled colour.
            if (Enabled)
            {
                Color = TextColor_Normal;
                DropShadowColor = DropShadow_Normal;
                Bounce = false;
            }

            return false;
        }

        public override bool TouchMotionEvent(int id, Vector2 screenCoordinates)
        {
            return MouseMotionEvent(screenCoordinates);
        }

        public override bool TouchGesture(InputManager.TouchGesture gesture, Vector2 pos1, Vector2 pos2, Vector2 delta1, Vector2 delta2)
        {
            return false;
        }

        public override bool MouseDownEvent(Vector2 screenCoordinates, InputManager.MouseButton button)
        {
            return false;
        }

        public override bool MouseUpEvent(Vector2 screenCoordinates, InputManager.MouseButton button)
        {
            return false;
        }

        public override bool MouseMotionEvent(Vector2 screenCoordinates)
        {
            if (Enabled)
            {
                if (ResolutionAdjustedScreenBoundingBox.Contains(screenCoordinates))
                {
                    Color = TextColor_Highlight;
                    DropShadowColor = DropShadow_Highlight;
                    Bounce = true;
                }
                else
                {
                    Color = TextColor_Normal;
                    DropShadowColor = DropShadow_Normal;
                    Bounce = false;
                }
            }

            return false;
        }

        public override bool MouseWheelEvent(int scrollValue, int delta)
        {
            return false;
        }

        public override bool MouseDoubleClickEvent(Vector2 screenCoordinates, InputManager.MouseButton button)
        {
            return false;
        }

        /// <summary>
        /// The position is applied only by UpdateLetterBoxPosition, so calling this once the button
        /// is already in the world takes effect at the next add or graphics device reset.
        /// Base-resolution adjustment is turned off so the ScreenPosition computed there is not
        /// adjusted again.
        /// </summary>
        public void LetterBox(float baseResX, float baseResY)
        {
            m_bLetterBox = true;

            m_letterBoxBasePos = new Vector2(baseResX, baseResY);

            BaseResolutionAdjustPosition = BaseResolutionAdjust.None;
            ClientDock = ClientDockType.TopLeft;
        }

        private void UpdateLetterBoxPosition()
        {
            if (!m_bLetterBox)
                return;

            // Height over width, so taller screens give larger values. At 1280x800, 800/1280 =
            // 0.625, which exceeds 16:9's 0.5625, so yOff = 0.0625 * 0.5 * 1280 = 40 px: half the
            // extra height goes above the layout. Screens as wide as or wider than 16:9 get no
            // offset.
            float aspectRatio = (float)World.Instance.Camera.WindowHeight / (float)World.Instance.Camera.WindowWidth;
            float goodAspectRatio = 0.5625f; // 9/16
            float yOff = 0.0f;

            if (aspectRatio > goodAspectRatio)
            {
                yOff = (aspectRatio - goodAspectRatio) * 0.5f * (float)World.Instance.Camera.WindowWidth;
            }

            // Both axes use the width scale, which keeps proportions; a window twice the base
            // width maps base position (100, 50) to (200, 100 + yOff).
            float xScale = (float)World.Instance.Camera.WindowWidth / (float)AngelXNA.UI.UIWidget.BaseWindowWidth;

            ScreenPosition = new Vector2(m_letterBoxBasePos.X * xScale, m_letterBoxBasePos.Y * xScale + yOff);
        }

        public override void AddedToWorld()
        {
            base.AddedToWorld();

            UpdateLetterBoxPosition();

            // The look is reset on every add, so a button that is added again does not keep an
            // earlier highlight.
            Color = Enabled ? TextColor_Normal : TextColor_Disabled;
            DropShadowColor = DropShadow_Normal;
            Bounce = false;

            DropShadowColor = DropShadow_Normal;
            Bounce = false;
        }

        public override void OnGraphicsDeviceReset()
        {
            base.OnGraphicsDeviceReset();

            // The window size may have changed, so the letterbox position is recomputed.
            UpdateLetterBoxPosition();
        }
    }
}
