/*
 * Builds the third spring level as one scripted sequence. First comes an intro conversation in
 * which the Spirit appears, hands over rice and leaves, then the enemy general picks up and drinks
 * two sake items, then the battle to kill the general runs, and a short walk-off ends the level.
 * The constructor only lays out the commands in the order they should play, and the private
 * methods run later through CallFunc when playback reaches them. SpringGeneralDrinkPotions moves
 * the two sake pickups into the general's items. RegisterFirstAttackScript registers the
 * FirstAttack tip, plus each thorn scene whose options flag is still false, just before the battle
 * starts.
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

using MsgAll = TBS.CmdAll;


namespace TBS
{
    public class Script_Spring3 : MapScript
    {
        /// <summary>
        /// Every enemy in this level is purple: mapPos is not read, so all map positions get the
        /// same color.
        /// </summary>
        public override UnitArchetype.TeamColor GetEnemyColor(int mapPos)
        {
            return UnitArchetype.TeamColor.Purple;
        }

        /// <summary>
        /// Commands created here play back in the order they are written; CmdQ nests a sequence
        /// inside a single step, and the MsgAll/CmdAll groups bundle commands into one step.
        /// </summary>
        public Script_Spring3()
        {
            // Initialize
            new TriggerFadeFromBlack(2f);
            // Rice is given twice, once here before the intro and again through AddRice(0, 500)
            // right after StartBattle.
            new AddRice(1, 300);
            new UseCamera("StartCamPlayer", -1f);
            new DevCommentary("Commentary_Spring_3");

            // Intro sequence
            new SetActorVisible("Spirit", false);
            new MoveUnitsToStartPositions(new Vector2(-35, 0));
            new Timer(1f);
            // The speaker is picked when the bubble plays, through Util.FindPlayerCavalry, instead
            // of by a fixed actor name.
            new SpeechBubble(new Util.FindActor(Util.FindPlayerCavalry), AllResources.SPRING_3_1_CAV_GATES);
            new SpeechBubble("Hero", AllResources.SPRING_3_1_HERO_ANSWERS);

            // The Spirit was hidden at the start so it can be revealed here, just before its
            // Appear animation plays.
            new SetActorVisible("Spirit", true);
            new PlayAnim("Spirit", "Appear", false, true);

            new UseCamera("IntroCam", 0.5f);
            new SpeechBubble("Spirit", AllResources.SPRING_3_1_SPIRIT_HI);
            new SpeechBubble("Hero", AllResources.SPRING_3_1_HERO_HI);
            new SpeechBubble("Spirit", AllResources.SPRING_3_1_SPIRIT_APOLOGY);
            new SpeechBubble("Spirit", AllResources.SPRING_3_1_SPIRIT_RESURRECT);
            new SpeechBubble("Hero", AllResources.SPRING_3_1_HERO_SHOGUN);
            new SpeechBubble("Spirit", AllResources.SPRING_3_1_SPIRIT_SHOGUN);
            new SpeechBubble("Spirit", AllResources.SPRING_3_1_SPIRIT_ADMIRE);
            new SpeechBubble("SpringGeneral", AllResources.SPRING_3_1_SPRINGGENERAL_ENOUGH, SpeechBubble.BubbleType.SCRIPTBLOCKING, true);

            new SpeechBubble("Spirit", AllResources.SPRING_3_1_SPIRIT_HERE);
            new UseCamera("StartCamEnemy", 1f);

            new SpeechBubble("SpringGeneral", AllResources.SPRING_3_1_SPRINGGENERAL_CALL);
            new SpeechBubble("SpringGeneral", AllResources.SPRING_3_1_SPRINGGENERAL_RICE);
            new UseCamera("StartCamPlayer", 1f);
            new SpeechBubble("Arch1", AllResources.SPRING_3_1_ARC_GODDESS);
            new SpeechBubble("Spirit", AllResources.SPRING_3_1_SPIRIT_GO);

            // The RiceCounter sound runs only while the Spirit's rice line is on screen; StopSound
            // cuts it and the end cue follows.
            new PlaySound("RiceCounter", SoundManager.SoundBankType.InGame);

            new SpeechBubble("Spirit", AllResources.SPRING_3_1_SPIRIT_RICE);
            
            new StopSound("RiceCounter");
            new PlaySound("RiceCounter_End", SoundManager.SoundBankType.InGame);

            new SpeechBubble("Spirit", AllResources.SPRING_3_1_SPIRIT_LUCK);
            new PlayAnim("Spirit", "Disappear", false, false);
            // The 1.65 second wait lets the Disappear animation play out before the Spirit actor
            // is removed.
            new Timer(1.65f);
            new RemoveActor("Spirit");

            new MsgAll(new SpeechBubble("SpringGeneral", AllResources.SPRING_3_1_SPRINGGENERAL_ARG),
                       new UseCamera("StartCamEnemy", 1.5f));
            // The Hero's nonblocking reply starts 1.5 seconds into the general's line, so the two
            // bubbles overlap instead of one waiting for the other.
            new MsgAll(new SpeechBubble("SpringGeneral", AllResources.SPRING_3_1_SPRINGGENERAL_SPECIAL),
                       new CmdQ(new Timer(1.5f), new SpeechBubble("Hero", AllResources.SPRING_3_1_HERO_UM, SpeechBubble.BubbleType.NONBLOCKING)));
            new SpeechBubble("SpringGeneral", AllResources.SPRING_3_1_SPRINGGENERAL_POTIONS);
            new UseCamera("StartCamPlayer", 1f);
            new MsgAll(new SpeechBubble("Hero", AllResources.SPRING_3_1_HERO_SERIOUS),
                       new CmdQ(new Timer(1.5f), new SpeechBubble("SpringGeneral", AllResources.SPRING_3_1_SPRINGGENERAL_YES, SpeechBubble.BubbleType.NONBLOCKING)));
            new UseCamera("StartCamEnemy", 0.75f);

            // The general picks up both sake items by actor name here; the transfer into its items
            // happens in SpringGeneralDrinkPotions.
            new DoAction("SpringGeneral", UnitAction.Types.PICKUP_ITEM, "SpringGeneralAttackSake1");
            new DoAction("SpringGeneral", UnitAction.Types.PICKUP_ITEM, "SpringGeneralAttackSake2");
            new SkipOnlyCommand(new CallFunc(SpringGeneralDrinkPotions));


            new Timer(2f);
            new UseCamera("StartCamPlayer", 1f);
            new SpeechBubble(new Util.FindActor(Util.FindPlayerInfantry), AllResources.SPRING_3_1_INF_FIGHT);
            new SpeechBubble("Hero", AllResources.SPRING_3_1_HERO_NONSENSE);

            // Run through CallFunc so the tip and thorn scenes are set up only when playback
            // reaches this point, just before StartBattle.
            new CallFunc(RegisterFirstAttackScript);

            // ActorPools cannot use Visibility/Enabled. Force Cam to work with pool as is
            new UseCamera("MainCamera", -1f);

            new StartBattle();
            new AddRice(0, 500);
            new SetMissionText(AllResources.MISSION_KILLGENERAL);
            new CreateBoundaries();

            // Main battle group
            {
                // Everything after this waits until the battle has ended.
                new WaitForBattleFinished();

                AddBookmark();

                // Ending sequence
                new SendMsg(TBS.Messages.ModeScriptOnly);
                // Framing and the next speech bubble both use the FindAnyUnitButGeneral rule, so
                // the camera aims at a unit picked the same way as the speaker.
                new CameraFrameActors(20f,
                    new Util.FindActor(Util.FindAnyUnitButGeneral), new Util.FindActor(Util.FindPlayerGeneral));
                new SpeechBubble(new Util.FindActor(Util.FindAnyUnitButGeneral), AllResources.SPRING_3_2_ANY_1);
                new SpeechBubble("Hero", AllResources.SPRING_3_2_HERO_2);
                new CameraFrameClear();
                // Allies walk to the Exit marker while the fade to night runs; ModeLevelComplete
                // is sent only after the fade command finishes.
                new CmdAll(new MoveAlliesTo("Exit"),
                           new CmdQ(new FadeToNight(),
                                    new SendMsg(Messages.ModeLevelComplete)));
            }
            AddBookmark();
        }

        /// <summary>
        /// If the general is gone, the method returns without touching the sake items. Otherwise
        /// each sake item found by name is taken out of the level, its Item is added to the
        /// general's Items and the actor is hidden; a missing sake item is skipped. The general's
        /// tint is then refreshed for its new items.
        /// </summary>
        private void SpringGeneralDrinkPotions()
        {
            Unit pGeneral = Actor.GetNamed("SpringGeneral") as Unit;
            if (pGeneral == null)
            {
                return;
            }

            ScreenPlayLevel pLevel = World.Instance.GameManager.GetCurrentScreen() as ScreenPlayLevel;

            //Drink each potion	(If this throws exceptions, that's okay)

            UnitItem pSake1 = Actor.GetNamed("SpringGeneralAttackSake1") as UnitItem;
            if (pSake1 != null)
            {
                pLevel.RemoveActor(pSake1);
                pGeneral.Items.Add(pSake1.Item);
                pSake1.Visible = false;
            }

            UnitItem pSake2 = Actor.GetNamed("SpringGeneralAttackSake2") as UnitItem;
            if (pSake2 != null)
            {
                pLevel.RemoveActor(pSake2);
                pGeneral.Items.Add(pSake2.Item);
                pSake2.Visible = false;
            }

            pGeneral.UpdateItemTint();
        }

        /// <summary>
        /// The FirstAttack tip becomes ready once the SpringGeneral takes damage. Each thorn scene
        /// is registered only while its campaign option is false, so if PlayerThornOffenseTip is
        /// already true the offense scene is not added again.
        /// </summary>
        private void RegisterFirstAttackScript()
        {
            TutorialTipManager.Instance.RegisterTip(new FirstAttack());

            if (!TBSOptionsCampaign.Instance.PlayerThornOffenseTip)
            {
                Script_Spring2.RegisterOffenseThornScene();
            }

            if (!TBSOptionsCampaign.Instance.PlayerThornDefenseTip)
            {
                Script_Spring2.RegisterDefenseThornScene();
            }
        }
    }
}
