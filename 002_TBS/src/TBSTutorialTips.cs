/*
 * Defines the tutorial bubble tips and one script command that watch the player's selected unit.
 * Most tips check that unit in HasRequirements to decide whether to appear, and there they pick
 * what to point at. They do this by setting m_targetActor or by calling SetTargetFlag. Some tips
 * override HasPerformed to decide when they end, and Update to show or hide the bubble each frame.
 * Start adds text and button or mouse images that depend on the connected input device. Some Start
 * methods read the selected unit without a null check, so they depend on HasRequirements having
 * just found one.
 */
using System;
using TBS.ScriptCommands;
using TBS.Properties;

using Microsoft.Xna.Framework;

using AngelXNA.Infrastructure;
using AngelXNA.Input;
using AngelXNA.UI;
using AngelXNA.Actors;


namespace TBS
{
    /// <summary>
    /// Asks the player to confirm an attack target. It appears once the selected unit is executing
    /// an order in TARGET_SELECT mode with a target, and it is done when that unit moves on to
    /// ACTION mode.
    /// </summary>
    public class BT_TargetConfirm : BubbleTip
    {
        public BT_TargetConfirm()
            : base()
        {
            m_preferredDir = SpeechBubbleActor.TailDir.UP;

            InitActionRequired();
        }

        public override bool HasRequirements()
        {
            Unit selectedUnit = ScreenPlayLevel.GetPlayerSelectedUnit();
            if (null != selectedUnit && selectedUnit.IsExecutingOrder && selectedUnit.GetMode() == Unit.Modes.TARGET_SELECT)
            {
                // we need to be in this mode and not have just entered it... so we should wait a short amount of time

                // Note, this is really a bit of a hack. We want to take advantage of the system showing the tutorial tips ended long ago
                // as an indicator for when the action profile display has finished. 
                if ((DateTime.Now - TutorialTipManager.Instance.LastTipSeenTime).TotalSeconds > 1)
                {
                    // The tip points at the unit's current target. If there is none,
                    // HasRequirements returns false and the tip keeps waiting.
                    m_targetActor = selectedUnit.GetTarget();
                    return (null != m_targetActor);
                }
            }

            return false;
        }

        public override bool HasPerformed()
        {
            Unit selectedUnit = ScreenPlayLevel.GetPlayerSelectedUnit();
            if (null != selectedUnit && selectedUnit.IsExecutingOrder && selectedUnit.GetMode() == Unit.Modes.ACTION)
            {
                return true;
            }

            return false;
        }

        public override void Start()
        {
            // Text and images are added to the bubble after base.Start, so this relies on
            // base.Start having created m_speechBubble.
            base.Start();

            if (InputManager.Instance.IsGamePadConnected())
            {
                // On a gamepad the prompt is two text pieces with the A button image between them.
                // Touch gets a single text, and mouse gets the left-button image followed by text.
                m_speechBubble.TextLabel.AddText(AllResources.TT_TARGET1_PRESS);
                m_speechBubble.TextLabel.AddImage(Screen.GetButtonImageName(InputManager.GamePadButton.A));
                m_speechBubble.TextLabel.AddText(AllResources.TT_TARGET2_TOCONFIRM);
            }
            else if (InputManager.Instance.IsTouchConnected())
            {
                m_speechBubble.TextLabel.AddText(AllResources.TT_DOUBLETAPCONFIRM);
            }
            else
            {
                m_speechBubble.TextLabel.AddImage("UI/MouseLeftBtn");
                m_speechBubble.TextLabel.AddText(AllResources.TT_CLICKCONFIRM);
            }

            // This is called after all text and images are added, so the size takes in the whole
            // prompt.
            m_speechBubble.UpdateSize();
        }
    }


    /// <summary>
    /// Points at the move-range preview once the unit named "Inf" has moved almost its full range
    /// without finding any attack target. These conditions must hold for more than half a second
    /// without a break.
    /// </summary>
    public class BT_MoveRadiusVisual : BubbleTip
    {
        /// <summary>
        /// Seconds for which every condition has held in a row. A value of -1 means the streak was
        /// broken on the last check.
        /// </summary>
        float m_timeWithReqs;

        public BT_MoveRadiusVisual()
            : base()
        {
            m_text = AllResources.TT_MOVERANGE;
            m_preferredDir = SpeechBubbleActor.TailDir.UP;
            m_bAllowOtherTutorialTipsToTrigger = true;
        }

        public override bool HasRequirements()
        {
            Unit selectedUnit = ScreenPlayLevel.GetPlayerSelectedUnit();
            if (null != selectedUnit)
            {
                // this rule will probably only apply to the samurai at the start
                if (selectedUnit.Name == "Inf" && selectedUnit.IsExecutingOrder && selectedUnit.GetMode() == Unit.Modes.MOVING)
                {
                    // The trigger is distance from the move start compared with MoveLeft. For
                    // example, with MoveLeft 10 the unit must be more than 9 units from
                    // StartMovePosition.
                    if ((selectedUnit.Position - selectedUnit.StartMovePosition).Length() > 0.9f * selectedUnit.MoveLeft)
                    {
                        UnitAction act = selectedUnit.GetAction(UnitAction.Types.ATTACK);
                        if (null != act && act.ValidTargets.Count == 0)
                        {
                            // Resets the -1 marker to 0 so a new streak starts counting from zero.
                            if (m_timeWithReqs < 0)
                                m_timeWithReqs = 0;

                            m_timeWithReqs += AngelXNA.Infrastructure.World.Instance.GetDT();

                            // Each frame's GetDT is added while the conditions hold. At about
                            // 0.0167 s per frame, roughly 31 frames in a row are needed to pass
                            // 0.5.
                            if (m_timeWithReqs > 0.5f)
                            {
                                m_targetActor = selectedUnit.MoveRadiusPreviewActor;
                                return true;
                            }
                            else
                            {
                                return false;
                            }
                        }
                    }
                }
            }

            // Every path that fails a condition comes here, so one bad frame restarts the
            // half-second wait.
            m_timeWithReqs = -1.0f;

            return false;
        }

        public override void Start()
        {
            base.Start();

            Unit selectedUnit = ScreenPlayLevel.GetPlayerSelectedUnit();
            // The direction runs from the preview actor toward the unit. Scaling it by MoveLeft
            // places the bubble one remaining move length along that line.
            Vector2 dir = (selectedUnit.Position - selectedUnit.MoveRadiusPreviewActor.Position);
            dir.Normalize();
            m_speechBubble.Offset = selectedUnit.MoveLeft * dir;
        }
    }


    /// <summary>
    /// A speech tip with the same trigger as BT_MoveRadiusVisual, far travel with no attack
    /// targets, but with no MOVING-mode check and no timer. It points at the unit itself and tells
    /// the player how to stand down without acting.
    /// </summary>
    public class BT_MoveRadiusSpeech : BubbleTip
    {
        public BT_MoveRadiusSpeech()
            : base()
        {
            m_text = AllResources.BEACH_1_X0_INFANTRY_REACH;
            m_category = SpeechBubbleActor.Category.SPEECH;
            m_bUseBaseRendering = true;

            InitActionRequired();
        }

        public override void Start()
        {
            // The message is rebuilt before base.Start, unlike the tips that add to m_speechBubble
            // after it. The middle icon follows the device: the A button on a gamepad, the right
            // mouse button on a mouse, otherwise a hold icon.
            Clear();   // clear out the previous text
            AddText(AllResources.TT_DEACTIVATE_NOACT1);
            if (InputManager.Instance.IsGamePadConnected())
                AddImage(Screen.GetButtonImageName(InputManager.GamePadButton.A));
            else if (InputManager.Instance.IsMouseConnected())
                AddImage("UI/MouseRightBtn");
            else
                AddImage("Mobile/hold_icon_mobile");

            AddText(AllResources.TT_DEACTIVATE_NOACT2);

            base.Start();
        }
        public override bool HasRequirements()
        {
            Unit selectedUnit = ScreenPlayLevel.GetPlayerSelectedUnit();
            if (null != selectedUnit)
            {
                // this rule will probably only apply to the samurai at the start
                if (selectedUnit.Name == "Inf" && selectedUnit.IsExecutingOrder)
                {
                    if ((selectedUnit.Position - selectedUnit.StartMovePosition).Length() > 0.9f * selectedUnit.MoveLeft)
                    {
                        UnitAction act = selectedUnit.GetAction(UnitAction.Types.ATTACK);
                        if (null != act && act.ValidTargets.Count == 0)
                        {
                            // HACK: since our game is so small... we will just highlight the unit as the actor
                            m_targetActor = selectedUnit;
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Done as soon as there is no selection, or the selected unit is not "Inf" executing an
        /// order.
        /// </summary>
        public override bool HasPerformed()
        {
            Unit selectedUnit = ScreenPlayLevel.GetPlayerSelectedUnit();
            if (null != selectedUnit )
            {
                if (selectedUnit.Name == "Inf" && selectedUnit.IsExecutingOrder)
                    return false;
            }

            return true;
        }
        public override void Update(GameTime aTime)
        {
            if (null != m_speechBubble)
            {
                // Forces IsComplete to false on every update before the base update runs, so the
                // bubble cannot mark itself complete while this tip is active.
                m_speechBubble.IsComplete = false;
            }
            base.Update(aTime);
        }
    }


    /// <summary>
    /// Shown for 4.5 s once the selected unit can no longer act and is not in ACTION mode, pointing
    /// at that unit.
    /// </summary>
    public class BT_PutWeaponAway : BubbleTip
    {
        public BT_PutWeaponAway()
        {
            m_category = SpeechBubbleActor.Category.SPEECH;
            m_text = AllResources.BEACH_1_X0_ANY_DONE;
            DisplayDuration = 4.5f;
        }

        public override bool HasRequirements()
        {            
            Unit selectedUnit = ScreenPlayLevel.GetPlayerSelectedUnit();
            if (null != selectedUnit)
            {
                if (!selectedUnit.CanAct() && selectedUnit.GetMode() != Unit.Modes.ACTION)
                {
                    m_targetActor = selectedUnit;
                    return true;
                }
            }

            return false;
        }
    }


    /// <summary>
    /// Triggers whenever the selected unit's archetype is UnitArchetype_Shogun, and points at that
    /// unit.
    /// </summary>
    public class BT_AkamotoGameOver : BubbleTip
    {
        public BT_AkamotoGameOver()
        {
            m_text = AllResources.TT_AKAMOTODEATH;
            DisplayDuration = 4.0f;
            m_bAllowOtherTutorialTipsToTrigger = true;

            m_preferredDir = SpeechBubbleActor.TailDir.UP;
        }

        public override bool HasRequirements()
        {
            Unit selectedUnit = ScreenPlayLevel.GetPlayerSelectedUnit();
            if (null != selectedUnit && null != (selectedUnit.GetArchetype() as UnitArchetype_Shogun))
            {
                m_targetActor = selectedUnit;
                return true;
            }

            return false;
        }
    }


    /// <summary>
    /// Triggers in two cases: a shogun is selected, or fewer than 3 orders remain and the selected
    /// unit is idle. For example, with 2 orders left and no order running, any selected unit
    /// qualifies. The tip points at whatever Util.FindAnyUnitButGeneral returns, and returns false
    /// if that is null.
    /// </summary>
    public class BT_AkamotoGameOverReminder : BubbleTip
    {
        public BT_AkamotoGameOverReminder()
        {
            m_text = AllResources.BEACH_1_X_ALLY_PROTECT;
            DisplayDuration = 4.5f;
            m_bAllowOtherTutorialTipsToTrigger = true;
            m_category = SpeechBubbleActor.Category.SPEECH;
        }

        public override bool HasRequirements()
        {
            Unit selectedUnit = ScreenPlayLevel.GetPlayerSelectedUnit();
            if (null != selectedUnit && (null != (selectedUnit.GetArchetype() as UnitArchetype_Shogun) ||
                (ScreenPlayLevel.GetOrdersRemaining() < 3 && !selectedUnit.IsExecutingOrder)))  // and they have no actions left
            {
                m_targetActor = Util.FindAnyUnitButGeneral();
                return (null != m_targetActor);
            }

            return false;
        }
    }

    /// <summary>
    /// Triggers when the selected shogun has Health below 6. Health 5 qualifies and 6 does not.
    /// </summary>
    public class BT_AkamotoWounded : BubbleTip
    {
        public BT_AkamotoWounded()
        {
            m_text = AllResources.BEACH_1_X_ALLY_WOUNDEDAKAMOTO;
            DisplayDuration = 4.0f;
            m_category = SpeechBubbleActor.Category.SPEECH;
        }

        public override bool HasRequirements()
        {
            Unit selectedUnit = ScreenPlayLevel.GetPlayerSelectedUnit();
            if (null != selectedUnit && null != (selectedUnit.GetArchetype() as UnitArchetype_Shogun) && selectedUnit.Health < 6)  // significantly damaged
            {
                m_targetActor = Util.FindAnyUnitButGeneral();
                return (null != m_targetActor);
            }

            return false;
        }
    }

    /// <summary>
    /// Triggers while the selected shogun is executing an order, and points at the unit from
    /// Util.FindAnyUnitButGeneral.
    /// </summary>
    public class BT_AkamotoDoNotDie : BubbleTip
    {
        public BT_AkamotoDoNotDie()
        {
            InitActionRequired();
            m_category = SpeechBubbleActor.Category.SPEECH;
            m_text = AllResources.BEACH_1_X_ALLY_NODIE;
            DisplayDuration = 4.0f;
            PostPerformDisplayDuration = 0.75f;
        }

        public override bool HasRequirements()
        {
            Unit selectedUnit = ScreenPlayLevel.GetPlayerSelectedUnit();
            if (null != selectedUnit && selectedUnit.IsExecutingOrder && null != (selectedUnit.GetArchetype() as UnitArchetype_Shogun))
            {
                m_targetActor = Util.FindAnyUnitButGeneral();
                return (null != m_targetActor);
            }

            return false;
        }

        /// <summary>
        /// Ends when the display time runs out or a non-shogun unit is selected. With nothing
        /// selected, the tip stays.
        /// </summary>
        public override bool HasPerformed()
        {
            if (DisplayTimeComplete)
                return true;

            Unit selectedUnit = ScreenPlayLevel.GetPlayerSelectedUnit();
            if (null != selectedUnit && null == (selectedUnit.GetArchetype() as UnitArchetype_Shogun))
            {
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Reminds the player about infantry while the player scroll is visible and the selected
    /// infantry unit is still near where its move began.
    /// </summary>
    public class BT_UseMeInfantry : BubbleTip
    {
        public BT_UseMeInfantry()
        {
            InitActionRequired();
            m_category = SpeechBubbleActor.Category.SPEECH;
            m_text = AllResources.BEACH_1_X_INFANTRY_DEFENSE;
            DisplayDuration = 4.5f;
        }

        public override bool HasRequirements()
        {
            if (!PlayerScroll.Instance.Visible)
            {
                return false;
            }

            Unit selectedUnit = ScreenPlayLevel.GetPlayerSelectedUnit();
            if (null != selectedUnit)
            {
                UnitArchetype arch = selectedUnit.GetArchetype() as UnitArchetype;
                if (null != arch && null != (arch as UnitArchetype_Infantry))
                {
                    // Squared lengths are compared, so the distance limit is about 0.707 times
                    // m_moveRange. With m_moveRange 4, LengthSquared must be under 8, which is a
                    // distance under about 2.83.
                    if ((selectedUnit.Position - selectedUnit.StartMovePosition).LengthSquared() < 0.5f * arch.m_moveRange * arch.m_moveRange)
                    {
                        m_targetActor = selectedUnit;
                        return (null != m_targetActor);
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Ending needs the display time to have finished first. After that, it also needs a
        /// non-infantry unit to be selected or the selected unit to be executing an order.
        /// </summary>
        public override bool HasPerformed()
        {
            if (DisplayTimeComplete)
            {
                Unit selectedUnit = ScreenPlayLevel.GetPlayerSelectedUnit();
                if (null != selectedUnit && (null == (selectedUnit.GetArchetype() as UnitArchetype_Infantry) || selectedUnit.IsExecutingOrder))
                {
                    return true;
                }
            }

            return false;
        }
    }

    /// <summary>
    /// Goes through the selected unit's valid attack targets in order and stops at the first Unit
    /// with CounterEnabled or WinceEnabled. Targets that are not Units are skipped.
    /// </summary>
    public class TBSAnyEnemyTip : BubbleTip
    {
        public override bool HasRequirements()
        {
            Unit selectedUnit = ScreenPlayLevel.GetPlayerSelectedUnit();
            if (null != selectedUnit)
            {
                UnitAction act = selectedUnit.GetAction(UnitAction.Types.ATTACK);
                if (null != act && act.IsValid(selectedUnit))
                {
                    for (int iTarget = 0; iTarget < act.ValidTargets.Count; ++iTarget)
                    {
                        Unit u = act.ValidTargets[iTarget] as Unit;
                        if (null != u && (u.CounterEnabled || u.WinceEnabled))  // can we hurt them or have they lost their counter?
                        {
                            m_targetActor = u;
                            // The bubble text becomes the target's ArchetypeName, so the text
                            // follows whichever enemy was found.
                            m_text = m_targetActor.ArchetypeName;
                            return true;
                        }
                    }
                }
            }

            return false;
        }
    }

    public class BT_AttackableEnemy : BubbleTip
    {
        Unit m_enemy;

        public BT_AttackableEnemy(string enemyName, string text)
            : base()
        {
            // The name is looked up once, when the tip is built. If no actor has that name yet, or
            // it is not a Unit, m_enemy stays null and HasRequirements always returns false.
            m_enemy = Actor.GetNamed(enemyName) as Unit;
            m_text = text;
        }

        public override bool HasRequirements()
        {
            if (null != m_enemy)
            {
                if (m_enemy.CounterEnabled || m_enemy.WinceEnabled)  // can we hurt them or have they lost their counter?
                {
                    m_targetActor = m_enemy;
                    return true;
                }
            }

            return false;
        }
    }

    /// <summary>
    /// Triggers whenever the selected unit is in TARGET_SELECT mode, and flags the selected unit
    /// itself.
    /// </summary>
    public class BT_FlagHealth : BT_FlagHealthBase
    {
        public BT_FlagHealth()
        {
            m_text = AllResources.TT_FLAGHEALTH;
        }

        public override bool HasRequirements()
        {
            Unit selectedUnit = ScreenPlayLevel.GetPlayerSelectedUnit();
            if (null != selectedUnit && selectedUnit.GetMode() == Unit.Modes.TARGET_SELECT)
            {
                SetTargetFlag(selectedUnit);
                return true;
            }

            return false;
        }
    }


    public class BT_AttackDeathFlag : BT_FlagHealthBase
    {
        public BT_AttackDeathFlag()
        {
            m_text = AllResources.TT_ATTACKDEATHFLAG;
            DisplayDuration = 6.0f;
            InitActionRequired();
        }

        public override bool HasRequirements()
        {
            Unit selectedUnit = ScreenPlayLevel.GetPlayerSelectedUnit();
            if (null != selectedUnit && selectedUnit.GetTargetModeAction() == UnitAction.Types.ATTACK && null != selectedUnit.GetTarget())
            {
                UnitAction_Attack att = selectedUnit.GetAction(UnitAction.Types.ATTACK) as UnitAction_Attack;
                int damage = 0;
                int counter = 0;
                // If CalcTargetDamage returns false, no damage figures exist and the tip does not
                // trigger.
                if (null != att && att.CalcTargetDamage(selectedUnit, selectedUnit.GetTarget(), out damage, out counter))
                {
                    // Lethal hits only. For example, a target with Health 4 and damage 4 reaches 0
                    // and qualifies, while damage 3 does not. BT_AttackDamageFlag covers the
                    // non-lethal case.
                    if (selectedUnit.GetTarget().Health - damage <= 0)
                    {
                        SetTargetFlag(selectedUnit.GetTarget());
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Ends when the display time is over, or when the selected unit has a target and has
        /// entered ACTION mode.
        /// </summary>
        public override bool HasPerformed()
        {
            if (DisplayTimeComplete)
                return true;

            Unit selectedUnit = ScreenPlayLevel.GetPlayerSelectedUnit();
            if (null != selectedUnit && null != selectedUnit.GetTarget() && selectedUnit.GetMode() == Unit.Modes.ACTION)
            {
                return true;
            }

            return false;
        }
    }

    public class BT_AttackDamageFlag : BT_FlagHealthBase
    {
        public BT_AttackDamageFlag()
        {
            InitActionRequired();
            m_text = AllResources.TT_BLACKBARDAMAGE;
            DisplayDuration = 4.0f;
        }

        public override bool HasRequirements()
        {
            Unit selectedUnit = ScreenPlayLevel.GetPlayerSelectedUnit();
            if (null != selectedUnit && selectedUnit.GetTargetModeAction() == UnitAction.Types.ATTACK && null != selectedUnit.GetTarget())
            {
                UnitAction_Attack att = selectedUnit.GetAction(UnitAction.Types.ATTACK) as UnitAction_Attack;
                int damage = 0;
                int counter = 0;
                if (null != att && att.CalcTargetDamage(selectedUnit, selectedUnit.GetTarget(), out damage, out counter))
                {
                    // This is the opposite of BT_AttackDeathFlag. For example, Health 4 and damage
                    // 3 leaves 1, which qualifies.
                    if (selectedUnit.GetTarget().Health - damage > 0)
                    {
                        SetTargetFlag(selectedUnit.GetTarget());
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Visibility is set after the base update on every frame. The bubble hides outside
        /// TARGET_SELECT without ending the tip, and it shows again when targeting resumes.
        /// </summary>
        public override void Update(GameTime aTime)
        {
            base.Update(aTime);

            Unit selectedUnit = ScreenPlayLevel.GetPlayerSelectedUnit();
            if (null != selectedUnit && selectedUnit.GetMode() == Unit.Modes.TARGET_SELECT)
            {
                m_speechBubble.Visible = true;
            }
            else
            {
                m_speechBubble.Visible = false;
            }
        }

        public override bool HasPerformed()
        {
            if (DisplayTimeComplete)
                return true;

            Unit selectedUnit = ScreenPlayLevel.GetPlayerSelectedUnit();
            if (null != selectedUnit && null != selectedUnit.GetTarget() && selectedUnit.GetMode() == Unit.Modes.ACTION)
            {
                return true;
            }

            return false;
        }
    }

    public class BT_GeneralPowerful : BubbleTip
    {
        public BT_GeneralPowerful()
            : base()
        {
            DisplayDuration = 5.0f;
        }
        public override bool HasRequirements()
        {
            Unit selectedUnit = ScreenPlayLevel.GetPlayerSelectedUnit();
            // Also needs SelectedActor to be locked.
            if (null != selectedUnit && null != (selectedUnit.GetArchetype() as UnitArchetype_Shogun) && SelectedActor.Instance.IsLocked)
            {
                m_targetActor = selectedUnit;
                return true;
            }

            return false;
        }

        public override void Start()
        {
            // Text and scroll images are added to the bubble after base.Start creates it, then the
            // size is updated.
            base.Start();

            m_speechBubble.TextLabel.AddText(AllResources.TT_GENERALPOWERFUL1_BUBBLE);
            m_speechBubble.TextLabel.AddImage("UI\\scroll_attack");
            m_speechBubble.TextLabel.AddText(AllResources.TT_GENERALPOWERFUL2_BUBBLE);
            m_speechBubble.TextLabel.AddImage("UI\\scroll_defense");
            m_speechBubble.UpdateSize();
        }
    }

    /// <summary>
    /// Triggers when a unit with 3 Health or less is attacking a target and both would survive the
    /// exchange.
    /// </summary>
    public class BT_WeakenedAttack : BT_FlagHealthBase
    {
        public BT_WeakenedAttack()
        {
            m_text = AllResources.TT_WEAKENEDATTACK;
            DisplayDuration = 4f;
        }

        public override bool HasRequirements()
        {
            Unit selectedUnit = ScreenPlayLevel.GetPlayerSelectedUnit();

            // if any weakened attack action is available to us.
            if (null != selectedUnit && selectedUnit.GetTargetModeAction() == UnitAction.Types.ATTACK && selectedUnit.Health <= 3 && null != selectedUnit.GetTarget())
            {
                int dam = selectedUnit.CalcDamage(selectedUnit.GetTarget(), false);  // damage we will deal
                // The counter is worked out at the target's health after taking dam, not its
                // current health.
                int ctr = selectedUnit.GetTarget().CalcDamageWithHealth(selectedUnit, true, selectedUnit.GetTarget().Health - dam);  // counter we will recieve

                // Both must survive. For example, with selected Health 3, target Health 5 and dam
                // 2, the target is left at 3. If the counter at that health is 2, then 2 < 5 and 2
                // < 3, so the tip triggers.
                if (dam < selectedUnit.GetTarget().Health && ctr < selectedUnit.Health)
                {
                    // The flag goes on the attacker, not the target.
                    SetTargetFlag(selectedUnit);
                    return true;
                }
            }

            return false;
        }
    }

    public class BT_PlayerCounterDieWarning : BT_FlagHealthBase
    {
        public BT_PlayerCounterDieWarning()
        {
            m_text = AllResources.TT_COUNTERATTACKDEATH;
            InitActionRequired();
        }

        public override bool HasRequirements()
        {
            Unit selectedUnit = ScreenPlayLevel.GetPlayerSelectedUnit();
            if (null != selectedUnit && selectedUnit.GetTargetModeAction() == UnitAction.Types.ATTACK && null != selectedUnit.GetTarget() && WillDieInCounterAttack(selectedUnit))
            {
                SetTargetFlag(selectedUnit);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Like BT_WeakenedAttack, this works out the counter at the target's reduced health. A
        /// counter equal to the unit's health counts as death, so Health 3 against a counter of 3
        /// returns true.
        /// </summary>
        bool WillDieInCounterAttack(Unit u)
        {
            if (null == u || null == u.GetTarget())
                return false;

            int dam = u.CalcDamage(u.GetTarget(), false);  // damage we will deal
            int ctr = u.GetTarget().CalcDamageWithHealth(u, true, u.GetTarget().Health - dam);

            return ctr >= u.Health;
        }

        public override void Update(GameTime aTime)
        {
            base.Update(aTime);

            // The check is repeated each frame so the warning follows target changes. If
            // m_targetActor is not a Unit, visibility is left as it was.
            Unit u = m_targetActor as Unit;
            if (null != u)
            {
                m_speechBubble.Visible = WillDieInCounterAttack(u);
            }
        }

        /// <summary>
        /// Ends when the selection is gone or leaves TARGET_SELECT mode.
        /// </summary>
        public override bool HasPerformed()
        {
            Unit selectedUnit = ScreenPlayLevel.GetPlayerSelectedUnit();
            if (null == selectedUnit || selectedUnit.GetMode() != Unit.Modes.TARGET_SELECT)
            {
                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// A script command that blocks until the selected unit has Health 3 or less, the same limit
    /// BT_WeakenedAttack uses. With nothing selected, it keeps waiting.
    /// </summary>
    public class WaitForSelectedLowHealth : Command
    {
        public override bool IsComplete()
        {
            Unit selectedUnit = ScreenPlayLevel.GetPlayerSelectedUnit();
            if (null != selectedUnit && selectedUnit.Health <= 3)
            {
                return true;
            }            
            return false;
        }
    }
}
