/*
 * Gives a unit its collision sidestep, its choice of action target from stick input and its
 * counterattack or wince flags on units it threatens. It also draws the unit with target outlines,
 * miss shake and range gleams, registers companion actors with the world, reads movement input and
 * consumes skulls. The targeting code keeps static state shared by all units: the last target
 * picked per action type, whether the stick was pushed on the previous call, and a scratch list
 * for stacked targets. The outline methods use the static outline proxies and one shared screen
 * rectangle without null checks, so InitRenderingResources has to run before any outline is drawn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Xml.Serialization;


using AngelXNA;
using AngelXNA.Infrastructure;
using AngelXNA.Input;
using AngelXNA.Actors;
using AngelXNA.Messaging;
using AngelXNA.UI;

using AngelXNA.Util;

using AngelXNA.Net;
using AngelXNA.PlacementTool;

using TBS.Properties;

namespace TBS
{
    public partial class Unit : SpriteActor, INetGameObject, ISelectable, IMessageListener, ITargetable, IEffectOwner, IOrderExecutor, IUsePhysics
    { 
        #region Avoiding Unit
        /// <summary>
        /// Runs each frame in the avoiding mode in two phases. While in contact it slides the unit
        /// sideways, away from the avoided unit. Once contact ends it eases the unit back to the
        /// physics sensor position and then returns to MOVING.
        /// </summary>
        protected void UpdateAvoidUnit( float dt )
        {
            // If the unit stops existing we can't track them any more
            if (m_avoidUnit == null)
            {
                // The avoided unit was cleared, for example by AvoidUnitStop, so avoidance ends
                // and normal movement resumes on this frame.
                AvoidUnitStop();
                ChangeMode(Modes.MOVING);
                return;
            }

            // The sensor body carries the physics-resolved position. Subtracting CollisionOffset
            // turns it back into the actor's own Position space.
            Vector2 pAvoiderPos = m_avoidSensorBody.Position - this.CollisionOffset;
            
            // Contact has ended, so the unit moves back toward the sensor at 10 units per second.
            // For example, with dt = 0.016 it moves at most 0.16 units per frame.
            if (!m_bAvoidContact)
            {
                //first, lerp back to Position from current position.
                Vector2 delta = pAvoiderPos - Position;
                float lenDelta = delta.Length();
                float deltaDist = dt * 10.0f;

                if (lenDelta <= deltaDist)
                {
                    // Snapping exactly onto the sensor position leaves no remaining gap for
                    // physics to push against.
                    Position = pAvoiderPos;  // just put avoider pos directly so physics won't move us again in same direction
                    ChangeMode(Modes.MOVING);
                }
                else
                {
                    // The step is scaled to exactly deltaDist along the direction to the sensor.
                    delta *= (deltaDist / lenDelta);
                    Position += delta;
                }
                return;
            }

            // The sidestep axis is perpendicular to the line from where the avoided unit stood
            // when avoidance began to the sensor position. If the two coincide (len is 0), the
            // unit does not move this frame.
            Vector2 updateVect = pAvoiderPos - m_avoideeStartPos;
            float len = updateVect.Length();
            if (len > 0)
            {
                updateVect = updateVect / len;
                // Rotating (x, y) to (y, -x) gives one of the two perpendiculars. The dot test
                // below flips it so it points away from the avoided unit.
                Vector2 perp = new Vector2(updateVect.Y, -updateVect.X);
                Vector2 delDir = (Position - m_avoidUnit.Position);
                delDir.Normalize();
                if (Vector2.Dot(delDir, perp) < 0)
                {
                    perp = -perp;
                }
                // The sidestep speed is the same 10 units per second used by the return phase.
                Vector2 desiredPos = Position + perp * 10.0f * dt;

                // check to see if we are close enough to start interpolation
                Vector2 deltaVect = desiredPos - pAvoiderPos;
                float lenSquare = deltaVect.LengthSquared();
                // 16 is 4 squared. If the desired spot is more than 4 units from the sensor, the
                // unit is instead clamped to where its sidestep line meets a radius-4 circle
                // around the sensor, and it stays put when they don't meet.
                if (lenSquare > 16.0f)
                {
                    // Ray lineseg test
                    Vector2 outPos;
                    if (MathUtil.IntersectLineSegCircle(Position, perp, pAvoiderPos, 4.0f, out outPos))
                    {
                        Position = outPos;
                    }
                }
                else
                {
                    Position = desiredPos;
                }
            }
        }
        /// <summary>
        /// Starts avoiding u on contact. It ignores missing units, units that aren't player
        /// controlled, ownerless units and units in the middle of an action.
        /// </summary>
        private void AvoidUnitStart(Unit u)
        {
            if ((u == null) || (m_owner == null) || !u.IsPlayerControlled ||
                (m_mode == Modes.ACTION))
            {
                return;
            }

            // If the unit is already avoiding, contact with the same unit after contact had lapsed
            // resumes the sidestep phase. Contact with a different unit changes nothing.
            if (m_mode == Modes.AVOIDING_UNIT)
            {
                if (!m_bAvoidContact && (u == m_avoidUnit))
                {
                    m_bAvoidContact = true;
                    return;
                }
            }
            else if (((u.m_owner != null) &&
                // Friendly unit?
                (u.m_owner.SpiritWallMgr  == m_owner.SpiritWallMgr)) ||
                // Not in a wall?
                (!IsInWall))
            {
                // A new avoidance starts when u belongs to a side sharing this unit's spirit wall
                // manager, or when this unit isn't in a wall. The other unit's position is
                // recorded as the fixed reference for the sidestep axis.
                m_avoidUnit = u;
                m_avoideeStartPos = u.Position;

                m_bAvoidContact = true;
                ChangeMode(Modes.AVOIDING_UNIT);                
            }
        }
        /// <summary>
        /// Only clears the avoided unit and leaves the mode alone. The next UpdateAvoidUnit sees
        /// the null and switches back to MOVING.
        /// </summary>
        public void AvoidUnitStop()
        {
            m_avoidUnit = null;
        }
        #endregion

        /// <summary>
        /// Picks m_target for the current action. It keeps a still-valid target unless the stick
        /// was freshly pushed. When a target must be found, it prefers the target last used for
        /// this action type, else the nearest one weighted by stick direction. When the target
        /// changes, it updates the old target's highlight state and plays the targeting sound.
        /// </summary>
        public void UpdateSelectedTarget(bool bFirstTargetUpdate)
        {
            ITargetable old_target = m_target;
            UnitAction a = GetAction(m_actionType);
            if (a == null)
            {
                return;
            }

            // purchase validity
            if (a.TargetType != UnitAction.Targets.NONE && ScreenPlayLevel.RoundMode() == ScreenPlayLevel.Mode.ROUND_PLAY)
            {
                bool error = false;
                // Rice already promised for an alliance isn't spendable. The checks are ordered,
                // so only the first failing reason is reported.
                if (a.PurchaseRiceCost > (m_owner.Rice - m_owner.RicePromisedForAlliance))
                {
                    ErrorMsgNoRice();
                    error = true;
                }
                else if (a.PossibleTargets.Count == 0)
                {
                    ErrorMsgNoTargets();
                    error = true;
                }
                else if (a.ValidTargets.Count == 0)
                {
                    ErrorMsgNoTargetsValid();
                    error = true;
                }

                // The error bubble is only managed while the spell selection dialog is open. A
                // fresh GameTime is passed, so the bubble's update sees no elapsed time, and it is
                // placed on this unit.
                if (World.Instance.GameManager.HasDialog(typeof(DialogSpellSelect)))
                {
                    if (error)
                    {
                        s_errorMsgBubble.Position = Position;
                        s_errorMsgBubble.Update(new GameTime());
                    }
                    else if (s_errorMsgBubble.Visible)
                    {
                        s_errorMsgBubble.Visible = false;
                        m_drawMsgTimer = 0.0f;
                    }
                }
            }

            Vector2 v = GetSelectStickDirection();
            float len = v.Length();
            // Inside the dead zone the stick reads as zero, meaning no direction preference.
            // Outside it the stick is normalized, so the dot products below are cosines.
            if (len >= InputManager.STICK_DEAD_ZONE)
            {
                v = v / len;
            }
            else
            {
                v = Vector2.Zero;
            }

            if ((m_target == null) || !(a.ValidTargets.Contains(m_target)))
            {
                if (a.ValidTargets.Count > 0)
                {
                    // If the stick was already held while a target existed, the closest-target
                    // search is skipped unless the previous-target rule below picks one.
                    bool bChooseClosest = !s_bWasChangingTargets || (m_target == null);

                    // favor previous target
                    if ((a.ActionType != UnitAction.Types.GUST) &&
                        (s_actionPrevTargets[(int)m_actionType] != null) &&
                        a.ValidTargets.Contains(s_actionPrevTargets[(int)m_actionType]) &&
                        a.CollisionValid(this, s_actionPrevTargets[(int)m_actionType]))
                    {
                        Vector2 delta = s_actionPrevTargets[(int)m_actionType].GetPos() - Position;
                        float lenDelta = delta.Length();
                        if (lenDelta > 0)
                        {
                            delta /= lenDelta;
                        }
                        if ((len < InputManager.STICK_DEAD_ZONE) ||
                            (Vector2.Dot(v, delta) > 0.0f))
                        {
                            m_target = s_actionPrevTargets[(int)m_actionType];
                            bChooseClosest = false;
                        }
                    }
                    
                    if (bChooseClosest)
                    {
                        // based on stick direction
                        if (a.ActionType == UnitAction.Types.GUST)
                        {
                            // GUST takes the first valid target in list order rather than
                            // searching by distance.
                            if (a.ValidTargets.Count > 0)
                            {
                                m_target = a.ValidTargets[0];
                            }
                        }
                        else
                        {
                            float dot, lenDelta;
                            Vector2 delta;
                            float bestDist = -1.0f;
                            float dist;
                            for (int i = 0; i < a.ValidTargets.Count; i++)
                            {
                                delta = a.ValidTargets[i].GetPos() - Position;
                                lenDelta = delta.Length();
                                dot = 1.0f;
                                if (len >= InputManager.STICK_DEAD_ZONE)
                                {
                                    if (lenDelta > 0)
                                    {
                                        delta /= lenDelta;
                                    }
                                    // The weight is 1 for a target straight along the stick and 2
                                    // for one directly behind. For example, a target 4 units ahead
                                    // scores 4, while one 3 units behind scores 6, so the one
                                    // ahead wins. With a neutral stick the weight stays 1, making
                                    // this a plain nearest-target search.
                                    dot = (1.0f - Vector2.Dot(delta, v)) * 0.5f + 1.0f;
                                }
                                dist = lenDelta * dot;
                                // Targets that fail CollisionValid are skipped entirely, so the
                                // result is the best reachable target, not merely the nearest one.
                                if (((bestDist < 0.0f) || (dist < bestDist)) &&
                                    a.CollisionValid(this, a.ValidTargets[i]))
                                {
                                    bestDist = dist;
                                    m_target = a.ValidTargets[i];
                                }
                            }
                        }
                    }
                }
                else
                {
                    m_target = null;
                }
            }
            else
            {
                // A valid target is only changed on the frame the stick leaves the dead zone.
                // Holding the stick does nothing more until it is released, so each push moves the
                // selection exactly one step.
                if (!s_bWasChangingTargets && (len >= InputManager.STICK_DEAD_ZONE))
                {
                    Vector2 pos = m_target != null ? m_target.GetPos() : Position;
                    
                    //check for stacking
                    s_stackedSelectTargets.Clear();

                    ITargetable bestTarget = null;
                    float bestDist = 0.0f;

                    for (int i = 0; i < a.ValidTargets.Count; i++)
                    {
                        ITargetable t = a.ValidTargets[i];
                        // stacked targets
                        if (m_target != null)
                        {
                            // Targets within 2.5 units (6.25 squared) of the current target count
                            // as one stack, which includes the current target itself. Stacked
                            // targets are cycled through below rather than chosen by direction.
                            if ((m_target.GetPos() - t.GetPos()).LengthSquared() < 6.25f)
                            {
                                if (a.CollisionValid(this, t))
                                {
                                    s_stackedSelectTargets.Add(t);
                                }
                                continue;
                            }
                        }

                        if (t != m_target )
                        {
                            Vector2 delta = t.GetPos() - pos;
                            float lenDelta = delta.Length();
                            if (lenDelta > 0)
                            {
                                delta /= lenDelta;

                                // skip if not valid direction
                                if (Vector2.Dot(v, delta) < 0.5f)
                                    continue;
                            }
                            if ((bestTarget == null) || (lenDelta < bestDist))
                            {
                                bestDist = lenDelta;
                                bestTarget = t;
                            }
                        }
                    }

                    // With two or more reachable stacked targets, a push steps to the next one in
                    // list order, overriding the directional pick. For example, in stack [A, B, C]
                    // with B current, the result is C. With C current, it wraps to A only if no
                    // directional target was found.
                    if (s_stackedSelectTargets.Count > 1)
                    {
                        int idx = s_stackedSelectTargets.IndexOf(m_target);
                        if (idx >= 0 && (idx < s_stackedSelectTargets.Count - 1))
                        {
                            bestTarget = s_stackedSelectTargets[idx + 1];
                        }
                        else if (bestTarget == null)
                        {
                            // wrapped around past end of stack
                            bestTarget = s_stackedSelectTargets[(idx + 1) % s_stackedSelectTargets.Count];
                        }
                    }

                    // The list is a static scratch buffer shared by all units, so it is emptied
                    // right after use.
                    s_stackedSelectTargets.Clear();

                    if (bestTarget != null)
                    {
                        m_target = bestTarget;
                    }
                }
                // Remembers whether the stick was pushed, which the one-step-per-push rule above
                // and the closest-target choice on the next call depend on.
                s_bWasChangingTargets = (len >= InputManager.STICK_DEAD_ZONE);
            }

            // A target that fails the collision check is dropped even when it came from the rules
            // above.
            if (!a.CollisionValid(this, m_target))
            {
                m_target = null;
            }

            if (old_target != m_target)
            {
                if (old_target != null)
                {
                    // The old target is marked NOTVALID if the action can no longer reach it, or
                    // reverted to NOTSELECTED if it can.
                    if (!a.ValidTargets.Contains(old_target))
                    {
                        old_target.SetTargetingState(TargetingState.NOTVALID, this, m_actionType, false);
                    }
                    else
                    {
                        old_target.SetTargetingState(TargetingState.NOTSELECTED, this, m_actionType, true);
                    }
                }
                if (m_target != null)
                {
                    ActionTargetPlaySound();
                    // The new target is remembered per action type, so returning to this action
                    // later reselects it first.
                    s_actionPrevTargets[(int)m_actionType] = m_target;
                }
            }
        }
        /// <summary>
        /// Only for units owned by the local player. Each unit the attack action can currently hit
        /// gets its counterattack or wince flag set.
        /// </summary>
        private void UpdateCounterAttackAnims()
        {
            if (ScreenPlayLevel.GetPlayer() == null)
                return;
            if (ScreenPlayLevel.GetPlayer() != m_owner)
                return;

            UnitAction a = GetAction(UnitAction.Types.ATTACK);
            if ((a != null) && (a.IsValid(this)))
            {
                if (ScreenPlayLevel.IsAsyncGame && AsyncTurnLog.Instance.HasTurnPlayback &&
                    (m_mode == Modes.ACTION) && (a.TargetUnit != null))
                {
                    // message thread might not have updated targets yet
                    UpdateCounterTarget(a.TargetUnit);
                }
                for (int i = 0; i < a.ValidTargets.Count; i++ )
                {
                    Unit u = a.ValidTargets[i] as Unit;
                    if (u != null)
                    {
                        UpdateCounterTarget(u);
                    }
                }
            }
        }
        /// <summary>
        /// Decides whether u would counterattack this unit or just wince when attacked. The two
        /// flags are set as exact opposites, except that a haunting or bound unit gets neither.
        /// </summary>
        private void UpdateCounterTarget(Unit u)
        {
            float attackDistance;
            // While a target is being picked or an action is running, range is measured from where
            // the action started, not from where the unit stands now.
            if ((m_mode == Modes.TARGET_SELECT) || (m_mode == Modes.ACTION))
                attackDistance = (u.Position - StartActionPosition).Length();
            else
                attackDistance = (u.Position - Position).Length();

            u.m_counterAttackAnimHandler.ValidTargetForActiveUnit = true;

            if (u.HauntingBuilding != null || UnitFX.HasFX(UnitFX.FXType.Bind, u))
            {
                u.m_counterAttackAnimHandler.CounterEnabled = false;
                u.m_counterAttackAnimHandler.WinceEnabled = false;
                return;
            }
            // A melee defender can't counter a ranged attacker. Any other pairing can, provided
            // the defender is in range, has a counterattack, isn't a sleeping shogun and can
            // attack through collision.
            bool counterThisUnit = (!u.m_archetype.m_bRangedAttack || m_archetype.m_bRangedAttack) && u.IsInAttackRange(attackDistance) &&
                u.m_archetype.m_bHasCounterAttack && !u.IsSleepingShogun() && u.CanAttackThruCollision(this);

            // A kill counts as certain only when damage reaches the unit's health and nothing
            // gives it a miss chance: no missable flag, no bamboo terrain and no MissChance
            // effect.
            bool willKill = CalcDamage(u, false) >= u.Health && !u.m_bTargetableAndMissable && u.m_terType != Terrain.Types.BAMBOO && !UnitFX.HasFX(UnitFX.FXType.MissChance, u);


            // A unit that would die winces instead of countering. For example, a melee unit
            // attacked by a ranged unit gets counterThisUnit false, so it winces.
            u.m_counterAttackAnimHandler.CounterEnabled = counterThisUnit && !willKill;
            u.m_counterAttackAnimHandler.WinceEnabled = !u.m_counterAttackAnimHandler.CounterEnabled;
        }

        /// <summary>
        /// Works out the screen rectangle an outline pass covers. Selected units, SELECTED targets
        /// and every Skull use their sprite bounds scaled by SELECT_SIZE_MULT around the actor's
        /// position. Everything else, or a sprite with no bounds, uses the actor's BoundingBox.
        /// </summary>
        public static void GetScreenRectFromBoundingBox(Camera aCamera, GraphicsDevice aDevice, Actor a, out Rectangle screenRect)
        {
            ISelectable s = a as ISelectable;
            bool bIsSel = false;
            if (s != null && s.IsSelected)
            {
                bIsSel = true;
            }
            else
            {
                ITargetable t = a as ITargetable;
                // Because of operator precedence, any Skull counts as selected whatever its
                // targeting state.
                if ((t != null) && (t.GetTargetingState() == TargetingState.SELECTED) || a is Skull)
                {
                    bIsSel = true;
                }
            }

            if (bIsSel)
            {
                SpriteActor sa = a as SpriteActor;
                if (sa != null)
                {
                    BoundingBox2D? spriteBB = sa.SpriteObject.GetBB();
                    if (spriteBB != null)
                    {
                        BoundingBox2D bb = new BoundingBox2D(
                            spriteBB.Value.Min * SELECT_SIZE_MULT + a.Position,
                            spriteBB.Value.Max * SELECT_SIZE_MULT + a.Position);

                        Vector2 brStart = aCamera.WorldToScreen(bb.Min);
                        Vector2 tlEnd = aCamera.WorldToScreen(bb.Max);

                        int left = (int)brStart.X;
                        // The min corner's screen Y gets 5 extra pixels, which enlarges the
                        // selected rectangle along that edge.
                        int top = (int)brStart.Y + 5;
                        int right = (int)tlEnd.X;
                        int bottom = (int)tlEnd.Y;

                        // The world Max corner supplies the rectangle's Y and the height is minY
                        // minus maxY on screen. The height is therefore positive when the camera
                        // maps larger world Y to smaller screen Y.
                        screenRect = new Rectangle(left, bottom, right - left, top - bottom);
                        return;
                    }
                }
            }

            Vector2 br = aCamera.WorldToScreen(a.BoundingBox.Min);
            Vector2 tl = aCamera.WorldToScreen(a.BoundingBox.Max);

            int leftbb = (int)br.X;
            int topbb = (int)br.Y;
            int rightbb = (int)tl.X;
            int bottombb = (int)tl.Y;

            screenRect = new Rectangle(leftbb, bottombb, rightbb - leftbb, topbb - bottombb);
        }

        // Screen rectangle of the unit, reused by the outline passes of each render.
        private static Rectangle m_tempScreenRect;

        public override void Render(Camera aCamera, GraphicsDevice aDevice)
        {
            // The render is wrapped in a named PIX event, closed by EndEvent after the main sprite
            // is drawn.
            PIXTools.BeginEvent(Color.Red, "UnitRender");

            // Outlines and gleams are skipped while PlayerScroll.Instance.IsRendering is set.
            if (!PlayerScroll.Instance.IsRendering)
            {
                if ((m_targetingState == TargetingState.NOTSELECTED) || (m_targetingState == TargetingState.SELECTED))
                {
                    if (!m_bDisableTargetOutlineTooManyUnits)
                    {
                        // Targets in the missable set use the second proxy, which
                        // InitRenderingResources tints dark orange. All others use the first.
                        OutlineStencilUtil outlineProxy = (s_missableTargets.Contains(this)) ? s_outlineProxy2 : s_outlineProxy1;

                        if (m_targetingState == TargetingState.SELECTED)
                        {
                            // The proxies are shared statics, so the colour is saved and restored
                            // to keep this override from leaking into other units' outlines.
                            Color c = outlineProxy.Color;
                            if (m_bTargetableAndMissable)
                            {
                                // The colour cycles from white to dark orange every 0.2 seconds.
                                // For example, at 5.1 s elapsed, 5.1 % 0.2 / 0.2 gives about 0.5,
                                // a halfway blend.
                                outlineProxy.Color = Color.Lerp(Color.White, Color.DarkOrange, World.Instance.GetElapsedSeconds() % 0.2f / 0.2f);
                            }
                            else
                            {
                                outlineProxy.Color = Color.White;
                            }

                            GetScreenRectFromBoundingBox(aCamera, aDevice, this, out m_tempScreenRect);

                            // A selected target uses the fixed 0.2 value where unselected ones use
                            // SELECT_SIZE_TIME. The stencil pass must run before RenderOutline,
                            // and both use the same rectangle.
                            outlineProxy.RenderToStencil(0.2f, this, aCamera, aDevice, ref m_tempScreenRect, false);
                            outlineProxy.RenderOutline(this, aCamera, aDevice, ref m_tempScreenRect);

                            outlineProxy.Color = c;
                        }
                        else
                        {
                            GetScreenRectFromBoundingBox(aCamera, aDevice, this, out m_tempScreenRect);
                            outlineProxy.RenderToStencil(SELECT_SIZE_TIME, this, aCamera, aDevice, ref m_tempScreenRect, false);
                            outlineProxy.RenderOutline(this, aCamera, aDevice, ref m_tempScreenRect);
                        }
                    }
                }
                else if (IsDead() && (s_hittableTargets.Count > 0))
                {
                    // A dead unit is outlined through its skull. The skull's state decides whether
                    // to draw, while this unit's own state decides the throbbing white form.
                    Skull s = Skull.Find(this);
                    if ((s != null) && s_hittableTargets.Contains(s))
                    {
                        if ((s.GetTargetingState() == TargetingState.SELECTED) ||
                            (s.GetTargetingState() == TargetingState.NOTSELECTED))
                        {
                            if (m_targetingState == TargetingState.SELECTED)
                            {
                                Color c = s_outlineProxy1.Color;
                                s_outlineProxy1.Color = Color.White;

                                GetScreenRectFromBoundingBox(aCamera, aDevice, this, out m_tempScreenRect);

                                s_outlineProxy1.RenderToStencil(0.2f, this, aCamera, aDevice, ref m_tempScreenRect, false);
                                s_outlineProxy1.RenderOutline(this, aCamera, aDevice, ref m_tempScreenRect);

                                s_outlineProxy1.Color = c;
                            }
                            else
                            {
                                GetScreenRectFromBoundingBox(aCamera, aDevice, this, out m_tempScreenRect);
                                s_outlineProxy1.RenderToStencil(SELECT_SIZE_TIME, this, aCamera, aDevice, ref m_tempScreenRect, false);
                                s_outlineProxy1.RenderOutline(this, aCamera, aDevice, ref m_tempScreenRect);
                            }
                        }
                    }
                }
            }

            Color savedColor = this.Color;
            bool bColorChanged = false;
            // The miss shake is only drawn when no custom depth-stencil state is active on
            // SpriteAnim.
            if (SpriteAnim.s_customDepthStencilState == null)
            {
                // missable effect from player jutsu or terrain
                bool bBambooMiss = (m_terType == Terrain.Types.BAMBOO) && !IsDead() && (m_mode != Modes.ACTION) && !(m_mode == Modes.TARGET_SELECT);
                bool bMissFX = UnitFX.HasFX(UnitFX.FXType.MissChance, this) && !IsDead();

                if (m_bTargetableAndMissable || bMissFX || bBambooMiss)
                {
                    float shakeMult = (m_targetingState == TargetingState.SELECTED) ? 2.0f : 1.0f;
                    Vector2 offset = Vector2.Zero;
                    if (bMissFX || bBambooMiss)
                    {
                        offset.X = s_missCurve.Evaluate(World.Instance.GetElapsedSeconds());
                        // Alpha falls as the curve offset grows. For example, offset 0.6 gives 200
                        // minus 100, so alpha is 100.
                        Color = new Color(255, 165, 63, 200 - (byte)(((offset.X / 1.2f) * 200.0f)));
                    }
                    else
                    {
                        if (m_targetingState == TargetingState.SELECTED)
                        {
                            // Time is measured from when this unit became targeted. During the
                            // first MOVE_RADIUS_INTERP_SPEED seconds the shake is doubled again to
                            // 4x.
                            float t = World.Instance.GetElapsedSeconds() - m_targetedStartTime;
                            if (t <= MOVE_RADIUS_INTERP_SPEED)
                            {
                                shakeMult = 4.0f;
                            }
                            
                            offset.X = s_missCurve.Evaluate(t);
                            Color = new Color(255, 165, 63, 200 - (byte)(((offset.X / 1.2f) * 200.0f)));
                        }
                        else
                        {
                            // A missable target that isn't selected keeps a zero offset. Its two
                            // copies sit exactly on Position in opaque orange.
                            Color = new Color(255, 165, 63, 255);
                        }
                    }
                    // Two extra copies are drawn mirrored either side of Position to make the
                    // shake. The main sprite is then drawn by base.Render with the tint still
                    // applied.
                    SpriteObject.Render(aCamera, aDevice, Position + (shakeMult * offset));
                    SpriteObject.Render(aCamera, aDevice, Position - (shakeMult * offset));

                    bColorChanged = true;
                }
            }

            base.Render(aCamera, aDevice);

            if (bColorChanged)
            {
                // Color is restored only after base.Render, so the tint also applies to the main
                // sprite for this frame.
                Color = savedColor;
            }

            PIXTools.EndEvent();

            if (!PlayerScroll.Instance.IsRendering)
            {
                // Render spirit wall behind
                UnitOwner owner = GetOwner();
                if (owner != null)
                {
                    // The owner's spirit wall emitter for this unit draws its front part after the
                    // unit.
                    SpiritWallEmitter spiritWall = owner.SpiritWallMgr.GetSpiritWallEmitter(this);
                    if (spiritWall != null)
                    {
                        spiritWall.RenderFront(aCamera, aDevice);
                    }
                }

                // Rendering "In Range" over the tile
                if (m_targetingState == TargetingState.GLEAM)
                {
                    // The gleam marks units in range of the current action. Missable units get the
                    // miss variant.
                    bool bHit = s_hittableTargets.Contains(this), bMiss = s_missableTargets.Contains(this);
                    if (bHit || bMiss)
                    {
                        UnitGleamUtil.Instance.RenderGleamFor(this, bMiss, aCamera, aDevice);
                    }
                }
                // Rendering "In Range" over the skull (if the unit is dead)
                if (IsDead() && (s_hittableTargets.Count > 0))
                {
                    // A dead unit's gleam is drawn on its skull when that skull is hittable and in
                    // the GLEAM state.
                    Skull s = Skull.Find(this);
                    if ((s != null) && s_hittableTargets.Contains(s) && (s.GetTargetingState() == TargetingState.GLEAM))
                    {
                        UnitGleamUtil.Instance.RenderGleamFor(this, false, aCamera, aDevice);
                    }
                }
            }
        }
        /// <summary>
        /// Binds tex to sampler slot 0 and draws it into destRect through effect. It does nothing
        /// if either tex or effect is null.
        /// </summary>
        public static void RenderToRect(Camera aCamera, GraphicsDevice aDevice, Texture2D tex, Rectangle destRect, Effect effect)
        {
            if (tex == null || effect == null)
                return;

            aDevice.Textures[0] = tex;
            World.Instance.RenderStateManager.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp, DepthStencilState.None, RasterizerState.CullNone, effect);

            World.Instance.RenderStateManager.Draw(tex, destRect, Color.White);
        }

        /// <summary>
        /// Static outline for any target, always with the first proxy. GetScreenRectFromBoundingBox
        /// reads the actor's position and bounds, so the target has to be an Actor.
        /// </summary>
        public static void RenderOutline(ITargetable target, bool bThrob, Camera aCamera, GraphicsDevice aDevice)
        {
            if (bThrob)
            {
                Color c = s_outlineProxy1.Color;
                s_outlineProxy1.Color = Color.White;

                GetScreenRectFromBoundingBox(aCamera, aDevice, target as Actor, out m_tempScreenRect);

                // bThrob gives the white outline with the fixed 0.2 value, matching a selected
                // unit in Render. The shared colour is restored afterwards.
                s_outlineProxy1.RenderToStencil(0.2f, target, aCamera, aDevice, ref m_tempScreenRect, false);
                s_outlineProxy1.RenderOutline(target, aCamera, aDevice, ref m_tempScreenRect);

                s_outlineProxy1.Color = c;
            }
            else
            {
                GetScreenRectFromBoundingBox(aCamera, aDevice, target as Actor, out m_tempScreenRect);
                s_outlineProxy1.RenderToStencil(SELECT_SIZE_TIME, target, aCamera, aDevice, ref m_tempScreenRect, false);
                s_outlineProxy1.RenderOutline(target, aCamera, aDevice, ref m_tempScreenRect);
            }
        }

        /// <summary>
        /// Same as RenderOutline except the stencil pass covers only the sprite part at partIndex.
        /// The outline rectangle still spans the whole actor.
        /// </summary>
        public static void RenderOutlineForPart(ITargetable target, bool bThrob, Camera aCamera, GraphicsDevice aDevice, int partIndex)
        {
            if (bThrob)
            {
                Color c = s_outlineProxy1.Color;
                s_outlineProxy1.Color = Color.White;

                GetScreenRectFromBoundingBox(aCamera, aDevice, target as Actor, out m_tempScreenRect);

                s_outlineProxy1.RenderToStencilPart(0.2f, target, aCamera, aDevice, ref m_tempScreenRect, partIndex);
                s_outlineProxy1.RenderOutline(target, aCamera, aDevice, ref m_tempScreenRect);

                s_outlineProxy1.Color = c;
            }
            else
            {
                GetScreenRectFromBoundingBox(aCamera, aDevice, target as Actor, out m_tempScreenRect);
                s_outlineProxy1.RenderToStencilPart(SELECT_SIZE_TIME, target, aCamera, aDevice, ref m_tempScreenRect, partIndex);
                s_outlineProxy1.RenderOutline(target, aCamera, aDevice, ref m_tempScreenRect);
            }
        }

        /// <summary>
        /// Creates each outline proxy only if it doesn't exist yet, so repeated calls keep the
        /// existing proxies and their colours.
        /// </summary>
        public static void InitRenderingResources()
        {
            if (s_outlineProxy1 == null)
            {
                s_outlineProxy1 = new OutlineStencilUtil(0);
            }

            if (s_outlineProxy2 == null)
            {
                s_outlineProxy2 = new OutlineStencilUtil(1);
                s_outlineProxy2.Color = Color.Multiply(Color.DarkOrange, 1.0f);
            }
        }

        /// <summary>
        /// Null is never missable. Otherwise this checks membership in the shared missable set that
        /// Render also uses to pick the outline proxy.
        /// </summary>
        public static bool TargetMissable(ITargetable target)
        {
            if (target == null)
            {
                return false;
            }
            return s_missableTargets.Contains(target);
        }

        /// <summary>
        /// Registers the unit's companion actors with the world. The counter handler, flag and
        /// particles go on the "Units" layer. The shadow is restyled every time but only added, on
        /// the "Skulls" layer, while the unit is alive.
        /// </summary>
        public override void AddedToWorld()
        {
            if (m_counterAttackAnimHandler != null)
            {
                World.Instance.Add(m_counterAttackAnimHandler, "Units");
            }
            if (m_flag != null)
            {
                World.Instance.Add(m_flag, "Units");
            }

            if (m_shadow != null)
            {
                m_shadow.SetSprite("Units\\ARMY_parts\\ALL_SHADOW");
                m_shadow.Size = SHADOW_SIZE;
                m_shadow.Color = new Color(255, 255, 255, 128);
                if (!IsDead())
                {
                    World.Instance.Add(m_shadow, "Skulls");
                }
            }

            if (m_particles != null)
            {
                for (int i = 0; i < m_particles.Count; ++i)
                {
                    World.Instance.Add(m_particles[i], "Units");
                }
            }
        }

        /// <summary>
        /// Removes every companion actor that AddedToWorld may have registered, including the
        /// shadow even if it was never added, and clears all UnitFX effects on this unit.
        /// </summary>
        public override void RemovedFromWorld()
        {
            if (m_counterAttackAnimHandler != null)
            {
                World.Instance.Remove(m_counterAttackAnimHandler);
            }
            if (m_flag != null)
            {
                World.Instance.Remove(m_flag);
            }

            if (m_shadow != null)
            {
                World.Instance.Remove(m_shadow);
            }

            UnitFX.ClearEffects(this);

            if (m_particles != null)
            {
                for (int i = 0; i < m_particles.Count; ++i)
                {
                    World.Instance.Remove(m_particles[i]);
                }
            }
        }

        public virtual void ReceiveMessage(Message message)
        {
        }

        #region Private Methods

        /// <summary>
        /// Returns this frame's movement direction. AI units replay their last direction. Player
        /// units read a screen drag or pointer, or else the gamepad stick, then apply the dead zone
        /// and rescale.
        /// </summary>
        private Vector2 GetMoveStickDirection()
        {
            if (m_owner is UnitOwner_AI)
                return m_lastMoveDir;

            // An unselected unit, or one polled while input is blocked, reports no movement.
            if (!m_bSelected || !InputManager.ShouldProcessInput())
                return Vector2.Zero;

            Vector2 v = Vector2.Zero;

            if (ScreenPlayLevel.ScreenMoveEnabled)
            {
                Vector2 pos = ScreenPlayLevel.ScreenMovePosition;
                // A touch drag sets its own direction; a held mouse button steers toward the
                // pointer. Drag Y is negated to match the stick's up-positive convention.
                Vector2 drag = ScreenPlayLevel.IsInDragUnitMove ? ScreenPlayLevel.DragUnitMoveDir : pos - World.Instance.Camera.WorldToScreen(Position);
                // Only the pointer vector is normalized, and only when longer than 1. A drag
                // direction is passed through unchanged.
                if (!ScreenPlayLevel.IsInDragUnitMove && drag.LengthSquared() > 1.0f)
                    drag.Normalize();
                v = new Vector2(drag.X, -drag.Y);
            }
            else if (m_owner != null)
            {
                v = GamePad.GetState(m_owner.ControlPlayerIndex).ThumbSticks.Left;
            }

            // The dead zone is radial: if the stick's length is below it, both axes are zeroed.
            if (v.LengthSquared() < InputManager.STICK_DEAD_ZONE * InputManager.STICK_DEAD_ZONE)
            {
                v = Vector2.Zero;
            }
            else
            {
                // Each axis at or past the dead zone is rescaled so the dead-zone edge maps to 0
                // and full deflection to 1. For example, with a 0.25 dead zone, 0.625 becomes 0.5.
                // An axis still inside the dead zone on its own is left unscaled.
                if( Math.Abs(v.X) >= InputManager.STICK_DEAD_ZONE )
                {
                    if (v.X > 0.0f)
                        v.X = (v.X - InputManager.STICK_DEAD_ZONE) / (1.0f - InputManager.STICK_DEAD_ZONE);
                    else
                        v.X = (v.X + InputManager.STICK_DEAD_ZONE) / (1.0f - InputManager.STICK_DEAD_ZONE);
                }
                
                if( Math.Abs(v.Y) >= InputManager.STICK_DEAD_ZONE )
                {
                    if (v.Y > 0.0f)
                        v.Y = (v.Y - InputManager.STICK_DEAD_ZONE) / (1.0f - InputManager.STICK_DEAD_ZONE);
                    else
                        v.Y = (v.Y + InputManager.STICK_DEAD_ZONE) / (1.0f - InputManager.STICK_DEAD_ZONE);
                }
            }

            return v;
        }

        /// <summary>
        /// Returns the raw left stick with no dead-zone handling, because UpdateSelectedTarget
        /// applies its own. It reads the owner's pad index, so the owner must be set.
        /// </summary>
        private Vector2 GetSelectStickDirection()
        {
            if (!m_bSelected || ScreenPlayLevel.IgnoreLeftStickDirection())
                return Vector2.Zero;

            Vector2 v = GamePad.GetState(m_owner.ControlPlayerIndex).ThumbSticks.Left;
            return v;
        }
        #endregion
        #region Public Methods

        /// <summary>
        /// Offsets the archetype's obscuring box by the current position into m_obscuringBB. With
        /// no archetype, the previous box is kept.
        /// </summary>
        protected void UpdateObscuringBB()
        {
            if (m_archetype == null)
            {
                return;
            }

            BoundingBox2D bb = m_archetype.GetObscuringBB();
            Vector2 pos = this.Position;

            Vector2.Add(ref bb.Min, ref pos, out m_obscuringBB.Min);
            Vector2.Add(ref bb.Max, ref pos, out m_obscuringBB.Max);
        }

        /// <summary>
        /// Returns the box from the last UpdateObscuringBB call, which goes stale once the unit
        /// moves until that method runs again.
        /// </summary>
        public BoundingBox2D GetObscuringBB()
        {
            return m_obscuringBB;
        }

        /// <summary>
        /// Dead units and the currently selected target never obscure other units.
        /// </summary>
        public bool CanObscureUnits()
        {
            return !IsDead() &&
                (m_targetingState != TargetingState.SELECTED);
        }

        /// <summary>
        /// Consumes skull s. It marks the corpse as consumed, makes the skull follow this unit,
        /// counts it toward the demon transformation and skull-unlocked actions, optionally spends
        /// an action, and heals the unit.
        /// </summary>
        public void AddSkull(Skull s, bool bIncActionCount)
        {
            bool demonSkull = false;
            if (s.CorpseUnit != null)
            {
                demonSkull = s.CorpseUnit.IsDemon();
                s.CorpseUnit.SkullConsumed = true;
            }

            // The consumed-skull list is added to under a lock on the list itself. The save-name
            // list below is added to without one.
            lock (m_consumedSkulls)
            {
                m_consumedSkulls.Add(s);
            }

            m_consumedSkullSaveNames.Add(s.Name);

            s.SetFollowUnit(this);
            s.NextState = Skull.SkullState.SKULLFOLLOW;

            // The check comes before the increment, so the count can reach MAX_SKULLS + 1.
            if (m_numSkulls <= MAX_SKULLS)
            {
                // count the skull and add a new action if you get one
                
                m_numSkulls++;

                bool bWasOverriden = m_bDemonOverride;

                //does it turn us into a demon? then change the archetype!
                if (m_numSkulls == DEMON_SKULLS && !m_bDemonOverride)
                {
                    m_bDemonOverride = true;
                    m_archetype.PowerUpDemon(this);
                    GetOwner().StatManager.Add("Demons");
                }


                if (!s_bUnlockSpells)
                {
                    // An archetype may grant a new action at a given skull count. It is appended
                    // by copying the action array into one slot larger, and the step is skipped
                    // entirely when s_bUnlockSpells is set.
                    UnitAction shuriken = m_archetype.GetNewSkullAction(m_numSkulls);
                    if (shuriken != null)
                    {
                        UnitAction[] newActions = new UnitAction[m_priActions.Length + 1];
                        for (int i = 0; i < m_priActions.Length; i++)
                        {
                            newActions[i] = m_priActions[i];
                        }
                        newActions[m_priActions.Length] = shuriken;
                        m_priActions = newActions;

                        //show the message bubble for the spell unlock
                        if (bIncActionCount && !bWasOverriden)
                        {
                            s_spellUnlockBubble.Visible = true;
                            s_spellUnlockBubble.Duration = 3.5f;
                            s_spellUnlockBubble.TextLabel.Clear();
                            s_spellUnlockBubble.TextLabel.AddText(AllResources.UI_MONKSPELLUNLOCK_1);
                            s_spellUnlockBubble.TextLabel.AddText(shuriken.PurchaseName, Color.Red);
                            s_spellUnlockBubble.TextLabel.AddText(AllResources.UI_MONKSPELLUNLOCK_2);
                            s_spellUnlockBubble.Rebounce();
                            s_spellUnlockBubble.TargetActor = this;
                        }
                    }
                }
                
            }
            
            if (bIncActionCount)
            {
                ActionCount += 1;
            }

            if (demonSkull)
            {
                // A demon's skull heals 6 and any other heals 3.
                Heal(6);
            }
            else
            {
                Heal(3);
            }

            // The cached max-health text is rebuilt after the possible demon power-up.
            m_healthMaxString = HealthMax.ToString();
        }
        #endregion Public Methods

        /// <summary>
        /// Setting this to true directly makes AddSkull skip the demon transformation, and setting
        /// it never calls PowerUpDemon itself.
        /// </summary>
        public bool DemonOverride
        {
            get { return m_bDemonOverride; }
            set { m_bDemonOverride = value; }
        }
    }


}
