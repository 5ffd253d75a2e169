/*
 * Sets up a mission as a chain of script command objects, built in the constructor in the order
 * they run. The chain covers an opening cutscene, a bridge battle with mid-fight reinforcements
 * and a goddess conversation, a bridge crossing, a final battle against FallGeneral, and an exit
 * cutscene. CallFunc steps hand control back to this class at set points. These steps register
 * side scenes with TutorialTipManager, make the enemy general talk after death, and switch on
 * m_bAllowAutoScriptMode, which BattleFinishedGotoScriptMode reports. Enter and RestoreToIndex
 * save the camera's motion settings and impose faster ones, and Exit puts the saved values back.
 * Finder methods are passed as FindActor delegates so that commands can pick a speaker or mover
 * when they call them.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TBS.Properties;
using AngelXNA;
using AngelXNA.Infrastructure;
using AngelXNA.Actors;
using AngelXNA.UI;
using TBS.ScriptCommands;
using FindActor = TBS.ScriptCommands.Util.FindActor;

namespace TBS
{
    /// <summary>
    /// Holds the script for this map; the whole command sequence is built when the object is
    /// constructed.
    /// </summary>
    public class Script_Fall1 : MapScript
    {
        /// <summary>
        /// Camera motion values saved before this script overrides them with 400/600/200; Exit
        /// writes them back, so they must be captured before the override.
        /// </summary>
        private float m_oldCamAccel;
        private float m_oldCamDecel;
        private float m_oldCamSpeed;

        /// <summary>
        /// Starts true but is cleared by Enter and RestoreToIndex, and only the
        /// EnableAutoScriptMode step before the final battle sets it again;
        /// BattleFinishedGotoScriptMode returns it.
        /// </summary>
        private bool m_bAllowAutoScriptMode = true;

        public Script_Fall1()
        {
            new UseCamera("MainCamera", -1f);

            new AwakenGeneral(0, Unit.AwakenPurpose.NOT_AVAILABLE);

            new DevCommentary("Commentary_Fall_1_1");

            // The bridge gate stays enabled through both opening fights and is only disabled after
            // the second WaitForArmyDefeat, when the crossing phase begins.
            new EnablePhysicsGate("PhysicsGateBridge", true);
            // These three actors stay hidden until their scenes; each is made visible just before
            // it appears or speaks.
            new SetActorVisible("BridgeArrow", false);
            new SetActorVisible("FallGod", false);
            new SetActorVisible("WinterGoddess", false);

            new TriggerFadeFromBlack(2.0f);

            // Places the three named player units; later commands refer to "Hero", "Cav1" and
            // "Cav2" by these names.
            new MoveUnitsToStartPositions(new Vector2(30.0f, 20.0f), new string[] { "Hero", "Cav1", "Cav2" });

            new AIStrategyOverride(AIObjectiveList.StrategyPriority.Attack);

            // Framing is chosen through finder delegates, so whichever units exist when the
            // command runs are framed, not fixed names.
            new CameraFrameActors(40.0f, new FindActor(Util.FindPlayerGeneral), new FindActor(Util.FindPlayerCavalry));
            new SpeechBubble("Hero", AllResources.FALL_1_1_HERO_HARVEST);
            new SpeechBubble(new FindActor(Util.FindPlayerCavalry), AllResources.FALL_1_1_CAV_CREW);
            new CameraFrameActors(20.0f, new FindActor(Util.FindPlayerGeneral), new FindActor(Util.FindPlayerCavalry));
            new Timer(0.3f);

            // Teleporting an actor relative to itself by -0.01 and later +0.01 on x nudges it and
            // then returns it to its starting spot; the Cav1 and Cav2 pairs below do the same.
            new Teleport("Hero", "Hero", new Vector2(-0.01f, 0.0f));
            new Timer(1.2f);
            new Teleport("Hero", "Hero", new Vector2(0.01f, 0f));
            new Timer(0.8f);

            new Teleport("Cav1", "Cav1", new Vector2(-0.01f, 0.0f));
            new Timer(0.9f);
            new SpeechBubble("Hero", AllResources.FALL_1_1_HERO_WIND);


            new Teleport("Cav2", "Cav2", new Vector2(-0.01f, 0f));
            new SpeechBubble("Cav2", AllResources.FALL_1_1_CAV_QUIET);
            
            new CameraFrameActors(40.0f, new FindActor(Util.FindPlayerInfantry));
            new Teleport("Cav1", "Cav1", new Vector2(0.01f, 0f));
            new Teleport("Cav2", "Cav2", new Vector2(0.01f, 0f));
            new SpeechBubble(new FindActor(Util.FindPlayerInfantry), AllResources.FALL_1_5_INF_HERE, SpeechBubble.BubbleType.SCRIPTBLOCKING);
            new SpeechBubble(new FindActor(Util.FindPlayerInfantry), AllResources.FALL_1_1_INF_LOSTYOU);
            new SpeechBubble(new FindActor(Util.FindPlayerArcher), AllResources.FALL_1_1_ARCH_SHOOTAT);
            new SpeechBubble(new FindActor(Util.FindPlayerInfantry), AllResources.FALL_1_1_INF_HAUNT);
            new SpeechBubble(new FindActor(Util.FindPlayerArcher), AllResources.FALL_1_1_ARCH_EAT);

            
            // Make sure the turn number is correct for the Script Util:
            new SendMsg(Messages.StartTurn);

            // Spawns the enemy crow that the following commands address by the name "EnemyCrow".
            new SpawnMsg(1, "SpawnEnemyCrow");

            new MoveTo("EnemyCrow", "EnemyCrowMoveTo");

            new SpeechBubble(new FindActor(Util.FindPlayerInfantry), AllResources.FALL_1_1_INF_WHO);

            new DoAction("EnemyCrow", UnitAction.Types.GUST, "Skull1");
            // The wrapped teleport places Skull1 at GustSkullSkipLoc; the wrapper's name ties it
            // to skipping, so a skipped scene still ends with the skull where the gust step would
            // leave it.
            new SkipOnlyCommand(new Teleport("Skull1", "GustSkullSkipLoc"));

            new SpeechBubble(new FindActor(Util.FindPlayerArcher), AllResources.FALL_1_1_ARCH_JERK);

            new CameraFrameActors(20.0f, new string[] { "EnemyCrow" });
            new Timer(1.5f);
            new CameraFrameActors(9.0f, new string[] { "EnemyCrow" });
            new Timer(1.5f);
            
            
            // CmdAll runs the crow's retreat and the infantry line together; the crow is removed
            // only after both have finished.
            new CmdAll(
                new MoveTo("EnemyCrow", "EnemyCrowSpawnPoint", true),
                new SpeechBubble(new FindActor(Util.FindPlayerInfantry), AllResources.FALL_1_1_INF_COMEBACK)
                );

            new RemoveActor("EnemyCrow");

            new SpawnMsg(1, "SpawnLeftA");

            new SpeechBubble("Hero", AllResources.FALL_1_5_HERO_SOLDIERS, SpeechBubble.BubbleType.SCRIPTBLOCKING);
            new CameraFrameActors(25.0f, new string[] { "Bridge1" });
            new SpeechBubble("Hero", AllResources.FALL_1_1_HERO_MEETUP);

            new CameraFrameClear();

            // Bookmark placed just before the first battle starts; further bookmarks follow the
            // second army defeat, the end of the final battle and the end of the script.
            AddBookmark();
            new StartBattle();

            new SetMissionText(AllResources.MISSION_BRIDGE);

            new CreateBoundaries();

            // Crow scenes are registered only once the battle is running, so their trigger
            // conditions are watched during play and not during the intro.
            new CallFunc(RegisterCrowScenes);

            // Continues when either branch completes. The first branch waits, in order, for one of
            // the two enemy messages, then for player 0's turn, then for the orders-left
            // condition. The second branch finishes as soon as the player defeats the enemy army.
            new CmdAny(
                new CmdQ(
                    new CmdAny(new WaitForMsg("EnemySetRightB"),
                                new WaitForMsg("EnemySetLeftB")),
                    new WaitForPlayerTurn(0),
                    new WaitForOrdersLeft(5, true)
                ),
                new WaitForArmyDefeat()
            );

            // Pause input while reinforcements spawn and talk. The ContinueBattle below resumes
            // play.
            new SuspendBattle();
            // Spawns the left reinforcements while the camera moves to their spawn camera, so the
            // player sees them arrive.
            new CmdAll(
                new SpawnMsg(1, "SpawnLeftB"),
                new UseCamera("SpawnLeftBCam", 1.2f)
            );
            new SpeechBubble(new FindActor(Util.FindLastAIArcher), AllResources.FALL_1_3_AIARCH_GARDEN);
            new SpawnMsg(1, "SpawnRightB");
            new UseCamera("SpawnRightBCam", 1.0f);
            new SpeechBubble(new FindActor(Util.FindLastAICavalry), AllResources.FALL_1_3_AICAV_INTERRUPT);
            new SpeechBubble(new FindActor(Util.FindLastAIInfantry), AllResources.FALL_1_3_AIINF_DOOM);
            // Returns to the main camera after both reinforcement groups have spoken; boundaries
            // are then created again now that the new units are on the map.
            new UseCamera("MainCamera", -1f, false);
            new CreateBoundaries();

            // FindClosestAllyToHero is resolved when this command runs, so the framed ally and the
            // ally who speaks next depend on where units stand at that moment.
            new CameraFrameActors(25.0f, new FindActor(Util.FindPlayerGeneral), new FindActor(Util.FindClosestAllyToHero));
            new Timer(1.0f);
            new SpeechBubble(new FindActor(Util.FindClosestAllyToHero), AllResources.FALL_1_3_CAV_WHAT);
            new SpeechBubble("Hero", AllResources.FALL_1_3_HERO_HUNT);

            new CameraFrameActors(25.0f, new FindActor(Util.FindLastAIInfantry));
            new Timer(1.0f);
            new SpeechBubble(new FindActor(Util.FindLastAIInfantry), AllResources.FALL_1_3_AIINF_GRASS);

            new CameraFrameClear();
            
            new SetMissionText(AllResources.MISSION_KILLALL);
            new ContinueBattle();
            // After play resumes, the script waits on this unit-count condition and then for no
            // selection or no acting/targeting. The half-second pause and suspend that follow
            // start the goddess scene between actions rather than during one.
            new WaitForUnitsLeft(1, 4);
            new WaitForNoneSelected_OR_NotActingOrTargeting();
            new Timer(0.5f);
            new SuspendBattle();

            new Timer(0.3f);

            // Places the goddess at an offset of 25 left and 1 up from the hero, then nudges the
            // hero so both can be framed together.
            new Teleport("WinterGoddess", "Hero", new Vector2(-25f, 1f));
            new Teleport("Hero", "Hero", new Vector2(0.01f, 0f));
            new CameraFrameActors(35.0f, "WinterGoddess", "Hero");

            new SetActorVisible("WinterGoddess", true);
            // The goddess is made visible before her Appear animation; her Disappear below is
            // followed by hiding her, so she ends each scene invisible.
            new PlayAnim("WinterGoddess", "Appear", false, true);

            new Timer(0.3f);

            // The first reaction comes from the non-crow ally nearest the goddess, found through
            // AllyClosestToGoddess.
            new SpeechBubble(new FindActor(AllyClosestToGoddess), AllResources.FALL_1_3_CLOSETOGODDESS_GODDESS);
            new SpeechBubble("WinterGoddess", AllResources.FALL_1_3_WINTERGODDESS_WATCHING);

            new CameraFrameActors(20.0f, "Hero");
            new Timer(1.0f);
            new SpeechBubble("Hero", AllResources.FALL_1_3_HERO_HOWLONG);

            new CameraFrameActors(25.0f, "WinterGoddess", "Hero");
            new SpeechBubble("WinterGoddess", AllResources.FALL_1_3_WINTERGODDESS_KNOW);
            new SpeechBubble("Hero", AllResources.FALL_1_3_HERO_NOTRAIDEN);
            new SpeechBubble("WinterGoddess", AllResources.FALL_1_3_WINTERGODDESS_KURO);
            new CameraFrameActors(20.0f, "WinterGoddess", "Hero");
            new SpeechBubble("Hero", AllResources.FALL_1_3_HERO_WHERE);
            new SpeechBubble("WinterGoddess", AllResources.FALL_1_3_WINTERGODDESS_TOOKSPOT);
            new SpeechBubble("Hero", AllResources.FALL_1_3_HERO_YOUDO);
            new SpeechBubble("WinterGoddess", AllResources.FALL_1_3_WINTERGODDESS_SECOND);
            new SpeechBubble("WinterGoddess", AllResources.FALL_1_3_WINTERGODDESS_LATE);
            new SpeechBubble("Hero", AllResources.FALL_1_3_HERO_EVERYTHING);
            new SpeechBubble("WinterGoddess", AllResources.FALL_1_3_WINTERGODESS_TIMING);
            new SpeechBubble("WinterGoddess", AllResources.FALL_1_3_WINTERGODDESS_WARRIOR);

            new PlayAnim("WinterGoddess", "Disappear", false, true);
            new SetActorVisible("WinterGoddess", false);

            new SpeechBubble(new FindActor(Util.FindClosestAllyToHero), AllResources.FALL_1_3_ANY_STYLE);
            new SpeechBubble("Hero", AllResources.FALL_1_3_HERO_NAME);

            new CameraFrameClear();

            new ContinueBattle();
            new WaitForArmyDefeat();

            AddBookmark();
            new SuspendBattle();

            // Disabling the bridge gate and turning on collection mode with the arrow opens the
            // crossing phase; the script then waits for the "CrossBridge" message and for units to
            // finish acting.
            new EnablePhysicsGate("PhysicsGateBridge", false);

            new CollectionModeEnable(true);
            new SetActorVisible("BridgeArrow", true);
            new SetMissionText(AllResources.MISSION_ARROW);

            new ContinueBattle();

            new WaitForMsg("CrossBridge");
            new WaitForNoUnitActions();

            // Switches to script-only mode so the crossing cutscene and final-battle setup run
            // without player input.
            new SendMsg(Messages.ModeScriptOnly);

            new SetActorVisible("BridgeArrow", false);
            new CollectionModeEnable(false);

            new CameraFrameActors(30f, "FallGod");
            new Timer(0.4f);

            new PlayAnim("FallGod", "Appear", false, false);
            new SetActorVisible("FallGod", true);
            new Timer(0.6f);

            new SpeechBubble("FallGod", AllResources.FALL_1_4_FALLGOD_FUJIN);
            new PlayAnim("FallGod", "Disappear", false, true);

            new RemoveActor("FallGod");

            // Spawns the final battle group; "FallGeneral" is addressed by name from here on,
            // including in the threatened scene and after its death.
            new SpawnMsg(1, "FinalBattle");

            new CameraFrameActors(15f, "FallGeneral");
            new Timer(0.75f);
            new SpeechBubble("FallGeneral", AllResources.FALL_1_4_FALLGENERAL_WORTHY);
            new SpeechBubble("FallGeneral", AllResources.FALL_1_4_FALLGENERAL_CHALLENGE);
            new CameraFrameActors(25f, "FallGeneral", "Hero");

            new Timer(0.75f);
            new SpeechBubble(new FindActor(Util.FindAnyUnitButGeneral), AllResources.FALL_1_4_ANY_TONE);
            new SpeechBubble("Hero", AllResources.FALL_1_4_HERO_TAKEDOWN);

            // Heals everyone, then moves all player units to their set positions at once. The
            // second crow's move runs only when Has2Crows finds more than one.
            new HealAll();
            new CmdAll(
                new MoveTo("Hero", "MoveToHero"),
                new MoveTo("Inf1", "MoveToInf1"),
                new MoveTo("Cav1", "MoveToCav1"),
                new MoveTo("Cav2", "MoveToCav2"),
                new MoveTo("Arc1", "MoveToArc1"),
                new MoveTo("Arc2", "MoveToArc2"),
                new MoveTo(new FindActor(Util.FindPlayerCrow), "MoveToCrow1"),
                new Conditional(Has2Crows, new MoveTo(new FindActor(FindLastCrow), "MoveToCrow2"))
            );

            new CameraFrameActors(25f, "Hero");
            new SpeechBubble("Hero", AllResources.FALL_1_4_HERO_MEDITATE);
            new SpeechBubble(new FindActor(Util.FindAnyUnitButGeneral), AllResources.FALL_1_4_ANY_LAZY);
            new SpeechBubble("Hero", AllResources.FALL_1_4_HERO_QUIET);
            // Map position 0 is the player side, as elsewhere in this class where
            // GetPlayerByMapPos(0) is used.
            new PutGeneralAsleep(0);
            new CameraFrameClear();

            // Turning the flag on here makes BattleFinishedGotoScriptMode return true for the
            // final battle only.
            new CallFunc(EnableAutoScriptMode);
            // Raises the AI strategy override from Attack, used in the earlier fights, to Max for
            // the general's battle.
            new AIStrategyOverride(AIObjectiveList.StrategyPriority.Max);

            new DevCommentary("Commentary_Fall_1_2");

            new StartBattle();

            new SetMissionText(AllResources.MISSION_KILLGENERAL);

            // Both calls must run after StartBattle and before WaitForBattleFinished so that they
            // affect the final fight.
            new CallFunc(SetEnemyTalkAfterDeath);
            new CallFunc(RegisterGeneralThreatenedScene);

            new WaitForBattleFinished();

            AddBookmark();
            new SendMsg(Messages.ModeScriptOnly);

            // Waits for the general's death animation before its last line; its skull is poofed
            // right after that line.
            new WaitForEnemyGeneralDeathAnim();

            new SpeechBubble("FallGeneral", AllResources.FALL_1_5_FALLGENERAL_WELLDONE, SpeechBubble.BubbleType.SCRIPTBLOCKING);

            new CallFunc(PoofGeneralSkull);

            new Teleport("WinterGoddess", "Hero", new Vector2(-20.0f, 3f));
            new Teleport("Hero", "Hero", new Vector2(0.01f, 0f));
            new CameraFrameActors(20f, "WinterGoddess", "Hero");

            new SetActorVisible("WinterGoddess", true);
            new PlayAnim("WinterGoddess", "Appear", false, true);
            new SpeechBubble("WinterGoddess", AllResources.FALL_1_5_WINTERGODDESS_IMPRESSED);

            // The camera pans to ExitCam while the goddess speaks; the next step returns to
            // MainCamera before the closing framing.
            new CmdAll(
                new UseCamera("ExitCam", 1f),
                new SpeechBubble("WinterGoddess", AllResources.FALL_1_5_WINTERGODDESS_SHORTCUT)
                );
            new UseCamera("MainCamera", -1f, false);

            new CameraFrameActors(15f, "Hero", "WinterGoddess");
            // Waits for the camera to settle so the Disappear animation plays fully in view.
            new WaitForCamera();

            new PlayAnim("WinterGoddess", "Disappear", false, true);
            new SetActorVisible("WinterGoddess", false);
            
            new SpeechBubble("Hero", AllResources.FALL_1_5_HERO_NAME);
            new SpeechBubble("Hero", AllResources.FALL_1_5_HERO_SWEAR, SpeechBubble.BubbleType.SCRIPTBLOCKING);

            // The speaker is the non-crow ally closest to the ExitCam actor, found through
            // FindClosestToRiverPath.
            new CmdAll(
                new UseCamera("TopExitCam", 0.75f),
                new SpeechBubble(new FindActor(FindClosestToRiverPath), AllResources.FALL_1_5_ALLY_NORTH)
                );

            new CmdAll(
                new UseCamera("MainCamera", 1f),
                new CmdQ(
                    new SpeechBubble("Hero", AllResources.FALL_1_5_HERO_GODDESS),
                    new SpeechBubble("Hero", AllResources.FALL_1_5_HERO_RIVER)
                ));
            // Boundaries are removed before allies walk to "Exit", so they can leave the play
            // area.
            new DestroyBoundaries();
            // While allies move, a 2-second timer runs, then the fade to night, then the
            // level-complete message, in that order.
            new CmdAll(
                new MoveAlliesTo("Exit"),
                new CmdQ(new Timer(2f),
                    new FadeToNight(),
                    new SendMsg(Messages.ModeLevelComplete))
                    );

            AddBookmark();
        }

        /// <summary>
        /// Counts living CrowMonk units of the player at map position 0, skipping null entries, and
        /// returns false when there is no such player. For example, one crow gives false, so the
        /// Conditional skips the second crow's move.
        /// </summary>
        private bool Has2Crows()
        {
            UnitOwner o = Util.GetPlayerByMapPos(0);
            if (null == o)
                return false;

            int numCrows = 0;
            for (int i = 0; i < o.AliveUnits.Count; ++i)
            {
                if (null == o.AliveUnits[i])
                    continue;
                if (o.AliveUnits[i].GetArchetype() is UnitArchetype_CrowMonk)
                    ++numCrows;
            }

            return (numCrows > 1);
        }

        /// <summary>
        /// Picks the last CrowMonk of player 0 found by Util, used as the second crow when two
        /// exist.
        /// </summary>
        private Actor FindLastCrow()
        {
            return Util.FindLastUnitByArchetype<UnitArchetype_CrowMonk>(0);
        }

        /// <summary>
        /// Registers three scenes, each keyed by a name and triggered by a wait condition. Each
        /// scene suspends the battle, plays its dialogue and then continues the battle, passing
        /// false to both suspend and continue. The second scene's RegisterCrowTip call means the
        /// gust tips exist only after the player has activated a crow.
        /// </summary>
        private void RegisterCrowScenes()
        {
            TutorialTipManager.Instance.RegisterTip(
                new TT_WaitForCommand("Fall1_FirstCrow_Scene",
                    new WaitForCrow(),
                    new CmdQ(
                        new SuspendBattle(false),
                        new CameraFrameActors(18f, new FindActor(Util.FindPlayerCrow), new FindActor(FindUnitNearCrow)),
                        new Timer(1.5f),
                        new SpeechBubble(new FindActor(FindUnitNearCrow), AllResources.FALL_1_2_NEARCROW_CROW),
                        new CameraFrameActors(12f, new FindActor(Util.FindPlayerCrow)),
                        new Timer(1.5f),
                        new SpeechBubble(new FindActor(FindUnitNearCrow), AllResources.FALL_1_5_ANY_UM, SpeechBubble.BubbleType.SCRIPTBLOCKING),
                        new Timer(1f),
                        new CameraFrameActors(12f, new FindActor(FindUnitNearCrow)),
                        new SpeechBubble(new FindActor(FindUnitNearCrow), AllResources.FALL_1_2_NEARCROW_NOTALK),

                        new CameraFrameActors(12f, new FindActor(Util.FindPlayerCrow)),
                        new SpeechBubble(new FindActor(Util.FindPlayerCrow), AllResources.FALL_1_5_CROW_CAW, SpeechBubble.BubbleType.SCRIPTBLOCKING),
                        new CameraFrameActors(12f, new FindActor(FindUnitNearCrow)),
                        new SpeechBubble(new FindActor(FindUnitNearCrow), AllResources.FALL_1_5_ANY_WHOA, SpeechBubble.BubbleType.SCRIPTBLOCKING),
                        new SpeechBubble(new FindActor(FindUnitNearCrow), AllResources.FALL_1_2_NEARCROW_WIND),
                        new CameraFrameActors(12f, new FindActor(Util.FindPlayerCrow)),
                        new SpeechBubble(new FindActor(Util.FindPlayerCrow), AllResources.FALL_1_5_CROW_CAW, SpeechBubble.BubbleType.NONBLOCKING),
                        new CameraFrameClear(),
                        new ContinueBattle(false)
                    )
                )
            );

            TutorialTipManager.Instance.RegisterTip(
                new TT_WaitForCommand("Fall1_PlayerCrowActivated_Scene",
                    new WaitForCrowPlayerActivated(),
                    new CmdQ(
                        new SuspendBattle(false),
                        new SpeechBubble(new FindActor(FindUnitNearCrow), AllResources.FALL_1_2_INF_WINDCAV),
                        new SpeechBubble(new FindActor(Util.FindPlayerCrow), AllResources.FALL_1_5_CROW_CAW),
                        new CallFunc(RegisterCrowTip),
                        new ContinueBattle(false)
                    )
                )
            );

            TutorialTipManager.Instance.RegisterTip(
                new TT_WaitForCommand("Fall1_UnitResponseToCrow_Scene",
                    new WaitForCrowGustDeath(),
                    new CmdQ(
                        new SuspendBattle(false),
                        new SpeechBubble(new FindActor(FindUnitNearCrow), AllResources.FALL_1_2_NEARCROW_GUST),
                        new ContinueBattle(false)
                    )
                )
            );
        }

        /// <summary>
        /// Registers a one-scene exchange that fires when FallGeneral becomes an attack target. It
        /// is registered only once the final battle has started.
        /// </summary>
        private void RegisterGeneralThreatenedScene()
        {
            TutorialTipManager.Instance.RegisterTip(
                new TT_WaitForCommand("Fall1_GenThr",
                    new WaitForAttackTargetUnit("FallGeneral"),
                    new CmdQ(
                        new SuspendBattle(false),
                        new CameraFrameActors(20f, "FallGeneral"),
                        new SpeechBubble("FallGeneral", AllResources.FALL_1_4_FALLGENERAL_CAPABLE),
                        new SpeechBubble("Hero", AllResources.FALL_1_4_HERO_REAL),
                        new SpeechBubble("FallGeneral", AllResources.FALL_1_4_FALLGENERAL_STONES),
                        new SpeechBubble("Hero", AllResources.FALL_1_5_HERO_STONES, SpeechBubble.BubbleType.NONBLOCKING),
                        new CameraFrameClear(),
                        new ContinueBattle(false)
                    )
                )
            );
        }

        /// <summary>
        /// Registers both gust tips, with the first set as a prerequisite of the second so they
        /// play in order.
        /// </summary>
        public void RegisterCrowTip()
        {
            CrowGustTip1 tutorial = new CrowGustTip1();
            CrowGustTip2 tip = new CrowGustTip2();

            tip.AddPreRequisite(tutorial);

            TutorialTipManager.Instance.RegisterTip(tutorial);
            TutorialTipManager.Instance.RegisterTip(tip);
        }

        /// <summary>
        /// Saves the camera's current motion values before overriding them, so Exit can restore
        /// what was set before this script ran.
        /// </summary>
        public override void Enter()
        {
            m_bAllowAutoScriptMode = false;

            m_oldCamAccel = World.Instance.Camera.Acceleration;
            m_oldCamDecel = World.Instance.Camera.Deceleration;
            m_oldCamSpeed = World.Instance.Camera.Speed;

            World.Instance.Camera.Acceleration = 400.0f;
            World.Instance.Camera.Deceleration = 600.0f;
            World.Instance.Camera.Speed = 200.0f;

            base.Enter();
        }

        /// <summary>
        /// On a restore the override may already be in effect. A value is saved only when it
        /// differs from 400/600/200, so the originals from Enter are kept instead of being replaced
        /// by the overrides. For example, if Speed is still 200 the old saved speed stays.
        /// </summary>
        public override void RestoreToIndex(int savedCommandIndex)
        {
            m_bAllowAutoScriptMode = false;

            if (World.Instance.Camera.Acceleration != 400.0f)
            {
                m_oldCamAccel = World.Instance.Camera.Acceleration;
            }
            if (World.Instance.Camera.Deceleration != 600.0f)
            {
                m_oldCamDecel = World.Instance.Camera.Deceleration;
            }
            if (World.Instance.Camera.Speed != 200.0f)
            {
                m_oldCamSpeed = World.Instance.Camera.Speed;
            }
            World.Instance.Camera.Acceleration = 400.0f;
            World.Instance.Camera.Deceleration = 600.0f;
            World.Instance.Camera.Speed = 200.0f;

            base.RestoreToIndex(savedCommandIndex);
        }

        /// <summary>
        /// Every enemy gets yellow, whatever mapPos is given.
        /// </summary>
        public override UnitArchetype.TeamColor GetEnemyColor(int mapPos)
        {
            return UnitArchetype.TeamColor.Yellow;
        }

        /// <summary>
        /// Restores the camera settings saved in Enter or RestoreToIndex before the base exit runs.
        /// </summary>
        public override void Exit(bool bIsLevelExiting)
        {
            World.Instance.Camera.Acceleration = m_oldCamAccel;
            World.Instance.Camera.Deceleration = m_oldCamDecel;
            World.Instance.Camera.Speed = m_oldCamSpeed;

            base.Exit(bIsLevelExiting);
        }
        private void SetEnemyTalkAfterDeath()
        {
            Util.SetGeneralTalksAfterDeath("FallGeneral");
        }
        private void PoofGeneralSkull()
        {
            Util.PoofGeneralSkull("FallGeneral");
        }
        private void EnableAutoScriptMode()
        {
            m_bAllowAutoScriptMode = true;
        }
        private void DisableAutoScriptMode()
        {
            this.m_bAllowAutoScriptMode = false;
        }
        /// <summary>
        /// Reports the flag, which is false until the step before the final battle sets it.
        /// </summary>
        public override bool BattleFinishedGotoScriptMode()
        {
            return m_bAllowAutoScriptMode;
        }
        /// <summary>
        /// Finds the player's non-crow ally nearest the WinterGoddess actor.
        /// </summary>
        public Actor AllyClosestToGoddess()
        {
            return Util.FindClosestNonCrowAlly("WinterGoddess", Util.GetPlayerByMapPos(0));
        }
        /// <summary>
        /// Returns null when no player crow is found, when the result is not a Unit, or when the
        /// crow has no owner. Otherwise it returns the crow owner's nearest non-crow ally to the
        /// crow's position.
        /// </summary>
        public Actor FindUnitNearCrow()
        {
            Unit crow = Util.FindPlayerCrow() as Unit;

            if (crow != null && crow.GetOwner() != null)
            {
                return Util.FindClosestNonCrowAlly(crow.Position, crow.GetOwner());
            }
            return null;
        }
        /// <summary>
        /// Uses the ExitCam actor as the reference point for the nearest player ally.
        /// </summary>
        public Actor FindClosestToRiverPath()
        {
            return Util.FindClosestNonCrowAlly("ExitCam", Util.GetPlayerByMapPos(0));
        }
        /// <summary>
        /// Returns the player's non-crow ally nearest the EnemyMoveToInf1 actor, or null if that
        /// actor or player 0 is missing.
        /// </summary>
        public Actor FindFriendlyNearSpawnLeftB()
        {
            Actor enInf = Actor.GetNamed("EnemyMoveToInf1");
            UnitOwner owner = Util.GetPlayerByMapPos(0);

            if (enInf != null && owner != null)
            {
                return Util.FindClosestNonCrowAlly(enInf.Position, owner);
            }
            return null;
        }
    }
}
