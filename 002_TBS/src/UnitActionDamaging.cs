/*
 * Gives damaging actions two overridable damage calculations, one for the main target and the
 * instigator and one for a splash target. The base versions report zero damage and return false.
 */
using System;


namespace TBS
{
    public class UnitActionDamaging : UnitAction
    {
        public virtual Boolean CalcSplashDamage(Unit instigator, Unit mainTarget, Unit splashTarget, out int splashDmg)
        {
            splashDmg = 0;
            return false;
        }

        public virtual Boolean CalcTargetDamage(Unit instigator, Unit target, out int targetDmg, out int instigatorDmg)
        {
            targetDmg = 0;
            instigatorDmg = 0;
            return false;
        }
    }
}
