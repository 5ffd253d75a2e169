/*
 * Shows the modal saving message and also performs the save it announces. Start places the save
 * icon below the message. If unit actions are still running, Start unpauses the current screen so
 * they can finish. Update waits for those actions and pauses the screen again, then calls SaveGame
 * once with the slot and description left in DialogSaveMenu. After that it polls the main save
 * device and the four player save devices until none is busy and half a second has passed. Stop
 * removes the icon and clears every dialog.
 */
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.Infrastructure.Storage;
using AngelXNA.UI;

using Microsoft.Xna.Framework;
using TBS.Properties;

namespace TBS
{
    public class DialogSaveInProgress : DialogMessage
    {
        private static DialogSaveInProgress s_instance = null;
        private bool m_bWaitForActions;
        private bool m_bSaveStarted;
        private float m_timer;
        public static DialogSaveInProgress Create()
        {
            if (s_instance == null)
                s_instance = new DialogSaveInProgress();

            // Resets m_bDone so the reused instance does not finish at once because of its
            // previous run.
            s_instance.m_bDone = false;

            return s_instance;
        }
        private DialogSaveInProgress() : base(AllResources.DLG_SAVEICON_INPROGRESS, AllResources.DLG_CONFIRM)
        {
            SetBackground("UI\\dialogue_confirm", (int)85, (int)65);

            TextColor_Highlight = TBSGameManager.DlgText_Selected;
            TextColor_Normal = TBSGameManager.DlgText_Normal;

            DropShadow_Highlight = TBSGameManager.DlgDrpShdw_Highlight;
            DropShadow_Normal = TBSGameManager.DlgDrpShdw_Normal;

            SoundCue_Start = "UI_Dialog_Enter";
            SoundCue_Stop = "UI_Dialog_Exit";

            m_okLabel.Visible = false;

            FontName = "ShowcardGothicTitle";
        }

        public override void Start()
        {
            base.Start();
            
            m_msgLabel.ClientPosition = new Vector2(0, -135.0f);
            // Recomputes the label layout first, so the bounding box read below reflects the new
            // position.
            m_msgLabel.CalcDisplay();
               
            float resY = (float)World.Instance.Camera.WindowHeight / (float)BaseWindowHeight;

            // Places the icon at the label's bottom edge, minus half the window height, plus 40
            // scaled pixels. For example, a bottom edge at 400 in a 720 high window at scale 1
            // gives 400 − 360 + 40 = 80.
            DialogSaveIconNotify.Icon.ClientPosition = new Vector2(0, m_msgLabel.ResolutionAdjustedScreenBoundingBox.Max.Y - World.Instance.Camera.WindowHeight * 0.5f + 40 * resY);
            m_okLabel.Visible = false;

            World.Instance.Add(DialogSaveIconNotify.Icon, "UI");
            DialogSaveIconNotify.Icon.PlayAnim(0, true);

            BoundingBox2D iconBB = new BoundingBox2D(DialogSaveIconNotify.Icon.ScreenBoundingBox.Min - Vector2.One * 20.0f, DialogSaveIconNotify.Icon.ScreenBoundingBox.Max + Vector2.One * 20.0f);
            BoundingBox2D merged = BoundingBox2D.CreateMerged(m_msgLabel.ScreenBoundingBox, iconBB);
            
            UpdateBackground(merged);

            m_timer = 0.0f;

            m_bSaveStarted = false;

            // The screen is unpaused and enabled only while actions are pending; Update pauses and
            // disables it again once they are done.
            m_bWaitForActions = UnitActionManager.Instance.HasActions();
            if (m_bWaitForActions)
            {
                World.Instance.GameManager.GetCurrentScreen().Unpause();
                World.Instance.GameManager.GetCurrentScreen().Enabled = true;
            }
        }

        public override void Update(GameTime aTime)
        {
            base.Update(aTime);

            m_timer += (float)aTime.ElapsedGameTime.TotalSeconds;

            #region Wait for proper task to complete

            if (m_bWaitForActions)
            {
                // The save cannot start in the frame that finishes the actions, because of the
                // return below; it begins on a later frame.
                if (!UnitActionManager.Instance.HasActions())
				{
                    m_bWaitForActions = false;
                    World.Instance.GameManager.GetCurrentScreen().Pause();
                    World.Instance.GameManager.GetCurrentScreen().Enabled = false;
                }

				return;
            }

            #endregion

            #region Wait for process to complete

            bool bMasterSaveFail;
            if (!m_bSaveStarted)
            {
                // When SaveGame returns false and the game is not asynchronous, this dialog closes
                // and DialogSaveNoSpace is queued. Otherwise the save overlay is hidden and
                // polling begins on the next frame.
                bMasterSaveFail = ((TBSGameManager)World.Instance.GameManager).SaveGame(ScreenPlayLevel.InCampaignMode, ScreenPlayLevel.NumArmies, DialogSaveMenu.SaveSlot, DialogSaveMenu.SaveDescription, true);

                if (!bMasterSaveFail && !ScreenPlayLevel.IsAsyncGame)
                {
                    m_bDone = true;
                    World.Instance.GameManager.AddDialog(new DialogSaveNoSpace());
                }
                else
                {
                    // no need for this silly overlay, this menu is the message
                    SaveAsyncIcon.Instance.Visible = false;
                    m_bSaveStarted = true;
                }
                return;
            }

            bool bDone = true;

            ISaveDevice saveDevice = World.Instance.GameManager.SaveDevice;
            if (saveDevice is IAsyncSaveDevice)
                if (((IAsyncSaveDevice)saveDevice).IsBusy)
                    bDone = false;

            // Checks player indices 0 to 3 and stops at the first busy device.
            for (int i = 0; i < 4 && bDone != false; ++i)
            {
                saveDevice = World.Instance.GameManager.GetPlayerSaveDevice((PlayerIndex)i);
                if (saveDevice is IAsyncSaveDevice)
                    if (((IAsyncSaveDevice)saveDevice).IsBusy)
                        bDone = false;
            }
            
            // The timer has counted since Start, including any time spent waiting for actions, so
            // the half-second minimum is often already met.
            m_bDone = bDone && m_timer > 0.5f;

            #endregion
        }

        public override void Stop()
        {
            base.Stop();
            World.Instance.Remove(DialogSaveIconNotify.Icon);
            // Clears every dialog, which also closes the save menu underneath this one.
            World.Instance.GameManager.ClearAllDialogs();
        }

        protected override void OnConfirm()
        {
            // Confirming never closes this dialog.
            m_bDone = false;
        }
    }
}
