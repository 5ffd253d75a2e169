/*
 * Draws an outline around the current targets of a selected unit in target mode. SetData stores
 * the unit, target list and action type and moves this actor onto the "Units", "Skulls" or
 * "RicePaddies" layer based on the action. Once added to the world, PrepareRenderTarget runs as a
 * render-target delegate that clears the render target at m_renderTargetIndex and draws each
 * target into it in white. Render then draws that render target across the whole back buffer
 * through the Outline shader, with a dark-orange variant when m_bMissable is set. Update hides the
 * actor whenever the selected unit cannot act on targets.
 */
using System.Collections.Generic;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.Util;
using AngelXNA.PlacementTool;
using Polenter.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;

namespace TBS
{
    public class OutlineProxyActor : Actor
    {
        /// <summary>
        /// Covers the full back buffer; Init rebuilds it at construction and after a device reset
        /// so it tracks the current back-buffer size.
        /// </summary>
        protected Rectangle            m_renderRect;

        /// <summary>
        /// Reference to the caller's list, which is stored without copying, so later changes to
        /// that list show up in the next prepare pass.
        /// </summary>
        protected List<ITargetable>    m_targets;
        protected UnitAction.Types     m_actionType;
        protected Unit                 m_unit;
        protected bool                 m_bMissable;
        protected int                  m_renderTargetIndex;

        public override float SortOrder
        {
            // A fixed sort order; SetData marks the layer's order dirty after moving the actor so
            // this value takes effect in the new layer.
            get { return 10000.0f; }
        }

        public OutlineProxyActor( int renderTargetIndex )
        {
            // Init reads World.Instance.GraphicsDevice, so the world's device must exist before
            // this actor is constructed.
            Init();
            m_renderTargetIndex = renderTargetIndex;
        }

        public override void AddedToWorld()
        {
            base.AddedToWorld();
            // Registration is paired with removal in RemovedFromWorld so the delegate does not
            // outlive the actor's time in the world.
            World.Instance.AddRenderTargetDelegate( PrepareRenderTarget );
        }

        public override void RemovedFromWorld()
        {
            base.RemovedFromWorld();
            World.Instance.RemoveRenderTargetDelegate( PrepareRenderTarget );
        }

        public override void OnGraphicsDeviceReset()
        {
            Init();
        }

        protected void Init()
        {
            GraphicsDevice device = World.Instance.GraphicsDevice;
            m_renderRect = new Rectangle( 0, 0,
                                          device.PresentationParameters.BackBufferWidth,
                                          device.PresentationParameters.BackBufferHeight );
        }

        public virtual void PrepareRenderTarget( Camera aCamera,
                                                 GraphicsDevice aDevice,
                                                 SpriteBatch aBatch )
        {
            // Leaves the render target as it is when there is no selected unit, no target-mode
            // action, no target list or no render target.
            Unit curUnit = ScreenPlayLevel.GetPlayerSelectedUnit();
            if ( curUnit == null )
            {
                return;
            }
            UnitAction.Types actionType = curUnit.GetTargetModeAction();
            if ( actionType == UnitAction.Types.NONE )
            {
                return;
            }
            if ( m_targets == null ) return;

            RenderTarget2D outlineRT = RenderTargets.GetRenderTarget( m_renderTargetIndex );
            if ( outlineRT == null ) return;

            PIXTools.BeginEvent( Color.White, "OutlineProxyActor::Prepare" );
            // The camera is resized to the render target so projection matches its dimensions,
            // then set back to the back-buffer size after drawing.
            aCamera.Resize( outlineRT.Width, outlineRT.Height );
            aDevice.SetRenderTarget( outlineRT );

            RenderTargetsToBuffer( aCamera, aDevice, aBatch, m_targets );

            aCamera.Resize( aDevice.PresentationParameters.BackBufferWidth,
                            aDevice.PresentationParameters.BackBufferHeight );
            PIXTools.EndEvent();
        }

        public void SetData( Unit curUnit,
                             List<ITargetable> targets,
                             UnitAction.Types actionType )
        {
            m_unit = curUnit;
            m_targets = targets;
            m_actionType = actionType;
            // The layer changes only for a non-empty target list; e.g. HEAL moves the actor to
            // "Units", GUST to "RicePaddies", and an action outside all three groups keeps the
            // current layer.
            if ( (m_targets != null) && (m_targets.Count > 0) )
            {
                if ( (m_actionType == UnitAction.Types.ATTACK) ||
                     (m_actionType == UnitAction.Types.HEAL) ||
                     (m_actionType == UnitAction.Types.LIGHTNING_SHIELD) ||
                     (m_actionType == UnitAction.Types.MISSCHANCE) ||
                     (m_actionType == UnitAction.Types.BLESS_DEFENSE) ||
                     (m_actionType == UnitAction.Types.BIND) ||
                     (m_actionType == UnitAction.Types.TYPHOON) )
                {
                    World.Instance.UpdateLayer( this, "Units" );
                }
                else if ( (m_actionType == UnitAction.Types.PICKUP_SKULL) ||
                          (m_actionType == UnitAction.Types.PICKUP_ITEM) ||
                          (m_actionType == UnitAction.Types.PURIFYSKULL) )
                {
                    World.Instance.UpdateLayer( this, "Skulls" );
                }
                else if ( (m_actionType == UnitAction.Types.HAUNT) ||
                          (m_actionType == UnitAction.Types.STEAL_RICE) ||
                          (m_actionType == UnitAction.Types.GUST) )
                {
                    World.Instance.UpdateLayer( this, "RicePaddies" );
                }
                // Layer can be null when the actor is not on any layer, so the re-sort is skipped.
                if ( Layer != null )
                {
                    Layer.DirtySortOrder();
                }
            }
        }

        public void RenderTargetsToBuffer( Camera aCamera, GraphicsDevice aDevice, SpriteBatch aBatch, List<ITargetable> targets )
        {
            // Clearing to transparent leaves only the targets' pixels in the buffer for the
            // Outline shader to trace.
            aDevice.Clear( ClearOptions.Target, Color.Transparent, 1.0f, 0 );
            for ( int i = 0; i < targets.Count; i++ )
            {
                Actor enemy = targets[i] as Actor;
                // Each target's color is swapped to white for its draw and restored right after,
                // so only the buffer copy is white.
                Color origColor = enemy.Color;
                enemy.Color = Color.White;
                enemy.Render( aCamera, aDevice );
                enemy.Color = origColor;
            }
        }


        /// <summary>
        /// Chooses between the two branches of Render; true selects the dark-orange outline.
        /// </summary>
        public void CustomShaderCrap( bool doit )
        {
            m_bMissable = doit;
        }

        public override void Update( GameTime aTime )
        {
            base.Update( aTime );

            // Hidden when no unit is set, it is not choosing a target, it has used all its actions
            // for the round, or the spell-selection dialog is open.
            if ( (m_unit == null) ||
                 (m_unit.GetTargetModeAction() == UnitAction.Types.NONE) ||
                 (m_unit.ActionCount >= m_unit.ActionsPerRound) ||
                 (World.Instance.GameManager.GetCurrentDialog() is DialogSpellSelect) )
            {
                Visible = false;
                return;
            }
            Visible = true;
        }

        public override void Render( Camera aCamera, GraphicsDevice aDevice )
        {
            if ( m_bMissable )
            {
                // Shaders.OutlineColor and OutlineUnMissable are shared parameters, so the color
                // is saved and restored around this draw and the flag is set back to true
                // afterwards.
                Vector4 saveColor = Shaders.OutlineColor.GetValueVector4();
                Shaders.OutlineColor.SetValue( Color.DarkOrange.ToVector4() );

                Shaders.OutlineUnMissable.SetValue( false );
                Unit.RenderToRect( aCamera,
                                   aDevice,
                                   RenderTargets.GetRenderTarget( m_renderTargetIndex ),
                                   m_renderRect, Shaders.Outline );

                Shaders.OutlineUnMissable.SetValue( true );
                Shaders.OutlineColor.SetValue( saveColor );
            }
            else
            {

                Unit.RenderToRect( aCamera,
                                   aDevice,
                                   RenderTargets.GetRenderTarget( m_renderTargetIndex ),
                                   m_renderRect, Shaders.Outline );
            }
        }
    }
}
