using System;
using System.Diagnostics;
using AngelXNA.Infrastructure;
using AngelXNA.Input;
using AngelXNA.Net;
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

        private static void RunUntil(ClientGame game, Func<bool> done, string what)
        {
            Stopwatch clock = Stopwatch.StartNew();
            while (!done() && clock.Elapsed.TotalSeconds < 20)
            {
                game.RunOneFrame();
                System.Threading.Thread.Sleep(10);
            }
            Assert.True(done(), what);
        }

        [ParseServerFact]
        public void ANewUserMadeInTheCreateUserDialogIsSignedInAndPlaysTheFirstTurnOfTheGameSheCreates()
        {
            string oldUrl = NetAsyncGameManager.ParseServerUrl;
            string user = "ui" + Guid.NewGuid().ToString("N").Substring(0, 10);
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
                    if (NetAsyncGameManager.IsParseSignedIn())
                        NetAsyncGameManager.ParseSignOut();

                    // The dialog starts on the user name; Tab steps through name, e-mail,
                    // password, password again, the two check boxes and the create button.
                    gm.AddDialog(DialogParseCreateUser.Create(PlayerIndex.One));
                    for (int i = 0; i < 10; ++i)
                        game.RunOneFrame();
                    Type(game, user);
                    Press(game, Keys.Tab);
                    Type(game, user + "@example.com");
                    Press(game, Keys.Tab);
                    Type(game, "pw1234");
                    Press(game, Keys.Tab);
                    Type(game, "pw1234");
                    Press(game, Keys.Tab);
                    Press(game, Keys.Tab);
                    Press(game, Keys.Tab);
                    Press(game, Keys.Enter);

                    RunUntil(game, () => NetAsyncGameManager.IsParseSignedIn(), "sign-up of " + user);
                    Assert.Equal(user, NetAsyncGameManager.ParseUserName);

                    // She creates a game; she has no army yet, so its first turn is hers.
                    AsyncGameList.Instance.CreateGame();
                    RunUntil(game, () => AsyncGameList.Instance.Status != AsyncGameList.ListStatus.CreateGame, "create game");
                    AsyncGameSession created = AsyncGameList.Instance.LastCreatedSession;
                    Assert.NotNull(created);
                    sessionId = created.SessionId;
                    // The list screen fetches the list again; her game is in it, her turn first.
                    AsyncGameList.Instance.UpdateList(gm.GetFirstSignedInGamer(), true);
                    RunUntil(game, () => AsyncGameList.Instance.Status == AsyncGameList.ListStatus.Idle, "game list");
                    AsyncGameSession listed = AsyncGameList.Instance.GetSessionById(created.SessionId);
                    Assert.NotNull(listed);
                    Assert.Equal(AsyncGameList.SessionStatus.PlayTurn, AsyncGameList.Instance.GetSessionStatus(listed));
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

        private static void DeleteSession(string sessionId)
        {
            try
            {
                using (System.Net.Http.HttpClient http = new System.Net.Http.HttpClient())
                {
                    System.Net.Http.HttpRequestMessage req = new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Delete,
                        Environment.GetEnvironmentVariable("TBS_PARSE_URL").TrimEnd('/') + "/classes/Session/" + sessionId);
                    req.Headers.Add("X-Parse-Application-Id", WebRequester.ApplicationId);
                    if (!string.IsNullOrEmpty(WebRequester.RestApiKey))
                        req.Headers.Add("X-Parse-REST-API-Key", WebRequester.RestApiKey);
                    http.Send(req).Dispose();
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
