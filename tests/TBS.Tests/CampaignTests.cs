using System;
using AngelXNA.Infrastructure;
using AngelXNA.Input;
using AngelXNA.UI;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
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

        private static void Frames(ClientGame game, int count)
        {
            for (int i = 0; i < count; ++i)
                game.RunOneFrame();
        }

        private static void Key(ClientGame game, Keys key)
        {
            GameTime t = new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(1.0 / 60.0));
            InputManager.Instance.Update(t, new KeyboardState(key), new MouseState(), new GamePadState[4], new TouchCollection());
            InputManager.Instance.Update(t, new KeyboardState(), new MouseState(), new GamePadState[4], new TouchCollection());
            Frames(game, 2);
        }

        private static bool WaitFor(ClientGame game, Func<bool> done, int maxFrames)
        {
            for (int i = 0; i < maxFrames; ++i)
            {
                if (done())
                    return true;
                game.RunOneFrame();
            }
            return done();
        }

        private static T Current<T>() where T : Screen
        {
            return World.Instance.GameManager.GetCurrentScreen() as T;
        }

        /// <summary>
        /// Campaign select, world map, the first level: it loads with both armies, the shrine and
        /// the skull, and play (or the level's script) starts with the player's army.
        /// </summary>
        [Fact]
        public void FirstCampaignLevelLoadsFromTheWorldMapWithBothArmiesAShrineAndASkull()
        {
            World.Finalize();
            skullsoftheshogun.droid.MainActivity.SetScreenSize(1280, 720);
            using (ClientGame game = new ClientGame(new string[0]))
            {
                for (int i = 0; i < 5 && !(World.Instance.GameManager is TBSGameManager); ++i)
                    game.RunOneFrame();
                TBSGameManager gm = World.Instance.GameManager as TBSGameManager;
                Assert.NotNull(gm);

                Assert.True(WaitFor(game, () => Current<ScreenStart>() != null, 1200));
                // The start menu's campaign entry.
                gm.MoveTo("SinglePlayerSelect");
                Frames(game, 30);
                Key(game, Keys.Enter);
                Assert.True(WaitFor(game, () => Current<ScreenWorldMap>() != null && !LoadingDisplay.Instance.IsActive, 1200));
                Frames(game, 30);
                Key(game, Keys.Enter);
                Assert.True(WaitFor(game, () => Current<ScreenPlayLevel>() != null && !LoadingDisplay.Instance.IsLoading, 1200));
                Key(game, Keys.Enter);
                ScreenPlayLevel play = Current<ScreenPlayLevel>();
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
            World.Finalize();
        }
    }
}
