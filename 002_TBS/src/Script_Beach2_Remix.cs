/*
 * Runs the second beach stage as one linear command script that the constructor builds in play
 * order. The stage has three battles separated by cutscenes, and each new section waits for a
 * trigger-area message ("goto_2", "goto_3") before its spawns, scripted moves and dialogue.
 * Commands join MapScript.s_internalDefaultScript as they are constructed, so composite blocks are
 * built first and their children are then trimmed off with internalRemoveLast. Private helpers are
 * passed to CallFunc and Conditional as delegates and run only when the script reaches them. They
 * set the two waiting flags read by BattleFinishedGotoScriptMode, enable trigger areas, and
 * register or drop tutorial tips for each section.
 */
using System;
using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using Microsoft.Xna.Framework;
using TBS.ScriptCommands;
using TBS.Properties;
using Microsoft.Xna.Framework.Input;
using TBS.UI;
using AngelXNA.UI;
using AngelXNA.Util;

namespace TBS
{
    /// <summary>
    /// Second part of the beach stage. Some tuning has been made to balance for the general having one sword.
    /// </summary>
    public class Script_Beach2_Remix : MapScript
    {
        /// <summary>
        /// Every enemy slot gets the same team colour; mapPos is ignored.
        /// </summary>
        public override UnitArchetype.TeamColor GetEnemyColor(int mapPos)
        {
            return UnitArchetype.TeamColor.Kurokawa;
        }

        /// <summary>
        /// True from the CallFunc that follows the first battle's start until the CallFunc after
        /// "goto_2" arrives. While true, BattleFinishedGotoScriptMode returns false.
        /// </summary>
        private bool m_bScriptWaitingForTrigger1;
        /// <summary>
        /// The same gate for the second battle: set once that battle starts and cleared after
        /// "goto_3" arrives.
        /// </summary>
        private bool m_bScriptWaitingForTrigger2;

        /// <summary>
        /// Statement order here is play order: each command built at top level is queued behind the
        /// one before it. To move a beat, move its whole group, including any internalRemoveLast
        /// that trims the group's children.
        /// </summary>
        public Script_Beach2_Remix()
        {
            new TBS.ScriptCommands.TintUnit("Archer", UnitArchetype.TeamColor.Max, false); // clear archer if the last scene ended with red tint
            new TBS.ScriptCommands.SetActorVisible("GoArrow2", false);
            new TBS.ScriptCommands.SetActorVisible("GoArrow3", false);
            new TBS.ScriptCommands.SetActorVisible("OceanEffectActor_Top", false);
            new TBS.ScriptCommands.TriggerFadeFromBlack();
            new TBS.ScriptCommands.UseCamera("IntroCam");
            new TBS.ScriptCommands.PlayerScrollDisableRice();
            // Map position 1 is the side that receives the enemy spawns (SpawnMsg(1, ...)), so
            // this ledge setting and the skull setting below apply to the AI army.
            new TBS.ScriptCommands.AIAvoidLedgesEnable(1, false);
            new TBS.ScriptCommands.SetActorVisible("WallTipMarker1", false);
            new TBS.ScriptCommands.SetActorVisible("WallTipMarker2", false);
            new TBS.ScriptCommands.EatSkullAvailable(1, false);
            new TBS.ScriptCommands.SetGeneralOneSword(0, true);
            // The player-side general (map position 0) is set to the NOT_AVAILABLE awaken purpose
            // for this stage.
            new AwakenGeneral(0, Unit.AwakenPurpose.NOT_AVAILABLE);

            // With autosave off, checkpoints here come from the explicit CheckpointSave commands
            // placed after the first two battles.
            new TBS.ScriptCommands.CheckpointAutoSaveEnable(false);

            new TBS.ScriptCommands.DevCommentary("Commentary_Beach_2_1");

            // Set up the initial positions for the scene.
            CmdAll cmdInitialSceneSetup = new CmdAll();
            // The camera blend runs alongside the four MoveTo commands; the CmdAll holds the
            // script until all five have finished.
            cmdInitialSceneSetup.Add(new TBS.ScriptCommands.UseCamera("ArcherIntroCam", 2.0f));
            cmdInitialSceneSetup.Add(new TBS.ScriptCommands.MoveTo("Hero", "Hero_Start_1"));
            cmdInitialSceneSetup.Add(new TBS.ScriptCommands.MoveTo("TomTom", "TomTom_Start_1"));
            cmdInitialSceneSetup.Add(new TBS.ScriptCommands.MoveTo("Infantry", "Infantry_Start_1"));
            cmdInitialSceneSetup.Add(new TBS.ScriptCommands.MoveTo("GenericArcher", "Archer_Start_1"));
            // Five children were queued on their own (one UseCamera and four MoveTo); removing
            // them leaves only cmdInitialSceneSetup in the script.
            MapScript.s_internalDefaultScript.internalRemoveLast(5);
            new TBS.ScriptCommands.Timer(0.33f);

            new TBS.ScriptCommands.SpeechBubble("Hero",
                    TBS.Properties.AllResources.BEACH_2_1SCNA_HERO_3);
            new TBS.ScriptCommands.SpeechBubble("Infantry",
                    TBS.Properties.AllResources.BEACH_2_1SCNA_INFANTRY_4);
            new TBS.ScriptCommands.SpeechBubble("GenericArcher",
                    TBS.Properties.AllResources.BEACH_2_1SCNA_GENERICARCHER_5);
            new TBS.ScriptCommands.UseCamera("scene1cam", 0.75f);
            // This bubble is SCRIPTBLOCKING, so the script waits for it before the Archer's reply.
            new TBS.ScriptCommands.SpeechBubble("EnemyCav1",
                    TBS.Properties.AllResources.BEACH_2_1_ENEMYCAV1_ROGUES,
                    TBS.ScriptCommands.SpeechBubble.BubbleType.SCRIPTBLOCKING,
                    true);
            new TBS.ScriptCommands.SpeechBubble("Archer",
                    TBS.Properties.AllResources.BEACH_2_1_ARCHER_HA);
            // Red tint marks the Archer for this scene; the TintUnit at the top of the constructor
            // clears it if the stage is re-entered.
            new TBS.ScriptCommands.TintUnit("Archer", UnitArchetype.TeamColor.Red, true);

            // StartBattle hands control to the player; the mission text set next describes this
            // battle.
            new TBS.ScriptCommands.StartBattle();
            new TBS.ScriptCommands.SetMissionText(TBS.Properties.AllResources.MISSION_KILLALL);
            new TBS.ScriptCommands.CreateBoundaries(); // prevent player from leaving top section

            // wait to complete section 1: Archer kill enemy cavalry
            new TBS.ScriptCommands.CallFunc(new TBS.ScriptCommands.CallFunc.NoArgsFunc(this.WaitOnLocationTrigger1));
            // Scene-one tips are registered only once the battle has started. They stay live until
            // UnregisterTips drops category 0 after the battle.
            new TBS.ScriptCommands.CallFunc(new TBS.ScriptCommands.CallFunc.NoArgsFunc(this.RegisterScene1Tips));
            new TBS.ScriptCommands.Timer(0.25f);
            // NONBLOCKING bubbles let the Timers below pace the lines while the player keeps
            // control.
            new TBS.ScriptCommands.SpeechBubble("Archer", TBS.Properties.AllResources.BEACH_2_1_ARCHER_TAKEOUT, TBS.ScriptCommands.SpeechBubble.BubbleType.NONBLOCKING);
            new TBS.ScriptCommands.Timer(1.5f);
            new TBS.ScriptCommands.SpeechBubble("Enemy1", TBS.Properties.AllResources.BEACH_2_1_ENEMY1_UHOH, TBS.ScriptCommands.SpeechBubble.BubbleType.NONBLOCKING);
            // The script waits here until the enemy army is defeated, then suspends the battle for
            // the transition.
            new WaitForArmyDefeat();
            new TBS.ScriptCommands.SuspendBattle();

            // battle is over, move on to next scene
            new TBS.ScriptCommands.DestroyBoundaries();
            new TBS.ScriptCommands.CreateBoundaries(false); // clear left right
            // A checkpoint is taken after the first battle, before healing, so a reload resumes at
            // the post-battle beat.
            new TBS.ScriptCommands.CheckpointSave();
            new TBS.ScriptCommands.HealAll();
            new TBS.ScriptCommands.DevCommentary("Commentary_Beach_2_2");

            // The scene plays only if the actor named "Archer" is still a living Unit (see
            // IsArcherAlive); otherwise the script moves straight on.
            new TBS.ScriptCommands.Conditional(new TBS.ScriptCommands.Conditional.BoolFunc(IsArcherAlive),
                new TBS.ScriptCommands.SpeechScene("BEACH_2_1SCNC"));

            // The trigger is enabled now, not at load, so walking into it earlier sends nothing.
            // EnableTriggerArea also catches a unit that is already standing inside it.
            new TBS.ScriptCommands.CallFunc(new TBS.ScriptCommands.CallFunc.NoArgsFunc(this.EnableTriggerArea2));
            new TBS.ScriptCommands.SetActorVisible("GoArrow2", true);
            new TBS.ScriptCommands.CollectionModeEnable(true);
            new TBS.ScriptCommands.SetMissionText(TBS.Properties.AllResources.MISSION_ARROW);
            // Category 0 holds the scene-one tips that RegisterScene1Tips registered without a
            // category; those given category 1 survive this call.
            new TBS.ScriptCommands.CallFunc(new TBS.ScriptCommands.CallFunc.NoArgsFunc(this.UnregisterTips));
            new TBS.ScriptCommands.ContinueBattle();

            // The first child ends on "goto_2". The queued child repeats that wait after a
            // one-second skull-eating bark, so the bark shows only if the player takes longer than
            // that to reach the trigger.
            CmdAny cmdHit = new CmdAny();
            cmdHit.Add(new TBS.ScriptCommands.WaitForMsg("goto_2"));

            CmdQ cmdEatCarrots = new CmdQ();
            cmdEatCarrots.Add(new TBS.ScriptCommands.Timer(1.0f));
            // The speaker is found through Util.FindAnyUnitButGeneral rather than a fixed name, so
            // any surviving non-general ally can say the line.
            cmdEatCarrots.Add(new TBS.ScriptCommands.SpeechBubble(new Util.FindActor(Util.FindAnyUnitButGeneral), 
                    TBS.Properties.AllResources.BEACH_2_X_ALLY_EATSKULLS, 
                    TBS.ScriptCommands.SpeechBubble.BubbleType.NONBLOCKING));
            cmdEatCarrots.Add(new TBS.ScriptCommands.WaitForMsg("goto_2"));
            cmdHit.Add(cmdEatCarrots);
            // The children joined the script as they were built; only the block waits there.
            MapScript.s_internalDefaultScript.internalRemoveLast(5);
            // This switches to script-only mode itself, since BattleFinishedGotoScriptMode kept
            // the finished battle from doing so while the trigger was awaited.
            new TBS.ScriptCommands.SendMsg(Messages.ModeScriptOnly);
            new TBS.ScriptCommands.DestroyBoundaries();
            new TBS.ScriptCommands.CollectionModeEnable(false);
            new TBS.ScriptCommands.SetActorVisible("GoArrow2", false);

            // The trigger has fired, so the first gate is lifted before the next section spawns.
            new TBS.ScriptCommands.CallFunc(new TBS.ScriptCommands.CallFunc.NoArgsFunc(this.ClearWaitOnLocationTrigger1));
            // Enemy set 2 goes to map position 1 and the allied reinforcements to position 0. They
            // must exist before the moves and bubbles below, which name them (EnemyInformant,
            // InfJoin2, EnemyCav).
            new TBS.ScriptCommands.SpawnMsg(1, "enemy_set2");
            new TBS.ScriptCommands.SpawnMsg(0, "ally_section2");

            {
                // The informant and advice queues run in parallel with the walk-in and the
                // six-second camera move. Their timers (2.5 s and 1.75 s) stagger the barks
                // against it.
                CmdAll cmdMoveToBattle = new CmdAll();
                cmdMoveToBattle.Add(new TBS.ScriptCommands.MoveTo("Hero", "Hero_Start_2"));
                cmdMoveToBattle.Add(new TBS.ScriptCommands.MoveTo("TomTom", "TomTom_Start_2"));
                cmdMoveToBattle.Add(new TBS.ScriptCommands.MoveTo("Infantry", "Infantry_Start_2"));
                cmdMoveToBattle.Add(new TBS.ScriptCommands.MoveTo("Archer", "Archer_Start_2"));
                cmdMoveToBattle.Add(new TBS.ScriptCommands.MoveTo("GenericArcher", "GenericArcher_Start_2"));
                cmdMoveToBattle.Add(new TBS.ScriptCommands.UseCamera("scene2cam_intro", 6.0f));
                
                // Informant barks at troops
                CmdQ enemyInformantOrders = new CmdQ();
                enemyInformantOrders.Add(new TBS.ScriptCommands.Timer(2.5f));
                enemyInformantOrders.Add(new TBS.ScriptCommands.SpeechBubble("EnemyInformant",
                    TBS.Properties.AllResources.BEACH_2_2_INFORMANT_LOOKOUT,
                    TBS.ScriptCommands.SpeechBubble.BubbleType.SCRIPTBLOCKING,
                    true));
                cmdMoveToBattle.Add(enemyInformantOrders);

                // advice about the informant from the cavalry
                CmdQ informantAdvice = new CmdQ();
                informantAdvice.Add(new TBS.ScriptCommands.Timer(1.75f));
                informantAdvice.Add(new TBS.ScriptCommands.SpeechBubble("InfJoin2",
                    TBS.Properties.AllResources.BEACH_2_2_CAVALRY_SHH,
                    TBS.ScriptCommands.SpeechBubble.BubbleType.NONBLOCKING,
                    true));
                informantAdvice.Add(new TBS.ScriptCommands.SpeechBubble("InfJoin2",
                    TBS.Properties.AllResources.BEACH_2_2_CAVALRY_LISTEN,
                    TBS.ScriptCommands.SpeechBubble.BubbleType.NONBLOCKING));
                cmdMoveToBattle.Add(informantAdvice);
                // Thirteen children: five MoveTo and one UseCamera, the informant CmdQ with its
                // Timer and bubble, and the advice CmdQ with its Timer and two bubbles.
                MapScript.s_internalDefaultScript.internalRemoveLast(13);
                // The trimmed block is passed to a new CmdAll through its constructor, the same
                // form used for the inline groups below, which are not followed by
                // internalRemoveLast.
                new CmdAll(cmdMoveToBattle);
            }

            // informant describes enemies' positions
            new CmdAll(
                new TBS.ScriptCommands.SpeechBubble("EnemyInformant",
                    TBS.Properties.AllResources.BEACH_2_2_INFORMANT_DESCRIBE,
                    TBS.ScriptCommands.SpeechBubble.BubbleType.SCRIPTBLOCKING,
                    true),
                new TBS.ScriptCommands.UseCamera("DiscussionCam", 1.25f)
                );
            // This blocking line runs only after both the previous line and the DiscussionCam
            // blend have finished.
            new TBS.ScriptCommands.SpeechBubble("EnemyInformant",
                    TBS.Properties.AllResources.BEACH_2_2_INFORMANT_FINAL,
                    TBS.ScriptCommands.SpeechBubble.BubbleType.SCRIPTBLOCKING,
                    true);

            // move enemies to battle
            new CmdAll(
                new TBS.ScriptCommands.MoveTo("EnemyInformant", "Archer_Start_3"),
                new TBS.ScriptCommands.MoveTo("EnemyCav", "MoveToShore1"),
                new TBS.ScriptCommands.MoveTo("EnemyCav2", "MoveToShore4"),
                new TBS.ScriptCommands.MoveTo("EnemyWallArcher1", "MoveToShore2"),
                new TBS.ScriptCommands.MoveTo("EnemyWallArcher2", "MoveToShore3"));
            // The informant leaves the map once its walk to Archer_Start_3 has completed as part
            // of the CmdAll above.
            new TBS.ScriptCommands.RemoveActor("EnemyInformant");

            // enemy cavalry vows to defeat the port archer
            new TBS.ScriptCommands.SpeechBubble("EnemyCav",
                TBS.Properties.AllResources.BEACH_2_2_ENEMYCAV_EYES);

            // Hero reacts to seeing kurogawa
            new CmdAll(
                new TBS.ScriptCommands.UseCamera("HeroTalkCam", 1.0f),
                new TBS.ScriptCommands.SpeechBubble("Hero",
                    TBS.Properties.AllResources.BEACH_2_2_HERO_KURO));
            new TBS.ScriptCommands.SpeechBubble("Hero",
                TBS.Properties.AllResources.BEACH_2_2_HERO_AVENGE);

            {
                // The camera, the hero's line and six moves start together; InfJoin2, added in
                // section 2, now moves with the original party.
                CmdAll cmdAttackRegals = new CmdAll();
                cmdAttackRegals.Add(new TBS.ScriptCommands.UseCamera("scene2cam", 2.0f));
                cmdAttackRegals.Add(new TBS.ScriptCommands.SpeechBubble("Hero",
                    TBS.Properties.AllResources.BEACH_2_2_HERO_DETERMINED));
                cmdAttackRegals.Add(new TBS.ScriptCommands.MoveTo("Hero", "Hero_Start_2_fight"));
                cmdAttackRegals.Add(new TBS.ScriptCommands.MoveTo("TomTom", "TomTom_Start_2_fight"));
                cmdAttackRegals.Add(new TBS.ScriptCommands.MoveTo("Infantry", "Infantry_Start_2_fight"));
                cmdAttackRegals.Add(new TBS.ScriptCommands.MoveTo("Archer", "Archer_Start_2_fight"));
                cmdAttackRegals.Add(new TBS.ScriptCommands.MoveTo("GenericArcher", "GenericArcher_Start_2_fight"));
                cmdAttackRegals.Add(new TBS.ScriptCommands.MoveTo("InfJoin2", "InfJoin2_Start_2_fight"));
                // Eight children: one UseCamera, one SpeechBubble and six MoveTo.
                MapScript.s_internalDefaultScript.internalRemoveLast(8);
                new CmdAll(cmdAttackRegals);
            }

            // second wall archer provokes the cavalry
            new TBS.ScriptCommands.SpeechBubble("EnemyWallArcher1",
                TBS.Properties.AllResources.BEACH_2_2_WALLARCHER_ATTACK);
            new TBS.ScriptCommands.SpeechBubble("Hero",
                TBS.Properties.AllResources.BEACH_2_2_HERO_WHAT);

            // begin second battle!
            new TBS.ScriptCommands.StartBattle();
            new TBS.ScriptCommands.SetMissionText(TBS.Properties.AllResources.MISSION_KILLALL);

            // The boundaries were destroyed after "goto_2", so they are rebuilt for this section's
            // battle.
            new TBS.ScriptCommands.CreateBoundaries(); // prevent player from leaving top section
            
            // Set before the instruction bubble so the second battle cannot end into script mode
            // before "goto_3" has fired.
            new TBS.ScriptCommands.CallFunc(new TBS.ScriptCommands.CallFunc.NoArgsFunc(this.WaitOnLocationTrigger2));
            new TBS.ScriptCommands.Timer(1.0f);

            // SCRIPTBLOCKING_IGNOREINPUT holds the script on this line after the one-second pause.
            new TBS.ScriptCommands.SpeechBubble("Hero",
                TBS.Properties.AllResources.BEACH_2_2_HERO_INSTRUCT,
                TBS.ScriptCommands.SpeechBubble.BubbleType.SCRIPTBLOCKING_IGNOREINPUT);

            new TBS.ScriptCommands.CallFunc(new TBS.ScriptCommands.CallFunc.NoArgsFunc(this.RegisterScene2Tips));

            new TBS.ScriptCommands.Timer(3.0f);

            // if the player hasn't selected a unit at this point, they probably need help
            CmdAny cmdFirstHelp = new CmdAny();
            cmdFirstHelp.Add(new WaitForPlayerTurn(1));
            CmdQ cmdHeroHelp = new CmdQ();
            cmdHeroHelp.Add(new WaitForUnitSelectedNotExecuting());
            cmdHeroHelp.Add(new TBS.ScriptCommands.SpeechBubble("Hero", TBS.Properties.AllResources.BEACH_2_2_HERO_ADVICE, TBS.ScriptCommands.SpeechBubble.BubbleType.NONBLOCKING));
            cmdFirstHelp.Add(cmdHeroHelp);
            // Four children: WaitForPlayerTurn, the CmdQ, and the CmdQ's wait and bubble.
            MapScript.s_internalDefaultScript.internalRemoveLast(4);

            // if the player waits the full turn, give them more advice
            CmdAny scene2Set2Tips = new CmdAny();
            // Both children end at map position 1's turn. The end-turn tip is registered only if
            // four actions are used before that turn arrives.
            scene2Set2Tips.Add(new WaitForPlayerTurn(1));
            CmdQ cmdKillTips = new CmdQ();
            cmdKillTips.Add(new TBS.ScriptCommands.WaitForNumActionsUsed(4));
            cmdKillTips.Add(new TBS.ScriptCommands.CallFunc(new TBS.ScriptCommands.CallFunc.NoArgsFunc(this.RegisterScene2Set2Tips)));
            cmdKillTips.Add(new WaitForPlayerTurn(1));
            scene2Set2Tips.Add(cmdKillTips);
            // Five children: WaitForPlayerTurn, the CmdQ, and its three commands.
            MapScript.s_internalDefaultScript.internalRemoveLast(5);
            // Only the two CmdAny blocks stay queued, one after the other (their children are
            // taken back off); the script moves on once the turn passes back to map position 0.
            new WaitForPlayerTurn(0);
 
            // Registered at the start of the player's second turn, after the first-turn help
            // blocks have run out.
            new TBS.ScriptCommands.CallFunc(new TBS.ScriptCommands.CallFunc.NoArgsFunc(this.RegisterArchersFirst));
            AddBookmark();

            // Boundaries are reset to the left/right form before suspending, as after the first
            // battle.
            new WaitForArmyDefeat();
            new TBS.ScriptCommands.DestroyBoundaries();
            new TBS.ScriptCommands.CreateBoundaries(false); // clear left right

            new TBS.ScriptCommands.SuspendBattle();
            AddBookmark();

            // Any surviving non-general ally delivers the team line; the bubble does not block the
            // checkpoint that follows.
            new TBS.ScriptCommands.SpeechBubble(new TBS.ScriptCommands.Util.FindActor(
                TBS.ScriptCommands.Util.FindAnyUnitButGeneral),
                TBS.Properties.AllResources.BEACH_2_2_ANY_TEAM,
                TBS.ScriptCommands.SpeechBubble.BubbleType.NONBLOCKING);

            new TBS.ScriptCommands.CheckpointSave();

            new TBS.ScriptCommands.DevCommentary("Commentary_Beach_2_3");
            new TBS.ScriptCommands.HealAll();

            // wait to complete Section 3: Kill Enemy Archers in the bamboo
            new TBS.ScriptCommands.SetMissionText(TBS.Properties.AllResources.MISSION_ARROW);

            // Same pattern as section 2: enable the trigger, show the arrow, turn on collection
            // mode and wait for "goto_3".
            new TBS.ScriptCommands.CallFunc(new TBS.ScriptCommands.CallFunc.NoArgsFunc(this.EnableTriggerArea3));
            new TBS.ScriptCommands.SetActorVisible("GoArrow3", true);
            new TBS.ScriptCommands.CollectionModeEnable(true);
            new TBS.ScriptCommands.ContinueBattle();
            new TBS.ScriptCommands.WaitForMsg("goto_3");
            new TBS.ScriptCommands.SendMsg(Messages.ModeScriptOnly);
            new TBS.ScriptCommands.DestroyBoundaries();
            new TBS.ScriptCommands.CollectionModeEnable(false);
            new TBS.ScriptCommands.SetActorVisible("GoArrow3", false);
            // The second gate is lifted only after the script has taken control with
            // ModeScriptOnly.
            new TBS.ScriptCommands.CallFunc(new TBS.ScriptCommands.CallFunc.NoArgsFunc(this.ClearWaitOnLocationTrigger2));
            // The bamboo terrain tip goes in category 1, so the UnRegisterCategory(0) in
            // RegisterScene3Bamboo leaves it in place.
            new TBS.ScriptCommands.CallFunc(new TBS.ScriptCommands.CallFunc.NoArgsFunc(this.RegisterPlayerInBamboo));

            // Two enemy sets spawn at map position 1 for the final section, plus allied
            // reinforcements at position 0.
            new TBS.ScriptCommands.SpawnMsg(1, "enemy_set3");
            new TBS.ScriptCommands.SpawnMsg(1, "enemy_set4");
            new TBS.ScriptCommands.SpawnMsg(0, "ally_section3");

            // The top ocean effect is shown before the five-second camera move to scene3cam; the
            // main one is hidden after the moves finish.
            new TBS.ScriptCommands.SetActorVisible("OceanEffectActor_Top", true);

            CmdAll cmdMoveScene3 = new CmdAll();
            cmdMoveScene3.Add(new TBS.ScriptCommands.MoveTo("Hero", "Hero_Start_3"));
            cmdMoveScene3.Add(new TBS.ScriptCommands.MoveTo("TomTom", "TomTom_Start_3"));
            cmdMoveScene3.Add(new TBS.ScriptCommands.MoveTo("Infantry", "Infantry_Start_3"));
            cmdMoveScene3.Add(new TBS.ScriptCommands.MoveTo("Archer", "Archer_Start_3"));
            cmdMoveScene3.Add(new TBS.ScriptCommands.MoveTo("GenericArcher", "GenericArcher_Start_3"));
            cmdMoveScene3.Add(new TBS.ScriptCommands.MoveTo("InfJoin2", "InfJoin2_Start_3"));
            cmdMoveScene3.Add(new TBS.ScriptCommands.UseCamera("scene3cam", 5.0f));
            // Seven children: six MoveTo and one UseCamera.
            MapScript.s_internalDefaultScript.internalRemoveLast(7);
            new CmdAll(cmdMoveScene3);

            new TBS.ScriptCommands.SetActorVisible("OceanEffectActor_Main", false);

            new TBS.ScriptCommands.SpeechBubble(new TBS.ScriptCommands.Util.FindActor(
                TBS.ScriptCommands.Util.FindAnyUnitButGeneral),
                TBS.Properties.AllResources.BEACH_2_3_ANY_OUTNUMBERED);

            // If a player infantry unit is alive, the full speech scene plays. Otherwise the
            // nested Conditional has a living cavalry unit say the infantry line, and with neither
            // alive nothing is said.
            new TBS.ScriptCommands.Conditional(new Conditional.BoolFunc(IsAnyInfantryAlive),
                new TBS.ScriptCommands.SpeechScene("BEACH_2_3SCNA"),
                new TBS.ScriptCommands.Conditional(new Conditional.BoolFunc(IsAnyCavalryAlive),
                new TBS.ScriptCommands.SpeechBubble(new TBS.ScriptCommands.Util.FindActor(
                    TBS.ScriptCommands.Util.FindPlayerCavalry),
                    TBS.Properties.AllResources.BEACH_2_3SCNA_INFANTRY_4)));


            new TBS.ScriptCommands.StartBattle();
            new TBS.ScriptCommands.SetMissionText(TBS.Properties.AllResources.MISSION_KILLALL);

            new TBS.ScriptCommands.CreateBoundaries(); // prevent player from leaving top section

            // Both ledge tips are registered at the start of the final battle; see
            // RegisterLedgeScene for their chaining.
            new TBS.ScriptCommands.CallFunc(new TBS.ScriptCommands.CallFunc.NoArgsFunc(this.RegisterLedgeScene));

            // Waiting for map position 1 and then 0 lets one full enemy turn pass before the
            // bamboo tips replace the category-0 tips.
            new WaitForPlayerTurn(1);
            new WaitForPlayerTurn(0);
            new WaitForNoBubbles();
            new TBS.ScriptCommands.CallFunc(new TBS.ScriptCommands.CallFunc.NoArgsFunc(this.RegisterScene3Bamboo));
            // Waits for the player's turn together with a condition on an enemy skull.
            new WaitForPlayerTurnAndEnemySkull();

            new TBS.ScriptCommands.WaitForNumActionsUsed(2);

            // The three-line exchange plays only while a non-general ally is alive and no tutorial
            // tip is active, so it does not overlap a tip's dialogue.
            new TBS.ScriptCommands.Conditional(
                new Conditional.BoolFunc(IsAnyAliveExceptGeneralAndNoTutorialTips),
                new CmdQ(
                    new TBS.ScriptCommands.SpeechBubble("Hero",
                        TBS.Properties.AllResources.BEACH_3_1SCNA_HERO_1,
                        TBS.ScriptCommands.SpeechBubble.BubbleType.SCRIPTBLOCKING_IGNOREINPUT),

                    new TBS.ScriptCommands.SpeechBubble(new TBS.ScriptCommands.Util.FindActor(
                        TBS.ScriptCommands.Util.FindAnyUnitButGeneral),
                        TBS.Properties.AllResources.BEACH_3_1SCNA_INFANTRY_2,
                        TBS.ScriptCommands.SpeechBubble.BubbleType.SCRIPTBLOCKING_IGNOREINPUT),

                    new TBS.ScriptCommands.SpeechBubble("Hero",
                        TBS.Properties.AllResources.BEACH_3_1SCNA_HERO_3,
                        TBS.ScriptCommands.SpeechBubble.BubbleType.SCRIPTBLOCKING_IGNOREINPUT)
                ));

            new TBS.ScriptCommands.CallFunc(new TBS.ScriptCommands.CallFunc.NoArgsFunc(this.RegisterScene3Help));
            // The stage ends on battle completion rather than army defeat, and the script then
            // takes over.
            new TBS.ScriptCommands.WaitForBattleFinished();
            AddBookmark();
            new TBS.ScriptCommands.SendMsg(Messages.ModeScriptOnly);

            new TBS.ScriptCommands.HealAll();
            new TBS.ScriptCommands.DestroyBoundaries();

            // Battle finished, exit when dialog is done.
            new TBS.ScriptCommands.Conditional(
                new Conditional.BoolFunc(IsAnyAliveExceptGeneral),

                new TBS.ScriptCommands.SpeechBubble("Hero",
                    TBS.Properties.AllResources.BEACH_2_3_HERO_VICTORY),

                new TBS.ScriptCommands.SpeechBubble("Hero",
                    TBS.Properties.AllResources.BEACH_2_3_HERO_ALONEVICTORY ));

            // The camera frames the general and a surviving ally for the exchange;
            // CameraFrameClear at the end of the queue releases that framing before the next beat.
            new TBS.ScriptCommands.Conditional(
                new Conditional.BoolFunc(IsAnyAliveExceptGeneral),
                new CmdQ(
                    new TBS.ScriptCommands.SpeechBubble("Hero",
                        TBS.Properties.AllResources.BEACH_2_3SCNC_HERO_1),

                    new TBS.ScriptCommands.CameraFrameActors(15.0f,
                        new Util.FindActor(Util.FindPlayerGeneral),
                        new Util.FindActor(Util.FindAnyUnitButGeneral)),

                        new TBS.ScriptCommands.SpeechBubble(new TBS.ScriptCommands.Util.FindActor(
                        TBS.ScriptCommands.Util.FindAnyUnitButGeneral),
                        TBS.Properties.AllResources.BEACH_2_3SCNC_ARCHER_2),

                        new TBS.ScriptCommands.SpeechBubble(new TBS.ScriptCommands.Util.FindActor(
                        TBS.ScriptCommands.Util.FindAnyUnitButGeneral),
                        TBS.Properties.AllResources.BEACH_2_3SCNC_ARCHER_3),

                        new TBS.ScriptCommands.SpeechBubble("Hero",
                        TBS.Properties.AllResources.BEACH_2_3SCNC_HERO_4),

                        new TBS.ScriptCommands.CameraFrameClear()
            ));

            // Like the two Conditionals above, this line is skipped when the general is the only
            // survivor.
            new TBS.ScriptCommands.Conditional(
                new Conditional.BoolFunc(IsAnyAliveExceptGeneral),
                new TBS.ScriptCommands.SpeechBubble("Hero", 
                    TBS.Properties.AllResources.BEACH_2_3_HERO_END));

            // Cavalry2 is moved here as well as InfJoin2, so both reinforcement units take part in
            // the closing walk.
            CmdAll cmdMoveToSunrise = new CmdAll();
            cmdMoveToSunrise.Add(new TBS.ScriptCommands.MoveTo("Hero", "Hero_Start_4"));
            cmdMoveToSunrise.Add(new TBS.ScriptCommands.MoveTo("TomTom", "TomTom_Start_4"));
            cmdMoveToSunrise.Add(new TBS.ScriptCommands.MoveTo("Infantry", "Infantry_Start_4"));
            cmdMoveToSunrise.Add(new TBS.ScriptCommands.MoveTo("Archer", "Archer_Start_4"));
            cmdMoveToSunrise.Add(new TBS.ScriptCommands.MoveTo("GenericArcher", "GenericArcher_Start_4"));
            cmdMoveToSunrise.Add(new TBS.ScriptCommands.MoveTo("InfJoin2", "InfJoin2_Start_4"));
            cmdMoveToSunrise.Add(new TBS.ScriptCommands.MoveTo("Cavalry2", "Cavalry2_Start_4"));

            // The queue keeps ModeLevelComplete from being sent until FadeToNight has finished,
            // while the seven moves run in parallel.
            CmdQ cmdFadeThenSend = new CmdQ();
            cmdFadeThenSend.Add(new TBS.ScriptCommands.FadeToNight());
            cmdFadeThenSend.Add(new TBS.ScriptCommands.SendMsg(Messages.ModeLevelComplete));
            cmdMoveToSunrise.Add(cmdFadeThenSend);
            // Ten children: seven MoveTo, the CmdQ, FadeToNight and SendMsg.
            MapScript.s_internalDefaultScript.internalRemoveLast(10);
            new CmdAll(cmdMoveToSunrise);

            AddBookmark();
        }

        /// <summary>
        /// Passed as a CallFunc delegate because that command takes no arguments; it forwards the
        /// section-two trigger name.
        /// </summary>
        void EnableTriggerArea2()
        {
            EnableTriggerArea("Section2Trigger");
        }

        void EnableTriggerArea3()
        {
            EnableTriggerArea("Section3Trigger");
        }

        /// <summary>
        /// Does nothing if the named actor is missing or is not a UnitTriggerArea. The saved
        /// message is restored after the forced update, so later entries send it normally.
        /// </summary>
        void EnableTriggerArea(string name)
        {
            Actor a = Actor.GetNamed(name);
            if (a is UnitTriggerArea)
            {
                UnitTriggerArea ta = (UnitTriggerArea)a;
                ta.TriggerEnabled = true;

                // do an update to the trigger area in order to react to a unit being already inside it
                // must disable message first since it would be catch as a bad message usage on level Load.
                string oldMessage = ta.EnterMessageToTrigger;
                ta.EnterMessageToTrigger = null;
                // A default GameTime is enough for this one-off check of units that are already
                // inside the area.
                ta.Update(new Microsoft.Xna.Framework.GameTime());
                ta.EnterMessageToTrigger = oldMessage;
            }
        }

        /// <summary>
        /// Each setter/clearer pair is only reached through CallFunc in the constructor, so the
        /// flags change at those points in the script and nowhere else.
        /// </summary>
        void WaitOnLocationTrigger1()
        {
            m_bScriptWaitingForTrigger1 = true;
        }

        void ClearWaitOnLocationTrigger1()
        {
            m_bScriptWaitingForTrigger1 = false;
        }

        void WaitOnLocationTrigger2()
        {
            m_bScriptWaitingForTrigger2 = true;
        }

        void ClearWaitOnLocationTrigger2()
        {
            m_bScriptWaitingForTrigger2 = false;
        }

        /// <summary>
        /// Both flags are reset after base.Enter runs, so a re-entered stage starts with no trigger
        /// wait pending.
        /// </summary>
        public override void Enter()
        {
            base.Enter();

            m_bScriptWaitingForTrigger1 = false;
            m_bScriptWaitingForTrigger2 = false;
        }

        /// <summary>
        /// Returns true only while neither trigger wait is pending. For example, after the first
        /// battle with the first flag still set it returns false, and the script itself sends
        /// ModeScriptOnly once "goto_2" arrives.
        /// </summary>
        public override bool BattleFinishedGotoScriptMode()
        {
            return !m_bScriptWaitingForTrigger1 && !m_bScriptWaitingForTrigger2;
        }

        #region TutorialTips

        /// <summary>
        /// Two chained tips. The death tip fires after a fall-death message once no unit is
        /// selected or acting, and the wall tip waits for three used actions plus an idle
        /// selection. Adding tip1 as a prerequisite ties the wall advice to the death scene.
        /// </summary>
        void RegisterLedgeScene()
        {
            string id1 = "LedgeDeathScene";
            CmdQ cmd1 = new CmdQ();
            cmd1.Add(new TBS.ScriptCommands.WaitForMsg(Messages.DeathByFalling));
            cmd1.Add(new WaitForNoneSelected_OR_NotActingOrTargeting());

            // The battle is suspended with false and resumed with false around the hero's two
            // lines, bracketing the tip's dialogue.
            TBSTutorialTip tip1 = new TT_WaitForCommand(id1, cmd1, new CmdQ(
                new TBS.ScriptCommands.SuspendBattle(false),
                new TBS.ScriptCommands.Timer(0.8f),
                new TBS.ScriptCommands.SpeechBubble("Hero",
                    TBS.Properties.AllResources.BEACH_2_3_HERO_COMMEND),
                new TBS.ScriptCommands.SpeechBubble("Hero",
                    TBS.Properties.AllResources.BEACH_2_3_HERO_ADVICE),
                new TBS.ScriptCommands.ContinueBattle(false)
                ));
            TutorialTipManager.Instance.RegisterTip(tip1);


            string id2 = "LedgeWallScene";
            CmdQ cmd2 = new CmdQ();
            cmd2.Add(new TBS.ScriptCommands.WaitForNumActionsUsed(3));
            cmd2.Add(new WaitForNoneSelected_OR_NotExecuting());
            TBSTutorialTip tip2 = new TT_WaitForCommand(id2, cmd2, new CmdQ(
                new TBS.ScriptCommands.SuspendBattle(false),
                new TBS.ScriptCommands.SpeechBubble(new Util.FindActor(
                    Util.FindPlayerCavalry),
                    TBS.Properties.AllResources.BEACH_2_3_CAVALRY_LEDGEWALL,
                    TBS.ScriptCommands.SpeechBubble.BubbleType.SCRIPTBLOCKING,
                    true),
                new TBS.ScriptCommands.ContinueBattle(false)
                ));
            tip2.AddPreRequisite(tip1);
            TutorialTipManager.Instance.RegisterTip(tip2);
        }
        
        /// <summary>
        /// Scans the dead units of each opponent of map position 0 and returns the first one whose
        /// skull is unconsumed and whose bounding box the camera would not cull. Returns null when
        /// no player exists at position 0 or no such unit is found.
        /// </summary>
        public static Actor FindEnemySkull()
        {
            // find an unconsumed skull on screen among the opponents' dead units
            UnitOwner player = Util.GetPlayerByMapPos(0);
			
            if (player != null)
            {
                for (int i = 0; i < player.Opponents.Count; i++)
                {
                    for (int d = 0; d < player.Opponents[i].DeadUnits.Count; d++)
                    {
                        Unit unit = player.Opponents[i].DeadUnits[d];
                        if (!unit.SkullConsumed)
                        {
                            BoundingBox2D box = unit.BoundingBox;
                            if (!World.Instance.Camera.ShouldCull(ref box))
                            {
                                return player.Opponents[i].DeadUnits[d];
                            }
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Maps the random value 0, 1 or 2 to one of three commendation strings; any other value
        /// yields String.Empty.
        /// </summary>
        string GetCommendString()
        {
			switch (MathUtil.RandomInt (0, 2)) 
			{
			case 0: 
					return AllResources.TT_COMMEND_1;
			case 1:
					return AllResources.TT_COMMEND_2;
			case 2: 
					return AllResources.TT_COMMEND_3;
			}
			return String.Empty;
        }

        /// <summary>
        /// True only after at least one action, when no unit is selected or the selected unit is
        /// moving, every living ally is at full health, and some living enemy archer is hurt. For
        /// example, allies at 10/10 and 8/8 with an enemy archer at 5/7 return true.
        /// </summary>
        bool AllAlliesFullHealthAndEnemyArcherDamaged()
        {
            if (ScreenPlayLevel.GetActionsUsed() < 1)
                return false;

            Unit unit = ScreenPlayLevel.GetPlayerSelectedUnit();
            if (unit != null && unit.GetMode() != Unit.Modes.MOVING)
                return false;

            bool allFullHealth = true;
            {
                UnitOwner player = Util.GetPlayerByMapPos(0);
                for (int i = 0; i < player.AliveUnits.Count; i++)
                {
                    // The bitwise & keeps scanning but cannot turn false back into true; with no
                    // living allies the result stays true.
                    allFullHealth = allFullHealth & (player.AliveUnits[i].HealthMax == player.AliveUnits[i].Health);
                }
            }

            if (allFullHealth)
            {
                // Reuses the name player for map position 1, the enemy side, in a separate scope
                // from the block above.
                UnitOwner player = Util.GetPlayerByMapPos(1);
                for (int i = 0; i < player.AliveUnits.Count; i++)
                {
                    if (player.AliveUnits[i].GetArchetype() is UnitArchetype_Archer && player.AliveUnits[i].HealthMax != player.AliveUnits[i].Health)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Adds the bubble straight to the world's "UI" layer instead of queuing a command, so it
        /// shows without holding the tip's command queue.
        /// </summary>
        void HeroCommendAction()
        {
            Actor hero = AngelXNA.Actors.Actor.GetNamed("Hero");
            SpeechBubbleActor bubble = new SpeechBubbleActor(hero, GetCommendString(), true);
            World.Instance.Add(bubble, "UI");
        }

        /// <summary>
        /// These checks return false when the finder gives nothing, gives a non-Unit (the as cast
        /// yields null), or gives a dead unit.
        /// </summary>
        bool IsAnyCavalryAlive()
        {
            Unit unit = Util.FindPlayerCavalry() as Unit;
            return unit != null && !unit.IsDead();
        }

        bool IsAnyInfantryAlive()
        {
            Unit unit = Util.FindPlayerInfantry() as Unit;
            return unit != null && !unit.IsDead();
        }
        public static bool IsAnyArcherAlive()
        {
            Unit unit = Util.FindPlayerArcher() as Unit;
            return unit != null && !unit.IsDead();
        }

        bool IsNamedAlive(string name)
        {
            Unit unit = Actor.GetNamed(name) as Unit;
            return unit != null && !unit.IsDead();
        }

        /// <summary>
        /// True whenever Util.FindAnyUnitButGeneral finds some unit.
        /// </summary>
        bool IsAnyAliveExceptGeneral()
        {
            return !(Util.FindAnyUnitButGeneral() == null);
        }

        /// <summary>
        /// The conditional dialogue before RegisterScene3Help uses this so that it is held back
        /// while any tutorial tip is running.
        /// </summary>
        bool IsAnyAliveExceptGeneralAndNoTutorialTips()
        {
            return IsAnyAliveExceptGeneral() && !TutorialTipManager.Instance.IsTipActive();
        }

        bool IsOnlyGeneralAlive()
        {
            return !IsAnyAliveExceptGeneral();
        }

        bool IsFarInfantryAlive()
        {
            return IsNamedAlive("FarInfantry");
        }

        bool IsArcherAlive()
        {
            return IsNamedAlive("Archer");
        }

        /// <summary>
        /// Registers the scene-one tips. Those registered without a category are dropped by
        /// UnregisterTips after the first battle; those given category 1 remain.
        /// </summary>
        void RegisterScene1Tips()
        {
            TutorialTip tip1 = new BT_AttackArcher();
            TutorialTipManager.Instance.RegisterTip(tip1);
            string id = "Beach2_CavLikeAttackingArcher_Scene";
            CmdAll cmdMove = new CmdAll();

            // The cavalry tip needs all three conditions at once: the enemy archer has damaged
            // TomTom, nothing is selected or executing, and a player cavalry unit is still alive
            // to speak.
            cmdMove.Add(new TBS.ScriptCommands.WaitForUnitDamage("EnemyArcher1", "TomTom"));
            cmdMove.Add(new WaitForNoneSelected_OR_NotExecuting());
            cmdMove.Add(new TBS.ScriptCommands.WaitForConditional(new Conditional.BoolFunc(this.IsAnyCavalryAlive)));

            TBSTutorialTip tip3 = new TT_WaitForCommand(
                id, cmdMove, new CmdQ(
                new TBS.ScriptCommands.SpeechBubble("TomTom",
                    TBS.Properties.AllResources.BEACH_2_X_ALLY_NOCOUNTER,
                    TBS.ScriptCommands.SpeechBubble.BubbleType.SCRIPTBLOCKING_IGNOREINPUT),
                new TBS.ScriptCommands.SpeechBubble("Hero",
                    TBS.Properties.AllResources.BEACH_2_X_HERO_AVOID,
                    TBS.ScriptCommands.SpeechBubble.BubbleType.SCRIPTBLOCKING_IGNOREINPUT))
                    );
            TutorialTipManager.Instance.RegisterTip(tip3);

            string id5 = "Beach2_InfLikeAttackingArcher_Scene";
            CmdAll cmdMove5 = new CmdAll();
            // The same pattern for the infantry: damage from EnemyArcher1 to Infantry, an idle
            // selection, and a living player infantry unit.
            cmdMove5.Add(new TBS.ScriptCommands.WaitForUnitDamage("EnemyArcher1", "Infantry"));
            cmdMove5.Add(new WaitForNoneSelected_OR_NotExecuting());
            cmdMove5.Add(new TBS.ScriptCommands.WaitForConditional(new Conditional.BoolFunc(this.IsAnyInfantryAlive)));

            TBSTutorialTip tip5 = new TT_WaitForCommand(
                id5, cmdMove5, new CmdQ(
                new TBS.ScriptCommands.SpeechBubble("Infantry",
                    TBS.Properties.AllResources.BEACH_2_X_INFANTRY_NOHIT,
                    TBS.ScriptCommands.SpeechBubble.BubbleType.SCRIPTBLOCKING_IGNOREINPUT),
                new TBS.ScriptCommands.SpeechBubble("Archer",
                    TBS.Properties.AllResources.BEACH_2_X_ARCHER_SHOOTBACK,
                    TBS.ScriptCommands.SpeechBubble.BubbleType.SCRIPTBLOCKING_IGNOREINPUT))
                    );
            TutorialTipManager.Instance.RegisterTip(tip5);

            TutorialTip tip6 = new BT_TooCloseToLedge(new string[] { "LedgeTriggerAreaLower", "LedgeTriggerAreaUpper" });
            TutorialTipManager.Instance.RegisterTip(tip6);


            TutorialTip tip8 = new BT_CloseToLedgeSpiritWall("LedgeTriggerArea");
            TutorialTipManager.Instance.RegisterTip(tip8);

            TutorialTipManager.Instance.RegisterTip(new BT_ArcherNoMeleeCounterAttack(), 1);
            TutorialTipManager.Instance.RegisterTip(new BT_TargetEnemyCounterAttack(), 1);
            TutorialTipManager.Instance.RegisterTip(new BT_ArcherVsArcherWarning());

            TutorialTip tip11;
            // The demon tips are registered only while the campaign records that the player has
            // not attained the demon.
            if (!TBSOptionsCampaign.Instance.PlayerAttainedDemon)
            {
                tip11 = new TT_Demon();
                tip11.Category = 1;
                TutorialTipManager.Instance.RegisterTip(tip11);

                string id11 = "Beach2_Demon_Scene";
                
                // Fires on WaitForDemon(0). The Conditional picks the hero's dialogue when the
                // demon is a Shogun-archetype unit and the demon's own dialogue otherwise, then
                // calls Script_Beach1_Remix.PlayerAttainedDemon before resuming the battle.
                TBSTutorialTip tip13 = new TT_WaitForCommand(id11, 
                    new WaitForDemon(0), 
                    new CmdQ(
                        new TBS.ScriptCommands.SuspendBattle(),
                        new TBS.ScriptCommands.Conditional(new Conditional.BoolFunc(IsDemonTheHero),
                            new CmdQ(
                                new TBS.ScriptCommands.SpeechBubble(new Util.FindActor(Util.FindPlayerDemon),
                                TBS.Properties.AllResources.BEACH_2_X_HERO_UNSTOPPABLE),
                                new TBS.ScriptCommands.SpeechBubble(new Util.FindActor(Util.FindPlayerDemon),
                                TBS.Properties.AllResources.BEACH_2_X_HERO_RECOGNIZE),
                                new TBS.ScriptCommands.SpeechBubble(new Util.FindActor(Util.FindAnyAIUnitButGeneral),
                                TBS.Properties.AllResources.BEACH_2_X_ENEMY_WHATTHE)
                            ),
                            new CmdQ(
                                new TBS.ScriptCommands.SpeechBubble(new Util.FindActor(Util.FindPlayerDemon),
                                TBS.Properties.AllResources.BEACH_2_X_DEMON_LIKEME),

                                new TBS.ScriptCommands.SpeechBubble(new Util.FindActor(Util.FindAnyAIUnitButGeneral),
                                TBS.Properties.AllResources.BEACH_2_X_ENEMY_WHATHAP),

                                new TBS.ScriptCommands.SpeechBubble(new Util.FindActor(Util.FindPlayerDemon),
                                TBS.Properties.AllResources.BEACH_2_X_DEMON_FOULDOGS),

                                new TBS.ScriptCommands.SpeechBubble(new Util.FindActor(Util.FindAnyAIUnitButGeneral),
                                TBS.Properties.AllResources.BEACH_2_X_ENEMY_NOTGOOD)
                            )
                        ),                        
                        new TBS.ScriptCommands.CallFunc(new TBS.ScriptCommands.CallFunc.NoArgsFunc(Script_Beach1_Remix.PlayerAttainedDemon)),
                        new TBS.ScriptCommands.ContinueBattle()
                    )
                    );
                tip13.Category = 1;
                TutorialTipManager.Instance.RegisterTip(tip13);
            }

            TutorialTipManager.Instance.RegisterTip(new BT_DemonSecondAttackReminder(), 1);

            TutorialTipManager.Instance.RegisterTip(new BT_EatSkullReminder(), 1);
            TutorialTipManager.Instance.RegisterTip(new BT_AkamotoWounded(), 1);

            // Checked again separately, so the two-skull scene follows the same campaign flag as
            // the demon tips.
            if (!TBSOptionsCampaign.Instance.PlayerAttainedDemon)
            {
                string id14 = "Beach2_TwoSkulls_Scene";

                // The scene waits until a unit has eaten two skulls, an eatable skull exists, and
                // nothing is selected or executing. An ally or the Hero then speaks, depending on
                // Script_Beach1_Remix.IsHeroTwoSkullUnit.
                CmdAll cmdAll = new CmdAll();
                cmdAll.Add(new WaitForEatSkull(2));
                cmdAll.Add(new WaitForEatableSkull());
                cmdAll.Add(new WaitForNoneSelected_OR_NotExecuting());

                TBSTutorialTip tip14 = new TT_WaitForCommand(id14, cmdAll, new CmdQ(
                        new TBS.ScriptCommands.SuspendBattle(),
                        new TBS.ScriptCommands.SpeechBubble(new Util.FindActor(Util.FindPlayerUnitWithTwoSkulls),
                            TBS.Properties.AllResources.BEACH_2_X_ALLY_MORESKULL),
                        new TBS.ScriptCommands.Conditional(new Conditional.BoolFunc(Script_Beach1_Remix.IsHeroTwoSkullUnit),
                            new TBS.ScriptCommands.SpeechBubble(new Util.FindActor(Util.FindAnyUnitButGeneral),
                                TBS.Properties.AllResources.BEACH_2_X_ALLY_THIRDSKULL),
                            new TBS.ScriptCommands.SpeechBubble("Hero",
                                TBS.Properties.AllResources.BEACH_2_X_HERO_THIRDSKULL)),
                        new TBS.ScriptCommands.SpeechBubble(new Util.FindActor(Util.FindEatableSkull),
                            TBS.Properties.AllResources.BEACH_2_X_SKULL_GLUTTONS),
                        new TBS.ScriptCommands.ContinueBattle()
                    ));
                TutorialTipManager.Instance.RegisterTip(tip14, 1);
            }        

        }

        /// <summary>
        /// True when the player's demon unit has the Shogun archetype; false when no demon unit is
        /// found.
        /// </summary>
        bool IsDemonTheHero()
        {
            Unit unit = Util.FindPlayerDemon() as Unit;
            return unit != null && unit.GetArchetype() is UnitArchetype_Shogun;
        }

        void UnregisterTips()
        {
            TutorialTipManager.Instance.UnRegisterCategory(0);
        }

        /// <summary>
        /// The three constructor values are passed to TT_EndTurn unchanged. RegisterScene2Set2Tips
        /// registers this tip only after four actions are used in the second battle's first turn.
        /// </summary>
        class Scene2Set2_EndTurn : TT_EndTurn
        {
            public Scene2Set2_EndTurn()
                : base(4, 2.0f, 3.0f)
            {
            }
        };

        /// <summary>
        /// Completes as soon as Util.FindEatableSkull finds a skull. The command holds no state, so
        /// each IsComplete call checks the world as it currently is.
        /// </summary>
        public class WaitForEatableSkull : Command
        {
            public override bool DisallowCaching { get { return true; } }

            public override bool IsComplete()
            {
                return Util.FindEatableSkull() != null;
            }
        };

        /// <summary>
        /// The pat-on-the-back tip polls AllAlliesFullHealthAndEnemyArcherDamaged. After a 1.5 s
        /// pause the player's archer speaks, and HeroCommendAction adds the hero's random praise
        /// bubble.
        /// </summary>
        void RegisterScene2Tips()
        {
            TutorialTipManager.Instance.RegisterTip(new BT_WallAttackFromBehind());
            TutorialTipManager.Instance.RegisterTip(new BT_ArcherNotBehindSpiritWall());


            TutorialTipManager.Instance.RegisterTip(new TT_WaitForCommand("Beach2_ArcherPatOnTheBack_Scene",
            new TBS.ScriptCommands.WaitForConditional(new Conditional.BoolFunc(this.AllAlliesFullHealthAndEnemyArcherDamaged)),
            new CmdQ(
                new TBS.ScriptCommands.Timer(1.5f),
                new TBS.ScriptCommands.SpeechBubble(new Util.FindActor(Util.FindPlayerArcher),
                    TBS.Properties.AllResources.BEACH_2_2_ARCHER_COUNTERATTACK,
                    TBS.ScriptCommands.SpeechBubble.BubbleType.SCRIPTBLOCKING_IGNOREINPUT),
                new TBS.ScriptCommands.CallFunc(new TBS.ScriptCommands.CallFunc.NoArgsFunc(this.HeroCommendAction))
                )));
        }

        void RegisterScene2Set2Tips()
        {
            TutorialTipManager.Instance.RegisterTip(new Scene2Set2_EndTurn());
        }
        
        void RegisterArchersFirst()
        {
            TutorialTipManager.Instance.RegisterTip(new BT_ArcherAttackFirst());
        }

        void RegisterPlayerInBamboo()
        {
            TutorialTip tt = new BT_TerrainBamboo();
            tt.Category = 1;
            TutorialTipManager.Instance.RegisterTip(tt);
        }

        /// <summary>
        /// Drops the category-0 tips first, so only the category-1 tips and the two bamboo-stage
        /// tips registered here stay active.
        /// </summary>
        void RegisterScene3Bamboo()
        {
            TutorialTipManager.Instance.UnRegisterCategory(0);

            TutorialTipManager.Instance.RegisterTip(new BT_BambooWarning());
            TutorialTipManager.Instance.RegisterTip(new BT_AkamotoGameOverReminder());

        }

        /// <summary>
        /// Registered after the three-line hero exchange, just before the script waits for the
        /// final battle to finish.
        /// </summary>
        void RegisterScene3Help()
        {
            TutorialTipManager.Instance.RegisterTip(new BT_GeneralExposed());
        }
        #endregion
    }
};
