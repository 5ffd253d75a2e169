using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AngelXNA.Infrastructure;
using AngelXNA.Infrastructure.Intervals;
using AngelXNA.Messaging;

namespace AngelXNA.Actors
{
    /// <summary>
    /// A coloured, sized and rotated quad in the world, drawn with its sprite texture or plain
    /// white. Position is its centre, Rotation is in degrees counter-clockwise. MoveTo,
    /// ChangeColorTo and ChangeSizeTo run over time and may broadcast a message when they finish.
    /// A named actor can be found again with GetNamed.
    /// </summary>
    public class Actor : Renderable
    {
        /// <summary>
        /// How a sprite's frames would play; kept as the type of an exported actor setting.
        /// </summary>
        public enum SpriteAnimationType
        {
            SAT_None,
            SAT_Loop,
            SAT_PingPong,
            SAT_OneShot
        }

        /// <summary>
        /// Names match whatever their case: scripts name actors as the level spells them, and
        /// speech scenes by the upper-case names in their string keys ("BEACH_1_1SCNA_INF_1").
        /// </summary>
        private static Dictionary<string, Actor> s_nameTable = new Dictionary<string, Actor>(StringComparer.OrdinalIgnoreCase);
        private static Texture2D s_defaultTexture;

        /// <summary>
        /// Content slot a new actor loads into, e.g. the level's slot while a level loads.
        /// </summary>
        public static int DefaultContentSlot = 0;

        protected Vector2 m_position;
        protected Vector2 m_size = Vector2.One;
        protected float m_rotation;
        protected Color m_color = Color.White;
        protected string m_name;
        protected string m_spriteName;
        protected Texture2D _spriteTexture;
        protected bool _dirtyBB = true;

        private Vector2Interval m_positionInterval;
        private string m_positionMessage;
        private ColorInterval m_colorInterval;
        private string m_colorMessage;
        private float m_colorTimeLeft;
        private Vector2Interval m_sizeInterval;
        private string m_sizeMessage;

        public Actor()
        {
            ContentSlot = DefaultContentSlot;
        }

        #region Names

        /// <summary>
        /// The actor registered under the name, or null.
        /// </summary>
        public static Actor GetNamed(string name)
        {
            if (name == null)
                return null;
            Actor a;
            lock (s_nameTable)
            {
                s_nameTable.TryGetValue(name, out a);
            }
            return a;
        }

        /// <summary>
        /// Forgets every registered name.
        /// </summary>
        public static void ClearNames()
        {
            lock (s_nameTable)
            {
                s_nameTable.Clear();
            }
        }

        /// <summary>
        /// While set, every name given to an actor is made unique (see GetUniqueName), so actors
        /// need not name themselves when they are built.
        /// </summary>
        public static bool ForceUniqueNames { get; set; }

        /// <summary>
        /// The name itself when no actor holds it, else the name with its trailing number
        /// ("Unit1") counted up until no actor holds it ("Unit2", "Unit3"...).
        /// </summary>
        public static string GetUniqueName(string name)
        {
            int stem = name.Length;
            while (stem > 0 && char.IsDigit(name[stem - 1]))
                --stem;
            string baseName = name.Substring(0, stem);
            long number = stem < name.Length ? long.Parse(name.Substring(stem)) : 1;
            lock (s_nameTable)
            {
                while (s_nameTable.ContainsKey(name))
                    name = baseName + (++number);
            }
            return name;
        }

        /// <summary>
        /// Setting a name registers the actor under it; a later actor with the same name takes
        /// the name over, unless ForceUniqueNames makes the name unique first.
        /// </summary>
        public virtual string Name
        {
            get { return m_name; }
            set
            {
                lock (s_nameTable)
                {
                    Actor owner;
                    if (m_name != null && s_nameTable.TryGetValue(m_name, out owner) && owner == this)
                        s_nameTable.Remove(m_name);
                    if (ForceUniqueNames && !string.IsNullOrEmpty(value))
                        value = GetUniqueName(value);
                    m_name = value;
                    if (!string.IsNullOrEmpty(value))
                        s_nameTable[value] = this;
                }
            }
        }

        public virtual string ArchetypeName { get; set; }

        #endregion

        #region Placement and look

        public virtual Vector2 Position
        {
            get { return m_position; }
            set
            {
                // Actors sort by height on screen, so a move makes the layer's order stale.
                if (m_layer != null && value.Y != m_position.Y)
                    m_layer.DirtySortOrder();
                m_position = value;
                _dirtyBB = true;
            }
        }

        public virtual Vector2 Size
        {
            get { return m_size; }
            set { m_size = value; _dirtyBB = true; }
        }

        /// <summary>
        /// Degrees counter-clockwise.
        /// </summary>
        public virtual float Rotation
        {
            get { return m_rotation; }
            set { m_rotation = value; }
        }

        public virtual Color Color
        {
            get { return m_color; }
            set { m_color = value; }
        }

        /// <summary>
        /// Content slot the actor's textures load into.
        /// </summary>
        [Browsable(false)]
        [XmlIgnore]
        public int ContentSlot { get; set; }

        /// <summary>
        /// Lower values draw in front: actors lower on the screen cover those above them.
        /// </summary>
        public override float SortOrder
        {
            get { return Position.Y; }
        }

        /// <summary>
        /// Axis-aligned box of Size centred on Position.
        /// </summary>
        [Browsable(false)]
        [XmlIgnore]
        public virtual BoundingBox2D BoundingBox
        {
            get
            {
                Vector2 half = new Vector2(Math.Abs(Size.X), Math.Abs(Size.Y)) * 0.5f;
                return new BoundingBox2D(Position - half, Position + half);
            }
        }

        /// <summary>
        /// BoundingBox in window pixels under the world camera.
        /// </summary>
        [Browsable(false)]
        [XmlIgnore]
        public virtual BoundingBox2D ScreenBoundingBox
        {
            get
            {
                BoundingBox2D bb = BoundingBox;
                Vector2 a = World.Instance.Camera.WorldToScreen(bb.Min);
                Vector2 b = World.Instance.Camera.WorldToScreen(bb.Max);
                return new BoundingBox2D(Vector2.Min(a, b), Vector2.Max(a, b));
            }
        }

        /// <summary>
        /// True when the screen pixel falls inside the bounding box.
        /// </summary>
        public virtual bool PickByPixel(int x, int y)
        {
            return BoundingBox.Contains(World.Instance.Camera.ScreenToWorld(x, y));
        }

        #endregion

        #region Sprite texture

        /// <summary>
        /// Content name of the sprite texture; setting it loads the texture.
        /// </summary>
        public virtual string Sprite
        {
            get { return m_spriteName; }
            set { SetSprite(value); }
        }

        /// <summary>
        /// Loads the texture from content into the actor's content slot and shows it.
        /// </summary>
        public void SetSprite(string fileName)
        {
            m_spriteName = fileName;
            _spriteTexture = string.IsNullOrEmpty(fileName) ? null : World.Instance.LoadContent<Texture2D>(fileName, ContentSlot);
        }

        /// <summary>
        /// Forgets the sprite texture and its name, so the actor draws plain white again.
        /// </summary>
        public void ClearSpriteInfo()
        {
            m_spriteName = null;
            _spriteTexture = null;
        }

        public void SetSpriteTexture(Texture2D texture)
        {
            _spriteTexture = texture;
        }

        public Texture2D GetSpriteTexture()
        {
            return _spriteTexture;
        }

        /// <summary>
        /// The texture drawn now: the sprite texture, or the plain white one when there is none.
        /// </summary>
        public Texture2D GetCurrentSprite()
        {
            return _spriteTexture != null ? _spriteTexture : GetDefaultTexture();
        }

        /// <summary>
        /// A shared 1x1 white texture.
        /// </summary>
        public static Texture2D GetDefaultTexture()
        {
            if (s_defaultTexture == null && World.Instance.GraphicsDevice != null)
            {
                s_defaultTexture = new Texture2D(World.Instance.GraphicsDevice, 1, 1);
                s_defaultTexture.SetData(new Color[] { Color.White });
            }
            return s_defaultTexture;
        }

        #endregion

        #region Intervals

        public void MoveTo(Vector2 newPosition, float duration)
        {
            MoveTo(newPosition, duration, false, null);
        }

        public void MoveTo(Vector2 newPosition, float duration, bool smooth)
        {
            MoveTo(newPosition, duration, smooth, null);
        }

        /// <summary>
        /// Moves from the current position to newPosition over duration seconds; when it gets
        /// there, onCompletionMessage (if any) is broadcast with this actor as sender.
        /// </summary>
        public void MoveTo(Vector2 newPosition, float duration, bool smooth, string onCompletionMessage)
        {
            m_positionInterval = new Vector2Interval(Position, newPosition, duration, smooth);
            m_positionMessage = onCompletionMessage;
        }

        public bool InMoveTo()
        {
            return m_positionInterval != null && m_positionInterval.ShouldStep;
        }

        public void ClearMoveTo()
        {
            m_positionInterval = null;
            m_positionMessage = null;
        }

        public void ChangeColorTo(Color newColor, float duration)
        {
            ChangeColorTo(newColor, duration, false, null);
        }

        public void ChangeColorTo(Color newColor, float duration, bool smooth)
        {
            ChangeColorTo(newColor, duration, smooth, null);
        }

        public void ChangeColorTo(Color newColor, float duration, bool smooth, string onCompletionMessage)
        {
            m_colorInterval = new ColorInterval(Color, newColor, duration, smooth);
            m_colorMessage = onCompletionMessage;
            m_colorTimeLeft = duration;
        }

        public bool InChangeColorTo()
        {
            return m_colorInterval != null && m_colorInterval.ShouldStep;
        }

        /// <summary>
        /// Seconds until the colour change ends, 0 when none runs.
        /// </summary>
        public float InChangeColorToTimeLeft()
        {
            return InChangeColorTo() ? m_colorTimeLeft : 0.0f;
        }

        public void ClearChangeColorTo()
        {
            m_colorInterval = null;
            m_colorMessage = null;
            m_colorTimeLeft = 0.0f;
        }

        public void ChangeSizeTo(Vector2 newSize, float duration)
        {
            ChangeSizeTo(newSize, duration, false, null);
        }

        public void ChangeSizeTo(Vector2 newSize, float duration, bool smooth)
        {
            ChangeSizeTo(newSize, duration, smooth, null);
        }

        public void ChangeSizeTo(Vector2 newSize, float duration, bool smooth, string onCompletionMessage)
        {
            m_sizeInterval = new Vector2Interval(Size, newSize, duration, smooth);
            m_sizeMessage = onCompletionMessage;
        }

        /// <summary>
        /// Both sides go to newSize.
        /// </summary>
        public void ChangeSizeTo(float newSize, float duration)
        {
            ChangeSizeTo(new Vector2(newSize, newSize), duration, false, null);
        }

        public void ChangeSizeTo(float newSize, float duration, bool smooth)
        {
            ChangeSizeTo(new Vector2(newSize, newSize), duration, smooth, null);
        }

        public void ChangeSizeTo(float newSize, float duration, bool smooth, string onCompletionMessage)
        {
            ChangeSizeTo(new Vector2(newSize, newSize), duration, smooth, onCompletionMessage);
        }

        public bool InChangeSizeTo()
        {
            return m_sizeInterval != null && m_sizeInterval.ShouldStep;
        }

        public void ClearChangeSizeTo()
        {
            m_sizeInterval = null;
            m_sizeMessage = null;
        }

        /// <summary>
        /// Steps the running MoveTo, ChangeColorTo and ChangeSizeTo by dt seconds.
        /// </summary>
        public virtual void UpdateIntervals(float dt)
        {
            if (m_positionInterval != null && m_positionInterval.ShouldStep)
            {
                Position = m_positionInterval.Step(dt);
                if (!m_positionInterval.ShouldStep)
                    SendCompletion(ref m_positionMessage);
            }

            if (m_colorInterval != null && m_colorInterval.ShouldStep)
            {
                m_colorTimeLeft = Math.Max(0.0f, m_colorTimeLeft - dt);
                Color = m_colorInterval.Step(dt);
                if (!m_colorInterval.ShouldStep)
                    SendCompletion(ref m_colorMessage);
            }

            if (m_sizeInterval != null && m_sizeInterval.ShouldStep)
            {
                Size = m_sizeInterval.Step(dt);
                if (!m_sizeInterval.ShouldStep)
                    SendCompletion(ref m_sizeMessage);
            }
        }

        private void SendCompletion(ref string message)
        {
            if (!string.IsNullOrEmpty(message))
                Switchboard.Instance.Broadcast(new Message(message, this));
            message = null;
        }

        #endregion

        #region Renderable

        public override void Update(GameTime aTime)
        {
            UpdateIntervals((float)aTime.ElapsedGameTime.TotalSeconds);
        }

        /// <summary>
        /// Draws the current sprite texture stretched over the actor's box, tinted by Color.
        /// </summary>
        public override void Render(Camera aCamera, GraphicsDevice aDevice)
        {
            Texture2D tex = GetCurrentSprite();
            if (tex == null)
                return;

            if (!World.Instance.IsRenderBatchActive)
                World.Instance.RenderStateManager.Begin(ObjectSpace.WORLD_SPACE);

            // World Y points up, so the texture is flipped to stand upright.
            Vector2 scale = new Vector2(Size.X / tex.Width, Size.Y / tex.Height);
            Vector2 origin = new Vector2(tex.Width * 0.5f, tex.Height * 0.5f);
            World.Instance.RenderStateManager.Draw(tex, Position, null, Color, MathHelper.ToRadians(Rotation), origin, scale, SpriteEffects.FlipVertically, 0.0f);
        }

        public override void Dispose()
        {
            lock (s_nameTable)
            {
                Actor owner;
                if (m_name != null && s_nameTable.TryGetValue(m_name, out owner) && owner == this)
                    s_nameTable.Remove(m_name);
            }
        }

        #endregion
    }
}
