/*
 * A singleton touch button for AI turns: its press calls the current battle screen's end-turn
 * key-down handler and its release calls the key-up handler, so holding the button acts like
 * holding the end-turn key. It is created on first use of Instance, docked in the bottom right
 * corner at the AI fast-forward row and column, and its visibility follows IsHidden.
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
    /// Speeds the AI up while held, during an AI turn.
    /// </summary>
    public class MobileButton_AIFastForward : MobileButton
    {
        private static MobileButton_AIFastForward s_instance;

        public static MobileButton_AIFastForward Instance
        {
            get
            {
                if (s_instance == null)
                    s_instance = new MobileButton_AIFastForward();
                return s_instance;
            }
        }

        private MobileButton_AIFastForward()
        {
            m_clientDockOrientRight = ClientDockType.BottomRight;
            m_clientDockOrientLeft = ClientDockType.BottomLeft;
            ClientDock = m_clientDockOrientRight;
            ClientPosition = MobileButtonLayout.Bottom(BTN_ROW_AIFAST, BTN_COL_AIFAST);
            // Hold is bound to press and Press to release, so the key counts as down for as long
            // as the touch lasts.
            OnPress += new EventHandler<EventArgs>(Hold);
            OnRelease += new EventHandler<EventArgs>(Press);
            AddButtonStates("AIFastForward");
        }

        /// <summary>
        /// Only an AI turn of a local game can be sped up.
        /// </summary>
        protected override bool IsHidden()
        {
            UnitOwner player = ScreenPlayLevel.GetPlayer();
            // Any one condition hides it: a non-AI player, speed-up disallowed, no round in play,
            // or beauty mode.
            return !(player is UnitOwner_AI) || !ScreenPlayLevel.AllowAISpeedUp() ||
                ScreenPlayLevel.RoundMode() != ScreenPlayLevel.Mode.ROUND_PLAY || ScreenPlayLevel.BeautyMode;
        }

        private void Hold(object sender, EventArgs e)
        {
            ScreenPlayLevel level = MobileButtonLayout.CurrentLevel;
            // With no battle screen current, the touch is ignored.
            if (level != null)
                level.OnEndTurnKeyDown(this, Keys.None);
        }

        private void Press(object sender, EventArgs e)
        {
            ScreenPlayLevel level = MobileButtonLayout.CurrentLevel;
            if (level != null)
                level.OnEndTurnKeyUp(this, Keys.None);
        }

        public override void Update(GameTime aTime)
        {
            base.Update(aTime);
            UpdateShown();
        }
    }
}
