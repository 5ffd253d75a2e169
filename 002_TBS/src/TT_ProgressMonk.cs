/*
 * Shows a resource text as a tutorial tip that spotlights the player's tanuki, and applies only
 * when the player at map position 0 has a living monk. Start moves the actor to the TutorialTip
 * layer and frames the camera on it, saving the old draw order and zoom. Stop puts both back.
 */
using AngelXNA;
using AngelXNA.Infrastructure;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TBS.ScriptCommands;

namespace TBS
{
    class TT_ProgressMonk : TBSTutorialTip
    {
        /// <summary>
        /// Zoom saved by Start for Stop to restore; set only when a tanuki was found.
        /// </summary>
        float m_oldCamZoom;

        public TT_ProgressMonk()
            : base()
        {
            HighlightSelectedActor = false;
            HighlightTargetActor = false;
            
            AddText( Properties.AllResources.TT_PROGRESSMONK );            
        }

        public override void Start()
        {
            base.Start();
            m_selActor = Util.FindPlayerTanuki();
            // With no tanuki, the layer and camera stay untouched, and Stop skips its restore.
            if( m_selActor != null )
            {
                m_oldSelLayer = m_selActor.Layer.DrawOrder;
                World.Instance.UpdateLayer( m_selActor, "TutorialTip" );
                
                m_oldCamZoom = World.Instance.Camera.ZoomLevel;
                World.Instance.Camera.Frame( m_selActor.BoundingBox, 12.0f );
            }
        }

        public override void Stop()
        {
            base.Stop();
            if ( m_selActor != null )
            {
                World.Instance.UpdateLayer( m_selActor, m_oldSelLayer );
                // Clearing the actor makes a repeated Stop leave the layer and camera alone.
                m_selActor = null;
                World.Instance.Camera.ClearTargetPosition();
                World.Instance.Camera.ClearOffset();
                World.Instance.Camera.ZoomLevel = m_oldCamZoom;
            }
        }

        public override bool HasRequirements()
        {
            UnitOwner playerOwner = Util.GetPlayerByMapPos( 0 );
            if( playerOwner == null )
                return false;

            for( int i = 0; i < playerOwner.AliveUnits.Count; i++ )
            {
                // Null entries are skipped, and the first monk found ends the search.
                if ( playerOwner.AliveUnits[i] != null &&
                      playerOwner.AliveUnits[i].GetArchetype() is UnitArchetype_Monk )
                    return true;
            }

            return false;
        }
    }
}
