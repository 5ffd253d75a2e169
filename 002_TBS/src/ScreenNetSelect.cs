/*
 * Builds the network match menu with quick match, join, create and back entries. Each of the first
 * three goes to its own screen by name, and back goes to MPMatchSelect. Start also initialises the
 * gamer service when a network game manager exists, and hooks the B and Back buttons and Escape,
 * which Stop unhooks again.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using AngelXNA;
using AngelXNA.Infrastructure;
using AngelXNA.UI;
using AngelXNA.Input;

namespace TBS
{
    public class ScreenNetSelect : TBSScreenMenu
    {
        public ScreenNetSelect()
            : base()
        {
            // The highlighted entry uses the game-wide bounce curves on both axes.
            HighlightText_BounceCurveX = TBSGameManager.UITextBounceCurveX;
            HighlightText_BounceCurveY = TBSGameManager.UITextBounceCurveY;

            int nStartX = TBSGameManager.FEMenuStartX;
            int nStartY = TBSGameManager.FEMenuStartY;
            String strFont = "ShowcardGothicTitle";
            int nLineSpace = TBSGameManager.FELineSpace;
            // After each multi-line item, the Y start grows by the value written back through
            // nNumLines. That value is then reset to one line space, so the next item starts from
            // the same amount.
            int nNumLines = nLineSpace;

            AddMultiLineMenuItem(nStartX, nStartY,
                Properties.AllResources.FE_NET_QUICKMATCH, strFont, null, TBSGameManager.FELabelAlign,
                ref nNumLines);
            nStartY += nNumLines;
            nNumLines = nLineSpace;

            AddMultiLineMenuItem(nStartX, nStartY,
                Properties.AllResources.FE_NET_JOINMATCH, strFont, null, TBSGameManager.FELabelAlign,
                ref nNumLines);
            nStartY += nNumLines;
            nNumLines = nLineSpace;

            AddMultiLineMenuItem(nStartX, nStartY,
                Properties.AllResources.FE_NET_CREATEMATCH, strFont, null, TBSGameManager.FELabelAlign,
                ref nNumLines);
            // No reset follows the third item, because the back entry is a single-line
            // AddMenuItem.
            nStartY += nNumLines;

            AddMenuItem(nStartX, nStartY, Properties.AllResources.FE_BACK, strFont, null, TBSGameManager.FELabelAlign);
        }

        public override void Start()
        {
            Menu(MenuAnim.MP);

            base.Start();

            // The gamer service is only initialised when World.Instance.NetGameManager is set, so
            // the menu still opens without one.
            if (World.Instance.NetGameManager != null)
            {
                World.Instance.NetGameManager.InitGamerService();
            }

            World.Instance.Camera.Position = new Vector3(0, 0, 50);

            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.B, OnBackButtonDown, this);
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.Back, OnBackButtonDown, this);
            InputManager.Instance.AssignOnKeyDownDelegate(Microsoft.Xna.Framework.Input.Keys.Escape, OnBackKeyDown, this);
        }

        public override void Stop()
        {
            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.B, OnBackButtonDown, this);
            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.Back, OnBackButtonDown, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(Microsoft.Xna.Framework.Input.Keys.Escape, OnBackKeyDown, this);

            base.Stop();
        }

        public override void Back()
        {
            World.Instance.GameManager.MoveTo("MPMatchSelect");
            base.Back();
        }

        public void OnBackButtonDown(object o, InputManager.GamePadButton b, int controllerIndex)
        {
            // Back from a gamepad counts only for the first controller and only while the screen
            // is enabled; the Escape handler below checks just Enabled.
            if (!Enabled || controllerIndex != (int)GetFirstController())
            {
                return;
            }

            Back();
        }

        public void OnBackKeyDown(object o, Microsoft.Xna.Framework.Input.Keys k)
        {
            if (!Enabled)
            {
                return;
            }

            Back();
        }

        /// <summary>
        /// Index order matches the constructor: 0 quick match, 1 join, 2 create, 3 back; any other
        /// index does nothing.
        /// </summary>
        public override void OnSelect(int index)
        {
            if (index == 0)
            {
                World.Instance.GameManager.MoveTo("NetQuickJoin");
            }
            else if (index == 1)
            {
                World.Instance.GameManager.MoveTo("NetJoinGame");
            }
            else if (index == 2)
            {
                World.Instance.GameManager.MoveTo("NetCreateGame");
            }
            else if (index == 3)
            {
                Back();
            }
        }                
    }
}
