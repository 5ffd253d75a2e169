/*
 * Tests async online games against a live Parse server named by TBS_PARSE_URL; the attribute below
 * skips every test when that variable is empty. Each test resets World, points NetAsyncGameManager
 * at the server, signs users in through its static Parse calls, and waits for each web answer with
 * Pump, which runs manager frames until a condition holds. Call wraps Pump so that a
 * callback-style request returns its result directly. Sign-in goes through static calls, so a
 * second device is played by switching World.Instance.GameManager and signing in again. In their
 * finally blocks the tests restore the server address and reset World, and delete any session they
 * created so a later match search cannot find it.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;
using AngelXNA.Infrastructure;
using AngelXNA.Net;
using AngelXNA.Util;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Xunit;

namespace TBS.Tests
{
    /// <summary>
    /// Runs only with TBS_PARSE_URL set to a Parse server (server/start.sh starts one here and
    /// prints the address).
    /// </summary>
    public sealed class ParseServerFactAttribute : FactAttribute
    {
        /// <summary>
        /// Setting Skip in the constructor makes xUnit report the test as skipped instead of
        /// running it and failing on the missing server.
        /// </summary>
        public ParseServerFactAttribute()
        {
            // IsNullOrEmpty means a variable that is exported but empty also skips the test.
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("TBS_PARSE_URL")))
                Skip = "TBS_PARSE_URL is not set: start the local Parse server with server/start.sh and export the TBS_PARSE_URL it prints.";
        }
    }

    /// <summary>
    /// Async online games through NetAsyncGameManager against the real Parse server.
    /// </summary>
    [Collection("World")]
    public class AsyncParseTests
    {
        /// <summary>
        /// Game data the session carries beside its roster, as the game's own blob does.
        /// </summary>
        private class RoundBlob : AsyncDataBlob
        {
            public int Round;

            /// <summary>
            /// Round is left unchanged when the object is not a dictionary or has no "round" key.
            /// The cast is an unboxing, so it expects the parser to hand the number over as a boxed
            /// int.
            /// </summary>
            public override void ReadJSON(object o)
            {
                Dictionary<string, object> dict = o as Dictionary<string, object>;
                if (dict != null && dict.ContainsKey("round"))
                    Round = (int)dict["round"];
            }

            /// <summary>
            /// Writes the single pair that ReadJSON reads back. The test relies on this round trip
            /// when Bob's copy shows Round 2.
            /// </summary>
            public override void WriteJSON(StringBuilder strBldr)
            {
                WebUtil.JSON.WritePair("round", Round, strBldr);
            }
        }

        /// <summary>
        /// Turn data that is only ever written. The receiving side reads it back through
        /// AsyncGameMessage.DataString, not through this class.
        /// </summary>
        private class TextBlob : AsyncDataBlob
        {
            public string Text;

            /// <summary>
            /// The text is written as a JSON string, so the quotes inside the turn text are escaped
            /// on the way out and must arrive unchanged.
            /// </summary>
            public override void WriteJSON(StringBuilder strBldr)
            {
                WebUtil.JSON.WriteString(Text, strBldr);
            }
        }

        /// <summary>
        /// Sessions read through this manager get a RoundBlob as their CustomData, which is what
        /// makes the RoundBlob casts in the first test valid.
        /// </summary>
        private class RoundGameManager : NetAsyncGameManager
        {
            public override AsyncDataBlob CreateAsyncCustomData()
            {
                return new RoundBlob();
            }
        }

        /// <summary>
        /// Runs frames of the game thread (where the web answers are handed out) until the
        /// condition holds; fails after 20 seconds.
        /// </summary>
        private static void Pump(NetAsyncGameManager mgr, Func<bool> done, string what)
        {
            // Every frame reports 1/60 s elapsed. The manager's Update is where finished web
            // answers are handed out on this thread.
            GameTime frame = new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(1.0 / 60));
            // 1000 tries with a 20 ms sleep after each gives the roughly 20-second limit, plus
            // whatever time the updates themselves take.
            for (int i = 0; i < 1000; i++)
            {
                mgr.Update(frame);
                // The condition is checked right after each Update, so an answer delivered in the
                // first frame returns without any sleep.
                if (done())
                    return;
                Thread.Sleep(20);
            }
            Assert.Fail("No answer from the Parse server: " + what);
        }

        /// <summary>
        /// One device: its own manager, signed in as a user. bCreate makes the user first (the
        /// sign-up call of the create-user dialog), else the user logs in.
        /// </summary>
        private static void SignIn(NetAsyncGameManager mgr, string user, bool bCreate)
        {
            // The signed-in user is static state, so the previous device's user must be signed out
            // before this device's user signs in.
            if (NetAsyncGameManager.IsParseSignedIn())
                NetAsyncGameManager.ParseSignOut();
            World.Instance.GameManager = mgr;
            // failCode stays 0 unless ParseSignInFailed fires. Because Pump stops on success or on
            // failure, a rejected sign-in fails the assertion below at once instead of after 20
            // seconds.
            int failCode = 0;
            NetAsyncGameManager.ParseUserRequestFailedEvent onFail = delegate(System.Net.WebExceptionStatus status, int code) { failCode = code; };
            NetAsyncGameManager.ParseSignInFailed += onFail;
            try
            {
                if (bCreate)
                    NetAsyncGameManager.ParseCreateUser(user, "pw-" + user, user + "@example.com");
                else
                    NetAsyncGameManager.ParseSignIn(user, "pw-" + user);
                Pump(mgr, () => NetAsyncGameManager.IsParseSignedIn() || failCode != 0, "sign-in of " + user);
            }
            finally
            {
                // The handler captures this call's local failCode, so it is removed in finally and
                // cannot fire into a later sign-in.
                NetAsyncGameManager.ParseSignInFailed -= onFail;
            }
            Assert.Equal(0, failCode);
            Assert.Equal(user, NetAsyncGameManager.ParseUserName);
            // Checked last, once the user name and object id are known to belong to this user.
            Assert.True(mgr.IsConnectedToAsyncServer);
        }

        /// <summary>
        /// The request gets a callback that stores its argument and sets bDone, and Pump runs
        /// frames until that happens. A null or false delivered by the callback is returned as is;
        /// the second match search uses a null result to mean no game was found.
        /// </summary>
        private static T Call<T>(NetAsyncGameManager mgr, Action<WebRequester.UserParamCallback<T>> request, string what)
        {
            bool bDone = false;
            T result = default(T);
            request(delegate(T r) { result = r; bDone = true; });
            Pump(mgr, () => bDone, what);
            return result;
        }

        [ParseServerFact]
        public void ATurnTakenByTheCreatorReachesThePlayerWhoFoundAndJoinedTheGame()
        {
            string oldUrl = NetAsyncGameManager.ParseServerUrl;
            // Ten hex characters of a new GUID make the user names unique per run, so sign-up does
            // not collide with users left on the server by earlier runs.
            string tag = Guid.NewGuid().ToString("N").Substring(0, 10);
            string alice = "alice" + tag;
            string bob = "bob" + tag;
            string sessionId = null;
            // Resetting World before the test leaves no game manager or other state from an
            // earlier test.
            World.Finalize();
            try
            {
                NetAsyncGameManager.ParseServerUrl = Environment.GetEnvironmentVariable("TBS_PARSE_URL");
                Guide.ShowSignIn(1, false);
                RoundGameManager mgrA = new RoundGameManager();
                RoundGameManager mgrB = new RoundGameManager();

                // Alice signs up and opens a game for two that waits for a player.
                SignIn(mgrA, alice, true);
                string aliceId = NetAsyncGameManager.ParseUserObjId;
                // A two-player game created with Round 1. The test later changes this value to 2
                // to show that the update reached the server.
                AsyncGameSession created = Call<AsyncGameSession>(mgrA,
                    cb => mgrA.CreateSession(mgrA.GetFirstSignedInGamer(), 2, alice, new RoundBlob { Round = 1 }, cb), "create game");
                Assert.NotNull(created);
                Assert.False(string.IsNullOrEmpty(created.SessionId));
                sessionId = created.SessionId;

                // Bob signs up, searches, finds her game with its free seat and joins it.
                SignIn(mgrB, bob, true);
                string bobId = NetAsyncGameManager.ParseUserObjId;
                Assert.NotEqual(aliceId, bobId);
                // Bob's search has to return Alice's session, with exactly one seat still free.
                AsyncGameSession found = Call<AsyncGameSession>(mgrB,
                    cb => mgrB.InitiateMatch(mgrB.GetUniqueGamerID(mgrB.GetFirstSignedInGamer()).ToString(), NetAsyncGameManager.GiveUpDuration, 2, 2, cb), "match search");
                Assert.NotNull(found);
                Assert.Equal(sessionId, found.SessionId);
                Assert.Equal(1, found.SeatsAvailable);
                // Joining fills in the object the search returned (Assert.Same), so the roster is
                // checked on that same instance.
                AsyncGameSession joined = Call<AsyncGameSession>(mgrB,
                    cb => mgrB.JoinSession(mgrB.GetFirstSignedInGamer(), found, cb), "join");
                Assert.Same(found, joined);
                // The roster is in seat order: the creator is in seat 0 and the joiner in seat 1.
                Assert.Equal(new[] { aliceId, bobId }, joined.Roster.ConvertAll(p => p.ParseId));
                Assert.Equal(new[] { alice, bob }, joined.Roster.ConvertAll(p => p.Gamertag));
                Assert.Equal(1, joined.GetPlayerByGamertag(bob).SeatIndex);

                // The full game is no longer offered to searchers.
                Assert.Null(Call<AsyncGameSession>(mgrB,
                    cb => mgrB.InitiateMatch("", NetAsyncGameManager.GiveUpDuration, 2, 2, cb), "second search"));

                // Alice logs in again, sees Bob in her game and takes her turn: the turn message,
                // then the session's game data.
                SignIn(mgrA, alice, false);
                Assert.Equal(aliceId, NetAsyncGameManager.ParseUserObjId);
                List<AsyncGameSession> aliceGames = Call<List<AsyncGameSession>>(mgrA,
                    cb => mgrA.GetAsyncGameSessions("", cb), "alice's games");
                AsyncGameSession game = aliceGames.Find(s => s.SessionId == sessionId);
                Assert.NotNull(game);
                Assert.Equal(2, game.GetNumPlayers());
                Assert.Equal(0, game.SeatsAvailable);
                AsyncPlayer me = game.GetPlayerByGamertag(alice);
                Assert.Equal(0, me.SeatIndex);

                // The turn message carries the sequence number and the sender XUID from Alice's
                // roster entry. Bob checks both when the message arrives.
                AsyncGameMessage turn = new AsyncGameMessage();
                turn.SenderXUID = me.Xuid;
                turn.SequenceNumber = 1;
                turn.Data = new TextBlob { Text = "move 3,4 -> 5,4; attack \"oni\"" };
                Assert.True(Call<bool>(mgrA, cb => mgrA.SendMessage(game, turn, cb), "send turn"));
                ((RoundBlob)game.CustomData).Round = 2;
                // Round is set to 2 only after the send, so Bob reading 2 proves the update was
                // stored and not just the value from creation.
                Assert.Same(game, Call<AsyncGameSession>(mgrA, cb => mgrA.UpdateSession(game, cb), "update game"));

                // Bob's device finds the game in his list and reads Alice's turn.
                SignIn(mgrB, bob, false);
                List<AsyncGameSession> bobGames = Call<List<AsyncGameSession>>(mgrB,
                    cb => mgrB.GetAsyncGameSessions("", cb), "bob's games");
                AsyncGameSession bobGame = bobGames.Find(s => s.SessionId == sessionId);
                Assert.NotNull(bobGame);
                Assert.Equal(2, ((RoundBlob)bobGame.CustomData).Round);
                // GetAsyncMessages fills LastMessages on the session it is given and returns that
                // same session.
                Assert.Same(bobGame, Call<AsyncGameSession>(mgrB, cb => mgrB.GetAsyncMessages(bobGame, cb), "bob's messages"));
                Assert.Single(bobGame.LastMessages);
                AsyncGameMessage arrived = bobGame.LastMessages[0];
                Assert.Equal(aliceId, arrived.SenderParseId);
                Assert.Equal(me.Xuid, arrived.SenderXUID);
                Assert.Equal(sessionId, arrived.SessionId);
                Assert.Equal(1, arrived.SequenceNumber);
                Assert.Equal("move 3,4 -> 5,4; attack \"oni\"", arrived.DataString);
            }
            finally
            {
                // Signing out, restoring the URL and resetting World undo the static state even
                // when an assertion has failed.
                if (NetAsyncGameManager.IsParseSignedIn())
                    NetAsyncGameManager.ParseSignOut();
                NetAsyncGameManager.ParseServerUrl = oldUrl;
                // A game left open by a failed run would be found by the next run's search.
                if (sessionId != null)
                    DeleteSession(sessionId);
                World.Finalize();
            }
        }

        /// <summary>
        /// Runs body with a plain manager (no game data of its own) signed in as a new user.
        /// </summary>
        private static void AsNewUser(string user, Action<NetAsyncGameManager> body)
        {
            // AsNewUser uses a plain NetAsyncGameManager, which gives the session no CustomData.
            // The ended-game test asserts this.
            string oldUrl = NetAsyncGameManager.ParseServerUrl;
            World.Finalize();
            try
            {
                NetAsyncGameManager.ParseServerUrl = Environment.GetEnvironmentVariable("TBS_PARSE_URL");
                Guide.ShowSignIn(1, false);
                NetAsyncGameManager mgr = new NetAsyncGameManager();
                SignIn(mgr, user, true);
                body(mgr);
            }
            finally
            {
                if (NetAsyncGameManager.IsParseSignedIn())
                    NetAsyncGameManager.ParseSignOut();
                NetAsyncGameManager.ParseServerUrl = oldUrl;
                World.Finalize();
            }
        }

        [ParseServerFact]
        public void AnEndedGameWithoutGameDataIsUpdatedOnTheServer()
        {
            string user = "carol" + Guid.NewGuid().ToString("N").Substring(0, 10);
            string sessionId = null;
            try
            {
                // The session is created with null game data and marked as ended. The update must
                // still succeed with no data blob to write.
                AsNewUser(user, mgr =>
                {
                    AsyncGameSession game = Call<AsyncGameSession>(mgr,
                        cb => mgr.CreateSession(mgr.GetFirstSignedInGamer(), 2, user, null, cb), "create game");
                    Assert.NotNull(game);
                    sessionId = game.SessionId;
                    Assert.Null(game.CustomData);
                    game.HasEnded = true;
                    Assert.Same(game, Call<AsyncGameSession>(mgr, cb => mgr.UpdateSession(game, cb), "update game"));
                });
            }
            finally
            {
                if (sessionId != null)
                    DeleteSession(sessionId);
            }
        }

        [ParseServerFact]
        public void TheFirstChatMessageOfAGameHandsItsChatObjectToTheSenderAndTheNextGoesToIt()
        {
            string tag = Guid.NewGuid().ToString("N").Substring(0, 10);
            AsNewUser("dave" + tag, mgr =>
            {
                // The first message passes a null chat id and gets back the id of the chat object
                // it creates. The second passes that id and must get the same id back.
                string chatId = Call<string>(mgr, cb => mgr.SendChatMessage(null, "game" + tag, 0, "hello", cb), "chat message");
                Assert.False(string.IsNullOrEmpty(chatId));
                Assert.Equal(chatId, Call<string>(mgr, cb => mgr.SendChatMessage(chatId, "game" + tag, 0, "again", cb), "second chat message"));
            });
        }

        /// <summary>
        /// Deletes the session through the REST API with the same application headers as the game.
        /// Any exception is swallowed, so the cleanup never hides the test's own outcome.
        /// </summary>
        private static void DeleteSession(string sessionId)
        {
            try
            {
                using (HttpClient http = new HttpClient())
                {
                    HttpRequestMessage req = new HttpRequestMessage(HttpMethod.Delete,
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
