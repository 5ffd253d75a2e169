/*
 * Scripts a beach level in which the hero's army meets Kurokawa: an intro cutscene at the talking
 * temple gates, a battle, then a closing scene where Kurokawa drops his sword, retreats, and the
 * hero picks the sword up. The constructor builds the whole sequence by constructing command
 * objects one after another without storing them, so the script reads top to bottom in
 * construction order. Private methods passed to CallFunc register tutorial tips and play the sword
 * pickup sound at fixed points in that sequence. A nested command fades decorative units to the
 * player's team tint, and TT_GeneralHealth is a tip that selects the player's general before
 * showing its text.
 */
using System;
using System.Collections.Generic;

using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.Infrastructure.Intervals;
using AngelXNA.Input;
using AngelXNA.Level;
using AngelXNA.UI;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using TBS.Properties;
using TBS.ScriptCommands;

namespace TBS
{
    /// <summary>
    /// Level script; all of its behaviour is set up in the constructor and the callbacks it hands
    /// to CallFunc.
    /// </summary>
    public class Script_Beach5 : MapScript
    {
        /// <summary>
        /// Every enemy gets the Kurokawa colour; mapPos is not consulted.
        /// </summary>
        public override UnitArchetype.TeamColor GetEnemyColor(int mapPos)
        {
            return UnitArchetype.TeamColor.Kurokawa;
        }

        /// <summary>
        /// Builds the full level sequence: intro cutscene, battle with Kurokawa held at a damage
        /// limit, sword drop and pickup, then the exit and level-complete message.
        /// </summary>
        public Script_Beach5()
		{
            // The sword actor stays hidden until it is teleported to Kurokawa and shown after the
            // battle.
            new SetActorVisible("KurokawaSword", false);

            new TriggerFadeFromBlack(1.0f);
            new AmbientAudio(true);

            new SetGeneralOneSword(0, true);

            // Both generals are awakened as NOT_AVAILABLE for the cutscene; general 1 is changed
            // again by PutGeneralAsleep just before StartBattle.
            new AwakenGeneral(0, Unit.AwakenPurpose.NOT_AVAILABLE);
            new AwakenGeneral(1, Unit.AwakenPurpose.NOT_AVAILABLE);

            // The gate stays off through the cutscene, is turned on only once the battle resumes,
            // and is turned off again as soon as Kurokawa reaches his damage limit.
            new EnablePhysicsGate("PhysicsGate", false);            

            new DevCommentary("Commentary_Beach_4");
            new UseCamera("EntryCamera", -1);
            // The camera move and every unit's walk to its marker are grouped in one CmdAll, so
            // the army arrives as the camera settles.
            new CmdAll(
                new UseCamera("MainCamera1", 2.0f),
                new MoveTo("Hero", "General_MoveTo"),
                new MoveTo("Cavalry", "Cav1_MoveTo"),
                new MoveTo("Cav2", "Cav2_MoveTo"),
                new MoveTo("Cav3", "Cav3_MoveTo"),
                new MoveTo("Cav4", "Cav4_MoveTo"),
                new MoveTo("Archer", "Archer1_MoveTo"),
                new MoveTo("Archer2", "Archer2_MoveTo"),
                new MoveTo("Infantry", "Inf1_MoveTo"),
                new MoveTo("Inf2", "Inf2_MoveTo"),
                new MoveTo("Inf3", "Inf3_MoveTo")
                );
            new SpeechBubble("Infantry", AllResources.BEACH_5_1_INFANTRY_STRONG);
            new CameraFrameActors(22.0f, "TempleGates", "Kurokawa_Stairs");
            new SpeechBubble("TempleGates", AllResources.BEACH_5_1_GATEL_NEVER, "Doors_KnockerTalk_L", true);
            new SpeechBubble("TempleGates", AllResources.BEACH_5_1_GATER_LAW, "Doors_KnockerTalk_R");
            new SpeechBubble("TempleGates", AllResources.BEACH_5_1_GATEL_AWAIT, "Doors_KnockerTalk_L", true);
            // The opening animation is wrapped so it plays only when the cutscene is not being
            // skipped.
            new NonSkipOnlyCommand(new PlayAnim("TempleGates", "Doors_Opening", false));

            new CmdAll(new MoveTo("Fox", "Fox_Stairs"), new MoveTo("Kurokawa", "Kurokawa_Stairs"));
            new SpeechBubble("Kurokawa", AllResources.BEACH_5_1SCNA_KUROKAWA_1);

            new CmdAll(                
                new UseCamera("HeroKuraCamera", 1.0f),
                new SpeechBubble("Hero", AllResources.BEACH_5_1SCNA_HERO_2)
                );

            new SpeechBubble("Infantry", AllResources.BEACH_5_1SCNA_INFANTRY_3);

            new SpeechBubble("Kurokawa", AllResources.BEACH_5_1SCNA_KUROKAWA_4);
            new SpeechBubble("Kurokawa", AllResources.BEACH_5_1SCNA_KUROKAWA_5);

            new SpeechBubble("Hero", AllResources.BEACH_5_1SCNA_HERO_6);

            new PlayAnim("Kurokawa", "targeting", false);
            new Timer(1.0f);
            
            new SpeechBubble("Kurokawa", AllResources.BEACH_5_1SCNB_KUROKAWA_1);
            new SpeechBubble("Kurokawa", AllResources.BEACH_5_1SCNB_KUROKAWA_2);
            new CameraFrameActors(13, "Hero");
            new SpeechBubble("Hero", AllResources.BEACH_5_1SCNB_HERO_3);

            new SpeechBubble("Kurokawa", AllResources.BEACH_5_1SCNB_KUROKAWA_4);

            new CameraFrameActors(17, "Kurokawa");

            new SpeechBubble("Kurokawa", AllResources.BEACH_5_1SCNB_KUROKAWA_5);

            new UseCamera("MainCamera1", -1, false, UseCamera.CamPurpose.SCENE);

            new CameraFrameActors(18, "Kurokawa");
            // These two lines are a pair: the animated close plays when the cutscene runs
            // normally, and the Doors_Closed pose is set when it is skipped, so the gates end up
            // shut either way.
            new NonSkipOnlyCommand(new PlayAnim("TempleGates", "Doors_Closing", false, true));
            new SkipOnlyCommand(new PlayAnim("TempleGates", "Doors_Closed", false, false));
            new SpeechBubble("TempleGates", AllResources.BEACH_5_1C_GATEL_SOTD, "Doors_KnockerTalk_L", true);

            new CmdAll(new UseCamera("MainCamera1", 1), new SpeechScene("BEACH_5_1SCNC"));

            new SpeechBubble("UnitDecorative5", AllResources.BEACH_5_1_UNIT_OHBOY, SpeechBubble.BubbleType.NONBLOCKING);
            new CameraFrameActors(30, "Hero");
            new CmdAll(new UseCamera("BattlePrepCamera", 3),
            new MoveTo("UnitDecorative2", "MoveToPoint2"),
            new MoveTo("UnitDecorative3", "MoveToPoint3"),
            new MoveTo("UnitDecorative4", "MoveToPoint4"),
            new MoveTo("UnitDecorative5", "MoveToPoint5"),
            new MoveTo("UnitDecorative6", "MoveToPoint6"),
            new MoveTo("UnitDecorative7", "MoveToPoint7"),
            new MoveTo("UnitDecorative8", "MoveToPoint8"),
            new MoveTo("UnitDecorative9", "MoveToPoint9"),
            new MoveTo("UnitDecorative10", "MoveToPoint10"),
            new MoveTo("UnitDecorative11", "MoveToPoint11"),
            new MoveTo("UnitDecorative12", "MoveToPoint12"),
            new MoveTo("UnitDecorative13", "MoveToPoint13"),
            new MoveTo("UnitDecorative14", "MoveToPoint14"),
            new MoveTo("UnitDecorative15", "MoveToPoint15"),
            new MoveTo("UnitDecorative16", "MoveToPoint16"),
            new MoveTo("UnitDecorative17", "MoveToPoint17"),
            new MoveTo("UnitDecorative18", "MoveToPoint18"),
            new MoveTo("UnitDecorative19", "MoveToPoint19"),
            new MoveTo("UnitDecorative20", "MoveToPoint20"),
            new MoveTo("UnitDecorative21", "MoveToPoint21"),
            new MoveTo("UnitDecorative22", "MoveToPoint22"),
            new MoveTo("UnitDecorative23", "MoveToPoint23")
            );
            new CmdAll(
            new SpeechBubble("UnitDecorative4", AllResources.BEACH_2_4_UNIT_GNARLY, SpeechBubble.BubbleType.NONBLOCKING),
            new SpeechBubble("UnitDecorative9", AllResources.BEACH_5_1_UNIT_FIGHT, SpeechBubble.BubbleType.NONBLOCKING),
            new SpeechBubble("UnitDecorative12", AllResources.BEACH_5_1_UNIT_GETHIM, SpeechBubble.BubbleType.NONBLOCKING),
            new SpeechBubble("UnitDecorative21", AllResources.BEACH_5_1_UNIT_PAYBACK, SpeechBubble.BubbleType.NONBLOCKING),
            new SpeechBubble("UnitDecorative16", AllResources.BEACH_5_1_UNIT_BLOODBATH, SpeechBubble.BubbleType.NONBLOCKING)
            );

            // Sets Kurokawa's damage limit to 1; the WaitForUnitDamageLimit further down is what
            // ends the battle phase once that limit is reached.
            new HealthDamageLimit("Kurokawa", 1);

            //////Battle
            
            new UseCamera("MainCamera1", 1, true, UseCamera.CamPurpose.BATTLE);
            // Story tips are registered before the battle starts so they are ready for the first
            // turn.
            new CallFunc(TTGroup_Start);
            new Timer(0.33f);
            new CreateBoundaries();
            // First bookmark, placed after the intro cutscene and before the battle starts.
            AddBookmark();
            new PutGeneralAsleep(1, false);
            new StartBattle();
            new SetMissionText(AllResources.MISSION_KILLGENERAL);
            // The battle runs only until the first StartTurn message, then is suspended so the
            // cavalry dialogue plays; ContinueBattle below resumes it.
            new WaitForMsg(Messages.StartTurn); 
            new SuspendBattle();

            new SpeechBubble("Cavalry", AllResources.BEACH_5_1SCND_CAVALRY_1);
            new SpeechBubble("Hero", AllResources.BEACH_5_1SCND_HERO_2);
            new SpeechBubble("Cavalry", AllResources.BEACH_5_1SCND_CAVALRY_3);
            new CameraFrameActors(23, "Kurokawa");
            new WaitForCamera();
            new SpeechBubble("Cavalry", AllResources.BEACH_5_1SCND_CAVALRY_4);
            new SpeechBubble("Cavalry", AllResources.BEACH_5_1SCND_CAVALRY_5);
            new CameraFrameActors(20, "Hero");
            new WaitForCamera();
            new SpeechBubble("Hero", AllResources.BEACH_5_1SCND_HERO_6);

            // Toggles general 0 asleep false and then true, with short timers between, before play
            // resumes.
            new Timer(0.5f);
            new PutGeneralAsleep(0, false);
            new Timer(0.4f);
            new PutGeneralAsleep(0, true);
            new Timer(1.5f);

            // The general health tip is registered only now, after the mid-battle dialogue.
            new CallFunc(TTGroup_General);
            new CameraFrameClear();
            new ContinueBattle();
            new Timer(0.5f);
            new UseCamera("MainCamera1", -1, false, UseCamera.CamPurpose.BATTLE);
            new CameraFrameClear();
            new AmbientAudio(false);
            new EnablePhysicsGate("PhysicsGate", true);

            // Script flow blocks here for the rest of the battle, until Kurokawa's damage limit is
            // reached.
            new WaitForUnitDamageLimit("Kurokawa");  

            // Second bookmark, at the start of the post-battle scene; the script-only mode message
            // follows right after it.
            AddBookmark();
            new SendMsg(Messages.ModeScriptOnly);
            new EnablePhysicsGate("PhysicsGate", false);
            new CameraFrameActors(20, "Kurokawa");

            new SetGeneralOneSword(1, true);
            // The sword is moved to Kurokawa's position, offset by (0, -2), before it becomes
            // visible, so it appears at his position when the Drop animations play.
            new Teleport("KurokawaSword", "Kurokawa", new Vector2(0, -2));
            new SetActorVisible("KurokawaSword", true);            
            new PlayAnim("KurokawaSword", "Drop", false);
            new PlayAnim("Kurokawa", "Drop_Sword", false, true, true);

            new SpiritWallEnable(false, 0);
            new SpiritWallEnable(false, 1);

            new Timer(0.9f);
            
            new CameraFrameActors(20, "Kurokawa", "Hero");
            
            new Timer(0.33f);
            new SpeechBubble("Kurokawa", AllResources.BEACH_5_2_KUROKAWA_RETREAT);
            
            // The camera must finish framing Kurokawa and the gates before the doors open and he
            // walks out to Exit_MoveTo.
            new CameraFrameActors(20, "Kurokawa", "TempleGates");            
            new WaitForCamera();
            new PlayAnim("TempleGates", "Doors_Opening", false);
            new MoveTo("Kurokawa", "Exit_MoveTo");
            
            new Timer(0.33f);
            // Enemies are removed once Kurokawa has started his exit.
            new KillEnemies(true, true);
            new Timer(1.5f);
            new CameraFrameActors(30, "Hero");
            new SpeechScene("BEACH_5_2SCNA");
            new CameraFrameActors(20, "Hero", "KurokawaSword");
            new SpeechScene("BEACH_5_2SCNASWORD1");
            // Hero walks to the sword while the camera frames it, and the next speech scene starts
            // only after that group.
            new CmdAll(new MoveTo("Hero", "KurokawaSword"),
                new CameraFrameActors(20, "KurokawaSword")
                );
            new SpeechScene("BEACH_5_2SCNASWORD2");
            new PlayAnim("KurokawaSword", "Pickup", false);
            // PlayGetSwordSound also moves the sword to the Flames layer while its Pickup
            // animation is playing.
            new CallFunc(PlayGetSwordSound);
            new Timer(0.9f);
            new SetGeneralOneSword(0, false);
            new PlayAnim("Hero", "targeting", false);
            new Timer(0.9f);
            // The sword is hidden again after the hero's targeting animation.
            new SetActorVisible("KurokawaSword", false);
            // The speaker is not a fixed actor name: the line goes to whichever unit
            // Util.FindClosestAllyToHero returns.
            new SpeechBubble(new Util.FindActor(Util.FindClosestAllyToHero), AllResources.BEACH_5_2SCNASWORD3_UNIT_1);
            new CameraFrameActors(25, "TempleGates", "Kurokawa_Stairs");
            new NonSkipOnlyCommand(new PlayAnim("TempleGates", "Doors_Closing", false, true));
            new SpeechBubble("TempleGates", AllResources.BEACH_5_2B_GATEL_1, "Doors_KnockerTalk_L", true);
            new SpeechBubble("TempleGates", AllResources.BEACH_5_2B_GATER_2, "Doors_KnockerTalk_R");
            new SpeechBubble("TempleGates", AllResources.BEACH_5_2B_GATEL_3, "Doors_KnockerTalk_L", true);
            new SpeechBubble("TempleGates", AllResources.BEACH_5_2B_GATER_4, "Doors_KnockerTalk_R");
             new CameraFrameActors(20, "Hero");
             new SpeechScene("BEACH_5_2SCND");

            new UseCamera("MainCamera1", 0.75f);
            new PlayAnim("TempleGates", "Doors_Opening", false);
            new CmdAll(                
                new SpeechBubble("UnitDecorative4", AllResources.BEACH_5_2_UNIT_AWE, SpeechBubble.BubbleType.NONBLOCKING),
                new SpeechBubble("UnitDecorative9", AllResources.BEACH_5_2_UNIT_ROCK, SpeechBubble.BubbleType.NONBLOCKING),
                new SpeechBubble("UnitDecorative12", AllResources.BEACH_5_2_UNIT_JOIN, SpeechBubble.BubbleType.NONBLOCKING),
                new SpeechBubble("UnitDecorative21", AllResources.BEACH_5_2_UNIT_WOW, SpeechBubble.BubbleType.NONBLOCKING)
                );
            // Allies walk to the exit while, within the same group, a queued timer, night fade and
            // level-complete message play in order.
            new CmdAll(new MoveAlliesTo("Exit_MoveTo"),
                new CmdQ(
                    new Timer(1.5f),
                    new FadeToNight(),
                    new SendMsg(Messages.ModeLevelComplete)
                        )
                        );
            
            // Final bookmark, after the level-complete sequence.
            AddBookmark();
        }

        /// <summary>
        /// Does nothing if no actor named KurokawaSword exists.
        /// </summary>
        private void UpdateSwordLayer() {
            Actor a = Actor.GetNamed("KurokawaSword");
            if(a != null)
                World.Instance.UpdateLayer(a, "Flames");
        }
        
        /// <summary>
        /// Registered without a Contains check, unlike the tips in TTGroup_Start.
        /// </summary>
        private void TTGroup_General()
        {
            TutorialTipManager.Instance.RegisterTip(new TT_GeneralHealth());
        }

        /// <summary>
        /// Each story tip is added only if a tip of that type is not already registered, so the
        /// level never holds two of them; both are given STORY priority.
        /// </summary>
        private void TTGroup_Start()
        {
            if (!TutorialTipManager.Instance.Contains(typeof(TT_Demon)))
            {
                TT_Demon ttd = new TT_Demon();
                ttd.Category = TutorialTipManager.PriorityCategory.STORY;
                TutorialTipManager.Instance.RegisterTip(ttd);
            }
            if (!TutorialTipManager.Instance.Contains(typeof(TT_WallPreventsKnockback)))
            {
                TT_WallPreventsKnockback ttd = new TT_WallPreventsKnockback();
                ttd.Category = TutorialTipManager.PriorityCategory.STORY;
                TutorialTipManager.Instance.RegisterTip(ttd);
            }
        }

        /// <summary>
        /// Updates the sword's layer first, then plays the pickup sound.
        /// </summary>
        private void PlayGetSwordSound()
        {
            UpdateSwordLayer();
            World.Instance.SoundManager.PlayInGameSound("TutorialActionPerform", null);
        }

        /// <summary>
        /// Command that fades every UnitDecorative on the current territory page from white to the
        /// team tint of the player at map position 0.
        /// </summary>
        public class LineUnitsChangeColor : Command
        {
            /// <summary>
            /// The 20 is only the starting capacity; any number of decorative units can be added.
            /// </summary>
            private List<UnitDecorative> m_lineUnits = new List<UnitDecorative>(20);
            private ColorInterval m_colorChange;

            public override void Enter()
            {
                // Cleared first so a second Enter starts from an empty list.
                m_lineUnits.Clear();
                UnitOwner line = Util.GetPlayerByMapPos(0);
                // Tint runs from white to the tint at index TeamColor of the player at map
                // position 0, over 2.0 seconds.
                m_colorChange = new ColorInterval(Color.White, UnitArchetype.s_teamTints[(int)line.TeamColor], 2.0f, true);

                // When the current page is not a TerritoryMap the list stays empty; the interval
                // still runs and the command completes with no units tinted.
                TerritoryMap tMap = Map.Instance.CurrentPage as TerritoryMap;
                if (tMap != null)
                {
                    for (int i = 0; i < tMap.AllBuildings.Count; i++)
                    {
                        if (tMap.AllBuildings[i] is UnitDecorative)
                            m_lineUnits.Add((UnitDecorative)tMap.AllBuildings[i]);
                    }
                }
            }

            /// <summary>
            /// Each frame the interval advances by dt and every collected unit gets the new colour
            /// as an Overlay tint; once ShouldStep is false nothing changes.
            /// </summary>
            public override void Update(float dt)
            {
                if (m_colorChange.ShouldStep)
                {
                    m_colorChange.Step(dt);
                    for (int i = 0; i < m_lineUnits.Count; i++)
                    {
                        m_lineUnits[i].TintColorBlendMode(m_colorChange.Current, SpritePart.ColorBlendMode.Overlay);
                    }
                }
            }

            /// <summary>
            /// Finished exactly when the colour interval stops stepping.
            /// </summary>
            public override bool IsComplete()
            {
                return m_colorChange.ShouldStep == false;
            }

            /// <summary>
            /// Skipping jumps each collected unit straight to the final team tint in Overlay mode
            /// instead of running the fade.
            /// </summary>
            public override void Skip()
            {
                UnitOwner line = Util.GetPlayerByMapPos(0);
                for (int i = 0; i < m_lineUnits.Count; i++)
                {
                    m_lineUnits[i].TintColorBlendMode(UnitArchetype.s_teamTints[(int)line.TeamColor], SpritePart.ColorBlendMode.Overlay);
                }
            }

            /// <summary>
            /// Drops the unit references when the command exits.
            /// </summary>
            public override void Exit(bool bIsLevelExiting)
            {
                m_lineUnits.Clear();
            }
        }
	}

    /// <summary>
    /// Tooltip explaining General's health bubble.
    /// </summary>
    public class TT_GeneralHealth : TBSTutorialTip
    {
        /// <summary>
        /// Highlights the selected actor and not the target, which fits Start selecting the
        /// general.
        /// </summary>
        public TT_GeneralHealth()
            : base()
        {
            HighlightSelectedActor = true;
            HighlightTargetActor = false;

            AddText(TBS.Properties.AllResources.TT_GENERALHEALTH);
        }

        /// <summary>
        /// Selects the general of the player at map position 0 before base.Start runs.
        /// </summary>
        public override void Start()
        {
            UnitOwner g = Util.GetPlayerByMapPos(0);
            SelectedActor.Instance.SetSelection(g.General);
            base.Start();
        }
    }
}
