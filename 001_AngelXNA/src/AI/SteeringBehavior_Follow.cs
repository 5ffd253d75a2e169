/*
 * Steers a boid straight at TargetActor at Speed, and returns zero while no target is set.
 */
using Microsoft.Xna.Framework;
using AngelXNA.Actors;

namespace AngelXNA.AI {
	/// <summary>
	/// Boid follows the specified actor.
	/// </summary>
	public class SteeringBehavior_Follow : SteeringBehavior {
		protected Actor m_target;

		public Actor TargetActor {
			get { return m_target; }
			set { m_target = value; }
		}

		public override Vector2 CalcSteeringForce( float dt, Vector2 curSteeringForce ) {
			Vector2 desiredVec = Vector2.Zero;

			if( m_target != null ) {
				desiredVec = m_target.Position - m_boid.GetPosition();
				float distance = desiredVec.Length();
				// Skipping the division at zero distance keeps the result zero, not NaN, when the
				// boid sits on the target.
				if( distance > 0 ) {
					desiredVec /= distance;
				}
				desiredVec *= Speed;
			}

			return desiredVec;
		}
	}
}
