/*
 * Shows a full-screen vignette sprite that follows the camera and fades in or out over half a
 * second when Show changes. Turning it on or off also switches Unit's film color environment.
 */
namespace TBS
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using AngelXNA;
    using AngelXNA.Infrastructure;
    using AngelXNA.Actors;

    public class FilmGrain : SpriteActor
    {
        Color m_vignetteColor;
        bool m_bShow = false;

        /// <summary>
        /// Seconds left in the current fade; 0.5 when a fade starts.
        /// </summary>
        private float m_fadeTime = 0.0f;

        public bool Show
        {
            get { return m_bShow; }
            set
            {
                // Only a real change restarts the fade and toggles the film color environment.
                if (m_bShow != value)
                {
                    m_fadeTime = 0.5f;
                    m_bShow = value;
                    if (m_bShow)
                    {
                        base.Visible = true;
                        Unit.FilmColorEnvironment();
                    }
                    else
                    {
                        Unit.RemoveFilmColorEnvironment();
                    }
                }
            }
        }

        public override void AddedToWorld()
        {
            base.AddedToWorld();
            // Starts hidden until Show is set.
            base.Visible = false;
        }

        public override void RemovedFromWorld()
        {
            base.RemovedFromWorld();
            // Leaving the world turns the film color environment off if it was on.
            Show = false; 
        }

        public FilmGrain() : base()
        {
            ContentSlot = 0;
            LoadASEFile("Anims\\UI\\vignette_previewer.ase", true);
            PlayAnim(0, true);
            m_vignetteColor = Color.White;
        }

        public override void Update(GameTime aTime)
        {
            // While the pause menu is open the fade and the base update both freeze.
            if (World.Instance.GameManager.HasDialog(typeof(DialogPauseMenu)))
            {
                return;
            }

            if (m_fadeTime > 0.0f)
            {
                m_fadeTime -= (float)aTime.ElapsedGameTime.TotalSeconds;

                // Fading in uses elapsed time and fading out uses remaining time, each divided by
                // 0.5, e.g. 0.2 s remaining gives 0.6 when showing and 0.4 when hiding.
                float fade = m_bShow ? 0.5f - m_fadeTime : m_fadeTime;
                fade /= 0.5f;
                this.Color = Color.Multiply(Color.White, fade);

                if (m_fadeTime <= 0 && !m_bShow)
                {
                    // Hidden only after a fade-out ends.
                    Visible = false;
                }
            }

            base.Update(aTime);
        }

        public override void Render(Camera aCamera, GraphicsDevice aDevice)
        {
            // Recentred on the camera every frame.
            Position = new Vector2(aCamera.Position.X, aCamera.Position.Y);

            float scale = 1.0f;
            if (aDevice.Viewport.Height > 0)
            {
                // Width passed below works out to viewport width × 9/16, e.g. 1920x1080 gives a
                // 1080 by 1080 screen size.
                scale = (float)aDevice.Viewport.Width / (float)aDevice.Viewport.Height;
                scale /= 16.0f / 9.0f;
            }

            Size = aCamera.ScreenSizeToWorldSize(aDevice.Viewport.Height * scale, aDevice.Viewport.Height);

            base.Render(aCamera, aDevice);
        }
    }
}
