/*
 * A singleton dialog that drives and reports the expansion-file download. Start checks Wifi and
 * either asks the activity to begin fetching or shows a Wifi message. Callers then feed it through
 * UpdateProgress, Failed or Complete, and Update writes the matching text to the message label
 * each frame. Complete loads sounds and moves to the start menu once. Quit broadcasts "Quit",
 * first deleting the partial package file while `finished` is false.
 */
using System;  //standard namespace for string
using System.IO;

using Microsoft.Xna.Framework;  //standard namespace for XNA
using Microsoft.Xna.Framework.Graphics;  //standard namespace for XNA graphics

using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.Messaging;
using AngelXNA.UI;
using Android.Net;
using Android.OS;
using Android.Content;
using Android.Content.PM;
using System.Net;
using ExpansionDownloader;
using skullsoftheshogun.droid;

namespace TBS
{
	public class DialogDownload : DialogConfirm
	{
        WebClient client;
		/// <summary>
		/// Created by Create and reused after that, so later calls return the same dialog and its
		/// flags.
		/// </summary>
		private static DialogDownload s_instance = null;
		internal static DialogDownload Instance { get { return s_instance; } }

        NetworkInfo.State state;
      
		public static DialogDownload Create()
		{
			if(null == s_instance)
			{
				s_instance = new DialogDownload();
			}
			return s_instance;
		}

		/// <summary>
		/// Whole percent from 0 upward, written by UpdateProgress and shown while `completed` is
		/// false.
		/// </summary>
		long progress;
		string status;
        /// <summary>
        /// Text shown once `completed` is true: the Wifi notice, a failure reason or "Loading
        /// Assets".
        /// </summary>
        string msg = "";
        bool finished = false;
        bool connected = false;
        /// <summary>
        /// Set when the Wifi check fails, on Failed or on Complete; it switches Update from the
        /// percentage to `msg` and stops Complete from running its load step twice.
        /// </summary>
        bool completed = false;

        public DialogDownload() :
			base("Downloading Package", "Pause", "Quit")
		{
			SetBackground("UI\\dialogue_confirm", 90, 65 );

			TextColor_Highlight = TBSGameManager.DlgText_Selected;
			TextColor_Normal = TBSGameManager.DlgText_Normal;
			DropShadow_Highlight = TBSGameManager.DlgDrpShdw_Highlight;
			DropShadow_Normal = TBSGameManager.DlgDrpShdw_Normal;

			HighlightText_BounceCurveX = TBSGameManager.UITextBounceCurveX;
			HighlightText_BounceCurveY = TBSGameManager.UITextBounceCurveY;

			SoundCue_Select = "2D_MenuSelect";
			SoundCue_Highlight = "2D_MenuHighlight";
			SoundCue_Cancel = "2D_MenuCancel";
			SoundCue_Start = "UI_Dialog_Enter";
			SoundCue_Stop = "UI_Dialog_Exit";

			FontName = "ShowcardGothicTitle";
		}

		public void UpdateProgress(long value, long max)
		{
			// Multiplies before dividing so small fractions are kept: 512 of 2048 gives 51200 /
			// 2048 = 25, while dividing first would give 0. A max of zero throws
			// DivideByZeroException.
			progress = value * (long)100 / max;
		}

		public override void Start()
		{
			base.Start();

			m_confirmLabel.Visible = false;
			m_divLabel.Visible = false;

            var cm = (ConnectivityManager)Game.Activity.GetSystemService(Context.ConnectivityService);
            // Only the Wifi network is checked, so a device on mobile data alone gets the Wifi
            // message.
            state = cm.GetNetworkInfo(ConnectivityType.Wifi).GetState();
            connected = (state == NetworkInfo.State.Connected);

            if (connected)
            {
                completed = false;
                MainActivity main = (MainActivity)Game.Activity;
                main.StartGetExpansionFiles();
            }
            else
            {
                msg = "You need to enable Wifi to\ndownload the game assets.";
                completed = true;
            }
		}

		/// <summary>
		/// Left empty, so the confirm button does nothing.
		/// </summary>
		protected override void OnConfirm()
		{
        }

        protected override void OnCancel()
        {
            if (!finished)
            {
                ApplicationInfo ai = Game.Activity.ApplicationInfo;
                PackageInfo pi = Game.Activity.PackageManager.GetPackageInfo(ai.PackageName, PackageInfoFlags.MetaData);

                // Builds the name main.<versionCode>.<package>.obb, so only the file for the
                // installed version code is deleted.
                string expPath = string.Format("main.{0}.{1}.obb", pi.VersionCode, ai.PackageName);

                string downloadDataPath = Android.OS.Environment.ExternalStorageDirectory.AbsolutePath;
                string expansionFilePath = System.IO.Path.Combine(downloadDataPath, "Android", "obb", ai.PackageName);

                if (System.IO.File.Exists(System.IO.Path.Combine(expansionFilePath, expPath)))
                {
                    System.IO.File.Delete(System.IO.Path.Combine(expansionFilePath, expPath));
                }
            }
            
            World.Instance.SoundManager.Stop(SoundCue_Select, this, SoundManager.AudioStopOptions.Immediate);

            // Broadcasts only after the stop and the delete, so listeners see "Quit" after the
            // partial file is gone.
            Switchboard.Instance.Broadcast(new Message("Quit", this));
        }

        public void Failed(DownloaderState state)
        {
            // Download states not listed here leave `msg` unchanged.
            switch (state)
            {
                case DownloaderState.FailedUnlicensed:
                    msg = "Game is unlicensed";
                    break;
                case DownloaderState.FailedFetchingUrl:
                    msg = "Failed to get asset url";
                    break;
                case DownloaderState.FailedSdCardFull:
                    msg = "Not enough space to download assets";
                    break;
                case DownloaderState.Failed:
                    msg = "Failed : Unknown error";
                    break;
            }
            
            completed = true;

            m_confirmLabel.Visible = false;
            m_divLabel.Visible = false;
        }

        public void Complete()
        {
            // The message and hidden labels are set on every call. Only the steps below the guard
            // run once, and they are also skipped after Failed or the Wifi notice set `completed`.
            msg = "Loading Assets";
            m_confirmLabel.Visible = false;
            m_divLabel.Visible = false;
            m_cancelLabel.Visible = false;

            if (completed)
                return;

            completed = true;

            TitleContainer.InitActivity();

            World.Instance.SoundManager.LoadXACT("gamesounds", "gamesounds");

            DialogTransition.Transition("StartMenu");
        }

		public override void Update(GameTime aTime)
		{
			if (!finished)
			{
                if (!completed)
                {
                    m_msgLabel.ReplaceFirstText("Downloading "+progress+" %");
                }
                else
                {
                    m_msgLabel.ReplaceFirstText(msg);
                }
			}
			base.Update(aTime);
		}
	}
}
