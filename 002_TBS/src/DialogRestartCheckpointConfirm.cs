/*
 * Shows a confirm/cancel dialog for restarting from a checkpoint. On confirm in campaign mode, it
 * either reloads a checkpoint save or restarts the current map. One instance is shared: Create
 * builds it on first use and rebinds the player on every call, and Start then routes the dialog's
 * input to that player's controller. OnConfirm first blocks until any save in progress finishes.
 * It then takes the checkpoint path when a valid save exists at index 5, and falls back to a plain
 * map restart otherwise.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AngelXNA.Level;
using AngelXNA.UI;
using AngelXNA.Infrastructure;

namespace TBS
{
	//-----------------------------------------
	// Restart Checkpoint Confirmation Dialog
	//-----------------------------------------
	public class DialogRestartCheckpointConfirm : DialogConfirm
	{
		//----------------------------
		// Private Data Members
		//----------------------------
		private static DialogRestartCheckpointConfirm s_instance = null;
		/// <summary>
		/// Player whose controller drives the dialog; every Create call overwrites it, so the most
		/// recent caller wins.
		/// </summary>
		private TBSPlayer m_player = null;
		
		//----------------------------
		// public Factory Method
		//----------------------------
		public static DialogRestartCheckpointConfirm Create( TBSPlayer player )
		{
			if( s_instance == null )
			{
				// Built only once, so the constructor's styling, sounds and font are applied on
				// first use and later calls reuse the same dialog.
				s_instance = new DialogRestartCheckpointConfirm();
			}

			s_instance.m_player = player;

			return s_instance;
		}
		
		//----------------------------
		// Constructor
		//----------------------------
		private DialogRestartCheckpointConfirm() : 
			base( TBS.Properties.AllResources.DLG_RESTARTCHECKPOINT, 
				TBS.Properties.AllResources.DLG_CONFIRM, 
				TBS.Properties.AllResources.DLG_CANCEL )
		{
			this.SetBackground( "UI\\dialogue_confirm", 140, 95 );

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

			FontName = "ShowcardGothicUIBigger";
		}

		//-----------------------------------
		// Start
		//-----------------------------------
		public override void Start()
		{
			base.Start();

			if( m_player != null )
			{
				// ControllerIndex is cast straight to the framework's PlayerIndex, so it must fall
				// within that enum's range; with no player bound, PlayerIndex is left as it was.
				PlayerIndex = (Microsoft.Xna.Framework.PlayerIndex)m_player.ControllerIndex;
			}
		}
		
		//----------------------------
		// On Confirm
		//----------------------------
		protected override void OnConfirm()
		{
			if( ScreenPlayLevel.InCampaignMode )
			{
				// Spins on the calling thread, polling every 10 ms, so the load never starts while
				// a save is still being written.
				while( ScreenPlayLevel.IsSaving )
				{
					System.Threading.Thread.Sleep( 10 );
				}

				TBSGameManager gameManager = World.Instance.GameManager as TBSGameManager;
				TBSGameManager.SaveGameData[] data = gameManager.GetSaveGameData( true, TBSGameManager.SiteTypes.LoadGame );

				// Need to make sure there is a save here , for tutorials there may not be
				if( data.Length >= 6 && data[ 5 ].m_bValid )
				{
					// Set before LoadGame runs and, unlike the map-restart flag below, not cleared
					// again in this method.
					ScreenPlayLevel.IsRestartingCheckpoint = true;

					TBSGameManager.LoadGame( data[ 5 ].m_map, false );

					// Fix up the current map
					TBSPlayerList.Instance.EnterLoadGame();

					return;
				}
				else
				{
					// IsRestartingMap is true only while MoveTo runs and is cleared as soon as it
					// returns.
					ScreenPlayLevel.IsRestartingMap = true;

					// Load the new Map
					World.Instance.GameManager.MoveTo( "PlayMap" );

					ScreenPlayLevel.IsRestartingMap = false;
				}
			}
		}
	}
}
