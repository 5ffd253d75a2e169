/*
 * A modal online chat dialog that shows the shared chat history, lets the local player type a line
 * and sends it. Start lays out the log, text box and send button from fixed base-resolution bounds
 * scaled to the window, refills the log from MobileButton_OnlineChat.Instance.ChatLog, adds the
 * widgets to the "UI" layer and registers keyboard and gamepad handlers. Stop removes those same
 * handlers and widgets, so Start and Stop must be called in pairs. Key, button, mouse and touch
 * input all lead either to Send or to setting m_bDone, which IsDone reports to whoever runs the
 * dialog.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

using AngelXNA.Input;
using AngelXNA.Infrastructure;
using AngelXNA.Actors;
using TBS.Properties;

namespace TBS
{
    class DialogOnlineChat : AngelXNA.UI.Dialog
    {
        /// <summary>
        /// Dialog bounds in base-resolution pixels: 1140 wide (1210 - 70) and 640 tall (700 - 60);
        /// every widget position and size below is derived from them.
        /// </summary>
        const int       SCREEN_MIN_X                = 70;
        const int       SCREEN_MAX_X                = 1210;
        const int       SCREEN_MIN_Y                = 60;
        const int       SCREEN_MAX_Y                = 700;
        /// <summary>
        /// Shared instance handed out by Create, which builds it on the first call and returns the
        /// same object afterwards.
        /// </summary>
        static DialogOnlineChat s_instance;

        /// <summary>
        /// Set true by cancel input, a right-click or Clear, and reset to false in Start.
        /// </summary>
        bool                        m_bDone;
        ScrollingListBox            m_chatLog;
        AngelXNA.UI.UITextBox       m_textBox;
        TBSFEMenuButton             m_send;

        public static DialogOnlineChat Create( )
        {
            if( s_instance == null ) { s_instance = new DialogOnlineChat( ); }
            return s_instance;
        }

        /// <summary>
        /// The three child widgets are added to the world on their own in Start, so visibility has
        /// to be forwarded to each of them by hand.
        /// </summary>
        public override bool Visible
        {
            get { return( base.Visible ); }
            set
            {
                base.Visible = value;

                m_chatLog.Visible = value;
                m_textBox.Visible = value;
                m_send.Visible    = value;
            }
        }

        public DialogOnlineChat( )
        {
            SetBackground( "UI\\gameover_menu", 0, 0 );

            m_chatLog = new ScrollingListBox( );
            m_chatLog.Color = Color.Black;
            m_chatLog.Color_Disabled = Color.Black;
            m_chatLog.Color_Selected = Color.Black;
            m_chatLog.Color_Unselected = Color.Black;

            m_chatLog.ScreenPosition                = new Vector2( SCREEN_MIN_X + 100, SCREEN_MIN_Y + 80 );
            m_chatLog.FontName                      = "CustardSmall";
            m_chatLog.ScrollBarEnabled              = true;
            m_chatLog.BaseResolutionAdjustSize      = AngelXNA.UI.UIWidget.BaseResolutionAdjust.ByY;
            // Line spacing is 0.75 of the dialog line space, converted from window pixels to base
            // pixels; when the window height equals the base height the offset is just 0.75 *
            // DlgLineSpace.
            m_chatLog.ItemScreenOffset              = (int) ( TBSGameManager.DlgLineSpace * 0.75f * AngelXNA.UI.UIWidget.BaseWindowHeight / World.Instance.Camera.WindowHeight );

            m_textBox = new AngelXNA.UI.UITextBox( );
            // Only a starting value; Start replaces it with a limit computed from the log width.
            m_textBox.DisplayCharacterMax = 43;
            m_textBox.FontName = "CustardSmall";
            m_textBox.HorizontalAlignment = TextActor.Alignment.Left;
            m_textBox.ScreenPosition = new Vector2( SCREEN_MIN_X + 100, SCREEN_MAX_Y - 165 );

            m_send = new TBSFEMenuButton( InputManager.GamePadButton.A );
            m_send.Text = AllResources.DLG_PARSE_CHATSEND;
            m_send.HorizontalAlignment = TextActor.Alignment.Right;
            m_send.ScreenPosition = new Vector2( SCREEN_MAX_X - 100, SCREEN_MAX_Y - 115 );
        }

        public override bool IsDone( ) { return( m_bDone ); }

        public override void Start( )
        {
            base.Start( );

            m_bDone = false;

            // Log size is 940 x 390 base pixels: 1140 - 200 wide and 640 - 300 + 50 tall.
            m_chatLog.ScreenSize = new Vector2( ( ( SCREEN_MAX_X - SCREEN_MIN_X ) - 200 ), ( ( SCREEN_MAX_Y - SCREEN_MIN_Y ) - 300 ) + 50 );

            // The width of "W" serves as the widest glyph, so the limit is the count of W's that
            // fit in the log minus one; a 940-pixel log with 20-pixel W's gives 47 - 1 = 46.
            float textSize = FontCache.Instance.GetTextExtents( "W", m_textBox.FontName ).X;
            m_textBox.DisplayCharacterMax = (int) ( m_chatLog.ResolutionAdjustedScreenSize.X / textSize ) - 1;

            // The background box is the full dialog bounds scaled per axis: centre (640, 380) and
            // half-extents (570, 320), each multiplied by ratioX or ratioY.
            float ratioX = (float) World.Instance.Camera.WindowWidth / (float) AngelXNA.UI.UIWidget.BaseWindowWidth;
            float ratioY = (float) World.Instance.Camera.WindowHeight / (float) AngelXNA.UI.UIWidget.BaseWindowHeight;

            float width = ( SCREEN_MAX_X - SCREEN_MIN_X ) * ratioX * 0.5f;
            float height = ( SCREEN_MAX_Y - SCREEN_MIN_Y ) * ratioY * 0.5f;
            Vector2 center = new Vector2( ( SCREEN_MAX_X - ( SCREEN_MAX_X - SCREEN_MIN_X ) / 2 ) * ratioX, ( SCREEN_MAX_Y - ( SCREEN_MAX_Y - SCREEN_MIN_Y ) / 2 ) * ratioY );
            UpdateBackground( new BoundingBox2D( new Vector2( center.X - width, center.Y - height ), new Vector2( center.X + width, center.Y + height ) ) );

            // Keeps Send ignored until InitChatLog has filled the log and turned the button back
            // on.
            m_send.Enabled = false;

            m_textBox.Clear( );
            m_chatLog.ClearItems( );
            InitChatLog( );
            World.Instance.Add( m_chatLog, "UI" );

            World.Instance.Add( m_textBox, "UI" );
            World.Instance.Add( m_send, "UI" );
            m_textBox.HasFocus = true;

            // Each handler is registered with this dialog as owner; Stop removes exactly these
            // five registrations.
            InputManager.Instance.AssignOnKeyDownDelegate( Keys.Escape, OnCancelKeyDown, this );
            InputManager.Instance.AssignOnKeyDownDelegate( Keys.Enter, OnSendKeyDown, this );
            InputManager.Instance.AssignOnButtonDownDelegate( InputManager.GamePadButton.A, OnSendBtn, this );
            InputManager.Instance.AssignOnButtonDownDelegate( InputManager.GamePadButton.B, OnCancelBtn, this );
            InputManager.Instance.AssignOnButtonDownDelegate( InputManager.GamePadButton.Back, OnCancelBtn, this );
        }

        /// <summary>
        /// Input is ignored while the dialog itself is disabled.
        /// </summary>
        public void OnCancelKeyDown( object o, Keys key ) { if( Enabled ) { m_bDone = true; } }
        public void OnSendKeyDown( object o, Keys key ) { if( Enabled ) { Send( ); } }

        /// <summary>
        /// Gamepad input counts only when it comes from the first controller.
        /// </summary>
        public void OnCancelBtn( object o, InputManager.GamePadButton button, int controllerIndex ) { if( Enabled && controllerIndex == (int) AngelXNA.UI.Screen.GetFirstController( ) ) { m_bDone = true; } }
        public void OnSendBtn( object o, InputManager.GamePadButton button, int controllerIndex ) { if( Enabled && controllerIndex == (int) AngelXNA.UI.Screen.GetFirstController( ) ) { Send( ); } }

        /// <summary>
        /// Replays every stored entry through the same colouring and wrapping path, selects the
        /// last item to show the newest message, and marks the stored messages as seen. On an empty
        /// history the selected index becomes -1.
        /// </summary>
        private void InitChatLog()
        {
            for (int i = 0; i < MobileButton_OnlineChat.Instance.ChatLog.Count; i++)
            {
                AddChatLogEntry(MobileButton_OnlineChat.Instance.ChatLog[i].m_userName, MobileButton_OnlineChat.Instance.ChatLog[i].m_msg);
            }

            m_chatLog.SelectedIndex = m_chatLog.Items.Count - 1;
            m_send.Enabled = true;
            MobileButton_OnlineChat.Instance.UpdateSeenMessages();
        }

        /// <summary>
        /// Looks up the sender by gamertag and wraps "name:" in the tag for their team colour; an
        /// unknown sender or a colour not listed gets no tag. For example, sender p1 on the red
        /// team with "hi" becomes "&lt;red&gt;p1:&lt;/red&gt;  hi".
        /// </summary>
        public void AddChatLogEntry(string userName, string msg )
        {
            TBSPlayer player = TBSPlayerList.Instance.GetPlayerByGamertag(userName, false);
            UnitOwner owner = player == null ? null : player.UnitOwner;
            userName = userName + ":";
            if (owner != null)
            {
                if (owner.TeamColor == UnitArchetype.TeamColor.Blue)
                {
                    userName = "<blue>" + userName + "</blue>";
                }
                else if (owner.TeamColor == UnitArchetype.TeamColor.Red)
                {
                    userName = "<red>" + userName + "</red>";
                }
                else if (owner.TeamColor == UnitArchetype.TeamColor.Green)
                {
                    userName = "<green>" + userName + "</green>";
                }
                else if (owner.TeamColor == UnitArchetype.TeamColor.Purple)
                {
                    userName = "<rarity_purple>" + userName + "</rarity_purple>";
                }
                else if (owner.TeamColor == UnitArchetype.TeamColor.Yellow)
                {
                    userName = "<yellow>" + userName + "</yellow>";
                }
            }

            AddChatEntry(userName + "  " + msg);
        }

        /// <summary>
        /// A null entry is dropped. Text narrower than the log becomes one item; anything wider is
        /// wrapped into several items.
        /// </summary>
        private void AddChatEntry(string s)
        {
            if (s == null)
            {
                return;
            }

            float maxWidth = m_chatLog.ResolutionAdjustedScreenSize.X;

            if (FontCache.Instance.GetTextExtents(s, m_chatLog.FontName).X < maxWidth)
            {
                m_chatLog.AddItem(s);
                m_chatLog.SelectedIndex = m_chatLog.Items.Count - 1;
                return;
            }

            // The scan grows a substring from lineStart one character at a time and measures it,
            // remembering the last space seen. Once the width reaches maxWidth, the line is cut
            // after that space, or just before the overflowing character if there was no space.
            // The scan then restarts at the next character, and whatever remains when the string
            // ends becomes the final item. Any exception leaves the items already added in place.
            try
            {
                // Break into multiple lines
                bool go = true;
                int lineStart = 0;
                while (go)
                {
                    int lastSpace = -1;
                    for (int i = lineStart; i < s.Length; i++)
                    {
                        string currentScreen = s.Substring(lineStart, (i - lineStart)+1);
                        float textLength = FontCache.Instance.GetTextExtents(currentScreen, m_chatLog.FontName).X;
                        if (s[i] == ' ')
                        {
                            lastSpace = i;
                        }
                        if (textLength >= maxWidth)
                        {
                            int lineEnd;
                            if (lastSpace >= 0)
                            {
                                lineEnd = lastSpace;
                            }
                            else
                            {
                                // Max keeps at least one character per line, so a single glyph
                                // wider than the log still moves lineStart forward instead of
                                // looping forever.
                                lineEnd = System.Math.Max((i - 1), lineStart);
                            }

                            currentScreen = s.Substring(lineStart, (lineEnd - lineStart)+1);
                            m_chatLog.AddItem(currentScreen.Trim());
                            lineStart = lineEnd + 1;

                            // A cut that lands on the last character ends wrapping here, because
                            // the end-of-string branch below will not be reached again.
                            if (lineStart >= s.Length)
                            {
                                go = false;
                            }

                            break;
                        }

                        if (i == s.Length-1)
                        {
                            m_chatLog.AddItem(currentScreen.Trim());
                            go = false;
                        }
                    }
                }
                // Selecting the last item scrolls the log to the newest line.
                m_chatLog.SelectedIndex = m_chatLog.Items.Count - 1;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Undoes Start: drops the five input registrations, clears focus and takes the three
        /// widgets out of the world.
        /// </summary>
        public override void Stop( )
        {
            base.Stop( );

            InputManager.Instance.RemoveOnKeyDownDelegate( Keys.Escape, OnCancelKeyDown, this );
            InputManager.Instance.RemoveOnKeyDownDelegate( Keys.Enter, OnSendKeyDown, this );
            InputManager.Instance.RemoveOnButtonDownDelegate( InputManager.GamePadButton.A, OnSendBtn, this );
            InputManager.Instance.RemoveOnButtonDownDelegate( InputManager.GamePadButton.B, OnCancelBtn, this );
            InputManager.Instance.RemoveOnButtonDownDelegate( InputManager.GamePadButton.Back, OnCancelBtn, this );

            m_textBox.HasFocus = false;
            m_chatLog.HasFocus = false;
            World.Instance.Remove( m_chatLog );

            World.Instance.Remove( m_textBox );
            World.Instance.Remove( m_send );
        }

        /// <summary>
        /// Clearing the dialog also marks it done so its owner stops waiting on it.
        /// </summary>
        public override void Clear( ) { base.Clear( ); m_bDone = true; }

        /// <summary>
        /// Does nothing unless both the dialog and the send button are enabled. The censored text
        /// is sent only if it is non-empty and a local player exists, and the box is cleared either
        /// way. Send itself adds nothing to m_chatLog.
        /// </summary>
        void Send( )
        {
            if( !Enabled || !m_send.Enabled ) { return; }

            string msg = Censor.Instance.CensorText(m_textBox.GetString( ));

            TBSPlayer player = TBSPlayerList.Instance.GetFirstLocalPlayer();
            if (!string.IsNullOrEmpty(msg) && player != null)
            {
                MobileButton_OnlineChat.Instance.SendChatMessage(player.Gamertag, msg);
            }

            m_textBox.Clear( );
        }

        /// <summary>
        /// A right-click anywhere closes the dialog. Other clicks are hit-tested in order: text
        /// box, then chat log (the one hit takes focus and handles the click), then a left click on
        /// the send button, and finally the base dialog.
        /// </summary>
        public override bool MouseDownEvent(Vector2 screenCoordinates, InputManager.MouseButton button)
        {
            if( ( button == InputManager.MouseButton.Right ) ) { m_bDone = true; return true; }

            BoundingBox2D displayBB = m_textBox.DisplayBoundingBox;
            if(  displayBB.Contains( screenCoordinates ) ) { m_chatLog.HasFocus = false; m_textBox.HasFocus = true; return ( m_textBox.MouseDownEvent( screenCoordinates, button ) ); }

            BoundingBox2D chatLogBB = m_chatLog.ResolutionAdjustedScreenBoundingBox;
            if (chatLogBB.Contains(screenCoordinates)) { m_chatLog.HasFocus = true; m_textBox.HasFocus = false; return (m_chatLog.MouseDownEvent(screenCoordinates, button)); }

            if( m_send.ResolutionAdjustedScreenBoundingBox.Contains( screenCoordinates ) && ( button == InputManager.MouseButton.Left ) ) { Send( ); }

            return( base.MouseDownEvent( screenCoordinates, button ) );
        }

        /// <summary>
        /// The wheel always scrolls the log, wherever the cursor is.
        /// </summary>
        public override bool MouseWheelEvent(int scrollValue, int delta)
        {
            return m_chatLog.MouseWheelEvent(scrollValue, delta);
        }

        /// <summary>
        /// Same routing as a mouse click but with no right-click close and no send-button check, so
        /// a tap on the send button falls through to the base dialog.
        /// </summary>
        public override bool TouchDownEvent(int id, Vector2 screenCoordinates)
        {
            BoundingBox2D displayBB = m_textBox.DisplayBoundingBox;
            if (displayBB.Contains(screenCoordinates)) { m_chatLog.HasFocus = false; m_textBox.HasFocus = true; return (m_textBox.TouchDownEvent(id, screenCoordinates)); }

            BoundingBox2D chatLogBB = m_chatLog.ResolutionAdjustedScreenBoundingBox;
            if (chatLogBB.Contains(screenCoordinates)) { m_chatLog.HasFocus = true; m_textBox.HasFocus = false; return (m_chatLog.TouchDownEvent(id, screenCoordinates)); }

            return base.TouchDownEvent(id, screenCoordinates);
        }
    }
}
