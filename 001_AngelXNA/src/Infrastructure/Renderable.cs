using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace AngelXNA.Infrastructure
{
    /// <summary>
    /// Anything the World updates and draws. It lives in one RenderLayer at a time; the World sets
    /// Layer when it is added and clears it when it is removed.
    /// </summary>
    public class Renderable : IDisposable
    {
        protected bool _enabled = true;
        protected bool _visible = true;
        protected RenderLayer m_layer;
        protected bool m_addedToWorld;

        /// <summary>
        /// Layer this renderable asks for when it is added without a layer name, and the name it
        /// was last added under.
        /// </summary>
        protected internal string _layerName = "";

        /// <summary>
        /// Whether Update is called.
        /// </summary>
        public virtual bool Enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }

        /// <summary>
        /// Whether Render is called.
        /// </summary>
        public virtual bool Visible
        {
            get { return _visible; }
            set { _visible = value; }
        }

        /// <summary>
        /// The layer holding this renderable, null while it is not in the world.
        /// </summary>
        [Polenter.Serialization.ExcludeFromSerialization]
        public RenderLayer Layer
        {
            get { return m_layer; }
            set { m_layer = value; }
        }

        /// <summary>
        /// Name of the layer holding this renderable; while it is not in the world, the layer
        /// World.Add(renderable) will put it in.
        /// </summary>
        public string LayerName
        {
            get { return m_layer != null ? m_layer.Name : _layerName; }
            set { _layerName = value; }
        }

        /// <summary>
        /// Draw order of the layer holding this renderable, 0 while it is not in the world.
        /// </summary>
        public int DrawOrder
        {
            get { return m_layer != null ? m_layer.DrawOrder : 0; }
        }

        public bool IsAddedToWorld
        {
            get { return m_addedToWorld; }
        }

        /// <summary>
        /// Within a sorted layer, higher values draw first, so lower values end up in front.
        /// </summary>
        public virtual float SortOrder
        {
            get { return 0.0f; }
        }

        public virtual void Update(GameTime aTime)
        {
        }

        public virtual void Render(Camera aCamera, GraphicsDevice aDevice)
        {
        }

        public virtual void AddedToWorld()
        {
            m_addedToWorld = true;
        }

        public virtual void RemovedFromWorld()
        {
            m_addedToWorld = false;
        }

        public virtual void OnGraphicsDeviceReset()
        {
        }

        public virtual void Dispose()
        {
        }
    }
}
