/*
 * Defines the fox monk unit: its sounds, scale, cost, stats, obscuring box, heal primary action,
 * the actions unlocked by skulls, and how its sprite is tinted and switched between the normal and
 * demon looks. TintUnit colours the team parts and shows the basket, face and stripe parts while
 * hiding the demon hair and mask. AddDemonMask reverses exactly those visibility settings.
 * GetSkullPartName follows that switch, pointing at the hair or the face depending on the unit's
 * demon state. Undemonify restores the default scale and calls TintUnit again to get back the
 * normal look.
 */
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA;
using Microsoft.Xna.Framework;
using TBS.Properties;
using System.IO;

namespace TBS
{
public class UnitArchetype_FoxMonk : UnitArchetype_Monk
{

    public UnitArchetype_FoxMonk(string name) : base(name) {
        m_moveSoundCue = "FoxMonkMove";
        m_selectSoundCue = "Select_FoxMonk";

        DefaultScale = 0.7f;
        // The demon form is 0.7 * 1.125 = 0.7875.
        DemonScale = DefaultScale * 1.125f;

        m_purchaseName = AllResources.UNIT_FOXMONK;
        m_purchaseCost = 200;

        m_moveRange = 21;

        m_offense = 1;
        m_defense = 3;

        // The box spans x from -2.5 to 2.5 and y from 1 to 5 around the unit.
        m_obscuringBB = new BoundingBox2D(new Vector2(-2.5f, 1), new Vector2(2.5f, 5f));
    }

    public override UnitAction[] GetPrimaryActions() {
        return new UnitAction[] { new UnitAction_Heal() };
    }

    /// <summary>
    /// Skull counts 1, 2 and 3 each map to one action. Any other count returns null.
    /// </summary>
    public override UnitAction GetNewSkullAction(	int numSkulls ) {
        if( numSkulls == 1 ) {
            return new UnitAction_PurifySkull();
        } else if( numSkulls == 2 ) {
            return new UnitAction_DefenseBless();
        } else if( numSkulls == 3 ) {
            return new UnitAction_Resurrect();
        } 
        return null;
    }

    public override string		GetSpriteName()			{ return "Anims/Units/Fox.ase"; }
    public override string		GetAttackYellSoundCue() {		return "AttackYell_FoxMonk"; }
    public override string		GetActivateSoundCue() {			return "Activate_FoxMonk"; }
    public override string		GetInfoString() {				return AllResources.DLG_GAMEINFO_FOXMONK; }

    /// <summary>
    /// This replaces the base tint entirely instead of calling it. Only parts drawn with Overlay
    /// blending get a tint, and all other parts keep their own colours.
    /// </summary>
    public override void TintUnit(Sprite s, UnitArchetype.TeamColor teamColor ) { 
        Color tint = UnitArchetype.s_teamTints[ (int)teamColor];

        foreach( SpritePart part in s.Parts ) {
            // only tint parts are part of the team
            if( part.Data.ColorBlend == SpritePart.ColorBlendMode.Overlay ) {
                // Matches on the bare file name, so "Units/FOX_parts/fox_COLLAR.png" becomes
                // "fox_COLLAR", and the comparison is case-sensitive. The collar gets fixed
                // colours for Blue and Red instead of the shared team tint.
                if( Path.GetFileNameWithoutExtension( part.Data.FileName ) == "fox_COLLAR" ) {
                    if( teamColor == TeamColor.Blue ) {
                        part.Tint = new Color(50, 0, 160);
                    } else if( teamColor == TeamColor.Red ) {
                        part.Tint = new Color(200, 90, 0);
                    } else
                    {
                        part.Tint = UnitArchetype.s_teamTints[(int)teamColor];
                    }
                } else {
                    part.Tint = UnitArchetype.s_teamTints[(int)teamColor];
                }
            }
        }
        

        { SpritePart sp = s.FindPart("Units\\FOX_parts\\fox_BASKET"); if (sp != null) { sp.Visible = true; } }
        { SpritePart sp = s.FindPart("Units\\FOX_parts\\fox_FACE"); if (sp != null) { sp.Visible = true; } }
        { SpritePart sp = s.FindPart("Units\\FOX_parts\\fox_stripe"); if (sp != null) { sp.Visible = true; } }

        { SpritePart sp = s.FindPart( "Units\\FOX_parts\\fox_demon_hair" ); if (sp != null) { sp.Visible = false; } }
        { SpritePart sp = s.FindPart(GetDemonMaskName()); if (sp != null) { sp.Visible = false; } }
    }
  
    
    public override string		GetDemonMaskName() { 
        return "Units\\FOX_parts\\fox_demon_mask";
    }

    public override string GetSkullPartName(Unit u) {
        // A demon shows its skull on the demon hair, because TintUnit's face part is hidden in
        // demon form. A null unit is treated as not a demon.
        if( u != null && u.IsDemon() )
            return "Units\\FOX_parts\\fox_demon_hair";
        else
            return "Units\\FOX_parts\\fox_FACE";
    }

    public override string GetJawPartName(Unit u) {
        // The fox names no jaw part.
        return null;
    }

    /// <summary>
    /// Reverses the visibility that TintUnit sets: the basket, face and stripe are hidden, and the
    /// demon hair and mask are shown. No tint is changed here.
    /// </summary>
    public override void AddDemonMask(Sprite s, Color teamColor ) {
        { SpritePart sp = s.FindPart("Units\\FOX_parts\\fox_BASKET"); if (sp != null) { sp.Visible = false; } }
        { SpritePart sp = s.FindPart("Units\\FOX_parts\\fox_FACE"); if (sp != null) { sp.Visible =false;} }
        { SpritePart sp = s.FindPart("Units\\FOX_parts\\fox_stripe"); if (sp != null) { sp.Visible = false;} }
        { SpritePart sp = s.FindPart("Units\\FOX_parts\\fox_demon_hair"); if( sp != null ) { sp.Visible = true; } }
        { SpritePart sp = s.FindPart( GetDemonMaskName() );
            if( sp != null ) {
                sp.Visible = true;
            }
        }
    }

    public override void Undemonify( Unit u ) {
        // Keeps the horizontal flip sign and resets the magnitude to 0.7. TintUnit then restores
        // the face, basket and stripe parts, which needs the unit to have an owner.
        if( u.Size.X < 0 )
            u.Size = new Vector2( -DefaultScale, DefaultScale );
        else
            u.Size = new Vector2( DefaultScale, DefaultScale );
        TintUnit( u.SpriteObject, u.GetOwner().TeamColor );
    }

}
} // TBS
