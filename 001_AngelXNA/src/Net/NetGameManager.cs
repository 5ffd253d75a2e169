/*
 * Extends the game manager with a multiplayer session. Each Update pumps the session and hands
 * received packets to ApplyPacket. ApplyPacket offers each remote packet first to the current
 * screen, then to the overridable HandleNetData, rewinding the reader between the two. Outgoing
 * packets are serialized into one shared PacketWriter and sent reliably in order, either to
 * everyone, to one gamer, or once per remote machine. The class also hands out network IDs by
 * scanning current-page actors for the highest ID in use, and draws a session overlay when the NET
 * debug channel is on.
 */
using System;
using System.Linq;
using AngelXNA.Infrastructure;
using AngelXNA.Infrastructure.Logging;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;

namespace AngelXNA.Net
{
    public class NetGameManager : GameManager
    {
        private NetworkSession m_netSession;
        public NetworkSession NetworkSession
        {
            get { return m_netSession; }
            // Assigning a different session, including null from Disconnect, restarts ID numbering
            // at 1; assigning the same session again keeps the counter.
            set { if (m_netSession != value) { m_netSession = value; m_netID = 1; } }
        }

        /// <summary>
        /// Passed to the sign-in prompt as the number of local players it may sign in.
        /// </summary>
        private int m_maxLocalPlayers = 1;
        public int MaxLocalPlayers
        {
            get { return m_maxLocalPlayers; }
            set { m_maxLocalPlayers = value; }
        }

        // Packets
        public enum PacketTypeClone
        {
            /// <summary>
            /// Members take values from 0 in declaration order. ApplyPacket casts a peeked value to
            /// this type to name the packet in its log call, so reordering changes those names.
            /// </summary>
            JOINGAME_INIT,
            JOINGAME_PLAYER_SELECT,
            JOINGAME_ADD_LOCAL_PLAYER,
            JOINGAME_REMOVE_LOCAL_PLAYER,
            JOINGAME_INPROGRESS,
            START_MAP,
            START_PLAYER_LOADED,
            START_ALL_READY,
            UNIT_FALL,
            UNIT_MOVE,
            UNIT_SELECT,
            UNIT_ACTION,
            UNIT_ACTION_ATTACK,
            UNIT_SPAWN,
            UNIT_THORNDAMAGE,
            BLDG_OCCUPIED,
            ITEM_STATE,
            UNIT_STATE,
            BLDG_STATE,
            SKULL_STATE,
            SKULL_CREATE,
            ORDER_ISSUE,
            END_TURN,
            WEATHER_RAIN,
            ALLIANCE_OFFER,
            ALLIANCE_REJECT,
            ALLIANCE_ACCEPT,
            ALLIANCE_BREAK,
            GAME_MODE,
            BLOCK_VOICE,
            UNIT_ACTION_STOP
        };

        /// <summary>
        /// Next network ID to hand out. It starts at 1 and is reset by ResetNetID or by a session
        /// change.
        /// </summary>
        int m_netID = 1;

        /// <summary>
        /// One reader and one writer are reused for every packet rather than created per call.
        /// </summary>
        private PacketReader m_pktReader = new PacketReader();
        private PacketWriter m_pktWriter = new PacketWriter();
        
        public NetGameManager()
        {
        }

        public override bool SignIn()
        {
            // Returns at once when already signed in online; otherwise shows the platform sign-in
            // prompt and reports whether a profile is online afterwards.
            if (IsProfileSignedInOnline())
                return true;

            Util.Platform.Instance.ShowSignIn(m_maxLocalPlayers, false);

            return IsProfileSignedInOnline();
        }

        public override void Update(GameTime aTime)
        {
            // Drawn before the session updates, so the overlay shows the state from before this
            // frame's network work.
            DebugDisplay();

            if (NetworkSession != null)
            {
                try
                {
                    // Errors from the session update are swallowed so a network fault does not
                    // stop the frame; base.Update still runs.
                    NetworkSession.Update();
                }
                catch
                { }

                try
                {
                    // Received packets are delivered through ApplyPacket; a failure is logged and
                    // the rest of the frame continues.
                    LocalNetworkGamer.ReceiveSteamData(NetworkSession, m_pktReader,
                                            (gamer, sender, reader) => ApplyPacket(gamer, sender, reader));                          
                }
                catch (System.Exception exc)
                {
                    WebRequester.LogException(exc);
                }
            }

            base.Update(aTime);
        }

        private void ReadIncomingPackets(LocalNetworkGamer gamer)
        {
            // Drains every queued packet for this gamer in one call.
            while (gamer.IsDataAvailable)
            {
                NetworkGamer sender;

                // Read a single packet from the network.
                gamer.ReceiveData(m_pktReader, out sender);

                // Discard packets sent by local gamers: we already know their state!
                if (!sender.IsLocal)
                {
                    // Saved so that a screen which reads part of the packet and then declines it
                    // can be rewound for HandleNetData.
                    int streamPosition = m_pktReader.Position;

                    // Let the screen have a chance
                    bool handled = false;
                    if (GetCurrentScreen() != null)
                    {
                        handled = GetCurrentScreen().HandleNetData(gamer, m_pktReader, sender);

                        // Reset the reader
                        if (!handled)
                        {
                            m_pktReader.Position = streamPosition;
                        }
                    }

                    // If the screen didn't handle it, let us handle it
                    if (!handled)
                    {
                        handled = HandleNetData(gamer, m_pktReader, sender);
                    }
                }
            }
        }

        public void ApplyPacket(LocalNetworkGamer gamer, NetworkGamer sender, PacketReader reader)
        {
            // The type is only peeked for the log line. Peeking does not advance the stream, so
            // handlers see the packet from its start.
            int id = m_pktReader.PeekChar();
            NetLog(null, "Receive", "", sender.ToString() + "," + ((PacketTypeClone)id).ToString());

            // Packets from local gamers are ignored because their state is already known here.
            if (sender.IsLocal)
                return;

            int streamPosition = reader.Position;

            // The current screen gets first refusal. If it declines, the reader is rewound and the
            // manager's own handler tries.
            bool handled = false;
            if (GetCurrentScreen() != null)
            {
                handled = GetCurrentScreen().HandleNetData(gamer, reader, sender);

                // Reset the reader
                if (!handled)
                {
                    reader.Position = streamPosition;
                }
            }

            if (!handled)
            {
                handled = HandleNetData(gamer, reader, sender);
            }
        }

        /// <summary>
        /// Handles nothing by default; subclasses override it and return true when they consume the
        /// packet.
        /// </summary>
        protected virtual bool HandleNetData(NetworkGamer receiver, PacketReader reader, NetworkGamer sender)
        {
            return false;
        }

        public void SendAll(NetGamePacket pkt)
        {
            // Does nothing without a session, without a local gamer, or for a null packet;
            // otherwise the first local gamer sends to all.
            if (NetworkSession == null || NetworkSession.LocalGamers.Count <= 0 || pkt == null)
                return;
            NetLog(pkt, "SendAll", "", "");
            
            try
            {
                pkt.Write(m_pktWriter);
                NetworkSession.LocalGamers[0].SendData(m_pktWriter, SendDataOptions.ReliableInOrder);
            }
            catch (System.Exception exc)
            {
                // Write and send failures are logged, with the inner exception's message when
                // there is one.
                Log.Instance.Log("Failed to write! Exception: \n" + exc.Message + "\n" + (exc.InnerException == null ? "" : exc.InnerException.Message));
            }
        }

        public void SendMachines(NetGamePacket pkt)
        {
            if (NetworkSession == null || NetworkSession.LocalGamers.Count <= 0 || pkt == null)
                return;
            try
            {
                NetLog(pkt, "SendMachines", "", "");
                // Tracks up to four distinct remote machines, so a machine hosting several gamers
                // is sent the packet once, to its first listed gamer. Example: with gamers A and B
                // on one machine and C on another, the packet goes to A and C.
                NetworkMachine m1 = null;
                NetworkMachine m2 = null;
                NetworkMachine m3 = null;
                NetworkMachine m4 = null;
                for (var i = 0; i < World.Instance.NetworkSession.RemoteGamers.Count; ++i)
                {
                    NetworkGamer og = World.Instance.NetworkSession.RemoteGamers[i];
                    if (og != null && og.Machine != m1 && og.Machine != m2 && og.Machine != m3 && og.Machine != m4)
                    {
                        if (m1 == null)
                            m1 = og.Machine;
                        else if (m2 == null)
                            m2 = og.Machine;
                        else if (m3 == null)
                            m3 = og.Machine;
                        else if (m4 == null)
                            m4 = og.Machine;

                        // The packet is serialized again for each recipient machine, and the
                        // writer is flushed after each send.
                        pkt.Write(m_pktWriter);
                        NetworkSession.LocalGamers[0].SendData(m_pktWriter, SendDataOptions.ReliableInOrder, og);
                        m_pktWriter.Flush();
                    }
                }
            }
            catch
            {
            }
        }

        public void Send(NetworkGamer sendTo, NetGamePacket pkt)
        {
            // Sends from the first local gamer to one remote gamer, reliably in order; failures
            // are ignored silently.
            if (NetworkSession == null || NetworkSession.LocalGamers.Count <= 0 || pkt == null) return;
            
            NetLog(pkt, "Send", sendTo.ToString(), "");

            try
            {
                pkt.Write(m_pktWriter);
                NetworkSession.LocalGamers[0].SendData(m_pktWriter, SendDataOptions.ReliableInOrder, sendTo);
                m_pktWriter.Flush();
            }
            catch
            {
            }
        }

        public void NetLog(NetGamePacket pkt, string callingFunc, string sendTo, string sendFrom)
        {
        }

        public void Send(NetworkGamer sendTo, NetGamePacket pkt, LocalNetworkGamer sendFrom)
        {
            // Sends from the given local gamer instead of the first one, so LocalGamers is not
            // consulted.
            if (NetworkSession == null || sendFrom == null || pkt == null) return;

            NetLog(pkt, "Send", sendTo.ToString(), sendFrom.ToString());

            try
            {
                pkt.Write(m_pktWriter);
                sendFrom.SendData(m_pktWriter, SendDataOptions.ReliableInOrder, sendTo);
                m_pktWriter.Flush();
            }
            catch
            {
            }
        }

        // Network Session Callbacks
        public virtual void HookUpNetworkSessionEvents(NetworkSession session)
        {
        }

        /// <summary>
        /// Disposes the session, ignoring dispose errors, then clears it through the property,
        /// which also resets the network ID counter to 1.
        /// </summary>
        public void Disconnect()
        {
            if (NetworkSession != null)
            {
                try
                {
                    NetworkSession.Dispose();
                }
                catch
                { }
                NetworkSession = null;
            }
        }

        /// <summary>
        /// Null when there is no session.
        /// </summary>
        public NetworkGamer GetHost()
        {
            if (NetworkSession == null) return null;
            return NetworkSession.Host;
        }

        /// <summary>
        /// False rather than an exception when there is no session.
        /// </summary>
        public bool IsHost
        {
            get
            {
                return NetworkSession == null ? false : NetworkSession.IsHost;
            }
        }

        /// <summary>
        /// Recomputes the counter from the actors, then returns it and advances it by one. Example:
        /// actors with IDs 3 and 7 set it to 8, so 8 is returned and the counter becomes 9.
        /// UpdateNetID overwrites the counter whenever a net object exists, so later calls move
        /// past an ID only once an actor carrying it is on the current page.
        /// </summary>
        public int GetNextNetID()
        {
            UpdateNetID();
            return m_netID++;
        }

        public void ResetNetID()
        {
            m_netID = 1;
        }

        /// <summary>
        /// Sets the counter to one above the highest NetID among current-page actors, even when
        /// that is lower than its present value. With no map, no page or no net objects, the
        /// counter is left as it is.
        /// </summary>
        public void UpdateNetID()
        {
            if (Level.Map.Instance == null || Level.Map.Instance.CurrentPage == null)
                return;
            
            int maxID = -1;
            for (int i = 0; i < Level.Map.Instance.CurrentPage.AllActors.Count; i++)
            {
                INetGameObject obj2 = Level.Map.Instance.CurrentPage.AllActors[i] as INetGameObject;
                if (obj2 != null)
                {
                    if (obj2.NetID > maxID)
                        maxID = obj2.NetID;
                }
            }

            if (maxID >= 0)
                m_netID = maxID + 1;
        }

        /// <summary>
        /// Linear search of the current page's actors. Returns the first actor with a matching
        /// NetID, or null when none match or there is no page.
        /// </summary>
        public INetGameObject FindNetGameObj(int id)
        {
            if (Level.Map.Instance.CurrentPage == null) return null;

            for (int i = 0; i < Level.Map.Instance.CurrentPage.AllActors.Count; i++)
            {
                INetGameObject obj2 = Level.Map.Instance.CurrentPage.AllActors[i] as INetGameObject;
                if (obj2 != null)
                {
                    if (obj2.NetID == id)
                        return obj2;
                }
            }

            return null;
        }

        /// <summary>
        /// Draws only while the overlay's NET channel is enabled. Screen positions are converted to
        /// world space for DrawText2D, with rows 20 pixels apart counted up from the bottom of the
        /// window.
        /// </summary>
        private void DebugDisplay()
        {
            if (!Util.Overlay.Instance.IsChannelEnabled(Util.Overlay.Channel.NET))
                return;

            Vector2 lineOffset = World.Instance.Camera.ScreenToWorld(50, World.Instance.Camera.WindowHeight - 140);

            if (NetworkSession == null)
                Util.Overlay.Instance.DrawText2D(lineOffset, "No network session", Color.Yellow);
            else
            {

                Util.Overlay.Instance.DrawText2D(lineOffset, "Network session connected", Color.Yellow);

                // Show all gamers
                String gamers = "";
                // Builds a comma-separated list of Id:Gamertag pairs.
                foreach (NetworkGamer gamer in NetworkSession.AllGamers)
                {
                    if (gamers.Length > 0)
                        gamers += ", ";
                    gamers += gamer.Id + ":" + gamer.Gamertag;
                }

                lineOffset = World.Instance.Camera.ScreenToWorld(50, World.Instance.Camera.WindowHeight - 120);
                Util.Overlay.Instance.DrawText2D(lineOffset, "SessionState: " + NetworkSession.SessionState, Color.Yellow);

                lineOffset = World.Instance.Camera.ScreenToWorld(50, World.Instance.Camera.WindowHeight - 100);
                Util.Overlay.Instance.DrawText2D(lineOffset, "Gamers: " + gamers, Color.Yellow);

                if (NetworkSession.Host != null)
                {
                    lineOffset = World.Instance.Camera.ScreenToWorld(50, World.Instance.Camera.WindowHeight - 80);
                    Util.Overlay.Instance.DrawText2D(lineOffset, "Host: " + NetworkSession.Host.Gamertag, Color.Yellow);
                }
            }

            // Labels each networked actor at its own world position with its name and NetID, in a
            // small font.
            if (Level.Map.Instance.CurrentPage != null)
            {
                for (int i = 0; i < Level.Map.Instance.CurrentPage.AllActors.Count; ++i)
                {
                    Actors.Actor actor = Level.Map.Instance.CurrentPage.AllActors[i];
                    INetGameObject netObj = actor as INetGameObject;
                    if (netObj != null)
                    {
                        lineOffset = World.Instance.Camera.ScreenToWorld(80, World.Instance.Camera.WindowHeight - 80);
                        Util.Overlay.Instance.DrawText2D(actor.Position, actor.Name + ": " + netObj.NetID, Color.White, "ConsoleSmall");
                    }
                }
            }
        }
    }
}
