/*
 * Computes a sidestep force that keeps a boid clear of the nearest other living unit within
 * MinAvoidDist. It scans the shared Units list and skips nulls, the boid's owner and dead units.
 * It returns a correction for the closest match only, and zero when the list is null or nothing is
 * in range.
 */
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework;
using AngelXNA.AI;
using AngelXNA;

namespace TBS
{
    public class SteeringBehavior_Avoid : SteeringBehavior
    {
        /// <summary>
        /// TBSSteeringBoid sets this radius to 6.
        /// </summary>
        private float m_minAvoidDist = 2f;
        private ReadOnlyCollection<Unit> m_units;

        public SteeringBehavior_Avoid()
        {
        }

        public float MinAvoidDist
        {
            get { return m_minAvoidDist; }
            set { m_minAvoidDist = value; }
        }

        public override Microsoft.Xna.Framework.Color DebugColor
        {
            get
            {
                return Microsoft.Xna.Framework.Color.Magenta;
            }
        }

        /// <summary>
        /// While this is null, CalcSteeringForce returns zero.
        /// </summary>
        public ReadOnlyCollection<Unit> Units
        {
            get { return m_units; }
            set { m_units = value; }
        }

        public override Vector2 CalcSteeringForce(float dt, Vector2 curSteeringForce)
        {
            if (m_units == null)
                return Vector2.Zero;

            Vector2 normSteeringForce = Vector2.Zero;

            float steeringForceMag = curSteeringForce.Length();

            if (steeringForceMag > 0f)
            {
                // Perpendicular to the current force: (x, y) becomes (y, -x) divided by the
                // length, so (3, 4) gives (0.8, -0.6).
                normSteeringForce = new Vector2(curSteeringForce.Y / steeringForceMag, -curSteeringForce.X / steeringForceMag);
            }

            float dist = 0f;
            Vector2 deltaPos = Vector2.Zero;
            Unit u = null;

            for (int i = 0; i < m_units.Count; i++)
            {
                Unit other = m_units[i];

                if (other == null || other == m_boid.Owner || other.IsDead())
                    continue;

                Vector2 diff = other.Position + other.CollisionOffset - m_boid.GetPosition();
                float lengthToTarget = diff.Length();
                                
                if (lengthToTarget < m_minAvoidDist)
                {
                    // u starts null, so the first unit in range is taken, and after that only a
                    // closer one replaces it.
                    if (u == null || lengthToTarget < dist)
                    {
                        dist = lengthToTarget;
                        u = other;

                        if (lengthToTarget > 0f)
                        {
                            diff /= lengthToTarget;

                            if (steeringForceMag > 0f)
                            {
                                Vector2 normSteeringForceAdj = normSteeringForce;
                                // The sidestep is turned to the side away from the other unit, and
                                // it grows as that unit gets closer. With MinAvoidDist 6, distance
                                // 4 and Speed 20, the push is 2 * 20 * 0.075 = 3.
                                if (Vector2.Dot(diff, normSteeringForce) > 0f)
                                    normSteeringForceAdj = -normSteeringForceAdj;

                                deltaPos = normSteeringForceAdj * ((m_minAvoidDist - lengthToTarget) * Speed * 0.075f);
                            }
                            else
                            {
                                // With no current force, push straight away from the other unit by
                                // the overlap depth.
                                diff *= m_minAvoidDist - lengthToTarget;
                                deltaPos = -diff;
                            }
                        }
                        else
                        {
                            // Positions that coincide exactly give no direction, so a +X push of
                            // the full MinAvoidDist is used.
                            Vector2 vec = Vector2.UnitX;
                            vec *= (m_minAvoidDist);
                            deltaPos = vec;
                        }
                    }
                }
            }

            return deltaPos;
        }
    }
}
