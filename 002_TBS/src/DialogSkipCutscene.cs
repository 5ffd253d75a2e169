/*
 * Pause menu shown over cutscenes with Resume and Skip entries. Start pauses the music, mutes the
 * other sound categories, binds the cancel inputs and pauses the Switchboard. Stop reverses each
 * of these, but it resumes the music only when OnSelected has not already handled it. Skip either
 * clears a running DialogCutsceneIsland or moves to the world map.
 */
using AngelXNA.Infrastructure;
using AngelXNA.Input;
using AngelXNA.Messaging;
using AngelXNA.UI;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;
using TBS.Properties;

namespace TBS
{
    public class DialogSkipCutscene : DialogMenuList
    {
        #region Member Data

        // Whether or not the user has already handled the music situation
        // e.g. pressed the resume menu item, which would have resumed the music
        private bool m_bMusicAlreadyHandled;

        #endregion

        #region Constructors/Destructors

        /// <summary>
        /// Items are added in order, giving Resume index 0 and Skip index 1, which OnSelected
        /// relies on. Resume sits 1.5 line spaces above Skip.
        /// </summary>
        public DialogSkipCutscene()
            : base()
        {
            this.TextColor_Highlight = TBSGameManager.DlgText_Selected;
            this.TextColor_Normal = TBSGameManager.DlgText_Normal;
            this.TextColor_Disabled = TBSGameManager.DlgText_Disabled;
            this.DropShadow_Highlight = TBSGameManager.DlgDrpShdw_Highlight;
            this.DropShadow_Normal = TBSGameManager.DlgDrpShdw_Normal;
            this.ClientDock = UIWidget.ClientDockType.MiddleCenter;

            AddMenuItem(0.0f, -1.5f*TBSGameManager.DlgLineSpace, AllResources.DLG_CUTSCENE_RESUME, "ShowcardGothicTitle");
            AddMenuItem(0.0f, 0.0f, AllResources.DLG_CUTSCENE_SKIP, "ShowcardGothicTitle");

            SoundCue_Select = "2D_MenuSelect";
            SoundCue_Highlight = "2D_MenuHighlight";
            SoundCue_Start = "UI_Dialog_Enter";
            SoundCue_Stop = "UI_Dialog_Exit";

            HighlightText_BounceCurveX = TBSGameManager.UITextBounceCurveX;
            HighlightText_BounceCurveY = TBSGameManager.UITextBounceCurveY;

            SetBackground("UI\\dialogue_confirm", 70, 60);
        }

        #endregion

        #region Public Functions

        /// <summary>
        /// The flag is reset on each Start because the same instance can be shown again. Pausing
        /// the Switchboard holds back messages until Stop unpauses it.
        /// </summary>
        public override void Start()
        {
            base.Start();

            m_bMusicAlreadyHandled = false;
            World.Instance.SoundManager.PauseCategory("Music");
            World.Instance.SoundManager.Mute("Default");
            World.Instance.SoundManager.Mute("Dialogue");
            World.Instance.SoundManager.Mute("Ambient");

            // Menu input is taken from the first controller.
            PlayerIndex = Screen.GetFirstController();

            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.Start, this.OnCancelButtonDown, this);
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.Back, this.OnCancelButtonDown, this);
            InputManager.Instance.AssignOnKeyDownDelegate(Keys.Escape, this.OnCancelKeyDown, this);

            Switchboard.Instance.Pause();
        }

        /// <summary>
        /// Unmuting and unbinding are unconditional. The music is resumed only if neither menu
        /// choice already resumed or stopped it, for example when the dialog is cancelled.
        /// </summary>
        public override void Stop()
        {
            base.Stop();

            if (!m_bMusicAlreadyHandled)
            {
                World.Instance.SoundManager.ResumeCategory("Music");
            }
            World.Instance.SoundManager.Unmute("Default");
            World.Instance.SoundManager.Unmute("Dialogue");
            World.Instance.SoundManager.Unmute("Ambient");

            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.Start, this.OnCancelButtonDown, this);
            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.Back, this.OnCancelButtonDown, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(Keys.Escape, this.OnCancelKeyDown, this);

            Switchboard.Instance.Unpause();
        }

        #endregion

        #region Private Functions

        /// <summary>
        /// Resume restarts the music itself and sets the flag, so Stop doesn't resume it a second
        /// time.
        /// </summary>
        protected override void OnSelected(int menuIndex)
        {
            // The menu items are
            // 
            // 0 - RESUME
            // 1 - SKIP
            // 
            if (menuIndex == 0)
            {
                World.Instance.SoundManager.ResumeCategory("Music");
                m_bMusicAlreadyHandled = true;
            }
            // Skip
            else if (1 == menuIndex)
            {
                // The music is stopped, and the flag set below keeps Stop from resuming it.
                World.Instance.SoundManager.StopCategory("Music", SoundManager.AudioStopOptions.Immediate);

                // The island cutscene is ended through Clear, which makes its IsDone return true.
                // Any other case moves to the world map.
                if (World.Instance.GameManager.HasDialog(typeof (DialogCutsceneIsland)))
                {
                    Dialog cutscene = World.Instance.GameManager.GetDialog(typeof (DialogCutsceneIsland));
                    if (cutscene != null)
                    {
                        cutscene.Clear();
                    }
                }
                else
                {
                    World.Instance.GameManager.MoveTo("WorldMap");
                }
                
                m_bMusicAlreadyHandled = true;
            }
        }

        #endregion
    }
}
