/*
 * Defines the tanuki variant of the monk archetype. It keeps the monk base and overrides sounds,
 * stats and scale, its single primary action, the action unlocked at each skull count, and how the
 * sprite switches between its normal and demon looks. UpdateCrest and TintDemon act on the same
 * parts in opposite ways: the demon look shows the mask parts and hides the hat and tassel parts,
 * and the normal look does the reverse. Undemonify restores the normal scale and then re-tints
 * through TintUnit.
 */
using System;
using System.Linq;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AngelXNA.Util;
using System.IO;
using TBS.Properties;

namespace TBS
{
    public class UnitArchetype_TanukiMonk : UnitArchetype_Monk
    {
        public UnitArchetype_TanukiMonk(string name)
            : base(name)
        {
            m_moveSoundCue = "TanukiMonkMove";
            m_selectSoundCue = "Select_TanukiMonk";

            DefaultScale = 0.7f;
            // DemonScale is derived from DefaultScale: 0.7 × 1.125 = 0.7875, so the demon form is
            // 12.5% larger than the normal one.
            DemonScale = DefaultScale * 1.125f;

            m_purchaseName = AllResources.UNIT_TANUKI;
            m_purchaseCost = 200;
            m_moveRange = 29.0f;
            m_offense = 2;
            m_defense = 3;
            m_obscuringBB = new BoundingBox2D(new Vector2(-2.5f, 1f),
                                              new Vector2(2.5f, 5f));
        }

        public override UnitAction[] GetPrimaryActions()
        {
            // A new array and a new teleport action are built on each call, so no two callers
            // share an action instance.
            return new UnitAction[]
                {
                    new UnitAction_Teleport()
                };
        }

        public override UnitAction GetNewSkullAction(int numSkulls)
        {
            // Maps the skull count to the action it unlocks: 1 gives the ice puddle, 2 the taunt
            // and 3 stone form. Any other count, such as 0 or 4, returns null, so callers must
            // allow for no new action.
            if (numSkulls == 1)
            {
                return new UnitAction_IcePuddle();
            }
            else if (numSkulls == 2)
            {
                return new UnitAction_Taunt();
            }
            else if (numSkulls == 3)
            {
                return new UnitAction_StoneForm();
            }

            return null;
        }

        public override string GetSpriteName()
        {
            return "Anims/Units/Tanuki.ase";
        }

        public override string GetAttackYellSoundCue()
        {
            return "AttackYell_TanukiMonk";
        }

        public override string GetActivateSoundCue()
        {
            return "Activate_TanukiMonk";
        }

        public override string GetInfoString()
        {
            return AllResources.DLG_GAMEINFO_TANUKI;
        }

		public override string GetDemonMaskName()
		{
			return "Units\\Tanuki\\tanuki_DEMON_MASKCOLOUR";
		}
		
		public override string GetSkullPartName(Unit u)
		{
			return "Units\\Tanuki\\tanuki_HEAD";
		}
		
		public override string GetJawPartName(Unit u)
		{
			return "";
		}

        public override string GetBlinkPartName(Unit u)
        {
            return "";
        }

		public override void UpdateCrest(Sprite s, TeamColor teamColor)
		{
            // Both mask parts and both hat parts are looked up by name, and each result is
            // null-checked below before it is touched.
            SpritePart demonMaskPart = s.FindPart(GetDemonMaskName());
			SpritePart mask = s.FindPart("Units\\Tanuki\\tanuki_demon_mask");

            SpritePart frontHatPart = s.FindPart("Units\\Tanuki\\tanuki_HATFRONT");
            SpritePart backHatPart = s.FindPart("Units\\Tanuki\\tanuki_HATBACK");

            if (mask != null)
            {
                mask.Visible = false;
            }

			if (demonMaskPart != null)
            {
                demonMaskPart.Visible = false;
            }
            if (frontHatPart != null)
            {
                frontHatPart.Visible = true;
            }
            if (backHatPart != null)
            {
                backHatPart.Visible = true;
            }

            // Tassel parts are matched by their overlay blend mode plus a file name containing
            // tanuki_HATTASSLE, which catches every tassel image without naming each one. In the
            // normal look they are shown along with the hat.
            foreach (SpritePart sp in s.Parts)
            {
                if (sp.Data.ColorBlend == SpritePart.ColorBlendMode.Overlay &&
                    Path.GetFileNameWithoutExtension(sp.Data.FileName).Contains("tanuki_HATTASSLE"))
                {
                    sp.Visible = true;
                }
            }
		}

        public override void TintDemon(AngelXNA.Actors.Sprite s, TeamColor teamColor)
		{
            // The base demon tint runs first, so the visibility and tint set below override
            // whatever it leaves on these parts.
            base.TintDemon(s, teamColor);

			SpritePart demonMaskPart = s.FindPart(GetDemonMaskName());
			SpritePart mask = s.FindPart("Units\\Tanuki\\tanuki_demon_mask");
            SpritePart frontHatPart = s.FindPart("Units\\Tanuki\\tanuki_HATFRONT");
            SpritePart backHatPart = s.FindPart("Units\\Tanuki\\tanuki_HATBACK");

            if (mask != null)
			{
				mask.Visible = true;
			}

			if (demonMaskPart != null)
			{
				demonMaskPart.Visible = true;
				// The mask colour comes from the team tint table, indexed by the team colour's
				// integer value, so the table needs an entry for each colour passed in.
				demonMaskPart.Tint = s_teamTints[(int)teamColor];
			}

            if (frontHatPart != null)
            {
                frontHatPart.Visible = false;
            }
            if (backHatPart != null)
            {
                backHatPart.Visible = false;
            }

            foreach (SpritePart sp in s.Parts)
            {
                if (sp.Data.ColorBlend == SpritePart.ColorBlendMode.Overlay &&
                    Path.GetFileNameWithoutExtension(sp.Data.FileName).Contains("tanuki_HATTASSLE"))
                {
                    sp.Visible = false;
                }
            }
		}

        public override void AddDemonMask(Sprite s, Color teamColor)
        {
			// Monks use skulls, so don't run this which adds a bone mask overlay.
        }

	    public override void Undemonify(Unit u)
		{
            // Keeps the sign of X so that a mirrored unit stays mirrored. For example, a demon at
            // X = -0.7875 returns to (-0.7, 0.7), and one at 0.7875 returns to (0.7, 0.7).
            if (u.Size.X < 0f)
			    u.Size = new Vector2(-DefaultScale, DefaultScale);
            else
                u.Size = new Vector2(DefaultScale, DefaultScale);

			// Re-tinting after the resize puts back the normal-look parts and colours for the
			// owner's team.
			TintUnit(u.SpriteObject, u.GetOwner().TeamColor);
		}
    }
}
