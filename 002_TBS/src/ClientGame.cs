/*
 * Hosts the game on Android. The constructor scales touch-gesture thresholds by the device screen
 * scale, sets up full-screen landscape graphics and enabled gestures, and points the generated
 * resource class at a named manifest resource. Initialize registers the Angel component and places
 * the camera, and LoadContent fetches the publisher logo. Draw and Update share m_frameCount: the
 * first two Draw calls paint the logo over the frame, and the Update that runs between them loads
 * sounds and creates the game manager. Exiting and disposal stop and tear down the shared World.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input.Touch;
using AngelXNA.Infrastructure;
using AngelXNA;
using System.Reflection;
using System.Resources;
using System.Globalization;
using Microsoft.Xna.Framework.Media;
using AngelXNA.Actors;
using AngelXNA.Input;
using TBS.Properties;

namespace TBS
{
    public class ClientGame : AngelGame
    {
        GraphicsDeviceManager graphics;
        private AngelComponent m_angel;
        private bool m_bShowTitleUpdate;
        private bool m_bIgnoredTitleUpdate;
        private bool m_bRequiredTitleUpdate;
        private int m_frameCount;

        private static bool s_bNeedToApplyGraphicQuality;

        public ClientGame(string[] args)
        {
            graphics = new GraphicsDeviceManager(this);

            mScreenScale = skullsoftheshogun.droid.MainActivity.ScreenScale;

            // Devices with a screen scale of 2 or more get thresholds 25% longer, so DragLength
            // becomes 12 * 1.25 = 15 and DoubleTapLength becomes 18 * 1.25 = 22.5; smaller scales
            // keep the base values.
            float factor = mScreenScale >= 2 ? 1.25f : 1.0f;

            GestureManager.DragLength = 12.0f * factor;
            GestureManager.HoldLength = 12.0f * factor;
            GestureManager.TandemTapLength = 12.0f * factor;
            GestureManager.DoubleTapLength = 18.0f * factor;

            World.Instance.TextureResolution = TextureResolution.Medium;

			Components.Add(new Microsoft.Xna.Framework.GamerServices.GamerServicesComponent(this));
			
			World.Instance.ContentDirectory = "Content";

            Content.RootDirectory = "Content";

            InitGraphics();

            m_frameCount = 0;

            InitResources();
        }

		private void InitGraphics()
		{
			graphics.IsFullScreen = true;
			graphics.PreferMultiSampling = false;

			IsMouseVisible = false;

            graphics.SynchronizeWithVerticalRetrace = false;
            graphics.SupportedOrientations = DisplayOrientation.LandscapeLeft | DisplayOrientation.LandscapeRight;

			//Still needed for drags.
            TouchPanel.EnabledGestures =
			   GestureType.Tap
			 | GestureType.DoubleTap
			 | GestureType.Pinch
			 | GestureType.Flick
			 | GestureType.DragComplete
			 | GestureType.PinchComplete;
		}

        private void InitResources()
        {
            // Reflection writes this manager into the static non-public resourceMan field of
            // AllResources, so every AllResources lookup reads from the
            // "Skullsoftheshogun.Properties.AllResources" manifest resource in that assembly,
            // using the current culture.
            ResourceManager RM = new ResourceManager("Skullsoftheshogun.Properties.AllResources", typeof (AllResources).Assembly);
            Type type = typeof (AllResources);
            FieldInfo field = type.GetField("resourceMan", BindingFlags.Static | BindingFlags.NonPublic);
            field.SetValue(null, RM);
            AllResources.Culture = CultureInfo.CurrentCulture;
        }

        protected override void OnExiting(object sender, EventArgs args)
        {
            base.OnExiting(sender, args);
            // The World is stopped and the Angel component is detached from Components before it
            // is disposed.
            World.Instance.Stop();
            Components.Remove(m_angel);
            m_angel.Dispose();
        }

        protected override void Initialize()
        {
            // The component is added before base.Initialize runs, so it is initialized along with
            // the other registered components.
            m_angel = new AngelComponent(graphics, this);
            Components.Add(m_angel);
            World.Instance.Game.IsFixedTimeStep = false;

            // Puts the camera 50 units back on Z, and ZoomMaxDist is set to that same distance.
            World.Instance.Camera.Position = new Vector3(0.0f, 0.0f, 50.0f);
            World.Instance.Camera.ZoomMaxDist = 50.0f;

            SoundManagerIOS.AllowMultipleEffectInstances = false;

			try
			{
                base.Initialize();
			}
			catch
			{
			}

            Sprite.InitPixelShader();
        }

        protected override void EndRun()
        {
            base.EndRun();
        }

		protected override void LoadContent()
		{
			PublisherLogo.GetLogo();
		}

        /// <summary>
        /// Called once from Update, after the publisher logo has been drawn. It loads the XACT
        /// sound data, mutes music when the "nomusic" command-line argument is present, and then
        /// installs the game manager.
        /// </summary>
        private void InitLoad()
        {
            // Load xact explicitly
            World.Instance.SoundManager.LoadXACT("gamesounds", "gamesounds");
            if (AngelGame.HasCommandLineArg("nomusic"))
            {
                // Sets both the stored music option and the live Music category to zero, so the
                // saved volume stays muted as well as the current sound.
                TBSOptionsLocalDevice.Instance.MusicVolume = 0.0f;
                World.Instance.SoundManager.FadeVolume("Music", 1.0f, 0f, 0);
            }
            World.Instance.GameManager = new TBSGameManager();
        }

        protected override void UnloadContent()
        {
        }

        public static void ApplyGraphicQuality()
        {
            s_bNeedToApplyGraphicQuality = true;
        }

        protected override void Update(GameTime gameTime)
        {
            // m_frameCount is increased only in Draw. The first Update sees 0, the first Draw
            // raises it to 1, the next Update loads, and the second Draw raises it to 2, so
            // loading begins only after the logo has appeared.
            if (m_frameCount == 1)
            {
                InitLoad();
            }

            base.Update(gameTime);

            AsyncGameList.Instance.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(ClearOptions.Target | ClearOptions.Stencil | ClearOptions.DepthBuffer,
                Color.Black, 0.0f, 0);

            base.Draw(gameTime);

            // For the first two frames the screen is cleared again after base.Draw, so only the
            // publisher logo is visible. The render state is then flushed so the logo is actually
            // drawn.
            if (m_frameCount <= 1)
            {
                m_frameCount++;

		        GraphicsDevice.Clear(ClearOptions.Target | ClearOptions.Stencil | ClearOptions.DepthBuffer,
					Color.Black, 0.0f, 0);

		        PublisherLogo.GetLogo().Render(World.Instance.Camera, World.Instance.GraphicsDevice);
		
				World.Instance.RenderStateManager.FlushState();
            }
        }

        private void graphics_PreparingDeviceSettings(object sender, PreparingDeviceSettingsEventArgs e)
        {
        }

        public override void TitleUpdate()
        {
        }

        public void TitleUpdate(bool bForce)
        {
        }

        public bool IsTitleUpdateRequired()
        {
            return m_bRequiredTitleUpdate;
        }

        protected override void Dispose(bool disposing)
        {
            // The shared World is finalized before the base game disposes its own resources.
            World.Finalize();

            base.Dispose(disposing);
        }
    }
}
