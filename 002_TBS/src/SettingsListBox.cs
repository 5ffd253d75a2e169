/*
 * Builds the settings menu as a letterboxed list of option selectors and volume sliders, and keeps
 * them in step with the campaign and device option singletons. The constructor creates each row
 * and wires its change handler, and AddedToWorld then loads the stored settings into the rows and
 * records the starting language choice. Most selector handlers write the new choice back at once,
 * and the volume sliders apply their level to the sound manager as they scroll. RemovedFromWorld
 * commits the language and email choices on exit and saves the user profile when either changed.
 * The option indexes used by the handlers, AddedToWorld and RemovedFromWorld must match the order
 * of the AddOptionText calls.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AngelXNA.Infrastructure;
using AngelXNA.UI;
using System.Globalization;
using skullsoftheshogun.droid;

namespace TBS
{
	public class SettingsListBox : LetterBoxedListBox
	{
		/// <summary>
		/// Volume sliders step in whole units from 0 to this value, and both start at the top of
		/// the range until AddedToWorld loads the stored volumes.
		/// </summary>
		static readonly int MAX_VOL_SLIDER = 10;

		UIOptionSelectorBox m_difficulty;
		UIOptionSelectorBox m_aiSpeed;
		UIOptionSelectorBox m_autoAdvanceText;
		UIOptionSelectorBox m_vibration;
		UIOptionSelectorBox m_language;
		/// <summary>
		/// Language index as loaded in AddedToWorld; IsLanguageChanged compares the current choice
		/// against it, so RemovedFromWorld only touches the language override when the player moved
		/// the selector.
		/// </summary>
		int m_oldLangOption;
		UIOptionSlider m_musicVol;
		UIOptionSlider m_soundFXVol;
		UIOptionSelectorBox m_email;
		UIOptionSelectorBox m_campaignTimer;

		static List<Microsoft.Xna.Framework.Graphics.DisplayMode> s_validDisplayModes;

		public SettingsListBox()
		{
			FontName = "ShowcardGothicTitle";
			SoundCue_Select = "2D_MenuHighlight";

			// calc the screen position
			ScreenPosition = SCREENPOS;

			// Default sizing for larger screens; the PhoneRes branch below swaps in a smaller
			// font, smaller arrows and rows 11 units closer together.
			int arrowSize = 12;
			string fontName = "ShowcardGothicUIBigger";
			ItemScreenOffset = TBSGameManager.FELineSpace;
			if (MainActivity.PhoneRes)
			{
				fontName = "ShowcardGothic";
				arrowSize = 8;
				ItemScreenOffset = TBSGameManager.FELineSpace - 11;
			}

			m_difficulty = new UIOptionSelectorBox();
			m_difficulty.FontName = fontName;
			m_difficulty.SoundCue_Select = "2D_MenuHighlight";
			m_difficulty.ScreenPosition = SCREENPOS;
			m_difficulty.Text = TBS.Properties.AllResources.UI_SETTINGS_DIFFICULTY;
			// Option 0 is easy and option 1 is normal; DifficultySelected and AddedToWorld both
			// rely on this order.
			m_difficulty.AddOptionText(TBS.Properties.AllResources.UI_SETTINGS_DIFFICULTY_EASY);
			m_difficulty.AddOptionText(TBS.Properties.AllResources.UI_SETTINGS_DIFFICULTY_NORMAL);
			m_difficulty.HighlightText_BounceCurveX = TBSGameManager.UITextBounceCurveX;
			m_difficulty.HighlightText_BounceCurveY = TBSGameManager.UITextBounceCurveY;
			m_difficulty.OnSelected += new UICancelEventHandler(DifficultySelected);
			m_difficulty.SetArrowSprite("UI\\selector_arrow_left", arrowSize);

			m_aiSpeed = new UIOptionSelectorBox();
			m_aiSpeed.FontName = fontName;
			m_aiSpeed.SoundCue_Select = "2D_MenuHighlight";
			m_aiSpeed.ScreenPosition = SCREENPOS;
			m_aiSpeed.Text = TBS.Properties.AllResources.UI_SETTINGS_AISPEED;
			m_aiSpeed.AddOptionText(TBS.Properties.AllResources.UI_SETTINGS_AISPEED_REGULAR);
			m_aiSpeed.AddOptionText(TBS.Properties.AllResources.UI_SETTINGS_AISPEED_FAST);
			m_aiSpeed.HighlightText_BounceCurveX = TBSGameManager.UITextBounceCurveX;
			m_aiSpeed.HighlightText_BounceCurveY = TBSGameManager.UITextBounceCurveY;
			m_aiSpeed.OnSelected += new UICancelEventHandler(AISpeedSelected);
			m_aiSpeed.SetArrowSprite("UI\\selector_arrow_left", arrowSize);

			m_autoAdvanceText = new UIOptionSelectorBox();
			m_autoAdvanceText.FontName = fontName;
			m_autoAdvanceText.SoundCue_Select = "2D_MenuHighlight";
			m_autoAdvanceText.ScreenPosition = SCREENPOS;
			m_autoAdvanceText.Text = TBS.Properties.AllResources.UI_SETTINGS_AUTOADVANCE;
			// These four options sit at indexes 0 to 3, and AddedToWorld sets the index by casting
			// AdvanceText to int, so their order must match the enum's numeric values.
			m_autoAdvanceText.AddOptionText(TBS.Properties.AllResources.UI_SETTINGS_AUTOADVANCESPEED_OFF);
			m_autoAdvanceText.AddOptionText(TBS.Properties.AllResources.UI_SETTINGS_AUTOADVANCESPEED_SLOW);
			m_autoAdvanceText.AddOptionText(TBS.Properties.AllResources.UI_SETTINGS_AUTOADVANCESPEED_MED);
			m_autoAdvanceText.AddOptionText(TBS.Properties.AllResources.UI_SETTINGS_AUTOADVANCESPEED_FAST);
			m_autoAdvanceText.HighlightText_BounceCurveX = TBSGameManager.UITextBounceCurveX;
			m_autoAdvanceText.HighlightText_BounceCurveY = TBSGameManager.UITextBounceCurveY;
			m_autoAdvanceText.OnSelected += new UICancelEventHandler(AutoAdvanceSelected);
			m_autoAdvanceText.SetArrowSprite("UI\\selector_arrow_left", arrowSize);

			m_vibration = new UIOptionSelectorBox();
			m_vibration.FontName = fontName;
			m_vibration.SoundCue_Select = "2D_MenuHighlight";
			m_vibration.ScreenPosition = SCREENPOS;
			m_vibration.Text = TBS.Properties.AllResources.UI_SETTINGS_VIBRATION;
			// Off is index 0 and on is index 1, matching the int cast of Vibration in
			// AddedToWorld.
			m_vibration.AddOptionText(TBS.Properties.AllResources.UI_SETTINGS_VIBRATION_OFF);
			m_vibration.AddOptionText(TBS.Properties.AllResources.UI_SETTINGS_VIBRATION_ON);
			m_vibration.HighlightText_BounceCurveX = TBSGameManager.UITextBounceCurveX;
			m_vibration.HighlightText_BounceCurveY = TBSGameManager.UITextBounceCurveY;
			m_vibration.OnSelected += new UICancelEventHandler(VibrationSelected);
			m_vibration.SetArrowSprite("UI\\selector_arrow_left", arrowSize);

			m_language = new UIOptionSelectorBox();
			m_language.FontName = fontName;
			m_language.SoundCue_Select = "2D_MenuHighlight";
			m_language.ScreenPosition = SCREENPOS;
			m_language.Text = TBS.Properties.AllResources.UI_SETTINGS_LANGUAGE;
			// The ten languages must stay in this order, because AddedToWorld and RemovedFromWorld
			// both translate culture codes to and from these indexes: 0 for English through 9 for
			// simplified Chinese.
			m_language.AddOptionText(TBS.Properties.AllResources.UI_SETTINGS_LANGUAGE_ENGLISH);
			m_language.AddOptionText(TBS.Properties.AllResources.UI_SETTINGS_LANGUAGE_FRENCH);
			m_language.AddOptionText(TBS.Properties.AllResources.UI_SETTINGS_LANGUAGE_ITALIAN);
			m_language.AddOptionText(TBS.Properties.AllResources.UI_SETTINGS_LANGUAGE_GERMAN);
			m_language.AddOptionText(TBS.Properties.AllResources.UI_SETTINGS_LANGUAGE_SPANISH);
			m_language.AddOptionText(TBS.Properties.AllResources.UI_SETTINGS_LANGUAGE_JAPANESE);
			m_language.AddOptionText(TBS.Properties.AllResources.UI_SETTINGS_LANGUAGE_KOREAN);
			m_language.AddOptionText(TBS.Properties.AllResources.UI_SETTINGS_LANGUAGE_PTBR);
			m_language.AddOptionText(TBS.Properties.AllResources.UI_SETTINGS_LANGUAGE_RUSSIAN);
			m_language.AddOptionText(TBS.Properties.AllResources.UI_SETTINGS_LANGUAGE_ZHCN);
			m_language.HighlightText_BounceCurveX = TBSGameManager.UITextBounceCurveX;
			m_language.HighlightText_BounceCurveY = TBSGameManager.UITextBounceCurveY;
			
			m_language.SetArrowSprite("UI\\selector_arrow_left", arrowSize);
			
			m_musicVol = new UIOptionSlider();
			m_musicVol.SoundCue_Scroll = "2D_MenuHighlight";
			m_musicVol.Text = TBS.Properties.AllResources.UI_SETTINGS_MUSIC_VOL;
			m_musicVol.FontName = fontName;
			m_musicVol.MinValue = 0;
			m_musicVol.MaxValue = MAX_VOL_SLIDER;
			m_musicVol.Value = MAX_VOL_SLIDER;
			m_musicVol.OnScroll += new UICancelEventHandler(OnMusicVolScroll);

			m_soundFXVol = new UIOptionSlider();
			m_soundFXVol.SoundCue_Scroll = "2D_MenuHighlight";
			m_soundFXVol.Text = TBS.Properties.AllResources.UI_SETTINGS_SOUNDFX_VOL;
			m_soundFXVol.FontName = fontName;
			m_soundFXVol.MinValue = 0;
			m_soundFXVol.MaxValue = MAX_VOL_SLIDER;
			m_soundFXVol.Value = MAX_VOL_SLIDER;
			m_soundFXVol.OnScroll += new UICancelEventHandler(OnSoundFXVolScroll);

			m_email = new UIOptionSelectorBox();
			m_email.FontName = fontName;
			m_email.SoundCue_Select = "2D_MenuHighlight";
			m_email.ScreenPosition = SCREENPOS;
			m_email.Text = TBS.Properties.AllResources.UI_SETTINGS_ASYNCEMAIL;
			// The email row's selected index is stored directly as EmailNotifications, in both
			// AddedToWorld and RemovedFromWorld.
			m_email.AddOptionText(TBS.Properties.AllResources.UI_SETTINGS_VIBRATION_ON);
			m_email.AddOptionText(TBS.Properties.AllResources.UI_SETTINGS_VIBRATION_OFF);
			m_email.HighlightText_BounceCurveX = TBSGameManager.UITextBounceCurveX;
			m_email.HighlightText_BounceCurveY = TBSGameManager.UITextBounceCurveY;
			m_email.SetArrowSprite("UI\\selector_arrow_left", arrowSize);

			m_campaignTimer = new UIOptionSelectorBox();
			m_campaignTimer.FontName = fontName;
			m_campaignTimer.SoundCue_Select = "2D_MenuHighlight";
			m_campaignTimer.ScreenPosition = SCREENPOS;
			m_campaignTimer.Text = TBS.Properties.AllResources.UI_SETTINGS_CAMPAIGNTIMER;
			m_campaignTimer.AddOptionText(TBS.Properties.AllResources.UI_SETTINGS_CAMPAIGNTIMER_OFF);
			m_campaignTimer.AddOptionText(TBS.Properties.AllResources.UI_SETTINGS_CAMPAIGNTIMER_ON);
			m_campaignTimer.HighlightText_BounceCurveX = TBSGameManager.UITextBounceCurveX;
			m_campaignTimer.HighlightText_BounceCurveY = TBSGameManager.UITextBounceCurveY;
			m_campaignTimer.OnSelected += new UICancelEventHandler(CampaignTimerSelected);
			m_campaignTimer.SetArrowSprite("UI\\selector_arrow_left", arrowSize);

			// Rows appear in the order they are added here, which differs from the construction
			// order: the volume sliders come before language.
			AddItem(m_difficulty);
			AddItem(m_aiSpeed);
			AddItem(m_autoAdvanceText);
			AddItem(m_vibration);
			AddItem(m_musicVol);
			AddItem(m_soundFXVol);
			AddItem(m_language);
			AddItem(m_email);
			AddItem(m_campaignTimer);
		}
		public static Vector2 SCREENPOS
		{
			get
			{
				// A fixed (120, 130) at normal resolution, or (120, 200) scaled by ScreenScale at
				// high resolution, so a ScreenScale of 1.5 gives (180, 300).
				if (!MainActivity.HighRes)
				{
					return new Vector2(120, 130); // Pretend we're still at our largest Normal Res size
				}
				else
				{
					return new Vector2(120, 200) * MainActivity.ScreenScale;
				}
			}
			
		}

		public PlayerIndex PlayerIndex { get; set; }

		public bool FadeIn { get; set; }

		/// <summary>
		/// Reports the player index set by whoever opens the menu; until PlayerIndex is assigned,
		/// it returns the enum's default value.
		/// </summary>
		public override PlayerIndex GetPlayerIndex()
		{
			return PlayerIndex;
		}

		/// <summary>
		/// Maps the selector index to a difficulty; any other index leaves the stored difficulty as
		/// it was.
		/// </summary>
		void DifficultySelected(object sender, UICancelEventArgs e)
		{
			if (m_difficulty.SelectedOption == 0)
			{
				TBSOptionsCampaign.Instance.Difficulty = TBSOptionsCampaign.DifficultyType.Casual;
			}
			else if (m_difficulty.SelectedOption == 1)
			{
				TBSOptionsCampaign.Instance.Difficulty = TBSOptionsCampaign.DifficultyType.Normal;
			}
		}

		void AISpeedSelected(object sender, UICancelEventArgs e)
		{
			if (m_aiSpeed.SelectedOption == 0)
			{
				TBSOptionsCampaign.Instance.AISpeed = TBSOptionsCampaign.AISpeedType.Regular;
			}
			else if (m_aiSpeed.SelectedOption == 1)
			{
				TBSOptionsCampaign.Instance.AISpeed = TBSOptionsCampaign.AISpeedType.Fast;
			}
		}

		/// <summary>
		/// Stores the chosen auto-advance speed, then re-selects the list's current row with the
		/// second argument false.
		/// </summary>
		void AutoAdvanceSelected(object sender, UICancelEventArgs e)
		{
			if (m_autoAdvanceText.SelectedOption == 0)
			{
				TBSOptionsCampaign.Instance.AdvanceText = TBSOptionsCampaign.AutoAdvanceText.NoAdvance;
			}
			else if (m_autoAdvanceText.SelectedOption == 1)
			{
				TBSOptionsCampaign.Instance.AdvanceText = TBSOptionsCampaign.AutoAdvanceText.Slow;
			}
			else if (m_autoAdvanceText.SelectedOption == 2)
			{
				TBSOptionsCampaign.Instance.AdvanceText = TBSOptionsCampaign.AutoAdvanceText.Medium;
			}
			else if (m_autoAdvanceText.SelectedOption == 3)
			{
				TBSOptionsCampaign.Instance.AdvanceText = TBSOptionsCampaign.AutoAdvanceText.Fast;
			}

			Select(SelectedIndex, false);
		}

		void VibrationSelected(object sender, UICancelEventArgs e)
		{
			if (m_vibration.SelectedOption == 0)
			{
				TBSOptionsCampaign.Instance.Vibration = TBSOptionsCampaign.VibrationType.Off;
			}
			else if (m_vibration.SelectedOption == 1)
			{
				TBSOptionsCampaign.Instance.Vibration = TBSOptionsCampaign.VibrationType.On;
			}
			
			Select(SelectedIndex, false);
		}

		/// <summary>
		/// Applies the choice both to the running MapPlayTimer, for this session, and to the stored
		/// campaign option, so the two stay in step.
		/// </summary>
		void CampaignTimerSelected(object sender, UICancelEventArgs e)
		{
			if (m_campaignTimer.SelectedOption == 0)
			{
				MapPlayTimer.Instance.UserSettingOn = false; // for this session
				TBSOptionsCampaign.Instance.CampaignTimerEnabled = false;
			}
			else if (m_campaignTimer.SelectedOption == 1)
			{
				MapPlayTimer.Instance.UserSettingOn = true;
				TBSOptionsCampaign.Instance.CampaignTimerEnabled = true;
			}
		}

		public static bool UpdateValidDisplayModes()
		{
			return false;
		}

		/// <summary>
		/// True when the language selector no longer shows the index recorded at the end of
		/// AddedToWorld.
		/// </summary>
		public bool IsLanguageChanged()
		{
			return m_oldLangOption != m_language.SelectedOption;
		}

		public override void AddedToWorld()
		{
			base.AddedToWorld();

			// language
			string languageCode = TBSOptionsLocalDevice.Instance.LanguageCodeOverride;
			if (string.IsNullOrEmpty(languageCode))
				languageCode = CultureInfo.CurrentCulture.Name;
			// Only exact culture names match, so a device culture such as fr-CA has no branch here
			// and lands on English, index 0.
			if (languageCode == "en-US") // english
			{
				m_language.SelectedOption = 0;
			}
			else if (languageCode == "fr-FR") // french
			{
				m_language.SelectedOption = 1;
			}
			else if (languageCode == "it-IT") // italian
			{
				m_language.SelectedOption = 2;
			}
			else if (languageCode == "de-DE") // german
			{
				m_language.SelectedOption = 3;
			}
			else if (languageCode == "es-ES") // spanish
			{
				m_language.SelectedOption = 4;
			}
			else if (languageCode == "ja-JP") // Japanese
			{
				m_language.SelectedOption = 5;
			}
			else if (languageCode == "ko-KR") // Korean
			{
				m_language.SelectedOption = 6;
			}
			else if (languageCode == "pt-BR") // PT-BR
			{
				m_language.SelectedOption = 7;
			}
			else if (languageCode == "ru-RU") // russian
			{
				m_language.SelectedOption = 8;
			}
			else if (languageCode == "zh-CN") // simplified chinese
			{
				m_language.SelectedOption = 9;
			}
			else
			{
				// default to english
				m_language.SelectedOption = 0;
			}
			// The snapshot is taken after the selector is set, so opening and closing the menu
			// without touching the language counts as no change.
			m_oldLangOption = m_language.SelectedOption;

			// Chosen from GetRealAISpeed rather than the AISpeed property; if it returns neither
			// value, the selector keeps its current index.
			if (TBSOptionsCampaign.Instance.GetRealAISpeed() == TBSOptionsCampaign.AISpeedType.Regular)
			{
				m_aiSpeed.SelectedOption = 0;
			}
			else if (TBSOptionsCampaign.Instance.GetRealAISpeed() == TBSOptionsCampaign.AISpeedType.Fast)
			{
				m_aiSpeed.SelectedOption = 1;
			}

			// advance text
			m_autoAdvanceText.SelectedOption = (int)TBSOptionsCampaign.Instance.AdvanceText;

			// vibration
			m_vibration.SelectedOption = (int)TBSOptionsCampaign.Instance.Vibration;

			// Any difficulty other than casual or normal leaves the selector where it was.
			if (TBSOptionsCampaign.Instance.Difficulty == TBSOptionsCampaign.DifficultyType.Casual)
			{
				m_difficulty.SelectedOption = 0;
			}
			else if (TBSOptionsCampaign.Instance.Difficulty == TBSOptionsCampaign.DifficultyType.Normal)
			{
				m_difficulty.SelectedOption = 1;
			}

			
			if (TBSOptionsCampaign.Instance.CampaignTimerEnabled)
			{
				m_campaignTimer.SelectedOption = 1;
			}
			else
			{
				m_campaignTimer.SelectedOption = 0;
			}
				
			// Stored volumes go in through NormalizedValue, the same property the scroll handlers
			// read back when saving.
			m_musicVol.NormalizedValue = TBSOptionsLocalDevice.Instance.MusicVolume;
			m_soundFXVol.NormalizedValue = TBSOptionsLocalDevice.Instance.SFXVolume;
			m_email.SelectedOption = TBSOptionsCampaign.Instance.EmailNotifications;

			// Colours each row: disabled rows get Color_Disabled, the row at m_selIndex gets
			// Color_Selected, and the rest get Color_Unselected. With FadeIn set, each row starts
			// as fully transparent black and changes to its colour over a duration of .3.
			for (int idx = 0; idx < Items.Count; ++idx)
			{
				Color c = Color_Unselected;
				if (!Items[idx].Enabled)
					c = Color_Disabled;
				else if (idx == m_selIndex)
					c = Color_Selected;

				// FadeIn is not cleared here, so every later AddedToWorld fades again for as long
				// as it stays set.
				if (FadeIn)
				{
					Items[idx].Color = new Color(0, 0, 0, 0);
					Items[idx].ChangeColorTo(c, .3f, true);
				}
				else
					Items[idx].Color = c;
			}
		}

		public override void RemovedFromWorld()
		{
			base.RemovedFromWorld();

			// Set only when the language override is actually altered; it forces the profile save
			// below even if the email choice is unchanged.
			bool bChanged = false;

			// language
			string newLanguage = null;
			// Reverses the table in AddedToWorld; an index outside 0 to 9 leaves newLanguage null
			// and skips the language update.
			if (m_language.SelectedOption == 0) // english
				newLanguage = "en-US";
			else if (m_language.SelectedOption == 1) // french
				newLanguage = "fr-FR";
			else if (m_language.SelectedOption == 2) // italian
				newLanguage = "it-IT";
			else if (m_language.SelectedOption == 3) // german
				newLanguage = "de-DE";
			else if (m_language.SelectedOption == 4) //spanish
				newLanguage = "es-ES";
			else if (m_language.SelectedOption == 5) //Japanese
				newLanguage = "ja-JP";
			else if (m_language.SelectedOption == 6) //Korean
				newLanguage = "ko-KR";
			else if (m_language.SelectedOption == 7) //PT-BR
				newLanguage = "pt-BR";
			else if (m_language.SelectedOption == 8) //Russian
				newLanguage = "ru-RU";
			else if(m_language.SelectedOption == 9) // simplified chinese
				newLanguage = "zh-CN";

			if (newLanguage != null && IsLanguageChanged())
			{
				// Choosing the device's own culture clears the override so the device culture
				// applies again, and bChanged is true only if an override was set. Example: with
				// device en-US and override fr-FR, picking English gives newLanguage en-US, so
				// bChanged becomes true and the override becomes null.
				if (newLanguage == CultureInfo.CurrentCulture.Name)
				{
					bChanged = TBSOptionsLocalDevice.Instance.LanguageCodeOverride != null;
					TBSOptionsLocalDevice.Instance.LanguageCodeOverride = null;
				}
				else
				{
					// Otherwise the choice is stored as the override, and it counts as a change
					// only when it differs from the one already saved.
					bChanged = TBSOptionsLocalDevice.Instance.LanguageCodeOverride != newLanguage;
					TBSOptionsLocalDevice.Instance.LanguageCodeOverride = newLanguage;
				}
			}
			// async email settings
			if (m_email.SelectedOption != TBSOptionsCampaign.Instance.EmailNotifications || bChanged)
			{
				TBSOptionsCampaign.Instance.EmailNotifications = m_email.SelectedOption;
				TBSPlayer player = TBSPlayerList.Instance.GetFirstLocalPlayer();
				if (player != null)
					player.FillProfileDataFromLocal();
				TBSOptionsCampaign.Instance.SaveUserProfileToParse();
			}
		}

		/// <summary>
		/// Reads the slider's normalized level and applies it to the Music and Ambient categories,
		/// through SetVolumeMuted while a level is being played and SetVolume otherwise, then
		/// stores it as the device's music volume.
		/// </summary>
		void OnMusicVolScroll(object sender, UICancelEventArgs e)
		{
			// update slider
			float fVal = m_musicVol.NormalizedValue;

			if (IsInGame())
			{
				World.Instance.SoundManager.SetVolumeMuted("Music", fVal);
				World.Instance.SoundManager.SetVolumeMuted("Ambient", fVal);
			}
			else
			{
				World.Instance.SoundManager.SetVolume("Music", fVal);
				World.Instance.SoundManager.SetVolume("Ambient", fVal);
			}

			// last selected
			TBSOptionsLocalDevice.Instance.MusicVolume = fVal;
		}

		/// <summary>
		/// Same pattern for the Default and Dialogue categories; the Menu category is set with
		/// SetVolume in every case, after the level is stored.
		/// </summary>
		void OnSoundFXVolScroll(object sender, UICancelEventArgs e)
		{
			// update slider
			float fVal = m_soundFXVol.NormalizedValue;

			if (IsInGame())
			{
				World.Instance.SoundManager.SetVolumeMuted("Default", fVal);
				World.Instance.SoundManager.SetVolumeMuted("Dialogue", fVal);
			}
			else
			{
				World.Instance.SoundManager.SetVolume("Default", fVal);
				World.Instance.SoundManager.SetVolume("Dialogue", fVal);
			}

			// last selected
			TBSOptionsLocalDevice.Instance.SFXVolume = fVal;
			World.Instance.SoundManager.SetVolume("Menu", fVal);
		}

		bool IsInGame()
		{
			return World.Instance.GameManager.GetCurrentScreen() is ScreenPlayLevel;
		}
	}
}
