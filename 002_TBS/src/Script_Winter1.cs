/*
 * Scripts a winter map: the Script_Winter1 constructor lays out, in order, the commands for two
 * trek scenes, an opening cutscene, a battle broken up by dialogue scenes, and a closing scene
 * that sends the level-complete message. CmdQ, CmdAll and CmdAny group nested commands. Several
 * commands take delegates rather than values, such as FindActor lookups and CallFunc targets, so a
 * speaker can be a unit picked during play. Tips registered mid-battle pair a wait condition
 * (WaitForMonk, WaitForMeleeAttackOnIce) with commands to play. WaitForIceTransition holds the
 * script until a player unit is on ice and hands that unit to the next speech bubble.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using AngelXNA;
using AngelXNA.Util;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.UI;
using AngelXNA.Messaging;
using TBS.Properties;

namespace TBS
{
    /// <summary>
    /// The map's whole sequence is queued from the constructor. The private methods below are
    /// passed to CallFunc and Conditional and run when those commands are reached, not when the
    /// script is built.
    /// </summary>
    public class Script_Winter1 : MapScript
    {
        /// <summary>
        /// Returns Blue whatever mapPos is asked for, so all enemy sides on this map share one
        /// color.
        /// </summary>
        public override UnitArchetype.TeamColor GetEnemyColor(int mapPos)
        {
            return UnitArchetype.TeamColor.Blue;
        }
        /// <summary>
        /// Each statement creates a command and keeps no reference to it, and the order of the
        /// statements is the order of the script. WaitForMonk calls internalRemoveLast(1) right
        /// after building its own queue, which shows that constructing a command appends it to
        /// MapScript.s_internalDefaultScript. Moving, deleting or adding a bare new statement here
        /// therefore changes the played sequence.
        /// </summary>
        public Script_Winter1()
        {
            // Starts on TrekCam1 and hides the four actors that only enter in later scenes. Each
            // is shown again with SetActorVisible(true) right before its appear animation, so
            // dropping one of these lines would leave that actor on screen during the treks.
            new ScriptCommands.UseCamera( "TrekCam1");
            new ScriptCommands.SetActorVisible( "SpringGoddess", false );
            new ScriptCommands.SetActorVisible( "WinterGoddess", false );
            new ScriptCommands.SetActorVisible( "Fujin", false );
            new ScriptCommands.SetActorVisible( "Raiden", false );
             
            //----------------------TREK SCENE 1-------------------------
            new ScriptCommands.TriggerFadeFromBlack(2f);
            new ScriptCommands.DevCommentary("Commentary_Winter_1");
            // There are three branches, each ending in a guarded 0.5 s fade to black. The first
            // fades after the units reach offset (-200,-70), the second after the infantry line at
            // 3 s plus a 2 s pause, and the third after 9 s. ScreenIsNotFading keeps a branch from
            // starting a second fade while another branch's fade is still running. The 0.5 s timer
            // after each fade matches its length, so the next scene's camera switch comes after
            // the fade has run.
            new CmdAny( 
                new CmdQ( 
                    new ScriptCommands.MoveUnitsToStartPositions( new Vector2(-200f, -70f) ),
                    new ScriptCommands.Conditional( ScreenIsNotFading, new ScriptCommands.TriggerFadeToBlack(0.5f) ),
                    new ScriptCommands.Timer(0.5f)
                ),
                new CmdQ(
                    new ScriptCommands.Timer(3f),
                    new ScriptCommands.SpeechBubble( "Inf1", AllResources.WINTER_1_1_INF_COLD ),
                    new ScriptCommands.Timer(2f),
                    new ScriptCommands.Conditional( ScreenIsNotFading, new ScriptCommands.TriggerFadeToBlack(0.5f) ),
                    new ScriptCommands.Timer(0.5f)  
                ),
                new CmdQ(
                    new ScriptCommands.Timer(9f),
                    new ScriptCommands.Conditional( ScreenIsNotFading, new ScriptCommands.TriggerFadeToBlack(0.5f) ),
                    new ScriptCommands.Timer(0.5f)
                )
            );

            //-----------------TREK SCENE 2---------------
            new ScriptCommands.UseCamera( "TrekCam2" );
            // Fades in over 1 s, shorter than the first trek's 2 s. The group below repeats the
            // three-branch layout with offset (-150,50) and the archer's line at 2.5 s.
            new ScriptCommands.TriggerFadeFromBlack(1f);
            new CmdAny( 
                new CmdQ( 
                    new ScriptCommands.MoveUnitsToStartPositions( new Vector2(-150f, 50) ),
                    new ScriptCommands.Conditional( ScreenIsNotFading, new ScriptCommands.TriggerFadeToBlack(0.5f) ),
                    new ScriptCommands.Timer(0.5f)
                ),
                new CmdQ(
                    new ScriptCommands.Timer(2.5f),
                    new ScriptCommands.SpeechBubble( "Arch1", AllResources.WINTER_1_1_ALLY_BONES ),
                    new ScriptCommands.Timer(2f),
                    new ScriptCommands.Conditional( ScreenIsNotFading, new ScriptCommands.TriggerFadeToBlack(0.5f) ),
                    new ScriptCommands.Timer(0.5f)  
                ),
                new CmdQ(
                    new ScriptCommands.Timer(9f),
                    new ScriptCommands.Conditional( ScreenIsNotFading, new ScriptCommands.TriggerFadeToBlack(0.5f) ),
                    new ScriptCommands.Timer(0.5f)
                )
            );

            //------------CUTSCENE 1------------------
            new CmdQ(
                new CmdAll( 
                    new ScriptCommands.Teleport("Hero", "Hero_MoveTo"),
                    new ScriptCommands.Teleport("Inf1", "Inf1_MoveTo"),
                    new ScriptCommands.Teleport("Inf2", "Inf2_MoveTo"),
                    new ScriptCommands.Teleport("Arch1", "Arch1_MoveTo"),
                    new ScriptCommands.Teleport("Arch2", "Arch2_MoveTo"),
                    new ScriptCommands.Teleport("Cav1", "Cav1_MoveTo"),
                    new ScriptCommands.Teleport("Cav2", "Cav2_MoveTo")
                ),
                new ScriptCommands.TriggerFadeFromBlack(1f),
                new ScriptCommands.UseCamera( "Cutscene1" ),

                new ScriptCommands.CallFunc( FollowHero ),
                new CmdAll(
                    new CmdQ(
                        new ScriptCommands.Timer( 3.5f ),
                        new ScriptCommands.SpeechBubble( "Hero", AllResources.WINTER_1_1_HERO_ENDS )
                    ),
                    new ScriptCommands.MoveUnitsToStartPositions( new Vector2(-100f, 10)  )
                )
            );

            //------------------INTERRUPT------------------
            new CmdAll(
                new CmdQ(
                    new ScriptCommands.SetActorVisible( "WinterGoddess", true ),
                    new ScriptCommands.PlayAnim( "WinterGoddess", "Appear lvl2", false, true )
                ),
                new ScriptCommands.CallFunc( ClearFollow ),
                new ScriptCommands.UseCamera( "IntroCam", 1 )
            );
            // Runs after the interrupt group. There, CallFunc(ClearFollow) ends the follow that
            // FollowHero started during the cutscene and restores the default follow buffers.
            new ScriptCommands.SpeechBubble( "WinterGoddess", AllResources.WINTER_1_1_WINTERGODDESS_MADEIT );
            // Back on MainCamera. Each CameraFrameActors below replaces the previous framing, and
            // the framing is released by CameraFrameClear before the Hero answers Kurokawa.
            new ScriptCommands.UseCamera( "MainCamera", -1, false );
            new ScriptCommands.CameraFrameActors( 30, new string[] { "Hero", "WinterGoddess" } );
            new ScriptCommands.SpeechBubble( "WinterGoddess", AllResources.WINTER_1_1_WINTERGODDESS_SURPASS );

            //------------WINTERGODDESS EXPLAINS-------------

            new ScriptCommands.CameraFrameActors( 25, new string[] {"Cav1"} );
            new ScriptCommands.SpeechBubble( "Cav1", AllResources.WINTER_1_1_CAV1_SHRINE,
                                             ScriptCommands.SpeechBubble.BubbleType.SCRIPTBLOCKING, true );
            new ScriptCommands.CameraFrameActors( 21, new string[] { "MonkShrine" } );
            new ScriptCommands.SpeechBubble( "WinterGoddess", AllResources.WINTER_1_1_WINTERGODDESS_OLDSHRINE );
            new ScriptCommands.Timer(0.7f);
            // The 0.7 s timer holds the shrine framing briefly after the Winter Goddess's line
            // before the camera change.
            new ScriptCommands.UseCamera( "MainCamera", 1 );

            new ScriptCommands.SpeechBubble( "Kurokawa", AllResources.WINTER_1_1_KUROKAWA_STAYAWAY  );
            // The framing is cleared before the Hero's line, so the camera is no longer held on
            // the shrine.
            new ScriptCommands.CameraFrameClear();
            new CmdAll(
                new ScriptCommands.SpeechBubble( "Hero", AllResources.WINTER_1_1_HERO_REVENGE , 
                    ScriptCommands.SpeechBubble.BubbleType.SCRIPTBLOCKING, true)
            );
            new ScriptCommands.SpeechBubble( "Kurokawa", AllResources.WINTER_1_1_KUROKAWA_CHARISMA  );

            new ScriptCommands.SpeechBubble( "WinterGoddess", AllResources.WINTER_1_1_WINTERGODDESS_DEFEAT );
            // The camera switch with purpose BATTLE runs alongside the disappearance. Inside the
            // queue the goddess is hidden only after Disappear lvl2 has played. She is hidden
            // rather than removed, so the closing scene can show her again.
            new CmdAll(
                new ScriptCommands.UseCamera( "MainCamera", 1, true, ScriptCommands.UseCamera.CamPurpose.BATTLE ),
                new CmdQ(
                    new ScriptCommands.PlayAnim( "WinterGoddess", "Disappear lvl2", false, true ),
                    new ScriptCommands.SetActorVisible( "WinterGoddess", false )
                )
            );
            // Boundaries are created before StartBattle, and the mission text is set once the
            // battle has started.
            new ScriptCommands.CreateBoundaries();
            new ScriptCommands.StartBattle();
            new ScriptCommands.SetMissionText( AllResources.MISSION_KILLGENERAL );

            AddBookmark();

            //-----------------WaitForIceTransition-------------------------
            WaitForIceTransition waitFor = new WaitForIceTransition();
            // FindActor(waitFor.GetUnit) reads the unit captured by the WaitForIceTransition
            // created just above. That command completes only once it has stored a unit, so when
            // this bubble runs the delegate returns the player's unit on ice rather than null.
            new ScriptCommands.SpeechBubble( new ScriptCommands.Util.FindActor( waitFor.GetUnit ), AllResources.WINTER_1_X_ALLY_SLIPPERY,
                                             ScriptCommands.SpeechBubble.BubbleType.NONBLOCKING);
            new WaitForPlayerTurn(1); //prevent standing on ice
            new WaitForPlayerTurn(0); //let me play a move.

            // The battle stays suspended through the goddess dialogue and is resumed by
            // ContinueBattle after the three tips are registered.
            new ScriptCommands.SuspendBattle();
            //-----------------HAVE AN AWKWARD CONVERSATION-------------
            new ScriptCommands.Teleport( "SpringGoddess", "MonkShrine", new Vector2(20,3) );
            // SpringGoddess was moved to the shrine, offset by (20,3), while still hidden. The
            // framing settles on her spot before she is made visible and plays Appear.
            new ScriptCommands.CameraFrameActors( 25, new string[] { "SpringGoddess", "MonkShrine" } );

            new ScriptCommands.SetActorVisible( "SpringGoddess", true );
            new ScriptCommands.PlayAnim( "SpringGoddess", "Appear" , false, true);
            new ScriptCommands.SpeechBubble( "SpringGoddess", AllResources.WINTER_1_1_SPRINGGODDESS_MONKSHRINE  );
            new ScriptCommands.SpeechBubble( "Hero", AllResources.WINTER_1_1_HERO_WHYLIE  );
            new ScriptCommands.CameraFrameActors( 15, new string[] { "SpringGoddess" , "MonkShrine" } );
            new ScriptCommands.SpeechBubble( "SpringGoddess", AllResources.WINTER_1_1_SPRINGGODDESS_HISTORY  );
            new ScriptCommands.SpeechBubble( "Hero", AllResources.WINTER_1_1_HERO_WHATGOOD  );
            new ScriptCommands.CameraFrameActors( 25, new string[] { "SpringGoddess" } );
            // The follow starts here and is ended by ClearFollow after the spirits' lines.
            // CameraFollow also sets both follow buffers to 1, and ClearFollow resets them.
            new ScriptCommands.CallFunc( FollowSpringGoddess );
            new ScriptCommands.SpeechBubble( "SpringGoddess", AllResources.WINTER_1_1_SPRINGGODDESS_ANYMONK  );
            // Raiden and Fujin are teleported relative to SpringGoddess, so they appear next to
            // wherever she stands. In the dialogue queue, both spirits' NONBLOCKING bubbles use
            // the same resource string, followed by a 0.6 s timer before her offer line.
            new CmdAll(
                new ScriptCommands.Teleport( "Raiden", "SpringGoddess", new Vector2(10,2) ),
                new ScriptCommands.SetActorVisible( "Raiden", true ),
                new ScriptCommands.PlayAnim( "Raiden", "Appear", false, true ),

                new ScriptCommands.Teleport( "Fujin", "SpringGoddess", new Vector2(-8,6) ),
                new ScriptCommands.SetActorVisible( "Fujin", true ),
                new ScriptCommands.PlayAnim( "Fujin", "Appear", false, true ),
                
                new CmdQ(
                    new ScriptCommands.SpeechBubble( "SpringGoddess", AllResources.WINTER_1_1_SPRINGGODDESS_SUPPORT,
                                                     null, true ),
                    new ScriptCommands.SpeechBubble( "Raiden", AllResources.WINTER_1_X_FUJIN_YEP,
                                                     ScriptCommands.SpeechBubble.BubbleType.NONBLOCKING ),
                    new ScriptCommands.SpeechBubble( "Fujin", AllResources.WINTER_1_X_FUJIN_YEP,
                                                     ScriptCommands.SpeechBubble.BubbleType.NONBLOCKING ),
                    new ScriptCommands.Timer( 0.6f ),
                    new ScriptCommands.SpeechBubble( "SpringGoddess", AllResources.WINTER_1_1_SPRINGGODDESS_OFFER,
                                                     null, true )
                )
            );
            new ScriptCommands.SpeechBubble( "Fujin", AllResources.WINTER_1_1_FUJIN_CROW  );
            new ScriptCommands.SpeechBubble( "Raiden", AllResources.WINTER_1_1_RAIDEN_SALLY  );
            new ScriptCommands.CallFunc( ClearFollow );
            new ScriptCommands.CameraFrameActors( 25, new string[] { "Hero", "MonkShrine" } );
            // The three exits are staggered at 0, 0.6 and 1.2 s. Each actor is removed only after
            // its own Disappear animation has played.
            new CmdAll(
                new CmdQ(
                    new ScriptCommands.PlayAnim( "SpringGoddess", "Disappear", false, true ),
                    new ScriptCommands.RemoveActor( "SpringGoddess" )
                ),
                new CmdQ(
                    new ScriptCommands.Timer(0.6f),
                    new ScriptCommands.PlayAnim( "Fujin", "Disappear", false, true ),
                    new ScriptCommands.RemoveActor( "Fujin" )
                ),
                new CmdQ(
                    new ScriptCommands.Timer(1.2f),
                    new ScriptCommands.PlayAnim( "Raiden", "Disappear", false, true ),
                    new ScriptCommands.RemoveActor( "Raiden" )
                )
            );
            // The speaker is looked up at run time through FindPlayerArcher, so the line comes
            // from whichever player archer that lookup returns when the bubble starts.
            new ScriptCommands.SpeechBubble( new ScriptCommands.Util.FindActor( ScriptCommands.Util.FindPlayerArcher ), 
                AllResources.WINTER_1_1_ARCH_ANYMONK );
            new ScriptCommands.CameraFrameClear();
            // The tips are registered while the battle is still suspended and before
            // ContinueBattle, so they are in place for the first moves after the dialogue. Each
            // call builds fresh wait objects.
            new ScriptCommands.CallFunc( RegisterWaitForMonk );
            new ScriptCommands.CallFunc( RegisterIceKnockbackScene_PlayerTurn );
            new ScriptCommands.CallFunc( RegisterIceKnockbackScene_EnemyTurn );

            new ScriptCommands.ContinueBattle();
            new WaitForPlayerTurn(1);

            new ScriptCommands.SuspendBattle();
            new ScriptCommands.CameraFrameActors( 20, new string[] { "Kurokawa" } );
            new ScriptCommands.SpeechBubble( "Kurokawa", AllResources.WINTER_1_1_KUROKAWA_FLEE  );
            new ScriptCommands.SpeechBubble( "Kurokawa", AllResources.WINTER_1_1_KUROKAWA_REPRIMAND );
            // The cavalry framing, its line and Kurokawa's walk to KurokawaExit start together.
            // RemoveActor comes after the group, so Kurokawa is removed only once the group has
            // ended.
            new CmdAll(
	            new ScriptCommands.CameraFrameActors(15, new ScriptCommands.Util.FindActor( ScriptCommands.Util.FindAICavalry ) ),
                new ScriptCommands.SpeechBubble( new ScriptCommands.Util.FindActor( ScriptCommands.Util.FindAICavalry ),
                    AllResources.WINTER_1_1_AICAV_SLAUGHTER),
                new ScriptCommands.MoveTo( "Kurokawa", "KurokawaExit" )
            );
            new ScriptCommands.RemoveActor( "Kurokawa");
            new ScriptCommands.SpeechBubble( new ScriptCommands.Util.FindActor( ScriptCommands.Util.FindPlayerArcher), 
                AllResources.WINTER_1_1_ARCH_CHICKEN  );

            new ScriptCommands.CameraFrameClear();
            new ScriptCommands.ContinueBattle();

            // The mission text switches from MISSION_KILLGENERAL to MISSION_KILLALL after Kurokawa
            // leaves. WaitForBattleFinished then holds the script until the battle ends.
            new ScriptCommands.SetMissionText( AllResources.MISSION_KILLALL );
            new ScriptCommands.WaitForBattleFinished();

            //-------------TREK SCENE 3-------------
            AddBookmark();

            // ModeScriptOnly is sent before the closing dialogue, and ModeLevelComplete at the end
            // of the level is the next mode message.
            new ScriptCommands.SendMsg( Messages.ModeScriptOnly );
            new ScriptCommands.SpeechBubble( "Hero", AllResources.WINTER_1_2_HERO_YUKI  );
            // WinterGoddess was hidden, not removed, after the battle intro, so she can be
            // teleported next to the Hero at offset (12,2) and shown again. This time she is
            // removed after her Disappear lvl2 animation.
            new ScriptCommands.Teleport( "WinterGoddess", "Hero", new Vector2(12,2) );
            new ScriptCommands.CameraFrameActors( 20, new string[] { "Hero", "WinterGoddess" } );
            new ScriptCommands.SetActorVisible( "WinterGoddess", true );
            new ScriptCommands.PlayAnim( "WinterGoddess", "Appear lvl2", false, true );
            new ScriptCommands.SpeechBubble( "WinterGoddess", AllResources.WINTER_1_2_WINTERGODDESS_EXASP  );
            new ScriptCommands.SpeechBubble( "Hero", AllResources.WINTER_1_2_HERO_APOLOGIZE  );
            new ScriptCommands.SpeechBubble( "WinterGoddess", AllResources.WINTER_1_2_WINTERGODDESS_CURT  );
            new ScriptCommands.SpeechBubble( "Hero", AllResources.WINTER_1_2_HERO_NORTH  );
            new ScriptCommands.SpeechBubble( "WinterGoddess", AllResources.WINTER_1_2_WINTERGODDESS_EAST  );

            new ScriptCommands.PlayAnim( "WinterGoddess", "Disappear lvl2", false, true );
            new ScriptCommands.RemoveActor( "WinterGoddess" );

            // Runs only when FindAnyUnitButCrowAndGeneral finds a unit. Each FindActor inside
            // calls it again when its command runs and gets the first match in AliveUnits, so one
            // ally speaks all three lines unless that list changes in between. With no match the
            // branch is skipped and the script goes straight to the march.
            new ScriptCommands.Conditional( PlayerHasNonCrowAllies,
                new CmdQ(
                    new ScriptCommands.CameraFrameActors( 20,  new ScriptCommands.Util.FindActor[] { 
                        new ScriptCommands.Util.FindActor( ScriptCommands.Util.FindPlayerGeneral ),
                        new ScriptCommands.Util.FindActor( FindAnyUnitButCrowAndGeneral ) } ),
                    new ScriptCommands.SpeechBubble( new ScriptCommands.Util.FindActor( FindAnyUnitButCrowAndGeneral ), 
                        AllResources.WINTER_1_2_ALLY_WEIRD ),
                    new ScriptCommands.SpeechBubble( new ScriptCommands.Util.FindActor( FindAnyUnitButCrowAndGeneral ), 
                        AllResources.WINTER_1_2_ALLY_TRUST ),
                    new ScriptCommands.SpeechBubble( "Hero", AllResources.WINTER_1_2_HERO_ONWARD  ),
                    new ScriptCommands.CameraFrameActors( 10,  new ScriptCommands.Util.FindActor[] { 
                        new ScriptCommands.Util.FindActor( FindAnyUnitButCrowAndGeneral ) } ),
                    new ScriptCommands.SpeechBubble( new ScriptCommands.Util.FindActor( FindAnyUnitButCrowAndGeneral ), 
                        AllResources.WINTER_1_2_ALLY_LOVE ),
                    new ScriptCommands.CameraFrameActors( 20,  new ScriptCommands.Util.FindActor[] { 
                        new ScriptCommands.Util.FindActor( FindAnyUnitButCrowAndGeneral ) } )
                )
            );

            // The allies walk to KurokawaExit while, after 1.5 s, the screen fades to night and
            // ModeLevelComplete is sent.
            new CmdAll(
                new ScriptCommands.MoveAlliesTo( "KurokawaExit" ),
                new CmdQ(
                    new ScriptCommands.Timer(1.5f),
                    new ScriptCommands.FadeToNight(),
                    new ScriptCommands.SendMsg( Messages.ModeLevelComplete )
                )
            );

            AddBookmark();
        }

        private void FollowHero()
        {
            CameraFollow( "ARch1" );
        }
        private void FollowSpringGoddess()
        {
            CameraFollow( "SpringGoddess" );
        }
        /// <summary>
        /// Looks the actor up by name and does nothing if none is found. Otherwise it clears the
        /// camera's target position, follows the actor at the camera's current FollowOffset and
        /// sets both follow buffers to 1. Those buffer values stay until ClearFollow changes them.
        /// </summary>
        public static void CameraFollow( string actorName )
        {
            Actor actor = Actor.GetNamed( actorName );
            if( actor != null )
            {
                World.Instance.Camera.ClearTargetPosition();
                World.Instance.Camera.SetFollowActor( actor, World.Instance.Camera.FollowOffset, true );
                World.Instance.Camera.FollowStartScreenBufferPct = 1;
                World.Instance.Camera.FollowMoveScreenBufferPct = 1;
            }
        }

        /// <summary>
        /// Stops following by passing a null actor with a zero offset and sets the buffers to 0.02
        /// and 0.8. The script calls it after each of its two CameraFollow uses, so the buffers of
        /// 1 do not carry into later camera work.
        /// </summary>
        public static void ClearFollow()
        {
            World.Instance.Camera.SetFollowActor( null, Vector2.Zero, true );
            World.Instance.Camera.FollowStartScreenBufferPct = 0.02f;
            World.Instance.Camera.FollowMoveScreenBufferPct = 0.8f;
        }

        //-------------------WAIT FOR HERO TO STEP ON MONKSHRINE-------------------
        private void RegisterWaitForMonk()
        {
            // Registers a new WaitForMonk, whose HasRequirements is true only while the player has
            // a monk.
            TutorialTipManager.Instance.RegisterTip( new WaitForMonk() );
        }

        //--------------------WAIT FOR MONK WHOSE BEEN CONVERTED--------------
        public static Unit FindAnyUnitButCrowAndGeneral()
        {
            // Scans the alive units of the player at map position 0 in list order. Returns the
            // first unit that is not the general, not haunting a building and not a crow monk, and
            // returns null if none qualifies, including when the list is empty. Example: with
            // [General, CrowMonk, Archer] it returns the Archer.
            UnitOwner player = ScriptCommands.Util.GetPlayerByMapPos(0);
            for(int i=0; i < player.AliveUnits.Count; i++)
            {
                if ((player.AliveUnits[i] != player.General) && 
                    (player.AliveUnits[i].HauntingBuilding == null) &&
                    !(player.AliveUnits[i].GetArchetype() is UnitArchetype_CrowMonk))
                    return player.AliveUnits[i];
            }
            return null;
        }

        private bool PlayerHasNonCrowAllies()
        {
            return FindAnyUnitButCrowAndGeneral() != null;
        }

        private void RegisterIceKnockbackScene_PlayerTurn()
        {
            // Map position 0 makes melee hits by the player's side the trigger. The same waitFor
            // instance is both the tip's wait condition and the source of the FindActor delegates,
            // so both ally bubbles come from the attacker that satisfied the wait. The queue
            // suspends and resumes the battle with false, as WaitForMonk does.
            WaitForMeleeAttackOnIce waitFor = new WaitForMeleeAttackOnIce( 0 );
            TutorialTip tip = new TT_WaitForCommand("Winter1_IceKnockback_PlayerTurn",
                waitFor,
                new CmdQ(
                    new ScriptCommands.SuspendBattle(false),
                    new ScriptCommands.SpeechBubble( new ScriptCommands.Util.FindActor( waitFor.GetAttacker ), 
                        AllResources.WINTER_1_X_ALLY_ICE ),
                    new ScriptCommands.SpeechBubble( "Hero", AllResources.WINTER_1_X_HERO_CLOSEADVANTAGE ),
                    new ScriptCommands.SpeechBubble( new ScriptCommands.Util.FindActor( waitFor.GetAttacker ), 
                        AllResources.WINTER_1_X_ALLY_ICEFUN ),
                    new ScriptCommands.ContinueBattle(false)
                ) );
            TutorialTipManager.Instance.RegisterTip( tip );
        }

        private void RegisterIceKnockbackScene_EnemyTurn()
        {
            // Map position 1 watches melee hits by the second side. The bubble comes from the
            // damaged victim read from the same waitFor. Unlike the player-turn tip, it also
            // passes typeof(UnitOwner_AI).
            WaitForMeleeAttackOnIce waitFor = new WaitForMeleeAttackOnIce( 1 );
            TutorialTip tip = new TT_WaitForCommand( "Winter1_IceKnockback_EnemyTurn",
                waitFor,
                new ScriptCommands.SpeechBubble( new ScriptCommands.Util.FindActor(waitFor.GetVictim), 
                    AllResources.WINTER_1_X_ALLY_CANNOTCOUNTER, ScriptCommands.SpeechBubble.BubbleType.NONBLOCKING ),
                    typeof(UnitOwner_AI)
            );
            TutorialTipManager.Instance.RegisterTip( tip );
        }

        private bool ScreenIsNotFading()
        {
            // Guards the trek fades: returns false while the fader is in a color change, so a fade
            // already running is not started again.
            return !ScriptCommands.ScreenUtil.Fader.InChangeColorTo();
        }
    }

    public class WaitForMonk : TT_CommandWrapper
    {
        public WaitForMonk() : base(null)
        {
            // base(null) leaves the wrapper without a command, so the dialogue queue is built here
            // and assigned to m_command directly.
            m_command = new CmdQ(
                        new ScriptCommands.SuspendBattle(false),
                        new ScriptCommands.CameraFrameActors( 20, new string[] { "Hero" } ),
                        new ScriptCommands.SpeechBubble( "Hero", AllResources.WINTER_1_X_HERO_TRUST ),
                        new ScriptCommands.CameraFrameActors( 20, new ScriptCommands.Util.FindActor[] { 
                            new ScriptCommands.Util.FindActor( ScriptCommands.Util.FindAnyUnitButGeneral),
                            new ScriptCommands.Util.FindActor( ScriptCommands.Util.FindPlayerGeneral ) } 
                        ),
                        new ScriptCommands.SpeechBubble( new ScriptCommands.Util.FindActor( ScriptCommands.Util.FindAnyUnitButGeneral ), 
                            AllResources.WINTER_1_X_ALLY_COMPAREGODDESSES ),
                        new ScriptCommands.SpeechBubble( "Hero", AllResources.WINTER_1_X_HERO_HADINFO ),
                        new ScriptCommands.CameraFrameClear(),
                        new ScriptCommands.ContinueBattle(false)
            );

            // Building the queue appended it to MapScript.s_internalDefaultScript, as the
            // constructor's commands are. Removing that one last entry leaves the queue owned only
            // by this wrapper.
            MapScript.s_internalDefaultScript.internalRemoveLast(1);
        }

        public override bool HasRequirements()
        {
            // The requirement stays false while FindAnyPlayerMonk returns null.
            return ScriptCommands.Util.FindAnyPlayerMonk() != null;
        }
    }

    /// <summary>
    /// Completes after a melee hit by the owner at m_attackerMapPos on a non-archer standing on
    /// ice, once the attacker is in ACTION mode, its attack was not countered and the victim is
    /// alive.
    /// </summary>
    public class WaitForMeleeAttackOnIce : ScriptCommands.WaitForMsg
    {
        private int m_attackerMapPos;
        /// <summary>
        /// ReceiveMessage sets the attacker, victim and attack action together. IsComplete and the
        /// Get delegates read them.
        /// </summary>
        private Unit m_attacker;
        private Unit m_victim;
        private UnitAction_Attack m_attackerAction;

        public AngelXNA.Actors.Actor GetAttacker()
        {
            return m_attacker;
        }

        public AngelXNA.Actors.Actor GetVictim()
        {
            return m_victim;
        }

        public WaitForMeleeAttackOnIce(int attackerMapPos)
            : base( Messages.UnitDamaged )
        {
            m_attackerMapPos = attackerMapPos;
        }

        /// <summary>
        /// Combines the message name, map position and required count with the 23/37 pattern; in
        /// C#'s default unchecked context the sum wraps on overflow. With equal name and count, the
        /// waits for map positions 0 and 1 differ by exactly 37, because the position is added and
        /// then multiplied by 37 once.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 23;
            hash = hash * 37 + WebUtil.GetStringHash(m_msgName);
            hash = hash * 37 + m_attackerMapPos;
            hash = hash * 37 + m_requiredCount;

            return hash;
        }

        /// <summary>
        /// Ignores any message that is not a Message_Damage. The attacker must be a Unit whose
        /// owner is non-null and equals the player at m_attackerMapPos, and it must not have a
        /// ranged attack. The victim is the message Sender and must be a non-archer on ICE terrain.
        /// A later qualifying hit overwrites all three stored values.
        /// </summary>
        public override void ReceiveMessage(Message message)
        {
            Message_Damage msgDmg = message as Message_Damage;
            if (msgDmg != null)
            {
                Unit attacker = msgDmg.Attacker as Unit;
                if (attacker != null &&
                    attacker.GetOwner() != null &&
                    attacker.GetOwner() == ScriptCommands.Util.GetPlayerByMapPos(m_attackerMapPos) &&
                    !attacker.GetArchetype().m_bRangedAttack) //melee only
                {
                    Unit victim = msgDmg.Sender as Unit;
                    if (victim != null &&
                        !(victim.GetArchetype() is UnitArchetype_Archer) && //skill only works for non archers
                        victim.GetTerrainType() == Terrain.Types.ICE)
                    {
                        m_attacker = attacker;
                        m_victim = victim;
                        m_attackerAction = m_attacker.GetAction(UnitAction.Types.ATTACK) as UnitAction_Attack;
                    }
                }
            }
        }

        /// <summary>
        /// A hit that draws a counter or kills the victim leaves this false unless a later
        /// qualifying hit replaces the stored pair.
        /// </summary>
        public override bool IsComplete()
        {
            return m_attacker != null &&
                   m_victim != null &&
                   m_attackerAction != null &&
                   m_attacker.GetMode() == Unit.Modes.ACTION &&
                   !m_attackerAction.LastAttackCountered &&
                   !m_victim.IsDead();
        }

        public override void Exit(bool bIsLevelExiting)
        {
            // Stops listening and zeroes the base count. The stored attacker and victim remain
            // until Reset.
            Switchboard.Instance.Unsubscribe(m_msgName, this);
            base.m_count = 0;
        }

        public override void Reset()
        {
            // Clearing the attacker and victim is enough to keep IsComplete false until
            // ReceiveMessage records a new hit.
            m_attacker = null;
            m_victim = null;
            base.Reset();
        }
    }


    /// <summary>
    /// Blocks the script until the player's selected unit is found on ice while executing an order.
    /// </summary>
    public class WaitForIceTransition : Command
    {
        private Unit m_iceUnit;

        public AngelXNA.Actors.Actor GetUnit()
        {
            return m_iceUnit;
        }

        public override void Update( float dt )
        {
            // Checked on each update: the selected unit is stored only if its owner is a
            // UnitOwner_Player, it stands on ICE, it is executing an order and it is not haunting
            // a building. Nothing here clears a stored unit when later updates fail the check.
            Unit unit = ScreenPlayLevel.GetPlayerSelectedUnit();
            if( unit.GetOwner() is UnitOwner_Player &&
                unit.GetTerrainType() == Terrain.Types.ICE && 
                unit.IsExecutingOrder &&
                unit.HauntingBuilding == null )
            {
                m_iceUnit = unit;
            }
        }

        public override bool IsComplete()
        {
            // Completes as soon as Update has stored a unit. Reset clears it so the wait can run
            // again.
            return m_iceUnit != null;
        }
        public override void Exit(bool bIsLevelExiting)
        {
        }
        public override void Reset()
        {
            m_iceUnit = null;
        }
    }


}
