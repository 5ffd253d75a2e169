using System;
using Microsoft.Xna.Framework;

namespace AngelXNA.Actors
{
    /// <summary>
    /// One state of an AnimStateMachine. A state is entered, updated each frame and exited; once
    /// it reports IsFinished the machine moves on to NextStateName, or to its default state.
    /// The base state plays nothing and lasts m_duration seconds unless it loops.
    /// </summary>
    public class AnimState
    {
        protected string m_name = "";
        protected string m_nextStateName = "";
        protected bool m_bLooping;
        protected bool m_bBlendEnable = true;
        protected AnimStateMachine m_owner;
        /// <summary>
        /// Seconds since the state was last entered.
        /// </summary>
        protected float m_stateTime;
        protected float m_duration;

        public AnimState()
        {
        }

        /// <summary>
        /// The name the state is registered under in its machine.
        /// </summary>
        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        /// <summary>
        /// The state the machine goes to when this one finishes. Empty means the default state.
        /// </summary>
        public string NextStateName
        {
            get { return m_nextStateName; }
            set { m_nextStateName = value; }
        }

        /// <summary>
        /// A looping state never finishes on its own.
        /// </summary>
        public bool Looping
        {
            get { return m_bLooping; }
            set { m_bLooping = value; }
        }

        /// <summary>
        /// Whether entering the state blends from the previous pose.
        /// </summary>
        public bool BlendEnable
        {
            get { return m_bBlendEnable; }
            set { m_bBlendEnable = value; }
        }

        public AnimStateMachine Owner
        {
            get { return m_owner; }
        }

        public void SetOwner(AnimStateMachine owner)
        {
            m_owner = owner;
        }

        public bool IsCurrentState()
        {
            return m_owner != null && m_owner.GetCurrentState() == this;
        }

        /// <summary>
        /// Called by the machine each frame: advances the state time, then runs OnUpdate.
        /// </summary>
        internal void Update(float dt)
        {
            m_stateTime += dt;
            OnUpdate(dt);
        }

        public virtual void OnEnter()
        {
            m_stateTime = 0.0f;
        }

        public virtual void OnUpdate(float dt)
        {
        }

        public virtual void OnExit()
        {
        }

        /// <summary>
        /// Length of the state in seconds; for an animation state, its animation's length once
        /// entered.
        /// </summary>
        public virtual float GetDuration()
        {
            return m_duration;
        }

        public virtual bool IsFinished()
        {
            if (m_bLooping)
                return false;
            return m_stateTime >= m_duration;
        }

        /// <summary>
        /// Asked before the machine leaves this state for newState; false keeps this state.
        /// </summary>
        public virtual bool CanExitFor(AnimState newState)
        {
            return true;
        }

        public virtual void AddVelocity(Vector2 vel)
        {
        }

        public virtual bool AllowMoveInput()
        {
            return true;
        }

        public virtual void DebugDisplay(Vector2 pos)
        {
            if (m_owner != null && m_owner.Sprite != null)
                m_owner.Sprite.DebugDisplay(pos);
        }
    }
}
