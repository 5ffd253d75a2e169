/*
 * Checks the game's front end from outside, by running the real game and by calling its parts
 * directly. One helper scans the engine and game sources for screen names written as literals in
 * navigation calls, so the tests can check that each name has a registered factory and that the
 * manager can move to each one. Tests that build a ClientGame call World.Finalize before and
 * after, so each starts from an empty world singleton, and they set a 1280x720 screen size first.
 * Simulated key and pad presses go through InputManager and then a frame, to check the quit
 * dialog. The rest round-trip campaign options through a stream and check versus save slots, async
 * turn playback timing, async turn order, the chat censor and screen scaling.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using AngelXNA.Infrastructure;
using AngelXNA.Input;
using AngelXNA.Net;
using AngelXNA.Util;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using TBS.UI.Util;
using Xunit;

namespace TBS.Tests
{
    /// <summary>
    /// The front end: the screens the game manager holds, the player's options and the async
    /// turn log. Tests that touch World.Instance run in the "World" collection.
    /// </summary>
    [Collection("World")]
    public class GameFrontTests
    {
        /// <summary>
        /// The game sources, found from the test's folder upwards.
        /// </summary>
        private static string FindRepoRoot()
        {
            // Starts at the test output folder and climbs parent folders until one holds
            // 002_TBS/src; if none does, dir ends null and the assertion fails the test instead of
            // returning a bad path.
            DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (dir != null && !Directory.Exists(Path.Combine(dir.FullName, "002_TBS", "src")))
                dir = dir.Parent;
            Assert.NotNull(dir);
            return dir.FullName;
        }

        /// <summary>
        /// Every screen name the code goes to: GameManager.MoveTo("..."), DialogTransition
        /// .Transition("...") and GetScreen("...").
        /// </summary>
        private static SortedSet<string> ScreenNamesInCode()
        {
            // Each pattern captures only a literal of word characters written straight into the
            // call, with optional whitespace around the dot and parentheses; GameManager.MoveTo(
            // "WorldMap" ) yields WorldMap, but a name held in a variable is not found.
            Regex[] patterns = new Regex[]
            {
                new Regex(@"GameManager\s*\.\s*MoveTo\(\s*""(\w+)""\s*\)"),
                new Regex(@"DialogTransition\s*\.\s*Transition\(\s*""(\w+)""\s*\)"),
                new Regex(@"GetScreen\(\s*""(\w+)""\s*\)"),
            };
            // A sorted set drops repeated names and keeps a fixed order, so the move test visits
            // each name once, alphabetically.
            SortedSet<string> names = new SortedSet<string>();
            string root = FindRepoRoot();
            foreach (string dir in new[] { "001_AngelXNA", "002_TBS" })
            {
                // Both source trees are searched recursively, so a name used only in the engine
                // library is also checked.
                foreach (string file in Directory.GetFiles(Path.Combine(root, dir, "src"), "*.cs", SearchOption.AllDirectories))
                {
                    string text = File.ReadAllText(file);
                    foreach (Regex r in patterns)
                        foreach (Match m in r.Matches(text))
                            names.Add(m.Groups[1].Value);
                }
            }
            return names;
        }

        [Fact]
        public void EveryScreenNameTheCodeGoesToIsRegistered()
        {
            // Only the keys of ScreenFactories count as registered; how each factory builds its
            // screen is not checked here.
            HashSet<string> registered = new HashSet<string>(TBSGameManager.ScreenFactories.Select(e => e.Key));
            SortedSet<string> names = ScreenNamesInCode();

            // These two guard the scan itself: if the root or the patterns stopped matching, names
            // would be empty and the check below would pass with nothing tested.
            Assert.Contains("StartMenu", names);
            Assert.Contains("WorldMap", names);
            // Asserting on the filtered sequence makes a failure list every unregistered name at
            // once.
            Assert.Empty(names.Where(n => !registered.Contains(n)));
        }

        /// <summary>
        /// Runs a new game from the program's start until the logos have passed and the start
        /// screen shows.
        /// </summary>
        private static TBSGameManager RunToStartMenu(ClientGame game)
        {
            // The manager is made on the frame after the logo is drawn.
            for (int i = 0; i < 5 && !(World.Instance.GameManager is TBSGameManager); ++i)
                game.RunOneFrame();
            // If the manager has not appeared within five frames, gm is null and the test stops
            // here.
            TBSGameManager gm = World.Instance.GameManager as TBSGameManager;
            Assert.NotNull(gm);

            // The logos pass on their own and the start screen comes up.
            System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
            // Wall-clock time bounds the loop because the logos advance on their own; 30 seconds
            // keeps a stuck screen from looping forever, and the assertion after it reports which
            // screen is showing.
            while (gm.GetCurrentScreen().Name != "StartMenu" && clock.Elapsed.TotalSeconds < 30)
                game.RunOneFrame();
            Assert.Equal("StartMenu", gm.GetCurrentScreen().Name);
            return gm;
        }

        /// <summary>
        /// One press through the input layer, down on one update and up on the next, then a frame.
        /// </summary>
        private static void Press(ClientGame game, KeyboardState keys, GamePadState pad)
        {
            // Both updates share one 60th-of-a-second step with zero total time.
            GameTime t = new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(1.0 / 60.0));
            // The given pad state goes in slot 0 and the other three slots stay at their defaults.
            InputManager.Instance.Update(t, keys, new MouseState(), new[] { pad, GamePadState.Default, GamePadState.Default, GamePadState.Default }, new TouchCollection());
            // A second update with nothing held gives the input layer the release half of the
            // press; the new array holds four default pad states.
            InputManager.Instance.Update(t, new KeyboardState(), new MouseState(), new GamePadState[4], new TouchCollection());
            // The frame lets the current screen and dialog act on the press.
            game.RunOneFrame();
        }

        [Fact]
        public void PublisherLogoShowsForItsTimeBeforeTheLogosPassToTheStartScreen()
        {
            // Clears any world left by an earlier test so the new ClientGame builds its own
            // manager; the call after the using block does the same for the next test.
            World.Finalize();
            skullsoftheshogun.droid.MainActivity.SetScreenSize(1280, 720);
            using (ClientGame game = new ClientGame(new string[0]))
            {
                for (int i = 0; i < 5 && !(World.Instance.GameManager is TBSGameManager); ++i)
                    game.RunOneFrame();
                // Two more frames after the manager appears, the first screen must still be
                // PublisherLogo, so it is not skipped at once.
                game.RunOneFrame();
                game.RunOneFrame();
                Assert.Equal("PublisherLogo", World.Instance.GameManager.GetCurrentScreen().Name);
                RunToStartMenu(game);
            }
            World.Finalize();
        }

        [Fact]
        public void EscapeAndThePadsBackOnTheStartScreenAskBeforeQuitting()
        {
            World.Finalize();
            skullsoftheshogun.droid.MainActivity.SetScreenSize(1280, 720);
            using (ClientGame game = new ClientGame(new string[0]))
            {
                TBSGameManager gm = RunToStartMenu(game);
                KeyboardState escape = new KeyboardState(Keys.Escape);
                GamePadState back = new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0, Buttons.Back);

                // Escape, then the game pad's Back (the phone's Back key), each ask; No returns
                // to the menu.
                for (int i = 0; i < 2; ++i)
                {
                    // On the first pass only Escape is held; on the second only the pad's Back,
                    // with an empty keyboard.
                    Press(game, i == 0 ? escape : new KeyboardState(), i == 0 ? GamePadState.Default : back);
                    Assert.IsType<DialogExitConfirm>(gm.GetCurrentDialog());
                    // Escape on the open dialog is expected to answer it as No: the dialog closes
                    // and the start screen is shown and enabled again.
                    Press(game, escape, GamePadState.Default);
                    Assert.Null(gm.GetCurrentDialog());
                    Assert.True(gm.GetCurrentScreen() is ScreenStart && gm.GetCurrentScreen().Enabled);
                }
            }
            World.Finalize();
        }

        [Fact]
        public void GameManagerMovesFromStartMenuToEveryScreenTheCodeNames()
        {
            World.Finalize();
            skullsoftheshogun.droid.MainActivity.SetScreenSize(1280, 720);
            using (ClientGame game = new ClientGame(new string[0]))
            {
                // A windowed 1280x720 back buffer matches the size passed to SetScreenSize above.
                GraphicsDeviceManager gdm = (GraphicsDeviceManager)game.Services.GetService(typeof(IGraphicsDeviceManager));
                gdm.IsFullScreen = false;
                gdm.PreferredBackBufferWidth = 1280;
                gdm.PreferredBackBufferHeight = 720;

                TBSGameManager gm = RunToStartMenu(game);

                // The two logo screens play once, on the way to the start screen.
                foreach (string name in ScreenNamesInCode().Where(n => n != "PublisherLogo" && n != "ScreenLogo"))
                {
                    // Returning to StartMenu before each move makes every move start from the same
                    // screen, whatever screen the last name left showing.
                    gm.MoveTo("StartMenu");
                    Assert.Equal("StartMenu", gm.GetCurrentScreen().Name);
                    gm.MoveTo(name);
                    Assert.Equal(name, gm.GetCurrentScreen().Name);
                }
            }
            World.Finalize();
        }

        [Fact]
        public void CampaignOptionsComeBackAsTheyWereSaved()
        {
            // Every kind of stored field gets a value other than its default, so a field that is
            // not written or read back shows up below.
            TBSOptionsCampaign saved = new TBSOptionsCampaign();
            saved.Difficulty = TBSOptionsCampaign.DifficultyType.Casual;
            saved.AISpeed = TBSOptionsCampaign.AISpeedType.Fast;
            saved.AdvanceText = TBSOptionsCampaign.AutoAdvanceText.NoAdvance;
            saved.Key_Attack = Keys.F;
            saved.CampaignData[3].m_bUnlocked = true;
            saved.CampaignData[3].m_bestRounds = 7;
            saved.CampaignData[3].m_bestTime = 95.5f;
            saved.CampaignData[3].m_goldSkulls[1] = true;
            saved.m_experience = 1234;
            saved.m_prestigeCount = 2;
            saved.Emblems.EmblemCounts[5].RankCount[2] = 3;
            saved.EquippedEmblems.Emblems[1] = new EmblemUtility.EmblemEquipped(5, EmblemUtility.RankType.Silver);
            DateTime when = new DateTime(2020, 1, 2, 3, 4, 5);
            saved.SetSaveDescription(2, "before the bridge", when);

            MemoryStream stream = new MemoryStream();
            TBSOptionsStorage.Write(stream, saved);
            // The stream must be rewound, or Read would start at the end of what Write put in it.
            stream.Position = 0;
            TBSOptionsCampaign loaded = TBSOptionsStorage.Read<TBSOptionsCampaign>(stream);

            Assert.Equal(TBSOptionsCampaign.DifficultyType.Casual, loaded.Difficulty);
            // The speed is read back through GetRealAISpeed, not through the AISpeed property.
            Assert.Equal(TBSOptionsCampaign.AISpeedType.Fast, loaded.GetRealAISpeed());
            Assert.Equal(TBSOptionsCampaign.AutoAdvanceText.NoAdvance, loaded.AdvanceText);
            Assert.Equal(Keys.F, loaded.Key_Attack);
            // Untouched levels keep their defaults (locked, best rounds -1), so the test also
            // checks that the whole array survives at its full length, not just the edited entry.
            Assert.Equal(TBSOptionsCampaign.NUM_CAMPAIGN_LEVELS, loaded.CampaignData.Length);
            Assert.False(loaded.CampaignData[0].m_bUnlocked);
            Assert.True(loaded.CampaignData[3].m_bUnlocked);
            Assert.False(loaded.CampaignData[4].m_bUnlocked);
            Assert.Equal(7, loaded.CampaignData[3].m_bestRounds);
            Assert.Equal(-1, loaded.CampaignData[4].m_bestRounds);
            Assert.Equal(95.5f, loaded.CampaignData[3].m_bestTime);
            Assert.True(loaded.CampaignData[3].m_goldSkulls[1]);
            Assert.Equal(1234u, loaded.m_experience);
            Assert.Equal(2u, loaded.m_prestigeCount);
            Assert.Equal(3, loaded.Emblems.EmblemCounts[5].RankCount[2]);
            Assert.Equal(5, loaded.EquippedEmblems.Emblems[1].EmblemIndex);
            Assert.Equal(EmblemUtility.RankType.Silver, loaded.EquippedEmblems.Emblems[1].EmblemRank);
            // The equipped array comes back at MAX_EQUIPPABLE_EMBLEMS entries even though only
            // index 1 was set.
            Assert.Equal(EmblemUtility.MAX_EQUIPPABLE_EMBLEMS, loaded.EquippedEmblems.Emblems.Length);
            Assert.Equal("before the bridge", loaded.GetSaveDescription(2));
            Assert.Equal(when, loaded.GetSaveDate(2));
            // NUM_SAVE_SLOTS is one past the last slot index; reading it is expected to give null
            // rather than throw.
            Assert.Null(loaded.GetSaveDescription(TBSGameManager.NUM_SAVE_SLOTS));
        }

        [Fact]
        public void VersusSaveSlotsAreKeptPerNumberOfArmies()
        {
            TBSOptionsMultiplayer options = new TBSOptionsMultiplayer();
            // Slots are keyed first by number of armies and then by slot index.
            options.SetSaveDescription(2, 1, "two armies", DateTime.MinValue);
            options.SetSaveDescription(4, 1, "four armies", DateTime.MinValue);
            // There is no five-army table, so this write is expected to be dropped, and the read
            // below gives null.
            options.SetSaveDescription(5, 1, "no such game", DateTime.MinValue);

            Assert.Equal("two armies", options.GetSaveDescription(2, 1));
            // Three armies were never written, so a write for two or four armies must not show up
            // here.
            Assert.Null(options.GetSaveDescription(3, 1));
            Assert.Equal("four armies", options.GetSaveDescription(4, 1));
            Assert.Null(options.GetSaveDescription(5, 1));
            Assert.Null(options.GetSaveDescription(2, TBSGameManager.NUM_SAVE_SLOTS));
        }

        private static AsyncTurnLog.RecordedPacket Packet(float time, byte tag)
        {
            AsyncTurnLog.RecordedPacket p = new AsyncTurnLog.RecordedPacket();
            p.m_time = time;
            // The first byte is a tag the playback test reads back to tell the packets apart; 1
            // and 2 are only filler.
            p.m_data = new byte[] { tag, 1, 2 };
            return p;
        }

        private static AsyncGameMessage TurnMessage(string senderParseId, int sequence, params AsyncTurnLog.RecordedPacket[] packets)
        {
            AsyncGameMessage msg = new AsyncGameMessage();
            msg.SenderParseId = senderParseId;
            // The sender id is the hash of the same string the test hashes for the local player,
            // so messages from "me" match that player.
            msg.SenderXUID = (ulong)WebUtil.GetStringHash(senderParseId);
            msg.SequenceNumber = sequence;
            TBSAsyncBlob_TurnData turn = new TBSAsyncBlob_TurnData();
            // The packets are serialized with WriteTurn, the format CollectPlayback reads back.
            turn.Data = AsyncTurnLog.WriteTurn(packets);
            msg.Data = turn;
            return msg;
        }

        [Fact]
        public void AsyncPlaybackHoldsTheTurnsOthersTookAfterTheLocalPlayersLastTurn()
        {
            ulong me = (ulong)WebUtil.GetStringHash("me");
            List<AsyncGameMessage> messages = new List<AsyncGameMessage>
            {
                TurnMessage("me", 1, Packet(0.5f, 10)),
                TurnMessage("them", 2, Packet(0.5f, 20)),
                TurnMessage("me", 3, Packet(0.5f, 30)),
                TurnMessage("them", 4, Packet(0.0f, 40), Packet(2.0f, 41)),
                TurnMessage("other", 5, Packet(1.0f, 50)),
            };

            // Expected result: everything up to sequence 3, the local player's last turn, is
            // dropped; turns 4 and 5 are kept in order, giving tags 40, 41, 50.
            List<AsyncTurnLog.RecordedPacket> playback = AsyncTurnLog.CollectPlayback(messages, me);

            Assert.Equal(new byte[] { 40, 41, 50 }, playback.Select(p => p.m_data[0]).ToArray());
            // The second turn plays after the first has ended and the end delay has passed.
            Assert.Equal(0.0f, playback[0].m_time);
            Assert.Equal(2.0f, playback[1].m_time);
            // Worked case: turn 4 keeps its times 0.0 and 2.0 and ends at 2.0, so turn 5's packet
            // at 1.0 moves to 2.0 + PLAYBACK_END_DELAY + 1.0, compared to three decimal places.
            Assert.Equal(2.0f + AsyncTurnLog.PLAYBACK_END_DELAY + 1.0f, playback[2].m_time, 3);
        }

        private static AsyncPlayer Seat(string parseId, int seat)
        {
            // Gamertag is set to the same string as the id; SeatIndex is the seat
            // CalcSessionStatus looks up.
            AsyncPlayer p = new AsyncPlayer();
            p.ParseId = parseId;
            p.Gamertag = parseId;
            p.SeatIndex = seat;
            return p;
        }

        [Fact]
        public void AsyncGameWaitsForTheArmyAfterTheOneThatPlayedLast()
        {
            TBSAsyncBlob_StartGame data = new TBSAsyncBlob_StartGame();
            data.P1Army = 0;
            data.P2Army = 2;
            data.P3Army = 1;
            AsyncGameSession session = new AsyncGameSession();
            session.SessionId = "s1";
            session.MaxPlayers = 3;
            session.CustomData = data;
            session.Roster = new List<AsyncPlayer> { Seat("a", 0), Seat("b", 1), Seat("c", 2) };
            // Each id is the hash of the seat's id string, the value CalcSessionStatus compares
            // against the roster.
            ulong a = (ulong)(long)WebUtil.GetStringHash("a");
            ulong b = (ulong)(long)WebUtil.GetStringHash("b");
            ulong c = (ulong)(long)WebUtil.GetStringHash("c");

            // Nobody has played: the lowest army starts.
            data.LastTurnMapPos = -1;
            // Seats a, b, c hold armies 0, 2, 1 through P1Army, P2Army and P3Army; with no last
            // turn (-1), army 0 moves first, so seat a plays and b waits.
            Assert.Equal(AsyncGameList.SessionStatus.PlayTurn, AsyncGameList.CalcSessionStatus(session, a));
            Assert.Equal(AsyncGameList.SessionStatus.WaitTurn, AsyncGameList.CalcSessionStatus(session, b));

            // Army 1 (seat c) played: army 2 (seat b) is next.
            data.LastTurnMapPos = 1;
            // Army 1 belongs to seat c; the next army, 2, belongs to seat b.
            Assert.Equal(AsyncGameList.SessionStatus.PlayTurn, AsyncGameList.CalcSessionStatus(session, b));
            Assert.Equal(AsyncGameList.SessionStatus.WaitTurn, AsyncGameList.CalcSessionStatus(session, c));

            // The last army played: the turn comes round to the first.
            data.LastTurnMapPos = 2;
            // After army 2, the highest, the order wraps to army 0, seat a.
            Assert.Equal(AsyncGameList.SessionStatus.PlayTurn, AsyncGameList.CalcSessionStatus(session, a));

            // A player who resigned is left out of the order.
            data.P1State = TBSAsyncBlob_StartGame.PlayerState.Resigned;
            // P1 is seat a with army 0; once resigned, a gets GameOver, and with the last turn
            // still army 2 the wrap skips army 0 and lands on army 1, seat c.
            Assert.Equal(AsyncGameList.SessionStatus.GameOver, AsyncGameList.CalcSessionStatus(session, a));
            Assert.Equal(AsyncGameList.SessionStatus.PlayTurn, AsyncGameList.CalcSessionStatus(session, c));
        }

        [Fact]
        public void ChatCensorMasksListedWordsOnlyAsWholeWords()
        {
            Censor censor = new Censor();
            // The list also holds a blank entry; the expected output shows spaces are left
            // unmasked.
            censor.AddWords(new[] { "darn", " " });

            // Matching ignores case and each letter becomes one star, so DARN gives four stars,
            // while darned is kept because the word only starts with a listed entry.
            Assert.Equal("well **** it, darned", censor.CensorText("well DARN it, darned"));
            // With no words added, text comes back unchanged.
            Assert.Equal("no list, no change", new Censor().CensorText("no list, no change"));
        }

        [Fact]
        public void WindowSizeSetsTheScreenScaleTheLayoutsRead()
        {
            // 800x480 is expected to count as phone resolution at scale 1; 2560x1440 as high
            // resolution at scale 2.
            skullsoftheshogun.droid.MainActivity.SetScreenSize(800, 480);
            Assert.True(skullsoftheshogun.droid.MainActivity.PhoneRes);
            Assert.False(skullsoftheshogun.droid.MainActivity.HighRes);
            Assert.Equal(1.0f, skullsoftheshogun.droid.MainActivity.ScreenScale);

            skullsoftheshogun.droid.MainActivity.SetScreenSize(2560, 1440);
            Assert.True(skullsoftheshogun.droid.MainActivity.HighRes);
            Assert.False(skullsoftheshogun.droid.MainActivity.PhoneRes);
            Assert.Equal(2.0f, skullsoftheshogun.droid.MainActivity.ScreenScale);

            int width, height;
            // Sizes come from command-line style pairs, each flag followed by its value.
            skullsoftheshogun.droid.MainActivity.ParseScreenSize(new[] { "-width", "1024", "-height", "600" }, out width, out height);
            Assert.Equal(1024, width);
            Assert.Equal(600, height);

            // These settings are static, so the test sets 1280x720 back again, the size the game
            // tests in this collection set up front.
            skullsoftheshogun.droid.MainActivity.SetScreenSize(1280, 720);
        }
    }
}
