using System;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AngelXNA.Util;

namespace TBS
{
    /// <summary>
    /// Ranged unit whose attack reaches from 5 to 25 units, so a target closer than 5 cannot be
    /// shot.
    /// </summary>
    public class UnitArchetype_Rifleman : UnitArchetype
    {
        public UnitArchetype_Rifleman(string name)
            : base(name)
        {
            m_purchaseName = "Rifleman";
            m_purchaseCost = 250;
            m_selectSoundCue = "Select_Infantry";
            m_moveRange = 22.0f;
            m_attackRangeMax = 25.0f;
            m_attackRangeMin = 5.0f;
            m_solidHitRange = 0.6f;
            m_offense = 4;
            m_defense = 3;
            m_attackImpulseMin = 50.0f;
            m_attackImpulseMax = 270.0f;
            m_attackImpulseReduce = 1.0f;
            m_bRangedAttack = true;
            // Attacking uses up the rest of the move, and with no counterattack it cannot hit back
            // when attacked; the info text promises both.
            m_bConsumeMoveAfterAttack = true;
            m_bHasCounterAttack = false;
            m_obscuringBB = new BoundingBox2D(new Vector2(-2.5f, 1f),
                                              new Vector2(2.5f, 6f));
        }

        public override float GetNormalizedPhaseLength(SpriteAnim anim)
        {
            if (anim.Name.IndexOf("talking", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                // There's only 1 frame in the talking animation, so we have to force this to
                // a reasonable length, otherwise he talks waaaaay too fast after "quoting".
                return 1f;  // Convenient that our time scale is 1 just for this anim.
            }
            else if (anim.Name.IndexOf("activated_ap", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                // The value 0.333333 makes the activated_ap animation play in a third of its
                // normal phase length.
                return 0.333333f;
            }
            else
            {
                return 1f;  // All other animations are normal length animations.
            }
        }

        public override string GetSpriteName()
        {
            return "Anims/Units/Rifleman.ase";
        }

        public override string GetInfoString()
        {
            return "The Rifleman has a very strong attack and good defense. But he\r\n" +
                   "cannot counterattack and uses all his movement when attacking.";
        }
    }
}
