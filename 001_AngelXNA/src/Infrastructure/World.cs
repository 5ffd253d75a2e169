using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Net;
using AngelXNA.Net;

namespace AngelXNA.Infrastructure
{
    /// <summary>
    /// Called before the layers draw, so renderables can fill their render targets.
    /// </summary>
    public delegate void RenderTargetDelegate(Camera aCamera, GraphicsDevice aDevice, SpriteBatch aBatch);

    /// <summary>
    /// The engine's singleton: holds the layers of renderables, the camera, the managers, and the
    /// content loaded into numbered content slots. AngelComponent drives its Update and Render.
    /// </summary>
    public class World
    {
        private static World s_instance;

        private List<RenderLayer> m_layers = new List<RenderLayer>();
        private List<KeyValuePair<Renderable, RenderLayer>> m_deferredLayerChanges = new List<KeyValuePair<Renderable, RenderLayer>>();
        private List<Renderable> m_iterBuffer = new List<Renderable>();
        private List<RenderTargetDelegate> m_renderTargetDelegates = new List<RenderTargetDelegate>();

        private Dictionary<int, ContentManager> m_contentManagers = new Dictionary<int, ContentManager>();
        private Dictionary<int, Dictionary<string, object>> m_loadedContent = new Dictionary<int, Dictionary<string, object>>();

        private AngelGame m_game;
        private GraphicsDevice m_device;
        private Camera m_camera;
        private GameManager m_gameManager;
        private SoundManager m_soundManager;
        private RenderStateManager m_renderStateManager;

        private float m_dt;
        private float m_elapsedSeconds;
        private bool m_bStopped;

        private string m_contentDirectory = "Content";
        private TextureResolution m_textureResolution = TextureResolution.High;

        public static World Instance
        {
            get
            {
                if (s_instance == null)
                    s_instance = new World();
                return s_instance;
            }
        }

        /// <summary>
        /// Tears the singleton down: content is unloaded, renderables leave their layers, and the
        /// next use of Instance builds a fresh world.
        /// </summary>
        public static void Finalize()
        {
            if (s_instance == null)
                return;

            World w = s_instance;
            foreach (int slot in new List<int>(w.m_contentManagers.Keys))
                w.UnloadContentSlot(slot);
            foreach (int slot in new List<int>(w.m_loadedContent.Keys))
                w.UnloadContentSlot(slot);

            foreach (RenderLayer layer in w.m_layers)
            {
                foreach (Renderable r in new List<Renderable>(layer.Renderables))
                {
                    r.Layer = null;
                    r.RemovedFromWorld();
                }
                layer.Renderables.Clear();
            }
            w.m_layers.Clear();

            s_instance = null;
        }

        /// <summary>
        /// Called by AngelComponent once the graphics device exists.
        /// </summary>
        public void Initialize(AngelGame game, GraphicsDevice aDevice)
        {
            m_game = game;
            m_device = aDevice;
            m_renderStateManager = new RenderStateManager(aDevice);
            m_camera = new Camera(aDevice.Viewport.Width, aDevice.Viewport.Height, new Vector3(0.0f, 0.0f, 10.0f), Vector3.Zero);
            m_soundManager = new SoundManagerIOS();
            m_bStopped = false;
        }

        #region Properties

        public AngelGame Game
        {
            get { return m_game; }
        }

        public GraphicsDevice GraphicsDevice
        {
            get { return m_device; }
        }

        public Camera Camera
        {
            get { return m_camera; }
            set { m_camera = value; }
        }

        public GameManager GameManager
        {
            get { return m_gameManager; }
            set { m_gameManager = value; }
        }

        public NetGameManager NetGameManager
        {
            get { return m_gameManager as NetGameManager; }
        }

        public NetworkSession NetworkSession
        {
            get { return NetGameManager != null ? NetGameManager.NetworkSession : null; }
        }

        public bool IsNetGame
        {
            get { return NetworkSession != null; }
        }

        public SoundManager SoundManager
        {
            get { return m_soundManager; }
            set { m_soundManager = value; }
        }

        public RenderStateManager RenderStateManager
        {
            get { return m_renderStateManager; }
        }

        /// <summary>
        /// Folder all content names are relative to.
        /// </summary>
        public string ContentDirectory
        {
            get { return m_contentDirectory; }
            set { m_contentDirectory = value; }
        }

        public TextureResolution TextureResolution
        {
            get { return m_textureResolution; }
            set { m_textureResolution = value; }
        }

        public bool IsEditor { get; set; }

        public bool IsSpriteEditor { get; set; }

        /// <summary>
        /// Set while a renderable has a sprite batch open that following draws join.
        /// </summary>
        public bool IsRenderBatchActive { get; set; }

        public ScreenOrientation Orientation
        {
            get
            {
                if (m_game != null && m_game.Window.CurrentOrientation == DisplayOrientation.LandscapeRight)
                    return ScreenOrientation.RightRotate;
                return ScreenOrientation.LeftRotate;
            }
        }

        #endregion

        #region Time

        /// <summary>
        /// Seconds of world time since the world started.
        /// </summary>
        public float GetElapsedSeconds()
        {
            return m_elapsedSeconds;
        }

        /// <summary>
        /// Length of the last update in seconds.
        /// </summary>
        public float GetDT()
        {
            return m_dt;
        }

        #endregion

        #region Layers

        /// <summary>
        /// Gives the layer the name, or the name the draw order: a layer already holding the name
        /// moves to drawOrder; otherwise an unnamed layer at drawOrder takes the name; otherwise a
        /// new layer is made.
        /// </summary>
        public RenderLayer CreateLayer(int drawOrder, string name)
        {
            RenderLayer layer = GetLayer(name);
            if (layer != null)
            {
                SetDrawOrder(layer, drawOrder);
                return layer;
            }

            for (int i = 0; i < m_layers.Count; ++i)
            {
                if (m_layers[i].DrawOrder == drawOrder && m_layers[i].Name.Length == 0)
                {
                    m_layers[i].Name = name;
                    return m_layers[i];
                }
            }

            layer = new RenderLayer(drawOrder, name);
            InsertLayer(layer);
            return layer;
        }

        /// <summary>
        /// Returns the named layer, creating it at drawOrder only when it does not exist.
        /// </summary>
        public RenderLayer MaybeCreateLayer(int drawOrder, string name)
        {
            RenderLayer layer = GetLayer(name);
            if (layer != null)
                return layer;
            return CreateLayer(drawOrder, name);
        }

        public RenderLayer GetLayer(string name)
        {
            for (int i = 0; i < m_layers.Count; ++i)
            {
                if (m_layers[i].Name == name)
                    return m_layers[i];
            }
            return null;
        }

        public RenderLayer GetLayer(int drawOrder)
        {
            for (int i = 0; i < m_layers.Count; ++i)
            {
                if (m_layers[i].DrawOrder == drawOrder)
                    return m_layers[i];
            }
            return null;
        }

        public void SetLayerDrawOrder(string name, int drawOrder)
        {
            CreateLayer(drawOrder, name);
        }

        /// <summary>
        /// A sorted layer draws by SortOrder; an unsorted one in the order renderables were added.
        /// </summary>
        public void SetLayerSort(string name, bool bSort)
        {
            GetOrCreateLayer(name).Sort = bSort;
        }

        /// <summary>
        /// Runs the function on every layer, lowest draw order first.
        /// </summary>
        public void UpdateAllLayers(Action<RenderLayer> layerFunction)
        {
            RenderLayer[] layers = m_layers.ToArray();
            for (int i = 0; i < layers.Length; ++i)
                layerFunction(layers[i]);
        }

        /// <summary>
        /// A layer can be drawn as one batch when it holds only sprite actors of one batch type
        /// that accept each other as batch partners. The zero value of SpriteActor.BatchType
        /// means "draw alone".
        /// </summary>
        public void UpdateLayerBatchable(RenderLayer layer)
        {
            layer.m_bCanBatchRender = false;
            if (layer.Renderables.Count == 0)
                return;

            AngelXNA.Actors.SpriteActor key = layer.Renderables[0] as AngelXNA.Actors.SpriteActor;
            if (key == null || key.GetBatchType() == default(AngelXNA.Actors.SpriteActor.BatchType))
                return;

            for (int i = 0; i < layer.Renderables.Count; ++i)
            {
                AngelXNA.Actors.SpriteActor sa = layer.Renderables[i] as AngelXNA.Actors.SpriteActor;
                if (sa == null || sa.GetBatchType() != key.GetBatchType() || !sa.BatchableCustomCheck(key))
                    return;
            }
            layer.m_bCanBatchRender = true;
        }

        private RenderLayer GetOrCreateLayer(string name)
        {
            RenderLayer layer = GetLayer(name);
            if (layer != null)
                return layer;

            // A layer first met by name goes on top of everything made so far, and above the
            // default layer 0.
            int drawOrder = m_layers.Count > 0 ? Math.Max(m_layers[m_layers.Count - 1].DrawOrder + 1, 1) : 1;
            return CreateLayer(drawOrder, name);
        }

        private RenderLayer GetOrCreateLayer(int drawOrder)
        {
            RenderLayer layer = GetLayer(drawOrder);
            if (layer != null)
                return layer;
            layer = new RenderLayer(drawOrder, "");
            InsertLayer(layer);
            return layer;
        }

        private void InsertLayer(RenderLayer layer)
        {
            // Layers with the same draw order keep the order they were made in.
            int i = 0;
            while (i < m_layers.Count && m_layers[i].DrawOrder <= layer.DrawOrder)
                ++i;
            m_layers.Insert(i, layer);
        }

        private void SetDrawOrder(RenderLayer layer, int drawOrder)
        {
            if (layer.DrawOrder == drawOrder)
                return;
            m_layers.Remove(layer);
            layer.DrawOrder = drawOrder;
            InsertLayer(layer);
        }

        #endregion

        #region Adding and removing

        /// <summary>
        /// Adds to the layer the renderable names for itself, or to layer 0.
        /// </summary>
        public void Add(Renderable renderable)
        {
            if (!string.IsNullOrEmpty(renderable._layerName))
                Add(renderable, GetOrCreateLayer(renderable._layerName));
            else
                Add(renderable, GetOrCreateLayer(0));
        }

        public void Add(Renderable renderable, string layerName)
        {
            if (string.IsNullOrEmpty(layerName))
                Add(renderable, GetOrCreateLayer(0));
            else
                Add(renderable, GetOrCreateLayer(layerName));
        }

        public void Add(Renderable renderable, int drawOrder)
        {
            Add(renderable, GetOrCreateLayer(drawOrder));
        }

        private void Add(Renderable renderable, RenderLayer layer)
        {
            layer.Renderables.Add(renderable);
            layer.DirtySortOrder();
            renderable.Layer = layer;
            renderable._layerName = layer.Name;
            renderable.AddedToWorld();
        }

        public void Remove(Renderable renderable)
        {
            if (renderable == null)
                return;

            RenderLayer layer = renderable.Layer;
            if (layer == null || !layer.Renderables.Remove(renderable))
                return;

            renderable.Layer = null;
            renderable.RemovedFromWorld();
        }

        /// <summary>
        /// Moves a renderable that is in the world to another layer. The move waits for the next
        /// ProcessDeferredLayerChanges, which the world runs before and after each update.
        /// </summary>
        public void UpdateLayer(Renderable renderable, string layerName)
        {
            RenderLayer layer = string.IsNullOrEmpty(layerName) ? GetOrCreateLayer(0) : GetOrCreateLayer(layerName);
            m_deferredLayerChanges.Add(new KeyValuePair<Renderable, RenderLayer>(renderable, layer));
        }

        public void UpdateLayer(Renderable renderable, int drawOrder)
        {
            m_deferredLayerChanges.Add(new KeyValuePair<Renderable, RenderLayer>(renderable, GetOrCreateLayer(drawOrder)));
        }

        public void ProcessDeferredLayerChanges()
        {
            for (int i = 0; i < m_deferredLayerChanges.Count; ++i)
            {
                Renderable r = m_deferredLayerChanges[i].Key;
                RenderLayer newLayer = m_deferredLayerChanges[i].Value;
                if (r.Layer == null || r.Layer == newLayer)
                    continue;

                r.Layer.Renderables.Remove(r);
                newLayer.Renderables.Add(r);
                newLayer.DirtySortOrder();
                r.Layer = newLayer;
                r._layerName = newLayer.Name;
            }
            m_deferredLayerChanges.Clear();
        }

        public void AddRenderTargetDelegate(RenderTargetDelegate del)
        {
            m_renderTargetDelegates.Add(del);
        }

        public void RemoveRenderTargetDelegate(RenderTargetDelegate del)
        {
            m_renderTargetDelegates.Remove(del);
        }

        #endregion

        #region Update and render

        /// <summary>
        /// One frame: input and messages, then every enabled renderable (and a screen a tip disabled)
        /// layer by layer, the game manager, the camera and the sound.
        /// </summary>
        public void Update(GameTime aTime)
        {
            if (m_bStopped)
                return;

            m_dt = (float)aTime.ElapsedGameTime.TotalSeconds;
            m_elapsedSeconds += m_dt;

            ProcessDeferredLayerChanges();

            AngelXNA.Input.InputManager.Instance.Update(aTime);
            AngelXNA.Messaging.Switchboard.Instance.SendAllMessages();

            RenderLayer[] layers = m_layers.ToArray();
            for (int l = 0; l < layers.Length; ++l)
            {
                RenderLayer layer = layers[l];
                m_iterBuffer.Clear();
                m_iterBuffer.AddRange(layer.Renderables);
                for (int i = 0; i < m_iterBuffer.Count; ++i)
                {
                    Renderable r = m_iterBuffer[i];
                    // Renderables removed or moved by an earlier update this frame are skipped. A
                    // screen disabled under a tip (no dialog up) still updates, so its tips go on.
                    if (r.Layer == layer && (r.Enabled || (r is AngelXNA.UI.Screen && m_gameManager != null && m_gameManager.GetCurrentDialog() == null)))
                        r.Update(aTime);
                }
            }
            m_iterBuffer.Clear();

            if (m_gameManager != null)
                m_gameManager.Update(aTime);

            if (m_camera != null)
                m_camera.Update(aTime);

            if (m_soundManager != null)
                m_soundManager.Update(aTime);

            ProcessDeferredLayerChanges();
        }

        /// <summary>
        /// Draws the visible layers from the lowest draw order up, then the game manager's
        /// dialogs on top.
        /// </summary>
        public void Render()
        {
            Camera cam = m_camera;
            GraphicsDevice device = m_device;

            for (int i = 0; i < m_renderTargetDelegates.Count; ++i)
                m_renderTargetDelegates[i](cam, device, m_renderStateManager != null ? m_renderStateManager.SpriteBatch : null);
            // The delegates draw into their own targets; the layers go to the back buffer.
            if (m_renderTargetDelegates.Count > 0)
                device.SetRenderTarget(null);

            RenderLayer[] layers = m_layers.ToArray();
            for (int l = 0; l < layers.Length; ++l)
            {
                RenderLayer layer = layers[l];
                if (!layer.Visible)
                    continue;

                layer.SortRenderables();
                m_iterBuffer.Clear();
                m_iterBuffer.AddRange(layer.Renderables);

                bool bBatch = false;
                if (layer.m_bCanBatchRender && m_iterBuffer.Count > 0)
                {
                    AngelXNA.Actors.SpriteActor key = m_iterBuffer[0] as AngelXNA.Actors.SpriteActor;
                    bBatch = key != null && key.StartBatchRender(cam);
                    IsRenderBatchActive = bBatch;
                }

                for (int i = 0; i < m_iterBuffer.Count; ++i)
                {
                    Renderable r = m_iterBuffer[i];
                    if (r.Layer == layer && r.Visible)
                        r.Render(cam, device);
                }

                if (bBatch)
                {
                    IsRenderBatchActive = false;
                    m_renderStateManager.FlushState();
                }
            }
            m_iterBuffer.Clear();

            AngelXNA.Util.Overlay.Instance.Render(cam);

            if (m_gameManager != null)
                m_gameManager.Render(cam, device);

            if (m_renderStateManager != null)
                m_renderStateManager.FlushState();
        }

        /// <summary>
        /// After the device was reset or resized: the camera takes the new back buffer size and
        /// every renderable and the game manager hear of it.
        /// </summary>
        public void OnGraphicsDeviceReset()
        {
            if (m_camera != null && m_device != null)
                m_camera.Resize(m_device.PresentationParameters.BackBufferWidth, m_device.PresentationParameters.BackBufferHeight);

            RenderLayer[] layers = m_layers.ToArray();
            for (int l = 0; l < layers.Length; ++l)
            {
                Renderable[] renderables = layers[l].Renderables.ToArray();
                for (int i = 0; i < renderables.Length; ++i)
                    renderables[i].OnGraphicsDeviceReset();
            }

            if (m_gameManager != null)
                m_gameManager.OnGraphicsDeviceReset();
        }

        /// <summary>
        /// Stops the world: the game manager shuts its screens down and updates no longer run.
        /// </summary>
        public void Stop()
        {
            if (m_gameManager != null)
                m_gameManager.Exit();
            m_bStopped = true;
        }

        #endregion

        #region Content

        /// <summary>
        /// In the editor the chosen file is turned into a content path; outside it the value is
        /// already one, so it is passed through and the load may go ahead.
        /// </summary>
        public bool EditorPreLoadContent(object owner, string value, EditorContentType type, out string processedPath)
        {
            processedPath = value;
            return true;
        }

        public ContentManager GetContentManager(int contentSlot)
        {
            ContentManager cm;
            lock (m_contentManagers)
            {
                if (!m_contentManagers.TryGetValue(contentSlot, out cm))
                {
                    cm = new ContentManager(m_game != null ? m_game.Services : new GameServiceContainer(), m_contentDirectory);
                    m_contentManagers.Add(contentSlot, cm);
                }
            }
            return cm;
        }

        public T LoadContent<T>(string name)
        {
            return LoadContent<T>(name, 0);
        }

        public T LoadContent<T>(string name, int contentSlot)
        {
            return LoadContent<T>(name, contentSlot, false);
        }

        /// <summary>
        /// Loads content into a slot; a slot is freed as a whole by UnloadContentSlot. There is no
        /// content pipeline, so textures load from .png files, sounds from .wav, songs from .ogg,
        /// .mp3 or .wav, effects from compiled .mgfxo files, and fonts are generated; anything
        /// else goes through the slot's
        /// ContentManager as .xnb. Returns null (default) when nothing can be loaded.
        /// bResolutionDependent marks sprite sheet textures: Sprite fits their rectangles to the
        /// size of whatever texture loads, so it does not change the file read here.
        /// </summary>
        public T LoadContent<T>(string name, int contentSlot, bool bResolutionDependent)
        {
            if (string.IsNullOrEmpty(name))
                return default(T);

            string key = typeof(T).FullName + ":" + name.Replace('\\', '/');
            Dictionary<string, object> loaded;
            lock (m_loadedContent)
            {
                if (!m_loadedContent.TryGetValue(contentSlot, out loaded))
                {
                    loaded = new Dictionary<string, object>();
                    m_loadedContent.Add(contentSlot, loaded);
                }
                object cached;
                if (loaded.TryGetValue(key, out cached))
                    return (T)cached;
            }

            object result = LoadRaw(typeof(T), name);
            if (result == null)
            {
                try
                {
                    result = GetContentManager(contentSlot).Load<T>(name.Replace('\\', '/'));
                }
                catch (ContentLoadException)
                {
                    result = null;
                }
            }

            if (result == null)
                return default(T);

            lock (m_loadedContent)
            {
                loaded[key] = result;
            }
            return (T)result;
        }

        /// <summary>
        /// Frees everything loaded into the slot.
        /// </summary>
        public void UnloadContentSlot(int contentSlot)
        {
            Dictionary<string, object> loaded = null;
            lock (m_loadedContent)
            {
                if (m_loadedContent.TryGetValue(contentSlot, out loaded))
                    m_loadedContent.Remove(contentSlot);
            }
            if (loaded != null)
            {
                // What the slot's ContentManager loaded is disposed again by Unload below, which
                // graphics resources allow.
                foreach (object o in loaded.Values)
                {
                    IDisposable d = o as IDisposable;
                    if (d != null)
                        d.Dispose();
                }
            }

            ContentManager cm = null;
            lock (m_contentManagers)
            {
                if (m_contentManagers.TryGetValue(contentSlot, out cm))
                    m_contentManagers.Remove(contentSlot);
            }
            if (cm != null)
                cm.Unload();
        }

        private string FindContentFile(string name, params string[] extensions)
        {
            string path = Path.Combine(m_contentDirectory, name.Replace('\\', '/').Replace('/', Path.DirectorySeparatorChar));
            if (Path.HasExtension(path) && File.Exists(path))
                return path;
            for (int i = 0; i < extensions.Length; ++i)
            {
                if (File.Exists(path + extensions[i]))
                    return path + extensions[i];
            }
            return null;
        }

        private object LoadRaw(Type type, string name)
        {
            if (type == typeof(Texture2D) || type == typeof(Texture))
            {
                string file = FindContentFile(name, ".png", ".jpg");
                if (file == null || m_device == null)
                    return null;
                // Premultiplied like the content pipeline's textures, to suit BlendState.AlphaBlend.
                using (FileStream fs = File.OpenRead(file))
                {
                    return Texture2D.FromStream(m_device, fs, DefaultColorProcessors.PremultiplyAlpha);
                }
            }
            if (type == typeof(SpriteFont))
            {
                return m_device != null ? FontCache.GenerateFont(m_device) : null;
            }
            if (type == typeof(Effect))
            {
                string file = FindContentFile(name, ".mgfxo");
                if (file == null || m_device == null)
                    return null;
                return new Effect(m_device, File.ReadAllBytes(file));
            }
            if (type == typeof(SoundEffect))
            {
                string file = FindContentFile(name, ".wav");
                if (file == null)
                    return null;
                using (FileStream fs = File.OpenRead(file))
                {
                    return SoundEffect.FromStream(fs);
                }
            }
            if (type == typeof(Song))
            {
                string file = FindContentFile(name, ".ogg", ".mp3", ".wav");
                if (file == null)
                    return null;
                return Song.FromUri(name, new Uri(Path.GetFullPath(file)));
            }
            return null;
        }

        #endregion
    }
}
