/*
 * Draws the physics engine's debug view of Physics.World as an overlay, controlled from the
 * developer console. The single instance adds itself to world layer 1000 when toggled on and
 * removes itself when toggled off. The debug view and the layer are created on the first
 * activation. Display turns one named debug category on or off, and activates the overlay first if
 * needed. Render draws using the camera's projection and view matrices, and skips frames while the
 * loading display is active.
 */
using System;
using System.Collections.Generic;
using FarseerPhysics.DebugViews;
using Microsoft.Xna.Framework.Graphics;
using AngelXNA;
using AngelXNA.Infrastructure;
using AngelXNA.UI;

namespace AngelXNA
{
    public class PhysicsDebug : Renderable
    {
        /// <summary>
        /// Created eagerly. The console commands reach it through Instance.
        /// </summary>
        private static PhysicsDebug s_Instance = new PhysicsDebug();

        protected DebugViewXNA m_debugView;
        protected bool m_bActive = false;

        public static PhysicsDebug Instance
        {
            get { return s_Instance; }
        }

        [AngelXNA.Infrastructure.Console.ConsoleMethod(InFinalBuild = true)]
        public static void Toggle()
        {
            Instance.doToggle();
        }
        public void doToggle()
        {
            // Without a physics world, toggling does nothing and the overlay stays inactive.
            if (Physics.World == null)
                return;

            m_bActive = !m_bActive;
            if (m_bActive)
            {
                // The view and layer are built once. Later activations only add this object back
                // to the world.
                if (this.m_debugView == null)
                {
                    this.LoadDebugContent();
                    AngelXNA.Infrastructure.World.Instance.CreateLayer(1000, "PhysicsDebug");
                }
                AngelXNA.Infrastructure.World.Instance.Add(this, 1000);
            }
            else
            {
                AngelXNA.Infrastructure.World.Instance.Remove(this);
            }
        }

        [AngelXNA.Infrastructure.Console.ConsoleMethod(InFinalBuild = true)]
        public static void Display(string category)
        {
            Instance.doDisplay(category);
        }

        public void doDisplay(string category)
        { 
            // The category is compared case-insensitively with the DebugViewFlags names. For
            // example, "joint" becomes "JOINT", which matches Joint.
            string displayText = category.ToUpper();
            DebugViewFlags flags = DebugViewFlags.Shape;
            bool hasMatch = false;
            foreach (var val in Enum.GetValues(typeof(DebugViewFlags)))
            {
                if (displayText == val.ToString().ToUpper())
                {
                    flags = (DebugViewFlags)val;
                    hasMatch = true;
                    break;
                }
            }
            if (!hasMatch)
            {
                Infrastructure.Console.DeveloperConsole.Instance.Echo("Invalid physics category");
                return;
            }

            // If inactive, this activates first and then turns the flag on. When already active,
            // XOR flips it, so a category that is shown is hidden and a hidden one is shown.
            if (!m_bActive)
            {
                doToggle();
                // Activation fails when no physics world exists, so the flag is not applied.
                if (!m_bActive)
                    return;
                m_debugView.Flags |= (DebugViewFlags)flags;
            }
            else
                m_debugView.Flags ^= (DebugViewFlags)flags;
        }


        public void LoadDebugContent()
        {
            m_debugView = new DebugViewXNA(Physics.World);
            m_debugView.LoadContent(AngelXNA.Infrastructure.World.Instance.GraphicsDevice, AngelXNA.Infrastructure.World.Instance.GetContentManager(0));
            // The first activation shows all these categories at once.
            m_debugView.Flags = DebugViewFlags.Shape | DebugViewFlags.Joint |
                                DebugViewFlags.AABB | DebugViewFlags.Pair |
                                DebugViewFlags.DebugPanel | DebugViewFlags.ContactPoints |
                                DebugViewFlags.ContactNormals | DebugViewFlags.PolygonPoints |
                                DebugViewFlags.PerformanceGraph;
        }
        /// <summary>
        /// Nothing to do per frame, because the debug view reads the physics world when rendering.
        /// </summary>
        public override void Update(Microsoft.Xna.Framework.GameTime aTime) {  }

        public override void Render(Camera aCamera, GraphicsDevice aDevice)
        {
            if (LoadingDisplay.Instance.IsActive)
                return;

            // Flushes pending render state before the debug view draws with its own.
            AngelXNA.Infrastructure.World.Instance.RenderStateManager.FlushState();

            Microsoft.Xna.Framework.Matrix projection = aCamera.Projection;
            Microsoft.Xna.Framework.Matrix view = aCamera.View;
            // Depth testing is disabled so scene depth never hides the overlay.
            aDevice.DepthStencilState = DepthStencilState.None;
            m_debugView.RenderDebugData(ref projection, ref view);
        }
    }
}
