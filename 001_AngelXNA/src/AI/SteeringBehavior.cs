/*
 * Base type for steering behaviors: a boid binds itself through Init, then each update sums every
 * enabled behavior's CalcSteeringForce result.
 */
using Microsoft.Xna.Framework;
using AngelXNA.Actors;
using AngelXNA.Util;

namespace AngelXNA.AI {
	public abstract class SteeringBehavior {

		protected SteeringBoid m_boid;
		public virtual float Speed { get; set; }
		public virtual Color DebugColor { get { return Color.White; } }
		private bool m_bEnabled = true;

		public SteeringBehavior() {
		}

		public virtual void Init( SteeringBoid boid ) {
			m_boid = boid;
		}

		/// <summary>
		/// curSteeringForce is the sum of the forces returned by earlier behaviors in this update.
		/// </summary>
		public virtual Vector2 CalcSteeringForce( float dt, Vector2 curSteeringForce ) {
			return Vector2.Zero;
		}

		public virtual void DebugDisplay() {
		}

		public virtual bool Enabled {
			get { return m_bEnabled; }
			set { m_bEnabled = value; }
		}
	}
}
