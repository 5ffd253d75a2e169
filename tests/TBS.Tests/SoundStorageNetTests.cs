using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using AngelXNA.Infrastructure;
using AngelXNA.Infrastructure.Storage;
using AngelXNA.Net;
using AngelXNA.Util;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using Xunit;

namespace TBS.Tests
{
    /// <summary>
    /// Sound manager, save devices, async game messages and the XNA Net stand-in. The sound test
    /// needs OpenAL: libopenal.so must be found, and on a machine without a sound device
    /// ALSOFT_DRIVERS=null gives OpenAL Soft its silent output.
    /// </summary>
    [Collection("World")]
    public class SoundStorageNetTests
    {
        private static string NewTempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "tbs-ssn-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// Two seconds of 16-bit mono silence as a .wav file.
        /// </summary>
        private static void WriteSilentWav(string path)
        {
            const int rate = 22050;
            int dataBytes = rate * 2 * 2;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (BinaryWriter w = new BinaryWriter(File.Create(path)))
            {
                w.Write(Encoding.ASCII.GetBytes("RIFF"));
                w.Write(36 + dataBytes);
                w.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
                w.Write(16);
                w.Write((short)1);
                w.Write((short)1);
                w.Write(rate);
                w.Write(rate * 2);
                w.Write((short)2);
                w.Write((short)16);
                w.Write(Encoding.ASCII.GetBytes("data"));
                w.Write(dataBytes);
                w.Write(new byte[dataBytes]);
            }
        }

        [Fact]
        public void MenuCuePlaysAndItsCategoryFadesToTheEndVolume()
        {
            string content = NewTempDir();
            World.Finalize();
            try
            {
                WriteSilentWav(Path.Combine(content, "Sounds", "Mobile", "Sound Bank", "2D_MenuSelect.wav"));
                World.Instance.ContentDirectory = content;

                SoundManagerIOS sound = new SoundManagerIOS();
                World.Instance.SoundManager = sound;
                sound.LoadXACT("gamesounds", "gamesounds");

                Assert.True(sound.PlayInGameSound("2D_MenuSelect", this));
                Assert.True(sound.IsPlaying("2D_MenuSelect"));
                Assert.False(sound.IsPlaying("2D_MenuHighlight"));

                sound.FadeVolume("Menu", 1.0f, 0.0f, 1.0f);
                sound.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(0.25)));
                Assert.Equal(0.75f, sound.GetVolume("Menu"), 3);

                // The frame that passes the end lands on the end volume and ends the fade.
                sound.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(1.0)));
                Assert.Equal(0.0f, sound.GetVolume("Menu"), 3);
                sound.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(1.0)));
                Assert.Equal(0.0f, sound.GetVolume("Menu"), 3);

                // Muting keeps the level Unmute brings back.
                sound.SetVolume("Menu", 0.5f);
                sound.Mute("Menu");
                Assert.Equal(0.5f, sound.GetVolume("Menu"), 3);

                sound.Stop("2D_MenuSelect", this, SoundManager.AudioStopOptions.Immediate);
                Assert.False(sound.IsPlaying("2D_MenuSelect"));
            }
            finally
            {
                World.Finalize();
                Directory.Delete(content, true);
            }
        }

        [Fact]
        public void SaveDeviceWritesRealFilesAndReadsThemBack()
        {
            string root = NewTempDir();
            string oldRoot = StorageDevice.RootDirectory;
            try
            {
                StorageDevice.RootDirectory = root;
                PCSaveDevice device = new PCSaveDevice("TBS");
                Assert.True(device.IsReady);

                byte[] saved = { 1, 2, 3, 250 };
                device.Save("SaveGames", "Campaign/slot1.sav", delegate(Stream s, object state)
                {
                    s.Write(saved, 0, saved.Length);
                }, null);

                Assert.True(File.Exists(Path.Combine(root, "TBS", "SaveGames", "Campaign", "slot1.sav")));
                Assert.True(device.FileExists("SaveGames", "Campaign/slot1.sav"));
                Assert.Equal(new[] { "Campaign/slot1.sav" }, device.GetFiles("SaveGames"));

                byte[] loaded = null;
                object seenState = null;
                device.Load("SaveGames", "Campaign/slot1.sav", delegate(Stream s, object state)
                {
                    MemoryStream ms = new MemoryStream();
                    s.CopyTo(ms);
                    loaded = ms.ToArray();
                    seenState = state;
                }, "state");
                Assert.Equal(saved, loaded);
                Assert.Equal("state", seenState);

                // A background save counts as busy until it has written its file.
                ManualResetEventSlim done = new ManualResetEventSlim();
                Exception error = new Exception("not called");
                device.SaveCompleted += delegate(object sender, FileActionCompletedEventArgs e) { error = e.Error; done.Set(); };
                device.SaveAsync("SaveGames", "auto.sav", delegate(Stream s, object state) { s.WriteByte(42); }, null);
                Assert.True(done.Wait(10000));
                Assert.Null(error);
                Assert.False(device.IsBusy);
                Assert.Equal(new byte[] { 42 }, File.ReadAllBytes(Path.Combine(root, "TBS", "SaveGames", "auto.sav")));

                device.Delete("SaveGames", "Campaign/slot1.sav");
                Assert.False(device.FileExists("SaveGames", "Campaign/slot1.sav"));
            }
            finally
            {
                StorageDevice.RootDirectory = oldRoot;
                Directory.Delete(root, true);
            }
        }

        /// <summary>
        /// Answers the sign-in request of the async game service like the Parse REST API does.
        /// </summary>
        private sealed class FakeParseServer : IDisposable
        {
            private readonly HttpListener m_listener = new HttpListener();
            public readonly string BaseUrl;
            public string LastPath;
            public string LastAppId;

            public FakeParseServer()
            {
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();

                BaseUrl = "http://127.0.0.1:" + port + "/1/";
                m_listener.Prefixes.Add(BaseUrl);
                m_listener.Start();
                m_listener.BeginGetContext(OnRequest, null);
            }

            private void OnRequest(IAsyncResult ar)
            {
                HttpListenerContext ctx;
                try
                {
                    ctx = m_listener.EndGetContext(ar);
                }
                catch (Exception)
                {
                    return;
                }
                LastPath = ctx.Request.Url.AbsolutePath;
                LastAppId = ctx.Request.Headers["X-Parse-Application-Id"];
                byte[] body = Encoding.UTF8.GetBytes("{\"objectId\":\"u1\",\"sessionToken\":\"r:t1\",\"username\":\"alice\"}");
                ctx.Response.ContentType = "application/json";
                ctx.Response.OutputStream.Write(body, 0, body.Length);
                ctx.Response.Close();
                m_listener.BeginGetContext(OnRequest, null);
            }

            public void Dispose()
            {
                m_listener.Close();
            }
        }

        private class TextBlob : AsyncDataBlob
        {
            public string Text;

            public override void WriteJSON(StringBuilder strBldr)
            {
                WebUtil.JSON.WriteString(Text, strBldr);
            }
        }

        [Fact]
        public void AsyncGameMessageRoundTripsThroughItsWireFormWithTheSignedInSender()
        {
            string oldUrl = NetAsyncGameManager.ParseServerUrl;
            World.Finalize();
            try
            {
                using (FakeParseServer server = new FakeParseServer())
                {
                    NetAsyncGameManager.ParseServerUrl = server.BaseUrl;
                    NetAsyncGameManager mgr = new NetAsyncGameManager();
                    World.Instance.GameManager = mgr;

                    NetAsyncGameManager.ParseSignIn("alice", "pw");
                    for (int i = 0; i < 200 && !NetAsyncGameManager.IsParseSignedIn(); i++)
                        Thread.Sleep(50);
                    Assert.True(NetAsyncGameManager.IsParseSignedIn());
                    Assert.Equal("/1/login", server.LastPath);
                    Assert.Equal(WebRequester.ApplicationId, server.LastAppId);

                    AsyncGameMessage msg = new AsyncGameMessage();
                    msg.SessionId = "s9";
                    msg.SequenceNumber = 12;
                    msg.SenderXUID = (ulong)WebUtil.GetStringHash("u1");
                    msg.Data = new TextBlob { Text = "turn \"3\"\nmove" };

                    StringBuilder wire = new StringBuilder();
                    msg.WriteJSON(wire);

                    Dictionary<string, object> dict = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                    WebUtil.JSON.ReadObject(wire.ToString(), dict);
                    AsyncGameMessage back = new AsyncGameMessage();
                    back.ReadJSONDictionary(dict);

                    Assert.Equal("u1", back.SenderParseId);
                    Assert.Equal(msg.SenderXUID, back.SenderXUID);
                    Assert.Equal("s9", back.SessionId);
                    Assert.Equal(12, back.SequenceNumber);
                    Assert.Equal("turn \"3\"\nmove", back.DataString);
                }
            }
            finally
            {
                NetAsyncGameManager.ParseUserObjId = "";
                NetAsyncGameManager.ParseUserName = "";
                NetAsyncGameManager.ParseSessionToken = "";
                NetAsyncGameManager.ParseServerUrl = oldUrl;
                World.Finalize();
            }
        }

        [Fact]
        public void PacketsSentFromAJoinedMachineReachTheHostWithTheirValues()
        {
            Guide.ShowSignIn(1, false);
            SignedInGamer gamer = Gamer.SignedInGamers[PlayerIndex.One];

            NetworkSessionProperties props = new NetworkSessionProperties();
            props[0] = 4711;
            using (NetworkSession host = NetworkSession.Create(NetworkSessionType.SystemLink, new[] { gamer }, 2, 0, props))
            {
                NetworkSessionProperties other = new NetworkSessionProperties();
                other[0] = 4712;
                using (AvailableNetworkSessionCollection none = NetworkSession.Find(NetworkSessionType.SystemLink, new[] { gamer }, other))
                    Assert.Empty(none);

                NetworkSessionProperties search = new NetworkSessionProperties();
                search[0] = 4711;
                AvailableNetworkSession found;
                using (AvailableNetworkSessionCollection sessions = NetworkSession.Find(NetworkSessionType.SystemLink, new[] { gamer }, search))
                {
                    Assert.Single(sessions);
                    found = sessions[0];
                }

                using (NetworkSession client = NetworkSession.EndJoin(NetworkSession.BeginJoin(found, null, null)))
                {
                    Assert.True(host.IsHost);
                    Assert.False(client.IsHost);
                    Assert.Equal(2, host.AllGamers.Count);
                    Assert.Single(client.RemoteGamers);

                    // The session is full now, so it is no longer offered.
                    using (AvailableNetworkSessionCollection full = NetworkSession.Find(NetworkSessionType.SystemLink, new[] { gamer }, search))
                        Assert.Empty(full);

                    PacketWriter writer = new PacketWriter();
                    writer.Write((byte)9);
                    writer.Write(-123456);
                    writer.Write(3.5f);
                    writer.Write("skull");
                    writer.Write(true);
                    writer.Write(ulong.MaxValue);
                    client.LocalGamers[0].SendData(writer, SendDataOptions.ReliableInOrder, client.Host);
                    Assert.Equal(0, writer.Length);

                    LocalNetworkGamer receiver = host.LocalGamers[0];
                    Assert.True(receiver.IsDataAvailable);
                    PacketReader reader = new PacketReader();
                    NetworkGamer sender;
                    receiver.ReceiveData(reader, out sender);

                    Assert.False(sender.IsLocal);
                    Assert.Equal(client.LocalGamers[0].Id, sender.Id);
                    Assert.Equal(9, reader.ReadByte());
                    Assert.Equal(-123456, reader.ReadInt32());
                    Assert.Equal(3.5f, reader.ReadSingle());
                    Assert.Equal("skull", reader.ReadString());
                    Assert.True(reader.ReadBoolean());
                    Assert.Equal(ulong.MaxValue, reader.ReadUInt64());
                    Assert.Equal(reader.Length, reader.Position);
                    Assert.False(receiver.IsDataAvailable);
                    Assert.False(client.LocalGamers[0].IsDataAvailable);
                }
            }
        }

        /// <summary>
        /// Async action packets are read into one shared packet: a typhoon that hit no one,
        /// read after one that hit a unit, carries no targets.
        /// </summary>
        [Fact]
        public void ActionPacketReadAfterOneWithTargetsHasOnlyItsOwnTargets()
        {
            World.Finalize();
            NetPkt_UnitAction pkt = NetPkt_UnitAction.Instance;
            pkt.Data = TBSNetPacket.DataType.Async;
            pkt.m_action = (byte)UnitAction.Types.TYPHOON;
            NetPkt_UnitAction.AncillaryTargetState hit = new NetPkt_UnitAction.AncillaryTargetState();
            hit.Health = 2;
            pkt.m_aoeTargets = new List<NetPkt_UnitAction.AncillaryTargetState> { hit };
            MemoryStream withTarget = new MemoryStream();
            pkt.Write(new BinaryWriter(withTarget));
            pkt.m_aoeTargets = null;
            MemoryStream noTarget = new MemoryStream();
            pkt.Write(new BinaryWriter(noTarget));

            withTarget.Position = 0;
            Assert.Equal(2, Assert.Single(((NetPkt_UnitAction)TBSNetPacket.ReadAsync(new BinaryReader(withTarget))).m_aoeTargets).Health);
            noTarget.Position = 0;
            Assert.Empty(((NetPkt_UnitAction)TBSNetPacket.ReadAsync(new BinaryReader(noTarget))).m_aoeTargets);
            World.Finalize();
        }
    }
}
