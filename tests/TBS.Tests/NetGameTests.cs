using System;
using System.Collections.Generic;
using AngelXNA.Infrastructure;
using AngelXNA.Input;
using AngelXNA.Net;
using AngelXNA.UI;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Net;
using Xunit;

namespace TBS.Tests
{
    /// <summary>
    /// The real-time network game through the XNA Net stand-in. Sessions live in this process and
    /// each NetworkSession object is one machine's view, so the game is one machine and the test
    /// plays the other with a NetworkSession of its own, reading and writing the game's packets.
    /// </summary>
    [Collection("World")]
    public class NetGameTests
    {
        private static void Press(ClientGame game, Keys key)
        {
            GameTime t = new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(1.0 / 60.0));
            InputManager.Instance.Update(t, new KeyboardState(key), new MouseState(), new GamePadState[4], new TouchCollection());
            InputManager.Instance.Update(t, new KeyboardState(), new MouseState(), new GamePadState[4], new TouchCollection());
            game.RunOneFrame();
        }

        /// <summary>
        /// Runs frames until done (or for maxFrames); the short sleep lets the search and create
        /// work on other threads finish.
        /// </summary>
        private static void RunUntil(ClientGame game, Func<bool> done, int maxFrames)
        {
            for (int i = 0; i < maxFrames && !done(); ++i)
            {
                game.RunOneFrame();
                System.Threading.Thread.Sleep(5);
            }
        }

        private static ClientGame StartGame(out TBSGameManager gm)
        {
            World.Finalize();
            skullsoftheshogun.droid.MainActivity.SetScreenSize(1280, 720);
            ClientGame game = new ClientGame(new string[0]);
            for (int i = 0; i < 5 && !(World.Instance.GameManager is TBSGameManager); ++i)
                game.RunOneFrame();
            gm = World.Instance.GameManager as TBSGameManager;
            Assert.NotNull(gm);
            gm.MoveTo("StartMenu");
            RunUntil(game, () => false, 30);
            return game;
        }

        /// <summary>
        /// The packets waiting for the other machine, by type, read the way the game reads them.
        /// </summary>
        private static List<TBSNetPacket.PacketType> Receive(NetworkSession session)
        {
            List<TBSNetPacket.PacketType> types = new List<TBSNetPacket.PacketType>();
            PacketReader reader = new PacketReader();
            LocalNetworkGamer me = session.LocalGamers[0];
            while (me.IsDataAvailable)
            {
                NetworkGamer sender;
                me.ReceiveData(reader, out sender);
                if (!sender.IsLocal)
                    types.Add(TBSNetPacket.ReadNet(reader).PktType);
            }
            return types;
        }

        [Fact]
        public void HostCreatesAGameAnotherMachineJoinsAndTheHostPlaysATurn()
        {
            TBSGameManager gm;
            ClientGame game = StartGame(out gm);
            try
            {
                // Create game: the search finds nothing, so the game creates the session.
                gm.MoveTo("NetSelect");
                RunUntil(game, () => false, 60);
                ((ScreenNetSelect)gm.GetCurrentScreen()).OnSelect(2);
                RunUntil(game, () => false, 150);
                Assert.Equal("NetCreateGame", gm.GetCurrentScreen().Name);
                Press(game, Keys.Enter);
                RunUntil(game, () => gm.GetCurrentScreen().Name == "NetArmySelect", 600);
                Assert.Equal("NetArmySelect", gm.GetCurrentScreen().Name);
                NetworkSession host = gm.NetworkSession;
                Assert.True(host.IsHost);
                RunUntil(game, () => !LoadingDisplay.Instance.IsActive, 600);

                // The other machine searches the way the join screen does and joins what it finds.
                NetworkSession guest = null;
                NetGameSearch.SearchSuccessHandler found = (o, e) =>
                    NetworkSession.BeginJoin(e.AvailableSession, r => guest = NetworkSession.EndJoin(r), null);
                NetGameSearch.Instance.OnSuccess += found;
                NetGameSearch.Instance.StartThread(ScreenPlayLevel.SessionType, new[] { Gamer.SignedInGamers[0] },
                    new NetworkSessionProperties(), ScreenNetJoinGame.FilterSession);
                RunUntil(game, () => guest != null, 300);
                NetGameSearch.Instance.OnSuccess -= found;
                Assert.NotNull(guest);
                guest.Update();

                // The host takes the guest as a remote player and tells it about its own player.
                RunUntil(game, () => TBSPlayerList.Instance.GetPlayerByNetID(guest.LocalGamers[0].Id) != null, 60);
                TBSPlayer remote = TBSPlayerList.Instance.GetPlayerByNetID(guest.LocalGamers[0].Id);
                Assert.NotNull(remote);
                Assert.Contains(TBSNetPacket.PacketType.JOINGAME_PLAYER_SELECT, Receive(guest));

                // The guest confirms army 1; the host's lobby takes it from the packet.
                TBSPlayer guestPlayer = new TBSPlayer();
                guestPlayer.NetGamer = guest.LocalGamers[0];
                guestPlayer.Army = 1;
                guestPlayer.State = TBSPlayer.PlayerState.CONFIRMED;
                PacketWriter writer = new PacketWriter();
                NetPkt_PlayerSelect.CreatePacket(guestPlayer).Write(writer);
                guest.LocalGamers[0].SendData(writer, SendDataOptions.ReliableInOrder);
                RunUntil(game, () => remote.State == TBSPlayer.PlayerState.CONFIRMED, 60);
                Assert.Equal(1, remote.Army);

                // The host confirms its army and starts: the map goes out to the guest.
                Press(game, Keys.Enter);
                RunUntil(game, () => false, 10);
                Press(game, Keys.Enter);
                RunUntil(game, () => gm.GetCurrentScreen() is ScreenPlayLevel, 120);
                ScreenPlayLevel play = Assert.IsType<ScreenPlayLevel>(gm.GetCurrentScreen());
                Assert.Equal(NetworkSessionState.Playing, guest.SessionState);
                Assert.Contains(TBSNetPacket.PacketType.START_MAP, Receive(guest));

                // Once both machines have loaded, the host starts the round for everyone.
                writer.Write((byte)TBSNetPacket.PacketType.START_PLAYER_LOADED);
                guest.LocalGamers[0].SendData(writer, SendDataOptions.ReliableInOrder);
                RunUntil(game, () => !LoadingDisplay.Instance.IsLoading, 1200);
                Press(game, Keys.Enter);
                RunUntil(game, () => play.GetMode() == ScreenPlayLevel.Mode.ROUND_PLAY, 2000);
                Assert.Equal(ScreenPlayLevel.Mode.ROUND_PLAY, play.GetMode());
                Assert.Contains(TBSNetPacket.PacketType.START_ALL_READY, Receive(guest));
                Assert.False(play.GetCurrentPlayer().IsRemote);

                // The host ends its turn: the turn passes to the guest's army and the guest is told.
                Press(game, Keys.Enter);
                RunUntil(game, () => false, 10);
                Assert.IsType<DialogEndTurn>(gm.GetCurrentDialog());
                Press(game, Keys.Enter);
                RunUntil(game, () => play.GetCurrentPlayer().IsRemote, 900);
                Assert.True(play.GetCurrentPlayer().IsRemote);
                Assert.Contains(TBSNetPacket.PacketType.END_TURN, Receive(guest));
                guest.Dispose();
            }
            finally
            {
                // Leaving for the start menu stops the screens, so no listener outlives the game;
                // the other machine's players go with the session.
                gm.Disconnect();
                foreach (TBSPlayer p in new List<TBSPlayer>(TBSPlayerList.Instance.Players))
                {
                    if (p.NetGamer != null && !p.NetGamer.IsLocal)
                        TBSPlayerList.Instance.RemovePlayer(p);
                }
                gm.MoveTo("StartMenu");
                RunUntil(game, () => false, 5);
                game.Dispose();
                // The sprites' shared render states belong to this game's graphics device; the
                // next game in this process makes its own.
                AngelXNA.Actors.SpriteAnim.s_mipFilterSamplerState = null;
                AngelXNA.Actors.SpriteAnim.s_noColorBlendState = null;
                AngelXNA.Actors.SpriteAnim.s_customDepthStencilState = null;
            }
            World.Finalize();
        }
    }
}
