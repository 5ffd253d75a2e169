/*
 * Configures the archer unit type by filling inherited UnitArchetype fields with stats, cost,
 * hitbox and sound cue names. Its overrides return fixed asset names, sound cues and an info
 * string, and it keeps no state beyond those fields.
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
    public class UnitArchetype_Archer : UnitArchetype
    {
        /// <summary>
        /// Attack range spans 7 to 30 with a move range of 24, and both attack impulse bounds are
        /// zero, unlike the cavalry and infantry archetypes, which set nonzero bounds.
        /// </summary>
        public UnitArchetype_Archer( String name) : base(name)
        {
            m_bRangedAttack = true;
            m_purchaseName = AllResources.UNIT_ARCHER;
            m_purchaseCost = 200;
            m_attackImpulseReduce = 1.25f;
            m_moveRange = 24;
            m_attackRangeMax = 30;
            m_attackRangeMin = 7;
            m_attackImpulseMin = 0;
            m_attackImpulseMax = 0;
            m_offense = 3;
            m_defense = 1;

            m_obscuringBB = new BoundingBox2D(
                new Vector2(-2.0f, 1.0f), new Vector2(2.0f, 6.0f));

            m_moveSoundCue = "ArcherRun";
            m_selectSoundCue = "Select_Archer";
        }

        public override String GetInfoString()
        {
            return AllResources.DLG_GAMEINFO_ARCHER;
        }

        public override String GetAttackYellSoundCue()
        {
            return "AttackYell_Archer";
        }
        
        public override String GetSpriteName()
        {
            return "Anims/Units/Archer.ase";
        }

        /// <summary>
        /// Matching is a case-insensitive substring search, so a name such as "Archer_Talking"
        /// returns 1.0, while every other animation, including idle, returns 0.333333.
        /// </summary>
        public override float GetNormalizedPhaseLength(SpriteAnim anim)
        {
            if (anim.Name.IndexOf("talking", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return 1.0f;
            }

            return 0.333333f;
        }
        
        public override String GetActionHighlightSpriteName()
        {
            return "Units/attackradius_archer";
        }
        
        public override String GetActivateSoundCue()
		{
			return "Activate_Archer";
		}
        
        public override String GetHitSoundCue()
        {
            return "AttackHitArrow";
        }
        
        public override String GetMissSoundCue()
        {
            return "AttackMissArrow";
        }

        /// <summary>
        /// Returning true sets the archer apart from the cavalry and infantry archetypes, which do
        /// not override this.
        /// </summary>
        public override bool CanAttackThruCollision()
        {
            return true;
        }
    }
}
