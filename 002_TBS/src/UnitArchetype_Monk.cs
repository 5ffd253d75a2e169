/*
 * Defines a monk base type and a salamander monk derived from it. The base monk only swaps its hit
 * and miss sound cues and its animation phase lengths. The salamander variant adds ranged stats,
 * skull-count actions and sprite part names, and switches its look between normal and demon form.
 * UpdateCrest and TintDemon toggle the same five sprite parts in opposite directions, so whichever
 * is called last decides which set is visible.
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
    public class UnitArchetype_Monk : UnitArchetype
    {
        /// <summary>
        /// Sets no fields, so every stat comes from UnitArchetype unchanged.
        /// </summary>
        public UnitArchetype_Monk(String name) : base(name)
        {
        }

        public override String GetHitSoundCue()
        {
            return "AttackHitStaff";
        }
        
        public override String GetMissSoundCue()
        {
            return "AttackMissStaff";
        }

        /// <summary>
        /// Uses the same case-insensitive rule as cavalry: a talking or idle name gives 1.0,
        /// anything else 0.33.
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

            return 0.33f;
        }
    }

    public class UnitArchetype_SalamanderMonk : UnitArchetype_Monk
    {
        public UnitArchetype_SalamanderMonk(String name)
            : base(name)
        {
            m_moveSoundCue = "SalamanderMonkMove";
            m_selectSoundCue = "Select_SalamanderMonk";
            DefaultScale = 0.6f;
            // With DefaultScale at 0.6, this gives a demon scale of 0.675.
            DemonScale = DefaultScale * 1.125f;
            m_purchaseName = AllResources.UNIT_SALMONK;
            m_purchaseCost = 250;
            m_moveRange = 21;
            m_bRangedAttack = true;
            m_attackRangeMax = 37;
            m_attackRangeMin = 10;
            m_offense = 3;
            m_defense = 1;
        }

        public override UnitAction[] GetPrimaryActions()
        {
            return new UnitAction[]
            {
                new UnitAction_Attack()
            };
        }

        /// <summary>
        /// Builds a new action on each call. A count of 1 gives UnitAction_SummonOni, 2 gives
        /// UnitAction_LightningShield(2), and 3 gives UnitAction_SpellLightning. Zero, negative
        /// counts and counts of 4 or more fall through to null, so callers must handle a null
        /// result.
        /// </summary>
        public override UnitAction GetNewSkullAction(int numSkulls)
        {
            if (numSkulls == 1)
            {
                return new UnitAction_SummonOni();
            }

            if (numSkulls == 2)
            {
                return new UnitAction_LightningShield(2);
            }

            if (numSkulls == 3)
            {
                return new UnitAction_SpellLightning();
            }

            return null;
        }
        public override String GetActivateSoundCue()
		{
			return "Activate_SalMonk";
		}
        public override String GetAttackYellSoundCue()
        {
            return "AttackYell_SalMonk";
        }
        /// <summary>
        /// Only the hit cue changes here; the miss cue is still the inherited "AttackMissStaff"
        /// from UnitArchetype_Monk.
        /// </summary>
        public override String GetHitSoundCue()
        {
            return "Salamander_FireballHit";
        }
        
        public override String GetInfoString()
        {
            return AllResources.DLG_GAMEINFO_SALAMANDERMONK;
        }
        
        public override bool CanAttackThruCollision()
        {
            return true;
        }
        /// <summary>
        /// Reuses the archer's attack radius sprite, in line with the ranged attack set in the
        /// constructor.
        /// </summary>
        public override String GetActionHighlightSpriteName()
        {
            return "Units/attackradius_archer";
        }
        
        public override String GetSpriteName()
        {
            return "Anims/Units/Salamander.ase";
        }
        
        public override String GetDemonMaskName()
        {
            return "Units\\Salamander\\Dragon Mask\\Dragon_head";
        }

        public override string GetSkullPartName(Unit u)
        {
            return "Units\\Salamander\\Salamander_Head";
        }

        public override string GetJawPartName(Unit u)
        {
            return "Units\\Salamander\\Salamander_Jaw";
        }

        public override string GetBlinkPartName(Unit u)
        {
            return "Units\\Salamander\\salamander_blink";
        }

        /// <summary>
        /// Puts the sprite in normal form by hiding the three dragon mask parts and showing the
        /// blink and hat parts. Each lookup is null-checked, so a sprite lacking a part simply
        /// skips it, and teamColor is not used.
        /// </summary>
        public override void UpdateCrest(Sprite s, TeamColor teamColor)
        {
            SpritePart demonmask = s.FindPart(GetDemonMaskName());
            SpritePart demonmouth = s.FindPart("Units\\Salamander\\Dragon Mask\\Dragon_mouth");
            SpritePart demoneyes = s.FindPart("Units\\Salamander\\Dragon Mask\\Dragon_Eyes");

            if (demonmask != null)
            {
                demonmask.Visible = false;
            }

            if (demonmouth != null)
            {
                demonmouth.Visible = false;
            }

            if (demoneyes != null)
            {
                demoneyes.Visible = false;
            }

            SpritePart blink = s.FindPart("Units\\Salamander\\salamander_blink");
            SpritePart hat = s.FindPart("Units\\Salamander\\Salamander_Hat");
            if (blink != null)
            {
                blink.Visible = true;
            }
            if (hat != null)
            {
                hat.Visible = true;
            }
        }

        public override void TintDemon(Sprite s, TeamColor teamColor)
        {
            // Base tinting runs first. The mask is then made visible and tinted from s_teamTints,
            // indexed by the team color's integer value, so that value must be a valid index into
            // the table.
            base.TintDemon(s, teamColor);

            SpritePart demonmask = s.FindPart(GetDemonMaskName());
            SpritePart demonmouth = s.FindPart("Units\\Salamander\\Dragon Mask\\Dragon_mouth");
            SpritePart demoneyes = s.FindPart("Units\\Salamander\\Dragon Mask\\Dragon_Eyes");

            if (demonmask != null)
            {
                demonmask.Visible = true;
                demonmask.Tint = UnitArchetype.s_teamTints[(int)teamColor];
            }

            if (demonmouth != null)
            {
                demonmouth.Visible = true;
            }

            if (demoneyes != null)
            {
                demoneyes.Visible = true;
            }
            
            // Hides the blink and hat parts, the reverse of UpdateCrest.
            SpritePart blink = s.FindPart("Units\\Salamander\\salamander_blink");
            SpritePart hat = s.FindPart("Units\\Salamander\\Salamander_Hat");
            if (blink != null)
            {
                blink.Visible = false;
            }
            if (hat != null)
            {
                hat.Visible = false;
            }
        }

        public override void AddDemonMask(Sprite s, Color teamColor)
        {
            // no additional necessary steps for this specific archetype
        }

        /// <summary>
        /// Keeps the sign of Size.X so a mirrored unit stays mirrored: a size of (-0.675, 0.675)
        /// becomes (-0.6, 0.6), and (0.675, 0.675) becomes (0.6, 0.6).
        /// </summary>
        public override void Undemonify(Unit u)
        {
            if (u.Size.X < 0)
            {
                u.Size = new Vector2(-this.DefaultScale, this.DefaultScale);
            }
            else
            {
                u.Size = new Vector2(this.DefaultScale, this.DefaultScale);
            }

            // Reapplies the owner's team tint after resizing, so u must have an owner or this line
            // throws.
            this.TintUnit(u.SpriteObject, u.GetOwner().TeamColor);
        }
    }
}
