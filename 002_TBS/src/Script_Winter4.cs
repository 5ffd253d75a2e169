/*
 * Runs a scripted battle against the ShogunOfTheDead. The constructor lays out an opening cutscene
 * and the battle start. A second dialogue scene waits for the PlayerAdvance message and player
 * turns, a third scene is registered late, and the ending waits for the enemy general's death
 * animation before signalling that the level is complete. While the script is active it listens
 * for attack messages and queues a random non-blocking taunt from the Shogun. It also swaps in
 * faster camera settings, which Exit restores. Enter and RestoreToIndex both subscribe and save
 * camera values, so either path leaves the same state for Exit to undo.
 */
using System;
using AngelXNA;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.Messaging;
using AngelXNA.UI;
using AngelXNA.Util;
using TBS.ScriptCommands;

namespace TBS
{
    public class Script_Winter4 : MapScript, IMessageListener
    {

        #region TT Classes
        /// <summary>
        /// A tip wrapper that reports ShouldSaveCompleted as false. ReceiveMessage builds a new one
        /// around each taunt bubble.
        /// </summary>
        public class TT_RepeatCommandWrapper : TT_CommandWrapper
        {
            public override bool ShouldSaveCompleted
            {
                get
                {
                    return false;
                }

            }

            public TT_RepeatCommandWrapper(Command c)
                : base(c, true)
            {

            }
        }
        #endregion

        /// <summary>
        /// Camera values captured before this script overrides them; Exit writes them back.
        /// </summary>
        private float m_oldCamAccel;
        private float m_oldCamDecel;
        private float m_oldCamSpeed;

        /// <summary>
        /// Index of the last taunt shown, or -1 before the first one. It keeps the same line from
        /// being picked twice in a row.
        /// </summary>
        int m_lastSotDTip = -1;
        /// <summary>
        /// Counts qualifying hits on the Shogun modulo 3. A taunt fires when it is 0, which is the
        /// first, fourth and seventh hit, unless low health forces one.
        /// </summary>
        int m_lastSotDHealthyAttackCounter = 0;

        /// <summary>
        /// Each command below is created in sequence, and no reference to it is kept here. Dialogue
        /// scenes are bracketed by SuspendBattle and ContinueBattle, and the Shogun is unorderable
        /// for the opening and made orderable again at scene 2.
        /// </summary>
        public Script_Winter4()
        {
            new TriggerFadeFromBlack(2.0f);

            // For debug shogun level
            new ConvertDemons();

            new SetOrderable("ShogunOfTheDead", false);

            new UseCamera("MainCamera", -1);
            new DevCommentary("Commentary_Winter_4_1");
            new CameraFrameActors(65, new string[] { "Hero" });
            new MoveUnitsToStartPositions(new Vector2(-35, -20));
            new UseCamera("MainCamera", 3);

            new Timer(1.0f);       

            // Scene 1
            new SpeechBubble("ShogunOfTheDead", Properties.AllResources.WINTER_4_1_SOTD_1 );
            new SpeechBubble("ShogunOfTheDead", Properties.AllResources.WINTER_4_1_SOTD_2 );
            new SpeechBubble("ShogunOfTheDead", Properties.AllResources.WINTER_4_1_SOTD_3 );

            new CameraFrameActors(65, new string[] { "Hero" });
            new Timer(0.5f);
            new SpeechBubble("HeroArcher1", Properties.AllResources.WINTER_4_1_ALLY_GULP);
            new SpeechBubble("Hero", Properties.AllResources.WINTER_4_1_HERO_KURO);

            new CameraFrameActors(65, new string[] { "ShogunOfTheDead" });
            new Timer(0.7f);
            new SpeechBubble("ShogunOfTheDead", Properties.AllResources.WINTER_4_1_SOTD_WARRIORS );
            new SpeechBubble("ShogunOfTheDead", Properties.AllResources.WINTER_4_1_SOTD_WARRIORS2 );

            new CameraFrameActors(65, new string[] { "Hero" });
            new Timer(0.75f);
            new SpeechBubble("HeroArcher1", Properties.AllResources.WINTER_4_1_ALLY_DBLGULP );
            new CameraFrameClear();
            // End Scene 1

            new StartBattle();
            new SetMissionText(Properties.AllResources.MISSION_KILLGENERAL );
            new CreateBoundaries();


            // Scene 2 waits first for the PlayerAdvance message and then for WaitForPlayerTurn(1)
            // before suspending the battle.
            new WaitForMsg("PlayerAdvance");
            new WaitForPlayerTurn(1);

            new SuspendBattle();

            // Scene 2
            new SetOrderable("ShogunOfTheDead", true);
            new CameraFrameActors(50, new string[] { "ShogunOfTheDead" });
            new Timer(0.6f);

            new SpeechBubble("ShogunOfTheDead", Properties.AllResources.WINTER_4_2_SOTD_OLD);
            new SpeechBubble("ShogunOfTheDead", Properties.AllResources.WINTER_4_2_SOTD_BLADE);
            new SpeechBubble("ShogunOfTheDead", Properties.AllResources.WINTER_4_2_SOTD_FREEZE);
            new SpeechBubble("ShogunOfTheDead", Properties.AllResources.WINTER_4_2_SOTD_HIP);

            new CameraFrameActors(50, new string[] { "Hero" });
            new Timer(0.6f);
            new SpeechBubble("Hero", Properties.AllResources.WINTER_4_2_HERO_NOTROUBLE);
            new SpeechBubble("Hero", Properties.AllResources.WINTER_4_2_HERO_VACATION);
            new SpeechBubble(Util.FindClosestAllyToHero, Properties.AllResources.WINTER_4_2_ALLY_VACATION);
            new SpeechBubble("Hero", Properties.AllResources.WINTER_4_2_HERO_NOTFORYOU);
            new CameraFrameClear();

            // The third scene is registered at this point, after scene 2, so it records the round
            // that is current here.
            new CallFunc(Register3rdScene);

            new ContinueBattle();
            new WaitForPlayerTurn(0);
            new SuspendBattle();
            
            // FindCavWithFallback lets this exchange run even with no player cavalry, by using any
            // non-general unit instead.
            new CameraFrameActors(35, new Util.FindActor[] { FindCavWithFallback, Util.FindPlayerGeneral });
            new Timer(0.6f);
            new SpeechBubble(FindCavWithFallback, Properties.AllResources.WINTER_4_2_CAV_FREEZING);
            new SpeechBubble(FindCavWithFallback, Properties.AllResources.WINTER_4_2_CAV_GUARDS);
            new SpeechBubble("Hero", Properties.AllResources.WINTER_4_2_HERO_FINALBLOW);
            new CameraFrameClear ();

            new ContinueBattle();

            // Set just before the wait for the battle to finish, so the setting is in place before
            // the final kill.
            new CallFunc(SetSOTDTalkAfterDeath);
            new WaitForBattleFinished();
            // End Scene 2


            // Death animation
            AddBookmark();
            new SendMsg(Messages.ModeScriptOnly);
            new WaitForEnemyGeneralDeathAnim();
            new UseCamera("MainCamera", 3);
            new FadeToNight();
            new SendMsg(Messages.ModeLevelComplete);
            AddBookmark();
        }

        private void SetSOTDTalkAfterDeath()
        {
            Util.SetGeneralTalksAfterDeath("ShogunOfTheDead");
        }

        public override UnitArchetype.TeamColor GetEnemyColor(int mapPos)
        {
            // Returns Shogun whatever mapPos is passed.
            return UnitArchetype.TeamColor.Shogun;
        }

        /// <summary>
        /// Prefers player infantry and falls back to an archer. It can still return null if neither
        /// exists.
        /// </summary>
        private Actor FindInfOrArc()
        {
            Actor retVal = Util.FindPlayerInfantry();
            if (retVal == null)
            {
                retVal = Util.FindPlayerArcher();
            }
            return retVal;
        }

        /// <summary>
        /// Records the current round with WaitForRoundSpacing.SetLastValidRound when a
        /// ScreenPlayLevel is active. It then registers a tip keyed Winter4_3 whose
        /// WaitForRoundSpacing(3) condition gates a queued dialogue. The queue suspends the battle,
        /// and later continues it, with false arguments around the exchange.
        /// </summary>
        private void Register3rdScene()
        {
            ScreenPlayLevel level = World.Instance.GameManager.GetCurrentScreen() as ScreenPlayLevel;
            if (level != null)
            {
                WaitForRoundSpacing.SetLastValidRound(level.RoundNum);
            }
            
            TBSTutorialTip tip3 = new TT_WaitForCommand("Winter4_3", new WaitForRoundSpacing(3),
                new CmdQ(
                new SuspendBattle(false),
                new CameraFrameActors(50, new string[] { "ShogunOfTheDead" }),
                new Timer(0.6f),
                new SpeechBubble("ShogunOfTheDead", Properties.AllResources.WINTER_4_3_SOTD_VENGEANCE),
                new CameraFrameActors(50, new string[] { "Hero" }),
                new Timer(0.6f),
                new SpeechBubble("Hero", Properties.AllResources.WINTER_4_3_HERO_HONOR),
                new SpeechBubble("Hero", Properties.AllResources.WINTER_4_3_HERO_REVENGE),
                new SpeechBubble("Hero", Properties.AllResources.WINTER_4_3_HERO_VICTORY),
                new CameraFrameActors(50, new string[] { "ShogunOfTheDead" }),
                new Timer(0.7f),
                new SpeechBubble("ShogunOfTheDead", Properties.AllResources.WINTER_4_3_SOTD_MATTERS),
                new CameraFrameActors(50, new string[] { "Hero" }),
                new Timer(0.6f),
                new SpeechBubble("Hero", Properties.AllResources.WINTER_4_3_HERO_QUIZ),
                new SpeechBubble(FindInfOrArc, Properties.AllResources.WINTER_4_3_ALLY_HATEQUIZZES),
                new CameraFrameClear(),
                new ContinueBattle(false)
            ));

            TutorialTipManager.Instance.RegisterTip(tip3);
        }


        /// <summary>
        /// Prefers player cavalry and falls back to any unit other than the general.
        /// </summary>
        private Actor FindCavWithFallback()
        {
            Actor retVal = Util.FindPlayerCavalry();
            if (retVal == null)
            {
                retVal = Util.FindAnyUnitButGeneral();
            }
            return retVal;
        }

        private Actor FindArcWithFallback()
        {
            Actor retVal = Util.FindClosestAllyToHero();
            if (retVal == null)
            {
                retVal = Util.FindAnyUnitButGeneral();
            }
            return retVal;
        }

        /// <summary>
        /// Reacts only to attack messages aimed at the unit named ShogunOfTheDead from attackers
        /// whose archetype is not UnitArchetype_Shogun.
        /// </summary>
        public void ReceiveMessage(Message message)
        {
            UnitAction_Attack.Message msg = message as UnitAction_Attack.Message;
            if (msg != null && msg.Target != null && msg.Target.Name == "ShogunOfTheDead" && msg.Attacker != null && !(msg.Attacker.GetArchetype() is UnitArchetype_Shogun))
            {
                // Once Health is 6 or less, every hit gives a taunt; above that, only hits that
                // find the counter at 0 do.
                if (msg.Target.Health <= 6 || m_lastSotDHealthyAttackCounter == 0)
                {

                    int tip = MathUtil.RandomInt(0, 6);
                    if (m_lastSotDTip != -1 && tip == m_lastSotDTip)
                    {
                        // A repeat of the previous pick moves to the next index, wrapping 5 to 0.
                        // For example, a last tip of 2 and a draw of 2 gives 3.
                        tip = (tip + 1) % 6;
                    }
                    m_lastSotDTip = tip;

                    // fill description for tips 
                    string pageText = "";

                    // The default branch covers 5 and any value above it.
                    switch (tip)
                    {
                        case 0: pageText = Properties.AllResources.WINTER_4_ATTACK_SOTD_1; break;
                        case 1: pageText = Properties.AllResources.WINTER_4_ATTACK_SOTD_2; break;
                        case 2: pageText = Properties.AllResources.WINTER_4_ATTACK_SOTD_3; break;
                        case 3: pageText = Properties.AllResources.WINTER_4_ATTACK_SOTD_4; break;
                        case 4: pageText = Properties.AllResources.WINTER_4_ATTACK_SOTD_5; break;
                        default: pageText = Properties.AllResources.WINTER_4_ATTACK_SOTD_6; break;
                    }

                    // Add tip
                    TBSTutorialTip tip3 = new TT_RepeatCommandWrapper(new SpeechBubble("ShogunOfTheDead", pageText, SpeechBubble.BubbleType.NONBLOCKING));
                    TutorialTipManager.Instance.RegisterTip(tip3);
                }
                
                // The counter advances on every qualifying hit, whether or not a taunt fired.
                m_lastSotDHealthyAttackCounter = (m_lastSotDHealthyAttackCounter + 1) % 3;
            }
        }


        /// <summary>
        /// Subscribes and overrides the camera before base.Enter runs.
        /// </summary>
        public override void Enter()
        {
            // Listen for when SotD is hit
            Switchboard.Instance.Subscribe(Messages.UnitAttack.Name, this);

            // Camera speed stuff
            m_oldCamAccel = World.Instance.Camera.Acceleration;
            m_oldCamDecel = World.Instance.Camera.Deceleration;
            m_oldCamSpeed = World.Instance.Camera.Speed;

            World.Instance.Camera.Acceleration = 400.0f;
            World.Instance.Camera.Deceleration = 600.0f;
            World.Instance.Camera.Speed = 150.0f;

            m_lastSotDHealthyAttackCounter = 0;

            base.Enter();     
        }


        public override void RestoreToIndex(int savedCommandIndex)
        {
            // Listen for when SotD is hit
            Switchboard.Instance.Subscribe(Messages.UnitAttack.Name, this);

            // Each value is saved only if it differs from this script's override. Restoring while
            // the override is already applied then does not replace the saved original with 400,
            // 600 or 150.
            if (World.Instance.Camera.Acceleration != 400.0f)
            {
                m_oldCamAccel = World.Instance.Camera.Acceleration;
            }
            if (World.Instance.Camera.Deceleration != 600.0f)
            {
                m_oldCamDecel = World.Instance.Camera.Deceleration;
            }
            if (World.Instance.Camera.Speed != 150.0f)
            {
                m_oldCamSpeed = World.Instance.Camera.Speed;
            }

            World.Instance.Camera.Acceleration = 400.0f;
            World.Instance.Camera.Deceleration = 600.0f;
            World.Instance.Camera.Speed = 150.0f;

            m_lastSotDHealthyAttackCounter = 0;

            base.RestoreToIndex(savedCommandIndex);
        }


        /// <summary>
        /// Undoes both Enter and RestoreToIndex: it unsubscribes and writes back the saved camera
        /// values.
        /// </summary>
        public override void Exit(bool bIsLevelExiting)
        {
            Switchboard.Instance.Unsubscribe(Messages.UnitAttack.Name, this);

            World.Instance.Camera.Acceleration = m_oldCamAccel;
            World.Instance.Camera.Deceleration = m_oldCamDecel;
            World.Instance.Camera.Speed = m_oldCamSpeed;
            
            base.Exit(bIsLevelExiting);
        }

        /// <summary>
        /// Calls PowerUpDemon on every living unit of the player at map position 1. Damage numbers
        /// are hidden during the loop and shown again afterwards. It returns early when
        /// GetPlayerByMapPos returns null.
        /// </summary>
        public class ConvertDemons : InstantCommand
        {
            public override void Enter()
            {
                UnitOwner enemyOwner = Util.GetPlayerByMapPos(1);
                if (enemyOwner == null)
                {
                    return;
                }

                DamageNumber.DisplayEnabled = false;

                for (int i = 0; i < enemyOwner.AliveUnits.Count; i++)
                {
                    Unit enemy = enemyOwner.AliveUnits[i];
                    enemy.PowerUpDemon();

                }

                DamageNumber.DisplayEnabled = true;
            }

            public override void Restore()
            {
            }
        }
    }
}
