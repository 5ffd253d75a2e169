/*
 * Enemy-targeting spell costing 50 rice that plays Taunt on the caster, attaches a taunt effect to
 * the target and shows a poof over it. The poof actor is class-wide and created by the first
 * constructor run outside the editor. PlaySpawnFX shows the poof, and IsSpawnFXPlaying drives
 * IsComplete. Exit's StopSpawnFX takes it back out of the world and disables it.
 */
using Microsoft.Xna.Framework;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;

namespace TBS
{
    public class UnitAction_Taunt : UnitAction
    {
        public const int RICE_COST = 50;

        public override UnitAction.Targets TargetType
        {
            get
            {
                return UnitAction.Targets.ENEMIES_ALIVE;
            }
        }

        public UnitAction_Taunt()
            : base()
        {
            m_type = UnitAction.Types.TAUNT;
            m_name = TBS.Properties.AllResources.ACTION_TAUNT;
            m_desc = TBS.Properties.AllResources.DLG_SPELLINFO_TAUNT;
            m_actionCost = 1;
            m_riceCost = RICE_COST;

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
            if (TargetUnit != null)
            {
                // Without a target, neither the poof nor the effect starts, but the caster still
                // spends an action, plays Taunt and triggers the sound.
                PlaySpawnFX(TargetUnit.Position, Instigator.GetOwner().TeamColor);
                UnitFX.AddEffect(TargetUnit, new UnitFX_Taunt(TargetUnit));
            }

            Instigator.ActionCount++;
            Instigator.PlayAnim("Taunt", false);
            AngelXNA.Infrastructure.World.Instance.SoundManager.PlayInGameSound("Spell_Tanuki_Taunt", Instigator);
        }

        protected override void Exit()
        {
            Instigator.ActionStop(ActionType);
            StopSpawnFX();
        }

        public override bool IsFailed()
        {
            return false;
        }

        public override bool IsComplete()
        {
            return (!IsSpawnFXPlaying());
        }

        public override bool IsTargetValid(Unit instigator, ITargetable target)
        {
            return (target != null);
        }

        /// <summary>
        /// Returns at once in the editor, where no actor exists. Otherwise it moves the poof to
        /// pos, tints it with the Oni colour and plays Summoned Unit once on the Flames layer.
        /// </summary>
        public static void PlaySpawnFX(Vector2 pos, UnitArchetype.TeamColor team)
        {
            if (s_fxActor == null)
                return;

            s_fxActor.Enabled = true;
            s_fxActor.Position = pos;
            Shrine.TintPoof(s_fxActor, UnitArchetype.TeamColor.Oni);
            s_fxActor.PlayAnim("Summoned Unit", false);
            World.Instance.Add(s_fxActor, "Flames");
        }

        public static void StopSpawnFX()
        {
            if (s_fxActor != null)
            {
                World.Instance.Remove(s_fxActor);
                s_fxActor.Enabled = false;
            }
        }

        public static bool IsSpawnFXPlaying()
        {
            // False once the poof is disabled or its one-shot animation has ended, so IsComplete
            // then succeeds.
            return (s_fxActor != null && s_fxActor.Enabled && s_fxActor.SpriteObject.IsPlaying);
        }


        private static SpriteActor s_fxActor;
    }
}
