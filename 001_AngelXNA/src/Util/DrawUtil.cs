using Microsoft.Xna.Framework;
using AngelXNA.Infrastructure;

namespace AngelXNA.Util
{
    /// <summary>
    /// Drawing helpers.
    /// </summary>
    public static class DrawUtil
    {
        private static Camera s_parallaxCamera;

        /// <summary>
        /// The camera to draw something parallaxDepth above the world plane with: the same camera
        /// lowered by that depth, so the object scrolls faster the nearer it is. Depth 0 is the
        /// camera itself; null when the object would be at or behind the eye. The returned camera
        /// is shared and valid until the next call.
        /// </summary>
        public static Camera GetCam(float parallaxDepth, Camera aCamera)
        {
            if (parallaxDepth == 0.0f)
                return aCamera;

            Vector3 pos = aCamera.Position;
            if (pos.Z - parallaxDepth <= 0.0f)
                return null;

            if (s_parallaxCamera == null)
                s_parallaxCamera = new Camera(aCamera.WindowWidth, aCamera.WindowHeight, pos, Vector3.Zero);
            s_parallaxCamera.Resize(aCamera.WindowWidth, aCamera.WindowHeight);
            s_parallaxCamera.Aperture = aCamera.Aperture;
            s_parallaxCamera.Position = new Vector3(pos.X, pos.Y, pos.Z - parallaxDepth);
            return s_parallaxCamera;
        }
    }
}
