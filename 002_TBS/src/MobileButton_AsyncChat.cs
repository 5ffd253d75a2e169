/*
 * Adds one left-edge chat button, shown only in an async game with a current level. Pressing it or
 * the chat key asks the async game manager for the session's chat messages. While that request is
 * out, the button is disabled and further presses are ignored. The reply goes into the online chat
 * button's log, and then a chat dialog is queued.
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
    /// Opens the chat of an async game, after fetching it from the server.
    /// </summary>
    public class MobileButton_AsyncChat : MobileButton
    {
        private static MobileButton_AsyncChat s_instance;

        public static MobileButton_AsyncChat Instance
        {
            get
            {
                if (s_instance == null)
                    s_instance = new MobileButton_AsyncChat();
                return s_instance;
            }
        }

        private MobileButton_AsyncChat()
        {
            m_clientDockOrientRight = ClientDockType.MiddleLeft;
            m_clientDockOrientLeft = ClientDockType.MiddleRight;
            ClientDock = m_clientDockOrientRight;
            ClientPosition = MobileButtonLayout.TopOfLeftEdge(BTN_COL_CHAT);
            OnRelease += new EventHandler<EventArgs>(Press);
            AddButtonStates("Chat");
        }

        /// <summary>
        /// Set when the request goes out and cleared only inside the reply callback. While it is
        /// set, the button is disabled and OpenChat returns at once.
        /// </summary>
        private bool m_bFetching;

        protected override bool IsHidden()
        {
            return MobileButtonLayout.CurrentLevel == null || !ScreenPlayLevel.IsAsyncGame;
        }

        protected override bool IsDisabled()
        {
            return m_bFetching;
        }

        /// <summary>
        /// Its signature fits a key handler, so it can be hooked to the chat key; the key value is
        /// not used.
        /// </summary>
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
            AngelXNA.Net.NetAsyncGameManager mgr = World.Instance.GameManager as AngelXNA.Net.NetAsyncGameManager;
            AngelXNA.Net.AsyncGameSession session = AsyncTurnLog.Instance.Session;
            // Nothing is fetched while a fetch is pending, when the manager isn't the async kind,
            // when there is no session, or when a dialog is already open.
            if (m_bFetching || mgr == null || session == null || World.Instance.GameManager.GetCurrentDialog() != null)
                return;
            m_bFetching = true;
            mgr.GetChatMessages(session.SessionId, delegate(Dictionary<string, object> chat)
            {
                m_bFetching = false;
                // The log is filled from the reply before the dialog is created, so the dialog
                // opens on the fetched messages.
                MobileButton_OnlineChat.Instance.ReadAsyncChat(chat);
                World.Instance.GameManager.AddDialogDeferred(DialogOnlineChat.Create());
            });
        }

        public override void Update(GameTime aTime)
        {
            base.Update(aTime);
            UpdateShown();
        }
    }
}
