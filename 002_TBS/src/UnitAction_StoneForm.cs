/*
 * Ally-targeting spell costing 100 rice that attaches a stone-form effect to the target and shows
 * a team-tinted poof there. One poof actor is shared by every instance of this class. The first
 * constructor run outside the editor loads it disabled, and Enter enables it and adds it to the
 * world. IsComplete waits for its animation to stop, and Exit removes and disables it.
 */
using Microsoft.Xna.Framework;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;

namespace TBS
{
   public class UnitAction_StoneForm : UnitAction
    {
        public const int RICE_COST = 100;

        public override UnitAction.Targets TargetType
        {
            get
            {
                return UnitAction.Targets.ALLIES_ALIVE;
            }
        }

        public UnitAction_StoneForm()
            : base()
        {
            m_type = UnitAction.Types.STONE_FORM;
            m_name = TBS.Properties.AllResources.ACTION_STONE_FORM;
            m_desc = TBS.Properties.AllResources.DLG_SPELLINFO_STONE_FORM;
            m_actionCost = 1;
            m_riceCost = RICE_COST;

            // In the editor no poof is created. The FX methods then find null and do nothing, and
            // IsComplete returns true at once.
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
                UnitFX.AddEffect(TargetUnit, new UnitFX_StoneForm(TargetUnit));
            }

            if (s_fxActor != null)
            {
                s_fxActor.Enabled = true;
                s_fxActor.Position = TargetUnit.Position;
                // The poof takes the caster's team colour and plays Summoned Unit once on the
                // Flames layer.
                Shrine.TintPoof(s_fxActor, Instigator.GetOwner().TeamColor);
                s_fxActor.PlayAnim("Summoned Unit", false);
                World.Instance.Add(s_fxActor, "Flames");
            }
            
            Instigator.ActionCount++;
            Instigator.PlayAnim("Magic", false);
            AngelXNA.Infrastructure.World.Instance.SoundManager.PlayInGameSound("Spell_Tanuki_Stoneskin", Instigator);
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
            // Goes false once Exit has disabled the actor or its one-shot animation has ended, and
            // that is what lets IsComplete succeed.
            return (s_fxActor != null && s_fxActor.Enabled && s_fxActor.SpriteObject.IsPlaying);
        }


        private static SpriteActor s_fxActor;
    }
}
