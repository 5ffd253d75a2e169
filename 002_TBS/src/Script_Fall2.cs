/*
 * Runs a scripted battle level: an intro cutscene places units and plays dialogue, the battle
 * starts, and once it finishes the allies walk to an exit and the level completes. During the
 * battle, Update draws random one-shot dialogue scenes from a pool and hands them to the tutorial
 * tip manager on map position 1's turn, spacing them by rounds and by orders remaining. Two shrine
 * scenes are registered with the tip manager during the intro. One becomes eligible when a player
 * unit occupies a cleansing shrine. The other listens for shrine damage to an AI unit and becomes
 * eligible once a hit is recorded. Each of these scene queues is removed from the default script
 * right after it is built, so it runs only through the tip manager.
 */
using System;
using System.Collections.Generic;
using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.Messaging;
using AngelXNA.UI;
using Microsoft.Xna.Framework;
using TBS;
using TBS.ScriptCommands;
using Util = TBS.ScriptCommands.Util;

namespace TBS {

    public class Script_Fall2 : MapScript {

        /// <summary>
        /// Round of the last queued mini-scene. The -1 set in Enter lets the first one fire once
        /// RoundNum reaches 2, and each later one needs three more rounds: a quip in round 5 allows
        /// the next in round 8.
        /// </summary>
        int m_lastQuipRound;
        /// <summary>
        /// A mini-scene fires only when the orders remaining drop below this value. It starts at 4,
        /// so the first fires with 3 or fewer orders left, and it is re-rolled with RandomInt(2, 5)
        /// after each quip.
        /// </summary>
        int m_quipOnOrdersLeft;

        // ---------------------------------------------------------------------
        public override UnitArchetype.TeamColor GetEnemyColor( int mapPos ) {
            // The same colour is returned for every map position; mapPos is not used.
            return UnitArchetype.TeamColor.Yellow;
        }

        // ---------------------------------------------------------------------
        public override void Enter() {
            base.Enter();
            // Quip pacing is set here rather than in the constructor, so it restarts each time the
            // script is entered.
            m_lastQuipRound    = -1;
            m_quipOnOrdersLeft = 4;
        }

        /// <summary>
        /// Full pool of mini-scene queues built in the constructor. m_miniScenes is the working
        /// copy that Update draws from and shrinks, and RegisterMiniScenes refills it from this
        /// list.
        /// </summary>
        List<CmdQ> m_allMiniScenes = new List<CmdQ>(8);
        List<CmdQ> m_miniScenes    = new List<CmdQ>(8);

        // ---------------------------------------------------------------------
        public Script_Fall2() {

            // Each statement that creates a command adds a step to the level's script, and the
            // steps run in creation order.
            new UseCamera( "MainCamera", -1.0f );
            new SetActorVisible("FallGod", false);
            new TriggerFadeFromBlack(2.0f);

            new DevCommentary("Commentary_Fall_2");

            // Position the hero and enemies on the map
            new CmdAll(
                new MoveUnitsToStartPositions( new Vector2(0f, -22f), "Hero" ),
                new MoveUnitsToStartPositions( new Vector2(15f, 3f),  "Cav1", "Arch1", "Unit1", "Unit18" ),
                new MoveUnitsToStartPositions( new Vector2(-5f, -15f),"Inf1", "Cav2", "Unit6", "Unit20" )
            );

            new Timer(1.0f);
            new SpeechBubble("Cav1", Properties.AllResources.FALL_2_1_CAV1_SHORTCUT);
            new CameraFrameActors(10.0f, "Cav2", "CleansingShrine4");
            new SpeechBubble("Cav2", Properties.AllResources.FALL_2_1_INF1_LIONS);
            new CameraFrameActors(15.0f, "Hero", "Cav2", "CleansingShrine4");
            new SpeechBubble("Hero", Properties.AllResources.FALL_2_1_HERO_EYE);
            new SpeechBubble("Inf1", Properties.AllResources.FALL_2_1_INF1_TRANSFORM);
            new CameraFrameClear();

            new UseCamera("MainCamera", 0.75f);
            new SpeechBubble("Arch1", Properties.AllResources.FALL_2_1_ARCH1_TEST);
            // The shrine scenes are registered at this point, before StartBattle, so they are in
            // place once fighting begins.
            new CallFunc(RegisterCleansingShrineScenes);

            // Open up the map
            new CreateBoundaries();
            new StartBattle();

            // Set the mission text
            new SetMissionText( Properties.AllResources.MISSION_KILLALL );

            // set up mini scenes
            m_allMiniScenes.Add( new CmdQ(
                new SuspendBattle(false),
                new SpeechBubble( new Util.FindActor(Util.GetOrderedUnit), Properties.AllResources.FALL_2_2_ENEMY_1),
                new ContinueBattle(false)));

            m_allMiniScenes.Add( new CmdQ(
                new SuspendBattle(false),
                new SpeechBubble( new Util.FindActor(Util.GetOrderedUnit),   Properties.AllResources.FALL_2_2_ENEMY_2),
                new SpeechBubble( new Util.FindActor(GetRandomPlayerUnit),   Properties.AllResources.FALL_2_2_ALLY_3),
                new ContinueBattle(false)));

            m_allMiniScenes.Add( new CmdQ(
                new SuspendBattle(false),
                new SpeechBubble( new Util.FindActor(Util.GetOrderedUnit), Properties.AllResources.FALL_2_3_ENEMY_1),
                new ContinueBattle(false)));

            m_allMiniScenes.Add( new CmdQ(
                new SuspendBattle(false),
                new SpeechBubble( new Util.FindActor(Util.GetOrderedUnit),   Properties.AllResources.FALL_2_3_ENEMY_2),
                new SpeechBubble( new Util.FindActor(GetRandomPlayerUnit),   Properties.AllResources.FALL_2_3_ALLY_3) ,
                new ContinueBattle(false)));

            m_allMiniScenes.Add( new CmdQ(
                new SuspendBattle(false),
                new SpeechBubble( new Util.FindActor(Util.GetOrderedUnit),   Properties.AllResources.FALL_2_5_ENEMY_1),
                new SpeechBubble( new Util.FindActor(GetRandomPlayerUnit),   Properties.AllResources.FALL_2_5_ALLY_2) ,
                new ContinueBattle(false)));

            m_allMiniScenes.Add( new CmdQ(
                new SuspendBattle(false),
                new SpeechBubble( new Util.FindActor(Util.GetOrderedUnit),   Properties.AllResources.FALL_2_6_ENEMY_1),
                new SpeechBubble( new Util.FindActor(GetRandomPlayerUnit),   Properties.AllResources.FALL_2_6_ALLY_2) ,
                new ContinueBattle(false)));

            m_allMiniScenes.Add( new CmdQ(
                new SuspendBattle(false),
                new SpeechBubble( new Util.FindActor(Util.GetOrderedUnit),   Properties.AllResources.FALL_2_7_ENEMY_1),
                new SpeechBubble( new Util.FindActor(GetRandomPlayerUnit),   Properties.AllResources.FALL_2_7_ALLY_2) ,
                new ContinueBattle(false)));

            // The seven mini-scene queues above were created like the other commands. Removing
            // that many from the end of the default script keeps them out of the main sequence, so
            // they run only when Update hands one to a tip.
            MapScript.s_internalDefaultScript.internalRemoveLast(m_allMiniScenes.Count);
            // The working pool is filled only at this step, after StartBattle. Until then Update
            // sees an empty list and queues nothing.
            new CallFunc(RegisterMiniScenes);
            new WaitForBattleFinished();
            AddBookmark();

            new SendMsg(Messages.ModeScriptOnly);
            // Detaches the camera from any followed actor before the exit pan that follows.
            new CallFunc( ClearCameraFollow );

            new CmdAll(
                new UseCamera("MainCamera", 2f),
                new MoveAlliesTo("MoveToExit"),
                new CmdQ( // make squad disappear at end of level
                    new Timer(1f),
                    new FadeToNight(),
                    new SendMsg(Messages.ModeLevelComplete)));
            AddBookmark();
        }


        private void ClearCameraFollow() {
            World.Instance.Camera.SetFollowActor( null, Vector2.Zero, true );
        }

        private void RegisterCleansingShrineScenes() {
            TutorialTipManager.Instance.RegisterTip( new CleansingShrineHauntAttempt() );
            TutorialTipManager.Instance.RegisterTip( new WaitForCleansingShrineDamageAndDoScene() );
        }

        // used for the mini-scenes - get random units - try to avoid the general or the crow
        private Actor GetRandomEnemyUnit() {
            return GetRandomUnit( 1 );
        }

        private Actor GetRandomPlayerUnit() {
            return GetRandomUnit( 0 );
        }

        /// <summary>
        /// Starts at a random index and walks all alive units once, wrapping around. It returns the
        /// first unit that is neither Shogun nor CrowMonk. With 4 units and initIndex 2, it checks
        /// indices 2, 3, 0 and 1. If every unit is excluded, it returns null.
        /// </summary>
        private Actor GetRandomUnit( int mapPos ) {
            UnitOwner owner = Util.GetPlayerByMapPos( mapPos );
            // An owner with one alive unit or none yields null, so a lone unit is never picked.
            if (owner != null  &&  owner.AliveUnits.Count > 1) {
                int totalUnits  = owner.AliveUnits.Count;
                int initIndex   = AngelXNA.Util.MathUtil.RandomInt(0, totalUnits);

                for (int i=0; i < totalUnits; ++i) {
                    Unit unit = owner.AliveUnits[(initIndex + i) % totalUnits];
                    UnitArchetype arch = unit.GetArchetype();
                    if (!(arch is UnitArchetype_Shogun)  &&  !(arch is UnitArchetype_CrowMonk)) {
                        return unit;
                    }
                }
            }
            return null;
        }

        private void RegisterMiniScenes() {
            // Clearing first means a repeated call restores the whole pool without duplicates.
            m_miniScenes.Clear();
            m_miniScenes.AddRange( m_allMiniScenes );
        }

        public override void Update(float dt) {
            base.Update( dt );

            ScreenPlayLevel screenPlay = World.Instance.GameManager.GetCurrentScreen() as ScreenPlayLevel;
            // Gates on a non-empty pool and a ScreenPlayLevel screen. It also requires the current
            // player to be map position 1, the position GetRandomEnemyUnit draws from, and at
            // least three rounds since the last quip.
            if (m_miniScenes.Count > 0  &&  screenPlay != null  &&  screenPlay.GetCurrentPlayer().MapPlacement == 1  &&  m_lastQuipRound + 2 < screenPlay.RoundNum) {
                Unit unit = screenPlay.GetSelectedUnit();
                // The selected unit must be idle and selected, and orders remaining must have
                // dropped below the rolled threshold.
                if (screenPlay.OrdersRemaining < m_quipOnOrdersLeft  &&  unit != null  &&  unit.IsSelected  &&  !unit.IsExecutingOrder) {

                    // this quip can't be when we are going to perform a gust (Crow) or a spirit path (Shogun)
                    if (unit.GetArchetype() is UnitArchetype_CrowMonk  ||  unit.GetArchetype() is UnitArchetype_Shogun) {
                        // Returning here leaves the pacing fields untouched, so the check repeats
                        // on later frames until a different unit is selected.
                        return;
                    }

                    int randomIndex = AngelXNA.Util.MathUtil.RandomInt(0, m_miniScenes.Count);
                    CmdQ command = m_miniScenes[randomIndex];
                    // Removing the pick means each scene plays at most once per refill of the
                    // pool.
                    m_miniScenes.RemoveAt(randomIndex);
                    // The scene is not run directly; wrapping it in a tip hands its timing to
                    // TutorialTipManager.
                    TutorialTipManager.Instance.RegisterTip( new TT_CommandWrapperAnyTurn(command, false) );

                    m_lastQuipRound    = screenPlay.RoundNum;
                    // The round and threshold are only updated after a scene is queued, so failed
                    // checks never delay the next quip.
                    m_quipOnOrdersLeft = AngelXNA.Util.MathUtil.RandomInt(2, 5);
                }
            }
        }
    }

    /// <summary>
    /// Dialogue scene in which FallGod appears beside the player's shrine. The constructor builds
    /// the command queue, and the tip becomes eligible while a player unit occupies a cleansing
    /// shrine.
    /// </summary>
    public class CleansingShrineHauntAttempt : TT_CommandWrapper {
        public CleansingShrineHauntAttempt() : base(null) {

            m_command = new CmdQ(
                new SuspendBattle(false),
                new Conditional( ShrineOnRight, new Teleport("FallGod", new Util.FindActor(FindPlayerCleansingShrine), new Vector2(-35, 10)),
                                                new Teleport("FallGod", new Util.FindActor(FindPlayerCleansingShrine), new Vector2(35, 10))),
                new CameraFrameActors( 30, new Util.FindActor(FindPlayerCleansingShrine), new Util.FindActor(FindFallGod)),
                new SetActorVisible( "FallGod", true ),
                new PlayAnim( "FallGod", "Appear", false, true),
                new SpeechBubble( "FallGod", Properties.AllResources.FALL_2_8_FALLGOD_WEEP ),
                new CameraFrameActors( 25, new Util.FindActor(FindPlayerCleansingShrine), new Util.FindActor(FindUnitNearShrine), new Util.FindActor(FindFallGod)),
                new SpeechBubble( new Util.FindActor(FindUnitNearShrine), Properties.AllResources.FALL_2_8_ALLY_TEARS),
                new SpeechBubble( "FallGod", Properties.AllResources.FALL_2_8_FALLGOD_TOOCLOSE ),
                new SpeechBubble( new Util.FindActor(FindUnitNearShrine), Properties.AllResources.FALL_2_8_ALLY_BAD),
                new SpeechBubble( "FallGod", Properties.AllResources.FALL_2_8_FALLGOD_NOTBAD),
                new PlayAnim( "FallGod", "Disappear", false, true),
                new SetActorVisible( "FallGod", false ),
                new CameraFrameClear(),
                new ContinueBattle(false));

            // Removes the CmdQ just built from the default script, so it runs only through this
            // tip.
            MapScript.s_internalDefaultScript.internalRemoveLast(1);
        }


        private bool ShrineOnRight() {
            Actor shrineActor = FindPlayerCleansingShrine() as CleansingShrine;
            if (shrineActor != null) {
                BoundingBox2D? cameraExtent = World.Instance.Camera.GetExtents();
                if (cameraExtent.HasValue) {
                    return shrineActor.Position.X > cameraExtent.Value.Centroid().X;
                }
            }
            // With no occupied shrine or no camera extents, this falls back to true, which places
            // FallGod on the shrine's left.
            return true;
        }

        public override bool HasRequirements() {
            Actor actor   = FindPlayerCleansingShrine() as CleansingShrine;
            return (actor != null);
        }

        private Actor FindFallGod() {
            return Actor.GetNamed( "FallGod" );
        }

        public static Actor FindPlayerCleansingShrine() {
            TerritoryMap map = AngelXNA.Level.Map.Instance.CurrentPage as TerritoryMap;
            if (map == null) {
                return null;
            }

            for (int i=0; i < map.AllBuildings.Count; ++i) {
                Building build = map.AllBuildings[i];
                // Returns the first match in AllBuildings order, so with several player-held
                // shrines the lowest index wins.
                if (build != null  &&  build is CleansingShrine  &&  build.Occupier != null  &&  build.Occupier.GetOwner() is UnitOwner_Player) {
                    return build;
                }
            }

            return null;
        }


        public static Actor FindUnitNearShrine() {
            Actor actor = FindPlayerCleansingShrine();
            if (actor != null) {
                // Picks the closest non-crow ally to the shrine, looked up by the shrine's Name,
                // among the units of map position 0.
                return Util.FindClosestNonCrowAlly( actor.Name, Util.GetPlayerByMapPos(0));
            }
            return null;
        }
    }

    /// <summary>
    /// Scene that plays after a cleansing shrine damages an AI unit. It records the hit from
    /// UnitDamaged messages, becomes eligible once both the enemy and the shrine are known, and
    /// clears its state and subscription in Stop.
    /// </summary>
    public class WaitForCleansingShrineDamageAndDoScene : TT_CommandWrapper, IMessageListener {
        Unit              m_damagedEnemy;
        CleansingShrine   m_shrine;

        public WaitForCleansingShrineDamageAndDoScene() : base(null)  {

            m_command = new CmdQ(
                        new SuspendBattle(false),
                        new CameraFrameActors( 20, new Util.FindActor(GetShrine), new Util.FindActor(GetEnemy)),
                        new SpeechBubble( new Util.FindActor(GetEnemy), Properties.AllResources.FALL_2_8_ENEMY_PAIN),
                        new CameraFrameActors( 20, new Util.FindActor(GetEnemy), new Util.FindActor(Util.FindAnyUnitButGeneral) ),
                        new SpeechBubble( new Util.FindActor(Util.FindAnyUnitButGeneral), Properties.AllResources.FALL_2_8_ALLY_UNNATURAL ),
                        new CameraFrameClear(),
                        new ContinueBattle(false));

            MapScript.s_internalDefaultScript.internalRemoveLast(1);
            // Subscribing in the constructor tracks damage from registration onward, before the
            // tip is eligible. Stop removes the subscription.
            Switchboard.Instance.Subscribe( Messages.UnitDamaged.Name, this );
        }

        public void ReceiveMessage(Message message) {
            Message_Damage msg = message as Message_Damage;
            if ( msg != null  && msg.Attacker is CleansingShrine ) {
                Unit enemy = msg.Sender as Unit;
                // Only AI units that are not haunting a building count. A later qualifying hit
                // overwrites the earlier enemy and shrine.
                if (enemy != null  &&  enemy.HauntingBuilding == null  &&  enemy.GetOwner() is UnitOwner_AI) {
                    m_damagedEnemy = enemy;
                    m_shrine       = msg.Attacker as CleansingShrine;
                }
            }
        }

        public override bool HasRequirements() {
            return (m_damagedEnemy != null  &&  m_shrine != null);
        }

        private Actor GetShrine() {
            return m_shrine;
        }

        private Actor GetEnemy() {
            return m_damagedEnemy;
        }

        public override void Stop() {
            m_damagedEnemy = null;
            m_shrine = null;
            // Clearing both fields makes HasRequirements false again, and unsubscribing stops
            // further recording.
            Switchboard.Instance.Unsubscribe( Messages.UnitDamaged.Name, this );
            base.Stop();
        }
    }

}
