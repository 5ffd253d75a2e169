/*
 * Moves one point by blending steering behaviors. AddBehavior binds each behavior to the boid.
 * Update sums the enabled behaviors' forces into a new velocity, clamps its speed, and optionally
 * confines the position to a rectangle. It then advances the position by velocity times dt.
 */
using Microsoft.Xna.Framework;
using AngelXNA.Actors;
using System.Collections.Generic;
using AngelXNA.Util;

namespace AngelXNA.AI {
	public class SteeringBoid {
		public bool DebugDisplayEnabled { get; set; }
		public Actor Owner { get; set; }

		protected float			m_maxForce		= 1000;
		protected float			m_maxSpeed		= 1000;
		protected float			m_minSpeed		= 1;
		protected Vector2		m_pos;
		protected Vector2		m_vel;
		protected List<SteeringBehavior> m_behaviors = new List<SteeringBehavior>();

		protected bool			m_bUseBounds;
		protected float			m_left;
		protected float			m_top;
		protected float			m_right;
		protected float			m_bottom;

		public virtual void Update( float dt ) {
			Vector2 desiredForce = Vector2.Zero;
			for( int i = 0; i < m_behaviors.Count; ++i ) {
				// Each behavior receives the forces summed so far. With debug display on, Owner
				// must be set, because the arrows are drawn from its position.
				if( m_behaviors[i] != null && m_behaviors[i].Enabled ) {
					Vector2 force = m_behaviors[i].CalcSteeringForce( dt, desiredForce );

					if( DebugDisplayEnabled ) {
						Overlay.Instance.DrawArrow( Owner.Position, Owner.Position + force, m_behaviors[i].DebugColor );
					}

					desiredForce += force;
				}
			}

			// The summed force replaces the velocity outright instead of accelerating it.
			m_vel = desiredForce;
			float speed = m_vel.Length();
			if( speed > m_maxSpeed ) {
				m_vel /= speed;
				m_vel *= m_maxSpeed;
			}
			else if( speed > 0.00001f && speed < m_minSpeed ) {
				m_vel /= speed;
				m_vel *= m_minSpeed;
			}

			if( m_bUseBounds ) {
				Vector2 reflectionForces = Vector2.Zero;

				// check our actor bounds against the screen
				if( m_pos.X < m_left ) {
					m_pos.X = m_left;
					reflectionForces.X += 0.1f;
				}
				if( m_pos.X > m_right ) {
					m_pos.X = m_right;
					reflectionForces.X -= 0.1f;
				}
				// Top is the larger Y value, so a position below bottom is raised to it.
				if( m_pos.Y < m_bottom ) {
					m_pos.Y = m_bottom;
					reflectionForces.Y += 0.1f;
				}
				if( m_pos.Y > m_top ) {
					m_pos.Y = m_top;
					reflectionForces.Y += -0.1f;
				}

				// Each clamped axis gets a 0.1 push back inward, added after the speed clamp.
				m_vel += reflectionForces;
			}

			m_pos += m_vel * dt;
		}

		public Vector2 GetPosition()			{ return m_pos; }
		public Vector2 GetVelocity()			{ return m_vel; }

		public void SetPosition( Vector2 startingPos )	{ m_pos = startingPos; }
		
		public void AddBehavior( SteeringBehavior sb ) {
			if( sb != null ) {
				sb.Init( this );

				m_behaviors.Add( sb );
			}
		}

		public void EnableBounds( float left, float top, float right, float bottom ) {
			m_bUseBounds = true;
			m_left	= left;
			m_top	= top;
			m_right = right;
			m_bottom = bottom;
		}

		public void DisableBounds() {
			m_bUseBounds = false;
		}

		public void EnableAllBehaviors( bool bEnable ) {
			for( int i = 0; i < m_behaviors.Count; ++i ) {
				if( m_behaviors[i] != null ) {
					m_behaviors[i].Enabled = bEnable;
				}
			}
		}
	}

	public class SteeringNullBoid : SteeringBoid {
		/// <summary>
		/// Update recomputes the velocity from the behaviors, so a velocity set here lasts only
		/// until the next Update.
		/// </summary>
		public void SetVelocity( Vector2 vel ) {
			m_vel = vel;
		}
	}

}
