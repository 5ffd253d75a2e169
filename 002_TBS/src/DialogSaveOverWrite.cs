/*
 * Two reusable confirm dialogs carry a save from the overwrite question to the save itself.
 * Confirming the overwrite prompt picks a starting name from the campaign or multiplayer
 * description for the current slot, cuts it to 10 characters and opens the description dialog
 * seeded with it. That dialog holds a 10-character text box; confirming it copies the text into
 * the static DialogSaveMenu.SaveDescription, queues DialogSaveInProgress and sets
 * DialogPauseMenu.SaveWhilePaused. OnSaveNameEntered does the same from an asynchronous keyboard
 * result. Between Start and Stop the overwrite prompt listens for the save device disconnecting
 * and closes itself.
 */
using System;
using System.Text;
using AngelXNA;
using AngelXNA.UI;
using AngelXNA.Input;
using AngelXNA.Actors;
using AngelXNA.Util;
using AngelXNA.Infrastructure;
using AngelXNA.Infrastructure.Storage;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace TBS
{
    //**********************************************************************
    /// <summary>
    /// Ask about overwriting before printing to the screen that a save is occuring
    /// </summary>
    public class DialogSaveOverWrite : DialogConfirm
    {
        /// <summary>
        /// One instance is reused for every showing, so per-showing state such as m_bPromptStart is
        /// reset in Start, not here.
        /// </summary>
        static DialogSaveOverWrite s_instance = null;
        static public DialogSaveOverWrite Create(PlayerIndex pi)
        {
            if (s_instance == null)
                s_instance = new DialogSaveOverWrite();

            s_instance.PlayerIndex = pi;
            return s_instance;
        }
        // the save device where the saves are going
        ISaveDevice m_saveDev;
        /// <summary>
        /// Set once confirm has opened the description dialog so a second confirm cannot open
        /// another; cleared in each Start.
        /// </summary>
        bool m_bPromptStart;

        private DialogSaveOverWrite
        (
        ) : base(TBS.Properties.AllResources.DLG_SAVE_OVERWRITE, TBS.Properties.AllResources.DLG_CONFIRM,
                            TBS.Properties.AllResources.DLG_CANCEL)
        {
            // Same styling, sounds and font as DialogSaveDescription so the two dialogs look alike
            // in sequence.
            SetBackground("UI\\dialogue_confirm", 70, 65);
            TextColor_Highlight = TBSGameManager.DlgText_Selected;
            TextColor_Normal    = TBSGameManager.DlgText_Normal;
            DropShadow_Highlight = TBSGameManager.DlgDrpShdw_Highlight;
            DropShadow_Normal = TBSGameManager.DlgDrpShdw_Normal;
            HighlightText_BounceCurveX = TBSGameManager.UITextBounceCurveX;
            HighlightText_BounceCurveY = TBSGameManager.UITextBounceCurveY;

            SoundCue_Select = "2D_MenuSelect";
            SoundCue_Highlight = "2D_MenuHighlight";
            SoundCue_Cancel = "2D_MenuCancel";
            FontName = "ShowcardGothicTitle";
        }

        public override void Start()
        {
            base.Start();

            m_bPromptStart = false;
            ButtonHints.Instance.SetDefaultHints();

            // assume multiplayer device should be around
            m_saveDev = TBSGameManager.GetSaveDevice();
            // Only a concrete SaveDevice exposes DeviceDisconnected; any other ISaveDevice is
            // dropped to null and nothing is subscribed.
            if (m_saveDev is SaveDevice)
            {
                ((SaveDevice)m_saveDev).DeviceDisconnected += OnSaveDeviceDisconnected;
            }
            else
            {
                m_saveDev = null;
            }
        }

        public override void Stop()
        {
            base.Stop();

            // The instance is reused, so without this unsubscribe each reopening would add another
            // handler to the device.
            if (m_saveDev is SaveDevice)
            {
                ((SaveDevice)m_saveDev).DeviceDisconnected -= OnSaveDeviceDisconnected;
            }
            // done reference to the save device
            m_saveDev = null;
        }

        /// <summary>
        /// Returns early if a save is already showing progress or this showing already opened the
        /// description dialog.
        /// </summary>
        protected override void OnConfirm()
        {
            // avoid multiple dialogs
            if (World.Instance.GameManager.HasDialog(typeof(DialogSaveInProgress)) ||
                m_bPromptStart)
            return;
            m_bPromptStart = true;

            string name;
            // Campaign descriptions are keyed by slot only; multiplayer ones also by the army
            // count.
            if (ScreenPlayLevel.InCampaignMode)
            {
                name = TBSOptionsCampaign.Instance.GetSaveDescription(DialogSaveMenu.SaveSlot);
            }
            else
            {
                name = TBSOptionsMultiplayer.Instance.GetSaveDescription(ScreenPlayLevel.NumArmies, DialogSaveMenu.SaveSlot);
            }

            // A null or empty description falls back to the localized default name.
            if (String.IsNullOrEmpty(name))
            {
                name = TBS.Properties.AllResources.DLG_SAVE_KYBD_DEFAULT;
            }
            // Matches the text box limit of 10; for example a 12-character "Winter Siege" becomes
            // "Winter Sie".
            if (name.Length > 10)
            {
                name = name.Substring(0, 10);
            }

            // Added right away, unlike DialogSaveInProgress, which is queued with
            // AddDialogDeferred.
            World.Instance.GameManager.AddDialog(DialogSaveDescription.Create(base.PlayerIndex, name));
        }

        // call back from the keyboard dialog
        public void OnSaveNameEntered(IAsyncResult ar)
        {
            // can't do it if there is already a save in progress
            if (World.Instance.GameManager.HasDialog(typeof(DialogSaveInProgress)))
                return;

            // A null result ends here, so nothing is copied and no save starts.
            string result = Platform.Instance.EndShowKeyboardInput(ar);

            if (result == null)
                return;

            // copy to save menu
            DialogSaveMenu.SaveDescription = result;
            // Same 10-character cut as the text box limit, since keyboard input is not bounded by
            // it.
            if (DialogSaveMenu.SaveDescription.Length > 10)
            {
                DialogSaveMenu.SaveDescription = DialogSaveMenu.SaveDescription.Substring(0, 10);
            }
            
            // tell them clearly the save is in progress
            World.Instance.GameManager.AddDialogDeferred(DialogSaveInProgress.Create());

            // now allow things to update while saving
            DialogPauseMenu.SaveWhilePaused = true;

        }

        /// <summary>
        /// Setting m_bDone lets the base dialog close; Stop then finds m_saveDev null and skips
        /// unsubscribing.
        /// </summary>
        private void OnSaveDeviceDisconnected(object sender, EventArgs e)
        {
            // done reference to the save device
            m_saveDev = null;
            // close this dialog
            m_bDone = true;
        }
    }
    
    //**********************************************************************
    /// <summary>
    /// Dialog to Enter the save name.
    /// Becaues this is a big deal for xbox and just a text field for windows
    /// we need to control when it gets called from the outside.
    /// </summary>
    public class DialogSaveDescription : DialogConfirm
    {
        /// <summary>
        /// Reused across showings; Create refreshes its player and text on each call.
        /// </summary>
        static DialogSaveDescription s_instance = null;
        static public DialogSaveDescription Create(PlayerIndex pi)
        {
            // Without a name the box starts with the localized default.
            return Create(pi, TBS.Properties.AllResources.DLG_SAVE_KYBD_DEFAULT);
        }
        static public DialogSaveDescription Create(PlayerIndex pi, string saveName)
        {
            if (s_instance == null)
                s_instance = new DialogSaveDescription();

            s_instance.PlayerIndex = pi;
            // Clearing before adding keeps text typed in an earlier showing from staying in front
            // of the new name.
            s_instance.m_textBox.Clear();
            s_instance.m_textBox.AddText(saveName);
           
            return s_instance;
        }

        private UITextBox m_textBox;
        /// <summary>
        /// Confirm label Y read in Start before UpdateLayout moves it, so repeated layouts such as
        /// after a graphics reset subtract YOffset from the same base instead of moving the labels
        /// up each time.
        /// </summary>
        private float m_originalConfirmY;
        /// <summary>
        /// Shifts every element up by 30: text box to -100, message to -170, buttons to the stored
        /// Y minus 30.
        /// </summary>
        private int YOffset = 30;
        private DialogSaveDescription()
            : base(TBS.Properties.AllResources.DLG_SAVE_KYBD_TITLE + "\r\n\r\n",
                            TBS.Properties.AllResources.DLG_CONFIRM,
                            TBS.Properties.AllResources.DLG_CANCEL)
        {
            SetBackground("UI\\dialogue_confirm", 70, 65);
            TextColor_Highlight = TBSGameManager.DlgText_Selected;
            TextColor_Normal = TBSGameManager.DlgText_Normal;
            DropShadow_Highlight = TBSGameManager.DlgDrpShdw_Highlight;
            DropShadow_Normal = TBSGameManager.DlgDrpShdw_Normal;
            HighlightText_BounceCurveX =  TBSGameManager.UITextBounceCurveX;
            HighlightText_BounceCurveY =  TBSGameManager.UITextBounceCurveY;

            SoundCue_Select = "2D_MenuSelect";
            SoundCue_Highlight = "2D_MenuHighlight";
            SoundCue_Cancel = "2D_MenuCancel";
            FontName = "ShowcardGothicTitle";

            m_textBox = new UITextBox();
            m_textBox.Color = Color.Black;
            m_textBox.HorizontalAlignment = TextActor.Alignment.Center;
            m_textBox.ClientDock = UIWidget.ClientDockType.MiddleCenter;
            m_textBox.FontName = "SpeechBubble";
            // The same 10 that every save path cuts descriptions to.
            m_textBox.InputCharacterMax = 10;
            m_textBox.SystemKeyboardDescription = TBS.Properties.AllResources.DLG_SAVE_KYBD_TITLE;
        }

        public override void Start()
        {
            base.Start();
            m_originalConfirmY = m_confirmLabel.ClientPosition.Y;
            // Keyboard detection stays off while the box has focus and is switched back on in
            // Stop.
            InputManager.Instance.KeyboardDetection = false;
            ButtonHints.Instance.SetDefaultHints();
            UpdateLayout();
            // The text box lives in the world's UI layer only while shown; Stop removes it.
            World.Instance.Add(m_textBox, "UI");
            m_textBox.HasFocus = true;
        }

        public override void OnGraphicsDeviceReset()
        {
            UpdateLayout();
        }

        private void UpdateLayout()
        {
            m_textBox.ClientPosition = new Vector2(0f, -70f - YOffset);
            m_msgLabel.ClientPosition       = new Vector2(0f, -140f - YOffset);
            m_confirmLabel.ClientPosition   = new Vector2(m_confirmLabel.ClientPosition.X, m_originalConfirmY - YOffset);
            m_cancelLabel.ClientPosition    = new Vector2(m_cancelLabel.ClientPosition.X, m_originalConfirmY - YOffset);
            m_divLabel.ClientPosition       = new Vector2(m_divLabel.ClientPosition.X, m_originalConfirmY - YOffset);
            // Display must be recalculated before the bounding boxes below are read, or the
            // background would be sized from old text.
            m_msgLabel.CalcDisplay();
            // resize the background
            if (m_background != null)
            {
                // have to make sure to update the bg after display is calc'd
                BoundingBox2D bb = BoundingBox2D.CreateMerged(m_msgLabel.ScreenBoundingBox, m_cancelLabel.ScreenBoundingBox);
                // The background covers message, cancel and confirm labels; the text box sits
                // between them, so it falls inside.
                bb = BoundingBox2D.CreateMerged(bb, m_confirmLabel.ScreenBoundingBox);
                UpdateBackground(bb);
            }
        }

        public override void Stop()
        {
            base.Stop();
            InputManager.Instance.KeyboardDetection = true;
            World.Instance.Remove(m_textBox);
        }

        /// <summary>
        /// Does not call base.Update; each frame only recolors the labels from m_highlightState.
        /// </summary>
        public override void Update(GameTime aTime)
        {
            m_msgLabel.Color = TextColor_Normal;

            // ok
            m_confirmLabel.Color = m_highlightState == HighlightState.Confirm ? TextColor_Highlight : TextColor_Normal;
            m_confirmLabel.DropShadowColor = m_highlightState == HighlightState.Confirm ? DropShadow_Highlight : DropShadow_Normal;

            // cancel
            m_cancelLabel.Color = m_highlightState == HighlightState.Cancel ? TextColor_Highlight : TextColor_Normal;
            m_cancelLabel.DropShadowColor = m_highlightState == HighlightState.Cancel ? DropShadow_Highlight : DropShadow_Normal;
        }

        /// <summary>
        /// Skipped while a save is already in progress so a second progress dialog is not queued.
        /// </summary>
        protected override void OnConfirm()
        {
            // avoid multiple dialogs
            if (World.Instance.GameManager.HasDialog(typeof(DialogSaveInProgress)))
                return;

            // Cut to 10 characters even though the box has the same limit.
            DialogSaveMenu.SaveDescription = m_textBox.GetString();
            if (DialogSaveMenu.SaveDescription.Length > 10)
            {
                DialogSaveMenu.SaveDescription = DialogSaveMenu.SaveDescription.Substring(0, 10);
            }

            // tell them clearly the save is in progress
            World.Instance.GameManager.AddDialogDeferred(DialogSaveInProgress.Create());

            // now allow things to update while saving
            DialogPauseMenu.SaveWhilePaused = true;

        }
    }
}
