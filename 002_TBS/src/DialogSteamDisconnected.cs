/*
 * Defines one shared message dialog that shows the connection-failure text with a single OK
 * choice. It uses the game's dialog background, text colours, drop shadows, highlight bounce
 * curves, menu sounds and title font.
 */
using AngelXNA;
using AngelXNA.Infrastructure;
using AngelXNA.UI;
using AngelXNA.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TBS
{
	public class DialogSteamDisconnected : DialogMessage
	{
		protected DialogSteamDisconnected()
			: base( Properties.AllResources.DLG_XBL_CONNECTFAIL, Properties.AllResources.DLG_OK )
		{
			UseAnyController = true;
			
			SetBackground( "UI\\dialogue_confirm", 80, 75 );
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

		/// <summary>
		/// The one dialog handed out by Create. It is built on the first call and returned on every
		/// later call, so all callers share one object and its state.
		/// </summary>
		static DialogSteamDisconnected s_instance;
		public static DialogSteamDisconnected Create()
		{
			// Because the constructor is protected, Create is the only way to get this dialog from
			// code outside the class and its subclasses.
			if ( s_instance == null )
			{
				s_instance = new DialogSteamDisconnected();
			}
			return s_instance;
		}

	}
}
