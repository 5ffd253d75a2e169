/*
 * Builds a scripted winter level as one long sequence of commands queued in the constructor: an
 * intro cutscene, a battle against the enemy general Kurokawa that pauses once when he is
 * threatened, and a long post-battle scene that ends by sending the level-complete message. Each
 * command is created with new and never stored, so the order of the constructor's statements is
 * the order of play, and AddBookmark marks three points in that sequence. CallFunc and Conditional
 * commands call back into the private helpers below, which look up actors by name and change their
 * flags, animation states, colours or the camera follow target. Enter and RestoreToIndex switch
 * the camera to faster motion settings and keep the previous values in three fields, which Exit
 * writes back. Update re-checks every frame whether the enemy general can be made cancellable
 * again, and RegisterScenes adds tutorial tips that interrupt the battle with dialogue.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.Input;
using AngelXNA.UI;
using TBS.ScriptCommands;
using TBS.Properties;
using System.Diagnostics;

namespace TBS
{
    /// <summary>
    /// A map script whose whole timeline is queued in its constructor, with per-frame logic in
    /// Update and camera set-up and tear-down in Enter, RestoreToIndex and Exit.
    /// </summary>
    public class Script_Winter3 : MapScript
    {
        //---------------------------------------------------
        public override UnitArchetype.TeamColor GetEnemyColor( int mapPos )
        {
            // The mapPos argument is ignored, so every enemy position gets the blue team colour.
            return UnitArchetype.TeamColor.Blue;
        }
        //---------------------------------------------------
        public Script_Winter3()
        {

            // Sakura stays hidden until her entrance after the army has moved in. YukiFlagDisable
            // sets Yuki's IsOniWaitingForTurn to true, and YukiFlagEnable clears it again only
            // once she reappears at her fight position.
            new SetActorVisible ( "Sakura", false );
            new CallFunc ( YukiFlagDisable );

            new UseCamera( "IntroCam", -1f, true );
            new TriggerFadeFromBlack ( 2f );

            new DevCommentary("Commentary_Winter_3_1");

            new Timer ( 1f );

            // CmdAll wraps the general and the six named units so that their moves to their entry
            // points start together as one step instead of one after another.
            new CmdAll (
                new MoveTo ( "Akamoto", "EntryPointGeneral" ),
                new MoveTo ( "Cav1", "EntryPoint1" ),
                new MoveTo ( "Arch2", "EntryPoint2" ),
                new MoveTo ( "Inf3", "EntryPoint3" ),
                new MoveTo ( "Cav4", "EntryPoint4" ),
                new MoveTo ( "Arch5", "EntryPoint5" ),
                new MoveTo ( "Inf6", "EntryPoint6" )   );
            
            // Sakura is made visible again only here, so her Appear animation is the first time
            // the player sees her.
            new SetActorVisible("Sakura", true);
            new PlayAnim ( "Sakura", "Appear", false, true );
            new SpeechBubble ( "Sakura", AllResources.WINTER_3_1_SAKURA_TRAP);

            new PlayAnim ( "Yuki", "Appear lvl3", false );
            new UseCamera ( "YukiIntroCam", 1f );

            new Teleport ( "Sakura", "Sakura", new Vector2 ( -0.01f, 0.0f ) ); //Get Sakura facing left so we can spot a facing right event
            new SpeechBubble ( "Yuki", AllResources.WINTER_3_1_YUKI_MORELOVE, null, "Dia_WG_Angry" );
            new Teleport ( "Sakura", "Sakura", new Vector2 ( 0.01f, 0.0f ) ); //Return her back to facing right
            new SpeechBubble ( "Akamoto", AllResources.WINTER_3_1_AKAMOTO_SMACKDOWN);
            new SpeechBubble ( "Sakura", AllResources.WINTER_3_1_SAKURA_FAITH );

            // She plays Disappear before RemoveActor, so the animation finishes before the actor
            // is taken out of the scene.
            new PlayAnim("Sakura", "Disappear", false, true);
            new RemoveActor ( "Sakura" );

            // The script leaves the intro cameras here and returns to the main camera, framing
            // pairs of actors for each exchange of lines.
            new UseCamera("MainCamera", -1f, false);
            new CameraFrameActors(30f, "Kurokawa", "Yuki");
            new SpeechBubble("Kurokawa", AllResources.WINTER_3_1_KUROKAWA_JEALOUS);
            new SpeechBubble("Yuki", AllResources.WINTER_3_1_YUKI_TRUECHAMP);

            new CameraFrameActors(30f, "Akamoto", "Yuki");
            new SpeechBubble("Akamoto", AllResources.WINTER_3_1_AKAMOTO_NORUN);

            new CameraFrameActors(25f, "Kurokawa", "Yuki");
            new SpeechBubble("Kurokawa", AllResources.WINTER_3_1_KUROKAWA_ENDTHIS);

            // Yuki vanishes, is teleported to FightPosYuki while hidden, and only then does the
            // camera start following her and her attack states get replaced. That way she
            // reappears at the new spot already using the custom attack animations.
            new PlayAnim ( "Yuki", "Disappear lvl3", false, true );
            new Teleport ( "Yuki", "FightPosYuki" );

            new CallFunc ( CamFollowYuki );
            new CallFunc ( ReplaceYukiIdle );

            new PlayAnim ( "Yuki", "Appear lvl3", false, false );
            new Timer (0.5f);
            // IsOniWaitingForTurn is cleared half a second after her Appear animation starts, just
            // before the battle, reversing the YukiFlagDisable call at the start of the script.
            new CallFunc ( YukiFlagEnable );

            new CameraFrameClear ();

            new SpeechBubble ( "Yuki", AllResources.WINTER_3_1_YUKI_PLEASURE, null, "Dia_WG_AngryShort" );

            new SetOrderable ( "Kurokawa", false ); //Okay, you can't cancel now!

            // This bookmark sits just before StartBattle, so the script can resume from the start
            // of the fight.
            AddBookmark();
            new StartBattle();
            new SetMissionText ( AllResources.MISSION_KILLGENERAL );

            new CreateBoundaries(); //to stop her from running away

            // The tutorial tips and Kurokawa's after-death talk are set up only after the battle
            // has started and the mission text and boundaries are in place.
            new CallFunc(RegisterScenes);
            new CallFunc ( SetEnemyTalkAfterDeath );

            // CmdAny lets the script go on as soon as either branch finishes. One branch is the
            // KurokawaDanger message followed by a moment with no unit actions. The other is any
            // damage to Kurokawa.
            new CmdAny (
                new CmdQ (
                    new WaitForMsg("KurokawaDanger"),
                    new WaitForNoUnitActions()),
                new WaitForUnitDamage("Kurokawa")
                );
            // A second bookmark marks the moment the enemy general is first threatened, just
            // before the battle is suspended for the awakening scene.
            AddBookmark();


            // The battle is suspended while the camera frames each general and they trade lines,
            // and ContinueBattle hands control back afterwards.
            new SuspendBattle ();
            //Do the "priority" awakening

            new DevCommentary("Commentary_Winter_3_2");

            new CameraFrameActors( 40f, "Kurokawa" );
            new Timer(0.5f);

            new SetOrderable ( "Kurokawa", true );     //NOW you can (cancel)!

            // The awakening is requested with the AI_SCRIPT purpose while the battle is suspended,
            // and before Kurokawa's reaction line.
            new AwakenGeneral ( 1, Unit.AwakenPurpose.AI_SCRIPT );

            new SpeechBubble("Kurokawa", AllResources.WINTER_3_1C_KUROKAWA_NO);

            new CameraFrameActors( 40f, "Akamoto" );
            new Timer(0.5f);

            new SpeechBubble("Akamoto", AllResources.WINTER_3_1C_HERO_VENGEANCE);
            new SpeechBubble("Akamoto", AllResources.WINTER_3_1C_HERO_PAY);

            new CameraFrameActors( 40f, "Kurokawa" );
            new Timer(0.5f);
            new SpeechBubble("Kurokawa", AllResources.WINTER_3_1C_KUROKAWA_HURT);
            new CameraFrameClear();

            new ContinueBattle ();

            // Nothing after this line runs until the battle is over, so all of the ending scene
            // assumes the fight has been won.
            new WaitForBattleFinished ();

            // After switching to script-only mode, UnfreezePlayerUnits clears effects from every
            // living unit of map position 0, so frozen allies do not stay frozen during the
            // ending.
            new SendMsg ( Messages.ModeScriptOnly );
            new CallFunc ( UnfreezePlayerUnits );

            new CameraFrameActors( 27f, "Kurokawa" );



            //----------------------------------
            new CallFunc ( CamFollowKurokawa );

            // The camera follows Kurokawa from here, and his lines wait until his death animation
            // as enemy general has played.
            new WaitForEnemyGeneralDeathAnim();

            new SpeechBubble("Kurokawa", AllResources.WINTER_3_2_KUROKAWA_AARG);
            new SpeechBubble("Akamoto", AllResources.WINTER_3_2_AKAMOTO_NOMATCH);
            new SpeechBubble("Kurokawa", AllResources.WINTER_3_2_KUROKAWA_SHOGUN);
            new SpeechBubble("Kurokawa", AllResources.WINTER_3_2_KUROKAWA_ENDYOU);

            // KurokawaFaceRight turns his animation state machine to face right before he starts
            // hopping toward the door.
            new CallFunc ( KurokawaFaceRight );


            // Each Conditional checks the distance again at the moment it runs, after any earlier
            // hop, and the thresholds go down from 130 to 2. For example, starting 100 units away
            // the 130 and 110 checks fail, the 90 check passes and a hop runs, and the later
            // checks then test whatever distance that hop leaves. If either actor is missing the
            // distance is -1, so no hop runs.
            new Conditional ( KuroFartherThan130, new SafeActorHop ( "Kurokawa", "MoveToHop", 30f ) );
            new Conditional ( KuroFartherThan110, new SafeActorHop ( "Kurokawa", "MoveToHop", 30f ) );
            new Conditional ( KuroFartherThan90, new SafeActorHop ( "Kurokawa", "MoveToHop", 20f ) );
            new Conditional ( KuroFartherThan70, new SafeActorHop ( "Kurokawa", "MoveToHop", 20f ) );
            new Conditional ( KuroFartherThan50, new SafeActorHop ( "Kurokawa", "MoveToHop", 20f ) );
            new Conditional ( KuroFartherThan30, new SafeActorHop ( "Kurokawa", "MoveToHop", 20f ) );
            new Conditional ( KuroFartherThan10, new SafeActorHop ( "Kurokawa", "MoveToHop", 20f ) );
            new Conditional ( KuroFartherThan2, new SafeActorHop ( "Kurokawa", "MoveToHop", 30f ) );
            new CameraFrameClear();


            // The follow set by CamFollowKurokawa is still active here and is only removed by
            // ClearFollow before the gates open.
            new UseCamera("DoorCam", 1f);
            new SpeechBubble("Kurokawa", AllResources.WINTER_3_2_KUROKAWA_HELP );

            // The knocking is timed by the Timer steps between the animation calls. The second
            // knock runs alongside a non-blocking bubble so the line does not hold it up.
            new PlayAnim ( "Kurokawa", "SKULL_knockknock", false );
            new Timer(0.9f);
            new CmdAll (
                new SpeechBubble ("Kurokawa", AllResources.WINTER_3_2_KUROKAWA_SHOGUN2, SpeechBubble.BubbleType.NONBLOCKING),
                new PlayAnim ( "Kurokawa", "SKULL_knockknock", false )
            );
            new Timer(1.1f);
            new PlayAnim ( "Kurokawa", "SKULL_knockknock", false );
            new Timer(0.75f);

            new SpeechBubble("Kurokawa", AllResources.WINTER_3_2_KUROKAWA_HELP2);
            new PlayAnim ( "Kurokawa", "SKULL_knockknock", false );

            // Following is stopped just before the gate animation plays, so the camera stays on
            // the door shot while Kurokawa hops away.
            new CallFunc ( ClearFollow );
            new Timer ( 1f ); 
            new PlayAnim ( "TempleGates", "Doors_Opening", false, true );

            new Timer ( 1f );

            // The three hops to MoveToTalkKuro are passed 0.2, 0.4 and 1 as their third argument.
            new ActorHop ( "Kurokawa", "MoveToTalkKuro", 0.2f );
            new ActorHop ( "Kurokawa", "MoveToTalkKuro", 0.4f );
            new ActorHop ( "Kurokawa", "MoveToTalkKuro", 1f );

            new CmdAll (
                new UseCamera("SOTDKills", 0.7f),
                new SpeechBubble ( "Kurokawa", AllResources.WINTER_3_2_KUROKAWA_HECOMES, null, true ),
                new CmdQ (
                    new Timer(0.15f),
                    new SpawnMsg ( 2, "SpawnShogun", UnitArchetype.TeamColor.Shogun ), //Yellow general, needed for undo
                    new MoveTo ( "Shogun", "MoveToTalkShogun" )
                )
            );

            // Kurokawa's line is shown before Shogun's answer and before the doors close behind
            // the new arrival.
            new SpeechBubble ( "Kurokawa", AllResources.WINTER_3_3_KUROKAWA_TRIED, SpeechBubble.BubbleType.SCRIPTBLOCKING, true, null, true );
            new SpeechBubble ( "Shogun", AllResources.WINTER_3_3_SHOGUN_FAILED );

            //Close the doors
            new PlayAnim ( "TempleGates", "Doors_Closing", false );

            //Culture vulture comes out
            new SetActorVisible ( "Yuki", false);
            // Yuki is hidden while she is teleported and shown again afterwards, so the jump to
            // MoveToTalkYuki is not seen.
            new Teleport ( "Yuki", "MoveToTalkYuki" );
            new SetActorVisible( "Yuki", true );
            // SetYukiColor cancels any colour change in progress on her and sets her to white
            // before her Appear animation plays.
            new CallFunc ( SetYukiColor );
            new PlayAnim ( "Yuki", "Appear lvl3", false, true );
            new SpeechBubble ( "Yuki", AllResources.WINTER_3_3_YUKI_USURP, null, true );

            new SpeechBubble ( "Shogun", AllResources.WINTER_3_3_SHOGUN_PLANS );
            // The existing comment asks for a pause after this line, and it is the only bubble in
            // this exchange that also passes the angry-short dialogue sound.
            new SpeechBubble ( "Yuki", AllResources.WINTER_3_3_YUKI_WHAT, SpeechBubble.BubbleType.SCRIPTBLOCKING, true, "Dia_WG_AngryShort", true ); //pause here till she registers his slight


            new UseCamera("DoorCam", 0.7f);

            new SpeechBubble ( "Shogun", AllResources.WINTER_3_3_SHOGUN_THEWIND  );
            new SpeechBubble ( "Shogun", AllResources.WINTER_3_3_SHOGUN_FUJIN );

            new SpeechBubble ( "Shogun", AllResources.WINTER_3_3_SHOGUN_SHIPASTRAY );

            // The main camera frames Akamoto alone for his single line, and the following lines
            // switch back to the door shot for Shogun's speech.
            new UseCamera("MainCamera", -1f, false);
            new CameraFrameActors(40f, "Akamoto");
            new SpeechBubble ( "Akamoto", AllResources.WINTER_3_3_AKAMOTO_THATWHY);


            new UseCamera("DoorCam", 0.7f);
            new SpeechBubble ( "Shogun", AllResources.WINTER_3_3_SHOGUN_NEVERLOYAL );
            new SpeechBubble ( "Shogun", AllResources.WINTER_3_3_SHOGUN_HOPEKURO );

            new SpeechBubble ( "Shogun", AllResources.WINTER_3_3_SHOGUN_NOTDEFEAT );



            new SpeechBubble( "Kurokawa", AllResources.WINTER_3_3_KUROKAWA_GASP, null, true );
            new SpeechBubble( "Shogun", AllResources.WINTER_3_3_SHOGUN_PAWN );


            // The camera move, Kurokawa's three queued hops to the ledge and Shogun's walk to his
            // ledge mark all run together as one step.
            new CmdAll(
                new UseCamera ( "SOTDKick", 1.8f ),
                new CmdQ(
                    new ActorHop ( "Kurokawa", "MoveToLedgeKuro", 0.3f ),
                    new ActorHop ( "Kurokawa", "MoveToLedgeKuro", 0.5f ),
                    new ActorHop ( "Kurokawa", "MoveToLedgeKuro", 1f )
                ),
                new MoveTo ( "Shogun", "MoveToLedgeShogun" )
            );

            new SpeechBubble ( "Shogun", AllResources.WINTER_3_3_SHOGUN_TOBEACH );

            // Shogun first steps into the kick position with a short 0.15 value. The next CmdAll
            // sends him back to his ledge mark while Kurokawa changes to the Skulls layer and
            // falls off the ledge with his scream.
            new MoveTo ( "Shogun", "ShogunKickKuro", false, 0.15f, true, true );

            new CmdAll (
                new MoveTo ( "Shogun", "MoveToLedgeShogun", false, 1.25f, true, false),
                new ChangeLayer ( "Kurokawa", "Skulls"),
                new ActorFallOffLedge ( "Kurokawa", -20f ),
                new SpeechBubble ( "Kurokawa", AllResources.WINTER_3_3_KUROKAWA_NO, SpeechBubble.BubbleType.SCRIPTBLOCKING, true, "Dia_EnGen_Nooo" )
            );

            // The gourd actor is made visible and FixGourdColor sets it to white before its
            // cutscene animation plays.
            new SetActorVisible ( "GourdForYuki", true ); 
            new CallFunc ( FixGourdColor );
            new PlayAnim ( "GourdForYuki", "CutsceneForYuki", true );
            new UseCamera("DoorCam", 0.7f);

            new SpeechBubble ( "Yuki", AllResources.WINTER_3_3_YUKI_STOPME, null, "Dia_WG_Angry" );

            new CmdAll ( new SpeechBubble ( "Shogun", AllResources.WINTER_3_3_SHOGUN_PUNISH ),
                                 new MoveTo ( "Shogun", "MoveToTalkKuro" ) );
            // The gourd is placed at an offset of (0, 4) from Shogun's position and then hops to
            // GourdPosition, so it seems to come from him.
            new Teleport ( "GourdForYuki", "Shogun", new Vector2 ( 0.0f, 4f ) );
            new ActorHop ( "GourdForYuki", "GourdPosition");

            new SpeechBubble ( "Yuki", AllResources.WINTER_3_3_YUKI_WOULDNOT, null, "Dia_WG_AngryShort" );

            new SpeechBubble ( "Shogun", AllResources.WINTER_3_3_SHOGUN_GOURD );

            // This and the next line make up Yuki's last exchange, and the following CmdAll plays
            // her GourdDeath animation while she slides into the gourd.
            new SpeechBubble ( "Yuki", AllResources.WINTER_3_3_YUKI_NO, SpeechBubble.BubbleType.SCRIPTBLOCKING, true, "Dia_WG_Exclaim" );

            new SpeechBubble ( "Yuki", AllResources.WINTER_3_3_YUKI_NOOO );
            new CmdAll (
                new PlayAnim ( "Yuki", "GourdDeath", false, true ),
                new Teleport ( "Yuki", "Yuki", new Vector2 ( -0.01f, 0.0f ) ), //Get her facing right so the Sakura re-emerging shows we are going right
                new CmdQ (
                    new Timer ( 0.3f ), //Don't move yet, wait for teleport
                    new SimpleMoveTo ( "Yuki", "GourdForYuki", 1.7f )
                )
            );
            // Yuki is removed only after the CmdAll has finished, including her 1.7 move into the
            // gourd.
            new RemoveActor ( "Yuki" );

            new SpeechBubble ( "Shogun", AllResources.WINTER_3_3_SHOGUN_JUSTDID );

            //Do the least disgusting hop ever
            new ActorHop ( "GourdForYuki", "Shogun", 1f );
            // The gourd hops back onto Shogun and is then hidden rather than removed.
            new SetActorVisible("GourdForYuki", false);

            new UseCamera("MainCamera", -1f, false);
            new CameraFrameActors(25f, "Shogun","Akamoto");
            new SpeechBubble ( "Shogun", AllResources.WINTER_3_3_SHOGUN_AKAMOTO, null, true );


            // The camera follows Akamoto while the allies, Akamoto and Shogun move at once.
            // Shogun's branch queues his two lines around his walk so they play in order.
            new CallFunc ( CamFollowAkamoto );


            new CmdAll ( 
                new MoveAlliesTo ( "MoveToAllies" ),
                new MoveTo ( "Akamoto", "MoveToTalkAkamoto" ),
                new CmdQ (
                    new SpeechBubble ( "Shogun", AllResources.WINTER_3_3_SHOGUN_FIERCE, null, true ),
                    new MoveTo ( "Shogun", "MoveToTalkShogunEnd" ),
                    new SpeechBubble ( "Shogun", AllResources.WINTER_3_3_SHOGUN_DRAWYOUIN, null, true )
                )
            );

            new SpeechBubble ( "Akamoto", AllResources.WINTER_3_3_AKAMOTO_WHY );

            new UseCamera ( "SOTDKills", 1f );

            new SpeechBubble ( "Shogun", AllResources.WINTER_3_3_SHOGUN_SUCCESSION );
            new SpeechBubble ( "Shogun", AllResources.WINTER_3_3_SHOGUN_SOTD );
            new SpeechBubble ( "Shogun", AllResources.WINTER_3_3_SHOGUN_PROVEN );
            new SpeechBubble ( "Shogun", AllResources.WINTER_3_3_SHOGUN_WORTHY );
            new SpeechBubble ( "Shogun", AllResources.WINTER_3_3_SHOGUN_TRUEPOWER );
            
            // The gates open, Shogun walks to ShogunSpawnPoint and is removed, which takes him off
            // the map through the same gates.
            new PlayAnim ( "TempleGates", "Doors_Opening", false, true);
            new MoveTo ( "Shogun", "ShogunSpawnPoint");

            new RemoveActor ( "Shogun" );
            new Timer ( 0.2f );
            // The speaker is not named here. It is found through Util.FindAnyUnitButGeneral when
            // the bubble runs, so any non-general ally can say the line.
            new SpeechBubble ( new Util.FindActor ( Util.FindAnyUnitButGeneral), AllResources.WINTER_3_3_ANY_YOUBOSS );

            new SpeechBubble ( "Akamoto", AllResources.WINTER_3_3_AKAMOTO_HUMILITY );
            new SpeechBubble ( new Util.FindActor ( Util.FindAnyUnitButGeneral), AllResources.WINTER_3_3_ANY_MINIBOSS );

            new SpeechBubble ( "Akamoto", AllResources.WINTER_3_3_AKAMOTO_READY );

            new CameraFrameActors(15f, "Akamoto");

            new SpeechBubble ( "Akamoto", AllResources.WINTER_3_3_AKAMOTO_CASTLE );

            // The closing step clears the framing, moves to the door camera, and has the allies
            // follow Akamoto toward ShogunSpawnPoint. After one second it fades to night and sends
            // the level-complete message.
            new CmdAll (
                new CameraFrameClear(),
                new UseCamera("DoorCam", 2f),
                new CmdAll (
                    new CallFunc ( CamFollowAkamoto ),
                    new MoveAlliesTo ( "ShogunSpawnPoint") ),
                new CmdQ (
                    new Timer ( 1f ),
                    new FadeToNight (), //Make it super-pretty and foggy for the next level....
                    new SendMsg ( Messages.ModeLevelComplete )        )
            );
            // The last bookmark comes after the level-complete message, at the very end of the
            // queued sequence.
            AddBookmark();
        }
        //---------------------------------------------------
        private void SetEnemyTalkAfterDeath()
        {
            // Called through CallFunc right after RegisterScenes, once the battle has started, and
            // it passes only Kurokawa's name.
            Util.SetGeneralTalksAfterDeath("Kurokawa");
        }
        //---------------------------------------------------
        private void FixGourdColor()
        {
            // If no actor named GourdForYuki exists, the colour is left unchanged and nothing else
            // happens.
            Actor gourd = Actor.GetNamed( "GourdForYuki" );
            if ( gourd != null )
            {
                gourd.Color = Color.White; //Back in the real world, change back to white!
            }
        }
        //---------------------------------------------------
        private void UnfreezePlayerUnits()
        {
            // Only the player at map position 0 is handled, and if there is none the method does
            // nothing.
            UnitOwner playerZero = Util.GetPlayerByMapPos( 0 );
            if ( playerZero == null )
            {
                return;
            }

            // Effects are cleared on every living unit of that player, not only on units that
            // carry the Bind effect.
            for ( int i = 0; i < playerZero.AliveUnits.Count; i++ )
            {
                UnitFX.ClearEffects( playerZero.AliveUnits[i] );
            }

        }

        private void ReplaceYukiIdle()
        {
            // Yuki's own attack states are replaced, and the method returns quietly if the Yuki
            // actor is missing or is not a Unit.
            Unit yuki = Actor.GetNamed( "Yuki" ) as Unit;
            if ( yuki == null )
            {
                return;
            }

            // The attack_rush state becomes a custom Attack_Enter animation that chains to
            // attack_hit by name. attack_hit is then replaced with the custom Attack animation, so
            // the chain lands on the new state.
            AnimState attackEnter = new AnimState_PlayCustom( "Attack_Enter" );
            attackEnter.NextStateName = "attack_hit";
            yuki.AnimSM.ReplaceState( "attack_rush", attackEnter );

            AnimState attackHit = new AnimState_PlayCustom( "Attack" );
            yuki.AnimSM.ReplaceState( "attack_hit", attackHit );
        }
        //---------------------------------------------------
        private void SetYukiColor()
        {
            Unit yuki = Actor.GetNamed( "Yuki" ) as Unit;
            if ( yuki == null )
            {
                return;
            }
            // Any ChangeColorTo transition on Yuki is cancelled first so that it cannot move her
            // colour away from the white set on the next line.
            yuki.ClearChangeColorTo();
            yuki.Color = Color.White;
        }
        //---------------------------------------------------
        private void CamFollowKurokawa()
        {
            // CallFunc is given methods with no parameters, so these three wrappers fix the actor
            // name passed to CamFollowActor.
            CamFollowActor( "Kurokawa");
        }
        //----------------------------------
        private void CamFollowAkamoto()
        {
            CamFollowActor("Akamoto");
        }
        //----------------------------------
        private void CamFollowYuki()
        {
            CamFollowActor("Yuki");
        }
        //----------------------------------
        private void CamFollowActor(string actorName)
        {
            Actor actor = Actor.GetNamed(actorName);
            if (actor != null)
            {
                // The target position is cleared and the current FollowOffset is passed back in,
                // so only the followed actor changes. If the name is not found, the camera is left
                // as it was.
                World.Instance.Camera.ClearTargetPosition();
                World.Instance.Camera.SetFollowActor(actor, World.Instance.Camera.FollowOffset, true);
            }
        }
        //--------------------------------------
        private void ClearFollow()
        {
            // Passing a null actor with a zero offset stops the camera from following anyone.
            AngelXNA.Infrastructure.World.Instance.Camera.SetFollowActor( null, Vector2.Zero, true);
        }
        //----------
        private Actor FindFrozenUnit()
        {
            // Returns the first living unit of map position 0, in AliveUnits order, that has the
            // Bind effect, or null if none has it. The tip sequences use it to choose who to frame
            // and who speaks.
            UnitOwner playerZero = Util.GetPlayerByMapPos( 0 );
            for ( int i = 0; i < playerZero.AliveUnits.Count; i++ )
            {
                if ( UnitFX.HasFX( UnitFX.FXType.Bind, playerZero.AliveUnits[i] ) )
                {
                    return playerZero.AliveUnits[i];
                }
            }

            return null;
        }
        //----------
        private Actor FindNonFrozenAkamotoWithFallback()
        {
            // Prefers the general of map position 0 when it exists and is not bound. If the
            // general is bound, it falls back to FindNonFrozenUnit, which can return null.
            UnitOwner playerZero = Util.GetPlayerByMapPos( 0 );

            if ( playerZero != null && playerZero.General != null )
            {
                if ( !UnitFX.HasFX( UnitFX.FXType.Bind, playerZero.General ) )
                {
                    return playerZero.General;
                }
            }

            return FindNonFrozenUnit();
        }
        //----------
        private Actor FindNonFrozenUnit()
        {
            // Returns the first living unit in AliveUnits order that is not the general, not a
            // CrowMonk archetype and not bound. For units [general, bound archer, crow monk, free
            // infantry] it skips the first three and returns the infantry, or null if none
            // qualifies.
            UnitOwner playerZero = Util.GetPlayerByMapPos( 0 );

            for ( int i = 0; i < playerZero.AliveUnits.Count; i++ )
            {
                if ( playerZero.AliveUnits[i] == playerZero.General )
                {
                    continue;
                }

                if ( playerZero.AliveUnits[i].GetArchetype() is UnitArchetype_CrowMonk)
                {
                    continue;
                }

                if ( !UnitFX.HasFX( UnitFX.FXType.Bind, playerZero.AliveUnits[i] ) )
                {
                    return playerZero.AliveUnits[i];
                }
            }

            return null;
        }
        //----------
        private void KurokawaFaceRight()
        {
            // The authored facing is set to RIGHT only long enough for InitAuthoredDirection to
            // read it, then the old value is put back.
            Unit kuro = Actor.GetNamed( "Kurokawa" ) as Unit;
            if ( kuro != null )
            {
                MoveToPoint.FacingDir oldFacingDir = kuro.AuthoredFacingDir;
                kuro.AuthoredFacingDir = MoveToPoint.FacingDir.RIGHT;
                ((UnitAnimSM)kuro.AnimSM).InitAuthoredDirection();
                kuro.AuthoredFacingDir = oldFacingDir;
                // The comment below explains why the direction is zeroed after the
                // re-initialisation and not before it.
                kuro.AnimSM.Direction = Vector2.Zero; //Needed to make sure he doesn't attack again and un-bust-out

                //Note: We need to do this because of weirdness in UnitAnimSM, just setting AuthoredDirection
                //will cause his attack animation to start if he's in Binding Tendrils, because of the state logic
                //that says "play the attack animation, if there legit targets (in facing direction, not direction
                //we're moving in) and if we just turned facing left
            }
        }

        //--------------------------
        private void YukiFlagEnable()
        {
            // Clears IsOniWaitingForTurn, reversing YukiFlagDisable, and does nothing if Yuki is
            // missing or is not a Unit.
            Unit yuki = Actor.GetNamed( "Yuki" ) as Unit;
            if ( yuki != null )
            {
                yuki.IsOniWaitingForTurn = false;
            }
        }
        //---------
        private void YukiFlagDisable()
        {
            Unit yuki = Actor.GetNamed( "Yuki" ) as Unit;
            if ( yuki != null )
            {
                yuki.IsOniWaitingForTurn = true;
            }
        }
        //-------------
        private void YukiQuickGrow()
        {
            // Scales Yuki to 1.5 times her current size over 0.2, so a size of 10 becomes 15.
            Actor yuki = Actor.GetNamed( "Yuki" );
            if ( yuki != null )
            {
                yuki.ChangeSizeTo( yuki.Size * 1.5f, 0.2f );
            }
        }
        //--------
        private void YukiQuickShrink()
        {
            // Shrinks Yuki to size zero over 0.4, and does nothing if no actor named Yuki exists.
            Actor yuki = Actor.GetNamed( "Yuki" );
            if ( yuki != null )
            {
                yuki.ChangeSizeTo( 0f, 0.4f );
            }
        }
        //---------
        private float oldCamAccel = 0f;
        /// <summary>
        /// The three fields hold the camera settings captured in Enter or RestoreToIndex, and Exit
        /// writes them back to the camera.
        /// </summary>
        private float oldCamDecel = 0f;
        private float oldCamSpeed = 0f;

        /// <summary>
        /// Measures from Kurokawa to the MoveToHop marker with the vertical part scaled by 1.333.
        /// An offset of (30, 30) becomes (30, 39.99), which has a length of about 50. The method
        /// returns -1 when either actor is missing, so every KuroFartherThan check fails.
        /// </summary>
        private float GetKuroToDoorDist()
        {
            Actor kuro = Actor.GetNamed("Kurokawa");
            Actor dest = Actor.GetNamed("MoveToHop");
            if (kuro == null || dest == null)
            {
                return -1f;
            }
            
            return ( (dest.Position - kuro.Position) * new Vector2(1f, 1.333f)).Length();
        }
        //--------
        private bool KuroFartherThan130()
        {
            // The eight threshold checks differ only in their limit and are used in order by the
            // Conditional hop ladder after the battle.
            return GetKuroToDoorDist() > 130f;
        }
        //--------
        private bool KuroFartherThan110()
        {
            return GetKuroToDoorDist() > 110f;
        }
        //--------
        private bool KuroFartherThan90()
        {
            return GetKuroToDoorDist() > 90f;
        }
        //--------
        private bool KuroFartherThan70()
        {
            return GetKuroToDoorDist() > 70f;
        }
        //--------
        private bool KuroFartherThan50()
        {
            return GetKuroToDoorDist() > 50f;
        }
        //--------
        private bool KuroFartherThan30()
        {
            return GetKuroToDoorDist() > 30f;
        }
        //--------
        private bool KuroFartherThan10()
        {
            return GetKuroToDoorDist() > 10f;
        }
        //--------
        private bool KuroFartherThan2()
        {
            return GetKuroToDoorDist() > 2f;
        }
        //--------
        public override void Enter()
        {
            //Make the script winter 3 camera a bit more awesome
            oldCamAccel = World.Instance.Camera.Acceleration;
            oldCamDecel = World.Instance.Camera.Deceleration;
            oldCamSpeed = World.Instance.Camera.Speed;

            // The camera values are captured before this script's faster ones are applied, and
            // base.Enter runs only after both steps.
            World.Instance.Camera.Acceleration = 400f;
            World.Instance.Camera.Deceleration = 600f;
            World.Instance.Camera.Speed = 150f;
            base.Enter();
        }
        //--------
        public override void RestoreToIndex(int savedCommandIndex)
        {
            // A value is saved only when it differs from the script's own setting. After a restore
            // where 400, 600 and 150 are already active, the values saved in Enter are kept rather
            // than replaced with the script's own numbers.
            if (World.Instance.Camera.Acceleration != 400f)
            {
                oldCamAccel = World.Instance.Camera.Acceleration;
            }
            if (World.Instance.Camera.Deceleration != 600f)
            {
                oldCamDecel = World.Instance.Camera.Deceleration;
            }
            if (World.Instance.Camera.Speed != 150f)
            {
                oldCamSpeed = World.Instance.Camera.Speed;
            }

            World.Instance.Camera.Acceleration = 400f;
            World.Instance.Camera.Deceleration = 600f;
            World.Instance.Camera.Speed = 150f;

            base.RestoreToIndex(savedCommandIndex);
        }
        //--------
        //------
        public override void Update( float dt )
        {
            // The base update runs first. The check is skipped when there is no player at map
            // position 0 and while that player's phase is in progress.
            base.Update( dt );

            UnitOwner playerZero = Util.GetPlayerByMapPos( 0 );
            if ( playerZero == null || playerZero.InPhase )
            {
                return;
            }
            // Only the first opponent's general is checked, and only while its ScriptNonOrderable
            // flag is set.
            if ( playerZero.Opponents.Count > 0 )
            {
                if ( playerZero.Opponents[0].General != null )
                {
                    if ( playerZero.Opponents[0].General.ScriptNonOrderable )
                    {
                        // If every living unit of map position 0 is frozen, including the case
                        // where the list is empty, the general's ScriptNonOrderable flag is
                        // cleared.
                        bool allFrozen = true;
                        for ( int i = 0; i < playerZero.AliveUnits.Count; i++ )
                        {
                            if ( !playerZero.AliveUnits[i].IsFrozen )
                            {
                                allFrozen = false;
                                break;
                            }
                        }

                        if ( allFrozen )
                        {
                            playerZero.Opponents[0].General.ScriptNonOrderable = false; //Now you can cancel!
                        }
                    }
                }
            }
        }
        //------
        public override void Exit( bool bIsLevelExiting )
        {
            //Restore to old values
            World.Instance.Camera.Acceleration = oldCamAccel;
            // The values written back are the ones saved by the last Enter or RestoreToIndex, and
            // base.Exit runs after they are restored.
            World.Instance.Camera.Deceleration = oldCamDecel;
            World.Instance.Camera.Speed = oldCamSpeed;

            base.Exit( bIsLevelExiting );
        }
        //--------
        private void RegisterFreeze2RoundSpacing()
        {
            // Only a ScreenPlayLevel screen supplies a round number. On any other screen, nothing
            // is recorded.
            ScreenPlayLevel currentLevel = World.Instance.GameManager.GetCurrentScreen() as ScreenPlayLevel;
            if( currentLevel == null )
            {
                return;
            }

            // The current round is passed to WaitForRoundSpacing, which the Freeze2 tip waits on
            // with a spacing of 1.
            WaitForRoundSpacing.SetLastValidRound( currentLevel.RoundNum );
        }
        //--------
        private void RegisterScenes()
        {
            // The first freeze tip fires when the player's turn has a frozen unit. It frames the
            // frozen unit and then an unfrozen speaker, and it records the round before continuing
            // the battle so Freeze2 can space itself from it.
            TBSTutorialTip tip = new TT_WaitForCommand(
                "Winter3_Freeze1",
                new WaitForPlayerTurnFrozen(),
                new CmdQ ( //Turn off UI until they've proceeded past this
                    new SuspendBattle( false ),
                    new CameraFrameActors( 40f, FindFrozenUnit ),
                    new Timer ( 0.35f ),
                    new SpeechBubble ( FindFrozenUnit, AllResources.WINTER_3_FREEZE_ALLY_NONE, SpeechBubble.BubbleType.SCRIPTBLOCKING, false ),

                     new CameraFrameActors( 40f, FindNonFrozenAkamotoWithFallback ),
                    new Timer ( 0.35f ),
                    new SpeechBubble ( FindNonFrozenAkamotoWithFallback, AllResources.WINTER_3_FREEZE_AKAMOTO_AVOID ),

                    new CameraFrameClear(),
                    new CallFunc ( RegisterFreeze2RoundSpacing ),
                    new ContinueBattle( false )
                )
            );
            TutorialTipManager.Instance.RegisterTip( tip );


            // Freeze2 waits for the round spacing and then for another frozen turn. Registering
            // Freeze1 as a prerequisite keeps it from firing before that first tip.
            TBSTutorialTip freeze2 = new TT_WaitForCommand(
                "Winter3_Freeze2",
                new CmdQ (
                    new WaitForRoundSpacing (1),                
	                new WaitForPlayerTurnFrozen()
                ),
                new CmdQ ( //Turn off UI until they've proceeded past this
                    new SuspendBattle( false ),
                    new CameraFrameActors( 40f, FindFrozenUnit, FindNonFrozenUnit ),
                    new Timer ( 0.35f ),                    
                    new SpeechBubble ( FindNonFrozenUnit, AllResources.WINTER_3_FREEZE2_ALLY_POPSICLE ),

                    new CameraFrameActors( 40f, FindNonFrozenAkamotoWithFallback ),
                    new Timer ( 0.35f ),
                    new SpeechBubble ( FindNonFrozenAkamotoWithFallback, AllResources.WINTER_3_FREEZE2_AKAMOTO_CROW),

                    new CameraFrameActors( 40f, FindNonFrozenUnit ),
                    new Timer ( 0.35f ),
                    new SpeechBubble ( FindNonFrozenUnit, AllResources.WINTER_3_FREEZE2_ALLY_BLOCK ),

                    new CameraFrameClear(),
                    new ContinueBattle( false )
                )
            );
            freeze2.AddPreRequisite( tip );
            TutorialTipManager.Instance.RegisterTip( freeze2 );



            // This tip is triggered by the YukiDanger message once no unit actions remain. It
            // plays the Kurokawa and Yuki exchange and moves Kurokawa to MoveToTalkShogun while
            // the battle is suspended.
            TBSTutorialTip yukiClose = new TT_WaitForCommand(
                "Winter3_YukiClose",
                new CmdQ (
                    new WaitForMsg("YukiDanger"),
                    new WaitForNoUnitActions() ),
                new CmdQ ( //Turn off UI until they've proceeded past this
                    new SuspendBattle(false),

                    new CameraFrameActors(18f, "Kurokawa", "Yuki"),
                    new Timer(0.75f),
                    new SpeechBubble( "Kurokawa", AllResources.WINTER_3_1A_KUROKAWA_FEAR ),
                    new SpeechBubble( "Yuki", AllResources.WINTER_3_1A_YUKI_SHOGUN ),
                    new SpeechBubble( "Kurokawa", AllResources.WINTER_3_1A_KUROKAWA_STANDING ),
                    new MoveTo( "Kurokawa", "MoveToTalkShogun" ), //Make her dramatically look toward him

                    new CameraFrameClear(),
                    new ContinueBattle(false)
                )
            );
            TutorialTipManager.Instance.RegisterTip( yukiClose );

            // The death scene is wrapped in a Conditional on KurokawaNotDead, so it is skipped
            // when Kurokawa has already died by the time Yuki's death triggers it.
            TBSTutorialTip yukiDeath = new TT_WaitForCommand(
                "Winter3_YukiDeath",
                new WaitForUnitDeath( "Yuki" ),
                new Conditional ( KurokawaNotDead,
                    new CmdQ ( //Turn off UI until they've proceeded past this
                        new SuspendBattle(false),
                        new PlayAnim ( "Yuki", "Idle lvl3", false, false ), //Stop her from moving
                        new CameraFrameActors(18f, "Yuki"),


                        new Timer(0.75f),
                        new SpeechBubble( "Kurokawa", AllResources.WINTER_3_1B_KUROKAWA_YUKIDEATH ),
                        new CameraFrameActors(20f, "Yuki", "Kurokawa"),
                        new SpeechBubble( "Yuki", AllResources.WINTER_3_1B_YUKI_DEATH ),
                        new PlayAnim ( "Yuki", "Death", false, true ),
                        new SetActorVisible ( "Yuki", false ),

                        new SpeechBubble( "Yuki", AllResources.WINTER_3_1B_YUKI_DEATH2 ),
                        new SpeechBubble( "Kurokawa", AllResources.WINTER_3_1B_KUROKAWA_AKAMOTO ),
                        new SpeechBubble( "Kurokawa", AllResources.WINTER_3_1B_KUROKAWA_AKAMOTO2 ),

                        new CameraFrameClear(),
                        new ContinueBattle(false)
                    ) ), typeof( UnitOwner ) //Leave it assigned to owner so it saves
            );
            TutorialTipManager.Instance.RegisterTip( yukiDeath );

        }
        //------
        private bool KurokawaNotDead()
        {
            // Returns false only when Kurokawa exists as a Unit and IsDead reports him dead. A
            // missing actor, or one that is not a Unit, counts as not dead.
            Unit kuro = Actor.GetNamed( "Kurokawa" ) as Unit;
            if(kuro != null)
            {
	            //Don't do it if Kuro's dead
	            if(kuro.IsDead())
	            {
	                return false;
	            }
	            return true;
            }
            return true;
        }
    }
}
