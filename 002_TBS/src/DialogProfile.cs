/*
 * Shows a single shared profile dialog with a general sprite, the profile name and rank, four menu
 * rows and select and back button labels. Create reuses the one instance and resets its player,
 * menu items and title. Start saves the current scroll, hint and orders HUD locations, hides them
 * and adds the widgets to the world. Stop removes the widgets and restores those saved locations,
 * so Stop must follow a Start. Touch and mouse presses on the labels map to select or cancel, and
 * any selected row opens the tech support dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using AngelXNA.Input;
using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.UI;
using AngelXNA.Infrastructure;

namespace TBS
{
    public class DialogProfile : DialogMenuList
    {
        /// <summary>
        /// These bounds, in base resolution pixels, define the background rectangle built in
        /// UpdateBackground.
        /// </summary>
        private static readonly int SCREEN_MIN_X = 60;
        private static readonly int SCREEN_MAX_X = 1280;
        private static readonly int SCREEN_MIN_Y = 0;
        private static readonly int SCREEN_MAX_Y = 720;

        /// <summary>
        /// Row spacing for the menu items added in Start. Rows sit at Y 0, 60, 120 and 180.
        /// </summary>
        private static readonly int LIST_ROWHEIGHT = 60;
        private static readonly int LIST_MIN_X = -510;
        private static readonly int LIST_MIN_Y = 0;
        private static readonly int LIST_HEIGHT = LIST_ROWHEIGHT * 4 + 20;
        private static readonly Vector2 ALLY_BTN_SIZE = new Vector2(110, 200);

        /// <summary>
        /// List box that selects its first row when added to the world and takes its player index
        /// from an open profile dialog.
        /// </summary>
        private class ProfileListBox : UIListBox
        {
            public override void AddedToWorld()
            {
                base.AddedToWorld();
                base.SelectedIndex = 0;
            }

            public override PlayerIndex GetPlayerIndex()
            {
                // Looks up the currently open dialog of type DialogProfile and falls back to the
                // base player index when none is open.
                Dialog dlg = World.Instance.GameManager.GetDialog(typeof(DialogProfile));
                if (dlg != null)
                {
                    return dlg.PlayerIndex;
                }
                return base.GetPlayerIndex();
            }
        }

        /// <summary>
        /// Holds the single instance that Create returns on every call.
        /// </summary>
        private static DialogProfile s_instance;

        /// <summary>
        /// These fields hold the HUD locations saved in Start and restored in Stop.
        /// </summary>
        PlayerScroll.LocationType m_oldPlayerScrollLoc;
        PlayerScroll.LocationType m_oldBtnHintsLoc;
        OrdersHUD.LocationType m_oldOrdersLoc;
        
        public static DialogProfile Create(PlayerIndex player)
        {
            // The dialog is built only once. Later calls reuse it, so the widgets set up in the
            // constructor persist across openings.
            if (s_instance == null)
            {
                s_instance = new DialogProfile();
            }

            s_instance.PlayerIndex = player;
            // Clears the previous menu items so that Start does not add the four rows a second
            // time.
            s_instance.m_menuItems.Clear();
            s_instance.m_title.Clear();
            s_instance.m_title.AddText("Profile");

            return s_instance;
        }

        protected TBSFEMenuButton m_selectLabel;
        protected TBSFEMenuButton m_backLabel;
        protected UILabel m_profileName;
        protected UILabel m_profileRank;
        protected UISpriteWidget[] m_emblemIcons;
        protected UISpriteWidget m_generalSprite;
        protected AnimStateMachine m_generalSpriteSM;

        public override bool Visible
        {
            get
            {
                return base.Visible;
            }
            // Toggles the name, rank and both labels with the dialog. The general sprite is not
            // toggled here.
            set
            {
                base.Visible = value;
                m_background.Visible = true; // ok to always draw background
                m_profileName.Visible = value;
                m_profileRank.Visible = value;
                m_selectLabel.Visible = value;
                m_backLabel.Visible = value;
            }
        }

        private DialogProfile()
        {
            // The constructor builds the widgets but does not add them to the world. Start adds
            // them and Stop removes them.
            this.SetBackground("UI\\HowToPlay\\howtoplay_bkgd", 0, 0);

            SoundCue_Start = "UI_Dialog_Enter";
            SoundCue_Stop = "UI_Dialog_Exit";

            ClientDock = UIWidget.ClientDockType.MiddleCenter;

            TextColor_Normal = Color.Black;

            // Text rows stack from yoff: the title at yoff, the name one line step below and the
            // rank two steps below.
            int yoff = -300;
            int linestep = TBSGameManager.DlgLineSpace;
            base.AddTitle(0, yoff, "Profile", "IGMenuTitle");

            /////////////////////////
            // GENERAL SPRITE

            m_generalSprite = new UISpriteWidget();
            m_generalSprite.LoadASEFile("Anims/Units/General.ase", true);
            m_generalSprite.ClientDock = ClientDock;
            m_generalSprite.ClientPosition = new Vector2(0, 0);
            m_generalSprite.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.ByXY;

            // The state machine drives the general sprite's animation and is advanced in Update.
            m_generalSpriteSM = new AnimStateMachine();
            m_generalSpriteSM.Owner = m_generalSprite;
            m_generalSpriteSM.Sprite = m_generalSprite.SpriteObject;
            AnimState_Idle idleState = new AnimState_Idle("IDLE");
            // The idle state is registered under "idle", the name Start asks for.
            m_generalSpriteSM.AddState("idle", idleState);

            ///////////////////////////////
            // PROFILE NAME
            m_profileName = new UILabel();
            m_profileName.FontName = "IGMenuTitle";
            m_profileName.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.None;
            m_profileName.ClientDock = ClientDock;
            m_profileName.ClientPosition = new Vector2(0, yoff + linestep);
            m_profileName.HorizontalAlignment = TextActor.Alignment.Center;
            m_profileName.Color = Color.Crimson;
            m_profileName.DropShadowColor = Color.Black;
            m_profileName.AddText("PlayerName");

            ///////////////////////////////
            // PROFILE RANK
            m_profileRank = new UILabel();
            m_profileRank.FontName = "IGMenuTitle";
            m_profileRank.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.None;
            m_profileRank.ClientDock = ClientDock;
            m_profileRank.ClientPosition = new Vector2(0, yoff + linestep * 2);
            m_profileRank.HorizontalAlignment = TextActor.Alignment.Center;
            m_profileRank.Color = Color.Black;
            m_profileRank.DropShadowColor = Color.Black;
            // Fixed text set at construction; nothing in this class changes it.
            m_profileRank.AddText("Samurai Serf (3)");

            //////////////////////////
            // BUTTON HINTS/LABELS

            m_selectLabel = new TBSFEMenuButton(InputManager.GamePadButton.A);
            m_selectLabel.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.None;
            m_selectLabel.ClientDock = UIWidget.ClientDockType.BottomRight;
            m_selectLabel.Text = "Select!";

            m_backLabel = new TBSFEMenuButton(InputManager.GamePadButton.B);
            m_backLabel.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.None;
            m_backLabel.ClientDock = UIWidget.ClientDockType.BottomRight;
            m_backLabel.Text = TBS.Properties.AllResources.FE_BACK;

            /////////////////////////
            // LOCAL POSITION

            m_selectLabel.ClientPosition = new Vector2(-160, -205);
            m_backLabel.ClientPosition = new Vector2(-160, -145);
        }

        public override void Start()
        {
            base.Start();

            // The current locations are saved before hiding the HUD elements, so Stop can put them
            // back.
            m_oldPlayerScrollLoc = PlayerScroll.Instance.Location;
            m_oldBtnHintsLoc = ButtonHints.Instance.Location;
            m_oldOrdersLoc = OrdersHUD.Instance.Location;
            PlayerScroll.Instance.Location = PlayerScroll.LocationType.None;
            ButtonHints.Instance.Location = PlayerScroll.LocationType.None;
            OrdersHUD.Instance.Location = OrdersHUD.LocationType.None;

            World.Instance.Add(m_profileName, "UI");
            World.Instance.Add(m_profileRank, "UI");

            // Only the first two rows are enabled, and the last two are added as disabled items.
            AddMenuItem(LIST_MIN_X, LIST_MIN_Y, "EMBLEM 1", "ShowcardGothicUIBig");
            AddMenuItem(LIST_MIN_X, LIST_MIN_Y + LIST_ROWHEIGHT, "EMBLEM 2", "ShowcardGothicUIBig");
            AddMenuItemDisabled(LIST_MIN_X, LIST_MIN_Y + LIST_ROWHEIGHT * 2, "EMBLEM 3", "ShowcardGothicUIBig");
            AddMenuItemDisabled(LIST_MIN_X, LIST_MIN_Y + LIST_ROWHEIGHT * 3, "RESET RANK", "ShowcardGothicUIBig");

            // Left-aligns every menu row, including the disabled ones.
            for (int i = 0; i < m_menuItems.Count; ++i)
            {
                m_menuItems[i].HorizontalAlignment = TextActor.Alignment.Left;
            }

            World.Instance.Add(m_selectLabel, "UI");
            World.Instance.Add(m_backLabel, "UI");
            World.Instance.Add(m_generalSprite, "UI");
            m_generalSprite.Enabled = true;
            m_generalSprite.Visible = true;
            // Enters the state registered as "idle" and restarts the general's idle animation each
            // time the dialog opens.
            m_generalSpriteSM.GoToState("idle", true);

            HighlightText_BounceCurveX = TBSGameManager.UITextBounceCurveX;
            HighlightText_BounceCurveY = TBSGameManager.UITextBounceCurveY;

            // Clears the done flag so a dialog that was closed before reports not done when
            // reopened.
            m_bDone = false;
            UpdateBackground();
        }

        public override void OnGraphicsDeviceReset()
        {
            // Recomputes the background rectangle from the current camera window size before the
            // base reset runs.
            UpdateBackground();
            base.OnGraphicsDeviceReset();
        }

        public override void Update(GameTime aTime)
        {
            // Advances the general's animation by the elapsed seconds before the base update.
            m_generalSpriteSM.Update((float)aTime.ElapsedGameTime.TotalSeconds);
            base.Update(aTime);
        }
        
        protected override void UpdateBackground()
        {
            // Example: when the window matches the base size, both scales are 1. That gives
            // halfWidth (1280 - 60) * 0.5 = 610, halfHeight 360 and center (670, 360), so the box
            // runs from (60, 0) to (1280, 720). A window twice the base width moves X to 120
            // through 2560.
            float scale_x = (float)World.Instance.Camera.WindowWidth / (float)UIWidget.BaseWindowWidth;
            float scale_y = (float)World.Instance.Camera.WindowHeight / (float)UIWidget.BaseWindowHeight;
            float halfWidth = (SCREEN_MAX_X - SCREEN_MIN_X) * scale_x * 0.5f;
            float halfHeight = (SCREEN_MAX_Y - SCREEN_MIN_Y) * scale_y * 0.5f;
            Vector2 center = new Vector2((SCREEN_MAX_X + SCREEN_MIN_X) * 0.5f * scale_x, 
                (SCREEN_MAX_Y + SCREEN_MIN_Y) * 0.5f * scale_y);

            UpdateBackground(new BoundingBox2D(new Vector2(center.X - halfWidth, center.Y - halfHeight),
                new Vector2(center.X + halfWidth, center.Y + halfHeight)));
        }

        public override bool TouchDownEvent(int id, Vector2 screenCoordinates)
        {
            // handle profile selection then back
            BoundingBox2D rect = m_selectLabel.ResolutionAdjustedScreenBoundingBox;
            // A touch on the select label acts as pressing Enter, and a touch on the back label
            // cancels. Any other touch returns false.
            if (rect.Contains(screenCoordinates))
            {
                OnSelectKeyDown(this, Keys.Enter);
                return true;
            }

            rect = m_backLabel.ResolutionAdjustedScreenBoundingBox;
            if (rect.Contains(screenCoordinates))
            {
                base.Cancel();
                return true;
            }

            return false;
        }

        public override bool MouseDownEvent(Vector2 screenCoordinates, InputManager.MouseButton button)
        {
            // A left click acts like a touch, but a right click cancels wherever it lands.
            if (button == InputManager.MouseButton.Left)
            {
                BoundingBox2D rect = m_selectLabel.ResolutionAdjustedScreenBoundingBox;
                if (rect.Contains(screenCoordinates))
                {
                    OnSelectKeyDown(this, Keys.Enter);
                    return true;
                }

                rect = m_backLabel.ResolutionAdjustedScreenBoundingBox;
                if (rect.Contains(screenCoordinates))
                {
                    base.Cancel();
                    return true;
                }
            }
            else if (button == InputManager.MouseButton.Right)
            {
                base.Cancel();
                return true;
            }
            
            return false;
        }

        protected override void OnSelected(int menuIndex)
        {
            // Every menu index opens the same tech support dialog for the first controller,
            // ignoring menuIndex.
            World.Instance.GameManager.AddDialog(new DialogTechSupport(AngelXNA.UI.Screen.GetFirstController()));
        }

        protected void Back()
        {
            // Marks the dialog done, which IsDone reports, and plays the exit sound.
            m_bDone = true;
            World.Instance.SoundManager.PlayInGameSound("UI_Dialog_Exit", this);
        }

        public override bool IsDone()
        {
            return m_bDone;
        }

        public override void Stop()
        {
            // Removes the widgets Start added and restores the HUD locations saved in Start,
            // before base Stop runs.
            World.Instance.Remove(m_profileName);
            World.Instance.Remove(m_profileRank);
            World.Instance.Remove(m_selectLabel);
            World.Instance.Remove(m_backLabel);
            World.Instance.Remove(m_generalSprite);
            PlayerScroll.Instance.Location = m_oldPlayerScrollLoc;
            ButtonHints.Instance.Location = m_oldBtnHintsLoc;
            OrdersHUD.Instance.Location = m_oldOrdersLoc;
            base.Stop();
        }
    }
}
