/*
 * Shows a confirm/cancel dialog for restarting the current map, and on confirm reloads the PlayMap
 * screen in campaign or async games. As with the checkpoint dialog, Create lazily builds one
 * shared instance and rebinds the player on each call. Start then hands the dialog's input to that
 * player's controller. OnConfirm waits for any running save and raises IsRestartingMap around the
 * screen change. Before the change it either rewinds the async turn log or points the campaign at
 * the current territory map's script.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AngelXNA.Infrastructure;
using AngelXNA.Level;
using AngelXNA.UI;

namespace TBS
{
	//-----------------------------------------
	// Restart Map Confirmation Dialog
	//-----------------------------------------
	public class DialogRestartMapConfirm : DialogConfirm
	{
		//----------------------------
		// Private Data Members
		//----------------------------
		private static DialogRestartMapConfirm s_instance = null;
		/// <summary>
		/// Player whose controller drives the dialog; replaced on every Create call, since the
		/// instance is shared.
		/// </summary>
		private TBSPlayer m_player = null;
		
		//----------------------------
		// public Factory Method
		//----------------------------
		public static DialogRestartMapConfirm Create( TBSPlayer player )
		{
			if( s_instance == null )
			{
				s_instance = new DialogRestartMapConfirm();
			}

			s_instance.m_player = player;

			return s_instance;
		}
		
		//----------------------------
		// Constructor
		//----------------------------
		private DialogRestartMapConfirm() : 
			base( TBS.Properties.AllResources.DLG_RESTARTMAP, 
				TBS.Properties.AllResources.DLG_CONFIRM, 
				TBS.Properties.AllResources.DLG_CANCEL )
		{
			this.SetBackground( "UI\\dialogue_confirm", 140, 100 );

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

		//-----------------------------------
		// Start
		//-----------------------------------
		public override void Start()
		{
			base.Start();

			if( m_player != null )
			{
				// The controller index is cast directly to PlayerIndex, so it must be within that
				// enum's range; without a player, the existing PlayerIndex stays.
				PlayerIndex = (Microsoft.Xna.Framework.PlayerIndex)m_player.ControllerIndex;
			}
		}
		
		//----------------------------
		// On Confirm
		//----------------------------
		protected override void OnConfirm()
		{
			// Outside both campaign and async games, confirming has no effect in this method.
			if( ScreenPlayLevel.InCampaignMode == false
				&& ScreenPlayLevel.IsAsyncGame == false )
			{
				return;
			}

			// Blocks the calling thread in 10 ms steps until IsSaving clears, so the restart never
			// overlaps a save in progress.
			while( ScreenPlayLevel.IsSaving )
			{
				System.Threading.Thread.Sleep( 10 );
			}

			// Always set just in case
			ScreenPlayLevel.IsRestartingMap = true;

			// Null when the current page is not a TerritoryMap; only the campaign branch reads it,
			// and it checks for null.
			TerritoryMap territoryMap = Map.Instance.CurrentPage as TerritoryMap;

			//--------------------------------
			// Async Game Special Handling 
			//--------------------------------
			if( ScreenPlayLevel.IsAsyncGame )
			{
				AsyncTurnLog.Instance.RestartMap();

				//--------------------------------
				// Just in case, if they are in a command point we want to make sure that we save
				// the game on a switch back or a restart of the session
				//--------------------------------
				if( ScreenPlayLevel.IsSaveGame )
				{
					// Requests a cloud save only when IsSaveGame is set; otherwise TryCloudSave
					// keeps whatever value it already had.
					ScreenPlayLevel.TryCloudSave = true;
				}
			}
			//----------------------------
			// Campaign Game Special Handling
			//----------------------------
			else if( territoryMap != null && string.IsNullOrEmpty( territoryMap.ScriptFileName ) == false )
			{
				// A missing or empty script name skips this, leaving the previously set
				// MapFileName in place for PlayMap.
				ScreenPlayLevel.MapFileName = territoryMap.ScriptFileName;
			}

			// Load the new Map
			World.Instance.GameManager.MoveTo( "PlayMap" );

			// Cleared once MoveTo returns, so the flag is true only while the screen change runs.
			ScreenPlayLevel.IsRestartingMap = false;
		}
	}
}
