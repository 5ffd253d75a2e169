using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using AngelXNA.Infrastructure;
using AngelXNA.UI;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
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

        /// <summary>
        /// True once the level's script has handed the battle to the player: round play, no dialog
        /// open, the current player a person.
        /// </summary>
        private static Func<bool> PlayersTurn(TBSGameManager gm, ScreenPlayLevel play)
        {
            return () => play.GetMode() == ScreenPlayLevel.Mode.ROUND_PLAY && !ScreenPlayLevel.IsRunningScript
                && gm.GetCurrentDialog() == null && play.GetCurrentPlayer() is UnitOwner_Player;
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
        /// The campaign played through the world map's own map list: campaign select opens the
        /// world map, Enter starts the selected map (a missing level file ends in the load error
        /// dialog) and plays its speech scenes, the story-forward key (N) takes the map's script
        /// past each place it stands to its end, where MoveTo and UseCamera log each actor, mark
        /// or camera they look up and miss, the map's end (level complete) comes at most once, and
        /// the won map unlocks the next marker, which Right selects. After the last map the ending
        /// cutscene plays.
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
                    var levelEnds = new CoreUtilSingletonTests.Listener();
                    AngelXNA.Messaging.Switchboard.Instance.Subscribe("ModeLevelComplete", levelEnds);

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
                        // Campaign rice starts at nothing: a summon shrine's soldiers are paid from rice paddies.
                        IList<Building> buildings = ((TerritoryMap)AngelXNA.Level.Map.Instance.CurrentPage).AllBuildings;
                        Assert.True(!buildings.Any(b => b is SummonShrine) || buildings.Any(b => b is RicePaddy), ScreenPlayLevel.MapFileName + ": a summon shrine and no rice paddy");

                        levelEnds.Received.Clear();
                        // Enter starts the level and moves the speech bubbles on, so each scene's
                        // talkers start and stop talking; where the script stands in a battle, N
                        // goes to the next bookmark.
                        int index = -1, still = 0;
                        for (int k = 0; k < 3000 && !(gm.GetCurrentDialog() is DialogSPGameOver); ++k)
                        {
                            int now = ScreenPlayLevel.MapScript == null ? -1 : ScreenPlayLevel.MapScript.CommandIndex;
                            still = now == index ? still + 1 : 0;
                            index = now;
                            ScreenPlayLevel play = gm.GetCurrentScreen() as ScreenPlayLevel;
                            bool bBattle = play != null && play.GetMode() != ScreenPlayLevel.Mode.ROUND_SCRIPT_ONLY;
                            CutsceneTutorialTests.Key(game, bBattle && still >= 10 ? Keys.N : Keys.Enter);
                            CutsceneTutorialTests.Step(game);
                        }
                        Assert.True(gm.GetCurrentDialog() is DialogSPGameOver, ScreenPlayLevel.MapFileName + ": " + gm.GetCurrentScreen().Name + " " + gm.GetCurrentDialog());
                        string missing = System.Array.Find(log.ToString().Split('\n'), l => l.Contains("couldn't find") || l.Contains("could not find"));
                        Assert.True(missing == null, ScreenPlayLevel.MapFileName + ": " + missing);
                        Assert.True(levelEnds.Received.Count <= 1, ScreenPlayLevel.MapFileName + ": level complete sent " + levelEnds.Received.Count + " times");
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
        /// round, player and units. Before that, the unit ordered and looked at again shows its
        /// actions-left bubble, and once it has gone no speech bubble counts as active.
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
                    Func<bool> playing = PlayersTurn(gm, play);
                    Assert.True(WaitFor(game, playing, 900));

                    Unit hero = play.GetCurrentPlayer().AliveUnits.First(u => u.Name == "Hero");
                    // The Hero is ordered (Q) and his order ended where he stands (right click); the
                    // player looks at the enemy and back at him: his actions-left bubble shows for a
                    // moment, and once it has gone no bubble counts.
                    Key(game, Keys.Q);
                    Assert.True(hero.IsExecutingOrder);
                    GameBattleTests.Click(game, hero.Position, 1, true);
                    Assert.False(hero.IsExecutingOrder);
                    GameBattleTests.Click(game, play.GetCurrentPlayer().Opponents[0].AliveUnits[0].Position, 1);
                    GameBattleTests.Click(game, hero.Position, 1);
                    Assert.Same(hero, play.GetSelected());
                    Frames(game, 30);
                    Assert.False(TBS.ScriptCommands.SpeechBubbleActor.AnyBubbleActive);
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

        /// <summary>
        /// A campaign save to a slot while the save folder can't be had (no room, no cloud): the
        /// save is refused, and the game is not left saving.
        /// </summary>
        [Fact]
        public void CampaignSaveWithNoRoomAndNoCloudFailsAndEndsSaving()
        {
            string root = Path.Combine(Path.GetTempPath(), "tbs-campaign-" + Guid.NewGuid().ToString("N"));
            try
            {
                using (ClientGame game = StartOnFreshProfile(root))
                {
                    TBSGameManager gm = (TBSGameManager)World.Instance.GameManager;
                    ScreenPlayLevel play = NewCampaignFirstLevel(game);
                    TBSOptionsCampaign.Instance.AdvanceText = TBSOptionsCampaign.AutoAdvanceText.Fast;
                    Assert.True(WaitFor(game, PlayersTurn(gm, play), 900));

                    // The save folder's place is taken by a file, so the device shows no free space.
                    Directory.Delete(root, true);
                    File.WriteAllText(root, "");
                    Assert.False(gm.SaveGame(true, 2, 1, "slot 1", false));
                    Assert.False(ScreenPlayLevel.IsSaving);
                }
            }
            finally
            {
                if (File.Exists(root))
                    File.Delete(root);
                EndGame(root);
            }
        }
    }
}
