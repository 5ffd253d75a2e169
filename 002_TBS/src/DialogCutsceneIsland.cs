/*
 * Plays an ending cutscene as a dialog. Start fades the music and begins a background load,
 * BkgdLoadWork builds the sprite actor and a chain of Shot animation states, and BkgdLoadCompleted
 * binds input, starts the audio and enters the first shot. Each Shot can carry dialog lines, which
 * appear one at a time in a single static speech bubble aimed at a dummy actor that follows the
 * speaker's sprite part. Input, or the bubble finishing its timed display, calls Shot.Advance to
 * step through the lines and then on to NextStateName. Leaving the shot with no successor opens
 * the credits, and Update marks the dialog done once the credits dialog has closed.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.UI;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using AngelXNA.Input;
using TBS.Properties;
using TBS.ScriptCommands;

#endregion

namespace TBS
{
    public class DialogCutsceneIsland : Dialog
    {
        /// <summary>
        /// The world's per-frame Update on this actor does nothing, so only the owning dialog
        /// drives it, through RealUpdate. That only happens after loading has finished and while
        /// the dialog is enabled.
        /// </summary>
        private class DialogCutsceneSpriteActor : CutsceneSpriteActor
        {
            public DialogCutsceneSpriteActor()
                : base(new AnimStateMachine())
            {
            }

            public void RealUpdate(GameTime aTime)
            {
                base.Update(aTime);
            }

            public override void Update(GameTime aTime)
            {
                //	override to do nothing
            }
        }

        /// <summary>
        /// One camera shot of the cutscene. The name passed to the base constructor is the
        /// animation to play. Lines added with AddDialog are shown in order, and the shot moves to
        /// NextStateName once the last line has been advanced past.
        /// </summary>
        private class Shot : AnimState_PlayCustom
        {
            /// <summary>
            /// Selects which sprite part the bubble points at and which dialogue sound prefix is
            /// used. None plays no voice sound.
            /// </summary>
            public enum SpeakerType
            {
                None,
                Hero,
                SOTD
            }

            /// <summary>
            /// Stays null until the first AddDialog. Advance uses null to report that this shot has
            /// no dialog for a press to act on.
            /// </summary>
            private List<string> m_lines;
            /// <summary>
            /// Index of the line currently shown. It is reset to 0 on every entry, so re-entering a
            /// shot replays its lines from the start.
            /// </summary>
            private int m_curLine;
            /// <summary>
            /// False while the current line is waiting to be put in the bubble. Advance ignores
            /// presses during that gap.
            /// </summary>
            private bool m_bTextStarted;
            public bool DisableDialogSound;
            /// <summary>
            /// Shared by all shots to build sound cue names. It is emptied before each use.
            /// </summary>
            private static StringBuilder s_dlgStrBldr = new StringBuilder();
            public string AudioStartCueNameEnter;
            public string AudioStopCueNameEnter;
            public SpeakerType Speaker;

            public Shot(string name, SpeakerType s)
                : base(name)
            {
                Speaker = s;
            }

            /// <summary>
            /// The list is created on first use, so shots without dialog never allocate it.
            /// </summary>
            public void AddDialog(string s)
            {
                if (m_lines == null)
                {
                    m_lines = new List<string>();
                }

                m_lines.Add(s);
            }

            /// <summary>
            /// Hides the bubble on entry so the previous shot's text isn't shown during the delay
            /// before this shot's first line.
            /// </summary>
            public override void OnEnter()
            {
                base.OnEnter();

                bool bExtraLogic = false;

                if (!bExtraLogic)
                {
                    if (!string.IsNullOrEmpty(AudioStopCueNameEnter))
                    {
                        World.Instance.SoundManager.Stop(AudioStopCueNameEnter, null, SoundManager.AudioStopOptions.Immediate);
                    }

                    if (!string.IsNullOrEmpty(AudioStartCueNameEnter))
                    {
                        World.Instance.SoundManager.PlayMusic(AudioStartCueNameEnter, null);
                    }
                }

                m_curLine = 0;
                m_bTextStarted = false;
                DialogCutsceneIsland.s_bubble.Visible = false;
                DialogCutsceneIsland.s_bubble.Enabled = false;
            }

            /// <summary>
            /// Returns whether this shot has dialog at all. If a line is on screen, it either moves
            /// to the next line or, on the last line, switches the owner to NextStateName. Clearing
            /// m_bTextStarted makes OnUpdate show the next line. Example: with one line,
            /// m_curLine+1 = 1 &gt;= Count 1, so the first advance after the text appears leaves
            /// the shot. A press during the delay returns true without changing anything, so
            /// callers treat it as consumed.
            /// </summary>
            public bool Advance()
            {
                if (m_lines != null
                    && m_bTextStarted)
                {
                    if (m_curLine+1 >= m_lines.Count)
                    {
                        m_owner.GoToState(NextStateName);
                    }
                    else
                    {
                        ++m_curLine;
                        m_bTextStarted = false;
                    }
                    return true;
                }
                else
                {
                    return (m_lines != null);
                }
            }

            public override void OnUpdate(float dt)
            {
                base.OnUpdate(dt);

                // The first line appears once the state has run past 0.15 seconds. m_stateTime
                // keeps counting from entry, so each later line appears on the update right after
                // Advance.
                if (!m_bTextStarted
                    && m_stateTime > 0.15f
                    && m_lines != null
                    && m_lines.Count > 0)
                {
                    m_bTextStarted = true;
                    SetupText();
                }

                if (m_bTextStarted)
                {
                    // Re-aims the bubble every frame, because the animation moves the speaker's
                    // part.
                    UpdateDummy();
                }

                // A bubble that has run its timed duration advances the shot as if the player had
                // pressed. On a shot without lines, Advance does nothing.
                if (DialogCutsceneIsland.s_bubble.IsComplete)
                {
                    Advance();
                }
            }

            /// <summary>
            /// The text is set before Duration, because the duration is computed from the text
            /// length. UpdateDummy runs before AddedToWorld so the bubble is laid out at the
            /// speaker's current position.
            /// </summary>
            private void SetupText()
            {
                DialogCutsceneIsland.s_bubble.Text = m_lines[m_curLine];
                UpdateDummy();
                DialogCutsceneIsland.s_bubble.Duration = SpeechBubbleActor.CalcDuration(DialogCutsceneIsland.s_bubble.Text.Length, true);
                //	make it look like the user added the island actor the the world,
                //	ask it to update, go visible after that so that no stone age text
                //	shows in the bubble for the 1st frame.
                DialogCutsceneIsland.s_bubble.AddedToWorld();
                if (!DisableDialogSound)
                {
                    PlaySound(m_lines[m_curLine].Length);
                }
            }

            private void UpdateDummy()
            {
                SpritePart part = GetTalkSpritePart();

                if (part != null)
                {
                    DialogCutsceneIsland.s_bubbleTargetDummy.Position = part.Position;
                    // A negative X scale means the part is mirrored, so the tail is flipped to
                    // match.
                    DialogCutsceneIsland.s_bubble.FlipTailX = (part.Scale.X < 0f) ? true : false;
                }
            }

            /// <summary>
            /// Returns null when the current dialog is not this cutscene, and UpdateDummy then
            /// leaves the bubble where it was. Hero uses one fixed part index; every other speaker
            /// type uses the other.
            /// </summary>
            private SpritePart GetTalkSpritePart()
            {
                DialogCutsceneIsland scene = World.Instance.GameManager.GetCurrentDialog() as DialogCutsceneIsland;
                if (scene == null)
                {
                    return null;
                }
                else if (Speaker == SpeakerType.Hero)
                {
                    return scene.Anim.SpriteObject.Parts[225];    //  embedded part
                }
                else
                {
                    return scene.Anim.SpriteObject.Parts[62];     //  embedded part
                }
            }

            /// <summary>
            /// Builds the cue name from a per-speaker prefix. AddSoundLengthDesignator then appends
            /// a suffix based on the text length, and the cue is played with this shot as its
            /// owner.
            /// </summary>
            private void PlaySound(int textLen)
            {
                if (Speaker == SpeakerType.None)
                {
                    return;
                }

                s_dlgStrBldr.Remove(0, s_dlgStrBldr.Length);

                if (Speaker == SpeakerType.Hero)
                {
                    s_dlgStrBldr.Append("Dia_YokoLady_");
                }
                else
                {
                    s_dlgStrBldr.Append("Dia_Gen_");
                }

                SpeechScroll.AddSoundLengthDesignator(textLen, s_dlgStrBldr, -1);
                World.Instance.SoundManager.PlayDialogue(s_dlgStrBldr.ToString(), this);
            }

            /// <summary>
            /// The bubble is hidden only when this shot had lines; shots without dialog leave it as
            /// OnEnter set it.
            /// </summary>
            public override void OnExit()
            {
                base.OnExit();

                //	if this was the last w/ dialog, hide the bubble so it doesn't stay
                //	on the screen forever
                if (m_lines != null
                    && m_lines.Count > 0)
                {
                    DialogCutsceneIsland.s_bubble.Visible = false;
                    DialogCutsceneIsland.s_bubble.Enabled = false;
                }

                // stop ambient and start the credits
                //
                if (string.IsNullOrEmpty(NextStateName))
                {
                    // In the chain built by BkgdLoadWork, only the final shot has no
                    // NextStateName, so only leaving it stops the ambient cue and queues the
                    // credits. The static flag lets Update notice when the credits have closed.
                    World.Instance.SoundManager.Stop("Winter4Ambient", null, SoundManager.AudioStopOptions.Immediate);
                    World.Instance.GameManager.AddDialog(new DialogCredits(Screen.GetFirstController()));

                    // termination point: once the credits are gone, the dialog is done
                    //
                    DialogCutsceneIsland.s_bCreditsStarted = true;
                }
            }
        }	//	end class Shot

        // private members
        //
        private DialogCutsceneSpriteActor m_anim;
        /// <summary>
        /// Static so that the nested Shot instances can reach it without a dialog reference. It is
        /// created in BkgdLoadWork and nulled in Stop. Render and the Shot methods use it without
        /// null checks, so they rely on being called between those two points.
        /// </summary>
        private static SpeechBubbleActor s_bubble;
        /// <summary>
        /// Invisible actor that the bubble targets. UpdateDummy moves it onto the speaking sprite
        /// part.
        /// </summary>
        private static Actor s_bubbleTargetDummy;
        /// <summary>
        /// Set when the final shot exits and reset in Start, because a static outlives the previous
        /// cutscene instance.
        /// </summary>
        private static bool s_bCreditsStarted;
        /// <summary>
        /// Reported by IsDone. It becomes true either when the credits close or when Clear is
        /// called.
        /// </summary>
        private bool m_bDone;

        // public members
        //
        public CutsceneSpriteActor Anim { get { return m_anim; } }
        
        public override bool IsDone() { return m_bDone; }

        /// <summary>
        /// DialogSkipCutscene calls this to end the cutscene at once by marking it done.
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            m_bDone = true;
        }

        public DialogCutsceneIsland()
        {

        }

        /// <summary>
        /// Fades the music from its current volume to 0 over 0.3 seconds, hooks the load handlers,
        /// then starts the load. The content is not ready until BkgdLoadCompleted runs, which is
        /// why Update and Render return early while the loading display is active.
        /// </summary>
        public override void Start()
        {
            base.Start();

            float prevVol = World.Instance.SoundManager.GetVolume("Music");
            World.Instance.SoundManager.FadeVolume("Music", prevVol, 0f, 0.3f);

            TBSGameManager.SetLoadingText();

            LoadingDisplay.Instance.ClearDisplay = true;
            LoadingDisplay.Instance.BackgroundImageName = null;
            LoadingDisplay.Instance.DoLoad += new LoadingDisplay.DoLoadEventHandler(BkgdLoadWork);
            LoadingDisplay.Instance.OnLoadCompleted += new LoadingDisplay.LoadCompletedEventHandler(BkgdLoadCompleted);
            LoadingDisplay.Instance.StartLoad();

            s_bCreditsStarted = false;

            m_bDone = false;
        }

        /// <summary>
        /// Runs as the loading work. It creates the actor in the cutscene content slot, loads the
        /// animation file, swaps the logo texture when the culture is Korean ("ko"), and registers
        /// every shot with its successor.
        /// </summary>
        protected void BkgdLoadWork(object sender, EventArgs e)
        {
            m_anim = new DialogCutsceneIsland.DialogCutsceneSpriteActor();
            m_anim.ContentSlot = TBSGameManager.CutsceneContentSlot;

            m_anim.LoadASEFile("Anims\\CUTSCENES\\ForgottenIsle_EndingCutscene.ase", true);

            if (AllResources.Culture.TwoLetterISOLanguageName == "ko")
            {
                m_anim.SpriteObject.ReplacePartTexture(
                    m_anim.SpriteObject.FindPart("Cutscenes\\SOTS_HD_LOGO_OUTLINE"),
                    "Cutscenes\\SOTS_HD_LOGO_OUTLINE_ko");
            }

            /////////////////////////////////////////////
            //  Setup anim states

            //  shot:  they rush toward each other
            Shot s = new Shot("Clashed", Shot.SpeakerType.None);
            s.BlendEnable = false; // jump to playing anim
            s.NextStateName = "Shot_3";
            // State keys skip Shot_2. Because shots link to each other by NextStateName, the gap
            // has no effect.
            m_anim.AnimSM.AddState("Shot_1", s);

            s = new Shot("IntoYokoPressed", Shot.SpeakerType.None);
            s.BlendEnable = false; // jump to playing anim
            s.NextStateName = "Shot_4";
            m_anim.AnimSM.AddState("Shot_3", s);

            // Shots with dialog loop and blend, so the animation keeps playing until the player or
            // the bubble timer advances past the line. The input handlers advance only looping
            // shots.
            s = new Shot("YokoPressedAkamotoTalk", Shot.SpeakerType.SOTD);
            s.BlendEnable = true;
            s.Looping = true;
            s.NextStateName = "Shot_5";
            s.AddDialog(AllResources.ISLAND_4_END_AKAMOTO_SORRY);
            m_anim.AnimSM.AddState("Shot_4", s);

            s = new Shot("YokoPressedTalk", Shot.SpeakerType.Hero);
            s.BlendEnable = true;
            s.Looping = true;
            s.NextStateName = "Shot_6";
            s.AddDialog(AllResources.ISLAND_4_END_HERO_BANTER);
            m_anim.AnimSM.AddState("Shot_5", s);

            s = new Shot("IntoAkamotoPressed", Shot.SpeakerType.None);
            s.BlendEnable = false; // jump to playing anim
            s.NextStateName = "Shot_7";
            m_anim.AnimSM.AddState("Shot_6", s);

            s = new Shot("AkamotoPressedTalk", Shot.SpeakerType.SOTD);
            s.BlendEnable = true;
            s.Looping = true;
            s.NextStateName = "Shot_8";
            s.AddDialog(AllResources.ISLAND_4_END_AKAMOTO_WIFE);
            m_anim.AnimSM.AddState("Shot_7", s);

            s = new Shot("AkamotoPressedtoYokoPressed", Shot.SpeakerType.None);
            s.BlendEnable = false;
            s.NextStateName = "Shot_9";
            m_anim.AnimSM.AddState("Shot_8", s);

            s = new Shot("YokoPressedAkamotoTalk", Shot.SpeakerType.SOTD);
            s.BlendEnable = true;
            s.Looping = true;
            s.NextStateName = "Shot_10";
            s.AddDialog(AllResources.ISLAND_4_END_AKAMOTO_LOVE);
            m_anim.AnimSM.AddState("Shot_9", s);

            s = new Shot("YokoPressedAkamotoTalk", Shot.SpeakerType.SOTD);
            s.BlendEnable = true;
            s.Looping = true;
            s.NextStateName = "Shot_11";
            s.AddDialog(AllResources.ISLAND_4_END_AKAMOTO_MEAN);
            m_anim.AnimSM.AddState("Shot_10", s);

            s = new Shot("YokoPressedTalk", Shot.SpeakerType.Hero);
            s.BlendEnable = true;
            s.Looping = true;
            s.NextStateName = "Shot_12";
            s.AddDialog(AllResources.ISLAND_4_END_HERO_IDIOT);
            m_anim.AnimSM.AddState("Shot_11", s);

            s = new Shot("YokoPressedTalk", Shot.SpeakerType.Hero);
            s.BlendEnable = true;
            s.Looping = true;
            s.NextStateName = "Shot_13";
            s.AddDialog(AllResources.ISLAND_4_END_HERO_BATTLEFIELD);
            m_anim.AnimSM.AddState("Shot_12", s);

            s = new Shot("IntoRealization", Shot.SpeakerType.None);
            s.BlendEnable = false; // jump to playing anim
            s.NextStateName = "Shot_14";
            m_anim.AnimSM.AddState("Shot_13", s);

            s = new Shot("IntoKiss", Shot.SpeakerType.None);
            s.BlendEnable = false; // jump to playing anim
            s.NextStateName = "Shot_15";
            m_anim.AnimSM.AddState("Shot_14", s);

            s = new Shot("FirstKiss", Shot.SpeakerType.None);
            s.BlendEnable = false; // jump to playing anim
            s.NextStateName = "Shot_16";
            m_anim.AnimSM.AddState("Shot_15", s);

            //  end point.  has no next state, so leaving it starts the credits
            s = new Shot("TakeHat_End", Shot.SpeakerType.None);
            s.BlendEnable = false;
            m_anim.AnimSM.AddState("Shot_16", s);

            /////////////////////////////////////////////
            //  UI

            DialogCutsceneIsland.s_bubbleTargetDummy = new Actor();

            // The bubble is created here rather than in the constructor, so each load builds a
            // fresh bubble and target.
            DialogCutsceneIsland.s_bubble = new SpeechBubbleActor(s_bubbleTargetDummy, null, false);
        }

        /// <summary>
        /// Runs after loading. It stops all sound, restores the music volume that Start faded to
        /// zero from the options setting, resets the camera and binds input. It then starts the
        /// ambient and outro cues and enters the first shot. The actor and bubble are added to the
        /// UI layer, with the bubble hidden until a Shot shows text.
        /// </summary>
        protected void BkgdLoadCompleted(object sender, EventArgs e)
        {
            base.Start();

            World.Instance.SoundManager.StopAll(SoundManager.AudioStopOptions.Immediate);
            World.Instance.SoundManager.SetVolume("Music", TBSOptionsLocalDevice.Instance.MusicVolume);

            World.Instance.Camera.Position = new Vector3(0.0f, 0.0f, 50.0f);

            // Start, Back, Escape and Enter open the skip dialog. Space tries to advance first,
            // and the A, B, X and Y buttons only advance.
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.Start, this.OnButton, this);
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.Back, this.OnButton, this);
            InputManager.Instance.AssignOnKeyDownDelegate(Keys.Space, this.OnKey, this);
            InputManager.Instance.AssignOnKeyDownDelegate(Keys.Escape, this.OnKey, this);
            InputManager.Instance.AssignOnKeyDownDelegate(Keys.Enter, this.OnKey, this);
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.A, this.OnDialogButton, this);
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.B, this.OnDialogButton, this);
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.X, this.OnDialogButton, this);
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.Y, this.OnDialogButton, this);

            World.Instance.SoundManager.PlayMusic("Winter4Ambient", null);
            World.Instance.SoundManager.PlayMusic("Outro", this);
            World.Instance.SoundManager.SetGlobalVariable("Ambient", 1.0f);

            // Entering Shot_1 before adding the actor means it never appears without a state.
            m_anim.AnimSM.GoToState("Shot_1");
            World.Instance.Add(m_anim, "UI");
            World.Instance.Add(DialogCutsceneIsland.s_bubble, "UI");
            DialogCutsceneIsland.s_bubble.Visible = false;
            DialogCutsceneIsland.s_bubble.Enabled = false;
        }

        /// <summary>
        /// Drives the sprite actor by hand through RealUpdate, then syncs the game camera from the
        /// sprite's camera. When the credits were started and no credits dialog remains, it marks
        /// the dialog done.
        /// </summary>
        public override void Update(GameTime aTime)
        {
            if (LoadingDisplay.Instance.IsActive)	//	background thread still doing work
            {
                return;
            }
            
            base.Update(aTime);

            if (m_anim == null
                || m_anim.SpriteObject == null
                || !Enabled)
            {
                return;
            }

            m_anim.RealUpdate(aTime);
            if (this.m_anim != null
                && this.m_anim.SpriteObject != null
                && this.m_anim.SpriteObject.Camera != null)
            {
                this.m_anim.SpriteObject.Camera.UpdateGameCamera();
            }

            //	credits end
            if (s_bCreditsStarted)
            {
                if (!World.Instance.GameManager.HasDialog(typeof(DialogCredits)))
                {
                    m_bDone = true;
                }
            }
        }

        /// <summary>
        /// Aborts a load that is still running, unbinds every input delegate, stops this dialog's
        /// cues, removes the actor and bubble from the world, clears the statics, resets the camera
        /// and unloads the cutscene content slot.
        /// </summary>
        public override void Stop()
        {
            base.Stop();

            //	in case the background thread was still working
            if (LoadingDisplay.Instance.IsActive)
            {
                LoadingDisplay.Instance.AbortLoad();
            }

            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.Start, this.OnButton, this);
            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.Back, this.OnButton, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(Keys.Space, this.OnKey, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(Keys.Escape, this.OnKey, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(Keys.Enter, this.OnKey, this);

            base.Stop();

            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.A, this.OnDialogButton, this);
            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.B, this.OnDialogButton, this);
            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.X, this.OnDialogButton, this);
            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.Y, this.OnDialogButton, this);

            World.Instance.SoundManager.Stop("Winter4Ambient", this, SoundManager.AudioStopOptions.Immediate);
            World.Instance.SoundManager.Stop("Outro", this, SoundManager.AudioStopOptions.Immediate);

            World.Instance.Remove(m_anim);
            World.Instance.Remove(s_bubble);

            // Clearing the statics releases the bubble and its target. The next run recreates them
            // in BkgdLoadWork.
            m_anim = null;
            s_bubble = null;
            s_bubbleTargetDummy = null;

            World.Instance.Camera.Position = new Vector3(0.0f, 0.0f, 50.0f);

            // Releases the content loaded into the slot that BkgdLoadWork assigned.
            World.Instance.UnloadContentSlot(TBSGameManager.CutsceneContentSlot);
        }

        /// <summary>
        /// Face buttons only advance a looping shot and never open the skip dialog.
        /// </summary>
        private void OnDialogButton(object o, InputManager.GamePadButton b, int controllerIndex)
        {
            Shot cur = m_anim.AnimSM.GetCurrentState() as Shot;
            if (cur != null
                && cur.Looping)
            {
                cur.Advance();
            }
        }

        /// <summary>
        /// Ignored while the dialog is disabled; otherwise it shows the shared skip dialog.
        /// </summary>
        protected virtual void OnButton(object o, InputManager.GamePadButton b, int controllerIndex)
        {
            if (!Enabled)
            {
                return;	//	got it twice
            }

            World.Instance.GameManager.AddDialog(ScreenCutscene.s_skipDlg);
        }

        protected void OnKey(object o, Keys k)
        {
            if (!Enabled)
            {
                return;	//	got it twice
            }

            // Escape and Enter always open the skip dialog. Space opens it only when the current
            // shot isn't looping or has no dialog. Because Advance returns true during the text
            // delay, pressing Space then does not skip.
            if (k != Keys.Space)
            {
                World.Instance.GameManager.AddDialog(ScreenCutscene.s_skipDlg);
            }
            else
            {
                Shot cur = m_anim.AnimSM.GetCurrentState() as Shot;
                if (cur != null
                    && cur.Looping)
                {
                    if (cur.Advance())
                    {
                        return;
                    }
                }
                World.Instance.GameManager.AddDialog(ScreenCutscene.s_skipDlg);
            }
        }

        public override void Render(Camera aCamera, GraphicsDevice aDevice)
        {
            if (LoadingDisplay.Instance.IsActive)
            {
                return;
            }

            if (DialogCutsceneIsland.s_bubble.Visible)
            {
                DialogCutsceneIsland.s_bubble.Render(aCamera, aDevice);
            }
        }

        /// <summary>
        /// Only a left double-click advances. The result is true only when a looping shot with
        /// dialog took the click.
        /// </summary>
        public override bool MouseDoubleClickEvent(Vector2 screenCoordinates, InputManager.MouseButton button)
        {
            if (button != InputManager.MouseButton.Left)
            {
                return false;
            }

            Shot cur = m_anim.AnimSM.GetCurrentState() as Shot;
            return (cur != null
                    && cur.Looping
                    && cur.Advance()
                    );
        }

        /// <summary>
        /// Right-click opens the skip dialog while enabled; other buttons go to the base handler.
        /// </summary>
        public override bool MouseDownEvent(Vector2 screenCoordinates, InputManager.MouseButton button)
        {
            if (Enabled && button == InputManager.MouseButton.Right)
            {
                World.Instance.GameManager.AddDialog(ScreenCutscene.s_skipDlg);
                return true;
            }
            else
            {
                return base.MouseDownEvent(screenCoordinates, button);
            }
        }

        /// <summary>
        /// A single touch is handled like a left double-click, so a tap advances the dialog.
        /// </summary>
        public override bool TouchDownEvent(int id, Vector2 screenCoordinates)
        {
            return this.MouseDoubleClickEvent(screenCoordinates, InputManager.MouseButton.Left);
        }
    }
}
