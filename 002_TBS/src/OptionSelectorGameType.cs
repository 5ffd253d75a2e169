/*
 * Offers a choice of match type: deathmatch or team deathmatch, with an extra leading "any" option
 * when joining a network game. GetGameType turns the selected index back into a
 * ScreenPlayLevel.GameType.
 */
using Microsoft.Xna.Framework.GamerServices;	
using AngelXNA.UI;
using TBS.Properties;

namespace TBS {
	public class OptionSelectorGameType : UIOptionSelectorBox {

		public OptionSelectorGameType(bool bIsJoiningNetGame) {
			this.FontName = "ShowcardGothicUIBigger";

			SetArrowSprite("UI\\selector_arrow_left", 12);
			this.Text = AllResources.FE_NET_MATCH_TYPE;
			this.SoundCue_Select = "2D_MenuHighlight";
			this.ScreenPosition = SettingsListBox.SCREENPOS;

			this.HighlightText_BounceCurveX = TBSGameManager.UITextBounceCurveX;
			this.HighlightText_BounceCurveY = TBSGameManager.UITextBounceCurveY;

			m_bJoinNetGame = bIsJoiningNetGame;
			// The "any" entry takes index 0 when joining, which moves every other option up by
			// one.
			if (m_bJoinNetGame) AddOptionText(AllResources.FE_GAMETYPE_ANY);
			AddOptionText(AllResources.FE_GAMETYPE_DEATHMATCH);
			AddOptionText(AllResources.FE_GAMETYPE_TEAMDEATHMATCH);			
		}

		/// <summary>
		/// Joining and hosting lists are read with different offsets; e.g. index 1 is DeathMatch
		/// when joining but TeamDeathMatch when hosting. An index outside either list, such as -1,
		/// falls through to DeathMatch.
		/// </summary>
		public ScreenPlayLevel.GameType GetGameType() {
			if (m_bJoinNetGame) {
				switch (m_selOptIndex) {
					case 0: return ScreenPlayLevel.GameType.Any;
					case 1: return ScreenPlayLevel.GameType.DeathMatch;
					case 2: return ScreenPlayLevel.GameType.TeamDeathMatch;
				}
			} else {
				switch (m_selOptIndex) {
					case 0: return ScreenPlayLevel.GameType.DeathMatch;
					case 1: return ScreenPlayLevel.GameType.TeamDeathMatch;
				}
			}			
			return ScreenPlayLevel.GameType.DeathMatch;		// default
		}

		private bool m_bJoinNetGame;
	}
}
