/*
 * Extends the army-selection screen with an invite button and a label listing the gamertags
 * already invited to an asynchronous match. Start adds the button to the UI layer and binds the
 * Start pad button and the Y key; Stop unbinds them and removes it. Each Update shows the button
 * only while there is room for more invites, and shows the names label only when invites exist.
 * Pressing invite opens the DialogParseInvite dialog, and cancelling the game clears all invites.
 */
using System;
using AngelXNA.Infrastructure;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using AngelXNA.Input;
using System.Collections.Generic;
using TBS.Properties;

namespace TBS
{
    public class ScreenAsyncArmySelect : ScreenArmySelect
    {
        TBSFEMenuButton m_inviteLabel;
        AngelXNA.UI.UILabel m_playersLabel;

        /// <summary>
        /// The names label is rebuilt from AsyncGameList only when Enabled actually changes, not
        /// when the same value is set again.
        /// </summary>
        public override bool Enabled
        {
            get { return base.Enabled; }
            set
            {
                if(base.Enabled != value)
                {
                    base.Enabled = value;
                    UpdateInvitedPlayers();
                }
            }
        }

        /// <summary>
        /// The names label is a child of the invite button, offset (10, 15) from it.
        /// </summary>
        public ScreenAsyncArmySelect()
            : base()
        {
            m_inviteLabel = new TBSFEMenuButton(InputManager.GamePadButton.Start);

            m_inviteLabel.ClientDock = AngelXNA.UI.UIWidget.ClientDockType.BottomLeft;
            m_inviteLabel.HorizontalAlignment = AngelXNA.Actors.TextActor.Alignment.Left;
            m_inviteLabel.BaseResolutionAdjustPosition = AngelXNA.UI.UIWidget.BaseResolutionAdjust.None;

            m_playersLabel = new AngelXNA.UI.UILabel();
            m_playersLabel.HorizontalAlignment = AngelXNA.Actors.TextActor.Alignment.Left;
            m_playersLabel.BaseResolutionAdjustPosition = AngelXNA.UI.UIWidget.BaseResolutionAdjust.None;
            m_playersLabel.ClientDock = AngelXNA.UI.UIWidget.ClientDockType.BottomLeft;

            m_inviteLabel.AddChild(m_playersLabel);

            m_playersLabel.FontName = "ShowcardGothicUIMed";
            m_playersLabel.ClientPosition = new Vector2(10, 15);

            // When MainActivity.HighRes is set, the button offset uses -185 instead of -205 and is
            // scaled by ScreenScale.
            if(skullsoftheshogun.droid.MainActivity.HighRes == true)
                m_inviteLabel.ClientPosition = new Vector2(150 * skullsoftheshogun.droid.MainActivity.ScreenScale, -185 * skullsoftheshogun.droid.MainActivity.ScreenScale);
            else
                m_inviteLabel.ClientPosition = new Vector2(150, -205);
        }

        /// <summary>
        /// Rebuilds the label with one gamertag per line and no trailing line break; the lock is
        /// the same one Start takes when clearing it. For example, two invites give name, NewLine,
        /// name.
        /// </summary>
        public void UpdateInvitedPlayers()
        {
            lock (m_playersLabel)
            {
                m_playersLabel.Clear();

                List<string> invites = AsyncGameList.Instance.GetInvitedGamertags();

                for(int i = 0; i < invites.Count; i++)
                {
                    m_playersLabel.AddText(invites[i]);
                    if (i < invites.Count - 1)
                    {
                        m_playersLabel.NewLine();
                    }
                }
            }
        }

        /// <summary>
        /// The names text is emptied here and only filled again by UpdateInvitedPlayers.
        /// </summary>
        public override void Start()
        {
            base.Start();
            lock (m_playersLabel)
            {
                m_playersLabel.Clear();
            }
            m_inviteLabel.Text = AllResources.FE_NET_MATCH_INVITE;
            World.Instance.Add(m_inviteLabel, "UI");
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.Start,
                OnInviteButtonDown, this);
            InputManager.Instance.AssignOnKeyDownDelegate(Microsoft.Xna.Framework.Input.Keys.Y, OnInviteKeyDown, this);
        }

        /// <summary>
        /// Tears down in the reverse order of Start, removing this screen's additions before the
        /// base screen stops.
        /// </summary>
        public override void Stop()
        {
            World.Instance.Remove(m_inviteLabel);
            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.Start,
                OnInviteButtonDown, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(Microsoft.Xna.Framework.Input.Keys.Y, OnInviteKeyDown, this);
            base.Stop();
        }

        public override void Update(GameTime aTime)
        {
            base.Update(aTime);
            // The button stays visible while NumInvites + 1 is below NumCreatePlayers. For
            // example, with NumCreatePlayers 4, it shows for up to 2 invites and hides at 3.
            m_inviteLabel.Visible = (AsyncGameList.Instance.NumInvites + 1 < ScreenAsyncGameList.NumCreatePlayers);
            if (AsyncGameList.Instance.NumInvites > 0)
            {
                m_playersLabel.Visible = true;
            }
            else
            {
                m_playersLabel.Visible = false;
            }
        }

        /// <summary>
        /// Presses are ignored while the screen is disabled or the button is hidden, so the
        /// visibility rule in Update caps how many invites can be started.
        /// </summary>
        public void OnInviteButtonDown(object o, InputManager.GamePadButton b, int controllerIndex)
        {
            if (Enabled == false || !m_inviteLabel.Visible)
            {
                return;
            }
            Invite();
        }
        public void OnInviteKeyDown(object o, Microsoft.Xna.Framework.Input.Keys k)
        {
            if (Enabled == false || !m_inviteLabel.Visible)
            {
                return;
            }
            Invite();
        }

        private void Invite()
        {
            World.Instance.GameManager.AddDialog(DialogParseInvite.Create());
        }

        /// <summary>
        /// Pending invites are cleared before the base screen cancels the game.
        /// </summary>
        protected override void CancelGame()
        {
            AsyncGameList.Instance.ClearInvites();
            base.CancelGame();
        }

        /// <summary>
        /// A left click on the visible, enabled button goes through the key handler, so the same
        /// Enabled and visibility checks apply. All other clicks fall through to the base screen.
        /// </summary>
        public override bool MouseDownEvent(Vector2 screenCoordinates, InputManager.MouseButton button)
        {
            if (Enabled == false)
            {
                return false;
            }
            if (button == InputManager.MouseButton.Left)
            {
                if (m_inviteLabel.Visible && m_inviteLabel.Enabled)
                {
                    if (m_inviteLabel.ResolutionAdjustedScreenBoundingBox.Contains(screenCoordinates))
                    {
                        OnInviteKeyDown(this, Microsoft.Xna.Framework.Input.Keys.Y);
                        return true;
                    }
                }
            }

            return base.MouseDownEvent(screenCoordinates, button);
        }
        /// <summary>
        /// A tap on the button takes the same path as the mouse click; any other tap goes to the
        /// base screen.
        /// </summary>
        public override bool TouchUpEvent(int id, Vector2 screenCoordinates)
        {
            if (Enabled == false)
            {
                return false;
            }
            if (m_inviteLabel.Visible && m_inviteLabel.Enabled)
            {
                if (m_inviteLabel.ResolutionAdjustedScreenBoundingBox.Contains(screenCoordinates))
                {
                    OnInviteKeyDown(this, Microsoft.Xna.Framework.Input.Keys.Y);
                    return true;
                }
            }

            return base.TouchUpEvent(id, screenCoordinates);
        }
    }
}
