/*
 * Drives one scripted battle map from start to finish, using script commands that the constructor
 * creates in the order they should run. The sequence is an intro camera tour and dialogue, then
 * the battle with the enemy's wait2–wait6 objectives switched off, an ambush cutscene after two
 * turn exchanges, ten rounds that may each add a reinforcement wave, and a closing scene.
 * Tutorial-tip wrappers registered early in the sequence run side scenes: approaching the bridge,
 * and ending the level when the hero reaches the end or the battle finishes. Enter and
 * RestoreToIndex rebuild the shared list of reinforcement destinations, and Exit clears it.
 * FindMoveTo draws destinations from that list without repeats, and GetQuip draws lines without
 * repeats until every line has been used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AngelXNA.Actors;
using AngelXNA.UI;
using AngelXNA.Util;
using TBS.Properties;
using AngelXNA.Infrastructure;
using AngelXNA.Messaging;

namespace TBS
{
    /// <summary>
    /// Scripted mission whose constructor builds the whole command sequence, and whose other
    /// members supply the delegates and lookups those commands call while running.
    /// </summary>
    public class Script_Spring2 : MapScript
    {
        public override UnitArchetype.TeamColor GetEnemyColor(int mapPos)
        {
            return UnitArchetype.TeamColor.Purple;
        }

        /// <summary>
        /// Twelve destination actors named SpawnMoveTo1 to SpawnMoveTo12, in that order; the
        /// fallback in FindMoveTo relies on indices 2, 5, 8 and 11 existing.
        /// </summary>
        List<Actor> m_reinforcementMoveTos;
        /// <summary>
        /// Indices into m_reinforcementMoveTos that FindMoveTo has not drawn yet; each draw removes
        /// one, and the list is refilled when it runs out.
        /// </summary>
        List<int> m_remainingReinforcementIdxs;

        /// <summary>
        /// Indices into HeroScrollQuips already handed out, so GetQuip can avoid repeats.
        /// </summary>
        List<int> m_usedHeroQuips = new List<int>();
        /// <summary>
        /// Indices into RecruitScrollQuips already handed out.
        /// </summary>
        List<int> m_usedEnemyQuips = new List<int>();

        enum QuipType { HERO, ENEMY }

        public Script_Spring2()
        {
            new ScriptCommands.TriggerFadeFromBlack(2);
            new ScriptCommands.UseCamera("MainCamera");

            new ScriptCommands.DevCommentary("Commentary_Spring_2");

            new ScriptCommands.SetActorVisible("GoArrow1", false);
            // Runs before RegisterWaitForBridge, so the general is set up before any bridge tip
            // can fire.
            new AwakenGeneral(0, Unit.AwakenPurpose.NOT_AVAILABLE);
            // CallFunc puts tip registration into the command sequence, so the bridge tips become
            // active only once the script reaches this point, not when the constructor runs.
            new ScriptCommands.CallFunc(RegisterWaitForBridge);

            // Survey the land
            new ScriptCommands.Timer(2);
            // Camera tour: each Timer holds the previous shot before the next UseCamera cuts or
            // blends away from it.
            new ScriptCommands.UseCamera("BridgeCam");
            new ScriptCommands.Timer(0.8f);
            new ScriptCommands.UseCamera("EnemyCam2", 0.4f);
            new ScriptCommands.Timer(0.7f);
            new ScriptCommands.UseCamera("EnemyCam3", 0.3f);
            new ScriptCommands.Timer(0.5f);
            new ScriptCommands.UseCamera("EnemyCam4", 0.6f);
            new ScriptCommands.Timer(0.6f);

            new ScriptCommands.UseCamera("IntroTalkCam", 1f);
            new ScriptCommands.SpeechBubble(ScriptCommands.Util.FindLastPlayerCavalry, AllResources.SPRING_2_1_CAV_RESURRECT); // resurrect
            new ScriptCommands.SpeechBubble(ScriptCommands.Util.FindPlayerGeneral, AllResources.SPRING_2_1_HERO_GIVEUP); // give up

            // SCENE purpose with updatePosition false keeps the main camera for this dialogue without
            // making it the default battle camera.
            new ScriptCommands.UseCamera("MainCamera", -1, false, ScriptCommands.UseCamera.CamPurpose.SCENE);
            // The finder delegates are resolved when the command runs, so the frame covers
            // whichever units exist at that moment.
            new ScriptCommands.CameraFrameActors(15, ScriptCommands.Util.FindLastPlayerCavalry, ScriptCommands.Util.FindPlayerGeneral,
                                                 ScriptCommands.Util.FindAIInfantry, ScriptCommands.Util.FindAICavalry);
            new ScriptCommands.SpeechBubble(ScriptCommands.Util.FindAIInfantry, AllResources.SPRING_2_1_ENEMYINF_SHUTUP); // Shut it!

            // Hero proposes solution.
            new CmdAll(
                new ScriptCommands.SpeechBubble(ScriptCommands.Util.FindPlayerGeneral, AllResources.SPRING_2_1_HERO_BRIDGE), // bring material for build bridge
                new ScriptCommands.SetActorVisible("GoArrow1", true),
                new CmdQ(
                    new ScriptCommands.Timer(1),
                    new ScriptCommands.CameraFrameClear(),
                    new ScriptCommands.UseCamera("BridgeCam", 1f)
                    )
                );

            // Archer says easy, shit to move
            new CmdAll(
                new ScriptCommands.UseCamera("MainCamera", 0.75f),
                new ScriptCommands.SpeechBubble(ScriptCommands.Util.FindPlayerArcher, AllResources.SPRING_2_1_ARCHER_EASY), // easy as dismounting horse, bit of muscle
                new ScriptCommands.SetActorVisible("GoArrow1", false)
                );
            // Battle starts only after the intro dialogue has finished.
            new ScriptCommands.StartBattle();
            new ScriptCommands.SetMissionText(AllResources.MISSION_BRIDGE); // hold until bridge completed

            // Boundaries are created after StartBattle and before the thorn tips are registered,
            // so those tips can only trigger during play.
            new ScriptCommands.CreateBoundaries();
            new ScriptCommands.CallFunc(RegisterDefenseThornScene);
            new ScriptCommands.CallFunc(RegisterOffenseThornScene);

            // Ignore wait2 to wait6 prior to bridge hit
            new ScriptCommands.AIObjectiveMoveEnable("wait2", false);
            // These enemies stay in place until WaitForCloseToBridge turns wait3 and wait4 back
            // on; wait2, wait5 and wait6 stay disabled in this sequence.
            new ScriptCommands.AIObjectiveMoveEnable("wait3", false);
            new ScriptCommands.AIObjectiveMoveEnable("wait4", false);
            new ScriptCommands.AIObjectiveMoveEnable("wait5", false);
            new ScriptCommands.AIObjectiveMoveEnable("wait6", false);

            // The waits alternate between map positions 1 and 0, which gives two full exchanges of
            // turns before the ambush cutscene.
            new WaitForPlayerTurn(1);
            new WaitForPlayerTurn(0);
            new WaitForPlayerTurn(1);
            new WaitForPlayerTurn(0);

            // Bookmark between the opening and the first reinforcement cutscene, so a restore can
            // resume from here.
            AddBookmark();

            // The cutscene suspends the battle and removes the boundaries, then restores both in
            // reverse order before ContinueBattle.
            new ScriptCommands.SuspendBattle();
            new ScriptCommands.DestroyBoundaries();

            // Archer hears enemy chopping down a tree
            new ScriptCommands.CameraFrameActors(20, ScriptCommands.Util.FindPlayerArcherFallback);
            // The fallback finder is used here, so the line still has a speaker if the usual
            // archer is not available.
            new ScriptCommands.SpeechBubble(ScriptCommands.Util.FindPlayerArcherFallback, AllResources.SPRING_2_2_ARCHER_HEAR); // I hear something

            // Enemy reinforcement pops up
            new CmdAll(
                new ScriptCommands.UseCamera("SpawnCam_Bottom", 1.5f),
                new ScriptCommands.SpawnMsg(1, "first_batch"),
                new CmdQ(
                    new ScriptCommands.Timer(1.5f),
                    new ScriptCommands.SpeechBubble(ScriptCommands.Util.FindLastAIInfantry, AllResources.SPRING_2_2_ENEMYINF_THREAT),   // Can smell you
                    new ScriptCommands.SpeechBubble(ScriptCommands.Util.FindLastAIInfantry, AllResources.SPRING_2_2_ENEMYINF_STAYAWAY) // Stay away from bridge
                    )
                );
            
            // Hero mocks enemy
            new ScriptCommands.UseCamera("MainCamera", -1f, false);
            // The main camera is used with updatePosition false, so the framing only lasts for
            // this exchange.
            new ScriptCommands.CameraFrameActors(30, ScriptCommands.Util.FindPlayerGeneral, ScriptCommands.Util.FindPlayerArcher);
            new ScriptCommands.SpeechBubble(ScriptCommands.Util.FindPlayerGeneral, AllResources.SPRING_2_2_HERO_UM); // Um, Deke?
            new ScriptCommands.SpeechBubble(ScriptCommands.Util.FindPlayerArcherFallback, AllResources.SPRING_2_2_ARCHER_LIKES);   // Books and fish, too.

            // Infantry taunts end
            new ScriptCommands.UseCamera("SpawnCam_Bottom", 0.5f);
            new ScriptCommands.SpeechBubble(ScriptCommands.Util.FindLastAIInfantry, AllResources.SPRING_2_2_ENEMYINF_BONES);        // Danger that close, end up like Bones

            // Hero orders cavalry
            new ScriptCommands.UseCamera("MainCamera", -1f, false);
            new ScriptCommands.CameraFrameActors(30, ScriptCommands.Util.FindPlayerCavalry);

            // The camera frames FindPlayerCavalry, but the line goes to the fallback finder so
            // that someone speaks even when that lookup finds nothing.
            new ScriptCommands.SpeechBubble(ScriptCommands.Util.FindPlayerCavalryFallback, AllResources.SPRING_2_2_CAV_MOVE);       // Come on, Keina; blocking bridge

            // Back to battle
            new ScriptCommands.CameraFrameClear();
            new ScriptCommands.CreateBoundaries();
            new ScriptCommands.ContinueBattle();

            // The mission text is set again because the cutscene interrupted the battle.
            new ScriptCommands.SetMissionText(AllResources.MISSION_BRIDGE); // hold until bridge completed

            // Even i adds two exchanges of turns and odd i adds one, so the ten passes add 15
            // exchanges and 10 chances to spawn a wave.
            for (int i = 0; i < 10; i++)
            {
                new WaitForPlayerTurn(1); new WaitForPlayerTurn(0);
                if (i % 2 == 0) { new WaitForPlayerTurn(1); new WaitForPlayerTurn(0); }
                // Only queues a Conditional; whether a wave actually spawns is decided when the
                // script reaches it.
                CreateScriptForPossibleSpawnWave();
            }

            AddBookmark();
            // Reached only after all ten wave checks have been queued.
            new ScriptCommands.WaitForBattleFinished();

            AddBookmark();
            // Puts the level into script-only mode so the closing scene plays without battle
            // input.
            new ScriptCommands.SendMsg(Messages.ModeScriptOnly);

            new ScriptCommands.DestroyBoundaries();
            // Same ending as WaitForBridgeTrigger and WaitForUnitsDefeatTriggerEndScene, so the
            // level ends the same way whichever path finishes it.
            new ScriptCommands.SpeechBubble(ScriptCommands.Util.FindPlayerGeneral, AllResources.SPRING_2_5_HERO_SUCCESS);
            new CmdAll(
                new ScriptCommands.MoveAlliesTo("End"),
                new CmdQ(
                    new ScriptCommands.FadeToNight(),
                    new ScriptCommands.SendMsg(Messages.ModeLevelComplete)
                    )
                );

            AddBookmark();
        }

        /// <summary>
        /// Queues one guarded reinforcement cutscene. GetQuip runs here, when the script is built,
        /// so all ten waves get their lines up front. The 10 enemy quips are all distinct, while
        /// the 7 hero quips run out and the last three waves get repeats.
        /// </summary>
        private void CreateScriptForPossibleSpawnWave()
        {
            new ScriptCommands.Conditional(
                NeedMoreEnemiesAndNoTutorialTipsActive,
                new CmdQ(
                    new ScriptCommands.SuspendBattle(),
                    new ScriptCommands.DestroyBoundaries(),
                    new ScriptCommands.UseCamera("SpawnCam_Bottom"),

                    new ScriptCommands.SpawnMsg(1, "after"),
                    new CmdAll(
                        new ScriptCommands.MoveTo(FindSpawnedCavalry0, FindMoveTo),
                        new ScriptCommands.MoveTo(FindSpawnedCavalry1, FindMoveTo),
                        new ScriptCommands.MoveTo(FindSpawnedCavalry2, FindMoveTo)
                        ),

                    new ScriptCommands.SpeechBubble(ScriptCommands.Util.FindLastAICavalry, GetQuip(QuipType.ENEMY)),
                    new ScriptCommands.UseCamera("MainCamera", -1f, false, ScriptCommands.UseCamera.CamPurpose.BATTLE),
                    new ScriptCommands.CameraFrameActors(20, ScriptCommands.Util.FindPlayerGeneral),
                    new ScriptCommands.SpeechBubble(ScriptCommands.Util.FindPlayerGeneral, GetQuip(QuipType.HERO)),
                    new ScriptCommands.CameraFrameClear(),

                    new ScriptCommands.CreateBoundaries(),
                    new ScriptCommands.ContinueBattle(),
                    new ScriptCommands.SetMissionText(AllResources.MISSION_BRIDGE)
                    )
                );
        }

        /// <summary>
        /// A wave also waits while a tutorial tip is active, so the two scenes never overlap.
        /// </summary>
        bool NeedMoreEnemiesAndNoTutorialTipsActive()
        {
            return NeedMoreEnemies() &&
                   !TutorialTipManager.Instance.IsTipActive();
        }

        bool NeedMoreEnemies()
        {
            // Counts units of the owner at map position 1, the owner whose units SpawnMsg(1, …)
            // creates. A missing owner counts as needing more.
            UnitOwner player = ScriptCommands.Util.GetPlayerByMapPos(1);
            // A wave needs fewer than 16 live units and fewer than 33 ever fielded: 10 alive with
            // 22 dead gives 32 and passes, while 10 alive with 23 dead gives 33 and fails.
            return (player == null ||
                    (player.AliveUnits.Count < 16 && player.AliveUnits.Count + player.DeadUnits.Count < 33));
        }

        #region MoveTo finding

        /// <summary>
        /// Parameterless wrappers, so each MoveTo can take a delegate for a different recently
        /// spawned cavalry unit.
        /// </summary>
        public static Actor FindSpawnedCavalry0() { return FindSpawnedCavalry(0); }
        public static Actor FindSpawnedCavalry1() { return FindSpawnedCavalry(1); }
        public static Actor FindSpawnedCavalry2() { return FindSpawnedCavalry(2); }

        /// <summary>
        /// Walks AliveUnits from the back and returns the cavalry unit fromEnd places from the end.
        /// For [infantry, cavA, archer, cavB], 0 gives cavB, 1 gives cavA and 2 gives null.
        /// </summary>
        public static Actor FindSpawnedCavalry(int fromEnd)
        {
            UnitOwner player = ScriptCommands.Util.GetPlayerByMapPos(1);
            int curIdx = 0;
            for (int unitIdx = player.AliveUnits.Count - 1; unitIdx >= 0; unitIdx--)
            {
                UnitArchetype arch = player.AliveUnits[unitIdx].GetArchetype();
                if (arch is UnitArchetype_Cavalry)
                {
                    if (curIdx == fromEnd)
                    {
                        return player.AliveUnits[unitIdx];
                    }

                    curIdx++;
                }
            }

            return null;
        }

        /// <summary>
        /// Picks a destination for a spawned cavalry unit. It draws remaining indices at random and
        /// rejects any point within 3 units of a live unit of owner 1. Rejected indices are also
        /// used up until the list is refilled, so the three MoveTo calls in one wave get different
        /// points.
        /// </summary>
        Actor FindMoveTo()
        {
            // Get the list of possible move-tos
            if (m_remainingReinforcementIdxs.Count == 0)
                PopulateReinforcementMoveToIdxs();

            // Pick a new position that nobody is near
            while (m_remainingReinforcementIdxs.Count > 0)
            {
                // The upper bound is exclusive, as its use as a list index requires.
                int randomIdx = MathUtil.RandomInt(0, m_remainingReinforcementIdxs.Count);
                int matchingEnumIdx = m_remainingReinforcementIdxs[randomIdx];
                // Removing the index before checking it means a rejected point is not retried
                // during the same cycle.
                m_remainingReinforcementIdxs.RemoveAt(randomIdx);

                UnitOwner player = ScriptCommands.Util.GetPlayerByMapPos(1);
                Actor moveTo = m_reinforcementMoveTos[matchingEnumIdx];

                // When the owner or actor is missing, the candidate is discarded and the loop
                // moves on to another.
                if (player != null &&
                    moveTo != null)
                {
                    bool bProspectCloseToAUnit = false;
                    for (int unitIdx = 0; unitIdx < player.AliveUnits.Count; unitIdx++)
                    {
                        Unit other = player.AliveUnits[unitIdx];
                        float lengthSq = (other.Position - moveTo.Position).LengthSquared();
                        // Squared distance avoids a square root: a unit at offset (2, 2) gives 8,
                        // below 9, so the point is rejected.
                        if (lengthSq < 3 * 3)
                        {
                            bProspectCloseToAUnit = true;
                            break;
                        }
                    }

                    if (bProspectCloseToAUnit == false)
                    {
                        return moveTo;
                    }
                }
            }

            // If we didn't get one, try a more random one
            int cycle = MathUtil.RandomInt(0,4);
            // Used only when the loop has emptied the index list without finding a clear point. It
            // picks SpawnMoveTo3, 6, 9 or 12 even if a unit is standing there, and the next call
            // refills the list.
            switch(cycle)
            {
                case 0:
                    return m_reinforcementMoveTos[2];
                case 1:
                    return m_reinforcementMoveTos[5];
                case 2:
                    return m_reinforcementMoveTos[8];
                default:
                    return m_reinforcementMoveTos[11];
            }
        }

        #endregion

        #region Saving

        /// <summary>
        /// The destination actors are looked up once the level is entered, not in the constructor.
        /// </summary>
        public override void Enter()
        {
            base.Enter();
            CreateReinforcementMoveToList();
        }

        /// <summary>
        /// A restore rebuilds the list without the game having passed through Enter.
        /// </summary>
        public override void RestoreToIndex(int savedCommandIndex)
        {
            base.RestoreToIndex(savedCommandIndex);
            CreateReinforcementMoveToList();
        }

        /// <summary>
        /// Fills the destination list only while it is empty, so repeated calls keep the same
        /// actors. It then fills the index list with 0 to 11 when that list is new or fully
        /// drained.
        /// </summary>
        void CreateReinforcementMoveToList()
        {
            if (m_reinforcementMoveTos == null)
            {
                m_reinforcementMoveTos = new List<Actor>(12);
            }

            if (m_reinforcementMoveTos.Count == 0)
            {
                m_reinforcementMoveTos.Clear();

                m_reinforcementMoveTos.Add(Actor.GetNamed("SpawnMoveTo1"));
                m_reinforcementMoveTos.Add(Actor.GetNamed("SpawnMoveTo2"));
                m_reinforcementMoveTos.Add(Actor.GetNamed("SpawnMoveTo3"));
                m_reinforcementMoveTos.Add(Actor.GetNamed("SpawnMoveTo4"));
                m_reinforcementMoveTos.Add(Actor.GetNamed("SpawnMoveTo5"));
                m_reinforcementMoveTos.Add(Actor.GetNamed("SpawnMoveTo6"));
                m_reinforcementMoveTos.Add(Actor.GetNamed("SpawnMoveTo7"));
                m_reinforcementMoveTos.Add(Actor.GetNamed("SpawnMoveTo8"));
                m_reinforcementMoveTos.Add(Actor.GetNamed("SpawnMoveTo9"));
                m_reinforcementMoveTos.Add(Actor.GetNamed("SpawnMoveTo10"));
                m_reinforcementMoveTos.Add(Actor.GetNamed("SpawnMoveTo11"));
                m_reinforcementMoveTos.Add(Actor.GetNamed("SpawnMoveTo12"));
            }

            if (m_remainingReinforcementIdxs == null)
            {
                m_remainingReinforcementIdxs = new List<int>(m_reinforcementMoveTos.Count);
            }

            if (m_remainingReinforcementIdxs.Count != m_reinforcementMoveTos.Count)
            {
                PopulateReinforcementMoveToIdxs();
            }
        }

        /// <summary>
        /// Appends every index, so callers call it only when the list is empty, otherwise indices
        /// would be duplicated.
        /// </summary>
        void PopulateReinforcementMoveToIdxs()
        {
            for (int idx = 0; idx < m_reinforcementMoveTos.Count; idx++)
            {
                m_remainingReinforcementIdxs.Add(idx);
            }
        }

        /// <summary>
        /// Clearing here makes the next Enter look the actors up again instead of reusing ones from
        /// this level.
        /// </summary>
        public override void Exit(bool bIsLevelExiting)
        {
            base.Exit(bIsLevelExiting);
            m_reinforcementMoveTos.Clear();
        }

        #endregion

        #region Scene callbacks

        /// <summary>
        /// Registers the three scene tips; whichever becomes ready is handled by
        /// TutorialTipManager.
        /// </summary>
        void RegisterWaitForBridge()
        {
            TutorialTipManager.Instance.RegisterTip(new WaitForCloseToBridge());
            TutorialTipManager.Instance.RegisterTip(new WaitForBridgeTrigger());
            TutorialTipManager.Instance.RegisterTip(new WaitForUnitsDefeatTriggerEndScene());
        }

        /// <summary>
        /// Registers a one-off scene for thorn damage, and the unit returned by GetDamagedUnit
        /// speaks when the scene plays. PlayerTriggeredThornDefense records in campaign options
        /// that the scene was shown.
        /// </summary>
        public static void RegisterDefenseThornScene()
        {
            WaitForThornDamage waitForDamage = new WaitForThornDamage(0, true);
            TT_WaitForCommand tip = new TT_WaitForCommand("Spring2_AllyThornDamage", waitForDamage,
            new CmdQ(
                new ScriptCommands.SuspendBattle(false),
                new ScriptCommands.SpeechBubble(new ScriptCommands.Util.FindActor(waitForDamage.GetDamagedUnit), AllResources.SPRING_2_0_DAMAGED_OUCH), // Ouch! I told you that this was going to happen.
                new ScriptCommands.SpeechBubble(ScriptCommands.Util.FindPlayerGeneral, AllResources.SPRING_2_0_HERO_MANUP), // Man up!
                new ScriptCommands.SpeechBubble(new ScriptCommands.Util.FindActor(waitForDamage.GetDamagedUnit), AllResources.SPRING_2_0_DAMAGED_OK), // Okay, I'll be more careful...
                new ScriptCommands.CallFunc(PlayerTriggeredThornDefense),
                new ScriptCommands.ContinueBattle(false)
                ), typeof(UnitOwner_AI));
            TutorialTipManager.Instance.RegisterTip(tip);
        }

        /// <summary>
        /// Counterpart to the defense scene: the damaged unit and the attacker each say a line, and
        /// the campaign flag for the offense tip is set.
        /// </summary>
        public static void RegisterOffenseThornScene()
        {
            WaitForThornDamage waitForDamage = new WaitForThornDamage(1);
            TT_WaitForCommand tip = new TT_WaitForCommand("Scene2_EnemyThornDamage", waitForDamage,
            new CmdQ(
                new ScriptCommands.SuspendBattle(false),
                new ScriptCommands.SpeechBubble(new ScriptCommands.Util.FindActor(waitForDamage.GetDamagedUnit), AllResources.SPRING_2_0_DAMAGED_THORNS), // Oww! It's got thorns.
                new ScriptCommands.SpeechBubble(new ScriptCommands.Util.FindActor(waitForDamage.GetAttackingUnit), AllResources.SPRING_2_0_ATTACKER_THORNS), // I warned you not to hit it.
                new ScriptCommands.CallFunc(PlayerTriggeredThornOffense),
                new ScriptCommands.ContinueBattle(false)
                ),
            typeof(UnitOwner_Player));
            TutorialTipManager.Instance.RegisterTip(tip);
        }

        /// <summary>
        /// These flags live in TBSOptionsCampaign, so they stay set outside this level.
        /// </summary>
        public static void PlayerTriggeredThornOffense() { TBSOptionsCampaign.Instance.PlayerThornOffenseTip = true; }
        public static void PlayerTriggeredThornDefense() { TBSOptionsCampaign.Instance.PlayerThornDefenseTip = true; }

        #endregion

        #region Quips

        /// <summary>
        /// Returns a random line of the requested kind. Until every line has been used it re-rolls
        /// past used indices, and after that any line may repeat, e.g. the eighth hero quip is
        /// uniformly random.
        /// </summary>
        string GetQuip(QuipType type)
        {
            string[] allQuips;
            List<int> usedQuips;

            if (type == QuipType.HERO)
            {
                allQuips = HeroScrollQuips;
                usedQuips = m_usedHeroQuips;
            }
            else
            {
                allQuips = RecruitScrollQuips;
                usedQuips = m_usedEnemyQuips;
            }

            int newIdx = MathUtil.RandomInt(0, allQuips.Length);
            // This guard stops the re-roll loop from spinning forever once every index is in
            // usedQuips.
            if (usedQuips.Count < allQuips.Length)
            {
                while (usedQuips.Contains(newIdx))
                {
                    newIdx = MathUtil.RandomInt(0, allQuips.Length);
                }
                usedQuips.Add(newIdx);
            }

            return allQuips[newIdx];
        }

        /// <summary>
        /// Seven hero lines, one per wave until they run out.
        /// </summary>
        static string[] HeroScrollQuips =
        { 
            AllResources.SPRING_2_0_HEROQUIP_1,
            AllResources.SPRING_2_0_HEROQUIP_2,
            AllResources.SPRING_2_0_HEROQUIP_3,
            AllResources.SPRING_2_0_HEROQUIP_4,
            AllResources.SPRING_2_0_HEROQUIP_5,
            AllResources.SPRING_2_0_HEROQUIP_6,
            AllResources.SPRING_2_0_HEROQUIP_7
        };

        /// <summary>
        /// Ten recruit lines, exactly enough for the ten possible waves.
        /// </summary>
        static string[] RecruitScrollQuips =
        {
            AllResources.SPRING_2_0_RECRUITQUIP_1,
            AllResources.SPRING_2_0_RECRUITQUIP_2,
            AllResources.SPRING_2_0_RECRUITQUIP_3,
            AllResources.SPRING_2_0_RECRUITQUIP_4,
            AllResources.SPRING_2_0_RECRUITQUIP_5,
            AllResources.SPRING_2_0_RECRUITQUIP_6,
            AllResources.SPRING_2_0_RECRUITQUIP_7,
            AllResources.SPRING_2_0_RECRUITQUIP_8,
            AllResources.SPRING_2_0_RECRUITQUIP_9,
            AllResources.SPRING_2_0_RECRUITQUIP_10
        };

        #endregion
    }

    /// <summary>
    /// Tip that plays the bridge-approach scene when a CloseToBridge message arrives or when wait3
    /// or wait4 is hurt, but only during the player's turn with at least 5 orders left.
    /// </summary>
    public class WaitForCloseToBridge : TT_CommandWrapper, IMessageListener
    {
        bool m_bMsgReceived;
        Unit m_enemy1;
        Unit m_enemy2;

        public WaitForCloseToBridge()
            : base(null)
        {
            // The scene spawns the last batch and moves wait4 and wait3 only if they are still
            // locked, then re-enables their objective moves so the AI can use them from here on.
            m_command = new CmdQ(
                    new ScriptCommands.SuspendBattle(false),
                    new ScriptCommands.DestroyBoundaries(),
                    
                    new ScriptCommands.CameraFrameActors(20, "BridgeSpawnMoveTo1", "BridgeSpawnMoveTo2"),
                    new CmdAll(
                        new ScriptCommands.SpawnMsg(1, "last_batch"),
                        new ScriptCommands.Conditional(IsWait4EnemyLocked,
                            new ScriptCommands.MoveTo("wait4", "CavMoveTo1")),
                        new ScriptCommands.Conditional(IsWait3EnemyLocked,
                            new ScriptCommands.MoveTo("wait3", "CavMoveTo2"))
                        ),
                    new ScriptCommands.SpeechBubble(ScriptCommands.Util.FindLastAIArcher, AllResources.SPRING_2_4_ENEMYARCH_ATTACK), // Attack, don't cross bridge!
                    
                    new ScriptCommands.CameraFrameClear(),

                    new ScriptCommands.AIObjectiveMoveEnable("wait3", true),
                    new ScriptCommands.AIObjectiveMoveEnable("wait4", true),
                    new ScriptCommands.SetActorVisible("GoArrow1", true),

                    new ScriptCommands.CreateBoundaries(),
                    new ScriptCommands.ContinueBattle(false)
                );

            // Creating the CmdQ also queued it in the default script, so this removes that last
            // entry and the scene runs only when the tip fires.
            MapScript.s_internalDefaultScript.internalRemoveLast(1);
            Switchboard.Instance.Subscribe("CloseToBridge", this);
        }

        /// <summary>
        /// Locked means the unit exists but its AI may not move it; a unit that is missing or
        /// already free is left alone.
        /// </summary>
        public bool IsWait4EnemyLocked()
        {
            Unit wait4 = Actor.GetNamed("wait4") as Unit;
            return wait4 != null &&
                   !wait4.AIAllowMovement;
        }

        public bool IsWait3EnemyLocked()
        {
            Unit wait3 = Actor.GetNamed("wait3") as Unit;
            return wait3 != null &&
                   !wait3.AIAllowMovement;
        }
        #region IMessageListener Members

        public void ReceiveMessage(Message message)
        {
            m_bMsgReceived = true;
        }

        #endregion

        /// <summary>
        /// Returns true once the message has arrived. On the first call it only caches wait3 and
        /// wait4; on later calls it reports either one as hurt if its Health is below HealthMax. A
        /// lookup that returns null is retried on the next call.
        /// </summary>
        public override bool HasRequirements()
        {
            if (m_bMsgReceived)
                return true;

            if (m_enemy1 == null)
            {
                m_enemy1 = Actor.GetNamed("wait3") as Unit;
            }
            else if (m_enemy1.Health < m_enemy1.HealthMax)
            {
                return true;
            }

            if (m_enemy2 == null)
            {
                m_enemy2 = Actor.GetNamed("wait4") as Unit;
            }
            else if (m_enemy2.Health < m_enemy2.HealthMax)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Blocks the scene while paused, outside ROUND_PLAY and ROUND_ENTER, on an AI turn, or
        /// when fewer than 5 orders remain.
        /// </summary>
        public override bool Triggerable
        {
            get
            {
                ScreenPlayLevel playLevel = World.Instance.GameManager.GetCurrentScreen() as ScreenPlayLevel;
                if (playLevel == null ||
                    playLevel.IsPaused() ||
                    (playLevel.GetMode() != ScreenPlayLevel.Mode.ROUND_PLAY &&
                     playLevel.GetMode() != ScreenPlayLevel.Mode.ROUND_ENTER) ||
                     playLevel.GetCurrentPlayer() is UnitOwner_AI ||
                    playLevel.OrdersRemaining < 5)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Unsubscribes and drops the cached units so no stale references remain once the tip is
        /// done.
        /// </summary>
        public override void Stop()
        {
            Switchboard.Instance.Unsubscribe("CloseToBridge", this);
            m_enemy1 = null;
            m_enemy2 = null;
            base.Stop();
        }

    }

    /// <summary>
    /// Tip that ends the level when the player's general reaches the end marker.
    /// </summary>
    public class WaitForBridgeTrigger : TT_CommandWrapper, IMessageListener
    {
        bool m_bMsgReceived;

        public WaitForBridgeTrigger()
            : base(null)
        {
            m_command = new CmdQ(
                    new ScriptCommands.SuspendBattle(false),
                    new ScriptCommands.DestroyBoundaries(),

                    new ScriptCommands.SpeechBubble(ScriptCommands.Util.FindPlayerGeneral, AllResources.SPRING_2_5_HERO_SUCCESS),
                    new CmdAll(
                        new ScriptCommands.MoveAlliesTo("End"),
                        new CmdQ(
                            new ScriptCommands.FadeToNight(),
                            new ScriptCommands.SendMsg(Messages.ModeLevelComplete)
                            )
                        )
                );

            MapScript.s_internalDefaultScript.internalRemoveLast(1);
            Switchboard.Instance.Subscribe("HeroReachedEnd", this);
        }

        #region IMessageListener Members

        /// <summary>
        /// Ignores HeroReachedEnd from anything but a Unit with the Shogun archetype owned by the
        /// player.
        /// </summary>
        public void ReceiveMessage(Message message)
        {
            Unit u = message.Sender as Unit;
            if (u != null && 
                u.GetArchetype() is UnitArchetype_Shogun &&
                u.GetOwner() is UnitOwner_Player)
            {
                m_bMsgReceived = true;
            }
        }

        #endregion

        public override bool HasRequirements()
        {
            return m_bMsgReceived;
        }

        public override void Stop()
        {
            Switchboard.Instance.Unsubscribe("HeroReachedEnd", this);
            base.Stop();
        }
    }

    /// <summary>
    /// Tip that ends the level as soon as a BattleFinished message arrives.
    /// </summary>
    public class WaitForUnitsDefeatTriggerEndScene : TT_CommandWrapper, IMessageListener
    {
        bool m_bMsgReceived;

        public WaitForUnitsDefeatTriggerEndScene()
            : base(null)
        {
            m_command = new CmdQ(
                    new ScriptCommands.SuspendBattle(false),
                    new ScriptCommands.DestroyBoundaries(),

                    new ScriptCommands.SpeechBubble(ScriptCommands.Util.FindPlayerGeneral, AllResources.SPRING_2_5_HERO_SUCCESS),
                    new CmdAll(
                        new ScriptCommands.MoveAlliesTo("End"),
                        new CmdQ(
                            new ScriptCommands.FadeToNight(),
                            new ScriptCommands.SendMsg(Messages.ModeLevelComplete)
                            )
                        )
                );

            MapScript.s_internalDefaultScript.internalRemoveLast(1);
            Switchboard.Instance.Subscribe(Messages.BattleFinished.Name, this);
        }

        /// <summary>
        /// Always triggerable, so the ending can play even on an AI turn or while paused.
        /// </summary>
        public override bool Triggerable
        {
            get
            {
                return true;
            }
        }

        #region IMessageListener Members

        public void ReceiveMessage(Message message)
        {
            m_bMsgReceived = true;
        }

        #endregion

        public override bool HasRequirements()
        {
            return m_bMsgReceived;
        }

        /// <summary>
        /// Resets the flag as well as unsubscribing, so a later reuse starts out waiting again.
        /// </summary>
        public override void Stop()
        {
            Switchboard.Instance.Unsubscribe(Messages.BattleFinished.Name, this);
            m_bMsgReceived = false;
            base.Stop();
        }
    }
}
