using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.Level;
using Microsoft.Xna.Framework;
using TBS.ScriptCommands;

namespace TBS
{
    /// <summary>
    /// Script command that wakes the general of the player at m_mapPos; how much help the player
    /// gets depends on the awaken purpose.
    /// </summary>
    public class AwakenGeneral : InstantCommand
    {
        private int m_mapPos;                             // the owner's board position
        private Unit.AwakenPurpose m_purpose;
        private UnitAction m_awakenAction = null;
        private bool m_bPlayFXManually = false;

        public AwakenGeneral(int mapPos, Unit.AwakenPurpose purposeType)
        {
            m_mapPos = mapPos;
            m_purpose = purposeType;
        }

        public override void Enter()
        {
            // Cleared on every Enter because the same command object can be entered again, as
            // Beach2_WaitForEatSkull does.
            m_awakenAction = null;
            m_bPlayFXManually = false;

            UnitOwner player = Util.GetPlayerByMapPos(m_mapPos);
            if (player != null && player.General != null)
            {
                // If it is a pure script call to wake up, no freebies allowed, like letting the
                // player select the shogun or pre-selecting the shogun action menu.
                if (m_purpose == Unit.AwakenPurpose.STORY_EAT_SKULL)
                {
                    player.General.ActivateShogun(m_purpose);
                    return;
                }

                // not optional tutorial, allowed more freebies
                if (m_purpose == Unit.AwakenPurpose.NORMAL ||
                      m_purpose == Unit.AwakenPurpose.AI_SCRIPT)
                {
                    // General is already awake, don't do anything.
                    if (player.General.IsAwakenedShogun())
                    {
                        return;
                    }
                }

                // The script's presumption should trump the player's decision
                if (m_purpose == Unit.AwakenPurpose.AI_SCRIPT)
                {
                    player.General.ActivateShogun(m_purpose);
                    World.Instance.SoundManager.PlayInGameSound("2D_Shogun_Awaken", this);

                    m_bPlayFXManually = true;   // no action to play the FX off of
                    UnitAction_AwakenShogun.StartLightning(player.General);
                }
                else
                {
                    // would be nice to preserve awakened state, just manipulate
                    // action count so that spending an action point makes sense.
                    if (player.General.ActionCount >= player.General.ActionsPerRound)
                    {
                        player.General.ActionCount = player.General.ActionsPerRound - 1;
                    }

                    // If player is in the middle of executing an order and selected the general,
                    // make sure the units get a chance to finish before pulling general out of exec.
                    Unit u = player.GetSelectedUnit();
                    if (u != null && u.IsExecutingOrder)
                    {
                        // The general's own running order is left alone here; only another unit's
                        // order is stopped so it does not clash with the new selection.
                        if (u != player.General)
                        {
                            u.OrderExecuteStop();
                        }
                    }

                    // Pretend the player selected the general for this unit and ask for the order prompt
                    SelectedActor.Instance.SetSelection(player.General, true);

                    TerritoryMap map = Map.Instance.CurrentPage as TerritoryMap;
                    if (map != null)
                    {
                        // Shogun already marked active for this seat: issue and run the general's
                        // orders at once instead of playing the awaken action.
                        if (map.PlayerShogunActive[player.MapPlacement] == true)
                        {
                            if (!player.General.IsExecutingOrder)
                            {
                                ScreenPlayLevel.IssueOrders(player.General);
                                player.General.OrderExecuteStart();
                            }
                        }
                        else
                        {
                            m_awakenAction = player.General.GetAction(UnitAction.Types.AWAKEN_SHOGUN);
                            if (m_awakenAction != null)
                            {
                                // Skips the confirm step so the scripted awaken plays without
                                // waiting for the player.
                                UnitAction_AwakenShogun.DisableConfirmation = true;

                                m_awakenAction.Instigator = player.General;
                                m_awakenAction.DoEnter();
                                // A zero-length first update starts the action right away; later
                                // frames are driven from Update.
                                m_awakenAction.DoUpdate(0);
                            }
                        }
                    }
                }
            }
        }

        public override bool IsComplete()
        {
            // We could be playing the lightning for the script and we're not operating through a UnitAction.
            if (m_bPlayFXManually)
            {
                // The AI_SCRIPT path has no action to wait on, so completion follows the lightning
                // sprite finishing.
                return !UnitAction_AwakenShogun.s_fxActor.SpriteObject.IsPlaying;
            }

            return (m_awakenAction == null || m_awakenAction.IsComplete());
        }

        public override void Update(float dt)
        {
            // If general is hopping, keep updating that
            if (m_awakenAction != null)
            {
                m_awakenAction.DoUpdate(dt);
            }
        }

        public override void Exit(bool bIsLevelExiting)
        {
            if (m_bPlayFXManually)
            {
                UnitAction_AwakenShogun.StopLightning();
            }

            if (m_awakenAction != null)
            {
                m_awakenAction.DoExit();
                m_awakenAction = null;
            }

            // cancel pending orders in case they actually invoked the action, 
            // cancel state will make it not play.
            UnitOwner player = Util.GetPlayerByMapPos(m_mapPos);
            if (player != null)
            {
                // Runs even when the action finished, so orders the action queued are cancelled
                // and do not replay.
                ScreenPlayLevel.CancelOrders(player.General);
            }
        }

        public override void Restore()
        {
        }
    }

    /// <summary>
    /// Script command that stops any running order of the general, puts the shogun to sleep and
    /// optionally heals him.
    /// </summary>
    public class PutGeneralAsleep : InstantCommand
    {
        private int m_mapPos;                             // the owner's board position
        private bool m_bHeal = false;

        public PutGeneralAsleep(int mapPos)
            : this(mapPos, false)
        {
        }

        public PutGeneralAsleep(int mapPos, bool bHeal)
        {
            m_mapPos = mapPos;
            m_bHeal = bHeal;
        }

        public override void Enter()
        {
            UnitOwner player = Util.GetPlayerByMapPos(m_mapPos);
            if (player != null && player.General != null)
            {
                if (player.General.IsExecutingOrder)
                {
                    // The order is stopped before deactivating so the general is not left
                    // mid-order while asleep.
                    player.General.OrderExecuteStop();
                }

                player.General.DeactivateShogun();

                if (m_bHeal)
                {
                    player.General.HealShogun(player.General);
                }
            }
        }

        public override void Restore()
        {
        }
    }

    /// <summary>
    /// Moves an actor in a gravity arc toward a target, covering m_pctDist of the distance; find
    /// delegates take precedence over names.
    /// </summary>
    class ActorHop : Command
    {
        static readonly float GRAVITY = -80;
        static readonly float SPEED = 15;

        Util.FindActor m_findHopperFunc;
        Util.FindActor m_findTargetFunc;

        string m_hopperName;
        string m_targetName;

        Actor m_hopper;
        Actor m_target;
        float m_pctDist;

        Vector2 m_velToTarget;
        float m_gravityYVel;
        float m_goalYVel;

        public ActorHop(Util.FindActor hopper, Util.FindActor target, float percentageToTarget)
        {
            m_findHopperFunc = hopper;
            m_findTargetFunc = target;
            m_pctDist = percentageToTarget;
        }

        public ActorHop(string hopperName, string targetName, float percentageToTarget = 1.0f)
        {
            m_hopperName = hopperName;
            m_targetName = targetName;
            m_pctDist = percentageToTarget;
        }

        public override void Enter()
        {
            if (m_findHopperFunc != null)
            {
                m_hopper = m_findHopperFunc();
            }
            else if (!string.IsNullOrEmpty(m_hopperName))
            {
                m_hopper = Actor.GetNamed(m_hopperName);
            }

            if (m_findTargetFunc != null)
            {
                m_target = m_findTargetFunc();
            }
            else if (!string.IsNullOrEmpty(m_targetName))
            {
                m_target = Actor.GetNamed(m_targetName);
            }

            if (m_target != null && m_hopper != null)
            {
                // Even if the Unit is dead, the game code has already started removing
                // the bounding surface so we're not colliding with things anymore so
                // we don't need to suspend physics.  It'll show the skull floating around
                // for a little while after the hop so we can't destroy the skull yet.
                Unit u = m_hopper as Unit;
                if (u != null && !u.IsDead())
                {
                    u.SuspendPhysics();
                }

                Vector2 posFromTarget = m_target.Position - m_hopper.Position;
                float distToTarget = posFromTarget.Length();
                Vector2 distVecToTarget = posFromTarget * m_pctDist;
                float targetLen = distVecToTarget.Length();

                // Time to make it to the target
                float t = targetLen / SPEED;
                // A zero distance or zero percentage gives t of 0; no velocity is set and
                // IsComplete is true at once.
                if (t > 0)
                {
                    m_velToTarget = distVecToTarget / t;

                    // Start with an upward speed that gravity cancels out halfway through the hop.
                    m_gravityYVel = -GRAVITY * (t * 0.5f);
                    m_goalYVel = -m_gravityYVel;
                }
            }
        }

        public override bool IsComplete()
        {
            // The hop ends when gravity has turned the upward speed into the equal downward speed,
            // the landing point of the arc.
            return (m_hopper == null || m_target == null || m_gravityYVel <= m_goalYVel);
        }

        public override void Update(float dt)
        {
            base.Update(dt);

            if (m_target != null && m_hopper != null)
            {
                // Update gravity
                m_gravityYVel += GRAVITY * dt;

                // Move
                Vector2 vel = new Vector2(m_velToTarget.X, m_velToTarget.Y + m_gravityYVel);
                m_hopper.Position += vel * dt;

                // If Unit has been removed, keep skull glued to the hop
                Unit u = m_hopper as Unit;
                if (u != null && u.IsDead())
                {
                    Skull s = Skull.Find(u);
                    if (s != null)
                    {
                        s.Position = m_hopper.Position;
                    }
                }
            }
        }

        public override void Exit(bool bIsLevelExiting)
        {
            Unit u = m_hopper as Unit;
            if (u != null && !u.IsDead())
            {
                // Physics was only suspended for a living unit, so it is only resumed under the
                // same check.
                u.ResumePhysics();
            }
            Reset();
        }

        public override void Reset()
        {
            m_hopper = null;
            m_target = null;
        }
    }
}
