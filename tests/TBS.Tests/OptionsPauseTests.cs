using System;
using System.IO;
using System.Linq;
using System.Reflection;
using AngelXNA.Infrastructure;
using AngelXNA.Input;
using AngelXNA.UI;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Xunit;

namespace TBS.Tests
{
    /// <summary>
    /// Help and options, the settings, the pause menu and the exit confirm, driven through the keys
    /// and calls the player's input makes.
    /// </summary>
    [Collection("World")]
    public class OptionsPauseTests
    {
        private static readonly MethodInfo s_update = typeof(Game).GetMethod("Update", BindingFlags.Instance | BindingFlags.NonPublic);
        private static readonly MethodInfo s_draw = typeof(Game).GetMethod("Draw", BindingFlags.Instance | BindingFlags.NonPublic);
        private static TimeSpan s_total;

        /// <summary>
        /// One frame of the game's own update and draw, a thirtieth of a second long.
        /// </summary>
        private static void Frames(ClientGame game, int count)
        {
            for (int i = 0; i < count; ++i)
            {
                TimeSpan dt = TimeSpan.FromSeconds(1.0 / 30.0);
                s_total += dt;
                GameTime t = new GameTime(s_total, dt);
                s_update.Invoke(game, new object[] { t });
                s_draw.Invoke(game, new object[] { t });
            }
        }

        /// <summary>
        /// One press as the devices would give it: down on one input update, up on the next.
        /// </summary>
        private static void Press(ClientGame game, KeyboardState keys, GamePadState pad)
        {
            GameTime t = new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(1.0 / 60.0));
            InputManager.Instance.Update(t, keys, new MouseState(), new GamePadState[] { pad, GamePadState.Default, GamePadState.Default, GamePadState.Default }, new TouchCollection());
            InputManager.Instance.Update(t, new KeyboardState(), new MouseState(), new GamePadState[4], new TouchCollection());
            Frames(game, 2);
        }

        private static void Key(ClientGame game, Keys key)
        {
            Press(game, new KeyboardState(key), GamePadState.Default);
        }

        private static bool WaitFor(ClientGame game, Func<bool> done, int maxFrames)
        {
            for (int i = 0; i < maxFrames && !done(); ++i)
                Frames(game, 1);
            return done();
        }

        private static T Current<T>() where T : class
        {
            return World.Instance.GameManager.GetCurrentScreen() as T;
        }

        private static object Field(object o, string name)
        {
            for (Type t = o.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (f != null)
                    return f.GetValue(o);
            }
            throw new MissingFieldException(o.GetType().Name, name);
        }

        /// <summary>
        /// Moves a dialog's highlight to an item, as up and down do, then selects it with Enter.
        /// </summary>
        private static void Choose(ClientGame game, Dialog dialog, int index)
        {
            typeof(DialogMenuList).GetMethod("Highlight", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(dialog, new object[] { index, false });
            Key(game, Keys.Enter);
        }

        /// <summary>
        /// Help and options, then Settings, once its opening transition has finished.
        /// </summary>
        private static ScreenSettings OpenSettings(ClientGame game)
        {
            World.Instance.GameManager.MoveTo("HelpAndOptions");
            Frames(game, 30);
            Current<ScreenHelpAndOptions>().OnSelect(2);
            ScreenSettings settings = Current<ScreenSettings>();
            Assert.NotNull(settings);
            Assert.True(WaitFor(game, () => (bool)Field(settings, "m_bTransitionFinished"), 300));
            return settings;
        }

        private static ClientGame StartGame()
        {
            World.Finalize();
            // Render states the sprites share stay bound to the graphics device of the game made
            // before; a new game makes its own.
            AngelXNA.Actors.SpriteAnim.s_mipFilterSamplerState = null;
            AngelXNA.Actors.SpriteAnim.s_noColorBlendState = null;
            AngelXNA.Actors.SpriteAnim.s_customDepthStencilState = null;
            skullsoftheshogun.droid.MainActivity.SetScreenSize(1280, 720);
            ClientGame game = new ClientGame(new string[0]);
            for (int i = 0; i < 5 && !(World.Instance.GameManager is TBSGameManager); ++i)
                game.RunOneFrame();
            Assert.NotNull(World.Instance.GameManager as TBSGameManager);
            return game;
        }

        [Fact]
        public void SettingsChangedOnTheSettingsScreenAreSavedAndComeBackAppliedAtTheNextStart()
        {
            string oldRoot = Microsoft.Xna.Framework.Storage.StorageDevice.RootDirectory;
            string root = Path.Combine(Path.GetTempPath(), "tbs-options-" + Guid.NewGuid().ToString("N"));
            Microsoft.Xna.Framework.Storage.StorageDevice.RootDirectory = root;
            TBSOptionsCampaign.Instance = null;
            TBSOptionsLocalDevice.Instance = null;
            try
            {
                using (ClientGame game = StartGame())
                {
                    Assert.True(WaitFor(game, () => Current<ScreenStart>() != null, 1200));
                    ScreenSettings settings = OpenSettings(game);

                    // The player picks casual and fast AI and turns the effects down to 4 of 10.
                    SettingsListBox list = (SettingsListBox)Field(settings, "m_options");
                    ((UIOptionSelectorBox)Field(list, "m_difficulty")).SelectedOption = 0;
                    ((UIOptionSelectorBox)Field(list, "m_aiSpeed")).SelectedOption = 1;
                    UIOptionSlider sfx = (UIOptionSlider)Field(list, "m_soundFXVol");
                    // Six taps of Left, each held five frames (a sixth of a second) and let go for five.
                    sfx.HasFocus = true;
                    for (int frame = 0; frame < 60; ++frame)
                    {
                        GameTime t = new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(1.0 / 30.0));
                        InputManager.Instance.Update(t, frame % 10 < 5 ? new KeyboardState(Keys.Left) : new KeyboardState(), new MouseState(), new GamePadState[4], new TouchCollection());
                        sfx.Update(t);
                    }
                    Assert.Equal(0.4f, World.Instance.SoundManager.GetVolume("Default"), 3);

                    // Leaving the screen saves the options.
                    Key(game, Keys.Escape);
                    Assert.NotNull(Current<ScreenHelpAndOptions>());
                }

                // The next start reads them back and gives the sound manager the saved volume.
                TBSOptionsCampaign.Instance = null;
                TBSOptionsLocalDevice.Instance = null;
                using (ClientGame game = StartGame())
                {
                    Assert.Equal(TBSOptionsCampaign.DifficultyType.Casual, TBSOptionsCampaign.Instance.Difficulty);
                    Assert.Equal(TBSOptionsCampaign.AISpeedType.Fast, TBSOptionsCampaign.Instance.GetRealAISpeed());
                    Assert.Equal(0.4f, TBSOptionsLocalDevice.Instance.SFXVolume, 3);
                    Assert.Equal(0.4f, World.Instance.SoundManager.GetVolume("Default"), 3);
                    Assert.Equal(1.0f, TBSOptionsLocalDevice.Instance.MusicVolume, 3);
                }
            }
            finally
            {
                World.Finalize();
                Microsoft.Xna.Framework.Storage.StorageDevice.RootDirectory = oldRoot;
                TBSOptionsCampaign.Instance = null;
                TBSOptionsLocalDevice.Instance = null;
                if (Directory.Exists(root))
                    Directory.Delete(root, true);
            }
        }

        /// <summary>
        /// On a device whose culture the language list lacks (French of Canada), opening the
        /// settings and leaving them unchanged stores no language: the game stays in the device's.
        /// </summary>
        [Fact]
        public void SettingsLeftUnchangedOnAnUnlistedCultureStoreNoLanguage()
        {
            System.Globalization.CultureInfo oldCulture = System.Globalization.CultureInfo.CurrentCulture;
            TBSOptionsCampaign.Instance = null;
            TBSOptionsLocalDevice.Instance = null;
            try
            {
                using (ClientGame game = StartGame())
                {
                    Assert.True(WaitFor(game, () => Current<ScreenStart>() != null, 1200));
                    Assert.Null(TBSOptionsLocalDevice.Instance.LanguageCodeOverride);
                    System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("fr-CA");
                    OpenSettings(game);

                    Key(game, Keys.Escape);
                    Assert.NotNull(Current<ScreenHelpAndOptions>());
                    Assert.Null(TBSOptionsLocalDevice.Instance.LanguageCodeOverride);
                }
            }
            finally
            {
                System.Globalization.CultureInfo.CurrentCulture = oldCulture;
                World.Finalize();
                TBSOptionsCampaign.Instance = null;
                TBSOptionsLocalDevice.Instance = null;
            }
        }
    }
}
