/*
 * Draws a gleam over the valid targets of the player's selected unit in two steps.
 * RenderTargetedUnit is registered as a world render-target delegate while the actor is in the
 * world, and it draws each target of a gleam-needing action into a half-resolution mask target.
 * Render then composites that mask over the full back-buffer rectangle through the UnitGleam
 * effect, together with a gleam texture. InitRenderingResources owns the shared static resources:
 * it places the singleton on the gleam layer and rebuilds the mask whenever the back buffer size
 * no longer matches, and it runs again on device reset. Both steps bail out while the unit is
 * acting, picking a target or not executing an order.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AngelXNA.Infrastructure;
using AngelXNA.Actors;
using AngelXNA.Util;

namespace TBS
{
    /// <summary>
    /// Renders the valid targets of the player's selected unit into a mask
    /// and draws a gleam over them using that mask
    /// </summary>
    class UnitGleamManager : Actor
    {
        static readonly UnitGleamManager s_Instance = new UnitGleamManager();
        public static UnitGleamManager Instance
        {
            get { return s_Instance; }
        }

        public UnitGleamManager()
        {

        }

        static RenderTarget2D m_gleamRenderTarget;
        static Texture2D m_attackGleamTex;
        static Rectangle m_renderRect;
        /// <summary>
        /// Divisor from back buffer size to mask size: a 1280 x 720 back buffer expects a 640 x 360
        /// mask.
        /// </summary>
        static int m_renderTargetScreenRatio = 2;

        /// <summary>
        /// Registration ties mask rendering to membership in the world, and RemovedFromWorld undoes
        /// it.
        /// </summary>
        public override void AddedToWorld()
        {
            base.AddedToWorld();
            World.Instance.AddRenderTargetDelegate(RenderTargetedUnit);
        }
        public override void RemovedFromWorld()
        {
            base.RemovedFromWorld();
            World.Instance.RemoveRenderTargetDelegate(RenderTargetedUnit);
        }

        public override void OnGraphicsDeviceReset()
        {
            InitRenderingResources();
        }

        public static void InitRenderingResources()
        {
            // No gleam resources are built in the editor, so the mask stays null and both render
            // methods return early.
            if (World.Instance.IsEditor)
            {
                return;
            }
            GraphicsDevice device = World.Instance.GraphicsDevice;

            if (m_attackGleamTex == null)
            {
                m_attackGleamTex = World.Instance.LoadContent<Texture2D>("FX\\gleam_ENEMIES");
            }


            // Adds the singleton to the gleam layer only while its Layer is null, so repeated
            // calls do not add it twice.
            if (Instance.Layer == null)
            {
                World.Instance.GetLayer("Units");
                RenderLayer gleam = World.Instance.GetLayer("GleamLayer");
                World.Instance.Add(Instance, gleam.Name);
            }

            // The mask is rebuilt only when it is missing or its size no longer equals the back
            // buffer size divided by the ratio.
            if (m_gleamRenderTarget == null || ((Texture2D)m_gleamRenderTarget).Width != device.PresentationParameters.BackBufferWidth / m_renderTargetScreenRatio
                || ((Texture2D)m_gleamRenderTarget).Height != device.PresentationParameters.BackBufferHeight / m_renderTargetScreenRatio)
            {
                m_gleamRenderTarget = TBSGameManager.CreateRenderTargetScreenRatio(device, 1, m_renderTargetScreenRatio, DepthFormat.Depth24Stencil8);
            }
            if (m_renderRect.Width != device.PresentationParameters.BackBufferWidth ||
                m_renderRect.Height != device.PresentationParameters.BackBufferHeight)
            {
                m_renderRect = new Rectangle(0, 0, device.PresentationParameters.BackBufferWidth,
                        device.PresentationParameters.BackBufferHeight);
            }
        }

        
        /// <summary>
        /// Gleam the targeted unit
        /// </summary>
        /// <param name="aCamera"></param>
        /// <param name="aDevice"></param>
        /// <param name="aBatch"></param>
        public void RenderTargetedUnit(Camera aCamera, GraphicsDevice aDevice, SpriteBatch aBatch)
        {

            // Drawing happens only when every check below fails: there is a selected unit that is
            // executing an order, is not acting or selecting a target, is its owner's current
            // selection and is owned by the player, and the outline shader is loaded.
            Unit targeted = ScreenPlayLevel.GetPlayerSelectedUnit();
            if (targeted == null || 
                targeted.GetMode() == Unit.Modes.ACTION ||
                targeted.GetMode() == Unit.Modes.TARGET_SELECT ||
                !targeted.IsExecutingOrder  ||
                Shaders.Outline == null ||
                targeted != targeted.GetOwner().GetSelectedUnit() ||
                targeted.GetOwner() != ScreenPlayLevel.GetPlayer() )
            {
                return;
            }


            if (m_gleamRenderTarget == null)
            {
                return;
            }

            // set up a low res camera
            aCamera.Resize(((Texture2D)m_gleamRenderTarget).Width, ((Texture2D)m_gleamRenderTarget).Height);


            PIXTools.BeginEvent(Color.Red, "RenderTargetedUnit");
            aDevice.SetRenderTarget(m_gleamRenderTarget); // set render target
            // Cleared to transparent so the mask holds only the shapes drawn in this call.
            aDevice.Clear(ClearOptions.Target, Color.Transparent, 1, 0);


            // render the possible targets
            RenderValidTargets(targeted.PrimaryActions, aCamera, aDevice, aBatch);
            // Secondary and tertiary actions add their targets to the same mask, so a target valid
            // for several actions is simply drawn again.
            RenderValidTargets(targeted.SecondaryActions, aCamera, aDevice, aBatch);
            RenderValidTargets(targeted.TertiaryActions, aCamera, aDevice, aBatch);
            
            PIXTools.EndEvent();

            // set camera back
            aCamera.Resize(aDevice.PresentationParameters.BackBufferWidth, aDevice.PresentationParameters.BackBufferHeight);
        }

        /// <summary>
        /// Draws the hint shape of each valid target for actions flagged NeedsGleam; actions
        /// without the flag add nothing to the mask.
        /// </summary>
        public void RenderValidTargets(UnitAction[] actions, Camera aCamera, GraphicsDevice aDevice, SpriteBatch aBatch)
        {
            for (int i = 0; i < actions.Length; i++)
            {
                if (actions[i].NeedsGleam)
                {
                    for (int j = 0; j < actions[i].ValidTargets.Count; j++)
                    {
                        actions[i].ValidTargets[j].RenderShapeForHint(aCamera, aDevice);
                    }
                }
            }
        }


        public override void Render(Camera aCamera, GraphicsDevice aDevice)
        {
            // Uses the same gate as mask rendering, plus a missing mask, and also exits once the
            // unit has used every action for the round, for example ActionCount 2 of
            // ActionsPerRound 2.
            Unit selectedUnit = ScreenPlayLevel.GetPlayerSelectedUnit();
            if (selectedUnit == null || 
                m_gleamRenderTarget == null ||
                selectedUnit.GetMode() == Unit.Modes.ACTION ||
                selectedUnit.GetMode() == Unit.Modes.TARGET_SELECT ||
                !selectedUnit.IsExecutingOrder || selectedUnit.ActionCount >= selectedUnit.ActionsPerRound )
            {
                return;
            }
            PIXTools.BeginEvent(Color.Red, "RenderGleam");
            
            // The mask produced by RenderTargetedUnit selects where the gleam texture shows.
            Shaders.UGleamMaskTex.SetValue((Texture)m_gleamRenderTarget);
            Shaders.UGleamTex.SetValue((Texture)m_attackGleamTex);

            // render to the screen-sized rect, using the additive mask
            Unit.RenderToRect(aCamera, aDevice, m_gleamRenderTarget, m_renderRect, Shaders.UnitGleam);


            // Unbinds texture slot 0 so the mask is not left bound as a texture when it is next
            // set as a render target.
            aDevice.Textures[0] = null;
            PIXTools.EndEvent();
        }    
    }
}
