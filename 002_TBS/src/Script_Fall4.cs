/*
 * Scripts the fourth Fall map: an intro cutscene on its own cameras, a battle with two mid-battle
 * scenes that start on enemy losses or on hits against the general, and an ending where the allies
 * walk out through the temple gates. The constructor builds the command sequence in play order,
 * with AddBookmark calls between stages. Enter, RestoreToIndex and Exit share three fields holding
 * the camera's acceleration, deceleration and speed: the first two store values and impose 400,
 * 600 and 150, and Exit writes the stored values back. A tip registered mid-battle adds an
 * optional hero line that waits on its own conditions.
 */
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.UI;
using Microsoft.Xna.Framework;
using TBS.Properties;
using TBS.ScriptCommands;

namespace TBS
{
    public class Script_Fall4 : MapScript
    {
        /// <summary>
        /// These hold the camera settings to put back on Exit; Enter fills them, and RestoreToIndex
        /// may refresh them.
        /// </summary>
        private float m_oldCamAccel, m_oldCamDecel, m_oldCamSpeed;

        /// <summary>
        /// Enemy colour is yellow for every map position.
        /// </summary>
        public override UnitArchetype.TeamColor GetEnemyColor(int mapPos) { return UnitArchetype.TeamColor.Yellow; }

        public Script_Fall4()
        {
            new UseCamera("CamIntro");
            new SetActorVisible("FallGod", false);
            new DevCommentary("Commentary_Fall_4");


            // Intro
            new CmdAll(
                    new TriggerFadeFromBlack(AllResources.COMMAND_TIME),
                    new Timer(AllResources.COMMAND_TIME)
                );
            new SpeechBubble("FallGeneral", AllResources.FALL_4_1_FALLGENERAL_RELAXED);
            new MoveTo("Hero", "Hero_Intro");
            // The second argument is half of COMMAND_TIME here and a quarter for the zoom below.
            new UseCamera("CamTalk", AllResources.COMMAND_TIME/2);
            new SpeechBubble("Hero", AllResources.FALL_4_1_HERO_IMPOSTER);
            new MoveTo("FallGeneral", "General_Intro");
            new SpeechBubble("FallGeneral", AllResources.FALL_4_1_FALLGENERAL_FEELIT);
            new SpeechBubble("Hero", AllResources.FALL_4_1_HERO_AKAMOTO);
            new SpeechBubble("FallGeneral", AllResources.FALL_4_1_FALLGENERAL_STAKE);
            new UseCamera("CamTalkZoom", AllResources.COMMAND_TIME/4);
                new SpeechBubble("FallGeneral", AllResources.FALL_4_1_FALLGENERAL_FIGHT);
                new SpeechBubble("Hero", AllResources.FALL_4_1_HERO_SOBEIT);
            // Both walks start during the fade to black, with true passed to each MoveTo.
            new CmdAll(
                    new TriggerFadeToBlack(AllResources.COMMAND_TIME),
                    new Timer(AllResources.COMMAND_TIME),
                    new MoveTo("Hero", "Hero_Fight", true),
                    new MoveTo("FallGeneral", "General_Fight", true)
                );
            // Teleports to the same markers the walks were heading for, so both actors stand there
            // however far they got while the screen was dark.
            new Teleport("Hero", "Hero_Fight");
            new Teleport("FallGeneral", "General_Fight");
            new UseCamera("MainCamera");
            // Enemies spawn before the fade from black, so they are already present when the
            // battlefield is shown.
            new SpawnMsg(1, "enemies");
            new TriggerFadeFromBlack(AllResources.COMMAND_TIME);

            new CreateBoundaries();
            new StartBattle();
            new SetMissionText(AllResources.MISSION_KILLGENERAL);
            new CallFunc(Util.UpdateRoundForSpacing); // Until we have persistent levels this gets us the right spacing
            new WaitForRoundSpacing(2);
            AddBookmark();

            // NONBLOCKING, so the battle goes on while this line shows.
            new SpeechBubble("Hero", AllResources.FALL_4_4_HERO_YUKI, SpeechBubble.BubbleType.NONBLOCKING);

            // Wait until most of the enemies are defeated, or until the general is attacked, or if a hero kills or damages him
            new CmdAny(
                new WaitForUnitsLeft(1, 12),
                new WaitForAttackTargetUnit("FallGeneral"),
                new WaitForUnitDamage("FallGeneral")
                );
            // Together with the half-second timer, this holds the scene back until nothing is
            // selected or acting.
            new WaitForNoneSelected_OR_NotActingOrTargeting();
            new Timer(0.5f);
            AddBookmark();
            
            // Suspend the battle 
            new SuspendBattle();
            new CameraFrameActors(20, "FallGod", "FallGeneral");
            // Teleport the goddess out of the way, before showing her
            new Teleport("FallGod", "FallGeneral", new Vector2(-30.0f, -10.0f));
            new SetActorVisible("FallGod", true);
            new PlayAnim("FallGod", "Appear");
            new SpeechBubble("FallGod", AllResources.FALL_4_2_FALLGOD_HARVESTING);
            new SpeechBubble("FallGeneral", AllResources.FALL_4_2_FALLGENERAL_TRUTH);
            new SpeechBubble("FallGod", AllResources.FALL_4_2_FALLGOD_FROZEN);
            new SpeechBubble("FallGod", AllResources.FALL_4_2_FALLGOD_LEAVES);
            // Zoom the camera out a little, to get the Hero in there too
            new CameraFrameActors(25, "FallGod", "Hero");
            new Timer(0.75f);
            new SpeechBubble("FallGod", AllResources.FALL_4_2_FALLGOD_FLOAT);
            new SpeechBubble("FallGod", AllResources.FALL_4_2_FALLGOD_STING);
            new SpeechBubble("Hero", AllResources.FALL_4_4_HERO_HUH, SpeechBubble.BubbleType.NONBLOCKING);
            new PlayAnim("FallGod", "Disappear");
            // She is hidden after Disappear, not removed, so the actor named FallGod stays
            // available by name.
            new SetActorVisible("FallGod", false);
            new SpeechBubble(Util.FindClosestAllyToHero, AllResources.FALL_4_2_ALLY_EYES);
            new CameraFrameClear();
            new ContinueBattle();

            // Registered only after the first scene, so the quip's wait for 8 units left starts
            // from here.
            new CallFunc(RegisterMidBattleQuip);
            
            // Wait until most of the enemies are defeated, or until the general is attacked, or if a hero kills or damages him
            new CmdAny(
                new WaitForUnitsLeft(1, 3),
                new WaitForAttackTargetUnit("FallGeneral"),
                new WaitForUnitDamage("FallGeneral")
                );
            new WaitForNoneSelected_OR_NotActingOrTargeting();
            new Timer(0.5f);
            AddBookmark();
            new SuspendBattle();
            new CameraFrameActors(20, "Hero", "FallGeneral");
            new Timer(0.5f);
            new SpeechBubble("FallGeneral", AllResources.FALL_4_3_FALLGENERAL_TESTS);
            new SpeechBubble("Hero", AllResources.FALL_4_3_HERO_TESTS);
            new SpeechBubble("FallGeneral", AllResources.FALL_4_3_FALLGENERAL_DISTRUST);
            new CameraFrameClear();
            new ContinueBattle();
            new WaitForBattleFinished();
            AddBookmark();

            new SendMsg(Messages.ModeScriptOnly);
            // WaitForCamera holds the door animation until the camera has reached the gates.
            new CameraFrameActors(30.0f, "TempleGates");
            new WaitForCamera();
            new PlayAnim("TempleGates", "Doors_Opening");
            new CameraFrameActors(20.0f, Util.FindClosestAllyToHero, Util.FindPlayerGeneral);
            new SpeechBubble(Util.FindClosestAllyToHero, AllResources.FALL_4_4_ALLY_YUKI);
            new SpeechBubble("Hero", AllResources.FALL_4_4_HERO_WARRIOR);
            new SpeechBubble("Hero", AllResources.FALL_4_4_HERO_FIND);
            // The allies' walk and the timer run together, so the night fade and the
            // level-complete message begin two seconds into the walk, not after it.
            new CmdAll(new MoveAlliesTo("Exit"),
                new CmdQ(new Timer(2.0f),
                    new FadeToNight(),
                    new SendMsg(Messages.ModeLevelComplete)));
            AddBookmark();
        }

        /// <summary>
        /// Registers a tip named Fall4_MidBattleQuip that waits for the 8-units-left count, for no
        /// busy unit and for half a second. It then plays the hero's NONBLOCKING line only if
        /// EnemyGeneralIsAlive still holds, so the line is skipped once the general has fallen.
        /// </summary>
        private void RegisterMidBattleQuip()
        {
            TutorialTipManager.Instance.RegisterTip(
                new TT_WaitForCommand("Fall4_MidBattleQuip",
                    new CmdQ(new WaitForUnitsLeft(1, 8), new WaitForNoneSelected_OR_NotActingOrTargeting(), new Timer(0.5f)),
                    new Conditional(EnemyGeneralIsAlive,
                        new CmdQ(new SpeechBubble("Hero", AllResources.FALL_4_4_HERO_HOPEYUKI, SpeechBubble.BubbleType.NONBLOCKING)))));
        }

        private bool EnemyGeneralIsAlive()
        {
            // Returns false if no actor is named FallGeneral, if that actor is not a Unit, or if
            // it is dead.
            Unit unit = Actor.GetNamed("FallGeneral") as Unit;
            if (unit != null && !unit.IsDead())
                return true;
            return false;
        }

        public override void Enter()
        {
            // The current motion values are stored before 400, 600 and 150 are imposed, and only
            // after that does the base Enter run.
            m_oldCamAccel = World.Instance.Camera.Acceleration;
            m_oldCamDecel = World.Instance.Camera.Deceleration;
            m_oldCamSpeed = World.Instance.Camera.Speed;
            World.Instance.Camera.Acceleration = 400;
            World.Instance.Camera.Deceleration = 600;
            World.Instance.Camera.Speed = 150;

            base.Enter();
        }

        public override void RestoreToIndex(int savedCommandIndex)
        {
            // Each stored value is replaced only when the camera does not already hold this
            // script's value. For example, after Enter sets Speed to 150, a restore keeps the
            // speed saved at Enter; but if Speed has since become 100, the stored value becomes
            // 100.
            if (World.Instance.Camera.Acceleration != 400)
                m_oldCamAccel = World.Instance.Camera.Acceleration;

            if (World.Instance.Camera.Deceleration != 600)
                m_oldCamDecel = World.Instance.Camera.Deceleration;

            if (World.Instance.Camera.Speed != 150)
                m_oldCamSpeed = World.Instance.Camera.Speed;

            // The script's values are reapplied whether or not they were already set, before the
            // base restore runs.
            World.Instance.Camera.Acceleration = 400;
            World.Instance.Camera.Deceleration = 600;
            World.Instance.Camera.Speed = 150;

            base.RestoreToIndex(savedCommandIndex);
        }

        public override void Exit(bool bIsLevelExiting)
        {
            // Writes back whatever Enter or RestoreToIndex stored.
            World.Instance.Camera.Acceleration = m_oldCamAccel;
            World.Instance.Camera.Deceleration = m_oldCamDecel;
            World.Instance.Camera.Speed = m_oldCamSpeed;
            base.Exit(bIsLevelExiting);
        }

        private void FollowFallGod()
        { 
            // Clears the camera's target position and follows FallGod with the camera's existing
            // FollowOffset; nothing happens if no actor has that name.
            Actor fallGodActor = Actor.GetNamed("FallGod");
            if (fallGodActor != null)
            {
                World.Instance.Camera.ClearTargetPosition();
                World.Instance.Camera.SetFollowActor(fallGodActor, World.Instance.Camera.FollowOffset, true);
            }
        }
    }
}
