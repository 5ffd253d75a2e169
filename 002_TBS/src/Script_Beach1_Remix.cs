/*
 * Builds the level's entire scripted flow in the constructor as a chain of command objects,
 * created in the order they should play. CmdAll and CmdQ take nested commands as arguments, so
 * those nested commands belong to the group and not to the top-level sequence. The flow alternates
 * cutscenes with battles. Each battle runs from StartBattle and CreateBoundaries to
 * WaitForBattleFinished and DestroyBoundaries, and CallFunc hooks register that battle's tutorial
 * tips with TutorialTipManager. Several tips are TT_WaitForCommand cutscenes chained by
 * AddPreRequisite. State outlives single commands: m_ateSkullScene links RegisterTipsScene3 to a
 * later condition, and the static ScreenPlayLevel.DisableMissing and
 * PlayerScroll.Instance.ScriptDisableScroll flags are toggled across the whole flow; Exit also
 * resets the scroll flag.
 */
using System.Linq;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using TBS;
using TBS.Properties;
using TBS.ScriptCommands;
using Microsoft.Xna.Framework;
using AngelXNA;
using AngelXNA.UI;
using AngelXNA.Util;
using AngelXNA.Input;

namespace TBS
{
    /// <summary>
    /// lvl2 - Beach Round 1
    /// </summary>
    public class Script_Beach1_Remix : MapScript
    {
        /// <summary>
        /// Holds the "ate first skull" tip built in RegisterTipsScene3 so that
        /// AteSkullSceneComplete can read its Complete flag. It stays null until that method runs,
        /// and while it is null the condition reads false.
        /// </summary>
        private TutorialTip m_ateSkullScene;

        /// <summary>
        /// Ignores mapPos and returns Kurokawa for every map position, so every enemy group in this
        /// level gets the same colour.
        /// </summary>
        public override UnitArchetype.TeamColor GetEnemyColor(int mapPos)
        {
            return UnitArchetype.TeamColor.Kurokawa;
        }

        /// <summary>
        /// The opening block sets up the cutscene state that the rest of the constructor later
        /// undoes step by step. Scrolling is disabled here and re-enabled before the skull battle
        /// and again in Exit. DisableMissing is cleared at the ledge battle, the orders HUD,
        /// secondary input and eat-skull for side 0 return before the skull battle, and eat-skull
        /// for side 1 is switched off here.
        /// </summary>
        public Script_Beach1_Remix()
        {
            // Begining sequence
            new TriggerFadeFromBlack(1.0f);
            // The hero and the actor returned by GetHeroFlag both go to the "Night" layer here.
            // The hop sequence below moves both back to "Units", so any change to one layer switch
            // must be matched for the other.
            new UseCamera("scene_opening_1");
            new Teleport("Boat", "BoatStart");
			new Teleport("Hero", "BoatStart", new Vector2(-4.5f, 4f));
            new ChangeLayer("Hero", "Night");
            // The flag is looked up through a FindActor delegate, not by name. GetHeroFlag returns
            // null when Hero is missing or is not a Unit.
            new TBS.ScriptCommands.ChangeLayer(new Util.FindActor(GetHeroFlag), "Night");
            new PlayerScrollDisableRice();
            // Two separate scroll locks are applied: the PlayerScrollDisableRice command, and the
            // CallFunc that sets PlayerScroll.Instance.ScriptDisableScroll to true.
            new CallFunc(DisablePlayerScroll);
			// Sets the static ScreenPlayLevel.DisableMissing flag. It stays set through the first
			// two battles until EnableMissing runs just before the ledge battle.
			new CallFunc(DisableMissing);
            new SetGeneralOneSword(0, true);
            new AwakenGeneral(0, Unit.AwakenPurpose.NOT_AVAILABLE);
			new PlayAnim("Hero", "IDLE_1_Sword", false);
            new SecondaryInputAvailable(0, false);
            new EatSkullAvailable(0, false);
            new EatSkullAvailable(1, false);
            new SetOrdersHUDVisible(false);
            new CheckpointAutoSaveEnable(false);
			new DevCommentary("Commentary_Beach_1_1");

            // Movement animations are turned off on the hero's MoveTo, and it runs inside the same
            // CmdAll as the boat's MoveTo to the dock, both with the same 6.0f argument, so hero
            // and boat travel together.
            var heroDock = new MoveTo("Hero", "BoatDockedHero", false, 6.0f, true, false, true);
			heroDock.DisableUnitMovementAnims = true;
            new CmdAll(
                new MoveTo("Boat", "BoatDocked", false, 6.0f),
                heroDock);
            new Timer(0.4f);
            // Timing of the hop: the Jump animation starts at once, the hop MoveTo starts after
            // 0.1 s, and both layer changes fire after 0.2 s. The hero therefore switches from
            // "Night" to "Units" partway through the jump.
            var hop = new MoveTo("Hero", "Hero_Hop", false, 0.50f, true, false, false);
			hop.DisableUnitMovementAnims = true;
            new CmdAll(
                new PlayAnim("Hero", "Jump", false),
                new CmdQ(new Timer(0.1f), hop),
                new CmdQ(   new Timer(0.2f), 
                            new ChangeLayer(new Util.FindActor(GetHeroFlag), "Units"),
                            new ChangeLayer("Hero", "Units")));
            // The boat retreats while, in parallel, the hero waits 1 s, walks to Hero_Start_1, and
            // then speaks over a camera change.
            new CmdAll(
                new MoveTo("Boat", "BoatRetreat", false, 4.0f),
                new CmdQ(
                new Timer(1.0f),
                new MoveTo("Hero", "Hero_Start_1"),
                new Timer(0.5f),
                new SpeechBubble("Hero", AllResources.BEACH_1_0SCNA0_HERO_1),
                new UseCamera("scene1cam", 1.0f),
                new SpeechBubble("Hero", AllResources.BEACH_1_0SCNA0_HERO_2)
                ));
            new SpeechBubble("CavGuard", AllResources.BEACH_1_0SCNA0_CAVGUARD_3);
			new SpeechBubble("Hero", AllResources.BEACH_1_0SCNA0_HERO_4);
            new SpeechBubble("CavGuard", AllResources.BEACH_1_0_CAVGUARD_LIES);
            new SpeechBubble("CavGuard", AllResources.BEACH_1_0_CAVGUARD_TOLERATE);
            // Sets ScriptCutsceneNoWeapon on CavGuard for the scripted first attack and the
            // retreat line. It is switched back to false after the physics gate is enabled and
            // before the battle starts.
            new ScriptNoWeaponEnable("CavGuard", true);
            new Beach1CavFirstAttack();
            new UseCamera("fight1cam",0.5f);
			new CmdAll(
				new SpeechBubble("Hero", AllResources.BEACH_1_0_HERO_2),
				new MoveTo("CavGuard", "CavRetreat")
				);
			new SpeechBubble("CavGuard", AllResources.BEACH_1_0_CAVGUARD_HELP);
            // Enables the "DockGate" physics gate once the guard calls for help, before the first
            // battle.
            new EnablePhysicsGate("DockGate", true);
            new ScriptNoWeaponEnable("CavGuard", false);

            // Battle 1 w/ Archer
            new StartBattle();
            new CreateBoundaries();
			// Moves CavGuard to its own marker plus a 0.01 offset on X. The same small-offset
			// teleport is used for Hero and LineInfantry later, with the sign of the offset
			// sometimes chosen by a condition.
			new Teleport("CavGuard", "CavGuard", new Vector2(0.01f, 0));
            new CallFunc(RegisterTipsIntro);
            // After CavGuard dies, the hero gets ScriptCutsceneNoWeapon set before the battle is
            // allowed to finish. The no-weapon flag is cleared again in the recruit scene of the
            // second section.
            new WaitForUnitDeath("CavGuard");
            new ScriptNoWeaponEnable("Hero", true);
            new WaitForBattleFinished();
            // Scene 1 tips are registered after battle 1 ends but before battle 2 starts.
            // RegisterTipsScene1 first unregisters category 0, which drops the intro tips
            // registered in that category.
            new CallFunc(RegisterTipsScene1);
            new DestroyBoundaries();

            // Second battle
            new SendMsg(Messages.ModeScriptOnly);
            new SpawnMsg(0,"ally_set1");
            new SpawnMsg(1,"enemy_set1");
            // Newly spawned recruits are tinted with TeamColor.Max until they join. Later TintUnit
            // calls with Red and true mark the moment each one switches sides.
            new TintUnit("Inf", UnitArchetype.TeamColor.Max, false);
            new TintUnit("Cav", UnitArchetype.TeamColor.Max, false);
            new SpeechScene("BEACH_1_1SCNA");
			new UseCamera("scene_opening_2", 0.5f);

			// The hero's small nudge is chosen by HeroOnRightOfRecruits: +0.01 on X when the hero
			// is right of "Inf" (or either actor is missing), and -0.01 otherwise.
			new CmdAll(
				new MoveTo("Cav", "CavJoin"),
				new MoveTo("Inf", "InfJoin"),
				new CmdQ(new Timer(0.5f),
					new Conditional(HeroOnRightOfRecruits,
						new Teleport("Hero", "Hero", new Vector2(0.01f, 0f)),
						new Teleport("Hero", "Hero", new Vector2(-0.01f, 0f))),
					new SpeechBubble("Inf",AllResources.BEACH_1_1_INF_SERVE)));

			// Frames the three actors at 12.0f while the hero answers. Inf is re-tinted Red 0.5 s
			// into this group, and Cav is re-tinted afterwards. The frame is cleared before a
			// wider 25.0f frame is set.
			new CmdAll(
				new ScriptNoWeaponEnable("Hero", false),
				new CameraFrameActors(12.0f, "Hero", "Cav", "Inf"),
                new SpeechBubble("Hero",AllResources.BEACH_1_1_HERO_YES),
				new CmdQ(new Timer(0.5f),
					new TintUnit("Inf", UnitArchetype.TeamColor.Red, true)));
            new TintUnit("Cav", UnitArchetype.TeamColor.Red, true);
            new CameraFrameClear();
            new CameraFrameActors(25.0f, "Hero", "InfGuard", "CavGuard", "Inf", "Cav");
            new MoveTo("InfGuard", "InfGuardStart");
            new Teleport("Hero", "Hero", new Vector2(-0.01f, 0.0f));
            new SpeechBubble("InfGuard",AllResources.BEACH_1_1_INFGUARD_DIE);
			// This bubble uses SCRIPTBLOCKING with the extra true flag, and the wide camera frame
			// is cleared only after it.
			new SpeechBubble("CavGuard",AllResources.BEACH_1_1_CAVGUARD_NORECRUITING, SpeechBubble.BubbleType.SCRIPTBLOCKING, true);
            new CameraFrameClear();

            // Second battle. After a 1.5 s delay, the NONBLOCKING InfGuard line plays while the
            // battle continues.
            new StartBattle();
            new CreateBoundaries();
            new Timer(1.5f);
			new SpeechBubble("InfGuard",AllResources.BEACH_1_1_INFGUARD_INLINE, SpeechBubble.BubbleType.NONBLOCKING);
            // The second selection tips wait until WaitForOrdersLeft(4) completes and then until a
            // selected unit is not executing an order. Only then does RegisterTipsScene1_Order2
            // run, inside the same battle.
            new WaitForOrdersLeft(4);
            new WaitForUnitSelectedNotExecuting();
            new CallFunc(RegisterTipsScene1_Order2);
            new WaitForBattleFinished();
            new DestroyBoundaries();

            // Archer
            new CheckpointSave();
            new HealAll();
            new DevCommentary("Commentary_Beach_1_2");
            new CameraFrameActors(20.0f, "Hero", "Cav", "Inf");
			// The allies' lines are wrapped in Util.HeroAllyExists and spoken by the
			// FindPlayer…Fallback finders, so the scene still works when the named recruits died
			// in battle 2.
			new Conditional(Util.HeroAllyExists,
				new CmdQ(
					new SpeechBubble(Util.FindPlayerCavalryFallback,AllResources.BEACH_1_START2_CAV_PLEASURE),
					new SpeechBubble("Hero",AllResources.BEACH_1_START2_HERO_LINE),
					new SpeechBubble(Util.FindPlayerInfantryFallback,AllResources.BEACH_1_START2_INF_GLORIOUS)));
            new SpawnMsg(0, "ally_set2");
            new SpawnMsg(1, "enemy_set2");

            new CameraFrameClear();
            // The camera move to scene2cam and all three MoveTo commands run together. The guarded
            // ally chatter starts 0.5 s into the move.
            new CmdAll(
                new UseCamera("scene2cam", 4.0f),
                new MoveTo("Hero", "Hero_Start_2"),
                new MoveTo("Cav", "Cav_Start_2"),
                new MoveTo("Inf", "Inf_Start_2"),
				new Conditional(Util.HeroAllyExists,
					new CmdQ(
						new Timer(0.5f),
						new SpeechBubble(Util.FindPlayerCavalryFallback,AllResources.BEACH_1_2_CAV_NOHONOR),
						new SpeechBubble(Util.FindPlayerInfantryFallback,AllResources.BEACH_1_2_INF_AFTERLIFE))));
            // The rear enemy set spawns only after the units have taken their start positions, and
            // before the SpeechScene.
            new SpawnMsg(1,"enemy_set2_behind");
            new SpeechScene("BEACH_1_2SCNB");
                

				// Despite its indentation, this CmdQ is a top-level command. InfLedge1 moves to
				// its fight spot, the camera switches to ledge_intro, and then CavGuard2 speaks,
				// in that order.
				new CmdQ(
                new MoveTo("InfLedge1", "InfLedge1_Fight"),
                new UseCamera("ledge_intro", 1.0f),
				new SpeechBubble("CavGuard2",AllResources.BEACH_1_2_INFGUARD2_IMPOSTER));
                new SpeechBubble("InfLedge1",AllResources.BEACH_1_2_INFGUARD2_USEROCKS);
			// CavGuard2 walks to its hide marker while it speaks and the camera returns to
			// scene2cam.
			new CmdAll(
                new MoveTo("CavGuard2", "CavGuard2_Hide"),
				new SpeechBubble("CavGuard2",AllResources.BEACH_1_2_CAVGUARD2_OK),
                new UseCamera("scene2cam", 1.0f));

            // Third battle, on the ledges. Scene 2 tips replace category 0, and EnableMissing
            // clears the DisableMissing flag set in the opening.
            new StartBattle();
            new CreateBoundaries();
            new CallFunc(RegisterTipsScene2);
            new CallFunc(EnableMissing);
            new WaitForBattleFinished();
            new DestroyBoundaries();
            new HealAll();
            // AddBookmark is a method call, not a command object. It is called here after the
            // ledge battle, again after the skull battle, and once more after the final command.
            AddBookmark();
            new SpeechBubble("Hero",AllResources.BEACH_1_2SCNC_HERO_1);
			// Again guarded by HeroAllyExists, because the fallback finders supply the speakers.
			new Conditional(Util.HeroAllyExists,
				new CmdQ(
					new SpeechBubble(Util.FindPlayerInfantryFallback,AllResources.BEACH_1_2SCNC_INF_2),
					new SpeechBubble(Util.FindPlayerCavalryFallback,AllResources.BEACH_1_2SCNC_CAV_3)));

            // Third Battle
            new SpawnMsg(0, "ally_set3");
            new TintUnit("InfLine", UnitArchetype.TeamColor.Max, false);
            new TintUnit("CavLine", UnitArchetype.TeamColor.Max, false);
            new CmdAll(
                new MoveTo("Hero", "Hero_Start_3"),
                new MoveTo("Cav", "Cav_Start_3"),
                new MoveTo("Inf2", "Inf2_Start_3"),
                new MoveTo("Inf", "Inf_Start_3"),
                new UseCamera("general_line_cam", 3.0f)
                );
            new SpeechScene("BEACH_1_3SCNA");
            // The camera cut, the 4.0f/0.5f shake and the hero's line run together as one beat.
            new CmdAll(
                new UseCamera("general_what_cam", 0.2f),
                new CameraShake(4.0f, 0.5f),
                new SpeechBubble("Hero",AllResources.BEACH_1_3_HERO_WHAT));
            new CmdAll(
                new UseCamera("general_unit_talk_cam", 1.0f),
                new SpeechBubble("Hero",AllResources.BEACH_1_3_HERO_YOU),

                // go up to where recruits are
                new MoveTo("Hero", "Hero_TalkToLineDude"));
			// Nudges LineInfantry by +0.01 on X, using the same marker-plus-offset pattern as the
			// hero teleports.
			new Teleport("LineInfantry", "LineInfantry", new Vector2(0.01f, 0f));
            new SpeechScene("BEACH_1_3SCNB");
            // The enemies for the skull battle spawn mid-conversation, before CavGuardLine
            // threatens the hero.
            new SpawnMsg(1, "enemy_set3");
            new SpeechBubble("CavGuardLine",AllResources.BEACH_1_3_CAVGUARDLINE_YOU);
            new CmdAll(
                new MoveTo("CavGuardLine", "LineGuard_Threat"),
                new SpeechBubble("CavGuardLine",AllResources.BEACH_1_3_CAVGUARDLINE_RONIN));
            new SpeechBubble("Hero",AllResources.BEACH_1_3_HERO_MISUNDERSTAND);
            new SpeechBubble("CavGuardLine",AllResources.BEACH_1_3_CAVGUARDLINE_REALAKAMOTO);
            new CmdAll(
                new SpeechBubble("Hero",AllResources.BEACH_1_3_HERO_EXCUSE),
                new SpeechBubble("CavGuardLine",AllResources.BEACH_1_3_CAVGUARDLINE_LIAR));
            new SpeechBubble("CavGuardLine",AllResources.BEACH_1_3_CAVGUARDLINE_HADIT);
            // CavGuardLine retreats while the camera moves. After 0.6 s the whole player group
            // moves to its *_Start_4 markers. The nested conditional adds the ally's "uh oh" line
            // only when the fallback infantry exists and is neither line recruit.
            new CmdAll(
                new MoveTo("CavGuardLine", "LineGuard_Retreat"),
                new UseCamera("scene3cam", 2.0f),

                new CmdQ(
                new Timer(0.6f),
                new CmdAll(
                        new MoveTo("Hero", "Hero_Start_4"),
                        new MoveTo("Cav", "Cav_Start_4"),
                        new MoveTo("Cav2", "Cav2_Start_4"),
                        new MoveTo("Inf", "Inf_Start_4"),
                        new MoveTo("Inf2", "Inf2_Start_4"),
						new Conditional(AllyIsNotLineRecruit,
							new SpeechBubble(Util.FindPlayerInfantryFallback,AllResources.BEACH_1_3_INF_UHOH))
						)));
			// The LineUnit3 bubble starts 1.5 s after the hero's line and uses SCRIPTBLOCKING with
			// the true flag.
			new CmdAll(
				new SpeechBubble("Hero", AllResources.BEACH_1_3_HERO_DOIT),
				new CmdQ(
					new Timer(1.5f),
                    new SpeechBubble("LineUnit3",AllResources.BEACH_1_3_LINEUNIT3_FIGHT, SpeechBubble.BubbleType.SCRIPTBLOCKING, true)
					));
            
            new CameraFrameActors(25f, "InfLine", "CavLine");
            new SpeechBubble("CavLine",AllResources.BEACH_1_3_CAVLINE_FIGHTFORYOU);
			new SpeechBubble("InfLine",AllResources.BEACH_1_3_INFLINE_MYCHANCE);
            // Camera following of InfLine runs alongside both recruits' moves.
            // Script_Winter1.ClearFollow on the next command stops it once the moves finish.
            new CmdAll(
                new CallFunc(CameraFollowInfantry),
                new MoveTo("InfLine", "InfLine_Start_4"),
                new MoveTo("CavLine", "CavLine_Start_4"));
            new CallFunc(Script_Winter1.ClearFollow);
            new TintUnit("InfLine", UnitArchetype.TeamColor.Red, true);
            new CameraFrameClear();
            new CmdAll(
                new SpeechBubble("LineUnit12",AllResources.BEACH_1_3_LINEUNIT12_GOOD),
                new TintUnit("CavLine", UnitArchetype.TeamColor.Red, true));

            // Gameplay controls return before the skull battle: the HUD, scrolling, secondary
            // input and eat-skull for side 0. Eat-skull for side 1, switched off in the opening,
            // is not turned back on here.
            new SetOrdersHUDVisible(true);

            new CallFunc(EnablePlayerScroll);
            new SecondaryInputAvailable(0, true);
            new EatSkullAvailable(0, true);
            // The two top guards start with AI objective movement off. The "UnlockWaitingEnemies"
            // tip scene in RegisterTipsScene3 is what turns it back on.
            new AIObjectiveMoveEnable("InfGuard_Top", false);
            new AIObjectiveMoveEnable("CavGuard_Top", false);
            new CheckpointSave();
            new DevCommentary("Commentary_Beach_1_3");

            // skulls
            new StartBattle();
            new CreateBoundaries();
            new CallFunc(RegisterTipsScene3);
            new WaitForBattleFinished();
            AddBookmark();
            new SendMsg(Messages.ModeScriptOnly);

            // All six allies cheer at once with NONBLOCKING bubbles while HealAll runs in the same
            // group.
            new CmdAll(
                new SpeechBubble("Inf",AllResources.BEACH_1_3_ALLY_YEAH,SpeechBubble.BubbleType.NONBLOCKING),
                new SpeechBubble("Inf2",AllResources.BEACH_1_3_ALLY_YEAH,SpeechBubble.BubbleType.NONBLOCKING),
                new SpeechBubble("InfLine",AllResources.BEACH_1_3_ALLY_YEAH,SpeechBubble.BubbleType.NONBLOCKING),
                new SpeechBubble("Cav",AllResources.BEACH_1_3_ALLY_YEAH,SpeechBubble.BubbleType.NONBLOCKING),
                new SpeechBubble("Cav2",AllResources.BEACH_1_3_ALLY_YEAH,SpeechBubble.BubbleType.NONBLOCKING),
                new SpeechBubble("CavLine",AllResources.BEACH_1_3_ALLY_YEAH,SpeechBubble.BubbleType.NONBLOCKING),
                new HealAll());

            new SpeechBubble(Util.FindAnyUnitButGeneral,AllResources.BEACH_1_3_ALLY_SWORD);
            new SpeechBubble("Hero",AllResources.BEACH_1_3_HERO_SWORD);


            new DestroyBoundaries();
            // Every player unit walks to the same Hero_Finish marker. In parallel, after 1 s, the
            // screen fades to night and ModeLevelComplete is sent.
            new CmdAll(
                        new MoveTo("Hero", "Hero_Finish"),
                        new MoveTo("Inf", "Hero_Finish"),
                        new MoveTo("Inf2", "Hero_Finish"),
                        new MoveTo("InfLine", "Hero_Finish"),
                        new MoveTo("Cav", "Hero_Finish"),
                        new MoveTo("Cav2", "Hero_Finish"),
                        new MoveTo("CavLine", "Hero_Finish"),
                        new CmdQ(
                            new Timer(1.0f),
                            new FadeToNight(),
                            new SendMsg(Messages.ModeLevelComplete)));
            AddBookmark();

		}

		/// <summary>
		/// Decides which way the hero is nudged in the recruit scene. A missing Hero or Inf returns
		/// true, the +0.01 branch. Otherwise it compares X: hero at 5 and Inf at 3 gives true,
		/// while hero at 2 and Inf at 3 gives false.
		/// </summary>
		bool HeroOnRightOfRecruits()
		{
			var hero = Actor.GetNamed("Hero");
			var inf = Actor.GetNamed("Inf");
			if (hero == null || inf == null)
				return true;
			return hero.Position.X > inf.Position.X;
		}

		/// <summary>
		/// Sets the static flag on ScreenPlayLevel. It is queued as a CallFunc in the opening, and
		/// EnableMissing clears it at the ledge battle.
		/// </summary>
		void DisableMissing()
		{
			ScreenPlayLevel.DisableMissing = true;
		}

		void EnableMissing()
		{
			ScreenPlayLevel.DisableMissing = false;
		}

        /// <summary>
        /// Delegates to Script_Winter1's follow helper with "InfLine". It is paired with
        /// Script_Winter1.ClearFollow in the constructor.
        /// </summary>
        void CameraFollowInfantry()
        {
            Script_Winter1.CameraFollow("InfLine");
        }

        /// <summary>
        /// Selects ArchLine through SelectedActor with the true flag, but only while that actor
        /// exists, is a Unit and is not dead.
        /// </summary>
        void SelectArcher()
        {
            Unit archer = Actor.GetNamed("ArchLine") as Unit;
            if (archer != null && !archer.IsDead())
            {
                SelectedActor.Instance.SetSelection(archer, true);
            }
        }

        /// <summary>
        /// Blocks selecting the spawned archer until its join scene has played. It is called from
        /// the archer spawn tip right after the Max tint, and a missing or dead archer is skipped.
        /// </summary>
        void DisableArcherSelect()
        {
            Unit archer = Actor.GetNamed("ArchLine") as Unit;
            if (archer != null && !archer.IsDead())
            {
                archer.SelectDisabled = true;
            }
        }

        /// <summary>
        /// Undoes DisableArcherSelect at the end of the archer join scene, with the same existence
        /// and alive checks.
        /// </summary>
        void EnableArcherSelect()
        {
            Unit archer = Actor.GetNamed("ArchLine") as Unit;
            if (archer != null && !archer.IsDead())
            {
                archer.SelectDisabled = false;
            }
        }

        /// <summary>
        /// The join scene moves ArchLine to ArcherJoin_Start with MoveTo. This records that spot as
        /// the unit's StartMovePosition, so the archer's gameplay start is where the cutscene left
        /// it.
        /// </summary>
        void ResetArcherGameplayStart()
        {
            Unit archer = Actor.GetNamed("ArchLine") as Unit;
            if (archer != null && !archer.IsDead())
            {
                archer.StartMovePosition = archer.Position;
            }
        }

		/// <summary>
		/// Returns false when no fallback infantry is found. It also returns false when the
		/// fallback is one of the two line recruits, since those have their own lines in that
		/// scene.
		/// </summary>
		bool AllyIsNotLineRecruit()
		{
			var ally = Util.FindPlayerInfantryFallback();
			return ally != null && ally.Name != "InfLine" && ally.Name != "CavLine";
		}

		/// <summary>
		/// Static so it can be passed to CallFunc. It clears the same flag that DisablePlayerScroll
		/// sets.
		/// </summary>
		public static void EnablePlayerScroll()
		{
			PlayerScroll.Instance.ScriptDisableScroll = false;
		}

		public static void DisablePlayerScroll()
		{
			PlayerScroll.Instance.ScriptDisableScroll = true;
        }

        /// <summary>
        /// Clears ScriptDisableScroll after the base exit. Leaving the level during a cutscene
        /// would otherwise keep scrolling disabled, because it is re-enabled in the sequence only
        /// before the skull battle.
        /// </summary>
        public override void Exit(bool bIsLevelExiting)
        {
            base.Exit(bIsLevelExiting);

            PlayerScroll.Instance.ScriptDisableScroll = false;
        }

        /// <summary>
        /// Returns the hero unit's Flag actor, or null when Hero is absent or is not a Unit.
        /// </summary>
        Actor GetHeroFlag()
        {
            var hero = Actor.GetNamed("Hero") as Unit;
            if (hero != null)
                return hero.Flag;
            return null;
        }

        /// <summary>
        /// Registers the first battle's tips. Exactly one movement tip is chosen by input device:
        /// gamepad first, then touch, then keyboard. The activate tip is kept in a local so it can
        /// serve as the prerequisite for both the selector hint and the activate helper.
        /// TT_Attack_New is registered with an extra argument of 1.
        /// </summary>
        public void RegisterTipsIntro()
        {
            TutorialTip AttackReminder = new SceneIntro_BT_Activate();
            TutorialTipManager.Instance.RegisterTip(AttackReminder);
            if (InputManager.Instance.IsGamePadConnected())
            {
                TutorialTipManager.Instance.RegisterTip(new TT_LStickMove());
            }
            else if (InputManager.Instance.IsTouchConnected())
            {
                TutorialTipManager.Instance.RegisterTip(new TT_TouchMove());
            }
            else
            {
                TutorialTipManager.Instance.RegisterTip(new TT_KeyboardMove());
            }
            TutorialTipManager.Instance.RegisterTip(new SceneIntro_AttackReminder());
            TutorialTipManager.Instance.RegisterTip(new TT_Attack_New(),1);

            TutorialTip SelectorHint = new BT_Selector_Hint();
            SelectorHint.AddPreRequisite(AttackReminder);
            TutorialTipManager.Instance.RegisterTip(SelectorHint);

            TutorialTip BTActivateHelper = new SceneIntro_BT_Activate_Helper();
            BTActivateHelper.AddPreRequisite(AttackReminder);
            TutorialTipManager.Instance.RegisterTip(BTActivateHelper);

            TutorialTipManager.Instance.RegisterTip(new BT_TargetConfirm());
            TutorialTipManager.Instance.RegisterTip(new TT_EndTurnForIntro());
        }

        /// <summary>
        /// Begins by unregistering category 0. It then sets up two prerequisite chains: the
        /// move-radius speech tip waits on the visual tip, and the second end-turn tip waits on the
        /// speech tip. BT_MissedAttack gets the extra argument 1.
        /// </summary>
        public void RegisterTipsScene1()
        {
            TutorialTipManager.Instance.UnRegisterCategory(0);

            TutorialTipManager.Instance.RegisterTip(new TurnFlowTip1());
            TutorialTipManager.Instance.RegisterTip(new TurnFlowTip2());
            TutorialTipManager.Instance.RegisterTip(new BT_FlagHealth());
            TutorialTipManager.Instance.RegisterTip(new BT_AttackDamageFlag());
			TutorialTipManager.Instance.RegisterTip(new BT_Selector());
            TutorialTipManager.Instance.RegisterTip(new Scene1_BT_LeaveUnit());
            TutorialTipManager.Instance.RegisterTip(new Scene1_BT_Activate());
            TutorialTipManager.Instance.RegisterTip(new Scene1_AttackReminder());

            TutorialTip RadiusVisualTip = new BT_MoveRadiusVisual();
            TutorialTip RadiusSpeechTip = new BT_MoveRadiusSpeech();
            RadiusSpeechTip.AddPreRequisite(RadiusVisualTip);

            TutorialTipManager.Instance.RegisterTip(RadiusVisualTip);
            TutorialTipManager.Instance.RegisterTip(RadiusSpeechTip);

            TutorialTipManager.Instance.RegisterTip(new Scene1_EndTurn_First());
            TutorialTipManager.Instance.RegisterTip(new BT_AttackDeathFlag());

            TutorialTip BT_EndTurn = new Scene1_EndTurn_Second();
            BT_EndTurn.AddPreRequisite(RadiusSpeechTip);
            TutorialTipManager.Instance.RegisterTip(BT_EndTurn);
            TutorialTipManager.Instance.RegisterTip(new Scene1_EndTurn_Third());
            TutorialTipManager.Instance.RegisterTip(new BT_MissedAttack(),1);
        }

		/// <summary>
		/// Compares Util.GetKiller with the actor named "Hero" by reference, so it is true only
		/// when the hero made the last kill.
		/// </summary>
		bool KillerIsHero()
		{
			return Util.GetKiller() == Actor.GetNamed("Hero");
		}

        /// <summary>
        /// The gamepad selection tip is always registered. The keyboard one is added only when a
        /// keyboard is connected, and both report the same ID (see Scene1_SelectUnitKeyboard).
        /// </summary>
        public void RegisterTipsScene1_Order2()
        {
            TutorialTipManager.Instance.RegisterTip(new Scene1_SelectUnitGamepad());
            if (InputManager.Instance.IsKeyboardConnected())
            {
                TutorialTipManager.Instance.RegisterTip(new Scene1_SelectUnitKeyboard());
            }
            TutorialTipManager.Instance.RegisterTip(new BT_PutWeaponAway());
        }

        /// <summary>
        /// Replaces category 0 with the ledge-battle tips. The stick-targeting, missed-attack and
        /// both miss-reminder tips get Category = 1. TT_AttackMissReminder.ResetLastSeen is called
        /// before the 20 s and 45 s reminders are built.
        /// </summary>
        public void RegisterTipsScene2()
        {
            TutorialTipManager.Instance.UnRegisterCategory(0);
            TutorialTipManager.Instance.RegisterTip(new BT_Collision());
            TutorialTipManager.Instance.RegisterTip(new Scene2_SelectUnitGamepad());
            if (InputManager.Instance.IsKeyboardConnected())
            {
                TutorialTipManager.Instance.RegisterTip(new Scene2_SelectUnitKeyboard());
            }
            TutorialTipManager.Instance.RegisterTip(new BT_LedgeBetterAngle());
            TutorialTip analogStickTarget = new TT_LStickTargetEnemies();
            analogStickTarget.Category = 1;
            TutorialTipManager.Instance.RegisterTip(analogStickTarget);

            TutorialTipManager.Instance.RegisterTip(new Scene2_EndTurn_First());
            TutorialTip missedAttack = new BT_AttackMiss();
            missedAttack.Category = 1;
            TutorialTipManager.Instance.RegisterTip(missedAttack);
            TT_AttackMissReminder.ResetLastSeen();
            TutorialTip reminder1 = new AttackMissReminder_1();
            reminder1.Category = 1;
            TutorialTipManager.Instance.RegisterTip(reminder1);
            TutorialTip reminder2 = new AttackMissReminder_2();
            reminder2.Category = 1;
            TutorialTipManager.Instance.RegisterTip(reminder2);

            TutorialTipManager.Instance.RegisterTip(new Scene2_EndTurn_Second());

            // The wounded-general tip is registered with the extra argument 1, like
            // BT_MissedAttack in scene 1.
            TutorialTipManager.Instance.RegisterTip(new BT_AkamotoWounded(),1);

            // A one-off cutscene tip. It fires when an enemy has died by falling and the selected
            // unit is no longer in ACTION mode. The battle is suspended, and KillerIsHero picks
            // who comments: an ally when the hero made the kill, the hero otherwise. CavGuard2's
            // taunt is framed, and the battle resumes before the final NONBLOCKING bubble.
            TutorialTipManager.Instance.RegisterTip(new TT_WaitForCommand("Beach1_FirstLedgeDeath_Scene", 
                new CmdAll(new WaitForEnemyDeathByFalling(), new WaitForUnitNotModeAction()),
                new CmdQ(
                    new SuspendBattle(),
					new Conditional(KillerIsHero,
						new SpeechBubble(Util.FindAnyUnitButGeneral,AllResources.BEACH_1_X1_ALLY_WATER),
						new SpeechBubble("Hero",AllResources.BEACH_1_X1_HERO_WATER)),
					new CameraFrameActors(20.0f, "CavGuard2", "Hero"),
                    new SpeechBubble("CavGuard2",AllResources.BEACH_1_X1_CAVGUARD2_TRICK),
					new SpeechBubble("Hero",AllResources.BEACH_1_X1_HERO_TAUNT),
					new CameraFrameClear(),

                    new ContinueBattle(),
                    new SpeechBubble("CavGuard2",AllResources.BEACH_1_X1_CAVGUARD2_INSOLENT, SpeechBubble.BubbleType.NONBLOCKING, true)),
                typeof(UnitOwner)));

            TutorialTipManager.Instance.RegisterTip(new Scene2_BT_LeaveUnit());
        }

        /// <summary>
        /// Registers the skull battle's tips. The scroll and unit-stat tips are added only when
        /// PlayerScroll.IsAvailable() is true. Move-after-attack gates the cavalry movement tip,
        /// and the wall strategy gates the cavalry strategy tip.
        /// </summary>
        public void RegisterTipsScene3()
        {
            TutorialTipManager.Instance.UnRegisterCategory(0);

			TutorialTipManager.Instance.RegisterTip(new BT_OrdersHUDTip());
			
			if (PlayerScroll.IsAvailable()) // Does it exist?
			{
                TutorialTipManager.Instance.RegisterTip(new BT_Scroll1());
                TutorialTipManager.Instance.RegisterTip(new BT_UnitStatAttack());
                TutorialTipManager.Instance.RegisterTip(new BT_UnitStatDefend());
            }

			TutorialTipManager.Instance.RegisterTip(new BT_AkamotoGameOver());
			TutorialTipManager.Instance.RegisterTip(new BT_AkamotoDoNotDie());
            TutorialTipManager.Instance.RegisterTip(new BT_UseMeInfantry());

            TutorialTip moveReminder = new TT_MoveAfterAttack();
            TutorialTipManager.Instance.RegisterTip(moveReminder);
            TutorialTip cavStrategy = new BT_UseCavMovement();
            cavStrategy.AddPreRequisite(moveReminder);
            TutorialTipManager.Instance.RegisterTip(cavStrategy);

            TutorialTip wallStrategy = new TT_WallStrategy();
            TutorialTipManager.Instance.RegisterTip(wallStrategy);
            TutorialTip powerStrategy = new BT_CavStrategy();
            powerStrategy.AddPreRequisite(wallStrategy);
            TutorialTipManager.Instance.RegisterTip(powerStrategy);

            TutorialTipManager.Instance.RegisterTip(new BT_StayBehindInfantry());
            TutorialTipManager.Instance.RegisterTip(new BT_WeakFinishEmOff());

            // First-skull scene: it waits for an enemy skull that nobody has eaten and for no unit
            // to be selected, or the selected one not to be executing. It then frames the skull
            // and the general and has the hero order the eating.
            TutorialTip skullHint1 = new TT_WaitForCommand("Beach1_FirstSkullTalk_Scene", 
                new CmdAll(new WaitForEnemySkullAndNoneEaten(), new WaitForNoneSelected_OR_NotExecuting()),
                new CmdQ(
                    new SuspendBattle(), 
                    new SpeechBubble(Util.FindEatableSkull,AllResources.BEACH_1_X2_SKULL_THREAT),
                    new CameraFrameActors(20.0f, Util.FindEatableSkull, Util.FindPlayerGeneral),
                    new SpeechBubble("Hero",AllResources.BEACH_1_X2_HERO_SHUT),
                    new SpeechBubble(Util.FindClosestAllyToHero,AllResources.BEACH_1_X2_ALLY_DEAD),
                    new SpeechBubble("Hero",AllResources.BEACH_1_X2_HERO_EAT),
                    new SpeechBubble(Util.FindAnyUnitButGeneral,AllResources.BEACH_1_X2_ALLY_WHAT),
                    new CameraFrameClear(),
                    new ContinueBattle()
                    ));

            // Plays when a skull is eaten. It calls Util.UpdateRoundForSpacing before the lines,
            // and the skull-eating unit is found at play time with FindPlayerUnitWithOneSkull.
            TutorialTip ateSkull = new TT_WaitForCommand("Beach1_AteFirstSkull_Scene", new WaitForEatSkull(),
                new CmdQ(
                    new SuspendBattle(),
                    new CallFunc(Util.UpdateRoundForSpacing),
                    new SpeechBubble(Util.FindPlayerUnitWithOneSkull,AllResources.BEACH_1_X3_SKULLUNIT_FEEL),
                    new SpeechBubble(Util.FindPlayerUnitWithOneSkull,AllResources.BEACH_1_X3_SKULLUNIT_ALIVE),
                    new SpeechBubble("InfGuard_Top",AllResources.BEACH_1_X3_INFGUARD_TOP_GROSS),
                    new ContinueBattle()
                    ));
            // Fires either on player turn 1 after the ateSkull tip has completed, or as soon as
            // WaitForUnitsLeft(1, 4) completes. It turns the top guards' AI movement back on. The
            // hero's "keep eating" line is added only if the ateSkull scene really completed,
            // checked through m_ateSkullScene.
            TutorialTip unlockWaitingEnemies = new TT_WaitForCommand("Beach1_UnlockWaitingEnemies_Scene",
                new CmdAny(new CmdAll(new WaitForPlayerTurnLive(1), new WaitForTutorialTip(ateSkull)), new WaitForUnitsLeft(1, 4)),
                new CmdQ(
                    new SuspendBattle(),
                    new CallFunc(Util.UpdateRoundForSpacing),
                    new CameraFrameActors(40.0f, "InfGuard_Top", "CavGuard_Top"),
                    new SpeechBubble("InfGuard_Top",AllResources.BEACH_1_X4_INFGUARD_TOP_OUTOFHAND, SpeechBubble.BubbleType.SCRIPTBLOCKING, true),
                    new SpeechBubble("CavGuard_Top",AllResources.BEACH_1_X4_CAVGUARD_TOP_CALLFORHELP, SpeechBubble.BubbleType.SCRIPTBLOCKING, true),
                    new AIObjectiveMoveEnable("InfGuard_Top", true),
                    new AIObjectiveMoveEnable("CavGuard_Top", true),
                    new CameraFrameActors(40.0f, "InfGuard_Top", "Hero"),
                    new Conditional(AteSkullSceneComplete, new SpeechBubble("Hero", AllResources.BEACH_1_X4_HERO_KEEPEATING)),
                    new CameraFrameClear(),
                    new ContinueBattle()
                    ), typeof(UnitOwner_AI));
            TutorialTipManager.Instance.RegisterTip(unlockWaitingEnemies);
            TutorialTipManager.Instance.RegisterTip(skullHint1);
            // The eat-skull button tip waits on the first skull conversation.
            TutorialTip eatSkull = new BT_EatSkull();
            eatSkull.AddPreRequisite(skullHint1);
	        TutorialTipManager.Instance.RegisterTip(eatSkull);
		    TutorialTipManager.Instance.RegisterTip(ateSkull);
		    TutorialTip skullEaten = new TT_SkullEaten1();
		    TutorialTipManager.Instance.RegisterTip(skullEaten);
            TutorialTip skullHealth = new BT_SkullEatenHealth();
		    TutorialTipManager.Instance.RegisterTip(skullHealth);
		    TutorialTipManager.Instance.RegisterTip(new TT_Demon());

		    // Demon scene: IsDemonTheHero picks a three-line branch for the Shogun-archetype demon
		    // and a four-line branch for any other demon. Both branches then record the campaign
		    // flag through PlayerAttainedDemon before the battle resumes.
		    TutorialTip demonFirstAttack = new TT_WaitForCommand("Beach1_Demon_Scene", 
                new WaitForDemon(0), 
                new CmdQ(
                    new SuspendBattle(),
                    new Conditional(IsDemonTheHero,
                        new CmdQ(
					        new SpeechBubble(Util.FindPlayerDemon,AllResources.BEACH_1_X5_DEMON_CANTSTOP),
					        new SpeechBubble(Util.FindPlayerDemon,AllResources.BEACH_1_X5_HERO_WONTSTOP),
					        new SpeechBubble(Util.FindAnyAIUnitButGeneral,AllResources.BEACH_1_X5_ENEMY_UHOH)),
                        new CmdQ(
					        new SpeechBubble(Util.FindPlayerDemon,AllResources.BEACH_1_X5_DEMON_LIKEME),
					        new SpeechBubble(Util.FindAnyAIUnitButGeneral,AllResources.BEACH_1_X5_ENEMY_WHATHAP),
					        new SpeechBubble(Util.FindPlayerDemon,AllResources.BEACH_1_X5_DEMON_THREAT),
					        new SpeechBubble(Util.FindAnyAIUnitButGeneral,AllResources.BEACH_1_X5_ENEMY_NOTGOOD))),
                    new CallFunc(PlayerAttainedDemon),
                    new ContinueBattle()
                    ));
		    TutorialTip demonSecondAttack = new BT_DemonSecondAttackReminder();
		    TutorialTipManager.Instance.RegisterTip(demonFirstAttack);
		    TutorialTipManager.Instance.RegisterTip(demonSecondAttack);

		    // These prerequisites are attached after both tips were registered. The chain is
		    // skullEaten, then ateSkull, then skullHealth, and twoSkulls later waits on
		    // skullHealth.
		    skullHealth.AddPreRequisite(ateSkull);
            ateSkull.AddPreRequisite(skullEaten);

            // Reinforcements need WaitForUnitsLeft(1, 4) plus one of three cases: turn 1 with
            // round spacing 2, turn 0 with WaitForUnitsLeft(1, 1), or WaitForUnitsLeft(1, 0). They
            // also need unlockWaitingEnemies done. The scene spawns enemy_set4 and frames the last
            // AI infantry and any AI unit.
            TutorialTip reinforcementsSpawned = new TT_WaitForCommand("Beach1_SpawnedReinforcements_Scene", 
                new CmdAll(
                    new WaitForUnitsLeft(1, 4),
                    new CmdAny(
                        new CmdAll(new WaitForPlayerTurnLive(1), new WaitForRoundSpacing(2)),
                        new CmdAll(new WaitForPlayerTurnLive(0), new WaitForUnitsLeft(1, 1)),
                        new WaitForUnitsLeft(1,0))),
                new CmdQ(
                    new SuspendBattle(),
                    new SpawnMsg(1, "enemy_set4"),
                    new CameraFrameActors(30.0f, 
                        new Util.FindActor(Util.FindLastAIInfantry), 
                        new Util.FindActor(Util.FindAnyAIUnitButGeneral)),
                    new SpeechBubble(Util.FindLastAIInfantry,AllResources.BEACH_1_X_ENEMY_TROUBLE, SpeechBubble.BubbleType.SCRIPTBLOCKING, true),
                    new SpeechBubble(Util.FindLastAICavalry,AllResources.BEACH_1_X_ENEMY_ENDTHIS, SpeechBubble.BubbleType.SCRIPTBLOCKING, true),
                    new CameraFrameClear(),
                    new ContinueBattle()), typeof(UnitOwner));
            reinforcementsSpawned.AddPreRequisite(unlockWaitingEnemies);
            TutorialTipManager.Instance.RegisterTip(reinforcementsSpawned);

            // Runs once the reinforcements tip is done. It spawns the archer for side 0 and, after
            // a 0.1 s timer, tints it Max and blocks its selection, so it cannot be used before
            // archerJoin.
            TutorialTip archerSpawn = new TT_WaitForCommand("Beach1_ArcherSpawn", new WaitForTutorialTip(reinforcementsSpawned),
                new CmdQ(
                    new SpawnMsg(0, "archer_set3"),
                    new Timer(0.1f),
                    new TintUnit("ArchLine", UnitArchetype.TeamColor.Max, false),
                    new CallFunc(DisableArcherSelect)));
            TutorialTipManager.Instance.RegisterTip(new BT_WeakenedAttack());
            TutorialTipManager.Instance.RegisterTip(new BT_PlayerCounterDieWarning());

		    // The first skull reminder is spoken by whichever unit the player has selected when it
		    // plays. The hero adds encouragement only if that unit is not of the Shogun archetype.
		    // It waits on the ateSkull tip, and the second reminder waits on the first plus 20 s
		    // between tips.
		    TutorialTip eatSkullReminder = new TT_WaitForCommand("Beach1_EatSkullReminder1", new WaitForSkullReminderCriteria(), 
                new CmdQ(new SpeechBubble(new Util.FindActor(ScreenPlayLevel.GetPlayerSelectedUnit),AllResources.BEACH_1_X_ALLY_SKULLHINT, SpeechBubble.BubbleType.SCRIPTBLOCKING_IGNOREINPUT),
                         new Conditional(IsSelectedNotHero,
						    new SpeechBubble("Hero",AllResources.BEACH_1_X_HERO_ENCOURAGE, SpeechBubble.BubbleType.SCRIPTBLOCKING_IGNOREINPUT))));
            TutorialTip eatSkullReminder2 = new TT_WaitForCommand("Beach1_EatSkullReminder2",
                new CmdAll(new WaitForSkullReminderCriteria(), new WaitForTimeBetweenTips(20.0f)),
                new CmdQ(new SpeechBubble(new Util.FindActor(ScreenPlayLevel.GetPlayerSelectedUnit),AllResources.BEACH_1_X_ALLY_SKULLHINT2, SpeechBubble.BubbleType.SCRIPTBLOCKING_IGNOREINPUT)));
            eatSkullReminder.AddPreRequisite(ateSkull);
		    TutorialTipManager.Instance.RegisterTip(eatSkullReminder);
            eatSkullReminder2.AddPreRequisite(eatSkullReminder);
            TutorialTipManager.Instance.RegisterTip(eatSkullReminder2);

            TutorialTipManager.Instance.RegisterTip(new BT_WallHint());

            // Two-skull scene, gated on skullHealth. If the hero holds the two skulls, another
            // unit says the encouraging line; otherwise the hero says it.
            TutorialTip twoSkulls = new TT_WaitForCommand("Beach1_TwoSkulls_Scene", 
                new CmdAll(new WaitForEatSkull(2), new WaitForNoneSelected_OR_NotExecuting()),
                new CmdQ(new SuspendBattle(),
                    new SpeechBubble(Util.FindPlayerUnitWithTwoSkulls,AllResources.BEACH_1_X6_TWOSKULLUNIT_DEMONHINT),
                    new Conditional(IsHeroTwoSkullUnit,
					    new SpeechBubble(Util.FindAnyUnitButGeneral,AllResources.BEACH_1_X6_HERO_ENCOURAGE),
					    new SpeechBubble("Hero",AllResources.BEACH_1_X6_HERO_ENCOURAGE)),
                    new SpeechBubble(Util.FindEatableSkull,AllResources.BEACH_1_X6_SKULL_GLUTTONS),
                    new ContinueBattle()));
            twoSkulls.AddPreRequisite(skullHealth);
            TutorialTipManager.Instance.RegisterTip(twoSkulls);

            TutorialTipManager.Instance.RegisterTip(archerSpawn);
            // The archer join waits for player turn 0 after archerSpawn has run, for
            // reinforcementsSpawned, and for the camera tip firstLook. During the scene the
            // boundaries are destroyed and recreated. Selection and the gameplay start position
            // are restored before ContinueBattle.
            TutorialTip archerJoin = new TT_WaitForCommand("Beach1_ArcherJoin_Scene",
                new CmdAll(new WaitForPlayerTurnLive(0), new WaitForTutorialTip(archerSpawn)),   
                new CmdQ(new SuspendBattle(), new DestroyBoundaries(),
                new MoveTo("ArchLine", "ArcherJoin_Start", false),
                new CmdAll(new SpeechBubble("ArchLine",AllResources.BEACH_1_X7_ARCHLINE_INSPIRATION,
                    SpeechBubble.BubbleType.SCRIPTBLOCKING, true)),
                new CameraFrameActors(20.0f, new Util.FindActor(Util.FindLastPlayerArcher), new Util.FindActor(FindClosestUnitToArcher)),
                    new CmdAll(
					    new SpeechBubble("ArchLine",AllResources.BEACH_1_X7_ARCHLINE_ROCK,
						    SpeechBubble.BubbleType.SCRIPTBLOCKING, true),
					    new TintUnit("ArchLine", UnitArchetype.TeamColor.Red, true)),
					new SpeechBubble("ArchLine",AllResources.BEACH_1_X7_ARCHLINE_SNIPE, SpeechBubble.BubbleType.SCRIPTBLOCKING, true),
                    new CameraFrameClear(),
                    new Timer(0.5f),
                new CreateBoundaries(),
                new CallFunc(EnableArcherSelect),
                new CallFunc(ResetArcherGameplayStart),
                new ContinueBattle()));
            TutorialTip firstLook = new BT_CameraAndZoomArcher();
            TutorialTipManager.Instance.RegisterTip(firstLook);
            archerJoin.AddPreRequisite(reinforcementsSpawned);
            archerJoin.AddPreRequisite(firstLook);
            TutorialTipManager.Instance.RegisterTip(archerJoin);


            // The ally-skull scene waits on ateSkull. It also needs an ally skull on the field, no
            // active selection and 5 s since the previous tip.
            TutorialTip allySkullHint = new TT_WaitForCommand("Beach1_AllySkullTalk_Scene",
                new CmdAll(new WaitForAllySkull(), new WaitForNoneSelected_OR_NotExecuting(), new WaitForTimeBetweenTips(5.0f)), 
                new CmdQ(new SuspendBattle(),
                new SpeechBubble(Util.FindAnyUnitButGeneral,AllResources.BEACH_1_X8_ALLY_EATOWN),
                new SpeechBubble(Util.FindAllySkull,AllResources.BEACH_1_X8_SKULL_PLSNO), 
                new CameraFrameActors(20.0f, 
                    new Util.FindActor(Util.FindAllySkull), 
                    new Util.FindActor(Util.FindPlayerGeneral), 
                    new Util.FindActor(Util.FindAnyUnitButGeneral)),
                new SpeechBubble("Hero",AllResources.BEACH_1_X8_HERO_NOTTHEWAY),
				new SpeechBubble(Util.FindAnyUnitButGeneral,AllResources.BEACH_1_X8_ALLY_REALLY),
                new SpeechBubble("Hero",AllResources.BEACH_1_X8_HERO_REALLY),
                new CameraFrameClear(),
                new ContinueBattle()), 
                typeof(UnitOwner_AI));
            allySkullHint.AddPreRequisite(ateSkull);
            TutorialTipManager.Instance.RegisterTip(allySkullHint);

            // Stored only after the tip is built, so AteSkullSceneComplete returns false if called
            // before this method has run.
            m_ateSkullScene = ateSkull;

                                                                                                                            // "The more you eat...then it drives you crazy"
            TutorialTipManager.Instance.RegisterTip(new AteSkullQuip("Beach1_SkullResponse1", ateSkull, 30.0f, "LineUnit7", AllResources.BEACH_2_4_UNIT_STOMACH)); 
                                                                                                                            // "Survive to return home...it's cannibalism"
            TutorialTipManager.Instance.RegisterTip(new AteSkullQuip("Beach1_SkullResponse2", ateSkull, 25.0f, "LineUnit11",AllResources.BEACH_2_4_UNIT_CANABALISM));  
                                                                                                                            // "ew...I find that gross"
            TutorialTipManager.Instance.RegisterTip(new AteSkullQuip("Beach1_SkullResponse3", ateSkull, 2.0f,  "LineUnit5", AllResources.BEACH_2_4_UNIT_EW));  
                                                                                                                            // "its nothing like this....need more training..rice balls"
            TutorialTipManager.Instance.RegisterTip(new AteSkullQuip("Beach1_SkullResponse4", ateSkull, 15.0f, "LineUnit3", AllResources.BEACH_2_4_UNIT_NOTHINGLIKETHIS));  

        }

        /// <summary>
        /// Static finder handed to FindActor in the archer join camera frame. It passes "ArchLine"
        /// and 1 to Util.FindClosestUnit.
        /// </summary>
        public static Actor FindClosestUnitToArcher()
        {
            return Util.FindClosestUnit("ArchLine",1);
        }

		/// <summary>
		/// Writes the demon flag to the TBSOptionsCampaign singleton, not to this script, so it
		/// lasts beyond this level's script object.
		/// </summary>
		public static void PlayerAttainedDemon()
		{
			TBSOptionsCampaign.Instance.PlayerAttainedDemon = true;
		}

        /// <summary>
        /// Compares the actor named "Hero" with the unit Util finds holding two skulls, by
        /// reference. It chooses which speaker says the encouraging line in the two-skull scene.
        /// </summary>
        public static bool IsHeroTwoSkullUnit()
        {
            return Actor.GetNamed("Hero") == Util.FindPlayerUnitWithTwoSkulls();
        }

        /// <summary>
        /// Treats the demon as the hero only when Util.FindPlayerDemon returns a Unit whose
        /// archetype is UnitArchetype_Shogun. A null or non-Unit result gives false.
        /// </summary>
        private bool IsDemonTheHero()
        {
			Unit demon = Util.FindPlayerDemon() as Unit;
            return demon != null && demon.GetArchetype() is UnitArchetype_Shogun;
        }

		/// <summary>
		/// True only when a unit is selected and its archetype is not UnitArchetype_Shogun. With
		/// nothing selected it returns false, so the hero's follow-up line is skipped.
		/// </summary>
		private bool IsSelectedNotHero()
        {
            Unit unit = ScreenPlayLevel.GetPlayerSelectedUnit();
            if (unit != null && !(unit.GetArchetype() is UnitArchetype_Shogun))
				return true;
			return false;
        }

        /// <summary>
        /// The null check covers any evaluation before RegisterTipsScene3 has stored the tip.
        /// </summary>
        private bool AteSkullSceneComplete()
        {
            return m_ateSkullScene != null && m_ateSkullScene.Complete;
        }

		/// <summary>
		/// Instant command that sets ScriptCutsceneNoWeapon on a named unit. The name is looked up
		/// at Enter time, not at construction, and an actor that is missing or not a Unit is
		/// silently skipped.
		/// </summary>
		public class ScriptNoWeaponEnable: InstantCommand
		{
			protected bool m_enable;
			protected string m_actorName;
			public ScriptNoWeaponEnable(string name, bool value)
			{
				m_actorName = name;
				m_enable = value;
			}

			public override void Enter()
			{
				Unit unit = Actor.GetNamed(m_actorName) as Unit;
				if(unit!= null)
					unit.ScriptCutsceneNoWeapon = m_enable;
			}
		}

        /// <summary>
        /// Selector hint shown while an AI-owned unit is selected and idle. It targets
        /// SelectedActor.Instance, and it counts as performed once the selection is executing an
        /// order or belongs to the player. InitActionRequired is called in the constructor.
        /// </summary>
        private class BT_Selector_Hint : BT_Selector
        {
            public BT_Selector_Hint()
            {
                InitActionRequired();
            }

            public override bool HasRequirements()
            {
                var screen = World.Instance.GameManager.GetCurrentScreen() as ScreenPlayLevel;
                if (screen != null)
                {
                    var unit = screen.GetSelectedUnit();
                    if (unit != null && !unit.IsExecutingOrder && unit.GetOwner() is UnitOwner_AI)
                    {
                        m_targetActor = SelectedActor.Instance;
                        return true;
                    }
                }
                return false;
            }

            public override bool HasPerformed()
            {
                var screen = World.Instance.GameManager.GetCurrentScreen() as ScreenPlayLevel;
                if (screen != null)
                {
                    var unit = screen.GetSelectedUnit();
                    if (unit != null && (unit.IsExecutingOrder || unit.GetOwner() is UnitOwner_Player))
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Adds nothing to BT_Activate except its own type. The intro uses this instance as the
        /// prerequisite for the selector hint and the activate helper.
        /// </summary>
        private class SceneIntro_BT_Activate : BT_Activate
        {
            public SceneIntro_BT_Activate()
                : base()
            {
            }
        }


        /// <summary>
        /// Companion to the intro activate tip. It completes when the base activation does and
        /// fails as soon as the selected unit is AI-owned.
        /// </summary>
        private class SceneIntro_BT_Activate_Helper : BT_Activate
        {
            public SceneIntro_BT_Activate_Helper()
                : base()
            {
            }
            public override bool HasPerformed()
            {
                return base.HasPerformed() ? true : false;
            }
            public override bool HasFailed()
            {
                var screen = World.Instance.GameManager.GetCurrentScreen() as ScreenPlayLevel;
                if (screen != null)
                {
                    var unit = screen.GetSelectedUnit();
                    if (unit != null && unit.GetOwner() is UnitOwner_AI)
                    {
                        return true;
                    }
                }
                return false;
            }
        }
        /// <summary>
        /// Shows only while more than two orders remain: with 3 left it can show, with 2 it cannot.
        /// </summary>
        private class Scene1_BT_Activate : BT_Activate
        {
            public Scene1_BT_Activate()
                : base()
            {
            }
            public override bool HasRequirements()
            {
                return base.HasRequirements() && ScreenPlayLevel.GetOrdersRemaining() > 2;
            }
        }

        private class Scene1_BT_LeaveUnit : BT_LeaveUnit
        {
            public Scene1_BT_LeaveUnit()
                : base()
            {
            }
        }

        private class Scene1_SelectUnitGamepad : TT_SelectUnitGamepad
        {
            public Scene1_SelectUnitGamepad()
                : base()
            {
            }
        }

        /// <summary>
        /// Returns the hash of Scene1_SelectUnitGamepad's full type name, so this keyboard tip and
        /// the gamepad tip share one ID. UsesDefaultID returns false so that this override is used.
        /// </summary>
        private class Scene1_SelectUnitKeyboard : TT_SelectUnitKeyboard
        {
            public Scene1_SelectUnitKeyboard()
                : base()
            {
            }
            public override int GetID()
            {
                return WebUtil.GetStringHash(typeof(Script_Beach1_Remix.Scene1_SelectUnitGamepad).FullName);
            }
            public override bool UsesDefaultID()
            {
                return false;
            }
        }

        /// <summary>
        /// The two attack reminders differ only in the bool passed to BT_AttackReminder: true for
        /// the intro, false for scene 1.
        /// </summary>
        private class SceneIntro_AttackReminder : BT_AttackReminder
        {
            public SceneIntro_AttackReminder()
                : base(true)
            {
            }
        }
        private class Scene1_AttackReminder : BT_AttackReminder
        {
            public Scene1_AttackReminder()
                : base(false)
            {
            }
        }

        /// <summary>
        /// The three scene 1 end-turn tips pass different values to TT_EndTurn: (2, 6, 5), (3, 2,
        /// -1) and (3, 15, -1).
        /// </summary>
        private class Scene1_EndTurn_First : TT_EndTurn
        {
            public Scene1_EndTurn_First()
                : base(2, 6.0f, 5.0f)
            {
            }
        }

        private class Scene1_EndTurn_Second : TT_EndTurn
        {
            public Scene1_EndTurn_Second()
                : base(3, 2.0f, -1.0f)
            {
            }
        }
        private class Scene1_EndTurn_Third : TT_EndTurn
        {
            public Scene1_EndTurn_Third()
                : base(3, 15.0f, -1.0f)
            {
            }
        }

        /// <summary>
        /// Full-screen text tip: it sets DisableScreen and needs a button press to dismiss. It has
        /// no requirement override of its own.
        /// </summary>
        public class TurnFlowTip1 : TBSTutorialTip
        {
            public TurnFlowTip1()
                : base()
            {
                AddText(AllResources.TT_TURNFLOW_1);
                DisableScreen = true;
                RequireButtonPress = true;
            }
        }
        /// <summary>
        /// Shows only when the selected player unit can no longer act and at most four orders
        /// remain. For example, 4 orders left with a spent unit shows it, while 5 left does not.
        /// </summary>
        public class TurnFlowTip2 : TBSTutorialTip
        {
            public TurnFlowTip2()
                : base()
            {
                AddText(AllResources.TT_TURNFLOW_2);
                RequireButtonPress = true;
            }
            public override bool HasRequirements()
            {
                Unit unit = ScreenPlayLevel.GetPlayerSelectedUnit();
                if (unit != null && !unit.CanAct() && ScreenPlayLevel.GetOrdersRemaining() <= 4)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Polled condition that is true when nothing is selected or the selected unit's mode is
        /// not ACTION. The ledge-fall scene uses it to wait until an attack has ended.
        /// </summary>
        public class WaitForUnitNotModeAction : Command
        {
            public override bool IsComplete()
            {
                Unit unit = ScreenPlayLevel.GetPlayerSelectedUnit();
                return (unit == null || unit.GetMode() != Unit.Modes.ACTION);
            }
        }

        /// <summary>
        /// The two miss reminders differ only in the float passed to the base class, 20 and 45.
        /// RegisterTipsScene2 resets TT_AttackMissReminder's last-seen state before creating them.
        /// </summary>
        private class AttackMissReminder_1 : TT_AttackMissReminder
        {
            public AttackMissReminder_1()
                : base(20.0f)
            {
            }
        }

        private class AttackMissReminder_2 : TT_AttackMissReminder
        {
            public AttackMissReminder_2()
                : base(45.0f)
            {
            }
        }

        private class Scene2_BT_LeaveUnit : BT_LeaveUnit
        {
            public Scene2_BT_LeaveUnit()
                : base()
            {
            }
        }

        private class Scene2_SelectUnitGamepad : TT_SelectUnitGamepad
        {
            public Scene2_SelectUnitGamepad()
                : base()
            {
            }
        }

        /// <summary>
        /// Returns the hash of Scene2_SelectUnitGamepad's full type name, giving the scene 2
        /// keyboard tip the same ID as its gamepad counterpart.
        /// </summary>
        private class Scene2_SelectUnitKeyboard : TT_SelectUnitKeyboard
        {
            public Scene2_SelectUnitKeyboard()
                : base()
            {
            }
            public override int GetID()
            {
                return WebUtil.GetStringHash(typeof(Script_Beach1_Remix.Scene2_SelectUnitGamepad).FullName);
            }
        }

        /// <summary>
        /// Scene 2 end-turn tips, built with (3, 8, 5) and (4, 5, 5).
        /// </summary>
        private class Scene2_EndTurn_First : TT_EndTurn
        {
            public Scene2_EndTurn_First()
                : base(3, 8.0f, 5.0f)
            {
            }
        }
        private class Scene2_EndTurn_Second : TT_EndTurn
        {
            public Scene2_EndTurn_Second()
                : base(4, 5.0f, 5.0f)
            {
            }
        }

        private class Scene3_SelectUnitGamepad : TT_SelectUnitGamepad
        {
            public Scene3_SelectUnitGamepad()
                : base()
            {
            }
        }

        private class Scene3_SelectUnitKeyboard : TT_SelectUnitKeyboard
        {
            public Scene3_SelectUnitKeyboard()
                : base()
            {
            }
        }

        /// <summary>
        /// Passes only the single value 5 to TT_EndTurn.
        /// </summary>
        private class Scene3_EndTurn_First : TT_EndTurn
        {
            public Scene3_EndTurn_First()
                : base(5)
            {
            }
        }

        /// <summary>
        /// Builds a TT_WaitForCommand that plays a SCRIPTBLOCKING_IGNOREINPUT bubble for a named
        /// actor once the given time between tips has passed. The prerequisite is optional, and a
        /// null one is simply not added.
        /// </summary>
        private class AteSkullQuip : TT_WaitForCommand
        {
            public AteSkullQuip(string ID, AngelXNA.UI.TutorialTip preReq, float timeSpacing, string actorName, string quip) :
                            base(ID, new WaitForTimeBetweenTips(timeSpacing), 
                                     new SpeechBubble(actorName, quip, SpeechBubble.BubbleType.SCRIPTBLOCKING_IGNOREINPUT, true))
            {
                if (preReq != null)
                    AddPreRequisite(preReq);
            }
        }

        /// <summary>
        /// Polled condition that completes when ScreenPlayLevel.RoundMode() reports ROUND_EXIT.
        /// </summary>
        public class WaitForEndTurn : Command
        {
            public override bool IsComplete()
            {
                return ScreenPlayLevel.RoundMode() == ScreenPlayLevel.Mode.ROUND_EXIT;
            }

            public WaitForEndTurn() : base()
            {
            }
        }
    }
}
