/*
 * Shows the top multiplayer menu: an async-online entry, a local-phone entry, an empty disabled
 * slot and back. A description box under the list shows the option that matches the highlighted
 * item. Choosing the async entry runs a chain of checks (trial mode, a required title update,
 * Parse sign-in state). It then either moves to the AsyncGameList screen or opens a dialog;
 * DialogWaitForParseSignin polls until signing in ends. Back input, whether by button, key or the
 * back entry, returns to StartMenu.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.UI;
using AngelXNA.Input;
using AngelXNA.Net;
using AngelXNA.Util;
using Microsoft.Xna.Framework.Graphics;
using skullsoftheshogun.droid;
using TBS;

namespace TBS
{
    public class ScreenMultiplayerSelect : TBSScreenMenu
    {
        // A list for us to describe the different game modes.
        private UIOptionSelectorBox m_description;

        public ScreenMultiplayerSelect()
            : base()
        {
            int menuStart_X = TBSGameManager.FEMenuStartX;
            int menuStart_Y = TBSGameManager.FEMenuStartY;
            String font = "ShowcardGothicTitle";
            int lineSpace = TBSGameManager.FELineSpace;
            // numLines starts at one line space and is passed by ref to each multi-line item. The
            // value that comes back is added to the Y start, so the next item sits below.
            int numLines = lineSpace;

            if (MainActivity.HighRes)
            {
                menuStart_Y += 180;
            }

            // Phone resolution uses the smaller font, shifts the column 70 down and 60 right, and
            // starts numLines two units under the line space. If HighRes is also set, both Y
            // shifts add up to 250.
            if (MainActivity.PhoneRes)
            {
                font = "ShowcardGothic";
                menuStart_Y += 70;
                menuStart_X += 60;
                numLines -= 2;
            }

            AddMultiLineMenuItem(menuStart_X, menuStart_Y,
                Properties.AllResources.FE_MP_ASYNC, font, null, TBSGameManager.FELabelAlign, ref numLines);
            menuStart_Y += numLines;

            AddMultiLineMenuItem(menuStart_X, menuStart_Y,
                Properties.AllResources.FE_MATCH_LOCALPHONE, font, null, TBSGameManager.FELabelAlign, ref numLines);
            menuStart_Y += numLines;

            // an empty, disabled item keeps the back choice at index 3.
            AddMenuItemDisabled(menuStart_X, menuStart_Y,
                "", font, null, TBSGameManager.FELabelAlign);

            numLines = lineSpace;
            AddMenuItem(menuStart_X, menuStart_Y,
                Properties.AllResources.FE_BACK, font, null, TBSGameManager.FELabelAlign);

            // Descriptions are added in menu order, so option N goes with menu item N for indices
            // 0 to 2; option 2 pairs with the empty disabled slot.
            m_description = new UIOptionSelectorBox();
            m_description.AddOptionWidget(DescriptionLabel(Properties.AllResources.FE_MP_ASYNC_DESC));
            m_description.AddOptionWidget(DescriptionLabel(Properties.AllResources.FE_MP_LOCAL_DESC));
            m_description.AddOptionWidget(DescriptionLabel(Properties.AllResources.FE_MP_REALTIME_DESC));
            // The first menu item's label, the async entry, is handed to AsyncGameList.Instance.
            AsyncGameList.Instance.RegisterLabel(m_menuItems[0].m_label);
            // A little bit lower so the text doesn't overlap!
            m_description.ClientDock = UIWidget.ClientDockType.BottomCenter;
            m_description.ClientPosition = new Vector2(0, -165.0f);

            // HighRes scales the (0, -165) offset to (0, -247.5); PhoneRes instead adds 30, giving
            // (0, -135). Because of the else, HighRes wins when both flags are set.
            if (MainActivity.HighRes)
            {
                m_description.ClientPosition *= 1.5f;
            }
            else if (MainActivity.PhoneRes)
            {
                m_description.ClientPosition += new Vector2(0, 30.0f);
            }
            m_description.SelectedOption = 0;

            // update this attribute, so that the text will not be shrunk (it would be shrunk using the text box width 
            // and not the game window size).
            m_description.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.None;
        }

        /// <summary>
        /// Builds one hidden, centred label in the menu's normal text colour for the description
        /// box.
        /// </summary>
        private UILabel DescriptionLabel(String text)
        {
            UILabel label = new UILabel();
            label.AddText( text );
            label.FontName = "ShowcardGothic";
            label.HorizontalAlignment = TextActor.Alignment.Center;
            label.Color = TextColor_Normal;
            label.ClientDock = UIWidget.ClientDockType.MiddleCenter;
            label.Visible = false;

            return label;
        }

        public override void Start()
        {
            Menu(MenuAnim.MP);

            base.Start();

            // The range check keeps a restored index such as 3 (back) from being set as a
            // description option, since the box holds only three.
            if (m_curMenuIndex >= 0 && m_curMenuIndex < m_description.NumOptions)
            {
                m_description.SelectedOption = m_curMenuIndex;
            }

            m_description.ClearChangeColorTo();
            // Transition has finished when we return to the screen. So keep the description shown.
            if (m_bTransitionFinished)
            {
                m_description.Color = Color.White;
            }
            else
            {
                // Otherwise the box starts transparent; FadeInList in this class fades it to white
                // over 0.3 seconds.
                m_description.Color = new Color(0, 0, 0, 0);
            }
            World.Instance.Add(m_description);

            World.Instance.Camera.Position = new Vector3(0, 0, 50);

            // Each registration is removed in Stop with the same button or key and handler, and
            // the description box is added here and removed there, so every visit sets them up
            // afresh.
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.B, OnBackButtonDown, this);
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.Back, OnBackButtonDown, this);
            InputManager.Instance.AssignOnKeyDownDelegate(Microsoft.Xna.Framework.Input.Keys.Escape, OnBackKeyDown, this);
        }

        public override void Stop()
        {
            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.B, OnBackButtonDown, this);
            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.Back, OnBackButtonDown, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(Microsoft.Xna.Framework.Input.Keys.Escape, OnBackKeyDown, this);

            World.Instance.Remove(m_description);

            base.Stop();
        }

        public override void Back()
        {
            World.Instance.GameManager.MoveTo("StartMenu");
            base.Back();
        }

        public void OnBackButtonDown(object o, InputManager.GamePadButton b, int controllerIndex)
        {
            if (!Enabled || controllerIndex != (int)GetFirstController())
            {
                return;
            }

            Back();
        }

        public void OnBackKeyDown(object o, Microsoft.Xna.Framework.Input.Keys k)
        {
            if (!Enabled)
            {
                return;
            }

            Back();
        }

        public override void Update(GameTime aTime)
        {
            base.Update(aTime);
            // Keeps the shown description in step with the highlighted item every frame.
            m_description.SelectedOption = m_curMenuIndex;
        }

        /// <summary>
        /// Indices follow the constructor order: 0 async, 1 local phone, 2 the disabled slot (no
        /// branch), 3 back.
        /// </summary>
        public override void OnSelect(int index)
        {
            ScreenPlayLevel.InCampaignMode = false;

            if (index == 1)
            {
                World.Instance.GameManager.MoveTo("LocalCreateGame");
            }
            else if (index == 0)
            {
                // Trial Mode?
                if (Platform.Instance.IsTrialMode)
                {
                    // Trial mode blocks the async entry and offers the purchase dialog to the
                    // first controller instead.
                    World.Instance.GameManager.AddDialog(DialogBuyGameNet.Create( GetFirstController() ));
                }
                else if (((ClientGame)World.Instance.Game).IsTitleUpdateRequired())
                {
                    ((ClientGame)World.Instance.Game).TitleUpdate(true);
                }
                else
                {
                    // With no Parse session, a sign-in already in progress gets the wait dialog,
                    // and none in progress gets the login dialog for player one. Only a signed-in
                    // player reaches the game list directly.
                    if (!NetAsyncGameManager.IsParseSignedIn())
                    {
                        if(!NetAsyncGameManager.IsParseSigningIn())
                        {
                            // We tried to sign-in
                            World.Instance.GameManager.AddDialog( DialogParseLogin.Create( Microsoft.Xna.Framework.PlayerIndex.One ) );
                        }
                        else
                        {
                            World.Instance.GameManager.AddDialog(DialogWaitForParseSignin.Create());
                        }
                    }
                    else
                    {
                        World.Instance.GameManager.MoveTo("AsyncGameList");
                    }
                }
            }
            else if (index == 3)
            {
                Back();
            }
        }

        protected override void FadeInList()
        {
            base.FadeInList();

            // add the long list of descriptions.
            m_description.Color = new Color(0, 0, 0, 0);
            m_description.ChangeColorTo(Color.White, 0.3f, true);
        }
    }
}

/// <summary>
/// A Dialog class that will continue to show until the player signs in (or doesn't). Means that we signed
/// into the Parse.com game server successfully.
/// </summary>
public class DialogWaitForParseSignin : DialogMessage
{
    /// <summary>
    /// Create hands out this one shared instance, built on first use, so repeated async selections
    /// reuse the same dialog.
    /// </summary>
    static private DialogWaitForParseSignin s_instance;

    private float m_timer;

    static public DialogWaitForParseSignin Create()
    {
        if (s_instance == null)
        {
            s_instance = new DialogWaitForParseSignin();
        }

        return s_instance;
    }

    public DialogWaitForParseSignin()
        : base(TBS.Properties.AllResources.FE_ASYNC_SERVERCONNECTING, TBS.Properties.AllResources.DLG_LOCALPLAYER_CANCEL)
    {
        SetBackground("UI\\dialogue_confirm", 85, 80);
        TextColor_Highlight = TBS.TBSGameManager.DlgText_Selected;
        TextColor_Normal = TBS.TBSGameManager.DlgText_Normal;
        DropShadow_Highlight = TBS.TBSGameManager.DlgDrpShdw_Highlight;
        DropShadow_Normal = TBS.TBSGameManager.DlgDrpShdw_Normal;
        SoundCue_Start = "UI_Dialog_Enter";
        SoundCue_Stop = "UI_Dialog_Exit";
        FontName = "ShowcardGothicTitle";
    }

    public override void Start()
    {
        base.Start();

        // The timer restarts on each Start, so a reused instance waits the full delay again.
        m_timer = 0;
    }

    public override void Update(Microsoft.Xna.Framework.GameTime aTime)
    {
        base.Update(aTime);

        m_timer += (float)aTime.ElapsedGameTime.TotalSeconds;

        // Sign-in state is only polled once more than 0.75 seconds have built up; at 60 frames per
        // second that is roughly the 46th frame. Once signing in has stopped, the dialog is marked
        // done either way, but only a successful sign-in moves on to AsyncGameList.
        if (m_timer > 0.75f)
        {
            if (!NetAsyncGameManager.IsParseSigningIn())
            {
                m_bDone = true;

                if (NetAsyncGameManager.IsParseSignedIn())
                {
                    World.Instance.GameManager.MoveTo("AsyncGameList");
                }
            }
        }
    }

}
