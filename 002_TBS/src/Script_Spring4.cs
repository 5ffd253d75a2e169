/*
 * Builds the fourth spring level's script. In the opening scene Kurokawa scolds the spring
 * general, sends six infantry through the temple gates to their deaths and has two foxes eat their
 * skulls. A battle against the general follows, with a speech scene partway through and an ending
 * after the general dies. The constructor only lays out the commands in playback order; the small
 * private methods run later through CallFunc and either forward to Util helpers or switch Inf2's
 * draw layer around the fight cloud. Both foxes are linked to their shrines and given skulls
 * before the battle starts.
 */
using AngelXNA.Infrastructure;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AngelXNA.Actors;
using AngelXNA.Messaging;
using AngelXNA;
using Path = System.IO.Path;
using System.IO;
using TBS.Properties;
using TBS.ScriptCommands;
using AngelXNA.Util;
using AngelXNA.UI;


using CmdMsg = TBS.CmdAll;


namespace TBS
{
    public class Script_Spring4 : MapScript
    {
        /// <summary>
        /// Purple for every map position; mapPos is not read.
        /// </summary>
        public override UnitArchetype.TeamColor GetEnemyColor(int mapPos)
        {
            return UnitArchetype.TeamColor.Purple;
        }

        public Script_Spring4()
        {
            new TriggerFadeFromBlack(2f);
            // The level opens in script-only mode, and the battle begins only at StartBattle after
            // the cutscene.
            new SendMsg(Messages.ModeScriptOnly);
            // FightCloud stays hidden until the scuffle, where it is shown and then hidden again.
            new SetActorVisible("FightCloud", false);

            // Each fox is paired with its own shrine up front, before either appears in the scene
            // or the battle.
            new AssociateMonkWithShrine("EnemyFox1", "FoxShrine1");
            new AssociateMonkWithShrine("EnemyFox2", "FoxShrine2");

            new UseCamera("ChastiseCam", -1f);
            new DevCommentary("Commentary_Spring_4");

            // Kurokawa is placed at KurokawaStart, then teleported again relative to its own actor
            // with an offset of -0.01 on x.
            new Teleport("Kurokawa", "KurokawaStart");
            new Teleport("Kurokawa", "Kurokawa", new Vector2(-.01f, 0f));
            new Timer(1f);
            new SpeechBubble("Kurokawa", AllResources.SPRING_4_1_KUROKAWA_BERATE);

            // The whole CmdQ counts as one step: the camera move and four lines play in order
            // before the Hero speaks.
            new CmdQ(new UseCamera("KurokawaCam", .7F),
                     new SpeechBubble("Kurokawa", AllResources.SPRING_4_1_KUROKAWA_SPIRIT),
                     new SpeechBubble("SpringGeneral", AllResources.SPRING_4_1_SPRINGGENERAL_SORRY, null, true),
                     new SpeechBubble("Kurokawa", AllResources.SPRING_4_1_KUROKAWA_RIGHT),
                     new SpeechBubble("Kurokawa", AllResources.SPRING_4_1_KUROKAWA_GATES));

            new SpeechBubble("Hero", AllResources.SPRING_4_1_HERO_KUROKAWA);
            new CmdAll(new SpeechBubble("Kurokawa", AllResources.SPRING_4_1_KUROKAWA_WHO),
                       new MoveTo("Kurokawa", "KurokawaLookOut"));
            new UseCamera("HeroCam", 1);
            new SpeechBubble("Hero", AllResources.SPRING_4_1_HERO_SETTLE);
            new CmdAll(new UseCamera("ChastiseCam", 1),
                       new SpeechBubble("Kurokawa", AllResources.SPRING_4_1_KUROKAWA_POWER));
            new SpeechBubble("SpringGeneral", AllResources.SPRING_4_1_SPRINGGENERAL_SHOGUN, null, true);
            new SpeechBubble("Kurokawa", AllResources.SPRING_4_1_KUROKAWA_SHUTUP);
            new UseCamera("MainCamera", .5F);
            new SpeechBubble("Hero", AllResources.SPRING_4_1_HERO_DESERVE);
            new SpeechBubble("Kurokawa", AllResources.SPRING_4_1_KUROKAWA_YOU);
            new SpeechBubble("Hero", AllResources.SPRING_4_1_HERO_INSOLENCE);
            new SpeechBubble("Kurokawa", AllResources.SPRING_4_1_KUROKAWA_LEARN);

            // The gates open, the camera moves and all six infantry walk to their MoveToDie
            // markers in one CmdAll step. The nested CmdQ staggers three nonblocking shouts: the
            // first at 1 second, the second at 1.8 (1.0 + 0.8) and the third at 2.3.
            new CmdAll(new PlayAnim("TempleGates", "Doors_Opening", false),
                       new UseCamera("KurokawaCam", 1.5f),
                       new MoveTo("Inf1", "MoveToDie1"),
                       new MoveTo("Inf2", "MoveToDie2"),
                       new MoveTo("Inf3", "MoveToDie3"),
                       new MoveTo("Inf4", "MoveToDie4"),
                       new MoveTo("Inf5", "MoveToDie5"),
                       new MoveTo("Inf6", "MoveToDie6"),
                       new CmdQ(new Timer(1.0f),
                                new SpeechBubble("Inf1", AllResources.SPRING_4_1_INF_READY, SpeechBubble.BubbleType.NONBLOCKING),
                                new Timer(.8f),
                                new SpeechBubble("Inf3", AllResources.SPRING_4_1_INF_FIGHT, SpeechBubble.BubbleType.NONBLOCKING),
                                new Timer(.5f),
                                new SpeechBubble("Inf4", AllResources.SPRING_4_1_INF_YA, SpeechBubble.BubbleType.NONBLOCKING)));
            // The gates close only after the whole previous group finishes.
            new PlayAnim("TempleGates", "Doors_Closing", false);
            new Teleport("Kurokawa", "Kurokawa", new Vector2(-.01f, 0f));
            new SpeechBubble("Kurokawa", AllResources.SPRING_4_1_KUROKAWA_SKULLS);

            new CmdAll(new SpeechBubble("Inf5", AllResources.SPRING_4_1_INF_QUESTION));
            new PlayAnim("Kurokawa", "ACTIVATED_AP", true);

            // The scuffle sound starts as Kurokawa heads back, and the cloud appears 0.3 seconds
            // later.
            new CmdAll(new MoveTo("Kurokawa", "KurokawaStart"),
                    new CmdQ(
                        new PlaySound("Story_Spring1_GeneralScuffle", SoundManager.SoundBankType.InGame),
                        new Timer(.3f),
                        new SetActorVisible("FightCloud", true)
                    )
                    );

            // Inf2 plays the fight overlay while FightOverlayStart moves it to the Flames layer;
            // after 1.9 seconds FightOverlayStop puts it back on Units.
            new PlayAnim("Inf2", "FIGHT OVERLAY", true);
            new CallFunc(FightOverlayStart);

            new PlayAnim("Kurokawa", "idle", true);

            new Timer(1.9f);
            new CallFunc(FightOverlayStop);

            // All six infantry switch to skull_idle, then a 0.1 second wait runs before the
            // scuffle sound stops and the cloud is hidden.
            new PlayAnim("Inf1", "skull_idle", true);
            new PlayAnim("Inf2", "skull_idle", true);
            new PlayAnim("Inf3", "skull_idle", true);
            new PlayAnim("Inf4", "skull_idle", true);
            new PlayAnim("Inf5", "skull_idle", true);
            new PlayAnim("Inf6", "skull_idle", true);
            new Timer(.1f);
            new StopSound("Story_Spring1_GeneralScuffle");
            new SetActorVisible("FightCloud", false);


            new Timer(1f);
            new SpeechBubble("Kurokawa", AllResources.SPRING_4_1_KUROKAWA_EAT);

            // The foxes walk to Inf6 and Inf2, using those actors as move targets.
            new CmdAll(new MoveTo("EnemyFox1", "Inf6"),
                       new MoveTo("EnemyFox2", "Inf2"));

            new PlayAnim("EnemyFox2", "eat_skull", false);
            new PlayAnim("EnemyFox1", "eat_skull", false);
            new Timer(.5f);

            // Demon effects on both foxes run as one step with a CmdQ that turns each infantry to
            // SKULL_helmet_idle, waits 0.6 seconds and then gives each fox three skulls.
            new CmdAll(new DemonFX("EnemyFox1"),
                       new DemonFX("EnemyFox2"),
                       new CmdQ(
                            new PlayAnim("Inf1", "SKULL_helmet_idle", false),
                            new PlayAnim("Inf2", "SKULL_helmet_idle", false),
                            new PlayAnim("Inf3", "SKULL_helmet_idle", false),
                            new PlayAnim("Inf4", "SKULL_helmet_idle", false),
                            new PlayAnim("Inf5", "SKULL_helmet_idle", false),
                            new PlayAnim("Inf6", "SKULL_helmet_idle", false),
                            new Timer(.6f),
                            new AddSkulls("EnemyFox1", 3),
                            new AddSkulls("EnemyFox2", 3)
                        )
                    );

            new Timer(.2f);

            new CmdAll(new MoveTo("EnemyFox1", "EnemyFox1Start"),
                       new MoveTo("EnemyFox2", "EnemyFox2Start"));

            new CmdAll(new CmdQ(new SpeechBubble("Kurokawa", AllResources.SPRING_4_1_KUROKAWA_NOFAIL),
                      new SpeechBubble("Kurokawa", AllResources.SPRING_4_1_KUROKAWA_WATCHING)),
                       new MoveTo("Kurokawa", "KurokawaStart"));

            
            // Kurokawa leaves while the gates start opening at 1 second and the general's line
            // starts at 1.5 seconds; Kurokawa is removed and the gates close only once this group
            // ends.
            new CmdAll(new MoveTo("Kurokawa", "KurokawaExit"),
                       new UseCamera("ChastiseCam", .5f),
                       new CmdQ(new Timer(1f), new PlayAnim("TempleGates", "Doors_Opening", false)),
                       new CmdQ(new Timer(1.5f), new SpeechBubble("SpringGeneral", AllResources.SPRING_4_1_SPRINGGENERAL_POSITIONS, SpeechBubble.BubbleType.SCRIPTBLOCKING, true, null, true)));
            new RemoveActor("Kurokawa");
            new PlayAnim("TempleGates", "Doors_Closing", false);

            // The general and the six units return to their start markers as one step, before the
            // rally line and the battle start.
            new CmdAll(new MoveTo("SpringGeneral", "SpringGeneralStart"),
                       new MoveTo("Infantry1", "Infantry1Start"),
                       new MoveTo("Infantry2", "Infantry2Start"),
                       new MoveTo("Infantry3", "Infantry3Start"),
                       new MoveTo("Infantry4", "Infantry4Start"),
                       new MoveTo("Archer1", "Archer1Start"),
                       new MoveTo("Archer2", "Archer2Start"));

            new CmdAll(new SpeechBubble("SpringGeneral", AllResources.SPRING_4_1_SPRINGGENERAL_RALLY),
                       new UseCamera("MainCamera", 1f));

            new StartBattle();
            new SetMissionText(AllResources.MISSION_KILLGENERAL);

            new CreateBoundaries();

            // Actual battle
            {
                AddBookmark();

                // Applies the general's talk-after-death setting once playback reaches the battle
                // section.
                new CallFunc(SetEnemyTalkAfterDeath);

                // CmdAny ends the wait as soon as either condition holds: the unit-count wait or
                // the attack on SpringGeneral.
                new CmdAny(new WaitForUnitsLeft(1, 5), new WaitForAttackTargetUnit("SpringGeneral"));

                // The battle is suspended around the speech scene and continued only after the
                // camera framing is cleared.
                new SuspendBattle();

                new CameraFrameActors(20f, "SpringGeneral");

                new SpeechScene("SPRING_4_1SCNA");
                new CameraFrameClear();

                new ContinueBattle();

                new WaitForBattleFinished();
    
                
                AddBookmark();

                //Eating Sequence
                new SendMsg(TBS.Messages.ModeScriptOnly);

                // Waits for the general's death animation before the defeat line and the skull
                // poof.
                new WaitForEnemyGeneralDeathAnim();

                new SpeechBubble("SpringGeneral", AllResources.SPRING_4_1_SPRINGGENERAL_DEFEAT, SpeechBubble.BubbleType.SCRIPTBLOCKING);

                new CallFunc(PoofGeneralSkull);
                new CameraFrameActors(25, "TempleGates");
                // WaitForCamera holds the gate animation until the camera has framed TempleGates.
                new WaitForCamera();
                new PlayAnim("TempleGates", "Doors_Opening", false, true);
                new CameraFrameActors(25, "Hero");
                new SpeechBubble("Hero", AllResources.SPRING_4_1_HERO_WIN);
                new Timer(.8f);
                new CameraFrameActors(15, "Hero");
                new SpeechBubble("Hero", AllResources.SPRING_4_1_HERO_SAKURA);

                
                // The unit framed here and the next speakers are chosen by the same
                // FindAnyUnitButGeneral rule.
                new CameraFrameActors(15, new Util.FindActor(Util.FindAnyUnitButGeneral), new Util.FindActor(Util.FindPlayerGeneral));
                new SpeechBubble(new Util.FindActor(Util.FindAnyUnitButGeneral), AllResources.SPRING_4_1_ANY_JOKE);
                new SpeechBubble("Hero", AllResources.SPRING_4_1_HERO_DEPRESSED1);
                new SpeechBubble("Hero", AllResources.SPRING_4_1_HERO_DEPRESSED2);
                new SpeechBubble(new Util.FindActor(Util.FindAnyUnitButGeneral), AllResources.SPRING_4_1_ANY_UPLIFT);
                new SpeechBubble("Hero", AllResources.SPRING_4_1_HERO_AGREE);
                new CameraFrameActors(10, "Hero", "KurokawaExit");
                // CmdMsg is the CmdAll alias here: allies walk to KurokawaExit while the fade
                // runs, and ModeLevelComplete is sent only after the fade.
                new CmdMsg(new MoveAlliesTo("KurokawaExit"),
                           new CmdQ(new FadeToNight(),
                                    new SendMsg(Messages.ModeLevelComplete)));
                
            }
            AddBookmark();

        }

        /// <summary>
        /// Calls Util.SetGeneralTalksAfterDeath for SpringGeneral when its CallFunc is reached.
        /// </summary>
        private void SetEnemyTalkAfterDeath()
        {
            Util.SetGeneralTalksAfterDeath("SpringGeneral");
        }

        /// <summary>
        /// Forwards to Util.PoofGeneralSkull for SpringGeneral, right after the defeat line.
        /// </summary>
        private void PoofGeneralSkull()
        {
            Util.PoofGeneralSkull("SpringGeneral");
        }
        /// <summary>
        /// Moves Inf2 to the Flames layer while the fight overlay plays; does nothing if Inf2 no
        /// longer exists.
        /// </summary>
        private void FightOverlayStart()
        {
            Actor inf2 = Actor.GetNamed("Inf2");

            if (inf2 != null)
            {
                World.Instance.UpdateLayer(inf2, "Flames");
            }
        }

        /// <summary>
        /// Returns Inf2 to the Units layer, undoing FightOverlayStart; also does nothing if Inf2 is
        /// missing.
        /// </summary>
        private void FightOverlayStop()
        {
            Actor inf2 = Actor.GetNamed("Inf2");

            if (inf2 != null)
            {
                World.Instance.UpdateLayer(inf2, "Units");
            }
        }

        private void PlayDemonSound()
        {
            World.Instance.SoundManager.PlayInGameSound("2D_Demon_PossessPowerUp", null);
        }



    }
}
