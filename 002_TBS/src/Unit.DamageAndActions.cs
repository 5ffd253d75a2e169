/*
 * Resolves combat damage, healing and thorn hits on a unit, and runs the action lifecycle: target
 * selection, starting, queuing, networking and stopping an action. Combat starts in ApplyDamage,
 * which calls CalcDamage and then Damage, where health limits, Sukeero's survival rule, death
 * bookkeeping and broadcasts happen. Actions go ActionTargetStart, then ActionTargetSelect, then
 * ActionStart, then ActionAssign to UnitActionManager, and finish in ActionStop. m_mode,
 * m_actionType and m_target are shared by all of these and must be reset together. Static radius
 * actors and target lists are shared by every unit, so only the selected unit should drive them.
 * UpdateAlways runs each frame and keeps the actor position in step with its physics body.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.Input;
using AngelXNA.Level;
using AngelXNA.Messaging;
using AngelXNA.Net;
using AngelXNA.PlacementTool;
using AngelXNA.UI;
using FarseerPhysics.Collision;
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;
using FarseerPhysics.Dynamics.Contacts;
using FarseerPhysics.Collision.Shapes;
using AngelXNA.AI;
using World = AngelXNA.Infrastructure.World;

namespace TBS
{
    public partial class Unit : SpriteActor, INetGameObject, ISelectable, IMessageListener, ITargetable, IEffectOwner, IOrderExecutor, IUsePhysics
    {
        /// <summary>
        /// Deals one attack from this unit to defender and returns the damage rolled by CalcDamage,
        /// or 0 when defender is null. The return value is the rolled amount, not what Damage
        /// actually removed after clamping. A Lightning Shield on the defender hits back for a
        /// fixed 2. Kill statistics are then credited to each side's owner.
        /// </summary>
        public int ApplyDamage(Unit defender, bool bCounterAttack)
        {
            if (defender == null) return 0;

            // bCounterAttack is passed straight to CalcDamage, so counter-attacks use the same
            // path as normal attacks. Only the damage calculation tells the two apart.
            int randDamage = CalcDamage(defender, bCounterAttack);
            defender.Damage(randDamage, this);

            // handle lightning shield damage
            if (UnitFX.HasFX(UnitFX.FXType.LightningShield, defender))
            {
                // Don't do shield damage if the defender went sukeero before killing us, and we're
                // the base General and the shield damage would finish us off.
                bool bDoShieldDmg = !(defender.IsDead() && defender.m_archetype is UnitArchetype_Shogun &&
                    this.m_archetype is UnitArchetype_Shogun && !(this.Health > 2));
                if (bDoShieldDmg)
                {
                    // Health state is captured before the shield hit, so a kill is credited to the
                    // defender's owner only when this hit is the one that moves the attacker from
                    // alive to dead.
                    bool isDead = IsDead();

                    new LightningBolt(defender, this, 0f, false);

                    // Flash the color for a bit
                    new LightningBolt(defender, this, COLOR_CHANGE_TIME, false);

                    // lightning shield damage
                    this.Damage(2, defender);
                    AngelXNA.Infrastructure.World.Instance.SoundManager.PlayInGameSound("Salamander_LightningShield_Hit", this);

                    // If this killed the unit, and we're in campaign mode, then check the gold skull progress.
                    if (IsDead() && ScreenPlayLevel.InCampaignMode)
                    {
                        ((TerritoryMap)Map.Instance.CurrentPage).GoldSkullProgress.OnLightningShieldDeath(this);
                    }

                    // Both GetOwner() and StatManager are checked for null because either may be
                    // missing on the defender's side. In that case the kill is simply not counted.
                    if (!isDead && IsDead() && defender.GetOwner() != null &&
                        defender.GetOwner().StatManager != null)
                    {
                        defender.GetOwner().StatManager.Add("Kills");
                        if (GetArchetype() is UnitArchetype_Shogun)
                        {
                            defender.GetOwner().StatManager.Add("GeneralKills");
                        }
                    }
                }
            }

            // The attacker's owner gets the kill even when the shield also killed the attacker in
            // the same exchange. m_owner is used without a null check here.
            if (defender.IsDead())
            {
                m_owner.StatManager.Add("Kills");
                if (defender.GetArchetype() is UnitArchetype_Shogun)
                {
                    m_owner.StatManager.Add("GeneralKills");
                    if (this.GetArchetype() is UnitArchetype_TanukiMonk &&
                        UnitFX.HasFX(UnitFX.FXType.Taunt, defender))
                    {
                        // Tanuki General killing a taunted enemy General
                        AchievementManager.Instance.AwardAchievement(AchievementType.TANUKI_TAUNT_DEFEATS_GENERAL);
                    }
                }
            }

            // Movement is re-enabled for the defender's AI after every hit, whether the defender
            // died or not.
            defender.AIAllowMovement = true;
            return randDamage;
        }

        /// <summary>
        /// Restores health, capped so the result never exceeds HealthMax. Example: Health 5,
        /// HealthMax 7, amount 4 trims amount to 2, giving 7. At full health, or with a zero or
        /// negative amount, nothing changes and no effects play.
        /// </summary>
        public void Heal(int amount)
        {
            // don't heal beyond max health
            if (Health + amount > HealthMax)
            {
                amount = HealthMax - Health;
            }

            if (amount > 0)
            {
                Health += amount;

                // The number popup, cheer animation and sound all play only while DamageNumber
                // display is enabled. Health is raised whether or not it is.
                if (DamageNumber.DisplayEnabled)
                {
                    DamageNumber.Heal(amount, this, "");
                    AnimSM.GoToState("cheer");

                    // Play the heal sound, unless we're loading.
                    if (!LoadingDisplay.Instance.IsActive)
                    {
                        World.Instance.SoundManager.PlayInGameSound("Heal", this);
                    }
                }
            }
        }

        /// <summary>
        /// Refills health to HealthMax in one step and plays the cheer animation and heal sound.
        /// Dead units are ignored, so this can't revive anyone.
        /// </summary>
        public void Cheer()
        {
            if (IsDead()) return;

            // Heal character if at missing health
            if (Health < HealthMax)
            {
                // The popup shows only the missing amount. Example: Health 2 of 6 shows a heal of
                // 4. At full health no popup appears, but the animation and sound still play.
                DamageNumber.Heal(HealthMax - Health, this, "");
            }
            Health = HealthMax;

            AnimSM.GoToState("cheer");

            // Play the heal sound.
            AngelXNA.Infrastructure.World.Instance.SoundManager.PlayInGameSound("Heal", this);
        }

        /// <summary>
        /// Shows damage numbers by default; use the three-argument overload to suppress them.
        /// </summary>
        public void Damage(int amount, Actor instigator)
        {
            Damage(amount, instigator, true);
        }

        /// <summary>
        /// Removes amount from Health after two clamps: the health-limit floor, then Sukeero's
        /// survival rule. It then handles death, the popup and notifications. The clamped amount is
        /// what gets displayed and broadcast.
        /// </summary>
        public void Damage(int amount, Actor instigator, bool bShowDmgNums)
        {
            // Only Unit instigators are recorded as the last attacker. Non-unit sources such as
            // thorns, or null, leave the earlier attacker in place.
            Unit unit = instigator as Unit;
            if (unit != null)
            {
                LastAttackedByUnit = unit;
            }

            // if we have limited health, don't allow damage to go into that last limited health point
            if (HealthDamageLimit > 0 && m_healthLeft - amount <= HealthDamageLimit)
            {
                // The message carries how far the hit would have gone past the limit. Example:
                // m_healthLeft 3, amount 5, limit 1 broadcasts 1 - (3 - 5) = 3, and amount is cut
                // to 3 - 1 = 2.
                Switchboard.Instance.Broadcast(new Message_HealthLimitReached(this, (HealthDamageLimit - (m_healthLeft - amount))));
                amount = m_healthLeft - HealthDamageLimit;

                // If we're in campaign mode, notify the level class that this unit reached its limit.
                if (ScreenPlayLevel.InCampaignMode)
                {
                    ((TerritoryMap)Map.Instance.CurrentPage).GoldSkullProgress.OnHealthLimitReached(this, instigator);
                }
            }

            // Only a General can kill Sukeero directly - he retains health at 1 after
            // receiving lethal damage from anything else.
            if (this.m_archetype is UnitArchetype_ShogunOfTheDead && Health - amount <= 0
                &&
                (!(instigator is Unit) || !(((Unit)instigator).m_archetype is UnitArchetype_Shogun)))
            {
                // Leaves exactly 1 health. Example: Health 3 and a lethal 5 from a non-Shogun
                // becomes 2 damage. If Health is already 0 or lower, Max keeps the amount at 0
                // instead of going negative.
                amount = System.Math.Max(0, Health - 1);
            }

            Health -= amount;

            // The test is on the resulting Health, so this block runs for any hit that leaves
            // Health at or below zero, including a zero-damage hit on a unit already at zero.
            if (Health <= 0)
            {
                m_killedByActor = instigator;
                KilledByActorName = (instigator != null) ? instigator.Name : null;
                World.Instance.SoundManager.PlayInGameSound("DeathGong", this);
                if (ScreenPlayLevel.InCampaignMode && this.GetArchetype() is UnitArchetype_Shogun)
                {
                    ((TerritoryMap)Map.Instance.CurrentPage).GoldSkullProgress.OnGeneralKilled(this, instigator);
                }
            }

            // The popup shows the amount after clamping, even when that is 0.
            if (bShowDmgNums)
            {
                DamageNumber.Damage(amount, this, "");
            }

            // Owner callbacks, the Message_Damage broadcast and campaign tracking fire only when
            // health actually dropped. Fully blocked hits stay silent here.
            if (amount > 0)
            {
                m_owner.OnUnitDamaged(this);
                Switchboard.Instance.Broadcast(new Message_Damage(this, instigator));

                // If we're in campaign mode, notify the level class that this unit was damaged.
                if (ScreenPlayLevel.InCampaignMode)
                {
                    ((TerritoryMap)Map.Instance.CurrentPage).GoldSkullProgress.OnUnitDamaged(this, instigator);
                }
            }
        }

        /// <summary>
        /// Deals 1 damage from a thorns object to this local unit, then tells the other machines in
        /// a net game. Remote units, a unit already hit by thorns, and a unit without m_bHasImpulse
        /// are skipped. m_hasThornDamageApplied is set here and not cleared in this method, so
        /// later calls return early while it stays set.
        /// </summary>
        public void ThornDamage(Thorns srcThorns)
        {
            if ((IsRemote) || m_hasThornDamageApplied || !m_bHasImpulse)
            {
                return;
            }

            bool bIsDead = IsDead();

            World.Instance.SoundManager.PlayInGameSound("Thorns", this);
            // The thorns object is the instigator. Because it is passed as an Actor, kill credit
            // below goes to m_lastAttackedByUnit rather than to the thorns.
            Damage(1, srcThorns);

            World.Instance.SoundManager.PlayInGameSound("Hit", this);

            m_hasThornDamageApplied = true;

            if (World.Instance.IsNetGame)
            {
                World.Instance.NetGameManager.SendMachines(NetPkt_UnitThornDmg.CreatePacket(this));
            }

            // If we're in campaign mode, notify the level class that this unit was damaged by thorns.
            if (ScreenPlayLevel.InCampaignMode)
            {
                ((TerritoryMap)Map.Instance.CurrentPage).GoldSkullProgress.OnThornDamage(this);
            }

            // Credits the kill only on the alive-to-dead transition caused by this thorn hit, so a
            // unit that was already dead adds no kill.
            if (!bIsDead && IsDead() && m_lastAttackedByUnit != null &&
                m_lastAttackedByUnit.GetOwner() != null &&
                m_lastAttackedByUnit.GetOwner().StatManager != null)
            {
                m_lastAttackedByUnit.GetOwner().StatManager.Add("Kills");
                if (GetArchetype() is UnitArchetype_Shogun)
                {
                    m_lastAttackedByUnit.GetOwner().StatManager.Add("GeneralKills");
                }
            }
        }

        /// <summary>
        /// The remote-side version of ThornDamage, run when the thorn packet arrives. It sets the
        /// applied flag first and skips the remote, impulse and campaign checks. With a null
        /// instigator, Damage records no killer actor, but kill stats still go to the last
        /// attacking unit.
        /// </summary>
        public void ThornDamageNet()
        {
            if (m_hasThornDamageApplied)
            {
                return;
            }

            m_hasThornDamageApplied = true;

            bool bIsDead = IsDead();

            World.Instance.SoundManager.PlayInGameSound("Thorns", this);
            Damage(1, null);

            World.Instance.SoundManager.PlayInGameSound("Hit", this);

            if (!bIsDead && IsDead() && m_lastAttackedByUnit != null &&
                m_lastAttackedByUnit.GetOwner() != null &&
                m_lastAttackedByUnit.GetOwner().StatManager != null)
            {
                m_lastAttackedByUnit.GetOwner().StatManager.Add("Kills");
                if (GetArchetype() is UnitArchetype_Shogun)
                {
                    m_lastAttackedByUnit.GetOwner().StatManager.Add("GeneralKills");
                }
            }
        }

        /// <summary>
        /// Reports the pending action only while choosing a target; in any other mode it gives
        /// NONE, even if m_actionType is still set.
        /// </summary>
        public UnitAction.Types GetTargetModeAction()
        {
            if (m_mode == Modes.TARGET_SELECT)
            {
                return m_actionType;
            }
            return UnitAction.Types.NONE;
        }

        public UnitAction.Types GetAction()
        {
            return m_actionType;
        }

        /// <summary>
        /// Linear scan of one action slot array; the first entry whose type matches returns true.
        /// IsSecondaryAction and IsTertiaryAction do the same over their own arrays.
        /// </summary>
        public bool IsPrimaryAction(UnitAction.Types actionType)
        {
            for (int i = 0; i < m_priActions.Length; i++)
            {
                if (m_priActions[i].ActionType == actionType)
                {
                    return true;
                }
            }
            return false;
        }

        public bool IsSecondaryAction(UnitAction.Types actionType)
        {
            for (int i = 0; i < m_secActions.Length; i++)
            {
                if (m_secActions[i].ActionType == actionType)
                {
                    return true;
                }
            }
            return false;
        }

        public bool IsTertiaryAction(UnitAction.Types actionType)
        {
            for (int i = 0; i < m_terActions.Length; i++)
            {
                if (m_terActions[i].ActionType == actionType)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Changes the current target during target selection. Calls are ignored unless a selection
        /// is active and newTarget is in the action's ValidTargets list. A null newTarget is
        /// accepted only if that list contains null.
        /// </summary>
        public void ActionTargetSelect(ITargetable newTarget)
        {
            if (m_mode != Modes.TARGET_SELECT || m_actionType == UnitAction.Types.NONE)
            {
                return;
            }

            UnitAction targetAction = GetAction(m_actionType);
            if (targetAction == null || !targetAction.ValidTargets.Contains(newTarget))
            {
                return;
            }
            // Sound and memory update only on a real change, so reselecting the same target stays
            // silent.
            if (m_target != newTarget)
            {
                m_target = newTarget;

                // only play sounds when targets really change
                if (m_target != null)
                {
                    ActionTargetPlaySound();
                    // The last target is stored per action type, indexed by the enum's integer
                    // value, in a static array shared by all units.
                    s_actionPrevTargets[(int)m_actionType] = m_target;
                }
            }
        }

        /// <summary>
        /// Enters target-selection mode for actionType. It chooses the range ring shape and
        /// colours, plays the start sound and switches the animation. The action must exist, be
        /// valid for this unit, and fit in the remaining per-round action count, or nothing
        /// changes.
        /// </summary>
        public void ActionTargetStart(UnitAction.Types actionType, bool bZoom)
        {
            if (m_mode != Modes.TARGET_SELECT)
            {
                // Recorded only on entry into selection, not when switching between actions.
                // Comparing squared lengths avoids a square root. Example: a dead zone of 0.2
                // needs a squared length above 0.04.
                s_bWasChangingTargets = GetSelectStickDirection().LengthSquared() >
                    (InputManager.STICK_DEAD_ZONE*InputManager.STICK_DEAD_ZONE);
            }
            if (m_mode == Modes.TARGET_SELECT && m_actionType != actionType)
            {
                // Switching from one action straight to another cancels the first. That clears its
                // target and plays the cancel sound before the new selection starts.
                ActionTargetCancel();
            }

            // StartActionPosition is updated even if the checks below reject the action.
            StartActionPosition = Position;

            UnitAction action = GetAction(actionType);
            if (action == null || !action.IsValid(this))
            {
                return;
            }

            // Don't execute the action if this action uses the per-round action move cost,
            // and this unit has insufficient action move left.
            if ((action.PurchaseActionCost > 0) && (m_actionCount + action.PurchaseActionCost > ActionsPerRound))
            {
                // Example: ActionsPerRound 2, cost 1. m_actionCount 1 passes, since 2 is not above
                // 2, while m_actionCount 2 is blocked, since 3 is above 2. Actions with zero cost
                // are never blocked here.
                return;
            }

            float rangeMin = GetActionRangeMin(actionType);
            if (rangeMin > 0)
            {
                // A positive minimum range uses the donut ring, with rangeMin as its inner radius.
                // Otherwise the plain circle is used. The shared proxy is pointed at whichever
                // ring is chosen.
                s_actionRadiusActor = s_donutActionRadiusActor;
                s_donutActionRadiusActor.InnerRadius = rangeMin;
                s_actionRadiusProxy.SourceActor = s_donutActionRadiusActor;
            }
            else
            {
                s_actionRadiusActor = s_circleActionRadiusActor;
                s_actionRadiusProxy.SourceActor = s_circleActionRadiusActor;
            }

            if (actionType == UnitAction.Types.ATTACK)
            {
                World.Instance.SoundManager.PlayInGameSound("TargetAttack_Start", this);
            }
            else if (actionType == UnitAction.Types.HAUNT)
            {
                World.Instance.SoundManager.PlayInGameSound("TargetHaunt_Start", this);
            }
            else if (actionType == UnitAction.Types.PICKUP_SKULL)
            {
                // Eat Skull (skull) and Yaki Saru's Haunt (mixed skull and building) are both pickup_skull
                // context orders, and should have different target-selection-mode sounds.

                bool bHasBuilding = false;
                bool bHasSkullOrItem = false;
                // If no skull, item or building is present, both flags stay false, so the haunt
                // sound is used.
                for (int i = 0; i < action.ValidTargets.Count; ++i)
                {
                    if (action.ValidTargets[i] is Skull || action.ValidTargets[i] is UnitItem)
                    {
                        bHasSkullOrItem = true;
                    }
                    else if (action.ValidTargets[i] is Building)
                    {
                        bHasBuilding = true;
                    }
                }

                if (bHasSkullOrItem && !bHasBuilding)
                {
                    World.Instance.SoundManager.PlayInGameSound("TargetEatSkull_Start", this);
                }
                else
                {
                    World.Instance.SoundManager.PlayInGameSound("TargetHaunt_Start", this);
                }
            }
            else
            {
                World.Instance.SoundManager.PlayInGameSound("TargetSpell_Start", this);
            }

            s_actionRadiusActor.Color = GetActionRadiusColor(actionType);
            // The fill is the ring colour scaled to a quarter of each channel, alpha included.
            s_actionRadiusActor.FillColor = (Color.Multiply(s_actionRadiusActor.Color, 0.25f));

            if (actionType == UnitAction.Types.ATTACK)
            {
                s_missableActionRadiusActor.Color = Color.DarkOrange;
                s_missableActionRadiusActor.FillColor = (Color.Multiply(s_missableActionRadiusActor.Color, 0.25f));
                // The inner ring marks where hits are solid. Example: m_solidHitRange 0.5 and a
                // max range of 200 give an inner radius of 100, and targets past it fall in the
                // missable band.
                s_missableActionRadiusActor.InnerRadius = m_archetype.m_solidHitRange * GetActionRangeMax(actionType);
            }

            // The action type is set only after every check passes, so a rejected call leaves the
            // previous action type in place.
            m_actionType = actionType;
            s_bTargetZoom = bZoom;
            ChangeMode(Modes.TARGET_SELECT);
            m_animSM.GoToState("targeting");
        }

        ///////////////////////////////////////////////////////////////////////////////
        public static Color GetActionRadiusColor(UnitAction.Types actionType)
        {
            switch (actionType)
            {
                case UnitAction.Types.ATTACK:
                case UnitAction.Types.SPELL_LIGHTNING:
                    return new Color(170, 0, 0);

                case UnitAction.Types.PICKUP_SKULL:
                case UnitAction.Types.PICKUP_ITEM:
                case UnitAction.Types.HAUNT:
                    return new Color(241, 233, 194);

                default:
                return new Color(93, 195, 112);
            }
        }

        /// <summary>
        /// Plays the hover sound for the current target. For attacks it predicts the outcome: kill
        /// or not, and whether a miss is possible. It returns silently if targeting is not active
        /// or the action is no longer valid.
        /// </summary>
        private void ActionTargetPlaySound()
        {
            // guard against playing sounds without a valid targeting state
            if (m_mode != Modes.TARGET_SELECT || m_actionType == UnitAction.Types.NONE || m_target == null)
            {
                return;
            }
            UnitAction targetAction = GetAction(m_actionType);
            if (targetAction == null || !targetAction.IsValid(this))
            {
                return;
            }

            if (m_actionType == UnitAction.Types.ATTACK)
            {
                Unit attacker = this;
                Unit defender = m_target as Unit;

                if (defender != null)
                {
                    // PossibleTargets holds targets that are in reach of the action but not
                    // currently allowed; landing on one plays the invalid sound and skips the
                    // prediction.
                    if(targetAction.PossibleTargets.Contains(m_target) && 
                        !targetAction.ValidTargets.Contains(m_target))
                    {
                        World.Instance.SoundManager.PlayInGameSound("TargetAttack_SelectInvalid", this);
                        return;
                    }

                    // The kill prediction calls CalcDamage as a normal, not counter, attack.
                    // Example: a damage result of 3 against Health 3 counts as a kill, and a miss
                    // chance above 0 swaps in the miss variant.
                    int randomDamage = attacker.CalcDamage(defender, false);
                    if (randomDamage >= defender.Health)
                    {
                        if (GetMissPercent(defender) > 0)
                        {
                            World.Instance.SoundManager.PlayInGameSound("TargetAttack_SelectMissKill", this);
                        }
                        else
                        {
                            World.Instance.SoundManager.PlayInGameSound("TargetAttack_SelectKill", this);
                        }
                    }
                    else
                    {
                        if (GetMissPercent(defender) > 0)
                        {
                            World.Instance.SoundManager.PlayInGameSound("TargetAttack_SelectMiss", this);
                        }
                        else
                        {
                            World.Instance.SoundManager.PlayInGameSound("TargetAttack_Select", this);
                        }
                    }
                }
            }
            else if (m_actionType == UnitAction.Types.HAUNT || 
                (m_actionType == UnitAction.Types.PICKUP_SKULL && m_target is Building))
            {
                World.Instance.SoundManager.PlayInGameSound("TargetHaunt_Select", this);
            }
            else if (m_actionType == UnitAction.Types.PICKUP_SKULL)
            {
                if (m_target is UnitItem)
                {
                    World.Instance.SoundManager.PlayInGameSound("TargetEatSkull_SelectItem", this);
                }
                else
                {
                    World.Instance.SoundManager.PlayInGameSound("TargetEatSkull_SelectSkull", this);
                }
            }
            else if (m_actionType == UnitAction.Types.PICKUP_ITEM)
            {
                World.Instance.SoundManager.PlayInGameSound("TargetEatSkull_SelectItem", this);
            }
            else
            {
                // Don't play the "spell pick up" sound if we're on a non-valid target.
                if (targetAction.PossibleTargets.Contains(m_target) &&
                    !targetAction.ValidTargets.Contains(m_target))
                {
                    World.Instance.SoundManager.PlayInGameSound("TargetAttack_SelectInvalid", this);
                    return;
                }

                World.Instance.SoundManager.PlayInGameSound("TargetSpell_Select", this);
            }
        }

        /// <summary>
        /// Outline colour groups: hostile actions red, restorative green, pick-ups yellow, support
        /// cyan. Types not listed get a flat grey.
        /// </summary>
        public static Color GetBaseTargetOutlineColor(UnitAction.Types actionType)
        {
            switch (actionType)
            {
                case UnitAction.Types.ATTACK:
                case UnitAction.Types.TYPHOON:
                case UnitAction.Types.SPELL_LIGHTNING:
                case UnitAction.Types.AWAKEN_SHOGUN:
                    return Unit.UIRed;
                
                case UnitAction.Types.HEAL:
                case UnitAction.Types.PURIFYSKULL:
                case UnitAction.Types.RESURRECT:
                    return Unit.UIGreen;

                case UnitAction.Types.PICKUP_SKULL:
                case UnitAction.Types.PICKUP_ITEM:
                case UnitAction.Types.HAUNT:
                    return Unit.UIYellow;

                case UnitAction.Types.GUST:
                case UnitAction.Types.BLESS_DEFENSE:
                case UnitAction.Types.LIGHTNING_SHIELD:
                case UnitAction.Types.MISSCHANCE:
                case UnitAction.Types.SUMMON_ONI:
                case UnitAction.Types.STEAL_RICE:
                    return Unit.UICyan;

                default:
                    return new Color(128, 128, 128);
            }
        }

        public static void UpdateTargetOutline(UnitAction.Types actionType, Vector4 colorFactor)
        {
            // The colour is multiplied component by component, so a factor of (1, 1, 1, 0.5)
            // halves only the alpha.
            Shaders.OutlineColor.SetValue(
                GetBaseTargetOutlineColor(actionType).ToVector4()*colorFactor);
        }

        /// <summary>
        /// Ends any action state without a sound, always returning to MOVING. ActionTargetCancel
        /// below differs: it changes mode only if selecting, and it always plays the cancel sound.
        /// </summary>
        public void ActionCancel()
        {
            ChangeMode(Modes.MOVING);
            this.m_animSM.GoToDefaultState();

            if (m_target != null)
            {
                // This runs before m_actionType is reset, because the target is told which action
                // it was part of.
                m_target.SetTargetingState(TargetingState.NONE, this, m_actionType, false);
            }

            m_actionType = UnitAction.Types.NONE;
            m_target = null;           
        }

        public void ActionTargetCancel()
        {
            if (m_mode == Modes.TARGET_SELECT)
            {
                ChangeMode(Modes.MOVING);
                this.m_animSM.GoToDefaultState();
            }

            World.Instance.SoundManager.PlayInGameSound("TargetAttack_Cancel", this);

            if (m_target != null)
            {
                m_target.SetTargetingState(TargetingState.NONE, this, m_actionType, false);
            }

            m_actionType = UnitAction.Types.NONE;
            m_target = null;
        }

        public void ActionStart(UnitAction.Types actionType)
        {
            ActionStart(actionType, null);
        }

        /// <summary>
        /// Tries to run actionType on m_target, or on assignedTarget when given. It remaps
        /// context-button actions by target type, checks validity, action count, rice and unit
        /// contact, then queues the action. On failure it plays an invalid sound, except for order
        /// and awaken actions.
        /// </summary>
        public void ActionStart(UnitAction.Types actionType, ITargetable assignedTarget)
        {
            if (IsDead() || m_mode == Modes.ACTION || IsRemote)
            {
                return;
            }

            // Keeps the position that ActionTargetStart recorded when coming from target
            // selection. Otherwise the action starts from where the unit is now.
            if (m_mode != Modes.TARGET_SELECT)
            {
                StartActionPosition = Position;
            }

            UnitAction action = GetAction(actionType);
            if (action == null)
            {
                return;
            }

            // Check if we can actually issue an Order.
            if (action.CheckForOrders && !ScreenPlayLevel.CanBeIssuedOrders(this))
            {
                return;
            }

            // Eat Skull (skull) is different action logic than Yaki Saru's Haunt (mixed
            // skull and building), but both are "pick up skull" on the context-sensitive button.
            if (actionType == UnitAction.Types.PICKUP_SKULL ||
                actionType == UnitAction.Types.PICKUP_ITEM ||
                actionType == UnitAction.Types.HAUNT)
            {
                // The remap checks the m_target that was already chosen, because assignedTarget is
                // only applied further down.
                if (m_target is Skull)
                {
                    action = GetAction(UnitAction.Types.PICKUP_SKULL);
                }
                else if (m_target is UnitItem)
                {
                    action = GetAction(UnitAction.Types.PICKUP_ITEM);
                }
                else if (m_target is BuildingHauntable)
                {
                    action = GetAction(UnitAction.Types.HAUNT);
                }
            }

            if (action == null || !action.IsValid(this))
            {
                return;
            }

            // allow Caller to change the target
            if (assignedTarget != null)
            {
                // ActionAssign still receives the requested actionType, so m_actionType keeps the
                // button's type even when the action object was remapped above.
                m_target = assignedTarget;
            }

            // check if we have enough rice to purchase this action, if necessary.
            bool bNotEnoughRice = ((action.PurchaseActionCost > 0) && (m_actionCount +
                action.PurchaseActionCost > ActionsPerRound)) ||
                (action.PurchaseRiceCost > (m_owner.Rice - m_owner.RicePromisedForAlliance));

            // If we are touching another unit, we cannot execute this action yet.
            bool bTouchingUnit = ((m_mode == Modes.TARGET_SELECT) && m_physBody.Awake
                 && m_physBody.LinearVelocity.LengthSquared() > 0.0001f) ? 
                 IsInContactWithUnit() : false;

            if (action.IsValid(this) && !bTouchingUnit)
            {
                // If we have a valid target or the action doesn't need one.
                if (action.TargetType == UnitAction.Targets.NONE ||
                    action.IsTargetValid(this, m_target))
                {
                    if (!bNotEnoughRice)
                    {
                        ActionAssign(actionType, action, m_target, false);

                        // play Yaki Saru target sound
                        if (actionType == UnitAction.Types.HAUNT)
                        {
                            World.Instance.SoundManager.PlayInGameSound("TargetHaunt_Confirm", this);
                        }

                        return;
                    }
                }
            }

            if (actionType == UnitAction.Types.ATTACK)
            {
                World.Instance.SoundManager.PlayInGameSound("TargetAttack_SelectInvalid", this);
            }

            // play pick up skull sound when appropriate
            else if (actionType == UnitAction.Types.PICKUP_SKULL)
            {
                World.Instance.SoundManager.PlayInGameSound("TargetAttack_SelectInvalid", this);
            }

            // play Yaki Saru target sound when on an invalid mark
            else if (actionType != UnitAction.Types.ORDER_ISSUE &&
                actionType != UnitAction.Types.ORDER_CANCEL &&
                actionType != UnitAction.Types.AWAKEN_SHOGUN)
            {
                World.Instance.SoundManager.PlayInGameSound("TargetAttack_SelectInvalid", this);
            }
        }

        /// <summary>
        /// Puts this unit, and a target Unit if there is one, into ACTION mode, marks the target,
        /// and hands the action to UnitActionManager. With bImmediate set it runs at once;
        /// otherwise it is added to the queue.
        /// </summary>
        private void ActionAssign(UnitAction.Types actType, UnitAction action, ITargetable target, bool bImmediate)
        {
            m_actionType = actType;

            ChangeMode(Modes.ACTION);
            Unit targetUnit = target as Unit;
            if (targetUnit != null)
            {
                targetUnit.ChangeMode(Modes.ACTION);
            }

            // Targeting visuals are skipped while a game script is running.
            if (target != null && !ScreenPlayLevel.IsRunningGameScript)
            {
                target.SetTargetingState(TargetingState.ACTING, this, m_actionType, false);
            }

            if (bImmediate)
            {
                UnitActionManager.Instance.Immediate(action, this, target);
            }
            else
            {
                UnitActionManager.Instance.Add(action, this, target);
            }
        }

        /// <summary>
        /// Replays an action received from the network on the remote copy of a unit. It skips the
        /// validity, cost and contact checks that ActionStart makes, and buildings are not given a
        /// targeting state. The packet goes to AddNet with the action.
        /// </summary>
        public void ActionStartNet(UnitAction.Types actionType, ITargetable target,
            NetPkt_UnitAction pkt)
        {
            // Only do this on remote instances
            if (!this.IsRemote)
            {
                return;
            }

            UnitAction action = GetAction(actionType);
            if (action == null)
            {
                return;
            }

            m_target = target;
            m_actionType = actionType;

            ChangeMode(Modes.ACTION);
            Unit tu = m_target as Unit;
            if (tu != null)
            {
                tu.ChangeMode(Modes.ACTION);
            }
            if (target != null && !ScreenPlayLevel.IsRunningGameScript &&
                !(target is Building))
            {
                target.SetTargetingState(TargetingState.ACTING, this, m_actionType, false);
            }

            UnitActionManager.Instance.AddNet(action, this, m_target, pkt);

            // Yaki Saru played the started target sound in ActionTargetStart, but we'd like to repeat
            // the confirmed sound here, as in ActionStart.
            if (actionType == UnitAction.Types.HAUNT)
            {
                World.Instance.SoundManager.PlayInGameSound("TargetHaunt_Confirm", this);
            }
        }

        ///////////////////////////////////////////////////////////////////////////
        public void CommitMovement()
        {
            // Charges the distance moved since m_startMovePos against m_moveLeft and makes the
            // current position the new start. Remote units in a net game are skipped, because
            // packets update them.
            bool bIsNetGame = World.Instance.IsNetGame;

            // Do nothing for remote units, their movements are commit via net packets.
            if (bIsNetGame && IsRemote)
            {
                return;
            }

            // Only deduct the residual movement left.
            m_moveLeft = System.Math.Max(m_moveLeft - (m_startMovePos - Position).Length(), 0);
            // Example: 100 left and 30 moved leaves 70. Any remainder below PLAYER_MOVE_THRESHOLD
            // snaps to 0, so leftover slivers can't be spent.
            if (m_moveLeft < PLAYER_MOVE_THRESHOLD)
            {
                m_moveLeft = 0;
            }
            m_startMovePos = Position;
            m_cancelMoveLeft = m_moveLeft;

            if (m_bSelected && !s_testMode)
            {
                s_moveRadiusActor.MoveTo(this.m_startMovePos, MOVE_RADIUS_INTERP_SPEED);
                ResetMoveRadiusActorSize(true);
            }

            // The stop packet is sent after the local values are updated.
            if (bIsNetGame)
            {
                World.Instance.NetGameManager.SendMachines(NetPkt_UnitActionStop.Create(this));
            }
        }

        /// <summary>
        /// Takes moveLeft as sent by the owning machine instead of measuring distance locally, so
        /// both sides agree on the remaining movement. Unlike CommitMovement, this also sets the
        /// cancel position to endPos.
        /// </summary>
        public void CommitMovementNet(Vector2 endPos, float moveLeft)
        {
            // Execute as if the unit is commiting a remote move.
            HandleNetMove(endPos, Vector2.Zero, false, -1f);

            // Only deduct the residual movement left.
            m_moveLeft = System.Math.Max(moveLeft, 0);
            if (m_moveLeft < PLAYER_MOVE_THRESHOLD)
            {
                m_moveLeft = 0;
            }
            m_startMovePos = endPos;
            m_cancelMovePos = endPos;
            m_cancelMoveLeft = m_moveLeft;

            if (m_bSelected && !s_testMode)
            {
                s_moveRadiusActor.MoveTo(this.m_startMovePos, MOVE_RADIUS_INTERP_SPEED);
                ResetMoveRadiusActorSize(true);
            }
        }

        /// <summary>
        /// Cleans up after an action ends. It notifies the owner, commits movement and resumes
        /// physics for moving actions, and stops order execution once the unit is spent. It then
        /// returns both units to MOVING and clears the target and action type, in that order.
        /// </summary>
        public void ActionStop(UnitAction.Types actionType)
        {
            if (m_owner != null)
            {
                m_owner.OnActionExit(this, actionType);
            }

            UnitAction action = GetAction(actionType);
            if (action != null)
            {
                // If the unit moved as a result of an action, commit the movement.
                if (action.ConsumeMovement)
                {
                    CommitMovement();
                    ResumePhysics();
                    if (GetTarget() != null)
                    {
                        GetTarget().ResumePhysics();
                    }
                    // Move-radius joints are added only for units owned by a player.
                    if ((GetOwner() as UnitOwner_Player) != null)
                    {
                        AddMoveRadiusJoints();
                    }
                }

                // Commit position changes that may have occurred which we may fold back to
                // with an undo.
                if ((action.PurchaseActionCost > 0) || action.ConsumeMovement)
                {
                    // Moves the undo point, so a later move cancel cannot undo a position that a
                    // paid or moving action already committed.
                    m_cancelMovePos = Position;
                }
            }

            // An order stops once the actions are used up and movement is effectively zero (below
            // 0.0001), or when the unit is dead.
            if (IsExecutingOrder && ((ActionCount >= ActionsPerRound && m_moveLeft < 0.0001f) || IsDead()))
            {
                OrderExecuteStop();
            }

            if (m_mode != Modes.MOVING_INTO_BLDG)
            {
                ChangeMode(Modes.MOVING);
            }
            if (m_target != null)
            {
                m_target.SetTargetingState(TargetingState.NONE, this, m_actionType, false);
            }

            // With no actions left, both shared target lists are emptied and every target is told
            // it is no longer hittable.
            if (m_bSelected && m_actionCount >= ActionsPerRound)
            {
                s_hittableTargets.Clear();
                s_missableTargets.Clear();
                NotifyTargetsValidity(s_hittableTargets);
            }

            Unit tu = m_target as Unit;
            // A falling target keeps its FALLING mode instead of being reset to MOVING.
            if (tu != null && tu.m_mode != Modes.FALLING)
            {
                tu.ChangeMode(Modes.MOVING);
            }

            // These are cleared last, since the calls above still read m_target and m_actionType.
            m_target = null;
            m_actionType = UnitAction.Types.NONE;

            // Force an update to the net position if we've been remote-controlled.
            m_bNetPosDirty = true;
        }

        /// <summary>
        /// Searches the primary, secondary, tertiary and then cancel arrays and returns the first
        /// match. When a type is in more than one array, the earlier array wins. Null slots are
        /// skipped, and null means the unit lacks the action.
        /// </summary>
        public UnitAction GetAction(UnitAction.Types actionType)
        {
            for (int i = 0; i < m_priActions.Length; i++)
            {
                if (m_priActions[i] != null && m_priActions[i].ActionType == actionType)
                {
                    return m_priActions[i];
                }
            }

            for (int i = 0; i < m_secActions.Length; i++)
            {
                if (m_secActions[i] != null && m_secActions[i].ActionType == actionType)
                {
                    return m_secActions[i];
                }
            }

            for (int i = 0; i < m_terActions.Length; i++)
            {
                if (m_terActions[i] != null && m_terActions[i].ActionType == actionType)
                {
                    return m_terActions[i];
                }
            }

            // OK, do cancel actions finally; cancel is always the last resort.
            for (int i = 0; i < m_cancelActions.Length; i++)
            {
                if (m_cancelActions[i] != null && m_cancelActions[i].ActionType == actionType)
                {
                    return m_cancelActions[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Maps a selection mode to its backing array, which is returned directly rather than
        /// copied; an unknown mode gives null.
        /// </summary>
        private UnitAction[] GetActionSelectArray(UnitAction.SelectMode selMode)
        {
            if (selMode == UnitAction.SelectMode.Primary)
            {
                return m_priActions;
            }
            else if (selMode == UnitAction.SelectMode.Secondary)
            {
                return m_secActions;
            }
            else if (selMode == UnitAction.SelectMode.Tertiary)
            {
                return m_terActions;
            }
            else if (selMode == UnitAction.SelectMode.Cancel)
            {
                return m_cancelActions;
            }
            else
            {
                return null;
            }
        }

        public bool HasAction(UnitAction.Types actionType)
        {
            return GetAction(actionType) != null;
        }

        public virtual bool HasAdditionalPrimaryActions()
        {
            // True when actions were added after the base set. Example: 4 entries with a base
            // count of 3 gives true.
            return m_priActions.Length > m_basePrimaryActionCount;
        }

        ///////////////////////////////////////////////////////////////////////////
        // Framework callbacks:

        public void UpdateAlways(GameTime gameTime)
        {
            // Nothing runs while the loading display is up, including physics position sync.
            if (LoadingDisplay.Instance.IsActive)
            {
                return;
            }

            ScreenPlayLevel gameScreen = World.Instance.GameManager.GetCurrentScreen() as ScreenPlayLevel;
            
            // Move effect rotate
            if (m_bSelected)
            {
                if (s_bMoveRadiusPause)
                {
                    s_moveRadiusActor.RotateSpeed = 0;
                    s_moveRadiusPreviewActor.RotateSpeed = 0;
                    s_moveRadiusLeftActor.RotateSpeed = 0;
                }
                else
                {
                    // While the game screen is disabled, the rings turn at SELECT_SIZE_TIME
                    // instead of their normal speeds. The action rings' negative speeds make them
                    // turn the other way.
                    s_moveRadiusActor.RotateSpeed = (gameScreen != null && !gameScreen.Enabled) ?
                        SELECT_SIZE_TIME : 0.5f;
                    s_moveRadiusPreviewActor.RotateSpeed = (gameScreen != null && !gameScreen.Enabled) ?
                        SELECT_SIZE_TIME : 0.2f;
                    s_moveRadiusLeftActor.RotateSpeed = (gameScreen != null && !gameScreen.Enabled) ?
                        SELECT_SIZE_TIME : 0.5f;
                }

                s_actionRadiusActor.RotateSpeed = (gameScreen != null && !gameScreen.Enabled) ?
                    -0.1f : -0.7f;
                s_missableActionRadiusActor.RotateSpeed = (gameScreen != null && !gameScreen.Enabled) ?
                        -0.1f : -0.7f;
            }

            if (m_bSelected && IsExecutingOrder)
            {
                if (m_actionCount < ActionsPerRound || m_mode == Modes.ACTION)
                {
                    UpdateCounterAttackAnims();
                }
            }

            if (m_bSyncPhysics)
            {
                // Check for any units we were waiting on to separate.
                if (m_bWaitForUnitSeparation && m_physBody != null && !m_physBody.Awake)
                {
                    // After waiting for units to separate, the body becomes Static once physics
                    // puts it to sleep.
                    m_physBody.BodyType = BodyType.Static;
                    m_bWaitForUnitSeparation = false;
                }

                // Sync the avoidance box to the unit's body.
                if (m_mode != Modes.AVOIDING_UNIT && m_avoidSensorBody != null)
                {
                    Vector2 bodyPos = m_physBody.Position;
                    if (bodyPos != m_avoidSensorBody.Position)
                    {
                        // The avoidance sensor follows the body except while avoiding, when it is
                        // left where it is. It moves only when the positions differ.
                        m_avoidSensorBody.SetTransformIgnoreContacts(ref bodyPos, 0);
                    }
                }

                // Sync the unit position to the phys body
                if (m_physBody != null && m_physBody.Enabled &&
                    m_mode != Modes.AVOIDING_UNIT && m_mode != Modes.MOVING_INTO_BLDG &&
                    !m_bMoveIntoBldgCollision)
                {
                    // Position is the body position minus CollisionOffset. Skipping this for one
                    // frame after a building collision keeps the scripted position, and the flag
                    // is cleared so syncing resumes next frame.
                    this.Position = m_physBody.Position - CollisionOffset;
                }
                else if (m_bMoveIntoBldgCollision)
                {
                    m_bMoveIntoBldgCollision = false;
                }
            }

            // Move the shadow to follow the unit
            if (m_shadow != null)
            {
                // Adding CollisionOffset back puts the shadow at the physics body position rather
                // than at the sprite position.
                m_shadow.Position = this.Position + CollisionOffset;
            }

            // Control the bubble
            if (s_errorMsgBubble.Visible && !s_errorMsgBubble.TextLabel.HasParts())
            {
                s_errorMsgBubble.Visible = false;
            }
            if (s_spellUnlockBubble.Visible && s_spellUnlockBubble.RemainingTime <= 0)
            {
                s_spellUnlockBubble.Visible = false;
            }

            // This runs last so the cached bounds reflect the position set above.
            UpdateCachedBB();
        }
    }
}
