using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net.Http;
using AngelXNA.Infrastructure;
using AngelXNA.Input;
using AngelXNA.Net;
using AngelXNA.UI;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Xunit;

namespace TBS.Tests
{
    /// <summary>
    /// The async online game through its own dialogs against the local Parse server (skipped
    /// when TBS_PARSE_URL is unset, see AsyncParseTests).
    /// </summary>
    [Collection("World")]
    public class AsyncGameUiTests
    {
        private const string PASSWORD = "pw1234";
        // The first miss roll of an attack hits with one seed and misses with the other.
        private const int HIT_SEED = 0;
        private const int MISS_SEED = 58;
        private static readonly GameTime s_frame = new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(1.0 / 60));

        /// <summary>
        /// One key press as the keyboard gives it: a frame with the keys down, then the game's
        /// own frame (no keys down) lets them go.
        /// </summary>
        private static void Press(ClientGame game, params Keys[] keys)
        {
            InputManager.Instance.Update(s_frame, new KeyboardState(keys), new MouseState(), new GamePadState[4], new TouchCollection());
            game.RunOneFrame();
        }

        private static void Type(ClientGame game, string text)
        {
            foreach (char c in text)
            {
                if (c == '@')
                    Press(game, Keys.LeftShift, Keys.D2);
                else if (c == '.')
                    Press(game, Keys.OemPeriod);
                else if (char.IsDigit(c))
                    Press(game, Keys.D0 + (c - '0'));
                else
                    Press(game, Keys.A + (c - 'a'));
            }
        }

        private static void Frames(ClientGame game, int count)
        {
            for (int i = 0; i < count; ++i)
                game.RunOneFrame();
        }

        private static void RunUntil(ClientGame game, Func<bool> done, string what, int seconds = 20)
        {
            Stopwatch clock = Stopwatch.StartNew();
            while (!done() && clock.Elapsed.TotalSeconds < seconds)
            {
                game.RunOneFrame();
                System.Threading.Thread.Sleep(10);
            }
            Assert.True(done(), what);
        }

        /// <summary>
        /// Each turn is taken as the players take them, in a program process of its own and with
        /// the player's own save folder: the test runs itself once per turn, the turn named in
        /// TURN_VAR; the turns hand on the session and the board through the folder in DIR_VAR,
        /// whose name is the tag of the users' names.
        /// </summary>
        private const string TURN_VAR = "TBS_ASYNC_UI_TURN";
        private const string DIR_VAR = "TBS_ASYNC_UI_DIR";

        [ParseServerFact]
        public void ANewUserMadeFromTheSignInDialogPlaysAGameAtOnceAndHerTurnReachesTheInvitedPlayerAndHisComesBack()
        {
            if (Environment.GetEnvironmentVariable(TURN_VAR) != null)
            {
                TakeTurn(int.Parse(Environment.GetEnvironmentVariable(TURN_VAR)), Environment.GetEnvironmentVariable(DIR_VAR));
                return;
            }
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N").Substring(0, 10));
            Directory.CreateDirectory(dir);
            try
            {
                // Her turn, his, hers, his.
                for (int turn = 1; turn <= 4; ++turn)
                {
                    ProcessStartInfo run = new ProcessStartInfo("dotnet", "test \"" + typeof(AsyncGameUiTests).Assembly.Location + "\" --filter \"FullyQualifiedName="
                        + typeof(AsyncGameUiTests).FullName + "." + nameof(ANewUserMadeFromTheSignInDialogPlaysAGameAtOnceAndHerTurnReachesTheInvitedPlayerAndHisComesBack) + "\"");
                    run.Environment[TURN_VAR] = turn.ToString();
                    run.Environment[DIR_VAR] = dir;
                    run.Environment["TBS_SAVE_DIR"] = Path.Combine(dir, turn % 2 == 1 ? "her" : "his");
                    run.RedirectStandardOutput = true;
                    using (Process p = Process.Start(run))
                    {
                        string output = p.StandardOutput.ReadToEnd();
                        p.WaitForExit();
                        Assert.True(p.ExitCode == 0, "turn " + turn + ": " + output);
                    }
                }
            }
            finally
            {
                // An open game left behind would be found by the next match search.
                if (File.Exists(Path.Combine(dir, "session")))
                    DeleteSession(File.ReadAllText(Path.Combine(dir, "session")));
                Directory.Delete(dir, true);
            }
        }

        /// <summary>
        /// One turn in a fresh program: she (odd turns) or Bob signs in and opens the game; the
        /// board is as the other left it; one unit moves and attacks, and the turn goes out.
        /// </summary>
        private static void TakeTurn(int turn, string dir)
        {
            string oldUrl = NetAsyncGameManager.ParseServerUrl;
            string tag = Path.GetFileName(dir);
            string user = "ui" + tag;
            string bob = "bob" + tag;
            string sessionId = turn > 1 ? File.ReadAllText(Path.Combine(dir, "session")) : null;
            World.Finalize();
            try
            {
                NetAsyncGameManager.ParseServerUrl = Environment.GetEnvironmentVariable("TBS_PARSE_URL");
                skullsoftheshogun.droid.MainActivity.SetScreenSize(1280, 720);
                using (ClientGame game = new ClientGame(new string[0]))
                {
                    for (int i = 0; i < 5 && !(World.Instance.GameManager is TBSGameManager); ++i)
                        game.RunOneFrame();
                    TBSGameManager gm = World.Instance.GameManager as TBSGameManager;
                    Assert.NotNull(gm);
                    RunUntil(game, () => gm.GetCurrentScreen().Name == "StartMenu", "start screen");
                    if (turn > 1)
                    {
                        SignIn(game, turn % 2 == 1 ? user : bob, false);
                        Assert.Equal(AsyncGameList.SessionStatus.PlayTurn, AsyncGameList.Instance.GetSessionStatus(AsyncGameList.Instance.GetSessionById(sessionId)));
                    }
                    else
                    {
                        SignIn(game, bob, true);
                        NetAsyncGameManager.ParseSignOut();

                        // Enter on the sign-in dialog's "new user" line (after name, password and
                        // the remember box) opens the create-user dialog.
                        gm.AddDialog(DialogParseLogin.Create(PlayerIndex.One));
                        Frames(game, 10);
                        Press(game, Keys.Tab);
                        Press(game, Keys.Tab);
                        Press(game, Keys.Tab);
                        Press(game, Keys.Enter);
                        RunUntil(game, () => gm.GetCurrentDialog() is DialogParseCreateUser, "create-user dialog");
                        Frames(game, 10);

                        // It starts on the user name; Tab steps through name, e-mail, password,
                        // password again, the two check boxes and the create button.
                        Type(game, user);
                        Press(game, Keys.Tab);
                        Type(game, user + "@example.com");
                        Press(game, Keys.Tab);
                        Type(game, PASSWORD);
                        Press(game, Keys.Tab);
                        Type(game, PASSWORD);
                        Press(game, Keys.Tab);
                        Press(game, Keys.Tab);
                        Press(game, Keys.Tab);
                        Press(game, Keys.Enter);

                        RunUntil(game, () => NetAsyncGameManager.IsParseSignedIn(), "sign-up of " + user);
                        Assert.Equal(user, NetAsyncGameManager.ParseUserName);

                        // She makes a game for two against Bob; she has no army yet, so its first
                        // turn is hers, at once.
                        ScreenPlayLevel.MapFileName = "MP2\\mp2beach_1";
                        ScreenPlayLevel.NumArmies = 2;
                        ScreenAsyncGameList.NumCreatePlayers = 2;
                        AsyncGameList.Instance.CreateInvite(bob);
                        AsyncGameList.Instance.CreateGame();
                        RunUntil(game, () => AsyncGameList.Instance.Status == AsyncGameList.ListStatus.Idle, "create game");
                        sessionId = AsyncGameList.Instance.LastCreatedSession.SessionId;
                        File.WriteAllText(Path.Combine(dir, "session"), sessionId);
                        Assert.Equal(AsyncGameList.SessionStatus.PlayTurn, AsyncGameList.Instance.GetSessionStatus(AsyncGameList.Instance.LastCreatedSession));
                    }

                    // The other seat (Bob's, not yet taken in her first turn) is a human seat: the
                    // turn goes out when it ends.
                    ScreenPlayLevel play = PlayTurn(game, gm, sessionId);
                    Assert.Equal(2, play.Players.Count);
                    Assert.IsType<UnitOwner_Player>(play.Players[1]);
                    Assert.Equal((turn + 1) % 2, play.GetCurrentPlayer().MapPlacement);

                    // The board is as the other player left it, the others' turns played back
                    // over the player's own last turn; only his sleeping general has healed, as
                    // his turn began.
                    string board = Path.Combine(dir, "board");
                    if (turn > 1)
                    {
                        string[] left = File.ReadAllLines(board);
                        int line = 0;
                        foreach (UnitOwner owner in play.Players)
                        {
                            foreach (Unit u in owner.AliveUnits)
                            {
                                string[] was = left[line++].Split(' ');
                                Assert.True(Vector2.Distance(new Vector2(float.Parse(was[0], CultureInfo.InvariantCulture), float.Parse(was[1], CultureInfo.InvariantCulture)), u.Position) < 0.01f, u.Name + " at " + u.Position + ", left at " + was[0] + " " + was[1]);
                                if (u != play.GetCurrentPlayer().General)
                                    Assert.True(int.Parse(was[2]) == u.Health, u.Name + " health " + u.Health + ", left with " + was[2]);
                            }
                        }
                    }

                    // A move, then an attack: the placeholder map sets the armies far apart, so
                    // her infantry is first put near Bob's, rushes at him and knocks him back;
                    // later turns move the infantry and attack the other's archer.
                    UnitOwner me = play.GetCurrentPlayer();
                    UnitOwner other = play.Players[turn % 2];
                    Unit mover = me.AliveUnits[1];
                    Unit target = other.AliveUnits[turn == 1 ? 1 : 2];
                    mover.Position = turn == 1 ? target.Position - new Vector2(8, 0) : mover.Position + new Vector2(0, 2);
                    mover.Body.Position = mover.Position + mover.CollisionOffset;
                    int health = target.Health;
                    Vector2 start = target.Position;
                    UnitAction_Attack.RandomSeed(HIT_SEED);
                    (turn == 1 ? mover : me.AliveUnits[2]).ActionStart(UnitAction.Types.ATTACK, target);
                    RunUntil(game, () => !UnitActionManager.Instance.HasActions(), "attack");
                    Assert.True(target.Health < health && (turn > 1 || target.Position != start));
                    Frames(game, 30);
                    using (StreamWriter w = new StreamWriter(board))
                    {
                        foreach (UnitOwner owner in play.Players)
                        {
                            foreach (Unit u in owner.AliveUnits)
                                w.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0} {1} {2}", u.Position.X, u.Position.Y, u.Health));
                        }
                    }

                    // His first turn is slow: the list's own timer runs past its refresh time
                    // before he sends it.
                    if (turn == 2)
                    {
                        AsyncGameList.Instance.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(AsyncGameList.REFRESH_TIME)));
                        RunUntil(game, () => AsyncGameList.Instance.Status == AsyncGameList.ListStatus.Idle, "list refresh");
                    }

                    // The turn goes out, and the player is back at the game list.
                    EndTurn(game, gm);
                    // The list shows the game as waiting for the other (for him to join, at first).
                    RunUntil(game, () => ScreenAsyncGameList.GetSession() != null && ScreenAsyncGameList.GetSession().SessionId == sessionId, "game on the list after the send");
                    Assert.Equal(turn == 1 ? AsyncGameList.SessionStatus.FindPlayers : AsyncGameList.SessionStatus.WaitTurn, AsyncGameList.Instance.GetSessionStatus(ScreenAsyncGameList.GetSession()));
                    // The army picked in the turn goes out with it.
                    string row = ServerRequest(HttpMethod.Get, "classes/Session/" + sessionId);
                    Assert.Contains("\"L\":" + me.MapPlacement, row);
                    Assert.Contains("\"A" + (2 - turn % 2) + "\":" + me.TBSPlayer.Army, row);
                    Assert.Contains("\"count\":" + turn, ServerRequest(HttpMethod.Get, "classes/SessionMsg?count=1&where=" + Uri.EscapeDataString("{\"session\":\"" + sessionId + "\"}")));
                    NetAsyncGameManager.ParseSignOut();
                }
            }
            finally
            {
                NetAsyncGameManager.ParseServerUrl = oldUrl;
                World.Finalize();
            }
        }

        private static void SignIn(ClientGame game, string user, bool bCreate)
        {
            if (NetAsyncGameManager.IsParseSignedIn())
                NetAsyncGameManager.ParseSignOut();
            if (bCreate)
                NetAsyncGameManager.ParseCreateUser(user, PASSWORD, user + "@example.com");
            else
                NetAsyncGameManager.ParseSignIn(user, PASSWORD);
            RunUntil(game, () => NetAsyncGameManager.IsParseSignedIn(), "sign-in of " + user);
            AsyncGameList.Instance.UpdateList(World.Instance.GameManager.GetFirstSignedInGamer(), true);
            RunUntil(game, () => AsyncGameList.Instance.Status == AsyncGameList.ListStatus.Idle, "game list of " + user);
        }

        /// <summary>
        /// Plays the game from the list screen (Enter), takes the army offered first when there
        /// is none yet, and waits in the level for the local player's turn. An attack played
        /// back would miss by this side's own roll: it must take the sender's.
        /// </summary>
        private static ScreenPlayLevel PlayTurn(ClientGame game, TBSGameManager gm, string sessionId)
        {
            UnitAction_Attack.RandomSeed(MISS_SEED);
            gm.MoveTo("AsyncGameList");
            RunUntil(game, () => ScreenAsyncGameList.GetSession() != null && ScreenAsyncGameList.GetSession().SessionId == sessionId
                && AsyncGameList.Instance.Status == AsyncGameList.ListStatus.Idle, "game on the list");
            Frames(game, 30);
            Press(game, Keys.Enter);
            RunUntil(game, () => gm.GetCurrentScreen() is ScreenArmySelect && !LoadingDisplay.Instance.IsActive || gm.GetCurrentScreen() is ScreenPlayLevel, "army select or level");
            if (gm.GetCurrentScreen() is ScreenArmySelect)
            {
                Frames(game, 30);
                Press(game, Keys.Enter);
                Frames(game, 10);
                Press(game, Keys.Enter);
            }
            RunUntil(game, () => gm.GetCurrentScreen() is ScreenPlayLevel && !LoadingDisplay.Instance.IsLoading, "level", 60);
            Press(game, Keys.Enter);
            ScreenPlayLevel play = (ScreenPlayLevel)gm.GetCurrentScreen();
            RunUntil(game, () => play.GetMode() == ScreenPlayLevel.Mode.ROUND_PLAY && AsyncTurnLog.Instance.IsRecording, "own turn", 60);
            Assert.Same(AsyncTurnLog.Instance.GetLocalUnitOwner(), play.GetCurrentPlayer());
            return play;
        }

        /// <summary>
        /// Ends the turn through the end-turn dialog and waits for the sent turn's dialog, then for
        /// the game list.
        /// </summary>
        private static void EndTurn(ClientGame game, TBSGameManager gm)
        {
            Press(game, Keys.Enter);
            RunUntil(game, () => gm.GetCurrentDialog() is DialogEndTurn, "end turn dialog");
            Press(game, Keys.Enter);
            RunUntil(game, () => gm.GetCurrentDialog() is DialogAsyncTurnComplete, "turn complete dialog");
            RunUntil(game, () => AsyncTurnLog.Instance.SendingTurn == AsyncTurnLog.SendTurnState.Success, "turn sent");
            RunUntil(game, () => gm.GetCurrentScreen() is ScreenAsyncGameList, "back at the game list");
        }

        private static string ServerRequest(HttpMethod method, string path)
        {
            using (HttpClient http = new HttpClient())
            {
                HttpRequestMessage req = new HttpRequestMessage(method, Environment.GetEnvironmentVariable("TBS_PARSE_URL").TrimEnd('/') + "/" + path);
                req.Headers.Add("X-Parse-Application-Id", WebRequester.ApplicationId);
                if (!string.IsNullOrEmpty(WebRequester.RestApiKey))
                    req.Headers.Add("X-Parse-REST-API-Key", WebRequester.RestApiKey);
                using (HttpResponseMessage answer = http.Send(req))
                    return answer.Content.ReadAsStringAsync().Result;
            }
        }

        private static void DeleteSession(string sessionId)
        {
            try
            {
                ServerRequest(HttpMethod.Delete, "classes/Session/" + sessionId);
            }
            catch (Exception)
            {
            }
        }
    }
}
