/*
 * Adds one bottom-row button, shown while a game script runs in a level outside beauty mode.
 * Releasing it calls the level's next-bookmark key handler, passing itself as the sender and N as
 * the key.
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
    /// Moves the story on to the script's next bookmark while a script runs.
    /// </summary>
    public class MobileButton_StoryForward : MobileButton
    {
        /// <summary>
        /// Created on the first read of Instance; the constructor is private, so this is the only
        /// copy.
        /// </summary>
        private static MobileButton_StoryForward s_instance;

        public static MobileButton_StoryForward Instance
        {
            get
            {
                if (s_instance == null)
                    s_instance = new MobileButton_StoryForward();
                return s_instance;
            }
        }

        private MobileButton_StoryForward()
        {
            m_clientDockOrientRight = ClientDockType.BottomRight;
            m_clientDockOrientLeft = ClientDockType.BottomLeft;
            ClientDock = m_clientDockOrientRight;
            ClientPosition = MobileButtonLayout.Bottom(BTN_ROW_STORYFORWARD, BTN_COL_STORYFORWARD);
            OnRelease += new EventHandler<EventArgs>(Press);
            AddButtonStates("StoryForward");
        }

        protected override bool IsHidden()
        {
            // Hidden when there is no level, when no game script is running, or in beauty mode.
            return MobileButtonLayout.CurrentLevel == null || !ScreenPlayLevel.IsRunningGameScript || ScreenPlayLevel.BeautyMode;
        }

        /// <summary>
        /// Skips the script ahead to its next bookmark, as the N key does.
        /// </summary>
        private void Press(object sender, EventArgs e)
        {
            // The static key handler is called directly, so the button takes the same path as the
            // keyboard.
            ScreenPlayLevel.OnNextBookmarkKeyDown(this, Keys.N);
        }

        public override void Update(GameTime aTime)
        {
            base.Update(aTime);
            UpdateShown();
        }
    }
}
