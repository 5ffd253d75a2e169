using Microsoft.Xna.Framework;
using System.Collections.ObjectModel;
using AngelXNA.Actors;

namespace AngelXNA.AI {
	public class SteeringBehavior_Separation : SteeringBehavior {
		private float			m_minAvoidDist		= 2;
		private ReadOnlyCollection<Actor> m_groupActors;

		public float MinAvoidDist {
			get { return m_minAvoidDist; }
			set { m_minAvoidDist = value; }
		}

		public ReadOnlyCollection<Actor> GroupActors {
			get { return m_groupActors; }
			set { m_groupActors = value; }
		}

		/// <summary>
		/// Each actor closer than MinAvoidDist pushes the boid away with strength MinAvoidDist
		/// minus its distance. Example: with 2, an actor 0.5 away adds a push of length 1.5. A null
		/// GroupActors gives no force.
		/// </summary>
		public override Vector2 CalcSteeringForce( float dt, Vector2 curSteeringForce ) {
			if( m_groupActors == null ) {
				return Vector2.Zero;
			}

			Vector2 groupForce = Vector2.Zero;
			for( int i = 0; i < m_groupActors.Count; ++i ) {
				Actor a = m_groupActors[i];

				if( a != null && a != m_boid.Owner ) {
					Vector2 sep = a.Position - m_boid.GetPosition();
					float dist = sep.Length();

					if( dist < m_minAvoidDist ) {
						// Normalize the vector
						if( dist > 0 ) {
							sep /= dist;
							// Subtract in order to offset the force
							sep *= m_minAvoidDist - dist;

							// Subtract to get us going away from the position
							groupForce -= sep;
						}
						// Unless we're directly on the object, then push along the X axis
						else {
							// The X push is added only while no other force has built up.
							float newLen = groupForce.Length();

							if( newLen <= 0.00001f ) {
								sep = Vector2.UnitX;
								sep *= m_minAvoidDist;
								groupForce += sep;
							}
						}
					}
				}
			}

			return groupForce;
		}
	}
}
