/*
 * Draws a decoration shifted by a parallax depth. Each render asks DrawUtil.GetCam for a camera
 * built from ParallaxDepth and the scene camera, skips drawing when that returns null, and culls
 * and renders against the camera it gets. Batching groups these actors only with others of exactly
 * the same depth that have a sprite file, under the PARALLAX batch type. Picking uses the bounding
 * box rather than pixels, and no physics body is created.
 */
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.PlacementTool;
using AngelXNA.Util;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Polenter.Serialization;
using System.ComponentModel;

namespace TBS.Graphics
{
    [APTCategory( "FX" )]
    [APTExport]
    [APTSizeConstrainProportion( false )]
    public class ParallaxActor : Decoration
    {
        /// <summary>
        /// Backing value for ParallaxDepth; the default of 5 puts a new actor above the scene by
        /// the property's own description.
        /// </summary>
        float m_parallaxDepth = 5.0f;
        /// <summary>
        /// Editor toggle for the guide line drawn in Render; the attribute keeps it out of
        /// serialized actor data, so it does not persist with the actor.
        /// </summary>
        [ExcludeFromSerialization]
        [CategoryAttribute( "Parallax" )]
        public bool ShowHandle { get; set; }

        [CategoryAttribute( "Parallax" )]
        [Description( "Z depth value for the object. 0 is no parallax - the object's depth matches the scene. Positive values are \"above\" or \"on top of\" the scene, negative values are behind." )]
        public float ParallaxDepth
        {
            get { return m_parallaxDepth; }
            set { m_parallaxDepth = value; }
        }

        public ParallaxActor()
        {
            // New actors start as a 5 by 5 square in world units.
            Size = 5.0f * Vector2.One;
        }

        public override void StartGame()
        {
            base.StartGame();
            if (!string.IsNullOrEmpty( AnimFile ))
            {
                // Case-insensitive substring tests, so "Props/Cherry_Tree_02" matches
                // "cherry_tree"; for any match the base class's cached-bounding-box flag is
                // cleared.
                if (AnimFile.IndexOf("cherry_tree", 0, System.StringComparison.OrdinalIgnoreCase) >= 0 ||
                    AnimFile.IndexOf("beach_tree", 0, System.StringComparison.OrdinalIgnoreCase) >= 0 ||
                    AnimFile.IndexOf("autumn_tree", 0, System.StringComparison.OrdinalIgnoreCase) >= 0 ||
                    AnimFile.IndexOf( "summer_branches", 0, System.StringComparison.OrdinalIgnoreCase ) >= 0 ||
                    AnimFile.IndexOf( "Waves", 0, System.StringComparison.OrdinalIgnoreCase ) >= 0)
                {
                    m_bUsesCachedBoundingBox = false;
                }
            }
        }

        public override bool PickByPixel( int x, int y )
        {
            // Maps screen pixels through the world's main camera, not the parallax camera, then
            // tests the point against the bounding box only.
            Vector2 screenPosition = World.Instance.Camera.ScreenToWorld( x, y );
            return BoundingBox.Contains( screenPosition );
        }

        public override void Render( Camera aCamera, GraphicsDevice aDevice )
        {
            // A null camera is the signal to skip drawing this frame; StartBatchRender makes the
            // same check.
            Camera m_cam = DrawUtil.GetCam( ParallaxDepth, aCamera );

            if (m_cam == null)
            {
                return; //Don't draw - too close to camera
            }

            // Copied into a local because ShouldCull takes its argument by ref and a property
            // cannot be passed that way.
            BoundingBox2D bb = BoundingBox;
            if (m_cam.ShouldCull( ref bb ))
            {
                return;
            }

            base.Render( m_cam, aDevice );

            if (ShowHandle)
            {
                // Connects the actor's unshifted position to where the parallax camera shows it,
                // mapped back into the scene camera's world space, so the size of the parallax
                // offset is visible.
                Overlay.Instance.DrawLine( Position, aCamera.ScreenToWorld( m_cam.WorldToScreen( Position ) ), Color.White );
            }
        }
        public override bool StartBatchRender( Camera aCamera )
        {
            Camera m_cam = DrawUtil.GetCam( ParallaxDepth, aCamera );

            if (m_cam == null)
            {
                return false; //Don't draw - too close to camera
            }

            // Batching starts on the parallax camera, matching what Render would draw with.
            return base.StartBatchRender( m_cam );
        }
        public override SpriteActor.BatchType GetBatchType()
        {
            return SpriteActor.BatchType.PARALLAX;
        }
        public override bool BatchableCustomCheck( SpriteActor key )
        {
            // Joining a batch requires another ParallaxActor with exactly equal depth, e.g. 5.0
            // and 5.0001 batch apart, plus sprite objects on both and a non-empty file name on
            // this one.
            ParallaxActor other = key as ParallaxActor;
            if (other == null)
            {
                return false;
            }
            if (other.m_parallaxDepth != m_parallaxDepth)
            {
                return false;
            }
            if (SpriteObject == null || other.SpriteObject == null || string.IsNullOrEmpty( SpriteObject.FileName ))
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Left empty so no physics is built for these actors.
        /// </summary>
        public override void CreatePhysics()
        {
            //Parallax actors are just graphics
        }
    }
}
