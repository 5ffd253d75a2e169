/*
 * Shows a speech bubble over an actor, makes that actor play its talk animation and a dialogue
 * sound, and can hold a script until the player dismisses it. Enter finds the actor, starts the
 * talk animation, adds a SpeechBubbleActor to the "UI" layer and starts either an explicit sound
 * cue or one picked from the text length. Update watches that cue and stops the talk animation
 * when it ends. IsComplete waits on the bubble actor's IsComplete flag only for blocking types,
 * and the input handlers set that flag. Input handlers are hooked up in Enter and unhooked in Exit
 * only for SCRIPTBLOCKING, so Exit must follow Enter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Input;
using AngelXNA.Infrastructure;
using Microsoft.Xna.Framework;

namespace TBS
{
    namespace ScriptCommands
    {
        public class SpeechBubble : Command,
            ITouchListener, IMouseListener
        {
            /// <summary>
            /// SCRIPTBLOCKING_IGNOREINPUT blocks the script like SCRIPTBLOCKING but registers no
            /// input handlers, so the script goes on only once the bubble actor marks itself
            /// complete.
            /// </summary>
            public enum BubbleType
            {
                SCRIPTBLOCKING,         //  User prompted and presses to dismiss and continue
                SCRIPTBLOCKING_IGNOREINPUT,
                NONBLOCKING,            //  Bubbles don't block scripts from continuing
                /// <summary>
                /// ENVIRO_HINT counts as non-blocking, because the constructors treat only the two
                /// SCRIPTBLOCKING values as blocking.
                /// </summary>
                ENVIRO_HINT
            }

            /// <summary>
            /// Set by the name constructors, or overwritten in Enter from the find delegate's
            /// result; StopAnim looks the actor up again by this name.
            /// </summary>
            String m_actorName;
            String m_text;
            /// <summary>
            /// When set, this delegate wins over the name; the constructors that take it leave
            /// m_actorName null, so if it returns null on the first Enter, no actor is found and no
            /// bubble is made.
            /// </summary>
            Util.FindActor m_findFunc = null;
            BubbleType m_bubbleType = BubbleType.SCRIPTBLOCKING;
            bool m_blocksScript = true;
            bool m_bPlaySound = true;
            String m_soundCue = null;
            /// <summary>
            /// Non-null only while a cue started successfully; Update polls it to detect the end of
            /// playback and Exit uses it to stop the sound.
            /// </summary>
            String m_playingSoundCue = null;
            /// <summary>
            /// Applied only to actors that are not a Unit but are a SpriteActor; StopAnim does not
            /// undo it.
            /// </summary>
            String m_customTalkAnim = null;
            bool m_bPreferInverted = false;

            SpeechBubbleActor m_speechBubbleActor = null;

            public SpeechBubble(String actor, String text) : this(actor, text, BubbleType.SCRIPTBLOCKING) { }

            public SpeechBubble(Util.FindActor findFunc, String text) : this(findFunc, text, BubbleType.SCRIPTBLOCKING) { }
            public SpeechBubble(Util.FindActor findFunc, String text, BubbleType type) : this(findFunc, text, type, true, null) { }
            public SpeechBubble(Util.FindActor findFunc, String text, BubbleType type, bool playSound) : this(findFunc, text, type, playSound, null) { }
            public SpeechBubble(Util.FindActor findFunc, String text, BubbleType type, bool playSound, String customSoundCue) : this(findFunc, text, type, playSound, customSoundCue, false) { }
            /// <summary>
            /// The actor name is not known yet here; Enter resolves it through findFunc.
            /// </summary>
            public SpeechBubble(Util.FindActor findFunc, String text, BubbleType type, bool playSound, String customSoundCue, bool preferInverted)
            {
                m_findFunc = findFunc;
                m_text = text;
                // Example: SCRIPTBLOCKING_IGNOREINPUT gives true, while NONBLOCKING and
                // ENVIRO_HINT give false.
                m_blocksScript = (type == BubbleType.SCRIPTBLOCKING) || (type == BubbleType.SCRIPTBLOCKING_IGNOREINPUT);
                m_bubbleType = type;
                m_bPlaySound = playSound;
                m_soundCue = customSoundCue;
                m_bPreferInverted = preferInverted;
            }

            public SpeechBubble(String actor, String text, BubbleType type) : this(actor, text, type, true, null) { }
            public SpeechBubble(String actor, String text, BubbleType type, bool playSound) : this(actor, text, type, playSound, null) { }
            public SpeechBubble(String actor, String text, BubbleType type, bool playSound, String customSoundCue) : this(actor, text, type, playSound, customSoundCue, false) { }
            public SpeechBubble(String actor, String text, BubbleType type, bool playSound, String customSoundCue, bool preferInverted)
            {
                m_actorName = actor;
                m_text = text;
                m_blocksScript = (type == BubbleType.SCRIPTBLOCKING) || (type == BubbleType.SCRIPTBLOCKING_IGNOREINPUT);
                m_bubbleType = type;
                m_bPlaySound = playSound;
                m_soundCue = customSoundCue;
                m_bPreferInverted = preferInverted;
            }

            /// <summary>
            /// These constructors are always SCRIPTBLOCKING; the custom animation is set after the
            /// chained constructor has run.
            /// </summary>
            public SpeechBubble(String actor, String text, String customAnim) : this(actor, text, BubbleType.SCRIPTBLOCKING) { m_customTalkAnim = customAnim; }
            public SpeechBubble(String actor, String text, String customAnim, bool preferInverted) : this(actor, text, BubbleType.SCRIPTBLOCKING, true, null, preferInverted) { m_customTalkAnim = customAnim; }
            public SpeechBubble(String actor, String text, String customAnim, String customSoundCue) : this(actor, text, BubbleType.SCRIPTBLOCKING, true, customSoundCue) { m_customTalkAnim = customAnim; }

            public override void Enter()
            {
                // Only this type takes dismiss input, through gamepad A, Space, Enter, touch and
                // mouse; Exit removes exactly these registrations.
                if (m_bubbleType == BubbleType.SCRIPTBLOCKING)
                {
                    InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.A, 
                        OnContinueButtonDown, this);
                    InputManager.Instance.AssignOnKeyDownDelegate(Microsoft.Xna.Framework.Input.Keys.Space,
                        OnContinueKeyDown, this);
                    InputManager.Instance.AssignOnKeyDownDelegate(Microsoft.Xna.Framework.Input.Keys.Enter,
                        OnContinueKeyDown, this);
                    InputManager.Instance.RegisterTouchListener(this);
                    InputManager.Instance.RegisterMouseListener(this);
                }
                
                AngelXNA.Actors.Actor foundActor = null;
                // The delegate is called on each Enter, so the bubble follows whichever actor it
                // returns at that moment.
                if (m_findFunc != null )
                {
                    foundActor = m_findFunc();
                    if (foundActor != null)
                        m_actorName = foundActor.Name;
                }


                AngelXNA.Actors.Actor actor = AngelXNA.Actors.Actor.GetNamed(m_actorName);
                if (actor != null)
                {
                    Unit unitActor = actor as Unit;
                    // A Unit starts talking when a game script is running and the unit is neither
                    // moving nor in a move-to, or when its animation state machine is in its
                    // default state; otherwise the bubble still shows but the unit keeps its
                    // current animation.
                    if (unitActor != null && (
                        //if the gamescript decides units should start talking, then they should start talking
                        (ScreenPlayLevel.IsRunningGameScript && 
                            (!unitActor.Boid.IsMoving && !unitActor.InMoveTo())) ||
                            unitActor.AnimSM.IsInState(unitActor.AnimSM.GetDefaultState().Name)))
                    {
                        unitActor.StartTalk();                        
                    }

                    
                    // Non-Unit actors try each talking type in turn; an actor that is none of them
                    // gets no talk call, though a SpriteActor can still play the custom animation.
                    if (unitActor == null)
                    {
                        UnitDecorative decActor = actor as UnitDecorative;
                        if (decActor != null)
                        {
                            decActor.StartTalk();
                        }
                        else if (actor is BuildingDecorative)
                        {
                            (actor as BuildingDecorative).StartTalk();
                        }
                        else if (actor is Skull )
                        {
                            (actor as Skull).StartTalk();
                        }

                        if (!String.IsNullOrEmpty(m_customTalkAnim) && actor is SpriteActor)
                        {
                            (actor as SpriteActor).PlayAnim(m_customTalkAnim, true);
                        }                        
                    }

                    // The third argument is the inverse of blocking, so a non-blocking bubble is
                    // told it is not holding the script.
                    m_speechBubbleActor = new SpeechBubbleActor(actor, m_text, !m_blocksScript, m_bubbleType, true, m_bPreferInverted);
                        
                    // The cast makes the actor go into the world as a Renderable on the "UI"
                    // layer.
                    AngelXNA.Infrastructure.World.Instance.Add((AngelXNA.Infrastructure.Renderable)m_speechBubbleActor, "UI");
                
                    if (m_bPlaySound)
                    {
                        if (String.IsNullOrEmpty(m_soundCue))
                        { //if we don't have an explicit sound cue to play, infer the sound from the text
                            // With no explicit cue, SpeechScroll picks a sound from the text
                            // length; on failure the cue is cleared so that Update does not poll a
                            // sound that never started.
                            if (!SpeechScroll.PlaySound(m_text.Length, actor, this, out m_playingSoundCue))
                            {
                                m_playingSoundCue = null;
                            }
                        }
                        else
                        {
                            // PlayDialogue is keyed by this command, and IsPlaying and Stop later
                            // use the same cue and owner pair.
                            if (AngelXNA.Infrastructure.World.Instance.SoundManager.PlayDialogue(m_soundCue, this))
                            {
                                m_playingSoundCue = m_soundCue;
                            }
                            else
                            {
                                m_playingSoundCue = null;
                            }
                        }
                    }
                }
            }

            public override bool IsComplete()
            {
                // Non-blocking bubbles finish at once, and so does a blocking one whose actor was
                // never found (no bubble made); otherwise completion waits on the bubble actor's
                // flag.
                return !m_blocksScript || (m_speechBubbleActor == null) || m_speechBubbleActor.IsComplete;
            }

            public override void Update(float dt)
            {
                base.Update(dt);

                // Once the cue stops playing, the talk animation stops even though the bubble may
                // still be up; clearing the cue makes this run only once.
                if (m_bPlaySound && 
                    m_playingSoundCue != null && 
                    !AngelXNA.Infrastructure.World.Instance.SoundManager.IsPlaying(m_playingSoundCue, this))
                {
                    StopAnim();
                    m_playingSoundCue = null;
                }
            }

            void StopAnim()
            {
                // The actor is looked up by name again rather than kept, so an actor removed in
                // the meantime is just skipped.
                AngelXNA.Actors.Actor actor = AngelXNA.Actors.Actor.GetNamed(m_actorName);
                if (actor != null)
                {
                    Unit unitActor = actor as Unit;
                    if (unitActor != null)
                    {
                        unitActor.StopTalk();
                    }
                    else
                    {
                        UnitDecorative decActor = actor as UnitDecorative;
                        if (decActor != null)
                        {
                            decActor.StopTalk();
                        }
                        else if (actor is BuildingDecorative)
                        {
                            (actor as BuildingDecorative).StopTalk();
                        }
                        else if (actor is Skull)
                        {
                            (actor as Skull).StopTalk();
                        }
                    }
                }
            }

            /// <summary>
            /// Runs the teardown in order: input first, then the bubble, animation, sound and
            /// finally the bubble reference.
            /// </summary>
            public override void Exit(bool bIsLevelExiting)
            {
                if (m_bubbleType == BubbleType.SCRIPTBLOCKING)
                {
                    AngelXNA.Input.InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.A,
                        OnContinueButtonDown, this);
                    AngelXNA.Input.InputManager.Instance.RemoveOnKeyDownDelegate(Microsoft.Xna.Framework.Input.Keys.Space,
                        OnContinueKeyDown, this);
                    AngelXNA.Input.InputManager.Instance.RemoveOnKeyDownDelegate(Microsoft.Xna.Framework.Input.Keys.Enter,
                        OnContinueKeyDown, this);

                    AngelXNA.Input.InputManager.Instance.UnregisterTouchListener(this);
                    AngelXNA.Input.InputManager.Instance.UnregisterMouseListener(this);
                }

                // Only blocking bubbles are removed here; a non-blocking bubble stays in the world
                // after this command exits.
                if (m_blocksScript)
                {
                    AngelXNA.Infrastructure.World.Instance.Remove(m_speechBubbleActor);
                }

                // StopAnim runs whether or not the cue already ended, so the actor also stops
                // talking when the script moves on early.
                StopAnim();

                if (m_bPlaySound && 
                    m_playingSoundCue != null)
                {
                    AngelXNA.Infrastructure.World.Instance.SoundManager.Stop(m_playingSoundCue, this, 
                        SoundManager.AudioStopOptions.AsAuthored);
                    m_playingSoundCue = null;
                }

                // The target is cleared only for the blocking bubble just removed; a non-blocking
                // one keeps its target.
                if (m_blocksScript && m_speechBubbleActor != null)
                {
                    m_speechBubbleActor.TargetActor = null;
                }
                m_speechBubbleActor = null;
            }

            /// <summary>
            /// Presses are ignored while a game dialog is open, and are taken only from the
            /// controller of the player at map position 0; for example, if that player's
            /// ControlPlayerIndex is 1, an A press on controller 0 does nothing.
            /// </summary>
            public void OnContinueButtonDown(Object o, AngelXNA.Input.InputManager.GamePadButton button, int controllerIndex)
            {
                if (World.Instance.GameManager.GetCurrentDialog() != null)
                {
                    return;
                }
                UnitOwner player = Util.GetPlayerByMapPos(0);
                if (player == null || (int)player.ControlPlayerIndex != controllerIndex)
                {
                    return;
                }

                // This only raises the bubble's flag; the command ends when IsComplete next reads
                // it.
                if (m_bubbleType == BubbleType.SCRIPTBLOCKING &&
                    m_speechBubbleActor != null &&
                    m_speechBubbleActor.IsSkippable)
                {
                    m_speechBubbleActor.IsComplete = true;
                }
            }

            /// <summary>
            /// The key path has no controller check, so any keyboard press of Space or Enter
            /// counts.
            /// </summary>
            public void OnContinueKeyDown(Object o, Microsoft.Xna.Framework.Input.Keys k)
            {
                if (World.Instance.GameManager.GetCurrentDialog() != null)
                {
                    return;
                }

                if (m_bubbleType == BubbleType.SCRIPTBLOCKING &&
                    m_speechBubbleActor != null &&
                    m_speechBubbleActor.IsSkippable)
                {
                    m_speechBubbleActor.IsComplete = true;
                }
            }

            /// <summary>
            /// For SCRIPTBLOCKING, a point anywhere outside the pause button dismisses the bubble.
            /// A point on the pause button is checked again below, during a game script with a
            /// non-transition camera, against the bubble's box and the shared button image. Returns
            /// true when the event was used. For other types the call sets nothing, because
            /// OnContinueKeyDown checks the type again, but the event is still reported as handled.
            /// </summary>
            bool MaybeDismissOnInput(Vector2 screenCoordinates)
            {
                if ((m_bubbleType == BubbleType.SCRIPTBLOCKING) )
                {
                    BoundingBox2D buttonBounds = MobileButton_PauseMenu.Instance.GetTouchBoundingBox();
                    if (!buttonBounds.Contains(screenCoordinates))
                    {
                        OnContinueKeyDown(null, Microsoft.Xna.Framework.Input.Keys.Space);
                        return true;
                    }
                }

                if (ScreenPlayLevel.IsRunningGameScript && !(World.Instance.Camera is TransitionCamera) &&
                    m_speechBubbleActor != null)
                {
                    BoundingBox2D bounds = m_speechBubbleActor.BubbleBoundingBox;

                    if (bounds.Contains(screenCoordinates) ||
                        (SpeechBubbleActor.s_buttonImg != null && SpeechBubbleActor.s_buttonImg.ResolutionAdjustedScreenBoundingBox.Contains(screenCoordinates)))
                    {
                        OnContinueKeyDown(null, Microsoft.Xna.Framework.Input.Keys.Space);
                        return true;
                    }
                }
                return false;
            }

            #region ITouchListener Members

            public void TouchReset()
            {
            }

            /// <summary>
            /// Only touch-up events act on the bubble; the rest return false so other listeners
            /// still get them.
            /// </summary>
            public bool TouchDownEvent(int id, Microsoft.Xna.Framework.Vector2 screenCoordinates)
            {
                return false;
            }

            public bool TouchUpEvent(int id, Microsoft.Xna.Framework.Vector2 screenCoordinates)
            {
                return MaybeDismissOnInput(screenCoordinates);
            }

            public bool TouchMotionEvent(int id, Microsoft.Xna.Framework.Vector2 screenCoordinates)
            {
                return false;
            }

            public bool TouchGesture(InputManager.TouchGesture gesture, Microsoft.Xna.Framework.Vector2 pos1, Microsoft.Xna.Framework.Vector2 pos2, Microsoft.Xna.Framework.Vector2 delta1, Microsoft.Xna.Framework.Vector2 delta2)
            {
                return false;
            }

            #endregion

            #region IMouseListener Members

            public bool MouseDownEvent(Microsoft.Xna.Framework.Vector2 screenCoordinates, InputManager.MouseButton button)
            {
                return false;
            }

            /// <summary>
            /// A right click dismisses a SCRIPTBLOCKING bubble wherever it lands; a left click goes
            /// through the position checks in MaybeDismissOnInput.
            /// </summary>
            public bool MouseUpEvent(Microsoft.Xna.Framework.Vector2 screenCoordinates, InputManager.MouseButton button)
            {
                if (button == InputManager.MouseButton.Right)
                {
                    if (m_bubbleType == BubbleType.SCRIPTBLOCKING)
                    {
                        OnContinueKeyDown(null, Microsoft.Xna.Framework.Input.Keys.Space);
                        return true;
                    }
                }
                if (button == InputManager.MouseButton.Left)
                {
                    return MaybeDismissOnInput(screenCoordinates);
                }
                return false;
            }

            public bool MouseMotionEvent(Microsoft.Xna.Framework.Vector2 screenCoordinates)
            {
                return false;
            }

            public bool MouseWheelEvent(int scrollValue, int delta)
            {
                return false;
            }

            public bool MouseDoubleClickEvent(Microsoft.Xna.Framework.Vector2 screenCoordinates, InputManager.MouseButton button)
            {
                return false;
            }

            #endregion       

            /// <summary>
            /// Skip and Restore do nothing, so skipping the script does not clear a bubble already
            /// shown; only Exit does.
            /// </summary>
            public override void Skip()
            {
            }

            public override void Restore()
            {
            }
        }
    }
}
