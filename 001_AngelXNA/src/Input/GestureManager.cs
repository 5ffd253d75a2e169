using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;

namespace AngelXNA.Input
{
    /// <summary>
    /// Turns the raw touches of the touch panel into gestures: taps, double and tandem taps,
    /// holds, drags and two-finger pinches. Each finger is followed as a Touch; listeners get the
    /// per-finger down, motion and up events, then the recognised gesture through
    /// TouchGestureEvent. Listeners are asked newest first and the first that returns true takes
    /// the event. The distance thresholds are in screen pixels and are set by the game to suit
    /// the screen density.
    /// </summary>
    public class GestureManager
    {
        /// <summary>
        /// A finger that moves further than this from where it went down is dragging.
        /// </summary>
        public static float DragLength = 12.0f;
        /// <summary>
        /// A finger that stays within this distance for HoldTime is holding.
        /// </summary>
        public static float HoldLength = 12.0f;
        /// <summary>
        /// Two fingers tapping together must be further apart than this to be a tandem tap; a
        /// pinch pans only once its midpoint moves further than this.
        /// </summary>
        public static float TandemTapLength = 12.0f;
        /// <summary>
        /// A second tap within this distance of the first, in time, is a double tap.
        /// </summary>
        public static float DoubleTapLength = 18.0f;
        public static float HoldTime = 0.5f;
        public static float DoubleTapTime = 0.3f;
        /// <summary>
        /// Two fingers released within this time of each other tap together.
        /// </summary>
        public static float TandemTapTime = 0.15f;
        /// <summary>
        /// A touch held longer than this before release is not a tap.
        /// </summary>
        public static float TapTime = 0.3f;

        public class Touch
        {
            public enum Type
            {
                None = 0,
                DragStart,
                Drag,
                DragDone,
                Hold,
                HoldDone,
                TapInstant,
                /// <summary>
                /// The first tap of a double tap, for listeners that tell it apart; this recognizer
                /// reports that tap as TapInstant and never sends this type.
                /// </summary>
                DoubleTapFirst,
                DoubleTap,
                TandemTap,
                Pinch,
                PinchDone
            }

            public int id;
            public Type type;
            /// <summary>
            /// Where the finger went down.
            /// </summary>
            public Vector2 origin;
            public Vector2 curPos;
            /// <summary>
            /// Position at the previous update of this touch.
            /// </summary>
            public Vector2 lastPos;
            /// <summary>
            /// Seconds between the last two updates of this touch.
            /// </summary>
            public float dt;

            internal float m_downTime;
            internal float m_lastUpdateTime;
            internal bool m_bDragging;
            internal bool m_bHolding;
            internal bool m_bPinching;
            internal bool m_bReleased;

            public Touch(int touchId, Vector2 pos, float time)
            {
                id = touchId;
                type = Type.None;
                origin = curPos = lastPos = pos;
                m_downTime = m_lastUpdateTime = time;
            }
        }

        private static GestureManager s_instance;
        public static GestureManager Instance
        {
            get
            {
                if (s_instance == null)
                    s_instance = new GestureManager();
                return s_instance;
            }
        }

        private List<IGestureListener> m_listeners = new List<IGestureListener>();
        private Dictionary<int, Touch> m_touches = new Dictionary<int, Touch>();
        /// <summary>
        /// Touches lifted during the last update; Find still returns them until the next one.
        /// </summary>
        private List<Touch> m_released = new List<Touch>();
        private float m_time;

        private bool m_bLastTapValid;
        private float m_lastTapTime;
        private Vector2 m_lastTapPos;
        private Touch m_pendingTandem;
        private bool m_bDoubleTapDidTimeOut = true;

        /// <summary>
        /// True when the last tap's double-tap window ran out without a second tap.
        /// </summary>
        public bool DoubleTapDidTimeOut
        {
            get { return m_bDoubleTapDidTimeOut; }
        }

        public void RegisterGestureListener(IGestureListener listener)
        {
            if (!m_listeners.Contains(listener))
                m_listeners.Add(listener);
        }

        public void UnregisterGestureListener(IGestureListener listener)
        {
            m_listeners.Remove(listener);
        }

        public Touch Find(int id)
        {
            Touch touch;
            if (m_touches.TryGetValue(id, out touch))
                return touch;
            for (int i = 0; i < m_released.Count; ++i)
            {
                if (m_released[i].id == id)
                    return m_released[i];
            }
            return null;
        }

        /// <summary>
        /// Drops every touch in progress and any pending tap.
        /// </summary>
        public void Reset()
        {
            m_touches.Clear();
            m_released.Clear();
            m_bLastTapValid = false;
            m_pendingTandem = null;
            m_bDoubleTapDidTimeOut = true;
        }

        public void Update(GameTime aTime, TouchCollection touches)
        {
            m_time += (float)aTime.ElapsedGameTime.TotalSeconds;
            m_released.Clear();

            if (m_bLastTapValid && m_time - m_lastTapTime > DoubleTapTime)
            {
                m_bLastTapValid = false;
                m_bDoubleTapDidTimeOut = true;
            }

            if (m_pendingTandem != null && m_time - m_pendingTandem.m_lastUpdateTime > TandemTapTime)
                m_pendingTandem = null;

            for (int i = 0; i < touches.Count; ++i)
            {
                TouchLocation location = touches[i];
                switch (location.State)
                {
                    case TouchLocationState.Pressed:
                        OnPressed(location.Id, location.Position);
                        break;
                    case TouchLocationState.Moved:
                        OnMoved(location.Id, location.Position);
                        break;
                    case TouchLocationState.Released:
                    case TouchLocationState.Invalid:
                        OnReleased(location.Id, location.Position);
                        break;
                }
            }

            UpdateHolds();
        }

        private void OnPressed(int id, Vector2 pos)
        {
            Touch touch = new Touch(id, pos, m_time);
            m_touches[id] = touch;
            Dispatch(l => l.TouchGestureDownEvent(touch));
        }

        private void OnMoved(int id, Vector2 pos)
        {
            Touch touch;
            if (!m_touches.TryGetValue(id, out touch))
            {
                OnPressed(id, pos);
                return;
            }

            if (pos == touch.curPos)
                return;

            touch.lastPos = touch.curPos;
            touch.curPos = pos;
            touch.dt = m_time - touch.m_lastUpdateTime;
            touch.m_lastUpdateTime = m_time;

            Dispatch(l => l.TouchGestureMotionEvent(touch));

            Touch other = GetOtherTouch(touch);
            if (other != null)
            {
                // Two fingers down: every move is part of a pinch.
                touch.m_bPinching = other.m_bPinching = true;
                touch.m_bDragging = other.m_bDragging = false;
                touch.m_bHolding = other.m_bHolding = false;
                touch.type = other.type = Touch.Type.Pinch;
                Dispatch(l => l.TouchGestureEvent(new Touch[] { touch, other }));
                return;
            }

            if (touch.m_bPinching)
                return;

            if (!touch.m_bDragging && Vector2.Distance(touch.origin, touch.curPos) > DragLength)
            {
                if (touch.m_bHolding)
                {
                    touch.m_bHolding = false;
                    touch.type = Touch.Type.HoldDone;
                    Dispatch(l => l.TouchGestureEvent(new Touch[] { touch }));
                }

                touch.m_bDragging = true;
                touch.type = Touch.Type.DragStart;
                Dispatch(l => l.TouchGestureEvent(new Touch[] { touch }));
            }

            if (touch.m_bDragging)
            {
                touch.type = Touch.Type.Drag;
                Dispatch(l => l.TouchGestureEvent(new Touch[] { touch }));
            }
        }

        private void OnReleased(int id, Vector2 pos)
        {
            Touch touch;
            if (!m_touches.TryGetValue(id, out touch))
                return;

            m_touches.Remove(id);
            m_released.Add(touch);
            touch.lastPos = touch.curPos;
            touch.curPos = pos;
            touch.dt = m_time - touch.m_lastUpdateTime;
            touch.m_lastUpdateTime = m_time;
            touch.m_bReleased = true;

            Dispatch(l => l.TouchGestureUpEvent(touch));

            if (touch.m_bPinching)
            {
                // The pinch ends with the first finger up; the other finger no longer counts.
                Touch other = GetOtherTouch(touch);
                touch.type = Touch.Type.PinchDone;
                if (other != null)
                {
                    other.type = Touch.Type.PinchDone;
                    other.m_bPinching = false;
                    m_touches.Remove(other.id);
                    Dispatch(l => l.TouchGestureEvent(new Touch[] { touch, other }));
                }
                else
                {
                    Dispatch(l => l.TouchGestureEvent(new Touch[] { touch }));
                }
                return;
            }

            if (touch.m_bDragging)
            {
                touch.type = Touch.Type.DragDone;
                Dispatch(l => l.TouchGestureEvent(new Touch[] { touch }));
                return;
            }

            if (touch.m_bHolding)
            {
                touch.type = Touch.Type.HoldDone;
                Dispatch(l => l.TouchGestureEvent(new Touch[] { touch }));
                return;
            }

            if (m_time - touch.m_downTime > TapTime)
                return;

            // A tap: two fingers tapping together, a second tap near the first, or a single tap.
            if (m_pendingTandem != null && m_pendingTandem != touch &&
                Vector2.Distance(m_pendingTandem.curPos, touch.curPos) > TandemTapLength)
            {
                Touch first = m_pendingTandem;
                m_pendingTandem = null;
                m_bLastTapValid = false;
                first.type = touch.type = Touch.Type.TandemTap;
                Dispatch(l => l.TouchGestureEvent(new Touch[] { first, touch }));
                return;
            }

            if (m_bLastTapValid && m_time - m_lastTapTime <= DoubleTapTime &&
                Vector2.Distance(m_lastTapPos, touch.curPos) <= DoubleTapLength)
            {
                m_bLastTapValid = false;
                m_bDoubleTapDidTimeOut = false;
                touch.type = Touch.Type.DoubleTap;
                Dispatch(l => l.TouchGestureEvent(new Touch[] { touch }));
                InputManager.Instance.OnDoubleTap(touch.curPos);
                return;
            }

            m_bLastTapValid = true;
            m_bDoubleTapDidTimeOut = false;
            m_lastTapTime = m_time;
            m_lastTapPos = touch.curPos;
            if (m_touches.Count > 0)
                m_pendingTandem = touch;

            touch.type = Touch.Type.TapInstant;
            Dispatch(l => l.TouchGestureEvent(new Touch[] { touch }));
        }

        private void UpdateHolds()
        {
            foreach (Touch touch in m_touches.Values)
            {
                if (touch.m_bHolding || touch.m_bDragging || touch.m_bPinching)
                    continue;

                if (m_time - touch.m_downTime >= HoldTime && Vector2.Distance(touch.origin, touch.curPos) <= HoldLength)
                {
                    touch.m_bHolding = true;
                    touch.type = Touch.Type.Hold;
                    Touch held = touch;
                    Dispatch(l => l.TouchGestureEvent(new Touch[] { held }));
                }
            }
        }

        private Touch GetOtherTouch(Touch touch)
        {
            if (m_touches.Count != 2 && !(touch.m_bReleased && m_touches.Count == 1))
                return null;

            foreach (Touch other in m_touches.Values)
            {
                if (other != touch)
                    return other;
            }
            return null;
        }

        private void Dispatch(Func<IGestureListener, bool> handler)
        {
            IGestureListener[] listeners = m_listeners.ToArray();
            for (int i = listeners.Length - 1; i >= 0; --i)
            {
                if (m_listeners.Contains(listeners[i]) && handler(listeners[i]))
                    return;
            }
        }
    }
}
