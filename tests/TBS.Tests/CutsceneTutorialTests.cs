using System;
using System.Collections.Generic;
using System.Reflection;
using AngelXNA.Infrastructure;
using AngelXNA.UI;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using TBS.ScriptCommands;
using Xunit;

namespace TBS.Tests
{
    /// <summary>
    /// Cutscenes and the first level's tutorial script, reached the way a player reaches them:
    /// keys go into the list of keys down that the window's platform keeps, which is what
    /// Keyboard.GetState and so InputManager read each frame.
    /// </summary>
    [Collection("World")]
    public class CutsceneTutorialTests
    {
        internal static ClientGame StartGame(out TBSGameManager gm)
        {
            World.Finalize();
            skullsoftheshogun.droid.MainActivity.SetScreenSize(1280, 720);
            ClientGame game = new ClientGame(new string[0]);
            GraphicsDeviceManager gdm = (GraphicsDeviceManager)game.Services.GetService(typeof(IGraphicsDeviceManager));
            gdm.IsFullScreen = false;
            gdm.PreferredBackBufferWidth = 1280;
            gdm.PreferredBackBufferHeight = 720;
            for (int i = 0; i < 5 && !(World.Instance.GameManager is TBSGameManager); ++i)
                game.RunOneFrame();
            gm = World.Instance.GameManager as TBSGameManager;
            Assert.NotNull(gm);
            return game;
        }

        /// <summary>
        /// One frame of the game (update and draw), then a further 0.1 s update so timed scenes
        /// pass quickly.
        /// </summary>
        internal static void Step(ClientGame game)
        {
            game.RunOneFrame();
            World.Instance.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(0.1)));
        }

        internal static bool RunUntil(ClientGame game, Func<bool> done, int maxSteps)
        {
            for (int i = 0; i < maxSteps; ++i)
            {
                if (done())
                    return true;
                Step(game);
            }
            return done();
        }

        /// <summary>
        /// The key held for one frame and let go on the next.
        /// </summary>
        internal static void Key(ClientGame game, Keys key)
        {
            List<Keys> keys = (List<Keys>)typeof(Keyboard).GetField("_keys", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            keys.Add(key);
            game.RunOneFrame();
            keys.Remove(key);
            game.RunOneFrame();
        }

        /// <summary>
        /// Runs the level, pressing Enter each time the script has stood at one command for 40
        /// steps (a speech bubble waiting for the player), until done.
        /// </summary>
        private static bool RunScriptUntil(ClientGame game, CmdQ script, Func<bool> done)
        {
            for (int i = 0; i < 60; ++i)
            {
                int index = script.CommandIndex;
                if (RunUntil(game, () => done() || script.CommandIndex != index, 40))
                {
                    if (done())
                        return true;
                }
                else
                {
                    Key(game, Keys.Enter);
                }
            }
            return done();
        }

        private static Command CurrentCommand(CmdQ script)
        {
            List<Command> commands = (List<Command>)typeof(CmdQ).GetField("m_commands", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(script);
            return script.CommandIndex < commands.Count ? commands[script.CommandIndex] : null;
        }

        /// <summary>
        /// On a profile with no campaign started, start menu, Down and Enter (campaign), Enter (New):
        /// the intro cutscene plays to its end and hands over to the world map; Enter there and
        /// on the loading screen starts the first level, whose script runs its opening: its
        /// speech bubbles wait for the player (text set not to advance by itself) and go on at
        /// Enter, the scripted attack plays, and the script then waits for the player's moves
        /// while the tutorial tips show.
        /// </summary>
        [Fact]
        public void NewCampaignPlaysTheIntroThenTheFirstLevelScriptWaitsForThePlayer()
        {
            TBSGameManager gm;
            using (ClientGame game = StartGame(out gm))
            {
                Assert.True(RunUntil(game, () => gm.GetCurrentScreen() is ScreenStart && gm.GetCurrentScreen().Enabled, 2000));
                RunUntil(game, () => false, 30);
                TBSOptionsCampaign.Instance.AdvanceText = TBSOptionsCampaign.AutoAdvanceText.NoAdvance;
                TBSOptionsCampaign.Instance.ResetCampaignLevels();

                bool bIntroSeen = false;
                foreach (Keys k in new[] { Keys.Down, Keys.Enter, Keys.Enter })
                {
                    Key(game, k);
                    RunUntil(game, () => (bIntroSeen |= gm.GetCurrentScreen() is ScreenCutsceneIntro) && false, 20);
                }
                Assert.True(RunUntil(game, () => (bIntroSeen |= gm.GetCurrentScreen() is ScreenCutsceneIntro) && gm.GetCurrentScreen() is ScreenWorldMap && gm.GetCurrentScreen().Enabled, 600));
                Assert.True(bIntroSeen);

                for (int k = 0; k < 30 && (!(gm.GetCurrentScreen() is ScreenPlayLevel) || LoadingDisplay.Instance.IsActive); ++k)
                {
                    Key(game, Keys.Enter);
                    RunUntil(game, () => false, 10);
                }
                MapScript script = ScreenPlayLevel.MapScript;
                Assert.IsType<Script_Beach1_Remix>(script);

                // A blocking speech bubble holds the script until Enter is pressed.
                Assert.True(RunScriptUntil(game, script, () => CurrentCommand(script) is SpeechBubble));
                int bubbleIndex = script.CommandIndex;
                RunUntil(game, () => false, 40);
                Assert.Equal(bubbleIndex, script.CommandIndex);
                Key(game, Keys.Enter);
                Step(game);
                Assert.True(script.CommandIndex > bubbleIndex);

                // The rest of the opening goes on at Enter, up to the first battle, where the
                // script waits for the player to beat the guard.
                Assert.True(RunScriptUntil(game, script, () => CurrentCommand(script) is WaitForUnitDeath));
                Assert.IsType<WaitForUnitDeath>(CurrentCommand(script));
                int waitIndex = script.CommandIndex;
                Assert.True(RunUntil(game, () => TutorialTipManager.Instance.GetActiveTip() != null, 600));
                Assert.Equal(waitIndex, script.CommandIndex);
            }
            World.Finalize();
        }

        /// <summary>
        /// The ending cutscene (the last level's game over moves to it) runs its shots with their
        /// speech bubbles, then the credits, and goes back to the start menu.
        /// </summary>
        [Fact]
        public void EndingCutscenePlaysToTheCreditsAndReturnsToTheStartMenu()
        {
            TBSGameManager gm;
            using (ClientGame game = StartGame(out gm))
            {
                Assert.True(RunUntil(game, () => gm.GetCurrentScreen() is ScreenStart && gm.GetCurrentScreen().Enabled, 2000));
                TBSOptionsCampaign.Instance.AdvanceText = TBSOptionsCampaign.AutoAdvanceText.Fast;
                gm.MoveTo("CutsceneEnding");
                Assert.True(RunUntil(game, () => gm.GetCurrentScreen() is ScreenCutsceneEnding, 10));

                bool bCredits = false;
                Assert.True(RunUntil(game, () => (bCredits |= gm.GetCurrentDialog() is DialogCredits) && gm.GetCurrentScreen() is ScreenStart, 1500),
                    gm.GetCurrentScreen().Name + " " + gm.GetCurrentDialog() + " " + (gm.GetCurrentScreen() as ScreenCutscene)?.Anim?.AnimSM?.GetCurrentState()?.Name);
                Assert.True(bCredits);
            }
            World.Finalize();
        }
    }
}
