/*
 * Defines special shogun-style units. Each one adjusts the stats of its parent archetype, swaps in
 * its own primary or activated attack, and extends tinting with blade particle effects or fixed
 * health. Yoko overrides the shogun's skull, jaw and sound choices and skips the mask. The Shogun
 * of the Dead and Winter Goddess set their health from TintUnit unless a save game is loading, so
 * saved health is kept. The island variants call BaseTintUnit instead of their parent's TintUnit,
 * which keeps the parent's frozen-blade effects off and lets them add fire-blade effects instead.
 */
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA;
using Microsoft.Xna.Framework;
using TBS.Properties;

namespace TBS
{
    public class UnitArchetype_ShogunYoko : UnitArchetype_Shogun
    {
        public UnitArchetype_ShogunYoko(string name) : base(name) {}

        public override void AddDemonMask(Sprite s, Color teamColor) { 
            // don't do head swap, she has no skull
        }

        public override string GetAttackYellSoundCue() {		
            return "AttackYell_Yoko";
        }
        public override string GetActivateSoundCue() {
            // The cue depends on a static flag read on each call, so the same unit changes voice
            // once that flag is set.
            if( Script_Island4.s_bPostReveal )
                return "Activate_YokoLady";
            else
                return "Activate_YokoMan";
        }


        public override string GetSkullPartName(Unit u) {
            // The skull and jaw are fixed names, whatever the team, which replaces the shogun's
            // choice based on team.
            return "Units\\GENERAL_parts\\Yoko_skull";
        }

        public override string GetJawPartName(Unit u) {
            return "Units\\GENERAL_parts\\Yoko_chin";
        }
    }

    public class UnitArchetype_ShogunOfTheDead : UnitArchetype_Shogun
    {
        public UnitArchetype_ShogunOfTheDead( string name ) : base( name ) {
			m_offense = 3;
            m_defense = 4;
            // Maximum health is 18, the same value that TintUnit writes into Health.
            m_healthMax = 18;
			
			// remove shogun only benefits
            m_attackImpulseReduce = 0;
            m_attackImpulseMax = 0;
            m_attackImpulseMin = 0;

            m_moveRange = 26;
        }
        /// <summary>
        /// Both scales are fixed at 1.25, and the setters ignore writes, so assigning either scale
        /// has no effect and the demon form is no larger than normal.
        /// </summary>
        public override float DefaultScale { get { return 1.25f; } set{} }
        public override float DemonScale { get { return 1.25f; } set{} }

        public override void TintUnit(Sprite s, UnitArchetype.TeamColor teamColor) {
            base.TintUnit(s, teamColor );

            // Skipped while a save game is loading, so the saved health is kept. Otherwise, each
            // call to TintUnit resets health to 18.
            if( s != null && s.Actor is Unit && !ScreenPlayLevel.IsSaveGame )
			(s.Actor as Unit).Health = 18;

            var u = s != null ? s.Actor as Unit : null;
            if( u != null ) { // FX!
                // Adds two frozen-blade effects on every call, each given its own int array.
                u.AddParticles(new UnitFrozenBladeFX(u, new int[] { 24, 10 }));
                u.AddParticles(new UnitFrozenBladeFX(u, new int[] { 28, 27 }));
            }
        }

        /// <summary>
        /// Only the activated primary set changes, to a single freeze attack. The normal primary
        /// actions are still inherited.
        /// </summary>
        public override UnitAction[] GetActivatedPrimaryActions() {
            return new UnitAction[] {
                new UnitAction_FreezeAttack(),
            };
        }
    }

    public class UnitArchetype_ShogunOfTheDeadIsland : UnitArchetype_ShogunOfTheDead
    {
        public UnitArchetype_ShogunOfTheDeadIsland(string name) : base(name) { }

        public override UnitAction[] GetActivatedPrimaryActions() {
            return new UnitAction[] {
                new UnitAction_FireAttack(),
            };
        }
        
        public override void TintUnit(Sprite s, UnitArchetype.TeamColor teamColor) {
            // BaseTintUnit is called instead of base.TintUnit, which would add frozen-blade
            // effects. UpdateFace is then called directly to do the face swap that the shogun's
            // TintUnit would otherwise have done.
            BaseTintUnit(s, teamColor );
            UpdateFace( s, teamColor, false );

            if( s != null && s.Actor is Unit && !ScreenPlayLevel.IsSaveGame )
			(s.Actor as Unit).Health = 18;

            var u = s != null ? s.Actor as Unit : null;
            if( u != null ) { // FX!
                u.AddParticles(new UnitFireBladeFX(u, new int[] { 24, 10 }));
                u.AddParticles(new UnitFireBladeFX(u, new int[] { 28, 27 }));
            }
        }
    }

    public class UnitArchetype_ShogunGuard : UnitArchetype_Infantry
    {
        public UnitArchetype_ShogunGuard(string name) : base( name ) {
            // Unlike the island guard, this guard keeps the infantry's impulse range and changes
            // only the reduce factor.
            m_attackImpulseReduce = 0.5f;
        }

        public override UnitAction[] GetPrimaryActions() {
            return new UnitAction[] {
                new UnitAction_FreezeAttack(),
            };
        }

        public override void TintUnit(Sprite s, UnitArchetype.TeamColor teamColor) {
            base.TintUnit(s, teamColor );

            var u = s != null ? s.Actor as Unit : null;
            if( u != null ) { // FX!
                // Adds one frozen-blade effect after the infantry tint.
                u.AddParticles(new UnitFrozenBladeFX(u, new int[]{ 14, 5 }));
            }
        }
    }

	public class UnitArchetype_ShogunGuardIsland : UnitArchetype_Infantry
	{
		public UnitArchetype_ShogunGuardIsland(string name) : base(name) {
			m_attackImpulseReduce = 0.5f;

			// remove shogun only benefits
            m_attackImpulseMax = 0;
            m_attackImpulseMin = 0;
		}

		public override UnitAction[] GetPrimaryActions() {
			return new UnitAction[] {
				new UnitAction_FireAttack(),
			};
		}
		
        public override void TintUnit(Sprite s, UnitArchetype.TeamColor teamColor) {
            // Uses BaseTintUnit rather than base.TintUnit, then adds one fire-blade effect in
            // place of the frozen one.
            BaseTintUnit(s, teamColor );
			
			var u = s != null ? s.Actor as Unit : null;
			if( u != null ) { // FX!
				u.AddParticles(new UnitFireBladeFX(u, new int[]{ 14, 5 }));
			}
        }

	}

	public class UnitArchetype_ShogunArcherIsland : UnitArchetype_Archer
	{
		public UnitArchetype_ShogunArcherIsland(string name) : base(name) {
			m_attackImpulseReduce = 0.95f;
		}

		public override UnitAction[] GetPrimaryActions() {
			return new UnitAction[] {
				new UnitAction_FireAttack(),
			};
		}
		
        public override void TintUnit(Sprite s, UnitArchetype.TeamColor teamColor) {
            // Same pattern as the island guard, but with a three-entry array for the fire-blade
            // effect.
            BaseTintUnit(s, teamColor );
			
			var u = s != null ? s.Actor as Unit : null;
			if( u != null ) { // FX!
				u.AddParticles(new UnitFireBladeFX(u, new int[]{ 2, 3, 5 }));
			}
        }
	}

	public class UnitArchetype_WinterGoddess : UnitArchetype
    {
        public UnitArchetype_WinterGoddess(string name) : base(name) {
            // The goddess creates no skull, and the AI does not issue orders to her.
            m_bCreateSkull = false;
            m_bAIOrderIssue = false;

            m_purchaseName = AllResources.UNIT_WINTERGODDESS;

            m_offense = 4;
            m_defense = 4;
            m_healthMax = 12;

            // She cannot move, and her attack range has a minimum of 999999 above a maximum of -1,
            // so no distance lies inside it. She also has zero attacks per turn.
            m_moveRange = 0;
            m_bRangedAttack = false;
            m_attackRangeMin = 999999;
            m_attackRangeMax = -1;
            m_attackImpulseReduce = 0;
            m_attacksPerTurn = 0;
        }

        public override void TintUnit(Sprite s, UnitArchetype.TeamColor teamColor) {
            base.TintUnit(s, teamColor );

            var u = s != null ? s.Actor as Unit : null;
            if( u != null ) {
                // A dead goddess is hidden. A living one has its health reset to 12, which matches
                // m_healthMax, unless a save game is loading.
                if( u.IsDead() ) {
                    u.Visible = false;
                } else {
                    if( !ScreenPlayLevel.IsSaveGame )
                        (s.Actor as Unit).Health = 12 ;
                }
                // A single idle state instance replaces both the "idle" and "non_playable" states,
                // so both play the "IDLE lvl3" animation.
                AnimState idleState = new AnimState_Idle("IDLE lvl3");
                u.AnimSM.ReplaceState("idle", idleState);
                u.AnimSM.ReplaceState("non_playable", idleState);
            }
        }

        public override UnitAction[] GetPrimaryActions() {
            return new UnitAction[] {
                new UnitAction_SpellWinterGoddess(),
            };
        }

        public override string		GetSpriteName()			{ return "Anims/Units/WinterGoddess.ase"; }

        /// <summary>
        /// Every animation gets the same phase length of 0.5, whatever its name.
        /// </summary>
        public override float GetNormalizedPhaseLength(SpriteAnim anim) {
            return 1/2f;
        }

        public override bool CanAttackThruCollision() {
            return true;
        }

        public override string GetSkullPartName(Unit u) {
            return "Units\\Yuki\\Yuki_Face";
        }
    }
}
