/*
 * Plays the game's ending cutscene as a chain of Shot animation states and finishes by opening the
 * credits dialog. BkgdLoadWork loads the main animation and two overlay copies of the same file,
 * then registers every Shot in order. BkgdLoadCompleted wires input and music and enters the first
 * shot. Each Shot sets the overlays and audio when it is entered, shows its dialog lines one at a
 * time in a shared speech bubble, and moves to the next shot after its last line. The state that
 * shares bubble and overlays lives in static fields, because Shot has no reference to the screen;
 * Stop clears them.
 */
#region

using System;
using System.Collections.Generic;
using System.Text;
using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.Input;
using AngelXNA.Messaging;
using AngelXNA.UI;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using TBS.Properties;
using TBS.ScriptCommands;

#endregion

namespace TBS
{
    public class ScreenCutsceneEnding : ScreenCutscene
    {
        #region Members

        /// <summary>
        /// Shared speech bubble that every Shot reuses. It is created in BkgdLoadWork, added to the
        /// world in BkgdLoadCompleted and removed and nulled in Stop. Shot methods use it without
        /// null checks, so shots must only run between load and Stop.
        /// </summary>
        private static SpeechBubbleActor s_bubble;
        /// <summary>
        /// Invisible actor the bubble points at; UpdateDummy moves it onto the speaking sprite part
        /// each frame.
        /// </summary>
        private static Actor s_bubbleTargetDummy;

        /// <summary>
        /// Overlay drawn after the main animation. It is not added to the world, so Update and
        /// Render drive it by hand.
        /// </summary>
        private static CutsceneSpriteActor s_weatherForeground;
        /// <summary>
        /// Overlay drawn before the main animation; Update places it on a sprite part of the main
        /// animation.
        /// </summary>
        private static CutsceneSpriteActor s_oblivionVFXBackground;

        #endregion

        #region AnimState and Enums

        /// <summary>
        /// One camera shot of the cutscene: an animation state that sets the overlay animations and
        /// audio cues, then plays an optional list of dialog lines before going to NextStateName.
        /// </summary>
        private class Shot : AnimState_PlayCustom
        {
            #region Static Members

            /// <summary>
            /// Reused for every dialogue cue name; PlaySound clears it before each use so names do
            /// not pile up.
            /// </summary>
            private static StringBuilder s_dlgStrBldr = new StringBuilder();

            #endregion

            public enum SpeakerType
            {
                None,
                Hero,
                SOTD
            }

            /// <summary>
            /// Stays null for shots without dialog, and Advance uses that to report whether a shot
            /// has text.
            /// </summary>
            private List<string> m_lines;
            /// <summary>
            /// Index into m_lines of the line being shown; OnEnter resets it to 0.
            /// </summary>
            private int m_curLine;
            /// <summary>
            /// Whether the current line has been put into the bubble yet. Clearing it makes
            /// OnUpdate show the line at m_curLine.
            /// </summary>
            private bool m_bTextStarted;

            /// <summary>
            /// When set, lines are shown without a dialogue sound.
            /// </summary>
            public bool DisableDialogSound;

            /// <summary>
            /// Animation for the background overlay. A null value hides that overlay for the shot.
            /// </summary>
            public string BackgroundAnimName;
            public string ForegroundAnimName;

            /// <summary>
            /// Cue started with PlayMusic when the shot is entered; the Stop cue is stopped first.
            /// </summary>
            public string AudioStartCueNameEnter;
            public string AudioStopCueNameEnter;

            /// <summary>
            /// Chooses both the sprite part the bubble points at and the dialogue sound prefix.
            /// </summary>
            public SpeakerType Speaker;

            #region Methods

            public Shot(string name, string bkgdName, string frgdName, SpeakerType s)
                : base(name)
            {
                BackgroundAnimName = bkgdName;
                ForegroundAnimName = frgdName;
                Speaker = s;
            }

            /// <summary>
            /// Adds lines in the order they will be shown. The list is created on the first call,
            /// so a shot never given dialog keeps m_lines null.
            /// </summary>
            public void AddDialog(string s)
            {
                if (m_lines == null)
                    m_lines = new List<string>();
                m_lines.Add(s);
            }

            /// <summary>
            /// Sets up the overlays, audio and bubble for this shot. An overlay animation is
            /// restarted only if it differs from the one already playing, so shots that share an
            /// animation keep it running without a restart.
            /// </summary>
            public override void OnEnter()
            {
                base.OnEnter();

                // setup foreground
                if (ForegroundAnimName != null)
                {
                    s_weatherForeground.Visible = true;

                    if (!s_weatherForeground.IsPlayingAnim(ForegroundAnimName))
                        s_weatherForeground.PlayAnim(ForegroundAnimName, true);
                }
                else
                {
                    s_weatherForeground.Visible = false;
                }

                // setup background
                if (BackgroundAnimName != null)
                {
                    s_oblivionVFXBackground.Visible = true;

                    if (!s_oblivionVFXBackground.IsPlayingAnim(BackgroundAnimName))
                        s_oblivionVFXBackground.PlayAnim(BackgroundAnimName, true);
                }
                else
                {
                    s_oblivionVFXBackground.Visible = false;
                }

                // setup audio
                if (!string.IsNullOrEmpty(AudioStopCueNameEnter))
                    World.Instance.SoundManager.Stop(AudioStopCueNameEnter, null,
                                                     SoundManager.AudioStopOptions.Immediate);
                // The stop cue runs before the start cue, so a shot can end a sound from an
                // earlier shot and begin a new one. For example, Shot_5B_2 stops the laughing cue
                // that Shot_3_1 began.
                if (!string.IsNullOrEmpty(AudioStartCueNameEnter))
                    World.Instance.SoundManager.PlayMusic(AudioStartCueNameEnter);

                // setup text
                m_curLine = 0;
                // Hides the bubble until OnUpdate shows the first line.
                m_bTextStarted = false;
                s_bubble.Visible = false;
                s_bubble.Enabled = false;
            }

            // returns true if more text
            public bool Advance()
            {
                if (m_lines != null && m_bTextStarted)
                {
                    if (m_curLine + 1 >= m_lines.Count)
                    {
                        m_owner.GoToState(NextStateName);
                    }
                    else
                    {
                        m_curLine++;
                        m_bTextStarted = false;
                    }

                    return true;
                }

                // Reached when no line is showing yet, or when the shot has no dialog; it returns
                // false only in that last case.
                return (m_lines != null);
            }

            public override void OnUpdate(float dt)
            {
                base.OnUpdate(dt);

                // A line is shown only once the state has run past 0.15, and only for shots that
                // have lines.
                if (!m_bTextStarted && m_stateTime > 0.15f && m_lines != null && m_lines.Count > 0)
                {
                    m_bTextStarted = true;
                    SetupText();
                }

                // The dummy is moved every frame, so the bubble follows the speaker while the
                // animation plays.
                if (m_bTextStarted)
                    UpdateDummy();

                // When the bubble completes, the shot advances on its own, so no input is needed
                // to move through the dialog.
                if (s_bubble.IsComplete)
                {
                    Advance();
                }
            }

            /// <summary>
            /// Puts the current line into the bubble. The dummy is placed before the bubble is
            /// activated, and the bubble's duration is computed from the text length.
            /// </summary>
            private void SetupText()
            {
                // setup speech bubble
                s_bubble.Text = m_lines[m_curLine];
                UpdateDummy();
                s_bubble.Duration = SpeechBubbleActor.CalcDuration(s_bubble.Text.Length, true);
                s_bubble.AddedToWorld();

                // setup audio
                if (!DisableDialogSound)
                    PlaySound(m_lines[m_curLine].Length);
            }

            /// <summary>
            /// A negative X scale on the part means the sprite is mirrored, so the bubble tail is
            /// flipped to match. If the part is missing, the dummy keeps its last position.
            /// </summary>
            private void UpdateDummy()
            {
                // update bubble target
                SpritePart part = GetTalkSpritePart();
                if (part != null)
                {
                    s_bubbleTargetDummy.Position = part.Position;
                    s_bubble.FlipTailX = (part.Scale.X < 0);
                }
            }

            /// <summary>
            /// Reads the part from whatever cutscene screen is current, and returns null when the
            /// current screen is not a ScreenCutscene. Hero uses index 141; every other speaker
            /// uses index 143.
            /// </summary>
            private SpritePart GetTalkSpritePart()
            {
                ScreenCutscene sc = World.Instance.GameManager.GetCurrentScreen() as ScreenCutscene;
                if (sc == null)
                    return null;

                if (Speaker == SpeakerType.Hero)
                {
                    return sc.Anim.SpriteObject.Parts[141];
                }
                else
                {
                    return sc.Anim.SpriteObject.Parts[143];
                }
            }

            /// <summary>
            /// Builds a cue name from a speaker prefix plus what
            /// SpeechScroll.AddSoundLengthDesignator appends for textLen, and plays it as dialogue.
            /// Shots without a speaker play nothing.
            /// </summary>
            private void PlaySound(int textLen)
            {
                if (Speaker == SpeakerType.None)
                    return;

                s_dlgStrBldr.Remove(0, s_dlgStrBldr.Length);

                if (Speaker == SpeakerType.Hero)
                {
                    s_dlgStrBldr.Append("Dia_Gen_");
                }
                else
                {
                    s_dlgStrBldr.Append("Dia_SOTD_");
                }

                SpeechScroll.AddSoundLengthDesignator(textLen, s_dlgStrBldr, -1);

                World.Instance.SoundManager.PlayDialogue(s_dlgStrBldr.ToString(), this);
            }

            /// <summary>
            /// Hides the bubble when leaving a shot that had dialog. The shot with no NextStateName
            /// (Shot_12) ends the cutscene: it stops the ambient loop, opens the credits dialog and
            /// raises the flag that Update watches.
            /// </summary>
            public override void OnExit()
            {
                base.OnExit();

                if (m_lines != null && m_lines.Count > 0)
                {
                    s_bubble.Visible = false;
                    s_bubble.Enabled = false;
                }

                if (string.IsNullOrEmpty(NextStateName))
                {
                    World.Instance.SoundManager.Stop("Winter4Ambient", null, SoundManager.AudioStopOptions.Immediate);
                    World.Instance.GameManager.AddDialog(new DialogCredits(Screen.GetFirstController()));
                    s_bCreditsStarted = true;
                }
            }

            #endregion
        }

        /// <summary>
        /// Set when the final shot exits. Update returns to the start menu once the credits dialog
        /// has closed. Start clears the flag so a repeat viewing does not exit at once.
        /// </summary>
        private static bool s_bCreditsStarted = false;

        #endregion

        public ScreenCutsceneEnding()
        {
        }

        /// <summary>
        /// Runs during background loading. The main animation and both overlays load the same ASE
        /// file. The overlays start on animation 0, and each Shot switches them to its named
        /// animation.
        /// </summary>
        protected override void BkgdLoadWork(object sender, EventArgs e)
        {
            // setup anim
            m_anim = new CutsceneSpriteActor(new AnimStateMachine());
            m_anim.ContentSlot = TBSGameManager.CutsceneContentSlot;
            m_anim.LoadASEFile(@"Anims\CUTSCENES\Ending_Cutscene.ase");

            // For Korean culture, the logo part's texture is replaced with its Korean version.
            if (AllResources.Culture.TwoLetterISOLanguageName == "ko")
                m_anim.SpriteObject.ReplacePartTexture(m_anim.SpriteObject.FindPart("Cutscenes\\SOTS_HD_LOGO_OUTLINE"),
                                                       "Cutscenes\\SOTS_HD_LOGO_OUTLINE_ko");

            // setup weather foreground
            s_weatherForeground = new CutsceneSpriteActor();
            s_weatherForeground.ContentSlot = TBSGameManager.CutsceneContentSlot;
            s_weatherForeground.BlendEnable = false;
            s_weatherForeground.LoadASEFile(@"Anims\CUTSCENES\Ending_Cutscene.ase");
            s_weatherForeground.PlayAnim(0, true);

            // setup oblivion vfx background
            s_oblivionVFXBackground = new CutsceneSpriteActor();
            s_oblivionVFXBackground.ContentSlot = TBSGameManager.CutsceneContentSlot;
            s_oblivionVFXBackground.BlendEnable = false;
            s_oblivionVFXBackground.LoadASEFile(@"Anims\CUTSCENES\Ending_Cutscene.ase");
            s_oblivionVFXBackground.PlayAnim(0, true);

            // setup states
            // 1
            Shot s;
            // Each shot names its successor through NextStateName, forming one fixed chain from
            // Shot_1_1 to Shot_12. Shots with dialog set Looping, and input only advances Looping
            // shots.
            s = new Shot("Shot_1_1", "OblivionVFX_Shot", "Weather_all_shots_except_8_1", Shot.SpeakerType.None);
            s.BlendEnable = false;
            s.NextStateName = "Shot_1_2";
            m_anim.AnimSM.AddState("Shot_1_1", s);

            s = new Shot("Shot_1_2", "OblivionVFX_Shot", "Weather_all_shots_except_8_1", Shot.SpeakerType.Hero);
            s.BlendEnable = true;
            s.Looping = true;
            s.AddDialog(AllResources.WINTER_END_CUTSCENE_HERO_SHOGUN);
            s.AddDialog(AllResources.WINTER_END_CUTSCENE_HERO_MYLORD);
            s.NextStateName = "Shot_1_3";
            m_anim.AnimSM.AddState("Shot_1_2", s);

            s = new Shot("Shot_1_3", "OblivionVFX_Shot", "Weather_all_shots_except_8_1", Shot.SpeakerType.SOTD);
            s.BlendEnable = true;
            s.Looping = true;
            s.AddDialog(AllResources.WINTER_END_CUTSCENE_SOTD_WARLORD);
            s.NextStateName = "Shot_2_1";
            m_anim.AnimSM.AddState("Shot_1_3", s);

            // 2
            s = new Shot("Shot_2_1", "OblivionVFX_Shot", "Weather_all_shots_except_8_1", Shot.SpeakerType.SOTD);
            s.BlendEnable = false;
            s.Looping = true;
            s.AddDialog(AllResources.WINTER_END_CUTSCENE_SOTD_FREEDOM);
            s.NextStateName = "Shot_2_2";
            m_anim.AnimSM.AddState("Shot_2_1", s);

            s = new Shot("Shot_2_2", "OblivionVFX_Shot", "Weather_all_shots_except_8_1", Shot.SpeakerType.None);
            s.BlendEnable = true;
            s.AudioStartCueNameEnter = "EndScene1_head_rise";
            s.NextStateName = "Shot_2_3";
            m_anim.AnimSM.AddState("Shot_2_2", s);

            s = new Shot("Shot_2_3", "OblivionVFX_Shot", "Weather_all_shots_except_8_1", Shot.SpeakerType.SOTD);
            s.BlendEnable = true;
            s.Looping = true;
            s.AudioStartCueNameEnter = "EndScene2_trigger_swirly_sound";
            s.AddDialog(AllResources.WINTER_END_CUTSCENE_SOTD_ERAENDS);
            s.AddDialog(AllResources.WINTER_END_CUTSCENE_SOTD_GENERATIONS);
            s.NextStateName = "Shot_3_1";
            m_anim.AnimSM.AddState("Shot_2_3", s);

            // 3
            s = new Shot("Shot_3_1", "OblivionVFX_Shot", "Weather_all_shots_except_8_1", Shot.SpeakerType.SOTD);
            s.BlendEnable = false;
            s.Looping = true;
            s.AddDialog(AllResources.WINTER_END_CUTSCENE_SOTD_CUNNING);
            s.AudioStartCueNameEnter = "EndScene3_trigger_laughing";
            s.NextStateName = "Shot_5_1";
            m_anim.AnimSM.AddState("Shot_3_1", s);

            // 5
            s = new Shot("Shot_5_1", "OblivionVFX_Shot", "Weather_all_shots_except_8_1", Shot.SpeakerType.None);
            s.BlendEnable = false;
            s.NextStateName = "Shot_5_2";
            m_anim.AnimSM.AddState("Shot_5_1", s);

            s = new Shot("Shot_5_2", "OblivionVFX_Shot", "Weather_all_shots_except_8_1", Shot.SpeakerType.SOTD);
            s.BlendEnable = true;
            s.Looping = true;
            s.AddDialog(AllResources.WINTER_END_CUTSCENE_SOTD_DRAGONS_EYES);
            s.AddDialog(AllResources.WINTER_END_CUTSCENE_SOTD_ENDISNIGH);
            s.AddDialog(AllResources.WINTER_END_CUTSCENE_SOTD_ATTHEEND);
            s.AddDialog(AllResources.WINTER_END_CUTSCENE_SOTD_FAREWELL);
            s.NextStateName = "Shot_5_3";
            m_anim.AnimSM.AddState("Shot_5_2", s);

            // A null background name hides the background overlay for this shot; Shot_8_1 and
            // Shot_12 hide both overlays.
            s = new Shot("Shot_5_3", null, "Weather_all_shots_except_8_1", Shot.SpeakerType.Hero);
            s.BlendEnable = false;
            s.Looping = true;
            s.AddDialog(AllResources.WINTER_END_CUTSCENE_HERO_UM);
            s.NextStateName = "Shot_5B_1";
            m_anim.AnimSM.AddState("Shot_5_3", s);

            s = new Shot("Shot_5B_1", "OblivionVFX_Shot", "Weather_all_shots_except_8_1", Shot.SpeakerType.SOTD);
            s.BlendEnable = false;
            s.Looping = true;
            s.AddDialog(AllResources.WINTER_END_CUTSCENE_SOTD_DRAGONSEYES2);
            s.AddDialog(AllResources.WINTER_END_CUTSCENE_SOTD_OBLIVION);
            s.AddDialog(AllResources.WINTER_END_CUTSCENE_SOTD_HAHAHA);
            s.NextStateName = "Shot_5B_2";
            m_anim.AnimSM.AddState("Shot_5B_1", s);

            s = new Shot("Shot_5B_2", "OblivionVFX_Shot", "Weather_all_shots_except_8_1", Shot.SpeakerType.None);
            s.BlendEnable = true;
            s.AudioStopCueNameEnter = "EndScene3_trigger_laughing";
            s.AudioStartCueNameEnter = "EndScene4a_grab_head";
            s.NextStateName = "Shot_6_1";
            m_anim.AnimSM.AddState("Shot_5B_2", s);

            // 6
            s = new Shot("Shot_6_1", "OblivionVFX_Shot", "Weather_all_shots_except_8_1", Shot.SpeakerType.None);
            s.BlendEnable = false;
            s.NextStateName = "Shot_6_2";
            m_anim.AnimSM.AddState("Shot_6_1", s);

            s = new Shot("Shot_6_2", "OblivionVFX_Shot", "Weather_all_shots_except_8_1", Shot.SpeakerType.Hero);
            s.BlendEnable = true;
            s.Looping = true;
            s.AddDialog(AllResources.WINTER_END_CUTSCENE_HERO_SORRY);
            s.NextStateName = "Shot_6_3";
            m_anim.AnimSM.AddState("Shot_6_2", s);

            s = new Shot("Shot_6_3", "OblivionVFX_Shot", "Weather_all_shots_except_8_1", Shot.SpeakerType.None);
            s.BlendEnable = true;
            s.AudioStartCueNameEnter = "EndScene4b_burp";
            s.NextStateName = "Shot_7_1";
            m_anim.AnimSM.AddState("Shot_6_3", s);

            // 7
            s = new Shot("Shot_7_1", null, "Weather_all_shots_except_8_1", Shot.SpeakerType.None);
            s.BlendEnable = false;
            s.NextStateName = "Shot_7_2";
            m_anim.AnimSM.AddState("Shot_7_1", s);

            s = new Shot("Shot_7_2", null, "Weather_all_shots_except_8_1", Shot.SpeakerType.None);
            s.BlendEnable = true;
            s.NextStateName = "Shot_8_1";
            m_anim.AnimSM.AddState("Shot_7_2", s);

            // 8
            s = new Shot("Shot_8_1", null, null, Shot.SpeakerType.None);
            s.BlendEnable = false;
            s.NextStateName = "Shot_9_1";
            m_anim.AnimSM.AddState("Shot_8_1", s);

            // 9
            s = new Shot("Shot_9_1", "OblivionVFX_Shot", "Weather_all_shots_except_8_1", Shot.SpeakerType.None);
            s.BlendEnable = false;
            s.NextStateName = "Shot_9_2";
            m_anim.AnimSM.AddState("Shot_9_1", s);

            s = new Shot("Shot_9_2", "OblivionVFX_Shot", "Weather_all_shots_except_8_1", Shot.SpeakerType.None);
            s.BlendEnable = false;
            s.NextStateName = "Shot_10_1";
            m_anim.AnimSM.AddState("Shot_9_2", s);

            s = new Shot("Shot_10_1", "OblivionVFX_Shot", "Weather_all_shots_except_8_1", Shot.SpeakerType.None);
            s.BlendEnable = false;
            s.NextStateName = "Shot_10_2";
            m_anim.AnimSM.AddState("Shot_10_1", s);

            s = new Shot("Shot_10_2", "OblivionVFX_Shot", "Weather_all_shots_except_8_1", Shot.SpeakerType.None);
            s.BlendEnable = false;
            s.NextStateName = "Shot_11_1";
            m_anim.AnimSM.AddState("Shot_10_2", s);

            s = new Shot("Shot_11_1", "OblivionVFX_Shot", "Weather_all_shots_except_8_1", Shot.SpeakerType.None);
            s.BlendEnable = false;
            s.NextStateName = "Shot_11_2";
            m_anim.AnimSM.AddState("Shot_11_1", s);

            // 11
            s = new Shot("Shot_11_2", "OblivionVFX_Shot", "Weather_all_shots_except_8_1", Shot.SpeakerType.Hero);
            s.BlendEnable = false;
            s.Looping = true;
            // This line is shown without a dialogue sound.
            s.DisableDialogSound = true;
            s.AddDialog(AllResources.WINTER_END_CUTSCENE_HERO_BOOM);
            s.NextStateName = "Shot_12";
            m_anim.AnimSM.AddState("Shot_11_2", s);

            // 12
            s = new Shot("Shot_12", null, null, Shot.SpeakerType.None);
            s.BlendEnable = false;
            s.AudioStopCueNameEnter = "EndScene4b_burp";
            s.AudioStartCueNameEnter = "EndScene5_title_stinger";
            m_anim.AnimSM.AddState("Shot_12", s);

            // initialize dialog text
            s_bubbleTargetDummy = new Actor();
            // The bubble is created here but is only added to the world in BkgdLoadCompleted.
            s_bubble = new SpeechBubbleActor(s_bubbleTargetDummy, null, false);
        }

        /// <summary>
        /// Finishes setup once loading is done. All four face buttons share one handler, and the
        /// same four are removed in Stop. The first shot is entered only here, after every state
        /// has been registered.
        /// </summary>
        protected override void BkgdLoadCompleted(object sender, EventArgs e)
        {
            // add key handler for dialog
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.A, OnDialogButton, this);
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.B, OnDialogButton, this);
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.X, OnDialogButton, this);
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.Y, OnDialogButton, this);

            // base
            base.BkgdLoadCompleted(sender, e);

            // play music
            World.Instance.SoundManager.PlayMusic("Winter4Ambient", null);
            World.Instance.SoundManager.PlayMusic("Outro", this);
            // Sets the sound manager's "Ambient" global variable to 1 while both music cues play.
            World.Instance.SoundManager.SetGlobalVariable("Ambient", 1);

            // anim setup
            m_anim.AnimSM.GoToState("Shot_1_1");

            // dialog setup
            World.Instance.Add(s_bubble, "UI");
            // Hidden until a Shot with dialog shows its first line.
            s_bubble.Visible = false;
            s_bubble.Enabled = false;
        }

        /// <summary>
        /// Does nothing while the loading display is active. The overlays are not in the world, so
        /// they are positioned, sized and updated here each frame.
        /// </summary>
        public override void Update(GameTime aTime)
        {
            if (LoadingDisplay.Instance.IsActive)
                return;

            base.Update(aTime);

            // special overlay (foreground) has same location as main character
            // background animation is located based on key sprite part
            if (s_oblivionVFXBackground != null)
            {
                // The background overlay follows part index 148 of the main animation, or sits at
                // the origin if that part is null.
                SpritePart sp = m_anim.SpriteObject.Parts[148];
                s_oblivionVFXBackground.Position = sp != null ? sp.Position : Vector2.Zero;
                s_oblivionVFXBackground.Size = m_anim.Size;
                s_oblivionVFXBackground.Update(aTime);
            }

            if (s_weatherForeground != null)
            {
                // Only the size is set for the foreground overlay; its position is never changed
                // here.
                s_weatherForeground.Size = m_anim.Size;
                s_weatherForeground.Update(aTime);
            }

            // After the last shot, the flag is set. Once no DialogCredits remains, the "StartMenu"
            // message is broadcast. This check runs on every update until the screen stops.
            if (s_bCreditsStarted &&
                !World.Instance.GameManager.HasDialog(typeof (DialogCredits)))
            {
                Switchboard.Instance.Broadcast(new Message("StartMenu"));
            }
        }

        public override void Start()
        {
            base.Start();

            s_bCreditsStarted = false;
        }

        /// <summary>
        /// Undoes BkgdLoadCompleted and BkgdLoadWork: it removes the four button handlers, stops
        /// both music cues, removes the bubble from the world and nulls every static actor. After
        /// this, Update and Render skip the overlays through their null checks.
        /// </summary>
        public override void Stop()
        {
            base.Stop();

            // remove key handler for dialog
            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.A, OnDialogButton, this);
            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.B, OnDialogButton, this);
            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.X, OnDialogButton, this);
            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.Y, OnDialogButton, this);

            World.Instance.SoundManager.Stop("Winter4Ambient", this, SoundManager.AudioStopOptions.Immediate);
            World.Instance.SoundManager.Stop("Outro", this, SoundManager.AudioStopOptions.Immediate);

            // remove stuff added in worldspace
            World.Instance.Remove(s_bubble);
            s_bubble = null;
            s_bubbleTargetDummy = null;

            // remove overlay
            s_weatherForeground = null;
            s_oblivionVFXBackground = null;
        }

        /// <summary>
        /// Any face button advances the current shot, but only when that shot is Looping; other
        /// shots ignore the buttons.
        /// </summary>
        private void OnDialogButton(object o, InputManager.GamePadButton b, int controllerIndex)
        {
            Shot s = m_anim.AnimSM.GetCurrentState() as Shot;
            if (s != null)
            {
                if (s.Looping)
                    s.Advance();
            }
        }

        /// <summary>
        /// Space advances a Looping shot that has dialog and is then used up. In every other case
        /// the key goes on to the base handler.
        /// </summary>
        protected override void OnKey(object o, Keys k)
        {
            if (k == Keys.Space)
            {
                Shot s = m_anim.AnimSM.GetCurrentState() as Shot;
                if (s != null)
                {
                    if (s.Looping)
                    {
                        if (s.Advance())
                            return;
                    }
                }
            }

            base.OnKey(o, k);
        }

        /// <summary>
        /// The background is drawn before the main animation and the foreground after it, so the
        /// scene is layered between the two overlays.
        /// </summary>
        public override void Render(Camera aCamera, GraphicsDevice aDevice)
        {
            if (LoadingDisplay.Instance.IsActive)
                return;

            if (s_oblivionVFXBackground != null && s_oblivionVFXBackground.Visible)
                s_oblivionVFXBackground.Render(aCamera, aDevice);

            base.Render(aCamera, aDevice);

            if (s_weatherForeground != null && s_weatherForeground.Visible)
                s_weatherForeground.Render(aCamera, aDevice);
        }

        /// <summary>
        /// A left double-click advances a Looping shot with dialog and returns true to mark it
        /// handled. Other buttons and shots without dialog return false.
        /// </summary>
        public override bool MouseDoubleClickEvent(Vector2 screenCoordinates, InputManager.MouseButton button)
        {
            if (button != InputManager.MouseButton.Left)
                return false;

            Shot s = m_anim.AnimSM.GetCurrentState() as Shot;
            if (s != null)
            {
                if (s.Looping)
                {
                    if (s.Advance())
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A touch acts as a left double-click at the same coordinates.
        /// </summary>
        public override bool TouchDownEvent(int id, Vector2 screenCoordinates)
        {
            return MouseDoubleClickEvent(screenCoordinates, InputManager.MouseButton.Left);
        }
    }
}
