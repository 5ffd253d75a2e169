/*
 * Builds a four-entry multiplayer match menu (player, ranked, LAN, back) stacked at fixed line
 * spacing. The back entry, the B and Back gamepad buttons and the Escape key all return to the
 * MultiplayerSelect screen. Input handlers are attached in Start and detached in Stop. Selecting
 * any entry first clears the campaign and async-game flags on ScreenPlayLevel.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using AngelXNA;
using AngelXNA.Infrastructure;
using AngelXNA.UI;
using AngelXNA.Input;
using skullsoftheshogun.droid;

namespace TBS
{
    public class ScreenMPMatchSelect : TBSScreenMenu
    {
        public ScreenMPMatchSelect()
            : base()
        {
            int nStartX = TBSGameManager.FEMenuStartX;
            int nStartY = TBSGameManager.FEMenuStartY;

            // High-resolution displays push the whole column 180 units lower; the X start is
            // unchanged.
            if (MainActivity.HighRes)
            {
                nStartY += 180;
            }

            AddMenuItem(nStartX, nStartY, Properties.AllResources.FE_MATCH_PLAYER, "ShowcardGothicTitle", null, TBSGameManager.FELabelAlign);
            AddMenuItem(nStartX, nStartY + TBSGameManager.FELineSpace, Properties.AllResources.FE_MATCH_RANKED, "ShowcardGothicTitle", null, TBSGameManager.FELabelAlign);
            AddMenuItem(nStartX, nStartY + 2 * TBSGameManager.FELineSpace, Properties.AllResources.FE_NET_MATCH_LAN, "ShowcardGothicTitle", null, TBSGameManager.FELabelAlign);
            AddMenuItem(nStartX, nStartY + 3 * TBSGameManager.FELineSpace, Properties.AllResources.FE_BACK, "ShowcardGothicTitle", null, TBSGameManager.FELabelAlign);
        }

        public override void Start()
        {
            Menu(MenuAnim.MP);

            base.Start();

            World.Instance.Camera.Position = new Vector3(0, 0, 50);

            // These three registrations are mirrored one for one in Stop; dropping one there would
            // leave its handler attached after this screen leaves.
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
            World.Instance.GameManager.MoveTo("MultiplayerSelect");
            base.Back();
        }

        public void OnBackButtonDown(object o, InputManager.GamePadButton b, int controllerIndex)
        {
            // Presses are ignored while the screen is disabled, or when they come from any pad
            // other than the first controller.
            if (!Enabled || controllerIndex != (int)GetFirstController())
            {
                return;
            }

            Back();
        }

        /// <summary>
        /// The keyboard has no controller index, so only the Enabled check applies here.
        /// </summary>
        public void OnBackKeyDown(object o, Microsoft.Xna.Framework.Input.Keys k)
        {
            if (!Enabled)
            {
                return;
            }

            Back();
        }

        /// <summary>
        /// Only index 3 (back) leads anywhere; indices 0 to 2 just reset the two ScreenPlayLevel
        /// mode flags. Indices follow the order the items were added in the constructor.
        /// </summary>
        public override void OnSelect(int index)
        {
            ScreenPlayLevel.InCampaignMode = false;
            ScreenPlayLevel.IsAsyncGame = false;

            // lets be a little hard-codey here
            const int nBack = 3;

            if (index == nBack)
            {
                Back();
            }
        }

    }
}
