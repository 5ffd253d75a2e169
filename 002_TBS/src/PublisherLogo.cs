/*
 * Splash screen that clears to white, shows a full-window logo sprite, and then moves the game
 * manager to "ScreenLogo". The logo widget is a lazily created static. GetLogo refits it to the
 * window on every call. CleanupLogo, which Stop calls, drops the texture, removes the widget from
 * the world, unloads its content slot and nulls it, so the next GetLogo builds a fresh one.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AngelXNA.Infrastructure;
using AngelXNA.UI;
using AngelXNA.Actors;

namespace TBS
{
		public class PublisherLogo : Screen
		{
			private static UIWidget s_logo;

			private float m_displayTime;


			public PublisherLogo()
			{
			}

			public static UIWidget GetLogo()
			{
				if (s_logo == null)
				{
					s_logo = new UIWidget();
					// CleanupLogo later unloads the slot number stored here.
					s_logo.ContentSlot = 3;
					s_logo.ClientDock = UIWidget.ClientDockType.TopLeft;
					s_logo.ClientPosition = Vector2.Zero;
					s_logo.SetSprite("Video/logo_ios");
				}
				float height = World.Instance.Camera.WindowHeight;

				s_logo.ScreenSize = new Vector2((float)World.Instance.Camera.WindowWidth, height);

				s_logo.ClientPosition = new Vector2(0,  0.5f * (World.Instance.Camera.WindowHeight- s_logo.ScreenSize.Y));

				return s_logo;
			}

			public override void Start()
			{
				base.Start();

				// The splash shows for two seconds before Update moves on to the game's logo.
				m_displayTime = 2.0f;
				World.Instance.Add(GetLogo(), "UI");
			}

			public override void Stop()
			{
				base.Stop();

				CleanupLogo();
			}

			public static void CleanupLogo()
			{
				if (s_logo == null)
				{
					return;
				}
				s_logo.SetSpriteTexture(null);
				World.Instance.Remove(s_logo);
				World.Instance.UnloadContentSlot(s_logo.ContentSlot);
				s_logo = null;
			}

			public override void Update(GameTime aTime)
			{
				GetLogo();

				base.Update(aTime);

				// The countdown uses real frame time. At 60 frames per second each update removes
				// about 0.0167, so the 2.0 set in Start runs out after about 120 updates.
				this.m_displayTime -= (float)(aTime.ElapsedGameTime.TotalSeconds);
				// Start sets m_displayTime, so this fires once the splash has had its time.
				if (this.m_displayTime <= 0.0f)
				{
					World.Instance.GameManager.MoveTo("ScreenLogo");
				}
			}

			public override void Render(Camera aCamera, GraphicsDevice aDevice)
			{
				aDevice.Clear(Color.White);

				base.Render(aCamera, aDevice);
			}
		}
}
