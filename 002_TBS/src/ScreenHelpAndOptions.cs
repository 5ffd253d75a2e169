/*
 * Builds the help-and-options front-end menu with six text entries stacked from a start point, and
 * routes each chosen index to a dialog or a screen change. Layout depends on MainActivity flags.
 * The high-resolution case moves the list down and scales its spacing, and the phone case switches
 * to a smaller font and shifts it again. Start binds gamepad Back, gamepad B and Escape to Back,
 * which returns to "StartMenu". Stop removes the same three bindings before base.Stop.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

using AngelXNA.Infrastructure;
using AngelXNA.Input;
using TBS.Properties;
using AngelXNA.UI;
using Microsoft.Xna.Framework.Graphics;

namespace TBS
{
    public class ScreenHelpAndOptions : TBSScreenMenu
    {
        public ScreenHelpAndOptions()
        {
            // Entry i is drawn at StartY + diff * i, so diff is the line spacing for the whole
            // list.
            int StartX = TBSGameManager.FEMenuStartX;
            int StartY = TBSGameManager.FEMenuStartY;
            int diff   = TBSGameManager.FELineSpace;

            string fontName = "ShowcardGothicTitle";

            float ScreenScale;

            // High resolution moves the list down by 180 and makes the spacing 50 times
            // ScreenScale, truncated to int. For example, a scale of 1.5 gives 75 and 1.33 gives
            // 66.
            if (skullsoftheshogun.droid.MainActivity.HighRes == true)
            {
                StartY += 180;

                ScreenScale = skullsoftheshogun.droid.MainActivity.ScreenScale;

                diff = (int)(50.0f * ScreenScale);
            }

            // This is checked independently of HighRes, so if both flags are true both adjustments
            // apply, with the phone case lowering spacing by a further 2.
            if (skullsoftheshogun.droid.MainActivity.PhoneRes == true)
            {
                fontName = "ShowcardGothic";
                StartY += 70;

                StartX += 60;

                diff -= 2;
            }

            AddMenuItem(StartX, StartY, AllResources.UI_HELP_CONTROLS, fontName, null, TBSGameManager.FELabelAlign);

            int smallOffset = 0;

            AddMenuItem(StartX + smallOffset, StartY + diff,     AllResources.UI_HELP_HOWTOPLAY, fontName, null, TBSGameManager.FELabelAlign);
            AddMenuItem(StartX,               StartY + diff * 2, AllResources.UI_HELP_SETTINGS,  fontName, null, TBSGameManager.FELabelAlign);
            AddMenuItem(StartX,               StartY + diff * 3, AllResources.UI_HELP_CREDITS,   fontName, null, TBSGameManager.FELabelAlign);
            AddMenuItem(StartX,               StartY + diff * 4, AllResources.FE_TECHSUPPORT,    fontName, null, TBSGameManager.FELabelAlign);
            // The order here fixes the indices OnSelect handles: 0 controls, 1 how to play, 2
            // settings, 3 credits, 4 tech support, 5 back.
            AddMenuItem(StartX,               StartY + diff * 5, AllResources.FE_BACK,           fontName, null, TBSGameManager.FELabelAlign);
        }

        /// <summary>
        /// Only label visibility changes; the entries themselves stay in m_menuItems.
        /// </summary>
        public void SetOptionsVisible(bool bVisible)
        {
            for (int i = 0; i < m_menuItems.Count; i++)
            {
                m_menuItems[i].m_label.Visible = bVisible;
            }
        }

        public override void Start()
        {
            Menu(MenuAnim.Root);

            base.Start();

            // Set camera position
            World.Instance.Camera.Position = new Vector3(0, 0, 50);

            // Each binding passes this as its owner. Stop must remove the same button or key and
            // handler pairs, or they remain registered after the screen leaves.
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.Back, OnBackButtonDown, this);
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.B, OnBackButtonDown, this);
            InputManager.Instance.AssignOnKeyDownDelegate(Keys.Escape, OnBackKeyDown, this);
        }

        public override void Stop()
        {
            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.Back, OnBackButtonDown, this);
            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.B, OnBackButtonDown, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(Keys.Escape, OnBackKeyDown, this);

            base.Stop();
        }

        public override void Back()
        {
            // Go back to the title screen
            World.Instance.GameManager.MoveTo("StartMenu");

            base.Back();
        }

        /// <summary>
        /// Presses are ignored while the screen is disabled and from any controller other than the
        /// first, so only the controlling player can back out.
        /// </summary>
        public void OnBackButtonDown(Object o, InputManager.GamePadButton b, int controllerIndex)
        {
            if (!Enabled)
            {
                return;
            }

            if (controllerIndex != (int)Screen.GetFirstController())
            {
                return;
            }

            this.Back();
        }

        /// <summary>
        /// The keyboard path checks only Enabled, since key events carry no controller index.
        /// </summary>
        public void OnBackKeyDown(Object o, Keys k)
        {
            if (!Enabled)
            {
                return;
            }

            this.Back();
        }

        /// <summary>
        /// The controls dialog is chosen by m_selectType: gamepad, touch, or otherwise the PC
        /// layout. Settings is the only entry that changes screen. The others add a dialog on top,
        /// and index 5 goes through Back.
        /// </summary>
        public override void OnSelect(int index)
        {
            if (index == 0)
            {
                if (m_selectType == SelectInputType.Gamepad)
                {
                    World.Instance.GameManager.AddDialog(DialogControlsGamepad.Create(Screen.GetFirstController()));
                }
                else if (m_selectType == SelectInputType.Touch)
                {
                    World.Instance.GameManager.AddDialog(DialogControlsPhone.Create(Screen.GetFirstController()));
                }
                else
                {
                    World.Instance.GameManager.AddDialog(DialogControlsPC.Create(Screen.GetFirstController()));
                }
            }
            else if (index == 1)
            {
                World.Instance.GameManager.AddDialog(DialogHowToPlay.Create(Screen.GetFirstController()));
            }
            else if (index == 2)
            {
                World.Instance.GameManager.MoveTo("Settings");
            }
            else if (index == 3)
            {
                World.Instance.GameManager.AddDialog(new DialogCredits(Screen.GetFirstController()));
            }
            else if (index == 4)
            {
                World.Instance.GameManager.AddDialog(new DialogTechSupport(Screen.GetFirstController()));
            }
            else if (index == 5)
            {
                this.Back();
            }
        }
    }
}
