// Stands in for Farseer Physics' FarseerPhysics.Dynamics.Joints (Joint, SliderJoint): a joint that
// keeps the distance between two bodies' anchors within a range. Written from the callers; not
// Farseer's code.
using System;
using Microsoft.Xna.Framework;
using FarseerPhysics.Common;

namespace FarseerPhysics.Dynamics.Joints
{
    public abstract class Joint
    {
        private Body m_bodyA;
        private Body m_bodyB;

        protected Joint(Body bodyA, Body bodyB)
        {
            m_bodyA = bodyA;
            m_bodyB = bodyB;
        }

        public Body BodyA
        {
            get { return m_bodyA; }
        }

        public Body BodyB
        {
            get { return m_bodyB; }
        }

        internal abstract void Solve(float dt);
    }

    /// <summary>
    /// Keeps the anchors between MinLength and MaxLength apart. Each step pulls a stretched pair
    /// back by Frequency times dt of the excess (all of it when that reaches 1 or Frequency is 0)
    /// and drops the velocity that stretches it further.
    /// </summary>
    public class SliderJoint : Joint
    {
        public Vector2 LocalAnchorA;
        public Vector2 LocalAnchorB;
        public float MinLength;
        public float MaxLength;
        public float Frequency;

        public SliderJoint(Body bodyA, Body bodyB, Vector2 localAnchorA, Vector2 localAnchorB, float minLength, float maxLength)
            : base(bodyA, bodyB)
        {
            LocalAnchorA = localAnchorA;
            LocalAnchorB = localAnchorB;
            MinLength = minLength;
            MaxLength = maxLength;
        }

        internal override void Solve(float dt)
        {
            Transform xfA, xfB;
            BodyA.GetTransform(out xfA);
            BodyB.GetTransform(out xfB);
            Vector2 pA = MathUtils.Multiply(ref xfA, LocalAnchorA);
            Vector2 pB = MathUtils.Multiply(ref xfB, LocalAnchorB);
            Vector2 d = pB - pA;
            float length = d.Length();
            if (length < 1e-6f)
            {
                return;
            }
            Vector2 dir = d / length;

            float error = 0;
            if (length > MaxLength)
            {
                error = length - MaxLength;
            }
            else if (length < MinLength)
            {
                error = length - MinLength;
            }
            if (error == 0)
            {
                return;
            }

            float fraction = Frequency > 0 ? Math.Min(1.0f, Frequency * dt) : 1.0f;
            bool bMoveA = BodyA.BodyType == BodyType.Dynamic;
            bool bMoveB = BodyB.BodyType == BodyType.Dynamic;
            float share = (bMoveA && bMoveB) ? 0.5f : 1.0f;
            Vector2 correction = dir * error * fraction * share;
            if (bMoveB)
            {
                BodyB.Position -= correction;
                BodyB.RemoveVelocityAlong(error > 0 ? dir : -dir);
            }
            if (bMoveA)
            {
                BodyA.Position += correction;
                BodyA.RemoveVelocityAlong(error > 0 ? -dir : dir);
            }
        }
    }
}
