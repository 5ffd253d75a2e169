/*
 * Scripts the third Fall map as one long sequence of commands built in the constructor in the
 * order they play: opening dialogue, battle start, a Winter Goddess cutscene after four turn
 * waits, a reinforcement wave, and the general's death scene. Each mid-battle scene runs between a
 * SuspendBattle and a ContinueBattle, with CameraFrameActors before its dialogue and
 * CameraFrameClear after it. The private helpers at the bottom are passed to CallFunc,
 * WaitForConditional, CameraFrameActors and SpeechBubble as delegates, so those commands call them
 * and the constructor does not. Map position 0 is the hero's side and 1 the enemy's, and the turn
 * waits alternate between those two values.
 */
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.UI;
using Microsoft.Xna.Framework;
using TBS.Properties;
using TBS.ScriptCommands;

namespace TBS
{
    public class Script_Fall3 : MapScript
    {
        /// <summary>
        /// Every enemy map position gets yellow, because mapPos is ignored.
        /// </summary>
        public override UnitArchetype.TeamColor GetEnemyColor(int mapPos) { return UnitArchetype.TeamColor.Yellow; }

        public Script_Fall3()
        {
            new UseCamera("MainCamera");
            new SetActorVisible("WinterGoddess", false);
            new TriggerFadeFromBlack(2.0f);
            new DevCommentary("Commentary_Fall_3_1");
            // The same (30, 0) offset is used again later when the second wave is placed.
            new MoveUnitsToStartPositions(new Vector2(30, 0));

            new Timer(1);
            new SpeechBubble("FallGeneral", AllResources.FALL_3_1_FALLGENERAL_SALMON);
            new SpeechBubble("Hero", AllResources.FALL_3_1_HERO_SHATTER);
            new SpeechBubble("FallGeneral", AllResources.FALL_3_1_FALLGENERAL_CLOUDS);

            // Boundaries go up and the battle starts only after the opening dialogue, and the
            // bookmark after that marks the start of play.
            new CreateBoundaries();
            new StartBattle();
            new SetMissionText(AllResources.MISSION_KILLGENERAL);
            AddBookmark();

            // Player turn 2 
            new WaitForPlayerTurn(1);
            // Player turn 3
            new WaitForPlayerTurn(0);
            // Player turn 4
            new WaitForPlayerTurn(1);
            // Player turn 5
            new WaitForPlayerTurn(0);
            // Four turn waits (enemy, player, enemy, player) pass before this bookmark, and then
            // the battle pauses for the goddess scene.
            AddBookmark();
            new SuspendBattle();
            
            // The goddess has been hidden since the start, so she is first placed at (-20, 4)
            // relative to the hero and only then made visible.
            new Teleport("WinterGoddess", "Hero", new Vector2(-20, 4)); 
            new CameraFrameActors(25.0f, "WinterGoddess", "Hero");
            new SetActorVisible("WinterGoddess", true);
            new PlayAnim("WinterGoddess", "Appear");
            
            // The zoom from 25 to 15 runs alongside her first line.
            new CmdAll(
                new CameraFrameActors(15.0f, "WinterGoddess", "Hero"),
                new SpeechBubble("WinterGoddess", AllResources.FALL_3_1_WINTERGODDESS_IMPRESSED)
                );
            new SpeechBubble("WinterGoddess", AllResources.FALL_3_1_WINTERGODDESS_CANNOTBELIEVE);
            new SpeechBubble("Hero", AllResources.FALL_3_1_HERO_GOODTOSEE);
            new CameraFrameActors(20.0f, "Arch1");
            new SpeechBubble("Arch1", AllResources.FALL_3_1_ARCH1_SHORTCUT);
            new CameraFrameActors(15.0f, "WinterGoddess", "Hero");
            new SpeechBubble("Hero", AllResources.FALL_3_1_HERO_BATTLE);
            new SpeechBubble("WinterGoddess", AllResources.FALL_3_1_WINTERGODDESS_BADINFO);
            new SpeechBubble("WinterGoddess", AllResources.FALL_3_1_WINTERGODDESS_BADINFO2);
            new CameraFrameActors(25.0f, "FallGeneral", "WinterGoddess");
            new SpeechBubble("FallGeneral", AllResources.FALL_3_1_FALLGENERAL_BEGONE);
            
            new Teleport("WinterGoddess", "WinterGoddess", new Vector2(0.01f, 0)); // Get her to face the right way
            new SpeechBubble("WinterGoddess", AllResources.FALL_3_1_WINTERGODDESS_SHUTUP);
            new PlaySound("RiceCounter");
            // The 500 rice goes to map position 0, the hero's side; the counter sound started just
            // above keeps playing through her next line and is stopped only after it, when the end
            // sound plays.
            new AddRice(0, 500, true);
            // The -0.01 cancels the earlier +0.01, so her net position is unchanged.
            new Teleport("WinterGoddess", "WinterGoddess", new Vector2(-0.01f, 0)); // Back to default
            
            new CmdAll(
                new CameraFrameActors(25.0f, "WinterGoddess", "Hero"),
                new SpeechBubble("WinterGoddess", AllResources.FALL_3_1_WINTERGODDESS_RICE)
                );
            new StopSound("RiceCounter");
            new PlaySound("RiceCounter_End");
            new CameraFrameActors(25.0f, "FallGeneral", "WinterGoddess");
            new SpeechBubble("FallGeneral", AllResources.FALL_3_1_FALLGENERAL_SCRAM);
            new PlayAnim("WinterGoddess", "Disappear");
            // The goddess is removed after her Disappear animation plays, so she is not just
            // hidden.
            new RemoveActor("WinterGoddess");
            new CameraFrameActors(20.0f, "FallGeneral", "Hero");
            new SpeechBubble("Hero", AllResources.FALL_3_1_HERO_IMPOLITE);
            new SpeechBubble("FallGeneral", AllResources.FALL_3_1_FALLGENERAL_NOTBELONG);
            // The speaker here is whatever Util.FindAnyUnitButGeneral returns, not a named actor.
            new SpeechBubble(Util.FindAnyUnitButGeneral, AllResources.FALL_3_1_ANY_YUKI);

            new CameraFrameClear();
            new ContinueBattle();
            // The general is set to speak after his death, and the closing scene uses this when he
            // says his line after the death animation.
            new CallFunc(SetEnemyTalkAfterDeath);
            // Just in case the player instakills the general in 3 turns
            new CmdAny(
                    new CmdQ(new WaitForPlayerTurn(1), new WaitForPlayerTurn(0), new WaitForPlayerTurn(1),
                             new WaitForPlayerTurn(0), new WaitForPlayerTurn(1), new WaitForPlayerTurn(0)),
                    new CmdQ(new WaitForConditional(IsEnemyGeneralActivated), new Timer(0.5f)),
                    new CmdQ(new WaitForConditional(IsEnemyGeneralActivated), new WaitForPlayerTurn(0)),
                    new CmdQ(new WaitForAttackTargetUnit("FallGeneral"), new WaitForPlayerTurn(1), new WaitForPlayerTurn(0))
                );
            // Suspend the battle when the player's turn starts
            new WaitForUnitSelectedNotExecuting();
            new SuspendBattle();
            new CameraFrameActors(20.0f, Util.FindPlayerGeneral, FindAllyNearHero);
            new SpeechBubble(FindAllyNearHero, AllResources.FALL_3_1_ALLY_HEAR);
            new SpeechBubble("Hero", AllResources.FALL_3_1_HERO_FEELSWRONG);
            new CameraFrameActors(20.0f, "FallGeneral", "Hero");
            new SpeechBubble("FallGeneral", AllResources.FALL_3_1_FALLGENERAL_TEST);
            new SpeechBubble("Hero", AllResources.FALL_3_1_HERO_WHAT);
            new SpeechBubble("FallGeneral", AllResources.FALL_3_1_FALLGENERAL_REINFORCEMENTS);
            new SpeechBubble(FindAllyNearHero, AllResources.FALL_3_1_ALLY_ACK);
            new CameraFrameClear();
            new ContinueBattle();
            // One enemy turn and one hero turn pass between the reinforcement warning and the
            // arrival of the second wave.
            new WaitForPlayerTurn(1);
            new WaitForPlayerTurn(0);
            new SuspendBattle();
            // Spirit walls for position 1 are off while the second wave is spawned and moved to
            // its start positions, and they are turned back on before the cavalry's greeting.
            new CallFunc(DisableEnemySpiritWall);
            new SpawnMsg(1, "second_wave");
            new CameraFrameActors(25.0f, "SecondWaveCavalry1");
            new MoveUnitsToStartPositions(new Vector2(30, 0), "SecondWaveCavalry1", "RightEnemy1", "RightEnemy2", "RightEnemy3", "RightEnemy4");
            new SpeechBubble("Hero", AllResources.FALL_3_2_HERO_TOOEASY);
            new CallFunc(EnableEnemySpiritWall);
            new SpeechBubble("SecondWaveCavalry1", AllResources.FALL_3_2_AICAV_GREETINGS);
            new SpeechBubble("Hero", AllResources.FALL_3_2_HERO_THREAT);
            new CameraFrameClear();
            new DevCommentary("Commentary_Fall_3_2");
            new ContinueBattle();
            new WaitForBattleFinished();
            AddBookmark();

            new SendMsg(Messages.ModeScriptOnly);
            new CameraFrameActors(30.0f, "FallGeneral");
            // The death animation must finish before the general's SCRIPTBLOCKING line, and the
            // skull is poofed only after that line.
            new WaitForEnemyGeneralDeathAnim();
            new SpeechBubble("FallGeneral", AllResources.FALL_3_2_FALLGENERAL_IMPOSTER, SpeechBubble.BubbleType.SCRIPTBLOCKING);
            new CallFunc(PoofGeneralSkull);
            new CameraFrameClear();
            new FadeToNight();
            new SendMsg(Messages.ModeLevelComplete);
            AddBookmark();
        }

        private void EnableEnemySpiritWall() { EnemySpiritWall(true); }
        private void DisableEnemySpiritWall() { EnemySpiritWall(false); }
        /// <summary>
        /// The two wrappers above give CallFunc parameterless entry points to this method; if no
        /// owner holds map position 1, nothing changes.
        /// </summary>
        private void EnemySpiritWall(bool value) { UnitOwner o = Util.GetPlayerByMapPos(1); if (o != null) o.SpiritWallMgr.WallsEnabled = value; }
        private void SetEnemyTalkAfterDeath() { Util.SetGeneralTalksAfterDeath("FallGeneral"); }
        private void PoofGeneralSkull() { Util.PoofGeneralSkull("FallGeneral"); }
        /// <summary>
        /// Returns false while there is no enemy owner or while its general is still
        /// IsSleepingShogun, and true once that check fails.
        /// </summary>
        private bool IsEnemyGeneralActivated() { UnitOwner enemyPlayer = Util.GetPlayerByMapPos(1); return enemyPlayer != null && !enemyPlayer.General.IsSleepingShogun(); }
        /// <summary>
        /// Returns the hero's closest non-crow ally among map position 0's units, and is passed as
        /// a speaker finder to CameraFrameActors and SpeechBubble.
        /// </summary>
        public Actor FindAllyNearHero() { return Util.FindClosestNonCrowAlly("Hero", Util.GetPlayerByMapPos(0)); }
    }
}
