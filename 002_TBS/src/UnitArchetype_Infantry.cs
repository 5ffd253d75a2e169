/*
 * Configures the infantry unit type, the cheapest shown at cost 100, with the highest defense (3)
 * and the largest attack impulse bounds (100 to 300). Sprite, sound and info lookups all come from
 * the base class.
 */
using System;
using Microsoft.Xna.Framework;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using Microsoft.Xna.Framework.Input.Touch;
using AngelXNA.PlacementTool;
using TBS.Properties;

namespace TBS
{
    public class UnitArchetype_Infantry : UnitArchetype
    {
        public UnitArchetype_Infantry(String name) : base(name)
        {
            m_purchaseName = AllResources.UNIT_INFANTRY;
            m_purchaseCost = 100;
            m_selectSoundCue = "Select_Infantry";

            m_moveRange = 20;
            m_playerMoveSpeed = 145;
            m_aiMoveSpeed = 145;

            m_solidHitRange = 0.75f;
            m_offense = 2;
            m_defense = 3;
            m_attackImpulseMin = 100;
            m_attackImpulseMax = 300;

            // At 0.85 this is below the archer's 1.25.
            m_attackImpulseReduce = 0.85f;

            m_obscuringBB = new BoundingBox2D(
                new Vector2(-2.5f, 1.0f), new Vector2(2.5f, 6.0f));
        }

        /// <summary>
        /// Unlike the other archetypes, the default here is a full phase of 1.0. Only a name
        /// containing "activated_ap" (case-insensitive) and not "talking" gets 0.333333, for
        /// example "Activated_AP_Loop".
        /// </summary>
        public override float GetNormalizedPhaseLength(SpriteAnim anim)
        {
            if (anim.Name.IndexOf("talking", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return 1.0f;
            }
            else if (anim.Name.IndexOf("activated_ap", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return 0.333333f;
            }

            return 1.0f;
        }
    }
}
