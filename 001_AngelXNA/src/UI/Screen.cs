/*
 * Serves as a base class for UI screens: a renderable that, on Start, registers itself with the
 * input manager for mouse, touch and gesture callbacks and plays an optional start sound, and on
 * Stop unregisters and plays an optional stop sound. Most input handlers here return false,
 * leaving the actual handling to subclasses. Touch gestures enter through TouchGestureEvent, which
 * dispatches on the first touch's type to the TouchDo* methods. Those methods pan and zoom the
 * world camera, but only when TouchPanEnabled or TouchZoomEnabled is set. Zoom momentum is held in
 * m_zoomVelocity, which UpdateZoomVelocity applies through SetZoomLevel and then decays. Static
 * helpers read the gamepad and keyboard for directions and map gamepad buttons to UI image asset
 * paths.
 */
using System;
using System.Linq;
using AngelXNA;
using AngelXNA.Infrastructure;
using AngelXNA.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.GamerServices;

namespace AngelXNA.UI
{
    public class Screen :
        AngelXNA.Infrastructure.Renderable,
        AngelXNA.Input.IMouseListener,
        AngelXNA.Input.ITouchListener,
        AngelXNA.Input.IGestureListener
    {
        public static readonly float INPUT_DELAY = 0.2f;
        public static readonly float SCROLL_DELAY = 0.1f;
        public static readonly float INITIAL_INPUT_DELAY = 0.1f;
        /// <summary>
        /// UpdateZoomVelocity multiplies the zoom velocity by this on each call, so the momentum
        /// shrinks geometrically: 0.075, then 0.06375, then about 0.0542.
        /// </summary>
        protected static float s_zoomDecay = 0.85f;
        /// <summary>
        /// TouchZoom scales this by 0.1 to set the starting velocity: 0.1 * 0.75 = 0.075, negated
        /// when zooming out.
        /// </summary>
        protected static float s_zoomFactor = 0.75f;
        /// <summary>
        /// Set by SetZoomLevel to the camera's zoom after clamping, so it stays within 0 to 1.
        /// </summary>
        protected float m_curZoomLevel = 0.0f;
        /// <summary>
        /// Signed amount added to the camera zoom on each UpdateZoomVelocity call. TouchZoom sets
        /// it, and it is reset to exactly zero once its magnitude drops to 0.0001 or below.
        /// </summary>
        protected float m_zoomVelocity = 0.0f;
        protected float m_prevZoomInput = 0f;
        protected bool m_bWasZooming = false;

        /// <summary>
        /// Gates TouchPan, TouchPanDone and the pan half of TouchDoPinch. Like any auto bool it
        /// starts false, so a screen ignores drags until this is set.
        /// </summary>
        public bool TouchPanEnabled
        {
            get;
            set;
        }

        /// <summary>
        /// Gates TouchZoom, TouchDoTandemTap and the zoom half of TouchDoPinch. It starts false.
        /// </summary>
        public bool TouchZoomEnabled
        {
            get;
            set;
        }

        public string Name
        {
            get;
            set;
        }

        /// <summary>
        /// Played by Start only when it is non-null and non-empty. The other cues follow the same
        /// check.
        /// </summary>
        protected string SoundCue_Start
        {
            get;
            set;
        }

        protected string SoundCue_Stop
        {
            get;
            set;
        }

        protected string SoundCue_Select
        {
            get;
            set;
        }

        protected string SoundCue_Highlight
        {
            get;
            set;
        }

        /// <summary>
        /// When this is null or empty, PlaySound_Cancel falls back to the select cue.
        /// </summary>
        protected string SoundCue_Cancel
        {
            get;
            set;
        }

        /// <summary>
        /// True only when a game manager exists and its current screen is this screen. A screen
        /// that has been started but is not current reports false.
        /// </summary>
        public virtual bool IsActive()
        {
            return World.Instance.GameManager != null && (this == World.Instance.GameManager.GetCurrentScreen());
        }

        /// <summary>
        /// Registers for all three input channels, so this screen starts receiving the callbacks
        /// below. Pair each Start with a Stop, otherwise the input manager keeps delivering events
        /// to this screen.
        /// </summary>
        public virtual void Start()
        {
            AngelXNA.Input.InputManager.Instance.RegisterMouseListener(this);
            AngelXNA.Input.InputManager.Instance.RegisterTouchListener(this);
            AngelXNA.Input.InputManager.Instance.RegisterGestureListener(this);

            if (SoundCue_Start != null && SoundCue_Start.Length > 0)
                World.Instance.SoundManager.PlayInGameSound(SoundCue_Start, this);
        }

        /// <summary>
        /// Reverses Start's registrations, so after this call the screen no longer receives input
        /// callbacks from the manager.
        /// </summary>
        public virtual void Stop()
        {
            AngelXNA.Input.InputManager.Instance.UnregisterMouseListener(this);
            AngelXNA.Input.InputManager.Instance.UnregisterTouchListener(this);
            AngelXNA.Input.InputManager.Instance.UnregisterGestureListener(this);

            if (SoundCue_Stop != null && SoundCue_Stop.Length > 0)
                World.Instance.SoundManager.PlayInGameSound(SoundCue_Stop, this);
        }

        /// <summary>
        /// The pause hooks do nothing in the base class, and IsPaused always reports false.
        /// Subclasses that support pausing override all three together.
        /// </summary>
        public virtual void Pause()
        {

        }

        public virtual void Unpause()
        {

        }

        public virtual bool IsPaused()
        {
            return false;
        }

        /// <summary>
        /// Does nothing in the base class. Within this class UpdateZoomVelocity runs only once,
        /// from TouchZoom, so zoom momentum keeps decaying only if something, such as an override
        /// of this method, calls it every frame.
        /// </summary>
        public override void Update(GameTime aTime)
        {

        }

        /// <summary>
        /// Applies one step of momentum. For example, with the camera zoom at 0.5 and a velocity of
        /// 0.075, the zoom becomes 0.575 and the velocity drops to 0.06375. Because SetZoomLevel
        /// clamps, momentum at 0 or 1 keeps decaying without moving the zoom.
        /// </summary>
        public virtual void UpdateZoomVelocity()
        {
            if (Math.Abs(m_zoomVelocity) > 0.0001f)
            {
                SetZoomLevel(m_zoomVelocity + World.Instance.Camera.ZoomLevel);
                m_zoomVelocity *= s_zoomDecay;
            }
            else
                m_zoomVelocity = 0.0f;
        }

        /// <summary>
        /// Clamps the value to the range 0 to 1, so 1.2 becomes 1 and -0.3 becomes 0. It then
        /// copies back the camera's stored value rather than the argument.
        /// </summary>
        public virtual void SetZoomLevel(float newZoomLevel)
        {
            World.Instance.Camera.ZoomLevel = MathHelper.Clamp(newZoomLevel, 0.0f, 1.0f);
            m_curZoomLevel = World.Instance.Camera.ZoomLevel;
        }
        
        public override void Render(Camera aCamera, GraphicsDevice aDevice)
        {
        }

        /// <summary>
        /// The first signed-in gamer takes priority. Otherwise it returns the first connected pad
        /// among PlayerIndex One to Four. If none is connected it still returns One, so callers may
        /// get a disconnected pad.
        /// </summary>
        public static PlayerIndex GetFirstController()
        {
            SignedInGamer gamer = World.Instance.GameManager.GetFirstSignedInGamer();
            if (gamer != null)
            {
                return gamer.PlayerIndex;
            }

            for (int id = 0; id < 4; id++)
            {
                PlayerIndex playerId = (PlayerIndex)id;
                if (GamePad.GetState(playerId).IsConnected)
                    return playerId;
            }

            return PlayerIndex.One;
        }

        /// <summary>
        /// Returns false whenever the input manager says not to process input. Otherwise either
        /// thumbstick pushed past 0.5 upward (positive Y), or the D-pad, counts as up, and W, Up or
        /// NumPad8 on the keyboard serve as the fallback.
        /// </summary>
        public static bool IsPressingUp(PlayerIndex player)
        {
            if (!AngelXNA.Input.InputManager.ShouldProcessInput())
            {
                return false;
            }
            
            // Any exception while reading the gamepad is swallowed, so the keyboard check below
            // still runs.
            try
            {
                if (GamePad.GetState(player).ThumbSticks.Left.Y > 0.5f ||
                    GamePad.GetState(player).ThumbSticks.Right.Y > 0.5f ||
                    GamePad.GetState(player).IsButtonDown(Buttons.DPadUp))
                {
                    return true;
                }
            }
            catch
            {

            }

            return
                AngelXNA.Input.InputManager.Instance.IsKeyDown(Keys.W) ||
                AngelXNA.Input.InputManager.Instance.IsKeyDown(Keys.Up) ||
                AngelXNA.Input.InputManager.Instance.IsKeyDown(Keys.NumPad8);
        }

        /// <summary>
        /// Mirrors IsPressingUp: a stick Y below -0.5 or DPadDown, otherwise the S, Down or NumPad2
        /// keys.
        /// </summary>
        public static bool IsPressingDown(PlayerIndex player)
        {
            if (!AngelXNA.Input.InputManager.ShouldProcessInput())
            {
                return false;
            }

            try
            {
                if (
                    GamePad.GetState(player).ThumbSticks.Left.Y < -0.5f ||
                    GamePad.GetState(player).ThumbSticks.Right.Y < -0.5f ||
                        GamePad.GetState(player).IsButtonDown(Buttons.DPadDown))
                {
                    return true;
                }
            }
            catch
            {

            }
            

            return
                AngelXNA.Input.InputManager.Instance.IsKeyDown(Keys.S) ||
                AngelXNA.Input.InputManager.Instance.IsKeyDown(Keys.Down) ||
                AngelXNA.Input.InputManager.Instance.IsKeyDown(Keys.NumPad2);
        }

        /// <summary>
        /// Uses a stick X below -0.5 or DPadLeft, otherwise the A, Left or NumPad4 keys.
        /// </summary>
        public static bool IsPressingLeft(PlayerIndex player)
        {
            if (!AngelXNA.Input.InputManager.ShouldProcessInput())
            {
                return false;
            }

            try
            {
                if (
                    GamePad.GetState(player).ThumbSticks.Left.X < -0.5f ||
                    GamePad.GetState(player).ThumbSticks.Right.X < -0.5f ||
                        GamePad.GetState(player).IsButtonDown(Buttons.DPadLeft))
                {
                    return true;
                }
            }
            catch
            {

            }

            return
                AngelXNA.Input.InputManager.Instance.IsKeyDown(Keys.A) ||
                AngelXNA.Input.InputManager.Instance.IsKeyDown(Keys.Left) ||
                AngelXNA.Input.InputManager.Instance.IsKeyDown(Keys.NumPad4);
        }

        /// <summary>
        /// Uses a stick X above 0.5 or DPadRight, otherwise the D, Right or NumPad6 keys.
        /// </summary>
        public static bool IsPressingRight(PlayerIndex player)
        {
            if (!AngelXNA.Input.InputManager.ShouldProcessInput())
            {
                return false;
            }

            try
            {
                if (
                    GamePad.GetState(player).ThumbSticks.Left.X > 0.5f ||
                    GamePad.GetState(player).ThumbSticks.Right.X > 0.5f ||
                    GamePad.GetState(player).IsButtonDown(Buttons.DPadRight))
                {
                    return true;
                }
            }
            catch
            {
                
            }
            

            return
                AngelXNA.Input.InputManager.Instance.IsKeyDown(Keys.D) ||
                AngelXNA.Input.InputManager.Instance.IsKeyDown(Keys.Right) ||
                AngelXNA.Input.InputManager.Instance.IsKeyDown(Keys.NumPad6);
        }

        /// <summary>
        /// Returns true when both touches move apart from each other. With pos1 (0,0), pos2 (10,0),
        /// delta1 (-2,0) and delta2 (2,0), both dot products are -20, so the result is true. The
        /// length check needs only one delta over 1, but a zero delta gives a dot product of 0 and
        /// fails the strict test, so both touches must move.
        /// </summary>
        public static bool IsPinchingIn(Vector2 pos1, Vector2 pos2, Vector2 delta1, Vector2 delta2)
        {
            if (delta1.Length() > 1 || delta2.Length() > 1)
            {
                Vector2 deltaAway = pos2 - pos1;
                return (Vector2.Dot(delta1, deltaAway) < 0 && Vector2.Dot(delta2, -deltaAway) < 0);
            }
            return false;
        }

        /// <summary>
        /// The opposite test: true when each touch moves toward the other. With the positions above
        /// and deltas (2,0) and (-2,0), both dot products are +20.
        /// </summary>
        public static bool IsPinchingOut(Vector2 pos1, Vector2 pos2, Vector2 delta1, Vector2 delta2)
        {
            if (delta1.Length() > 1 || delta2.Length() > 1)
            {
                Vector2 deltaAway = pos2 - pos1;
                return (Vector2.Dot(delta1, deltaAway) > 0 && Vector2.Dot(delta2, -deltaAway) > 0);
            }
            return false;
        }

        /// <summary>
        /// Maps a button to a content asset path. All four D-pad directions share one image, and
        /// any unmapped button returns an empty string.
        /// </summary>
        public static string GetButtonImageName(InputManager.GamePadButton b)
        {
            switch (b)
            {
                case InputManager.GamePadButton.A:
                    return "UI\\ControllerButtonA";
                case InputManager.GamePadButton.B:
                    return "UI\\ControllerButtonB";
                case InputManager.GamePadButton.X:
                    return "UI\\ControllerButtonX";
                case InputManager.GamePadButton.Y:
                    return "UI\\ControllerButtonY";
                case InputManager.GamePadButton.RightShoulder:
                    return "UI\\ControllerRightShoulder";
                case InputManager.GamePadButton.RightStick:
                    return "UI\\ControllerRightThumbstick";
                case InputManager.GamePadButton.RightTrigger:
                    return "UI\\ControllerRightTrigger";
                case InputManager.GamePadButton.LeftShoulder:
                    return "UI\\ControllerLeftShoulder";
                case InputManager.GamePadButton.LeftStick:
                    return "UI\\ControllerLeftThumbstick";
                case InputManager.GamePadButton.LeftTrigger:
                    return "UI\\ControllerLeftTrigger";
                case InputManager.GamePadButton.Start:
                    return "UI\\ControllerStart";
                case InputManager.GamePadButton.Back:
                    return "UI\\ControllerBack";
                case InputManager.GamePadButton.BigButton:
                    return "UI\\ControllerGuide";
                case InputManager.GamePadButton.DPadLeft:
                case InputManager.GamePadButton.DPadRight:
                case InputManager.GamePadButton.DPadUp:
                case InputManager.GamePadButton.DPadDown:
                    return "UI\\ControllerDPad";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Returns the same path for every key; the argument is not read.
        /// </summary>
        public static string GetKeyImageName(Keys key)
        {
            return "UI\\key";
        }

        /// <summary>
        /// The base implementation ignores the packet and returns false. Subclasses override it to
        /// read from the reader.
        /// </summary>
        public virtual bool HandleNetData(NetworkGamer receiver, PacketReader reader, NetworkGamer sender)
        {
            return false;
        }

        /// <summary>
        /// The base mouse handlers return false for every event.
        /// </summary>
        public virtual bool MouseDownEvent(Vector2 screenCoordinates, InputManager.MouseButton button)
        {
            return false;
        }

        public virtual bool MouseUpEvent(Vector2 screenCoordinates, InputManager.MouseButton button)
        {
            return false;
        }

        public virtual bool MouseMotionEvent(Vector2 screenCoordinates)
        {
            return false;
        }

        public virtual bool MouseWheelEvent(int scrollValue, int delta)
        {
            return false;
        }

        public virtual bool MouseDoubleClickEvent(Vector2 screenCoordinates, InputManager.MouseButton button)
        {
            return false;
        }

        /// <summary>
        /// No-op hook in the base class.
        /// </summary>
        public virtual void TouchReset()
        {

        }

        public virtual bool TouchDownEvent(int id, Vector2 screenCoordinates)
        {
            return false;
        }

        public virtual bool TouchUpEvent(int id, Vector2 screenCoordinates)
        {
            return false;
        }

        public virtual bool TouchMotionEvent(int id, Vector2 screenCoordinates)
        {
            return false;
        }

        public virtual bool TouchGesture(InputManager.TouchGesture gesture, Vector2 pos1, Vector2 pos2, Vector2 delta1, Vector2 delta2)
        {
            return false;
        }

        public virtual bool TouchGestureDownEvent(AngelXNA.Input.GestureManager.Touch touch)
        {
            return false;
        }

        public virtual bool TouchGestureMotionEvent(AngelXNA.Input.GestureManager.Touch touch)
        {
            return false;
        }

        public virtual bool TouchGestureUpEvent(AngelXNA.Input.GestureManager.Touch touch)
        {
            return false;
        }

        /// <summary>
        /// Returns false when the renderable is disabled or the array is empty. The array must be
        /// non-null, because its Length is read. Only the first touch's type picks the handler.
        /// </summary>
        public virtual bool TouchGestureEvent(AngelXNA.Input.GestureManager.Touch[] touches)
        {
            if (!Enabled)
            {
                return false;
            }

            if (touches.Length < 1)
            {
                return false;
            }

            switch (touches[0].type)
            {
                case AngelXNA.Input.GestureManager.Touch.Type.Hold:
                    return TouchDoHold(touches[0]);
                case AngelXNA.Input.GestureManager.Touch.Type.HoldDone:
                    return TouchDoHoldDone(touches[0]);
                case AngelXNA.Input.GestureManager.Touch.Type.Drag:
                    return TouchDoDrag(touches[0]);
                case AngelXNA.Input.GestureManager.Touch.Type.DragDone:
                    return TouchDoDragDone(touches[0]);
                case AngelXNA.Input.GestureManager.Touch.Type.TapInstant:
                    return TouchDoTap(touches[0]);
                case AngelXNA.Input.GestureManager.Touch.Type.DoubleTap:
                    return TouchDoDoubleTap(touches[0]);
                case AngelXNA.Input.GestureManager.Touch.Type.TandemTap:
                    // The two-finger gestures also require a second touch. With only one touch
                    // they return false without calling the handler.
                    return touches.Length >= 2 && TouchDoTandemTap(touches[0], touches[1]);
                case AngelXNA.Input.GestureManager.Touch.Type.Pinch:
                    return touches.Length >= 2 && TouchDoPinch(touches[0], touches[1]);
                case AngelXNA.Input.GestureManager.Touch.Type.PinchDone:
                    return touches.Length >= 2 && TouchDoPinchDone(touches[0], touches[1]);
                default:
                    return false;
            }
        }

        public virtual bool TouchDoHold(AngelXNA.Input.GestureManager.Touch touch)
        {
            return false;
        }

        public virtual bool TouchDoHoldDone(AngelXNA.Input.GestureManager.Touch touch)
        {
            return false;
        }

        /// <summary>
        /// A one-finger drag is treated as a camera pan.
        /// </summary>
        public virtual bool TouchDoDrag(AngelXNA.Input.GestureManager.Touch touch)
        {
            return TouchPan(touch);
        }

        public virtual bool TouchDoDragDone(AngelXNA.Input.GestureManager.Touch touch)
        {
            return TouchPanDone(touch);
        }

        public virtual bool TouchDoTap(AngelXNA.Input.GestureManager.Touch touch)
        {
            return false;
        }

        /// <summary>
        /// A double tap zooms in: zoomOut is false, so the starting velocity is positive.
        /// </summary>
        public virtual bool TouchDoDoubleTap(AngelXNA.Input.GestureManager.Touch touch)
        {
            return TouchZoom(touch.curPos, touch.dt, false);
        }

        /// <summary>
        /// Zooms out around the midpoint of the two touches, using the smaller of their time
        /// deltas. For example, touches at (100,200) and (300,400) center on (200,300).
        /// </summary>
        public virtual bool TouchDoTandemTap(AngelXNA.Input.GestureManager.Touch touch1, AngelXNA.Input.GestureManager.Touch touch2)
        {
            if (TouchZoomEnabled)
            {
                Vector2 pos1 = touch1.curPos;
                Vector2 pos2 = touch2.curPos;
                Vector2 screenCoordinates = new Vector2((pos1.X + pos2.X) / 2, (pos1.Y + pos2.Y) / 2);

                TouchZoom(screenCoordinates, Math.Min(touch1.dt, touch2.dt), true);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Combines panning by the shift of the two-finger center with zooming by the change in
        /// finger separation. It returns true whenever either feature is enabled, even if the
        /// camera did not change.
        /// </summary>
        public virtual bool TouchDoPinch(AngelXNA.Input.GestureManager.Touch touch1, AngelXNA.Input.GestureManager.Touch touch2)
        {
            if (TouchPanEnabled || TouchZoomEnabled)
            {
                Vector2 pos1 = touch1.curPos;
                Vector2 pos2 = touch2.curPos;
                Vector2 oldpos1 = touch1.lastPos;
                Vector2 oldpos2 = touch2.lastPos;
                float dt = Math.Min(touch1.dt, touch2.dt);

                float d1 = Vector2.Distance(pos1, pos2);
                float d2 = Vector2.Distance(oldpos1, oldpos2);

                // Positive when the fingers spread apart and negative when they close.
                float d = d1 - d2;

                Vector2 curCenter = new Vector2((pos1.X + pos2.X) / 2, (pos1.Y + pos2.Y) / 2);
                Vector2 oldCenter = new Vector2((oldpos1.X + oldpos2.X) / 2, (oldpos1.Y + oldpos2.Y) / 2);

                // Points from the current center back to the old one, so the camera moves opposite
                // to the fingers.
                Vector2 diffV = oldCenter - curCenter;
                float len = diffV.Length();
                // Applies a dead zone: the shift is shortened by TandemTapLength, keeping its
                // direction. A 12-pixel shift with a length of 5 pans 7 pixels, and any shift at
                // or below the threshold becomes zero. The len check avoids dividing by zero.
                if (len > 0)
                {
                    diffV /= len;
                    len = Math.Max(0, len - AngelXNA.Input.GestureManager.TandemTapLength);
                    diffV *= len;
                }

                Vector2 translation = World.Instance.Camera.ScreenSizeToWorldSize(diffV);
                // Flips the Y sign between the screen and world axes, as TouchPan and TouchZoom
                // also do.
                translation.Y = -translation.Y;

                // Pan
                if (TouchPanEnabled && translation.Length() > 0)
                {
                    World.Instance.Camera.SetPanDelta(translation, dt);
                }


                // Zoom
                if (TouchZoomEnabled && Math.Abs(d) > 0)
                {
                    // Convert to view radius
                    float oldradW = World.Instance.Camera.ScreenSizeToWorldSize(d2, 0).X;
                    float radW = World.Instance.Camera.ScreenSizeToWorldSize(d1, 0).X;
                    // Scales the current view radius by the ratio of the old finger separation to
                    // the new one, measured in world units, and divides by tan(aperture/2).
                    // Spreading the fingers makes radW larger than oldradW, so vr shrinks.
                    float vr = World.Instance.Camera.ViewRadius * oldradW / ((float)Math.Tan(World.Instance.Camera.Aperture / 2.0) * radW);

                    // Convert to zoom value
                    float zoom = World.Instance.Camera.CalcRelativeZoom(vr);

                    // Set zoom to camera
                    SetZoomLevel(zoom);
                }


                return true;
            }

            return false;
        }

        /// <summary>
        /// Consumes the event when panning or zooming is enabled, but leaves the camera unchanged.
        /// </summary>
        public virtual bool TouchDoPinchDone(AngelXNA.Input.GestureManager.Touch touch1, AngelXNA.Input.GestureManager.Touch touch2)
        {
            if (TouchPanEnabled || TouchZoomEnabled)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true whenever panning is enabled, even when no pan is applied.
        /// </summary>
        public virtual bool TouchPan(AngelXNA.Input.GestureManager.Touch touch)
        {
            if (TouchPanEnabled)
            {
                // Pan
                if (touch.lastPos != touch.origin)
                {
                    Vector2 pos = touch.curPos;
                    Vector2 oldpos = touch.lastPos;
                    float dt = touch.dt;

                    // Old position minus new position, so the view follows the finger the way
                    // dragged content does.
                    Vector2 translation = World.Instance.Camera.ScreenSizeToWorldSize(oldpos - pos);
                    translation.Y = -translation.Y;

                    World.Instance.Camera.SetPanDelta(translation, dt);
                }

                return true;
            }
            return false;
        }

        /// <summary>
        /// Ends a drag by reporting the release to the camera with a zero vector and zero time.
        /// </summary>
        public virtual bool TouchPanDone(AngelXNA.Input.GestureManager.Touch touch)
        {
            if (TouchPanEnabled)
            {
                World.Instance.Camera.SetPanReleased(Vector2.Zero, 0);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Pans toward the given point, then starts zoom momentum. ScreenSizeToWorldSize converts
        /// the coordinates as a size, and the camera position is then subtracted to get the pan
        /// delta.
        /// </summary>
        public virtual bool TouchZoom(Vector2 screenCoordinates, float dt, bool zoomOut)
        {
            if (TouchZoomEnabled)
            {
                // Just pan to the center
                Vector2 worldCoordinates = World.Instance.Camera.ScreenSizeToWorldSize(screenCoordinates);
                worldCoordinates.Y = -worldCoordinates.Y;
                Vector2 translation = new Vector2(
                        worldCoordinates.X - World.Instance.Camera.Position.X,
                        worldCoordinates.Y - World.Instance.Camera.Position.Y);

                World.Instance.Camera.SetPanDelta(translation, dt);

                // Replaces any existing momentum with ±0.075 and applies the first step
                // immediately. Later steps require further UpdateZoomVelocity calls.
                m_zoomVelocity = 0.1f * s_zoomFactor * (zoomOut ? -1 : 1);
                UpdateZoomVelocity();

                return true;
            }
            return false;
        }

        /// <summary>
        /// Plays the select cue only when it is set to a non-empty name.
        /// </summary>
        protected void PlaySound_Select()
        {
            if (SoundCue_Select != null && SoundCue_Select.Length > 0)
                World.Instance.SoundManager.PlayInGameSound(SoundCue_Select, this);
        }

        /// <summary>
        /// Plays the highlight cue only when it is set to a non-empty name.
        /// </summary>
        protected void PlaySound_Highlight()
        {
            if (SoundCue_Highlight != null && SoundCue_Highlight.Length > 0)
                World.Instance.SoundManager.PlayInGameSound(SoundCue_Highlight, this);
        }

        /// <summary>
        /// Falls back to the select sound when no cancel cue is set. If neither is set, nothing
        /// plays.
        /// </summary>
        protected void PlaySound_Cancel()
        {
            if (SoundCue_Cancel != null && SoundCue_Cancel.Length > 0)
                World.Instance.SoundManager.PlayInGameSound(SoundCue_Cancel, this);
            else
            {
                PlaySound_Select();
            }
        }
    }
}
