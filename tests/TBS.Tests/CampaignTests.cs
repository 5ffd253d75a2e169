using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using AngelXNA.Infrastructure;
using AngelXNA.UI;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Xunit;
using Xunit.Abstractions;

namespace TBS.Tests
{
    [Collection("World")]
    public class CampaignTests
    {
        private readonly ITestOutputHelper m_out;

        public CampaignTests(ITestOutputHelper output)
        {
            m_out = output;
        }

        /// <summary>
        /// Frames of the game, each followed by a further 0.1 s update so timed scenes pass quickly.
        /// </summary>
        private static void Frames(ClientGame game, int count)
        {
            for (int i = 0; i < count; ++i)
            {
                game.RunOneFrame();
                World.Instance.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(0.1)));
            }
        }

        /// <summary>
        /// After the menus' input delay, the key held for one frame and let go on the next, in the
        /// list of keys down that Keyboard.GetState and so InputManager read.
        /// </summary>
        private static void Key(ClientGame game, Keys key)
        {
            Frames(game, 3);
            List<Keys> keys = (List<Keys>)typeof(Keyboard).GetField("_keys", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            keys.Add(key);
            game.RunOneFrame();
            keys.Remove(key);
            game.RunOneFrame();
        }

        private static bool WaitFor(ClientGame game, Func<bool> done, int maxFrames)
        {
            for (int i = 0; i < maxFrames; ++i)
            {
                if (done())
                    return true;
                Frames(game, 1);
            }
            return done();
        }

        private static T Current<T>() where T : Screen
        {
            return World.Instance.GameManager.GetCurrentScreen() as T;
        }

        /// <summary>
        /// Up or down to the item of the menu on top, then Enter.
        /// </summary>
        private static void Choose(ClientGame game, int index)
        {
            object menu = (object)World.Instance.GameManager.GetCurrentDialog() ?? World.Instance.GameManager.GetCurrentScreen();
            FieldInfo cur = menu is Dialog ? typeof(DialogMenuList).GetField("m_curMenuIndex", BindingFlags.Instance | BindingFlags.NonPublic)
                : typeof(ScreenMenu).GetField("m_curMenuIndex", BindingFlags.Instance | BindingFlags.NonPublic);
            for (int i = 0; i < 6 && (int)cur.GetValue(menu) != index; ++i)
                Key(game, (int)cur.GetValue(menu) < index ? Keys.Down : Keys.Up);
            Assert.Equal(index, (int)cur.GetValue(menu));
            Key(game, Keys.Enter);
        }

        /// <summary>
        /// Starts the program on a profile of its own, in an empty save folder.
        /// </summary>
        private static ClientGame StartOnFreshProfile(string root)
        {
            World.Finalize();
            StorageDevice.RootDirectory = root;
            TBSOptionsCampaign.Instance = null;
            skullsoftheshogun.droid.MainActivity.SetScreenSize(1280, 720);
            ClientGame game = new ClientGame(new string[0]);
            for (int i = 0; i < 5 && !(World.Instance.GameManager is TBSGameManager); ++i)
                game.RunOneFrame();
            Assert.True(WaitFor(game, () => Current<ScreenStart>() != null && Current<ScreenStart>().Enabled, 1200));
            return game;
        }

        /// <summary>
        /// The campaign select offers New; it plays the intro, whose Skip leads to the world map,
        /// where Enter starts the first level.
        /// </summary>
        private static ScreenPlayLevel NewCampaignFirstLevel(ClientGame game)
        {
            World.Instance.GameManager.MoveTo("SinglePlayerSelect");
            Frames(game, 3);
            Choose(game, 0);
            Assert.True(WaitFor(game, () => Current<ScreenCutsceneIntro>() != null && !LoadingDisplay.Instance.IsActive, 600));
            Key(game, Keys.Enter);
            Assert.IsType<DialogSkipCutscene>(World.Instance.GameManager.GetCurrentDialog());
            Choose(game, 1);
            Assert.True(WaitFor(game, () => Current<ScreenWorldMap>() != null && !LoadingDisplay.Instance.IsActive, 1200));
            Key(game, Keys.Enter);
            Assert.True(WaitFor(game, () => Current<ScreenPlayLevel>() != null && !LoadingDisplay.Instance.IsLoading, 1200));
            Key(game, Keys.Enter);
            return Current<ScreenPlayLevel>();
        }

        private static void EndGame(string root)
        {
            World.Finalize();
            StorageDevice.RootDirectory = null;
            TBSOptionsCampaign.Instance = null;
            if (Directory.Exists(root))
                Directory.Delete(root, true);
        }

        /// <summary>
        /// A new campaign on a fresh profile, the world map, the first level: it loads with both
        /// armies, the shrine and the skull, and play (or the level's script) starts with the
        /// player's army.
        /// </summary>
        [Fact]
        public void FirstCampaignLevelLoadsFromTheWorldMapWithBothArmiesAShrineAndASkull()
        {
            string root = Path.Combine(Path.GetTempPath(), "tbs-campaign-" + Guid.NewGuid().ToString("N"));
            try
            {
                using (ClientGame game = StartOnFreshProfile(root))
                {
                    ScreenPlayLevel play = NewCampaignFirstLevel(game);
                    // The level's script or the first turn takes over once the round has been shown.
                    Assert.True(WaitFor(game, () => play.GetMode() == ScreenPlayLevel.Mode.ROUND_PLAY || play.GetMode() == ScreenPlayLevel.Mode.ROUND_SCRIPT_ONLY, 900));

                    UnitOwner me = play.GetCurrentPlayer();
                    Assert.IsType<UnitOwner_Player>(me);
                    Assert.Equal(3, me.AliveUnits.Count);
                    Assert.Single(me.Opponents);
                    Assert.IsType<UnitOwner_AI>(me.Opponents[0]);
                    Assert.Equal(3, me.Opponents[0].AliveUnits.Count);
                    Assert.Single(Skull.Skulls);
                    Assert.Contains(AngelXNA.Level.Map.Instance.CurrentPage.AllActors, a => a is Shrine);
                }
            }
            finally
            {
                EndGame(root);
            }
        }

        /// <summary>
        /// Round, player whose turn it is, rice, and each living unit with its place and health.
        /// </summary>
        private static string State(ScreenPlayLevel play)
        {
            string state = "round " + play.RoundNum + ", turn of " + play.Players.IndexOf(play.GetCurrentPlayer());
            foreach (UnitOwner owner in play.Players)
            {
                state += "; rice " + owner.Rice;
                foreach (Unit unit in owner.AliveUnits.OrderBy(u => u.Name))
                    state += ", " + unit.Name + " at " + unit.Position.X.ToString("F1") + " " + unit.Position.Y.ToString("F1") + " health " + unit.Health;
            }
            return state;
        }

        private static void Move(Unit unit, Vector2 position)
        {
            unit.Body.Position = position + unit.CollisionOffset;
            unit.Position = position;
        }

        /// <summary>
        /// Once the first level's opening script hands over, a unit is moved and the game is saved
        /// from the pause menu to slot 1 (no keyboard comes up for its name, so it takes the default
        /// one); the unit moves on, and Load of slot 1 from the pause menu brings back the saved
        /// round, player and units.
        /// </summary>
        [Fact]
        public void CampaignBattleSavedToASlotLoadsBackAsItWasSaved()
        {
            string root = Path.Combine(Path.GetTempPath(), "tbs-campaign-" + Guid.NewGuid().ToString("N"));
            try
            {
                using (ClientGame game = StartOnFreshProfile(root))
                {
                    TBSGameManager gm = (TBSGameManager)World.Instance.GameManager;
                    ScreenPlayLevel play = NewCampaignFirstLevel(game);
                    // The opening script's text goes on by itself until the battle is the player's.
                    TBSOptionsCampaign.Instance.AdvanceText = TBSOptionsCampaign.AutoAdvanceText.Fast;
                    Func<bool> playing = () => play.GetMode() == ScreenPlayLevel.Mode.ROUND_PLAY && !ScreenPlayLevel.IsRunningScript
                        && gm.GetCurrentDialog() == null && play.GetCurrentPlayer() is UnitOwner_Player;
                    Assert.True(WaitFor(game, playing, 900));

                    Unit hero = play.GetCurrentPlayer().AliveUnits.First(u => u.Name == "Hero");
                    Move(hero, new Vector2(-20, -25));
                    Frames(game, 3);
                    string saved = State(play);
                    // Pause menu, Save/Load/Restart, Save, slot 1.
                    Key(game, Keys.Escape);
                    Choose(game, 1);
                    Choose(game, 0);
                    Choose(game, 0);
                    Assert.True(WaitFor(game, () => gm.GetCurrentDialog() == null, 300));
                    Assert.True(gm.HasSaveGame(true, 2, 1));

                    Move(hero, new Vector2(-15, -15));
                    Frames(game, 3);
                    Assert.NotEqual(saved, State(play));
                    // Pause menu, Save/Load/Restart, Load, slot 1, confirm.
                    Key(game, Keys.Escape);
                    Choose(game, 1);
                    Choose(game, 1);
                    Choose(game, 1);
                    Key(game, Keys.Enter);
                    Assert.True(WaitFor(game, () => LoadingDisplay.Instance.IsActive, 300));
                    for (int i = 0; i < 10 && LoadingDisplay.Instance.IsActive; ++i)
                        Key(game, Keys.Enter);
                    Assert.True(WaitFor(game, playing, 600));
                    Assert.Equal(saved, State(Current<ScreenPlayLevel>()));
                }
            }
            finally
            {
                EndGame(root);
            }
        }
    }
}
