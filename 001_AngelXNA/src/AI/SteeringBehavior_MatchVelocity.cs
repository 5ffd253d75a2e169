/*
 * Nudges a boid's velocity toward the average velocity of the other managed boids within 5 units.
 * It returns a tenth of the difference, or zero when no boid is that close.
 */
using Microsoft.Xna.Framework;
using System.Collections.Generic;
using AngelXNA.Actors;

namespace AngelXNA.AI {
	public class SteeringBehavior_MatchVelocity : SteeringBehavior {
		public override Vector2 CalcSteeringForce( float dt, Vector2 curSteeringForce ) {
			Vector2 desiredVelocity = Vector2.Zero;
			int count = 0;

			List<SteeringBoid> boids = SteeringBoidManager.Instance.Boids;
			for( int i = 0; i < boids.Count; ++i ) {
				SteeringBoid b = boids[i];
				if( b != null && b != m_boid ) {
					float dist = (b.GetPosition() - m_boid.GetPosition()).Length();
					if( dist < 5 ) {
						desiredVelocity += b.GetVelocity();
						++count;
					}
				}
			}

			if( count > 0 ) {
				desiredVelocity /= count;
				// GetVelocity returns the velocity this boid settled on in its previous Update.
				Vector2 v = desiredVelocity - m_boid.GetVelocity();
				return v * 0.1f;
			}

			return Vector2.Zero;
		}
	}
}
