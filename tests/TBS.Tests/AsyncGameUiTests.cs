using System;
using System.Diagnostics;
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

        [ParseServerFact]
        public void ANewUserMadeFromTheSignInDialogPlaysAGameAtOnceAndHerTurnReachesTheInvitedPlayerAndHisComesBack()
        {
            string oldUrl = NetAsyncGameManager.ParseServerUrl;
            string tag = Guid.NewGuid().ToString("N").Substring(0, 10);
            string user = "ui" + tag;
            string bob = "bob" + tag;
            string sessionId = null;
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
                    Assert.Equal(AsyncGameList.SessionStatus.PlayTurn, AsyncGameList.Instance.GetSessionStatus(AsyncGameList.Instance.LastCreatedSession));

                    // Bob's seat, not yet taken, is a human seat: her turn goes out when it ends.
                    ScreenPlayLevel play = PlayTurn(game, gm, sessionId);
                    Assert.Equal(2, play.Players.Count);
                    Assert.IsType<UnitOwner_Player>(play.Players[1]);
                    // The placeholder map sets the armies far apart: her infantry is put beside
                    // Bob's, and its blow knocks his back.
                    Unit inf = play.Players[0].AliveUnits[1];
                    Unit bobsInf = play.Players[1].AliveUnits[1];
                    inf.Position = bobsInf.Position - new Vector2(6, 0);
                    inf.Body.Position = inf.Position + inf.CollisionOffset;
                    int health = bobsInf.Health;
                    Vector2 start = bobsInf.Position;
                    UnitAction_Attack.RandomSeed(HIT_SEED);
                    inf.ActionStart(UnitAction.Types.ATTACK, bobsInf);
                    RunUntil(game, () => !UnitActionManager.Instance.HasActions(), "attack");
                    Assert.True(bobsInf.Health < health && bobsInf.Position != start);
                    health = bobsInf.Health;
                    Vector2 infPos = inf.Position;
                    Vector2 bobsInfPos = bobsInf.Position;
                    EndTurn(game, gm);
                    Assert.Contains("\"L\":0", ServerRequest(HttpMethod.Get, "classes/Session/" + sessionId));
                    Assert.Contains("\"count\":1", ServerRequest(HttpMethod.Get, "classes/SessionMsg?count=1&where=" + Uri.EscapeDataString("{\"session\":\"" + sessionId + "\"}")));

                    // Bob's turn: her move and attack are played back, then his turn goes out.
                    SignIn(game, bob, false);
                    Assert.Equal(AsyncGameList.SessionStatus.PlayTurn, AsyncGameList.Instance.GetSessionStatus(AsyncGameList.Instance.GetSessionById(sessionId)));
                    play = PlayTurn(game, gm, sessionId);
                    Assert.Equal(1, play.GetCurrentPlayer().MapPlacement);
                    Assert.Equal(health, play.Players[1].AliveUnits[1].Health);
                    Assert.True(Vector2.Distance(infPos, play.Players[0].AliveUnits[1].Position) < 0.01f);
                    Assert.True(Vector2.Distance(bobsInfPos, play.Players[1].AliveUnits[1].Position) < 0.01f);
                    Unit archer = play.Players[0].AliveUnits[2];
                    health = archer.Health;
                    UnitAction_Attack.RandomSeed(HIT_SEED);
                    play.Players[1].AliveUnits[2].ActionStart(UnitAction.Types.ATTACK, archer);
                    RunUntil(game, () => !UnitActionManager.Instance.HasActions(), "attack");
                    Assert.True(archer.Health < health);
                    health = archer.Health;
                    EndTurn(game, gm);
                    Assert.Contains("\"L\":1", ServerRequest(HttpMethod.Get, "classes/Session/" + sessionId));

                    // Her turn again: the game opens from her save, his attack is played back,
                    // and her next turn goes out.
                    SignIn(game, user, false);
                    Assert.Equal(AsyncGameList.SessionStatus.PlayTurn, AsyncGameList.Instance.GetSessionStatus(AsyncGameList.Instance.GetSessionById(sessionId)));
                    play = PlayTurn(game, gm, sessionId);
                    Assert.Equal(health, play.Players[0].AliveUnits[2].Health);
                    EndTurn(game, gm);
                    Assert.Contains("\"L\":0", ServerRequest(HttpMethod.Get, "classes/Session/" + sessionId));
                    Assert.Contains("\"count\":3", ServerRequest(HttpMethod.Get, "classes/SessionMsg?count=1&where=" + Uri.EscapeDataString("{\"session\":\"" + sessionId + "\"}")));
                    NetAsyncGameManager.ParseSignOut();
                }
            }
            finally
            {
                NetAsyncGameManager.ParseServerUrl = oldUrl;
                // An open game left behind would be found by the next match search.
                if (sessionId != null)
                    DeleteSession(sessionId);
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
        /// Ends the turn through the end-turn dialog and waits for the sent turn's dialog.
        /// </summary>
        private static void EndTurn(ClientGame game, TBSGameManager gm)
        {
            Press(game, Keys.Enter);
            RunUntil(game, () => gm.GetCurrentDialog() is DialogEndTurn, "end turn dialog");
            Press(game, Keys.Enter);
            RunUntil(game, () => gm.GetCurrentDialog() is DialogAsyncTurnComplete, "turn complete dialog");
            RunUntil(game, () => AsyncTurnLog.Instance.SendingTurn == AsyncTurnLog.SendTurnState.Success, "turn sent");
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
