/*
 * Scripts the first island level: the constructor creates the level's commands one after another,
 * and that order is the order the level plays, from the intro cutscene through the opening battle
 * and a second stage to the ending. Commands take actor names or finder delegates such as
 * FindGuide and FindSpawn, so the actor is looked up when the command runs rather than when it is
 * built. WaitForStage2 and WaitForEnd set the two flags just before each WaitForArmyDefeat, and
 * BattleFinishedGotoScriptMode reads them so a won battle stays playable while the player walks to
 * an arrow. RegisterTanukiScene adds tutorial tips that interrupt the battle with short scenes
 * when their wait commands complete.
 */
using Microsoft.Xna.Framework;
using System;
using AngelXNA;
using AngelXNA.Infrastructure;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using TBS.ScriptCommands;
using AngelXNA.Actors;
using System.Diagnostics;
using AngelXNA.UI;
using TBS.Properties;

namespace TBS
{
    public class Script_Island1 : MapScript
    {
        /// <summary>
        /// Set by WaitForEnd once the second stage starts; cleared in the shown code only by Enter
        /// and RestoreToIndex. While true, BattleFinishedGotoScriptMode returns false.
        /// </summary>
        bool m_bScriptWaitingForEndTrigger = false;
        /// <summary>
        /// Set by WaitForStage2 before the first army defeat and cleared by DisableStage2Trigger
        /// once the GoToStage2 message has arrived, so it is true only during the walk to the stage
        /// 2 arrow.
        /// </summary>
        bool m_bScriptWaitingForStage2Trigger = false;

        /// <summary>
        /// The mapPos argument is ignored, so every enemy position gets the blue team colour.
        /// </summary>
        public override UnitArchetype.TeamColor GetEnemyColor(int mapPos)
        {
            return TBS.UnitArchetype.TeamColor.Blue;
        }

        public override void Enter()
        {
            // Both flags are cleared before the base class runs, so replaying the level cannot
            // start with a wait flag left over from an earlier run.
            m_bScriptWaitingForEndTrigger = false;
            m_bScriptWaitingForStage2Trigger = false;
            base.Enter();
        }
        public override void RestoreToIndex(int savedCommandIndex)
        {
            // The flags are cleared on restore so they are set again only if the restored script
            // passes WaitForStage2 or WaitForEnd once more.
            m_bScriptWaitingForEndTrigger = false;
            m_bScriptWaitingForStage2Trigger = false;
            base.RestoreToIndex(savedCommandIndex);
        }

#region ScriptCommands
        public Script_Island1()
        {
// Advances the hero's animation state machine once before the first Teleport.
new CallFunc(InitHeroTeleport);
new Teleport("Hero", "Hero", new Vector2(-0.01f, 0));
new TriggerFadeFromBlack(2.0f);
new DevCommentary("Commentary_Island_1_1");
new SetActorVisible("EndArrow", false);
new SetActorVisible("Stage2Arrow", false);

new UseCamera("MainCamera", -1);
new AIBldgHauntEnable("TanukiShrineTopRight", false);
new AIBldgHauntEnable("SummonShrineMiddle", false);
new CollectionModeEnable(true);
new AwakenGeneral(0, Unit.AwakenPurpose.NOT_AVAILABLE);
new Timer(1.2f);

new UseCamera("IntroCamera", 3.0f);
new Teleport("Hero", "Hero", new Vector2(0.01f, 0));

new Timer(0.3f);

new SpeechScene("ISLAND_1_1SCNA");

new CmdAll(new Command[]
{
    new MoveTo("Hero", "HeroMoveTo1"),
    new UseCamera("IntroCamera2", 1.0f)
});
            
new SpeechScene("ISLAND_1_1SCNB1", 25);

new CmdAll(new Command[]
{
    new SpeechBubble("Skully", AllResources.ISLAND_1_1SCNB_SKULLY_BEACH),
    new UseCamera("PictureItCamera", 3.0f)
});

new CmdAll(new Command[]
{
    new SpeechBubble("Skully", AllResources.ISLAND_1_1SCNB_SKULLY_CASINO),
    new UseCamera("MainCamera", 0.6f)
});

new UseCamera("IntroCamera2", 0.6f);
new SpeechBubble("Hero", AllResources.ISLAND_1_1SCNB_HERO_DERANGED);
new SpeechBubble("Hero", AllResources.ISLAND_1_1SCNB_HERO_DERANGED2);
new SpeechBubble("Skully", AllResources.ISLAND_1_1SCNB_SKULLY_RICE);
new CameraFrameActors(5.0f, "Skully");
new Timer(0.2f);

new SpeechBubble("Skully", AllResources.ISLAND_1_1SCNB_SKULLY_ROCK);
new CameraFrameClear();
            
new UseCamera("IntroCamera2", 0.6f);
new SpeechBubble("Hero", AllResources.ISLAND_1_1SCNB2_HERO_2);

new CmdAll(new Command[]
{
    new UseCamera("IntroCamera3", 0.6f),
    new SpeechBubble("Skully", AllResources.ISLAND_1_1SCNB2_SKULLY_3)
});

new SpeechBubble("Skully", AllResources.ISLAND_1_1SCNB2_SKULLY_4);
new SpeechBubble("Hero", AllResources.ISLAND_1_1SCNB2_HERO_5);

new MoveTo("Hero", "Skully");
new DoAction("Hero", UnitAction.Types.PICKUP_SKULL, "Skully");

// EatSkully attaches the skull straight to the hero and is wrapped in SkipOnlyCommand and
// CommandNoRestore rather than run as a plain CallFunc.
new SkipOnlyCommand(
    new CommandNoRestore(
        new CallFunc(EatSkully)
        )
    );

new AddRice(0, 700);

new CameraFrameActors(5.0f, "Hero", "Skully");

new Timer(0.8f);
new SpeechBubble("Skully", AllResources.ISLAND_1_1SCNC_SKULLY_1);
new Timer(1.0f);
new SpeechBubble("Hero", AllResources.ISLAND_1_1SCNC_HERO_2);
new CameraFrameClear();

new CmdAll(new Command[]
{
    new UseCamera("IntroCamera3", 0.6f),
    
    new CmdQ(new Command[]
    {
        new Timer(0.2f),
        new MoveTo("Hero", "StartSummonShrine"),
    })   
});

// HauntShrine is wrapped the same way as EatSkully and starts the haunt on StartSummonShrine and
// the hero's "haunt" animation state.
new DoAction("Hero", UnitAction.Types.HAUNT, "StartSummonShrine");

new SkipOnlyCommand(
    new CommandNoRestore(
        new CallFunc(HauntShrine)
        )
    );
new CollectionModeEnable(false);
new UseCamera("BattleCamera", 1.2f);
// The battle starts, then pauses at the first WaitForPlayerTurn(0) so the enemy dialogue plays
// before ContinueBattle hands control back.
new StartBattle();
new WaitForPlayerTurn(0);
new SuspendBattle();

new UseCamera("IntroEnemyAsideCamera", 0.9f);
new SpeechBubble("Unit9", AllResources.ISLAND_1_1SCND_ENEMYCAV_2);
new UseCamera("IntroEnemyCamera", 0.9f);
new SpeechBubble("Hero", AllResources.ISLAND_1_1SCND_HERO_4);
new SpeechBubble("Unit9", AllResources.ISLAND_1_1SCND_ENEMYCAV_5);
new SpeechBubble("EnemyInf3", AllResources.ISLAND_1_1SCND_ENEMYINF_6);
new SpeechBubble("Unit9", AllResources.ISLAND_1_1SCND_ENEMYCAV_9);

new UseCamera("IntroEnemyAsideCamera", 0.6f);
new SpeechBubble("Unit9", AllResources.ISLAND_1_1SCND_ENEMYCAV_10);
new SpeechBubble("EnemyInf3", AllResources.ISLAND_1_1SCND_ENEMYINF_11);
new SpeechBubble("Unit9", AllResources.ISLAND_1_1SCND_ENEMYCAV_12);

new UseCamera("IntroEnemyCamera", 0.5f);
new SpeechBubble("Unit9", AllResources.ISLAND_1_1SCND_ENEMYCAV_13);
new SpeechBubble("Hero", AllResources.ISLAND_1_1SCND_HERO_14);

new UseCamera("BattleCamera", 0.5f);
new ContinueBattle();

// The tutorial tips are registered only after the battle has resumed, so none of their scenes can
// play during the intro.
new CallFunc(RegisterTanukiScene);

new SetMissionText(AllResources.MISSION_KILLALL);
// move to stage 2
new WaitForPlayerTurn(1);

new WaitForPlayerTurn(0);
new WaitForPlayerTurn(1);

new AIBldgHauntEnable("TanukiShrineTopRight", true);
new AIBldgHauntEnable("SummonShrineMiddle", true);

// The flag must be set before WaitForArmyDefeat so that, when the last enemy falls,
// BattleFinishedGotoScriptMode keeps the battle going while the player walks to the stage 2 arrow.
new CallFunc(WaitForStage2);
new WaitForArmyDefeat();

// Bookmarks mark the points RestoreToIndex can return to; RestoreToIndex clears both wait flags.
AddBookmark();

new SuspendBattle();    // don't time out!
// The trigger is enabled while the battle is suspended, and the script moves on only when a
// GoToStage2 message is received.
new CallFunc(EnableStage2Trigger);
new CameraFrameActors(50.0f, "Stage2Arrow");
new SetMissionText(AllResources.MISSION_ARROW);
new SetActorVisible("Stage2Arrow", true);

new Timer(2.0f);

new CameraFrameClear();
new CollectionModeEnable(true);
new ContinueBattle();
new WaitForMsg("GoToStage2");

AddBookmark();
new SendMsg(Messages.ModeScriptOnly);
// Clears the stage 2 flag and switches the trigger off, so entering the area again during the
// second stage does nothing.
new CallFunc(DisableStage2Trigger);
new CollectionModeEnable(false);
new SetActorVisible("Stage2Arrow", false);
// The boundaries are removed for the move to the second stage and created again just before the
// next StartBattle.
new DestroyBoundaries();
new CheckpointSave();
new DevCommentary("Commentary_Island_1_2");

// Groups the enemy wave and demon power-ups with the reinforcements camera, the cavalry line and
// moving army 0 to HeroStage2Move.
new CmdAll(new Command[]
{
    new CmdAll(new Command[]
    {
        new SpawnMsg(1, "EndWave"),
        
        new PowerUpDemon("DemonInf1"),
        new PowerUpDemon("DemonInf2"),
        new PowerUpDemon("DemonArc1"),
        new PowerUpDemon("DemonArc2"),
    }),
    
    new CmdAll(new Command[]
    {
        new UseCamera("ReinforcementsCamera", 1.5f),
        new Timer(0.4f),
        new SpeechBubble("EnemyCav", AllResources.ISLAND_1_4SCNA_ENEMYCAV_1),
        
        new MoveArmyToBattlePos(0, "HeroStage2Move"),
    })
});

new SpeechBubble("EnemyCav", AllResources.ISLAND_1_4SCNA_ENEMYCAV_2);
new UseCamera("FinalCamera", -1, false);

new CameraFrameActors(60.0f, "Hero");
new Timer(1.0f);
new SpeechBubble("Hero", AllResources.ISLAND_1_4SCNA_HERO_3);

// FindGuide is resolved when the command runs: the player's Tanuki Monk if one is alive, otherwise
// the skull the hero consumed first.
new CameraFrameActors(20.0f, Util.FindPlayerGeneral, FindGuide);
new Timer(0.6f);
new SpeechBubble(FindGuide, AllResources.ISLAND_1_4SCNB_GUIDE_1);
new SpeechBubble(FindGuide, AllResources.ISLAND_1_4SCNB_GUIDE_2);
new CameraFrameClear();

new CreateBoundaries();
new StartBattle();

new SetMissionText(AllResources.MISSION_KILLALL);

AddBookmark();

// Same pattern as WaitForStage2: the end flag keeps the finished battle playable until the hero
// reaches the end arrow.
new CallFunc(WaitForEnd);
new WaitForArmyDefeat();

AddBookmark();

new SuspendBattle();    // don't time out!
new CallFunc(EnableEndTrigger);
new CameraFrameActors(80.0f, "EndArrow");
new SetMissionText(AllResources.MISSION_ARROW);
new SetActorVisible("EndArrow", true);

new Timer(2.0f);

new CameraFrameClear();
new CollectionModeEnable(true);
new ContinueBattle();
new WaitForMsg("GoToEnd");

AddBookmark();
new SendMsg(Messages.ModeScriptOnly);
new SetActorVisible("EndArrow", false);

// The tanuki epilogue plays only when HasPlayerTanuki finds a living Tanuki Monk in the player's
// army; otherwise the script goes straight to the exit.
new Conditional(HasPlayerTanuki, new CmdQ(new Command[]
    {
        new CameraFrameActors(50.0f, Util.FindPlayerTanuki),
        new Timer(0.8f),
        new SpeechBubble(Util.FindPlayerTanuki, AllResources.ISLAND_1_5SCNA_TANUKI_1),
        new SpeechBubble("Hero", AllResources.ISLAND_1_5SCNA_HERO_2),
        new SpeechBubble(Util.FindPlayerTanuki, AllResources.ISLAND_1_5SCNA_TANUKI_3),
        new CameraFrameActors(30.0f, "Hero"),
        new Timer(0.5f),
        new SpeechBubble("Hero", AllResources.ISLAND_1_5SCNA_HERO_4),
        new CameraFrameActors(30.0f, Util.FindPlayerTanuki),
        new SpeechBubble(Util.FindPlayerTanuki, AllResources.ISLAND_1_5SCNA_TANUKI_6),
        new SpeechBubble(Util.FindPlayerTanuki, AllResources.ISLAND_1_5SCNA_TANUKI_7),
        new SpeechBubble(Util.FindPlayerTanuki, AllResources.ISLAND_1_5SCNA_TANUKI_8),
        new CameraFrameActors(30.0f, "Hero"),
        new Timer(1.2f),
        new SpeechBubble("Hero", AllResources.ISLAND_1_5SCNA_HERO_9),
        new CameraFrameClear()
}));
// The allies walk to Exit while the scene fades to night, after which ModeLevelComplete is sent.
new CmdAll(new Command[]
{
    new MoveAlliesTo("Exit"),

    new CmdQ(new Command[]
    {
        new FadeToNight(),
        new SendMsg(Messages.ModeLevelComplete)
    })
});

AddBookmark();

        }
#endregion

        /// <summary>
        /// Returns the player's tanuki when FindPlayerTanuki finds one, otherwise GetSkully's
        /// result, which is null when the hero has no consumed skulls.
        /// </summary>
        public static Actor FindGuide()
        {
            Actor star = Util.FindPlayerTanuki();
            if (star != null)
            {
                return star;
            }

            return GetSkully();
        }

        void InitHeroTeleport()
        {
            // Does nothing if Hero is not a Unit or has no animation state machine; otherwise
            // advances that machine by 0.01 seconds.
            Unit unit = Actor.GetNamed("Hero") as Unit;
            if ((unit != null) && (unit.AnimSM != null))
            {
                unit.AnimSM.Update(0.01f);
            }
        }

        /// <summary>
        /// Returns false while either wait flag is set, so the end of a battle does not switch to
        /// script mode during a walk to an arrow trigger; returns true otherwise.
        /// </summary>
        public override bool BattleFinishedGotoScriptMode()
        {
            if (m_bScriptWaitingForEndTrigger)
            {
                return false;
            }
            if (m_bScriptWaitingForStage2Trigger)
            {
                return false;
            }

            return true;
        }

        public static Actor GetSkully()
        {
            // Null when there is no Unit named Hero, its ConsumedSkulls list is null, or the list
            // is empty; otherwise the first skull in the list is returned.
            Unit unit = Actor.GetNamed("Hero") as Unit;
            if ((unit == null) || (unit.ConsumedSkulls == null) || unit.ConsumedSkulls.Count < 1)
            {
                return null;
            }

            return unit.ConsumedSkulls[0];
        }

        void EatSkully()
        {
            // Nothing happens unless both named actors exist with the expected types.
            Skull skully = Actor.GetNamed("Skully") as Skull;
            Unit hero = Actor.GetNamed("Hero") as Unit;
            if ((skully != null) && (hero != null))
            {
                hero.AddSkull(skully, false);
            }
        }

        void HauntShrine()
        {
            // Both actors must exist with the expected types, or the haunt and its animation are
            // skipped.
            Shrine shrine = Actor.GetNamed("StartSummonShrine") as Shrine;
            Unit hero = Actor.GetNamed("Hero") as Unit;
            if ((shrine != null) && (hero != null))
            {
                shrine.StartHaunting(hero);
                hero.AnimSM.GoToState("haunt");
            }
        }

        /// <summary>
        /// Picks the speaker for the first-spawn tip in the order infantry, cavalry, archer; if
        /// there is no infantry or cavalry, FindPlayerArcher's result is returned as is.
        /// </summary>
        public static Actor FindSpawn()
        {
            Actor actor;

            actor = Util.FindPlayerInfantry();
            if (actor != null)
            {
                return actor;
            }
            actor = Util.FindPlayerCavalry();
            if (actor != null)
            {
                return actor;
            }
            return Util.FindPlayerArcher();
        }

        /// <summary>
        /// Returns the last entry of DeadUnits for the player at map position 1, or null when there
        /// is no such player or no dead units.
        /// </summary>
        public static Actor FindDeadEnemy()
        {
            UnitOwner enemy = Util.GetPlayerByMapPos(1);
            if (enemy != null)
            {
                if (enemy.DeadUnits.Count > 0)
                {
                    return enemy.DeadUnits[enemy.DeadUnits.Count - 1];
                }
            }

            return null;
        }

        void WaitForEnd()
        {
            // Called through CallFunc just before the second WaitForArmyDefeat.
            m_bScriptWaitingForEndTrigger = true;
        }

        void WaitForStage2()
        {
            m_bScriptWaitingForStage2Trigger = true;
        }

        /// <summary>
        /// Scans only the living units of the player at map position 0 and skips null entries; a
        /// missing player counts as having no tanuki.
        /// </summary>
        bool HasPlayerTanuki()
        {
            UnitOwner player = Util.GetPlayerByMapPos(0);
            if (player == null)
            {
                return false;
            }

            for (int i = 0; i < player.AliveUnits.Count; i++)
            {
                if ((player.AliveUnits[i] != null) && (player.AliveUnits[i].GetArchetype()) is UnitArchetype_TanukiMonk)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Registers three tips: the progress tip, a tanuki introduction that waits for
        /// WaitForTanuki, a first-spawn scene that waits for WaitForUnitSpawn, and a tanuki line
        /// when the player's general turns demon. Each scene is bracketed by SuspendBattle(false)
        /// and ContinueBattle(false). The demon scene is inside HasPlayerTanuki, because the tanuki
        /// is its only speaker; without one, nothing plays.
        /// </summary>
        void RegisterTanukiScene()
        {
            // tutorial comments
            TutorialTipManager.Instance.RegisterTip(new TT_Progress());

            // tanuki gets recruited
            TutorialTipManager.Instance.RegisterTip(new TT_WaitForCommand("Island1TanukiIntro", new WaitForTanuki(),
                new CmdQ(new Command[]
                {
                    new SuspendBattle(false),
                    new CameraFrameActors(20.0f, Util.FindPlayerTanuki),
                        
                    new SpeechBubble(Util.FindPlayerTanuki, AllResources.ISLAND_1_TANUKI_TANUKI_1),
                    new SpeechBubble(Util.FindPlayerTanuki, AllResources.ISLAND_1_TANUKI_TANUKI_2),

                    new CmdAll(new Command[]
                    {
                        new SpeechBubble(Util.FindPlayerTanuki, AllResources.ISLAND_1_TANUKI_TANUKI_3),
                        new PlayAnim(Util.FindPlayerTanuki, "Taunt", false, true, false),
                    }),  
                  
                    new SpeechBubble(Util.FindPlayerTanuki, AllResources.ISLAND_1_TANUKI_TANUKI_6),
                    new SpeechBubble(Util.FindPlayerTanuki, AllResources.ISLAND_1_TANUKI_TANUKI_7),

                    new CameraFrameActors(40.0f, "Hero"),
                
                    new Timer(0.3f),
                    new SpeechBubble("Hero", AllResources.ISLAND_1_TANUKI_HERO_8),
                    new SpeechBubble("Hero", AllResources.ISLAND_1_4SCNA_HERO_3),
                    new CameraFrameActors(40.0f, Util.FindPlayerTanuki),
                  
                    new Timer(0.3f),
                    new SpeechBubble(Util.FindPlayerTanuki, AllResources.ISLAND_1_TANUKI_TANUKI_10),
                    new SpeechBubble(Util.FindPlayerTanuki, AllResources.ISLAND_1_TANUKI_TANUKI_11),
                    new Conditional(IsYokoNotDemon, new CmdQ(new Command[]
                    {
                        new SpeechBubble(Util.FindPlayerTanuki, AllResources.ISLAND_1_TANUKI_TANUKI_12),
                        new SpeechBubble(Util.FindPlayerTanuki, AllResources.ISLAND_1_TANUKI_TANUKI_13),
                    })),

                    new CameraFrameClear(),
                    new ContinueBattle(false)
                })));

            // first spawn
            TutorialTipManager.Instance.RegisterTip(new TT_WaitForCommand("IslandFirstSpawn", new WaitForUnitSpawn(),
                new CmdQ(new Command[]
                {
                    new SuspendBattle(false),
                    new CameraFrameActors(18.0f, Util.FindPlayerGeneral, FindSpawn),
                        
                    new SpeechBubble(FindSpawn, AllResources.ISLAND_1_3SCNA_SPAWN_1),
                    new SpeechBubble(FindSpawn, AllResources.ISLAND_1_3SCNA_SPAWN_2),
                    new SpeechBubble(FindSpawn, AllResources.ISLAND_1_3SCNA_SPAWN_3),

                    new CameraFrameClear(),
                    new ContinueBattle(false)
                })));

            // yoko turns into demon
            TutorialTipManager.Instance.RegisterTip(new TT_WaitForCommand("YokoDemon", new WaitForDemon(0, Util.FindPlayerGeneral),
                new Conditional(HasPlayerTanuki, new CmdQ(new Command[]
                {
                    new SuspendBattle(false),
                    new CameraFrameActors(30.0f, Util.FindPlayerTanuki),
                    
                    new Timer(0.3f),
                    new SpeechBubble(Util.FindPlayerTanuki, AllResources.ISLAND_1_DEMON_TANUKI_1),

                    new CameraFrameClear(),
                    new ContinueBattle(false)
                }))));
        }

        bool IsYokoNotDemon()
        {
            Unit yoko = Actor.GetNamed("Hero") as Unit;
            return (yoko == null) || (yoko.NumSkulls < Unit.DEMON_SKULLS);
        }

        public static void EnableEndTrigger()
        {
            EnableTriggerArea("EndTrigger");
        }

        public static void EnableStage2Trigger()
        {
            EnableTriggerArea("Stage2Trigger");
        }

        /// <summary>
        /// An instance method, unlike the enable helpers, because it also clears an instance flag.
        /// </summary>
        public void DisableStage2Trigger()
        {
            m_bScriptWaitingForStage2Trigger = false;
            UnitTriggerArea trigger = Actor.GetNamed("Stage2Trigger") as UnitTriggerArea;
            if (trigger != null)
            {
                trigger.TriggerEnabled = false;
            }
        }

        /// <summary>
        /// The trigger is enabled and updated once with a fresh GameTime while
        /// EnterMessageToTrigger is null, so this first update cannot send the enter message; the
        /// saved message is put back afterwards. Does nothing if no UnitTriggerArea has that name.
        /// </summary>
        public static void EnableTriggerArea(string name)
        {
            UnitTriggerArea trigger = Actor.GetNamed(name) as UnitTriggerArea;
            if (trigger != null)
            {
                // set true, to wait for hero's return! (see TT_EnterTrigger.Start/.Stop)
                trigger.TriggerEnabled = true;

                string tmpMsg = trigger.EnterMessageToTrigger;
                trigger.EnterMessageToTrigger = null;

                // make sure trigger is fully initialized
                trigger.Update(new GameTime());
                trigger.EnterMessageToTrigger = tmpMsg;
            }
        }



        // tools!
        public class WaitForUnitSpawn : Command
        {
            /// <summary>
            /// Complete once the player at map position 0 has any living archer, infantry or
            /// cavalry unit, which the first-spawn tip waits for.
            /// </summary>
            public override bool IsComplete()
            {
                UnitOwner player = Util.GetPlayerByMapPos(0);
                if (player != null)
                {
                    for (int i = 0; i < player.AliveUnits.Count; i++)
                    {
                        if (player.AliveUnits[i] != null)
                        {
                            if (((player.AliveUnits[i].GetArchetype()) is UnitArchetype_Archer) ||
                                ((player.AliveUnits[i].GetArchetype()) is UnitArchetype_Infantry) ||
                                ((player.AliveUnits[i].GetArchetype()) is UnitArchetype_Cavalry))
                            {
                                return true;
                            }
                        }
                    }
                }

                return false;
            }
        }
    }

    public class WaitForTanuki : Command
    {
        /// <summary>
        /// Not complete until the player has a Tanuki Monk and the turn sequencer is past the start
        /// of a turn, so the intro scene does not play during turn start.
        /// </summary>
        public override bool IsComplete()
        {
            if (Util.FindPlayerTanuki() == null)
                return false;

            // has Tanuki Monk, be done waiting once battle starts
            if (DelegateSequencer.IsInStartTurn())
                return false;

            return true;
        }
    }


    /// <summary>
    /// Tip that, when it starts with a selected actor, frames that actor at zoom 12 and restores
    /// the earlier zoom when it stops.
    /// </summary>
    class TT_Progress : TBSTutorialTip
    {
        /// <summary>
        /// Holds a meaningful value only when Start saw a selected actor; Stop reads it only in
        /// that case.
        /// </summary>
        float m_oldCamZoom;

        public TT_Progress()
            : base()
        {
            AddText(AllResources.TT_PROGRESS1);
        }

        public override void Start()
        {
            // The base Start runs first so m_selActor is read after it.
            base.Start();

            // zoom to selected actor
            if (m_selActor != null)
            {
                m_oldCamZoom = World.Instance.Camera.ZoomLevel;
                World.Instance.Camera.Frame(m_selActor.BoundingBox, 12.0f);
            }
        }

        public override void Stop()
        {
            if (m_selActor != null)
            {
                // The camera is restored before base.Stop, and only when there is a selected
                // actor, the same condition under which Start saved the zoom.
                World.Instance.Camera.ClearTargetPosition();
                World.Instance.Camera.ClearOffset();
                World.Instance.Camera.ZoomLevel = m_oldCamZoom;
            }

            base.Stop();
        }

    }
}
