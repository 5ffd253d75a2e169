/*
 * Scripts this summer battle as one chain of commands built in the constructor: an intro scene,
 * the battle start, a god scene early in the battle, a pause at the first lightning hit, and an
 * ending once the battle finishes. After the lightning pause, callbacks register tips that fire
 * later on their own conditions: a salamander scene on a later lightning hit, and a general scene
 * after enough rounds. m_salSceneRound links the two, because the salamander scene records its
 * round and the general scene waits until three rounds after it; Enter resets it.
 */
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.Messaging;
using AngelXNA.UI;
using Microsoft.Xna.Framework;
namespace TBS
{
	public class Script_Summer3 : MapScript
	{
		/// <summary>
		/// Every enemy on this map is green; mapPos is ignored.
		/// </summary>
		public override UnitArchetype.TeamColor GetEnemyColor(int mapPos)
		{
			return UnitArchetype.TeamColor.Green;
		}
		/// <summary>
		/// Round in which the salamander lightning scene last played, or -1 if it has not played.
		/// EnoughRoundsPassed needs RoundNum to exceed this plus 2, so with -1 the general scene
		/// can run from round 8 (its own floor), while a scene in round 9 pushes it to round 12.
		/// </summary>
		private int m_salSceneRound = -1;
		public Script_Summer3()
		{
			new TBS.ScriptCommands.UseCamera("IntroCam", -1f);
			new TBS.ScriptCommands.TriggerFadeFromBlack(2f);
			new TBS.ScriptCommands.DevCommentary("Commentary_Summer_3");
			new TBS.ScriptCommands.SetActorVisible("SummerGod", false);
			new TBS.ScriptCommands.SendMsg(Messages.ModeScriptOnly);
			new TBS.ScriptCommands.MoveUnitsToStartPositions(new Vector2(-35f, 0f));
			new TBS.ScriptCommands.Timer(1f);
			new CmdAll(new Command[]
			{
				new TBS.ScriptCommands.SpeechScene("SUMMER_3_1SCNA"),
				new TBS.ScriptCommands.UseCamera("MainCamera", 2f)
			});
			new TBS.ScriptCommands.StartBattle();
			new TBS.ScriptCommands.SetMissionText(TBS.Properties.AllResources.MISSION_KILLGENERAL);
			new TBS.ScriptCommands.CreateBoundaries();
			new TBS.ScriptCommands.WaitForMsg(Messages.StartRound, 2);
			new TBS.ScriptCommands.SuspendBattle();
			new TBS.ScriptCommands.CameraFrameActors(50f, new string[]
			{
				"Hero",
				"SummerGeneral",
				"SummerGod"
			});
			new TBS.ScriptCommands.SpeechScene("SUMMER_3_2SCNA");
			new TBS.ScriptCommands.SetActorVisible("SummerGod", true);
			new TBS.ScriptCommands.PlayAnim("SummerGod", "Appear", false, true);
			new TBS.ScriptCommands.SpeechScene("SUMMER_3_2SCNB");
			new TBS.ScriptCommands.PlayAnim("SummerGod", "Disappear", false, true);
			new TBS.ScriptCommands.SetActorVisible("SummerGod", false);
			new TBS.ScriptCommands.CameraFrameClear();
			new TBS.ScriptCommands.Timer(0.5f);
			new TBS.ScriptCommands.SpeechScene("SUMMER_3_2SCNC");
			new TBS.ScriptCommands.ContinueBattle();
			// The battle resumes, then pauses at the first lightning hit so the player unit with
			// the lightning shield can be framed and voiced; FindLightningShieldedUnit returns
			// null if no unit has the shield.
			new TBS.ScriptCommands.WaitForMsg(Messages.Weather_LightningHit);
			new TBS.ScriptCommands.SuspendBattle();
			new TBS.ScriptCommands.CameraFrameActors(10f, new TBS.ScriptCommands.Util.FindActor[]
			{
				new TBS.ScriptCommands.Util.FindActor(this.FindLightningShieldedUnit)
			});
			new TBS.ScriptCommands.SpeechBubble(new TBS.ScriptCommands.Util.FindActor(this.FindLightningShieldedUnit), TBS.Properties.AllResources.SUMMER_3_3_LIGHTNINGHITUNIT_OW1);
			new TBS.ScriptCommands.SpeechBubble(new TBS.ScriptCommands.Util.FindActor(this.FindLightningShieldedUnit), TBS.Properties.AllResources.SUMMER_3_3_LIGHTNINGHITUNIT_OW2);
			new TBS.ScriptCommands.SpeechBubble("Hero", TBS.Properties.AllResources.SUMMER_3_3_HERO_OW3);
			new TBS.ScriptCommands.CameraFrameClear();
			new TBS.ScriptCommands.ContinueBattle();
			// These callbacks run only after the lightning pause, so both tips and the general's
			// talk after death are set up from this point and then fire on their own while the
			// main chain sits in WaitForBattleFinished.
			new TBS.ScriptCommands.CallFunc(new TBS.ScriptCommands.CallFunc.NoArgsFunc(this.RegisterSalamanderAndLightningScene));
			new TBS.ScriptCommands.CallFunc(new TBS.ScriptCommands.CallFunc.NoArgsFunc(this.RegisterSummerGeneralScene));
			new TBS.ScriptCommands.CallFunc(new TBS.ScriptCommands.CallFunc.NoArgsFunc(this.SetEnemyTalkAfterDeath));
			new TBS.ScriptCommands.WaitForBattleFinished();
			this.AddBookmark();
			new TBS.ScriptCommands.SendMsg(Messages.ModeScriptOnly);
			new TBS.ScriptCommands.WaitForEnemyGeneralDeathAnim();
			new TBS.ScriptCommands.SpeechBubble("SummerGeneral", TBS.Properties.AllResources.SUMMER_3_6_SUMMERGENERAL_6);
			new TBS.ScriptCommands.CameraFrameActors(18f, new string[]
			{
				"Hero"
			});
			new TBS.ScriptCommands.SpeechBubble("Hero", TBS.Properties.AllResources.SUMMER_3_6_HERO_7);
			new TBS.ScriptCommands.CameraFrameActors(18f, new string[]
			{
				"SummerGeneral"
			});
			new TBS.ScriptCommands.SpeechBubble("SummerGeneral", TBS.Properties.AllResources.SUMMER_3_6_SUMMERGENERAL_8);
			new TBS.ScriptCommands.CallFunc(new TBS.ScriptCommands.CallFunc.NoArgsFunc(this.PoofGeneralSkull));
			new TBS.ScriptCommands.Timer(0.5f);
			new TBS.ScriptCommands.CameraFrameActors(25f, new string[]
			{
				"Hero",
				"SummerGod"
			});
			new TBS.ScriptCommands.SetActorVisible("SummerGod", true);
			new TBS.ScriptCommands.PlayAnim("SummerGod", "Appear", false, true);
			new TBS.ScriptCommands.SpeechScene("SUMMER_3_5SCNA");
			new TBS.ScriptCommands.PlayAnim("SummerGod", "Disappear", false, true);
			new TBS.ScriptCommands.SetActorVisible("SummerGod", false);
			new TBS.ScriptCommands.SpeechScene("SUMMER_3_5SCNB");
			new TBS.ScriptCommands.FadeToNight();
			new TBS.ScriptCommands.SendMsg(Messages.ModeLevelComplete);
			this.AddBookmark();
		}
		private void SetEnemyTalkAfterDeath()
		{
			TBS.ScriptCommands.Util.SetGeneralTalksAfterDeath("SummerGeneral");
		}
		private void PoofGeneralSkull()
		{
			TBS.ScriptCommands.Util.PoofGeneralSkull("SummerGeneral");
		}
		public override void Enter()
		{
			base.Enter();
			// Clearing the round on entry stops a value from an earlier run of this script from
			// delaying the general scene.
			this.m_salSceneRound = -1;
		}
		/// <summary>
		/// The tip fires on a lightning hit that WaitForSalamanderAndLightning counts. Its queue
		/// first stores the round in m_salSceneRound and then frames and voices the salamander; the
		/// finders are passed as delegates, not called here.
		/// </summary>
		private void RegisterSalamanderAndLightningScene()
		{
			TutorialTipManager.Instance.RegisterTip(new TT_WaitForCommand("Summer3_SalamanderLightning", new Script_Summer3.WaitForSalamanderAndLightning(), new CmdQ(new Command[]
			{
				new TBS.ScriptCommands.CallFunc(new TBS.ScriptCommands.CallFunc.NoArgsFunc(this.UpdateSalSceneRound)),
				new TBS.ScriptCommands.SuspendBattle(false),
				new TBS.ScriptCommands.CameraFrameActors(25f, new TBS.ScriptCommands.Util.FindActor[]
				{
					new TBS.ScriptCommands.Util.FindActor(Script_Summer3.FindSalamander),
					new TBS.ScriptCommands.Util.FindActor(this.FindLightningShieldedUnit)
				}),
				new TBS.ScriptCommands.Timer(0.5f),
				new TBS.ScriptCommands.SpeechBubble(new TBS.ScriptCommands.Util.FindActor(Script_Summer3.FindSalamander), TBS.Properties.AllResources.SUMMER_3_4_SALAMANDER_MONKSPELL),
				new TBS.ScriptCommands.CameraFrameClear(),
				new TBS.ScriptCommands.ContinueBattle(false)
			})));
		}
		/// <summary>
		/// Stores the current round while the play screen is up; on any other screen it falls back
		/// to -1, so the general scene is held only by its round-8 floor.
		/// </summary>
		private void UpdateSalSceneRound()
		{
			ScreenPlayLevel screenPlayLevel = World.Instance.GameManager.GetCurrentScreen() as ScreenPlayLevel;
			if (screenPlayLevel != null)
			{
				this.m_salSceneRound = screenPlayLevel.RoundNum;
				return;
			}
			this.m_salSceneRound = -1;
		}
		/// <summary>
		/// The tip is polled through EnoughRoundsPassed. The ally exchange plays only if
		/// HeroAllyExists; the hero's opening line and the SummerGeneral line play in either case.
		/// </summary>
		private void RegisterSummerGeneralScene()
		{
			TutorialTipManager.Instance.RegisterTip(new TT_WaitForCommand("Summer3_Akamoto_Lonely_Scene", new TBS.ScriptCommands.WaitForConditional(new TBS.ScriptCommands.Conditional.BoolFunc(this.EnoughRoundsPassed)), new CmdQ(new Command[]
			{
				new TBS.ScriptCommands.SuspendBattle(false),
				new TBS.ScriptCommands.CameraFrameActors(20f, new string[]
				{
					"Hero"
				}),
				new TBS.ScriptCommands.Timer(0.5f),
				new TBS.ScriptCommands.SpeechBubble("Hero", TBS.Properties.AllResources.SUMMER_3_6_HERO_1),
				new TBS.ScriptCommands.Conditional(new TBS.ScriptCommands.Conditional.BoolFunc(TBS.ScriptCommands.Util.HeroAllyExists), new CmdQ(new Command[]
				{
					new TBS.ScriptCommands.CameraFrameActors(20f, new TBS.ScriptCommands.Util.FindActor[]
					{
						new TBS.ScriptCommands.Util.FindActor(TBS.ScriptCommands.Util.FindClosestAllyToHero),
						new TBS.ScriptCommands.Util.FindActor(TBS.ScriptCommands.Util.FindPlayerGeneral)
					}),
					new TBS.ScriptCommands.SpeechBubble(new TBS.ScriptCommands.Util.FindActor(TBS.ScriptCommands.Util.FindClosestAllyToHero), TBS.Properties.AllResources.SUMMER_3_6_ALLY_2),
					new TBS.ScriptCommands.SpeechBubble("Hero", TBS.Properties.AllResources.SUMMER_3_6_HERO_3),
					new TBS.ScriptCommands.SpeechBubble("Hero", TBS.Properties.AllResources.SUMMER_3_6_HERO_4)
				})),
				new TBS.ScriptCommands.CameraFrameActors(25f, new string[]
				{
					"SummerGeneral"
				}),
				new TBS.ScriptCommands.SpeechBubble("SummerGeneral", TBS.Properties.AllResources.SUMMER_3_6_SUMMERGENERAL_5),
				new TBS.ScriptCommands.CameraFrameClear(),
				new TBS.ScriptCommands.ContinueBattle(false)
			})));
		}
		/// <summary>
		/// True only in ROUND_PLAY on the turn of the owner with map placement 0, from round 8 on,
		/// and more than two rounds after the salamander scene. Example: a scene in round 8 sets
		/// the field to 8, so rounds 8 to 10 fail and round 11 passes.
		/// </summary>
		public bool EnoughRoundsPassed()
		{
			ScreenPlayLevel screenPlayLevel = World.Instance.GameManager.GetCurrentScreen() as ScreenPlayLevel;
			return screenPlayLevel != null && (screenPlayLevel.GetMode() == ScreenPlayLevel.Mode.ROUND_PLAY && screenPlayLevel.GetCurrentPlayer() != null && screenPlayLevel.GetCurrentPlayer().MapPlacement == 0 && screenPlayLevel.RoundNum > 7) && screenPlayLevel.RoundNum > this.m_salSceneRound + 2;
		}
		/// <summary>
		/// Returns the first living unit of the owner at map position 0 that has the
		/// LightningShield effect, or null if that owner is missing or no unit has the effect.
		/// </summary>
		public Actor FindLightningShieldedUnit()
		{
			UnitOwner playerByMapPos = TBS.ScriptCommands.Util.GetPlayerByMapPos(0);
			if (playerByMapPos != null)
			{
				for (int i = 0; i < playerByMapPos.AliveUnits.Count; i++)
				{
					if (UnitFX.HasFX(UnitFX.FXType.LightningShield, playerByMapPos.AliveUnits[i]))
					{
						return playerByMapPos.AliveUnits[i];
					}
				}
			}
			return null;
		}
		/// <summary>
		/// Same scan, matching the first living UnitArchetype_SalamanderMonk; static so the nested
		/// wait class can call it.
		/// </summary>
		public static Actor FindSalamander()
		{
			UnitOwner playerByMapPos = TBS.ScriptCommands.Util.GetPlayerByMapPos(0);
			if (playerByMapPos != null)
			{
				for (int i = 0; i < playerByMapPos.AliveUnits.Count; i++)
				{
					if (playerByMapPos.AliveUnits[i].GetArchetype() is UnitArchetype_SalamanderMonk)
					{
						return playerByMapPos.AliveUnits[i];
					}
				}
			}
			return null;
		}
		/// <summary>
		/// Counts a Weather_LightningHit only while a salamander monk lives on the owner at map
		/// position 0 and that owner is the one ScreenPlayLevel.GetPlayer() returns; it ignores any
		/// other hit.
		/// </summary>
		private class WaitForSalamanderAndLightning : TBS.ScriptCommands.WaitForMsg
		{
			public WaitForSalamanderAndLightning() : base(Messages.Weather_LightningHit)
			{
			}
			public override void ReceiveMessage(Message message)
			{
				UnitOwner playerByMapPos = TBS.ScriptCommands.Util.GetPlayerByMapPos(0);
				if (message.Name == this.m_msgName && Script_Summer3.FindSalamander() != null && playerByMapPos != null && playerByMapPos == ScreenPlayLevel.GetPlayer())
				{
					this.m_count++;
				}
			}
		}
	}
}
