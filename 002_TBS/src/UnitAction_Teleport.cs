/*
 * Spell that swaps positions between the caster and any alive unit. Enter starts the caster's
 * backflip intro and a teleport poof over the target. Update waits for the intro to end and then
 * calls Teleport, which swaps positions, bodies, buildings and terrain and plays the outro. The
 * action completes once the swap has run and IsSpawnFXPlaying goes false. Exit restores what Enter
 * suspended.
 */
using Microsoft.Xna.Framework;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;

namespace TBS
{
    public class UnitAction_Teleport : UnitAction
    {
        public override UnitAction.Targets TargetType
        {
            get
            {
                return UnitAction.Targets.UNITS_ALIVE;
            }
        }

        public UnitAction_Teleport()
            : base()
        {
            m_type = UnitAction.Types.TELEPORT;
            m_name = TBS.Properties.AllResources.ACTION_TELEPORT;
            m_desc = TBS.Properties.AllResources.DLG_SPELLINFO_TELEPORT;
            m_actionCost = 1;

            if (!AngelXNA.Infrastructure.World.Instance.IsEditor)
            {
                if (s_fxActor == null)
                {
                    s_fxActor = new SpriteActor();
                    s_fxActor.Enabled = false;
                    s_fxActor.ContentSlot = 0;
                    s_fxActor.LoadASEFile("Anims/EFX/new_poof.ase", true);
                }
            }
        }

        protected override void Enter()
        {
            m_bTeleported = false;
            // Null instigator or target marks the action failed, but the calls below still
            // dereference the instigator.
            m_bFailed = (Instigator == null || TargetUnit == null);
            // Remote movement stays blocked and the move-radius joints stay removed for the whole
            // action; Exit undoes both.
            Instigator.BlockRemoteMovement(true);
            Instigator.PlayAnim("TeleportBackflip_intro", false);
            Instigator.RemoveMoveRadiusJoints();

            if (s_fxActor != null && TargetUnit != null)
            {
                s_fxActor.Enabled = true;
                s_fxActor.Position = TargetUnit.Position;
                Shrine.TintPoof(s_fxActor, Instigator.GetOwner().TeamColor);
                s_fxActor.PlayAnim("Teleport", false);
                World.Instance.Add(s_fxActor, "Flames");
            }

            World.Instance.SoundManager.PlayInGameSound("Spell_Fox_Heal", Instigator);
        }

        protected override void Update(float dt)
        {
            base.Update(dt);

            // The swap needs the intro to be the current animation and its sprite to have stopped
            // playing. Teleport sets m_bTeleported first, so this fires once.
            if (!m_bTeleported && Instigator != null &&
                Instigator.SpriteObject != null && Instigator.IsPlayingAnim("TeleportBackflip_intro") && !Instigator.SpriteObject.IsPlaying)
            {
                Teleport();
            }
        }

        protected override void Exit()
        {
            Instigator.AddMoveRadiusJoints();
            Instigator.ActionStop(ActionType);
            Instigator.BlockRemoteMovement(false);

            StopSpawnFX();
        }

        private void Teleport()
        {
            // Setting the flag before the null check and the try block keeps Update from retrying
            // and lets IsComplete succeed even when the swap returns early or throws.
            m_bTeleported = true;

            if (Instigator == null || TargetUnit == null)
                return;

            try
            {
                if (TargetUnit.HauntingBuilding != null)
                {
                    TargetUnit.HauntingBuilding.CancelHaunting();
                    TargetUnit.ClearBuilding();
                    TargetUnit.ActionStop(UnitAction.Types.HAUNT);
                    if (TargetUnit.AnimSM != null)
                        TargetUnit.AnimSM.GoToState(TargetUnit.AnimSM.GetDefaultState().Name);
                }

                Instigator.ActionCount++;    // don't let teleported unit take any more turns this round
                TargetUnit.CommitMovement();
                Instigator.CommitMovement();
                TargetUnit.AvoidUnitStop();

                // The target's position is saved first because the next call overwrites it. A
                // caster at (10, 0) and a target at (50, 20) end at (50, 20) and (10, 0).
                Vector2 myPos = TargetUnit.Position;
                TeleportUnit(TargetUnit, Instigator.Position);
                TeleportUnit(Instigator, myPos);

                TargetUnit.StartMovePosition = TargetUnit.Position;
                Instigator.StartMovePosition = Instigator.Position;

                // Building occupancy is swapped before terrain types are refreshed, so each unit
                // evaluates terrain with its new building.
                Building oldInsideBuilding = Instigator.InsideBuilding;
                Instigator.InsideBuilding = TargetUnit.InsideBuilding;
                TargetUnit.InsideBuilding = oldInsideBuilding;
                Instigator.RefreshTerrainType();
                TargetUnit.RefreshTerrainType();

                // Each owner's spirit-wall manager is updated with a GameTime carrying zero times,
                // and then its physics is forced to refresh at once.
                TargetUnit.GetOwner().SpiritWallMgr.Update(s_updateTime);
                Instigator.GetOwner().SpiritWallMgr.Update(s_updateTime);
                TargetUnit.GetOwner().SpiritWallMgr.ForceUpdatePhysics();
                Instigator.GetOwner().SpiritWallMgr.ForceUpdatePhysics();

                Instigator.PlayAnim("TeleportBackflip_outro", false);
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Moves the actor, its body, its avoid-sensor body and any attached skull to destPos. Each
        /// body first jumps to the phantom spot and is then placed at destPos plus the default
        /// collision offset without contacts. For destPos (100, 50) the phantom spot is (1100,
        /// 1050).
        /// </summary>
        private void TeleportUnit(Unit unit, Vector2 destPos)
        {
            if (unit == null)
                return;

            Vector2 phantomLoc = destPos + (Vector2.One * 1000.0f);  // Spawn phantom body away from board until position correctly moved
            Vector2 destOffset = destPos + Unit.DEFAULT_COLLISION_OFFSET;

            unit.AIStop();
            unit.Position = destPos;
            if (unit.Body != null)
            {
                unit.Body.Position = phantomLoc;
                unit.Body.SetTransformIgnoreContacts(ref destOffset, 0.0f);
            }
            if (unit.AvoidSensorBody != null)
            {
                unit.AvoidSensorBody.Position = phantomLoc;
                unit.AvoidSensorBody.SetTransformIgnoreContacts(ref destOffset, 0.0f);
            }

            Skull attachedSkull = Skull.Find(unit);
            if (attachedSkull != null)
            {
                attachedSkull.Position = destPos;
                if (attachedSkull.Body != null)
                {
                    attachedSkull.Body.Position = phantomLoc;
                    attachedSkull.Body.SetTransformIgnoreContacts(ref destOffset, 0.0f);
                }
            }
        }

        public override bool IsFailed()
        {
            return m_bFailed;
        }

        public override bool IsComplete()
        {
            return (m_bTeleported && !IsSpawnFXPlaying());
        }

        public override bool IsTargetValid(Unit instigator, ITargetable target)
        {
            return (target != null);
        }

        public static void StopSpawnFX()
        {
            if (s_fxActor != null)
            {
                World.Instance.Remove(s_fxActor);
                s_fxActor.Enabled = false;
            }
        }

        /// <summary>
        /// Unlike the Stone Form and Taunt versions, this is an instance method because it reads
        /// the caster. It is true only while the poof is enabled and playing and the caster is on
        /// the backflip intro or outro.
        /// </summary>
        public bool IsSpawnFXPlaying()
        {
            return (s_fxActor != null && s_fxActor.Enabled && s_fxActor.SpriteObject.IsPlaying &&
                Instigator != null && (Instigator.IsPlayingAnim("TeleportBackflip_intro") || Instigator.IsPlayingAnim("TeleportBackflip_outro")));
        }


        private static SpriteActor s_fxActor;
        /// <summary>
        /// A freshly constructed GameTime, passed only to the spirit-wall updates.
        /// </summary>
        private static GameTime s_updateTime = new GameTime();
        private bool m_bTeleported;
        private bool m_bFailed;
    }
}
