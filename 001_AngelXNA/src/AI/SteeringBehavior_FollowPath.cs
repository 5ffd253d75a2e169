using Microsoft.Xna.Framework;
using System.Collections.Generic;

namespace AngelXNA.AI {
	/// <summary>
	/// Steers the boid along a found Path, waypoint by waypoint, at Speed. Taking up a FINISHED
	/// path marks it FOLLOW; a waypoint counts as passed within WaypointArrivalDistance; reaching
	/// the last one within GoalArrivalDistance stops the path (CAN_SKIP) and the force drops to zero.
	/// On the last leg the boid slows down inside the distance it covers in GoalArrivalSlowDown
	/// seconds, in proportion to what is left, but not below GoalArrivalSlowDown of Speed, so it
	/// still comes in and reaches GoalArrivalDistance.
	/// </summary>
	public class SteeringBehavior_FollowPath : SteeringBehavior {
		private Path	m_path;
		private int		m_waypointIndex;

		public float GoalArrivalDistance { get; set; }
		public float WaypointArrivalDistance { get; set; }
		public float GoalArrivalSlowDown { get; set; }

		public Path Path {
			get { return m_path; }
			set {
				m_path = value;
				m_waypointIndex = 0;
			}
		}

		public override Vector2 CalcSteeringForce( float dt, Vector2 curSteeringForce ) {
			if( m_path == null ) {
				return Vector2.Zero;
			}
			if( m_path.Status == Path.StatusType.FINISHED ) {
				m_path.Status = Path.StatusType.FOLLOW;
				m_waypointIndex = 0;
			}
			if( m_path.Status != Path.StatusType.FOLLOW ) {
				return Vector2.Zero;
			}

			List<Vector2> waypoints = m_path.Waypoints;
			if( waypoints.Count == 0 ) {
				m_path.Stop();
				return Vector2.Zero;
			}

			Vector2 pos = m_boid.GetPosition();
			while( m_waypointIndex < waypoints.Count - 1 &&
				( waypoints[m_waypointIndex] - pos ).Length() <= WaypointArrivalDistance ) {
				++m_waypointIndex;
			}

			Vector2 toTarget = waypoints[m_waypointIndex] - pos;
			float distance = toTarget.Length();
			bool bLastLeg = m_waypointIndex == waypoints.Count - 1;
			if( bLastLeg && distance <= GoalArrivalDistance ) {
				m_path.Stop();
				return Vector2.Zero;
			}
			if( distance <= 0 ) {
				return Vector2.Zero;
			}

			float speed = Speed;
			if( bLastLeg ) {
				float slowDownDist = Speed * GoalArrivalSlowDown;
				if( slowDownDist > 0 && distance < slowDownDist ) {
					speed *= MathHelper.Max( distance / slowDownDist, GoalArrivalSlowDown );
				}
			}
			return toTarget / distance * speed;
		}
	}
}
