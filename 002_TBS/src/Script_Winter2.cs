/*
 * Scripts a winter battle level as a sequence of commands. An opening cutscene of camera moves and
 * speech bubbles leads into a kill-all battle. During that battle, rear and mid enemy groups have
 * their AI move objectives held back and then re-enabled round by round, avalanche tutorial
 * dialogue is registered, and oni spawners are armed. An ending moves allies to the exit and fades
 * to night. The constructor lays out the whole sequence, and CallFunc hands the private
 * registration helpers in at set points. The two finder methods are passed as delegates so the
 * units they pick can be looked up by the commands that use them.
 */
using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.UI;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Messaging = AngelXNA.Messaging;
using TBS.ScriptCommands;
using TBS.Properties;

namespace TBS
{
	public class Script_Winter2 : MapScript
	{
		/// <summary>
		/// Every enemy on this map is blue, whatever mapPos is given.
		/// </summary>
		public override UnitArchetype.TeamColor GetEnemyColor(int mapPos)
		{
			return UnitArchetype.TeamColor.Blue;
		}

		public Script_Winter2()
		{
			new SendMsg(Messages.ModeScriptOnly);
			new UseCamera("MainCamera", -1.0f);
			new SetUnitsVisible(false);
			new TriggerFadeFromBlack(2.0f);

			new DevCommentary("Commentary_Winter_2");

			new Timer(1);

			new CameraFrameActors(25, "Hero", "Cav1");
			new Timer(0.5f);
			new SetUnitsVisible(true);
			new MoveUnitsToStartPositions(new Vector2(-35.0f, -20.0f));
			new SpeechBubble("Arch1", AllResources.WINTER_2_1_ARCH1_TREACHERY);
			new SpeechBubble("Cav1", AllResources.WINTER_2_1_CAV1_DESERVEIT);

			new CameraFrameActors(18, "Hero");
			new SpeechBubble("Hero", AllResources.WINTER_2_1_HERO_VEXING);

			new CmdAll(
				new UseCamera("EnemyForcesCam", 3.5f),
				new SpeechBubble("Inf1", AllResources.WINTER_2_1_INF1_DIFFICULT)
			);
			new UseCamera("MainCamera", -1.0f, false);
			new CameraFrameActors(25, "Hero");
			new Timer(0.5f);
			new SpeechBubble("Hero", AllResources.WINTER_2_1_HERO_SIGN);
			new SpeechBubble("Sign", AllResources.WINTER_2_1_SIGN_TEXT);
			new SpeechBubble("Arch1", AllResources.WINTER_2_1_ARCH1_AVALANCHE);
			new SpeechBubble("Inf1", AllResources.WINTER_2_1_INF1_ROCK);
			new SpeechBubble("Hero", AllResources.WINTER_2_1_HERO_FIGHTTOTOP);
			new CameraFrameClear();

			// These eight enemy groups start with their move objectives disabled so they hold
			// position; the round waits below re-enable mid cavalry first and the six rear groups
			// last.
			new AIObjectiveMoveEnable("EnemyInfantryRear1", false);
			new AIObjectiveMoveEnable("EnemyInfantryRear2", false);
			new AIObjectiveMoveEnable("EnemyInfantryRear3", false);
			new AIObjectiveMoveEnable("EnemyArcherRear1", false);
			new AIObjectiveMoveEnable("EnemyArcherRear2", false);
			new AIObjectiveMoveEnable("EnemyArcherRear3", false);
			new AIObjectiveMoveEnable("EnemyCavMid1", false);
			new AIObjectiveMoveEnable("EnemyCavMid2", false);

			AddBookmark();

			new Timer(0.1f);
			new StartBattle();
			new SetMissionText(AllResources.MISSION_KILLALL);

			new CreateBoundaries();

			new WaitForMsg(Messages.StartTurn);
			new SuspendBattle();
			new SpeechBubble("Inf1", AllResources.WINTER_2_1_INF1_PAINFUL);
			new SpeechBubble("EnemyInfantry1", AllResources.WINTER_2_1_ENEMY_SCRATCH);
			new SpeechBubble("Inf1", AllResources.WINTER_2_1_INF1_ICE);
			new SpeechBubble("Hero", AllResources.WINTER_2_1_HERO_ICE);

			// Avalanche tips are only registered here, after the first-turn dialogue, rather than
			// at level start.
			new CallFunc(RegisterSnippets);
			new ContinueBattle();

			// Each of these waits counts one StartRound message, so cavalry, oni spawners and rear
			// groups are released on successive rounds.
			new WaitForMsg(Messages.StartRound, 1);
			new AIObjectiveMoveEnable("EnemyCavMid1", true);
			new AIObjectiveMoveEnable("EnemyCavMid2", true);

			new WaitForMsg(Messages.StartRound, 1);
			// The oni spawner tips are registered before their two triggers are enabled.
			new CallFunc(RegisterOniSpawners);
			new SetTriggerEnabled("TriggerOniBottom", true);
			new SetTriggerEnabled("TriggerOniMiddle", true);

			new WaitForMsg(Messages.StartRound, 1);
			new AIObjectiveMoveEnable("EnemyInfantryRear1", true);
			new AIObjectiveMoveEnable("EnemyInfantryRear2", true);
			new AIObjectiveMoveEnable("EnemyInfantryRear3", true);
			new AIObjectiveMoveEnable("EnemyArcherRear1", true);
			new AIObjectiveMoveEnable("EnemyArcherRear2", true);
			new AIObjectiveMoveEnable("EnemyArcherRear3", true);
			new WaitForBattleFinished();
			AddBookmark();

			new SendMsg(Messages.ModeScriptOnly);
			new SpeechBubble(Util.FindPlayerGeneral, AllResources.SPRING_2_5_HERO_SUCCESS);

			// The allies' move to the exit is grouped with a queue in which the fade to night
			// comes before the level-complete message.
			new CmdAll(
				new MoveAlliesTo("Exit"),
				new CmdQ(
					new FadeToNight(),
					new SendMsg(Messages.ModeLevelComplete)
				)
			);
			AddBookmark();
		}

		private void RegisterSnippets()
		{
			string avalancheTutorialName1 = "Winter2_Av1";
			// The condition queues a round-spacing wait of 3 before a wait for avalanche damage to
			// a player unit other than a CrowMonk or Shogun.
			Command conditionCommand1 = new CmdQ(
				new WaitForRoundSpacing(3),
				new WaitForPlayerTurnIceDamage()
			);
			// When the condition completes, the battle is suspended, the camera frames the damaged
			// unit and its nearest ally, both speak, and the battle continues; tip 2 swaps who
			// speaks first.
			TBSTutorialTip tip1 = new TT_WaitForCommand(avalancheTutorialName1, conditionCommand1,
				new CmdQ(
					new SuspendBattle(false),
					new CameraFrameActors(18, FindDamagedAlly, FindUnitNearDamagedAlly),
					new Timer(0.75f),
					new SpeechBubble(FindDamagedAlly, AllResources.WINTER_2_1_DMGUNIT_AV1),
					new SpeechBubble(FindUnitNearDamagedAlly, AllResources.WINTER_2_1_ALLY_AV1),
					new CameraFrameClear(),
					new ContinueBattle(false)
				)
			);
			TutorialTipManager.Instance.RegisterTip(tip1);

			// The second tip has its own name; it is only ordered after the first through
			// AddPreRequisite below.
			string avalancheTutorialName2 = "Winter2_Av2";
			Command conditionCommand2 = new CmdQ(
				new WaitForRoundSpacing(3),
				new WaitForPlayerTurnIceDamage()
			);
			TBSTutorialTip tip2 = new TT_WaitForCommand(avalancheTutorialName2, conditionCommand2,
				new CmdQ(
					new SuspendBattle(false),
					new CameraFrameActors(18, FindDamagedAlly, FindUnitNearDamagedAlly),
					new Timer(0.75f),
					new SpeechBubble(FindUnitNearDamagedAlly, AllResources.WINTER_2_1_ALLY_AV2),
					new SpeechBubble(FindDamagedAlly, AllResources.WINTER_2_1_DMGUNIT_AV2),
					new CameraFrameClear(),
					new ContinueBattle(false)
				)
			);
			tip2.AddPreRequisite(tip1);
			TutorialTipManager.Instance.RegisterTip(tip2);
		}

		/// <summary>
		/// Returns the first alive unit of the player at map position 0 that stands on ice and is
		/// neither the general nor a CrowMonk, or null if there is none; the null check skips empty
		/// entries in AliveUnits.
		/// </summary>
		public Actor FindDamagedAlly()
		{
			UnitOwner player = Util.GetPlayerByMapPos(0);
			for (int i = 0; i < player.AliveUnits.Count; ++i)
			{
				if(player.AliveUnits[i] != null && player.AliveUnits[i] != player.General 
					&& !(player.AliveUnits[i].GetArchetype() is UnitArchetype_CrowMonk)
					&& player.AliveUnits[i].GetTerrainType() == Terrain.Types.ICE)
				{
					return player.AliveUnits[i];
				}
			}
			return null;
		}

		private void RegisterOniSpawners()
		{
			// Each spawner is a tip with a null follow-up, so the WaitAndSpawnOni condition,
			// sharing the tip's name, carries the spawning.
			TutorialTipManager.Instance.RegisterTip(
				new TT_WaitForCommand("SpawnOniBottom", new WaitAndSpawnOni("SpawnOniBottom", "spawn_oni_bottom"), null)
			);
			TutorialTipManager.Instance.RegisterTip(
				new TT_WaitForCommand("SpawnOniMiddle", new WaitAndSpawnOni("SpawnOniMiddle", "spawn_oni_middle"), null)
			);
		}

		/// <summary>
		/// FindDamagedAlly goes in as a delegate, so the damaged unit is looked up inside
		/// FindClosestUnit; a null result there is not checked here.
		/// </summary>
		public Actor FindUnitNearDamagedAlly()
		{
			return Util.FindClosestUnit(FindDamagedAlly, 0);
		}
	}
}
