using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;

namespace AngelXNA.UI
{
    /// <summary>
    /// Widget that shows an animated sprite (.ase) instead of a plain texture. The sprite is drawn
    /// at the widget's screen position and size and plays its animations as the widget updates;
    /// without a sprite the widget draws its texture like any other widget.
    /// </summary>
    public class UISpriteWidget : UIWidget
    {
        protected Sprite m_sprite;
        /// <summary>
        /// SCREEN_SPACE: the sprite is scaled to the widget's screen size (once one is set).
        /// WORLD_SPACE: the sprite keeps the world size it was made with.
        /// </summary>
        protected ObjectSpace m_objectSpace;

        public UISpriteWidget()
            : this(ObjectSpace.SCREEN_SPACE)
        {
        }

        public UISpriteWidget(ObjectSpace space)
        {
            m_objectSpace = space;
        }

        public Sprite SpriteObject
        {
            get { return m_sprite; }
        }

        public void LoadASEFile(string fileName)
        {
            LoadASEFile(fileName, true);
        }

        /// <summary>
        /// Loads the sprite through the sprite cache; with bShareAnims the animation data is
        /// shared with the other users of the file.
        /// </summary>
        public void LoadASEFile(string fileName, bool bShareAnims)
        {
            SetSpriteObject(AngelXNA.Actors.Sprite.GetCachedSprite(fileName, bShareAnims, ContentSlot));
        }

        /// <summary>
        /// Loads a private copy of the sprite, kept out of the cache.
        /// </summary>
        public void LoadUncachedASEFile(string fileName)
        {
            LoadUncachedASEFile(fileName, ContentSlot);
        }

        public void LoadUncachedASEFile(string fileName, int contentSlot)
        {
            string path = fileName.Replace('/', '\\');
            if (!path.Contains(System.IO.Path.VolumeSeparatorChar.ToString()))
                path = World.Instance.ContentDirectory + System.IO.Path.DirectorySeparatorChar + path;

            AngelXNA.Actors.Sprite sprite = new AngelXNA.Actors.Sprite();
            if (!sprite.Read(path, false, contentSlot))
                sprite = null;
            SetSpriteObject(sprite);
        }

        protected virtual void SetSpriteObject(Sprite sprite)
        {
            if (m_sprite != null && m_sprite != sprite && m_sprite.Actor == this)
                m_sprite.Actor = null;

            m_sprite = sprite;
            if (m_sprite != null)
                m_sprite.Actor = this;
        }

        /// <summary>
        /// Plays the animation looping.
        /// </summary>
        public void PlayAnim(string animName)
        {
            PlayAnim(animName, true);
        }

        public void PlayAnim(string animName, bool bLoop)
        {
            if (m_sprite != null)
                m_sprite.PlayAnim(animName, bLoop);
        }

        public void PlayAnim(int animIndex, bool bLoop)
        {
            if (m_sprite != null)
                m_sprite.PlayAnim(animIndex, bLoop);
        }

        public void PlayAnimNoBlend(int animIndex, bool bLoop)
        {
            if (m_sprite != null)
                m_sprite.PlayAnimNoBlend(animIndex, bLoop);
        }

        public void PlayAnimNoBlend(string animName, bool bLoop)
        {
            if (m_sprite != null)
                m_sprite.PlayAnimNoBlend(animName, bLoop);
        }

        public void StopAnim()
        {
            if (m_sprite != null)
                m_sprite.Stop();
        }

        /// <summary>
        /// True when the current animation has stopped or reached its last moment.
        /// </summary>
        public bool IsAtEndOfAnim()
        {
            if (m_sprite == null || !m_sprite.IsPlaying)
                return true;
            SpriteAnim anim = m_sprite.GetCurrentAnim();
            return anim.GetTime() >= anim.GetDuration();
        }

        /// <summary>
        /// Tints every part drawn with the given colour blend mode.
        /// </summary>
        public void TintColorBlendMode(Color tintColor, SpritePart.ColorBlendMode mode)
        {
            if (m_sprite == null)
                return;

            for (int i = 0; i < m_sprite.Parts.Count; ++i)
            {
                SpritePart part = m_sprite.Parts[i];
                if (part.Data.ColorBlend == mode)
                    part.Tint = tintColor;
            }
        }

        public override void Update(GameTime aTime)
        {
            base.Update(aTime);

            if (m_sprite != null)
            {
                m_sprite.AdvanceAnim((float)aTime.ElapsedGameTime.TotalSeconds);
                UpdateSize();
            }
        }

        /// <summary>
        /// Gives the sprite the widget's size, scaled by the bounce (screen-space widgets with a
        /// size set only).
        /// </summary>
        protected void UpdateSize()
        {
            if (m_sprite != null && m_objectSpace == ObjectSpace.SCREEN_SPACE && m_screenSizeBaseRes != Vector2.Zero)
            {
                Vector2 size = Size;
                m_sprite.Size = new Vector2(size.X * m_bounceScale.X, size.Y * m_bounceScale.Y);
            }
        }

        public override void Render(Camera aCamera, GraphicsDevice aDevice)
        {
            if (m_sprite == null)
            {
                base.Render(aCamera, aDevice);
                return;
            }

            // The sprite is drawn in world units at the point under the widget's screen position.
            UpdateSize();
            m_sprite.Rotation = Rotation;
            m_sprite.ColorVec = Color.ToVector4();
            m_sprite.Render(aCamera, aDevice, Position);
        }
    }
}
