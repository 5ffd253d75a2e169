/*
 * Turns per-frame device snapshots into edge events. Each Update stores the new keyboard, mouse,
 * game pad and touch states next to the previous frame's and compares the two, so an event fires
 * only on the frame a key, button or touch changes. Key and pad edges go to delegates kept in
 * per-key and per-button binding lists. Mouse and touch edges go to listener lists that are walked
 * newest first until one returns true. Touches reach the GestureManager before the touch
 * listeners, and the GestureManager calls back into OnDoubleTap. Idle time and double-click timing
 * both advance from the frame time passed to Update.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using AngelXNA.Infrastructure;

namespace AngelXNA.Input
{
    /// <summary>
    /// Polls keyboard, mouse, the four game pads and the touch panel once a frame (World.Update
    /// calls Update) and hands the changes on: pressed buttons and keys to the delegates assigned
    /// for them, pointer and touch events to the registered listeners. Listeners are asked newest
    /// first, and the first one that returns true takes the event.
    /// </summary>
    public class InputManager
    {
        #region Enums and delegates

        /// <summary>
        /// Buttons as they are delivered to delegates. The trigger and stick-direction members have
        /// no real button behind them and are read from analog values in IsButtonDown, so a stick
        /// or trigger can be bound like a button; UpdateGamePads tests every member each frame.
        /// </summary>
        public enum GamePadButton
        {
            A = 0,
            B,
            X,
            Y,
            Back,
            Start,
            LeftShoulder,
            RightShoulder,
            LeftTrigger,
            RightTrigger,
            LeftStick,
            RightStick,
            BigButton,
            DPadUp,
            DPadDown,
            DPadLeft,
            DPadRight,
            /// <summary>
            /// Each stick direction is one axis past STICK_BUTTON_THRESHOLD, so a left stick at
            /// (0.6, 0.6) holds LeftStickUp and LeftStickRight down together.
            /// </summary>
            LeftStickUp,
            LeftStickDown,
            LeftStickLeft,
            LeftStickRight,
            RightStickUp,
            RightStickDown,
            RightStickLeft,
            RightStickRight
        }

        /// <summary>
        /// GetButtonState maps each member to the matching MouseState field, and UpdateMouse tests
        /// them in this order each frame.
        /// </summary>
        public enum MouseButton
        {
            Left = 0,
            Right,
            Middle
        }

        /// <summary>
        /// DoubleTap reaches touch listeners through OnDoubleTap, called by the GestureManager;
        /// Pinch is raised by UpdateTouches.
        /// </summary>
        public enum TouchGesture
        {
            DoubleTap = 0,
            Pinch
        }

        /// <summary>
        /// Delegates receive this InputManager as o and the button or key that changed; button
        /// delegates also get the controller index, 0 to 3.
        /// </summary>
        public delegate void DelegateOnButtonEvent(object o, GamePadButton button, int controllerIndex);
        public delegate void DelegateOnKeyEvent(object o, Keys key);

        #endregion Enums and delegates

        /// <summary>
        /// Stick deflection below this length counts as centred.
        /// </summary>
        public static readonly float STICK_DEAD_ZONE = 0.25f;
        /// <summary>
        /// A stick past this deflection on one axis presses the matching stick direction button,
        /// the same threshold Screen.IsPressingUp and its kin use.
        /// </summary>
        private static readonly float STICK_BUTTON_THRESHOLD = 0.5f;
        /// <summary>
        /// Trigger travel above this counts as LeftTrigger or RightTrigger pressed.
        /// </summary>
        private static readonly float TRIGGER_BUTTON_THRESHOLD = 0.5f;
        /// <summary>
        /// Two left clicks closer than this in time and distance are a double click.
        /// </summary>
        private static readonly float DOUBLE_CLICK_TIME = 0.3f;
        /// <summary>
        /// Distance in the same units as the mouse position between the two click points;
        /// UpdateMouse shows a worked pair.
        /// </summary>
        private static readonly float DOUBLE_CLICK_DISTANCE = 4.0f;
        /// <summary>
        /// Pads are read as PlayerIndex 0 to 3, and both state arrays have this many slots.
        /// </summary>
        private const int MAX_GAMEPADS = 4;

        private static InputManager s_instance;
        /// <summary>
        /// Created on first use; the protected constructor keeps other code going through Instance
        /// unless it derives from this class.
        /// </summary>
        public static InputManager Instance
        {
            get
            {
                if (s_instance == null)
                    s_instance = new InputManager();
                return s_instance;
            }
        }

        /// <summary>
        /// Input is taken only while the game window has the focus. With no game running (tools,
        /// tests) input is always taken.
        /// </summary>
        public static bool ShouldProcessInput()
        {
            Game game = World.Instance.Game;
            return game == null || game.IsActive;
        }

        /// <summary>
        /// One delegate bound to a button, with the owner that, together with the delegate,
        /// identifies the binding for removal, and the flag that lets it shut out non-exclusive
        /// bindings.
        /// </summary>
        private class ButtonBinding
        {
            public DelegateOnButtonEvent m_delegate;
            public object m_owner;
            public bool m_bExclusive;
        }

        /// <summary>
        /// The key counterpart of ButtonBinding, with the same identity and exclusivity rules.
        /// </summary>
        private class KeyBinding
        {
            public DelegateOnKeyEvent m_delegate;
            public object m_owner;
            public bool m_bExclusive;
        }

        /// <summary>
        /// Per-button binding lists in assignment order. A list may stay in the table empty after
        /// removals, which CallButtonDelegates checks for.
        /// </summary>
        private Dictionary<GamePadButton, List<ButtonBinding>> m_buttonDownDelegates = new Dictionary<GamePadButton, List<ButtonBinding>>();
        private Dictionary<GamePadButton, List<ButtonBinding>> m_buttonUpDelegates = new Dictionary<GamePadButton, List<ButtonBinding>>();
        private Dictionary<Keys, List<KeyBinding>> m_keyDownDelegates = new Dictionary<Keys, List<KeyBinding>>(KeyEqualityComparer.Instance);
        private Dictionary<Keys, List<KeyBinding>> m_keyUpDelegates = new Dictionary<Keys, List<KeyBinding>>(KeyEqualityComparer.Instance);

        /// <summary>
        /// Listeners in registration order; dispatch walks them from the end so the newest is asked
        /// first.
        /// </summary>
        private List<IMouseListener> m_mouseListeners = new List<IMouseListener>();
        private List<ITouchListener> m_touchListeners = new List<ITouchListener>();

        private KeyboardState m_keyboardState;
        /// <summary>
        /// Previous-frame snapshots, compared with the current ones to find what went down or up.
        /// </summary>
        private KeyboardState m_prevKeyboardState;
        private MouseState m_mouseState;
        private MouseState m_prevMouseState;
        /// <summary>
        /// False until the first Update. The first mouse snapshot has no real predecessor, so
        /// UpdateMouse is skipped on that frame and no motion event comes from the default
        /// position.
        /// </summary>
        private bool m_bHasMouseState;
        private GamePadState[] m_gamePadStates = new GamePadState[MAX_GAMEPADS];
        private GamePadState[] m_prevGamePadStates = new GamePadState[MAX_GAMEPADS];
        private TouchCollection m_touches = new TouchCollection();
        /// <summary>
        /// Touch id to last known position for every finger currently down. Pressed and Moved write
        /// it and Released or Invalid remove it, so NumTouches counts fingers down.
        /// </summary>
        private Dictionary<int, Vector2> m_touchPositions = new Dictionary<int, Vector2>();

        /// <summary>
        /// Time of the last left click that could start a double click, or -1 when there is none.
        /// </summary>
        private float m_lastClickTime = -1.0f;
        private Vector2 m_lastClickPos;
        /// <summary>
        /// Running total of frame times, used in this class only for double-click timing.
        /// </summary>
        private float m_time;
        private float m_idleTime;

        /// <summary>
        /// Both detection flags are only ever set by input and never cleared here, so once true
        /// they stay true.
        /// </summary>
        private bool m_bKeyboardDetected;
        private bool m_bMouseDetected;

        /// <summary>
        /// While set, a key press marks the keyboard as in use (IsKeyboardConnected). Dialogs that
        /// take typed text turn it off so typing does not switch the input hints.
        /// </summary>
        public bool KeyboardDetection { get; set; }

        /// <summary>
        /// Seconds since the last key, button, click or touch.
        /// </summary>
        public float IdleTime
        {
            get { return m_idleTime; }
        }

        public int NumTouches
        {
            get { return m_touchPositions.Count; }
        }

        protected InputManager()
        {
            // Detection starts on, so the first key press marks the keyboard as in use.
            KeyboardDetection = true;
        }

        #region Listener registration

        /// <summary>
        /// Registering a listener twice is ignored, so it is never asked twice for one event.
        /// </summary>
        public void RegisterMouseListener(IMouseListener listener)
        {
            if (!m_mouseListeners.Contains(listener))
                m_mouseListeners.Add(listener);
        }

        /// <summary>
        /// Takes effect at once even during a dispatch, because DispatchMouse checks membership
        /// before each call.
        /// </summary>
        public void UnregisterMouseListener(IMouseListener listener)
        {
            m_mouseListeners.Remove(listener);
        }

        public void RegisterTouchListener(ITouchListener listener)
        {
            if (!m_touchListeners.Contains(listener))
                m_touchListeners.Add(listener);
        }

        public void UnregisterTouchListener(ITouchListener listener)
        {
            m_touchListeners.Remove(listener);
        }

        /// <summary>
        /// Gestures are recognised by the GestureManager; registering here hands the listener on.
        /// </summary>
        public void RegisterGestureListener(IGestureListener listener)
        {
            GestureManager.Instance.RegisterGestureListener(listener);
        }

        public void UnregisterGestureListener(IGestureListener listener)
        {
            GestureManager.Instance.UnregisterGestureListener(listener);
        }

        #endregion Listener registration

        #region Delegate assignment

        /// <summary>
        /// Non-exclusive overload. Assigning an already bound delegate and owner through it resets
        /// that binding's flag to false.
        /// </summary>
        public void AssignOnButtonDownDelegate(GamePadButton button, DelegateOnButtonEvent del, object owner)
        {
            AssignOnButtonDownDelegate(button, del, owner, false);
        }

        /// <summary>
        /// An exclusive delegate shuts out the plain ones for that button while it is assigned.
        /// </summary>
        public void AssignOnButtonDownDelegate(GamePadButton button, DelegateOnButtonEvent del, object owner, bool bExclusive)
        {
            AddButtonBinding(m_buttonDownDelegates, button, del, owner, bExclusive);
        }

        /// <summary>
        /// Removes only the binding matching both delegate and owner; the same delegate bound with
        /// another owner stays.
        /// </summary>
        public void RemoveOnButtonDownDelegate(GamePadButton button, DelegateOnButtonEvent del, object owner)
        {
            RemoveButtonBinding(m_buttonDownDelegates, button, del, owner);
        }

        public void AssignOnButtonUpDelegate(GamePadButton button, DelegateOnButtonEvent del, object owner)
        {
            AssignOnButtonUpDelegate(button, del, owner, false);
        }

        public void AssignOnButtonUpDelegate(GamePadButton button, DelegateOnButtonEvent del, object owner, bool bExclusive)
        {
            AddButtonBinding(m_buttonUpDelegates, button, del, owner, bExclusive);
        }

        public void RemoveOnButtonUpDelegate(GamePadButton button, DelegateOnButtonEvent del, object owner)
        {
            RemoveButtonBinding(m_buttonUpDelegates, button, del, owner);
        }

        public void AssignOnKeyDownDelegate(Keys key, DelegateOnKeyEvent del, object owner)
        {
            AssignOnKeyDownDelegate(key, del, owner, false);
        }

        /// <summary>
        /// An exclusive delegate shuts out the plain ones for that key while it is assigned, so a
        /// focused text box keeps Enter or Space from the dialog behind it.
        /// </summary>
        public void AssignOnKeyDownDelegate(Keys key, DelegateOnKeyEvent del, object owner, bool bExclusive)
        {
            AddKeyBinding(m_keyDownDelegates, key, del, owner, bExclusive);
        }

        /// <summary>
        /// Removing a binding from inside a key delegate also stops it running later in the same
        /// press, since CallKeyDelegates rechecks the live list.
        /// </summary>
        public void RemoveOnKeyDownDelegate(Keys key, DelegateOnKeyEvent del, object owner)
        {
            RemoveKeyBinding(m_keyDownDelegates, key, del, owner);
        }

        public void AssignOnKeyUpDelegate(Keys key, DelegateOnKeyEvent del, object owner)
        {
            AssignOnKeyUpDelegate(key, del, owner, false);
        }

        public void AssignOnKeyUpDelegate(Keys key, DelegateOnKeyEvent del, object owner, bool bExclusive)
        {
            AddKeyBinding(m_keyUpDelegates, key, del, owner, bExclusive);
        }

        public void RemoveOnKeyUpDelegate(Keys key, DelegateOnKeyEvent del, object owner)
        {
            RemoveKeyBinding(m_keyUpDelegates, key, del, owner);
        }

        /// <summary>
        /// Creates the button's list on first use. A delegate and owner pair that is already bound
        /// is not added again; only its exclusive flag is overwritten, so a plain assignment after
        /// an exclusive one demotes it.
        /// </summary>
        private static void AddButtonBinding(Dictionary<GamePadButton, List<ButtonBinding>> table, GamePadButton button, DelegateOnButtonEvent del, object owner, bool bExclusive)
        {
            List<ButtonBinding> list;
            if (!table.TryGetValue(button, out list))
            {
                list = new List<ButtonBinding>();
                table[button] = list;
            }

            // The same delegate and owner are held once.
            for (int i = 0; i < list.Count; ++i)
            {
                // Delegate == compares target and method, so two delegates made from the same
                // method on the same object count as the same binding.
                if (list[i].m_delegate == del && list[i].m_owner == owner)
                {
                    list[i].m_bExclusive = bExclusive;
                    return;
                }
            }

            ButtonBinding binding = new ButtonBinding();
            binding.m_delegate = del;
            binding.m_owner = owner;
            binding.m_bExclusive = bExclusive;
            list.Add(binding);
        }

        /// <summary>
        /// Unbound pairs are ignored. An emptied list is left in the table.
        /// </summary>
        private static void RemoveButtonBinding(Dictionary<GamePadButton, List<ButtonBinding>> table, GamePadButton button, DelegateOnButtonEvent del, object owner)
        {
            List<ButtonBinding> list;
            if (table.TryGetValue(button, out list))
                list.RemoveAll(b => b.m_delegate == del && b.m_owner == owner);
        }

        /// <summary>
        /// Same rules as AddButtonBinding, applied to keys.
        /// </summary>
        private static void AddKeyBinding(Dictionary<Keys, List<KeyBinding>> table, Keys key, DelegateOnKeyEvent del, object owner, bool bExclusive)
        {
            List<KeyBinding> list;
            if (!table.TryGetValue(key, out list))
            {
                list = new List<KeyBinding>();
                table[key] = list;
            }

            for (int i = 0; i < list.Count; ++i)
            {
                if (list[i].m_delegate == del && list[i].m_owner == owner)
                {
                    list[i].m_bExclusive = bExclusive;
                    return;
                }
            }

            KeyBinding binding = new KeyBinding();
            binding.m_delegate = del;
            binding.m_owner = owner;
            binding.m_bExclusive = bExclusive;
            list.Add(binding);
        }

        private static void RemoveKeyBinding(Dictionary<Keys, List<KeyBinding>> table, Keys key, DelegateOnKeyEvent del, object owner)
        {
            List<KeyBinding> list;
            if (table.TryGetValue(key, out list))
                list.RemoveAll(b => b.m_delegate == del && b.m_owner == owner);
        }

        #endregion Delegate assignment

        #region Queries

        /// <summary>
        /// Answers from the snapshot taken in the last Update, not the live keyboard, so every
        /// query within a frame agrees.
        /// </summary>
        public bool IsKeyDown(Keys key)
        {
            return m_keyboardState.IsKeyDown(key);
        }

        /// <summary>
        /// Caps Lock as of this frame's keyboard state.
        /// </summary>
        internal bool IsCapsLockOn
        {
            get { return m_keyboardState.CapsLock; }
        }

        /// <summary>
        /// Like IsKeyDown, this reads the last Update's snapshot.
        /// </summary>
        public bool IsMouseButtonDown(MouseButton button)
        {
            return GetButtonState(m_mouseState, button) == ButtonState.Pressed;
        }

        public Vector2 GetMousePosition()
        {
            return new Vector2(m_mouseState.X, m_mouseState.Y);
        }

        /// <summary>
        /// True if any of the four pads was connected at the last Update.
        /// </summary>
        public bool IsGamePadConnected()
        {
            for (int i = 0; i < MAX_GAMEPADS; ++i)
            {
                if (m_gamePadStates[i].IsConnected)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// True once a key was pressed while KeyboardDetection was on.
        /// </summary>
        public bool IsKeyboardConnected()
        {
            return m_bKeyboardDetected;
        }

        /// <summary>
        /// True once the mouse moved or clicked over the window.
        /// </summary>
        public bool IsMouseConnected()
        {
            return m_bMouseDetected;
        }

        public bool IsTouchConnected()
        {
            // The touch panel is queried only when a game is running; with none this is false.
            return World.Instance.Game != null && TouchPanel.GetCapabilities().IsConnected;
        }

        /// <summary>
        /// Returns false and leaves pos at its default when no finger with this id is down.
        /// </summary>
        public bool GetTouchPosition(int id, out Vector2 pos)
        {
            return m_touchPositions.TryGetValue(id, out pos);
        }

        /// <summary>
        /// Tests only fingers currently down; a finger lifted this frame is already gone from the
        /// table.
        /// </summary>
        public bool IsTouchingInside(BoundingBox2D bounds)
        {
            foreach (Vector2 pos in m_touchPositions.Values)
            {
                if (bounds.Contains(pos))
                    return true;
            }
            return false;
        }

        public void IdleTimeReset()
        {
            // The next Update adds that frame's time again, so IdleTime restarts from the next
            // frame's dt.
            m_idleTime = 0.0f;
        }

        /// <summary>
        /// Forgets every touch in progress and tells the touch listeners to do the same.
        /// </summary>
        public void TouchReset()
        {
            m_touchPositions.Clear();
            // Copied to an array so a listener may unregister itself inside TouchReset without
            // disturbing the loop.
            ITouchListener[] listeners = m_touchListeners.ToArray();
            for (int i = 0; i < listeners.Length; ++i)
                listeners[i].TouchReset();
            GestureManager.Instance.Reset();
        }

        #endregion Queries

        #region Update

        /// <summary>
        /// Reads every device and hands the snapshots to the overload below. That overload holds
        /// all the logic and can also be fed states that did not come from the devices.
        /// </summary>
        public void Update(GameTime aTime)
        {
            KeyboardState keyboard = Keyboard.GetState();
            MouseState mouse = Mouse.GetState();
            GamePadState[] pads = new GamePadState[MAX_GAMEPADS];
            for (int i = 0; i < MAX_GAMEPADS; ++i)
            {
                try
                {
                    // A pad whose read throws gets GamePadState.Default instead, so one failing
                    // controller does not stop the frame.
                    pads[i] = GamePad.GetState((PlayerIndex)i);
                }
                catch
                {
                    pads[i] = GamePadState.Default;
                }
            }

            // With no game running the touch panel is not read, and an empty collection goes on to
            // gestures and touches.
            TouchCollection touches = new TouchCollection();
            if (World.Instance.Game != null)
                touches = TouchPanel.GetState();

            Update(aTime, keyboard, mouse, pads, touches);
        }

        /// <summary>
        /// One frame from the given device states: the compares against the previous frame decide
        /// which buttons, keys and touches changed.
        /// </summary>
        public void Update(GameTime aTime, KeyboardState keyboard, MouseState mouse, GamePadState[] pads, TouchCollection touches)
        {
            // Both clocks advance even when input is ignored below, so idle time keeps growing
            // while the window lacks focus.
            float dt = (float)aTime.ElapsedGameTime.TotalSeconds;
            m_time += dt;
            m_idleTime += dt;

            m_prevKeyboardState = m_keyboardState;
            m_keyboardState = keyboard;
            m_prevMouseState = m_mouseState;
            m_mouseState = mouse;
            for (int i = 0; i < MAX_GAMEPADS; ++i)
            {
                m_prevGamePadStates[i] = m_gamePadStates[i];
                // A null or short pads array fills the missing slots with GamePadState.Default.
                m_gamePadStates[i] = (pads != null && i < pads.Length) ? pads[i] : GamePadState.Default;
            }

            bool bFirstMouseState = !m_bHasMouseState;
            m_bHasMouseState = true;

            // The snapshots above are shifted before this check, so on the frame focus returns the
            // compares are still one frame deep. A key that went down while unfocused and is still
            // held raises no down event, and one released while unfocused raises no up event.
            if (!ShouldProcessInput())
                return;

            // This order sets the dispatch order within a frame: keys, then pads, then mouse, then
            // gestures and touches.
            UpdateKeys();
            UpdateGamePads();
            if (!bFirstMouseState)
                UpdateMouse();
            // Gestures first, so a touch listener hearing of a lift can already look up the
            // gesture it ended (GestureManager.Find).
            GestureManager.Instance.Update(aTime, touches);
            UpdateTouches(touches);
        }

        /// <summary>
        /// Only edges fire: a key held across frames raises one down event and no repeats. Downs
        /// are the current keys that were up last frame, ups the reverse, and all downs of a frame
        /// are sent before any up.
        /// </summary>
        private void UpdateKeys()
        {
            Keys[] down = m_keyboardState.GetPressedKeys();
            for (int i = 0; i < down.Length; ++i)
            {
                if (!m_prevKeyboardState.IsKeyDown(down[i]))
                {
                    m_idleTime = 0.0f;
                    if (KeyboardDetection)
                        m_bKeyboardDetected = true;
                    CallKeyDelegates(m_keyDownDelegates, down[i]);
                }
            }

            Keys[] wasDown = m_prevKeyboardState.GetPressedKeys();
            for (int i = 0; i < wasDown.Length; ++i)
            {
                if (!m_keyboardState.IsKeyDown(wasDown[i]))
                    CallKeyDelegates(m_keyUpDelegates, wasDown[i]);
            }
        }

        /// <summary>
        /// Every GamePadButton member is tested on each pad, comparing this frame with the last.
        /// </summary>
        private void UpdateGamePads()
        {
            Array buttons = Enum.GetValues(typeof(GamePadButton));
            for (int pad = 0; pad < MAX_GAMEPADS; ++pad)
            {
                // A pad is skipped only when it is disconnected in both frames. On the frame it
                // disconnects it is still scanned, and because IsButtonDown reports a disconnected
                // state as all released, every button it held gets an up event.
                if (!m_gamePadStates[pad].IsConnected && !m_prevGamePadStates[pad].IsConnected)
                    continue;

                foreach (GamePadButton button in buttons)
                {
                    bool bDown = IsButtonDown(m_gamePadStates[pad], button);
                    bool bWasDown = IsButtonDown(m_prevGamePadStates[pad], button);
                    if (bDown && !bWasDown)
                    {
                        m_idleTime = 0.0f;
                        CallButtonDelegates(m_buttonDownDelegates, button, pad);
                    }
                    else if (!bDown && bWasDown)
                    {
                        CallButtonDelegates(m_buttonUpDelegates, button, pad);
                    }
                }
            }
        }

        private void UpdateMouse()
        {
            // The current position goes with every event of the frame, up and wheel events
            // included.
            Vector2 pos = new Vector2(m_mouseState.X, m_mouseState.Y);
            Vector2 prevPos = new Vector2(m_prevMouseState.X, m_prevMouseState.Y);

            // Any move, even by one unit, counts as motion and as proof a mouse is present.
            if (pos != prevPos)
            {
                m_bMouseDetected = true;
                m_idleTime = 0.0f;
                DispatchMouse(l => l.MouseMotionEvent(pos));
            }

            foreach (MouseButton button in Enum.GetValues(typeof(MouseButton)))
            {
                ButtonState state = GetButtonState(m_mouseState, button);
                ButtonState prevState = GetButtonState(m_prevMouseState, button);
                // Only the released-to-pressed edge is a down; a button held across frames sends
                // nothing more.
                if (state == ButtonState.Pressed && prevState == ButtonState.Released)
                {
                    m_bMouseDetected = true;
                    m_idleTime = 0.0f;
                    MouseButton b = button;
                    DispatchMouse(l => l.MouseDownEvent(pos, b));

                    if (button == MouseButton.Left)
                    {
                        // Worked case: left clicks at m_time 1.00 and 1.20, at (100, 100) and
                        // (102, 101), are 0.2 s and about 2.24 apart. That is within 0.3 and 4, so
                        // the second click sends MouseDownEvent and then MouseDoubleClickEvent.
                        // Only left clicks are timed.
                        if (m_lastClickTime >= 0 && (m_time - m_lastClickTime) <= DOUBLE_CLICK_TIME &&
                            Vector2.Distance(pos, m_lastClickPos) <= DOUBLE_CLICK_DISTANCE)
                        {
                            DispatchMouse(l => l.MouseDoubleClickEvent(pos, b));
                            // Clearing the stored click makes a third quick click start a new pair
                            // instead of pairing with the second.
                            m_lastClickTime = -1.0f;
                        }
                        else
                        {
                            // A click too late or too far away becomes the first click of a
                            // possible new pair.
                            m_lastClickTime = m_time;
                            m_lastClickPos = pos;
                        }
                    }
                }
                else if (state == ButtonState.Released && prevState == ButtonState.Pressed)
                {
                    MouseButton b = button;
                    DispatchMouse(l => l.MouseUpEvent(pos, b));
                }
            }

            // ScrollWheelValue is a running total, so the step is the change since last frame: 240
            // then 360 gives delta 120, sent with the new total 360.
            int delta = m_mouseState.ScrollWheelValue - m_prevMouseState.ScrollWheelValue;
            if (delta != 0)
            {
                m_idleTime = 0.0f;
                int value = m_mouseState.ScrollWheelValue;
                DispatchMouse(l => l.MouseWheelEvent(value, delta));
            }
        }

        private void UpdateTouches(TouchCollection touches)
        {
            // A copy of last frame's table, taken before this frame's changes, used to spot real
            // motion and to compute pinch deltas.
            Dictionary<int, Vector2> prevPositions = new Dictionary<int, Vector2>(m_touchPositions);

            for (int i = 0; i < touches.Count; ++i)
            {
                TouchLocation touch = touches[i];
                int id = touch.Id;
                Vector2 pos = touch.Position;

                switch (touch.State)
                {
                    case TouchLocationState.Pressed:
                        m_idleTime = 0.0f;
                        m_touchPositions[id] = pos;
                        DispatchTouch(l => l.TouchDownEvent(id, pos));
                        break;
                    case TouchLocationState.Moved:
                        m_touchPositions[id] = pos;
                        // A Moved report at last frame's position is not dispatched and does not
                        // reset idle time. A Moved id with no previous entry counts as moved.
                        if (!prevPositions.ContainsKey(id) || prevPositions[id] != pos)
                        {
                            m_idleTime = 0.0f;
                            DispatchTouch(l => l.TouchMotionEvent(id, pos));
                        }
                        break;
                    // Released and Invalid both end the finger, and the up event carries the
                    // position reported with the release.
                    case TouchLocationState.Released:
                    case TouchLocationState.Invalid:
                        m_touchPositions.Remove(id);
                        DispatchTouch(l => l.TouchUpEvent(id, pos));
                        break;
                }
            }

            // Two fingers that both moved this frame make a pinch.
            if (m_touchPositions.Count == 2)
            {
                int[] ids = new int[2];
                // Dictionary key order decides which finger is pos1; it is not tied to which
                // finger landed first.
                m_touchPositions.Keys.CopyTo(ids, 0);
                Vector2 pos1 = m_touchPositions[ids[0]];
                Vector2 pos2 = m_touchPositions[ids[1]];
                Vector2 prev1, prev2;
                if (prevPositions.TryGetValue(ids[0], out prev1) && prevPositions.TryGetValue(ids[1], out prev2))
                {
                    Vector2 delta1 = pos1 - prev1;
                    Vector2 delta2 = pos2 - prev2;
                    // Sent when at least one finger moved, and a still finger's delta is zero:
                    // fingers going from (100, 100) and (200, 100) to (90, 100) and (200, 100)
                    // give deltas (-10, 0) and (0, 0).
                    if (delta1 != Vector2.Zero || delta2 != Vector2.Zero)
                        DispatchTouch(l => l.TouchGesture(TouchGesture.Pinch, pos1, pos2, delta1, delta2));
                }
            }
        }

        /// <summary>
        /// Called by the GestureManager when it recognises a double tap, so touch listeners hear of
        /// it too.
        /// </summary>
        internal void OnDoubleTap(Vector2 pos)
        {
            // Both positions are the tap point and both deltas are zero, so the double tap shares
            // the TouchGesture call used by Pinch.
            DispatchTouch(l => l.TouchGesture(TouchGesture.DoubleTap, pos, pos, Vector2.Zero, Vector2.Zero));
        }

        #endregion Update

        #region Dispatch

        /// <summary>
        /// The snapshot lets a listener register or unregister others during a call; a listener
        /// added mid-dispatch is first asked on the next event. The walk from the end asks the
        /// newest first and stops at the first true.
        /// </summary>
        private void DispatchMouse(Func<IMouseListener, bool> handler)
        {
            IMouseListener[] listeners = m_mouseListeners.ToArray();
            for (int i = listeners.Length - 1; i >= 0; --i)
            {
                // A listener removed by an earlier one this frame hears nothing more.
                if (m_mouseListeners.Contains(listeners[i]) && handler(listeners[i]))
                    return;
            }
        }

        /// <summary>
        /// Same rules as DispatchMouse, applied to touch listeners.
        /// </summary>
        private void DispatchTouch(Func<ITouchListener, bool> handler)
        {
            ITouchListener[] listeners = m_touchListeners.ToArray();
            for (int i = listeners.Length - 1; i >= 0; --i)
            {
                if (m_touchListeners.Contains(listeners[i]) && handler(listeners[i]))
                    return;
            }
        }

        /// <summary>
        /// Unlike listeners, delegates cannot claim an event: every eligible binding runs.
        /// </summary>
        private void CallButtonDelegates(Dictionary<GamePadButton, List<ButtonBinding>> table, GamePadButton button, int controllerIndex)
        {
            List<ButtonBinding> list;
            if (!table.TryGetValue(button, out list) || list.Count == 0)
                return;

            // Newest first, as the listeners are: a screen's Back opens its dialog before an
            // older widget's Back looks for an open dialog.
            bool bExclusive = list.Exists(b => b.m_bExclusive);
            // The snapshot lets delegates assign or remove bindings for this button while it is
            // being handled; a binding assigned now first runs on the next press.
            ButtonBinding[] bindings = list.ToArray();
            for (int i = bindings.Length - 1; i >= 0; --i)
            {
                if (bExclusive && !bindings[i].m_bExclusive)
                    continue;
                // A delegate removed by an earlier one in this same press is skipped.
                if (list.Contains(bindings[i]))
                    bindings[i].m_delegate(this, button, controllerIndex);
            }
        }

        /// <summary>
        /// Key delegates follow the button rules except for order: they run oldest first, in
        /// assignment order, and not newest first.
        /// </summary>
        private void CallKeyDelegates(Dictionary<Keys, List<KeyBinding>> table, Keys key)
        {
            List<KeyBinding> list;
            if (!table.TryGetValue(key, out list) || list.Count == 0)
                return;

            bool bExclusive = list.Exists(b => b.m_bExclusive);
            KeyBinding[] bindings = list.ToArray();
            for (int i = 0; i < bindings.Length; ++i)
            {
                if (bExclusive && !bindings[i].m_bExclusive)
                    continue;
                if (list.Contains(bindings[i]))
                    bindings[i].m_delegate(this, key);
            }
        }

        #endregion Dispatch

        #region State helpers

        /// <summary>
        /// Middle is the default branch, so any value other than Left or Right reads the middle
        /// button.
        /// </summary>
        private static ButtonState GetButtonState(MouseState state, MouseButton button)
        {
            switch (button)
            {
                case MouseButton.Left:
                    return state.LeftButton;
                case MouseButton.Right:
                    return state.RightButton;
                default:
                    return state.MiddleButton;
            }
        }

        /// <summary>
        /// Analog members use strict comparisons, so a trigger at exactly 0.5 or a stick axis at
        /// exactly ±0.5 is not down.
        /// </summary>
        private static bool IsButtonDown(GamePadState state, GamePadButton button)
        {
            if (!state.IsConnected)
                return false;

            switch (button)
            {
                case GamePadButton.A: return state.Buttons.A == ButtonState.Pressed;
                case GamePadButton.B: return state.Buttons.B == ButtonState.Pressed;
                case GamePadButton.X: return state.Buttons.X == ButtonState.Pressed;
                case GamePadButton.Y: return state.Buttons.Y == ButtonState.Pressed;
                case GamePadButton.Back: return state.Buttons.Back == ButtonState.Pressed;
                case GamePadButton.Start: return state.Buttons.Start == ButtonState.Pressed;
                case GamePadButton.LeftShoulder: return state.Buttons.LeftShoulder == ButtonState.Pressed;
                case GamePadButton.RightShoulder: return state.Buttons.RightShoulder == ButtonState.Pressed;
                case GamePadButton.LeftTrigger: return state.Triggers.Left > TRIGGER_BUTTON_THRESHOLD;
                case GamePadButton.RightTrigger: return state.Triggers.Right > TRIGGER_BUTTON_THRESHOLD;
                case GamePadButton.LeftStick: return state.Buttons.LeftStick == ButtonState.Pressed;
                case GamePadButton.RightStick: return state.Buttons.RightStick == ButtonState.Pressed;
                case GamePadButton.BigButton: return state.Buttons.BigButton == ButtonState.Pressed;
                case GamePadButton.DPadUp: return state.DPad.Up == ButtonState.Pressed;
                case GamePadButton.DPadDown: return state.DPad.Down == ButtonState.Pressed;
                case GamePadButton.DPadLeft: return state.DPad.Left == ButtonState.Pressed;
                case GamePadButton.DPadRight: return state.DPad.Right == ButtonState.Pressed;
                case GamePadButton.LeftStickUp: return state.ThumbSticks.Left.Y > STICK_BUTTON_THRESHOLD;
                case GamePadButton.LeftStickDown: return state.ThumbSticks.Left.Y < -STICK_BUTTON_THRESHOLD;
                case GamePadButton.LeftStickLeft: return state.ThumbSticks.Left.X < -STICK_BUTTON_THRESHOLD;
                case GamePadButton.LeftStickRight: return state.ThumbSticks.Left.X > STICK_BUTTON_THRESHOLD;
                case GamePadButton.RightStickUp: return state.ThumbSticks.Right.Y > STICK_BUTTON_THRESHOLD;
                case GamePadButton.RightStickDown: return state.ThumbSticks.Right.Y < -STICK_BUTTON_THRESHOLD;
                case GamePadButton.RightStickLeft: return state.ThumbSticks.Right.X < -STICK_BUTTON_THRESHOLD;
                case GamePadButton.RightStickRight: return state.ThumbSticks.Right.X > STICK_BUTTON_THRESHOLD;
                default: return false;
            }
        }

        #endregion State helpers
    }
}
