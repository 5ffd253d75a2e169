/*
 * Loads the target-outline and unit-gleam effects once, caches handles to their parameters in
 * static fields, and keeps those parameters fed each frame. Init must run before Update does
 * anything: it hooks the device-reset event to the private singleton and calls Load, and the guard
 * flag stops both a repeat subscription and updates against still-null parameter handles. Load
 * runs again on every device reset, but its null checks mean only the outline's quad screen size
 * is recomputed there. Render walks the passes of an effect's first technique, applying each one
 * before handing the drawing to a caller-supplied delegate.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using AngelXNA.Infrastructure;
using AngelXNA.Actors;
using Microsoft.Xna.Framework;


namespace TBS
{
    /// <summary>
    /// Maintains the references to the shaders
    /// </summary>
    class Shaders
    {
        /// <summary>
        /// Private instance that exists so the instance method Load can serve as the device-reset
        /// handler.
        /// </summary>
        static readonly Shaders s_Instance = new Shaders();
        /// <summary>
        /// Callback invoked by Render once per pass; currentPass is the zero-based pass index, so
        /// the callee can draw differently per pass.
        /// </summary>
        public delegate void RenderFunc(Camera aCamera, GraphicsDevice aDevice, SpriteBatch aBatch, int currentPass);

        public static Effect Outline;
        public static Effect UnitGleam;

         public static EffectParameter OutlineColor;
         public static EffectParameter OutlineWidth;
         public static EffectParameter OutlineThrob;
         public static EffectParameter OutlineTime;
         public static EffectParameter OutlineUnMissable;
         public static EffectParameter OutlineAnchorPoint;

         public static EffectParameter UGleamTime;
         public static EffectParameter UGleamTex;
         public static EffectParameter UGleamMaskTex;
         public static EffectParameter UGleamScreenObjectRatio;

        static bool s_bInit;

        /// <summary>
        /// Each null check fetches an effect or parameter only the first time, so calls after a
        /// device reset reuse the cached objects.
        /// </summary>
        protected void Load()
        {
            if (Outline == null)
            {
                Outline = World.Instance.LoadContent<Effect>("Shaders\\TargetOutline");
            }
            if (UnitGleam == null)
            {
                UnitGleam = World.Instance.LoadContent<Effect>("Shaders\\UnitGleam");
            }

            if (OutlineColor == null)
            {
                OutlineColor = Outline.Parameters["vOutlineColor"];
            }
            if (OutlineWidth == null)
            {
                OutlineWidth = Outline.Parameters["fBasePixels"];
            }
            if (OutlineThrob == null)
            {
                OutlineThrob = Outline.Parameters["fThrob"];
            }
            if (OutlineTime == null)
            {
                OutlineTime = Outline.Parameters["fTime"];
            }
            if (OutlineUnMissable == null)
            {
                OutlineUnMissable = Outline.Parameters["bUnMissable"];
            }
            if (OutlineAnchorPoint == null)
            {
                OutlineAnchorPoint = Outline.Parameters["vAnchorPoint"];
            }

            if (UGleamMaskTex == null)
            {
                UGleamMaskTex = UnitGleam.Parameters["GleamMaskTexture"];
            }
            if (UGleamTex == null)
            {
                UGleamTex = UnitGleam.Parameters["GleamTexture"];
            }
            if (UGleamScreenObjectRatio == null)
            {
                UGleamScreenObjectRatio = UnitGleam.Parameters["fScreenObjectRatio"];
            }
            if (UGleamTime == null)
            {
                UGleamTime = UnitGleam.Parameters["fTime"];
            }


            // Recomputed on every call because the back buffer size may differ after a device
            // reset.
            GraphicsDevice device = World.Instance.GraphicsDevice;

            Vector2 vQuadScreenSize = new Vector2(device.PresentationParameters.BackBufferWidth,
                device.PresentationParameters.BackBufferHeight);
            if (Outline != null)
            {
                Outline.Parameters["vQuadScreenSize"].SetValue(vQuadScreenSize);
            }
        }

        /// <summary>
        /// Update the shader
        /// </summary>
        /// <param name="deltaTime"></param>
        public static void Update(float deltaTime)
        {
            // Before Init the parameter handles are still null, so setting them would fail.
            if (!s_bInit)
            {
                return;
            }
            float fTime = World.Instance.GetElapsedSeconds();

            OutlineTime.SetValue(fTime);
            UGleamTime.SetValue(fTime);
            // The outline width grows with zoom: zoom 1 gives 0.5 + 1.5 = 2.0, and zoom 2 gives
            // 3.5.
            OutlineWidth.SetValue(0.5f + World.Instance.Camera.ZoomLevel * 1.5f);

         
            ScreenPlayLevel level = World.Instance.GameManager.GetCurrentScreen() as ScreenPlayLevel;
            if (level != null)
            {
                Unit selected = level.GetSelectedUnit();
                if (selected != null)
                {
                    // A quarter of the back buffer height divided by the screen height of ten
                    // world units; at 720 pixels tall, with ten units spanning 360 pixels, the
                    // ratio is 0.25 * 720 / 360 = 0.5.
                    UGleamScreenObjectRatio.SetValue(0.25f * World.Instance.GraphicsDevice.PresentationParameters.BackBufferHeight / World.Instance.Camera.WorldSizeToScreenSize(0, 10).Y);
                }
            }
        }

        public static void Init()
        {
            if (s_bInit)
            {
                return;
            }
            // Subscribing here means every later device reset runs Load again; the guard above
            // keeps the handler from being added twice.
            World.Instance.GraphicsDevice.DeviceReset += s_Instance.GraphicsDevice_DeviceReset;
            s_Instance.Load();
            s_bInit = true;
        }

        void GraphicsDevice_DeviceReset(object sender, EventArgs e)
        {
            Load();
        }

        /// <summary>
        /// Render a shape once for each pass of the effect's first technique
        /// </summary>
        /// <param name="e"></param>
        public static void Render(Effect e, RenderFunc renderFunc, Camera aCamera, GraphicsDevice aDevice,
            SpriteBatch aBatch)
        {
            // Only the first technique is used, and each pass is applied before the delegate
            // draws, so the delegate's draws pick up that pass's shaders.
            for (int i = 0; i < e.Techniques[0].Passes.Count; i++)
            {
                e.Techniques[0].Passes[i].Apply();
                renderFunc(aCamera, aDevice, aBatch, i);
            }
        }
    }
}
