using System;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AngelXNA.Util;
using AngelXNA.UI;
using TBS.Properties;

namespace TBS
{
    /// <summary>
    /// Non-purchasable heavy unit: it costs nothing and never leaves a skull when it dies.
    /// </summary>
    public class UnitArchetype_Oni : UnitArchetype
    {
        public UnitArchetype_Oni(string name)
            : base(name)
        {
            m_bCreateSkull = false;
            m_moveSoundCue = "OniMove";
            m_purchaseName = AllResources.UNIT_ONI;
            m_purchaseCost = 0;
            // The move range here is about half the Rifleman's 22, so the oni covers ground slowly
            // even though its animation speed is high.
            m_moveRange = 12.5f;
            m_solidHitRange = 0.66667f;
            m_playerMoveSpeed = 130.0f;
            m_aiMoveSpeed = 130.0f;
            m_offense = 4;
            m_defense = 3;
            m_counterDmgReduce = 0;
            m_attackImpulseMin = 250.0f;
            m_attackImpulseMax = 350.0f;
            // With a reduce of 0.5, counter impulses are half of the 250 to 350 range, and with
            // m_bImpulseOnCounter they are still applied on counters.
            m_attackImpulseReduce = 0.5f;
            m_bImpulseOnCounter = true;
            m_healthMax = 8;
            m_obscuringBB = new BoundingBox2D(new Vector2(-2.5f, 1f),
                                              new Vector2(2.5f, 6f));
        }

        public override string GetSpriteName()
        {
            return "Anims/Units/ONI.ase";
        }

        public override string GetAttackYellSoundCue()
        {
            return "AttackYell_Oni";
        }

        public override UnitAction[] GetSecondaryActions()
        {
            // No oni secondary abilities for now.
            return new UnitAction[0];
        }

        /// <summary>
        /// Runs on every tint, so the size and health reset repeat each time it is called, not only
        /// once at spawn.
        /// </summary>
        public override void TintUnit(Sprite s, TeamColor teamColor)
        {
            // Stretch the oni a bit bigger (but not taller, as he's already huge).
            if (s != null && s.Actor != null)
                s.Actor.Size = new Vector2(s.Size.X < 0 ? -1.05f : 1.05f, 1.05f);

            // Increase our health by 1 (temporarily until we increase all Oni health on all screens)
            Unit u = s != null ? s.Actor as Unit : null;
            // This is skipped for save games so that a loaded oni keeps its stored health instead
            // of being refilled to 8.
            if (u != null && !ScreenPlayLevel.IsSaveGame)
                u.Health = 8;
        }

        public override string GetSkullPartName(Unit u)
        {
            return "Units\\Oni\\oni_head";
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
    }
}
