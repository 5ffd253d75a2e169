using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AngelXNA.Actors;

namespace AngelXNA.Infrastructure
{
    /// <summary>
    /// Perspective camera looking down the -Z axis at the world plane z = 0, with Y up. Its height
    /// above the plane is the zoom: ZoomLevel 0 sits at ZoomMaxDist, 1 at ZoomMinDist. It can
    /// follow an actor, glide to a target, coast after a pan, shake and carry an extra offset.
    /// </summary>
    public class Camera
    {
        protected int _windowWidth;
        protected int _windowHeight;
        protected Vector3 _position;
        protected Vector3 _viewCenter;

        protected Actor m_followActor;
        protected Vector2 m_followOffset;

        protected Matrix m_view;
        protected Matrix m_projection;

        private float m_aperture = MathHelper.PiOver4;
        private float m_nearClip = 0.001f;
        private float m_farClip = 1000.0f;

        private float m_zoomMinDist = 10.0f;
        private float m_zoomMaxDist;
        private float m_zoomTargetDist;

        private Vector2? m_targetPosition;
        private float m_moveSpeed;
        private Vector2 m_followVelocity;
        private bool m_bFollowMoving;

        private Vector2 m_panVelocity;
        private Vector2 m_offset;

        private float m_shakeAmount;
        private float m_shakeDuration;
        private float m_shakeTimeLeft;
        private Vector2 m_shakeOffset;
        private static Random s_random = new Random();

        /// <summary>
        /// Area the camera centre is kept in; null means anywhere.
        /// </summary>
        protected BoundingBox2D? m_extents;

        public Camera(int aiWindowWidth, int aiWindowHeight, Vector3 aPosition, Vector3 aViewCenter)
        {
            _windowWidth = aiWindowWidth;
            _windowHeight = aiWindowHeight;
            _position = aPosition;
            _viewCenter = aViewCenter;
            m_zoomMaxDist = aPosition.Z;
            m_zoomTargetDist = aPosition.Z;
            ZoomEnabled = true;
            Speed = 50.0f;
            Acceleration = 100.0f;
            Deceleration = 100.0f;
            FollowMass = 1.0f;
            RecalculateMatrices();
        }

        #region Properties

        public int WindowWidth
        {
            get { return _windowWidth; }
        }

        public int WindowHeight
        {
            get { return _windowHeight; }
        }

        /// <summary>
        /// Eye position; setting it also centres the view straight below it.
        /// </summary>
        public virtual Vector3 Position
        {
            get { return _position; }
            set
            {
                _position = value;
                _viewCenter = new Vector3(value.X, value.Y, 0.0f);
                m_zoomTargetDist = value.Z;
                RecalculateMatrices();
            }
        }

        public Vector3 ViewCenter
        {
            get { return _viewCenter; }
        }

        public Matrix View
        {
            get { return m_view; }
        }

        public Matrix Projection
        {
            get { return m_projection; }
        }

        /// <summary>
        /// Vertical field of view in radians.
        /// </summary>
        public float Aperture
        {
            get { return m_aperture; }
            set { m_aperture = value; RecalculateMatrices(); }
        }

        /// <summary>
        /// Half the height of the view on the world plane.
        /// </summary>
        public float ViewRadius
        {
            get { return Distance * (float)Math.Tan(m_aperture / 2.0); }
        }

        public bool ZoomEnabled { get; set; }

        public float ZoomMinDist
        {
            get { return m_zoomMinDist; }
            set { m_zoomMinDist = value; }
        }

        public float ZoomMaxDist
        {
            get { return m_zoomMaxDist; }
            set { m_zoomMaxDist = value; }
        }

        /// <summary>
        /// 0 is fully zoomed out (ZoomMaxDist), 1 fully in (ZoomMinDist). The camera moves to a
        /// new level over the following updates; the getter reports the level it is heading for.
        /// </summary>
        public float ZoomLevel
        {
            get { return CalcRelativeZoom(m_zoomTargetDist); }
            set
            {
                if (!ZoomEnabled)
                    return;
                m_zoomTargetDist = m_zoomMaxDist - value * (m_zoomMaxDist - m_zoomMinDist);
            }
        }

        public bool IsZooming
        {
            get { return Math.Abs(_position.Z - m_zoomTargetDist) > 0.01f; }
        }

        /// <summary>
        /// Top speed, in world units per second, of a glide to a target.
        /// </summary>
        public float Speed { get; set; }
        public float Acceleration { get; set; }
        public float Deceleration { get; set; }

        /// <summary>
        /// With a stiffness above zero the camera follows its actor on a spring
        /// (force = stiffness * distance - damping * velocity, divided by mass); otherwise it
        /// glides at Speed.
        /// </summary>
        public float FollowMass { get; set; }
        public float FollowDamping { get; set; }
        public float FollowStiffness { get; set; }

        /// <summary>
        /// The followed actor may stray this fraction of the half view from the centre before
        /// the camera starts moving after it.
        /// </summary>
        public float FollowStartScreenBufferPct { get; set; }

        /// <summary>
        /// Once moving, the camera stops when the actor is back within this fraction of the half
        /// view.
        /// </summary>
        public float FollowMoveScreenBufferPct { get; set; }

        public virtual Actor FollowActor
        {
            get { return m_followActor; }
        }

        public virtual Vector2 FollowOffset
        {
            get { return m_followOffset; }
        }

        public bool CanUpdateWhilePaused { get; set; }

        public bool IsUserPanning { get; private set; }

        /// <summary>
        /// True while the camera glides to a target, follows, coasts after a pan or zooms.
        /// </summary>
        public bool IsMoving
        {
            get { return m_targetPosition.HasValue || m_bFollowMoving || m_panVelocity != Vector2.Zero || IsZooming; }
        }

        private float Distance
        {
            get { return _position.Z - _viewCenter.Z; }
        }

        #endregion

        #region Matrices and conversions

        public virtual void RecalculateMatrices()
        {
            Vector3 shift = new Vector3(m_offset + m_shakeOffset, 0.0f);
            m_view = Matrix.CreateLookAt(_position + shift, _viewCenter + shift, Vector3.Up);
            m_projection = Matrix.CreatePerspectiveFieldOfView(m_aperture, Aspect, m_nearClip, m_farClip);
        }

        public void Resize(int width, int height)
        {
            _windowWidth = width;
            _windowHeight = height;
            RecalculateMatrices();
        }

        private float Aspect
        {
            get { return _windowHeight > 0 ? (float)_windowWidth / _windowHeight : 1.0f; }
        }

        public Vector2 WorldToScreen(Vector2 worldCoordinates)
        {
            Vector3 v = Vector3.Transform(new Vector3(worldCoordinates, 0.0f), m_view);
            float tanHalf = (float)Math.Tan(m_aperture / 2.0);
            float depth = -v.Z;
            float ndcX = v.X / (depth * tanHalf * Aspect);
            float ndcY = v.Y / (depth * tanHalf);
            return new Vector2((ndcX + 1.0f) * 0.5f * _windowWidth, (1.0f - ndcY) * 0.5f * _windowHeight);
        }

        public Vector2 WorldToScreen(float x, float y)
        {
            return WorldToScreen(new Vector2(x, y));
        }

        /// <summary>
        /// The point of the world plane under the screen position.
        /// </summary>
        public Vector2 ScreenToWorld(Vector2 screenCoordinates)
        {
            float tanHalf = (float)Math.Tan(m_aperture / 2.0);
            float ndcX = _windowWidth > 0 ? screenCoordinates.X * 2.0f / _windowWidth - 1.0f : 0.0f;
            float ndcY = _windowHeight > 0 ? 1.0f - screenCoordinates.Y * 2.0f / _windowHeight : 0.0f;
            Vector3 dirView = new Vector3(ndcX * tanHalf * Aspect, ndcY * tanHalf, -1.0f);

            Matrix inv = Matrix.Invert(m_view);
            Vector3 eye = inv.Translation;
            Vector3 dir = Vector3.TransformNormal(dirView, inv);
            float t = dir.Z != 0.0f ? -eye.Z / dir.Z : 0.0f;
            return new Vector2(eye.X + dir.X * t, eye.Y + dir.Y * t);
        }

        public Vector2 ScreenToWorld(float x, float y)
        {
            return ScreenToWorld(new Vector2(x, y));
        }

        /// <summary>
        /// Screen pixels per world unit on the world plane.
        /// </summary>
        private float PixelsPerUnit()
        {
            float halfHeight = ViewRadius;
            return halfHeight > 0.0f ? (_windowHeight * 0.5f) / halfHeight : 0.0f;
        }

        /// <summary>
        /// Converts a size on the world plane to pixels; signs are kept.
        /// </summary>
        public Vector2 WorldSizeToScreenSize(Vector2 worldSize)
        {
            return worldSize * PixelsPerUnit();
        }

        public Vector2 WorldSizeToScreenSize(float x, float y)
        {
            return WorldSizeToScreenSize(new Vector2(x, y));
        }

        /// <summary>
        /// Converts pixels to a size on the world plane; signs are kept.
        /// </summary>
        public Vector2 ScreenSizeToWorldSize(Vector2 screenSize)
        {
            float ppu = PixelsPerUnit();
            return ppu > 0.0f ? screenSize / ppu : Vector2.Zero;
        }

        public Vector2 ScreenSizeToWorldSize(float x, float y)
        {
            return ScreenSizeToWorldSize(new Vector2(x, y));
        }

        /// <summary>
        /// Width and height of the view on the world plane.
        /// </summary>
        public Vector2 GetWorldDimensions()
        {
            float halfHeight = ViewRadius;
            return new Vector2(2.0f * halfHeight * Aspect, 2.0f * halfHeight);
        }

        private BoundingBox2D GetViewBox()
        {
            Vector2 a = ScreenToWorld(Vector2.Zero);
            Vector2 b = ScreenToWorld(new Vector2(_windowWidth, _windowHeight));
            return new BoundingBox2D(Vector2.Min(a, b), Vector2.Max(a, b));
        }

        /// <summary>
        /// True when the box lies wholly outside the view.
        /// </summary>
        public bool ShouldCull(ref BoundingBox2D bb)
        {
            BoundingBox2D view = GetViewBox();
            return bb.Max.X < view.Min.X || bb.Min.X > view.Max.X || bb.Max.Y < view.Min.Y || bb.Min.Y > view.Max.Y;
        }

        public bool IsOnScreen(Actor actor)
        {
            return IsOnScreen(actor, 0.0f);
        }

        /// <summary>
        /// True when the actor's box, grown by margin world units on every side, touches the view.
        /// </summary>
        public bool IsOnScreen(Actor actor, float margin)
        {
            BoundingBox2D bb = actor.BoundingBox;
            bb = new BoundingBox2D(bb.Min - new Vector2(margin), bb.Max + new Vector2(margin));
            return !ShouldCull(ref bb);
        }

        #endregion

        #region Movement

        /// <summary>
        /// The zoom level at which the camera stands distance above the world plane.
        /// </summary>
        public float CalcRelativeZoom(float distance)
        {
            return (m_zoomMaxDist - distance) / (m_zoomMaxDist - m_zoomMinDist);
        }

        public BoundingBox2D? GetExtents()
        {
            return m_extents;
        }

        /// <summary>
        /// Keeps the camera centre inside the box from the next update on; null frees it.
        /// </summary>
        public void SetExtents(BoundingBox2D? extents)
        {
            m_extents = extents;
        }

        /// <summary>
        /// Keeps the camera centre inside its extents. Returns whether this camera applies
        /// extents at all.
        /// </summary>
        public virtual bool UpdateCameraExtents()
        {
            if (m_extents.HasValue)
            {
                Vector2 pos = new Vector2(_position.X, _position.Y);
                Vector2 clamped = Vector2.Clamp(pos, m_extents.Value.Min, m_extents.Value.Max);
                if (clamped != pos)
                {
                    _position = new Vector3(clamped, _position.Z);
                    _viewCenter = new Vector3(clamped, _viewCenter.Z);
                }
            }
            return true;
        }

        public void SetFollowActor(Actor actor, Vector2 offset, bool instantly)
        {
            m_followActor = actor;
            m_followOffset = offset;
            m_followVelocity = Vector2.Zero;
            // A coast left from an earlier pan ends; it would start once the follow is cleared.
            m_panVelocity = Vector2.Zero;
            m_bFollowMoving = actor != null;
            if (actor != null && instantly)
            {
                Vector2 goal = actor.Position + offset;
                MoveXY(goal);
                m_bFollowMoving = false;
            }
        }

        public void SetTargetPosition(Vector2 target)
        {
            m_targetPosition = target;
        }

        public void ClearTargetPosition()
        {
            m_targetPosition = null;
            m_moveSpeed = 0.0f;
        }

        public void AddOffset(Vector2 offset)
        {
            m_offset += offset;
            RecalculateMatrices();
        }

        public Vector2 GetOffset()
        {
            return m_offset;
        }

        public void ClearOffset()
        {
            m_offset = Vector2.Zero;
            RecalculateMatrices();
        }

        /// <summary>
        /// Shakes by up to amount pixels, fading out over duration seconds.
        /// </summary>
        public void Shake(float amount, float duration)
        {
            m_shakeAmount = amount;
            m_shakeDuration = duration;
            m_shakeTimeLeft = duration;
        }

        /// <summary>
        /// Glides to the centre of the box and zooms so the whole box shows, zMargin further out.
        /// </summary>
        public void Frame(BoundingBox2D bb, float zMargin)
        {
            Vector2 center = (bb.Min + bb.Max) * 0.5f;
            Vector2 half = (bb.Max - bb.Min) * 0.5f;
            float halfHeight = Math.Max(half.Y, half.X / Aspect);
            float dist = halfHeight / (float)Math.Tan(m_aperture / 2.0) + zMargin;

            SetTargetPosition(center);
            m_zoomTargetDist = MathHelper.Clamp(dist, m_zoomMinDist, m_zoomMaxDist);
        }

        /// <summary>
        /// The user drags the view by translation world units over dt seconds.
        /// </summary>
        public void SetPanDelta(Vector2 translation, float dt)
        {
            IsUserPanning = true;
            MoveXY(new Vector2(_position.X, _position.Y) + translation);
            m_panVelocity = dt > 0.0f ? translation / dt : Vector2.Zero;
        }

        /// <summary>
        /// The user lets go of a drag of amount world units: the view coasts that far, slowing by
        /// Deceleration (from speed v it stops after v * v / (2 * Deceleration)). A zero amount or
        /// dt stops it.
        /// </summary>
        public void SetPanReleased(Vector2 amount, float dt)
        {
            IsUserPanning = false;
            float dist = amount.Length();
            m_panVelocity = (dt > 0.0f && dist > 0.0f) ? amount * ((float)Math.Sqrt(2.0f * Deceleration * dist) / dist) : Vector2.Zero;
        }

        private void MoveXY(Vector2 xy)
        {
            _position = new Vector3(xy, _position.Z);
            _viewCenter = new Vector3(xy, _viewCenter.Z);
        }

        public virtual void Update(GameTime aTime)
        {
            if (!CanUpdateWhilePaused && World.Instance.GameManager != null)
            {
                UI.Screen cur = World.Instance.GameManager.GetCurrentScreen();
                if (cur != null && cur.IsPaused())
                    return;
            }

            float dt = (float)aTime.ElapsedGameTime.TotalSeconds;
            Vector2 pos = new Vector2(_position.X, _position.Y);

            if (m_targetPosition.HasValue)
            {
                pos = StepToward(pos, m_targetPosition.Value, dt);
                if (pos == m_targetPosition.Value)
                    ClearTargetPosition();
            }
            else if (FollowActor != null)
            {
                pos = StepFollow(pos, FollowActor.Position + FollowOffset, dt);
            }
            else if (!IsUserPanning && m_panVelocity != Vector2.Zero)
            {
                pos += m_panVelocity * dt;
                float speed = m_panVelocity.Length();
                float newSpeed = Math.Max(0.0f, speed - Deceleration * dt);
                m_panVelocity = newSpeed > 0.0f ? m_panVelocity * (newSpeed / speed) : Vector2.Zero;
            }
            MoveXY(pos);

            if (IsZooming)
            {
                // Eases toward the target height, a tenth of the gap per 1/60 s.
                float t = Math.Min(1.0f, dt * 6.0f);
                float z = MathHelper.Lerp(_position.Z, m_zoomTargetDist, t);
                if (Math.Abs(z - m_zoomTargetDist) <= 0.01f)
                    z = m_zoomTargetDist;
                _position = new Vector3(_position.X, _position.Y, z);
            }

            if (m_shakeTimeLeft > 0.0f)
            {
                m_shakeTimeLeft = Math.Max(0.0f, m_shakeTimeLeft - dt);
                float strength = m_shakeDuration > 0.0f ? m_shakeAmount * (m_shakeTimeLeft / m_shakeDuration) : 0.0f;
                Vector2 pixels = new Vector2((float)(s_random.NextDouble() * 2.0 - 1.0), (float)(s_random.NextDouble() * 2.0 - 1.0)) * strength;
                m_shakeOffset = ScreenSizeToWorldSize(pixels);
            }
            else
            {
                m_shakeOffset = Vector2.Zero;
            }

            UpdateCameraExtents();
            RecalculateMatrices();
        }

        /// <summary>
        /// Speeds up by Acceleration to Speed, and slows by Deceleration so it stops on the goal.
        /// </summary>
        private Vector2 StepToward(Vector2 pos, Vector2 goal, float dt)
        {
            Vector2 diff = goal - pos;
            float dist = diff.Length();
            if (dist <= 0.0001f)
                return goal;

            float brake = (float)Math.Sqrt(2.0f * Deceleration * dist);
            m_moveSpeed = Math.Min(Math.Min(Speed, m_moveSpeed + Acceleration * dt), brake);
            float step = m_moveSpeed * dt;
            if (step >= dist)
                return goal;
            return pos + diff * (step / dist);
        }

        private Vector2 StepFollow(Vector2 pos, Vector2 goal, float dt)
        {
            Vector2 diff = goal - pos;
            Vector2 halfView = GetWorldDimensions() * 0.5f;

            if (!m_bFollowMoving)
            {
                if (Math.Abs(diff.X) > halfView.X * FollowStartScreenBufferPct || Math.Abs(diff.Y) > halfView.Y * FollowStartScreenBufferPct)
                    m_bFollowMoving = true;
                else
                    return pos;
            }

            if (FollowStiffness > 0.0f)
            {
                Vector2 force = FollowStiffness * diff - FollowDamping * m_followVelocity;
                m_followVelocity += force / (FollowMass > 0.0f ? FollowMass : 1.0f) * dt;
                pos += m_followVelocity * dt;
            }
            else
            {
                pos = StepToward(pos, goal, dt);
            }

            diff = goal - pos;
            if (Math.Abs(diff.X) <= halfView.X * FollowMoveScreenBufferPct && Math.Abs(diff.Y) <= halfView.Y * FollowMoveScreenBufferPct
                && m_followVelocity.LengthSquared() < 0.01f)
            {
                m_bFollowMoving = false;
                m_moveSpeed = 0.0f;
            }
            return pos;
        }

        #endregion
    }
}
