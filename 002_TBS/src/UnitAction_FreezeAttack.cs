/*
 * Attack that also freezes. At the damage point of the instigator's own strike, a living target
 * that is not falling and has no bind effect is marked frozen, given a bind effect and accompanied
 * by a sound.
 */
using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.Level;

namespace TBS
{
	public class UnitAction_FreezeAttack : UnitAction_Attack
	{
		public UnitAction_FreezeAttack()
		{
		}

		// damage application point
		protected override void Rumble(Unit attacker, Unit target)
		{
			base.Rumble(attacker, target);

			// Counter hits, where the target is the attacker, do not freeze.
			if (attacker == Instigator)
			{
				Freeze(target);
			}
		}
				
		private bool Freeze(Unit target)
		{
			if (target != null && !target.IsDead() && target.GetMode() != Unit.Modes.FALLING)
			{
				bool targetAlreadyBound = UnitFX.HasFX(UnitFX.FXType.Bind, target);
				if (!targetAlreadyBound)
				{
					target.IsFrozen = true;
					World.Instance.SoundManager.PlayInGameSound("Spell_Freeze", target);					
					UnitFX.AddEffect(target, new UnitFX_Bind(target));

					return true;
				}
			}
			return false;
		}
	}
}
