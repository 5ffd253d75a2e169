/*
 * Configures the cavalry unit type by setting inherited UnitArchetype fields in its constructor
 * and overriding sprite, sound, info text and animation phase lookups. It sets equal player and AI
 * move speeds of 190 and a move range of 35, the widest among the archetypes shown.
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
    public class UnitArchetype_Cavalry : UnitArchetype
    {
        /// <summary>
        /// The attack impulse bounds here are 50 and 200, half of the infantry bounds of 100 and
        /// 300. Hit, miss and action highlight lookups stay with the base class.
        /// </summary>
        public UnitArchetype_Cavalry(String name) : base(name)
        {
            m_purchaseName = AllResources.UNIT_CAVALRY;
            m_purchaseCost = 150;

            m_moveSoundCue = "CavalryMove";
            m_selectSoundCue = "Select_Cavalry";
            
            m_moveRange = 35;
            m_playerMoveSpeed = 190;
            m_aiMoveSpeed = 190;
            
            m_solidHitRange = 0.85f;
            m_attackImpulseMin = 50;
            m_attackImpulseMax = 200;
            
            m_offense = 2;
            m_defense = 2;

            m_obscuringBB = new BoundingBox2D(
                new Vector2(-3.0f, 1.0f), new Vector2(3.0f, 8.0f));
        }

        public override String GetSpriteName()
        {
            return "Anims/Units/Cavalry.ase";
        }

        /// <summary>
        /// Talking and idle names both give a full phase of 1.0, matched case-insensitively; any
        /// other name, such as a run animation, gives 0.33.
        /// </summary>
        public override float GetNormalizedPhaseLength(SpriteAnim anim)
        {
            if (anim.Name.IndexOf("talking", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return 1.0f;
            }
            else if (anim.Name.IndexOf("idle", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return 1.0f;
            }
            else
            {
                return 0.33f;
            }
        }

        public override String GetAttackYellSoundCue()
        {
            return "AttackYell_Cavalry";
        }
        
        public override String GetActivateSoundCue()
        {
            return "Activate_Cavalry";
        }

        public override String GetInfoString()
        {
            return AllResources.DLG_GAMEINFO_CAVALRY;
        }
    }
}
