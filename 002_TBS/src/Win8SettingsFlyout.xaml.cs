/*
 * Shows a settings flyout that links the campaign options singleton to combo boxes, toggles and
 * sliders. The constructor fills labels and combo items from resources. ReadOptions then copies
 * stored options into the controls by item index, and WriteOptions maps them back, saves, and
 * applies the volumes to the sound manager. The slider handlers apply volume as the user drags.
 * The order of items added in the constructor must match the indices that ReadOptions and
 * WriteOptions use.
 */
using AngelXNA;
using AngelXNA.Util;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.UI.ApplicationSettings;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Data;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Media.Animation;
using Windows.UI.Xaml.Navigation;

namespace TBS
{
    public sealed partial class Win8SettingsFlyout : LayoutAwarePage
    {
        /// <summary>
        /// Horizontal distance the content slides in from. Its sign is chosen in the constructor so
        /// the entrance starts on the same side as the settings pane.
        /// </summary>
        private const int ContentAnimationOffset = 100;

        public Win8SettingsFlyout()
        {
            this.InitializeComponent();

            // Any exception ends setup at that point without notice, so later labels and combo
            // items stay unset.
            try
            {
                // Enter the content with an animation
                this.FlyoutContent.Transitions = new TransitionCollection();
                // When the pane is on the right edge the offset is +100, so content slides in from
                // the right. On any other edge it is -100.
                this.FlyoutContent.Transitions.Add(new EntranceThemeTransition { FromHorizontalOffset = (SettingsPane.Edge == SettingsEdgeLocation.Right) ? ContentAnimationOffset : -ContentAnimationOffset });

                // Set text
                TitleLabel.Text = TBS.Properties.AllResources.UI_HELP_SETTINGS;
                // Difficulty
                DifficultyLabel.Text = TBS.Properties.AllResources.UI_SETTINGS_DIFFICULTY;
                // Index 0 maps to Casual and index 1 to Normal in ReadOptions and WriteOptions, so
                // these two lines must stay in this order.
                DifficultyComboBox.Items.Add(TBS.Properties.AllResources.UI_SETTINGS_DIFFICULTY_EASY);
                DifficultyComboBox.Items.Add(TBS.Properties.AllResources.UI_SETTINGS_DIFFICULTY_NORMAL);
                // AI speed
                AISpeedLabel.Text = TBS.Properties.AllResources.UI_SETTINGS_AISPEED;
                // Index 0 is Regular and index 1 is Fast, matching the checks in ReadOptions and
                // WriteOptions.
                AISpeedComboBox.Items.Add(TBS.Properties.AllResources.UI_SETTINGS_AISPEED_REGULAR);
                AISpeedComboBox.Items.Add(TBS.Properties.AllResources.UI_SETTINGS_AISPEED_FAST);
                // Auto advance text speed
                TextSpeedLabel.Text = TBS.Properties.AllResources.UI_SETTINGS_AUTOADVANCE_SPEED;
                // Indices 0 to 3 map to NoAdvance, Slow, Medium and Fast. Reordering or inserting
                // items shifts that mapping.
                TextSpeedComboBox.Items.Add(TBS.Properties.AllResources.UI_SETTINGS_AUTOADVANCESPEED_OFF);
                TextSpeedComboBox.Items.Add(TBS.Properties.AllResources.UI_SETTINGS_AUTOADVANCESPEED_SLOW);
                TextSpeedComboBox.Items.Add(TBS.Properties.AllResources.UI_SETTINGS_AUTOADVANCESPEED_MED);
                TextSpeedComboBox.Items.Add(TBS.Properties.AllResources.UI_SETTINGS_AUTOADVANCESPEED_FAST);
                // Vibration
                VibrateLabel.Text = TBS.Properties.AllResources.UI_SETTINGS_VIBRATION;
                // Music volume
                MusicVolLabel.Text = TBS.Properties.AllResources.UI_SETTINGS_MUSIC_VOL;
                // Sliders work in percent, 0 to 100, while the options store a 0 to 1 fraction.
                // Values are scaled by 100 when read and by 0.01 when written.
                MusicVolSlider.Minimum = 0;
                MusicVolSlider.Maximum = 100;
                // Sound effect volume
                SFXVolLabel.Text = TBS.Properties.AllResources.UI_SETTINGS_SOUNDFX_VOL;
                SFXVolSlider.Minimum = 0;
                SFXVolSlider.Maximum = 100;
                // Campaign timer
                ShowTimerLabel.Text = TBS.Properties.AllResources.UI_SETTINGS_CAMPAIGNTIMER;
                // OK button
                OkButton.Content = Properties.AllResources.DLG_OK;
            }
            catch { }
        }

        /// <summary>
        /// Copies the stored options into the controls, so the constructor must already have added
        /// the combo items. Any difficulty other than Casual selects index 1, and any text speed
        /// other than the three named ones selects index 3.
        /// </summary>
        public void ReadOptions()
        {
            try
            {
                // Difficulty
                if (TBSOptionsCampaign.Instance.Difficulty == TBSOptionsCampaign.DifficultyType.Casual)
                    DifficultyComboBox.SelectedIndex = 0;
                else
                    DifficultyComboBox.SelectedIndex = 1;

                // AI Speed
                if (TBSOptionsCampaign.Instance.AISpeed == TBSOptionsCampaign.AISpeedType.Regular)
                    AISpeedComboBox.SelectedIndex = 0;
                else
                    AISpeedComboBox.SelectedIndex = 1;

                // Advance Text
                if (TBSOptionsCampaign.Instance.AdvanceText == TBSOptionsCampaign.AutoAdvanceText.NoAdvance)
                    TextSpeedComboBox.SelectedIndex = 0;
                else if (TBSOptionsCampaign.Instance.AdvanceText == TBSOptionsCampaign.AutoAdvanceText.Slow)
                    TextSpeedComboBox.SelectedIndex = 1;
                else if (TBSOptionsCampaign.Instance.AdvanceText == TBSOptionsCampaign.AutoAdvanceText.Medium)
                    TextSpeedComboBox.SelectedIndex = 2;
                else
                    TextSpeedComboBox.SelectedIndex = 3;

                // Vibration
                VibrateToggle.IsOn = TBSOptionsCampaign.Instance.Vibration == TBSOptionsCampaign.VibrationType.On;

                // Sound volume values
                MusicVolSlider.Value = TBSOptionsCampaign.Instance.MusicVolume * 100;
                // When a slider's value changes, its ValueChanged handler runs, stores the same
                // volume again and applies it to the sound manager. For example, 0.5 becomes 50
                // and is stored back as 0.5.
                SFXVolSlider.Value = TBSOptionsCampaign.Instance.SFXVolume * 100;

                // Campaign timer
                ShowTimerToggle.IsOn = TBSOptionsCampaign.Instance.CampaignTimerEnabled;
            }
            catch { }
        }

        /// <summary>
        /// Maps controls back into the options, then saves and applies volume. Every non-zero
        /// SelectedIndex falls to the last branch, including -1 when nothing is selected, so
        /// difficulty then becomes Normal and text speed Fast.
        /// </summary>
        public void WriteOptions()
        {
            try
            {
                // Difficulty
                if (DifficultyComboBox.SelectedIndex == 0)
                    TBSOptionsCampaign.Instance.Difficulty = TBSOptionsCampaign.DifficultyType.Casual;
                else
                    TBSOptionsCampaign.Instance.Difficulty = TBSOptionsCampaign.DifficultyType.Normal;

                // Ai Speed
                if (AISpeedComboBox.SelectedIndex == 0)
                    TBSOptionsCampaign.Instance.AISpeed = TBSOptionsCampaign.AISpeedType.Regular;
                else
                    TBSOptionsCampaign.Instance.AISpeed = TBSOptionsCampaign.AISpeedType.Fast;

                // Text speed
                if (TextSpeedComboBox.SelectedIndex == 0)
                    TBSOptionsCampaign.Instance.AdvanceText = TBSOptionsCampaign.AutoAdvanceText.NoAdvance;
                else if (TextSpeedComboBox.SelectedIndex == 1)
                    TBSOptionsCampaign.Instance.AdvanceText = TBSOptionsCampaign.AutoAdvanceText.Slow;
                else if (TextSpeedComboBox.SelectedIndex == 2)
                    TBSOptionsCampaign.Instance.AdvanceText = TBSOptionsCampaign.AutoAdvanceText.Medium;
                else
                    TBSOptionsCampaign.Instance.AdvanceText = TBSOptionsCampaign.AutoAdvanceText.Fast;

                // Vibration
                if (VibrateToggle.IsOn)
                    TBSOptionsCampaign.Instance.Vibration = TBSOptionsCampaign.VibrationType.On;
                else
                    TBSOptionsCampaign.Instance.Vibration = TBSOptionsCampaign.VibrationType.Off;

                // Sound volume values
                TBSOptionsCampaign.Instance.MusicVolume = MathUtil.Clamp((float)MusicVolSlider.Value * 0.01f, 0, 1);
                // A slider value of 75 becomes 0.75. The clamp keeps the stored value within 0 to
                // 1 even if the slider range were widened.
                TBSOptionsCampaign.Instance.SFXVolume = MathUtil.Clamp((float)SFXVolSlider.Value * 0.01f, 0, 1);

                // Campaign timer
                TBSOptionsCampaign.Instance.CampaignTimerEnabled = ShowTimerToggle.IsOn;

                // Save options
                TBSOptionsCampaign.Save();

                // If still in a gameplay screen then update music and SFX volume right away to make it obvious to user that changing it worked
                if (IsInGame())
                {
                    // During gameplay the volumes go through SetVolumeMuted, and elsewhere through
                    // SetVolume. Music and Ambient take the music volume, while Default and
                    // Dialogue take the effects volume.
                    AngelXNA.Infrastructure.World.Instance.SoundManager.SetVolumeMuted("Music",
                        TBSOptionsCampaign.Instance.MusicVolume);
                    AngelXNA.Infrastructure.World.Instance.SoundManager.SetVolumeMuted("Ambient",
                        TBSOptionsCampaign.Instance.MusicVolume);
                    AngelXNA.Infrastructure.World.Instance.SoundManager.SetVolumeMuted("Default",
                        TBSOptionsCampaign.Instance.SFXVolume);
                    AngelXNA.Infrastructure.World.Instance.SoundManager.SetVolumeMuted("Dialogue",
                        TBSOptionsCampaign.Instance.SFXVolume);
                }
                else
                {
                    AngelXNA.Infrastructure.World.Instance.SoundManager.SetVolume("Music",
                        TBSOptionsCampaign.Instance.MusicVolume);
                    AngelXNA.Infrastructure.World.Instance.SoundManager.SetVolume("Ambient",
                        TBSOptionsCampaign.Instance.MusicVolume);
                    AngelXNA.Infrastructure.World.Instance.SoundManager.SetVolume("Default",
                        TBSOptionsCampaign.Instance.SFXVolume);
                    AngelXNA.Infrastructure.World.Instance.SoundManager.SetVolume("Dialogue",
                        TBSOptionsCampaign.Instance.SFXVolume);
                }
                // The Menu channel always takes the effects volume through SetVolume, in both
                // branches.
                AngelXNA.Infrastructure.World.Instance.SoundManager.SetVolume("Menu", TBSOptionsCampaign.Instance.SFXVolume);

            } catch {}
        }

        /// <summary>
        /// Back button handler. It saves the options, closes the hosting popup and reopens the
        /// system settings pane. The cast requires this page to be the direct child of a Popup.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            // Save options before going to back settings menu
            WriteOptions();

            // Close this menu and go to back settings menu
            ((Popup)this.Parent).IsOpen = false;
            SettingsPane.Show();
        }

        /// <summary>
        /// Saves the options and closes the popup without reopening the settings pane.
        /// </summary>
        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // Save options before closing
            WriteOptions();

            // Close this menu
            ((Popup)this.Parent).IsOpen = false;
        }

        /// <summary>
        /// True only when a game manager exists and its current screen is a ScreenPlayLevel. The
        /// null check short-circuits, so GetCurrentScreen is never called on a missing manager.
        /// </summary>
        private bool IsInGame()
        {
            return AngelXNA.Infrastructure.World.Instance.GameManager != null &&
                AngelXNA.Infrastructure.World.Instance.GameManager.GetCurrentScreen() is ScreenPlayLevel;
        }

        /// <summary>
        /// Applies music volume live while the slider moves. It only updates the in-memory options;
        /// nothing is saved until WriteOptions runs.
        /// </summary>
        private void MusicVolSlider_ValueChanged(object sender, RangeBaseValueChangedEventArgs e)
        {
            TBSOptionsCampaign.Instance.MusicVolume = MathUtil.Clamp((float)MusicVolSlider.Value * 0.01f, 0, 1f);
            // Uses the same in-game choice between SetVolumeMuted and SetVolume as WriteOptions,
            // so dragging and confirming give the same result.
            if (IsInGame())
            {
                AngelXNA.Infrastructure.World.Instance.SoundManager.SetVolumeMuted("Music", TBSOptionsCampaign.Instance.MusicVolume);
                AngelXNA.Infrastructure.World.Instance.SoundManager.SetVolumeMuted("Ambient", TBSOptionsCampaign.Instance.MusicVolume);
            }
            else
            {
                AngelXNA.Infrastructure.World.Instance.SoundManager.SetVolume("Music", TBSOptionsCampaign.Instance.MusicVolume);
                AngelXNA.Infrastructure.World.Instance.SoundManager.SetVolume("Ambient", TBSOptionsCampaign.Instance.MusicVolume);
            }
        }

        /// <summary>
        /// Applies effects volume live, like the music handler, and also sets the Menu channel so
        /// interface sounds follow at once.
        /// </summary>
        private void SFXVolSlider_ValueChanged(object sender, RangeBaseValueChangedEventArgs e)
        {
            // Same percent-to-fraction conversion as WriteOptions. For example, a slider at 30
            // stores 0.3.
            TBSOptionsCampaign.Instance.SFXVolume = MathUtil.Clamp((float)SFXVolSlider.Value * 0.01f, 0, 1f);
            if (IsInGame())
            {
                AngelXNA.Infrastructure.World.Instance.SoundManager.SetVolumeMuted("Default", TBSOptionsCampaign.Instance.SFXVolume);
                AngelXNA.Infrastructure.World.Instance.SoundManager.SetVolumeMuted("Dialogue", TBSOptionsCampaign.Instance.SFXVolume);
            }
            else
            {
                AngelXNA.Infrastructure.World.Instance.SoundManager.SetVolume("Default", TBSOptionsCampaign.Instance.SFXVolume);
                AngelXNA.Infrastructure.World.Instance.SoundManager.SetVolume("Dialogue", TBSOptionsCampaign.Instance.SFXVolume);
            }
            // Unlike Default and Dialogue, Menu is set with SetVolume whether or not a level is
            // playing.
            AngelXNA.Infrastructure.World.Instance.SoundManager.SetVolume("Menu", TBSOptionsCampaign.Instance.SFXVolume);
        }
    }
}
