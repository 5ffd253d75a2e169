using System;
using Microsoft.Xna.Framework;
using AngelXNA.Infrastructure;

namespace AngelXNA.Actors
{
    /// <summary>
    /// A camera bound to the area of a ScenarioCameraData: it starts framing the whole area,
    /// keeps its centre inside it, and takes the window size and movement settings of the camera
    /// it replaces.
    /// </summary>
    public class ScenarioCamera : Camera
    {
        private ScenarioCameraData m_data;

        public ScenarioCamera(ScenarioCameraData data, Camera oldCamera)
            : this(data, oldCamera, true)
        {
        }

        /// <summary>
        /// With updatePosition the camera moves to frame the area; without it, it stays where
        /// oldCamera was.
        /// </summary>
        public ScenarioCamera(ScenarioCameraData data, Camera oldCamera, bool updatePosition)
            : base(oldCamera.WindowWidth, oldCamera.WindowHeight, CalcFramePosition(data, oldCamera), CalcFrameCenter(data))
        {
            m_data = data;
            Aperture = oldCamera.Aperture;
            ZoomEnabled = oldCamera.ZoomEnabled;
            ZoomMinDist = oldCamera.ZoomMinDist;
            Speed = oldCamera.Speed;
            Acceleration = oldCamera.Acceleration;
            Deceleration = oldCamera.Deceleration;
            FollowMass = oldCamera.FollowMass;
            FollowDamping = oldCamera.FollowDamping;
            FollowStiffness = oldCamera.FollowStiffness;
            FollowStartScreenBufferPct = oldCamera.FollowStartScreenBufferPct;
            FollowMoveScreenBufferPct = oldCamera.FollowMoveScreenBufferPct;

            Vector2 half = data.Size * 0.5f;
            half = new Vector2(Math.Abs(half.X), Math.Abs(half.Y));
            SetExtents(new BoundingBox2D(data.Position - half, data.Position + half));

            if (!updatePosition)
                Position = oldCamera.Position;
        }

        public ScenarioCameraData Data
        {
            get { return m_data; }
        }

        /// <summary>
        /// An actor the scene keeps in the middle of the view, or null.
        /// </summary>
        public Actor CenterActor { get; set; }

        private static Vector3 CalcFrameCenter(ScenarioCameraData data)
        {
            return new Vector3(data.Position, 0.0f);
        }

        /// <summary>
        /// Above the centre of the area, at the height where the whole area fills the view.
        /// </summary>
        private static Vector3 CalcFramePosition(ScenarioCameraData data, Camera oldCamera)
        {
            Vector2 half = data.Size * 0.5f;
            float aspect = oldCamera.WindowHeight > 0 ? (float)oldCamera.WindowWidth / oldCamera.WindowHeight : 1.0f;
            float halfHeight = Math.Max(Math.Abs(half.Y), Math.Abs(half.X) / aspect);
            float dist = halfHeight / (float)Math.Tan(oldCamera.Aperture / 2.0);
            return new Vector3(data.Position, dist);
        }

        public override void Update(GameTime aTime)
        {
            if (CenterActor != null)
                SetTargetPosition(CenterActor.Position);
            base.Update(aTime);
        }
    }
}
