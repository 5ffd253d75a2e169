/*
 * Drives a boid along a heading that turns randomly at fixed intervals, and returns the current
 * unit heading times Speed.
 */
using Microsoft.Xna.Framework;
using AngelXNA.Actors;
using AngelXNA.Util;

namespace AngelXNA.AI {
	public class SteeringBehavior_Wander : SteeringBehavior {
		protected float	m_rotPeriod;
		protected float	m_rotTimer;
		protected float	m_lookAheadDist		= 1;
		protected float	m_lookAheadRadius	= 0.5f;
		protected Vector2 m_lastDir;

		public SteeringBehavior_Wander( float speed, float rotationDeltaTime ) {
			Speed = speed;
			m_rotPeriod = rotationDeltaTime;
			m_lastDir.X = MathUtil.RandomFloat( 1 ) - 0.5f;
			m_lastDir.Y = MathUtil.RandomFloat( 1 ) - 0.5f;

			// A zero vector can't be normalized, so this falls back to straight up.
			if( m_lastDir.X == 0 && m_lastDir.Y == 0 ) {
				m_lastDir.Y = 1;
			}

			m_lastDir.Normalize();
		}

		public override Vector2 CalcSteeringForce( float dt, Vector2 curSteeringForce ) {
			m_rotTimer += dt;


			if( m_rotTimer > m_rotPeriod ) {
				m_rotTimer = 0;
				// The heading, scaled by the look-ahead distance, is offset by a random point on a
				// circle. With distance 1 and radius 0.5, the heading turns by at most 30 degrees.
				float a = MathUtil.RandomFloat( MathHelper.TwoPi );

				Vector2 n = m_lastDir;
				n *= m_lookAheadDist;
				n.X += m_lookAheadRadius * (float)System.Math.Sin( a );
				n.Y += m_lookAheadRadius * (float)System.Math.Cos( a );

				n.Normalize();

				m_lastDir = n;
			}

			return m_lastDir * Speed;
		}

		public override void DebugDisplay() {
		}
	}
}
