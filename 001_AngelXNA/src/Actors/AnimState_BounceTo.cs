using System;
using Microsoft.Xna.Framework;
using AngelXNA.Infrastructure;
using AngelXNA.Util;

namespace AngelXNA.Actors
{
    /// <summary>
    /// Tosses the owner: it slides along the ground in a random direction at a random rate
    /// between MinRate and MaxRate while a height, starting at InitHeight, falls under gravity
    /// and bounces. Each bounce keeps InitBounceVelocity of the speed. Where CollisionFunc
    /// reports a collision the slide stops. The state finishes when the bounces die out.
    /// </summary>
    public class AnimState_BounceTo : AnimState
    {
        public delegate bool collisionFunc(Vector2 newPos, bool bIgnoreCharacterCollision);

        private const float GRAVITY = 40.0f;
        private const float MIN_BOUNCE_SPEED = 2.0f;

        public float MinRate = 1.0f;
        public float MaxRate = 1.0f;
        public float InitBounceVelocity = 0.5f;
        public float InitHeight = 1.0f;
        public collisionFunc CollisionFunc;

        private Vector2 m_groundPos;
        private Vector2 m_slideVel;
        private float m_height;
        private float m_heightVel;
        private bool m_bDone;

        public override void OnEnter()
        {
            base.OnEnter();
            m_bDone = false;
            m_height = InitHeight;
            m_heightVel = 0.0f;
            m_groundPos = (m_owner != null && m_owner.Owner != null) ? m_owner.Owner.Position : Vector2.Zero;

            float angle = MathUtil.RandomFloat(MathHelper.TwoPi);
            float rate = MathUtil.RandomFloatInRange(MinRate, Math.Max(MinRate, MaxRate));
            m_slideVel = new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle)) * rate;
        }

        public override void OnUpdate(float dt)
        {
            if (m_bDone)
                return;

            Vector2 newGround = m_groundPos + m_slideVel * dt;
            if (CollisionFunc != null && CollisionFunc(newGround, true))
                m_slideVel = Vector2.Zero;
            else
                m_groundPos = newGround;

            m_heightVel -= GRAVITY * dt;
            m_height += m_heightVel * dt;
            if (m_height <= 0.0f)
            {
                m_height = 0.0f;
                m_heightVel = -m_heightVel * InitBounceVelocity;
                m_slideVel *= InitBounceVelocity;
                if (m_heightVel < MIN_BOUNCE_SPEED)
                    m_bDone = true;
            }

            if (m_owner != null && m_owner.Owner != null)
                m_owner.Owner.Position = m_groundPos + new Vector2(0.0f, m_height);
        }

        public override bool IsFinished()
        {
            return m_bDone;
        }
    }
}
