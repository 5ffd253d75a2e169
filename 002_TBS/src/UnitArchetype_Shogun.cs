/*
 * Defines the shogun unit. It sets stats and sounds, chooses skull, jaw and blink parts by the
 * owner's team, and supplies separate action sets for the normal and activated states. Its sprite
 * changes by team in two ways. UpdateCrest shows one crest per team. UpdateFace first hides every
 * head and kimono part it knows, by fixed index, and then shows only the chosen team's set.
 * TintUnit and TintDemon both run the base tint before UpdateFace, passing false and true, so the
 * demon flag decides which skull and lower parts appear. PowerUpDemon enlarges the unit, tints it
 * as a demon and adds the mask for every team except Shogun.
 */
using System;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA;
using Microsoft.Xna.Framework;
using TBS.Properties;

namespace TBS
{
    public class UnitArchetype_Shogun : UnitArchetype
    {
        public UnitArchetype_Shogun(string name)
            : base(name)
        {
            m_purchaseName = AllResources.UNIT_GENERAL;
            m_purchaseCost = 0;

            m_attacksPerTurn = 2;
            m_moveRange = 28;
            m_attackImpulseMin = 125;
            m_attackImpulseMax = 325;
            m_attackImpulseReduce = 0.7f;

            m_offense = 3;
            m_defense = 3;

            // The box spans x from -4 to 4 and y from 1 to 8, which is larger than the guard's
            // box.
            m_obscuringBB = new BoundingBox2D(new Vector2(-4f, 1), new Vector2( 4f, 8f));

            m_moveSoundCue = "GeneralMove";
            m_selectSoundCue = "Select_General";
        }

        public override string		GetActivateSoundCue() {		return "Activate_General"; }

        public override string		GetDemonMaskName() { 
            return "Units\\GENERAL_parts\\gen_demon_mask"; 
        }

        /// <summary>
        /// The part is chosen in this order. A null unit gets the blue skull. The Shogun team gets
        /// the SOTD skull. Red or Yellow gets the hero skull. Every other team gets the blue skull.
        /// </summary>
        public override string GetSkullPartName(Unit u) {
            if( u == null )
                return "Units\\GENERAL_parts\\general_BLUE_SKULL";
            else if( u.GetOwner().TeamColor == UnitArchetype.TeamColor.Shogun )
                return "Units\\GENERAL_parts\\SOTD\\SOTD_skull";
            else if( u.GetOwner().TeamColor == UnitArchetype.TeamColor.Red || u.GetOwner().TeamColor == UnitArchetype.TeamColor.Yellow )
                return "Units\\GENERAL_parts\\hero_skull_SD";
            else
                return "Units\\GENERAL_parts\\general_BLUE_SKULL";
        }

        /// <summary>
        /// Reads the owner's team, so this needs a non-null unit that has an owner. Yellow, which
        /// gets the hero skull above, falls through to the general jaw here.
        /// </summary>
        public override string GetJawPartName(Unit u) {
            if( u.GetOwner().TeamColor == UnitArchetype.TeamColor.Shogun )
                return "Units\\GENERAL_parts\\SOTD\\SOTD_jaw";
            else if( u.GetOwner().TeamColor == UnitArchetype.TeamColor.Red )
                return "Units\\GENERAL_parts\\Hero_jaw_SD";
            else
                return "Units\\GENERAL_parts\\general_JAW";
        }

        public override string GetBlinkPartName(Unit u) {
            return "Units\\GENERAL_parts\\BLINK";
        }

        /// <summary>
        /// The only unactivated tertiary action is awakening. The activated set below replaces it
        /// with the order actions.
        /// </summary>
        public override UnitAction[] GetTertiaryActions() {
            return new UnitAction[] {
                new UnitAction_AwakenShogun(),
            };
        }
        /// <summary>
        /// The activated primary and secondary sets default to the normal ones. Subclasses override
        /// the primary set to give a different activated attack.
        /// </summary>
        public virtual UnitAction[] GetActivatedPrimaryActions() {
            return GetPrimaryActions();
        }
        
        public virtual UnitAction[] GetActivatedSecondaryActions() {
            return GetSecondaryActions();
        }

        public virtual UnitAction[] GetActivatedTertiaryActions() {
            return new UnitAction[] {
                new UnitAction_OrderIssue(),
                new UnitAction_OrderDeactivate(),
            };
        }
        public override string		GetSpriteName()			{ return "Anims/Units/General.ase"; }
        /// <summary>
        /// Searches for "talking" anywhere in the animation name, ignoring case. For example,
        /// "Talking_Loop" gets a phase length of 1, and "idle" gets 0.25.
        /// </summary>
        public override float		GetNormalizedPhaseLength(	SpriteAnim anim )		{ 
            if( anim.Name.IndexOf( "talking", StringComparison.OrdinalIgnoreCase ) >= 0 ) 
                return 1;
            else
                return 1/4f;
        }

        public override string		GetAttackYellSoundCue() {		
            return "AttackYell_Shogun";
        }

        public override string		GetInfoString() {				return ""; }

        /// <summary>
        /// UpdateFace runs after the base demon tint with the demon flag set, so it decides the
        /// final head and kimono visibility.
        /// </summary>
        public override void TintDemon(Sprite s, UnitArchetype.TeamColor teamColor) {
            base.TintDemon(s, teamColor);
            UpdateFace( s, teamColor, true );
        }

        /// <summary>
        /// The order matters: SizeUpDemon enlarges the unit, TintDemon recolours it and swaps the
        /// face parts, and only then is the mask shown.
        /// </summary>
        public override void PowerUpDemon(Unit u) {
            SizeUpDemon(u);
            TintDemon( u.SpriteObject, u.GetOwner().TeamColor );

            // Units on the Shogun team get no mask. Every other team gets the mask part made
            // visible, together with its own team tint.
            if( u.GetOwner().TeamColor != TeamColor.Shogun ) {
                AddDemonMask( u.SpriteObject, UnitArchetype.s_teamTints[ (int)u.GetOwner().TeamColor] );
            }
        }

        public override void AddDemonMask(Sprite s, Color teamColor ) { 
            SpritePart demonMask = s.FindPart( GetDemonMaskName() );
            if( demonMask != null ) {
                demonMask.Visible = true;
            }

        }

        /// <summary>
        /// Each team branch assigns the six crest parts to the six variables in a different order.
        /// Whichever part lands in heroCrest is shown, and the rest are hidden. For example, Red
        /// puts crest_hero in heroCrest, Blue and Kurokawa put crest_crescent there, Purple puts
        /// crest_spring there, and Shogun puts SOTD_crest there. Any other team colour leaves every
        /// variable null, so no crest changes.
        /// </summary>
        public override void UpdateCrest(Sprite s, UnitArchetype.TeamColor teamColor ) {
            SpritePart heroCrest = null;
            SpritePart crescentCrest = null;
            SpritePart autumnCrest = null;
            SpritePart summerCrest = null;
            SpritePart springCrest = null;
            SpritePart sotdCrest = null;
            
            if( teamColor == UnitArchetype.TeamColor.Red ) {
                heroCrest		= s.FindPart( "Units\\GENERAL_parts\\crest_hero" );
                crescentCrest	= s.FindPart( "Units\\GENERAL_parts\\crest_crescent" );
                autumnCrest		= s.FindPart( "Units\\GENERAL_parts\\crest_autumn" );
                summerCrest		= s.FindPart( "Units\\GENERAL_parts\\crest_summer" );
                springCrest		= s.FindPart( "Units\\GENERAL_parts\\crest_spring" );
                sotdCrest		= s.FindPart( "Units\\GENERAL_parts\\SOTD\\SOTD_crest" );
            } else if( teamColor == UnitArchetype.TeamColor.Blue || teamColor == UnitArchetype.TeamColor.Kurokawa ) {
                crescentCrest   = s.FindPart( "Units\\GENERAL_parts\\crest_hero" );
                heroCrest       = s.FindPart( "Units\\GENERAL_parts\\crest_crescent" );
                autumnCrest		= s.FindPart( "Units\\GENERAL_parts\\crest_autumn" );
                summerCrest		= s.FindPart( "Units\\GENERAL_parts\\crest_summer" );
                springCrest		= s.FindPart( "Units\\GENERAL_parts\\crest_spring" );
                sotdCrest		= s.FindPart( "Units\\GENERAL_parts\\SOTD\\SOTD_crest" );
            } else if( teamColor == UnitArchetype.TeamColor.Yellow ) {
                crescentCrest   = s.FindPart( "Units\\GENERAL_parts\\crest_hero" );
                autumnCrest    = s.FindPart( "Units\\GENERAL_parts\\crest_crescent" );
                heroCrest		= s.FindPart( "Units\\GENERAL_parts\\crest_autumn" );
                summerCrest		= s.FindPart( "Units\\GENERAL_parts\\crest_summer" );
                springCrest		= s.FindPart( "Units\\GENERAL_parts\\crest_spring" );
                sotdCrest		= s.FindPart( "Units\\GENERAL_parts\\SOTD\\SOTD_crest" );
            } else if( teamColor == UnitArchetype.TeamColor.Green ) {
                crescentCrest   = s.FindPart( "Units\\GENERAL_parts\\crest_hero" );
                autumnCrest    = s.FindPart( "Units\\GENERAL_parts\\crest_crescent" );
                summerCrest    = s.FindPart( "Units\\GENERAL_parts\\crest_autumn" );
                heroCrest		= s.FindPart( "Units\\GENERAL_parts\\crest_summer" );
                springCrest		= s.FindPart( "Units\\GENERAL_parts\\crest_spring" );
                sotdCrest		= s.FindPart( "Units\\GENERAL_parts\\SOTD\\SOTD_crest" );
            } else if( teamColor == UnitArchetype.TeamColor.Purple ) {
                crescentCrest   = s.FindPart( "Units\\GENERAL_parts\\crest_hero" );
                autumnCrest    = s.FindPart( "Units\\GENERAL_parts\\crest_crescent" );
                summerCrest    = s.FindPart( "Units\\GENERAL_parts\\crest_autumn" );
                heroCrest    = s.FindPart( "Units\\GENERAL_parts\\crest_spring" );
                springCrest		= s.FindPart( "Units\\GENERAL_parts\\crest_summer" );
                sotdCrest		= s.FindPart( "Units\\GENERAL_parts\\SOTD\\SOTD_crest" );
            } else if( teamColor == UnitArchetype.TeamColor.Shogun ) {
                crescentCrest   = s.FindPart( "Units\\GENERAL_parts\\crest_hero" );
                autumnCrest    = s.FindPart( "Units\\GENERAL_parts\\crest_crescent" );
                summerCrest    = s.FindPart( "Units\\GENERAL_parts\\crest_autumn" );
                springCrest    = s.FindPart( "Units\\GENERAL_parts\\crest_summer" );
                sotdCrest    = s.FindPart( "Units\\GENERAL_parts\\crest_spring" );
                heroCrest    = s.FindPart( "Units\\GENERAL_parts\\SOTD\\SOTD_crest" );
            }

            // Only the part held in heroCrest becomes visible. Parts that are not found are
            // skipped.
            if( heroCrest       != null ) { heroCrest.Visible = true; }
            if( crescentCrest   != null ) { crescentCrest.Visible = false; }
            if( autumnCrest     != null ) { autumnCrest.Visible = false; }
            if( summerCrest     != null ) { summerCrest.Visible = false; }
            if( springCrest     != null ) { springCrest.Visible = false; }
            if( sotdCrest       != null ) { sotdCrest.Visible = false; }
        }


        //------------------------------------------------------------------------
        // Swap out the head and kimono parts to match the team.
        public static void UpdateFace(Sprite s, UnitArchetype.TeamColor teamColor, bool bDemon ) {
            // A null sprite is ignored. Hiding every face part first means no part from a previous
            // team stays visible after a recolour. Parts are addressed by fixed index, so the
            // sprite's part list needs at least 139 entries, in the order these indices assume.
            if( s == null ) return;
           SetAllFacePartsNotVisible( s );

            if( teamColor == TeamColor.Shogun ) {
                // The actor named "Akamoto" on the Shogun team uses its own set of indices,
                // different from other Shogun-team sprites.
                if( s.Actor != null && s.Actor.Name == "Akamoto" ) {
                    s.Parts[62].Visible = true; // kimono bottom
                    s.Parts[135].Visible = true; // kimono top
                    s.Parts[136].Visible = true; // neck
                    s.Parts[137].Visible = true; // face shadow
                    s.Parts[138].Visible = true; // face connect
                } else {
                    s.Parts[94].Visible = true; // head
                    s.Parts[95].Visible = true; // kimono top
                    s.Parts[93].Visible = true; // kimono bottom
                    s.Parts[96].Visible = true; // neck
                }

            } else if( teamColor == UnitArchetype.TeamColor.Red ) {
                // On the island, Yoko uses indices 129 to 132, and the demon flag chooses between
                // 130 and 131.
                if ( IsIslandYoko(s) ) {
                    s.Parts[129].Visible = true; // head
                    s.Parts[130].Visible = bDemon; // neck
                    s.Parts[131].Visible = !bDemon; // kimono bottom

                    s.Parts[132].Visible = true; // kimono top

                } else {
                    // Indices 61 and 63 appear only outside demon form, while 62, 60 and 64 always
                    // appear.
                    s.Parts[61].Visible = !bDemon; // _HEAD
                    s.Parts[62].Visible =  true; // kimono top
                    s.Parts[63].Visible =  !bDemon; // kimono bottom
                    s.Parts[60].Visible =  true; // neck
                    s.Parts[64].Visible =  true; // neck
                }
            } else if( teamColor ==UnitArchetype.TeamColor.Blue || teamColor == UnitArchetype.TeamColor.Kurokawa ) {
                // Blue and Kurokawa share the same parts. With the demon flag set, indices 19, 110
                // and 111 are hidden.
                s.Parts[18].Visible = true ; // math
                s.Parts[19].Visible = !bDemon; // math
                s.Parts[110].Visible = !bDemon ; // skull part
                s.Parts[111].Visible = !bDemon; // skull part
                s.Parts[116].Visible = true ; // top kimono
                s.Parts[117].Visible = true; // bottom kimono
            } else if( teamColor == UnitArchetype.TeamColor.Green ) {
                s.Parts[18].Visible = true ; // math
                s.Parts[19].Visible = !bDemon; // math
                s.Parts[112].Visible = !bDemon ; // skull part
                s.Parts[113].Visible = !bDemon; // skull part
                s.Parts[114].Visible = true ; // top kimono
                s.Parts[118].Visible = true ; // top kimono
                s.Parts[119].Visible = true; // bottom kimono
            } else if( teamColor == UnitArchetype.TeamColor.Yellow ) {
                s.Parts[62].Visible = true;
                s.Parts[109].Visible = !bDemon; // skull part
                s.Parts[104].Visible = !bDemon ; // skull part
                s.Parts[105].Visible = !bDemon; // skull part
                s.Parts[107].Visible = true ; // top kimono
                s.Parts[108].Visible = true; // bottom kimono
            } else if( teamColor == UnitArchetype.TeamColor.Purple ) {
                s.Parts[18].Visible = true ; // math
                s.Parts[109].Visible = !bDemon; // skull part
                s.Parts[106].Visible = !bDemon ; // skull part
            }
        }

        /// <summary>
        /// True only in campaign mode. A unit qualifies if its archetype is
        /// UnitArchetype_ShogunYoko or one derived from it. A world-map icon qualifies only when
        /// the current map index is 20 or higher. Any other actor returns false.
        /// </summary>
        private static bool IsIslandYoko(Sprite s) {
            if( !ScreenPlayLevel.InCampaignMode )
                return false;
            if( s == null )
                return false;
            var u = s.Actor as Unit;
            if( u != null ) {
                return u.GetArchetype() is UnitArchetype_ShogunYoko;
            }
            var ImIcon = s.Actor as ScreenWorldMap.UnitIcon;
            return ImIcon != null && ScreenWorldMap.CurrentMapIndex >= 20;
        }

        /// <summary>
        /// Hides every index that UpdateFace can show, plus index 20. Any index added to UpdateFace
        /// must also be added here, or it would stay visible after a team change.
        /// </summary>
        private static void SetAllFacePartsNotVisible(Sprite s) {
            if( s == null ) 
                return;
            s.Parts[18].Visible = false; // math
            s.Parts[19].Visible = false; // math
            s.Parts[109].Visible = false; // math

            s.Parts[20].Visible = false; // head
            s.Parts[94].Visible = false; // general_HEAD
            s.Parts[95].Visible = false; // general_HEAD
            s.Parts[104].Visible = false; // general_HEAD
            s.Parts[105].Visible = false; // general_HEAD
            s.Parts[106].Visible = false; // general_HEAD

            s.Parts[110].Visible = false; // general_HEAD
            s.Parts[111].Visible = false; // general_HEAD
            s.Parts[112].Visible = false; // general_HEAD
            s.Parts[113].Visible = false; // general_HEAD
            s.Parts[114].Visible = false; // general_HEAD

            s.Parts[61].Visible = false; // _HEAD
            s.Parts[62].Visible = false; // _TOP
            s.Parts[63].Visible = false; // _BOTTOM
            s.Parts[60].Visible = false; // _BOTTOM neck
            s.Parts[64].Visible = false; // _BOTTOM neck

            s.Parts[93].Visible = false; // BOTTOM
            s.Parts[96].Visible = false; // BOTTOM

            s.Parts[107].Visible = false; // KIMONO
            s.Parts[108].Visible = false; // BOTTOM

            s.Parts[116].Visible = false; // BOTTOM
            s.Parts[117].Visible = false; // BOTTOM

            s.Parts[118].Visible = false; // BOTTOM
            s.Parts[119].Visible = false; // BOTTOM

            s.Parts[129].Visible = false; // HEAD
            s.Parts[130].Visible = false; // BOTTOM
            s.Parts[131].Visible = false; // BOTTOM
            s.Parts[132].Visible = false; // top
            s.Parts[135].Visible = false; // top
            s.Parts[136].Visible = false; // top
            s.Parts[137].Visible = false; // top
            s.Parts[138].Visible = false; // top
        }
        /// <summary>
        /// The base tint runs first, and then the face parts are set for the normal (non-demon)
        /// form.
        /// </summary>
        public override void TintUnit(Sprite s, UnitArchetype.TeamColor teamColor ) { 
            base.TintUnit(s, teamColor);
            UpdateFace( s, teamColor, false );
        }
    }
}
