/*
 * Pulls a boid toward the average position of its nearest group members. Each call sorts
 * GroupActors by distance from the boid and averages the first few entries that are neither null
 * nor the boid's owner. It returns a tenth of the offset to that center unless the center lies
 * within the distance tolerance.
 */
using Microsoft.Xna.Framework;
using System.Collections.Generic;
using AngelXNA.Actors;
using AngelXNA.Util;

namespace AngelXNA.AI {
	public class SteeringBehavior_Cohesion : SteeringBehavior {
		private List<Actor>	m_groupActors = new List<Actor>();
		private float		m_tolerance		= 2;
		// how many neighbors to use for calculation
		private int			m_useNumNeighbors = 3;

		public List<Actor> GroupActors { get { return m_groupActors; } }
		public float DistanceTolerance {
			get { return m_tolerance; }
			set { m_tolerance = value; }
		}
		public int UseNumNeighbors {
			get { return m_useNumNeighbors; }
			set { m_useNumNeighbors = value; }
		}

		private class ClosestNeighborsCompare : System.Collections.Generic.IComparer<Actor> {
			private Vector2 m_sourcePos;
			private ClosestNeighborsCompare() {
			}

			public ClosestNeighborsCompare( Vector2 myPos ) {
				m_sourcePos = myPos;
			}

			public int Compare( Actor a1, Actor a2 ) {
				if( a1 == null || a2 == null ) {
					return 0;
				}

				float left, right;
				Vector2 diff = m_sourcePos - a1.Position;
				left = diff.LengthSquared();
				right = (m_sourcePos - a2.Position).LengthSquared();
				
				if( left < right - 0.0001f ) {
					return -1;
				}
				else if( left > right + 0.0001f ) {
					return 1;
				}
				else {
					return 0;
				}
			}
		}

		public override Vector2 CalcSteeringForce( float dt, Vector2 curSteeringForce ) {
			// Sorts the shared list in place, so callers see GroupActors reordered nearest first.
			m_groupActors.Sort( new ClosestNeighborsCompare( m_boid.GetPosition() ) );

			int count = 0;
			Vector2	GroupCenterOfMass = Vector2.Zero;
			// The loop is bounded by count, not i, so skipped null or owner entries don't use up
			// the neighbor quota.
			for( int i = 0; count < m_useNumNeighbors && i < m_groupActors.Count; ++i ) {
				Actor a = m_groupActors[i];

				if( a != null && a != m_boid.Owner ) {
					float dist = (a.Position - m_boid.GetPosition()).Length();

					GroupCenterOfMass += a.Position;
					++count;
				}
			}
			if( count > 0 ) {
				GroupCenterOfMass /= count;
				Vector2 v = GroupCenterOfMass - m_boid.GetPosition();
				// Compares squared lengths to avoid a square root. With the center at (2,0) and
				// the boid at (0,3), v is (2,-3); 13 exceeds 4, so (0.2,-0.3) is returned.
				if( v.LengthSquared() > m_tolerance * m_tolerance ) {
					return v * 0.1f;
				}
			}
			return Vector2.Zero;
		}
	}
}
