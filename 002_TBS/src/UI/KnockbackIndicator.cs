using System;
using Microsoft.Xna.Framework;

using AngelXNA.Actors;
using AngelXNA.Infrastructure;

namespace TBS
{
    /// <summary>
    /// Arrow under the enemy a unit is aiming at, pointing where and how far the hit will knock
    /// it. Shown only while the player's selected unit picks a target it can knock back.
    /// </summary>
    public class KnockbackIndicator : SpriteActor
    {
        private static KnockbackIndicator s_instance;

        public static KnockbackIndicator Instance
        {
            get
            {
                if (s_instance == null)
                    s_instance = new KnockbackIndicator();
                return s_instance;
            }
        }

        /// <summary>
        /// Width of the arrow in world units; its length follows the knockback.
        /// </summary>
        public const float ARROW_WIDTH = 1.0f;

        private KnockbackIndicator()
        {
            LoadASEFile("Anims\\Units\\Progression_arrow.ase", true);
            PlayAnim(0, true);
            Visible = false;
        }

        /// <summary>
        /// The knockback the attacker's hit would give the target, or null when it gives none.
        /// </summary>
        public static Vector2? GetKnockback(Unit attacker, Unit target)
        {
            if (attacker == null || target == null || attacker == target || !attacker.CanKnockback(target))
                return null;
            Vector2 knock = UnitAction_Attack.CalcKnockback(attacker, target);
            if (float.IsNaN(knock.X) || float.IsNaN(knock.Y) || knock.LengthSquared() <= 0.0f)
                return null;
            return knock;
        }

        public override void Update(GameTime aTime)
        {
            Unit attacker = ScreenPlayLevel.GetPlayerSelectedUnit();
            Unit target = (attacker != null && attacker.GetMode() == Unit.Modes.TARGET_SELECT) ? attacker.GetTarget() : null;
            Vector2? knock = GetKnockback(attacker, target);

            if (knock == null)
            {
                Visible = false;
                return;
            }

            Vector2 k = knock.Value;
            Visible = true;
            Position = target.Position + k * 0.5f;
            Size = new Vector2(k.Length(), ARROW_WIDTH);
            Rotation = MathHelper.ToDegrees((float)Math.Atan2(k.Y, k.X));

            base.Update(aTime);
        }
    }
}
