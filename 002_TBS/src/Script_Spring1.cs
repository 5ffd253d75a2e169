/*
 * Scripts the first spring level as one linear sequence built in the Script_Spring1 constructor:
 * an intro cutscene, a battle against a purple enemy team, a mid-battle talk with the enemy
 * general, and a closing scene before the level-complete message. Commands are created as bare
 * statements and never stored, so their order in the constructor is the order they play; CmdAll,
 * CmdQ and CmdAny group nested commands. Small private methods are hooked in through CallFunc to
 * swap an actor's render layer and to register tutorial tips. The two tip classes at the end build
 * their own command queues, take them back out of the default script, and state when they may
 * fire.
 */
using AngelXNA.Infrastructure;
using TBS.Properties;
using Microsoft.Xna.Framework;
using AngelXNA.Actors;
using TBS.ScriptCommands;
using static TBS.ScriptCommands.Util;
using AngelXNA.UI;

namespace TBS
{
    /// <summary>
    /// The constructor alone defines the whole level; the other methods are CallFunc callbacks and
    /// the Exit override.
    /// </summary>
    public class Script_Spring1 : MapScript
    {
        /// <summary>
        /// Ignores mapPos: every enemy on this map is purple.
        /// </summary>
        public override UnitArchetype.TeamColor GetEnemyColor(int mapPos) { return UnitArchetype.TeamColor.Purple; }

        public Script_Spring1()
        {
			////////////////////////////////////////////////////
			// INTRO
			////////////////////////////////////////////////////
            new PlayAnim("Enemy1", "ATTACK_hit", true);
            new TriggerFadeFromBlack(2f);
            new DevCommentary("Commentary_Spring_1");
            new UseCamera("Spring_Intro");
            // Puts the game into script-only mode for the intro; the same message is sent again
            // once the battle ends, before the closing scene.
            new SendMsg(Messages.ModeScriptOnly);
            // Spirit and FightCloud start hidden and are shown later at set beats of the cutscene.
            new SetActorVisible("Spirit", false);
            new SetActorVisible("FightCloud", false);
            // The sword-fight ambience covers the half-second timer and the camera move, and is
            // stopped before the speech scene starts.
            new PlaySound("Story_Spring1_SwordFight", AngelXNA.Infrastructure.SoundManager.SoundBankType.Ambient);
            new Timer(0.5f);
            new PlayAnim("Enemy2", "ATTACK_hit", true);
            new UseCamera("Choppin_Cam", 4f);
            new StopSound("Story_Spring1_SwordFight");
            new SpeechScene("SPRING_1_1SCNA");
            new SpeechBubble("Enemy2", AllResources.SPRING_1_1_ENEMY2_KICK);
            // The hero walk, the ally walk and the camera pull-back run together.
            new CmdAll(
                new MoveTo("Hero", "CherryTreeFight_Hero", false, 1.5f),
                new MoveAlliesTo("CherryTreeFight"),
                new UseCamera("Spring_Intro", .75f));
            new Timer(1f);
            new PlayAnim("Hero", "ACTIVATED_AP", true);
            new PlayAnim("Enemy1", "IDLE", true);
            new PlayAnim("Enemy2", "IDLE", true);
            new SpeechBubble("Enemy1", AllResources.SPRING_1_1_ENEMY1_OH, SpeechBubble.BubbleType.NONBLOCKING);
            new Timer(1f);
            new PlaySound("Story_Spring1_GeneralScuffle", AngelXNA.Infrastructure.SoundManager.SoundBankType.Ambient);
            // Fight beat: the hero hops into the cloud and Enemy2 plays its overlay animation on
            // the Flames layer; after 1.9 seconds both enemies switch to skull idle and Enemy2
            // goes back to the Units layer.
            new ActorHop("Hero", "FightCloud_Hero", 1f);
            new SetActorVisible("FightCloud", true);
            new PlayAnim("Enemy2", "FIGHT OVERLAY", true);
            new CallFunc(FightOverlayStart);
            new Timer(1.9f);
            new PlayAnim("Enemy1", "SKULL_idle", true);
            new PlayAnim("Enemy2", "SKULL_idle", true);
            new PlayAnim("Hero", "IDLE", true);
            new CallFunc(FightOverlayStop);
            new Timer(0.1f);
            new StopSound("Story_Spring1_GeneralScuffle");
            new ActorHop("Hero", "CherryTree_MeetSpirit", 1f);
            new SetActorVisible("FightCloud", false);
            // FightCloud is hidden and then removed, as nothing later in the script refers to it.
            new RemoveActor("FightCloud");
            new Timer(1f);
            new SetActorVisible("Spirit", true);
            new PlayAnim("Spirit", "Appear", false, true);
            // The camera move and the spirit's speech scene run at the same time.
            new CmdAll(
                new UseCamera("SakuraCam", 1f),
                new SpeechScene("SPRING_1_1SCNB"));
            new PlayAnim("Spirit", "Disappear", false, true);
            new SetActorVisible("Spirit", false);

            new UseCamera("Spring_Intro", 0.5f);
            new SpeechBubble("Arch1", AllResources.SPRING_1_1_INF1_TEASE);
            new SpeechBubble("Hero", AllResources.SPRING_1_1_HERO_DISMISS);
            // Allies walk off while, after a 1.5 second wait, a 1 second fade to black runs, so
            // the screen is dark about 2.5 seconds after this group starts.
            new CmdAll(new MoveAlliesTo("ExitIntro"),
                       new CmdQ(new Timer(1.5f), new TriggerFadeToBlack(1f))
            );

            ////////////////////////////////////////////////////
            // BATTLE
            ////////////////////////////////////////////////////
            new UseCamera("Spring_1", -1f, true, UseCamera.CamPurpose.BATTLE);

            // With the screen black, the intro enemies are removed and each of the seven allied
            // units is placed at a numbered jump point, so the fade-in below shows them already in
            // position.
            new RemoveActor("Enemy1");
            new RemoveActor("Enemy2");
            new Teleport("Hero", "JumpTo1");
            new Teleport("Inf1", "JumpTo2");
            new Teleport("Inf2", "JumpTo3");
            new Teleport("Arch1", "JumpTo4");
            new Teleport("Arch2", "JumpTo5");
            new Teleport("Cav1", "JumpTo6");
            new Teleport("Cav2", "JumpTo7");
            new TriggerFadeFromBlack(1f);

            // All seven allies walk from their jump points to their fight marks at once.
            new CmdAll(new MoveTo("Hero", "Fight_Hero", false),
                        new MoveTo("Inf1", "Fight_Inf1", false),
                        new MoveTo("Inf2", "Fight_Inf2", false),
                        new MoveTo("Arch1", "Fight_Arch1", false),
                        new MoveTo("Arch2", "Fight_Arch2", false),
                        new MoveTo("Cav1", "Fight_Cav1", false),
                        new MoveTo("Cav2", "Fight_Cav2", false));
            new Timer(1f);
            new SpeechBubble("Hero", AllResources.SPRING_1_1_HERO_MOVE);
            new CameraFrameActors(20, "SpringGeneral");
            new Teleport("SpringGeneral", "SpringGeneral", new Vector2(0.01f, 0f));
            new SpeechBubble("SpringGeneral", AllResources.SPRING_1_1SCND_SPRINGGENERAL_1, SpeechBubble.BubbleType.SCRIPTBLOCKING, true, null, true);

            // The six enemy units and the general walk to their start marks in parallel.
            new CmdAll(new MoveTo("EnemyCav1", "EnemyStart1"),
                        new MoveTo("EnemyInf2", "EnemyStart2"),
                        new MoveTo("EnemyArch3", "EnemyStart3"),
                        new MoveTo("EnemyCav4", "EnemyStart4"),
                        new MoveTo("EnemyInf5", "EnemyStart5"),
                        new MoveTo("EnemyArch6", "EnemyStart6"),
                        new MoveTo("SpringGeneral", "EnemyGeneralStart"));
            new SpeechBubble("SpringGeneral", AllResources.SPRING_1_1SCND_SPRINGGENERAL_2, SpeechBubble.BubbleType.SCRIPTBLOCKING, true, null, true);
            new CameraFrameActors(20, "SpringGeneral", "Hero");
            new SpeechBubble("Hero", AllResources.SPRING_1_1_HERO_LUCK);
            new CameraFrameClear();

            // Combat tips are registered before StartBattle; the fox tips are registered only
            // after Cav1's shrine line.
            new CallFunc(TTGroup_Start);
            new StartBattle();
            new SetMissionText(AllResources.MISSION_KILLGENERAL);
            new CreateBoundaries();
            new Timer(0.3f);
            new SpeechBubble("Cav1", AllResources.SPRING_1_1_CAV1_SHRINE, SpeechBubble.BubbleType.SCRIPTBLOCKING_IGNOREINPUT);
            new CallFunc(TT_FoxDialog);
        
            // The mid-battle talk begins when either wait completes: the general is targeted for
            // an attack, or the WaitForUnitsLeft(1, 2) condition is met.
            new CmdAny(
                new WaitForAttackTargetUnit("SpringGeneral"),
                new WaitForUnitsLeft(1, 2));
            // The battle is suspended for the two speech scenes and resumed by ContinueBattle
            // below.
            new SuspendBattle();
            new CameraFrameActors(15, "SpringGeneral");
            new SpeechScene("SPRING_1_2SCNA");

            new CameraFrameActors(15, "Hero", "SpringGeneral");
            new SpeechScene("SPRING_1_2SCNB");
            new CameraFrameClear();

            new ContinueBattle();
            new WaitForBattleFinished();
            new SendMsg(Messages.ModeScriptOnly);
            // Bookmark placed after the battle ends and before the closing scene and HealAll.
            AddBookmark();
            new HealAll();

            // FindActor takes finder functions from Util, so the framed units are picked by those
            // functions rather than by fixed names.
            new CameraFrameActors(15, new FindActor(FindAnyUnitButGeneral), new FindActor(FindPlayerGeneral));
            // The spirit is placed relative to Hero with a (10, 3) offset before it is made
            // visible.
            new Teleport("Spirit", "Hero", new Vector2(10, 3));
            new SetActorVisible("Spirit", true);
            new CameraFrameActors(10, "Hero", "Spirit");
            new PlayAnim("Spirit", "Appear", false, true);
            new SpeechScene("SPRING_1_2SCNC");
            new PlayAnim("Spirit", "Disappear", false, true);
            new CameraFrameActors(15, new FindActor(FindAnyUnitButGeneral), new FindActor(FindPlayerGeneral));
            new SetActorVisible("Spirit", false);
            new SpeechBubble("Hero", AllResources.SPRING_1_2_HERO_ME);
            new SpeechBubble(new FindActor(FindAnyUnitButGeneral), AllResources.SPRING_1_2_ANY_HOW);
            new CameraFrameClear();
            new SpeechBubble("Hero", AllResources.SPRING_1_2_HERO_BONES);

            // The battle boundaries are removed so the allies can walk out to the exit mark.
            new DestroyBoundaries();
            // Allies walk to the exit while, in sequence, the scene fades to night and then the
            // level-complete message is sent.
            new CmdAll(new MoveAlliesTo("Spring_1_Exit"),
                        new CmdQ(new FadeToNight(),
                            new SendMsg(Messages.ModeLevelComplete))
                );

            AddBookmark();
        }

        /// <summary>
        /// Puts Enemy2 on the Flames layer for the fight overlay; does nothing if no actor named
        /// Enemy2 exists.
        /// </summary>
        void FightOverlayStart()
        {
            Actor enemy2 = Actor.GetNamed("Enemy2");
            if (enemy2 != null) {
                World.Instance.UpdateLayer(enemy2, "Flames");
            }
        }

        /// <summary>
        /// Returns Enemy2 to the Units layer, with the same null check as FightOverlayStart.
        /// </summary>
        void FightOverlayStop()
        {
            Actor enemy2 = Actor.GetNamed("Enemy2");
            if (enemy2 != null) {
                World.Instance.UpdateLayer(enemy2, "Units");
            }
        }

        public override void Exit(bool bIsLevelExiting)
        {
            base.Exit(bIsLevelExiting);
        }

        /// <summary>
        /// Registers the five shrine, fox monk and skull tips that the battle uses.
        /// </summary>
        void TTGroup_Start()
        {
            TutorialTipManager.Instance.RegisterTip(new TT_HauntFoxShrine());
            TutorialTipManager.Instance.RegisterTip(new TT_FoxMonk());
            TutorialTipManager.Instance.RegisterTip(new TT_FoxMonk_LoseShrine());
            TutorialTipManager.Instance.RegisterTip(new TT_PurifySkull());
            TutorialTipManager.Instance.RegisterTip(new TT_FoxMonk_DefBless());
        }

        /// <summary>
        /// Registers the two fox dialogue tips once the battle has started.
        /// </summary>
        void TT_FoxDialog()
        {
            TutorialTipManager.Instance.RegisterTip(new WaitForPlayerFox());
            TutorialTipManager.Instance.RegisterTip(new WaitForFoxes());
        }
    }

    /// <summary>
    /// Tip that pauses the battle for three lines from the player's fox, leaves an environment hint
    /// bubble, and then resumes.
    /// </summary>
    public class WaitForPlayerFox : TT_CommandWrapper
    {
        public WaitForPlayerFox() : base(null)
        {
            // The suspend and the resume add no bookmarks: the tip runs outside the level
            // script's bookmarked sequence.
            m_command = new CmdQ(new SuspendBattle(false),
                                 new CameraFrameActors(20, new FindActor(FindPlayerFox)),
                                 new SpeechBubble(new FindActor(FindPlayerFox), AllResources.SPRING_1_1_FOX_MEET, SpeechBubble.BubbleType.SCRIPTBLOCKING, true, null, true),
                                 new SpeechBubble(new FindActor(FindPlayerFox), AllResources.SPRING_1_1_FOX_HEAL, SpeechBubble.BubbleType.SCRIPTBLOCKING, true, null, true),
                                 new SpeechBubble(new FindActor(FindPlayerFox), AllResources.SPRING_1_1_FOX_SAKURA, SpeechBubble.BubbleType.SCRIPTBLOCKING, true, null, true),
                                 new CameraFrameClear(),
                                 new SpeechBubble(new FindActor(FindPlayerFox), AllResources.TT_MONKS_EAT_SKULLS, SpeechBubble.BubbleType.ENVIRO_HINT, false, null, true),
                                 new ContinueBattle(false)
                );
            // Removes the last entry of the default script, which is the CmdQ just built above, so
            // the queue runs only when this tip fires and not as part of the level sequence.
            MapScript.s_internalDefaultScript.internalRemoveLast(1);
        }
        public override bool HasRequirements()
        {
            // Fires only once the player's fox exists and no start turn is in progress.
            return FindPlayerFox() != null && !DelegateSequencer.IsInStartTurn();
        }
    }

    /// <summary>
    /// Tip that plays a short exchange between the player's fox and the AI fox, framing the AI fox
    /// first and then both.
    /// </summary>
    public class WaitForFoxes : TT_CommandWrapper
    {
        public WaitForFoxes() : base(null)
        {
            m_command = new CmdQ(new SuspendBattle(false),
                                 new CameraFrameActors(10, new FindActor(FindAIFox)),
                                 new SpeechBubble(new FindActor(FindAIFox), AllResources.SPRING_1_1_BLUEFOX_INTRO),
                                 new CameraFrameActors(20, new FindActor(FindPlayerFox), new FindActor(FindAIFox)),
                                 new SpeechBubble(new FindActor(FindPlayerFox), AllResources.SPRING_1_1_FOX_JEALOUS),
                                 new SpeechBubble(new FindActor(FindAIFox), AllResources.SPRING_1_1_BLUEFOX_BUSINESS),
                                 new SpeechBubble(new FindActor(FindPlayerFox), AllResources.SPRING_1_1_FOX_OFCOURSE),
                                 new CameraFrameClear(),
                                 new ContinueBattle(false)
                );
            // Same removal as in WaitForPlayerFox: the CmdQ built above is taken back out of the
            // default script.
            MapScript.s_internalDefaultScript.internalRemoveLast(1);
        }
        public override bool HasRequirements()
        {
            // Needs both foxes present, so it cannot fire before the AI fox has been found.
            return FindPlayerFox() != null && FindAIFox() != null && !DelegateSequencer.IsInStartTurn();
        }

        /// <summary>
        /// Allows firing only when the current screen is a ScreenPlayLevel that is not paused and
        /// is in ROUND_PLAY or ROUND_ENTER mode; for example, a paused level returns false even
        /// when both foxes exist.
        /// </summary>
        public override bool Triggerable
        {
            get 
            {
                ScreenPlayLevel lvl = World.Instance.GameManager.GetCurrentScreen() as ScreenPlayLevel;
                if (lvl == null)
                    return false;
                if (lvl.IsPaused())
                    return false;
                if (lvl.GetMode() != ScreenPlayLevel.Mode.ROUND_PLAY && lvl.GetMode() != ScreenPlayLevel.Mode.ROUND_ENTER)
                    return false;
                return true;
            }
        }
    }
}
