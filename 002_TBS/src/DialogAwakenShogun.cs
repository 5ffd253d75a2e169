/*
 * A confirm dialog asking whether to awaken, with confirm and cancel choices styled from
 * TBSGameManager's dialog colors, drop shadows and bounce curves, plus menu sound cues and a title
 * font. Create reuses one instance and binds it to a unit owner, whose controller drives the
 * input, or to PlayerIndex.One when the owner is null. Start applies that controller again after
 * the base start and sets the default button hints. Stop drops the owner reference.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using AngelXNA.Infrastructure;
using AngelXNA.Infrastructure.Console;
using AngelXNA.UI;
using AngelXNA.Input;
using AngelXNA.Actors;
using AngelXNA.Level;

namespace TBS
{
    public class DialogAwakenShogun : DialogConfirm
    {
        static DialogAwakenShogun s_instance;

        UnitOwner m_player;

        public static DialogAwakenShogun Create(UnitOwner player)
        {
            if (s_instance == null)
            {
                s_instance = new DialogAwakenShogun();
            }
            s_instance.m_player = player;
            // A null owner falls back to controller one.
            s_instance.PlayerIndex = (player != null) ? player.ControlPlayerIndex : PlayerIndex.One;
            return s_instance;
        }

        private DialogAwakenShogun() : base(Properties.AllResources.DLG_AWAKEN, Properties.AllResources.DLG_CONFIRM, Properties.AllResources.DLG_CANCEL)
        {
            SetBackground("UI\\dialogue_confirm", 110, 90);

            TextColor_Highlight = TBSGameManager.DlgText_Selected;
            TextColor_Normal = TBSGameManager.DlgText_Normal;
            DropShadow_Highlight = TBSGameManager.DlgDrpShdw_Highlight;
            DropShadow_Normal = TBSGameManager.DlgDrpShdw_Normal;
            HighlightText_BounceCurveX = TBSGameManager.UITextBounceCurveX;
            HighlightText_BounceCurveY = TBSGameManager.UITextBounceCurveY;

            SoundCue_Select = "2D_MenuSelect";
            SoundCue_Highlight = "2D_MenuHighlight";
            SoundCue_Cancel = "2D_MenuCancel";
            SoundCue_Start = "UI_Dialog_Enter";
            SoundCue_Stop = "UI_Dialog_Exit";

            FontName = "ShowcardGothicTitle";
        }

        public override void Start()
        {
            base.Start();
            if (m_player != null)
            {
                // Set again after base.Start so the owner's controller holds whatever the base
                // did.
                PlayerIndex = m_player.ControlPlayerIndex;
            }
            ButtonHints.Instance.SetDefaultHints();
        }

        public override void Stop()
        {
            base.Stop();
            // Clears the owner so the reused instance does not keep it between shows.
            m_player = null;
        }
    }
}
