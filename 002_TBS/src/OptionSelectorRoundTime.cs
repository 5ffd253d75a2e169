/*
 * Offers a choice of round time limit: none, or 20, 30, 45, 60, 90 or 120 seconds. When joining a
 * network game, two more options, "any" and "limited", come before the rest. GetTimeLimit maps the
 * selected index back to a ScreenPlayLevel.RoundTime and needs the same joining flag that built
 * the list.
 */
using Microsoft.Xna.Framework.GamerServices;	
using AngelXNA.UI;
using TBS.Properties;

namespace TBS {
	public class OptionSelectorRoundTime : UIOptionSelectorBox {

		public OptionSelectorRoundTime(bool bIsJoiningNetGame) {
			this.FontName = "ShowcardGothicUIBigger";

			SetArrowSprite("UI\\selector_arrow_left", 12);
			this.Text = AllResources.FE_ROUNDTIME;
			this.SoundCue_Select = "2D_MenuHighlight";
			this.ScreenPosition = SettingsListBox.SCREENPOS;

			this.HighlightText_BounceCurveX = TBSGameManager.UITextBounceCurveX;
			this.HighlightText_BounceCurveY = TBSGameManager.UITextBounceCurveY;

			m_bJoinNetGame = bIsJoiningNetGame;
			// These two extra entries take indexes 0 and 1, so each fixed time limit sits two
			// places later when joining than when hosting.
			if (m_bJoinNetGame) {
				AddOptionText(AllResources.FE_ROUNDTIME_ANY);
				AddOptionText(AllResources.FE_ROUNDTIME_LIMITED);
			}
			AddOptionText(AllResources.FE_ROUNDTIME_NONE);
			AddOptionText(AllResources.FE_ROUNDTIME_20);
			AddOptionText(AllResources.FE_ROUNDTIME_30);
			AddOptionText(AllResources.FE_ROUNDTIME_45);
			AddOptionText(AllResources.FE_ROUNDTIME_60);
			AddOptionText(AllResources.FE_ROUNDTIME_90);
			AddOptionText(AllResources.FE_ROUNDTIME_120);

			// The first option is selected from the start: "any" when joining, no limit otherwise.
			this.SelectedOption = 0;
			this.SetArrowSprite("UI\\selector_arrow_left", 15);
		}

		/// <summary>
		/// The two switches follow the two list layouts; e.g. TwentySeconds is index 3 when joining
		/// and index 1 when hosting. Any index not listed falls through to None.
		/// </summary>
		public ScreenPlayLevel.RoundTime GetTimeLimit() {
			if (m_bJoinNetGame) {
				switch (m_selOptIndex) {
					case 0: return ScreenPlayLevel.RoundTime.Any;
					case 1: return ScreenPlayLevel.RoundTime.Limited;
					case 2: return ScreenPlayLevel.RoundTime.None;
					case 3: return ScreenPlayLevel.RoundTime.TwentySeconds;
					case 4: return ScreenPlayLevel.RoundTime.ThirtySeconds;
					case 5: return ScreenPlayLevel.RoundTime.FortyFiveSeconds;
					case 6: return ScreenPlayLevel.RoundTime.SixtySeconds;
					case 7: return ScreenPlayLevel.RoundTime.NinetySeconds;
					case 8: return ScreenPlayLevel.RoundTime.OneTwentySeconds;
				}
			} else {
				switch (m_selOptIndex) {
					case 0: return ScreenPlayLevel.RoundTime.None;
					case 1: return ScreenPlayLevel.RoundTime.TwentySeconds;
					case 2: return ScreenPlayLevel.RoundTime.ThirtySeconds;
					case 3: return ScreenPlayLevel.RoundTime.FortyFiveSeconds;
					case 4: return ScreenPlayLevel.RoundTime.SixtySeconds;
					case 5: return ScreenPlayLevel.RoundTime.NinetySeconds;
					case 6: return ScreenPlayLevel.RoundTime.OneTwentySeconds;
				}
			}
			return ScreenPlayLevel.RoundTime.None;
		}

		private bool m_bJoinNetGame;
	}

}
