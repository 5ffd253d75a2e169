using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using AngelXNA.Infrastructure;
using AngelXNA.Actors;
using AngelXNA.UI;
using AngelXNA.Input;
using AngelXNA.AI;
using AngelXNA.Infrastructure.Storage;
#if WINDOWS_PHONE
using Microsoft.Phone.Tasks;
using Microsoft.Xna.Framework.Media;
#else
using System.IO;
using System.IO.IsolatedStorage;
#endif
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using AngelXNA.Net;

namespace TBS
{
    public class DialogParseCreateUser : DialogConfirm
    {
        static DialogParseCreateUser s_instance;

        UILabel m_userLabel;
        UILabel m_pswdLabel;
        UILabel m_retypePswdLabel;
        UILabel m_emailLabel;
        UITextBox m_userTextBox;
        UITextBox m_emailTextBox;
        UITextBoxPassword m_pswdTextBox;
        UITextBoxPassword m_retypePswdTextBox;
        UIOptionCheckBox m_rememberPswd;
        UIOptionCheckBox m_notifications;
        float         m_scrollYOffset;

        static bool s_bInitCallback = false;

        static public DialogParseCreateUser Create(PlayerIndex pi)
        {
            if (s_instance == null)
            {
                s_instance = new DialogParseCreateUser();
            }
            s_instance.PlayerIndex = pi;

            s_instance.m_userTextBox.Clear();
            s_instance.m_emailTextBox.Clear();
            s_instance.m_pswdTextBox.Clear();
            s_instance.m_retypePswdTextBox.Clear();

            s_instance.m_rememberPswd.Value = false;
            s_instance.m_notifications.Value = true;
            
            return s_instance;
        }

        public override bool Visible
        {
            get
            {
                return base.Visible;
            }
            set
            {
            }
        }

        UIFocusList m_list = new UIFocusList();

        DialogParseCreateUser() : base(Properties.AllResources.DLG_PARSE_CREATETITLE + "\r\n\r\n", Properties.AllResources.DLG_PARSE_CREATEBTN, Properties.AllResources.FE_MATCH_CANCEL)
        {
            SetBackground("UI\\dialogue_confirm", 120, 140);

            TextColor_Highlight = TBSGameManager.DlgText_Selected;
            TextColor_Normal = TBSGameManager.DlgText_Normal;

            DropShadow_Highlight = TBSGameManager.DlgDrpShdw_Highlight;
            DropShadow_Normal = TBSGameManager.DlgDrpShdw_Normal;

            HighlightText_BounceCurveX = TBSGameManager.UITextBounceCurveX;
            HighlightText_BounceCurveY = TBSGameManager.UITextBounceCurveY;

            SoundCue_Select = "2D_MenuSelect";
            SoundCue_Highlight = "2D_MenuHighlight";
            SoundCue_Cancel = "2D_MenuCancel";

            string font = "SpeechBubble";

            FontName = "ShowcardGothicTitle";

            if (skullsoftheshogun.droid.MainActivity.HighRes)
            {
                font = "CustardParse";
            }

            m_userLabel = new UILabel();
            m_userLabel.Color = Color.Black;
            m_userLabel.HorizontalAlignment = TextActor.Alignment.Left;
            m_userLabel.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.None;
            m_userLabel.ClientDock = UIWidget.ClientDockType.MiddleCenter;
            m_userLabel.FontName = font;
            m_userLabel.AddText(Properties.AllResources.DLG_PARSE_USER + ":");

            m_emailLabel = new UILabel();
            m_emailLabel.Color = Color.Black;
            m_emailLabel.HorizontalAlignment = TextActor.Alignment.Left;
            m_emailLabel.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.None;
            m_emailLabel.ClientDock = UIWidget.ClientDockType.MiddleCenter;
            m_emailLabel.FontName = font;
            m_emailLabel.AddText(Properties.AllResources.DLG_PARSE_EMAIL + ":");

            m_pswdLabel = new UILabel();
            m_pswdLabel.Color = Color.Black;
            m_pswdLabel.HorizontalAlignment = TextActor.Alignment.Left;
            m_pswdLabel.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.None;
            m_pswdLabel.ClientDock = UIWidget.ClientDockType.MiddleCenter;
            m_pswdLabel.FontName = font;
            m_pswdLabel.AddText(Properties.AllResources.DLG_PARSE_PSWD + ":");

            m_retypePswdLabel = new UILabel();
            m_retypePswdLabel.Color = Color.Black;
            m_retypePswdLabel.HorizontalAlignment = TextActor.Alignment.Left;
            m_retypePswdLabel.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.None;
            m_retypePswdLabel.ClientDock = UIWidget.ClientDockType.MiddleCenter;
            m_retypePswdLabel.FontName = font;
            m_retypePswdLabel.AddText(Properties.AllResources.DLG_PARSE_RETYPEPSWD + ":");

            m_userTextBox = new UITextBox();
            m_userTextBox.Color = Color.Black;
            m_userTextBox.HorizontalAlignment = TextActor.Alignment.Left;
            m_userTextBox.ClientDock = UIWidget.ClientDockType.MiddleCenter;
            m_userTextBox.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.None;
            m_userTextBox.FontName = font;
            m_userTextBox.DisplayCharacterMax = 12;
            m_userTextBox.SystemKeyboardDescription = Properties.AllResources.DLG_PARSE_USER;

            m_pswdTextBox = new UITextBoxPassword();
            m_pswdTextBox.Color = Color.Black;
            m_pswdTextBox.HorizontalAlignment = TextActor.Alignment.Left;
            m_pswdTextBox.ClientDock = UIWidget.ClientDockType.MiddleCenter;
            m_pswdTextBox.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.None;
            m_pswdTextBox.FontName = font;
            m_pswdTextBox.DisplayCharacterMax = 12;
            m_pswdTextBox.SystemKeyboardDescription = Properties.AllResources.DLG_PARSE_PSWD;

            m_retypePswdTextBox = new UITextBoxPassword();
            m_retypePswdTextBox.Color = Color.Black;
            m_retypePswdTextBox.HorizontalAlignment = TextActor.Alignment.Left;
            m_retypePswdTextBox.ClientDock = UIWidget.ClientDockType.MiddleCenter;
            m_retypePswdTextBox.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.None;
            m_retypePswdTextBox.FontName = font;
            m_retypePswdTextBox.DisplayCharacterMax = 12;
            m_retypePswdTextBox.SystemKeyboardDescription = Properties.AllResources.DLG_PARSE_RETYPEPSWD;

            m_emailTextBox = new UITextBox();
            m_emailTextBox.Color = Color.Black;
            m_emailTextBox.HorizontalAlignment = TextActor.Alignment.Left;
            m_emailTextBox.ClientDock = UIWidget.ClientDockType.MiddleCenter;
            m_emailTextBox.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.None;
            m_emailTextBox.FontName = font;
            m_emailTextBox.DisplayCharacterMax = 12;
            m_emailTextBox.SystemKeyboardDescription = Properties.AllResources.DLG_PARSE_EMAIL;

            m_rememberPswd = new UIOptionCheckBox();
            m_rememberPswd.ClientDock = UIWidget.ClientDockType.MiddleCenter;
            m_rememberPswd.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.None;
            m_rememberPswd.Color = Color.Black;
            m_rememberPswd.Text = Properties.AllResources.DLG_PARSE_REMEMBERPSWD + ":";
            m_rememberPswd.FontName = "CustardParse";

            m_notifications = new UIOptionCheckBox();
            m_notifications.ClientDock = UIWidget.ClientDockType.MiddleCenter;
            m_notifications.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.None;
            m_notifications.Color = Color.Black;
            m_notifications.Text = Properties.AllResources.UI_SETTINGS_ASYNCEMAIL;
            m_notifications.FontName = "CustardParse";
            
            m_list.Add(m_userLabel, m_userTextBox);
            m_list.Add(m_emailLabel, m_emailTextBox);
            m_list.Add(m_pswdLabel, m_pswdTextBox);
            m_list.Add(m_retypePswdLabel, m_retypePswdTextBox);
            m_list.Add(m_rememberPswd, m_rememberPswd);
            m_list.Add(m_notifications, m_notifications);
            m_list.Add(m_confirmLabel, null);
            m_list.Add(m_cancelLabel, null);

            if (!s_bInitCallback)
            {
                s_bInitCallback = true;
                NetAsyncGameManager.ParseUserCreated += ParseUserCreated;
            }
        }

        protected override bool ShouldDisplayButtons()
        {
            return false;
        }

        public override void Start()
        {
            base.Start();

            m_highlightState = HighlightState.Cancel;

            InputManager.Instance.KeyboardDetection = false;
            ButtonHints.Instance.SetDefaultHints();       

            InputManager.Instance.AssignOnKeyDownDelegate(Keys.Tab, OnTab, this);
            InputManager.Instance.AssignOnKeyDownDelegate(Keys.Space, OnSpace, this, true);

            UpdateLayout();

            World.Instance.Add(m_userLabel, "UI");
            World.Instance.Add(m_emailLabel, "UI");
            World.Instance.Add(m_pswdLabel, "UI");
            World.Instance.Add(m_retypePswdLabel, "UI");
            World.Instance.Add(m_userTextBox, "UI");
            World.Instance.Add(m_emailTextBox, "UI");
            World.Instance.Add(m_pswdTextBox, "UI");
            World.Instance.Add(m_retypePswdTextBox, "UI");
            World.Instance.Add(m_rememberPswd, "UI");
            World.Instance.Add(m_notifications, "UI");

            m_inputDelay = Screen.INITIAL_INPUT_DELAY;
            m_list.Select(0);
        }

        public override void Update(GameTime aTime)
        {
            if (m_inputDelay > 0)
            {
                m_inputDelay -= (float)aTime.ElapsedGameTime.TotalSeconds;
            }
            else if (m_list.IsSelected(m_cancelLabel) && UIFocusList.IsPressingLeft(GetFirstController()))
            {
                PlaySound_Highlight();
                m_list.Select(m_confirmLabel);

                m_inputDelay = INPUT_DELAY;
            }
            else if (m_list.IsSelected(m_confirmLabel) && UIFocusList.IsPressingRight(GetFirstController()))
            {
                PlaySound_Highlight();
                m_list.Select(m_cancelLabel);

                m_inputDelay = INPUT_DELAY;
            }
            else if (UIFocusList.IsPressingDown(GetFirstController()))
            {
                PlaySound_Highlight();

                m_list.SelectNext();

                m_inputDelay = INPUT_DELAY;
            }
            else if (UIFocusList.IsPressingUp(GetFirstController()))
            {
                PlaySound_Highlight();

                m_list.SelectPrev();

                m_inputDelay = INPUT_DELAY;
            }

            if (m_list.IsSelected(m_cancelLabel))
            {
                m_highlightState = HighlightState.Cancel;
            }
            else if (m_list.IsSelected(m_confirmLabel))
            {
                m_highlightState = HighlightState.Confirm;
            }

            m_confirmLabel.Color = (m_highlightState == HighlightState.Confirm) ? TextColor_Highlight : TextColor_Normal;
            m_confirmLabel.DropShadowColor = (m_highlightState == HighlightState.Confirm) ? DropShadow_Highlight : DropShadow_Normal;

            m_cancelLabel.Color = (m_highlightState == HighlightState.Cancel) ? TextColor_Highlight : TextColor_Normal;
            m_cancelLabel.DropShadowColor = (m_highlightState == HighlightState.Cancel) ? DropShadow_Highlight : DropShadow_Normal;
        }

        public override void OnGraphicsDeviceReset()
        {
            UpdateLayout();
        }

        void UpdateLayout()
        {
            float dy = 62.0f;

            if (m_list.SelectedIndex < 4 && m_list.SelectedIndex > 0)
            {
                m_scrollYOffset = -60.0f * m_list.SelectedIndex;
            }
            else
            {
                m_scrollYOffset = 0;
            }

            if (skullsoftheshogun.droid.MainActivity.HighRes)
            {
                dy *= skullsoftheshogun.droid.MainActivity.ScreenScale;
            }

            float tempY = 0.0f;
            Vector2 labBoundSz = FontCache.Instance.GetTextExtents("W", m_userTextBox.FontName);

            m_userTextBox.DisplayCharacterMax = (int)(440 / labBoundSz.X);
            m_emailTextBox.DisplayCharacterMax = (int)(440 / labBoundSz.X);
            m_pswdTextBox.DisplayCharacterMax = (int)(440 / labBoundSz.X);
            m_retypePswdTextBox.DisplayCharacterMax = (int)(440 / labBoundSz.X);

            m_msgLabel.ClientPosition = new Vector2(0, -dy * 4 + m_scrollYOffset);
            tempY = -dy * 3 + m_scrollYOffset;
            m_userLabel.ClientPosition = new Vector2(-440, tempY);
            m_userTextBox.ClientPosition = new Vector2(0, tempY);
            tempY = -dy * 2 + m_scrollYOffset;
            m_emailLabel.ClientPosition = new Vector2(-440, tempY);
            m_emailTextBox.ClientPosition = new Vector2(0, tempY);
            tempY = -dy + m_scrollYOffset;
            m_pswdLabel.ClientPosition = new Vector2(-440, tempY);
            m_pswdTextBox.ClientPosition = new Vector2(0, tempY);
            tempY = 0 + m_scrollYOffset;
            m_retypePswdLabel.ClientPosition = new Vector2(-440, tempY);
            m_retypePswdTextBox.ClientPosition = new Vector2(0, tempY);
            tempY = dy + m_scrollYOffset;
            m_rememberPswd.ClientPosition = new Vector2(-260, tempY);
            tempY = dy * 2 + m_scrollYOffset;
            m_notifications.ClientPosition = new Vector2(-260, tempY);
            m_notifications.CheckBoxOffsetX = m_rememberPswd.Label.ScreenSize.X - m_notifications.Label.ScreenSize.X + m_rememberPswd.CheckBoxOffsetX;
            tempY = dy * 3 + m_scrollYOffset;
            float totalWidth = m_confirmLabel.ScreenSize.X + m_divLabel.ScreenSize.X + m_cancelLabel.ScreenSize.X;
            m_confirmLabel.ClientPosition = new Vector2(-totalWidth * .5f - 70, tempY);
            m_divLabel.ClientPosition = new Vector2(-totalWidth * .5f + m_confirmLabel.ScreenSize.X + 5, tempY);
            m_cancelLabel.ClientPosition = new Vector2(-totalWidth * .5f + m_confirmLabel.ScreenSize.X + 
                m_divLabel.ScreenSize.X + 25, tempY);

            m_msgLabel.CalcDisplay();
            m_userLabel.CalcDisplay();
            m_userTextBox.CalcDisplay();                      

            if (m_background != null)
            {
                BoundingBox2D totalBBox = BoundingBox2D.CreateMerged(m_msgLabel.ResolutionAdjustedScreenBoundingBox, m_cancelLabel.ResolutionAdjustedScreenBoundingBox);
                totalBBox = BoundingBox2D.CreateMerged(totalBBox, m_confirmLabel.ResolutionAdjustedScreenBoundingBox);
                totalBBox = BoundingBox2D.CreateMerged(totalBBox, m_userLabel.ResolutionAdjustedScreenBoundingBox);
                totalBBox = BoundingBox2D.CreateMerged(totalBBox, m_userTextBox.DisplayBoundingBox);

                UpdateBackground(totalBBox);
            }
        }

        static void ParseUserCreated()
        {
            TBSOptionsCampaign.Instance.SaveUserProfileToParse();
        }

        void SaveParseOptions()
        {
            try
            {
                ISaveDevice saveDevice = World.Instance.GameManager.GetPlayerSaveDevice(GetFirstController());
                if (saveDevice == null)
                    return;

                saveDevice.Save(World.Instance.GameManager.SavePath, "parse.opt", ParseOptSave, null);       
            }
            catch
            {
            }
        }

        void ParseOptSave(Stream str, object userData)
        {
            if (str == null)
                return;

            try
            {
                BinaryWriter w = new BinaryWriter(str); 

                w.Write(m_userTextBox.GetString());

                if (m_rememberPswd.Value == true)
                {
                    w.Write(true);
                    w.Write(m_pswdTextBox.GetString());

                }
                else
                {
                    w.Write(false);
                }

                w.Close();
                str.Close();
            }
            catch
            {
                
            }
        }

        public override void Stop()
        {
            base.Stop();

            InputManager.Instance.RemoveOnKeyDownDelegate(Keys.Tab, OnTab, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(Keys.Space, OnSpace, this);
            InputManager.Instance.KeyboardDetection = true;

            World.Instance.Remove(m_userLabel);
            World.Instance.Remove(m_emailLabel);
            World.Instance.Remove(m_pswdLabel);
            World.Instance.Remove(m_retypePswdLabel);
            World.Instance.Remove(m_userTextBox);
            World.Instance.Remove(m_emailTextBox);
            World.Instance.Remove(m_pswdTextBox);
            World.Instance.Remove(m_retypePswdTextBox);
            World.Instance.Remove(m_rememberPswd);
            World.Instance.Remove(m_notifications);
        }

        public override void OnSelectButtonDown(Object o, InputManager.GamePadButton button, int controllerIndex)
        {
            if (Enabled == false || (UseAnyController == false && controllerIndex != (int)PlayerIndex))
                return;

            if (m_list.IsSelected(m_confirmLabel))
            {
                DoConfirm();
            }
            else if (m_list.IsSelected(m_cancelLabel))
            {
                DoCancel();
            }
            else if (m_list.IsSelected(m_userTextBox))
            {
            }
            else if (m_list.IsSelected(m_pswdTextBox))
            {
            }
            else if (m_list.IsSelected(m_rememberPswd))
            {
                m_rememberPswd.Value = !m_rememberPswd.Value;
            }
            else if (m_list.IsSelected(m_notifications))
            {
                m_notifications.Value = !m_notifications.Value;
            }
        }

        void OnTab(Object o, Keys k)
        {
            if (InputManager.Instance.IsKeyDown(Keys.LeftShift) || InputManager.Instance.IsKeyDown(Keys.RightShift))
            {
                PlaySound_Highlight();
                m_list.SelectPrev();
            }
            else
            {
                PlaySound_Highlight();
                m_list.SelectNext();
            }

            if (m_list.IsSelected(m_cancelLabel))
            {
                m_highlightState = HighlightState.Cancel;
            }
            else if (m_list.IsSelected(m_confirmLabel))
            {
                m_highlightState = HighlightState.Confirm;
            }
        }

        void OnSpace(Object o, Keys k)
        {
            if (Enabled == false)
                return;

            if (m_list.IsSelected(m_rememberPswd))
            {
                m_rememberPswd.Value = !m_rememberPswd.Value;
            }
            else if (m_list.IsSelected(m_notifications))
            {
                m_notifications.Value = !m_notifications.Value;
            }
            else
            {
                OnSelectKeyDown(o, k);
            }
        }

        protected override void OnConfirm()
        {
            string user = m_userTextBox.GetString();
            if (string.IsNullOrEmpty(user) == true)
            {
                m_bDone = false;
                World.Instance.GameManager.AddDialog(new DialogParseEmptyField(Properties.AllResources.DLG_PARSE_USER));
                return;
            }

            string pswd = m_pswdTextBox.GetString();
            if (string.IsNullOrEmpty(pswd) == true)
            {
                m_bDone = false;
                World.Instance.GameManager.AddDialog(new DialogParseEmptyField(Properties.AllResources.DLG_PARSE_PSWD));
                return;
            }

            string email = m_emailTextBox.GetString();
            if (string.IsNullOrEmpty(email) == true)
            {
                m_bDone = false;
                World.Instance.GameManager.AddDialog(new DialogParseEmptyField(Properties.AllResources.DLG_PARSE_EMAIL));
                return;
            }

            string pswd2 = m_retypePswdTextBox.GetString();
            if (pswd != pswd2)
            {
                m_bDone = false;
                World.Instance.GameManager.AddDialog(new DialogParsePasswordMisMatch());
                return;
            }

            SaveParseOptions();

            if((TBSOptionsCampaign.Instance.EmailNotifications == 0 && m_notifications.Value == false) || (TBSOptionsCampaign.Instance.EmailNotifications != 0 && m_notifications.Value == true))
            {
                TBSOptionsCampaign.Instance.EmailNotifications = ((m_notifications.Value == true) ? 0 : 1);
                TBSOptionsCampaign.Save();
            }

            if(string.IsNullOrEmpty(TBSOptionsCampaign.Instance.ParseLastUserName) == false
                && user != TBSOptionsCampaign.Instance.ParseLastUserName
                && TBSOptionsCampaign.Instance.ParseDisconnectedProgress == true)
            {
                World.Instance.GameManager.AddDialog(new DialogParseChangeUserWarn(user, pswd, email));
                return;
            }

            NetAsyncGameManager.ParseCreateUser(user, pswd, email);
        }

        public override bool MouseDownEvent(Vector2 screenCoordinates, InputManager.MouseButton button)
        {
            BoundingBox2D bb = m_userTextBox.DisplayBoundingBox;
            if (bb.Contains(screenCoordinates))
            {
                m_list.Select(m_userTextBox);
                return true;
            }
            bb = m_emailTextBox.DisplayBoundingBox;
            if (bb.Contains(screenCoordinates))
            {
                m_list.Select(m_emailTextBox);
                return true;
            }
            bb = m_pswdTextBox.DisplayBoundingBox;
            if (bb.Contains(screenCoordinates))
            {
                m_list.Select(m_pswdTextBox);
                return true;
            }
            bb = m_retypePswdTextBox.DisplayBoundingBox;
            if (bb.Contains(screenCoordinates))
            {
                m_list.Select(m_retypePswdTextBox);
                return true;
            }

            bb = m_rememberPswd.ResolutionAdjustedScreenBoundingBox;
            if (bb.Contains(screenCoordinates))
            {
                m_list.Select(m_rememberPswd);
                return m_rememberPswd.MouseDownEvent(screenCoordinates, button);
            }
            bb = m_notifications.ResolutionAdjustedScreenBoundingBox;
            if (bb.Contains(screenCoordinates))
            {
                m_list.Select(m_notifications);
                return m_notifications.MouseDownEvent(screenCoordinates, button);
            }

            return base.MouseDownEvent(screenCoordinates, button);
        }

        public override bool MouseMotionEvent(Vector2 screenCoordinates)
        {
            BoundingBox2D boxLabelConfirm = m_confirmLabel.ResolutionAdjustedScreenBoundingBox;
            if (boxLabelConfirm.Contains(screenCoordinates, 5))
            {
                m_confirmLabel.Color = TBSGameManager.DlgText_Selected;
                m_confirmLabel.DropShadowColor = TBSGameManager.DlgDrpShdw_Highlight;
                m_cancelLabel.Color = TBSGameManager.DlgText_Normal;
                m_cancelLabel.DropShadowColor = TBSGameManager.DlgDrpShdw_Normal;

                if (m_highlightState != HighlightState.Confirm)
                {
                    m_highlightState = HighlightState.Confirm;
                    PlaySound_Highlight();
                }

                if (m_list.IsSelected(m_cancelLabel))
                {
                    m_list.Select(m_confirmLabel);
                }

                return true;
            }

            BoundingBox2D boxLabelCancel = m_cancelLabel.ResolutionAdjustedScreenBoundingBox;
            if (boxLabelCancel.Contains(screenCoordinates, 5))
            {
                m_confirmLabel.Color = TBSGameManager.DlgText_Normal;
                m_confirmLabel.DropShadowColor = TBSGameManager.DlgDrpShdw_Normal;
                m_cancelLabel.Color = TBSGameManager.DlgText_Selected;
                m_cancelLabel.DropShadowColor = TBSGameManager.DlgDrpShdw_Highlight;

                if (m_highlightState != HighlightState.Cancel)
                {
                    m_highlightState = HighlightState.Cancel;
                    PlaySound_Highlight();
                }

                if (m_list.IsSelected(m_confirmLabel))
                {
                    m_list.Select(m_cancelLabel);
                }

                return true;
            }

            if (!m_list.IsSelected(m_confirmLabel))
            {
                m_confirmLabel.Color = TBSGameManager.DlgText_Normal;
                m_confirmLabel.DropShadowColor = TBSGameManager.DlgDrpShdw_Normal;
            }

            if (!m_list.IsSelected(m_cancelLabel))
            {
                m_cancelLabel.Color = TBSGameManager.DlgText_Normal;
                m_cancelLabel.DropShadowColor = TBSGameManager.DlgDrpShdw_Normal;
            }

            return false;
        }

        public override bool TouchUpEvent(int id, Vector2 screenCoordinates)
        {
            BoundingBox2D bb = m_userTextBox.DisplayBoundingBox;
            if (bb.Contains(screenCoordinates))
            {
                m_list.Select(m_userTextBox);
                UpdateLayout();
                return m_userTextBox.TouchUpEvent(id, screenCoordinates);
            }
            bb = m_emailTextBox.DisplayBoundingBox;
            if (bb.Contains(screenCoordinates))
            {
                m_list.Select(m_emailTextBox);
                UpdateLayout();
                return m_emailTextBox.TouchUpEvent(id, screenCoordinates);
            }
            bb = m_pswdTextBox.DisplayBoundingBox;
            if (bb.Contains(screenCoordinates))
            {
                m_list.Select(m_pswdTextBox);
                UpdateLayout();
                return m_pswdTextBox.TouchUpEvent(id, screenCoordinates);
            }
            bb = m_retypePswdTextBox.DisplayBoundingBox;
            if (bb.Contains(screenCoordinates))
            {
                m_list.Select(m_retypePswdTextBox);
                UpdateLayout();
                return m_retypePswdTextBox.TouchUpEvent(id, screenCoordinates);
            }

            bb = m_rememberPswd.ResolutionAdjustedScreenBoundingBox;
            if (bb.Contains(screenCoordinates))
            {
                m_list.Select(m_rememberPswd);
                UpdateLayout();
                return m_rememberPswd.TouchUpEvent(id, screenCoordinates);
            }
            bb = m_notifications.ResolutionAdjustedScreenBoundingBox;
            if (bb.Contains(screenCoordinates))
            {
                m_list.Select(m_notifications);
                UpdateLayout();
                return m_notifications.TouchUpEvent(id, screenCoordinates);
            }

            m_list.Deselect(m_userTextBox);
            m_list.Deselect(m_pswdTextBox);
            m_list.Deselect(m_retypePswdTextBox);
            m_list.Deselect(m_emailTextBox);
            UpdateLayout();
            return base.TouchUpEvent(id, screenCoordinates);
        }
    }
}
