/*
 * Scripts the second island level as one long command sequence built in its constructor: an
 * opening cutscene, a kill-all battle in which three shrines stay dormant for the first three
 * rounds, a closing dialogue, and a walk to the exit. Enter and Exit reset the per-visit state:
 * the static summoned-unit slot and the flag read by BattleFinishedGotoScriptMode. The nested
 * command classes poll both players' living units for monk archetypes. The one that listens for
 * UnitSummoned messages also records the summoned unit in the static slot. Tutorial tips are
 * registered once the battle starts, with the monk tip chained behind the tanuki tip.
 */
using System;

using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Messaging;
using AngelXNA.UI;

using Microsoft.Xna.Framework;

using TBS.ScriptCommands;
using TBS.Properties;

namespace TBS
{
    public class Script_Island2 : MapScript
    {
        /// <summary>
        /// Actor name of the enemy cavalry that talks in the cutscenes; it is also one of the six
        /// demons powered up before the battle.
        /// </summary>
        private const string EnemyTalkName = "DemonCav1";

        /// <summary>
        /// Set by WaitForEnd once the battle starts, and cleared again on Enter. While true,
        /// BattleFinishedGotoScriptMode returns false.
        /// </summary>
        private bool m_bScriptWaitingForTrigger1 = false;

        // A crazy hack
        internal static Unit s_summonedUnit = null;

        /// <summary>
        /// Every enemy on this map is blue; mapPos is ignored.
        /// </summary>
        public override UnitArchetype.TeamColor GetEnemyColor(int mapPos)
        {
            return UnitArchetype.TeamColor.Blue;
        }

        public override void Enter()
        {
            base.Enter();

            // The slot is static, so it would otherwise keep a unit from an earlier visit; Exit
            // clears it as well.
            s_summonedUnit = null;
            m_bScriptWaitingForTrigger1 = false;
        }

        public Script_Island2()
        {
            // Runs first, before any power-up or cutscene command, so the talking enemy's
            // animation state is settled before the camera frames it.
            new CallFunc(InitEnemyTeleport);

            new PowerUpDemon("DemonInf1");
            new PowerUpDemon("DemonInf2");
            new PowerUpDemon("DemonArc1");
            new PowerUpDemon("DemonArc2");
            new PowerUpDemon(EnemyTalkName);
            new PowerUpDemon("DemonCav2");

            // Deactivate all of the buildings to start (prevent any shrines from spawning on the first turn)
            new AIBldgHauntEnable("CrowShrineTopLeft", false);
            // All three shrines are turned back on after three full rounds of turns, further down.
            new AIBldgHauntEnable("SalamanderShrineTopLeft", false);
            new AIBldgHauntEnable("TanukiShrineTopRight", false);

            new SetActorVisible("EndArrow", false);

            new TriggerFadeFromBlack(2);

            new DevCommentary("Commentary_Island_2");

            // Initial unit chatter
            new UseCamera("MainCamera", -1);
            new CameraFrameActors(15, "Kurokawa", EnemyTalkName);
            new Timer(0.5f);
            new MoveTo("Kurokawa", "KurokawaMoveTo1");
            new CameraFrameActors(15, "Kurokawa", EnemyTalkName);
            new Timer(0.3f);
            new SpeechBubble("Kurokawa", AllResources.ISLAND_2_1SCNA_KUROKAWA_1);
            // Shifts the talking enemy 0.01 along x from its own position. The later Teleport with
            // -0.01 shifts it back, so the two calls work as a pair and should be changed
            // together.
            new Teleport(EnemyTalkName, EnemyTalkName, new Vector2(0.01f, 0.0f));
            new Timer(0.3f);
            new SpeechBubble(EnemyTalkName, AllResources.ISLAND_2_1SCNA_ENEMYINF_2);
            new SpeechBubble("Kurokawa", AllResources.ISLAND_2_1SCNA_KUROKAWA_3);
            new CameraFrameClear();

            // All three run at once, so the camera blend and the move to start positions happen
            // while the enemy is shifted back.
            new CmdAll(   // parallel commands
                new Teleport(EnemyTalkName, EnemyTalkName, new Vector2(-0.01f, 0.0f)),
                new UseCamera("MainCamera", 0.6f),
                new MoveUnitsToStartPositions(new Vector2(20, -15))
            );

            new SpeechBubble("Hero", AllResources.ISLAND_2_1SCNB_HERO_1);
            new SpeechBubble("Kurokawa", AllResources.ISLAND_2_1SCNB_KUROKAWA_2);
            new SpeechBubble("Hero", AllResources.ISLAND_2_1SCNB_HERO_3);
            new CameraFrameActors(20, "Kurokawa");
            new Timer(0.6f);
            new SpeechBubble("Kurokawa", AllResources.ISLAND_2_1SCNB_KUROKAWA_4);
            new SpeechBubble("Kurokawa", AllResources.ISLAND_2_1SCNB_KUROKAWA_5);
            new SpeechBubble("Kurokawa", AllResources.ISLAND_2_1SCNB_KUROKAWA_6);
            new CameraFrameClear();

            new UseCamera("MainCamera", 0.6f);
            new SpeechBubble("Kurokawa", AllResources.ISLAND_2_1SCNB_KUROKAWA_7);

            new CameraFrameActors(30, "Hero");
            new Timer(0.6f);
            new SpeechBubble("Hero", AllResources.ISLAND_2_1SCNB_HERO_8);
            new SpeechBubble("Hero", AllResources.ISLAND_2_1SCNB_HERO_9);
            new CameraFrameClear();

            // The 0.35 s delay inside the serial queue makes the line start partway through the
            // 0.7 s camera blend instead of waiting for it to finish.
            new CmdAll(
                new UseCamera("MainCamera", 0.7f),
                new CmdQ( // serial commands
                    new Timer(0.35f),
                    new SpeechBubble("Kurokawa", AllResources.ISLAND_2_1SCNB_KUROKAWA_10)
                )
            );
            new SpeechBubble("Kurokawa", AllResources.ISLAND_2_1SCNB_KUROKAWA_11);

            new CmdAll
            (
                new MoveTo("Kurokawa", "KurokawaMoveTo2"),
                new CameraFrameActors(12, "Kurokawa", EnemyTalkName)
            );
            new SpeechBubble("Kurokawa", AllResources.ISLAND_2_1SCNC_KUROKAWA_1);
            new Teleport(EnemyTalkName, EnemyTalkName, new Vector2(0.01f, 0.0f));
            new Timer(0.3f);
            new SpeechBubble("Kurokawa", AllResources.ISLAND_2_1SCNC_KUROKAWA_2);
            new SpeechBubble("Kurokawa", AllResources.ISLAND_2_1SCNC_KUROKAWA_3);
            new SpeechBubble("Kurokawa", AllResources.ISLAND_2_1SCNC_KUROKAWA_4);

            // Kurokawa walks to the exit while the queued enemy line and scene play out.
            // RemoveActor follows only after both branches finish.
            new CmdAll(
                new MoveTo("Kurokawa", "Exit"),
                new CmdQ(
                    new Timer(1.5f),
                    new SpeechBubble(EnemyTalkName, AllResources.ISLAND_2_1SCND_ENEMYINF_2),
                    new SpeechScene("ISLAND_2_1SCND"),
                    new Teleport(EnemyTalkName, EnemyTalkName, new Vector2(-0.01f, 0.0f))
                )
            );

            new RemoveActor("Kurokawa");
            new CameraFrameClear();
            new UseCamera("MainCamera", 0.6f);

            // Battle time
            new StartBattle();
            // Tips are registered only after StartBattle, so none of them can fire during the
            // cutscene.
            new CallFunc(RegisterTips);
            new SetMissionText(AllResources.MISSION_KILLALL);

            // when one side is defeated
            new CallFunc(WaitForEnd);

            // Three pairs of waits for map positions 0 and 1, which is three full rounds. The
            // shrines stay disabled until the seventh wait returns.
            new WaitForPlayerTurn(0);
            new WaitForPlayerTurn(1);
            new WaitForPlayerTurn(0);
            new WaitForPlayerTurn(1);
            new WaitForPlayerTurn(0);
            new WaitForPlayerTurn(1);

            // Activate the buildings
            new AIBldgHauntEnable("CrowShrineTopLeft", true);
            new AIBldgHauntEnable("SalamanderShrineTopLeft", true);
            new AIBldgHauntEnable("TanukiShrineTopRight", true);

            // Blocks until one army is defeated. The battle is then suspended so the closing
            // dialogue plays without turns advancing.
            new WaitForArmyDefeat();
            new SuspendBattle();

            new CameraFrameActors(30, "Hero");
            // Skully is looked up through Script_Island1's finder, shared with the previous island
            // script, rather than by a fixed actor name.
            new SpeechBubble(new Util.FindActor(Script_Island1.GetSkully), AllResources.ISLAND_2_END_SKULLY_1);
            new SpeechBubble("Hero", AllResources.ISLAND_2_END_HERO_2);
            new SpeechBubble(new Util.FindActor(Script_Island1.GetSkully), AllResources.ISLAND_2_END_SKULLY_3);
            new SpeechBubble("Hero", AllResources.ISLAND_2_END_HERO_4);
            new CameraFrameClear();
            new UseCamera("MainCamera", 0.6f);

            // The end trigger is enabled before the arrow is shown and play resumes. The "GoToEnd"
            // message awaited below can then arrive once the player reaches it.
            new CallFunc(Script_Island1.EnableEndTrigger);
            new SetMissionText(AllResources.MISSION_ARROW);
            new SetActorVisible("EndArrow", true);
            new CameraFrameActors(80, "EndArrow");
            new Timer(2);
            new CameraFrameClear();

            new CollectionModeEnable(true);
            new ContinueBattle();
            // Battle continues in collection mode until something sends "GoToEnd".
            new WaitForMsg("GoToEnd");

            AddBookmark();
            new SendMsg(Messages.ModeScriptOnly);

            new SetActorVisible("EndArrow", false);
            // Boundaries are removed before the walk, since the allies must be able to reach
            // "Exit".
            new DestroyBoundaries();

            // Walk both players to the end of the level
            new CmdAll
            (
                new MoveAlliesTo("Exit"),
                new CmdQ
                (
                    new FadeToNight(),
                    new SendMsg(Messages.ModeLevelComplete)
                )
            );
            AddBookmark();
        }

        public override void Exit(bool bIsLevelExiting)
        {
            base.Exit(bIsLevelExiting);
            s_summonedUnit = null;
        }

        /// <summary>
        /// Advances the talking enemy's animation state machine by 0.01 s. It does nothing if the
        /// actor is missing, is not a Unit, or has no state machine.
        /// </summary>
        private void InitEnemyTeleport()
        {
            Unit enemyTalk = Actor.GetNamed(EnemyTalkName) as Unit;
            if (enemyTalk != null && enemyTalk.AnimSM != null)
            {
                enemyTalk.AnimSM.Update(0.01f);
            }
        }

        /// <summary>
        /// The tanuki tip waits on WaitForTanuki, then plays its own command queue: suspend, frame
        /// the player's tanuki and then Skully with dialogue, and resume. The monk tip is made a
        /// prerequisite-dependent of it, so it cannot appear before the tanuki tip.
        /// </summary>
        private void RegisterTips()
        {
            TutorialTip tTanuki = new TT_WaitForCommand("Island2TanukiIntro", new WaitForTanuki(),
                new CmdQ(
                        new SuspendBattle(false),
                        new CameraFrameActors(25, new Util.FindActor(Util.FindPlayerTanuki)),
                        new Timer(0.8f),
                        new SpeechBubble(new Util.FindActor(Util.FindPlayerTanuki), AllResources.ISLAND_2_MONK_TANUKI_1),
                        new SpeechBubble(new Util.FindActor(Util.FindPlayerTanuki), AllResources.ISLAND_2_MONK_TANUKI_2),
                        new CameraFrameActors(30, new Util.FindActor(Script_Island1.GetSkully)),
                        new Timer(1.0f),
                        new SpeechBubble(new Util.FindActor(Script_Island1.GetSkully), AllResources.ISLAND_2_MONK_SKULLY_3),
                        new SpeechBubble(new Util.FindActor(Script_Island1.GetSkully), AllResources.ISLAND_2_MONK_SKULLY_4),
                        new CameraFrameClear(),
                        new ContinueBattle(false)
                )
            );

            TutorialTipManager.Instance.RegisterTip(tTanuki);

            TutorialTip tMonk = new TT_ProgressMonk();
            tMonk.AddPreRequisite(tTanuki);

            TutorialTipManager.Instance.RegisterTip(tMonk);
        }

        #region Script functionality

        /// <summary>
        /// Returns false from the moment WaitForEnd runs until the next Enter.
        /// </summary>
        public override bool BattleFinishedGotoScriptMode()
        {
            return !m_bScriptWaitingForTrigger1;
        }

        private void WaitForEnd()
        {
            m_bScriptWaitingForTrigger1 = true;
        }

        #endregion Script functionality

        #region Script Commands

        #region Tip helpers

        /// <summary>
        /// Completes once a unit is summoned while either player has a living tanuki monk. It keeps
        /// that unit in Script_Island2.s_summonedUnit.
        /// </summary>
        public class WaitForTanukiAndSummon : Command, IMessageListener
        {
            private bool m_bReady;

            public override void Enter()
            {
                // Clears readiness on every Enter, so a reused command waits for a fresh summon.
                m_bReady = false;

                // Subscription is bound to Enter/Exit. Without the Exit unsubscribe, the listener
                // would keep receiving summons after the command ends.
                Switchboard.Instance.Subscribe(Messages.UnitSummoned.Name, this);
            }

            public override void Exit(bool bIsLevelExiting)
            {
                Switchboard.Instance.Unsubscribe(Messages.UnitSummoned.Name, this);
            }

            /// <summary>
            /// Checks map positions 0 and 1 in turn and returns the first living tanuki monk. For
            /// example, if player 0 has none and player 1 has one, player 1's monk is returned. It
            /// returns null when no player has one.
            /// </summary>
            public static Actor HasAnyTanuki()
            {
                for (int iPlayer = 0; iPlayer < 2; ++iPlayer)
                {
                    UnitOwner player = Util.GetPlayerByMapPos(iPlayer);

                    if (player != null)
                    {
                        for (int iMon = 0; iMon < player.AliveUnits.Count; ++iMon)
                        {
                            Unit mon = player.AliveUnits[iMon];

                            if (mon != null)
                            {
                                if (mon.GetArchetype() is UnitArchetype_TanukiMonk) // Ack, this hack should be pushed to the unit archetype
                                {
                                    return mon;
                                }
                            }
                        }
                    }
                }

                return null;
            }

            public override bool IsComplete()
            {
                // Readiness alone is not enough; completion is also held back while the sequencer
                // is in the start-of-turn phase.
                return m_bReady && !DelegateSequencer.IsInStartTurn();
            }

            public void ReceiveMessage(Message message)
            {
                if (message != null && message.Name == Messages.UnitSummoned.Name)
                {
                    // A summon only counts while some tanuki monk is alive on either side. The
                    // check is made at the moment the message arrives, not later.
                    if (HasAnyTanuki() != null)
                    {
                        Unit summoned = message.Sender as Unit;

                        if (summoned != null)
                        {
                            // HACK? Using Archetype as opposed to Behavior
                            if (summoned.GetArchetype() is UnitArchetype_Archer ||
                                summoned.GetArchetype() is UnitArchetype_Infantry ||
                                summoned.GetArchetype() is UnitArchetype_Cavalry)
                            {
                                m_bReady = true;
                                Script_Island2.s_summonedUnit = summoned;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Has no message handling. It polls every frame until a tanuki monk and a crow monk are
        /// both alive, on either side, outside the start-of-turn phase.
        /// </summary>
        public class WaitForTanukiAndCrow : Command
        {
            /// <summary>
            /// Same scan as HasAnyTanuki, but it matches the crow monk archetype.
            /// </summary>
            public static Actor HasAnyCrow()
            {
                for (int iPlayer = 0; iPlayer < 2; ++iPlayer)
                {
                    UnitOwner player = Util.GetPlayerByMapPos(iPlayer);

                    if (player != null)
                    {
                        for (int iMon = 0; iMon < player.AliveUnits.Count; ++iMon)
                        {
                            Unit mon = player.AliveUnits[iMon];

                            if (mon != null)
                            {
                                if (mon.GetArchetype() is UnitArchetype_CrowMonk) // Ack, this hack should be pushed to the unit archetype
                                {
                                    return mon;
                                }
                            }
                        }
                    }
                }

                return null;
            }

            public override bool IsComplete()
            {
                // The tanuki check comes first, so the crow scan is skipped whenever no tanuki is
                // alive.
                return (WaitForTanukiAndSummon.HasAnyTanuki() != null) &&
                    (HasAnyCrow() != null) &&
                    !DelegateSequencer.IsInStartTurn();
            }
        }

        #endregion Tip helpers

        /// <summary>
        /// Has the Actor-returning shape that actor lookups use. It reads whatever unit the summon
        /// listener last stored, or null.
        /// </summary>
        private Actor GetSummonedUnit()
        {
            return s_summonedUnit;
        }

        private void ClearSummonedUnit()
        {
            s_summonedUnit = null;
        }

        #endregion Script Commands
    }
}
