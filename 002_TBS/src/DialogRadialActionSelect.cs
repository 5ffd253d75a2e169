using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.Input;
using AngelXNA.Level;
using AngelXNA.UI;

namespace TBS
{
    public class DialogRadialActionSelect : Dialog
    {
        private List<ITargetable> m_targets = new List<ITargetable>();
        private List<ActionIcon> m_icons = new List<ActionIcon>();
        private List<ActionIcon> m_activeIcons = new List<ActionIcon>();

        private static DialogRadialActionSelect s_instance;
        public static DialogRadialActionSelect Create(Vector2 screenPos, UnitOwner player, Unit instigator, List<UnitAction> actions)
        {
            if (s_instance == null)
                s_instance = new DialogRadialActionSelect();

            s_instance.m_screenPos = screenPos;

            s_instance.m_player = player;
            s_instance.m_instigator = instigator;

            s_instance.UpdateTargets(instigator);

            s_instance.m_activeIcons.Clear();
            for (int i = 0; i < actions.Count; ++i)
            {
                s_instance.AddAction(actions[i]);
            }

            return s_instance;
        }

        protected DialogRadialActionSelect()
        {
            SoundCue_Select = "2D_MenuSelect";
            SoundCue_Highlight = "2D_MenuHighlight";
            SoundCue_Cancel = "2D_MenuCancel";

            m_infoBkgd = new UIWidget();
            m_infoBkgd.SetSprite("UI\\spellselect_infomenu");
            m_infoBkgd.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.ByXY;
            m_infoBkgd.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.ByXY;
            m_infoBkgd.ScreenPosition = new Vector2(140, 580);
            m_infoBkgd.ScreenSize = new Vector2(1000, 120);

            m_infoLabel = new UILabel();
            m_infoLabel.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.ByXY;
            m_infoLabel.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.ByXY;
            m_infoLabel.FontName = "ShowcardGothicUISmall";
            m_infoLabel.Color = Color.Black;
            m_infoLabel.ClientDock = UIWidget.ClientDockType.MiddleCenter;
            m_infoLabel.ClientPosition = new Vector2(0, -80);
            m_infoLabel.HorizontalAlignment = TextActor.Alignment.Center;
            m_infoLabel.VerticalAlignment = UILabel.VerticalAlignmentType.Center;
        }

        public override void Start()
        {
            base.Start();

            m_curIcon = -1;

            ButtonHints.Instance.SetDefaultHints();

            bool bShowInfo = false;
            for (int i = 0; i < m_activeIcons.Count; ++i)
            {
                if (!String.IsNullOrEmpty(GetActionDesc(m_activeIcons[i].Action)))
                {
                    bShowInfo = true;
                    break;
                }
            }

            if (bShowInfo)
            {
                World.Instance.Add(m_infoBkgd, "UI");
                World.Instance.Add(m_infoLabel, "UI");
            }

            float iconAngleDiff = 0f;
            if (m_activeIcons.Count > 0)
                iconAngleDiff = MathHelper.TwoPi / m_activeIcons.Count;
            float distance = m_activeIcons.Count == 2 ? 105.0f : 85.0f;

#if !PC
            if (skullsoftheshogun.droid.MainActivity.HighRes)
                distance *= skullsoftheshogun.droid.MainActivity.ScreenScale;
#endif

            float winW = World.Instance.Camera.WindowWidth;
            float winH = m_infoBkgd.ResolutionAdjustedScreenBoundingBox.Min.Y + 15;

            Vector2 move = Vector2.Zero;

            float flatten = m_activeIcons.Count > 4 ? 1f : 0.75f;

            float angleOffset = m_activeIcons.Count > 4 ? (MathHelper.PiOver2 + MathHelper.PiOver4) : (float)Math.PI;

            for (int i = 0; i < m_activeIcons.Count; ++i)
            {
                Vector2 pos = m_screenPos;
                pos.X += distance * (float)Math.Cos(iconAngleDiff * i + angleOffset);
                pos.Y += distance * flatten * (float)Math.Sin(iconAngleDiff * i + angleOffset);
                if (pos.X < 50)
                    move.X = Math.Max(move.X, 50 - pos.X);
                else if (pos.X > winW - 50)
                    move.X = Math.Min(move.X, winW - 50 - pos.X);

                if (pos.Y < 25)
                    move.Y = Math.Max(move.Y, 25 - pos.Y);
                else if (pos.Y > winH - 25)
                    move.Y = Math.Min(move.Y, winH - 25 - pos.Y);

                m_activeIcons[i].ScreenPosition = pos;
            }

            for (int i = 0; i < m_activeIcons.Count; ++i)
            {
                m_activeIcons[i].ScreenPosition += move;
                World.Instance.Add(m_activeIcons[i], "UI");
            }

            m_infoLabel.Clear();

            m_inputDelay = INITIAL_INPUT_DELAY;
            m_bDone = false;

            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.Back, new InputManager.DelegateOnButtonEvent(OnSelectButtonDown), this);
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.A, new InputManager.DelegateOnButtonEvent(OnSelectButtonDown), this);
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.B, new InputManager.DelegateOnButtonEvent(OnCancelButtonDown), this);
            InputManager.Instance.AssignOnKeyDownDelegate(Keys.Space, new InputManager.DelegateOnKeyEvent(OnSelectKeyDown), this);
            InputManager.Instance.AssignOnKeyDownDelegate(Keys.Enter, new InputManager.DelegateOnKeyEvent(OnSelectKeyDown), this);
            InputManager.Instance.AssignOnKeyDownDelegate(TBSOptionsCampaign.Instance.Key_Order, new InputManager.DelegateOnKeyEvent(OnSelectKeyDown), this);
            InputManager.Instance.AssignOnKeyDownDelegate(TBSOptionsCampaign.Instance.Key_Attack, new InputManager.DelegateOnKeyEvent(OnSelectKeyDown), this);
            InputManager.Instance.AssignOnKeyDownDelegate(TBSOptionsCampaign.Instance.Key_Cancel, new InputManager.DelegateOnKeyEvent(OnCancelKeyDown), this);
            InputManager.Instance.AssignOnKeyDownDelegate(Keys.Escape, new InputManager.DelegateOnKeyEvent(OnCancelKeyDown), this);

            for (int i = 0; i < m_activeIcons.Count; ++i)
            {
                if (m_activeIcons[i] != null)
                {
                    if (m_activeIcons[i].ResolutionAdjustedScreenBoundingBox.Contains(m_screenPos))
                    {
                        Select(i);
                    }
                }
            }

            MouseMotionEvent(InputManager.Instance.GetMousePosition());
        }

        public override void Stop()
        {
            World.Instance.Remove(m_infoLabel);
            World.Instance.Remove(m_infoBkgd);

            for (int i = 0; i < m_activeIcons.Count; ++i)
            {
                if (m_activeIcons[i] != null)
                {
                    World.Instance.Remove(m_activeIcons[i]);
                    m_activeIcons[i] = null;
                }
            }

            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.A, new InputManager.DelegateOnButtonEvent(OnSelectButtonDown), this);
            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.Back, new InputManager.DelegateOnButtonEvent(OnSelectButtonDown), this);
            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.B, new InputManager.DelegateOnButtonEvent(OnCancelButtonDown), this);
            InputManager.Instance.RemoveOnKeyDownDelegate(Keys.Space, new InputManager.DelegateOnKeyEvent(OnSelectKeyDown), this);
            InputManager.Instance.RemoveOnKeyDownDelegate(Keys.Enter, new InputManager.DelegateOnKeyEvent(OnSelectKeyDown), this);
            InputManager.Instance.RemoveOnKeyDownDelegate(TBSOptionsCampaign.Instance.Key_Attack, new InputManager.DelegateOnKeyEvent(OnSelectKeyDown), this);
            InputManager.Instance.RemoveOnKeyDownDelegate(TBSOptionsCampaign.Instance.Key_Order, new InputManager.DelegateOnKeyEvent(OnSelectKeyDown), this);
            InputManager.Instance.RemoveOnKeyDownDelegate(TBSOptionsCampaign.Instance.Key_Cancel, new InputManager.DelegateOnKeyEvent(OnCancelKeyDown), this);
            InputManager.Instance.RemoveOnKeyDownDelegate(Keys.Escape, new InputManager.DelegateOnKeyEvent(OnCancelKeyDown), this);

            base.Stop();

            m_player = null;
            m_instigator = null;

            m_targets.Clear();
        }

        public override void Update(GameTime aTime)
        {
            if (m_inputDelay > 0)
            {
                m_inputDelay -= (float)aTime.ElapsedGameTime.TotalSeconds;
            }

            if (m_inputDelay <= 0)
            {
                if (IsPressingLeft((PlayerIndex)ScreenPlayLevel.GetPlayerGamePadIndex()))
                {
                    PrevAction();
                    m_inputDelay = INPUT_DELAY;
                }
                else if (IsPressingRight((PlayerIndex)ScreenPlayLevel.GetPlayerGamePadIndex()))
                {
                    NextAction();
                    m_inputDelay = INPUT_DELAY;
                }
            }
        }

        public void OnSelectButtonDown(object o, InputManager.GamePadButton button, int controllerIndex)
        {
            if (Enabled && m_player.ControlPlayerIndex == (PlayerIndex)controllerIndex)
            {
                PurchaseSelected();
            }
        }

        private void UpdateTargets(Unit instigator)
        {
            m_targets.Clear();

            Vector2 worldMousePos = World.Instance.Camera.ScreenToWorld(InputManager.Instance.GetMousePosition());
            for (int i = 0; i < Map.Instance.CurrentPage.AllActors.Count; ++i)
            {
                ITargetable t = Map.Instance.CurrentPage.AllActors[i] as ITargetable;
                if (t != null && t != instigator)
                {
                    Unit u = t as Unit;
                    if (u != null && u.IsDead())
                    {
                        Skull skull = Skull.Find(u);
                        if (skull != null && skull.TargetPick(worldMousePos) && !m_targets.Contains(skull))
                        {
                            m_targets.Add(skull);

                            if (!m_targets.Contains(t))
                                m_targets.Add(t);

                            continue;
                        }
                    }

                    if (t.TargetPick(worldMousePos) && !m_targets.Contains(t))
                    {
                        m_targets.Add(t);
                    }
                }
            }
        }

        public void OnSelectKeyDown(object o, Keys key)
        {
            PurchaseSelected();
        }

        public void OnCancelButtonDown(object o, InputManager.GamePadButton button, int controllerIndex)
        {
            if (Enabled && controllerIndex == (int)m_player.ControlPlayerIndex)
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

        protected void Cancel()
        {
            m_bDone = true;
            PlaySound_Cancel();
        }

        public override bool IsDone()
        {
            return m_bDone;
        }

        private void PrevAction()
        {
            for (int i = 1; i < m_activeIcons.Count; ++i)
            {
                int prev = m_curIcon - i;
                if (prev < 0)
                    prev += m_activeIcons.Count;

                if (m_activeIcons[prev] != null && m_player.Rice - m_player.RicePromisedForAlliance >= m_activeIcons[prev].Action.PurchaseRiceCost)
                {
                    Select(prev);
                    break;
                }
            }
        }

        private void NextAction()
        {
            for (int i = 1; i < m_activeIcons.Count; ++i)
            {
                int next = (m_curIcon + i) % m_activeIcons.Count;
                if (m_activeIcons[next] != null && m_player.Rice - m_player.RicePromisedForAlliance >= m_activeIcons[next].Action.PurchaseRiceCost)
                {
                    Select(next);
                    break;
                }
            }
        }

        private void Select(int newIndex)
        {
            if (m_curIcon == newIndex)
                return;

            if (m_curIcon >= 0 && m_curIcon < m_activeIcons.Count && m_activeIcons[m_curIcon] != null)
                m_activeIcons[m_curIcon].Deselect();

            m_curIcon = newIndex;

            if (m_curIcon >= 0 && m_curIcon < m_activeIcons.Count && m_activeIcons[m_curIcon] != null)
            {
                m_activeIcons[m_curIcon].Select();
                PlaySound_Highlight();

                m_infoLabel.Clear();
                if (m_activeIcons[m_curIcon].Action.ActionType == UnitAction.Types.ATTACK)
                {
                    if (m_instigator != null && m_instigator.GetArchetype() is UnitArchetype_SalamanderMonk)
                    {
                        m_infoLabel.AddText(TBS.Properties.AllResources.DLG_SPELLINFO_FIREBALL);
                    }
                    else
                    {
                        m_infoLabel.AddText(TBS.Properties.AllResources.ACTION_ATTACK);
                    }
                }
                else
                {
                    m_infoLabel.AddText(GetActionDesc(m_activeIcons[m_curIcon].Action));
                }
            }
        }

        private void PurchaseSelected()
        {
            m_bDone = true;
            if (m_curIcon >= 0 && m_curIcon < m_activeIcons.Count && m_activeIcons[m_curIcon] != null)
            {
                PlaySound_Select();
                if (m_activeIcons[m_curIcon].Action.TargetType == UnitAction.Targets.NONE)
                {
                    m_instigator.ActionStart(m_activeIcons[m_curIcon].Action.ActionType);
                }
                else
                {
                    m_instigator.ActionTargetStart(m_activeIcons[m_curIcon].Action.ActionType, false);
                    m_instigator.UpdateSelectedTarget(true);
                }
            }
        }

        public override bool MouseDownEvent(Vector2 screenCoordinates, InputManager.MouseButton button)
        {
            if (button == InputManager.MouseButton.Left)
            {
                for (int i = 0; i < m_activeIcons.Count; ++i)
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

            return false;
        }

        public override bool MouseMotionEvent(Vector2 screenCoordinates)
        {
            for (int i = 0; i < m_activeIcons.Count; ++i)
            {
                if (m_activeIcons[i] != null && m_curIcon != i)
                {
                    if (m_activeIcons[i].ResolutionAdjustedScreenBoundingBox.Contains(screenCoordinates))
                    {
                        Select(i);
                        break;
                    }
                }
            }

            return false;
        }

        public override bool TouchDownEvent(int id, Vector2 screenCoordinates)
        {
            if (m_curIcon >= 0 && m_curIcon < m_activeIcons.Count)
            {
                if (m_activeIcons[m_curIcon].ResolutionAdjustedScreenBoundingBox.Contains(screenCoordinates))
                {
                    PurchaseSelected();
                    return false;
                }
            }

            return MouseMotionEvent(screenCoordinates);
        }

        public override bool TouchMotionEvent(int id, Vector2 screenCoordinates)
        {
            return MouseMotionEvent(screenCoordinates);
        }

        public override bool TouchUpEvent(int id, Vector2 screenCoordinates)
        {
            for (int i = 0; i < m_activeIcons.Count; ++i)
            {
                if (m_activeIcons[i] != null)
                {
                    if (m_activeIcons[i].ResolutionAdjustedScreenBoundingBox.Contains(screenCoordinates))
                    {
                        Select(i);
                        return true;
                    }
                }
            }

            return false;
        }

        public override bool TouchGestureEvent(GestureManager.Touch[] touches)
        {
            GestureManager.Touch.Type type = touches[0].type;
            if (type == GestureManager.Touch.Type.DragDone)
            {
                return true;
            }

            return false;
        }

        private void AddAction(UnitAction action)
        {
            if (action == null)
                return;

            if (action.ActionType == UnitAction.Types.HAUNT ||
                action.ActionType == UnitAction.Types.PICKUP_ITEM)
                return;

            ActionIcon icon = null;
            if (m_activeIcons.Count < m_icons.Count)
            {
                icon = m_icons[m_activeIcons.Count];
            }
            else
            {
                icon = new ActionIcon();
                m_icons.Add(icon);
            }

            if (icon != null)
            {
                icon.SetAction(action);
                m_activeIcons.Add(icon);
            }
        }

        private static string GetActionDesc(UnitAction action)
        {
            if (action == null)
                return "";

            if (action.ActionType == UnitAction.Types.PICKUP_SKULL)
            {
                bool haveItem = false;
                bool haveHaunt = false;
                bool haveSkull = false;
                for (int i = 0; i < action.ValidTargets.Count; ++i)
                {
                    if (action.ValidTargets[i] is UnitItem)
                    {
                        haveItem = true;
                    }
                    else if (action.ValidTargets[i] is Building)
                    {
                        haveHaunt = true;
                    }
                    else if (action.ValidTargets[i] is Skull)
                    {
                        haveSkull = true;
                    }
                }

                if (haveItem && haveHaunt && haveSkull)
                    return TBS.Properties.AllResources.HUD_BTNHINT_EATSKULL_ITEM_HAUNT;
                else if (haveItem && haveHaunt)
                    return TBS.Properties.AllResources.HUD_BTNHINT_ITEM_HAUNT;
                else if (haveItem && haveSkull)
                    return TBS.Properties.AllResources.HUD_BTNHINT_EATSKULL_ITEM;
                else if (haveSkull && haveHaunt)
                    return TBS.Properties.AllResources.HUD_BTNHINT_EATSKULL_HAUNT;
                else if (haveItem)
                    return TBS.Properties.AllResources.HUD_BTNHINT_ITEM;
                else if (haveHaunt)
                    return TBS.Properties.AllResources.DLG_SPELLINFO_HAUNT;
                else if (haveSkull)
                    return TBS.Properties.AllResources.DLG_SPELLINFO_EATSKULL;
            }

            return action.PurchaseDescription;
        }

        private class ActionIcon : UISpriteWidget
        {
            public AnimStateMachine m_animSM;
            private SpritePart m_bgPart;
            private Vector2 m_baseBGSize;

            private UnitAction m_action;
            public UnitAction Action { get { return m_action; } }
            private String m_text;
            private String m_riceText;

            public ActionIcon()
            {
                LoadASEFile("Anims\\UI\\pcmultiaction.ase", true);
                BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.None;

                m_bgPart = SpriteObject.FindPart("UI\\Talismans\\PCMultiAction_BG");

                m_animSM = new AnimStateMachine();
                m_animSM.Owner = this;
                m_animSM.Sprite = this.SpriteObject;

                AnimState state = new AnimState_Idle("idle");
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

            public override void Update(GameTime aTime)
            {
                m_animSM.Update((float)aTime.ElapsedGameTime.TotalSeconds);

                base.Update(aTime);
            }

            public override void Render(Camera aCamera, GraphicsDevice aDevice)
            {
                base.Render(aCamera, aDevice);

                Vector2 buttonHeight = aCamera.ScreenSizeToWorldSize(0, 1);

                if (m_text != null)
                {
                    if (m_animSM.IsInState("idle") || m_animSM.IsInState("selected_idle"))
                    {
                        Vector2 extent = FontCache.Instance.GetTextExtents(m_text, "ShowcardGothicUIMed");
                        Vector2 pos = ScreenPosition;

                        World.Instance.RenderStateManager.Begin(ObjectSpace.SCREEN_SPACE);
                        if (m_bgPart != null)
                        {
                            if (m_animSM.IsInState("selected_idle") && !string.IsNullOrEmpty(m_riceText))
                            {
                                pos += World.Instance.Camera.WorldSizeToScreenSize(m_bgPart.Position.X, -(m_bgPart.Position.Y - buttonHeight.Y * 11)) - extent * 0.5f;
                                World.Instance.RenderStateManager.DrawString(FontCache.Instance["ShowcardGothicUIMed"],
                                    m_riceText,
                                    pos,
                                    Color.Black,
                                    0f,
                                    Vector2.Zero,
                                    FontCache.Instance.GetScale("ShowcardGothicUIMed"),
                                    SpriteEffects.None,
                                    0);
                                pos = ScreenPosition + World.Instance.Camera.WorldSizeToScreenSize(m_bgPart.Position.X, -(m_bgPart.Position.Y + buttonHeight.Y * 9));
                            }
                            else
                            {
                                pos += World.Instance.Camera.WorldSizeToScreenSize(m_bgPart.Position.X, -m_bgPart.Position.Y);
                            }
                        }
                        pos -= extent * 0.5f;
                        World.Instance.RenderStateManager.DrawString(FontCache.Instance["ShowcardGothicUIMed"],
                            m_text,
                            pos,
                            Color.Black,
                            0f,
                            Vector2.Zero,
                            FontCache.Instance.GetScale("ShowcardGothicUIMed"),
                            SpriteEffects.None,
                            0);
                    }
                }
            }

            public void SetAction(UnitAction action)
            {
                m_action = action;

                AnimState_Idle idle = m_animSM.GetState("idle") as AnimState_Idle;
                idle.BlendEnable = false;
                m_animSM.GoToState("idle");
                idle.BlendEnable = true;
                m_animSM.Update(0);

                m_baseBGSize = m_bgPart.ScaleOffset;

                if (action.ActionType == UnitAction.Types.PICKUP_SKULL)
                {
                    bool haveItem = false;
                    bool haveHaunt = false;
                    bool haveSkull = false;
                    for (int i = 0; i < action.ValidTargets.Count; ++i)
                    {
                        if (action.ValidTargets[i] is UnitItem)
                        {
                            haveItem = true;
                        }
                        else if (action.ValidTargets[i] is Building)
                        {
                            haveHaunt = true;
                        }
                        else if (action.ValidTargets[i] is Skull)
                        {
                            haveSkull = true;
                        }
                    }

                    if (haveItem && haveHaunt && haveSkull)
                    {
                        m_text = TBS.Properties.AllResources.HUD_BTNHINT_EATSKULL_ITEM_HAUNT;
                    }
                    else if (haveItem && haveHaunt)
                    {
                        m_text = TBS.Properties.AllResources.HUD_BTNHINT_ITEM_HAUNT;
                    }
                    else if (haveItem && haveSkull)
                    {
                        m_text = TBS.Properties.AllResources.HUD_BTNHINT_EATSKULL_ITEM;
                    }
                    else if (haveSkull && haveHaunt)
                    {
                        m_text = TBS.Properties.AllResources.HUD_BTNHINT_EATSKULL_HAUNT;
                    }
                    else if (haveItem)
                    {
                        m_text = TBS.Properties.AllResources.HUD_BTNHINT_ITEM;
                    }
                    else if (haveHaunt)
                    {
                        m_text = TBS.Properties.AllResources.HUD_BTNHINT_HAUNT;
                    }
                    else if (haveSkull)
                    {
                        m_text = TBS.Properties.AllResources.HUD_BTNHINT_EATSKULL;
                    }
                    else
                    {
                        m_text = action.PurchaseName;
                    }
                }
                else
                {
                    m_text = action.PurchaseName;
                }

                if (action.PurchaseRiceCost > 0)
                {
                    m_riceText = action.PurchaseRiceString;
                }
                else
                {
                    m_riceText = "";
                }

                Vector2 extent = FontCache.Instance.GetTextExtents(m_text, "ShowcardGothicUIMed");
                ScreenSize = new Vector2(extent.X + 10, extent.Y + 10);
            }

            public void Select()
            {
                m_animSM.GoToState("selected");
            }

            public void Deselect()
            {
                m_animSM.GoToState("idle");
            }
        }

        private Vector2 m_screenPos;
        private int m_curIcon;

        private float m_inputDelay;
        private bool m_bDone;

        private UnitOwner m_player;
        private Unit m_instigator;

        private UIWidget m_infoBkgd;
        private UILabel m_infoLabel;
    }
}
