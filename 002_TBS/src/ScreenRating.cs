using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using AngelXNA;
using AngelXNA.Infrastructure;
using AngelXNA.UI;
using AngelXNA.Input;
using AngelXNA.Actors;

namespace TBS
{
    /// <summary>
    /// Age-rating splash. It fades in from black, holds, fades back to black, then moves to the
    /// main screen. Any input skips it.
    /// </summary>
    public class ScreenRating : Screen
    {
        public enum Regions
        {
            ESRB,
            PEGI,
            None,
        }

        /// <summary>
        /// Total display time in seconds. The fade-out starts at MAX_TIME - FADE_TIME, which is 4.2
        /// s.
        /// </summary>
        private const float MAX_TIME = 4.4f;
        private const float FADE_TIME = 0.2f;

        private UIWidget m_esrbLogo;
        private float m_timer;

        /// <summary>
        /// New setting on how to load the screen.
        /// </summary>
        public static Regions Region
        {
            // Always None at the moment, so the constructor sets no sprite and the ESRB and PEGI
            // cases are never used.
            get
            {
                // Age ratings are not displayed.
                return Regions.None;
            }
        }

        public ScreenRating()
        {
            m_esrbLogo = new UIWidget();
            m_esrbLogo.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.ByXY;
            m_esrbLogo.ScreenSize = new Vector2(UIWidget.BaseWindowWidth, UIWidget.BaseWindowHeight);

            switch (Region)
            {
                case Regions.ESRB:
                    m_esrbLogo.SetSprite("esrb");
                    break;
                case Regions.PEGI:
                    m_esrbLogo.SetSprite("pegi");
                    break;
            }
        }

        public override void Start()
        {
            base.Start();

            m_timer = 0;

            m_esrbLogo.Color = Color.Black;
            m_esrbLogo.ChangeColorTo(Color.White, FADE_TIME, true);

            World.Instance.Add(m_esrbLogo, "UI");
        }

        public override void Update(GameTime aTime)
        {
            base.Update(aTime);

            float fPrevTimer = m_timer;
            m_timer += (float)aTime.ElapsedGameTime.TotalSeconds;

            float fFadeStart = MAX_TIME - FADE_TIME;

            // The old and new timer are compared so the fade-out starts exactly once, on the frame
            // that crosses 4.2 s, even if a long frame skips past it.
            if (fPrevTimer < fFadeStart && m_timer >= fFadeStart)
            {
                m_esrbLogo.ChangeColorTo(Color.Black, FADE_TIME, true);
            }

            // The check is strictly greater than, so the screen moves on during the first frame
            // after 4.4 s.
            if (m_timer > MAX_TIME)
            {
                Continue();
            }
        }

        public override void Stop()
        {
            World.Instance.Remove(m_esrbLogo);
            base.Stop();
        }

        private void Continue()
        {
            World.Instance.GameManager.MoveToMainScreen();
        }

        /// <summary>
        /// Called when the player pushes a button on a gamepad.
        /// </summary>
        /// <param name="b">
        /// The button that was pushed down.
        /// </param>
        /// <param name="controllerIndex">
        /// The player indec of the controller.
        /// </param>
        private void OnButtonDown(object sender, InputManager.GamePadButton b, int controllerIndex)
        {
            Continue();
        }

        /// <summary>
        /// Called when a keyboard key is pressed ( if we are not deleting the
        /// keyhandler for is screen ).
        /// </summary>
        /// <param name="k">
        /// The key.
        /// </param>
        private void OnKeyDown(object sender, Microsoft.Xna.Framework.Input.Keys k)
        {
            Continue();
        }

        /// <summary>
        /// Called when a mouse button is pressed. This will only be called if
        /// you call World.Instance.EnableMouseCallbacks().
        /// </summary>
        /// <param name="screenCoordinates">
        /// The cordinates of the mouse cursor on the screen.
        /// </param>
        /// <param name="mouseButton">
        /// The button that was pushed.
        /// </param>
        public override bool MouseDownEvent(Vector2 screenCoordinates, InputManager.MouseButton button)
        {
            Continue();
            return true;
        }

        /// <summary>
        /// Called when a touch screen is pressed. This will only be called if you have called
        /// World.Instance.EnableTouchCallbacks().
        /// </summary>
        /// <param name="id">
        /// The id of the finger that touched the screen. This is used for tracking the finger.
        /// </param>
        /// <param name="screenCoordinates">
        /// The screen coordinates that the person touched.
        /// </param>
        public override bool TouchDownEvent(int id, Vector2 screenCoordinates)
        {
            Continue();
            return true;
        }
    }
}
