/*
 * Runs one level as a scripted sequence: the constructor builds a long chain of command objects
 * for cutscenes, battles and waits, and the private methods are callbacks, conditions and
 * per-frame checks that the chain uses. CallFunc steps set and clear two wait flags. While either
 * flag is set, Update enables a go trigger and its arrow only when no player unit is haunting a
 * building, and BattleFinishedGotoScriptMode returns false. A second pair of CallFunc steps
 * brackets a gold-skull challenge: while it is active, UnitDeath messages reach ReceiveMessage and
 * can clear the Summer2Section2OniOnly flag. Near the end, RegisterMiniScenes subscribes to
 * StartTurn so ReceiveMessage can hand out unplayed Kurokawa mini-scenes one per qualifying turn.
 * Enter resets the flags and pending scenes, and Exit drops both subscriptions.
 */
using System.Collections.Generic;
using System.Diagnostics;

using Microsoft.Xna.Framework;

using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.Level;
using AngelXNA.Messaging;
using AngelXNA.UI;
using AngelXNA.Util;

using TBS.Properties;

namespace TBS
{
    /// <summary>
    /// Level script for this map; it implements IMessageListener so the Switchboard can deliver
    /// StartTurn and UnitDeath messages to ReceiveMessage once the matching CallFunc steps have
    /// subscribed.
    /// </summary>
    public class Script_Summer2 : MapScript, IMessageListener
    {
        /// <summary>
        /// Set by WaitOnLocationTrigger1 and cleared by ClearWaitOnLocationTrigger1. While it is
        /// true, Update controls GoTrigger1 and GoArrow1, and BattleFinishedGotoScriptMode returns
        /// false.
        /// </summary>
        private bool m_bScriptWaitingForTrigger1 = false;
        /// <summary>
        /// Same role as the first flag, but for GoTrigger2 and GoArrow2. Update ignores it whenever
        /// the first flag is also set.
        /// </summary>
        private bool m_bScriptWaitingForTrigger2 = false;
        /// <summary>
        /// True only between BeginTrackingGoldSkullOniOffensive and
        /// EndTrackingGoldSkullOniOffensive. ReceiveMessage looks at UnitDeath messages only while
        /// it is set.
        /// </summary>
        private bool m_bCheckForNonOniAttack = false;

        /// <summary>
        /// Map position 1 gets Green. Every other position, 0 included, gets Kurokawa.
        /// </summary>
        public override UnitArchetype.TeamColor GetEnemyColor(int mapPos)
        {
            if (mapPos == 1)
            {
                return UnitArchetype.TeamColor.Green;
            }

            return UnitArchetype.TeamColor.Kurokawa;
        }

        /// <summary>
        /// Returns true only when Green, Kurokawa and Red players all exist on a ScreenPlayLevel
        /// screen. In that case Green and Kurokawa become teammates, and both become opponents of
        /// Red. Each link is added in both directions, and the Contains checks mean repeated calls
        /// add nothing twice.
        /// </summary>
        public override bool MaybeSetupTeammates()
        {
            ScreenPlayLevel currScreen = World.Instance.GameManager.GetCurrentScreen() as ScreenPlayLevel;

            if (currScreen == null)
            {
                return false;
            }

            UnitOwner summer = (UnitOwner)currScreen.GetPlayer(UnitArchetype.TeamColor.Green);
            UnitOwner killa = (UnitOwner)currScreen.GetPlayer(UnitArchetype.TeamColor.Kurokawa);
            UnitOwner hideo = (UnitOwner)currScreen.GetPlayer(UnitArchetype.TeamColor.Red);

            if (summer != null && killa != null && hideo != null)
            {
                // Only Green's list is checked, but the reverse link is added in the same branch,
                // so this method keeps each pair symmetric.
                if (!summer.Teammates.Contains(killa))
                {
                    summer.AddTeammate(killa);
                    killa.AddTeammate(summer);
                }

                if (!summer.Opponents.Contains(hideo))
                {
                    summer.AddOpponent(hideo);
                    hideo.AddOpponent(summer);
                }

                if (!killa.Opponents.Contains(hideo))
                {
                    killa.AddOpponent(hideo);
                    hideo.AddOpponent(killa);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Each statement constructs a script command and keeps no reference to it, so the sequence
        /// relies on the order of construction. CmdAll and CmdQ group commands, Conditional skips
        /// its command when its predicate returns false, and CallFunc runs one of this class's
        /// methods at that point.
        /// </summary>
        public Script_Summer2()
        {
            // Opening camera and fade. Raiden stays hidden until his scene much later, where
            // SetActorVisible shows him again.
            new TBS.ScriptCommands.TriggerFadeFromBlack(2.0f);
            new TBS.ScriptCommands.UseCamera("Scene1", -1);
            new TBS.ScriptCommands.DevCommentary("Commentary_Summer_2_1");
            new TBS.ScriptCommands.SetActorVisible("Raiden", false);

            // Both go arrows and triggers start hidden and disabled. Update switches on only the
            // pair whose wait flag is set.
            new TBS.ScriptCommands.SetActorVisible("GoArrow1", false);
            new TriggerEnable("GoTrigger1", false);

            new TBS.ScriptCommands.SetActorVisible("GoArrow2", false);
            new TriggerEnable("GoTrigger2", false);

            // This gate stays enabled through the first fights. It is disabled right after
            // WaitOnLocationTrigger1 starts the first location wait.
            new TBS.ScriptCommands.EnablePhysicsGate("PhysicsGate_Area1", true);
            new TBS.ScriptCommands.AIBldgHauntEnable("SalamanderShrine4", false);
            // Autosave stays off until the end of the Kurokawa introduction, where a
            // CheckpointSave comes just before autosave is re-enabled.
            new TBS.ScriptCommands.CheckpointAutoSaveEnable(false);

            new AwakenGeneral(0, Unit.AwakenPurpose.NOT_AVAILABLE);

            // Units stay hidden during the enemy's opening threat. They are then shown and moved
            // to their start positions using the offset vector (-27, 22.5).
            new TBS.ScriptCommands.SetUnitsVisible(false);
            new TBS.ScriptCommands.Timer(2);
            new TBS.ScriptCommands.SpeechBubble("Enemy1", AllResources.SUMMER_2_1_ENEMY1_THREAT);
            new TBS.ScriptCommands.SetUnitsVisible(true);
            new TBS.ScriptCommands.MoveUnitsToStartPositions(new Vector2(-27.0f, 22.5f));

            // The hero's mission line is grouped with a CmdQ that waits one second and then shows
            // the enemy's growl as a nonblocking bubble.
            new CmdAll(new TBS.ScriptCommands.SpeechBubble("Hero", AllResources.SUMMER_2_1_HERO_MISSION),
                new CmdQ(
                new TBS.ScriptCommands.Timer(1.0f),
                new TBS.ScriptCommands.SpeechBubble("Enemy1", AllResources.SUMMER_2_1_ENEMY1_GRR, TBS.ScriptCommands.SpeechBubble.BubbleType.NONBLOCKING)
                ));

            // Frames the player's general and cavalry at 20, found by search rather than by name,
            // and waits for the camera before the dialogue continues.
            new TBS.ScriptCommands.CameraFrameActors(20.0f, new TBS.ScriptCommands.Util.FindActor(TBS.ScriptCommands.Util.FindPlayerGeneral), new TBS.ScriptCommands.Util.FindActor(TBS.ScriptCommands.Util.FindPlayerCavalry));
            new TBS.ScriptCommands.WaitForCamera();
            new TBS.ScriptCommands.SpeechBubble("Hero", AllResources.SUMMER_2_1_HERO_SNEAK);
            // The group-move sound plays across three speech lines and the spawn. StopSound ends
            // it after the SCRIPTBLOCKING bubble.
            new TBS.ScriptCommands.PlaySound("UnitGroupMove");
            new TBS.ScriptCommands.SpeechBubble("Cav2", AllResources.SUMMER_2_1_CAV2_OK);
            new TBS.ScriptCommands.SpeechBubble("Hero", AllResources.SUMMER_2_1_HERO_SWEAR, TBS.ScriptCommands.SpeechBubble.BubbleType.SCRIPTBLOCKING);
            new TBS.ScriptCommands.SpawnMsg(1, "archer_wall");
            new TBS.ScriptCommands.StopSound("UnitGroupMove");
            // Drops the actor framing before going back to the Scene1 camera with a 0.5 blend.
            new TBS.ScriptCommands.CameraFrameClear();
            new TBS.ScriptCommands.UseCamera("Scene1", 0.5f);
            new TBS.ScriptCommands.Timer(0.5f);
            new TBS.ScriptCommands.SpeechBubble("Hero", AllResources.SUMMER_2_1_HERO_WHERE);
            new TBS.ScriptCommands.SpeechBubble(new TBS.ScriptCommands.Util.FindActor(TBS.ScriptCommands.Util.FindAIArcher), AllResources.SUMMER_2_1_ARCHER_TARGET);
            new TBS.ScriptCommands.SpeechBubble(new TBS.ScriptCommands.Util.FindActor(TBS.ScriptCommands.Util.FindPlayerCavalry), AllResources.SUMMER_2_1_CAV2_BRIDGE);
            new TBS.ScriptCommands.SpeechBubble("Hero", AllResources.SUMMER_2_1_HERO_CAREFUL);
            // First fight under the bridge objective. It runs until WaitForUnitsLeft(1, 5) is
            // satisfied, then suspends for two lines and resumes with the shrine objective.
            new TBS.ScriptCommands.StartBattle();
            new TBS.ScriptCommands.SetMissionText(AllResources.MISSION_BRIDGE);
            new TBS.ScriptCommands.CreateBoundaries();
            new TBS.ScriptCommands.WaitForUnitsLeft(1, 5);
            new TBS.ScriptCommands.SuspendBattle();
            new TBS.ScriptCommands.SpeechBubble(new TBS.ScriptCommands.Util.FindActor(TBS.ScriptCommands.Util.FindPlayerCavalry), AllResources.SUMMER_2_1_CAV2_FEED);
            new TBS.ScriptCommands.SpeechBubble("Hero", AllResources.SUMMER_2_1_HERO_PREPARED);
            new TBS.ScriptCommands.ContinueBattle();
            new TBS.ScriptCommands.SetMissionText(AllResources.MISSION_SHRINE);

            // Salamander stuff
            new CmdAll(new WaitForDeath("EnemyCav"), new WaitForDeath("EnemyInf"), new WaitForDeath("Enemy1"), new WaitForSalamander(), new WaitForPlayerTurnLive(0));
            // Evaluated after the grouped waits above, which cover the deaths of EnemyCav,
            // EnemyInf and Enemy1, the salamander, and player 0's live turn. The feed-me exchange
            // plays only if SalamanderHasNoSkulls returns true, and it runs inside its own
            // suspend/continue pair.
            new TBS.ScriptCommands.Conditional(SalamanderHasNoSkulls,
                    new CmdQ(new TBS.ScriptCommands.SuspendBattle(),
                    new TBS.ScriptCommands.SpeechBubble(new TBS.ScriptCommands.Util.FindActor(TBS.ScriptCommands.Util.FindPlayerSalamander), AllResources.SUMMER_2_1_SAL_RAIDEN),
                    new TBS.ScriptCommands.SpeechBubble("Hero", AllResources.SUMMER_2_1_HERO_NO),
                    new TBS.ScriptCommands.SpeechBubble(new TBS.ScriptCommands.Util.FindActor(TBS.ScriptCommands.Util.FindPlayerSalamander), AllResources.SUMMER_2_1_SAL_FEEDME),
                    new TBS.ScriptCommands.ContinueBattle())
                );

            // The boundaries are rebuilt with false for the walk to the first arrow, and the
            // mission text goes back to the bridge.
            new TBS.ScriptCommands.DestroyBoundaries();
            new TBS.ScriptCommands.CreateBoundaries(false);
            new TBS.ScriptCommands.SetMissionText(AllResources.MISSION_BRIDGE);

            // Setting the flag lets Update start toggling GoTrigger1 and GoArrow1 each frame, and
            // the script then blocks until the "go1" message. The arrow is removed before the flag
            // is cleared; Update looks it up by name and null-checks it, so a removed arrow is
            // tolerated.
            new TBS.ScriptCommands.CallFunc(WaitOnLocationTrigger1);
            new TBS.ScriptCommands.EnablePhysicsGate("PhysicsGate_Area1", false);
            new TBS.ScriptCommands.WaitForMsg("go1");
            new TBS.ScriptCommands.RemoveActor("GoArrow1");
            new TBS.ScriptCommands.CallFunc(ClearWaitOnLocationTrigger1);
            new TBS.ScriptCommands.DestroyBoundaries();
            // Switches to script-only mode and saves a checkpoint at the start of the camp
            // section.
            new TBS.ScriptCommands.SendMsg(Messages.ModeScriptOnly);
            new TBS.ScriptCommands.CheckpointSave();
            new TBS.ScriptCommands.DevCommentary("Commentary_Summer_2_2");



            // Spawns the camp group for side 1. The party then walks to the camp marks, and each
            // MoveTo carries Reqs.ALIVE.
            new TBS.ScriptCommands.SpawnMsg(1, "spawn_camp");

            new CmdAll(
                new TBS.ScriptCommands.MoveTo("Cav1", "CampScnCav1", TBS.ScriptCommands.MoveTo.Reqs.ALIVE),
                new TBS.ScriptCommands.MoveTo("Cav2", "CampScnCav2", TBS.ScriptCommands.MoveTo.Reqs.ALIVE),
                new TBS.ScriptCommands.MoveTo("Arc1", "CampScnArc1", TBS.ScriptCommands.MoveTo.Reqs.ALIVE),
                new TBS.ScriptCommands.MoveTo("Hero", "CampScnHero", TBS.ScriptCommands.MoveTo.Reqs.ALIVE),
                new TBS.ScriptCommands.MoveTo(new TBS.ScriptCommands.Util.FindActor(TBS.ScriptCommands.Util.FindPlayerSalamander), "CampScnSal", TBS.ScriptCommands.MoveTo.Reqs.ALIVE),
                new TBS.ScriptCommands.UseCamera("Scene2", 2.0f));
            // Clears the oni and the six arch actors from the first area before the camp dialogue.
            new TBS.ScriptCommands.KillAllOni();
            new TBS.ScriptCommands.RemoveActor("arch1");
            new TBS.ScriptCommands.RemoveActor("arch2");
            new TBS.ScriptCommands.RemoveActor("arch3");
            new TBS.ScriptCommands.RemoveActor("arch4");
            new TBS.ScriptCommands.RemoveActor("arch5");
            new TBS.ScriptCommands.RemoveActor("arch6");
            new CmdAll(new TBS.ScriptCommands.SpeechBubble("Hero", AllResources.SUMMER_2_2_HERO_CAMP),
                       new TBS.ScriptCommands.UseCamera("CampCam", 0.5f));
            new TBS.ScriptCommands.SpeechBubble("Hero", AllResources.SUMMER_2_2_HERO_TRAINING);
            // The speaker is any of the player's units other than the general.
            new TBS.ScriptCommands.SpeechBubble(new TBS.ScriptCommands.Util.FindActor(TBS.ScriptCommands.Util.FindAnyUnitButGeneral), AllResources.SUMMER_2_2_ANY_SNEAK);
            new TBS.ScriptCommands.UseCamera("Scene2", 0.5f);
            new TBS.ScriptCommands.PlayAnim("SummerGeneralDeco", "idle", true);            
            // This line plays only when FindAnyUnitButGeneral finds a unit.
            new TBS.ScriptCommands.Conditional(PlayerHasAllies, new TBS.ScriptCommands.SpeechBubble("Hero", AllResources.SUMMER_2_2_HERO_GO));

            // The party moves to fighting positions while SummerGeneralDeco walks in, passing true
            // and 1.0 to MoveTo.
            new CmdAll(new TBS.ScriptCommands.MoveTo("Cav1", "CampFightCav1", TBS.ScriptCommands.MoveTo.Reqs.ALIVE),
               new TBS.ScriptCommands.MoveTo("Cav2", "CampFightCav2", TBS.ScriptCommands.MoveTo.Reqs.ALIVE),
               new TBS.ScriptCommands.MoveTo("Arc1", "CampFightArc1", TBS.ScriptCommands.MoveTo.Reqs.ALIVE),
               new TBS.ScriptCommands.MoveTo("Hero", "CampFightHero", TBS.ScriptCommands.MoveTo.Reqs.ALIVE),
               new TBS.ScriptCommands.MoveTo(new TBS.ScriptCommands.Util.FindActor(TBS.ScriptCommands.Util.FindPlayerSalamander), "CampFightSal", TBS.ScriptCommands.MoveTo.Reqs.ALIVE),
               new TBS.ScriptCommands.MoveTo("SummerGeneralDeco", "SummerGeneralEnter", true, 1.0f));
            new CmdAll(new TBS.ScriptCommands.UseCamera("Vignette1", 0.5f),
                       new TBS.ScriptCommands.SpeechBubble("SummerGeneralDeco", AllResources.SUMMER_2_2_SUMMERGENERALDECO_NOT));
            new TBS.ScriptCommands.SpeechBubble("SummerGeneralDeco", AllResources.SUMMER_2_2_SUMMERGENERALDECO_TRAINING);
            // The attack order, the spawn of spawn_camp_top, the Vignette-to-Scene2 camera change
            // and a two-second timer are grouped together.
            new CmdAll(new TBS.ScriptCommands.UseCamera("Scene2", 0.5f),
                       new TBS.ScriptCommands.SpeechBubble("SummerGeneralDeco", AllResources.SUMMER_2_2_SUMMERGENERALDECO_ATTACK),
                       new TBS.ScriptCommands.SpawnMsg(1, "spawn_camp_top"),
                       new TBS.ScriptCommands.Timer(2.0f));
            new TBS.ScriptCommands.MoveTo("SummerGeneralDeco", "SummerGeneralExit", true, 1.0f, true);
            new TBS.ScriptCommands.SpeechBubble("Hero", AllResources.SUMMER_2_2_HERO_STEALTH);

            // Gold-skull tracking starts before the camp battle. On a save restore,
            // BeginTrackingGoldSkullOniOffensive keeps the stored flag but still subscribes to
            // UnitDeath.
            new TBS.ScriptCommands.CallFunc(BeginTrackingGoldSkullOniOffensive);
            AddBookmark();
            new TBS.ScriptCommands.CreateBoundaries();
            new TBS.ScriptCommands.StartBattle();
            new TBS.ScriptCommands.SetMissionText(AllResources.MISSION_KILLALL);
            
            // At player 0's turn with a salamander present, the battle pauses for one line.
            // SalamanderHasSkull tests NumSkulls > 0 and SalamanderNoSkull tests NumSkulls == 0,
            // so at most one of the two lines plays, and neither plays when no salamander is
            // found.
            new WaitForPlayerTurn(0);
            new WaitForSalamander();
            new TBS.ScriptCommands.SuspendBattle();
            new TBS.ScriptCommands.Conditional(SalamanderHasSkull,
                                               new TBS.ScriptCommands.SpeechBubble(new TBS.ScriptCommands.Util.FindActor(TBS.ScriptCommands.Util.FindPlayerSalamander), AllResources.SUMMER_2_2_SAL_LET_USE));
            new TBS.ScriptCommands.Conditional(SalamanderNoSkull,
                                               new TBS.ScriptCommands.SpeechBubble(new TBS.ScriptCommands.Util.FindActor(TBS.ScriptCommands.Util.FindPlayerSalamander), AllResources.SUMMER_2_2_SAL_LET_EAT));
            new TBS.ScriptCommands.ContinueBattle();

            // Once the enemy army is defeated, the second location wait is armed.
            // BattleFinishedGotoScriptMode then returns false until the wait is cleared.
            new WaitForArmyDefeat();
            new TBS.ScriptCommands.CallFunc(WaitOnLocationTrigger2);

            // Stops listening for UnitDeath. Whatever Summer2Section2OniOnly holds at this point
            // is left as the result.
            new TBS.ScriptCommands.CallFunc(EndTrackingGoldSkullOniOffensive);

            // Pauses the battle, removes the oni and heals everything before the Summer general's
            // visit.
            new TBS.ScriptCommands.SuspendBattle();
            new TBS.ScriptCommands.KillAllOni();
            new TBS.ScriptCommands.HealAll();

            new TBS.ScriptCommands.MoveTo("SummerGeneralDeco", "SummerGeneralEnter", true, 1.0f);
            // Frames the Summer general and the hero at 15 while the SCRIPTBLOCKING line plays.
            // The framing is cleared after the general exits.
            new TBS.ScriptCommands.CameraFrameActors(15.0f, "SummerGeneralDeco", "Hero");
            new TBS.ScriptCommands.SpeechBubble("SummerGeneralDeco", AllResources.SUMMER_2_2_SUMMERGENERALDECO_SUCK, TBS.ScriptCommands.SpeechBubble.BubbleType.SCRIPTBLOCKING, true);
            new TBS.ScriptCommands.MoveTo("SummerGeneralDeco", "SummerGeneralExit", true, 1.0f, true);
            new TBS.ScriptCommands.CameraFrameClear();

            // Collection mode stays on only while the player walks to the second arrow. It is
            // turned off once "go2" arrives.
            new TBS.ScriptCommands.CollectionModeEnable(true);
            new TBS.ScriptCommands.SetMissionText(AllResources.MISSION_ARROW);
            new TBS.ScriptCommands.ContinueBattle();

            // mid-level bookmark
            AddBookmark();

            new TBS.ScriptCommands.DestroyBoundaries();
            new TBS.ScriptCommands.CreateBoundaries(false);
            // Blocks until the second trigger sends "go2". Update enables that trigger only while
            // no player unit haunts a building.
            new TBS.ScriptCommands.WaitForMsg("go2");
            new TBS.ScriptCommands.CollectionModeEnable(false);
            new TBS.ScriptCommands.SendMsg(Messages.ModeScriptOnly);
            new TBS.ScriptCommands.CheckpointSave();
            new TBS.ScriptCommands.DevCommentary("Commentary_Summer_2_3");
            // The second wait flag is cleared after the checkpoint save and before GoArrow2 is
            // removed.
            new TBS.ScriptCommands.CallFunc(ClearWaitOnLocationTrigger2);
            new TBS.ScriptCommands.RemoveActor("GoArrow2");
            AddBookmark();
            
            new TBS.ScriptCommands.DestroyBoundaries();

            AddBookmark();

            // The party walks to the Raiden marks without Reqs.ALIVE. At the same time, a CmdQ
            // shows Raiden, plays his Appear animation, waits one second and then shows his first
            // line.
            new CmdAll(new TBS.ScriptCommands.UseCamera("RaidenCam", 2.0f),
                    new TBS.ScriptCommands.MoveTo("Cav1", "MoveToRaidenCav1"),
                    new TBS.ScriptCommands.MoveTo("Cav2", "MoveToRaidenCav2"),
                    new TBS.ScriptCommands.MoveTo("Arc1", "MoveToRaidenArc1"),
                    new TBS.ScriptCommands.MoveTo("Hero", "MoveToRaidenHero"),
                    new TBS.ScriptCommands.MoveTo(new TBS.ScriptCommands.Util.FindActor(TBS.ScriptCommands.Util.FindPlayerSalamander), "MoveToRaidenSal"),
                    new CmdQ(new TBS.ScriptCommands.SetActorVisible("Raiden", true),
                        new TBS.ScriptCommands.PlayAnim("Raiden", "Appear"),
                        new TBS.ScriptCommands.Timer(1.0f),
                        new TBS.ScriptCommands.SpeechBubble("Raiden", AllResources.SUMMER_2_3_RAIDEN_FUN))
                    );
            new TBS.ScriptCommands.SpeechBubble("Hero", AllResources.SUMMER_2_3_HERO_WAIT);

            new TBS.ScriptCommands.SpeechBubble("Raiden", AllResources.SUMMER_2_3_RAIDEN_TIP);
            new TBS.ScriptCommands.SpeechBubble("Raiden", AllResources.SUMMER_2_3_RAIDEN_MOREFUN);

            // Raiden's Disappear animation plays before his actor is removed, and then KillEnemies
            // clears the field.
            new TBS.ScriptCommands.PlayAnim("Raiden", "Disappear");
            new TBS.ScriptCommands.RemoveActor("Raiden");
            new TBS.ScriptCommands.KillEnemies();

            // Both exchanges need at least one non-general unit and are checked separately, so
            // either both play or neither does.
            new TBS.ScriptCommands.Conditional(PlayerHasAllies, new TBS.ScriptCommands.SpeechBubble(new TBS.ScriptCommands.Util.FindActor(TBS.ScriptCommands.Util.FindAnyUnitButGeneral), AllResources.SUMMER_2_3_ANY_LOVELY));
            new TBS.ScriptCommands.Conditional(PlayerHasAllies, new TBS.ScriptCommands.SpeechBubble("Hero", AllResources.SUMMER_2_3_HERO_LIKES));
            new CmdAll(new TBS.ScriptCommands.UseCamera("Vignette2", 1.0f),
                    new TBS.ScriptCommands.MoveTo("Cav1", "EndBattleCav1"),
                    new TBS.ScriptCommands.MoveTo("Cav2", "EndBattleCav2"),
                    new TBS.ScriptCommands.MoveTo("Arc1", "EndBattleArc1"),
                    new TBS.ScriptCommands.MoveTo("Hero", "EndBattleHero"),
                    new TBS.ScriptCommands.MoveTo(new TBS.ScriptCommands.Util.FindActor(TBS.ScriptCommands.Util.FindPlayerSalamander), "EndBattleSal"));
            // Spawns the end group for side 1 and the Kurokawa group for side 2, passing
            // TeamColor.Kurokawa for the second.
            new TBS.ScriptCommands.SpawnMsg(1, "spawn_end");
            new TBS.ScriptCommands.SpawnMsg(2, "spawn_kuro_guys", UnitArchetype.TeamColor.Kurokawa);
            new TBS.ScriptCommands.RemoveActor("SummerGeneralDeco");
            // The hero is nudged by offsets of -0.01, +0.01, -0.01 and then, after the allies
            // spawn, +0.01. The four offsets sum to zero, with timers of 1.2 and 0.7 seconds
            // between the first three.
            new TBS.ScriptCommands.Teleport("Hero", "Hero", new Vector2(-0.01f, 0.0f));
            new TBS.ScriptCommands.Timer(1.2f);
            new TBS.ScriptCommands.Teleport("Hero", "Hero", new Vector2(0.01f, 0.0f));
            new TBS.ScriptCommands.Timer(0.7f);
            new TBS.ScriptCommands.Teleport("Hero", "Hero", new Vector2(-0.01f, 0.0f));
            new TBS.ScriptCommands.SpeechBubble("Hero", AllResources.SUMMER_2_3_HERO_WHERE);

            // Spawns the allies for side 0. The archer and infantry lines that follow find their
            // speakers by search, so they need these spawned units.
            new TBS.ScriptCommands.SpawnMsg(0, "spawn_allies");
            new TBS.ScriptCommands.Teleport("Hero", "Hero", new Vector2(0.01f, 0.0f));

            new TBS.ScriptCommands.SpeechBubble(new TBS.ScriptCommands.Util.FindActor(TBS.ScriptCommands.Util.FindLastPlayerArcher), AllResources.SUMMER_2_3_ARCHER_TIEDUP);
            new TBS.ScriptCommands.SpeechBubble(new TBS.ScriptCommands.Util.FindActor(TBS.ScriptCommands.Util.FindPlayerInfantry), AllResources.SUMMER_2_3_INF_MISS);
            
            new TBS.ScriptCommands.SpeechBubble("Hero", AllResources.SUMMER_2_3_HERO_SUPRISES);

            new CmdAll(new TBS.ScriptCommands.SpeechBubble(new TBS.ScriptCommands.Util.FindActor(TBS.ScriptCommands.Util.FindPlayerInfantry), AllResources.SUMMER_2_3_INF_TROUBLE),
                            new TBS.ScriptCommands.UseCamera("Scene3", 0.75f));

            // Kurokawa is made non-orderable before the dialogue and the final battle.
            new TBS.ScriptCommands.SetOrderable("Kurokawa", false);
            new TBS.ScriptCommands.SpeechBubble("Kurokawa", AllResources.SUMMER_2_3_KUROKAWA_FIGHT, TBS.ScriptCommands.SpeechBubble.BubbleType.SCRIPTBLOCKING, true);
            new TBS.ScriptCommands.SpeechBubble("SummerGeneral", AllResources.SUMMER_2_3_SUMMERGENERAL_PROMOTED);
            new TBS.ScriptCommands.SpeechBubble("Kurokawa", AllResources.SUMMER_2_3_KUROKAWA_MAYBE, TBS.ScriptCommands.SpeechBubble.BubbleType.SCRIPTBLOCKING, true);
            new TBS.ScriptCommands.SpeechBubble("Hero", AllResources.SUMMER_2_3_HERO_NOBODY);
            new CmdAll(new TBS.ScriptCommands.SpeechBubble("Kurokawa", AllResources.SUMMER_2_3_KUROKAWA_EXCLAMATIONS, TBS.ScriptCommands.SpeechBubble.BubbleType.SCRIPTBLOCKING, true),
                        new TBS.ScriptCommands.SpeechBubble("SummerGeneral", AllResources.SUMMER_2_3_KUROKAWA_EXCLAMATIONS));
            new CmdAll(new TBS.ScriptCommands.MoveTo("SummerGeneral", "EndBattleSummerGeneral"),
                    new TBS.ScriptCommands.SpeechBubble("SummerGeneral", AllResources.SUMMER_2_3_SUMMERGENERAL_YIKES),
                    new TBS.ScriptCommands.UseCamera("BattleCam", 1.0f));
            new TBS.ScriptCommands.SpeechBubble("Hero", AllResources.SUMMER_2_3_HERO_MEDITATE);
            new TBS.ScriptCommands.CameraFrameActors(15.0f, "Hero");
            // The meditation exchange plays only if HeroAllyExists. PutGeneralAsleep(0) runs
            // either way.
            new TBS.ScriptCommands.Conditional(TBS.ScriptCommands.Util.HeroAllyExists, 
                new CmdQ(
                    new TBS.ScriptCommands.SpeechBubble(new TBS.ScriptCommands.Util.FindActor(TBS.ScriptCommands.Util.FindAnyUnitButGeneral), AllResources.SUMMER_2_3_ANY_SLEEP, TBS.ScriptCommands.SpeechBubble.BubbleType.SCRIPTBLOCKING, true),
                    new TBS.ScriptCommands.SpeechBubble("Hero", AllResources.SUMMER_2_3_HERO_MEDITATE2),
                    new TBS.ScriptCommands.SpeechBubble("Hero", AllResources.SUMMER_2_3_HERO_AGITATE, TBS.ScriptCommands.SpeechBubble.BubbleType.SCRIPTBLOCKING, false)
                    ));
            // After the general is put to sleep, the framing is cleared. A checkpoint is then
            // saved before autosave is turned back on.
            new PutGeneralAsleep(0);
            new TBS.ScriptCommands.CameraFrameClear();
            AddBookmark();
            new TBS.ScriptCommands.CheckpointSave();
            new TBS.ScriptCommands.CheckpointAutoSaveEnable(true);

            // Registers the Kurokawa-damaged scene as a tip before the final battle, so it can
            // fire at any point during that battle.
            new TBS.ScriptCommands.CallFunc(RegisterKurokawaFlee);
            
            // Each mini-scene pauses with SuspendBattle(false), frames Kurokawa and the hero at
            // 45, plays its lines, then clears the framing and resumes with ContinueBattle(false).
            // The ID is what RegisterMiniScenes checks against completed tips.
            m_allMiniScenes.Add(new CommandIDPair("Summer2_MiniScene1", new CmdQ(
                new TBS.ScriptCommands.SuspendBattle(false),
                new TBS.ScriptCommands.CameraFrameActors(45, "Kurokawa", "Hero"),
                new TBS.ScriptCommands.SpeechBubble("Kurokawa", AllResources.SUMMER_2_3_KUROKAWA_ROGUES),
                new TBS.ScriptCommands.SpeechBubble("Hero", AllResources.SUMMER_2_3_HERO_WORTH),
                new TBS.ScriptCommands.CameraFrameClear(),
                new TBS.ScriptCommands.ContinueBattle(false))));

            // Called once after each of the four mini-scene CmdQs is built. These scenes play
            // later through ReceiveMessage, not at this point in the sequence.
            MapScript.s_internalDefaultScript.internalRemoveLast(1);
            m_allMiniScenes.Add(new CommandIDPair("Summer2_MiniScene2", new CmdQ( 
                new TBS.ScriptCommands.SuspendBattle(false),
                new TBS.ScriptCommands.CameraFrameActors(45, "Kurokawa", "Hero"),
                new TBS.ScriptCommands.SpeechBubble("Kurokawa", AllResources.SUMMER_2_3_KUROKAWA_GIVEUP),
                new TBS.ScriptCommands.SpeechBubble("Hero", AllResources.SUMMER_2_3_HERO_BETRAYED),
                new TBS.ScriptCommands.SpeechBubble("Kurokawa", AllResources.SUMMER_2_3_KUROKAWA_POORBABY),
                new TBS.ScriptCommands.CameraFrameClear(),
                new TBS.ScriptCommands.ContinueBattle(false))));

            MapScript.s_internalDefaultScript.internalRemoveLast(1);
            m_allMiniScenes.Add(new CommandIDPair("Summer2_MiniScene3", new CmdQ(
                new TBS.ScriptCommands.SuspendBattle(false),
                new TBS.ScriptCommands.CameraFrameActors(45, "Kurokawa", "Hero"),
                new TBS.ScriptCommands.SpeechBubble("Hero", AllResources.SUMMER_2_3_HERO_TRAITOR),
                new TBS.ScriptCommands.SpeechBubble("Kurokawa", AllResources.SUMMER_2_3_KUROKAWA_NOFAZE),
                new TBS.ScriptCommands.SpeechBubble(new TBS.ScriptCommands.Util.FindActor(TBS.ScriptCommands.Util.FindPlayerSalamander), AllResources.SUMMER_2_3_SAL_GETHIM),
                new TBS.ScriptCommands.CameraFrameClear(),
                new TBS.ScriptCommands.ContinueBattle(false))));

            MapScript.s_internalDefaultScript.internalRemoveLast(1);
            m_allMiniScenes.Add(new CommandIDPair("Summer2_MiniScene4", new CmdQ(
                new TBS.ScriptCommands.SuspendBattle(false),
                new TBS.ScriptCommands.CameraFrameActors(45, "Kurokawa", "Hero"),
                new TBS.ScriptCommands.SpeechBubble("Kurokawa", AllResources.SUMMER_2_3_KUROKAWA_PLANS),
                new TBS.ScriptCommands.SpeechBubble("Hero", AllResources.SUMMER_2_3_HERO_PLANS2),
                new TBS.ScriptCommands.SpeechBubble("Kurokawa", AllResources.SUMMER_2_3_KUROKAWA_SHUTUP),
                new TBS.ScriptCommands.CameraFrameClear(),
                new TBS.ScriptCommands.ContinueBattle(false))));

            MapScript.s_internalDefaultScript.internalRemoveLast(1);

            // Final battle. Mini-scenes and the threatened-general scene are registered only after
            // WaitForPlayerTurn(1), so StartTurn messages before then are not heard.
            new TBS.ScriptCommands.StartBattle();
            new TBS.ScriptCommands.CreateBoundaries();
            new TBS.ScriptCommands.SetMissionText(AllResources.MISSION_KILLGENERAL);
            new WaitForPlayerTurn(1);

            new TBS.ScriptCommands.CallFunc(RegisterMiniScenes);

            new TBS.ScriptCommands.CallFunc(RegisterGeneralThreatenedScene);

            // The level completes once WaitForUnitsLeft(1, 0) is satisfied. The fade to night
            // happens in script-only mode before ModeLevelComplete is sent.
            new TBS.ScriptCommands.WaitForUnitsLeft(1, 0);

            new TBS.ScriptCommands.SendMsg(Messages.ModeScriptOnly);
            new TBS.ScriptCommands.FadeToNight();
            new TBS.ScriptCommands.SendMsg(Messages.ModeLevelComplete);
            AddBookmark();
        }

        /// <summary>
        /// Clears the pending mini-scenes and all three flags so that entering again starts fresh.
        /// m_allMiniScenes is left alone because only the constructor fills it.
        /// </summary>
        public override void Enter()
        {
            m_miniScenes.Clear();

            m_bScriptWaitingForTrigger1 = false;
            m_bScriptWaitingForTrigger2 = false;

            m_bCheckForNonOniAttack = false;
            base.Enter();
        }

        /// <summary>
        /// Returns false when no salamander is found; otherwise it returns true only for zero
        /// skulls. This is the same test as SalamanderNoSkull.
        /// </summary>
        bool SalamanderHasNoSkulls()
        {
            Unit salamander = TBS.ScriptCommands.Util.FindPlayerSalamander() as Unit;

            if (salamander != null)
            {
                return salamander.NumSkulls == 0;
            }

            return false;
        }
        
        /// <summary>
        /// Unsubscribes from both messages and stops the gold-skull check, whether or not the
        /// subscriptions were ever made, before the base exit runs.
        /// </summary>
        public override void Exit(bool bIsLevelExiting)
        {
            Switchboard.Instance.Unsubscribe(Messages.StartTurn.Name, this);
            Switchboard.Instance.Unsubscribe(Messages.UnitDeath.Name, this);
            m_bCheckForNonOniAttack = false;

            base.Exit(bIsLevelExiting);
        }

        #region Extra Tips

        /// <summary>
        /// Registers tip Sum1_GenThr, which fires when the Summer general is targeted by an attack.
        /// The scene inside plays only if KurokawaExists at that moment. Boundaries are destroyed
        /// so Kurokawa can walk to KuroExit and are rebuilt before the battle continues.
        /// </summary>
        void RegisterGeneralThreatenedScene()
        {
            TutorialTipManager.Instance.RegisterTip(new TT_WaitForCommand("Sum1_GenThr",
                new TBS.ScriptCommands.WaitForAttackTargetUnit("SummerGeneral"),
                new TBS.ScriptCommands.Conditional(KurokawaExists, new CmdQ(
                    new TBS.ScriptCommands.SuspendBattle(false),
                    new TBS.ScriptCommands.CameraFrameActors(45, "Kurokawa", "SummerGeneral"),
                    new TBS.ScriptCommands.SpeechBubble("Kurokawa", AllResources.SUMMER_2_3_KUROKAWA_LOSE),
                    new TBS.ScriptCommands.SpeechBubble("SummerGeneral", AllResources.SUMMER_2_3_SUMMERGENERAL_NO),
                    new TBS.ScriptCommands.SpeechBubble("Kurokawa", AllResources.SUMMER_2_3_KUROKAWA_CANNOTWATCH),
                    new TBS.ScriptCommands.DestroyBoundaries(),
                    new TBS.ScriptCommands.MoveTo("Kurokawa", "KuroExit"),
                    new TBS.ScriptCommands.RemoveActor("Kurokawa"),
                    new TBS.ScriptCommands.CameraFrameClear(),
                    new TBS.ScriptCommands.CreateBoundaries(),
                    new TBS.ScriptCommands.ContinueBattle(false)))
                ));
        }

        /// <summary>
        /// Pairs a mini-scene's command queue with its tip ID. RegisterMiniScenes hashes the ID
        /// with WebUtil.GetStringHash to see whether the tip is already completed.
        /// </summary>
        class CommandIDPair
        {
            public CmdQ m_cmd = null;
            public string m_ID = null;

            public CommandIDPair(string id, CmdQ cmd)
            {
                m_ID = id;
                m_cmd = cmd;
            }
        }

        /// <summary>
        /// Every mini-scene, built once in the constructor and never modified afterwards.
        /// </summary>
        List<CommandIDPair> m_allMiniScenes = new List<CommandIDPair>(8);
        /// <summary>
        /// The mini-scenes still to play. RegisterMiniScenes fills it, ReceiveMessage removes one
        /// per use, and Enter clears it.
        /// </summary>
        List<CommandIDPair> m_miniScenes = new List<CommandIDPair>(8);

        /// <summary>
        /// Handles the two subscribed messages. StartTurn hands out mini-scenes, and UnitDeath can
        /// fail the oni-only gold-skull challenge.
        /// </summary>
        public void ReceiveMessage(Message message)
        {
            if (message.Name == Messages.StartTurn.Name)
            {
                // Nothing happens after the list runs out. With four pending scenes, four
                // qualifying turn starts empty the list.
                if (m_miniScenes.Count > 0)
                {
                    UnitOwner player = TBS.ScriptCommands.Util.GetPlayerByMapPos(0);

                    // A scene is handed out only when the player at map position 0 is the current
                    // player and Kurokawa still exists.
                    if (player == ScreenPlayLevel.GetPlayer() && KurokawaExists())
                    {
                        // One pending scene is picked by random index and removed at once, so each
                        // scene is handed out at most once per fill of the list.
                        int indexToPlay = MathUtil.RandomInt(0, m_miniScenes.Count);
                        CmdQ cmdToPlay = m_miniScenes[indexToPlay].m_cmd;
                        string idToPlay = m_miniScenes[indexToPlay].m_ID;
                        m_miniScenes.RemoveAt(indexToPlay);

                        // The scene is registered as a tip under its own ID. Its wait condition is
                        // KurokawaExists, so it is checked again when the tip fires.
                        TutorialTipManager.Instance.RegisterTip(new TT_WaitForCommand(idToPlay,
                            new TBS.ScriptCommands.WaitForConditional(KurokawaExists), cmdToPlay, typeof(UnitOwner_AI), false));
                    }
                }
            }
            else if (message.Name == Messages.UnitDeath.Name)
            {
                // Checked only while tracking is on and the flag is still true. Nothing in this
                // class sets the flag back to true after this, apart from
                // BeginTrackingGoldSkullOniOffensive on a fresh start.
                if (m_bCheckForNonOniAttack && ((TerritoryMap)Map.Instance.CurrentPage).GoldSkullProgress.Summer2Section2OniOnly)
                {
                    // The message sender is taken as the unit to inspect. The flag clears only
                    // when that unit belongs to the owner at map position 1 and was last attacked
                    // by a unit whose owner is a UnitOwner_Player.
                    Unit killer = message.Sender as Unit;
                    if (killer != null && killer.GetOwner() != null && killer.GetOwner().MapPlacement == 1)
                    {
                        if (killer.LastAttackedByUnit != null && killer.LastAttackedByUnit.GetOwner() != null &&
                            killer.LastAttackedByUnit.GetOwner() is UnitOwner_Player)
                        {
                            ((TerritoryMap)Map.Instance.CurrentPage).GoldSkullProgress.Summer2Section2OniOnly = false;
                        }
                    }
                }
            }
        }

        #endregion
        
        #region Gold Skull

        /// <summary>
        /// Runs the base update first. Then, while a location wait is active, it scans player 0's
        /// alive units and stops at the first one that is haunting a building.
        /// </summary>
        public override void Update(float dt)
        {
            base.Update(dt);
            if (m_bScriptWaitingForTrigger1 || m_bScriptWaitingForTrigger2)
            {
                bool bPlayerInHauntedLocation = false;
                UnitOwner player = TBS.ScriptCommands.Util.GetPlayerByMapPos(0);
                for (int i = 0; i < player.AliveUnits.Count; ++i)
                {
                    if (player.AliveUnits[i].HauntingBuilding != null)
                    {
                        bPlayerInHauntedLocation = true;
                        break;
                    }
                }

                // The first wait takes precedence: while its flag is set, the second pair is not
                // touched even if its flag is also set.
                if (m_bScriptWaitingForTrigger1)
                {
                    TriggerActor trigger = Actor.GetNamed("GoTrigger1") as TriggerActor;
                    if (trigger != null)
                    {
                        // The mission text is reset, with a 10-second duration, only when the
                        // trigger goes from disabled to enabled. For example, a unit entering a
                        // shrine disables the trigger, and the frame after it leaves restores the
                        // arrow text once.
                        if (!trigger.TriggerEnabled && !bPlayerInHauntedLocation)
                        {
                            OrdersHUD.Instance.SetMissionText(AllResources.MISSION_ARROW, 10.0f);
                        }

                        // The trigger is on exactly when no unit haunts a building. The arrow
                        // below is shown and enabled on the same condition.
                        trigger.TriggerEnabled = !bPlayerInHauntedLocation;
                    }

                    Actor arrow = Actor.GetNamed("GoArrow1");
                    if (arrow != null)
                    {
                        arrow.Visible = !bPlayerInHauntedLocation;
                        arrow.Enabled = !bPlayerInHauntedLocation;
                    }
                }
                else if (m_bScriptWaitingForTrigger2)
                {
                    // Mirrors the first branch for GoTrigger2 and GoArrow2.
                    TriggerActor trigger = Actor.GetNamed("GoTrigger2") as TriggerActor;
                    if (trigger != null)
                    {
                        if (!trigger.TriggerEnabled && !bPlayerInHauntedLocation)
                        {
                            OrdersHUD.Instance.SetMissionText(AllResources.MISSION_ARROW, 10.0f);
                        }

                        trigger.TriggerEnabled = !bPlayerInHauntedLocation;
                    }

                    Actor arrow = Actor.GetNamed("GoArrow2");
                    if (arrow != null)
                    {
                        arrow.Visible = !bPlayerInHauntedLocation;
                        arrow.Enabled = !bPlayerInHauntedLocation;
                    }
                }
            }
        }

        /// <summary>
        /// On a fresh run, the oni-only flag is set to true. On a save restore, the saved value is
        /// kept so an earlier failure still stands. The UnitDeath subscription is made in both
        /// cases.
        /// </summary>
        private void BeginTrackingGoldSkullOniOffensive()
        {
            if (!RestoringFromSaveGame)
            {
                ((TerritoryMap)Map.Instance.CurrentPage).GoldSkullProgress.Summer2Section2OniOnly = true;
            }
            m_bCheckForNonOniAttack = true;
            Switchboard.Instance.Subscribe(Messages.UnitDeath.Name, this);
        }

        /// <summary>
        /// Turns off the death check and drops the UnitDeath subscription. The flag's current value
        /// becomes final.
        /// </summary>
        private void EndTrackingGoldSkullOniOffensive()
        {
            m_bCheckForNonOniAttack = false;
            Switchboard.Instance.Unsubscribe(Messages.UnitDeath.Name, this);
        }

        #endregion
        #region Actor Functions

        /// <summary>
        /// Follows the hero while keeping the camera's current follow offset.
        /// </summary>
        void CamFollowHero()
        {
            World.Instance.Camera.SetFollowActor(Actor.GetNamed("Hero"), World.Instance.Camera.FollowOffset, true);
        }

        /// <summary>
        /// Stops following and resets the offset to zero.
        /// </summary>
        void CamFollowNone()
        {
            World.Instance.Camera.SetFollowActor(null, Vector2.Zero, true);
        }

        /// <summary>
        /// Returns false when no salamander is found, so a missing salamander and a skull-less one
        /// give different results here.
        /// </summary>
        bool SalamanderHasSkull()
        {
            Unit salamander = TBS.ScriptCommands.Util.FindPlayerSalamander() as Unit;

            if (salamander != null)
            {
                return salamander.NumSkulls > 0;
            }
            return false;
        }

        bool SalamanderNoSkull()
        {
            Unit salamander = TBS.ScriptCommands.Util.FindPlayerSalamander() as Unit;

            if (salamander != null)
            {
                return salamander.NumSkulls == 0;
            }
            return false;
        }

        /// <summary>
        /// True when the player has any unit other than the general.
        /// </summary>
        bool PlayerHasAllies()
        {
            return TBS.ScriptCommands.Util.FindAnyUnitButGeneral() != null;
        }

        /// <summary>
        /// These four setters are run through CallFunc, so each flag's value follows the command
        /// sequence's progress.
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
        /// Returns false while either location wait is active, and true otherwise.
        /// </summary>
        public override bool BattleFinishedGotoScriptMode()
        {
            return !m_bScriptWaitingForTrigger1 && !m_bScriptWaitingForTrigger2;
        }

        /// <summary>
        /// Registers the Summer2_KuroDamaged_Scene tip, which fires on WaitForKurokawaDamage. It
        /// records the gold-skull event before the dialogue, destroys boundaries so Kurokawa can
        /// walk to KuroExit, removes him, and rebuilds boundaries before ContinueBattle(false).
        /// </summary>
        public void RegisterKurokawaFlee()
        {
            TutorialTipManager.Instance.RegisterTip(new TT_WaitForCommand("Summer2_KuroDamaged_Scene", 
                new WaitForKurokawaDamage(),
                new CmdQ(new TBS.ScriptCommands.SuspendBattle(false), 
                    new TBS.ScriptCommands.DestroyBoundaries(), 
                    new TBS.ScriptCommands.CallFunc(KurokawaDamagedGoldSkull),
                    new TBS.ScriptCommands.SpeechBubble("Kurokawa", AllResources.SUMMER_2_3_KUROKAWA_DISBELIEF), 
                    new TBS.ScriptCommands.SpeechBubble("Hero", AllResources.SUMMER_2_3_HERO_NOTSAFE), 
                    new TBS.ScriptCommands.SpeechBubble("Kurokawa", AllResources.SUMMER_2_3_KUROKAWA_LEAVES),
                    new TBS.ScriptCommands.MoveTo("Kurokawa", "KuroExit"), 
                    new TBS.ScriptCommands.RemoveActor("Kurokawa"), 
                    new TBS.ScriptCommands.SpeechBubble("SummerGeneral", AllResources.SUMMER_2_3_SUMMERGENERAL_WONDER), 
                    new TBS.ScriptCommands.CreateBoundaries(),
                    new TBS.ScriptCommands.ContinueBattle(false))));
        }

        /// <summary>
        /// Passes the Kurokawa-damaged event to the current page's gold-skull progress.
        /// </summary>
        private void KurokawaDamagedGoldSkull()
        {
            ((TerritoryMap)Map.Instance.CurrentPage).GoldSkullProgress.OnSummer2KurokawaDamaged();
        }

        /// <summary>
        /// True only when an actor named Kurokawa exists, is a Unit and has an owner. Every
        /// Kurokawa mini-scene and the threatened-general scene are gated on this.
        /// </summary>
        public bool KurokawaExists()
        {
            Actor actor = Actor.GetNamed("Kurokawa");
            if (actor != null)
            {
                Unit unit = actor as Unit;
                if (unit != null && unit.GetOwner() != null)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Subscribes to StartTurn and rebuilds the pending list from all mini-scenes. Any scene
        /// whose hashed ID is already among the completed tip IDs is skipped, so finished scenes
        /// are not offered again.
        /// </summary>
        private void RegisterMiniScenes()
        {
            Switchboard.Instance.Subscribe(Messages.StartTurn.Name, this);

            m_miniScenes.Clear();

            for (int i = 0; i < m_allMiniScenes.Count; ++i)
            {
                if (!TutorialTipManager.Instance.TipsCompleted.CompletedTipIDs.Contains(WebUtil.GetStringHash(m_allMiniScenes[i].m_ID)))
                {
                    m_miniScenes.Add(m_allMiniScenes[i]);
                }
            }
        }

        #endregion
    }
}
