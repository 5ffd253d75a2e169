/*
 * Adds one chat button for network games that also holds the chat log the chat dialog shows.
 * Messages enter the log through ReceiveChatMessage, SendChatMessage and ReadAsyncChat. A seen
 * count marks how many of them the player has read; while the log holds more, an idle button plays
 * its prompt animation. A send goes to the server's chat object in an async game, or to every peer
 * in a network game. Pressing the button or the chat key opens the chat dialog when no other
 * dialog is open.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.Input;
using AngelXNA.UI;

namespace TBS
{
    /// <summary>
    /// Opens the chat of a network game, and keeps its log. It pulses while messages are unread.
    /// </summary>
    public class MobileButton_OnlineChat : MobileButton
    {
        /// <summary>
        /// Created on the first read of Instance; the constructor is private, so this is the only
        /// copy.
        /// </summary>
        private static MobileButton_OnlineChat s_instance;

        public static MobileButton_OnlineChat Instance
        {
            get
            {
                if (s_instance == null)
                    s_instance = new MobileButton_OnlineChat();
                return s_instance;
            }
        }

        private MobileButton_OnlineChat()
        {
            m_clientDockOrientRight = ClientDockType.MiddleLeft;
            m_clientDockOrientLeft = ClientDockType.MiddleRight;
            ClientDock = m_clientDockOrientRight;
            ClientPosition = MobileButtonLayout.TopOfLeftEdge(BTN_COL_CHAT);
            OnRelease += new EventHandler<EventArgs>(Press);
            AddButtonStates("Chat");
        }

        /// <summary>
        /// One line of chat: the sender's name and the text.
        /// </summary>
        public class ChatEntry
        {
            public string m_userName;
            public string m_msg;

            public ChatEntry(string userName, string msg)
            {
                m_userName = userName;
                m_msg = msg;
            }
        }

        /// <summary>
        /// Entries in the order they were added; the first m_numSeen of them count as read.
        /// </summary>
        private List<ChatEntry> m_chatLog = new List<ChatEntry>();
        /// <summary>
        /// The number of log entries the player has seen; entries at this index and above are
        /// unread.
        /// </summary>
        private int m_numSeen;
        /// <summary>
        /// Server object holding the chat of the async game; null until the first message.
        /// </summary>
        private string m_asyncChatObjId;

        public List<ChatEntry> ChatLog
        {
            get { return m_chatLog; }
        }

        public bool HasUnseenMessages
        {
            // For example, 5 entries with m_numSeen at 3 means two unseen messages.
            get { return m_numSeen < m_chatLog.Count; }
        }

        protected override bool IsHidden()
        {
            // Hidden only when there is no level and the current screen is not the network army
            // select screen.
            return MobileButtonLayout.CurrentLevel == null && !(World.Instance.GameManager.GetCurrentScreen() is ScreenNetArmySelect);
        }

        public override void Update(GameTime aTime)
        {
            // UpdateState calls base.Update itself. The prompt starts only from idle, so it isn't
            // restarted every frame.
            UpdateState(aTime);
            if (Visible && HasUnseenMessages && m_animSM.IsInState("idle"))
                m_animSM.GoToState("prompt");
        }

        public void UpdateSeenMessages()
        {
            // After this, HasUnseenMessages is false until another message is added.
            m_numSeen = m_chatLog.Count;
        }

        public void ClearChatLog()
        {
            m_chatLog.Clear();
            m_numSeen = 0;
            // The log, the seen count and the chat object id are reset together, so the next async
            // send passes no object id.
            m_asyncChatObjId = null;
        }

        /// <summary>
        /// A message arrived from another player.
        /// </summary>
        public void ReceiveChatMessage(string userName, string msg)
        {
            // The count of seen messages is not moved, so the new entry counts as unread and
            // starts the prompt.
            m_chatLog.Add(new ChatEntry(userName, msg));
        }

        /// <summary>
        /// Logs the message and sends it: to the async game's chat on the server, or to the
        /// other machines of a network game.
        /// </summary>
        public void SendChatMessage(string userName, string msg)
        {
            m_chatLog.Add(new ChatEntry(userName, msg));
            // The player's own message counts as seen, and so does everything before it.
            m_numSeen = m_chatLog.Count;

            if (ScreenPlayLevel.IsAsyncGame)
            {
                AngelXNA.Net.NetAsyncGameManager mgr = World.Instance.GameManager as AngelXNA.Net.NetAsyncGameManager;
                AngelXNA.Net.AsyncGameSession session = AsyncTurnLog.Instance.Session;
                // Without an async manager or a session, the message stays only in the local log.
                if (mgr == null || session == null)
                    return;
                // The seat is found by the local Xuid; if no player matches, seat 0 is sent.
                AngelXNA.Net.AsyncPlayer me = session.GetPlayerByXuid(AsyncGameList.Instance.Xuid);
                mgr.SendChatMessage(m_asyncChatObjId, session.SessionId, me != null ? me.SeatIndex : 0, msg, delegate(string objId)
                {
                    // The server returns the chat object id, which is kept so later sends reuse
                    // it. An empty reply keeps the previous id.
                    if (!string.IsNullOrEmpty(objId))
                        m_asyncChatObjId = objId;
                });
            }
            else if (World.Instance.IsNetGame && World.Instance.NetGameManager != null)
            {
                // The single packet instance is filled with the name and text, then sent to all
                // machines.
                NetPkt_ChatMsg pkt = NetPkt_ChatMsg.Instance;
                pkt.m_playerName = userName;
                pkt.m_msg = msg;
                World.Instance.NetGameManager.SendAll(pkt);
            }
        }

        /// <summary>
        /// Fills the log from the chat object of an async game, as the server returns it.
        /// </summary>
        public void ReadAsyncChat(Dictionary<string, object> chat)
        {
            // A null reply leaves the log, the seen count and the id unchanged.
            if (chat == null)
                return;
            // If the value under objectId is not a string, the id becomes null.
            if (chat.ContainsKey("objectId"))
                m_asyncChatObjId = chat["objectId"] as string;
            List<object> messages = chat.ContainsKey("messages") ? chat["messages"] as List<object> : null;
            // Without a messages list, the old log is kept.
            if (messages == null)
                return;
            // The seen count is capped by the server's count. For example, 4 seen with 3 returned
            // gives 3.
            int numSeen = Math.Min(m_numSeen, messages.Count);
            m_chatLog.Clear();
            foreach (object o in messages)
            {
                Dictionary<string, object> m = o as Dictionary<string, object>;
                // Entries that are not dictionaries are skipped.
                if (m == null)
                    continue;
                // A missing userName or text becomes an empty string.
                m_chatLog.Add(new ChatEntry(m.ContainsKey("userName") ? m["userName"] as string : string.Empty,
                    m.ContainsKey("text") ? m["text"] as string : string.Empty));
            }
            m_numSeen = numSeen;
        }

        public void OnChatKeyDown(object o, Keys key)
        {
            OpenChat();
        }

        private void Press(object sender, EventArgs e)
        {
            OpenChat();
        }

        private void OpenChat()
        {
            // The dialog is added at once, and only when no other dialog is open.
            if (World.Instance.GameManager.GetCurrentDialog() == null)
                World.Instance.GameManager.AddDialog(DialogOnlineChat.Create());
        }

        private void UpdateState(GameTime aTime)
        {
            base.Update(aTime);
            if (IsHidden())
            {
                // A hidden button still in the Released state keeps its visibility for now.
                if (State != StateType.Released)
                    Visible = false;
                return;
            }
            Visible = true;
            // Pressed and Released are left as they are; every other state follows IsDisabled.
            if (State != StateType.Pressed && State != StateType.Released)
                State = IsDisabled() ? StateType.Disabled : StateType.Enabled;
        }
    }
}
