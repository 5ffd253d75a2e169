/*
 * Supplies script commands and tutorial tips built around the crow-monk unit and a moving spirit
 * actor. The wait commands poll game state in IsComplete: a player crow being present, the crow
 * being selected and executing an order, or a count of falling deaths caused by a crow monk.
 * SpiritMoveToHero starts a timed move in Enter and mirrors the sprite toward its direction of
 * travel. The two gust tips become eligible whenever the player's selected unit is a crow monk.
 */
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.Messaging;
using AngelXNA.UI;
using Microsoft.Xna.Framework;
using TBS;
using TBS.ScriptCommands;

namespace TBS {
    /// <summary>
    /// complete when the player has a crow and the start of the turn is over
    /// </summary>
    public class WaitForCrow : Command {
        public override bool IsComplete() {
            // Also waits out the start-of-turn sequence, so the command cannot complete during a
            // start turn even with a crow present.
            return (Util.FindPlayerCrow() != null && !DelegateSequencer.IsInStartTurn());
        }
    }

    /// <summary>
    /// complete when the player's selected unit is the crow and it is executing an order
    /// </summary>
    public class WaitForCrowPlayerActivated : Command {
        public override bool IsComplete() {
            Actor crow = Util.FindPlayerCrow();
            if (crow != null) {
                Unit unit = ScreenPlayLevel.GetPlayerSelectedUnit();
                if (unit == crow) {
                    // Being selected is not enough; the crow must already be carrying out an
                    // order.
                    return unit.IsExecutingOrder;
                }
            }

            return false;
        }
    }

    public class SpiritMoveToHero : Command {
        Vector2 m_offset;
        string m_moveActor;
        Actor m_spirit;

        public SpiritMoveToHero( string moveActor, Vector2 offset ) {
            m_offset = offset;
            m_moveActor = moveActor;
        }

        public override void Enter() {
            // The actor is looked up by name when the command starts, not when it is constructed.
            m_spirit   = Actor.GetNamed( m_moveActor );
            Actor hero =  Actor.GetNamed("Hero");

            if (m_spirit != null && hero != null) {

                Vector2 endPos   = hero.Position + m_offset;
                // Duration scales with distance so the speed stays at 14 units per unit of
                // duration. A spirit 28 units away takes 2.0.
                float duration = (m_spirit.Position - endPos).Length() / 14.0f;
                m_spirit.MoveTo(endPos, duration, true);

                // flip everything in sight if we need to (kind of a hack to just make it a character animation)
                Vector2 size;
                // The sign of Size.X mirrors the sprite. Moving right forces it negative and
                // moving left forces it positive, and each branch writes only when the sign is
                // wrong.
                if (endPos.X > m_spirit.Position.X) {
                    size = m_spirit.Size;
                    if (size.X > 0) {
                        size.X = -size.X;
                        m_spirit.Size = size;
                    }
                }
                else {
                    size = m_spirit.Size;
                    if (size.X < 0) {
                        size.X = -size.X;
                        m_spirit.Size = size;
                    }
                }
            }
        }

        public override bool IsComplete() {
            // Completes immediately when the named actor was missing; otherwise it completes when
            // the move ends.
            return (m_spirit == null)  ||  !m_spirit.InMoveTo();
        }

        public override void Exit(bool bIsLevelExiting) {
            m_spirit = null;
        }
    }


    public class CrowGustTip1  : TBSTutorialTip  {

        // ---------------------------------------------------------------------
        public CrowGustTip1() {
            AddText(Properties.AllResources.TT_CROWTIP1);
            RequireButtonPress = true;
            DisableScreen = true;
            HighlightSelectedActor = true;

            // PostPerformDisplayDuration of zero sets no extra display time once the tip has been
            // performed.
            m_hasRequirementsDuration = 1.0f; // have to wait at least a second for gust to be available
            PostPerformDisplayDuration = 0.0f;
        }

        // ---------------------------------------------------------------------
        public override bool HasRequirements() {
            Unit unit = ScreenPlayLevel.GetPlayerSelectedUnit();
            if (unit != null  &&  unit.GetArchetype() is UnitArchetype_CrowMonk) {
                return true;
            }
            return false;
        }
    }
    public class CrowGustTip2 : TBSTutorialTip {


        // ---------------------------------------------------------------------
        // tip that instructs on how to make the crow gust fall order

        public CrowGustTip2() {
            AddText(Properties.AllResources.TT_CROWTIP2);
            RequireButtonPress = true;
            DisableScreen = true;
            HighlightSelectedActor = true;
        }

        // ---------------------------------------------------------------------
        public override bool HasRequirements() {
            // Same requirement as CrowGustTip1, so ordering between the two is left to whoever
            // registers them.
            Unit unit = ScreenPlayLevel.GetPlayerSelectedUnit();
            if (unit != null  &&  unit.GetArchetype() is UnitArchetype_CrowMonk) {
                return true;
            }
            return false;
        }
    }

    class WaitForCrowGustDeath : WaitForMsg {
        public WaitForCrowGustDeath() : base(Messages.DeathByFalling) {
        }

        public override void ReceiveMessage(Message message) {
            // Ignores any other message name delivered to this listener.
            if (message.Name != m_msgName) {
                return;
            }

            Unit victim = message.Sender as Unit;
            if (victim == null) {
                return;
            }

            // Only deaths whose KilledByActor is a crow-monk unit raise m_count. Senders that are
            // not units are skipped.
            Unit killer = victim.KilledByActor as Unit;
            if (killer != null  &&  killer.GetArchetype() is UnitArchetype_CrowMonk) {
                m_count++;
            }
        }

        public override bool IsComplete() {
            // Also waits until UnitActionManager has no actions, so the command does not end while
            // unit actions are still queued.
            return base.IsComplete()  &&  !UnitActionManager.Instance.HasActions();
        }
    }
}
