/*
 * Runs the PC controls dialog, which shows a background layout, three mouse hint labels and a
 * column of key-cap widgets, and lets the player rebind eleven of those keys (the Escape cap is
 * shown but cannot be rebound). Create builds one shared instance whose constructor makes every
 * widget once. Start refreshes the key labels from TBSOptionsCampaign, lays them out, registers
 * the Enter, Space and Escape handlers and adds everything to the "UI" layer. Stop reverses that
 * and saves the options if a key was changed. The selection moves with up/down in Update or by
 * mouse hover, and Enter or a double-click opens a CustomizeKeyTextBox through
 * CustomizeKeySelector. That box's OnKey calls the static CustomizeKey, which validates the key,
 * writes the option and raises m_bStopEditing; the next Update then calls EditStop, which rewrites
 * and re-lays the label.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using AngelXNA.UI;
using AngelXNA.Input;
using AngelXNA.Infrastructure;
using AngelXNA.Actors;
using AngelXNA.Util;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

using Microsoft.Xna.Framework.Input.Touch;

namespace TBS
{
    /// <summary>
    /// Relies on m_bkgd, m_contLabel, PlayerIndex, OnKeyDown and the mouse event overrides
    /// inherited from DialogControls, whose behaviour is defined there.
    /// </summary>
    public class DialogControlsPC : DialogControls
    {
        /// <summary>
        /// Height of every key-cap image, also passed as the starting width of the single-character
        /// caps; ResetKey replaces both with a size fitted to the label before anything is shown.
        /// </summary>
        const int KEY_IMAGE_HEIGHT = 42;
    
        /// <summary>
        /// The one shared dialog; the static CustomizeKey and CustomizeKeySelector.EditStop reach
        /// the dialog's state through it, so Create must have run before any key is edited.
        /// </summary>
        static DialogControlsPC s_instance = null;

        /// <summary>
        /// Hint labels for the mouse wheel and buttons, placed at fixed screen positions at the end
        /// of the constructor.
        /// </summary>
        UILabel m_zoomLabel = null;
        UILabel m_leftMouseLabel = null;
        UILabel m_rightMouseLabel = null;

        /// <summary>
        /// Key-cap images; each one is sized and positioned together with its label and info pair
        /// by ResetKey.
        /// </summary>
        UIWidget m_spaceKey = null;
        UIWidget m_enterKey = null;
        UIWidget m_escapeKey = null;
        UIWidget m_xKey = null;
        UIWidget m_yKey = null;
        UIWidget m_iKey = null;
        UIWidget m_bKey = null;
        UIWidget m_chatKey = null;
        UIWidget m_upKey = null;
        UIWidget m_leftKey = null;
        UIWidget m_downKey = null;
        UIWidget m_rightKey = null;
        
        /// <summary>
        /// Labels drawn centred on each cap; their Text property is what CustomizeKey compares
        /// against to find a key that is already bound.
        /// </summary>
        UILabel m_spaceLabel = null;
        UILabel m_enterLabel = null;
        UILabel m_escapeLabel = null;
        UILabel m_xLabel = null;
        UILabel m_yLabel = null;
        UILabel m_iLabel = null;
        UILabel m_bLabel = null;
        UILabel m_chatLabel = null;
        UILabel m_upLabel = null;
        UILabel m_leftLabel = null;
        UILabel m_downLabel = null;
        UILabel m_rightLabel = null;
        
        /// <summary>
        /// Description labels placed 10 pixels to the right of each cap.
        /// </summary>
        UILabel m_spaceInfo = null;
        UILabel m_enterInfo = null;
        UILabel m_escapeInfo = null;
        UILabel m_xInfo = null;
        UILabel m_yInfo = null;
        UILabel m_iInfo = null;
        UILabel m_bInfo = null;
        UILabel m_chatInfo = null;
        UILabel m_upInfo = null;
        UILabel m_leftInfo = null;
        UILabel m_downInfo = null;
        UILabel m_rightInfo = null;
        
        /// <summary>
        /// Draws the outline around the selected entry and owns the text box used while an entry is
        /// being edited.
        /// </summary>
        CustomizeKeySelector m_customizeKeySelector = null;
        /// <summary>
        /// Raised by CustomizeKey from inside the text box's key callback; Update performs the
        /// actual EditStop on its next pass and then lowers the flag.
        /// </summary>
        bool m_bStopEditing = false;
        /// <summary>
        /// Set by EditStop and checked by Stop, which saves TBSOptionsCampaign only when this is
        /// true.
        /// </summary>
        bool m_bKeysEdited = false;
        
        /// <summary>
        /// Seconds left before Update reacts to up/down again; while it is positive Update only
        /// counts it down and returns.
        /// </summary>
        float m_inputDelay = 0.0f;
        
        /// <summary>
        /// Groups one rebindable entry's cap, name label, description label and cached bounds, so
        /// that navigation, hit tests and the outline can treat it as one item.
        /// </summary>
        class CustomKey
        {
            public UIWidget m_image;
            public UILabel m_label;
            public UILabel m_info;
            /// <summary>
            /// Padded union of the three widgets' screen boxes, used for mouse hit tests and for
            /// the outline size; it is stale after any relayout until CalcBB runs again.
            /// </summary>
            public BoundingBox2D m_bb;
            
            public CustomKey(UIWidget w, UILabel l, UILabel i)
            {
                m_image = w;
                m_label = l;
                m_info = i;
                m_bb = CalcBB();
            }
            
            /// <summary>
            /// CalcDisplay runs first so the label boxes reflect their current text. The three
            /// boxes are merged, the right edge is pushed out by 10 and the top-left corner is
            /// pulled in by 5 on each axis. For example, a cap at (200,168)-(248,210) with info
            /// text ending at x 400 gives (195,163)-(410,210).
            /// </summary>
            public BoundingBox2D CalcBB()
            {
                m_label.CalcDisplay();
                m_info.CalcDisplay();
                Vector2 pad = new Vector2(5.0f, 5.0f);
                BoundingBox2D bb = BoundingBox2D.CreateMerged(m_image.ResolutionAdjustedScreenBoundingBox, m_label.ResolutionAdjustedScreenBoundingBox);
                bb = BoundingBox2D.CreateMerged(bb, m_info.ResolutionAdjustedScreenBoundingBox);
                bb.Max.X += 10.0f;
                bb.Min -= pad;
                return bb;
            }
        }
        /// <summary>
        /// Order matters: the index here is m_curkey, and CustomizeKey maps it to an option by
        /// position: 0 Order, 1 EndTurn, 2 PlayerInfo, 3 Attack, 4 Use, 5 Cancel, 6 AsyncChat, 7
        /// Up, 8 Left, 9 Down and 10 Right.
        /// </summary>
        List<CustomKey> m_customizeKeyList = null;
        /// <summary>
        /// Index into m_customizeKeyList of the selected entry, kept in 0..Count-1 by Update's
        /// wrap-around and by mouse hover.
        /// </summary>
        int m_curkey = 0;

        /// <summary>
        /// Text box that captures a single key press as the new binding for the selected entry.
        /// </summary>
        private class CustomizeKeyTextBox : UITextBox
        {
            public CustomizeKeyTextBox()
            {
                BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.None;
                HorizontalAlignment = TextActor.Alignment.Center;
                VerticalAlignment = UILabel.VerticalAlignmentType.Center;
                Color = Color.Black;
                FontName = "ShowcardGothicUIMed";
            }
            
            /// <summary>
            /// Shows the enum name of the key, the same form CustomizeKey uses with k.ToString()
            /// when it checks for duplicates.
            /// </summary>
            protected override String ConvertKeyToString(Keys k)
            {
                return k.ToString();
            }

            /// <summary>
            /// The key is handed to the base text box only when CustomizeKey accepts it, so a
            /// rejected key leaves the box unchanged and plays the cancel sound instead.
            /// </summary>
            protected override void OnKey(Keys k)
            {
                if (DialogControlsPC.CustomizeKey(k))
                {
                    base.OnKey(k);
                    World.Instance.SoundManager.PlayInGameSound("2D_MenuSelect", this);
                }
                else
                {
                    World.Instance.SoundManager.PlayInGameSound("TargetAttack_Cancel", this);
                }
            }
            /// <summary>
            /// While focused, the inherited OnKeyDown is also registered for Enter, Tab, the
            /// editing keys, F1 to F12, punctuation and the left and right modifier keys.
            /// </summary>
            protected override void OnFocusGained()
            {
                base.OnFocusGained();
                InputManager.Instance.AssignOnKeyDownDelegate(Keys.Enter, OnKeyDown, this, true);
                InputManager.Instance.AssignOnKeyDownDelegate(Keys.Tab, OnKeyDown, this, true);
                InputManager.Instance.AssignOnKeyDownDelegate(Keys.Delete, OnKeyDown, this, true);
                InputManager.Instance.AssignOnKeyDownDelegate(Keys.Insert, OnKeyDown, this, true);
                InputManager.Instance.AssignOnKeyDownDelegate(Keys.Back, OnKeyDown, this, true);
                InputManager.Instance.AssignOnKeyDownDelegate(Keys.Home, OnKeyDown, this, true);
                InputManager.Instance.AssignOnKeyDownDelegate(Keys.End, OnKeyDown, this, true);
                InputManager.Instance.AssignOnKeyDownDelegate(Keys.PageDown, OnKeyDown, this, true);
                InputManager.Instance.AssignOnKeyDownDelegate(Keys.PageUp, OnKeyDown, this, true);
                InputManager.Instance.AssignOnKeyDownDelegate(Keys.F1, OnKeyDown, this, true);
                InputManager.Instance.AssignOnKeyDownDelegate(Keys.F2, OnKeyDown, this, true);
                InputManager.Instance.AssignOnKeyDownDelegate(Keys.F3, OnKeyDown, this, true);
                InputManager.Instance.AssignOnKeyDownDelegate(Keys.F4, OnKeyDown, this, true);
                InputManager.Instance.AssignOnKeyDownDelegate(Keys.F5, OnKeyDown, this, true);
                InputManager.Instance.AssignOnKeyDownDelegate(Keys.F6, OnKeyDown, this, true);
                InputManager.Instance.AssignOnKeyDownDelegate(Keys.F7, OnKeyDown, this, true);
                InputManager.Instance.AssignOnKeyDownDelegate(Keys.F8, OnKeyDown, this, true);
                InputManager.Instance.AssignOnKeyDownDelegate(Keys.F9, OnKeyDown, this, true);
                InputManager.Instance.AssignOnKeyDownDelegate(Keys.F10, OnKeyDown, this, true);
                InputManager.Instance.AssignOnKeyDownDelegate(Keys.F11, OnKeyDown, this, true);
                InputManager.Instance.AssignOnKeyDownDelegate(Keys.F12, OnKeyDown, this, true);
                InputManager.Instance.AssignOnKeyDownDelegate(Keys.OemComma, OnKeyDown, this, true);
                InputManager.Instance.AssignOnKeyDownDelegate(Keys.OemPeriod, OnKeyDown, this, true);
                InputManager.Instance.AssignOnKeyDownDelegate(Keys.OemQuestion, OnKeyDown, this, true);
                InputManager.Instance.AssignOnKeyDownDelegate(Keys.OemSemicolon, OnKeyDown, this, true);
                InputManager.Instance.AssignOnKeyDownDelegate(Keys.OemQuotes, OnKeyDown, this, true);
                InputManager.Instance.AssignOnKeyDownDelegate(Keys.OemOpenBrackets, OnKeyDown, this, true);
                InputManager.Instance.AssignOnKeyDownDelegate(Keys.OemCloseBrackets, OnKeyDown, this, true);
                InputManager.Instance.AssignOnKeyDownDelegate(Keys.LeftControl, OnKeyDown, this, true);
                InputManager.Instance.AssignOnKeyDownDelegate(Keys.RightControl, OnKeyDown, this, true);
                InputManager.Instance.AssignOnKeyDownDelegate(Keys.LeftAlt, OnKeyDown, this, true);
                InputManager.Instance.AssignOnKeyDownDelegate(Keys.RightAlt, OnKeyDown, this, true);
                InputManager.Instance.AssignOnKeyDownDelegate(Keys.LeftShift, OnKeyDown, this, true);
                InputManager.Instance.AssignOnKeyDownDelegate(Keys.RightShift, OnKeyDown, this, true);
            }
            /// <summary>
            /// Removes exactly the list registered in OnFocusGained; the two lists must be changed
            /// together, or a handler stays registered after focus is lost.
            /// </summary>
            protected override void OnFocusLost()
            {
                base.OnFocusLost();
                InputManager.Instance.RemoveOnKeyDownDelegate(Keys.Enter, OnKeyDown, this);
                InputManager.Instance.RemoveOnKeyDownDelegate(Keys.Tab, OnKeyDown, this);
                InputManager.Instance.RemoveOnKeyDownDelegate(Keys.Delete, OnKeyDown, this);
                InputManager.Instance.RemoveOnKeyDownDelegate(Keys.Insert, OnKeyDown, this);
                InputManager.Instance.RemoveOnKeyDownDelegate(Keys.Back, OnKeyDown, this);
                InputManager.Instance.RemoveOnKeyDownDelegate(Keys.Home, OnKeyDown, this);
                InputManager.Instance.RemoveOnKeyDownDelegate(Keys.End, OnKeyDown, this);
                InputManager.Instance.RemoveOnKeyDownDelegate(Keys.PageDown, OnKeyDown, this);
                InputManager.Instance.RemoveOnKeyDownDelegate(Keys.PageUp, OnKeyDown, this);
                InputManager.Instance.RemoveOnKeyDownDelegate(Keys.F1, OnKeyDown, this);
                InputManager.Instance.RemoveOnKeyDownDelegate(Keys.F2, OnKeyDown, this);
                InputManager.Instance.RemoveOnKeyDownDelegate(Keys.F3, OnKeyDown, this);
                InputManager.Instance.RemoveOnKeyDownDelegate(Keys.F4, OnKeyDown, this);
                InputManager.Instance.RemoveOnKeyDownDelegate(Keys.F5, OnKeyDown, this);
                InputManager.Instance.RemoveOnKeyDownDelegate(Keys.F6, OnKeyDown, this);
                InputManager.Instance.RemoveOnKeyDownDelegate(Keys.F7, OnKeyDown, this);
                InputManager.Instance.RemoveOnKeyDownDelegate(Keys.F8, OnKeyDown, this);
                InputManager.Instance.RemoveOnKeyDownDelegate(Keys.F9, OnKeyDown, this);
                InputManager.Instance.RemoveOnKeyDownDelegate(Keys.F10, OnKeyDown, this);
                InputManager.Instance.RemoveOnKeyDownDelegate(Keys.F11, OnKeyDown, this);
                InputManager.Instance.RemoveOnKeyDownDelegate(Keys.F12, OnKeyDown, this);
                InputManager.Instance.RemoveOnKeyDownDelegate(Keys.OemComma, OnKeyDown, this);
                InputManager.Instance.RemoveOnKeyDownDelegate(Keys.OemPeriod, OnKeyDown, this);
                InputManager.Instance.RemoveOnKeyDownDelegate(Keys.OemQuestion, OnKeyDown, this);
                InputManager.Instance.RemoveOnKeyDownDelegate(Keys.OemSemicolon, OnKeyDown, this);
                InputManager.Instance.RemoveOnKeyDownDelegate(Keys.OemQuotes, OnKeyDown, this);
                InputManager.Instance.RemoveOnKeyDownDelegate(Keys.OemOpenBrackets, OnKeyDown, this);
                InputManager.Instance.RemoveOnKeyDownDelegate(Keys.OemCloseBrackets, OnKeyDown, this);
                InputManager.Instance.RemoveOnKeyDownDelegate(Keys.LeftControl, OnKeyDown, this);
                InputManager.Instance.RemoveOnKeyDownDelegate(Keys.RightControl, OnKeyDown, this);
                InputManager.Instance.RemoveOnKeyDownDelegate(Keys.LeftAlt, OnKeyDown, this);
                InputManager.Instance.RemoveOnKeyDownDelegate(Keys.RightAlt, OnKeyDown, this);
                InputManager.Instance.RemoveOnKeyDownDelegate(Keys.LeftShift, OnKeyDown, this);
                InputManager.Instance.RemoveOnKeyDownDelegate(Keys.RightShift, OnKeyDown, this);
            }
        }

        /// <summary>
        /// Outline widget for the selected entry that also drives editing: Select sets the target,
        /// EditStart opens the box, and then either EditStop commits the change or EditCancel
        /// abandons it.
        /// </summary>
        private class CustomizeKeySelector : UIWidget
        {
            bool m_bEditing = false;
            /// <summary>
            /// Entry being outlined or edited; Select must set it before EditStart or EditStop run,
            /// and Start does that by selecting index 0.
            /// </summary>
            CustomKey m_key = null;
            /// <summary>
            /// Created once in the constructor and added to or removed from the world on each edit.
            /// </summary>
            UITextBox m_editBox = null;

            public CustomizeKeySelector()
            {
                BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.None;
                m_editBox = new CustomizeKeyTextBox();
                Color = Color.Black;
            }
            
            public bool IsEditing()
            {
                return m_bEditing;
            }
            
            /// <summary>
            /// Places the box at the label's x and at the top of its bounds, clears it, adds it to
            /// the UI layer and gives it focus. The label is hidden so that only the box shows.
            /// </summary>
            public void EditStart()
            {
                m_editBox.ScreenPosition = new Vector2(m_key.m_label.ResolutionAdjustedScreenPosition.X, m_key.m_label.ResolutionAdjustedScreenBoundingBox.Min.Y);
                m_editBox.BackgroundColor = Color.White;
                m_editBox.Clear();
                World.Instance.Add(m_editBox, "UI");
                m_editBox.HasFocus = true;
                m_key.m_label.Visible = false;
                m_bEditing = true;
            }
            
            /// <summary>
            /// Removes the box and shows the old label again; the label text is not touched.
            /// </summary>
            public void EditCancel()
            {
                World.Instance.Remove(m_editBox);
                m_bEditing = false;
                m_key.m_label.Visible = true;
            }
            
            /// <summary>
            /// Copies the box's string into both the label's Text, which CustomizeKey compares, and
            /// its displayed text. ResetKey then refits the cap and bounds to the new text, Select
            /// resizes the outline, and the dialog is flagged so that Stop saves.
            /// </summary>
            public void EditStop()
            {
                World.Instance.Remove(m_editBox);
                m_bEditing = false;
                m_key.m_label.Clear();
                String s = m_editBox.GetString();
                m_key.m_label.Text = s;
                m_key.m_label.AddText(s);
                m_key.m_label.Visible = true;
                ResetKey(m_key);
                Select(m_key);
                DialogControlsPC.s_instance.m_bKeysEdited = true;
            }
            
            /// <summary>
            /// Places the outline 5 pixels up and left of the cap and sizes it from the cached
            /// bounds. Because CalcBB also pulls its minimum in by 5, the outline sits on the box
            /// whenever the cap is the top-left-most widget.
            /// </summary>
            public void Select(CustomKey key)
            {
                m_key = key;
                Vector2 pad = new Vector2(5.0f, 5.0f);
                ScreenPosition = key.m_image.ResolutionAdjustedScreenPosition - pad;
                ScreenSize = key.m_bb.Max - key.m_bb.Min;
            }
            
            /// <summary>
            /// Draws four 5-pixel bars from the default texture: left, top, bottom and right. The
            /// bottom bar is 5 pixels wider so that it covers the lower-right corner. Nothing is
            /// drawn when there is no default texture.
            /// </summary>
            public override void Render(Camera aCamera, GraphicsDevice aDevice)
            {
                Texture2D tex = Actor.GetDefaultTexture();
                if (tex == null)
                {
                    return;
                }
                World.Instance.RenderStateManager.Begin(ObjectSpace.SCREEN_SPACE);
                // primitive outline box
                Rectangle rc = new Rectangle((int)m_screenPosAdjustRes.X, (int)m_screenPosAdjustRes.Y, 5, (int)m_screenSizeAdjustRes.Y);
                World.Instance.RenderStateManager.Draw(tex, rc, Color);
                rc = new Rectangle((int)m_screenPosAdjustRes.X, (int)m_screenPosAdjustRes.Y, (int)m_screenSizeAdjustRes.X, 5);
                World.Instance.RenderStateManager.Draw(tex, rc, Color);
                rc = new Rectangle((int)m_screenPosAdjustRes.X, (int)(m_screenPosAdjustRes.Y + m_screenSizeAdjustRes.Y), (int)(m_screenSizeAdjustRes.X+5), 5);
                World.Instance.RenderStateManager.Draw(tex, rc, Color);
                rc = new Rectangle((int)(m_screenPosAdjustRes.X + m_screenSizeAdjustRes.X), (int)m_screenPosAdjustRes.Y, 5, (int)m_screenSizeAdjustRes.Y);
                World.Instance.RenderStateManager.Draw(tex, rc, Color);
            }
            
            /// <summary>
            /// Commits an open edit when the selector leaves the world, which happens when Stop
            /// removes it.
            /// </summary>
            public override void RemovedFromWorld()
            {
                if (m_bEditing)
                {
                    EditStop();
                }
                base.RemovedFromWorld();
            }
        }

        /// <summary>
        /// Builds a black, top-aligned hint label in the medium UI font that keeps its base size;
        /// the left mouse label's font is changed to the small one afterwards.
        /// </summary>
        private UILabel CreateLabel(String s, TextActor.Alignment align)
        {
            UILabel l = new UILabel();
            l.FontName = "ShowcardGothicUIMed";
            l.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.None;
            l.HorizontalAlignment = align;
            l.VerticalAlignment = UILabel.VerticalAlignmentType.Top;
            l.Color = Color.Black;
            l.LineSpacing = -10;
            l.AddText(s);
            return l;
        }
        /// <summary>
        /// Creates a cap image at (x, y) with the given width, plus a centred key label and a
        /// left-aligned info label. Only the image is positioned here; the two labels get their
        /// positions from ResetKey.
        /// </summary>
        private void CreateKey(String key, String info, int x, int y, int width, out UIWidget keyImage, out UILabel keyLabel, out UILabel infoLabel)
        {
            keyImage = new UIWidget();
            keyImage.SetSprite("UI\\key");
            keyImage.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.None;
            keyImage.ScreenSize = new Vector2((float)width, (float)KEY_IMAGE_HEIGHT);
            keyImage.ScreenPosition = new Vector2((float)x, (float)y);
            keyLabel = new UILabel();
            keyLabel.FontName = "ShowcardGothicUIMed";
            keyLabel.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.None;
            keyLabel.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.None;
            keyLabel.HorizontalAlignment = TextActor.Alignment.Center;
            keyLabel.VerticalAlignment = UILabel.VerticalAlignmentType.Center;
            keyLabel.Color = Color.Black;
            keyLabel.Text = key;
            keyLabel.AddText(key);
            infoLabel = new UILabel();
            infoLabel.FontName = "ShowcardGothicUIMed";
            infoLabel.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.None;
            infoLabel.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.None;
            infoLabel.HorizontalAlignment = TextActor.Alignment.Left;
            infoLabel.VerticalAlignment = UILabel.VerticalAlignmentType.Center;
            infoLabel.Color = Color.Black;
            infoLabel.AddText(info);
        }

        /// <summary>
        /// Validates a pressed key for the selected entry and, if it is valid, writes it into
        /// TBSOptionsCampaign. It returns false for a duplicate or reserved key and true otherwise,
        /// which lets CustomizeKeyTextBox.OnKey choose the sound and whether the box accepts the
        /// key.
        /// </summary>
        private static bool CustomizeKey(Keys k)
        {
            // Make sure the new key isn't mapped to other buttons
            bool bAlreadyUsed = false;
            // The selected entry itself is skipped, so pressing the key it already has is
            // accepted. If entry 3 shows "X" and X is pressed for entry 0, the key is rejected.
            for (int i = 0; i < s_instance.m_customizeKeyList.Count; ++i)
            {
                if (i != s_instance.m_curkey)
                {
                    if (s_instance.m_customizeKeyList[i].m_label.Text == k.ToString())
                    {
                        bAlreadyUsed = true;
                        break;
                    }
                }
            }
            
            // Check that it's not used for system purposes (exit, numpad)
            if (!bAlreadyUsed)
            {
                // Escape, the numpad digits, Decimal and the plus/minus keys are refused even when
                // no entry uses them.
                switch (k)
                {
                    case Keys.Escape:
                    case Keys.NumPad0:
                    case Keys.NumPad1:
                    case Keys.NumPad2:
                    case Keys.NumPad3:
                    case Keys.NumPad4:
                    case Keys.NumPad5:
                    case Keys.NumPad6:
                    case Keys.NumPad7:
                    case Keys.NumPad8:
                    case Keys.NumPad9:
                    case Keys.Decimal:
                    case Keys.OemPlus:
                    case Keys.OemMinus:
                    case Keys.Add:
                    case Keys.Subtract:
                        bAlreadyUsed = true;
                        break;
                    default:
                        break;
                }
            }

            if (bAlreadyUsed)
            {
                return false;
            }
            
            // When the current screen is a ScreenPlayLevel, its input handlers are removed before
            // the option changes and assigned again afterwards.
            ScreenPlayLevel spl = World.Instance.GameManager.GetCurrentScreen() as ScreenPlayLevel;
            if (spl != null)
            {
                spl.RemoveInputHandlers();
            }
            
            // Index-to-option chain that must match the order of m_customizeKeyList; an index
            // above 10 writes nothing but still returns true.
            if (s_instance.m_curkey == 0)
            {
                TBSOptionsCampaign.Instance.Key_Order = k;
            }
            else if (s_instance.m_curkey == 1)
            {
                TBSOptionsCampaign.Instance.Key_EndTurn = k;
            }
            else if (s_instance.m_curkey == 2)
            {
                TBSOptionsCampaign.Instance.Key_PlayerInfo = k;
            }
            else if (s_instance.m_curkey == 3)
            {
                TBSOptionsCampaign.Instance.Key_Attack = k;
            }
            else if (s_instance.m_curkey == 4)
            {
                TBSOptionsCampaign.Instance.Key_Use = k;
            }
            else if (s_instance.m_curkey == 5)
            {
                TBSOptionsCampaign.Instance.Key_Cancel = k;
            }
            else if (s_instance.m_curkey == 6)
            {
                TBSOptionsCampaign.Instance.Key_AsyncChat = k;
            }
            else if (s_instance.m_curkey == 7)
            {
                TBSOptionsCampaign.Instance.Key_Up = k;
            }
            else if (s_instance.m_curkey == 8)
            {
                TBSOptionsCampaign.Instance.Key_Left = k;
            }
            else if (s_instance.m_curkey == 9)
            {
                TBSOptionsCampaign.Instance.Key_Down = k;
            }
            else if (s_instance.m_curkey == 10)
            {
                TBSOptionsCampaign.Instance.Key_Right = k;
            }
            if (spl != null)
            {
                spl.AssignInputHandlers();
            }
            // Editing is not stopped here, while the text box is still inside its own key
            // callback; Update calls EditStop on its next pass.
            s_instance.m_bStopEditing = true;
            
            return true;
        }
        
        /// <summary>
        /// Builds the dialog on the first call only; later calls reuse the same widgets and just
        /// update the player index.
        /// </summary>
        public static DialogControlsPC Create(PlayerIndex player) 
        {
            if (s_instance == null)
            {
                s_instance = new DialogControlsPC();
            }
            s_instance.PlayerIndex = player;
            return s_instance;
        }

        /// <summary>
        /// Builds every widget once. Key rows are 48 pixels apart: Escape at y 120, then Order 168,
        /// EndTurn 216 and PlayerInfo 264 at x 200. Attack, Use, Cancel and Chat start at y 400
        /// (120 + 280), and the four direction keys use the same rows at x 950.
        /// </summary>
        private DialogControlsPC()
	        : base()
        {
            m_bkgd.SetSprite("UI\\controllerlayout_mouse");
            m_bkgd.ScreenSize = new Vector2(UIWidget.BaseWindowWidth + 60, UIWidget.BaseWindowHeight + 25);
            
            m_contLabel.AddText(Properties.AllResources.UI_LOAD_CONTINUESPACE);
            
            m_zoomLabel = CreateLabel(Properties.AllResources.DLG_CONTROLS_MWHEEL, TextActor.Alignment.Left);
            m_leftMouseLabel = CreateLabel(Properties.AllResources.DLG_CONTROLS_LEFTMOUSE, TextActor.Alignment.Right);
            m_leftMouseLabel.FontName = "ShowcardGothicUISmall";
            m_rightMouseLabel = CreateLabel(Properties.AllResources.DLG_CONTROLS_RIGHTMOUSE, TextActor.Alignment.Left);
        
            int yincr = 48;
            int ystart = 120;
            int xkeypos = 200;
            int xbtnpos = ystart + 280;
            // The Escape row gets a fixed resource label and never goes into m_customizeKeyList,
            // so it cannot be selected or rebound.
            CreateKey(Properties.AllResources.DLG_CONTROLS_KEY_ESCAPE, Properties.AllResources.DLG_CONTROLS_ESCAPEKEY, xkeypos, ystart, 84, out m_escapeKey, out m_escapeLabel, out m_escapeInfo);
            // The other caps start with the current option value's enum name, in the same form
            // that CustomizeKey compares.
            CreateKey(TBSOptionsCampaign.Instance.Key_Order.ToString(), Properties.AllResources.DLG_CONTROLS_SPACE, xkeypos, ystart + yincr, 84, out m_spaceKey, out m_spaceLabel, out m_spaceInfo);
            CreateKey(TBSOptionsCampaign.Instance.Key_EndTurn.ToString(), Properties.AllResources.DLG_CONTROLS_ENDTURN, xkeypos, ystart + yincr*2, 84, out m_enterKey, out m_enterLabel, out m_enterInfo);
            CreateKey(TBSOptionsCampaign.Instance.Key_PlayerInfo.ToString(), Properties.AllResources.DLG_CONTROLS_PLAYERINFO, xkeypos, ystart + yincr*3, KEY_IMAGE_HEIGHT, out m_iKey, out m_iLabel, out m_iInfo);
            CreateKey(TBSOptionsCampaign.Instance.Key_Attack.ToString(), Properties.AllResources.HUD_BTNHINT_ATTACK, xkeypos, xbtnpos, KEY_IMAGE_HEIGHT, out m_xKey, out m_xLabel, out m_xInfo);
            CreateKey(TBSOptionsCampaign.Instance.Key_Use.ToString(), Properties.AllResources.HUD_BTNHINT_EATSKULL_ITEM_HAUNT, xkeypos, xbtnpos + yincr, KEY_IMAGE_HEIGHT, out m_yKey, out m_yLabel, out m_yInfo);
            CreateKey(TBSOptionsCampaign.Instance.Key_Cancel.ToString(), Properties.AllResources.DLG_CONTROLS_CANCEL, xkeypos, xbtnpos + yincr*2, KEY_IMAGE_HEIGHT, out m_bKey, out m_bLabel, out m_bInfo);
            CreateKey(TBSOptionsCampaign.Instance.Key_AsyncChat.ToString(), Properties.AllResources.DLG_CONTROLS_CHAT, xkeypos, xbtnpos + yincr*3, KEY_IMAGE_HEIGHT, out m_chatKey, out m_chatLabel, out m_chatInfo);

            int xarrowpos = xkeypos + 750;

            CreateKey(TBSOptionsCampaign.Instance.Key_Up.ToString(), Properties.AllResources.UI_PC_UP, xarrowpos, xbtnpos, KEY_IMAGE_HEIGHT, out m_upKey, out m_upLabel, out m_upInfo);
            CreateKey(TBSOptionsCampaign.Instance.Key_Left.ToString(), Properties.AllResources.UI_PC_LEFT, xarrowpos, xbtnpos + yincr, KEY_IMAGE_HEIGHT, out m_leftKey, out m_leftLabel, out m_leftInfo);
            CreateKey(TBSOptionsCampaign.Instance.Key_Down.ToString(), Properties.AllResources.UI_PC_DOWN, xarrowpos, xbtnpos + yincr*2, KEY_IMAGE_HEIGHT, out m_downKey, out m_downLabel, out m_downInfo);
            CreateKey(TBSOptionsCampaign.Instance.Key_Right.ToString(), Properties.AllResources.UI_PC_RIGHT, xarrowpos, xbtnpos + yincr*3, KEY_IMAGE_HEIGHT, out m_rightKey, out m_rightLabel, out m_rightInfo);
            
            // Insertion order defines the index-to-option mapping used in CustomizeKey.
            m_customizeKeyList = new List<CustomKey>();
            m_customizeKeyList.Add(new CustomKey(m_spaceKey, m_spaceLabel, m_spaceInfo));
            m_customizeKeyList.Add(new CustomKey(m_enterKey, m_enterLabel, m_enterInfo));
            m_customizeKeyList.Add(new CustomKey(m_iKey, m_iLabel, m_iInfo));
            m_customizeKeyList.Add(new CustomKey(m_xKey, m_xLabel, m_xInfo));
            m_customizeKeyList.Add(new CustomKey(m_yKey, m_yLabel, m_yInfo));
            m_customizeKeyList.Add(new CustomKey(m_bKey, m_bLabel, m_bInfo));
            m_customizeKeyList.Add(new CustomKey(m_chatKey, m_chatLabel, m_chatInfo));
            m_customizeKeyList.Add(new CustomKey(m_upKey, m_upLabel, m_upInfo));
            m_customizeKeyList.Add(new CustomKey(m_leftKey, m_leftLabel, m_leftInfo));
            m_customizeKeyList.Add(new CustomKey(m_downKey, m_downLabel, m_downInfo));
            m_customizeKeyList.Add(new CustomKey(m_rightKey, m_rightLabel, m_rightInfo));

            // Lays out every cap, label and info before the first Start, so that each CustomKey's
            // bounds are valid for hit testing.
            ResetKey(m_escapeKey, m_escapeLabel, m_escapeInfo);
            for (int i = 0; i < m_customizeKeyList.Count; ++i)
            {
                ResetKey(m_customizeKeyList[i]);
            }

            // Hint labels keep the fixed positions given below; only the key rows are laid out by
            // ResetKey.
            m_customizeKeySelector = new CustomizeKeySelector();
            m_zoomLabel.ScreenPosition = new Vector2(580.0f, 125.0f);
            m_leftMouseLabel.ScreenPosition = new Vector2(560.0f, 325.0f);
            m_rightMouseLabel.ScreenPosition = new Vector2(838.0f, 255.0f);
        }
        
        /// <summary>
        /// Relays an entry and then recomputes its cached bounds, so the outline and mouse hit
        /// tests follow any change in label size.
        /// </summary>
        static void ResetKey(CustomKey key)
        {
            ResetKey(key.m_image, key.m_label, key.m_info);
            key.m_bb = key.CalcBB();
        }
        
        /// <summary>
        /// Measures the label, then sizes the cap to the label plus 18 by 10, centres the label on
        /// the cap, and puts the info 10 pixels past the cap's right edge at its vertical middle. A
        /// 30x32 label on a cap at (200,168) gives a 48x42 cap, the label centred at (224,189) and
        /// the info at (258,189).
        /// </summary>
        static void ResetKey(UIWidget image, UILabel label, UILabel info)
        {
            label.CalcDisplay();
            image.ScreenPosition = image.ScreenPosition;
            image.ScreenSize = label.ScreenSize + new Vector2(18.0f, 10.0f);
            label.ScreenPosition = image.ResolutionAdjustedScreenPosition + image.ScreenSize * 0.5f;
            info.ScreenPosition = new Vector2(image.ResolutionAdjustedScreenPosition.X + image.ScreenSize.X + 10.0f, image.ResolutionAdjustedScreenPosition.Y + image.ScreenSize.Y * 0.5f);
        }

        /// <summary>
        /// Runs each time the dialog opens: it clears the edit flags, starts the input delay,
        /// reloads the label text from the options, redoes the layout, registers the key handlers
        /// and adds every widget to the UI layer.
        /// </summary>
        public override void Start()
        {
            base.Start();
            
            m_bKeysEdited = false;
            m_bStopEditing = false;
            // Starts with the longer initial delay, so that navigation is ignored for a moment
            // after the dialog opens.
            m_inputDelay = Screen.INITIAL_INPUT_DELAY;
            
            m_spaceLabel.Clear();
            m_enterLabel.Clear();
            m_xLabel.Clear();
            m_yLabel.Clear();
            m_bLabel.Clear();
            m_iLabel.Clear();
            m_upLabel.Clear();
            m_leftLabel.Clear();
            m_downLabel.Clear();
            m_rightLabel.Clear();
            m_spaceLabel.AddText(TBSOptionsCampaign.Instance.Key_Order.ToString());
            m_enterLabel.AddText(TBSOptionsCampaign.Instance.Key_EndTurn.ToString());
            m_xLabel.AddText(TBSOptionsCampaign.Instance.Key_Attack.ToString());
            m_yLabel.AddText(TBSOptionsCampaign.Instance.Key_Use.ToString());
            m_bLabel.AddText(TBSOptionsCampaign.Instance.Key_Cancel.ToString());
            m_iLabel.AddText(TBSOptionsCampaign.Instance.Key_PlayerInfo.ToString());
            m_upLabel.AddText(TBSOptionsCampaign.Instance.Key_Up.ToString());
            m_leftLabel.AddText(TBSOptionsCampaign.Instance.Key_Left.ToString());
            m_downLabel.AddText(TBSOptionsCampaign.Instance.Key_Down.ToString());
            m_rightLabel.AddText(TBSOptionsCampaign.Instance.Key_Right.ToString());
            
            ResetKey(m_escapeKey, m_escapeLabel, m_escapeInfo);
            for (int i = 0; i < m_customizeKeyList.Count; ++i)
            {
                ResetKey(m_customizeKeyList[i]);
            }

            // Space and Escape go to OnExitKey, which cancels an edit or else falls through to the
            // base key handling; Enter opens an edit.
            InputManager.Instance.AssignOnKeyDownDelegate(Keys.Space, OnExitKey, this, true);
            InputManager.Instance.AssignOnKeyDownDelegate(Keys.Escape, OnExitKey, this, true);
            InputManager.Instance.AssignOnKeyDownDelegate(Keys.Enter, OnEditKey, this);

            World.Instance.Add(m_zoomLabel, "UI");
            World.Instance.Add(m_leftMouseLabel, "UI");
            World.Instance.Add(m_rightMouseLabel, "UI");

            World.Instance.Add(m_spaceKey, "UI");
            World.Instance.Add(m_enterKey, "UI");
            World.Instance.Add(m_escapeKey, "UI");
            World.Instance.Add(m_xKey, "UI");
            World.Instance.Add(m_yKey, "UI");
            World.Instance.Add(m_iKey, "UI");
            World.Instance.Add(m_bKey, "UI");
            World.Instance.Add(m_chatKey, "UI");
            World.Instance.Add(m_upKey, "UI");
            World.Instance.Add(m_leftKey, "UI");
            World.Instance.Add(m_downKey, "UI");
            World.Instance.Add(m_rightKey, "UI");
            World.Instance.Add(m_spaceLabel, "UI");
            World.Instance.Add(m_enterLabel, "UI");
            World.Instance.Add(m_escapeLabel, "UI");
            World.Instance.Add(m_xLabel, "UI");
            World.Instance.Add(m_yLabel, "UI");
            World.Instance.Add(m_iLabel, "UI");
            World.Instance.Add(m_bLabel, "UI");
            World.Instance.Add(m_chatLabel, "UI");
            World.Instance.Add(m_upLabel, "UI");
            World.Instance.Add(m_leftLabel, "UI");
            World.Instance.Add(m_downLabel, "UI");
            World.Instance.Add(m_rightLabel, "UI");
            World.Instance.Add(m_spaceInfo, "UI");
            World.Instance.Add(m_enterInfo, "UI");
            World.Instance.Add(m_escapeInfo, "UI");
            World.Instance.Add(m_xInfo, "UI");
            World.Instance.Add(m_yInfo, "UI");
            World.Instance.Add(m_iInfo, "UI");
            World.Instance.Add(m_bInfo, "UI");
            World.Instance.Add(m_chatInfo, "UI");
            World.Instance.Add(m_upInfo, "UI");
            World.Instance.Add(m_leftInfo, "UI");
            World.Instance.Add(m_downInfo, "UI");
            World.Instance.Add(m_rightInfo, "UI");
            World.Instance.Add(m_customizeKeySelector, "UI");
            
            // The selection always restarts at the first entry when the dialog opens.
            m_curkey = 0;
            m_customizeKeySelector.Select(m_customizeKeyList[m_curkey]);
        }
        
        /// <summary>
        /// After a device reset every entry is relaid and its bounds recomputed; the null check
        /// skips this when the list does not exist yet.
        /// </summary>
        public override void OnGraphicsDeviceReset()
        {
            base.OnGraphicsDeviceReset();
            
            // Need this to keep key rect sized correctly
            // Need to CalcDisplay
            if (m_customizeKeyList != null)
            {
                for (int i = 0; i < m_customizeKeyList.Count; ++i)
                {
                    ResetKey(m_customizeKeyList[i]);
                }
            }
        }
        
        /// <summary>
        /// While editing, Space or Escape only closes the box without a change; otherwise the key
        /// goes to the inherited OnKeyDown.
        /// </summary>
        protected void OnExitKey(Object o, Keys k)
        {
            if (m_customizeKeySelector.IsEditing())
            {
                m_customizeKeySelector.EditCancel();
            }
            else
            {
                OnKeyDown(o, k);
            }
        }

        /// <summary>
        /// A pending stop is handled before the delay check, so an accepted key is committed even
        /// while navigation is being held off.
        /// </summary>
        public override void Update(GameTime aTime)
        {
            base.Update(aTime);

            if (m_bStopEditing)
            {
                if (m_customizeKeySelector.IsEditing())
                {
                    m_customizeKeySelector.EditStop();
                }
                m_bStopEditing = false;
            }
            
            // Prevent input spam
            if (m_inputDelay > 0.0f)
            {
                m_inputDelay -= (float)(aTime.ElapsedGameTime.TotalSeconds);
                return;
            }

            // Navigation wraps: up from 0 selects index Count-1, which is 10, and down from 10
            // gives (10 + 1) % 11 = 0. Each move restarts the delay.
            if (!m_customizeKeySelector.IsEditing())
            {
                if (Screen.IsPressingUp(PlayerIndex))
                {
                    m_curkey = m_curkey - 1;
                    if (m_curkey < 0)
                    {
                        m_curkey = m_customizeKeyList.Count - 1;
                    }
                    m_customizeKeySelector.Select(m_customizeKeyList[m_curkey]);
                    m_inputDelay = Screen.INPUT_DELAY;
                }
                else if (Screen.IsPressingDown(PlayerIndex))
                {
                    m_curkey = (m_curkey + 1) % m_customizeKeyList.Count;
                    m_customizeKeySelector.Select(m_customizeKeyList[m_curkey]);
                    m_inputDelay = Screen.INPUT_DELAY;
                }
            }
        }
        
        /// <summary>
        /// Opens the text box for the selected entry; an Enter press while the box is already open
        /// does nothing here.
        /// </summary>
        void OnEditKey(Object sender, Keys k)
        {
            if (!m_customizeKeySelector.IsEditing())
            {
                m_customizeKeySelector.EditStart();
            }
        }
        
        /// <summary>
        /// Saves the options only if an edit was committed and the platform is not in trial mode,
        /// then unregisters the key handlers and removes every widget. Removing the selector last
        /// commits any edit that is still open.
        /// </summary>
        public override void Stop()
        {
            base.Stop();
            
            if (m_bKeysEdited)
            {
                m_bKeysEdited = false;
                if (!Platform.Instance.IsTrialMode)
                {
                    TBSOptionsCampaign.Save();
                }
            }
            
            InputManager.Instance.RemoveOnKeyDownDelegate(Keys.Enter, OnEditKey, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(Keys.Space, OnExitKey, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(Keys.Escape, OnExitKey, this);

            World.Instance.Remove(m_zoomLabel);
            World.Instance.Remove(m_leftMouseLabel);
            World.Instance.Remove(m_rightMouseLabel);

            World.Instance.Remove(m_spaceKey);
            World.Instance.Remove(m_enterKey);
            World.Instance.Remove(m_escapeKey);
            World.Instance.Remove(m_xKey);
            World.Instance.Remove(m_yKey);
            World.Instance.Remove(m_iKey);
            World.Instance.Remove(m_bKey);
            World.Instance.Remove(m_chatKey);
            World.Instance.Remove(m_upKey);
            World.Instance.Remove(m_leftKey);
            World.Instance.Remove(m_downKey);
            World.Instance.Remove(m_rightKey);
            World.Instance.Remove(m_spaceLabel);
            World.Instance.Remove(m_enterLabel);
            World.Instance.Remove(m_escapeLabel);
            World.Instance.Remove(m_xLabel);
            World.Instance.Remove(m_yLabel);
            World.Instance.Remove(m_iLabel);
            World.Instance.Remove(m_bLabel);
            World.Instance.Remove(m_chatLabel);
            World.Instance.Remove(m_upLabel);
            World.Instance.Remove(m_leftLabel);
            World.Instance.Remove(m_downLabel);
            World.Instance.Remove(m_rightLabel);
            World.Instance.Remove(m_spaceInfo);
            World.Instance.Remove(m_enterInfo);
            World.Instance.Remove(m_escapeInfo);
            World.Instance.Remove(m_xInfo);
            World.Instance.Remove(m_yInfo);
            World.Instance.Remove(m_iInfo);
            World.Instance.Remove(m_bInfo);
            World.Instance.Remove(m_chatInfo);
            World.Instance.Remove(m_upInfo);
            World.Instance.Remove(m_leftInfo);
            World.Instance.Remove(m_downInfo);
            World.Instance.Remove(m_rightInfo);
            World.Instance.Remove(m_customizeKeySelector);
        }

        /// <summary>
        /// A right click cancels an open edit or, when nothing is being edited, goes to the base
        /// handler. Every other button, and the cancel case, returns true, so the event is
        /// consumed.
        /// </summary>
        public override bool MouseDownEvent(Vector2 screenCoordinates, InputManager.MouseButton button)
        {
            if (button == InputManager.MouseButton.Right)
            {
                // Eat mouse input right click with this screen visible.
                if (m_customizeKeySelector.IsEditing())
                {
                    m_customizeKeySelector.EditCancel();
                }
                else
                {
                    return base.MouseDownEvent(screenCoordinates, button);
                }
            }
            return true; 
        }
        
        /// <summary>
        /// Hovering selects the first other entry whose cached bounds contain the cursor. This is
        /// ignored while editing, so the selection cannot move away from the box.
        /// </summary>
        public override bool MouseMotionEvent(Vector2 screenCoordinates)
        {
            if (m_customizeKeySelector.IsEditing())
            {
                return true;
            }

            for (int i = 0; i < m_customizeKeyList.Count; ++i)
            {
                if (i == m_curkey)
                {
                    continue;
                }
                else if (m_customizeKeyList[i].m_bb.Contains(screenCoordinates))
                {
                    m_curkey = i;
                    m_customizeKeySelector.Select(m_customizeKeyList[i]);
                    return true;
                }
            }
            return base.MouseMotionEvent(screenCoordinates);
        }
        
        /// <summary>
        /// A double-click opens the editor only when it lands inside the bounds of the selected
        /// entry; elsewhere the click goes to the base handler.
        /// </summary>
        public override bool MouseDoubleClickEvent(Vector2 screenCoordinates, InputManager.MouseButton button)
        {
            if (m_customizeKeySelector.IsEditing())
            {
                return true;
            }

            if (m_customizeKeyList[m_curkey].m_bb.Contains(screenCoordinates))
            {
                m_customizeKeySelector.EditStart();
                return true;
            }
            return base.MouseDoubleClickEvent(screenCoordinates, button);
        }
    }
}
