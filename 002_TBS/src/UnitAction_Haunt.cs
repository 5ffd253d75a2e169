/*
 * Moves the caster in a straight line to a building's haunt point at a fixed speed, with its
 * physics suspended. On arrival it starts haunting, which uses up the caster's remaining actions.
 * Enter suspends physics, Update steps the position until it arrives, and Exit resumes physics.
 * Completion is the flag set on arrival.
 */
using Microsoft.Xna.Framework;
using AngelXNA.Actors;

namespace TBS
{
    public class UnitAction_Haunt : UnitAction
    {
        /// <summary>
        /// Units per second. A local AI caster in fast mode moves at three times this, 45.
        /// </summary>
        private static readonly float MOVE_SPEED = 15;

        public UnitAction_Haunt()
        {
            m_type = UnitAction.Types.HAUNT;
            m_name = Properties.AllResources.ACTION_HAUNT;
            m_desc = Properties.AllResources.DLG_SPELLINFO_HAUNT;
            m_actionCost = 1;
        }

        public override UnitAction.Targets TargetType { get { return UnitAction.Targets.BUILDINGS; } }

        public override bool NeedsGleam { get { return true; } }

        /// <summary>
        /// Framing is on while an async script runs, or when the caster moves at normal speed.
        /// </summary>
        public override bool FrameActors
        {
            get 
            {
                if (ScreenPlayLevel.IsAsyncGame && ScreenPlayLevel.IsRunningAsyncScript)
                    return true;

                return GetMoveSpeed() == MOVE_SPEED;
            }
        }

        private bool m_bComplete;
        protected override void Enter()
        {
            m_bComplete = false;

            Instigator.SuspendPhysics();
        }

        protected override void Update(float dt)
        {
            if (m_bComplete || TargetBuilding == null)
                return;

            Vector2 diff = TargetBuilding.GetHauntPosition() - (Instigator.Position + Instigator.CollisionOffset);
            // Example: with 10 units left, speed 15 and dt 1/60, moveDist is 0.25, so diff is
            // scaled by 0.25 / 10.
            float curDist = diff.Length(), moveDist = GetMoveSpeed() * dt;
            bool instaHaunt = ScreenPlayLevel.IsStartingRound && ScreenPlayLevel.IsSaveGame;
            // During the starting round of a saved game the caster haunts at once. The scaling
            // below is then skipped, so the caster jumps the whole remaining distance.
            if (curDist <= moveDist || instaHaunt)
            {
                Haunt();
                m_bComplete = true;
            }
            if (!instaHaunt && moveDist < curDist && curDist > 0)
                diff *= moveDist / curDist;

            ((Actor)Instigator).Position += diff;
            // Moves the body along with the suspended actor, offset by the collision offset.
            Instigator.Body.Position = Instigator.Position + Instigator.CollisionOffset;
        }

        protected override void Exit()
        {
            Instigator.ResumePhysics();
            Instigator.ActionStop(UnitAction.Types.HAUNT);
        }

        public override bool IsFailed()
        {
            return TargetBuilding == null;
        }

        public override bool IsComplete()
        {
            return m_bComplete;
        }

        private void Haunt()
        {
            if (TargetBuilding != null)
            {
                TargetBuilding.StartHaunting(Instigator);

                Instigator.AnimSM.GoToState("haunt");

                // Sets the action count to the per-round limit, which ends the caster's actions
                // for the round.
                Instigator.ActionCount = Instigator.ActionsPerRound;
                Instigator.CompleteMove(); // make sure we've been smoothed!
            }
        }

        public override bool IsValid(Unit u)
        {
            return base.IsValid(u) && !u.GetOwner().HauntDisabled;
        }

        public override bool IsTargetValid(Unit instigator, ITargetable target)
        {
            BuildingHauntable tgt = target as BuildingHauntable;
            // Only a hauntable building qualifies, and only when it is empty or already held by
            // this caster.
            return tgt != null && (tgt.Occupier == null || tgt.Occupier == instigator);
        }

        private float GetMoveSpeed()
        {
            if (Instigator.GetOwner() is UnitOwner_AI && !Instigator.IsRemote && Instigator.ShouldUseFastSpeed())
                return MOVE_SPEED * 3;
            return MOVE_SPEED;
        }
    }
}
