/*
 * Scripts a level as one long chain of command objects built in the constructor, in the order the
 * code lists them: an opening cutscene, a staged attack, a battle with a reinforcement wave, a
 * talk after the enemy army is beaten, and a walk to the exit. The private methods are handed to
 * CallFunc and Conditional as delegates, so they run when the chain reaches them. Each one looks
 * up a named actor, and most do nothing if it is not a Unit. The field m_bScriptWaitingForTrigger1
 * is shared by Enter, WaitForEnd and BattleFinishedGotoScriptMode, which decide whether a finished
 * battle hands control back to the script.
 */
using Microsoft.Xna.Framework;
using AngelXNA.Actors;
using AngelXNA;

using TBS.ScriptCommands;
using TBS.Properties;

namespace TBS {

// Island3
public class Script_Island3 : TBS.MapScript
{
    /// <summary>
    /// Only map position 2 gets the Shogun color, and every other position gets Blue; this matches
    /// the SpawnMsg with 2 and TeamColor.Shogun in the opening scene.
    /// </summary>
    public override UnitArchetype.TeamColor GetEnemyColor(int mapPos)
    {
       if (mapPos == 2) return UnitArchetype.TeamColor.Shogun;
       return UnitArchetype.TeamColor.Blue;
    }

    public override void Enter()
    {
        // The flag is cleared after the base Enter runs, so each entry starts with
        // BattleFinishedGotoScriptMode returning true until WaitForEnd runs again.
        base.Enter();
        m_bScriptWaitingForTrigger1 = false;
    }

    // Initialization through this
    public Script_Island3()
    {
        // Initialization here once.
        new CallFunc(new CallFunc.NoArgsFunc(InitKuroTeleport));
        // Queues a call that marks Kurokawa, through Util.SetGeneralTalksAfterDeath, as the
        // general who still talks after dying.
        new CallFunc(new CallFunc.NoArgsFunc(SetEnemyTalkAfterDeath));

        new PowerUpDemon("DemonInf1");
        new PowerUpDemon("DemonInf2");
        new PowerUpDemon("DemonCav1");
        new PowerUpDemon("DemonArc1");
        new PowerUpDemon("DemonArc2");

        new TBS.ScriptCommands.SetActorVisible("EndArrow", false);

        new TBS.ScriptCommands.SetActorVisible("Fujin", false); // ensure initial state
        new TBS.ScriptCommands.SetActorVisible("Raiden", false); // ensure initial state
        new TBS.ScriptCommands.SetActorVisible("Sakura", false); // ensure initial state

        new TBS.ScriptCommands.SetActorVisible("EnemyFox", false);
        new TBS.ScriptCommands.SetActorVisible("EnemySal", false);
        new TBS.ScriptCommands.SetActorVisible("EnemyCrow", false);

        // The top-right shrine's AI haunting stays off until the reinforcement phase turns it back
        // on.
        new TBS.ScriptCommands.AIBldgHauntEnable("TanukiShrineTopRight", false);

        // Four of the five powered-up demons get 3 skulls each; DemonCav1 is powered up but gets
        // none.
        new TBS.ScriptCommands.AddSkulls("DemonInf1", 3);
        new TBS.ScriptCommands.AddSkulls("DemonInf2", 3);
        new TBS.ScriptCommands.AddSkulls("DemonArc1", 3);
        new TBS.ScriptCommands.AddSkulls("DemonArc2", 3);

        // Start
        new TriggerFadeFromBlack(2.0f);
        new DevCommentary("Commentary_Island_3");
        new UseCamera("MainCamera", -1);
        new Timer(0.8f);

        // Meet SOTD
        new CmdAll(
                new UseCamera("MeetingCamera", 2.0f),
                new CmdQ(
                new Timer(0.8f),
                new TBS.ScriptCommands.SpawnMsg(2, "SpawnShogun", UnitArchetype.TeamColor.Shogun),
                new TBS.ScriptCommands.SetActorVisible("EnemyFox", true),
                new TBS.ScriptCommands.SetActorVisible("EnemySal", true),
                new TBS.ScriptCommands.SetActorVisible("EnemyCrow", true),
                new CmdAll(
                        new TBS.ScriptCommands.MoveTo("EnemyFox", "FoxMeeting"),
                        new TBS.ScriptCommands.MoveTo("EnemySal", "SalMeeting"),
                        new TBS.ScriptCommands.MoveTo("EnemyCrow", "CrowMeeting"),
                        new TBS.ScriptCommands.MoveTo("Akamoto", "SOTDMeeting"))));

        new TBS.ScriptCommands.SpeechBubble("Akamoto", AllResources.ISLAND_3_1SCNA_AKAMOTO_MINUTES);
        new TBS.ScriptCommands.SpeechBubble("Kurokawa", AllResources.ISLAND_3_1SCNA_KUROKAWA_YES);
        // The Appear animations are queued before the three spirits are made visible, in the same
        // order they were hidden at the start.
        new TBS.ScriptCommands.PlayAnim("Fujin", "Appear", false);
        new TBS.ScriptCommands.PlayAnim("Raiden", "Appear", false);
        new TBS.ScriptCommands.PlayAnim("Sakura", "Appear", false);
        new TBS.ScriptCommands.SetActorVisible("Fujin", true);
        new TBS.ScriptCommands.SetActorVisible("Raiden", true);
        new TBS.ScriptCommands.SetActorVisible("Sakura", true);

        new TBS.ScriptCommands.Timer(1.8f);

        // Kuro surprised
        new TBS.ScriptCommands.CameraFrameActors(15.0f, "Kurokawa");
        new TBS.ScriptCommands.Timer(0.3f);
        // Kurokawa is teleported onto itself with x offsets of +0.01, -0.01, +0.01 and -0.01, 0.85
        // s apart. If each offset is applied from the current spot, the four sum to zero and it
        // ends where it began.
        new TBS.ScriptCommands.Teleport("Kurokawa", "Kurokawa", new Vector2(0.01f, 0));
        new TBS.ScriptCommands.Timer(0.85f);
        new TBS.ScriptCommands.Teleport("Kurokawa", "Kurokawa", new Vector2(-0.01f, 0));
        new TBS.ScriptCommands.Timer(0.85f);
        new TBS.ScriptCommands.Teleport("Kurokawa", "Kurokawa", new Vector2(0.01f, 0));
        new TBS.ScriptCommands.Timer(0.85f);
        new TBS.ScriptCommands.Teleport("Kurokawa", "Kurokawa", new Vector2(-0.01f, 0));
        new TBS.ScriptCommands.CameraFrameClear();
        // Kuro surprised end

        new TBS.ScriptCommands.UseCamera("MeetingCamera", .4f);
        new TBS.ScriptCommands.SpeechBubble("Kurokawa", AllResources.ISLAND_3_1SCNA_KUROKAWA_WAIT);
        new TBS.ScriptCommands.SpeechBubble("Kurokawa", AllResources.ISLAND_3_1SCNA_KUROKAWA_MEMO);
        new TBS.ScriptCommands.SpeechBubble("Akamoto", AllResources.ISLAND_3_1SCNA_AKAMOTO_CHALLENGER);
        new TBS.ScriptCommands.SpeechBubble("Akamoto", AllResources.ISLAND_3_1SCNA_AKAMOTO_RAIDEN);
        new TBS.ScriptCommands.SpeechBubble("Raiden", AllResources.ISLAND_3_1SCNA_RAIDEN_FIGHT);
        new TBS.ScriptCommands.SpeechBubble("Fujin", AllResources.ISLAND_3_1SCNA_FUJIN_WIND);
        new TBS.ScriptCommands.SpeechBubble("Akamoto", AllResources.ISLAND_3_1SCNA_AKAMOTO_SAKURA);
        new TBS.ScriptCommands.SpeechBubble("Sakura", AllResources.ISLAND_3_1SCNA_SAKURA_CALLS);

        new CmdAll(
            new UseCamera("HeroIntroCamera", .8f),
            new CmdQ(
                new Timer(0.25f),
                new TBS.ScriptCommands.MoveUnitsToStartPositions(new Vector2(15f, -25f))));

        new TBS.ScriptCommands.SpeechBubble("Hero", AllResources.ISLAND_3_1SCNA_HERO_ENTER);

        new CmdAll(
            new UseCamera("MeetingCamera", 1.0f),
            new CmdQ(
                new Timer(0.6f),
                new TBS.ScriptCommands.SpeechBubble("Akamoto", AllResources.ISLAND_3_1SCNA_AKAMOTO_NOCALL)));

        new TBS.ScriptCommands.SpeechBubble("Kurokawa", AllResources.ISLAND_3_1SCNA_KUROKAWA_NOWWHAT);
        new TBS.ScriptCommands.SpeechBubble("Akamoto", AllResources.ISLAND_3_1SCNA_AKAMOTO_VOLCANO);
        new TBS.ScriptCommands.SpeechBubble("Akamoto", AllResources.ISLAND_3_1SCNA_AKAMOTO_SIGHTSEEING);
        new TBS.ScriptCommands.SpeechBubble("Akamoto", AllResources.ISLAND_3_1SCNA_AKAMOTO_TOAD);

        // final forcus on sakura
        new CmdAll(
            new TBS.ScriptCommands.MoveTo("Akamoto", "Exit", true),
            new CmdQ(
                new Timer(0.25f),
                new TBS.ScriptCommands.CameraFrameActors(15.0f, "Sakura"),
                new Timer(0.3f),
                new TBS.ScriptCommands.SpeechBubble("Sakura", AllResources.ISLAND_3_1SCNA_SAKURA_HMPH)));

        new TBS.ScriptCommands.CameraFrameClear(); // final forcus 

        // Separate SOTD into thin air
        new CmdAll(
            new UseCamera("BattleCamera", 1.0f),
            new CmdAll(
                new CmdQ(new PlayAnim("Fujin", "Disappear", false, true), new SetActorVisible("Fujin", false)),
                new CmdQ(new PlayAnim("Raiden", "Disappear", false, true), new SetActorVisible("Raiden", false)),
                new CmdQ(new PlayAnim("Sakura", "Disappear", false, true), new SetActorVisible("Sakura", false))),
            new CmdQ(
                new Timer(0.5f),
                new CameraFrameActors(35f, "Hero", "EnemyCav"),
                new MoveTo("Hero", "HeroMoveToAttack"),
                new CameraFrameActors(25f, "Hero", "EnemyCav" ),
                new Timer(0.5f),
                new SpeechBubble("EnemyCav", AllResources.ISLAND_3_1SCNB_ENEMYCAV_BOOKED)),
            new MoveTo("Kurokawa", "KurokawaStart", true),
            new MoveTo("EnemyFox", "StartMoveToFox", true),
            new MoveTo("EnemyCrow", "StartMoveToCrow", true),
            new MoveTo("EnemySal", "StartMoveToSal", true));

        // remove akamoto
        new TBS.ScriptCommands.RemoveActor("Akamoto");

        // Battle
        new CollectionModeEnable(true);
        new CameraFrameActors(25f, "Hero", "EnemyCav");
        new SpeechBubble("Hero", AllResources.ISLAND_3_1SCNB_HERO_DONTCARE);
        new DoAction("Hero", UnitAction.Types.ATTACK, "EnemyCav");
        new CallFunc(new CallFunc.NoArgsFunc(ResetHeroActionCount));

        // A second scripted attack runs only if EnemyCav is still found and alive after the first
        // one.
        new Conditional(
            new Conditional.BoolFunc(EnemyCavStillAlive),
            new CmdQ(
                new SpeechBubble("Hero", AllResources.ISLAND_3_1SCNB_HERO_NOSTOPPING),
                new DoAction("Hero", UnitAction.Types.ATTACK, "EnemyCav"),
                new SpeechBubble("Hero", AllResources.ISLAND_3_1SCNB_HERO_DONTCARE2)));
        // Closes the collection-mode block opened just before the staged attack.
        new CollectionModeEnable(false);
        // KillCav calls Die(false) on EnemyCav if that actor exists, so the scene can carry on
        // with the cavalry gone.
        new SkipOnlyCommand(new CommandNoRestore(new CallFunc(new CallFunc.NoArgsFunc(KillCav))));
        new CameraFrameClear();
        new CmdAll(
           new UseCamera("BattleCamera", 1f),
           new TBS.ScriptCommands.MoveTo("EnemyArc", "StartMoveToArc"),
           new CmdQ(new Timer(0.4f), new TBS.ScriptCommands.MoveTo("EnemyInf", "StartMoveToInf")),
           new CmdQ(new Timer(0.6f), new TBS.ScriptCommands.SpeechBubble("EnemyInf", AllResources.ISLAND_3_1SCNC_ENEMYINF_EEK, TBS.ScriptCommands.SpeechBubble.BubbleType.NONBLOCKING, true, null, true)),
           new CmdQ(new Timer(1.5f), new TBS.ScriptCommands.MoveTo("Hero", "HeroMoveToStart", false)));
        
        new TBS.ScriptCommands.SpeechBubble("Kurokawa", AllResources.ISLAND_3_1SCNB_KUROKAWA_REINFORCE);
        new TBS.ScriptCommands.StartBattle();
        new TBS.ScriptCommands.SetMissionText(AllResources.MISSION_KILLGENERAL);
        // Raises the wait flag before the battle waits begin, so from here
        // BattleFinishedGotoScriptMode returns false.
        new TBS.ScriptCommands.CallFunc(new TBS.ScriptCommands.CallFunc.NoArgsFunc(WaitForEnd));
        // The battle continues until one of the three waits grouped in CmdAny is met, with 6 for
        // round spacing and 1 and 4 for units left; then the reinforcement scene plays.
        new CmdAny(new WaitForRoundSpacing(6),
                   new WaitForUnitsLeft(1,4) ,
                   new WaitForArmyDefeat());
        // Bookmarks split the chain at each phase: after the first battle wait, after the army's
        // defeat, before the ending and at the very end.
        AddBookmark();
        
        // Reinforcement 

        new TBS.ScriptCommands.SuspendBattle();
        // Turns back on the shrine haunting that was switched off during setup.
        new TBS.ScriptCommands.AIBldgHauntEnable("TanukiShrineTopRight", true);
        new TBS.ScriptCommands.CameraFrameActors(25f, "Kurokawa");


        new TBS.ScriptCommands.Timer(.75f);

        new TBS.ScriptCommands.SpawnMsg(1, "Reinforcements");

	   // The four units spawned by the Reinforcements message get the same power-up as the opening
	   // demons.
	   new TBS.ScriptCommands.PowerUpDemon("ReinforcementInf1");
	   new TBS.ScriptCommands.PowerUpDemon("ReinforcementCav1");
	   new TBS.ScriptCommands.PowerUpDemon("ReinforcementArc1");
	   new TBS.ScriptCommands.PowerUpDemon("ReinforcementArc2");

        new TBS.ScriptCommands.SpeechBubble("Kurokawa", AllResources.ISLAND_3_2SCNA_KUROKAWA_WHERE);
        new TBS.ScriptCommands.CameraFrameActors(40f, "ReinforcementCav1");
        new TBS.ScriptCommands.Timer(.6f);
        new TBS.ScriptCommands.SpeechBubble("ReinforcementCav1", AllResources.ISLAND_3_2SCNA_REINFORCEMENTCAV1_IDEATING);
        new TBS.ScriptCommands.CameraFrameClear();
        new TBS.ScriptCommands.UseCamera("BattleCamera", 0.6f);
        new TBS.ScriptCommands.SpeechBubble("Kurokawa",AllResources. ISLAND_3_2SCNA_KUROKAWA_SPAWN);
        new TBS.ScriptCommands.CameraFrameActors(40f, "Hero");
        new TBS.ScriptCommands.SpeechBubble("Hero", AllResources.ISLAND_3_2SCNA_HERO_INEFFECTUAL);
        new TBS.ScriptCommands.CameraFrameClear();
        new TBS.ScriptCommands.ContinueBattle();
        // The reinforcement phase ends only when the whole enemy army is beaten.
        new WaitForArmyDefeat();
        
        // finish
        
        AddBookmark();
        new TBS.ScriptCommands.SuspendBattle();

        // Kurokawa men audience

        new TBS.ScriptCommands.CallFunc(new TBS.ScriptCommands.CallFunc.NoArgsFunc(NoEatKurokawa));
        // Before this, NoEatKurokawa marks Kurokawa so its skull cannot be eaten during the talk
        // that follows.
        new TBS.ScriptCommands.CameraFrameActors(60.0f, new string[] { "Kurokawa", "Hero" });
        new TBS.ScriptCommands.SpeechBubble("Kurokawa", AllResources.ISLAND_3_3SCNA_KUROKAWA_CRAP);
        // The speaker name here comes from Script_Island1.GetSkully rather than a literal string.
        new TBS.ScriptCommands.SpeechBubble(Script_Island1.GetSkully, AllResources.ISLAND_3_3SCNA_SKULLY_SKULL);
        new TBS.ScriptCommands.SpeechBubble("Hero", AllResources.ISLAND_3_3SCNA_HERO_TELL);
        new TBS.ScriptCommands.SpeechBubble("Kurokawa", AllResources.ISLAND_3_3SCNA_KUROKAWA_UP);
        new TBS.ScriptCommands.SpeechBubble("Hero", AllResources.ISLAND_3_3SCNA_HERO_DOUBT);
        // Kurokawa men audience end

        new TBS.ScriptCommands.CallFunc(new TBS.ScriptCommands.CallFunc.NoArgsFunc(Script_Island1.EnableEndTrigger));
        // Script_Island1.EnableEndTrigger runs just before, so the GoToEnd message waited for
        // below can be sent.
        new TBS.ScriptCommands.SetMissionText(AllResources.MISSION_ARROW);
        new TBS.ScriptCommands.SetActorVisible("EndArrow", true);
        new TBS.ScriptCommands.CameraFrameActors(80.0f, new string[] { "EndArrow" });
        new TBS.ScriptCommands.Timer(2.0f);
        new TBS.ScriptCommands.CameraFrameClear();

        new TBS.ScriptCommands.CollectionModeEnable(true);
            new TBS.ScriptCommands.ContinueBattle();
            // The battle resumes in collection mode, and the script holds here until a GoToEnd
            // message arrives.
            new TBS.ScriptCommands.WaitForMsg("GoToEnd");


        // End

        AddBookmark();
        new SendMsg(Messages.ModeScriptOnly);
        new TBS.ScriptCommands.SetActorVisible("EndArrow", false);
        // Boundaries are removed so MoveAlliesTo can walk the allies off to the Exit marker.
        new TBS.ScriptCommands.DestroyBoundaries();

        // The allies' walk and the fade to night with the level-complete message are grouped
        // together, so the walk does not hold back the fade.
        new CmdAll(
            new TBS.ScriptCommands.MoveAlliesTo("Exit"),
            new CmdQ(
                new FadeToNight(),
                new TBS.ScriptCommands.SendMsg(Messages.ModeLevelComplete)));
        AddBookmark();
    }

    /// <summary>
    /// Sets ScriptSkullNoEat on Kurokawa; if no Unit of that name exists, nothing changes.
    /// </summary>
    private void NoEatKurokawa() {
        Unit u = Actor.GetNamed("Kurokawa") as Unit;
        if (u != null) {
            u.ScriptSkullNoEat = true;
        }
    }

    /// <summary>
    /// Returns false both when EnemyCav is missing or not a Unit and when it is dead, so the
    /// Conditional skips the second attack in either case.
    /// </summary>
    private bool EnemyCavStillAlive()
    {
        Unit u = Actor.GetNamed("EnemyCav") as Unit;
        return u != null && !u.IsDead();
    }

    private void KillCav() {
            Unit u = Actor.GetNamed("EnemyCav") as Unit;
            if (u != null) {
                u.Die(false);
            }
    }

	/// <summary>
	/// Sets Hero's ActionCount back to 0 between the first scripted attack and the optional second
	/// one.
	/// </summary>
	private void ResetHeroActionCount() {
        Unit u = Actor.GetNamed("Hero") as Unit;
        if (u != null) {
            u.ActionCount = 0;
        }
    }

	/// <summary>
	/// Steps Kurokawa's animation state machine by 0.01 s once during setup, and only if both the
	/// unit and its AnimSM exist.
	/// </summary>
	private void InitKuroTeleport() {
        Unit u = Actor.GetNamed("Kurokawa") as Unit;
        if (u != null && u.AnimSM != null) {
            u.AnimSM.Update( 0.01f );
        }
    }

	/* End Delegate functions */

    public override bool BattleFinishedGotoScriptMode() {
        // Returns true until WaitForEnd sets the flag, and false after that until Enter clears it
        // again.
        return !m_bScriptWaitingForTrigger1;
    }

    private void WaitForEnd() {
        m_bScriptWaitingForTrigger1 = true;
    }


    /// <summary>
    /// Written only by Enter and WaitForEnd and read only by BattleFinishedGotoScriptMode.
    /// </summary>
    private bool m_bScriptWaitingForTrigger1;


    

    /// <summary>
    /// Scans Kurokawa owner's DeadUnits for dead units whose skull is found and not yet picked up,
    /// and returns the nearest by squared distance. It returns null if Kurokawa, its owner, or any
    /// such unit is missing.
    /// </summary>
    private Actor FindSkullNearKuro() {

        Unit c = Actor.GetNamed( "Kurokawa" ) as Unit;
        if (c == null || c.GetOwner() == null) {
            return null;
        }

        Unit closestDied = null;
        float closestDist = 0;
        for( int i = 0; i < c.GetOwner().DeadUnits.Count; i++ ) {
            Unit died = c.GetOwner().DeadUnits[i];
            Skull s = Skull.Find(died);
            if (died != null && s != null && !s.IsPickedUp) {
                float dist = (c.Position - died.Position).LengthSquared();
                // A later unit replaces the current choice only when it is strictly closer. For
                // example, squared distances 9, 4, 4 pick the second unit, and a tie keeps the
                // earlier one.
                if (closestDied == null || dist < closestDist) {
                    closestDied = died;
                    closestDist = dist;
                }
            }
        }
        return closestDied;
    }

    /// <summary>
    /// Used by the first CallFunc in the constructor.
    /// </summary>
    private void SetEnemyTalkAfterDeath() {
        TBS.ScriptCommands.Util.SetGeneralTalksAfterDeath( "Kurokawa" );
    }

}

}
