/*
 * Gives healing actions overridable calculations of the heal amount and maximum-health raise, one
 * for the instigator and one for the target. The base versions yield zero for both amounts and
 * return false.
 */
using System;


namespace TBS
{
    public class UnitActionHealing : UnitAction
    {
        public virtual Boolean CalcInstigatorHealing(Unit instigator, ITargetable target, out int healAmt,
                                                     out int healthMaxRaise)
        {
            healAmt = 0;
            healthMaxRaise = 0;
            return false;
        }

        public virtual Boolean CalcTargetHealing(Unit instigator, ITargetable target, out int healAmt,
                                                 out int healthMaxRaise)
        {
            healAmt = 0;
            healthMaxRaise = 0;
            return false;
        }
    }
}
