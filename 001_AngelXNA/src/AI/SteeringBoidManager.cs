using System.Collections.Generic;

namespace AngelXNA.AI {
	/// <summary>
	/// The boids currently steering, for behaviours that look at the others. Each boid is listed
	/// once.
	/// </summary>
	public class SteeringBoidManager {
		private static SteeringBoidManager s_instance = new SteeringBoidManager();

		private List<SteeringBoid> m_boids = new List<SteeringBoid>();

		public static SteeringBoidManager Instance {
			get { return s_instance; }
		}

		public List<SteeringBoid> Boids {
			get { return m_boids; }
		}

		public void Add( SteeringBoid boid ) {
			if( boid != null && !m_boids.Contains( boid ) ) {
				m_boids.Add( boid );
			}
		}

		public void Remove( SteeringBoid boid ) {
			m_boids.Remove( boid );
		}
	}
}
