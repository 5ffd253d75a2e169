/*
 * Keeps two shared render targets, each sized to the back buffer divided by two. They are created
 * when the class is first used and rebuilt after a device reset if the back buffer size no longer
 * matches.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;

namespace TBS
{
    class RenderTargets
    { 
        protected static readonly int s_numRenderTargets = 2;
        protected static int s_renderTargetScreenRatio = 2;

        protected static RenderTarget2D[] s_RenderTargets = null;

        /// <summary>
        /// Calling this static method first runs the static initializers, so the targets exist
        /// before anything is returned.
        /// </summary>
        public static RenderTarget2D GetRenderTarget(int index) 
        { 
            if(index >= s_numRenderTargets)
            {
                throw new ArgumentOutOfRangeException("index", "Out of render targets");
            }
                 
            return s_RenderTargets[index]; 
        }

        /// <summary>
        /// Static initializers run in declaration order, so this instance is built after the count
        /// and ratio are set; moved above them, Init would see zero for both.
        /// </summary>
        private static readonly RenderTargets s_Instance = new RenderTargets();

        protected void Init()
        {
            GraphicsDevice aDevice = AngelXNA.Infrastructure.World.Instance.GraphicsDevice;

            if (s_RenderTargets == null)
            {
                s_RenderTargets = new RenderTarget2D[s_numRenderTargets];
            }

            for (int i = 0; i < s_numRenderTargets; i++)
            {
                // A target is rebuilt only if it is missing or the wrong size, e.g. a 1280×720
                // back buffer needs 640×360.
                if (s_RenderTargets[i] == null || s_RenderTargets[i].Width != aDevice.PresentationParameters.BackBufferWidth / s_renderTargetScreenRatio || s_RenderTargets[i].Height != aDevice.PresentationParameters.BackBufferHeight / s_renderTargetScreenRatio)
                {
                    s_RenderTargets[i] = TBSGameManager.CreateRenderTargetScreenRatio(aDevice, 1, s_renderTargetScreenRatio, DepthFormat.None);
                }
            }
        }

        public RenderTargets()
        {
            // Subscribes before the first Init so that every later device reset reruns the size
            // check.
            AngelXNA.Infrastructure.World.Instance.GraphicsDevice.DeviceReset += new System.EventHandler<System.EventArgs>(GraphicsDevice_DeviceReset);
            Init();
        }

        void GraphicsDevice_DeviceReset(object sender, System.EventArgs e)
        {
            Init();
        }
    }
}
