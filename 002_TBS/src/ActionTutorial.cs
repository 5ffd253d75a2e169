/*
 * Tutorial tips and script commands for the beach and spirit-wall levels. Each tip class has a
 * HasRequirements check that picks a target actor and decides when the tip may show. Start builds
 * the tip's text, Update animates it, HasPerformed decides when it may close and Stop undoes any
 * layer changes. Each Command subclass is entered, polled through IsComplete or Update until it
 * completes, then exited. Most of them read live game state through the ScreenPlayLevel statics
 * and Util.GetPlayerByMapPos. Several lift actors into the "TutorialTip" layer while showing and
 * put them back into "Units" afterwards.
 */
using System;
using TBS.Properties;
using Microsoft.Xna.Framework;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.Messaging;
using AngelXNA.UI;
using AngelXNA.Util;
using AngelXNA.Input;
using TBS.ScriptCommands;

namespace TBS
{

    #region Tips Beach 1
    /// <summary>
    /// Speech tip that points at the selected unit. It shows only when that unit can no longer act,
    /// is outside the spirit wall and still has at least 10 movement left, and when fewer than
    /// three of the player's units stand in the wall.
    /// </summary>
    public class BT_WallHint : BubbleTip
    {
        public BT_WallHint()
        {
            m_text = AllResources.BEACH_1_X_ALLY_SPIRITWALLTIP;
            m_category = SpeechBubbleActor.Category.SPEECH;
            DisplayDuration = 5.0f;
            m_hasRequirementsDuration = 3.0f;
        }

        public override bool HasRequirements()
        {
            const float MIN_SECS_BETWEEN_TIP = 6.0f;
            // Uses the Seconds component of the time since any tip was last seen. While that is
            // below six, the tip stays quiet so it does not crowd another tip.
            if ((DateTime.Now - TutorialTipManager.Instance.LastTipSeenTime).Seconds < MIN_SECS_BETWEEN_TIP)
                return false;

            Unit unit = ScreenPlayLevel.GetPlayerSelectedUnit();
            // Archers, the unit named "Hero", units already in the wall and units that can still
            // act are all excluded. The tip only targets a unit that has finished acting but has
            // movement to spare, for example MoveLeft 12.
            if (unit == null || unit.CanAct() || unit.IsInWall || unit.MoveLeft < 10 ||
                unit.GetArchetype() is UnitArchetype_Archer ||
                unit.Name == "Hero")
                return false;

            UnitOwner player = ScreenPlayLevel.GetPlayer();

            if(player.AliveUnits.Count < 3 )
                return false;//if they don't have enough units, probably means they lost too many units already - stop showing this tip after that..

            // Example: with 5 alive units and 2 of them in the wall the tip fires; with 3 in the
            // wall it does not.
            if (Util.GetNumUnitsInWall(player) < 3)
            {
                m_targetActor = unit;
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Tip anchored on a skull the selected unit could pick up. It opens upward and its text
    /// depends on the connected input device.
    /// </summary>
    public class BT_EatSkull : BubbleTip
    {
        public BT_EatSkull()
        {
            m_preferredDir = SpeechBubbleActor.TailDir.UP;
            DisplayDuration = 5.0f;
        }

        /// <summary>
        /// Needs a selected unit that is executing an order, can still act and is not already in
        /// ACTION mode. Only the first entry of the PICKUP_SKULL action's ValidTargets is checked,
        /// and it must be a Skull that has not been picked up yet.
        /// </summary>
        public override bool HasRequirements()
        {
            //if they have a skull..
            Unit unit = ScreenPlayLevel.GetPlayerSelectedUnit();
            if (unit == null)
                return false;
            if(!unit.IsExecutingOrder)
                return false;
            if (!unit.CanAct())                
                return false;
            if(unit.GetMode() == Unit.Modes.ACTION)
                return false;

            UnitAction action = unit.GetAction(UnitAction.Types.PICKUP_SKULL);
            if (action == null)            
                return false;
            if(action.ValidTargets.Count == 0)
                return false;

            //if it's eat skull
            Skull skull = action.ValidTargets[0] as Skull;
            if (skull == null)
                return false;
            if (skull.IsPickedUp)
                return false;

            m_targetActor = skull;

            return true;
        }

        public override void Start()
        {
            base.Start();

            // Replaces the text from the base Start with a device-specific prompt. Gamepad gets
            // the Y button image, touch gets the mobile use icon and anything else gets the
            // keyboard string. UpdateSize is called afterwards so the bubble fits the new content.
            m_speechBubble.TextLabel.Clear();
            if (InputManager.Instance.IsGamePadConnected())
            {
                m_speechBubble.TextLabel.AddText(AllResources.TT_EATSKULL);
                m_speechBubble.TextLabel.AddImage(Screen.GetButtonImageName(InputManager.GamePadButton.Y));
            }
            else if (InputManager.Instance.IsTouchConnected())
            {
                m_speechBubble.TextLabel.AddText(AllResources.TT_EATSKULL);
                m_speechBubble.TextLabel.AddImage("Mobile\\usebtn_icon");
            }
            else //normal, other input
            {
                m_speechBubble.TextLabel.AddText(AllResources.TT_EATSKULL_KEYBD);
            }
            m_speechBubble.UpdateSize();

            // Make sure the skull is always on top so we can see it over any darkness.
            World.Instance.UpdateLayer(m_targetActor, "TutorialTip");
        }

        public override void Stop()
        {
            // Start lifted the skull into the "TutorialTip" layer, so it is returned to "Units"
            // here before the base teardown. The check skips the move when it is already there.
            if (m_targetActor != null &&
                m_targetActor.Layer.Name != "Units")
            { 
                AngelXNA.Infrastructure.World.Instance.UpdateLayer(m_targetActor, "Units");
            }
            base.Stop();
        }

        /// <summary>
        /// The tip closes when its display time runs out, or when the selected unit enters ACTION
        /// mode with PICKUP_SKULL, meaning the player actually ate the skull.
        /// </summary>
        public override bool HasPerformed()
        {
            if (DisplayTimeComplete)
                return true;

            Unit unit = ScreenPlayLevel.GetPlayerSelectedUnit();
            if (unit != null &&
                unit.GetMode() == Unit.Modes.ACTION &&//must be a eat skull
                unit.GetAction() == UnitAction.Types.PICKUP_SKULL)
                return true;
            return false;
        }
    }

    /// <summary>
    /// Script command that completes once a named actor leaves the camera view.
    /// </summary>
    public class WaitForOffscreen : Command
    {
        private string m_actorName;
        private Actor m_actor;

        public WaitForOffscreen(string actorName)
        {
            m_actorName = actorName;
        }
        public override void Enter()
        {
            // The actor is looked up by name only on Enter. If no actor has that name, IsComplete
            // returns true on its first poll.
            m_actor = Actor.GetNamed(m_actorName);
        }
        public override void Exit(bool bIsLevelExiting)
        {
            m_actor = null;
        }

        public override bool IsComplete()
        {
            if (null == m_actor)
                return true;
            BoundingBox2D box = m_actor.BoundingBox;
            // ShouldCull takes the box by ref, so the property value is copied into a local first.
            return World.Instance.Camera.ShouldCull(ref box);
        }
    }

    /// <summary>
    /// Script command that completes when the player at the given map position has m_num or fewer
    /// units alive. Example: with m_num 2 and three units alive it waits, and it finishes after one
    /// of them dies.
    /// </summary>
    public class WaitForUnitsLeftRealtime : Command
    {
        private int m_num;
        private int m_mapPos;

        public WaitForUnitsLeftRealtime(int mapPos, int num)
        {
            m_mapPos = mapPos;
            m_num = num;
        }

        public override bool IsComplete()
        {
            UnitOwner player = Util.GetPlayerByMapPos(m_mapPos);
            if (player == null)
                return false;//if we lose all units, this script completion is the block that creates them :)
            if (player.AliveUnits.Count <= m_num)
            {
                return true;
            }
            return false;
        }
    }


    /// <summary>
    /// Speech tip that points at "Hero" when any unit of the map-position-1 player has fewer than 3
    /// health.
    /// </summary>
    public class BT_CavStrategy : BubbleTip
    {
        public BT_CavStrategy()
        {
            m_text = AllResources.BEACH_1_X_HERO_STRAGGLERS;
            DisplayDuration = 4.5f;
            m_category = SpeechBubbleActor.Category.SPEECH;
        }
        public override bool HasRequirements()
        {
            Unit unit = ScreenPlayLevel.GetPlayerSelectedUnit();
            // Because && binds tighter than ||, this rejects only two cases. One is when there is
            // no selected unit. The other is when the unit is executing an order and is also
            // unable to act, not cavalry, or in TARGET_SELECT or ACTION mode. A unit that is not
            // executing an order passes regardless of archetype.
            if (unit == null ||
                unit.IsExecutingOrder &&
                (!unit.CanAct() ||
                !(unit.GetArchetype() is UnitArchetype_Cavalry) ||
                unit.GetMode() == Unit.Modes.TARGET_SELECT ||
                unit.GetMode() == Unit.Modes.ACTION))
                return false;

            UnitOwner player = Util.GetPlayerByMapPos(1); //first player is a cav..
            if (player == null)
                return false;
            for (int i = 0; i < player.AliveUnits.Count; i++)
            {
                if (player.AliveUnits[i].Health < 3)
                {
                    m_targetActor = Actor.GetNamed("Hero");
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// End-turn tip for the intro that adds one condition before the base check: a unit must be
    /// selected and must have no action left.
    /// </summary>
    class TT_EndTurnForIntro : TT_EndTurn
    {
        public TT_EndTurnForIntro():base(1){}
        public override bool HasRequirements()
        {
            Unit unit = ScreenPlayLevel.GetPlayerSelectedUnit();
            if (unit == null)            
                return false;

            if (unit.CanAct())
                return false;

            return base.HasRequirements();
        }        
    }
    /// <summary>
    /// Script command that waits for a skull count on the units of the map-position-0 player.
    /// </summary>
    public class WaitForEatSkull : Command
    {
        private int m_numSkulls;
        /// <summary>
        /// Waits until ANY unit consumes N skulls
        /// </summary>
        public WaitForEatSkull()
            : this(1)
        {
        }
        public WaitForEatSkull(int numSkulls)
        { 
            m_numSkulls = numSkulls;
        }
        /// <summary>
        /// Demons are skipped. Any other alive unit holding at least m_numSkulls skulls completes
        /// the wait. If no player exists at map position 0, the command completes at once rather
        /// than blocking the script.
        /// </summary>
        public override bool IsComplete()
        {
            UnitOwner player = Util.GetPlayerByMapPos(0);
            if (player != null)
            {
                for (int i = 0; i < player.AliveUnits.Count; i++)
                {
                    if (player.AliveUnits[i].IsDemon())
                        continue;
                    if (player.AliveUnits[i].NumSkulls >= m_numSkulls)
                        return true;
                }

                return false;
            }
            return true;
        }
        /// <summary>
        /// Reports DisallowCaching as true. IsComplete reads the live unit list on every call.
        /// </summary>
        public override bool DisallowCaching { get { return true; } }
    }

    /// <summary>
    /// Speech tip reminding the player that a selected demon can still attack, targeting that
    /// demon.
    /// </summary>
    public class BT_DemonSecondAttackReminder : BubbleTip
    {
        public BT_DemonSecondAttackReminder()
        {
            m_text = AllResources.BEACH_1_X_ANY_DEMONATTACKAGAIN;
            m_category = SpeechBubbleActor.Category.SPEECH;
        }
        public override bool HasRequirements()
        {
            //is a demon with action remaining..
            Unit unit = ScreenPlayLevel.GetPlayerSelectedUnit();
            if (unit == null)
                return false;
            if (unit.IsExecutingOrder)
                return false;
            if (!unit.IsDemon())
                return false;
            if (unit.ActionCount <= 0)
                return false;
            if (!unit.CanAct())
                return false;

            UnitOwner opp = Util.GetPlayerByMapPos(1);
            if (opp == null)
                return false;
            for (int i = 0; i < opp.AliveUnits.Count; i++)
            {
                // Reach is the demon's remaining movement plus its maximum attack range, and the
                // comparison is strict. Example: MoveLeft 4 and AttackRangeMax 2 give reach 6, so
                // an enemy 5.5 away triggers the tip and one exactly 6 away does not.
                if ((opp.AliveUnits[i].Position - unit.Position).Length() < unit.MoveLeft + unit.AttackRangeMax)
                {
                    m_targetActor = unit;
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Speech tip from "Hero" shown after a missed attack when the attacker still had room to move
    /// closer. The shogun archetype is excluded.
    /// </summary>
    public class BT_MissedAttack : BubbleTip
    {
        public BT_MissedAttack()
        {
            m_text = AllResources.BEACH_1_X_HERO_MISSGETCLOSER;
            DisplayDuration = 4.0f;
            m_category = SpeechBubbleActor.Category.SPEECH;
            m_hasRequirementsDuration = 1.5f;
        }

        public override bool HasRequirements()
        {
            Unit unit = ScreenPlayLevel.GetPlayerSelectedUnit();
            if (unit != null && !(unit.GetArchetype() is UnitArchetype_Shogun) &&
                unit.GetMode() == Unit.Modes.ACTION)
            {
                // Looks up the action currently being performed and checks that it is an attack
                // whose attacker missed.
                UnitAction_Attack action = unit.GetAction(unit.GetAction()) as UnitAction_Attack;
                if (action != null && action.AttackerMissed)
                {
                    // Movement still unused is MoveLeft minus the distance from StartMovePosition,
                    // floored at zero. Example: MoveLeft 6 after moving 3 leaves 3, which is over
                    // 2, so the tip fires; after moving 4.5 only 1.5 remains and it does not.
                    if (Math.Max(unit.MoveLeft - (unit.StartMovePosition - unit.Position).Length(), 0) > 2)//arbitrary numbers..
                    {
                        m_targetActor = Actor.GetNamed("Hero");
                        return true;
                    }
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Tips for used action
    /// </summary>
    public class ActionLeftTip : TBSTutorialTip
    {
        /// <summary>
        /// Bubble for the unit currently being explained. It is replaced each time the previous one
        /// completes.
        /// </summary>
        private SpeechBubbleActor m_curBubble;
        /// <summary>
        /// Alive-unit count captured at Start. It bounds the walk even if units die while the tip
        /// is shown.
        /// </summary>
        private int m_numUnits;
        /// <summary>
        /// Index into the player's AliveUnits. It starts at -1 so the first advance lands on unit
        /// 0.
        /// </summary>
        private int m_curUnitIdx;
        /// <summary>
        /// Screen-disabling tip that walks through the player's units one at a time and labels
        /// whether each has acted.
        /// </summary>
        public ActionLeftTip()
        {
            DisableScreen = true;
            InitActionRequired();
            AddText(AllResources.TT_ACTIONLEFT);
        }
        public override bool HasRequirements()
        {
            // Shown only late in the turn, when 3 or fewer orders remain, and only after at least
            // one action has been used by a selected unit that is not busy with an order.
            if (ScreenPlayLevel.GetOrdersRemaining() > 3)
                return false;

            Unit unit = ScreenPlayLevel.GetPlayerSelectedUnit();
            if (unit != null && !unit.IsExecutingOrder && ScreenPlayLevel.GetActionsUsed() > 0)
                return true;

            return false;
        }
        public override void Start()
        {
            base.Start();
            UnitOwner player = Util.GetPlayerByMapPos(0);
            m_numUnits = player.AliveUnits.Count;
            m_curUnitIdx = -1;
        }
        /// <summary>
        /// Picks the label for the current unit. Units that cannot act get the "acted" text. Units
        /// that can act but already received orders get "not acted". The rest get "not activated".
        /// The bubble is added to the "UI" layer.
        /// </summary>
        private void CreateCurBubble()
        {
            UnitOwner player = Util.GetPlayerByMapPos(0);
            Unit u = player.AliveUnits[m_curUnitIdx];
            string resource = null;
            if (!u.CanAct())
                resource = AllResources.TT_ACTIONLEFT_ACTED;
            else if (ScreenPlayLevel.HasBeenIssuedOrders(u))
                resource = AllResources.TT_ACTIONLEFT_NOTACTED;
            else
                resource = AllResources.TT_ACTIONLEFT_NOTACTIVATED;
            m_curBubble = new SpeechBubbleActor(u, resource, false, ScriptCommands.SpeechBubble.BubbleType.ENVIRO_HINT, false);
            m_curBubble.Duration = 10000.0f;
            World.Instance.Add(m_curBubble, "UI");
        }
        public override void Update(GameTime aTime)
        {
            base.Update(aTime);
            // Stops advancing once the last unit has its bubble. Example: with 3 units the index
            // goes -1, 0, 1, 2, and at 2 the test 1 + 2 >= 3 holds.
            if (1 + m_curUnitIdx >= m_numUnits)
                return;
            // Waits two seconds of display time before the first unit bubble, so the general text
            // is read first.
            if (DisplayTime <= 2.0f)
                return;
            if (m_curBubble == null || m_curBubble.IsComplete)
            {
                // Removes the finished bubble before creating the next one, so only one unit
                // bubble is in the world at a time.
                World.Instance.Remove(m_curBubble);
                m_curUnitIdx++;
                CreateCurBubble();
            }
        }
        public override void Stop()
        {
            base.Stop();
            // The current unit bubble belongs to this tip and was added directly to the world, so
            // it is removed here as well as any bubble the base class manages.
            World.Instance.Remove(m_curBubble);
            m_curBubble = null;
        }
        public override bool HasPerformed()
        {
            // Done only when the index has reached the last unit and that last bubble has
            // completed.
            return (1 + m_curUnitIdx >= m_numUnits && m_curBubble.IsComplete);
        }
    }

    /// <summary>
    /// Tip on selected cavalry that still has more than 5 movement and an action left. It shows
    /// only when the Seconds component of the time since the last tip is above six.
    /// </summary>
    public class BT_UseCavMovement : BubbleTip
    {
        public BT_UseCavMovement()
        {
            m_text = AllResources.TT_CAV_MOVERANGE;
            m_preferredDir = SpeechBubbleActor.TailDir.UP;
        }
        public override bool HasRequirements()
        {
            Unit unit = ScreenPlayLevel.GetPlayerSelectedUnit();
            if (unit != null && unit.MoveLeft > 5.0f && unit.ActionCount > 0
                && unit.GetArchetype() is UnitArchetype_Cavalry)
            {
                const float MIN_SECS_BETWEEN_TIP = 6.0f;
                if ((DateTime.Now - TutorialTipManager.Instance.LastTipSeenTime).Seconds > MIN_SECS_BETWEEN_TIP)
                {
                    m_targetActor = unit;
                    return true;
                }
            }
            return false;
        }
    }

    public class BT_CameraAndZoomArcher : BubbleTip
    {
        /// <summary>
        /// Camera position captured at Start. No other member reads it.
        /// </summary>
        private Vector3 m_camPosStart;
        /// <summary>
        /// Number of times this tip has started. Stop resets it only when the base flag
        /// m_bPerformedOnce is set, and HasPerformed closes the tip once it reaches 2.
        /// </summary>
        private int m_bNumStarts;
        /// <summary>
        /// Latches true once the camera has moved or zoomed during this showing.
        /// </summary>
        private bool m_bPerformedInput;
        /// <summary>
        /// Tip anchored on the actor named "ArchLine" that teaches camera movement and zoom.
        /// Highlighting is off and base rendering is used.
        /// </summary>
        public BT_CameraAndZoomArcher()
        {
            HighlightSelectedActor = false;
            HighlightTargetActor = false;
            InitActionRequired();
            m_bUseBaseRendering = true;

            m_text = AllResources.BEACH_1_X_ARCH_UPHERE;
            m_category = SpeechBubbleActor.Category.SPEECH;
        }
        public override void Start()
        {
            base.Start();
            m_bPerformedInput = false;
            // The speech bubble gets a 3 second duration so Update can swap its line each time it
            // expires. The tip's own text, built after Clear, carries the device-specific control
            // hints.
            m_speechBubble.Duration = 3.0f;
            m_camPosStart = World.Instance.Camera.Position;
            Clear();
            m_bNumStarts++;
            if (InputManager.Instance.IsGamePadConnected())
            {
                AddText(AllResources.TT_CAMZOOM1_GAMEPAD);
                AddImage(Screen.GetButtonImageName(InputManager.GamePadButton.LeftShoulder));
                NewLine();
                AddText(AllResources.TT_CAMZOOM2_GAMEPAD);
                AddImage(Screen.GetButtonImageName(InputManager.GamePadButton.RightTrigger));
                AddText(" ");
                AddImage(Screen.GetButtonImageName(InputManager.GamePadButton.LeftTrigger));
            }
            else if (InputManager.Instance.IsTouchConnected())
            {
                AddText(AllResources.TT_CAMZOOM_TOUCH);
            }
            else //normal, other input
            {
                AddText(AllResources.TT_CAMZOOM1_KEYBD);
                NewLine();
                AddText(AllResources.TT_CAMZOOM2_KEYBD);
            }

        }
        public override void Update(GameTime aTime)
        {
            base.Update(aTime);
            // Each time the 3 second bubble expires it is refilled and rebounced. DisplayTime
            // modulo 6 selects the line: at 4.2 seconds the remainder is 4.2, so UPHERE2 shows; at
            // 7.1 it is 1.1, so UPHERE shows.
            if (m_speechBubble.IsComplete)
            {
                m_speechBubble.TextLabel.Clear();
                m_speechBubble.Duration = 3.0f;
                if (DisplayTime % 6.0f > 3.0f) // alternate the two lines every 3 secs
                    m_speechBubble.TextLabel.AddText(AllResources.BEACH_1_X_ARCH_UPHERE2);
                else
                    m_speechBubble.TextLabel.AddText(AllResources.BEACH_1_X_ARCH_UPHERE);
                m_speechBubble.Rebounce();
            }
        }

        public override bool HasRequirements()
        {
            m_targetActor = Actor.GetNamed("ArchLine");
            return (m_targetActor != null);
        }

        /// <summary>
        /// Returns false off the play screen. Otherwise it closes once the tip has started twice
        /// without being reset. It also closes after the player has moved or zoomed the camera and
        /// then stopped, with "ArchLine" visible on screen.
        /// </summary>
        public override bool HasPerformed()
        {
            ScreenPlayLevel screenLevel = World.Instance.GameManager.GetCurrentScreen() as ScreenPlayLevel;
            if (screenLevel == null)
                return false;
            if (m_bNumStarts >= 2)//stop showing this tip after a while..
                return true;
            if (!m_bPerformedInput)
            {
                if (screenLevel.WasCamMoving ||
                    screenLevel.WasCamZooming)
                {
                    m_bPerformedInput = true;
                }
            }
            if (m_bPerformedInput)
            {
                if (!screenLevel.WasCamMoving &&
                    !screenLevel.WasCamZooming)
                {
                    Actor banner = Actor.GetNamed("ArchLine");
                    if (World.Instance.Camera.IsOnScreen(banner))
                        return true;
                }
            }
            return false;
        }

        public override void Stop()
        {
            base.Stop();
            if (m_bPerformedOnce)
                m_bNumStarts = 0;
        }
    }

    /// <summary>
    /// Script command that makes a named unit start an action against a named target and waits for
    /// that action to finish.
    /// </summary>
    public class DoAction : Command
    {
        protected string m_unitName;
        protected string m_targetName;
        protected UnitAction.Types m_actionType;

        protected Unit m_unit;

        public DoAction(string unitName, UnitAction.Types actionType, string targetName)
        {
            m_unitName = unitName;
            m_targetName = targetName;
            m_actionType = actionType;
        }

        public override void Enter()
        {
            // If the unit is missing, Enter returns early. IsComplete then reports done at once,
            // and Exit still clears AllowScriptOrder.
            m_unit = Actor.GetNamed(m_unitName) as Unit;

            if (m_unit == null)
            {
                return;
            }
            // AllowScriptOrder is raised before ActionStart so the order issued by the script is
            // accepted. Exit lowers it again.
            ScreenPlayLevel.AllowScriptOrder = true;
            // The target is resolved by name with "as", so a missing or non-targetable actor
            // passes null into ActionStart.
            ITargetable target = Actor.GetNamed(m_targetName) as ITargetable;

            m_unit.ActionStart(m_actionType, target);
        }

        public override bool IsComplete()
        {
            // Finishes once the unit leaves ACTION mode, or immediately if it was never found.
            return (m_unit == null || m_unit.GetMode() != Unit.Modes.ACTION);
        }

        public override void Exit(bool bIsLevelExiting)
        {
            ScreenPlayLevel.AllowScriptOrder = false;

            if (m_unit != null)
            {
                // AIMoveReset is skipped when the whole level is exiting. The reference is dropped
                // in both cases.
                if (!bIsLevelExiting)
                    m_unit.AIMoveReset();
                m_unit = null;
            }
        }

        public override void Skip()
        {
            // We just let the resolution of this action happen and do nothing.
        }

        public override void Restore()
        {
            // Let the unit choose stock restore
        }

    }

    /// <summary>
    /// Scripted opening attack of "CavGuard" on "Hero". When exited or skipped, it cancels the
    /// attack and applies fixed damage instead.
    /// </summary>
    public class Beach1CavFirstAttack : DoAction
    {
        // This is used to frame as much as the attack as possible.
        private bool m_bOnGoing;

        public Beach1CavFirstAttack()
            : base("CavGuard", UnitAction.Types.ATTACK, "Hero")
        {
        }

        public override void Enter()
        {
            base.Enter();
            m_bOnGoing = true;
        }
        /// <summary>
        /// m_bOnGoing is only cleared here and in Reset, so every Exit that follows Enter runs Skip
        /// before the base cleanup.
        /// </summary>
        public override void Exit(bool bIsLevelExiting)
        {
            if (m_bOnGoing)
            {
                Skip();
            }
            m_bOnGoing = false;
            base.Exit(bIsLevelExiting);
        }
        public override void Skip()
        {
            // We need to take this enemy out of the action, and hide the fact we are skipping to make people
            // think there was actually combat by moving them into an ATTACK animation and letting it
            // expire.
            Unit cavGuard = Actor.GetNamed(m_unitName) as Unit;
            Unit hero = Actor.GetNamed(m_targetName) as Unit;

            // We only undo this if we still control it.
            if (m_bOnGoing &&
                UnitActionManager.Instance.ScriptRemove(cavGuard))
            {

                if (cavGuard != null)
                {
                    AnimState state = cavGuard.AnimSM.GetCurrentState();
                    if (state != null)
                    {
                        cavGuard.AnimSM.EndState(state.Name);
                        cavGuard.AnimSM.GoToState(cavGuard.AnimSM.GetDefaultState().Name);
                    }
                }
                if (hero != null)
                {
                    AnimState state = hero.AnimSM.GetCurrentState();
                    if (state != null)
                    {
                        hero.AnimSM.EndState(state.Name);
                        hero.AnimSM.GoToState(hero.AnimSM.GetDefaultState().Name);
                    }
                }
            }

            // The damage runs whether or not the animation reset happened, but only on a unit
            // still at 6 or more health. Example: a hero at 8 drops to 6, while a hero already at
            // 5 is left alone. The same guard keeps a second Skip from hitting either unit twice
            // once it is below 6.
            if (hero != null &&
                hero.Health >= 6)
                hero.Damage(2, null, false);
            if (cavGuard != null &&
                cavGuard.Health >= 6)
                cavGuard.Damage(3, null, false);
        }

        public override void Restore()
        {
        }

        /// <summary>
        /// Clears the ongoing flag so a reset command will not run Skip on its next Exit unless
        /// Enter runs again.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            m_bOnGoing = false;
        }
    }

    /// <summary>
    /// Waits for the DeathByFalling message, but only counts it while the current player is a
    /// UnitOwner_Player.
    /// </summary>
    class WaitForEnemyDeathByFalling : WaitForMsg
    {
        public WaitForEnemyDeathByFalling()
            : base(Messages.DeathByFalling)
        {
        }

        public override void ReceiveMessage(Message message)
        {
            if (ScreenPlayLevel.GetPlayer() is UnitOwner_Player)
            {
                base.ReceiveMessage(message);
            }
        }
    }

    public class Script_Beach2 : MapScript
    {

        public Script_Beach2()
        {
        }
    }

    #endregion

    #region WALLS
    /// <summary>
    /// Tip about wall defense that shows the two enemy wall archers and their spirit wall above the
    /// tip overlay.
    /// </summary>
    public class TT_WallDefense : TBSTutorialTip
    {
        private Actor m_wallActor1;
        private Actor m_wallActor2;
        private int m_wallLayer;
        private SpiritWallManager m_mgr;
        public TT_WallDefense()
        {
            HighlightSelectedActor = false;
            HighlightTargetActor = false;
            AddText(AllResources.TT_WALLDEFENSE);
        }

        public override void Start()
        {
            // Clearing m_mgr first means Stop restores the wall's draw order only if this Start
            // actually captured it.
            m_mgr = null;
            m_wallActor1 = Actor.GetNamed("EnemyWallArcher1");
            if (m_wallActor1 != null)
            {
                Unit host = m_wallActor1 as Unit;
                if (host != null && host.GetOwner() != null)
                {
                    m_mgr = host.GetOwner().SpiritWallMgr;
                    if (m_mgr != null)
                    {
                        // Saves the wall manager's current draw order, then raises the wall to the
                        // "TutorialTip" draw order when that layer exists.
                        m_wallLayer = m_mgr.Layer.DrawOrder;
                        RenderLayer tipLayer = World.Instance.GetLayer("TutorialTip");
                        if (tipLayer != null)
                            m_mgr.UpdateLayer(tipLayer.DrawOrder);
                    }
                }
                AngelXNA.Infrastructure.World.Instance.UpdateLayer(m_wallActor1, "TutorialTip");
            }

            m_wallActor2 = Actor.GetNamed("EnemyWallArcher2");
            if (m_wallActor2 != null)
            {
                AngelXNA.Infrastructure.World.Instance.UpdateLayer(m_wallActor2, "TutorialTip");
            }
            // Layers are changed before the base Start, so the actors are already raised when the
            // tip first appears.
            base.Start();
        }

        /// <summary>
        /// Restores the wall to its saved draw order. The archers go to "Units" rather than to
        /// whatever layer they had before Start.
        /// </summary>
        public override void Stop()
        {
            if (m_mgr != null)
            {
                m_mgr.UpdateLayer(m_wallLayer);
                m_mgr = null;
            }

            if (m_wallActor1 != null)
            {
                AngelXNA.Infrastructure.World.Instance.UpdateLayer(m_wallActor1, "Units");
                m_wallActor1 = null;
            }

            if (m_wallActor2 != null)
            {
                AngelXNA.Infrastructure.World.Instance.UpdateLayer(m_wallActor2, "Units");
                m_wallActor2 = null;
            }
            base.Stop();
        }
    }
    /// <summary>
    /// Same layering as TT_WallDefense for the two enemy wall archers, showing the wall-blocking
    /// text instead.
    /// </summary>
    public class TT_WallBlocking : TBSTutorialTip
    {
        private Actor m_wallActor1;
        private Actor m_wallActor2;
        private int m_wallLayer;
        private SpiritWallManager m_mgr;
        public TT_WallBlocking()
        {
            HighlightSelectedActor = false;
            HighlightTargetActor = false;
            AddText(AllResources.TT_WALLBLOCKING);
        }

        public override void Start()
        {
            m_mgr = null;
            m_wallActor1 = Actor.GetNamed("EnemyWallArcher1");
            if (m_wallActor1 != null)
            {
                Unit host = m_wallActor1 as Unit;
                if (host != null && host.GetOwner() != null)
                {
                    m_mgr = host.GetOwner().SpiritWallMgr;
                    if (m_mgr != null)
                    {
                        m_wallLayer = m_mgr.Layer.DrawOrder;
                        RenderLayer tipLayer = World.Instance.GetLayer("TutorialTip");
                        if (tipLayer != null)
                            m_mgr.UpdateLayer(tipLayer.DrawOrder);
                    }
                }
                AngelXNA.Infrastructure.World.Instance.UpdateLayer(m_wallActor1, "TutorialTip");
            }

            m_wallActor2 = Actor.GetNamed("EnemyWallArcher2");
            if (m_wallActor2 != null)
            {
                AngelXNA.Infrastructure.World.Instance.UpdateLayer(m_wallActor2, "TutorialTip");
            }
            base.Start();
        }

        public override void Stop()
        {
            if (m_mgr != null)
            {
                m_mgr.UpdateLayer(m_wallLayer);
                m_mgr = null;
            }

            if (m_wallActor1 != null)
            {
                AngelXNA.Infrastructure.World.Instance.UpdateLayer(m_wallActor1, "Units");
                m_wallActor1 = null;
            }

            if (m_wallActor2 != null)
            {
                AngelXNA.Infrastructure.World.Instance.UpdateLayer(m_wallActor2, "Units");
                m_wallActor2 = null;
            }
            base.Stop();
        }
    }

    /// <summary>
    /// Tip about attacking from behind a wall, raising "TomTom", its owner's spirit wall and
    /// "Infantry" above the overlay while shown.
    /// </summary>
    public class TT_WallAttackFromBehind : TBSTutorialTip
    {
        private Actor m_wallActor1;
        private Actor m_wallActor2;
        private int m_wallLayer;
        private SpiritWallManager m_mgr;

        /// <summary>
        /// State shared between HasRequirements calls: whether the last check found enough units in
        /// the wall, and when that began.
        /// </summary>
        private bool m_bInWall;
        private float m_timeInWall;

        public TT_WallAttackFromBehind()
        {
            AddText(AllResources.TT_WALLATTACKFROMBEHIND);
        }

        public override void Start()
        {
            m_mgr = null;
            m_wallActor1 = Actor.GetNamed("TomTom");
            if (m_wallActor1 != null)
            {
                Unit host = m_wallActor1 as Unit;
                if (host != null && host.GetOwner() != null)
                {
                    m_mgr = host.GetOwner().SpiritWallMgr;
                    if (m_mgr != null)
                    {
                        m_wallLayer = m_mgr.Layer.DrawOrder;
                        RenderLayer tipLayer = World.Instance.GetLayer("TutorialTip");
                        if (tipLayer != null)
                            m_mgr.UpdateLayer(tipLayer.DrawOrder);
                    }
                }
                AngelXNA.Infrastructure.World.Instance.UpdateLayer(m_wallActor1, "TutorialTip");
            }

            m_wallActor2 = Actor.GetNamed("Infantry");
            if (m_wallActor2 != null)
            {
                AngelXNA.Infrastructure.World.Instance.UpdateLayer(m_wallActor2, "TutorialTip");
            }
            base.Start();
        }

        public override void Stop()
        {
            if (m_mgr != null)
            {
                m_mgr.UpdateLayer(m_wallLayer);
                m_mgr = null;
            }

            if (m_wallActor1 != null)
            {
                AngelXNA.Infrastructure.World.Instance.UpdateLayer(m_wallActor1, "Units");
                m_wallActor1 = null;
            }

            if (m_wallActor2 != null)
            {
                AngelXNA.Infrastructure.World.Instance.UpdateLayer(m_wallActor2, "Units");
                m_wallActor2 = null;
            }
            base.Stop();
        }

        /// <summary>
        /// Requires at least two of the player's units in the wall that are neither ranged nor
        /// shogun, held continuously for more than one second.
        /// </summary>
        public override bool HasRequirements()
        {
            bool bWasReady = m_bInWall;
            m_bInWall = false;

            UnitOwner player = ScreenPlayLevel.GetPlayer();

            if (player != null)
            {
                int numInWall = 0;

                for (int i = 0; i < player.AliveUnits.Count; ++i)
                {
                    Unit unit = player.AliveUnits[i];

                    if (unit.IsInWall &&
                        !unit.GetArchetype().m_bRangedAttack &&
                        !(unit.GetArchetype() is UnitArchetype_Shogun))
                    {
                        ++numInWall;

                        if (numInWall >= 2)
                        {
                            m_bInWall = true;
                        }

                    }

                }
            }

            // The start time is recorded only on the transition from not ready to ready. Example:
            // the second unit enters at 10.0, the check fails at 10.5 and passes at 11.2. If the
            // count drops below two, m_bInWall resets and the timer starts over on the next entry.
            if (!bWasReady && m_bInWall)
            {
                m_timeInWall = World.Instance.GetElapsedSeconds();
            }
            if (!m_bInWall)
                return false;
            else
                return (m_bInWall && World.Instance.GetElapsedSeconds() - m_timeInWall > 1.0f);
            
        }

        /// <summary>
        /// The tip closes once the selected unit is an archer in ACTION mode performing an ATTACK.
        /// </summary>
        public override bool HasPerformed()
        {
            Unit unit = ScreenPlayLevel.GetPlayerSelectedUnit();

            if (unit != null &&
                unit.GetArchetype() is UnitArchetype_Archer &&
                unit.GetMode() == Unit.Modes.ACTION &&
                unit.GetAction() == UnitAction.Types.ATTACK)
            {
                return true;
            }

            return false;
        }
    }
    #endregion

    #region Terrain/Unit
    /// <summary>
    /// Tip shown when the selected unit is standing on bamboo terrain.
    /// </summary>
    public class TT_TerrainBamboo : TBSTutorialTip
    {
        public TT_TerrainBamboo()
        {
            AddText(AllResources.TT_TERRAINBAMBOO);
        }

        public override bool HasRequirements()
        {
            Unit unit = ScreenPlayLevel.GetPlayerSelectedUnit();
            if (unit != null && unit.GetTerrainType() == Terrain.Types.BAMBOO)
                return true;
            return false;
        }
    }
    #endregion

    #region test
    /// <summary>
    /// Script command that waits until the given map-position player has the turn during
    /// ROUND_PLAY. That player must also have no unit selected, or a selected unit that is moving.
    /// </summary>
    public class WaitForPlayerTurn : Command
    {
        protected bool m_bDone;
        protected int m_mapPos;
        public WaitForPlayerTurn(int mapPos)
        {
            m_mapPos = mapPos;
        }
        public override void Enter()
        {
            m_bDone = false;
        }

        /// <summary>
        /// Once set, m_bDone stays true until Enter or a subclass clears it, so the condition only
        /// has to hold on one frame.
        /// </summary>
        public override void Update(float dt)
        {
            UnitOwner player = Util.GetPlayerByMapPos(m_mapPos);
            ScreenPlayLevel screenLevel = AngelXNA.Infrastructure.World.Instance.GameManager.GetCurrentScreen() as ScreenPlayLevel;
            if (player != null && screenLevel != null &&
                screenLevel.GetCurrentPlayer() == player &&
                screenLevel.GetMode() == ScreenPlayLevel.Mode.ROUND_PLAY)
            {
                if (player.GetSelectedUnit() == null || player.GetSelectedUnit().GetMode() == Unit.Modes.MOVING)
                    m_bDone = true;
            }
        }

        public override bool IsComplete()
        {
            return m_bDone;
        }
    }
    /// <summary>
    /// Same turn condition as WaitForPlayerTurn, but it is evaluated fresh on every IsComplete call
    /// and never latched.
    /// </summary>
    public class WaitForPlayerTurnLive : Command
    {
        protected int m_mapPos;
        public WaitForPlayerTurnLive(int mapPos)
        {
            m_mapPos = mapPos;
        }

        public override bool DisallowCaching { get { return true; } }

        public override bool IsComplete()
        {
            UnitOwner player = Util.GetPlayerByMapPos(m_mapPos);
            ScreenPlayLevel screenLevel = AngelXNA.Infrastructure.World.Instance.GameManager.GetCurrentScreen() as ScreenPlayLevel;
            if (player != null && screenLevel != null &&
                screenLevel.GetCurrentPlayer() == player &&
                screenLevel.GetMode() == ScreenPlayLevel.Mode.ROUND_PLAY)
            {
                if (player.GetSelectedUnit() == null || player.GetSelectedUnit().GetMode() == Unit.Modes.MOVING)
                    return true;
            }
            return false;
        }
    }
    /// <summary>
    /// Waits for the human player's turn as its base does, but only finishes when some opponent has
    /// a dead unit whose skull is still unconsumed.
    /// </summary>
    public class WaitForPlayerTurnAndEnemySkull : WaitForPlayerTurn
    {
        public WaitForPlayerTurnAndEnemySkull()
            : base(0)//human player
        {
        }
        public override void Update(float dt)
        {
            base.Update(dt);
            if (m_bDone)
            {
                // The base result is cleared and set again only if an unconsumed skull is found.
                // Because the base Update sets m_bDone on every frame the turn condition holds,
                // the skull check reruns each frame.
                m_bDone = false;
                UnitOwner player = ScreenPlayLevel.GetPlayer() as UnitOwner_Player;
                if (player == null)
                    player = Util.GetPlayerByMapPos(0);
                // With no player to inspect, the command completes rather than waiting forever.
                if (player == null)
                {
                    m_bDone = true;
                    return;
                }
                // The outer loop stops as soon as a skull is found, and the inner break ends the
                // scan of that opponent's dead units.
                for (int i = 0; i < player.Opponents.Count && !m_bDone; i++)
                {
                    for (int j = 0; j < player.Opponents[i].DeadUnits.Count; j++)
                    {
                        if (!player.Opponents[i].DeadUnits[j].SkullConsumed)
                        {
                            m_bDone = true;
                            break;
                        }
                    }
                }
            }
        }
    }
    #endregion
}
