/*
 * Shows a yes/no confirm dialog that offers casual difficulty, using the shared dialog colours,
 * bounce curves, font and sound cues. The constructor builds the message from two localized
 * strings. Confirming sets the campaign difficulty to Casual and saves the campaign options.
 */
using AngelXNA.UI;
using TBS.Properties;
using Microsoft.Xna.Framework;
using AngelXNA.Infrastructure;

namespace TBS
{
    internal class DialogTryCasual : DialogConfirm
    {
        public static DialogTryCasual Create()
        {
            return new DialogTryCasual();
        }

        public DialogTryCasual()
            : base("", AllResources.SAVEDEVICE_YES, AllResources.SAVEDEVICE_NO)
        {
            SetBackground("UI\\dialogue_confirm", 180, 100);

            TextColor_Highlight = TBSGameManager.DlgText_Selected;
            TextColor_Normal = TBSGameManager.DlgText_Normal;
            DropShadow_Highlight = TBSGameManager.DlgDrpShdw_Highlight;
            DropShadow_Normal = TBSGameManager.DlgDrpShdw_Normal;
            HighlightText_BounceCurveX = TBSGameManager.UITextBounceCurveX;
            HighlightText_BounceCurveY = TBSGameManager.UITextBounceCurveY;

            FontName = "ShowcardGothicTitle";

            SoundCue_Select = "2D_MenuSelect"; 
            SoundCue_Highlight = "2D_MenuHighlight"; 
            SoundCue_Cancel = "2D_MenuCancel"; 
            SoundCue_Start = "UI_Dialog_Enter";
            SoundCue_Stop = "UI_Dialog_Exit";

            // The base receives an empty message, so the label is cleared here and refilled with
            // the composed text.
            m_msgLabel.Clear();
            string locale = AllResources.Culture.TwoLetterISOLanguageName;
            string secondLine = AllResources.LOADTIP_TRYCASUAL_2;

            // Find a space close to middle and break line
            int i = secondLine.Length / 2;
            // Scans forward from the midpoint for the first space. For example, a 20-character
            // string with spaces at 6 and 13 starts at 10 and stops at 13, so the space begins the
            // second line.
            for (; i < secondLine.Length; i++)
            {
                if (secondLine[i] == ' ')
                    break;
            }
            // If there is no space at or after the midpoint, the break falls mid-word at the
            // midpoint. An empty string becomes just a newline.
            if (secondLine.Length == i)
                i = secondLine.Length / 2;
            secondLine = secondLine.Substring(0, i) + "\n" + secondLine.Substring(i, (secondLine.Length - i));
            
            string msg = AllResources.DLG_TRYCASUAL + "\n(" + secondLine + ")";
            m_msgLabel.AddText(msg);
        }

        protected override void OnConfirm()
        {
            TBSOptionsCampaign.Instance.Difficulty = TBSOptionsCampaign.DifficultyType.Casual;
            TBSOptionsCampaign.Save();
        }
    }
}
