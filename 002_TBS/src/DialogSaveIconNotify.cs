/*
 * Shows a one-button message dialog about the save indicator, with the animated save icon placed
 * between the message and the OK label. The icon is one static sprite widget, built on first
 * access and shared by every instance, so Start adds it to the UI layer and Stop removes it before
 * the base dialog stops. Start lays the parts out from top to bottom, placing each one from the
 * measured bottom of the one above it.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.UI;
using TBS.Properties;

namespace TBS
{
    public class DialogSaveIconNotify : DialogMessage
    {
        private static UISpriteWidget s_icon;

        public static UISpriteWidget Icon
        {
            get
            {
                // Built only once; its position and size are fixed with no base-resolution
                // scaling, and blending is switched off only if the sprite file produced a sprite
                // object.
                if (s_icon == null)
                {
                    s_icon = new UISpriteWidget();
                    s_icon.ClientDock = UIWidget.ClientDockType.MiddleCenter;
                    s_icon.ClientPosition = new Vector2(0, 115);
                    s_icon.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.None;
                    s_icon.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.None;
                    s_icon.LoadASEFile("Anims\\UI\\saveicon.ase", true);
                    s_icon.ScreenSize = new Vector2(40, 40);
                    if (s_icon.SpriteObject != null)
                        s_icon.SpriteObject.BlendEnable = false;
                }
                return s_icon;
            }
        }

        public DialogSaveIconNotify(Microsoft.Xna.Framework.PlayerIndex pi)
            : base(AllResources.DLG_SAVEICON_NOTIFY, AllResources.DLG_OK)
        {
            this.PlayerIndex = pi;

            SetBackground("UI\\dialogue_confirm", 90, 130);

            TextColor_Highlight = TBSGameManager.DlgText_Selected;
            TextColor_Normal = TBSGameManager.DlgText_Normal;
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

            // Messages of four or more lines start 25 units higher, at -200 instead of -175.
            // CalcDisplay runs before the icon is placed so the label's bounding box is up to
            // date.
            m_msgLabel.ClientPosition = new Vector2(0, m_msgLabel.GetLineCount() > 3 ? -200 : -175);
            m_msgLabel.CalcDisplay();

            // Subtracts half the window height to turn the label's screen-space bottom into an
            // offset from the middle-center dock, then adds a 50-unit gap: with a 720-high window
            // and a label bottom at 300, the icon goes to 300 - 360 + 50 = -10.
            Icon.ClientPosition = new Vector2(0, m_msgLabel.ResolutionAdjustedScreenBoundingBox.Max.Y - World.Instance.Camera.WindowHeight * 0.5f + 50);

            m_okLabel.ClientPosition = new Vector2(0, Icon.ResolutionAdjustedScreenBoundingBox.Max.Y - World.Instance.Camera.WindowHeight * 0.5f + 40);
            m_okLabel.CalcDisplay();

            // The background is sized from the two labels only; the icon sits between them, so the
            // merged box covers it.
            BoundingBox2D merged = BoundingBox2D.CreateMerged(m_msgLabel.ScreenBoundingBox, m_okLabel.ScreenBoundingBox);
            UpdateBackground(merged);

            World.Instance.Add(Icon, "UI");
            Icon.PlayAnim(0, true);
        }

        public override void Stop()
        {
            World.Instance.Remove(Icon);
            base.Stop();
        }
    }
}
