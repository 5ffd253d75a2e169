/*
 * A reusable settings dialog wraps a SettingsListBox whose last item is a Back label; the index
 * Items.Count - 1 stands for that label in every handler. Start registers Back, B, A, Escape,
 * Enter and Space handlers with this dialog as owner, adds the list box to the UI layer, places it
 * and sizes the background. Stop removes the same handlers and the list box and, outside trial
 * mode, refreshes casual difficulty flags and saves campaign and local device options. The back
 * handlers, a click or touch on the selected Back label, and confirming the last item close
 * through Done. Done, the select overrides and OnCancel each open DialogRestartRequired when the
 * language changed.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.Input;
using AngelXNA.UI;
using AngelXNA.Util;

using skullsoftheshogun.droid;

namespace TBS
{
    //**********************************************************************
    /// <summary>
    /// Dialog to select miscellaneous settings with a cancel option.
    /// </summary>
    public class DialogSettings : DialogMenuList
    {
        /// <summary>
        /// One instance is reused; Create gives the dialog and its list box the new player each
        /// time.
        /// </summary>
        private static DialogSettings s_instance = null;
        public static DialogSettings Create(PlayerIndex player)
        {
            if (s_instance == null)
                s_instance = new DialogSettings();

            s_instance.PlayerIndex = player;
            s_instance.m_options.PlayerIndex = player;
            return s_instance;
        }

        private SettingsListBox m_options;
        private UILabel m_backLabel;

        /// <summary>
        /// The list box is a separate world widget, so enabling or hiding the dialog must be passed
        /// on to it.
        /// </summary>
        public override bool Enabled
        {
            get { return base.Enabled; }
            set
            {
                base.Enabled = value;
                m_options.Enabled = value;
            }
        }
        public override bool Visible
        {
            get { return base.Visible; }
            set
            {
                base.Visible = value;
                m_options.Visible = value;
            }
        }

        private DialogSettings
        (
        ) 
        {
            // Settings options
            m_options = new SettingsListBox();

            SetBackground("UI\\pause_menu", 20, 60);
            m_options.ClientDock = UIWidget.ClientDockType.MiddleCenter;
            m_options.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.ByXY;

            SoundCue_Select = "2D_MenuSelect";
            SoundCue_Highlight = "2D_MenuHighlight";
            SoundCue_Cancel = "2D_MenuCancel";
            TextColor_Highlight = TBSGameManager.DlgText_Selected;
            TextColor_Normal    = TBSGameManager.DlgText_Normal;
            TextColor_Disabled  = TBSGameManager.DlgText_Disabled;
            DropShadow_Highlight = TBSGameManager.DlgDrpShdw_Highlight;
            DropShadow_Normal = TBSGameManager.DlgDrpShdw_Normal;
            
            // for the listbox
            m_options.Color_Selected    = TBSGameManager.DlgText_Selected;
            m_options.Color_Unselected  = TBSGameManager.DlgText_Normal;
            m_options.Color_Disabled    = TBSGameManager.DlgText_Disabled;
            m_options.DropShadow_Selected    = TBSGameManager.DlgDrpShdw_Highlight;
            m_options.DropShadow_Unselected  = TBSGameManager.DlgDrpShdw_Normal;

            HighlightText_BounceCurveX = TBSGameManager.UITextBounceCurveX;
            HighlightText_BounceCurveY = TBSGameManager.UITextBounceCurveY;
            
            m_backLabel = new UILabel();

            m_backLabel.HorizontalAlignment = TextActor.Alignment.Left;
            m_backLabel.FontName = "ShowcardGothicTitle";
            // PhoneRes chooses the smaller font; the title font set above is always replaced.
            if (MainActivity.PhoneRes)
            {
                m_backLabel.FontName = "ShowcardGothic";
            }
            else
            {
                m_backLabel.FontName = "ShowcardGothicUIBigger";
            }
            // Leading spaces push the left-aligned text right; fewer are used for Japanese.
            if (TBS.Properties.AllResources.Culture.TwoLetterISOLanguageName == "ja")
            {
                m_backLabel.AddText("             " + TBS.Properties.AllResources.DLG_BACK);
            }
            else
            {
                m_backLabel.AddText("                                " + TBS.Properties.AllResources.DLG_BACK);
            }
            m_backLabel.BounceCurveX = TBSGameManager.UITextBounceCurveX;
            m_backLabel.BounceCurveY = TBSGameManager.UITextBounceCurveY;
            m_backLabel.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.ByXY;

            // call this just to update the back label position in case the mouse is there
            MouseMotionEvent(InputManager.Instance.GetMousePosition());

            // add the label to the list (GUI only)
            m_options.AddItem(m_backLabel);

            m_options.OnSelected += OnSelected;
            m_options.OnConfirmed += OnConfirmed;
        }

        public override void Start()
        {
            base.Start();
            // Each delegate is registered with this as owner and removed with the same key and
            // owner in Stop.
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.Back, OnBackButtonDown, this);
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.B, OnBackButtonDown, this);
            InputManager.Instance.AssignOnKeyDownDelegate(Keys.Escape, OnBackKeyDown, this);
            m_backLabel.Bounce = false;
            
            // add the hook for action button used to move on to next item
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.A, OnActionButtonDown, this);
            InputManager.Instance.AssignOnKeyDownDelegate(Keys.Enter, OnActionKeyDown, this);
            InputManager.Instance.AssignOnKeyDownDelegate(Keys.Space, OnActionKeyDown, this);

            World.Instance.Add(m_options, "UI");
            m_options.HasFocus = true;
            
            // On high resolution the offset is scaled; with ScreenScale 1.5 it becomes (-525,
            // -405).
            if (MainActivity.HighRes)
            {
                m_options.ClientPosition = new Vector2(-350f, -270f) * MainActivity.ScreenScale;
            }
            else
            {
                m_options.ClientPosition = new Vector2(-350f, -270f);
            }
            UpdateBackground();
            ButtonHints.Instance.SetOkHint();
        }

        /// <summary>
        /// Builds a box around the list box's screen position: 475 × ScreenScale on each side, 80 ×
        /// ScreenScale up and down, then further down by item count × ItemScreenOffset plus
        /// DlgLineSpace. For example, ScreenScale 1, 6 items and an offset of 40 put the bottom 80
        /// + 240 + DlgLineSpace below that position.
        /// </summary>
        protected override void UpdateBackground()
        {
            Vector2 maxSize = Vector2.Zero;
            Vector2 TopLeftCorner = m_options.ResolutionAdjustedScreenPosition;
            Vector2 BottomRightCorner = m_options.ResolutionAdjustedScreenPosition;
            for (int i = 0; i < m_options.Items.Count; i++)
            {
                if (m_options.Items[i].ScreenSize.X > maxSize.X)
                {
                    maxSize.X = m_options.Items[i].ResolutionAdjustedScreenSize.X;
                }
                if (m_options.Items[i].ScreenSize.Y > maxSize.Y)
                {
                    maxSize.Y = m_options.Items[i].ResolutionAdjustedScreenSize.Y;
                }
            }
            TopLeftCorner.X -= 475f * MainActivity.ScreenScale;
            BottomRightCorner.X += 475f * MainActivity.ScreenScale;
            
            TopLeftCorner.Y -= 80f * MainActivity.ScreenScale;
            BottomRightCorner.Y += 80f * MainActivity.ScreenScale;
            
            BottomRightCorner.Y += (m_options.Items.Count * m_options.ItemScreenOffset);
            BottomRightCorner.Y += TBSGameManager.DlgLineSpace;
            UpdateBackground(new BoundingBox2D(TopLeftCorner, BottomRightCorner));
        }

        /// <summary>
        /// Handlers and the list box go first; options are saved only outside trial mode, and
        /// base.Stop runs last.
        /// </summary>
        public override void Stop()
        {
            ButtonHints.Instance.SetDefaultHints(false);
            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.Back, OnBackButtonDown, this);
            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.B, OnBackButtonDown, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(Keys.Escape, OnBackKeyDown, this);
            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.A, OnActionButtonDown, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(Keys.Space, OnActionKeyDown, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(Keys.Enter, OnActionKeyDown, this);
            World.Instance.Remove(m_options);
            m_options.HasFocus = false;
            if (!Platform.Instance.IsTrialMode)
            {
               // Casual difficulty flags are refreshed before the campaign options are saved so
               // the save includes them.
               TBSOptionsCampaign.Instance.UpdateCasualDifficultyFlags();

               TBSOptionsCampaign.Save();
               TBSOptionsLocalDevice.Save();
            }

            base.Stop();
        }

        /// <summary>
        /// Ignored while disabled or when the press comes from another controller than the dialog's
        /// player.
        /// </summary>
        public void OnBackButtonDown(object o, InputManager.GamePadButton b, int controllerIndex)
        {
            // check that this was an input event from the designated player
            if (!Enabled || (int)PlayerIndex != controllerIndex)
                return;

            Done();
        }

        /// <summary>
        /// Escape closes from any state, unlike the gamepad back path, which checks Enabled.
        /// </summary>
        public void OnBackKeyDown(object o, Keys k)
        {
            // no need for player index here because keyboard is only from one player
            Done();
        }

        /// <summary>
        /// A closes only when the Back label is selected; on other items it does nothing here.
        /// </summary>
        public void OnActionButtonDown(object o, InputManager.GamePadButton b, int controllerIndex)
        {
            if (controllerIndex == (int)PlayerIndex)
            {
                if (m_options.SelectedIndex == m_options.Items.Count - 1)
                {
                    Done();
                }
            }
        }

        /// <summary>
        /// Same as the A button but with no player or Enabled check.
        /// </summary>
        public void OnActionKeyDown(object o, Keys k)
        {
                if (m_options.SelectedIndex == m_options.Items.Count - 1)
                {
                    Done();
                }
        }

        /// <summary>
        /// A left click inside the selected Back label closes the dialog and consumes the click;
        /// any other click clears the bounce and goes to the base.
        /// </summary>
        public override bool MouseDownEvent(Vector2 screenCoordinates, InputManager.MouseButton button)
        {
            if (button == InputManager.MouseButton.Left && 
                m_options.SelectedIndex == m_options.Items.Count - 1)
            {
                // check for the Back Label
                if (m_backLabel.ResolutionAdjustedScreenBoundingBox.Contains(screenCoordinates))
                {
                    Done();
                    return true;
                }
            }

            m_backLabel.Bounce = false;
            return base.MouseDownEvent(screenCoordinates, button);
        }

        /// <summary>
        /// Plays the select sound and, if the language changed, queues the restart prompt over the
        /// closing dialog.
        /// </summary>
        private void Done()
        {
            m_bDone = true;
            World.Instance.SoundManager.PlayInGameSound("2D_MenuSelect", this);
            if (m_options.IsLanguageChanged())
            {
                World.Instance.GameManager.AddDialog(new DialogRestartRequired(false));
            }
        }

        /// <summary>
        /// If Back is selected and the touch lifts outside it, returns false without the base
        /// handling it.
        /// </summary>
        public override bool TouchUpEvent(int id, Vector2 screenCoordinates)
        {
            if (m_options.SelectedIndex == m_options.Items.Count - 1)
            {
                if (!m_backLabel.ResolutionAdjustedScreenBoundingBox.Contains(screenCoordinates))
                {
                    return false;
                }
            }
            // need this because touch simulates move->down->up
            // and touchdown will enable bounce, need to cancel
            // as touchup is off
            m_backLabel.Bounce = false;
            bool value = base.TouchUpEvent(id, screenCoordinates);
            // The base may have just selected Back; if the touch point is outside it, the
            // selection is cleared to -1 so Back is not left highlighted.
            if (m_options.SelectedIndex == m_options.Items.Count - 1)
            {
                // make sure they've moved out of the box still after setting the state
                // (only for touch as mouse should have hover happen between)
                if (!m_backLabel.ResolutionAdjustedScreenBoundingBox.Contains(screenCoordinates))
                {
                    m_options.SelectedIndex = -1;
                }
            }
            return value;
        }

        /// <summary>
        /// Only the Back label bounces when selected; any other selection stops it.
        /// </summary>
        private void OnSelected(object sender, EventArgs e)
        {
            if (m_options.SelectedIndex == m_options.Items.Count - 1)
            {
                m_backLabel.Bounce = true;
            }
            else
            {
                m_backLabel.Bounce = false;
            }
        }
        
        /// <summary>
        /// Confirming the last item closes; confirming a setting leaves the dialog open.
        /// </summary>
        private void OnConfirmed(object sender, EventArgs e)
        {
            if (m_options.SelectedIndex == m_options.Items.Count - 1)
            {
                Done();
            }
            else
            {
                m_backLabel.Bounce = false;
            }
        }

        public override void OnSelectButtonDown(object o, InputManager.GamePadButton button, int controllerIndex)
        {
            base.OnSelectButtonDown(o, button, controllerIndex);
            // m_bDone shows the base select handling closed the dialog; the restart check runs
            // only then.
            if (m_bDone)
            {
                if (m_options.IsLanguageChanged())
                {
                    World.Instance.GameManager.AddDialog(new DialogRestartRequired(false));
                }
            }
        }

        public override void OnSelectKeyDown(object o, Keys key)
        {
            base.OnSelectKeyDown(o, key);
            if (m_bDone)
            {
                if (m_options.IsLanguageChanged())
                {
                    World.Instance.GameManager.AddDialog(new DialogRestartRequired(false));
                }
            }
        }

        /// <summary>
        /// Does not call base.OnCancel; only the restart check runs here, as in Done.
        /// </summary>
        protected override void OnCancel()
        {
            // the m_bDone flag won't be set, but select key changes it too
            if (m_options.IsLanguageChanged())
            {
                World.Instance.GameManager.AddDialog(new DialogRestartRequired(false));
            }
        }
    }
}
