/*
 * A splash screen that fills the window with a logo. On Start it looks for any main expansion file
 * for this package. If none is found it adds the download dialog, otherwise it broadcasts
 * "StartMenu".
 */
using AngelXNA;
using AngelXNA.UI;
using Microsoft.Xna.Framework;
using AngelXNA.Infrastructure;
using Microsoft.Xna.Framework.Graphics;
using AngelXNA.Actors;
using AngelXNA.Messaging;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.OS;
using System.IO;
using System;

namespace TBS
{
	public class ExpansionFileScreen : Screen
	{
		UIWidget m_background;

		public ExpansionFileScreen()
		{
			m_background = new UIWidget();
			m_background.SetSprite("Video/logo_ios");
			m_background.ContentSlot = 3;

			m_background.ClientDock = UIWidget.ClientDockType.TopLeft;
			m_background.ClientPosition = Vector2.Zero;

            float screenHeight = World.Instance.Camera.WindowHeight;
			m_background.ScreenSize = new Vector2(World.Instance.Camera.WindowWidth, screenHeight);

			// ScreenSize.Y equals the window height, so the offset is 0.5 × (H − H) = 0 and the
			// logo sits at the top-left.
			m_background.ClientPosition = new Vector2(0f, 0.5f * (World.Instance.Camera.WindowHeight - m_background.ScreenSize.Y));
		}
        
		public override void Start()
		{
			World.Instance.Add(m_background, "UI");

			base.Start();

            if( !HasDownloaded())
            {
                World.Instance.GameManager.AddDialog(DialogDownload.Create());
            }
            else
            {
                // Skips the download dialog when a package file is already present.
                Switchboard.Instance.Broadcast(new Message("StartMenu", this));
            }
		}
       
		public override void Stop()
		{
			World.Instance.Remove(m_background);
			base.Stop();
		}

        /// <summary>
        /// Checks &lt;external storage&gt;/Android/obb/&lt;package&gt; for a file matching
        /// main.*.&lt;package&gt;.obb. A missing folder or no match returns false. A file with any
        /// version code counts as downloaded.
        /// </summary>
        public static bool HasDownloaded()
        {
            ApplicationInfo ai = Game.Activity.ApplicationInfo;

            string downloadDataPath = Android.OS.Environment.ExternalStorageDirectory.AbsolutePath;
            string expansionFilePath = System.IO.Path.Combine(downloadDataPath, "Android", "obb", ai.PackageName);

            if (!Directory.Exists(expansionFilePath))
                return false;

            string[] files = Directory.GetFiles(expansionFilePath, string.Format("main.*.{0}.obb", ai.PackageName));

            return (files.Length > 0);
        }

	}
}
