using Microsoft.Xna.Framework.Graphics;
using AngelXNA.Infrastructure;

namespace AngelXNA.Actors
{
    /// <summary>
    /// Draws another actor a second time from its own layer, e.g. to show it over other layers.
    /// PreRender and PostRender let a subclass change the source just for this draw.
    /// </summary>
    public class ActorProxy : Actor
    {
        public Actor SourceActor { get; set; }

        /// <summary>
        /// Alpha subclasses give the source while the proxy draws it.
        /// </summary>
        public float ProxyAlpha { get; set; }

        public virtual void PreRender()
        {
        }

        public virtual void PostRender()
        {
        }

        /// <summary>
        /// Draws the source where it stands, while the source itself is shown.
        /// </summary>
        public override void Render(Camera aCamera, GraphicsDevice aDevice)
        {
            if (SourceActor == null || !SourceActor.Visible)
                return;

            PreRender();
            SourceActor.Render(aCamera, aDevice);
            PostRender();
        }
    }
}
