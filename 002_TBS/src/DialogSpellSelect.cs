/*
 * Runs a modal spell picker for a monk unit: the unit's owner steps through four talisman icons
 * with gamepad, keyboard, mouse or touch, and buys one with rice. Create reuses one static dialog,
 * picks the icon array for the unit's archetype, and calls SetUnit on each icon to set its sprite
 * parts, cost text and tint. Start adds the widgets to the "UI" layer, lays out the icons, selects
 * slot 0 and registers input handlers, and Stop removes each of these again. Moving the selection
 * previews targeting on the unit. PurchaseSelected starts the action and marks the dialog done.
 * Create must succeed before Start, because Start reads the unit and the active icon array that
 * Create sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.Input;
using AngelXNA.UI;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using AngelXNA;

namespace TBS
{
    /// <summary>
    /// One shared instance is built through the protected constructor and handed out by Create. All
    /// sixteen icons are built once up front, and each call to Create only changes which four-icon
    /// array is active and which unit they describe.
    /// </summary>
    public class DialogSpellSelect : Dialog
    {
		/// <summary>
		/// Talisman widget for one spell type. Every icon loads the same ASE file, and SetUnit
		/// swaps per-spell artwork into fixed slot parts. A state machine drives the enter, idle
		/// and selected animations, and Render draws the rice cost over the sprite when the icon is
		/// at rest.
		/// </summary>
		private class SpellIcon : UISpriteWidget
		{
            public UnitAction.Types m_spell;
            public AnimStateMachine m_animSM = null;
            /// <summary>
            /// Slot parts found in the constructor: the spell and kanji parts are the targets that
            /// SetUnit swaps over, and the background part's position anchors the rice text.
            /// </summary>
            private SpritePart m_bgPart = null;
            private SpritePart m_spellPart = null;
            private SpritePart m_kanjiPart = null;
            
            /// <summary>
            /// Null means no cost text is drawn; m_bCanPurchase picks black or dark red for the
            /// text and also feeds the grey tint in SetUnit.
            /// </summary>
            private string m_riceText = null;
            private bool m_bCanPurchase = false;
            /// <summary>
            /// Last screen box computed while the icon was not animating; it is returned during
            /// transitions so hit tests do not follow the moving sprite.
            /// </summary>
            private BoundingBox2D? m_oldScreenBB;
            public UnitAction.Types Spell { get { return m_spell; } }

            /// <summary>
            /// Vertical offsets for the rice text in base-resolution pixels, multiplied by the
            /// window-height scale; selected_idle uses the larger value.
            /// </summary>
            private static float RICE_OFFSET_DEFAULT = 66;
            private static float RICE_OFFSET_SELECTED = 95;

            /// <summary>
            /// Builds the hit box from the sprite's own bounds rather than the widget size, falling
            /// back to the base box when there is no sprite or no bounds. Mouse and touch hit tests
            /// in the dialog all go through here.
            /// </summary>
            public override BoundingBox2D ResolutionAdjustedScreenBoundingBox 
            {
                get 
                {
                    if (SpriteObject == null)
                    {
                        return base.ResolutionAdjustedScreenBoundingBox;
                    }


                    BoundingBox2D? bb = SpriteObject.GetBB();
                    if (bb == null)
                    {
                        return base.ResolutionAdjustedScreenBoundingBox;
                    }

                    // if we're animating during a transition, use the bb from the previous state
                    if (m_oldScreenBB.HasValue)
                    {
                        if (m_animSM.IsInState("enter") || m_animSM.IsInState("exit") ||
                          m_animSM.IsInState("selected") || m_animSM.IsInState("chosen"))
                        {
                            return m_oldScreenBB.Value;
                        }
                    }

                    // The sprite bounds are relative to the widget, so adding Position moves them
                    // into world space.
                    BoundingBox2D sbb = new BoundingBox2D(bb.Value.Min + Position, bb.Value.Max + Position);

                    // The Y corners are crossed (Min.X with Max.Y, Max.X with Min.Y) so that the
                    // world box's upper edge becomes the screen box's Min. This keeps Min at or
                    // below Max when screen Y runs opposite to world Y.
                    BoundingBox2D bbScreen = new BoundingBox2D(
                        World.Instance.Camera.WorldToScreen(sbb.Min.X, sbb.Max.Y),
                        World.Instance.Camera.WorldToScreen(sbb.Max.X, sbb.Min.Y));

                    // Refreshed on every query made outside the four transition states, so the
                    // cached box always comes from the most recent at-rest layout.
                    m_oldScreenBB = bbScreen;
                    return bbScreen;
                }
            }

            /// <summary>
            /// Screen position is not resolution-adjusted here, because OnGraphicsDeviceReset
            /// applies the window scale itself. The fox bind and fox kanji parts serve as the swap
            /// slots for every spell, including the non-fox ones. In the state graph, enter falls
            /// through to idle and selected to selected_idle; exit and chosen get no next state
            /// here.
            /// </summary>
            public SpellIcon( UnitAction.Types action)
			{
				m_spell = action;
				LoadASEFile("Anims\\UI\\talismans.ase", true);
                BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.None;
                

                m_bgPart = SpriteObject.FindPart("UI\\Talismans\\Talisman_BG");
                m_spellPart = SpriteObject.FindPart("UI\\Talismans\\FOX\\fox_bind");
                m_kanjiPart = SpriteObject.FindPart("UI\\Talismans\\FOX\\FOX_kanji");

                m_animSM = new AnimStateMachine();

                m_animSM.Owner = this;
                m_animSM.Sprite = SpriteObject;

                AnimState state = new AnimState_Idle("idle");
                ((AnimState_Idle)state).BlendEnable = false;
                m_animSM.AddDefaultState("idle", state);

                state = new AnimState_PlayCustom("enter");
                ((AnimState_PlayCustom)state).BlendEnable = false;
                state.NextStateName = "idle";
                m_animSM.AddState("enter", state);

                state = new AnimState_PlayCustom("exit");
                m_animSM.AddState("exit", state);

                state = new AnimState_PlayCustom("selected");
                state.NextStateName = "selected_idle";
                m_animSM.AddState("selected", state);

                state = new AnimState_Idle("selected_idle");
                m_animSM.AddState("selected_idle", state);

                state = new AnimState_PlayCustom("chosen");
                m_animSM.AddState("chosen", state);
            }

            /// <summary>
            /// The animation advances before the base update, so the widget renders with the
            /// current frame's pose.
            /// </summary>
            public override void Update(GameTime aTime)
            {
                m_animSM.Update((float)aTime.ElapsedGameTime.TotalSeconds);
                
                base.Update(aTime);
            }

            /// <summary>
            /// The sprite is drawn first, then the cost text in screen space. The text is drawn
            /// only in idle or selected_idle, so it does not jump while the icon animates.
            /// </summary>
            public override void Render(Camera aCamera, GraphicsDevice aDevice)
            {
                base.Render(aCamera, aDevice);

                // The world height of one screen pixel, used to turn the pixel offsets into world
                // units before WorldSizeToScreenSize converts the whole offset back.
                Vector2 worldUnitOffset = aCamera.ScreenSizeToWorldSize(0f, 1f);
                string fontName = "ShowcardGothicUIMed";

                if (m_riceText != null)
                {
                    // the y-offset changes based on the selected state
                    if (m_animSM.IsInState("idle") || m_animSM.IsInState("selected_idle"))
                    {
                        // Ratio of the real window height to the base layout height; for example,
                        // a window twice the base height gives 2, so the selected offset becomes
                        // 190 and the text extents double.
                        float scale = (float)World.Instance.Camera.WindowHeight / (float)UIWidget.BaseWindowHeight;
                        Vector2 riceSize = FontCache.Instance.GetTextExtents(m_riceText, fontName) * scale;
                        Vector2 riceWindowPos = ResolutionAdjustedScreenPosition;
                        if (m_bgPart != null)
                        {
                            if (m_animSM.IsInState("selected_idle"))
                            {
                                riceWindowPos += World.Instance.Camera.WorldSizeToScreenSize(m_bgPart.Position.X, -(m_bgPart.Position.Y - (worldUnitOffset.Y * (RICE_OFFSET_SELECTED * scale))));
                            }
                            else
                            {
                                riceWindowPos += World.Instance.Camera.WorldSizeToScreenSize(m_bgPart.Position.X, -(m_bgPart.Position.Y - (worldUnitOffset.Y * (RICE_OFFSET_DEFAULT * scale))));
                            }
                        }
                        // Subtracting half the measured size centres the text on the computed
                        // point.
                        riceWindowPos -= (riceSize * 0.5f);

                        World.Instance.RenderStateManager.Begin(ObjectSpace.SCREEN_SPACE);
                        World.Instance.RenderStateManager.DrawString(
                            FontCache.Instance[fontName], m_riceText, riceWindowPos,
                            m_bCanPurchase ? Color.Black : Color.DarkRed, 0f,
                            Vector2.Zero, FontCache.Instance.GetScale(fontName) * scale, SpriteEffects.None, 0f);
                    }
                }

            }

            /// <summary>
            /// A null unit returns at once and leaves the icon showing whatever the previous unit
            /// set. The icon is forced to idle and ticked with zero time before its parts are
            /// swapped.
            /// </summary>
            public void SetUnit(Unit u)
            {
                if (u == null)
                {
                    return;
                }
                
                m_animSM.GoToState("idle");
                m_animSM.Update(0f);

                UnitAction ua = u.GetAction(m_spell);

                // rice amount
                if (ua != null && ua.PurchaseRiceCost > 0)
                {
                    m_riceText = ua.PurchaseRiceString;
                    m_bCanPurchase = u.GetOwner().Rice - u.GetOwner().RicePromisedForAlliance >= ua.PurchaseRiceCost;
                }
                else
                {
                    m_riceText = null;
                    m_bCanPurchase = true;
                }

                SpritePart kanji = null;
                SpritePart spell = null;

                // Chooses the artwork pair for this spell. For six of the spells, a missing or
                // invalid action shows a two- or three-skull part instead of the spell art. Any
                // type not listed leaves both parts null, so no swap is added.
                switch (m_spell)
                {
                    case UnitAction.Types.HEAL:
                        kanji = SpriteObject.FindPart("UI\\Talismans\\FOX\\FOX_kanji");
                        spell = SpriteObject.FindPart("UI\\Talismans\\FOX\\fox_purify");
                        break;

                    case UnitAction.Types.PURIFYSKULL:
                        kanji = SpriteObject.FindPart("UI\\Talismans\\FOX\\FOX_kanji");
                        spell = SpriteObject.FindPart("UI\\Talismans\\FOX\\fox_purify_skull");
                        break;

                    case UnitAction.Types.BLESS_DEFENSE:
                        kanji = SpriteObject.FindPart("UI\\Talismans\\FOX\\FOX_kanji");
                        if (ua != null && ua.IsValid(u))
                        {
                            spell = SpriteObject.FindPart("UI\\Talismans\\FOX\\fox_shield");
                        }
                        else
                        {
                            spell = SpriteObject.FindPart("UI\\Talismans\\FOX\\2_skulls");
                        }
                        break;

                    case UnitAction.Types.RESURRECT:
                        kanji = SpriteObject.FindPart("UI\\Talismans\\FOX\\FOX_kanji");
                        if (ua != null && ua.IsValid(u))
                        {
                            spell = SpriteObject.FindPart("UI\\Talismans\\FOX\\fox_area_purify");
                        }
                        else
                        {
                            spell = SpriteObject.FindPart("UI\\Talismans\\FOX\\3_skulls");
                        }
                        break;

                    case UnitAction.Types.GUST:
                        kanji = SpriteObject.FindPart("UI\\Talismans\\CROW_kanji");
                        spell = SpriteObject.FindPart("UI\\Talismans\\crow_gust");
                        break;

                    case UnitAction.Types.STEAL_RICE:
                        kanji = SpriteObject.FindPart("UI\\Talismans\\FOX\\CROW_kanji");
                        spell = SpriteObject.FindPart("UI\\Talismans\\crow_steal_rice");
                        break;

                    case UnitAction.Types.MISSCHANCE:
                        kanji = SpriteObject.FindPart("UI\\Talismans\\CROW_kanji");
                        if (ua != null && ua.IsValid(u))
                        {
                            spell = SpriteObject.FindPart("UI\\Talismans\\crow_pull_skulls");
                        }
                        else
                        {
                            spell = SpriteObject.FindPart("UI\\Talismans\\FOX\\2_skulls");
                        }
                        break;

                    case UnitAction.Types.TYPHOON:
                        kanji = SpriteObject.FindPart("UI\\Talismans\\CROW_kanji");
                        if (ua != null && ua.IsValid(u))
                        {
                            spell = SpriteObject.FindPart("UI\\Talismans\\crow_typhoon");
                        }
                        else
                        {
                            spell = SpriteObject.FindPart("UI\\Talismans\\FOX\\3_skulls");
                        }
                        break;

                    case UnitAction.Types.ATTACK:
                        kanji = SpriteObject.FindPart("UI\\Talismans\\SALAMANDER_kanji");
                        spell = SpriteObject.FindPart("UI\\Talismans\\salamander_fireball");
                        break;

                    case UnitAction.Types.SUMMON_ONI:
                        kanji = SpriteObject.FindPart("UI\\Talismans\\SALAMANDER_kanji");
                        spell = SpriteObject.FindPart("UI\\Talismans\\salamander_ONI");
                        break;

                    case UnitAction.Types.LIGHTNING_SHIELD:
                        kanji = SpriteObject.FindPart("UI\\Talismans\\SALAMANDER_kanji");
                        if (ua != null && ua.IsValid(u))
                        {
                            spell = SpriteObject.FindPart("UI\\Talismans\\salamander_offense_boost");
                        }
                        else
                        {
                            spell = SpriteObject.FindPart("UI\\Talismans\\FOX\\2_skulls");
                        }
                        break;

                    case UnitAction.Types.SPELL_LIGHTNING:
                        kanji = SpriteObject.FindPart("UI\\Talismans\\SALAMANDER_kanji");
                        if (ua != null && ua.IsValid(u))
                        {
                            spell = SpriteObject.FindPart("UI\\Talismans\\salamander_raiden");
                        }
                        else
                        {
                            spell = SpriteObject.FindPart("UI\\Talismans\\FOX\\3_skulls");
                        }
                        break;

                    case UnitAction.Types.TELEPORT:
                        kanji = SpriteObject.FindPart("UI\\Talismans\\TANUKI_kanji");
                        spell = SpriteObject.FindPart("UI\\Talismans\\tanuki_teleport");
                        break;

                    case UnitAction.Types.ICE_PUDDLE:
                        kanji = SpriteObject.FindPart("UI\\Talismans\\TANUKI_kanji");
                        spell = SpriteObject.FindPart("UI\\Talismans\\tanuki_icepuddle");
                        break;

                    case UnitAction.Types.TAUNT:
                        kanji = SpriteObject.FindPart("UI\\Talismans\\TANUKI_kanji");
                        if (ua != null && ua.IsValid(u))
                        {
                            spell = SpriteObject.FindPart("UI\\Talismans\\tanuki_taunt");
                        }
                        else
                        {
                            spell = SpriteObject.FindPart("UI\\Talismans\\FOX\\2_skulls");
                        }
                        break;

                    case UnitAction.Types.STONE_FORM:
                        kanji = SpriteObject.FindPart("UI\\Talismans\\TANUKI_kanji");
                        if (ua != null && ua.IsValid(u))
                        {
                            spell = SpriteObject.FindPart("UI\\Talismans\\tanuki_stoneform");
                        }
                        else
                        {
                            spell = SpriteObject.FindPart("UI\\Talismans\\FOX\\3_skulls");
                        }
                        break;

                    default:
                        break;
                }


                // The existing part-swap animation is reused with its swaps cleared, so calling
                // SetUnit again for another unit does not stack swaps from the previous one; one
                // is created only when the sprite has none yet.
                SpriteAnimPartSwap anim = m_sprite.GetCurrentAnim() as SpriteAnimPartSwap;
                if (anim == null)
                {
                    anim = new SpriteAnimPartSwap(m_sprite);
                    m_sprite.SetAnimInstance(anim);
                }
                else
                {
                    anim.RemoveAllPartSwaps();
                }

                if (spell != null)
                {
                    anim.SwapParts(m_spellPart, spell);

                }
                if (kanji != null)
                {
                    anim.SwapParts(m_kanjiPart, kanji);
                }

                // Returns to idle once more after the swaps and ticks with zero time, as done
                // before the swaps.
                m_animSM.GoToState("idle", true);
                m_animSM.Update(0f);


                // Full colour only when the action exists, is valid for this unit and is
                // affordable; anything else is tinted grey.
                if (ua != null && ua.IsValid(u) && m_bCanPurchase)
                {
                    Color = Color.White;
                }
                else
                {
                    Color = s_unavailableColor;
                }

            }

            /// <summary>
            /// Only changes the animation state; Select in the dialog handles the info text and
            /// targeting.
            /// </summary>
            public void Select()
            {
                m_animSM.GoToState("selected");
            }

            public void Deselect()
            {
                m_animSM.GoToState("idle");
            }
        };

        /// <summary>
        /// Grey tint applied to talismans the unit cannot use or afford.
        /// </summary>
        private static Color s_unavailableColor = new Color(110, 110, 110, 255);

        /// <summary>
        /// The single dialog reused by every call to Create.
        /// </summary>
        private static DialogSpellSelect s_instance = null;

        /// <summary>
        /// Seconds left before stick input is read again; Update decrements it.
        /// </summary>
        private float m_inputDelay;
        /// <summary>
        /// Reported by IsDone; set by Cancel and by a successful purchase.
        /// </summary>
        private bool m_bDone;
        private Unit m_instigator;
        private UILabel m_playerRice;
        private UIWidget m_infoBkgd;
        private UILabel m_infoLabel;
        /// <summary>
        /// Index into m_activeIcons, or -1 for none; Start sets -1 so that Select(0) neither
        /// returns early nor deselects a stale index.
        /// </summary>
        private int m_curIcon;
        /// <summary>
        /// Points at one of the four per-archetype arrays, assigned in Create.
        /// </summary>
        private SpellIcon[] m_activeIcons;

        /// <summary>
        /// Returns null when the unit is null or its archetype is none of the four monk kinds. The
        /// shared instance is still updated in that case, leaving m_activeIcons null and
        /// m_instigator set to the given unit. On success, every icon is refreshed for this unit
        /// before the dialog is returned.
        /// </summary>
        public static DialogSpellSelect Create( Unit instigator)
        {
            if (s_instance == null)
            {
                s_instance = new DialogSpellSelect();
            }


            s_instance.m_activeIcons = null;
            s_instance.m_instigator = instigator;

            if (instigator != null)
            {
                s_instance.PlayerIndex = instigator.GetOwner().ControlPlayerIndex;
           
                
                if( instigator.GetArchetype() is UnitArchetype_CrowMonk)
                {
                    s_instance.m_activeIcons = s_instance.m_crowSpells;
                }
                else if (instigator.GetArchetype() is UnitArchetype_FoxMonk)
                {
                    s_instance.m_activeIcons = s_instance.m_foxSpells;
                }
                else if (instigator.GetArchetype() is UnitArchetype_SalamanderMonk)
                {
                    s_instance.m_activeIcons = s_instance.m_salSpells;
                }
                else if (instigator.GetArchetype() is UnitArchetype_TanukiMonk)
                {
                    s_instance.m_activeIcons = s_instance.m_tanukiSpells;
                }
            }

            if (s_instance.m_activeIcons == null)
            {
                return null;
            }

            for (int i = 0; i < s_instance.m_activeIcons.Length; i++)
            {
                s_instance.m_activeIcons[i].SetUnit(instigator);
            }

            return s_instance;
        }

		/// <summary>
		/// Four slots each, filled in the constructor. Select relies on slots 2 and 3 to choose the
		/// two-skull and three-skull requirement text.
		/// </summary>
		private SpellIcon[] m_foxSpells = new SpellIcon[4];
		private SpellIcon[] m_salSpells = new SpellIcon[4];
		private SpellIcon[] m_crowSpells = new SpellIcon[4];
		private SpellIcon[] m_tanukiSpells = new SpellIcon[4];

        /// <summary>
        /// The info panel and labels use ByXY adjustment, so the positions and sizes below are in
        /// base-resolution pixels and get scaled with the window.
        /// </summary>
        protected DialogSpellSelect()
        {
            SoundCue_Select = "2D_MenuSelect";
            SoundCue_Highlight = "2D_MenuHighlight";
            SoundCue_Cancel = "2D_MenuCancel";

            m_infoBkgd = new UIWidget();
            m_infoBkgd.SetSprite("UI\\spellselect_infomenu");
            m_infoBkgd.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.ByXY;
            m_infoBkgd.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.ByXY;
            m_infoBkgd.ScreenPosition = new Vector2( 140, 580);
            m_infoBkgd.ScreenSize = new Vector2( 1000, 120);

            m_infoLabel = new UILabel();
            m_infoLabel.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.ByXY;
            m_infoLabel.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.ByXY;
            m_infoLabel.FontName = "ShowcardGothicUISmall";
            m_infoLabel.Color = Color.Black;
            m_infoLabel.ClientDock = UIWidget.ClientDockType.MiddleCenter;
            // Moves the description up from the panel's centre dock.
            m_infoLabel.ClientPosition = new Vector2(0f, -80f);
            m_infoLabel.HorizontalAlignment = AngelXNA.Actors.TextActor.Alignment.Center;
            m_infoLabel.VerticalAlignment = UILabel.VerticalAlignmentType.Center;

            m_playerRice = new UILabel();
            m_playerRice.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.ByXY;
            m_playerRice.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.ByXY;
            m_playerRice.FontName = "ShowcardGothicTitle";
            m_playerRice.Color = Color.White;
            m_playerRice.ClientDock = UIWidget.ClientDockType.TopLeft;
            m_playerRice.HorizontalAlignment = AngelXNA.Actors.TextActor.Alignment.Left;
            m_playerRice.VerticalAlignment = UILabel.VerticalAlignmentType.Top;
            m_playerRice.DropShadowColor = Color.Black;
            m_playerRice.ClientPosition = new Vector2(100f, 150f);

            // foxes
            m_foxSpells[0] = new SpellIcon(UnitAction.Types.HEAL);
            m_foxSpells[1] = new SpellIcon(UnitAction.Types.PURIFYSKULL);
            m_foxSpells[2] = new SpellIcon(UnitAction.Types.BLESS_DEFENSE);
            m_foxSpells[3] = new SpellIcon(UnitAction.Types.RESURRECT);

            // crows
            m_crowSpells[0] = new SpellIcon(UnitAction.Types.GUST);
            m_crowSpells[1] = new SpellIcon(UnitAction.Types.STEAL_RICE);
            m_crowSpells[2] = new SpellIcon(UnitAction.Types.MISSCHANCE);
            m_crowSpells[3] = new SpellIcon(UnitAction.Types.TYPHOON);

            // salamanders
            m_salSpells[0] = new SpellIcon(UnitAction.Types.ATTACK);
            m_salSpells[1] = new SpellIcon(UnitAction.Types.SUMMON_ONI);
            m_salSpells[2] = new SpellIcon(UnitAction.Types.LIGHTNING_SHIELD);
            m_salSpells[3] = new SpellIcon(UnitAction.Types.SPELL_LIGHTNING);

            // tanukis
            m_tanukiSpells[0] = new SpellIcon(UnitAction.Types.TELEPORT);
            m_tanukiSpells[1] = new SpellIcon(UnitAction.Types.ICE_PUDDLE);
            m_tanukiSpells[2] = new SpellIcon(UnitAction.Types.TAUNT);
            m_tanukiSpells[3] = new SpellIcon(UnitAction.Types.STONE_FORM);
        }

        /// <summary>
        /// Start expects Create to have set a non-null unit and icon array, because both are
        /// dereferenced without checks. The rice shown is the owner's rice minus the amount
        /// promised for alliances, which matches the affordability test used elsewhere.
        /// </summary>
        public override void Start()
        {
            base.Start();
			
            World.Instance.Camera.CanUpdateWhilePaused = true;
            ButtonHints.Instance.SetDefaultHints();
            World.Instance.Add(m_infoBkgd, "UI");
            World.Instance.Add(m_infoLabel, "UI");

            m_playerRice.Clear();
            m_playerRice.AddText( TBS.Properties.AllResources.UI_RICE + ":" + (m_instigator.GetOwner().Rice - m_instigator.GetOwner().RicePromisedForAlliance).ToString());
            World.Instance.Add(m_playerRice, "UI");
            
            m_infoLabel.Clear();

            for (int i = 0; i < m_activeIcons.Length; i++)
            {
                if (m_activeIcons[i] != null)
                {
                    World.Instance.Add(m_activeIcons[i], "UI");
                }
            }


            // Icons are laid out before the first selection, so the selected icon starts in its
            // final place.
            OnGraphicsDeviceReset();

            m_curIcon = -1;
            Select(0);

            // The initial delay keeps a stick that is already held from moving the selection the
            // moment the dialog opens.
            m_inputDelay = Screen.INITIAL_INPUT_DELAY;
            m_bDone = false;

            // Gamepad X and Start both buy and B cancels; on the keyboard, the configured attack
            // and order keys buy, and the configured cancel key and Escape cancel.
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.X,
            new InputManager.DelegateOnButtonEvent(OnSelectButtonDown), this);
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.Start,
            new InputManager.DelegateOnButtonEvent(OnSelectButtonDown), this);
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.B,
            new InputManager.DelegateOnButtonEvent(OnCancelButtonDown), this);

            InputManager.Instance.AssignOnKeyDownDelegate(TBSOptionsCampaign.Instance.Key_Attack,
                new InputManager.DelegateOnKeyEvent(OnSelectKeyDown), this);
            InputManager.Instance.AssignOnKeyDownDelegate(TBSOptionsCampaign.Instance.Key_Order,
                new InputManager.DelegateOnKeyEvent(OnSelectKeyDown), this);

            InputManager.Instance.AssignOnKeyDownDelegate(TBSOptionsCampaign.Instance.Key_Cancel,
                new InputManager.DelegateOnKeyEvent(OnCancelKeyDown), this);
            InputManager.Instance.AssignOnKeyDownDelegate(Keys.Escape,
                new InputManager.DelegateOnKeyEvent(OnCancelKeyDown), this);
        }

        /// <summary>
        /// Lays the icons out in a centred row, each in a slot iconMargin wide. For example, at
        /// scale 1 with four icons and a window 1280 wide: total width 840, offsetX = 640 - 420 =
        /// 220, so the X positions are 325, 535, 745 and 955. Every value is truncated to int after
        /// scaling.
        /// </summary>
        public override void OnGraphicsDeviceReset()
        {
            base.OnGraphicsDeviceReset();
            float scale = (float)World.Instance.Camera.WindowHeight / UIWidget.BaseWindowHeight;

            int iconWidth = (int)( 116 * scale );
            int iconHeight = (int)(100 * scale);;
            int iconMargin = (int)(210 * scale);;

            int totalWidth = m_activeIcons.Length * iconMargin;

            int offsetX = World.Instance.Camera.WindowWidth / 2 - totalWidth / 2;

            // The row sits a scaled 270 base pixels above the bottom of the window.
            int offsetY = World.Instance.Camera.WindowHeight - (int)(270f * World.Instance.Camera.WindowHeight / UIWidget.BaseWindowHeight);

            for (int i = 0; i < m_activeIcons.Length; i++)
            {
                if (m_activeIcons[i] != null)
                {
                    m_activeIcons[i].ScreenPosition = new Vector2(offsetX + (iconMargin / 2), offsetY);
                    m_activeIcons[i].ScreenSize = new Vector2(iconWidth, iconHeight);
                    // The X offset advances only for non-null icons, so a gap does not leave an
                    // empty slot.
                    offsetX += iconMargin;
                }
            }
        }

        /// <summary>
        /// Mirrors Start: each widget and each delegate registered there is removed with the same
        /// key, handler and owner. Paused camera updates are turned off before the base stop.
        /// </summary>
        public override void Stop()
        {
            World.Instance.Remove(m_infoLabel);
            World.Instance.Remove(m_infoBkgd);
            World.Instance.Remove(m_playerRice);

            // remove icons
            for (int i = 0; i < m_activeIcons.Length; i++)
            {
                if (m_activeIcons[i] != null)
                {
                    World.Instance.Remove(m_activeIcons[i]);
                }
            }

            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.Start,
                new InputManager.DelegateOnButtonEvent(OnSelectButtonDown), this);
            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.X,
                new InputManager.DelegateOnButtonEvent(OnSelectButtonDown), this);
            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.B,
                new InputManager.DelegateOnButtonEvent(OnCancelButtonDown), this);

            InputManager.Instance.RemoveOnKeyDownDelegate(TBSOptionsCampaign.Instance.Key_Attack,
                new InputManager.DelegateOnKeyEvent(OnSelectKeyDown), this);
            InputManager.Instance.RemoveOnKeyDownDelegate(TBSOptionsCampaign.Instance.Key_Order,
                new InputManager.DelegateOnKeyEvent(OnSelectKeyDown), this);

            InputManager.Instance.RemoveOnKeyDownDelegate(TBSOptionsCampaign.Instance.Key_Cancel,
                new InputManager.DelegateOnKeyEvent(OnCancelKeyDown), this);
            InputManager.Instance.RemoveOnKeyDownDelegate(Keys.Escape,
                new InputManager.DelegateOnKeyEvent(OnCancelKeyDown), this);

            World.Instance.Camera.CanUpdateWhilePaused = false;
            base.Stop();
        }

        /// <summary>
        /// Once the delay has run out, a held left or right steps the selection once and re-arms
        /// the delay, so holding the stick repeats at INPUT_DELAY intervals. Left wins if both are
        /// pressed.
        /// </summary>
        public override void Update(GameTime aTime)
        {
            if (m_inputDelay > 0.0f)
            {
                m_inputDelay -= (float)aTime.ElapsedGameTime.TotalSeconds;
            }

            //  pressed test axis
            if (m_inputDelay <= 0f)
            {
                if ( IsPressingLeft((PlayerIndex)ScreenPlayLevel.GetPlayerGamePadIndex()) )
                {
                    PrevSpell();
                    m_inputDelay = INPUT_DELAY;
                }
                else
                    if( IsPressingRight( (PlayerIndex)ScreenPlayLevel.GetPlayerGamePadIndex() ) )
                {
                    NextSpell();
                    m_inputDelay = INPUT_DELAY;
                }
            }
        }

        /// <summary>
        /// Ignored unless the dialog is enabled and the event comes from this dialog's controller.
        /// </summary>
        public void OnSelectButtonDown( object o, InputManager.GamePadButton button, int controllerIndex)
        {
            if (Enabled && (int)PlayerIndex == controllerIndex)
            {
                PurchaseSelected();
            }
        }

        public void OnSelectKeyDown(object o, Keys key)
        {
            PurchaseSelected();
        }

        public void OnCancelButtonDown(object o, InputManager.GamePadButton button, int controllerIndex)
        {
            if (Enabled && controllerIndex == (int)PlayerIndex)
            {
                Cancel();
            }
        }

        public void OnCancelKeyDown(object o, Keys key)
        {
            if (Enabled)
            {
                Cancel();
            }
        }

        /// <summary>
        /// Marks the dialog done and plays the cancel sound. Targeting is cancelled only when the
        /// unit is in target selection and a real icon is current, which is the state Select's
        /// preview leaves it in.
        /// </summary>
        protected void Cancel()
        {
            m_bDone = true;
            PlaySound_Cancel();
            
            if (m_instigator.GetMode() == Unit.Modes.TARGET_SELECT && m_curIcon >= 0 && m_curIcon < m_activeIcons.Length && m_activeIcons[m_curIcon] != null )
            {
                m_instigator.ActionTargetCancel();
            }
        }

        public override bool IsDone()
        {
            // Are we done yet?
            return m_bDone;
        }

        /// <summary>
        /// Wraps below zero, so going left from slot 0 with four icons gives -1 + 4 = 3.
        /// </summary>
        void PrevSpell()
        {
            int i = m_curIcon - 1;

            if (i < 0)
            {
                i += m_activeIcons.Length;
            }

            Select(i);
        }

        /// <summary>
        /// Wraps through modulo, so going right from slot 3 with four icons gives 4 % 4 = 0.
        /// </summary>
        void NextSpell()
        {
            int i = (m_curIcon + 1) % m_activeIcons.Length;
            Select(i);
        }

        /// <summary>
        /// Does nothing when the index is unchanged, so no sound plays and no targeting restarts.
        /// Otherwise it deselects the old icon, animates the new one and rewrites the info text. A
        /// null action plays a cancel sound and cancels targeting. An action that exists but is
        /// invalid still starts the targeting preview.
        /// </summary>
        void Select( int newIndex)
        {
            if (m_curIcon == newIndex)
            {
                return;
            }


            // deselect the old index if there was one
            if (m_curIcon >= 0 && m_curIcon < m_activeIcons.Length && m_activeIcons[m_curIcon] != null)
            {
                m_activeIcons[m_curIcon].Deselect();
            }

            m_curIcon = newIndex;

            // select the new index
            if (m_curIcon >= 0 && m_curIcon < m_activeIcons.Length && m_activeIcons[m_curIcon] != null)
            {
                UnitAction action = m_instigator.GetAction(m_activeIcons[m_curIcon].Spell);


                m_activeIcons[m_curIcon].Select();


                m_infoLabel.Clear();
                
                if (action != null)
                {
                    PlaySound_Highlight();
                    m_infoLabel.AddText(action.PurchaseDescription);
                    m_instigator.ActionTargetStart(m_activeIcons[m_curIcon].Spell, true);
                    m_instigator.UpdateSelectedTarget( true);
                }
                else
                {
                    // unavailable
                    World.Instance.SoundManager.PlayInGameSound("TargetAttack_Cancel", m_instigator);

                    // don't have the skulls - display what is required
                    if (m_curIcon == 2)
                    {
                        m_infoLabel.AddText(TBS.Properties.AllResources.DLG_SPELLINFO_2SKULLS);
                    }
                    else if (m_curIcon == 3)
                    {
                        m_infoLabel.AddText(TBS.Properties.AllResources.DLG_SPELLINFO_3SKULLS);
                    }

                    // cancel what would do
                    m_instigator.ActionTargetCancel();

                }
            }
        }

        /// <summary>
        /// A purchase needs an action that exists, is valid for the unit and is affordable once
        /// promised rice is subtracted. Spells with no target start at once; the others enter
        /// target selection with the dialog closing. Any failure plays the cancel sound and keeps
        /// the dialog open.
        /// </summary>
        void PurchaseSelected( )
        {
            if (m_curIcon >= 0 && m_curIcon < m_activeIcons.Length && m_activeIcons[m_curIcon] != null)
            {
                UnitAction action = m_instigator.GetAction(m_activeIcons[m_curIcon].Spell);

                if (action != null && action.IsValid(m_instigator) && m_instigator.GetOwner().Rice - m_instigator.GetOwner().RicePromisedForAlliance >= action.PurchaseRiceCost)
                {
                    m_bDone = true;
                    PlaySound_Select();
                    if (action.TargetType == UnitAction.Targets.NONE)
                    {
                        m_instigator.ActionStart(m_activeIcons[m_curIcon].Spell);
                    }
                    else
                    {
                        m_instigator.ActionTargetStart(m_activeIcons[m_curIcon].Spell, true);
                        m_instigator.UpdateSelectedTarget( true);
                    }

                    return;
                }
            }

            World.Instance.SoundManager.PlayInGameSound("TargetAttack_Cancel", m_instigator);
        }

        /// <summary>
        /// A left click on an icon selects it and tries to buy it in one step. A right click
        /// anywhere cancels. Any other click, or a left click off the icons, goes to the base
        /// handler.
        /// </summary>
        public override bool MouseDownEvent(Vector2 screenCoordinates, InputManager.MouseButton button)
        {
            if (button == InputManager.MouseButton.Left)
            {
                for (int i = 0; i < m_activeIcons.Length; i++)
                {
                    if (m_activeIcons[i] != null)
                    {
                        if (m_activeIcons[i].ResolutionAdjustedScreenBoundingBox.Contains(screenCoordinates))
                        {
                            Select(i);
                            PurchaseSelected();
                            return true;
                        }
                    }
                }
            }
            else if (button == InputManager.MouseButton.Right)
            {
                Cancel();
                return true;
            }

            return base.MouseDownEvent(screenCoordinates, button);
        }

        /// <summary>
        /// Returns whether the pointer is over an icon. The first hovered icon that is not already
        /// current gets selected, and the scan stops there. Hovering the current icon does not stop
        /// the scan.
        /// </summary>
        public override bool MouseMotionEvent(Vector2 screenCoordinates)
        {
            bool bMouseIsOver = false;

            for (int i = 0; i < m_activeIcons.Length; i++)
            {
                if (m_activeIcons[i] != null)
                {
                    bool bOver = m_activeIcons[i].ResolutionAdjustedScreenBoundingBox.Contains(screenCoordinates);
                    bMouseIsOver = (bMouseIsOver) ? true : bOver;

                    if (m_curIcon != i)
                    {
                        if (bOver)
                        {
                            Select(i);
                            break;
                        }
                    }
                }
            }

            return bMouseIsOver;
        }

        /// <summary>
        /// A tap on a different icon only selects it; tapping the icon that was already selected
        /// buys it. For example, with slot 1 current, tapping slot 1 buys it, while tapping slot 2
        /// selects slot 2. A tap outside every icon cancels.
        /// </summary>
        public override bool TouchDownEvent(int id, Vector2 screenCoordinates)
        {
            int saveIndex = m_curIcon;

            bool b = MouseMotionEvent(screenCoordinates);
            if (b)
            {
                // selecting again will purchase
                if (saveIndex == m_curIcon)
                {
                    if (m_curIcon >= 0 && m_curIcon < m_activeIcons.Length)
                    {
                        if (m_activeIcons[m_curIcon].ResolutionAdjustedScreenBoundingBox.Contains(screenCoordinates))
                        {
                            PurchaseSelected();
                        }
                    }
                }
                return true;
            }

            Cancel();
            return true;
        }

        /// <summary>
        /// Lifting a finger or dragging only moves the hover selection; buying happens only on
        /// touch down.
        /// </summary>
        public override bool TouchUpEvent(int id, Vector2 screenCoordinates)
        {
            return MouseMotionEvent(screenCoordinates);
        }

        public override bool TouchMotionEvent(int id, Vector2 screenCoordinates)
        {
            return MouseMotionEvent(screenCoordinates);
        }
        
        /// <summary>
        /// Only a double tap is consumed. touches[0] is read with no length check, so the array
        /// must hold at least one touch.
        /// </summary>
        public override bool TouchGestureEvent(AngelXNA.Input.GestureManager.Touch[] touches)
		{
            GestureManager.Touch.Type t = touches[0].type;
            if (t == GestureManager.Touch.Type.DoubleTap)
            {
                return true;
            }

            return false;
        }
    }
}
