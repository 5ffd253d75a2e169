/*
 * Runs one battle level's script. The constructor queues intro camera and dialogue commands,
 * defers scene registrations through CallFunc, then waits for the battle to end and plays the
 * ending. Enter and Exit save and restore the camera tuning and manage message subscriptions.
 * ReceiveMessage creates the oni owner's spawn once and plays random one-shot lines when an oni
 * damages an AI unit. The smaller Command classes below wait on world state: a named unit becoming
 * ready, a message followed by a spawn broadcast, the count of remaining orders, or an idle
 * selected unit with no dialog open.
 */
using System;
using System.Collections.Generic;
using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Messaging;
using AngelXNA.Util;
using AngelXNA.Infrastructure;
using AngelXNA.UI;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TBS.Properties;
using TBS.ScriptCommands;

namespace TBS {
    public class Script_Summer4 : MapScript, AngelXNA.Messaging.IMessageListener {
        private float m_oldCamAccel;
        private float m_oldCamDecel;
        private float m_oldCamSpeed;
        /// <summary>
        /// Full pool of the seven damage lines, built once in the constructor; m_miniScenes is the
        /// consumable copy that RegisterMiniScenes refills from it.
        /// </summary>
        private List<CmdQ> m_allMiniScenes = new List<CmdQ>(8);
        private List<CmdQ> m_miniScenes = new List<CmdQ>(8);
        /// <summary>
        /// Makes the "SpawnOni" branch of ReceiveMessage act only once per Enter, and only after an
        /// oni owner was actually obtained.
        /// </summary>
        private bool m_bSpawnedOni = false;
        /// <summary>
        /// IsComplete returns the negation, so the script stays incomplete from Enter or
        /// RestoreToIndex until the hero-death scene calls EndSceneDone.
        /// </summary>
        private bool m_bWaitForDefeatScene = false;
        /// <summary>
        /// Read through GetOniLastDamaged when a queued bark actually plays, not when it is queued,
        /// so the bubble names whichever unit was stored most recently.
        /// </summary>
        private Unit m_oniLastDamaged = null;

        /// <summary>
        /// Every map position gets the same enemy color; mapPos is not read.
        /// </summary>
        public override UnitArchetype.TeamColor GetEnemyColor(int mapPos) {
            return UnitArchetype.TeamColor.Green;
        }
        public Script_Summer4() {
            //INTRO SCENE
            new UseCamera("CamPanStart", -1.0f);
            new TriggerFadeFromBlack(2.0f);
            new DevCommentary("Commentary_Summer_4");
            new MoveUnitsToStartPositions(new Vector2(0.0f, -35.0f));
            new Timer(1.0f);
            new UseCamera("CamPanEnd", 2.0f);
            new SpeechBubble("EnemyGeneral", AllResources.SUMMER_4_1_ENEMYGENERAL_MUGGY);
            new SpeechBubble("EnemyGeneral", AllResources.SUMMER_4_1_ENEMYGENERAL_SURPRISE);
            new SpeechBubble("Hero", AllResources.SUMMER_4_1_HERO_KURO);
            new SpeechBubble("EnemyGeneral", AllResources.SUMMER_4_1_ENEMYGENERAL_NERVE);
            // The frame clear, the blocking skull line and the skull camera move all start
            // together, not one after another.
            new CmdAll(
                new CameraFrameClear(),
                new SpeechBubble("EnemyGeneral", AllResources.SUMMER_4_1_ENEMYGENERAL_EATSKULLS, SpeechBubble.BubbleType.SCRIPTBLOCKING, true, null, true),
                new UseCamera("SkullCam", 0.75f)
            );
            // The general and the six named soldiers start frozen; RegisterUnlockTopAI and
            // RegisterUnlockEnemyGeneral release them later on separate conditions.
            new AIObjectiveMoveEnable("EnemyGeneral", false);
            new AIObjectiveMoveEnable("cav1", false);
            new AIObjectiveMoveEnable("cav2", false);
            new AIObjectiveMoveEnable("inf1", false);
            new AIObjectiveMoveEnable("inf2", false);
            new AIObjectiveMoveEnable("arch1", false);
            new AIObjectiveMoveEnable("arch2", false);
            new UseCamera("MainCamera", 0.75f);
            new CreateBoundaries();
            new StartBattle();
            new SetMissionText( AllResources.MISSION_KILLGENERAL );

            m_allMiniScenes.Add( new CmdQ( new SpeechBubble( new Util.FindActor(GetOniLastDamaged), AllResources.SUMMER_4_X_ATTACKED_OFFME, SpeechBubble.BubbleType.NONBLOCKING ) ) );
            m_allMiniScenes.Add( new CmdQ( new SpeechBubble( new Util.FindActor(GetOniLastDamaged), AllResources.SUMMER_4_X_ATTACKED_BRUTAL, SpeechBubble.BubbleType.NONBLOCKING ) ) );
            m_allMiniScenes.Add( new CmdQ( new SpeechBubble( new Util.FindActor(GetOniLastDamaged), AllResources.SUMMER_4_X_ATTACKED_PLAN, SpeechBubble.BubbleType.NONBLOCKING ) ) );
            m_allMiniScenes.Add( new CmdQ( new SpeechBubble( new Util.FindActor(GetOniLastDamaged), AllResources.SUMMER_4_X_ATTACKED_HELP, SpeechBubble.BubbleType.NONBLOCKING ) ) );
            m_allMiniScenes.Add( new CmdQ( new SpeechBubble( new Util.FindActor(GetOniLastDamaged), AllResources.SUMMER_4_X_ATTACKED_OW, SpeechBubble.BubbleType.NONBLOCKING ) ) );
            m_allMiniScenes.Add( new CmdQ( new SpeechBubble( new Util.FindActor(GetOniLastDamaged), AllResources.SUMMER_4_X_ATTACKED_MERCY, SpeechBubble.BubbleType.NONBLOCKING ) ) );
            m_allMiniScenes.Add( new CmdQ( new SpeechBubble( new Util.FindActor(GetOniLastDamaged), AllResources.SUMMER_4_X_ATTACKED_GRUMBLE, SpeechBubble.BubbleType.NONBLOCKING ) ) );
            // The seven CmdQ objects above are taken back off the end of the default script by
            // count. This keeps them out of the main sequence, and they serve only as the pool
            // that ReceiveMessage draws from. Adding a scene to the pool without keeping this
            // count in step would leave a command in the main flow.
            MapScript.s_internalDefaultScript.internalRemoveLast( m_allMiniScenes.Count );

            // Each registration is wrapped in CallFunc, so it happens when the script reaches this
            // point after the intro, not while the constructor runs.
            new CallFunc( RegisterMiniScenes );
            new CallFunc( RegisterHeroDeathScene );
            new CallFunc( RegisterOniLeftSpawn );
            new CallFunc( RegisterOniPairSpawn );
            new CallFunc( RegisterOniFarRightSpawn );
            new CallFunc( RegisterUnlockTopAI );
            new CallFunc( RegisterUnlockEnemyGeneral );
            new CallFunc( RegisterEnemyGeneralHit );
            new CallFunc( RegisterEnemyPlanChatter );

            //MAIN BATTLE 
            new WaitForBattleFinished();
            AddBookmark();

            //ENDING SCENE
            new SendMsg( Messages.ModeScriptOnly );

            new CameraFrameActors(30.0f, "Hero");
            new WaitForCamera();
            new SpeechBubble("Hero", AllResources.SUMMER_4_3_HERO_FEELBAD);

            new CameraFrameActors(30.0f, "TempleGates");
            new WaitForCamera();
            new PlayAnim("TempleGates", "Doors_Opening", false, true);
            // The ally line plays only if an ally exists, and it is spoken by the ally closest to
            // the hero.
            new Conditional(
                new Conditional.BoolFunc(Util.HeroAllyExists),
                new SpeechBubble(new Util.FindActor(Util.FindClosestAllyToHero), AllResources.SUMMER_4_3_ALLY_FEELGLAD)
            );
            new DestroyBoundaries();
            // The camera move, the allies walking to the exit and the fade sequence start
            // together. Level completion is sent only after the fade inside the CmdQ finishes.
            new CmdAll(
                new UseCamera("MainCamera", 1.5f),
                new MoveAlliesTo("MoveToExit"),
                new CmdQ(
                    new FadeToNight(),
                    new SendMsg(Messages.ModeLevelComplete)
                )
            );
            AddBookmark();
        }

        /// <summary>
        /// Either the "UnlockTopAI" message or damage to any one of the six soldiers releases all
        /// six at once. The general is not included and has its own tip.
        /// </summary>
        private void RegisterUnlockTopAI() {
            TutorialTipManager.Instance.RegisterTip(
            new TT_WaitForCommand("Summer4_UnlockTopAI",
              new CmdAny(
                new WaitForMsg("UnlockTopAI"),
                new WaitForUnitDamage("cav1"),
                new WaitForUnitDamage("cav2"),
                new WaitForUnitDamage("inf1"),
                new WaitForUnitDamage("inf2"),
                new WaitForUnitDamage("arch1"),
                new WaitForUnitDamage("arch2")
              ),
              new CmdQ(
                new AIObjectiveMoveEnable("cav1", true),
                new AIObjectiveMoveEnable("cav2", true), 
                new AIObjectiveMoveEnable("inf1", true), 
                new AIObjectiveMoveEnable("inf2", true), 
                new AIObjectiveMoveEnable("arch1", true), 
                new AIObjectiveMoveEnable("arch2", true) 
              )
            )
            );
        }

        /// <summary>
        /// Fires after the round spacing and player-turn waits complete in order. It pauses the
        /// battle, frames arch2 and cav2 and plays two lines. The first line is spoken by whichever
        /// enemy is then closest to the hero.
        /// </summary>
        private void RegisterEnemyPlanChatter() {
            TutorialTipManager.Instance.RegisterTip(
            new TT_WaitForCommand("Summer4_EnemyPlanChatter",
              new CmdQ(
                new WaitForRoundSpacing(2),
                new WaitForPlayerTurn(1)
              ),
              new CmdQ(
                new SuspendBattle(),
                new CameraFrameActors(70.0f, new string[] { "arch2", "cav2" } ),
                new SpeechBubble( new Util.FindActor(Util.FindClosestEnemyToHero), AllResources.SUMMER_4_3_ENEMY_PLANWORK ),
                new SpeechBubble("arch2", AllResources.SUMMER_4_3_ARCH2_HARVEST ),
                new CameraFrameClear(),
                new ContinueBattle()
              )
            )
            );
        }
        /// <summary>
        /// Triggers when the general is targeted by an attack, which need not mean damage has
        /// landed. The battle is suspended for the exchange and then resumed.
        /// </summary>
        private void RegisterEnemyGeneralHit() {
            TutorialTipManager.Instance.RegisterTip(
            new TT_WaitForCommand("Summer4_EnemyDamaged_Scene",
              new WaitForAttackTargetUnit("EnemyGeneral"),
              new CmdQ(
                new SuspendBattle(),
                new SpeechBubble("EnemyGeneral", AllResources.SUMMER_4_2_ENEMYGENERAL_LETWIN),
                new SpeechBubble("Hero", AllResources.SUMMER_4_2_HERO_NOPROMOTE),
                new SpeechBubble("Hero", AllResources.SUMMER_4_2_HERO_WAR),
                new SpeechBubble("EnemyGeneral", AllResources.SUMMER_4_2_ENEMYGENERAL_SICKOFIT),
                new ContinueBattle()
              )
            )
            );
        }

        /// <summary>
        /// The general starts moving on whichever comes first: his own damage or the
        /// WaitForUnitsLeft condition.
        /// </summary>
        private void RegisterUnlockEnemyGeneral() {
            TutorialTipManager.Instance.RegisterTip(
            new TT_WaitForCommand("Summer4_UnlockEnemyGeneral",
              new CmdAny(
                new WaitForUnitDamage("EnemyGeneral"),
                new WaitForUnitsLeft(1, 2)
              ),
              new AIObjectiveMoveEnable("EnemyGeneral", true)
            )
            );
        }

        /// <summary>
        /// When the "SpawnOniFarRight" message arrives, WaitAndSpawnOni broadcasts
        /// "spawn_oni_farright".
        /// </summary>
        private void RegisterOniFarRightSpawn() {
            TutorialTipManager.Instance.RegisterTip(
            new TT_WaitForCommand("SpawnOniFarRight",
              new WaitAndSpawnOni("SpawnOniFarRight", "spawn_oni_farright")
            )
            );
        }

        /// <summary>
        /// Registers two tips: the spawn trigger, and a scene that waits until OniLeft exists and
        /// is no longer waiting for its turn. The two ally/enemy lines inside the scene play only
        /// when a hero ally exists.
        /// </summary>
        private void RegisterOniLeftSpawn() {
            TutorialTipManager.Instance.RegisterTip(
            new TT_WaitForCommand("SpawnOniLeft",
              new WaitAndSpawnOni("SpawnOniLeft", "spawn_oni_left")
            )
            );
            TutorialTipManager.Instance.RegisterTip(
              new TT_WaitForCommand("Summer4_EatClub_Scene",
                new WaitUntilUnitExists("OniLeft"),
                new CmdQ(
                  new SuspendBattle(),
                  new CameraFrameActors(25.0f, new Util.FindActor[] { FindOniLeft }),
                  new SpeechBubble("Hero", AllResources.SUMMER_4_3_HERO_ONI),
                  new SpeechBubble( new Util.FindActor(Util.FindAnyAIUnitButGeneral), AllResources.SUMMER_4_3_ENEMY_EATCLUB ),
                  new Conditional(
                    new Conditional.BoolFunc(Util.HeroAllyExists),
                    new CmdQ(
                      new SpeechBubble(new Util.FindActor(Util.FindAnyUnitButGeneral), AllResources.SUMMER_4_3_ALLY_SANDWICH),
                      new SpeechBubble(new Util.FindActor(Util.FindAnyAIUnitButGeneral), AllResources.SUMMER_4_3_ENEMY_ONICLUB)
                    )
                  ),
                  new CameraFrameClear(),
                  new ContinueBattle()
                ),
                typeof( UnitOwner )
              )
            );
        }

        private Actor FindOniLeft() {
            return Actor.GetNamed("OniLeft");
        }

        /// <summary>
        /// CmdAll lets the middle and right spawners each wait for their own message. Only
        /// OniMiddle gets a dialogue scene.
        /// </summary>
        private void RegisterOniPairSpawn() {
            TutorialTipManager.Instance.RegisterTip(
            new TT_WaitForCommand("Summer4_WaitAndSpawnOni",
              new CmdAll(
                new WaitAndSpawnOni("SpawnOniMiddle", "spawn_oni_middle"),
                new WaitAndSpawnOni("SpawnOniRight", "spawn_oni_right")
              )
            )
            );
            TutorialTipManager.Instance.RegisterTip(
              new TT_WaitForCommand("Summer4_MiddleOni_Scene",
                new WaitUntilUnitExists("OniMiddle"),
                new CmdQ(
                  new SuspendBattle(),
                  new CameraFrameActors(25.0f, new Util.FindActor[] { FindOniMiddle }),
                  new SpeechBubble("EnemyGeneral", AllResources.SUMMER_4_3_ENEMYGENERAL_ORDERONI),
                  new SpeechBubble(new Util.FindActor(Util.FindAnyAIUnitButGeneral), AllResources.SUMMER_4_3_ENEMY_YOUKNOW),
                  new SpeechBubble("EnemyGeneral", AllResources.SUMMER_4_3_ENEMYGENERAL_SHUTUP),
                  new CameraFrameClear(),
                  new ContinueBattle()
                ),
                typeof( UnitOwner_Oni )
              )
            );
        }

        private Actor FindOniMiddle() {
            return Actor.GetNamed("OniMiddle");
        }

        /// <summary>
        /// The hero's death plays the general's victory line, then clears m_bWaitForDefeatScene
        /// through EndSceneDone. After that IsComplete reports true.
        /// </summary>
        private void RegisterHeroDeathScene() {
            TutorialTipManager.Instance.RegisterTip(
            new TT_WaitForCommand("Summer4_HeroDeath_Scene",
              new WaitForDeath("Hero"),
              new CmdQ(
                new SuspendBattle(),
                new SpeechBubble("EnemyGeneral", AllResources.SUMMER_4_3_ENEMYGENERAL_VICTORY),
                new CallFunc(EndSceneDone),
                new ContinueBattle()
              ),
              typeof(UnitOwner)
            )
            );
        }

        /// <summary>
        /// The refill runs on each registration, so every one of the seven lines can play again
        /// once per run. The subscription adds UnitDamaged to the listener set that Enter began
        /// with "SpawnOni".
        /// </summary>
        private void RegisterMiniScenes() {
            Switchboard.Instance.Subscribe( Messages.UnitDamaged.Name, this );
            m_miniScenes.Clear();
            m_miniScenes.AddRange( m_allMiniScenes );
        }
        
        private void EndSceneDone() {
            m_bWaitForDefeatScene = false;
        }

        public override bool IsComplete() {
            return !m_bWaitForDefeatScene;
        }

        /// <summary>
        /// A saved camera value is replaced only if the live value differs from the script's own
        /// 400/600/200. For example, if Enter already set acceleration to 400, m_oldCamAccel keeps
        /// the value saved in Enter and is not overwritten with 400, so Exit still restores the
        /// original. The defeat flag is rearmed before the base restore.
        /// </summary>
        public override void RestoreToIndex( int savedCommandIndex ) {
            if ( World.Instance.Camera.Acceleration != 400.0f ) {
                this.m_oldCamAccel = World.Instance.Camera.Acceleration;
            }
            if ( World.Instance.Camera.Deceleration != 600.0f ) {
                m_oldCamDecel = World.Instance.Camera.Deceleration;
            }
            if ( World.Instance.Camera.Speed != 200.0f ) {
                m_oldCamSpeed = World.Instance.Camera.Speed;
            }
            World.Instance.Camera.Acceleration = 400.0f;
            World.Instance.Camera.Deceleration = 600.0f;
            World.Instance.Camera.Speed = 200.0f;
            m_bWaitForDefeatScene = true;
            base.RestoreToIndex( savedCommandIndex );
        }

        /// <summary>
        /// Handles the two subscribed messages: the one-time oni spawn and the random damage lines.
        /// </summary>
        public void ReceiveMessage(Message message) {
            if ( !m_bSpawnedOni && message.Name == "SpawnOni" ) {
                ScreenPlayLevel playScreen = World.Instance.GameManager.GetCurrentScreen() as ScreenPlayLevel;
                if ( playScreen == null ) {
                    return;
                }
                // If no screen or oni owner is available, the method returns without setting
                // m_bSpawnedOni, so a later "SpawnOni" message tries again.
                UnitOwner oni = playScreen.GetOrCreateOniPlayer(false);
                if ( oni == null ) {
                    return;
                }

                Message spawnOni = new Message_Spawn( "spawn_oni", this, oni );
                Switchboard.Instance.Broadcast( spawnOni );
                m_bSpawnedOni = true;
            }
            else if ( m_miniScenes.Count > 0 && message.Name == Messages.UnitDamaged.Name && ScreenPlayLevel.GetPlayer() is UnitOwner_Oni ) {
                Message_Damage damageMsg = message as Message_Damage;
                if ( damageMsg != null ) {
                    Unit sender = damageMsg.Sender as Unit;
                    Unit attacker = damageMsg.Attacker as Unit;
                    // Reacts only when an AI-owned unit is hurt by an attacker whose archetype is
                    // oni. Any other damage, or a message that is not a Message_Damage, is
                    // ignored.
                    if (    sender != null && sender.GetOwner() is UnitOwner_AI
                         && attacker != null && attacker.GetArchetype() is UnitArchetype_Oni )
                    {
                        // Stored before the tip is registered, so the FindActor delegate inside
                        // the chosen scene resolves to a unit when it runs.
                        m_oniLastDamaged = sender;
                        // The chosen scene is removed from the pool, so each of the seven lines
                        // plays at most once per refill. Once all seven are used, the Count check
                        // above stops further picks.
                        int sceneIndex = MathUtil.RandomInt(0, m_miniScenes.Count);
                        CmdQ scene = m_miniScenes[sceneIndex];
                        m_miniScenes.RemoveAt( sceneIndex );
                        // Wrapped as a tip that may run on any turn, so it can play even though
                        // the triggering hit happened during the oni's move.
                        TutorialTip tip = new TT_CommandWrapperAnyTurn( scene );
                        TutorialTipManager.Instance.RegisterTip( tip );
                    }
                }
            }
        }

        private Actor GetOniLastDamaged() {
            return m_oniLastDamaged;
        }

        /// <summary>
        /// Clears the bark pool, so no damage lines play until RegisterMiniScenes runs from the
        /// script. It then records the current camera tuning before overriding it with faster
        /// values for this level.
        /// </summary>
        public override void Enter() {
            base.Enter();
            m_miniScenes.Clear();
            m_bWaitForDefeatScene = true;
            m_bSpawnedOni = false;
            Switchboard.Instance.Subscribe( "SpawnOni", this );

            this.m_oldCamAccel = World.Instance.Camera.Acceleration;
            this.m_oldCamDecel = World.Instance.Camera.Deceleration;
            this.m_oldCamSpeed = World.Instance.Camera.Speed;
            World.Instance.Camera.Acceleration = 400.0f;
            World.Instance.Camera.Deceleration = 600.0f;
            World.Instance.Camera.Speed = 200.0f;
        }

        /// <summary>
        /// Restores the three camera values saved by Enter or RestoreToIndex and drops both
        /// subscriptions. The UnitDamaged unsubscribe is made whether or not RegisterMiniScenes
        /// ever ran.
        /// </summary>
        public override void Exit(bool bIsLevelExiting) {
            World.Instance.Camera.Acceleration = this.m_oldCamAccel;
            World.Instance.Camera.Deceleration = this.m_oldCamDecel;
            World.Instance.Camera.Speed = this.m_oldCamSpeed;
            Switchboard.Instance.Unsubscribe( "SpawnOni", this );
            Switchboard.Instance.Unsubscribe( Messages.UnitDamaged.Name, this );
            m_oniLastDamaged = null;
            base.Exit(bIsLevelExiting);
        }
    }
    
    /// <summary>
    /// Polls by name on every check. A missing actor, an actor that is not a Unit, or an oni still
    /// waiting for its turn all keep the command incomplete.
    /// </summary>
    public class WaitUntilUnitExists : Command {
        string m_oniName;
        public WaitUntilUnitExists( string name ) {
            m_oniName = name;
        }

        public override bool IsComplete() {
            Unit oni = Actor.GetNamed( m_oniName ) as Unit;
            return ( oni != null && !oni.IsOniWaitingForTurn );
        }
    }

    /// <summary>
    /// Extends the message wait: once the awaited message is seen, it broadcasts the configured
    /// spawn message with the oni owner attached. The spawn happens inside IsComplete, so it fires
    /// when the command is first polled after the message arrives.
    /// </summary>
    public class WaitAndSpawnOni : WaitForMsg {
        private string m_spawnMsg;
        private bool m_bComplete;
        public WaitAndSpawnOni( string waitMsg, string spawnMsg ) : base( waitMsg ) {
            m_spawnMsg = spawnMsg;
        }

        /// <summary>
        /// Combines both message names and the required count with the 23/37 scheme: 23, then 23*37
        /// plus the first string hash, and so on. Under C#'s default unchecked arithmetic the
        /// products wrap instead of throwing.
        /// </summary>
        public override int GetHashCode() {
            int hc = 23;
            hc = hc * 37 + WebUtil.GetStringHash(m_msgName);
            hc = hc * 37 + WebUtil.GetStringHash(m_spawnMsg);
            hc = hc * 37 + m_requiredCount;

            return hc;
        }

        /// <summary>
        /// Clearing the latch on Enter lets a re-entered command wait and spawn again.
        /// </summary>
        public override void Enter() {
            base.Enter();
            m_bComplete = false;
        }

        /// <summary>
        /// m_bComplete latches after a successful broadcast, so the spawn message goes out only
        /// once. If the screen or oni owner is missing, the command stays incomplete and retries on
        /// the next poll.
        /// </summary>
        public override bool IsComplete() {
            if ( m_bComplete ) {
                return true;
            }
            if (base.IsComplete()) {
                ScreenPlayLevel playScreen = World.Instance.GameManager.GetCurrentScreen() as ScreenPlayLevel;
                if ( playScreen != null ) {
                    UnitOwner oni = playScreen.GetOrCreateOniPlayer(false);
                    if ( oni != null ) {
                        Message spawnOni = new Message_Spawn( m_spawnMsg, this, oni );
                        Switchboard.Instance.BroadcastImmediate( spawnOni );
                        m_bComplete = true;
                    }
                }
            }
            return m_bComplete;
        }
    }

    /// <summary>
    /// Completes on the count of orders the player still has. By default any count at or below the
    /// target is enough: with a target of 1, both 1 and 0 remaining complete it. With exact set,
    /// only an equal count does.
    /// </summary>
    public class WaitForOrdersLeft : Command {
        private int m_ordersLeft;
        private bool m_bExact;

        public WaitForOrdersLeft( int numOrdersLeft ) : this(numOrdersLeft, false) {
        }
        public WaitForOrdersLeft( int numOrdersLeft, bool exact ) {
            m_ordersLeft = numOrdersLeft;
            m_bExact = exact;
        }

        public override bool IsComplete() {
            if ( !m_bExact ) {
                return( ScreenPlayLevel.GetOrdersRemaining() <= m_ordersLeft );
            }
            return ( ScreenPlayLevel.GetOrdersRemaining() == m_ordersLeft );
        }
    }

    /// <summary>
    /// Complete only when the player's selected unit is still flagged selected and not executing an
    /// order, and no dialog is open. Any one of these failing keeps the command waiting.
    /// </summary>
    public class WaitForUnitSelectedNotExecuting : Command {
        public override bool DisallowCaching {
            get { return true; }
        }
        public override bool IsComplete() {
            Unit sel = ScreenPlayLevel.GetPlayerSelectedUnit();
            if ( sel != null && sel.IsSelected && !sel.IsExecutingOrder) {
                if ( World.Instance.GameManager.GetCurrentDialog() == null ) {
                    return true;
                }
            }
            return false;
        }
    }
}
