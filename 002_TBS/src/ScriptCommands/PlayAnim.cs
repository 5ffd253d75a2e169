/*
 * Starts a named animation on a sprite actor as a script step and, when asked to wait, reports
 * completion once that animation ends. Enter finds the actor through a delegate or by name. It
 * then either switches the actor's animation state machine or plays the clip directly, and records
 * which of the two it used. IsComplete polls that record, and Exit clears it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;

namespace TBS.ScriptCommands
{
	public class PlayAnim : Command
	{
		private string m_actorName;
		private Util.FindActor m_actorFunc;
		private string m_animName;
		private bool m_bLoop;
		private bool m_bWait = false;
		private bool m_bForceReenterState = false;

		/// <summary>
		/// Set only when the actor's state machine owns the animation; after Enter at most one of
		/// this and m_waitOnSprite is non-null, and both stay null if Enter returned early.
		/// </summary>
		private AnimState m_waitOnState;
		private SpriteActor m_waitOnSprite;

		/// <summary>
		/// Plays the animation once.
		/// </summary>
		public PlayAnim(string actor, string anim) :
			this(actor, anim, false)
		{
		}

		public PlayAnim(string actor, string anim, bool loop) :
			this(actor, anim, loop, false)
		{
		}

		public PlayAnim(string actor, string anim, bool loop, bool wait) :
			this(actor, anim, loop, wait, false)
		{
		}

		/// <summary>
		/// Name-based constructor; the shorter overloads chain here with loop, wait and
		/// force-reenter defaulting to false.
		/// </summary>
		public PlayAnim(string actor, string anim, bool loop, bool wait, bool bForceReenterState)
		{
			m_actorName = actor;
			m_actorFunc = null;
			m_animName = anim;
			m_bLoop = loop;
			m_bWait = wait;
			m_bForceReenterState = bForceReenterState;
		}

		/// <summary>
		/// Looks the actor up through the delegate each time Enter runs instead of by name.
		/// </summary>
		public PlayAnim(Util.FindActor actorFunc, string anim, bool loop, bool wait, bool bForceReenterState)
		{
			m_actorName = null;
			m_actorFunc = actorFunc;
			m_animName = anim;
			m_bLoop = loop;
			m_bWait = wait;
			m_bForceReenterState = bForceReenterState;
		}

		public override void Enter()
		{
			if (string.IsNullOrEmpty(m_animName))
			{
				return;
			}

			SpriteActor spriteActor = null;
			if (m_actorFunc != null)
			{
				spriteActor = m_actorFunc() as SpriteActor;
			}
			else
			{
				if (string.IsNullOrEmpty(m_actorName))
				{
					return;
				}

				spriteActor = Actor.GetNamed(m_actorName) as SpriteActor;
			}

			if (spriteActor == null)
			{
				return;
			}

			if (spriteActor is UnitDecorative)
			{
				((UnitDecorative)spriteActor).AllowAnimAdvance = true;
			}

			// A matching state-machine state takes precedence over playing the clip directly; the
			// loop flag is only used on the direct path.
			if (spriteActor.AnimSM != null && spriteActor.AnimSM.HasState(m_animName))
			{
				spriteActor.AnimSM.GoToState(m_animName, m_bForceReenterState);
				m_waitOnState = spriteActor.AnimSM.GetState(m_animName);
				m_waitOnSprite = null;
			}
			else
			{
				spriteActor.PlayAnim(m_animName, m_bLoop);
				m_waitOnSprite = spriteActor;
				m_waitOnState = null;
			}
		}

		public override bool IsComplete()
		{
			if (!m_bWait)
			{
				return true;
			}

			if (m_waitOnState != null)
			{
				// Done once the state machine has left this state or the state reports it
				// finished, so switching the machine elsewhere also ends the wait.
				return m_waitOnState.IsCurrentState() == false || m_waitOnState.IsFinished() == true;
			}

			// Also covers Enter returning early without an actor, so a waiting command then
			// completes on its first check.
			if (m_waitOnSprite == null || m_waitOnSprite.SpriteObject == null)
			{
				return true;
			}

			// just check if we are at end of animation
			return m_waitOnSprite.IsPlayingAnim(m_animName) == false || m_waitOnSprite.IsAtEndOfAnim() == true;
		}

		public override void Exit(bool bIsLevelExiting)
		{
			m_waitOnState = null;
			m_waitOnSprite = null;
		}
	}
}
