/*
 * Lets an ActorProxy draw a RadiusActor at the proxy's own alpha: PreRender swaps ProxyAlpha into
 * the source actor and PostRender restores the saved value.
 */
using AngelXNA.Actors;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AngelXNA.Infrastructure;

namespace TBS
{
    public class RadiusProxy : ActorProxy
    {
        // Radius Actor alpha values
        protected float m_origAlpha;

        public override void PreRender()
        {
            RadiusActor r = SourceActor as RadiusActor;
            if (null == r)
            {
                return;
            }
            m_origAlpha = r.Alpha;
            // An alpha below 1 also makes RadiusActor.Render skip the fill.
            r.Alpha = ProxyAlpha;

        }

        public override void Render(Camera aCamera, GraphicsDevice aDevice)
        {
            // Skips drawing when the MIN_GLEAM requirement is reported.
            if (PerformanceManager.Instance.Requires(RenderReqs.MIN_GLEAM))
            {
                return;
            }
            base.Render(aCamera, aDevice);
        }
        public override void PostRender()
        {
            RadiusActor r = SourceActor as RadiusActor;
            if (null == r)
            {
                return;
            }
            r.Alpha = m_origAlpha;
        }
    }
}
