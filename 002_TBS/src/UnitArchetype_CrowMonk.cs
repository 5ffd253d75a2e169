/*
 * Defines the crow monk unit: its sounds, scale, purchase cost, movement and combat stats, its
 * gust primary action, the actions unlocked by skulls, and how its sprite switches between the
 * normal and demon looks. The two looks mirror each other. UpdateCrest hides the tengu mask and
 * gold parts and shows the beak, eye and hat parts. TintDemon shows the mask, tints it with the
 * team colour and hides those same parts. Undemonify shrinks the unit back to normal size and
 * tints it again with the owner's team colour.
 */
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA;
using Microsoft.Xna.Framework;
using TBS.Properties;

namespace TBS
{
public class UnitArchetype_CrowMonk : UnitArchetype_Monk
{
    public UnitArchetype_CrowMonk(string name) : base(name) {
        m_moveSoundCue = "CrowMonkMove";
        m_selectSoundCue = "Select_CrowMonk";

        DefaultScale = 0.75f;
        // The demon form is 12.5% larger: 0.75 * 1.125 = 0.84375.
        DemonScale = DefaultScale * 1.125f;

        m_purchaseName = AllResources.UNIT_CROWMONK;
        m_purchaseCost = 175;

        m_moveRange = 28;
        m_offense = 2;
        m_defense = 2;
    }

    public override string GetActivateSoundCue() {		return "Activate_CrowMonk"; }
    public override string	GetAttackYellSoundCue() {		return "AttackYell_CrowMonk"; }

    public override UnitAction[] GetPrimaryActions() {
        return new UnitAction[] { new UnitAction_Gust() };
    }

    /// <summary>
    /// Each skull count from 1 to 3 gives a different action. Any other count, such as 0 or 4,
    /// returns null, so callers must handle having no action.
    /// </summary>
    public override UnitAction GetNewSkullAction(	int numSkulls ) {
        if( numSkulls == 1 ) {
            return new UnitAction_StealRice();
        } else if( numSkulls == 2 ) {
            return new UnitAction_MissChance();
        } else if( numSkulls == 3 ) {
            return new UnitAction_Typhoon();
        } 
        return null;
    }

    public override string		GetInfoString() {				return AllResources.DLG_GAMEINFO_CROWMONK; }

    public override string		GetSpriteName()			{ return "Anims/Units/Crow.ase"; }

    public override string		GetDemonMaskName() { 
        return "Units\\CROW_parts\\Tengu_Mask";
    }

    public override string GetSkullPartName(Unit u) {
        return "Units\\Crow\\Crow_S_Head";
    }

    /// <summary>
    /// Each part is looked up by name and changed only if it is found, so a sprite that lacks some
    /// of these parts is updated only in part, with no error.
    /// </summary>
    public override void UpdateCrest(Sprite s, UnitArchetype.TeamColor teamColor ) {
        SpritePart tenguMask = s.FindPart( GetDemonMaskName() );
        SpritePart tenguGold = s.FindPart( "Units\\CROW_parts\\Tengu_Gold" );
        if( tenguMask != null ) { tenguMask.Visible = false; }
        if( tenguGold != null ) { tenguGold.Visible = false; }

       SpritePart crowjaw = s.FindPart( "Units\\Crow\\Crow_Beak_bottom" );
       SpritePart crowjawtop = s.FindPart( "Units\\Crow\\Crow_Beak_top" );
       SpritePart crowjawmid = s.FindPart( "Units\\Crow\\Crow_Beak_mid" );

       SpritePart crowblink = s.FindPart( "Units\\Crow\\crow_blink" );
       SpritePart crushopen = s.FindPart( "Units\\Crow\\crow_open_EYE" );
       SpritePart crowHat = s.FindPart( "Units\\Crow\\Crow_Hat" );
       if( crowjaw != null) { crowjaw.Visible = true; }
       if( crowjawtop != null) { crowjawtop.Visible = true; }
       if( crowjawmid != null) { crowjawmid.Visible = true; }
       if( crowblink != null) { crowblink.Visible = true; }
       if( crushopen != null) { crushopen.Visible = true; }
       if( crowHat != null) { crowHat.Visible = true; }
  }

    public override void TintDemon(Sprite s, UnitArchetype.TeamColor teamColor ) {
        // The base demon tint runs first, so the mask tint and part visibility set below are what
        // remain afterwards.
        base.TintDemon(s, teamColor);

        SpritePart tenguMask = s.FindPart( GetDemonMaskName() );
        SpritePart tenguGold = s.FindPart( "Units\\CROW_parts\\Tengu_Gold" );
        if( tenguMask != null ) { 
            tenguMask.Visible = true;
            tenguMask.Tint = UnitArchetype.s_teamTints[ (int)teamColor ];
        }
        if( tenguGold != null ) { tenguGold.Visible = true; }
        /////////////////////////////////////////
        SpritePart crowjaw = s.FindPart( "Units\\Crow\\Crow_Beak_bottom" );
        SpritePart crowjawtop = s.FindPart( "Units\\Crow\\Crow_Beak_top" );
        SpritePart crowjawmid = s.FindPart( "Units\\Crow\\Crow_Beak_mid" );

        SpritePart crowblink = s.FindPart( "Units\\Crow\\crow_blink" );
        SpritePart crushopen = s.FindPart( "Units\\Crow\\crow_open_EYE" );
        SpritePart crowHat = s.FindPart( "Units\\Crow\\Crow_Hat" );
        if( crowjaw != null) { crowjaw.Visible = false; }
        if( crowjawtop != null) { crowjawtop.Visible = false; }
        if( crowjawmid != null) { crowjawmid.Visible = false; }
        if( crowblink != null) { crowblink.Visible = false; }
        if( crushopen != null) { crushopen.Visible = false; }
        if( crowHat != null) { crowHat.Visible = false; }
    }

    /// <summary>
    /// Does nothing, because the crow's mask is shown and tinted in TintDemon and hidden in
    /// UpdateCrest.
    /// </summary>
    public override void AddDemonMask(Sprite s, Color teamColor) { 
    }


    public override void Undemonify( Unit u ) {

        // Keeps the sign of X, which holds the horizontal flip, and resets only the magnitude. For
        // example, a demon at (-0.84375, 0.84375) becomes (-0.75, 0.75).
        if( u.Size.X < 0 )
            u.Size = new Vector2( -DefaultScale, DefaultScale );
        else
            u.Size = new Vector2( DefaultScale, DefaultScale );
        // Tinting again restores the normal part visibility that TintDemon changed. This step
        // needs the unit to have an owner.
        TintUnit( u.SpriteObject, u.GetOwner().TeamColor );    
    }


}
} // TBS
