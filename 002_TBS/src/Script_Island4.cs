/*
 * Scripts a level as a run of command objects, created in the constructor in the order they are
 * written. The run covers an opening cutscene, a first battle, a confrontation that starts on the
 * "TopBattle" message, a final battle, and an ending clash once the Hero's attack on Akamoto is
 * judged lethal. Side scenes are registered as tutorial tips from CallFunc steps, and each pairs a
 * wait command with a scene that suspends and then continues the battle. The static s_bPostReveal
 * flag is set by Reveal partway through the run and cleared in Enter, RestoreToIndex and Exit; it
 * picks which Sakura scene variant plays. Enter and RestoreToIndex subscribe to unit-attack
 * messages, which ReceiveMessage turns into Akamoto taunts, and they swap in fixed camera motion
 * values that Exit puts back.
 */
using System;
using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.Messaging;
using TBS;
using TBS.ScriptCommands;
using TBS.Properties;
using AngelXNA.UI;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using AngelXNA.Util;

namespace TBS
{
	/// <summary>
	/// Implements IMessageListener so the Switchboard subscription made in Enter can deliver
	/// UnitAttack messages to ReceiveMessage.
	/// </summary>
	public class Script_Island4 : MapScript, IMessageListener
	{
		/// <summary>
		/// Every enemy on this map gets the Shogun team color, whatever map position is passed in.
		/// </summary>
		public override UnitArchetype.TeamColor GetEnemyColor ( int mapPos )
		{
			return UnitArchetype.TeamColor.Shogun;
		}

		/// <summary>
		/// Camera motion values found on entry, kept so Exit can write them back after the script's
		/// own 400/600/200 settings.
		/// </summary>
		float m_oldCamAccel;
		float m_oldCamDecel;
		float m_oldCamSpeed;

		/// <summary>
		/// Static so the static Reveal, IsPreReveal and IsPostReveal callbacks can reach it; true
		/// once the script has passed its Reveal step.
		/// </summary>
		public static bool s_bPostReveal;

		/// <summary>
		/// Cycles 0, 1, 2 over qualifying attacks on Akamoto; a taunt is queued only when it reads
		/// 0, so the 1st, 4th, 7th and later such attacks each produce one.
		/// </summary>
		int m_lastSotDHealthyAttackCounter;

		public
		override void Enter ()
		{
			// Cleared first so a fresh run starts with the pre-reveal Sakura variant.
			s_bPostReveal = false;
			Switchboard.Instance.Subscribe( Messages.UnitAttack.Name, this );

			// Saved before being overwritten below so Exit can restore the camera the level had.
			m_oldCamAccel = World.Instance.Camera.Acceleration;
			m_oldCamDecel = World.Instance.Camera.Deceleration;
			m_oldCamSpeed = World.Instance.Camera.Speed;

			World.Instance.Camera.Acceleration = 400;
			World.Instance.Camera.Deceleration = 600;
			World.Instance.Camera.Speed = 200;

			m_lastSotDHealthyAttackCounter = 0;

			base.Enter ();
		}

		public
		override void RestoreToIndex ( int savedCommandIndex )
		{
			s_bPostReveal = false;
			Switchboard.Instance.Subscribe( Messages.UnitAttack.Name, this );

			// A value already equal to the script's setting is not saved, so a camera still
			// carrying 400, 600 or 200 from an earlier Enter keeps the earlier saved value for
			// Exit.
			if ( World.Instance.Camera.Acceleration != 400 ) //don't want to restore a modified camera
				m_oldCamAccel = World.Instance.Camera.Acceleration;
			if ( World.Instance.Camera.Deceleration != 600 ) //don't want to restore a modified camera
				m_oldCamDecel = World.Instance.Camera.Deceleration;
			if ( World.Instance.Camera.Speed != 200 ) //don't want to restore a modified camera
				m_oldCamSpeed = World.Instance.Camera.Speed;

			World.Instance.Camera.Acceleration = 400;
			World.Instance.Camera.Deceleration = 600;
			World.Instance.Camera.Speed = 200;

			m_lastSotDHealthyAttackCounter = 0;

			base.RestoreToIndex( savedCommandIndex );
		}

		public
		override void Exit ( bool bIsLevelExiting )
		{
			// Unsubscribing stops taunts once the script is over; the camera gets back the values
			// saved on entry.
			s_bPostReveal = false;
			Switchboard.Instance.Unsubscribe( Messages.UnitAttack.Name, this );

			World.Instance.Camera.Acceleration = m_oldCamAccel;
			World.Instance.Camera.Deceleration = m_oldCamDecel;
			World.Instance.Camera.Speed = m_oldCamSpeed;
			base.Exit ( bIsLevelExiting );
		}

		#region Migrated Code

		/// <summary>
		/// Index 0 to 4 of the last taunt ReceiveMessage picked, or -1 before any pick; used to
		/// avoid the same line twice in a row.
		/// </summary>
		int	m_lastSotDTip					= -1;

		/// <summary>
		/// Commands below are created in run order; CallFunc steps call the given method when the
		/// run reaches them.
		/// </summary>
		public Script_Island4()
		{
			// Sakura starts hidden and the top group starts with AI objective movement off; these
			// units get movement back after the TopBattle message.
			new TBS.ScriptCommands.UseCamera( "MainCamera", -1 );
			new SetActorVisible( "Sakura", false );
			new AIObjectiveMoveEnable( "Akamoto", false );
			new AIObjectiveMoveEnable( "TopInf1", false );
			new AIObjectiveMoveEnable( "TopInf2", false );
			new AIObjectiveMoveEnable( "TopInf3", false );
			new AIObjectiveMoveEnable( "TopArc1", false );
			new AIObjectiveMoveEnable( "ShogunGuard1", false );
			new AIObjectiveMoveEnable( "ShogunGuard2", false );
			new AIObjectiveMoveEnable( "TopFox1", false );

			new Script_Winter4.ConvertDemons();
			new TriggerFadeFromBlack( 2.0f );

			// Commentary
			new DevCommentary( "Commentary_Island_4" );

			//----------------------------
			// Play Cutscene
			//----------------------------
			new Timer ( 0.5f );
			new UseCamera( "SOTDCam", 1.5f );
			new Timer ( 0.5f );
			new UseCamera( "HeroCam", 3.0f );
			new SpeechBubble( "Hero", AllResources.ISLAND_4_1_HERO_FOUND );
			new UseCamera( "SOTDCam", 1.0f );
			new SpeechScene( "ISLAND_4_1SCNA" );
			new UseCamera( "HeroCam", 1.0f );
			new SpeechBubble( "Hero", AllResources.ISLAND_4_1_HERO_WHAT );
			new SpeechBubble( "Hero", AllResources.ISLAND_4_1_HERO_TWISTED );
			new UseCamera( "SOTDCam", 1.0f );
			new SpeechBubble( "Akamoto", AllResources.ISLAND_4_1_AKAMOTO_JOB );
			new UseCamera( "HeroCam", 1.0f );
			new SpeechBubble( "Hero", AllResources.ISLAND_4_1_HERO_REMEMBER );
			new UseCamera( "SOTDCam", 0.4f );
			new SpeechBubble( "Akamoto", AllResources.ISLAND_4_1_AKAMOTO_DESTROY );
			new UseCamera( "MainCamera", -1, false);
			new CameraFrameActors( 50f, "Hero" );
			new Timer( 0.5f );
			new SpeechBubble( "Hero", AllResources.ISLAND_4_1_HERO_GULP );
			new SpeechBubble( "Hero", AllResources.ISLAND_4_1_HERO_TOP );
			new CameraFrameClear();

			//--------------------------------------------------
			new CallFunc( RegisterSotDDamageScene );
			new CallFunc( RegisterSakuraSceneVariants );
			new StartBattle();
			new SetMissionText( AllResources.MISSION_KILLGENERAL );
			new CallFunc( SotdDmgLimitFinal );

			new CallFunc( RegisterOniSpawn );
			// Once the player's turn comes, the battle is paused for a short exchange between the
			// units returned by the two fallback finders, then continued.
			new WaitForPlayerTurn( 0 );
			new SuspendBattle();

			new CameraFrameActors( 30f, FindInfFallback );
			new SpeechBubble( FindInfFallback, AllResources.ISLAND_4_2_INF_WATCHOUT);
			new SpeechBubble( FindInfFallback, AllResources.ISLAND_4_2_INF_SWORD );
			new CameraFrameActors( 40f, FindInfFallback, FindCavFallback );
			new Timer( 0.5f );
			new SpeechBubble( FindCavFallback, AllResources.ISLAND_4_2_CAV_HOW );
			new SpeechBubble( FindInfFallback, AllResources.ISLAND_4_2_INF_LAVA );
			new CameraFrameClear();
			new ContinueBattle();

			// The first battle phase lasts until the TopBattle message arrives.
			new WaitForMsg( "TopBattle" );

			// After this bookmark, script-only mode and DisableTriggers turn off the three
			// top-battle trigger areas before the top group is allowed to move.
			AddBookmark();
			new SendMsg( Messages.ModeScriptOnly );
			new CallFunc( DisableTriggers );
			new AIObjectiveMoveEnable( "Akamoto", true );
			new AIObjectiveMoveEnable( "TopInf1", true );
			new AIObjectiveMoveEnable( "TopInf2", true );
			new AIObjectiveMoveEnable( "TopInf3", true );
			new AIObjectiveMoveEnable( "TopArc1", true );
			new AIObjectiveMoveEnable( "ShogunGuard1", true );
			new AIObjectiveMoveEnable( "ShogunGuard2", true );
			new AIObjectiveMoveEnable( "TopFox1", true );
			// The camera move and both armies' moves to their battle positions are grouped in one
			// CmdAll so they run together.
			new CmdAll(
				new UseCamera( "TopBattleCamera", 3 ),
				new MoveArmyToBattlePos( 0, "HeroMovFight" ),
				new MoveArmyToBattlePos( 1, "SOTDMovFight" )
				);

			new CameraFrameActors( 30f, "Hero" );
			new Timer( 0.65f );
			new SpeechBubble( "Hero", AllResources.ISLAND_4_REVEAL_HERO_REMEMBER );
			new CameraFrameActors( 30f, "Akamoto" );
			new Timer( 0.5f );
			new SpeechBubble( "Akamoto", AllResources.ISLAND_4_REVEAL_AKAMOTO_VOICE );
			new CameraFrameActors( 40f, "Hero" );
			new Timer( 0.8f );
			new SpeechBubble( "Hero", AllResources.ISLAND_4_REVEAL_HERO_IAM );
			new CameraFrameActors( 20f, "Hero" );
			new Timer( 0.7f );
			// Reveal sets s_bPostReveal, so a Sakura scene fired from here on plays the
			// post-reveal variant; ReplaceYokoTalk runs before the TakeMaskOff animation, so the
			// lines after it use the MaskOff talk state.
			new CallFunc( Reveal );
			new CallFunc( ReplaceYokoTalk );
			new PlayAnim( "Hero", "TakeMaskOff", false, true );
			new SpeechBubble( "Hero", AllResources.ISLAND_4_REVEAL_HERO_WIFE );
			new UseCamera( "AkamotoReactionCam", -1 );	// activate cam
			new CameraFrameActors( 20f, "Akamoto" );
			new CameraShake( 10f, 1f );
			new SpeechBubble( "Akamoto", AllResources.ISLAND_4_REVEAL_AKAMOTO_WHAT );
			new Timer( 1.0f );
			new SpeechBubble( "Akamoto", AllResources.ISLAND_4_REVEAL_AKAMOTO_HOW );
			new UseCamera( "TopBattleCamera", -1, false );
			new CameraFrameActors( 40f, "Hero" );
			new Timer( 0.7f );
			new SpeechBubble( "Hero", AllResources.ISLAND_4_REVEAL_HERO_LEAD );
			new SpeechBubble( "Hero", AllResources.ISLAND_4_REVEAL_HERO_HOUSE );
			new SpeechBubble( "Hero", AllResources.ISLAND_4_REVEAL_HERO_ARMOR );
			new CameraFrameActors( 40f, "Akamoto" );
			new Timer( 0.3f );
			new SpeechBubble( "Akamoto", AllResources.ISLAND_4_REVEAL_AKAMOTO_WHOA );
			new SpeechBubble( "Akamoto", AllResources.ISLAND_4_REVEAL_AKAMOTO_NOT );
			new SpeechBubble( "Akamoto", AllResources.ISLAND_4_REVEAL_AKAMOTO_TAKE5 );

			new CameraFrameActors( 40f, "Hero" );
			new Timer( 0.6f );
			new SpeechBubble( "Hero", AllResources.ISLAND_4_REVEAL_HERO_QUESTION );
			new SpeechBubble( "Hero", AllResources.ISLAND_4_REVEAL_HERO_SAKURA );

			new CameraFrameActors( 30f, "Akamoto" );
			new Timer( 0.7f );
			new SpeechBubble( "Akamoto", AllResources.ISLAND_4_REVEAL_AKAMOTO_DEATH );
			new CameraFrameActors( 40f, "Akamoto" );
			new SpeechBubble( "Akamoto", AllResources.ISLAND_4_REVEAL_AKAMOTO_NOTHING );

			new CameraFrameActors( 40f, "Hero", "Akamoto" );
			new SpeechBubble( "Hero", AllResources.ISLAND_4_REVEAL_HERO_HITON );

			new CameraFrameActors( 25f, "ShogunGuard1" );
			new Timer( 0.3f );
			new SpeechBubble( "ShogunGuard1", AllResources.ISLAND_4_REVEAL_GUARD_OUT );

			new CameraFrameActors( 40f, "Hero", "Akamoto" );
			new Timer( 0.6f );
			new SpeechBubble( "Hero", AllResources.ISLAND_4_REVEAL_HERO_PLACE );
			new SpeechBubble( "Akamoto", AllResources.ISLAND_4_REVEAL_AKAMOTO_GULP );
			new CameraFrameClear();

			// TurnOffMask puts back the standard talk and idle states before the final battle, and
			// a checkpoint is saved before fighting resumes.
			new CallFunc( TurnOffMask );
			new AIBldgHauntEnable( "BottomSummonShrine", false );
			new CheckpointSave();
			new UseCamera( "MainCamera", -1, false );
			new StartBattle();

			// Blocks until the Hero's attack on Akamoto is computed as lethal; the tip behind this
			// wait cancels that attack so the scripted clash below takes its place.
			new WaitForAkamotoPreDeath();
			AddBookmark();
			new SendMsg( Messages.ModeScriptOnly );
			// Places YokoDeathBlowPos 5 units to the Hero's side of Akamoto and resizes both units
			// before the clash.
			new CallFunc( MoveYokoDeathBlowPos );
			// Nudges the Hero 0.01 further to the side it is already on: right when
			// HeroOnRightOfAkamoto is true, otherwise left.
			new Conditional( HeroOnRightOfAkamoto, new Teleport( "Hero", "Hero", new Vector2(0.01f, 0) ), new Teleport( "Hero", "Hero", new Vector2(-0.01f, 0) ) );
			// Both clash animations and the Hero's move to YokoDeathBlowPos are grouped in one
			// CmdAll with a 2.125 s timer.
			new CmdAll(
				new PlayAnim( "Hero", "Yoko_IntoClash", false, false ),
				new PlayAnim( "Akamoto", "Into_Clash", false, false ),
				new MoveTo( "Hero", "YokoDeathBlowPos", false, 0.4f, true ),
				new Timer( 2.125f )
			);
			new CallFunc( StartIslandCutScene );
			// The achievement is awarded only if TestUnitCount finds 10 or more alive units at
			// this point.
			new Conditional( TestUnitCount, new AwardAchievement( AchievementType.COMPLETE_ISLAND_WITH_XX_UNITS ) );

			new DestroyBoundaries();
			new SendMsg( Messages.ModeLevelComplete );
			AddBookmark();
	}

		/// <summary>
		/// Checks the owner at map position 0 and returns false if there is none; for example, 9
		/// alive units gives false and 10 gives true.
		/// </summary>
		private bool TestUnitCount()
		{
			UnitOwner owner = Util.GetPlayerByMapPos( 0 );
			if ( owner != null && owner.AliveUnits.Count >= 10 )
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Completes once GetMonk finds an alive FoxMonk-archetype unit.
		/// </summary>
		public class WaitForFoxMonkSpawn : Command
		{
			/// <summary>
			/// Scans map position 0, then 1, and returns the first FoxMonk found, skipping the unit
			/// named TopFox1 at position 1. A position-0 monk therefore wins over one at position
			/// 1. The Sakura scenes also use it as the anchor for their teleport.
			/// </summary>
			public static AngelXNA.Actors.Actor GetMonk ()
			{
				for ( int iColor = 0; iColor < 2; ++iColor )
				{
					UnitOwner owner = Util.GetPlayerByMapPos( iColor );
					if ( owner != null )
					{
						for ( int iUnit = 0; iUnit < owner.AliveUnits.Count; ++iUnit )
						{
							if ( iColor == 1 && owner.AliveUnits[iUnit].Name == "TopFox1" )
								continue;
							if ( owner.AliveUnits[iUnit] != null && owner.AliveUnits[iUnit].GetArchetype() is UnitArchetype_FoxMonk )
								return owner.AliveUnits[iUnit];
						}
					}
				}

				return null;
			}

			public override bool IsComplete ()
			{
				return GetMonk() != null;
			}
		}

		/// <summary>
		/// Completes when the nested AkamotoDeathTip finds the Hero's current attack would kill
		/// Akamoto; s_bDone is static so that tip can set it.
		/// </summary>
		public class WaitForAkamotoPreDeath : Command
		{
			static bool s_bDone;

			public override void Enter ()
			{
				base.Enter();
				// Reset before the tip is registered so a repeated run does not complete at once
				// from an old true value.
				s_bDone = false;
				TutorialTipManager.Instance.RegisterTip( new AkamotoDeathTip() );
			}

			public override bool IsComplete ()
			{
				return s_bDone;
			}

			/// <summary>
			/// Render draws nothing and the display settings turn off screen blocking, sound,
			/// button prompts and highlights, so the tip shows nothing; its work is done in
			/// HasPerformed.
			/// </summary>
			class AkamotoDeathTip : TBSTutorialTip
			{
				public AkamotoDeathTip()
					: base()
				{
					DisableScreen = false;
					DisplayDuration = -1;
					RequireButtonPress = false;
					PlaySound = false;
					ClearWhenPaused = false;
					HighlightSelectedActor = false;
					HighlightTargetActor = false;
				}

				public override void Render( AngelXNA.Infrastructure.Camera aCamera, Microsoft.Xna.Framework.Graphics.GraphicsDevice aDevice )
				{
					//don't render
				}

				/// <summary>
				/// Edge flag: damage is checked once each time the Hero enters an attack on
				/// Akamoto, not on every call while that attack lasts.
				/// </summary>
				bool m_bWasAttackingAkamoto = false;

				public override bool HasPerformed ()
				{
					Unit Akamoto = Actor.GetNamed( "Akamoto" ) as Unit;
					Unit Yoko = Actor.GetNamed( "Hero" ) as Unit;
					// Counts only while the Hero is owned by the player, is in ACTION mode and has
					// Akamoto as its raw target.
					if ( Yoko != null && Akamoto != null && Yoko.GetMode() == Unit.Modes.ACTION && Yoko.GetRawTarget() == Akamoto && ScreenPlayLevel.GetPlayer() == Yoko.GetOwner() )
					{
						if ( !m_bWasAttackingAkamoto )
						{
							m_bWasAttackingAkamoto = true;
							// Example: with Akamoto at 4 health, a computed hit of 5 sets s_bDone.
							// A hit of 3 does not, and no new check happens until the Hero leaves
							// and re-enters this attack state.
							int dmg = Yoko.CalcDamage( Akamoto, false );
							if ( dmg >= Akamoto.Health )
							{
								WaitForAkamotoPreDeath.s_bDone = true;
							}
						}
					}
					else
					{
						m_bWasAttackingAkamoto = false;
					}

					// Once done, the Hero is removed from the action manager and the manager is
					// cleared. The rush attack state ends and Akamoto's counter-attack handler is
					// cleared, which cancels the normal attack ahead of the scripted clash.
					if ( WaitForAkamotoPreDeath.s_bDone )
					{
						UnitActionManager.Instance.ScriptRemove( Yoko );
						UnitActionManager.Instance.Clear();
						Yoko.AnimSM.EndState( "attack_rush" );
						Akamoto.ClearCounterAttackAnimHandler();
					}

					return WaitForAkamotoPreDeath.s_bDone;
				}
			}
		}

		/// <summary>
		/// Registers two separate oni spawn tips, one for the top and one for the right.
		/// </summary>
		void RegisterOniSpawn()
		{
			TutorialTipManager.Instance.RegisterTip( new TT_WaitForCommand( "Island4SpawnOniTop", new WaitAndSpawnOni( "SpawnOniTop", "spawn_oni_top" ) ) );
			TutorialTipManager.Instance.RegisterTip( new TT_WaitForCommand( "Island4SpawnOniRight", new WaitAndSpawnOni( "SpawnOniRight", "spawn_oni_right" ) ) );
		}

		void StartIslandCutScene()
		{
			World.Instance.GameManager.AddDialog( new DialogCutsceneIsland() );
		}

		/// <summary>
		/// Each trigger is found by name and skipped if it is missing or is not a UnitTriggerArea.
		/// </summary>
		void DisableTriggers()
		{
			UnitTriggerArea trigger = Actor.GetNamed( "TopBattleTrigger" ) as UnitTriggerArea;
			if ( trigger != null )
				trigger.TriggerEnabled = false;
			trigger = Actor.GetNamed( "TopBattleWarn" ) as UnitTriggerArea;
			if ( trigger != null )
				trigger.TriggerEnabled = false;
			trigger = Actor.GetNamed( "TopBattleApproach" ) as UnitTriggerArea;
			if ( trigger != null )
				trigger.TriggerEnabled = false;
		}

		/// <summary>
		/// Tries infantry, then archer, then cavalry, and finally Skully from Script_Island1.
		/// </summary>
		Actor FindInfFallback()
		{
			Actor Inf = Util.FindPlayerInfantry();
			if ( Inf != null ) return Inf;
			Inf = Util.FindPlayerArcher();
			if ( Inf != null ) return Inf;
			Inf = Util.FindPlayerCavalry();
			if ( Inf != null ) return Inf;
			Inf = Script_Island1.GetSkully();
			return Inf;
		}

		/// <summary>
		/// Tries cavalry, then archer, then infantry, then the general. Both finders feed the same
		/// scene, so with infantry and cavalry both alive the two speakers differ.
		/// </summary>
		Actor FindCavFallback()
		{
			Actor Cav = Util.FindPlayerCavalry();
			if ( Cav != null ) return Cav;
			Cav = Util.FindPlayerArcher();
			if ( Cav != null ) return Cav;
			Cav = Util.FindPlayerInfantry();
			if ( Cav != null ) return Cav;
			return Util.FindPlayerGeneral();
		}

		/// <summary>
		/// Swaps the Hero's talk, sleeping-talk and idle states for MaskOff animations, with the
		/// talk state looping. It also adds the non-interruptible clash states the ending plays.
		/// Akamoto's state is added only if he is found, and nothing is added if the Hero is
		/// missing.
		/// </summary>
		void ReplaceYokoTalk()
		{
			Unit Yoko = Actor.GetNamed( "Hero" ) as Unit;
			if ( Yoko == null ) return;
			AnimState aState;
			aState = new AnimState_PlayCustomSynced( "MaskOffTalking" );
			aState.Looping = true;
			Yoko.AnimSM.ReplaceState( "talk", aState );
			Yoko.AnimSM.ReplaceState( "talk_sleeping", aState );
			aState = new AnimState_Idle("MaskOffIdle");
			Yoko.AnimSM.ReplaceState( "idle", aState );

			// hack in a new attack
			aState = new AnimState_NoInterrupt("Yoko_IntoClash");
			Yoko.AnimSM.AddState( "Yoko_IntoClash", aState );
			Unit Akamoto = Actor.GetNamed( "Akamoto" ) as Unit;
			if ( Akamoto != null )
			{
				aState = new AnimState_NoInterrupt( "Into_Clash" );
				Akamoto.AnimSM.AddState( "Into_Clash", aState );
			}
		}

		/// <summary>
		/// The Sakura scene waits for WaitForFoxMonkSpawn, then IsPreReveal chooses the variant.
		/// Since the condition is passed as a method, the result depends on whether Reveal has run
		/// by then.
		/// </summary>
		void RegisterSakuraSceneVariants()
		{
			TutorialTipManager.Instance.RegisterTip( new TT_WaitForCommand( "Island4Sakura",
				new WaitForFoxMonkSpawn(),
				new Conditional( IsPreReveal,
					new CmdQ( 
						new SuspendBattle( false ),
						new Teleport( "Sakura", WaitForFoxMonkSpawn.GetMonk, new Vector2( -10, 15 ) ),
						new PlayAnim( "Sakura", "Appear", false ),
						new SetActorVisible( "Sakura", true ),
						new CameraFrameActors( 50f, "Sakura" ),
						new Timer( 1f ),
						new SpeechBubble( "Sakura", AllResources.ISLAND_4_SAKURA_SAKURA_SUMMONED ),
						new Conditional( WasPlayerFox,
							new CmdQ( 
								new CameraFrameActors( 50f, "Sakura", "Hero" ),
								new Timer( 0.8f ),
								new SpeechBubble( "Sakura", AllResources.ISLAND_4_SAKURA_SAKURA_ITSYOU )
							)
						),
						new CameraFrameActors( 90f, "Akamoto" ),
						new Timer( 1.1f ),
						new SpeechBubble( "Akamoto", AllResources.ISLAND_4_SAKURA_PREREVEAL_AKAMOTO_DONTBE ),
						new CameraFrameActors( 90f, "Sakura" ),
						new Timer( 1.1f ),
						new SpeechBubble( "Sakura", AllResources.ISLAND_4_SAKURA_PREREVEAL_SAKURA_DISAPPEAR ),
						new PlayAnim( "Sakura", "Disappear", false, true ),
						new SetActorVisible( "Sakura", false ),
						new CameraFrameActors( 60f, Util.FindPlayerTanuki ),
						new Timer( 1.4f ),
						new SpeechBubble( Util.FindPlayerTanuki, AllResources.ISLAND_4_SAKURA_PREREVEAL_TANUKI_PISSOFF ),
						new CameraFrameClear(),
						new ContinueBattle( false )
					),
					new CmdQ(
						new SuspendBattle( false ),
						new Teleport( "Sakura", WaitForFoxMonkSpawn.GetMonk, new Vector2( -10, 15 ) ),
						new PlayAnim( "Sakura", "Appear", false ),
						new SetActorVisible( "Sakura", true ),
						new CameraFrameActors( 40f, "Sakura" ),
						new Timer( 1f ),
						new SpeechBubble( "Sakura", AllResources.ISLAND_4_SAKURA_SAKURA_SUMMONED ),
						new Conditional( WasPlayerFox,
							new CmdQ( 
								new CameraFrameActors( 40f, "Sakura", "Hero" ),
								new Timer( 0.7f ),
								new SpeechBubble( "Sakura", AllResources.ISLAND_4_SAKURA_SAKURA_ITSYOU )
							)
						),
						new CameraFrameActors( 60f, "Akamoto" ),
						new Timer( 0.8f ),
						new SpeechBubble( "Akamoto", AllResources.ISLAND_4_SAKURA_POSTREVEAL_AKAMOTO_WIFE ),
						new CameraFrameActors( 60f, "Sakura" ),
						new Timer( 0.8f ),
						new SpeechBubble( "Sakura", AllResources.ISLAND_4_SAKURA_POSTREVEAL_SAKURA_HOWITIS ),
						new SpeechBubble( "Sakura", AllResources.ISLAND_4_SAKURA_POSTREVEAL_SAKURA_LEAVE ),
						new CmdAll(
							new CmdQ(
								new PlayAnim( "Sakura", "Disappear", false, true ),
								new SetActorVisible( "Sakura", false )
							),
							new CmdQ(
								new Timer( 0.8f ),
								new CameraFrameActors( 60f, "Akamoto" ),
								new Timer( 0.8f )
							)
						),
						new SpeechBubble( "Akamoto", AllResources.ISLAND_4_SAKURA_POSTREVEAL_AKAMOTO_SEE ),
						new CameraFrameActors( 60f, "Hero" ),
						new Timer( 0.8f ),
						new SpeechBubble( "Hero", AllResources.ISLAND_4_SAKURA_POSTREVEAL_HERO_SURE ),
						new CameraFrameActors( 60f, "Akamoto" ),
						new Timer( 0.8f ),
						new SpeechBubble( "Akamoto", AllResources.ISLAND_4_SAKURA_POSTREVEAL_AKAMOTO_FIGHTING ),
						new CameraFrameClear(),
						new ContinueBattle( false )
					)
				),
				typeof( UnitOwner )
			) );

			// Fance golf joke
			TutorialTipManager.Instance.RegisterTip( new TT_WaitForCommand( "Island4GolfJoke",
				new CmdQ(
					new WaitForEnemyDeathByFalling(),
					new Script_Beach1_Remix.WaitForUnitNotModeAction()
				),
				new CmdQ(
					new SuspendBattle( false ),
					new CameraFrameActors( 30f, Script_Island1.GetSkully ),
					new Timer( 0.9f ),
					new SpeechBubble( Script_Island1.GetSkully, AllResources.ISLAND_4_GOLF_SKULLY_1 ),
					new CameraFrameActors( 70f, GetLedgeAttacker ),
					new Timer( 0.5f ),
					new SpeechBubble( GetLedgeAttacker, AllResources.ISLAND_4_GOLF_UNIT_2 ),
					new CameraFrameActors( 30f, Script_Island1.GetSkully ),
					new Timer( 0.9f ),
					new SpeechBubble( Script_Island1.GetSkully, AllResources.ISLAND_4_GOLF_SKULLY_3 ),
					new SpeechBubble( Script_Island1.GetSkully, AllResources.ISLAND_4_GOLF_SKULLY_4 ),
					new CameraFrameClear(),
					new ContinueBattle( false )
				)
			) );
			// Action 1 warnings
			{
				// The approach and warn tips each wait for the message of the same name; the unit
				// from the matching getter then speaks one line while the battle is paused.
				TutorialTipManager.Instance.RegisterTip( new TT_WaitForCommand( "TopBattleApproach",
					new WaitForMsg( "TopBattleApproach" ), 
					new CmdQ( 
						new SuspendBattle( false ),
						new CameraFrameActors( 40f, GetApproachTriggerUnit ),
						new Timer( 0.5f ),
						new SpeechBubble( GetApproachTriggerUnit, AllResources.ISLAND_4_TRIGAPPROACH_ALLY1_1 ),
						new CameraFrameClear(),
						new ContinueBattle( false )
					)
				) );

				TutorialTipManager.Instance.RegisterTip( new TT_WaitForCommand( "TopBattleWarn",
					new WaitForMsg( "TopBattleWarn" ), 
					new CmdQ( 
						new SuspendBattle( false ),
						new CameraFrameActors( 40f, GetWarnTriggerUnit ),
						new Timer( 0.5f ),
						new SpeechBubble( GetWarnTriggerUnit, AllResources.ISLAND_4_TRIGWARN_ALLY1_2 ),
						new CameraFrameClear(),
						new ContinueBattle( false )
					)
				) );
			}
		}

		/// <summary>
		/// Prefers the first actor inside the TopBattleWarn area if it is a Unit and not a
		/// CrowMonk. Otherwise it takes the closest unit to the trigger found with argument 0, and
		/// otherwise the player cavalry fallback.
		/// </summary>
		Actor GetWarnTriggerUnit()
		{
			UnitTriggerArea trigger = Actor.GetNamed( "TopBattleWarn" ) as UnitTriggerArea;
			if ( trigger != null )
			{
				if ( trigger.ContainedActors.Count > 0 )
				{
					Unit unit = trigger.ContainedActors[0] as Unit;
					if ( unit != null && !( unit.GetArchetype() is UnitArchetype_CrowMonk ) )
						return unit;
				}

				Actor a = Util.FindClosestUnit( trigger.Name, 0 );
				if ( a != null )
					return a;
			}

			return Util.FindPlayerCavalryFallback();
		}
		/// <summary>
		/// Same choice as GetWarnTriggerUnit, made for the TopBattleApproach area.
		/// </summary>
		Actor GetApproachTriggerUnit()
		{
			UnitTriggerArea trigger = Actor.GetNamed( "TopBattleApproach" ) as UnitTriggerArea;
			if ( trigger != null )
			{
				if ( trigger.ContainedActors.Count > 0 )
				{
					Unit unit = trigger.ContainedActors[0] as Unit;
					if ( unit != null && !( unit.GetArchetype() is UnitArchetype_CrowMonk ) )
						return unit;
				}

				Actor a = Util.FindClosestUnit( trigger.Name, 0 );
				if ( a != null )
					return a;
			}

			return Util.FindPlayerCavalryFallback();
		}

		/// <summary>
		/// Returns the player's selected unit, or null when that unit is a CrowMonk or nothing is
		/// selected.
		/// </summary>
		Actor GetLedgeAttacker()
		{
			Unit Unit = ScreenPlayLevel.GetPlayerSelectedUnit();
			if ( Unit != null && Unit.GetArchetype() is UnitArchetype_CrowMonk )
				return null;	// don't use monk
			return Unit;
		}

		/// <summary>
		/// Decides whether the Sakura scenes add her extra line: true when a player fox is found.
		/// </summary>
		bool WasPlayerFox()
		{
			return Util.FindPlayerFox() != null;
		}

		Actor FindFox()
		{
			Actor Actor = Util.FindPlayerFox();
			if ( Actor != null ) return Actor;
			return Util.FindAIFox();
		}

		#endregion Migrated Code
		#region SOTD Dmg Tip

		/// <summary>
		/// Once the WaitForUnitDamage condition for Akamoto is met, pauses the battle, frames the
		/// Hero and Akamoto, plays speech scene ISLAND_4_4SCNA, and continues the battle.
		/// </summary>
		void RegisterSotDDamageScene()
		{
			TutorialTipManager.Instance.RegisterTip( new TT_WaitForCommand(
				"SOTDIslandDmgScene",
				new WaitForUnitDamage( "Akamoto" ),
				new CmdQ( new SuspendBattle( false ),
						new CameraFrameActors( 40f, "Hero", "Akamoto" ),
						new Timer( 0.7f ),
						new SpeechScene( "ISLAND_4_4SCNA" ),
						new CameraFrameClear(),
						new ContinueBattle( false )
				)
			) );
		}

		static void Reveal()
		{
			s_bPostReveal = true;
		}

		static bool IsPostReveal()
		{
			return s_bPostReveal;
		}

		static bool IsPreReveal()
		{
			return !s_bPostReveal;
		}
		/// <summary>
		/// Hides sprite parts 130 and 131 and replaces ReplaceYokoTalk's MaskOff states with the
		/// standard cutscene talk and IDLE states. Does nothing if the Hero or its sprite is
		/// missing.
		/// </summary>
		void TurnOffMask()
		{
			Unit Yoko = Actor.GetNamed( "Hero" ) as Unit;
			if ( Yoko == null || Yoko.SpriteObject == null ) return;
			Yoko.SpriteObject.Parts[130].Visible = false;
			Yoko.SpriteObject.Parts[131].Visible = false;
			AnimState aState;
			aState = new AnimState_PlayCustomSynced( "CUTSCENE_talking_unit" );
			aState.Looping = true;
			Yoko.AnimSM.ReplaceState( "talk", aState );
			aState = new AnimState_PlayCustomSynced( "CUTSCENE_talking_unit_sleeping" );
			aState.Looping = true;
			Yoko.AnimSM.ReplaceState( "talk_sleeping", aState );
			aState = new AnimState_Idle("IDLE");
			Yoko.AnimSM.ReplaceState( "idle", aState );
		}

		/// <summary>
		/// Example: with Akamoto at X=20 and the Hero at X=30, the point goes to X=25, 0.01 below
		/// Akamoto's Y. With the Hero at X=10 it goes to X=15.
		/// </summary>
		void MoveYokoDeathBlowPos()
		{
			Unit Yoko = Actor.GetNamed( "Hero" ) as Unit;
			Unit Akamoto = Actor.GetNamed( "Akamoto" ) as Unit;
			Actor NamedPos = Actor.GetNamed( "YokoDeathBlowPos" );
			if ( Yoko == null || Akamoto == null || NamedPos == null )
				return;
			if ( Yoko.Position.X > Akamoto.Position.X )
				NamedPos.Position = Akamoto.Position + new Vector2( 5, -0.01f );
			else
				NamedPos.Position = Akamoto.Position + new Vector2( -5, -0.01f );

			// Akamoto is resized over 0.2 s to the Hero's size, keeping the sign of his own width.
			// For example, his X size of -3 and the Hero's 4 gives -4. The Hero then grows by 1%.
			if ( Akamoto.SpriteObject != null )
			{
				Akamoto.ClearChangeSizeTo();
				Vector2 newSize = new Vector2(
					( Akamoto.Size.X < 0 ? -Math.Abs( Yoko.Size.X ) : Math.Abs( Yoko.Size.X ) ),
					Yoko.Size.Y
				);
				Akamoto.ChangeSizeTo( newSize, 0.2f, true );
			}
			Yoko.ChangeSizeTo( Yoko.Size * 1.01f, 0.2f, true );
		}

		/// <summary>
		/// Returns true when either actor is missing, which picks the +0.01 teleport.
		/// </summary>
		private bool HeroOnRightOfAkamoto()
		{
			Actor Yoko = Actor.GetNamed( "Hero" );
			Actor Akamoto = Actor.GetNamed( "Akamoto" );
			if ( Yoko == null || Akamoto == null )
				return true;

			return Yoko.Position.X > Akamoto.Position.X;
		}

		/// <summary>
		/// Sets Akamoto's HealthDamageLimit to 1 if he exists.
		/// </summary>
		void SotdDmgLimitFinal()
		{
			Unit Akamoto = Actor.GetNamed( "Akamoto" ) as Unit;
			if ( Akamoto != null )
			{
				Akamoto.HealthDamageLimit = 1;
			}
		}

		/// <summary>
		/// Acts only on attack messages that target Akamoto while his health is 6 or less, and only
		/// when the attacker is not a Shogun-archetype unit.
		/// </summary>
		public void ReceiveMessage (AngelXNA.Messaging.Message message)
		{
			UnitAction_Attack.Message attackMessage = message as UnitAction_Attack.Message;
			if ( attackMessage != null && attackMessage.Target != null && attackMessage.Target.Name == "Akamoto" && attackMessage.Attacker != null && !( attackMessage.Attacker.GetArchetype() is UnitArchetype_Shogun ) && attackMessage.Target.Health <= 6 )
			{
				if ( m_lastSotDHealthyAttackCounter == 0 )
				{
					// The roll is matched against cases 0 to 4. If it repeats the last pick, it
					// moves to the next index and wraps 4 to 0; for example, a last pick of 4 and
					// a roll of 4 gives 0.
					int iPick = MathUtil.RandomInt( 0, 5 );
					if ( m_lastSotDTip != -1 && iPick == m_lastSotDTip )
						iPick = ( iPick + 1 ) % 5;
					m_lastSotDTip = iPick;

					string strCommand = "";
					switch ( iPick )
					{
					case 0:
						strCommand = AllResources.WINTER_4_ATTACK_SOTD_1;
						break;
					case 1:
						strCommand = AllResources.WINTER_4_ATTACK_SOTD_3;
						break;
					case 2:
						strCommand = AllResources.WINTER_4_ATTACK_SOTD_5;
						break;
					case 3:
						strCommand = AllResources.ISLAND_4_ATTACK_AKAMOTO_1;
						break;
					case 4:
						strCommand = AllResources.ISLAND_4_ATTACK_AKAMOTO_2;
						break;
					}
					// Wraps a non-blocking Akamoto speech bubble in Script_Winter4's repeat
					// wrapper and registers it as a tip, so the taunt appears without pausing the
					// battle.
					TBSTutorialTip tipCommandWrapper = new Script_Winter4.TT_RepeatCommandWrapper( new SpeechBubble( "Akamoto", strCommand, SpeechBubble.BubbleType.NONBLOCKING ) );
					TutorialTipManager.Instance.RegisterTip( tipCommandWrapper );
				}
				// Advances on every qualifying attack, taunt or not, wrapping from 2 back to 0.
				m_lastSotDHealthyAttackCounter = ( m_lastSotDHealthyAttackCounter + 1 ) % 3;
			}
		}
		#endregion SOTD Dmg Tip
	}
}
