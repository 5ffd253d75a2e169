/*
 * Scripts the first summer map as an opening cutscene, a battle and a closing cutscene that ends
 * the level. The constructor only creates command objects in script order. It wraps the private
 * helpers in CallFunc where the script must spawn lightning, deal damage or kill, and passes
 * finder methods where a speaker or camera target is looked up rather than named. AddBookmark
 * calls split the list after the battle and at the end. A tutorial tip, registered just before the
 * battle starts, waits for a player salamander and then plays its own short scene.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.UI;
using AngelXNA.Util;

using TBS.ScriptCommands;
using TBS.Properties;


namespace TBS
{
	public class Script_Summer1 : MapScript
	{
		public override UnitArchetype.TeamColor     GetEnemyColor( int mapPos ) { return UnitArchetype.TeamColor.Green; } 
		/// <summary>
		/// Returns 1, matching the single Die call this script makes, in KillSalamander.
		/// </summary>
		public override int GetNumScriptedDeaths() { return 1; }
		public Script_Summer1()
		{
			new TriggerFadeFromBlack( 2.0f );
			new UseCamera("MainCamera", -1.0f);
			new DevCommentary("Commentary_Summer_1");

			new SendMsg( Messages.ModeScriptOnly ); // we do cutscene

			new SetActorVisible("SummerGod", false);
			
			new MoveUnitsToStartPositions( new Vector2( -35.0f, 0.0f ) );
			
			new CameraFrameActors(20.0f, "SummerGeneral");
			new Timer(1.0f);
			new SpeechBubble("SummerGeneral", AllResources.SUMMER_1_1_SUMMERGENERAL_SUMMER);

			new SpeechBubble(Util.FindAnyAIUnitButGeneral, AllResources.SUMMER_1_1_ANY_GRAVESITE);

			new SpeechBubble("SummerGeneral", AllResources.SUMMER_1_1_SUMMERGENERAL_PROMOTED);
			
			new CameraFrameActors(29.0f, "SummerGeneral", "SummerGod");
			
			new SetActorVisible("SummerGod", true);
			new PlayAnim("SummerGod", "Appear", false, true);
			new SpeechBubble("SummerGod", AllResources.SUMMER_1_1_SUMMERGOD_WOOHOO);
			new SpeechBubble("SummerGeneral", AllResources.SUMMER_1_1_SUMMERGENERAL_IRRITATED);
			new SpeechBubble("SummerGod", AllResources.SUMMER_1_1_SUMMERGOD_BRUSHOFF);

			new UseCamera("MainCamera", 0.75f);

			new SpeechBubble("SummerGod", AllResources.SUMMER_1_1_SUMMERGOD_NOW);

			new CmdAll (
				new SpeechBubble("SummerGod", AllResources.SUMMER_1_1_SUMMERGOD_DISTURB),
				new MoveTo("SummerGod", "SummerGodMonkIntro")
			);


			new CameraFrameActors(25.0f, "Hero", "SummerGod");
			new SpeechBubble("Hero", AllResources.SUMMER_1_1_HERO_REVENGE);

			new SpeechBubble("SummerGod", AllResources.SUMMER_1_1_SUMMERGOD_FEISTY);
			new CameraFrameClear();
			new UseCamera("SalMonkCam", 0.5f);
			new SpawnMsg(0, "spawn_sal");

			// The 0.4 second timer sits in front of only the monk's line, inside the inner CmdQ.
			new CmdAll (
				new CmdQ (
					new Timer(0.4f),
					new SpeechBubble("SalMonk", AllResources.SUMMER_1_1_SALMONK_HUH)
				),
				new SpeechBubble("SummerGod", AllResources.SUMMER_1_1_SUMMERGOD_MONK)
			);

			new CameraFrameActors(15.0f, "PlayerSalamanderShrine");
			new Timer(0.33f);

			new SpeechBubble("SalMonk", AllResources.SUMMER_1_1_SALMONK_YOU);
			new CameraFrameClear();
			new UseCamera("SalMonkCam", 0.5f);
			new PlaySound("Zap");

			// Three bolts go from the god to the monk, spaced 0.12 and 0.2 seconds apart, and the
			// monk dies right after the third.
			new CommandNoRestore(new CallFunc(this.ZapSalamander));
			new Timer(0.12f);
			new CommandNoRestore(new CallFunc(this.ZapSalamander));
			new Timer(0.2f);
			new CommandNoRestore(new CallFunc(this.ZapSalamander));
			new CommandNoRestore(new CallFunc(this.KillSalamander));

			new Timer(1.0f);
			new SpeechBubble("SummerGod", AllResources.SUMMER_1_1_SUMMERGOD_FUNGUY);

			new CmdAll(
				new UseCamera("MainCamera", 0.5f),
				new MoveTo("SummerGod", "SummerGodExit"),
				new SpeechBubble("SummerGod", AllResources.SUMMER_1_1_SUMMERGOD_KILL, SpeechBubble.BubbleType.SCRIPTBLOCKING, true, null, true)
			);

			new PlaySound("Zap");
			// The generals get the same pattern: three double bolts 0.25 and 0.15 seconds apart,
			// then one point of damage each.
			new CommandNoRestore( new CallFunc( this.ZapGenerals ) );
			new Timer(0.25f);
			new CommandNoRestore( new CallFunc( this.ZapGenerals ) );
			new Timer(0.15f);
			new CommandNoRestore( new CallFunc( this.ZapGenerals ) );
			new CommandNoRestore( new CallFunc( this.DamageGenerals ) );
			new SpeechBubble("Hero", AllResources.SUMMER_1_1_HERO_SUPRISE,SpeechBubble.BubbleType.NONBLOCKING);
			new SpeechBubble("SummerGeneral", AllResources.SUMMER_1_1_SUMMERGENERAL_PAIN,SpeechBubble.BubbleType.NONBLOCKING);

			new SpeechBubble("SummerGod", AllResources.SUMMER_1_1_SUMMERGOD_LAUGH);
			new PlayAnim("SummerGod", "Disappear", false, true);
			new SetActorVisible("SummerGod", false);
			new SpeechBubble(Util.FindPlayerArcher, AllResources.SUMMER_1_1_ARCHER_CRAZY);
			new SpeechBubble("SummerGeneral", AllResources.SUMMER_1_1_SUMMERGENERAL_TICKET);
			// Registered before StartBattle so the tip is already waiting when play begins.
			new CallFunc( this.RegisterSalamanderScene );
			new StartBattle();
			new SetMissionText( AllResources.MISSION_KILLGENERAL );

			new CreateBoundaries();
			new WaitForBattleFinished();

			AddBookmark();

			new SendMsg( Messages.ModeScriptOnly ); // we do cutscene

			new CameraFrameActors(25.0f, Util.FindAnyUnitButGeneral);
			new SpeechBubble(Util.FindAnyUnitButGeneral, AllResources.SUMMER_1_1_ANY_END1);
			// Places the god from the same finder's unit with the offset (20, 10), so the next
			// framing can include it through GetSummerGod.
			new Teleport("SummerGod", Util.FindAnyUnitButGeneral, new Vector2(20.0f, 10.0f) );
			new CameraFrameActors(25.0f, Util.FindAnyUnitButGeneral, GetSummerGod);
			new SetActorVisible("SummerGod", true);
			new PlayAnim("SummerGod", "Appear", false, true);
			new SpeechBubble("SummerGod", AllResources.SUMMER_1_1_SUMMERGOD_END2);
			new SpeechBubble(Util.FindAnyUnitButGeneral, AllResources.SUMMER_1_1_ANY_END3);
			
			new PlayAnim("SummerGod", "Disappear", false, true);
			new RemoveActor( "SummerGod" );

			new CameraFrameActors(20.0f, Util.FindAnyUnitButGeneral, Util.FindPlayerGeneral);
			new SpeechBubble("Hero", AllResources.SUMMER_1_1_HERO_END4);
			new DestroyBoundaries();

			// Allies head to Exit while, after half a second, the fade to night runs and then the
			// level-complete message is sent.
			new CmdAll (
				new MoveAlliesTo("Exit"),
				new CmdQ(
					new Timer(0.5f),
					new FadeToNight(),
					new SendMsg( Messages.ModeLevelComplete )
				)
			);

			AddBookmark();

		}

		private Actor GetSummerGod()
		{
			return Actor.GetNamed( "SummerGod" );
		}

		/// <summary>
		/// Does nothing unless both the god and the monk exist; the two-argument bolt plays at once
		/// and sits behind the god.
		/// </summary>
		private void ZapSalamander()
		{
			Actor summerGod = Actor.GetNamed( "SummerGod" );
			Actor salMonk = Actor.GetNamed( "SalMonk" );
			if( null == salMonk || null == summerGod )
			{
				return;
			}
			new LightningBolt( summerGod, salMonk );
		}

		/// <summary>
		/// Needs all three actors; otherwise no bolt is made at all, rather than one for whichever
		/// general is present.
		/// </summary>
		private void ZapGenerals()
		{
			Actor hero = Actor.GetNamed( "Hero" );
			Actor sumGen = Actor.GetNamed( "SummerGeneral" );
			Actor sumGod = Actor.GetNamed( "SummerGod" );
			if( null == sumGod || null == hero || null == sumGen)
			{
				return;
			}
			new LightningBolt( sumGod, hero );
			new LightningBolt( sumGod, sumGen );
		}

		/// <summary>
		/// Both targets must resolve to Units, and each takes 1 damage with null as the second
		/// argument.
		/// </summary>
		private void DamageGenerals()
		{
			Unit hero = Actor.GetNamed( "Hero" ) as Unit;
			Unit sumGen = Actor.GetNamed( "SummerGeneral" ) as Unit;
			if( null == hero || null == sumGen)
			{
				return;
			}
			hero.Damage( 1, null );
			sumGen.Damage( 1, null );
		}

		/// <summary>
		/// The monk is killed only if it exists as a Unit; a missing monk is skipped quietly.
		/// </summary>
		private void KillSalamander()
		{
			Unit salMonk = Actor.GetNamed( "SalMonk" ) as Unit;
			if( null != salMonk )
			{
				salMonk.Die( true );
			}
		}

		/// <summary>
		/// The tip named Summer1_SalamanderIntro waits until PlayerSalamanderExists is true, then
		/// suspends the battle, frames the player general and salamander, plays their dialogue and
		/// a monk hint, and resumes the battle.
		/// </summary>
		private void RegisterSalamanderScene()
		{
			TutorialTip tip = new TT_WaitForCommand(
				"Summer1_SalamanderIntro",
				new WaitForConditional( new Conditional.BoolFunc( this.PlayerSalamanderExists ) ), 
				new CmdQ(
					new SuspendBattle(false),
					new CameraFrameActors(25.0f, new Util.FindActor(Util.FindPlayerGeneral), new Util.FindActor(Util.FindPlayerSalamander)),
					new SpeechBubble( Util.FindPlayerSalamander, AllResources.SUMMER_1_1_SALMONK_SKULLS ),
					new SpeechBubble( Util.FindPlayerGeneral, AllResources.SUMMER_1_1_HERO_SKULLS ),
					new SpeechBubble( Util.FindPlayerSalamander, AllResources.SUMMER_1_1_SALMONK_MAGIC ),
					new CameraFrameClear(),
					new SpeechBubble( Util.FindPlayerSalamander, AllResources.TT_MONKS_EAT_SKULLS, SpeechBubble.BubbleType.ENVIRO_HINT, false, null, true),
					new ContinueBattle(false)
				)
			);
			
			TutorialTipManager.Instance.RegisterTip( tip );
		}

		/// <summary>
		/// True whenever Util.FindPlayerSalamander returns an actor.
		/// </summary>
		private bool PlayerSalamanderExists()
		{
			return ( null != Util.FindPlayerSalamander() );
		}
	}
}
