using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;

using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.Messaging;
using AngelXNA.Net;

namespace TBS
{
    /// <summary>
    /// The turn log of an async game. While the local player takes a turn, what happens is
    /// recorded as packets with the time they happened. At the end of the turn the game is saved
    /// for this player and the recorded turn is sent as a message of the session. When the game
    /// is opened again, the saved game is loaded and the turns the others took since are played
    /// back from their messages, at the pace they were played.
    /// </summary>
    public class AsyncTurnLog : IMessageListener
    {
        public enum SendTurnState
        {
            /// <summary>
            /// No turn is being sent: the game is being played.
            /// </summary>
            Playing,
            Sending,
            Success,
            Failure_Connectivity,
            Failure_OutOfSync,
        }

        /// <summary>
        /// Seconds the playback waits after the last packet, so the last action can play out.
        /// </summary>
        public const float PLAYBACK_END_DELAY = 1.0f;

        public const string MSG_SEND_RETRY = "AsyncTurnSendRetry";

        private static AsyncTurnLog s_instance;

        public static AsyncTurnLog Instance
        {
            get
            {
                if (s_instance == null)
                    s_instance = new AsyncTurnLog();
                return s_instance;
            }
        }

        /// <summary>
        /// One recorded packet: when it happened in the turn, and its bytes.
        /// </summary>
        public struct RecordedPacket
        {
            public float m_time;
            public byte[] m_data;
        }

        private struct EndState
        {
            public Vector2 m_pos;
            public byte m_health;
        }

        private AsyncGameSession m_session;
        private bool m_bInGame;
        private bool m_bRecording;
        private float m_recordStart;
        private Dictionary<Unit, Vector2> m_unitPositions = new Dictionary<Unit, Vector2>();
        private UnitAction m_recordedAction;
        private int m_recordedActionIndex;
        private List<RecordedPacket> m_recorded = new List<RecordedPacket>();

        private List<RecordedPacket> m_playback = new List<RecordedPacket>();
        private int m_playbackIndex;
        private float m_playbackTime;
        private float m_playbackEndTimer;
        private bool m_bPlaying;
        private Dictionary<Actor, EndState> m_endStates = new Dictionary<Actor, EndState>();
        private List<TBSPlayer> m_seatPlayers = new List<TBSPlayer>();

        private SendTurnState m_sendState = SendTurnState.Playing;
        private bool m_bNeedsTurnSend;
        private AsyncGameMessage m_pendingMessage;
        private int m_round;

        public AsyncTurnLog()
        {
            Switchboard.Instance.Subscribe(MSG_SEND_RETRY, this);
        }

        #region State

        public AsyncGameSession Session
        {
            get { return m_session; }
        }

        public bool IsInGame
        {
            get { return m_bInGame && m_session != null; }
        }

        public bool IsRecording
        {
            get { return m_bRecording; }
        }

        /// <summary>
        /// True while the turns of the others are played back.
        /// </summary>
        public bool IsPlaying
        {
            get { return m_bPlaying; }
        }

        /// <summary>
        /// True while what is on screen is a playback, not the local player's game.
        /// </summary>
        public bool HasTurnPlayback
        {
            get { return m_bPlaying; }
        }

        public SendTurnState SendingTurn
        {
            get { return m_sendState; }
        }

        /// <summary>
        /// The local turn is over and goes out (or has gone out): the level goes back to the game
        /// list.
        /// </summary>
        public bool NeedsTurnSend
        {
            get { return m_bNeedsTurnSend; }
        }

        /// <summary>
        /// Set when the game could not be saved, so the session must not be told of a turn.
        /// </summary>
        public bool ErrorMapSaveNoSessionUpdate { get; set; }

        public IList<RecordedPacket> RecordedPackets
        {
            get { return m_recorded; }
        }

        public void SendTurnStateReset()
        {
            m_sendState = SendTurnState.Playing;
        }

        public AsyncPlayer GetLocalAsyncPlayer()
        {
            if (m_session == null)
                return null;
            return m_session.GetPlayerByXuid(AsyncGameList.Instance.Xuid);
        }

        public UnitOwner GetLocalUnitOwner()
        {
            TBSPlayer player = TBSPlayerList.Instance.GetFirstLocalPlayer();
            return player != null ? player.UnitOwner : null;
        }

        private TBSAsyncBlob_StartGame GetStartData()
        {
            return m_session != null ? m_session.CustomData as TBSAsyncBlob_StartGame : null;
        }

        /// <summary>
        /// The round the local player has played to.
        /// </summary>
        public int GetPlayerRound()
        {
            TBSAsyncBlob_StartGame data = GetStartData();
            AsyncPlayer me = GetLocalAsyncPlayer();
            if (data == null || me == null)
                return -1;
            return data.GetPlayerRound(me);
        }

        #endregion

        #region Game

        /// <summary>
        /// The game list opens a session: the turns the others took since the local player's
        /// last turn are taken for playback.
        /// </summary>
        public void InitGame(AsyncGameSession session)
        {
            m_session = session;
            m_bInGame = false;
            m_bRecording = false;
            m_bPlaying = false;
            m_recorded.Clear();
            m_playback.Clear();
            m_endStates.Clear();
            m_sendState = SendTurnState.Playing;
            m_bNeedsTurnSend = false;
            ErrorMapSaveNoSessionUpdate = false;
            RemoveSeatPlayers();

            if (session == null)
                return;
            AddSeatPlayers(session);
            if (session.LastMessages == null)
                return;

            List<AsyncGameMessage> messages = new List<AsyncGameMessage>(session.LastMessages);
            messages.Sort(AsyncMessageComparer.Instance);
            m_playback.AddRange(CollectPlayback(messages, AsyncGameList.Instance.Xuid));
        }

        /// <summary>
        /// The level seats the confirmed players of the player list and gives the other armies to
        /// AIs: the game's other players and its open seats join the list as confirmed players
        /// with their army and team from the start data, in seat order.
        /// </summary>
        private void AddSeatPlayers(AsyncGameSession session)
        {
            TBSAsyncBlob_StartGame data = GetStartData();
            if (data == null)
                return;
            for (int seat = 0; seat < session.MaxPlayers; ++seat)
            {
                AsyncPlayer p = session.GetPlayerBySeatIndex(seat);
                if (p != null && p == GetLocalAsyncPlayer())
                    continue;
                if (p == null)
                {
                    p = new AsyncPlayer();
                    p.SeatIndex = seat;
                }
                TBSPlayer player = new TBSPlayer();
                player.Name = p.Gamertag;
                TBSPlayerList.Instance.AddInvalidPlayer(player);
                player.State = TBSPlayer.PlayerState.CONFIRMED;
                player.Army = data.GetPlayerArmy(p);
                player.Team = data.GetPlayerTeam(p);
                m_seatPlayers.Add(player);
            }
            TBSPlayerList.Instance.SortAsyncPlayers();
        }

        private void RemoveSeatPlayers()
        {
            foreach (TBSPlayer player in m_seatPlayers)
                TBSPlayerList.Instance.RemovePlayer(player);
            m_seatPlayers.Clear();
        }

        /// <summary>
        /// The packets of the turns sent by others after the last turn of the local player.
        /// </summary>
        public static List<RecordedPacket> CollectPlayback(List<AsyncGameMessage> sortedMessages, ulong localXuid)
        {
            int lastOwn = -1;
            for (int i = 0; i < sortedMessages.Count; ++i)
            {
                if (sortedMessages[i] != null && sortedMessages[i].SenderXUID == localXuid)
                    lastOwn = i;
            }

            List<RecordedPacket> packets = new List<RecordedPacket>();
            float timeBase = 0.0f;
            for (int i = lastOwn + 1; i < sortedMessages.Count; ++i)
            {
                AsyncGameMessage msg = sortedMessages[i];
                if (msg == null || msg.SenderXUID == localXuid)
                    continue;
                byte[] data = GetTurnData(msg);
                if (data == null)
                    continue;
                List<RecordedPacket> turn = ReadTurn(data);
                float turnEnd = 0.0f;
                foreach (RecordedPacket p in turn)
                {
                    RecordedPacket shifted = p;
                    shifted.m_time += timeBase;
                    packets.Add(shifted);
                    turnEnd = Math.Max(turnEnd, p.m_time);
                }
                // Turns play one after the other.
                timeBase += turnEnd + PLAYBACK_END_DELAY;
            }
            return packets;
        }

        private static byte[] GetTurnData(AsyncGameMessage msg)
        {
            TBSAsyncBlob_TurnData blob = msg.Data as TBSAsyncBlob_TurnData;
            if (blob == null && !string.IsNullOrEmpty(msg.DataString))
            {
                blob = new TBSAsyncBlob_TurnData();
                try
                {
                    blob.ReadJSON(msg.DataString);
                }
                catch (FormatException)
                {
                    return null;
                }
            }
            return blob != null ? blob.Data : null;
        }

        /// <summary>
        /// The map is loaded: playback of the others' turns starts, or the local turn.
        /// </summary>
        public void StartGame()
        {
            m_bInGame = true;
            m_playbackIndex = 0;
            m_playbackTime = 0.0f;
            m_playbackEndTimer = PLAYBACK_END_DELAY;
            m_bPlaying = m_playback.Count > 0;
            // Rounds count on from the loaded map's, which a player's round is checked against.
            m_round = ((ScreenPlayLevel)World.Instance.GameManager.GetScreen("PlayMap")).RoundNum;
        }

        /// <summary>
        /// The level is left; a restart keeps the game's players.
        /// </summary>
        public void EndGame()
        {
            m_bInGame = false;
            m_bRecording = false;
            m_bPlaying = false;
            m_playback.Clear();
            m_endStates.Clear();
            if (!ScreenPlayLevel.IsRestartingMap)
                RemoveSeatPlayers();
        }

        /// <summary>
        /// The local player restarts the turn: what was recorded of it is dropped.
        /// </summary>
        public void RestartMap()
        {
            m_recorded.Clear();
            m_recordStart = World.Instance.GetElapsedSeconds();
            m_endStates.Clear();
        }

        public void StartRound()
        {
            ++m_round;
        }

        public void EndRound()
        {
            if (!m_bRecording)
                return;
            TBSAsyncBlob_StartGame data = GetStartData();
            AsyncPlayer me = GetLocalAsyncPlayer();
            if (data != null && me != null)
                data.SetPlayerRound(me, m_round);
        }

        /// <summary>
        /// The local player's turn is recorded; the others' turns were played back.
        /// </summary>
        public void StartTurn(UnitOwner owner)
        {
            if (!IsInGame || owner == null || owner != GetLocalUnitOwner())
                return;
            // The turns played back lead up to the local player's.
            if (m_bPlaying && m_playbackIndex >= m_playback.Count)
                StopPlayback();
            if (!m_bPlaying && !m_bRecording)
            {
                m_bRecording = true;
                m_recordStart = World.Instance.GetElapsedSeconds();
                m_recorded.Clear();
                m_unitPositions.Clear();
                RecordMoves(false);
            }
        }

        /// <summary>
        /// The turn moved on to nextOwner. When the local player's recorded turn is over and
        /// another human is next, the turn is sent and the game suspends (true).
        /// </summary>
        public bool EndTurn(UnitOwner nextOwner)
        {
            if (!IsInGame || !m_bRecording || nextOwner == null)
                return false;
            // The turn's end is logged as an empty packet; played back, it ends that turn.
            RecordMoves(true);
            Record(new byte[0]);
            if (nextOwner == GetLocalUnitOwner() || nextOwner is UnitOwner_AI)
                return false;

            m_bRecording = false;
            SendTurn(false);
            World.Instance.GameManager.AddDialog(DialogAsyncTurnComplete.Create(false));
            return true;
        }

        /// <summary>
        /// The game is over for the local player: the last turn goes out with it. A turn EndTurn
        /// has just sent suspends the level the same way; the game goes on.
        /// </summary>
        public void FinishGame()
        {
            if (!IsInGame || m_sendState != SendTurnState.Playing)
                return;
            TBSAsyncBlob_StartGame data = GetStartData();
            AsyncPlayer me = GetLocalAsyncPlayer();
            if (data != null && me != null)
                data.SetPlayerState(me, TBSAsyncBlob_StartGame.PlayerState.Finished);
            m_bRecording = false;
            SendTurn(true);
            World.Instance.GameManager.AddDialog(DialogAsyncTurnComplete.Create(true));
        }

        #endregion

        #region Recording

        public void RecordPacket(TBSNetPacket pkt)
        {
            RecordPacket(pkt, false);
        }

        /// <summary>
        /// Adds a packet to the local turn. bNow places it at the start of the current moment
        /// of the turn even while no time has passed since the last packet.
        /// </summary>
        public void RecordPacket(TBSNetPacket pkt, bool bNow)
        {
            if (!m_bRecording || pkt == null)
                return;
            TBSNetPacket.DataType oldData = pkt.Data;
            pkt.Data = TBSNetPacket.DataType.Async;
            Record(WritePacket(pkt));
            pkt.Data = oldData;
        }

        /// <summary>
        /// Packet data recorded at the time since the turn started.
        /// </summary>
        private void Record(byte[] data)
        {
            RecordedPacket r = new RecordedPacket();
            r.m_time = World.Instance.GetElapsedSeconds() - m_recordStart;
            r.m_data = data;
            m_recorded.Add(r);
        }

        private static byte[] WritePacket(TBSNetPacket pkt)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                BinaryWriter w = new BinaryWriter(ms);
                pkt.Write(w);
                w.Flush();
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Actions are recorded as they start, after the moves that led up to them.
        /// </summary>
        public void StartAction(UnitAction action)
        {
            if (action == null || !m_bRecording)
                return;
            RecordMoves(true);
            RecordPacket(action.CreateNetPacket(), true);
            m_recordedAction = action;
            m_recordedActionIndex = m_recorded.Count - 1;
        }

        /// <summary>
        /// The recorded action is over: its packet takes where its target ended up, and its health
        /// (254: it fell), which the playback gives the target.
        /// </summary>
        public void EndAction(UnitAction action)
        {
            Unit target = action.TargetUnit;
            if (action != m_recordedAction || !m_bRecording || target == null || m_recordedActionIndex >= m_recorded.Count)
                return;
            m_recordedAction = null;
            RecordedPacket r = m_recorded[m_recordedActionIndex];
            NetPkt_UnitAction pkt;
            using (MemoryStream ms = new MemoryStream(r.m_data))
                pkt = TBSNetPacket.ReadAsync(new BinaryReader(ms)) as NetPkt_UnitAction;
            if (pkt == null || !pkt.UseEndState())
                return;
            pkt.m_targetEndPos = target.Position;
            pkt.m_targetEndHealth = target.FellToDeath || target.GetMode() == Unit.Modes.FALLING
                ? NetPkt_UnitAction.TARGET_FALL : (byte)Math.Max(0, Math.Min(253, target.Health));
            r.m_data = WritePacket(pkt);
            m_recorded[m_recordedActionIndex] = r;
        }

        /// <summary>
        /// The local units that stand elsewhere than last noted are noted, and with bRecord
        /// their moves there are recorded.
        /// </summary>
        private void RecordMoves(bool bRecord)
        {
            UnitOwner local = GetLocalUnitOwner();
            if (local == null)
                return;
            foreach (Unit u in local.AliveUnits)
            {
                Vector2 pos;
                if (m_unitPositions.TryGetValue(u, out pos) && pos == u.Position)
                    continue;
                m_unitPositions[u] = u.Position;
                if (bRecord)
                    RecordPacket(NetPkt_UnitMove.Create(u, false));
            }
        }

        /// <summary>
        /// A turn as bytes: count, then per packet its time, length and bytes.
        /// </summary>
        public static byte[] WriteTurn(IList<RecordedPacket> packets)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                BinaryWriter w = new BinaryWriter(ms);
                w.Write(packets.Count);
                foreach (RecordedPacket p in packets)
                {
                    w.Write(p.m_time);
                    w.Write(p.m_data.Length);
                    w.Write(p.m_data);
                }
                w.Flush();
                return ms.ToArray();
            }
        }

        public static List<RecordedPacket> ReadTurn(byte[] data)
        {
            List<RecordedPacket> packets = new List<RecordedPacket>();
            if (data == null)
                return packets;
            using (MemoryStream ms = new MemoryStream(data))
            {
                BinaryReader r = new BinaryReader(ms);
                try
                {
                    int count = r.ReadInt32();
                    for (int i = 0; i < count; ++i)
                    {
                        RecordedPacket p = new RecordedPacket();
                        p.m_time = r.ReadSingle();
                        int len = r.ReadInt32();
                        p.m_data = r.ReadBytes(len);
                        if (p.m_data.Length != len)
                            break;
                        packets.Add(p);
                    }
                }
                catch (EndOfStreamException)
                {
                }
            }
            return packets;
        }

        #endregion

        #region Sending

        private void SendTurn(bool bGameOver)
        {
            m_bNeedsTurnSend = true;
            m_sendState = SendTurnState.Sending;

            AsyncPlayer me = GetLocalAsyncPlayer();
            if (m_session == null || me == null)
            {
                m_sendState = SendTurnState.Failure_OutOfSync;
                return;
            }

            // The game as it stands is this player's starting point next time.
            ScreenPlayLevel playLevel = World.Instance.GameManager.GetScreen("PlayMap") as ScreenPlayLevel;
            TBSGameManager gm = World.Instance.GameManager as TBSGameManager;
            if (playLevel != null && gm != null && !bGameOver)
            {
                // Saved as EndTurn leaves the map: the next turn has not started, so the turn
                // start after loading runs in full (heals, moves, actions), as it did for its player.
                ((TerritoryMap)AngelXNA.Level.Map.Instance.CurrentPage).TurnStatus = TerritoryMap.TurnStatusFlags.None;
                if (!playLevel.SaveAPTFile(gm.GetAsyncSaveFileName(m_session.SessionId, me.Xuid), 0, false))
                    ErrorMapSaveNoSessionUpdate = true;
            }

            TBSAsyncBlob_StartGame data = GetStartData();
            if (data != null)
            {
                UnitOwner local = GetLocalUnitOwner();
                if (local != null)
                    data.LastTurnMapPos = local.MapPlacement;
                data.SetPlayerSentMessages(me, data.GetPlayerSentMessages(me) + 1);
            }

            AsyncGameMessage msg = new AsyncGameMessage();
            msg.SessionId = m_session.SessionId;
            msg.SenderXUID = me.Xuid;
            msg.SequenceNumber = GetNextSequenceNumber(m_session);
            TBSAsyncBlob_TurnData turn = new TBSAsyncBlob_TurnData();
            turn.Data = WriteTurn(m_recorded);
            msg.Data = turn;
            m_pendingMessage = msg;

            Send();
        }

        public static int GetNextSequenceNumber(AsyncGameSession session)
        {
            int max = 0;
            if (session != null && session.LastMessages != null)
            {
                foreach (AsyncGameMessage m in session.LastMessages)
                {
                    if (m != null)
                        max = Math.Max(max, m.SequenceNumber);
                }
            }
            return max + 1;
        }

        private void Send()
        {
            NetAsyncGameManager mgr = World.Instance.GameManager as NetAsyncGameManager;
            if (mgr == null || m_pendingMessage == null)
            {
                m_sendState = SendTurnState.Failure_Connectivity;
                return;
            }

            AsyncGameSession session = m_session;
            AsyncGameMessage msg = m_pendingMessage;
            mgr.SendMessage(session, msg, delegate(bool bSent)
            {
                if (!bSent)
                {
                    m_sendState = SendTurnState.Failure_Connectivity;
                    return;
                }
                if (session.LastMessages != null)
                    session.LastMessages.Add(msg);
                if (ErrorMapSaveNoSessionUpdate)
                {
                    OnTurnSent();
                    return;
                }
                mgr.UpdateSession(session, delegate(AsyncGameSession updated)
                {
                    if (updated == null)
                    {
                        m_sendState = SendTurnState.Failure_Connectivity;
                        return;
                    }
                    AsyncGameList.Instance.UpdateSessionState(updated);
                    OnTurnSent();
                });
            });
        }

        private void OnTurnSent()
        {
            m_pendingMessage = null;
            m_sendState = SendTurnState.Success;
        }

        public void ReceiveMessage(Message message)
        {
            if (message.Name == MSG_SEND_RETRY && m_bNeedsTurnSend)
            {
                m_sendState = SendTurnState.Sending;
                Send();
                World.Instance.GameManager.AddDialog(DialogAsyncTurnComplete.Create(false));
            }
        }

        #endregion

        #region Playback

        public void Update(float dt)
        {
            if (!m_bPlaying)
                return;

            m_playbackTime += dt;
            while (m_playbackIndex < m_playback.Count && m_playback[m_playbackIndex].m_time <= m_playbackTime)
            {
                Dispatch(m_playback[m_playbackIndex].m_data);
                ++m_playbackIndex;
            }

            if (m_playbackIndex >= m_playback.Count)
            {
                m_playbackEndTimer -= dt;
                if (m_playbackEndTimer <= 0.0f)
                    StopPlayback();
            }
        }

        private void StopPlayback()
        {
            m_bPlaying = false;
            m_playback.Clear();
            m_endStates.Clear();
        }

        private void Dispatch(byte[] data)
        {
            if (data.Length == 0)
            {
                ScreenPlayLevel level = World.Instance.GameManager.GetScreen("PlayMap") as ScreenPlayLevel;
                UnitOwner owner = level != null ? level.GetCurrentPlayer() : null;
                if (owner != null)
                    owner.SetWantsEndTurn();
                return;
            }
            using (MemoryStream ms = new MemoryStream(data))
            {
                TBSNetPacket pkt;
                try
                {
                    pkt = TBSNetPacket.ReadAsync(new BinaryReader(ms));
                }
                catch (EndOfStreamException)
                {
                    return;
                }
                if (pkt == null)
                    return;
                NoteEndStates(pkt as NetPkt_UnitAction);
                // An action starts where the sender's unit stood: the move recorded with it is
                // finished at once, as an online action does (Unit.BlockRemoteMovement).
                Unit instigator = pkt is NetPkt_UnitAction ? TBSAsyncPacket.FindAsyncObjByDesignator(((NetPkt_UnitAction)pkt).m_unit) as Unit : null;
                if (instigator != null)
                    instigator.UpdateRemoteMovement(100000.0f);
                pkt.Dispatch();
            }
        }

        /// <summary>
        /// Where the targets of a played back action end up, as recorded.
        /// </summary>
        private void NoteEndStates(NetPkt_UnitAction action)
        {
            if (action == null || action.m_targetEndHealth == NetPkt_UnitAction.TARGET_INVALID)
                return;
            SetEndState(TBSAsyncPacket.FindAsyncObjByDesignator(action.m_target), action.m_targetEndPos, action.m_targetEndHealth);
            if (action.m_aoeTargets == null)
                return;
            foreach (NetPkt_UnitAction.AncillaryTargetState ts in action.m_aoeTargets)
                SetEndState(TBSAsyncPacket.FindAsyncObjByDesignator(ts.Target), ts.Position, ts.Health);
        }

        private void SetEndState(Actor a, Vector2 pos, byte health)
        {
            if (a == null)
                return;
            EndState s;
            s.m_pos = pos;
            s.m_health = health;
            m_endStates[a] = s;
        }

        /// <summary>
        /// Where the played back action left the actor; where it stands when none was recorded.
        /// </summary>
        public Vector2 GetRecordedActionEndPos(Actor a)
        {
            EndState s;
            if (a != null && m_endStates.TryGetValue(a, out s))
                return s.m_pos;
            return a != null ? a.Position : Vector2.Zero;
        }

        /// <summary>
        /// The health the played back action left the unit with (254: it fell); its health when
        /// none was recorded.
        /// </summary>
        public byte GetRecordedActionEndHealth(Unit u)
        {
            EndState s;
            if (u != null && m_endStates.TryGetValue(u, out s))
                return s.m_health;
            return u != null ? (byte)Math.Max(0, Math.Min(253, u.Health)) : (byte)0;
        }

        #endregion
    }
}
