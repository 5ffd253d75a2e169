using System.IO;
using AngelXNA.Infrastructure;
using AngelXNA.UI;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace TBS.Tests
{
    [Collection("World")]
    public class CampaignTests
    {
        /// <summary>
        /// The campaign played through the world map's own map list: campaign select opens the
        /// world map, Enter starts the selected map (a missing level file ends in the load error
        /// dialog), the story-forward key (N) takes the map's script to its end, where MoveTo and
        /// UseCamera log each actor, mark or camera they look up and miss, and the won map
        /// unlocks the next marker, which Right selects. After the last map the ending cutscene
        /// plays.
        /// </summary>
        [Fact]
        public void EveryCampaignMapLoadsFromTheWorldMapAndItsScriptRunsToItsEndFindingEveryName()
        {
            // The full game: in trial mode only the second map unlocks.
            Guide.SimulateTrialMode = false;
            TextWriter stdout = System.Console.Out;
            StringWriter log = new StringWriter();
            TBSGameManager gm;
            try
            {
                using (ClientGame game = CutsceneTutorialTests.StartGame(out gm))
                {
                    Assert.True(CutsceneTutorialTests.RunUntil(game, () => gm.GetCurrentScreen() is ScreenStart && gm.GetCurrentScreen().Enabled, 2000));
                    TBSOptionsCampaign.Instance.AdvanceText = TBSOptionsCampaign.AutoAdvanceText.Fast;
                    gm.MoveTo("SinglePlayerSelect");
                    CutsceneTutorialTests.RunUntil(game, () => false, 30);
                    CutsceneTutorialTests.Key(game, Keys.Enter);
                    System.Console.SetOut(log);

                    int map = 0;
                    for (; map < 24 && !(gm.GetCurrentScreen() is ScreenCutsceneEnding); ++map)
                    {
                        Assert.True(CutsceneTutorialTests.RunUntil(game, () => gm.GetCurrentScreen() is ScreenWorldMap && !LoadingDisplay.Instance.IsActive, 600));
                        // The hint dialogs the world map opens on the way back are closed.
                        for (int k = 0; k < 5 && gm.GetCurrentDialog() != null; ++k)
                            CutsceneTutorialTests.Key(game, Keys.Escape);
                        // The marker the won map unlocks takes a moment to open.
                        for (int k = 0; k < 30 && ScreenWorldMap.CurrentMapIndex != map; ++k)
                        {
                            CutsceneTutorialTests.Key(game, ScreenWorldMap.CurrentMapIndex < map ? Keys.Right : Keys.Left);
                            CutsceneTutorialTests.RunUntil(game, () => false, 5);
                        }
                        Assert.Equal(map, ScreenWorldMap.CurrentMapIndex);

                        CutsceneTutorialTests.Key(game, Keys.Enter);
                        bool bLoaded = CutsceneTutorialTests.RunUntil(game, () => gm.GetCurrentDialog() is DialogLoadGameError ||
                            (gm.GetCurrentScreen() is ScreenPlayLevel && !LoadingDisplay.Instance.IsLoading && ScreenPlayLevel.MapScript != null), 600);
                        Assert.True(bLoaded && !(gm.GetCurrentDialog() is DialogLoadGameError), "no level file " + ScreenPlayLevel.MapFileName);

                        // N goes from bookmark to bookmark; Enter starts the level and moves on
                        // the speech bubbles after the last bookmark.
                        for (int k = 0; k < 300 && !(gm.GetCurrentDialog() is DialogSPGameOver); ++k)
                        {
                            CutsceneTutorialTests.Key(game, k % 2 == 0 ? Keys.Enter : Keys.N);
                            CutsceneTutorialTests.Step(game);
                        }
                        Assert.True(gm.GetCurrentDialog() is DialogSPGameOver, ScreenPlayLevel.MapFileName + ": " + gm.GetCurrentScreen().Name + " " + gm.GetCurrentDialog());
                        string missing = System.Array.Find(log.ToString().Split('\n'), l => l.Contains("couldn't find") || l.Contains("could not find"));
                        Assert.True(missing == null, ScreenPlayLevel.MapFileName + ": " + missing);
                        CutsceneTutorialTests.Key(game, Keys.Escape);
                        CutsceneTutorialTests.RunUntil(game, () => gm.GetCurrentScreen() is ScreenWorldMap || gm.GetCurrentScreen() is ScreenCutsceneEnding, 600);
                    }
                    Assert.Equal(20, map);
                    Assert.IsType<ScreenCutsceneEnding>(gm.GetCurrentScreen());
                }
            }
            finally
            {
                System.Console.SetOut(stdout);
                Guide.SimulateTrialMode = true;
            }
            World.Finalize();
        }
    }
}
