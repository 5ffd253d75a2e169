using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace AngelXNA.Actors
{
    /// <summary>
    /// Named animation states of one actor. Only one state is current. GoToState moves to
    /// another state when the current one allows it; Update advances the current state and,
    /// once it finishes, moves to its next state, or to the default state.
    /// </summary>
    public class AnimStateMachine
    {
        private Dictionary<string, AnimState> m_states = new Dictionary<string, AnimState>(StringComparer.OrdinalIgnoreCase);
        protected AnimState m_curState;
        protected AnimState m_defaultState;
        protected Actor m_owner;
        private Sprite m_sprite;
        private Vector2 m_direction;

        public AnimStateMachine()
        {
        }

        public Actor Owner
        {
            get { return m_owner; }
            set { m_owner = value; }
        }

        /// <summary>
        /// The sprite the states play on. Unless set, it is the owner's sprite when the owner is
        /// a SpriteActor.
        /// </summary>
        public Sprite Sprite
        {
            get
            {
                if (m_sprite != null)
                    return m_sprite;
                SpriteActor spriteActor = m_owner as SpriteActor;
                return (spriteActor != null) ? spriteActor.SpriteObject : null;
            }
            set { m_sprite = value; }
        }

        /// <summary>
        /// The direction the owner is moving or facing in, for machines that pick states by it.
        /// </summary>
        public Vector2 Direction
        {
            get { return m_direction; }
            set { m_direction = value; }
        }

        public void AddState(string name, AnimState state)
        {
            if (state == null)
                return;
            state.Name = name;
            state.SetOwner(this);
            m_states[name] = state;
        }

        public void AddDefaultState(string name, AnimState state)
        {
            AddState(name, state);
            m_defaultState = state;
        }

        /// <summary>
        /// Puts state in place of the one registered under name. If the replaced state is
        /// current, it is exited and the new one entered.
        /// </summary>
        public void ReplaceState(string name, AnimState state)
        {
            AnimState old = GetState(name);
            AddState(name, state);
            if (old != null && m_defaultState == old)
                m_defaultState = state;
            if (old != null && m_curState == old)
            {
                old.OnExit();
                m_curState = state;
                if (state != null)
                    state.OnEnter();
            }
        }

        public bool HasState(string name)
        {
            return name != null && m_states.ContainsKey(name);
        }

        public AnimState GetState(string name)
        {
            AnimState state;
            if (name != null && m_states.TryGetValue(name, out state))
                return state;
            return null;
        }

        public AnimState GetCurrentState()
        {
            return m_curState;
        }

        public bool IsInState(string name)
        {
            return m_curState != null && string.Compare(m_curState.Name, name, StringComparison.OrdinalIgnoreCase) == 0;
        }

        public virtual AnimState GetDefaultState()
        {
            return m_defaultState;
        }

        public void SetDefaultState(string name)
        {
            AnimState state = GetState(name);
            if (state != null)
                m_defaultState = state;
        }

        public void GoToDefaultState()
        {
            AnimState state = GetDefaultState();
            if (state != null)
                GoToState(state, false);
        }

        public void GoToState(string name)
        {
            GoToState(name, false);
        }

        /// <summary>
        /// Moves to the named state. Going to the current state does nothing unless
        /// bForceReenter is set, which exits and enters it again. The current state may refuse
        /// through CanExitFor.
        /// </summary>
        public void GoToState(string name, bool bForceReenter)
        {
            AnimState state = GetState(name);
            if (state != null)
                GoToState(state, bForceReenter);
        }

        protected void GoToState(AnimState state, bool bForceReenter)
        {
            if (state == m_curState && !bForceReenter)
                return;

            if (m_curState != null)
            {
                if (!m_curState.CanExitFor(state))
                    return;
                m_curState.OnExit();
            }

            m_curState = state;
            if (m_curState != null)
                m_curState.OnEnter();
        }

        /// <summary>
        /// Leaves the named state if it is current, whatever CanExitFor says, and leaves the
        /// machine with no state.
        /// </summary>
        public void EndState(string name)
        {
            if (!IsInState(name))
                return;
            AnimState state = m_curState;
            m_curState = null;
            state.OnExit();
        }

        /// <summary>
        /// The state to move to once the current one finishes: its next state when it names
        /// one, else the default state. A finished default state has nowhere to go: null.
        /// </summary>
        protected virtual AnimState GetNextState()
        {
            if (m_curState != null && !string.IsNullOrEmpty(m_curState.NextStateName))
                return GetState(m_curState.NextStateName);

            AnimState state = GetDefaultState();
            return (state != m_curState) ? state : null;
        }

        /// <summary>
        /// With no current state the machine goes to its default state. Otherwise the current
        /// state is advanced and, once finished, left for GetNextState if it allows that.
        /// </summary>
        public virtual void Update(float dt)
        {
            if (m_curState == null)
            {
                GoToDefaultState();
                return;
            }

            m_curState.Update(dt);

            if (m_curState != null && m_curState.IsFinished())
            {
                AnimState next = GetNextState();
                if (next == m_curState)
                    return;
                if (next != null && !m_curState.CanExitFor(next))
                    return;

                AnimState finished = m_curState;
                m_curState = next;
                finished.OnExit();
                if (next != null)
                    next.OnEnter();
            }
        }
    }
}
