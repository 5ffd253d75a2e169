/*
 * Scripts the third beach level, with the constructor laying out the whole level as script
 * commands in the order they are written. The sequence runs an opening dialog, then a first battle
 * against five archers whose movement is released over later rounds. A reinforcement scene with
 * Kurokawa follows, then a kill-all battle, and a fade to night that ends the level. The private
 * Find helpers choose which player unit speaks or is framed, and most fall back to
 * FindAnyUnitButGeneral when the preferred unit type is gone. The TTGroup methods and
 * RegisterPotionScene register tutorial tips at fixed points through CallFunc, and Exit
 * unregisters the level-script tip category.
 */
using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Input;
using AngelXNA.Level;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using TBS.ScriptCommands;
using static TBS.ScriptCommands.Util;
using TBS.Properties;
using AngelXNA.UI;
using AngelXNA.Infrastructure;
 
 

namespace TBS
{
    public class Script_Beach3 : MapScript
    {        
        /// <summary>
        /// Every enemy on this map gets the Kurokawa color; mapPos is ignored.
        /// </summary>
        public override UnitArchetype.TeamColor GetEnemyColor(int mapPos)
        {
            return UnitArchetype.TeamColor.Kurokawa;
        }

        /// <summary>
        /// Order matters throughout: each dialog block sits between a SuspendBattle and a
        /// ContinueBattle, and each battle phase is bracketed by CreateBoundaries and
        /// DestroyBoundaries. Moving a line changes when it runs relative to its neighbours.
        /// </summary>
        public Script_Beach3()
        {
            //-----
            // General Setup

            new TriggerFadeFromBlack(1.0f);
            new UseCamera("MainCamera1", -1);
            // Eat-skull stays off for map position 1 through the first battle and is switched on
            // again just before the second battle starts.
            new EatSkullAvailable(1, false);
            new SetGeneralOneSword(0, true);
            // The potion scene is registered at the very start, so it can fire whenever either
            // item is discovered, not at one fixed point in the script.
            new CallFunc(RegisterPotionScene);
            new AwakenGeneral(0, Unit.AwakenPurpose.NOT_AVAILABLE);

            new DevCommentary("Commentary_Beach_3");
            new MoveUnitsToStartPositions(new Vector2(25, 0));
            new Timer(1.0f);

            //-----
            // Dialog at start
            new SpeechBubble("Hero", Properties.AllResources.BEACH_3_1_HERO_ARMY);

            new SpeechBubble("Infantry", Properties.AllResources.BEACH_3_1_CAVALRY_SHRINE);

            // The move to the shrine close-up camera is grouped with the cavalry line, so the shot
            // changes around that line rather than before it.
            new CmdAll(
                new UseCamera("ShrineCloseUpCamera", .75f),
                new SpeechBubble("Cavalry", Properties.AllResources.BEACH_3_1_CAVALRY_HAUNT)
                );

            new UseCamera("RiceCloseUpCamera", 1f);

            new SpeechBubble("Cavalry", Properties.AllResources.BEACH_3_1_CAVALRY_SUMMON);

            new SpeechBubble("Infantry", Properties.AllResources.BEACH_3_1_INFANTRY_HAUNT);

            // The return to MainCamera1 is grouped with a CmdQ, so the two closing lines play one
            // after the other within that group.
            new CmdAll(
                new UseCamera("MainCamera1", .5f),
                new CmdQ(
                    new SpeechBubble("Infantry", Properties.AllResources.BEACH_3_1_INFANTRY_RICE),
                    new SpeechBubble("Cavalry", Properties.AllResources.BEACH_3_1_CAVALRY_NO)
                    )
                );


            //------
            // Register TutorialTips
            new CallFunc(TTGroup_Rice);

            //-----
            // Stop enemies until player decides to haunt rice paddy
            new AIObjectiveMoveEnable("EnemyArcher1", false);
            // The five archers are held in place here and released in two groups after the first
            // battle is under way.
            new AIObjectiveMoveEnable("EnemyArcher2", false);
            new AIObjectiveMoveEnable("EnemyArcher3", false);
            new AIObjectiveMoveEnable("EnemyArcher4", false);
            new AIObjectiveMoveEnable("EnemyArcher5", false);


            // Haunting is off for map position 1 during this fight and is only switched back on by
            // HauntAvailable(1, true) after the battle finishes.
            new HauntAvailable(1, false);
            new StartBattle();
            new CreateBoundaries();
            // Bookmarks are added at three points in the sequence: here, after the first battle
            // ends, and after the closing fade is queued.
            AddBookmark();

            // The first turn plays without interruption; the archer dialog only starts once an
            // EndTurn message arrives.
            new WaitForMsg(Messages.EndTurn);

            new SuspendBattle();

            // The framing starts with two archers and then widens to include Infantry, so the
            // reply is shown next to the archers it answers.
            new CameraFrameActors(12f, new string[] { "EnemyArcher1", "EnemyArcher2" });
            new Timer(.75f);
            new SpeechBubble("EnemyArcher2", Properties.AllResources.BEACH_3_1_ENEMY_TRAP);
            new CameraFrameActors(12f, new string[] { "EnemyArcher1", "EnemyArcher2", "Infantry" });
            new Timer(.75f);
            // This is the only bubble in the script created with SCRIPTBLOCKING.
            new SpeechBubble("Infantry", Properties.AllResources.BEACH_3_1_INFANTRY_BAMBOO, SpeechBubble.BubbleType.SCRIPTBLOCKING);
            new CameraFrameClear();

            // TTGroup_Shrine first unregisters category 0, so it must run after TTGroup_Rice. The
            // two rice tips that were moved to category 1 stay registered.
            new CallFunc(TTGroup_Shrine);
            new ContinueBattle();
            new CreateBoundaries();

            // The archers are released in two waves, each after another StartRound message:
            // archers 1, 4 and 2 first, then archers 3 and 5.
            new WaitForMsg(Messages.StartRound, 1);
            new AIObjectiveMoveEnable("EnemyArcher1", true);
            new AIObjectiveMoveEnable("EnemyArcher4", true);
            new AIObjectiveMoveEnable("EnemyArcher2", true);
            new WaitForMsg(Messages.StartRound, 1);
            new AIObjectiveMoveEnable("EnemyArcher3", true);
            new AIObjectiveMoveEnable("EnemyArcher5", true);

            new WaitForPlayerTurnAndEnemySkull();

            // talk about how haunting saved these guys
            new SuspendBattle();
            new SpeechBubble("Hero", Properties.AllResources.BEACH_3_1SCNA_HERO_1);
            new ContinueBattle();
            new WaitForBattleFinished();
            // Once the first battle is over, ModeScriptOnly is sent, boundaries are removed and
            // haunting is re-enabled before the reinforcement scene begins.
            new SendMsg(Messages.ModeScriptOnly);
            AddBookmark();
            new DestroyBoundaries();
            new HauntAvailable(1, true);



            //-----
            // Kurokawa appears
            new SpawnMsg(1, "enemy_set1");
            // AwakenGeneral is called for map position 1 right after its spawn.
            new AwakenGeneral(1, Unit.AwakenPurpose.NOT_AVAILABLE);

            // The reinforcement camera starts at once, and after a 0.5 timer the four spawned
            // enemies and Kurokawa all move to their points as one group.
            new CmdAll(
                new UseCamera("ReinforcementsCam", .75f),
                new CmdQ(
                    new Timer(.5f),
                    new CmdAll(
                        new MoveTo("SpawnEnemy1", "MoveToPoint1", false, 1.2f, true, true),
                        new MoveTo("SpawnEnemy2", "MoveToPoint2", false, 1.2f, true, true),
                        new MoveTo("SpawnEnemy3", "MoveToPoint3", false, 1.2f, true, true),
                        new MoveTo("SpawnEnemy4", "MoveToPoint4", false, 1.2f, true, true),
                        new MoveTo("Kurokawa", "KurokawaEnter", false, 1.2f, true, true)
                        )
                    )
                );

            new SpeechScene("BEACH_3_2SCNA");

            // Kurokawa walks off and is removed, so it is absent from the rest of the level.
            new MoveTo("Kurokawa", "KurokawaLeave", false);
            new RemoveActor("Kurokawa");


            new SpeechBubble("SpawnEnemy2", Properties.AllResources.BEACH_3_2_SPAWNENEMY2_GROSS);

            // reset camera and look at hero
            new UseCamera("MainCamera1", -1, false);
            // The actors are passed as FindActor wrappers around the finder methods rather than
            // looked up here, so who gets framed depends on which units are alive at that point.
            new CameraFrameActors(25f, new FindActor(FindPlayerGeneral), new FindActor(FindAnyUnitButGeneral));
            new Timer(1);
            new SpeechBubble("Hero", Properties.AllResources.BEACH_3_2B_HERO_1);

            // The archer speaks if there is one, otherwise infantry, otherwise any unit other than
            // the general.
            new SpeechBubble(new FindActor(FindPlayerArcherInfantryAny), Properties.AllResources.BEACH_3_2B_INFANTRY_2);

            new SpeechScene("BEACH_3_2SCNC");

            new SpeechBubble(new FindActor(FindPlayerCavalryAny), Properties.AllResources.BEACH_3_2D_INFANTRY_1);
            new CameraFrameClear();

            // battle start
            new EatSkullAvailable(1, true);
            // Eat-skull for map position 1 is turned on again for the second battle.
            new Timer(.3f);
            new StartBattle();
            new SetMissionText(Properties.AllResources.MISSION_KILLALL);
            new CreateBoundaries();
            new WaitForMsg(Messages.StartTurn);

            // The shrine dialog waits until no tutorial tip is active, so it cannot open while a
            // tip is still on screen.
            new WaitForNoTips();
            new SuspendBattle();

            // haunt shrine
            new SpeechBubble(new FindActor(FindPlayerArcherInfantryAny), Properties.AllResources.BEACH_3_2_INFANTRY_NEWFORCE);
            new CmdAll(
                new UseCamera("ShrineCloseUpCamera", .5f),
                new SpeechBubble(new FindActor(FindPlayerCavalryAny), Properties.AllResources.BEACH_3_2_INFANTRY_USESHRINE)
                );

            new UseCamera("MainCamera1", .5f);

            // TTGroup_Shrine2 decides which tips to add from the rice and shrine state at the
            // moment this command runs.
            new CallFunc(TTGroup_Shrine2);
            new ContinueBattle();
            new WaitForBattleFinished();
            new SendMsg(Messages.ModeScriptOnly);
            new DestroyBoundaries();

            // go fade to night
            new SpeechBubble("Hero", Properties.AllResources.BEACH_3_2_HERO_ONWARD);
            // The allies move while the fade plays, and ModeLevelComplete is sent only after
            // FadeToNight finishes inside the CmdQ.
            new CmdAll(
                new MoveAlliesTo("EndGameHeroMoveToPoint1"),
                new CmdQ(
                    new FadeToNight(),
                    new SendMsg(Messages.ModeLevelComplete)
                    )
                );
            AddBookmark();
        }

        public override void Exit(bool bIsLevelExiting)
        {
            base.Exit(bIsLevelExiting);
            // This drops the potion-scene tip, which was registered under CATEGORY_LEVEL_SCRIPT.
            TutorialTipManager.Instance.UnRegisterCategory(TutorialTipManager.CATEGORY_LEVEL_SCRIPT);
        }

        /// <summary>
        /// Checks archer first, then infantry, then any unit other than the general.
        /// </summary>
        AngelXNA.Actors.Actor FindPlayerArcherInfantryAny()
        {
            AngelXNA.Actors.Actor actor = FindPlayerArcher();
            if (actor != null)
                return actor;

            actor = FindPlayerInfantry();
            if (actor != null)
                return actor;

            return FindAnyUnitButGeneral();
        }

        AngelXNA.Actors.Actor FindPlayerInfantryAny()
        {
            AngelXNA.Actors.Actor actor = FindPlayerInfantry();
            if (actor != null)
                return actor;

            return FindAnyUnitButGeneral();
        }

        AngelXNA.Actors.Actor FindPlayerCavalryAny()
        {
            AngelXNA.Actors.Actor actor = FindPlayerCavalry();
            if (actor != null)
                return actor;

            return FindAnyUnitButGeneral();
        }

        /// <summary>
        /// Returns the first cavalry among the alive units of map position 0 that is not currently
        /// selected, or otherwise falls back to any unit other than the general.
        /// </summary>
        AngelXNA.Actors.Actor FindPlayerCavalryAnyButSelected()
        {
            UnitOwner owner = Util.GetPlayerByMapPos(0);
            for (int i=0; i<owner.AliveUnits.Count; ++i)
            {
                if (owner.AliveUnits[i].GetArchetype() is UnitArchetype_Cavalry &&
                    !owner.AliveUnits[i].IsSelected)
                    return owner.AliveUnits[i];
            }

            return FindAnyUnitButGeneral();
        }

        bool PlayerHasArcher()
        {
            return Util.FindPlayerArcher() != null;
        }

        /// <summary>
        /// UnitItem2 is checked before UnitItem1, so UnitItem2 wins if both are discovered; the
        /// method returns null if neither is discovered.
        /// </summary>
        AngelXNA.Actors.Actor FindDiscoveredItem()
        {
            UnitItem item = AngelXNA.Actors.Actor.GetNamed("UnitItem2") as UnitItem;
            if (item != null && item.IsDiscovered)
                return item;
            
            item = AngelXNA.Actors.Actor.GetNamed("UnitItem1") as UnitItem;
            if (item != null && item.IsDiscovered)
                return item;

            return null;
        }

        /// <summary>
        /// The tip waits on a CmdAny of the two discovery waits, so it fires on whichever item is
        /// found first. Its scene suspends the battle, frames the item and speakers, plays the
        /// lines, resumes, and only then registers the item tips. The three archer lines play only
        /// when PlayerHasArcher is true.
        /// </summary>
        void RegisterPotionScene()
        {
            const string TIP_POTION_SCENE = "Beach3_Potion_Scene";
            CmdAny discovered = new CmdAny(
                new WaitForItemDiscovered("UnitItem1"),
                new WaitForItemDiscovered("UnitItem2")
                );
            TutorialTip potionScene = new TT_WaitForCommand(TIP_POTION_SCENE,
                discovered,
                new CmdQ(
                    new SuspendBattle(false),
                    new Timer(.5f),
                    new CameraFrameActors(20f, new FindActor(FindDiscoveredItem), new FindActor(FindPlayerInfantryAny), new FindActor(FindPlayerCavalryAnyButSelected), new FindActor(Util.FindPlayerArcher)),
                    new SpeechBubble(new FindActor(FindPlayerInfantryAny), Properties.AllResources.BEACH_3_SCNPOTION_INFANTRY_1),
                    new SpeechBubble(new FindActor(FindPlayerCavalryAnyButSelected), Properties.AllResources.BEACH_3_SCNPOTION_CAVALRY_2),
                    new Conditional(
                        PlayerHasArcher,
                        new CmdQ(
                            new SpeechBubble(new FindActor(Util.FindPlayerArcher), Properties.AllResources.BEACH_3_SCNPOTION_ARCHER_3),
                            new SpeechBubble(new FindActor(Util.FindPlayerArcher), Properties.AllResources.BEACH_3_SCNPOTION_ARCHER_4),
                            new SpeechBubble(new FindActor(FindPlayerInfantryAny), Properties.AllResources.BEACH_3_SCNPOTION_INFANTRY_5)
                            )
                        ),
                    new CameraFrameClear(),
                    new ContinueBattle(false),
                    new CallFunc(TTGroup_Item)
                    )
                );

                // The category set here is the one Exit unregisters.
                potionScene.Category = TutorialTipManager.CATEGORY_LEVEL_SCRIPT;
                TutorialTipManager.Instance.RegisterTip(potionScene);

        }


        /// <summary>
        /// This is only called at the end of the potion scene, so these tips appear after an item
        /// has been found.
        /// </summary>
        void TTGroup_Item()
        {
            TutorialTipManager.Instance.RegisterTip(new TT_ItemDiscovered());
            TutorialTipManager.Instance.RegisterTip(new TT_ItemDrink());
        }

        void TTGroup_Rice()
        {
            TutorialTipManager.Instance.RegisterTip(new TT_ShowRicePaddy());
            TutorialTipManager.Instance.RegisterTip(new TT_HauntRicePaddy());
            TutorialTipManager.Instance.RegisterTip(new TT_HauntCounterAttack());

            // Setting category 1 on this tip and the wall tip keeps them out of the
            // UnRegisterCategory(0) call in TTGroup_Shrine.
            TT_Demon tipDemon = new TT_Demon();
            tipDemon.Category = 1;
            TutorialTipManager.Instance.RegisterTip(tipDemon);

            TT_WallPreventsKnockback tipWall = new TT_WallPreventsKnockback();
            tipWall.Category = 1;
            TutorialTipManager.Instance.RegisterTip(tipWall);

        }

        void TTGroup_Shrine()
        {
            TutorialTipManager.Instance.UnRegisterCategory(0);

            TutorialTipManager.Instance.RegisterTip(new TT_RicePaddyHaunted1());
            TutorialTipManager.Instance.RegisterTip(new TT_RicePaddyHaunted2());


            TBSTutorialTip ttShrine = new TT_ShrineHaunted();
            TutorialTipManager.Instance.RegisterTip(ttShrine);

            TBSTutorialTip ttUnitSpawn = new TT_UnitSpawn();
            // TT_UnitSpawn is registered with the shrine tip as its prerequisite.
            ttUnitSpawn.AddPreRequisite(ttShrine);
            TutorialTipManager.Instance.RegisterTip(ttUnitSpawn);
        }

        /// <summary>
        /// When the player has under 100 rice, this counts rice paddies whose TurnsLeft still
        /// equals MAX_TURNS and adds the haunt-more tip only if more than one is found. For
        /// example, two such paddies register it and one does not. The shrine reminder is added if
        /// SummonShrine1 is not owned by the player's team. TT_BuyUnits is added in every case,
        /// even when player is null.
        /// </summary>
        void TTGroup_Shrine2()
        {
            UnitOwner player = Util.GetPlayerByMapPos(0);

            if (player != null)
            {
                if (player.Rice < 100)
                {
                    int uhNotHaunted = 0;
                    TerritoryMap map = Map.Instance.CurrentPage as TerritoryMap;
                    if (map != null)
                    {
                        for (int i = 0; i < map.AllBuildings.Count; ++i)
                        {
                            if (map.AllBuildings[i] is RicePaddy && ((RicePaddy)map.AllBuildings[i]).TurnsLeft == RicePaddy.MAX_TURNS)
                                ++uhNotHaunted;
                        }
                    }
                    if (uhNotHaunted > 1)
                        TutorialTipManager.Instance.RegisterTip(new TT_HauntMoreRicePaddies());
                }
                Building shrine = AngelXNA.Actors.Actor.GetNamed("SummonShrine1") as Building;
                if (player != null && shrine != null && shrine.OwningTeam != player.TeamColor)
                    TutorialTipManager.Instance.RegisterTip(new TT_HauntShrineReminder());
            }


            TutorialTipManager.Instance.RegisterTip(new TT_BuyUnits());


            
        }


        void TTGroup_Clear()
        {
            // This clears every registered tip, not just one category.
            TutorialTipManager.Instance.UnRegisterAll();
        }


   
        /// <summary>
        /// The command completes as soon as no tutorial tip is active; the script uses it to hold
        /// the shrine dialog in the second battle.
        /// </summary>
        public class WaitForNoTips : Command
        {
            public override bool IsComplete()
            {
                return !TutorialTipManager.Instance.IsTipActive();
            }
        }
    }
}
